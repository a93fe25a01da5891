/*
 * Builds the Gantt-chart task list for a set of positions over a date interval. The tasks show
 * existing absences, approved days, days holding certain registrations, and positions where a new
 * all-day absence of the chosen code would fail validation. The public chunked entry point loads
 * the full list from a per-user entry in a shared MemoryCache, or rebuilds it, and then pages it
 * with Skip/Take. A rebuild opens or joins a transaction and fills one AbsenceSaveHelper through
 * PopulateGroupedAbsenceMapping. Four builders then read that helper in a fixed order, because the
 * issue builder needs the other three results.
 */
using Calmeria.Cargo;

using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Plugins;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Sikkerhet;

using log4net;

using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using Calmeria.Service.Config;
using Calmeria.Service.Plugins;
using Calmeria.Service.Sikkerhet;

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace Calmeria.Service.Fravaer
{
    public partial class FravaersPlanService : AbstractService
    {
        public const string HandlingAbsencesForMultiplePositionsError = "Handling absences in the list for more than one position at a time is not supported";

        #region Class Globals

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(FravaersPlanService));
        private readonly FravaersPlanSqlDB _fravaersPlanSqlDb = new FravaersPlanSqlDB();
        private readonly BrukerService _brukerService = new BrukerService();
        private readonly AbsenceCheckService _absenceCheckService = new AbsenceCheckService();
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();

        /// <summary>
        /// A registration whose Flagg is one of these values makes its day a DayWithRegistrations
        /// task in AddPositionsTasksWithRegistrations. Other flags are ignored there.
        /// </summary>
        private readonly List<int> _registrationFlags = new List<int>
        {
            3,
            4,
            5,
            6
        };
        /// <summary>
        /// These services are static, so every instance shares them, including the parallel
        /// validation loop in ListGanttTasksForPositionsWithIssues.
        /// </summary>
        private static readonly FravaerskodeService FravaerskodeService = new FravaerskodeService();
        private static readonly EmployeeService EmployeeService = new EmployeeService();
        private static readonly RegistreringService RegistreringService = new RegistreringService();
        private static readonly Grunndata.GrunndataService GrunndataService = new Grunndata.GrunndataService();
        private static readonly FravaersSjekkService FravaersSjekkService = new FravaersSjekkService();
        private static readonly AnsattTilordningService AnsattTilordningService = new AnsattTilordningService();
        private static readonly Beregning.BeregningskjemaService BeregningskjemaService = new Beregning.BeregningskjemaService();
        private static readonly AvvikService AvvikService = new AvvikService();
        private static readonly OppsettService oppsettService = new OppsettService();
        private readonly PlannedAbsenceNotificationService _plannedAbsenceNotificationService = new PlannedAbsenceNotificationService();
        private readonly FeatureFlagService _featureFlagService = new FeatureFlagService();

        #region Cache Handling

        /// <summary>
        /// Static, so every service instance in the process shares it. Each user has one entry,
        /// keyed by GetAbsencePlanGanttCacheNameForUser, that holds an AbsenceGanttCacheModel.
        /// </summary>
        public static readonly MemoryCache MemoryCache = new MemoryCache("AbsencePlanWeekModelMemoryCache");

        /// <summary>
        /// Removes only this user's Gantt entry and leaves other users' entries in place.
        /// </summary>
        public static void ClearAbsencePlanCacheForUser(string userId)
        {
            string ganttCacheName = GetAbsencePlanGanttCacheNameForUser(userId);
            MemoryCache.Remove(ganttCacheName);
        }

        /// <summary>
        /// The key is the user id with a fixed prefix. For example, user id "u1" gives
        /// "AbsencePlan_Gantt_u1".
        /// </summary>
        public static string GetAbsencePlanGanttCacheNameForUser(string userId)
        {
            return "AbsencePlan_Gantt_" + userId;
        }

        #endregion

        #endregion

        /// <summary>
        /// Passes a null transaction, so the inner list method opens its own transaction and also
        /// finalizes it.
        /// </summary>
        public AbsenceGanttResult ListChunkedAbsencesGanttDataForPositionsInIntervalWithCaching(List<long> positionIds, DateTime fromDate, DateTime toDate, int absenceCode, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions,
            bool clearCache, string userId, int currentCount, int amountToTake)
        {
            return ListChunkedAbsencesGanttDataForPositionsInIntervalWithCaching(positionIds, fromDate, toDate, absenceCode, assignedPositions, clearCache, userId, currentCount, amountToTake, null);
        }

        /// <summary>
        /// Loads the complete task list, from cache or rebuilt, and returns one page of it together
        /// with the full count. For example, with 45 tasks, currentCount 20 and amountToTake 20, it
        /// returns tasks 20 to 39 and a total of 45. A currentCount past the end gives an empty
        /// page, and the total is still 45.
        /// </summary>
        [LogAttribute]
        internal AbsenceGanttResult ListChunkedAbsencesGanttDataForPositionsInIntervalWithCaching(List<long> positionIds, DateTime fromDate, DateTime toDate, int absenceCode, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions,
            bool clearCache, string userId, int currentCount, int amountToTake, ITransactionHelper transaction)
        {
            List<AbsenceGanttTask> allDataGanttTasks = LoadAllAbsencesGanttDataFromCacheOrRenew(positionIds, fromDate, toDate, absenceCode, assignedPositions, clearCache, userId, transaction);
            int totalAmount = allDataGanttTasks.Count;
            List<AbsenceGanttTask> chunkedData = allDataGanttTasks.Skip(currentCount).Take(amountToTake).ToList();

            return new AbsenceGanttResult(chunkedData, totalAmount);
        }

        /// <summary>
        /// Returns the cached task list when it matches the request, and otherwise rebuilds and
        /// stores it. assignedPositions does not take part in the match, so a change in it alone
        /// still returns the cached list.
        /// </summary>
        private List<AbsenceGanttTask> LoadAllAbsencesGanttDataFromCacheOrRenew(List<long> positionIds, DateTime fromDate, DateTime toDate, int absenceCode, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions, 
            bool clearCache, string userId, ITransactionHelper t = null)
        {
            string cacheName = GetAbsencePlanGanttCacheNameForUser(userId);

            // clearCache drops the entry first, so the Get below finds nothing and a rebuild
            // always follows.
            if (clearCache)
            {
                ClearAbsencePlanCacheForUser(userId);
            }

            // MemoryCache.Get returns null for a missing or expired key, and
            // ShouldRenewGanttCacheData treats null as a reason to renew.
            var cachedGanttData = (AbsenceGanttCacheModel)MemoryCache.Get(cacheName);

            if (!ShouldRenewGanttCacheData(cachedGanttData, positionIds, fromDate, toDate, absenceCode))
            {
                return cachedGanttData.AbsenceGanttData;
            }

            // MemoryCache.Add does not replace an existing key. The stale entry must therefore be
            // removed, or the new data would not be stored.
            ClearAbsencePlanCacheForUser(userId);

            var cacheModel = new AbsenceGanttCacheModel
            {
                AbsenceCode = absenceCode,
                FromDate = fromDate,
                PositionIds = positionIds,
                ToDate = toDate
            };

            var absenceGanttData = ListAbsencesGanttDataForPositionsInInterval(positionIds, fromDate, toDate, absenceCode, assignedPositions, t);
            cacheModel.AbsenceGanttData = absenceGanttData;

            // The expiry is absolute, ten minutes after insertion. Reads do not extend it.
            MemoryCache.Add(cacheName, cacheModel, new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(10) });

            return cacheModel.AbsenceGanttData;
        }

        /// <summary>
        /// Returns true when there is no cache entry, or when the absence code, either date or the
        /// position set differs. Position order is ignored, and the sets must match in count and
        /// the new ids must all be cached. For example, cached [1,2,3] and new [3,1,2] reuse the
        /// entry, while new [1,2] renews because the counts differ.
        /// </summary>
        private bool ShouldRenewGanttCacheData(AbsenceGanttCacheModel currentCache, List<long> newPositionIds, DateTime newFromDate, DateTime newToDate, int absenceCode)
        {
            if (currentCache == null)
            {
                return true;
            }

            var hasSameAbsenceCode = currentCache.AbsenceCode == absenceCode;
            var hasSameDates = newFromDate == currentCache.FromDate && newToDate == currentCache.ToDate;

            var predicateNewPositionsNotInCurrentCache = newPositionIds.Any(x => !currentCache.PositionIds.Contains(x));
            var hasSamePositions = currentCache.PositionIds.Count == newPositionIds.Count && !predicateNewPositionsNotInCurrentCache;

            return (!hasSameAbsenceCode || !hasSameDates || !hasSamePositions);
        }

        public List<AbsenceGanttTask> ListAbsencesGanttDataForPositionsInInterval(List<long> positionIds, DateTime fromDate, DateTime toDate, int absenceCode, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions)
        {
            return ListAbsencesGanttDataForPositionsInInterval(positionIds, fromDate, toDate, absenceCode, assignedPositions, null);
        }

        /// <summary>
        /// Computes the full, combined task list and owns the transaction only when the caller
        /// passes none.
        /// </summary>
        internal List<AbsenceGanttTask> ListAbsencesGanttDataForPositionsInInterval(List<long> positionIds, DateTime fromDate, DateTime toDate, int absenceCode, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, fromDate, toDate, assignedPositions, absenceCode, transaction });

            // t is either the caller's transaction or one created here. The catch and finally
            // blocks touch it only in the second case, so a caller's transaction stays under the
            // caller's control.
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Positions the user is not assigned to are dropped, because every builder below
                // indexes assignedPositions by position id and would throw on an unknown key.
                var filteredPositionIds = positionIds.Where(x => assignedPositions.ContainsKey(x)).ToList();
                // The early return also protects filteredPositionIds.First() in
                // ListAllAbsenceDataRelatedGanttTasks, which would throw on an empty list.
                if (filteredPositionIds.Count == 0)
                {
                    Log.TraceExit("Listed 0 absences for 0 positions");
                    return new List<AbsenceGanttTask>();
                }

                var ganttData = ListAllAbsenceDataRelatedGanttTasks(filteredPositionIds, fromDate, toDate, assignedPositions, absenceCode, t);

                var timePeriodCombinedGanttData = GetTimePeriodCombinedTasks(ganttData);
                Log.TraceExit(timePeriodCombinedGanttData);
                return timePeriodCombinedGanttData;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing existing absences for positions in interval", ex);

                // Aborts only a transaction created here, then rethrows with the original stack.
                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Fills a shared AbsenceSaveHelper once for all selected positions. It then runs the four
        /// task builders and joins their results in this order: absences, approved days,
        /// registration days, validation issues.
        /// </summary>
        private List<AbsenceGanttTask> ListAllAbsenceDataRelatedGanttTasks(List<long> filteredPositionIds, DateTime fromDate, DateTime toDate, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions, int absenceCode, ITransactionHelper t)
        {
            // The helper holds the context that the mapping step fills and that the builders read.
            // The remaining vacation year is counted from today as given by TimeProvider.
            AbsenceSaveHelper absenceSaveHelper = new AbsenceSaveHelper
            {
                AbsenceCodeCargo = FravaerskodeService.GetAbsenceCodeCargoById(absenceCode, t),
                PositionsAssignedToUser = assignedPositions,
                SelectedPositionIds = filteredPositionIds,
                HandlingMultiplePositions = true,
                FirstDateForRemainingVacationYear = TimeProvider.CurrentTime.Today()
            };

            // A template for a planned all-day absence over the whole interval. The validation
            // step deep-copies it per position and overwrites AnsattNr, so the first position set
            // here is only a starting value.
            FravaersPlanCargo absenceCargo = new FravaersPlanCargo
            {
                AnsattNr = filteredPositionIds.First(),
                FraDato = fromDate,
                TilDato = toDate,
                FravaerskodeId = absenceCode,
                IsAllDayAbsence = true
            };

            // Each date in the interval goes to PopulateGroupedAbsenceMapping, which the builders
            // below depend on for AbsencePlansAcrossPositions, AnsattDatoMap and RegistrationsMap.
            var datesBetweenFromToDateToDate = DateTimeHelper.ParseDateTimesFromDateTimeInterval(new DateTimeInterval(fromDate, toDate));

            PopulateGroupedAbsenceMapping(absenceCargo, datesBetweenFromToDateToDate, absenceSaveHelper, t);

            var ganttTasksForAbsences = ListGanttTasksForAbsences(fromDate, toDate, assignedPositions, absenceSaveHelper, t);

            var ganttTasksForApprovedDays = ListGanttTasksForApprovedDays(fromDate, assignedPositions, absenceSaveHelper);

            // This builder needs the absence tasks, so that it skips registration days already
            // covered by an absence.
            var ganttTasksForDaysWithRegistrations = ListGanttTasksForDaysWithRegistrations(assignedPositions, ganttTasksForAbsences, absenceSaveHelper);

            // This builder runs last because it validates only positions that got no task from the
            // three builders above.
            var ganttTasksForPositionswithIssues = ListGanttTasksForPositionsWithIssues(filteredPositionIds, fromDate, toDate, assignedPositions, ganttTasksForAbsences, ganttTasksForApprovedDays, ganttTasksForDaysWithRegistrations, absenceCargo, absenceSaveHelper, t);

            return ganttTasksForAbsences
                .Concat(ganttTasksForApprovedDays)
                .Concat(ganttTasksForDaysWithRegistrations)
                .Concat(ganttTasksForPositionswithIssues)
                .ToList();
        }

        private List<AbsenceGanttTask> ListGanttTasksForPositionsWithIssues(List<long> filteredPositionIds, DateTime fromDate, DateTime toDate, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions, List<AbsenceGanttTask> ganttTasksForAbsences, List<AbsenceGanttTask> ganttTasksForApprovedDays, List<AbsenceGanttTask> ganttTasksForDaysWithRegistrations, FravaersPlanCargo absenceCargo, AbsenceSaveHelper absenceSaveHelper, ITransactionHelper t)
        {
            // Lists every position that already appears in an absence, approved-day or
            // registration task. Such positions are not validated again.
            List<long> positionsAlreadyHavingIssues = ganttTasksForAbsences
                .Concat(ganttTasksForApprovedDays)
                .Concat(ganttTasksForDaysWithRegistrations)
                .Select(x => Convert.ToInt64(x.PositionId))
                .Distinct()
                .ToList();

            List<long> positionsLeftForValidation = filteredPositionIds
                .Where(x => !positionsAlreadyHavingIssues.Contains(x))
                .ToList();

            // If every position already has a task, the employee lookup and the plugin step are
            // skipped.
            if (positionsLeftForValidation.Count == 0)
            {
                return new List<AbsenceGanttTask>();
            }

            // The employee cargos are keyed by ExternalEmployeeId. ToDictionary throws if two
            // positions bring the same external id.
            var employeeMapping = EmployeeService
                .GetEmployeeCargosWithPositionsFromListOfPositionIds(positionsLeftForValidation, null, transaction: t)
                .Values
                .ToDictionary(x => x.ExternalEmployeeId, x => x);

            // The plugin is resolved once, before the loop, and all parallel iterations share it.
            var usePlugins = PluginManager.PluginsEnabled();
            IFravaerServicePlugin plugin = null;

            if (usePlugins)
            {
                plugin = PluginManager.ResolvePlugin<IFravaerServicePlugin>();
            }

            ConcurrentBag<AbsenceGanttTask> ganttTasksForPositionswithIssuesParallel = new ConcurrentBag<AbsenceGanttTask>();

            // Validates each remaining position in parallel. Each iteration works on its own deep
            // copy of the cargo and its own helper copy, so AnsattNr, EmployeeCargo and
            // ActivePositionId are never shared between threads. The helper's maps are shared
            // references and are only read here. Results collect in a ConcurrentBag, so their
            // order varies from run to run.
            Parallel.ForEach(positionsLeftForValidation, positionId =>
            {
                try
                {
                    var absenceCargoCopy = absenceCargo.DeepCopy();
                    var absenceSaveHelperCopy = GetGanttGroupSaveHelperCopy(absenceSaveHelper, positionId, employeeMapping[assignedPositions[positionId].ExternalEmployeeId]);   
                    
                    absenceCargoCopy.AnsattNr = positionId;

                    // The checks run in this order, and the first failure throws and ends the
                    // iteration. Its exception message becomes the issue task's text.
                    ValidateAbsenceDatesForPositionChain(absenceSaveHelperCopy.EmployeeCargo, absenceCargoCopy);

                    CheckNewAbsencePendingSickCode(absenceCargoCopy, absenceSaveHelperCopy);

                    var remainingAbsenceDaysCheckResult = ValidateAbsencesForRemainingAbsenceDaysForCreating(new List<FravaersPlanCargo> { absenceCargoCopy }, absenceSaveHelperCopy);

                    // A remaining-days result that asks to abort saving turns into an
                    // AbsenceOverrideNotSetException, which carries both the failure text and the
                    // save-anyway text.
                    if (remainingAbsenceDaysCheckResult?.AvbrytLagring == true)
                    {
                        throw new AbsenceOverrideNotSetException(remainingAbsenceDaysCheckResult.Brukermelding)
                        {
                            OverrideMessage = remainingAbsenceDaysCheckResult.UserMessageSaveAnyway,
                            FailureMessage = remainingAbsenceDaysCheckResult.Brukermelding
                        };
                    }

                    if (usePlugins)
                    {
                        plugin.ValidateBeforeCreateNewPlanlagtFravaer(absenceCargoCopy);
                    }
                }
                catch (Exception ex)
                {
                    // An override exception gives task code 1, and any other exception gives -1.
                    // The issue bar covers the whole interval, and its end is toDate plus one day,
                    // matching the exclusive ends of the other tasks.
                    int absenceGanttCode = ex is AbsenceOverrideNotSetException ? 1 : -1;
                    var validationFailedgantTram = new AbsenceGanttTask(positionId, assignedPositions[positionId].EmployeeId, employeeMapping[assignedPositions[positionId].ExternalEmployeeId].Name, ex.Message, absenceGanttCode, PublicConstants.GanttGeneralIssuesColor, fromDate, toDate.AddDays(1), AbsenceGanttType.GeneralIssues);

                    ganttTasksForPositionswithIssuesParallel.Add(validationFailedgantTram);
                }
            });

            return ganttTasksForPositionswithIssuesParallel.ToList();
        }

        /// <summary>
        /// Creates a per-position helper that shares every map reference with the source and
        /// differs only in EmployeeCargo and ActivePositionId. Properties not set here keep the
        /// defaults of a new AbsenceSaveHelper.
        /// </summary>
        AbsenceSaveHelper GetGanttGroupSaveHelperCopy(AbsenceSaveHelper helper, long positionId, EmployeeCargo employeeCargo)
        {
            var helperCopy = new AbsenceSaveHelper()
            {
                AbsenceCheckCargo = helper.AbsenceCheckCargo,
                AbsenceCodeCargo = helper.AbsenceCodeCargo,
                AbsencePlansAcrossPositions = helper.AbsencePlansAcrossPositions,
                AnsattDatoMap = helper.AnsattDatoMap,
                CalculationSchemasMap = helper.CalculationSchemasMap,
                DeviationsMapAcrossPositions = helper.DeviationsMapAcrossPositions,
                HandlingMultiplePositions = helper.HandlingMultiplePositions,
                MappingGenerated = helper.MappingGenerated,
                PositionsAssignedToUser = helper.PositionsAssignedToUser,
                SelectedPositionIds = helper.SelectedPositionIds,
                WtSystemCargoList = helper.WtSystemCargoList,
                EmployeeCargo = employeeCargo,
                ActivePositionId = positionId,
                FirstDateForRemainingVacationYear = helper.FirstDateForRemainingVacationYear,
                
            };
            return helperCopy;
        }

        /// <summary>
        /// Makes one pass for each position entry in RegistrationsMap, adding that position's
        /// registration-day tasks to one shared list.
        /// </summary>
        private List<AbsenceGanttTask> ListGanttTasksForDaysWithRegistrations(Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions, List<AbsenceGanttTask> ganttTasksForAbsences, AbsenceSaveHelper saveHelper)
        {
            List<AbsenceGanttTask> ganttTasksWithRegistrations = new List<AbsenceGanttTask>();

            foreach (var registration in saveHelper.RegistrationsMap)
            {
                AddPositionsTasksWithRegistrations(registration, assignedPositions, ganttTasksForAbsences, ref ganttTasksWithRegistrations);
            }

            return ganttTasksWithRegistrations;
        }

        private void AddPositionsTasksWithRegistrations(KeyValuePair<long, RegistreringsListe> positionsRegistrations, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions, List<AbsenceGanttTask> ganttTasksForAbsences, ref List<AbsenceGanttTask> ganttTasksWithRegistrations)
        {
            long positionId = positionsRegistrations.Key;

            // Collects the intervals of this position's absence tasks, whose End was already moved
            // one day past the last absence day, so that registration days inside an absence get
            // no extra task.
            List<DateTimeInterval> positionsAbsenceIntervals = ganttTasksForAbsences.Where(x => Convert.ToInt64(x.PositionId) == positionId).Select(x => new DateTimeInterval(x.Start, x.End)).ToList();

            // Gets a distinct list of dates whose registrations carry a listed flag and fall
            // outside every absence interval. For example, two flag-4 registrations on day D and
            // one flag-2 registration on day E give one task for D and none for E.
            foreach (var registrationDayStamp in positionsRegistrations.Value.Where(x => _registrationFlags.Contains(x.Value.Flagg) && !DateTimeHelper.IsDateInDateTimeIntervals(x.Value.Dato, positionsAbsenceIntervals)).Select(x => x.Value.Dato).Distinct().ToList())
            {
                // Each task covers one day, from the registration date up to the next day, which
                // is exclusive.
                var ganttTask = new AbsenceGanttTask(positionId, assignedPositions[positionsRegistrations.Key].EmployeeId, assignedPositions[positionsRegistrations.Key].FullName,
                    WinTid.RegistrationsExistCantSaveAbsence, int.MinValue, PublicConstants.GanttExistingRegistrationColor, registrationDayStamp, registrationDayStamp.AddDays(1), AbsenceGanttType.DayWithRegistrations);

                ganttTasksWithRegistrations.Add(ganttTask);
            }
        }

        /// <summary>
        /// Adds approved-day tasks only when the interval starts today or earlier.
        /// </summary>
        private List<AbsenceGanttTask> ListGanttTasksForApprovedDays(DateTime fromDate, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions, AbsenceSaveHelper saveHelper)
        {
            List<AbsenceGanttTask> ganttTasks = new List<AbsenceGanttTask>();

            if (fromDate <= DateTime.Today)
            {
                var notApproved = 0;
                // Uses every AnsattDatoMap entry dated today or earlier whose Godkjent value is
                // not 0. That value becomes the task code and selects the text and colour.
                foreach (AnsattDatoCargo ansattDatoCargo in saveHelper.AnsattDatoMap.Where(x => x.Godkjent != notApproved && x.Dato <= DateTime.Today).ToList())
                {
                    var approvedTask = new AbsenceGanttTask(ansattDatoCargo.AnsattNr, assignedPositions[ansattDatoCargo.AnsattNr].EmployeeId, assignedPositions[ansattDatoCargo.AnsattNr].FullName, GetDayApprovedText(ansattDatoCargo.Godkjent),
                        ansattDatoCargo.Godkjent, GetDayApprovedColor(ansattDatoCargo.Godkjent), ansattDatoCargo.Dato, ansattDatoCargo.Dato.AddDays(1), AbsenceGanttType.ApprovedDay);

                    ganttTasks.Add(approvedTask);
                }
            }

            return ganttTasks;
        }

        /// <summary>
        /// Turns each absence plan that overlaps the interval into a bar clipped to the interval.
        /// For example, with an interval of days 1 to 10, an absence from day −3 to day 4 becomes a
        /// bar from day 1 to day 5, exclusive.
        /// </summary>
        private List<AbsenceGanttTask> ListGanttTasksForAbsences(DateTime fromDate, DateTime toDate, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions, AbsenceSaveHelper saveHelper, ITransactionHelper t)
        {
            var dti = new DateTimeInterval(fromDate, toDate);

            // The overlap test compares dates only and includes both ends, so an absence ending on
            // fromDate's day still counts.
            List<FravaersPlanCargo> absencesInIntervalForAllPositions = saveHelper.AbsencePlansAcrossPositions
                .Where(x => DateTimeHelper.DateIntervalsHaveOverlapInclusive(new DateTimeInterval(x.FraDato.Date, x.TilDato.Date), dti))
                .ToList();

            // Absence codes are loaded only when there is at least one absence. A plan whose code
            // is missing from this dictionary makes the lookup below throw.
            var absenceCodesForAllPositions = absencesInIntervalForAllPositions.Count == 0
                ? new Dictionary<int, FravaerskodeCargo>()
                : FravaerskodeService.ListAbsenceCode(t).Values.ToDictionary(x => x.FravaerskodeNr, x => x);

            return absencesInIntervalForAllPositions
                .Select(x =>
                {
                    // A clipped start takes fromDate's date at midnight, while an unclipped start
                    // keeps the plan's own time of day. The end is handled the same way.
                    DateTime start = x.FraDato.Date < fromDate.Date ? fromDate.Date : x.FraDato;
                    DateTime end = x.TilDato.Date > toDate.Date ? toDate.Date : x.TilDato;

                    var absenceGanttTask = new AbsenceGanttTask(x.AnsattNr, assignedPositions[x.AnsattNr].EmployeeId, assignedPositions[x.AnsattNr].FullName, absenceCodesForAllPositions[x.FravaerskodeId].FravaerskodeNavn,
                                x.FravaerskodeId, absenceCodesForAllPositions[x.FravaerskodeId].AbsenceColor, start, end, AbsenceGanttType.Absence);

                    if (string.IsNullOrEmpty(absenceGanttTask.Color))
                    {
                        absenceGanttTask.Color = FravaerskodeCargo.DefaultColor;
                    }

                    // The end moves one day forward so that the bar includes its last day as an
                    // exclusive end, as the other task types do.
                    absenceGanttTask.End = absenceGanttTask.End.AddDays(1);

                    return absenceGanttTask;
                }).ToList();
        }
    }
}
