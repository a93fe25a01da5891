/*
 * Reads job-report data from the reporting tables and maps each row into a cargo object, as one
 * part of the partial class RapporteringSqlDB. Every method takes an optional transaction: when it
 * is null the command runs through the data helper on its own, otherwise it runs on the caller's
 * transaction. The employee filters are built by SqlInPartHelper, and the period filters are bound
 * as the named parameters Start and End after conversion by DataHelper.DateTime2dbDateTimeFormat.
 * The job filters either keep every job numbered above 0 when TakeAllPfields is set, or list the
 * chosen job numbers. Each method that opens a reader closes it in a finally block. The methods
 * share no state apart from _log and the static DataHelper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Globalization;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Rapportering;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess
{
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        // Returnerer en liste med alle registrerte klokkeslett i stempelklassen
        public RelationCargoList<StempParCargo> ListStempPar(long ansattNr, DateTime dato, long jobbNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, dato, jobbNr, transaction);
            var liste = new List<StempParCargo>();
            var DH = DataHelper.GetDataHelperObject();
            // Resultat fra utført spørring
            IDataReader rd = null;
            // Selects the stamp pairs for one employee, date and job. A pair is kept only when its
            // in-time has at least one matching row in stemp_par_resultater, so pairs without
            // results are left out. Rows are ordered by stemp_par_inntid, which puts the list in
            // order of in-time, earliest first.
            var sqlquery = "SELECT * FROM stemp_par WHERE ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " AND dato=" + DataHelper.GetParameterName("dato") +
                           " AND jobb_nr=" + DataHelper.GetParameterName("jobbNr") + " AND EXISTS " +
                           "(SELECT * FROM stemp_par_resultater WHERE ansatt_nr=stemp_par.ansatt_nr AND dato=stemp_par.dato " +
                           "AND jobb_nr=stemp_par.jobb_nr AND stemp_par_inntid=stemp_par.stemp_par_inntid) ORDER BY stemp_par.stemp_par_inntid";

            try
            {
                // The date goes through DataHelper.DateTime2dbDateTimeFormat before it is bound.
                // The three parameter names must match the names that GetParameterName placed in
                // the query text.
                var parameterList = new[] {DataHelper.GetParameter("ansattNr", ansattNr), DataHelper.GetParameter("dato", DataHelper.DateTime2dbDateTimeFormat(dato)), DataHelper.GetParameter("jobbNr", jobbNr)};
                // A null transaction runs the reader on its own. Otherwise the reader runs on the
                // caller's transaction, which is the same choice every method in this class makes.
                rd = transaction == null
                         ? DH.ExecuteReader(CommandType.Text, sqlquery, parameterList)
                         : DH.ExecuteReader(transaction, CommandType.Text, sqlquery, parameterList);
                // StempParReader is built once around rd, and its properties are read after each
                // rd.Read(), so each cargo takes its values from the current row.
                var dr = new StempParReader(rd);
                while (rd.Read())
                {
                    var stempPar = new StempParCargo(dr.AnsattNr, dr.Dato, dr.JobbNr, dr.StempParInntid, dr.StempParStartDag, dr.StempParInnVersjon, dr.StempParUttid, dr.StempParUtVersjon, dr.StempParSluttDag, dr.StempParAntall, dr.StempParVrak);
                    liste.Add(stempPar);
                }
            }
            finally
            {
                // rd stays null if ExecuteReader itself throws, which is why it is checked.
                // Otherwise the reader is closed even when reading or mapping fails.
                if (rd != null)
                    rd.Close();
            }
            // When no rows match, the result is an empty RelationCargoList, not null.
            var relationCargoList = new RelationCargoList<StempParCargo>(liste);
            _log.TraceExit(relationCargoList);
            return relationCargoList;
        }

        /// <summary>
        ///   Henter tekstlig verdi til pfelt1, i henhold til pfelt-nr.
        /// </summary>
        /// <param name="pfieldNo"> Pfelt1 nr. </param>
        /// <returns> Tekstlig verdi for pfelt1. </returns>
        public string GetPfelt1Name(string pfieldNo, ITransactionHelper transaction)
        {
            _log.TraceEntry(pfieldNo, transaction);
            var DH = DataHelper.GetDataHelperObject();
            // Looks up the name for one pfelt1 number and returns the first column of the first
            // matching row.
            var sqlquery = "SELECT pfelt1_navn FROM pfelt1 WHERE pfelt1_nr = " + DataHelper.GetParameterName("pfieldNo");
            var parameterList =
                new[]
                {
                    DataHelper.GetParameter("pfieldNo", pfieldNo)
                };
            // Convert.ToString turns a null scalar (no matching row) or a DBNull into an empty
            // string, so an unknown number gives "" rather than null.
            var result = Convert.ToString(transaction == null ? DH.ExecuteScalar(CommandType.Text, sqlquery, parameterList) : DH.ExecuteScalar(transaction, CommandType.Text, sqlquery, parameterList));
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///   Henter tekstlig verdi til pfelt2, i henhold til pfelt-nr.
        /// </summary>
        /// <param name="pfieldNo"> Pfelt2 nr. </param>
        /// <returns> Tekstlig verdi for pfelt2. </returns>
        public string GetPfelt2Name(string pfieldNo, ITransactionHelper transaction)
        {
            _log.TraceEntry(pfieldNo, transaction);
            var DH = DataHelper.GetDataHelperObject();
            // The same lookup as GetPfelt1Name, run against table pfelt2 and its key pfelt2_nr.
            var sqlquery = "SELECT pfelt2_navn FROM pfelt2 WHERE pfelt2_nr = " + DataHelper.GetParameterName("pfieldNo");
            var parameterList =
                new[]
                {
                    DataHelper.GetParameter("pfieldNo", pfieldNo)
                };
            // An unknown pfelt2 number, or a NULL name, comes back as an empty string.
            var result = Convert.ToString(transaction == null ? DH.ExecuteScalar(CommandType.Text, sqlquery, parameterList) : DH.ExecuteScalar(transaction, CommandType.Text, sqlquery, parameterList));
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///   Henter tekstlig verdi til pfelt3, i henhold til pfelt-nr.
        /// </summary>
        /// <param name="pfieldNo"> Pfelt3 nr. </param>
        /// <returns> Tekstlig verdi for pfelt3. </returns>
        public string GetPfelt3Name(string pfieldNo, ITransactionHelper transaction)
        {
            _log.TraceEntry(pfieldNo, transaction);
            var DH = DataHelper.GetDataHelperObject();
            // The same lookup as GetPfelt1Name, run against table pfelt3 and its key pfelt3_nr.
            var sqlquery = "SELECT pfelt3_navn FROM pfelt3 WHERE pfelt3_nr = " + DataHelper.GetParameterName("pfieldNo");
            var parameterList =
                new[]
                {
                    DataHelper.GetParameter("pfieldNo", pfieldNo)
                };
            // An unknown pfelt3 number, or a NULL name, comes back as an empty string.
            var result = Convert.ToString(transaction == null ? DH.ExecuteScalar(CommandType.Text, sqlquery, parameterList) : DH.ExecuteScalar(transaction, CommandType.Text, sqlquery, parameterList));
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///   Henter tekstlig verdi til pfelt4, i henhold til pfelt-nr.
        /// </summary>
        /// <param name="pfieldNo"> Pfelt4 nr. </param>
        /// <returns> Tekstlig verdi for pfelt4. </returns>
        public string GetPfelt4Name(string pfieldNo, ITransactionHelper transaction)
        {
            _log.TraceEntry(pfieldNo, transaction);
            var DH = DataHelper.GetDataHelperObject();
            // The same lookup as GetPfelt1Name, run against table pfelt4 and its key pfelt4_nr.
            var sqlquery = "SELECT pfelt4_navn FROM pfelt4 WHERE pfelt4_nr = " + DataHelper.GetParameterName("pfieldNo");
            var parameterList =
                new[]
                {
                    DataHelper.GetParameter("pfieldNo", pfieldNo)
                };
            // An unknown pfelt4 number, or a NULL name, comes back as an empty string.
            var result = Convert.ToString(transaction == null ? DH.ExecuteScalar(CommandType.Text, sqlquery, parameterList) : DH.ExecuteScalar(transaction, CommandType.Text, sqlquery, parameterList));
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///   Henter tekstlig verdi til pfelt5, i henhold til pfelt-nr.
        /// </summary>
        /// <param name="pfieldNo"> Pfelt5 nr. </param>
        /// <returns> Tekstlig verdi for pfelt5. </returns>
        public string GetPfelt5Name(string pfieldNo, ITransactionHelper transaction)
        {
            _log.TraceEntry(pfieldNo, transaction);
            var DH = DataHelper.GetDataHelperObject();
            // The same lookup as GetPfelt1Name, run against table pfelt5 and its key pfelt5_nr.
            var sqlquery = "SELECT pfelt5_navn FROM pfelt5 WHERE pfelt5_nr = " + DataHelper.GetParameterName("pfieldNo");
            var parameterList =
                new[]
                {
                    DataHelper.GetParameter("pfieldNo", pfieldNo)
                };
            // An unknown pfelt5 number, or a NULL name, comes back as an empty string.
            var result = Convert.ToString(transaction == null ? DH.ExecuteScalar(CommandType.Text, sqlquery, parameterList) : DH.ExecuteScalar(transaction, CommandType.Text, sqlquery, parameterList));
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///   Henter totalsum av normaltid for ansatt som er registrert hvor fraværskode har normaltidstrekk.
        /// </summary>
        /// <returns> totalsum av normaltid </returns>
        public float GetAbsenceNormalWorkhourTotal(List<long> ansattNrList, DateTimeInterval datoer, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNrList, datoer, transaction);
            var employeeAbsenceNormalWorkHourListe = new EmployeeAbsenceNormalWorkHourListe();
            IDataReader rd = null;
            var DH = DataHelper.GetDataHelperObject();
            // total starts at 0, so the method returns 0 when the reader yields no row or the sum
            // cannot be parsed.
            var total = 0F;
            // Sums the positive daily results on job 0 whose category lies between 1000 and 1999
            // inclusive (1500 counts, 2000 does not) and is also an absence code. The dates must
            // lie between Start and End, both ends included. Rows with trekk equal to 1, with
            // oppdater_normaltid equal to 0, or with a future absence code are left out. The left
            // join to sum_kategori on hoved_nr 98 keeps rows that have no such entry. {0} is
            // filled in later with the employee condition.
            var sqlquery = @"select SUM(daglig_resultat_resultat) as total
                                from daglig_resultat dr join fravaerskode fk on dr.kategori_nr = fk.kategori_nr left join sum_kategori sk on dr.kategori_nr = sk.kategori_nr and sk.hoved_nr = 98
                                where dr.kategori_nr between 1000 AND 1999
                                and dr.jobb_nr = 0
                                and daglig_resultat_resultat > 0
                                AND ({0})
                                AND (dr.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @")
                                AND (trekk != 1 OR trekk IS NULL)
                                AND oppdater_normaltid != 0
                                AND fk.fremtidig_fravaerskode = 0";

            // The helper builds the employee condition. It is disposed only after the query has
            // run and the reader has closed, because both happen inside this using block.
            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, nameof(GetAbsenceNormalWorkhourTotal)))
            {
                // GetInPart returns the condition on dr.ansatt_nr that replaces {0}. The query
                // text contains no other braces, so string.Format leaves the rest of the text as
                // it is.
                var inPartAnsattNrList = sqlInPartHelper.GetInPart<long>(ansattNrList, "dr.ansatt_nr");
                var sqlQuery = string.Format(sqlquery, inPartAnsattNrList);
                sqlQuery = new StringBuilder(sqlQuery).ToString();

                try
                {
                    var parameterList =
                        new[]
                        {
                            DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)), DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(datoer.End))
                        };
                    rd = transaction == null
                             ? DH.ExecuteReader(CommandType.Text, sqlQuery, parameterList.ToArray())
                             : DH.ExecuteReader(transaction, CommandType.Text, sqlQuery, parameterList.ToArray());

                    // The SUM gives a single row. When nothing matched, its value is NULL, the
                    // text of that value is empty, TryParse fails and total is set back to 0. For
                    // example, matching results 7.5 and 0.5 give a total of 8.
                    while (rd.Read())
                    {
                        if (!float.TryParse(rd["total"].ToString(), out total))
                        {
                            total = 0F;
                        }
                    }
                }
                finally
                {
                    if (rd != null)
                        rd.Close();
                }
            }

            _log.TraceExit(employeeAbsenceNormalWorkHourListe);
            return total;
        }

        /// <summary>
        ///   Henter ut deler som er utført i forbindelse med jobb. Henter deler i perioden som er spesifisert av fra og til dato.
        /// </summary>
        /// <returns> Liste med utførte deler for en gitt type (fra/til dato) (null = ingen resultater) </returns>
        public List<JobReportTilleggCargo> ListJobReportTillegg(JobReportCargo cargo, string orderBy, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargo, orderBy, transaction);
            var liste = new List<JobReportTilleggCargo>();
            var DH = DataHelper.GetDataHelperObject();
            // Resultat fra utført spørring
            IDataReader rd = null;
            // Lists the parts taken out in deler_uttak, with the part name and the job's five
            // pfelt numbers. Only categories with kategori_vis=1 and dates from Start to End
            // inclusive are kept. The text ends with an open parenthesis, which is closed by the
            // employee condition together with one of the job branches below.
            var queryBuilder = new StringBuilder(@"SELECT deler_uttak.ansatt_nr,deler_uttak.dato,deler_uttak.del_nr,deler_uttak.deler_uttak_antall,deler.del_navn,jobb.pfelt1_nr,jobb.pfelt2_nr,
                   jobb.pfelt3_nr,jobb.pfelt4_nr,jobb.pfelt5_nr FROM deler_uttak,deler,jobb,kategori WHERE deler.del_nr=deler_uttak.del_nr AND deler_uttak.jobb_nr=jobb.jobb_nr
                   AND deler.del_tildelt_kategori=kategori.kategori_nr AND kategori.kategori_vis=1 AND (deler_uttak.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND (");

            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, nameof(ListJobReportTillegg)))
            {
                // The employees are given by the PositionId of each value in EmployeeList.
                var inPartAnsattNrList = sqlInPartHelper.GetInPart<long>(cargo.EmployeeList.Values.Select(x => x.PositionId), "deler_uttak.ansatt_nr");
                queryBuilder.Append(inPartAnsattNrList);
                
                // TakeAllPfields closes the parenthesis and keeps every job numbered above 0.
                if (cargo.TakeAllPfields)
                {
                    queryBuilder.Append(") AND jobb.jobb_nr > 0 ");
                }
                else
                {
                    // Job numbers are appended as text in invariant culture. For jobs 5, 7 and 9
                    // the text becomes ") AND jobb.jobb_nr in (5, 7, 9) ". When JobList is empty,
                    // only the closing parenthesis is added and no job filter applies.
                    var j = 0;
                    foreach (var enJob in cargo.JobList)
                    {
                        var jobbNr = enJob.Nr.ToString(CultureInfo.InvariantCulture);
                        if (j == 0)
                        {
                            queryBuilder.Append(") AND jobb.jobb_nr in (" + jobbNr);
                        }
                        else
                        {
                            queryBuilder.Append(", " + jobbNr);
                        }
                        j++;
                    }
                    queryBuilder.Append(") ");
                }
            
                // The sort text is written against daglig_resultat, and renaming the table lets
                // the same text sort this query; for example "ORDER BY daglig_resultat.dato"
                // becomes "ORDER BY deler_uttak.dato". orderBy must not be null, and since the
                // query has no ORDER BY of its own, any sorting comes from it.
                orderBy = orderBy.Replace("daglig_resultat", "deler_uttak");
                queryBuilder.Append(orderBy);

                try
                {
                    var parameterList =
                        new[]
                        {
                            DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.Start)), DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.End))
                        };
                    rd = transaction == null
                             ? DH.ExecuteReader(CommandType.Text, queryBuilder.ToString(), parameterList)
                             : DH.ExecuteReader(transaction, CommandType.Text, queryBuilder.ToString(), parameterList);
                    // The reader wrapper is built once, and each loop pass maps the current row
                    // into a new JobReportTilleggCargo.
                    var dr = new JobReportTilleggCargoReader(rd);
                    while (rd.Read())
                    {
                        var jobReportTilleggCargo = new JobReportTilleggCargo(dr.AnsattNr, dr.Dato, dr.DelNr, dr.DelerUttakAntall, dr.DelNavn, dr.Pfelt1Nr, dr.Pfelt2Nr, dr.Pfelt3Nr, dr.Pfelt4Nr, dr.Pfelt5Nr);
                        liste.Add(jobReportTilleggCargo);
                    }
                }
                finally
                {
                    if (rd != null)
                        rd.Close();
                }
            }

            _log.TraceExit(liste);
            // When nothing matches, an empty list is returned, not null.
            return liste;
        }

        /// <summary>
        ///   Henter ut korreksjoner som har blitt gjort. Henter korreksjoner i perioden som er spesifisert av fra og til dato. Vi har også mulighet til å filtrere disse ut ifra jobb.
        /// </summary>
        /// <param name="cargo"> cargo-objekt som sammen med cargo-objektene inneholder søkekriteriene </param>
        /// <returns> Liste med korreksjoner for en gitt type (fra/til dato) </returns>
        public List<JobbReportKorreksjonerCargo> ListJobReportKorreksjon(RapportCargoBase cargo, string orderBy, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargo, orderBy, transaction);
            var liste = new List<JobbReportKorreksjonerCargo>();
            var DH = DataHelper.GetDataHelperObject();
            // Resultat fra utført spørring
            IDataReader rd = null;
            RelationCargoList<JobbCargo> jobList = null;
            var orderByForJobb = string.Empty;
            var inPart = string.Empty;
            
            // Lists the result corrections with a correction type above 0, in visible categories,
            // dated from Start to End inclusive, joined to jobb for the pfelt numbers. As in
            // ListJobReportTillegg, the text ends with an open parenthesis that the code below
            // closes.
            var queryBuilder = new StringBuilder(@"SELECT resultat_korreksjon.ansatt_nr,resultat_korreksjon.dato,resultat_korreksjon.jobb_nr,resultat_korreksjon.kategori_nr,
                   resultat_korreksjon.resultat_korreksjon_verdi,resultat_korreksjon.resultat_korreksjon_grunn,resultat_korreksjon.korreksjon_type_nr,
                   resultat_korreksjon.bruker_id,resultat_korreksjon.resultat_korreksjon_opprettet,jobb.pfelt1_nr,jobb.pfelt2_nr,jobb.pfelt3_nr,jobb.pfelt4_nr,jobb.pfelt5_nr
                   FROM resultat_korreksjon,jobb,kategori WHERE resultat_korreksjon.jobb_nr=jobb.jobb_nr AND resultat_korreksjon.kategori_nr=kategori.kategori_nr
                   AND kategori.kategori_vis=1 AND (resultat_korreksjon.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @") AND resultat_korreksjon.korreksjon_type_nr>0 AND (");

            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, nameof(ListJobReportKorreksjon)))
            {
                // The report type decides which cargo subclass the cargo is cast to and which job
                // list applies. Only JobReport and KostnadstedRapport set the employee condition
                // and the job list.
                if (cargo.RapportType == RapportTypeEnum.JobReport)
                {
                    var jobreportCargo = (JobReportCargo)cargo;
                    inPart = sqlInPartHelper.GetInPart<long>(jobreportCargo.EmployeeList.Values.Select(x => x.PositionId), "resultat_korreksjon.ansatt_nr");
                    jobList = jobreportCargo.JobList;
                    // For JobReport, the daily-result table name is swapped for
                    // resultat_korreksjon and the job number is added as the last sort key.
                    // orderBy must therefore already hold a sort clause for the leading comma to
                    // follow; for example "ORDER BY daglig_resultat.dato" becomes "ORDER BY
                    // resultat_korreksjon.dato, jobb.jobb_nr".
                    orderByForJobb = orderBy.Replace("daglig_resultat", "resultat_korreksjon");
                    orderByForJobb += ", jobb.jobb_nr";
                }

                // For KostnadstedRapport, orderByForJobb stays empty. In that case orderBy is not
                // used and the rows come back without an ORDER BY.
                if (cargo.RapportType == RapportTypeEnum.KostnadstedRapport)
                {
                    var jobreportCargo = (KostnadStedRapportCargo)cargo;
                    inPart = sqlInPartHelper.GetInPart<long>(jobreportCargo.EmployeeList.Values.Select(x => x.PositionId), "resultat_korreksjon.ansatt_nr");
                    jobList = jobreportCargo.JobbCargoListe;
                }

                queryBuilder.Append(inPart);

                if (cargo.TakeAllPfields)
                {
                    queryBuilder.Append(") AND jobb.jobb_nr  > 0 ");
                }
                else
                {
                    var j = 0;
                    // When jobList is null or empty, only the closing parenthesis is added and no
                    // job filter applies.
                    if (jobList != null)
                    {
                        foreach (var enJob in jobList)
                        {
                            var jobbNr = enJob.Nr.ToString(CultureInfo.InvariantCulture);
                            if (j == 0)
                            {
                                queryBuilder.Append(") AND jobb.jobb_nr in (" + jobbNr);
                            }
                            else
                            {
                                // This separator has no space, so jobs 5 and 7 give ") AND
                                // jobb.jobb_nr in (5,7) ".
                                queryBuilder.Append("," + jobbNr);
                            }
                            j++;
                        }
                    }
                    queryBuilder.Append(") ");
                }
            
                queryBuilder.Append(orderByForJobb);

                try
                {
                    var parameterList =
                        new[]
                        {
                            DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.Start)), DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.End))
                        };
                    rd = transaction == null
                             ? DH.ExecuteReader(CommandType.Text, queryBuilder.ToString(), parameterList)
                             : DH.ExecuteReader(transaction, CommandType.Text, queryBuilder.ToString(), parameterList);
                    // Each row is mapped into a JobbReportKorreksjonerCargo, with the reason text
                    // and the creation time of the correction.
                    var dr = new JobReportKorreksjonerCargoReader(rd);
                    while (rd.Read())
                    {
                        var jobReportKorreksjoner = new JobbReportKorreksjonerCargo(dr.AnsattNr, dr.Dato, dr.JobbNr, dr.KategoriNr, dr.Korreksjonverdi, dr.Aarsak, dr.KorreksjonTypeNr, dr.BrukerId, dr.KorreksjonOpprettet, dr.Pfelt1Nr, dr.Pfelt2Nr, dr.Pfelt3Nr, dr.Pfelt4Nr, dr.Pfelt5Nr);
                        liste.Add(jobReportKorreksjoner);
                    }
                }
                finally
                {
                    if (rd != null)
                        rd.Close();
                }
            }

            _log.TraceExit(liste);
            return liste;
        }

        /// <summary>
        ///   Henter ut jobbtider som er registrert for ansatt i perioden inputen over
        /// </summary>
        /// <param name="cargo"> cargo-objekt som sammen med cargo-objektene inneholder søkekriteriene  </param>
        /// <returns> Liste med jobbtider registrert i perioden </returns>
        public List<JobReportResultsCargo> ListJobReportResults(RapportCargoBase cargo, string orderBy, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargo, orderBy, transaction);
            var liste = new List<JobReportResultsCargo>();
            IDataReader rd = null;
            var DH = DataHelper.GetDataHelperObject();
            // Resultat fra utført spørring
            
            RelationCargoList<JobbCargo> jobList = new RelationCargoList<JobbCargo>();
            var inPart = string.Empty;
            var orderByForJobb = string.Empty;
            
            // The SELECT is built in two steps around the start of the using block. Each column
            // gets an alias named like the JobReportResultsReader property it feeds. The employee
            // name is joined with +, which gives text such as "Surname, Given".
            var sqlBuilder =
                new StringBuilder(
                    "SELECT ansatt.ansatt_nr AS AnsattNr,ansatt.ansatt_etternavn + ', ' + ansatt.ansatt_fornavn AS AnsattNavn,");

            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, nameof(ListJobReportResults)))
            {
                // For JobReport, the caller's sort clause comes first, then date and job number.
                // orderBy must hold at least one sort key, because the added text starts with a
                // comma.
                if (cargo.RapportType == RapportTypeEnum.JobReport)
                {
                    var jobreportCargo = (JobReportCargo)cargo;
                    inPart = sqlInPartHelper.GetInPart<long>(jobreportCargo.EmployeeList.Values.Select(x => x.PositionId), "ansatt.ansatt_nr");
                    jobList = jobreportCargo.JobList;
                    orderByForJobb = orderBy + ",daglig_resultat.dato,jobb.jobb_nr";
                }

                // For KostnadstedRapport, the caller's sort text is used unchanged.
                if (cargo.RapportType == RapportTypeEnum.KostnadstedRapport)
                {
                    var jobreportCargo = (KostnadStedRapportCargo)cargo;
                    inPart = sqlInPartHelper.GetInPart<long>(jobreportCargo.EmployeeList.Values.Select(x => x.PositionId), "ansatt.ansatt_nr");
                    jobList = jobreportCargo.JobbCargoListe;
                    orderByForJobb = orderBy;
                }

                // The join to employee_position keeps a daily result only when a position for that
                // employee covers its date. The position must not be deleted, must start on or
                // before the date, and must have no end date or end on or after the date. For
                // example, a position that ends on the 10th drops the results from the 11th on.
                sqlBuilder.Append(@"ansatt.external_employee_id AS ExternalEmployeeId, daglig_resultat.dato AS Dato,daglig_resultat.kategori_nr AS KategoriNr,
                                    daglig_resultat.jobb_nr AS JobbNr,daglig_resultat.korrigert_resultat AS KorrigertResultat,
                                    daglig_resultat.korrigert_resultat_min AS KorrigertResultatMin,daglig_resultat.daglig_resultat_resultat_min AS DagligResultatResultatMin,
                                    daglig_resultat.daglig_resultat_resultat AS DagligResultatResultat,daglig_resultat.korrigert_resultat_dager AS KorrigertResultatDager,
                                    daglig_resultat.daglig_resultat_dager AS DagligResultatDager, ansatt_dato.ansatt_dato_pskjema AS AnsattDatoPskjema,
                                    ansatt_dato.ansatt_dato_siste_ot_kode AS AnsattDatoSisteOtKode, kategori.kategori_navn AS KategoriNavn,kategori.kategori_dager AS KategoriDager,
                                    jobb.jobb_navn AS JobbNavn,jobb.pfelt1_nr AS Pfelt1Nr,
                                    jobb.pfelt2_nr AS Pfelt2Nr,jobb.pfelt3_nr AS Pfelt3Nr,jobb.pfelt4_nr AS Pfelt4Nr,jobb.pfelt5_nr AS Pfelt5Nr
                                    FROM daglig_resultat
                                    INNER JOIN employee_position ep ON daglig_resultat.ansatt_nr = ep.position_id
                                    INNER JOIN jobb ON daglig_resultat.jobb_nr = jobb.jobb_nr
                                    INNER JOIN ansatt ON daglig_resultat.ansatt_nr = ansatt.ansatt_nr
                                    INNER JOIN ansatt_dato ON daglig_resultat.dato = ansatt_dato.dato AND daglig_resultat.ansatt_nr = ansatt_dato.ansatt_nr
                                    INNER JOIN kategori ON daglig_resultat.kategori_nr = kategori.kategori_nr
                                    WHERE (kategori.kategori_vis=1)
                                    AND ep.deleted = 0
                                    AND ep.position_start_date <= daglig_resultat.dato
                                    AND (ep.position_end_date IS NULL OR ep.position_end_date >= daglig_resultat.dato)
                                    AND (");

                
                // The employee condition and the job condition each sit inside their own
                // parentheses, joined by AND.
                sqlBuilder.Append(inPart);
                sqlBuilder.Append(") AND (");
                
                // TakeAllPfields keeps every job above 0. Otherwise ExpandInClause builds the IN
                // condition on jobb.jobb_nr from the job numbers in jobList, which starts as an
                // empty list rather than null.
                if (cargo.TakeAllPfields)
                {
                    sqlBuilder.Append("daglig_resultat.jobb_nr > 0");
                }
                else
                {
                    inPart = SQLHelper.ExpandInClause("jobb.jobb_nr IN({0})", jobList.Select(x => x.Nr), 1000);
                    sqlBuilder.Append(inPart);
                }
                
                // A row is kept when its corrected result is nonzero, or when a correction exists
                // for the same employee, date, job and category. So a row whose corrected result
                // is 0 still appears when a correction is recorded for it. The period bounds are
                // inclusive.
                sqlBuilder.Append(@") AND (daglig_resultat.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @") AND (daglig_resultat.korrigert_resultat<>0 OR
                                    EXISTS (SELECT * FROM resultat_korreksjon WHERE ansatt_nr=ansatt.ansatt_nr
                                    AND dato=ansatt_dato.dato AND jobb_nr=jobb.jobb_nr AND kategori_nr=kategori.kategori_nr)) ");

                sqlBuilder.Append(orderByForJobb);
                var sqlquery = sqlBuilder.ToString();

                try
                {
                    var parameterList =
                        new[]
                        {
                            DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.Start)), DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(cargo.DateTimeInterval.End))
                        };
                    rd = transaction == null
                             ? DH.ExecuteReader(CommandType.Text, sqlquery, parameterList)
                             : DH.ExecuteReader(transaction, CommandType.Text, sqlquery, parameterList);
                    // The reader wrapper is built once, and each loop pass maps the current row
                    // into a JobReportResultsCargo with its 22 values.
                    var dr = new JobReportResultsReader(rd);
                    while (rd.Read())
                    {
                        var jobReportResults = new JobReportResultsCargo(dr.AnsattNr, dr.ExternalEmployeeId, dr.AnsattNavn, dr.Dato, dr.KategoriNr, dr.JobbNr, dr.KorrigertResultat, dr.KorrigertResultatMin, dr.DagligResultatResultatMin, dr.DagligResultatResultat, dr.KorrigertResultatDager, dr.DagligResultatDager, dr.AnsattDatoPskjema, dr.AnsattDatoSisteOtKode, dr.KategoriNavn, dr.KategoriDager, dr.JobbNavn, dr.Pfelt1Nr, dr.Pfelt2Nr, dr.Pfelt3Nr, dr.Pfelt4Nr, dr.Pfelt5Nr);
                        liste.Add(jobReportResults);
                    }
                }
                finally
                {
                    if (rd != null)
                        rd.Close();
                }
            }
            
            _log.TraceExit(liste);
            // When nothing matches, an empty list is returned, not null.
            return liste;
        }
    }// End of Class
}// End of Namespace
