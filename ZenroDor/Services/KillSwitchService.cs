/*
 * Turns the firewall kill switch on or off around a tunnel, gated by the stored KillSwitchEnabled
 * flag; enabling saves the firewall profile actions the manager returns, so that a later stop can
 * hand them back to Disable.
 */
using System.Net;
using ZenroDor.Commons;
using ZenroDor.Models;
using Serilog;

namespace ZenroDor.Services;

internal class KillSwitchService
{
    private KillSwitchManager _manager;
    private SecureStorageService _storageService;

    public KillSwitchService(SecureStorageService storageService)
    {
        _manager = new KillSwitchManager();
        _storageService = storageService;
    }

    /// <summary>
    /// The returned per-profile actions are written to storage because Stop reads them back from
    /// there rather than from memory.
    /// </summary>
    private async Task Start(string winTunInterfaceName, IPAddress[] allowedIp)
    {
        var defaultFirewall = _manager.Enable(winTunInterfaceName, allowedIp);
        await _storageService.WriteAsync(StorageKeys.DefaultFirewallProfiles, defaultFirewall);
        Log.Logger.Information("KillSwitch protection started");
    }

    public async Task StartIfEnabled(string winTunInterfaceName, IPAddress[] allowedIp)
    {
        bool killSwitch = await _storageService.ReadAsync<bool>(StorageKeys.KillSwitchEnabled);
        if (killSwitch) await Start(winTunInterfaceName, allowedIp);
    }

    public async Task StopIfEnabled()
    {
        bool killSwitch = await _storageService.ReadAsync<bool>(StorageKeys.KillSwitchEnabled);
        if (killSwitch) await Stop();
    }

    /// <summary>
    /// When nothing was stored, Disable receives an empty dictionary instead of null.
    /// </summary>
    private async Task Stop()
    {
        var defaultFirewall = await _storageService.ReadAsync<Dictionary<NetFwTypeLib.NET_FW_PROFILE_TYPE2_,
            NetFwTypeLib.NET_FW_ACTION_>>(StorageKeys.DefaultFirewallProfiles);
        _manager.Disable(defaultFirewall ?? []);
        Log.Logger.Information("KillSwitch protection stopped");
    }
}
