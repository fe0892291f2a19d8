/*
 * Holds the detected default route details. Validate returns the first problem as a message, or
 * null once the gateway is present and parses as an IP address and an interface name is set. The
 * index and the IPv6 flag are not checked.
 */
using System.Net;

namespace ZenroDor.Commons;

internal class NetworkConfiguration
{
    public string DefaultGateway { get; set; }

    public string DefaultInterfaceName { get; set; }

    public bool IsIpv6Enabled { get; set; }

    public uint DefaultInterfaceIndex { get; set; }

    public string Validate()
    {
        
        if (string.IsNullOrEmpty(DefaultGateway))
        {
            return "Unable to find Default Gateway";
        }

        if (!IPAddress.TryParse(DefaultGateway, out IPAddress _))
        {
            return "Invalid Default Gateway";
        }

        if (string.IsNullOrEmpty(DefaultInterfaceName))
        {
            return "Unable to find Interface Name";
        }

        return null;
    }
}
