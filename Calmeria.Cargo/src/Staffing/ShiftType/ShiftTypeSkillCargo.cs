/*
 * One skill required by a shift type, with the ids and names used both for matching and for the
 * audit log.
 */
using Calmeria.Cargo.AuditLog;
using System.Collections.Generic;
using System;

namespace Calmeria.Cargo.Staffing.ShiftType
{
    public class ShiftTypeSkillCargo : IAuditable, IEquatable<ShiftTypeSkillCargo>
    {
        // used for audit log
        public int SkillSetId { get; set; }

        public string SkillSetName { get; set; }

        public int SkillId { get; set; }

        public string SkillName { get; set; }

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        public string[] ListPropertiesExcludedFromAudit() => Array.Empty<string>();

        /// <summary>
        /// Equal only when both ids and both names match. A null other fails the first comparison,
        /// so the name checks are never reached.
        /// </summary>
        public bool Equals(ShiftTypeSkillCargo other) => SkillId == other?.SkillId && SkillSetId == other?.SkillSetId && SkillName == other.SkillName && SkillSetName == other.SkillSetName;
    }
}
