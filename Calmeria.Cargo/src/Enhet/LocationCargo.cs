/*
 * Describes a location by id, display id and name and reports its properties for the audit log,
 * leaving out the id and IsNew; an id of -1 marks an unsaved location.
 */
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo.Enhet
{
    public class LocationCargo : IAuditable
    {
        public int LocationId { get; set; } = -1;
        public string DisplayId { get; set; }
        public string Name { get; set; }

        public bool IsNew => LocationId == -1;

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            return new string[] { nameof(LocationId), nameof(IsNew) };
        }
    }
}
