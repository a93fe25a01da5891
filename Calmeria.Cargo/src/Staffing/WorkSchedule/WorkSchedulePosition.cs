/*
 * Describes an employee position in the schedule. It builds display strings from the name,
 * external id and employment dates, and checks overlap against a date range.
 */
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkSchedulePosition
    {
        public long Id { get; set; }
        public int EmployeeId { get; set; }
        public long ExternalEmployeeId { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public double WeekWorkHours { get; set; }
        public double WorkingPercentage { get; set; }
        public int? DepartmentId { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsNotAssigned { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// With no end date only the start is shown; otherwise the text is "start - end". Both
        /// dates are formatted by ToWinTidShortDateString.
        /// </summary>
        public string EmploymentInterval => EndDate == null ? StartDate?.ToWinTidShortDateString() : StartDate?.ToWinTidShortDateString() + " - " + EndDate?.ToWinTidShortDateString();
        public string DisplayName => $"{FullName} - {ExternalEmployeeId}";
        public string DisplayNameWithDates => $"{DisplayName} ({EmploymentInterval})";

        public List<int> SkillAssignments { get; set; } = new List<int>();

        public bool IsActiveWithinInterval(DateTime start, DateTime end)
        {
            // A missing end date, or one equal to PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
            // is treated as open-ended and mapped to DateTime.MaxValue. StartDate must be set,
            // because .Value on a null StartDate throws InvalidOperationException.
            var endDate = EndDate is null || EndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MaxValue : EndDate.Value;
            return DateTimeHelper.DateIntervalsHaveOverlapInclusive(start, end, StartDate.Value, endDate);
        }
    }
}
