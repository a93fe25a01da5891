/*
 * Reads and writes daily results and result corrections through an IDataHelper that each method
 * fetches for itself from DataHelper.GetDataHelperObject. Most methods build their SQL from
 * placeholder names made by DataHelper.GetParameterName and bind values with
 * DataHelper.GetParameter under the same names. They run standalone when the transaction is null
 * and inside the caller's transaction otherwise. Reads wrap the IDataReader in
 * ResultatKorreksjonReader or DagligResultatTabellReader, copy each row into a cargo object and
 * close the reader in finally. LagreDagligResultater routes a cargo to the insert or to the
 * private update, and most failures are rethrown as fetch, save or delete exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Resultat;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Resultat
{
    /// <summary>
    /// Reads and writes daily results (daglig_resultat) and result corrections (resultat_korreksjon
    /// and position_in_result_correction). Every method accepts a null transaction to run
    /// standalone.
    /// </summary>
    [Log]
    public class ResultatKorreksjonSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Slette alle resultatkorreksjoner som er lagt inn på en gitt ansatt på gitt dato
        /// </summary>
        /// <param name="positionId">ansatt instanse</param>
        /// <param name="dato">Dato</param>
        /// <param name="transaction">Transaksjon</param>		
        public void SlettResultatkorreksjoner(long positionId, DateTime dato, ITransactionHelper transaction)
        {
            // The helper is fetched inside the method instead of being kept on the instance, so
            // each call here stands alone and shares no connection state with other methods of
            // this class.
            IDataHelper dbh = DataHelper.GetDataHelperObject();
            // The delete matches every correction row for the position on that date, whatever its
            // job, category or type. Types other than 2 and 3 are therefore removed as well,
            // although ListResultCorrections never returns them. The date is bound as passed, with
            // no .Date applied.
            string komm1 = "delete from resultat_korreksjon where ansatt_nr=" +
                           DataHelper.GetParameterName("positionId") +
                           " and dato =" + DataHelper.GetParameterName("dato");

            // Because the parameters are built inside the try, even a failure while building them
            // is reported as a CouldNotDeleteDataException and not as its own exception type.
            try
            {
                // Each name given to GetParameter must equal a name passed to GetParameterName
                // when komm1 was built, or the placeholder in the statement has no value to match.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("dato", dato)
                    };

                // With no transaction the command runs on its own. Otherwise it joins the caller's
                // transaction, so that caller decides commit or rollback.
                if (transaction == null)
                {
                    // The return value is discarded and no row count is checked, so deleting when
                    // nothing matches completes silently, just like deleting several rows.
                    dbh.ExecuteScalar(CommandType.Text, komm1, parameters);
                }
                else
                {
                    dbh.ExecuteScalar(transaction, CommandType.Text, komm1, parameters);
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as CouldNotDeleteDataException with the position and
                // date, and the cause is kept as the inner exception.
                throw new CouldNotDeleteDataException(
                    $"Error deleting resultat_korreksjon for position_id = {positionId} on {dato}", e);
            }
        }

        /// <summary>
        /// Enkel måte å hente ut korreksjoner for en ansatt på en dag 
        /// </summary>
        /// <param name="positionId">Ansatt</param>
        /// <param name="date">dato</param>
        /// <param name="transaction">transaksjonsobjekt</param>
        /// <returns>en liste med aktuelle korreksjoner</returns>
        public ResultatKorreksjonListe ListResultCorrections(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // The list is created before the query, so a day with no matching rows yields an empty
            // ResultatKorreksjonListe and not null.
            var result = new ResultatKorreksjonListe();

            IDataReader reader = null;

            var dbh = DataHelper.GetDataHelperObject();

            // These parameters are built outside the try, so an exception raised while creating
            // them is not wrapped in CouldNotFetchDataException and reaches the caller as thrown.
            IDataParameter[] parameters = 
                 {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("date", date)
                };

            // Only correction types 2 and 3 are read. Rows of other types on the same day are
            // ignored here, although SlettResultatkorreksjoner deletes them. The date must equal
            // the stored value exactly.
            var komm =
                       "Select * from resultat_korreksjon where ansatt_nr=" + DataHelper.GetParameterName("positionId") +
                       " and dato =" + DataHelper.GetParameterName("date") +
                       " and (korreksjon_type_nr = 2 or korreksjon_type_nr = 3)";

            try
            {
                // Opening the reader sits inside the try, so a failure to open and a failure while
                // mapping rows are both turned into the same CouldNotFetchDataException.
                reader = transaction == null ?
                    dbh.ExecuteReader(CommandType.Text, komm, parameters)
                    :
                    dbh.ExecuteReader(transaction, CommandType.Text, komm, parameters);

                // The wrapper is made once, before the loop, and its properties are read only
                // after each successful Read, so every cargo takes its values from the row just
                // advanced to.
                var r = new ResultatKorreksjonReader(reader);

                // Keys in the returned list start at 1 and follow the order rows are read, with no
                // ORDER BY.
                var n = 1;
                // Read returns false after the last row, so the list ends up with one entry per
                // row and keys 1 through the row count.
                while (reader.Read())
                {
                    // The cargo constructor takes the key fields first: position, date, job and
                    // category. Then come the value, reason, type, user and creation time, which
                    // is not the order of the table's columns.
                    var cargo = new ResultatkorreksjonCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr,
                                                      r.Korreksjonverdi, r.Aarsak, r.KorreksjonTypeNr, r.BrukerId, r.KorreksjonOpprettet);
                    result.Add(n, cargo);

                    n++;
                }
            }
            catch (Exception ex)
            {
                // The reader may already be open when this throws. The finally block below still
                // runs after the new exception leaves the catch, so the reader is closed on both
                // paths.
                throw new CouldNotFetchDataException(
                    $"Error retrieving resultat_korreksjon for position_id = {positionId}, date = {date}", ex);
            }
            finally
            {
                // reader stays null when ExecuteReader itself fails. The check keeps finally from
                // throwing a NullReferenceException that would replace the exception already on
                // its way out.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns corrections for one position over an inclusive date range from both correction
        /// tables, as a flat list with no keys. No correction type filter is applied. With no catch
        /// block, database errors reach the caller in the form the helper throws them.
        /// </summary>
        public IEnumerable<ResultatkorreksjonCargo> ListResultatKorreksjonForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            IDataHelper dbh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var results = new List<ResultatkorreksjonCargo>();

            // UNION merges regular corrections with transferred-in corrections. Both SELECTs list
            // the same columns in the same order, so ResultatKorreksjonReader maps rows from
            // either table the same way. Each placeholder has its own parameter name, which is why
            // the same three values are bound twice under names ending in 1.
            string sql = string.Format(@"SELECT ansatt_nr, dato,jobb_nr, kategori_nr, bruker_id,resultat_korreksjon_verdi, resultat_korreksjon_opprettet, korreksjon_type_nr, resultat_korreksjon_grunn FROM resultat_korreksjon WHERE ansatt_nr = {0} AND dato BETWEEN {1} AND {2}
                            UNION
                            SELECT ansatt_nr, dato,jobb_nr, kategori_nr, bruker_id,resultat_korreksjon_verdi, resultat_korreksjon_opprettet, korreksjon_type_nr, resultat_korreksjon_grunn FROM position_in_result_correction WHERE ansatt_nr = {3} AND dato BETWEEN {4} AND {5}", 
                                            DataHelper.GetParameterName("positionId"), DataHelper.GetParameterName("fromDate"), DataHelper.GetParameterName("toDate")
                                            ,DataHelper.GetParameterName("positionId1"), DataHelper.GetParameterName("fromDate1"), DataHelper.GetParameterName("toDate1"));

            // Because UNION is used without ALL, rows that are equal in every selected column come
            // back only once, even when one copy sits in each table.
            try
            {
                // Both copies of each date go through the same EmptyDateTime2Null call. The two
                // halves of the UNION therefore always filter on the same range.
                IDataParameter[] parameters =
                {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("fromDate", DataHelper.EmptyDateTime2Null(fromDate)),
                        DataHelper.GetParameter("toDate", DataHelper.EmptyDateTime2Null(toDate)),

                        DataHelper.GetParameter("positionId1", positionId),
                        DataHelper.GetParameter("fromDate1", DataHelper.EmptyDateTime2Null(fromDate)),
                        DataHelper.GetParameter("toDate1", DataHelper.EmptyDateTime2Null(toDate))
                };

                reader = transaction == null ?
                    dbh.ExecuteReader(CommandType.Text, sql, parameters)
                    :
                    dbh.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                var r = new ResultatKorreksjonReader(reader);

                // The query has no ORDER BY, so rows arrive in whatever order the database
                // produces for the UNION. Callers that need date order must sort the list
                // themselves.
                while (reader.Read())
                {
                    var cargo = new ResultatkorreksjonCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr, r.Korreksjonverdi,
                        r.Aarsak, r.KorreksjonTypeNr, r.BrukerId, r.KorreksjonOpprettet);

                    results.Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // When nothing matches, an empty list is returned, never null.
            return results;
        }

        /// <summary>
        /// Diverse join operasjoner for å hente ut tabellen
        /// </summary>
        /// <param name="ansattNr">Ansatt instans</param>
        /// <param name="dato">Dagens dato</param>
        /// <param name="transaction">Eventuelt transaksjonsobject</param>
        /// <returns>En diveres join av disse dataene</returns>
        public DagligResultatTabellListe ListDagligResultater(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            // result is assigned only once the reader is open. If opening fails, the method leaves
            // by exception, so an unassigned result is never returned.
            DagligResultatTabellListe result;
            IDataReader reader = null;

            var dbh = DataHelper.GetDataHelperObject();

            // Every job and category for the position on the date is returned, including rows
            // whose daglig_resultat_kommer_fra is set. ListDagligResultaterByDay drops those rows
            // by default.
            string sel =
                       "Select * from daglig_resultat where ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " and dato =" +
                       DataHelper.GetParameterName("dato");

            try
            {
                // Only opening the reader is wrapped as CouldNotFetchDataException. Errors while
                // reading rows propagate unwrapped, after the finally closes the reader.
                try
                {
                    var parameters = new IDataParameter[]
                        {DataHelper.GetParameter("ansattNr", ansattNr), DataHelper.GetParameter("dato", dato)};

                    reader = transaction == null ?
                        dbh.ExecuteReader(CommandType.Text, sel, parameters) :
                        dbh.ExecuteReader(transaction, CommandType.Text, sel, parameters);
                }
                catch (Exception e)
                {
                    throw new CouldNotFetchDataException(
                        $"Error retrieving daglig_resultat for position_id = {ansattNr} on {dato}", e);
                }

                var r = new DagligResultatTabellReader(reader);
                // The list is built only after the query succeeded. If reading a row throws, the
                // exception passes through finally and the partly filled list is never handed
                // back.
                result = new DagligResultatTabellListe();

                // Keys start at 1, in read order.
                var n = 1;
                while (reader.Read())
                {
                    // The same 24-argument mapping is repeated in each daily-result list method of
                    // this class. A change to the DagligResultatTabellCargo constructor must be
                    // made in every copy, and in HentDagligResultat, which differs only in taking
                    // its four key values from the arguments.
                    var cargo = new DagligResultatTabellCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr,
                                                        r.DagligResultatInn, r.DagligResultatResultat, r.DagligResultatKorreksjon,
                                                        r.DagligResultatUt,
                                                        r.DagligResultatResultatMin, r.DagligResultatDager, r.DagligResultatGodkjent,
                                                        r.DagligResultatOverfort, r.KorrigertResultat, r.KorrigertResultatMin,
                                                        r.KorrigertResultatDager, r.DagligResultatInnDager, r.DagligResultatUtDager,
                                                        r.KorrTypeNr, r.DagligResultatKommerFra, r.FakturaTekst, r.IsLocked, r.OkBy, r.OkDate, r.IsOk);
                    result.Add(n, cargo);

                    n++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Groups one position's daily results by date over an inclusive range. A date appears as a
        /// key only if at least one row was read for it, so days without rows are absent, not
        /// mapped to empty lists. Passing false for filterDataByComingFrom returns all rows
        /// whatever their origin.
        /// </summary>
        public Dictionary<DateTime, List<DagligResultatTabellCargo>> ListDagligResultaterByDay(long positionId, DateTime startDate, DateTime endDate, ITransactionHelper transaction, bool filterDataByComingFrom = true)
        {
            // Created before the query, so a range with no rows returns an empty dictionary.
            var result = new Dictionary<DateTime, List<DagligResultatTabellCargo>>();
            IDataReader reader = null;

            var dbh = DataHelper.GetDataHelperObject();
            // The {0} slot sits between the date range and ORDER BY, so the optional condition
            // becomes part of the WHERE clause and the ordering still comes last.
            string query = "SELECT * FROM daglig_resultat WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                           " AND dato BETWEEN " + DataHelper.GetParameterName("startDate") + " AND " +
                           DataHelper.GetParameterName("endDate") + " {0} ORDER BY dato";

            try
            {
                // Unlike ListResultatKorreksjonForPosition, the range dates are bound as passed,
                // with no EmptyDateTime2Null conversion.
                var parameters = new IDataParameter[]
                                 {
                                     DataHelper.GetParameter("positionId", positionId),
                                     DataHelper.GetParameter("startDate", startDate),
                                     DataHelper.GetParameter("endDate", endDate)
                                 };

                // With the filter off, this empty string makes string.Format remove the
                // placeholder, leaving the query with no kommer_fra condition.
                var withoutComingFrom = "";
                if (filterDataByComingFrom)
                {
                    // When this filter is applied, rows with a null "kommer fra" value are treated
                    // the same as 0. Only the position's own results remain; rows that came from
                    // elsewhere are left out.
                    withoutComingFrom = "AND (daglig_resultat_kommer_fra IS NULL or daglig_resultat_kommer_fra = 0)";
                }

                var sel = string.Format(query, withoutComingFrom);

                reader = transaction == null ?
                    dbh.ExecuteReader(CommandType.Text, sel, parameters) :
                    dbh.ExecuteReader(transaction, CommandType.Text, sel, parameters);

                var r = new DagligResultatTabellReader(reader);

                // MinValue is a starting value that no real row date equals. The first row
                // therefore always opens a new group, so dailyResults is set before line 290 uses
                // it.
                DateTime previousDate = DateTime.MinValue.Date;
                // dailyResults is always the list stored in the dictionary under previousDate.
                // Adding to it therefore adds to that dictionary entry, with no second lookup.
                List<DagligResultatTabellCargo> dailyResults = null;
                while (reader.Read())
                {
                    var cargo = new DagligResultatTabellCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr,
                                                        r.DagligResultatInn, r.DagligResultatResultat, r.DagligResultatKorreksjon,
                                                        r.DagligResultatUt,
                                                        r.DagligResultatResultatMin, r.DagligResultatDager, r.DagligResultatGodkjent,
                                                        r.DagligResultatOverfort, r.KorrigertResultat, r.KorrigertResultatMin,
                                                        r.KorrigertResultatDager, r.DagligResultatInnDager, r.DagligResultatUtDager,
                                                        r.KorrTypeNr, r.DagligResultatKommerFra, r.FakturaTekst, r.IsLocked, r.OkBy, r.OkDate, r.IsOk);
                    // Grouping depends on the ORDER BY dato in the query. Rows for one date must
                    // arrive together, or Dictionary.Add throws on the second group for an
                    // already-seen date.
                    if (cargo.Dato != previousDate)
                    {
                        // Example: rows dated day A, day A, day B. The first row moves
                        // previousDate from MinValue to A and opens A's list, the second joins it,
                        // and the third opens B. The result is A with two items and B with one.
                        dailyResults = new List<DagligResultatTabellCargo>();
                        result.Add(cargo.Dato, dailyResults);
                        previousDate = cargo.Dato;
                    }

                    dailyResults.Add(cargo);
                }

                // Returning from inside the try still runs finally, so the reader is closed before
                // the caller gets the dictionary.
                return result;
            }
            catch (Exception e)
            {
                // Every failure here is rethrown as DataNotFoundException, including read and
                // mapping errors, not only a missing row.
                throw new DataNotFoundException($"Error retrieving daglig_resultat data for position {positionId} in the date range between {startDate} and {endDate}", e);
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
        /// Returns the category 98, job 0 rows of several positions over an inclusive date range,
        /// keyed 1, 2, 3 in read order. Every position shares one list, and rows of different
        /// positions may interleave.
        /// </summary>
        public DagligResultatTabellListe ListDagligResultaterFromDateToDate(List<long> ansattNrList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            DagligResultatTabellListe result;
            IDataReader reader = null;

            var dbh = DataHelper.GetDataHelperObject();

            // The position ids are written into the SQL text as an IN clause. Only fromDate and
            // toDate are bound.
            var inClause = SQLHelper.ExpandInClause("ansatt_nr in ({0})", ansattNrList, 1000);

            // Only the IN clause goes through string.Format. The date placeholders are joined into
            // the format string itself, so the template's one format slot is {0}.
            string sel =
               string.Format("Select * from daglig_resultat where ({0}) and dato >=" + DataHelper.GetParameterName("fromDate") + " and dato <= "
                              + DataHelper.GetParameterName("toDate") + " and (kategori_nr = 98) and jobb_nr = 0", inClause);

            sel = new System.Text.StringBuilder(sel).ToString();

            try
            {
                try
                {
                    var parameters = new IDataParameter[]
                        {DataHelper.GetParameter("fromDate", fromDate), DataHelper.GetParameter("toDate", toDate)};

                    reader = transaction == null ?
                        dbh.ExecuteReader(CommandType.Text, sel, parameters) :
                        dbh.ExecuteReader(transaction, CommandType.Text, sel, parameters);
                }
                catch (Exception e)
                {
                    // The message reports how many positions were requested, not their ids, so its
                    // length does not grow with the list.
                    throw new CouldNotFetchDataException(
                        $"Error retrieving daglig_resultat for {ansattNrList.Count} positions between {fromDate} and {toDate}.", e);
                }

                var r = new DagligResultatTabellReader(reader);
                result = new DagligResultatTabellListe();

                var n = 1;
                while (reader.Read())
                {
                    var cargo = new DagligResultatTabellCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr,
                                                        r.DagligResultatInn, r.DagligResultatResultat, r.DagligResultatKorreksjon,
                                                        r.DagligResultatUt,
                                                        r.DagligResultatResultatMin, r.DagligResultatDager, r.DagligResultatGodkjent,
                                                        r.DagligResultatOverfort, r.KorrigertResultat, r.KorrigertResultatMin,
                                                        r.KorrigertResultatDager, r.DagligResultatInnDager, r.DagligResultatUtDager,
                                                        r.KorrTypeNr, r.DagligResultatKommerFra, r.FakturaTekst, r.IsLocked, r.OkBy, r.OkDate, r.IsOk);
                    result.Add(n, cargo);

                    n++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a single sum over all listed positions together, not one figure per position.
        /// The total is parsed into a float, so it carries float precision whatever type the
        /// database returns.
        /// </summary>
        public float GetAttendanceTotalHistoric(List<long> ansattNrList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            // Starting at 0 means that a reader returning no row at all leaves the method
            // returning 0.
            float resultTotal = 0;

            // Category 98 with jobb_nr 0 selects attendance rows. The range is inclusive at both
            // ends.
            string sqlBase =
               @"Select SUM(daglig_resultat_resultat) AS total from daglig_resultat where ({0}) and dato >=" + DataHelper.GetParameterName("fromDate") + " and dato <= "
                              + DataHelper.GetParameterName("toDate") + " and kategori_nr = 98 and jobb_nr = 0";

            // The helper is built with the caller's transaction and disposed at the end of the
            // using block. The inner finally closes the reader first, so the reader is never left
            // open past disposal.
            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, "GetAttendanceTotalHistoric"))
            {
                // The ids are placed in the SQL text as an IN part on ansatt_nr. Only the two
                // dates are bound parameters.
                var inClause = sqlInPartHelper.GetInPart(ansattNrList, "ansatt_nr");
                // sqlBase has only one format slot, {0}, for the IN part. The date placeholders
                // were concatenated in when sqlBase was built, so string.Format fills just that
                // slot.
                var sel = string.Format(sqlBase, inClause);
                sel = new System.Text.StringBuilder(sel).ToString();

                try
                {
                    try
                    {
                        var parameters = new IDataParameter[]
                            {DataHelper.GetParameter("fromDate", fromDate), DataHelper.GetParameter("toDate", toDate)};

                        reader = transaction == null ?
                            dataHelper.ExecuteReader(CommandType.Text, sel, parameters) :
                            dataHelper.ExecuteReader(transaction, CommandType.Text, sel, parameters);
                    }
                    catch (Exception e)
                    {
                        throw new CouldNotFetchDataException(
                            "Error retrieving sum of daglig_resultat_resultat from daglig_resultat for " +
                            $"{ansattNrList.Count} positions between {fromDate} and {toDate}.", e);
                    }

                    // Both ToString and float.TryParse with no culture argument use the current
                    // culture, so the decimal separator written by one is the one the other
                    // expects.
                    while (reader.Read())
                    {
                        // SUM over no matching rows gives NULL. That reads as an empty string,
                        // TryParse fails, and the total becomes 0, so an empty range returns 0
                        // instead of throwing. The aggregate yields a single row, so the loop
                        // assigns once.
                        if (!float.TryParse(reader["total"].ToString(), out resultTotal))
                        {
                            resultTotal = 0;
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
            }

            // The total is returned after the using block has ended, so the helper is already
            // disposed when the caller receives the value.
            return resultTotal;
        }

        /// <summary>
        /// Follows the same steps as GetAttendanceTotalHistoric, but sums categories 1000 to 1999,
        /// both ends included, in place of category 98. The job 0 condition and the inclusive date
        /// range apply in the same way.
        /// </summary>
        public float GetAbsenceTotalDateToDate(List<long> ansattNrList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            float resultTotal = 0;

            string sqlBase =
               @"Select SUM(daglig_resultat_resultat) AS total from daglig_resultat where ({0}) and dato >=" + DataHelper.GetParameterName("fromDate") + " and dato <= "
                              + DataHelper.GetParameterName("toDate") + " and (kategori_nr between 1000 and 1999) and jobb_nr = 0";

            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, "GetAbsenceTotalDateToDate"))
            {
                // The text returned for the caller's ids replaces {0} inside parentheses, so it
                // must be a complete condition on ansatt_nr by itself.
                var inClause = sqlInPartHelper.GetInPart(ansattNrList, "ansatt_nr");
                var sel = string.Format(sqlBase, inClause);
                sel = new System.Text.StringBuilder(sel).ToString();

                try
                {
                    try
                    {
                        var parameters = new IDataParameter[]
                            {DataHelper.GetParameter("fromDate", fromDate), DataHelper.GetParameter("toDate", toDate)};

                        reader = transaction == null ?
                            dataHelper.ExecuteReader(CommandType.Text, sel, parameters) :
                            dataHelper.ExecuteReader(transaction, CommandType.Text, sel, parameters);
                    }
                    catch (Exception e)
                    {
                        throw new CouldNotFetchDataException(
                            $"Error retrieving sum of daglig_resultat_resultat from daglig_resultat for absences for {ansattNrList.Count} positions between {fromDate} and {toDate}.",
                            e);
                    }

                    while (reader.Read())
                    {
                        // An empty range gives NULL from SUM and is read as 0, the same result as
                        // rows whose values add up to 0. A caller cannot tell the two cases apart
                        // from the returned float.
                        if (!float.TryParse(reader["total"].ToString(), out resultTotal))
                        {
                            resultTotal = 0;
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
            }

            // Example: two matching rows with values 1.5 and 2 give a total of 3.5, and a range
            // with no matching rows gives 0.
            return resultTotal;
        }

        /// <summary>
        /// Returns every category for one position over an inclusive date range, but only job 0
        /// rows that did not come from elsewhere. Keys run from 1 in read order, and an empty range
        /// gives an empty list.
        /// </summary>
        public DagligResultatTabellListe ListCalculatedDailyResultsFromDateToDate(long ansattNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            DagligResultatTabellListe result;
            IDataReader reader = null;

            var dbh = DataHelper.GetDataHelperObject();

            // coalesce turns a null daglig_resultat_kommer_fra into 0 before the comparison. This
            // selects the same rows as the IS NULL OR = 0 condition used by
            // ListDagligResultaterByDay.
            string sel =
                       "SELECT * FROM daglig_resultat WHERE ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " AND dato BETWEEN " +
                       DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " AND jobb_nr = 0 AND coalesce(daglig_resultat_kommer_fra, 0) = 0";

            try
            {
                try
                {
                    var parameters = new IDataParameter[]
                                     {DataHelper.GetParameter("ansattNr", ansattNr), DataHelper.GetParameter("fromDate", fromDate), DataHelper.GetParameter("toDate", toDate) };

                    reader = transaction == null ?
                        dbh.ExecuteReader(CommandType.Text, sel, parameters) :
                        dbh.ExecuteReader(transaction, CommandType.Text, sel, parameters);
                }
                catch (Exception e)
                {
                    throw new CouldNotFetchDataException(
                        $"Error retrieving from daglig_resultat_resultat for position {ansattNr} between {fromDate} and {toDate}", e);
                }

                var r = new DagligResultatTabellReader(reader);
                result = new DagligResultatTabellListe();

                var n = 1;
                while (reader.Read())
                {
                    var cargo = new DagligResultatTabellCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr,
                                                        r.DagligResultatInn, r.DagligResultatResultat, r.DagligResultatKorreksjon,
                                                        r.DagligResultatUt,
                                                        r.DagligResultatResultatMin, r.DagligResultatDager, r.DagligResultatGodkjent,
                                                        r.DagligResultatOverfort, r.KorrigertResultat, r.KorrigertResultatMin,
                                                        r.KorrigertResultatDager, r.DagligResultatInnDager, r.DagligResultatUtDager,
                                                        r.KorrTypeNr, r.DagligResultatKommerFra, r.FakturaTekst, r.IsLocked, r.OkBy, r.OkDate, r.IsOk);
                    result.Add(n, cargo);

                    n++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Lagre alle data for dagligResultat
        /// </summary>
        /// <param name="cargo">Objektet som skal lagres</param>
        /// <param name="transaction">Transaksjonsobjektet</param>
        public void LagreDagligResultater(DagligResultatTabellCargo cargo, ITransactionHelper transaction)
        {
            // IsNew decides between INSERT and UPDATE. An existing row marked as new would be
            // inserted again, and a new row not marked as new fails the update with no rows
            // affected.
            if (cargo.IsNew)
            {
                NyDagligResultat(cargo, transaction);
            }
            else
            {
                // RedigerDagligResultat is private, so within this class this method is the only
                // way a daily result gets updated.
                RedigerDagligResultat(cargo, transaction);
            }
        }

        /// <summary>
        /// Lagre en Resultatkorreksjon, verdiene er hentet ut fra cargo objektet
        /// </summary>
        /// <param name="cargo">ResultatkorreksjonCargo</param>
        /// <param name="transaction">ITransactionHelper</param>
        public void LagreResultatKorreksjon(ResultatkorreksjonCargo cargo, ITransactionHelper transaction)
        {
            // The creation time uses the parameter named "0" and is taken from DateTime.Now when
            // saved, not from the cargo.
            string sql = "INSERT INTO resultat_korreksjon" +
                         "(ansatt_nr,dato,jobb_nr, kategori_nr,bruker_id,resultat_korreksjon_verdi,resultat_korreksjon_opprettet,korreksjon_type_nr,resultat_korreksjon_grunn) " +
                         "VALUES (" + DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("Dato") +
                         "," + DataHelper.GetParameterName("JobbNr") + "," +
                         DataHelper.GetParameterName("KategoriNr") + "," + DataHelper.GetParameterName("BrukerId") +
                         "," + DataHelper.GetParameterName("Korreksjonsverdi") + "," +
                         DataHelper.GetParameterName("0") + "," +
                         DataHelper.GetParameterName("KorreksjonsTypeNr") + "," +
                         DataHelper.GetParameterName("Aarsaktekst") + ") ";

            // res is assigned only inside the try. The catch always throws, so the zero check
            // below runs only after the insert call returned normally.
            int res;

            try
            {
                var dbh = DataHelper.GetDataHelperObject();

                // Each name used here must equal one passed to GetParameterName in sql above. A
                // name with no matching placeholder in the VALUES list would leave that column
                // without a value.
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                        DataHelper.GetParameter("Dato", DataHelper.EmptyDateTime2Null1900(cargo.Dato)),
                        DataHelper.GetParameter("JobbNr", DataHelper.DecimalMin2dcnull(cargo.JobbNr)),
                        DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(cargo.KategoriNr)),
                        DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(cargo.BrukerId)),
                        DataHelper.GetParameter("Korreksjonsverdi", DataHelper.DoubleMinToDBNull(cargo.Korreksjonsverdi)),
                        DataHelper.GetParameter("0", DataHelper.EmptyDateTime2Null1900(
                                                DataHelper.DateTime2dbDateTimeFormat(DateTime.Now))),
                        DataHelper.GetParameter("KorreksjonsTypeNr", DataHelper.IntMin2inull(cargo.KorreksjonsTypeNr)),
                        DataHelper.GetParameter("Aarsaktekst", DataHelper.EmptyString2Null(cargo.Aarsaktekst))
                     };

                res = transaction == null ?
                    dbh.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    :
                              dbh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (DbException e)
            {
                // Only DbException is wrapped. Any other exception, such as one raised while
                // reading the cargo or building a parameter, reaches the caller unchanged.
                throw new CouldNotSaveDataException(
                    $"Error saving daglig_Resultat: position_id = {cargo.AnsattNr}, Date = {cargo.Dato}, Category = {cargo.KategoriNr}", e);
            }

            // An insert that reports 0 affected rows counts as a failure, just like a database
            // error.
            if (res == 0)
            {
                throw new CouldNotSaveDataException(
                    "Error, no rows affected saving daglig_resultat: position_id = " +
                    $"{cargo.AnsattNr}, Date = {cargo.Dato}, Category = {cargo.KategoriNr}");
            }
        }

        /// <summary>
        /// Inserts the same nine columns, converted the same way as in LagreResultatKorreksjon, but
        /// into position_in_result_correction, the table that ListInResultOnPositions reads. The
        /// affected-row count is not checked, so an insert reporting 0 rows raises no error here.
        /// </summary>
        public void SavePositionInResultCorrection(ResultatkorreksjonCargo cargo, ITransactionHelper transaction)
        {
            string sql = "INSERT INTO position_in_result_correction " +
                        "(ansatt_nr,dato,jobb_nr,kategori_nr,bruker_id,resultat_korreksjon_verdi,resultat_korreksjon_opprettet,korreksjon_type_nr,resultat_korreksjon_grunn) " +
                        "VALUES (" + DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("Dato") +
                        "," + DataHelper.GetParameterName("JobbNr") + "," +
                        DataHelper.GetParameterName("KategoriNr") + "," + DataHelper.GetParameterName("BrukerId") +
                        "," + DataHelper.GetParameterName("Korreksjonsverdi") + "," +
                        DataHelper.GetParameterName("0") + "," +
                        DataHelper.GetParameterName("KorreksjonsTypeNr") + "," +
                        DataHelper.GetParameterName("Aarsaktekst") + ") ";

            try
            {
                var dbh = DataHelper.GetDataHelperObject();

                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                        DataHelper.GetParameter("Dato", DataHelper.EmptyDateTime2Null1900(cargo.Dato)),
                        DataHelper.GetParameter("JobbNr", DataHelper.DecimalMin2dcnull(cargo.JobbNr)),
                        DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(cargo.KategoriNr)),
                        DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(cargo.BrukerId)),
                        DataHelper.GetParameter("Korreksjonsverdi", DataHelper.DoubleMinToDBNull(cargo.Korreksjonsverdi)),
                        DataHelper.GetParameter("0", DataHelper.EmptyDateTime2Null1900(
                                                DataHelper.DateTime2dbDateTimeFormat(DateTime.Now))),
                        DataHelper.GetParameter("KorreksjonsTypeNr", DataHelper.IntMin2inull(cargo.KorreksjonsTypeNr)),
                        DataHelper.GetParameter("Aarsaktekst", DataHelper.EmptyString2Null(cargo.Aarsaktekst))
                    };

                if (transaction == null)
                {
                    dbh.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dbh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException e)
            {
                // As in the other save methods, only a DbException is turned into
                // CouldNotSaveDataException. Other exceptions pass through unwrapped.
                throw new CouldNotSaveDataException(
                    $"Saving data to position_in_result_correction failed for position id {cargo.AnsattNr}"
                + $" Date and category: {cargo.Dato} {cargo.KategoriNr}", e);
            }
        }

        /// <summary>
        /// Returns true if a row in daglig_resultat exists at given dato and category, with is_locked = 1
        /// </summary>
        public bool CheckIfActivityAllocationIsLocked(long ansattNr, DateTime dato, long jobbNr,
            int kategoriNr, ITransactionHelper transaction)
        {
            // There is no try/catch, so any error from the count query reaches the caller as the
            // helper throws it.
            var dbh = DataHelper.GetDataHelperObject();

            // The date is bound as dato.Date, dropping the time part. The stored dato is compared
            // with midnight of the given day even when the caller passes a time.
            var parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr), DataHelper.GetParameter("Date", dato.Date),
                    DataHelper.GetParameter("jobbNr", jobbNr), DataHelper.GetParameter("kategoriNr", kategoriNr)
                };

            // All four key values must match and is_locked must equal 1. A row that exists but is
            // not locked counts the same as no row.
            string sqlQuery = "SELECT COUNT(*) FROM daglig_resultat WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") +
                              " AND dato = " + DataHelper.GetParameterName("Date") + " AND jobb_nr = " +
                              DataHelper.GetParameterName("jobbNr") + " AND kategori_nr = " + DataHelper.GetParameterName("kategoriNr") +
                              " AND is_locked=1";

            // COUNT(*) always returns one number, never null, so the conversion cannot hit DBNull.
            // Any count above 0 means locked.
            var rows = Convert.ToInt32(transaction == null ?
                dbh.ExecuteScalar(CommandType.Text, sqlQuery, parameters) :
                dbh.ExecuteScalar(transaction, CommandType.Text, sqlQuery, parameters), 
                                      System.Globalization.CultureInfo.InvariantCulture);

            // Example: one locked row gives rows = 1 and returns true. No row, or only an unlocked
            // one, gives 0 and returns false.
            return (rows != 0);
        }

        /// <summary>
        /// Leggger en ny daglig_resultat, verdiene er hentet ut fra cargo objektet 
        /// </summary>
        /// <param name="cargo">DagligResultatTabellCargo</param>
        /// /// <param name="transaction">ITransactionHelper</param>
        public void NyDagligResultat(DagligResultatTabellCargo cargo, ITransactionHelper transaction)
        {
            // The insert writes 21 columns. The cargo's OkBy, OkDate and IsOk values are not among
            // them, so this method does not write them.
            string sql = "INSERT INTO daglig_resultat" +
                         "(ansatt_nr,dato,jobb_nr,kategori_nr,daglig_resultat_inn,daglig_resultat_resultat,daglig_resultat_korreksjon,daglig_resultat_ut,daglig_resultat_resultat_min,daglig_resultat_dager,daglig_resultat_godkjent,daglig_resultat_overfort,korrigert_resultat,korrigert_resultat_min,korrigert_resultat_dager,daglig_resultat_inn_dager,daglig_resultat_ut_dager,korr_type_nr,daglig_resultat_kommer_fra,FakturaTekst,is_locked) " +
                         "VALUES (" + DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("Dato") + "," +
                         DataHelper.GetParameterName("JobbNr") + "," + DataHelper.GetParameterName("KategoriNr") + "," +
                         DataHelper.GetParameterName("DagligResultatInn") + "," +
                         DataHelper.GetParameterName("DagligResultatResultat") + "," +
                         DataHelper.GetParameterName("DagligResultatKorreksjon") + "," +
                         DataHelper.GetParameterName("DagligResultatUt") + "," +
                         DataHelper.GetParameterName("DagligResultatResultatMin") + "," +
                         DataHelper.GetParameterName("DagligResultatDager") + "," +
                         DataHelper.GetParameterName("DagligResultatGodkjent") + "," +
                         DataHelper.GetParameterName("DagligResultatOverfort") + "," +
                         DataHelper.GetParameterName("KorrigertResultat") + "," +
                         DataHelper.GetParameterName("KorrigertResultatMin") + "," +
                         DataHelper.GetParameterName("KorrigertResultatDager") + "," +
                         DataHelper.GetParameterName("DagligResultatInnDager") + "," +
                         DataHelper.GetParameterName("DagligResultatUtDager") + "," +
                         DataHelper.GetParameterName("KorrTypeNr") + "," +
                         DataHelper.GetParameterName("DagligResultatKommerFra") + "," +
                         DataHelper.GetParameterName("FakturaTekst") + "," +
                         DataHelper.GetParameterName("IsLocked") + ") ";

            int res;

            try
            {
                var dbh = DataHelper.GetDataHelperObject();

                // The *Min2null helpers turn a type's minimum value, used as "not set", into a
                // database null. DoubleMinToDBNull does the same for doubles.
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                        DataHelper.GetParameter("Dato", DataHelper.EmptyDateTime2Null1900(cargo.Dato)),
                        DataHelper.GetParameter("JobbNr", DataHelper.DecimalMin2dcnull(cargo.JobbNr)),
                        DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(cargo.KategoriNr)),
                        DataHelper.GetParameter("DagligResultatInn",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatInn)),
                        DataHelper.GetParameter("DagligResultatResultat",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatResultat)),
                        DataHelper.GetParameter("DagligResultatKorreksjon",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatKorreksjon)),
                        DataHelper.GetParameter("DagligResultatUt", DataHelper.DoubleMinToDBNull(cargo.DagligResultatUt)),
                        DataHelper.GetParameter("DagligResultatResultatMin",
                                                DataHelper.IntMin2inull(cargo.DagligResultatResultatMin)),
                        DataHelper.GetParameter("DagligResultatDager",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatDager)),
                        DataHelper.GetParameter("DagligResultatGodkjent",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatGodkjent)),
                        DataHelper.GetParameter("DagligResultatOverfort",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatOverfort)),
                        DataHelper.GetParameter("KorrigertResultat",
                                                DataHelper.DoubleMinToDBNull(cargo.KorrigertResultat)),
                        DataHelper.GetParameter("KorrigertResultatMin",
                                                DataHelper.DoubleMinToDBNull(cargo.KorrigertResultatMin)),
                        DataHelper.GetParameter("KorrigertResultatDager",
                                                DataHelper.DoubleMinToDBNull(cargo.KorrigertResultatDager)),
                        DataHelper.GetParameter("DagligResultatInnDager",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatInnDager)),
                        DataHelper.GetParameter("DagligResultatUtDager",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatUtDager)),
                        DataHelper.GetParameter("KorrTypeNr", DataHelper.IntMin2inull(cargo.KorrTypeNr)),
                        DataHelper.GetParameter("DagligResultatKommerFra",
                                                DataHelper.IntMin2inull(cargo.DagligResultatKommerFra)),
                        DataHelper.GetParameter("FakturaTekst", DataHelper.NullToDbNull(cargo.FakturaTekst)),
                        DataHelper.GetParameter("IsLocked", DataHelper.Bool2Int(cargo.IsLocked))

                    };

                // The row count returned by ExecuteNonQuery is kept in res for the zero check
                // after the try.
                res = transaction == null ?
                    dbh.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    :
                              dbh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (DbException e)
            {
                // A duplicate key or any other database error arrives here as a DbException and is
                // rethrown with the key values that were being inserted.
                throw new CouldNotSaveDataException(
                    $"Error inserting into daglig_resultat position_id= {cargo.AnsattNr}, " +
                    $"date = {cargo.Dato}, Category = {cargo.KategoriNr}", e);
            }

            // A successful insert is expected to affect exactly one row. 0 is reported as an error
            // with the key values.
            if (res == 0)
            {
                throw new CouldNotSaveDataException(
                    "Error, no rows affected saving daglig_resultat: position_id==" +
                    cargo.AnsattNr + " Date and category:" + cargo.Dato + " " + cargo.KategoriNr);
            }
        }

        /// <summary>
        /// Inserts every cargo in results, whatever its IsNew value, so no row is ever updated this
        /// way. results is turned into a list once with ToList, so a lazy sequence is enumerated a
        /// single time before BatchInsert uses it.
        /// </summary>
        public void CalculationInsertDagligResultatBatch(IEnumerable<DagligResultatTabellCargo> results,
            ITransactionHelper transaction)
        {
            // The projected values must stay in the same order as the column list, because
            // BatchInsert pairs them by position.
            BatchInsert("INSERT INTO daglig_resultat " +
                    "(ansatt_nr, dato, jobb_nr, kategori_nr, daglig_resultat_inn, daglig_resultat_resultat, daglig_resultat_korreksjon," +
                    "daglig_resultat_ut, daglig_resultat_resultat_min, daglig_resultat_dager, daglig_resultat_godkjent, " +
                    "daglig_resultat_overfort, korrigert_resultat, korrigert_resultat_min, korrigert_resultat_dager," +
                    "daglig_resultat_inn_dager, daglig_resultat_ut_dager, korr_type_nr, daglig_resultat_kommer_fra, FakturaTekst, is_locked)",
                results.ToList(), 
                dailyResult => new List<object>{
                        dailyResult.AnsattNr,
                        dailyResult.Dato,
                        DataHelper.LongMin2null(dailyResult.JobbNr),
                        DataHelper.IntMin2inull(dailyResult.KategoriNr),
                        DataHelper.DoubleMinToDBNull(dailyResult.DagligResultatInn),
                        DataHelper.DoubleMinToDBNull(dailyResult.DagligResultatResultat),
                        DataHelper.DoubleMinToDBNull(dailyResult.DagligResultatKorreksjon),
                        DataHelper.DoubleMinToDBNull(dailyResult.DagligResultatUt),
                        DataHelper.IntMin2inull(dailyResult.DagligResultatResultatMin),
                        DataHelper.DoubleMinToDBNull(dailyResult.DagligResultatDager),
                        dailyResult.DagligResultatGodkjent,
                        dailyResult.DagligResultatOverfort,
                        DataHelper.DoubleMinToDBNull(dailyResult.KorrigertResultat),
                        DataHelper.DoubleMinToDBNull(dailyResult.KorrigertResultatMin),
                        DataHelper.DoubleMinToDBNull(dailyResult.KorrigertResultatDager),
                        DataHelper.DoubleMinToDBNull(dailyResult.DagligResultatInnDager),
                        DataHelper.DoubleMinToDBNull(dailyResult.DagligResultatUtDager),
                        DataHelper.IntMin2inull(dailyResult.KorrTypeNr),
                        DataHelper.IntMin2inull(dailyResult.DagligResultatKommerFra),
                        dailyResult.FakturaTekst,
                        dailyResult.IsLocked

                    }, 1, transaction);
        }

        /// <summary>
        /// Redigerer en opprinnelig daglig_resultat, verdiene er hentet ut fra cargo objektet 
        /// </summary>
        /// <param name="cargo">DagligResultatTabellCargo</param>
        /// <param name="transaction">ITransactionHelper</param>
        private void RedigerDagligResultat(DagligResultatTabellCargo cargo, ITransactionHelper transaction)
        {
            // The row is identified by all four key columns: position, date, job and category.
            // Only the value columns are changed.
            string sql = "UPDATE daglig_resultat SET daglig_resultat_inn=" +
                         DataHelper.GetParameterName("DagligResultatInn1")
                         + ",daglig_resultat_resultat=" + DataHelper.GetParameterName("DagligResultatResultat1") +
                         ",daglig_resultat_korreksjon=" + DataHelper.GetParameterName("DagligResultatKorreksjon1") +
                         ",daglig_resultat_ut=" + DataHelper.GetParameterName("DagligResultatUt1") +
                         ",daglig_resultat_resultat_min=" + DataHelper.GetParameterName("DagligResultatResultatMin1") +
                         ",daglig_resultat_dager=" + DataHelper.GetParameterName("DagligResultatDager1") +
                         ",daglig_resultat_godkjent=" + DataHelper.GetParameterName("DagligResultatGodkjent1") +
                         ",daglig_resultat_overfort=" + DataHelper.GetParameterName("DagligResultatOverfort1") +
                         ",korrigert_resultat=" + DataHelper.GetParameterName("KorrigertResultat1") +
                         ",korrigert_resultat_min=" + DataHelper.GetParameterName("KorrigertResultatMin1") +
                         ",korrigert_resultat_dager=" + DataHelper.GetParameterName("KorrigertResultatDager1") +
                         ",daglig_resultat_inn_dager=" + DataHelper.GetParameterName("DagligResultatInnDager1") +
                         ",daglig_resultat_ut_dager=" + DataHelper.GetParameterName("DagligResultatUtDager1") +
                         ",korr_type_nr=" + DataHelper.GetParameterName("KorrTypeNr1") +
                         ",daglig_resultat_kommer_fra=" + DataHelper.GetParameterName("DagligResultatKommerFra1") +
                         ", FakturaTekst = " + DataHelper.GetParameterName("FakturaTekst1") +
                         ", is_locked=" + DataHelper.GetParameterName("IsLocked1") +
                         " WHERE ansatt_nr=" + DataHelper.GetParameterName("AnsattNr1")
                         + " and dato=" + DataHelper.GetParameterName("Dato1") +
                         " and jobb_nr=" + DataHelper.GetParameterName("JobbNr1") +
                         " and kategori_nr=" + DataHelper.GetParameterName("KategoriNr1");

            int res;

            try
            {
                var dbh = DataHelper.GetDataHelperObject();

                // Each value goes through the same conversion helper NyDagligResultat uses for
                // that column, including the four key values in the WHERE clause. A row inserted
                // from a cargo is therefore found again by updating with the same cargo's keys.
                var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("DagligResultatInn1",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatInn)),
                        DataHelper.GetParameter("DagligResultatResultat1",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatResultat)),
                        DataHelper.GetParameter("DagligResultatKorreksjon1",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatKorreksjon)),
                        DataHelper.GetParameter("DagligResultatUt1", DataHelper.DoubleMinToDBNull(cargo.DagligResultatUt)),
                        DataHelper.GetParameter("DagligResultatResultatMin1",
                                                DataHelper.IntMin2inull(cargo.DagligResultatResultatMin)),
                        DataHelper.GetParameter("DagligResultatDager1",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatDager)),
                        DataHelper.GetParameter("DagligResultatGodkjent1",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatGodkjent)),
                        DataHelper.GetParameter("DagligResultatOverfort1",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatOverfort)),
                        DataHelper.GetParameter("KorrigertResultat1",
                                                DataHelper.DoubleMinToDBNull(cargo.KorrigertResultat)),
                        DataHelper.GetParameter("KorrigertResultatMin1",
                                                DataHelper.DoubleMinToDBNull(cargo.KorrigertResultatMin)),
                        DataHelper.GetParameter("KorrigertResultatDager1",
                                                DataHelper.DoubleMinToDBNull(cargo.KorrigertResultatDager)),
                        DataHelper.GetParameter("DagligResultatInnDager1",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatInnDager)),
                        DataHelper.GetParameter("DagligResultatUtDager1",
                                                DataHelper.DoubleMinToDBNull(cargo.DagligResultatUtDager)),
                        DataHelper.GetParameter("KorrTypeNr1", DataHelper.IntMin2inull(cargo.KorrTypeNr)),
                        DataHelper.GetParameter("DagligResultatKommerFra1",
                                                DataHelper.IntMin2inull(cargo.DagligResultatKommerFra)),
                        DataHelper.GetParameter("FakturaTekst1", DataHelper.NullToDbNull(cargo.FakturaTekst)),
                        DataHelper.GetParameter("IsLocked1", DataHelper.Bool2Int(cargo.IsLocked)),


                        DataHelper.GetParameter("AnsattNr1", cargo.AnsattNr),
                        DataHelper.GetParameter("Dato1", DataHelper.EmptyDateTime2Null1900(cargo.Dato)),
                        DataHelper.GetParameter("JobbNr1", DataHelper.DecimalMin2dcnull(cargo.JobbNr)),
                        DataHelper.GetParameter("KategoriNr1", DataHelper.IntMin2inull(cargo.KategoriNr)),
                        DataHelper.GetParameter("IsOk", DataHelper.Bool2Int(cargo.IsOk)),
                        DataHelper.GetParameter("OkDate", DataHelper.EmptyNullableDateTime2DbNull(cargo.OkDate)),
                        DataHelper.GetParameter("OkBy", DataHelper.EmptyString2Null(cargo.OkBy))
                     };

                // res holds the number of rows the UPDATE changed, which the check after the try
                // compares with 0.
                res = transaction == null ?
                    dbh.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    :
                              dbh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (DbException e)
            {
                // Only DbException is wrapped here, as in the insert. An update that matches no
                // row throws nothing at this point and is caught by the row-count check below.
                throw new CouldNotSaveDataException(
                    $"Error updating daglig_resultat: position_id= {cargo.AnsattNr}, " +
                    $"Date = {cargo.Dato} Category = {cargo.KategoriNr}", e);
            }

            // 0 affected rows means no row exists with this key, so the update is reported as
            // failed instead of silently inserting.
            if (res == 0)
            {
                throw new CouldNotSaveDataException(
                    "Error, no rows affected updating daglig_resultat, position_id = " +
                    $"{cargo.AnsattNr}, Date = {cargo.Dato}, Category = {cargo.KategoriNr}");
            }
        }

        /// <summary>
        /// Sletter en daglig_resultat gitt primary key
        /// </summary>
        /// <param name="ansattNr">Primary key ansatt instans</param>
        /// <param name="date">Primary key dato</param>
        /// <param name="jobbNr">Primary key jobb instans</param>
        /// <param name="kategoriNr">Primary key Kategori instans</param>
        /// <param name="transaction">Transaksjonsobject</param>
        public void DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNr(long ansattNr, DateTime date, long jobbNr,
                                                           int kategoriNr, ITransactionHelper transaction)
        {
            // Only rows that match all four values are removed. A key with no row deletes nothing
            // and raises no error, since no count is checked.
            string kom = "delete from daglig_resultat where ansatt_nr = " + DataHelper.GetParameterName("ansattNr") +
                         " and dato = " + DataHelper.GetParameterName("date") +
                         " and jobb_nr = " + DataHelper.GetParameterName("jobbNr") +
                         " and kategori_nr = " +
                         DataHelper.GetParameterName("kategoriNr");

            try
            {
                IDataHelper dbh = DataHelper.GetDataHelperObject();

                // The date is bound as passed, not as date.Date as in HentDagligResultat and
                // CheckIfActivityAllocationIsLocked, so a time part in the argument takes part in
                // the match.
                var parameters =
                    new IDataParameter[]
                        {
                            DataHelper.GetParameter("ansattNr", ansattNr), DataHelper.GetParameter("date", date),
                            DataHelper.GetParameter("jobbNr", jobbNr),
                            DataHelper.GetParameter("kategoriNr", kategoriNr),
                        };

                if (transaction == null)
                {
                    dbh.ExecuteScalar(CommandType.Text, kom, parameters);
                }
                else
                {
                    dbh.ExecuteScalar(transaction, CommandType.Text, kom, parameters);
                }
            }
            catch (Exception e)
            {
                // Every failure, not only a database error, is rethrown as
                // CouldNotDeleteDataException with the original exception kept as the inner
                // exception.
                throw new CouldNotDeleteDataException(
                    $"Error deleting from daglig_resultat position_id= {ansattNr}, Date = {date}", e);
            }
        }

        /// <summary>
        /// Henter en gitt daglig_resultat med primary keys
        /// </summary>
        /// <param name="ansattNr">def</param>
        /// <param name="dato">def</param>
        /// <param name="jobbNr">def</param>
        /// <param name="kategoriNr">def</param>
        /// <param name="transaction">def</param>
        /// <returns>Et dagsresultat eller null om ingen ble funnet</returns>
        public DagligResultatTabellCargo HentDagligResultat(long ansattNr, DateTime dato, long jobbNr, int kategoriNr, ITransactionHelper transaction)
        {
            var dbh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // cargo stays null unless a row is read, and that null is what the caller receives for
            // a key with no row.
            DagligResultatTabellCargo cargo = null;

            var komm = "SELECT * FROM daglig_resultat WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") +
                " AND dato = " + DataHelper.GetParameterName("Date") +
                " AND jobb_nr = " + DataHelper.GetParameterName("jobbNr") +
                " AND kategori_nr = " + DataHelper.GetParameterName("kategoriNr");

            // There is no catch here, so query and mapping errors reach the caller unwrapped,
            // while finally still closes the reader.
            try
            {
                // dato.Date is bound so the lookup ignores the time part of the argument, as
                // CheckIfActivityAllocationIsLocked does for the same four keys.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("ansattNr", ansattNr), DataHelper.GetParameter("Date", dato.Date),
                    DataHelper.GetParameter("jobbNr", jobbNr), DataHelper.GetParameter("kategoriNr", kategoriNr)
                };

                reader = transaction == null ?
                    dbh.ExecuteReader(CommandType.Text, komm, parameters)
                    :
                    dbh.ExecuteReader(transaction, CommandType.Text, komm, parameters);

                // Only the first row is read. If none matches, null is returned.
                if (reader.Read())
                {
                    // The wrapper is created only after Read has moved to the first row. Its
                    // properties then come from that row, just as in the list methods that create
                    // it before their loop.
                    var r = new DagligResultatTabellReader(reader);

                    // The key fields come from the arguments, not from the row. The date keeps any
                    // time part the caller passed, even though the query matched on dato.Date.
                    cargo = new DagligResultatTabellCargo(ansattNr, dato, jobbNr, kategoriNr,
                                                    r.DagligResultatInn, r.DagligResultatResultat, r.DagligResultatKorreksjon, r.DagligResultatUt,
                                                    r.DagligResultatResultatMin, r.DagligResultatDager, r.DagligResultatGodkjent,
                                                    r.DagligResultatOverfort, r.KorrigertResultat, r.KorrigertResultatMin,
                                                    r.KorrigertResultatDager, r.DagligResultatInnDager, r.DagligResultatUtDager,
                                                    r.KorrTypeNr, r.DagligResultatKommerFra, r.FakturaTekst, r.IsLocked, r.OkBy, r.OkDate, r.IsOk);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return cargo;
        }

        /// <summary>
        /// Reassigns correction rows from one position id to another for an inclusive date range in
        /// a single UPDATE. Nothing is read first and no row count is checked, so a range with no
        /// rows changes nothing and reports nothing.
        /// </summary>
        public void MoveResultCorrectionsToNewPosition(long oldPositionId, long newPositionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            var dbh = DataHelper.GetDataHelperObject();

            var parameters = new[]
                             {
                                 DataHelper.GetParameter("newPositionId", newPositionId),
                                 DataHelper.GetParameter("oldPositionId", oldPositionId),
                                 DataHelper.GetParameter("fromDate", fromDate),
                                 DataHelper.GetParameter("toDate", toDate)
                             };

            // Only rows in resultat_korreksjon are moved, inclusive of both dates. Rows in
            // position_in_result_correction stay on the old position.
            var sqlQuery = @"UPDATE resultat_korreksjon SET ansatt_nr = " + DataHelper.GetParameterName("newPositionId") +
                           " WHERE ansatt_nr = " + DataHelper.GetParameterName("oldPositionId") + " AND dato BETWEEN " +
                           DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");

            // There is no try/catch, so a failing update surfaces as the helper's own exception
            // and not as CouldNotSaveDataException.
            if (transaction == null)
            {
                dbh.ExecuteNonQuery(CommandType.Text, sqlQuery, parameters);
            }
            else
            {
                dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, parameters);
            }
        }

        /// <summary>
        /// Creates correction rows for the new position from the old position's daily results on
        /// the day before transitionDate, one per row in the listed categories. Example: with
        /// transitionDate on day D, rows dated D minus one day are read, and each inserted row
        /// keeps that date, its job and its category but takes newPositionId.
        /// </summary>
        public void CopyOutResultsToNewPosition(long oldPositionId, long newPositionId, DateTime transitionDate, IEnumerable<int> categoryList, bool resultsInDays, ITransactionHelper transaction)
        {
            IDataHelper dbh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // today has no time part and becomes the creation time of every inserted row.
            // LagreResultatKorreksjon instead stores DateTime.Now at the moment of saving.
            var today = DateTime.Today;

            // The column name is spliced into the SQL text, not bound as a parameter. It is only
            // ever one of these two fixed names, chosen by whether results are counted in days or
            // in hours.
            string resultColumn = resultsInDays ? "daglig_resultat_ut_dager" : "daglig_resultat_ut";

            // The category ids are written into the SQL text. Every copied row must match both the
            // date and one of these categories.
            var categoryInClause = SQLHelper.ExpandInClause(" kategori_nr IN ({0})", categoryList);

            // Copies the previous position's closing out-values into position_in_result_correction
            // as add corrections (type 2) on the new position, all in one INSERT ... SELECT. The
            // placeholders are filled in order: {0} is the result column name and {1} the category
            // filter. The third format argument has no placeholder, so the reason text reaches the
            // row only through the TransferredFromPreviousPosition parameter.
            var sqlQuery = 
                string.Format(@"INSERT INTO position_in_result_correction (ansatt_nr, dato, jobb_nr, kategori_nr, bruker_id, resultat_korreksjon_verdi, resultat_korreksjon_opprettet, korreksjon_type_nr, resultat_korreksjon_grunn)
                SELECT " + DataHelper.GetParameterName("newPositionId") + ", dato, jobb_nr, kategori_nr, " + DataHelper.GetParameterName("DEFAULT_ADMIN_USERNAME") + ",  {0}, " + 
                DataHelper.GetParameterName("today") + ", 2 /*add*/, " + DataHelper.GetParameterName("TransferredFromPreviousPosition") + " from daglig_resultat where ansatt_nr = " + 
                DataHelper.GetParameterName("oldPositionId") + " and dato = " + DataHelper.GetParameterName("oneDayBeforeTransitionDate") + " and ({1})", resultColumn, categoryInClause, Calmeria.Resources.WinTid.TransferredFromPreviousPosition);
                          
            try
            {
                // The user column is filled from a fixed name bound here, so every copied row
                // shows the same user and not the caller. The day before is found with
                // AddDays(-1), which keeps any time part of transitionDate in the bound value.
                var parameters = new[]
                                 {
                                     DataHelper.GetParameter("newPositionId", newPositionId),
                                     DataHelper.GetParameter("DEFAULT_ADMIN_USERNAME", "Administrasjon"),
                                     DataHelper.GetParameter("today", today),
                                     DataHelper.GetParameter("TransferredFromPreviousPosition", Calmeria.Resources.WinTid.TransferredFromPreviousPosition),
                                     DataHelper.GetParameter("oldPositionId", oldPositionId),
                                     DataHelper.GetParameter("oneDayBeforeTransitionDate", transitionDate.AddDays(-1))
                                 };

                // The INSERT ... SELECT is run through ExecuteReader, and the returned reader is
                // never read, only closed in finally.
                if (transaction == null)
                {
                    reader = dbh.ExecuteReader(CommandType.Text, sqlQuery, parameters);
                }
                else
                {
                    reader = dbh.ExecuteReader(transaction, CommandType.Text, sqlQuery, parameters);
                }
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
        /// Deletes every position_in_result_correction row for the listed positions, with no limit
        /// on date, job or category.
        /// </summary>
        public void DeleteInResultsFromPositions(List<long> positionIdList, ITransactionHelper transaction)
        {
            // An empty list returns early, before an IN clause with no ids would be built.
            if (!positionIdList.Any())
            {
                return;
            }

            var dbh = DataHelper.GetDataHelperObject();
            // The ids are written into the statement text, so ExecuteNonQuery is called with no
            // parameters.
            var positionInClause = SQLHelper.ExpandInClause(" ansatt_nr IN ({0})", positionIdList, 1000);
            var sqlQuery = string.Format(@"DELETE FROM position_in_result_correction WHERE {0}", positionInClause);

            // There is no try/catch, so database errors reach the caller unwrapped, and no count
            // of deleted rows is checked.
            if (transaction == null)
            {
                dbh.ExecuteNonQuery(CommandType.Text, sqlQuery);
            }
            else
            {
                dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery);
            }
        }

        /// <summary>
        /// Reads every stored row of position_in_result_correction for the listed positions, across
        /// all dates and types, in database order. Unlike ListResultatKorreksjonForPosition, it
        /// does not include rows from resultat_korreksjon.
        /// </summary>
        public List<ResultatkorreksjonCargo> ListInResultOnPositions(List<long> positionIdList, ITransactionHelper transaction)
        {
            var resultatkorreksjonCargoList = new List<ResultatkorreksjonCargo>();

            // An empty list returns an empty result without querying.
            if (!positionIdList.Any())
            {
                return resultatkorreksjonCargoList;
            }

            var dbh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            var positionInClause = SQLHelper.ExpandInClause(" ansatt_nr IN ({0})", positionIdList, 1000);
            var sqlQuery = string.Format(@"SELECT * FROM position_in_result_correction WHERE {0}", positionInClause);

            try
            {
                // With the ids already in the text, ExecuteReader is called without a parameter
                // array.
                reader = transaction == null ? 
                         dbh.ExecuteReader(CommandType.Text, sqlQuery) :
                         dbh.ExecuteReader(transaction, CommandType.Text, sqlQuery);

                // ResultatKorreksjonReader can map these rows because this table has the columns
                // that the UNION in ListResultatKorreksjonForPosition selects from it under the
                // same names.
                var r = new ResultatKorreksjonReader(reader);

                while (reader.Read())
                {
                    var cargo = new ResultatkorreksjonCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr, r.Korreksjonverdi,
                        r.Aarsak, r.KorreksjonTypeNr, r.BrukerId, r.KorreksjonOpprettet);

                    resultatkorreksjonCargoList.Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // When no rows match, the list comes back empty, the same as when the id list was
            // empty.
            return resultatkorreksjonCargoList;
        }
    }
}
