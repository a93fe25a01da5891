/*
 * Builds report data for a reporting service: cached lookup lists, a report-type-to-title map, a
 * bold total row for overtime XML, category headers, and three report fetchers. The lookup lists
 * (supplements, overtime codes, absence codes, jobs, cost centres) are fetched once and kept in
 * static fields, so later calls reuse them. Each fetcher gets a transaction from
 * DataHelper.GetTransactionObject. If the caller passed none, the method owns that transaction: it
 * aborts it on failure and finalizes it in the finally block. Otherwise the caller keeps control.
 * Database rows or XML are loaded first, then enriched or merged, and finally passed to a
 * Generere…Xml method that produces the returned document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess;
using Calmeria.Resources;

namespace Calmeria.Service
{
    public partial class RapporteringService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(RapporteringService));
        /// <summary>
        /// All fetchers share this one static data-access instance.
        /// </summary>
        private static readonly RapporteringSqlDB _reportSqlDb = new RapporteringSqlDB();

        /// <summary>
        /// Lazy cache: the first call fetches the list and stores it in the static field, and later
        /// calls return the stored list. The transaction argument only matters on that first call.
        /// The fetched list is cast to the concrete list type, so a different type throws
        /// InvalidCastException.
        /// </summary>
        private static StringIdOgStringListe VariabeltTillegglisteGrunndata(ITransactionHelper transaction) => _variabeltTilleggListeGrunndata ?? (_variabeltTilleggListeGrunndata = (StringIdOgStringListe)(HentGrunndataListe(GrunndataListeEnum.VariabeltTilleggliste, transaction)));
        private static IdOgStrengListe OvertidkodelisteGrunndata(ITransactionHelper transaction) => _otKodelisteGrunndata ?? (_otKodelisteGrunndata = (IdOgStrengListe)(HentGrunndataListe(GrunndataListeEnum.Overtidskodeliste, transaction)));
        private static IdOgStrengListe FravaerskodelisteGrunndata(ITransactionHelper transaction) => _fravaerkodelisteGrunndata ?? (_fravaerkodelisteGrunndata = (IdOgStrengListe)(HentGrunndataListe(GrunndataListeEnum.Fravaerkodeliste, transaction)));
        private static LongIdOgStrengListe JobblisteGrunndata(ITransactionHelper transaction) => _jobbListeGrunndata ?? (_jobbListeGrunndata = (LongIdOgStrengListe)(HentGrunndataListe(GrunndataListeEnum.Jobbliste, transaction)));
        private static LongIdOgStrengListe KostnadsstedlisteGrunndata(ITransactionHelper transaction) => _kstedListeGrunndata ?? (_kstedListeGrunndata = (LongIdOgStrengListe)(HentGrunndataListe(GrunndataListeEnum.Kostnadsstedliste, transaction)));

        /// <summary>
        /// The public overload passes no transaction. After the first fetch, the result comes from
        /// the static cache.
        /// </summary>
        public LongIdOgStrengListe CostCenterList() => CostCenterList(null);

        internal LongIdOgStrengListe CostCenterList(ITransactionHelper transaction)
        {
            return KostnadsstedlisteGrunndata(transaction);
        }

        public LongIdOgStrengListe JobbList() => JobbList(null);

        internal LongIdOgStrengListe JobbList(ITransactionHelper transaction)
        {
            return JobblisteGrunndata(transaction);
        }

        public StringIdOgStringListe TilleggListe() => TilleggListe(null);

        internal StringIdOgStringListe TilleggListe(ITransactionHelper transaction)
        {
            return VariabeltTillegglisteGrunndata(transaction);
        }

        #region --- Absence Report ---
        /// <summary>
        /// Delegates with a null transaction, so the overload that takes a transaction decides how
        /// to obtain one.
        /// </summary>
        public List<AbsenceCodesEmployeeCargo> GetAbsenceCodesEmployee(RapportCargoBase cargo, AbsenceReportCargo absenceReportCargo)
        {
            return GetAbsenceCodesEmployee(cargo, absenceReportCargo, null);
        }

        /// <summary>
        /// Groups absence entries by employee number. The first entry for a number creates an
        /// employee cargo with the department name and "LastName, FirstName", and adds it to both
        /// the dictionary and the result list. Later entries for that number are appended to the
        /// existing cargo's codes. For entries for employees 5, 7, 5, the result holds two cargos,
        /// and employee 5 has two codes. Result order follows first appearance. A dictionary reused
        /// across calls keeps grouping across them.
        /// </summary>
        private static void AddValuesToList(AbsenceReportCargo absenceReportCargo, IEnumerable<AbsenceCodeCargoSimpel> simpleAbsence, IDictionary<long, AbsenceCodesEmployeeCargo> employees,
                                                     IdOgStrengListe avdelingsliste, ICollection<AbsenceCodesEmployeeCargo> retsultList)
        {
            foreach (var codeSimple in simpleAbsence)
            {
                if (employees.ContainsKey(codeSimple.EmployeeNr))
                {
                    employees[codeSimple.EmployeeNr].AbsenceCodeSimple.Add(codeSimple);
                }
                else
                {
                    var codeSimpleCargoList = new List<AbsenceCodeCargoSimpel> { codeSimple };

                    // The absence entry's employee number is used as the position id when looking
                    // up the employee in the report's employee list.
                    var employeeInAssignment = absenceReportCargo.EmployeeList.GetCargoByPositionId(codeSimple.EmployeeNr);

                    // The employee's department id is the key into the department list, which
                    // supplies the display name.
                    var department = avdelingsliste[employeeInAssignment.Department];
                    var employeeName = employeeInAssignment.LastName + ", " + employeeInAssignment.FirstName;

                    var employee = new AbsenceCodesEmployeeCargo(department, employeeInAssignment.Department, codeSimple.EmployeeNr, employeeName, codeSimpleCargoList);
                    employees.Add(codeSimple.EmployeeNr, employee);
                    retsultList.Add(employee);
                }
            }
        }
        #endregion

        /// <summary>
        /// This maps each report type to its localized title. AssignedDepartmentsReport and
        /// DepartmentsWithAssignedUsersReport share the same title. Any type not listed throws
        /// NotImplementedException, so a new report type needs a case here.
        /// </summary>
        public static string GetReportNameFromReportType(RapportTypeEnum reportTypeEnum)
        {
            switch (reportTypeEnum)
            {
                case RapportTypeEnum.FravaerRapport:
                    return WinTid.Rapporter_Fravaerrapport;
                case RapportTypeEnum.AbsenceReportDetailed:
                    return WinTid.AbsenceReportDetailed;
                case RapportTypeEnum.FerieRapport:
                    return WinTid.WinTid_Generell_Ferie;
                case RapportTypeEnum.OvertidMedBegrunnelseRapport:
                    return WinTid.WinTid_Generell_OtBegrunnelseRapport;
                case RapportTypeEnum.ResultatRapport:
                    return WinTid.WinTid_Generell_Resultat;
                case RapportTypeEnum.ResultatPrDatoRapport:
                    return WinTid.ResultaterPerDag;
                case RapportTypeEnum.ResultReportGroups:
                    return WinTid.ResultReportGrouped;
                case RapportTypeEnum.SaldoRapport:
                    return WinTid.Saldo;
                case RapportTypeEnum.ResultCorrectionsReport:
                    return WinTid.ResultCorrectionReportTitle;
                case RapportTypeEnum.IndataReport:
                    return WinTid.InDataReport;
                case RapportTypeEnum.RegistreringKorreksjonRapport:
                    return WinTid.RevisionReport;
                case RapportTypeEnum.SalaryReport:
                    return WinTid.SalaryReport;
                case RapportTypeEnum.AttendanceReport:
                    return WinTid.AttendanceReport;
                case RapportTypeEnum.GodkjenningsRapport:
                    return WinTid.WinTid_Generell_Godkjenning;
                case RapportTypeEnum.TilleggRegistreringerRapport:
                    return WinTid.WinTid_Leder_Registreringskorreksjoner;
                case RapportTypeEnum.TilleggRegistreringerMedBeskrivelseRapport:
                    return WinTid.TilleggsregistreringerMedBeskrivelse;
                case RapportTypeEnum.TilleggsregistreringMedProsjektnummerRapport:
                    return WinTid.Tilleggsregistreringer;
                case RapportTypeEnum.AnsattProsjektTimerRapport:
                    return WinTid.AnsattesTimerPerProsjekt;
                case RapportTypeEnum.ProsjektTimerRapport:
                    return WinTid.TimerPerProsjekt;
                case RapportTypeEnum.AbsencePercentReport:
                    return WinTid.WinTid_AbsencePercentReport;
                case RapportTypeEnum.CoreTimeRegistrationReport:
                    return WinTid.MinWinTidCoreTimeRegistrationsReport;
                case RapportTypeEnum.RegistrationStatusReport:
                    return WinTid.RegistrationStatusReport;
                case RapportTypeEnum.ResultReportSelectedCategories:
                    return WinTid.ResultReportSelectedCategories;
                case RapportTypeEnum.AuthorizationReport:
                    return WinTid.AuthorizationReport;
                case RapportTypeEnum.AssignedDepartmentsReport :
                case  RapportTypeEnum.DepartmentsWithAssignedUsersReport:
                    return WinTid.DepartmentsAssignedToUsers;
                case RapportTypeEnum.EmployeeInformationReport:
                    return WinTid.AnsattData;
                case RapportTypeEnum.AmlRapport:
                    return WinTid.AML;
                case RapportTypeEnum.JobReport:
                    return WinTid.JobReportMenuText;
                case RapportTypeEnum.AbsenceStatisticsReport:
                    return WinTid.AbsenceStatistics;
                case RapportTypeEnum.ProsjektStatusrapport:
                    return WinTid.Prosjektstatus;
                case RapportTypeEnum.KostnadstedRapport:
                    return WinTid.KostnadsStedRapport;
                case RapportTypeEnum.AbsenceStatisticsSSBReport:
                    return WinTid.SykeFravaersStatistikkTilSSB;
                case RapportTypeEnum.GDPRReport:
                    return WinTid.WinTid_Reports_GdprReport;
                case RapportTypeEnum.PositionControlReport:
                    return WinTid.PositionControlReport;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Appends a bold Row as the last child of tnode. It holds four empty columns, a column
        /// with totalText, one column per category, and a trailing empty column. With 3 categories
        /// that makes 9 columns. The total array must hold at least funnetKat.Count values, or
        /// indexing throws.
        /// </summary>
        private static void GenerateOvertimeDescTotalRow(XmlNode tnode, XmlDocumentSerializable doc, KategoriListe funnetKat,
            string totalText, bool showDetails, double[] total)
        {
            XmlNode kolonne;
            XmlAttribute attribute;
            XmlElement element;

            var newRow = doc.CreateNode(XmlNodeType.Element, "Row", "");
            attribute = doc.CreateAttribute("bold");
            attribute.Value = "1";
            // Only non-element nodes have null Attributes. CreateNode with Element returns an
            // element, so the check only guards the append.
            if (newRow.Attributes != null)
            {
                newRow.Attributes.Append(attribute);
            }

            // Inserting after LastChild places the row at the end. If tnode has no children,
            // LastChild is null and XmlNode.InsertAfter puts the row at the start, which is then
            // its only child.
            tnode.InsertAfter(newRow, tnode.LastChild); 

            kolonne = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            element = doc.CreateElement("verdi");
            kolonne.AppendChild(element);
            newRow.AppendChild(kolonne);
            kolonne = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            element = doc.CreateElement("verdi");
            kolonne.AppendChild(element);
            newRow.AppendChild(kolonne);
            kolonne = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            element = doc.CreateElement("verdi");
            kolonne.AppendChild(element);
            newRow.AppendChild(kolonne);
            kolonne = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            element = doc.CreateElement("verdi");
            kolonne.AppendChild(element);
            newRow.AppendChild(kolonne);

            kolonne = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            element = doc.CreateElement("verdi");
            element.InnerText = totalText;
            kolonne.AppendChild(element);
            newRow.AppendChild(kolonne);

            // funnetKat is indexed from 1 while total is indexed from 0, so category i reads
            // total[i-1].
            for (int i = 1; i <= funnetKat.Count; i++)
            {
                var t = funnetKat[i];
                kolonne = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                element = doc.CreateElement("verdi");
                // Categories counted in hours (KategoriDager 0) are formatted by
                // ConvertDoubleToReportResult using showDetails. Day-counted categories print the
                // raw number in the current culture.
                element.InnerText = t.KategoriDager == 0 ? DataHelper.ConvertDoubleToReportResult(showDetails, total[i-1]) : total[i - 1].ToString(CultureInfo.CurrentCulture);
                kolonne.AppendChild(element);
                newRow.AppendChild(kolonne);
            }
            kolonne = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            element = doc.CreateElement("verdi");
            kolonne.AppendChild(element);
            newRow.AppendChild(kolonne);
        }

        public KategoriListe GetReportCategoryHeader(List<int> categoryNoList)
        {
            return GetReportCategoryHeader(categoryNoList, null);
        }

        /// <summary>
        /// Loads the category headers for the given numbers, with trace logging on entry and exit.
        /// </summary>
        internal KategoriListe GetReportCategoryHeader(List<int> categoryNoList, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            KategoriListe retKategoriListe;

            try
            {
                retKategoriListe = _reportSqlDb.GetReportCategoryHeader(categoryNoList, trans);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error occurred while retrieving data.", e);
                // Only a transaction created here is aborted. A caller's transaction is left for
                // the caller to handle.
                if (transaction == null)
                {
                    trans.Abort();
                }
                // A bare throw rethrows the original exception with its stack trace, unwrapped.
                throw;
            }
            finally
            {
                // Runs after a successful fetch and also after an abort, so an owned transaction
                // is always finalized.
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(retKategoriListe);
            return retKategoriListe;
        }

        /// <summary>
        /// Builds the absence report. It fills each absence row with a reason text, clips its dates
        /// to the report window, and sums category results for the clipped period. The rows are
        /// then turned into XML, planned absences and plan deviations are appended for dates after
        /// today, and the document goes to GenerereFravaerXml.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] 
        private XmlDocumentSerializable HentFravaerRapport(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            var doc = new XmlDocumentSerializable();

            XmlDocumentSerializable docNotExist;
            // cargo.Liste must be an IdOgStrengListe holding the chosen absence codes, or the cast
            // throws before any data is fetched.
            var fraværslisteOppsett = (IdOgStrengListe) cargo.Liste;

            // This sets the UI culture of the current thread, and the change stays on the thread
            // after the method returns. An unknown language code throws here, outside the try, so
            // it is not wrapped in CouldNotFetchDataException.
            CultureInfo ci = new CultureInfo(cargo.SpraakKode);
            Thread.CurrentThread.CurrentUICulture = ci;

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                var corrections = _reportSqlDb.ListCorrectionReason(cargo, trans);
                var planReports = _reportSqlDb.ListAbsencePlanReason(cargo, trans);
                var registrationReports = _reportSqlDb.ListRegistrationsReason(cargo, trans);
                var funnetdata = _reportSqlDb.ListFravaerRapport(cargo.FraDato, cargo.TilDato, cargo.AnsattListe,
                    fraværslisteOppsett, cargo.SelectedDepartments, trans);
                if (funnetdata.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in funnetdata.Tables[0].Rows)
                    {
                        double resultat = 0;
                        double dager = 0;
                        // The absence code comes from the row as text and is parsed to an int. A
                        // non-numeric value throws and is wrapped by the catch below.
                        var id = int.Parse(dr["FravaerskodeNr"].ToString());
                        // The result category number is the absence code plus 1000, so code 12
                        // reads category 1012.
                        var categoryIdList = new List<int> {id + 1000};
                        // Unboxing requires the AnsattNr column to hold a decimal. Another numeric
                        // type throws InvalidCastException.
                        var ansattNr = (Decimal) dr["AnsattNr"];
                        var startDato = (DateTime) dr["FravaerFraDato"];
                        // Reason text is chosen by priority: a plan reason matching employee, code
                        // and start date wins. Otherwise a correction reason is used, otherwise a
                        // registration reason. Blank plan or correction reasons fall through to
                        // the next source.
                        var planReason = planReports.Find(pCargo => pCargo.AnsattNr == ansattNr && pCargo.FravaerskodeId == id && pCargo.FraDato == startDato);
                        if (planReason != null && !string.IsNullOrWhiteSpace(planReason.FravaerAarsak))
                        {
                            dr["ReasonText"] = planReason.FravaerAarsak;
                        }
                        else
                        {
                            // A correction matches when its date equals the absence start and
                            // either its old or its new stamp code is this absence code.
                            var correction = corrections.Find(kCargo => kCargo.AnsattNr == ansattNr && kCargo.KorreksjonsDato == startDato
                                                                        && (kCargo.GmStempFravaerskode == id || kCargo.NyStempFravaerskode == id));

                            if (correction != null && !string.IsNullOrWhiteSpace(correction.Aarsak))
                            {
                                dr["ReasonText"] = correction.Aarsak;
                            }
                            else
                            {
                                // The registration reason is written whenever a match exists, even
                                // if it is blank.
                                var registration = registrationReports.Find(rCargo => rCargo.PositionId == ansattNr && rCargo.Dato == startDato && rCargo.RegistrationAbsenceCode == id);
                                if (registration != null)
                                {
                                    dr["ReasonText"] = registration.RegistrationReason;
                                }
                            }
                        }
                        
                        // Dates are clipped to the report window. For an absence from 1 to 20
                        // March and a window from 10 to 15 March, the row shows 10 to 15 March and
                        // results are summed only for those days.
                        if (startDato < cargo.FraDato)
                        {
                            startDato = cargo.FraDato;
                            dr["FravaerFraDato"] = cargo.FraDato;
                        }
                        var tilDato = (DateTime) dr["FravaerTilDato"];
                        if (tilDato > cargo.TilDato)
                        {
                            tilDato = cargo.TilDato;
                            dr["FravaerTilDato"] = cargo.TilDato;
                        }
                        var employeeNrList = new List<long> {(long) ansattNr};
                        var func = _reportSqlDb.ResultsForCategories(categoryIdList, new DateTimeInterval(startDato, tilDato, false), employeeNrList, trans);

                        // With no category results, AntallFravDager and SumFravTid keep the values
                        // from the database.
                        if (func.Count > 0)
                        {
                            foreach (var t in func)
                            {
                                resultat += t.DagligResultatResultat;
                                dager += t.DagligResultatDager;
                            }
                            dr["AntallFravDager"] = dager;
                            dr["SumFravTid"] = resultat;
                        }
                    }
                }

                // The whole XML is lowercased, including element names and text values such as
                // reason texts. That is why the lowercase path fravaerrapport/fravaer below
                // matches.
                doc.LoadXml(funnetdata.GetXml().ToLower());
                // Planned data is added only when the report ends after today. It starts at the
                // later of FraDato and today: for a full-year window viewed on 1 June, planned
                // absence is read from 1 June.
                if (cargo.TilDato.CompareTo(TimeProvider.CurrentTime.Today().Date) > 0)
                {
                    // Gjelder planlagt fravær
                    var newFromDate = cargo.FraDato.CompareTo(TimeProvider.CurrentTime.Today().Date) > 0 ? cargo.FraDato : TimeProvider.CurrentTime.Today().Date;
                    docNotExist = _reportSqlDb.ListPlanlagtFravaerRapport(newFromDate, cargo.TilDato, cargo.AnsattListe, fraværslisteOppsett,
                        cargo.SelectedDepartments,
                        trans);
                    // The other document's XML is parsed into a fragment owned by doc, so its
                    // nodes can be appended to doc's root element.
                    XmlDocumentFragment xmlDoc = doc.CreateDocumentFragment();
                    xmlDoc.InnerXml = docNotExist.InnerXml;
                    foreach (XmlNode node in xmlDoc.SelectNodes("fravaerrapport/fravaer"))
                    {
                        doc.DocumentElement.AppendChild(node);
                    }
                    // Gjelder årsplan avvik
                    docNotExist = _reportSqlDb.ListAnsattAvvikRapport(newFromDate, cargo.TilDato, cargo.AnsattListe,fraværslisteOppsett,
                        cargo.SelectedDepartments, trans);
                    xmlDoc = doc.CreateDocumentFragment();
                    xmlDoc.InnerXml = docNotExist.InnerXml;
                    foreach (XmlNode node in xmlDoc.SelectNodes("fravaerrapport/fravaer"))
                    {
                        doc.DocumentElement.AppendChild(node);
                    }
                }
                doc.FormatXmlElemets();   
                // The merged, formatted document is replaced by the generated report XML.
                doc = GenerereFravaerXml(doc, cargo, trans);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                // Any failure inside the try is wrapped with the original as the inner exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av FraværsRapport.", e);
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            return doc;
        }
        

        /// <summary>
        /// Fetches the revision report as XML directly, formats it, and hands it to
        /// GenerereRegistreringKorreksjonXml. Unlike the absence report, it logs the wrapped
        /// exception before throwing it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] 
        private XmlDocumentSerializable HentRegistreringKorreksjonRapport(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            XmlDocumentSerializable doc;
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                doc = _reportSqlDb.ListRegistreringKorreksjonRapport(cargo.FraDato, cargo.TilDato, cargo.AnsattListe, cargo.SelectedDepartments, trans);
                doc.FormatXmlElemets();
                doc = GenerereRegistreringKorreksjonXml(doc, cargo, trans);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                var exception = new CouldNotFetchDataException("Feil oppsto under henting av RegistreringKorreksjonRapport.", e);
                Log.TraceCatch(exception);
                throw exception;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            return doc;
        }
        
        /// <summary>
        /// Builds the extra-registration report. Rows whose deler_uttak_antall is zero get a
        /// corrected result from the calculation extras. The data is then turned into XML and
        /// passed to GenerereTilleggRegistreringerXml. cargo.Liste must be a StringIdOgStringListe.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] 
        private XmlDocumentSerializable HentTilleggRegistreringerRapport(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            var doc = new XmlDocumentSerializable();

            var tilleggsIdListe = (StringIdOgStringListe) cargo.Liste;

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                var fulldata = _reportSqlDb.ListTilleggRegistreringerRapport(cargo.FraDato, cargo.TilDato, cargo.AnsattListe,
                    cargo.SelectedDepartments, tilleggsIdListe, cargo.Monstring, cargo.Jobb, cargo.Ksted, trans);

                // Calculation extras are loaded once for all selected employees over the report
                // window, then matched per row in memory.
                var calcExtraList = _reportSqlDb.ListCalculationExtrasReport(cargo.AnsattListe, new DateTimeInterval(cargo.FraDato, cargo.TilDato, false), trans);

                foreach (DataRow dr in fulldata.Tables[0].Rows)
                {
                    // The unboxing cast needs a decimal in this column. Only rows with zero are
                    // filled in, and other rows keep their database value.
                    if ((decimal)dr["deler_uttak_antall"] == 0)
                    {
                        long kategoriDager = Convert.ToInt64(dr["kategori_dager"]);
                        long ansattNr = Convert.ToInt64(dr["ansatt_nr"]);
                        DateTime dato = (DateTime)dr["dato"];
                        long jobbNr = Convert.ToInt64(dr["jobb_nr"]);
                        int kategoriNr = Convert.ToInt32(dr["kategori_nr"]);
                        var calc = calcExtraList.Find(g => g.AnsattNr == ansattNr && g.Dato == dato && g.JobbNr == jobbNr && g.KategoriNr == kategoriNr);
                        // Rows with no matching calculation extra keep zero.
                        if (calc == null)
                        {
                            continue;
                        }
                        // Hour categories (kategori_dager 0) take the corrected result in hours,
                        // and day categories take the corrected result in days.
                        var corrRes = kategoriDager == 0 ? calc.KorrigertResultat : calc.KorrigertResultatDager;
                        // The invariant format gives the DataTable filter expression a date
                        // literal that does not depend on the current culture.
                        string formattedDato = dato.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        // Selects every row with the same employee, date, job and category, and
                        // writes the value into the last of them. When several rows share that
                        // key, that row may not be dr itself.
                        var dataRows = fulldata.Tables[0].Select(string.Format("ansatt_nr={0} AND dato='{1}' AND jobb_nr={2} AND kategori_nr={3}", ansattNr, formattedDato, jobbNr, kategoriNr));
                        dataRows[dataRows.Length - 1]["deler_uttak_antall"] = corrRes;
                    }
                }
                // This XML is not lowercased, unlike the absence report, so element names keep the
                // case of the DataSet columns.
                doc.LoadXml(fulldata.GetXml());
                doc.FormatXmlElemets();
                doc = GenerereTilleggRegistreringerXml(doc, cargo, trans);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw new CouldNotFetchDataException("Feil oppsto under henting av TilleggRegistreringRapport.", e);
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            return doc;
        }
    }
}
