/*
 * Holds lookup maps for one user's work schedule views and fills three of them lazily. Each
 * AndAddMissing method finds which requested keys are not cached yet, loads only those, adds them,
 * and returns the whole map rather than just the requested entries. The maps are plain collections
 * changed in place. UsersTemplateCaches.FromBase copies their references, so a derived cache and
 * its base share the same entries.
 */
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public class UsersWorkScheduleCaches
    {
        private readonly SkillSetService _skillSetService = new SkillSetService();
        private readonly WorkScheduleDetailSqlDb _workScheduleDetailSqlDb = new WorkScheduleDetailSqlDb();
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        private readonly EmployeeService _employeeService = new EmployeeService();

        public string UserId { get; set; }

        public Dictionary<int, ShiftTypeCargo> ShiftTypeMap { get; set; }
        public Dictionary<int, DepartmentNameNrCargo> DepartmentMap { get; set; }


        // filled and lazy loaded through GetEmployeeSkillAssignmentsMapForPositionIdsAndAddMissing method
        public Dictionary<long, EmployeeAssignmentCargoMini> PositionAssignments { get; set; }

        public Dictionary<int, List<int>> SkillAssignments { get; set; } = new Dictionary<int, List<int>>();


        /// <summary>
        /// Unlike its neighbours this is a public field, initialised empty, and no method here
        /// fills it.
        /// </summary>
        public Dictionary<int, SchemeWithDetailedWorkHours> Schemes = new Dictionary<int, SchemeWithDetailedWorkHours>();


        // filled and lazy loaded through GetPositionDataMapForPositionIdsAndAddMissing method
        public Dictionary<long, WorkSchedulePosition> PositionDataMap { get; set; } = new Dictionary<long, WorkSchedulePosition>();


        // filled and lazy loaded through GetMultipleManagerAssignmentsFromMapForManagersAndAddMissing
        // these can be cached as the cache is user dependent and an admin user
        // will have "global access" in it's cache which speeds up filling the map
        //
        // we need it because there can be multiple managers assigned to a position
        public List<KeyValuePair<List<string>, HashSet<long>>> MultipleManagerAssignmentsMap { get; set; } = new List<KeyValuePair<List<string>, HashSet<long>>>();


        /// <summary>
        /// Example: with employees 1 and 2 cached and ids {2, 3} requested, only 3 is queried, and
        /// the returned map holds 1, 2 and 3. An id repeated in the input is sent twice, and
        /// Dictionary.Add throws if the service returns a key already present.
        /// </summary>
        public Dictionary<int, List<int>> GetEmployeeSkillAssignmentsMapForPositionIdsAndAddMissing(IEnumerable<int> employeeIds, ITransactionHelper t)
        {
            var missingEmployeeIds = employeeIds.Where(x => !SkillAssignments.ContainsKey(x)).ToList();

            if (missingEmployeeIds.Count > 0)
            {
                _skillSetService
                    .ListAssignedSkillsForEmployeesOrEveryone(t, missingEmployeeIds.ToList())
                    .ToList()
                    .ForEach(x =>
                    {
                        SkillAssignments.Add(x.Key, x.Value);
                    });
            }
        
            return SkillAssignments;
        }

        /// <summary>
        /// Returns early without a query when every requested id is already cached; otherwise
        /// passes UserId along with only the missing ids.
        /// </summary>
        public Dictionary<long, WorkSchedulePosition> GetPositionDataMapForPositionIdsAndAddMissing(IEnumerable<long> positionIds, ITransactionHelper t)
        {
            var missingPositionIds = positionIds.Where(x => !PositionDataMap.ContainsKey(x)).ToList();

            if (missingPositionIds.Count == 0) return PositionDataMap;

            _workScheduleDetailSqlDb
                .ListPositionDataMap(missingPositionIds, UserId, t)
                .ToList()
                .ForEach(x =>
                {
                    PositionDataMap.Add(x.Key, x.Value);
                });

            return PositionDataMap;
        }

        /// <summary>
        /// Entries are searched one by one. When none matches, Find returns a default pair whose
        /// Value is null, which triggers the load. The caller's managerIds list itself becomes the
        /// stored key, so changing that list afterwards changes what later lookups match.
        /// </summary>
        public HashSet<long> GetMultipleManagerAssignmentsFromMapForManagersAndAddMissing(List<string> managerIds, ITransactionHelper t)
        {
            var find = MultipleManagerAssignmentsMap.Find(x => x.Key.ContainsSameElementsInAnyOrder(managerIds));

            if(find.Value != null)
            {
                return find.Value;
            }

            var multipleManagerPositionAssignments = _assignmentsService.ListAssignedPositionIdsForMultipleManagers(managerIds, t).ToHashSet();

            MultipleManagerAssignmentsMap.Add(new KeyValuePair<List<string>, HashSet<long>>(managerIds, multipleManagerPositionAssignments));

            return multipleManagerPositionAssignments;
        }
    }

    /// <summary>
    /// Plain data holder with no logic of its own; SyntheticPositionIds is null until assigned.
    /// </summary>
    public sealed class WorkScheduleEarlyPositionIdsGateDiagnostics
    {
        public bool EarlyGateApplied { get; set; }
        public WorkScheduleEarlyPositionIdsGateDisabledReason DisabledReason { get; set; }
        public int PositionIdsFilterCount { get; set; }
        public int AssignedPositionsConsidered { get; set; }
        public int SyntheticRowsCreated { get; set; }
        public List<long> SyntheticPositionIds { get; set; }
    }
}
