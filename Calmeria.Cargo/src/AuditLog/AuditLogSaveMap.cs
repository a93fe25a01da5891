/*
 * Lookup tables of employee names and IDs, keyed by employee ID, by position ID and by a string
 * user key. AuditLogEmployeeInfo is the shared value type for both the employee and position
 * lookups, and its Name puts the last name first.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.AuditLog
{
    public class AuditLogEmployeeInfo
    {
        public AuditLogEmployeeInfo(string firstName, string lastName, int employeeId, long externalEmployeeId)
        {
            FirstName = firstName;
            LastName = lastName;
            EmployeeId = employeeId;
            ExternalEmployeeId = externalEmployeeId;
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int EmployeeId { get; set; }

        public long ExternalEmployeeId { get; set; }

        public string Name
        {
            get
            {
                return LastName + " " + FirstName;
            }
        }
    }

    public class AuditLogSaveMap
    {
        public Dictionary<int, AuditLogEmployeeInfo> EmployeeMap { get; set; }
        public Dictionary<long, AuditLogEmployeeInfo> PositionMap { get; set; }
        public Dictionary<string, string> UserMap { get; set; }
    }
}
