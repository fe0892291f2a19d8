/*
 * Runs a delegate on the WPF application's dispatcher, either blocking until it finishes or
 * awaiting it.
 */
using System.Windows;
using System.Windows.Threading;

namespace ZenroDor.Services;

public class DispatcherService
{
    public void Invoke(Action action) => Application.Current.Dispatcher.Invoke(action);

    public async Task InvokeAsync(Action action) => await Application.Current.Dispatcher.InvokeAsync(action);
}
