/*
 * Builds and runs the SQL behind several report queries: job lookups filtered by name and pfelt
 * values, a project status report, balance and trend figures per category, and absence and
 * planned-absence lists. Each method gets a data helper, builds its SQL text with named
 * parameters, runs it on the given transaction or without one when it is null, and maps the rows
 * into cargo objects. Readers are closed in finally blocks. The absence methods share a
 * SqlInPartHelper that turns id lists into IN conditions, and ListAbsenceReport calls
 * GetAbsenceReportQuery, which calls GetAbsenceReportOrderPart for the ORDER BY part.
 */
namespace Calmeria.DataAccess
{
    using Cargo;
    using Felles;
    using Jobb;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Resultat;
    using Sikkerhet;
    using Calmeria.DataAccess.Felles;
    using Fravaer;
    using Dapper;
    using Calmeria.DataAccess.Shared;
    using Calmeria.Cargo.Resultat;
    using Calmeria.Cargo.Grunndata;
    using Calmeria.Cargo.Fravaer;

    /// <summary>
    /// DataAccess for the report module.
    /// </summary>
    public partial class RapporteringSqlDB : AbstractDataAccess
    {

 /// <summary>
 /// Lists job numbers and names with a given status whose name matches navn and whose linked pfelt
 /// names match any non-empty pfelt filters. A negative count returns every match ordered by name.
 /// A count of zero or more returns one window of rows numbered by jobb_navn. navn and all five
 /// pfelt names must be non-null, because Replace and ToLower are called on them outside the try
 /// block. An empty pfelt name means no filter on that field.
 /// </summary>
 public LongIdOgStrengListe ListJobsWithNamePfieldsAndStatusWithLimits(JobbStatusEnum jobStatus, string navn, string pfelt1Navn, string pfelt2Navn, string pfelt3Navn, string pfelt4Navn, string pfelt5Navn, ITransactionHelper transaction, int count = -1)
      {
        _log.TraceEntry(jobStatus, pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, transaction, count);
        LongIdOgStrengListe longIdOgStrengListe = new LongIdOgStrengListe();
        // With count below zero this plain select is used and later ends in ORDER BY jobb_navn.
        // Otherwise the next line replaces it with a derived table that numbers rows by jobb_navn,
        // which the outer query then filters by row number.
        string query = "SELECT jobb_nr, jobb_navn FROM jobb";
        if (count >= 0)
          query = "SELECT TOP 101* FROM(SELECT jobb_nr, jobb_navn, ROW_NUMBER() OVER (ORDER BY jobb_navn) AS RowNumber FROM jobb";
        // The status enum's hash code is bound as the jobb_status value, so the stored status must
        // match what GetHashCode returns for the enum value.
        int hashCode = jobStatus.GetHashCode();
        IDataReader dataReader = null;
        IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
        List<IDataParameter> dataParameterList = new List<IDataParameter>();
        // The four arrays are parallel: position i refers to pfelt field i+1 in every one of them.
        // The loops below depend on this alignment to pair each table with its number column, name
        // column and filter.
        string[] pfieldTables = new string[5]
        {
          "pfelt1",
          "pfelt2",
          "pfelt3",
          "pfelt4",
          "pfelt5"
        };
        string[] pfieldNrColumns = new string[5]
        {
          "pfelt1_Nr",
          "pfelt2_Nr",
          "pfelt3_Nr",
          "pfelt4_Nr",
          "pfelt5_Nr"
        };
        string[] pfieldNameColumns = new string[5]
        {
          "pfelt1_Navn",
          "pfelt2_Navn",
          "pfelt3_Navn",
          "pfelt4_Navn",
          "pfelt5_Navn"
        };
        // The filters are lower-cased before matching, while navn is used with its original
        // casing.
        string[] pfieldFilters = new string[5]
        {
          pfelt1Navn.ToLower(),
          pfelt2Navn.ToLower(),
          pfelt3Navn.ToLower(),
          pfelt4Navn.ToLower(),
          pfelt5Navn.ToLower()
        };
        // Each pfelt table with a non-empty filter is added to the FROM list as a comma join. The
        // table is only pulled in when its name is actually filtered on.
        for (int index = 0; index < pfieldFilters.Length; ++index)
        {
          if (pfieldFilters[index].Length > 0)
            query = query + ", " + pfieldTables[index];
        }
        // Every query requires jobb_nr > 0 and a LIKE match on the job name. '*' in the input
        // becomes the SQL wildcard '%', so "Proj*" is sent as "Proj%".
        string filteredQuery = query + " WHERE jobb_nr > 0 AND jobb_navn like " + DataHelper.GetParameterName("navn");
        dataParameterList.Add(DataHelper.GetParameter("navn", navn.Replace("*", "%")));
        // Each non-empty filter gets its own parameter, named pfield_name_0 to pfield_name_4 after
        // its array index. The names therefore stay unique when several filters are set.
        for (int index = 0; index < pfieldFilters.Length; ++index)
        {
          if (pfieldFilters[index].Length > 0)
          {
            filteredQuery = filteredQuery + " AND " + pfieldNameColumns[index] + " like " + DataHelper.GetParameterName(string.Format("pfield_name_{0}", index));
            dataParameterList.Add(DataHelper.GetParameter(string.Format("pfield_name_{0}", index), pfieldFilters[index].Replace("*", "%")));
          }
        }
        // Each joined pfelt table is tied to jobb by its number column. Without this condition the
        // comma join from the first loop would pair every job with every pfelt row.
        for (int index = 0; index < pfieldFilters.Length; ++index)
        {
          if (pfieldFilters[index].Length > 0)
            filteredQuery = filteredQuery + " AND jobb." + pfieldNrColumns[index] + " = " + pfieldTables[index] + "." + pfieldNrColumns[index];
        }
        // In windowed mode the derived table is closed and only rows numbered above count*100 are
        // kept, with TOP 101 on the outer select. For example, count 2 keeps RowNumber > 200 and
        // returns at most rows 201 to 301. The status parameter is named "jobStaus" in both
        // branches, matching the parameter added on the next line.
        string fullQuery = count >= 0 ? filteredQuery + " AND jobb_status = " + DataHelper.GetParameterName("jobStaus") + ") A WHERE RowNumber > " + (count * 100).ToString() : filteredQuery + " AND jobb_status = " + DataHelper.GetParameterName("jobStaus") + " order by jobb_navn";
        dataParameterList.Add(DataHelper.GetParameter("jobStaus", hashCode));
        try
        {
          // A null transaction runs the query on the helper's own connection; otherwise it runs
          // inside the caller's transaction.
          dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, fullQuery, dataParameterList.ToArray()) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, fullQuery, dataParameterList.ToArray());
          JobbListeReader jobbListeReader = new JobbListeReader(dataReader);
          while (dataReader.Read())
            longIdOgStrengListe.Add(jobbListeReader.JobbNr, jobbListeReader.JobbNavn);
        }
        catch (Exception ex)
        {
          // Any failure while running or reading is rethrown with the name and pfelt filters in
          // the message and the original exception as the inner exception.
          throw new Exception("Klarte ikke å hente jobber. Navn:" + navn + " Pfelt1:" + pfelt1Navn + " Pfelt2:" + pfelt2Navn + " pfelt3:" + pfelt3Navn + " pfelt4:" + pfelt4Navn + " pfelt5:" + pfelt5Navn, ex);
        }
        finally
        {
          // The reader is closed whether the read succeeded or threw.
          if (dataReader != null)
            dataReader.Close();
        }
        _log.TraceExit(longIdOgStrengListe);
        return longIdOgStrengListe;
      }

    /// <summary>
    /// Get the prosjekt status report from database for rapportCargo, ansattesJobber and transaction.
    /// </summary>
    /// <param name="rapportCargo">The ProsjektstatusRapportCargo</param>
    /// <param name="ansattesJobber">LongIdOgStrengListe with the jobs for the users of interest.</param>
    /// <param name="transaction">The transaction to use</param>
    /// <returns>A XmlDocument with the report data in.</returns>
    public XmlDocumentSerializable ProsjektStatusRapport(ProsjektstatusRapportCargo rapportCargo, LongIdOgStrengListe ansattesJobber, ITransactionHelper transaction)
        {
            _log.TraceEntry(rapportCargo, ansattesJobber, transaction);
            var resultat = new XmlDocumentSerializable();
            var dataHelper = DataHelper.GetDataHelperObject();

            // The numeric value of the pfelt type chooses which pfelt table and columns the report
            // uses. For example, a value of 3 gives pfelt3_navn, table pfelt3 and jobb.pfelt3_nr.
            var index = (int) rapportCargo.PfeltListe.PfeltType;

            // The period bounds are formatted with DateTime2dbDateTimeFormat and bound as Start
            // and End. They are used once, in the BETWEEN on daglig_resultat.dato.
            var queryParameters = new List<IDataParameter>
                                      {
                                          DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(rapportCargo.DateTimeInterval.Start)),
                                          DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(rapportCargo.DateTimeInterval.End))
                                      };
            var query = new StringBuilder();
            // The outer select joins the chosen pfelt table to the per-job totals from the inner
            // subquery, which adds the pfelt name to each job row.
            query.AppendLine(string.Format("SELECT pfelt{0}_navn as Navn,Jobb,Forbruk,Budsjett,Avvik, Startdato, Sluttdato, Status", index));
            query.AppendLine(string.Format("FROM pfelt{0},", index));
            // Per job, Forbruk is the sum of korrigert_resultat over the period and Avvik is the
            // job budget minus that sum. For example, a budget of 100 with results 30 and 45 gives
            // Forbruk 75 and Avvik 25.
            query.AppendLine(string.Format("    (SELECT pfelt{0}_nr, jobb_navn AS Jobb, Sum(korrigert_resultat) AS Forbruk, jobb_budsjett as Budsjett, (jobb_budsjett - sum(korrigert_resultat)) AS avvik, jobb_startet AS Startdato, jobb_sluttet AS Sluttdato, jobb_status AS Status", index));
            query.AppendLine("    FROM jobb, daglig_resultat");
            query.AppendLine("    WHERE daglig_resultat.jobb_nr = jobb.jobb_nr");
            // The parenthesis opened here encloses the pfelt condition appended next and is closed
            // after it, so an expanded IN list stays grouped as one condition.
            query.AppendLine("    AND (daglig_resultat.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND (");

            // With TakeAllPfields set, every job that has any value in the chosen pfelt column is
            // included. Otherwise only the listed pfelt numbers are included.
            if (rapportCargo.TakeAllPfields)
            {
                query.Append(string.Format("jobb.pfelt{0}_nr IS NOT NULL", index));
            }
            else
            {
                // taking in chunks of 1000 because of sql limitations
                var pfieldnumbers = rapportCargo.PfeltListe.Values.Select(x => x.Nr);
                var pfieldparameters = SQLHelper.ExpandInClauseAndParameterList(string.Format("jobb.pfelt{0}_nr In({{0}})", index), pfieldnumbers, null, 1000);
                query.Append(pfieldparameters.Query);
                queryParameters.AddRange(pfieldparameters.Parameters);
            }

            query.AppendLine(")");

            // With an empty job list no job restriction is added. Otherwise the job numbers are
            // written directly into an IN list, for example keys 12 and 40 give "AND
            // daglig_resultat.jobb_nr in (12, 40)".
            if (ansattesJobber.Count > 0)
            {
                var i = 0;
                foreach (var jobb in ansattesJobber)
                {
                    // The invariant culture keeps each number as plain digits inside the SQL text.
                    var job = jobb.Key.ToString(CultureInfo.InvariantCulture);
                    if (i == 0)
                    {
                        query.Append("  AND daglig_resultat.jobb_nr in (" + job);
                    }
                    else
                    {
                        query.Append(", " + job);
                    }
                    i++;
                }
                query.AppendLine(")");
            }

            // When VisInaktiveJobber is set, the query keeps only rows where jobb_status is above
            // zero.
            if (rapportCargo.VisInaktiveJobber)
            {
                query.AppendLine("    AND jobb_status > 0");
            }

            // The grouping columns match the non-aggregated columns of the inner select, so there
            // is one row per job, pfelt number, budget, dates and status.
            query.AppendLine(string.Format("    GROUP BY pfelt{0}_nr, jobb_navn, jobb_budsjett, jobb_startet, jobb_sluttet, jobb_status) resultater", index));
            // The same pfelt index fills all three placeholders, so the outer join compares the
            // chosen pfelt table's number with the number carried through the subquery.
            query.AppendLine(string.Format("WHERE pfelt{0}.pfelt{1}_nr = resultater.pfelt{2}_nr", index, index, index));

            DataSet rapport = null;
            try
            {
                // Errors from the query are not caught here and reach the caller unchanged.
                rapport = transaction == null
                    ? dataHelper.ExecuteDataset(
                        CommandType.Text, query.ToString(), queryParameters.ToArray())
                    : dataHelper.ExecuteDataset(transaction,
                        CommandType.Text, query.ToString(), queryParameters.ToArray());
                // The whole DataSet is serialized with GetXml and loaded into the returned
                // document, so its tables and column aliases become the XML element names.
                resultat.LoadXml(rapport.GetXml());
            }
            finally
            {
                // The DataSet is disposed even when loading the XML throws. The null check covers
                // a failure before it was assigned.
                rapport?.Dispose();
            }

            _log.TraceExit(resultat);
            return resultat;
        }

        /// <summary>
        /// Reads, for one employee, the daglig_resultat rows with jobb_nr 0 on the exact date
        /// tilDato for the categories in kliste. Each row becomes one entry with hours, days,
        /// category name and number. The entries are keyed 1, 2, 3… in reading order. Errors
        /// propagate unwrapped; the reader is always closed.
        /// </summary>
        public AkkumulertUtKategoriListe SaldoRapport(long ansattNr, KategoriListe kliste, DateTime tilDato, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, kliste, tilDato, transaction);

            // The query joins on kategori to get the category name, and its IN list is left open
            // so that the category list can be appended after it.
            var query = new StringBuilder(@"Select daglig_resultat_ut_dager resultat_dager, daglig_resultat_ut resultat_timer,kategori_navn,daglig_resultat.kategori_nr from daglig_resultat,kategori
                                where daglig_resultat.ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + @" and jobb_nr=" + DataHelper.GetParameterName("jobbNr") + @"
                                and dato=" + DataHelper.GetParameterName("tilDato") + @" and daglig_resultat.kategori_nr =kategori.kategori_nr and daglig_resultat.kategori_nr in(");
            // StringBuilder.Append(object) inserts kliste's ToString text as it is, so that text
            // must form a valid list of category numbers for IN(...).
            query.Append(kliste);
            query.Append(")");

            IDataReader resultatRader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            // Binding 0 restricts the rows to those with jobb_nr = 0.
            const long jobbNr = 0; // at this time we don't filter on jobs. 

            var pSaldo = new IDataParameter[3];
            pSaldo[0] = DataHelper.GetParameter("ansattNr", ansattNr);
            pSaldo[1] = DataHelper.GetParameter("jobbNr", jobbNr);
            pSaldo[2] = DataHelper.GetParameter("tilDato", tilDato);

            try
            {
                resultatRader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, query.ToString(), pSaldo)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, query.ToString(), pSaldo);

                var akkumulertUtKategoriListe = new AkkumulertUtKategoriListe();
                var index = 1;
                var akkumulertUtKategoriReader = new AkkumulertUtKategoriReader(resultatRader);
                while (resultatRader.Read())
                {
                    // Hours are passed through Konverter100Til60deler and days are stored as a
                    // string. The date field gets the fixed minimum value from PublicConstants
                    // because this query reads a single date.
                    var akkumulertUtKategori = new AkkumulertUtKategoriCargo(
                        akkumulertUtKategoriReader.KategoriNavn,
                        DataHelper.Konverter100Til60deler(akkumulertUtKategoriReader.ResultatTimer),
                        akkumulertUtKategoriReader.ResultatDager.ToString(),
                        akkumulertUtKategoriReader.KategoriNr,
                        PublicConstants.DATETIME_MINVALUE_FOR_WINTID());

                    akkumulertUtKategoriListe.Add(index, akkumulertUtKategori);//there cannot exists duplicate id. Therefore we just increment index
                    index++;
                }
                _log.TraceExit(akkumulertUtKategoriListe);
                return akkumulertUtKategoriListe;
            }
            finally
            {
                // The reader is null here only if ExecuteReader threw before assigning it.
                if (resultatRader != null)
                {
                    resultatRader.Close();
                }
            }
        }

        /// <summary>
        /// Works like SaldoRapport but covers every date from froDato to tilDato inclusive and
        /// carries each row's own dato into the cargo, giving one entry per category per day.
        /// Failures while running the query are wrapped in CouldNotFetchDataException. Failures
        /// while reading rows propagate unwrapped.
        /// </summary>
        public AkkumulertUtKategoriListe TrendRapport(long ansattNr, KategoriListe kliste, DateTime froDato, DateTime tilDato, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, kliste, tilDato, transaction);

            // Unlike the balance query, dato is selected as well, and it is filtered with BETWEEN
            // instead of equality.
            var query = new StringBuilder(@"Select daglig_resultat_ut_dager resultat_dager, daglig_resultat_ut resultat_timer,kategori_navn,daglig_resultat.kategori_nr,dato from daglig_resultat,kategori
                                 where daglig_resultat.ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " and jobb_nr=" + DataHelper.GetParameterName("jobbNr") +
                                @" and dato between " + DataHelper.GetParameterName("froDato") + " and " + DataHelper.GetParameterName("tilDato") + @" and daglig_resultat.kategori_nr =kategori.kategori_nr and daglig_resultat.kategori_nr in(");
            query.Append(kliste);
            query.Append(")");

            IDataReader resultatRader = null;
            const long jobbNr = 0; // at this time we don't filter on jobs. 
            var dataHelper = DataHelper.GetDataHelperObject();

            try
            {
                var pSaldo = new IDataParameter[4];
                pSaldo[0] = DataHelper.GetParameter("ansattNr", ansattNr);
                pSaldo[1] = DataHelper.GetParameter("jobbNr", jobbNr);
                pSaldo[2] = DataHelper.GetParameter("froDato", froDato);
                pSaldo[3] = DataHelper.GetParameter("tilDato", tilDato);

                // If this call throws, resultatRader stays null, so the later finally has nothing
                // to close.
                resultatRader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, query.ToString(), pSaldo)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, query.ToString(), pSaldo);
            }
            catch (Exception exception)
            {
                // Only the execution step is wrapped; the exception carries the employee number
                // and the original error as the inner exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av akkumulert ksted resultat per dato til ansatt:" + ansattNr, exception);
            }

            // A separate try/finally ensures the reader opened above is closed even if mapping a
            // row throws.
            try
            {
                var akkumulertUtKategoriListe = new AkkumulertUtKategoriListe();
                var index = 1;
                var akkumulertUtKategoriDatoReader = new AkkumulertUtKategoriDatoReader(resultatRader);
                while (resultatRader.Read())
                {
                    // This is the same mapping as SaldoRapport, except that the date comes from
                    // the row's dato column read by AkkumulertUtKategoriDatoReader.
                    var akkumulertUtKategori = new AkkumulertUtKategoriCargo(
                                                                                        akkumulertUtKategoriDatoReader.KategoriNavn,
                                                                                        DataHelper.Konverter100Til60deler(akkumulertUtKategoriDatoReader.ResultatTimer),
                                                                                        akkumulertUtKategoriDatoReader.ResultatDager.ToString(),
                                                                                        akkumulertUtKategoriDatoReader.KategoriNr,
                                                                                        akkumulertUtKategoriDatoReader.Dato);
                    akkumulertUtKategoriListe.Add(index, akkumulertUtKategori);//there cannot exists duplicate id. Therefore we just increment index
                    index++;
                }
                _log.TraceExit(akkumulertUtKategoriListe);
                return akkumulertUtKategoriListe;
            }
            finally
            {
                if (resultatRader != null)
                {
                    resultatRader.Close();
                }
            }
        }

        /// <summary>
        /// Returns every daglig_resultat row for one position, one category and jobb_nr 0 with a
        /// date from 'from' to 'to', both inclusive. Each column is copied into a
        /// DagligResultatTabellCargo. An empty list is returned when no rows match; the reader is
        /// closed in every case.
        /// </summary>
        [LogAttribute()]
        public List<DagligResultatTabellCargo> GetAbsenceReportResultsInIntervalDay(long positionId, DateTime from, DateTime to, int categoryNo, ITransactionHelper transaction)
        {
            // SELECT * is read through DagligResultatTabellReader, so the table's column names
            // must match what that reader expects.
            var query = "SELECT * FROM daglig_resultat WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId") + " and dato BETWEEN " + DataHelper.GetParameterName("from") + @"
                            AND " + DataHelper.GetParameterName("to") + " and kategori_nr = " + DataHelper.GetParameterName("categoryNo") + " AND jobb_nr = 0";
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            try
            {
                var parameters = new IDataParameter[4];
                parameters[0] = DataHelper.GetParameter("positionId", positionId);
                // Both bounds are formatted with DateTime2dbDateTimeFormat, the same way as in
                // ProsjektStatusRapport and the absence report.
                parameters[1] = DataHelper.GetParameter("from", DataHelper.DateTime2dbDateTimeFormat(from));
                parameters[2] = DataHelper.GetParameter("to", DataHelper.DateTime2dbDateTimeFormat(to));
                parameters[3] = DataHelper.GetParameter("categoryNo", categoryNo);

                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, query, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameters);

                var dagligResultatTabellReader = new DagligResultatTabellReader(reader);

                var dagligResultatTabell = new List<DagligResultatTabellCargo>();
                while (reader.Read())
                {
                    var resultat = new DagligResultatTabellCargo(
                        dagligResultatTabellReader.AnsattNr,
                        dagligResultatTabellReader.Dato,
                        dagligResultatTabellReader.JobbNr,
                        dagligResultatTabellReader.KategoriNr,
                        dagligResultatTabellReader.DagligResultatInn,
                        dagligResultatTabellReader.DagligResultatResultat,
                        dagligResultatTabellReader.DagligResultatKorreksjon,
                        dagligResultatTabellReader.DagligResultatUt,
                        dagligResultatTabellReader.DagligResultatResultatMin,
                        dagligResultatTabellReader.DagligResultatDager,
                        dagligResultatTabellReader.DagligResultatGodkjent,
                        dagligResultatTabellReader.DagligResultatOverfort,
                        dagligResultatTabellReader.KorrigertResultat,
                        dagligResultatTabellReader.KorrigertResultatMin,
                        dagligResultatTabellReader.KorrigertResultatDager,
                        dagligResultatTabellReader.DagligResultatInnDager,
                        dagligResultatTabellReader.DagligResultatUtDager,
						dagligResultatTabellReader.KorrTypeNr,
                        dagligResultatTabellReader.DagligResultatKommerFra,
                        dagligResultatTabellReader.FakturaTekst,
                        dagligResultatTabellReader.IsLocked,
                        dagligResultatTabellReader.OkBy,
                        dagligResultatTabellReader.OkDate,
                        dagligResultatTabellReader.IsOk);
                    dagligResultatTabell.Add(resultat);
                }
                return dagligResultatTabell;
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
        /// Runs the absence report query for the selected employees, absence codes, optional
        /// departments and period, and maps each row into an AbsenceReportResultsCargo. The reader
        /// is closed in the inner finally before the using block disposes the in-part helper.
        /// </summary>
        public List<AbsenceReportResultsCargo> ListAbsenceReport(AbsenceReportCargo cargo, ITransactionHelper transaction)
        {
            var absenceReportResultsCargos = new List<AbsenceReportResultsCargo>();
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            // The helper is given the transaction and builds the IN conditions used by
            // GetAbsenceReportQuery. It lives for the whole query and read.
            using (var inPartHelper = new SqlInPartHelper(transaction))
            {
                var query = GetAbsenceReportQuery(cargo, inPartHelper);

                try
                {
                    // The query refers to the period bounds three times under the names Start/End,
                    // Start1/End1 and Start2/End2, so each pair is bound here to the same two
                    // formatted values.
                    var queryParameters = new IDataParameter[]
                        {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.End)),
                        DataHelper.GetParameter("Start1", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.Start)),
                        DataHelper.GetParameter("End1", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.End)),
                        DataHelper.GetParameter("Start2", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.Start)),
                        DataHelper.GetParameter("End2", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.End))
                        };

                    reader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, query, queryParameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, query, queryParameters);
                    // Fields are read by the column aliases given in GetAbsenceReportQuery.
                    var absenceReportResultsReader = new AbsenceReportResultsReader(reader);
                    while (reader.Read())
                    {
                        var absenceListEntry = new AbsenceReportResultsCargo(
                            absenceReportResultsReader.EmployeeId,
                            absenceReportResultsReader.PositionId,
                            absenceReportResultsReader.EmployeeName,
                            absenceReportResultsReader.DepartmentNo,
                            absenceReportResultsReader.DepartmentName,
                            absenceReportResultsReader.DepartmentNoAlpha,
                            absenceReportResultsReader.AbsenceCodeNo,
                            absenceReportResultsReader.AbsenceCodeName,
                            absenceReportResultsReader.FromDate,
                            absenceReportResultsReader.ToDate,
                            absenceReportResultsReader.AbsencePercentage,
                            absenceReportResultsReader.AbsenceHoursOriginal,
                            absenceReportResultsReader.AbsenceDaysOriginal,
                            absenceReportResultsReader.AbsenceDaysTotalOriginal,
                            absenceReportResultsReader.AbsenceHours,
                            absenceReportResultsReader.AbsenceDays,
                            absenceReportResultsReader.AbsenceDaysTotal,
                            absenceReportResultsReader.FromDateAll,
                            absenceReportResultsReader.ToDateAll,
                            absenceReportResultsReader.AbsenceHoursAll,
                            absenceReportResultsReader.AbsenceDaysAll,
                            absenceReportResultsReader.AbsenceDaysTotalAll,
                            absenceReportResultsReader.ExternalEmployeeId);
                        absenceReportResultsCargos.Add(absenceListEntry);
                    }
                    return absenceReportResultsCargos;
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
        /// Assembles the absence report SQL. It joins each absence to its employee position,
        /// employee, absence code and department, and filters by position ids, absence codes,
        /// optional departments and overlap with the period. The inner joins drop absences whose
        /// position, employee, code or department row is missing. Positions with deleted not equal
        /// to 0 are excluded.
        /// </summary>
        private string GetAbsenceReportQuery(AbsenceReportCargo cargo, SqlInPartHelper inPartHelper)
        {
            // Position ids come from the employee list values, and absence codes from the keys of
            // AbsenceCodesList.
            var employeeQuery = inPartHelper.GetInPart(cargo.EmployeeList.Values.Select(x => x.PositionId).ToList(), "ep.position_id");
            var absenceCodeQuery = inPartHelper.GetInPart(cargo.AbsenceCodesList.Select(x => x.Key).ToList(), "fravaer.fravaerskode_nr");
            // The department condition is added only when departments are selected; otherwise
            // departmentQuery is an empty string and no department filter applies.
            var departmentQuery = cargo.SelectedDepartments.IsNullOrEmpty() ? "" : "AND (" + inPartHelper.GetInPart(cargo.SelectedDepartments, "ep.department_id") + ")";
            var orderQuery = GetAbsenceReportOrderPart(cargo);

            // The hours, days and total columns without an Original suffix, and the three All
            // totals, are returned as constant zeros. The Original columns carry the stored
            // fravaer values, and FromDateAll/ToDateAll repeat the absence dates. The period test
            // keeps an absence that ends in the period, starts in it, or covers it entirely. With
            // a period of the 10th to the 20th, absences 5–12, 18–30 and 5–25 are kept and 1–8 is
            // not.
            return @"
                SELECT e.employee_id AS EmployeeId, e.external_employee_id AS ExternalEmployeeId, ep.position_id AS PositionId,
                    e.last_name + ', ' + e.first_name AS EmployeeName, avdeling.avdeling_navn AS DepartmentName, avdeling.avdeling_nr AS DepartmentNo,
                    avdeling.avdeling_nr_alfa AS DepartmentNoAlpha, fravaerskode.fravaerskode_navn AS AbsenceCodeName, fravaerskode.fravaerskode_nr AS AbsenceCodeNo,
                    fravaer.fravaer_fra_dato AS FromDate, fravaer.fravaer_til_dato AS ToDate, fravaer.absence_percentage AS AbsencePercentage,
                    fravaer.sum_frav_tid AS AbsenceHoursOriginal, 0.0 AS AbsenceHours, fravaer.antall_frav_dager AS AbsenceDaysOriginal,
                    0.0 AS AbsenceDays, fravaer.antall_dogn AS AbsenceDaysTotalOriginal, 0 AS AbsenceDaysTotal, fravaer.fravaer_fra_dato AS FromDateAll,
                    fravaer.fravaer_til_dato AS ToDateAll, 0.0 AS AbsenceHoursAll, 0.0 AS AbsenceDaysAll, 0 AS AbsenceDaysTotalAll
                FROM fravaer
                INNER JOIN employee_position ep ON fravaer.ansatt_nr = ep.position_id
                INNER JOIN employee e ON ep.employee_id = e.employee_id
                INNER JOIN fravaerskode ON fravaer.fravaerskode_nr = fravaerskode.fravaerskode_nr
                INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr
                WHERE ep.deleted = 0 AND (" + employeeQuery + ") AND (" + absenceCodeQuery + ") " + departmentQuery + @"
                    AND (
                        (fravaer.fravaer_til_dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @"
                        OR fravaer.fravaer_fra_dato BETWEEN " + DataHelper.GetParameterName("Start1") + " AND " + DataHelper.GetParameterName("End1") + @")
                        OR (fravaer.fravaer_fra_dato <= " + DataHelper.GetParameterName("Start2") + " AND fravaer.fravaer_til_dato >= " + DataHelper.GetParameterName("End2") + @"))
                " + orderQuery + @"
            ";
        }

        /// <summary>
        /// Maps the chosen sorting to an ORDER BY clause. Each clause starts with a space so it can
        /// be appended directly after the WHERE part.
        /// </summary>
        private string GetAbsenceReportOrderPart(AbsenceReportCargo cargo)
        {
            var orderPart = string.Empty;
            switch (cargo.Sortering)
            {
                case SorteringTypeEnum.Ansatt:
                    orderPart = " ORDER BY e.last_name, e.first_name, PositionId, fravaer.fravaerskode_nr, fravaer.fravaer_fra_dato";
                    break;
                case SorteringTypeEnum.Avdeling:
                    orderPart = " ORDER BY avdeling.avdeling_navn, e.last_name, e.first_name, PositionId, fravaer.fravaerskode_nr, fravaer.fravaer_fra_dato";
                    break;
                case SorteringTypeEnum.ExternalEmployeeId:
                    orderPart = " ORDER BY ExternalEmployeeId, PositionId, fravaer.fravaerskode_nr, fravaer.fravaer_fra_dato";
                    break;
                // For any other sorting value the clause stays empty, so the query has no ORDER BY
                // and row order is not defined.
                default:
                    break;
            }
            return orderPart;       
        }

        /// <summary>
        /// Liste for planlagt fravær sammen med eventuelle foreklarings infomrasjon etter at fraværet er oppdatert med den nye fravær koden. 
        /// </summary>
        /// <param name="cargo">The cargo with the selection.</param>
        /// <param name="transaction">The current transaction.</param>
        /// <returns>The list of planned absence reason..</returns>
        [LogAttribute()]
        public List<FravaersPlanCargo> ListAbsencePlanReason(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {

            // Lists planned absences for the selected employees whose start date falls in the
            // period and that have an explanation text (fravaeraarsak). Each planned absence is
            // matched to its registered absence by employee, absence code and start date. {0} is
            // the only format placeholder, so string.Format inserts the IN condition without
            // touching the rest of the text. Rows are ordered by employee and then start date.
            string AbsencePlanQuery = @"
                SELECT  planlagt_fravaer.fravaerskode_nr as FravaerskodeId,planlagt_fravaer.ansatt_nr,planlagt_fravaer_fra_dato as FraDato,planlagt_fravaer_fra_tid as FraKl,
                        planlagt_fravaer_til_dato as TilDato,planlagt_fravaer_til_tid as TilKl,planlagt_frav_r_godkjent as ApprovalStatus,godkjent_av as ApprovedBy,godkjent_dato as ApprovedDate,approval_change_reason,
                        fravaeraarsak,unikid, planlagt_fravaer.is_all_day_absence, external_id,request_time , grouping_id as GroupingGuid, date_type
                FROM planlagt_fravaer
                JOIN fravaer ON planlagt_fravaer.ansatt_nr=fravaer.ansatt_nr AND planlagt_fravaer.fravaerskode_nr=fravaer.fravaerskode_nr
                    AND planlagt_fravaer.planlagt_fravaer_fra_dato=fravaer.fravaer_fra_dato
                WHERE ({0})
                    AND fravaer_fra_dato between " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") + @"
                    AND planlagt_fravaer.fravaeraarsak IS NOT NULL ORDER BY fravaer.ansatt_nr,fravaer.fravaer_fra_dato";
            using (var inpart = new SqlInPartHelper(transaction))
            {
                // Builds the employee condition from the position ids in AnsattListe, applied to
                // fravaer.ansatt_nr.
                var ansatt = inpart.GetInPart(cargo.AnsattListe.Values.Select(x => x.PositionId).ToList(), "fravaer.ansatt_nr");
                var query = string.Format(AbsencePlanQuery, ansatt);
                // The anonymous object's property names FraDato and TilDato are the names Dapper
                // binds to the two date parameters in the query.
                var parameters = new
                {
                    FraDato = DataHelper.DateTime2dbDateTimeFormat(cargo.FraDato),
                    TilDato = DataHelper.DateTime2dbDateTimeFormat(cargo.TilDato)
                };
                // Dapper maps each column to the FravaersPlanCargo property of the same name,
                // which is why the select uses aliases such as FravaerskodeId and FraDato. AsList
                // is called inside the using block, so the rows are already in a list when the
                // in-part helper is disposed.
                return DapperHelper.Query<FravaersPlanCargo>(query, parameters, transaction: transaction).AsList();
            }
         }
    }
}
