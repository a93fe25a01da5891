using System;

namespace Calmeria.Cargo.Fravaer
{
    /// <summary>
    /// A period when a position is absent; a null ToDate means open-ended.
    /// </summary>
    public class PositionAbsence
    {
        public long PositionId { get; set; }

        /// <summary>
        /// The first day the position will be absent
        /// </summary>
        public DateTime FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        /// <summary>
        /// If ToDate == null, will return <see cref="DateTime.MaxValue"/>
        /// </summary>
        public DateTime ToDateSanitized => ToDate ?? DateTime.MaxValue;
        public PositionAbsenceType AbsenceType { get; set; }
    }
}
