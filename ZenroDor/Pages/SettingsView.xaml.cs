using System.Windows.Controls;

namespace ZenroDor.Pages;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
