/*
 * Reads and writes rows of the ansatt_avvik table, where each row is one deviation for a position
 * identified by ansatt_nr, avviks_nr and avvik_fradato, plus one lookup in ansatt_avvik_kalender.
 * Most methods build SQL text whose placeholders come from DataHelper.GetParameterName, bind
 * values with DataHelper.GetParameter, and run it through an IDataHelper, standalone when the
 * transaction argument is null or inside the caller's transaction otherwise. Read methods turn
 * each row into an AnsattAvvikCargo through PositionSickLeaveReader, while one method lets Dapper
 * fill the cargo from aliased columns. Many methods turn a DbException into a CouldNotFetch,
 * CouldNotSave or CouldNotDeleteDataException carrying a ResourceName, and the rest let it reach
 * the caller unchanged. The only shared state is the static trace logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Data-access class for deviations that declares no instance fields of its own. Every method
    /// taking an ITransactionHelper treats null as "run on its own" and a non-null value as "run
    /// inside that transaction". It does this by choosing between the two overloads of
    /// ExecuteReader, ExecuteNonQuery or ExecuteScalar.
    /// </summary>
    public class AvvikSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One logger for the type, shared by all instances. Most methods pass their arguments to
        /// TraceEntry and their result to TraceExit, so each call and its outcome show up in the
        /// trace log.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AvvikSqlDB));

        /// <summary>
        /// The constructor only traces entry and exit. Each method obtains its own data helper on
        /// every call, so no set-up call or call order is needed before use.
        /// </summary>
        public AvvikSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }
        
        /// <summary>
        /// Lister opp avvik ut ifra et gitt posisjonsnr.
        /// </summary>
        /// <param name="transaction">An <see cref="ITransactionHelper"/> object or NULL in which transaction the method is participating.</param>
        /// <returns><see cref="AnsattAvvikListe"/></returns>
        public AnsattAvvikListe ListDeviationsOnPosition(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, transaction });
            AnsattAvvikListe ansAvvListe = new AnsattAvvikListe();
            AnsattAvvikCargo aaCargo;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Selects every column for one ansatt_nr, bound from ansattNr, sorted by avvik_fradato
            // so the numbering below follows start date. The placeholder name produced by
            // GetParameterName must equal the name "ansattNr" given to GetParameter, or the value
            // does not reach the query.
            string query = "SELECT * from ansatt_avvik WHERE ansatt_nr= " + DataHelper.GetParameterName("ansattNr") + " ORDER By avvik_fradato ";
            try
            {
                IDataParameter[] dataParameters = {
                                                        DataHelper.GetParameter("ansattNr",ansattNr),
                                                    };
                // A null transaction runs the query on its own; a non-null one makes it part of
                // the caller's transaction, so it sees the changes that transaction has already
                // made.
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }
                // Keys in AnsattAvvikListe start at 1 and rise by one per row, so three rows get
                // keys 1, 2 and 3 in start-date order. No rows leave the list empty, never null.
                int i = 1;

                while (reader.Read())
                {

                    // A new reader wrapper is created for each row after Read has moved to it, and
                    // its properties supply the twelve constructor arguments of the cargo.
                    PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader); ;
                    aaCargo = new AnsattAvvikCargo(
                        psReader.PositionId,
                            psReader.DeviationId,
                                psReader.FromDate,
                                    psReader.ToDate,
                                        psReader.DeviationType,
                                            psReader.DeviationValue,
                                                psReader.DeviationFlag,
                                                    psReader.Transferred,
                                                    psReader.UseHourlyWageRule,
                                                    psReader.ExternalId,
                                                    psReader.GroupingGuid,
                                                    psReader.DateType);

                    //Add the object to the collection
                    ansAvvListe.Add(i++, aaCargo);

                }
            }
            catch (DbException dbException)
            {
                // Only database errors are translated here. The message carries the employee
                // number and the driver's message, and the original DbException stays as the inner
                // exception.
                CouldNotFetchDataException cfdEx = new CouldNotFetchDataException("Getting Deviation List failed: EmployeeNr="
                    + ansattNr + "Error:" + dbException.Message, dbException);
                // ResourceName is set to the fetch-failure key, the same key the other read
                // methods in this class use when they translate a database error.
                cfdEx.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw cfdEx;
            }
            finally
            {
                // The finally block closes the reader whether the loop ends normally or an
                // exception is thrown. The reader is still null if ExecuteReader itself failed,
                // which is why it is checked first.
                if (reader != null) reader.Close();
            }
            Log.TraceExit(ansAvvListe);
            return ansAvvListe;
        }

        public Dictionary<string, AnsattAvvikCargo> ListAvvikByExternalIdList(string[] externalIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { externalIdList, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The dictionary is created up front so the empty-input path below can return it
            // without touching the database.
            Dictionary<string, AnsattAvvikCargo> result = new Dictionary<string, AnsattAvvikCargo>();

            // {0} is replaced by the expanded IN condition, and the outer parentheses keep that
            // condition as one unit in the WHERE clause.
            string sql = "SELECT * FROM ansatt_avvik WHERE ({0}) ";

            // An empty id array skips the database call entirely, and the method returns an empty
            // dictionary.
            if (externalIdList.Length > 0)
            {
                // ExpandInClauseAndParameterList returns both the condition text and a parameter
                // list. Both are passed on below, so the placeholders in the text receive their
                // values.
                QueryWithParameters query = SQLHelper.ExpandInClauseAndParameterList("external_id in ({0})", externalIdList);
                string finalSql = string.Format(sql, query.Query);
                // There is no catch here: a DbException reaches the caller unwrapped, while the
                // finally block still closes the reader.
                try
                {
                    if (transaction == null)
                    {
                        reader = dataHelper.ExecuteReader(CommandType.Text, finalSql, query.Parameters.ToArray());
                    }
                    else
                    {
                        reader = dataHelper.ExecuteReader(transaction, CommandType.Text, finalSql, query.Parameters.ToArray());
                    }
                    // The wrapper is built once, before the first Read, and its properties are
                    // read again after each Read moves the underlying reader to the next row.
                    PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader);
                    while (reader.Read())
                    {
                        AnsattAvvikCargo aaCargo = new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, psReader.DeviationType,
                                                                           psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                                                                           psReader.ExternalId, psReader.GroupingGuid, psReader.DateType);
                        // Rows are keyed by ExternalId. Dictionary.Add throws ArgumentException
                        // when two matched rows share an external id, so the ids must be unique
                        // among the rows found.
                        result.Add(aaCargo.ExternalId, aaCargo);
                    }
                }
                finally
                {
                    if (reader != null) reader.Close();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        public List<AnsattAvvikCargo> ListAvvikByPositionIdList(List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<AnsattAvvikCargo> result = new List<AnsattAvvikCargo>();
            // ExpandInClause is given only the position ids and yields condition text with no
            // separate parameter list. The command below therefore runs without parameters.
            string sql = $"SELECT * FROM ansatt_avvik WHERE ({SQLHelper.ExpandInClause("ansatt_nr in ({0})", positionIds)}) ";
            try
            {
                // This is the same null or non-null transaction choice as elsewhere, written as a
                // conditional expression.
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                // The wrapper is created once before the loop and reused; after each reader.Read
                // its properties describe the current row.
                PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader);
                while (reader.Read()) {
                    AnsattAvvikCargo aaCargo = new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, psReader.DeviationType,
                        psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                        psReader.ExternalId, psReader.GroupingGuid, psReader.DateType);
                    result.Add(aaCargo);
                }
                // The list is returned from inside try; the finally block still runs and closes
                // the reader. There is no catch, so database errors propagate as they are.
                Log.TraceExit(result);
                return result;
            }
            finally
            {
                if (reader != null) reader.Close();
            }


        }

        /// <summary>
        /// Unlike the rest of the class, this method has no manual trace calls and runs through
        /// DapperHelper. Column aliases, not PositionSickLeaveReader, decide how each column
        /// reaches AnsattAvvikCargo.
        /// </summary>
        [Log]
        public List<AnsattAvvikCargo> ListDeviationsByPositionAndAbsenceCode(List<long> positionIds, List<int> absenceCodesList, DateTime? fromDate, DateTime? toDate, ITransactionHelper transaction)
        {
            // The date filter is used only when both fromDate and toDate are set; with either one
            // missing, dateClause is null and no date condition is added. The four OR branches
            // select rows that lie inside the period, span it, end inside it, or start inside it.
            // Example: for a period of day 10 to day 20, a row from day 5 to day 12 matches the
            // third branch. A row from day 1 to day 30 matches the second, and a row from day 21
            // onward matches none.
            QueryWithParameters dateClause = fromDate.HasValue && toDate.HasValue
                ? new QueryWithParameters(@"and ((avvik_fradato >= @fromDate and avvik_tildato <= @toDate)
                        or (avvik_fradato < @fromDate and avvik_tildato > @toDate)
                        or (avvik_tildato >= @fromDate and avvik_tildato <= @toDate)
                        or (avvik_fradato >= @fromDate and avvik_fradato <= @toDate))",
                    new DynamicParameters(new 
                    {
                        fromDate = fromDate.Value,
                        toDate = toDate.Value
                    }))
                : null;

            // The helper receives the caller's transaction and is disposed at the end of the using
            // block. The query and AsList both run inside the block, so the list is fully built
            // before disposal.
            using (SqlInPartHelper sqlInPartHelper = new SqlInPartHelper(transaction))
            {
                // The position filter is always added. GetInPart builds the condition that matches
                // ansatt_nr against positionIds.
                string positionIdClause = $"and ({sqlInPartHelper.GetInPart(positionIds, "ansatt_nr")})";
                // The absence-code filter is optional: a null or empty list leaves
                // absenceCodeClause null, so every avviks_nr is accepted.
                string absenceCodeClause = !absenceCodesList.IsNullOrEmpty() ? $"and ({sqlInPartHelper.GetInPart(absenceCodesList, "avviks_nr")})" : null;

                // Each column is aliased to the matching AnsattAvvikCargo member name so Dapper
                // can fill the objects by name. The "where 1=1" lets each optional clause begin
                // with "and", whether or not an earlier clause is present.
                string query = @"select ansatt_nr as AnsattNr, avviks_nr as AvvikNr, avvik_fradato as FraDato, avviks_type as AvvikType,
                                    avvik_tildato as TilDato, avvik_verdi as AvvikVerdi, avvik_flagg as AvvikFlagg, overfort as Overfort,
                                    fast_tilstedetid as UseHourlyWageRule, external_id as ExternalId, grouping_id as GroupingGuid, date_type as DateType
                                 from ansatt_avvik
                                 where 1=1 {0} {1} {2}";
                // string.Format writes a null argument as an empty string, so missing date or code
                // clauses simply vanish. With all of them present, the condition reads "1=1 and
                // (dates) and (positions) and (codes)".
                query = string.Format(query, dateClause?.Query, positionIdClause, absenceCodeClause);
                // Only the two date values travel as Dapper parameters. When dateClause is null,
                // the parameters argument is null as well.
                return DapperHelper.Query<AnsattAvvikCargo>(sql: query, parameters: dateClause?.DynamicParameters, transaction: transaction).AsList();
            }
        }
        /// <summary>
        /// Deletes  a sick leave entry 
        /// </summary>
        /// <param name="cargo">Cargo with PositionNr, FromDate and DeviationNr</param>
        /// <param name="transaction">Database intransaction</param>
        public void DeleteSickLeave(AnsattAvvikCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The delete targets exactly the key triple ansatt_nr, avviks_nr and avvik_fradato,
            // and all other cargo fields are ignored. The cargo must therefore carry the FraDato
            // that is stored, not an edited one.
            string query = "DELETE FROM ansatt_avvik WHERE ansatt_nr=" + DataHelper.GetParameterName("AnsattNr")
            + " AND avviks_nr=" + DataHelper.GetParameterName("AvvikNr") + " AND avvik_fradato=" + DataHelper.GetParameterName("FraDato");
            int effectedRows;
            try
            {
                IDataParameter[] dataParameters = { 
                                DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                                DataHelper.GetParameter("AvvikNr",cargo.AvvikNr),
                                DataHelper.GetParameter("FraDato", cargo.FraDato)
                            };
                // The same transaction choice as the read methods; ExecuteNonQuery returns the
                // number of rows removed.
                if (transaction == null)
                {
                    effectedRows = dataHelper.ExecuteNonQuery(CommandType.Text, query, dataParameters);
                }
                else
                {
                    effectedRows = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, dataParameters);
                }
            }
            catch (DbException dbException)
            {
                // A database error becomes CouldNotDeleteDataException with the employee number,
                // the driver message and the original exception inside.
                CouldNotDeleteDataException cdE = new CouldNotDeleteDataException("Deleting from sick leave table failed: EmployeeNr="
                        + cargo.AnsattNr + "Error:" + dbException.Message, dbException);
                cdE.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw cdE;
            }
            // A delete that matches no row is treated as a failure too. It is raised with the same
            // resource key as a database error, but without an inner exception.
            if (effectedRows == 0)
            {
                CouldNotDeleteDataException cdEx = new CouldNotDeleteDataException("Failed to delete sick leave - no rows affected by delete");
                cdEx.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw cdEx;
            }
            Log.TraceExit();
        }
        /// <summary>
        /// Saves a new sick leave entry
        /// </summary>
        /// <param name="cargo"><see cref="AnsattAvvikCargo"/> containing the sick leave to save</param>
        /// <param name="transaction">Database intransaction</param>
        public void SaveNewSickLeave(AnsattAvvikCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            // Twelve columns are inserted in the same order as the twelve values. Each name passed
            // to GetParameterName here must equal the name given to GetParameter below.
            string query = @"
        INSERT INTO ansatt_avvik (ansatt_nr, avviks_nr, avvik_fradato, avviks_type, avvik_tildato,
                    avvik_verdi, avvik_flagg, overfort, fast_tilstedetid, external_id, grouping_id, date_type)
        VALUES (" + DataHelper.GetParameterName("AnsattNr") +
                                    "," + DataHelper.GetParameterName("AvvikNr") +
                                    "," + DataHelper.GetParameterName("FraDato") +
                                    "," + DataHelper.GetParameterName("AvvikType") +
                                    "," + DataHelper.GetParameterName("TilDato") +
                                    "," + DataHelper.GetParameterName("AvvikVerdi") +
                                    "," + DataHelper.GetParameterName("AvvikFlagg") +
                                    "," + DataHelper.GetParameterName("Overfort") +
                                    "," + DataHelper.GetParameterName("UseHourlyWageRule") +
                                    "," + DataHelper.GetParameterName("ExternalId") +
                                    "," + DataHelper.GetParameterName("GroupingGuid") +
                                    "," + DataHelper.GetParameterName("DateType") +
                                ")";
            int effectedRows;
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // The key fields, GroupingGuid and DateType are bound as they are. The type, end
                // date, value and external id go through DataHelper's conversion helpers, and the
                // three flags go through Bool2Int before binding.
                IDataParameter[] dataParameters ={
                                DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                                DataHelper.GetParameter("AvvikNr", cargo.AvvikNr),
                                DataHelper.GetParameter("FraDato", cargo.FraDato),
                                DataHelper.GetParameter("AvvikType", DataHelper.EmptyString2Null(cargo.AvvikType)),
                                DataHelper.GetParameter("TilDato", DataHelper.EmptyDateTime2Null(cargo.TilDato)),
                                DataHelper.GetParameter("AvvikVerdi", DataHelper.DoubleMinToDBNull(cargo.AvvikVerdi)),
                                DataHelper.GetParameter("AvvikFlagg", DataHelper.Bool2Int(cargo.AvvikFlagg)),
                                DataHelper.GetParameter("Overfort", DataHelper.Bool2Int(cargo.Overfort)),
                                DataHelper.GetParameter("UseHourlyWageRule", DataHelper.Bool2Int(cargo.UseHourlyWageRule)),
                                DataHelper.GetParameter("ExternalId", DataHelper.EmptyString2Null(cargo.ExternalId)),
                                DataHelper.GetParameter("GroupingGuid", cargo.GroupingGuid),
                                DataHelper.GetParameter("DateType", cargo.DateType)
                                                };
                if (transaction == null)
                {
                    effectedRows = dataHelper.ExecuteNonQuery(CommandType.Text, query, dataParameters);
                }
                else
                {
                    effectedRows = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, dataParameters);
                }
            }
            catch (DbException dbException)
            {
                // A database error during the insert becomes CouldNotSaveDataException, carrying
                // the employee number and the save-failure resource key.
                CouldNotSaveDataException csEx = new CouldNotSaveDataException("Saving employee sick leave failed: EmployeeNr="
                        + cargo.AnsattNr + "Error:" + dbException.Message, dbException);
                csEx.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw csEx;
            }
            // A row count of zero is reported as a save failure even though no database error
            // occurred.
            if (effectedRows == 0)
            {
                CouldNotSaveDataException cSDEx = new CouldNotSaveDataException("Failed to save sick leave: EmployeeNr=" + cargo.AnsattNr);
                cSDEx.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw cSDEx;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Updates sick leave which are valid and already exist in databases
        /// </summary>
        /// <param name="nyCargo"><see cref="AnsattAvvikCargo"/>New Deviation on PositionSickLeaveCargo</param>
        /// <param name="gammeltCargo"><see cref="AnsattAvvikCargo"/>Old Deviation of PositionSickLeaveCargo</param>
        /// <param name="transaction"> <see cref="ITransactionHelper"/>Transaction</param>
        public void UpdateSickLeave(AnsattAvvikCargo nyCargo, AnsattAvvikCargo gammeltCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { nyCargo, gammeltCargo, transaction });
            // The SET list writes every column from nyCargo, including the three key columns, so
            // an update can move a row to a new position, code or start date. The WHERE clause
            // uses the placeholders with suffix 1, which hold the old key taken from gammeltCargo.
            string query = @"
        UPDATE  ansatt_avvik SET avviks_nr=" + DataHelper.GetParameterName("AvvikNr") + ",ansatt_nr=" + DataHelper.GetParameterName("AnsattNr") +
                    ",avvik_fradato=" + DataHelper.GetParameterName("FraDato") + ",avvik_tildato=" + DataHelper.GetParameterName("TilDato") + ",avviks_type="
                    + DataHelper.GetParameterName("AvvikType") + ",avvik_verdi=" + DataHelper.GetParameterName("AvvikVerdi") + @",
                avvik_flagg=" + DataHelper.GetParameterName("AvvikFlagg") + ",overfort=" + DataHelper.GetParameterName("Overfort") + ",fast_tilstedetid=" + DataHelper.GetParameterName("UseHourlyWageRule") +
                ", external_id=" + DataHelper.GetParameterName("ExternalId") +
                ", grouping_id = " + DataHelper.GetParameterName("GroupingGuid") +
                ", date_type = " + DataHelper.GetParameterName("DateType") + @"
        WHERE   avviks_nr=" + DataHelper.GetParameterName("AvvikNr1") + " AND  ansatt_nr=" + DataHelper.GetParameterName("AnsattNr1") + " AND avvik_fradato=" + DataHelper.GetParameterName("FraDato1");
            int effectedRows;
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // The last three parameters carry gammeltCargo's key. When only the start date
                // changes, FraDato holds the new date and FraDato1 the stored one, while
                // AvvikNr/AvvikNr1 and AnsattNr/AnsattNr1 hold equal values.
                IDataParameter[] dataParameters = { 
                                DataHelper.GetParameter("AvvikNr", nyCargo.AvvikNr), 
                                DataHelper.GetParameter("AnsattNr", nyCargo.AnsattNr), 
                                DataHelper.GetParameter("FraDato", nyCargo.FraDato),
                                DataHelper.GetParameter("TilDato",DataHelper.EmptyDateTime2Null(nyCargo.TilDato)),
                                DataHelper.GetParameter("AvvikType",DataHelper.EmptyString2Null(nyCargo.AvvikType)),
                                DataHelper.GetParameter("AvvikVerdi",DataHelper.DoubleMinToDBNull(nyCargo.AvvikVerdi)),
                                DataHelper.GetParameter("AvvikFlagg", DataHelper.Bool2Int(nyCargo.AvvikFlagg)),
                                DataHelper.GetParameter("Overfort", DataHelper.Bool2Int(nyCargo.Overfort)),
                                DataHelper.GetParameter("UseHourlyWageRule", DataHelper.Bool2Int(nyCargo.UseHourlyWageRule)),
                                DataHelper.GetParameter("ExternalId", DataHelper.EmptyString2Null(nyCargo.ExternalId)),
                                DataHelper.GetParameter("GroupingGuid", nyCargo.GroupingGuid),
                                DataHelper.GetParameter("DateType", nyCargo.DateType),
                                DataHelper.GetParameter("AvvikNr1", gammeltCargo.AvvikNr),
                                DataHelper.GetParameter("AnsattNr1", gammeltCargo.AnsattNr),
                                DataHelper.GetParameter("FraDato1", gammeltCargo.FraDato)
                                         };
                if (transaction == null)
                {
                    effectedRows = dataHelper.ExecuteNonQuery(CommandType.Text, query, dataParameters);
                }
                else
                {
                    effectedRows = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, dataParameters);
                }
            }
            catch (DbException dbException)
            {
                // The error message names the new cargo's employee number, which may differ from
                // the old one when the key is being changed.
                CouldNotSaveDataException csEx = new CouldNotSaveDataException("Updating employee sick leave failed: EmployeeNr="
                        + nyCargo.AnsattNr + "Error:" + dbException.Message, dbException);
                csEx.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw csEx;
            }
            // When no row carries the old key, the update changes nothing and reports a save
            // failure.
            if (effectedRows == 0)
            {
                CouldNotSaveDataException csDEx = new CouldNotSaveDataException("Failed to update sick leave: EmployeeNr=" + nyCargo.AnsattNr);
                csDEx.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw csDEx;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Method for checking wheter an employee has deviation on a fixed absence code like a fixed sickness or fixed removal in a given period
        /// </summary>
        /// <param name="aac"><see cref="AnsattAvvikCargo"/> containing information on employee and period</param>
        /// <param name="transaction">Database intransaction</param>
        /// <returns><see cref="AnsattAvvikListe"/></returns>
        public AnsattAvvikListe SjekkAnsattAvvikFasteFravaer(AnsattAvvikCargo aac, List<int> sykefravaersKoder, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { aac, sykefravaersKoder, transaction });
            AnsattAvvikListe ansAvvListe = new AnsattAvvikListe();
            PositionSickLeaveReader psReader;
            AnsattAvvikCargo ansatAvvCargo;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The IN condition on avviks_nr is built from sykefravaersKoder and placed into the
            // {0} slot of the query below.
            string liste = SQLHelper.ExpandInClause("avviks_nr IN ({0})", sykefravaersKoder);
            // Matches rows of type "A" for one position whose period overlaps aac's period, by
            // starting inside it, ending inside it, or covering it completely. Example: for a
            // period of day 10 to day 20, a row from day 8 to day 12 matches by its end, and a row
            // from day 5 to day 25 by covering. A row with a null avvik_tildato matches only when
            // its start lies inside the period.
            string query = string.Format(@"SELECT * FROM ansatt_avvik WHERE (avviks_type=" + DataHelper.GetParameterName("AVVIKSTYPE_FAST_FRAVAER") + ") AND (ansatt_nr=" + DataHelper.GetParameterName("AnsattNr") + ") AND ((avvik_fradato BETWEEN " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") + ")" + @"
                                OR (avvik_tildato BETWEEN " + DataHelper.GetParameterName("FraDato1") + " AND " + DataHelper.GetParameterName("TilDato1") + " ) OR (avvik_fradato<=" + DataHelper.GetParameterName("FraDato2") +
                                               " AND avvik_tildato>=" + DataHelper.GetParameterName("TilDato2") + ")) AND ({0})", liste);
            try
            {
                // Every placeholder has its own name, so the same two dates are passed three
                // times, as FraDato/TilDato, FraDato1/TilDato1 and FraDato2/TilDato2. The type
                // value "A" is bound as a parameter rather than written into the SQL.
                IDataParameter[] dataParameters ={
                                  DataHelper.GetParameter("AVVIKSTYPE_FAST_FRAVAER","A"),
                                DataHelper.GetParameter("AnsattNr", aac.AnsattNr), 
                                DataHelper.GetParameter("FraDato", aac.FraDato),
                                DataHelper.GetParameter("TilDato", aac.TilDato),
                                DataHelper.GetParameter("FraDato1", aac.FraDato),
                                DataHelper.GetParameter("TilDato1", aac.TilDato),
                                DataHelper.GetParameter("FraDato2", aac.FraDato),
                                DataHelper.GetParameter("TilDato2", aac.TilDato)
                                            };
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }

                // Keys run from 1. With no ORDER BY, the row order, and therefore the key order,
                // is whatever order the database returns.
                int i = 1;

                while (reader.Read())
                {
                    psReader = new PositionSickLeaveReader(reader);
                    ansatAvvCargo = new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, psReader.DeviationType,
                                                            psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                                                                psReader.ExternalId,psReader.GroupingGuid, psReader.DateType);

                    //Add the object to the collection
                    ansAvvListe.Add(i++, ansatAvvCargo);

                }
            }
            catch (DbException dbException)
            {
                // This is the same translation as the other fetch methods, with aac.AnsattNr in
                // the message.
                CouldNotFetchDataException cfdEx = new CouldNotFetchDataException("Getting sick leave failed: EmployeeNr="
                    + aac.AnsattNr + " Error:" + dbException.Message, dbException);
                cfdEx.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw cfdEx;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(ansAvvListe);
            return ansAvvListe;

        }

        /// <summary>
        /// Method for checking wheter an employee has deviation on a sickness absence code in a given period
        /// </summary>
        /// <param name="aac"><see cref="AnsattAvvikCargo"/> containing information on employee and period</param>
        /// <param name="transaction">Database intransaction</param>
        /// <returns><see cref="AnsattAvvikListe"/></returns>
        public AnsattAvvikListe SjekkAnsattAvvik(AnsattAvvikCargo aac, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { aac, transaction });
            AnsattAvvikListe avvListe = new AnsattAvvikListe();
            PositionSickLeaveReader psReader;
            AnsattAvvikCargo ansatAvvCargo;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // This is the same three-way overlap test as SjekkAnsattAvvikFasteFravaer, but for
            // type "F" and with no absence-code filter.
            string query = @"SELECT * FROM ansatt_avvik WHERE (avviks_type = " + DataHelper.GetParameterName("AVVIKSTYPE_SYKEFRAVAER") + ") AND (ansatt_nr=" + DataHelper.GetParameterName("AnsattNr") +
                          ") AND ((avvik_fradato BETWEEN " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") + ") OR (avvik_tildato BETWEEN " + DataHelper.GetParameterName("FraDato1") + " AND " + DataHelper.GetParameterName("TilDato1") +
                                @" ) OR (avvik_fradato <= " + DataHelper.GetParameterName("FraDato2") + " AND  avvik_tildato>=" + DataHelper.GetParameterName("TilDato2") + "))";
            try
            {
                // "F" is bound through the AVVIKSTYPE_SYKEFRAVAER placeholder. The period dates
                // are repeated once per placeholder name, as in the previous method.
                IDataParameter[] dataParameters ={
                                DataHelper.GetParameter("AVVIKSTYPE_SYKEFRAVAER","F"),
                                DataHelper.GetParameter("AnsattNr", aac.AnsattNr), 
                                DataHelper.GetParameter("FraDato", aac.FraDato),
                                DataHelper.GetParameter("TilDato", aac.TilDato),
                                DataHelper.GetParameter("FraDato1", aac.FraDato),
                                DataHelper.GetParameter("TilDato1", aac.TilDato),
                                DataHelper.GetParameter("FraDato2", aac.FraDato),
                                DataHelper.GetParameter("TilDato2", aac.TilDato)
                                             };
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }

                int i = 1;

                while (reader.Read())
                {
                    psReader = new PositionSickLeaveReader(reader);
                    ansatAvvCargo = new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, psReader.DeviationType,
                                                            psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                                                                psReader.ExternalId, psReader.GroupingGuid, psReader.DateType);

                    //Add the object to the collection
                    avvListe.Add(i++, ansatAvvCargo);

                }

            }
            catch (DbException dbException)
            {
                CouldNotFetchDataException cfdEx = new CouldNotFetchDataException("Getting Deviation failed: EmployeeNr="
                    + aac.AnsattNr + "Error:" + dbException.Message, dbException);
                cfdEx.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw cfdEx;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(avvListe);
            return avvListe;
        }

        /// <summary>
        /// listsick leaves valid for given date
        /// </summary>
        public List<AnsattAvvikCargo> HentSykefravaerPaaDato(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            List<AnsattAvvikCargo> ansattesSykefravaer = new List<AnsattAvvikCargo>();
            Log.TraceEntry(new object[] { ansattNr, dato, transaction });
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Selects type "A" rows for the position that are in force on dato: started on or
            // before it, and either ending on or after it or having no end date. The parentheses
            // around the OR keep the null test tied to the end-date condition. Example: for dato
            // on day 10, a row from day 1 to day 10 and a row from day 5 with no end match, while
            // a row from day 11 does not.
            string query = "SELECT * FROM ansatt_avvik WHERE (avviks_type = " + DataHelper.GetParameterName("AVVIKSTYPE_FAST_FRAVAER") + ") AND (ansatt_nr=" + DataHelper.GetParameterName("ansattNr")
            + @") AND (avvik_fradato <= " + DataHelper.GetParameterName("dato") + @") AND (avvik_tildato >= " + DataHelper.GetParameterName("dato1")
            + @" OR avvik_tildato is null)";

            try
            {
                // dato is bound twice, as dato and dato1, because the text uses two placeholder
                // names.
                IDataParameter[] dataParameters = {

                                                      DataHelper.GetParameter("AVVIKSTYPE_FAST_FRAVAER","A"),  
                                                      DataHelper.GetParameter("ansattNr",ansattNr),
                                                      DataHelper.GetParameter("dato",dato),
                                                      DataHelper.GetParameter("dato1",dato)
                                                      
                                                  };
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }

                while (reader.Read())
                {
                    PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader);
                    // The cargo takes the ansattNr argument instead of the reader's PositionId.
                    // Both are equal here, because the query filters on that number.
                    AnsattAvvikCargo ansatAvvCargo = new AnsattAvvikCargo(ansattNr, psReader.DeviationId, psReader.FromDate, psReader.ToDate,
                            psReader.DeviationType, psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                            psReader.ExternalId, psReader.GroupingGuid,psReader.DateType);
                    ansattesSykefravaer.Add(ansatAvvCargo);
                }
            }
            catch (DbException dbException)
            {
                CouldNotFetchDataException cfdEx;
                cfdEx = new CouldNotFetchDataException("Error occurred while retrieving the current absence of employee"
                    + ansattNr + "Error:" + dbException.Message, dbException);
                cfdEx.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw cfdEx;
            }
            catch (Exception e)
            {
                CouldNotFetchDataException cFEx;
                cFEx = new CouldNotFetchDataException("Error occurred while retrieving the current absence of employee" + ansattNr, e);
                cFEx.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw cFEx;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(ansattesSykefravaer);
            return ansattesSykefravaer;

        }
        
        public List<AnsattAvvikCargo> ListAvviksForPositions(List<long> positionIds, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, date, transaction });
            List<AnsattAvvikCargo> dataList = new List<AnsattAvvikCargo>();
            AnsattAvvikCargo aaCargo;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The position ids become an ansatt_nr IN condition that fills the {0} slot below.
            string liste = SQLHelper.ExpandInClause("ansatt_nr IN({0})", positionIds);

            // Returns deviations of any type that are in force on date for the listed positions:
            // started on or before date, and ending on or after it or open-ended. Example: for
            // date on day 10, a row from day 3 with no end is included, and a row ending on day 9
            // is not.
            string query = string.Format(@"SELECT * FROM ansatt_avvik WHERE avvik_fradato <= " + DataHelper.GetParameterName("date") +
                    " AND (avvik_tildato >= " + DataHelper.GetParameterName("date1") + " OR avvik_tildato IS NULL) AND ({0})", liste);
            try
            {
                // The same date is bound under two names because the text has two placeholders.
                IDataParameter[] dataParameters = {
                                DataHelper.GetParameter("date", date),
                                DataHelper.GetParameter("date1", date)
                                              };
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }

                while (reader.Read())
                {
                    PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader);
                    aaCargo = new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, 
                        psReader.DeviationType, psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred,
                        psReader.UseHourlyWageRule, psReader.ExternalId, psReader.GroupingGuid, psReader.DateType);
                    dataList.Add(aaCargo);
                }
            }
            catch (DbException dbException)
            {
                // The message carries no employee number, since the query spans a whole list of
                // positions.
                CouldNotFetchDataException cfdEx;
                cfdEx = new CouldNotFetchDataException("Getting employee Deviation failed for employees in the list. Error:"
                    + dbException.Message, dbException);
                cfdEx.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw cfdEx;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(dataList);
            return dataList;
        }

        /// <summary>
        /// Henter nyeste fradato for sykemelding i perioden
        /// </summary>
        /// <param name="positionsIdList">Posisjonene som skal sjekkes</param>
        /// <param name="sickleaveCodes">Liste med gyldige sykemeldingskoder</param>
        /// <param name="fromDate">Startdato i perioden det skal sjekkes for</param>
        /// <param name="toDate">Sluttdato i perioden det skal sjekkes for</param>
        /// <param name="transaction"></param>
        /// <returns>Nyeste fradato for sykemelding i perioden</returns>
        public DateTime FindDateOfNewestSykemeldingInPeriod(List<long> positionsIdList, List<int> sickleaveCodes, DateTime fromDate, DateTime toDate,
                                        ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{positionsIdList, sickleaveCodes, fromDate, toDate, transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            object value;
            // The ids and codes are joined with commas and written directly into the SQL text;
            // only the two period bounds are parameters.
            string positions = string.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            string sickLeaveCodesAsString = string.Join(",", Array.ConvertAll(sickleaveCodes.ToArray(), Convert.ToString));
            // MAX(avvik_fradato) over the matching rows gives the latest start date inside the
            // inclusive range fromDate to toDate. Example: rows starting on day 3 and day 8, with
            // a range of day 1 to day 10, give day 8.
            string query = string.Format(@"SELECT MAX(avvik_fradato) FROM ansatt_avvik WHERE ansatt_nr IN({0}) AND avviks_nr IN ({1}) AND avvik_fradato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate"), positions, sickLeaveCodesAsString);

            IDataParameter[] dataParameters ={
                                DataHelper.GetParameter("fromDate",fromDate),
                                DataHelper.GetParameter("toDate",toDate)
                                          };
            if (transaction == null)
            {
                value = dataHelper.ExecuteScalar(CommandType.Text, query, dataParameters);
            }
            else
            {
                value = dataHelper.ExecuteScalar(transaction, CommandType.Text, query,dataParameters);
            }
            // With no matching rows, MAX yields SQL NULL. Null2EmptyDateTime turns the scalar into
            // the DateTime that is returned, so callers get that helper's null result instead of
            // an exception.
            var result = DataHelper.Null2EmptyDateTime(value);
            Log.TraceExit(result);
            return result;
        }

        public DateTime FindDateOfOldestSykemeldingInPeriod(List<long> positionsIdList, List<int> sickLeaveCodes, DateTime fromDate, DateTime toDate,
                                        ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{positionsIdList, sickLeaveCodes, fromDate, toDate, transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            object value;
            string positions = string.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            // The codes are turned into text by Cargo.Kalender.Hjelper.ReturnerListeSomCSV, while
            // the position ids are joined here. Both end up inside IN (...) in the SQL text.
            string sickLeaveCodesAsString = Cargo.Kalender.Hjelper.ReturnerListeSomCSV(sickLeaveCodes);
            // This is the same filter as the newest-date query, but MIN gives the earliest start
            // inside the range. Example: rows starting on day 3 and day 8, with a range of day 1
            // to day 10, give day 3.
            string query = string.Format(@"SELECT MIN(avvik_fradato) FROM ansatt_avvik WHERE ansatt_nr IN({0}) AND avviks_nr IN ({1}) AND avvik_fradato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate"), positions, sickLeaveCodesAsString);

            IDataParameter[] dataParameters ={
                                DataHelper.GetParameter("fromDate",fromDate),
                                DataHelper.GetParameter("toDate",toDate)
                                          };
            if (transaction == null)
            {
                value = dataHelper.ExecuteScalar(CommandType.Text, query, dataParameters);
            }
            else
            {
                value = dataHelper.ExecuteScalar(transaction, CommandType.Text, query, dataParameters);
            }
            var result = DataHelper.Null2EmptyDateTime(value);
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns the start date of the deviation whose end date comes first within the range. It
        /// takes toDate before fromDate, the reverse of the two methods above, so positional
        /// arguments must follow that order.
        /// </summary>
        public DateTime FindDateOfOldestSykemeldingInPeriodByEndDate(List<long> positionsIdList,
            DateTime toDate, DateTime fromDate, List<int> sykemeldingsKoder, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionsIdList, toDate, fromDate, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string positions = string.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            string sickLeaveCodesAsString = Cargo.Kalender.Hjelper.ReturnerListeSomCSV(sykemeldingsKoder);
            // The subquery finds the earliest avvik_tildato among the matching rows whose end lies
            // in the range. The outer query then returns avvik_fradato of the rows that end on
            // that date. Example: rows ending on day 12 and day 15, with a range of day 10 to day
            // 20, select the row ending on day 12, and its start date is returned.
            string query = string.Format(@"SELECT avvik_fradato FROM ansatt_avvik WHERE ansatt_nr IN({0}) AND avvik_tildato BETWEEN " +
                                         DataHelper.GetParameterName("fromDate") + " AND " +
                                         DataHelper.GetParameterName("toDate") + " AND avviks_nr IN ({1}) AND avvik_tildato = " +
                                         "(SELECT MIN(avvik_tildato) FROM ansatt_avvik WHERE ansatt_nr IN({0}) AND avvik_tildato BETWEEN " +
                                         DataHelper.GetParameterName("fromDate1") + " AND " +
                                         DataHelper.GetParameterName("toDate1") + @" AND avviks_nr IN ({1}))",
               positions, sickLeaveCodesAsString);

            // The range is passed twice under distinct names, once for the outer query and once
            // for the subquery.
            IDataParameter[] dataParameters ={
                                DataHelper.GetParameter("fromDate",fromDate),
                                DataHelper.GetParameter("toDate",toDate),
                                DataHelper.GetParameter("fromDate1",fromDate),
                                DataHelper.GetParameter("toDate1",toDate),
                                                 };
            // The finished SQL text is written to the debug log, and the inlined ids and codes
            // appear in it.
            Log.Debug(query);
            DateTime result;
            if (transaction == null)
            {
                // ExecuteScalar returns the first column of the first row. If several rows share
                // the earliest end date, one of them is taken without a defined order. No row
                // gives NULL, which is converted as in the other Find methods.
                result = DataHelper.Null2EmptyDateTime(dataHelper.ExecuteScalar(CommandType.Text, query, dataParameters));
            }
            else
            {
                result = DataHelper.Null2EmptyDateTime(dataHelper.ExecuteScalar(transaction, CommandType.Text, query, dataParameters));
            }
            Log.TraceExit(result);

            return result;
        }


        public DateTime FindDateOfOldestOpenSykemeldingThatStartsBeforeDate(List<long> positionsIdList, DateTime startDato, List<int> sickLeaveCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionsIdList, startDato, sickLeaveCodes, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string positions = string.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            string sickLeaveCodesAsString = Cargo.Kalender.Hjelper.ReturnerListeSomCSV(sickLeaveCodes);
            // Looks only at open-ended rows, those with a null avvik_tildato, for the listed
            // positions and codes, and returns their earliest start. The placeholder is named "0"
            // and matches the single parameter below.
            string query = string.Format(@"SELECT MIN(avvik_fradato) FROM ansatt_avvik WHERE ansatt_nr IN({0}) AND avvik_tildato IS NULL and avvik_fradato<=" + DataHelper.GetParameterName("0") + @" AND avviks_nr IN ({1})",
               positions, sickLeaveCodesAsString);

            // The bound is the day before startDato, so with date-only values a row that starts on
            // startDato itself is excluded. Example: startDato on day 10 gives a bound of day 9;
            // open rows starting on day 9 or earlier count, and one starting on day 10 does not.
            IDataParameter[] dataParameters ={
                                DataHelper.GetParameter("0",startDato.AddDays(-1)),
                                                 };
            Log.Debug(query);
            DateTime result;
            if (transaction == null)
            {
                result = DataHelper.Null2EmptyDateTime(dataHelper.ExecuteScalar(CommandType.Text, query, dataParameters));
            }
            else
            {
                result = DataHelper.Null2EmptyDateTime(dataHelper.ExecuteScalar(transaction, CommandType.Text, query, dataParameters));
            }
            Log.TraceExit(result);

            return result;

        }


        public AnsattAvvikListe ListAvvikForAnsatteBetweenDates(DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { startDate, endDate, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            AnsattAvvikListe resultList = new AnsattAvvikListe();

            // This is an overlap test across all positions: a row matches when it starts no later
            // than endDate and ends no earlier than startDate. Comparing with NULL is never true,
            // so rows without avvik_tildato are not returned. Example: for a range of day 10 to
            // day 20, a row from day 18 to day 25 matches, and one starting on day 21 does not.
            string query = @"SELECT * FROM ansatt_avvik WHERE " + DataHelper.GetParameterName("endDate") + " >= avvik_fradato AND " +
                                            DataHelper.GetParameterName("startDate") + " <= avvik_tildato";
            // There is no catch block, so database errors propagate unwrapped; the finally block
            // still closes the reader.
            try
            {
                IDataParameter[] dataParameters = {
                                                      DataHelper.GetParameter("endDate", endDate),
                                                      DataHelper.GetParameter("startDate", startDate)
                                                  };
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }
                PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader);
                int i = 1;
                // Keys start at 1 and are incremented after each Add. The order is as returned,
                // since there is no ORDER BY.
                while (reader.Read())
                {
                    resultList.Add(i, new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, psReader.DeviationType,
                                                                            psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                                                                            psReader.ExternalId, psReader.GroupingGuid, psReader.DateType));
                    i++;
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(resultList);
            return resultList;
        }
        public AnsattAvvikListe ListAvvikForAnsattBetweenDates(DateTime startDate, DateTime endDate, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { startDate, endDate, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            AnsattAvvikListe resultList = new AnsattAvvikListe();

            // This is the same overlap test as the previous method, narrowed to one ansatt_nr
            // whose placeholder is named BigInt.
            string query = @"SELECT * FROM ansatt_avvik WHERE " + DataHelper.GetParameterName("endDate") + " >= avvik_fradato AND " +
                                            DataHelper.GetParameterName("startDate") + " <= avvik_tildato and ansatt_nr = " + DataHelper.GetParameterName("BigInt");
            try
            {
                IDataParameter[] dataParameters = {
                                                      DataHelper.GetParameter("endDate", endDate),
                                                      DataHelper.GetParameter("startDate", startDate),
                                                      DataHelper.GetParameter("BigInt",GeneralDbType.BigInt)
                                                  };
                // The third parameter is created with GeneralDbType.BigInt as its value argument
                // and then given positionId as its Value. This assignment must follow the array
                // creation, and it is what binds the position id to the query.
                dataParameters[2].Value = positionId;
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }
                PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader);
                int i = 1;
                while (reader.Read())
                {
                    resultList.Add(i, new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, psReader.DeviationType,
                                                                            psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                                                                            psReader.ExternalId, psReader.GroupingGuid, psReader.DateType));
                    i++;
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(resultList);
            return resultList;
        }

        public List<AnsattAvvikKalenderCargo> ListDeviationCalendarsForPositionsOnDates(List<long> positionList, List<DateTime> dateList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{positionList, dateList, transaction});
            var pkCalenderList = new List<AnsattAvvikKalenderCargo>();
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
          
            // A null or empty position list or date list returns an empty list at once, before any
            // SQL is built.
            if (positionList == null
                || positionList.Count == 0
                || dateList == null
                || dateList.Count == 0) {
                Log.TraceExit(pkCalenderList);
                return pkCalenderList;
            }


            // Reads ansatt_avvik_kalender, not ansatt_avvik, and filters on both an ansatt_nr list
            // and a dato list.
            string query = "SELECT * FROM ansatt_avvik_kalender WHERE ({0}) AND ({1})";
            try
            {
                // Both IN conditions come from ExpandInClause as text, and the command runs
                // without a parameter array.
                string clausePartPositionIds = SQLHelper.ExpandInClause("ansatt_nr IN ({0})",positionList);
                string clausePartDateList = SQLHelper.ExpandInClause("dato IN ({0})",dateList);
                string orgQuery = String.Format(query, clausePartPositionIds, clausePartDateList);

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, orgQuery);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, orgQuery);
                }

                while (reader.Read()) {

                    // PositionDeviationCalenderReader maps the current row, and five of its values
                    // build each AnsattAvvikKalenderCargo.
                    var pkCalReader = new PositionDeviationCalenderReader(reader);      
                    var pkCalCargo = new AnsattAvvikKalenderCargo(pkCalReader.PositionId,
                        pkCalReader.Dato, pkCalReader.MSchemeId,
                        pkCalReader.PSchemeId, pkCalReader.ComingFrom);
                    pkCalenderList.Add(pkCalCargo);
                }

                // The list is returned inside try, and the finally block still runs and closes the
                // reader.
                Log.TraceExit(pkCalenderList);
                return pkCalenderList;
            }
            catch(Exception e) {
                // Any exception is logged through TraceCatch and rethrown with "throw;", which
                // keeps the original stack trace. The exception is not wrapped.
                Log.TraceCatch("Failure listing deviation calendar entries for positions on dates",e);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// For angitt posisjon og dato, returnerer sykemelding eller permisjon.
        /// </summary>
        /// <returns>AnsattAvvikCargo med avviksdata. Null retuneres hvis ikke avvik eksisterer for posisjon på angitt dato.</returns>
        public AnsattAvvikCargo GetSickOrLeaveOfAbsenceOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, date, transaction });
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            AnsattAvvikCargo result = null;
            // The placeholders are written literally as @positionId and @date instead of through
            // GetParameterName, so they must match the names given to GetParameter below. AND
            // binds tighter than OR, so the filter reads: date within from and to, or started on
            // or before date with no end.
            string query = @"SELECT ansatt_nr, avviks_nr, avvik_fradato, avviks_type, avvik_tildato, avvik_verdi, avvik_flagg, overfort, fast_tilstedetid, external_id, grouping_id, date_type
                            FROM ansatt_avvik WHERE ansatt_nr=@positionId AND (@date BETWEEN avvik_fradato AND avvik_tildato OR avvik_fradato <= @date AND avvik_tildato IS NULL)";
            try
            {
                IDataParameter[] dataParameters ={
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("date", date)
                };

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }

                PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader);
                // Only the first row is read. If several deviations cover the date, the one
                // returned depends on database order, because there is no ORDER BY.
                if (reader.Read()) {
                    result = new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, psReader.DeviationType,
                                                                            psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                                                                            psReader.ExternalId, psReader.GroupingGuid, psReader.DateType);
                }


            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(result);
            return result;
        }

        public void SetExternalIdOnAvvik(AnsattAvvikCargo ansattAvvikCargo, string externalId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { ansattAvvikCargo, externalId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The transaction argument is passed through DataHelper.GetTransactionObject, and its
            // result decides which ExecuteReader overload runs.
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            // Changes only external_id, on the row that carries the cargo's key triple.
            string query = "UPDATE ansatt_avvik SET external_id = " + DataHelper.GetParameterName("externalId") + 
                " WHERE ansatt_nr = " + DataHelper.GetParameterName("AnsattNr") + 
                    " AND avvik_fradato = " + DataHelper.GetParameterName("FraDato") + 
                        " AND avviks_nr = " + DataHelper.GetParameterName("AvvikNr");
            try
            {
                IDataParameter[] dataParameters ={
                                                    DataHelper.GetParameter("externalId",externalId),
                                                    DataHelper.GetParameter("AnsattNr", ansattAvvikCargo.AnsattNr), 
                                                    DataHelper.GetParameter("FraDato", ansattAvvikCargo.FraDato), 
                                                    DataHelper.GetParameter("AvvikNr",ansattAvvikCargo.AvvikNr)
                                                };
                // The update runs through ExecuteReader, and the reader is only closed. No row
                // count is read, so unlike UpdateSickLeave a key that matches no row returns
                // normally. There is no catch, so database errors propagate.
                if (trans == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(trans, CommandType.Text, query, dataParameters);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Lista avvik for posisjon med minst en dags overlapp med given periode.
        /// </summary>
        public List<AnsattAvvikCargo> ListAnsattAvvikForPositionInDateRange(long positionId, DateTime startDate, DateTime endDate, ITransactionHelper transaction) {
            Log.TraceEntry(new {positionId, startDate, endDate, transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<AnsattAvvikCargo> result = new List<AnsattAvvikCargo>();
            // Returns rows for one position that overlap the range by at least one day: started on
            // or before endDate, and either open-ended or ending on or after startDate, sorted by
            // start. Example: for a range of day 5 to day 10, a row from day 1 to day 5 and an
            // open row from day 10 are included, and a row from day 11 is not.
            string query = "SELECT * FROM ansatt_avvik WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                           " AND avvik_fradato <= " + DataHelper.GetParameterName("endDate") +
                           " AND ( avvik_tildato is null or avvik_tildato >= " + DataHelper.GetParameterName("startDate") + " ) ORDER BY avvik_fradato";
            try {
                IDataParameter[] dataParameters = {
                                                    DataHelper.GetParameter("positionId", positionId),
                                                    DataHelper.GetParameter("endDate", endDate),
                                                    DataHelper.GetParameter("startDate", startDate)
                                                  };
                      
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, query, dataParameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParameters);
                }

                PositionSickLeaveReader psReader = new PositionSickLeaveReader(reader);
                // Here the loop advances through psReader.Read() instead of reader.Read(), and the
                // wrapper's properties are read after each advance.
                while (psReader.Read())
                {
                    AnsattAvvikCargo ansatAvvCargo = new AnsattAvvikCargo(psReader.PositionId, psReader.DeviationId, psReader.FromDate, psReader.ToDate, psReader.DeviationType,
                                                                            psReader.DeviationValue, psReader.DeviationFlag, psReader.Transferred, psReader.UseHourlyWageRule,
                                                                            psReader.ExternalId, psReader.GroupingGuid, psReader.DateType);

                    result.Add(ansatAvvCargo);
                }
            } finally {
                // There is no catch, so errors reach the caller; the reader is closed either way.
                if (reader != null) reader.Close();
            }
            Log.TraceExit(result);
            return result;

        }
    }
}
