/*
 * Pairs a position id with a read-only flag.
 */
using System;

namespace Calmeria.Cargo.Sikkerhet
{
    [Serializable]
    public class PositionAssignment
    {
        public PositionAssignment()
        {}

        /// <summary>
        /// Parses the id with Convert.ToInt64, so null gives 0 and non-numeric text throws
        /// FormatException.
        /// </summary>
        public PositionAssignment(string positionId, bool readOnly) : this(Convert.ToInt64(positionId), readOnly)
        {}

        public PositionAssignment(long positionId, bool readOnly)
        {
            PositionId = positionId;
            ReadOnly = readOnly;
        }

        public long PositionId { get; set; }
        public bool ReadOnly { get; set; }
    }
}
