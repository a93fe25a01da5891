/*
 * Finds upcoming employee milestones (birthdays, work anniversaries, new hires and resignations)
 * for a given set of employee ids, within a window of days counted from a reference date. Each
 * public method sets the reference date to the current date when none is given and returns an
 * empty list for null or empty ids. It then builds an id filter with SqlInPartHelper, composes the
 * SQL, and runs it through DapperHelper on the caller's transaction. The birthday and anniversary
 * queries share GetNextOccurrenceDateSql to find the next yearly date. Three queries share
 * DepartmentCte to list department names.
 */
using System;
using System.Collections.Generic;
using Dapper;
using Calmeria.Cargo.Enhet;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Employee
{
    /// <summary>
    /// Every method only reads, and the class keeps no instance state, so the methods can be called
    /// in any order on the same transaction.
    /// </summary>
    [Log]
    public class EmployeeMilestonesSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// The in-part filter is built against the alias e, so every query here must select from
        /// the employee table aliased as e.
        /// </summary>
        private const string EmployeeIdColumn = "e.employee_id";

        /// <summary>
        /// Builds an SQL expression for the first date on or after the reference date that has the
        /// source date's month and day, with the day capped at the month's last day. For example,
        /// with source 2000-02-29 and reference 2023-03-10, the 2023 candidate is Feb 28, which is
        /// before Mar 10, so the next-year branch applies and gives 2024-02-29. The next-year
        /// branch works out the month length again because leap status can differ. Both arguments
        /// are pasted in as raw SQL text, so they must be a parameter name and a column expression,
        /// not values.
        /// </summary>
        private static string GetNextOccurrenceDateSql(string referenceDateParameterName, string sourceDateSql)
        {
            // Handles leap-year birthdays (e.g. Feb 29 -> Feb 28 in non-leap years).
            return $@"CASE 
                    WHEN DATEFROMPARTS(YEAR({referenceDateParameterName}), MONTH({sourceDateSql}), 
                        CASE 
                            WHEN DAY({sourceDateSql}) > DAY(EOMONTH(DATEFROMPARTS(YEAR({referenceDateParameterName}), MONTH({sourceDateSql}), 1))) 
                                THEN DAY(EOMONTH(DATEFROMPARTS(YEAR({referenceDateParameterName}), MONTH({sourceDateSql}), 1))) 
                            ELSE DAY({sourceDateSql}) 
                        END
                    ) >= CAST({referenceDateParameterName} AS DATE)
                        THEN DATEFROMPARTS(YEAR({referenceDateParameterName}), MONTH({sourceDateSql}), 
                            CASE 
                                WHEN DAY({sourceDateSql}) > DAY(EOMONTH(DATEFROMPARTS(YEAR({referenceDateParameterName}), MONTH({sourceDateSql}), 1))) 
                                    THEN DAY(EOMONTH(DATEFROMPARTS(YEAR({referenceDateParameterName}), MONTH({sourceDateSql}), 1))) 
                                ELSE DAY({sourceDateSql}) 
                            END
                        )
                    ELSE DATEFROMPARTS(YEAR({referenceDateParameterName}) + 1, MONTH({sourceDateSql}), 
                        CASE 
                            WHEN DAY({sourceDateSql}) > DAY(EOMONTH(DATEFROMPARTS(YEAR({referenceDateParameterName}) + 1, MONTH({sourceDateSql}), 1))) 
                                THEN DAY(EOMONTH(DATEFROMPARTS(YEAR({referenceDateParameterName}) + 1, MONTH({sourceDateSql}), 1))) 
                            ELSE DAY({sourceDateSql}) 
                        END
                    )
                END";
        }

        /// <summary>
        /// Returns a CTE fragment that begins with a comma, so it must come after an existing WITH
        /// clause. For each row of the base CTE (aliased b), it lists the distinct department
        /// names, sorted and comma-separated, of non-deleted positions active on the base date.
        /// STRING_AGG over no rows yields NULL, which makes COALESCE use the fallback. The fallback
        /// takes one position started on or before the date, with ended positions ordered first and
        /// the latest end date winning. Column and CTE names are inserted as raw text.
        /// </summary>
        private static string DepartmentCte(
            string cteName,
            string baseCteName,
            string baseEmployeeIdColumnSql,
            string baseDateColumnSql,
            bool endDateInclusive = false)
        {
            // Decides whether a position ending exactly on the base date counts as active. For
            // example, a position ending 2024-06-30 with base date 2024-06-30 is listed with >=
            // but left out with >.
            string ge = endDateInclusive ? ">=" : ">";

            return $@", {cteName} AS (
            SELECT 
                b.{baseEmployeeIdColumnSql} AS employee_id,
                COALESCE(
                    (
                        SELECT STRING_AGG(x.avdeling_navn, ', ') WITHIN GROUP (ORDER BY x.avdeling_navn)
                        FROM (
                            SELECT DISTINCT a.avdeling_navn
                            FROM employee_position ep
                            JOIN avdeling a ON a.avdeling_nr = ep.department_id
                            WHERE ep.employee_id = b.{baseEmployeeIdColumnSql}
                              AND ep.position_id <> -999999
                              AND ep.deleted = 0
                              AND ep.position_start_date <= b.{baseDateColumnSql}
                              AND (ep.position_end_date IS NULL OR ep.position_end_date {ge} b.{baseDateColumnSql})
                        ) x
                    ),
                    (
                        SELECT TOP 1 a.avdeling_navn
                        FROM employee_position ep
                        JOIN avdeling a ON a.avdeling_nr = ep.department_id
                        WHERE ep.employee_id = b.{baseEmployeeIdColumnSql}
                          AND ep.position_id <> -999999
                          AND ep.deleted = 0
                          AND ep.position_start_date <= b.{baseDateColumnSql}
                        ORDER BY 
                          CASE WHEN ep.position_end_date IS NULL THEN 1 ELSE 0 END, 
                          ep.position_end_date DESC, 
                          ep.position_start_date DESC
                    )
                ) AS departments
            FROM {baseCteName} b
        )";
        }

        /// <summary>
        /// Returns employees whose next birthday falls between the reference date and reference
        /// date plus days, both ends included, ordered by that date. An employee is kept only if
        /// they have not ended before the birthday and hold an active position on it. Age is the
        /// count of year boundaries from birth to the next birthday, which is the age reached that
        /// day.
        /// </summary>
        public List<BirthdayMilestoneCargo> GetEmployeeBirthdays(
            List<int> employeeIds,
            int days,
            ITransactionHelper transaction,
            DateTime? referenceDate = null)
        {
            DateTime now = TimeProvider.CurrentTime.Now();
            // Taking .Date removes the time, so every comparison in the query works on whole days.
            DateTime referenceDateValue = (referenceDate ?? now).Date;

            // Returns before the helper is created, so no database work is done for an empty id
            // list.
            if (employeeIds == null || employeeIds.Count == 0)
            {
                return new List<BirthdayMilestoneCargo>();
            }

            // The query runs and is turned into a list with AsList inside this using block, so the
            // helper is disposed only after the results are read.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "GetEmployeeBirthdays"))
            {
                string inPart = inPartHelper.GetInPart(employeeIds, EmployeeIdColumn);
                // A blank filter would leave "WHERE AND ..." in the SQL, which is invalid, so an
                // empty list is returned instead.
                if (string.IsNullOrWhiteSpace(inPart))
                {
                    return new List<BirthdayMilestoneCargo>();
                }

                // Example: reference 2024-05-10 and days 14 give 2024-05-24, and the inclusive
                // BETWEEN covers 15 calendar days. A negative days value puts the end before the
                // start, so BETWEEN matches nothing.
                DateTime endDateValue = referenceDateValue.AddDays(days).Date;
                // These base names must match the property names of the anonymous parameter object
                // passed to Dapper below, so the values bind.
                string referenceDateParameterName = DataHelper.GetParameterName("referenceDate");
                string endDateParameterName = DataHelper.GetParameterName("endDate");
                // The expression is pasted in twice, for next_birthday and for age, because a
                // column alias cannot be used inside the same SELECT.
                string nextBirthdaySql = GetNextOccurrenceDateSql(referenceDateParameterName, "e.birth_date");

                // birthday_cte works out each birthday, dept_cte finds the departments active on
                // that day, and the LEFT JOIN plus COALESCE keeps employees with no department as
                // an empty string.
                string sql = $@"
                WITH birthday_cte AS (
                    SELECT 
                        e.employee_id,
                        e.first_name,
                        e.last_name,
                        e.birth_date,
                        e.employee_end_date,
                        {nextBirthdaySql} AS next_birthday,
                        DATEDIFF(YEAR, e.birth_date, {nextBirthdaySql}) AS age
                    FROM employee e
                    WHERE 
                       {inPart}
                       AND e.birth_date IS NOT NULL
                )
                {DepartmentCte("dept_cte", "birthday_cte", "employee_id", "next_birthday")}

                SELECT 
                    b.employee_id,
                    CONCAT(b.first_name, ' ', b.last_name) AS name,
                    b.next_birthday,
                    b.age,
                    COALESCE(dept.departments,'') AS department
                FROM birthday_cte b
                LEFT JOIN dept_cte dept ON dept.employee_id = b.employee_id
                WHERE 
                    b.next_birthday BETWEEN CAST({referenceDateParameterName} AS DATE)
                                         AND CAST({endDateParameterName} AS DATE)
                    AND (b.employee_end_date IS NULL OR CAST(b.employee_end_date AS DATE) >= b.next_birthday)
                    AND EXISTS (
                        SELECT 1
                        FROM employee_position ep
                        WHERE ep.employee_id = b.employee_id
                          AND ep.position_id <> -999999
                          AND ep.deleted = 0
                          AND ep.position_start_date <= b.next_birthday
                          AND (ep.position_end_date IS NULL OR ep.position_end_date >= b.next_birthday)
                    )
                ORDER BY b.next_birthday";

                // Dapper fills BirthdayMilestoneCargo by matching the result column names, so
                // renaming a column alias in the SQL changes which property gets filled.
                return DapperHelper.Query<BirthdayMilestoneCargo>(
                    sql,
                    new
                    {
                        referenceDate = referenceDateValue,
                        endDate = endDateValue
                    },
                    transaction
                ).AsList();
            }
        }

        /// <summary>
        /// Works like the birthday query, but uses employee_start_date and keeps only the first
        /// year of service and multiples of five.
        /// </summary>
        public List<WorkAnniversaryMilestoneCargo> GetEmployeeWorkAnniversaries(
            List<int> employeeIds,
            int days,
            ITransactionHelper transaction,
            DateTime? referenceDate = null)
        {
            DateTime now = TimeProvider.CurrentTime.Now();
            DateTime referenceDateValue = (referenceDate ?? now).Date;

            if (employeeIds == null || employeeIds.Count == 0)
            {
                return new List<WorkAnniversaryMilestoneCargo>();
            }

            // The label passed here differs for each method; the ids, chunk values and disposal
            // follow the same pattern as the birthday query.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "GetEmployeeWorkAnniversaries"))
            {
                string inPart = inPartHelper.GetInPart(employeeIds, EmployeeIdColumn);
                if (string.IsNullOrWhiteSpace(inPart))
                {
                    return new List<WorkAnniversaryMilestoneCargo>();
                }

                DateTime endDateValue = referenceDateValue.AddDays(days).Date;
                string referenceDateParameterName = DataHelper.GetParameterName("referenceDate");
                string endDateParameterName = DataHelper.GetParameterName("endDate");
                // Example: start 2019-06-01, reference 2024-05-20 and days 30 give anniversary
                // 2024-06-01 and years_of_service 5, so the row qualifies. With the same
                // reference, a start in 2020 would give 4 and be dropped.
                string anniversaryDateSql = GetNextOccurrenceDateSql(referenceDateParameterName, "e.employee_start_date");

                // A start date later in the window, such as 2024-05-25 with reference 2024-05-20,
                // gives years_of_service 0 and is left out by the milestone filter.
                string sql = $@"
                    WITH anniversary_cte AS (
                        SELECT 
                            e.employee_id,
                            e.first_name,
                            e.last_name,
                            e.employee_start_date,
                            e.employee_end_date,
                            {anniversaryDateSql} AS anniversary_date,
                            DATEDIFF(YEAR, e.employee_start_date, {anniversaryDateSql}) AS years_of_service
                        FROM employee e
                        WHERE {inPart} AND e.employee_start_date IS NOT NULL
                    )
                    {DepartmentCte("dept_cte", "anniversary_cte", "employee_id", "anniversary_date")}

                    SELECT 
                        c.employee_id,
                        CONCAT(c.first_name, ' ', c.last_name) AS name,
                        c.anniversary_date,
                        c.years_of_service,
                        COALESCE(dept.departments,'') AS department
                    FROM anniversary_cte c
                    LEFT JOIN dept_cte dept ON dept.employee_id = c.employee_id
                    WHERE 
                        c.anniversary_date BETWEEN CAST({referenceDateParameterName} AS DATE)
                                              AND CAST({endDateParameterName} AS DATE)
                        AND (c.employee_end_date IS NULL OR CAST(c.employee_end_date AS DATE) >= c.anniversary_date)
                        AND (
                            c.years_of_service = 1
                            OR (c.years_of_service % 5 = 0 AND c.years_of_service > 0)
                        )
                        AND EXISTS (
                            SELECT 1
                            FROM employee_position ep
                            WHERE ep.employee_id = c.employee_id
                              AND ep.position_id <> -999999
                              AND ep.deleted = 0
                              AND ep.position_start_date <= c.anniversary_date
                              AND (ep.position_end_date IS NULL OR ep.position_end_date >= c.anniversary_date)
                        )
                    ORDER BY c.anniversary_date";

                // As with birthdays, the result column names decide which
                // WorkAnniversaryMilestoneCargo properties are filled.
                return DapperHelper.Query<WorkAnniversaryMilestoneCargo>(
                    sql,
                    new
                    {
                        referenceDate = referenceDateValue,
                        endDate = endDateValue
                    },
                    transaction
                ).AsList();
            }
        }

        /// <summary>
        /// Returns employees whose start date falls within the window and who have not ended on or
        /// before the reference date, ordered by start date. Unlike the other three queries, no
        /// position is required. CROSS APPLY over an aggregate with no GROUP BY always yields one
        /// row, so employees without positions stay in the result with an empty department.
        /// </summary>
        public List<NewHireMilestoneCargo> GetNewHires(
            List<int> employeeIds,
            int days,
            ITransactionHelper transaction,
            DateTime? referenceDate = null)
        {
            DateTime now = TimeProvider.CurrentTime.Now();
            DateTime referenceDateValue = (referenceDate ?? now).Date;

            if (employeeIds == null || employeeIds.Count == 0)
            {
                return new List<NewHireMilestoneCargo>();
            }

            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "GetNewHires"))
            {
                string inPart = inPartHelper.GetInPart(employeeIds, EmployeeIdColumn);
                if (string.IsNullOrWhiteSpace(inPart))
                {
                    return new List<NewHireMilestoneCargo>();
                }

                // The window end is computed in SQL with DATEADD from the days parameter rather
                // than in C#. Departments count positions that started by the window end and had
                // not ended by the hire's start date.
                string sql = $@"
                SELECT 
                    e.employee_id,
                    CONCAT(e.first_name, ' ', e.last_name) AS name,
                    e.employee_start_date AS startDate,
                    e.employee_end_date AS endDate,
                    COALESCE(dept.departments,'') AS department
                FROM employee e
                CROSS APPLY (
                    SELECT STRING_AGG(d.avdeling_navn, ', ') WITHIN GROUP (ORDER BY d.avdeling_navn) AS departments
                    FROM (
                        SELECT DISTINCT a.avdeling_navn
                        FROM employee_position ep
                        JOIN avdeling a ON a.avdeling_nr = ep.department_id
                        WHERE ep.employee_id = e.employee_id
                          AND ep.position_id <> -999999
                          AND ep.deleted = 0
                          AND ep.position_start_date <= DATEADD(DAY, {DataHelper.GetParameterName("days")}, {DataHelper.GetParameterName("referenceDate")})
                          AND (ep.position_end_date IS NULL OR ep.position_end_date > e.employee_start_date)
                    ) d
                ) dept
                WHERE 
                    {inPart}
                    AND e.employee_start_date IS NOT NULL
                    AND (e.employee_end_date IS NULL OR e.employee_end_date > {DataHelper.GetParameterName("referenceDate")})
                    AND e.employee_start_date BETWEEN {DataHelper.GetParameterName("referenceDate")}
                    AND DATEADD(DAY, {DataHelper.GetParameterName("days")}, {DataHelper.GetParameterName("referenceDate")})
                ORDER BY startDate";

                // Only days and referenceDate are bound here, because the SQL works out the end of
                // the window itself.
                return DapperHelper.Query<NewHireMilestoneCargo>(
                    sql,
                    new
                    {
                        days = days,
                        referenceDate = referenceDateValue
                    },
                    transaction
                ).AsList();
            }
        }

        /// <summary>
        /// Returns employees whose end date falls within the window, with departments taken as of
        /// that end date. Positions ending on the same day are included. The employee must have at
        /// least one non-deleted position, whatever its dates, and results are ordered by end date.
        /// </summary>
        public List<UserResignationMilestoneCargo> GetResignations(
            List<int> employeeIds,
            int days,
            ITransactionHelper transaction,
            DateTime? referenceDate = null)
        {
            DateTime now = TimeProvider.CurrentTime.Now();
            DateTime referenceDateValue = (referenceDate ?? now).Date;

            if (employeeIds == null || employeeIds.Count == 0)
            {
                return new List<UserResignationMilestoneCargo>();
            }

            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "GetResignations"))
            {
                string inPart = inPartHelper.GetInPart(employeeIds, EmployeeIdColumn);
                if (string.IsNullOrWhiteSpace(inPart))
                {
                    return new List<UserResignationMilestoneCargo>();
                }

                // resign_cte renames the columns to startDate and endDate, and DepartmentCte is
                // given "endDate" so that it reads the renamed column.
                string sql = $@"
                WITH resign_cte AS (
                    SELECT 
                        e.employee_id,
                        e.first_name,
                        e.last_name,
                        e.employee_start_date AS startDate,
                        e.employee_end_date AS endDate
                    FROM employee e
                    WHERE 
                        {inPart}
                        AND e.employee_end_date IS NOT NULL 
                        AND e.employee_end_date BETWEEN {DataHelper.GetParameterName("referenceDate")} AND DATEADD(DAY, {DataHelper.GetParameterName("days")}, {DataHelper.GetParameterName("referenceDate")})
                )
                {DepartmentCte("dept_cte", "resign_cte", "employee_id", "endDate", endDateInclusive: true)}

                SELECT 
                    r.employee_id,
                    CONCAT(r.first_name, ' ', r.last_name) AS name,
                    r.startDate,
                    r.endDate,
                    COALESCE(dept.departments,'') AS department
                FROM resign_cte r
                LEFT JOIN dept_cte dept ON dept.employee_id = r.employee_id
                WHERE EXISTS (
                    SELECT 1
                    FROM employee_position ep
                    WHERE ep.employee_id = r.employee_id
                      AND ep.position_id <> -999999
                      AND ep.deleted = 0
                )
                ORDER BY r.endDate";

                // The parameters bound here feed both the end-date window filter in resign_cte and
                // the DATEADD that works out the window end.
                return DapperHelper.Query<UserResignationMilestoneCargo>(
                    sql,
                    new
                    {
                        days = days,
                        referenceDate = referenceDateValue
                    },
                    transaction
                ).AsList();
            }
        }
    }
}
