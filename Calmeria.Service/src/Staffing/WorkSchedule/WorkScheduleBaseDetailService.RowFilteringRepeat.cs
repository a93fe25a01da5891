/*
 * Turns raw work-schedule rows into the indexed rows, positions and display texts a schedule view
 * shows, and applies the user's fetch options to them. FilterEmployeeRows is the main path: it
 * narrows the rows, attaches staffing and vacancy plan positions through AddPositionsToRows, and
 * clears positions past their end through FilterDaysByPositionStartAndEndDate. It then builds one
 * or more rows per employee with a single shared AMLCalculator whose per-employee state is reset
 * in each loop pass. FilterUnassignedRows and FilterPositionsByFilteredShiftTypes apply the text,
 * person-type and debitor filters, while the RowHasFilteredShiftType methods decide row
 * visibility. FilterGroupsAndRowsByOffset pages the result across department groups by using up
 * options.Skip and options.Take in order.
 */
using Newtonsoft.Json;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Service.Beregning;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Renders a TimeSpan as a clock time by adding it to DateTime.MinValue and formatting with
        /// the invariant culture; e.g. 8h30m with pattern "HH:mm" gives "08:30", while 25h gives
        /// "24:00".
        /// </summary>
        private static string FormatTimeOfDay(TimeSpan time, string timeFormat)
        {
            // A full day or more cannot be a time of day, so it is shown as 24:00.
            return time.TotalHours >= 24 ? "24:00" : DateTime.MinValue.Add(time).ToString(timeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the label for one day's scheme: a list of day-off category names, the shift's
        /// time ranges with categories, or, for absence schemes, the category periods. Returns an
        /// empty string when neither day-off branch applies and shift is null.
        /// </summary>
        private static string GetSchemeDisplayName(BeregningsskjemaCargo dayScheme, SchemeWithDetailedWorkHours shift)
        {
            // Category names sorted by name; this order fixes the comma-joined day-off text and
            // which name the label for a shift without splits uses.
            List<WorkHourCategory> workHoursCategoryList = dayScheme.MinutesByWorkCategory.Select(x => x.WorkHourCategory).OrderBy(x => x.Name).ToList();

            // Intersect yields distinct categories, so the counts only match when every listed
            // category is in the day-off set and none repeats; with no categories both counts are
            // zero and the flag is true, but neither day-off branch then applies.
            var shiftHasAllDayOffCategories = dayScheme.MinutesByWorkCategory.Select(x => x.WorkHourCategory)
                .Intersect(Calculator.Helpers.CalculatorHelper.AllDayOffWorkHours).ToList()?.Count == workHoursCategoryList.Count;

            // A scheme is an absence scheme when any category period's category carries an
            // AbsenceWorkHourCategoryBehavior; null period or behavior lists count as no match.
            bool isAbsenceScheme = dayScheme.CategoryPeriods?.Any(x => x.WorkHourCategory.Behaviors?.Any(b => b is AbsenceWorkHourCategoryBehavior) == true) == true;

            // The pattern comes from the current culture, but formatting runs with the invariant
            // culture, so only the layout of the pattern follows the user's culture.
            var timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

            if (!isAbsenceScheme)
            {
                // A single day-off category is shown by its bare name.
                if (shiftHasAllDayOffCategories && workHoursCategoryList.Count == 1)
                {
                    return workHoursCategoryList.First().Name;
                }
                else if (shiftHasAllDayOffCategories && workHoursCategoryList.Count > 1)
                {
                    string allDayOffCategories = string.Empty;

                    // This lists the day-off categories on this scheme.
                    foreach (WorkHourCategory weekdayCategory in workHoursCategoryList)
                    {
                        allDayOffCategories += $"{weekdayCategory.Name},";
                    }

                    // Names are joined with a trailing comma, which is cut off and replaced by a
                    // period; e.g. categories A and B give "A,B.".
                    return $"{(allDayOffCategories.EndsWith(",") ? allDayOffCategories.Remove(allDayOffCategories.LastIndexOf(",")) : allDayOffCategories)}.";
                }
                else
                {
                    // Splits are shown one per line, ordered by start time.
                    if (shift != null && shift.Splits.Count > 0)
                    {
                        // Each split becomes "start..end category"; an end earlier than the start,
                        // or a 0..0 split, is shown as 24:00, so a 22:00-06:00 split reads
                        // "22:00..24:00". Lines are joined with " \n" and each newline is then
                        // turned into an HTML break.
                        return string.Join(" \n", shift.Splits.OrderBy(p => p.ShiftStart).Select(split =>
                            $"{FormatTimeOfDay(split.ShiftStart, timeFormat)}.." +
                            $"{(split.ShiftStart.TotalMinutes > split.ShiftEnd.TotalMinutes || (split.ShiftStart.TotalMinutes == 0 && split.ShiftEnd.TotalMinutes == 0) ? "24:00" : FormatTimeOfDay(split.ShiftEnd, timeFormat))} " +
                            $"{split.WorkHourCategory.Name}"))?.Replace("\n", "<br />");
                    }
                    else if (shift != null && shift.Splits.Count == 0)
                    {
                        // A zero end time means the shift runs to the end of the day, so it
                        // becomes 24 hours, which FormatTimeOfDay prints as "24:00".
                        var isAllDay = shift.ShiftEnd == TimeSpan.Zero;
                        var shiftEnd = shift.ShiftEnd;

                        if (isAllDay)
                            shiftEnd = new TimeSpan(24, 0, 0);

                        // The label uses the alphabetically first category name, or no name when
                        // the scheme has no categories.
                        return $"{FormatTimeOfDay(shift.ShiftStart, timeFormat)}..{FormatTimeOfDay(shiftEnd, timeFormat)} {(workHoursCategoryList.Count() > 0 ? workHoursCategoryList.First().Name : "")}";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            else
            {
                var text = string.Empty;

                // Absence periods are ordered by their From value and each is written as "From..To
                // category" with the current short time pattern.
                foreach (var period in dayScheme.CategoryPeriods.OrderBy(p => p.From))
                {
                    text += ($"{period.From.ToString(timeFormat, CultureInfo.InvariantCulture)}..{period.To.ToString(timeFormat, CultureInfo.InvariantCulture)} {period.WorkHourCategory.Name}");
                }

                return text;

            }
        }

        /// <summary>
        /// Produces the final rows keyed by a running index: first one or more rows per distinct
        /// employee, then rows with a position but no employee, then rows with neither. The input
        /// passes, in this order, the staffing-plan and unassigned-row filters, plan position
        /// matching and end-date clearing before it is grouped; each step reads what the previous
        /// one attached or cleared.
        /// </summary>
        private Dictionary<long, WorkScheduleRow> FilterEmployeeRows(IEnumerable<WorkScheduleRow> combinedRows, UsersWorkScheduleCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t)
        {
            // Any selected staffing plan position type limits the input to rows that already carry
            // a staffing plan position.
            bool showStaffingPlanPositionTypes = (options.StaffingPlanPositionTypes?.Count ?? 0) > 0;
            bool showUnassignedRows = options.ShowUnassignedRows == true;
            // Lecture positions are looked up when no position types are selected or the "On" type
            // is among them.
            bool showLectures = (options.PositionTypes?.Count ?? 0).Equals(0) || options.PositionTypes.Contains((int)DepartmentPositionTypeETA.On);

            IEnumerable<WorkScheduleRow> rowsToUse = showStaffingPlanPositionTypes ? combinedRows.Where(r => r.StaffingPlanPosition != null).ToList() : combinedRows;

            if (showUnassignedRows)
            {
                // FilterUnassignedRows removes from the list it receives, so a new list is passed
                // here.
                rowsToUse = FilterUnassignedRows(rowsToUse.ToList(), options, usersCaches);
            }

            // Add new positions created on top of the 'rowsToUse' list
            rowsToUse = AddPositionsToRows(usersCaches, rowsToUse);

            // Nullify the positions of rows that fall outside any previous or next position start and end date
            if (rowsToUse?.Count() > 0)
            {
                // Only runs for a non-empty sequence; rows dated after a person's position ended
                // lose their position and department here.
                rowsToUse = FilterDaysByPositionStartAndEndDate(rowsToUse);
            }

            // One representative row per employee id: GroupBy keeps the first row for each
            // MedarbejderId, so later rows of the same employee are not used as the loop source.
            var rowsWithUniqueEmployeeId = rowsToUse.Where(r => r.Employee != null)?.GroupBy(r => r.Employee.MedarbejderId).Select(r => r.FirstOrDefault()).ToList();
            // Rows with a position but no employee become one output row each, after all employee
            // rows.
            var rowsWithUnassigned = rowsToUse.Where(r => r.Employee == null && r.Position != null)?.ToList();
            // Rows with neither employee nor position are appended last, still keeping their
            // department.
            var rowsWithPositionHolderNull = rowsToUse.Where(r => r.Employee == null && r.Position == null)?.ToList();


            // Both repositories share the caller's transaction helper t.
            var ansættelsessagService = PersistansProvider.GetRepository<AnsSag_DA, Ansættelsessag>(t);
            var arbejdstidsplanDA = PersistansProvider.GetRepository<Arbejdstidsplan_DA, Arbejdstidsplan>(t);


            // Create one AmlCalculator instance that is shared throughout the execution of the method.
            var collectiveAgreement = usersCaches.CollectiveAgreementCalculator.PopulationCategory.CollectiveAgreement;
            // The administration structure is cloned for the initial calculator setup, and an
            // empty structure is used when there is none.
            var deps = usersCaches.CollectiveAgreementCalculator.AdministrationStructure == null ? null : usersCaches.CollectiveAgreementCalculator.AdministrationStructure.Clone();
            var YTDCalculation = collectiveAgreement?.YTDCalculation;

            // One calculator serves all employees; its employment case, shift plans and related
            // fields are overwritten for each employee inside the loop, so a value left by a
            // previous employee must not be read before it is set again.
            var amlCalculator = new AMLCalculator(new List<CollectiveAgreementVersion>() { collectiveAgreement });
            amlCalculator.YTDCalculation = YTDCalculation;
            amlCalculator.CivilStatusHistory = usersCaches.CollectiveAgreementCalculator.CivilStatusHistory;
            amlCalculator.PopulationCategory = usersCaches.CollectiveAgreementCalculator.PopulationCategory;
            amlCalculator.AdministrationStructure = deps ?? new AdministrationStructure();

            // Dictionary to hold last combined row for each employee or one row per unassigned position.
            var dic = new Dictionary<long, WorkScheduleRow>();

            // Running key and Index for the result; each Add uses the current value as both key
            // and Index before the increment, so keys run 0, 1, 2 and so on without gaps.
            int i = 0;

            // For every row with a position: the position's employee id, a start that is the later
            // of the row start and the employee's start date from the first matching employee row,
            // the row end, and the longest EndDateTime minus StartDateTime among that employee's
            // rows. Example: row start on day 1 and employee start on day 5 gives a start on day
            // 5.
            var workSchedulePositions = rowsToUse.Where(x => x.Position != null)
                        .Select(r => new
                        {
                            r.Position.MedarbejderId,
                            StartDateTime = (rowsToUse.Where(e => e.Employee != null && e.Employee.MedarbejderId.HasValue && e.Employee.MedarbejderId.Equals(r.Position.MedarbejderId))?.Select(m => m.Employee.StartDate).FirstOrDefault() > r.StartDateTime) ? rowsToUse.Where(e => e.Employee != null && e.Employee.MedarbejderId.HasValue && e.Employee.MedarbejderId.Equals(r.Position.MedarbejderId))?.Select(m => m.Employee.StartDate).FirstOrDefault() : r.StartDateTime,
                            EndDateTime = r.EndDateTime,
                            MaxDiffEndAndStartDate = rowsToUse.Where(x => x.Employee != null && r.Position.MedarbejderId == x.Employee.MedarbejderId && r.Position.MedarbejderId != null)?.GroupBy(x => x.Employee.MedarbejderId)?.Select(x => x.Select(y => y.EndDateTime.Value - y.StartDateTime.Value).Max()).FirstOrDefault()
                        }).ToList();


            // Per employee: load the employment case, reset and refill the calculator state,
            // gather and filter positions, then add the rows.
            foreach (var employeeRow in rowsWithUniqueEmployeeId)
            {
                var ansættelsessag = ansættelsessagService.HentByMedarbejderID(employeeRow.Employee.MedarbejderId.Value);


                // The case is used only when the repository reported no exception and returned a
                // list; its first entry is taken, or null when the list is empty.
                if (!ansættelsessagService.Exception.Any() && ansættelsessag != null)
                {
                    amlCalculator.Ansættelsessagen = ansættelsessag.FirstOrDefault();
                }
                else
                    amlCalculator.Ansættelsessagen = null;

                // Cleared before every employee so shift plans loaded for a previous employee
                // never carry over.
                amlCalculator.ShiftPlans = null;


                // Only these two employment types load shift plans, which later lets
                // GetEAPositions work directly from them.
                if (amlCalculator.Ansættelsessagen != null && (amlCalculator.Ansættelsessagen.Type == AnsættelsesType.Fastlønnet || amlCalculator.Ansættelsessagen.Type == AnsættelsesType.FastlønnetLaaneUdlaan))
                {
                    // Reads the most recent valid plans for this single employee as of now under
                    // the population category's agreement; the full-time figure is the agreement's
                    // weekly minutes divided by 60, e.g. 2220 minutes gives 37 hours.
                    var arbejdsplaner = arbejdstidsplanDA.ReadByEmployeeIDAndValidandMostRecentAndWorkTimeAgreement(new List<int>() { employeeRow.Employee.MedarbejderId.Value }, DateTime.Now, new List<int>() { usersCaches.CollectiveAgreementCalculator.PopulationCategory.CollectiveAgreementId }, yearlyFullFTE: (double)amlCalculator.CollectiveAgreements?.FirstOrDefault()?.JaevnFordelingMinutesPerWeek / 60, isUsingStatsModellen: false);

                    if (arbejdsplaner.Any())
                    {
                        // Each plan is completed with its time table, on-duty table and events
                        // through two further reads by plan id before it is handed to the
                        // calculator.
                        foreach (var plan in arbejdsplaner)
                        {
                            var timeTable = arbejdstidsplanDA.ReadByIDWithTimeTableAndOnDuty(plan.Id);
                            var @event = arbejdstidsplanDA.ReadByIDWithEvent(plan.Id);
                            plan.TimeTable = timeTable.TimeTable;
                            plan.OnDutyTable = timeTable.OnDutyTable;
                            plan.Events = @event.Events;
                        }

                        try
                        {
                            // The cache's administration structure itself is set here, replacing
                            // the one set before the loop, and it stays in place for later
                            // employees.
                            amlCalculator.AdministrationStructure = usersCaches.CollectiveAgreementCalculator.AdministrationStructure;
                            amlCalculator.ShiftPlans = arbejdsplaner;
                            amlCalculator.WorkTimeCards = null;
                        }
                        catch (Exception e)
                        {

                            Console.WriteLine(e.StackTrace);
                        }

                        // Worktime accounts are only attached when the collective agreement has a
                        // YTD calculation.
                        if (YTDCalculation != null)
                        {
                            amlCalculator.ShiftPlanWorktimeAccounts = usersCaches.AccountListsCache;
                        }
                    }
                }
                else
                    amlCalculator.PopulationCategory.CollectiveAgreement.ShowNumbersWithTwoDecimalsAsIntegers = false;

                // Without FetchPositions each employee gets exactly one row with no position.
                if (options.FetchPositions)
                {
                    // Candidate positions come from this employee's projected positions, matched
                    // by employee id, and are narrowed by the person-type and debitor filters.
                    var positions = FilterPositionsByFilteredShiftTypes(rowsToUse.Where(r => r.Employee != null && r.Employee.MedarbejderId == employeeRow.Employee.MedarbejderId), workSchedulePositions.Where(r => r.MedarbejderId == employeeRow.Employee.MedarbejderId).Select(r => { return new WorkSchedulePosition { StartDateTime = r.StartDateTime, EndDateTime = r.EndDateTime, MaxDiffEndAndStartDate = r.MaxDiffEndAndStartDate }; }).ToList(), options, usersCaches);
                    if (showLectures)
                    {
                        // Lecture positions are only added for these six employment types.
                        if (amlCalculator.Ansættelsessagen != null && (amlCalculator.Ansættelsessagen.Type == AnsættelsesType.Fastlønnet || amlCalculator.Ansættelsessagen.Type == AnsættelsesType.FastlønnetLaaneUdlaan || amlCalculator.Ansættelsessagen.Type == AnsættelsesType.Lønnet || amlCalculator.Ansættelsessagen.Type == AnsættelsesType.Honorarlønnet || amlCalculator.Ansættelsessagen.Type == AnsættelsesType.Timelønnet || amlCalculator.Ansættelsessagen.Type == AnsættelsesType.Funktionærlønnet))
                        {
                            // With shift plans the positions come straight from them; otherwise
                            // the EA time plans are read, their events filtered to now, and
                            // positions are added for each EA number that has a time in the day.
                            if (amlCalculator.ShiftPlans != null && amlCalculator.ShiftPlans.Count() > 0)
                            {
                                positions = amlCalculator.GetEAPositions(employeeRow.Employee.MedarbejderId.Value, DateTime.Now, departmentId: employeeRow.Employee.AnsættelseDepartmentId, positions: positions);
                            }
                            else
                            {
                                var arbejdsplan = amlCalculator.GetEATimePlans(employeeRow.Employee.MedarbejderId.Value);
                                var ean = amlCalculator.FilterEAEventsOnSchedule(arbejdsplan, DateTime.Now);

                                if (ean != null && ean.EANumbers != null && ean.EANumbers.Count() > 0)
                                {
                                    foreach (var eanNumber in ean.EANumbers)
                                    {
                                        var timeInDay = amlCalculator.GetEATimeInDay(ean, eanNumber);
                                        if (timeInDay != null)
                                        {
                                            positions = amlCalculator.GetEAPositions(employeeRow.Employee.MedarbejderId.Value, DateTime.Now, timeInDay, employeeRow.Employee.AnsættelseDepartmentId, positions: positions);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The first position, or null when there are none, goes on the employee's
                    // first row; each further position gets its own row. Example: at i = 4 with
                    // three positions, keys 4, 5 and 6 are used and i ends at 7.
                    dic.Add(i, new WorkScheduleRow { Index = i++, Employee = employeeRow.Employee, Position = positions.FirstOrDefault() });
                    bool first = false;
                    // The flag skips the first position, which already sits on the row added
                    // above.
                    foreach (var position in positions)
                    {
                        if (!first)
                        {
                            first = true;
                            continue;
                        }

                        dic.Add(i, new WorkScheduleRow { Index = i++, Employee = employeeRow.Employee, Position = position });
                    }


                }
                else
                    dic.Add(i, new WorkScheduleRow { Index = i++, Employee = employeeRow.Employee });
            }

            foreach (var unassignedRow in rowsWithUnassigned)
            {
                dic.Add(i, new WorkScheduleRow { Index = i++, Position = unassignedRow.Position, Department = unassignedRow.Department, DepartmentId = unassignedRow.Department?.DepartmentId, Employee = unassignedRow.Employee });
            }

            foreach (var staffingPlanPosition in rowsWithPositionHolderNull)
            {
                dic.Add(i, new WorkScheduleRow { Index = i++, Position = staffingPlanPosition.Position, Department = staffingPlanPosition.Department, DepartmentId = staffingPlanPosition.Department?.DepartmentId, Employee = staffingPlanPosition.Employee });
            }

            // Keys come from the single counter, so no Add meets a duplicate key.
            return dic;
        }

        /// <summary>
        /// Attaches cached vacancy and staffing plan positions to the rows, and expands or drops
        /// rows that only have a staffing plan position. Rows are returned unchanged when no plan
        /// version exists or any present version has Sequence 0.
        /// </summary>
        private static IEnumerable<WorkScheduleRow> AddPositionsToRows(UsersWorkScheduleCaches usersCaches, IEnumerable<WorkScheduleRow> rowsToUse)
        {
            bool isValidPlan = true;

            if (usersCaches.VacancyPlanVersion == null && usersCaches.StaffingPlanVersion == null)
                isValidPlan = false;
            if (usersCaches.VacancyPlanVersion != null && usersCaches.VacancyPlanVersion.Sequence.Equals(0))
                isValidPlan = false;
            if (usersCaches.StaffingPlanVersion != null && usersCaches.StaffingPlanVersion.Sequence.Equals(0))
                isValidPlan = false;
            if (!isValidPlan)
                return rowsToUse;

            // Results go into a new list; rows that are dropped or expanded are not carried over
            // as they were.
            var rowsToReturn = new List<WorkScheduleRow>();

            foreach (var row in rowsToUse)
            {
                if (row.Position == null)
                {
                    if (row.StaffingPlanPosition == null)
                    {
                        // A row without any position is dropped when a staffing plan row covers
                        // the same person over an overlapping period. The person matches by
                        // PersonNr, or, when this row's PersonNr is 0, by identical first name,
                        // last name and email.
                        if (rowsToUse.Any(r => r.StaffingPlanPosition != null && (r.StaffingPlanPosition.PersonNr == row.PersonNr || row.PersonNr == 0 && r.LastName == row.LastName && r.FirstName == row.FirstName && r.Email == row.Email) && (row.Date.StartDateTime <= r.StaffingPlanPosition.EndTimestamp && row.Date.EndDateTime >= r.StaffingPlanPosition.StartTimestamp))) continue;
                        rowsToReturn.Add(row);
                    }
                    else if (row.Position == null && row.StaffingPlanPosition != null)
                    {
                        // The row is replaced by one row per cached staffing plan position of the
                        // same employee whose dates overlap it; with no overlap the row
                        // disappears. The new rows reuse the original Index, so several may share
                        // one.
                        foreach (var position in usersCaches.StaffingPlanPositions.Where(p => p.EmployeeId == row.StaffingPlanPosition.EmployeeId && row.StaffingPlanPosition.StartTimestamp.Date <= p.EndTimestamp && row.StaffingPlanPosition.EndTimestamp.Date >= p.StartTimestamp.Date))
                        {
                            rowsToReturn.Add(new WorkScheduleRow { Index = row.Index, Employee = row.Employee, StaffingPlanPosition = position });
                        }
                    }
                }
                else
                {
                    // For a row with a position, the first cached vacancy plan position with the
                    // same position id and shift times whose dates cover the row's start and end
                    // dates is attached; the row object itself is modified.
                    var vacancyPosition = usersCaches.VacancyPlanPositions.Where(
                    p => p.PositionId == row.Position.PositionId &&
                    p.Shift.ShiftStart == row.Position.ShiftStart &&
                    p.Shift.ShiftEnd == row.Position.ShiftEnd &&
                    p.StartTimestamp.Date <= row.StartDateTime.Value.Date &&
                    p.EndTimestamp.Date >= row.EndDateTime.Value.Date
                    ).FirstOrDefault();
                    if (vacancyPosition != null)
                        row.VacancyPlanPosition = vacancyPosition;

                    // The staffing plan position is matched by the same rules and replaces the one
                    // already on the row only when a match is found.
                    var staffingPosition = usersCaches.StaffingPlanPositions.Where(
                        p => p.PositionId == row.Position.PositionId &&
                        p.Shift.ShiftStart == row.Position.ShiftStart &&
                        p.Shift.ShiftEnd == row.Position.ShiftEnd &&
                        p.StartTimestamp.Date <= row.StartDateTime.Value.Date &&
                        p.EndTimestamp.Date >= row.EndDateTime.Value.Date
                        ).FirstOrDefault();
                    if (staffingPosition != null)
                        row.StaffingPlanPosition = staffingPosition;

                    rowsToReturn.Add(row);
                }
            }
            return rowsToReturn.ToList();
        }

        /// <summary>
        /// Clears Position and Department on a person's rows dated after one of that person's
        /// positions has ended, unless a later position of the same person started before the
        /// position row's date.
        /// </summary>
        private static IEnumerable<WorkScheduleRow> FilterDaysByPositionStartAndEndDate(IEnumerable<WorkScheduleRow> rows)
        {
            // ToList copies only references, so setting properties through secondFilter changes
            // the same row objects the loops read.
            List<WorkScheduleRow> secondFilter = rows.ToList();

            foreach (var employeeRow in rows)
            {
                // A person is identified by a non-zero PersonNr, or by equal email, first and last
                // name for rows whose PersonNr is 0; this pass visits each of that person's rows
                // that has a position.
                foreach (var position in rows.ToList().Where(r => r.Position != null && (r.PersonNr == employeeRow.PersonNr && employeeRow.PersonNr != 0 || (r.PersonNr == 0 && r.Email == employeeRow.Email && r.FirstName == employeeRow.FirstName && r.LastName == employeeRow.LastName))))
                {
                    // The next position is the earliest-dated row of the same person whose
                    // position starts on a later date than this position ends.
                    var nextPosition = rows.Where(r => (r.PersonNr == employeeRow.PersonNr && employeeRow.PersonNr != 0 || (r.PersonNr == 0 && r.Email == employeeRow.Email && r.FirstName == employeeRow.FirstName && r.LastName == employeeRow.LastName)) && r.Position != null && r.Position.StartTimestamp.Date > position.Position.EndTimestamp.Date).OrderBy(r => r.Date.StartDateTime).FirstOrDefault();

                    // When that next position began before this row's date, the clearing for this
                    // position is skipped.
                    if (nextPosition != null && nextPosition.Position.StartTimestamp.Date < position.Date.StartDateTime)
                        continue;
                    else
                    {
                        // Each of the person's rows without a staffing plan position whose date
                        // starts after the position's end date is cleared; e.g. a position ending
                        // on day 10 clears rows from day 11 on.
                        foreach (var row in rows.ToList().Where(r => r.StaffingPlanPosition == null && (r.PersonNr == employeeRow.PersonNr && employeeRow.PersonNr != 0 || (r.PersonNr == 0 && r.Email == employeeRow.Email && r.FirstName == employeeRow.FirstName && r.LastName == employeeRow.LastName)) && r.Date.StartDateTime > position.Position.EndTimestamp.Date))
                        {
                            // The row is found again by Index; First throws when no row with that
                            // Index exists.
                            secondFilter.Where(r => r.Index == row.Index).First().Position = null;
                            secondFilter.Where(r => r.Index == row.Index).First().Department = null;
                        }
                    }
                }
            }
            return secondFilter;
        }

        /// <summary>
        /// Narrows the list in four passes: the position text filter, duplicate staffing plan rows,
        /// staffing plan rows whose employee already holds a position row, and the person text
        /// filter. The first two passes remove from the list that was passed in.
        /// </summary>
        private IEnumerable<WorkScheduleRow> FilterUnassignedRows(List<WorkScheduleRow> rows, WorkScheduleFetchOptions options, UsersWorkScheduleCaches usersCaches)
        {
            // Filter the unassigned rows by the filter in text field
            if (!string.IsNullOrWhiteSpace(options.Filter))
            {
                // Iterates a copy, so removing from rows does not disturb the loop; rows without a
                // position pass this step untouched.
                foreach (var row in rows.ToList())
                {
                    if (row.Position == null)
                        continue;

                    // A position row survives when the filter occurs, ignoring case, in its
                    // description, in any note text of the closing remark or of the open posting,
                    // or in one of the five department names.
                    if (row.Position.DescriptionLocalized != null && row.Position.DescriptionLocalized.Contains(options.Filter, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (row.Position.ArbejdspladsÅbentOpslagAfslutningsBemærkning != null && row.Position.ArbejdspladsÅbentOpslagAfslutningsBemærkning.Bemærkning != null && row.Position.ArbejdspladsÅbentOpslagAfslutningsBemærkning.Bemærkning.Any(n => n != null && n.Tekst.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    if (row.Position.ArbejdspladsÅbentOpslag != null && row.Position.ArbejdspladsÅbentOpslag.Bemærkning != null && row.Position.ArbejdspladsÅbentOpslag.Bemærkning.Any(n => n != null && n.Tekst.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    if (row.Position.Department != null && row.Position.Department.DepartmentName != null && (row.Position.Department.DepartmentName.NameUS.Contains(options.Filter, StringComparison.OrdinalIgnoreCase) || row.Position.Department.DepartmentName.NameDK.Contains(options.Filter, StringComparison.OrdinalIgnoreCase) || row.Position.Department.DepartmentName.NameDE.Contains(options.Filter, StringComparison.OrdinalIgnoreCase) || row.Position.Department.DepartmentName.NameNO.Contains(options.Filter, StringComparison.OrdinalIgnoreCase) || row.Position.Department.DepartmentName.NameSE.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)))
                        continue;

                    rows.Remove(row);
                }
            }

            // Check for duplicate start date and ending date and remove them, since staffing plan positions are a bit off.
            if (rows.Where(r => r.Position == null && r.StaffingPlanPosition != null).Count() > 0)
            {
                // Staffing-plan-only rows are grouped by start date, end date and position id;
                // only groups with more than one row count as duplicates.
                var duplicates = rows.Where(r => r.Position == null && r.StaffingPlanPosition != null)
                    .GroupBy(n => new { start = n.StaffingPlanPosition.StartTimestamp.Date, end = n.StaffingPlanPosition.EndTimestamp.Date, positionId = n.StaffingPlanPosition.PositionId }).Where(n => n.Count() > 1).ToList();

                foreach (var activePosition in usersCaches.ActivePositions.Where(p => p.EmployeeId != null))
                {
                    foreach (var duplicate in duplicates)
                    {
                        // For each active position held by an employee, the duplicates on exactly
                        // its start and end dates are cut down to their first row.
                        foreach (var row in duplicate.Where(d => d.StaffingPlanPosition.StartTimestamp.Date == activePosition.StartTimestamp.Date && d.StaffingPlanPosition.EndTimestamp.Date == activePosition.EndTimestamp.Date).Skip(1))
                        {
                            rows.Remove(row);
                        }
                    }
                }
            }

            List<WorkScheduleRow> unassignedRowsToReturn = rows.ToList();

            // Employee ids of the staffing-plan-only rows, repeats included.
            var staffingPosition = rows.Where(r => r.Position == null && r.StaffingPlanPosition != null)?.Select(s => s.StaffingPlanPosition.EmployeeId).ToList();

            var commonElements = staffingPosition;
            foreach (var staffingPositionEmployeeId in commonElements)
            {
                // When an employee already has a row with a position, all of that employee's
                // staffing-plan-only rows are removed.
                if (unassignedRowsToReturn.Any(r => r.Position != null && r.Position.MedarbejderId != null && r.Position.MedarbejderId == staffingPositionEmployeeId))
                    unassignedRowsToReturn.RemoveAll(r => r.Position == null && r.StaffingPlanPosition != null && r.StaffingPlanPosition.EmployeeId == staffingPositionEmployeeId);
            }

            // With a filter set, a row is kept only when it matches one of the person checks
            // below; rows with neither a position employee nor a staffing plan position are
            // removed. Together with the first pass, a surviving position row matched both.
            foreach (var row in unassignedRowsToReturn.ToList())
            {
                if (!options.Filter.IsNullOrWhiteSpace())
                {
                    if (row.Position != null && row.Position.Medarbejder != null)
                    {
                        if (row.Position.Medarbejder.Navn != null && row.Position.Medarbejder.Navn.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)) continue;
                        if (row.Position.Medarbejder.Telefon != null && row.Position.Medarbejder.Telefon.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)) continue;
                        if (row.Position.Medarbejder.Email != null && row.Position.Medarbejder.Email.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)) continue;
                        // Ids are compared as whole strings, so filter "12" does not match id 123,
                        // while the name, phone and email checks match substrings.
                        if (row.Position.Medarbejder.MedarbejderId != null && row.Position.Medarbejder.MedarbejderId.ToString().Equals(options.Filter)) continue;
                    }

                    if (row.StaffingPlanPosition != null)
                    {
                        if (row.StaffingPlanPosition.FirstName != null && row.StaffingPlanPosition.FirstName.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)) continue;
                        if (row.StaffingPlanPosition.LastName != null && row.StaffingPlanPosition.LastName.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)) continue;
                        if (row.StaffingPlanPosition.Phone != null && row.StaffingPlanPosition.Phone.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)) continue;
                        if (row.StaffingPlanPosition.Email != null && row.StaffingPlanPosition.Email.Contains(options.Filter, StringComparison.OrdinalIgnoreCase)) continue;
                        if (row.StaffingPlanPosition.ID != null && row.StaffingPlanPosition.ID.ToString().Equals(options.Filter)) continue;

                        // A row also stays when its position's employee id or its person number
                        // matches the staffing plan position; zero or null person numbers never
                        // match.
                        if (row.Position != null)
                        {
                            if (row.Position.Medarbejder != null)
                            {
                                if (row.Position.Medarbejder.MedarbejderId != null && row.Position.Medarbejder.MedarbejderId.Equals(row.StaffingPlanPosition.EmployeeId)) continue;
                                if (row.Position.MedarbejderId != null && row.Position.MedarbejderId.Equals(row.StaffingPlanPosition.EmployeeId)) continue;
                            }

                            if (row.Position.PersonNr != 0 && row.Position.PersonNr != null && row.StaffingPlanPosition.PersonNr != 0 && row.StaffingPlanPosition.PersonNr != null && row.Position.PersonNr.Equals(row.StaffingPlanPosition.PersonNr)) continue;
                        }
                    }

                    unassignedRowsToReturn.Remove(row);
                }
            }

            return unassignedRowsToReturn;
        }

        /// <summary>
        /// Labels and filters one employee's positions by person type and by debitor type.
        /// Positions outside the selected types are either emptied or removed, and the list passed
        /// in is changed and returned.
        /// </summary>
        private List<WorkSchedulePosition> FilterPositionsByFilteredShiftTypes(IEnumerable<WorkScheduleRow> rows, List<WorkSchedulePosition> positions, WorkScheduleFetchOptions options, UsersWorkScheduleCaches usersCaches)
        {
            // Filter positions by person type
            var personTypes = TypeSettings.GetForType("Medarbejder", "PersonTypeETA")?.Values?.ToList();
            // Filtering only happens when the number of selected non-zero person types differs
            // from the number of configured types, e.g. 2 of 4 selected; selecting all of them
            // leaves the positions as they are.
            if (personTypes?.Count > 0 && !options.PersonTypes.Count(x => !x.Equals(0)).Equals(personTypes.Count))
            {
                foreach (var position in positions.ToList())
                {
                    position.EffectiveTimelineContentETA3!.MetaData ??= new();
                    // The person type label is the setting whose number equals the hours part of
                    // the position's TimeZoneUtcOffset; the metadata is then stored again as a
                    // Newtonsoft JSON string.
                    position.EffectiveTimelineContentETA3.MetaData.FilterArbejdsplanTypeTekst = personTypes.Where(t => t.NumberValue.GetValueOrDefault() == position.TimeZoneUtcOffset.Hours).FirstOrDefault()?.StringValue;

                    position.EffectiveTimelineContentETA3.MetadataString = Newtonsoft.Json.JsonConvert.SerializeObject(position.EffectiveTimelineContentETA3.MetaData);
                    // A position whose hours value is not among the selected person types is kept
                    // with zero start and end if it is not a vacancy and has a label; otherwise it
                    // is removed.
                    if (options.PersonTypes.Where(p => Convert.ToInt32(p) == position.TimeZoneUtcOffset.Hours).Count() == 0)
                    {
                        if (!position.EffectiveTimelineContentETA3.EtaType.Equals((int)EffectiveTimelineContentETAType.Vacancy) && position.EffectiveTimelineContentETA3.MetaData.FilterArbejdsplanTypeTekst != null)
                        {
                            position.ShiftStart = TimeSpan.Zero;
                            position.ShiftEnd = TimeSpan.Zero;
                        }
                        else
                            positions.Remove(position);
                    }
                }
            }

            // Filter positions on Employee type on stillings level
            var debitorTyper = TypeSettings.GetForType("DbStilling", "DbStillingDebitorType")?.Values?.ToList();
            // Same rule for debitor types: nothing is filtered when every configured type is
            // selected.
            if (debitorTyper?.Count > 0 && !options.Debitor.Count(x => !x.Equals(0)).Equals(debitorTyper.Count))
            {
                foreach (var position in positions.ToList())
                {
                    // Positions with no debitor type are neither labelled nor removed.
                    if (position.DebitorType != null)
                    {
                        position.EffectiveTimelineContentETA3!.MetaData ??= new();
                        position.EffectiveTimelineContentETA3.DebitorType = position.DebitorType;
                        // A debitor type of "0" is looked up under a fixed setting value; any
                        // other type is looked up by its own text.
                        var val = position.DebitorType == "0" ? TypeSettings.GetForValue("DbStilling", "DbStillingDebitorType", "Evsano Kommune")?.StringValue : TypeSettings.GetForValue("DbStilling", "DbStillingDebitorType", position.DebitorType.ToString())?.StringValue;
                        if (val != null)
                        {
                            position.EffectiveTimelineContentETA3.MetaData.StillingDebitorType = val;
                        }
                        // With a debitor selection, a position whose debitor number, parsed with
                        // Convert.ToInt32, is not selected is removed.
                        if (!options.Debitor.IsNullOrEmpty())
                        {
                            if (options.Debitor.Count() == 1)
                            {
                                if (!options.Debitor.Contains(Convert.ToInt32(position.DebitorType)))
                                    positions.Remove(position);
                            }
                            else if (!options.Debitor.Contains(Convert.ToInt32(position.DebitorType)))
                                positions.Remove(position);
                        }
                    }
                }
            }
            return positions;
        }

        /// <summary>
        /// Returns true when none of the show filters is set, and also outside week mode or when
        /// DayNr is negative; in week mode with a day number, at least one row in options.Rows must
        /// pass RowHasFilteredShiftType.
        /// </summary>
        private bool OnlyShowRowsWithFilteredShiftTypes(WorkScheduleFetchOptions options)
        {
            if (options.ShowStaffingPlanPositionTypes.IsNullOrEmpty() && options.ShowPositionTypes.IsNullOrEmpty() && options.ShowPersonTypes.IsNullOrEmpty() && options.ShowLayerFilter.IsNullOrEmpty())
                return true;

            bool rowHasFilteredShiftTypeInDayMode = options.Mode == WorkScheduleMode.WeekSchedule && options.DayNr >= 0;

            return !rowHasFilteredShiftTypeInDayMode || options.Rows.Any(row => RowHasFilteredShiftType(row, options, Stuff.Cache));
        }

        /// <summary>
        /// Decides whether a row passes the debitor and position type filters. Every row passes
        /// when Debitor is null or its non-zero entries number as many as the configured debitor
        /// types; otherwise a row without a position never passes.
        /// </summary>
        private bool RowHasFilteredShiftType(WorkScheduleRow row, WorkScheduleFetchOptions options, UsersWorkScheduleCaches usersCaches)
        {
            var debitorTyper = TypeSettings.GetForType("DbStilling", "DbStillingDebitorType")?.Values?.ToList();
            int debitorTyperTotalCount = debitorTyper == null ? 0 : debitorTyper.Count();
            bool debitorSettingsNotSetToShowAll = options.Debitor != null ? options.Debitor.Count(x => !x.Equals(0)) != debitorTyperTotalCount : false;

            if (!debitorSettingsNotSetToShowAll)
                return true;

            if (row.Position != null)
            {
                // Passes when no debitor is selected and no staffing plan type filter is set, or
                // when the On position type is shown and no person type filter is set.
                if ((options.Debitor == null || options.Debitor.Count.Equals(0) && options.ShowStaffingPlanPositionTypes == null) || options.ShowPositionTypes?.Contains((int)DepartmentPositionTypeETA.On) == true && options.ShowPersonTypes == null) return true;


                // A worktime position with no debitor type always passes.
                if (row.Position.DebitorType.IsNullOrWhiteSpace() && row.Position.EffectiveTimelineContentETA3?.Content is WorktimePositionETA)
                {
                    return true;
                }

                if (row.Position.DebitorType != null)
                {
                    // Worktime positions, and positions with a person-type label or a non-zero
                    // offset hour, pass when their debitor number is selected.
                    if (row.Position.EffectiveTimelineContentETA3?.Content is WorktimePositionETA && options.Debitor.Contains(Convert.ToInt32(row.Position.DebitorType)))
                    {
                        return true;
                    }
                    if ((row.Position.EffectiveTimelineContentETA3?.MetaData?.FilterArbejdsplanTypeTekst != null || row.Position.TimeZoneUtcOffset.Hours != 0)
                        && options.Debitor.Contains(Convert.ToInt32(row.Position.DebitorType)))
                    {
                        return true;
                    }
                }

                // Otherwise the row passes only if an unlocked cached vacancy plan position
                // matches its position id and shift times, and: for a shift whose category id
                // gives null from PositiveLong, the row's position types must lack Off; for
                // others, no position type filter is set or On is in it.
                if (usersCaches.VacancyPlanPositions.Any(p => p.PositionId == row.Position.PositionId && p.Shift.ShiftStart == row.Position.ShiftStart && p.Shift.ShiftEnd == row.Position.ShiftEnd && !p.VacancyPlan.VacancyPlanMetaData.LockedByStaffingPlan && ((p.Shift.WorkHourCategoryId.PositiveLong() == null ? !row.PositionTypes.Contains((int)DepartmentPositionTypeETA.Off) : options.ShowPositionTypes.IsNullOrEmpty() || options.ShowPositionTypes.Contains((int)DepartmentPositionTypeETA.On)))))
                {
                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Adds dayNr whole days to a fixed base moment; day 3 gives the base time three days
        /// later, and negative numbers go back.
        /// </summary>
        private DateTime ConvertTemplateDayNrToDate(int dayNr)
        {
            //sunday & 8:00
            var bruh = new DateTime(2000, 1, 2, 8, 0, 0).AddDays(dayNr);
            return bruh;
        }

        private bool RowHasFilteredShiftTypeInDayMode(WorkScheduleDay day, DateTime dayDate, DateTime filterStart, DateTime filterEnd, UsersWorkScheduleCaches usersCaches)
        {
            // Rows that are not part of staffing plans does not have positions. We can not be sure that does not fulfill the requirement
            // as our time plan tool calculates what shift types are required on a day, so if this row is in the time plan tool, show it
            if (!day.Rows.Any(r => r.Position != null) && day.GetAbsenceAndHolidayRows().Count > 0) return true;

            // The timeplan tool may show data in positions without them being part of a staffing plan. Show lecture and vacancy rows.
            if (!day.Rows.Any(r => r.Position != null) && day.Rows.Any(r => r.Position == null)) return true;

            // New default fetch options are passed, so the check uses their Debitor and show
            // settings rather than the caller's.
            return day.Rows.Any(row => RowHasFilteredShiftType(row, new WorkScheduleFetchOptions(), usersCaches));
        }

        /// <summary>
        /// Pages rows across department groups in order; a group left with no rows is dropped, and
        /// options.Skip is decreased as rows are skipped, so the call changes options.
        /// </summary>
        private static List<WorkScheduleGroup> FilterGroupsAndRowsByOffset(List<WorkScheduleGroup> departmentGroups, WorkScheduleFetchOptions options)
        {
            // The keep budget starts at Take. Example: Skip 20 and Take 10 give a budget of
            // 10.
            int nrOfEmployeesToKeep = options.Take;

            var returnList = new List<WorkScheduleGroup>();

            foreach (var deptGroup in departmentGroups)
            {
                // The budget is passed by ref and shrinks as groups keep rows. Example: Skip 20,
                // Take 10, groups of 15, 12 and 8 rows: the first group is skipped whole (Skip 5),
                // the second keeps its last 7 (budget 3), the third keeps its first 3, and any
                // later group is empty.
                var filteredRowsInDepartment = GetFilteredRowsInDepartment(deptGroup, options, ref nrOfEmployeesToKeep);
                if (filteredRowsInDepartment.Count == 0) continue;

                deptGroup.Rows = filteredRowsInDepartment;
                returnList.Add(deptGroup);
            }

            return returnList;
        }

        /// <summary>
        /// Applies the remaining skip and budget to one group; the group's own Rows list is
        /// shortened in place by the skip before any trimming.
        /// </summary>
        private static List<WorkScheduleRow> GetFilteredRowsInDepartment(WorkScheduleGroup deptGroup, WorkScheduleFetchOptions options, ref int nrOfEmployeesToKeep)
        {
            // An exhausted budget returns an empty list, so every later group is dropped.
            if (nrOfEmployeesToKeep == 0) return new List<WorkScheduleRow>();

            List<WorkScheduleRow> rowsInDepartment = deptGroup.Rows;

            // A group smaller than the remaining skip is skipped whole; a group of exactly that
            // size falls through and ends empty.
            if (deptGroup.Rows.Count < options.Skip)
            {
                options.Skip -= deptGroup.Rows.Count;
                return new();
            }

            // Remove employees from this department if they are in index before our skip (and not new group created due to an employee split range)
            int nrOfElementsToRemove = Math.Min(options.Skip, rowsInDepartment.Count);
            // Count is at least Skip here, so RemoveRange stays within the list.
            rowsInDepartment.RemoveRange(0, options.Skip);
            options.Skip -= nrOfElementsToRemove;

            // Remove the exceeding rows in department
            if (rowsInDepartment.Count > nrOfEmployeesToKeep) rowsInDepartment = rowsInDepartment.Take(nrOfEmployeesToKeep).ToList();
            // The budget drops by the rows kept, whether or not Take trimmed them into a new list
            // that the caller assigns back to the group.
            nrOfEmployeesToKeep -= rowsInDepartment.Count;

            return rowsInDepartment;
        }
    }
}
