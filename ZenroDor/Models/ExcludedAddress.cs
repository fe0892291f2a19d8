/*
 * One address entry, flagged as a domain, an IPv4 address, or neither.
 */
namespace ZenroDor.Models;

internal class ExcludedAddress
{
    public string Value { get; set; }

    public bool IsDomain { get; set; }

    public bool IsIpV4 { get; set; }
}
