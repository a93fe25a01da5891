using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SupportLibrary.Data;
using Calmeria.Cargo.Config;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Service.AML;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using Calmeria.Service.Config;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Utlaan;
namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Replaces the row at rowIndex with a day-sorted clone the first time it is about to be
        /// changed, so that rows still shared with the source are never mutated in place. Rows not
        /// in sourceRowsPendingClone are returned as they are.
        /// </summary>
        private static WorkScheduleRow CloneRowForMutationIfNeeded(List<WorkScheduleRow>? rows, Int32 rowIndex, HashSet<WorkScheduleRow>? sourceRowsPendingClone, Dictionary<Int64, WorkScheduleRow>? rowsById = null)
        {
            var row = rows![rowIndex];
            if (!sourceRowsPendingClone!.Contains(row))
            {
                return row;
            }

            var clone = row.CloneRow();
            SortDaysByDate(clone);
            rows[rowIndex] = clone;
            if (rowsById != null)
            {
                // Keeps the id lookup pointing at the clone, so later merges by id edit the same
                // object that now sits in the list.
                rowsById![clone.Id] = clone;
            }

            // Removing the source row means a second call for the same index returns the clone
            // rather than cloning again.
            sourceRowsPendingClone.Remove(row);
            return clone;
        }

        /// <summary>
        /// Looks up by id first, and only for pelrimex above zero. Otherwise it falls back to a semantic
        /// match that must be unique. Zero matches return null with the flag false. Two or more
        /// matches return null with hasAmbiguousSemanticMatch set, so the caller can tell "not
        /// found" from "can't decide".
        /// </summary>
        private static WorkScheduleRow FindMatchingRowForMerge(List<WorkScheduleRow>? cacheRows, Dictionary<Int64, WorkScheduleRow>? cacheRowsById, WorkScheduleRow rowToMerge, out bool hasAmbiguousSemanticMatch)
        {
            WorkScheduleRow row = null;
            hasAmbiguousSemanticMatch = false;

            if (rowToMerge.Id > 0 &&
                cacheRowsById != null &&
                cacheRowsById!.TryGetValue(rowToMerge.Id, out row))
            {
                return row;
            }

            var matches = FindSemanticMatchesForRow(cacheRows, rowToMerge);
            if (matches.Count == 1)
            {
                return matches[0];
            }

            hasAmbiguousSemanticMatch = matches.Count > 1;

            // row is still null here, because TryGetValue sets its out value to default when the
            // key is missing.
            return row;
        }

        /// <summary>
        /// Returns every cached row that IsMatchingRowForMerge accepts. A null cache gives an empty
        /// list, never null.
        /// </summary>
        private static List<WorkScheduleRow> FindSemanticMatchesForRow(List<WorkScheduleRow>? cacheRows, WorkScheduleRow rowToMerge)
        {
            var matches = new List<WorkScheduleRow>();

            if (cacheRows == null)
            {
                return matches;
            }

            foreach (var cacheRow in cacheRows!)
            {
                if (IsMatchingRowForMerge(cacheRow, rowToMerge))
                {
                    matches.Add(cacheRow);
                }
            }

            return matches;
        }

        private static void SortDaysByDate(WorkScheduleRow row)
        {
            row!.Days.Sort((x, y) => x.Date.CompareTo(y.Date));
        }

        private readonly EnhetService _unitService = new EnhetService();
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        private readonly ShiftTypesService _shiftTypeService = new ShiftTypesService();
        private readonly GrunndataService _baseDataService = new GrunndataService();
        private readonly FravaersPlanService _absencePlanService = new FravaersPlanService();
        private readonly EmployeeService _employeeService = new EmployeeService();
        private readonly AvvikService _absenceService = new AvvikService();
        private readonly BrukerService _brukerService = new BrukerService();
        private readonly RegistreringService _registrationService = new RegistreringService();
        private readonly ResultatService _resultatService = new ResultatService();
        private readonly UtlaanService _uService = new UtlaanService();
        private readonly WorkScheduleOverviewService _workScheduleOverviewService = new WorkScheduleOverviewService(OverviewServiceChangeListener, null);
        private readonly AMLService _amlService = new AMLService();

        private readonly FeatureFlagService _featureFlagService = new FeatureFlagService();
        /// <summary>
        /// Without a task handler, a DefaultTaskHandler is used.
        /// </summary>
        public WorkScheduleOverviewDetailService(ITaskHandler taskHandler) : base(MemoryCache, _memoryCacheKeys)
        {
            _taskHandler = taskHandler ?? new DefaultTaskHandler();
        }

        /// <summary>
        /// Copies the current user's rows into a new list, so PositionsWorkScheduleRows and
        /// WorkScheduleRows do not share one list object. The rows themselves are still shared.
        /// </summary>
        private void InitializePositionDataMapForIdentity(UsersOverviewCaches usersCaches, ITransactionHelper t)
        {
            var newList = new List<WorkScheduleRow>();
            newList.AddRange(usersCaches.CurrentUser.WorkScheduleRows!.WorkScheduleRows!);
            var data = new WorkScheduleRowsData
            {
                KmotReferenceDate = usersCaches.CurrentUser.WorkScheduleRows.KosData.KmotReferenceDate,
                WorkScheduleRows = newList,
                NewNextWorkScheduleRowsIner = usersCaches.CurrentUser.WorkScheduleRows.NewNextWorkScheduleRowsIner
            };

            usersCaches.CurrentUser.PositionsWorkScheduleRows = data;
        }
 
        public Dictionary<Int64, EmployeeAssignmentCargoMini> GetPositionAssignmentsForCacheUser(EmployeeAccessToPositionsType employeeAccessToPositionsType)
        {
            using var t = new TransactionHelper();
            return GetPositionAssignmentsForCacheUser(employeeAccessToPositionsType, t);
        }

        private Dictionary<Int64, EmployeeAssignmentCargoMini> GetPositionAssignmentsForCacheUser(EmployeeAccessToPositionsType employeeAccessToPositionsType, ITransactionHelper t)
        {
            // The window starts six days back. Full access covers 10 weeks, any other access 1
            // week. The last week's start plus 7 days closes the range. With one week that is
            // about firstDate to firstDate + 7.
            var datesList = CargoHelper.GetWeeks(DateTime.Now.Date.AddDays(-6),
                                                 employeeAccessToPositionsType == EmployeeAccessToPositionsType.FullAccess ? 10 : 1);

            var firstDate = datesList[0];
            var lastDate = datesList[datesList.Count - 1].AddDays(7);
            var positionList = t.GetPositionsWithScanerPelrimex(true);
            var positionPelrimex = new List<Int64>();

            foreach (var pos in positionList)
            {
                positionPelrimex.Add(pos.Posisjon);
            }

            // The map holds only positions that have persons. Assignments for positions missing
            // from it are dropped in both branches below.
            var dataMap = ListEmployeesByPelrimex(positionPelrimex, t);

            if (_featureFlagService.GetFlag(Cargo.Config.Constants.FeatureFlagNames.KosVaktliste))
            {
                var req = new StaffingSignalRRequest.ListSelectedAssignmentDetails(firstDate, lastDate, positionPelrimex);
                var resp = _assignmentsService.ListSelectedAssignmentDetails(req);

                foreach (var item in resp.DayBasedList)
                {
                    foreach (var assignment in item.Assignments)
                    {
                        // StandId is used as the position key here. A null StandId throws.
                        if (dataMap!.TryGetValue(assignment.StandId!.Value, out var val))
                        {
                            val.Assignments!.Add(assignment.Clone()!);
                        }
                    }
                }   
            }
            else
            {
                var assignmentsList = t.GetAllSchedules(firstDate, lastDate, positionPelrimex);
                foreach (var assignment in assignmentsList)
                {
                    if (dataMap!.TryGetValue(assignment.Posisjon, out var val))
                    {
                        val.Assignments!.Add(assignment);
                    }
                }
            }

            return dataMap;
        }

        private Dictionary<Int64, EmployeeAssignmentCargoMini> ListEmployeesByPelrimex(List<Int64> positionPelrimex, ITransactionHelper t)
        {
            var listOfPositions = t.ListPersonsForCalturFromPosition(positionPelrimex);

            var dataMap = new Dictionary<Int64, EmployeeAssignmentCargoMini>();
            // Only the first person row per PositionId is kept, and duplicates are ignored. Hours
            // must be non-null, and it is formatted with two decimals in the current culture, for
            // example 37.5 gives "37.50", or "37,50" in a comma culture.
            foreach (var pos in listOfPositions!)
            {
                if (!dataMap.ContainsKey(pos.PositionId))
                {
                    dataMap.Add(pos.PositionId, new EmployeeAssignmentCargoMini
                    {
                        PositionId = pos.PositionId,
                        PositionName = pos.PositionName,
                        RouteId = pos.RouteId,
                        RouteName = pos.RouteName,
                        DepartmentId = pos.DepartmentId,
                        DepartmentName = pos.DepartmentName,
                        WorkScheduleId = pos.WorkSchedule,
                        PositionScannerId = pos.ScannerId,
                        HoursInContract = pos.Hours!.Value.ToString("0.00", CultureInfo.CurrentCulture)
                    });
                }
            }
            return dataMap;
        }
        
        /// <summary>
        /// Walks the per-user caches stored under the keys "0", "1", "2"… and stops at the first
        /// missing index. A gap hides every later user. The ObjectLock name serialises concurrent
        /// updates.
        /// </summary>
        private static void UpdateRowsInCacheForAllUsers(WorkScheduleOverviewRowsChangeResult rowsChangeResult)
        {
            UsersOverviewCaches? data;
            using var objLock = new ObjectLock("WorkScheduleOverviewDetailService.UpdateRowsInCacheForAllUsers");

            var indexToModify = 0;
            var userCacheCopies = new List<UsersOverviewCaches>();
            while (MemoryCache.TryGetValue(indexToModify.ToString(), out data))
            {
                if (rowsChangeResult.Event == DomainEventTypeGroups.PositionCreated)
                {
                    var assignmentsData = new EmployeeAssignmentCargoMini
                    {
                        PositionId = rowsChangeResult.Id!.Value,
                        PositionName = rowsChangeResult.PositionName,
                        RouteId = rowsChangeResult.RouteId,
                        RouteName = rowsChangeResult.RouteName,
                        DepartmentId = rowsChangeResult.DepartmentId,
                        DepartmentName = rowsChangeResult.DepartmentName,
                        WorkScheduleId = rowsChangeResult.WorkScheduleId,
                        RowsAndDaysData = rowsChangeResult.WorkScheduleRows,
                        PositionScannerId = rowsChangeResult.ScannerId,
                        HoursInContract = rowsChangeResult.HoursInContract!.ToString("0.00",CultureInfo.CurrentCulture),
                    };

                    // A created position is added to every user's map except the identity cache
                    // slot. The entry is added straight into the live cache object, not a copy.
                    // Add throws if the position id is already there.
                    if (indexToModify != Constants.Index.IdentityCachePosition)
                    {
                        data.PositionsWorkScheduleRows!.EmployeeAssignmentList!.Add(rowsChangeResult.Id.Value,assignmentsData);
                    }
                }
                else
                {
                    // Merges run on a deep copy, so a reader of the cached object never sees a
                    // half-merged state. Only copies that qualify are written back.
                    var userCacheData = DeepCopyHelper.DeepCopy(data, Cache.AllCacheObjects);
                    var mchanges = userCacheData.MergeChangeableWorkscheduleRowsWithCacheUpdate(rowsChangeResult, out var result);
                    // The second merge runs even when the first reported a change, because the
                    // first call sits on the right of ||.
                    mchanges = userCacheData.MergeChangeableScheduleRowsWithCacheUpdate(rowsChangeResult, out var keep)|| mchanges;

                    if (mchanges)
                    {
                        // A copy is stored when the workschedule merge changed something, or when
                        // both merges only matched on an update.
                        if (result == MergeWsChages.ResultChanged || (keep== MergeWsChages.Matched && result== MergeWsChages.Matched && rowsChangeResult.TypeOfWsChange== RowChange.Update))
                        { 
                            userCacheCopies.Add(userCacheData); 
                        }
                    }
                }

                indexToModify++;
            }

            foreach (var cacheCopy in userCacheCopies.Where(x => x != null))
            {
                var key = cacheCopy.CurrentUserId.ToString();
                data = cacheCopy;
                // The copy is marked not loaded under "smart", so the next read rebuilds that
                // part, before it replaces the user's cache entry under CurrentUserId.
                data!.AlreadyLoaded!["smart"] = false;
                SetData(key, (UsersOverviewCaches)data);
            }
        }

        private static Action<WorkScheduleListingRouteDiagnostics>? ListingRouteDiagnosticsForTesting { get; set; }

        private static Action<List<Int64>?>? NonStaffingDataMapsCreatedForTesting { get; set; }

        private static DateTime GetToday()
        {
            return DateTime.Now;
        }
    }
}
