using PeekVpn.Common.Models;

namespace ZenroDor.Services;

/// <summary>
/// Raw states reported by the VPN service; GeneralViewModel folds them into its smaller
/// ClientStatus set.
/// </summary>
internal enum VpnClientServiceStatus
{
    Ready,
    Connecting,
    Connected,
    Error,
    SessionEnded,
    SubscriptionExpired,
    Stopping,
    Stopped
}

internal delegate void StatusChangeHandler(VpnClientServiceStatus status, string description);

internal delegate void MessageHandler(ICommunicationMessage message);

internal delegate void DataHandler(byte[] data);
