/*
 * Reads and writes rows of the deler_uttak table as TilleggCargo objects. It deletes rows by their
 * full five-column key, by position and date or date range, or for every position in a range,
 * lists rows into a TilleggListe or a List, bulk-inserts many cargos in one statement, updates one
 * row by key, and moves rows to another position. Each method gets an IDataHelper from
 * DataHelper.GetDataHelperObject. It runs its statement inside the given transaction when one is
 * passed, and outside any transaction when it is null. Placeholders come from
 * DataHelper.GetParameterName with the same names later given to DataHelper.GetParameter. The only
 * shared state is the static logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Tillegg;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
    // ReSharper disable once InconsistentNaming
    public class TilleggSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One logger shared by all instances, used for entry, exit and catch tracing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (TilleggSqlDB));

        public TilleggSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes exactly the row whose ansatt_nr, dato, jobb_nr, del_nr and deler_registrert
        /// equal the cargo's values; a database error and a zero-row result both end in
        /// CouldNotDeleteDataException.
        /// </summary>
        public void SlettTillegg(TilleggCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            int res;

            // Each placeholder name here must match a name given to GetParameter below, or the
            // statement cannot bind; the empty-string concatenations add nothing.
            string sql = "DELETE FROM deler_uttak WHERE ansatt_nr = "
                               + "" + DataHelper.GetParameterName("AnsattNr") + ""
                               + " AND dato = " + "" + DataHelper.GetParameterName("Dato") + ""
                               + " AND jobb_nr = " + "" + DataHelper.GetParameterName("JobbNr") + ""
                               + " AND del_nr = " + "" + DataHelper.GetParameterName("DelNr") + ""
                               + " AND deler_registrert = " + "" + DataHelper.GetParameterName("RegistrertDato") + " ";
            try
            {
                IDataHelper datahelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter(
                        "AnsattNr", cargo.AnsattNr),
                    DataHelper.GetParameter("Dato", cargo.Dato),
                    DataHelper.GetParameter(
                        "JobbNr", cargo.JobbNr),
                    DataHelper.GetParameter("DelNr", cargo.DelNr),
                    DataHelper.GetParameter(
                        "RegistrertDato",
                        cargo.RegistrertDato)
                };
                // With a null transaction the delete commits on its own; otherwise it joins the
                // caller's transaction and is undone with it.
                res = (transaction == null
                    ? datahelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    : datahelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters));
            }
            catch (DbException dEx)
            {
                throw new CouldNotDeleteDataException(
                    "Klarte ikke slette tilleggsregistrering: Ansattnr="
                    + cargo.AnsattNr + " Dato: " + cargo.Dato.ToShortDateString() + " DelNr: " + cargo.DelNr,
                    dEx);
            }

            // Zero affected rows means no row matched the key, for example one already deleted,
            // and this is reported as a failure rather than passing silently.
            if (res == 0)
            {
                throw new CouldNotDeleteDataException(
                    "Klarte ikke slette tilleggsregistrering: Ansattnr="
                    + cargo.AnsattNr + " Dato: " + cargo.Dato.ToShortDateString() + " DelNr: " + cargo.DelNr
                );
            }
            Log.TraceExit();
        }
        /// <summary>
        /// Removes every deler_uttak row for the position on the given date; unlike SlettTillegg,
        /// affecting zero rows is not treated as an error.
        /// </summary>
        public void DeleteAllExtrasOnDateForEmployee(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, date, transaction });
            // dato is compared with equality, so only rows whose stored value equals date exactly,
            // time part included, are removed.
            string sql = "DELETE FROM deler_uttak WHERE ansatt_nr = "
                + DataHelper.GetParameterName("positionId")
                + " AND dato = "
                + DataHelper.GetParameterName("date") + "";
            try
            {
                var datahelper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter(
                        "positionId", positionId),
                    DataHelper.GetParameter("date", date),
                };


                if (transaction != null)
                {
                    datahelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
                else
                {
                    datahelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                Log.TraceExit();
            }
            catch (DbException dbEx)
            {
                // The database error is traced before being wrapped, so the original exception
                // stays available as the inner exception.
                Log.TraceCatch(dbEx);
                throw new CouldNotDeleteDataException($"Deleting extras for {positionId} failed on {date}", dbEx);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns every row for ansattNr whose dato lies between dates.Start and dates.End;
        /// BETWEEN includes both ends. Database errors are rethrown as CouldNotFetchDataException.
        /// </summary>
        public TilleggListe ListTillegg(long ansattNr, DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {ansattNr, dates, transaction});

            TilleggListe retListe;
            IDataReader reader = null;

            IDataHelper datahelper = DataHelper.GetDataHelperObject();

            string sql = "SELECT * FROM deler_uttak WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr")
                .ToString() +
                               " AND dato BETWEEN " + "" + DataHelper.GetParameterName("Start") + ""
                               + " AND " + "" + DataHelper.GetParameterName("End") + "";
            try
            {
                IDataParameter[] parameters = {
                    DataHelper.GetParameter("ansattNr", ansattNr),
                    DataHelper.GetParameter("Start", dates.Start),
                    DataHelper.GetParameter("End", dates.End)
                };

                // The reader is assigned to the outer variable so the finally block can close it
                // on both success and failure.
                reader = (transaction == null
                    ? datahelper.ExecuteReader(CommandType.Text, sql, parameters)
                    : datahelper.ExecuteReader(transaction, CommandType.Text, sql, parameters));

                // TilleggReader wraps the same reader, so its properties describe the current row
                // and are only read after reader.Read() has returned true.
                TilleggReader tilleggReader = new TilleggReader(reader);

                retListe = new TilleggListe();


                // Keys are a running 1-based count in the order the database returns rows; there
                // is no ORDER BY. Three rows get keys 1, 2 and 3.
                int tempnumber = 1;
                while (reader.Read())
                {
                    TilleggCargo temp = new TilleggCargo(tilleggReader.AnsattNr, tilleggReader.Dato,
                        tilleggReader.JobbNr, tilleggReader.DelNr, tilleggReader.RegistrertDato, tilleggReader.Antall,
                        tilleggReader.Merk, tilleggReader.BrukerId, tilleggReader.TasMed, tilleggReader.Belastes,
                        tilleggReader.Monstring, tilleggReader.FraDato, tilleggReader.TilDato, tilleggReader.Generelt,
                        tilleggReader.CountryCodeId);
                    retListe.Add(tempnumber, temp);

                    tempnumber++;
                }
            }
            catch (DbException dEx)
            {
                throw new CouldNotFetchDataException(
                    "Feil oppsto under henting av tilleggsliste til ansatt med ansatt ID=" + ansattNr, dEx);
            }
            finally
            {
                // The null check covers a failure inside ExecuteReader, where no reader was ever
                // assigned.
                reader?.Close();
            }

            Log.TraceExit(retListe);
            return retListe;
        }

        /// <summary>
        /// Inserts all cargos with one INSERT ... SELECT over a VALUES list, one tuple per cargo,
        /// sent as a single statement. Some values are bound as parameters and the rest are written
        /// into the SQL text as literals. Any exception is traced and rethrown unchanged.
        /// </summary>
        public void SaveExtraCargosInList(List<TilleggCargo> extrasToSave, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { extrasToSave, transaction });
            // {0} is replaced by the joined tuples. Each tuple must give its 15 values in the same
            // order as the column lists of both the INSERT and the SUB alias.
            const string insertExtrasSql =
                @"INSERT INTO deler_uttak (ansatt_nr, dato, jobb_nr, del_nr, deler_registrert, deler_uttak_antall, deler_merk, deler_uttak_bruker_id,
            deler_uttak_tasmed, deler_uttak_belastes, deler_uttak_monstr, fradato, tildato, generelt, country_code_id)
        SELECT * FROM (VALUES {0}) SUB (ansatt_nr, dato, jobb_nr, del_nr, deler_registrert, deler_uttak_antall, deler_merk, deler_uttak_bruker_id,
            deler_uttak_tasmed, deler_uttak_belastes, deler_uttak_monstr, fradato, tildato, generelt, country_code_id)";

            try
            {
                StringBuilder concatedRecords = new StringBuilder();
                List<IDataParameter> parameters = new List<IDataParameter>();

                // Empty before the first tuple and a comma afterwards, so two cargos produce " (…)
                // , (…) ".
                string seperator = string.Empty;
                // Written unquoted into a tuple, so an absent value becomes an SQL NULL literal
                // rather than the text "NULL".
                const string emptyValue = "NULL";

                for (int i = 0; i < extrasToSave.Count; i++)
                {
                    TilleggCargo cargo = extrasToSave[i];

                    // The loop index makes names unique per cargo: the cargo at index 2 gets names
                    // built from "param_2" with suffixes such as "_DelNr" and "_brukerId", so no
                    // two tuples share a parameter.
                    string paramName = DataHelper.GetParameterName(string.Format("param_{0}", i)) ?? "";
                    // Only the date part of Dato is kept. It goes into the SQL text as a formatted
                    // string, not as a parameter.
                    string strdato = DataHelper.DateTime2dbDateTimeStringFormat(cargo.Dato.Date);
                    string s_delnr = paramName + "_DelNr";
                    parameters.Add(DataHelper.GetParameter(s_delnr, cargo.DelNr));
                    // Kept to the millisecond, because SlettTillegg and LagreEndretTillegg later
                    // match deler_registrert exactly as part of the row key.
                    string s_registrertdato =
                        DataHelper.DateTime2dbDateTimeStringFormatWithMillisecond(cargo.RegistrertDato);

                    // BrukerId is bound as a parameter only when non-empty; null or empty leaves
                    // the NULL literal in its place.
                    string s_BrukerId = emptyValue;
                    if (!string.IsNullOrEmpty(cargo.BrukerId))
                    {
                        s_BrukerId = paramName + "_brukerId";
                        parameters.Add(DataHelper.GetParameter(s_BrukerId, cargo.BrukerId));
                    }

                    // A FraDato that EmptyDateTime2Null1900 maps to DBNull.Value becomes NULL; any
                    // other value is written with milliseconds. TilDato below follows the same
                    // rule.
                    string var_s_FraDato = DataHelper.EmptyDateTime2Null1900(cargo.FraDato) == DBNull.Value
                            ? emptyValue
                            : DataHelper.DateTime2dbDateTimeStringFormatWithMillisecond(cargo.FraDato);

                    string var_s_TilDato = DataHelper.EmptyDateTime2Null1900(cargo.TilDato) == DBNull.Value
                         ? emptyValue
                         : DataHelper.DateTime2dbDateTimeStringFormatWithMillisecond(cargo.TilDato);

                    // double.MinValue marks "no amount" and becomes NULL. Invariant culture writes
                    // 1.5 as "1.5"; a culture using "1,5" would add an extra value to the
                    // comma-separated tuple.
                    string s_Antall = cargo.Antall == double.MinValue
                        ? emptyValue
                        : cargo.Antall.ToString(CultureInfo.InvariantCulture);

                    // int.MinValue marks an absent value here and in TasMed, Belastes and
                    // Monstring, which likewise become NULL.
                    string s_Merk = cargo.Merk == int.MinValue ? emptyValue : cargo.Merk.ToString(CultureInfo.InvariantCulture);

                    string s_TasMed = cargo.TasMed == int.MinValue
                        ? emptyValue
                        : cargo.TasMed.ToString(CultureInfo.InvariantCulture);

                    string s_Belastes = cargo.Belastes == int.MinValue
                        ? emptyValue
                        : cargo.Belastes.ToString(CultureInfo.InvariantCulture);

                    string s_Monstring = cargo.Monstring == int.MinValue
                        ? emptyValue
                        : cargo.Monstring.ToString(CultureInfo.InvariantCulture);

                    // Generelt is bound as a parameter when non-empty, and NULL is used otherwise.
                    string s_Generell = emptyValue;
                    if (!string.IsNullOrEmpty(cargo.Generelt))

                    {
                        s_Generell = paramName + "_description";
                        parameters.Add(DataHelper.GetParameter(s_Generell, cargo.Generelt));
                    }

                    // A missing CountryCodeId becomes NULL; otherwise its number is written
                    // directly into the text.
                    string countrycodeId = cargo.CountryCodeId.HasValue ? cargo.CountryCodeId.Value.ToString() : emptyValue;

                    // AnsattNr and JobbNr are written into the text as numbers. The remaining
                    // entries are either parameter names or literals prepared above.
                    string recordparams = $"{cargo.AnsattNr},{strdato},{cargo.JobbNr},{s_delnr},{s_registrertdato},{s_Antall},{s_Merk}," +
                                  $"{s_BrukerId},{s_TasMed},{s_Belastes},{s_Monstring},{var_s_FraDato},{var_s_TilDato},{s_Generell},{countrycodeId}";

                    concatedRecords.Append($"{seperator} ({recordparams}) ");
                    seperator = ",";
                }

                // The finished statement holds every tuple, and parameters holds every bound
                // value, so they must be sent together.
                var statementToPerform = String.Format(insertExtrasSql, concatedRecords.ToString());

                IDataHelper datahelper = DataHelper.GetDataHelperObject();



                if (transaction == null)
                {
                    datahelper.ExecuteNonQuery(CommandType.Text, statementToPerform, parameters.ToArray());
                }
                else
                {
                    datahelper.ExecuteNonQuery(transaction, CommandType.Text, statementToPerform, parameters.ToArray());
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                // Traced, then rethrown with throw; so the original exception and stack trace
                // reach the caller unchanged.
                Log.TraceCatch(e);
                throw;
            }
        }



        /// <summary>
        /// Updates the TilleggCargo object with the supplied info.
        /// </summary>
        /// <param name="eksistrendeTillegg">The existing tillegg object, primarily used for sql-based "where" parameters.</param>
        /// <param name="endretTillegg">The updated "tillegg" object.</param>
        /// <param name="transaction">The transaction.</param>
        public void LagreEndretTillegg(TilleggCargo eksistrendeTillegg, TilleggCargo endretTillegg,
            ITransactionHelper transaction)
        {
            // The SET part takes all 15 columns from endretTillegg, key columns included. WHERE
            // finds the row through the "1"-suffixed parameters holding eksistrendeTillegg's key,
            // so a row can be moved to a new key.
            Log.TraceEntry(new object[] {eksistrendeTillegg, endretTillegg, transaction});
            int res;

            string sql = "UPDATE deler_uttak SET " +
                               "ansatt_nr = " + DataHelper.GetParameterName("AnsattNr") + ", " +
                               "dato = " + DataHelper.GetParameterName("Dato") + ", " +
                               "jobb_nr= " + DataHelper.GetParameterName("JobbNr") + ", " +
                               "del_nr = " + DataHelper.GetParameterName("DelNr") + ", " +
                               "deler_registrert = " + DataHelper.GetParameterName("RegistrertDato") + ", " +
                               "deler_uttak_antall=" + DataHelper.GetParameterName("Antall") + "," +
                               "deler_merk=" + DataHelper.GetParameterName("Merk") + ", " +
                               "deler_uttak_bruker_id=" + DataHelper.GetParameterName("BrukerId") + "," +
                               "deler_uttak_tasmed=" + DataHelper.GetParameterName("TasMed") + "," +
                               "deler_uttak_belastes=" + DataHelper.GetParameterName("Belastes") + "," +
                               "deler_uttak_monstr=" + DataHelper.GetParameterName("Monstring") + "," +
                               "fradato=" + DataHelper.GetParameterName("FraDato") + "," +
                               "tildato=" + DataHelper.GetParameterName("TilDato") + "," +
                               "generelt=" + DataHelper.GetParameterName("Generelt") + "," +
                               "country_code_id=" + DataHelper.GetParameterName("CountryCodeId") +
                               " WHERE ansatt_nr = " + DataHelper.GetParameterName("AnsattNr1") +
                               " AND dato = " + "" + DataHelper.GetParameterName("Dato1") + "" +
                               " AND jobb_nr = " + "" + DataHelper.GetParameterName("JobbNr1") + "" +
                               " AND del_nr = " + "" + DataHelper.GetParameterName("DelNr1") + "" +
                               " AND deler_registrert = " + "" + DataHelper.GetParameterName("RegistrertDato1") + " ";

            try
            {
                IDataHelper datahelper = DataHelper.GetDataHelperObject();
                // The first 15 parameters come from endretTillegg, with sentinels such as
                // double.MinValue, int.MinValue, empty strings and empty dates passed through
                // DataHelper conversions. The last five carry the existing key.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter(
                        "AnsattNr", endretTillegg.AnsattNr),
                    DataHelper.GetParameter(
                        "Dato", endretTillegg.Dato),
                    DataHelper.GetParameter(
                        "JobbNr", endretTillegg.JobbNr),
                    DataHelper.GetParameter(
                        "DelNr", endretTillegg.DelNr),
                    DataHelper.GetParameter(
                        "RegistrertDato", endretTillegg.RegistrertDato),
                    DataHelper.GetParameter(
                        "Antall", DataHelper.DoubleMinToDBNull(endretTillegg.Antall)),
                    DataHelper.GetParameter(
                        "Merk", DataHelper.IntMin2inull(endretTillegg.Merk)),
                    DataHelper.GetParameter(
                        "BrukerId", DataHelper.EmptyString2Null(endretTillegg.BrukerId)),
                    DataHelper.GetParameter(
                        "TasMed", DataHelper.IntMin2inull(endretTillegg.TasMed)),
                    DataHelper.GetParameter(
                        "Belastes", DataHelper.IntMin2inull(endretTillegg.Belastes)),
                    DataHelper.GetParameter(
                        "Monstring", DataHelper.IntMin2inull(endretTillegg.Monstring)),
                    DataHelper.GetParameter(
                        "FraDato", DataHelper.EmptyDateTime2Null1900(endretTillegg.FraDato)),
                    DataHelper.GetParameter(
                        "TilDato", DataHelper.EmptyDateTime2Null1900(endretTillegg.TilDato)),
                    DataHelper.GetParameter(
                        "Generelt", DataHelper.EmptyString2Null(endretTillegg.Generelt)),
                    DataHelper.GetParameter(
                        "CountryCodeId", DataHelper.NullableInt2Null(endretTillegg.CountryCodeId)),
                    //parameters as values in SQL where statement
                    DataHelper.GetParameter(
                        "AnsattNr1", eksistrendeTillegg.AnsattNr),
                    DataHelper.GetParameter(
                        "Dato1", eksistrendeTillegg.Dato),
                    DataHelper.GetParameter(
                        "JobbNr1", eksistrendeTillegg.JobbNr),
                    DataHelper.GetParameter("DelNr1", eksistrendeTillegg.DelNr),
                    DataHelper.GetParameter(
                        "RegistrertDato1",
                        eksistrendeTillegg.RegistrertDato)
                };
                res = (transaction == null
                    ? datahelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    : datahelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters));
            }
            catch (DbException dEx)
            {
                throw new CouldNotSaveDataException(
                    "Lagre tillegg feilet: Ansattnr="
                    + endretTillegg.AnsattNr + " Dato: " + endretTillegg.Dato.ToShortDateString() + " DelNr: " +
                    endretTillegg.DelNr,
                    dEx);
            }

            // Zero updated rows means eksistrendeTillegg's key matched nothing, and this is
            // reported as a save failure.
            if (res == 0)
            {
                throw new CouldNotSaveDataException(
                    "Lagre tillegg feilet:Ansattnr="
                    + endretTillegg.AnsattNr + " Dato: " + endretTillegg.Dato.ToShortDateString() + " DelNr: " +
                    endretTillegg.DelNr
                );
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Slett ansattdata som er knyttet til en stilling. 
        /// </summary>
        /// <param name="ansattNr">Ansatt nr.</param>
        /// <param name="fraDato">Fra dato.</param>
        /// <param name="tilDato">Til dato.</param>
        /// <param name="transaction">Transaction.</param>
        public void DeletePositionTimeDataDelerUttak(long ansattNr, DateTime fraDato, DateTime tilDato,
            ITransactionHelper transaction)
        {
            // Deletes this position's rows whose dato lies between fraDato and tilDato inclusive;
            // database errors are not wrapped and reach the caller.
            Log.TraceEntry(new object[] {ansattNr, fraDato, tilDato, transaction});

            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            string sql = "DELETE FROM deler_uttak WHERE ansatt_nr = "
                               + "" + DataHelper.GetParameterName("BigInt") + ""
                               + " AND dato BETWEEN " + "" + DataHelper.GetParameterName("fraDato") + ""
                               + " AND " + "" + DataHelper.GetParameterName("tilDato") + "";
            try
            {
                // The first parameter is created from GeneralDbType.BigInt, and its Value is then
                // set to ansattNr after the array is built.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("BigInt", GeneralDbType.BigInt),
                    DataHelper.GetParameter(
                        "fraDato",
                        DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter(
                        "tilDato",
                        DataHelper.DateTime2dbDateTimeFormat(tilDato))
                };
                parameters[0].Value = ansattNr;

                // The DELETE runs through ExecuteReader. No rows are read, and the returned reader
                // is only closed in finally.
                reader = (transaction == null
                    ? helper.ExecuteReader(CommandType.Text, sql, parameters)
                    : helper.ExecuteReader(transaction, CommandType.Text, sql, parameters));
            }
            finally
            {
                reader?.Close();
            }
            Log.TraceExit();
        }

       
        /// <summary>
        /// Performs deletion of time-data for employees between specified dates.
        /// </summary>
        /// <param name="fraDato">From date</param>
        /// <param name="tilDato">To date</param>
        /// <param name="transaction">Transaction object.</param>
        public void SlettAnsattTidsDataDelerUttak(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // Deletes rows of every position whose dato lies in the inclusive range; there is no
            // ansatt_nr filter. Database errors reach the caller unwrapped.
            Log.TraceEntry(new object[] {fraDato, tilDato, transaction});
            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataParameter[] @params =
            {
                DataHelper.GetParameter(
                    "fraDato",
                    DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                DataHelper.GetParameter(
                    "tilDato",
                    DataHelper.DateTime2dbDateTimeFormat(tilDato))
            };
            string sql = "DELETE FROM deler_uttak WHERE dato BETWEEN "
                + "" + DataHelper.GetParameterName("fraDato") + ""
                + " AND " + "" + DataHelper.GetParameterName("tilDato") + "";
            if (transaction == null)
            {
                helper.ExecuteNonQuery(CommandType.Text, sql, @params);
            }
            else
            {
                helper.ExecuteNonQuery(transaction, CommandType.Text, sql, @params);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Update the position for entries in deler_uttak.
        /// </summary>
        /// <param name="oldPositionId">The old position id.</param>
        /// <param name="newPositionId">The new position id.</param>
        /// <param name="fromDate">The lowest date limit for update.</param>
        /// <param name="toDate">The highest date limit for update.</param>
        /// <param name="transaction">Het current transaction.</param>
        public void MoveDelerUttakToNewPosition(long oldPositionId, long newPositionId, DateTime fromDate,
            DateTime toDate, ITransactionHelper transaction)
        {
            // Reassigns ansatt_nr from oldPositionId to newPositionId for rows with dato in the
            // inclusive range; rows outside the range keep the old position.
            Log.TraceEntry(new object[] {oldPositionId, newPositionId, fromDate, toDate, transaction});
            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataParameter[] @params = {
                DataHelper.GetParameter("newPositionId", newPositionId),
                DataHelper.GetParameter("oldPositionId", oldPositionId),
                DataHelper.GetParameter("fromDate", fromDate),
                DataHelper.GetParameter("toDate", toDate)
            };
            // The dates are bound as DateTime values directly, without the
            // DateTime2dbDateTimeFormat conversion the range deletes use.
            string sql = "UPDATE deler_uttak SET ansatt_nr = " + DataHelper.GetParameterName("newPositionId") + "" +
                               " WHERE ansatt_nr = " + "" + DataHelper.GetParameterName("oldPositionId") + "" +
                               " AND dato BETWEEN " + "" + DataHelper.GetParameterName("fromDate") + "" +
                               " AND " + "" + DataHelper.GetParameterName("toDate") + "";
            if (transaction == null)
            {
                helper.ExecuteNonQuery(CommandType.Text, sql, @params);
            }
            else
            {
                helper.ExecuteNonQuery(transaction, CommandType.Text, sql, @params);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Delete entries in DelerUttak, except those that are concerned with MonthSalary. (on a single position and for a specified period).
        /// </summary>
        /// <param name="positionId">Position to delete on.</param>
        /// <param name="fromDate">Start date of the interval to delete in.</param>
        /// <param name="toDate">End date of the interval to delete in.</param>
        /// <param name="transaction">The transaction to manage the access.</param>
        public void DeleteFromDelerUttakByPositionInRange(long positionId, DateTime fromDate, DateTime toDate,
            ITransactionHelper transaction)
        {
            // The anonymous object is wrapped in a one-element array, so the trace receives all
            // four arguments as a single entry.
            Log.TraceEntry(new object[] {new {positionId, fromDate, toDate, transaction}});
            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataParameter[] @params = {
                DataHelper.GetParameter("positionId", positionId),
                DataHelper.GetParameter("fromDate", fromDate),
                DataHelper.GetParameter("toDate", toDate)
            };
            // Only rows whose deler_merk is 0 or null are deleted; a row with deler_merk 1 in the
            // same range and position is kept.
            string sql = "DELETE FROM deler_uttak WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                               "" +
                               " AND dato BETWEEN " + "" + DataHelper.GetParameterName("fromDate") + "" +
                               " AND " + "" + DataHelper.GetParameterName("toDate") + ""
                               + " AND (deler_merk = 0 OR deler_merk is null)";
            if (transaction == null)
            {
                helper.ExecuteNonQuery(CommandType.Text, sql, @params);
            }
            else
            {
                helper.ExecuteNonQuery(transaction, CommandType.Text, sql, @params);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Finds all extras for an employee in a given time space.
        /// </summary>
        /// <param name="position_id">The PositionId. AKA AnsattNr.</param>
        /// <param name="fromDate">First date in the given interval.</param>
        /// <param name="toDate">Last date in the given interval.</param>
        /// <param name="transaction">The transaction to manage the access.</param>
        /// <returns>A list of the TilleggCargos for the given Position and Period.</returns>
        public List<TilleggCargo> ListTilleggForPositionInDateRange(long position_id, DateTime fromDate,
            DateTime toDate, ITransactionHelper transaction)
        {
            // Same filter as ListTillegg, but returns a plain List filled through an object
            // initializer. When nothing matches, the list is empty rather than null. Database
            // errors propagate unwrapped.
            Log.TraceEntry(new object[] {new {position_id, fromDate, toDate, transaction}});
            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<TilleggCargo> retList = new List<TilleggCargo>();
            string sql = "select * from deler_uttak WHERE ansatt_nr = " +
                               DataHelper.GetParameterName("position_id") + " AND " +
                               " dato BETWEEN " + "" +
                               DataHelper.GetParameterName("fromDate") + ""
                               + " AND " + "" + DataHelper.GetParameterName("toDate") + "";
            try
            {
                IDataParameter[] parameters = {
                    DataHelper.GetParameter("position_id", position_id),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

                if (transaction == null)
                {
                    reader = helper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                // Bound to the same reader, so each property read inside the loop reflects the row
                // just advanced to by Read().
                var tilleggReader = new TilleggReader(reader);
                while (reader.Read())
                {
                    TilleggCargo temp = new TilleggCargo
                    {
                        AnsattNr = tilleggReader.AnsattNr,
                        Dato = tilleggReader.Dato,
                        JobbNr = tilleggReader.JobbNr,
                        DelNr = tilleggReader.DelNr,
                        RegistrertDato = tilleggReader.RegistrertDato,
                        Antall = tilleggReader.Antall,
                        Merk = tilleggReader.Merk,
                        BrukerId = tilleggReader.BrukerId,
                        TasMed = tilleggReader.TasMed,
                        Belastes = tilleggReader.Belastes,
                        Monstring = tilleggReader.Monstring,
                        FraDato = tilleggReader.FraDato,
                        TilDato = tilleggReader.TilDato,
                        Generelt = tilleggReader.Generelt,
                        CountryCodeId = tilleggReader.CountryCodeId
                    };

                    retList.Add(temp);
                }
            }
            finally
            {
                // Closes the reader whether the loop finished or threw; it stays null when
                // ExecuteReader itself failed.
                reader?.Close();
            }
            Log.TraceExit(retList);
            return retList;
        }
    }
}
