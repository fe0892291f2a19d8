/*
 * Message payload holding an allocated address string and a list of DNS server strings.
 */
namespace PeekVpn.Common.Models
{
    public class AddressAllocatedMessage : ICommunicationMessage
    {
        public string Address { get; set; }
        public string[] DnsServers { get; set; }
    }
}
