/*
 * Reads and writes per-employee day rows in ansatt_dato, per-employee day-and-job rows in
 * ansatt_dato_jobb, and FE stamping rows from stemplinger. Each method gets an IDataHelper from
 * DataHelper and builds SQL whose placeholders come from DataHelper.GetParameterName. It then runs
 * that SQL on its own when the transaction argument is null, or inside the caller's transaction
 * otherwise. Reads wrap the IDataReader in a typed reader object and copy each row into a cargo
 * constructor. Bulk inserts hand a column list and a per-item value mapper to BatchInsert.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using System;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess
{
    public partial class RegistreringSqlDB : AbstractDataAccess
    {
        #region Public methods
        /// <summary>
        /// Lister opp alle AnsattDatoCargo for positionId og datoene som ligger i listOfDates
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="listOfDates"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<AnsattDatoCargo> ListAnsattDatoCargosForPositionOnDatesInList(long positionId, List<DateTime> listOfDates, ITransactionHelper transaction)
        {
            // Entry is traced with every argument; the matching TraceExit runs only when the read
            // succeeds, because a failure leaves through the rethrow in the catch block.
            Log.TraceEntry(positionId, listOfDates, transaction);

            // SQLHelper.ExpandInClause turns the list of dates into the dato filter text that
            // replaces {0} in the statement below, while the employee number stays a bound
            // parameter.
            string datesLongFormat = SQLHelper.ExpandInClause("dato IN ({0})", listOfDates);
            // The + concatenation is evaluated before String.Format, so Format receives the whole
            // statement with the employee placeholder already in place and only fills the ({0})
            // slot with the date filter; ORDER BY dato makes the returned list ascending by date.
            string sql = String.Format(@"SELECT ansatt_nr,dato,periode_nr,ansatt_dato_berkode,ansatt_dato_siste_ot_kode,ansatt_dato_siste_frv_kode,ansatt_dato_siste_jobb_nr,ansatt_dato_mskjema,
            ansatt_dato_pskjema,ansatt_dato_korr_mskjema,ansatt_dato_korr_pskjema,ansatt_dato_rest_sumtid,ansatt_dato_godkjent,ansatt_dato_godkjent_av,ansatt_dato_godkjent_dato,siste_frv_kode_type,ansatt_dato_berfra,ansatt_dato_fordelt_ferdig,ansatt_dato_siste_ksted,prod_overfort,lonn_overfort,frav_overfort,
            overfortav,overfortdato,aml_is_calculated FROM ansatt_dato WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND ({0}) Order by dato", datesLongFormat);

            List<AnsattDatoCargo> list = new List<AnsattDatoCargo>();

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // Only the employee number is bound as a parameter here; the dates reach the database
            // through the expanded filter text, not through this array.
            IDataParameter[] parameter = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };
            IDataReader datareader = null;

            try
            {
                
                // A null transaction runs the query on its own; otherwise the read is issued
                // through the caller's transaction so it takes part in the same unit of work.
                datareader = transaction == null ?
                    dataHelperObject.ExecuteReader(CommandType.Text, sql, parameter) :
                    dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameter);

                // The wrapper is built once over the data reader and its properties are read
                // inside the loop after each Read, so it must exist before the loop and be used
                // only after Read returns true.
                AnsattDatoReader reader = new AnsattDatoReader(datareader);

                while (datareader.Read())
                {
                    // Each row becomes a new AnsattDatoCargo with the column values passed by
                    // position, so the argument order must match the constructor's parameter order
                    // exactly.
                    AnsattDatoCargo cargo = new AnsattDatoCargo(reader.AnsattNr, reader.Dato, reader.PeriodeNr, reader.BerKode, reader.SisteOtKode,
                    reader.SisteFravaerKode, reader.SisteJobbNr, reader.MSkjema, reader.PSkjema, reader.KorrMskjema, reader.KorrPskjema, reader.RestSumTid, reader.Godkjent,
                    reader.GodkjentAv, reader.GodkjentDato, reader.BerFra, reader.FordeltFerdig, reader.SisteKsted, reader.ProdOverfort, reader.LonnOverfort,
                    reader.FravOverfort, reader.OverfortAv, reader.OverfortDato, reader.AmlIsCalculated);

                    list.Add(cargo);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, database or otherwise, is logged together with the employee
                // number.
                Log.TraceCatch(String.Format("Failure listing ansatt dato cargos for positionid {0} on dates in list", positionId), ex);
                // A bare throw rethrows the same exception object with its original stack trace,
                // so callers see the underlying error type rather than a wrapper.
                throw;
            }
            finally
            {
                // Disposing in finally releases the reader on both success and failure; the null
                // check covers the case where ExecuteReader threw before anything was assigned.
                if (datareader != null)
                {
                    datareader.Dispose();
                }
            }
            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Henter alle AnsattDatoJobbCargo objektene fra Sql Serveren som ligger mellom fromDate og toDate,
        /// og returnerer dem som en AnsattDatoJobbListe
        /// </summary>
        /// <param name="positionId">Ansatt ID</param>
        /// <param name="jobbNr">Jobb kode</param>
        /// <param name="fromDate">Fra dato</param>
        /// <param name="toDate">Til dato</param>
        /// <param name="transaction">Transaksjon</param>
        /// <returns>Alle AnsattDatoJobbCargo objektene som ligger mellom fromDate og toDate.</returns>
        public AnsattDatoJobbListe ListAnsattDatoJobb(long positionId, long jobbNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, jobbNr, fromDate, toDate, transaction);

            // Henter alle AnsattDatoJobbCargo for een gitt periode og ansattnr fra Sql Serveren, og returnerer dem som en AnsattDatoJobbListe.
            IDataReader datareader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            // BETWEEN includes both ends, so rows dated exactly fromDate or toDate are returned;
            // if fromDate is later than toDate the filter matches nothing and an empty list comes
            // back.
            string sql = "SELECT * FROM ansatt_dato_jobb WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId")
                        + " AND jobb_nr = " + DataHelper.GetParameterName("jobbNr")
                        + " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate")
                        + " AND " + DataHelper.GetParameterName("toDate") + " ";

            try
            {
                // Parameter names here must match the placeholder names used when the SQL text was
                // built above.
                IDataParameter[] parameter = new IDataParameter[]
                                                    {
                                                        DataHelper.GetParameter("positionId", positionId),
                                                        DataHelper.GetParameter("jobbNr", jobbNr),
                                                        DataHelper.GetParameter("fromDate", fromDate),
                                                        DataHelper.GetParameter("toDate", toDate)
                };

                datareader = transaction == null ?
                            dataHelperObject.ExecuteReader(CommandType.Text, sql, parameter) :
                            dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameter);

                // The typed reader is created before the loop and reads the current row of the
                // data reader on each pass.
                AnsattDatoJobbReader reader = new AnsattDatoJobbReader(datareader);

                // Henter ut all data fra databasen og lagrer i objektene og legger de i listen 'idCargoList'
                AnsattDatoJobbListe idCargoList = new AnsattDatoJobbListe();
                // Keys in the returned list are 1-based positions in read order, not database
                // values; the statement has no ORDER BY, so which row gets which key follows the
                // order the database returns. With no rows the list stays empty.
                int rowCount = 1;

                while (datareader.Read())
                {
                    AnsattDatoJobbCargo cargo = new AnsattDatoJobbCargo(reader.AnsattNr, reader.Dato, reader.JobbNr,
                        reader.Avsluttet, reader.Godkjent, reader.JobbKommerFra);

                    idCargoList.Add(rowCount, cargo);
                    rowCount += 1;
                }
                // Exit is traced and the list returned from inside the try block; the finally
                // block still closes the reader after this return.
                Log.TraceExit(idCargoList);
                return idCargoList;
            }
            catch (System.Data.Common.DbException e)
            {
                // Only DbException is wrapped, with the employee ID in the message and the
                // original as inner exception; any other exception passes through unwrapped.
                throw new CouldNotFetchDataException("Feil oppsto under henting av ansattdatojobbliste til ansatt med ansatt ID=" + positionId, e);
            }
            finally
            {
                if (datareader != null)
                {
                    // Close in finally runs on every exit path, including the normal return inside
                    // the try block.
                    datareader.Close();
                }
            }
        }

        /// <summary>
        /// Sletter ansatt_dato_jobb med jobb_nr over 0 når det ikke finnes noe daglig_resultat for ansatt og dato
        /// </summary>
        /// <param name="positionId">Ansatt ID</param>
        /// <param name="date">Dato</param>
        /// <param name="transaction">Transaksjon</param>
        public void SlettAnsattDatoJobbJobber(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Slett jobber for dagen og ansatt når det ikke finnes daglig_resultat for dagen og ansatt
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // The DELETE removes that employee's rows for the date with jobb_nr above 0 only when
            // daglig_resultat has no row with jobb_nr above 0 for the same employee and date. If
            // even one such result exists, nothing is deleted, and rows with jobb_nr of 0 or below
            // are never touched. For example, with jobs 3 and 7 on the day and a daily result for
            // job 3, neither row is removed.
            string sqlString =
                "DELETE FROM ansatt_dato_jobb WHERE " +
                "(ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                " AND jobb_nr > 0 AND dato = " + DataHelper.GetParameterName("date") +
                ") AND NOT EXISTS (SELECT * FROM daglig_resultat " +
                " WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") +
                " AND jobb_nr > 0 AND dato = " + DataHelper.GetParameterName("date1") + ")";

            try
            {
                // The same employee number and date are bound twice under distinct names, one pair
                // for the outer condition and one for the NOT EXISTS subquery.
                IDataParameter[] parameter = new IDataParameter[]
                                                    {
                                                        DataHelper.GetParameter("positionId", positionId), 
                                                        DataHelper.GetParameter("date", date),                             
                                                        DataHelper.GetParameter("positionId1", positionId), 
                                                        DataHelper.GetParameter("date1", date), 
                };

                // No rows affected is not an error here; the statement simply deletes nothing.
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, sqlString, parameter);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, sqlString, parameter);
                }
            }
            catch (System.Data.Common.DbException e)
            {
                // Only DbException is wrapped; the message carries the employee number and the
                // date in long date format.
                throw new CouldNotDeleteDataException("Sletting av ansattdatojobb-jobber feilet ansatt nr:" + positionId + " dato: " + date.ToLongDateString(), e);
            }

            // Exit is traced only after a successful delete, since a wrapped exception leaves
            // before this line.
            Log.TraceExit();
        }

        /// <summary>
        /// Henter alle registreringene til med stempling type FE for ansatt person i prosess siste jobb i run
        /// </summary>
        /// <param name="fromDate">Fra dato</param>
        /// <param name="toDate">Til dato</param>
        /// <param name="prosessNr"></param>
        /// <param name="transaction">Transaksjon</param>
        /// <returns>Registreringene til med stempling type FE for ansatt person i prosess siste jobb i run</returns>
        public GeneriskIdOgCargoListe<long, RegistreringCargo> ListSisteByttJobbRegistreringPerPerson(DateTime fromDate, DateTime toDate, string prosessNr, ITransactionHelper transaction)
        {
            // Entry is traced with the period, the process number and the transaction.
            Log.TraceEntry(fromDate, toDate, prosessNr, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader datareader = null;
            // Henter siste FE-stempling per ansatt for en gitt periode og prosess fra databasen
            string stringSQL = "select * from stemplinger s where s.stempling_type = 'FE' AND s.stemp_dato_tid between " + DataHelper.GetParameterName("fromDate")
                + " AND " + DataHelper.GetParameterName("toDate")
                + " AND s.stemp_pfelt2 = " + DataHelper.GetParameterName("prosessNr") + " AND s.stemp_dato_tid = (select max(stemp_dato_tid) from stemplinger s2 "
                + "where s.ansatt_nr = s2.ansatt_nr and s2.stemp_dato_tid between " + DataHelper.GetParameterName("fromDate1") + " AND " + DataHelper.GetParameterName("toDate1")
                + ") order by dato, stemp_pfelt2";

            try
            {
                // The outer query keeps FE rows in the range whose stemp_pfelt2 equals prosessNr.
                // The correlated subquery takes the latest stemp_dato_tid over all of the same
                // employee's stampings in the range, with no type or process filter. An employee
                // is returned only when an FE stamping of that process is their latest stamping of
                // any kind in the range. Rows tied on that time all come back. fromDate and toDate
                // are bound a second time under new names for the subquery.
                IDataParameter[] paramArray = new IDataParameter[]
				                        {
					                        DataHelper.GetParameter("fromDate", fromDate),
					                        DataHelper.GetParameter("toDate", toDate),
                                            DataHelper.GetParameter("prosessNr", prosessNr),
					                        DataHelper.GetParameter("fromDate1", fromDate),
					                        DataHelper.GetParameter("toDate1", toDate)
				                        };

                // Same choice as the other readers: standalone when no transaction is given,
                // otherwise through the caller's transaction.
                datareader = transaction == null ?
                             dataHelperObject.ExecuteReader(CommandType.Text, stringSQL, paramArray) :
                             dataHelperObject.ExecuteReader(transaction, CommandType.Text, stringSQL, paramArray);

                // Henter ut all data fra databasen og lagrer i objektet RegistreringCargo og legger det i GeneriskIdOgCargoListe
                RegistreringReader reader = null;

                // Cargos are keyed by Sekvensnummer; Dictionary.Add throws ArgumentException if
                // two rows share a sequence number, and nothing here catches it, so the call fails
                // after the finally block closes the reader.
                var dictList = new Dictionary<long, RegistreringCargo>();
                while (datareader.Read())
                {
                    // The reader wrapper is created lazily on the first row, so when the query
                    // returns nothing no RegistreringReader is built and an empty list is
                    // returned.
                    if (reader == null)
                        reader = new RegistreringReader(datareader);

                    // All row values are passed to the RegistreringCargo constructor by position,
                    // so their order must match that constructor's parameters.
                    RegistreringCargo cargo = new RegistreringCargo(reader.Sekvensnummer, reader.AnsattNr,
                        reader.Dato, reader.Tid, reader.StempVersjon,
                        reader.Flagg, reader.StemplingErrorKode, reader.BpaMode, reader.StemplingType,
                        reader.BpaCi, reader.BrukerId, reader.Opprettet,
                        reader.StempKode, reader.StempPfelt1, reader.StempPfelt2, reader.StempPfelt3,
                        reader.StempPfelt4, reader.StempPfelt5, reader.StempSkiftNr, reader.StempDelNr,
                        reader.StempDelAntall, reader.StempAntall, reader.StempVrak, reader.Terminal,
                        reader.StempFravaerskode, reader.StempOtKode, reader.StempReturDato,
                        reader.StempReturTid, reader.KjaerneTid, reader.StempletDato, reader.StempTidRegnesSom,
                        reader.StempJobbNr, reader.AlarmIdentifikasjon, reader.StempDatoRegnesSom, reader.StempKstedNr,
                        reader.StempDatoTid, reader.DatoRegnesSom, reader.StemplingBegrunnelse);
                    dictList.Add(cargo.Sekvensnummer, cargo);
                }
                // The dictionary built above is handed to the returned list type together with a
                // false flag.
                var retObj = new GeneriskIdOgCargoListe<long, RegistreringCargo>(dictList, false);
                Log.TraceExit(retObj);
                return retObj;

            }
            finally
            {
                // There is no catch clause, so any exception reaches the caller unwrapped and
                // unlogged once the reader has been closed here.
                if (datareader != null)
                {
                    datareader.Close();
                }
            }
        }

        /// <summary>
        /// Lagre AnsattDatoJobbCargos i databasen. Bruk denne til endring - insert, ikke til sletting.
        /// </summary>
        /// <param name="ansattDatoJobbList"></param>
        /// <param name="transaction"></param>
        public void SaveAnsattDatoJobbCargosInList(List<AnsattDatoJobbCargo> ansattDatoJobbList, ITransactionHelper transaction)
        {
            // Entry is traced with the list and transaction; the rows themselves are written by
            // BatchInsert.
            Log.TraceEntry(ansattDatoJobbList, transaction);

            // The statement stops after the column list with no VALUES part; the row values come
            // from the mapper passed to BatchInsert below.
            var sqlString = @"INSERT INTO ansatt_dato_jobb (ansatt_nr, dato, jobb_nr, ansatt_dato_jobb_avsluttet, ansatt_dato_jobb_godkjent,
            ansatt_dato_jobb_kommer_fra)";
            const int NumOfColumnsInInsertStatement = 6;
            // The mapper returns one plain object list per item, which carries no column names, so
            // values pair with columns only by position. A new column must be added at the same
            // position here and in the column list above, and counted in the constant.
            BatchInsert(sqlString, ansattDatoJobbList, item => new List<object>
                    {
						item.AnsattNr,
						item.Dato,
						DataHelper.LongMin2null(item.JobbNr),
						DataHelper.IntMin2inull(item.Avsluttet),
                        DataHelper.IntMin2inull(item.Godkjent),
                        DataHelper.IntMin2inull(item.JobbKommerFra)
                    }, NumOfColumnsInInsertStatement, transaction);
        }

        /// <summary>
        /// Inserts each AnsattDatoCargo in the sequence as a new ansatt_dato row through
        /// BatchInsert. It only adds rows; changing an existing row goes through RedigerAnsattDato.
        /// </summary>
        public void SaveAnsattDatoCargosInList(IEnumerable<AnsattDatoCargo> ansattDatoList, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattDatoList, transaction);

            var sqlString = @"INSERT INTO ansatt_dato (ansatt_nr, dato, periode_nr, ansatt_dato_berkode, aml_is_calculated, ansatt_dato_siste_ot_kode,
                ansatt_dato_siste_frv_kode, ansatt_dato_siste_jobb_nr, ansatt_dato_mskjema,ansatt_dato_pskjema,  ansatt_dato_korr_Mskjema, ansatt_dato_korr_Pskjema,
                ansatt_dato_rest_sumtid, ansatt_dato_godkjent,ansatt_dato_godkjent_av, ansatt_dato_godkjent_dato,  ansatt_dato_berfra, ansatt_dato_fordelt_ferdig,
                ansatt_dato_siste_ksted, prod_overfort,lonn_overfort,frav_overfort,OverfortDato,OverfortAv)";

            const int NumOfColumnsInInsertStatement = 1;
            // The mapper's values follow this column list exactly, with aml_is_calculated fifth
            // and OverfortDato before OverfortAv at the end. This order differs from the SELECT in
            // ListAnsattDatoCargosForPositionOnDatesInList, and values pair with columns only by
            // position.
            BatchInsert(sqlString, ansattDatoList,
                        employeeDay => new List<object>
                        {                        		
							employeeDay.AnsattNr,
						    DataHelper.EmptyDateTime2Null(employeeDay.Dato),
                            DataHelper.IntMin2inull(employeeDay.PeriodeNr),
                            DataHelper.IntMin2inull(employeeDay.BerKode),
                            DataHelper.Bool2Int(employeeDay.AmlIsCalculated),
                            DataHelper.IntMin2inull(employeeDay.SisteOtKode),
                            DataHelper.IntMin2inull(employeeDay.SisteFravaerKode),
                            DataHelper.LongMin2null(employeeDay.SisteJobbNr),
                            DataHelper.IntMin2inull(employeeDay.MSkjema),
                            DataHelper.IntMin2inull(employeeDay.PSkjema),
                            DataHelper.IntMin2inull(employeeDay.KorrMskjema),
                            DataHelper.IntMin2inull(employeeDay.KorrPskjema),
                            DataHelper.DoubleMinToDBNull(employeeDay.RestSumTid),
                            DataHelper.IntMin2inull(employeeDay.Godkjent),
                            DataHelper.EmptyString2Null(employeeDay.GodkjentAv),
                            DataHelper.EmptyDateTime2Null(employeeDay.GodkjentDato),
                            DataHelper.Bool2Int(employeeDay.BerFra),
                            DataHelper.Bool2Int(employeeDay.FordeltFerdig),
                            DataHelper.LongMin2null(employeeDay.SisteKsted),
                            DataHelper.Bool2Int(employeeDay.ProdOverfort),
                            DataHelper.IntMin2inull(employeeDay.LonnOverfort),
                            DataHelper.IntMin2inull(employeeDay.FravOverfort),
                            DataHelper.EmptyDateTime2Null(employeeDay.OverfortDato),
                            DataHelper.EmptyString2Null(employeeDay.OverfortAv)
                        }, NumOfColumnsInInsertStatement, transaction);
        }

        /// <summary>
        /// Setter AnsattDatoCargo i databasen med ansatt_dato_berkode som FALSE, AmlIsCalculated som NULL og
        /// ansatt_dato_berfra som TRUE for de ikke godkjente datoene i listen. Gi null eller tom liste for 
        /// å gjøre det for alle (uavhengig av ansatt, dato og godkjenning)
        /// </summary>
        /// <param name="datePositionsList"></param>
        /// <param name="transaction"></param>
        public void SetDaysUncalculatedForUnapprovedPositionDatesOrAll(List<KeyValuePair<DateTime, long>> datePositionsList, ITransactionHelper transaction)
        {
            Log.TraceEntry(datePositionsList, transaction);
            // The SET part is fixed; the method only decides whether a WHERE clause is appended to
            // it.
            var sqlUpdate = "UPDATE ansatt_dato SET ansatt_dato_berkode = 0, aml_is_calculated = NULL, ansatt_dato_berfra = 1";
            try
            {
                string sqlString = sqlUpdate;
                const int UNAPPROVED = 0;
                // A null or empty list leaves the statement without a WHERE clause, so every row
                // in ansatt_dato is reset, for every employee and date and whether approved or
                // not.
                if (!datePositionsList.IsNullOrEmpty())
                {
                    var positionDataEntries = new List<string>();
                    foreach (var positionDate in datePositionsList)
                    {
                        // Each pair adds one condition, with Value as the employee number and Key
                        // as the date. Both are written into the SQL text as literals, the date
                        // through DataHelper.DateTime2dbDateTimeStringFormat, rather than bound as
                        // parameters. Only rows with ansatt_dato_godkjent equal to 0 match.
                        positionDataEntries.Add(String.Format("(ansatt_nr = {0} AND ansatt_dato_godkjent = {1} AND dato = {2})",
                            positionDate.Value, UNAPPROVED, DataHelper.DateTime2dbDateTimeStringFormat(positionDate.Key)));
                    }
                    // Example: pairs (date A, 12) and (date B, 15) give WHERE ((ansatt_nr = 12 AND
                    // ansatt_dato_godkjent = 0 AND dato = A) OR (ansatt_nr = 15 AND
                    // ansatt_dato_godkjent = 0 AND dato = B)); the statement grows by one
                    // condition per pair.
                    var positionDataWhereClause = String.Join(" OR ", positionDataEntries);

                    var whereClauseWhithPositionDate = " WHERE (" + positionDataWhereClause + ")";
                    sqlString += whereClauseWhithPositionDate;
                }

                IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

                // No parameter array is passed because every value is already inside the SQL text.
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, sqlString);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, sqlString);
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                // Any exception is logged and rethrown unchanged; TraceExit is skipped on failure.
                Log.TraceCatch(e);
                throw;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Lagre (endre) AnsattDatoCargoen i databasen.
        /// </summary>
        /// <param name="cargo">Cargo som skal lagres</param>
        /// <param name="transaction">Transaksjon</param>
        public void RedigerAnsattDato(AnsattDatoCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            string sqlString;

            // The key columns dato and ansatt_nr appear only in the WHERE clause, so this updates
            // the other columns of an existing row and cannot change which employee or date it
            // belongs to.
            sqlString = "UPDATE ansatt_dato SET " +
                        "periode_nr=" + DataHelper.GetParameterName("PeriodeNr") +
                        ",ansatt_dato_berkode=" + DataHelper.GetParameterName("BerKode") +
                        ",aml_is_calculated=" + DataHelper.GetParameterName("AmlIsCalculated") +
                        ",ansatt_dato_siste_ot_kode=" + DataHelper.GetParameterName("SisteOtKode") +
                        ",ansatt_dato_siste_frv_kode=" + DataHelper.GetParameterName("SisteFravaerKode") +
                        ",ansatt_dato_siste_jobb_nr=" + DataHelper.GetParameterName("SisteJobbNr") +
                        ",ansatt_dato_mskjema=" + DataHelper.GetParameterName("MSkjema") +
                        ",ansatt_dato_pskjema=" + DataHelper.GetParameterName("PSkjema") +
                        ",ansatt_dato_korr_mskjema=" + DataHelper.GetParameterName("KorrMskjema") +
                        ",ansatt_dato_korr_pskjema=" + DataHelper.GetParameterName("KorrPskjema") +
                        ",ansatt_dato_rest_sumtid=" + DataHelper.GetParameterName("RestSumTid") +
                        ",ansatt_dato_godkjent=" + DataHelper.GetParameterName("Godkjent") +
                        ",ansatt_dato_godkjent_av=" + DataHelper.GetParameterName("GodkjentAv") +
                        ",ansatt_dato_godkjent_dato=" + DataHelper.GetParameterName("GodkjentDato") +
                        ",ansatt_dato_berfra=" + DataHelper.GetParameterName("BerFra") +
                        ",ansatt_dato_fordelt_ferdig=" + DataHelper.GetParameterName("FordeltFerdig") +
                        ",ansatt_dato_siste_ksted=" + DataHelper.GetParameterName("SisteKsted") +
                        ",prod_overfort=" + DataHelper.GetParameterName("ProdOverfort") +
                        ",lonn_overfort=" + DataHelper.GetParameterName("LonnOverfort") +
                        ",frav_overfort=" + DataHelper.GetParameterName("FravOverfort") +
                        ", OverfortDato=" + DataHelper.GetParameterName("OverfortDato") +
                        ",OverfortAv=" + DataHelper.GetParameterName("OverfortAv") +
                        " WHERE dato=" + DataHelper.GetParameterName("Dato") +
                        " AND ansatt_nr=" + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
                // Parameter names must match the placeholder names in the statement above.
                IDataParameter[] paramArray = new IDataParameter[]
                                                    {
																	DataHelper.GetParameter("PeriodeNr", DataHelper.IntMin2inull(cargo.PeriodeNr)),
																	DataHelper.GetParameter("BerKode", DataHelper.IntMin2inull(cargo.BerKode)),
                                                                    DataHelper.GetParameter("AmlIsCalculated", DataHelper.Bool2Int(cargo.AmlIsCalculated)),
																	DataHelper.GetParameter("SisteOtKode", DataHelper.IntMin2inull(cargo.SisteOtKode)),
																	DataHelper.GetParameter("SisteFravaerKode", DataHelper.IntMin2inull(cargo.SisteFravaerKode)),
																	DataHelper.GetParameter("SisteJobbNr", DataHelper.DecimalMin2dcnull(cargo.SisteJobbNr)),
																	DataHelper.GetParameter("MSkjema", DataHelper.IntMin2inull(cargo.MSkjema)),
																	DataHelper.GetParameter("PSkjema", DataHelper.IntMin2inull(cargo.PSkjema)),
																	DataHelper.GetParameter("KorrMskjema", DataHelper.IntMin2inull(cargo.KorrMskjema)),
																	DataHelper.GetParameter("KorrPskjema", DataHelper.IntMin2inull(cargo.KorrPskjema)),
																	DataHelper.GetParameter("RestSumTid", DataHelper.DoubleMinToDBNull(cargo.RestSumTid)),
																	DataHelper.GetParameter("Godkjent", DataHelper.IntMin2inull(cargo.Godkjent)),
																	DataHelper.GetParameter("GodkjentAv", DataHelper.EmptyString2Null(cargo.GodkjentAv)),
                                                                    DataHelper.GetParameter("GodkjentDato", DataHelper.EmptyDateTime2Null(cargo.GodkjentDato)),
                                                                    DataHelper.GetParameter("BerFra", DataHelper.Bool2Int(cargo.BerFra)),
                                                                    DataHelper.GetParameter("FordeltFerdig", DataHelper.Bool2Int(cargo.FordeltFerdig)),
																	DataHelper.GetParameter("SisteKsted", DataHelper.DecimalMin2dcnull(cargo.SisteKsted)),
																	DataHelper.GetParameter("ProdOverfort", DataHelper.Bool2Int(cargo.ProdOverfort)),
																	DataHelper.GetParameter("LonnOverfort", DataHelper.IntMin2inull(cargo.LonnOverfort)),
																	DataHelper.GetParameter("FravOverfort", DataHelper.IntMin2inull(cargo.FravOverfort)),
																	DataHelper.GetParameter("OverfortDato", DataHelper.EmptyDateTime2Null(cargo.OverfortDato)),
																	DataHelper.GetParameter("OverfortAv", DataHelper.EmptyString2Null(cargo.OverfortAv)),
																	DataHelper.GetParameter("Dato", DataHelper.EmptyDateTime2Null(cargo.Dato)),
																	DataHelper.GetParameter("ansattNr") 											
                                                    };
                // The ansattNr parameter is created without a value and filled here by index as
                // the last array element. This works only while it stays last; a parameter added
                // after it would receive the employee number instead.
                int i = paramArray.GetLength(0);
                paramArray[i - 1].Value = cargo.AnsattNr;

                // The affected row count is not checked, so a cargo with no matching row leaves
                // the table unchanged and raises no error. RedigerAnsattDatoJobb behaves
                // differently and throws in that case.
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, sqlString, paramArray);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, sqlString, paramArray);
                }
            }
            catch (System.Data.Common.DbException e)
            {
                // Only DbException is wrapped into CouldNotSaveDataException, with the employee
                // number and the original error as inner exception.
                throw new CouldNotSaveDataException("Lagre (endre) ansatt_dato feilet: Ansattnr=" + cargo.AnsattNr, e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Lagre (endre) AnsattDatoJobbCargoen i databasen.
        /// </summary>        
        /// <param name="cargo">Cargo som skal lagres</param>
        /// <param name="transaction">Transaksjon</param>
        private void RedigerAnsattDatoJobb(AnsattDatoJobbCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // The row is identified by ansatt_nr, dato and jobb_nr; only the three status columns
            // are changed.
            string sqlString = "UPDATE ansatt_dato_jobb SET ansatt_dato_jobb_avsluttet=" + DataHelper.GetParameterName("Avsluttet1") +
                                     ",ansatt_dato_jobb_godkjent=" + DataHelper.GetParameterName("Godkjent1") +
                                     ",ansatt_dato_jobb_kommer_fra=" + DataHelper.GetParameterName("JobbKommerFra1") +
                                     " WHERE ansatt_nr = " + DataHelper.GetParameterName("AnsattNr1") +
                                     " AND dato = " + DataHelper.GetParameterName("Dato1") +
                                     " AND jobb_nr = " + DataHelper.GetParameterName("JobbNr1");

            try
            {
                IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
                IDataParameter[] paramArray = new IDataParameter[]
                                                    {
                                                        DataHelper.GetParameter("Avsluttet1", DataHelper.IntMin2inull(cargo.Avsluttet)),
                                                        DataHelper.GetParameter("Godkjent1", DataHelper.IntMin2inull(cargo.Godkjent)),
                                                        DataHelper.GetParameter("JobbKommerFra1", DataHelper.IntMin2inull(cargo.JobbKommerFra)),
                                                        DataHelper.GetParameter("AnsattNr1", cargo.AnsattNr),
                                                        DataHelper.GetParameter("Dato1", DataHelper.EmptyDateTime2Null(cargo.Dato)),
                                                        DataHelper.GetParameter("JobbNr1", DataHelper.DecimalMin2dcnull(cargo.JobbNr))
                                                    };
                // ExecuteNonQuery's return value is kept as the number of affected rows for the
                // check below.
                var count = transaction == null ?
                            dataHelperObject.ExecuteNonQuery(CommandType.Text, sqlString, paramArray) :
                            dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, sqlString, paramArray);
                // Zero affected rows means no row exists for that employee, date and job, and this
                // is raised as CouldNotSaveDataException. Because that is not a DbException, the
                // catch below does not rewrap it.
                if (count == 0)
                {
                    throw new CouldNotSaveDataException("Lagre (endre) ansatt_dato_jobb feilet: Ansattnr=" + cargo.AnsattNr);
                }
            }
            catch (System.Data.Common.DbException e)
            {
                // A database error during the update is wrapped with the employee number and the
                // original exception as inner exception.
                throw new CouldNotSaveDataException("Lagre (endre) ansatt_dato_jobb feilet: Ansattnr=" + cargo.AnsattNr, e);
            }

            // Exit is traced only when exactly the update succeeded and at least one row changed.
            Log.TraceExit();
        }

        #endregion
    }
}
