/*
 * Reads and changes skill sets, their skills and employee skill assignments, each call running in
 * the supplied transaction. Optional id lists become IN clauses through SQLHelper.ExpandInClause;
 * a null or empty list applies no filter. Deleting skills removes their use on published shifts,
 * then on shift types, then the skill rows. Two count queries report whether employees or
 * published shifts still use skills of a set.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Staffing.SkillSets;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess.Staffing
{
    [Log]
    public class SkillSetSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Maps employee id to the list of their skill ids; employees with no assignments are
        /// absent. The join with skill drops assignments whose skill row is missing. For example,
        /// rows (5,1), (5,3) and (9,2) give {5: [1,3], 9: [2]}. Because of the ORDER BY, each list
        /// stays in ascending order through GroupBy.
        /// </summary>
        public Dictionary<int, List<int>> ListAssignedSkillsForEmployees(List<int> employeeIdFilter, ITransactionHelper t)
        {
            var employeeIdWhereClause = "";
            if (employeeIdFilter?.Count > 0)
            {
                var employeeIdFilterClause = SQLHelper.ExpandInClause("sea.employee_id IN ({0})", employeeIdFilter);
                employeeIdWhereClause = $" WHERE ({employeeIdFilterClause})";
            }
            var sql = @"
            SELECT sea.employee_id, sea.skill_id FROM skill_employee_assignment sea 
            JOIN skill s ON sea.skill_id = s.id " + employeeIdWhereClause + @"
            ORDER BY sea.employee_id, sea.skill_id";
            return DapperHelper.Query<(int employeeId, int skillId)>(sql, t).ToList().GroupBy(x => x.employeeId)
                .ToDictionary(x => x.Key, x => x.Select(y => y.skillId).ToList());
        }

        /// <summary>
        /// Only adds rows; existing assignments are removed separately by
        /// DeleteSkillAssignmentsForEmployee. Each value list must follow the column order,
        /// skill_id then employee_id.
        /// </summary>
        public void SaveSkillAssignmentsForEmployee(int employeeId, List<int> skillIds,
            ITransactionHelper transaction)
        {
            BatchInsert("INSERT INTO skill_employee_assignment (skill_id, employee_id)", skillIds,
                skillId => new List<object>
                {
                    skillId,
                    employeeId
                }, 8, transaction);
        }

        /// <summary>
        /// With a null or empty filter, all skill sets are returned, ordered by id.
        /// </summary>
        public List<SkillSetCargo> ListSkillSetsWithoutSkills(List<int> idFilter, ITransactionHelper t)
        {
            var skillSetFilterWherePart = "";
            if (idFilter?.Count > 0)
            {
                var idFilterClause = SQLHelper.ExpandInClause("id IN ({0})", idFilter);
                skillSetFilterWherePart = $" WHERE ({idFilterClause})";
            }
            return DapperHelper.Query<SkillSetCargo>(
                $@"SELECT id, name FROM skill_set {skillSetFilterWherePart} ORDER BY id",
                t).AsList();
        }


        /// <summary>
        /// The parameter object is passed only when skillSetId has a value, so the placeholder and
        /// its parameter always appear together.
        /// </summary>
        public List<SkillCargo> ListSkills(int? skillSetId,
            ITransactionHelper t)
        {
            var whereClause = "";
            if (skillSetId != null)
            {
                whereClause = $" WHERE skill_set_id = {DataHelper.GetParameterName("skillSetId")}";
            }
            return DapperHelper.Query<SkillCargo>(
                $@"SELECT id, skill_set_id, name FROM skill {whereClause} ORDER BY skill_set_id, id",
                skillSetId.HasValue ? new {skillSetId} : null,
                t).AsList();
        }

        public void UpdateSkillSet(SkillSetCargo cargo,
            ITransactionHelper t)
        {
            DapperHelper.Execute(
                $"UPDATE skill_set SET name = {DataHelper.GetParameterName(nameof(cargo.Name))} WHERE id = {DataHelper.GetParameterName(nameof(cargo.Id))}",
                new
                {
                    cargo.Name,
                    cargo.Id
                }, t);
        }

        public int AddSkillSet(SkillSetCargo cargo, ITransactionHelper t)
        {
            return DapperHelper.QuerySingle<int>(
                $"INSERT INTO skill_set (name) OUTPUT INSERTED.id VALUES({DataHelper.GetParameterName(nameof(cargo.Name))})",
                new {cargo.Name}, t);
        }

        public int AddSkill(SkillCargo skill, ITransactionHelper t)
        {
            return DapperHelper.QuerySingle<int>(
                $"INSERT INTO skill (skill_set_id, name) OUTPUT INSERTED.id VALUES({DataHelper.GetParameterName(nameof(skill.SkillSetId))}, {DataHelper.GetParameterName(nameof(skill.Name))})",
                new {skill.SkillSetId, skill.Name}, t);
        }

        public void UpdateSkill(SkillCargo skill, ITransactionHelper t)
        {
            DapperHelper.Execute(
                $"UPDATE skill SET name = {DataHelper.GetParameterName(nameof(skill.Name))} WHERE id = {DataHelper.GetParameterName(nameof(skill.Id))}",
                new {skill.Name, skill.Id}, t);
        }

        public void DeleteSkillAssignmentsForEmployee(int employeeId, ITransactionHelper t)
        {
            DapperHelper.Execute(
                @"DELETE FROM skill_employee_assignment WHERE employee_id = " +
                DataHelper.GetParameterName(nameof(employeeId)), new {employeeId}, t);
        }

        public void DeleteSkillSet(int skillSetId, ITransactionHelper t)
        {
            DapperHelper.Execute(
                @"DELETE FROM skill_set WHERE id = " + DataHelper.GetParameterName(nameof(skillSetId)),
                new {skillSetId}, t);
        }

        /// <summary>
        /// With a null or empty skillIds list, published-shift rows for every skill in the set are
        /// deleted. The join to skill provides the skill_set_id to filter on.
        /// </summary>
        public void DeleteSkillUsagesFromPublishedShifts(int skillSetId, List<int> skillIds, ITransactionHelper t)
        {
            var sql = @"DELETE shift_skill FROM work_schedule_overview_published_shift_skill shift_skill
                JOIN skill ON shift_skill.skill_id = skill.id
                WHERE skill.skill_set_id = " + DataHelper.GetParameterName(nameof(skillSetId));
            if (skillIds?.Count > 0)
            {
                var idClause = SQLHelper.ExpandInClause("skill.id IN ({0})", skillIds);
                sql += @" AND (" + idClause + @")";
            }
            
            DapperHelper.Execute(sql, new { skillSetId }, t);
        }
        /// <summary>
        /// Same filtering as above, applied directly to shift_type_skill, which carries
        /// skill_set_id itself.
        /// </summary>
        public void DeleteSkillUsagesFromShiftTypes(int skillSetId, List<int> skillIds, ITransactionHelper t)
        {
            var sql = @"DELETE FROM shift_type_skill WHERE skill_set_id = " + DataHelper.GetParameterName(nameof(skillSetId));
            if (skillIds?.Count > 0)
            {
                var idClause = SQLHelper.ExpandInClause("skill_id IN ({0})", skillIds);
                sql += " AND (" + idClause + @")";
            }

            DapperHelper.Execute(sql, new { skillSetId }, t);
        }
        /// <summary>
        /// Usages are removed before the skill rows they point to. With no skillIds, every skill in
        /// the set is deleted. Employee assignments and the skill_set row itself are left in place.
        /// </summary>
        public void DeleteSkillsForSkillSetId(int skillSetId, List<int> skillIds, ITransactionHelper t)
        {
            DeleteSkillUsagesFromPublishedShifts(skillSetId, skillIds, t);
            DeleteSkillUsagesFromShiftTypes(skillSetId, skillIds, t);
            
            var sql = @"DELETE FROM skill WHERE skill_set_id = " + DataHelper.GetParameterName(nameof(skillSetId));
            if (skillIds?.Count > 0)
            {
                var idClause = SQLHelper.ExpandInClause("id IN ({0})", skillIds);
                sql += " AND (" + idClause + @")";
            }

            DapperHelper.Execute(sql, new {skillSetId}, t);
        }

        /// <summary>
        /// The list is matched against s.id, so it holds skill ids. Any employee assignment to a
        /// matching skill of the set gives true.
        /// </summary>
        public bool IsAnySkillForSkillSetBeingUsedByEmployees(int skillSetId, List<int> skillSetIdsDeleted,
            ITransactionHelper t)
        {
            var sql = @"SELECT COUNT(*) FROM skill s JOIN skill_employee_assignment sea ON s.id = sea.skill_id WHERE s.skill_set_id = " + DataHelper.GetParameterName(nameof(skillSetId));
            
            if (skillSetIdsDeleted?.Count > 0)
            {
                var skillIdFilterClause = SQLHelper.ExpandInClause("s.id IN ({0})", skillSetIdsDeleted);
                sql += " AND (" + skillIdFilterClause + @")";
            }
            
            var count = DapperHelper.ExecuteScalar<int>(sql, new { skillSetId }, t);
            return count > 0;
        }

        /// <summary>
        /// Counts only published shifts whose replacement_shift_id links to an overview shift, and
        /// only skills in the given set, narrowed by the optional skill id list.
        /// </summary>
        public bool IsAnySkillForSkillSetBeingUsedByPublishedShifts(int skillSetId, List<int> skillSetIdsDeleted,
            ITransactionHelper t)
        {
            var winthinClause = "";
            if (skillSetIdsDeleted?.Count > 0)
            {
                var skillIdFilterClause = SQLHelper.ExpandInClause("skill.id IN ({0})", skillSetIdsDeleted);
                winthinClause = @"AND (" + skillIdFilterClause + @")";
            }

            var sql = @"
            SELECT COUNT(*) FROM work_schedule_overview_shift shift
            JOIN work_schedule_overview_published_shift ps ON ps.replacement_shift_id = shift.id
            JOIN work_schedule_overview_published_shift_skill ps_skill ON ps_skill.published_shift_id = ps.id
            JOIN skill ON skill.id = ps_skill.skill_id
            WHERE skill.skill_set_id = " + DataHelper.GetParameterName(nameof(skillSetId)) + " " + winthinClause;
            var count = DapperHelper.ExecuteScalar<int>(sql, new { skillSetId }, t);
            return count > 0;
        }
    }
}
