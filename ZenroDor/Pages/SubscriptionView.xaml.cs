using System.Windows.Controls;

namespace ZenroDor.Pages;

public partial class SubscriptionView : UserControl
{
    public SubscriptionView()
    {
        InitializeComponent();
    }
}
