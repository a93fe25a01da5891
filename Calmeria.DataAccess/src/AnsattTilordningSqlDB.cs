/*
 * Reads and writes position-level assignment data: calendar and shift plan assignments, deviation
 * calendar entries, day schemes, wage groups, cost centers, overtime codes, pfelt names and date
 * notes. Each method gets a fresh data helper from DataHelper and runs its command on its own when
 * no transaction is passed, or inside the caller's transaction when one is. Fetched rows are
 * turned into cargo objects by small reader wrappers, and the data reader is closed in a finally
 * block so it is released whether mapping succeeds or throws. Many "current value" lookups use the
 * same rule: the row with the latest from-date on or before the requested date. The class keeps no
 * instance state besides the static trace logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.AnsattTilordning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Grunndata;
using Calmeria.DataAccess.Shared;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.DataAccess.Sikkerhet;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Stateless data-access class, so one instance can serve any number of calls. BatchInsert,
    /// used by SaveMultipleEmployeeDeviationCargos, is not declared in this class and is reached
    /// through the AbstractDataAccess base.
    /// </summary>
    public class AnsattTilordningSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One trace logger shared by all instances and methods, used for the entry, exit and catch
        /// traces around each call.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (AnsattTilordningSqlDB));

        /// <summary>
        /// The constructor sets nothing up; it only records entry and exit in the trace log.
        /// </summary>
        public AnsattTilordningSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

// <inheritdoc/>
        public List<AnsattKalenderCargo> GetPositionCalendarsForPositionList(List<long> positionList, DateTime date,
                                                                             ITransactionHelper transaction)
        {
            // Returns every calendar assignment that starts on or before date for the listed
            // positions, not only the current one. Rows come back newest first across all
            // positions, so the first entry found for a position is its calendar on that date.
            // Example: position 5 with assignments from day 10 and day 40, asked for day 25,
            // yields only the day 10 row; asked for day 50 it yields day 40 and then day 10.
            Log.TraceEntry(new object[] { positionList, date, transaction });

            var calenderList = new List<AnsattKalenderCargo>();
            IDataReader reader = null;
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            // A null or empty list returns an empty list without touching the database, which also
            // avoids building an IN clause with nothing inside the parentheses, which is invalid
            // SQL.
            if (positionList == null || positionList.Count == 0)
            {
                Log.TraceExit(calenderList);
                return calenderList;
            }

            // The {0} placeholder is filled later with the expanded IN clause. The date marker
            // comes from DataHelper.GetParameterName so it matches the name given to
            // DataHelper.GetParameter below. Because the text goes through string.Format, any
            // literal brace added to this SQL would have to be doubled.
            string sql =
                @"
        SELECT ansatt_kalender.kalender_nr, ansatt_nr, ansatt_kalender_fra_dato, kalender_navn
        FROM ansatt_kalender,kalender
        WHERE ansatt_kalender.kalender_nr = kalender.kalender_nr AND ({0}) AND ansatt_kalender_fra_dato <= " +
                DataHelper.GetParameterName("date") +
                @"
        ORDER BY ansatt_kalender_fra_dato DESC";

            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("date", date) };

                // ExpandInClause writes the position ids into the IN template. The result replaces
                // {0}, so the filter sits in parentheses inside the AND chain.
                string inClause = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionList);
                string sqlWithInData = string.Format(sql, inClause);
                // This choice repeats in every method. With no transaction the helper runs the
                // command on its own. With a transaction the command joins the caller's unit of
                // work, so it sees that transaction's uncommitted changes and is rolled back with
                // it.
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sqlWithInData, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sqlWithInData, parameters);
                }
                while (reader.Read())
                {
                    // A new wrapper is built for each row. It reads the row that reader.Read() has
                    // just advanced to.
                    var calenderReader = new PositionCalenderReader(reader);
                    var newCalender = new AnsattKalenderCargo(
                        calenderReader.PositionId,
                        calenderReader.CalenderId,
                        calenderReader.CalenderFromDate,
                        calenderReader.CalenderName);
                    calenderList.Add(newCalender);
                }
            }
            catch (Exception e)
            {
                // Any failure while executing or mapping, not only database errors, is wrapped in
                // CouldNotFetchDataException with the original as the inner exception.
                throw new CouldNotFetchDataException("Failure fetching position calendars for position list", e);
            }
            finally
            {
                // The reader is null only if ExecuteReader failed, so the check avoids a second
                // exception that would hide the first.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(calenderList);
            return calenderList;
        }

        /// <summary>
        /// List all calendars assigned to all employees.
        /// The result is contained in a dictionary where each entry has employee_id as key and a list of AnsattKalenderCargo as value
        /// </summary>
        public Dictionary<int, List<AnsattKalenderCargo>> ListAllEmployeeCalendars(ITransactionHelper transaction)
        {
            // Groups calendar assignments by employee, not by position. The join goes through
            // employee_position rows whose deleted flag is 0, so assignments of a position with
            // only deleted links are left out. The calendar table is not joined, so each cargo
            // gets an empty name. Example: employee 7 with positions 10 and 11 gets one key, 7,
            // whose list holds the assignments of both positions in the order the database returns
            // them. There is no catch block, so database errors reach the caller unwrapped.
            Log.TraceEntry(new object[] { transaction });

            Dictionary<int, List<AnsattKalenderCargo>> dictionary = new Dictionary<int, List<AnsattKalenderCargo>>();

            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            string sql =
                @"SELECT ep.employee_id EmployeeId,ak.ansatt_nr PositionId,ak.kalender_nr CalendarId,ak.ansatt_kalender_fra_dato CalendarAssignmentFromDate
                FROM ansatt_kalender ak JOIN employee_position ep ON ep.position_id=ak.ansatt_nr WHERE ep.deleted=0";

            try
            {
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql);
                }
                // One wrapper is created before the loop and reused. It reads whatever row the
                // shared reader is on after each Read().
                EmployeeCalendarAssignmentReader employeeCalendarAssignmentReader = new EmployeeCalendarAssignmentReader(reader);
                while (reader.Read())
                {
                    // The first row seen for an employee creates that employee's list. Later rows
                    // for the same employee append to it.
                    if (!dictionary.ContainsKey(employeeCalendarAssignmentReader.EmployeeId))
                    {
                        dictionary.Add(employeeCalendarAssignmentReader.EmployeeId, new List<AnsattKalenderCargo>());
                    }
                    dictionary[employeeCalendarAssignmentReader.EmployeeId].Add(new AnsattKalenderCargo(
                        employeeCalendarAssignmentReader.PositionId,
                        employeeCalendarAssignmentReader.CalenderId,
                        employeeCalendarAssignmentReader.CalenderAssignmentFromDate,
                        string.Empty));
                }
                Log.TraceExit(dictionary);
                return dictionary;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// List all shiftplans assigned to all employees.
        /// The result is contained in a dictionary where each entry has employee_id as key and a list of EmployeeShiftPlanCargo as value
        /// </summary>
        public Dictionary<int, List<EmployeeShiftPlanCargo>> ListAllEmployeeShiftplans(ITransactionHelper transaction)
        {
            // Same grouping as ListAllEmployeeCalendars, but for shift plan assignments. Each
            // entry carries the assignment id, position, shift plan, week number and the from and
            // end dates, and only non-deleted employee_position links count. Employees without any
            // shift plan assignment do not appear as keys at all.
            Log.TraceEntry(new object[] { transaction });

            Dictionary<int, List<EmployeeShiftPlanCargo>> dictionary = new Dictionary<int, List<EmployeeShiftPlanCargo>>();

            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            const string sql =
                @"SELECT ep.employee_id EmployeeId, ash.ansatt_shiftplan_nr ShiftplanAssignmentId,ash.shiftplan_nr ShiftplanId,
                ash.ansatt_nr PositionId,ash.from_date AssignmentFromDate,ash.end_date AssignmentToDate,ash.week_nr WeekNr
                FROM ansatt_shiftplan ash JOIN employee_position ep ON position_id=ash.ansatt_nr WHERE ep.deleted=0";

            try
            {
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql);
                }
                // As in the calendar variant, a single wrapper is bound to the reader once and
                // reads the current row on every pass.
                EmployeeShiftplanAssignmentReader employeeShiftplanAssignmentReader =
                    new EmployeeShiftplanAssignmentReader(reader);
                while (reader.Read())
                {
                    if (!dictionary.ContainsKey(employeeShiftplanAssignmentReader.EmployeeId))
                    {
                        dictionary.Add(employeeShiftplanAssignmentReader.EmployeeId, new List<EmployeeShiftPlanCargo>());
                    }
                    dictionary[employeeShiftplanAssignmentReader.EmployeeId].Add(new EmployeeShiftPlanCargo(
                        employeeShiftplanAssignmentReader.ShiftplanAssignmentId,
                        employeeShiftplanAssignmentReader.PositionId,
                        employeeShiftplanAssignmentReader.ShiftplanId,
                        employeeShiftplanAssignmentReader.WeekNr,
                        employeeShiftplanAssignmentReader.AssignmentFromDate,
                        employeeShiftplanAssignmentReader.AssignmentToDate));
                }
                Log.TraceExit(dictionary);
                return dictionary;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Henter en liste med avvikskalendere som er satt for ansatte med ID i listen mellom fra og til datoene.
        /// </summary>
        /// <param name="positionList">Liste med ansatt ID som skal hentes</param>
        /// <param name="fromDate">Start dato på datoperioden som skal hentes</param>
        /// <param name="toDate">Slutt dato på datoperioden som skal hentes</param>
        /// <param name="transaction">Transaksjon</param>
        /// <returns>En liste med avvikskalendere</returns>
        public List<AnsattAvvikKalenderCargo> GetDeviationCalendarsForPositions(List<long> positionList,
                                                                                DateTime fromDate, DateTime toDate,
                                                                                ITransactionHelper transaction)
        {
            // BETWEEN includes both fromDate and toDate. If positionList is null or empty no
            // position filter is added, so deviation entries for every position in the range are
            // returned.
            Log.TraceEntry(new object[] { positionList, fromDate, toDate, transaction });

            var deviationCalendarList = new List<AnsattAvvikKalenderCargo>();
            IDataReader reader = null;
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();

            // The {0} slot takes either nothing or an AND clause restricting ansatt_nr. Both date
            // markers are fixed parameters.
            var sql = @"SELECT * FROM ansatt_avvik_kalender WHERE dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                " AND " + DataHelper.GetParameterName("toDate") + " {0}";

            // The in-part helper takes the transaction and a method name and is disposed when the
            // using block ends, which is after the finally has closed the reader.
            using(var parameterHelper = new SqlInPartHelper(transaction, 200, 1000, "GetDeviationCalendarsForPositions"))
                try
                {
                    IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("fromDate", fromDate),
                        DataHelper.GetParameter("toDate", toDate)
                    };
                    var positionFilter = "";
                    if (!positionList.IsNullOrEmpty())
                    {
                        // GetInPart builds the ansatt_nr filter. Wrapping it in parentheses keeps
                        // any OR terms it contains bound together, so the date range still applies
                        // to every position.
                        var positionsfilter = parameterHelper.GetInPart(positionList, "ansatt_nr");
                        positionFilter = $"AND ({positionsfilter})";
                    }
                    var sqlWithInData = string.Format(sql, positionFilter);
                    if (transaction == null)
                    {
                        reader = dbHelper.ExecuteReader(CommandType.Text, sqlWithInData, parameters);
                    }
                    else
                    {
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sqlWithInData, parameters);
                    }
                    while (reader.Read())
                    {
                        // A new wrapper is created for each row read.
                        var deviationCalenderReader = new PositionDeviationCalenderReader(reader);
                        var newDeviationCalender = new AnsattAvvikKalenderCargo(
                            deviationCalenderReader.PositionId,
                            deviationCalenderReader.Dato,
                            deviationCalenderReader.MSchemeId,
                            deviationCalenderReader.PSchemeId,
                            deviationCalenderReader.ComingFrom);
                        deviationCalendarList.Add(newDeviationCalender);
                    }
                    Log.TraceExit(deviationCalendarList);
                    return deviationCalendarList;
                }
                catch (Exception e)
                {
                    // The failure is traced and then rethrown with throw;, which keeps the
                    // original exception type and stack trace for the caller.
                    Log.TraceCatch("Failure getting deviation calendars for positions in list", e);
                    throw;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
        }

        /// <summary>
        /// Lagre en ny avvikskalender spesifisert dato.
        /// </summary>
        /// <param name="cargo">Avvikskalender cargo som skal lagres</param>
        /// <param name="transaction">Transaksjon til databasen</param>
        public void LagreAnsattAvvikKalender(AnsattAvvikKalenderCargo cargo, ITransactionHelper transaction)
        {
            // Inserts one deviation calendar row. The INSERT lists no columns, so the five values
            // must be in the same order as the columns of ansatt_avvik_kalender. Adding or
            // reordering table columns would break this statement or misplace values.
            Log.TraceEntry(new object[] { cargo, transaction });

            int rowsAffected;

            var sql = "INSERT INTO ansatt_avvik_kalender VALUES(" + DataHelper.GetParameterName("AnsattNr") + "," +
                DataHelper.GetParameterName("Dato") + "," + DataHelper.GetParameterName("MSkjemaNr") +
                "," + DataHelper.GetParameterName("PSkjemaNr") +
                "," + DataHelper.GetParameterName("ComingFrom") + ")";
            try
            {
                IDataHelper dbHelper = DataHelper.GetDataHelperObject();

                // Dato goes through EmptyDateTime2Null and the two scheme numbers through
                // IntMin2inull before binding. ComingFrom is bound as the integer value of its
                // enum.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                        DataHelper.GetParameter("Dato", DataHelper.EmptyDateTime2Null(cargo.Dato)),
                        DataHelper.GetParameter("MSkjemaNr", DataHelper.IntMin2inull( cargo.MSkjemaNr)),
                        DataHelper.GetParameter("PSkjemaNr", DataHelper.IntMin2inull(cargo.PSkjemaNr)),
                        DataHelper.GetParameter("ComingFrom", (int) cargo.ComingFrom)
                    };
                if (transaction == null)
                {
                    rowsAffected = dbHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    rowsAffected = dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException e)
            {
                // Only DbException is wrapped here, with the position number in the message. Other
                // exceptions reach the caller as they are.
                throw new CouldNotSaveDataException("Lagre ansatt avvik feilet: Ansattnr=" + cargo.AnsattNr, e);
            }

            // An insert that reports zero affected rows is treated as a failure, so a silent no-op
            // can't look like a successful save.
            if (rowsAffected == 0)
            {
                throw new CouldNotSaveDataException(
                    "Lagre ansatt avvik kalender feilet, ingen rader endret: Ansattnr=" + cargo.AnsattNr);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Update an employee deviation calendar entry.
        /// Updating is done on the basis of the primary key, comprised by ansatt_nr and dato.
        /// </summary>
        /// <param name="cargo">AnsattAvvikKalenderCargo which is to overwrite the current entry</param>
        /// <param name="isHistoricTable">Default false. Not used.</param>
        /// <param name="transaction">Transaksjon til databasen</param>
        public void UpdateEmployeeDeviationCalendar(AnsattAvvikKalenderCargo cargo, ITransactionHelper transaction, bool isHistoricTable = false)
        {
            // The row is found by ansatt_nr and dato, and only the two schemes and coming_from
            // change. If no row exists for that position and date, zero rows are affected and
            // CouldNotSaveDataException is thrown. Callers must insert new dates through
            // LagreAnsattAvvikKalender or the batch method instead.
            Log.TraceEntry(new object[] { cargo, transaction, isHistoricTable });

            int rowsAffected;

            var sql = "UPDATE ansatt_avvik_kalender SET mskjema = " + DataHelper.GetParameterName("MSkjemaNr") + ", pskjema = " + DataHelper.GetParameterName("PSkjemaNr") + ", coming_from = " + DataHelper.GetParameterName("ComingFrom") +
            " WHERE ansatt_nr = " + DataHelper.GetParameterName("AnsattNr") + " AND dato = " + DataHelper.GetParameterName("Dato");

            try
            {
                IDataHelper dbHelper = DataHelper.GetDataHelperObject();

                // Unlike the insert, ComingFrom is cast to int and then passed through
                // IntMin2inull like the scheme numbers.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("MSkjemaNr", DataHelper.IntMin2inull( cargo.MSkjemaNr)),
                        DataHelper.GetParameter("PSkjemaNr", DataHelper.IntMin2inull(cargo.PSkjemaNr)),
                        DataHelper.GetParameter("ComingFrom", DataHelper.IntMin2inull((int) cargo.ComingFrom)),
                        DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                        DataHelper.GetParameter("Dato", cargo.Dato)
                    };
                if (transaction == null)
                {
                    rowsAffected = dbHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    rowsAffected = dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Saving employee deviation calendar failed: positionId = "
                                                    + cargo.AnsattNr, e);
            }

            // Zero rows here means the key matched nothing. The exception is raised after the try,
            // so it is never turned into the DbException-wrapping message.
            if (rowsAffected == 0)
            {
                throw new CouldNotSaveDataException("Saving employee deviation calendar failed - no rows changed. PositionId = "
                                                    + cargo.AnsattNr);
            }
            Log.TraceExit();
        }

        public void UpdateEmployeeDeviationCalendarOnDates(
            AnsattAvvikKalenderCargo cargo,
            List<long> positionIds,
            List<DateTime> dates,
            ITransactionHelper transaction)
        {
            // Applies the cargo's schemes and coming_from to every row matching any listed
            // position and any listed date. For example, positions {5, 6} and three dates touch up
            // to six rows. The cargo's own position and date are ignored, and the affected row
            // count is not checked, so matching nothing passes silently.
            Log.TraceEntry(new object[] { cargo, dates, positionIds, transaction });

            var sql = "UPDATE ansatt_avvik_kalender SET mskjema = " + DataHelper.GetParameterName("MSkjemaNr") +
                         ", pskjema = " + DataHelper.GetParameterName("PSkjemaNr") +
                         ", coming_from = " + DataHelper.GetParameterName("ComingFrom") +
                         " WHERE ({0}) AND ({1})";

            try
            {
                // Both IN clauses are expanded by SQLHelper straight into the SQL text. Only the
                // three SET values are bound as parameters.
                string positionsSQL = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionIds);
                string datesSQL = SQLHelper.ExpandInClause("dato IN ({0})", dates);

                IDataHelper dbHelper = DataHelper.GetDataHelperObject();

                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("MSkjemaNr", DataHelper.IntMin2inull(cargo.MSkjemaNr)),
                    DataHelper.GetParameter("PSkjemaNr", DataHelper.IntMin2inull(cargo.PSkjemaNr)),
                    DataHelper.GetParameter("ComingFrom", DataHelper.IntMin2inull((int)cargo.ComingFrom)),
                };

                // {0} takes the position filter and {1} the date filter. Each is wrapped in
                // parentheses in the template, so the two are ANDed together.
                string sqlWithInData = string.Format(sql, positionsSQL, datesSQL);
                if (transaction == null)
                {
                    dbHelper.ExecuteNonQuery(CommandType.Text, sqlWithInData, parameters.ToArray());
                }
                else
                {
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlWithInData, parameters.ToArray());
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                // The failure is traced and rethrown unchanged, so callers see the original
                // exception type.
                Log.TraceCatch("Failure updating multiple employee deviation calendar entries", ex);
                throw;
            }
        }

        /// <summary>
        /// Saves multiple AnsattAvvikKalenderCargos in one batch based on the primary key ansatt_nr and dato.
        /// </summary>
        /// <param name="deviationList">The list of AnsattAvvikKalenderCargo which are saved.</param>
        /// <param name="transaction">Transaction object for database transactions (optional).</param>
        [Log]
        public void SaveMultipleEmployeeDeviationCargos(List<AnsattAvvikKalenderCargo> deviationList, ITransactionHelper transaction)
        {
            // Inserts the whole list through the base class BatchInsert, passing a partition size
            // of 3 and the optional transaction.
            int sqlPartitionSize = 3;

            // The column list names the five columns, and the lambda must return values in exactly
            // that order. Scheme numbers go through IntMin2inull, and ComingFrom is stored as the
            // integer value of its enum.
            BatchInsert(
                "INSERT INTO ansatt_avvik_kalender (ansatt_nr, dato, mskjema, pskjema, coming_from)",
                deviationList,
                deviationCargo =>
                    new List<object>()
                    {
                    deviationCargo.AnsattNr,
                    deviationCargo.Dato,
                    DataHelper.IntMin2inull(deviationCargo.MSkjemaNr),
                    DataHelper.IntMin2inull(deviationCargo.PSkjemaNr),
                    (int)deviationCargo.ComingFrom,
                    },
                sqlPartitionSize,
                transaction);
        }

        /// <summary>
        /// Henter en liste med alle periodene tilhørende den spesifiserte lønnsgruppen.
        /// </summary>
        /// <param name="wageGroupId">ID til lønnsgruppen periodene skal hentes for.</param>
        /// <param name="transaction">Transaksjon til databasen</param>
        /// <returns>En PeriodeCargoListe med alle periodene</returns>
        public PeriodeCargoListe ListPeriodsForWageGroup(int wageGroupId, ITransactionHelper transaction)
        {
            // The subquery finds the period type of the wage group, and the outer query returns
            // all periods of that type ordered by start date. If the wage group does not exist,
            // the subquery yields NULL, the comparison matches nothing, and the method throws
            // DataNotFoundException rather than returning an empty list.
            Log.TraceEntry(new object[] { wageGroupId, transaction });

            IDataHelper dbHelper = DataHelper.GetDataHelperObject();

            string sql = "SELECT * FROM periode WHERE periode_type_nr = " +
                               "(SELECT periode_type_nr FROM lonnsgruppe WHERE lonnsgruppe_nr = " +
                               DataHelper.GetParameterName("wageGroupId") + ") ORDER BY periode_start_dato";

            IDataReader reader = null;

            try
            {
                // The inner try wraps only the execution step in CouldNotFetchDataException.
                // Mapping errors and the DataNotFoundException below propagate as they are, while
                // the outer finally still closes the reader.
                try
                {
                    IDataParameter[] parameters = {DataHelper.GetParameter("wageGroupId", wageGroupId)};
                    if (transaction == null)
                    {
                        reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                    }
                    else
                    {
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                    }
                }
                catch (Exception e)
                {
                    throw new CouldNotFetchDataException(
                        "Feil oppsto under henting av periode liste for lonnsgruppe med ID=" +
                        wageGroupId, e);
                }

                var resultList = new PeriodeCargoListe();

                // Keys are 1-based positions in start-date order. For example, three periods
                // starting on days 1, 32 and 60 are stored under keys 1, 2 and 3.
                int index = 1;
                PeriodeReader periodeReader = new PeriodeReader(reader);
                while (reader.Read())
                {
                    var newPeriode = new PeriodeCargo(
                        periodeReader.PeriodeNr,
                        periodeReader.PeriodeType,
                        periodeReader.Navn,
                        periodeReader.FraDato,
                        periodeReader.TilDato,
                        periodeReader.Overfort,
                        periodeReader.Godkjent);

                    resultList.Add(index, newPeriode);

                    index++;
                }
                // An empty result is an error here, so callers never receive an empty
                // PeriodeCargoListe.
                if (resultList.Count == 0)
                {
                    throw new DataNotFoundException(
                        "Ingen data funnet under henting av periode liste for lonnsgruppe med ID=" + wageGroupId);
                }

                Log.TraceExit(resultList);
                return resultList;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Henter egendefinert navn på polymorf rad.
        /// </summary>
        /// <param name="type">Type av polymorf rad som skal hentes (f.eks 1 henter ut på global fast, lokal fast eller lokal arbeidstid).</param>
        /// <param name="pfeltNr">Id som definerer hvilken polymorf i hver tabell som skal hentes ut.</param>
        /// <param name="transaction">Transaksjon til mot database.</param>
        /// <returns>En GeneriskIdOgVerdiListe med resultat av polymorf navne-get.</returns>
        public GeneriskIdOgVerdiListe<String, String> GetPfeltName(PfeltTypeEnum type, String pfeltNr, ITransactionHelper transaction)
        {
            // The table and column names come from the integer value of type, because identifiers
            // cannot be bound as parameters. For example, a type with value 2 queries pfelt2 for
            // pfelt2_nr and pfelt2_navn. A null pfeltNr drops the WHERE clause and returns every
            // row of that table. A repeated Id in the result would make Dictionary.Add throw.
            Log.TraceEntry(new object[] { type, pfeltNr, transaction });

            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<string, string> items = new Dictionary<string, string>();

            string sql = "Select pfelt{0}_nr Id, pfelt{0}_navn Navn from pfelt{0} {1}"; 

            try
            {
                // Only the pfeltNr value is bound as a parameter. The numeric type value is the
                // only thing formatted into the text besides the fixed marker.
                string searchSql = pfeltNr==null ? "" : string.Format("WHERE pfelt{0}_nr= {1}", (int)type, DataHelper.GetParameterName("pfeltNr"));
                string sqlNow = string.Format(sql, (int) type, searchSql);

                // The parameter array is built in all cases, but null is passed when there is no
                // filter, because then the SQL text contains no marker to bind.
                IDataParameter[] parameters = { DataHelper.GetParameter("pfeltNr", pfeltNr) };
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sqlNow, pfeltNr != null? parameters: null);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sqlNow, pfeltNr != null ? parameters : null);
                }

                IdNavnOgNavnReader idNavnNavnReader = new IdNavnOgNavnReader(reader);
                while (reader.Read())
                {
                    items.Add(idNavnNavnReader.Id, idNavnNavnReader.Navn);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            GeneriskIdOgVerdiListe<String, String> returnValue = new GeneriskIdOgVerdiListe<String, String>(items);

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Henter den gjeldende overtidskoden for den spesifiserte ansatte- og datoen.
        /// </summary>
        /// <param name="ansattNr">Ansattnummeret.</param>
        /// <param name="dato">Datoen den gjeldende overtidskoden skal hentes.</param>
        /// <param name="transaction">Transaksjon til mot database.</param>
        /// <returns>En GeneriskIdOgVerdiListe med den gjeldende overtidskoden.</returns>
        public GeneriskIdOgVerdiListe<Int32, String> GetCurrentOvertime(Int64 ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            // Finds the overtime code current on dato. The subquery takes the latest
            // fast_overtidskode_fra_dato on or before dato for the position, and the outer query
            // joins that row to its name. Example: from-dates on day 10 and day 40, asked for day
            // 25, pick the day 10 code; asked for day 5, nothing matches and an empty list is
            // returned rather than null.
            Log.TraceEntry(new object[] { ansattNr, dato, transaction });

            IDataReader reader = null;
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            Dictionary<int, string> items = new Dictionary<int, string>();

            string sql =
                "SELECT overtidskode.overtidskode_nr Id,overtidskode.overtidskode_navn Navn FROM fast_overtidskode,overtidskode WHERE fast_overtidskode.ansatt_nr=" +
                DataHelper.GetParameterName("ansattNr") +
                " AND fast_overtidskode.overtidskode_nr=overtidskode.overtidskode_nr AND fast_overtidskode.fast_overtidskode_fra_dato=(SELECT Max(fast_overtidskode_fra_dato)FROM fast_overtidskode WHERE ansatt_nr=" +
                DataHelper.GetParameterName("ansattNr1") + " AND fast_overtidskode_fra_dato<=" +
                DataHelper.GetParameterName("dato") + ")";
            try
            {
                // The position id appears twice in the SQL, once per marker, so it is bound under
                // two names, ansattNr and ansattNr1, with the same value.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("ansattNr", ansattNr),
                        DataHelper.GetParameter("ansattNr1", ansattNr),
                        DataHelper.GetParameter("dato", dato)
                    };

                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                IdOgNavnReader idOgNavnReader = new IdOgNavnReader(reader);
                // Only the first row is read. If several codes share the latest from-date, one of
                // them is kept, depending on the order the database returns them.
                if (reader.Read())
                {
                    items.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            GeneriskIdOgVerdiListe<Int32, String> returnValue = new GeneriskIdOgVerdiListe<Int32, String>(items);
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Henter den gjeldende kostnadsstedet for den spesifiserte ansatte- og datoen.
        /// </summary>
        /// <param name="ansattNr">Ansattnummeret.</param>
        /// <param name="dato">Datoen den gjeldende kostnadsstedet skal hentes.</param>
        /// <param name="transaction">Transaksjon til mot database.</param>
        /// <returns>En GeneriskIdOgVerdiListe med den gjeldende kostnadsstedet.</returns>
        public GeneriskIdOgVerdiListe<Int32, String> GetCurrentKsted(Int64 ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            // Same current-value rule as GetCurrentOvertime, applied to cost centers. ksted_type =
            // 0 appears in both the outer query and the subquery, so rows of other types neither
            // match nor affect which from-date counts as latest. If nothing is found, an empty
            // list is returned.
            Log.TraceEntry(new object[] { ansattNr, dato, transaction });

            IDataReader reader = null;
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            Dictionary<int, string> items = new Dictionary<int, string>();

            string sql =
                "SELECT kostnadssted.ks_id Id, kostnadssted.ks_navn Navn FROM ansatt_ksted,kostnadssted WHERE ansatt_ksted.ansatt_nr=" +
                DataHelper.GetParameterName("ansattNr") +
                " AND ansatt_ksted.ksted_nr=kostnadssted.ks_id AND ansatt_ksted.ksted_type=0 AND ansatt_ksted.ksted_fradato=(SELECT Max(ksted_fradato)FROM ansatt_ksted WHERE ansatt_nr=" +
                DataHelper.GetParameterName("ansattNr1") + " AND ksted_fradato<=" +
                DataHelper.GetParameterName("dato") + " AND ksted_type=0)";
            try
            {
                // One value is bound under two names because the position marker appears once in
                // the outer query and once in the subquery.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("ansattNr", ansattNr),
                        DataHelper.GetParameter("ansattNr1", ansattNr),
                        DataHelper.GetParameter("dato", dato)
                    };

                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                IdOgNavnReader idOgNavnReader = new IdOgNavnReader(reader);
                if (reader.Read())
                {
                    items.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            GeneriskIdOgVerdiListe<Int32, String> returnValue = new GeneriskIdOgVerdiListe<Int32, String>(items);
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Henter den gjeldende kalenderen for den spesifiserte ansatte- og datoen.
        /// </summary>
        /// <param name="ansattNr">Ansattnummeret.</param>
        /// <param name="dato">Datoen den gjeldende kalenderen skal hentes.</param>
        /// <param name="transaction">Transaksjon til mot database.</param>
        /// <returns>En GeneriskIdOgVerdiListe med den gjeldende kalenderen.</returns>
        public GeneriskIdOgVerdiListe<Int32, String> GetCurrentCalendar(Int64 ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            // Same current-value rule applied to calendar assignments. The calendar whose
            // ansatt_kalender_fra_dato is the latest on or before dato is returned with its name.
            // If no assignment starts on or before dato, an empty list is returned.
            Log.TraceEntry(new object[] { ansattNr, dato, transaction });

            IDataReader reader = null;
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            Dictionary<int, string> items = new Dictionary<int, string>();

            string sql = "SELECT kalender.kalender_nr Id,kalender.kalender_navn Navn FROM ansatt_kalender,kalender WHERE ansatt_kalender.ansatt_nr=" +
                         DataHelper.GetParameterName("ansattNr") +
                         " AND ansatt_kalender.kalender_nr=kalender.kalender_nr AND ansatt_kalender.ansatt_kalender_fra_dato=(SELECT Max(ansatt_kalender_fra_dato)FROM ansatt_kalender WHERE ansatt_nr=" +
                         DataHelper.GetParameterName("ansattNr1") + " AND ansatt_kalender_fra_dato<=" +
                         DataHelper.GetParameterName("dato") + ")";
            try
            {
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("ansattNr", ansattNr),
                        DataHelper.GetParameter("ansattNr1", ansattNr),
                        DataHelper.GetParameter("dato", dato)
                    };

                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                IdOgNavnReader idOgNavnReader = new IdOgNavnReader(reader);
                // Only one row is taken, even if several assignments share the latest from-date.
                if (reader.Read())
                {
                    items.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            GeneriskIdOgVerdiListe<Int32, String> returnValue = new GeneriskIdOgVerdiListe<Int32, String>(items);
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Henter det gjeldende skiftplanoppsettet for den spesifiserte stillingen.
        /// </summary>
        /// <param name="positionId">Stillingens Id.</param>
        /// <param name="dato">Datoen skiftplanoppsettet skal hentes.</param>
        /// <param name="transaction">Transaksjon til mot database.</param>
        /// <returns>Det gjeldende skiftplanoppsettet for den spesifiserte stillingen.</returns>
        public ShiftPlanCargo GetCurrentShiftplanForPosition(long positionId, DateTime dato,
                                                             ITransactionHelper transaction)
        {
            // Returns the shift plan whose assignment has the latest from_date on or before dato.
            // It returns null, not an empty cargo, when the position has no assignment starting on
            // or before that date.
            Log.TraceEntry(new object[] { positionId, dato, transaction });

            IDataReader reader = null;
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();

            ShiftPlanCargo returnCargo = null;
            // The latest from date on or before the date is taken across all shift plans the
            // position has, and only the first row read is used.
            string sql =
                @"SELECT shiftplan.shiftplan_nr,name,number_of_weeks,public_holiday_shift_id,public_holiday_id,
                is_public_holiday_allowed,aml_setup_id,finished FROM shiftplan JOIN ansatt_shiftplan asp ON shiftplan.shiftplan_nr=asp.shiftplan_nr
                WHERE asp.ansatt_nr=" + DataHelper.GetParameterName("positionId") +
                         " AND asp.from_date=(SELECT Max(from_date) FROM ansatt_shiftplan WHERE ansatt_nr=asp.ansatt_nr AND from_date <=" +
                         DataHelper.GetParameterName("dato") + ")";
            try
            {
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("dato", dato)
                    };

                // Unlike the lookups above, the subquery is correlated on asp.ansatt_nr, so the
                // position id needs only one bound parameter.
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                ShiftPlanReader shiftPlanReader = new ShiftPlanReader(reader);
                if (reader.Read())
                {
                    returnCargo = new ShiftPlanCargo(
                        shiftPlanReader.ShiftplanNr,
                        shiftPlanReader.Name,
                        shiftPlanReader.NumberOfWeeks,
                        shiftPlanReader.IsPublicHolidayAllowed,
                        shiftPlanReader.PublicHolidayId,
                        shiftPlanReader.PublicHolidayShiftId,
                        shiftPlanReader.AmlSetupId,
                        shiftPlanReader.Finished);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnCargo);
            return returnCargo;
        }

        /// <summary>
        /// Henter den gjeldende lønnsgruppen for den spesifiserte ansattes- og datoen.
        /// </summary>
        /// <param name="ansattNr">Ansattnummeret til den ansatte.</param>
        /// <param name="dato">Datoen den gjeldende lønnsgruppen skal hentes.</param>
        /// <param name="transaction">Transaksjon til mot databasen.</param>
        /// <returns>En GeneriskIdOgVerdiListe med den gjeldende lønnsgruppen.</returns>
        public GeneriskIdOgVerdiListe<Int32, String> GetCurrentLonnsgruppe(Int64 ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            // Same current-value rule applied to wage groups, returned as id and name. The method
            // yields an empty list when no wage group row starts on or before dato, unlike
            // GetWageGroupIdForPositionOnDate, which throws in that case.
            Log.TraceEntry(new object[] { ansattNr, dato, transaction });

            IDataReader reader = null;
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            Dictionary<int, string> items = new Dictionary<int, string>();

            string sql =
                "SELECT lonnsgruppe.lonnsgruppe_nr Id,lonnsgruppe.lonnsgruppe_navn Navn FROM ansatt_lonnsgruppe,lonnsgruppe WHERE ansatt_nr=" +
                DataHelper.GetParameterName("ansattNr") +
                " AND ansatt_lonnsgruppe.lonnsgruppe_nr=lonnsgruppe.lonnsgruppe_nr AND ansatt_lonnsgruppe.ansatt_lonnsgruppe_fra_dato=(SELECT Max(ansatt_lonnsgruppe_fra_dato)FROM ansatt_lonnsgruppe WHERE ansatt_nr=" +
                DataHelper.GetParameterName("ansattNr1") + " AND ansatt_lonnsgruppe_fra_dato<=" +
                DataHelper.GetParameterName("dato") + ")";
            try
            {
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("ansattNr", ansattNr),
                        DataHelper.GetParameter("ansattNr1", ansattNr),
                        DataHelper.GetParameter("dato", dato)
                    };

                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                IdOgNavnReader idOgNavnReader = new IdOgNavnReader(reader);
                // A single row is read, so ties on the latest from-date keep one entry.
                if (reader.Read())
                {
                    items.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            GeneriskIdOgVerdiListe<Int32, String> returnValue = new GeneriskIdOgVerdiListe<int, string>(items);

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Henter WageGroupId til stilling
        /// </summary>
        /// <param name="positionId">Ansatt nr til den ansatte.</param>
        /// <param name="date">Datoen den gjeldende lønnsgruppen skal hentes.</param>
        /// <param name="transaction">Transaksjon til mot databasen.</param>
        public int GetWageGroupIdForPositionOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Returns the wage group id current on date, using the same latest-from-date rule with
            // IN instead of = before the single-value subquery. Any failure during the query
            // becomes CouldNotFetchWageGroupException. An empty result becomes
            // WageGroupNotFoundException, so callers always get a real id or an exception.
            Log.TraceEntry(new object[] { positionId, date, transaction });

            int wageGroupId;

            IDataHelper dbHelper = DataHelper.GetDataHelperObject();

            string sql =
                "SELECT lonnsgruppe_nr FROM ansatt_lonnsgruppe WHERE ansatt_nr = " +
                DataHelper.GetParameterName("positionId") + " AND ansatt_lonnsgruppe_fra_dato IN" +
                "\r\n            (SELECT MAX(ansatt_lonnsgruppe_fra_dato) FROM ansatt_lonnsgruppe WHERE ansatt_nr = " +
                DataHelper.GetParameterName("positionId1") + " AND ansatt_lonnsgruppe_fra_dato <= " +
                DataHelper.GetParameterName("date") + ")";
            try
            {
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("positionId1", positionId),
                        DataHelper.GetParameter("date", date)
                    };

                if (transaction == null)
                {
                    // ExecuteScalar returns the first column of the first row. A missing row is
                    // mapped by Null2IntMin to int.MinValue, which is the value tested below.
                    wageGroupId = DataHelper.Null2IntMin(dbHelper.ExecuteScalar(CommandType.Text, sql, parameters));
                }
                else
                {
                    wageGroupId = DataHelper.Null2IntMin(dbHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
                }
            }
            catch (Exception ex)
            {
                // ResourceName is set on the exception alongside the message.
                var cgwEx = new CouldNotFetchWageGroupException("Failed to create wage group for position: " + positionId, ex)
                {
                    ResourceName = "CouldNotFindSalary"
                };
                throw cgwEx;
            }

            // This check sits outside the try, so the not-found exception is not caught and
            // rewrapped as a fetch failure.
            if (wageGroupId == int.MinValue)
            {
                var wgNotFoundEx =
                    new WageGroupNotFoundException(string.Format("Selected position ({0}) has no wage group registered.", positionId))
                    {
                        ResourceName = "WinTid_Wagegroup_WageGroupMissingForEmployee"
                    };
                throw wgNotFoundEx;
            }

            return wageGroupId;
        }

        /// <summary>
        /// Henter scheme nr til oppsett som benyttes av Kostnadssted til firmaet
        /// </summary>
        /// <param name="positionId">Ansatt nr til den aktuelle ansatte.</param>
        /// <param name="transaction">Transaksjon til mot databasen.</param>
        public int GetCostCenterSetupIdFromPositionId(long positionId, ITransactionHelper transaction)
        {
            // Follows employee_position from the position to its company (firma) and returns that
            // company's ks_oppsett_nr. No matching position, or a NULL setup number, yields
            // int.MinValue from Null2IntMin instead of an exception, so callers must check for
            // that value themselves.
            Log.TraceEntry(new object[] { positionId, transaction });

            int costCenterSetupNr;

            IDataHelper dbHelper = DataHelper.GetDataHelperObject();

            string sql =
                "SELECT ks_oppsett_nr FROM firma JOIN employee_position ON employee_position.company_id=firma.firma_nr WHERE employee_position.position_id=" +
                DataHelper.GetParameterName("positionId");
            try
            {
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("positionId", positionId)
                    };

                if (transaction == null)
                {
                    costCenterSetupNr =
                        DataHelper.Null2IntMin(dbHelper.ExecuteScalar(CommandType.Text, sql, parameters));
                }
                else
                {
                    costCenterSetupNr =
                        DataHelper.Null2IntMin(dbHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
                }
            }
            catch (Exception e)
            {
                // Any exception is wrapped with the position id in the message.
                throw new CouldNotFetchDataException(
                    "Feil oppsto under henting av kostnadsstedoppsett for stilling med ID=" + positionId, e);
            }
            return costCenterSetupNr;
        }

        /// <inheritdoc/>
        [Log]
        public Dictionary<long, int> MapEmployeePositionIdToWageGroupId(List<long> positionIds, DateTime date,
                                                                        ITransactionHelper t)
        {
            // Maps each position to its wage group on date, using the latest
            // ansatt_lonnsgruppe_fra_dato on or before date per position through a correlated
            // subquery. A null or empty positionIds adds no filter, so every position with such a
            // row is included. Positions with no row on or before date are absent from the map.
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<long, int> wageGroupListToReturn = new Dictionary<long, int>();

            // The in-part helper lives for the whole method, so it is disposed only after the
            // reader has been closed and the map returned.
            using(var parameterHelper = new SqlInPartHelper(t, 200, 1000, "MapEmployeePositionIdToWageGroupId"))
            {
                var positionsSQL = "";
                if (!positionIds.IsNullOrEmpty())
                {
                    var psfilter = parameterHelper.GetInPart(positionIds, "ansatt_nr");
                    positionsSQL = $"AND ({psfilter})";
                }
                // The position filter is appended after the subquery's closing parenthesis, so it
                // restricts the outer rows. The subquery's correlation on AW.ansatt_nr already
                // picks each position's own latest date.
                string sql = "SELECT ansatt_nr, lonnsgruppe_nr FROM ansatt_lonnsgruppe AW WHERE ansatt_lonnsgruppe_fra_dato in\r\n                (SELECT max(ansatt_lonnsgruppe_fra_dato) FROM ansatt_lonnsgruppe WHERE ansatt_nr = AW.ansatt_nr\r\n                    AND ansatt_lonnsgruppe_fra_dato <= " +
                                       DataHelper.GetParameterName("date") + ") " + positionsSQL;

                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("date", date)
                };

                try
                {
                    if (t == null)
                    {
                        reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                    }
                    else
                    {
                        reader = dbHelper.ExecuteReader(t, CommandType.Text, sql, parameters);
                    }
                    while (reader.Read())
                    {
                        // Columns are read by ordinal, 0 for ansatt_nr and 1 for lonnsgruppe_nr,
                        // so the SELECT order must stay as written. A NULL in either column makes
                        // Convert throw, and since that happens outside the inner try it ends the
                        // read.
                        long key = Convert.ToInt64(reader[0]);
                        int value = Convert.ToInt32(reader[1]);

                        // If a position has two rows on its latest from-date, the second Add
                        // throws. The exception is only traced, so the first value read is kept.
                        // Example: position 12 with groups 4 and 9 on the same latest date keeps
                        // whichever row arrives first.
                        try
                        {
                            wageGroupListToReturn.Add(key, value);
                        }
                        catch (Exception ex)
                        {
                            Log.TraceCatch(
                                string.Format("Failure getting positionid-wagegroupid map entry for posid {0} and wagegroupid {1}", key, value), ex);
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }

                return wageGroupListToReturn;
            }
        }

        /// <summary>
        /// Sletter alle tidslager merknader for den ansatte i den spesifiserte datoperioden.
        /// </summary>
        /// <param name="ansattNr">ID'en til ansatte som skal slettes.</param>
        /// <param name="fraDato">Startdatoen på datoperioden.</param>
        /// <param name="tilDato">Sluttdatoen på datoperioden.</param>
        /// <param name="transaction">Transaksjon mot databasen.</param>
        public void SlettAnsattTidsDataAnsattDatoMerknadByPosition(Int64 ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // Removes the position's date notes for every date from fraDato to tilDato, both ends
            // included. Both dates go through DateTime2dbDateTimeFormat before binding.
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });

            IDataHelper dbHelper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            string sql = "DELETE FROM ansatt_dato_merknad WHERE ansatt_nr = " + DataHelper.GetParameterName("BigInt") +
                         " AND dato BETWEEN " + DataHelper.GetParameterName("fraDato") + " AND " +
                         DataHelper.GetParameterName("tilDato");

            try
            {
                // The first parameter is created from the BigInt type rather than a value, so its
                // value is assigned afterwards.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                        DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                        DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                    };
                // The position id is assigned into the typed parameter here. Moving this line
                // would leave the marker without a value.
                parameters[0].Value = ansattNr;
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all shiftplan assignment cargos for an position
        /// </summary>
        /// <param name="positionId">The position for which the shiftplanassignments are deleted</param>
        /// <param name="transaction">Transaction against the DB</param>
        public void DeleteAllShiftplanAssignmentsForPosition(long positionId, ITransactionHelper transaction)
        {
            // Deletes every shift plan assignment of the position regardless of dates. The id is
            // bound through a BigInt-typed parameter whose value is set after creation.
            Log.TraceEntry(new object[] { positionId, transaction });

            var dbHelper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            string sql = "DELETE FROM ansatt_shiftplan WHERE ansatt_nr=" + DataHelper.GetParameterName("BigInt");
            try
            {
                var parameters =
                    new[]
                        {
                            DataHelper.GetParameter("BigInt", GeneralDbType.BigInt)
                        };
                parameters[0].Value = positionId;
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit();
        }

        public EmployeeAssignmentCargoDictionaryList ListEmployeesInWageGroup(int wageGroupNo, string userId,
                                                                              DateTime date, bool inkluderSluttede,
                                                                              ITransactionHelper transaction)
        {
            // Lists positions visible to userId whose wage group on date is wageGroupNo, keyed by
            // position id. Visibility and read_only come from position_assignments_calc for that
            // user. deleted is returned as the constant 0, so every cargo reports not deleted.
            // When inkluderSluttede is false, positions that ended before date are left out.
            Log.TraceEntry(new object[] { wageGroupNo, userId, date, inkluderSluttede, transaction });

            EmployeeAssignmentCargoDictionaryList returnValue = new EmployeeAssignmentCargoDictionaryList();
            EmployeeAssignmentCargo cargo;
            IDataReader reader = null;

            IDataHelper dbHelper;
            IDataParameter[] parameters;
            // Because explicit JOIN binds tighter than the comma, the INNER JOIN attaches to
            // ansatt_lonnsgruppe alone. Its ON clause can only see ansatt_lonnsgruppe and pac, so
            // the unqualified ansatt_nr there resolves to ansatt_lonnsgruppe.ansatt_nr. Reordering
            // the FROM list would change which table it refers to.
            StringBuilder sb = new StringBuilder(@"
            SELECT
                ansatt.external_position_id, ansatt.position_correlation_id,
                ansatt.employee_id, ansatt.ansatt_lonnsnummer, ansatt.lonnsarttabell_nr, ansatt.external_employee_id, ansatt.ansatt_nr, ansatt.avdeling_nr, ansatt.ansatt_fornavn, ansatt.ansatt_etternavn,
                ansatt.ansatt_kort, ansatt.epostadresse, ansatt.prosjektoppsett_id, ansatt.ansatt_fra_dato, ansatt.ansatt_til_dato, ansatt_fodsels_dato,
                ansatt.firma_nr,ansatt.ansatt_fast_jobb, ansatt.description, ansatt.ansatt_person_nr, ansatt.ansatt_oppsettID,
                ansatt.phone, ansatt.employee_start_date, ansatt.employee_end_date, ansatt.hourly_wage, ansatt.pfelt1_nr, ansatt.pfelt2_nr, ansatt.pfelt3_nr, ansatt.pfelt4_nr, ansatt.pfelt5_nr,
                0 as deleted, pac.read_only, ansatt.ansatt_deltidsprosent AS WorkingPercentage, ansatt.primary_position
            FROM ansatt,ansatt_lonnsgruppe
            INNER JOIN position_assignments_calc(" +
                                          DataHelper.GetParameterName("userId") +
                                          ") pac ON ansatt_nr = pac.position_id\r\n            WHERE ansatt_lonnsgruppe.lonnsgruppe_nr=" +
                                          DataHelper.GetParameterName("wageGroupNo") +
                                          " AND ansatt_lonnsgruppe.ansatt_nr=ansatt.ansatt_nr ");

            // The branch chooses both the extra SQL and the matching parameter set, so every
            // marker in the text has a bound value. date1 is only bound when the end-date filter
            // is present. The date marker is bound in both branches because the text added below
            // always uses it.
            if (!inkluderSluttede)
            {
                sb.Append(
                    " AND (ansatt.ansatt_til_dato >=" + DataHelper.GetParameterName("date1") +
                    " OR ansatt.ansatt_til_dato is null) ");
                parameters = new[]
                        {
                            DataHelper.GetUserIdParam("userId", userId),
                            DataHelper.GetParameter("wageGroupNo", wageGroupNo),
                            DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date)),
                            DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date))
                        };
            }
            else
            {
                parameters = new[]
                        {
                            DataHelper.GetUserIdParam("userId", userId),
                            DataHelper.GetParameter("wageGroupNo", wageGroupNo),
                            DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date))
                        };
            }

            // The correlated subquery keeps only each position's current wage group row. Example:
            // a position in group 3 from day 10 and group 8 from day 40, asked for day 50 with
            // wageGroupNo 3, is excluded even though its older row names group 3.
            sb.Append(
                " AND ansatt_lonnsgruppe.ansatt_lonnsgruppe_fra_dato=(SELECT MAX(ansatt_lonnsgruppe_fra_dato) " +
                "FROM ansatt_lonnsgruppe WHERE ansatt_nr=ansatt.ansatt_nr AND ansatt_lonnsgruppe_fra_dato <= " +
                DataHelper.GetParameterName("date") + ")");

            dbHelper = DataHelper.GetDataHelperObject();

            try
            {
                try
                {
                    if (transaction == null)
                    {
                        reader = dbHelper.ExecuteReader(CommandType.Text, sb.ToString(), parameters);
                    }
                    else
                    {
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sb.ToString(), parameters);
                    }
                }
                catch (DbException e)
                {
                    // Only failures while opening the reader are wrapped, with the user id in the
                    // message. Mapping errors inside the loop propagate unwrapped.
                    throw new CouldNotFetchDataException("Could not list assign employees for user=" + userId, e);
                }
                catch (Exception e)
                {
                    throw new CouldNotFetchDataException("Could not list assign employees for user=" + userId, e);
                }
                // One wrapper is bound to the reader and reread for each row.
                EmployeeAssignmentCargoReader personReader = new EmployeeAssignmentCargoReader(reader);

                while (reader.Read())
                {
                    cargo = new EmployeeAssignmentCargo(
                        personReader.ExternalPositionId,
                        personReader.CorrelationId,
                        personReader.EmployeeId,
                        personReader.WageGroupId,
                        personReader.SalaryId,
                        personReader.ExternalEmployeeId,
                        personReader.PositionId,
                        personReader.LastName,
                        personReader.FirstName,
                        personReader.DepartmentNr,
                        personReader.PositionsCardNr,
                        personReader.Email,
                        personReader.ProjectSetupId,
                        personReader.PositionStartDate,
                        personReader.PositionsEndDate,
                        personReader.EmployeesBirthday,
                        personReader.CompanyNr,
                        personReader.DefaultJob,
                        personReader.Description,
                        personReader.SocialSecurityNumber,
                        personReader.PositionsApplicationSetupId,
                        personReader.EmployeeStartDate,
                        personReader.EmployeeEndDate,
                        personReader.Phone,
                        personReader.HourlyWage,
                        personReader.Pfield1Nr,
                        personReader.Pfield2Nr,
                        personReader.Pfield3Nr,
                        personReader.Pfield4Nr,
                        personReader.PField5Nr,
                        personReader.IsDeleted,
                        personReader.ReadOnly,
                        personReader.WorkingPercentage,
                        personReader.IsPrimaryPosition,
                        true);
                    // Entries are keyed by position id, so each position occupies one entry.
                    returnValue.Add(cargo.PositionId, cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return returnValue;
        }

        public EmployeeAssignmentCargoDictionaryList ListEmployeesInFirm(int firmNo, string userId, DateTime date,
                                                                         bool inkluderSluttede,
                                                                         ITransactionHelper transaction)
        {
            // Same output shape as ListEmployeesInWageGroup, but filtered only by firma_nr and the
            // user's position_assignments_calc, with no wage group condition. When ended positions
            // are included, the SQL has no date marker, so no date parameter is bound.
            Log.TraceEntry(new object[] { firmNo, userId, date, inkluderSluttede, transaction });

            EmployeeAssignmentCargoDictionaryList returnValue = new EmployeeAssignmentCargoDictionaryList();
            EmployeeAssignmentCargo cargo;
            IDataReader reader = null;

            IDataHelper dbHelper;
            IDataParameter[] parameters;
            StringBuilder sb = new StringBuilder(@"
            SELECT
                ansatt.external_position_id, ansatt.position_correlation_id,
                ansatt.employee_id, ansatt.ansatt_lonnsnummer, ansatt.lonnsarttabell_nr, ansatt.external_employee_id, ansatt.ansatt_nr,ansatt.avdeling_nr, ansatt.ansatt_fornavn,
                ansatt.ansatt_etternavn, ansatt.ansatt_kort, ansatt.epostadresse, ansatt.prosjektoppsett_id, ansatt.ansatt_fra_dato,
                ansatt.ansatt_til_dato, ansatt_fodsels_dato, ansatt.firma_nr, ansatt.ansatt_fast_jobb, ansatt.description,
                ansatt.ansatt_person_nr, ansatt.ansatt_oppsettID, ansatt.phone, ansatt.employee_start_date, ansatt.employee_end_date, ansatt.hourly_wage,
                ansatt.pfelt1_nr, ansatt.pfelt2_nr, ansatt.pfelt3_nr, ansatt.pfelt4_nr, ansatt.pfelt5_nr, 0 as deleted, pac.read_only,
                ansatt.ansatt_deltidsprosent AS WorkingPercentage, ansatt.primary_position
            FROM ansatt
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId") +
                                 ") pac ON ansatt.ansatt_nr = pac.position_id\r\n            WHERE ansatt.firma_nr=" +
                                 DataHelper.GetParameterName("firmNo"));

            if (!inkluderSluttede)
            {
                // Keeps positions whose end date is on or after date, or that have no end date.
                sb.Append(" AND (ansatt.ansatt_til_dato >=" + DataHelper.GetParameterName("date") +
                          " OR ansatt.ansatt_til_dato is null) ");
                parameters = new[]
                        {
                            DataHelper.GetUserIdParam("userId", userId),
                            DataHelper.GetParameter("firmNo", firmNo),
                            DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date))
                        };
            }
            else
            {
                parameters = new[]
                        {
                            DataHelper.GetUserIdParam("userId", userId),
                            DataHelper.GetParameter("firmNo", firmNo),
                        };
            }

            dbHelper = DataHelper.GetDataHelperObject();

            try
            {
                try
                {
                    if (transaction == null)
                    {
                        reader = dbHelper.ExecuteReader(CommandType.Text, sb.ToString(), parameters);
                    }
                    else
                    {
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sb.ToString(), parameters);
                    }
                }
                catch (DbException e)
                {
                    // As in the wage group variant, only opening the reader is wrapped. Errors
                    // while building cargos reach the caller unchanged.
                    throw new CouldNotFetchDataException("Could not list assign employees for user=" + userId, e);
                }
                catch (Exception e)
                {
                    throw new CouldNotFetchDataException("Could not list assign employees for user=" + userId, e);
                }
                EmployeeAssignmentCargoReader personReader = new EmployeeAssignmentCargoReader(reader);
                while (reader.Read())
                {
                    cargo = new EmployeeAssignmentCargo(
                        personReader.ExternalPositionId,
                        personReader.CorrelationId,
                        personReader.EmployeeId,
                        personReader.WageGroupId,
                        personReader.SalaryId,
                        personReader.ExternalEmployeeId ,
                        personReader.PositionId,
                        personReader.LastName,
                        personReader.FirstName,
                        personReader.DepartmentNr,
                        personReader.PositionsCardNr,
                        personReader.Email,
                        personReader.ProjectSetupId,
                        personReader.PositionStartDate,
                        personReader.PositionsEndDate,
                        personReader.EmployeesBirthday,
                        personReader.CompanyNr,
                        personReader.DefaultJob,
                        personReader.Description,
                        personReader.SocialSecurityNumber,
                        personReader.PositionsApplicationSetupId,
                        personReader.EmployeeStartDate,
                        personReader.EmployeeEndDate,
                        personReader.Phone,
                        personReader.HourlyWage,
                        personReader.Pfield1Nr,
                        personReader.Pfield2Nr,
                        personReader.Pfield3Nr,
                        personReader.Pfield4Nr,
                        personReader.PField5Nr,
                        personReader.IsDeleted,
                        personReader.ReadOnly,
                        personReader.WorkingPercentage,
                        personReader.IsPrimaryPosition,
                        true);
                    // The result is keyed by position id.
                    returnValue.Add(cargo.PositionId, cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Sletter alle tidslager merknader for alle ansatte i den spesifiserte datoperioden.
        /// </summary>
        /// <param name="fraDato">Startdatoen på datoperioden.</param>
        /// <param name="tilDato">Sluttdatoen på datoperioden.</param>
        /// <param name="transaction">Transaksjon til mot databasen.</param>
        public void SlettAnsattTidsDataAnsattDatoMerknad(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // Deletes date notes for all positions in the inclusive range. There is no try block,
            // so database errors reach the caller raw, and the affected row count is ignored.
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });

            IDataHelper dbHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                        DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                    };
            string sql = "DELETE FROM ansatt_dato_merknad WHERE dato BETWEEN " + DataHelper.GetParameterName("fraDato") + " AND " +
                         DataHelper.GetParameterName("tilDato");
            if (transaction == null)
            {
                dbHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Replace ansatt_dato mSchemes and pSchemes with corrections for a period on a position
        /// </summary>
        /// <param name="positionId">Which position is affected</param>
        /// <param name="interval">In which period</param>
        /// <param name="transaction">Transaction to use</param>
        [Log]
        public void ReplacePositionsAnsattDatoFromCorrectedSchemesInDateRange(long positionId,
            DateTimeInterval interval, ITransactionHelper transaction)
        {
            // Restores saved schemes for days in the range that have a stored corrected m-scheme.
            // The main scheme columns receive the corrected values, and the corrected columns are
            // cleared. SET expressions read the row's values as they were before the update, so
            // clearing the corrected columns in the same statement does not affect the copy. Days
            // whose corrected m-scheme is NULL are left untouched even if a corrected p-scheme is
            // set.
            string sql =
                @"UPDATE ansatt_dato SET ansatt_dato_mskjema = ansatt_dato_korr_mskjema, ansatt_dato_pskjema = ansatt_dato_korr_pskjema,
                ansatt_dato_korr_mskjema = NULL, ansatt_dato_korr_pskjema = NULL
                WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND ansatt_dato_korr_mskjema IS NOT NULL AND dato BETWEEN " +
                DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End");
            // The anonymous object's property names must match the markers in the SQL. Start and
            // End take their names from the interval members, so renaming either marker breaks
            // binding.
            DapperHelper.Execute(sql, new {positionId, interval.Start, interval.End }, transaction);
        }

        /// <summary>
        /// Oppdaterer mSkjema og pSkjema til ansatte_dato for en stilling med nye skjema.
        /// Setter ansatte_dato_berkode til 0 og aml_is_calculated til NULL, for alle datoene som endres.
        /// </summary>
        /// <param name="mScheme">Det nye beregningsskjemaet til mSkjema.</param>
        /// <param name="pScheme">Det nye beregningsskjemaet til pSkjema.</param>
        /// <param name="positionIds">Stilling som endres skjemaene til.</param>
        /// <param name="dates">Datoene som endres.</param>
        /// <param name="transaction">Transactionen</param>
        [Log]
        public void UpdateAnsattDatoSchemesForPositionOnDatesAndSetDaysUncalculated(int mScheme, int pScheme, List<long> positionIds, List<DateTime> dates,
            ITransactionHelper transaction)
        {
            // pScheme is converted by DataHelper.IntToNullableInt before binding, and the result
            // is bound under the name sanitizedPScheme. mScheme is bound as given.
            var pSchemeId = DataHelper.IntToNullableInt(pScheme);
            // Both IN parts come from the same helper instance, which is disposed after the
            // statement has run.
            using(var parameterHelper = new SqlInPartHelper(transaction, 200, 1000, "UpdateAnsattDatoSchemesForPositionOnDatesAndSetDaysUncalculated"))
            {
                var positionsSQL = parameterHelper.GetInPart(positionIds, "ansatt_nr");
                var datesSQL = parameterHelper.GetInPart(dates, "dato");
                // Applies to every listed position on every listed date. The old main schemes are
                // copied into the corrected columns, because the SET expressions read pre-update
                // values. Berkode is set to 0, aml_is_calculated to NULL and berfra to 1. Example:
                // a day with m-scheme 4 updated with mScheme 7 ends with m-scheme 7 and corrected
                // m-scheme 4. A later ReplacePositionsAnsattDatoFromCorrectedSchemesInDateRange
                // sets it back to 4 and clears the corrected column.
                var yOriginalPos = "UPDATE ansatt_dato SET ansatt_dato_mskjema = " + DataHelper.GetParameterName("mScheme") +
                                  ", ansatt_dato_pskjema = " + DataHelper.GetParameterName("sanitizedPScheme") +
                                   ",\r\n                    ansatt_dato_korr_mskjema = ansatt_dato_mskjema, ansatt_dato_korr_pskjema = ansatt_dato_pskjema,\r\n                    ansatt_dato_berkode = 0, aml_is_calculated = NULL, ansatt_dato_berfra = 1 WHERE (" +
                                  positionsSQL + ") AND (" + datesSQL + ")";
                DapperHelper.Execute(yOriginalPos, new { mScheme, sanitizedPScheme = pSchemeId }, transaction);
            }
        }

        /// <summary>
        /// Henter ut lønnsarten for ansatt på gitt dato. Utgangspunket for å finne ferie på ansatt_dato.
        /// </summary>
        /// <param name="employeeNo">EmployeNo for ansatt.</param>
        /// <param name="theDate">Datoen ferie hentes for.</param>
        /// <param name="transaction">Transaksjon til mot database.</param>
        /// <returns>Returnerer lønnsgruppe for ansatt.</returns>
        public LonnsgruppeCargo GetAttendanceReportCurrentLonnsgruppeEmployee(Int64 employeeNo, DateTime theDate, ITransactionHelper transaction)
        {
            // Returns the wage group current on theDate, using the latest from-date on or before
            // it, or null if there is none. The LEFT JOIN adds any deadline rows of that wage
            // group. Because the loop overwrites returnCargo on each row, several deadline rows
            // leave the cargo built from the last one read. Any exception becomes
            // CouldNotFetchDataException.
            Log.TraceEntry(new object[] { employeeNo, theDate, transaction });

            LonnsgruppeCargo returnCargo = null;
            LonnsgruppeReader lonnsgruppeReader;

            IDataReader reader = null;
            IDataHelper dbHelper = DataHelper.GetDataHelperObject();
            // The LEFT JOIN attaches to ansatt_lonnsgruppe, because explicit joins bind tighter
            // than the comma. Its unqualified lonnsgruppe_nr therefore resolves against
            // ansatt_lonnsgruppe and the deadline table only.
            string sql =
                "SELECT * FROM lonnsgruppe,ansatt_lonnsgruppe LEFT JOIN wage_group_deadlines wgd ON wgd.wage_group_id = lonnsgruppe_nr WHERE ansatt_lonnsgruppe.ansatt_nr=" +
                DataHelper.GetParameterName("employeeNo") +
                " AND lonnsgruppe.lonnsgruppe_nr=ansatt_lonnsgruppe.lonnsgruppe_nr AND ansatt_lonnsgruppe.ansatt_lonnsgruppe_fra_dato=(SELECT Max(ansatt_lonnsgruppe.ansatt_lonnsgruppe_fra_dato) FROM ansatt_lonnsgruppe WHERE ansatt_lonnsgruppe.ansatt_nr=" +
                DataHelper.GetParameterName("employeeNo") + " AND ansatt_lonnsgruppe.ansatt_lonnsgruppe_fra_dato<=" +
                DataHelper.GetParameterName("theDate") + ")";

            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("employeeNo", employeeNo),
                    DataHelper.GetParameter("employeeNo1", employeeNo),
                    DataHelper.GetParameter("theDate", DataHelper.DateTime2dbDateTimeFormat(theDate))
                };

                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                lonnsgruppeReader = new LonnsgruppeReader(reader);
                while (reader.Read())
                {
                    // The cargo is built with an empty list as its last argument; this query loads
                    // nothing into it.
                    returnCargo = new LonnsgruppeCargo(
                        lonnsgruppeReader.LonnsgruppeNr,
                        lonnsgruppeReader.PeriodeTypeNr,
                        lonnsgruppeReader.FravaerskodeNrHelligdag,
                        lonnsgruppeReader.FravaerskodeNrSkoft,
                        lonnsgruppeReader.LonnsgruppeNavn,
                        lonnsgruppeReader.LonnsgruppeOtTastTillatt,
                        lonnsgruppeReader.LonnsgruppeFravTastTillatt,
                        lonnsgruppeReader.LonnsgruppeHalvFravdag,
                        lonnsgruppeReader.LonnsgruppeHelFravdag,
                        lonnsgruppeReader.ProsentsatsForOt1,
                        lonnsgruppeReader.ProsentsatsForOt2,
                        lonnsgruppeReader.ProsentsatsForOt3,
                        lonnsgruppeReader.ProsentsatsForOt4,
                        lonnsgruppeReader.ProsentsatsForOt5,
                        lonnsgruppeReader.KategoriSaldo1,
                        lonnsgruppeReader.KategoriSaldo2,
                        lonnsgruppeReader.KategoriSaldo3,
                        lonnsgruppeReader.KategoriSaldo4,
                        lonnsgruppeReader.SaldoVisning,
                        lonnsgruppeReader.LonnsgruppeFravUtvidet,
                        lonnsgruppeReader.OvertidForEtter,
                        lonnsgruppeReader.SykeavtaleNr,
                        lonnsgruppeReader.OtRegeloppsettNr,
                        lonnsgruppeReader.GodkjennEgneDager,
                        new List<int>());
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error occurred while fetching Lonnsgruppe for the given date.", e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnCargo);
            return returnCargo;
        }

        public void MoveAnsattAvvikKalenderToNewPosition(long oldPositionId, long newPositionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // Reassigns the old position's deviation calendar rows dated from fromDate to toDate,
            // both ends included, to newPositionId. The affected row count is ignored, so a range
            // with no rows passes silently, and there is no try, so database errors reach the
            // caller as they are.
            Log.TraceEntry(new object[] { oldPositionId, newPositionId, fromDate, toDate, transaction});

            var dbHelper = DataHelper.GetDataHelperObject();

            // Params
            var parameters = new IDataParameter[] {
                DataHelper.GetParameter("newPositionId", newPositionId),
                DataHelper.GetParameter("oldPositionId", oldPositionId),
                DataHelper.GetParameter("fromDate", fromDate),
                DataHelper.GetParameter("toDate", toDate)
            };

            // SQL string
            var sql = "UPDATE ansatt_avvik_kalender SET ansatt_nr = " + DataHelper.GetParameterName("newPositionId") +
                      " WHERE ansatt_nr = " + DataHelper.GetParameterName("oldPositionId") +
                      " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                      " AND " + DataHelper.GetParameterName("toDate");

            // Execute
            if (transaction == null)
            {
                dbHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Moves employee deviation calendar history entries to a new position
        /// </summary>
        /// <param name="oldPositionId">Original position</param>
        /// <param name="newPositionId">New position</param>
        /// <param name="fromDate">From date</param>
        /// <param name="toDate">To Date</param>
        /// <param name="transaction">Transaction optionally used</param>
        public void MoveEmployeeDeviationCalendarHistoryToNewPosition(long oldPositionId, long newPositionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // The same move applied to the history table. It is a separate statement, so passing
            // the same transaction to this and to MoveAnsattAvvikKalenderToNewPosition is what
            // keeps the live and history tables moving together or not at all.
            Log.TraceEntry(new object[] { oldPositionId, newPositionId, fromDate, toDate, transaction });

            var dbHelper = DataHelper.GetDataHelperObject();

            // Params
            var parameters = new IDataParameter[] {
                DataHelper.GetParameter("newPositionId", newPositionId),
                DataHelper.GetParameter("oldPositionId", oldPositionId),
                DataHelper.GetParameter("fromDate", fromDate),
                DataHelper.GetParameter("toDate", toDate)
            };

            // SQL string
            var sql = "UPDATE ansatt_avvik_kalender_history SET ansatt_nr = " + DataHelper.GetParameterName("newPositionId") +
                      " WHERE ansatt_nr = " + DataHelper.GetParameterName("oldPositionId") +
                      " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate") +
                      " AND " + DataHelper.GetParameterName("toDate");

            // Execute
            if (transaction == null)
            {
                dbHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Henter kalendere og deres skjema for angitte lister av ansatte og for et intervall av datoer.
        /// </summary>
        /// <param name="positionsList">Liste med ansatt id'er som det returneres kalendere på. Hvis denne lista er tom returneres kalendere for alle ansatte.</param>
        /// <param name="dates">Datoperioden det returneres kalendere på.</param>
        /// <param name="transaction">Transaksjon mot databasen.</param>
        /// <returns>En liste med kalendere medens mSkjemaer og pSkjemaer.</returns>
        public List<AnsattAvvikKalenderCargo> GetCalculationSchemasInDateInterval(List<long> positionsList,
                                                                                  DateTimeInterval dates,
                                                                                  ITransactionHelper transaction)
        {
            // Produces one row per position and calendar day in the interval. The calendar is the
            // one whose assignment has the latest from-date on or before that day. Each scheme is
            // chosen by COALESCE in the order ansatt_dato, then deviation calendar, then calendar
            // default, and the m- and p-schemes are resolved separately. Example: ansatt_dato
            // m-scheme NULL, deviation 8, calendar 3 gives 8. A day whose ansatt_dato has an
            // m-scheme but no p-scheme can take its p-scheme from the deviation entry or the
            // calendar.
            Log.TraceEntry(new object[] { positionsList, dates, transaction });

            IDataReader reader = null;
            var dbHelper = DataHelper.GetDataHelperObject();

            var returnlist = new List<AnsattAvvikKalenderCargo>();

            //IN clause filter
            var positionsFilter = "";
            if (!positionsList.IsNullOrEmpty())
            {
                // The alias ak is part of the filter text, so the filter applies to the calendar
                // assignment's position.
                var positionsSQL = SQLHelper.ExpandInClause("ak.ansatt_nr IN ({0})", positionsList);
                positionsFilter = string.Format("AND ({0})", positionsSQL);
            }

            //sql
            string sql = string.Format(@"SELECT ak.ansatt_nr,coalesce(ansatt_dato.dato, ansatt_avvik_kalender.dato,kalender_data.dato) dato, coalesce(ansatt_dato.ansatt_dato_mskjema,ansatt_avvik_kalender.mskjema,kalender_data.skjema_nr) mskjema,coalesce(ansatt_dato.ansatt_dato_pskjema,ansatt_avvik_kalender.pskjema,kalender_data.skjema_nr_prod) pskjema, ansatt_avvik_kalender.coming_from as coming_from
                FROM ansatt_kalender ak JOIN kalender_data ON kalender_data.kalender_nr=ak.kalender_nr LEFT JOIN ansatt_avvik_kalender ON ansatt_avvik_kalender.ansatt_nr=ak.ansatt_nr and ansatt_avvik_kalender.dato=kalender_data.dato
                LEFT JOIN ansatt_dato ON ansatt_dato.ansatt_nr=ak.ansatt_nr and ansatt_dato.dato = kalender_data.dato JOIN beregningsskjema bs ON bs.skjema_nr = Coalesce(ansatt_dato.ansatt_dato_mskjema,ansatt_avvik_kalender.mskjema,kalender_data.skjema_nr)
                WHERE kalender_data.dato BETWEEN {1} AND {2} {0} AND (DATEPART(HH, kalender_data.kalender_data_tid) = 0 AND DATEPART(mi, kalender_data.kalender_data_tid) =0) AND ak.ansatt_kalender_fra_dato=(SELECT Max(ansatt_kalender_fra_dato) FROM ansatt_kalender WHERE ansatt_nr=ak.ansatt_nr AND ansatt_kalender_fra_dato<=kalender_data.dato)", 
                    positionsFilter, SupportLibrary.Data.DataHelper.GetParameterName("Start"), SupportLibrary.Data.DataHelper.GetParameterName("End"));

            try
            {
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("Start", dates.Start),
                        DataHelper.GetParameter("End", dates.End)
                    };
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // One wrapper is bound to the reader and read for each row. It maps the aliased
                // columns ansatt_nr, dato, mskjema, pskjema and coming_from.
                var reportReader = new PositionDeviationCalenderReader(reader);
                while (reader.Read())
                {
                    var cargo = new AnsattAvvikKalenderCargo(
                        reportReader.PositionId,
                        reportReader.Dato,
                        reportReader.MSchemeId,
                        reportReader.PSchemeId,
                        reportReader.ComingFrom);
                    returnlist.Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnlist);
            return returnlist;
        }

        /// <summary>
        /// Lister opp alle AnsattAvvikKalenderer for en ansatt i datointervallen [startDato, sluttDato]. The list is indexed by dato.
        /// </summary>
        /// <param name="startDate">startDato</param>
        /// <param name="endDate">sluttDato</param>
        /// <param name="positionId">Ansatt id</param>
        /// <param name="transaction">Transaksjon til databasen</param>
        /// <returns>En liste med alle ansatt avviks kalendere indexed by dato. </returns>
        public Dictionary<DateTime, AnsattAvvikKalenderCargo> ListAnsattAvvikKalenderForPositionInDateRange(long positionId, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            // Returns the position's deviation entries from startDate to endDate inclusive, keyed
            // by date. A second row with the same date would make Dictionary.Add throw and end the
            // read.
            Log.TraceEntry(new object[] { new { positionId, startDate, endDate, transaction } });

            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var resultList = new Dictionary<DateTime, AnsattAvvikKalenderCargo>();

            string sql =
                "SELECT * FROM ansatt_avvik_kalender where ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                " AND dato BETWEEN " + DataHelper.GetParameterName("startDate") + " and " +
                DataHelper.GetParameterName("endDate");

            try
            {
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("startDate", startDate),
                        DataHelper.GetParameter("endDate", endDate),
                    };
                if (transaction == null)
                {
                    reader = dbHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                var deviationCalenderReader = new PositionDeviationCalenderReader(reader);
                // The loop advances through the wrapper's Read rather than reader.Read(). The
                // wrapper's properties then read the row that call moved to.
                while (deviationCalenderReader.Read())
                {
                    var newDeviationCalender = new AnsattAvvikKalenderCargo(
                        deviationCalenderReader.PositionId,
                        deviationCalenderReader.Dato,
                        deviationCalenderReader.MSchemeId,
                        deviationCalenderReader.PSchemeId,
                        deviationCalenderReader.ComingFrom);

                    resultList.Add(newDeviationCalender.Dato, newDeviationCalender);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(resultList);
            return resultList;
        }
    }
}
