using System.Windows;
using System.Windows.Controls;
using ZenroDor.ViewModels;

namespace ZenroDor.Pages;

public partial class EditEmailDialogView : UserControl
{
    public EditEmailDialogView()
    {
        InitializeComponent();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => ((BaseDialogViewModel)DataContext).CloseDialog();
}
