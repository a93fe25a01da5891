/*
 * Describes one candidate in a replacement list. It gives the candidate's identity, position,
 * department and rate, then reserve, request and notification flags. It also gives scheme numbers
 * for the current, previous and next period, and AML figures covering hours, overtime and
 * violations by date.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Replacement
{
    public class ReplacementModel
    {
        public int EmployeeId { get; set; }
        public long ExternalEmployeeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long PositionId { get; set; }
        public int DepartmentId { get; set; }
        public double? HourlyRate { get; set; }

        public bool IsOnReserve { get; set; }
        public bool HasRequested { get; set; }
        public bool IsNotified { get; set; }
        public bool CanSeePublishedShift { get; set; }
        public EmployeeNotifStatus EmployeeNotifStatus { get; set; }

        public int? SchemeNr { get; set; }
        public int? SchemeNrPrevious { get; set; }
        public int? SchemeNrNext { get; set; }

        public ReplacementAmlInfo AmlInfo { get; set; }
    }

    /// <summary>
    /// Groups the candidate's hours and overtime totals with any AML violations.
    /// </summary>
    public class ReplacementAmlInfo
    {
        public double HoursWorkedThisWeek { get; set; }
        public double Overtime7Days { get; set; }
        public double Overtime4Weeks { get; set; }
        public double OvertimeYearToDate { get; set; }
        /// <summary>
        /// Starts empty, so a candidate with no violations has an empty list rather than null.
        /// </summary>
        public List<AmlDateViolations> Violations { get; set; } = new List<AmlDateViolations>();
        /// <summary>
        /// Holds a message when the AML calculation fails.
        /// </summary>
        public string AmlCalculationError { get; set; }
    }
}
