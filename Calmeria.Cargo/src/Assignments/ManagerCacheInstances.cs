/*
 * Bundles per-user lookup maps, some stored as passed in and some derived from the employee map in
 * the constructor. The position map flattens every employee's AllPositions. The
 * department-position map groups those same position objects by DepartmentId, so both maps share
 * the same instances.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Cargo.Assignments
{
    /// <summary>
    /// All instances here will be shared references
    /// </summary>
    public class ManagerCacheInstances
    {
        public string UserId { get; set; }

        public Dictionary<int, string> DepartmentMap { get; set; }

        public Dictionary<int, EmployeeCargo> EmployeeMap { get; set; }

        public Dictionary<long, EmployeePositionCargo> PositionMap { get; private set; }

        public Dictionary<long, EmployeeAssignmentCargoMini> UserAssignmentsExplicit { get; set; }

        public Dictionary<int, List<EmployeePositionCargo>> DepartmentPositionMap { get; private set; }

        public Dictionary<string, ActiveUsersAssignmentCache> AssignmentsCaches { get; private set; }

        public ManagerCacheInstances(string userId, Dictionary<int, string> departmentMap, Dictionary<int, EmployeeCargo> employeeMap, Dictionary<long, EmployeeAssignmentCargoMini> userAssignmentsExplicit)
        {
            UserId = userId;
            DepartmentMap = departmentMap;
            EmployeeMap = employeeMap;
            UserAssignmentsExplicit = userAssignmentsExplicit;
            AssignmentsCaches = new Dictionary<string, ActiveUsersAssignmentCache>();
            // ToDictionary throws if two positions share a PositionId, so position IDs must be
            // unique across the whole employee map.
            PositionMap = EmployeeMap.Values.SelectMany(x => x.AllPositions).ToDictionary(x => x.PositionId, x => x);
            // Only departments with at least one position get a key here, even if DepartmentMap
            // names other departments.
            DepartmentPositionMap = PositionMap.Values.GroupBy(x => x.DepartmentId).ToDictionary(x => x.Key, x => x.ToList());
        }
    }
}
