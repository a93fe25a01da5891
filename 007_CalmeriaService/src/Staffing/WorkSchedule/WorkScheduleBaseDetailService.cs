using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleBaseDetailService
    {
        public const int UnassignedGroupId = -1;
        public const string DontSupportAMLForUnassignedRows = "We dont support aml for unassigned rows";

        private readonly MemoryCache _memoryCache;
        private readonly SynchronizedCollection<string> _memoryCacheKeys;
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Threading.SemaphoreSlim> _mainCacheLocks = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Threading.SemaphoreSlim>();
        private static Action<WorkScheduleEarlyPositionPelrimexGateDiagnostics> EarlyPositionPelrimexGateDiagnosticsForTesting
        {
            get; set;
        }
        private readonly EnhetService _unitService = new EnhetService();
        private readonly Calmeria.Service.Assignments.AssignmentsService _assignmentsService = new Calmeria.Service.Assignments.AssignmentsService();
        private readonly ShiftTypesService _shiftTypeService = new ShiftTypesService();
        private readonly Calmeria.Service.Grunndata.GrunndataService _baseDataService = new Calmeria.Service.Grunndata.GrunndataService();


        private readonly Calmeria.Service.Beregning.BeregningskjemaService _calculationSchemeService = new Calmeria.Service.Beregning.BeregningskjemaService();

        private readonly WorkScheduleRowStateService _workScheduleRowStateService = new WorkScheduleRowStateService();

        public WorkScheduleBaseDetailService(MemoryCache memoryCache, SynchronizedCollection<string> memoryCacheKeys)
        {
            _memoryCache = memoryCache;
            _memoryCacheKeys = memoryCacheKeys;
        }

        protected static void ThrowIfValidatingUnassignedRowsForAml(IEnumerable<WorkScheduleRowForAml> rows)
        {
            if (rows.Any(r => r.IsUnassigned))
                throw new Exception(DontSupportAMLForUnassignedRows);
        }

        protected List<WorkScheduleGroup> GroupRows(IEnumerable<WorkScheduleRow> rows, UsersWorkScheduleCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t,
            Action<List<WorkScheduleGroup>> prePaginationFilter = null, 
            Action<List<WorkScheduleGroup>> postPaginationEnrichment = null)
        {
            // Unassigned rows are kept separately as well as merged, because the unassigned groups
            // are built from them alone, before any placement or status-time filter is applied.
            var (employeeRows, unassignedRows) = SplitRows(rows);
            var allRows = employeeRows.Concat(unassignedRows);

            // The placement filter and then the status-time filter run over employee and
            // unassigned rows together; the result feeds row states, employee groups and summary
            // groups.
            var combinedRows = ApplyPlacementFilter(allRows, options);
            combinedRows = ApplyStatusTimeFilter(combinedRows, options);

            var unassignedGroups = GetGroupsForUnassigned(unassignedRows, usersCaches, options);

            // This block runs only when a warm-start gate ordinal exists and a test diagnostics
            // callback is set, so in normal runs it is skipped entirely.
            long? warmStartCacheSuffixHash = WorkScheduleStartupCacheBuilder.GetWarmSchemeResolvedThreadCacheGateOrdinal(options);
            if (warmStartCacheSuffixHash is not null && EarlyPositionPelrimexGateDiagnosticsForTesting is not null)
            {
                // The summary groups computed here are discarded; only the call itself happens
                // before the position pelrimex are read.
                GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(
                    combinedRows.ToList(),
                    usersCaches,
                    options,
                    t
                );

                // Counts rows of the group with id -1, the same value as UnassignedGroupId; a
                // missing group or null row list gives 0.
                var unassignedCount = unassignedGroups.FirstOrDefault(g => g.GroupId == -1)?.Rows?.Count ?? 0;

                var positionPelrimex = _workScheduleRowStateService.GetPositionPelrimexForRows(
                    WorkScheduleStartupCacheBuilder.BuildSchemeResolvedThreadCacheGateMarker((long)warmStartCacheSuffixHash, options),
                    _memoryCache,
                    _memoryCacheKeys);

                EarlyPositionPelrimexGateDiagnosticsForTesting?.Invoke(new WorkScheduleEarlyPositionPelrimexGateDiagnostics
                {
                    WarmSchemeResolvedThreadCacheGateOrdinal = (long)warmStartCacheSuffixHash,
                    DefaultWorkScheduleFetchOptionsGateOrdinal = WorkScheduleStartupCacheBuilder.GetDefaultWorkScheduleFetchOptionsGateOrdinal(options),
                    HasEarlyPositionPelrimexOverride = _workScheduleRowStateService.EarlyPositionPelrimexOverride != null,
                    PositionPelrimex = positionPelrimex ?? new List<int>(),
                    UnassignedRowCount = unassignedCount
                });
            }
            // Row states are computed before rows outside the shift are removed, so rowStates can
            // still hold states for removed rows; they are only looked up by row id later.
            var rowStates = _workScheduleRowStateService.GetStates(combinedRows, usersCaches, options, t);

            CalculationController controller = new CalculationController();
            var rowsLists = controller.FilterRowsOutsideOfHedleyShift(rowStates, out List<WorkScheduleRowState> rowsToRemove);
            // Removal matches on row id, so every row sharing an id with a removed state is
            // dropped. The Any inside Where makes this cost rows times removed rows.
            combinedRows = combinedRows.Where(rs => !rowsToRemove.Any(rtr => rtr.Row.Id == rs.Id)).ToList();

            // Unassigned groups are placed ahead of employee groups here, so paging below counts
            // them like any other group.
            var employeeGroups = CombineUnassignedAndEmployeeRowsWithFilters(combinedRows, unassignedGroups, rowStates, usersCaches, options, t);

            AttachRowPropertiesForGroups(employeeGroups, rowStates);

            // The pre-pagination hook may change the list in place and sees every group before
            // GroupId, Skip and Take are applied.
            prePaginationFilter?.Invoke(employeeGroups);

            // GroupId filtering comes before Skip and Take, so paging runs within the chosen group
            // only.
            if (options.GroupId.HasValue)
            {
                var groupId = options.GroupId.Value;
                employeeGroups = employeeGroups.Where(group => group.GroupId == groupId).ToList();
            }

            if (options.Skip.HasValue)
            {
                // HasValue was checked already, so the ?? 0 fallback is never used. Skip(n) with n
                // of 0 or less keeps every group.
                var skipCount = options.Skip ?? 0;
                employeeGroups = employeeGroups.Skip(skipCount).ToList();
            }

            if (options.Take.HasValue)
            {
                // Take(n) with n of 0 or less returns an empty list, so Take = 0 gives no groups
                // at all.
                var takeCount = options.Take ?? 0;
                employeeGroups = employeeGroups.Take(takeCount).ToList();
            }

            // The enrichment hook sees only the page that will be returned, not the summary groups
            // added after it.
            postPaginationEnrichment?.Invoke(employeeGroups);

            // Summary groups are built from every filtered row, not only the current page, and are
            // appended after paging, so Take does not limit them.
            var employeeTypesGroups = GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(combinedRows.ToList(), usersCaches, options, t);

            if (employeeTypesGroups != null)
            {
                employeeGroups.AddRange(employeeTypesGroups);
            }

            return employeeGroups;
        }

        private List<WorkScheduleGroup> CombineUnassignedAndEmployeeRowsWithFilters(IEnumerable<WorkScheduleRow> combinedRows, List<WorkScheduleGroup> unassignedGroups, List<WorkScheduleRowState> rowStates, UsersWorkScheduleCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t)
        {
            List<WorkScheduleGroup> employeeGroups = null;
            // A null ShowWithEmployees counts as showing employees; only an explicit false skips
            // employee grouping.
            if (options.ShowWithEmployees != false)
            {
                employeeGroups = _calculationSchemeService.GetGroupsForEmployees(combinedRows, usersCaches, options, _unitService, rowStates, t);
            }

            // Only an explicit false hides unassigned groups. The method never returns null.
            if (options.ShowWithoutEmployees == false)
                return employeeGroups ?? new List<WorkScheduleGroup>();

            if (unassignedGroups.Count > 0)
            {
                if (employeeGroups is null)
                    employeeGroups = unassignedGroups;
                else
                    employeeGroups.InsertRange(0, unassignedGroups);
            }

            return employeeGroups ?? new List<WorkScheduleGroup>();
        }


        private static void AttachRowPropertiesForGroups(List<WorkScheduleGroup> groups, List<WorkScheduleRowState> rowStates)
        {
            foreach (var group in groups)
            {
                // Each row receives the properties of every state with its id, as a list; an
                // unmatched row gets an empty list.
                foreach (var row in group.Rows)
                    row.RowProperties = rowStates.Where(t => t.Row.Id == row.Id).Select(t => t.RowProperties).ToList();

                foreach (var shift in group.Shifts)
                    shift.RowProperties = rowStates.Where(t => t.Row.Id == shift.ShiftId).Select(t => t.RowProperties).FirstOrDefault();
            }
        }

        protected static List<WorkScheduleGroup> GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(IEnumerable<WorkScheduleRow> combinedRows, UsersWorkScheduleCaches usersCaches,
            WorkScheduleFetchOptions options, ITransactionHelper t)
        {
            List<WorkScheduleGroup> employeeTypesGroups = null;

            // Both conditions are required: a salary type filter must be set and ShowAMLForSummary
            // must be exactly true. Otherwise the result is null, not an empty list.
            if (options.FilterWithSalaryTypesForEmployees != null && options.ShowAMLForSummary == true)
                employeeTypesGroups = EmployeeGroupsProvider.RowsGroupedByEmployeeType(options, combinedRows);

            return employeeTypesGroups;
        }

        private List<WorkScheduleGroup> GetGroupsForUnassigned(IEnumerable<WorkScheduleRow> rows, UsersWorkScheduleCaches usersCaches, WorkScheduleFetchOptions options)
        {
            return _unitService.GetGroupsForUnassigned(rows, usersCaches, options);
        }


        protected DateTimeInterval? GetNormalWorkHoursForScheme(DateTime date, SchemeWithDetailedWorkHours scheme)
        {
            // A null scheme and a scheme with no normal hours for that date both give null.
            var normalWorkingHours = scheme?.GetNormalWorkingHours(date);
            if (normalWorkingHours == null)
                return null;
            return new DateTimeInterval(normalWorkingHours.Start, normalWorkingHours.End);
        }

        public Dictionary<int, SchemeWithDetailedWorkHours> ListSchemesForWorkSchedule()
        {
            // The read-only transaction is closed only when listing succeeds; an exception skips
            // TransactionalDone.
            TransactionHelper t = TransactionHelper.GetReadOnlyTransactionHelper("WorkScheduleService");

            Dictionary<int, SchemeWithDetailedWorkHours> list = ListSchemesForWorkSchedule(t);
            t.TransactionalDone();
            return list;
        }

        internal Dictionary<int, SchemeWithDetailedWorkHours> ListSchemesForWorkSchedule(ITransactionHelper transaction)
        {
            // Scheme pelrimex must be unique, because Dictionary.Add throws on a duplicate key.
            List<BeregningsskjemaCargo> allSchemes = _calculationSchemeService.ListSchemes(transaction.GetConnection(), transaction.GetTransaction());
            Dictionary<int, SchemeWithWorkingHoursCargo> schemeTimesMap = _calculationSchemeService.ListSchemesAsMap(transaction);

            Dictionary<int, SchemeWithDetailedWorkHours> list = new Dictionary<int, SchemeWithDetailedWorkHours>();

            foreach (var scheme in allSchemes)
            {
                var schemeWithHours = GetSchemeWithHours(scheme, schemeTimesMap);
                list.Add(scheme.Id, schemeWithHours);
            }

            return list;
        }

        private SchemeWithDetailedWorkHours GetSchemeWithHours(BeregningsskjemaCargo scheme, Dictionary<int, SchemeWithWorkingHoursCargo> schemeTimesMap)
        {
            var schemeWithDetailedWorkHoursCargo = new SchemeWithDetailedWorkHours
            {
                SchemeId = scheme.Id,
                SchemeName = scheme.Name,
                SchemeDescription = scheme.Navn,
                AnsattForhold = scheme.AnsattForhold,
                EnhetId = scheme.EnhetId,
                MellomromMellomPasser = scheme.MellomromMellomPasser,
                MellomromMellomVakter = scheme.MellomromMellomVakter,
                MinimumRestMellomVakter = scheme.MinimumRestMellomVakter,
                PassGodstidsregel1Brutto = scheme.PassGodstidsregel1Brutto,
                SumFra0Til5timer = scheme.SumFra0Til5timer,
                SumFra6Til9timer = scheme.SumFra6Til9timer,
                SumFra10Til13timer = scheme.SumFra10Til13timer,
                SumFra14Til17timer = scheme.SumFra14Til17timer,
                SumPaBestemtTidFra6Til9timer = scheme.SumPåBestemtTidFra6Til9timer,
                SumPaBestemtTidFra10Til13timer = scheme.SumPåBestemtTidFra10Til13timer,
                TimerINormaltid8Til17 = scheme.TimerINormaltid8Til17,
                VarighetPasstid1 = scheme.VarighetPasstid1,
                VarighetPasstid2 = scheme.VarighetPasstid2,
                VarighetPasstid3 = scheme.VarighetPasstid3,
                VarighetPasstid4 = scheme.VarighetPasstid4,
                VarighetPasstid5 = scheme.VarighetPasstid5,
                VarighetPasstid6 = scheme.VarighetPasstid6,
                VarighetPasstid7 = scheme.VarighetPasstid7,
                NormalWorkHours = new Dictionary<DayOfWeek, List<DateTimeInterval>>(),
                GjelderMåned = scheme.GjelderManed
            };

            // A scheme with no entry in the times map, or with null WorkingHours, keeps an empty
            // NormalWorkHours dictionary instead of null.
            schemeTimesMap.TryGetValue(scheme.Id, out var schemeWithHoursDetails);
            if (schemeWithHoursDetails?.WorkingHours != null)
            {
                foreach (var workingHour in schemeWithHoursDetails.WorkingHours)
                {
                    var time = workingHour.Value;
                    var list = new List<DateTimeInterval>();
                    foreach (var dateTimeRange in time)
                    {
                        list.Add(new DateTimeInterval(dateTimeRange.Start, dateTimeRange.End));
                    }
                    // Each weekday key gets a fresh copy of its intervals, so the result does not
                    // share lists with the cached map.
                    schemeWithDetailedWorkHoursCargo.NormalWorkHours.Add(workingHour.Key, list);
                }
            }

            return schemeWithDetailedWorkHoursCargo;
        }
    }
}
