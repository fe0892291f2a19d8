/*
 * Pairs a message string with a runtime Type value.
 */
using System;

namespace ZenroDor.Models
{
    public class MessageContainer
    {
        public Type Type { get; set; }

        public string Message { get; set; }
    }
}
