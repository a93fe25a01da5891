/*
 * Holds one child of an employee as a persistable, auditable record, with flags that track whether
 * it is new, changed or deleted. Two records count as the same child when their employee id and
 * child name match, and the audit data leaves out the deletion flag and the employee id.
 */
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Ansatt
{
    [System.Serializable]
    public sealed class EmployeeChildrenCargo : IPersistable, IAuditable, System.IEquatable<EmployeeChildrenCargo>
    {
        /// <summary>
        /// Builds a record from known values: IsChanged is cleared and IsNew keeps its default of
        /// false.
        /// </summary>
        public EmployeeChildrenCargo(int employeeId, string childName, int childBirthYear, bool childChronicIllness)
        {
            EmployeeId = employeeId;
            ChildName = childName;
            ChildBirthYear = childBirthYear;
            ChildChronicIllness = childChronicIllness;
            IsChanged = false;
        }

        /// <summary>
        /// The parameterless form marks the record both new and changed.
        /// </summary>
        public EmployeeChildrenCargo()
        {
            IsNew = true;
            IsChanged = true;
        }

        public bool IsChanged { get; set; }
        public bool IsNew { get; set; }
        public bool IsDeleted { get; set; }

        public int EmployeeId { get; set; }
        public string ChildName { get; set; }
        public int ChildBirthYear { get; set; }
        public bool ChildChronicIllness { get; set; }

        /// <summary>
        /// Only EmployeeId and ChildName decide equality, so two records that differ only in birth
        /// year or illness flag are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var input = (EmployeeChildrenCargo)obj;
            return EmployeeId == input.EmployeeId
                && ChildName == input.ChildName;
        }

        /// <summary>
        /// If other is null, other?.EmployeeId is null and the int comparison is false, so
        /// ChildName on other is never read.
        /// </summary>
        public bool Equals(EmployeeChildrenCargo other) => EmployeeId == other?.EmployeeId && ChildName == other.ChildName;

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal records give equal hashes.
        /// </summary>
        public override int GetHashCode() => (EmployeeId, ChildName).GetHashCode();

        public System.Collections.Generic.Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            return new [] { "IsDeleted", "EmployeeId" };
        }
    }
}
