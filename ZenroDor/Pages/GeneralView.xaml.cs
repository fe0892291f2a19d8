using System.Windows.Controls;

namespace ZenroDor.Pages;

public partial class GeneralView : UserControl
{
    public GeneralView()
    {
        InitializeComponent();
    }
}
