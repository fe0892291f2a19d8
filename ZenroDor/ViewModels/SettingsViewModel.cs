/*
 * Backs the settings tab: each toggle is persisted to secure storage by its own command, and the
 * run-at-startup toggle goes through the startup service instead. Excluded addresses are
 * normalized, checked for duplicates and validated, then the whole list is rewritten to storage
 * after each add or remove. OnLoad fills every property from storage and the startup service,
 * keeping ShowProgress true while it runs and putting any failure in ErrorMessage rather than
 * throwing.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenroDor.Models;
using ZenroDor.Services;
using Serilog;

namespace ZenroDor.ViewModels;

internal partial class SettingsViewModel(SecureStorageService secureStorageService,
    RunAsStartupService runAsStartupService) : ObservableObject, ITabViewModel
{
    private readonly RunAsStartupService _runAsStartupService = runAsStartupService;
    private readonly SecureStorageService _secureStorageService = secureStorageService;
    public string Title => "Settings";
    [ObservableProperty] public partial bool IsSplitTunnelingEnabled { get; set; }

    [RelayCommand]
    private async Task ChangeIsSplitTunnelingEnabled()
    {
        // The flag is stored as the text of bool.ToString ("True" or "False"), which OnLoad later
        // reads back as a bool.
        await _secureStorageService.WriteAsync(StorageKeys.SplitTunnelingEnabled, IsSplitTunnelingEnabled.ToString());
    }

    #region Error

    /// <summary>
    /// HasError is raised along with ErrorMessage, so bindings to HasError refresh whenever the
    /// message is set or cleared.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasError))]
    public partial string ErrorMessage { get; set; }

    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    #endregion

    #region Progress

    [ObservableProperty] public partial bool ShowProgress { get; set; }

    #endregion

    #region Run as startup

    [ObservableProperty] public partial bool RunAsStartup { get; set; }

    [RelayCommand]
    public async Task ChangeRunAsStartup()
    {
        // The binding has already flipped RunAsStartup when this runs, so the value before the
        // click is its negation; for example, checking the box gives RunAsStartup true, oldValue
        // false, and SetStartupStatus(true).
        var oldValue = !RunAsStartup;
        // Cleared first so an earlier failure message does not remain after this attempt.
        ErrorMessage = string.Empty;
        try
        {
            await _runAsStartupService.SetStartupStatus(!oldValue);
        }
        catch (Exception exc)
        {
            // Puts the toggle back to its state before the click so the UI matches the unchanged
            // startup status.
            RunAsStartup = oldValue;
            ErrorMessage = "Unable to change startup status";
            Log.Logger.Error(exc, "Unable to change startup status");
        }
    }

    #endregion

    #region Auto Run

    [ObservableProperty] public partial bool AutoRunVpn { get; set; }

    [RelayCommand]
    private async Task ChangeAutoRunVpn()
    {
        await _secureStorageService.WriteAsync(StorageKeys.AutoStartEnabled, AutoRunVpn.ToString());
    }

    #endregion

    #region KillSwitch

    [ObservableProperty] public partial bool KillSwitch { get; set; }

    [RelayCommand]
    private async Task ChangeKillSwitch()
    {
        await _secureStorageService.WriteAsync(StorageKeys.KillSwitchEnabled, KillSwitch.ToString());
    }

    #endregion

    #region Excluded Addresses

    [ObservableProperty] public partial string CurrentExcludedAddress { get; set; }

    [ObservableProperty] public partial ObservableCollection<ExcludedAddressViewModel> ExcludedAddress { get; set; } =
        new();

    [RelayCommand]
    private async Task ApplyExcludedAddress()
    {
        if (string.IsNullOrEmpty(CurrentExcludedAddress))
            //ignore empty part
            return;
        if (Uri.TryCreate(CurrentExcludedAddress, UriKind.Absolute, out var uri))
            CurrentExcludedAddress = uri.DnsSafeHost; //convert url to domain name
        // The check runs after normalization, so a URL and its bare host count as the same entry,
        // and letter case is ignored.
        if (ExcludedAddress.Any(x => x.Value.Equals(CurrentExcludedAddress, StringComparison.CurrentCultureIgnoreCase)))
            //ignore duplicates
            return;
        var isDomain = IsDomain(CurrentExcludedAddress);
        var isIpv4 = IsIpv4(CurrentExcludedAddress);
        if (!isIpv4 && !isDomain)
            //ignore invalid part
            return;
        ExcludedAddress.Add(new ExcludedAddressViewModel { Value = CurrentExcludedAddress, IsDomain = isDomain, IsIpV4 = isIpv4 });
        CurrentExcludedAddress = string.Empty;
        await UpdateExcludedAddresses();
    }

    [RelayCommand]
    private async Task RemoveExcludedAddress(ExcludedAddressViewModel address)
    {
        ExcludedAddress.Remove(address);
        await UpdateExcludedAddresses();
    }

    private async Task UpdateExcludedAddresses()
    {
        // The full list is converted to ExcludedAddress models and written under one key,
        // replacing what was stored before.
        await _secureStorageService.WriteAsync(StorageKeys.ExcludedAddress, ExcludedAddress.Select(x => new ExcludedAddress
        {
            Value = x.Value,
            IsDomain = x.IsDomain,
            IsIpV4 = x.IsIpV4
        }));
    }

    private bool IsIpv4(string value)
    {
        var regex = new System.Text.RegularExpressions.Regex(
            @"^((25[0-5]|(2[0-4]|1\d|[1-9]|)\d)\.?\b){4}$");
        return regex.IsMatch(value);
    }

    private bool IsDomain(string value)
    {
        // Requires at least one dot, labels of 1 to 63 characters that do not start or end with a
        // hyphen, a final label of 2 to 63 letters and under 254 characters overall; "localhost"
        // and "-a.com" fail.
        var regex = new System.Text.RegularExpressions.Regex(
            @"^(?!.{254,})((?!-)[A-Za-z0-9-]{1,63}(?<!-)\.)+[A-Za-z]{2,63}$");
        return regex.IsMatch(value);
    }

    #endregion

    #region Load/Unload

    public async Task OnLoad()
    {
        ErrorMessage = string.Empty;
        ShowProgress = true;
        // A missing stored list becomes an empty array, and a new collection is assigned instead
        // of clearing the old one, so bindings are notified of the replacement.
        var excludedAddresses = await _secureStorageService.ReadAsync<ExcludedAddress[]>(StorageKeys.ExcludedAddress) ?? [];
        ExcludedAddress = new ObservableCollection<ExcludedAddressViewModel>(excludedAddresses.Select(x =>
            new ExcludedAddressViewModel
            {
                Value = x.Value,
                IsDomain = x.IsDomain,
                IsIpV4 = x.IsIpV4
            }));
        // All three flags share one try, so a failed read leaves that flag and any read after it
        // at their current values.
        try
        {
            AutoRunVpn = await _secureStorageService.ReadAsync<bool>(StorageKeys.AutoStartEnabled);
            KillSwitch = await _secureStorageService.ReadAsync<bool>(StorageKeys.KillSwitchEnabled);
            IsSplitTunnelingEnabled = await _secureStorageService.ReadAsync<bool>(StorageKeys.SplitTunnelingEnabled);
        }
        catch (Exception exc)
        {
            ErrorMessage = "Unable to read settings";
            Log.Logger.Error(exc, "Unable to read settings");
        }

        try
        {
            // A failure here reports the startup status as false, and its message replaces any
            // settings-read message set above.
            RunAsStartup = await _runAsStartupService.IsRunedAsStartup();
        }
        catch (Exception exc)
        {
            RunAsStartup = false;
            ErrorMessage = "Unable get app Startup status.";
            Log.Logger.Error(exc, "Unable get app Startup status.");
        }

        ShowProgress = false;
    }

    public async Task UnLoad()
    {
    }

    #endregion
}
