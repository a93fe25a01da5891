/*
 * Runs the SQL behind sick leave handling: incident rows in Syketilfelle (employee, StartDato,
 * SluttDato, where a null SluttDato marks an open incident), deadline rows in SyketilfelleFrister
 * tied to checkpoint definitions in sykefravaer_sjekkpunkter, and a few statements on
 * ansattfravaersjekkpunkt and ansatt_avvik. Each method gets a fresh IDataHelper, builds its SQL
 * around DataHelper.GetParameterName placeholders, binds values through DataHelper.GetParameter,
 * and uses the helper's transaction overload when an ITransactionHelper is passed or the plain
 * overload when it is null. Calls share no state except the static trace logger, so several
 * statements are grouped only by passing the same transaction. Deadline deletions that find their
 * rows through the incident table must run before the matching incident deletion. Most methods
 * rethrow failures as CouldNotFetchDataException with the original exception as the inner one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Kalender;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using Calmeria.DataAccess.Fravaer;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;


namespace Calmeria.DataAccess
{
    /// <summary>
    /// Instances hold no fields of their own, so one instance can serve any number of calls; every
    /// method works only from its arguments and the database.
    /// </summary>
    public class SickLeaveSqlDB:AbstractDataAccess
    {
        /// <summary>
        /// Shared by all instances; methods bracket their work with TraceEntry and TraceExit,
        /// passing arguments and results as anonymous objects.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SickLeaveSqlDB));

        /// <summary>
        /// Does no setup beyond tracing; each method obtains its own data helper when it is called.
        /// </summary>
        public SickLeaveSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Loads every deadline of one incident together with its checkpoint definition in a single
        /// joined query, ordered by the checkpoint's antall_dager. Each row yields one
        /// SickLeaveCheckPointsCargo and one SyketilfelleFristCargo, added in step, so position i
        /// of SykefravaerSjekkpunkter describes the checkpoint of position i of
        /// SyketilfelleFrister. Because the join is inner, a deadline whose Sjekkpunktid has no
        /// checkpoint row is left out, and an incident with no deadlines gives a cargo with two
        /// empty lists.
        /// </summary>
        public SyketilfelleIncidentCargo HentSyketilfelleFrister(int syketilfelleId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new{syketilfelleId, transaction});

            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            SyketilfelleIncidentCargo cargoSyketilfelleIncident = new SyketilfelleIncidentCargo();
            List<SyketilfelleFristCargo> syketilfelleFristCargoList = new List<SyketilfelleFristCargo>();
            List<SickLeaveCheckPointsCargo> sickLeaveCheckPointsCargoList = new List<SickLeaveCheckPointsCargo>();
            string sql = @"
            SELECT SFF.Sjekkpunktid, antall_dager, sjekkpunkt_tekst, SS.Informasjonsside,
                   SS.alert_day_number, FristDato, HandtertAv, HandtertDato, SyketilfelleFristerId, SFF.SyketilfelleId, SS.notifications_enabled
            FROM   SyketilfelleFrister SFF
            INNER JOIN sykefravaer_sjekkpunkter SS ON SS.SjekkpunktId = SFF.Sjekkpunktid
            WHERE SFF.SyketilfelleId = " + DataHelper.GetParameterName("syketilfelleId") + @"
            ORDER BY antall_dager";
            try
            {
                IDataParameter[] parameters = {DataHelper.GetParameter("syketilfelleId", DataHelper.Null2IntMin(syketilfelleId)) };
                if (transaction == null)
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // Both wrappers sit on the same data reader and are created once; they are used on
                // every row after Read has advanced the reader.
                SickLeaveCheckPointsReader cp = new SickLeaveCheckPointsReader(dataReader);
                SyketilfelleFristerReader fristerReader = new SyketilfelleFristerReader(dataReader);
                while (dataReader.Read())
                {
                    // A checkpoint used by several deadline rows is added once per row, which
                    // keeps both lists the same length and aligned.
                    SickLeaveCheckPointsCargo cargo = new SickLeaveCheckPointsCargo(cp.CheckPointId, cp.Days, cp.Description, cp.Informasjonsside,cp.AlertDayNumber,cp.NotificationsEnabled);
                    SyketilfelleFristCargo syketilfelleFristCargo = new SyketilfelleFristCargo
                    {
                        SyketilfelleFristerId = fristerReader.SyketilfelleFristerId,
                        SyketilfelleId = fristerReader.SyketilfelleId,
                        Sjekkpunktid = fristerReader.Sjekkpunktid,
                        FristDato = fristerReader.FristDato,
                        HandtertDato = fristerReader.HandtertDato,
                        HandtertAv = fristerReader.HandtertAv
                    };
                    sickLeaveCheckPointsCargoList.Add(cargo);
                    syketilfelleFristCargoList.Add(syketilfelleFristCargo);
                }
                cargoSyketilfelleIncident.SykefravaerSjekkpunkter = sickLeaveCheckPointsCargoList;
                cargoSyketilfelleIncident.SyketilfelleFrister = syketilfelleFristCargoList;
            }

            catch(Exception e)
            {
                // The original exception travels as the inner exception, and the finally block
                // still closes the reader.
                throw new CouldNotFetchDataException("Error while inserting SickLeave Incident : " , e);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(cargoSyketilfelleIncident);
            return cargoSyketilfelleIncident;
        }

        /// <summary>
        /// Inserts one deadline row and returns its new SyketilfelleFristerId. The INSERT and the
        /// SELECT of SCOPE_IDENTITY() run as one batch, so the identity read back belongs to this
        /// insert and not to one made by another session or by a trigger; it comes out through the
        /// output parameter.
        /// </summary>
        public int NewSyketilfelleFrist(SyketilfelleFristCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new{cargo, transaction});

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int newId;
            string sql = "INSERT INTO SyketilfelleFrister (SyketilfelleId, Sjekkpunktid, FristDato, HandtertDato, HandtertAv) VALUES (" +
            DataHelper.GetParameterName("SyketilfelleId") + "," +
            DataHelper.GetParameterName("Sjekkpunktid") + "," +
            DataHelper.GetParameterName("FristDato") + "," +
            DataHelper.GetParameterName("HandtertDato") + "," +
            DataHelper.GetParameterName("HandtertAv") + ") SELECT " +
            DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";
            try
            {
                // The output parameter must stay last in this array, because the new id is read
                // from parameters[parameters.Length - 1] after execution.
                IDataParameter[] parameters = { DataHelper.GetParameter("SyketilfelleId", DataHelper.IntMin2inull(cargo.SyketilfelleId)),
                        DataHelper.GetParameter("Sjekkpunktid", DataHelper.IntMin2inull(cargo.Sjekkpunktid)),
            DataHelper.GetParameter("FristDato", DataHelper.EmptyDateTime2Null(cargo.FristDato)), 
            DataHelper.GetParameter("HandtertDato", DataHelper.EmptyDateTime2Null(cargo.HandtertDato)),
            DataHelper.GetParameter("HandtertAv", DataHelper.EmptyString2Null(cargo.HandtertAv)),
            DataHelper.GetParameter("output", GeneralDbType.Int, 6, ParameterDirection.Output)};

if(transaction == null)
    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
else
    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                // The cast unboxes the output value; any failure here, including a null value, is
                // wrapped by the catch below.
                newId = (int)parameters[parameters.Length - 1].Value;
            }

            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while inserting SickLeave Incident : " , e);
            }
            Log.TraceExit(newId);
            return newId;
        }

        /// <summary>
        /// Records the handling of one deadline: only HandtertDato and HandtertAv are written, so
        /// FristDato, Sjekkpunktid and SyketilfelleId stay as stored. The row is chosen by
        /// SyketilfelleFristerId alone, and the affected-row count is not checked.
        /// </summary>
        public void HandleSyketilfelleFrist(SyketilfelleFristCargo syketilfelleFristCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new{syketilfelleFristCargo, transaction});
                        
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            
            string cmdText = "UPDATE SyketilfelleFrister SET HandtertDato=" + DataHelper.GetParameterName("HandtertDato") 
                + ", HandtertAv=" + DataHelper.GetParameterName("HandtertAv") 
                + " WHERE SyketilfelleFristerId=" + DataHelper.GetParameterName("SyketilfelleFristerId");
            try
            {
                IDataParameter[] parameters = 
                { 
                    DataHelper.GetParameter("HandtertDato", DataHelper.EmptyDateTime2Null(syketilfelleFristCargo.HandtertDato)),
                    DataHelper.GetParameter("HandtertAv", DataHelper.EmptyString2Null(syketilfelleFristCargo.HandtertAv)),
                    DataHelper.GetParameter("SyketilfelleFristerId", DataHelper.IntMin2inull(syketilfelleFristCargo.SyketilfelleFristerId)) 
                };

                if(transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text,cmdText, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text,cmdText, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating SickLeave Incident : " , e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sets FristDato, HandtertDato and HandtertAv of the row with SyketilfelleFristerId from
        /// the cargo, so a cargo must carry current values for all three; HandleSyketilfelleFrist
        /// and UpdateSyketilfelleFristDato write narrower sets of columns.
        /// </summary>
        public void UpdateSyketilfelleFrist(SyketilfelleFristCargo syketilfelleFristCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new{syketilfelleFristCargo, transaction});
                        
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            
            string cmdText = "UPDATE SyketilfelleFrister SET FristDato=" + DataHelper.GetParameterName("FristDato") 
                + ", HandtertDato=" + DataHelper.GetParameterName("HandtertDato") 
                + ", HandtertAv=" + DataHelper.GetParameterName("HandtertAv") 
                + " WHERE SyketilfelleFristerId=" + DataHelper.GetParameterName("SyketilfelleFristerId");
            try
            {
                IDataParameter[] parameters = 
                { 
                    DataHelper.GetParameter("FristDato", DataHelper.EmptyDateTime2Null(syketilfelleFristCargo.FristDato)),
                    DataHelper.GetParameter("HandtertDato", DataHelper.EmptyDateTime2Null(syketilfelleFristCargo.HandtertDato)),
                    DataHelper.GetParameter("HandtertAv", DataHelper.EmptyString2Null(syketilfelleFristCargo.HandtertAv)),
                    DataHelper.GetParameter("SyketilfelleFristerId", DataHelper.IntMin2inull(syketilfelleFristCargo.SyketilfelleFristerId)) 
                };

                if(transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text,cmdText, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text,cmdText, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating SickLeave Incident : " , e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves a single deadline to a new date and leaves its handled fields alone; fristId is
        /// matched against SyketilfelleFristerId.
        /// </summary>
        public void UpdateSyketilfelleFristDato(DateTime dato, int fristId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new{dato, fristId, transaction});
                        
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            
            string cmdText = "UPDATE SyketilfelleFrister SET FristDato=" + DataHelper.GetParameterName("dato") 
                + " WHERE SyketilfelleFristerId=" + DataHelper.GetParameterName("fristId");
            try
            {
                IDataParameter[] parameters = 
                { 
                    DataHelper.GetParameter("dato", DataHelper.EmptyDateTime2Null(dato)),
                    DataHelper.GetParameter("fristId", DataHelper.IntMin2inull(fristId))
                };

                if(transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text,cmdText, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text,cmdText, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating SickLeave Incident : " , e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the deadlines of one incident dated strictly after fristDato; a deadline dated
        /// exactly on fristDato is kept. Example: with fristDato on day 10, deadlines on day 10 and
        /// day 11 lead to only the day 11 row being removed. There is no catch block, so database
        /// errors reach the caller unwrapped.
        /// </summary>
        public void DeleteDeadlinesAfterIncidentEnd(int syketilfelleId, DateTime fristDato,ITransactionHelper transaction)
        {
            Log.TraceEntry(new { syketilfelleId, fristDato, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                        
            IDataParameter[] parameters = {
                                              DataHelper.GetParameter("syketilfelleId", syketilfelleId),
                                              DataHelper.GetParameter("fristDato", DataHelper.Null2EmptyDateTime(fristDato))
                                          };

            string cmdText = @"DELETE FROM SyketilfelleFrister WHERE SyketilfelleId = " + DataHelper.GetParameterName("syketilfelleId") +
                             @" AND FristDato > " + DataHelper.GetParameterName("fristDato")+" ";

            if(transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, cmdText, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmdText, parameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Removes every deadline row of one incident and leaves the Syketilfelle row itself in
        /// place; SlettSyketilfelle deletes that row separately.
        /// </summary>
        public void DeleteAllSickIncidentDeadlines(int syketilfelleId,ITransactionHelper transaction)
        {
            Log.TraceEntry(new { syketilfelleId,transaction });

            string sql = "DELETE FROM SyketilfelleFrister WHERE SyketilfelleId ="+ DataHelper.GetParameterName("syketilfelleId");
            
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("syketilfelleId", DataHelper.Null2IntMin(syketilfelleId)) };
                
                if(transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text,sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text,sql, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave Incident : " , e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes all deadline rows for one checkpoint across every incident, open or closed. The
        /// DELETE runs through ExecuteReader, and the finally block closes the returned reader
        /// whenever one was obtained; errors are not wrapped.
        /// </summary>
        public void DeleteSyketilfelleFristerByCheckPointId(int sjekkpunktId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { sjekkpunktId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            string sql = @"DELETE FROM syketilfellefrister WHERE sjekkpunktid=" + DataHelper.GetParameterName("sjekkpunktId");
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("sjekkpunktId", sjekkpunktId) };
                if (transaction == null)
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Same pattern as DeleteSyketilfelleFristerByCheckPointId, applied to
        /// ansattfravaersjekkpunkt: every row that references the checkpoint is removed.
        /// </summary>
        public void DeleteAnsattFravaerSjekkpunktByCheckPointId(int sjekkpunktId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { sjekkpunktId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            string sql = @"DELETE FROM ansattfravaersjekkpunkt WHERE sjekkpunktid=" + DataHelper.GetParameterName("sjekkpunktId");
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("sjekkpunktId", sjekkpunktId) };
                if (transaction == null)
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Reports whether any ansattfravaersjekkpunkt row references the checkpoint. COUNT(*)
        /// always returns exactly one row, so the scalar is the row count, and any nonzero count
        /// gives true. Failures are not wrapped here.
        /// </summary>
        public bool CheckIfCheckPointExistsForEmployee(int checkpointId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { checkpointId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

               IDataParameter[] parameters = { DataHelper.GetParameter("checkpointId", checkpointId) };
               string sql = "SELECT Count(*) FROM ansattfravaersjekkpunkt WHERE sjekkpunktId=" + DataHelper.GetParameterName("checkpointId");

               if (transaction == null)
                   result = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
               else
                   result = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));

            bool exists = result != 0;
            
            Log.TraceExit(exists);
            return exists;
        }

        /// <summary>
        /// Same count test against syketilfellefrister: true when at least one deadline of any
        /// incident, open or closed, uses the checkpoint.
        /// </summary>
        public bool CheckIfSickLeaveDeadlineExists(int checkpointId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { checkpointId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            IDataParameter[] parameters = { DataHelper.GetParameter("checkpointId", checkpointId) };
            string sql = "SELECT Count(*) FROM syketilfellefrister WHERE sjekkpunktId=" + DataHelper.GetParameterName("checkpointId");

            if (transaction == null)
                result = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
            else
                result = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));

            bool exists = result != 0;

            Log.TraceExit(exists);
            return exists;
        }

        /// <summary>
        /// True when the given incident already has a deadline for the given checkpoint.
        /// NewSyketilfelleFrist inserts without any such check, so this is the test for an existing
        /// pair; any count above zero, including two duplicates, gives true.
        /// </summary>
        public bool CheckIfSickLeaveIncidentExists(int syketilfelleId, int sjekkpunktid, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { syketilfelleId, transaction });
            bool result;
                        
                    string sql = "SELECT COUNT(1) FROM SyketilfelleFrister WHERE SyketilfelleId = " +
                                    DataHelper.GetParameterName("syketilfelleId") + " AND Sjekkpunktid = " +
                                    DataHelper.GetParameterName("sjekkpunktid");
            try
            {

                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = {
                                                  DataHelper.GetParameter("syketilfelleId",
                                                                          DataHelper.Null2IntMin(syketilfelleId)),
                                                  DataHelper.GetParameter("sjekkpunktid",
                                                                          DataHelper.Null2IntMin(sjekkpunktid))
                                              };
               
                // The scalar from COUNT(1) goes through Convert.ToInt32 before the comparison,
                // whichever overload produced it.
                result = Convert.ToInt32(transaction == null
                               ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                               : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) > 0;
            }

            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave Incident : " , e);
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Finds the earliest unhandled deadline date over incidents with no end date, limited to
        /// employees whose ansatt_nr appears as a position_id returned by position_assignments_calc
        /// for the user, excluding the user's own bruker_ansatt_nr. When no deadline qualifies, MIN
        /// yields SQL NULL, and that value is passed through DataHelper.Null2EmptyDateTime rather
        /// than cast.
        /// </summary>
        public DateTime HentNesteFristDato(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { userId, transaction });
            DateTime strDate;
            // The user id occurs twice in the text, so it is bound under two names, userId0 and
            // userId1, with the same value. Coalesce turns a null bruker_ansatt_nr into 0, so a
            // user without a position of their own excludes only position_id 0.
            string sql = @"SELECT Min(fristdato) AS FristDato
            FROM syketilfelle st
            JOIN syketilfellefrister stf ON st.syketilfelleid=stf.syketilfelleid
            JOIN ansatt ON st.AnsattNr = ansatt.employee_id WHERE sluttdato IS NULL AND handtertdato IS NULL
            AND EXISTS
            (SELECT * FROM position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") where position_id = ansatt.ansatt_nr
            AND position_id <>(SELECT Coalesce(bruker_ansatt_nr,0) FROM bruker WHERE bruker_id=" +
                          DataHelper.GetParameterName("userId1") + "))";
            try
            {
                IDataParameter[] parameters = { DataHelper.GetUserIdParam("userId0", userId), DataHelper.GetUserIdParam("userId1", userId)};
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                strDate = transaction == null
                              ?DataHelper.Null2EmptyDateTime(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)) 
                              :DataHelper.Null2EmptyDateTime(dataHelper.ExecuteScalar(transaction,CommandType.Text, sql, parameters));
            }

            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving date for Active SickLeave incidents " , e);
            }

            Log.TraceExit(strDate);
            return strDate;
        }

        [Log]
        public List<SyketilfelleDetailsCargo> ListAllActiveSickLeaveIncidents(DateTime currentDate, ITransactionHelper transaction)
            {
            Log.TraceEntry(new { transaction });

              return DapperHelper.Query<SyketilfelleDetailsCargo>(
              
            @"SELECT DISTINCT S.SyketilfelleId,AnsattNr,e.external_employee_id,e.last_name+', '+e.first_name AS AnsattNavn,
            p.department_id AS AvdelingNr,StartDato,SluttDato,T.FristDato AS FristDato
            FROM Syketilfelle S
            INNER JOIN (SELECT SyketilfelleId, MIN(FristDato) AS FristDato
            FROM SyketilfelleFrister WHERE HandtertDato IS NULL GROUP BY SyketilfelleId) T ON S.SyketilfelleId=T.SyketilfelleId AND SluttDato IS NULL
            INNER JOIN employee e ON e.employee_id=S.AnsattNr
            INNER JOIN employee_position p on p.employee_id = S.AnsattNr WHERE p.deleted = 0
            AND p.position_start_date <= @currentDate AND (p.position_end_date >= @currentDate OR p.position_end_date IS NULL)
            ORDER BY T.FristDato", new { currentDate }, transaction).ToList();
        }

        /// <summary>
        /// Lists incidents of employees whose positions position_assignments_calc returns for the
        /// user, with each incident's earliest deadline date as FristDato. string.Format splices in
        /// two clauses: {0} filters the deadline subquery and {1} extends the join condition.
        /// Example: Active with allowUnhandled false gives WHERE HandtertDato IS NULL and
        /// S.sluttdato IS NULL, so only open incidents with an unhandled deadline are listed. Any
        /// other state with allowUnhandled true drops the filter, so handled deadlines count too,
        /// and keeps closed incidents whose earliest deadline falls on or before SluttDato.
        /// </summary>
        public List<SyketilfelleDetailsCargo> GetSickLeaveIncidentsForAssignedEmployees(string username, SickLeaveIncindentState state, ITransactionHelper transaction, bool allowUnhandled = false)
        {
            Log.TraceEntry(new { username, state, transaction, allowUnhandled });

            List<SyketilfelleDetailsCargo> list = new List<SyketilfelleDetailsCargo>();
            IDataReader reader = null;

            // Any state other than Active selects the closed-incident clause.
            string andClause = state == SickLeaveIncindentState.Active
                ? "S.sluttdato IS NULL "
                : "S.sluttdato IS NOT NULL AND T.FristDato <= S.SluttDato";

            string handledClause = allowUnhandled ? "" : "WHERE HandtertDato IS NULL";

            // This text is a format string, so any literal brace added to it must be doubled, or
            // string.Format throws FormatException. DISTINCT only merges identical rows, so an
            // incident reached through positions in different departments appears once per
            // AvdelingNr.
            string sql =
                @"
            SELECT DISTINCT S.SyketilfelleId,AnsattNr,e.external_employee_id,e.last_name+', '+e.first_name AS AnsattNavn,ep.department_id AS AvdelingNr,
            StartDato,SluttDato,T.FristDato AS FristDato
            FROM Syketilfelle S
            INNER JOIN(SELECT SyketilfelleId, MIN(FristDato) AS FristDato FROM SyketilfelleFrister {0} GROUP BY SyketilfelleId) T
            ON S.SyketilfelleId = T.SyketilfelleId AND {1}
            INNER JOIN employee e ON e.employee_id = S.AnsattNr
            JOIN employee_position ep on ep.employee_id = e.employee_id
            INNER JOIN position_assignments_calc(" +
                DataHelper.GetParameterName("userId0") + @") pac ON pac.position_id = ep.position_id
            ORDER BY FristDato";

            try
            {
               // handledClause fills {0} inside the subquery and andClause fills {1} in the ON
               // condition; swapping the arguments would put each clause in the wrong place.
               string cmdText = string.Format(sql, handledClause, andClause);
               List<IDataParameter> parameters = 
               new List<IDataParameter> { DataHelper.GetUserIdParam("userId0", username) };

                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                reader = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, cmdText,parameters.ToArray())
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, cmdText,parameters.ToArray());

                while (reader.Read())
                {
                    SyketilfelleDetailsReader edt = new SyketilfelleDetailsReader(reader);
                    list.Add(new SyketilfelleDetailsCargo
                                 {
                                     SyketilfelleId = edt.SyketilfelleId,
                                     AnsattNr = edt.AnsattNr,
                                     ExternalEmployeeId = edt.ExternalEmployeeId,
                                     AnsattNavn = edt.AnsattNavn,
                                     AvdelingNr = edt.AvdelingNr,
                                     SluttDato = edt.SluttDato,
                                     StartDato = edt.StartDato,
                                     FristDato = edt.FristDato
                                 });
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving Active SickLeave incidents list: ", e);
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Lists incidents for the positions position_assignments_calc returns for the user, with
        /// the earliest unhandled deadline as FristDato; an incident whose deadlines are all
        /// handled drops out through the inner join. Only one clause goes into {0}: Active keeps
        /// incidents with no SluttDato, and any other state keeps ended ones without comparing
        /// FristDato to SluttDato, unlike GetSickLeaveIncidentsForAssignedEmployees.
        /// </summary>
        public List<SyketilfelleDetailsCargo> GetEmployeesSickLeaveIncidentsForSuperUser(string username,
                                                                                         SickLeaveIncindentState state,
                                                                                         ITransactionHelper
                                                                                             transaction)
        {
            Log.TraceEntry(new { username, transaction });
            List<SyketilfelleDetailsCargo> list = new List<SyketilfelleDetailsCargo>();
            IDataReader reader = null;

            string andClause = state == SickLeaveIncindentState.Active
                ? "S.sluttdato IS NULL "
                : "S.sluttdato IS NOT NULL ";

            // This is a format string with the single placeholder {0}; literal braces would need
            // doubling.
            string sql = @"
            SELECT DISTINCT S.SyketilfelleId,AnsattNr,e.external_employee_id,e.last_name+', '+e.first_name AS AnsattNavn,
            ep.department_id AS AvdelingNr,StartDato,SluttDato,T.FristDato AS FristDato
            FROM Syketilfelle S
            INNER JOIN(SELECT SyketilfelleId, MIN(FristDato) AS FristDato FROM SyketilfelleFrister WHERE HandtertDato IS NULL
            GROUP BY SyketilfelleId) T ON S.SyketilfelleId = T.SyketilfelleId AND {0}
            INNER JOIN employee e ON e.employee_id=S.AnsattNr
            JOIN employee_position ep on ep.employee_id = e.employee_id
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + 
            @") pac ON pac.position_id = ep.position_id
            ORDER BY FristDato";
            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>{DataHelper.GetUserIdParam("userId0", username)};

                string cmdText = string.Format(sql, andClause);
                
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                reader = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, cmdText, parameters.ToArray())
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, cmdText, parameters.ToArray());

                while (reader.Read())
                {
                    var edt = new SyketilfelleDetailsReader(reader);
                    list.Add(new SyketilfelleDetailsCargo
                                 {
                                     SyketilfelleId = edt.SyketilfelleId,
                                     AnsattNr = edt.AnsattNr,
                                     ExternalEmployeeId = edt.ExternalEmployeeId,
                                     AnsattNavn = edt.AnsattNavn,
                                     AvdelingNr = edt.AvdelingNr,
                                     SluttDato = edt.SluttDato,
                                     StartDato = edt.StartDato,
                                     FristDato = edt.FristDato
                                 });
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving Active SickLeave incidents list: ", e);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(list);
            return list;
        }


        /// <summary>
        /// Lists ended incidents (SluttDato not null) for the given position ids, newest end first,
        /// where at least one deadline fell on or before the end date. FristDato is selected as
        /// NULL because no single deadline is picked. The position list goes into the SQL text
        /// through SQLHelper.ExpandInClause, so the command runs without bound parameters.
        /// </summary>
        public List<SyketilfelleDetailsCargo> HentHistoriskSyketilfelle(List<long> listAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { listAnsattNr, transaction });

            // The literal ends with an opening parenthesis and a closing one is appended after the
            // expanded clause, so whatever ExpandInClause returns stays one grouped condition
            // before the following AND.
            var stringBuilder = new StringBuilder(@"SELECT DISTINCT S.SyketilfelleId,AnsattNr,e.external_employee_id,e.last_name+', ' + e.first_name AS AnsattNavn,
            p.department_id AS AvdelingNr,StartDato,SluttDato,NULL AS FristDato FROM Syketilfelle S
            INNER JOIN employee e ON e.employee_id=S.AnsattNr
            INNER JOIN employee_position p on p.employee_id = S.AnsattNr
            WHERE p.deleted = 0 AND EXISTS (SELECT * FROM syketilfelleFrister F WHERE F.SyketilfelleId=S.SyketilfelleId AND F.FristDato <= S.SluttDato) AND (");
            string expandedInClause = SQLHelper.ExpandInClause("p.position_id IN({0})", listAnsattNr, 1000);
            stringBuilder.Append(expandedInClause);
            stringBuilder.Append(") AND SluttDato IS NOT NULL ORDER BY SluttDato DESC");
            IDataReader reader = null;
            List<SyketilfelleDetailsCargo> list = new List<SyketilfelleDetailsCargo>();
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                reader = transaction == null
                         ? dataHelper.ExecuteReader(CommandType.Text, stringBuilder.ToString())
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, stringBuilder.ToString());
                while (reader.Read())
                {
                    var edt = new SyketilfelleDetailsReader(reader);
                    list.Add(new SyketilfelleDetailsCargo
                                 {
                                     SyketilfelleId = edt.SyketilfelleId,
                                     AnsattNr = edt.AnsattNr,
                                     AnsattNavn = edt.AnsattNavn,
                                     ExternalEmployeeId = edt.ExternalEmployeeId,
                                     AvdelingNr = edt.AvdelingNr,
                                     SluttDato = edt.SluttDato,
                                     StartDato = edt.StartDato,
                                     FristDato = edt.FristDato
                                 });
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving Historic SickLeave incidents list: ", e);
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Returns, as an int and not a bool, the SyketilfelleId of an incident of the employee
        /// that ends on or after sluttDato. Open incidents never match, because comparing a null
        /// SluttDato yields no result. With no ORDER BY, several matches return whichever row the
        /// database yields first; Convert.ToInt32 gives 0 if the helper returns null.
        /// </summary>
        public int SjekkOmSyketilfelleIncidentEksisterer(long ansattNr, DateTime sluttDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { ansattNr, sluttDato, transaction });
            
            int result;
            string sql = "SELECT SyketilfelleId FROM Syketilfelle WHERE AnsattNr=" + DataHelper.GetParameterName("ansattNr") + 
                                " AND SluttDato >= " + DataHelper.GetParameterName("sluttDato");

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = {DataHelper.GetParameter("ansattNr", ansattNr),DataHelper.GetParameter("sluttDato", DataHelper.EmptyDateTime2Null(sluttDato))};
                result = Convert.ToInt32(transaction == null
                                             ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                                             : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retrieving SickLeave Incident ID : ", e);
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns the id of the employee's incident that has no SluttDato, or 0 when the helper
        /// returns null, because Convert.ToInt32 maps null to 0. If several open incidents exist,
        /// the row order decides which id comes back, since no order is imposed.
        /// </summary>
        public int CheckIfOngoingSickLeaveExists(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { ansattNr, transaction });

            int result;
            string sql = "SELECT SyketilfelleId FROM Syketilfelle WHERE AnsattNr=" + DataHelper.GetParameterName("ansattNr") + " AND SluttDato IS NULL";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("ansattNr", ansattNr) };
                result = Convert.ToInt32(transaction == null
                                             ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                                             : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retrieving SickLeave Incident ID : ", e);
            }
            
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Looks up an incident by employee and StartDato equality. NewSyketilfelle and
        /// FindSickleaveIncident work with .Date, while here startDato goes to EmptyDateTime2Null
        /// as given, so any time part takes part in the comparison.
        /// </summary>
        public int HentSyketilfelleId(long ansattNr, DateTime startDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { ansattNr, startDato, transaction });
            int result;
            string sql = "SELECT SyketilfelleId FROM Syketilfelle WHERE AnsattNr=" + DataHelper.GetParameterName("ansattNr") + " AND StartDato = " + DataHelper.GetParameterName("startDato");

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("ansattNr", ansattNr), DataHelper.GetParameter("startDato", DataHelper.EmptyDateTime2Null(startDato)) };
                result = Convert.ToInt32(transaction == null
                                             ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                                             : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retrieving SickLeave Incident ID: ", e);
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Overwrites both dates of one incident in one statement. Deadline rows are not adjusted;
        /// DeleteDeadlinesAfterIncidentEnd and the deadline update methods are separate calls.
        /// </summary>
        public void EndreSyketilfelleSetDates(DateTime startDato, DateTime sluttDato, int syketilfelleId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { startDato, sluttDato, syketilfelleId, transaction});
                        
            string sql = "UPDATE Syketilfelle SET StartDato=" + DataHelper.GetParameterName("startDato") + 
                                            ", SluttDato=" + DataHelper.GetParameterName("sluttDato") + 
                                            " WHERE SyketilfelleId=" + DataHelper.GetParameterName("syketilfelleId");
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = {DataHelper.GetParameter("startDato", DataHelper.EmptyDateTime2Null(startDato)),
                                               DataHelper.GetParameter("sluttDato", DataHelper.EmptyDateTime2Null(sluttDato)),
                                               DataHelper.GetParameter("syketilfelleId", DataHelper.LongMin2null(syketilfelleId))};

                if(transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text,sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text,sql, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating SickLeave Incident : " , e);
            }
            
            Log.TraceExit();
        }

        /// <summary>
        /// Reopens an incident by clearing SluttDato, so it counts as open for every query in this
        /// class that tests SluttDato IS NULL.
        /// </summary>
        public void EndreSyketilfelleRemoveEndDate(int syketilfelleId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { syketilfelleId,transaction });

            string sql = "UPDATE Syketilfelle SET SluttDato=NULL WHERE SyketilfelleId=" + DataHelper.GetParameterName("syketilfelleId");

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("syketilfelleId",DataHelper.LongMin2null(syketilfelleId)) };

                if(transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text,sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text,sql, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating SickLeave Incident : " , e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sets the same SluttDato on all listed incidents with one UPDATE.
        /// Hjelper.ReturnerListeSomCSV turns the id list into comma-separated text, which
        /// string.Format places in the IN list, while the end date is a bound parameter passed
        /// through DateTime2dbDateTimeFormat. The placeholder name is concatenated in before
        /// formatting, so it is part of the format string, and only {0} is replaced.
        /// </summary>
        public void AvsluttSyketilfeller(List<int> syketilfelleIdListe, DateTime sluttDato,ITransactionHelper transaction)
        {
            Log.TraceEntry(new { syketilfelleIdListe, sluttDato,transaction });
            string stringWithCommaIds = Hjelper.ReturnerListeSomCSV(syketilfelleIdListe);
            string sql = string.Format(@"UPDATE Syketilfelle SET SluttDato=" + DataHelper.GetParameterName("sluttDato") + 
                            @" WHERE SyketilfelleId IN ({0})",stringWithCommaIds);
            
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("sluttDato", DataHelper.DateTime2dbDateTimeFormat(sluttDato))};
                if(transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text,sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text,sql, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while ending SickLeave incidents: " , e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one incident and returns its identity from SCOPE_IDENTITY(), read back through
        /// the output parameter in the same batch. Only the date part of StartDato and SluttDato is
        /// stored, so any time of day on the cargo is dropped. The parameters EmployeeId, Date and
        /// Date1 do not share the column names; their position in VALUES maps them to AnsattNr,
        /// StartDato and SluttDato.
        /// </summary>
        public int NewSyketilfelle(SyketilfelleCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { cargo, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int newId;
                        
            string sql = "INSERT INTO Syketilfelle (AnsattNr, StartDato, SluttDato) VALUES (" +
                         DataHelper.GetParameterName("EmployeeId") + "," +
                         DataHelper.GetParameterName("Date") + "," +
                         DataHelper.GetParameterName("Date1") + ") SELECT " + 
            DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("EmployeeId", DataHelper.LongMin2null(cargo.EmployeeId)),
                                                DataHelper.GetParameter("Date", DataHelper.EmptyDateTime2Null(cargo.StartDato.Date)) ,
                                                DataHelper.GetParameter("Date1", DataHelper.EmptyDateTime2Null(cargo.SluttDato.Date)),
                                                DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)};

                if (transaction != null)
                     dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                else
                     dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                
                // Index 3 is the output parameter; adding or reordering entries in the array above
                // means this index has to change with them.
                newId = (int)parameters[3].Value;
            }

            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while inserting SickLeave Incident : " , e);
            }
            Log.TraceExit(newId);
            return newId;
        }

        /// <summary>
        /// Deletes one incident row by id; its deadline rows are not removed here, and
        /// DeleteAllSickIncidentDeadlines covers them.
        /// </summary>
        public void SlettSyketilfelle(int syketilfelleId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { syketilfelleId, transaction });

            string sql = "DELETE FROM Syketilfelle WHERE SyketilfelleId=" + DataHelper.GetParameterName("syketilfelleId");

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("syketilfelleId",DataHelper.IntMin2inull(syketilfelleId)) };
                if(transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text,sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text,sql, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave Incident : " , e);
            }

            Log.TraceExit();
        }
        
        /// <summary>
        /// Inserts a checkpoint definition and returns its new sjekkpunktid through
        /// SCOPE_IDENTITY() in the same batch. NotificationsEnabled is stored through
        /// DataHelper.Bool2Int. It is the only method here that traces a failure with TraceCatch
        /// before wrapping it.
        /// </summary>
        public int NewSickLeaveCheckPoint(SickLeaveCheckPointsCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int newId;
            string sql = @"INSERT INTO sykefravaer_sjekkpunkter (antall_dager,sjekkpunkt_tekst,Informasjonsside,alert_day_number, notifications_enabled) VALUES (" +
                         DataHelper.GetParameterName("Days") + "," +
                         DataHelper.GetParameterName("Description") + "," +
                         DataHelper.GetParameterName("Informasjonsside") + "," +
                         DataHelper.GetParameterName("AlertDayNumber") + "," +
                         DataHelper.GetParameterName("NotificationsEnabled") + ") SELECT " +
                         DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            try
            {
                // The output parameter is last, which the read of parameters[parameters.Length -
                // 1] below depends on.
                IDataParameter[] parameters = {
                        DataHelper.GetParameter("Days", DataHelper.IntMin2inull(cargo.Days)),
                        DataHelper.GetParameter("Description", DataHelper.EmptyString2Null(cargo.Description)),
                        DataHelper.GetParameter("Informasjonsside", DataHelper.EmptyString2Null(cargo.Informasjonsside)),
                        DataHelper.GetParameter("AlertDayNumber", DataHelper.IntMin2inull(cargo.AlertDayNumber)),
                        DataHelper.GetParameter("NotificationsEnabled", DataHelper.Bool2Int(cargo.NotificationsEnabled)),
                        DataHelper.GetParameter("output", GeneralDbType.Int, 6, ParameterDirection.Output)
                        };
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                newId = (int)parameters[parameters.Length - 1].Value;
            }
            catch (Exception e)
            {
                Log.TraceCatch(@"Failure while inserting sickleave checkpoints", e);
                throw new CouldNotFetchDataException("Error while inserting SickLeave CheckPoints: ", e);
            }
            Log.TraceExit(newId);
            return newId;
        }
    
        /// <summary>
        /// Rewrites every column of the checkpoint whose sjekkpunktid equals the cargo's
        /// CheckPointId. The affected-row count is traced and not returned. Deadlines already
        /// created keep their FristDato, because nothing here reapplies antall_dager to
        /// SyketilfelleFrister.
        /// </summary>
        public void UpdateSickLeaveCheckPoint(SickLeaveCheckPointsCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;
            string sql = "UPDATE sykefravaer_sjekkpunkter SET antall_dager=" +
                DataHelper.GetParameterName("Days") + ",sjekkpunkt_tekst=" +
                DataHelper.GetParameterName("Description") + ", Informasjonsside=" +
                DataHelper.GetParameterName("Informasjonsside") + ", alert_day_number=" +
                DataHelper.GetParameterName("AlertDayNumber") + " , notifications_enabled = " +
                DataHelper.GetParameterName("NotificationsEnabled") + " WHERE sjekkpunktid=" +
                DataHelper.GetParameterName("CheckPointId");
            try
            {
                IDataParameter[] parameters = {
                                                  DataHelper.GetParameter("Days",
                                                                          DataHelper.IntMin2inull(cargo.Days)),
                                                  DataHelper.GetParameter("Description",
                                                                          DataHelper.EmptyString2Null(
                                                                              cargo.Description)),
                                                  DataHelper.GetParameter("Informasjonsside",
                                                                          DataHelper.EmptyString2Null(
                                                                              cargo.Informasjonsside)),
                                                  DataHelper.GetParameter("AlertDayNumber",
                                                                          DataHelper.IntMin2inull(
                                                                              cargo.AlertDayNumber)),
                                                  DataHelper.GetParameter("NotificationsEnabled",
                                                                          DataHelper.Bool2Int(cargo.
                                                                                                  NotificationsEnabled)),
                                                  DataHelper.GetParameter("CheckPointId",
                                                                          DataHelper.IntMin2inull(cargo.CheckPointId))
                                              };
                result = transaction == null ? 
                                        dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                                        dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating SickLeave CheckPoints:" , e);
            }

            Log.TraceExit(result);
        }

        /// <summary>
        /// Deletes one checkpoint by its sjekkpunktid (the parameter is named sickLeaveId) and
        /// returns the affected-row count, which is 0 when no row had that id. Rows in
        /// syketilfellefrister and ansattfravaersjekkpunkt that refer to it are left to
        /// DeleteSyketilfelleFristerByCheckPointId and DeleteAnsattFravaerSjekkpunktByCheckPointId.
        /// </summary>
        public int DeleteSickLeaveCheckPoint(int sickLeaveId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { sickLeaveId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int rowsAffected;
            string sql = @"DELETE FROM sykefravaer_sjekkpunkter WHERE sjekkpunktid=" + DataHelper.GetParameterName("sickLeaveId");
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("sickLeaveId", DataHelper.IntMin2inull(sickLeaveId)) };
                rowsAffected = transaction == null ? 
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters) :
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while deleting SickLeave CheckPoints:" , e);
            }
            Log.TraceExit(rowsAffected);
            return rowsAffected;
        }

        /// <summary>
        /// Returns all checkpoint definitions ordered by antall_dager ascending, the same order
        /// HentSyketilfelleFrister uses; one reader wrapper is created and used for every row.
        /// </summary>
        public List<SickLeaveCheckPointsCargo> ListSickLeaveCheckPoints(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<SickLeaveCheckPointsCargo> list = new List<SickLeaveCheckPointsCargo>();
            string sql = @"SELECT * FROM sykefravaer_sjekkpunkter ORDER BY antall_dager ASC";

            try
            {
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                var edt = new SickLeaveCheckPointsReader(reader);
                while (reader.Read())
                {
                    var dto = new SickLeaveCheckPointsCargo(edt.CheckPointId,
                                                            edt.Days,
                                                            edt.Description,
                                                            edt.Informasjonsside,
                                                            edt.AlertDayNumber,
                                                            edt.NotificationsEnabled);
                    list.Add(dto);
                }
            }
            catch(Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving  SickLeaveCheckPoints list: ",e);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Moves one ansatt_avvik row to a new ansatt_nr and new from and to dates. The row is
        /// found by old ansatt_nr, avviks_nr and exact avvik_fradato, and its avvik_tildato must
        /// either be null or equal toDate, so an open-ended row matches whatever toDate is. The
        /// UPDATE runs through ExecuteReader with no catch, so errors reach the caller unwrapped.
        /// </summary>
        public void UpdatePositionIdAndDatesOnSickLeave(long newPositionId,long oldPositionId,long avviksNr, DateTime fromDate, DateTime toDate,
                                                     DateTime newFromDate, DateTime newToDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { newPositionId,oldPositionId, avviksNr, fromDate, toDate, newFromDate, newToDate, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            string sql = @"UPDATE ansatt_avvik SET ansatt_nr = " + DataHelper.GetParameterName("newPositionId") +
                         @", avvik_fradato = " + DataHelper.GetParameterName("newFromDate") +
                         @", avvik_tildato = " + DataHelper.GetParameterName("newToDate") +
                         @" WHERE ansatt_nr = " + DataHelper.GetParameterName("oldPositionId") +
                         @" AND avviks_nr = " + DataHelper.GetParameterName("avviksNr") +
                         @" AND avvik_fradato = " + DataHelper.GetParameterName("fromDate") +
                         @" AND (avvik_tildato IS NULL" +
                         @" OR avvik_tildato = " + DataHelper.GetParameterName("toDate") + ")";
            try
            {
                // newFromDate and fromDate are bound as given, while both to-dates pass through
                // EmptyDateTime2Null.
                IDataParameter[] parameters = {
                               DataHelper.GetParameter("newPositionId", newPositionId),
                                DataHelper.GetParameter("newFromDate", newFromDate),
                                DataHelper.GetParameter("newToDate", DataHelper.EmptyDateTime2Null(newToDate)),
                                DataHelper.GetParameter("oldPositionId", oldPositionId),
                                DataHelper.GetParameter("avviksNr", avviksNr),
                                DataHelper.GetParameter("fromDate", fromDate),
                                DataHelper.GetParameter("toDate", DataHelper.EmptyDateTime2Null(toDate))
                            };
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Lists every incident with no SluttDato, across all employees, and copies AnsattNr into
        /// EmployeeId.
        /// </summary>
        public List<SyketilfelleCargo> ListSykeTilfellerUtenSluttDato(ITransactionHelper transaction)
        {
            Log.TraceEntry( new { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<SyketilfelleCargo> list = new List<SyketilfelleCargo>();
            const string Sql = @"select SyketilfelleId,AnsattNr,StartDato,SluttDato from Syketilfelle where SluttDato is null";
            try
            {
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, Sql)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, Sql);
                var edt = new SyketilfelleReader(reader);
                while (reader.Read())
                {
                    list.Add(new SyketilfelleCargo
                                 {
                                     EmployeeId = edt.AnsattNr,
                                     SluttDato = edt.SluttDato,
                                     StartDato = edt.StartDato,
                                     SyketilfelleId = edt.SyketilfelleId
                                 });
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving unended sick leaves list: ", e);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Queries ansatt_avvik, not Syketilfelle, for a row of the employee that starts strictly
        /// before fromDate and ends exactly on toDate. The first ansatt_nr found is converted to
        /// long and compared with 0, so only a positive ansatt_nr gives true. A null scalar becomes
        /// 0 through Convert.ToInt64, which gives false. Example: a row from day 1 to day 9 matches
        /// fromDate day 2 with toDate day 9, but not fromDate day 1.
        /// </summary>
        public bool FinnesSykefravaerIPerioden(long ansattNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { ansattNr, fromDate, toDate, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            bool exists = false;
            IDataParameter[] parameters =
                                {
                                    DataHelper.GetParameter("ansattNr",  DataHelper.LongMin2null(ansattNr)),
                                    DataHelper.GetParameter("fromDate", DataHelper.EmptyDateTime2Null(fromDate)),
                                    DataHelper.GetParameter("toDate", DataHelper.EmptyDateTime2Null(toDate))
                                };
            string sql = @"Select ansatt_nr from ansatt_avvik  where ansatt_nr = " + DataHelper.GetParameterName("ansattNr") +
                         @" and  avvik_fradato < " + DataHelper.GetParameterName("fromDate") +
                         @" and avvik_tildato = " + DataHelper.GetParameterName("toDate") + @" ";
            try
            {
                exists =
                    Convert.ToInt64(transaction == null
                                        ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                                        : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) > 0;
            }
            finally
            {
                // TraceExit sits in finally, so it also runs when the query throws, logging the
                // initial false before the exception propagates.
                Log.TraceExit(exists);
            }
            return exists;
        }
        
        /// <summary>
        /// Loads one incident by id and throws DataNotFoundException when no row exists, whereas
        /// the Find methods return null. The cargo receives EmployeeId, StartDato and SluttDato;
        /// SyketilfelleId is not set from the row.
        /// </summary>
        public SyketilfelleCargo GetSickeaveIncident(int syketilfelleId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { syketilfelleId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            SyketilfelleCargo cargo;
            
            string sql = @"SELECT * FROM syketilfelle WHERE SyketilfelleId = " +
                         DataHelper.GetParameterName("syketilfelleId");
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("syketilfelleId", syketilfelleId) };
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                var edt = new SyketilfelleReader(reader);
                // Read is called once, so only the first row is used.
                if (reader.Read())
                {
                    cargo = new SyketilfelleCargo
                                 {
                                     EmployeeId = edt.AnsattNr,
                                     SluttDato = edt.SluttDato,
                                     StartDato = edt.StartDato
                                 };
                }
                else
                {
                    throw new DataNotFoundException("Syketilfelle med ID = " + syketilfelleId + " finnes ikke i databasen.");
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns the employee's incident with the latest StartDato strictly before
        /// startDate.Date, or null when there is none. Example: with incidents starting on day 3
        /// and day 8 and startDate on day 8, the day 3 incident is returned. If two rows share that
        /// StartDato, only the first one read is returned.
        /// </summary>
        public SyketilfelleCargo FindPreviousSyketilfelleByStartDate(int employeeId, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { employeeId, startDate, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            SyketilfelleCargo cargo = null;
            string sql = @"SELECT * FROM syketilfelle WHERE ansattNr = " +
            DataHelper.GetParameterName("ansattNr") + @" AND StartDato = (SELECT Max(StartDato) FROM syketilfelle WHERE ansattNr=" +
                         DataHelper.GetParameterName("ansattNr2") + @" AND StartDato<" +
                         DataHelper.GetParameterName("Date") + ")";
            try
            {
                // Both employee parameters are created with type BigInt and receive the int value
                // afterwards; the id is bound twice because the subquery needs its own
                // placeholder.
                IDataParameter[] parameters = {
                                                  DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                                                  DataHelper.GetParameter("ansattNr2", GeneralDbType.BigInt),
                                                  DataHelper.GetParameter("Date", startDate.Date)
                                              };
                parameters[0].Value = employeeId; 
                parameters[1].Value = employeeId; 
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                if (reader.Read())
                {
                    var edt = new SyketilfelleReader(reader);
                    cargo = new SyketilfelleCargo
                                {
                                    EmployeeId = edt.AnsattNr,
                                    SluttDato = edt.SluttDato,
                                    StartDato = edt.StartDato,
                                    SyketilfelleId = edt.SyketilfelleId
                                };
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Mirror of FindPreviousSyketilfelleByStartDate: returns the incident with the earliest
        /// StartDato strictly after startDate.Date, or null. The subquery is correlated on
        /// ansattnr, so one employee parameter is enough.
        /// </summary>
        public SyketilfelleCargo FindFutureSickleaveIncident(long employeeNo, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry( new {employeeNo, startDate, transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            SyketilfelleCargo cargo = null;
            string sql = @"SELECT syketilfelleid,ansattnr,startdato,sluttdato FROM syketilfelle WHERE ansattnr=" +
                         DataHelper.GetParameterName("ansattNr") + @" AND startdato=(SELECT Min(startdato) FROM syketilfelle SF WHERE SF.ansattnr=syketilfelle.ansattnr AND startdato>" +
                         DataHelper.GetParameterName("Date") + ")";
            try
            {
                IDataParameter[] parameters = {
                                                  DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                                                  DataHelper.GetParameter("Date", startDate.Date)
                                              };
                parameters[0].Value = employeeNo;
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                if (reader.Read())
                {
                    var edt = new SyketilfelleReader(reader);
                    cargo = new SyketilfelleCargo
                                {
                                    EmployeeId = edt.AnsattNr,
                                    SluttDato = edt.SluttDato,
                                    StartDato = edt.StartDato,
                                    SyketilfelleId = edt.SyketilfelleId
                                };
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns the employee's incident whose StartDato equals startDate.Date, or null; the
        /// first row is taken if several match.
        /// </summary>
        public SyketilfelleCargo FindSickleaveIncident(long ansattNr, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { ansattNr,startDate,transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            SyketilfelleCargo cargo = null;
            string sql = @"select * from syketilfelle where ansattNr = " + DataHelper.GetParameterName("ansattNr") +
                         @" and StartDato = " + DataHelper.GetParameterName("Date");
            try
            {
                IDataParameter[] parameters = {
                                                  DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                                                  DataHelper.GetParameter("Date", startDate.Date)
                                              };
                parameters[0].Value
                    = ansattNr;
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                if (reader.Read())
                {
                    var edt = new SyketilfelleReader(reader);
                    cargo = new SyketilfelleCargo
                                {
                                    EmployeeId = edt.AnsattNr,
                                    SluttDato = edt.SluttDato,
                                    StartDato = edt.StartDato,
                                    SyketilfelleId = edt.SyketilfelleId
                                };
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns an incident of the employee that started strictly before dato and ended on or
        /// after it, or null. Open incidents never match, because a null sluttdato fails the
        /// comparison. Example: for dato on day 5, an incident from day 1 to day 5 matches and one
        /// from day 5 to day 8 does not. dato keeps its time part and is bound twice, as dato and
        /// dato1.
        /// </summary>
        public SyketilfelleCargo FindClosedSyketilfelleThatStartsBeforeAndEndsOnOrAfterDate(int employeeId, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { employeeId,dato,transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            SyketilfelleCargo cargo = null;
            string sql = @"select * from syketilfelle where ansattnr = " + DataHelper.GetParameterName("ansattNr") +
                         @" and startdato < " +
            DataHelper.GetParameterName("dato") + @" and sluttdato >= " + DataHelper.GetParameterName("dato1");
            try
            {
                IDataParameter[] parameters = {
                                                  DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                                                  DataHelper.GetParameter("dato", dato),
                                                  DataHelper.GetParameter("dato1", dato)
                                              };
                parameters[0].Value = employeeId;
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                if (reader.Read())
                {
                    var edt = new SyketilfelleReader(reader);
                    cargo = new SyketilfelleCargo
                                {
                                    EmployeeId = edt.AnsattNr,
                                    SluttDato = edt.SluttDato,
                                    StartDato = edt.StartDato,
                                    SyketilfelleId = edt.SyketilfelleId
                                };
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns the first incident of the employee whose startdato lies in the inclusive range
        /// from startDate to endDate, or null. With no ORDER BY, the database decides which one is
        /// first when several start in the range. Both bounds are bound as given, with any time
        /// part.
        /// </summary>
        public SyketilfelleCargo FindSyketilfelleThatStartsBetweenDates(long ansattNr, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry( new {ansattNr,startDate,endDate,transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            SyketilfelleCargo cargo = null;
            string sql = @"SELECT syketilfelleid,ansattnr,startdato,sluttdato FROM syketilfelle WHERE ansattnr=" +
                         DataHelper.GetParameterName("ansattNr") + @" AND startdato BETWEEN " +
                         DataHelper.GetParameterName("startDate") + @" AND " + DataHelper.GetParameterName("endDate");
            try
            {
                IDataParameter[] parameters = {
                                                  DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                                                  DataHelper.GetParameter("startDate", startDate),
                                                  DataHelper.GetParameter("endDate", endDate)
                                              };
                parameters[0].Value = ansattNr;
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                if (reader.Read())
                {
                    var edt = new SyketilfelleReader(reader);
                    cargo = new SyketilfelleCargo
                                {
                                    EmployeeId = edt.AnsattNr,
                                    SluttDato = edt.SluttDato,
                                    StartDato = edt.StartDato,
                                    SyketilfelleId = edt.SyketilfelleId
                                };
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns an incident of the employee whose sluttdato equals dato exactly, time part
        /// included, or null; open incidents never match.
        /// </summary>
        public SyketilfelleCargo FindSykeTilfelleThatEndsOnDate(int employeeId, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry( new {employeeId,dato,transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            SyketilfelleCargo cargo = null;
            string sql = @"SELECT * FROM syketilfelle where ansattnr=" + DataHelper.GetParameterName("ansattNr") +
                         @" and sluttdato=" + DataHelper.GetParameterName("dato");
            try
            {
                IDataParameter[] parameters = {
                                                  DataHelper.GetParameter("ansattNr", GeneralDbType.BigInt),
                                                  DataHelper.GetParameter("dato", dato)
                                              };
                parameters[0].Value
                    = employeeId;
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                if (reader.Read())
                {
                    var edt = new SyketilfelleReader(reader);
                    cargo = new SyketilfelleCargo
                                {
                                    EmployeeId = edt.AnsattNr,
                                    SluttDato = edt.SluttDato,
                                    StartDato = edt.StartDato,
                                    SyketilfelleId = edt.SyketilfelleId
                                };
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Lists all deadlines of one incident ordered by FristDato ascending, handled ones
        /// included, without checkpoint data. An unknown id yields an empty list, and errors are
        /// not wrapped.
        /// </summary>
        public List<SyketilfelleFristCargo> ListFristerForSyketilfelle(int syketilfelleId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { syketilfelleId,transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<SyketilfelleFristCargo> list = new List<SyketilfelleFristCargo>();
            string sql = @"SELECT * FROM syketilfellefrister WHERE SyketilfelleId = " +
                         DataHelper.GetParameterName("syketilfelleId") + @" ORDER BY FristDato ASC";
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("syketilfelleId", syketilfelleId) };
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                var edt = new SyketilfelleFristerReader(reader);
                while (reader.Read())
                {
                    var cargo = new SyketilfelleFristCargo
                                    {
                                        FristDato = edt.FristDato,
                                        HandtertAv = edt.HandtertAv,
                                        HandtertDato = edt.HandtertDato,
                                        Sjekkpunktid = edt.Sjekkpunktid,
                                        SyketilfelleId = edt.SyketilfelleId,
                                        SyketilfelleFristerId = edt.SyketilfelleFristerId
                                    };
                    list.Add(cargo);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Finds open incidents that lack a deadline for one checkpoint. The inner query pairs
        /// every incident with no sluttdato with the single checkpoint row, the LEFT JOIN looks for
        /// a deadline with both ids, and WHERE syketilfellefristerid IS NULL keeps the pairs where
        /// none was found. If the checkpoint id does not exist, the inner query is empty and so is
        /// the list.
        /// </summary>
        public IEnumerable<SyketilfelleCargo> ListOpenSykeTilfellerMissingFrist(int sjekkpunktId,ITransactionHelper transaction)
        {
            Log.TraceEntry(new { sjekkpunktId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<SyketilfelleCargo> list = new List<SyketilfelleCargo>();
            string sql = @"SELECT * FROM (SELECT s.*, p.sjekkpunktid FROM syketilfelle s, sykefravaer_sjekkpunkter p WHERE s.sluttdato IS NULL AND p.sjekkpunktid = " + DataHelper.GetParameterName("sjekkpunktId") + @") a LEFT JOIN syketilfellefrister f ON a.sjekkpunktid = f.sjekkpunktid and a.syketilfelleid = f.syketilfelleid WHERE syketilfellefristerid IS NULL";
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("sjekkpunktId", sjekkpunktId) };
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // SELECT * returns incident, checkpoint and deadline columns together; only the
                // incident fields are copied into each cargo.
                var edt = new SyketilfelleReader(reader);
                while (reader.Read())
                {
                    var cargo = new SyketilfelleCargo
                                    {
                                        EmployeeId = edt.AnsattNr,
                                        SluttDato = edt.SluttDato,
                                        StartDato = edt.StartDato,
                                        SyketilfelleId = edt.SyketilfelleId
                                    };
                    list.Add(cargo);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Lists the deadlines for one checkpoint that belong to incidents with no Sluttdato;
        /// deadlines of closed incidents are excluded by the join with syketilfelle.
        /// </summary>
        public IEnumerable<SyketilfelleFristCargo> ListSykeTilfelleFristerOnOpenSyketilfelleBySjekkpunktId(int sjekkpunktId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { sjekkpunktId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<SyketilfelleFristCargo> list = new List<SyketilfelleFristCargo>();
            string sql = @"SELECT syketilfellefrister.* FROM syketilfelle JOIN syketilfellefrister ON syketilfelle.syketilfelleid = syketilfellefrister.syketilfelleid WHERE syketilfelle.Sluttdato IS NULL AND syketilfellefrister.sjekkpunktid = " +
            DataHelper.GetParameterName("sjekkpunktId");
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("sjekkpunktId", sjekkpunktId) };
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                var edt = new SyketilfelleFristerReader(reader);
                while (reader.Read())
                {
                    var cargo = new SyketilfelleFristCargo
                                    {
                                        FristDato = edt.FristDato,
                                        HandtertDato = edt.HandtertDato,
                                        HandtertAv = edt.HandtertAv,
                                        Sjekkpunktid = edt.Sjekkpunktid,
                                        SyketilfelleFristerId = edt.SyketilfelleFristerId,
                                        SyketilfelleId = edt.SyketilfelleId
                                    };
                    list.Add(cargo);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Deletes the employee's incidents with exactly this startdato.
        /// DeleteSyketilfelleFristerByEmployeeAndDate has to run first, because it locates
        /// deadlines through these incident rows and finds nothing once they are gone.
        /// </summary>
        public void DeleteSyketilfelleByEmployeeAndDate(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { employeeId, date,transaction });

            string sql = "DELETE FROM Syketilfelle WHERE ansattnr=" + DataHelper.GetParameterName("employeeId") + " and startdato=" + DataHelper.GetParameterName("date");

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("employeeId", DataHelper.IntMin2inull(employeeId)), DataHelper.GetParameter("date", DataHelper.EmptyDateTime2Null(date)) };
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave Incident : ", e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the deadlines whose incident belongs to the employee and starts on date, found
        /// through a correlated EXISTS on syketilfelle; it must run while those incident rows still
        /// exist.
        /// </summary>
        public void DeleteSyketilfelleFristerByEmployeeAndDate(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { employeeId, date, transaction });

            string sql = @"DELETE FROM syketilfellefrister WHERE EXISTS (SELECT * FROM syketilfelle WHERE ansattnr=" +
                DataHelper.GetParameterName("employeeId") + @" AND startdato=" +
                DataHelper.GetParameterName("date") +
                @" AND syketilfelleid=syketilfellefrister.syketilfelleid)";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("employeeId", DataHelper.IntMin2inull(employeeId)), DataHelper.GetParameter("date", DataHelper.EmptyDateTime2Null(date)) };
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave Incident : ", e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes every incident of the employee, open or closed.
        /// DeleteSyketilfelleFristerByEmployee finds its deadlines through these rows, so it goes
        /// before this call.
        /// </summary>
        public void DeleteSyketilfelleByEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new {employeeId, transaction});

            string sql = @"DELETE FROM Syketilfelle WHERE ansattnr=" +
                DataHelper.GetParameterName("employeeId");

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("employeeId", DataHelper.IntMin2inull(employeeId)) };
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave Incident for employee " + employeeId, e);
            }
            
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes every deadline of every incident of the employee through a correlated EXISTS. It
        /// needs the incident rows to be present, so it precedes DeleteSyketilfelleByEmployee.
        /// </summary>
        public void DeleteSyketilfelleFristerByEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { employeeId, transaction });

            string sql = @"DELETE FROM syketilfellefrister WHERE EXISTS (SELECT * FROM syketilfelle WHERE ansattnr=" + 
                DataHelper.GetParameterName("employeeId") + @" AND syketilfelleid=syketilfellefrister.syketilfelleid)";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = { DataHelper.GetParameter("employeeId", DataHelper.IntMin2inull(employeeId)) };
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave Incident : ", e);
            }
            
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes closed incidents lying wholly within the range: startdato on or after startDate
        /// and sluttdato on or before endDate; open incidents are never deleted. A null employeeId
        /// applies the deletion to all employees. Example: a range from day 1 to day 31 removes an
        /// incident from day 2 to day 10 but keeps one from day 25 to day 35.
        /// </summary>
        public void DeleteAllSickLeaveIncidentsBetweenDates(int? employeeId, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { employeeId, startDate, transaction});

            // The text ends with a space so the optional AND ansattnr clause can be appended
            // directly.
            string sql = @"DELETE FROM syketilfelle WHERE startdato>=" + DataHelper.GetParameterName("startDate") +
                         @" AND sluttdato<=" + DataHelper.GetParameterName("endDate") + " AND sluttdato IS NOT NULL ";

            try
            {
                var cmdText = new StringBuilder(sql);
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                List<IDataParameter> parameters = new List<IDataParameter>
                                                      {
                                                          DataHelper.GetParameter("startDate", startDate),
                                                          DataHelper.GetParameter("endDate", endDate)
                                                      };
                if (employeeId.HasValue)
                {
                    cmdText.Append(@"AND ansattnr=" + DataHelper.GetParameterName("employeeId"));
                    parameters.Add(DataHelper.GetParameter("employeeId", DataHelper.IntMin2inull(employeeId.Value)));
                }
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, cmdText.ToString(), parameters.ToArray());
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmdText.ToString(), parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave incident: ", e);
            }
           
            Log.TraceExit();
        }

        /// <summary>
        /// Deadline counterpart of DeleteAllSickLeaveIncidentsBetweenDates, with the same range and
        /// optional employee rules, selecting deadlines through a correlated EXISTS on
        /// syketilfelle. It has to run before that method, while the incidents still exist.
        /// </summary>
        public void DeleteSickLeaveDeadlinesFromIncidentsBetweenDates(int? employeeId, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { employeeId, startDate, endDate, transaction });

            // The EXISTS parenthesis is left open here; both branches below append the closing
            // parenthesis, after the employee filter when there is one.
            string sql =
                @"DELETE FROM syketilfellefrister WHERE EXISTS (SELECT * from syketilfelle WHERE syketilfelleid=syketilfellefrister.SyketilfelleId AND startdato>=" +
                DataHelper.GetParameterName("startDate") + @" AND  sluttdato<=" +
                DataHelper.GetParameterName("endDate") + " AND sluttdato IS NOT NULL ";

            try
            {
                var cmdText = new StringBuilder(sql);
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                List<IDataParameter> parameters = new List<IDataParameter>
                                                      {
                                                          DataHelper.GetParameter("startDate", startDate),
                                                          DataHelper.GetParameter("endDate", endDate)
                                                      };
                if (employeeId.HasValue)
                {
                    cmdText.Append(@"AND ansattnr=" + DataHelper.GetParameterName("employeeId") + @")");
                    parameters.Add(DataHelper.GetParameter("employeeId", DataHelper.IntMin2inull(employeeId.Value)));
                }
                else
                    cmdText.Append(")");
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, cmdText.ToString(), parameters.ToArray());
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, cmdText.ToString(), parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while Deleting SickLeave Deadline: ", e);
            }
            
            Log.TraceExit();
        }
    }
}
