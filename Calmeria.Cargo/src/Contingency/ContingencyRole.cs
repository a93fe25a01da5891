/*
 * ContingencyRole links one employee to a firm role with a priority. The save model carries a
 * role's whole employee list with priorities, exposes the ids sorted by priority, and supplies its
 * properties as audit data.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo.Contingency
{
    public class ContingencyRole
    {
        public int FirmId { get; set; }
        public RoleInFirm RoleInFirm { get; set; }
        public int EmployeeId { get; set; }
        public int Priority { get; set; }
    }

    public class ContingencyRoleSaveModel : IAuditable
    {
        public int FirmId { get; set; }
        public RoleInFirm Role { get; set; }
        public List<EmployeeIdWithPriority> EmployeeIdsWithPriority { get; set; }

        /// <summary>
        /// Evaluated on each enumeration; OrderBy is stable, so equal priorities keep list order,
        /// and a null list throws ArgumentNullException.
        /// </summary>
        public IEnumerable<int> EmployeeIdsInPriorityOrder =>
            EmployeeIdsWithPriority.OrderBy(x => x.Priority).Select(x => x.EmployeeId);

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        string[] IAuditable.ListPropertiesExcludedFromAudit()
        {
            // Excludes no property from the audit data.
            return [];
        }
    }

    public class EmployeeIdWithPriority
    {
        public int EmployeeId { get; set; }
        public int Priority { get; set; }
    }
}
