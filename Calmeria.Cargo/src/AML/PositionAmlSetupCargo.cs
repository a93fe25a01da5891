/*
 * Plain record linking a position to a setup id from a given date.
 */
using System;

namespace Calmeria.Cargo.AML
{
    public class PositionAmlSetupCargo
    {
        public long PositionId { get; set; }
        public DateTime FromDate { get; set; }
        public int AmlSetupId { get; set; }
    }
}
