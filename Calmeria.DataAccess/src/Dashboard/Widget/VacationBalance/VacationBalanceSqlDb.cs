/*
 * Returns vacation figures for selected employees whose employment ends after yesterday or has no
 * end date. Each employee must also hold a non-deleted position in a selected department that
 * started by today and had not ended before the start of the current year. SqlInPartHelper turns
 * each id list into a SQL condition, and if either condition comes back blank no query runs.
 * Results are ordered by last and then first name.
 */
using System;
using System.Collections.Generic;
using Dapper;
using Calmeria.Cargo.DashboardWidgets.WidgetData.VacationBalance;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Dashboard.Widget.VacationBalance
{
    [Log]
    public class VacationBalanceSqlDb : AbstractDataAccess
    {
        public List<VacationBalanceResult> ListVacationBalances(List<int> employeeIds, List<int> departmentIds, ITransactionHelper transaction)
        {
            // The helper is bound to the transaction and disposed when the method returns, after
            // the query below has run.
            using var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, "ListVacationBalances");
            var employeeIdPart = sqlInPartHelper.GetInPart(employeeIds, "e.employee_id");
            var departmentIdPart = sqlInPartHelper.GetInPart(departmentIds, "ep.department_id");

            // A blank part would leave its condition incomplete in the query text, so an empty
            // list is returned instead.
            if (string.IsNullOrWhiteSpace(employeeIdPart) || string.IsNullOrWhiteSpace(departmentIdPart))
            {
                return new List<VacationBalanceResult>();
            }

            // All three dates come from one read of the current day. On day 15 of month 3,
            // yesterday is day 14 and yearStart is day 1 of month 1 of the same year.
            var today = SupportLibrary.Helpers.TimeProvider.CurrentTime.Today();
            var yesterday = today.AddDays(-1);
            var yearStart = new DateTime(today.Year, 1, 1);

            // The parameters are cast to DATE so that comparisons ignore time of day. The
            // department condition appears twice: the EXISTS decides whether an employee is
            // returned, while the CROSS APPLY only builds the name list and the lowest department
            // id. Because the CROSS APPLY is an aggregate without GROUP BY, it always yields one
            // row and never drops an employee. PlannedVacation is always 0 here.
            var sql = $@"
                DECLARE @today_date DATE = CAST({DataHelper.GetParameterName("today")} AS DATE);
                DECLARE @yesterday_date DATE = CAST({DataHelper.GetParameterName("yesterday")} AS DATE);
                DECLARE @year_start_date DATE = CAST({DataHelper.GetParameterName("yearStart")} AS DATE);

                SELECT
                    e.employee_id AS EmployeeId,
                    CONCAT(e.last_name, ' ', e.first_name) AS Name,
                    COALESCE(dept.departments, '') AS Department,
                    dept.department_id AS DepartmentId,
                    CAST(CASE WHEN e.vacation_counted_in_days = 1 THEN 1 ELSE 0 END AS bit) AS VacationCountedInDays,
                    CAST(e.vacation_allowance_current AS DECIMAL(18, 2)) AS TotalVacation,
                    CAST(e.vacation_taken AS DECIMAL(18, 2)) AS UsedVacation,
                    CAST(e.vacation_remaining AS DECIMAL(18, 2)) AS CurrentRemainingVacation,
                    CAST(0 AS DECIMAL(18, 2)) AS PlannedVacation
                FROM employee e
                CROSS APPLY (
                    SELECT
                        -- Keep a deterministic department id for compatibility (department filter is handled by EXISTS below)
                        MIN(d.department_id) AS department_id,
                        STRING_AGG(d.avdeling_navn, ', ') WITHIN GROUP (ORDER BY d.avdeling_navn) AS departments
                    FROM (
                        SELECT DISTINCT
                            ep.department_id,
                            a.avdeling_navn
                        FROM employee_position ep
                        JOIN avdeling a ON a.avdeling_nr = ep.department_id
                        WHERE ep.employee_id = e.employee_id
                          AND ep.position_id <> {-999999L}
                          AND ep.deleted = 0
                          AND ep.position_start_date <= @today_date
                          AND (ep.position_end_date IS NULL OR ep.position_end_date >= @year_start_date)
                          AND {departmentIdPart}
                    ) d
                ) dept
                WHERE {employeeIdPart}
                  AND EXISTS (
                      SELECT 1
                      FROM employee_position ep
                      WHERE ep.employee_id = e.employee_id
                        AND ep.position_id <> {-999999L}
                        AND ep.deleted = 0
                        AND ep.position_start_date <= @today_date
                        AND (ep.position_end_date IS NULL OR ep.position_end_date >= @year_start_date)
                        AND {departmentIdPart}
                        AND (e.employee_end_date > @yesterday_date OR e.employee_end_date IS NULL)
                  )
                ORDER BY e.last_name, e.first_name";

            // Dapper maps each column alias onto the VacationBalanceResult property of the same
            // name. The anonymous object's member names must match the parameter names built
            // above.
            var result = DapperHelper.Query<VacationBalanceResult>(sql, new { today, yesterday, yearStart }, transaction).AsList();
            return result;
        }
    }
}
