using System;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// A shift request status with its display value and description
    /// </summary>
    [Serializable()]
    public class ShiftStatusModel
    {
        /// <summary>
        /// Text shown for the status; for stored statuses it falls back to an empty string when the
        /// resource is missing.
        /// </summary>
        public string Description { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
