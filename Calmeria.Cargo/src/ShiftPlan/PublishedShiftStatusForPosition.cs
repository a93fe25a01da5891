/*
 * A flat, serializable view of one published shift together with its request status for a single
 * position.
 */
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable]
    public class PublishedShiftStatusForPosition
    {
        #region Public properties

        public long ShiftId { get; set; }
        public DateTime Date { get; set; }
        public string CreatedBy { get; set; }
        public ShiftTypeEnum Type { get; set; }
        public int MSkjema { get; set; }
        /// <summary>
        /// Nullable but defaulting to int.MinValue, so an unset value reads as int.MinValue rather
        /// than null.
        /// </summary>
        public int? PSkjema { get; set; } = int.MinValue;
        public int DepartmentId { get; set; }
        public long? SubstitutionFor { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
        public ShiftRequestStatusForPosition StatusForPosition { get; set; }
        public long PositionId { get; set; }

        public override string ToString()
        {
            // Formats as date, shift id, status and position id.
            return $"{Date}: {ShiftId}: {StatusForPosition} for {PositionId}";
        }

        #endregion
    }
}
