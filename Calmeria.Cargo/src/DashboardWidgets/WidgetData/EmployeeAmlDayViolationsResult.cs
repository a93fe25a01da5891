/*
 * Builds one dashboard row per employee position, listing the times at which working-time limits
 * are or were hit. FromAmlResultAndAssignment copies the identity, department, firm and phone
 * data. It then turns each limit time found in the calculation result into an
 * EmployeeDayViolationDisplay and sorts them earliest first. Each display is a warning while its
 * time is still ahead and an error once it has passed, each with its own resource message.
 */
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Resources;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.DashboardWidgets.WidgetData
{
    public class EmployeeAmlDayViolationsResult : IWidgetData
    {
        public int EmployeeId { get; set; }
        public long PositionId { get; set; }
        public string Name { get; set; }
        public string Department { get; set; }
        public int DepartmentId { get; set; }
        public string Firm { get; set; }
        public int FirmId { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Enumerable.Min throws InvalidOperationException on an empty ViolationInfo, so this
        /// property works only when at least one limit time was added.
        /// </summary>
        public DateTime NextViolationAt => ViolationInfo.Min(x => x.ViolationAt);
        public string ViolationSearchText 
        { 
            get 
            {
                if (ViolationInfo == null)
                    return string.Empty;
                // Joins each violation's short time text in list order with semicolons, so two
                // entries give something like 08:15;14:30, formatted by the current culture.
                return string.Join(";", ViolationInfo.Select(x => x.ViolationAt.ToShortTimeString()));
            }
        }

        public static EmployeeAmlDayViolationsResult FromAmlResultAndAssignment(
            EmployeeAssignmentCargoMini position, 
            AMLOnlineCalculationResult amlResult, 
            Dictionary<int, DepartmentNameNrCargo> departments, 
            Dictionary<int, FirmNameNrCargo> firms,
            Dictionary<int, string> phoneMap)
        {
            // phoneMap must not be null. An employee with no entry in it leaves Phone null.
            phoneMap.TryGetValue(position.EmployeeId, out var phone);
            // A null departments or firms map gives a null name. An id that is missing from a
            // non-null map throws KeyNotFoundException.
            var warnings = new EmployeeAmlDayViolationsResult()
            {
                Department = departments?[position.Department]?.NameWithId,
                DepartmentId = position.Department,
                Firm = firms?[position.Firm]?.NameWithId,
                FirmId = position.Firm,
                EmployeeId = position.EmployeeId,
                Name = position.FullName,
                PositionId = position.PositionId,
                Phone = phone
            };

            // The clock is read once, so both entries are judged against the same instant.
            var timeNow = TimeProvider.CurrentTime.Now();
            if (amlResult.RestingTimeLimitHit.HasValue)
            {
                var restTimeLimitViolation = EmployeeDayViolationDisplay.FromCurrentTime(amlResult.RestingTimeLimitHit.Value, AMLViolationType.RestingTime, timeNow);
                warnings.ViolationInfo.Add(restTimeLimitViolation);
            }

            // A working-hours time equal to PublicConstants.DATETIME_MINVALUE_FOR_WINTID() adds no
            // entry, so at most two entries are created.
            if (amlResult.WorkingHoursLimitHit != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                var violationTimeLimitViolation = EmployeeDayViolationDisplay.FromCurrentTime(amlResult.WorkingHoursLimitHit, AMLViolationType.Overtime, timeNow);
                warnings.ViolationInfo.Add(violationTimeLimitViolation);
            }

            warnings.ViolationInfo = warnings.ViolationInfo.OrderBy(x => x.ViolationAt).ToList();
            return warnings;
        }

        public List<EmployeeDayViolationDisplay> ViolationInfo { get; set; } = new List<EmployeeDayViolationDisplay>();
    }

    public class EmployeeDayViolationDisplay
    {
        public static EmployeeDayViolationDisplay FromCurrentTime(DateTime violationAt, AMLViolationType violationType, DateTime currentTime)
        {
            // Resting time uses its own resource text as the prefix, and every other type uses the
            // working-time resource.
            string violationMessage = violationType == AMLViolationType.RestingTime ? WinTid.EmployeeAmlRestingTimeLimitWarning : WinTid.EmployeeAmlViolationTimeLimitWarning;

            var violation = new EmployeeDayViolationDisplay()
            {
                ViolationMessage = violationMessage + " " + violationAt.ToShortTimeString(),
                ViolationStatus = EmployeeDayViolationStatus.Warning,
                ViolationType = violationType,
                ViolationAt = violationAt,
            };

            // A time strictly before currentTime becomes an error, and String.Format inserts the
            // short time into the passed template as argument 0. For example, a hit at 14:30 seen
            // at 15:00 is an error, while a hit at 14:30 seen at 14:30 stays a warning.
            if (violation.ViolationAt < currentTime)
            {
                string passedViolationMessage = violationType == AMLViolationType.RestingTime ? WinTid.EmployeeAmlRestingTimeLimitWarningPassed : WinTid.EmployeeAmlViolationTimeLimitWarningPassed;
                violation.ViolationStatus = EmployeeDayViolationStatus.Error;
                violation.ViolationMessage = String.Format(passedViolationMessage, violationAt.ToShortTimeString());
            }

            return violation;
        }
        public string ViolationMessage { get; set; }
        public EmployeeDayViolationStatus ViolationStatus { get; set; }
        public AMLViolationType ViolationType { get; set; }
        public DateTime ViolationAt { get; set; }
    }
}
