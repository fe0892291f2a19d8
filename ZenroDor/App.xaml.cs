using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using ZenroDor.Pages;
using ZenroDor.Services;
using ZenroDor.ViewModels;

namespace ZenroDor;

public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        Ioc.Default.ConfigureServices(new ServiceCollection()
            .AddSingleton<SecureStorageService>()
            .AddSingleton<RunAsStartupService>()
            .AddSingleton<RemoteService>()
            .AddSingleton<P2pClientService>()
            .AddSingleton<KillSwitchService>()
            .AddSingleton<SplitTunnelService>()
            .AddSingleton<VpnClientService>()
            .AddSingleton<TaskBarService>()
            .AddSingleton<MainViewModel>()
            .AddSingleton<PreloaderViewModel>()
            .AddSingleton<HomeViewModel>()
            .AddSingleton<GeneralViewModel>()
            .AddSingleton<SubscriptionViewModel>()
            .AddSingleton<SettingsViewModel>()
            .AddSingleton<HelpViewModel>()
            .AddTransient<EditEmailDialogViewModel>()
            .BuildServiceProvider());

        var mainViewModel = Ioc.Default.GetRequiredService<MainViewModel>();
        MainWindow = new MainWindow { DataContext = mainViewModel };
        MainWindow.Show();
        Ioc.Default.GetRequiredService<TaskBarService>().CreateTaskbar();

        var preloader = Ioc.Default.GetRequiredService<PreloaderViewModel>();
        mainViewModel.ContentViewModel = preloader;
        await preloader.Load();
        mainViewModel.ContentViewModel = Ioc.Default.GetRequiredService<HomeViewModel>();
    }
}
