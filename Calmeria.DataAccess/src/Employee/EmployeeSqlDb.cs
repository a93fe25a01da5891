/*
 * Reads and writes SQL Server employee and employee_position rows and turns them into cargo
 * objects. It also handles user settings, password-reset tokens and the rewriting of position ids
 * in other tables. Almost every public method takes an optional ITransactionHelper: with one, the
 * command joins that transaction; without one, it runs on a connection that DataHelper or
 * DapperHelper supplies. New positions go from NewEmployeePosition through a sequence probe, a
 * ceiling check and a gap search into the single T-SQL batch of SaveNewEmployeePosition, which
 * picks the id and inserts the row. The only state shared between calls is static: two log flags
 * and a per-database cache of confirmed sequences.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.Employee
{
    /// <summary>
    /// Declares no instance fields, so all instances behave the same. Whatever is shared lives in
    /// the static members below and is therefore shared across the whole process.
    /// </summary>
    [Log]
    public class EmployeeSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// One static logger for the class. It is used for trace entries on failures, for the info
        /// lines about id allocation and for the one-time warnings.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmployeeSqlDb));       

        /// <summary>
        /// Position id of the resigned-position marker row. This row is never a real position, so
        /// the gap search, the lists and the delete helper all leave it out.
        /// </summary>
        private const long SentinelResignedPositionId = -999999;
        /// <summary>
        /// Inlined as literal SQL text in the gap search, the allocator batch and the
        /// high-water-mark query. Formatting with the invariant culture makes the text always read
        /// -999999, whatever the culture of the thread.
        /// </summary>
        private static readonly string SentinelResignedPositionIdSql = SentinelResignedPositionId.ToString(CultureInfo.InvariantCulture);
        // Marker position id at the top of the numeric(15,0) range.
        private const long MaxPositionMarker = 999999999999999;
        /// <summary>
        /// Inlined as literal SQL text with the invariant culture, so the digits never pick up
        /// group separators and stay identical to MaxPositionMarker.
        /// </summary>
        private static readonly string MaxPositionMarkerSql = MaxPositionMarker.ToString(CultureInfo.InvariantCulture);
        // Explicit ids above this are not advanced past in the sequence, so the top 1,000,000 ids of
        // numeric(15,0) are never consumed by it.
        private const long ParityAdvanceCeiling = 999999998999999;
        /// <summary>
        /// Inlined into the allocator batch as a literal. Keep it in step with
        /// ParityAdvanceCeiling, because the batch compares against this text and not against the
        /// constant.
        /// </summary>
        private static readonly string ParityAdvanceCeilingSql = ParityAdvanceCeiling.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Equals MaxPositionMarker minus ParityAdvanceCeiling: 999999999999999 - 999999998999999 =
        /// 1000000. It is used only in the log text, so changing either bound without this one
        /// makes the warning misstate the headroom.
        /// </summary>
        private const long ParityAdvanceHeadroom = 1000000;
        // Whether the skip has already been logged.
        private static int _parityAdvanceCeilingSkipWarned;
        /// <summary>
        /// Process-wide rather than per database, so the missing-sequence warning appears for the
        /// first database found without the sequence and then stays quiet for any later one.
        /// </summary>
        private static volatile bool _missingSequenceWarned;
        /// <summary>
        /// Holds only positive results, keyed by database name and compared without regard to case.
        /// A database whose sequence is added later is picked up on its next probe, because a miss
        /// is never stored.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> _sequenceConfirmedByDb = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Column order must suit EmployeePositionReader. This list is shared by the staffing
        /// query, the by-id list and the card lookup.
        /// </summary>
        private const string EmployeePositionColumns = @"position_id,employee_id,company_id,department_id,card_number,access_group_id,salary_table_id,
            pfield1_id,pfield2_id,pfield3_id,pfield4_id,pfield5_id,salary_id,working_percentage,position_start_date,position_end_date,
            position_category_id,can_finish_job,cost_center_id,position_last_change_date,position_last_changed_by,default_job_selection,
            cost_center_type,var_extra_default_type,setup_id,approve_own_days,can_enter_qty_defects,project_setup_id,
            wintidoffice_access,minwintid_access,manager_employee_id,[description],primary_position,hourly_wage,external_position_id,
            deleted,position_correlation_id,week_work_hours,job_choice_method";

        /// <summary>
        /// Shared employee column list for ListEmployeesByEmployeeId. Other queries in this class
        /// repeat the same list inline, so a new column has to be added in every copy.
        /// </summary>
        private const string EmployeeColumns = @"employee_id,external_employee_id,first_name,last_name,username,email,birth_date,employee_start_date,employee_end_date,
            social_security_number,employee_last_change_date,employee_last_changed_by,initials,vacation_remaining,vacation_taken,
            vacation_allowance_original,vacation_allowance_current,vacation_allowance_last_year,vacation_transfer_year,vacation_counted_in_days,
            swe_days_before_doctor_notice,swe_overtime_hours_limit,swe_overtime_available_hours,swe_working_days_per_week,[password],
            self_declared_sickleave_lock,max_self_declared_leave,self_declared_period,self_declared_rule,self_declared_rule_from_date,
            sick_child_counted_in_hours,sick_child_max_days,sick_child_max_hours,vacation_allowance_without_pay,
            vacation_without_pay_balance,advanced_work_hours,sick_child_adjustment,sick_child_days,sole_custody,phone,reset_token,
            reset_token_timestamp,gender,notification_type_preference";

        enum PositionTypeEnum
        {
            SecondaryPosition = 0,
            PrimaryPosition = 1
        }

        // Resets the Sick Child fields that do not belong to the declared counting type to their
        // "unset" sentinels (int.MinValue for days, double.MinValue for hours), and replaces an
        // unset value of the declared type with 0.
        private static void NormalizeSickChildValuesForSave(EmployeeCargo employee)
        {
            // A null cargo is ignored so that callers can normalize before validating. NewEmployee
            // and SaveEmployee still dereference the cargo right afterwards.
            if (employee == null) return;

            // Any counting type not listed here leaves both sick-child fields exactly as the
            // caller set them.
            switch (employee.SickChildCountedInHours)
            {
                // Example: Unspecified with 3 days and 7.5 hours ends with days int.MinValue and
                // hours double.MinValue, so neither limit survives a switch away from a counted
                // type.
                case SickChildCountedInHoursEnum.Unspecified:
                    // Never counts nothing, so both limits go back to their unset sentinels and
                    // are written to the database as NULL by IntMin2inull and DoubleMinToDBNull.
                    employee.SickChildMaxDays = int.MinValue;
                    employee.SickChildMaxHours = double.MinValue;
                    break;
                case SickChildCountedInHoursEnum.CountedIndays:
                    // An unset day limit becomes 0. Under day counting the column is then stored
                    // as a number rather than NULL.
                    if (employee.SickChildMaxDays == int.MinValue)
                    {
                        // Example: CountedIndays with days int.MinValue and hours 7.5 ends with
                        // days 0 and hours double.MinValue. A day limit that was already set, say
                        // 10, is kept as it is.
                        employee.SickChildMaxDays = 0;
                    }
                    employee.SickChildMaxHours = double.MinValue;
                    break;
                case SickChildCountedInHoursEnum.CountedInHours:
                    // Both double.MinValue and int.MinValue widened to double count as unset here.
                    // With either value the hour limit becomes 0 instead of being stored as a huge
                    // negative number.
                    if (employee.SickChildMaxHours == double.MinValue
                        || employee.SickChildMaxHours == int.MinValue)
                    {
                        // Example: CountedInHours with hours double.MinValue and days 5 ends with
                        // hours 0 and days int.MinValue. Hours of 12.5 would be kept unchanged.
                        employee.SickChildMaxHours = 0;
                    }
                    // The day field is cleared last so that, under hour counting, only the hour
                    // column carries a value.
                    employee.SickChildMaxDays = int.MinValue;
                    break;
            }
        }

        /// <summary>
        /// Returns null both when no row matches and when the stored password is NULL. The reader
        /// is closed in every case.
        /// </summary>
        public string GetEmployeePassword(int employeeId, ITransactionHelper transaction)
        {
            // Declared outside the try so that the finally block can see it. If ExecuteReader
            // throws, the variable stays null and the finally block skips the close.
            IDataReader dataReader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            // The same name is given to GetParameterName here and to GetParameter below. That
            // shared name ties the placeholder in the SQL text to the bound value.
            var commandText = "SELECT password FROM employee WHERE employee_id = " + DataHelper.GetParameterName("employeeId");
            string retVal = null;

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>
                {
                    DataHelper.GetParameter("employeeId", employeeId)
                };

                // The overload is chosen by whether a transaction was passed. Inside a
                // transaction, the read sees changes already made in that same transaction.
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters.ToArray())
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters.ToArray());

                // Reads only the first row. employee_id is expected to be unique, so any further
                // row is ignored.
                if (dataReader.Read())//found user
                {
                    // Null2NullString turns a DBNull column into a C# null. That is how a stored
                    // NULL password and a missing row both end up as null.
                    retVal = DataHelper.Null2NullString(dataReader[0]);
                }
                return retVal;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

     

        /// <summary>
        /// The IN list is built by SQLHelper.ExpandInClause and wrapped in parentheses so that an
        /// expansion into several ORed IN groups stays one predicate.
        /// </summary>
        public IEnumerable<EmployeeMini> ListEmployeeMiniCargos(IEnumerable<int> employeeIds, ITransactionHelper t)
        {
            // The ids are written into the SQL text by ExpandInClause rather than bound as
            // parameters, so this query has no parameter list.
            var employeeIdsPart = "(" + SQLHelper.ExpandInClause("employee.employee_id IN ({0}) ", employeeIds) + ")";

            // Dapper maps each result column to an EmployeeMini member by name, not by position.
            // Renaming a column therefore changes which member gets filled.
            return DapperHelper.Query<EmployeeMini>(@"SELECT employee_id, external_employee_id, last_name, first_name 
                FROM employee WHERE " + employeeIdsPart, t);
        }

        /// <summary>
        /// Names are formatted as last name, a space, then first name. If either part is NULL, SQL
        /// string concatenation yields NULL for the whole name.
        /// </summary>
        public IdOgStrengListe ListAllEmployeesIdsAndNames(ITransactionHelper transaction)
        {
            // DataHelper is used here with a raw reader rather than Dapper. That leaves it to
            // IdOgNavnReader to read the aliased Id and Navn columns.
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var idOgStrengListe = new IdOgStrengListe();
            
            // Employee -999 is the resigned-employee placeholder row, and it is left out of every
            // employee list in this class.
            var commandText = "SELECT employee_id Id, last_name + ' ' + first_name Navn FROM employee WHERE employee_id <> -999";

            try
            {
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText);

                // Wraps the open reader once, before the loop. Inside the loop its Id and Navn
                // properties refer to the row that the last Read moved to.
                var reader = new IdOgNavnReader(dataReader);
                while (dataReader.Read())
                {
                    // Rows are added in the order the database returns them. The query has no
                    // ORDER BY, so that order is not guaranteed.
                    idOgStrengListe.Add(reader.Id, reader.Navn);
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            return idOgStrengListe;
        }

        /// <summary>
        /// A position counts as current when its end date is NULL or on or after today, using the
        /// local date of the application server.
        /// </summary>
        public List<EmployeePositionCargo> GetEmployeePositionsWithStaffingSetups(ITransactionHelper transaction, int? setupId = null, int? employeeId = null)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            // {0} receives the shared column list and {1} the setup filter, and the date is the
            // only bound parameter. SQL Server reads the spaced text employee_id<> - 999 as a
            // comparison with -999.
            var commandText = @"SELECT {0} FROM employee_position WHERE
                                employee_id<> - 999 AND(position_end_date IS NULL OR position_end_date >= " + DataHelper.GetParameterName("Today") + @") AND
                                setup_id IN({1}) AND deleted = 0";
            IDataReader dataReader = null;
            try
            {
                // DateTime.Today has no time part. A position whose end date is today therefore
                // counts as current for the whole of today.
                var parameters = new[]
                {
                    DataHelper.GetParameter("Today", DateTime.Today)
                };

                // With no setupId, every setup flagged IsStaffing = 1 is matched through a
                // subquery. With a setupId, only that setup is matched. The id is an int, so its
                // text holds only digits and a sign.
                var commandString = string.Format(commandText, EmployeePositionColumns, setupId.HasValue ? setupId.ToString() : "SELECT OppsettId FROM ApplikasjonOppsett WHERE IsStaffing = 1");

                if (employeeId.HasValue)
                {
                    // The employee filter is appended after formatting, so it does not affect the
                    // {0}/{1} placeholders above.
                    commandString += string.Format(" AND employee_id = {0}", employeeId.ToString());
                }

                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandString, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandString ,parameters);
                
                var positionsWithCorrectSetup = new List<EmployeePositionCargo>();
                // A single EmployeePositionReader serves every row. Its properties follow the
                // reader's current row, so each cargo has to be built before the next Read.
                var epReader = new EmployeePositionReader(dataReader);
                while (dataReader.Read())
                {
                    positionsWithCorrectSetup.Add(CreateEmployeePositionCargoFromReader(epReader));
                }

                return positionsWithCorrectSetup;

            }
            catch (Exception e)
            {
                // The text says "counting", but the method returns the positions themselves. The
                // exception is logged and then rethrown unchanged.
                Log.TraceCatch("Failure counting number of employees on todays date with staffing setup active", e);
                throw;

            }
            finally
            {
                // Uses Dispose instead of Close. The null-conditional call covers a failure that
                // happened before the reader was assigned.
                dataReader?.Dispose();
            }
        }

        /// <summary>
        /// Returns each employee once, keyed by employee_id, with every joined position attached.
        /// When an employee list is given, the position list is ignored.
        /// </summary>
        public Dictionary<int, EmployeeCargo> GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(List<long> positionIdList, List<int> employeeIdList, bool includeDeletedPositions, bool includeResignedPosition, ITransactionHelper transaction)
        {
            // This method reads employees and positions in one joined query instead of one query
            // per employee.
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // The deleted filter goes into the JOIN condition ({0}), not the WHERE clause. An
            // employee whose positions are all deleted is therefore still returned, with an empty
            // position list, instead of being dropped.
            var commandText = @"SELECT * FROM employee emp
                   LEFT JOIN employee_position emp_pos ON emp.employee_id = emp_pos.employee_id {0} WHERE 1=1 {1}";

            // SqlInPartHelper is disposed at the end of the using block. The numbers 200 and 1000
            // are passed through to it unchanged.
            using (var partHelper = new SqlInPartHelper(transaction, 200, 1000, "GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds"))
            {
                try
                {
                    // Keyed by employee id. The same map also serves as the set of employees
                    // already seen, which decides whether a row starts a new cargo.
                    var empIdAndCargoMap = new Dictionary<int, EmployeeCargo>();

                    var whereForDeletedPositions = includeDeletedPositions ? "" : "AND emp_pos.deleted = 0";
                    // With includeResignedPosition false, the -999 placeholder employee is left
                    // out.
                    var whereForResignedEmp = includeResignedPosition ? "" : " AND emp.employee_id <> -999";

                    // Example: with includeDeletedPositions and includeResignedPosition both
                    // false, the text reads ON emp.employee_id = emp_pos.employee_id AND
                    // emp_pos.deleted = 0 WHERE 1=1  AND emp.employee_id <> -999.
                    var fullCommand = string.Format(commandText, whereForDeletedPositions, whereForResignedEmp);


                    // Employee ids take precedence. If both lists are null or empty, no id filter
                    // is added and every employee is returned.
                    if (employeeIdList?.Count > 0)
                    {
                        // Appended after string.Format, so braces in the generated IN text cannot
                        // be mistaken for format placeholders.
                        fullCommand += " AND " + partHelper.GetInPart(employeeIdList, "emp.employee_id") + " ";
                    }
                    else if (positionIdList?.Count > 0)
                    {
                        // Position ids are turned into their employees first. Every position of
                        // those employees is then returned, not only the ones listed.
                        var extraCommandText = " AND emp.employee_id IN (SELECT employee_id from employee_position WHERE ({0})) ";
                        // The subquery has no deleted filter. A deleted position can therefore
                        // still bring its employee into the result, while the JOIN condition above
                        // still decides which positions are attached.
                        fullCommand += string.Format(extraCommandText, partHelper.GetInPart(positionIdList, "position_id"));
                    }

                    dataReader = transaction == null
                        ? dataHelper.ExecuteReader(CommandType.Text, fullCommand)
                        : dataHelper.ExecuteReader(transaction, CommandType.Text, fullCommand);

                    // With SELECT *, each row holds every column of both tables.
                    // EmployeeAndPositionReader reads the employee fields and the position fields
                    // from that one row.
                    var employeeAndPositionReader = new EmployeeAndPositionReader(dataReader);
                    while (dataReader.Read())
                    {
                        // The join produces one row per position, so the employee part is built
                        // only from the first row seen for each employee.
                        if (!empIdAndCargoMap.ContainsKey(employeeAndPositionReader.EmployeeId))
                        {
                            // Built without positions. Every position of this employee, including
                            // the one in this first row, is added through AllPositions below.
                            var employeeCargo = CreateEmployeeCargoWithoutPositionsFromEmployeeAndPositionReader(employeeAndPositionReader);
                            empIdAndCargoMap.Add(employeeAndPositionReader.EmployeeId, employeeCargo);
                        }

                        // Returns null when the LEFT JOIN found no position (PositionId reads as
                        // long.MinValue). That keeps an employee without positions from getting an
                        // empty placeholder position.
                        var employeePosition = CreateEmployeePositionCargoFromEmployeeAndPositionReader(employeeAndPositionReader);
                        if (employeePosition != null)
                        {
                            // The lookup is by key and not by the last employee seen, so rows of
                            // one employee do not need to arrive next to each other.
                            empIdAndCargoMap[employeeAndPositionReader.EmployeeId].AllPositions.Add(employeePosition);
                        }
                    }
                    return empIdAndCargoMap;
                }
                catch (Exception ex)
                {
                    // Logs without a message and then rethrows the original exception, so callers
                    // see the database error type unchanged.
                    Log.TraceCatch(ex);
                    throw;
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// A position is active when its end date is strictly after activeDate or NULL. A position
        /// ending exactly on activeDate is therefore not active. The resigned marker and deleted
        /// rows are left out.
        /// </summary>
        public List<long> ListPositionsThatAreActiveOnGivenDate(DateTime activeDate, ITransactionHelper transaction)
        {
            // activeDate is bound through an anonymous object whose property name matches the
            // placeholder. Dapper's AsList gives back the list it already built when the result is
            // one, instead of copying it.
            return DapperHelper.Query<long>(@"SELECT position_id FROM employee_position WHERE (position_end_date > " + DataHelper.GetParameterName("activeDate") + 
                @" OR position_end_date IS NULL) AND position_id <> " + SentinelResignedPositionIdSql + @" AND deleted = 0", new{ activeDate }, transaction).AsList();
        }

        /// <summary>
        /// The result is grouped by employee_id, then keyed by position_id. A null or empty
        /// position list returns every position except those of employee -999.
        /// </summary>
        public Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> ListPositionsWithEmploymentDatesInList(List<long> positionIdList, ITransactionHelper transaction, bool includeDeleted = false)
        {
            // Unlike the joined employee query, this method reads only the date and correlation
            // columns, with ordinal access through dataReader[n].
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            const string commandText = @"
        SELECT employee_id, position_id, position_start_date, position_end_date, position_correlation_id
            FROM employee_position WHERE employee_id <> -999";
            try
            {
                var empIdAndPosIdAndCorrelationIdAndEmploymentDatesMap = new Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>>();

                var fullCommand = commandText;

                // The IN text is wrapped in parentheses so that an expansion into several ORed
                // groups stays a single predicate next to the ANDed conditions.
                if (!positionIdList.IsNullOrEmpty())
                {
                    var positionIdInClause = SQLHelper.ExpandInClause("position_id IN ({0})", positionIdList);
                    fullCommand += " AND (" + positionIdInClause + ")";
                }
                // Deleted rows are filtered out by default. includeDeleted true keeps them in the
                // grouped result.
                if (!includeDeleted)
                {
                    // Qualified with the table name, because this method builds its SQL without an
                    // alias.
                    fullCommand += " AND employee_position.deleted = 0";
                }

                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, fullCommand)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, fullCommand);

                while (dataReader.Read())
                {
                    // NULL ids become int.MinValue or long.MinValue, so rows with NULL ids would
                    // all fall under one shared sentinel key.
                    var employeeId = DataHelper.Null2IntMin(dataReader[0]);
                    var positionId = DataHelper.Null2LongMin(dataReader[1]);
                    // A NULL start date is not widened the way the end date is below. It stays
                    // whatever Null2EmptyDateTime gives for NULL.
                    var startDate = DataHelper.Null2EmptyDateTime(dataReader[2]);
                    var endDate = DataHelper.Null2NullableDateTime(dataReader[3]);
                    var correlationId = DataHelper.Null2NullString(dataReader[4]);

                    // An open-ended position is given DateTime.MaxValue, so callers can compare
                    // ranges without checking for null.
                    if (endDate == null)
                    {
                        endDate = DateTime.MaxValue;
                    }

                    if (!empIdAndPosIdAndCorrelationIdAndEmploymentDatesMap.ContainsKey(employeeId))
                    {
                        // Inner maps are created on demand, one for each employee id the rows
                        // bring up.
                        empIdAndPosIdAndCorrelationIdAndEmploymentDatesMap.Add(employeeId, new Dictionary<long, PositionsCorrelationIdAndEmploymentDates>());
                    }

                    // Example: a row for employee 42 and position 1001 with a NULL end is stored
                    // as map[42][1001] with EndDate DateTime.MaxValue and the row's start date and
                    // correlation id.
                    var positionIdCorrelationIdAndEmploymentDatesCargo = new PositionsCorrelationIdAndEmploymentDates()
                    {
                        CorrelationId = correlationId,
                        StartDate = startDate,
                        EndDate = endDate.Value
                    };
                    // Dictionary.Add throws if the same position_id shows up twice for one
                    // employee. That can only happen if position_id is not unique in the table.
                    empIdAndPosIdAndCorrelationIdAndEmploymentDatesMap[employeeId].Add(positionId,positionIdCorrelationIdAndEmploymentDatesCargo);
                    
                }
                return empIdAndPosIdAndCorrelationIdAndEmploymentDatesMap;
            }
            catch (Exception ex)
            {
                // Logged with a message and then rethrown unchanged. Unlike the user-settings
                // reads, the exception is not wrapped.
                Log.TraceCatch("Failure listing positions with dates", ex);
                throw;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// Settings are looked up by employee_id when it is set, otherwise by manager_id. Only one
        /// of the two is ever used as the key. Returns null when no row matches.
        /// </summary>
        public UserSettingsCargo GetUserSettings(int? employeeId, string managerId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            UserSettingsCargo retVal;
            // Only a fixed column name ever fills {0}, so the caller's value always travels as the
            // bound id parameter.
            string commandText = @"SELECT start_page, language_code, color_scheme, use_start_page FROM user_settings WHERE {0} = " + DataHelper.GetParameterName("id");
            try
            {
                // The capacity is 1 because exactly one parameter is added on either branch.
                var parameters = new List<IDataParameter>(1);
                string SQL = null;
                if (employeeId != null)
                {
                    SQL = string.Format(commandText, "employee_id");
                    // employeeId is known to be non-null on this branch. NullableInt2Null still
                    // handles the conversion to a database value.
                    parameters.Add(DataHelper.GetParameter("id", DataHelper.NullableInt2Null(employeeId)));
                }
                else
                {
                    SQL = string.Format(commandText, "manager_id");
                    // An empty managerId is sent as NULL. Comparing with = NULL matches no row, so
                    // the method then returns null.
                    parameters.Add(DataHelper.GetParameter("id", DataHelper.EmptyString2Null(managerId)));
                }
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, SQL, parameters.ToArray())
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, SQL, parameters.ToArray());
                               
                // Only the first row is read. A second settings row with the same key is ignored.
                if (dataReader.Read())
                {
                    // Created only after Read has succeeded, so its properties read the row just
                    // fetched.
                    var uSReader = new UserSettingsReader(dataReader);
                    retVal = new UserSettingsCargo(uSReader.StartPage, uSReader.LanguageCode, uSReader.ColorScheme, uSReader.UseStartPage);
                }
                else
                {
                    // The return inside try still runs the finally block, so the reader is closed
                    // on this path too.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a failure to open the reader, is wrapped as
                // CouldNotFetchDataException.
                throw new CouldNotFetchDataException("Failed getting user settings", ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            // Reached only on the found path. The not-found path returns null from inside the try
            // block.
            return retVal;
        }

        /// <summary>
        /// Uses a positional INSERT with no column list. The parameter order here must match the
        /// column order of user_settings exactly: employee_id, manager_id, start_page,
        /// language_code, color_scheme, use_start_page.
        /// </summary>
        public void AddUserSettings(int? employeeId, string managerId, UserSettingsCargo userSettings, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            // user_settings has six columns. If a column is added to the table, this INSERT breaks
            // until both the table and this list are brought into line.
            var SQL = "INSERT INTO user_settings VALUES (" + DataHelper.GetParameterName("employeeId") + ", " + DataHelper.GetParameterName("managerId") + ", " +
                      DataHelper.GetParameterName("StartPage") + ", " + DataHelper.GetParameterName("LanguageCode") + ", " +
                      DataHelper.GetParameterName("ColorScheme") + ", " + DataHelper.GetParameterName("UseStartPage") + ")";

            try
            {
                // UseStartPage goes through Bool2Int. The other three settings are bound without
                // conversion, and the key values are converted as in the update and delete
                // methods.
                List<IDataParameter> parameters = new List<IDataParameter>
                {
                    DataHelper.GetParameter("employeeId", DataHelper.NullableInt2Null(employeeId)),
                    DataHelper.GetParameter("managerId", DataHelper.EmptyString2Null(managerId)),
                    DataHelper.GetParameter("StartPage", userSettings.StartPage),
                    DataHelper.GetParameter("LanguageCode", userSettings.LanguageCode),
                    DataHelper.GetParameter("ColorScheme", userSettings.ColorScheme),
                    DataHelper.GetParameter("UseStartPage", DataHelper.Bool2Int(userSettings.UseStartPage))
                };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, SQL, parameters.ToArray());
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, SQL, parameters.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Logged here and then wrapped as CouldNotSaveDataException. The caller gets the
                // save-specific type, with the database error as its inner exception.
                Log.TraceCatch("Failed adding user settings", ex);
                throw new CouldNotSaveDataException("Failed adding user settings", ex);
            }
        }

        /// <summary>
        /// Uses the same key choice as GetUserSettings: employee_id when employeeId is set,
        /// otherwise manager_id. If no row matches, nothing changes and no error is raised.
        /// </summary>
        public void UpdateUserSettings(int? employeeId, string managerId, UserSettingsCargo userSettings, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            string cmd = 
                "UPDATE user_settings SET start_page = " + DataHelper.GetParameterName("StartPage") + 
                ", language_code = " + DataHelper.GetParameterName("LanguageCode") +
                ", color_scheme = " + DataHelper.GetParameterName("ColorScheme") + 
                ", use_start_page = " + DataHelper.GetParameterName("UseStartPage") + 
                " WHERE {0} = " + DataHelper.GetParameterName("Id");

            try
            {
                // The key parameter is added later, because its value depends on which key column
                // is chosen.
                List<IDataParameter> parameters = new List<IDataParameter>
                {
                    DataHelper.GetParameter("StartPage", userSettings.StartPage),
                    DataHelper.GetParameter("LanguageCode", userSettings.LanguageCode),
                    DataHelper.GetParameter("ColorScheme", userSettings.ColorScheme),
                    DataHelper.GetParameter("UseStartPage", DataHelper.Bool2Int(userSettings.UseStartPage))
                };

                string SQL = null;
                if (employeeId != null)
                {
                    // Only a fixed column name goes through string.Format. The key value itself is
                    // always a bound parameter.
                    SQL = string.Format(cmd, "employee_id");
                    parameters.Add(DataHelper.GetParameter("Id", DataHelper.NullableInt2Null(employeeId)));
                }
                else
                {
                    SQL = string.Format(cmd, "manager_id");
                    parameters.Add(DataHelper.GetParameter("Id", DataHelper.EmptyString2Null(managerId)));
                }

                // An UPDATE that matches no row changes nothing, and ExecuteNonQuery's row count
                // is not checked here.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, SQL, parameters.ToArray());
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, SQL, parameters.ToArray());
                }

            }
            catch (Exception ex)
            {
                // Wrapped the same way as in AddUserSettings, so both write paths surface
                // CouldNotSaveDataException.
                Log.TraceCatch("Failed updating user settings", ex);
                throw new CouldNotSaveDataException("Failed updating user settings", ex);
            }
        }

        /// <summary>
        /// Deletes by employee_id or manager_id, with the same precedence as the read and update
        /// methods. Unlike those two, a failure here is logged and rethrown unchanged.
        /// </summary>
        public void DeleteUserSettings(int? employeeId, string managerId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            string cmd = 
                "DELETE FROM user_settings WHERE {0} = " + DataHelper.GetParameterName("Id");

            try
            {
                // Built empty. The one key parameter is added on whichever branch runs.
                List<IDataParameter> parameters = new List<IDataParameter>();

                string SQL = null;
                if (employeeId != null)
                {
                    SQL = string.Format(cmd, "employee_id");
                    parameters.Add(DataHelper.GetParameter("Id", DataHelper.NullableInt2Null(employeeId)));
                }
                else
                {
                    SQL = string.Format(cmd, "manager_id");
                    parameters.Add(DataHelper.GetParameter("Id", DataHelper.EmptyString2Null(managerId)));
                }

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, SQL, parameters.ToArray());
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, SQL, parameters.ToArray());
                }

            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed deleting user settings", ex);
                // Rethrown as the original exception rather than wrapped, so callers of the delete
                // catch a different type than callers of add or update.
                throw;
            }
        }
        /// <summary>
        /// The column order must match what EmployeeReader expects. This list repeats
        /// EmployeeColumns inline.
        /// </summary>
        public List<EmployeeCargo> GetEmployeeList(ITransactionHelper transaction)
        {
            const string commandText = @"SELECT employee_id,external_employee_id,first_name,last_name,username,email,birth_date,employee_start_date,employee_end_date,
            social_security_number,employee_last_change_date,employee_last_changed_by,initials,vacation_remaining,vacation_taken,
            vacation_allowance_original,vacation_allowance_current,vacation_allowance_last_year,vacation_transfer_year,vacation_counted_in_days,
            swe_days_before_doctor_notice,swe_overtime_hours_limit,swe_overtime_available_hours,swe_working_days_per_week,[password],
            self_declared_sickleave_lock,max_self_declared_leave,self_declared_period,self_declared_rule,self_declared_rule_from_date,
            sick_child_counted_in_hours,sick_child_max_days,sick_child_max_hours,vacation_allowance_without_pay,
            vacation_without_pay_balance,advanced_work_hours,sick_child_adjustment,sick_child_days,sole_custody,phone,reset_token,
            reset_token_timestamp,gender,notification_type_preference FROM employee WHERE employee_id <> -999";

            var retVal = new List<EmployeeCargo>();
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            try
            {
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText);

                // EmployeeReader is created once and follows the current row through the loop.
                var empReader = new EmployeeReader(dataReader);
                while (dataReader.Read())
                {
                    // Built through CreateEmployeeCargoFromReader with no positions attached.
                    var empCargo = CreateEmployeeCargoFromReader(empReader);
                    retVal.Add(empCargo);
                }

            }
            finally
            {
                // The reader is closed on every path, including when a cargo constructor throws in
                // the middle of the loop.
                if (dataReader != null)
                    dataReader.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Normalization runs before the parameters are built, so the sick-child values bound below
        /// are already reconciled with the counting type.
        /// </summary>
        public int NewEmployee(EmployeeCargo newEmployee, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            NormalizeSickChildValuesForSave(newEmployee);
            // An Int32 output parameter that receives the new identity. The cast to int on return
            // requires a 32-bit employee_id.
            var output = DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output);

            // EmptyString2Null turns blank first and last names, username, email, phone, password
            // and last-changed-by into NULL. ExternalEmployeeId, Gender and Initials are bound as
            // given. LastChangeDate is bound unconverted here, while SaveEmployee passes it
            // through EmptyDateTime2Null. An unset start date goes through EmptyDateTime2Null1900
            // and an unset end date through EmptyDateTime2Null, so the two are stored differently.
            var parameters = new IDataParameter[]{
                DataHelper.GetParameter("ExternalEmployeeId", newEmployee.ExternalEmployeeId),
                DataHelper.GetParameter("FirstName", DataHelper.EmptyString2Null(newEmployee.FirstName)),
                DataHelper.GetParameter("LastName", DataHelper.EmptyString2Null(newEmployee.LastName)),
                DataHelper.GetParameter("Username", DataHelper.EmptyString2Null(newEmployee.Username)),
                DataHelper.GetParameter("Email", DataHelper.EmptyString2Null(newEmployee.Email)),
                DataHelper.GetParameter("Phone", DataHelper.EmptyString2Null(newEmployee.Phone)),
                DataHelper.GetParameter("Gender", newEmployee.Gender),
                DataHelper.GetParameter("BirthDate", DataHelper.EmptyNullableDateTime2DbNull(newEmployee.BirthDate)),
                DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null1900(newEmployee.StartDate)),
                DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(newEmployee.EndDate)),
                DataHelper.GetParameter("SocialSecurityNumber", DataHelper.LongMin2null(newEmployee.SocialSecurityNumber)),
                DataHelper.GetParameter("LastChangeDate", newEmployee.LastChangeDate),
                DataHelper.GetParameter("LastChangedBy", DataHelper.EmptyString2Null(newEmployee.LastChangedBy)),
                DataHelper.GetParameter("Initials", newEmployee.Initials),
                DataHelper.GetParameter("VacationRemaining", newEmployee.VacationRemaining),
                DataHelper.GetParameter("VacationTaken", DataHelper.DoubleMin2Zero(newEmployee.VacationTaken)),
                DataHelper.GetParameter("VacationAllowanceOriginal", newEmployee.VacationAllowanceOriginal),
                DataHelper.GetParameter("VacationAllowanceCurrent", newEmployee.VacationAllowanceCurrent),
                DataHelper.GetParameter("VacationAllowanceLastYear", DataHelper.DoubleMin2Zero(newEmployee.VacationAllowanceLastYear)),
                DataHelper.GetParameter("VacationTransferYear", DataHelper.IntMin2inull(newEmployee.VacationTransferYear)),
                DataHelper.GetParameter("VacationCountedInDays", DataHelper.Bool2Int(newEmployee.VacationCountedInDays)),
                DataHelper.GetParameter("SweDaysBeforeDoctorNotice", newEmployee.SweDaysBeforeDoctorNotice),
                DataHelper.GetParameter("SweOvertimeHoursLimit", newEmployee.SweOvertimeHoursLimit),
                DataHelper.GetParameter("SweOvertimeAvailableHours", newEmployee.SweOvertimeAvailableHours),
                DataHelper.GetParameter("SweWorkingDaysPerWeek", newEmployee.SweWorkingDaysPerWeek),
                DataHelper.GetParameter("Password", DataHelper.EmptyString2Null(newEmployee.Password)),
                DataHelper.GetParameter("SelfDeclaredSickLeaveLock", DataHelper.EmptyDateTime2Null(newEmployee.SelfDeclaredSickLeaveLock)),
                DataHelper.GetParameter("MaxSelfDeclaredLeave", DataHelper.IntMin2inull(newEmployee.MaxSelfDeclaredLeave)),
                DataHelper.GetParameter("SelfDeclaredPeriod", DataHelper.IntMin2inull(newEmployee.SelfDeclaredPeriod)),
                DataHelper.GetParameter("SelfDeclaredRule", newEmployee.SelfDeclaredRule),
                DataHelper.GetParameter("SelfDeclaredRuleFromDate", DataHelper.EmptyDateTime2Null(newEmployee.SelfDeclaredRuleFromDate)),
                DataHelper.GetParameter("SickChildCountedInHours", (int)newEmployee.SickChildCountedInHours),
                DataHelper.GetParameter("SickChildMaxDays", DataHelper.IntMin2inull(newEmployee.SickChildMaxDays)),
                DataHelper.GetParameter("SickChildMaxHours", DataHelper.DoubleMinToDBNull(newEmployee.SickChildMaxHours)),
                DataHelper.GetParameter("VacationDaysWithoutPay", newEmployee.VacationDaysWithoutPay),
                DataHelper.GetParameter("VacationWithoutPayBalance", newEmployee.VacationWithoutPayBalance),
                DataHelper.GetParameter("AdvancedWorkHours", DataHelper.NullToDbNull(newEmployee.AdvancedWorkHours)),
                DataHelper.GetParameter("SickChildAdjustment", DataHelper.NullToDbNull(newEmployee.SickChildAdjustment)),
                DataHelper.GetParameter("SickChildDays", DataHelper.NullToDbNull(newEmployee.SickChildDays)),
                DataHelper.GetParameter("SoleCustody", DataHelper.Bool2Int(newEmployee.SoleCustody)),
                DataHelper.GetParameter("PushNotificationType", (int)newEmployee.PushNotificationType),
                output
            };

            // The column list and the VALUES list are matched by position. Adding a column means
            // adding it in both, in the same place.
            var commandText = "INSERT INTO employee (external_employee_id, first_name, last_name, username, email, phone, gender, birth_date, employee_start_date, employee_end_date, social_security_number, employee_last_change_date, employee_last_changed_by, initials, vacation_remaining, vacation_taken, vacation_allowance_original, vacation_allowance_current, vacation_allowance_last_year, vacation_transfer_year, vacation_counted_in_days, swe_days_before_doctor_notice, swe_overtime_hours_limit, swe_overtime_available_hours, swe_working_days_per_week, password, self_declared_sickleave_lock, max_self_declared_leave, self_declared_period, self_declared_rule, self_declared_rule_from_date, sick_child_counted_in_hours, sick_child_max_days, sick_child_max_hours, vacation_allowance_without_pay,vacation_without_pay_balance,advanced_work_hours,sick_child_adjustment,sick_child_days,sole_custody,notification_type_preference) VALUES (" +
                DataHelper.GetParameterName("ExternalEmployeeId") + "," +
                DataHelper.GetParameterName("FirstName") + "," +
                DataHelper.GetParameterName("LastName") + "," +
                DataHelper.GetParameterName("Username") + "," +
                DataHelper.GetParameterName("Email") + "," +
                DataHelper.GetParameterName("Phone") + "," +
                DataHelper.GetParameterName("Gender") + "," +
                DataHelper.GetParameterName("BirthDate") + "," +
                DataHelper.GetParameterName("StartDate") + "," +
                DataHelper.GetParameterName("EndDate") + "," +
                DataHelper.GetParameterName("SocialSecurityNumber") + "," +
                DataHelper.GetParameterName("LastChangeDate") + "," +
                DataHelper.GetParameterName("LastChangedBy") + "," +
                DataHelper.GetParameterName("Initials") + "," +
                DataHelper.GetParameterName("VacationRemaining") + "," +
                DataHelper.GetParameterName("VacationTaken") + "," +
                DataHelper.GetParameterName("VacationAllowanceOriginal") + "," +
                DataHelper.GetParameterName("VacationAllowanceCurrent") + "," +
                DataHelper.GetParameterName("VacationAllowanceLastYear") + "," +
                DataHelper.GetParameterName("VacationTransferYear") + "," +
                DataHelper.GetParameterName("VacationCountedInDays") + "," +
                DataHelper.GetParameterName("SweDaysBeforeDoctorNotice") + "," +
                DataHelper.GetParameterName("SweOvertimeHoursLimit") + "," +
                DataHelper.GetParameterName("SweOvertimeAvailableHours") + "," +
                DataHelper.GetParameterName("SweWorkingDaysPerWeek") + "," +
                DataHelper.GetParameterName("Password") + "," +
                DataHelper.GetParameterName("SelfDeclaredSickLeaveLock") + "," +
                DataHelper.GetParameterName("MaxSelfDeclaredLeave") + "," +
                DataHelper.GetParameterName("SelfDeclaredPeriod") + "," +
                DataHelper.GetParameterName("SelfDeclaredRule") + "," +
                DataHelper.GetParameterName("SelfDeclaredRuleFromDate") + "," +
                DataHelper.GetParameterName("SickChildCountedInHours") + "," +
                DataHelper.GetParameterName("SickChildMaxDays") + "," +
                DataHelper.GetParameterName("SickChildMaxHours") + "," +
                DataHelper.GetParameterName("VacationDaysWithoutPay") + "," +
                DataHelper.GetParameterName("VacationWithoutPayBalance") + "," +
                DataHelper.GetParameterName("AdvancedWorkHours") + "," +
                DataHelper.GetParameterName("SickChildAdjustment") + "," +
                DataHelper.GetParameterName("SickChildDays") + "," +
                DataHelper.GetParameterName("SoleCustody") + "," +
                DataHelper.GetParameterName("PushNotificationType") + ") SELECT " +
                DataHelper.GetParameterName("output") + " = @@IDENTITY";

            // The INSERT and the identity assignment run as one batch on one command, so
            // @@IDENTITY is read in the same session straight after the insert.
            if (transaction == null)
            {
                // ExecuteNonQuery returns no row data. The new id reaches the caller only through
                // the output parameter.
                dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            // The SELECT after the INSERT assigns @@IDENTITY to the output parameter, so the value
            // is read only after ExecuteNonQuery has returned.
            return (int)output.Value;
        }



        /// <summary>
        /// Returns true when the row at the very top of the numeric(15,0) range is present. In that
        /// case MAX(position_id)+1 would step past 15 digits and fail, so the fallback allocator
        /// has to look for a gap instead.
        /// </summary>
        public bool CheckIfPostitionMaxIdIsInUse(ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            // Counts exact matches on the marker literal only. No other row in the table affects
            // the answer.
            var commandText = @"SELECT COUNT(*) FROM employee_position WHERE position_id = " + MaxPositionMarkerSql;
            object objRetVal;
            if (transaction == null)
                objRetVal = dataHelper.ExecuteScalar(CommandType.Text, commandText);
            else
                objRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText);

            // COUNT(*) always returns one row, so the scalar is never null here.
            var retVal = Convert.ToInt32(objRetVal);
            return retVal != 0;
        }

        /// <summary>
        /// Returns the lowest id whose successor is missing, plus one. Example: ids 1, 2, 3, 7 and
        /// the marker give 4. The resigned marker is left out so that -999998 is never returned.
        /// </summary>
        public long GetNextPositionIdGap(ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            // A self-join pairs each id with its successor. A row with no successor marks the end
            // of a run of ids, and MIN picks the lowest such end. The top marker never has a
            // successor, so it is always a candidate, but any lower gap wins.
            var commandText = $@"
        SELECT MIN(e1.position_id) + 1
            FROM employee_position e1
            LEFT JOIN employee_position e2 on e1.position_id = e2.position_id - 1
            WHERE e2.position_id IS NULL AND e1.position_id <> {SentinelResignedPositionIdSql}";

            // Only the marker check in NewEmployeePosition calls this, and it runs inside the
            // caller's transaction when one is given.
            object objRetVal;
            if (transaction != null)
                objRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText);
            else
                objRetVal = dataHelper.ExecuteScalar(CommandType.Text, commandText);

            // Reached only when the max marker row is present, so the table is not empty and MIN
            // returns a value.
            long retVal = Convert.ToInt64(objRetVal);
            return retVal;
        }

        // True when dbo.employee_position_id_seq exists in the current database. A confirmed result is
        // cached per database name, so a process working against several databases checks each of them;
        // a negative result is never cached, so the check re-runs until the sequence is confirmed.
        public bool EmployeePositionSequenceExists(ITransactionHelper transaction)
        {
            // Without a transaction there is no database name to key on. In that case nothing is
            // cached, and the probe runs on every call.
            string database = transaction?.Connection?.Database;
            // An empty database name is treated like a missing one, so the cache is skipped.
            bool keyable = !string.IsNullOrEmpty(database);
            // Only true is ever written to the cache, so a hit here always means the sequence was
            // confirmed for this database.
            if (keyable && _sequenceConfirmedByDb.TryGetValue(database, out bool confirmed) && confirmed)
            {
                return true;
            }

            // The probe uses the caller's transaction. When that is null it runs on DapperHelper's
            // own connection.
            if (ProbeEmployeePositionSequence(transaction))
            {
                // Uses the indexer instead of TryAdd or Add, so two threads confirming the same
                // database at once simply write the same value.
                if (keyable) _sequenceConfirmedByDb[database] = true;
                return true;
            }

            // Only a flag check, not an atomic swap. Two threads arriving together may both log
            // the warning, which costs nothing beyond a duplicate line.
            if (!_missingSequenceWarned)
            {
                // The flag is set before logging, which narrows the window in which a second
                // thread also logs.
                _missingSequenceWarned = true;
                Log.Warn("employee_position_id_seq is missing - falling back to the legacy MAX(position_id)+1 allocator. "
                    + "This database is NOT deadlock-safe for concurrent position creation; apply the "
                    + "employee_position_id_seq migration.");
            }
            // False sends NewEmployeePosition on to the marker check and, inside the batch, to the
            // MAX(position_id)+1 branch.
            return false;
        }

        /// <summary>
        /// Checks sys.sequences in the dbo schema by name, inside the current database only.
        /// </summary>
        private static bool ProbeEmployeePositionSequence(ITransactionHelper transaction)
        {
            // CASE returns 1 or 0, and the != 0 turns that into a bool. The allocator batch
            // repeats the same existence test as @hasSequence, so the batch does not depend on
            // this cached answer.
            return DapperHelper.ExecuteScalar<int>(
                "SELECT CASE WHEN EXISTS (SELECT 1 FROM sys.sequences WHERE name = 'employee_position_id_seq' "
                + "AND schema_id = SCHEMA_ID('dbo')) THEN 1 ELSE 0 END", null, transaction) != 0;
        }

        /// <summary>
        /// A PositionId of -1 means "generate". Any other value is an explicit request that falls
        /// back to a generated id when it is already in use. The id that was actually stored is
        /// returned.
        /// </summary>
        public long NewEmployeePosition(EmployeePositionCargo newEmployeePosition, ITransactionHelper transaction)
        {
            // Kept for the log message, because the cargo's PositionId may be overwritten further
            // down.
            long requestedId = newEmployeePosition.PositionId;
            bool collapsedToGenerated = false;

            // -1 skips the check, since a generated request has no id to look up.
            if (newEmployeePosition.PositionId != -1)
            {
                // A new AnsattSqlDB is created only for this check. The only thing it shares with
                // this class is the transaction.
                var employeeData = new AnsattSqlDB();
                // Checked through AnsattSqlDB in the same transaction. A concurrent insert of the
                // same id after this check is left to the duplicate-key handling in the batch.
                var isPositionIdInUse = employeeData.CheckIfPositionIdIsInUse(newEmployeePosition.PositionId, transaction);

                if (isPositionIdInUse)
                {
                    // Turning the request into -1 sends it down the generated path below and
                    // through the three-attempt retry in the batch.
                    newEmployeePosition.PositionId = -1;
                    collapsedToGenerated = true;
                }
            }

            // Only while the fallback branch is still reachable. Once employee_position_id_seq exists the
            // allocator ignores @PositionId entirely for generated ids. The probe runs first because it
            // hits the per-database cache; the MAX() scan is what it protects.
            if (newEmployeePosition.PositionId == -1
                && !EmployeePositionSequenceExists(transaction)
                && CheckIfPostitionMaxIdIsInUse(transaction))
            {
                // The gap id is passed as if it were explicit. The batch then inserts it with one
                // attempt instead of computing MAX()+1, which would overflow past the marker.
                newEmployeePosition.PositionId = GetNextPositionIdGap(transaction);
            }

            // This call changes the cargo: afterwards PositionId holds -1, the gap id or the
            // original explicit value. Only the return value is the stored id. Example: a request
            // for 500 that is already taken, with the sequence present, becomes -1, the batch
            // draws the next sequence value, say 812, and the info line names 500 and 812.
            long createdPositionId = SaveNewEmployeePosition(newEmployeePosition, transaction);

            // A caller that requested an explicit id already in use gets a generated identifier instead.
            if (collapsedToGenerated)
            {
                // Logged after the insert, so the message shows both the id that was requested and
                // the id actually stored.
                Log.Info(string.Format("Requested explicit position_id {0} is already in use; a generated position_id {1} was allocated instead.", requestedId, createdPositionId));
            }

            // The explicit path and the generated path both end here with the id the batch
            // actually inserted.
            return createdPositionId;
        }

        /// <summary>
        /// Runs one T-SQL batch that picks the id, advances the sequence when needed, and inserts
        /// the row. Returns the position_id actually inserted. A PositionId of -1 asks for a
        /// generated id, and any other value is inserted as given.
        /// </summary>
        public long SaveNewEmployeePosition(EmployeePositionCargo newEmployeePosition, ITransactionHelper transaction)
        {
            // The batch runs in one round trip. It reads @PositionId into @input, allows three
            // attempts for a generated id and one for an explicit id, and checks sys.sequences
            // itself. An explicit id may first move the sequence forward. The loop then chooses an
            // id, tries the INSERT inside TRY...CATCH, and on duplicate key 2601 or 2627 tries
            // again while attempts remain. It finishes by writing @AllocationAttempts and
            // selecting the id used.
            var dataHelper = DataHelper.GetDataHelperObject();

            // Output parameters: the number of insert attempts, and whether the ceiling guard skipped
            // the sequence advance.
            var allocationAttempts = DataHelper.GetParameter("AllocationAttempts", GeneralDbType.Int, 4, ParameterDirection.Output);
            // The batch sets this to 0 first, so the value is 1 only when an explicit id lies
            // above the ceiling and is not the marker itself.
            var ceilingSkipped = DataHelper.GetParameter("CeilingSkipped", GeneralDbType.Int, 4, ParameterDirection.Output);

            // The order of this array does not matter to the SQL, which refers to every parameter
            // by name. Both output parameters are read after execution.
            var parameters = new[]
            {
                DataHelper.GetParameter("PositionId", newEmployeePosition.PositionId),
                DataHelper.GetParameter("EmployeeId", newEmployeePosition.EmployeeId),
                DataHelper.GetParameter("ExternalPositionId", DataHelper.EmptyString2Null(newEmployeePosition.ExternalPositionId)),
                DataHelper.GetParameter("CompanyId", newEmployeePosition.CompanyId),
                DataHelper.GetParameter("DepartmentId", newEmployeePosition.DepartmentId),
                DataHelper.GetParameter("CardNumber", DataHelper.LongMin2null(newEmployeePosition.CardNumber)),
                DataHelper.GetParameter("AccessGroupId", DataHelper.IntMin2inull(newEmployeePosition.AccessGroupId)),
                DataHelper.GetParameter("SalaryTableId", newEmployeePosition.SalaryTableId),
                DataHelper.GetParameter("Pfield1Id", DataHelper.EmptyString2Null(newEmployeePosition.Pfield1Id)),
                DataHelper.GetParameter("Pfield2Id", DataHelper.EmptyString2Null(newEmployeePosition.Pfield2Id)),
                DataHelper.GetParameter("Pfield3Id", DataHelper.EmptyString2Null(newEmployeePosition.Pfield3Id)),
                DataHelper.GetParameter("Pfield4Id", DataHelper.EmptyString2Null(newEmployeePosition.Pfield4Id)),
                DataHelper.GetParameter("Pfield5Id", DataHelper.EmptyString2Null(newEmployeePosition.Pfield5Id)),
                DataHelper.GetParameter("SalaryId", DataHelper.EmptyString2Null(newEmployeePosition.SalaryId)),
                DataHelper.GetParameter("WorkingPercentage", newEmployeePosition.WorkingPercentage),
                DataHelper.GetParameter("HourlyWage", DataHelper.DoubleMinToDBNull(newEmployeePosition.HourlyWage)),
                DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null1900(newEmployeePosition.StartDate)),
                DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(newEmployeePosition.EndDate)),
                DataHelper.GetParameter("PositionCategoryId", DataHelper.IntMin2inull(newEmployeePosition.PositionCategoryId)),
                DataHelper.GetParameter("CanFinishJob", DataHelper.Bool2Int(newEmployeePosition.CanFinishJob)),
                DataHelper.GetParameter("CostCenterId", DataHelper.IntMin2inull(newEmployeePosition.CostCenterId)),
                DataHelper.GetParameter("LastChangeDate", DataHelper.EmptyDateTime2Null(newEmployeePosition.LastChangeDate)),
                DataHelper.GetParameter("LastChangedBy", DataHelper.EmptyString2Null(newEmployeePosition.LastChangedBy)),
                DataHelper.GetParameter("DefaultJobSelection", newEmployeePosition.DefaultJobSelection),
                DataHelper.GetParameter("CostCenterType", newEmployeePosition.CostCenterType),
                DataHelper.GetParameter("VariableExtrasDefaultType", newEmployeePosition.VariableExtrasDefaultType),
                DataHelper.GetParameter("SetupId", DataHelper.IntMin2inull(newEmployeePosition.SetupId)),
                DataHelper.GetParameter("CanEnterQuantityAndDefects", DataHelper.Bool2Int(newEmployeePosition.CanEnterQuantityAndDefects)),
                DataHelper.GetParameter("ProjectSetupId", DataHelper.IntMin2inull(newEmployeePosition.ProjectSetupId)),
                DataHelper.GetParameter("WintidofficeAccess", DataHelper.Bool2Int(newEmployeePosition.WintidofficeAccess)),
                DataHelper.GetParameter("MinwintidAccess", DataHelper.Bool2Int(newEmployeePosition.MinwintidAccess)),
                DataHelper.GetParameter("ManagerEmployeeId", DataHelper.IntMin2inull(newEmployeePosition.ManagerEmployeeId)),
                DataHelper.GetParameter("Description", DataHelper.EmptyString2Null(newEmployeePosition.Description)),
                DataHelper.GetParameter("IsPrimaryPosition", DataHelper.Bool2Int(newEmployeePosition.IsPrimaryPosition)),
                DataHelper.GetParameter("JobChoiceMethod", (int)newEmployeePosition.JobChoiceMethod),
                DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(newEmployeePosition.CorrelationId)),
                DataHelper.GetParameter("IsDeleted", DataHelper.Bool2Int(newEmployeePosition.IsDeleted)),
                DataHelper.GetParameter("WeekWorkHours", DataHelper.DoubleMinOr0ToDBNull(newEmployeePosition.WeekWorkHours)),
                allocationAttempts,
                ceilingSkipped,
            };

            // UPDLOCK: serializes the fallback MAX()+1 allocation when employee_position_id_seq is absent.

            // Every path is bounded. The sequence branch retries a duplicate key with a FRESH next value
            // (reusing a collided id would fail identically on every attempt), and the explicit branch
            // gets one attempt - retrying it could only repeat the same duplicate key.
            //
            // The explicit branch first advances the sequence past @PositionId (forward-only, by the
            // measured gap), so a caller-driven id is already in the sequence's past and will not be
            // issued again through normal allocation.
            //
            // The ceiling guard sits on the advance: an explicit id above ParityAdvanceCeiling does not
            // advance the sequence; it is flagged through @CeilingSkipped and logged below.
            var commandText = $@"
        BEGIN
        declare @input numeric(15,0);
        select @input = {DataHelper.GetParameterName("PositionId")};
        declare @newPositionId numeric(15,0);
        declare @attempt int = 1;
        -- The explicit branch gets exactly one attempt: retrying a caller-chosen id would either repeat
        -- the identical collision or silently substitute a different id for the one the caller asked for
        -- (usually the employee's payroll number).
        declare @maxAttempts int = case when @input = -1 then 3 else 1 end;
        declare @hasSequence bit = case when exists (select 1 from sys.sequences
            where name = 'employee_position_id_seq' and schema_id = SCHEMA_ID('dbo')) then 1 else 0 end;
        select {DataHelper.GetParameterName("CeilingSkipped")} = 0;

        if @input <> -1
        begin
            -- EXPLICIT id: advance the sequence past it BEFORE the insert, so the sequence is past it
            -- and will not issue it again through normal allocation (a near-ceiling id is skipped by the
            -- guard below and stays a collision candidate). Before, not after: the sequence advance is
            -- non-transactional and immediately visible to every other session, while the inserted row
            -- stays invisible until commit - advancing after the insert would leave a window as long as
            -- the caller's transaction in which a concurrent generated allocation draws this very id and
            -- one of the two dies with a duplicate key. Advancing first shrinks that window to the
            -- microseconds between a concurrent draw and this advance; a loss inside it still surfaces
            -- as a duplicate key, accepted because this branch never retries (see the catch below).
            select @newPositionId = @input;
            if @newPositionId is not null
               and @newPositionId >= 1                  -- corrupt input; also keeps the catch-up distance positive
               and @newPositionId <> {SentinelResignedPositionIdSql}  -- the resigned-position marker row, never a real id
               and @newPositionId <= {ParityAdvanceCeilingSql}  -- ceiling guard: advancing into the top 1,000,000 of
                                                        -- numeric(15,0) would exhaust the sequence and stop
                                                        -- ALL position creation, so skip the advance instead
               and @hasSequence = 1
            begin
                -- Forward-only catch-up. sp_sequence_get_range has no advance-only-if-behind mode and can
                -- never move the sequence backward, so: peek one value, then consume the measured gap.
                -- If another session moves the sequence between the two calls we only land higher -
                -- overshoot costs unused ids, never a collision.
                -- The comparison is <=, not <: for a never-used sequence current_value IS the value the
                -- first NEXT VALUE FOR will return, so equality still means it is about to re-issue this id.
                declare @cur numeric(38,0) = (
                    select convert(numeric(38,0), sq.current_value)
                    from sys.sequences sq
                    join sys.schemas sc on sc.schema_id = sq.schema_id
                    where sq.name = N'employee_position_id_seq' and sc.name = N'dbo');
                if @cur is not null and @cur <= @newPositionId
                begin
                    declare @rangeFirst sql_variant;
                    declare @firstIssued numeric(38,0);
                    exec sys.sp_sequence_get_range
                        @sequence_name     = N'[dbo].[employee_position_id_seq]',
                        @range_size        = 1,
                        @range_first_value = @rangeFirst output;
                    set @firstIssued = convert(numeric(38,0), @rangeFirst);
                    if @firstIssued < @newPositionId
                    begin
                        declare @rangeSize bigint = convert(bigint, @newPositionId - @firstIssued);
                        exec sys.sp_sequence_get_range
                            @sequence_name     = N'[dbo].[employee_position_id_seq]',
                            @range_size        = @rangeSize,
                            @range_first_value = @rangeFirst output;
                    end
                end
            end
            else if @newPositionId > {ParityAdvanceCeilingSql} and @newPositionId <> {MaxPositionMarkerSql}
                select {DataHelper.GetParameterName("CeilingSkipped")} = 1; -- a real near-ceiling id (not the max-in-use marker); the caller logs it
        end

        while 1 = 1
        begin
            if @input = -1
            begin
                -- GENERATED id: a fresh value on EVERY attempt - reusing a collided value guarantees the
                -- same duplicate key again.
                if @hasSequence = 1
                    set @newPositionId = next value for dbo.employee_position_id_seq;
                else
                    select @newPositionId = MAX(position_id)+1 from employee_position(UPDLOCK) WHERE employee_position.position_id <> {SentinelResignedPositionIdSql};
            end
            else
                select @newPositionId = @input;

            begin try
                -- No savepoint (SAVE TRANSACTION) is taken here: the INSERT below is a single statement,
                -- so a 2601/2627 failure is statement-atomic and leaves the transaction committable -
                -- there is nothing to roll back before retrying with a fresh id. A savepoint was tried
                -- here in 2026-08, the only one in the repository; rolling back a test transaction that
                -- carried it tripped a SQL Server engine assertion (countmgr.cpp:1289) and self-shut-down
                -- both CI instances on every run. Do not reintroduce one. The bounded TRY...CATCH retry
                -- on 2601/2627 itself is accepted deliberately.
                INSERT INTO Employee_Position (employee_id, external_position_id,position_id,company_id,department_id,card_number,access_group_id,
                                        salary_table_id,pfield1_id,pfield2_id,pfield3_id,pfield4_id,pfield5_id,salary_id,
                                        working_percentage,hourly_wage,position_start_date,position_end_date,position_category_id,
                                        can_finish_job,cost_center_id,position_last_change_date,position_last_changed_by,
                                        default_job_selection,cost_center_type,var_extra_default_type,setup_id,can_enter_qty_defects,
                                        project_setup_id,wintidoffice_access,minwintid_access,manager_employee_id, description,
                                        primary_position, job_choice_method, position_correlation_id, deleted, week_work_hours)
        VALUES ({DataHelper.GetParameterName("EmployeeId")},{DataHelper.GetParameterName("ExternalPositionId")},@newPositionId,{DataHelper.GetParameterName("CompanyId")},{DataHelper.GetParameterName("DepartmentId")},{DataHelper.GetParameterName("CardNumber")},{DataHelper.GetParameterName("AccessGroupId")},{DataHelper.GetParameterName("SalaryTableId")},{DataHelper.GetParameterName("Pfield1Id")},{DataHelper.GetParameterName("Pfield2Id")},{DataHelper.GetParameterName("Pfield3Id")},{DataHelper.GetParameterName("Pfield4Id")},{DataHelper.GetParameterName("Pfield5Id")},{DataHelper.GetParameterName("SalaryId")},{DataHelper.GetParameterName("WorkingPercentage")},{DataHelper.GetParameterName("HourlyWage")},{DataHelper.GetParameterName("StartDate")},{DataHelper.GetParameterName("EndDate")},{DataHelper.GetParameterName("PositionCategoryId")},{DataHelper.GetParameterName("CanFinishJob")},{DataHelper.GetParameterName("CostCenterId")},{DataHelper.GetParameterName("LastChangeDate")},{DataHelper.GetParameterName("LastChangedBy")},{DataHelper.GetParameterName("DefaultJobSelection")},{DataHelper.GetParameterName("CostCenterType")},{DataHelper.GetParameterName("VariableExtrasDefaultType")},{DataHelper.GetParameterName("SetupId")},{DataHelper.GetParameterName("CanEnterQuantityAndDefects")},{DataHelper.GetParameterName("ProjectSetupId")},{DataHelper.GetParameterName("WintidofficeAccess")},{DataHelper.GetParameterName("MinwintidAccess")},{DataHelper.GetParameterName("ManagerEmployeeId")},{DataHelper.GetParameterName("Description")},{DataHelper.GetParameterName("IsPrimaryPosition")},{DataHelper.GetParameterName("JobChoiceMethod")},{DataHelper.GetParameterName("CorrelationId")},{DataHelper.GetParameterName("IsDeleted")},{DataHelper.GetParameterName("WeekWorkHours")});
                break;
            end try
            begin catch
                -- XACT_STATE() = -1 means the transaction is doomed: no further statement can
                -- commit, so retrying the INSERT would only throw a secondary error masking the
                -- real one. Surface the original as-is.
                if XACT_STATE() = -1 throw;
                -- Retry duplicate keys only: 2627 is the clustered PK on position_id, 2601 the unique
                -- index on position_id + start date. Everything else stays loud on the first occurrence -
                -- 1205 in particular, because the sequence allocator exists to remove that deadlock and
                -- retrying it here would hide a regression of exactly that.
                if ERROR_NUMBER() not in (2601, 2627) throw;
                if @attempt >= @maxAttempts throw;
                set @attempt = @attempt + 1;
            end catch
        end

        select {DataHelper.GetParameterName("AllocationAttempts")} = @attempt;
        select @newPositionId;
        END";

            // Worked example of the catch-up in the batch. The sequence has last issued 100, so
            // current_value is 100, and the explicit id is 150. The peek draws 101, the gap is 150
            // - 101 = 49, and the second range uses 102 to 150. The next generated id is therefore
            // 151.
            long newId;

            // Without the sequence, a generated request reads MAX(position_id)+1 under UPDLOCK and
            // skips the -999999 row. Example: real ids up to 40 give 41. If 41 hits a duplicate
            // key, the next attempt reads MAX again, and after the third failure the error reaches
            // this call.
            if (transaction == null)
            {
                // The variable assignments in the batch return no rows. The last SELECT
                // @newPositionId is the first result set, and that is what ExecuteScalar returns.
                newId = Convert.ToInt64(dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters));
            }
            else
            {
                // Sequence values drawn in the batch, including those the catch-up consumes, are
                // not returned if the caller's transaction later rolls back, so the ids can have
                // holes. Convert.ToInt64 turns the numeric(15,0) result, which ADO.NET delivers as
                // decimal, into a long.
                newId = Convert.ToInt64(dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters));
            }

            // More than one attempt means the sequence issued an id already present in the table.
            object attempts = allocationAttempts.Value;
            // A missing output value counts as one attempt, so the collision notice below is never
            // logged on missing data.
            int attemptCount = attempts == null || attempts == DBNull.Value ? 1 : Convert.ToInt32(attempts);
            // Under the sequence, any count above 1 means a value it issued was already in the
            // table. That can happen after explicit ids that the catch-up skipped or lost a race
            // for.
            if (attemptCount > 1)
            {
                // Reaching this line means a later attempt succeeded. Only the generated path can
                // show more than one attempt, because an explicit id is limited to one.
                Log.Info(string.Format(
                    "employee_position id allocation collided and was retried ({0} attempts): dbo.employee_position_id_seq issued an id already present in employee_position. Check dbo.vw_employee_position_id_allocator_status for how the sequence sits relative to the table.",
                    attemptCount));
            }

            // A skipped advance near the ceiling is logged once per process.
            object skipped = ceilingSkipped.Value;
            // The first flagged insert in the process wins the exchange and logs. Every later one
            // finds 1 and stays silent, even against a different database.
            if (skipped != null && skipped != DBNull.Value && Convert.ToInt32(skipped) != 0
                && Interlocked.Exchange(ref _parityAdvanceCeilingSkipWarned, 1) == 0)
            {
                // Example under the guard: explicit 999999998999999 equals the ceiling and still
                // advances the sequence. 999999999000000 skips the advance and sets
                // CeilingSkipped, which leads here. The marker 999999999999999 skips the advance
                // without the flag. The PositionId shown is the explicit id, since only that path
                // can set the flag.
                Log.Warn(string.Format(
                    "position_id {0} is within {1} of the numeric(15,0) ceiling; parity-advance skipped. " +
                    "This database needs position-id remediation.",
                    newEmployeePosition.PositionId, ParityAdvanceHeadroom));
            }

            // This is the id of the attempt that succeeded. Any failed allocation has already left
            // as an exception from ExecuteScalar.
            return newId;
        }

        /// <summary>
        /// Returns whichever is higher, the largest real position_id or the sequence's current
        /// value. The marker and the resigned row are left out, so neither can mask the real high
        /// point. Example: table max 500 and sequence 620 give 620. With an empty table and no
        /// sequence, the result is 0.
        /// </summary>
        public long GetPositionIdAllocatorHighWaterMark(ITransactionHelper transaction)
        {
            // Whichever side of the allocator is ahead: the current table high-water mark, or the
            // sequence's current value.
            return DapperHelper.ExecuteScalar<long>($@"
        SELECT MAX(v) FROM (VALUES
            ((SELECT ISNULL(MAX(position_id), 0) FROM employee_position WHERE position_id <> {SentinelResignedPositionIdSql} AND position_id <> {MaxPositionMarkerSql})),
            (ISNULL((SELECT CONVERT(numeric(15,0), sq.current_value)
                       FROM sys.sequences sq JOIN sys.schemas sc ON sc.schema_id = sq.schema_id
                      WHERE sq.name = N'employee_position_id_seq' AND sc.name = N'dbo'), 0))
        ) x(v)", null, transaction);
        }

        /// <summary>
        /// Rewrites every employee column that NewEmployee writes, matched by employee_id. First
        /// name, last name, username and password are bound as the cargo holds them rather than
        /// through EmptyString2Null. The row count is not returned, so an id that matches nothing,
        /// -999 included, changes nothing and raises no error.
        /// </summary>
        public void SaveEmployee(EmployeeCargo employee, ITransactionHelper transaction)
        {
            // Gets its own DataHelper object, like every method here. No helper is kept between
            // calls.
            var dataHelper = DataHelper.GetDataHelperObject();
            // Normalization mutates the cargo passed in, so after saving, the caller sees the
            // reconciled sick-child values.
            NormalizeSickChildValuesForSave(employee);

            // EmployeeId is the last parameter and appears only in the WHERE clause.
            // PushNotificationType is passed as the enum value here, whereas NewEmployee casts it
            // to int first.
            var parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("ExternalEmployeeId", employee.ExternalEmployeeId),
                DataHelper.GetParameter("FirstName", employee.FirstName),
                DataHelper.GetParameter("LastName", employee.LastName),
                DataHelper.GetParameter("Username", employee.Username),
                DataHelper.GetParameter("Email", DataHelper.EmptyString2Null(employee.Email)),
                DataHelper.GetParameter("Phone", DataHelper.EmptyString2Null(employee.Phone)),
                DataHelper.GetParameter("Gender", employee.Gender),
                DataHelper.GetParameter("BirthDate", DataHelper.EmptyNullableDateTime2DbNull(employee.BirthDate)),
                DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null1900(employee.StartDate)),
                DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(employee.EndDate)),
                DataHelper.GetParameter("SocialSecurityNumber", DataHelper.LongMin2null(employee.SocialSecurityNumber)),
                DataHelper.GetParameter("LastChangeDate", DataHelper.EmptyDateTime2Null(employee.LastChangeDate)),
                DataHelper.GetParameter("LastChangedBy", DataHelper.EmptyString2Null(employee.LastChangedBy)),
                DataHelper.GetParameter("Initials", employee.Initials),
                DataHelper.GetParameter("VacationRemaining", employee.VacationRemaining),
                DataHelper.GetParameter("VacationTaken", DataHelper.DoubleMin2Zero(employee.VacationTaken)),
                DataHelper.GetParameter("VacationAllowanceOriginal", employee.VacationAllowanceOriginal),
                DataHelper.GetParameter("VacationAllowanceCurrent", employee.VacationAllowanceCurrent),
                DataHelper.GetParameter("VacationAllowanceLastYear", DataHelper.DoubleMin2Zero(employee.VacationAllowanceLastYear)),
                DataHelper.GetParameter("VacationTransferYear", DataHelper.IntMin2inull(employee.VacationTransferYear)),
                DataHelper.GetParameter("VacationCountedInDays", DataHelper.Bool2Int(employee.VacationCountedInDays)),
                DataHelper.GetParameter("SweDaysBeforeDoctorNotice", employee.SweDaysBeforeDoctorNotice),
                DataHelper.GetParameter("SweOvertimeHoursLimit", employee.SweOvertimeHoursLimit),
                DataHelper.GetParameter("SweOvertimeAvailableHours", employee.SweOvertimeAvailableHours),
                DataHelper.GetParameter("SweWorkingDaysPerWeek", employee.SweWorkingDaysPerWeek),
                DataHelper.GetParameter("Password", employee.Password),
                DataHelper.GetParameter("SelfDeclaredSickLeaveLock", DataHelper.EmptyDateTime2Null(employee.SelfDeclaredSickLeaveLock)),
                DataHelper.GetParameter("MaxSelfDeclaredLeave", DataHelper.IntMin2inull(employee.MaxSelfDeclaredLeave)),
                DataHelper.GetParameter("SelfDeclaredPeriod", DataHelper.IntMin2inull(employee.SelfDeclaredPeriod)),
                DataHelper.GetParameter("SelfDeclaredRule", employee.SelfDeclaredRule),
                DataHelper.GetParameter("SelfDeclaredRuleFromDate", DataHelper.EmptyDateTime2Null(employee.SelfDeclaredRuleFromDate)),
                DataHelper.GetParameter("SickChildCountedInHours", (int)employee.SickChildCountedInHours),
                DataHelper.GetParameter("SickChildMaxDays", DataHelper.IntMin2inull(employee.SickChildMaxDays)),
                DataHelper.GetParameter("SickChildMaxHours", DataHelper.DoubleMinToDBNull(employee.SickChildMaxHours)),
                DataHelper.GetParameter("VacationDaysWithoutPay", employee.VacationDaysWithoutPay),
                DataHelper.GetParameter("VacationWithoutPayBalance", employee.VacationWithoutPayBalance),
                DataHelper.GetParameter("AdvancedWorkHours", DataHelper.NullToDbNull(employee.AdvancedWorkHours)),
                DataHelper.GetParameter("SickChildAdjustment", DataHelper.NullToDbNull(employee.SickChildAdjustment)),
                DataHelper.GetParameter("SickChildDays", DataHelper.NullToDbNull(employee.SickChildDays)),
                DataHelper.GetParameter("SoleCustody", DataHelper.Bool2Int(employee.SoleCustody)),
                DataHelper.GetParameter("PushNotificationType", employee.PushNotificationType),
                DataHelper.GetParameter("EmployeeId", employee.EmployeeId)

            };

            // The SET list is built one column at a time. Each assignment has to use the same
            // parameter name as the array above, or the statement fails when it runs.
            string SQL = "UPDATE Employee set external_employee_id=" + DataHelper.GetParameterName("ExternalEmployeeId");       
            SQL += ", first_name=" + DataHelper.GetParameterName("FirstName");
            SQL += ", last_name=" + DataHelper.GetParameterName("LastName");
            SQL += ", username=" + DataHelper.GetParameterName("Username");
            SQL += ", email=" + DataHelper.GetParameterName("Email");
            SQL += ", phone=" + DataHelper.GetParameterName("Phone");
            SQL += ", gender=" + DataHelper.GetParameterName("Gender");
            SQL += ", birth_date=" + DataHelper.GetParameterName("BirthDate");
            SQL += ", employee_start_date=" + DataHelper.GetParameterName("StartDate");
            SQL += ", employee_end_date=" + DataHelper.GetParameterName("EndDate");
            SQL += ", social_security_number=" + DataHelper.GetParameterName("SocialSecurityNumber");
            SQL += ", employee_last_change_date=" + DataHelper.GetParameterName("LastChangeDate");
            SQL += ", employee_last_changed_by=" + DataHelper.GetParameterName("LastChangedBy");
            SQL += ", initials=" + DataHelper.GetParameterName("Initials");
            SQL += ", vacation_remaining=" + DataHelper.GetParameterName("VacationRemaining");
            SQL += ", vacation_taken=" + DataHelper.GetParameterName("VacationTaken");
            SQL += ", vacation_allowance_original=" + DataHelper.GetParameterName("VacationAllowanceOriginal");
            SQL += ", vacation_allowance_current=" + DataHelper.GetParameterName("VacationAllowanceCurrent");
            SQL += ", vacation_allowance_last_year=" + DataHelper.GetParameterName("VacationAllowanceLastYear");
            SQL += ", vacation_transfer_year=" + DataHelper.GetParameterName("VacationTransferYear");
            SQL += ", vacation_counted_in_days=" + DataHelper.GetParameterName("VacationCountedInDays");
            SQL += ", swe_days_before_doctor_notice=" + DataHelper.GetParameterName("SweDaysBeforeDoctorNotice");
            SQL += ", swe_overtime_hours_limit=" + DataHelper.GetParameterName("SweOvertimeHoursLimit");
            SQL += ", swe_overtime_available_hours=" + DataHelper.GetParameterName("SweOvertimeAvailableHours");
            SQL += ", swe_working_days_per_week=" + DataHelper.GetParameterName("SweWorkingDaysPerWeek");
            // Password is written on every save. A caller changing other fields must carry the
            // current password in the cargo, or the stored one is replaced.
            SQL += ", password=" + DataHelper.GetParameterName("Password");
            SQL += ", self_declared_sickleave_lock=" + DataHelper.GetParameterName("SelfDeclaredSickLeaveLock");
            SQL += ", max_self_declared_leave=" + DataHelper.GetParameterName("MaxSelfDeclaredLeave");
            SQL += ", self_declared_period=" + DataHelper.GetParameterName("SelfDeclaredPeriod");
            SQL += ", self_declared_rule=" + DataHelper.GetParameterName("SelfDeclaredRule");
            SQL += ", self_declared_rule_from_date=" + DataHelper.GetParameterName("SelfDeclaredRuleFromDate");
            SQL += ", sick_child_counted_in_hours=" + DataHelper.GetParameterName("SickChildCountedInHours");
            SQL += ", sick_child_max_days=" + DataHelper.GetParameterName("SickChildMaxDays");
            SQL += ", sick_child_max_hours=" + DataHelper.GetParameterName("SickChildMaxHours");
            // vacation_allowance_without_pay is fed from VacationDaysWithoutPay, the same pairing
            // NewEmployee uses.
            SQL += ", vacation_allowance_without_pay=" + DataHelper.GetParameterName("VacationDaysWithoutPay");
            SQL += ", vacation_without_pay_balance=" + DataHelper.GetParameterName("VacationWithoutPayBalance");
            SQL += ", advanced_work_hours=" + DataHelper.GetParameterName("AdvancedWorkHours");
            SQL += ", sick_child_adjustment=" + DataHelper.GetParameterName("SickChildAdjustment");
            SQL += ", sick_child_days=" + DataHelper.GetParameterName("SickChildDays");
            SQL += ", sole_custody=" + DataHelper.GetParameterName("SoleCustody");
            SQL += ", notification_type_preference=" + DataHelper.GetParameterName("PushNotificationType");
            // The placeholder employee -999 is never updated, even when its id is passed in
            // explicitly.
            SQL += " WHERE employee_id=" + DataHelper.GetParameterName("EmployeeId") + " AND employee_id <> -999";

            // The two branches differ only in whether the update joins the caller's transaction.
            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, SQL, parameters);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, SQL, parameters);
            }
        }

        /// <summary>
        /// Matches on employee id and position id together, so a position id that belongs to a
        /// different employee is not touched.
        /// </summary>
        public void SaveEmployeePosition(EmployeePositionCargo employeePosition, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            // The UPDATE runs through ExecuteReader. The reader returns no rows and is closed in
            // finally.
            IDataReader dataReader = null;
            // position_id is set to the same value that the WHERE clause matches, so this update
            // never renumbers a position. Renumbering goes through the ChangePositionIdIn methods
            // below.
            string SQL = 
"UPDATE Employee_Position set position_id=" + DataHelper.GetParameterName("PositionId") +
", external_position_id=" + DataHelper.GetParameterName("ExternalPositionId") +
", company_id=" + DataHelper.GetParameterName("CompanyId") +
", department_id=" + DataHelper.GetParameterName("DepartmentId") +
", card_number=" + DataHelper.GetParameterName("CardNumber") +
", access_group_id=" + DataHelper.GetParameterName("AccessGroupId") +
", salary_table_id=" + DataHelper.GetParameterName("SalaryTableId") +
", pfield1_id="+ DataHelper.GetParameterName("Pfield1Id") +
", pfield2_id="+ DataHelper.GetParameterName("Pfield2Id") +
", pfield3_id="+ DataHelper.GetParameterName("Pfield3Id") +
", pfield4_id="+ DataHelper.GetParameterName("Pfield4Id") +
", pfield5_id="+ DataHelper.GetParameterName("Pfield5Id") +
", salary_id=" + DataHelper.GetParameterName("SalaryId") +
", working_percentage=" + DataHelper.GetParameterName("WorkingPercentage") +
", hourly_wage=" + DataHelper.GetParameterName("HourlyWage") +
", position_start_date=" + DataHelper.GetParameterName("StartDate") +
", position_end_date=" + DataHelper.GetParameterName("EndDate") +
", position_category_id=" + DataHelper.GetParameterName("PositionCategoryId") +
", can_finish_job=" + DataHelper.GetParameterName("CanFinishJob") +
", cost_center_id=" + DataHelper.GetParameterName("CostCenterId") +
", position_last_change_date=" + DataHelper.GetParameterName("LastChangeDate") +
", position_last_changed_by=" + DataHelper.GetParameterName("LastChangedBy") +
", default_job_selection=" + DataHelper.GetParameterName("DefaultJobSelection") +
", cost_center_type=" + DataHelper.GetParameterName("CostCenterType") +
", var_extra_default_type=" + DataHelper.GetParameterName("VariableExtrasDefaultType") +
", setup_id=" + DataHelper.GetParameterName("SetupId") +
", can_enter_qty_defects=" + DataHelper.GetParameterName("CanEnterQuantityAndDefects") +
", project_setup_id=" + DataHelper.GetParameterName("ProjectSetupId") +
", wintidoffice_access=" + DataHelper.GetParameterName("WintidofficeAccess") +
", minwintid_access=" + DataHelper.GetParameterName("MinwintidAccess") +
", manager_employee_id=" + DataHelper.GetParameterName("ManagerEmployeeId") +
", description=" + DataHelper.GetParameterName("Description") +
", primary_position=" + DataHelper.GetParameterName("IsPrimaryPosition") +
", job_choice_method=" + DataHelper.GetParameterName("JobChoiceMethod") +
", position_correlation_id=" + DataHelper.GetParameterName("CorrelationId") +
", deleted=" + DataHelper.GetParameterName("IsDeleted") +
", week_work_hours = " + DataHelper.GetParameterName("WeekWorkHours") +
" WHERE employee_id=" + DataHelper.GetParameterName("EmployeeId") +
" and position_id=" + DataHelper.GetParameterName("PositionId1");

            // PositionId is bound twice: unconverted for the SET value, and as PositionId1 through
            // LongMin2null for the WHERE match. An EmployeeId of int.MinValue becomes NULL through
            // IntMin2inull, and = NULL matches no row. ExternalPositionId uses NullToDbNull here
            // but EmptyString2Null in SaveNewEmployeePosition, and JobChoiceMethod is passed as
            // the enum rather than cast to int.
            var parameterList = new[]
            {
                DataHelper.GetParameter("PositionId", employeePosition.PositionId),
                DataHelper.GetParameter("ExternalPositionId", DataHelper.NullToDbNull(employeePosition.ExternalPositionId)),
                DataHelper.GetParameter("CompanyId", employeePosition.CompanyId),
                DataHelper.GetParameter("DepartmentId", employeePosition.DepartmentId),
                DataHelper.GetParameter("CardNumber",DataHelper.LongMin2null(employeePosition.CardNumber)),
                DataHelper.GetParameter("AccessGroupId", DataHelper.IntMin2inull(employeePosition.AccessGroupId)),
                DataHelper.GetParameter("SalaryTableId", employeePosition.SalaryTableId),
                DataHelper.GetParameter("Pfield1Id", DataHelper.EmptyString2Null(employeePosition.Pfield1Id)),
                DataHelper.GetParameter("Pfield2Id", DataHelper.EmptyString2Null(employeePosition.Pfield2Id)),
                DataHelper.GetParameter("Pfield3Id", DataHelper.EmptyString2Null(employeePosition.Pfield3Id)),
                DataHelper.GetParameter("Pfield4Id", DataHelper.EmptyString2Null(employeePosition.Pfield4Id)),
                DataHelper.GetParameter("Pfield5Id", DataHelper.EmptyString2Null(employeePosition.Pfield5Id)),
                DataHelper.GetParameter("SalaryId", DataHelper.EmptyString2Null(employeePosition.SalaryId)),
                DataHelper.GetParameter("WorkingPercentage", employeePosition.WorkingPercentage),
                DataHelper.GetParameter("HourlyWage", DataHelper.DoubleMinToDBNull(employeePosition.HourlyWage)),
                DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null1900(employeePosition.StartDate)),
                DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(employeePosition.EndDate)),
                DataHelper.GetParameter("PositionCategoryId", DataHelper.IntMin2inull(employeePosition.PositionCategoryId)),
                DataHelper.GetParameter("CanFinishJob", DataHelper.Bool2Int(employeePosition.CanFinishJob)),
                DataHelper.GetParameter("CostCenterId", DataHelper.IntMin2inull(employeePosition.CostCenterId)),
                DataHelper.GetParameter("LastChangeDate", DataHelper.EmptyDateTime2Null(employeePosition.LastChangeDate)),
                DataHelper.GetParameter("LastChangedBy", DataHelper.EmptyString2Null(employeePosition.LastChangedBy)),
                DataHelper.GetParameter("DefaultJobSelection", employeePosition.DefaultJobSelection),
                DataHelper.GetParameter("CostCenterType", employeePosition.CostCenterType),
                DataHelper.GetParameter("VariableExtrasDefaultType", employeePosition.VariableExtrasDefaultType),
                DataHelper.GetParameter("SetupId", DataHelper.IntMin2inull(employeePosition.SetupId)),
                DataHelper.GetParameter("CanEnterQuantityAndDefects", DataHelper.Bool2Int(employeePosition.CanEnterQuantityAndDefects)),
                DataHelper.GetParameter("ProjectSetupId", DataHelper.IntMin2inull(employeePosition.ProjectSetupId)),
                DataHelper.GetParameter("WintidofficeAccess", DataHelper.Bool2Int(employeePosition.WintidofficeAccess)),
                DataHelper.GetParameter("MinwintidAccess", DataHelper.Bool2Int(employeePosition.MinwintidAccess)),
                DataHelper.GetParameter("ManagerEmployeeId", DataHelper.IntMin2inull(employeePosition.ManagerEmployeeId)),
                DataHelper.GetParameter("Description", DataHelper.EmptyString2Null(employeePosition.Description)),
                DataHelper.GetParameter("IsPrimaryPosition", DataHelper.Bool2Int(employeePosition.IsPrimaryPosition)),
                DataHelper.GetParameter("JobChoiceMethod", employeePosition.JobChoiceMethod),
                DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(employeePosition.CorrelationId)),
                DataHelper.GetParameter("IsDeleted", DataHelper.Bool2Int(employeePosition.IsDeleted)),
                DataHelper.GetParameter("WeekWorkHours",DataHelper.DoubleMinOr0ToDBNull(employeePosition.WeekWorkHours)),
                DataHelper.GetParameter("EmployeeId", DataHelper.IntMin2inull(employeePosition.EmployeeId)),
                DataHelper.GetParameter("PositionId1", DataHelper.LongMin2null(employeePosition.PositionId))
            };

            // No catch block. A failing update surfaces as the provider's exception after the
            // reader cleanup.
            try
            {
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, SQL, parameterList)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, SQL, parameterList);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }
        
        /// <summary>
        /// The ChangePositionIdIn methods below each rewrite one table column from the old position
        /// id to the new one. Some tables name that column ansatt_nr or substitution_for instead of
        /// position_id.
        /// </summary>
        public void ChangePositionIdInDataMonitorPosition(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("data_monitor_position", "position_id", oldPositionId, newPositionId, transaction);
        }
        /// <summary>
        /// Each of these methods rewrites one table. None of them changes employee_position itself.
        /// </summary>
        public void ChangePositionIdInWorkScheduleOverviewRow(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // Same helper and the same position_id column, this time on
            // work_schedule_overview_row.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("work_schedule_overview_row", "position_id", oldPositionId, newPositionId, transaction);
        }
        public void ChangePositionIdInWorkScheduleOverviewPublishedShiftRecipients(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // Covers the published-shift recipient rows, which also key on position_id.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("work_schedule_overview_published_shift_recipient", "position_id", oldPositionId, newPositionId, transaction);
        }        
        public void ChangePositionIdInAmlAccumulatedSums(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // Accumulated sums are keyed by position_id and are moved with the position.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("aml_accumulated_sums", "position_id", oldPositionId, newPositionId, transaction);
        }
        public void ChangePositionIdInPositionInResultCorrection(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // In this table the position is keyed under ansatt_nr.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("position_in_result_correction", "ansatt_nr", oldPositionId, newPositionId, transaction);
        }
        public void ChangePositionIdInEpProjectAllocationLog(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // Only the log table's position_id column is rewritten here. The allocation table has
            // its own method below.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("ep_project_allocation_log", "position_id", oldPositionId, newPositionId, transaction);
        }
        public void ChangePositionIdInEpProjectAllocation(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("ep_project_allocation", "position_id", oldPositionId, newPositionId, transaction);
        }
        public void ChangePositionIdInShiftPublishedShift(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // Only the substitution_for column is rewritten in this table.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("shift_published_shift", "substitution_for", oldPositionId, newPositionId, transaction);
        }
        public void ChangePositionIdInShiftShiftRequest(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // Shift requests key on position_id and follow the renumbered position.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("shift_shift_request", "position_id", oldPositionId, newPositionId, transaction);
        }
        public void ChangePositionIdInShiftReserveDate(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // Reserve dates are rewritten through the same helper and column as the others.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("shift_reserve_date", "position_id", oldPositionId, newPositionId, transaction);
        }
        public void ChangePositionIdInAnsattAvvikKalenderHistory(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            // Deviation calendar history keys the position under ansatt_nr, like
            // position_in_result_correction.
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns("ansatt_avvik_kalender_history", "ansatt_nr", oldPositionId, newPositionId, transaction);
        }

        public void DeleteEmployeePositionFromDataMonitorPosition(long positionId, ITransactionHelper transaction)
        {
            // Removes the data_monitor_position rows of one position through the shared delete
            // helper.
            DeleteEmployeePositionFromTable(positionId, "data_monitor_position", "position_id", transaction);
        }
        /// <summary>
        /// Every delete through this helper spares the resigned marker row, even when its id is
        /// passed in.
        /// </summary>
        private void DeleteEmployeePositionFromTable(long positionId, string tableName, string positionColumn, ITransactionHelper transaction)
        {
            // Table and column names come from string literals in the two callers, and both ids
            // are bound. Example: DeleteEmployeePosition(42) deletes employee_position rows where
            // position_id equals 42 and position_id differs from -999999.
            string SQL = string.Concat("DELETE FROM ", tableName, " WHERE ", positionColumn, " = ", DataHelper.GetParameterName("positionId"),
                                    " and ", positionColumn, " <> ", DataHelper.GetParameterName("EMPLOYEE_RESIGNED_POSITIONID_EXTERNALEMPID"));

            var dataHelper = DataHelper.GetDataHelperObject();
           
            var parameters = new[]
                                 {
                                     DataHelper.GetParameter("positionId", positionId),
                                     DataHelper.GetParameter("EMPLOYEE_RESIGNED_POSITIONID_EXTERNALEMPID", SentinelResignedPositionId),                                     
                                 };
            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, SQL, parameters);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, SQL, parameters);
            }          
        }
        public void DeleteEmployeePosition(long positionId, ITransactionHelper transaction)
        {
            // Deletes only the employee_position row. data_monitor_position has its own delete
            // method above.
            DeleteEmployeePositionFromTable(positionId, "employee_position", "position_id", transaction);
        }        

        /// <summary>
        /// Clears the manager link on every position that this employee manages. Positions with
        /// other managers are left untouched.
        /// </summary>
        public void SetEmployeeIdToNullForUserFromEmployeeManagerIdList(int employeeId, ITransactionHelper transaction)
        {
            // Matches on manager_employee_id, not on employee_id, so the employee's own positions
            // are left alone.
            string commandText = @"UPDATE employee_position SET manager_employee_id = NULL WHERE manager_employee_id = " + DataHelper.GetParameterName("employeeId");

            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();

                var parameters = new[]{
                        DataHelper.GetParameter("employeeId", employeeId),
                      };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
                }
            }
            catch (Exception ex)
            {
                // The log message includes the employee id before the exception is rethrown
                // unchanged.
                Log.TraceCatch(string.Format("Failure setting manager_employee_id to NULL in employee position where current value is {0}", employeeId), ex);
                throw;
            }
        }

        /// <summary>
        /// NB. This should only be called if you've made sure all report history tables with this employee related are deleted!
        /// Report history configurations (calc_conf, calc_rut2man...) should be deleted as a seperate transaction
        /// </summary>
        /// <param name="employeeId"></param>
        /// <param name="transaction"></param>
        public void DeleteEmployee(int employeeId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();

            var parameters = new IDataParameter[] { DataHelper.GetParameter("employeeId", employeeId) };

            // The placeholder employee -999 is never deleted by this method.
            var commandText = "DELETE FROM employee WHERE employee_id = " + DataHelper.GetParameterName("employeeId") + " AND employee_id <> -999";

            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
        }

        /// <summary>
        /// The -999 placeholder is not excluded here, so its external id resolves to it. If several
        /// employees share an external id, ExecuteScalar returns the first row's id.
        /// </summary>
        public int GetEmployeeIdFromExternalEmployeeId(long externalEmployeeId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[] { DataHelper.GetParameter("externalEmployeeId", externalEmployeeId) };
            var commandText = "SELECT employee_id FROM employee WHERE external_employee_id = " + DataHelper.GetParameterName("externalEmployeeId");
        
            // Convert.ToInt32 of a null scalar (no row) returns 0, so 0 here means no employee has
            // that external id.
            return Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters)
                                                        : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters));

        }

        /// <summary>
        /// NB! this method expects that the employeeId is a valid value and exists in database
        /// </summary>
        /// <param name="employeeIdList"></param>
        /// <param name="transaction"></param>        
        public void SetPasswordToNullForEmployeeIDsInList(List<int> employeeIdList, ITransactionHelper transaction)
        {
            string commandText = @"UPDATE employee SET password = NULL WHERE";
          
            try
            {
                // An empty list would otherwise produce a bare WHERE with no condition. It is
                // rejected before any SQL runs, and the exception is logged and rethrown through
                // the catch below.
                if (employeeIdList == null || employeeIdList.Count == 0)
                {
                    // Thrown inside the try, so the catch below logs it and rethrows it like any
                    // database error.
                    throw new WinTidApplicationException(WinTid.Wintid_Export_InvalidFormat);
                }

                var dataHelper = DataHelper.GetDataHelperObject();
                // Example: ids 3 and 5 give UPDATE employee SET password = NULL WHERE (
                // employee_id IN (...)), with the ids written into the text by ExpandInClause.
                string fullSql = commandText + " (" + SQLHelper.ExpandInClause(" employee_id IN ({0})", employeeIdList) + ")";


                if (transaction == null)
                {
                    // ExecuteScalar runs the UPDATE and its result is thrown away, so the number
                    // of rows changed is not reported.
                    dataHelper.ExecuteScalar(CommandType.Text, fullSql);
                }
                else
                {
                    dataHelper.ExecuteScalar(transaction, CommandType.Text, fullSql);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure setting password to null for employee ids in list " + employeeIdList, ex);
                throw;
            }
        }

        public void SetEmailToNullForEmployeeId(int employeeId, ITransactionHelper transaction)
        {
            // -999 is not excluded. An id with no matching row changes nothing and raises no
            // error.
            string commandText = @"UPDATE employee SET email=NULL WHERE employee_id=" + DataHelper.GetParameterName("employeeId");
            
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();

                var parameters = new[]
                                         {
                                             DataHelper.GetParameter("employeeId",employeeId)
                                         };

                if (transaction == null)
                {
                    dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters);
                }
                else
                {
                    dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(string.Format("Failure setting email to null for employee id {0}", employeeId), e);
                throw;
            }
        }

        public int GetEmployeeIdFromPositionId(long positionId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };
            // The deleted flag is not checked, so a deleted position still resolves to its
            // employee.
            string statementString = @"SELECT employee_id FROM employee_position WHERE position_id = " + DataHelper.GetParameterName("positionId");

            // Returns 0 when the position does not exist, for the same Convert.ToInt32(null)
            // reason as above.
            return Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, statementString, parameters)
                                                        : dataHelper.ExecuteScalar(transaction, CommandType.Text, statementString, parameters));

        }

        /// <summary>
        /// Dapper maps by column name into EmployeePositionCargo, so the column order that
        /// EmployeePositionReader needs plays no part here. Dates and the deleted flag are not
        /// filtered, so ended and deleted positions holding the card also count.
        /// </summary>
        public EmployeePositionCargo GetPositionCargoByCardNumber(int cardNumber, ITransactionHelper transaction)
        {
            // Dapper's QuerySingleOrDefault throws when more than one row matches, so a card
            // number shared by several positions raises an error instead of picking one.
            return DapperHelper.QuerySingleOrDefault<EmployeePositionCargo>(@"SELECT " + EmployeePositionColumns + @" FROM employee_position WHERE card_number = " + DataHelper.GetParameterName("cardNumber"), new { cardNumber }, transaction);
        }

        /// <summary>
        /// Two usernames that differ only in case both match. QuerySingleOrDefault then throws
        /// instead of choosing one.
        /// </summary>
        public int GetEmployeeIdFromUserName(string userName, ITransactionHelper transaction)
        {
            // Compared in lowercase on both sides, so the match ignores case whatever the column
            // collation. Returns 0 when no user matches.
            return DapperHelper.QuerySingleOrDefault<int>(@"SELECT employee_id FROM employee WHERE Lower(username)=Lower(" + DataHelper.GetParameterName("userName") + ")", new { userName }, transaction);
        }

        /// <summary>
        /// positionIds must not be null, because Any() is called on it before any SQL is built.
        /// </summary>
        public List<int> GetEmployeeIdsFromPositionIds(List<long> positionIds, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();

            // DISTINCT collapses several positions of one employee into one id, and deleted
            // positions contribute nothing.
            const string statementString = @"SELECT DISTINCT employee_id FROM employee_position WHERE ({0}) AND deleted = 0";

            var employeeIds = new List<int>();
            // An empty list returns an empty result without touching the database, because
            // ExpandInClause would otherwise build an empty IN list.
            if (positionIds.Any())
            {
                const string partText = "position_id in ({0})";
                var repString = string.Format(statementString, SQLHelper.ExpandInClause(partText, positionIds));

                // The using block disposes the reader even when Read or the conversion throws.
                using (var reader = transaction == null
                                        ? dataHelper.ExecuteReader(CommandType.Text, repString)
                                        : dataHelper.ExecuteReader(transaction, CommandType.Text, repString))
                {
                    while (reader.Read())
                    {
                        employeeIds.Add(Convert.ToInt32(reader[0]));
                    }
                }
            }

            return employeeIds;
        }

        /// <summary>
        /// There is no end-date filter, so a position that has already ended still qualifies. An
        /// employee who has left gets their latest position. Example: with an open-ended position
        /// and one ending later, the open one wins. With two open-ended positions, the later start
        /// wins.
        /// </summary>
        public long GetCurrentPositionIdFromExternalEmployeeId(long externalEmployeeId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();

            object dataObjectRetVal;

            var parameters = new IDataParameter[] { DataHelper.GetParameter("externalEmployeeId", externalEmployeeId) };

            // Takes the one current position: started by now, not deleted. Open-ended positions
            // come first, then the latest end date, then the latest start date.
            string commandText = @"SELECT TOP 1 p.position_id FROM employee_position p
            WHERE EXISTS (SELECT 1 FROM employee e WHERE p.employee_id = e.employee_id AND e.external_employee_id = " + DataHelper.GetParameterName("externalEmployeeId") +
            @")
            AND p.position_start_date <= GETDATE()
            AND p.deleted = 0
            ORDER BY (CASE WHEN p.position_end_date IS NULL THEN 0 ELSE 1 END), p.position_end_date DESC, p.position_start_date DESC";


            if (transaction != null)
            {
                // The caller's transaction makes the lookup see positions inserted earlier in it.
                dataObjectRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters);                
            }
            else
            {
                dataObjectRetVal = dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters);
            }

            // No matching row gives -1. GETDATE() is the database server's clock, not the
            // application server's.
            return dataObjectRetVal == null ? -1 : Convert.ToInt64(dataObjectRetVal);

        }

        /// <summary>
        /// Throws DataNotFoundException when the position does not exist, instead of returning
        /// null.
        /// </summary>
        public EmployeePositionCargo GetEmployeePosition(long positionId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            EmployeePositionCargo retVal;
            try
            {
                // The column list repeats EmployeePositionColumns inline and has to stay in the
                // same order for EmployeePositionReader.
                string commandText = 
@"SELECT position_id,employee_id,company_id,department_id,card_number,access_group_id,salary_table_id,
            pfield1_id,pfield2_id,pfield3_id,pfield4_id,pfield5_id,salary_id,working_percentage,position_start_date,position_end_date,
            position_category_id,can_finish_job,cost_center_id,position_last_change_date,position_last_changed_by,default_job_selection,
            cost_center_type,var_extra_default_type,setup_id,approve_own_days,can_enter_qty_defects,project_setup_id,
            wintidoffice_access,minwintid_access,manager_employee_id,[description],primary_position,hourly_wage,external_position_id,
            deleted,position_correlation_id,week_work_hours,job_choice_method FROM employee_position WHERE position_id=" + DataHelper.GetParameterName("positionId");


                var parameter = new[] { DataHelper.GetParameter("positionId", positionId) };

                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameter)
                                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameter);

                // There is no deleted filter, so a deleted position is returned like any other.
                // Only the first row is read.
                if (dataReader.Read())
                {
                    retVal = CreateEmployeePositionCargoFromReader(new EmployeePositionReader(dataReader));
                }
                else
                {
                    // The exception message carries the position id that was asked for.
                    throw new DataNotFoundException(string.Format("employee_position with position_id = {0} does not exist.", positionId));
                }

            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// The final true is passed on unchanged to every cargo built by this class.
        /// </summary>
        private static EmployeePositionCargo CreateEmployeePositionCargoFromReader(EmployeePositionReader epr)
        {
            // The arguments are positional and must follow the EmployeePositionCargo constructor,
            // not the column order of the SELECT.
            return new EmployeePositionCargo(epr.PositionId, epr.ExternalPositionId, epr.CorrelationId, epr.IsDeleted,
                epr.CardNumber, epr.AccessGroupId, epr.CanEnterQuantyAndDefects, epr.CanFinishJob, epr.CompanyId,
                epr.CostCenterId, epr.CostCenterType, epr.DefaultJobSelection, epr.DepartmentId, epr.EmployeeId,
                epr.EndDate, epr.LastChangedDate, epr.LastChangedBy, epr.ManagerEmployeeId, epr.Pfield1Id,
                epr.Pfield2Id, epr.Pfield3Id, epr.Pfield4Id, epr.Pfield5Id, epr.PositionCategoryId, epr.ProjectSetupId,
                epr.SalaryId, epr.SalaryTableId, epr.SetupId, epr.StartDate, epr.VariableExtrasDefaultType, epr.WinTidOfficeAccess,
                epr.WorkingPercentage, epr.HourlyWage, epr.Description, epr.IsPrimaryPosition, epr.JobChoiceMethod, epr.WeekWorkHours, true);

        }

        /// <summary>
        /// Counts case-insensitive username matches on any other employee, so renaming an employee
        /// to a new casing of their own name is not reported as taken.
        /// </summary>
        public bool CheckIfUsernameIsInUseForEmployee(string username, int employeeId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
         
            // An empty username is sent as NULL. lower(NULL) never equals anything, so an empty
            // name is never reported as taken.
            var parameters = new[] { DataHelper.GetParameter("username", DataHelper.EmptyString2Null(username)),
                                 DataHelper.GetParameter("employeeId", employeeId)
                               };
            // The same case-insensitive comparison as CheckIfUsernameIsInUse, plus the exclusion
            // of the employee being edited.
            var commandText = @"SELECT COUNT(*) FROM employee WHERE lower(username) = lower(" + DataHelper.GetParameterName("username") +
                                ") AND employee_id <> " + DataHelper.GetParameterName("employeeId");

            object objRetVal;
            if (transaction == null)
                objRetVal = dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters);
            else
                objRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters);

            // COUNT(*) always returns a row. Any match at all, not only exactly one, counts as in
            // use.
            var retVal = Convert.ToInt32(objRetVal);
            return retVal != 0;

        }

        /// <summary>
        /// Unlike the variant above, every employee counts, the -999 placeholder included.
        /// </summary>
        public bool CheckIfUsernameIsInUse(string username, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[] { DataHelper.GetParameter("username", DataHelper.EmptyString2Null(username)) };

            var commandText = @"SELECT COUNT(*) FROM employee WHERE lower(username) = lower(" + DataHelper.GetParameterName("username") + ")";

            object objRetVal;
            if (transaction == null)
                objRetVal = dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters);
            else
                objRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters);

            var retVal = Convert.ToInt32(objRetVal);
            return retVal != 0;
        }

        /// <summary>
        /// True when an employee with this username exists and has no position left with deleted =
        /// 0. That includes an employee who never had any position at all.
        /// </summary>
        public bool DoesEmployeeWithUsernameExistWithAllPositionsMarkedDeleted(string username, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[] { DataHelper.GetParameter("username", DataHelper.EmptyString2Null(username)) };
            // Example: a user whose only position has deleted = 1 gives a count of 1 and true.
            // Adding one position with deleted = 0 makes NOT EXISTS fail and the result false.
            string commandText = @"
        SELECT COUNT(*) FROM employee e WHERE lower(e.username) = lower(" + DataHelper.GetParameterName("username") + @")
        AND NOT EXISTS (SELECT employee_id FROM employee_position ep WHERE ep.employee_id = e.employee_id AND ep.deleted = 0)";
            object objRetVal;
            if (transaction == null)
                objRetVal = dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters);
            else
                objRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters);


            // A count above 1 means several employees share the username in different cases. That
            // is still reported as true.
            return Convert.ToInt32(objRetVal) != 0;
        }

        /// <summary>
        /// Returns the position holding the card on the given date, counting both boundary dates as
        /// inside. Returns -1 when there is none, and throws when two positions hold the card on
        /// that date.
        /// </summary>
        public long FindEmployeePositionIdFromCardId(long cardId, DateTime date, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            long positionId;
            // The same date is bound twice, as date and date1, one for each placeholder.
            var parameters = new[] {DataHelper.GetParameter("cardId", cardId),
                                        DataHelper.GetParameter("date", date),
                                        DataHelper.GetParameter("date1", date)
                                    };
            var commandText = @"select position_id from employee_position where card_number = " + DataHelper.GetParameterName("cardId") +
                                 " and position_start_date <= " + DataHelper.GetParameterName("date") + " and (position_end_date >= " +
                                 DataHelper.GetParameterName("date1") + " or position_end_date is null) AND deleted = 0";
            IDataReader dataReader = null;
            try
            {
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                // The first row gives the answer. A second Read is made only to detect a clash.
                if (dataReader.Read())
                {
                    positionId = Convert.ToInt64(dataReader[0]);
                    // A second row means overlapping card assignments. The exception names both
                    // position ids.
                    if (dataReader.Read())
                    {
                        throw new NotSupportedException(string.Format("At least 2 positions have card number {0} on {1}: {2} and {3}",
                            cardId, date, positionId, Convert.ToInt64(dataReader[0])));
                    }
                }
                else
                {
                    // -1 is the no-card answer. The exception above is for two holders, not for
                    // none.
                    positionId = -1;
                }
            }
            finally
            {
                // Disposed rather than closed, even when the clash exception is thrown while the
                // reader is still open.
                if (dataReader != null) dataReader.Dispose();
            }
            return positionId;
        }

        /// <summary>
        /// Each filter is optional. Null or empty department and company lists add nothing, and
        /// together with All the query returns every non-deleted position except the marker.
        /// </summary>
        public List<long> GetAllEmployeePositionIds(List<int> departmentIdList, List<int> companyIdList, RegistrationMethodEnum registrationMethod, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var retVal = new List<long>();

            var filters = new StringBuilder();
            // Departments and companies are ANDed, so a position must match both lists when both
            // are given.
            if (departmentIdList != null && departmentIdList.Count > 0)
            {
                filters.Append(" AND (" + SQLHelper.ExpandInClause("department_id IN ({0})", departmentIdList) + ")");
            }
            if (companyIdList != null && companyIdList.Count > 0)
            {
                filters.Append(" AND (" + SQLHelper.ExpandInClause("company_id IN ({0})", companyIdList) + ")");
            }
            // WriteMethod keeps every default_job_selection except 3, and any other method keeps
            // only 3. AllMethods adds no filter.
            if (registrationMethod != RegistrationMethodEnum.All)
            {
                // Production keeps every default_job_selection except 3. Any other method apart
                // from All keeps only 3.
                filters.Append(registrationMethod == RegistrationMethodEnum.Production
                    ? " AND default_job_selection != 3 "
                    : " AND default_job_selection = 3 ");
            }

            // The filters start with AND, so 1=1 lets each of them be appended, or none at all.
            string commandText = string.Format(@"SELECT position_id FROM employee_position WHERE 1=1 AND position_id <> -999999 {0} and employee_position.deleted = 0", filters);

            // Example: department list {4} with Production reads WHERE 1=1 AND position_id <>
            // -999999 AND (department_id IN (...)) AND default_job_selection != 3 and
            // employee_position.deleted = 0.
            try
            {
                dataReader = transaction == null
                ? dataHelper.ExecuteReader(CommandType.Text, commandText)
                : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText);

                while (dataReader.Read())
                {
                    // Ids come back in database order, with no sorting.
                    retVal.Add(Convert.ToInt64(dataReader[0]));
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            return retVal;

        }

        /// <summary>
        /// Maps each position to its employee's external id. Dictionary.Add would throw if the same
        /// position_id were returned twice.
        /// </summary>
        public Dictionary<long,long> MapEmployeePositionIdToExternalEmployeeId(List<long> positionIds, ITransactionHelper transaction)
        {           
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;           
            var retVal = new Dictionary<long,long>();

            // An inner join, so positions of -999 and positions with no employee row are left out
            // of the map rather than given a default.
            const string commandText = @"SELECT position_id, external_employee_id FROM employee e INNER JOIN employee_position ep ON (e.employee_id = ep.employee_id) WHERE e.employee_id <> -999 AND ({0})";
            try
            {
                // positionIds are written into the text through ExpandInClause, so this query has
                // no parameters.
                var commandToExecute = string.Format(commandText, SQLHelper.ExpandInClause(" position_id IN ({0})", positionIds));

                dataReader = transaction == null
                ? dataHelper.ExecuteReader(CommandType.Text, commandToExecute)
                : dataHelper.ExecuteReader(transaction, CommandType.Text, commandToExecute);

                while (dataReader.Read())
                {
                    // Deleted positions are not filtered out, so they appear in the map as well.
                    retVal.Add(Convert.ToInt64(dataReader[0]), Convert.ToInt64(dataReader[1]));
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            return retVal;

        }

        /// <summary>
        /// Returns false when another non-deleted position overlaps [startDate, endDate] with this
        /// card. Open-ended positions count as lasting forever.
        /// </summary>
        public bool IsCardNumberAvailableInDateRangeExcludeExistingPosition(long cardNumber, DateTime startDate, DateTime endDate, long existingPositionId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // Stays true unless a conflicting row is found below.
            var retVal = true;
            // An end date equal to the application's minimum date counts as "no end" and is
            // replaced with its maximum date for the overlap test.
            var processEndDate = endDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? PublicConstants.DATETIME_MAXVALUE_FOR_WINTID() : endDate;

            List<long> conflictingPositionIds = new List<long>();
            // An existing range [s, e] overlaps the request when s <= requested end and (e >=
            // startDate or e is NULL). Example with day numbers: a request from 10 to 20 overlaps
            // an existing 15 to open-ended, but not an existing 1 to 9.
            string commandText = @"select position_id from employee_position 
                                         where position_start_date <= " + DataHelper.GetParameterName("endDateWinTid")
                                         + " and (position_end_date >= " + DataHelper.GetParameterName("startDate")
                                         + " or position_end_date is null) and card_number = " + DataHelper.GetParameterName("cardNumber")
                                         + " and position_id <> " + DataHelper.GetParameterName("existingPositionId") + " AND deleted = 0";
            try
            {
                // endDateWinTid carries the widened end date, not the raw endDate.
                var parameters = new[] { DataHelper.GetParameter("endDateWinTid", processEndDate),
                                            DataHelper.GetParameter("startDate", startDate),
                                            DataHelper.GetParameter("cardNumber", cardNumber),
                                            DataHelper.GetParameter("existingPositionId", existingPositionId)
                                        };


                dataReader = transaction == null
                                                ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                                                : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);

                while (dataReader.Read())
                {
                    // All conflicts are collected rather than only the first, so the debug line
                    // can list them.
                    conflictingPositionIds.Add(Convert.ToInt64(dataReader[0]));
                }

                if (conflictingPositionIds.Count > 0)
                {
                    // Building the id list costs a join, so it happens only when debug logging is
                    // on.
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("The following positions where found to be in conflict with card number {0} between {1} and {2}: {3}", cardNumber, startDate, processEndDate,
                        string.Join(",", conflictingPositionIds.Select(x => x.ToString()).ToArray()));
                    }
                   
                    // The return inside try still runs finally, so the reader is closed.
                    return false;
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            return retVal;

        }

        /// <summary>
        /// This method is not meant to be used for places where employees have more than one position (in parallel)
        /// </summary>
        /// <param name="employeeId"></param>
        /// <param name="date"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        [Obsolete("This is not meant to be used for places that already support parallel positions")]
        public long FindEmployeePositionIdByDate(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            // The full DateTime is compared, time included, whereas
            // GetPositionIdAtDateFromExternalEmployeeId cuts its date to midnight.
            var StatementStr = @"SELECT position_id FROM employee_position
                              WHERE employee_id = " + DataHelper.GetParameterName("employeeId") + " AND position_start_date <= " +
                              DataHelper.GetParameterName("date") + " AND" +
                              @"
                              (position_end_date is null or position_end_date >= " + DataHelper.GetParameterName("date1") + ") AND deleted = 0";
            var dataHelper = DataHelper.GetDataHelperObject();

            // long.MinValue means no position covers the date. With parallel positions,
            // ExecuteScalar returns only the first row.
            const long retVal = long.MinValue;

            // One date is bound under two names, date and date1, one for each placeholder.
            var parameters = new[] { DataHelper.GetParameter("employeeId", employeeId),
                                        DataHelper.GetParameter("date", date),
                                        DataHelper.GetParameter("date1", date),
                                    };

            object objRetVal;

            if (transaction == null)
                objRetVal = dataHelper.ExecuteScalar(CommandType.Text, StatementStr, parameters);
            else
                objRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, StatementStr, parameters);

            // Both DBNull and null are checked. No row gives null from ExecuteScalar.
            if (objRetVal != DBNull.Value && objRetVal != null)
            {
                return Convert.ToInt64(objRetVal);
            }

            return retVal;
        }

        public IEnumerable<long> ListAllPositionsForExternalEmployeeIds(IEnumerable<long> externalEmployeeIds, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var retVal = new List<long>();

            // No -999 filter here, but deleted positions are dropped. The external ids are written
            // into the text through ExpandInClause.
            string commandText = string.Format(@"SELECT ep.position_id FROM employee e JOIN employee_position ep ON e.employee_id = ep.employee_id WHERE ({0}) AND ep.deleted = 0",
                SQLHelper.ExpandInClause(" e.external_employee_id in ({0})", externalEmployeeIds));

            try
            {
                dataReader = transaction == null
                ? dataHelper.ExecuteReader(CommandType.Text, commandText)
                : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText);

                while (dataReader.Read())
                {
                    retVal.Add(Convert.ToInt64(dataReader[0]));
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            return retVal;

        }

        /// <summary>
        /// With fromDate set, deletes rows of this position's calendar that start on or after
        /// toDate and before the latest row starting before fromDate. The row in effect at fromDate
        /// is kept.
        /// </summary>
        public void DeleteEmployeePositionNotActiveCalendarsByDates(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();

            // The subquery is correlated on ansatt_kalender.ansatt_nr, so MAX is taken over this
            // position's own calendar rows only.
            string commandText = @"DELETE FROM ansatt_kalender WHERE ansatt_nr=" + DataHelper.GetParameterName("BigInt") +
                                    " {0}" +
                                    @" AND ansatt_kalender_fra_dato < (SELECT Max(ak.ansatt_kalender_fra_dato)
             FROM ansatt_kalender ak WHERE ak.ansatt_nr=ansatt_kalender.ansatt_nr AND ak.ansatt_kalender_fra_dato<" + DataHelper.GetParameterName("fromDate") + ")";

            IDataReader dataReader = null;

            try
            {
                var parameters = new List<IDataParameter> { DataHelper.GetParameter("BigInt", GeneralDbType.BigInt) };
                string commandString;
                // A fromDate of DateTime.MinValue switches mode: toDate then stands in for
                // fromDate and no lower bound is added. Example with rows starting on days 1, 5
                // and 9 and toDate on day 7: the latest start before 7 is 5, so row 1 is deleted
                // and rows 5 and 9 stay.
                if (fromDate != DateTime.MinValue)
                {
                    parameters.Add(DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(fromDate)));
                    // Example for this branch with rows on days 1, 5 and 9, fromDate on day 10 and
                    // toDate on day 3: the latest start before 10 is 9, so rows from day 3 up to
                    // before day 9 go, which deletes row 5.
                    parameters.Add(DataHelper.GetParameter("toDate", DataHelper.DateTime2dbDateTimeFormat(toDate)));

                    commandString = string.Format(commandText, "AND ansatt_kalender_fra_dato >=" + DataHelper.GetParameterName("toDate"));
                }
                else
                {
                    parameters.Add(DataHelper.GetParameter("fromDate", DataHelper.DateTime2dbDateTimeFormat(toDate)));
                    commandString = string.Format(commandText, string.Empty);
                }

                // The first parameter is created without a value, so the id is assigned here,
                // after the date parameters have been added.
                parameters[0].Value = positionId;
                // The DELETE runs through ExecuteReader, and finally closes the reader.
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, commandString, parameters.ToArray())
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, commandString, parameters.ToArray());

            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
        }

        /// <summary>
        /// This method is not meant to be used for places where employees have more than one position (in parallel)
        /// </summary>
        /// <param name="externalEmployeeId"></param>
        /// <param name="date"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        [Obsolete("Shouldn't be used in places that support parallel positions already")]
        public long? GetPositionIdAtDateFromExternalEmployeeId(long externalEmployeeId, DateTime date, ITransactionHelper transaction)
        {
            // The join lets the external employee id choose the positions. With parallel
            // positions, ExecuteScalar returns the first row only.
            string statementString = @"SELECT position_id FROM employee_position JOIN employee ON employee_position.employee_id = employee.employee_id WHERE external_employee_id = " +
                                      DataHelper.GetParameterName("externalEmployeeId") + " AND position_start_date <= " + DataHelper.GetParameterName("Date") + " AND ( " +
                                      "position_end_date >= " + DataHelper.GetParameterName("Date1") + " OR position_end_date IS NULL) AND deleted = 0";
            var dataHelper = DataHelper.GetDataHelperObject();
            // date.Date removes the time part, unlike FindEmployeePositionIdByDate, which binds
            // the full DateTime.
            var parameters = new[] { DataHelper.GetParameter("externalEmployeeId", externalEmployeeId), DataHelper.GetParameter("Date", date.Date), DataHelper.GetParameter("Date1", date.Date) };

            object objRetVal;

            if (transaction == null)
                objRetVal = dataHelper.ExecuteScalar(CommandType.Text, statementString, parameters);
            else
                objRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, statementString, parameters);

            // NULL and no row both give null. Dates are cut to midnight on both sides of the range
            // test.
            return DBNull.Value == objRetVal || null == objRetVal ? null : Convert.ToInt64(objRetVal);
        }

        public List<EmployeeCargo> ListEmployees(ITransactionHelper transaction)
        {
            // The same columns as GetEmployeeList plus ORDER BY employee_id, so callers get the
            // employees in id order.
            const string commandText = @"SELECT employee_id,external_employee_id,first_name,last_name,username,email,birth_date,employee_start_date,employee_end_date,
            social_security_number,employee_last_change_date,employee_last_changed_by,initials,vacation_remaining,vacation_taken,
            vacation_allowance_original,vacation_allowance_current,vacation_allowance_last_year,vacation_transfer_year,vacation_counted_in_days,
            swe_days_before_doctor_notice,swe_overtime_hours_limit,swe_overtime_available_hours,swe_working_days_per_week,[password],
            self_declared_sickleave_lock,max_self_declared_leave,self_declared_period,self_declared_rule,self_declared_rule_from_date,
            sick_child_counted_in_hours,sick_child_max_days,sick_child_max_hours,vacation_allowance_without_pay,
            vacation_without_pay_balance,advanced_work_hours,sick_child_adjustment,sick_child_days,sole_custody,phone,reset_token,
            reset_token_timestamp,gender,notification_type_preference FROM employee WHERE employee_id <> -999 ORDER BY employee_id";

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var retVal = new List<EmployeeCargo>();
            try
            {

                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText);

                // EmployeeReader follows the current row. Each cargo is built before the next
                // Read.
                var employeeReader = new EmployeeReader(dataReader);
                while (dataReader.Read())
                {
                    retVal.Add(CreateEmployeeCargoFromReader(employeeReader));
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// No -999 filter, so asking for that id returns the placeholder.
        /// </summary>
        public List<EmployeeCargo> ListEmployeesByEmployeeId(List<int> ids, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            var retVal = new List<EmployeeCargo>();
            // The parentheses keep a multi-group IN expansion as one predicate after WHERE.
            var employeePartText = "(" + SQLHelper.ExpandInClause("employee_id IN ({0})", ids) + ")";

            // EmployeeColumns fills {0}. The other employee lists in this class write the same
            // columns inline.
            var commandText = string.Format(@"SELECT {0} FROM employee WHERE {1}", EmployeeColumns, employeePartText);

            try
            {
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText);

                var employeeReader = new EmployeeReader(dataReader);
                while (dataReader.Read())
                {
                    retVal.Add(CreateEmployeeCargoFromReader(employeeReader));
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return retVal;
        }

        public int CountHowManyEmployeesHaveThisWageId( string wageId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[] { DataHelper.GetParameter("wageId", wageId) };

            // Groups by employee first, so an employee with several positions on the same wage id
            // is counted once.
            string commandText = @"SELECT COUNT(employee_id) NumberOfEmployees FROM (SELECT employee_id,COUNT(*) COUNT FROM employee_position WHERE salary_id = "
                + DataHelper.GetParameterName("wageId") + @" AND employee_position.deleted = 0 GROUP BY employee_id) innertable ";

            object objRetVal;
            if (transaction == null)
                objRetVal = dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters);
            else
                objRetVal = dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters);

            // COUNT over the grouped rows always returns one row, so no matching employee gives 0.
            // Example: employee 7 with two positions on the wage and employee 9 with one make two
            // groups and a count of 2.
            return Convert.ToInt32(objRetVal);
        }

        public List<int> ListEmployeesByWageId(string wageId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            var retVal = new List<int>();
            // DISTINCT gives each employee once, even with several non-deleted positions on the
            // wage.
            var commandText = @"SELECT DISTINCT employee_id FROM employee_position WHERE salary_id = " + DataHelper.GetParameterName("wageId") + " AND employee_position.deleted = 0";

            try
            {
                var parameters = new[] { DataHelper.GetParameter("wageId", wageId) };

                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                

                while (dataReader.Read())
                {
                    retVal.Add(Convert.ToInt32(dataReader[0]));
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            return retVal;
        }

        public long GetMaxExternalEmployeeId(ITransactionHelper transaction)
        {
            // TraceEntry and TraceExit record the call and its result in the trace log.
            Log.TraceEntry(transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            const string commandText = @"SELECT MAX(external_employee_id) FROM employee WHERE employee_id <> -999";

            // Needs at least one employee other than -999. With none, MAX yields NULL and
            // Convert.ToInt64 of DBNull throws.
            var retVal = Convert.ToInt64(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandText)
                                                        : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText));
            Log.TraceExit(retVal);
            return retVal;
        }

        public int GetMaxEmployeeId(ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            const string commandText = @"SELECT MAX(employee_id) FROM employee WHERE employee_id <> -999";
     
            // Same need as above: MAX over no real employees yields NULL, and the conversion
            // throws.
            return Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandText)
                                                       : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText));
        }

        /// <summary>
        /// A null or empty list returns every position except the resigned marker, limited to
        /// non-deleted rows unless includeDeleted is set.
        /// </summary>
        public List<EmployeePositionCargo> ListPositionsByPositionIdsOrAll(List<long> positionIdList, ITransactionHelper transaction, bool includeDeleted = false)
        {
            var retVal = new List<EmployeePositionCargo>();
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            string commandText = "SELECT {0} FROM employee_position WHERE position_id <> -999999 {1}";

            using (var partHelper = new SqlInPartHelper(transaction, 200, 1000, "ListPositionsByPositionIdsOrAll"))
            {
                try
                {
                    var positionPart = "";
                    if (!positionIdList.IsNullOrEmpty())
                    {
                        // The IN text comes from the SqlInPartHelper created for this call, with
                        // the same limits as the joined employee query.
                        var positionIdInPart = partHelper.GetInPart(positionIdList, "position_id");
                        positionPart = "AND (" + positionIdInPart + ")";
                    }

                    // Example: list [7, 8] with includeDeleted false reads WHERE position_id <>
                    // -999999 AND (<in part>) AND employee_position.deleted = 0.
                    var fullCommand = string.Format(commandText, EmployeePositionColumns, positionPart);
                    if (!includeDeleted)
                    {
                        fullCommand += " AND employee_position.deleted = 0";
                    }

                    dataReader = transaction == null
                                     ? dataHelper.ExecuteReader(CommandType.Text, fullCommand)
                                     : dataHelper.ExecuteReader(transaction, CommandType.Text, fullCommand);

                    var epReader = new EmployeePositionReader(dataReader);
                    while (dataReader.Read())
                    {
                        retVal.Add(CreateEmployeePositionCargoFromReader(epReader));
                    }
                }
                finally
                {
                    if (dataReader != null)
                        dataReader.Close();
                }
                // Returned inside the using block. finally closes the reader first, then the part
                // helper is disposed.
                return retVal;
            }
        }

        public List<EmployeePositionCargo> ListAllPositions(ITransactionHelper transaction, bool includeDeleted = false)
        {
            var retVal = new List<EmployeePositionCargo>();
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // The deleted filter is the only variable part of the query.
            var deletedPart = includeDeleted ? string.Empty : " AND employee_position.deleted=0";

            // Another inline copy of EmployeePositionColumns, in the order EmployeePositionReader
            // reads.
            string commandText = @"SELECT position_id,employee_id,company_id,department_id,card_number,access_group_id,salary_table_id,
            pfield1_id,pfield2_id,pfield3_id,pfield4_id,pfield5_id,salary_id,working_percentage,position_start_date,position_end_date,
            position_category_id,can_finish_job,cost_center_id,position_last_change_date,position_last_changed_by,default_job_selection,
            cost_center_type,var_extra_default_type,setup_id,approve_own_days,can_enter_qty_defects,project_setup_id,
            wintidoffice_access,minwintid_access,manager_employee_id,[description],primary_position,hourly_wage,external_position_id,
            deleted,position_correlation_id,week_work_hours,job_choice_method FROM employee_position WHERE position_id <> -999999 " + deletedPart;
            try
            {
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText);

                var epReader = new EmployeePositionReader(dataReader);
                while (dataReader.Read())
                {
                    retVal.Add(CreateEmployeePositionCargoFromReader(epReader));
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            return retVal;
        }

        public long GetNextAvailableCardNumber(ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            long retVal;
            // Reads the ansatt table, not employee_position. The result is one more than the
            // highest card in use.
            const string commandText = @"SELECT max(ansatt_kort)+1 FROM ansatt";
            try
            {
                dataReader = transaction == null
                                               ? dataHelper.ExecuteReader(CommandType.Text, commandText)
                                               : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText);

                // The result of Read is not checked, because an aggregate without GROUP BY always
                // returns exactly one row.
                dataReader.Read();
                // Example: a highest card of 4711 gives 4712. No cards at all gives NULL, and that
                // becomes 1 below.
                retVal = DataHelper.Null2LongMin(dataReader[0]);

                // MAX over an empty table is NULL, which Null2LongMin turns into long.MinValue, so
                // the first card issued is 1.
                if (retVal == long.MinValue)
                {
                    retVal = 1; //If no work card exists, 1 is used
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return retVal;
        }        

        public List<KeyValuePair<long, AnsattFastJobbStatusEnum>> ListDefaultJobsForPositionIds(List<long> positionIds, AnsattFastJobbStatusEnum defaultJob, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            string commandText = @"SELECT position_id, default_job_selection FROM employee_position WHERE ({0}) AND default_job_selection = " + DataHelper.GetParameterName("defaultJob") + " AND employee_position.deleted = 0";

            try
            {
                // The enum is sent as its integer value, which is what default_job_selection
                // stores.
                var parameters = new[] { DataHelper.GetParameter("defaultJob", Convert.ToInt32(defaultJob)) };

                var retVal = new List<KeyValuePair<long, AnsattFastJobbStatusEnum>>();
                const string partText = "position_id IN ({0})";
                // The ids are written into the text, while the job selection is bound as a
                // parameter.
                string positionInPart = SQLHelper.ExpandInClause(partText, positionIds);
                string repString = string.Format(commandText, positionInPart);

                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, repString, parameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, repString, parameters);

                while (dataReader.Read())
                {
                    var posId = Convert.ToInt64(dataReader[0]);
                    // The stored integer is cast straight back to the enum. Because of the WHERE
                    // filter it always equals defaultJob.
                    var defaultJobRepForPosId = (AnsattFastJobbStatusEnum)Convert.ToInt32(dataReader[1]);
                    retVal.Add(new KeyValuePair<long, AnsattFastJobbStatusEnum>(posId, defaultJobRepForPosId));
                }

                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing positionid-defaultjob mapping", e);
                throw e;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
        }

        /// <summary>
        /// Returns one entry per non-deleted position of the employee. An employee with no such
        /// position gives an empty list.
        /// </summary>
        public List<ResignedEmployeeCargo> ListResignedEmployeeWithAllPositionsByEmployeeId(int employeeId, ITransactionHelper transaction)
        {
            var retVal = new List<ResignedEmployeeCargo>();
            IDataReader dataReader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            string commandText = @"SELECT employee.employee_id,external_employee_id, position_id,first_name,last_name,employee_position.department_id,employee_position.company_id,employee.employee_end_date
                                FROM employee JOIN employee_position ON employee.employee_id=employee_position.employee_id WHERE employee.employee_id=" + DataHelper.GetParameterName("employeeId") + " AND employee_position.deleted = 0";

            try
            {
                // The inner try covers only the opening of the reader. Errors while reading rows
                // pass through without the CouldNotFetchDataException wrapper.
                try
                {
                    var parameters = new[] { DataHelper.GetParameter("employeeId", employeeId) };

                    dataReader = transaction == null
                                  ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                                  : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av ansatt", ex);
                }

                // One reader wrapper serves all rows, one ResignedEmployeeCargo per position row.
                var unproductiveJobReader = new ResignedEmployeeCargoReader(dataReader);
                while (dataReader.Read())
                {
                    var resignedEmployeeCargo = new ResignedEmployeeCargo(unproductiveJobReader.EmployeeId,
                                                                   unproductiveJobReader.ExternalEmployeeId,
                                                                   unproductiveJobReader.positionId,
                                                                   unproductiveJobReader.FirstName,
                                                                   unproductiveJobReader.LastName,
                                                                   unproductiveJobReader.DepartmentId,
                                                                   unproductiveJobReader.CompanyId,
                                                                   unproductiveJobReader.EmployeeEndDate);
                    retVal.Add(resignedEmployeeCargo);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Employees whose end date is strictly before the cutoff, excluding the -999 placeholder.
        /// The NULL passed last means no positions are attached.
        /// </summary>
        public List<EmployeeCargo> ListResignedEmployees(DateTime resignedBeforeDate, ITransactionHelper transaction)
        {
            var retVal = new List<EmployeeCargo>();
            IDataReader dataReader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            // An employee with a NULL end date fails the < test and is never listed.
            string commandText = @"
            SELECT  employee.employee_id,external_employee_id, first_name,last_name,username,email,gender,birth_date,
                    employee_start_date,employee_end_date, social_security_number, employee_last_change_date, employee_last_changed_by,
                    initials, vacation_remaining, vacation_taken, vacation_allowance_original, vacation_allowance_current,
                    vacation_allowance_last_year, vacation_transfer_year, vacation_counted_in_days, swe_days_before_doctor_notice,
                    swe_overtime_hours_limit, swe_overtime_available_hours, swe_working_days_per_week, password, self_declared_sickleave_lock,
                    max_self_declared_leave, self_declared_period, self_declared_rule, self_declared_rule_from_date, sick_child_counted_in_hours,
                    sick_child_max_days, sick_child_max_hours, vacation_allowance_without_pay, vacation_without_pay_balance, advanced_work_hours,
                    sick_child_adjustment, sick_child_days, sole_custody, phone, notification_type_preference
            FROM employee
                WHERE employee_end_date < " + DataHelper.GetParameterName("resignedBeforeDate") + " AND employee.employee_id <> -999";

            try
            {
                try
                {
                    // The cutoff goes through DateTime2dbDateTimeFormat before it is bound.
                    var parameters = new[] { DataHelper.GetParameter("resignedBeforeDate", DataHelper.DateTime2dbDateTimeFormat(resignedBeforeDate)) };

                    dataReader = transaction == null
                                  ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                                  : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av ansatt", ex);
                }

                var employeeReader = new EmployeeReader(dataReader);
                while (dataReader.Read())
                {
                    // Built with the constructor directly rather than through
                    // CreateEmployeeCargoFromReader. The arguments and their order are the same,
                    // with null for positions.
                    var unproductiveJobCargo =
                                    new EmployeeCargo(employeeReader.EmployeeId,
                                                    employeeReader.ExternalEmployeeId,
                                                    employeeReader.Email,
                                                    employeeReader.Phone,
                                                    employeeReader.FirstName,
                                                    employeeReader.LastName,
                                                    employeeReader.Gender,
                                                    employeeReader.Initials,
                                                    employeeReader.BirthDate,
                                                    employeeReader.SocialSecurityNumber,
                                                    employeeReader.StartDate,
                                                    employeeReader.EndDate,
                                                    employeeReader.LastChangedDate,
                                                    employeeReader.LastChangedBy,
                                                    employeeReader.Username,
                                                    employeeReader.Password,
                                                    employeeReader.MaxSelfDeclaredLeave,
                                                    employeeReader.SelfDeclaredPeriod,
                                                    employeeReader.SelfDeclaredRule,
                                                    employeeReader.SelfDeclaredRuleFromDate,
                                                    employeeReader.SelfDeclaredSickLeaveLock,
                                                    employeeReader.SickChildCountedInHours,
                                                    employeeReader.SickChildMaxDays,
                                                    employeeReader.SickChildMaxHours,
                                                    employeeReader.VacationAllowanceCurrent,
                                                    employeeReader.VacationAllowanceLastYear,
                                                    employeeReader.VacationAllowanceOriginal,
                                                    employeeReader.VacationDaysWithoutPay,
                                                    employeeReader.VacationDaysWithoutPayBalance,
                                                    employeeReader.VacationCountedInDays,
                                                    employeeReader.VacationRemaining,
                                                    employeeReader.VacationTaken,
                                                    employeeReader.VacationTransferYear,
                                                    employeeReader.SweDaysBeforeDoctorNotice,
                                                    employeeReader.SweOvertimeAvailableHours,
                                                    employeeReader.SweOvertimeHoursLimit,
                                                    employeeReader.SweWorkingDaysPerWeek,
                                                    employeeReader.AdvancedWorkHours,
                                                    employeeReader.SickChildAdjustment,
                                                    employeeReader.SickChildDays,
                                                    employeeReader.SoleCustody,
                                                    employeeReader.PushNotificationType,
                                                    null);
                    retVal.Add(unproductiveJobCargo);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Mirrors CreateEmployeePositionCargoFromReader, but takes the position-specific dates and
        /// change fields from the joined reader, whose employee fields carry the same names.
        /// </summary>
        private EmployeePositionCargo CreateEmployeePositionCargoFromEmployeeAndPositionReader(EmployeeAndPositionReader reader)
        {
            // The LEFT JOIN row for an employee without positions yields long.MinValue here, which
            // the caller takes as "no position".
            if (reader.PositionId == long.MinValue)
            {
                return null;
            }

            // The final true is passed exactly as in the single-table builder.
            return new EmployeePositionCargo(reader.PositionId, reader.ExternalPositionId, reader.CorrelationId, reader.IsDeleted,
                reader.CardNumber, reader.AccessGroupId, reader.CanEnterQuantyAndDefects, reader.CanFinishJob, reader.CompanyId,
                reader.CostCenterId, reader.CostCenterType, reader.DefaultJobSelection, reader.DepartmentId, reader.EmployeeId,
                reader.PositionEndDate, reader.PositionLastChangedDate, reader.PositionLastChangedBy, reader.ManagerEmployeeId, reader.Pfield1Id,
                reader.Pfield2Id, reader.Pfield3Id, reader.Pfield4Id, reader.Pfield5Id, reader.PositionCategoryId, reader.ProjectSetupId,
                reader.SalaryId, reader.SalaryTableId, reader.SetupId, reader.PositionStartDate, reader.VariableExtrasDefaultType, reader.WinTidOfficeAccess,
                reader.WorkingPercentage, reader.HourlyWage, reader.Description, reader.IsPrimaryPosition, reader.JobChoiceMethod, reader.WeekWorkHours, true);

        }

        public Dictionary<int, string> ListEmployeesWithSimilarEmail(string email, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // Substring match on both sides. Whether it ignores case depends on the column
            // collation, although the returned address is lowercased.
            string commandText = "SELECT employee_id, LOWER(email) FROM employee WHERE email LIKE CONCAT(CONCAT('%'," + DataHelper.GetParameterName("email") + "),'%')";

            try
            {
                var parameters = new[]
                                         {
                                             DataHelper.GetParameter("email", email)
                                         };

                dataReader = transaction == null
                                                ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                                                : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                var retVal = new Dictionary<int, string>();

                while (dataReader.Read())
                {
                    // Holds the employee_id column, which is what the dictionary is keyed by.
                    int externalPositionId = DataHelper.Null2IntMin(dataReader[0]);
                    string lowerCaseEmail = DataHelper.Null2NullString(dataReader[1]);
                    // A NULL email never reaches this point, because LIKE does not match NULL.
                    retVal.Add(externalPositionId, lowerCaseEmail);
                }

                return retVal;
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        public long? GetEmployeeExternalIdByUsername(string username, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // An exact comparison, unlike the lower() matching used elsewhere, so case sensitivity
            // follows the column collation.
            string commandText = "SELECT external_employee_id FROM employee WHERE username = " + DataHelper.GetParameterName("username");

            try
            {
                var parameters = new[] { DataHelper.GetParameter("username", username) };

                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                long? retVal = null;

                // If the username matches several rows, the last row read wins.
                while (dataReader.Read())
                {
                    retVal = Convert.ToInt64(dataReader[0]);
                }

                return retVal;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// Looks for one other employee whose email field contains the address, leaving out the
        /// employees linked to this manager's bruker rows and the given employee.
        /// </summary>
        public Dictionary<string, string> GetDuplicateEmailOfEmployeesNotLinkedToManager(string managerId, string email, int employeeIdToExclude, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // The NOLOCK hints let these reads see uncommitted changes of other sessions.
            try
            {
                // Looks for one other employee whose email field holds this address. The field may
                // hold a comma-separated list. Matches are ranked: exact match (1), first entry
                // (2), middle entry (3), last entry (4). The best rank wins.
                string commandText = @"
                SELECT TOP 1 username, email FROM (
                    SELECT TOP 1 e.username, e.email, 1 AS r
                    FROM employee e WITH (NOLOCK)
                    WHERE e.employee_id NOT IN (
                            SELECT COALESCE(bruker_ansatt_nr, " + DataHelper.GetParameterName("MinValue") + @")
                            FROM bruker WITH (NOLOCK)
                            WHERE bruker_id = " + DataHelper.GetParameterName("managerId") + @"
                        )
                        AND e.email IS NOT NULL
                        AND e.employee_id <> " + DataHelper.GetParameterName("excludeEmployeeId") + @"
                        AND e.email = " + DataHelper.GetParameterName("email") + @"
                    UNION ALL
                    SELECT TOP 1 e.username, e.email, 2 AS r
                    FROM employee e WITH (NOLOCK)
                    WHERE e.employee_id NOT IN (
                            SELECT COALESCE(bruker_ansatt_nr, " + DataHelper.GetParameterName("MinValue") + @")
                            FROM bruker WITH (NOLOCK)
                            WHERE bruker_id = " + DataHelper.GetParameterName("managerId") + @"
                        )
                        AND e.email IS NOT NULL
                        AND e.employee_id <> " + DataHelper.GetParameterName("excludeEmployeeId") + @"
                        AND e.email LIKE " + DataHelper.GetParameterName("email") + @" + ',%'
                    UNION ALL
                    SELECT TOP 1 e.username, e.email, 3 AS r
                    FROM employee e WITH (NOLOCK)
                    WHERE e.employee_id NOT IN (
                            SELECT COALESCE(bruker_ansatt_nr, " + DataHelper.GetParameterName("MinValue") + @")
                            FROM bruker WITH (NOLOCK)
                            WHERE bruker_id = " + DataHelper.GetParameterName("managerId") + @"
                        )
                        AND e.email IS NOT NULL
                        AND e.employee_id <> " + DataHelper.GetParameterName("excludeEmployeeId") + @"
                        AND e.email LIKE '%,' + " + DataHelper.GetParameterName("email") + @" + ',%'
                    UNION ALL
                    SELECT TOP 1 e.username, e.email, 4 AS r
                    FROM employee e WITH (NOLOCK)
                    WHERE e.employee_id NOT IN (
                            SELECT COALESCE(bruker_ansatt_nr, " + DataHelper.GetParameterName("MinValue") + @")
                            FROM bruker WITH (NOLOCK)
                            WHERE bruker_id = " + DataHelper.GetParameterName("managerId") + @"
                        )
                        AND e.email IS NOT NULL
                        AND e.employee_id <> " + DataHelper.GetParameterName("excludeEmployeeId") + @"
                        AND e.email LIKE '%,' + " + DataHelper.GetParameterName("email") + @"
                ) x
                ORDER BY r";

                // COALESCE swaps a NULL bruker_ansatt_nr for int.MinValue, because one NULL inside
                // NOT IN would make the test fail for every row. An exclusion id of 0 becomes
                // int.MinValue. The email is trimmed, and null becomes empty. Example: searching
                // E, a stored 'E,F' matches rank 2 and 'F,E' matches rank 4.
                var parameters = new[]
                {
                    DataHelper.GetParameter("MinValue", int.MinValue),
                    DataHelper.GetParameter("managerId", managerId),
                    DataHelper.GetParameter("excludeEmployeeId", employeeIdToExclude == 0 ? int.MinValue : employeeIdToExclude),
                    DataHelper.GetParameter("email", email?.Trim() ?? string.Empty)
                };

                dataReader = transaction == null
                                                ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                                                : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                var retVal = new Dictionary<string, string>();

                while (dataReader.Read())
                {
                    string username = DataHelper.Null2NullString(dataReader[0]);
                    string externalEmail = DataHelper.Null2NullString(dataReader[1]);
                    // TOP 1 on the outer query returns at most one row, so Add cannot meet a
                    // duplicate key.
                    retVal.Add(username, externalEmail);
                }

                return retVal;
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier token and timestamp. Returns the number of rows changed, which is
        /// 0 when the employee does not exist.
        /// </summary>
        public int InsertEmployeePasswordResetToken(int employeeId, string token, string timestamp, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            // The timestamp is stored as the string passed in. No format is applied here.
            var parameters = new[] { 
                DataHelper.GetParameter("token", token),
                DataHelper.GetParameter("timestamp", timestamp),
                DataHelper.GetParameter("employeeId", employeeId)
            };

            var commandText = "UPDATE employee SET reset_token = " + DataHelper.GetParameterName("token") + ", reset_token_timestamp = " +
                              DataHelper.GetParameterName("timestamp") + "  WHERE employee_id = " + DataHelper.GetParameterName("employeeId");

            // ExecuteNonQuery's row count is the return value on both branches.
            if (transaction != null)
            {
                return dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            return dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters);
        }

        public UserPasswordResetCargo GetPasswordResetTokenTimestamp(string token, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // The token is matched exactly, as a bound parameter.
            string commandText = "SELECT employee_id, reset_token_timestamp FROM employee WHERE reset_token = " + DataHelper.GetParameterName("token");
            UserPasswordResetCargo retVal = null;

            try
            {
                var parameters = new[] { DataHelper.GetParameter("token", token) };

                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters); 

                // Every row overwrites retVal while count records how many matched. No match
                // leaves retVal null.
                var count = 0;
                while (dataReader.Read()) //retrieved row
                {
                    // Both columns are turned into strings with ToString before they go into the
                    // cargo. false is passed as the second argument for every row.
                    retVal = new UserPasswordResetCargo(dataReader[0].ToString(), false, dataReader[1].ToString());
                    count++;
                }

                // A token shared by several employees cannot name a single account, so null is
                // returned and the reset is refused.
                if (count > 1)
                {
                    Log.Warn($"SECURITY WARNING - {count} employees had the same password reset token! Aborting password reset!");
                    return null;
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return retVal;
        }

        public void DeletePasswordResetToken(long employeeId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[] { DataHelper.GetParameter("employeeId", employeeId) };
            string commandText = "UPDATE employee SET reset_token = null, reset_token_timestamp = null WHERE employee_id = " +
                                       DataHelper.GetParameterName("employeeId");


            // The number of rows changed decides which of the two notices is logged.
            var affectedRows = transaction == null
                ? dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters)
                : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);

            // Both outcomes are logged, so a delete that did nothing is visible without throwing.
            Log.TraceEvent(affectedRows == 0
                ? $"SECURITY NOTICE - attempted to delete password reset token for employee: {employeeId}, but didnt't succeed!"
                : $"SECURITY NOTICE - deleted password reset token for employee: {employeeId}!");
        }

        /// <summary>
        /// Uses the same ranked comma-list matching as the manager variant, without the manager
        /// exclusion. Returns at most one entry.
        /// </summary>
        public Dictionary<string, string> ListSimilarEmailsOfOtherEmployees(int employeeId, string email, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            try
            {
                // Same four ranks as the manager variant. Example: searching E, a stored 'F,E,G'
                // matches rank 3 only, and a stored 'E' matches rank 1.
                string commandText = @"
                SELECT TOP 1 username, email FROM (
                    SELECT TOP 1 username, email, 1 AS r
                    FROM employee WITH (NOLOCK)
                    WHERE employee_id <> " + DataHelper.GetParameterName("employeeId") + @"
                      AND email IS NOT NULL
                      AND email = " + DataHelper.GetParameterName("email") + @"
                    UNION ALL
                    SELECT TOP 1 username, email, 2 AS r
                    FROM employee WITH (NOLOCK)
                    WHERE employee_id <> " + DataHelper.GetParameterName("employeeId") + @"
                      AND email IS NOT NULL
                      AND email LIKE " + DataHelper.GetParameterName("email") + @" + ',%'
                    UNION ALL
                    SELECT TOP 1 username, email, 3 AS r
                    FROM employee WITH (NOLOCK)
                    WHERE employee_id <> " + DataHelper.GetParameterName("employeeId") + @"
                      AND email IS NOT NULL
                      AND email LIKE '%,' + " + DataHelper.GetParameterName("email") + @" + ',%'
                    UNION ALL
                    SELECT TOP 1 username, email, 4 AS r
                    FROM employee WITH (NOLOCK)
                    WHERE employee_id <> " + DataHelper.GetParameterName("employeeId") + @"
                      AND email IS NOT NULL
                      AND email LIKE '%,' + " + DataHelper.GetParameterName("email") + @"
                ) x
                ORDER BY r";

                // Trimming means surrounding spaces in the input do not prevent a match, and a
                // null email is searched as empty.
                var parameters = new[]
                {
                    DataHelper.GetParameter("employeeId", employeeId),
                    DataHelper.GetParameter("email", email?.Trim() ?? string.Empty)
                };

                dataReader = transaction == null
                                                ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                                                : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                var retVal = new Dictionary<string, string>();

                while (dataReader.Read())
                {
                    string externalEmployeeId = DataHelper.Null2NullString(dataReader[0]);
                    string externalEmail = DataHelper.Null2NullString(dataReader[1]);
                    // The key is the username column despite the variable name, so the dictionary
                    // maps username to email.
                    retVal.Add(externalEmployeeId, externalEmail);
                }

                return retVal;
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }


        /// <summary>
        /// MIN over no rows is NULL, so a position with no calendar rows gives null.
        /// </summary>
        public DateTime? GetPositionFirstCalendarStart(long positionId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[] { DataHelper.GetParameter("positionId", positionId) };
            // ansatt_nr holds the position id in ansatt_kalender, as in the calendar delete above.
            string commandText = "SELECT MIN(ansatt_kalender_fra_dato) FROM ansatt_kalender WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId");

            var dbVal = transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters)
                                               : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters);

            // Null2NullableDateTime maps the NULL that MIN returns for no rows to a null result.
            return DataHelper.Null2NullableDateTime(dbVal);

        }

        /// <summary>
        /// The same shape as the calendar lookup, over the dato column of ansatt_avvik_kalender. No
        /// rows give null.
        /// </summary>
        public DateTime? GetPositionFirstDeviation(long positionId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[] { DataHelper.GetParameter("positionId", positionId) };
            string commandText = "SELECT MIN(dato) FROM ansatt_avvik_kalender WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId");

            var dbVal = transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters)
                                               : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters);

            return DataHelper.Null2NullableDateTime(dbVal);
        }

        /// <summary>
        /// Gets the first position with the specified external position id
        /// </summary>
        /// <param name="externalPositionId">The external position id</param>
        /// <param name="transaction">The database transaction</param>
        /// <returns>The position id, or NULL if the external position could not be resolved</returns>
        public long? GetPositionIdFromExternalPositionId(string externalPositionId, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[] { DataHelper.GetParameter("externalPositionId", externalPositionId) };
            // Deleted positions are skipped. This lookup has no switch to include them.
            string commandText = "SELECT position_id FROM employee_position WHERE external_position_id = " + DataHelper.GetParameterName("externalPositionId") + " AND employee_position.deleted = 0";

            // ExecuteScalar takes the first row, so with several positions sharing the external
            // id, the choice of row is left to the database.
            return DataHelper.NullableFieldToValueWithConversion<long>(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters)
                                               : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters));
        }

        /// <summary>
        /// Both ids must match on the same row. includeDeletedPositions true drops the deleted
        /// filter.
        /// </summary>
        public long? GetPositionIdByExternalEmployeeIdAndExternalPositionId(long externalEmployeeId, string externalPositionId, ITransactionHelper transaction, bool includeDeletedPositions = false)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameters = new[]
            {
                DataHelper.GetParameter("externalEmployeeId", externalEmployeeId),
                DataHelper.GetParameter("externalPositionId", externalPositionId)
            };
            // The join goes through employee, so the external employee id, not the internal one,
            // selects the employee.
            var commandText = "SELECT position_id FROM employee_position ep JOIN employee e ON ep.employee_id = e.employee_id WHERE external_employee_id = " + DataHelper.GetParameterName("externalEmployeeId") +
                              " AND external_position_id = " + DataHelper.GetParameterName("externalPositionId");
            if (!includeDeletedPositions)
            {
                commandText += " AND ep.deleted = 0";
            }

            // Several matching rows leave the choice to ExecuteScalar's first row, and no row
            // gives null.
            return DataHelper.NullableFieldToValueWithConversion<long>(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters)
                                               : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandText, parameters));

        }

        public IEnumerable<EmployeePositionCargo> ListPositionsInDepartment(int departmentId, ITransactionHelper transaction)
        {
            var retVal = new List<EmployeePositionCargo>();
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            try
            {
                // Filters on the position's department, not the employee's. The column list
                // repeats EmployeePositionColumns inline.
                string commandText = @"SELECT position_id,employee_id,company_id,department_id,card_number,access_group_id,salary_table_id,
            pfield1_id,pfield2_id,pfield3_id,pfield4_id,pfield5_id,salary_id,working_percentage,position_start_date,position_end_date,
            position_category_id,can_finish_job,cost_center_id,position_last_change_date,position_last_changed_by,default_job_selection,
            cost_center_type,var_extra_default_type,setup_id,approve_own_days,can_enter_qty_defects,project_setup_id,
            wintidoffice_access,minwintid_access,manager_employee_id,[description],primary_position,hourly_wage,external_position_id,
            deleted,position_correlation_id,week_work_hours,job_choice_method FROM employee_position WHERE employee_id <> -999 AND deleted = 0 and department_id=" + DataHelper.GetParameterName("departmentId");

                var parameters = new[] { DataHelper.GetParameter("departmentId", departmentId) };

                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, commandText, parameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);

                var epReader = new EmployeePositionReader(dataReader);
                while (dataReader.Read())
                {
                    retVal.Add(CreateEmployeePositionCargoFromReader(epReader));
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            return retVal;
        }

        /// <summary>
        /// CONCAT treats NULL parts as empty, so a missing first name still gives a name here,
        /// unlike the + concatenation in ListAllEmployeesIdsAndNames.
        /// </summary>
        public List<KeyValuePair<long, string>> ListManagersExternalEmployeeIdsAndNames(ITransactionHelper t)
        {
            // One row per bruker link, so an employee linked to several users shows up more than
            // once. The aliases key and value let Dapper fill a KeyValuePair.
            var statement = @"SELECT emp.external_employee_id as 'key', CONCAT(emp.last_name, ' ', emp.first_name) as 'value' FROM employee emp JOIN bruker br ON emp.employee_id = br.bruker_ansatt_nr";

            return DapperHelper.Query<KeyValuePair<long,string>>(statement, t).AsList();
        }

        public PushNotificationType GetPushNotificationTypeForEmployee(int employeeId, ITransactionHelper t)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            // One parameter, turned into an array with ToArray at the call.
            var parameters = new[] { DataHelper.GetParameter("employeeId", employeeId) };
            string commandText = "SELECT notification_type_preference FROM employee WHERE employee_id = " + DataHelper.GetParameterName("employeeId");

            // Assumes the employee exists. A NULL column reaching Convert.ToInt32 as DBNull would
            // throw.
            return (PushNotificationType)Convert.ToInt32(t == null ? dataHelper.ExecuteScalar(CommandType.Text, commandText, parameters.ToArray())
                                               : dataHelper.ExecuteScalar(t, CommandType.Text, commandText, parameters.ToArray()));
        }

        public void UpdatePushNotificationTypeForEmployee(int employeeId, PushNotificationType type, ITransactionHelper transaction)
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            // The enum is passed to GetParameter directly, without a cast to int.
            var parameters = new[]
            {
                DataHelper.GetParameter("type", type),
                DataHelper.GetParameter("employeeId", employeeId)
            };
            string commandText = "UPDATE employee SET notification_type_preference = " + DataHelper.GetParameterName("type") +
                                       " WHERE employee_id = " + DataHelper.GetParameterName("employeeId");

            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters.ToArray());
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters.ToArray());
            }
        }

        /// <summary>
        /// The user_settings join is on employee_id, so rows stored under manager_id play no part.
        /// If the joins produce more than one row, for example several settings rows for one
        /// employee, QuerySingleOrDefault throws.
        /// </summary>
        public string GetPositionLanguageSetting(long positionId, ITransactionHelper transaction)
        {
            // The employee's own language wins. Without it, the language of the position's setup
            // is used. A missing position gives null.
            return DapperHelper.QuerySingleOrDefault<string>(@"
                SELECT coalesce(language_code, spraakkode)
                FROM employee_position ep
                LEFT JOIN ApplikasjonOppsett ao on ep.setup_id = ao.OppsettId
                LEFT JOIN user_settings us ON ep.employee_id = us.employee_id
                where ep.position_id = " + DataHelper.GetParameterName("positionId"), new { positionId }, transaction);
        }

        /// <summary>
        /// No call in this class passes positions, so each cargo built here gets null for its
        /// position list.
        /// </summary>
        private EmployeeCargo CreateEmployeeCargoFromReader(EmployeeReader reader, IEnumerable<EmployeePositionCargo> positions = null)
        {
            return new EmployeeCargo(reader.EmployeeId, reader.ExternalEmployeeId, reader.Email, reader.Phone, reader.FirstName, reader.LastName,
                reader.Gender, reader.Initials, reader.BirthDate, reader.SocialSecurityNumber, reader.StartDate, reader.EndDate,
                reader.LastChangedDate, reader.LastChangedBy, reader.Username, reader.Password, reader.MaxSelfDeclaredLeave,
                reader.SelfDeclaredPeriod, reader.SelfDeclaredRule, reader.SelfDeclaredRuleFromDate, reader.SelfDeclaredSickLeaveLock,
                reader.SickChildCountedInHours, reader.SickChildMaxDays, reader.SickChildMaxHours, reader.VacationAllowanceCurrent,
                reader.VacationAllowanceLastYear, reader.VacationAllowanceOriginal, reader.VacationDaysWithoutPay, reader.VacationDaysWithoutPayBalance,
                reader.VacationCountedInDays, reader.VacationRemaining, reader.VacationTaken, reader.VacationTransferYear, reader.SweDaysBeforeDoctorNotice,
                reader.SweOvertimeAvailableHours, reader.SweOvertimeHoursLimit, reader.SweWorkingDaysPerWeek, reader.AdvancedWorkHours,
                reader.SickChildAdjustment, reader.SickChildDays, reader.SoleCustody, reader.PushNotificationType, positions);
        }


        /// <summary>
        /// GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds adds positions through AllPositions
        /// afterwards. It relies on the cargo holding a list even when null is passed here.
        /// </summary>
        private EmployeeCargo CreateEmployeeCargoWithoutPositionsFromEmployeeAndPositionReader(EmployeeAndPositionReader reader)
        {
            return new EmployeeCargo(reader.EmployeeId, reader.ExternalEmployeeId, reader.Email, reader.Phone, reader.FirstName,
                reader.LastName, reader.Gender, reader.Initials, reader.BirthDate, reader.SocialSecurityNumber, reader.EmployeeStartDate,
                reader.EmployeeEndDate, reader.EmployeeLastChangedDate, reader.EmployeeLastChangedBy, reader.Username, reader.Password,
                reader.MaxSelfDeclaredLeave, reader.SelfDeclaredPeriod, reader.SelfDeclaredRule, reader.SelfDeclaredRuleFromDate,
                reader.SelfDeclaredSickLeaveLock, reader.SickChildCountedInHours, reader.SickChildMaxDays, reader.SickChildMaxHours,
                reader.VacationAllowanceCurrent, reader.VacationAllowanceLastYear, reader.VacationAllowanceOriginal, reader.VacationDaysWithoutPay,
                reader.VacationWithoutPayBalance, reader.VacationCountedInDays, reader.VacationRemaining, reader.VacationTaken, reader.VacationTransferYear,
                reader.SweDaysBeforeDoctorNotice, reader.SweOvertimeAvailableHours, reader.SweOvertimeHoursLimit, reader.SweWorkingDaysPerWeek,
                reader.AdvancedWorkHours, reader.SickChildAdjustment, reader.SickChildDays, reader.SoleCustody, reader.PushNotificationType, null);
        }
    }
}
