using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Cargo class for showing full info for a single Shift with competences.
    /// </summary>
    [Serializable()]
    public class ShiftSubstitutionModel
    {
        #region employee info
        public string PositionDescription { get; set; }

        /// <summary>
        /// Held as a string here, while the other shift cargos use a long id.
        /// </summary>
        public string ShiftId { get; set; }

        public string PositionId { get; set; }

        public string ExternalEmployeeId { get; set; }

        public int EmployeeId { get; set; }

        public int DepartmentId { get; set; }

        public string DepartmentName { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Null when no rate is known.
        /// </summary>
        public double? HourlyRate { get; set; }

        /// <summary>
        /// Expected to hold one of the ShiftConstants request status keys.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// The overtime windows are 52 weeks, 4 weeks and 7 days, each with its own value and
        /// warning flag.
        /// </summary>
        public ShiftRequestHourStateModel OvertimeIn52Weeks { get; set; }

        public ShiftRequestHourStateModel OvertimeIn4Weeks { get; set; }

        public ShiftRequestHourStateModel OvertimeIn7Days { get; set; }

        /// <summary>
        /// Employee hour info
        /// </summary>
        public ShiftRequestHourStateModel HoursWorkedThisWeek { get; set; }
        #endregion employee info

        /// <summary>
        /// Work on the day before, the same day and the day after the shift, used to judge rest
        /// time around the substitution.
        /// </summary>
        public SubstitutionWorkDayModel PreviousDayWorkModel { get; set; }
        public SubstitutionWorkDayModel SameDayWorkModel { get; set; }
        public SubstitutionWorkDayModel NextDayWorkModel { get; set; }

        /// <summary>
        /// Starts as an empty list so callers can add competences without a null check.
        /// </summary>
        public List<ShiftCompetenceModel> Competences { get; set; } = new List<ShiftCompetenceModel>();

        public bool HasRequestedShift { get; set; }

        /// <summary>
        /// Defines whether or not the given employee is assigned the shift
        /// </summary>
        public bool IsAssigned { get; set; }

        /// <summary>
        /// Defines whether or not the shift can be substituted through SMS.
        /// </summary>
        public bool CanSendSms { get; set; }

        /// <summary>
        /// This is for determining if the employee is on call (and hence should be shown with a different marker)
        /// </summary>
        public bool IsOnReserve { get; set; }

        public bool HasAmlSetupOnDate { get; set; }

        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// Cargo class for showing an employee's work on a single day.
    /// </summary>
    [Serializable()]
    public class SubstitutionWorkDayModel
    {
        public DateTime Date { get; set; }

        /// <summary>
        /// False when the pair list is null or empty, so a day with no pairs reads as having no
        /// primary shift.
        /// </summary>
        public bool HasPrimary
        {
            get
            {
                if (WorkHourPairList != null)
                {
                    return (WorkHourPairList.Any(x => x.IsPrimary));

                }

                return false;

            }
        }

        public bool HasPairs
        {
            get
            {
                // True only when the list is non-null and holds at least one pair.
                return WorkHourPairList != null && WorkHourPairList.Count > 0;
            }
        }

        /// <summary>
        /// Schema number of the primary shift on this day; it is not checked against
        /// WorkHourPairList.
        /// </summary>
        public int PrimarySchemaOnDay { get; set; }

        public List<SubstitutionWorkHourPairModel> WorkHourPairList { get; set; }
    }

    /// <summary>
    /// A single block of work within an employee's day.
    /// </summary>
    [Serializable()]
    public class SubstitutionWorkHourPairModel
    {
        public int SchemaNr { get; set; }

        /// <summary>
        /// Hours actually worked, which can differ from the planned start and end times.
        /// </summary>
        public double ActualWorkHours { get; set; }

        public string Description { get; set; }

        public bool IsPrimary { get; set; }

        public ShiftRequestHourStateModel DateWorkHoursStart { get; set; }

        public ShiftRequestHourStateModel DateWorkHoursEnd { get; set; }
    }
}
