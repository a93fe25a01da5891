/*
 * Builds a report listing each user with their department assignment method and an assigned
 * department. HentRapport loads rows from the database into the _reportRows field, and
 * GenerereResultatXmlFromListe then builds the XML by hand from that field, so the field must be
 * filled before the builder runs. The document has a Rapport root with a table, a generation-date
 * line and an empty header element. The table starts with a bold heading row followed by one row
 * per loaded record, and every row has the same six columns. A system setting decides whether
 * departments are shown by their alphanumeric id or their numeric id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Rapportering
{
    [Serializable]
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, reason: "Report - unsure if transactions are necessary.")]
    internal class AssignedDepartmentsReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AssignedDepartmentsReport));
        /// <summary>
        /// Each report instance creates and keeps its own data-access object.
        /// </summary>
        private readonly RapporteringSqlDB _reportSqlDb = new RapporteringSqlDB();
        /// <summary>
        /// Shared state between HentRapport, which overwrites the list, and the XML builder, which
        /// reads it. If the builder ran first, it would see an empty list and produce only the
        /// heading row.
        /// </summary>
        private List<AssignedDepartmentsReportCargo> _reportRows = new List<AssignedDepartmentsReportCargo>();

        public AssignedDepartmentsReport()
        {
            Log.TraceEntry();
            _rapportType = RapportTypeEnum.AssignedDepartmentsReport;
            Log.TraceExit();
        }

        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            var result = new List<XmlDocumentSerializable>();

            try
            {
                _reportRows = _reportSqlDb.GetAssignedDepartmentsReport(transaction);
                // The XML is built only after the rows are loaded. Any failure in loading or
                // building is logged and rethrown unchanged.
                result.Add(GenerereResultatXmlFromListe());
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit();
            return result;
        }

        private XmlDocumentSerializable GenerereResultatXmlFromListe()
        {
            Log.TraceEntry();
            var grunndataService = new GrunndataService();
            var visGyldigAvdTekst = false;
            // Only a stored value of exactly "1" turns on alphanumeric department ids. A missing
            // setting or any other value leaves the numeric id in use.
            var gyldigAvdTekst = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.avdeling_nr_alfa);
            if ((gyldigAvdTekst != null) && (gyldigAvdTekst.Value == "1"))
                visGyldigAvdTekst = true;

            var xmlResult = new XmlDocumentSerializable();

            var ci = new CultureInfo(Spraakkode);
            // Changes the UI culture of the current thread before any WinTid text below is read.
            // The culture is not restored afterwards, so the change outlives this call.
            Thread.CurrentThread.CurrentUICulture = ci;

            // LoadXml sits outside the try block, so a failure here is not logged by this method's
            // catch.
            xmlResult.LoadXml("<Rapport></Rapport>");
            try
            {
                var xmlElElHeader = xmlResult.CreateElement("header");
                // Each of the three top-level elements is inserted before the root's current first
                // child, so later inserts land in front. "header" is added first, "generert" goes
                // before it, and "Tabell" goes before both, giving the final order Tabell,
                // generert, header.
                xmlResult.DocumentElement.InsertBefore(xmlElElHeader, xmlResult.DocumentElement.FirstChild);

                xmlElElHeader = xmlResult.CreateElement("generert");
                // Shows the localized "generated" text followed by today's date in short form.
                xmlElElHeader.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
                xmlResult.DocumentElement.InsertBefore(xmlElElHeader, xmlResult.DocumentElement.FirstChild);

                var xmlTabell = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Tabell",
                                                       "");
                xmlResult.DocumentElement.InsertBefore(xmlTabell, xmlResult.DocumentElement.FirstChild);

                var xmlRow = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Row",
                                                       "");
                var xmlAttribute = xmlResult.CreateAttribute("bold");
                xmlAttribute.Value = "1";
                // The bold="1" attribute is set only on this heading row; data rows get no
                // attributes.
                xmlRow.Attributes.Append(xmlAttribute);

                xmlTabell.AppendChild(xmlRow);

                var xmlColumns = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Columns",
                                                       "");
                xmlElElHeader = xmlResult.CreateElement("verdi");
                xmlElElHeader.InnerText = WinTid.WinTid_Vedlikehold_Brukerid;
                xmlColumns.AppendChild(xmlElElHeader);
                xmlRow.AppendChild(xmlColumns);

                xmlColumns = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Columns",
                                                       "");
                xmlElElHeader = xmlResult.CreateElement("verdi");
                xmlElElHeader.InnerText = WinTid.WinTid_Generell_BrukerNavn;
                xmlColumns.AppendChild(xmlElElHeader);
                xmlRow.AppendChild(xmlColumns);

                // Heading cell for the assignment method column.
                xmlColumns = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Columns",
                                                       "");
                xmlElElHeader = xmlResult.CreateElement("verdi");
                // Kept as an empty cell so the heading row still has six columns matching the six
                // cells of each data row.
                xmlElElHeader.InnerText = string.Empty;
                xmlColumns.AppendChild(xmlElElHeader);
                xmlRow.AppendChild(xmlColumns);

                xmlColumns = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Columns",
                                                       "");
                xmlElElHeader = xmlResult.CreateElement("verdi");
                xmlElElHeader.InnerText = WinTid.AnsattNr;
                xmlColumns.AppendChild(xmlElElHeader);
                xmlRow.AppendChild(xmlColumns);

                xmlColumns = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Columns",
                                                       "");
                xmlElElHeader = xmlResult.CreateElement("verdi");
                xmlElElHeader.InnerText = WinTid.AvdelingFormAvdelingNr;
                xmlColumns.AppendChild(xmlElElHeader);
                xmlRow.AppendChild(xmlColumns);

                xmlColumns = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Columns",
                                                       "");
                xmlElElHeader = xmlResult.CreateElement("verdi");
                xmlElElHeader.InnerText = WinTid.AvdelingFormAvdelingNavn;
                xmlColumns.AppendChild(xmlElElHeader);
                xmlRow.AppendChild(xmlColumns);

                // With no loaded rows the table holds only the heading row. Cells are added in the
                // same order as the headings: user id, user name, assignment method, employee
                // number, department id, department name.
                foreach (var cargo in _reportRows)
                {
                    xmlRow = xmlResult.CreateNode(XmlNodeType.Element,
                                                       "Row",
                                                       "");
                    xmlTabell.AppendChild(xmlRow);

                    xmlColumns = LagKolonne(xmlResult, cargo.UserId, false);
                    xmlRow.AppendChild(xmlColumns);

                    xmlColumns = LagKolonne(xmlResult, cargo.UserName, false);
                    xmlRow.AppendChild(xmlColumns);

                    // Only DepartmentAssignmentMethod.ManualAllocation maps to the
                    // no-automatic-assignment text. Every other stored value is shown as
                    // department-wise assignment.
                    var assignmentMethod = cargo.AssignmentMethod == (int)DepartmentAssignmentMethod.ManualAllocation ? WinTid.TilgangOgRettigheterIngenAutomatisktildeling : WinTid.TilgangOgRettigheterAvdelingsvis;
                    xmlColumns = LagKolonne(xmlResult, assignmentMethod, false);
                    xmlRow.AppendChild(xmlColumns);

                    // A value of long.MinValue is treated as a missing employee number and shown
                    // as an empty cell. Any other value, for example 4711, is printed as "4711".
                    var externalEmployeeid = cargo.ExternalEmployeeid == long.MinValue ? string.Empty : cargo.ExternalEmployeeid.ToString();
                    xmlColumns = LagKolonne(xmlResult, externalEmployeeid, false);
                    xmlRow.AppendChild(xmlColumns);

                    // Follows the system setting read at the top of the method. When it is on,
                    // DepartmentIdAlpha is shown as it stands; otherwise the numeric DepartmentId
                    // is converted to text.
                    var departmentId = visGyldigAvdTekst ? cargo.DepartmentIdAlpha : cargo.DepartmentId.ToString();
                    xmlColumns = LagKolonne(xmlResult, departmentId, false);
                    xmlRow.AppendChild(xmlColumns);

                    xmlColumns = LagKolonne(xmlResult, cargo.DepartmentName, false);
                    xmlRow.AppendChild(xmlColumns);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            Log.TraceExit(xmlResult);
            return xmlResult;
        }
    }
}
