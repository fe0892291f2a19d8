/*
 * Holds what is needed to reach one server: its endpoint, token, SNI name, country and relay flag.
 */
using System.Net;

namespace ZenroDor.Models;

internal class ServerInfo
{
    public IPEndPoint EndPoint { get; set; }

    public string Token { get; set; }

    public string CountryName { get; set; }

    public string Sni { get; set; }

    public bool IsRelay { get; set; }
}
