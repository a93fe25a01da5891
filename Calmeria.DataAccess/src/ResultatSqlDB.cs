/*
 * Reads stored daily results, employee-date rows and stamps for positions and maps them into cargo
 * lists, keyed lists and dictionaries for callers. Most methods follow one path: build SQL text
 * with IN fragments and named parameters, open a reader through the data helper with or without
 * the caller's transaction, copy each row through a column reader into a cargo, and close the
 * reader in a finally block. A few methods use Dapper or ExecuteScalar instead.
 * HentPeriodeResultat groups date-ordered rows into per-day cargos while keeping running period
 * sums. The instance holds no state besides the static logger, and HentResultatListeDagAkkumulerte
 * and GetDayResultList read a ResultatKategoriListe of the shape
 * GetResultsCategoriesForPositionListOnDate builds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Utlaan;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Employee;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Registrering;
using Calmeria.DataAccess.Resultat;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Reads daily results (daglig_resultat) and related stamp and employee-date rows. In
    /// daglig_resultat, jobb_nr 0 is the position's own result row, a positive jobb_nr is a job,
    /// and a negative jobb_nr is a cost centre stored negated (jobb_nr -12 is ks_id 12). Every
    /// method passes the transaction through when one is given, so reads can see uncommitted work
    /// in it.
    /// </summary>
    public class ResultatSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One logger shared by every instance. Each catch block that traces through it then uses a
        /// bare throw, so callers still get the original exception with its original stack trace.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ResultatSqlDB));

        /// <summary>
        /// The constructor only writes entry and exit traces. There is nothing to set up, so one
        /// instance can serve any number of calls in any order.
        /// </summary>
        public ResultatSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }
        /// <summary>
        /// Returns only jobb_nr 0 rows for the given positions, with both ends of the interval
        /// included, ordered by date.
        /// </summary>
        public List<DagligResultatTabellCargo> ListDagligResultat(List<long> positionsIdList, DateTimeInterval dateTimeInterval, 
            ITransactionHelper transaction)
        {
            var result = new List<DagligResultatTabellCargo>();
            IDataReader reader = null;
            // A data helper is fetched on every call rather than kept on the instance, so
            // concurrent calls on one object do not share a helper through this class.
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // {0} is filled with the position condition from the IN helper and sits alone inside
            // brackets, so an OR in that condition cannot bind to the date or jobb_nr tests that
            // follow. BETWEEN includes both ends, so a row dated exactly at dateTimeInterval.End
            // is returned.
            string strSQL = "SELECT * FROM daglig_resultat WHERE ({0}) AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + " AND jobb_nr=0 ORDER BY dato";
            // The IN part is built by the helper and only lives inside this using block, so the
            // query must run before the block ends.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "ListDagligResultat"))
            {
                // GetInPart is given the column name, so it returns a complete condition on
                // ansatt_nr rather than a bare value list; that is why strSQL places the result
                // alone inside brackets.
                string idInClause = inPartHelper.GetInPart(positionsIdList, "ansatt_nr");
                string sql = string.Format(strSQL, idInClause);
                try
                {
                    // Start and End are bound as DateTime parameters, so no date text is written
                    // into the SQL here.
                    IDataParameter[] datoParam =
                        {
                            DataHelper.GetParameter("Start", dateTimeInterval.Start),
                            DataHelper.GetParameter("End", dateTimeInterval.End)
                        };
                    // The two branches differ only in whether the caller's transaction is passed.
                    // The same pattern recurs in nearly every reader-based method in this class.
                    reader = transaction == null
                                 ? dataHelperObject.ExecuteReader(CommandType.Text, sql, datoParam)
                                 : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, datoParam);
                    // The column reader is created once and reads whichever row reader.Read() has
                    // just moved to.
                    var dataReader = new DagligResultatTabellReader(reader);
                    while (reader.Read())
                    {
                        // Every column is copied into the cargo in the constructor's positional
                        // order. The same argument list appears in four other methods of this
                        // class, so a change to the DagligResultatTabellCargo constructor has to
                        // be made in all five places.
                        var cargo = new DagligResultatTabellCargo(dataReader.AnsattNr, dataReader.Dato, dataReader.JobbNr, dataReader.KategoriNr,
                               dataReader.DagligResultatInn, dataReader.DagligResultatResultat, dataReader.DagligResultatKorreksjon, dataReader.DagligResultatUt,
                               dataReader.DagligResultatResultatMin, dataReader.DagligResultatDager, dataReader.DagligResultatGodkjent, dataReader.DagligResultatOverfort,
                               dataReader.KorrigertResultat, dataReader.KorrigertResultatMin, dataReader.KorrigertResultatDager, dataReader.DagligResultatInnDager, dataReader.DagligResultatUtDager, dataReader.KorrTypeNr, dataReader.DagligResultatKommerFra, dataReader.FakturaTekst, dataReader.IsLocked, dataReader.OkBy, dataReader.OkDate, dataReader.IsOk);
                        result.Add(cargo);
                    }

                }
                catch (Exception ex)
                {
                    // The message gives context for the trace only; the bare throw that follows
                    // hands the unchanged exception to the caller after the finally below has
                    // closed the reader.
                    Log.TraceCatch("Failure listing daily results cargos for positions in date interval", ex);
                    throw;
                }
                finally
                {
                    // The reader is closed on both success and failure so the connection is not
                    // left busy.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            // An interval with no matching rows returns an empty list, not null.
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Groups rows by position, then by date. Each date holds a list because one position and
        /// day can have a row per job, cost centre and category.
        /// </summary>
        public Dictionary<long, Dictionary<DateTime, List<DagligResultatTabellCargo>>> ListDayResultsForPositionsInInterval(List<long> positionIds, DateTime fromDate, DateTime toDate, List<long> jobNrs, ITransactionHelper transaction)
        {
            // The trace records the inputs; a null position or job list is valid here and simply
            // removes that filter.
            Log.TraceEntry(positionIds, fromDate, toDate, jobNrs, transaction);
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // {0} and {1} each receive either an empty string or a fragment starting with AND, so
            // the WHERE stays valid whether none, one or both filters are present.
            string strSQL = "SELECT * FROM daglig_resultat " +
                            "WHERE dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + 
                            " {0} {1} " +
                            "ORDER BY dato";
            try
            {
                // A null or empty position list adds no filter, so every position in the date
                // range is returned.
                string idInClause = "";
                if (!positionIds.IsNullOrEmpty())
                {
                    // The result is a full ansatt_nr IN condition; it is placed inside brackets on
                    // the next line so it behaves as a single term after AND.
                    var clause = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionIds);
                    idInClause = $"AND ({clause})";
                }

                // A null or empty job list likewise adds no filter, so rows for jobs, cost centres
                // and jobb_nr 0 all come back.
                string jobInClause = "";
                if (!jobNrs.IsNullOrEmpty())
                {
                    // Job numbers may include 0 and negative values, so own-result and cost-centre
                    // rows can be selected here alongside jobs.
                    var clause = SQLHelper.ExpandInClause("jobb_nr IN ({0})", jobNrs);
                    jobInClause = $"AND ({clause})";
                }

                // Both fragments start with AND, so their order in the format string does not
                // change the result.
                string sql = string.Format(strSQL, jobInClause, idInClause);
                // Only the two dates are bound as parameters; the position and job values are
                // written into the SQL text by ExpandInClause.
                IDataParameter[] datoParam =
                {
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };
                reader = transaction == null
                             ? dataHelperObject.ExecuteReader(CommandType.Text, sql, datoParam)
                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, datoParam);
                // The outer key is ansatt_nr and the inner key is dato. A position with no rows in
                // the range gets no entry, so callers cannot index the map by every requested id
                // without checking for the key first.
                var rv = new Dictionary<long, Dictionary<DateTime, List<DagligResultatTabellCargo>>>();
                while (reader.Read())
                {
                    // A new column reader is built for every row here. It wraps the same reader,
                    // so the values it returns are those of the row Read() has just moved to.
                    var dataReader = new DagligResultatTabellReader(reader);
                    var cargo = new DagligResultatTabellCargo(
                        dataReader.AnsattNr,
                        dataReader.Dato,
                        dataReader.JobbNr,
                        dataReader.KategoriNr,
                        dataReader.DagligResultatInn,
                        dataReader.DagligResultatResultat,
                        dataReader.DagligResultatKorreksjon,
                        dataReader.DagligResultatUt,
                        dataReader.DagligResultatResultatMin,
                        dataReader.DagligResultatDager,
                        dataReader.DagligResultatGodkjent,
                        dataReader.DagligResultatOverfort,
                        dataReader.KorrigertResultat,
                        dataReader.KorrigertResultatMin,
                        dataReader.KorrigertResultatDager,
                        dataReader.DagligResultatInnDager,
                        dataReader.DagligResultatUtDager,
                        dataReader.KorrTypeNr,
                        dataReader.DagligResultatKommerFra,
                        dataReader.FakturaTekst, 
                        dataReader.IsLocked,
                        dataReader.OkBy,
                        dataReader.OkDate, 
                        dataReader.IsOk);
                    // Inner maps and lists are created on the first row for each key. Rows arrive
                    // ordered by date, so each day's list keeps database order.
                    if (!rv.ContainsKey(cargo.AnsattNr))
                    {
                        rv.Add(cargo.AnsattNr, new Dictionary<DateTime, List<DagligResultatTabellCargo>>());
                    }

                    // The second check runs for every row, including the first row for a position,
                    // where the inner map was just created empty.
                    if (!rv[cargo.AnsattNr].ContainsKey(cargo.Dato))
                    {
                        rv[cargo.AnsattNr].Add(cargo.Dato, new List<DagligResultatTabellCargo>());
                    }

                    // Example: two rows for position 7 on one date, with jobb_nr 0 and jobb_nr 15,
                    // both go into rv[7][date] in the order the database returns them.
                    rv[cargo.AnsattNr][cargo.Dato].Add(cargo);
                }

                // The return inside the try still runs the finally, so the reader is closed before
                // the caller receives the map.
                Log.TraceExit(rv);
                return rv;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing daily results cargos for positions in list on dates", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Keeps only jobb_nr 0 rows in the given categories that have a positive corrected result
        /// in hours or in days.
        /// </summary>
        public List<DagligResultatTabellCargo> ListDailyResultsForTimeIntervalAndCategories(
            List<long> positionsIdList, DateTimeInterval dateTimeInterval, List<int> absenceCodes,
            ITransactionHelper transaction)
        {
            var result = new List<DagligResultatTabellCargo>();
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // {0} takes the position condition from the IN helper and {1} the comma-joined
            // category codes. The corrected-result test uses OR, so a row with 0 hours but 2 days
            // passes, while a row with 0 in both is dropped.
            string strSQL = @"SELECT * FROM daglig_resultat WHERE ({0}) AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " +
                            DataHelper.GetParameterName("End") + @" AND jobb_nr=0 AND kategori_nr IN({1}) AND (korrigert_resultat>0 OR korrigert_resultat_dager>0) ORDER BY dato";
            // The helper lives for the whole try block, so the position fragment it returns is
            // still valid when the query runs inside it.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "ListDailyResultsForTimeIntervalAndCategories"))
            {
                try
                {
                    // The category list is written into the SQL as plain numbers joined by ", ".
                    // This is done inline because the values are ints, not user text.
                    int cnt = 0;
                    StringBuilder coiinClause = new StringBuilder();
                    // Example: for absenceCodes {1001, 1005, 1010} the loop writes 1001, then ",
                    // 1005", then ", 1010", so the IN brackets hold 1001, 1005, 1010. The counter
                    // only tells the first code apart from the rest.
                    foreach (int categoryCode in absenceCodes)
                    {
                        if (cnt == 0)
                        {
                            coiinClause.Append(categoryCode);
                        }
                        else
                        {
                            coiinClause.Append(", " + categoryCode.ToString());
                        }

                        cnt++;
                    }

                    // This fragment filters on ansatt_nr and fills {0}; the category codes built
                    // above fill {1}.
                    string jobNrInClause = inPartHelper.GetInPart(positionsIdList, "ansatt_nr");
                    // string.Format calls ToString on the StringBuilder, so the joined codes are
                    // inserted exactly as built.
                    string sql = string.Format(strSQL, jobNrInClause, coiinClause);
                    IDataParameter[] datoParam = { DataHelper.GetParameter("Start", dateTimeInterval.Start), DataHelper.GetParameter("End", dateTimeInterval.End) };
                    reader = transaction == null
                                 ? dataHelperObject.ExecuteReader(CommandType.Text, sql, datoParam)
                                 : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, datoParam);
                    // The column reader is created once and reads whichever row Read() has just
                    // moved to.
                    var dataReader = new DagligResultatTabellReader(reader);
                    while (reader.Read())
                    {
                        var cargo = new DagligResultatTabellCargo(dataReader.AnsattNr, dataReader.Dato, dataReader.JobbNr, dataReader.KategoriNr,
                               dataReader.DagligResultatInn, dataReader.DagligResultatResultat, dataReader.DagligResultatKorreksjon, dataReader.DagligResultatUt,
                               dataReader.DagligResultatResultatMin, dataReader.DagligResultatDager, dataReader.DagligResultatGodkjent, dataReader.DagligResultatOverfort,
                               dataReader.KorrigertResultat, dataReader.KorrigertResultatMin, dataReader.KorrigertResultatDager, dataReader.DagligResultatInnDager, dataReader.DagligResultatUtDager, dataReader.KorrTypeNr, dataReader.DagligResultatKommerFra, dataReader.FakturaTekst, dataReader.IsLocked, dataReader.OkBy, dataReader.OkDate, dataReader.IsOk);
                        result.Add(cargo);
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceCatch("Failure listing daily results cargos for positions", ex);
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
            // An empty result is returned as an empty list, not null.
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Same filter as ListDailyResultsForTimeIntervalAndCategories, but it returns only
        /// position, corrected hours, corrected days and date through Dapper.
        /// </summary>
        [Log]
        public List<DagligResultatCorrectedResult> ListDailyCorrectedResultsForTimeIntervalAndCategories(
            List<long> positionsIdList, DateTimeInterval dateTimeInterval, List<int> absenceCodes,
            ITransactionHelper transaction)
        {
            // AsList turns the rows into a list before the return leaves the using block, so the
            // helper is disposed only after all rows have been read.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "ListDailyCorrectedResultsForTimeIntervalAndCategories"))
            {
                // The category codes go through the same IN helper as the positions, rather than
                // being joined inline as ListDailyResultsForTimeIntervalAndCategories does.
                var kodeInClause = inPartHelper.GetInPart(absenceCodes, "kategori_nr");
                // The position fragment is wrapped in brackets so any OR inside it cannot mix with
                // the ANDs that follow.
                var idInClause = $"({inPartHelper.GetInPart(positionsIdList, "ansatt_nr")})";
                
                // Only four columns are selected. Dapper maps them onto
                // DagligResultatCorrectedResult by column name, so renaming or adding a column
                // here needs a matching property on that type.
                string sql = @"
                    SELECT ansatt_nr, korrigert_resultat, korrigert_resultat_dager, dato
                    FROM daglig_resultat
                    WHERE " + idInClause + " AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + " AND jobb_nr=0 AND " + kodeInClause + @"
                    AND (korrigert_resultat>0 OR korrigert_resultat_dager>0)";
                // The dates are handed over in an anonymous object for DapperHelper rather than as
                // IDataParameter values, and the caller's transaction is passed along with them.
                return (DapperHelper.Query<DagligResultatCorrectedResult>(sql, new {start = dateTimeInterval.Start, end = dateTimeInterval.End}, transaction)).AsList();
            }
        }

        /// <summary>
        /// Rows must match all three lists: position, job and category. Job and category may hold 0
        /// or negative numbers to include own-result and cost-centre rows.
        /// </summary>
        [Log]
        public List<DagligResultatTabellCargo> ListDailyResultsInIntervalForPositions(
            List<long> positionsIdList, List<long> jobNrList, List<int> categoryNrs, DateTimeInterval dti, ITransactionHelper transaction)
        {
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // The helper is disposed when this block ends, which is after the finally below has
            // closed the reader.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "ListDailyResultsInIntervalForPositions"))
            {
                try
                {
                    // The list is created inside the try and returned from within it; the finally
                    // still closes the reader before the caller gets the list.
                    var retVal = new List<DagligResultatTabellCargo>();
                    // Positions use the transaction-bound IN helper, while job and category
                    // numbers below use ExpandInClause; each fragment is a full condition and gets
                    // its own brackets in the format string.
                    string idInClause = inPartHelper.GetInPart(positionsIdList, "ansatt_nr");
                    var jobInClause = SQLHelper.ExpandInClause("jobb_nr IN ({0})", jobNrList);
                    var kategoriInClause = SQLHelper.ExpandInClause("kategori_nr IN ({0})", categoryNrs);
                    // Example: with jobNrList {0, -12} and categoryNrs {98}, a position's
                    // own-result row and its row for cost centre 12 in category 98 are returned,
                    // and none of its job rows, because jobb_nr must also be in the job list.
                    var sql =
                        string.Format(
                            "SELECT * FROM daglig_resultat WHERE " +
                            "dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") +
                            " AND ({0}) AND ({1}) AND ({2}) ORDER BY dato", idInClause, jobInClause, kategoriInClause);
                    // Dates are sent as formatted database strings here, not as DateTime values as
                    // the other methods do.
                    IDataParameter[] datoParam =
                        {
                            DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(dti.Start)),
                            DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(dti.End))
                        };
                    // Both branches take the same formatted SQL and the same string-valued date
                    // parameters.
                    reader = transaction == null
                                 ? dataHelperObject.ExecuteReader(CommandType.Text, sql, datoParam)
                                 : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, datoParam);
                    var dataReader = new DagligResultatTabellReader(reader);
                    while (reader.Read())
                    {
                        var cargo = new DagligResultatTabellCargo(dataReader.AnsattNr, dataReader.Dato, dataReader.JobbNr, dataReader.KategoriNr,
                           dataReader.DagligResultatInn, dataReader.DagligResultatResultat, dataReader.DagligResultatKorreksjon, dataReader.DagligResultatUt,
                           dataReader.DagligResultatResultatMin, dataReader.DagligResultatDager, dataReader.DagligResultatGodkjent, dataReader.DagligResultatOverfort,
                           dataReader.KorrigertResultat, dataReader.KorrigertResultatMin, dataReader.KorrigertResultatDager, dataReader.DagligResultatInnDager, dataReader.DagligResultatUtDager, dataReader.KorrTypeNr, dataReader.DagligResultatKommerFra, dataReader.FakturaTekst, dataReader.IsLocked, dataReader.OkBy, dataReader.OkDate, dataReader.IsOk);
                        retVal.Add(cargo);
                    }
                    // There is no catch here, so failures reach the caller without being traced.
                    return retVal;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Builds, per position, a 1-based list of result rows for one date with category name and
        /// display data. A row is kept when it has hours, a correction, or days on an extra-days
        /// category type.
        /// </summary>
        public Dictionary<long, ResultatDagListe> GetDayResultsListsForPositionsWithCategories(List<long> positionList,
            DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionList, date, transaction);
            var result = new Dictionary<long, ResultatDagListe>();
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // The two LEFT JOINs are exclusive through the jobb_nr sign tests, so at most one of
            // jobb_navn and ks_navn is non-null per row and coalesce turns it into type_navn;
            // jobb_nr 0 rows get an empty name. The inner JOIN to kategori drops rows whose
            // category has no kategori row.
            var strSQL = @"
            SELECT
                    daglig_resultat.ansatt_nr,
                    daglig_resultat.kategori_nr,
                    daglig_resultat.jobb_nr,
                    coalesce(jobb.jobb_navn, coalesce(kostnadssted.ks_navn, '')) as type_navn,
                    daglig_resultat_resultat,
                    daglig_resultat_dager,
                    daglig_resultat_korreksjon,
                    daglig_resultat_ut,
                    daglig_resultat_ut_dager,
                    daglig_resultat_godkjent,
                    kategori_type,
                    daglig_resultat_inn,
                    daglig_resultat_inn_dager,
                    kategori.kategori_navn,
                    kategori.kategori_vis,
                    kategori.kategori_dager
            FROM    daglig_resultat
            JOIN    kategori ON daglig_resultat.kategori_nr = kategori.kategori_nr
            LEFT OUTER JOIN jobb ON jobb.jobb_nr = daglig_resultat.jobb_nr AND daglig_resultat.jobb_nr > 0
            LEFT OUTER JOIN kostnadssted ON kostnadssted.ks_id = -(daglig_resultat.jobb_nr) AND daglig_resultat.jobb_nr < 0
            WHERE  ({0})
                   AND dato = " + DataHelper.GetParameterName("date") + @"
                   AND ( daglig_resultat_resultat <> 0
                          OR daglig_resultat_korreksjon <> 0
                          OR ( daglig_resultat_dager <> 0
                               AND kategori.kategori_type = " + DataHelper.GetParameterName("tillegg") + @" ) )
            ORDER  BY jobb_nr";
            try
            {
                // The position list is expanded into a full ansatt_nr IN condition that fills {0}
                // inside brackets.
                var ansattListStr = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionList);
                string sql = string.Format(strSQL, ansattListStr);

                // The tillegg parameter carries the enum's int value through the cast, matching
                // how kategori_type is compared in the SQL.
                IDataParameter[] dataParams =
                {
                    DataHelper.GetParameter("date", date),
                    DataHelper.GetParameter("tillegg", (int)KategoriTypeEnum.tillegg) 
                };

                reader = transaction == null
                             ? dataHelperObject.ExecuteReader(CommandType.Text, sql, dataParams)
                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, dataParams);
                // The display mode used by the switch is read from each joined row by
                // DayResultsReader, not taken from a category list argument as in
                // HentResultatListeDagAkkumulerte.
                var dataReader = new DayResultsReader(reader);
                while (reader.Read())
                {
                    // Only rows in one of the three display modes build a cargo. A row in any
                    // other mode leaves cargo null and is skipped by the check below.
                    var addResult = true;
                    ResultatCargo cargo = null;
                    switch (dataReader.VisningsModus)
                    {
                        // Hours mode converts hours and correction from hundredths to sixtieths.
                        // Day counts are written with the invariant culture so the decimal point
                        // does not depend on the server locale.
                        case (int) VisningsModusEnum.Hours:
                            cargo = new ResultatCargo(dataReader.TypeName,
                                dataReader.JobbNr,
                                dataReader.KategoriNr, 
                                dataReader.KategoriNavn,
                                DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                dataReader.ResultatUtDager.ToString(CultureInfo.InvariantCulture), 
                                DataHelper.Konverter100Til60deler(dataReader.Korreksjon),
                                dataReader.VisningsModus, 
                                dataReader.KategoriType, 
                                dataReader.ResultatUtDager.ToString(CultureInfo.InvariantCulture), 
                                DataHelper.Konverter100Til60deler(dataReader.DagligResultatUt),
                                dataReader.DagligResultatUtDager.ToString(CultureInfo.InvariantCulture), 
                                dataReader.DagligResultatUtDager,
                                DataHelper.Konverter100Til60deler(dataReader.DagligResultatInn),
                                dataReader.DagligResultatInnDager,
                                dataReader.Godkjent, 
                                dataReader.KategoriVis);
                            break;
                        // Days mode drops a row when hours, days and correction are all zero, and
                        // keeps the correction as a plain number instead of converting it.
                        case (int) VisningsModusEnum.Days:
                            if (dataReader.ResultatUtTimer != 0 || dataReader.ResultatUtDager != 0 || dataReader.Korreksjon != 0)
                            {
                                // In Days mode the in and out hour columns are also written as
                                // plain invariant-culture text, while ResultatUtTimer still goes
                                // through Konverter100Til60deler.
                                cargo = new ResultatCargo(dataReader.TypeName, dataReader.JobbNr,
                                    dataReader.KategoriNr, dataReader.KategoriNavn,
                                    DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                    dataReader.ResultatUtDager.ToString(CultureInfo.InvariantCulture), dataReader.Korreksjon.ToString(CultureInfo.InvariantCulture),
                                    dataReader.VisningsModus, dataReader.KategoriType,
                                    dataReader.ResultatUtDager.ToString(CultureInfo.InvariantCulture), dataReader.DagligResultatUt.ToString(CultureInfo.InvariantCulture),
                                    dataReader.DagligResultatUtDager.ToString(CultureInfo.InvariantCulture),
                                    dataReader.DagligResultatUtDager,
                                    dataReader.DagligResultatInn.ToString(CultureInfo.InvariantCulture),
                                    dataReader.DagligResultatInnDager, 
                                    dataReader.Godkjent,
                                    dataReader.KategoriVis);
                            }
                            else
                            {
                                addResult = false;
                            }
                            break;
                        // Number mode formats the correction and the in and out hours as plain
                        // invariant-culture text like Days mode, but never drops a row; only the
                        // result hours are converted.
                        case (int) VisningsModusEnum.Number:
                            cargo = new ResultatCargo(dataReader.TypeName, dataReader.JobbNr,
                                dataReader.KategoriNr, dataReader.KategoriNavn,
                                DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                dataReader.ResultatUtDager.ToString(CultureInfo.InvariantCulture), dataReader.Korreksjon.ToString(CultureInfo.InvariantCulture), 
                                dataReader.VisningsModus, dataReader.KategoriType,
                                dataReader.ResultatUtDager.ToString(CultureInfo.InvariantCulture), dataReader.DagligResultatUt.ToString(CultureInfo.InvariantCulture),
                                dataReader.DagligResultatUtDager.ToString(CultureInfo.InvariantCulture), dataReader.DagligResultatUtDager,
                                dataReader.DagligResultatInn.ToString(CultureInfo.InvariantCulture), dataReader.DagligResultatInnDager, dataReader.Godkjent, dataReader.KategoriVis);
                            break;
                    }
                    if (addResult && cargo is not null)
                    {
                        //Legg til resultat i resultatlisten
                        long positionId = dataReader.PositionId;
                        // A default KeyValuePair has a null Value, which is used here to mean that
                        // the position has no list yet.
                        KeyValuePair<long, ResultatDagListe> kvp = default(KeyValuePair<long, ResultatDagListe>);
                        if (result.ContainsKey(dataReader.PositionId))
                        {
                            kvp = new KeyValuePair<long, ResultatDagListe>(positionId, result[positionId]);
                        }
                        if (kvp.Value == null)
                        {
                            var newResultatDagListe = new ResultatDagListe();
                            result.Add(dataReader.PositionId, newResultatDagListe);
                        }
                        // The position's list is fetched from the map after any add, so the row
                        // below goes into the instance the map holds.
                        var resultDagListe = result[positionId];
                        // Keys are 1-based and follow read order, which is jobb_nr order from the
                        // query. For example, the third kept row for a position gets key 3.
                        var idx = resultDagListe.Keys?.Count ?? 0;
                        resultDagListe.Add(idx + 1, cargo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while reading rows are traced here as well as failures when opening the
                // reader, since both happen inside this one try.
                Log.TraceCatch("Failure fetching day results lists for positionlist on date", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // Positions with no kept rows on the date are absent from the dictionary rather than
            // mapped to an empty list.
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Reads the rows for one position and date whose result, correction and days are all zero.
        /// These are accumulated-only categories that carry values only in the in/out columns.
        /// </summary>
        public ResultatDagListe HentResultatListeDagAkkumulerte(long positionId, DateTime date, ResultatKategoriListe categoryList, ITransactionHelper transaction)
        {
            var result = new ResultatDagListe();
            // Unlike GetDayResultsListsForPositionsWithCategories, this query selects no kategori
            // name or display fields; those come from categoryList in the loop below.
            var sql = @"
            SELECT daglig_resultat.kategori_nr,
                   daglig_resultat.jobb_nr,
                   coalesce(jobb.jobb_navn, coalesce(kostnadssted.ks_navn, '')) as type_navn,
                   daglig_resultat_resultat,
                   daglig_resultat_dager,
                   daglig_resultat_korreksjon,
                   daglig_resultat_ut,
                   daglig_resultat_ut_dager,
                   daglig_resultat_godkjent,
                   kategori_type,
                   daglig_resultat_inn,
                   daglig_resultat_inn_dager
            FROM   daglig_resultat
            JOIN   kategori ON daglig_resultat.kategori_nr = kategori.kategori_nr
            LEFT OUTER JOIN jobb ON jobb.jobb_nr = daglig_resultat.jobb_nr AND daglig_resultat.jobb_nr > 0
            LEFT OUTER JOIN kostnadssted ON kostnadssted.ks_id = -(daglig_resultat.jobb_nr) AND daglig_resultat.jobb_nr < 0
            WHERE  ansatt_nr = " + DataHelper.GetParameterName("positionId") + @"
                   AND dato = " + DataHelper.GetParameterName("date") + @"
                   AND ( daglig_resultat_resultat = 0
                         AND daglig_resultat_korreksjon = 0
                         AND daglig_resultat_dager = 0 )
            ORDER  BY daglig_resultat.jobb_nr ";

            // Opening the reader is kept in its own try, so only query failures are traced.
            // Reading failures go straight to the caller after the reader is closed.
            IDataReader reader;
            // reader is assigned in both branches, so it is set whenever the second try starts; a
            // failure here leaves the method before that try.
            try
            {
                IDataParameter[] dataParams =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("date", date)
                };
                IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
                if (transaction == null)
                {
                    reader = dataHelperObject.ExecuteReader(CommandType.Text, sql, dataParams);
                }
                else
                {
                    reader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, dataParams);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure fetching accumulated results for position id = {positionId}", ex);
                throw;
            }

            try
            {
                // ResultatReader reads the joined columns of the current row, including type_navn
                // built by coalesce.
                var dataReader = new ResultatReader(reader);
                // Keys in the returned list start at 1 and are incremented only for rows that are
                // added.
                var added = 1;
                ResultatCargo cargo = null;
                while (reader.Read())
                {
                    var addResult = true;

                    //Mapp resultatene til grid-kolonne
                    for (int i = 1; i <= categoryList.Count; i++)
                    {
                        // categoryList is read by key from 1 to Count, so it must be keyed
                        // 1..Count without gaps, which is how
                        // GetResultsCategoriesForPositionListOnDate builds its list. When two
                        // entries share a category number, the later one decides the cargo.
                        var category = categoryList[i];

                        // The category list supplies the name, display mode and visibility flag.
                        // The mode decides how values are formatted, as in
                        // GetDayResultsListsForPositionsWithCategories.
                        if (category.KategoriNr == dataReader.KategoriNr)
                        {
                            // Here the day counts use ToString() without a culture, so their
                            // decimal separator follows the current culture, unlike the
                            // invariant-culture output in
                            // GetDayResultsListsForPositionsWithCategories.
                            if (category.VisningsModus == (int)VisningsModusEnum.Hours)
                            {
                                cargo = new ResultatCargo(dataReader.TypeName, dataReader.JobbNr, dataReader.KategoriNr, category.Kategori,
                                    DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                    dataReader.ResultatUtDager.ToString(), DataHelper.Konverter100Til60deler(dataReader.Korreksjon), 
                                    category.VisningsModus, dataReader.KategoriType, dataReader.ResultatUtDager.ToString(),
                                    DataHelper.Konverter100Til60deler(dataReader.DagligResultatUt), dataReader.DagligResultatUtDager.ToString(),
                                    dataReader.DagligResultatUtDager,
                                    DataHelper.Konverter100Til60deler(dataReader.DagligResultatInn),
                                    dataReader.DagligResultatInnDager, dataReader.Godkjent,
                                    category.KategoriVis);
                            }
                            else if (category.VisningsModus == (int)VisningsModusEnum.Days)
                            {
                                // A Days-mode row with zero result hours, days and correction is
                                // not added and does not use up a key.
                                if (dataReader.ResultatUtTimer != 0 || dataReader.ResultatUtDager != 0 || dataReader.Korreksjon != 0)
                                {
                                    cargo = new ResultatCargo(dataReader.TypeName, dataReader.JobbNr, dataReader.KategoriNr,
                                        category.Kategori, DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                        dataReader.ResultatUtDager.ToString(), dataReader.Korreksjon.ToString(), category.VisningsModus,
                                        dataReader.KategoriType, dataReader.ResultatUtDager.ToString(), dataReader.DagligResultatUt.ToString(),
                                        dataReader.DagligResultatUtDager.ToString(), dataReader.DagligResultatUtDager,
                                        dataReader.DagligResultatInn.ToString(), dataReader.DagligResultatInnDager, dataReader.Godkjent,
                                        category.KategoriVis);
                                }
                                else
                                {
                                    addResult = false;
                                }
                            }
                            else if (category.VisningsModus == (int)VisningsModusEnum.Number)
                            {
                                cargo = new ResultatCargo(dataReader.TypeName, dataReader.JobbNr, dataReader.KategoriNr,
                                    category.Kategori, DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                    dataReader.ResultatUtDager.ToString(), dataReader.Korreksjon.ToString(), category.VisningsModus,
                                    dataReader.KategoriType, dataReader.ResultatUtDager.ToString(), dataReader.DagligResultatUt.ToString(),
                                    dataReader.DagligResultatUtDager.ToString(), dataReader.DagligResultatUtDager, dataReader.DagligResultatInn.ToString(),
                                    dataReader.DagligResultatInnDager, dataReader.Godkjent, category.KategoriVis);
                            }

                        }
                    }

                    // Example: with three rows where the second is dropped in Days mode, the kept
                    // rows get keys 1 and 2, so keys stay consecutive.
                    if (addResult)
                    {
                        result.Add(added, cargo);
                        added++;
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
            // A position with no such rows on the date gets an empty list, not null.
            Log.TraceExit(result);
            return result;
        }


        /// <summary>
        /// Returns one entry per employee-date row in the interval, with the highest stamp version
        /// and the highest approval among own-result and cost-centre rows (jobb_nr &lt;= 0).
        /// </summary>
        [Log]
        public List<ResultInfo> ListResultsInfoInPeriod(List<long> positionIds, 
            DateTime start, DateTime end, bool attachForgottenInOutParts, ITransactionHelper transaction)
        {
            // TransactionWrapper supplies the transaction t that is used for both the IN helper
            // and the query.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // The list and reader belong to the lambda, so each call of the wrapper builds its
                // own result.
                var results = new List<ResultInfo>();
                IDataReader reader = null;
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                // The IN helper is disposed when this block ends, after the finally has closed the
                // reader.
                using (var posInClauseHelper = new SqlInPartHelper(t, 200, 1000, "ListResultsInfoInPeriod"))
                {
                    try
                    {
                        IDataParameter[] dataParams =
                        {
                            DataHelper.GetParameter("start", start),
                            DataHelper.GetParameter("end", end)
                        };
                        // The fragment filters on ad.ansatt_nr, the alias of the outer ansatt_dato
                        // table that every derived table is joined to on date and position.
                        string idInClause =
                            posInClauseHelper.GetInPart(positionIds,
                                "ad.ansatt_nr");
                        // The forgotten-registration joins are only added on request because they
                        // run correlated subqueries per day.
                        string forgottenInOutJoin = attachForgottenInOutParts
                            ? $"LEFT JOIN ({ForgottenInOutExistsQuery()}) dr2 ON ad.dato = dr2.dato AND ad.ansatt_nr = dr2.ansatt_nr"
                            : "";
                        // Each derived table groups by date and position, so it joins at most one
                        // row to an ansatt_dato row and adds no duplicates; dates with no match
                        // get NULL in its flag column.
                        string forgottenOutJoin = attachForgottenInOutParts
                            ? $"LEFT JOIN ({ForgottenOutExistsQuery()}) s2 ON ad.dato = s2.dato AND ad.ansatt_nr = s2.ansatt_nr"
                            : "";
                        // When the joins are left out, constant 0 columns keep the same result
                        // columns, so ResultInfoReader can read both shapes.
                        var forgottenInOutProjectionPart = attachForgottenInOutParts
                            ? "forgotten_in_out_exists"
                            : "0 as forgotten_in_out_exists";
                        var forgottenOutProjectionPart = attachForgottenInOutParts
                            ? "forgotten_out_exists"
                            : "0 as forgotten_out_exists";
                        // Because each LEFT JOIN matches at most one row, the query yields one row
                        // per ansatt_dato row in range. A date with no stamps, or no jobb_nr <= 0
                        // rows, gets NULL in max_stemp_versjon or max_result_approval.
                        string strSQL =
                            @"
                            SELECT ad.dato, ad.ansatt_nr,
                                    ad.ansatt_dato_godkjent, ad.ansatt_dato_berkode, ad.ansatt_dato_fordelt_ferdig, ad.ansatt_dato_godkjent_av,
                                    ad.ansatt_dato_godkjent_dato, ad.overfortav, ad.overfortdato,
                                    max_stemp_versjon, max_result_approval, " + forgottenInOutProjectionPart + ", " + forgottenOutProjectionPart + @"
                            FROM ansatt_dato ad
                            LEFT JOIN (SELECT dato, ansatt_nr, MAX(stemp_versjon) AS max_stemp_versjon from stemplinger GROUP BY dato, ansatt_nr) s
                                ON ad.dato = s.dato AND ad.ansatt_nr = s.ansatt_nr
                            LEFT JOIN (SELECT dato, ansatt_nr, MAX(daglig_resultat_godkjent) AS max_result_approval from daglig_resultat WHERE jobb_nr <= 0 GROUP BY dato, ansatt_nr) dr
                                ON ad.dato = dr.dato AND ad.ansatt_nr = dr.ansatt_nr
                            " + forgottenInOutJoin + @"
                            " + forgottenOutJoin + @"
                            WHERE ad.dato BETWEEN " + DataHelper.GetParameterName("start") + " AND " +
                            DataHelper.GetParameterName("end") + @" AND (" + idInClause + @")
                        ";
                        // The branch tests t, the transaction TransactionWrapper passes in, not
                        // the method's own transaction argument.
                        reader = t == null
                            ? dataHelper.ExecuteReader(CommandType.Text, strSQL, dataParams)
                            : dataHelper.ExecuteReader(t, CommandType.Text, strSQL, dataParams);

                        var dataReader = new ResultInfoReader(reader);
                        while (reader.Read())
                        {
                            // MaxResultApprovalStatus, the highest approval over jobb_nr <= 0
                            // rows, fills MaxMusteringOrCostCenterResultApprovalStatus; the other
                            // properties take the reader values of the same name or meaning.
                            results.Add(new ResultInfo
                            {
                                PositionId = dataReader.PositionId,
                                AnsattDatoApprovalStatus = dataReader.AnsattDatoApprovalStatus,
                                MaxMusteringOrCostCenterResultApprovalStatus = dataReader.MaxResultApprovalStatus,
                                CalculationCode = dataReader.CalculationCode,
                                Date = dataReader.Date,
                                IsDistributed = dataReader.IsDistributed,
                                StampVersion = dataReader.StampVersion,
                                ApprovedBy = dataReader.ApprovedBy,
                                TransferredBy = dataReader.TransferredBy,
                                ApprovalTime = dataReader.ApprovalTime,
                                TransferredTime = dataReader.TransferredTime,
                                HasForgottenInOut = dataReader.HasForgottenInOut, 
                                HasForgottenOut = dataReader.HasForgottenOut
                            });
                        }
                    }
                    finally
                    {
                        // The null check covers a failure before ExecuteReader returned, when no
                        // reader exists yet.
                        reader?.Close();
                    }

                    // The list returned from the lambda is what TransactionWrapper hands back, and
                    // that in turn is the method's result.
                    return results;
                }
            });
        }

        /// <summary>
        /// Yields one row per date and position that has an out stamp (flagg = Out) with
        /// stemp_versjon 0. COUNT(1) cast to BIT is 1 whenever such a stamp exists.
        /// </summary>
        string ForgottenOutExistsQuery()
        {
            // The flag value is interpolated from the enum as a number, not bound as a parameter,
            // so this text can be embedded in the outer query without adding parameters to it.
            // Grouping also by flagg and stemp_versjon does not split groups, because the WHERE
            // fixes both.
            return $@"SELECT CAST(COUNT(1) AS BIT) AS forgotten_out_exists, flagg, stemp_versjon, dato, ansatt_nr
                      FROM stemplinger WHERE flagg = {(int)RegistreringsFlaggEnum.InnlagtUtPgaGlemtUtRegistrering}
                      AND stemp_versjon = 0 GROUP BY dato, ansatt_nr, flagg, stemp_versjon";
        }

        /// <summary>
        /// The returned query aliases its own daglig_resultat as dr, and each fragment below refers
        /// to dr. The fragments only work when embedded in that query.
        /// </summary>
        string ForgottenInOutExistsQuery()
        {
            // Days with a positive attendance result below category 2000, other than invalid
            // attendance, are not candidates.
            var forgottenInQuery =  $@"
                SELECT dato FROM daglig_resultat dr2
                WHERE dr.dato = dr2.dato AND dr.ansatt_nr = dr2.ansatt_nr
                AND daglig_resultat_resultat > 0 AND kategori_nr < {2000}
                AND kategori_nr <> {(int)KategoriNrEnum.UGyldigTilstedevaerelse}";
            
            // Days with any stamp registration are not candidates.
            var registrationQuery =  $@"SELECT dato FROM stemplinger WHERE dato = dr.dato AND ansatt_nr = dr.ansatt_nr";
            // Candidates must have at least one non-zero result.
            var resultQuery =  $@"SELECT dato FROM daglig_resultat dr3 WHERE dr.dato = dr3.dato AND dr.ansatt_nr = dr3.ansatt_nr AND daglig_resultat_resultat <> 0";
            // Days whose scheme has a work length of exactly 00:00 are not candidates, so only
            // days with normal working time are flagged.
            var hasNormalTimeAndIsPotentialForForgottenInOut =  $@"
                SELECT * FROM ansatt_dato,beregningsskjema
                WHERE ansatt_dato.ansatt_dato_mskjema = beregningsskjema.skjema_nr
                AND ansatt_dato.ansatt_nr = dr.ansatt_nr AND ansatt_dato.dato = dr.dato
                AND DATEPART(HH,skjema_arb_lengde) = 0 AND DATEPART(mi,skjema_arb_lengde) = 0";
            
            // A day qualifies only when all four tests pass. Example: a day with no stamps whose
            // only non-zero row is in category 2500, on a scheme whose length is not 00:00, passes
            // every test and yields one row with flag 1; a day with no scheme row at all also
            // passes the NOT EXISTS test.
            return $@"
                SELECT CAST(COUNT(1) AS BIT) AS forgotten_in_out_exists,
                dato, ansatt_nr
                FROM daglig_resultat dr
                WHERE (
                    dato NOT IN ({forgottenInQuery})
                    AND dato NOT IN ({registrationQuery})
                    AND dato IN ({resultQuery})
                    AND NOT EXISTS ({hasNormalTimeAndIsPotentialForForgottenInOut})
                ) GROUP BY dato, ansatt_nr";
        }

        //Hentet fra EmployeeResultSetupListBridge.GetDailyResultList
        public List<DailyResultCargo> GetDailyResultsList(long positionId, DateTime dato, ITransactionHelper transaction)
        {
            // The trace records the inputs; the result list is traced on exit.
            Log.TraceEntry(positionId, dato, transaction);
            var result = new List<DailyResultCargo>();
            DailyResultReader dataReader;
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // This query has no value filter, so every row for the position and date comes back;
            // rows are filtered only in the loop, and only for Days mode.
            var strQuery = @"
            SELECT daglig_resultat.kategori_nr,
                   daglig_resultat.jobb_nr,
                   coalesce(jobb.jobb_navn, coalesce(kostnadssted.ks_navn, '')) as type_navn,
                   daglig_resultat_resultat,
                   daglig_resultat_dager,
                   daglig_resultat_korreksjon,
                   daglig_resultat_ut,
                   daglig_resultat_ut_dager,
                   daglig_resultat_godkjent,
                   kategori_type,
                   kategori.kategori_navn,
                   kategori.kategori_dager,
                   kategori.kategori_vis,
                   daglig_resultat_inn,
                   daglig_resultat_inn_dager
            FROM   daglig_resultat
            JOIN   kategori ON daglig_resultat.kategori_nr = kategori.kategori_nr
            LEFT OUTER JOIN jobb ON jobb.jobb_nr = daglig_resultat.jobb_nr AND daglig_resultat.jobb_nr > 0
            LEFT OUTER JOIN kostnadssted ON kostnadssted.ks_id = -(daglig_resultat.jobb_nr) AND daglig_resultat.jobb_nr < 0
            WHERE  ansatt_nr = " + DataHelper.GetParameterName("positionId") + @"
                   AND dato = " + DataHelper.GetParameterName("dato") + @"
            ORDER  BY jobb_nr";

            try
            {
                // The inner try covers only opening the reader: any failure there, database or
                // not, becomes CouldNotFetchDataException with the original as its inner
                // exception. Failures while reading rows are not wrapped.
                try
                {
                    IDataParameter[] dataParams =
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("dato", dato)
                    };
                    if (transaction == null)
                    {
                        reader = dataHelperObject.ExecuteReader(CommandType.Text, strQuery, dataParams);
                    }
                    else
                    {
                        reader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, strQuery, dataParams);
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + positionId.ToString(), ex);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + positionId.ToString(), ex);
                }
                // The column reader is created once and reads whichever row Read() has just moved
                // to.
                dataReader = new DailyResultReader(reader);
                while (reader.Read())
                {
                    bool addResult = true;

                    // The display mode is stored as an int and cast to the enum. Only Dager mode
                    // filters rows.
                    var visningsModus = (VisningsModusEnum)dataReader.CategoryDisplayMode;
                    if (visningsModus == VisningsModusEnum.Days)
                    {
                        // Example: a Days-mode row with result 0, amount 0.5 and correction 0 is
                        // kept because one value is non-zero; with all three at zero it is
                        // dropped.
                        addResult = dataReader.Result != 0 || dataReader.Amount != 0 || dataReader.Correction != 0;
                    }

                    if (addResult)
                    {
                        // CategoryDisplayMode takes the cast enum value, so a stored number with
                        // no named member is carried through as that number.
                        result.Add(new DailyResultCargo()
                                       {
                                           TypeName = dataReader.TypeName,
                                           JobNr = dataReader.JobNr,
                                           CategoryNr = dataReader.CategoryNr,
                                           CategoryName = dataReader.CategoryName,
                                           Result = dataReader.Result,
                                           Days = dataReader.Amount,
                                           Correction = dataReader.Correction,
                                           CategoryDisplayMode = visningsModus,
                                           CategoryType = dataReader.CategoryType,
                                           Amount = dataReader.Amount,
                                           TotalResultBeforeInReg = dataReader.TotalResultBeforeInReg,
                                           TotalResultBeforeInRegInDays = dataReader.TotalResultBeforeInRegInDays,
                                           TotalResultAfterOutReg = dataReader.TotalResultAfterOutReg,
                                           TotalResultAfterOutRegInDays = dataReader.TotalResultAfterOutRegInDays,
                                           Approval = dataReader.Approval,
                                           ShowCategory = dataReader.ShowCategory
                                       });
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
            // Rows come back in jobb_nr order, so cost-centre rows (negative) come first, then the
            // own-result row (0), then job rows (positive).
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns absence results per position for categories 1001–1999 with a positive result on
        /// jobb_nr 0. The result is null, not an empty map, when nothing is found.
        /// </summary>
        [Log]
        public Dictionary<long, List<DailyResultCargoMini>> GetAbsenceResultsForPositionsInList(
            List<long> positionIds, List<int> absenceCodes, DateTime startDate, DateTime endDate, ITransactionHelper t)
        {
            using (var positionInClauseHelper = new SqlInPartHelper(t, 200, 1000, "GetAbsenceResultsForPositionsInList"))
            {
                // {0} takes the position condition and {1} an optional AND clause on categories.
                // The 1001–1999 bounds apply on top, so a code outside that range cannot match:
                // for absenceCodes {1005, 2500} only 1005 rows can come back.
                var query = @"
                    SELECT
                          ansatt_nr as PositionId,
                          kategori_nr AS CategoryNr,
                          dato AS Date,
                          daglig_resultat_resultat AS Result
                    FROM daglig_resultat
                    WHERE ({0}) {1}
                        AND kategori_nr >= " + DataHelper.GetParameterName("ABSENCE_CATEGORY_MINVALUE") + @"
                        AND kategori_nr <= " + DataHelper.GetParameterName("ABSENCE_CATEGORY_MAXVALUE") + @"
                        AND dato >= " + DataHelper.GetParameterName("startDate") + @"
                        AND dato <= " + DataHelper.GetParameterName("endDate") + @"
                        AND daglig_resultat_resultat > 0
                        AND jobb_nr = 0";
                // The property names match the parameter names built with GetParameterName, which
                // is how Dapper binds the anonymous object to the SQL.
                var param = new
                {
                    ABSENCE_CATEGORY_MINVALUE = 1001,
                    ABSENCE_CATEGORY_MAXVALUE = 1999,
                    startDate = startDate,
                    endDate = endDate, 
                };
                // Positions and, below, category codes both go through the same IN helper
                // instance.
                var posIdClause = positionInClauseHelper.GetInPart(positionIds, "ansatt_nr");
                // When the code list is null or empty, the extra category filter is left out and
                // the full 1001–1999 range applies.
                var absenceCodeClause = !absenceCodes.IsNullOrEmpty() ? "AND (" + positionInClauseHelper.GetInPart(absenceCodes, "kategori_nr") + ")" : null;

                // string.Format writes a null argument as an empty string, so {1} disappears when
                // there are no codes. Rows come back as dynamic objects, hence the casts to long
                // for the key and to double for Result; GroupBy keeps database order inside each
                // position's list.
                var dict = DapperHelper.Query(string.Format(query, posIdClause, absenceCodeClause), param, t)
                    .GroupBy(row => (long)row.PositionId).ToDictionary(group => group.Key,
                        group => group.Select(row => new DailyResultCargoMini
                        {
                            Result = (double)row.Result,
                            CategoryNr = row.CategoryNr,
                            Date = row.Date
                        }).ToList());

                return dict.IsNullOrEmpty() ? null : dict;
            }
        }

        //Hentet fra EmployeeResultSetupListBridge.GetResult
        public ResultatDagListe GetDayResultList(long positionId, DateTime date, ResultatKategoriListe categoryList, ITransactionHelper transaction)
        {
            var result = new ResultatDagListe();
            // The parameter named GetHashCode carries the category type compared against
            // kategori.kategori_type in the last OR term.
            var sql = @"
            SELECT daglig_resultat.kategori_nr,
                   daglig_resultat.jobb_nr,
                   coalesce(jobb.jobb_navn, coalesce(kostnadssted.ks_navn, '')) as type_navn,
                   daglig_resultat_resultat,
                   daglig_resultat_dager,
                   daglig_resultat_korreksjon,
                   daglig_resultat_ut,
                   daglig_resultat_ut_dager,
                   daglig_resultat_godkjent,
                   kategori_type,
                   daglig_resultat_inn,
                   daglig_resultat_inn_dager
            FROM   daglig_resultat
            JOIN   kategori ON daglig_resultat.kategori_nr = kategori.kategori_nr
            LEFT OUTER JOIN jobb ON jobb.jobb_nr = daglig_resultat.jobb_nr AND daglig_resultat.jobb_nr > 0
            LEFT OUTER JOIN kostnadssted ON kostnadssted.ks_id = -(daglig_resultat.jobb_nr) AND daglig_resultat.jobb_nr < 0
            WHERE  ansatt_nr = " + DataHelper.GetParameterName("positionId") + @"
                   AND dato = " + DataHelper.GetParameterName("date") + @"
                   AND ( ( daglig_resultat_resultat <> 0
                            OR daglig_resultat_resultat = 0 )
                          OR daglig_resultat_korreksjon <> 0
                          OR ( daglig_resultat_dager <> 0
                               AND kategori.kategori_type = " + DataHelper.GetParameterName("GetHashCode") + @" ) )
            ORDER  BY jobb_nr";
            IDataReader reader;
            // Opening the reader is separated from reading, as in HentResultatListeDagAkkumulerte,
            // so only failures while opening are traced.
            try
            {
                // For an enum, GetHashCode gives the hash of its underlying int, which for an
                // int-based enum is the int value itself.
                IDataParameter[] dataParams =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("date", date),
                    DataHelper.GetParameter("GetHashCode", KategoriTypeEnum.tillegg.GetHashCode())
                };
                IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
                if (transaction == null)
                {
                    reader = dataHelperObject.ExecuteReader(CommandType.Text, sql, dataParams);
                }
                else
                {
                    reader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, dataParams);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure fetching result list for position id = {positionId}", ex);
                throw;
            }

            try
            {
                // The mapping matches HentResultatListeDagAkkumulerte, except that the shorter
                // ResultatCargo constructor is used here, without the numeric out-days value and
                // the in-hours and in-days values.
                var dataReader = new ResultatReader(reader);
                var added = 1;
                ResultatCargo cargo = null;

                while (reader.Read())
                {
                    bool addResult = true;

                    //Mapp resultatene til grid-kolonne
                    for (int i = 1; i <= categoryList.Count; i++)
                    {
                        // Matching is by KategoriNr only; the list entry's display mode picks the
                        // branch and its KategoriVis is copied into the cargo.
                        var category = categoryList[i];

                        if (category.KategoriNr == dataReader.KategoriNr)
                        {
                            if (category.VisningsModus == (int)VisningsModusEnum.Hours)
                            {
                                cargo = new ResultatCargo(dataReader.TypeName, dataReader.JobbNr, dataReader.KategoriNr, category.Kategori,
                                    DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                    dataReader.ResultatUtDager.ToString(), DataHelper.Konverter100Til60deler(dataReader.Korreksjon), 
                                    category.VisningsModus, dataReader.KategoriType, dataReader.ResultatUtDager.ToString(),
                                    DataHelper.Konverter100Til60deler(dataReader.DagligResultatUt), dataReader.DagligResultatUtDager.ToString(),
                                    dataReader.Godkjent,
                                    category.KategoriVis);
                            }
                            else if (category.VisningsModus == (int)VisningsModusEnum.Days)
                            {
                                // A Days-mode row with zero result hours, days and correction is
                                // not added and does not use up a key.
                                if (dataReader.ResultatUtTimer != 0 || dataReader.ResultatUtDager != 0 || dataReader.Korreksjon != 0)
                                {
                                    cargo = new ResultatCargo(dataReader.TypeName, dataReader.JobbNr, dataReader.KategoriNr,
                                        category.Kategori, DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                        dataReader.ResultatUtDager.ToString(), dataReader.Korreksjon.ToString(), category.VisningsModus,
                                        dataReader.KategoriType, dataReader.ResultatUtDager.ToString(), dataReader.DagligResultatUt.ToString(),
                                        dataReader.DagligResultatUtDager.ToString(), dataReader.Godkjent,
                                        category.KategoriVis);
                                }
                                else
                                {
                                    addResult = false;
                                }
                            }
                            else if (category.VisningsModus == (int)VisningsModusEnum.Number)
                            {
                                cargo = new ResultatCargo(dataReader.TypeName, dataReader.JobbNr, dataReader.KategoriNr,
                                    category.Kategori, DataHelper.Konverter100Til60deler(dataReader.ResultatUtTimer),
                                    dataReader.ResultatUtDager.ToString(), dataReader.Korreksjon.ToString(), category.VisningsModus,
                                    dataReader.KategoriType, dataReader.ResultatUtDager.ToString(), dataReader.DagligResultatUt.ToString(),
                                    dataReader.DagligResultatUtDager.ToString(), dataReader.Godkjent, category.KategoriVis);
                            }
                        }
                    }

                    // Keys start at 1 and advance only when a row is added, so they stay
                    // consecutive when rows are skipped.
                    if (addResult)
                    {
                        result.Add(added, cargo);
                        added++;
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
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns jobb_nr 0 rows for one position and date whose category type is Dagens_resultat
        /// and that hold a non-zero result, correction or day count.
        /// </summary>
        public DagligResultatTabellListe GetAbsenceResultsOnDayForPosition(long positionId, DateTime date, ITransactionHelper transaction)
        {
            var result = new DagligResultatTabellListe();
            //Dagens Resultat = 4 i EmployeeCategoryType
            var categoryType = (int)KategoriTypeEnum.fravaer;

            // The category type filter uses the int value of KategoriTypeEnum.fravaer.
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // Parameter markers are written literally with @ here, while most other queries build
            // them with GetParameterName. The comma join with the kategori_nr equality acts as an
            // inner join, so rows whose category has no kategori row are dropped.
            var sql = @"SELECT * FROM daglig_resultat,kategori WHERE daglig_resultat.ansatt_nr= @positionId AND daglig_resultat.dato=@date
                AND kategori.kategori_type=@categoryType AND daglig_resultat.jobb_nr=0 AND daglig_resultat.kategori_nr=kategori.kategori_nr
                AND (daglig_resultat.daglig_resultat_resultat<>0 OR daglig_resultat.daglig_resultat_korreksjon<>0 OR (daglig_resultat.daglig_resultat_dager<>0))";
            try
            {
                // The three values bound here match the three @ markers in the SQL by name.
                IDataParameter[] param =
                {
                    DataHelper.GetParameter("positionId",positionId),
                    DataHelper.GetParameter("date",date),
                    DataHelper.GetParameter("categoryType",categoryType)
                };

                if (transaction == null)
                {
                    reader = dataHelperObject.ExecuteReader(CommandType.Text, sql, param);
                }
                else
                {
                    reader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure fetching absence result list for position id = {positionId}", ex);
                throw;
            }

            try
            {
                // SELECT * also returns the kategori columns; the column reader is given that
                // combined row.
                var dataReader = new DagligResultatTabellReader(reader);
                var added = 1;

                while (reader.Read())
                {
                    // The same positional argument list as in ListDagligResultat copies every
                    // column into the cargo.
                    var cargo = new DagligResultatTabellCargo(dataReader.AnsattNr, dataReader.Dato, dataReader.JobbNr, dataReader.KategoriNr,
                            dataReader.DagligResultatInn, dataReader.DagligResultatResultat, dataReader.DagligResultatKorreksjon, dataReader.DagligResultatUt,
                            dataReader.DagligResultatResultatMin, dataReader.DagligResultatDager, dataReader.DagligResultatGodkjent, dataReader.DagligResultatOverfort,
                            dataReader.KorrigertResultat, dataReader.KorrigertResultatMin, dataReader.KorrigertResultatDager, dataReader.DagligResultatInnDager, dataReader.DagligResultatUtDager, dataReader.KorrTypeNr, dataReader.DagligResultatKommerFra, dataReader.FakturaTekst, dataReader.IsLocked, dataReader.OkBy, dataReader.OkDate, dataReader.IsOk);
                    // Keys start at 1 in read order.
                    result.Add(added, cargo);
                    added++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Builds a per-day overview for one period (flex, normal time, overtime, not-overtime,
        /// absence, unauthorized absence and an extras flag) together with period totals. All sums
        /// are kept in hundredths and converted to sixtieths only at the end.
        /// </summary>
        public PeriodeResultatCargo HentPeriodeResultat(long positionId, PeriodeCargo periodecargo, int unauthorizedAbsenceCategory, ITransactionHelper transaction, bool exclude0Extras = false, bool useDynamicCategories = false)
        {
            // These two data-access objects are only used in dynamic mode: the position lookup
            // supplies SetupId and OppsettSqlDB supplies the overview categories.
            EmployeeSqlDb employeeSqlDb = new EmployeeSqlDb();
            OppsettSqlDB set_DB = new OppsettSqlDB();
            // Holds the day being collected; it is replaced whenever the row date changes and
            // stays null until the first row is read.
            DagligResultatAkkumulertCargo dagligResultatAkkumulertCargo = null;
            ResultatPeriodeListe resultatPeriodeListe = new ResultatPeriodeListe();
            PeriodeResultatCargo periodeResultatCargo = new PeriodeResultatCargo();
            IDataReader dataReader = null;
            ApplikasjonOppsettCargo oppsett = null;

            // Dynamic mode takes the four overview categories from the position's setup. If no
            // setup is found it falls back silently to the fixed categories.
            if (useDynamicCategories)
            {
                // GetEmployeePosition runs outside the try, so only a missing setup falls back to
                // fixed categories; a failure in the position lookup goes straight to the caller.
                var position = employeeSqlDb.GetEmployeePosition(positionId, transaction);
                try
                {
                    oppsett = set_DB.HentApplikasjonOppsettData(position.SetupId, transaction);
                }
                catch (CouldNotFindSetupException)
                {
                    useDynamicCategories = false;
                }
            }

            // The six period sums accumulate raw KategoriResultat values over the whole period,
            // while Fravaer holds only the current day's absence and is reset when a new date
            // starts.
            double FleksSum = 0;
            double NormaltidSum = 0;
            double OvertidSum = 0;
            double IkkeOtSum = 0;
            double FravaerSum = 0;
            double SkoftSum = 0;
            double Fravaer = 0;
            // {0} in the SQL below is filled with OR terms for the overview categories right after
            // the KAT_NORMALTID_VED_DELVIS_SYK test inside one bracket, so the first part keeps
            // partial-sick normal time, the overview categories, and every category above
            // KAT_OVERTID1.
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // The first part reads own-result and cost-centre rows (jobb_nr <= 0) for the chosen
            // categories and everything above the overtime column. The second part adds job rows
            // above category 2000 with zeroed values, so they only feed the partial-approval check
            // below.
            string sql = @"
            SELECT dato,jobb_nr,daglig_resultat_godkjent,daglig_resultat.kategori_nr,korrigert_resultat,korrigert_resultat_dager,kategori.kategori_type,kategori_dager,kategori_vis
            FROM daglig_resultat,kategori
            WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId") + " AND (dato between " + DataHelper.GetParameterName("FraDato") + " and " + DataHelper.GetParameterName("TilDato") + ") AND (daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("KAT_NORMALTID_VED_DELVIS_SYK") + " {0} OR daglig_resultat.kategori_nr>" + DataHelper.GetParameterName("KAT_OVERTID1") + ") AND daglig_resultat.kategori_nr=kategori.kategori_nr AND (daglig_resultat_resultat<>0 OR daglig_resultat_korreksjon<>0 OR (daglig_resultat_dager<>0 and kategori.kategori_type=" + DataHelper.GetParameterName("tillegg") + ")) AND daglig_resultat.jobb_nr<=0\r\n            UNION\r\n            SELECT dato,jobb_nr,daglig_resultat_godkjent,daglig_resultat.kategori_nr,0,0,kategori.kategori_type,kategori_dager,kategori_vis\r\n            FROM daglig_resultat,kategori\r\n            WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId1") + " AND (dato BETWEEN " + DataHelper.GetParameterName("FraDato1") + " AND " + DataHelper.GetParameterName("TilDato1") + ") AND daglig_resultat.kategori_nr=kategori.kategori_nr AND (daglig_resultat_resultat<>0 OR daglig_resultat_korreksjon<>0 OR (daglig_resultat_dager<>0 and kategori.kategori_type=" + DataHelper.GetParameterName("tillegg1") + "))\r\n            AND daglig_resultat.jobb_nr<>0 AND daglig_resultat.kategori_nr > 2000\r\n            ORDER BY dato";
            // Starts at the minimum date so the first row always opens a new day group.
            DateTime minDateForWintid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            // Declared before the try but assigned only after the query has opened.
            DagligResultatAkkumulertReader akkumulertReader;
            try
            {
                // Parameters used in both modes come first; mode-specific ones are added below,
                // and each name appears only once in the list.
                List<IDataParameter> parameters = new List<IDataParameter>
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("FraDato", periodecargo.FraDato),
                        DataHelper.GetParameter("TilDato", periodecargo.TilDato),
                        DataHelper.GetParameter("KAT_NORMALTID_VED_DELVIS_SYK", ResultatKonstanter.KAT_NORMALTID_VED_DELVIS_SYK),
                    };
                // Example: with OverviewCategory1 set to 3 and the other three unset, {0} becomes
                // one OR term comparing kategori_nr with the OverviewCategory1 parameter, so only
                // partial-sick normal time, category 3 and categories above the overtime constant
                // pass the first part.
                StringBuilder appendString = new StringBuilder();
                if (useDynamicCategories)
                {
                    // int.MinValue marks an overview category that is not set, and unset ones are
                    // left out of the filter.
                    if (oppsett.OverviewCategory1 != int.MinValue)
                    {
                        appendString.Append("OR daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("OverviewCategory1") + " ");
                        parameters.Add(DataHelper.GetParameter("OverviewCategory1", oppsett.OverviewCategory1));
                    }
                    if (oppsett.OverviewCategory2 != int.MinValue)
                    {
                        appendString.Append("OR daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("OverviewCategory2") + " ");
                        parameters.Add(DataHelper.GetParameter("OverviewCategory2", oppsett.OverviewCategory2));
                    }
                    if (oppsett.OverviewCategory3 != int.MinValue)
                    {
                        appendString.Append("OR daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("OverviewCategory3") + " ");
                        parameters.Add(DataHelper.GetParameter("OverviewCategory3", oppsett.OverviewCategory3));
                    }
                    if (oppsett.OverviewCategory4 != int.MinValue)
                    {
                        appendString.Append("OR daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("OverviewCategory4") + " ");
                        parameters.Add(DataHelper.GetParameter("OverviewCategory4", oppsett.OverviewCategory4));
                    }
                }
                else
                {
                    // In fixed mode all four ResultatKonstanter overview categories are always
                    // added, each as its own OR term and parameter.
                    appendString.Append("OR daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("KAT_NORMALTID") + " OR daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("KAT_FLEKSITOTAL") + " OR daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("KAT_IKKEOT") + " OR daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("KAT_OVERTID") + " ");

                    parameters.Add(DataHelper.GetParameter("KAT_NORMALTID", ResultatKonstanter.KAT_NORMALTID));
                    parameters.Add(DataHelper.GetParameter("KAT_FLEKSITOTAL", ResultatKonstanter.KAT_FLEKSITOTAL));
                    parameters.Add(DataHelper.GetParameter("KAT_IKKEOT", ResultatKonstanter.KAT_IKKEOT));
                    parameters.Add(DataHelper.GetParameter("KAT_OVERTID", ResultatKonstanter.KAT_OVERTID));

                }
                // The UNION's second part needs its own parameter names (positionId1, FraDato1 and
                // so on), because each name can be bound only once.
                parameters.AddRange(new[]
                {
                    DataHelper.GetParameter("KAT_OVERTID1", ResultatKonstanter.KAT_OVERTID),
                    DataHelper.GetParameter("tillegg", (int)KategoriTypeEnum.tillegg),
                    DataHelper.GetParameter("positionId1", positionId),
                    DataHelper.GetParameter("FraDato1", periodecargo.FraDato),
                    DataHelper.GetParameter("TilDato1", periodecargo.TilDato),
                    DataHelper.GetParameter("tillegg1", (int)KategoriTypeEnum.tillegg)
                });

                // The SQL is formatted only after all parameters are collected, so every name
                // written into {0} has a value in the list.
                sql = string.Format(sql, appendString);
                dataReader = (transaction == null
                                  ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters.ToArray())
                                  : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql,
                                                                   parameters.ToArray()));
            }
            catch (Exception ex)
            {
                // Only failures while building or opening the query are traced; failures while
                // reading rows leave through the finally below without a trace.
                Log.TraceCatch($"Failure fetching period results for position id = {positionId}",ex);
                throw;
            }

            try
            {
                akkumulertReader = new DagligResultatAkkumulertReader(dataReader);
                // counter counts the day groups opened so far and is also the key the finished day
                // gets, so keys run 1, 2, 3 in date order.
                var counter = 0;
                while (dataReader.Read())
                {
                    // This is true whenever the row's date differs from the previous one. Rows are
                    // ordered by date, so this closes the previous day and starts a new cargo.
                    if ((DateTime.Compare(minDateForWintid, akkumulertReader.Dato) > 0) || (DateTime.Compare(minDateForWintid, akkumulertReader.Dato) < 0))
                    {
                        // Example: rows dated D1, D1, D2. Row 1 opens a group with counter 0, so
                        // nothing is added and counter becomes 1. Row 2 has the same date and
                        // joins it. Row 3 adds the D1 cargo under key 1, counter becomes 2 and D2
                        // opens; the block after the loop adds D2 under key 2.
                        if (counter > 0)
                        { //Legg til et objekt i lista etter at et dato gruppering har ferdig samlet alle resultat pr kategori for den aktuelle dato
                            // Absence is summed across categories for the day and stored only when
                            // positive, after conversion to sixtieths.
                            if (Fravaer > 0 && dagligResultatAkkumulertCargo != null)
                            {
                                dagligResultatAkkumulertCargo.Fravaer = DataHelper.Konverter100Til60deler(Fravaer);
                            }

                            resultatPeriodeListe.Add(counter, dagligResultatAkkumulertCargo);
                        }
                        counter++;
                        // Reset before the new day's rows are read, so absence from the previous
                        // date never carries over.
                        Fravaer = 0;
                        dagligResultatAkkumulertCargo = new DagligResultatAkkumulertCargo { Dato = akkumulertReader.Dato };
                        // The sentinel is set to the current date so the following rows of the
                        // same day are collected into the same cargo.
                        minDateForWintid = akkumulertReader.Dato;
                    }
                    // Only jobb_nr 0 rows feed the day values and sums. Cost-centre and job rows
                    // only affect the partial-approval flag.
                    if (akkumulertReader.JobbNr == 0)
                    {
                        // Partial sickness normal time counts as normal time in both modes. In
                        // dynamic mode, overview category 2 is treated as normal time.
                        var isUsingDynamicNormalTimeCategory = useDynamicCategories && (akkumulertReader.KategoriNr == oppsett.OverviewCategory2 || akkumulertReader.KategoriNr == ResultatKonstanter.KAT_NORMALTID_VED_DELVIS_SYK);
                        // The static test covers KAT_NORMALTID and the partial-sick category; the
                        // dynamic test uses OverviewCategory2 in place of KAT_NORMALTID. An unset
                        // OverviewCategory2 holds int.MinValue, which no row category equals, so
                        // only partial-sick rows count as normal time then.
                        var isUsingStaticNormalTimeCategory = (akkumulertReader.KategoriNr == ResultatKonstanter.KAT_NORMALTID || akkumulertReader.KategoriNr == ResultatKonstanter.KAT_NORMALTID_VED_DELVIS_SYK);

                        // The branches form one else-if chain, so a row counts for at most one of
                        // normal time, flex, overtime and not-overtime; if a setup gives two
                        // overview slots the same number, the earlier branch in this order takes
                        // it.
                        if (useDynamicCategories ? isUsingDynamicNormalTimeCategory : isUsingStaticNormalTimeCategory)
                        {
                            if (dagligResultatAkkumulertCargo != null)
                            {
                                // The day value is converted per row, while the period sum below
                                // keeps raw hundredths and is converted once after the loop.
                                dagligResultatAkkumulertCargo.Normaltid = DataHelper.Konverter100Til60deler(akkumulertReader.KategoriResultat);
                            }

                            NormaltidSum = NormaltidSum + akkumulertReader.KategoriResultat;
                        }
                        else if (akkumulertReader.KategoriNr == (useDynamicCategories ? oppsett.OverviewCategory1 : ResultatKonstanter.KAT_FLEKSITOTAL))
                        {
                            if (dagligResultatAkkumulertCargo != null)
                            {
                                dagligResultatAkkumulertCargo.Fleks = DataHelper.Konverter100Til60deler(akkumulertReader.KategoriResultat);
                            }
                            FleksSum = FleksSum + akkumulertReader.KategoriResultat;
                        }
                        else if (akkumulertReader.KategoriNr == (useDynamicCategories ? oppsett.OverviewCategory3 : ResultatKonstanter.KAT_OVERTID))
                        {
                            if (dagligResultatAkkumulertCargo != null)
                            {
                                dagligResultatAkkumulertCargo.Overtid = DataHelper.Konverter100Til60deler(akkumulertReader.KategoriResultat);
                            }
                            OvertidSum = OvertidSum + akkumulertReader.KategoriResultat;
                        }
                        else if (akkumulertReader.KategoriNr == (useDynamicCategories ? oppsett.OverviewCategory4 : ResultatKonstanter.KAT_IKKEOT))
                        {
                            if (dagligResultatAkkumulertCargo != null)
                            {
                                dagligResultatAkkumulertCargo.IkkeOT = DataHelper.Konverter100Til60deler(akkumulertReader.KategoriResultat);
                            }
                            IkkeOtSum = IkkeOtSum + akkumulertReader.KategoriResultat;
                        }

                        // The unauthorized-absence check is separate from the chain above, so one
                        // category can count both as an overview column and as unauthorized
                        // absence.
                        if (akkumulertReader.KategoriNr == unauthorizedAbsenceCategory)
                        {
                            if (dagligResultatAkkumulertCargo != null)
                            {
                                dagligResultatAkkumulertCargo.Skoft = DataHelper.Konverter100Til60deler(akkumulertReader.KategoriResultat);
                            }
                            SkoftSum = SkoftSum + akkumulertReader.KategoriResultat;
                        }
                        else if (akkumulertReader.KategoriNr >= ResultatKonstanter.KAT_TILLEGG_FAST_FRA &&
                        akkumulertReader.KategoriNr <= ResultatKonstanter.KAT_TILLEGG_FAST_TIL && akkumulertReader.KategoriVis == 1)
                        {
                            // With exclude0Extras set, an extra marks the day only if hours or
                            // days are at least 0.01 in absolute value. For example, 0.004 hours
                            // with 0 days is ignored.
                            if (dagligResultatAkkumulertCargo != null && (!exclude0Extras || akkumulertReader.KategoriResultat <= -0.01 || akkumulertReader.KategoriResultat >= 0.01 || akkumulertReader.KategoriResultatDager <= -0.01 || akkumulertReader.KategoriResultatDager >= 0.01)) dagligResultatAkkumulertCargo.Tillegg = true;
                        }
                        else if (akkumulertReader.KategoriNr >= ResultatKonstanter.KAT_FRAVAER_FRA &&
                        akkumulertReader.KategoriNr <= ResultatKonstanter.KAT_FRAVAER_TIL)
                        {
                            // A category inside KAT_FRAVAER_FRA..KAT_FRAVAER_TIL that equals
                            // unauthorizedAbsenceCategory takes the Skoft branch above instead, so
                            // it is not counted as absence.
                            Fravaer = Fravaer + akkumulertReader.KategoriResultat;
                            FravaerSum = FravaerSum + akkumulertReader.KategoriResultat;
                        }
                        else if (akkumulertReader.KategoriNr > ResultatKonstanter.KAT_FRAVAER_TIL)
                        {
                            // Above the absence range, only categories of type fravaer add
                            // to absence, and only visible extra-day categories set the extras
                            // flag.
                            if (akkumulertReader.KategoriType == (int)KategoriTypeEnum.fravaer)
                            {
                                Fravaer = Fravaer + akkumulertReader.KategoriResultat;
                                FravaerSum = FravaerSum + akkumulertReader.KategoriResultat;
                            }
                            else if (akkumulertReader.KategoriType == (int)KategoriTypeEnum.tillegg && akkumulertReader.KategoriVis == 1)
                            {
                                if (dagligResultatAkkumulertCargo != null && (!exclude0Extras || akkumulertReader.KategoriResultat <= -0.01 || akkumulertReader.KategoriResultat >= 0.01 || akkumulertReader.KategoriResultatDager <= -0.01 || akkumulertReader.KategoriResultatDager >= 0.01)) dagligResultatAkkumulertCargo.Tillegg = true;
                            }
                        }
                    }

                    // An approval level above 1 on any own-result or cost-centre row marks the day
                    // as a partial-approval candidate.
                    if (akkumulertReader.DagligResultatGodkjent > 1 && akkumulertReader.JobbNr <= 0)
                    {
                        // This check also runs for cost-centre rows, which skip the value
                        // branches. A negative jobb_nr row at approval level 2 from the UNION's
                        // second part marks the day even though its values were read as zero.
                        dagligResultatAkkumulertCargo.PartiallyApprovedCandidate = true;
                    }
                }
                // The last day has no following date change, so it is added here after the loop.
                if (counter > 0)
                { //Legg til siste objekt i lista etter at dato gruppering har ferdig samlet alle resultat pr kategori for den aktuelle dato
                    if (Fravaer > 0 && dagligResultatAkkumulertCargo != null)
                    {
                        dagligResultatAkkumulertCargo.Fravaer = DataHelper.Konverter100Til60deler(Fravaer);
                    }

                    // The last day goes in under the current counter, which is the number of day
                    // groups opened.
                    resultatPeriodeListe.Add(counter, dagligResultatAkkumulertCargo);
                }
                dataReader.Close();
                periodeResultatCargo.FleksSum = DataHelper.Konverter100Til60deler(FleksSum);
                periodeResultatCargo.NormaltidSum = DataHelper.Konverter100Til60deler(NormaltidSum);
                periodeResultatCargo.OvertidSum = DataHelper.Konverter100Til60deler(OvertidSum);
                periodeResultatCargo.IkkeOtSum = DataHelper.Konverter100Til60deler(IkkeOtSum);
                periodeResultatCargo.FravaerSum = DataHelper.Konverter100Til60deler(FravaerSum);
                periodeResultatCargo.SkoftSum = DataHelper.Konverter100Til60deler(SkoftSum);
                // The period bounds are copied from the input cargo, not from the rows, so a
                // period with no rows still reports its dates, with all totals converted from 0
                // and an empty Liste.
                periodeResultatCargo.PeriodeFraDato = periodecargo.FraDato;
                periodeResultatCargo.PeriodeTilDato = periodecargo.TilDato;
                periodeResultatCargo.Liste = resultatPeriodeListe;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            // The returned cargo is always non-null once the query has opened and all rows were
            // read.
            Log.TraceExit(periodeResultatCargo);
            return periodeResultatCargo;
        }

        /// <summary>
        /// Lists visible fixed extras, and extra-day categories above the absence range, on jobb_nr
        /// 0 for one position. It uses corrected values and marks travel when a linked part has a
        /// travel type.
        /// </summary>
        public List<ResultCalculationExtraCargo> ListCalculationExtras(long positionId, DateTimeInterval dates, ITransactionHelper transaction)
        {
            var rv = new List<ResultCalculationExtraCargo>();
            IDataReader dataReader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // Corrected values are aliased to resultat_dager and resultat_timer. A category with
            // no linked row in deler still returns its result row, with type_reisetid NULL.
            string sql = @"SELECT daglig_resultat.ansatt_nr position_id, daglig_resultat.dato, korrigert_resultat_dager resultat_dager, korrigert_resultat resultat_timer, kategori_dager, daglig_resultat.kategori_nr, kategori_navn, deler.type_reisetid
                            FROM daglig_resultat
                            INNER JOIN kategori ON (daglig_resultat.kategori_nr=kategori.kategori_nr)
                            LEFT JOIN deler ON (deler.del_tildelt_kategori = kategori.kategori_nr)
                            WHERE (daglig_resultat.ansatt_nr=" + DataHelper.GetParameterName("positionId") + @" )
                            AND dato between " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @"
                            AND ((daglig_resultat.kategori_nr >= " + DataHelper.GetParameterName("KAT_TILLEGG_FAST_FRA") + " AND daglig_resultat.kategori_nr <= " + DataHelper.GetParameterName("KAT_TILLEGG_FAST_TIL") + ") OR (daglig_resultat.kategori_nr > " + DataHelper.GetParameterName("KAT_FRAVAER_TIL") + " and kategori.kategori_type = " + DataHelper.GetParameterName("tillegg") + @"))
                            AND kategori_vis = 1
                            AND jobb_nr = 0
                            ORDER BY daglig_resultat.ansatt_nr,dato,daglig_resultat.kategori_nr";

            try
            {
                // Only the opening of the reader is traced; a failure while reading rows leaves
                // through the outer finally untraced.
                try
                {
                    // The tillegg parameter is given the enum value itself here, while other
                    // queries cast it to int first.
                    var param =
                        new IDataParameter[]
                        {
                            DataHelper.GetParameter("positionId", positionId),
                            DataHelper.GetParameter("Start", dates.Start),
                            DataHelper.GetParameter("End", dates.End),
                            DataHelper.GetParameter("KAT_TILLEGG_FAST_FRA", ResultatKonstanter.KAT_TILLEGG_FAST_FRA),
                            DataHelper.GetParameter("KAT_TILLEGG_FAST_TIL", ResultatKonstanter.KAT_TILLEGG_FAST_TIL),
                            DataHelper.GetParameter("KAT_FRAVAER_TIL", ResultatKonstanter.KAT_FRAVAER_TIL),
                            DataHelper.GetParameter("tillegg", KategoriTypeEnum.tillegg)
                        };
                    dataReader = transaction == null
                                     ? dataHelperObject.ExecuteReader(CommandType.Text, sql, param)
                                     : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }
                catch (Exception ex)
                {
                    Log.TraceCatch($"Error occurred while retrieving calculation extras for position = {positionId}", ex);
                    throw;
                }

                // Rows arrive sorted by position, date and category, and the list keeps that
                // order.
                var reader = new ResultCalculationExtraReader(dataReader);
                while (dataReader.Read())
                {
                    rv.Add(new ResultCalculationExtraCargo(reader.PositionId, reader.Date,
                        reader.ResultDays, reader.ResultTime, reader.CategoryDays,
                        reader.CategoryNr, reader.CategoryName, reader.IsTravel));
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(rv);
            return rv;
        }

        /// <summary>
        /// Shortcut for a single position.
        /// </summary>
        public ResultatKategoriListe GetResultsCategoriesForOnePositionOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Wrapping the id in a one-item list reuses the list query, so keys and order match
            // the multi-position case.
            return GetResultsCategoriesForPositionListOnDate(new List<long>(){positionId}, date, transaction);
        }
        /// <summary>
        /// Returns each category that has any result row for the given positions on the date, keyed
        /// from 1 in database order.
        /// </summary>
        public ResultatKategoriListe GetResultsCategoriesForPositionListOnDate(List<long> positionList, DateTime date, ITransactionHelper transaction)
        {
            //Listvisning,administrasjon og resultatrapporter
            //Hentet fra DailyResultsFacade.getResultCategoryList(int positionId, java.sql.Timestamp date, boolean alle)
            var result = new ResultatKategoriListe();
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // Selecting from kategori with an IN subquery returns each category once, however many
            // result rows, jobs or positions share it; there is no ORDER BY.
            var sql = @"
        SELECT  kategori_nr, kategori_navn, kategori_dager, kategori_vis
        FROM    kategori
        WHERE   (kategori_nr IN
                    (SELECT kategori_nr FROM daglig_resultat WHERE ({0}) AND dato = " + DataHelper.GetParameterName("date") + @")
                )
        ";
            try
            {
                IDataParameter[] dataParams =
                    {
                        DataHelper.GetParameter("date", date)
                    };
                var posInStr = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionList);
                string query = string.Format(sql, posInStr);
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, query, dataParams)
                    : dataHelperObject.ExecuteReader(transaction, CommandType.Text, query, dataParams);
                var dataReader = new KategorierReader(reader);

                result = new ResultatKategoriListe();
                // Keys run 1..Count without gaps, the shape that HentResultatListeDagAkkumulerte
                // and GetDayResultList read by index.
                var added = 1;
                while (reader.Read())
                {
                    var cargo = new ResultatKategoriCargo(dataReader.KategoriNr, dataReader.KategoriNavn,
                                                          dataReader.VisningsModus, dataReader.KategoriVis);
                    result.Add(added, cargo);
                    added++;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching results categories for positionlist on date", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lists the jobs with results for the position on the date. The jobbNr parameter of 0
        /// keeps only positive, that is job, rows.
        /// </summary>
        public LongIdOgStrengListe HentResultatJobb(long positionId, DateTime dato, ITransactionHelper transaction)
        {
            //Hentet fra DailyResultsFacade.getJobList(String date, int employeeId, ArrayList dailyResults)
            //Listvisning,administrasjon og resultatrapporter
            LongIdOgStrengListe jobbliste;
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // Selecting from jobb with an IN subquery lists each job once even when the position
            // has several result rows on it; a result row whose job has no jobb row is left out.
            string sql = "SELECT jobb_nr,jobb_navn FROM jobb WHERE (jobb_nr in (SELECT jobb_nr FROM daglig_resultat WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId") +
                " and dato=" + DataHelper.GetParameterName("dato") + " and jobb_nr>" + DataHelper.GetParameterName("jobbNr") + "))";
            try
            {
                var jobbNr = 0;
                IDataParameter[] dataParams =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("dato", dato),
                    DataHelper.GetParameter("jobbNr", jobbNr)
                };

                if (transaction == null)
                {
                    reader = dataHelperObject.ExecuteReader(CommandType.Text, sql, dataParams);
                }
                else
                {
                    reader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, dataParams);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure fetching jobs with results for position {positionId}", ex);
                throw;
            }

            try
            {
                // The list is created inside the try, so on a read failure no partial list reaches
                // the caller.
                jobbliste = new LongIdOgStrengListe();
                var dataReader = new JobbListeReader(reader);
                while (reader.Read())
                {
                    jobbliste.Add(dataReader.JobbNr, dataReader.JobbNavn);
                }
            }
            finally
            {
                reader?.Close();
            }
            Log.TraceExit(jobbliste);
            return jobbliste;
        }
        /// <summary>
        /// Lists cost centres with results for the position on the date. Only negative jobb_nr rows
        /// qualify, and they are negated back to ks_id.
        /// </summary>
        public LongIdOgStrengListe HentResultatKsted(long positionId, DateTime dato, ITransactionHelper transaction)
        {
            //Hentet fra DailyResultsFacade.getCostList(String date, int employeeId, ArrayList dailyResults)
            //Listvisning,administrasjon og resultatrapporter
            LongIdOgStrengListe kstedliste;
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // The subquery negates jobb_nr so its values compare with ks_id; each cost centre is
            // listed once, and one with no kostnadssted row is left out.
            string sql = "SELECT ks_id ,ks_navn FROM kostnadssted WHERE (ks_id in (SELECT -(jobb_nr) FROM daglig_resultat WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId") +
                " and dato=" + DataHelper.GetParameterName("dato") + " and jobb_nr<" + DataHelper.GetParameterName("jobbNr") + "))";

            try
            {
                var jobbNr = 0;
                IDataParameter[] dataParams =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("dato", dato),
                    DataHelper.GetParameter("jobbNr", jobbNr)
                };

                if (transaction == null)
                {
                    reader = dataHelperObject.ExecuteReader(CommandType.Text, sql, dataParams);
                }
                else
                {
                    reader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, dataParams);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure fetching cost centers with results for position {positionId}", ex);
                throw;
            }

            try
            {
                var dataReader = new KostnadsstedListeReader(reader);
                kstedliste = new LongIdOgStrengListe();
                while (reader.Read())
                {
                    kstedliste.Add(dataReader.KsId, dataReader.KsNavn);
                }
            }
            finally
            {
                reader?.Close();
            }
            Log.TraceExit(kstedliste);
            return kstedliste;
        }

        /// <summary>
        /// Returns hours per position, date and category on jobb_nr 0. The position key is the
        /// external employee id, not ansatt_nr.
        /// </summary>
        public List<ResultInHoursCargo> ListResultsInHours(ApprovalLevelEnum godkjenningsnivaa, long[] employeeList, DateTime[] dateList, int[] categoryList, ITransactionHelper transaction)
        {
            Log.TraceEntry(godkjenningsnivaa, employeeList, dateList, categoryList, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var resultList = new List<ResultInHoursCargo>();

            // The inner join to ansatt_dato drops result rows that have no employee-date row, even
            // when no approval filter is added.
            var sql = "select ansatt.external_employee_id as ansatt_nr,dr.dato,dr.kategori_nr,dr.daglig_resultat_resultat from daglig_resultat dr join ansatt_dato ad on dr.ansatt_nr = ad.ansatt_nr AND dr.dato = ad.dato join ansatt on dr.ansatt_nr = ansatt.ansatt_nr where (dr.jobb_nr = 0 and ({0}))";

            try
            {
                var approvalClause = string.Empty;
                // Each stage accepts its own set of ansatt_dato_godkjent values. NotApproved adds no
                // approval filter.
                switch ((int)godkjenningsnivaa)
                {
                    // A level outside these four cases also leaves approvalClause empty, because
                    // the switch has no default.
                    case (int)ApprovalLevelEnum.NotApproved:
                        break;
                    case (int)ApprovalLevelEnum.Employee:
                        // A day with ansatt_dato_godkjent 3 passes the Employee, Manager and
                        // TransferSystem filters alike, since 3 is in all three sets; 1 passes
                        // only Employee, 4 only Manager and 6 only TransferSystem.
                        approvalClause = " AND ad.ansatt_dato_godkjent in (1,2,3,7)";
                        break;
                    case (int)ApprovalLevelEnum.Manager:
                        approvalClause = " AND ad.ansatt_dato_godkjent in (2,3,4,5)";
                        break;
                    case (int)ApprovalLevelEnum.TransferSystem:
                        approvalClause = " AND ad.ansatt_dato_godkjent in (3,5,6,7)";
                        break;
                }

                // Employees, dates and categories are each expanded into IN lists and joined with
                // AND. All values are written into the SQL text, so ExecuteReader is called
                // without parameters below.
                var sqlEmployeeList = SQLHelper.ExpandInClause("dr.ansatt_nr IN ({0})", employeeList);
                sqlEmployeeList += @" AND " + SQLHelper.ExpandInClause(" dr.dato IN ({0})", dateList);
                sqlEmployeeList += @" AND " + SQLHelper.ExpandInClause(" dr.kategori_nr IN ({0})", categoryList);
                string f = string.Format(sql, sqlEmployeeList);
                // The approval clause is appended after the closing bracket of the WHERE, so it is
                // ANDed with the whole filter.
                f = f + approvalClause;
                // ORDER BY must come last, so it is appended after the approval clause.
                f = f + " order by dr.ansatt_nr, dr.dato, dr.kategori_nr";

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, f);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, f);
                }

                var reader = new ResultInHoursCargoReader(dataReader);

                while (dataReader.Read())
                {
                    var resultInHours = new ResultInHoursCargo(reader.KategoriNr, reader.AnsattNr, reader.Date, reader.DagligResultatResultat);

                    resultList.Add(resultInHours);

                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Error while retrieving the ResultInHoursCargo list for given setup filter", ex);
                throw;
            }
            finally
            {
                dataReader?.Close();
            }

            Log.TraceExit(resultList);
            return resultList;
        }

        /// <summary>
        /// Returns the earliest in or absence-in stamp time per date. Keys start at 1 in the order
        /// the database returns the groups.
        /// </summary>
        public ResultatPeriodeListe HentDagligInnStemplingPeriode(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            ResultatPeriodeListe resultater = null;
            DagligResultatAkkumulertCargo cargo;
            IDataReader dataReader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            var inn = RegistrationTypes.IN;

            // A date with only out stamps, or none, produces no row, so it is absent from the list
            // rather than present with an empty Inn.
            string sql = "select distinct(dato), min(tid) as stempling from stemplinger where ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                        " and dato between " + DataHelper.GetParameterName("fromDate") + 
                        " and " + DataHelper.GetParameterName("toDate") + 
                        @" and (stempling_type = " + DataHelper.GetParameterName("REGTYPE_INN") +" or stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_INN") + ") group by dato ";
            try
            {
                IDataParameter[] param =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate),
                    DataHelper.GetParameter("REGTYPE_INN", inn),
                    DataHelper.GetParameter("REGTYPE_FRAVAER_INN", RegistrationTypes.IN_ABSENCE)
                };

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, sql, param);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure when fetching in registrations between dates for position id = {positionId}", ex);
                throw;
            }

            try
            {
                var reader = new DagligStemplingReader(dataReader);
                resultater = new ResultatPeriodeListe();
                var added = 1;

                while (dataReader.Read())
                {
                    // Only Dato and Inn are set. The key is just the position in this list, so it
                    // has to be matched to other lists by Dato, not by key.
                    cargo = new DagligResultatAkkumulertCargo() { Dato = reader.Dato, Inn = reader.Stempling };
                    resultater.Add(added, cargo);
                    added++;
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(resultater);
            return resultater;
        }

        /// <summary>
        /// Returns the latest out or absence-out stamp time per date. This mirrors
        /// HentDagligInnStemplingPeriode.
        /// </summary>
        public ResultatPeriodeListe HentDagligUtStemplingPeriode(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            ResultatPeriodeListe resultater = null;
            DagligResultatAkkumulertCargo cargo;
            IDataReader dataReader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            var ut = RegistrationTypes.OUT;
            // max(tid) picks the latest time among out and absence-out stamps of each date; dates
            // with neither are absent.
            string sql = "select distinct(dato), max(tid) as stempling from stemplinger where ansatt_nr = " + DataHelper.GetParameterName("positionId") + 
                        " and dato between " + DataHelper.GetParameterName("fromDate") + 
                        " and " + DataHelper.GetParameterName("toDate") + 
                        " and (stempling_type = " + DataHelper.GetParameterName("REGTYPE_UT") + " or stempling_type = " + DataHelper.GetParameterName("REGTYPE_FRAVAER_UT") + ")   group by dato ";

            try
            {
                IDataParameter[] param =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate),
                    DataHelper.GetParameter("REGTYPE_UT", ut),
                    DataHelper.GetParameter("REGTYPE_FRAVAER_UT", RegistrationTypes.OUT_ABSENCE)
                };

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, sql, param);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure when fetching out registrations between dates for position id = {positionId}", ex);
                throw;
            }

            try
            {
                var reader = new DagligStemplingReader(dataReader);
                resultater = new ResultatPeriodeListe();
                var added = 1;

                while (dataReader.Read())
                {
                    // Keys count only this list's rows: key 3 here and key 3 in the in-stamp list
                    // can be different dates when either list skips a date.
                    cargo = new DagligResultatAkkumulertCargo() { Dato = reader.Dato, Ut = reader.Stempling };
                    resultater.Add(added, cargo);
                    added++;
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(resultater);
            return resultater;
        }
        /// <summary>
        /// Marks each date that has a stamp with stemp_versjon above 0 as corrected.
        /// </summary>
        public ResultatPeriodeListe HentDagligKorrigertStatusPeriode(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            ResultatPeriodeListe resultater = null;
            DagligResultatAkkumulertCargo cargo;
            IDataReader dataReader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // ORDER BY dato makes keys follow date order, so corrected days on the 3rd and the 7th
            // get keys 1 and 2. Dates with only version-0 stamps, or none, are absent rather than
            // marked false.
            var sql = @"select distinct(dato) from stemplinger where (ansatt_nr =" + DataHelper.GetParameterName("positionId") + ") and (dato between " + DataHelper.GetParameterName("fromDate") + " and " + DataHelper.GetParameterName("toDate") + ") and (stemp_versjon > 0) order by dato";
            try
            {
                IDataParameter[] param =
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("fromDate", fromDate),
                        DataHelper.GetParameter("toDate", toDate)
                    };

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, sql, param);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }
            }
            catch (System.Data.Common.DbException ex)
            {
                // Any failure while opening the reader, database or other, is wrapped in
                // CouldNotFetchDataException with the original as inner exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av kstedliste til resultat av ansatt ID=" + positionId.ToString(), ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av kstedliste til resultat av ansatt ID=" + positionId.ToString(), ex);
            }

            try
            {
                var reader = new DagligStemplingKorrigertReader(dataReader);
                resultater = new ResultatPeriodeListe();
                var added = 1;

                while (dataReader.Read())
                {
                    cargo = new DagligResultatAkkumulertCargo() { Dato = reader.Dato, Korrigert = true };
                    resultater.Add(added, cargo);
                    added++;
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(resultater);
            return resultater;
        }

        /// <summary>
        /// Returns the day count from the latest dated jobb_nr 0 row of the setup's category within
        /// the interval, or 0 when there is no row or the value is null.
        /// </summary>
        public double HentMaksResultatPeriodeDager(DateTime fraDato, DateTime tilDato, long positionId, ResultatOppsettCargo resultatOppsett, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, positionId, resultatOppsett, transaction);

            IDataParameter[] param;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            double dager = 0;

            // top 1 with ORDER BY dato desc picks the row with the latest date in range; the value
            // read is daglig_resultat_ut_dager, not daglig_resultat_dager.
            var sql =
                @"Select top 1 daglig_resultat_ut_dager dager_brukt from daglig_resultat where ansatt_nr=" + DataHelper.GetParameterName("positionId") + 
                " and dato between " + DataHelper.GetParameterName("fraDato") + " and " + DataHelper.GetParameterName("tilDato") + 
                " and kategori_nr=" + DataHelper.GetParameterName("KategoriNr") + @"  and jobb_nr = 0 order by dato desc";

            // There is no catch, so a failure is neither traced nor wrapped; the finally only
            // closes the reader.
            try
            {
                param = new[]
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("fraDato", fraDato),
                        DataHelper.GetParameter("tilDato", tilDato),
                        DataHelper.GetParameter("KategoriNr", resultatOppsett.KategoriNr)
                    };

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, sql, param);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }

                // Read() returns false when no row matches, leaving dager at 0.
                if (dataReader.Read())
                {
                    dager = DataHelper.Null2doubleZero(dataReader[0]);
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(dager);
            return dager;
        }

        /// <summary>
        /// Sums corrected hours for the category from the start of toDate's year up to toDate,
        /// across all given positions. The fromDate argument is not used in the query.
        /// </summary>
        public double HentMaksResultatPeriodeTimer(DateTime fromDate, DateTime toDate, List<long> positions, ResultatOppsettCargo resultatOppsett, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate, positions, resultatOppsett, transaction);

            IDataParameter[] param;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            double timer = 0;

            var sql = SQLHelper.ExpandInClause(" ansatt_nr In({0}) ", positions);
            string idInClause = string.Format(@"SELECT sum(korrigert_resultat) timer_brukt FROM daglig_resultat WHERE dato BETWEEN " + DataHelper.GetParameterName("0") + " AND " + DataHelper.GetParameterName("toDate") + " AND kategori_nr=" + DataHelper.GetParameterName("KategoriNr") + " AND jobb_nr=0 AND ({0}) ", sql);

            try
            {
                // The parameter named 0 takes the minimum date shifted by toDate.Year minus its
                // own year, so it keeps the minimum date's month and day but lands in toDate's
                // year; for any toDate in year Y the lower bound is in year Y.
                param = new IDataParameter[]
                    {
                        DataHelper.GetParameter("0", PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddYears(-(PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Year) + toDate.Year)),
                        DataHelper.GetParameter("toDate", toDate),
                        DataHelper.GetParameter("KategoriNr", resultatOppsett.KategoriNr)
                    };

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, idInClause, param);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, idInClause, param);
                }

                // SUM without GROUP BY yields one row even when nothing matches, holding NULL in
                // that case; the value goes through Null2doubleZero before being returned.
                if (dataReader.Read())
                {
                    timer = DataHelper.Null2doubleZero(dataReader[0]);
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(timer);
            return timer;
        }

        /// <summary>
        /// Returns the highest out day count and the summed hours from fromDate onward for jobb_nr
        /// 0. Display mode 0 picks hours and any other mode picks days.
        /// </summary>
        protected internal AkkumulerteresultatCargo HentMaxResultatFraDato(DateTime fromDate, long positionId, ResultatOppsettCargo setupCargo, double total, ITransactionHelper transaction)
        {
            AkkumulerteresultatCargo cargo = null;
            StempletResultatReader reader;
            IDataParameter[] param;
            IDataReader dataReader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            try
            {
                // There is no upper date bound: every jobb_nr 0 row of the category from fromDate
                // onward counts. Days take the maximum of the out-days column, while hours sum
                // daglig_resultat_resultat, so the two values come from different columns.
                string sql = @"Select max(daglig_resultat_ut_dager) resultat_dager,sum(daglig_resultat_resultat) resultat_timer from daglig_resultat
                                        where ansatt_nr=" + DataHelper.GetParameterName("positionId") + " and kategori_nr=" + DataHelper.GetParameterName("KategoriNr") +
                             @"
                                        and dato >=" + DataHelper.GetParameterName("fromDate") + " and jobb_nr=" + DataHelper.GetParameterName("jobbNr");
                var jobbNr = 0;
                param = new IDataParameter[]
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("KategoriNr", setupCargo.KategoriNr),
                        DataHelper.GetParameter("fromDate", fromDate),
                        DataHelper.GetParameter("jobbNr", jobbNr)
                    };

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, sql, param);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure when fetching accumulated days for position id  = {positionId}",ex);
                throw;
            }

            try
            {
                reader = new StempletResultatReader(dataReader);

                // An aggregate without GROUP BY always returns one row, with NULLs when nothing
                // matches, so the not-found branch is reached only if no row is read at all.
                if (dataReader.Read())
                {
                    // total is passed to the cargo unchanged; this method only supplies the value
                    // read from the database.
                    if (setupCargo.VisningsModus == 0)
                            cargo = new AkkumulerteresultatCargo(setupCargo, reader.ResultatTimer, total);
                    else
                            cargo = new AkkumulerteresultatCargo(setupCargo, reader.ResultatDager, total);
                }else 
                    throw new DataNotFoundException($"No accumulated results found. Position id = {positionId}");
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(cargo);
            return cargo;
        }
        /// <summary>
        /// Hentet fra DailyResultsFacade.getEmployeeSumResults
        /// </summary>
        /// <param name="fromDate"> resultatene som skal samles fra denne datoen til og med toDate.</param>
        /// <param name="toDate"> dato som resultatene skal hentes t.o.m.</param>
        /// <param name="positionId">resultatene blir summert for denne ansatte</param>
        /// <param name="setupCargo"> Cargoen inneholder de datane som trenges for å hente ut resultatene.</param>
        /// <param name="transaction"></param>
        /// <returns>cargoen som er endret med sum over resultatene.</returns>
        public AkkumulerteresultatCargo HentSumResultatPeriode(DateTime fromDate, DateTime toDate, List<long> positionId, ResultatOppsettCargo setupCargo, ITransactionHelper transaction)
        {
            AkkumulerteresultatCargo cargo = null;
            StempletResultatReader reader;
            IDataParameter[] param;
            IDataReader dataReader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            using (var posInClauseHelper = new SqlInPartHelper(transaction, 200, 1000, "HentSumResultatPeriode"))
            {
                try
                {
                    string sql = posInClauseHelper.GetInPart(positionId, "ansatt_nr");
                    // Both sums use corrected columns and cover all listed positions together, so
                    // the result is one total for the group, not one per position.
                    string idInClause = @"Select sum(korrigert_resultat_dager) resultat_dager,sum(korrigert_resultat) resultat_timer from daglig_resultat where (" + sql + @") and
                            dato between " + DataHelper.GetParameterName("fromDate") + " and " + DataHelper.GetParameterName("toDate") +
                            @"
                            and kategori_nr=" + DataHelper.GetParameterName("KategoriNr") + " and jobb_nr=" + DataHelper.GetParameterName("jobbNr");
                    var jobbNr = 0;
                    param = new IDataParameter[]
                    {
                        DataHelper.GetParameter("fromDate", fromDate),
                        DataHelper.GetParameter("toDate", toDate),
                        DataHelper.GetParameter("KategoriNr", setupCargo.KategoriNr),
                        DataHelper.GetParameter("jobbNr", jobbNr)
                    };

                    if (transaction == null)
                    {
                        dataReader = dataHelperObject.ExecuteReader(CommandType.Text, idInClause, param);
                    }
                    else
                    {
                        dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, idInClause, param);
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceCatch("Failure when fetching results", ex);
                    throw;
                }

                try
                {
                    reader = new StempletResultatReader(dataReader);

                    // SUM without GROUP BY returns one row, so Read() succeeds even when nothing
                    // matches and the value from the database is then NULL.
                    if (dataReader.Read())
                    {
                        // The cargo is built with 0 as its total, whereas HentMaxResultatFraDato
                        // passes the caller's total.
                        if (setupCargo.VisningsModus == 0)
                            cargo = new AkkumulerteresultatCargo(setupCargo, reader.ResultatTimer, 0);
                        else
                            cargo = new AkkumulerteresultatCargo(setupCargo, reader.ResultatDager, 0);
                    }
                    else
                    {
                        throw new DataNotFoundException($"No sum results found. Position id = {positionId}");
                    }
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
            }

            Log.TraceExit(cargo);
            return cargo;
        }
        /// <summary>
        /// Hentet fra DailyResultsFacade.getFirstCategoryResult, og tilpasset SQL Server.
        /// </summary>
        /// <param name="fromDate"> siste resultat innen denne datoen og toDate blir hentet</param>
        /// <param name="toDate">dato som resultatene skal hentes t.o.m.</param>
        /// <param name="positionId">resultatene styrres til ansatte</param>
        /// <param name="setupCargo"> Cargoen inneholder de datane som trenges for å hente ut resultatene.</param>
        /// <param name="transaction"></param>
        /// <returns>cargoen som er endret med resultatene av ansatte.</returns>
        public AkkumulerteresultatCargo HentTotalResultatPeriode(DateTime fromDate, DateTime toDate, long positionId, ResultatOppsettCargo setupCargo, ITransactionHelper transaction)
        {
            AkkumulerteresultatCargo cargo = null;
            StempletResultatReader reader;
            IDataParameter[] param;
            IDataReader dataReader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // top 1 by latest date returns the out values of the last jobb_nr 0 row in range.
            // Unlike the aggregate queries, this can return no row, so the DataNotFoundException
            // below is thrown when the category has no row in the interval.
            string sql = @"Select top 1 daglig_resultat_ut_dager resultat_dager,daglig_resultat_ut resultat_timer from daglig_resultat where ansatt_nr=" + DataHelper.GetParameterName("positionId") + " and dato between " + DataHelper.GetParameterName("fromDate") + " and " + DataHelper.GetParameterName("toDate") + " and kategori_nr=" + DataHelper.GetParameterName("KategoriNr") + " and jobb_nr = 0  order by dato desc";
            try
            {
                param = new IDataParameter[]
                    {
                        DataHelper.GetParameter("positionId", positionId),
                        DataHelper.GetParameter("fromDate", fromDate),
                        DataHelper.GetParameter("toDate", toDate),
                        DataHelper.GetParameter("KategoriNr", setupCargo.KategoriNr)
                    };

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, sql, param);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"No total results found for period. Position id = {positionId}",ex);
                throw;
            }

            try
            {
                reader = new StempletResultatReader(dataReader);

                if (dataReader.Read())
                {
                    if (setupCargo.VisningsModus == 0)
                        cargo = new AkkumulerteresultatCargo(setupCargo, reader.ResultatTimer, 0);
                    else
                        cargo = new AkkumulerteresultatCargo(setupCargo, reader.ResultatDager, 0);
                }else
                    throw new DataNotFoundException($"No total results found. Position id = {positionId}");
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(cargo);
            return cargo;
        }
        /// <summary>
        /// Hentet fra DailyResultsFacade.getAccmumulatedResult
        /// </summary>
        /// <param name="positions"> resultatene styrres til disse ansatte.</param>
        /// <param name="kategori">resultatene av denne kategoriene blir summert.</param>
        /// <param name="dato"> sisteresultat innen denne datoen blir hentet</param>
        /// <param name="transaction"></param>
        /// <returns>cargoen som er endret med resultatene av ansatte.</returns>

        public AkkumulertUtKategoriCargo HentAkkumulertUtKategori(List<long> positions, int kategori, DateTime dato, ITransactionHelper transaction)
        {
            AkkumulertUtKategoriCargo cargo = null;
            AkkumulertUtKategoriMedDatoReader reader;
            IDataParameter[] param;
            IDataReader dataReader = null;
            // Positions are joined into the SQL as numbers because the list holds longs.
            var commaSep = string.Join(",", positions);
            // Only an upper date bound applies, and rows from all listed positions are sorted
            // together by date, so the first row is the latest one on or before dato for any of
            // them; when positions tie on that date, the ORDER BY does not fix which comes first.
            string sql = string.Format(@"Select daglig_resultat_ut_dager resultat_dager,daglig_resultat_ut resultat_timer,daglig_resultat.kategori_nr,kategori_navn, dato from daglig_resultat,kategori where ansatt_nr in({0}) and dato <=" + DataHelper.GetParameterName("dato") + " and daglig_resultat.kategori_nr=" + DataHelper.GetParameterName("kategori") + " and daglig_resultat.kategori_nr=kategori.kategori_nr and jobb_nr=" + DataHelper.GetParameterName("jobbNr") + " order by dato desc", commaSep);
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            try
            {
                var jobbNr = 0;
                param = new IDataParameter[]
                    {
                        DataHelper.GetParameter("dato", dato),
                        DataHelper.GetParameter("kategori", kategori),
                        DataHelper.GetParameter("jobbNr", jobbNr)
                    };

                if (transaction == null)
                {
                    dataReader = dataHelperObject.ExecuteReader(CommandType.Text, sql, param);
                }
                else
                {
                    dataReader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"No accumulated out results found for period to category {kategori}.",ex);
                throw;
            }

            try
            {
                reader = new AkkumulertUtKategoriMedDatoReader(dataReader);

                if (dataReader.Read())
                {
                    // Only the first row is used. Hours go through Konverter100Til60deler, while
                    // days are written with ToString() in the current culture.
                    cargo = new AkkumulertUtKategoriCargo(reader.KategoriNavn, DataHelper.Konverter100Til60deler(reader.ResultatTimer),
                                                          reader.ResultatDager.ToString(), kategori, reader.Dato);
                }else
                    throw new DataNotFoundException($"No accumulated out results found for period to category {kategori}.");
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(cargo);
            return cargo;
        }
        /// <summary>
        /// Hentet fra DailyResultsFacade.listAccumulatedOutCategoryPeriod
        /// </summary>
        /// <param name="positionId"> resultatene blir hentet til disse ansatte.</param>
        /// <param name="categorySetupList">  kategoriene som skal hents</param>
        /// <param name="fraDato"> siste resultat innen denne datoen og tilDato blir hentet</param>
        /// <param name="tilDato">datoen som resultatene blir t.o.m.</param>
        /// <param name="selectedDepartments"></param>
        /// <param name="transaction"></param>
        /// <returns> Liste med cargoer sum av alle akkumulerteresultatene kategoriene av ansatte.</returns>
        public AkkumulertUtKategoriListe ListAkkumulertUtKategoriPeriode(long positionId, KategoriOppsettListe categorySetupList, DateTime fraDato, DateTime tilDato, 
            List<int> selectedDepartments, ITransactionHelper transaction)
        {
            AkkumulertUtKategoriListe utKategoriListe;
            int jobbnr = 0;

            // The employee_position join with empp.deleted = 0 drops results for a position whose
            // employee_position row is marked deleted, and it is also the table the department
            // filter tests.
            StringBuilder strSql = new StringBuilder(@"Select sum(korrigert_resultat_dager) resultat_dager, sum(korrigert_resultat) resultat_timer, kategori_navn, daglig_resultat.kategori_nr from daglig_resultat
                            INNER JOIN kategori ON (daglig_resultat.kategori_nr =kategori.kategori_nr)
                            INNER JOIN employee_position empp ON (daglig_resultat.ansatt_nr = empp.position_id)
                            where daglig_resultat.ansatt_nr = " + DataHelper.GetParameterName("positionId") + " and jobb_nr=" + DataHelper.GetParameterName("jobbNr")
                + " and dato between " + DataHelper.GetParameterName("fraDato") + " and " + DataHelper.GetParameterName("tilDato") + " AND empp.deleted = 0" + " and daglig_resultat.kategori_nr in(");
            // The category list is written into the SQL through its own string form, so that form
            // must be a comma-separated list of category numbers.
            strSql.Append(categorySetupList);
            strSql.Append(")");
            // With a null or empty department list no department condition is added; otherwise the
            // ints are joined into the IN list, so {4, 9} gives department_id IN (4,9).
            if ((selectedDepartments != null) && (selectedDepartments.Count > 0))
                strSql.AppendFormat(" AND empp.department_id IN ({0})", string.Join(",", selectedDepartments));
            // Grouping by category gives one summed row per category across the whole period.
            strSql.Append(" group by daglig_resultat.kategori_nr,kategori_navn");


            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            
            try
            {
                IDataParameter[] param =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("jobbNr", jobbnr),
                    DataHelper.GetParameter("fraDato", fraDato),
                    DataHelper.GetParameter("tilDato", tilDato)
                };
                if (transaction == null)
                {
                    reader = dataHelperObject.ExecuteReader(CommandType.Text, strSql.ToString(), param);
                }
                else
                {
                    reader = dataHelperObject.ExecuteReader(transaction, CommandType.Text, strSql.ToString(), param);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"No accumulated out results found for period to position id = {positionId}",ex);
                throw;
            }

            try
            {
                utKategoriListe = new AkkumulertUtKategoriListe();
                // Keys run from 1 in the order the grouped rows come back; the query has no ORDER
                // BY.
                var i = 1;
                var dataReader = new AkkumulertUtKategoriReader(reader);
                while (reader.Read())
                {
                    // These sums have no single date, so the minimum date fills the date field.
                    var cargo = new AkkumulertUtKategoriCargo(dataReader.KategoriNavn, DataHelper.Konverter100Til60deler(dataReader.ResultatTimer), dataReader.ResultatDager.ToString(), dataReader.KategoriNr, PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
                    utKategoriListe.Add(i, cargo);
                    i++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(utKategoriListe);
            return utKategoriListe;
        }

        /// <summary>
        /// Returns job rows for one job that are flagged daglig_resultat_kommer_fra = 1 on fully
        /// distributed days. Rows already marked ok are hidden unless showResultsMarkedOk is set.
        /// </summary>
        [Log]
        public List<ProjectApprovalDataForDay> GetApprovalDataForPeriod(long jobNr, DateTime startDate, DateTime endDate, ITransactionHelper t, long? positionId = null, bool showResultsMarkedOk = false)
        {
            // With positionId 42 and showResultsMarkedOk false, the WHERE starts with dr.ansatt_nr
            // = 42 AND dr.is_ok = 0 AND, followed by the jobb_nr test; each fragment ends with AND
            // so it can sit in front of it.
            var p = positionId.HasValue ? $"dr.ansatt_nr = {positionId} AND" : "";
            var o = showResultsMarkedOk ? "" : "dr.is_ok = 0 AND";
            // The inner joins drop rows whose position is deleted or that have no employee,
            // employee-date or jobb row. Dapper maps columns to ProjectApprovalDataForDay by their
            // aliases, while is_ok, ok_by and ok_date keep their column names.
            string sql =
                $@"SELECT dr.ansatt_nr AS PositionId, dr.dato AS Date, dr.jobb_nr AS JobId, jobb.jobb_navn AS Name,
            dr.daglig_resultat_godkjent AS ApprovalLevel, dr.daglig_resultat_resultat AS Hours,
            dr.kategori_nr AS CategoryNr, dr.FakturaTekst AS InvoiceText, dr.is_ok, dr.ok_by, dr.ok_date,
            e.first_name AS FirstName, e.last_name AS LastName, e.external_employee_id AS ExternalEmployeeId,
            e.email AS Email, ad.prod_overfort AS IsTransferred
            FROM daglig_resultat dr
            INNER JOIN employee_position p ON position_id = dr.ansatt_nr
            INNER JOIN employee e ON p.employee_id = e.employee_id
            INNER JOIN ansatt_dato ad ON ad.dato = dr.dato AND ad.ansatt_nr = dr.ansatt_nr
            INNER JOIN jobb ON dr.jobb_nr=jobb.jobb_nr
            WHERE {p} {o} dr.jobb_nr = @jobNr AND dr.daglig_resultat_kommer_fra = 1
            AND dr.dato >= @startDate AND dr.dato <= @endDate AND ad.ansatt_dato_fordelt_ferdig = 1
            AND p.deleted = 0";

            // This uses the transaction's connection directly, so t must not be null.
            return t.Connection.Query<ProjectApprovalDataForDay>(sql, new { jobNr, startDate, endDate, positionId }, t.Transaction).AsList<ProjectApprovalDataForDay>();
        }

        /// <summary>
        /// Sums corrected values per position and category over the period, limited to positions
        /// that position_assignments_calc returns for the user and optionally to one department.
        /// </summary>
        public Dictionary<long, List<AkkumulertUtKategoriCargo>> MapAccumulatedOutCategoriesForPeriod(string userId,
            PeriodeCargo period, KategoriOppsettListe categories, int? departmentId, ITransactionHelper transaction)
        {
            // The trace records the inputs; an empty category list returns before any query runs.
            Log.TraceEntry(userId, period, categories, transaction);
            var rv = new Dictionary<long, List<AkkumulertUtKategoriCargo>>();

            // An empty category list would produce an empty IN, so the method returns early with
            // an empty map.
            if (categories.Count == 0)
            {
                return rv;
            }
            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // The employee_position join is only needed for the department filter, and both are
            // added together.
            var employeePositionJoin = departmentId.HasValue ? "INNER JOIN employee_position ep ON dr.ansatt_nr=ep.position_id" : "";
            // The department filter ends with AND so it sits right after WHERE, in front of the
            // jobb_nr test; without a department both strings are empty and WHERE starts with that
            // test.
            var departmentIdFilter = departmentId.HasValue ? "ep.department_id = " + DataHelper.GetParameterName("departmentId") + " AND" : "";
            // userId0 is built with GetUserIdParam and passed to position_assignments_calc, whose
            // rows limit dr to the positions it returns for that user.
            var parameters = new List<IDataParameter>()
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
            if (departmentId.HasValue)
                parameters.Add(DataHelper.GetParameter("departmentId", departmentId.Value));
            parameters.Add(DataHelper.GetParameter("JOBBNR", 0));
            parameters.Add(DataHelper.GetParameter("FraDato", period.FraDato));
            parameters.Add(DataHelper.GetParameter("TilDato", period.TilDato));

            // Each category's KategoriNr is taken from the list's values and expanded into the IN
            // list.
            var categoryFilter =
                SQLHelper.ExpandInClause( "dr.kategori_nr IN ({0})", categories.Select(x => x.Value.KategoriNr));

            // Grouping by category, name, position and jobb_nr, with jobb_nr fixed at 0, gives one
            // summed row per position and category.
            var sql = $@"
            SELECT sum(korrigert_resultat_dager) resultat_dager, sum(korrigert_resultat) resultat_timer, kategori_navn, dr.kategori_nr, dr.ansatt_nr position_id, dr.jobb_nr
            FROM daglig_resultat dr
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + $@") pac ON dr.ansatt_nr = pac.position_id
            JOIN kategori k ON dr.kategori_nr = k.kategori_nr
            {employeePositionJoin}
            WHERE {departmentIdFilter}
                jobb_nr=" + DataHelper.GetParameterName("JOBBNR") + $@" AND
                ({categoryFilter}) AND
                dato BETWEEN " + DataHelper.GetParameterName("FraDato") + @" AND " + DataHelper.GetParameterName("TilDato") + @"
            GROUP BY dr.kategori_nr, kategori_navn, dr.ansatt_nr, dr.jobb_nr";
            try
            {
                reader = transaction == null
                             ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters.ToArray())
                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());
                var dataReader = new MappedAccumulatedOutCategoriesReader(reader);
                while (reader.Read())
                {
                    var positionId = dataReader.PositionId;
                    List<AkkumulertUtKategoriCargo> resultList;
                    // TryGetValue both tests and fetches, so each position's list is created once,
                    // on its first row; positions with no rows get no entry.
                    if (!rv.TryGetValue(positionId, out resultList))
                    {
                        resultList = new List<AkkumulertUtKategoriCargo>();
                        rv.Add(positionId, resultList);
                    }
                    // As in ListAkkumulertUtKategoriPeriode, the summed row carries the minimum
                    // date constant in its date field, with hours converted and days written with
                    // ToString().
                    resultList.Add(new AkkumulertUtKategoriCargo(dataReader.KategoriNavn,
                                        DataHelper.Konverter100Til60deler(
                                            dataReader.ResultatTimer),
                                        dataReader.ResultatDager.ToString(),
                                        dataReader.KategoriNr, PublicConstants.DATETIME_MINVALUE_FOR_WINTID()));
                }
            }
            finally
            {
                reader?.Close();
            }
            Log.TraceExit(rv);
            return rv;
        }
        /// <summary>
        /// Returns the period's employee-date rows per position for positions visible to the user,
        /// optionally filtered by department.
        /// </summary>
        public Dictionary<long, List<AnsattDatoCargo>> MapAnsattDatoForPeriod(string userName, PeriodeCargo period, int? departmentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, period, departmentId, transaction);
            var rv = new Dictionary<long, List<AnsattDatoCargo>>();

            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            // The inner join to employee_position is added only with a department; without it,
            // positions are limited only by position_assignments_calc.
            var employeePositionJoin = departmentId.HasValue ? "JOIN employee_position ep ON ad.ansatt_nr=ep.position_id" : "";
            var departmentIdFilter = departmentId.HasValue ? "ep.department_id=" + DataHelper.GetParameterName("departmentId") + " AND" : "";
            var parameters = new List<IDataParameter>()
            {
                DataHelper.GetUserIdParam("userId0", userName)
            };

            if (departmentId.HasValue)
                parameters.Add(DataHelper.GetParameter("departmentId", departmentId.Value));
            parameters.Add(DataHelper.GetParameter("FraDato", period.FraDato));
            parameters.Add(DataHelper.GetParameter("TilDato", period.TilDato));

            // SELECT * also returns the pac and ep columns alongside those of ansatt_dato.
            var sql = $@"
            SELECT * FROM ansatt_dato ad
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + $@") pac ON ad.ansatt_nr = pac.position_id
            {employeePositionJoin} WHERE {departmentIdFilter}
            ad.dato BETWEEN " + DataHelper.GetParameterName("FraDato") + @" AND " + DataHelper.GetParameterName("TilDato");

            try
            {
                reader = transaction == null
                             ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters.ToArray())
                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());

                var dataReader = new AnsattDatoReader(reader);
                while (reader.Read())
                {
                    var positionId = dataReader.AnsattNr;
                    List<AnsattDatoCargo> resultList;
                    if (!rv.TryGetValue(positionId, out resultList))
                    {
                        resultList = new List<AnsattDatoCargo>();
                        rv.Add(positionId, resultList);
                    }

                    // Each employee-date row becomes one cargo, in database order, since the query
                    // has no ORDER BY.
                    resultList.Add(new AnsattDatoCargo(dataReader.AnsattNr, dataReader.Dato, dataReader.PeriodeNr,
                        dataReader.BerKode, dataReader.SisteOtKode, dataReader.SisteFravaerKode, dataReader.SisteJobbNr,
                        dataReader.MSkjema, dataReader.PSkjema, dataReader.KorrMskjema, dataReader.KorrPskjema, dataReader.RestSumTid,
                        dataReader.Godkjent, dataReader.GodkjentAv, dataReader.GodkjentDato, dataReader.BerFra,
                        dataReader.FordeltFerdig, dataReader.SisteKsted, dataReader.ProdOverfort, dataReader.LonnOverfort,
                        dataReader.FravOverfort, dataReader.OverfortAv, dataReader.OverfortDato, dataReader.AmlIsCalculated));
                }
            }
            finally
            {
                reader?.Close();
            }
            Log.TraceExit(rv);
            return rv;
        }

        /// <summary>
        /// Sums category 98 hours per position and job (jobb_nr &gt; 0) on one date, with category
        /// 99 hours from the same job and day as a second sum.
        /// </summary>
        public OppfoelgingsResultatCargoListe ListResultaterPerAnsattPerJobb(UtlaanAnsattTildelteListe positions, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(positions, dato, transaction);

            IDataParameter[] param;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            OppfoelgingsResultatCargoListe listeResultatCargo;

            // {0} receives a bracketed condition followed by AND, so it can stand directly after
            // WHERE in front of dr.jobb_nr > 0. The LEFT JOIN picks category 99 rows with the same
            // position, date and job, so sum_overtidstimer is NULL when there are none.
            var sql = @"select dr.jobb_nr, jobb_navn, avdeling_navn, a.avdeling_nr, ansatt_navn, dr.ansatt_nr, dr.kategori_nr, sum(dr.korrigert_resultat) sum_timer, sum(dr2.korrigert_resultat) sum_overtidstimer from daglig_resultat dr join jobb j on dr.jobb_nr = j.jobb_nr join ansatt a on dr.ansatt_nr = a.ansatt_nr join avdeling av on a.avdeling_nr = av.avdeling_nr left join daglig_resultat dr2 on dr.ansatt_nr = dr2.ansatt_nr and dr.dato = dr2.dato and dr.jobb_nr = dr2.jobb_nr and dr2.kategori_nr = 99 where {0}  dr.jobb_nr > 0 and dr.Kategori_nr =98 and dr.dato = " + DataHelper.GetParameterName("dato") + " group by dr.jobb_nr, jobb_navn, avdeling_navn, a.avdeling_nr, ansatt_navn, dr.dato, dr.kategori_nr, dr.jobb_nr, dr.ansatt_nr";
            using SqlInPartHelper sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, "ListResultaterPerAnsattPerJobb");
            // The using declaration keeps the helper alive until the method returns, after the
            // finally has closed the reader.
            var positionIds = positions.Values.Select(x => x.PositionId);
            // An empty position list yields 1=1, so every position is included rather than none.
            var ansattIdFilterPart = positionIds.Any() ? sqlInPartHelper.GetInPart(positionIds, "dr.ansatt_nr") : "1=1";
            // With positions given, the text is the helper's dr.ansatt_nr condition in brackets
            // followed by AND; with none it is (1=1) AND.
            string idInClause = string.Format(" ({0}) AND ", ansattIdFilterPart);
            try
            {
                sql = string.Format(sql, idInClause);
                param = new[] { DataHelper.GetParameter("dato", dato) };

                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, param)
                                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                listeResultatCargo = new OppfoelgingsResultatCargoListe();
                var dataReader = new OppfoelgingsResultatReader(reader);
                while (reader.Read())
                {
                    // Every row is tagged ResultatAnsattType.Egen.
                    var cargo = new OppfoelgingsResultatCargo(dataReader.JobbNr, dataReader.JobbNavn, dataReader.AnsattNr, dataReader.AnsattNavn,
                        dataReader.AvdelingNR, dataReader.SumTimer, dataReader.SumOvertidTimer, ResultatAnsattType.Egen, dataReader.AvdelingNavn);
                    listeResultatCargo.Add(cargo);
                }
            }
            finally
            {
                reader?.Close();
            }
            Log.TraceExit(listeResultatCargo);
            return listeResultatCargo;
        }

        /// <summary>
        /// Returns the distinct positions that have stamps on the date on the given jobs, excluding
        /// the listed positions.
        /// </summary>
        public List<long> ListUkjenteperStempletJobb(LongIdOgStrengListe jobber, List<long> positionsIdsToExclude, DateTime dato, ITransactionHelper transaction, bool includeAllInRegistrations = false)
        {
            Log.TraceEntry(jobber, positionsIdsToExclude, dato, transaction, includeAllInRegistrations);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> list;
            // Both filters start as patterns with {0} and end up as either an AND (...) fragment
            // or an empty string, so the WHERE stays valid in all four combinations.
            var employeeIdsToExclude = "st.ansatt_nr not in ({0})";
            var parameters = new List<IDataParameter>{DataHelper.GetParameter("dato", dato)};

            if (positionsIdsToExclude.Count > 0)
            {
                employeeIdsToExclude = SQLHelper.ExpandNotInClause(employeeIdsToExclude, positionsIdsToExclude);
                employeeIdsToExclude = "AND (" + employeeIdsToExclude + ")";
            }
            else
            {
                employeeIdsToExclude = "";
            }

            var jobIdsIncludeFilter = "st.stemp_jobb_nr in ({0})";
            // With no jobs, no job filter is applied and every stamping position counts.
            // includeAllInRegistrations only takes effect when jobs are given, and then also lets
            // in positions with an in stamp.
            if (jobber.Count > 0)
            {
                var jobNrList = jobber.Select(job => job.Key);
                jobIdsIncludeFilter = SQLHelper.ExpandInClause(jobIdsIncludeFilter, jobNrList, 1000);
                if (includeAllInRegistrations)
                {
                    // Example: with jobs 12 and 40 and the flag set, the filter is AND followed by
                    // the job IN condition OR a stempling_type test against REGTYPE_INN, so a
                    // position with only an in stamp on the date is listed too.
                    jobIdsIncludeFilter = "AND ((" + jobIdsIncludeFilter + ") OR st.stempling_type = " + DataHelper.GetParameterName("REGTYPE_INN") + ")";
                    parameters.Add(DataHelper.GetParameter("REGTYPE_INN", RegistrationTypes.IN));
                }
                else
                {
                    jobIdsIncludeFilter = "AND (" + jobIdsIncludeFilter + ")";
                }
            }
            else
            {
                jobIdsIncludeFilter = "";
            }

            // GROUP BY returns each position once however many stamps it has; ansatt_fast_jobb is
            // selected but only Id goes into the list.
            var sql = $@"
            SELECT a.ansatt_nr Id , a.ansatt_fast_jobb Verdi FROM stemplinger st
            INNER JOIN ansatt a ON st.ansatt_nr = a.ansatt_nr
            WHERE st.dato = " + DataHelper.GetParameterName("dato") + $@" {jobIdsIncludeFilter} {employeeIdsToExclude}
            GROUP BY a.ansatt_nr, a.ansatt_fast_jobb
        ";

            try
            {
                reader = transaction == null
                             ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters.ToArray())
                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());
                list = new List<long>();
                var dataReader = new LongIdOgIntReader(reader);
                while (reader.Read())
                {
                    list.Add(dataReader.Id);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching job registrations", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Lists the date's stamps that carry a job number. Plain in stamps are included as well
        /// when requested.
        /// </summary>
        public List<MiniJobRegistrationCargo> ListMiniRegistrationCargosWithJobNumbersOrInRegsOnDate(DateTime date, ITransactionHelper transaction, bool includeAllInRegistrations = false)
        {
            Log.TraceEntry(date, transaction, includeAllInRegistrations);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // All positions' stamps on the date are read; the filter appended below is the only
            // other condition.
            var sql = @"
            SELECT ansatt_nr, stempling_type, stemp_jobb_nr FROM stemplinger
            WHERE dato = " + DataHelper.GetParameterName("date");

            try
            {
                var parameters = new List<IDataParameter>{DataHelper.GetParameter("date", date)};
                if (includeAllInRegistrations)
                {
                    // With the flag, an in stamp without a job still qualifies; without it, only
                    // stamps with a positive job number do. Each qualifying stamp becomes one
                    // cargo, so a position can appear many times.
                    sql = sql + " AND (stemp_jobb_nr > 0 OR stempling_type = " + DataHelper.GetParameterName("REGTYPE_INN") + ")";
                    parameters.Add(DataHelper.GetParameter("REGTYPE_INN", RegistrationTypes.IN));
                }
                else
                {
                    sql += " AND stemp_jobb_nr > 0";
                }
                reader = transaction == null
                             ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters.ToArray())
                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());

                var registrations = new List<MiniJobRegistrationCargo>();
                while (reader.Read())
                {
                    // A new column reader is made per row over the same reader, so it reads the
                    // current row.
                    var dataReader = new MiniJobRegReader(reader);
                    var cargo = new MiniJobRegistrationCargo()
                    {
                        PositionId = dataReader.PositionId, 
                        RegistrationJobNr = dataReader.RegistrationJobNr, 
                        RegistrationType = dataReader.RegistrationType
                    };
                    registrations.Add(cargo);
                }
                Log.TraceExit(registrations);
                return registrations;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing minriegistration cargos with job numbers on date", ex);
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
        /// Per-position totals of category 98 on the given jobs for the date, with category 99 from
        /// the same job and day, leaving out the listed positions.
        /// </summary>
        public OppfoelgingsResultatCargoListe ListResultaterPerJobb(LongIdOgStrengListe jobber, UtlaanAnsattTildelteListe positionsIdsToExclude, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdsToExclude, dato, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            OppfoelgingsResultatCargoListe listeResultatCargo;

            //Jobb
            //For jobb, finn alle jobber med nr lik nøkklene i jobber hashmappen som sitter på serveren.
            //For jobbene hent verdiene som gjelder jobb, dvs summer timene som finnes på både jobb og ansatt.
            //For ansatte finn hvilke ansatte som skal vises og summer verdiene som gjelder.
            //For avdeling finn hvilke avdelinger som gjelder.
            //2 verdier skal legges til cargoen og det er OvertidTimer og sumOTTimer som finnes i datatabellen.
            var idInClause = SQLHelper.ExpandInClause("dr.jobb_nr in ({0})", jobber.Select(data => data.Key), 1000);
            // The exclusion fragment starts with and, so it can follow the category test directly;
            // with no one to exclude it stays empty.
            var exlcudeduplicatesPart = "";
            if (positionsIdsToExclude.Count > 0)
            {
                exlcudeduplicatesPart = SQLHelper.ExpandNotInClause("and (dr.ansatt_nr not in ({0}))",
                    positionsIdsToExclude.Values.Select(x => x.PositionId));
            }

            // Unlike ListResultaterPerAnsattPerJobb, jobs here are filtered by the given list and
            // positions are excluded rather than included; both take category 98 with category 99
            // as the second sum.
            var sql = $@"SELECT dr.jobb_nr, jobb_navn, avdeling_navn, a.avdeling_nr, ansatt_navn, dr.ansatt_nr, sum(dr.korrigert_resultat) sum_timer, sum(dr2.korrigert_resultat) sum_overtidstimer from daglig_resultat dr join jobb j on dr.jobb_nr = j.jobb_nr join ansatt a on dr.ansatt_nr = a.ansatt_nr join avdeling av on a.avdeling_nr = av.avdeling_nr left join daglig_resultat dr2 on dr.ansatt_nr = dr2.ansatt_nr and dr.dato = dr2.dato and dr.jobb_nr = dr2.jobb_nr and dr2.kategori_nr = 99 where dr.dato = " + DataHelper.GetParameterName("dato") +
                       @" and (" + idInClause + $@") and dr.kategori_nr = 98 {exlcudeduplicatesPart} group by dr.jobb_nr, jobb_navn, avdeling_navn, a.avdeling_nr, ansatt_navn, dr.ansatt_nr, dr.korrigert_resultat";
            // With no jobs the IN list would be empty, so the query is skipped and an empty list
            // is returned.
            if (jobber.Count > 0)
            {
                try
                {
                    IDataParameter[] param =
                {
                    DataHelper.GetParameter("dato", dato)
                };
                    reader = transaction == null
                                 ? dataHelperObject.ExecuteReader(CommandType.Text, sql, param)
                                 : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);
                    listeResultatCargo = new OppfoelgingsResultatCargoListe();
                    var dataReader = new OppfoelgingsResultatReader(reader);
                    while (reader.Read())
                    {
                        var cargo = new OppfoelgingsResultatCargo(dataReader.JobbNr, dataReader.JobbNavn, dataReader.AnsattNr,
                            dataReader.AnsattNavn, dataReader.AvdelingNR, dataReader.SumTimer, dataReader.SumOvertidTimer,
                            ResultatAnsattType.Egen, dataReader.AvdelingNavn);
                        listeResultatCargo.Add(cargo);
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
            else
            {
                // With no jobs an empty list object is returned, not null.
                listeResultatCargo = new OppfoelgingsResultatCargoListe();
            }

            Log.TraceExit(listeResultatCargo);
            return listeResultatCargo;
        }

        /// <summary>
        /// Sums corrected hours for absence categories 1000–1900 on jobb_nr 0, except the
        /// unauthorized-absence category. That category is the stored system code plus 1000, so
        /// code 5 means category 1005.
        /// </summary>
        public double HentSumGyldigFravaer(UtlaanAnsattTildelteListe ansatte, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansatte, dato, transaction);

            IDataParameter[] param;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            var idInClause = SQLHelper.ExpandInClause("dr.ansatt_nr in ({0})", ansatte.Select(x => x.Value.PositionId), 1000);

            // The excluded category is computed in SQL from wt_system. If that lookup finds no
            // row, NULL + 1000 is NULL and the <> test is not true for any row, so nothing is
            // summed. BETWEEN is inclusive, so category 1900 counts and 1950 does not.
            var sql = @"select sum(dr.korrigert_resultat) from daglig_resultat dr where dr.jobb_nr = 0 and (" + idInClause + 
                @") and dr.dato = " + DataHelper.GetParameterName("dato") + @" and dr.kategori_nr between 1000 and 1900 and dr.kategori_nr <> ((select wt_system_verdi from wt_system where wt_system_nokkel = " + DataHelper.GetParameterName("skoft_kode") + ") + 1000)";
            double retVal = 0;
            // An empty position list returns 0 without running the query.
            if (ansatte.Count != 0)
            {
                // The key is bound as the enum member's name text from ToString(), which is what
                // wt_system_nokkel is compared with.
                param = new[]
                {
                    DataHelper.GetParameter("dato", dato), 
                    DataHelper.GetParameter("skoft_kode", wtSystemNokkelEnum.skoft_kode.ToString())
                };

                // SUM over no matching rows returns NULL; the value passes through Null2doubleZero
                // before being returned.
                retVal = transaction == null
                             ? DataHelper.Null2doubleZero(dataHelperObject.ExecuteScalar(CommandType.Text, sql, param))
                             : DataHelper.Null2doubleZero(dataHelperObject.ExecuteScalar(transaction, CommandType.Text, sql, param));
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Sums corrected hours for the unauthorized-absence category only, which is the stored
        /// system code plus 1000. It returns 0 for an empty position list.
        /// </summary>
        public double HentSumUGyldigFravaer(UtlaanAnsattTildelteListe ansatte, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansatte, dato, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            var idInClause = SQLHelper.ExpandInClause("dr.ansatt_nr in ({0})", ansatte.Select(x => x.Value.PositionId), 1000);

            // The category is the same wt_system value plus 1000 that HentSumGyldigFravaer
            // excludes. When that category lies within 1000–1900, the two sums together cover the
            // whole range for the positions and date.
            var sql = string.Format(@"select sum(dr.korrigert_resultat) from daglig_resultat dr where dr.jobb_nr=0 and ({0}) and dr.dato = "
                + DataHelper.GetParameterName("dato") + @" and dr.kategori_nr = ((select wt_system_verdi from wt_system where wt_system_nokkel = "
                + DataHelper.GetParameterName("skoft_kode") + ") + 1000)", idInClause);
            double retVal = 0;

            if (ansatte.Count != 0)
            {
                IDataParameter[] param =
                {
                    DataHelper.GetParameter("dato", dato), 
                    DataHelper.GetParameter("skoft_kode", wtSystemNokkelEnum.skoft_kode.ToString())
                };
                // As in HentSumGyldigFravaer, the scalar goes through Null2doubleZero, so no
                // matching rows give 0.
                retVal = transaction == null
                    ? DataHelper.Null2doubleZero(dataHelperObject.ExecuteScalar(CommandType.Text, sql, param))
                    : DataHelper.Null2doubleZero(dataHelperObject.ExecuteScalar(transaction, CommandType.Text, sql, param));
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Returns true when any listed position has a non-zero category 95 row on jobb_nr 0
        /// strictly between the interval ends. Both ends are excluded.
        /// </summary>
        public bool FindWorkingDaysWithinATimeInterval(List<long> positionsIdList, DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, dates, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // The ids are converted to text and comma-joined into the IN list.
            var commaSep = string.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));

            // Only category 95 rows with a non-zero result or day count on jobb_nr 0 count.
            // Example: with Start on day 1 and End on day 5, only rows dated days 2 to 4 are
            // counted.
            string sql = string.Format(@"SELECT Count(*) FROM daglig_resultat WHERE ansatt_nr IN({0}) AND kategori_nr=95 AND dato>" + DataHelper.GetParameterName("Start") + " AND dato <" + DataHelper.GetParameterName("End") + " AND jobb_nr=0 AND (daglig_resultat_resultat<>0 OR daglig_resultat_dager<>0)", commaSep);
            IDataParameter[] param =
                {
                    DataHelper.GetParameter("Start", dates.Start),
                    DataHelper.GetParameter("End", dates.End)
                };
            var count = transaction == null
                            ? Convert.ToInt32(dataHelperObject.ExecuteScalar(CommandType.Text, sql, param))
                            : Convert.ToInt32(dataHelperObject.ExecuteScalar(transaction, CommandType.Text, sql, param));

            // Any positive count gives true; the exact number is not used.
            var exceededMaxValue = count != 0;
            Log.TraceExit(exceededMaxValue);
            return exceededMaxValue;
        }

        /// <summary>
        /// Maps each position to its calculation scheme's work length per date, converted from a
        /// time of day to hours in hundredths.
        /// </summary>
        public Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> ListCalculationSchemesForPosition(List<long> positionIdList, 
            DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdList, dates, transaction);
            var retVal = new Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>>();

            IDataReader reader = null;
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            var commaSep = string.Join(",", Array.ConvertAll(positionIdList.ToArray(), Convert.ToString));
            // Only employee-date rows whose ansatt_dato_mskjema matches a beregningsskjema row are
            // returned, so dates without a scheme are absent from the inner list.
            var sql = string.Format(@"SELECT ansatt_dato.ansatt_nr AS PositionId, ansatt_dato.dato AS SchemeDate," +
                                    @"beregningsskjema.skjema_arb_lengde AS SchemeWorkhourLength " +
                                    @"FROM beregningsskjema JOIN ansatt_dato " +
                                    @"ON ansatt_dato.ansatt_dato_mskjema=beregningsskjema.skjema_nr " +
                                    @"WHERE ansatt_dato.ansatt_nr In({0}) " +
                                    @"AND ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End"),
                                    commaSep);

            try
            {
                IDataParameter[] param =
                    {
                        DataHelper.GetParameter("Start", dates.Start),
                        DataHelper.GetParameter("End", dates.End)
                    };
                reader = transaction == null
                             ? dataHelperObject.ExecuteReader(CommandType.Text, sql, param)
                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);

                var dataReader = new SchemeTimeOnDatesForPositionReader(reader);
                while (reader.Read())
                {
                    var hours = DataHelper.ConvertTimePartFromDateToNumberOfHoursIn100s(dataReader.SchemeWorkhourLength);
                    // The inner list is created with the first date read for a position and later
                    // dates are added to it; the row order is not fixed, since the query has no
                    // ORDER BY.
                    if (retVal.ContainsKey(dataReader.PositionId))
                    {
                        retVal[dataReader.PositionId].Add(dataReader.SchemeDate, hours);
                    }
                    else
                    {
                        var lst = new GeneriskIdOgVerdiListe<DateTime, double>
                                      { {dataReader.SchemeDate, hours} };
                        retVal.Add(dataReader.PositionId, lst);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed while getting scheme workhour lengths", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Returns the out hours from each position's latest row in the vacation category on
        /// jobb_nr 0. A position whose latest row has no positive out value is left out, not filled
        /// from an earlier row.
        /// </summary>
        public List<VacationHoursBalanceCargo> GetLatestVacationResultHours(IEnumerable<long> positionsList, int vacationCategory, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, vacationCategory, transaction);
            var result = new List<VacationHoursBalanceCargo>();
            var commaSep = string.Join(",", Array.ConvertAll(positionsList.ToArray(), Convert.ToString));
            // The subquery looks for the latest date over all time, with no date bound. The join
            // to ansatt_dato also drops that latest row when its date has no employee-date row,
            // and ep.deleted = 0 drops deleted positions.
            var sql = string.Format(@"SELECT ep.position_correlation_id,ep.position_id,dr.dato,dr.daglig_resultat_ut,daglig_resultat_ut_dager,daglig_resultat_dager,ep.employee_id,ansatt_dato.ansatt_dato_berkode
                            FROM daglig_resultat dr
                            JOIN employee_position ep ON ep.position_id=dr.ansatt_nr
                            JOIN ansatt_dato ON ansatt_dato.dato=dr.dato AND ansatt_dato.ansatt_nr=dr.ansatt_nr
                            WHERE dr.ansatt_nr In({0}) AND dr.daglig_resultat_ut IS NOT NULL AND dr.daglig_resultat_ut > 0 AND dr.kategori_nr=" + DataHelper.GetParameterName("vacationCategory") + " AND dr.jobb_nr=0 AND ep.deleted=0" +
                             @"
                            AND dr.dato=(SELECT Max(dato) FROM daglig_resultat dr2 WHERE dr2.ansatt_nr=dr.ansatt_nr AND dr2.kategori_nr=dr.kategori_nr AND dr2.jobb_nr=dr.jobb_nr)", commaSep);
            IDataReader reader = null;
            try
            {
                IDataParameter[] param =
                    {
                        DataHelper.GetParameter("vacationCategory", vacationCategory)                                          
                    };
                IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
                reader = transaction == null
                             ? dataHelperObject.ExecuteReader(CommandType.Text, sql, param)
                             : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, param);

                while (reader.Read())
                {
                    // A new view reader is built per row over the same reader, so it reads the
                    // current row.
                    var view = new VacationHoursBalanceReader(reader);
                    var cargo = new VacationHoursBalanceCargo(view.PositionCorrelationId, view.PositionId,
                                                              view.Date, view.ResultOutHours);

                    result.Add(cargo);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error while retreiving latest calculated vacation hours", ex);
                throw;
            }
            finally
            {
                // Dispose ends the reader on both success and failure; the null check covers a
                // failure before ExecuteReader returned.
                reader?.Dispose();
            }
            Log.TraceExit(result);
            return result;
        }
    }
}
