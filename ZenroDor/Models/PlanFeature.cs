using System;
using System.ComponentModel;

namespace ZenroDor.Models;

[Flags]
internal enum PlanFeature
{
    None = 0,

    [Description("Access to premium servers")]
    PremiumServers = 1,

    [Description("Unlimited traffic")]
    UnlimitedTraffic = 2,

    [Description("High speed connection")]
    HighSpeed = 4,

    [Description("Priority support")]
    PrioritySupport = 8
}
