/*
 * Request payload carrying a token string, sent through StreamMessenger like the other messages.
 */
using System;

namespace PeekVpn.Common.Models
{
    public class AddressAllocationRequest : ICommunicationMessage
    {
        public String Token { get; set; }
        public string Dummy { get; set; }
    }
}
