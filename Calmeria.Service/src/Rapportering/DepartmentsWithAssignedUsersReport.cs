/*
 * Builds the department report as one XML document. The rows for the requested department numbers
 * come from the reporting database. Each becomes a Row with department number, department name,
 * user id and user name in the table ReportXml.AddTable sets up. A system setting, read once per
 * call, decides which form of the department number is shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// The selected departments, each with the users who are assigned to it.
    /// </summary>
    [Serializable]
    internal class DepartmentsWithAssignedUsersReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(DepartmentsWithAssignedUsersReport));
        private readonly RapporteringSqlDB _reportSqlDb = new RapporteringSqlDB();

        public DepartmentsWithAssignedUsersReport()
        {
            _rapportType = RapportTypeEnum.DepartmentsWithAssignedUsersReport;
        }

        /// <summary>
        /// The department numbers to report on.
        /// </summary>
        public List<int> DepartmentList { get; set; } = new List<int>();

        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // With the default DepartmentList the query is given an empty list, not null.
            var rows = _reportSqlDb.GetDepartmentsWithAssignedUsersReport(DepartmentList, transaction);

            // The alphanumeric department number is shown when the system setting is "1".
            var alphaSetting = new GrunndataService().HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa, transaction);
            // Only the exact text "1" turns the alphanumeric form on; "0", " 1" or any other value
            // keeps the numeric department number.
            var showAlpha = alphaSetting == "1";

            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Spraakkode);
            var xmlResult = new XmlDocumentSerializable();
            xmlResult.LoadXml("<Rapport></Rapport>");
            var tabell = ReportXml.AddTable(xmlResult, WinTid.AvdelingFormAvdelingNr, WinTid.AvdelingFormAvdelingNavn,
                WinTid.WinTid_Vedlikehold_Brukerid, WinTid.WinTid_Generell_BrukerNavn);

            // Each returned row gives one Row, so the department number and name repeat on every
            // row that comes back for the same department.
            foreach (var row in rows)
            {
                var xmlRow = xmlResult.CreateNode(XmlNodeType.Element, "Row", "");
                tabell.AppendChild(xmlRow);
                // The numeric id is written with the invariant culture; the alphanumeric one is
                // written as stored.
                xmlRow.AppendChild(LagKolonne(xmlResult, showAlpha ? row.DepartmentIdAlpha : row.DepartmentId.ToString(CultureInfo.InvariantCulture), false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.DepartmentName, false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.UserId, false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.UserName, false));
            }

            Log.TraceExit(xmlResult);
            return new List<XmlDocumentSerializable> { xmlResult };
        }
    }
}
