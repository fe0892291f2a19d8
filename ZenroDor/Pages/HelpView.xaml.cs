using System.Windows.Controls;

namespace ZenroDor.Pages;

public partial class HelpView : UserControl
{
    public HelpView()
    {
        InitializeComponent();
    }
}
