/*
 * Builds the salary report as XML documents, one per wage-type table, with a row for each employee
 * who has non-zero hours, one numeric column per wage type, and a grand-total row. HentRapport
 * walks the wage-type tables and gathers whatever documents the reporting service returns. It adds
 * one empty report when none come back. GetSalaryReport selects the employees for one table and
 * hands them to GenerereResultatXmlFromListe, which writes the table. The static category list is
 * reloaded at the start of each table build and read throughout it. When the report is sorted by
 * department, a subtotal row is written each time the department changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Resources;
using SupportLibrary.Logging;
using SupportLibrary.Data;
using System.Xml;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using System.Threading;

namespace Calmeria.Service
{
    /// <summary>
    /// Helglørrapport.
    /// </summary>
    [Serializable]
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - unsure if transactions are necessary.")]
    public class SalaryReport : RapportBase
    {
        /// <summary>
        /// One logger shared by every instance; each public method wraps its work in
        /// TraceEntry/TraceExit and logs caught exceptions with TraceCatch before rethrowing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SalaryReport));

        /// <summary>
        /// Static, so it is shared by all instances. It is reassigned from GrunndataService in
        /// every GenerereResultatXmlFromListe call before the header columns are built, and then
        /// indexed by KategoriNr for every numeric cell.
        /// </summary>
        private static KategoriListe _kategoriListeGrunndata;
        /// <summary>
        /// Zero-hours text. GetSalaryReport drops employees whose results all equal it, and it is
        /// the default hours cell for an employee with no result in a category.
        /// </summary>
        private const string NULLTIMER = "00:00";
		
        public SalaryReport()
        {
            // The base report type is fixed here so that RapportBase code can tell which report
            // this instance is.
            Log.TraceEntry();
            _rapportType = RapportTypeEnum.SalaryReport;
            Log.TraceExit();
        }

        /// <summary>
        /// Denne metoden brukes av Schedule for aa kunne samle rapporten i en liste av Document(XML)
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            // Result list for the caller. Because of the fallback below it always holds at least
            // one document when no exception is thrown.
            List<XmlDocumentSerializable> rapportListe = new List<XmlDocumentSerializable>();
            bool resultsExists = false;
            try
            {
                var ansattService = new AnsattService();
                var rapporteringService = new RapporteringService();
              
                GeneriskIdOgVerdiListe<int, string> lonnartListe = ansattService.ListLonnartTabell(transaction);
                // The report cargo (period, employees, sorting, language) is built once from this
                // instance and reused for every wage-type table in the loop.
                SalaryReportCargo reportCargo = RapportAssembler.CreateSalaryReportCargo(this);
                foreach (KeyValuePair<int, string> reportItem in lonnartListe)
                {
                    int lonnsarttabellNr = reportItem.Key;
                    string lonnsarttabellName = reportItem.Value;
                    // One document per wage-type table. A null return means that table produced
                    // nothing to show, and the table is left out.
                    XmlDocumentSerializable reportDocument = rapporteringService.GenerateSalaryReport(reportCargo, lonnsarttabellNr, lonnsarttabellName);
                    if (reportDocument != null)
                    {
                        resultsExists = true;
                        rapportListe.Add(reportDocument);
                    }
                }
                // When no table yielded a document, an empty report is still produced so the
                // schedule gets a file. With no rows and no wage types it holds only the headers,
                // the four fixed column titles and a totals row.
                if (!resultsExists)
                {
                    GeneriskIdOgCargoListe<long, SalaryReportResultsCargo> reportList = new GeneriskIdOgCargoListe<long, SalaryReportResultsCargo>();
                    List<LonnartCargo> lListe = new List<LonnartCargo>();
                    // The empty name makes the header read as the report title followed by " - "
                    // and nothing after it.
                    string lonnsarttabellName = string.Empty;
                    XmlDocumentSerializable reportDocument = GenerereResultatXmlFromListe(reportList, reportCargo, lListe, lonnsarttabellName); 
                    rapportListe.Add(reportDocument);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // Rethrown after logging so the scheduler sees the failure; partial results in
                // rapportListe are discarded.
                throw;
            }
            Log.TraceExit();
            return rapportListe;
        }
        public XmlDocumentSerializable GetSalaryReport(int lonnsarttabellNr, string lonnsarttabellName)
        {
            // Returns null when the table has no wage types or when no selected employee has any
            // non-zero hours in the period.
            Log.TraceEntry(new object[] { lonnsarttabellNr, lonnsarttabellName });
            XmlDocumentSerializable result = null;
            try
            {
                var rapporteringSql = new RapporteringSqlDB();
                var wageTypeService = new WageTypeService();
                // Keyed by position id, which is also the key the XML builder later uses to look
                // up external employee numbers.
                GeneriskIdOgCargoListe<long, SalaryReportResultsCargo> reportList = new GeneriskIdOgCargoListe<long, SalaryReportResultsCargo>();
                SalaryReportCargo reportCargo = RapportAssembler.CreateSalaryReportCargo(this);
                // The wage types of this table define the numeric columns, in list order, for the
                // header, the rows and every total.
                List<LonnartCargo> lListe = wageTypeService.GetLonnart(lonnsarttabellNr);
                if (lListe.Count > 0)
                {
                    // Each key is a position id for an employee in this table. It is resolved
                    // against the cargo's employee list to get the name and department.
                    foreach (KeyValuePair<long, string> employee in rapporteringSql.ListLonnsarttabellForValgteAnsatte(lonnsarttabellNr, reportCargo, null))
                    {
                        var empPos = reportCargo.EmployeeList.GetCargoByPositionId(employee.Key);
                        // Accumulated results per wage type for this position over the report's
                        // interval. An empty list means the employee has nothing recorded and is
                        // skipped.
                        GeneriskIdOgCargoListe<int, AkkumulertUtLonnartCargo> existsList = rapporteringSql.HentAkkumulertUtLonnartPeriode(empPos.PositionId, lonnsarttabellNr, DateTimeInterval.Start, DateTimeInterval.End, null);
                        if (existsList.Count > 0)
                        {
                            // Only the hours string is checked. With results "00:00" and "01:30"
                            // the employee is shown, and with all "00:00" the employee is left
                            // out.
                            bool willShow = false;

                            foreach (var item in existsList)
                            {
                                if (item.ResultatTimer != NULLTIMER)
                                {
                                    willShow = true;
                                }
                            }
                            if (willShow)
                            {
                                // Carries the employee's department and the full result list, so
                                // the XML builder can fill the row and match results to columns by
                                // category number.
                                SalaryReportResultsCargo resultsCargo = new SalaryReportResultsCargo(empPos.PositionId, empPos.FirstName, empPos.LastName, empPos.Department, existsList);  
                                reportList.Add(empPos.PositionId, resultsCargo);
                            }
                        }
                    }
                }
                // The XML is built only when at least one employee qualified, which is why the
                // method can return null.
                if (reportList.Count > 0)
                {
                    result = GenerereResultatXmlFromListe(reportList, reportCargo, lListe, lonnsarttabellName);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Picks hours or days for a column. DefaultValue falls back to the category's own setting.
        /// Hours and ExportHoursEmptyIf100PercentAbsence both give hours, and any other value gives days.
        /// </summary>
        private static VisningsModusEnum MapDisplayModus(ExportResultIn exportResultsIn, VisningsModusEnum categoryDisplayMode)
        {
            VisningsModusEnum displayModus;
            if (exportResultsIn == ExportResultIn.UseCategorySetting)
            {
                displayModus = categoryDisplayMode;
            }
            else if (exportResultsIn == ExportResultIn.Hours || exportResultsIn == ExportResultIn.ExportHoursEmptyIf100PercentAbsence)
            {
                displayModus = VisningsModusEnum.Hours;
            }
            else
            {
                displayModus = VisningsModusEnum.Days;
            }

            return displayModus;
        }

        /// <summary>
        /// Writes the report XML. Root children end up ordered Tabell, periode, generert, header,
        /// because each is inserted before the current first child: header first, then generert
        /// before it, then periode, then Tabell. The first row is a bold header row. It is followed
        /// by one row per employee, with bold department subtotal rows in sorted mode, and ends
        /// with a bold grand-total row. Every row has four text columns followed by one numeric
        /// column per entry in lListe, so the columns line up.
        /// </summary>
        private static XmlDocumentSerializable GenerereResultatXmlFromListe(GeneriskIdOgCargoListe<long, SalaryReportResultsCargo> reportList, RapportCargoBase reportCargo, IList<LonnartCargo> lListe, string lonnsarttabellName)
        {
            Log.TraceEntry(new object[] {reportList, reportCargo, lListe, lonnsarttabellName });
            var xmlDocument = new XmlDocumentSerializable();
            GrunndataService grunndataService = new GrunndataService();
            // Grand total per wage-type column, summed over every employee row and written in the
            // final totals row.
            double[] excelTimerTotalt = new double[lListe.Count];
            // Running total for the current department, written in each subtotal row and then
            // cleared for the next department.
            double[] excelAvdelingTotalt = new double[lListe.Count];
            bool sorted = false;
            // Int32.MinValue marks that no employee row has been written yet, so no subtotal is
            // emitted before the first department.
            int departmentId = Int32.MinValue;
            EnhetService enhetService = new EnhetService();
            CultureInfo ci = new CultureInfo(reportCargo.Spraakkode);
            bool alfa = false;
            // The avdeling_nr_alfa system value decides whether the first column shows the
            // department's letter code or its number.
            WtSystemCargo wtSys = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.avdeling_nr_alfa);
            if (wtSys != null && wtSys.Value == "1")
            {
                alfa = true;
            }
             
            // The thread's UI culture is set to the report language and is not restored when the
            // method returns.
            Thread.CurrentThread.CurrentUICulture = ci;
            var employeeService = new EmployeeService();
            Dictionary<long, long> employeesConversionDictionary = null;
            // Maps position ids to external employee numbers for the employee-number column. It is
            // left null for an empty list, which is fine because it is only read inside the row
            // loop.
            if (reportList.Count>0)
            {
                employeesConversionDictionary = employeeService.MapEmployeePositionIdToExternalEmployeeId(reportList.ListNye().Select(el => el.AnsattNr).ToList(), null);
            }
            xmlDocument.LoadXml("<Rapport></Rapport>");
            try
            {
                // Sorting by department only turns on subtotal rows. Rows are written in list
                // order, so a subtotal appears wherever the department number changes. Input
                // ordered 10, 10, 20, 10 gives subtotals after the second and third rows and again
                // at the end.
                if (reportCargo.Sortering == SorteringTypeEnum.Avdeling)
                {
                    sorted = true;
                }
                StringBuilder headerSb = new StringBuilder(WinTid.SalaryReport);
                headerSb.Append(" - ");
                headerSb.Append(lonnsarttabellName);
                XmlElement header = xmlDocument.CreateElement("header");
                header.InnerText = headerSb.ToString();
                // Appended as the only child at first; the elements inserted after it go in front
                // of it.
                xmlDocument.DocumentElement.InsertBefore(header, xmlDocument.DocumentElement.FirstChild);

                header = xmlDocument.CreateElement("generert");
                header.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
                xmlDocument.DocumentElement.InsertBefore(header, xmlDocument.DocumentElement.FirstChild);

                header = xmlDocument.CreateElement("periode");
                header.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(reportCargo.DateTimeInterval.Start) + "-" + DataHelper.ConvertToShortDateString(reportCargo.DateTimeInterval.End);
                xmlDocument.DocumentElement.InsertBefore(header, xmlDocument.DocumentElement.FirstChild);

                // Loaded once and searched by department number for each row and subtotal label.
                RelationCargoList<AvdelingCargo> avdelingList = enhetService.ListDepartment();

                XmlNode tabell = xmlDocument.CreateNode(XmlNodeType.Element, "Tabell", "");
                xmlDocument.DocumentElement.InsertBefore(tabell, xmlDocument.DocumentElement.FirstChild);
                //Start headers
                var headerRow = xmlDocument.CreateNode(XmlNodeType.Element, "Row", "");
                // The bold flag marks header, subtotal and total rows for whatever renders the
                // XML.
                XmlAttribute boldHeader = xmlDocument.CreateAttribute("bold");
                boldHeader.Value = "1";
                headerRow.Attributes.Append(boldHeader);
                tabell.AppendChild(headerRow);

                // The four fixed columns are department number, department name, employee number
                // and employee name. Subtotal and total rows fill the first three with empty cells
                // to keep the columns aligned.
                var headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                header = xmlDocument.CreateElement("verdi");
                header.InnerText = WinTid.AvdelingFormAvdelingNr;
                headerCol.AppendChild(header);
                headerRow.AppendChild(headerCol);

                headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                header = xmlDocument.CreateElement("verdi");
                header.InnerText = WinTid.WinTid_Generell_Avdeling; 
                headerCol.AppendChild(header);
                headerRow.AppendChild(headerCol);

                headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                header = xmlDocument.CreateElement("verdi");
                header.InnerText = WinTid.WinTid_Generell_Ansattnr;
                headerCol.AppendChild(header);
                headerRow.AppendChild(headerCol);

                headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                header = xmlDocument.CreateElement("verdi");
                header.InnerText = WinTid.WinTid_Generell_Ansatt;
                headerCol.AppendChild(header);
                headerRow.AppendChild(headerCol);
                // Reloaded on every call; the lookups below need every KategoriNr used by lListe
                // to be present.
                _kategoriListeGrunndata = grunndataService.ListKategorier(KategoriTypeEnum.Alle);
                int count = lListe.Count;
                LonnartCargo kategoriCargo;
                KategoriCargo kategoriGrunndataCargo;
                XmlAttribute numericAttribute;
                for (int i = 0; i < count; i++)
                {
                    kategoriCargo = lListe[i];
                    headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                    header = xmlDocument.CreateElement("verdi");
                    
                    // The numeric flag is set on each wage-type column, in the header and in data,
                    // subtotal and total rows alike.
                    numericAttribute = xmlDocument.CreateAttribute("numeric");
                    numericAttribute.Value = "1";
                    headerCol.Attributes.Append(numericAttribute);
                  
                    kategoriGrunndataCargo = _kategoriListeGrunndata[kategoriCargo.KategoriNr];
                    // Column titles come from the category master data, not from the wage type
                    // entry itself.
                    header.InnerText = kategoriGrunndataCargo.KategoriNavn;
                    headerCol.AppendChild(header);
                    headerRow.AppendChild(headerCol);
                }

                //Sorted || NOT Sorted
                List<SalaryReportResultsCargo> rapportList = reportList.ListNye();
                count = reportList.Count;
                for (int i = 0; i < count; i++)
                {
                    SalaryReportResultsCargo resultsCargo = rapportList[i];
                    // Department of the current employee, used for the first two cells of the row.
                    AvdelingCargo enhetCargo = avdelingList.Find(a=>a.AvdelingNr == resultsCargo.AvdelingNr);
                    if (sorted)
                    {
                        // A department change after at least one row closes the previous
                        // department. Its subtotal row is written before the new employee's row.
                        if (departmentId != resultsCargo.AvdelingNr &&
                            departmentId != Int32.MinValue)
                        {
                            // Looked up by the previous department number, because departmentId
                            // still holds it at this point.
                            AvdelingCargo prevDeptCargo = avdelingList.Find(a=>a.AvdelingNr == departmentId);
                            headerRow = xmlDocument.CreateNode(XmlNodeType.Element, "Row", "");
                            boldHeader = xmlDocument.CreateAttribute("bold");
                            boldHeader.Value = "1";
                            headerRow.Attributes.Append(boldHeader);
                            tabell.AppendChild(headerRow);
                           
                            headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                            header = xmlDocument.CreateElement("verdi");
                            headerCol.AppendChild(header);
                            headerRow.AppendChild(headerCol);

                            headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                            header = xmlDocument.CreateElement("verdi");
                            headerCol.AppendChild(header);
                            headerRow.AppendChild(headerCol);

                            headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                            header = xmlDocument.CreateElement("verdi");
                            headerCol.AppendChild(header);
                            headerRow.AppendChild(headerCol);

                            headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                            header = xmlDocument.CreateElement("verdi");
                            // The fourth cell carries the label, the total text followed by the
                            // department name.
                            header.InnerText = WinTid.MinTid_AkkumulerteResultater_Totalt + " " + prevDeptCargo.Navn;
                            headerCol.AppendChild(header);
                            headerRow.AppendChild(headerCol);

                            for (int cols = lListe.Count, j = 0; j < cols; j++)
                            {
                                headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                                header = xmlDocument.CreateElement("verdi");
                                
                                numericAttribute = xmlDocument.CreateAttribute("numeric");
                                numericAttribute.Value = "1";
                                headerCol.Attributes.Append(numericAttribute);
                                kategoriCargo = lListe[j];
                                kategoriGrunndataCargo = _kategoriListeGrunndata[kategoriCargo.KategoriNr];
                                // Each column's display mode is resolved the same way as in the
                                // employee rows, so hours subtotals are formatted as times and day
                                // subtotals as plain numbers.
                                var value = MapDisplayModus((ExportResultIn) kategoriCargo.ExportResultOption,
                                    (VisningsModusEnum)kategoriGrunndataCargo.KategoriDager);
                                // Day totals use double.ToString under the thread's current
                                // culture, while hours go through the report formatter along with
                                // the details setting.
                                header.InnerText = value == VisningsModusEnum.Hours ? DataHelper.ConvertDoubleToReportResult(reportCargo.VisDetaljer, excelAvdelingTotalt[j]) : excelAvdelingTotalt[j].ToString();
                                headerCol.AppendChild(header);
                                headerRow.AppendChild(headerCol);
                            }
                            // A fresh zeroed array starts the new department's running totals.
                            excelAvdelingTotalt = new Double[lListe.Count];
                        }
                        // Set in sorted mode only, so in unsorted mode departmentId stays at
                        // Int32.MinValue and no subtotal is ever written.
                        departmentId = resultsCargo.AvdelingNr;
                    }
                    var row = xmlDocument.CreateNode(XmlNodeType.Element, "Row", "");
                    tabell.AppendChild(row);
                   

                    headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                    header = xmlDocument.CreateElement("verdi");
                    // The avdeling_nr_alfa system value "1" shows the department's letter code instead
                    // of its number.
                    if (alfa)
                    {
                        header.InnerText = enhetCargo.Alfa;
                    }
                    else
                    {
                        header.InnerText = enhetCargo.AvdelingNr.ToString();
                    }
                    headerCol.AppendChild(header);
                    row.AppendChild(headerCol);

                    headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                    header = xmlDocument.CreateElement("verdi");
                    header.InnerText = enhetCargo.Navn;
                    headerCol.AppendChild(header);
                    row.AppendChild(headerCol);

                    headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                    header = xmlDocument.CreateElement("verdi");
                    // Invariant formatting writes the external number without culture-specific
                    // characters. A position id missing from the map throws KeyNotFoundException.
                    header.InnerText = employeesConversionDictionary[resultsCargo.AnsattNr].ToString(CultureInfo.InvariantCulture);
                    headerCol.AppendChild(header);
                    row.AppendChild(headerCol);

                    headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                    header = xmlDocument.CreateElement("verdi");
                    // Written as last name, comma, first name.
                    header.InnerText = resultsCargo.AnsattEtterNavn + ", " + resultsCargo.AnsattNavn;
                    headerCol.AppendChild(header);
                    row.AppendChild(headerCol);
                  
                    for (int l = 0; l < lListe.Count; l++)
                    {
                        headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                        header = xmlDocument.CreateElement("verdi");
                        
                        numericAttribute = xmlDocument.CreateAttribute("numeric");
                        numericAttribute.Value = "1";
                        headerCol.Attributes.Append(numericAttribute);
                        kategoriCargo = lListe[l];
                        kategoriGrunndataCargo = _kategoriListeGrunndata[kategoriCargo.KategoriNr];
                        var value = MapDisplayModus((ExportResultIn)kategoriCargo.ExportResultOption,
                                    (VisningsModusEnum)kategoriGrunndataCargo.KategoriDager);
                        // The cell starts as zero in the column's format, as "00:00" passed
                        // through the report formatter or "0", and keeps that value when the
                        // employee has no result in this category.
                        header.InnerText = value == VisningsModusEnum.Hours ? DataHelper.ConvertTimeToReportResult(reportCargo.VisDetaljer, NULLTIMER) : "0";
                        foreach (var klPrDato in resultsCargo.ResultatList)
                        {
                            // Results are matched to the column by category number. Every match
                            // adds to both totals, and the cell shows the last match.
                            if (klPrDato.KategoriNr == kategoriGrunndataCargo.KategoriNr)
                            {
                                value = MapDisplayModus((ExportResultIn)kategoriCargo.ExportResultOption,
                                   (VisningsModusEnum)kategoriGrunndataCargo.KategoriDager);
                                if (value == VisningsModusEnum.Hours)
                                {
                                    header.InnerText = DataHelper.ConvertTimeToReportResult(reportCargo.VisDetaljer, klPrDato.ResultatTimer);
                                    //EXCEL
                                    double tempTime = DataHelper.KonverterTidString2Double100Deler(klPrDato.ResultatTimer, ":");
                                    excelTimerTotalt[l] = excelTimerTotalt[l] + tempTime;
                                    excelAvdelingTotalt[l] = excelAvdelingTotalt[l] + tempTime;
                                    //END EXCEL
                                }
                                else
                                {
                                    header.InnerText = klPrDato.ResultatDager;
                                    // Day values are parsed with the current culture and added to
                                    // the grand total and the department total.
                                    excelTimerTotalt[l] = excelTimerTotalt[l] + Double.Parse(klPrDato.ResultatDager);
                                    excelAvdelingTotalt[l] = excelAvdelingTotalt[l] + Double.Parse(klPrDato.ResultatDager);
                                }
                            }
                        }
                        headerCol.AppendChild(header);
                        row.AppendChild(headerCol);
                    }
                }
                //Siste avdeling
                if (departmentId != Int32.MinValue)
                {
                    if (sorted)
                    {
                        AvdelingCargo prevDeptCargo = avdelingList.Find(a => a.AvdelingNr == departmentId);
                        headerRow = xmlDocument.CreateNode(XmlNodeType.Element, "Row", "");
                        boldHeader = xmlDocument.CreateAttribute("bold");
                        boldHeader.Value = "1";
                        headerRow.Attributes.Append(boldHeader);
                        tabell.AppendChild(headerRow);

                        headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                        header = xmlDocument.CreateElement("verdi");
                        headerCol.AppendChild(header);
                        headerRow.AppendChild(headerCol);


                        headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                        header = xmlDocument.CreateElement("verdi");
                        headerCol.AppendChild(header);
                        headerRow.AppendChild(headerCol);

                        headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                        header = xmlDocument.CreateElement("verdi");
                        headerCol.AppendChild(header);
                        headerRow.AppendChild(headerCol);

                        headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                        header = xmlDocument.CreateElement("verdi");
                        header.InnerText = WinTid.MinTid_AkkumulerteResultater_Totalt + " " + prevDeptCargo.Navn;
                        headerCol.AppendChild(header);
                        headerRow.AppendChild(headerCol);


                        count = lListe.Count;
                        for (int l = 0; l < count; l++)
                        {
                            headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                            header = xmlDocument.CreateElement("verdi");
                            
                            numericAttribute = xmlDocument.CreateAttribute("numeric");
                            numericAttribute.Value = "1";
                            headerCol.Attributes.Append(numericAttribute);
                            kategoriCargo = lListe[l];
                            kategoriGrunndataCargo = _kategoriListeGrunndata[kategoriCargo.KategoriNr];
                            var value = MapDisplayModus((ExportResultIn)kategoriCargo.ExportResultOption,
                                    (VisningsModusEnum)kategoriGrunndataCargo.KategoriDager);
                            header.InnerText = value == VisningsModusEnum.Hours ? DataHelper.ConvertDoubleToReportResult(reportCargo.VisDetaljer, excelAvdelingTotalt[l]) : excelAvdelingTotalt[l].ToString();
                            headerCol.AppendChild(header);
                            headerRow.AppendChild(headerCol);
                            excelAvdelingTotalt.Initialize();
                        }
                    }
                }

                //Totals
                headerRow = xmlDocument.CreateNode(XmlNodeType.Element, "Row", "");
                boldHeader = xmlDocument.CreateAttribute("bold");
                boldHeader.Value = "1";
                headerRow.Attributes.Append(boldHeader);
                // Inserting after the last child places the totals row at the end of the table,
                // after any final subtotal row.
                tabell.InsertAfter(headerRow, tabell.LastChild);
                headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                header = xmlDocument.CreateElement("verdi");
                headerCol.AppendChild(header);
                headerRow.AppendChild(headerCol);

                headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                header = xmlDocument.CreateElement("verdi");
                headerCol.AppendChild(header);
                headerRow.AppendChild(headerCol);

                headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                header = xmlDocument.CreateElement("verdi");
                headerCol.AppendChild(header);
                headerRow.AppendChild(headerCol);

                headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                header = xmlDocument.CreateElement("verdi");
                // Same layout as a subtotal row, but the label has no department name.
                header.InnerText = WinTid.MinTid_AkkumulerteResultater_Totalt;
                headerCol.AppendChild(header);
                headerRow.AppendChild(headerCol);


                count = lListe.Count;
                for (int l = 0; l < count; l++)
                {
                    headerCol = xmlDocument.CreateNode(XmlNodeType.Element, "Columns", "");
                    header = xmlDocument.CreateElement("verdi");
                    
                    numericAttribute = xmlDocument.CreateAttribute("numeric");
                    numericAttribute.Value = "1";
                    headerCol.Attributes.Append(numericAttribute);
                    kategoriCargo = lListe[l];
                    kategoriGrunndataCargo = _kategoriListeGrunndata[kategoriCargo.KategoriNr];
                    var value = MapDisplayModus((ExportResultIn)kategoriCargo.ExportResultOption,
                                    (VisningsModusEnum)kategoriGrunndataCargo.KategoriDager);
                    // Uses the grand totals, which are never reset, so each column sums every
                    // employee row across all departments.
                    header.InnerText = value == VisningsModusEnum.Hours ? DataHelper.ConvertDoubleToReportResult(reportCargo.VisDetaljer, excelTimerTotalt[l]) : excelTimerTotalt[l].ToString();
                    headerCol.AppendChild(header);
                    headerRow.AppendChild(headerCol);
                }
            }
            catch (Exception e) 
            {
                Log.TraceCatch(e);
                // Rethrown after logging; the half-built document is not returned.
                throw;
             }
            Log.TraceExit(xmlDocument);
            return xmlDocument;
        }  
    }
}
