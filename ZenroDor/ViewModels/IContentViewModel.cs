namespace ZenroDor.ViewModels;

/// <summary>
/// Content shown in the main window; OnLoad runs each time it becomes
/// MainViewModel.ContentViewModel.
/// </summary>
internal interface IContentViewModel
{
    Task OnLoad();
}
