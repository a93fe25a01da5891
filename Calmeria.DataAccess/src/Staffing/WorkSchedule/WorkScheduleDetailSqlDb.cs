/*
 * Loads non-deleted employee positions into a map keyed by position id, with their employee data,
 * the given user's access flags and their skill ids. It merges the one-row-per-skill result of a
 * LEFT JOIN so each position appears once with all its skills.
 */
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Calmeria.DataAccess.Staffing.WorkSchedule;

[Log]
public class WorkScheduleDetailSqlDb : AbstractDataAccess
{
    public Dictionary<long, WorkSchedulePosition> ListPositionDataMap(IEnumerable<long> positionIds, string userId, ITransactionHelper t)
    {
        using var inPartHelper = new SqlInPartHelper(t, batchSize: 200, 1000, nameof(ListPositionDataMap));
        string inPart = "";

        // A null positionIds adds no filter, so all non-deleted positions are loaded.
        if (positionIds != null)
        {
            string positionIdsInPart = inPartHelper.GetInPart(positionIds, "ep.position_id");
            inPart = $" AND ({positionIdsInPart})";
        }

        // Without a userId both flags are 0. With one, a position with no row in
        // position_assignments_calc gets IsReadOnly 1 and IsNotAssigned 1. A position that has a
        // row takes IsReadOnly from read_only and gets IsNotAssigned 0.
        var isReadonlyPart = userId != null
            ? "COALESCE(pac.read_only, 1) as IsReadOnly, CASE WHEN pac.read_only IS NULL THEN 1 ELSE 0 END as IsNotAssigned"
            : "0 as IsReadOnly, 0 as IsNotAssigned";

        var usersPositionsWithoutDeletedPart = userId != null
            ? $"LEFT JOIN position_assignments_calc({DataHelper.GetParameterName(nameof(userId))}) pac ON pac.position_id = ep.position_id"
            : "";

        var query = $@"SELECT ep.position_id as Id, e.employee_id, ep.description, e.external_employee_id, ep.working_percentage, ep.week_work_hours, {isReadonlyPart},
                            CONCAT(e.last_name, ' ', e.first_name) full_name, ep.position_start_date as StartDate, ep.position_end_date as EndDate, ep.department_id,
                            spa.skill_id
                            FROM employee_position ep
                            INNER JOIN employee e ON e.employee_id = ep.employee_id {inPart}
                            {usersPositionsWithoutDeletedPart}
                            LEFT JOIN skill_employee_assignment spa ON spa.employee_id = ep.employee_id
                            WHERE ep.deleted = 0 AND ep.position_id <> {(-999999L).ToString(CultureInfo.InvariantCulture)}";

        var positions = new Dictionary<long, WorkSchedulePosition>();
        var p = new DynamicParameters();
        // userId is bound as a non-Unicode string even when null; the query only refers to it when
        // it is set.
        p.Add(nameof(userId), userId, dbType: DbType.AnsiString);
        // Dapper splits each row at skill_id into the position and a nullable skill id. The first
        // row for a position id is stored, and later rows add their skill to it. So a position
        // with skills 3 and 8 arrives as two rows and ends as one entry with SkillAssignments [3,
        // 8]. A null skill from the LEFT JOIN adds nothing.
        t.Connection.Query<WorkSchedulePosition, int?, WorkSchedulePosition>(query,
            (position, skillAssignment) =>
            {
                if (!positions.TryGetValue(position.Id, out var existingPosition))
                {
                    positions.Add(position.Id, existingPosition = position);
                }

                if (skillAssignment != null)
                {
                    existingPosition.SkillAssignments.Add(skillAssignment.Value);
                }

                return existingPosition;
            }, p, t.Transaction, true, "id, skill_id");

        return positions;
    }
}
