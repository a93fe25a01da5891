/*
 * Builds the core time registration report as one XML document. The rows are fetched by passing
 * EmployeeList, DateTimeInterval and Sortering to the reporting database. They are written in the
 * order returned, each as a Row of five columns in the table ReportXml.AddTable sets up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// The registrations the selected employees made inside core time in the period, in the
    /// report's sort order.
    /// </summary>
    [Serializable]
    internal class CoreTimeRegistrationReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(CoreTimeRegistrationReport));
        private readonly RapporteringSqlDB _reportSqlDb = new RapporteringSqlDB();

        public CoreTimeRegistrationReport()
        {
            _rapportType = RapportTypeEnum.CoreTimeRegistrationReport;
        }

        /// <summary>
        /// Passed unchanged to the reporting query together with the period and the sort order.
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList EmployeeList { get; set; }

        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var rows = _reportSqlDb.GetCoreTimeRegistrationsReport(EmployeeList, DateTimeInterval, Sortering, transaction);

            // Set before the rows are written because the registration dates below are formatted
            // with CurrentUICulture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Spraakkode);
            var xmlResult = new XmlDocumentSerializable();
            xmlResult.LoadXml("<Rapport></Rapport>");
            var tabell = ReportXml.AddTable(xmlResult, WinTid.AnsattNr, WinTid.WinTid_Generell_Ansattnavn, WinTid.WinTid_Generell_Avdeling,
                WinTid.WinTid_Generell_Dato, WinTid.RegType);

            foreach (var row in rows)
            {
                var xmlRow = xmlResult.CreateNode(XmlNodeType.Element, "Row", "");
                tabell.AppendChild(xmlRow);
                // The employee number is written with the invariant culture, so its text does not
                // depend on the language set above.
                xmlRow.AppendChild(LagKolonne(xmlResult, row.ExternalEmployeeId.ToString(CultureInfo.InvariantCulture), false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.EmployeeName, false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.DepartmentName, false));
                // The "g" pattern gives the short date and the short time in the report's culture,
                // so both the day and the time of the registration show.
                xmlRow.AppendChild(LagKolonne(xmlResult, row.RegistrationDate.ToString("g", CultureInfo.CurrentUICulture), false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.RegistrationType, false));
            }

            Log.TraceExit(xmlResult);
            return new List<XmlDocumentSerializable> { xmlResult };
        }
    }
}
