/*
 * A single skill within a skill set, compared by Id alone and audited without its SkillSetId.
 */
using Calmeria.Cargo.AuditLog;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.SkillSets
{
    [Serializable]
    public sealed class SkillCargo : SkillBase, IAuditable, IEquatable<SkillCargo>
    {
        public int SkillSetId { get; set; }

        /// <summary>
        /// Two unsaved skills both have Id -1, so they compare equal.
        /// </summary>
        public bool Equals(SkillCargo other) => Id == other?.Id;

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        public string[] ListPropertiesExcludedFromAudit() => new[] { nameof(SkillSetId), };
    }
}
