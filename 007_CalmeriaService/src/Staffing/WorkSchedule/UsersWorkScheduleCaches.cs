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


        // filled and lazy loaded through GetEmployeeSkillAssignmentsMapForPositionPelrimexAndAddMissing method
        public Dictionary<long, EmployeeAssignmentCargoMini> PositionAssignments { get; set; }

        public Dictionary<int, List<int>> SkillAssignments { get; set; } = new Dictionary<int, List<int>>();


        public Dictionary<int, SchemeWithDetailedWorkHours> Schemes = new Dictionary<int, SchemeWithDetailedWorkHours>();


        // filled and lazy loaded through GetPositionDataMapForPositionPelrimexAndAddMissing method
        public Dictionary<long, WorkSchedulePosition> PositionDataMap { get; set; } = new Dictionary<long, WorkSchedulePosition>();


        // filled and lazy loaded through GetMultipleManagerAssignmentsFromMapForManagersAndAddMissing
        // these can be cached as the cache is user dependent and an admin user
        // will have "global access" in it's cache which speeds up filling the map
        //
        // we need it because there can be multiple managers assigned to a position
        public List<KeyValuePair<List<string>, HashSet<long>>> MultipleManagerAssignmentsMap { get; set; } = new List<KeyValuePair<List<string>, HashSet<long>>>();


        /// <summary>
        /// Fetches skills only for employees not already cached, adds them, and returns the whole
        /// map. The returned map may include employees that were not asked for.
        /// </summary>
        public Dictionary<int, List<int>> GetEmployeeSkillAssignmentsMapForPositionPelrimexAndAddMissing(IEnumerable<int> employeePelrimex, ITransactionHelper t)
        {
            // If employeePelrimex contains a missing id twice, it is requested twice, and Add throws if
            // the service returns it twice.
            var missingEmployeePelrimex = employeePelrimex.Where(x => !SkillAssignments.ContainsKey(x)).ToList();

            if (missingEmployeePelrimex.Count > 0)
            {
                _skillSetService
                    .ListAssignedSkillsForEmployeesOrEveryone(t, missingEmployeePelrimex.ToList())
                    .ToList()
                    .ForEach(x =>
                    {
                        // Add throws on a duplicate key, so the service must return each employee
                        // at most once.
                        SkillAssignments.Add(x.Key, x.Value);
                    });
            }
        
            return SkillAssignments;
        }

        /// <summary>
        /// Same pattern as the skills map: only missing position pelrimex are loaded, using UserId, and
        /// the full map is returned.
        /// </summary>
        public Dictionary<long, WorkSchedulePosition> GetPositionDataMapForPositionPelrimexAndAddMissing(IEnumerable<long> positionPelrimex, ITransactionHelper t)
        {
            var missingPositionPelrimex = positionPelrimex.Where(x => !PositionDataMap.ContainsKey(x)).ToList();

            if (missingPositionPelrimex.Count == 0) return PositionDataMap;

            _workScheduleDetailSqlDb
                .ListPositionDataMap(missingPositionPelrimex, UserId, t)
                .ToList()
                .ForEach(x =>
                {
                    // Add throws if the database returns a position that is already present.
                    PositionDataMap.Add(x.Key, x.Value);
                });

            return PositionDataMap;
        }

        public HashSet<long> GetMultipleManagerAssignmentsFromMapForManagersAndAddMissing(List<string> managerPelrimex, ITransactionHelper t)
        {
            // A manager set matches an entry regardless of order, so the list ["a","b"] reuses the
            // entry stored under ["b","a"].
            var find = MultipleManagerAssignmentsMap.Find(x => x.Key.ContainsSameElementsInAnyOrder(managerPelrimex));

            // When nothing matches, Find returns a default pair with a null Value, which is why
            // the check is on Value and not on the pair.
            if(find.Value != null)
            {
                return find.Value;
            }

            var multipleManagerPositionAssignments = _assignmentsService.ListAssignedPositionPelrimexForMultipleManagers(managerPelrimex, t).ToHashSet();

            // The caller's list itself is stored as the key, so changing that list later changes
            // which entry it matches.
            MultipleManagerAssignmentsMap.Add(new KeyValuePair<List<string>, HashSet<long>>(managerPelrimex, multipleManagerPositionAssignments));

            return multipleManagerPositionAssignments;
        }
    }

    public sealed class WorkScheduleEarlyPositionPelrimexGateDiagnostics
    {
        public bool EarlyGateApplied { get; set; }
        public WorkScheduleEarlyPositionPelrimexGateDisabledReason DisabledReason { get; set; }
        public int PositionPelrimexFilterCount { get; set; }
        public int AssignedPositionsConsidered { get; set; }
        public int SyntheticRowsCreated { get; set; }
        public List<long> SyntheticPositionPelrimex { get; set; }
    }
}
