/*
 * A named skill set that owns its skills. ValidateCargo checks the set's own name, that the skill
 * list is not empty, each skill's name, and that skill names are unique.
 * UpdateSkillsFromSkillSetId copies the set's Id onto every skill.
 */
using Calmeria.Cargo.AuditLog;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.Staffing.SkillSets
{
    public class SkillSetCargo : SkillBase, IAuditable
    {
        public List<SkillCargo> Skills { get; set; }

        /// <summary>
        /// Copies the current Id, so calling it before the set has a stored Id writes -1. A null
        /// Skills list throws.
        /// </summary>
        public void UpdateSkillsFromSkillSetId() => Skills.ForEach(x => x.SkillSetId = Id);

        public void ValidateCargo()
        {
            ValidateName(Name);

            if (Skills.IsNullOrEmpty()) throw new ValidationException("Skill sets require skills!");

            // Runs before the uniqueness check, so Trim there never meets a null name.
            Skills.ForEach(x => ValidateName(x.Name));

            // Names are trimmed and lower-cased before grouping, so "Lift " and "lift" collide. A
            // single skill skips the grouping.
            if (Skills.Count > 1 && Skills.GroupBy(x => x.Name.Trim().ToLowerInvariant()).Count() != Skills.Count) throw new ValidationException("skill names must be unique!");
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        public string[] ListPropertiesExcludedFromAudit() => Array.Empty<string>();
    }
}
