/*
 * Flattens a shift type and its location into plain strings for the audit log. GetAuditData passes
 * every property to the GetProperties extension, and none is excluded.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Enhet;

namespace Calmeria.Cargo.Staffing.ShiftType
{
    public class ShiftTypeAuditLogCargo : IAuditable
    {
        public ShiftTypeAuditLogCargo(ShiftTypeCargo shiftTypeCargo, LocationCargo location, bool isDepartmentAlpha, string schemeName)
        {
            // A null shift type throws here, and a null location throws when LocationName is set.
            Name = shiftTypeCargo.Name;
            ColorCode = shiftTypeCargo.ColorCode;
            SchemeName = schemeName;
            // A shift type without a job or department leaves that name null instead of throwing.
            JobName = shiftTypeCargo.Job?.JobName;
            DepartmentName = shiftTypeCargo.Department?.DepartmentName;
            // When isDepartmentAlpha is false, the numeric id is turned into text, so 42 becomes
            // "42". When it is true, the alphanumeric id is copied as is. A missing Department
            // gives null either way.
            DepartmentId = !isDepartmentAlpha ? shiftTypeCargo.Department?.DepartmentId.ToString() : shiftTypeCargo.Department?.DepartmentIdAlphanumeric;
            LocationName = location.Name;
        }

        public string Name { get; set; }

        public string ColorCode { get; set; }

        public string LocationName { get; set; }

        public string DepartmentName { get; set; }

        public string SchemeName { get; set; }

        public string JobName { get; set; }

        //This information is ONLY used by Audit logs
        public string DepartmentId { get; set; }

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        public string[] ListPropertiesExcludedFromAudit() => Array.Empty<string>();
    }
}
