/*
 * Records a firm's incident with a start time and an optional end time; IsEnded is computed on
 * each read and is true once EndTime has a value.
 */
using System;

namespace Calmeria.Cargo.Contingency;

public class ContingencyIncident
{
    public int IncidentId { get; set; }
    public int FirmId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public bool IsEnded => EndTime.HasValue;
}
