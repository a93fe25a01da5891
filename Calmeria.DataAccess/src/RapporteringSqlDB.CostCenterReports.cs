/*
 * Reads report rows for a set of employees and a date range from the time-registration tables and
 * turns each row into a cargo object. Every method follows the same path. It builds the SQL text,
 * lets a SqlInPartHelper produce the employee condition for one column, binds the two dates as
 * parameters, and runs the query either on its own or within the given transaction. Each row then
 * goes through a reader wrapper into the result list. The ids placed in the employee condition are
 * the PositionId values of the entries in the cargo's employee dictionary, and job numbers are
 * written into the text as invariant-culture literals. Each method closes its reader in a finally
 * block inside the helper's using scope.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using System.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        #region Instance methods ********************************************************************

        #region ListCorrectionReason

        /// <summary>
        /// Lists corrections whose reason column is set and that touch an absence. A
        /// stempling_korreksjon row is kept when an absence row exists for the same employee whose
        /// from-date equals the correction date and whose absence code equals either the old (gm_)
        /// or the new (ny_) code of the correction. Results are ordered by employee and correction
        /// date. A correction that matches several absence rows comes back once per match.
        /// </summary>
        public List<KorreksjonCargo> ListCorrectionReason(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargo, transaction);

            var resultList = new List<KorreksjonCargo>();
            // Starts as null so the finally block can tell whether ExecuteReader got as far as
            // returning a reader.
            IDataReader reader = null;
            // {0} is a placeholder for the employee condition, filled in by string.Format once the
            // helper has built it. The date bounds are parameter names, so the values are bound
            // later instead of being written into the text. BETWEEN includes both ends, so an
            // absence starting exactly on TilDato is still returned.
            var sqlCommand = @"SELECT stempling_korreksjon.* FROM stempling_korreksjon JOIN fravaer ON korr_ansatt_nr=fravaer.ansatt_nr
                  AND (stempling_korreksjon.gm_stemp_fravaerskode = fravaer.fravaerskode_nr OR stempling_korreksjon.ny_stemp_fravaerskode = fravaer.fravaerskode_nr)
                  AND fravaer.fravaer_fra_dato=stempling_korreksjon.korr_dato
                  WHERE ({0}) AND  fravaer_fra_dato between " + DataHelper.GetParameterName("FraDato") +
                                  " AND " + DataHelper.GetParameterName("TilDato") +
                                  " AND stempling_korreksjon.aarsak IS NOT NULL ORDER BY stempling_korreksjon.korr_ansatt_nr,korr_dato";

            // The using block keeps the helper alive until the reader below has been closed, and
            // disposes it afterwards even when the query throws.
            using (var part = new SqlInPartHelper(transaction, 200, 1000, "ListCorrectionReason"))
            {
                // Builds the employee condition on fravaer.ansatt_nr from the PositionId of each
                // entry in AnsattListe. After formatting, the WHERE clause reads "(condition) AND
                // fravaer_fra_dato between ...".
                var ids = part.GetInPart(cargo.AnsattListe.Values.Select(x => x.PositionId), "fravaer.ansatt_nr");
                // string.Format works on the whole command, so the SQL text may hold no braces
                // other than {0}. It runs exactly once, after the ids are known.
                sqlCommand = string.Format(sqlCommand, ids);

                var helper = DataHelper.GetDataHelperObject();
                
                try
                {
                    // The dates go through DateTime2dbDateTimeFormat and are bound under the same
                    // names that GetParameterName wrote into the SQL text; a name mismatch would
                    // leave a parameter unbound.
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("FraDato", DataHelper.DateTime2dbDateTimeFormat(cargo.FraDato)),
                        DataHelper.GetParameter("TilDato", DataHelper.DateTime2dbDateTimeFormat(cargo.TilDato))
                    };
                    // Without a transaction the query is executed on its own; otherwise it is
                    // issued through the caller's transaction, so it runs as part of that unit of
                    // work.
                    reader = transaction == null
                        ? helper.ExecuteReader(CommandType.Text, sqlCommand, parameters)
                        : helper.ExecuteReader(transaction, CommandType.Text, sqlCommand, parameters);

                    while (reader.Read())
                    {
                        // A new KorreksjonReader wraps the same IDataReader on each pass and
                        // exposes the current row's columns as properties.
                        KorreksjonReader korreksjonReader = new KorreksjonReader(reader);
                        // Passes the old (Gm) values, then the new (Ny) values, then the creation
                        // time and the reason, in the positional order of the KorreksjonCargo
                        // constructor. That order must be kept exactly when columns are added or
                        // removed.
                        KorreksjonCargo korreksjonCargo = new KorreksjonCargo(korreksjonReader.Sekvensnummer, korreksjonReader.BrukerId, korreksjonReader.ForrigeSekvensnummer,
                        korreksjonReader.KorreksjonsType, korreksjonReader.AnsattNr, korreksjonReader.KorreksjonsDato, korreksjonReader.GmTid, korreksjonReader.GmStemplingType,
                        korreksjonReader.GmStempKode, korreksjonReader.GmStempFravaerskode, korreksjonReader.GmStempOtKode, korreksjonReader.GmStempJobbNr, korreksjonReader.GmStempPfelt1
                        
                        ,korreksjonReader.GmStempPfelt2, korreksjonReader.GmStempPfelt3, korreksjonReader.GmStempPfelt4, korreksjonReader.GmStempPfelt5, korreksjonReader.GmStempAntall
                        
                        ,korreksjonReader.GmStempVrak, korreksjonReader.GmStempSkiftNr, korreksjonReader.GmStempReturDato, korreksjonReader.GmStempReturTid, korreksjonReader.GmVarTillegg

                        ,korreksjonReader.GmVarTilleggAntall, korreksjonReader.NyTid, korreksjonReader.NyStemplingType, korreksjonReader.NyStempKode, korreksjonReader.NyStempFravaerskode

                        ,korreksjonReader.NyStempOtKode, korreksjonReader.NyStempJobbNr, korreksjonReader.NyStempPfelt1, korreksjonReader.NyStempPfelt2, korreksjonReader.NyStempPfelt3

                        ,korreksjonReader.NyStempPfelt4, korreksjonReader.NyStempPfelt5, korreksjonReader.NyStempAntall, korreksjonReader.NyStempVrak, korreksjonReader.NyStempSkiftNr

                        ,korreksjonReader.NyStempReturDato, korreksjonReader.NyStempReturTid, korreksjonReader.NyVarTillegg, korreksjonReader.NyVarTilleggAntall, korreksjonReader.KorreksjonOpprettet
                        , korreksjonReader.Aarsak);
                        resultList.Add(korreksjonCargo);
                    }
                }
                finally
                {
                    // Runs on success and on failure. The reader is still null if ExecuteReader
                    // itself threw, hence the check.
                    if (reader != null)
                        reader.Close();
                }
            }

            // Reached only on success. An exception skips the exit trace and propagates to the
            // caller, and no partial list is returned.
            _log.TraceExit(resultList);
            return resultList;
        }

        #endregion ListCorrectionReason

        #region ListRegistrationsReason

        /// <summary>
        /// Lists registrations (stemplinger rows) that carry a justification (stempling_begrunnelse
        /// not null) and that match an absence row for the same employee, the same absence code and
        /// an absence from-date equal to the registration date. Unlike the correction query, only
        /// one code column is compared. Results are ordered by the registration's sequence number
        /// rather than by employee.
        /// </summary>
        public List<RegistreringCargo> ListRegistrationsReason(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargo, transaction);

            var resultList = new List<RegistreringCargo>();
            IDataReader reader = null;
            var sqlCommand = @"
            SELECT stemplinger.* FROM stemplinger JOIN fravaer ON
                stemplinger.ansatt_nr=fravaer.ansatt_nr AND
                stemplinger.stemp_fravaerskode = fravaer.fravaerskode_nr AND
                fravaer.fravaer_fra_dato=stemplinger.dato
            WHERE ({0}) AND  fravaer_fra_dato between " + DataHelper.GetParameterName("FraDato") +
                                   " AND " + DataHelper.GetParameterName("TilDato") +
                                   " AND stempling_begrunnelse IS NOT NULL ORDER BY stemplinger.sekvensnummer";

            using (var part = new SqlInPartHelper(transaction, 200, 1000, "ListRegistrationsReason"))
            {
                // The employee condition again applies to fravaer.ansatt_nr. Because the join
                // requires equal employee numbers, it restricts the registrations as well.
                var ids = part.GetInPart(cargo.AnsattListe.Values.Select(x => x.PositionId), "fravaer.ansatt_nr");
                sqlCommand = string.Format(sqlCommand, ids);

                var helper = DataHelper.GetDataHelperObject();
                try
                {
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("FraDato", DataHelper.DateTime2dbDateTimeFormat(cargo.FraDato)),
                        DataHelper.GetParameter("TilDato", DataHelper.DateTime2dbDateTimeFormat(cargo.TilDato))
                    };
                    // Same choice as for corrections: the query runs within the caller's
                    // transaction only when one is given.
                    reader = transaction == null
                        ? helper.ExecuteReader(CommandType.Text, sqlCommand, parameters)
                        : helper.ExecuteReader(transaction, CommandType.Text, sqlCommand, parameters);

                    while (reader.Read())
                    {
                        RegistreringReader registreringReader = new RegistreringReader(reader);

                        // Maps the current row through RegistreringReader in the positional order
                        // of the RegistreringCargo constructor. The list ends with the
                        // justification text, which the query guarantees is non-null.
                        RegistreringCargo registreringCargo = new RegistreringCargo(registreringReader.Sekvensnummer, registreringReader.AnsattNr, registreringReader.Dato,
                            registreringReader.Tid, registreringReader.StempVersjon, registreringReader.Flagg, registreringReader.StemplingErrorKode, registreringReader.BpaMode,
                            registreringReader.StemplingType, registreringReader.BpaCi, registreringReader.BrukerId, registreringReader.Opprettet, registreringReader.StempKode,
                            registreringReader.StempPfelt1, registreringReader.StempPfelt2, registreringReader.StempPfelt3,
                            registreringReader.StempPfelt4, registreringReader.StempPfelt5,
                            registreringReader.StempSkiftNr, registreringReader.StempDelNr, registreringReader.StempDelAntall, registreringReader.StempAntall, registreringReader.StempVrak, registreringReader.Terminal,
                            registreringReader.StempFravaerskode, registreringReader.StempOtKode, registreringReader.StempReturDato, registreringReader.StempReturTid,
                            registreringReader.KjaerneTid, registreringReader.StempletDato, registreringReader.StempTidRegnesSom, registreringReader.StempJobbNr,
                            registreringReader.AlarmIdentifikasjon, registreringReader.StempDatoRegnesSom, registreringReader.StempKstedNr,
                            registreringReader.StempDatoTid, registreringReader.DatoRegnesSom, registreringReader.StemplingBegrunnelse);

                        resultList.Add(registreringCargo);
                    }
                }
                finally
                {
                    // Closes the reader whether the mapping loop finished or threw.
                    if (reader != null)
                        reader.Close();
                }
            }

            _log.TraceExit(resultList);
            return resultList;
        }

        #endregion ListRegistrationsReason

        #region ListJobReportStempParCargo

        /// <summary>
        /// Lists in/out pairs (stemp_par) together with the five field numbers of their job, for
        /// the employees in EmployeeList over DateTimeInterval. When TakeAllPfields is set, every
        /// job numbered above zero is included; otherwise only the jobs in JobList are. The
        /// caller's sort clause is appended at the end, and the rows are wrapped in a
        /// RelationCargoList.
        /// </summary>
        public RelationCargoList<JobReportStempParCargo> ListJobReportStempParCargo(JobReportCargo jrCargo, string orderBy, ITransactionHelper transaction)
        {
            _log.TraceEntry(jrCargo, orderBy, transaction);

            IList<JobReportStempParCargo> stempPars = new List<JobReportStempParCargo>();
            // stemp_par is joined to jobb through a condition in the WHERE clause. The text ends
            // with an open parenthesis, which the employee condition fills and the next append
            // closes.
            StringBuilder selectCommand = new StringBuilder("SELECT stemp_par.ansatt_nr,stemp_par.dato,stemp_par.jobb_nr,stemp_par.stemp_par_inntid,stemp_par.stemp_par_uttid,stemp_par.stemp_par_antall,stemp_par.stemp_par_vrak,jobb.pfelt1_nr,jobb.pfelt2_nr,jobb.pfelt3_nr,jobb.pfelt4_nr,jobb.pfelt5_nr FROM stemp_par,jobb WHERE jobb.jobb_nr=stemp_par.jobb_nr AND (stemp_par.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND (");

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            using (var part = new SqlInPartHelper(transaction, 200, 1000, "ListJobReportStempParCargo"))
            {
                string ids = part.GetInPart(jrCargo.EmployeeList.Values.Select(x => x.PositionId), "stemp_par.ansatt_nr");

                // The sort clause arrives written for the daglig_resultat table. Replacing every
                // occurrence of that name points it at stemp_par, so "ORDER BY
                // daglig_resultat.ansatt_nr" becomes "ORDER BY stemp_par.ansatt_nr". orderBy must
                // not be null, because Replace is called on it.
                orderBy = orderBy.Replace("daglig_resultat", "stemp_par");

                selectCommand.Append(ids);

                // Both branches start with ")" to close the employee condition, so this one yields
                // "(employee condition) AND jobb.jobb_nr > 0 ".
                if (jrCargo.TakeAllPfields)
                {
                    selectCommand.Append(") AND jobb.jobb_nr > 0 ");
                }
                else
                {
                    // The first job opens an IN list and later jobs add ", n". With jobs 5 and 12
                    // the text becomes ") AND jobb.jobb_nr in (5, 12", and the append after the
                    // loop closes it. With an empty JobList no list is opened, that append only
                    // closes the employee condition, and no job filter applies.
                    int counter = 0;
                    foreach (JobbCargo j in jrCargo.JobList)
                    {
                        // Formatting with the invariant culture keeps culture-specific symbols out
                        // of the number, so it stays a valid SQL literal.
                        string jobbNr = j.Nr.ToString(CultureInfo.InvariantCulture);
                        if (counter == 0)
                        {
                            selectCommand.Append(") AND jobb.jobb_nr in (" + jobbNr);
                        }
                        else
                        {
                            selectCommand.Append(", " + jobbNr);
                        }
                        counter++;
                    }

                    selectCommand.Append(") ");
                }

                // Appended as raw text after the closing parenthesis. Whatever orderBy holds,
                // including its own ORDER BY keyword, becomes the rest of the statement.
                selectCommand.Append(orderBy);

                try
                {
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(jrCargo.DateTimeInterval.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(jrCargo.DateTimeInterval.End))
                    };
                    reader = transaction == null
                        ? dataHelper.ExecuteReader(CommandType.Text, selectCommand.ToString(), parameters)
                        : dataHelper.ExecuteReader(transaction, CommandType.Text, selectCommand.ToString(), parameters);

                    // One wrapper is built before the loop; each time Read advances the underlying
                    // reader, the wrapper's properties reflect the new current row.
                    var jobReportStempParCargoReader = new JobReportStempParCargoReader(reader);
                    while (reader.Read())
                    {
                        var stemp = new JobReportStempParCargo(jobReportStempParCargoReader.AnsattNr, jobReportStempParCargoReader.Dato, jobReportStempParCargoReader.JobbNr,
                                                               jobReportStempParCargoReader.StempParInntid, jobReportStempParCargoReader.StempParUttid, jobReportStempParCargoReader.StempParAntall,
                                                               jobReportStempParCargoReader.StempParVrak, jobReportStempParCargoReader.Pfelt1Nr, jobReportStempParCargoReader.Pfelt2Nr,
                                                               jobReportStempParCargoReader.Pfelt3Nr, jobReportStempParCargoReader.Pfelt4Nr, jobReportStempParCargoReader.Pfelt5Nr);
                        stempPars.Add(stemp);
                    }
                }
                finally
                {
                    // Releases the reader on both the success and the failure path.
                    if (reader != null)
                        reader.Dispose();
                }
            }
            // The list is wrapped only after the reader has been released, so a failure never
            // produces a partial RelationCargoList.
            RelationCargoList<JobReportStempParCargo> retStempPars = new RelationCargoList<JobReportStempParCargo>(stempPars);

            _log.TraceExit(retStempPars);

            return retStempPars;
        }
        #endregion

        #region ListCostCenterReportResults

        /// <summary>
        /// Lists daily results per employee, date, job and category for the cost-center report.
        /// Each row also carries the employee's name and external id, the per-day employee columns
        /// from ansatt_dato, and the category's name and kategori_dager value. Only categories with
        /// kategori_vis = 1 are included. A row is kept when its corrected result is non-zero or a
        /// result correction exists for the same employee, date, job and category. The caller's
        /// sort clause is appended unchanged.
        /// </summary>
        public List<CostCenterReportResultsCargo> ListCostCenterReportResults(KostnadStedRapportCargo ksrCargo, string orderBy, ITransactionHelper transaction)
        {
            _log.TraceEntry(ksrCargo, orderBy, transaction);

            List<CostCenterReportResultsCargo> resultList = new List<CostCenterReportResultsCargo>();
            IDataReader reader = null;

            // Execute the query.
            var helper = DataHelper.GetDataHelperObject();

            // The name is built in SQL as last name, a comma and a space, then first name; here +
            // is string concatenation in the database's SQL dialect.
            StringBuilder selectCommand = new StringBuilder("SELECT ansatt.ansatt_nr AS AnsattNr,ansatt.ansatt_etternavn + ', ' + ansatt.ansatt_fornavn AS AnsattNavn,");

            using (var part = new SqlInPartHelper(transaction, 200, 1000, "ListCostCenterReportResults"))
            {
                string ids = part.GetInPart(ksrCargo.EmployeeList.Values.Select(x => x.PositionId), "ansatt.ansatt_nr");

                // The sort clause is used as given, without the table renaming done for stemp_par.
                // A null orderBy appends nothing to the StringBuilder, so the rows come back
                // unordered.
                var daglig_resultat_orderBy = orderBy;
                // The five SortingField columns are selected as empty string literals so that the
                // result reader finds them; every row from this query has empty sort fields. The
                // tables are joined through conditions in the WHERE clause, and the text ends with
                // an open parenthesis for the employee condition.
                selectCommand.Append("ansatt.external_employee_id AS ExternalEmployeeId, daglig_resultat.dato AS Dato,daglig_resultat.kategori_nr AS KategoriNr, " +
              "              daglig_resultat.jobb_nr AS JobbNr,daglig_resultat.korrigert_resultat AS KorrigertResultat, daglig_resultat.korrigert_resultat_min AS KorrigertResultatMin," +
              "daglig_resultat.daglig_resultat_resultat_min AS DagligResultatResultatMin,daglig_resultat.daglig_resultat_resultat AS DagligResultatResultat," +
              "daglig_resultat.korrigert_resultat_dager AS KorrigertResultatDager,daglig_resultat.daglig_resultat_dager AS DagligResultatDager, " +
              "ansatt_dato.ansatt_dato_pskjema AS AnsattDatoPskjema,ansatt_dato.ansatt_dato_siste_ot_kode AS AnsattDatoSisteOtKode, " +
              "kategori.kategori_navn AS KategoriNavn,kategori.kategori_dager AS KategoriDager,'' AS SortingField1,'' AS SortingField2,'' AS SortingField3,'' AS SortingField4,'' AS SortingField5 " +
              "FROM daglig_resultat,ansatt,ansatt_dato,kategori  WHERE (daglig_resultat.ansatt_nr=ansatt.ansatt_nr) AND (daglig_resultat.dato=ansatt_dato.dato) " +
              "AND (ansatt_dato.ansatt_nr=ansatt.ansatt_nr) AND (kategori.kategori_nr=daglig_resultat.kategori_nr) AND " +
              " (kategori.kategori_vis=1) AND (");

                selectCommand.Append(ids);

                // With jobs 3 and 7 the text becomes "(employee condition) AND
                // daglig_resultat.jobb_nr IN(3,7) AND (daglig_resultat.dato BETWEEN ...". With no
                // jobs, the leading ")" of the next append closes the employee condition directly,
                // and results for every job are returned.
                int counter = 0;
                foreach (JobbCargo j in ksrCargo.JobbCargoListe)
                {
                    string jobbNr = j.Nr.ToString(CultureInfo.InvariantCulture);
                    if (counter == 0)
                    {
                        selectCommand.Append(") AND daglig_resultat.jobb_nr IN(" + jobbNr);
                    }
                    else
                    {
                        selectCommand.Append("," + jobbNr);
                    }
                    counter++;
                }

                // The leading ")" closes either the job IN list or, when there are no jobs, the
                // employee condition. The EXISTS branch keeps days whose corrected result is 0 but
                // that still have a row in resultat_korreksjon, so corrected days stay in the
                // report.
                selectCommand.Append(") AND (daglig_resultat.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @") AND (daglig_resultat.korrigert_resultat<>0 OR
                                      EXISTS (SELECT * FROM resultat_korreksjon WHERE ansatt_nr=ansatt.ansatt_nr AND dato=ansatt_dato.dato
                                      AND jobb_nr=daglig_resultat.jobb_nr AND kategori_nr=kategori.kategori_nr)) ");

                selectCommand.Append(daglig_resultat_orderBy);
                var command = selectCommand.ToString();
                
                try
                {
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(ksrCargo.DateTimeInterval.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(ksrCargo.DateTimeInterval.End))
                    };
                    reader = transaction == null
                        ? helper.ExecuteReader(CommandType.Text, command, parameters)
                        : helper.ExecuteReader(transaction, CommandType.Text, command, parameters);

                    // Built once over the reader; each loop pass maps the current row through it.
                    Rapportering.CostCenterReportResultsReader costCenterReportResultsReader = new Rapportering.CostCenterReportResultsReader(reader);

                    while (reader.Read())
                    {
                        // The arguments follow the CostCenterReportResultsCargo constructor, not
                        // the select list: ExternalEmployeeId is passed before AnsattNavn here,
                        // although the query selects the name first.
                        CostCenterReportResultsCargo cargo = new CostCenterReportResultsCargo(
                                        costCenterReportResultsReader.AnsattNr, costCenterReportResultsReader.ExternalEmployeeId,
                                        costCenterReportResultsReader.AnsattNavn,
                                        costCenterReportResultsReader.Dato, costCenterReportResultsReader.KategoriNr,
                                        costCenterReportResultsReader.JobbNr,
                                        costCenterReportResultsReader.KorrigertResultat, costCenterReportResultsReader.KorrigertResultatMin,
                                        costCenterReportResultsReader.DagligResultatResultatMin, costCenterReportResultsReader.DagligResultatResultat,
                                        costCenterReportResultsReader.KorrigertResultatDager, costCenterReportResultsReader.DagligResultatDager,
                                        costCenterReportResultsReader.AnsattDatoPskjema, costCenterReportResultsReader.AnsattDatoSisteOtKode,
                                        costCenterReportResultsReader.KategoriNavn, costCenterReportResultsReader.KategoriDager,
                                        costCenterReportResultsReader.SortingField1, costCenterReportResultsReader.SortingField2,
                                        costCenterReportResultsReader.SortingField3, costCenterReportResultsReader.SortingField4,
                                        costCenterReportResultsReader.SortingField5);
                        resultList.Add(cargo);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }

            _log.TraceExit(resultList);
            return resultList;
        }

        #endregion ListCostCenterReportResults

        #region ListCostCenterReportCorrection

        /// <summary>
        /// Lists result corrections for the cost-center report. These are resultat_korreksjon rows
        /// in the date range whose category has kategori_vis = 1 and whose korreksjon_type_nr is
        /// above zero. They are limited to the employees in EmployeeList and, when any are given,
        /// to the jobs in JobbCargoListe.
        /// </summary>
        public List<CostCenterReportCorrectionsCargo> ListCostCenterReportCorrection(KostnadStedRapportCargo ksrCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(ksrCargo, transaction);

            List<CostCenterReportCorrectionsCargo> resultList = new List<CostCenterReportCorrectionsCargo>();
            var helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Stays empty and is appended after the job filter, so the statement has no ORDER BY
            // and the database returns rows in no guaranteed order.
            var corrSortingString = string.Empty;

            // The trailing "AND (" opens the group that the employee condition fills; either the
            // job loop or the final ") " closes it.
            StringBuilder selectCommand = new StringBuilder(@"SELECT resultat_korreksjon.ansatt_nr,resultat_korreksjon.dato,resultat_korreksjon.jobb_nr,resultat_korreksjon.kategori_nr,
                    resultat_korreksjon.resultat_korreksjon_verdi,resultat_korreksjon.resultat_korreksjon_grunn,resultat_korreksjon.korreksjon_type_nr,
                    resultat_korreksjon.bruker_id,resultat_korreksjon.resultat_korreksjon_opprettet,'' AS SortingField1,'' AS SortingField2,'' AS SortingField3,
                    '' AS SortingField4,'' AS SortingField5 FROM resultat_korreksjon,kategori WHERE resultat_korreksjon.kategori_nr=kategori.kategori_nr AND kategori.kategori_vis=1
                    AND (resultat_korreksjon.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND resultat_korreksjon.korreksjon_type_nr>0 AND (");


            using (var part = new SqlInPartHelper(transaction, 200, 1000, "ListCostCenterReportCorrection"))
            {
                string ids = part.GetInPart(ksrCargo.EmployeeList.Values.Select(x => x.PositionId), "resultat_korreksjon.ansatt_nr");

                selectCommand.Append(ids);

                // Jobs 3 and 7 give "(employee condition) AND resultat_korreksjon.jobb_nr in (3,7)
                // ". An empty job list gives "(employee condition) ", with no job filter.
                int counter = 0;
                foreach (JobbCargo j in ksrCargo.JobbCargoListe)
                {
                    string jobbNr = j.Nr.ToString(CultureInfo.InvariantCulture);
                    if (counter == 0)
                    {
                        selectCommand.Append(") AND resultat_korreksjon.jobb_nr in (" + jobbNr);
                    }
                    else
                    {
                        selectCommand.Append("," + jobbNr);
                    }
                    counter++;
                }

                selectCommand.Append(") ");

                selectCommand.Append(corrSortingString);
                var command = selectCommand.ToString();
                
                try
                {
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(ksrCargo.DateTimeInterval.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(ksrCargo.DateTimeInterval.End))
                    };
                    reader = transaction == null
                        ? helper.ExecuteReader(CommandType.Text, command, parameters)
                        : helper.ExecuteReader(transaction, CommandType.Text, command, parameters);

                    Rapportering.CostCenterReportCorrectionsCargoReader costCenterReportCorrectionsCargoReader = new Rapportering.CostCenterReportCorrectionsCargoReader(reader);

                    while (reader.Read())
                    {
                        // Maps the correction value, reason, type, user and creation time. The
                        // sort fields are the empty strings selected in the query.
                        CostCenterReportCorrectionsCargo cargo = new CostCenterReportCorrectionsCargo(
                                        costCenterReportCorrectionsCargoReader.AnsattNr, costCenterReportCorrectionsCargoReader.Dato,
                                        costCenterReportCorrectionsCargoReader.JobbNr, costCenterReportCorrectionsCargoReader.KategoriNr,
                                        costCenterReportCorrectionsCargoReader.Korreksjonverdi, costCenterReportCorrectionsCargoReader.Aarsak,
                                        costCenterReportCorrectionsCargoReader.KorreksjonTypeNr, costCenterReportCorrectionsCargoReader.BrukerId, costCenterReportCorrectionsCargoReader.KorreksjonOpprettet,
                                        costCenterReportCorrectionsCargoReader.SortingField1,
                                        costCenterReportCorrectionsCargoReader.SortingField2, costCenterReportCorrectionsCargoReader.SortingField3,
                                        costCenterReportCorrectionsCargoReader.SortingField4, costCenterReportCorrectionsCargoReader.SortingField5);
                        resultList.Add(cargo);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }
            _log.TraceExit(resultList);
            return resultList;
        }

        #endregion

        #region ListCostCenterReportStempParCargo

        /// <summary>
        /// Lists in/out pairs for the cost-center report, carrying only employee, date, job and the
        /// in and out times. Unlike ListJobReportStempParCargo, there is no join to jobb, no field
        /// numbers and no check that jobb_nr is above zero. Rows come back without an ORDER BY and
        /// are wrapped in a RelationCargoList.
        /// </summary>
        public RelationCargoList<CostCenterReportStempParCargo> ListCostCenterReportStempParCargo(KostnadStedRapportCargo ksrCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(ksrCargo, transaction);

            IList<CostCenterReportStempParCargo> stempPars = new List<CostCenterReportStempParCargo>();
            StringBuilder selectCommand = new StringBuilder(@"SELECT stemp_par.ansatt_nr,stemp_par.dato,stemp_par.jobb_nr,stemp_par.stemp_par_inntid,stemp_par.stemp_par_uttid,'' AS SortingField1,'' AS SortingField2,
                '' AS SortingField3,'' AS SortingField4,'' AS SortingField5 FROM stemp_par WHERE (stemp_par.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND (");
            var helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            using (var part = new SqlInPartHelper(transaction, 200, 1000, "ListCostCenterReportStempParCargo"))
            {
                string ids = part.GetInPart(ksrCargo.EmployeeList.Values.Select(x => x.PositionId), "stemp_par.ansatt_nr");

                selectCommand.Append(ids);

                int counter = 0;
                foreach (JobbCargo j in ksrCargo.JobbCargoListe)
                {
                    string jobbNr = j.Nr.ToString(CultureInfo.InvariantCulture);
                    if (counter == 0)
                    {
                        // Only the first job opens the IN list, and the append after the loop
                        // closes it. Jobs 3 and 7 give ") AND stemp_par.jobb_nr in (3,7) ", while
                        // no jobs leave only the employee filter.
                        selectCommand.Append(") AND stemp_par.jobb_nr in (" + jobbNr);
                    }
                    else
                    {
                        selectCommand.Append("," + jobbNr);
                    }
                    counter++;
                }

                selectCommand.Append(") ");
                var command = selectCommand.ToString();
                
                try
                {
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(ksrCargo.DateTimeInterval.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(ksrCargo.DateTimeInterval.End))
                    };
                    reader = transaction == null
                        ? helper.ExecuteReader(CommandType.Text, command, parameters)
                        : helper.ExecuteReader(transaction, CommandType.Text, command, parameters);

                    // Built once before the loop; each Read moves it to the next pair row.
                    Rapportering.CostCenterReportStempParCargoReader costCenterReportStempParCargoReader = new Rapportering.CostCenterReportStempParCargoReader(reader);

                    while (reader.Read())
                    {
                        CostCenterReportStempParCargo temp = new CostCenterReportStempParCargo(
                                                costCenterReportStempParCargoReader.AnsattNr,
                                                costCenterReportStempParCargoReader.Dato, costCenterReportStempParCargoReader.JobbNr,
                                                costCenterReportStempParCargoReader.StempParInntid, costCenterReportStempParCargoReader.StempParUttid,
                                                costCenterReportStempParCargoReader.SortingField1, costCenterReportStempParCargoReader.SortingField2,
                                                costCenterReportStempParCargoReader.SortingField3, costCenterReportStempParCargoReader.SortingField4,
                                                costCenterReportStempParCargoReader.SortingField5);
                        stempPars.Add(temp);
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }

            // Wrapped only after the reader has been closed, so any failure reaches the caller as
            // an exception rather than a partial list.
            RelationCargoList<CostCenterReportStempParCargo> retStempPars = new RelationCargoList<CostCenterReportStempParCargo>(stempPars);

            _log.TraceExit(retStempPars);
            return retStempPars;
        }
        #endregion

        #endregion Instance methods
    }
}
