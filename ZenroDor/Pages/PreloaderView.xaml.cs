using System.Windows.Controls;

namespace ZenroDor.Pages;

public partial class PreloaderView : UserControl
{
    public PreloaderView()
    {
        InitializeComponent();
    }
}
