/*
 * Holds a user id and two string-keyed assignment lookups: one of full cargo lists and one of mini
 * cargo keyed by long id.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Service.Assignments
{
    public class UserAssignmentsCache
    {
        public string UserId { get; set; }

        public Dictionary<string, EmployeeAssignmentCargoDictionaryList> AssignmentCargoResults { get; set; }

        public Dictionary<string, Dictionary<long, EmployeeAssignmentCargoMini>> AssignmentCargoMiniResults { get; set; }
    }
}
