/*
 * Builds the delegation report as one XML document. The delegation rows come from the reporting
 * database, and future ones are dropped unless asked for. Each remaining row becomes a Row of five
 * columns under the table that ReportXml.AddTable puts in the Rapport root. The thread's UI
 * culture is switched to the report's language before the table is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// The users who have handed their authority to another user: one row per active
    /// delegation, with the user it is delegated to and the date it applies from.
    /// </summary>
    [Serializable]
    internal class AuthorizationReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AuthorizationReport));
        private readonly RapporteringSqlDB _reportSqlDb = new RapporteringSqlDB();

        public AuthorizationReport()
        {
            _rapportType = RapportTypeEnum.AuthorizationReport;
        }

        /// <summary>
        /// When false, delegations that start after today are left out.
        /// </summary>
        public bool IncludeFutureAuthorizations { get; set; }

        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // A row is kept when future delegations are wanted, or when its from-date, with the
            // time of day dropped, is today or earlier; a delegation starting tomorrow is left out
            // while IncludeFutureAuthorizations is false.
            var rows = _reportSqlDb.GetAuthorizationReport(transaction)
                .Where(row => IncludeFutureAuthorizations || row.AuthorizedFromDate.Date <= DateTime.Today)
                .ToList();

            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Spraakkode);
            var xmlResult = new XmlDocumentSerializable();
            xmlResult.LoadXml("<Rapport></Rapport>");
            // The user name heading appears twice: the first is the delegating user's name, the
            // second the name of the user the authority goes to, and the columns appended below
            // follow that same order.
            var tabell = ReportXml.AddTable(xmlResult, WinTid.WinTid_Vedlikehold_Brukerid, WinTid.WinTid_Generell_BrukerNavn,
                WinTid.WinTid_Vedlikehold_FullmaktTilBruker, WinTid.WinTid_Generell_BrukerNavn, WinTid.WinTid_Vedlikehold_FraDato);

            foreach (var row in rows)
            {
                var xmlRow = xmlResult.CreateNode(XmlNodeType.Element, "Row", "");
                tabell.AppendChild(xmlRow);
                xmlRow.AppendChild(LagKolonne(xmlResult, row.UserId, false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.UserName, false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.AuthorizedUserId, false));
                xmlRow.AppendChild(LagKolonne(xmlResult, row.AuthorizedUserName, false));
                xmlRow.AppendChild(LagKolonne(xmlResult, DataHelper.ConvertToShortDateString(row.AuthorizedFromDate), false));
            }

            Log.TraceExit(xmlResult);
            // The report is always a single document, with only the header, date and heading row
            // when no delegation passes the filter.
            return new List<XmlDocumentSerializable> { xmlResult };
        }
    }
}
