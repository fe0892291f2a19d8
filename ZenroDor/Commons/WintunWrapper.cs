using System.Runtime.InteropServices;

namespace ZenroDor.Commons;

internal static class WintunWrapper
{
    private const string Library = "wintun.dll";

    public enum WintunErrorCode
    {
        WintunRingCapacityExceeded = 111
    }

    [DllImport(Library, CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint WintunCreateAdapter(string name, string tunnelType, ref Guid requestedGuid);

    [DllImport(Library, CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint WintunOpenAdapter(string name);

    [DllImport(Library, SetLastError = true)]
    public static extern nint WintunStartSession(nint adapter, uint capacity);

    [DllImport(Library, SetLastError = true)]
    public static extern void WintunEndSession(nint session);

    [DllImport(Library, SetLastError = true)]
    public static extern nint WintunReceivePacket(nint session, out uint packetSize);

    [DllImport(Library, SetLastError = true)]
    public static extern void WintunReleaseReceivePacket(nint session, nint packet);

    [DllImport(Library, SetLastError = true)]
    public static extern nint WintunAllocateSendPacket(nint session, uint packetSize);

    [DllImport(Library, SetLastError = true)]
    public static extern void WintunSendPacket(nint session, nint packet);
}
