/*
 * Builds a position control report that sets each selected position's work percentage and weekly
 * hours beside the figures of the calendar or shift plan assigned to it. HentRapport first records
 * whether department ids are alphanumeric, a flag that CreateReportDataRows reads later. It then
 * fetches rows for today's date in two database queries, one per hour counter type, combines and
 * sorts them, and turns them into a single XML document with a header, a generation date and a
 * table. Callers may pass their own transaction or none; with none, a local transaction is opened
 * and closed within each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Rapportering
{
    public class PositionControlReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PositionControlReport));
        /// <summary>
        /// Set in HentRapport before any rows are built; it decides whether the department column
        /// shows DepartmentIdAlpha or the numeric DepartmentId.
        /// </summary>
        private bool _isAlphaNummericDepartment;
        private readonly RapporteringSqlDB _reportsSqlDb = new RapporteringSqlDB();
        private readonly GrunndataService _baseDataService = new GrunndataService();
        /// <summary>
        /// Value of the bold attribute on the header row; data rows get no bold attribute at all.
        /// </summary>
        private const string BoldText = "1"; // For enabling bold text
        private const string PlainText = "0";

        public RapportVisningEnum ReportFormat { get; set; }

        public PositionControlReport()
        {
            Log.TraceEntry();

            _rapportType = RapportTypeEnum.PositionControlReport;

            Log.TraceExit();
        }

        /// <summary>
        /// Returns a list holding exactly one document. The alphanumeric flag must be read before
        /// the rows are turned into XML, because the data rows depend on it.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            _isAlphaNummericDepartment = _baseDataService.IsDepartmentIdAlphaNumeric(transaction);
            // Pull out the interesting data
            var reportRows = BuildReportDisplayRows(transaction);
            // Generate XML-report
            var xmlDoc = GenerateReportXml(reportRows);
            Log.TraceExit();
            return new List<XmlDocumentSerializable> { xmlDoc };
        }

        private XmlDocumentSerializable GenerateReportXml(IEnumerable<PositionControlReportResultsCargo> reportList)
        {
            Log.TraceEntry();
            SettSpraakkode();

            var xmlDoc = new XmlDocumentSerializable();
            // Each section below is inserted before the root's current first child, so the final
            // order is the reverse of insertion: Tabell, then generert, then header.
            xmlDoc.LoadXml("<Rapport></Rapport>");

            try
            {
                // Add header
                XmlNode rapporttNode;
                rapporttNode = xmlDoc.CreateElement("header");
                rapporttNode.InnerText = WinTid.PositionControlReport;
                // After LoadXml of a root element, DocumentElement is non-null; these checks only
                // guard the insert calls.
                if (xmlDoc.DocumentElement != null)
                {
                    xmlDoc.DocumentElement.InsertBefore(rapporttNode,
                        xmlDoc.DocumentElement.FirstChild);
                }

                // Add date
                var datoNode = xmlDoc.CreateElement("generert");
                // The date shown is the day the report is generated, DateTime.Today, not a date
                // taken from the report data.
                datoNode.InnerText = WinTid.Rapporter_Generert + " " +
                                     DataHelper.ConvertToShortDateString(DateTime.Today);
                if (xmlDoc.DocumentElement != null)
                {
                    xmlDoc.DocumentElement.InsertBefore(datoNode,
                        xmlDoc.DocumentElement.FirstChild);
                }

                // Report table body
                var tableNode = xmlDoc.CreateNode(XmlNodeType.Element, "Tabell", "");
                if (xmlDoc.DocumentElement != null)
                {
                    xmlDoc.DocumentElement.InsertBefore(tableNode, xmlDoc.DocumentElement.FirstChild);
                }
                // The header row is appended before the data rows, so it is the table's first Row.
                CreateReportHeaderTexts(xmlDoc, tableNode);
                CreateReportDataRows(reportList, xmlDoc, tableNode);

                Log.TraceExit(xmlDoc);
                return xmlDoc;
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                throw;
            }
        }

        /// <summary>
        /// Writes the 15 column titles as one bold row. Their order must match the 15 cells
        /// CreateReportDataRows writes for each result, or values end up under the wrong heading.
        /// </summary>
        private void CreateReportHeaderTexts(XmlDocumentSerializable doc, XmlNode tableNode)
        {
            var headerRow = doc.CreateNode(XmlNodeType.Element, "Row", "");
            XmlAttribute boldRowAtt = doc.CreateAttribute("bold");
            boldRowAtt.Value = BoldText;
            headerRow.Attributes.Append(boldRowAtt);
            tableNode.AppendChild(headerRow);
            AppendToRow(doc, headerRow, WinTid.WinTid_Generell_Ansattnr, false);
            AppendToRow(doc, headerRow, WinTid.WinTid_Generell_Ansatt, false);
            AppendToRow(doc, headerRow, WinTid.WinTid_Generell_EmployeePositionId, false);
            AppendToRow(doc, headerRow, WinTid.AvdelingFormAvdelingNr, false);
            AppendToRow(doc, headerRow, WinTid.WinTid_Generell_Avdeling, false);
            AppendToRow(doc, headerRow, WinTid.PositionWorkPercent, false);
            AppendToRow(doc, headerRow, WinTid.ScheduledWorkPercentage, false);
            AppendToRow(doc, headerRow, WinTid.PositionFulltimeWorkhours, false);
            AppendToRow(doc, headerRow, WinTid.ScheduledFulltimeWorkhours, false);
            AppendToRow(doc, headerRow, WinTid.PositionWorkhoursWeek, false);
            AppendToRow(doc, headerRow, WinTid.ScheduledWorkhoursWeek, false);
            AppendToRow(doc, headerRow, WinTid.ScheduledTolerance, false);
            AppendToRow(doc, headerRow, WinTid.Calendar, false);
            AppendToRow(doc, headerRow, WinTid.ShiftPlan, false);
            AppendToRow(doc, headerRow, WinTid.Name, false);
        }

        /// <summary>
        /// Adds one Row of 15 cells per result, in the order of reportList; an empty list leaves a
        /// table holding only the header row. Numbers are formatted with the current culture.
        /// </summary>
        private void CreateReportDataRows(IEnumerable<PositionControlReportResultsCargo> reportList, XmlDocumentSerializable doc, XmlNode tableNode)
        {
            foreach (var row in reportList)
            {
                var reportDataRow = doc.CreateNode(XmlNodeType.Element, "Row", "");
                tableNode.AppendChild(reportDataRow);
                AppendToRow(doc, reportDataRow, row.ExternalEmployeeId.ToString(CultureInfo.CurrentCulture), false);
                AppendToRow(doc, reportDataRow, row.EmployeeName, false);
                AppendToRow(doc, reportDataRow, row.ExternalPositionId, false);
                // For alphanumeric departments only the alpha id is shown, and the numeric
                // DepartmentId is left out.
                var departmentId = _isAlphaNummericDepartment ? row.DepartmentIdAlpha : row.DepartmentId.ToString(CultureInfo.CurrentCulture);
                AppendToRow(doc, reportDataRow, departmentId, false);
                AppendToRow(doc, reportDataRow, row.DepartmentName, false);
                AppendToRow(doc, reportDataRow, row.PositionWorkPercentage.ToString(CultureInfo.CurrentCulture), false);
                AppendToRow(doc, reportDataRow, row.CycleWorkPercentage.ToString(CultureInfo.CurrentCulture), false);
                AppendToRow(doc, reportDataRow,
                    row.PositionFullTimeWeekHours.ToString(CultureInfo.CurrentCulture),
                    false);
                AppendToRow(doc, reportDataRow,
                    row.CycleFullTimeWeekHours.ToString(CultureInfo.CurrentCulture),
                    false);
                // The position's weekly hours are full-time hours times work percentage over 100,
                // rounded to two decimals: 37.5 × 80 / 100 = 30, and 37.5 × 33.3 / 100 = 12.4875,
                // shown as 12.49.
                var positionWorkHoursWeek = Math.Round(row.PositionFullTimeWeekHours * row.PositionWorkPercentage / 100, 2);
                AppendToRow(doc, reportDataRow,
                    positionWorkHoursWeek.ToString(CultureInfo.CurrentCulture),
                    false);
                // The scheduled figure is the cycle average as stored, only rounded to two
                // decimals.
                var scheduledWorkHoursWeek = Math.Round(row.CycleAverageHours, 2);
                AppendToRow(doc, reportDataRow,
                    scheduledWorkHoursWeek.ToString(CultureInfo.CurrentCulture),
                    false);
                AppendToRow(doc, reportDataRow, row.CycleTolerance.ToString(CultureInfo.CurrentCulture), false);

                // ScheduleId fills the calendar column for calendar hour counters and the shift
                // plan column for shift plan counters. The other column gets an empty cell so
                // every row keeps 15 cells, and a row with any other counter type gets both empty.
                var calendarId = row.HourCounterType == HourCounterTypeEnum.CalendarHours
                    ? row.ScheduleId.ToString(CultureInfo.CurrentCulture)
                    : string.Empty;
                AppendToRow(doc, reportDataRow, calendarId, false);
                var shiftPlanId = row.HourCounterType == HourCounterTypeEnum.ShiftplanHours
                    ? row.ScheduleId.ToString(CultureInfo.CurrentCulture)
                    : string.Empty;
                AppendToRow(doc, reportDataRow, shiftPlanId, false);
                AppendToRow(doc, reportDataRow, row.ScheduleName, false);
            }
        }

        /// <summary>
        /// rightAdjusted is passed on to LagKolonne; every call in this class passes false.
        /// </summary>
        private void AppendToRow(XmlDocumentSerializable doc, XmlNode row, string value, bool rightAdjusted)
        {
            var cellNode = LagKolonne(doc, value, rightAdjusted);
            row.AppendChild(cellNode);
        }

        /// <summary>
        /// Reads data from the data base and prepares items so that they can be displayed in the report
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>An IEnumerable that contains everything needed to build a report row</returns>
        public IEnumerable<PositionControlReportResultsCargo> BuildReportDisplayRows(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // With a null transaction a local one is obtained, and only then does this method
            // abort it on failure and finalize it in the finally block; a transaction passed in is
            // left for the caller to complete.
            var localTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A deferred LINQ query over the selected employees; each of the two database
                // calls below enumerates it again.
                var positionIds = ReportCargo.EmployeeList.Select(x => x.Value.PositionId);
                // To increase performance, lets split the report into two parts:
                //  - Data about calendar assignments (calendar hour counters)
                //  - Data about shiftplan assignments (shiftplan hour counters)
                // Concat them and then sort the results
                var calendarResults = ListPositionControlResults(positionIds, DateTime.Today, HourCounterTypeEnum.CalendarHours, localTransaction);
                // Both queries share the same transaction and today's date. Concat and the
                // ordering in SortResults are deferred, so the rows are combined and sorted when
                // they are enumerated, in CreateReportDataRows.
                var shiftPlanResults = ListPositionControlResults(positionIds, DateTime.Today, HourCounterTypeEnum.ShiftplanHours, localTransaction);
                var allResults = calendarResults.Concat(shiftPlanResults);
                var results = SortResults(allResults);
                Log.TraceExit(results);
                return results;
            }
            catch (Exception exception)
            {
                Log.TraceCatch("Failure fetching hour counters for calendars", exception);
                // The finally block still runs after the abort, and the exception is rethrown to
                // the caller.
                if (transaction == null) localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) localTransaction.FinalizeTransaction();
            }
        }

        private IEnumerable<PositionControlReportResultsCargo> SortResults(IEnumerable<PositionControlReportResultsCargo> allResults)
        {
            IEnumerable<PositionControlReportResultsCargo> results;
            // OrderBy is stable, so rows with equal keys keep their incoming order. Any sort value
            // not listed leaves calendar rows first, then shift plan rows, each in the order the
            // database returned them.
            switch (ReportCargo.Sortering)
            {
                case SorteringTypeEnum.Ansatt:
                    results = allResults.OrderBy(x => x.EmployeeName);
                    break;
                case SorteringTypeEnum.Avdeling:
                    results = allResults.OrderBy(x => x.DepartmentName).ThenBy(x => x.EmployeeName);
                    break;
                case SorteringTypeEnum.ExternalEmployeeId:
                    results = allResults.OrderBy(x => x.ExternalEmployeeId);
                    break;
                default:
                    results = allResults;
                    break;
            }

            return results;
        }

        /// <summary>
        /// Entry points for use outside the report: passing null makes each call open and close its
        /// own transaction.
        /// </summary>
        public IEnumerable<PositionControlReportResultsCargo> ListPositionControlResultsForCalendars(IEnumerable<long> positionIds, DateTime date)
        {
            return ListPositionControlResults(positionIds, date, HourCounterTypeEnum.CalendarHours, null);
        }

        public IEnumerable<PositionControlReportResultsCargo> ListPositionControlResultsForShiftplans(IEnumerable<long> positionIds, DateTime date)
        {
            return ListPositionControlResults(positionIds, date, HourCounterTypeEnum.ShiftplanHours, null);
        }

        internal IEnumerable<PositionControlReportResultsCargo> ListPositionControlResults(IEnumerable<long> positionIds, DateTime date, HourCounterTypeEnum counterType, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, date, counterType, transaction);
            // Same ownership rule as in BuildReportDisplayRows: abort and finalize happen here
            // only when transaction was null.
            var localTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                var results = _reportsSqlDb.ListPositionControlResults(positionIds, date, counterType, localTransaction);
                Log.TraceExit(results);
                return results;
            }
            catch (Exception exception)
            {
                // Any counter type other than CalendarHours is logged as shiftplan.
                var scheduleType = (counterType == HourCounterTypeEnum.CalendarHours) ? "calendar" : "shiftplan";
                Log.TraceCatch("Failure fetching position control results for assigned " + scheduleType, exception);
                if (transaction == null) localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) localTransaction.FinalizeTransaction();
            }
        }
    }
}
