/*
 * Plain settable filter values for a replacement listing, with no logic of its own;
 * ReplacementListingOptions.Validate throws when Filters is null or when MinDate or MaxDate is
 * DateTime.MinValue or DateTime.MaxValue.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Replacement
{
    /// <summary>
    /// The three lists start empty, never null. The dates default to DateTime.MinValue until they
    /// are set.
    /// </summary>
    public class ReplacementFilters
    {
        public List<int> DepartmentIds { get; set; } = new List<int>();
        public List<int> Skills { get; set; } = new List<int>();
        public List<long> PositionIds { get; set; } = new List<long>();

        public bool OnlyInReserve { get; set; }
        public bool ShowEmployeesWorkingSameDayViaScheme { get; set; }
        public bool ShowEmployeesWorkingSameDayViaShiftType { get; set; }
        
        public bool OnlyShowRequestedEmployees { get; set; }
        public bool OnlyShowNotifiedEmployees { get; set; }
        public bool OnlyShowPublishedEmployees { get; set; }
        public bool ShowApprovedEmployees { get; set; }

        public bool ShowWithAmlViolations { get; set; }
        /// <summary>
        /// Validate checks MaxDate and MinDate but never Date, so Date can stay at
        /// DateTime.MinValue and still pass.
        /// </summary>
        public DateTime MaxDate { get; set; }
        public DateTime MinDate { get; set; }
        public DateTime Date { get; set; }
    }
}
