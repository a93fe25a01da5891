/*
 * A snapshot of one skill's link to its skill set, copied from both cargos at construction for the
 * audit log.
 */
using Calmeria.Cargo.AuditLog;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.SkillSets
{
    public sealed class SkillAssignmentAuditLogCargo : IAuditable, IEquatable<SkillAssignmentAuditLogCargo>
    {
        public SkillAssignmentAuditLogCargo(SkillSetCargo skillSet, SkillCargo skill)
        {
            SkillSetId = skillSet.Id;
            SkillSetName = skillSet.Name;

            SkillId = skill.Id;
            SkillName = skill.Name;
        }

        public int SkillSetId { get; set; }

        public string SkillSetName { get; set; }

        public int SkillId { get; set; }

        public string SkillName { get; set; }

        /// <summary>
        /// Only SkillId is compared, so the same skill under another name or set counts as equal. A
        /// null other gives false.
        /// </summary>
        public bool Equals(SkillAssignmentAuditLogCargo other) => SkillId == other?.SkillId;

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        public string[] ListPropertiesExcludedFromAudit() => Array.Empty<string>();
    }
}
