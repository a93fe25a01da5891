/*
 * Answers per-position detail queries for the work schedule overview: planned, recorded and
 * sick-leave absences on a single date, and AML sums and errors for a set of rows. Each public
 * method forwards to an internal overload with a null transaction, and the internal overload runs
 * its body through DataHelper.TransactionWrapper, so the same transaction t reaches every service
 * call inside. Access is checked against the users cache from GetUsersCacheOrAdd, whose
 * PositionAssignments map decides whether a position can be read. For AML, rows are built from
 * position data, padded with schedule days over a buffered date range and then summed.
 * CombineAMLCalculationResultsIntoRows turns such sums and errors into output rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Utlaan;
using Calmeria.Resources;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Sikkerhet;
using Calmeria.Service.Utlaan;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Public entry point that passes a null transaction, so the internal overload runs without
        /// a caller-supplied one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public (List<FravaersPlanCargo>, bool) ListPlannedAbsencesOnDateForPosition(long positionId, DateTime date) => ListPlannedAbsencesOnDateForPosition(positionId, date, null);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal (List<FravaersPlanCargo>, bool) ListPlannedAbsencesOnDateForPosition(long positionId, DateTime date, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
        {
            // ValidatePositionIsAssigned throws ValidationException when the position is not in
            // the users cache, so nothing is fetched for an inaccessible position; otherwise its
            // ReadOnly flag, negated, becomes the second tuple value.
            var isActiveOrInLeave = !ValidatePositionIsAssigned(positionId, t).ReadOnly;
            // The planned-absence query gets a one-element position list and the same date as
            // start and end, and only the values of the returned dictionary are kept.
            return (
                _absencePlanService.ListPlannedAbsences(
                    new AnsattNrListe(new List<long> { positionId }),
                    date, date, t
                ).Values.ToList(),
                isActiveOrInLeave
            );
        });

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public List<OverviewAbsence> ListAbsencesOnCurrentOrPastDateForPosition(long positionId, DateTime date) => ListAbsencesOnCurrentOrPastDateForPosition(positionId, date, null);
        /// <summary>
        /// Used on a position that has been left. Only presents absence recorded from db.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<OverviewAbsence> ListAbsencesOnCurrentOrPastDateForPosition(long positionId, DateTime date, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
        {
            // Stays empty when neither registrations nor results exist for the date, which is the
            // answer for a day without recorded absence.
            var result = new List<OverviewAbsence>();
            var absenceResult = ListAbsenceResultsOnDate(positionId, date, t);
            var absenceRegistration = ListAbsenceRegistrationsOnDate(positionId, date, t);
            if (absenceRegistration.Any() || absenceResult.Any())
            {
                // Registrations take priority: when any of them convert to overview absences, the
                // results are not used; a null conversion becomes an empty list.
                result = ConvertAbsenceRegistrationsToOverviewAbsences(positionId, date, absenceRegistration, t)?.ToList() ??
                         new List<OverviewAbsence>();

                // create fake absence cause registrations was deleted
                if (absenceResult is not null && absenceResult.ContainsKey(positionId) && !result.Any())
                {
                    // When no registration survives but the position has daily absence results,
                    // absences are rebuilt from those results alone, with null for the other two
                    // inputs.
                    var registrationsToAdd = CalculateAbsencesToAddFromAbsenceResults(null, absenceResult[positionId], null).ToList();
                    result.AddRange(registrationsToAdd);
                }
            }
            
            return result;
        });


        /// <summary>
        /// Fetches registrations for the single position and day, restricted to the three listed
        /// registration type codes and keyed by position id.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<long, RegistreringsListe> ListAbsenceRegistrationsOnDate(long positionId, DateTime date, ITransactionHelper t) => _registrationService.ListRegistrationsForPositionsInListThatMatchRegistrationTypes(
            new List<long> { positionId }, null, date, date, ["B3", "B4", "B5"], true, t);

        /// <summary>
        /// A null reply from the result service becomes an empty dictionary, so callers can use Any
        /// and ContainsKey without a null check.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<long, List<DailyResultCargoMini>> ListAbsenceResultsOnDate(long positionId, DateTime date, ITransactionHelper t) => _resultatService.GetAbsenceResultsForPositionsInList(
                    new List<long> { positionId }, null, date, date, t) ?? new Dictionary<long, List<DailyResultCargoMini>>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int? GetSchemeOnDayFromCacheOrFetch(long positionId, DateTime date, ITransactionHelper t)
        {
            // Prefers the cached overview day's scheme id; only on a cache miss does it query
            // schemes for the one-day range and pick the entry for this position, giving null when
            // none matches.
            var cachedDay = GetWorkScheduleDayFromCache(positionId, date, t);
            return cachedDay is null ?
                      _utlaanService.ListSchemesForPositions(new List<long> { positionId }, date, date, t)
                              .Find(x => x.AnsattNr == positionId)?.MSkjemaNr :
                  cachedDay.OverviewData.SchemeId;
        }

        /// <summary>
        /// Used for displaying person on current position that is sick. Shows both planned and current
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<AnsattAvvikCargo> ListSickLeavesOnDateForPosition(long positionId, DateTime date) => ListSickLeavesOnDateForPosition(positionId, date, null);
        /// <summary>
        /// Used for displaying person on current position that is sick. Shows both planned and current
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<AnsattAvvikCargo> ListSickLeavesOnDateForPosition(long positionId, DateTime date, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
        {
            // Called only for its exception: an inaccessible position stops the lookup, while the
            // returned assignment is ignored.
            ValidatePositionIsAssigned(positionId, t);
            return _absenceService.ListAvvik(
                new AnsattNrListe(new List<long> { positionId }), date, date, t).ToList();
        });


        [MethodImpl(MethodImplOptions.AggressiveInlining)] public AmlSumsWithRowsToCalculate GetAmlResultsForOptions(AmlViolationsOptions options) => GetAmlResultsForOptions(options, null);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AmlSumsWithRowsToCalculate GetAmlResultsForOptions(AmlViolationsOptions options, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
        {
            // Only positions named in the requested rows are calculated; this enumerable is lazy
            // and is evaluated by the map lookup below.
            var allowedPositionIds = options.Rows.Select(r => r.PositionId);
            var allPositionData = GetUsersCacheOrAdd(emptyCache: false, t,
                EmployeeAccessToPositionsType.Self, hideWorkData: false);

            var positionsDataDict = allPositionData.GetPositionDataMapForPositionIdsAndAddMissing(allowedPositionIds, t);
            // Rows are built first and then filled in place with schedule days, so
            // AttachRowDayDataFromSchemes must run before the sums are computed.
            var rowsToCalculate = GetRowsToCalculateForAml(positionsDataDict, options.Rows, allPositionData.DepartmentMap);
            AttachRowDayDataFromSchemes(rowsToCalculate, options, t);

            // Both the padded rows and their sums are returned, so the caller can match results
            // back to rows.
            var sumsResult = GetAmlSumsAndErrorsForRows(rowsToCalculate, allPositionData, options, t);

            return new AmlSumsWithRowsToCalculate { RowsToCalculate = rowsToCalculate, SumsResult = sumsResult };
        });

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AttachRowDayDataFromSchemes(List<WorkScheduleRowForAml> rowsToCalculate, AmlViolationsOptions options, ITransactionHelper t)
        {
            // No rows means no positions to filter on, so the schedule fetch is skipped.
            if (rowsToCalculate.Count == 0)
            {
                return;
            }

            // The fetch range may reach past the requested period by the week buffer, so days
            // outside the view are available for the AML sums.
            var fetchDateIntervalWithBuffer = GetDateIntervalWithBuffer(options);
            // Date view restricted to the rows' distinct positions, with summaries and unassigned
            // rows hidden, row states ignored and only work days kept.
            var comparisonData = ListWorkScheduleOverviewGroups(new WorkScheduleFetchOptions {
                ViewMode = ViewMode.Date,
                Filters = new WorkScheduleFilters {
                    HideSummaries = true,
                    StartDate = fetchDateIntervalWithBuffer.Start,
                    EndDate = fetchDateIntervalWithBuffer.End,
                    PositionIds = rowsToCalculate.Select(x => x.PositionId).Distinct().ToList(),
                    HideUnassignedRows = true,
                    IgnoreRowStates = true,
                    OnlyUseWorkDays = true
                }
            }, t);

            // ToDictionary throws on duplicate position ids, so each row in rowsToCalculate needs
            // its own position; a fetched row whose position is not in this map throws at the
            // indexer.
            var rowsDict = rowsToCalculate.ToDictionary(x => x.PositionId, x => x);
            foreach (var row in comparisonData.SelectMany(x => x.Rows))
            {
                var rowToCalculate = rowsDict[row.PositionId!.Value];
                // Days already on the row win: a fetched day is appended only when its date is not
                // yet present, so existing day data is not overwritten.
                var daysDict = rowToCalculate.Days.ToDictionary(x => x.OverviewData.Date, x => x);
                foreach (var day in row.Days)
                {
                    if (!daysDict.ContainsKey(day.OverviewData.Date))
                    {
                        rowToCalculate.Days.Add(new WorkScheduleDayForAml(day));
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DateTimeInterval GetDateIntervalWithBuffer(AmlViolationsOptions options)
        {
            var today = GetToday();
            var period = new DateTimeInterval(options.OverviewOptions.StartDate, options.OverviewOptions.EndDate, false);
            // When the whole period lies in the past, no buffer is applied.
            if (today > options.OverviewOptions.EndDate)
            {
                return period;
            }

            // The buffer is counted in days, so two weeks gives 14; zero or negative weeks leave
            // the period unchanged.
            var buffer = options.OverviewOptions.NrOfWeeksForBuffer * 7;
            if (buffer <= 0)
            {
                return period;
            }

            // Example: period 10–16 March, buffer 14 days. If today is 5 March, start is the later
            // of 24 February and 5 March, so 5 March and never before today; if today is 12 March,
            // start stays 10 March. Either way end becomes 30 March.
            if (options.OverviewOptions.StartDate > today)
            {
                var startForEmployeeBuffer = options.OverviewOptions.StartDate.AddDays(-1 * buffer);
                period.Start = DateTimeHelper.MaxOfDates(startForEmployeeBuffer, today);
            }
            else
            {
                period.Start = options.OverviewOptions.StartDate;
            }

            period.End = options.OverviewOptions.EndDate.AddDays(buffer);

            return period;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkScheduleRowForAml> CombineAMLCalculationResultsIntoRows(AmlSumsAndErrorsResult amlResults, List<WorkScheduleRowForAml> rowsToCalculate,
            AmlViolationsOptions options, ITransactionHelper t)
        {
            var filteredRows = new List<WorkScheduleRowForAml>();

            var usersCache = GetUsersCacheOrAdd(false, t, EmployeeAccessToPositionsType.Self, false);

            // Unless Filters.KeepResultsWithoutViolations is set, where a null Filters counts as
            // not set, only sums with a violation are kept, grouped per position.
            var sumsByPositionId = amlResults.Sums
                .Where(x => (options.Filters?.KeepResultsWithoutViolations ?? false) || x.IsViolationAny)
                .GroupBy(x => x.PositionId)
                .ToDictionary(
                    x => x.Key,
                    x => x.ToList()
                );

            foreach (var row in rowsToCalculate)
            {
                // The output row copies the identity fields; days and error start null and are
                // filled below.
                var amlRow = new WorkScheduleRowForAml {
                    EmployeeId = row.EmployeeId,
                    PositionId = row.PositionId,
                    Name = row.Name,
                    Department = row.Department,
                    Days = null,
                    ErrorMessage = null
                };

                // FIRST IS CHECK FOR ERROR, AS IT IS MOSTLY A DATA FAULT OR PERMANENT MISSING SETTING
                if (amlResults.Errors.TryGetValue(row.PositionId, out var errorMessage))
                {
                    // An error row is kept without days even when the position also has sums.
                    amlRow.ErrorMessage = errorMessage;
                    filteredRows.Add(amlRow);
                    continue;
                }

                // Rows without matching sums, or whose sums all fall on dates where the assignment
                // is inactive, get null days and are left out of the output.
                amlRow.Days = ParseAmlDaysForPosition(sumsByPositionId, row, usersCache);

                if (amlRow.Days != null)
                {
                    filteredRows.Add(amlRow);
                }
            }

            return filteredRows;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkScheduleDayForAml>? ParseAmlDaysForPosition(Dictionary<long, List<AmlAccumulatedSumsCargo>> sumsForPositions,
            WorkScheduleRowForAml rowToCalculate, UsersOverviewCaches usersCache)
        {
            List<WorkScheduleDayForAml>? daysOutput = null;

            if (!sumsForPositions.TryGetValue(rowToCalculate.PositionId, out var sums))
            {
                return daysOutput;
            }

            // The indexer throws if the position is missing from the users cache.
            var position = usersCache.PositionAssignments[rowToCalculate.PositionId];
            // Only sums on dates where the assignment is active count; if none remain, the
            // position yields null.
            var sumsByEffectiveDate = sums
                .Where(x => position.IsActiveOn(x.CalculatedDate))
                .ToList();

            if (sumsByEffectiveDate.Count == 0)
            {
                return daysOutput;
            }

            // attach all sums to each day
            var allSums = sumsByEffectiveDate.ToDictionary(x => x.CalculatedDate, x => x);
            // allSums is keyed by date, so two sums on one date would throw; one day is made per
            // entry in sums, and each is handed the whole map plus an empty day map.
            daysOutput = sums
                .Select(x =>
                {
                    var day = new WorkScheduleDayForAml {
                        OverviewData = new DayOverviewData { Date = x.CalculatedDate }
                    };

                    day.SetAmlInfo(allSums, new Dictionary<DateTime, WorkScheduleDayForAml>());

                    return day;
                }).ToList();

            return daysOutput;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private EmployeeAssignmentCargoMini ValidatePositionIsAssigned(long positionId, ITransactionHelper t)
        {
            // Access is defined by the users cache built with Self access; a position missing from
            // its PositionAssignments raises a ValidationException with the not-accessible
            // message.
            if (!GetUsersCacheOrAdd(false, t, EmployeeAccessToPositionsType.Self, false).PositionAssignments.TryGetValue(
                    positionId, out var position))
            {
                throw new ValidationException(WinTid.ErrorPositionNotAccessible);
            }

            return position;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private AmlSumsAndErrorsResult GetAmlWithSchemeChangesFromShiftTypesOrSchemes(List<WorkScheduleRowForAml> rows, UsersOverviewCaches usersCache, DateTime startDate, DateTime endDate)
        {
            var amlSumsAndErrorsResult = new AmlSumsAndErrorsResult();
            var today = GetToday();
            // Skips periods that ended before today: the calculation runs only when today falls
            // within the period or the period starts today or later.
            if (!(today.IsBetween(startDate, endDate) || startDate >= today))
            {
                return amlSumsAndErrorsResult;
            }

            // Example: period 1–31 March with today 10 March gives a start of 10 March, so past
            // days are not recalculated here.
            var calculatedStartDate = DateTimeHelper.MaxOfDates(startDate, today);

            var rowWithDatesToCalculate = new Dictionary<long, (WorkScheduleRowForAml, List<WorkScheduleDayForAml>)>();
            foreach (var row in rows)
            {
                var position = usersCache.PositionAssignments[row.PositionId];
                // Positions whose days have no active, in-range date are left out, and when none
                // remain the empty result is returned without calculating.
                var datesInRange = FilterDaysMatchingDateRangeWithScheme(position, row.Days, calculatedStartDate, endDate);
                if (datesInRange.Count > 0)
                {
                    rowWithDatesToCalculate.Add(row.PositionId, (row, datesInRange));
                }
            }

            if (rowWithDatesToCalculate.Count == 0)
            {
                return amlSumsAndErrorsResult;
            }

            amlSumsAndErrorsResult = GetCalculatedSumsFromSchemeChanges(today, usersCache, rowWithDatesToCalculate, calculatedStartDate, endDate);

            return amlSumsAndErrorsResult;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<WorkScheduleDayForAml> FilterDaysMatchingDateRangeWithScheme(EmployeeAssignmentCargoMini position, List<WorkScheduleDayForAml> allDays,
            DateTime calculatedStartDate, DateTime endDate)
        {
            // Keeps days inside the inclusive range calculatedStartDate to endDate on which the
            // assignment is active, in their input order.
            return allDays.Where(day =>
                position.IsActiveOn(day.OverviewData.Date) &&
                (day.OverviewData.Date >= calculatedStartDate && day.OverviewData.Date <= endDate)
            ).ToList();
        }
    }
}
