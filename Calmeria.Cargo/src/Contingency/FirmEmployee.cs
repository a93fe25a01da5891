/*
 * Describes an employee in a position at a firm. The position start and end dates carry
 * JsonIgnore, so Newtonsoft.Json serialization leaves them out while they stay available in
 * memory.
 */
using System;
using Newtonsoft.Json;

namespace Calmeria.Cargo.Contingency;

public class FirmEmployee
{
    //employee and position id
    public int EmployeeId { get; set; }
    public long PositionId { get; set; }
    public long ExternalEmployeeId { get; set; }
    public string Name { get; set; }
    [JsonIgnore]
    public DateTime PositionStartDate { get; set; }
    [JsonIgnore]
    public DateTime? PositionEndDate { get; set; }
}
