/*
 * Reads and writes the rows that tie an employee or position number to related data: job periods,
 * calendars, pay groups, fixed overtime codes, free texts, supplements, AML setups and absence
 * export rows. Most methods build parameterised SQL by pairing DataHelper.GetParameterName
 * placeholders with DataHelper.GetParameter values. They then run it through a fresh IDataHelper,
 * either on its own or inside the caller's ITransactionHelper. List methods turn each result row
 * into a cargo object through a typed reader wrapper, delete methods return affected-row counts,
 * and insert methods return ExecuteNonQuery's count or a generated identity. The methods share no
 * instance state, so a delete-then-insert pair shares a transaction only when the caller passes
 * the same transaction to both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;
using Calmeria.DataAccess.Shared;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Varsling;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Kalender;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Kalender;

namespace Calmeria.DataAccess
{
    using Resources;
    public partial class AnsattSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Returns every free-text entry stored for one employee as (employee number, free-text id,
        /// text) triples, in the order the database returns them, because the query has no ORDER
        /// BY. An employee with no entries yields an empty list rather than null.
        /// </summary>
        public RelationValueList<int, string, string> ListAnsattFritekst(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            RelationValueList<int, string, string> rList;

            // A new helper is obtained on each call; nothing is cached between calls.
            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;

            // The parameter name "employeeId" must match the name passed to GetParameterName in
            // the SQL below, or the placeholder is left unbound.
            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("employeeId",employeeId)};

            // Concatenation only splices in the provider-specific placeholder name, never the
            // value itself, so the employee number travels as a bound parameter.
            string SqlStatement = @"Select "
                                  + " ansatt_nr,"
                                  + " fritekst_id,"
                                  + " ansatt_fritekst_tekst"
                                  + " from ansatt_fritekst where ansatt_nr =" + DataHelper.GetParameterName("employeeId");

            try
            {
                // With a null transaction the query runs through the helper's own overload;
                // otherwise it is issued on the caller's transaction, so it can see that
                // transaction's uncommitted changes.
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);

                // The wrapper is built once, before the loop, and its properties are read after
                // each Read, so they reflect whichever row the underlying reader currently points
                // at.
                EmployeeFreeTextReader reader = new EmployeeFreeTextReader(oReader);

				List<Triple<int, string, string>> rawResults = new List<Triple<int, string, string>>();

				// Each Read advances to the next row and returns false after the last one; zero
				// rows leaves rawResults empty.
				while (oReader.Read())
				{
					rawResults.Add(new Triple<int, string, string>(reader.EmployeeId, reader.FreeTextId, reader.EmployeeFreeText));
				}

				// rList is assigned only when the whole loop succeeds; any exception skips this
				// line, runs the finally block and propagates, so the TraceExit below never sees
				// an unassigned value.
				rList = new RelationValueList<int, string, string>(rawResults);
			}
            finally
            {
                // Closing in finally releases the reader and its connection resources even when
                // ExecuteReader's result is consumed only partly because of an exception.
                if (oReader != null) oReader.Close();
            }

            Log.TraceExit(rList);

            return rList;
        }

        /// <summary>
        /// Lists the job periods stored in ansatt_jobb for one employee number, ordered by
        /// jobb_fradato so the earliest period comes first. The result wraps a possibly empty list
        /// and is never null.
        /// </summary>
        public RelationCargoList<AnsattJobbCargo> ListAnsattJobb(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            List<AnsattJobbCargo> oCargo = new List<AnsattJobbCargo>();

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("ansattNr",ansattNr)};

            // SELECT * relies on PositionJobReader to locate the columns it needs, so adding
            // columns to ansatt_jobb does not by itself change what is read here.
            string SqlStatement = @"Select * from ansatt_jobb where ansatt_nr =" + DataHelper.GetParameterName("ansattNr") + " ORDER BY jobb_fradato";

            try
            {
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);

                PositionJobReader reader = new PositionJobReader(oReader);

                // Rows arrive sorted by from-date, and cargo objects are appended in that order,
                // so oCargo keeps the chronological order of the SQL.
                while (oReader.Read())
                {
                    AnsattJobbCargo cargo = new AnsattJobbCargo(reader.PositionId, reader.JobId, reader.JobFromDate, reader.JobToDate);
                    oCargo.Add(cargo);
                }
            }
            finally
            {
                if (oReader != null) oReader.Close();
            }

            // The list is wrapped only after the reader is closed, so a failure during reading
            // never produces a partial result.
            var rCargo = new RelationCargoList<AnsattJobbCargo>(oCargo);

            Log.TraceExit(rCargo);

            return rCargo;
        }

        /// <summary>
        /// Rewrites an existing ansatt_jobb row identified by the old values held in cargo, giving
        /// it new from and to dates and moving it to newPositionId. The cargo must still carry the
        /// row's current key values; if they no longer match, the UPDATE touches no rows, and the
        /// method reports nothing either way.
        /// </summary>
        public void UpdateAnsattJobbWithNewFromToDateAndPositionId(AnsattJobbCargo cargo, DateTime newFromDate, DateTime newToDate, long newPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction, newFromDate, newToDate, newPositionId });

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;

            // Seven parameters: three new values for the SET clause and four old values from cargo
            // for the WHERE clause. Both end dates pass through DataHelper.EmptyDateTime2Null
            // before binding.
            IDataParameter[] parameters = new IDataParameter[7] {
                DataHelper.GetParameter("newFromDate",newFromDate),
                DataHelper.GetParameter("newToDate",DataHelper.EmptyDateTime2Null(newToDate)),
                DataHelper.GetParameter("newPositionId",newPositionId),
                DataHelper.GetParameter("AnsattNr",cargo.AnsattNr),
                DataHelper.GetParameter("JobbNr",cargo.JobbNr),
                DataHelper.GetParameter("JobbFraDato",cargo.JobbFraDato),
                DataHelper.GetParameter("JobbTilDato",DataHelper.EmptyDateTime2Null(cargo.JobbTilDato))
                };

            // The final condition matches a row either when its stored jobb_tildato is NULL or
            // when it equals the cargo's end date. For example, an open-ended row with
            // jobb_tildato NULL matches regardless of what JobbTilDato is bound to, while a closed
            // row matches only on an equal date.
            string SqlStatement = 
                @"UPDATE 
                    ansatt_jobb 
                SET 
                    jobb_fradato = " + DataHelper.GetParameterName("newFromDate") + @",
                    jobb_tildato = " + DataHelper.GetParameterName("newToDate") + @",
                    ansatt_nr = " + DataHelper.GetParameterName("newPositionId") + @"
                WHERE 
                    ansatt_nr = " + DataHelper.GetParameterName("AnsattNr") + @"
                    AND jobb_nr = " + DataHelper.GetParameterName("JobbNr") + @" 
                    AND jobb_fradato = " + DataHelper.GetParameterName("JobbFraDato") + @" 
                    AND (jobb_tildato IS NULL OR jobb_tildato = " + DataHelper.GetParameterName("JobbTilDato") + @")";

            try
            {
                // The UPDATE is sent through ExecuteReader, so the method holds a reader only to
                // close it; no rows are read and the affected count is not returned.
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);
            }
            finally
            {
                if (oReader != null) oReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one ansatt_jobb row from the cargo's employee number, job number and from/to
        /// dates. Returns the count reported by ExecuteNonQuery.
        /// </summary>
        public int SaveNewAnsattJobb(AnsattJobbCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();

            // The end date passes through EmptyDateTime2Null, matching the treatment in the UPDATE
            // above, so inserted and updated rows store the end date the same way.
            IDataParameter[] parameters = new IDataParameter[4] {

                                                                    DataHelper.GetParameter("AnsattNr",cargo.AnsattNr),
                                                                    DataHelper.GetParameter("JobbNr",cargo.JobbNr),
                                                                    DataHelper.GetParameter("JobbFraDato",cargo.JobbFraDato),
                                                                    DataHelper.GetParameter("JobbTilDato",DataHelper.EmptyDateTime2Null(cargo.JobbTilDato))
                                                                };

            string SqlStatement = @"INSERT INTO ansatt_jobb (ansatt_nr,jobb_nr,jobb_fradato,jobb_tildato) VALUES ("
                                                             + DataHelper.GetParameterName("AnsattNr") + ","
                                                             + DataHelper.GetParameterName("JobbNr") + ","
                                                             + DataHelper.GetParameterName("JobbFraDato") + ","
                                                             + DataHelper.GetParameterName("JobbTilDato") + ")";

            try
            {
                // No reader is involved here, so there is no finally block; the insert either
                // returns its count or throws.
                int returnValue = transaction == null
                                  ? oDBHelper.ExecuteNonQuery(CommandType.Text, SqlStatement, parameters)
                                  : oDBHelper.ExecuteNonQuery(transaction, CommandType.Text, SqlStatement, parameters);

                Log.TraceExit(returnValue);

                return returnValue;
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown with "throw;", which keeps the original
                // stack trace for callers.
                Log.TraceCatch(e);
                throw;
            }
        }

        /// <summary>
        /// Deletes every ansatt_jobb row for the employee number and returns how many rows the
        /// statement affected.
        /// </summary>
        public int SlettAnsattJobb(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {ansattNr, transaction});

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("ansattNr",ansattNr)};

            string SqlStatement = @"Delete from ansatt_jobb where ansatt_nr =" + DataHelper.GetParameterName("ansattNr");

            try
            {
                // The DELETE runs through ExecuteReader; the reader exists only to report
                // RecordsAffected.
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);
            }
            finally
            {
                if (oReader != null) oReader.Close();
            }

            // RecordsAffected is read after Close; ADO.NET readers keep that property available
            // once closed. The null-conditional guards the case where no reader was returned.
            Log.TraceExit(oReader?.RecordsAffected);

            // With no reader there is no count to report, so the method returns 0 rather than
            // throwing.
            if (oReader == null) return 0;

            return oReader.RecordsAffected;
        }

        /// <summary>
        /// Inserts one ansatt_kalender row linking an employee number to a calendar number from a
        /// given date, and returns ExecuteNonQuery's count.
        /// </summary>
        public int NyAnsattKalender(long ansattNr, int kalenderNr, DateTime ansattKalenderFraDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {ansattNr, kalenderNr, ansattKalenderFraDato, transaction});
            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            int ReturnValue;

            string SqlStatement = @"INSERT INTO ansatt_kalender(ansatt_nr,kalender_nr,ansatt_kalender_fra_dato) VALUES("
                                  + DataHelper.GetParameterName("ansattNr") + ","
                                  + DataHelper.GetParameterName("kalenderNr") + ","
                                  + DataHelper.GetParameterName("ansattKalenderFraDato") + ")";

            // The from-date passes through DataHelper.EmptyDateTime2Null1900, a different
            // conversion from the EmptyDateTime2Null used for the job end dates above.
            IDataParameter[] parameters = new IDataParameter[3] {
                DataHelper.GetParameter("ansattNr",ansattNr),
                DataHelper.GetParameter("kalenderNr",kalenderNr),
                DataHelper.GetParameter("ansattKalenderFraDato",DataHelper.EmptyDateTime2Null1900(ansattKalenderFraDato))
            };

            // There is no try block, so any database exception propagates unlogged straight to the
            // caller.
            ReturnValue = transaction == null
                          ? oDBHelper.ExecuteNonQuery(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteNonQuery(transaction, CommandType.Text, SqlStatement, parameters);

            Log.TraceExit(ReturnValue);

            return ReturnValue;
        }

        /// <summary>
        /// Deletes all ansatt_kalender rows for the employee number and returns the affected count,
        /// or 0 when no reader was obtained.
        /// </summary>
        public int SlettAnsattKalender(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {ansattNr, transaction});

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;
            int nReturn = 0;

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("ansattNr",ansattNr)};

            string SqlStatement = @"Delete from ansatt_kalender where ansatt_nr =" + DataHelper.GetParameterName("ansattNr");

            try
            {
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);
            }
            finally
            {
                if (oReader != null)
                {
                    // Unlike SlettAnsattJobb, the count is captured inside finally, before Close,
                    // and stored in nReturn so the return path does not touch the closed reader.
                    nReturn = oReader.RecordsAffected;
                    oReader.Close();
                }
            }

            Log.TraceExit(nReturn);

            return nReturn;
        }

        /// <summary>
        /// Inserts one employee_aml_setup row. Unlike the rest of this class, it goes through
        /// DapperHelper, with explicit @ placeholders instead of GetParameterName.
        /// </summary>
        [Log]
        public void NewEmployeeAMLSetup(int employeeId, int amlSetupId, DateTime fromDate, DateTime? toDate, ITransactionHelper transaction)
        {
            // The anonymous object's property names become Dapper's parameter names, so they must
            // match the @ placeholders exactly. A null toDate is sent as a database NULL.
            DapperHelper.Execute(@"INSERT INTO employee_aml_setup(employee_id, aml_setup_id, from_date, to_date)
                VALUES(@employeeId, @amlSetupId, @fromDate, @toDate)",
                new { employeeId, amlSetupId, fromDate, toDate },
                transaction);
        }

        /// <summary>
        /// Deletes all employee_aml_setup rows for the employee id and returns the affected count
        /// captured before the reader is closed, or 0 if no reader was obtained.
        /// </summary>
        public int DeleteEmployeeAMLSetups(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;
            int nReturn = 0;

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("employeeId",employeeId)};

            string SqlStatement = @"Delete from employee_aml_setup where employee_id=" + DataHelper.GetParameterName("employeeId");

            try
            {
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);
            }
            finally
            {
                if (oReader != null)
                {
                    nReturn = oReader.RecordsAffected;
                    oReader.Close();
                }
            }

            Log.TraceExit(nReturn);

            return nReturn;
        }

        /// <summary>
        /// Deletes the frav_eksport rows whose ansatt_nr equals positionId. The value named
        /// positionId is compared against the ansatt_nr column, so callers pass the same number the
        /// other methods call ansattNr.
        /// </summary>
        public void DeleteFravEksport(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();

            string SqlStatement = @"DELETE FROM frav_eksport WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId");

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("positionId", positionId)
            };

            try
            {
                // The result of ExecuteNonQuery is discarded; the method reports success only by
                // not throwing.
                if (transaction == null)
                {
                    oDBHelper.ExecuteNonQuery(CommandType.Text, SqlStatement, parameters);
                }
                else
                {
                    oDBHelper.ExecuteNonQuery(transaction, CommandType.Text, SqlStatement, parameters);
                }
            }
            catch (Exception exception)
            {
                // Any failure is rewrapped as CouldNotDeleteDataException with the original as its
                // inner exception and the position number in the message. TraceExit is then
                // skipped, because the throw leaves the method.
                CouldNotDeleteDataException wte = new CouldNotDeleteDataException(String.Format("Failed to delete frav_eksport for the selected employee: {0}", positionId), exception);
                // ResourceName carries a resource key for a localised message, so callers can show
                // text other than the English message above.
                wte.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw wte;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one ansatt_lonnsgruppe row linking an employee number to a pay group number from
        /// a given date, and returns ExecuteNonQuery's count.
        /// </summary>
        public int NyAnsattLonnsgruppe(long ansattNr, int lonnsgruppeNr, DateTime ansattLonnsgruppeFraDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, lonnsgruppeNr, ansattLonnsgruppeFraDato, transaction });

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            int ReturnValue;

            string SqlStatement = @"INSERT INTO ansatt_lonnsgruppe(ansatt_nr,lonnsgruppe_nr,ansatt_lonnsgruppe_fra_dato) VALUES("
                                  + DataHelper.GetParameterName("ansattNr") + ","
                                  + DataHelper.GetParameterName("lonnsgruppeNr") + ","
                                  + DataHelper.GetParameterName("ansattLonnsgruppeFraDato") + ")";

            // The from-date is converted with EmptyDateTime2Null1900, the same conversion
            // NyAnsattKalender uses for its from-date.
            IDataParameter[] parameters = new IDataParameter[3] {
                DataHelper.GetParameter("ansattNr",ansattNr),
                DataHelper.GetParameter("lonnsgruppeNr",lonnsgruppeNr),
                DataHelper.GetParameter("ansattLonnsgruppeFraDato",DataHelper.EmptyDateTime2Null1900(ansattLonnsgruppeFraDato))
            };

            ReturnValue = transaction == null
                          ? oDBHelper.ExecuteNonQuery(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteNonQuery(transaction, CommandType.Text, SqlStatement, parameters);

            Log.TraceExit(ReturnValue);

            return ReturnValue;
        }

        /// <summary>
        /// Deletes all ansatt_lonnsgruppe rows for the employee number and returns RecordsAffected
        /// read after Close, or 0 when no reader was obtained.
        /// </summary>
        public int SlettAnsattLonnsgruppe(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, transaction });

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("ansattNr",ansattNr)};

            string SqlStatement = @"Delete from ansatt_lonnsgruppe where ansatt_nr =" + DataHelper.GetParameterName("ansattNr");

            try
            {
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);
            }
            finally
            {
                if (oReader != null) oReader.Close();
            }

            Log.TraceExit(oReader?.RecordsAffected);

            if (oReader == null) return 0;

            return oReader.RecordsAffected;
        }

        /// <summary>
        /// Lists the fixed overtime codes for one employee number, ordered by
        /// fast_overtidskode_fra_dato. Each row becomes a cargo holding position id, overtime code
        /// id, from-date and the zone flag.
        /// </summary>
        public RelationCargoList<FastOvertidsKodeCargo> ListFastOvertidskode(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {ansattNr, transaction});

            List<FastOvertidsKodeCargo> oCargo = new List<FastOvertidsKodeCargo>();

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("ansattNr",ansattNr)};

            // The ORDER BY makes the earliest code come first, so callers can scan forward to find
            // the code in force at a date.
            string SqlStatement = @"Select * from fast_overtidskode where ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + @" ORDER BY fast_overtidskode_fra_dato";

            try
            {
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);

                FixedOvertimeCodeReader reader = new FixedOvertimeCodeReader(oReader);

                while (oReader.Read())
                {
                    FastOvertidsKodeCargo cargo = new FastOvertidsKodeCargo(reader.PositionId, reader.OvertimeCodeId,
                        reader.FixedOvertimeCodeFromDate, reader.AppliesToZone);
                    oCargo.Add(cargo);
                }
            }
            finally
            {
                if (oReader != null) oReader.Close();
            }

            var rCargo = new RelationCargoList<FastOvertidsKodeCargo>(oCargo);

            Log.TraceExit(rCargo);

            return rCargo;
        }

        /// <summary>
        /// Loads every row of fast_overtidskode and groups the rows into lists keyed by position
        /// id. For example, rows (7, fromDate 2), (3, fromDate 5), (7, fromDate 9) in date order
        /// yield {7: [2, 9], 3: [5]}, and each list stays in from-date order.
        /// </summary>
        public Dictionary<long, List<FastOvertidsKodeCargo>> ListAllPositionsDefaultOvertimeCodes(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var rCargo = new Dictionary<long, List<FastOvertidsKodeCargo>>();
            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;
            // There is no WHERE clause and therefore no parameters, which is why the parameterless
            // ExecuteReader overloads are used.
            string SqlStatement = @"Select * from fast_overtidskode ORDER BY fast_overtidskode_fra_dato";

            try
            {
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement);

                FixedOvertimeCodeReader reader = new FixedOvertimeCodeReader(oReader);

                while (oReader.Read())
                {
                    // A position's list is created the first time one of its rows appears; later
                    // rows for that position are appended to the same list.
                    if (!rCargo.ContainsKey(reader.PositionId))
                    {
                        rCargo.Add(reader.PositionId, new List<FastOvertidsKodeCargo>());
                    }
                    FastOvertidsKodeCargo cargo = new FastOvertidsKodeCargo(reader.PositionId, reader.OvertimeCodeId,
                        reader.FixedOvertimeCodeFromDate, reader.AppliesToZone);
                    rCargo[reader.PositionId].Add(cargo);
                }

                // Tracing and returning happen inside try, so the finally block still closes the
                // reader after the return value is chosen.
                Log.TraceExit(rCargo);

                return rCargo;
            }
            finally
            {
                if (oReader != null)
                {
                    oReader.Close();
                }
            }
        }

        /// <summary>
        /// Inserts one fast_overtidskode row from the cargo and returns ExecuteNonQuery's count.
        /// </summary>
        public int NyFastOvertidskode(FastOvertidsKodeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            int ReturnValue;

            string SqlStatement = @"insert into fast_overtidskode(overtidskode_nr,ansatt_nr,fast_overtidskode_fra_dato,gjelder_sone) values ("
                                  + DataHelper.GetParameterName("OvertidskodeNr") + ","
                                  + DataHelper.GetParameterName("AnsattNr") + ","
                                  + DataHelper.GetParameterName("OvertidsKodeFraDato") + ","
                                  + DataHelper.GetParameterName("GjelderSone") + ")";

            // The array size is inferred from its four elements. The from-date goes through
            // EmptyDateTime2Null1900 and the zone value through IntMin2One before binding.
            IDataParameter[] parameters = new IDataParameter[] {
                                                                   DataHelper.GetParameter("OvertidskodeNr",cargo.OvertidskodeNr),
                                                                   DataHelper.GetParameter("AnsattNr",cargo.AnsattNr),
                                                                   DataHelper.GetParameter("OvertidsKodeFraDato",DataHelper.EmptyDateTime2Null1900(cargo.OvertidsKodeFraDato)),
                                                                   DataHelper.GetParameter("GjelderSone",DataHelper.IntMin2One(cargo.GjelderSone))};

            ReturnValue = transaction == null
                          ? oDBHelper.ExecuteNonQuery(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteNonQuery(transaction, CommandType.Text, SqlStatement, parameters);

            Log.TraceExit(ReturnValue);

            return ReturnValue;
        }

        /// <summary>
        /// Deletes all fast_overtidskode rows for the employee number and returns the affected
        /// count, captured before Close, or 0 if no reader was obtained.
        /// </summary>
        public int SlettFastOvertidskode(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {ansattNr, transaction});

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;
            int nReturn = 0;

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("ansattNr",ansattNr)};

            string SqlStatement = @"Delete from fast_overtidskode where ansatt_nr =" + DataHelper.GetParameterName("ansattNr");

            try
            {
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);
            }
            finally
            {
                if (oReader != null)
                {
                    nReturn = oReader.RecordsAffected;
                    oReader.Close();
                }
            }

            Log.TraceExit(nReturn);

            return nReturn;
        }

        /// <summary>
        /// Inserts one ansatt_fritekst row and returns ExecuteNonQuery's count. The text passes
        /// through EmptyString2Null before binding, while fritekstId is bound as given.
        /// </summary>
        public int NyAnsattFritekst(int employeeId, string fritekstId, string ansattFritekstTekst,
                                          ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, fritekstId, ansattFritekstTekst, transaction });
            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            int ReturnValue;

            string SqlStatement = @"INSERT INTO ansatt_fritekst(ansatt_nr,fritekst_id,ansatt_fritekst_tekst) VALUES("
                                  + DataHelper.GetParameterName("employeeId") + ","
                                  + DataHelper.GetParameterName("fritekstId") + ","
                                  + DataHelper.GetParameterName("ansattFritekstTekst") + ")";

            IDataParameter[] parameters = new IDataParameter[3] {
                DataHelper.GetParameter("employeeId",employeeId),
                DataHelper.GetParameter("fritekstId",fritekstId),
                DataHelper.GetParameter("ansattFritekstTekst",DataHelper.EmptyString2Null(ansattFritekstTekst))
            };

            ReturnValue = transaction == null
                          ? oDBHelper.ExecuteNonQuery(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteNonQuery(transaction, CommandType.Text, SqlStatement, parameters);

            Log.TraceExit(ReturnValue);

            return ReturnValue;
        }

        /// <summary>
        /// Inserts an ansatt_tillegg row and returns the identity value the database generated for
        /// it, not a row count.
        /// </summary>
        public int SaveNewAnsattTillegg(AnsattTilleggCargo atCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {atCargo,  transaction });

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();

            // A SELECT that assigns SCOPE_IDENTITY() to the output parameter follows the INSERT in
            // the same batch. SCOPE_IDENTITY is limited to the current scope, so identities
            // generated by triggers on other tables do not leak into the result.
            string SqlStatement = @"INSERT INTO ansatt_tillegg(ansatt_nr,kategori_nr,prosentverdi,beregnings_kategori,fra_dato,til_dato,monstring,ksted,produksjon) VALUES("
                                  + DataHelper.GetParameterName("AnsattNr") + ","
                                  + DataHelper.GetParameterName("KategoriNr") + ","
                                  + DataHelper.GetParameterName("Prosentverdi") + ","
                                  + DataHelper.GetParameterName("BeregningsKategori") + ","
                                  + DataHelper.GetParameterName("FraDato") + ","
                                  + DataHelper.GetParameterName("TilDato") + ","
                                  + DataHelper.GetParameterName("Monstring") + ","
                                  + DataHelper.GetParameterName("Ksted") + ","
                                  + DataHelper.GetParameterName("Produksjon")
                                  + @") SELECT " + DataHelper.GetParameterName("output") + "=SCOPE_IDENTITY()";

            // The three flags are converted with Bool2Int, and the tenth parameter is a four-byte
            // int output that receives the new identity. TilDato goes through EmptyDateTime2Null,
            // but FraDato is bound unchanged.
            IDataParameter[] parameters = new IDataParameter[10] {
                DataHelper.GetParameter("AnsattNr",atCargo.AnsattNr),
                DataHelper.GetParameter("KategoriNr",atCargo.KategoriNr),
                DataHelper.GetParameter("Prosentverdi",atCargo.Prosentverdi),
                DataHelper.GetParameter("BeregningsKategori",atCargo.BeregningsKategori),
                DataHelper.GetParameter("FraDato",atCargo.FraDato), 
                DataHelper.GetParameter("TilDato",DataHelper.EmptyDateTime2Null(atCargo.TilDato)),
                DataHelper.GetParameter("Monstring",DataHelper.Bool2Int(atCargo.Monstring)),
                DataHelper.GetParameter("Ksted",DataHelper.Bool2Int(atCargo.Ksted)),
                DataHelper.GetParameter("Produksjon",DataHelper.Bool2Int(atCargo.Produksjon)),
												DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)
            };

            try
            {
                if (transaction == null)
                {
                    oDBHelper.ExecuteNonQuery(CommandType.Text, SqlStatement, parameters);
                }
                else
                {
                    oDBHelper.ExecuteNonQuery(transaction, CommandType.Text, SqlStatement, parameters);
                }

                // Index 9 is the output parameter only while it stays last in the array; inserting
                // or reordering parameters would make this cast read the wrong value.
                int retVal = (int) parameters[9].Value;

                Log.TraceExit(retVal);

                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
        }

        /// <summary>
        /// Deletes every ansatt_fritekst row for the employee number and returns RecordsAffected
        /// read after Close, or 0 when no reader was obtained.
        /// </summary>
        public int SlettAnsattFritekst(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {ansattNr,  transaction});

            IDataHelper oDBHelper = DataHelper.GetDataHelperObject();
            IDataReader oReader = null;

            IDataParameter[] parameters = new IDataParameter[1] {
                DataHelper.GetParameter("ansattNr",ansattNr)};

            string SqlStatement = @"Delete from ansatt_fritekst where ansatt_nr =" + DataHelper.GetParameterName("ansattNr");

            try
            {
                oReader = transaction == null
                          ? oDBHelper.ExecuteReader(CommandType.Text, SqlStatement, parameters)
                          : oDBHelper.ExecuteReader(transaction, CommandType.Text, SqlStatement, parameters);
            }
            finally
            {
                if (oReader != null) oReader.Close();
            }

            // As in SlettAnsattJobb, the count comes from the closed reader, and the null check
            // below returns 0 when there is no reader.
            Log.TraceExit(oReader?.RecordsAffected);

            if (oReader == null) return 0;

            return oReader.RecordsAffected;
        }
    }
}
