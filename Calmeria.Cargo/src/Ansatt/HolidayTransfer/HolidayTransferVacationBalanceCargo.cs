/*
 * Carries one employee position's data for a holiday transfer: identity, department, working
 * percentage, dates, and the original and current vacation allowance for a transfer year. All
 * members are plain settable properties except PositionEndDate, which never reads back as null.
 */
using System;

namespace Calmeria.Cargo.Ansatt.HolidayTransfer
{
    public class HolidayTransferVacationBalanceCargo
    {
        private DateTime? _positionEndDate;
        public int EmployeeId { get; set; }

        public long ExternalEmployeeId { get; set; }
        
        public long PositionId { get; set; }

        public int DepartmentId { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public double WorkingPercentage { get; set; }

        public DateTime EmployeeStartDate { get; set; }
        
        public DateTime? BirthDate { get; set; }
        
        public double VacationAllowanceOriginal { get; set; }
        
        public double VacationAllowanceCurrent { get; set; }

        public int VacationTransferYear { get; set; }

        public bool VacationCountedInDays { get; set; }

        public DateTime PositionStartDate { get; set; }

        public DateTime? PositionEndDate
        {
            // A stored null comes back as DateTime.MaxValue, so date comparisons against this
            // property need no null check.
            get => _positionEndDate ?? DateTime.MaxValue;
            set => _positionEndDate = value;
        }
    }
}
