/*
 * Tests IPAddressRange enumeration and string form in PeekVpn.Common, along with the conversion
 * between IPv4 addresses and unsigned integers.
 */
using System.Net;
using PeekVpn.Common;

namespace ZenroDor.Tests;

public class PeekVpnCommonTests
{
    [Fact]
    public void RangeEnumeratesFromItsStartToItsEnd()
    {
        var range = new IPAddressRange(IPAddress.Parse("10.0.0.254"), IPAddress.Parse("10.0.1.1"));

        // Both ends are included, and enumeration carries across the octet boundary from .255 to
        // the next .0.
        Assert.Equal(["10.0.0.254", "10.0.0.255", "10.0.1.0", "10.0.1.1"], range.Select(x => x.ToString()));
        Assert.Equal("10.0.0.254-10.0.1.1", range.ToString());
    }

    [Fact]
    public void IntegerAndAddressConversionsRoundTripInNetworkOrder()
    {
        var address = IPAddress.Parse("192.168.1.2");

        // Octets 192, 168, 1 and 2 are 0xC0, 0xA8, 0x01 and 0x02, with the first octet in the most
        // significant byte.
        Assert.Equal(0xC0A80102u, address.ConvertFromIpAddressToInteger());
        Assert.Equal(address, 0xC0A80102u.ConvertFromIntegerToIpAddress());
    }
}
