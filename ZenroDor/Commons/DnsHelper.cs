/*
 * Resolves a host name to its first IPv4 address and caches the answer per host. A null answer,
 * when no IPv4 address exists, is cached too, so later calls return null without a new lookup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ZenroDor.Commons;

internal static class DnsHelper
{
    private static Dictionary<string, IPAddress> _cache = new Dictionary<string, IPAddress>();

    public static async Task<IPAddress> ResolveIpv4(string host)
    {
        if (_cache.TryGetValue(host, out var cached))
        {
            return cached;
        }

        IPAddress result = (await Dns.GetHostAddressesAsync(host)).Where(x => x.GetAddressBytes().Length == 4).FirstOrDefault();
        _cache.TryAdd(host, result);
        return result;
    }
}
