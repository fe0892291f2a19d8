using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ZenroDor.Commons;

internal static class NetworkConfigurator
{
    public static IPAddress WinTunServerIpv4 { get; } = IPAddress.Parse("10.0.0.1");

    public static Task<NetworkConfiguration> ScanDefaultConfiguration()
    {
        return Task.Run(() =>
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                    !networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                    continue;

                var properties = networkInterface.GetIPProperties();
                var gateway = properties.GatewayAddresses.Select(x => x.Address).FirstOrDefault(x =>
                    x.AddressFamily == AddressFamily.InterNetwork && !x.Equals(IPAddress.Any));
                if (gateway is null)
                    continue;

                return new NetworkConfiguration
                {
                    DefaultGateway = gateway.ToString(),
                    DefaultInterfaceName = networkInterface.Name,
                    DefaultInterfaceIndex = (uint)properties.GetIPv4Properties().Index,
                    IsIpv6Enabled = networkInterface.Supports(NetworkInterfaceComponent.IPv6)
                };
            }

            return new NetworkConfiguration();
        });
    }

    public static uint GetInterfaceIndexByName(string name)
    {
        var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Name == name)
                               ?? throw new UserException($"Network interface '{name}' not found");
        return (uint)networkInterface.GetIPProperties().GetIPv4Properties().Index;
    }

    public static void SetStaticIPv4(string interfaceName, string ip, string mask)
    {
        var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Description == interfaceName || x.Name == interfaceName)
                               ?? throw new UserException($"Network interface '{interfaceName}' not found");
        Run("netsh", $"interface ipv4 set address name=\"{networkInterface.Name}\" static {ip} {mask}");
    }

    public static void AddRoute(IPAddress destination, IPAddress mask, IPAddress gateway, uint interfaceIndex, uint metric)
    {
        Run("route", $"add {destination} mask {mask} {gateway} metric {metric} if {interfaceIndex}");
    }

    public static void SetIpv6InterfaceState(string interfaceName, bool enabled)
    {
        var command = enabled ? "Enable-NetAdapterBinding" : "Disable-NetAdapterBinding";
        Run("powershell", $"-NoProfile -Command \"{command} -Name '{interfaceName}' -ComponentID ms_tcpip6\"");
    }

    public static void SetDnsClientServerAddress(uint interfaceIndex, string[] servers)
    {
        var addresses = string.Join(",", servers.Select(x => $"'{x}'"));
        Run("powershell", $"-NoProfile -Command \"Set-DnsClientServerAddress -InterfaceIndex {interfaceIndex} -ServerAddresses {addresses}\"");
    }

    public static void SetIpv4InterfaceMtu(uint interfaceIndex, int mtu)
    {
        Run("netsh", $"interface ipv4 set subinterface {interfaceIndex} mtu={mtu} store=active");
    }

    private static void Run(string fileName, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
        {
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd() + error.Result;
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{fileName} {arguments} failed ({process.ExitCode}): {output}");
    }
}
