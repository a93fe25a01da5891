/*
 * Describes a shift type with its optional scheme, department and job, the skills it needs, and
 * the department ids it is published to. Id starts at -1, which IsNew reads as an unsaved shift
 * type. The two Map methods add one item per call and skip nulls and repeats. Callers can
 * therefore feed them repeatedly and keep each department or skill once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Staffing.ShiftType
{
    public class ShiftTypeCargo
    {
        /// <summary>
        /// -1 marks an unsaved shift type; IsNew turns false as soon as a stored Id is assigned.
        /// </summary>
        public int Id { get; set; } = -1;

        public string Name { get; set; }

        public string ColorCode { get; set; }

        public int LocationId { get; set; }

        public int? SchemeId { get; set; }

        public ShiftTypeSchemeCargo Scheme { get; set; }

        public ShiftTypeDepartmentCargo Department { get; set; }

        public ShiftTypeJobCargo Job { get; set; }

        public bool IsNew => Id == -1;

        public List<ShiftTypeSkillCargo> Skills { get; set; } = new List<ShiftTypeSkillCargo>();

        public List<int> DepartmentsToPublishTo { get; set; } = new List<int>();

        public void MapDepartmentsToPublishTo(int? departmentsToPublishTo)
        {
            // Nulls and repeats are ignored: calls with 5, 5 and null leave the list as [5]. A
            // null DepartmentsToPublishTo list throws.
            if (departmentsToPublishTo != null && !DepartmentsToPublishTo.Contains((int) departmentsToPublishTo))
            {
                DepartmentsToPublishTo.Add((int)departmentsToPublishTo);
            }
        }

        public void MapSkills(ShiftTypeSkillCargo skill)
        {
            // Two skills count as the same when both SkillSetId and SkillId match. Names are not
            // compared here, unlike in ShiftTypeSkillCargo.Equals.
            if (skill != null && !Skills.Exists(c => skill.SkillSetId == c.SkillSetId && skill.SkillId == c.SkillId))
            {
                Skills.Add(skill);
            }
        }
    }

    public class ShiftTypeSchemeCargo
    {
        public int SchemeId { get; set; }

        public string SchemeName { get; set; }

        public double WorkHours { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public CalculationFormDaysEnum? StartDay { get; set; }

        public CalculationFormDaysEnum? EndDay { get; set; }
    }

    // This is used so the name can be modified, it is updated each time the shift is fetched
    public class ShiftTypeDepartmentCargo
    {
        public int DepartmentId { get; set; }

        public string DepartmentIdAlphanumeric { get; set; }

        public string DepartmentName { get; set; }
    }

    // This is used so the name can be modified, it is updated each time the shift is fetched
    public class ShiftTypeJobCargo
    {
        public long JobId { get; set; }

        public string JobName { get; set; }
    }
}
