/*
 * Creates the system tray icon for the app. Left and double clicks restore the main window, and a
 * context menu offers About and Exit.
 */
using CommunityToolkit.Mvvm.Input;
using H.NotifyIcon;
using ZenroDor.Commons;
using ZenroDor.Pages;
using ZenroDor.ViewModels;
using Serilog;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZenroDor.Services;

internal class TaskBarService
{
    MainViewModel _mainViewModel;
    /// <summary>
    /// Static, so each CreateTaskbar call replaces the icon held for the whole process.
    /// </summary>
    private static TaskbarIcon _taskbarIcon;

    public TaskBarService(MainViewModel mainViewModel)
    {
        _mainViewModel = mainViewModel;
    }

    public void CreateTaskbar()
    {
        try
        {
            _taskbarIcon = new TaskbarIcon();
            _taskbarIcon.IconSource = GetIcon();
            _taskbarIcon.ToolTipText = "ZenroDor";
            _taskbarIcon.LeftClickCommand = new RelayCommand(_mainViewModel.RestoreWindow);
            _taskbarIcon.DoubleClickCommand = new RelayCommand(_mainViewModel.RestoreWindow);

            var contextMenu = new ContextMenu();
            contextMenu.Items.Add(new MenuItem()
            {
                Header = "About",
                Command = new RelayCommand(() =>
                {
                    (_mainViewModel.ContentViewModel as ViewModels.HomeViewModel)?.GoToHelp();
                    _mainViewModel.RestoreWindow();
                })
            });
            
            contextMenu.Items.Add(new MenuItem()
            {
                Header = "Exit",
                Command = new RelayCommand(() =>
                {
                    ProcessHelper.Exit();
                })
            });

            _taskbarIcon.ContextMenu = contextMenu;
            _taskbarIcon.ForceCreate(true);
        }
        catch (Exception e)
        {
            // Failures are logged and not rethrown, so the app keeps running without a tray icon.
            Log.Logger.Fatal(e, "Unable to create Taskbar icon due to exception");
        }
    }

    private BitmapImage GetIcon()
    {
        // A pack URI that loads the icon from the application's own resources.
        return new BitmapImage(new Uri("pack://application:,,,/Assets/icon.ico"));
    }
}
