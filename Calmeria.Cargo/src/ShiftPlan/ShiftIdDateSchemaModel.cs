using System;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Tiny object containing date, shiftId and schema
    /// </summary>
    [Serializable()]
    public class ShiftIdDateSchemaModel
    {
        public DateTime Date { get; set; }

        public long ShiftId { get; set; }

        /// <summary>
        /// The mskjema number of the shift on that date.
        /// </summary>
        public int MSchemaValue { get; set; }
    }
}
