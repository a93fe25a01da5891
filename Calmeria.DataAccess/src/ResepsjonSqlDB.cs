/*
 * Loads the current status of employees as lists of ResepsjonStatusCargo through one of three
 * queries: all employees, optionally limited to a user's positions; a given list of position ids;
 * or one department limited to a user's positions. Each method builds SQL text with named
 * parameters and runs it through an IDataHelper, inside the given transaction or on its own when
 * that is null. It wraps each row in a ResepsjonStatusReader and copies the fields into a cargo. A
 * failure inside the try is rethrown as CouldNotFetchDataException, and the reader is closed in
 * finally.
 */
using System.Collections.Generic;
using System.Data;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.DataAccess.Felles;

namespace Calmeria.DataAccess
{
    public class ResepsjonSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One static trace logger shared by all instances; it records entry and exit of each
        /// method with its arguments and result.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ResepsjonSqlDB));

        /// <summary>
        /// The class holds no instance state; the constructor only traces.
        /// </summary>
        public ResepsjonSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        ///     Lister statuser for alle ansatte i avdelingen brukeren har tilgang.
        ///     Ser på stemplingstabellen, ansatt_avvik tabellen, planlagt_fravaer tabellen og ansatt_status tabellen
        ///     i kombinasjon.
        /// </summary>
        public List<ResepsjonStatusCargo> ResepsjonStatusAlle(string userId, bool includeUnAssignedPositions, ITransactionHelper transaction)
        {
            // userId is traced and put into the error message; when includeUnAssignedPositions is
            // true it is used for nothing else.
            Log.TraceEntry(userId, transaction);
            var returnValue = new List<ResepsjonStatusCargo>();
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();

            List<IDataParameter> pars;
            // Despite its name, whereClause holds an optional JOIN that is spliced in right after
            // FROM ansatt; left empty, every employee row is considered.
            var whereClause= "";

            // Unless unassigned positions are wanted, an inner join keeps only positions returned
            // by position_assignments_calc for this user, bound as userId0. That parameter is
            // built outside the try, so a failure there is not wrapped in
            // CouldNotFetchDataException.
            if (!includeUnAssignedPositions)
            {
                pars = new List<IDataParameter> {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                whereClause = $"INNER JOIN position_assignments_calc({DataHelper.GetParameterName("userId0")}) pac ON ansatt.ansatt_nr = pac.position_id";    
            }
            else
            {
                // With no user filter the list starts empty, and only the date parameters are
                // added below.
                pars = new List<IDataParameter>();
            }

            // The inner join to ansatt_status drops employees without a status row. Planned
            // absence and deviation rows are left-joined only when active today: start on or
            // before today, end on or after today or open. Planned absence with
            // planlagt_frav_r_godkjent equal to 2 is excluded. Example: an absence from yesterday
            // to tomorrow matches, and one that ended yesterday does not, leaving null absence
            // columns. DISTINCT removes only identical rows, so an employee with two active
            // deviations gives two rows.
            var query =
                $@"
            SELECT DISTINCT ansatt.external_employee_id, ansatt.employee_id, ansatt_status.ansatt_nr, ansatt.description, status_stemp_type,
                status_stemp_kode, status_stemp_retur_dato, status_stemp_datotid,fravaerskode_nr, planlagt_fravaer_fra_dato,
                planlagt_fravaer_til_dato,avviks_nr,avvik_fradato,avvik_tildato,ansatt_fornavn,ansatt_etternavn,
                stemplinger.terminal,terminal.terminal_plassering, avdeling_nr, ansatt.epostadresse
            FROM ansatt
            {whereClause}
            JOIN ansatt_status ON ansatt.ansatt_nr=ansatt_status.ansatt_nr
            LEFT OUTER JOIN (SELECT * FROM planlagt_fravaer
                WHERE planlagt_fravaer_fra_dato <= {
                        DataHelper.GetParameterName("Today")
                    }
                    AND (planlagt_fravaer_til_dato >= {
                        DataHelper.GetParameterName("Today1")
                    }
                        OR planlagt_fravaer_til_dato IS NULL)
                    AND planlagt_frav_r_godkjent <> 2) planlagt_fravaer ON ansatt_status.ansatt_nr=planlagt_fravaer.ansatt_nr
            LEFT OUTER JOIN ansatt_avvik ON ansatt_status.ansatt_nr=ansatt_avvik.ansatt_nr
            AND (avvik_fradato<={
                        DataHelper.GetParameterName("Today2")
                    } AND (avvik_tildato>={
                        DataHelper.GetParameterName("Today3")
                    } OR avvik_tildato IS NULL))
            LEFT OUTER JOIN stemplinger ON ansatt_status.status_stemp_type=stemplinger.stempling_type
            AND stemplinger.ansatt_nr=ansatt_status.ansatt_nr AND (stemplinger.dato=DATEADD(dd, 0, DATEDIFF(dd, 0, ansatt_status.status_stemp_datotid)))
            AND stemplinger.stemp_dato_tid = ansatt_status.status_stemp_datotid LEFT OUTER JOIN terminal ON stemplinger.terminal=terminal.terminal_adresse
            WHERE(ansatt_til_dato >= {
                        DataHelper.GetParameterName("Today4")
                    } OR ansatt_til_dato IS NULL)";
            // The stamp row is matched on type, employee, the calendar date of
            // status_stemp_datotid (DATEADD over a DATEDIFF in days truncates it to midnight) and
            // the exact timestamp. Its terminal is then matched by address, and the final WHERE
            // keeps employees whose ansatt_til_dato is today or later, or null.
            try
            {

                // Each placeholder Today to Today4 has its own named parameter, all carrying
                // DateTime.Today (midnight of the local date); a new placeholder in the query
                // needs a matching parameter here.
                pars.Add(DataHelper.GetParameter("Today", System.DateTime.Today));
                pars.Add(DataHelper.GetParameter("Today1", System.DateTime.Today));
                pars.Add(DataHelper.GetParameter("Today2", System.DateTime.Today));
                pars.Add(DataHelper.GetParameter("Today3", System.DateTime.Today));
                pars.Add(DataHelper.GetParameter("Today4", System.DateTime.Today));

                // A null transaction runs the query on its own; otherwise it runs inside the
                // caller's transaction, which this method neither commits nor rolls back.
                reader = null == transaction
                    ? helper.ExecuteReader(CommandType.Text, query, pars.ToArray())
                    : helper.ExecuteReader(transaction, CommandType.Text, query, pars.ToArray());
                while (reader.Read())
                {
                    // The wrapper reads from the same reader, so its properties reflect the row
                    // Read last moved to; one is made per row and used at once.
                    var status = new ResepsjonStatusReader(reader);
                    var cargo = new ResepsjonStatusCargo(status.EmployeeId, status.AnsattNr, status.Description, status.StempType,
                        status.StempKode, status.ReturDato, status.DatoTid, status.FravaerskodeID, status.PlanlagtFraDato,
                        status.PlanlagtTilDato, status.AvvikNr, status.AvvikFraDato, status.AvvikTilDato, status.Fornavn,
                        status.EtterNavn, status.TerminalAdresse, status.TerminalPlassering, status.AvdelingNr,
                        status.ExternalEmployeeId, status.Email);
                    returnValue.Add(cargo);
                }
            }
            catch (System.Exception e)
            {
                // Any failure inside the try, including in Read or the cargo constructor, is
                // wrapped with the user id, and no partial list is returned.
                throw new CouldNotFetchDataException("Hent ansattstatusliste feilet: brukerId=" + userId, e);
            }
            finally
            {
                // reader is still null if ExecuteReader threw, hence the null-conditional close.
                reader?.Close();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Method <c>ListAnsattStatus</c>
        /// Lists current status for all employees corresponding to the list of position Ids.
        /// </summary>
        /// <param name="positionIds">List of position Ids</param>
        /// <returns>List of ResepsjonStatusCargo</returns>
        public List<ResepsjonStatusCargo> ListAnsattStatus(List<long> positionIds, ITransactionHelper transaction)
        {
            // No user is involved here; the caller's id list alone decides which employees are
            // read.
            Log.TraceEntry(positionIds, transaction);
            var returnValue = new List<ResepsjonStatusCargo>();
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();
            // SQLHelper.ExpandInClause turns the template, the ids and the value 1000 into SQL
            // text that becomes the whole WHERE condition; the ids are not bound as parameters.
            var whereClause = SQLHelper.ExpandInClause("ansatt.ansatt_nr IN({0})", positionIds, 1000);
            // ansatt_status is left-joined only when its return date is after today or null, so an
            // employee whose return date is today or earlier, or who has no status row, still
            // appears with null status columns. Example: a return date of today at midnight fails
            // retur_dato > Today. For this reason ansatt_nr is taken from ansatt. The terminal
            // columns are NULL literals because stemplinger and terminal are not joined. There is
            // no DISTINCT and no ansatt_til_dato filter.
            var query =
                $@"
            SELECT ansatt.external_employee_id, ansatt.employee_id, ansatt.ansatt_nr, ansatt.description, status_stemp_type,
                    status_stemp_kode, status_stemp_retur_dato, status_stemp_datotid,fravaerskode_nr,
                    planlagt_fravaer_fra_dato, planlagt_fravaer_til_dato, avviks_nr, avvik_fradato,
                    avvik_tildato, ansatt_fornavn, ansatt_etternavn, NULL as terminal, NULL as terminal_plassering, ansatt.avdeling_nr, ansatt.epostadresse
            FROM ansatt
            LEFT OUTER JOIN ansatt_status
                ON ansatt.ansatt_nr = ansatt_status.ansatt_nr
                    AND (ansatt_status.status_stemp_retur_dato > {
                        DataHelper.GetParameterName("Today")
                    }
                        OR ansatt_status.status_stemp_retur_dato IS NULL)
            LEFT OUTER JOIN (
                SELECT * FROM planlagt_fravaer
                WHERE planlagt_fravaer_fra_dato <= {
                        DataHelper.GetParameterName("Today1")
                    }
                    AND (planlagt_fravaer_til_dato >= {
                        DataHelper.GetParameterName("Today2")
                    }
                        OR planlagt_fravaer_til_dato is null)
                    AND planlagt_frav_r_godkjent <> 2) planlagt_fravaer
            ON ansatt.ansatt_nr = planlagt_fravaer.ansatt_nr left
            OUTER JOIN ansatt_avvik ON ansatt.ansatt_nr = ansatt_avvik.ansatt_nr
            AND (avvik_fradato <= {
                        DataHelper.GetParameterName("Today3")
                    } AND (avvik_tildato >= {
                        DataHelper.GetParameterName("Today4")
                    } OR avvik_tildato IS NULL)) WHERE ({whereClause})";

            try
            {
                // Only the five date parameters are needed, all set to DateTime.Today.
                var pars = new IDataParameter[]
                {
                    DataHelper.GetParameter("Today", System.DateTime.Today),
                    DataHelper.GetParameter("Today1", System.DateTime.Today),
                    DataHelper.GetParameter("Today2", System.DateTime.Today),
                    DataHelper.GetParameter("Today3", System.DateTime.Today),
                    DataHelper.GetParameter("Today4", System.DateTime.Today)
                };

                reader = null == transaction ? helper.ExecuteReader(CommandType.Text, query, pars) : helper.ExecuteReader(transaction, CommandType.Text, query, pars);

                while (reader.Read())
                {
                    var status = new ResepsjonStatusReader(reader);
                    var cargo = new ResepsjonStatusCargo(status.EmployeeId, status.AnsattNr, status.Description, status.StempType,
                        status.StempKode, status.ReturDato, status.DatoTid, status.FravaerskodeID, status.PlanlagtFraDato,
                        status.PlanlagtTilDato, status.AvvikNr, status.AvvikFraDato, status.AvvikTilDato, status.Fornavn,
                        status.EtterNavn, status.TerminalAdresse, status.TerminalPlassering, status.AvdelingNr,
                        status.ExternalEmployeeId, status.Email);
                    returnValue.Add(cargo);
                }
            }
            catch (System.Exception e)
            {
                // The message names no ids; the cause is kept as the inner exception.
                throw new CouldNotFetchDataException("Hent ansattstatus feilet for ansatte", e);
            }
            finally
            {
                reader?.Close();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        ///     Lister statuser for alle ansatte i sin avdelingen.
        ///     Ser på stemplingstabellen, ansatt_avvik tabellen, planlagt_fravaer tabellen og ansatt_status tabellen
        ///     i kombinasjon.
        /// </summary>
public List<ResepsjonStatusCargo> ResepsjonStatusAvdeling(string userId, int avdelingNr, ITransactionHelper transaction)
{
    // This method always limits to positions from position_assignments_calc for userId and then to
    // one department. Its rows are those of the user-filtered ResepsjonStatusAlle query whose
    // ansatt.avdeling_nr equals avdelingNr.
    Log.TraceEntry(userId, avdelingNr, transaction);
            var returnValue = new List<ResepsjonStatusCargo>();
            IDataReader reader = null;
            IDataHelper helper = DataHelper.GetDataHelperObject();

            // Apart from the department condition and the position of the inner joins, this SQL
            // matches ResepsjonStatusAlle with the user join. That includes the DISTINCT, the
            // active-today absence and deviation filters, the stamp and terminal joins and the
            // ansatt_til_dato check.
            var query =
                $@"
        SELECT DISTINCT ansatt.external_employee_id, ansatt.employee_id, ansatt_status.ansatt_nr, ansatt.description, status_stemp_type,
            status_stemp_kode,status_stemp_retur_dato,status_stemp_datotid,fravaerskode_nr,planlagt_fravaer_fra_dato,planlagt_fravaer_til_dato,
            avviks_nr,avvik_fradato,avvik_tildato,ansatt_fornavn,ansatt_etternavn,stemplinger.terminal,terminal.terminal_plassering,
            avdeling_nr, ansatt.epostadresse
        FROM ansatt
        JOIN ansatt_status ON ansatt.ansatt_nr=ansatt_status.ansatt_nr
        INNER JOIN position_assignments_calc({
                        DataHelper.GetParameterName("userId0")
                    }) pac ON ansatt.ansatt_nr = pac.position_id
        LEFT OUTER JOIN(
            SELECT * FROM planlagt_fravaer
                WHERE planlagt_fravaer_fra_dato<={
                        DataHelper.GetParameterName("Today")
                    }
                    AND (planlagt_fravaer_til_dato>={
                        DataHelper.GetParameterName("Today1")
                    }
                        OR planlagt_fravaer_til_dato IS NULL)
                    AND planlagt_frav_r_godkjent <> 2
            ) planlagt_fravaer ON ansatt_status.ansatt_nr=planlagt_fravaer.ansatt_nr
        LEFT OUTER JOIN ansatt_avvik
            ON ansatt_status.ansatt_nr=ansatt_avvik.ansatt_nr
                AND (avvik_fradato<={
                        DataHelper.GetParameterName("Today2")
                    }
                    AND (avvik_tildato>={
                        DataHelper.GetParameterName("Today3")
                    } OR avvik_tildato IS NULL))
        LEFT OUTER JOIN stemplinger ON ansatt_status.status_stemp_type=stemplinger.stempling_type AND
            stemplinger.ansatt_nr=ansatt_status.ansatt_nr AND
                (stemplinger.dato=DATEADD(dd, 0, DATEDIFF(dd, 0, ansatt_status.status_stemp_datotid)))
            AND stemplinger.stemp_dato_tid = ansatt_status.status_stemp_datotid
        LEFT OUTER JOIN terminal ON stemplinger.terminal=terminal.terminal_adresse
        WHERE (ansatt_til_dato>={
                        DataHelper.GetParameterName("Today4")
                    } OR ansatt_til_dato IS NULL) AND ansatt.avdeling_nr={
                        DataHelper.GetParameterName("avdelingNr")
                    }";

            try
            {
                // Seven parameters: the user for the position join, five copies of today's date
                // for Today to Today4, and the department number.
                var pars = new List<IDataParameter> {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("Today", System.DateTime.Today),
                    DataHelper.GetParameter("Today1", System.DateTime.Today),
                    DataHelper.GetParameter("Today2", System.DateTime.Today),
                    DataHelper.GetParameter("Today3", System.DateTime.Today),
                    DataHelper.GetParameter("Today4", System.DateTime.Today),
                    DataHelper.GetParameter("avdelingNr", avdelingNr)
                };

                reader = null == transaction
                    ? helper.ExecuteReader(CommandType.Text, query, pars.ToArray())
                    : helper.ExecuteReader(transaction, CommandType.Text, query, pars.ToArray());
                while (reader.Read())
                {
                    var status = new ResepsjonStatusReader(reader);
                    var cargo = new ResepsjonStatusCargo(status.EmployeeId, status.AnsattNr, status.Description, status.StempType,
                        status.StempKode, status.ReturDato, status.DatoTid, status.FravaerskodeID, status.PlanlagtFraDato,
                        status.PlanlagtTilDato, status.AvvikNr, status.AvvikFraDato, status.AvvikTilDato, status.Fornavn,
                        status.EtterNavn, status.TerminalAdresse, status.TerminalPlassering, status.AvdelingNr,
                        status.ExternalEmployeeId, status.Email);
                    returnValue.Add(cargo);
                }
            }
            catch (System.Exception e)
            {
                // The wrapped failure carries an English message with the user id, while the other
                // two methods use Norwegian text.
                throw new CouldNotFetchDataException("Listing statuses failed for " + userId, e);
            }
            finally
            {
                reader?.Close();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }
    }
}
