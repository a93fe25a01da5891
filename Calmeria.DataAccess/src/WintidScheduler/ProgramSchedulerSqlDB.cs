/*
 * Reads and writes the scheduler's data in three tables: scheduled program rows in wt_prog, one
 * status row per server in WintidSchedulerStatus, and a per-server action log in
 * WintidSchedulerLog. It also prunes the logg table by date. Methods build SQL text, with
 * placeholders from DataHelper.GetParameterName where values are needed, bind values under the
 * same names with DataHelper.GetParameter, and run the text through a helper object from
 * DataHelper.GetDataHelperObject. A non-null ITransactionHelper sends the call into that
 * transaction, and null runs it on its own. Row readers are wrapped in ProgramSchedulerReader,
 * WintidSchedulerStatusReader or WintidSchedulerLogReader to build cargo objects, and are closed
 * in finally blocks. Most methods turn a DbException into CouldNotSaveDataException or
 * CouldNotFetchDataException, while the rest let database errors pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.WintidScheduler;

namespace Calmeria.DataAccess.WintidScheduler
{
    [Log]
    public class ProgramSchedulerSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// The constructor sets nothing, so instances hold no state of their own. Every method
        /// fetches a fresh helper object from DataHelper each time it is called.
        /// </summary>
        public ProgramSchedulerSqlDB()
        {
        }

        /// <summary>
        /// Static trace logger shared by all instances. In this class it is written to only when
        /// UpdateLastActionOnService has to shorten a LastAction text.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ProgramSchedulerSqlDB));

        #region Program cargo

        /// <summary>
        /// Inserts one wt_prog row built from the cargo. prog_nr is written from
        /// programCargo.ProgramNumber rather than generated by the database, so the caller must
        /// supply a number that is not yet in use.
        /// </summary>
        public void SaveNewProgramCargo(ProgramCargo programCargo, ITransactionHelper transaction)
        {
            // The 27 columns and the 27 placeholders are paired by position, so a column added
            // here needs its placeholder in the same slot. It also needs a GetParameter entry with
            // the same name in the array below, and a matching value in UpdateProgamCargo.
            var queryString = "insert into wt_prog (prog_nr,pc_navn,kjor_en_gang,kjor_dato, kjor_tid,kjor_dag,kjor_mandag, kjor_tirsdag, kjor_onsdag, kjor_torsdag, kjor_fredag, kjor_lordag, " +
                              "kjor_sondag, prog_navn, prog_type, prog_param_1, prog_param_2, prog_param_3, prog_param_4, prog_param_5, prog_param_6,prog_param_7, prog_param_8, prog_param_9, " +
                              "prog_sist_kjort,disabled, interval_minutes) " +
                              "values (" + DataHelper.GetParameterName("ProgramNumber") + "," + DataHelper.GetParameterName("PcName") + "," + DataHelper.GetParameterName("GetHashCode") + "," +
                              DataHelper.GetParameterName("RunDate") + "," + DataHelper.GetParameterName("RunTime") + "," + DataHelper.GetParameterName("RunDay") + "," +
                              DataHelper.GetParameterName("RunMonday") + "," + DataHelper.GetParameterName("RunTuesday") + "," + DataHelper.GetParameterName("RunWednesday") + "," +
                              DataHelper.GetParameterName("RunThursday") + "," + DataHelper.GetParameterName("RunFriday") + "," + DataHelper.GetParameterName("RunSaturday") + "," +
                              DataHelper.GetParameterName("RunSunday") + "," + DataHelper.GetParameterName("ProgramName") + "," + DataHelper.GetParameterName("ProgramType") + "," +
                              DataHelper.GetParameterName("ProgramParameter1") + "," + DataHelper.GetParameterName("ProgramParameter2") + "," + DataHelper.GetParameterName("ProgramParameter3") + "," +
                              DataHelper.GetParameterName("ProgramParameter4") + "," + DataHelper.GetParameterName("ProgramParameter5") + "," + DataHelper.GetParameterName("ProgramParameter6") + "," +
                              DataHelper.GetParameterName("ProgramParameter7") + "," + DataHelper.GetParameterName("ProgramParameter8") + "," + DataHelper.GetParameterName("ProgramParameter9") + "," +
                              DataHelper.GetParameterName("LastRun") + "," + DataHelper.GetParameterName("IsDisabled") + "," + DataHelper.GetParameterName("IntervalMinutes") + ")"
                              ;

            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();
                // The RunOnce bool is stored through Boolean.GetHashCode, which gives 1 for true
                // and 0 for false, so kjor_en_gang receives 1 or 0. The other values pass through
                // DataHelper conversions chosen per type: dates, ints, longs, bools and
                // ProgramType each have their own. Parameters 7 to 9 are bound unconverted.
                var param = new IDataParameter[]
                {
                    DataHelper.GetParameter("ProgramNumber", programCargo.ProgramNumber),
                    DataHelper.GetParameter("PcName", programCargo.PcName),
                    DataHelper.GetParameter("GetHashCode", programCargo.RunOnce.GetHashCode()),
                    DataHelper.GetParameter("RunDate", DataHelper.EmptyDateTime2Null1900(programCargo.RunDate)),
                    DataHelper.GetParameter("RunTime", DataHelper.EmptyDateTime2Null1900(programCargo.RunTime)),
                    DataHelper.GetParameter("RunDay", DataHelper.IntMin2inull(programCargo.RunDay)),
                    DataHelper.GetParameter("RunMonday", DataHelper.Bool2Int(programCargo.RunMonday)),
                    DataHelper.GetParameter("RunTuesday", DataHelper.Bool2Int(programCargo.RunTuesday)),
                    DataHelper.GetParameter("RunWednesday", DataHelper.Bool2Int(programCargo.RunWednesday)),
                    DataHelper.GetParameter("RunThursday", DataHelper.Bool2Int(programCargo.RunThursday)),
                    DataHelper.GetParameter("RunFriday", DataHelper.Bool2Int(programCargo.RunFriday)),
                    DataHelper.GetParameter("RunSaturday", DataHelper.Bool2Int(programCargo.RunSaturday)),
                    DataHelper.GetParameter("RunSunday", DataHelper.Bool2Int(programCargo.RunSunday)),
                    DataHelper.GetParameter("ProgramName", programCargo.ProgramName),
                    DataHelper.GetParameter("ProgramType", DataHelper.EmptyString2Null(programCargo.ProgramType)),
                    DataHelper.GetParameter("ProgramParameter1", DataHelper.IntMin2inull(programCargo.ProgramParameter1)),
                    DataHelper.GetParameter("ProgramParameter2", DataHelper.EmptyDateTime2Null1900(programCargo.ProgramParameter2)),
                    DataHelper.GetParameter("ProgramParameter3",DataHelper.EmptyDateTime2Null1900(programCargo.ProgramParameter3)),
                    DataHelper.GetParameter("ProgramParameter4", DataHelper.LongMin2null(programCargo.ProgramParameter4)),
                    DataHelper.GetParameter("ProgramParameter5", DataHelper.LongMin2null(programCargo.ProgramParameter5)),
                    DataHelper.GetParameter("ProgramParameter6", DataHelper.IntMin2inull(programCargo.ProgramParameter6)),
                    DataHelper.GetParameter("ProgramParameter7", programCargo.ProgramParameter7),
                    DataHelper.GetParameter("ProgramParameter8", programCargo.ProgramParameter8),
                    DataHelper.GetParameter("ProgramParameter9", programCargo.ProgramParameter9),
                    DataHelper.GetParameter("LastRun", DataHelper.EmptyDateTime2Null1900(programCargo.LastRun)),
                    DataHelper.GetParameter("IsDisabled", DataHelper.Bool2Int(programCargo.IsDisabled)),
                    DataHelper.GetParameter("IntervalMinutes", DataHelper.NullableInt2Null(programCargo.IntervalMinutes))
                };
                // Null means the statement runs outside any caller transaction. A non-null helper
                // makes the insert commit or roll back together with the caller's other work.
                if (transaction == null)
                    dbHelper.ExecuteNonQuery(CommandType.Text, queryString, param);
                else
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, param);
            }
            catch (DbException e)
            {
                // Only DbException is wrapped here. Errors raised while building the parameters,
                // such as a null programCargo, escape unwrapped.
                throw new CouldNotSaveDataException("Could not save new programCargo.", e);
            }
        }

        /// <summary>
        /// Removes the wt_prog row whose prog_nr equals programNumber. When no row matches, nothing
        /// is deleted and no exception is raised, because the affected-row count is not checked.
        /// </summary>
        public void DeleteProgramCargo(int programNumber, ITransactionHelper transaction)
        {
            var queryString = "Delete from wt_prog where prog_nr = " + DataHelper.GetParameterName("programNumber");
            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();
                var param = new IDataParameter[] { DataHelper.GetParameter("programNumber", programNumber) };
                if (transaction == null)
                    dbHelper.ExecuteNonQuery(CommandType.Text, queryString, param);
                else
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, param);
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not delete programCargo.", e);
            }
        }

        /// <summary>
        /// Fetches one wt_prog row by prog_nr and maps it into a ProgramCargo. It returns null when
        /// no row has that number.
        /// </summary>
        public ProgramCargo GetProgramCargo(int programNumber, ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();

            // Declared outside the try so the finally block can close it. It stays null if
            // ExecuteReader throws.
            IDataReader reader = null;
            ProgramCargo programCargo;
            var queryString = "select * from wt_prog where prog_nr = " + DataHelper.GetParameterName("programNumber");
            try
            {
                try
                {
                    var param = new IDataParameter[] { DataHelper.GetParameter("programNumber", programNumber) };
                    if (transaction == null)
                        reader = dbHelper.ExecuteReader(CommandType.Text, queryString, param);
                    else
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString, param);
                }
                catch (DbException e)
                {
                    // The wrapped exception's message carries the requested program number. Only
                    // failures while executing the query land here, not failures while mapping the
                    // row.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av program med ID=" + programNumber, e);
                }

                // An empty result returns null straight away. The finally block still runs, so the
                // reader is closed on this path too.
                if (!reader.Read())
                    return null;

                // The wrapper reads columns from the row the reader currently sits on. It is
                // therefore built only after Read has confirmed that a row exists.
                var programSchedulerReader = new ProgramSchedulerReader(reader);
                // The 27 arguments follow the order of the ProgramCargo constructor, with
                // RunThuesday filling the Tuesday slot. The same argument list is repeated in
                // ListAllProgramCargoes, ListAllProgramCargoesByServer and GetProgramCargoByType,
                // so a new column has to be threaded through all four.
                programCargo = new ProgramCargo(programSchedulerReader.ProgramNumber, programSchedulerReader.PcName, programSchedulerReader.RunOnce, programSchedulerReader.RunDate, programSchedulerReader.RunTime, programSchedulerReader.RunDay, programSchedulerReader.RunMonday, programSchedulerReader.RunThuesday, programSchedulerReader.RunWednesday, programSchedulerReader.RunThursday, programSchedulerReader.RunFriday, programSchedulerReader.RunSaturday, programSchedulerReader.RunSunday, programSchedulerReader.ProgramName, programSchedulerReader.ProgramType, programSchedulerReader.ProgramParameter1, programSchedulerReader.ProgramParameter2, programSchedulerReader.ProgramParameter3, programSchedulerReader.ProgramParameter4, programSchedulerReader.ProgramParameter5, programSchedulerReader.ProgramParameter6, programSchedulerReader.ProgramParameter7, programSchedulerReader.ProgramParameter8, programSchedulerReader.ProgramParameter9, programSchedulerReader.LastRun, programSchedulerReader.Disabled, programSchedulerReader.IntervalMinutes);
            }
            finally
            {
                // The reader is null when ExecuteReader threw, and closing is skipped in that
                // case.
                if (reader != null)
                    reader.Close();
            }
            return programCargo;
        }

        /// <summary>
        /// Overwrites every stored column of the row whose prog_nr equals
        /// programCargo.ProgramNumber. It uses the same value conversions as SaveNewProgramCargo,
        /// so the two must be kept in step. When no row has that number, the update changes nothing
        /// and raises no error.
        /// </summary>
        public void UpdateProgamCargo(ProgramCargo programCargo, ITransactionHelper transaction)
        {
            // Sets 26 columns. prog_nr appears only in the WHERE clause, so this method cannot
            // renumber a program.
            var queryString = "Update wt_prog set pc_navn =" + "" + DataHelper.GetParameterName("PcName") + ",kjor_en_gang = " + DataHelper.GetParameterName("GetHashCode") + ",kjor_dato = " +
                              "" + DataHelper.GetParameterName("RunDate") + ", kjor_tid = " + DataHelper.GetParameterName("RunTime") + ",kjor_dag = " + DataHelper.GetParameterName("RunDay") +
                              ",kjor_mandag = " + DataHelper.GetParameterName("RunMonday") + ", kjor_tirsdag = " + DataHelper.GetParameterName("RunTuesday") + ", kjor_onsdag = " +
                              "" + DataHelper.GetParameterName("RunWednesday") + ", kjor_torsdag = " + DataHelper.GetParameterName("RunThursday") + ", kjor_fredag =" + DataHelper.GetParameterName("RunFriday") +
                              ", kjor_lordag =" + DataHelper.GetParameterName("RunSaturday") + ", kjor_sondag =" + DataHelper.GetParameterName("RunSunday") + ", prog_navn = " + DataHelper.GetParameterName("ProgramName")
                              + ", prog_type = " + DataHelper.GetParameterName("ProgramType") + ", prog_param_1 = " + DataHelper.GetParameterName("ProgramParameter1") + ", " +
                              "prog_param_2 = " + DataHelper.GetParameterName("ProgramParameter2") + ", prog_param_3 = "+DataHelper.GetParameterName("ProgramParameter3") +", " +
                              "prog_param_4 =" + DataHelper.GetParameterName("ProgramParameter4") + ", prog_param_5 =" + DataHelper.GetParameterName("ProgramParameter5") + ", prog_param_6 = " + DataHelper.GetParameterName("ProgramParameter6") + ",prog_param_7 =" + DataHelper.GetParameterName("ProgramParameter7") +", prog_param_8 =" + DataHelper.GetParameterName("ProgramParameter8") + ", prog_param_9 =" + DataHelper.GetParameterName("ProgramParameter9") + ", prog_sist_kjort = " + DataHelper.GetParameterName("LastRun") + ", disabled= " + DataHelper.GetParameterName("IsDisabled") + ", "+
                              "interval_minutes = " + DataHelper.GetParameterName("IntervalMinutes") + " Where prog_nr = " + DataHelper.GetParameterName("ProgramNumber") + " ";

            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();
                // ProgramNumber is bound last, in the same order its placeholder appears at the
                // end of the statement, after the SET list.
                var param = new IDataParameter[]
                {
                    DataHelper.GetParameter("PcName", programCargo.PcName),
                    DataHelper.GetParameter("GetHashCode", programCargo.RunOnce.GetHashCode()),
                    DataHelper.GetParameter("RunDate", DataHelper.EmptyDateTime2Null1900(programCargo.RunDate)),
                    DataHelper.GetParameter("RunTime", DataHelper.EmptyDateTime2Null1900(programCargo.RunTime)),
                    DataHelper.GetParameter("RunDay", DataHelper.IntMin2inull(programCargo.RunDay)),
                    DataHelper.GetParameter("RunMonday", DataHelper.Bool2Int(programCargo.RunMonday)),
                    DataHelper.GetParameter("RunTuesday", DataHelper.Bool2Int(programCargo.RunTuesday)),
                    DataHelper.GetParameter("RunWednesday", DataHelper.Bool2Int(programCargo.RunWednesday)),
                    DataHelper.GetParameter("RunThursday", DataHelper.Bool2Int(programCargo.RunThursday)),
                    DataHelper.GetParameter("RunFriday", DataHelper.Bool2Int(programCargo.RunFriday)),
                    DataHelper.GetParameter("RunSaturday", DataHelper.Bool2Int(programCargo.RunSaturday)),
                    DataHelper.GetParameter("RunSunday", DataHelper.Bool2Int(programCargo.RunSunday)),
                    DataHelper.GetParameter("ProgramName", programCargo.ProgramName),
                    DataHelper.GetParameter("ProgramType", DataHelper.EmptyString2Null(programCargo.ProgramType)),
                    DataHelper.GetParameter("ProgramParameter1", DataHelper.IntMin2inull(programCargo.ProgramParameter1)),
                    DataHelper.GetParameter("ProgramParameter2", DataHelper.EmptyDateTime2Null1900(programCargo.ProgramParameter2)),
                    DataHelper.GetParameter("ProgramParameter3", DataHelper.EmptyDateTime2Null1900(programCargo.ProgramParameter3)),
                    DataHelper.GetParameter("ProgramParameter4", DataHelper.LongMin2null(programCargo.ProgramParameter4)),
                    DataHelper.GetParameter("ProgramParameter5", DataHelper.LongMin2null(programCargo.ProgramParameter5)),
                    DataHelper.GetParameter("ProgramParameter6", DataHelper.IntMin2inull(programCargo.ProgramParameter6)),
                    DataHelper.GetParameter("ProgramParameter7", programCargo.ProgramParameter7),
                    DataHelper.GetParameter("ProgramParameter8", programCargo.ProgramParameter8),
                    DataHelper.GetParameter("ProgramParameter9", programCargo.ProgramParameter9),
                    DataHelper.GetParameter("LastRun", DataHelper.EmptyDateTime2Null1900(programCargo.LastRun)),
                    DataHelper.GetParameter("IsDisabled", DataHelper.Bool2Int(programCargo.IsDisabled)),
                    DataHelper.GetParameter("IntervalMinutes", DataHelper.NullableInt2Null(programCargo.IntervalMinutes)),
                    DataHelper.GetParameter("ProgramNumber", programCargo.ProgramNumber)
                };
                if (transaction == null)
                    dbHelper.ExecuteNonQuery(CommandType.Text, queryString, param);
                else
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, param);
            }
            catch (DbException e)
            {
                // As with the insert, only DbException is wrapped. A null programCargo throws
                // NullReferenceException while the array is being built.
                throw new CouldNotSaveDataException("Could not update program.", e);
            }
        }

        /// <summary>
        /// Loads every wt_prog row into a dictionary keyed by program number, then wraps it in a
        /// GeneriskIdOgCargoListe.
        /// </summary>
        public GeneriskIdOgCargoListe<int, ProgramCargo> ListAllProgramCargoes(ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var allProgramCargoes = new Dictionary<int, ProgramCargo>();
            // No WHERE clause, so disabled programs and programs of every server are included.
            var queryString = "Select * From wt_prog ORDER BY kjor_tid";
            try
            {
                try
                {
                    if (transaction == null)
                        reader = dbHelper.ExecuteReader(CommandType.Text, queryString);
                    else
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString);
                }
                catch (DbException e)
                {
                    // A DbException from ExecuteReader is wrapped here.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av programcargoes", e);
                }
                catch (Exception e)
                {
                    // Any other exception from ExecuteReader is wrapped as well, so callers see
                    // CouldNotFetchDataException for every failure to open the reader. Failures
                    // during row mapping are not covered.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av programcargo", e);
                }
                // One wrapper is built before the loop and its properties are read again after
                // each Read. Each ProgramCargo therefore takes the values of the row the reader is
                // on at that moment.
                var programSchedulerReader = new ProgramSchedulerReader(reader);
                while (reader.Read())
                {
                    // Dictionary.Add throws ArgumentException if two rows share a prog_nr. That
                    // exception is not wrapped.
                    allProgramCargoes.Add(programSchedulerReader.ProgramNumber, new ProgramCargo(programSchedulerReader.ProgramNumber, programSchedulerReader.PcName, programSchedulerReader.RunOnce, programSchedulerReader.RunDate, programSchedulerReader.RunTime, programSchedulerReader.RunDay, programSchedulerReader.RunMonday, programSchedulerReader.RunThuesday, programSchedulerReader.RunWednesday, programSchedulerReader.RunThursday, programSchedulerReader.RunFriday, programSchedulerReader.RunSaturday, programSchedulerReader.RunSunday, programSchedulerReader.ProgramName, programSchedulerReader.ProgramType, programSchedulerReader.ProgramParameter1, programSchedulerReader.ProgramParameter2, programSchedulerReader.ProgramParameter3, programSchedulerReader.ProgramParameter4, programSchedulerReader.ProgramParameter5, programSchedulerReader.ProgramParameter6, programSchedulerReader.ProgramParameter7, programSchedulerReader.ProgramParameter8, programSchedulerReader.ProgramParameter9, programSchedulerReader.LastRun, programSchedulerReader.Disabled, programSchedulerReader.IntervalMinutes));
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return new GeneriskIdOgCargoListe<int, ProgramCargo>(allProgramCargoes, false);
        }

        /// <summary>
        /// Like ListAllProgramCargoes, but limited to rows whose pc_navn equals the lowercased
        /// serverName.
        /// </summary>
        public GeneriskIdOgCargoListe<int, ProgramCargo> ListAllProgramCargoesByServer(string serverName, ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var allProgramCargoes = new Dictionary<int, ProgramCargo>();

            // The name is lowered before the try block, so a null serverName throws
            // NullReferenceException before any query runs. A name such as "APP01" is matched as
            // "app01".
            var param = new IDataParameter[]
            {
                DataHelper.GetParameter("ToLower", serverName.ToLower())
            };
            // Rows come back ordered by date and then time. The dictionary built from them is
            // keyed by program number.
            var queryString = "Select * From wt_prog where pc_navn = " + DataHelper.GetParameterName("ToLower") + " order by kjor_dato,kjor_tid asc ";
            try
            {
                try
                {
                    if (transaction == null)
                        reader = dbHelper.ExecuteReader(CommandType.Text, queryString, param);
                    else
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString, param);
                }
                catch (DbException e)
                {
                    // Unlike ListAllProgramCargoes, only DbException is wrapped here. Other
                    // exceptions from ExecuteReader escape as they are.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av programcargoes", e);
                }
                var programSchedulerReader = new ProgramSchedulerReader(reader);
                while (reader.Read())
                {
                    // A repeated prog_nr makes Add throw ArgumentException, which is not wrapped.
                    allProgramCargoes.Add(programSchedulerReader.ProgramNumber, new ProgramCargo(programSchedulerReader.ProgramNumber, programSchedulerReader.PcName, programSchedulerReader.RunOnce, programSchedulerReader.RunDate, programSchedulerReader.RunTime, programSchedulerReader.RunDay, programSchedulerReader.RunMonday, programSchedulerReader.RunThuesday, programSchedulerReader.RunWednesday, programSchedulerReader.RunThursday, programSchedulerReader.RunFriday, programSchedulerReader.RunSaturday, programSchedulerReader.RunSunday, programSchedulerReader.ProgramName, programSchedulerReader.ProgramType, programSchedulerReader.ProgramParameter1, programSchedulerReader.ProgramParameter2, programSchedulerReader.ProgramParameter3, programSchedulerReader.ProgramParameter4, programSchedulerReader.ProgramParameter5, programSchedulerReader.ProgramParameter6, programSchedulerReader.ProgramParameter7, programSchedulerReader.ProgramParameter8, programSchedulerReader.ProgramParameter9, programSchedulerReader.LastRun, programSchedulerReader.Disabled, programSchedulerReader.IntervalMinutes));
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return new GeneriskIdOgCargoListe<int, ProgramCargo>(allProgramCargoes, false);
        }

        /// <summary>
        /// Returns MAX(prog_nr) plus one. For example, with numbers 3, 7 and 12 it returns
        /// 13. Nothing is locked, so two callers running at the same time can read the same value.
        /// </summary>
        public int GetNextProgramNumber(ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;

            int programNumber;
            // On an empty table MAX returns NULL, and NULL + 1 stays NULL in SQL, so the single
            // result column can be NULL.
            var queryString = "Select Max(prog_nr) + 1 As count From wt_prog";
            try
            {
                // There is no catch block, so a DbException reaches the caller unwrapped.
                if (transaction == null)
                    reader = dbHelper.ExecuteReader(CommandType.Text, queryString);
                else
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString);

                // The Read result is ignored because an aggregate query without GROUP BY always
                // returns exactly one row.
                reader.Read();
                programNumber = DataHelper.Null2IntMin(reader[0]);

                // int.MinValue is treated as the no-value case. For an empty table, where the
                // column is NULL, the method returns 1, so numbering starts at 1.
                if (programNumber == int.MinValue)
                {
                    programNumber = 1;
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return programNumber;
        }
        #endregion Program cargo

        #region WintidSchedulerStatus cargo

        /// <summary>
        /// Loads every WintidSchedulerStatus row into a dictionary keyed by server name, then wraps
        /// it in a GeneriskIdOgCargoListeV2.
        /// </summary>
        public GeneriskIdOgCargoListeV2<string, WintidSchedulerStatusCargo> ListWintidSchedulerStatus(ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var allProgramCargoes = new Dictionary<string, WintidSchedulerStatusCargo>();
            var queryString = "Select * from WintidSchedulerStatus";
            try
            {
                try
                {
                    if (transaction == null)
                        reader = dbHelper.ExecuteReader(CommandType.Text, queryString);
                    else
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString);
                }
                catch (DbException e)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av programcargoes", e);
                }
                catch (Exception e)
                {
                    // Any exception from opening the reader, database-related or not, is rethrown
                    // as CouldNotFetchDataException.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av programcargo", e);
                }
                var programSchedulerReader = new WintidSchedulerStatusReader(reader);
                while (reader.Read())
                {
                    // The key is ServerName exactly as stored. Two rows with the same name make
                    // Add throw ArgumentException, which is not wrapped.
                    allProgramCargoes.Add(programSchedulerReader.ServerName, new WintidSchedulerStatusCargo(programSchedulerReader.ServerName, programSchedulerReader.Status, programSchedulerReader.LastStatusChange, programSchedulerReader.CalculationLastCompleted, programSchedulerReader.LastAction));
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return new GeneriskIdOgCargoListeV2<string, WintidSchedulerStatusCargo>(allProgramCargoes);
        }

        /// <summary>
        /// Inserts one status row for a server from the cargo.
        /// </summary>
        public void SaveNewWintidSchedulerStatus(WintidSchedulerStatusCargo cargo, ITransactionHelper transaction)
        {
            // Five columns in a fixed order. The placeholder names must match the GetParameter
            // names in the array below one for one.
            var queryString = "insert into wintidschedulerstatus (servername,status,statuschanged,calculationlastcompleted,lastaction) values " +
                              "(" + DataHelper.GetParameterName("ServerName") + "," + DataHelper.GetParameterName("Status") + "," + DataHelper.GetParameterName("LastStatusChange") + "," +
                              DataHelper.GetParameterName("CalculationLastCompleted") + "," + DataHelper.GetParameterName("LastAction") + ")";
            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();
                // Status is bound as given. The two dates and LastAction pass through DataHelper
                // conversions first. ServerName is stored without lowering, while the update and
                // list methods look rows up by lowercased name.
                var param = new IDataParameter[]
                {
                    DataHelper.GetParameter("ServerName", cargo.ServerName),
                    DataHelper.GetParameter("Status", cargo.Status),
                    DataHelper.GetParameter("LastStatusChange", DataHelper.EmptyDateTime2Null1900(cargo.LastStatusChange)),
                    DataHelper.GetParameter("CalculationLastCompleted", DataHelper.EmptyDateTime2Null1900(cargo.CalculationLastCompleted)),
                    DataHelper.GetParameter("LastAction", DataHelper.EmptyString2Null(cargo.LastAction))
                };
                if (transaction == null)
                    dbHelper.ExecuteNonQuery(CommandType.Text, queryString, param);
                else
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, param);
            }
            catch (DbException e)
            {
                bool exists = false;
                Exception exception;
                if (exists)
                    exception = new DuplicateNameException("The name " + cargo.ServerName + " already exists in the database.", e);
                else
                    exception = new CouldNotSaveDataException("Could not save new wintidschedulercargo.", e);
                throw exception;
            }
        }

        /// <summary>
        /// Sets the status and stamps statuschanged on the row whose servername equals the
        /// lowercased serverName.
        /// </summary>
        public void UpdateWintidSchedulerStatus(ServiceStatusEnum status, string serverName, ITransactionHelper transaction)
        {
            var queryString = "update wintidschedulerstatus set " +
                              "status = " + DataHelper.GetParameterName("status") + ", statuschanged = " + DataHelper.GetParameterName("Now") + " " +
                              "where servername = " + DataHelper.GetParameterName("ToLower");
            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();
                // DateTime.Now is the local clock of the process running this code, not the
                // database server's clock. A null serverName throws NullReferenceException here,
                // before any query runs.
                var param = new IDataParameter[]
                {
                    DataHelper.GetParameter("status", status),
                    DataHelper.GetParameter("Now", DateTime.Now),
                    DataHelper.GetParameter("ToLower", serverName.ToLower())
                };
                // If no row matches the lowered name, the update affects zero rows and no error is
                // raised.
                if (transaction == null)
                    dbHelper.ExecuteNonQuery(CommandType.Text, queryString, param);
                else
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, param);
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not save new wintidschedulercargo.", e);
            }
        }

        /// <summary>
        /// There is no WHERE clause, so every server's status row is removed.
        /// </summary>
        public void DeleteWintidSchedulerStatus(ITransactionHelper transaction)
        {
            var queryString = "delete from wintidschedulerstatus";
            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();
                if (transaction == null)
                    dbHelper.ExecuteNonQuery(CommandType.Text, queryString);
                else
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString);
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not delete wintidschedulerstatus.", e);
            }
        }

        /// <summary>
        /// Removes status rows whose Servername equals serverName. Unlike the update methods, the
        /// name is bound as given, without lowering.
        /// </summary>
        public void DeleteWintidSchedulerStatusByName(string serverName, ITransactionHelper transaction)
        {
            var queryString = "delete from wintidschedulerstatus where Servername = " + DataHelper.GetParameterName("serverName");
            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();
                var param = new IDataParameter[] { DataHelper.GetParameter("serverName", serverName) };
                if (transaction == null)
                    dbHelper.ExecuteNonQuery(CommandType.Text, queryString, param);
                else
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, param);
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not delete wintidschedulerstatus.", e);
            }
        }

        #endregion WintidSchedulerStatus cargo

        #region Logging for wintidscheduler

        /// <summary>
        /// Appends one row to WintidSchedulerLog. All five values are bound straight from the
        /// cargo, with none of the DataHelper conversions the other inserts use.
        /// </summary>
        public void InsertEntryInLog(WintidSchedulerLogCargo cargo, ITransactionHelper transaction)
        {
            var queryString = "Insert into WintidSchedulerLog (Servername,Status,ProgramNumber,TimeOfAction,LastAction) Values" +
                              "(" + DataHelper.GetParameterName("ServerName") + "," + DataHelper.GetParameterName("Status") + "," + DataHelper.GetParameterName("ProgramNumber") + ","
                              + DataHelper.GetParameterName("TimeOfAction") + "," + DataHelper.GetParameterName("LastAction") + ")";
            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();
                var param = new IDataParameter[]
                {
                    DataHelper.GetParameter("ServerName", cargo.ServerName),
                    DataHelper.GetParameter("Status", cargo.Status),
                    DataHelper.GetParameter("ProgramNumber", cargo.ProgramNumber),
                    DataHelper.GetParameter("TimeOfAction", cargo.TimeOfAction),
                    DataHelper.GetParameter("LastAction", cargo.LastAction)
                };

                if (transaction == null)
                    dbHelper.ExecuteNonQuery(CommandType.Text, queryString, param);
                else
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, param);
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not insert entry in wintidscheduler log.", e);
            }
        }

        /// <summary>
        /// Returns at most 1000 log rows for one server, newest first by timeofaction. Older rows
        /// beyond that count are not returned.
        /// </summary>
        public List<WintidSchedulerLogCargo> ListWinttidSchedulerLogs(string serverName, ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var listOfLogs = new List<WintidSchedulerLogCargo>();

            // A null serverName throws NullReferenceException here, before the try block and
            // before any query runs.
            var param = new IDataParameter[]
            {
                DataHelper.GetParameter("ToLower", serverName.ToLower())
            };
            // TOP is SQL Server (T-SQL) syntax, so this text depends on that dialect.
            var queryString = "Select top 1000 * From WintidSchedulerLog Where ServerName = " + DataHelper.GetParameterName("ToLower") + " order by timeofaction desc";
            try
            {
                try
                {
                    if (transaction == null)
                        reader = dbHelper.ExecuteReader(CommandType.Text, queryString, param);
                    else
                        reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString, param);
                }
                catch (DbException e)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av programcargoes", e);
                }
                // One wrapper is reused for every row, so each WintidSchedulerLogCargo takes its
                // values from the row the reader has just moved to.
                var programSchedulerReader = new WintidSchedulerLogReader(reader);
                while (reader.Read())
                {
                    listOfLogs.Add(new WintidSchedulerLogCargo(programSchedulerReader.ServerName, programSchedulerReader.Status, programSchedulerReader.ProgramNumber, programSchedulerReader.TimeOfAction, programSchedulerReader.LastAction));
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return listOfLogs;
        }

        /// <summary>
        /// Stores a LastAction text for the server whose servername equals the lowercased
        /// serverName.
        /// </summary>
        public void UpdateLastActionOnService(string serverName, string lastAction, ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Texts longer than 80 characters are shortened before binding. For example, a
            // 95-character text is logged in full at debug level and then cut to its first 80
            // characters. A null lastAction throws NullReferenceException at the Length check.
            if (lastAction.Length > 80)
            {
                Log.Debug("LastAction exceeds the table limit of 80 characters in wintidshcedulerstatus. It is truncated. Original text: " + lastAction);
                lastAction = lastAction.Substring(0,80);
            }
            var queryString = "update wintidschedulerstatus set LastAction = " + DataHelper.GetParameterName("lastAction")
                              + " where servername = " + DataHelper.GetParameterName("ToLower");
            try

            {
                var param = new IDataParameter[]
                {
                    DataHelper.GetParameter("lastAction", lastAction),
                    DataHelper.GetParameter("ToLower", serverName.ToLower())
                };
                // The update is sent through ExecuteReader. The returned reader is only closed in
                // the finally block and never read. There is no catch, so database errors reach
                // the caller unwrapped.
                if (transaction == null)
                    reader = dbHelper.ExecuteReader(CommandType.Text, queryString, param);
                else
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString, param);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Writes calculationlastcompleted for the lowercased server name. The date is first
        /// converted by DataHelper.DateTime2dbDateTimeFormat. There is no try block, so any
        /// exception, including DbException, reaches the caller unwrapped.
        /// </summary>
        public void UpdateCalculationLastCompletedOnservice(string serverName, DateTime calculationLastCompleted, ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            var param = new IDataParameter[]
            {
                DataHelper.GetParameter("calculationLastCompleted", DataHelper.DateTime2dbDateTimeFormat(calculationLastCompleted)),
                DataHelper.GetParameter("ToLower", serverName.ToLower())
            };
            var queryString = "update wintidschedulerstatus set calculationlastcompleted = " + DataHelper.GetParameterName("calculationLastCompleted") +
                              " where servername = " + DataHelper.GetParameterName("ToLower");

            if (transaction == null)
                dbHelper.ExecuteNonQuery(CommandType.Text, queryString, param);
            else
                dbHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, param);
        }

        /// <summary>
        /// There is no WHERE clause, so every row in wintidschedulerlog is removed. The statement
        /// is sent through ExecuteReader, and the reader is only closed.
        /// </summary>
        public void DeleteWintidSchedulerLog(ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var queryString = "DELETE FROM wintidschedulerlog";
            try
            {
                if (transaction == null)
                    reader = dbHelper.ExecuteReader(CommandType.Text, queryString);
                else
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Removes rows from the logg table whose logg_dato is strictly earlier than date. With a
        /// date of midnight on a given day, rows stamped exactly at midnight are kept.
        /// </summary>
        public void DeleteLogg(DateTime date, ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The cutoff is converted by DataHelper.DateTime2dbDateTimeFormat before binding, the
            // same conversion UpdateCalculationLastCompletedOnservice uses.
            var param = new IDataParameter[]
            {
                DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date))
            };
            var queryString = "DELETE FROM logg WHERE logg_dato<" + DataHelper.GetParameterName("date");
            try
            {
                if (transaction == null)
                    reader = dbHelper.ExecuteReader(CommandType.Text, queryString, param);
                else
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString, param);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Returns the single wt_prog row whose prog_navn equals the lowercased typeName and that
        /// has the latest prog_sist_kjort, or null when none matches.
        /// </summary>
        public ProgramCargo GetProgramCargoByType(string typeName, ITransactionHelper transaction)
        {
            var dbHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            ProgramCargo programCargo = null;
            // A null typeName throws NullReferenceException before the try block.
            var param = new IDataParameter[]
            {
                DataHelper.GetParameter("ToLower", typeName.ToLower())
            };
            // The explicit column list covers the same 27 columns as the insert, so
            // ProgramSchedulerReader sees the same fields as with select *. TOP 1 and the
            // bracketed [disabled] are T-SQL syntax. Under DESC, SQL Server sorts NULL lowest, so
            // a row with no prog_sist_kjort is chosen only when no matching row has one.
            var queryString = @"SELECT TOP 1 prog_nr,pc_navn,kjor_en_gang,kjor_dato,kjor_tid,kjor_dag,kjor_mandag,kjor_tirsdag,
                             kjor_onsdag,kjor_torsdag,kjor_fredag,kjor_lordag,kjor_sondag,prog_navn,prog_type,prog_param_1,prog_param_2,prog_param_3,
                             prog_param_4,prog_param_5,prog_param_6,prog_param_7,prog_param_8,prog_param_9,prog_sist_kjort,[disabled], interval_minutes
                             FROM wt_prog WHERE prog_navn = " + DataHelper.GetParameterName("ToLower") + " ORDER BY prog_sist_kjort DESC";
            try
            {
                if (transaction == null)
                    reader = dbHelper.ExecuteReader(CommandType.Text, queryString, param);
                else
                    reader = dbHelper.ExecuteReader(transaction, CommandType.Text, queryString, param);

                var programSchedulerReader = new ProgramSchedulerReader(reader);
                // With no matching row, programCargo keeps its initial null and that is what is
                // returned.
                if (reader.Read())
                {
                    programCargo = new ProgramCargo(programSchedulerReader.ProgramNumber, programSchedulerReader.PcName, programSchedulerReader.RunOnce, programSchedulerReader.RunDate, programSchedulerReader.RunTime, programSchedulerReader.RunDay, programSchedulerReader.RunMonday, programSchedulerReader.RunThuesday, programSchedulerReader.RunWednesday, programSchedulerReader.RunThursday, programSchedulerReader.RunFriday, programSchedulerReader.RunSaturday, programSchedulerReader.RunSunday, programSchedulerReader.ProgramName, programSchedulerReader.ProgramType, programSchedulerReader.ProgramParameter1, programSchedulerReader.ProgramParameter2, programSchedulerReader.ProgramParameter3, programSchedulerReader.ProgramParameter4, programSchedulerReader.ProgramParameter5, programSchedulerReader.ProgramParameter6, programSchedulerReader.ProgramParameter7, programSchedulerReader.ProgramParameter8, programSchedulerReader.ProgramParameter9, programSchedulerReader.LastRun, programSchedulerReader.Disabled, programSchedulerReader.IntervalMinutes);
                }
            }
            catch (DbException e)
            {
                // This catch spans both executing the query and mapping the row, so a DbException
                // from either step is wrapped.
                throw new CouldNotFetchDataException("Feil oppsto under henting av programcargoe", e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return programCargo;
        }
        #endregion
    }
}
