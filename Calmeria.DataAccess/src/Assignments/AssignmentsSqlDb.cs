/*
 * Reads and changes a user's position assignments, unwanted positions and department assignments,
 * using SQL tables and the position_assignments_calc table functions. Most methods build SQL text
 * around helper-made parameter names, bind their values, and run the statement on the caller's
 * transaction or, when that is null, through the helper alone, closing any opened reader in a
 * finally block. Reading methods turn rows into cargo objects, usually keyed by position id, and
 * ReadAssignmentsFromDb merges rows that repeat a position so that write access wins. The
 * BatchInsert writers lower-case user ids, and one static Log field serves every method for entry,
 * exit and failure tracing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Sikkerhet;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.Assignments
{
    /// <summary>
    /// Holds no instance fields; the only field is the static Log. BatchInsert, which the insert
    /// methods call, is not declared here and comes from the AbstractDataAccess hierarchy.
    /// </summary>
    public class AssignmentsSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Builds full EmployeeAssignmentCargo objects from the ansatt table rather than from
        /// employee and employee_position, so the reader maps the ansatt column names. The only
        /// bound value is the user id under userId0, which the NOT IN subquery passes to
        /// position_assignments_calc. ListResignedAssignedPositionsForUser repeats the same
        /// read-and-build loop, so a column change here usually needs the same change there.
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList ListNotAssignedPositionsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            // The returned container is created up front, so a user with no unassigned positions
            // gets an empty collection rather than null.
            var positions = new EmployeeAssignmentCargoDictionaryList();

            // dr starts as null so that the finally block can tell whether ExecuteReader ever
            // returned a reader. If that call throws, there is nothing to close.
            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Lists positions that are absent from the user's calculated assignments. The rows are
            // built with deleted and read_only forced to 0.
            string sql = @"
            SELECT DISTINCT
            ansatt.external_position_id, ansatt.position_correlation_id,
            employee_id, ansatt_lonnsnummer, lonnsarttabell_nr, external_employee_id, ansatt_nr,external_employee_id,avdeling_nr,ansatt_fornavn,
            ansatt_etternavn,ansatt_kort,
            epostadresse, prosjektoppsett_id, ansatt_fra_dato, ansatt_til_dato, ansatt_fodsels_dato, firma_nr, ansatt_fast_jobb,
            description, ansatt_person_nr, ansatt_oppsettID, phone, employee_start_date, employee_end_date, hourly_wage,
            pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr, 0 as deleted, 0 as read_only, ansatt_deltidsprosent AS WorkingPercentage,
            primary_position
            FROM ansatt
            WHERE ansatt_nr NOT IN (SELECT position_id FROM position_assignments_calc(" + DataHelper.GetParameterName("userId0") + "))";

            try
            {
                List<IDataParameter> values = new List<IDataParameter> { DataHelper.GetUserIdParam("userId0", userId) };

                string query = sql;

                // A null transaction selects the overload without one. Otherwise the statement
                // runs inside the caller's transaction. Both branches pass the same text and
                // parameters, and every reader and writer in the class repeats this pattern.
                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                }

                // The reader wrapper is created once over dr, and its properties are read after
                // each dr.Read() moves to the next row. It therefore has to be built after
                // ExecuteReader and read only inside the loop.
                var posReader = new EmployeeAssignmentCargoReader(dr);
                while (dr.Read())
                {
                    // The constructor is positional. LastName comes before FirstName, and the last
                    // argument is the constant true. Three methods build this same argument list,
                    // so a change to EmployeeAssignmentCargo's constructor must be repeated in
                    // each of them.
                    var pos = new EmployeeAssignmentCargo(
                        posReader.ExternalPositionId, posReader.CorrelationId, posReader.EmployeeId, posReader.WageGroupId, posReader.SalaryId, posReader.ExternalEmployeeId,
                        posReader.PositionId, posReader.LastName, posReader.FirstName, posReader.DepartmentNr, posReader.PositionsCardNr, posReader.Email,
                        posReader.ProjectSetupId, posReader.PositionStartDate, posReader.PositionsEndDate, posReader.EmployeesBirthday, posReader.CompanyNr,
                        posReader.DefaultJob, posReader.Description, posReader.SocialSecurityNumber, posReader.PositionsApplicationSetupId, posReader.EmployeeStartDate,
                        posReader.EmployeeEndDate, posReader.Phone, posReader.HourlyWage, posReader.Pfield1Nr, posReader.Pfield2Nr,
                        posReader.Pfield3Nr, posReader.Pfield4Nr, posReader.PField5Nr, posReader.IsDeleted, posReader.ReadOnly, posReader.WorkingPercentage,
                        posReader.IsPrimaryPosition, true);
                    // positions is keyed by position id. DISTINCT keeps identical rows from
                    // reaching this point twice.
                    positions.Add(posReader.PositionId, pos);
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and then rethrown with a bare throw, which keeps the
                // original stack trace. The finally block still closes the reader afterwards.
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            // Reached only on success. An exception leaves through the rethrow before this exit
            // trace is written.
            Log.TraceExit(positions);
            return positions;
        }

        /// <summary>
        /// Returns assigned positions from ansatt whose ansatt_til_dato lies before fromDate.
        /// read_only comes from the calc function, so writable and read-only assignments both
        /// appear with their real flag. A null ansatt_til_dato never satisfies the &lt; comparison,
        /// so positions without an end date are left out. For example, with fromDate at the start
        /// of the current month, a position that ended last month is listed and one ending next
        /// month is not.
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList ListResignedAssignedPositionsForUser(string userId, DateTime fromDate, ITransactionHelper transaction)
        {
            var positions = new EmployeeAssignmentCargoDictionaryList();
            Log.TraceEntry(userId, transaction);
            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Assigned positions whose ansatt_til_dato falls before fromDate. The position dates
            // are also aliased as the employee start and end dates.
            string sql = @"
        SELECT DISTINCT external_position_id, position_correlation_id, ansatt.employee_id, ansatt_lonnsnummer, lonnsarttabell_nr,
        external_employee_id, ansatt_nr,external_employee_id,avdeling_nr,ansatt_fornavn,ansatt_etternavn,ansatt_kort,epostadresse,
        prosjektoppsett_id, ansatt_fra_dato, ansatt_til_dato, ansatt_fra_dato as employee_start_date, ansatt_til_dato as employee_end_date,
        ansatt_fodsels_dato, firma_nr, ansatt_fast_jobb, description, ansatt_person_nr, ansatt_oppsettID, phone, hourly_wage,
        pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr, 0 as deleted, pac.read_only, ansatt_deltidsprosent AS WorkingPercentage,
        primary_position
        FROM ansatt
        INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") pac ON ansatt.ansatt_nr = pac.position_id
        WHERE ansatt_til_dato < " + DataHelper.GetParameterName("fromDate") + " ";

            try
            {
                // The user id and the formatted date are the two bound values. They match the
                // userId0 and fromDate names built into the SQL above.
                List<IDataParameter> values = new List<IDataParameter> { DataHelper.GetUserIdParam("userId0", userId) };
                // The date goes through the helper's database date format before binding.
                values.Add(DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)));

                string query = sql;

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                }

                // Rows are read with the same ansatt-based reader and constructor as in
                // ListNotAssignedPositionsForUser. Here deleted is forced to 0, while read_only
                // comes from the row.
                var posReader = new EmployeeAssignmentCargoReader(dr);
                while (dr.Read())
                {
                    var pos = new EmployeeAssignmentCargo(
                        posReader.ExternalPositionId, posReader.CorrelationId, posReader.EmployeeId, posReader.WageGroupId, posReader.SalaryId, posReader.ExternalEmployeeId,
                        posReader.PositionId, posReader.LastName, posReader.FirstName, posReader.DepartmentNr, posReader.PositionsCardNr, posReader.Email,
                        posReader.ProjectSetupId, posReader.PositionStartDate, posReader.PositionsEndDate, posReader.EmployeesBirthday, posReader.CompanyNr,
                        posReader.DefaultJob, posReader.Description, posReader.SocialSecurityNumber, posReader.PositionsApplicationSetupId, posReader.EmployeeStartDate,
                        posReader.EmployeeEndDate, posReader.Phone, posReader.HourlyWage, posReader.Pfield1Nr, posReader.Pfield2Nr,
                        posReader.Pfield3Nr, posReader.Pfield4Nr, posReader.PField5Nr, posReader.IsDeleted, posReader.ReadOnly, posReader.WorkingPercentage,
                        posReader.IsPrimaryPosition, true);
                    positions.Add(posReader.PositionId, pos);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(positions);
            return positions;
        }

        /// <summary>
        /// Returns only the position ids from employee_position that the user's calculated
        /// assignments include, optionally narrowed by department and by an explicit position list.
        /// Neither the SQL nor the loop removes duplicates, so each joined row adds one id. With
        /// departments [3, 4] and positionIds [10], the text ends in WHERE (department clause) AND
        /// (position clause). With only positionIds, it ends in WHERE (position clause).
        /// </summary>
        public List<long> ListPositionIdsOfAssignedEmployees(string userId, List<int> selectedDepartmentIds, ITransactionHelper transaction, List<long> positionIds = null)
        {
            Log.TraceEntry(userId, selectedDepartmentIds, transaction);

            List<long> positions = new List<long>();

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string sql = @"
            SELECT
                ep.position_id AS Id
            FROM employee_position ep
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + ") pac ON ep.position_id = pac.position_id";

            try
            {
                // Only the user id is bound. The department and position ids are written into the
                // SQL text by ExpandInClause below, so values never grows.
                List<IDataParameter> values = new List<IDataParameter> { DataHelper.GetUserIdParam("userId0", userId) };

                string query = sql;
                
                // A null or empty department list means all departments.
                if (selectedDepartmentIds != null && selectedDepartmentIds.Count > 0)
                {
                    query += " WHERE (" + SQLHelper.ExpandInClause("ep.department_id IN ({0})", selectedDepartmentIds) + ")";
                }
                
                // A null positionIds means no position filter at all. An empty non-null list is
                // still passed on to ExpandInClause.
                if (positionIds != null)
                {
                    // Comparing the query with the base sql tells whether a department filter
                    // already added WHERE. If it did, the position filter must join with AND
                    // instead. The position IN list is expanded in chunks of 1000.
                    query += (query == sql ? " WHERE (" : " AND (") + SQLHelper.ExpandInClause("ep.position_id IN ({0})", positionIds, 1000) + ")";
                }

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                }

                // LongIdReader reads the column aliased Id, so the AS Id in the select must stay
                // if the query is changed.
                var posReader = new LongIdReader(dr);
                while (dr.Read())
                {
                    positions.Add(posReader.Id);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(positions);
            return positions;
        }

        /// <summary>
        /// Dapper maps the single position_id column of each row to a long. No DISTINCT is used, so
        /// a position held by two of the given managers appears twice in the result. Other methods
        /// here call position_assignments_calc with one user id. This one reads
        /// position_assignments_calc_all, which carries user_id as a column, so one statement
        /// covers every listed manager.
        /// </summary>
        [Log]
        public List<long> ListAssignedPositionIdsForMultipleManagers(List<string> userIds, ITransactionHelper transaction)
        {
            // Returns writable assignments for several managers at once. A position counts only
            // when it has no named manager, or when that manager is the user's own employee. The
            // LEFT JOIN on avdeling does not filter any rows.
            var query = @"SELECT pa.position_id FROM position_assignments_calc_all pa
                JOIN employee e ON e.username = pa.user_id
                JOIN employee_position ep
                    ON ep.position_id = pa.position_id
                    AND (ep.manager_employee_id IS NULL OR ep.manager_employee_id = e.employee_id)
                LEFT JOIN avdeling a
                    ON a.manager_ansatt_nr = e.employee_id
                    AND ep.department_id = a.avdeling_nr
                WHERE read_only = 0  AND pa.user_id in " + DataHelper.GetParameterName("userIds");

            // userIds is a list, so Dapper expands the single parameter into one parameter per
            // element for the IN clause.
            return DapperHelper.Query<long>(query, new { userIds }, transaction).ToList();
        }

        /// <summary>
        /// Reads position ids from position_assignments_unwanted.
        /// SaveUnwantedPositionAssignmentsForUser fills that table with lower-cased user ids, and
        /// DeleteUnwantedPositionAssignmentsForUser empties it. A user with no rows gets an empty
        /// set.
        /// </summary>
        public HashSet<long> ListUnwantedPositionsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string sql = "SELECT position_id FROM position_assignments_unwanted WHERE user_id = " + DataHelper.GetParameterName("userId0");

            try
            {
                string query = sql;
                List<IDataParameter> values = new List<IDataParameter> { DataHelper.GetUserIdParam("userId0", userId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                }

                var posList = new HashSet<long>();
                while (dr.Read())
                {
                    // A null position_id is mapped to Null2LongMin's placeholder rather than
                    // skipped. The HashSet collapses duplicates.
                    long pos = DataHelper.Null2LongMin(dr[0]);
                    posList.Add(pos);
                }

                // The return sits inside the try, so the finally block closes the reader after the
                // set is complete and before the caller receives it.
                Log.TraceExit(posList);
                return posList;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Returns the user's assigned positions, deleted or not, together with the deleted
        /// positions of employees the user can write to. The result is a set of mini cargos keyed
        /// by position id. The first half of the UNION has no deleted filter, unlike
        /// ListAllUserAssignedPositionsAsMiniCargos, which keeps only p.deleted = 0.
        /// </summary>
        public Dictionary<long, EmployeeAssignmentCargoMini> ListUserAssignedWithDeletedPositionsAsMiniCargos(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            try
            {
                string assignedPositionsQuery = @"
                    SELECT
                        e.employee_id, e.external_employee_id, p.position_id, p.company_id, p.department_id, e.first_name, e.last_name, p.position_start_date,
                        p.position_end_date, e.employee_start_date, e.employee_end_date, p.description, e.email, p.deleted, pac.read_only,
                        p.position_correlation_id
                    FROM employee e
                    JOIN employee_position p ON e.employee_id = p.employee_id
                    JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + ") pac ON pac.position_id = p.position_id";
                // The IN subquery may list an employee once per writable position. IN counts any
                // number of matches as one, so it does not multiply an employee's deleted
                // positions.
                string deletedPositionsQuery = @"
                    SELECT
                        e.employee_id, e.external_employee_id, p.position_id, p.company_id, p.department_id, e.first_name, e.last_name, p.position_start_date,
                        p.position_end_date, e.employee_start_date, e.employee_end_date, p.description, e.email, p.deleted, 0 as read_only,
                        p.position_correlation_id
                    FROM employee e
                    JOIN employee_position p ON e.employee_id = p.employee_id AND p.deleted = 1
                    WHERE p.employee_id IN (
                        SELECT ep2.employee_id FROM employee_position ep2 JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId1") + @") pac2 ON pac2.position_id = ep2.position_id AND
                            pac2.read_only = 0
                    )
	            ";
                // UNION rather than UNION ALL removes exact duplicate rows. The second half also
                // lists deleted positions of every employee with at least one writable assignment,
                // and always reports them as writable (read_only 0). A position from both halves
                // with different read_only values still yields two rows; ReadAssignmentsFromDb
                // merges these.
                string query = assignedPositionsQuery + " UNION " + deletedPositionsQuery;
                // The function is called twice in one statement, so each call gets its own
                // parameter name bound to the same user id.
                List<IDataParameter> values = new List<IDataParameter> { DataHelper.GetUserIdParam("userId0", userId), DataHelper.GetUserIdParam("userId1", userId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                }

                // ReadAssignmentsFromDb keys the rows by position id and merges the rows that the
                // UNION leaves for the same position.
                var posList = ReadAssignmentsFromDb(dr);

                Log.TraceExit(posList);
                return posList;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing all user accessable deleted positions", ex);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Lists non-deleted assigned positions from the source that queryType selects. For
        /// CalculatedAssignments the text reads JOIN position_assignments_calc(userId0) pac ...
        /// WHERE 1=1  AND p.deleted = 0. For ExplicitAssignments it reads JOIN position_assignments
        /// pac ... WHERE pac.user_id = userid0 AND pac.position_id &lt;&gt; resignedId AND
        /// p.deleted = 0. AuthorizedAssignments is the same with position_assignments_auth.
        /// </summary>
        public Dictionary<long, EmployeeAssignmentCargoMini> ListAllUserAssignedPositionsAsMiniCargos(string userId, ITransactionHelper transaction, AssignmentQueryType queryType)
        {
            Log.TraceEntry(userId, transaction, queryType);

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            try
            {
                // userId0 is bound in every branch. The calc function consumes it in one case, and
                // the user_id filter consumes it in the others.
                List<IDataParameter> values = new List<IDataParameter> { };
                // An unknown queryType throws ArgumentOutOfRangeException here, inside the try. It
                // is therefore traced and rethrown like a database error, and dr is still null
                // when the finally block runs.
                string tableName = GetTableNameFromQueryType(queryType);

                string parsedSecondQuery = "";

                values.Add(DataHelper.GetUserIdParam("userId0", userId));

                string whereClause;

                // The plain tables hold rows for all users, so a user filter and the position_id
                // exclusion are added here. The calc function is already scoped to userId0, so 1=1
                // keeps the WHERE syntax valid and the later " AND p.deleted = 0" appends cleanly.
                if (queryType != AssignmentQueryType.CalculatedAssignments)
                {
                    // This uses the lower-case name "userid0", while the parameter is added as
                    // "userId0". The match therefore depends on the provider treating parameter
                    // names case-insensitively, as SQL Server does.
                    whereClause = "pac.user_id = " + DataHelper.GetParameterName("userid0");
                    // The excluded position id is a bound long parameter rather than text in the
                    // SQL. ConstructDepartmentAssignmentQueryForUserIds writes the same value as a
                    // literal.
                    parsedSecondQuery = "AND pac.position_id <> " + DataHelper.GetParameterName("resignedId");
                    values.Add(DataHelper.GetParameter("resignedId", -999999L));
                }
                else
                {
                    whereClause = "1=1";
                }

                // The pieces are joined with single spaces, so whereClause and parsedSecondQuery
                // must each be a complete fragment. parsedSecondQuery starts with AND or is empty,
                // and the fixed AND p.deleted = 0 always follows.
                string query = @"
                    SELECT
                        e.employee_id, e.external_employee_id, p.position_id, p.company_id, p.department_id, e.first_name, e.last_name, p.position_start_date,
                        p.position_end_date, e.employee_start_date, e.employee_end_date, p.description, e.email, p.deleted, pac.read_only,
                        p.position_correlation_id
                    FROM employee e
                    JOIN employee_position p ON e.employee_id = p.employee_id
                    JOIN " + tableName + " pac ON pac.position_id = p.position_id" +
                    @"
                    WHERE " + whereClause + " " + parsedSecondQuery + " AND p.deleted = 0";

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                }

                // Rows go through ReadAssignmentsFromDb. A position repeated in the source
                // therefore yields one entry, whose read_only is false if any of its rows was
                // false.
                var posList = ReadAssignmentsFromDb(dr);

                Log.TraceExit(posList);
                return posList;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing all user assigned positions as mini cargos", ex);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Returns true when the user's calculated assignments contain the position at least once.
        /// Read-only assignments count too, because no read_only filter is applied.
        /// </summary>
        public bool PositionIsAssignedToUser(string userId, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            // result starts as false, but that default is never returned after a failure, because
            // every exception is rethrown after tracing.
            var result = false;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Counts the matches so that a position listed more than once still reports true.
            // Convert.ToInt32 turns the scalar COUNT result into a number.
            string sql = "SELECT COUNT(*) FROM position_assignments_calc(" + DataHelper.GetParameterName("userId0") + ") WHERE position_id = " + DataHelper.GetParameterName("positionId");

            try
            {
                // The position id is bound as a long, the same type that the other position
                // filters in the class use.
                List<IDataParameter> values = new List<IDataParameter> { DataHelper.GetUserIdParam("userId0", userId), DataHelper.GetParameter("positionId", positionId) };

                string query = sql;

                if (transaction == null)
                {
                    result = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, query, values.ToArray())) > 0;
                }
                else
                {
                    result = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, query, values.ToArray())) > 0;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Rows are built with the same reader and constructor as in ReadAssignmentsFromDb, but
        /// they go straight into the dictionary instead of being merged. The statement has no
        /// parameters, so the ExecuteReader overloads without a parameter array are used.
        /// </summary>
        public Dictionary<long, EmployeeAssignmentCargoMini> ListAllPositionsAsMiniCargos(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var positions = new Dictionary<long, EmployeeAssignmentCargoMini>();

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Covers all non-deleted positions for all users, with read_only always 0. Employee
            // -999 is excluded.
            string sql = @"
            SELECT
                e.employee_id, e.external_employee_id, p.position_id, p.company_id, p.department_id, e.first_name, e.last_name, p.position_start_date,
                p.position_end_date, e.employee_start_date, e.employee_end_date, p.description, e.email, p.deleted, 0 as read_only,
                p.position_correlation_id
            FROM employee e
            JOIN employee_position p ON e.employee_id = p.employee_id AND e.employee_id <> -999 AND p.deleted = 0";

            try
            {
                string query = sql;

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query);
                }

                var posReader = new UserAssignedPositionMiniReader(dr);
                while (dr.Read())
                {
                    var pos = new EmployeeAssignmentCargoMini(
                        posReader.EmployeeId, posReader.ExternalEmployeeId, posReader.PositionId, posReader.LastName, posReader.FirstName, posReader.CompanyId,
                        posReader.DepartmentId, posReader.Description, posReader.PositionStartDate, posReader.PositionEndDate,
                        posReader.EmployeeStartDate, posReader.EmployeeEndDate, posReader.Email, posReader.CorrelationId, posReader.Deleted, posReader.ReadOnly);
                    // Add throws if the query ever returns the same position twice.
                    positions.Add(pos.PositionId, pos);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing all positions as mini cargos", ex);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(positions);
            return positions;
        }

        /// <summary>
        /// Returns full cargos for the user's non-deleted calculated assignments, with an optional
        /// department filter. The rows come from employee and employee_position rather than ansatt,
        /// and read_only comes from the calc function. Results are keyed by position id through
        /// EmployeeAssignmentCargoDictionaryList.
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList ListUserAssignedEmployees(string userId, List<int> selectedDepartmentIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, selectedDepartmentIds, transaction);

            var positions = new EmployeeAssignmentCargoDictionaryList();

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // WHERE 1=1 lets the optional department filter be appended with AND.
            string sql = @"
            SELECT
                p.external_position_id, p.position_correlation_id,
                e.employee_id, e.external_employee_id, p.salary_id, p.salary_table_id, p.position_id, p.department_id, e.first_name, e.last_name, p.card_number,
                e.email, e.phone, p.project_setup_id, p.position_start_date, p.position_end_date, e.birth_date, p.company_id,
                p.default_job_selection, p.description, e.employee_start_date, e.employee_end_date, e.social_security_number, p.primary_position, p.hourly_wage,
                p.pfield1_id, p.pfield2_id, p.pfield3_id, p.pfield4_id, p.pfield5_id, p.setup_id, p.deleted, pac.read_only, p.working_percentage AS WorkingPercentage
            FROM employee e
            JOIN employee_position p ON e.employee_id = p.employee_id
            JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + ") pac ON pac.position_id = p.position_id AND p.deleted = 0" +
            @"
            WHERE 1=1";//leagacy code for optional departement filter

            try
            {
                // The inner catch logs only failures in building and running the query. Errors
                // while reading rows pass through without a trace log, but the reader is still
                // closed.
                try
                {
                    List<IDataParameter> values = new List<IDataParameter> { DataHelper.GetUserIdParam("userId0", userId) };

                    string query = sql;

                    // When no departments are given, WHERE 1=1 stands alone and every non-deleted
                    // assigned position is returned. Otherwise the expanded IN clause is appended
                    // with AND.
                    if (selectedDepartmentIds != null && selectedDepartmentIds.Count > 0)
                    {
                        query += " AND (" + SQLHelper.ExpandInClause("p.department_id IN ({0})", selectedDepartmentIds) + ")";
                    }

                    if (transaction == null)
                    {
                        dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                    }
                    else
                    {
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceCatch(ex);
                    throw;
                }

                // UserAssignedPositionReader works with the employee_position column names.
                // WorkingPercentage is read through the alias in the select, so that alias must
                // stay.
                var posReader = new UserAssignedPositionReader(dr);
                while (dr.Read())
                {
                    // Uses the same positional order as the ansatt-based builders, including
                    // LastName before FirstName and the trailing true. The values come from
                    // UserAssignedPositionReader's properties.
                    var pos = new EmployeeAssignmentCargo(
                        posReader.ExternalPositionId, posReader.CorrelationId, posReader.EmployeeId, posReader.WageGroupId, posReader.SalaryId, posReader.ExternalEmployeeId,
                        posReader.PositionId, posReader.LastName, posReader.FirstName, posReader.DepartmentId, posReader.CardNumber, posReader.Email,
                        posReader.ProjectSetupId, posReader.PositionStartDate, posReader.PositionEndDate, posReader.BirthDate, posReader.CompanyId,
                        posReader.DefaultJobSelection, posReader.Description, posReader.SocialSecurityNumber, posReader.ApplicationSetupId, posReader.EmployeeStartDate,
                        posReader.EmployeeEndDate, posReader.Phone, posReader.HourlyWage, posReader.Pfield1, posReader.Pfield2,
                        posReader.Pfield3, posReader.Pfield4, posReader.Pfield5, posReader.IsDeleted, posReader.ReadOnly, posReader.WorkingPercentage,
                        posReader.IsPrimaryPosition, true);
                    positions.Add(posReader.PositionId, pos);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(positions);
            return positions;
        }

        /// <summary>
        /// Removes only this user's rows for the listed positions from position_assignments, so
        /// other users keep theirs. The SqlInPartHelper receives the transaction and the method
        /// name. It is disposed when the using block ends, after the DELETE has run.
        /// </summary>
        [Log]
        public void DeletePositionFromAssignmentsForUser(string userId, List<long> positionIds, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // @userId0 is written as a literal name here, rather than through GetParameterName.
            // This assumes the provider uses the @ prefix.
            var sqlfmt = @"DELETE FROM position_assignments WHERE user_id = @userId0 AND ({0})";
            var values = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", userId) };
            // SqlInPartHelper builds the position_id condition, so a long list does not become one
            // oversized literal IN clause.
            using (var parthelper = new SqlInPartHelper(transaction, 200, 1000, "DeletePositionFromAssignmentsForUser"))
            {
                // GetInPart returns a condition on position_id that fills the parentheses of the
                // format string. The final text is the user match AND (that condition).
                var positionidpart = parthelper.GetInPart(positionIds, "position_id");
                var sql = String.Format(sqlfmt, positionidpart);
                // The wrapper receives the transaction itself, so this method has no
                // null-transaction branch of its own, unlike the other writers.
                SharedDALHelper.ExecuteNonQueryWrapper(dataHelper, CommandType.Text, sql, transaction, values);
            }
        }
        
        /// <summary>
        /// Removes the position from every user's unwanted list, since only position_id is matched.
        /// The statement goes through ExecuteReader, and the returned reader is closed in the
        /// finally block.
        /// </summary>
        [Log]
        public void DeletePositionFromUnwantedPositions(long positionId, ITransactionHelper transaction)
        {
            IDataParameter[] values;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = @"DELETE FROM position_assignments_unwanted WHERE position_id = " + DataHelper.GetParameterName("positionId");

            try
            {
                string query = sql;
                values = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Removes the position from position_assignments for every user, taking writable and
        /// read-only rows alike. The exit trace is written only when the statement succeeds, and
        /// the finally block closes the reader either way.
        /// </summary>
        public void DeletePositionFromPositionAssignments(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);

            IDataParameter[] values;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = @"DELETE FROM position_assignments WHERE position_id = " + DataHelper.GetParameterName("positionId");

            try
            {
                string query = sql;
                values = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values);
                }

                Log.TraceExit();
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// The Max subquery looks at all of the employee's positions, including deleted ones, while
        /// the outer filter keeps only non-deleted rows. If two positions share the latest end
        /// date, both appear. If every end date of an employee is null, Max is null, the equality
        /// is unknown, and the employee is left out.
        /// </summary>
        public List<ResignedEmployeeCargo> ListAssignedResignedEmployees(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Lists employees whose employment ended before today, using only their latest-ending
            // position, and only when that position is assigned to the user. The employee linked
            // to the user's own bruker row is excluded. When bruker_ansatt_nr is null, the
            // coalesce turns it into 0, which excludes employee 0.
            string sql = @"SELECT employee.employee_id,external_employee_id, position_id,first_name,last_name,employee_position.department_id,employee_position.company_id,employee.employee_end_date
                                FROM employee_position JOIN employee ON employee.employee_id=employee_position.employee_id WHERE employee_end_date<" + DataHelper.GetParameterName("Today") + @" AND employee.employee_id <> -999
                                AND employee_position.position_end_date = (SELECT Max(ep.position_end_date) FROM employee_position ep WHERE ep.employee_id = employee.employee_id )
                                AND position_id IN (SELECT position_id FROM position_assignments_calc(" + DataHelper.GetParameterName("userId0") + ")) and employee.employee_id<>(select Coalesce(bruker_ansatt_nr,0) FROM bruker where bruker_id=" + DataHelper.GetParameterName("userId1") + ")" + @"
                                AND employee_position.deleted = 0";
            try
            {
                // Today is taken from the local clock of the process, not from the database
                // server.
                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("Today", DataHelper.DateTime2dbDateTimeFormat(System.DateTime.Today)), DataHelper.GetUserIdParam("userId0", userId), DataHelper.GetUserIdParam("userId1", userId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // Rows keep the order in which the database returns them, because the query has no
                // ORDER BY.
                var posList = new List<ResignedEmployeeCargo>();
                var posReader = new ResignedEmployeeCargoReader(dr);
                while (dr.Read())
                {
                    // positionId is the reader's property name as written. The eight arguments
                    // follow the order of the select list.
                    var pos = new ResignedEmployeeCargo(
                        posReader.EmployeeId, posReader.ExternalEmployeeId, posReader.positionId, posReader.FirstName,
                        posReader.LastName, posReader.DepartmentId, posReader.CompanyId, posReader.EmployeeEndDate);
                    posList.Add(pos);
                }

                Log.TraceExit(posList);
                return posList;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Builds a map from every user id in position_assignments_calc_all to the set of positions
        /// that user holds. For rows ("UserA", 5), ("usera", 5) and ("usera", 7), the result is {
        /// "usera": {5, 7} }. The two spellings share one key, and the set drops the repeated 5.
        /// </summary>
        public Dictionary<string, HashSet<long>> ListAllUserPositionAssignments(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "SELECT user_id, position_id FROM position_assignments_calc_all";

            try
            {
                var results = new Dictionary<string, HashSet<long>>();

                string query = sql;
                // The statement has no parameters, so an empty array is passed to keep the same
                // ExecuteReader overloads as the other readers.
                var values = new List<IDataParameter>();
                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                }

                while (dr.Read())
                {
                    // User ids are lower-cased so that case variants of the same user merge into
                    // one set. Callers must look up with lower-case keys.
                    string userId = DataHelper.Null2EmptyString(dr[0]).ToLowerInvariant();
                    // A null position_id becomes Null2LongMin's placeholder value, not an error.
                    long positionId = DataHelper.Null2LongMin(dr[1]);

                    // A user's set is created on the first row for that user, and later rows only
                    // add to it.
                    if (!results.ContainsKey(userId))
                    {
                        results.Add(userId, new HashSet<long>());
                    }

                    results[userId].Add(positionId);
                }

                Log.TraceExit(results);
                return results;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Inserts one position_assignments row per manager for this position, all with the same
        /// readOnly flag. managers must not be null, because Count is read first. Nothing removes
        /// duplicates, so two entries that differ only in case both insert the same lower-cased
        /// user id.
        /// </summary>
        public void AssignPositionToManagersInList(long positionId, List<string> managers, bool readOnly, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, managers, readOnly, transaction);

            // An empty list skips BatchInsert entirely, so no statement is issued.
            if (managers.Count > 0)
            {
                // User ids are stored in lower case, matching the other writers of
                // position_assignments. The numbers 6, 8 and 7 in these BatchInsert calls are
                // per-call batch settings passed through to BatchInsert.
                BatchInsert("INSERT INTO position_assignments (user_id, position_id, read_only)", managers, (managerId) => new List<object>() { managerId.ToLowerInvariant(), positionId, readOnly }, 6, transaction);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The subquery reads position_assignments while the outer DELETE changes it, in one
        /// statement. A user with auto assignment who holds the department but not the position
        /// adds nothing to the subquery, so none of that user's rows are touched. The returned
        /// reader is closed in the finally block.
        /// </summary>
        public void DeletePositionFromAssignmentsWhereDepartmentIsAutoAssigned(int departmentId, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentId, positionId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;
            // Removes this position only from users who have auto department assignment on and
            // hold the department. Manual assignments of other users stay untouched. The position
            // id is bound twice under different names because the statement uses it in two places.
            string sql = @"DELETE FROM position_assignments WHERE user_id IN
            (SELECT pa.user_id FROM department_assignments da JOIN bruker b ON da.user_id = b.bruker_id JOIN position_assignments pa ON pa.user_id = da.user_id
                WHERE b.Auto_avd_tildeling = 1 AND da.department_id = " + DataHelper.GetParameterName("departmentId") + " AND pa.position_id = "
                + DataHelper.GetParameterName("positionId") + ") AND position_id = " + DataHelper.GetParameterName("positionId1");
            try
            {
                var query = sql;
                IDataParameter[] values = new IDataParameter[] { DataHelper.GetParameter("departmentId", departmentId), DataHelper.GetParameter("positionId", positionId), DataHelper.GetParameter("positionId1", positionId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// bruker_id is inserted exactly as stored in bruker, without the lower-casing that the
        /// BatchInsert writers apply. read_only is the literal 0. The returned reader is closed in
        /// the finally block.
        /// </summary>
        public void AssignPositionToUsersWithAutoAssignmentWhoOwnDepartment(int departmentId, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentId, positionId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;
            // Inserts one writable row for every auto-assigning user who holds the department.
            // Nothing here checks for rows that already exist for a user and position.
            string sql = @"INSERT INTO position_assignments (user_id, position_id, read_only)
            SELECT b.bruker_id, " + DataHelper.GetParameterName("positionId") + @", 0 FROM bruker b JOIN department_assignments dept_assign ON b.bruker_id = dept_assign.user_id
                WHERE b.auto_avd_tildeling = 1 AND dept_assign.department_id = " + DataHelper.GetParameterName("departmentId");
            try
            {
                var query = sql;
                IDataParameter[] values = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId), DataHelper.GetParameter("departmentId", departmentId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Appends one unwanted row per position id. assignments must not be null, and duplicate
        /// ids are inserted as given. Existing rows stay, and
        /// DeleteUnwantedPositionAssignmentsForUser is the method here that removes them.
        /// </summary>
        public void SaveUnwantedPositionAssignmentsForUser(List<long> assignments, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(assignments, userId, transaction);

            if (assignments.Count > 0)
            {
                // Unwanted positions are stored with a lower-cased user id.
                BatchInsert("INSERT INTO position_assignments_unwanted (user_id, position_id)", assignments, (positionId) => new List<object>() { userId.ToLowerInvariant(), positionId }, 8, transaction);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Appends rows to position_assignments. The user's existing rows stay, and
        /// DeletePositionAssignmentsForUser is the method here that clears them. An empty list
        /// issues no statement at all.
        /// </summary>
        public void SavePositionAssignmentsForUser(List<PositionAssignment> assignments, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(assignments, userId, transaction);

            if (assignments.Count > 0)
            {
                // Each assignment carries its own read-only flag, while the user id is shared and
                // lower-cased.
                BatchInsert("INSERT INTO position_assignments (user_id, position_id, read_only)", assignments, (assignment) => new List<object>() { userId.ToLowerInvariant(), assignment.PositionId, assignment.ReadOnly }, 6, transaction);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Removes every unwanted-position row of the user in one statement. ExecuteNonQuery is
        /// used, so no reader is opened.
        /// </summary>
        public void DeleteUnwantedPositionAssignmentsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            IDataParameter[] values;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = @"DELETE FROM position_assignments_unwanted WHERE user_id =" + DataHelper.GetParameterName("userId0");

            try
            {
                values = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", userId) };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, values);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, values);
                }

                Log.TraceExit();
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Removes all of the user's position_assignments rows, writable and read-only alike.
        /// Department assignments and unwanted positions are left untouched.
        /// </summary>
        public void DeletePositionAssignmentsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            IDataParameter[] values;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = @"DELETE FROM position_assignments WHERE user_id =" + DataHelper.GetParameterName("userId0");

            try
            {
                values = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", userId) };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, values);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, values);
                }

                Log.TraceExit();
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Sets read_only on the user's rows for the listed positions. For positionIds [3, 9] and
        /// readOnly true, the text becomes UPDATE position_assignments SET read_only = readOnly
        /// WHERE user_id = userId0 AND (expanded position_id IN clause), with the flag and the user
        /// id bound. Listed positions that the user does not hold match no row and are skipped.
        /// </summary>
        public void UpdatePositionsForUserWithReadOnlyValue(string userId, List<long> positionIds, bool readOnly, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, positionIds, readOnly, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string sql = @"UPDATE position_assignments SET read_only = " + DataHelper.GetParameterName("readOnly") + " WHERE user_id = "
                + DataHelper.GetParameterName("userId0") + " AND ({0})";
            try
            {
                // The IN list is chunked at 1000 entries. The result is placed inside the
                // parentheses of the {0} placeholder in sql.
                var inexpansion = SQLHelper.ExpandInClause("position_id IN ({0})", positionIds, 1000);
                // String.Format runs after the parameter names have been joined in, so only the
                // {0} placeholder is replaced by the expanded clause.
                var query = String.Format(sql, inexpansion);
                IDataParameter[] values = new IDataParameter[]
                {
                    DataHelper.GetParameter("readOnly", readOnly),
                    DataHelper.GetUserIdParam("userId0", userId),
                };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, query, values);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, values);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// newUserId is stored as passed, without the lower-casing that the insert methods apply.
        /// ChangeUserIdInDepartmentAssignments renames department assignments separately.
        /// </summary>
        public void ChangeUserIdInPositionAssignments(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldUserId, newUserId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Renames the user on all position assignments. newUserId is bound as userId0 and
            // oldUserId as userId1.
            string sql = @"UPDATE position_assignments SET user_id = " + DataHelper.GetParameterName("userId0")
                + " WHERE user_id = " + DataHelper.GetParameterName("userId1");
            try
            {
                IDataParameter[] values = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", newUserId), DataHelper.GetUserIdParam("userId1", oldUserId) };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, values);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, values);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Only position_assignments changes. position_assignments_unwanted still names the old
        /// position id.
        /// </summary>
        public void ChangePositionIdInPositionAssignments(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldPositionId, newPositionId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            // Moves every user's assignments from the old position to the new one in a single
            // statement.
            string sql = @"UPDATE position_assignments SET position_id = " + DataHelper.GetParameterName("newPositionId") + " WHERE position_id = " + DataHelper.GetParameterName("oldPositionId");
            try
            {
                var query = sql;
                IDataParameter[] values = new IDataParameter[] { DataHelper.GetParameter("newPositionId", newPositionId), DataHelper.GetParameter("oldPositionId", oldPositionId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values);
                }

                Log.TraceExit();
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// The ansatt row is looked up by ansatt_nr equal to the position id, and its avdeling_nr
        /// must match one of the user's department assignments. The list order is whatever the
        /// database returns.
        /// </summary>
        public List<string> ListUsersWhoShouldGetPositionAutoAssigned(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);

            IDataParameter[] values;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            var posList = new List<string>();
            // Users with vedlikehold = 1 always receive the position. Auto-assigning users receive
            // it when they are assigned to the position's department. Only the first half
            // lower-cases bruker_id, so UNION can return the same user twice when the case
            // differs.
            string sql = @"SELECT LOWER(bruker_id) FROM bruker WHERE vedlikehold = 1 UNION
        SELECT bruker.bruker_id FROM bruker JOIN department_assignments ON bruker.bruker_id = department_assignments.user_id
            JOIN ansatt ON ansatt.ansatt_nr = " + DataHelper.GetParameterName("positionId") + @" AND ansatt.avdeling_nr = department_assignments.department_id WHERE bruker.auto_avd_tildeling = 1";

            try
            {
                values = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, values);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, values);
                }

                while (dr.Read())
                {
                    // Null2EmptyString turns a null user id into an empty string, which is then
                    // added like any other entry.
                    posList.Add(DataHelper.Null2EmptyString(dr[0]));
                }

                Log.TraceExit(posList);
                return posList;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// As in the position rename, newUserId is stored as passed, without lower-casing.
        /// </summary>
        public void ChangeUserIdInDepartmentAssignments(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldUserId, newUserId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Applies the same rename to department assignments. Callers that rename users need
            // both this and the position-assignment rename.
            string sql = @"UPDATE department_assignments SET user_id = " + DataHelper.GetParameterName("userId0")
                + " WHERE user_id = " + DataHelper.GetParameterName("userId1");
            try
            {
                IDataParameter[] values = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", newUserId), DataHelper.GetUserIdParam("userId1", oldUserId) };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, values);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, values);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Removes the department from every user's department assignments. position_assignments
        /// rows are left as they are.
        /// </summary>
        public void DeleteDepartmentFromDepartmentAssignments(int departmentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentId, transaction);

            IDataParameter[] values;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = @"DELETE FROM department_assignments WHERE department_id = " + DataHelper.GetParameterName("departmentId");

            try
            {
                values = new IDataParameter[] { DataHelper.GetParameter("departmentId", departmentId) };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, values);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, values);
                }

                Log.TraceExit();
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// For [2, 5] the text becomes DELETE FROM department_assignments WHERE user_id = userId0
        /// AND (expanded department_id IN clause). The ids are written into the text, and only the
        /// user id is bound.
        /// </summary>
        public void DeleteDepartmentAssignmentsInListOrAllForUser(string userId, List<int> departmentsToDelete, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, departmentsToDelete, transaction);

            IDataParameter[] values;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = @"DELETE FROM department_assignments WHERE user_id = " + DataHelper.GetParameterName("userId0");

            try
            {
                string query = sql;

                // A null or empty list deletes every department assignment of the user, not none
                // of them.
                if (!departmentsToDelete.IsNullOrEmpty())
                {
                    string inexpansion = SQLHelper.ExpandInClause("department_id IN ({0})", departmentsToDelete);
                    query += " AND (" + inexpansion + ")";
                }

                values = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", userId) };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, query, values);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, values);
                }

                Log.TraceExit();
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Appends one row per department id. departmentIds must not be null, existing rows stay,
        /// and duplicate ids are inserted as given.
        /// </summary>
        public void SaveDepartmentAssignmentsforUser(string userId, List<int> departmentIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, departmentIds, transaction);

            if (departmentIds.Count > 0)
            {
                // Department assignments are stored with a lower-cased user id, like the other
                // writers.
                BatchInsert("INSERT INTO department_assignments (user_id, department_id)", departmentIds, (departmentId) => new List<object>() { userId.ToLowerInvariant(), departmentId }, 7, transaction);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns the user's department ids as pairs wrapped in a RelationList. The reader reads
        /// the Verdi alias, so that alias must stay in the select.
        /// </summary>
        public RelationList<string, int> ListUsersDepartmentAssignments(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            IDataParameter[] values;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;
            // values is built before the try, because both ExecuteReader overloads use the same
            // single user parameter.
            values = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", userId) };
            RelationList<string, int> posList;
            string sql = "Select user_id Id, department_id Verdi from department_assignments where user_id =" + DataHelper.GetParameterName("userId0");
            try
            {

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, values);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, values);
                }

                var reader = new IdNavnOgIntReader(dr);
                var pairList = new List<Pair<string, int>>();
                while (dr.Read())
                {
                    // The user id comes from the argument rather than the row. Only the department
                    // value is read from the reader.
                    pairList.Add(new Pair<String, int>(userId, reader.Verdi));
                }

                // When the user has no department assignments, the empty pair list gives an empty
                // RelationList.
                posList = new RelationList<string, int>(pairList);
                Log.TraceExit(posList);
                return posList;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Lists each department at most once that holds a non-deleted position in the user's
        /// calculated assignments, sorted by avdeling_navn.
        /// </summary>
        public List<DepartmentNameNrCargo> ListAssignedDepartmentsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            var result = new List<DepartmentNameNrCargo>();

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The position_assignments_calc parameter is written as @userId, which must match the
            // name used in GetUserIdParam below. Negative department numbers are excluded.
            string sql = @"
            SELECT DISTINCT a.avdeling_nr, a.avdeling_navn, a.avdeling_nr_alfa
            FROM avdeling a
            JOIN employee_position ep ON ep.department_id=a.avdeling_nr
            INNER JOIN position_assignments_calc(@userId) pac ON pac.position_id = ep.position_id
            WHERE a.avdeling_nr >= 0 AND ep.deleted = 0
            ORDER BY a.avdeling_navn";

            try
            {
                var values = new IDataParameter[] { DataHelper.GetUserIdParam("userId", userId) };

                string query = sql;

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, query, values.ToArray());
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query, values.ToArray());
                }

                var reader = new DepartmentNameNrReader(dr);
                while (dr.Read())
                {
                    // Each cargo is built with false as its last argument. The other three values
                    // come straight from the row.
                    result.Add(new DepartmentNameNrCargo(reader.DepartmentNr, reader.DepartmentName, reader.DepartmentNrAlpha, false));
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        
        /// <summary>
        /// Dapper maps FirmId and FirmName onto FirmNameNrCargo by name, so the aliases in the
        /// select must match that type's members.
        /// </summary>
        [Log]
        public List<FirmNameNrCargo> ListAssignedFirmsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            // Dapper binds @userId from the anonymous object's property name.
            var sql = @"
                SELECT DISTINCT f.firma_nr AS FirmId, f.firma_navn AS FirmName
                FROM firma f
                JOIN employee_position ep ON ep.company_id = f.firma_nr
                INNER JOIN position_assignments_calc(@userId) pac ON pac.position_id = ep.position_id
                WHERE f.firma_nr >= 0 AND ep.deleted = 0
                ORDER BY f.firma_navn";

            try
            {
                // This uses the same calc function as the departments query, with negative firm
                // numbers excluded.
                var result = DapperHelper.Query<FirmNameNrCargo>(sql, new { userId }, transaction).ToList();
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Collects, for each user in userIds, the positions active today that come through
        /// departments the user manages or through positions naming the user as manager. A row is
        /// kept only when AddManagerForNotification agrees. For a user whose bruker_ansatt_nr is 5,
        /// a position is kept when its manager_employee_id is 5 or null and dropped when it is 7.
        /// </summary>
        public Dictionary<string, List<long>> ListPositionIdsAssignedByDepartmentsForBrukerIds(List<string> userIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(userIds, transaction);

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The part helper is disposed after the reader is closed, since the finally block sits
            // inside the using.
            using (var parthelper = new SqlInPartHelper(transaction, 200, 1000, "ListPositionIdsAssignedByDepartmentsForBrukerIds"))
            {
                try
                {
                    // Both conditions come from the same id list. inpart limits the users whose
                    // positions are collected, and notinpart drives the exclusion subquery.
                    string inpart = parthelper.GetInPart(userIds, "b.bruker_id");
                    string notinpart = parthelper.GetNotInPart(userIds, "b.bruker_id");

                    // The two conditions are pasted into the text rather than bound, so the
                    // statement runs through the ExecuteReader overloads without a parameter
                    // array.
                    string query = ConstructDepartmentAssignmentQueryForUserIds(inpart, notinpart);

                    if (transaction == null)
                    {
                        dr = dataHelper.ExecuteReader(CommandType.Text, query);
                    }
                    else
                    {
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, query);
                    }

                    // Keys are the bruker_id values as the query returns them, without the
                    // lower-casing that ListAllUserPositionAssignments applies.
                    var result = new Dictionary<string, List<long>>();

                    while (dr.Read())
                    {
                        string userId = DataHelper.Null2EmptyString(dr[0]);
                        long positionId = DataHelper.Null2LongMin(dr[1]);

                        // A user gets an entry as soon as any row is read for them, even when
                        // AddManagerForNotification then rejects every position. Such users map to
                        // an empty list rather than being absent.
                        if (!result.ContainsKey(userId))
                        {
                            result.Add(userId, new List<long>());
                        }

                        // Columns 4 and 5 are read by position.
                        // ConstructDepartmentAssignmentQueryForUserIds selects bruker_id,
                        // position_id, position_start_date, position_end_date, bruker_ansatt_nr
                        // and manager_employee_id in that order. Reordering that select list
                        // changes which values are compared here.
                        int? posManagerEmployeeId = DataHelper.Object2NullableInt(dr[4]);
                        int? deptManagerEmployeeId = DataHelper.Object2NullableInt(dr[5]);

                        // dr[4] is passed as the first argument, so the check compares the user's
                        // own employee number with the position's manager_employee_id.
                        if (AddManagerForNotification(posManagerEmployeeId, deptManagerEmployeeId))
                        {
                            result[userId].Add(positionId);
                        }
                    }

                    Log.TraceExit(result);
                    return result;
                }
                catch (Exception ex)
                {
                    Log.TraceCatch("Failure listing positions assigned by departments for bruker ids in list", ex);
                    throw;
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a position found through department or position management is kept for
        /// notification. It is kept when the position's manager and the department's manager are
        /// the same employee, or when either of them is unset. It is dropped only when both are set
        /// and differ. For example, (5, 5) keeps it, (null, 7) keeps it, (5, null) keeps it, and
        /// (5, 7) drops it.
        /// </summary>
        bool AddManagerForNotification(int? posManagerEmployeeId, int? deptManagerEmployeeId)
        {
            // Only this first test can return true when both values are set. The two checks after
            // it cover each unset case, so reaching the final false means both are set and differ.
            if (posManagerEmployeeId.HasValue && deptManagerEmployeeId.HasValue && posManagerEmployeeId.Value == deptManagerEmployeeId.Value) 
                return true;
            if (posManagerEmployeeId.HasValue == false) 
                return true;
            if (deptManagerEmployeeId.HasValue == false) 
                return true;
            return false;
        }

        /// <summary>
        /// Builds the per-user department and position-manager query. inPart limits the users who
        /// gain positions. notInPart removes any position whose manager_employee_id belongs to a
        /// user outside that set. Both dates are today, so only positions active today survive. A
        /// start of today or earlier passes, and an end of null or today or later passes.
        /// </summary>
        string ConstructDepartmentAssignmentQueryForUserIds(string inPart, string notInPart)
        {
            // Both dates are the local date of the process. They are formatted as SQL text by
            // DateTime2dbDateTimeStringFormat and written into the query rather than bound, so
            // their format depends entirely on that helper.
            var toDateString = DataHelper.DateTime2dbDateTimeStringFormat(DateTime.Today);
            var fromDateString = DataHelper.DateTime2dbDateTimeStringFormat(DateTime.Today);
            // The inner UNION collects positions in departments the user manages, plus positions
            // where the user is the named manager. The outer join then widens a current primary
            // position to every non-deleted position of that employee.
            return @"
            SELECT distinct bruker_id, ep.position_id, ep.position_start_date, ep.position_end_date,bruker_ansatt_nr, ep.manager_employee_id FROM (
                SELECT b.bruker_id, b.bruker_ansatt_nr, ep.position_id, ep.position_start_date, ep.position_end_date,
                    ep.primary_position, ep.employee_id,ep.manager_employee_id
                FROM employee_position ep
                    INNER JOIN avdeling dept ON dept.avdeling_nr = ep.department_id
				    INNER JOIN bruker b ON b.bruker_ansatt_nr = dept.manager_ansatt_nr AND (" + inPart + @")
                    WHERE ep.deleted = 0
                UNION
                SELECT b.bruker_id, b.bruker_ansatt_nr, ep.position_id, ep.position_start_date, ep.position_end_date,
                    ep.primary_position, ep.employee_id,ep.manager_employee_id
                FROM employee_position ep
                    INNER JOIN bruker b ON ep.manager_employee_id = b.bruker_ansatt_nr AND ep.deleted = 0 AND (" + inPart + @")
            ) a
            /* Include the part about having assigned a current primary means you get assigned all positions for that employee */
			INNER JOIN employee_position ep ON
                (ep.deleted = 0 AND
                    (a.primary_position = 1 AND ep.employee_id = a.employee_id AND
                        (a.position_end_date IS NULL OR a.position_end_date >= " + fromDateString
                        + @"))
                /* Include all originally selected positions */
                OR ep.position_id = a.position_id)
            WHERE ep.position_id NOT IN (
                SELECT ep.position_id FROM employee_position ep INNER JOIN bruker b ON ep.manager_employee_id = b.bruker_ansatt_nr AND (" + notInPart + @")
            ) AND ep.position_id <> -999999 AND ep.position_start_date <= " + toDateString + " AND (ep.position_end_date IS NULL OR ep.position_end_date >= " + toDateString + ")";
        }

        /// <summary>
        /// Multiple rows can arrive for the same position, because a user may be both its direct
        /// manager and its department's manager. Only one entry is kept per position, and write
        /// access wins. Read-only true then false becomes false, while false then true stays false.
        /// </summary>
        Dictionary<long, EmployeeAssignmentCargoMini> ReadAssignmentsFromDb(IDataReader dr)
        {
            var result = new Dictionary<long, EmployeeAssignmentCargoMini>();

            var posReader = new UserAssignedPositionMiniReader(dr);
            while (dr.Read())
            {
                var pos = new EmployeeAssignmentCargoMini(
                    posReader.EmployeeId, posReader.ExternalEmployeeId, posReader.PositionId, posReader.LastName, posReader.FirstName, posReader.CompanyId,
                    posReader.DepartmentId, posReader.Description, posReader.PositionStartDate, posReader.PositionEndDate,
                    posReader.EmployeeStartDate, posReader.EmployeeEndDate, posReader.Email, posReader.CorrelationId, posReader.Deleted, posReader.ReadOnly);

                EmployeeAssignmentCargoMini existingPos;
                // Without this check, Dictionary.Add would throw on the second row for a position.
                if (result.TryGetValue(pos.PositionId, out existingPos))
                {
                    // Only ReadOnly is merged, and every other field comes from the first row seen
                    // for the position. The cargo already in the dictionary is changed in place,
                    // so it does not need to be stored again.
                    if (existingPos.ReadOnly && !pos.ReadOnly)
                        existingPos.ReadOnly = pos.ReadOnly;
                    //possible duplicates is a hack to fix the issue that a user might be both manager of specific positions and the manager of the position's department
                    //In a longer term perspective, we probably want to clean up delegation in our DAL/DB layer entirely
                }
                else
                {
                    result.Add(pos.PositionId, pos);
                }
            }

            return result;
        }

        /// <summary>
        /// Only CalculatedAssignments produces a table-valued call that needs the userId0 parameter.
        /// ExplicitAssignments and AuthorizedAssignments name plain tables, so the caller must filter
        /// them by user itself. Any other value throws.
        /// </summary>
        private string GetTableNameFromQueryType(AssignmentQueryType queryType)
        {
            // The returned text goes straight into the FROM clause of the caller's query, so the
            // calc case carries its own parameter placeholder.
            switch (queryType)
            {
                case AssignmentQueryType.CalculatedAssignments: return $"position_assignments_calc({DataHelper.GetParameterName("userId0")})";
                case AssignmentQueryType.ExplicitAssignments: return "position_assignments";
                case AssignmentQueryType.AuthorizedAssignments: return "position_assignments_auth";
                default: throw new ArgumentOutOfRangeException(nameof(queryType));
            }
        }

        /// <summary>
        /// One static logger serves every instance and every method in the class for entry, exit
        /// and catch tracing.
        /// </summary>
        static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AssignmentsSqlDb));
    }
}
