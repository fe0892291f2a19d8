using System.Windows;

namespace ZenroDor.Pages;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
