#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;
using Calmeria.Service.AML;
using Calmeria.Service.ShiftService;

#endregion

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    internal class ReplacementAmlCalculator
    {
        private readonly AMLService _amlService;
        private readonly OppsettService _setupService;
        private readonly WorkScheduleOverviewDetailService _overviewDetailSvc;
        private readonly Dictionary<long, List<AmlAccumulatedSumsCargo>> AmlResultsWithShift;
        private readonly Dictionary<int, List<EmployeeAMLSetupCargo>> AmlSetupAssignments;
        private readonly Dictionary<int, AMLSetupCargo> AmlSetups;
        private readonly AMLSetupCargo DefaultAmlSetup;

        private Dictionary<long, string> AmlCalculationErrorMap { get; set; }

        internal ReplacementAmlCalculator(WorkScheduleOverviewDetailService overviewDetailSvc,
            ReplacementListingOptions options, List<ReplacementModel> substitutions, int shiftTypeIdUsed, ITransactionHelper t)
        {
            _amlService = new AMLService();
            _setupService = new OppsettService();
            _overviewDetailSvc = overviewDetailSvc;

            var overviewListingOptions = new WorkScheduleFetchOptions
            {
                ViewMode = ViewMode.Date,
                Filters = new WorkScheduleFilters
                {
                    PositionIds = substitutions.Select(x => x.PositionId).ToList(),
                    HideUnassignedRows = true,
                    IgnoreRowStates = true,
                    BypassOverviewNonStaffingData = true,
                    HideSummaries = true
                }
            };

            //Create a map that match PositionId with Schedule information
            var overviewInfoForSubstitutes = overviewDetailSvc.ListWorkScheduleOverviewGroups(overviewListingOptions, t)
                .SelectMany(x => x.Rows).ToDictionary(x => x.PositionId!.Value, x => x);

            // Must run first: it fills AmlCalculationErrorMap and the result map that the two
            // following lookups read their employee ids and emptiness check from.
            AmlResultsWithShift = GetAmlResultsForShiftToAssign(options, substitutions, shiftTypeIdUsed, overviewInfoForSubstitutes, t);
            AmlSetupAssignments = GetEmployeeAmlSetupAssignments(t);
            AmlSetups = GetAmlSetupMap(t);
            // Throws if AmlSetups is non-empty but no setup is flagged as default; stays null when
            // no AML results came back, because GetAmlSetupMap then returns null.
            DefaultAmlSetup = AmlSetups?.Values.First(x => x.DefaultSetup);
        }

        public ReplacementAmlInfo GetReplacementAmlInfo(long positionId, int employeeId, DateTime shiftDate)
        {
            var result = new ReplacementAmlInfo();

            // A calculation error for the position takes precedence: the result then carries only
            // the error, with no violations or hours.
            if (AmlCalculationErrorMap.TryGetValue(positionId, out var calculationError))
            {
                result.AmlCalculationError = calculationError;
                return result;
            }

            // Null (not an empty info) when the calculation produced no sums for this position, so
            // callers must handle a missing result.
            if (!AmlResultsWithShift.TryGetValue(positionId, out var amlSumsForPosition))
                return null;

            var shiftViolations = amlSumsForPosition.Where(x => x.IsViolationAny);
            foreach (var shiftViolation in shiftViolations)
                result.Violations.Add(new AmlDateViolations(shiftViolation.CalculatedDate, shiftViolation.ViolationMessages));

            var amlSumsToGetHoursFrom = GetAmlSumsToGetHoursFrom(employeeId, shiftDate, amlSumsForPosition);

            // No sums inside the shift's work week leaves all hour fields at their defaults
            // instead of failing.
            if (amlSumsToGetHoursFrom is not null)
            {
                // Overtime figures are rounded to whole hours, while hours worked keeps two
                // decimals, e.g. 37.456 becomes 37.46.
                result.Overtime7Days = Math.Round(amlSumsToGetHoursFrom.OvertimeCurrentWeekStipulated);
                result.Overtime4Weeks = Math.Round(amlSumsToGetHoursFrom.Overtime4Weeks);
                result.OvertimeYearToDate = Math.Round(amlSumsToGetHoursFrom.Overtime52Weeks);
                result.HoursWorkedThisWeek = Math.Round(amlSumsToGetHoursFrom.WorkhoursCurrentWeek, 2);
            }

            return result;
        }

        private AmlAccumulatedSumsCargo GetAmlSumsToGetHoursFrom(int employeeId, DateTime shiftDate, List<AmlAccumulatedSumsCargo> amlSumsForPosition)
        {
            //Find the aml setup in effect for this employee at this date
            var employeeAmlSetup = GetEmployeeAmlSetupOnDate(employeeId, shiftDate);
            // The week start depends on the employee's setup, so two employees can get different
            // weeks for the same shift date.
            var amlWorkWeekStartForShift = ShiftService.ShiftService.GetShiftWeekStartFromAmlSetup(shiftDate, employeeAmlSetup);
            // Start plus six days gives a seven-day window, e.g. a Monday start runs through
            // Sunday.
            var amlWorkWeekEnd = amlWorkWeekStartForShift.AddDays(6);

            //Find the aml hours for the calculated date within the same work week as the shift date
            var amlSumsToGetHoursFrom = amlSumsForPosition
                .Where(x => x.CalculatedDate.IsBetween(amlWorkWeekStartForShift, amlWorkWeekEnd))
                .OrderByDescending(x => x.CalculatedDate)
                .FirstOrDefault();

            // Picks the latest calculated date in that week, so the figures are the accumulated
            // sums at the end of the covered part of the week.
            return amlSumsToGetHoursFrom;
        }

        private AMLSetupCargo GetEmployeeAmlSetupOnDate(int employeeId, DateTime shiftDate)
        {
            // Employees with no assignments at all fall back to the default setup.
            if (!AmlSetupAssignments.TryGetValue(employeeId, out var employeeSetupAssignments))
                return DefaultAmlSetup;

            //Sorted descending so the first one encountered is the one in effect
            var amlSetupAssignmentsUpToDate = employeeSetupAssignments
                .Where(x => x.SetupFromDate <= shiftDate)
                .OrderByDescending(x => x.SetupFromDate)
                .ToList();

            //If none found return default
            if (amlSetupAssignmentsUpToDate.Count == 0)
                return DefaultAmlSetup;

            //If none with a SetupToDate is a match return the one that was last in effect else the default
            var mostRecentAmlOrDefault = AmlSetups[amlSetupAssignmentsUpToDate[0].AMLSetupId];
            // An assignment with an explicit end date covering the shift date wins over the most
            // recent open-ended one; among several, the latest start wins because of the
            // descending sort.
            var employeAmlSetupAtShiftDate =
                amlSetupAssignmentsUpToDate.Where(x =>
                        x.SetupFromDate <= shiftDate && !x.IsOpenEnded &&
                        x.SetupToDate >= shiftDate)
                    .Select(x => AmlSetups[x.AMLSetupId]).FirstOrDefault();

            // If no closed period covers the date, the most recently started assignment is used
            // even if its end date has passed.
            var amlSetupToUse = employeAmlSetupAtShiftDate ?? mostRecentAmlOrDefault;
            return amlSetupToUse;
        }

        private WorkScheduleRowForAml GetAmlRowFromReplacementModel(ReplacementModel replacement,
            ReplacementListingOptions options, int shiftTypeIdToUseOnDate,
            Dictionary<long, WorkScheduleRow> overviewInfoForSubstitutes)
        {
            var amlRow = new WorkScheduleRowForAml
            {
                Department = null,
                EmployeeId = replacement.EmployeeId,
                PositionId = replacement.PositionId,
                Days = new List<WorkScheduleDayForAml>()
            };

            // Existing shifts of the position come first; the replacement date is then overridden
            // or appended below.
            amlRow.Days = GetDaysForReplacementAmlRow(replacement, overviewInfoForSubstitutes);
            //Add the shift for the relevant date
            var day = amlRow.Days.Find(x => x.OverviewData.Date == options.Filters.Date);
            if (day is null)
            {
                //If this row has no day on the date to add, create one
                day = new WorkScheduleDayForAml
                {
                    OverviewData = new DayOverviewData
                    {
                        Date = options.Filters.Date
                    }
                };
                // The appended day sits at the end, so Days is not guaranteed to be in date order.
                amlRow.Days.Add(day);
            }

            //Add the shift type to use on the date
            day.ShiftTypeIds = new List<int> { shiftTypeIdToUseOnDate };

            return amlRow;
        }

        private List<WorkScheduleDayForAml> GetDaysForReplacementAmlRow(ReplacementModel replacement,
            Dictionary<long, WorkScheduleRow> overviewInfoForSubstitutes)
        {
            var days = new List<WorkScheduleDayForAml>();

            if (!overviewInfoForSubstitutes.TryGetValue(replacement.PositionId, out var positionScheduleOverview))
                return days;

            foreach (var scheduleDay in positionScheduleOverview.Days)
                //If this is empty the day will not be picked up by the calculator but will still be validated
                //for violations relevant to the 7 - 12 day, Aml 2.0, 1.8.3 et.c
                //But not for those relevant to the 3 and 4 day. The Aml for this day will be set to 0 but this does not matter. 
                //You can't sever anyone from a day they never worked.
            {
                var scheduleDayAml = new WorkScheduleDayForAml
                {
                    ShiftTypeIds = new List<int>(),
                    OverviewData = new DayOverviewData
                    {
                        Date = scheduleDay.OverviewData.Date
                    }
                };
                
                // Every day is kept; a day with shifts carries only the first shift's type, a
                // day without shifts goes with no shift types.
                if (scheduleDay.Shifts.Count > 0)
                {
                    scheduleDayAml.ShiftTypeIds = new List<int> { scheduleDay.Shifts[0].ShiftTypeId };
                }
                days.Add(scheduleDayAml);
            }

            return days;
        }

        private Dictionary<int, List<EmployeeAMLSetupCargo>> GetEmployeeAmlSetupAssignments(ITransactionHelper t)
        {
            var employeeIdsInSearch = AmlResultsWithShift.Values
                .SelectMany(x => x.Select(y => y.EmployeeId))
                .Distinct()
                .ToList();

            // Skips the service call when no employees appear in the results.
            if (employeeIdsInSearch.Count == 0)
                return new Dictionary<int, List<EmployeeAMLSetupCargo>>();

            return _amlService.ListAmlSetupAssignmentsForEmployeeIds(employeeIdsInSearch, t);
        }

        private Dictionary<int, AMLSetupCargo> GetAmlSetupMap(ITransactionHelper t)
        {
            // Null here makes DefaultAmlSetup null as well; lookups are only reached for positions
            // that have results, so this map is non-null whenever it is read.
            if (AmlResultsWithShift.Count == 0)
                return null;

            //Get a map of aml setups
            var amlSetups = _setupService.ListAllAmlSetups(t).ToDictionary(x => x.SetupId, x => x);
            return amlSetups;
        }

        /// <param name="shiftTypeIdToUseOnDate">
        /// When substituting employees can have different shifts - a shift is only available if its on the shift group
        /// of the employee doing the substitution.
        /// The substitution method allows to change the ShiftTypeId in the combination box call picker to get a list of employees
        /// and then switch the shift id to validate for other shifts then the initial ShiftType selected on
        /// the employee that is the base of  the substitution.
        /// We therefore need the substitutionId the user chooses for each of the employees and use it as the shift for
        /// that employee also for the extra days that are subject for calculation for AML.
        /// This matches what will be created for the substitutes the the user chooses.
        /// </param>
        private Dictionary<long, List<AmlAccumulatedSumsCargo>> GetAmlResultsForShiftToAssign(ReplacementListingOptions options,
            List<ReplacementModel> substitutions, int shiftTypeIdToUseOnDate,
            Dictionary<long, WorkScheduleRow> overviewInfoForSubstitutes, ITransactionHelper t)
        {
            var amlOptions = new AmlViolationsOptions
            {
                OverviewOptions = options.AmlOptions,
                Rows = new List<WorkScheduleRowForAml>()
            };

            foreach (var replacement in substitutions)
            {
                var amlRow = GetAmlRowFromReplacementModel(replacement, options, shiftTypeIdToUseOnDate, overviewInfoForSubstitutes);
                amlOptions.Rows.Add(amlRow);
            }

            //Perform the AML calculation and check for violations
            //We do not look at the violations here at this time - we're only collecting the aml results
            //violations for all employees to save them creating deviations on the calendar when
            //they hit their AML breakage limits.
            //Its up to their own responsibility to check whether they've been substituted and take
            //the level of aml breakage into account.
            //We will in the UI mark the dates where the AML limits begin to break.
            var overviewData = _overviewDetailSvc.GetAmlResultsForOptions(amlOptions, t);
            var allAmlResultsNotBreakingForSubstitution = overviewData.SumsResult;
            // Set as a side effect so GetReplacementAmlInfo can report errors per position; the
            // constructor relies on this call running before any lookup.
            AmlCalculationErrorMap = allAmlResultsNotBreakingForSubstitution.Errors;
            var amlSumsForRows = allAmlResultsNotBreakingForSubstitution.Sums;
            // Grouped by position, so each position maps to all its calculated dates; the
            // calculation covers every substitute in a single request.
            return amlSumsForRows.GroupBy(x => x.PositionId).ToDictionary(x => x.Key, x => x.ToList());
        }
    }
}
