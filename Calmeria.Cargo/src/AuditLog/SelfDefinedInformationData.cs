/*
 * Auditable information with a name and description tied to an employee. Its audit data comes from
 * the GetProperties extension, and it lists EmployeeId as excluded from auditing.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.AuditLog
{
    public sealed class SelfDefinedInformationData : IAuditable, IEquatable<SelfDefinedInformationData>
    {
        public int EmployeeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Equals(SelfDefinedInformationData other)
        {
            // Equality ignores Description, so two entries for the same employee and name are
            // equal even when their descriptions differ.
            return EmployeeId == other.EmployeeId && Name == other.Name;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            return new[] { "EmployeeId" };
        }
    }
}
