/*
 * Pairs a named response object with the time it was requested.
 */
using System;

namespace ZenroDor.Models;

internal class CachedResponse
{
    public string Name { get; set; }

    public object Response { get; set; }

    public DateTime RequestDate { get; set; }
}
