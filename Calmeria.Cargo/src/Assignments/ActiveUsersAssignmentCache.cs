/*
 * Maps long keys to EmployeeAssignmentCargoMini entries, and ManagerCacheInstances keeps one such
 * cache per string key.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Sikkerhet;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Assignments
{
    public class ActiveUsersAssignmentCache
    {
        public Dictionary<long, EmployeeAssignmentCargoMini> AssignmentsOfAuthorizedUser { get; set; }
    }
}
