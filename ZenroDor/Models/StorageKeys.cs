/*
 * String constants that name stored settings. Each equals its own name except
 * SplitTunnelingEnabled, whose stored key text is "SplitTunnelingDisabled".
 */
namespace ZenroDor.Models;

internal class StorageKeys
{
    public const string DeviceId = nameof(DeviceId);

    public const string Culture = nameof(Culture);

    public const string SplitTunnelingEnabled = "SplitTunnelingDisabled";

    public const string ExcludedAddress = nameof(ExcludedAddress);

    public const string AutoStartEnabled = nameof(AutoStartEnabled);

    public const string KillSwitchEnabled = nameof(KillSwitchEnabled);

    public const string DefaultFirewallProfiles = nameof(DefaultFirewallProfiles);

    public const string IsVpnStarted = nameof(IsVpnStarted);
}
