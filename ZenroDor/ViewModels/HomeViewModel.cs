/*
 * Holds the home screen's four tabs and the selected one, starting on the general tab. Changing
 * the selection unloads the previous tab and loads the new one through the current thread's
 * dispatcher, and GoToHelp switches to the help tab.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ZenroDor.ViewModels
{
    internal partial class HomeViewModel : ObservableObject, IContentViewModel
    {
        [ObservableProperty] private ITabViewModel _selectedTab;
        [ObservableProperty] private ObservableCollection<ITabViewModel> _tabs;
        public string Version => GetType().Assembly.GetName().Version.ToString();

        public HomeViewModel(GeneralViewModel generalViewModel, SubscriptionViewModel subscriptionViewModel, SettingsViewModel settingsViewModel, HelpViewModel helpViewModel)
        {
            Tabs =
            [
                generalViewModel,
                subscriptionViewModel,
                settingsViewModel,
                helpViewModel
            ];

            SelectedTab = generalViewModel;
        }

        public void GoToHelp()
        {
            // FirstOrDefault yields null if no help tab is in Tabs; the old tab is then unloaded
            // and no tab is selected.
            SelectedTab = Tabs.FirstOrDefault(x => x is HelpViewModel);
        }

        partial void OnSelectedTabChanged(ITabViewModel? oldValue, ITabViewModel newValue)
        {
            if (oldValue == newValue)
                return;

            // Invoke<Task> runs UnLoad to get its task but does not await it, so the new tab's
            // OnLoad can start before the old tab has finished unloading.
            if (oldValue is not null)
                Dispatcher.CurrentDispatcher.Invoke<Task>(oldValue.UnLoad);

            if (newValue is not null)
                Dispatcher.CurrentDispatcher.Invoke<Task>(newValue.OnLoad);
        }

        public async Task OnLoad()
        {
            await Task.CompletedTask;
        }
    }
}
