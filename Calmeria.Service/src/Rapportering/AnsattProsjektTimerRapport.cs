/*
 * Builds the employee-hours-per-project report as a single XML document. HentRapport fetches raw
 * rows from the database using cargo assembled from this report's own settings. It then sets
 * totals per employee, subtotals per project and a numeric hours column. A column list and a
 * matching list of translated headings are chosen according to whether details are shown. The raw
 * XML is formatted into a table, its column headings are replaced by the translated texts, and the
 * result is returned.
 */
using System;
using System.Collections.Generic;

using Calmeria.Cargo;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess;
using Calmeria.Resources;

using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Rapportering
{
    [Serializable]
    public class AnsattProsjektTimerRapport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AnsattProsjektTimerRapport));

        public AnsattProsjektTimerRapport()
        {
            Log.TraceEntry();
            // Records in the inherited _rapportType field which report this instance produces.
            _rapportType = RapportTypeEnum.AnsattProsjektTimerRapport;
            Log.TraceExit();
        }

        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            var reportSqlDb = new RapporteringSqlDB();

            // Called before anything else in this method reads the report settings or the
            // localized texts.
            SettSpraakkode();

            Tittel = WinTid.Prosjekt_AnsattTimerPrProsjekt;

            XmlDocumentSerializable xmlTimerPrAnsattOgProsjektRapport;

            try
            {
                // Errors are logged and rethrown with "throw;", so the caller receives the
                // original exception and stack trace.
                xmlTimerPrAnsattOgProsjektRapport = reportSqlDb.AnsattProsjektTimerRapport(RapportAssembler.LagAnsattProsjektTimerRapportCargo(this), transaction);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            // "Ansatt", "Prosjekt" and "Timer" are present in both Kolonner variants below, so
            // these settings stay valid whichever branch runs.
            var formatParametre = new FormatParameters
            {
                TotalKolonne = "Ansatt",                                        // TotalRow total for each tabel. One cell per tabel
                SubTotalColumn = "Prosjekt",                                       // SubTotalRow for each change of this Column value.
                NumeriskeKolonner = new[] { "Timer" },                      // Shows the Numeric columns in total and subtotal rows.
            };

            string[] oversettelse;

            // The detailed variant adds "Dato" and "InvoiceText", giving 9 columns instead of 7.
            // Each branch keeps oversettelse in the same count and order as its Kolonner array, so
            // the two line up index by index. A column added to one array needs its heading at the
            // same position in the other.
            if (ReportCargo.VisDetaljer)
            {
                formatParametre.Kolonner = new[] { "AvdelingNr", "Avdeling", "AnsattNr", "Ansatt", "Prosjekt", "Dato", "KategoriNavn", "Timer", "InvoiceText" };  // Kolonnenavnene som skal med i rapporten og recurring subtotaler.
                formatParametre.DatoKolonner = new[] { "Dato" };                             // Dato kolonnene.
                oversettelse = new[]
                {
                    WinTid.AvdelingFormAvdelingNr,
                    WinTid.WinTid_Generell_Avdeling,
                    WinTid.WinTid_Generell_Ansattnr,
                    WinTid.WinTid_Generell_Ansatt,
                    WinTid.WinTid_Generell_Prosjekt,
                    WinTid.Date,
                    WinTid.WinTid_Generell_Kategori,
                    WinTid.WinTid_Generell_Timer,
                    WinTid.InvoiceText
                };
            }
            else
            {
                formatParametre.Kolonner = new[] { "AvdelingNr", "Avdeling", "AnsattNr", "Ansatt", "Prosjekt", "KategoriNavn", "Timer" };  // Kolonnenavnene som skal med i rapporten og recurring subtotaler.
                oversettelse = new[]
                {
                    WinTid.AvdelingFormAvdelingNr,
                    WinTid.WinTid_Generell_Avdeling,
                    WinTid.WinTid_Generell_Ansattnr,
                    WinTid.WinTid_Generell_Ansatt,
                    WinTid.WinTid_Generell_Prosjekt,
                    WinTid.WinTid_Generell_Kategori,
                    WinTid.WinTid_Generell_Timer
                };
            }

            // Headings are replaced only after the table has been generated.
            xmlTimerPrAnsattOgProsjektRapport = GenererRapportXML(xmlTimerPrAnsattOgProsjektRapport, formatParametre, true, false);
            xmlTimerPrAnsattOgProsjektRapport = ByttKolonneOverskrifter(xmlTimerPrAnsattOgProsjektRapport, oversettelse).FormatXmlElemets();

            Log.TraceExit(xmlTimerPrAnsattOgProsjektRapport);
            // This report always returns a list holding exactly one document.
            return new List<XmlDocumentSerializable> { xmlTimerPrAnsattOgProsjektRapport };
        }
    }
}
