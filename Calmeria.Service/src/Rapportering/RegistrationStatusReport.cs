/*
 * Builds an XML report of each employee's latest registration status for the report day, marking
 * who is in, out or absent, with counts per department and for the whole report. HentRapport picks
 * status codes from ShowIn and ShowOut, loads registrations and that day's planned absences into
 * fields, and flags where each department ends when sorting by department. It then calls
 * GenerateRegistrationStatusReportXml, which reads those fields. The generator writes a bold
 * header row, one row per kept registration, a count row after each flagged department end and a
 * final total row. How many trailing columns a row gets depends on ShowIn and ShowOut, so header,
 * data and summary rows must all add the same number of cells for the table to line up.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;

#endregion

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// Keeps query results in private fields between HentRapport and the XML generator, so
    /// HentRapport must load them before the generator runs; each call overwrites them.
    /// </summary>
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - Unsure if transactions are necessary")]
    internal class RegistrationStatusReport : RapportBase
    {
        private readonly RapporteringSqlDB _reportSqlDb;
        /// <summary>
        /// Registrations returned for the chosen status codes, in the order the query gives for
        /// Sortering; MarkSummaryGroups sets IsDepartmentSummary on these entries in place.
        /// </summary>
        private List<RegistrationsStatusReportResultsCargo> _resultList;
        /// <summary>
        /// Planned absences for the covered employees on _currentDate, searched by position id for
        /// out and absent rows.
        /// </summary>
        private List<FravaersPlanCargo> _plannedAbsences;
        /// <summary>
        /// Fixed once per HentRapport call, so both queries and the printed date use the same day
        /// even if the run crosses midnight.
        /// </summary>
        private DateTime _currentDate;

        public List<int> SelectedDepartments { get; set; }
        /// <summary>
        /// Passed to both queries, and also used to find one employee's assignment for the per-row
        /// absence query in the generator.
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList EmployeeList { get; set; }
        /// <summary>
        /// Together with ShowOut, decides which status codes are queried, which columns appear and
        /// which counts the summary rows print.
        /// </summary>
        public bool ShowIn { get; set; }
        public bool ShowOut { get; set; }
        /// <summary>
        /// Only Kryss changes the output, selecting a "v" mark instead of a check mark.
        /// </summary>
        public RapportVisningEnum ReportFormat { get; set; }

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(RegistrationStatusReport));

        public RegistrationStatusReport()
        {
            _reportSqlDb = new RapporteringSqlDB();
        }

        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();

            // Runs before report generation, which builds its CultureInfo from Spraakkode.
            SettSpraakkode();
            var docs = new List<XmlDocumentSerializable>();
            _currentDate = DateTime.Today;

            try
            {
                // With neither flag set the list stays empty and is still passed to the query.
                var statusCode = new List<string>();

                // In-codes and out-codes are added independently, so with both flags all seven
                // codes are requested.
                if (ShowIn)
                {
                    statusCode.Add("B1");
                    statusCode.Add("B4");
                    statusCode.Add("FE");
                    statusCode.Add("KS");
                }
                if (ShowOut)
                {
                    statusCode.Add("B2");
                    statusCode.Add("B5");
                    statusCode.Add("B3");
                }

                _resultList = _reportSqlDb.GetRegistrationStatusReport(EmployeeList, statusCode, _currentDate, Sortering, transaction);

                // Summary flags are only computed here for department sorting; with any other
                // sorting the rows keep whatever IsDepartmentSummary value the query gave them.
                if (Sortering == SorteringTypeEnum.Avdeling)
                    MarkSummaryGroups();

                // Loaded after the registrations; the generator matches these against each
                // registration's PositionId.
                _plannedAbsences = _reportSqlDb.ListPlannedAbsenceOnCurrentDate(EmployeeList, _currentDate, transaction);

                var report = GenerateRegistrationStatusReportXml();

                docs.Add(report);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // Rethrows after logging so the caller still receives the original exception.
                throw;
            }
            finally
            {
                Log.TraceExit(docs);
            }

            return docs;
        }

        private XmlDocumentSerializable GenerateRegistrationStatusReportXml()
        {
            Log.TraceEntry();

            var mark = ReportFormat == RapportVisningEnum.Kryss ? "v" : "✔";
            var doc = new XmlDocumentSerializable();
            var grunndataService = new GrunndataService();
            // The system value arrives as text; when it parses as an integer, Int2bool turns it
            // into the choice between alphanumeric and numeric department ids, and text that does
            // not parse leaves numeric ids.
            var strDepartmentIdAlpha = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa);
            IdOgStrengListe absenceCode = grunndataService.ListKoder(KodeTypeEnum.Fravaerskode);
            var deptIdAlpha = false;

            // Per-department counters, reset after each department count row; the plain sums below
            // run across the whole report and feed the total row.
            var summarySumIn = 0;
            var summarySumOut = 0;
            var summarySumAbsent = 0;

            var sumIn = 0;
            var sumOut = 0;
            var sumAbsent = 0;

            int number;
            if (Int32.TryParse(strDepartmentIdAlpha, out number))
                deptIdAlpha = DataHelper.Int2bool(number);

            var ci = new CultureInfo(Spraakkode);
            // Sets the UI culture of the current thread, and it stays set after this method
            // returns; lookups below that depend on the UI culture use this language.
            Thread.CurrentThread.CurrentUICulture = ci;

            doc.LoadXml("<Rapport></Rapport>");

            try
            {
                // Each of the four elements here is inserted before the current first child, so
                // their final order is reversed: Tabell, periode, generert, header.
                XmlElement el = doc.CreateElement("header");
                el.InnerText = WinTid.RegistrationStatusReport;
                doc.DocumentElement.InsertBefore(el, doc.DocumentElement.FirstChild);

                el = doc.CreateElement("generert");
                el.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
                doc.DocumentElement.InsertBefore(el, doc.DocumentElement.FirstChild);

                el = doc.CreateElement("periode");
                el.InnerText = WinTid.WinTid_Generell_Dato + " " + DataHelper.ConvertToShortDateString(_currentDate);
                doc.DocumentElement.InsertBefore(el, doc.DocumentElement.FirstChild);

                XmlNode table = doc.CreateNode(XmlNodeType.Element, "Tabell", "");
                doc.DocumentElement.InsertBefore(table, doc.DocumentElement.FirstChild);

                // Bold header row with six fixed columns, then one more for ShowIn and three more
                // for ShowOut; data and summary rows add matching cell counts.
                XmlNode rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
                XmlAttribute att = doc.CreateAttribute("bold");
                att.Value = "1";
                rowNode.Attributes.Append(att);
                table.AppendChild(rowNode);

                XmlNode colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");

                el = doc.CreateElement("verdi");
                el.InnerText = WinTid.AvdelingFormAvdelingNr;
                colNode.AppendChild(el);
                rowNode.AppendChild(colNode);

                colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = doc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_Avdeling;
                colNode.AppendChild(el);
                rowNode.AppendChild(colNode);

                colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = doc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_Ansattnr;
                colNode.AppendChild(el);
                rowNode.AppendChild(colNode);

                colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = doc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_Ansatt;
                colNode.AppendChild(el);
                rowNode.AppendChild(colNode);

                colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = doc.CreateElement("verdi");
                el.InnerText = WinTid.RegistrationStatusReportLatestRegistration;
                colNode.AppendChild(el);
                rowNode.AppendChild(colNode);

                colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = doc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_Tid;
                colNode.AppendChild(el);
                rowNode.AppendChild(colNode);

                if (ShowIn)
                {
                    colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                    el = doc.CreateElement("verdi");
                    el.InnerText = WinTid.Mobil_Generell_ErInne;
                    colNode.AppendChild(el);
                    rowNode.AppendChild(colNode);
                }

                if (ShowOut)
                {
                    colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                    el = doc.CreateElement("verdi");
                    el.InnerText = WinTid.Mobil_Generell_ErUte;
                    colNode.AppendChild(el);
                    rowNode.AppendChild(colNode);

                    colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                    el = doc.CreateElement("verdi");
                    el.InnerText = WinTid.WinTid_Generell_Fravaer;
                    colNode.AppendChild(el);
                    rowNode.AppendChild(colNode);

                    colNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                    el = doc.CreateElement("verdi");
                    // This third ShowOut column holds the return date written by
                    // WriteReturnDateForAbsence.
                    el.InnerText = WinTid.MinTid_Fravaersplan_tblcelltomDato;
                    colNode.AppendChild(el);
                    rowNode.AppendChild(colNode);
                }

                foreach (RegistrationsStatusReportResultsCargo registration in _resultList)
                {
                    // With both flags set the fourth clause lets every row through; otherwise a
                    // row passes if its state is shown or it is flagged as a department end, so a
                    // department's count row is never skipped, though the flagged employee row is
                    // then written as well.
                    if ((registration.In && ShowIn) || (registration.Out && ShowOut) || (registration.Absent && ShowOut) || ((ShowIn && ShowOut) || registration.IsDepartmentSummary))
                    {
                        rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
                        table.AppendChild(rowNode);

                        // Alphanumeric or numeric department id, as chosen from the system value
                        // read above.
                        colNode = LagKolonne(doc, deptIdAlpha ? registration.DepartmentIdAlpha : registration.DepartmentId.ToString(), false);
                        rowNode.AppendChild(colNode);

                        colNode = LagKolonne(doc, registration.DepartmentName, false);
                        rowNode.AppendChild(colNode);

                        colNode = LagKolonne(doc, registration.ExternalEmployeeId.ToString(), false);
                        rowNode.AppendChild(colNode);

                        colNode = LagKolonne(doc, registration.EmployeeName, false);
                        rowNode.AppendChild(colNode);

                        FravaersPlanCargo plannedAbsence = null;

                        // An out row takes the employee's first planned absence of any code; an
                        // absent row instead needs one whose code matches the registered absence
                        // code. Both compare planned AnsattNr with the registration's PositionId.
                        if (registration.Out)
                        {
                            plannedAbsence = _plannedAbsences.FirstOrDefault(planned => planned.AnsattNr == registration.PositionId);
                        }
                        if (registration.Absent)
                        {
                            plannedAbsence = _plannedAbsences.FirstOrDefault(planned => planned.AnsattNr == registration.PositionId
                                                                                        && planned.FravaerskodeId == registration.AbsenceCode);
                        }

                        // With a planned absence the date column shows the report day and the time
                        // column is blank, rather than the registration time stamp.
                        if (plannedAbsence == null)
                        {
                            colNode = LagKolonne(doc, DataHelper.ConvertToShortDateString(registration.RegistrationTimeStamp), false);
                            rowNode.AppendChild(colNode);

                            colNode = LagKolonne(doc, DataHelper.ConvertToShortTimeString(registration.RegistrationTimeStamp), false);
                            rowNode.AppendChild(colNode);
                        }
                        else
                        {
                            colNode = LagKolonne(doc, DataHelper.ConvertToShortDateString(_currentDate), false);
                            rowNode.AppendChild(colNode);

                            colNode = LagKolonne(doc, string.Empty, false);
                            rowNode.AppendChild(colNode);
                        }


                        // For an in row the mark shows only when ShowIn is set, and blanks fill
                        // the rest: both flags give mark plus three blanks for four header
                        // columns, ShowIn alone gives just the mark, and ShowOut alone gives three
                        // blanks.
                        if(registration.In)
                        {
                            colNode = registration.In == ShowIn ? LagKolonne(doc, mark, false) : LagKolonne(doc, string.Empty, false);
                            rowNode.AppendChild(colNode);

                            if (ShowOut)
                            {
                                colNode = LagKolonne(doc, string.Empty, false);
                                rowNode.AppendChild(colNode);

                                colNode = LagKolonne(doc, string.Empty, false);
                                rowNode.AppendChild(colNode);
                            }

                            if (ShowIn && ShowOut)
                            {
                                colNode = LagKolonne(doc, string.Empty, false);
                                rowNode.AppendChild(colNode);
                            }
                            // In rows are counted even when ShowIn is off and the row only passed
                            // as a department end.
                            summarySumIn++;
                            sumIn++;
                        }

                        if (registration.Out)
                        {
                            // An out employee with no planned absence counts as out: a blank for
                            // the in column, then the mark and two blanks under the ShowOut
                            // columns.
                            if (plannedAbsence == null)
                            {
                                if (ShowIn)
                                {
                                    colNode = LagKolonne(doc, string.Empty, false);
                                    rowNode.AppendChild(colNode);
                                }

                                if (ShowOut)
                                {
                                    colNode = LagKolonne(doc, mark, false);
                                    rowNode.AppendChild(colNode);
                                    colNode = LagKolonne(doc, string.Empty, false);
                                    rowNode.AppendChild(colNode);
                                    colNode = LagKolonne(doc, string.Empty, false);
                                    rowNode.AppendChild(colNode);
                                }
                                summarySumOut++;
                                sumOut++;
                            }
                            else
                            {
                                // With a planned absence the out row is reported as absent: blank
                                // out column, the planned code's description and the return date,
                                // and it adds to the absent counts instead of the out counts.
                                if (ShowIn)
                                {
                                    colNode = LagKolonne(doc, string.Empty, false);
                                    rowNode.AppendChild(colNode);
                                }
                                
                                colNode = LagKolonne(doc, string.Empty, false);
                                rowNode.AppendChild(colNode);
                                
                                // Description is looked up by the planned absence code; a null
                                // description is written as empty text.
                                string description = absenceCode.FirstOrDefault(code => code.Key == plannedAbsence.FravaerskodeId).Value;
                                colNode = LagKolonne(doc, description ?? string.Empty, false);
                                rowNode.AppendChild(colNode);

                                WriteReturnDateForAbsence(plannedAbsence, rowNode, doc);

                                summarySumAbsent++;
                                sumAbsent++;
                            }
                        }

                        // Absent rows add cells and counts only inside the ShowOut block, so with
                        // ShowIn alone an absent row gets one blank cell and is not counted.
                        if (registration.Absent)
                        {
                            if (ShowIn)
                            {
                                colNode = LagKolonne(doc, string.Empty, false);
                                rowNode.AppendChild(colNode);
                            }

                            if (ShowOut)
                            {

                            colNode = LagKolonne(doc, string.Empty, false);
                            rowNode.AppendChild(colNode);

                            // Here the description comes from the registration's own absence code,
                            // not from a planned absence.
                            string description = absenceCode.FirstOrDefault(code => code.Key == registration.AbsenceCode).Value;
                            colNode = LagKolonne(doc, description ?? string.Empty, false);
                            rowNode.AppendChild(colNode);

                            // Without a planned absence for the report day, queries planned
                            // absences for this one employee on the registration date, passing
                            // null as the transaction, and uses the first whose code matches; this
                            // costs one extra database call per such row.
                            if (plannedAbsence == null)
                            {
                                var employeeAssignment = EmployeeList.GetCargoByPositionId(registration.PositionId);
                                var listEmployeeAssignment = new EmployeeAssignmentCargoDictionaryList { { employeeAssignment.PositionId, employeeAssignment } };
                                var absences = _reportSqlDb.ListPlannedAbsenceOnCurrentDate(listEmployeeAssignment, registration.RegistrationDate, null);

                                var employeeAbsence = absences.FirstOrDefault(f => f.FravaerskodeId == registration.AbsenceCode);

                                if (employeeAbsence != null)
                                {
                                    WriteReturnDateForAbsence(employeeAbsence, rowNode, doc);
                                }
                                else
                                {
                                    // No match leaves the return date blank so the row keeps its
                                    // column count.
                                    colNode = LagKolonne(doc, string.Empty, false);
                                    rowNode.AppendChild(colNode);
                                }
                            }
                            else
                            {
                                WriteReturnDateForAbsence(plannedAbsence, rowNode, doc);
                            }
                            summarySumAbsent++;
                            sumAbsent++;
                            }
                        }

                        // Rows not flagged as department ends move on to the next registration; a
                        // flagged row is followed by its department's count row, after which the
                        // department counters restart at zero.
                        if (!registration.IsDepartmentSummary) 
                            continue;

                        string summaryDepartmendtStr = WinTid.WinTid_Generell_Antall + " " + registration.DepartmentName + ": ";
                        CreateSummaryRow(doc, table, summaryDepartmendtStr, summarySumIn, summarySumOut, summarySumAbsent);

                        summarySumIn = 0;
                        summarySumOut = 0;
                        summarySumAbsent = 0;
                    }
                }

                //Write Total summary to report
                var summaryStr = WinTid.Totalt + ": ";
                // Uses the whole-report sums, which are never reset.
                CreateSummaryRow(doc, table, summaryStr, sumIn, sumOut, sumAbsent);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                Log.TraceExit(doc);
            }
            return doc;
        }

        /// <summary>
        /// Writes one bold row whose first cell holds the label and counts, then blanks to reach
        /// the header's width. With both flags and counts 3, 2 and 1, the first cell is the label,
        /// then " &lt;in label&gt;: 3", then " &lt;out label&gt;: 2 &lt;absence label&gt;: 1",
        /// followed by five, one and three blanks for ten cells, matching the ten header columns.
        /// </summary>
        private void CreateSummaryRow(XmlDocumentSerializable doc, XmlNode tableNode, string total, int sumIn, int sumOut, int sumAbsent)
        {
            Log.TraceEntry(doc, tableNode, total, sumIn, sumOut, sumAbsent);

            XmlNode rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            XmlAttribute att = doc.CreateAttribute("bold");
            att.Value = "1";
            rowNode.Attributes.Append(att);
            tableNode.AppendChild(rowNode);

            var printValue = total;
            if (ShowIn)
            {
                printValue += string.Format(" {0}: {1}", WinTid.Mobil_Generell_ErInne, sumIn);
            }

            if (ShowOut)
            {
                printValue += string.Format(" {0}: {1} {2}: {3}", WinTid.Mobil_Generell_ErUte,sumOut, WinTid.WinTid_Generell_Fravaer, sumAbsent);
            }

            var colNode = LagKolonne(doc, printValue, false);
            rowNode.AppendChild(colNode);

            // Five blanks plus the text cell cover the six fixed columns.
            for (var i = 1; i <= 5; i++)
            {
                colNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(colNode);
            }

            if (ShowIn)
            {
                colNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(colNode);
            }

            if (ShowOut)
            {
                colNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(colNode);

                colNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(colNode);

                colNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(colNode);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Appends one cell with the absence's end: TilDato joined with TilKl's clock time when
        /// TilKl is set, TilDato alone when it is not, and the WinTid minimum date when TilDato is
        /// unset. For example day D with TilKl 14:30 gives D at 14:30, which then goes to the short
        /// date formatter.
        /// </summary>
        private void WriteReturnDateForAbsence(FravaersPlanCargo absence, XmlNode row, XmlDocumentSerializable doc)
        {
            Log.TraceEntry(absence, row, doc);

            var returnToWork = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            if (absence.TilDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                if (absence.TilKl != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    returnToWork = new DateTime(absence.TilDato.Year, absence.TilDato.Month, absence.TilDato.Day, absence.TilKl.Hour, absence.TilKl.Minute, absence.TilKl.Second);
                }
                else
                    returnToWork = absence.TilDato;
            }

            XmlNode colNode = LagKolonne(doc, DataHelper.ConvertToShortDateString(returnToWork), false);
            row.AppendChild(colNode);

            Log.TraceExit();
        }

        /// <summary>
        /// Flags the last registration of each run with equal DepartmentId, which depends on the
        /// list arriving ordered by department. For departments 10, 10, 20 the second and third
        /// entries are flagged. The last entry is always flagged, a one-entry list returns early
        /// with its entry flagged, and an empty list is left as it is.
        /// </summary>
        private void MarkSummaryGroups()
        {
            if (_resultList.Count == 1)
            {
                _resultList[0].IsDepartmentSummary = true;
                return;
            }

            for (var index = 0; index < _resultList.Count; index++)
            {
                if (index == _resultList.Count - 1) // always summarize last employee in report
                {
                    _resultList[index].IsDepartmentSummary = true;
                }
                else if (_resultList[index].DepartmentId != _resultList[index + 1].DepartmentId) // if changing department, write summary for employee
                {
                    _resultList[index].IsDepartmentSummary = true;
                }
            }
        }
    }
}
