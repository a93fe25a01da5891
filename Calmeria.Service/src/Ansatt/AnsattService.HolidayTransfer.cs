/*
 * Builds the holiday-transfer list for the employees on positions assigned to a user, for the
 * current vacation year. The vacation year's start and end form a closed interval. The calculated
 * assignments give the employees and positions, and employees are kept only if their employment
 * and positions overlap both this vacation year and the following one. That set is narrowed to
 * employees whose overlapping positions have every date in the year calculated. For those, one
 * balance row per employee is chosen by best position, and the vacation category's corrected
 * results are summed into taken, remaining and adjustment figures. Every lookup runs on one
 * transaction object, created here when the caller passes none.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Ansatt.HolidayTransfer;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Prosjekt;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Calmeria.Service.Registrering;
using Calmeria.Service.Sikkerhet;
using Ical.Net.DataTypes;

namespace Calmeria.Service.Ansatt
{
    public partial class AnsattService : AbstractService
    {
        internal GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo> ListEmployeeHolidayTransfer(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo> result = new GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo>();
            // When the caller passes no transaction, t is a transaction of this method's own, so
            // only then is it aborted on failure and finalized in the finally block; a caller's
            // transaction is left for the caller to end.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The end date is derived from the start date, so the start must be read first;
                // the interval is closed at both ends.
                DateTime vacationYearStartDate = GetStartDateForVacationYear(t);
                DateTime vacationYearEndDate = GetEndDateForHolidayYear(vacationYearStartDate);

                var holidayTransferInterval = new DateTimeInterval(vacationYearStartDate, vacationYearEndDate, isOpenEnded: false);

                // Only the values of the assignment map are used; each mini cargo carries the
                // EmployeeId and PositionId that every later filter and result lookup joins on.
                var activeAssignedPositions = _assignmentsService.ListAllUserAssignedPositionsAsMiniCargos(userId, t, AssignmentQueryType.CalculatedAssignments)
                    .Values.ToList();

                EmployeeService es = new EmployeeService();
                // The employee ids can repeat, once per assigned position; the returned map is
                // keyed by employee id and holds each employee's AllPositions, which the two
                // filters below index into.
                var employeesWithPositions = es.ListEmployeeCargosWithPositionsFromListOfEmployeeIds(activeAssignedPositions.Select(x => x.EmployeeId).ToList(), t);
                
                // The first filter works on employment and position dates alone; the second
                // queries calculation state only for the ids that pass it.
                var employeeIdsTransferrable = ListEmployeeIdsOfEmployeesThatCanBeTransferred(holidayTransferInterval, employeesWithPositions, activeAssignedPositions);
                
                // The calculated set is a subset of the transferrable set; both go on, since
                // balances are loaded for the first and only the second ends up in the result.
                var employeeIdsCalculated = ListEmployeeIdsWhoHaveRequiredDataCalculatedDuringTransferYear(employeeIdsTransferrable, holidayTransferInterval, employeesWithPositions, t);

                result = GenerateEmployeeVacationMap(employeeIdsTransferrable, employeeIdsCalculated, holidayTransferInterval, activeAssignedPositions, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure when fetching vacation transfer for user " + userId, ex);
                if (transaction == null)
                {
                    // Abort happens before rethrowing, and finalization still follows in the
                    // finally block.
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        private GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo> GenerateEmployeeVacationMap(
            HashSet<int> employeeIdsToUse, HashSet<int> employeeIdsWithCalculatedDataWithinInterval, DateTimeInterval holidayTransferInterval, List<EmployeeAssignmentCargoMini> assignedPositions, ITransactionHelper t)
        {
            ResultatService resultatService = new ResultatService();

            GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo> result =
                new GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo>();

            // An empty id set returns before the ferie_kode lookup, so an invalid vacation
            // category does not throw when there is nothing to report.
            if (employeeIdsToUse.Count == 0)
            {
                return result;
            }

            // The ferie_kode system value names the vacation category whose corrected results
            // count as taken vacation.
            WtSystemCargo wtSystem = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.ferie_kode, t);

            int vacationCategoryId = GetVacationCategoryOrThrowExceptionIfInvalid(wtSystem);

            var allVacationBalances = ListEmployeeVacationBalance(employeeIdsToUse, holidayTransferInterval, t);

            // Positions are taken only for the employees in the set, so results for employees
            // filtered out earlier are never queried.
            var positionIdsInvolved = assignedPositions
                .Where(x => employeeIdsToUse.Contains(x.EmployeeId)).Select(x => x.PositionId);

            // The results are daily corrected values for the one vacation category, across the
            // whole closed vacation-year interval.
            var allVacationResults = resultatService.ListDailyCorrectedResultsForTimeIntervalAndCategories(
                positionIdsInvolved.ToList(), holidayTransferInterval, new List<int> { vacationCategoryId },
                t);

            result = WorkUpTransferHolidayList(
                allVacationBalances, employeeIdsWithCalculatedDataWithinInterval, allVacationResults, assignedPositions);
            
            return result;
        }

        /// <summary>
        /// Fills in the vacation taken in the transfer year (the vacation category's corrected
        /// results on the employee's assigned positions, summed in hours and in days), what remains
        /// of the current allowance in the unit the employee's vacation is counted in (the other
        /// unit keeps its not-computed marker) and the adjustment (current less original allowance).
        /// Only employees whose days in the transfer year are all calculated are listed, keyed by
        /// employee id, since the others' taken vacation is not known yet.
        /// </summary>
        private static GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo> WorkUpTransferHolidayList(
            Dictionary<int, EmployeeHolidayTransferCargo> vacationBalances, HashSet<int> employeeIdsCalculated,
            List<DagligResultatCorrectedResult> vacationResults, List<EmployeeAssignmentCargoMini> assignedPositions)
        {
            // Results are grouped by AnsattNr, and those group keys are looked up below with
            // position ids.
            var resultsByPosition = vacationResults.GroupBy(x => x.AnsattNr).ToDictionary(x => x.Key, x => x.ToList());
            var transferList = new Dictionary<int, EmployeeHolidayTransferCargo>();

            // Balances for employees outside the calculated set are skipped, so they are not in
            // the returned list at all.
            foreach (var balance in vacationBalances.Values.Where(x => employeeIdsCalculated.Contains(x.EmployeeId)))
            {
                // Distinct position ids stop a position with several assignments from having its
                // results summed more than once; positions with no results are skipped rather than
                // failing the lookup.
                var employeeResults = assignedPositions.Where(x => x.EmployeeId == balance.EmployeeId).Select(x => x.PositionId).Distinct()
                    .Where(resultsByPosition.ContainsKey).SelectMany(x => resultsByPosition[x]).ToList();

                // With no results the sums are 0, so taken vacation becomes 0 and remaining equals
                // the right for the year; e.g. a right of 25 days and 12 days taken gives 13
                // remaining.
                balance.TakenVacationHours = employeeResults.Sum(x => x.KorrigertResultat);
                balance.TakenVacationDays = employeeResults.Sum(x => x.KorrigertResultatDager);
                if (balance.VacationCountMethod == VisningsModusEnum.Days)
                {
                    balance.RemainingVacationDays = balance.RightToThisYear - balance.TakenVacationDays;
                }
                else
                {
                    balance.RemainingVacationHours = balance.RightToThisYear - balance.TakenVacationHours;
                }
                balance.Adjustment = balance.RightToThisYear - balance.EarnedHolidayThisYear;

                // The balances dictionary has one entry per employee id, so Add never meets a
                // duplicate key here.
                transferList.Add(balance.EmployeeId, balance);
            }

            return new GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo>(transferList);
        }

        private Dictionary<int, EmployeeHolidayTransferCargo> ListEmployeeVacationBalance(HashSet<int> employeeIds, DateTimeInterval holidayTransferInterval, ITransactionHelper t)
        {
            IEnumerable<HolidayTransferVacationBalanceCargo> allVacationBalances;
            // Above 2000 ids the query runs with no id filter and the rows are filtered in memory;
            // at 2000 or fewer the id set is passed to the query. Either way balances are read as
            // of the interval's end date.
            if (employeeIds.Count > 2000)
            {
                allVacationBalances = _ansattSqlDb.ListEmployeeVacationBalance(null, holidayTransferInterval.End, t);
                allVacationBalances = allVacationBalances
                    .Where(x => employeeIds.Contains(x.EmployeeId));
            }
            else
            {
                allVacationBalances = _ansattSqlDb.ListEmployeeVacationBalance(employeeIds, holidayTransferInterval.End, t);
            }
            
            return CreateHolidayTransferCargoDictionaryWithBestPositionData(allVacationBalances);
        }
        
        public Dictionary<int, EmployeeHolidayTransferCargo> CreateHolidayTransferCargoDictionaryWithBestPositionData(IEnumerable<HolidayTransferVacationBalanceCargo> balances)
        {
            // Today is read once, so every employee's position choice uses the same date.
            DateTime today = TimeProvider.CurrentTime.Today();

            if (balances == null)
            {
                return new Dictionary<int, EmployeeHolidayTransferCargo>();
            }
            // The rows can hold several positions per employee; grouping gives one group per
            // employee, and each group yields one cargo.
            var groupedBalances = balances
                .GroupBy(x => x.EmployeeId)
                .ToList();

            Dictionary<int, EmployeeHolidayTransferCargo> result =
                new Dictionary<int, EmployeeHolidayTransferCargo>(groupedBalances.Count());

            foreach (var employeeRow in groupedBalances)
            {
                // Falls back to the group's first row when no position has started by today,
                // because the selection then returns null.
                HolidayTransferVacationBalanceCargo source =
                    SelectBestPositionForHolidayTransfer(employeeRow.ToList(), today)
                    ?? employeeRow.First();
                
                // Original and current allowance are each passed twice, and every taken, remaining
                // and adjustment value starts at int.MinValue as a not-computed marker until the
                // transfer list fills it in.
                result[employeeRow.Key] = new EmployeeHolidayTransferCargo(
                    source.EmployeeId,
                    source.PositionId,
                    source.DepartmentId,
                    $"{source.LastName} {source.FirstName}",
                    source.WorkingPercentage,
                    source.EmployeeStartDate,
                    source.BirthDate,
                    source.VacationAllowanceOriginal,
                    source.VacationAllowanceOriginal,
                    source.VacationAllowanceCurrent,
                    source.VacationAllowanceCurrent,
                    vacationTransferYear: source.VacationTransferYear,
                    takenVacationDays: int.MinValue,
                    takenVacationHours: int.MinValue,
                    remainingVacationDays: int.MinValue,
                    remainingVacationHours: int.MinValue,
                    adjustment: int.MinValue,
                    displayMode: source.VacationCountedInDays ? VisningsModusEnum.Days : VisningsModusEnum.Hours,
                    externalEmployeeId: source.ExternalEmployeeId,
                    positionStartDate: source.PositionStartDate);
            }

            return result;
        }
        
        private static HolidayTransferVacationBalanceCargo SelectBestPositionForHolidayTransfer(IEnumerable<HolidayTransferVacationBalanceCargo> positions, DateTime today)
        {
            List<HolidayTransferVacationBalanceCargo> positionList = positions.ToList();

            // First choice is a position covering today, both ends inclusive, with the highest
            // working percentage, and the lowest position id on a tie; e.g. active positions at
            // 50% and 80% give the 80% one.
            HolidayTransferVacationBalanceCargo positionWithMostWorkingHours =
                positionList.Where(x => x.PositionStartDate <= today && x.PositionEndDate >= today)
                    .OrderByDescending(x => x.WorkingPercentage)
                    .ThenBy(z => z.PositionId)
                    .FirstOrDefault();

            if (positionWithMostWorkingHours != null)
            {
                return positionWithMostWorkingHours;
            }

            // With no position covering today, the choice is among positions already started:
            // latest end date first, then higher percentage, then lower id. It returns null when
            // every position starts after today.
            return positionList
                .Where(x => x.PositionStartDate <= today)
                .OrderByDescending(x => x.PositionEndDate)
                .ThenByDescending(y => y.WorkingPercentage)
                .ThenBy(a => a.PositionId)
                .FirstOrDefault();
        }

        private HashSet<int> ListEmployeeIdsOfEmployeesThatCanBeTransferred(DateTimeInterval transferInterval,
            Dictionary<int, EmployeeCargo> employeeMap, List<EmployeeAssignmentCargoMini> assignedPositions)
        {
            // The next-year interval starts on 1 January of the year after the transfer interval's
            // end.
            var nextYearInterval = GetTransferIntervalForNextYear(transferInterval);

            // Distinct ids keep each employee to one check even when they hold several assigned
            // positions.
            var employeeIdsActive =
                assignedPositions
                    .Select(x => x.EmployeeId)
                    .Distinct()
                    .Where(x => EmployeeActiveWithinTransferIntervalAndTheFollowingYear(x, employeeMap,
                        transferInterval, nextYearInterval)).ToList();
            
            return ListEmployeeIdsWhoHaveAtLeastOneActivePositionDuringTransferAndTheNextYear(
                employeeIdsActive, employeeMap, transferInterval, nextYearInterval);
        }

        private HashSet<int> ListEmployeeIdsWhoHaveAtLeastOneActivePositionDuringTransferAndTheNextYear(
            List<int> employeeIdsActive, Dictionary<int, EmployeeCargo> employeeMap,
            DateTimeInterval transferInterval,
            DateTimeInterval nextYearInterval)
        {
            return new HashSet<int>(employeeIdsActive.Where(x =>
            {
                var positions = employeeMap[x].AllPositions;

                if (employeeMap.TryGetValue(x, out EmployeeCargo ansatt))
                {
                    // An employee who ends before the transfer interval's end is dropped, unless
                    // EndDate equals that constant, which is not treated as an end date here.
                    if (ansatt.EndDate < transferInterval.End && ansatt.EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        return false;
                    }
                }
                
                // The two overlap tests may be met by different positions: one overlapping the
                // transfer year and another overlapping the next year is enough.
                if (positions.Any(y => DateTimeHelper.DateIntervalsHaveOverlapInclusive(
                    transferInterval,
                    new DateTimeInterval(y.SanitizedStartDate, y.SanitizedEndDate, false)))
                )
                {
                    if (positions.Any(y => DateTimeHelper.DateIntervalsHaveOverlapInclusive(
                        nextYearInterval,
                        new DateTimeInterval(y.SanitizedStartDate, y.SanitizedEndDate, false)))
                    )
                    {
                        return true;
                    }
                }

                return false;
            }));
        }

        private HashSet<int> ListEmployeeIdsWhoHaveRequiredDataCalculatedDuringTransferYear(
            HashSet<int> employeeIdsTransferrable, DateTimeInterval transferInterval,
            Dictionary<int, EmployeeCargo> employeeMap,
            ITransactionHelper t)
        {

            // Only positions overlapping the transfer interval are checked, so a position held
            // only outside the year cannot hold an employee back.
            var employeePositionMap = ListEmployeesWithPositionsThatAreActiveWithinTransferInterval(
                employeeIdsTransferrable, transferInterval,
                employeeMap);

            // No employee with an overlapping position means nothing to query, so the registration
            // service is not called.
            if (employeePositionMap.Count == 0)
            {
                return new HashSet<int>();
            }

            var registreringService = new RegistreringService();
            
            // Position ids are made distinct across all employees so each is sent only once to the
            // calculation query.
            List<long> positionIds = employeePositionMap.Values
                .SelectMany(x => x)
                .Select(x => x.PositionId)
                .Distinct()
                .ToList();
            
            var calculatedPositions = registreringService.ListPositionIdsWhereAllDatesInIntervalAreCalculated(
                positionIds, transferInterval.Start, transferInterval.End, t);

            // An employee counts as calculated only when every one of their overlapping positions
            // is in the calculated set. x[0] is safe because the map only holds non-empty lists.
            return employeePositionMap.Values
                .Where(positions => positions.TrueForAll(x => calculatedPositions.Contains(x.PositionId)))
                .Select(x => x[0].EmployeeId).Distinct().ToHashSet();
        }

        private HashSet<int> ListEmployeeIdsWithPositionDataCalculatedOnTransferYear(
            Dictionary<int, List<EmployeePositionCargo>> employeePositionMapActive, DateTimeInterval transferInterval,
            Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> ansattDatoMap)
        {
            var employeeIdsCalculated = new HashSet<int>();

            // The cut-off day is 31 December of the year the transfer interval starts in, whatever
            // that interval's end.
            DateTime lastDayOfTransferIntervalYear = new DateTime(transferInterval.Start.Year, 12, 31);
                    
            foreach (var employeePositionEntry in employeePositionMapActive)
            {
                // All must pass for an employee; a single position that fails the check leaves
                // that employee out.
                if (employeePositionEntry.Value.All(pos =>
                        IsDataForPositionCalculatedForHolidayTransfer(pos, ansattDatoMap, lastDayOfTransferIntervalYear)))
                {
                    employeeIdsCalculated.Add(employeePositionEntry.Key);
                }
            }

            return employeeIdsCalculated;
        }

        /// <summary>
        /// Returns whether all the days of the position until the last day of transfer year (31.12 FY)
        /// is calculated and not requiring absence calc
        /// </summary>
        private bool IsDataForPositionCalculatedForHolidayTransfer(EmployeePositionCargo pos, Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> ansattDatoMap, DateTime lastDayOfTransferIntervalYear)
        {
            // A position with no date map fails the check.
            if (ansattDatoMap.TryGetValue(pos.PositionId, out Dictionary<DateTime, AnsattDatoCargo> dateMap))
            {
                // When the position's own interval covers the cut-off day, that day must be in the
                // map; a position ending earlier skips this test.
                if (DateTimeHelper.DateExistsInsideIntervalInclusive(
                        new DateTimeInterval(pos.SanitizedStartDate, pos.SanitizedEndDate, false),
                        lastDayOfTransferIntervalYear) && !dateMap.ContainsKey(lastDayOfTransferIntervalYear))
                {
                    return false;
                }

                // An empty map fails, because All would be true on no entries. Every entry present
                // is checked, whatever its date.
                if (dateMap.Values.Count > 0)
                {
                    return dateMap.Values.All(x => x.DayIsCalculated && !x.DayRequiresAbsenceCalculation);
                }
            }
            
            return false;
        }

        private Dictionary<int, List<EmployeePositionCargo>> ListEmployeesWithPositionsThatAreActiveWithinTransferInterval(HashSet<int> employeeIdsTransferrable, DateTimeInterval transferInterval, Dictionary<int, EmployeeCargo> employeeMap)
        {
            var result = new Dictionary<int, List<EmployeePositionCargo>>();

            foreach (var employeeId in employeeIdsTransferrable)
            {
                var employee = employeeMap[employeeId];
                // Overlap is inclusive, so a position ending on the interval's first day still
                // counts.
                var positions = employee.AllPositions.Where(x =>
                    DateTimeHelper.DateIntervalsHaveOverlapInclusive(
                        transferInterval, new DateTimeInterval(x.SanitizedStartDate, x.SanitizedEndDate, false)))
                    .ToList();

                // Employees with no overlapping position are left out, so every list in the result
                // has at least one entry.
                if (positions.Count > 0)
                {
                    result.Add(employeeId, positions);
                }
            }

            return result;
        }
        
        private DateTimeInterval GetTransferIntervalForNextYear(DateTimeInterval transferInterval)
        {
            // Only the year of the transfer interval's end is used; e.g. an interval ending in
            // year Y gives a next interval starting 1 January Y+1.
            DateTime startDate = new DateTime(transferInterval.End.Year + 1, 1, 1);
            DateTime endDate = GetEndDateForHolidayYear(startDate);
            return new DateTimeInterval(startDate, endDate, false);
        }

        private bool EmployeeActiveWithinTransferIntervalAndTheFollowingYear(int employeeId,
            Dictionary<int, EmployeeCargo> employeeMap, DateTimeInterval transferInterval, DateTimeInterval nextYearInterval)
        {
            var employee = employeeMap[employeeId];
            // The closed employment interval is built from the sanitized start and end dates.
            var employmentInterval = new DateTimeInterval(employee.SanitizedStartDate, employee.SanitizedEndDate, false);
                
            return DateIntervalWithinTransferIntervalAndTheFollowingYear(employmentInterval, transferInterval, nextYearInterval);
        }
        
        private bool DateIntervalWithinTransferIntervalAndTheFollowingYear(DateTimeInterval intervalToCheck, DateTimeInterval transferInterval, DateTimeInterval nextYearInterval)
        {
            // Both overlaps are inclusive, so sharing a single boundary day with an interval is
            // enough; failing either check gives false.
            var overlapsTransferInterval =
                DateTimeHelper.DateIntervalsHaveOverlapInclusive(transferInterval, intervalToCheck);
            if (!overlapsTransferInterval)
            {
                return false;
            }
            
            var overlapsNextTransferInterval =
                DateTimeHelper.DateIntervalsHaveOverlapInclusive(nextYearInterval, intervalToCheck);
            if (!overlapsNextTransferInterval)
            {
                return false;
            }

            return true;
        }
    }
}
