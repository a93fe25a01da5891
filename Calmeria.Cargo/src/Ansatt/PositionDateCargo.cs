/*
 * Holds a position's start and end dates and exposes sanitized copies that replace the
 * PublicConstants minimum-date marker with open bounds.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class PositionDateCargo : IPositionDateCargo
    {
        public long PositionId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool IsNew { get; set; }

        public int EmployeeId { get; set; }

        public DateTime SanitizedStartDate
        { 
            get
            {
                // On the start date, the marker becomes DateTime.MinValue.
                return StartDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() 
                       ? DateTime.MinValue
                       : StartDate;
            }
        }

        public DateTime SanitizedEndDate
        {
            get
            {
                // On the end date, the same marker becomes DateTime.MaxValue instead, so a range
                // holding the marker on both dates reads as unbounded at both ends.
                return EndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() 
                       ? DateTime.MaxValue
                       : EndDate;
            }
        }
    }
}
