using System.Windows.Controls;

namespace ZenroDor.Pages;

public partial class HomeView : UserControl
{
    public HomeView()
    {
        InitializeComponent();
    }
}
