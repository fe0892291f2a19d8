using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;

namespace ZenroDor.ViewModels;

internal partial class MainViewModel : ObservableObject
{
    [ObservableProperty] public partial IContentViewModel? ContentViewModel { get; set; }

    [ObservableProperty] public partial BaseDialogViewModel? Dialog { get; set; }

    /// <summary>
    /// OnLoad is started but not awaited when the content changes.
    /// </summary>
    partial void OnContentViewModelChanged(IContentViewModel? value) => value?.OnLoad();

    public void RestoreWindow()
    {
        var window = Application.Current.MainWindow;
        window.Show();
        if (window.WindowState == WindowState.Minimized)
            window.WindowState = WindowState.Normal;
        window.Activate();
    }

    public async Task<T> ShowDialog<T>(T dialog) where T : BaseDialogViewModel
    {
        var closed = new TaskCompletionSource<T>();
        // The returned task completes when the dialog raises OnClosing; TrySetResult ignores any
        // later close.
        dialog.OnClosing += (_, _) => closed.TrySetResult(dialog);
        Dialog = dialog;
        await dialog.OnLoad();
        return await closed.Task;
    }
}
