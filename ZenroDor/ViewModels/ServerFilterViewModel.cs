/*
 * Bindable server filter entry that holds only a name, which is set through the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenroDor.ViewModels
{
    internal partial class ServerFilterViewModel : ObservableObject
    {
        [ObservableProperty] private string _name;

        public ServerFilterViewModel(string name)
        {
            Name = name;
        }
    }
}
