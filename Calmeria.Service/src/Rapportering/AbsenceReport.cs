/*
 * Builds an absence report: it reads absence rows for the requested period and employees, fits
 * each row to the report interval, works out totals per absence code, per employee and for the
 * whole report, and renders the result as an XML table. HentRapport drives the sequence. It reads
 * the department-number mode into a field, builds the report cargo from this instance, calls
 * GetAbsenceReportResultsList, and then passes the enriched rows to GenerateAbsenceReportXml.
 * GetAbsenceReportResultsList loads the daily category results once, grouped by position, and
 * walks the absence rows in list order through PopulateReportDataFromLists. That method carries
 * three running sums by ref and flags the rows that close a code group or an employee group. The
 * XML step reads those flags and sums back from the rows, and it takes the report-wide totals from
 * the last row alone.
 */
using Calmeria.Cargo;
using Calmeria.DataAccess;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Sikkerhet;
using wtLicenseManager;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// A report for absence.
    /// </summary>
    [Serializable] //Needed for the report creation
    public class AbsenceReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceReport));
        private readonly ResultatService _resultService;
        /// <summary>
        /// Data access object behind the three database reads in this class: the absence rows, the
        /// daily category results for the report period, and the daily results for one position and
        /// interval.
        /// </summary>
        private readonly RapporteringSqlDB _sqlDb = new RapporteringSqlDB();
        /// <summary>
        /// Set to true by HentRapport when the system value turns on alphanumeric department
        /// numbers. GenerateAbsenceReportXml reads it to print DepartmentNrAlpha instead of
        /// DepartmentNo in the first column, so it has to be set before the XML is generated.
        /// </summary>
        bool _isAlphaNummericDepartment;

        public AbsenceReport()
        {
            Log.TraceEntry();
            this._resultService = new ResultatService();
            // Identifies this instance as the absence report kind through the inherited report
            // type field.
            this._rapportType = RapportTypeEnum.FravaerRapport;
            Log.TraceExit();
        }
        /// <summary>
        /// Builds one table cell as a Columns element wrapping a verdi child that holds the text.
        /// The caller appends the returned cell to a row, so the order of calls decides the column
        /// order.
        /// </summary>
        private XmlNode CreateColumn(XmlDocument doc, string text, bool rightJustified)
        {
            Log.TraceEntry(new object[] { doc, text, rightJustified });
            XmlNode node = doc.CreateElement("Columns");

            XmlNode col = doc.CreateElement("verdi");

            //Right justify
            if (rightJustified)
            {
                // The numeric="1" flag goes on the outer Columns element, not on the verdi child,
                // so anything reading the alignment has to look at the cell element itself.
                XmlAttribute right = doc.CreateAttribute("numeric");
                right.Value = "1";
                if (node.Attributes != null)
                {
                    node.Attributes.Append(right);
                }
            }

            //Insert text
            col.InnerText = text;

            //Append to mother
            node.AppendChild(col);

            Log.TraceExit(node);
            return node;
        }
        /// <summary>
        /// To generate the xml for the absence report
        /// </summary>
        /// <param name="arrCargoList">List of AbsenceReportResultsCargo</param>
        /// <param name="reportCargo">Absence report cargo</param>
        /// <returns>XmlDocumentSerializable</returns>
        private XmlDocumentSerializable GenerateAbsenceReportXml(IList<AbsenceReportResultsCargo> arrCargoList, RapportCargoBase reportCargo)
        {
            Log.TraceEntry(new object[] { arrCargoList, reportCargo });
            var xmlDoc = new XmlDocumentSerializable();
            StringBuilder strBuilder = new StringBuilder();

            // Switches the thread's UI culture to the report's language code so that the WinTid
            // resource strings below resolve in that language. Numbers are formatted with
            // CultureInfo.CurrentCulture, which this line leaves unchanged.
            CultureInfo currentCultureInfo = new CultureInfo(reportCargo.Spraakkode);
            Thread.CurrentThread.CurrentUICulture = currentCultureInfo;
            // Resource strings are read after the culture switch, so they come out in the report
            // language.
            string sHeader = WinTid.Rapporter_Fravaerrapport;

            // Starts from an empty Rapport root. Every part below is inserted before the current
            // first child, so the parts end up in reverse order of insertion.
            xmlDoc.LoadXml("<Rapport></Rapport>");

            XmlElement rapportHeader = xmlDoc.CreateElement("header");
            rapportHeader.InnerText = sHeader;

            if (xmlDoc.DocumentElement != null)
            {
                // The header goes in first and is pushed down by each later insert. Inserting
                // header, generert, periode and Tabell in that order gives the final child order
                // Tabell, periode, generert, header.
                xmlDoc.DocumentElement.InsertBefore(rapportHeader, xmlDoc.DocumentElement.FirstChild);

                rapportHeader = xmlDoc.CreateElement("generert");
                // The generated-on line is stamped with today's date from TimeProvider, not with a
                // date from the report cargo.
                rapportHeader.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(TimeProvider.CurrentTime.Today());  //Skriver ut gjeldende dato

                if (xmlDoc.DocumentElement != null)
                {
                    xmlDoc.DocumentElement.InsertBefore(rapportHeader, xmlDoc.DocumentElement.FirstChild);

                    rapportHeader = xmlDoc.CreateElement("periode");
                    // The period line is the interval start and end as short date strings joined
                    // by a hyphen.
                    rapportHeader.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(reportCargo.DateTimeInterval.Start) + "-"
                            + DataHelper.ConvertToShortDateString(reportCargo.DateTimeInterval.End);

                    if (xmlDoc.DocumentElement != null)
                    {
                        xmlDoc.DocumentElement.InsertBefore(rapportHeader, xmlDoc.DocumentElement.FirstChild);

                        // The table is inserted last and so becomes the first child of the root.
                        // Every row below is appended to it.
                        var xmlTable = xmlDoc.CreateNode(XmlNodeType.Element, "Tabell", "");
                        if (xmlDoc.DocumentElement != null)
                        {
                            xmlDoc.DocumentElement.InsertBefore(xmlTable, xmlDoc.DocumentElement.FirstChild);
                        }

                        // The column-title row carries bold="1", the same marker used later for
                        // the summary rows.
                        var xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
                        XmlAttribute newAttribute = xmlDoc.CreateAttribute("bold");
                        newAttribute.Value = "1";
                        if (xmlRow.Attributes != null)
                        {
                            xmlRow.Attributes.Append(newAttribute);

                            xmlTable.AppendChild(xmlRow);

                            // The first ten titles describe the figures clipped to the report
                            // interval: department number, department, employee number, employee,
                            // absence name, from, to, hours, days and total days.
                            XmlNode xmlColNode = CreateColumn(xmlDoc, WinTid.AvdelingFormAvdelingNr, true);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.WinTid_Generell_Avdeling, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.WinTid_Generell_Ansattnr, true);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.WinTid_Generell_Ansatt, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.MinTid_RedigerDag_lblFravaersNavn, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.MinTid_Fravaersplan_tblcellfomDato, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.MinTid_Fravaersplan_tblcelltomDato, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.WinTid_Generell_Timer, true);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.WinTid_Generell_Dager, true);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.AbsenceReportTotalDays, true);
                            xmlRow.AppendChild(xmlColNode);

                            // Header columns for the whole absence start here

                            xmlColNode = CreateColumn(xmlDoc, "      ", true);
                            // A blank spacer cell becomes column eleven and separates the
                            // in-period columns from the five whole-absence columns that follow.
                            // Data rows add the same spacer, so both parts line up under their
                            // titles.
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.AbsenceReportFromDateTotal, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.AbsenceReportToDateTotal, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.AbsenceReportHoursTotal, true);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.AbsenceReportDaysTotal, true);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.AbsenceReportTotalDaysAll, true);
                            xmlRow.AppendChild(xmlColNode);


                            // Each input row gives one data row of sixteen cells. It may be
                            // followed by a bold absence-code sum row and then a bold employee sum
                            // row, depending on the flags that PopulateReportDataFromLists set.
                            foreach (var xmlRowData in arrCargoList)
                            {
                                xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
                                xmlTable.AppendChild(xmlRow);

                                // The department column shows the alphanumeric number or the
                                // culture-formatted numeric one, depending on the flag that
                                // HentRapport set.
                                xmlColNode = CreateColumn(xmlDoc, _isAlphaNummericDepartment ? xmlRowData.DepartmentNrAlpha : xmlRowData.DepartmentNo.ToString(CultureInfo.CurrentCulture), true);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, xmlRowData.DepartmentName, false);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, xmlRowData.ExternalEmployeeId.ToString(CultureInfo.CurrentCulture), false);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, xmlRowData.EmployeeName, false);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceCodeName, false);
                                xmlRow.AppendChild(xmlColNode);

                                // These are the dates already clipped to the report interval. The
                                // unclipped dates appear in columns twelve and thirteen.
                                xmlColNode = CreateColumn(xmlDoc, DataHelper.ConvertToShortDateString(xmlRowData.FravaerFraDato), false);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, DataHelper.ConvertToShortDateString(xmlRowData.FravaerTilDato), false);
                                xmlRow.AppendChild(xmlColNode);

                                // In-period hours are passed through
                                // DataHelper.Konverter100Til60deler before printing. The same call
                                // formats every hour cell in this table.
                                xmlColNode = CreateColumn(xmlDoc, DataHelper.Konverter100Til60deler(xmlRowData.AbsenceHours), true);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceDays.ToString(CultureInfo.CurrentCulture), true);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceDaysTotal.ToString(CultureInfo.CurrentCulture), true);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, "      ", true);
                                xmlRow.AppendChild(xmlColNode);

                                // The full start date is printed only when the absence began
                                // before the report start. For example, with a report starting 1
                                // March, an absence from 20 February shows 20 February here, while
                                // one from 5 March leaves the cell empty.
                                xmlColNode = CreateColumn(xmlDoc, xmlRowData.FromDateAll >= reportCargo.DateTimeInterval.Start ? string.Empty : DataHelper.ConvertToShortDateString(xmlRowData.FromDateAll), false);
                                xmlRow.AppendChild(xmlColNode);

                                // Likewise, the full end date is shown only when the absence runs
                                // past the report end.
                                xmlColNode = CreateColumn(xmlDoc, xmlRowData.ToDateAll <= reportCargo.DateTimeInterval.End ? string.Empty : DataHelper.ConvertToShortDateString(xmlRowData.ToDateAll), false);
                                xmlRow.AppendChild(xmlColNode);
                                // The hours are compared with a small tolerance because they are
                                // doubles. If the whole-absence hours equal the in-period hours,
                                // the cell is left empty and left-aligned, so only differing
                                // figures are shown.
                                if (Math.Abs(xmlRowData.AbsenceHoursAll - xmlRowData.AbsenceHours) < 0.00001)  //Checks to see if absencehours is different from absencehoursall
                                {
                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                }
                                else
                                {
                                    xmlColNode = CreateColumn(xmlDoc, DataHelper.Konverter100Til60deler(xmlRowData.AbsenceHoursAll), true);
                                }
                                xmlRow.AppendChild(xmlColNode);

                                // The same tolerance test applies to days: the whole-absence days
                                // are shown only when they differ from the in-period days.
                                if (Math.Abs(xmlRowData.AbsenceDaysAll - xmlRowData.AbsenceDays) < 0.00001)
                                {
                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);
                                }
                                else
                                {
                                    xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceDaysAll.ToString(CultureInfo.CurrentCulture), true);
                                    xmlRow.AppendChild(xmlColNode);
                                }

                                // Total days use an exact comparison. The cell is empty when the
                                // whole absence and the in-period part cover the same number of
                                // days.
                                if (xmlRowData.AbsenceDaysTotal == xmlRowData.AbsenceDaysTotalAll)
                                {
                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);
                                }
                                else
                                {
                                    xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceDaysTotalAll.ToString(CultureInfo.CurrentCulture), true);
                                    xmlRow.AppendChild(xmlColNode);
                                }

                                #region if (xmlRowData.CountTotalAbsenceCodes)

                                // The absence-code sum row has sixteen cells: an empty cell, the
                                // label, five empty cells, the three sums under the hours, days
                                // and total-days titles, and six empty cells. This keeps it
                                // aligned with the data rows.
                                if (xmlRowData.CountTotalAbsenceCodes)
                                {
                                    xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
                                    newAttribute = xmlDoc.CreateAttribute("bold");
                                    newAttribute.Value = "1";
                                    if (xmlRow.Attributes != null)
                                    {
                                        xmlRow.Attributes.Append(newAttribute);
                                    }
                                    xmlTable.AppendChild(xmlRow);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, WinTid.AbsenceReportAbsenceSum, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    // The code group's hour sum sits in column eight, under the
                                    // in-period hours title.
                                    xmlColNode = CreateColumn(xmlDoc, DataHelper.Konverter100Til60deler(xmlRowData.AbsenceHoursSummaryAbsence), true);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceDaysSummaryAbsence.ToString(CultureInfo.CurrentCulture), true);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceDaysTotalSummaryAbsence.ToString(CultureInfo.CurrentCulture), true);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);
                                }
                                #endregion

                                #region if (xmlRowData.CountTotalEmployee)

                                // When both flags are set, the employee sum row comes after the
                                // code sum row, because this block runs second. Its layout matches
                                // the code sum row.
                                if (xmlRowData.CountTotalEmployee)
                                {
                                    xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
                                    newAttribute = xmlDoc.CreateAttribute("bold");
                                    newAttribute.Value = "1";
                                    if (xmlRow.Attributes != null)
                                    {
                                        xmlRow.Attributes.Append(newAttribute);
                                    }
                                    xmlTable.AppendChild(xmlRow);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    // The label is the localized employee-total text followed by a
                                    // space and the employee name, built in the shared
                                    // StringBuilder.
                                    strBuilder.Append(WinTid.AbsenceReportEmployeeTotal);
                                    strBuilder.Append(" ");
                                    strBuilder.Append(xmlRowData.EmployeeName);

                                    xmlColNode = CreateColumn(xmlDoc, strBuilder.ToString(), false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, DataHelper.Konverter100Til60deler(xmlRowData.AbsenceHoursSummaryEmployee), true);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceDaysSummaryEmployee.ToString(CultureInfo.CurrentCulture), true);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, xmlRowData.AbsenceDaysTotalSummaryEmployee.ToString(CultureInfo.CurrentCulture), true);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                                    xmlRow.AppendChild(xmlColNode);

                                    // Clears the builder so that the next employee's label does
                                    // not carry on from this one's text.
                                    strBuilder.Remove(0, strBuilder.Length);
                                }
                                #endregion
                            }

                            //Totalt:
                            xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
                            // The closing bold row holds the whole-report totals, with Totalt in
                            // the second column.
                            newAttribute = xmlDoc.CreateAttribute("bold");
                            newAttribute.Value = "1";
                            if (xmlRow.Attributes != null)
                            {
                                xmlRow.Attributes.Append(newAttribute);
                            }
                            xmlTable.AppendChild(xmlRow);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, WinTid.Totalt, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            // The three report sums exist only on the last list row, so they are
                            // read from there. With an empty list these cells are not written, and
                            // the row then has thirteen cells instead of sixteen.
                            if (arrCargoList.Count > 0)
                            {
                                // PopulateReportDataFromLists fills AbsenceHoursSummaryReport and
                                // the two day totals only on the final row, which is why index
                                // Count - 1 is used.
                                xmlColNode = CreateColumn(xmlDoc, DataHelper.Konverter100Til60deler(arrCargoList[arrCargoList.Count - 1].AbsenceHoursSummaryReport), true);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, arrCargoList[arrCargoList.Count - 1].AbsenceDaysSummaryReport.ToString(CultureInfo.CurrentCulture), true);
                                xmlRow.AppendChild(xmlColNode);

                                xmlColNode = CreateColumn(xmlDoc, arrCargoList[arrCargoList.Count - 1].AbsenceDaysTotalSummaryReport.ToString(CultureInfo.CurrentCulture), true);
                                xmlRow.AppendChild(xmlColNode);
                            }


                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);

                            xmlColNode = CreateColumn(xmlDoc, string.Empty, false);
                            xmlRow.AppendChild(xmlColNode);
                        }
                    }
                }
            }
            // The returned document holds the root with Tabell, periode, generert and header in
            // that order.
            Log.TraceExit(xmlDoc);
            return xmlDoc;
        }

        /// <summary>
        /// Creates a report of type AbsenceReport. Used by the Report service (SvcService.exe).
        /// </summary>
        /// <param name="transaction">
        /// A transaction may used by the report &lt;seealso cref="ITransactionHelper"/>.
        /// </param>
        /// <returns>An xml document serialized to string</returns>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            // The steps run in a fixed order: the department mode must be set before the XML is
            // built, and the rows must be enriched before they are rendered.
            Log.TraceEntry();

            GrunndataService grService = new GrunndataService();
            // Reads the system setting for alphanumeric department numbers inside the caller's
            // transaction.
            string departmentStr = grService.HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa, transaction);
            // Any value other than null, an empty string or "0" turns on the alphanumeric mode.
            // For example, "1" turns it on, while "0" keeps the numeric department number.
            if (!String.IsNullOrEmpty(departmentStr) && departmentStr != "0")
            {
                _isAlphaNummericDepartment = true;
            }

            // The cargo carries the interval, language code, employee list and absence code list
            // that the queries and the XML use. It is built from this report instance's own
            // settings.
            AbsenceReportCargo reportCargo = RapportAssembler.CreateAbsenceReportCargo(this);

            //Get data from database...
            IList<AbsenceReportResultsCargo> arrCargoList = GetAbsenceReportResultsList(reportCargo, transaction);

            //Generate xml document...
            XmlDocumentSerializable xmlDoc = GenerateAbsenceReportXml(arrCargoList, reportCargo);

            Log.TraceExit(xmlDoc);
            // The report is returned as a single document wrapped in a list.
            return new List<XmlDocumentSerializable>() { xmlDoc };
        }
        
        /// <summary>
        /// Aquires list of report data from data base, for Absence report
        /// </summary>
        /// <param name="reportCargo">AbsenceReportCargo</param>
        /// <param name="t">A transaction &lt;seealso cref="ITransactionHelper"/>. </param>
        /// <returns>List of AbsenceReportResultsCargo</returns>
        [Log]
        public List<AbsenceReportResultsCargo> GetAbsenceReportResultsList(AbsenceReportCargo reportCargo, ITransactionHelper t)
        {
            #region Result list from database
            // The raw absence rows from the database. The code below changes them in place and
            // returns this same list.
            List<AbsenceReportResultsCargo> arrCargoList = _sqlDb.ListAbsenceReport(reportCargo, t);
            #endregion

            //Create lookup table
            Dictionary<int, List<AbsenceReportResultsCargo>> reportResultsGroupedByEmployee = arrCargoList.GroupBy(x => x.EmployeeId).ToDictionary(x => x.Key, x => x.Select(y => y).ToList());

            // Absence code keys are shifted by 1000 to match the category numbers in the daily
            // result rows. The same shift is used later when KategoriNr is compared, so absence
            // code 5 matches category 1005.
            List<int> absenceProjectNrs = new List<int>(reportCargo.AbsenceCodesList.Select(x => x.Key + 1000));
            // Collects the position id of every employee in the cargo, so that daily results are
            // fetched for all selected positions in one query.
            List<long> listPositionIds = new List<long>(reportCargo.EmployeeList.Values.Select(x => x.PositionId));
            // Daily results for the report interval, restricted to the absence categories and the
            // listed positions, keyed by AnsattNr. The lookups in this class pass PositionId as
            // the key, so the two must hold matching values.
            Dictionary<long, List<DagligResultatTabellCargo>> positionResultsReportPeriod = _sqlDb.ResultsForCategories(absenceProjectNrs, reportCargo.DateTimeInterval, listPositionIds, t).GroupBy(x => x.AnsattNr, x => x).ToDictionary(x => x.Key, x => x.Select(y => y).ToList());
            
            //Set report summary variables
            double employeeSummarizedHours = 0;
            // Running sums shared across loop iterations through ref. Each one is reset to 0 at
            // the row that closes its group, except the report sum, which keeps growing to the
            // end.
            double absenceSummarizedHours = 0;
            double reportSummarizedHours = 0;

            //Iterate the result from the database to help align data to report interval
            for (int i = 0; i < arrCargoList.Count; i++)
            {
                // The rows must be processed in list order. Each call compares its row with the
                // next one to decide group ends. The last call relies on every earlier row having
                // its dates clipped already.
                PopulateReportDataFromLists(i, arrCargoList, reportCargo, positionResultsReportPeriod, reportResultsGroupedByEmployee, t, ref absenceSummarizedHours, ref employeeSummarizedHours, ref reportSummarizedHours);
            }

            // The returned list is the same list that came from the database, now with clipped
            // dates, in-period amounts, flags and sums filled in.
            return arrCargoList;
        }

        /// <summary>
        /// Populates the data for report from a list source
        /// </summary>
        /// <param name="i">Integer used for the loop to find specific values in list</param>
        /// <param name="arrCargoList">List of data from db</param>
        /// <param name="reportCargo">Cargo for parameters</param>
        /// <param name="positionResultsReportPeriod">Dictionary with PositionId and list of results</param>
        /// <param name="reportResultsGroupedByEmployee">Dictionary with employeeid and list of results</param>
        /// <param name="t">Transaction</param>
        /// <param name="absenceSummarizedHours">Sum of absence hours</param>
        /// <param name="employeeSummarizedHours">Sum of employee absence hours</param>
        /// <param name="reportSummarizedHours">Sum of report absence hours</param>
        private void PopulateReportDataFromLists(int i, List<AbsenceReportResultsCargo> arrCargoList, AbsenceReportCargo reportCargo, Dictionary<long, List<DagligResultatTabellCargo>> positionResultsReportPeriod, Dictionary<int, List<AbsenceReportResultsCargo>> reportResultsGroupedByEmployee, ITransactionHelper t, ref double absenceSummarizedHours, ref double employeeSummarizedHours, ref double reportSummarizedHours)
        {
            // Everything below writes back into the row at index i.
            var results = arrCargoList[i];
            // The original days are cleaned before they are copied into AbsenceDaysAll and
            // possibly into AbsenceDays.
            SanitizeAbsenceResults(results);
            // Keeps the unclipped dates before they are clipped below. The XML compares these with
            // the interval to decide whether to print them.
            results.FromDateAll = results.FravaerFraDato;
            results.ToDateAll = results.FravaerTilDato;

            // The whole-absence amounts are taken from the original values, before any in-period
            // adjustment.
            results.AbsenceHoursAll = results.AbsenceHoursOriginal;
            results.AbsenceDaysAll = results.AbsenceDaysOriginal;
            results.AbsenceDaysTotalAll = results.AbsenceDaysTotalOriginal;

            // Clips the dates to the report interval. With a report from 1 to 31 March and an
            // absence from 20 February to 10 March, FravaerFraDato becomes 1 March and FromDateAll
            // stays 20 February.
            if (reportCargo.DateTimeInterval.Start > results.FravaerFraDato)
            {
                results.FravaerFraDato = reportCargo.DateTimeInterval.Start;
            }
            if (reportCargo.DateTimeInterval.End < results.FravaerTilDato)
            {
                results.FravaerTilDato = reportCargo.DateTimeInterval.End;
            }

            // This test uses the unclipped dates. An absence lying entirely inside the interval
            // keeps its original amounts, and any other absence gets its in-period part worked out
            // from daily results.
            if (results.FromDateAll >= reportCargo.DateTimeInterval.Start && results.ToDateAll <= reportCargo.DateTimeInterval.End)
            {
                results.AbsenceHours = results.AbsenceHoursOriginal;
                results.AbsenceDays = results.AbsenceDaysOriginal;
                results.AbsenceDaysTotal = results.AbsenceDaysTotalOriginal;
            }
            else
            {
                // This if for absence that exist all or some of the absence outside report period
                AddDataForAbsenceOutsideReportInterval(results, reportCargo, positionResultsReportPeriod, t);
            }

            // The in-period hours go into all three sums, so the code, employee and report totals
            // are all built from clipped figures.
            employeeSummarizedHours += results.AbsenceHours; //To collect all hours for the whole employee
            absenceSummarizedHours += results.AbsenceHours; //To collect all the absence for one employee
            reportSummarizedHours += results.AbsenceHours;  //To collect all the absence for the report for this report interval

            // Group ends are found by looking at the next row, so rows of one employee and one
            // code must be adjacent. For rows (E1,A), (E1,A), (E1,B), (E2,B): row 0 gets no flag,
            // row 1 closes code A, row 2 closes code B and E1, and row 3 closes both as the last
            // row.
            if (i < arrCargoList.Count - 1) //To sum together all absence for one as long as they are groupes together in the list, next if is to prevent using reportresults on employees in the same department that may be missing reportresults
            {
                if (results.AbsenceCodeNo != arrCargoList[i + 1].AbsenceCodeNo)
                {
                    results.CountTotalAbsenceCodes = true;
                }

                if (results.EmployeeId != arrCargoList[i + 1].EmployeeId) //To sum together employees that is in the same department
                {
                    results.CountTotalEmployee = true;
                    // A change of employee also closes the code group, even when the next row has
                    // the same absence code.
                    results.CountTotalAbsenceCodes = true;
                }
            }
            else //For the last absence it checks the cargo list again since one employee may have more then one absence code it does not appear on the last row
            {
                // The last row closes every group and also receives the whole-report totals that
                // the XML reads from it.
                results.CountTotalAbsenceCodes = true;
                results.CountTotalEmployee = true;
                // The report hour sum has been accumulated over all rows by this point.
                results.AbsenceHoursSummaryReport = reportSummarizedHours;

                var flatRowCargoList = positionResultsReportPeriod.Values.SelectMany(x => x);
                // Report days are accumulated over every daily result loaded for the period,
                // across all positions.
                results.AbsenceDaysSummaryReport = AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(flatRowCargoList, VisningsModusEnum.Days);

                // By this point every row's dates are clipped, so the periods are built from
                // in-interval dates. The total is the sum of the inclusive day lengths of the
                // periods the helper returns.
                IEnumerable<DateTimeInterval> listOfAbsenceIntervals = AbsenceCheckHelper.ListAbsencePeriodsWithinLimits(arrCargoList.Select(x => new DateTimeInterval(x.FravaerFraDato, x.FravaerTilDato)), reportCargo.DateTimeInterval);
                results.AbsenceDaysTotalSummaryReport = listOfAbsenceIntervals.Sum(x => x.DurationDaysIncludingStartAndEnd);
            }

            // Both lookups are lazy, so rows that close no group skip them. The row-result list
            // reuses the employee list once it has been evaluated. An employee missing from the
            // dictionary gives an empty list.
            var employeeResults = new Lazy<List<AbsenceReportResultsCargo>>(() => reportResultsGroupedByEmployee.TryGetValue(results.EmployeeId, out var value) ? value : new List<AbsenceReportResultsCargo>());

            var employeeRowCargoList = new Lazy<IEnumerable<DagligResultatTabellCargo>>(() =>
            {
                var list = new List<DagligResultatTabellCargo>();
                // An employee's rows may refer to more than one position, so the daily results of
                // every distinct position are combined.
                foreach (var positionId in employeeResults.Value.Select(y => y.PositionId).Distinct())
                {
                    if (positionResultsReportPeriod.TryGetValue(positionId, out var positionResults))
                    {
                        list.AddRange(positionResults);
                    }
                }
                
                return list;
            });

            if (results.CountTotalAbsenceCodes) //To sum total absence hours for each absence, to each employee inside this department
            {
                // Takes the hours gathered since the last code break, then resets them for the
                // next code group.
                results.AbsenceHoursSummaryAbsence = absenceSummarizedHours;
                absenceSummarizedHours = 0;
                // Keeps only the employee's daily results in this code's category, using the same
                // +1000 shift.
                var absenceRowCargoList = employeeRowCargoList.Value.Where(x => x.KategoriNr == results.AbsenceCodeNo + 1000);
                results.AbsenceDaysSummaryAbsence = AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(absenceRowCargoList, VisningsModusEnum.Days);

                var absenceResults = employeeResults.Value.Where(x => x.AbsenceCodeNo == results.AbsenceCodeNo);
                // Days total for the code comes from the clipped intervals of all the employee's
                // rows with this code, limited to the report interval.
                results.AbsenceDaysTotalSummaryAbsence = AbsenceCheckHelper.GetAbsencePeriodsDuration(absenceResults.Select(x => new DateTimeInterval(x.FravaerFraDato, x.FravaerTilDato)), reportCargo.DateTimeInterval);
            }

            if (results.CountTotalEmployee) //To sum total absence hours for each employee inside this department
            {
                // Takes the hours gathered since the last employee break, then resets them for the
                // next employee.
                results.AbsenceHoursSummaryEmployee = employeeSummarizedHours;
                employeeSummarizedHours = 0;

                // The employee's days come from the daily results of all the employee's positions,
                // across all categories that were loaded.
                results.AbsenceDaysSummaryEmployee = AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(employeeRowCargoList.Value, VisningsModusEnum.Days);
                results.AbsenceDaysTotalSummaryEmployee = AbsenceCheckHelper.GetAbsencePeriodsDuration(employeeResults.Value.Select(x => new DateTimeInterval(x.FravaerFraDato, x.FravaerTilDato)), reportCargo.DateTimeInterval);
            }
        }

        /// <summary>
        /// Calculates hours and days for absence if it is outside report interval
        /// </summary>
        /// <param name="results">One AbsenceReportResultsCargo</param>
        /// <param name="reportCargo">Main cargo</param>
        /// <param name="positionResultsReportPeriod">Dictionary with PositionId and list of results</param>
        /// <param name="t">Transaction</param>
        private void AddDataForAbsenceOutsideReportInterval(AbsenceReportResultsCargo results, AbsenceReportCargo reportCargo, Dictionary<long, List<DagligResultatTabellCargo>> positionResultsReportPeriod, ITransactionHelper t)
        {
            // Counts the whole days of the absence that fall outside the interval, using
            // TimeSpan.Days on each side. With a report from 10 to 31 March and an absence from 5
            // March to 3 April, that gives 5 + 3 = 8 days.
            int days = 0;
            if (results.FromDateAll < reportCargo.DateTimeInterval.Start)
            {
                TimeSpan dff = reportCargo.DateTimeInterval.Start - results.FromDateAll;
                days = dff.Days;
            }

            if (reportCargo.DateTimeInterval.End < results.ToDateAll)
            {
                TimeSpan dff = results.ToDateAll - reportCargo.DateTimeInterval.End;
                days += dff.Days;
            }

            // Fetches the daily results inside the clipped interval for this row's position and
            // category.
            var dayDataForResult = GetDayDataForResultWithAbsenceOutsideReportInterval(results, reportCargo, positionResultsReportPeriod, t);


            foreach (DagligResultatTabellCargo dayDataForAbsenceCode in dayDataForResult)
            {
                // The daily hours and days are added to AbsenceHours and AbsenceDays as they
                // already stand on the row. With no daily results both stay unchanged.
                results.AbsenceHours += dayDataForAbsenceCode.KorrigertResultat;
                results.AbsenceDays += dayDataForAbsenceCode.KorrigertResultatDager;
            }

            // Subtracts the days outside the interval from the original total. In the example
            // above, 30 original days minus 8 gives 22, the inclusive count from 10 to 31 March.
            results.AbsenceDaysTotal = results.AbsenceDaysTotalOriginal - days;
        }

        /// <summary>
        /// Finds the specified absence inside the report interval
        /// </summary>
        /// <param name="results">One AbsenceReportResultsCargo</param>
        /// <param name="reportCargo">Main cargo</param>
        /// <param name="positionResultsReportPeriod">Dictionary with PositionId and list of results</param>
        /// <param name="t">Transaction</param>
        /// <returns>List of DagligResultatTabellCargo</returns>
        private List<DagligResultatTabellCargo> GetDayDataForResultWithAbsenceOutsideReportInterval(AbsenceReportResultsCargo results, AbsenceReportCargo reportCargo, Dictionary<long, List<DagligResultatTabellCargo>> positionResultsReportPeriod, ITransactionHelper t)
        {
            // This test uses the dates as they are on the row when it is called. From
            // PopulateReportDataFromLists they have already been clipped to the interval.
            bool isIntervalInsideReport = (results.FravaerFraDato >= reportCargo.DateTimeInterval.Start && results.FravaerTilDato <= reportCargo.DateTimeInterval.End);

            List<DagligResultatTabellCargo> dayDataForAbsenceCode = new List<DagligResultatTabellCargo>();

            // Maps the absence code to its daily result category, so code 5 is looked up as 1005.
            int expectedCategoryNr = results.AbsenceCodeNo + 1000;
            
            // Inside the interval, the daily results already loaded for the period are filtered in
            // memory. Otherwise the results are read from the database for the row's position, its
            // clipped dates and the category.
            if (isIntervalInsideReport)
            {
                // Not using sqlcalls with db because the needed data is already loaded in report.
                if (!positionResultsReportPeriod.TryGetValue(results.PositionId, out var list))
                {
                    // A position with no loaded results gives an empty list, which leaves the
                    // row's amounts unchanged.
                    return dayDataForAbsenceCode;
                }
                var absenceInterval = new DateTimeInterval(results.FravaerFraDato, results.FravaerTilDato);
                // Keeps only rows with JobbNr 0, this absence category, and a date inside the
                // clipped absence interval, both ends included.
                dayDataForAbsenceCode = list.Where(x => x.JobbNr == 0 && x.KategoriNr == expectedCategoryNr && DateTimeHelper.DateExistsInsideIntervalInclusive(absenceInterval, x.Dato)).ToList();
            }
            else
            {
                //This gets daydata ONLY for the time the absencecode was valid.
                dayDataForAbsenceCode = _sqlDb.GetAbsenceReportResultsInIntervalDay(results.PositionId, results.FravaerFraDato, results.FravaerTilDato, expectedCategoryNr, t);
            }
            return dayDataForAbsenceCode;
        }

        /// <summary>
        /// Depending on the report results, different parts of the code may behave differently.
        /// </summary>
        /// <param name="results">One AbsenceReportResultsCargo</param>
        private static void SanitizeAbsenceResults(AbsenceReportResultsCargo results)
        {
            // A stored value equal to double.MinValue, within tolerance, is replaced by 0 before
            // it is copied into AbsenceDaysAll and AbsenceDays. Any other value is kept as it is.
            results.AbsenceDaysOriginal = results.AbsenceDaysOriginal.IsEqualToWithinTolerance(double.MinValue) ? 0 : results.AbsenceDaysOriginal;
        }
    }
}
