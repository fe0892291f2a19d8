/*
 * Backs the General tab. It loads stored toggle settings and the server list from the remote
 * service, and shows that list through a filtered collection view. It also turns status events
 * from the VPN client service into its own State, Error and SessionInfo properties. OnLoad must
 * run first: it fills the list, may reconnect automatically, and starts a ten-minute timer that
 * reloads the list until UnLoad stops it. DoAction picks Connect or Disconnect from the current
 * State, and both record in secure storage whether the VPN was started, so the next OnLoad can
 * resume it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;
using ApiClient = ZenroDor.Services.Client;
using ZenroDor.Models;
using ZenroDor.Services;
using System.Collections.Specialized;

namespace ZenroDor.ViewModels;

internal partial class GeneralViewModel : ObservableObject, ITabViewModel
{
    private VpnClientService _vpnClientService;
    /// <summary>
    /// The timer is created in the constructor, but OnLoad attaches the handler and starts it;
    /// UnLoad detaches the handler, so repeated load and unload cycles do not stack Tick
    /// subscriptions.
    /// </summary>
    private DispatcherTimer _refreshTimer;
    private RemoteService _remoteService;
    private SecureStorageService _secureStorageService;

    /// <summary>
    /// These are the UI-facing states; the constructor's status handler maps VpnClientServiceStatus
    /// values onto them.
    /// </summary>
    public enum ClientStatus
    {
        Ready,
        Connecting,
        Connected,
        Error,
        Stopping
    }

    /// <summary>
    /// FilterServers and the constructor match these names as literal strings, so renaming one
    /// changes filtering behaviour.
    /// </summary>
    public ServerFilterViewModel[] AvailableServerFilters { get; } = [
        new ServerFilterViewModel("All"),
        new ServerFilterViewModel("Countries"),
        new ServerFilterViewModel("Premium"),
        new ServerFilterViewModel("Favorites")
    ];

    [ObservableProperty]
    public partial bool ShowServersListProgress { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSessionInfo))]
    public partial SessionInfoViewModel? SessionInfo { get; set; }

    public bool HasSessionInfo => SessionInfo is not null;

    public string Title => "General";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasServers))]
    public partial ObservableCollection<ServerViewModel> Servers { get; set; } = new ObservableCollection<ServerViewModel>();

    [ObservableProperty]
    public partial ServerViewModel? SelectedServer { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasServers))]
    public partial ICollectionView ServersView { get; set; }

    /// <summary>
    /// This reflects the filtered view, not the raw Servers collection, so it can be false while
    /// Servers has items; ServersView_CollectionChanged raises it again whenever the view changes.
    /// </summary>
    public bool HasServers => !ServersView.IsEmpty;

    [ObservableProperty]
    public partial ClientStatus State { get; set; }

    [ObservableProperty]
    public partial string? Error { get; set; }

    [ObservableProperty]
    public partial ServerFilterViewModel CurrentServerFilter { get; set; }

    [ObservableProperty]
    public partial string? SearchText { get; set; }

    [ObservableProperty]
    public partial bool IsKillSwitchOn { get; set; }

    [ObservableProperty]
    public partial bool IsSplitTunnelingOn { get; set; }

    [ObservableProperty]
    public partial bool IsAutoStartOn { get; set; }

    public GeneralViewModel(RemoteService remoteService, VpnClientService vpnClientService, SecureStorageService secureStorageService)
    {
        _remoteService = remoteService;
        _vpnClientService = vpnClientService;
        _secureStorageService = secureStorageService;

        State = ClientStatus.Ready;

        // Countries is the initial filter.
        CurrentServerFilter = AvailableServerFilters.FirstOrDefault(
           x => x.Name == "Countries"
        );

        // Assigning Filter makes every Add, Clear and Refresh on the view run FilterServers for
        // each item.
        ServersView = CollectionViewSource.GetDefaultView(Servers);
        ServersView.Filter = FilterServers;

        ServersView.CollectionChanged += ServersView_CollectionChanged;

        _refreshTimer = new DispatcherTimer();

        // Every status event first clears Error, so a message survives only when the branch below
        // sets it again.
        _vpnClientService.OnStatusChanged += (status, description) =>
        {
            Error = string.Empty;

            if (status == VpnClientServiceStatus.Connecting)
                State = ClientStatus.Connecting;
            else if (status == VpnClientServiceStatus.Connected)
            {
                // The session view model combines the service's server info and statistics with
                // the icon, city and ping of the server selected in the list.
                SessionInfo = new SessionInfoViewModel(_vpnClientService.SelectedServerInfo, _vpnClientService.Statistic)
                {
                    Icon = SelectedServer?.Icon,
                    City = SelectedServer?.CityName,
                    Ping = SelectedServer.ExpectedPingMs
                };

                SessionInfo.Start();
                State = ClientStatus.Connected;
            }
            else if (status == VpnClientServiceStatus.Error)
            {
                State = ClientStatus.Error;
                Error = description;
            }
            else if (status == VpnClientServiceStatus.SessionEnded)
            {
                // Stop is called before the reference is dropped, pairing the Start made on
                // Connected; the Stopping, Ready/Stopped and SubscriptionExpired branches do the
                // same.
                SessionInfo?.Stop();
                SessionInfo = null;
                State = ClientStatus.Ready;
            }
            else if (status == VpnClientServiceStatus.SubscriptionExpired)
            {
                SessionInfo?.Stop();
                SessionInfo = null;
                Error = description;
                State = ClientStatus.Error;
            }
            else if (status == VpnClientServiceStatus.Ready || status == VpnClientServiceStatus.Stopped)
            {
                SessionInfo?.Stop();
                SessionInfo = null;
                State = ClientStatus.Ready;
            }
            else if (status == VpnClientServiceStatus.Stopping)
            {
                State = ClientStatus.Stopping;
                SessionInfo?.Stop();
                SessionInfo = null;
            }
        };
    }

    private void ServersView_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(HasServers));
    }

    void RefreshTick(object? sender, EventArgs e)
    {
        UpdateServers();
    }

    bool FilterServers(object obj)
    {
        var viewModel = obj as ServerViewModel;
        if (viewModel is null)
            return false;

        if (CurrentServerFilter.Name == "Premium" && !viewModel.IsPremium)
            return false;

        if (CurrentServerFilter.Name == "Favorites")
        {
            return false;
        }

        if (CurrentServerFilter.Name == "Countries")
        {
            // In a country with several servers, any server whose SortRank equals that country's
            // highest rank is hidden; for ranks 1, 3 and 3 only the rank-1 server stays, while a
            // country with a single server keeps it.
            var filter = Servers.Where(x => x.CountryName == viewModel.CountryName);
            if (filter.Count() > 1)
            {
                var best = filter.Max(x => x.SortRank);
                if (viewModel.SortRank >= best)
                    return false;
            }
        }

        // Whatever passes the checks above is finally matched against the search text by
        // ServerViewModel.Contains.
        return viewModel.Contains(SearchText);
    }

    /// <summary>
    /// The constructor sets CurrentServerFilter before ServersView exists, so this first call finds
    /// ServersView null and the null-conditional skips the refresh.
    /// </summary>
    partial void OnCurrentServerFilterChanged(ServerFilterViewModel? oldValue, ServerFilterViewModel newValue)
    {
        ServersView?.Refresh();
    }

    partial void OnSearchTextChanged(string? value)
    {
        ServersView.Refresh();
    }

    [RelayCommand]
    async Task Disconnect()
    {
        // The started flag is cleared only after Stop completes; OnLoad reads it to decide on
        // auto-connect.
        await _vpnClientService.Stop();

        await _secureStorageService.WriteAsync(StorageKeys.IsVpnStarted, false);
    }

    [RelayCommand]
    async Task DoAction()
    {
        // Ready and Error connect, while Connected and Connecting disconnect; Stopping matches no
        // branch, so clicks while stopping do nothing.
        if (State == ClientStatus.Ready)
            await Connect();
        else if (State == ClientStatus.Connected)
            await Disconnect();
        else if (State == ClientStatus.Connecting)
            await Disconnect();
        else if (State == ClientStatus.Error)
            await Connect();
    }

    public async Task Connect()
    {
        var server = SelectedServer;
        // Without a selected server it reports the problem through Error and leaves the started
        // flag unchanged.
        if (server == null)
        {
            Error = "Please select a server to connect.";
            return;
        }

        await _vpnClientService.Start(server.Iso3Code, server.CityName);

        await _secureStorageService.WriteAsync(StorageKeys.IsVpnStarted, true);
    }

    public async Task OnLoad()
    {
       IsAutoStartOn = await _secureStorageService.ReadAsync<bool>(StorageKeys.AutoStartEnabled);
       IsSplitTunnelingOn = await _secureStorageService.ReadAsync<bool>(StorageKeys.SplitTunnelingEnabled);
       IsKillSwitchOn = await _secureStorageService.ReadAsync<bool>(StorageKeys.KillSwitchEnabled);

        await UpdateServers();

        // Auto-connect happens only when auto-start is on, no session is active or pending, and
        // the previous run left the VPN started.
        if (IsAutoStartOn && State == ClientStatus.Ready && await _secureStorageService.ReadAsync<bool>(StorageKeys.IsVpnStarted))
            await Connect();

        // The handler is added on every OnLoad, which is why UnLoad must remove it before the next
        // load.
        _refreshTimer.Tick += RefreshTick;
        _refreshTimer.Interval = TimeSpan.FromMinutes(10);
        _refreshTimer.Start();
    }

    async Task UpdateServers()
    {
        try
        {
            ShowServersListProgress = true;

            // If the request throws, the Clear below is skipped, so the previous list stays
            // visible.
            var result = await _remoteService.GetServersAsync();

            // The list is rebuilt from scratch; each Add raises CollectionChanged and refilters
            // the view.
            Servers.Clear();
            foreach (var server in result.Servers)
            {
                // ExpectedPing is rounded up, so 12.3 becomes 13; a server counts as premium when
                // it is not a trial server.
                Servers.Add(
                    new ServerViewModel()
                    {
                        Iso3Code = server.CountryIso3Code,
                        CountryName = server.CountryName,
                        CityName = server.City,

                        Usage = server.Usage,

                        ExpectedPingMs = (int)Math.Ceiling(server.ExpectedPing),

                        IsPremium = !server.IsTrial,
                    });
            }

            // An existing selection is kept across refreshes; only a null selection takes the
            // first server, which is itself null for an empty list.
            if (SelectedServer is null)
                SelectedServer = Servers.FirstOrDefault();
        }
        catch (Exception ex)
        {
            // The exception is logged with a fixed message, and the same text is shown to the
            // user.
            Error = "Failed to retrieve the server list";
            Serilog.Log.Logger.Error(ex, "Failed to retrieve the server list");
        }
        finally
        {
            // The progress indicator is turned off whether the load succeeded or failed.
            ShowServersListProgress = false;
        }
    }

    public async Task UnLoad()
    {
        // Stopping and unsubscribing lets a later OnLoad subscribe again without duplicate ticks.
        _refreshTimer.Stop();
        _refreshTimer.Tick -= RefreshTick;
    }
}
