/*
 * Reads and writes AML data for employees and their positions: the accumulated sums in
 * aml_accumulated_sums, the setup assignments in employee_aml_setup, the aml_is_calculated flag on
 * ansatt_dato, and the in/out registrations in stemplinger. Each public method builds one SQL
 * statement and runs it through DapperHelper inside the transaction the caller passes in. The
 * class keeps no state of its own. The private select-list builders alias each column to a cargo
 * property name, which is how Dapper fills the cargo objects. The aml_is_calculated flag links the
 * methods: SetAmlIsCalculated sets it, and both FindFirstDayNotAmlCalculated methods search for
 * days where it is still unset.
 */
using System;
using System.Collections.Generic;
using Cargo = Calmeria.Cargo;
using DateTimeInterval = SupportLibrary.SupportLib.DateTimeInterval;
using SupportLibrary.Extensions;
using System.Data;
using Dapper;
using SupportLibrary.Logging;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.AML;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess
{
    [Log]
    public class AMLSqlDB : AbstractDataAccess
    {
        #region Methods
        /// <summary>
        /// Returns one row per position and day in the interval that has a daily result with
        /// kategori_nr 95 and jobb_nr 0. A day only counts if it falls inside the position's
        /// start/end period and the position row is not deleted. The value comes from
        /// korrigert_resultat_min and is returned as NumberOfWorkhours.
        /// </summary>
        public List<Cargo.AnsattDatoResultaterCargo> ListAmlResultsForPositions(List<long> positionsList, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // Builds the position filter from the ids; the result is wrapped in parentheses in the
            // WHERE clause, so any OR that the expansion produces stays grouped.
            var datesWithResultsSql = SQLHelper.ExpandInClause("ansatt_dato.ansatt_nr In ({0})", positionsList);
            // A position with a NULL position_end_date is open-ended, so every day on or after its
            // start date qualifies.
            var sql = $@"SELECT ansatt_dato.ansatt_nr,ansatt_dato.dato,daglig_resultat.korrigert_resultat_min AS NumberOfWorkhours
                                 FROM ansatt_dato
                                 JOIN employee_position ON employee_position.position_id = ansatt_dato.ansatt_nr
                                 JOIN daglig_resultat ON daglig_resultat.ansatt_nr=ansatt_dato.ansatt_nr AND daglig_resultat.dato=ansatt_dato.dato
                                 WHERE ({datesWithResultsSql}) AND ansatt_dato.dato BETWEEN {DataHelper.GetParameterName("Start")} AND {DataHelper.GetParameterName("End")} AND daglig_resultat.kategori_nr=95 AND daglig_resultat.jobb_nr=0
                                 AND ansatt_dato.dato >= employee_position.position_start_date
                                 AND (ansatt_dato.dato <= employee_position.position_end_date OR employee_position.position_end_date IS NULL) AND employee_position.deleted = 0";

            // The anonymous members Start and End must match the names passed to
            // DataHelper.GetParameterName above. BETWEEN includes both ends of the interval.
            var results = DapperHelper.Query<Cargo.AnsattDatoResultaterCargo>(sql, new { Start = dates.Start, End = dates.End }, transaction);
            return results.AsList();
        }

        /// <summary>
        /// Returns sums keyed first by calculated date and then by employee id. A pair of employee
        /// and date that has no stored row is simply absent from the inner dictionary.
        /// </summary>
        public Dictionary<DateTime, Dictionary<int, AmlAccumulatedSumsCargo>> GetAmlAccumulatedSumsForEmployeesInListOnDates(List<int> employeeIdList, List<DateTime> dateList, ITransactionHelper transaction)
        {
            // A null or empty list on either side returns an empty dictionary without touching the
            // database.
            if (employeeIdList.IsNullOrEmpty() || dateList.IsNullOrEmpty())
            {
                return new Dictionary<DateTime, Dictionary<int, AmlAccumulatedSumsCargo>>();
            }

            // Above 1000 ids the employee IN list is not built at all. The query then reads every
            // employee's rows for the listed dates, and the rows are narrowed to the requested ids
            // in memory.
            var isLargeList = employeeIdList.Count > 1000;
            var sqlExpandedInClauseDates = SQLHelper.ExpandInClause("calculated_date IN ({0})", dateList);
            // "1=1" keeps the WHERE clause valid when the employee filter is dropped. For example,
            // 1500 ids give "WHERE (1=1) AND (calculated_date IN (...))".
            var sqlExpandedEmployeeIdClause = isLargeList ? "1=1" : SQLHelper.ExpandInClause("employee_id IN ({0})", employeeIdList);
            var weaSumsSelectList = ConstructWeaSumsSelectList();
            var selectResult = DapperHelper.Query<AmlAccumulatedSumsCargo>($"SELECT {weaSumsSelectList} FROM aml_accumulated_sums WHERE ({sqlExpandedEmployeeIdClause}) AND ({sqlExpandedInClauseDates})",transaction).AsList();
            // Makes the id membership test in the large-list filter a hash lookup instead of a
            // list scan.
            var idHashSet = new HashSet<int>(employeeIdList);
            // In the small-list case the SQL has already filtered the rows, so the Where passes
            // every row. The inner ToDictionary needs at most one row per employee per date.
            return selectResult
                .Where(x => isLargeList ? idHashSet.Contains(x.EmployeeId) : true)
                .GroupBy(x => x.CalculatedDate)
                .ToDictionary(group => group.Key, group => group.ToDictionary(y => y.EmployeeId, y => y));

        }

        /// <summary>
        /// Returns one employee's sums for each date in the inclusive interval, keyed by calculated
        /// date.
        /// </summary>
        public Dictionary<DateTime, AmlAccumulatedSumsCargo> GetAmlAccumulatedSumsForEmployeesBetweenDates(int employeeId, DateTimeInterval dates, ITransactionHelper transaction)
        {
            var weaSumsSelectList = ConstructWeaSumsSelectList();
            var amlAccSums = DapperHelper.Query<AmlAccumulatedSumsCargo>(
                $"SELECT {weaSumsSelectList} FROM aml_accumulated_sums WHERE employee_id = @employeeId AND calculated_date BETWEEN {DataHelper.GetParameterName("Start")} AND {DataHelper.GetParameterName("End")} ORDER BY calculated_date", 
                new { employeeId = employeeId, Start = dates.Start, End = dates.End }, transaction);
            // Rows come back ordered by date and are stored through the indexer. If two rows share
            // a date, for example from two positions, the one read last replaces the earlier one
            // instead of raising a duplicate-key error.
            var calculatedResults = new Dictionary<DateTime, AmlAccumulatedSumsCargo>();
            foreach (var amlAccSum in amlAccSums)
            {
                calculatedResults[amlAccSum.CalculatedDate] = amlAccSum;

            }
            return calculatedResults;
        }

        /// <summary>
        /// Like the interval query, but limited to rows written under one setup_id and open-ended
        /// from startDate onward, inclusive.
        /// </summary>
        public Dictionary<DateTime, AmlAccumulatedSumsCargo> GetAmlAccumulatedSumsForEmployeesBetweenDatesForSetup(int employeeId, int setupId, DateTime startDate, ITransactionHelper transaction)
        {
            var weaSumsSelectList = ConstructWeaSumsSelectList();
            var amlAccSums = DapperHelper.Query<AmlAccumulatedSumsCargo>(
            $@"SELECT {weaSumsSelectList} FROM aml_accumulated_sums WHERE
                employee_id = @employeeId 
                AND setup_id = @setupId 
                AND calculated_date >= @startDate ORDER BY calculated_date",
                new { employeeId, setupId, startDate }, transaction);
            var calculatedResults = new Dictionary<DateTime, AmlAccumulatedSumsCargo>();
            foreach (var amlAccSum in amlAccSums)
            {
                calculatedResults[amlAccSum.CalculatedDate] = amlAccSum;
            }
            return calculatedResults;
        }

        /// <summary>
        /// Returns, for each employee, the sums row from that employee's most recent
        /// calculated_date.
        /// </summary>
        public Dictionary<int, AmlAccumulatedSumsCargo> GetLatestCalculatedAmlResultsForEmployees(List<int> employeeIdList, ITransactionHelper transaction)
        {
            // With a null or empty list the extra condition stays empty, so the query covers every
            // employee in the table.
            string selectIdsInList = string.Empty;
            if (!employeeIdList.IsNullOrEmpty())
            {
                selectIdsInList = "AND (" + SQLHelper.ExpandInClause("employee_id IN ({0})", employeeIdList) + ")";
            }
            var weaSumsSelectList = ConstructWeaSumsSelectList();
            // The correlated subquery finds the maximum calculated_date per employee, and the
            // outer query keeps only rows on that date. The employee filter is appended after it
            // with a leading AND.
            var amlAccSums = DapperHelper.Query<AmlAccumulatedSumsCargo>($@"SELECT {weaSumsSelectList} FROM aml_accumulated_sums a WHERE
                                  calculated_date=(SELECT Max(calculated_date) FROM aml_accumulated_sums aas
                                  WHERE aas.employee_id=a.employee_id) {selectIdsInList}", transaction).AsList();
            // Keyed by employee id, so each employee must have exactly one row on its latest date
            // for ToDictionary to succeed.
            return amlAccSums.ToDictionary(x => x.EmployeeId, x => x);
        }

        /// <summary>
        /// Inserts each sums row as its own INSERT statement in the caller's transaction, so a
        /// failure on any row leaves the rollback decision to the caller.
        /// </summary>
        public void SaveNewAmlAccumulatedSums(IEnumerable<AmlAccumulatedSumsCargo> amlResults, ITransactionHelper transaction)
        {
            // Count() enumerates the input once. The foreach below enumerates it again, so a
            // lazily built sequence is evaluated twice.
            var amlResultsCount = amlResults.Count();
            // A batch of more than 1000 rows is rejected before any row is written. Exactly 1000
            // is still accepted.
            if(amlResultsCount > 1000)
            {
                throw new SupportLibrary.Exceptions.WinTidApplicationException($"InsertAmlAccumulatedSumsAsList is limited to 1000 rows. Please ensure it is not called with more. Was called with {amlResultsCount} entries.");
            }
           
            // The column list and the VALUES list are matched by position, so adding or moving a
            // column means changing both lists and the parameter object below in step.
            var sql = @"INSERT INTO aml_accumulated_sums
            (position_id,employee_id,calculated_date,is_future_sum,overtime_today,overtime_current_week,overtime_cur_week_stipulated,overtime_4_weeks,overtime_26_weeks,
            overtime_52_weeks,violation_overtime_1wk,violation_overtime_4wk,violation_overtime_26wk,violation_overtime_52wk,workhours_today,workhours_current_week,workhours_8wk_avg_actual,
            workhours_8wk_avg_stipulated,violation_workhours_today,violation_workhours_week,violation_wrkh_week_stipulated,violation_rest_day,violation_rest_day_hours,violation_rest_week,violation_rest_week_hours,
            workhours_26wk_avg, workhours_26wk_avg_stipulated,workhours_52wk_avg,workhours_52wk_avg_stipulated,violation_26wk_avg,violation_52wk_avg,violation_workhours_8wk_avg,setup_id)
            VALUES (" + DataHelper.GetParameterName("PositionId") + "," + DataHelper.GetParameterName("EmployeeId") + "," +
                        DataHelper.GetParameterName("CalculatedDate") + "," + DataHelper.GetParameterName("IsFutureSum") + "," + DataHelper.GetParameterName("OvertimeToday") + "," +
                        DataHelper.GetParameterName("OvertimeCurrentWeek") + "," + DataHelper.GetParameterName("OvertimeCurrentWeekStipulated") + "," + DataHelper.GetParameterName("Overtime4Weeks") + "," + DataHelper.GetParameterName("Overtime26Weeks") + "," +
                        DataHelper.GetParameterName("Overtime52Weeks") + "," + DataHelper.GetParameterName("ViolationOvertime1Week") + "," + DataHelper.GetParameterName("ViolationOvertime4Weeks") + "," + DataHelper.GetParameterName("ViolationOvertime26Weeks") + "," +
                        DataHelper.GetParameterName("ViolationOvertime52Weeks") + "," + DataHelper.GetParameterName("WorkhoursToday") + "," + DataHelper.GetParameterName("WorkhoursCurrentWeek") + "," +
                        DataHelper.GetParameterName("Workhours8WeeksAverageActual") + "," + DataHelper.GetParameterName("Workhours8WeeksAverageStipulated") + "," + DataHelper.GetParameterName("ViolationWorkhoursToday") + "," + DataHelper.GetParameterName("ViolationWorkhoursWeek") + "," +
                        DataHelper.GetParameterName("ViolationWorkhoursWeekStipulated") + "," + DataHelper.GetParameterName("ViolationRestDay") + "," + DataHelper.GetParameterName("ViolationRestDayHours") + "," + DataHelper.GetParameterName("ViolationRestWeek") + "," +
                        DataHelper.GetParameterName("ViolationRestWeekHours") + "," + DataHelper.GetParameterName("Workhours26WeeksAverage") + "," + DataHelper.GetParameterName("Workhours26WeeksAverageStipulated") + "," + DataHelper.GetParameterName("Workhours52WeeksAverage") + "," + DataHelper.GetParameterName("Workhours52WeeksAverageStipulated") + "," +
                        DataHelper.GetParameterName("Violation26WeeksAverage") + "," + DataHelper.GetParameterName("Violation52WeeksAverage") + "," + DataHelper.GetParameterName("ViolationWorkhours8WeeksAverage") + "," + DataHelper.GetParameterName("SetupId") + ")";

            // Every parameter name in the VALUES list must have a member with the same name in
            // this anonymous object, otherwise the statement fails at execution.
            foreach (var amlResult in amlResults)
            {
                var dyn = new DynamicParameters(new
                {
                    PositionId = amlResult.PositionId,
                    EmployeeId = amlResult.EmployeeId,
                    CalculatedDate = amlResult.CalculatedDate,
                    IsFutureSum = amlResult.IsFutureSum,
                    OvertimeToday = amlResult.OvertimeToday,
                    OvertimeCurrentWeek = amlResult.OvertimeCurrentWeek,
                    OvertimeCurrentWeekStipulated = amlResult.OvertimeCurrentWeekStipulated,
                    Overtime4Weeks = amlResult.Overtime4Weeks,
                    Overtime26Weeks = amlResult.Overtime26Weeks,
                    Overtime52Weeks = amlResult.Overtime52Weeks,
                    ViolationOvertime1Week = amlResult.ViolationOvertime1Week,
                    ViolationOvertime4Weeks = amlResult.ViolationOvertime4Weeks,
                    ViolationOvertime26Weeks = amlResult.ViolationOvertime26Weeks,
                    ViolationOvertime52Weeks = amlResult.ViolationOvertime52Weeks,
                    WorkhoursToday = amlResult.WorkhoursToday,
                    WorkhoursCurrentWeek = amlResult.WorkhoursCurrentWeek,
                    Workhours8WeeksAverageActual = amlResult.Workhours8WeeksAverageActual,
                    Workhours8WeeksAverageStipulated = amlResult.Workhours8WeeksAverageStipulated,
                    ViolationWorkhoursToday = amlResult.ViolationWorkhoursToday,
                    ViolationWorkhoursWeek = amlResult.ViolationWorkhoursWeek,
                    ViolationWorkhoursWeekStipulated = amlResult.ViolationWorkhoursWeekStipulated,
                    ViolationRestDay = amlResult.ViolationRestDay,
                    ViolationRestDayHours = amlResult.ViolationRestDayHours,
                    ViolationRestWeek = amlResult.ViolationRestWeek,
                    ViolationRestWeekHours = amlResult.ViolationRestWeekHours,
                    Workhours26WeeksAverage = amlResult.Workhours26WeeksAverage,
                    Workhours26WeeksAverageStipulated = amlResult.Workhours26WeeksAverageStipulated,
                    Workhours52WeeksAverage = amlResult.Workhours52WeeksAverage,
                    Workhours52WeeksAverageStipulated = amlResult.Workhours52WeeksAverageStipulated,
                    Violation26WeeksAverage = amlResult.Violation26WeeksAverage,
                    Violation52WeeksAverage = amlResult.Violation52WeeksAverage,
                    ViolationWorkhours8WeeksAverage = amlResult.ViolationWorkhours8WeeksAverage,
                    SetupId = amlResult.SetupId
                });
                // Runs the same SQL text once per row with that row's parameters.
                DapperHelper.Execute(sql, dyn, transaction);
            }
        }

        /// <summary>
        /// Returns the single setup assignment in force for the employee on the date, or the type's
        /// default when none covers it. A row covers the date when from_date is on or before it and
        /// to_date is either NULL or on or after it.
        /// </summary>
        public Cargo.AML.EmployeeAMLSetupCargo GetCurrentEmployeeAmlSetup(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            var amlSetupSelectList = ConstructEmployeeAmlSetupSelectList();
            // The ORDER BY puts rows that have a to_date before open-ended rows, then the latest
            // from_date, then the highest id. For example, with an open setup from January and a
            // setup running from March 1 to March 31, the date March 15 picks the March setup.
            var setup = DapperHelper.QuerySingleOrDefault<Cargo.AML.EmployeeAMLSetupCargo>(
           $@"SELECT TOP 1 {amlSetupSelectList}
            FROM employee_aml_setup
            WHERE employee_id = @employeeId
              AND from_date <= @date
              AND (to_date IS NULL OR to_date >= @date)
            ORDER BY
              CASE WHEN to_date IS NULL THEN 1 ELSE 0 END,
              from_date DESC,
              employee_aml_setup_id DESC",
                new { employeeId = employeeId, date },
                transaction
            );
            return setup;
        }

        /// <summary>
        /// Takes position ids but groups the result by employee id, so several positions of one
        /// employee share one entry.
        /// </summary>
        public Dictionary<int, List<Cargo.AML.EmployeeAMLSetupCargo>> GetCurrentAmlSetupsForEmployees(List<long> positionIds, DateTime date, ITransactionHelper transaction)
        {
            var results = new List<Cargo.AML.EmployeeAMLSetupCargo>();
            // The helper is disposed when the using block ends, and the query runs inside the
            // block, so the IN expression it produced is only valid for that query.
            using (var sqlINPartHelper = new SqlInPartHelper(transaction, batchSize: 200, inlineParameterThreshold: 1000, callingMethodName: "GetCurrentAmlSetupsForEmployees"))
            {
                // The same expression is placed in both halves of the UNION.
                var inExpression = sqlINPartHelper.GetInPart(positionIds, "ep.position_id");

                // get setups where from date is before date and to date is null, or the date is between from and to date
                // latest from-date first
                var amlSetupSelectList = ConstructEmployeeAmlSetupSelectList();
                // The first branch keeps each employee's rows whose from_date is the latest
                // from_date on or before the date; it does not check to_date. The second branch
                // keeps rows whose inclusive from/to range contains the date, and since BETWEEN
                // against a NULL to_date is never true, it only matches closed rows. UNION removes
                // rows that both branches return, including repeats caused by joining several
                // positions of one employee.
                results = DapperHelper.Query<Cargo.AML.EmployeeAMLSetupCargo>(
                    $@"SELECT {amlSetupSelectList} FROM employee_aml_setup
                    JOIN employee_position ep ON ep.employee_id = employee_aml_setup.employee_id WHERE ({inExpression})
                    AND from_date = (SELECT Max(eas.from_date) FROM employee_aml_setup eas WHERE eas.from_date <= @date AND
                    eas.employee_id = employee_aml_setup.employee_id) AND ep.deleted = 0
                    UNION
                    SELECT {amlSetupSelectList} FROM employee_aml_setup
                    JOIN employee_position ep ON ep.employee_id = employee_aml_setup.employee_id WHERE ({inExpression})
                    AND @date BETWEEN from_date AND to_date AND ep.deleted = 0",
                   new { date }, transaction).AsList();
            }

            // An employee can end up with more than one setup in its list when the two branches
            // return different rows.
            return results.GroupBy(item => item.EmployeeId).ToDictionary(group => group.Key, group => group.Select(item => item).ToList());
        }

        /// <summary>
        /// Returns every setup assignment per employee, with no date filter. A null or empty list
        /// returns assignments for all employees.
        /// </summary>
        public Dictionary<int, List<Cargo.AML.EmployeeAMLSetupCargo>> ListAmlSetupAssignmentsForEmployeeIds(List<int> employeeIds, ITransactionHelper transaction)
        {
            var employeeSqlExpression = string.Empty;
            if (!employeeIds.IsNullOrEmpty())
            {
                string employeeExpandedInClause = SQLHelper.ExpandInClause("employee_id IN ({0})", employeeIds);
                employeeSqlExpression = $"WHERE ({employeeExpandedInClause})";
            }

            var amlSetupSelectList = ConstructEmployeeAmlSetupSelectList();
            // ORDER BY from_date, together with GroupBy keeping the source order inside each
            // group, gives each employee's list in ascending from_date order.
            var results = DapperHelper.Query<Cargo.AML.EmployeeAMLSetupCargo>($"SELECT {amlSetupSelectList} FROM employee_aml_setup {employeeSqlExpression} ORDER BY from_date", transaction)
                .AsList();

            return results.GroupBy(item => item.EmployeeId)
                .ToDictionary(group => group.Key, group => group.Select(item => item).ToList());
        }

        /// <summary>
        /// Removes the employee's sums from the date onward, inclusive, across all of the
        /// employee's positions.
        /// </summary>
        public void DeleteAmlCalculatedSums(int employeeId, DateTime date, ITransactionHelper t)
        {
            DapperHelper.Execute(
                $@"
                    DELETE FROM aml_accumulated_sums
                    WHERE employee_id = {DataHelper.GetParameterName("employeeId")} AND calculated_date >= {DataHelper.GetParameterName("date")}", new { employeeId = employeeId, date = date }, t);
        }

        /// <summary>
        /// Removes one position's sums between the two dates, with both ends included.
        /// </summary>
        public void DeleteAmlCalculatedSumsByPositionId(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper t)
        {
            DapperHelper.Execute(
                $@"
                    DELETE FROM aml_accumulated_sums
                    WHERE position_id = {DataHelper.GetParameterName("positionId")}
                        AND calculated_date BETWEEN {DataHelper.GetParameterName("fromDate")}
                            AND {DataHelper.GetParameterName("toDate")}", new { positionId = positionId, fromDate = fromDate, toDate = toDate }, t);
        }

        /// <summary>
        /// Removes every stored sums row for the employee, whatever its position or date.
        /// </summary>
        public void DeleteAllAmlCalculatedSums(int employeeId, ITransactionHelper t)
        {
            DapperHelper.Execute($"DELETE FROM aml_accumulated_sums WHERE employee_id = {DataHelper.GetParameterName("employeeId")}", new { employeeId = employeeId, }, t);
        }

        /// <summary>
        /// Removes every stored sums row for the position, whatever its date.
        /// </summary>
        public void DeleteAllAmlCalculatedSumsByPosition(long positionId, ITransactionHelper transaction)
        {
            DapperHelper.Execute($"DELETE FROM aml_accumulated_sums WHERE position_id = {DataHelper.GetParameterName("positionId")}", new { positionId }, transaction);
        }

        /// <summary>
        /// The EXISTS test is per employee. Once any row of an employee carries this setup_id, all
        /// of that employee's sums rows are deleted, including rows that carry other setup ids.
        /// </summary>
        public void DeleteAmlSumsBySetupId(int setupId, ITransactionHelper transaction)
        {
            DapperHelper.Execute($@"DELETE FROM aml_accumulated_sums WHERE EXISTS
                (SELECT * FROM aml_accumulated_sums aac WHERE aac.setup_id={DataHelper.GetParameterName("setupId")}
                AND aac.employee_id=aml_accumulated_sums.employee_id)", new { setupId }, transaction);
        }

        /// <summary>
        /// For each employee, returns the earliest day that is not marked as AML-calculated and
        /// lies on or after the position's first calculated day. The result is grouped per employee
        /// across that employee's non-deleted positions.
        /// </summary>
        public Dictionary<int, DateTime> FindFirstDayNotAmlCalculatedForEachEmployeeInList(List<int> employeeIds, ITransactionHelper transaction)
        {
            var employeeInClause = "";
            // The employee filter ends in AND so it can sit at the start of the conditions that
            // follow. A null or empty list leaves it out and covers all employees.
            if(!employeeIds.IsNullOrEmpty())
            {
                var employeeIdsInClause = SQLHelper.ExpandInClause("ep.employee_id IN ({0})", employeeIds);
                employeeInClause = $"({employeeIdsInClause}) AND";
            }
        
            // A position with no calculated day makes the subquery yield NULL, and "dato >= NULL"
            // is never true, so that position adds nothing. For example, calculated days from
            // March 1 and a gap on March 10 return March 10. Dapper maps the two unnamed result
            // columns to the tuple by position.
            return DapperHelper.Query<(int employee_id, DateTime date)>(
                $@"
        SELECT ep.employee_id, Min(ad.dato)  FROM ansatt_dato ad JOIN employee_position ep ON ad.ansatt_nr = ep.position_id AND
             {employeeInClause} (aml_is_calculated=0 OR aml_is_calculated IS NULL) AND dato >= (SELECT Min(dato) FROM ansatt_dato ad2 WHERE aml_is_calculated=1 AND ad2.ansatt_nr= ep.position_id) AND ep.deleted = 0 GROUP BY ep.employee_id", transaction
                ).ToDictionary(x => x.employee_id, x => x.date);
        }

        /// <summary>
        /// Returns the first date which has not been calculated for AML for any employee-position.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public DateTime FindFirstDayNotAmlCalculated(ITransactionHelper transaction)
        {
            // Both bounds are today, so only employees employed today count: their start date is
            // on or before today and their end date is either empty or on or after today.
            DateTime startDate = DateTime.Today.Date;
            DateTime endDate = DateTime.Today.Date;
            // Returns the earliest day that is neither calculated nor marked ansatt_dato_godkjent,
            // across all non-deleted positions of those employees. Employee id -999 is excluded.
            return DapperHelper.ExecuteScalar<DateTime>($@"SELECT min(ad.dato) earliest_not_calculated_date FROM ansatt_dato ad JOIN employee_position ep ON ad.ansatt_nr=ep.position_id JOIN employee e ON ep.employee_id=e.employee_id
                                WHERE (e.employee_end_date IS NULL OR e.employee_end_date>={DataHelper.GetParameterName("startDate")}) AND e.employee_start_date<={DataHelper.GetParameterName("endDate")} AND e.employee_id<>-999 AND aml_is_calculated=0 AND ansatt_dato_godkjent=0 and ep.deleted = 0", new { startDate, endDate }, transaction);
        }

        //exempt_from_wea_rest_violation
        public List<Cargo.RegistreringCargo> ListInAndOutRegistrationsBetweenDates(List<long> positionsList, DateTimeInterval datoer, ITransactionHelper transaction)
        {
            // Positions are matched on ansatt_nr, the same key that ansatt_dato uses for
            // positions.
            var expandedInClausePositions = SQLHelper.ExpandInClause("ansatt_nr IN({0})", positionsList);
            var registrationsSelectList = ConstructRegistrationsSelectList();
            // The inner joins drop any registration whose absence code or overtime code has no
            // matching row, and the filter keeps only overtime codes where
            // exempt_from_wea_rest_violation is 0. The REGTYPE_INN and REGTYPE_UT types always
            // qualify. The two absence types only qualify when stemp_fravaerskode is above zero.
            var sql = $@"SELECT {registrationsSelectList} FROM stemplinger JOIN fravaerskode ON fravaerskode.fravaerskode_nr=stemplinger.stemp_fravaerskode 
            JOIN overtidskode ON overtidskode.overtidskode_nr = stemplinger.stemp_ot_kode 
            WHERE ({expandedInClausePositions}) AND dato BETWEEN {DataHelper.GetParameterName("Start")} AND {DataHelper.GetParameterName("End")} AND overtidskode.exempt_from_wea_rest_violation=0 AND (
                stempling_type IN({DataHelper.GetParameterName("REGTYPE_INN")}, {DataHelper.GetParameterName("REGTYPE_UT")}) OR (stemplinger.stemp_fravaerskode > 0
                AND stempling_type IN({DataHelper.GetParameterName("REGTYPE_FRAVAER_INN")}, {DataHelper.GetParameterName("REGTYPE_FRAVAER_UT")}))
            )
            ORDER BY stemp_dato_tid";

            // The registration type values are passed as parameters, and their member names must
            // match the GetParameterName calls in the SQL.
            var dynParams = new DynamicParameters(new
            {
                Start = datoer.Start,
                End = datoer.End,
                //registreringstyper
                REGTYPE_INN = "B1",
                REGTYPE_UT = "B2",
                REGTYPE_FRAVAER_UT = "B4", 
                REGTYPE_FRAVAER_INN = "B5"
            });

            // The rows come back in stemp_dato_tid order, so callers receive the registrations in
            // time order.
            return DapperHelper.Query<Cargo.RegistreringCargo>(sql, dynParams, transaction).AsList();
        }

        /// <summary>
        /// Marks every ansatt_dato row of the listed positions between the two dates, both
        /// included, as calculated. The FindFirstDayNotAmlCalculated methods then skip these days.
        /// </summary>
        public void SetAmlIsCalculated(List<long> positionIdList, DateTime from, DateTime to, ITransactionHelper transaction)
        {
            var positionInClause = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionIdList);
            DapperHelper.Execute($"UPDATE ansatt_dato SET aml_is_calculated=1 WHERE ({positionInClause}) AND dato BETWEEN {DataHelper.GetParameterName("from")} AND {DataHelper.GetParameterName("to")}", new { from, to }, transaction);
        }

        /// <summary>
        /// Moves stored sums from one position to another within the inclusive date range. Rows
        /// outside the range keep the old position id.
        /// </summary>
        public void UpdatePositionIdOnCalculatedSums(long oldPosition, long newPosition, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            DapperHelper.Execute($@"UPDATE aml_accumulated_sums SET position_id={DataHelper.GetParameterName("newPosition")} WHERE position_id={DataHelper.GetParameterName("oldPosition")} AND calculated_date BETWEEN {DataHelper.GetParameterName("startDate")} AND {DataHelper.GetParameterName("endDate")}", new { newPosition, oldPosition, startDate, endDate }, transaction);
        }

        // Used to set the aml_is_calculated flag to false when applying the default setup to days before the new setup
        public void SetAmlNotCalculatedForEmployeesWhoUseDefaultSetup(DateTime setupStartDate, ITransactionHelper transaction)
        {
            // Only days dated before the setup start date are reset. Positions whose employee
            // has any setup row are skipped.
            DapperHelper.Execute($@"UPDATE ansatt_dato SET aml_is_calculated=0 WHERE dato<{ DataHelper.GetParameterName("setupStartDate")}
                AND NOT EXISTS(SELECT * FROM employee_position JOIN employee ON employee_position.employee_id=employee.employee_id
                JOIN employee_aml_setup ON employee_aml_setup.employee_id=employee.employee_id
                WHERE employee_position.position_id=ansatt_dato.ansatt_nr AND employee_position.deleted=0)", new { setupStartDate }, transaction);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The aliases must equal the property names of AmlAccumulatedSumsCargo, because that is
        /// how Dapper fills the cargo. The columns are unqualified, so the list only works where
        /// aml_accumulated_sums is the sole table that has these names.
        /// </summary>
        private string ConstructWeaSumsSelectList()
        {
            return @"employee_id AS EmployeeId,
                                position_id AS PositionId,
                                calculated_date AS CalculatedDate,
                                is_future_sum AS IsFutureSum,
                                overtime_today AS OvertimeToday,
                                overtime_current_week AS OvertimeCurrentWeek,
                                overtime_cur_week_stipulated AS OvertimeCurrentWeekStipulated,
                                overtime_4_weeks AS Overtime4Weeks,
                                overtime_26_weeks AS Overtime26Weeks,
                                overtime_52_weeks AS Overtime52Weeks,
                                violation_overtime_1wk AS ViolationOvertime1Week,
                                violation_overtime_4wk AS ViolationOvertime4Weeks,
                                violation_overtime_26wk AS ViolationOvertime26Weeks,
                                violation_overtime_52wk AS ViolationOvertime52Weeks,
                                workhours_today AS WorkhoursToday,
                                workhours_current_week AS WorkhoursCurrentWeek,
                                workhours_8wk_avg_actual AS Workhours8WeeksAverageActual,
                                workhours_8wk_avg_stipulated AS Workhours8WeeksAverageStipulated,
                                violation_workhours_today AS ViolationWorkhoursToday,
                                violation_workhours_week AS ViolationWorkhoursWeek,
                                violation_wrkh_week_stipulated AS ViolationWorkhoursWeekStipulated,
                                violation_rest_day AS ViolationRestDay,
                                violation_rest_day_hours AS ViolationRestDayHours,
                                violation_rest_week AS ViolationRestWeek,
                                violation_rest_week_hours AS ViolationRestWeekHours,
                                workhours_26wk_avg AS Workhours26WeeksAverage,
                                workhours_26wk_avg_stipulated AS Workhours26WeeksAverageStipulated,
                                workhours_52wk_avg AS Workhours52WeeksAverage,
                                workhours_52wk_avg_stipulated AS Workhours52WeeksAverageStipulated,
                                violation_26wk_avg AS Violation26WeeksAverage,
                                violation_52wk_avg AS Violation52WeeksAverage,
                                violation_workhours_8wk_avg AS ViolationWorkhours8WeeksAverage,
                                setup_id AS SetupId";
        }

        /// <summary>
        /// The aliases map the stemplinger columns onto RegistreringCargo by name. The Time alias
        /// is quoted in brackets so it is read as a plain name.
        /// </summary>
        private string ConstructRegistrationsSelectList()
        {
            return @"sekvensnummer AS Sekvensnummer,
                                ansatt_nr AS PositionId,
                                dato AS Dato,
                                tid AS [Time],
                                stemp_versjon AS StempVersjon,
                                flagg AS Flagg,
                                stempling_error_kode AS StemplingErrorKode,
                                bpa_mode AS BpaMode,
                                stempling_type AS RegistrationType,
                                bpa_ci AS BpaCi,
                                bruker_id AS UserId,
                                opprettet AS CreatedDate,
                                stemp_kode AS StempKode,
                                stemp_pfelt1 AS StempPfelt1,
                                stemp_pfelt2 AS StempPfelt2,
                                stemp_pfelt3 AS StempPfelt3,
                                stemp_pfelt4 AS StempPfelt4,
                                stemp_pfelt5 AS StempPfelt5,
                                stemp_skift_nr AS StempSkiftNr,
                                stemp_del_nr AS StempDelNr,
                                stemp_del_antall AS RegistrationExtraQuantity,
                                stemp_antall AS RegistrationQuantity,
                                stemp_vrak AS RegistrationDefects,
                                terminal AS Terminal,
                                stemp_fravaerskode AS RegistrationAbsenceCode,
                                stemp_ot_kode AS RegistrationOvertimeCode,
                                stemp_retur_dato AS RegistrationReturnDate,
                                stemp_retur_tid AS RegistrationReturnTime,
                                stemp_kjaernetid AS CoreTime,
                                stemplet_dato AS RegistrationDate,
                                stemp_tid_regnes_som AS RegistrationTimeCountedAs,
                                stemp_jobb_nr AS RegistrationJobId,
                                alarm_identifikasjon AS AlarmIdentifikasjon,
                                stemp_dato_regnes_som AS RegistrationDateCountedAs,
                                stemp_ksted_nr AS RegistrationCostCenterId,
                                stemp_dato_tid AS RegistrationDateAndTime,
                                dato_regnes_som AS DateCountedAs,
                                stempling_begrunnelse AS RegistrationReason";
        }

        /// <summary>
        /// The columns are qualified with the table name because the setup queries join
        /// employee_position, which also has an employee_id column. Without the qualifier, the
        /// column names would be ambiguous.
        /// </summary>
        private static string ConstructEmployeeAmlSetupSelectList()
        {
            return @"employee_aml_setup.employee_aml_setup_id AS EmployeeAmlSetupId,
                                employee_aml_setup.aml_setup_id AS AMLSetupId,
                                employee_aml_setup.employee_id AS EmployeeId,
                                employee_aml_setup.from_date AS SetupFromDate,
                                employee_aml_setup.to_date AS SetupToDate";
        }
    }
    #endregion
}
