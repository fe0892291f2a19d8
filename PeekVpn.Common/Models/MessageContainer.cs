/*
 * Envelope that pairs a payload's JSON text with its type, so the reader knows which type to
 * deserialize into.
 */
using System;

namespace PeekVpn.Common.Models
{
    public class MessageContainer
    {

        public Type Type { get; set; }

        public string Message { get; set; }

    }
}
