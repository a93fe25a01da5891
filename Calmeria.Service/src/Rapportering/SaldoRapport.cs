/*
 * Builds a balance report: for each employee in the report settings, it reads accumulated balances
 * for the chosen categories up to the period's end date and collects them for XML output.
 * Employees are filtered by the selected departments, if any, before any database call.
 */
namespace Calmeria.Service.Rapportering
{
    using System;
    using System.Collections.Generic;
    using DataAccess;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;
    using SupportLibrary.Data;
    using Cargo;
    using Resources;
    using Sikkerhet;
    using Cargo.Rapportering;
    using Cargo.Resultat;

    /// <summary>
    /// Balance report produced by HentRapport, which returns one XML document.
    /// </summary>
    [Serializable]
    public class SaldoRapport : RapportBase
    {
        /// <summary>
        /// Trace log.
        /// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SaldoRapport));

        public SaldoRapport()
        {
            Log.TraceEntry();
            // Marks the instance as the balance report type for code working through the base
            // class.
            _rapportType = RapportTypeEnum.SaldoRapport;
            Log.TraceExit();
        }

        /// <summary>
        /// Genereer en XmlSerialisertRapport med all liste av resultater
        /// </summary>
        /// <returns>XmlSerialisertRapport</returns>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();

            var rapSqlDb = new RapporteringSqlDB();
            XmlDocumentSerializable xmlSerialisert = null;

            AkkumulertUtKategoriListe akkumulerteSaldoer;
            SaldoRapportCargo saldoRapportCargo;
            ResultaterTilGodkjenningCargo resultatTilGodkjenning;

            var resultatTilGodkjenningListe = new ResultaterTilGodkjenningListe();

            SettSpraakkode();

            try
            {
                // Gathers the employee list, categories, period and department filter from this
                // report's settings.
                saldoRapportCargo = RapportAssembler.LagSaldoRapportCargo(this);

                foreach (var ansatt in saldoRapportCargo.EmployeeList)
                {
                    var employee = ansatt.Value;
                    
                    // A null or empty department selection keeps every employee; otherwise
                    // employees in unselected departments are skipped.
                    if ((saldoRapportCargo.SelectedDepartments != null) && (saldoRapportCargo.SelectedDepartments.Count > 0) && (!saldoRapportCargo.SelectedDepartments.Exists( x => x == employee.Department)))
                    {
                        continue;
                    }

                    // Balances are accumulated up to the end of the period only; the start date is
                    // not passed.
                    akkumulerteSaldoer = rapSqlDb.SaldoRapport(employee.PositionId, saldoRapportCargo.KategoriListe, saldoRapportCargo.DateTimeInterval.End, transaction);

                    // Wraps the balances with the employee's name, ids, description and email; the
                    // other fields are set to fixed values.
                    resultatTilGodkjenning = new ResultaterTilGodkjenningCargo(employee.FirstName, employee.LastName, int.MinValue, "", akkumulerteSaldoer, employee.PositionId,
                        -1, PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), employee.EmployeeId, employee.Description, employee.Email);

                    // Entries are keyed by position id.
                    resultatTilGodkjenningListe.Add(employee.PositionId, resultatTilGodkjenning);
                }

                // Any exception is logged and rethrown; otherwise the result is a list with this
                // single document.
                xmlSerialisert = GenerereResultatXmlXAntallKategorier(resultatTilGodkjenningListe, saldoRapportCargo);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            return new List<XmlDocumentSerializable> {xmlSerialisert};
        }
    }
}
