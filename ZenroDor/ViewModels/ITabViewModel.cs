namespace ZenroDor.ViewModels;

/// <summary>
/// A tab of HomeViewModel: OnLoad runs on selection, UnLoad when another tab is selected.
/// </summary>
internal interface ITabViewModel
{
    string Title { get; }

    Task OnLoad();

    Task UnLoad();
}
