/*
 * Holds a snapshot of a service's state: its status, when it was last updated, its heartbeat time
 * and interval, and an optional second heartbeat.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Calmeria.Cargo.DataCollection;

[Serializable]
[SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "This is part og the Bluefjord System style")]
public class DataCollectionStatusCargo
{
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1121:UseBuiltInTypeAlias", Justification = "Kari has an idea for this rule, but I'm sticking with the StyleCop rule")]
    public DateTime LastUpdated { get; set; }

    public ServiceStatusEnum Status { get; set; }

    public DateTime Heartbeat { get; set; }

    public int HeartbeatInterval { get; set; }

    /// <summary>
    /// Nullable, unlike Heartbeat, so it can be left unset.
    /// </summary>
    public DateTime? BcommHeartbeat { get; set; }
}
