/*
 * Builds the list of IPv4 addresses to leave out of the tunnel from stored settings, and returns
 * nothing while split tunneling is switched off.
 */
using ZenroDor.Commons;
using ZenroDor.Models;
using System.Net;
using Serilog;

namespace ZenroDor.Services
{
    internal class SplitTunnelService
    {
        private SecureStorageService _storageService;

        public SplitTunnelService(SecureStorageService storageService)
        {
            _storageService = storageService;
        }

        public async Task<IEnumerable<IPAddress>> GetExcludeList()
        {
            var splitTunnelingEnabled = await _storageService.ReadAsync<bool>(StorageKeys.SplitTunnelingEnabled);
            // A missing or unreadable setting reads as false, so the list is empty.
            if (!splitTunnelingEnabled) return Array.Empty<IPAddress>();
            var excludedAddresses = await _storageService.ReadAsync<ExcludedAddress[]>(StorageKeys.ExcludedAddress);
            excludedAddresses ??= Array.Empty<ExcludedAddress>();
            
            var watchList = new List<Task<IPAddress>>();
            foreach (var exclude in excludedAddresses)
            {
                // Entries are resolved in parallel on the thread pool, and each task yields an
                // address or null.
                watchList.Add(Task.Run(async () =>
                {
                    if (exclude.IsIpV4 && IPAddress.TryParse(exclude.Value, out var parsed))
                    {
                        return parsed;
                    }

                    // An IPv4 entry whose text fails to parse still reaches this check, and it is
                    // resolved only if it is also flagged as a domain.
                    if (exclude.IsDomain)
                    {
                        try
                        {
                            return await DnsHelper.ResolveIpv4(exclude.Value);
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    return null;
                }));
            }

            await Task.WhenAll(watchList);
            return watchList.Where(t => t.Result != null).Select(t => t.Result).ToList();
        }
    }
}
