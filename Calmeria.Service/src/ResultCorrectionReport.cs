/*
 * Produces the result-correction report as a single XML document. It queries correction rows
 * through RapporteringSqlDB using a cargo built from this report, formats twelve columns, turns
 * the numeric correction type into "+" or "=", and swaps in localized column headers. The column
 * list, the header array and the type lookup all depend on the same column order.
 */
#region

using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Resources;

#endregion

namespace Calmeria.Service
{
    public class ResultCorrectionReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (ResultCorrectionReport));
        /// <summary>
        /// Used both as the column name in Kolonner and as the lookup key in
        /// ReplaceReportCorrectionTypeNrWithSign. This ties the type cell to the column list.
        /// </summary>
        private string _correctionType = "CorrectionType";

        public ResultCorrectionReport()
        {
            Log.TraceEntry();
            base._rapportType = RapportTypeEnum.RegistreringKorreksjonRapport;
            Log.TraceExit();
        }

        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            var retObj = new XmlDocumentSerializable();
            var sqlDb = new RapporteringSqlDB();

            SettSpraakkode();
            Tittel = WinTid.ResultCorrectionReportTitle;

            try
            {
                // Exceptions are logged and rethrown unchanged, so the original stack trace is
                // kept.
                retObj = sqlDb.ListResultCorrections(RapportAssembler.CreateResultCorrectionReportCargo(this), transaction);
            }
            catch (System.Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }

            // The order of Kolonner fixes the column positions. CorrectionValue is formatted as a
            // number, and the two date columns are formatted as dates.
            var fp = new FormatParameters
            {
                Kolonner = new[] {"DepartmentNo", "DepartmentName", "EmployeeNo", "EmployeeName", "CorrectionDate", "CategoryName", "CorrectionValue", _correctionType, "CorrectedByUser", "CorrectedDate", "JobName", "CorrectionReason"},
                NumeriskeKolonner = new[] {"CorrectionValue"},
                DatoKolonner = new[] {"CorrectionDate", "CorrectedDate"}
            };
            retObj = GenererRapportXML(retObj, fp, false, false);

            // Works on the /Rapport/Tabell/Row/Columns/verdi layout of the document returned by
            // GenererRapportXML.
            retObj = ReplaceReportCorrectionTypeNrWithSign(retObj, fp);
            
            // The headers must match Kolonner one to one by position; both hold twelve entries.
            // CorrectionDate and CorrectedDate both get the general date header.
            var overskrifter = new[]{ WinTid.AvdelingFormAvdelingNr, WinTid.WinTid_Generell_Avdeling, WinTid.WinTid_Generell_Ansattnr, WinTid.WinTid_Generell_Ansatt, WinTid.WinTid_Generell_Dato, WinTid.WinTid_Generell_Kategori, WinTid.WinTid_Generell_Verdi, WinTid.Type, WinTid.ResultCorrectionReportChangedBy, WinTid.WinTid_Generell_Dato, WinTid.ResultCorrectionReportJobName, WinTid.ResultCorrectionReportReason };
            retObj = ByttKolonneOverskrifter(retObj, overskrifter);
            
            Log.TraceExit(retObj);
            return new List<XmlDocumentSerializable> { retObj };
        }
        
        private XmlDocumentSerializable ReplaceReportCorrectionTypeNrWithSign(XmlDocumentSerializable report, FormatParameters fp)
        {
            var numRows = report.SelectNodes("/Rapport/Tabell/Row").Count;
            // XPath positions start at 1, so the zero-based index is shifted. CorrectionType is
            // eighth in Kolonner, which gives 8.
            var type = System.Array.FindIndex(fp.Kolonner, k => k.Equals(_correctionType)) + 1;

            // The first Row is left untouched; the loop covers rows 2 through numRows inclusive.
            for(var i = 2; i <= numRows; i++)
            {
                var typeNode = report.SelectSingleNode(string.Format("/Rapport/Tabell/Row[{0}]/Columns[{1}]/verdi", i, type));

                // The cell holds the enum's integer as text. LeggTilVerdiPaaResultater becomes "+"
                // and SettResultaterTilVerdi becomes "=", while any other text stays as it is.
                if(typeNode.InnerText.Equals(((int) KorreksjonTypeEnum.LeggTilVerdiPaaResultater).ToString()))
                {
                    typeNode.InnerText = "+";
                }
                else if(typeNode.InnerText.Equals(((int) KorreksjonTypeEnum.SettResultaterTilVerdi).ToString()))
                {
                    typeNode.InnerText = "=";
                }
            }

            return report;
        }
    }
}
