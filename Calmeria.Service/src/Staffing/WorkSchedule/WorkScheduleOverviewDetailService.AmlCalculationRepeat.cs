/*
 * Computes working-hours (AML) sums and violations for work schedule rows and builds filtered,
 * cloned overview rows from a per-user-group cache. GetAmlResults first runs a scheme-based pass,
 * GetAmlWithSchemeChangesFromShiftTypesOrSchemes, over the requested dates. It then does a full
 * calculation, with work-scheme time frames and holidays, only for positions where that pass gave
 * no sums. The two results are merged through CombineStipulatedAndCalculatedSums.
 * GetUsersListingCacheOrAdd supplies the UsersOverviewCaches that the AML and overview methods
 * read from, keyed by the user group of the transaction.
 */
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using WorkScheduleFetchOptions = Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleFetchOptions;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Loads the assignment for positionId and rejects it with a not-found message when
        /// missing, or with HttpStatusCode.Forbidden when the current user is not in an access
        /// group for that position.
        /// </summary>
        private EmployeeAssignmentCargoMini ValidatePositionIsAssigned(long positionId, ITransactionHelper t)
        {
            var selectedAssignment = t.GetEntityByKey<EmployeeAssignmentDataWithEampTo>(positionId);
            if (selectedAssignment == null)
                throw new ServiceMessageException("common.selectedpositionnotfound".Farm(1, positionId));
            if (!AccessToPositionForCurrentUserHelper.IsCurrentUserMemberInAccessGroupByPosition(selectedAssignment.ToCargoMini(), t))
            {
                throw new ServiceMessageException("common.selectedpositionnotassigned".Farm(1, positionId), HttpStatusCode.Forbidden);
            }

            return selectedAssignment.ToCargoMini();
        }


        /// <summary>
        /// For each row, trims its days to [startDate, endDate] and derives the calculation
        /// boundaries from those dates. It turns the days into events, annotates events removed
        /// across midnight, and builds sums and violations with the fourth argument false. Each
        /// position's result is stamped with the requested period. Rows with no days in range add
        /// nothing to the result, so later ValueByKey lookups for them see no sums.
        /// </summary>
        private AmlSumsAndErrorsResult GetAmlWithSchemeChangesFromShiftTypesOrSchemes(List<WorkScheduleRowForAml> rows, UsersOverviewCaches usersCache, DateTime startDate, DateTime endDate)
        {
            var positionAmlDictionary = new AmlSumsAndErrorsResult();
            
            foreach (var row in rows)
            {
                // A row whose position is absent from the cache is handed to CheckNotNull with the
                // position id in the message rather than skipped.
                var position = usersCache.GetPositionOrNull(row.PositionId)
                    .CheckNotNull($"Cannot get position:{row.PositionId} from cache");

                var daysInRange = FilterDaysMatchingDateRangeWithScheme(position, row.Days, startDate, endDate);

                if (!daysInRange.Any())
                {
                    continue;
                }
                
                var calculatedDates = daysInRange.Select(x => x.Date).ToList();
                var boundaries = CompanyBoundariesCalculationHelper.GetCombinedCalculationStartAndStopForPeriod(startDate,endDate,calculatedDates);

                var rowEvents = AmlParentCalculatedValuesHelper.ConvertWorkScheduleDayForAmlToRowEvents(daysInRange);
                
                var annotatedDayList = AmlHelper.AnnotateRemovedEventsOverlappingMidnightWithWorkScheme(rowEvents, boundaries.CalculationStart, boundaries.CalculationEnd);
                
                var (violations, sums) = AmlCalculatorHelper.BuildSumsAndViolationsFromEvents(annotatedDayList, boundaries.CalculationStart, boundaries.CalculationEnd, false, position.PositionId);

                sums.ForEach(accumulatedSumForPosition =>
                {
                    // The requested period is recorded even though the calculation itself ran over
                    // the widened boundaries.
                    accumulatedSumForPosition.OriginalSumPeriodStart = startDate;
                    accumulatedSumForPosition.OriginalSumPeriodEnd = endDate;
                });

                violations.ForEach(violation =>
                {
                    violation.OriginalDate = startDate;
                });
                
                positionAmlDictionary.Add(row.PositionId, sums, violations);
            }
            
            return positionAmlDictionary;
        }

        /// <summary>
        /// Returns the days inside [calculatedStartDate, endDate], inclusive. First, where the
        /// range edge cuts through a stretch on the position's own work scheme, it pins the edge
        /// days to the range limits. The day objects are changed in place, so the caller's list
        /// sees the new Start or Stop.
        /// </summary>
        private static List<WorkScheduleDayForAml> FilterDaysMatchingDateRangeWithScheme(EmployeeAssignmentCargoMini position,
            List<WorkScheduleDayForAml> allDays, DateTime calculatedStartDate, DateTime endDate)
        {
            var daysOutsideRange = allDays
                .Where(x => x.Date > endDate || x.Date < calculatedStartDate)
                .ToList();

            var firstDateInCurrentRange = allDays
                .Where(x => x.Date <= endDate && x.Date >= calculatedStartDate)
                .OrderBy(x => x.Date)
                .FirstOrDefault();

            var lastDateInCurrentRange = allDays
                .Where(x => x.Date <= endDate && x.Date >= calculatedStartDate)
                .OrderByDescending(x => x.Date)
                .FirstOrDefault();

            // This is the nearest day before the range, the latest date below calculatedStartDate,
            // despite the "first" in its name.
            var firstDateOutsideRange = daysOutsideRange
                .Where(x => x.Date < calculatedStartDate)
                .OrderByDescending(x => x.Date)
                .FirstOrDefault();

            // This is the nearest day after the range, the earliest date above endDate.
            var lastDateOutsideRange = daysOutsideRange
                .Where(x => x.Date > endDate)
                .OrderBy(x => x.Date)
                .FirstOrDefault();

            // Example: with a position on scheme 5, days Jan 31 and Feb 1 on scheme 5 and a range
            // starting Feb 1, the Feb 1 day gets Start = calculatedStartDate. If Jan 31 were on
            // another scheme, Feb 1 would keep its own Start.
            if (firstDateOutsideRange is not null && firstDateInCurrentRange is not null)
            {
                if (firstDateOutsideRange.SchemeId == position.WorkschemeId &&
                    firstDateInCurrentRange.SchemeId == position.WorkschemeId)
                {
                    firstDateInCurrentRange.Start = calculatedStartDate;
                }
            }

            if (lastDateOutsideRange is not null && lastDateInCurrentRange is not null)
            {
                if (lastDateOutsideRange.SchemeId == position.WorkschemeId &&
                    lastDateInCurrentRange.SchemeId == position.WorkschemeId)
                {
                    lastDateInCurrentRange.Stop = endDate;
                }
            }
            
            return allDays
                .Where(x => x.Date >= calculatedStartDate && x.Date <= endDate)
                .ToList();
        }
        
        /// <summary>
        /// Calculates sums per position in parallel from each row's shifts over [start, end] and
        /// discards the violations, adding an empty violation list for every position it handles.
        /// Positions missing from the cache are skipped and do not appear in the result.
        /// </summary>
        private AmlSumsAndErrorsResult CalculateAmlChangesForWorkSchemes(
            DateTime today,
            UsersOverviewCaches usersCache,
            Dictionary<long, (WorkScheduleRowForAml Row, List<WorkScheduleDayForAml> PositionDays)> 
                positionRowDictionary,
            DateTime start,
            DateTime end)
        {
            var positionAmlDictionary = new AmlSumsAndErrorsResult();
            
            Parallel.ForEach(positionRowDictionary, kvp =>
            {
                var (row, days) = kvp.Value;

                var position = usersCache.GetPositionOrNull(row.PositionId);
                
                if (position is null)
                {
                    return;
                }

                List<AmlAccumulatedSumsCargo> positionsSums;

                // Both branches pass the same shifts; the only difference is that a first day with
                // a resolvable work scheme passes false explicitly for the fourth argument, while
                // a missing day or scheme leaves it at its default.
                switch (GetSchemeIdFromAmlDay(days.FirstOrDefault(), usersCache))
                {
                    case  null:
                        (positionsSums, _) = CalculationService.CalculateSumsAndErrors(GetShiftsForCalculation(position, row, days), start, end, today: today);
                        break;
                    default:
                        (positionsSums, _) = CalculationService.CalculateSumsAndErrors(GetShiftsForCalculation(position, row, days), start, end, false, today: today);
                        break;
                }

                positionAmlDictionary.Add(row.PositionId, positionsSums, new List<AmlViolationCargo>());
            });
            
            return positionAmlDictionary;
        }

        /// <summary>
        /// Returns null when there is no day or the shift is not cached. A day without ShiftId is
        /// looked up as shift 0.
        /// </summary>
        private static int? GetSchemeIdFromAmlDay(WorkScheduleDayForAml day, UsersOverviewCaches usersCache)
        {
            if (day is null)
            {
                return null;
            }

            return usersCache.GetWorkShiftOrNull(day.ShiftId.GetValueOrDefault())?.WorkschemeId;
        }

        private AmlSumsAndErrorsResult GetAmlResults(List<WorkScheduleRowForAml> rows, UsersOverviewCaches usersCache, AmlViolationsOptions options, ITransactionHelper t)
        {
            var sums = new AmlSumsAndErrorsResult();

            var sumsStipulatedFromShiftTypes = GetAmlWithSchemeChangesFromShiftTypesOrSchemes(rows, usersCache, options.Start, options.End);

            // ToDictionary is used to run the full calculation once per row that has no stipulated
            // sums. Each lambda adds its results to sums as a side effect, and a duplicate
            // PositionId makes ToDictionary throw.
            var positionRowDictionary = rows
                .Where(x => !sumsStipulatedFromShiftTypes.ValueByKey(x.PositionId).AmlAccumulatedSumsCargo.Any())
                .ToDictionary(row => row.PositionId, row =>
            {
                var position = GetPositionFromCache(usersCache, row);

                     HolidayCalendarCargoMini employeeHolidayCalendar = GetHolidayCalendar(usersCache, position);
                     var startAndStop = CalculateStartAndStopDateForCalculation(options, t, position);

                     // Work schemes are fetched for the widened calculation window rather than
                     // options.Start/End; a position without a work scheme queries with id 0.
                     TimeFrameReferenceListCargo[] workSchemesInCalculationPeriod = t.CallStoredProcedure<TimeFrameReferenceListCargo>(StoredProcedureNames.AmlWorkSchemesGetForCalculation, new
                     {
                         startAndStop.CalculationStart,
                         startAndStop.CalculationEnd,
                         WorkschemeId = position.WorkschemeId ?? 0
                     });

                     var workSchemeTimeFrames = workSchemesInCalculationPeriod?.OrderBy(x => x.FromDate).ToArray();

                     if (employeeHolidayCalendar is not null)
                     {
                         // Holiday days are appended to row.Days itself, so the caller's row keeps
                         // them after this call.
                         row.Days.Add(AmlParentCalculatedValuesHelper.GetHolidaysFromHolidayCalendarSchemeDayListDay(employeeHolidayCalendar.HolidayCalendarSchemeDayCargo,  startAndStop.CalculationStart, startAndStop.CalculationEnd, false));
                     }

                     var (shifts, annotatedShifts) = GetRowEvents(options, startAndStop, row.Days, workSchemeTimeFrames);
                    
                     // Sums are computed only when IncludeAccumulatedSums is true. When it is
                     // false, an empty list is passed on to the violation check.
                     var calculatedSums = options.IncludeAccumulatedSums
                        ? GetSumsByShifts(annotatedShifts, options, startAndStop, position)
                        : new List<AmlAccumulatedSumsCargo>();

                    var violations = AmlCalculatorHelper
                        .GetViolationsFromShifts(options.IncludeViolations, shifts, options.Start,
                            options.End, calculatedSums, options.TruncErrorsOnly, position.PositionId,
                            options.EnsureIncludeStartOfCalculationDateInViolations, startAndStop);
                    
                    // For an applicant, violations are re-tagged with the applicant id; the
                    // temporary employee is looked up only when the transaction exposes
                    // GetEmployeeServiceTimestampTicks, otherwise default is passed.
                    if (options.ApplicantId > 0)
                    {
                        EmployeeListingTempCacheEntryCargo tempCustomUser = default;
                        
                        if (t.GetEmployeeServiceTimestampTicks != null)
                        {
                            tempCustomUser = t.GetEmployeeServiceTimestampTicks().UserCache.GetTempEmployee(options.ApplicantId);
                        }
                        violations = AmlHelper.SetOriginalApplicantIdOnArray(violations.ToList(), options.ApplicantId, tempCustomUser);
                    }

                    // Sick-leave overview violations are built only when three conditions hold.
                    // There must be annotated work shifts that end exactly at the illness-period
                    // end, sit on the latest work-scheme plan covering them, and require shift
                    // work. The last calculation must be unset or more than one minute old, and
                    // the per-scheme "Initialize...OverviewType" setting must be on. Otherwise the
                    // list is empty. Each row's list is appended to options.OverviewTypeViolations.
                    options.OverviewTypeViolations = [.. options.OverviewTypeViolations ?? [], .. (annotatedShifts
                                                         .Where(x => x.Stop == row.IllneesPeriodEnd)
                                                         .Where(x => x.ShiftCalendarId == workSchemeTimeFrames
                                                                         .Where(wf => wf.FromDate <= x.Start && wf.ToDate >= x.Stop)
                                                                         .OrderBy(wf => wf.FromDate).LastOrDefault()?.PlanId)
                                                         .Where(x => x.ShiftTypeId == EvalTypeForPlan.Work)
                                                         .Where(x => x.DemandsShiftWork(position.PositionDemandList)) is { } sic
                                                         && (options.LastCalcUpdate == null
                                                             || options.LastCalcUpdate < DateTime.Now.AddMinutes(-1))
                                                         && StaffingSettings.SettingValue("InitializeAbscence", $"Initialize{row.IllnessSchemeName}OverviewType", false, 0)
                            ? WorkScheduleHelper.GetSickLeaveViolations(sic, position, options, options.ApplicantId, sums.ValueByKey(position.PositionId).AmlTvArVersion)
                            : [])];


                    
                    // Every calculated position is added with its sums and violations, including
                    // an empty sums list when IncludeAccumulatedSums is false.
                    sums.Add(position.PositionId, calculatedSums, violations);
                    return row;
            });
            // For a non-zero cache, the positions skipped above are added with their stipulated
            // sums. The calculated positions keep their sums and violations from this pass.
            return usersCache.IsZero()
                ? sums
                : CombineStipulatedAndCalculatedSums(rows, sums, sumsStipulatedFromShiftTypes);
        }

        /// <summary>
        /// Adds the stipulated sums, with no violations, for rows that had any. ret is the same
        /// object as sumsForRowPositions, so the caller's result is modified and returned, not
        /// copied.
        /// </summary>
        private AmlSumsAndErrorsResult CombineStipulatedAndCalculatedSums(List<WorkScheduleRowForAml> rows, AmlSumsAndErrorsResult sumsForRowPositions, AmlSumsAndErrorsResult sumsStipulatedFromShiftTypes)
        {
            var ret = sumsForRowPositions;
            
            rows.ForEach(row =>
            {
                // A position with stipulated sums was not calculated; it gets those sums and no
                // violations. Positions without stipulated sums keep their calculated sums and
                // violations as they are.
                if (sumsStipulatedFromShiftTypes.ValueByKey(row.PositionId).AmlAccumulatedSumsCargo.Any())
                {
                    ret.Add(row.PositionId,
                        sumsStipulatedFromShiftTypes.ValueByKey(row.PositionId).AmlAccumulatedSumsCargo,
                        new List<AmlViolationCargo>());
                }
            });
            
            return ret;
        }
        
        /// <summary>
        /// With emptyCache, returns a fresh, unpopulated cache without touching the cache service
        /// or the transaction. Otherwise a null UserGroupDispenser is rejected with
        /// NotSupportedException.
        /// </summary>
        private UsersOverviewCaches GetUsersListingCacheOrAdd(bool emptyCache, ITransactionHelper t, EmployeeAccessToPositionsType employeeAccessToPositionsType = EmployeeAccessToPositionsType.ForCurrentUsersAccessGroup, bool hideWorkData = false)
        {
            if (emptyCache)
            {
                return new UsersOverviewCaches();
            }

            if (t.UserGroupDispenser == null)
                throw new NotSupportedException("Cannot use edit handler on the client. Technical bug");

            var userId = GetUserIdFromIdentity();
            // The key holds only the user group id, with a different prefix when the identity
            // resolves to "0". employeeAccessToPositionsType and hideWorkData are not part of it,
            // so a matching entry built by an earlier call is returned regardless of these
            // arguments.
            var key = (userId == "0") ? $"AlternativeUserListingForClient:{t.UserGroupDispenser.UserGroupId}" : $"AlternativeUserListingForAccessgroupWithId:{t.UserGroupDispenser.UserGroupId}";
            
            // The factory passes a 60-second TimeSpan to the cache service and runs only when the
            // service asks for a new value.
            return CacheService.Instance.GetAndUpdateValue(key, CacheType.Local, TimeSpan.FromSeconds(60), () =>
            {
                // The request-scoped access setting is swapped to the requested type only while
                // the cache is populated and is written back afterwards.
                var originalAccessToPositionSetting = t.GetRequestScopedData<AccessToPositionForCurrentUserHelper.EmployeeAccessToPositions>("getEmployeeAccessToPositions");
                
                t.SetRequestScopedData("getEmployeeAccessToPositions", employeeAccessToPositionsType);

                // userId must parse as a long here, so an identity whose extracted part is not
                // numeric makes long.Parse throw.
                var userToUse = t.GetEntityByKey<EmployeeSecurityUser>(long.Parse(userId));

                UsersOverviewCaches data = new UsersOverviewCaches();

                data.PopulateCache(t, userToUse.ToCargoMini(), hideWorkData);
                
                t.SetRequestScopedData("getEmployeeAccessToPositions", originalAccessToPositionSetting);
                return data;
            }, out _);
        }

        /// <summary>
        /// Takes the part after the first backslash, then the segment after its first dot, then
        /// cuts at '@'. Example: "DOMAIN\svc.42@host" gives "svc.42@host", then "42@host", then
        /// "42". A name without a backslash or dot throws IndexOutOfRangeException.
        /// </summary>
        private static string GetUserIdFromIdentity()
        {
            var identityName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            var user = identityName.Split('\\')[1];
            return user.Split('.')[1].Split('@')[0];
        }
        
        
        /// <summary>
        /// Works on clones of the cached rows and assigns the filtered days to the clone, so the
        /// cached row keeps its own Days.
        /// </summary>
        private static List<WorkScheduleRow> GetOverviewWithFilteredRowsFromCache(UsersOverviewCaches usersCaches, WorkScheduleFetchOptions options)
        {
            return usersCaches.GetFilteredRows().Select(row =>
            {
                var ret = row.Clone();
                ret.Days = GetFilteredDays(row, usersCaches, options);
                return ret;
            }).ToList();
        }

        /// <summary>
        /// Keeps a day only if it belongs to the row's position and IsOnMonday value, and is not an
        /// instance without an overview type. It must also fall inside [options.Start, options.End]
        /// inclusive. Days that pass are cloned, and hidden ones are dropped.
        /// </summary>
        private static List<WorkScheduleDay> GetFilteredDays(WorkScheduleRow row, UsersOverviewCaches usersCaches, WorkScheduleFetchOptions options)
        {
            return row.Days
                .Where(day => day.PositionId == row.PositionId && day.IsOnMonday == row.IsOnMonday)
                .Where(day => !day.IsInstance || day.OverviewType != default)
                .Where(day => day.Date >= options.Start && day.Date <= options.End)
                .SelectMany(day =>
                {
                    // Despite the name, this decides per day. A position in the filtered set drops
                    // all its days, and a shift in one of the hidden shift-type groups drops only
                    // the days with that shift.
                    var shouldHideRow =
                        usersCaches.IsMemberInFilteredPositions(row.PositionId)
                        || (day.ShiftId != null && usersCaches.IsPositionWorkShiftInHiddenWorkShiftGroups(row.PositionId, day.ShiftId.Value, options.HiddenShiftTypeGroupIdThatModifyDashes));

                    if (!shouldHideRow)
                    {
                        return new[] { CloneDayForOverviewRead(day) };
                    }
                    
                    return Array.Empty<WorkScheduleDay>();
                })
                .ToList();
        }

        private static WorkScheduleDay CloneDayForOverviewRead(WorkScheduleDay day)
        {
            // This is a shallow clone.
            var clone = day.Clone();

            // This data is used for presentation.
            // Therefor, we clone it here for concurrency reasons.
            clone.OverviewData = CloneDayOverviewData(day.OverviewData);

            if (clone.OverviewIcon is not null)
            {
                clone.OverviewIcon = clone.OverviewIcon.Clone();
            }

            return clone;
        }
        
        /// <summary>
        /// Returns null for null input. Otherwise it builds a new object whose five properties are
        /// assigned as they stand, so any reference-typed values among them stay shared with the
        /// original.
        /// </summary>
        private static DayOverviewData CloneDayOverviewData(DayOverviewData overviewData)
        {
            if (overviewData is null)
            {
                return null;
            }
            
            return new DayOverviewData
            {
                DemandShiftWorkSum = overviewData.DemandShiftWorkSum,
                LockedHierarchies = overviewData.LockedHierarchies,
                TagsId = overviewData.TagsId,
                ViolationsIcons = overviewData.ViolationsIcons,
                PositionViolationInformation = overviewData.PositionViolationInformation,
            };
        }
    }
}
