/*
 * Reads and writes shift types and their child rows (skills and departments to publish to), with
 * every call running on the connection and transaction of the supplied ITransactionHelper. Listing
 * joins a shared select and join fragment into one SELECT. A Dapper multi-mapping query returns
 * one row per combination of joined child rows, and those rows are folded through a dictionary
 * into a single ShiftTypeCargo per id. Deleting a shift type removes its skill and publish-to rows
 * before the shift_type row. Two checks report whether other tables reference a shift type.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess.Staffing
{
    [Log]
    public class ShiftTypesSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// The location filter is formatted straight into the SQL text rather than passed as a
        /// parameter; being an int, it can only add digits and a sign.
        /// </summary>
        public List<ShiftTypeCargo> ListShiftTypesByLocationId(int locationId, ITransactionHelper t)
        {
            var (listShiftTypesSqlPart, listShiftTypesFromPart, listShiftTypesWherePart) = GetListShiftTypesQueryPartsForLocation(locationId);
            var sql = @"SELECT " + listShiftTypesSqlPart + @" FROM shift_type st " + listShiftTypesFromPart + @" WHERE " + listShiftTypesWherePart;
            return ListShiftTypes(sql, t);
        }

        /// <summary>
        /// A null or empty id list produces no WHERE clause, so every shift type in the table is
        /// returned. A list such as [3, 7] becomes "WHERE " plus the st.id IN clause that
        /// SQLHelper.ExpandInClause builds from it.
        /// </summary>
        public List<ShiftTypeCargo> ListShiftTypesByIds(List<int> shiftTypeIds, ITransactionHelper t)
        {
            var (listShiftTypesSqlPart, listShiftTypesFromPart) = GetListShiftTypesQueryParts();
            var idFilterClauseMain = shiftTypeIds.IsNullOrEmpty() ? "" : SQLHelper.ExpandInClause("st.id IN ({0})", shiftTypeIds);
            var idFilterWherePartMain = !shiftTypeIds.IsNullOrEmpty() ? "WHERE " + idFilterClauseMain : "";

            var sql = @"SELECT " + listShiftTypesSqlPart + @" FROM shift_type st " + listShiftTypesFromPart + @" " +
                      idFilterWherePartMain;
            return ListShiftTypes(sql, t);
        }

        private List<ShiftTypeCargo> ListShiftTypes(string sql, ITransactionHelper t)
        {
            var lookup = new Dictionary<int, ShiftTypeCargo>();
            // Dapper cuts each row into five objects at the splitOn columns: job_id starts the
            // job, the first department_id starts the department, and the second department_id
            // (dps) is read as the nullable publish-to id. skill_set_id starts the skill. The
            // split names must follow the column order in GetListShiftTypesQueryParts.
            var shiftTypes = t.Connection.Query<ShiftTypeCargo, ShiftTypeJobCargo, ShiftTypeDepartmentCargo, int?, ShiftTypeSkillCargo, ShiftTypeCargo>(sql,
                (st, job, department, departmentToPublishTo, comp) =>
                {
                    return MapShiftType(lookup, st, job, department, departmentToPublishTo, comp);
                }, splitOn: "job_id, department_id, department_id, skill_set_id", transaction: t.Transaction);
            // The lookup values are returned instead of Dapper's sequence, which holds one entry
            // per row. For example, a shift type with 2 publish-to departments and 3 skills
            // arrives as 6 rows but appears once here.
            return lookup.Values.ToList();
        }

        /// <summary>
        /// OUTPUT INSERTED.Id makes the insert return the new id as a single int. A null Department
        /// or Job stores NULL in its column.
        /// </summary>
        public int AddShiftType(ShiftTypeCargo cargo, ITransactionHelper t)
        {
            var sql = @"INSERT INTO shift_type (name, color_code, department_id, job_id, location_id, scheme_id)
                        OUTPUT INSERTED.Id
                        VALUES (" + DataHelper.GetParameterName("Name") + @", " + DataHelper.GetParameterName("ColorCode") +
                      @", " + DataHelper.GetParameterName("DepartmentId") + @", " +
                      DataHelper.GetParameterName("JobId") + @", " +
                      DataHelper.GetParameterName("LocationId") + @", " + DataHelper.GetParameterName("SchemeId") + @")";

            var parameters = new DynamicParameters(new
            {
                cargo.Name,
                cargo.ColorCode,
                DepartmentId = cargo.Department?.DepartmentId,
                JobId = cargo.Job?.JobId,
                cargo.LocationId,
                cargo.SchemeId
            });
            return DapperHelper.QuerySingle<int>(sql, parameters, t);
        }


        /// <summary>
        /// The row is matched on both location_id and id, so a cargo whose LocationId differs from
        /// the stored one changes nothing, and location_id itself is never updated. Skills and
        /// publish-to departments are not touched here.
        /// </summary>
        public void UpdateShiftType(ShiftTypeCargo cargo, ITransactionHelper t)
        {
            var sql = @"UPDATE shift_type
                            SET name=" + DataHelper.GetParameterName("Name") + @",
                            color_code=" + DataHelper.GetParameterName("ColorCode") + @",
                            department_id=" + DataHelper.GetParameterName("DepartmentId") + @",
                            job_id=" + DataHelper.GetParameterName("JobId") + @",
                            scheme_id=" + DataHelper.GetParameterName("SchemeId") + @"
                            WHERE location_id=" + DataHelper.GetParameterName("LocationId") + @" AND id=" +
                      DataHelper.GetParameterName("Id");

            var parameters = new DynamicParameters(new
            {
                cargo.Name,
                cargo.ColorCode,
                DepartmentId = cargo.Department?.DepartmentId,
                JobId = cargo.Job?.JobId,
                cargo.SchemeId,
                cargo.LocationId,
                cargo.Id
            });
            DapperHelper.Execute(sql, parameters, t);
        }

        /// <summary>
        /// Returns true only when the shift type is used by at least one overview shift and its
        /// stored scheme differs from schemeId. If the stored scheme_id is NULL and schemeId has a
        /// value, the &lt;&gt; comparison is not true, so no row matches.
        /// </summary>
        public bool IsShiftTypeInUseByOverviewAndSchemeChanged(int id, int? schemeId, ITransactionHelper t)
        {
            var parameters = new DynamicParameters(new {id});
            string schemeChangedWhere;
            if (schemeId.HasValue)
            {
                schemeChangedWhere = "st.scheme_id <> " + DataHelper.GetParameterName("schemeId");
                parameters.Add("schemeId", schemeId);
            }
            else
            {
                schemeChangedWhere = "st.scheme_id IS NOT NULL";
            }

            var sql = @"
                SELECT TOP 1 * FROM shift_type st
                JOIN work_schedule_overview_shift shift ON shift.shift_type_id = st.id
                WHERE st.id = " + DataHelper.GetParameterName("id") + @" AND " + schemeChangedWhere;
            // SELECT TOP 1 * puts st.id first, so the scalar read is the matching shift type's id
            // when a row exists.
            return DapperHelper.ExecuteScalar<int>(sql, parameters, t) > 0;
        }

        public bool IsShiftTypeInUse(int id, ITransactionHelper t)
        {
            var parameters = new DynamicParameters(new {id});
            var sql = $@"SELECT TOP 1 1 FROM shift_type st WHERE
            EXISTS(SELECT * FROM work_schedule_template_shift WHERE shift_type_id = @id)
            OR
            EXISTS(SELECT * FROM work_schedule_overview_shift WHERE shift_type_id = @id)
            OR
            EXISTS(SELECT * FROM shift_summary_shift_type WHERE shift_type_id = @id)
            OR
            EXISTS(SELECT * FROM staffing_holiday_setup_defaults WHERE always_shift_type_id = @id)
            OR
            EXISTS(SELECT * FROM staffing_holiday_setup_overrides WHERE from_shift_type_id = @id OR to_shift_type_id = @id)";
            return DapperHelper.ExecuteScalar<int>(sql, parameters, t) > 0;
        }

        /// <summary>
        /// The skill and publish-to child rows go first, then the shift_type row. References from
        /// schedules, summaries or holiday setups are not removed here; IsShiftTypeInUse reports
        /// those.
        /// </summary>
        public void DeleteShiftType(int id, ITransactionHelper t)
        {
            DeleteAllSkillsForShiftType(id, t);
            DeleteAllDepartmentsToPublishToForShiftType(id, t);

            var sql = @"DELETE FROM shift_type WHERE id=" + DataHelper.GetParameterName("id");
            var parameters = new DynamicParameters(new {id});
            DapperHelper.Execute(sql, parameters, t);
        }

        public IEnumerable<int> GetShiftTypeDepartmentsToPublishTo(int id, ITransactionHelper t)
        {
            var sql = @"SELECT department_id FROM department_to_publish_to WHERE shift_type_id=" +
                      DataHelper.GetParameterName("id");
            var parameters = new DynamicParameters(new {id});
            return DapperHelper.Query<int>(sql, parameters, t);
        }

        public void AddShiftTypeDepartmentsToPublishTo(List<int> departments, int shiftTypeId, ITransactionHelper t)
        {
            // FromBase combines the shared table, column and batch settings with the department
            // list. Each department id becomes one row paired with the fixed shiftTypeId, with
            // parameters in the same order as the Properties columns.
            var options = BatchInsertOptions<int, int>.FromBase(BatchOptionsDepartmentsToPublishTo, departments);
            options.GetParametersFromObject = departmentId => new List<System.Data.IDataParameter>
            {
                DataHelper.GetParameter("shiftTypeId", shiftTypeId),
                DataHelper.GetParameter("departmentId", departmentId)
            };
            BatchInsertAndSetItemIds(options, t);
        }

        public void DeleteShiftTypeDepartmentsToPublishTo(List<int> departments, int shiftTypeId, ITransactionHelper t)
        {
            // https://dba.stackexchange.com/questions/19801/what-is-the-index-clustered-table
            // when deleting from clustered index - where filter must not be that big because if the query
            // plan switches to 'scan' adding more 'IN' expressions will not decrease query time
            using (var skillSetSqlHelper = new SqlInPartHelper(t, 200, 1000, "DeleteShiftTypeDepartmentsToPublishTo"))
            {
                // The department_id condition comes from SqlInPartHelper, and the DELETE runs
                // inside the using block, before the helper is disposed.
                var departmentWherePart = skillSetSqlHelper.GetInPart(departments, "department_id");

                var sql = @"DELETE FROM department_to_publish_to WHERE shift_type_id=" +
                          DataHelper.GetParameterName("shiftTypeId") + @" AND " + departmentWherePart;
                var parameters = new DynamicParameters(new {shiftTypeId});
                DapperHelper.Execute(sql, parameters, t);
            }
        }

        /// <summary>
        /// A new BatchOptions is built on every read of this property, so nothing set on one call's
        /// options carries over to the next.
        /// </summary>
        private BatchOptions<int> BatchOptionsDepartmentsToPublishTo => new BatchOptions<int>
        {
            BatchSize = 10,
            Properties = new List<string> {"shift_type_id", "department_id"},
            TableName = "department_to_publish_to"
        };

        public void DeleteAllDepartmentsToPublishToForShiftType(int id, ITransactionHelper t)
        {
            var sql = @"DELETE FROM department_to_publish_to WHERE shift_type_id=" +
                      DataHelper.GetParameterName("id");
            var parameters = new DynamicParameters(new {id});
            DapperHelper.Execute(sql, parameters, t);
        }

        public IEnumerable<ShiftTypeSkillCargo> GetShiftTypeSkills(int id, ITransactionHelper t)
        {
            var sql = @"SELECT skill_set_id, skill_id FROM shift_type_skill WHERE shift_type_id=" +
                      DataHelper.GetParameterName("id");
            var parameters = new DynamicParameters(new {id});
            return DapperHelper.Query<ShiftTypeSkillCargo>(sql, parameters, t);
        }


        /// <summary>
        /// Executes one INSERT per skill through QuerySkills; a null list inserts nothing.
        /// </summary>
        public void InsertShiftTypeSkill(List<ShiftTypeSkillCargo> skills, int shiftTypeId, ITransactionHelper t)
        {
            var sql = @"INSERT INTO shift_type_skill (shift_type_id, skill_set_id, skill_id) VALUES (" +
                      DataHelper.GetParameterName("shiftTypeId") + @", " + DataHelper.GetParameterName("SkillSetId") +
                      @", " + DataHelper.GetParameterName("SkillId") + @")";
            QuerySkills(sql, skills, shiftTypeId, t);
        }


        public void DeleteAllSkillsForShiftType(int shiftTypeId, ITransactionHelper t)
        {
            var sql = @"DELETE FROM shift_type_skill WHERE shift_type_id=" + DataHelper.GetParameterName("shiftTypeId");
            var parameters = new DynamicParameters(new {shiftTypeId});
            DapperHelper.Execute(sql, parameters, t);
        }

        /// <summary>
        /// Each listed skill deletes only its exact (skill_set_id, skill_id) pair for this shift
        /// type, one statement per skill.
        /// </summary>
        public void DeleteSkillsForShiftType(List<ShiftTypeSkillCargo> skills, int shiftTypeId, ITransactionHelper t)
        {
            var sql = @"DELETE FROM shift_type_skill WHERE shift_type_id=" + DataHelper.GetParameterName("shiftTypeId") +
                      @" AND skill_set_id=" + DataHelper.GetParameterName("SkillSetId") + @" AND skill_id=" +
                      DataHelper.GetParameterName("SkillId");
            QuerySkills(sql, skills, shiftTypeId, t);
        }

        private (string, string, string) GetListShiftTypesQueryPartsForLocation(int locationId)
        {
            var (listShiftTypesSelectPart, listShiftTypesFromPart) = GetListShiftTypesQueryParts();
            // As in ListShiftTypesByLocationId, the int location id is formatted into the WHERE
            // text.
            return (listShiftTypesSelectPart, listShiftTypesFromPart, $@"st.location_id={locationId}");
        }

        private (string, string) GetListShiftTypesQueryParts()
        {
            // Column order sets the Dapper split points, so job_id, st.department_id,
            // dps.department_id and skill_set_id must stay where they are. Every join is a LEFT
            // JOIN, so a shift type with no job, department, publish-to row or skill still
            // returns, with those parts null.
            return (@"st.id, st.location_id, st.color_code, st.name,st.scheme_id,
                st.job_id, j.jobb_navn as job_name,
                st.department_id, a.avdeling_navn as department_name, a.avdeling_nr_alfa AS department_id_alphanumeric,
                dps.department_id,
                s.skill_set_id, s.id as skill_id, s.name as skill_name, skill_set.name as skill_set_name",
                @"LEFT JOIN jobb j ON j.jobb_nr = st.job_id
                LEFT JOIN avdeling a ON a.avdeling_nr = st.department_id
                LEFT JOIN department_to_publish_to dps ON dps.shift_type_id = st.id
                LEFT JOIN shift_type_skill sts ON sts.shift_type_id = st.id
                LEFT JOIN skill s ON s.skill_set_id = sts.skill_set_id AND s.id = sts.skill_id
                LEFT JOIN skill_set skill_set ON skill_set.id = s.skill_set_id");
        }

        private ShiftTypeCargo MapShiftType(Dictionary<int, ShiftTypeCargo> lookup, ShiftTypeCargo st,
            ShiftTypeJobCargo job, ShiftTypeDepartmentCargo department, int? departmentToPublishTo,
            ShiftTypeSkillCargo skill)
        {
            // if shift type is already added current entry is put in that instance
            if (!lookup.TryGetValue(st.Id, out var shiftType))
            {
                // when adding new
                lookup.Add(st.Id, st);
                // Job and Department are taken from the first row only, since each shift type row
                // has a single job_id and department_id.
                shiftType = st;
                shiftType.Department = department;
                shiftType.Job = job;
            }

            // Every row, including the first, passes on its publish-to id and skill; either may be
            // null from the LEFT JOINs.
            shiftType.MapDepartmentsToPublishTo(departmentToPublishTo);
            shiftType.MapSkills(skill);
            return shiftType;
        }

        private void QuerySkills(string sql, List<ShiftTypeSkillCargo> skills, int shiftTypeId, ITransactionHelper t)
        {
            // A null skill list does nothing. Otherwise each skill runs its own statement with
            // shiftTypeId, SkillSetId and SkillId, all in the same transaction.
            skills?.ForEach(skill =>
            {
                var parameters =
                    new DynamicParameters(new {shiftTypeId, skill.SkillSetId, skill.SkillId});
                DapperHelper.Execute(sql, parameters, t);
            });
        }
    }
}
