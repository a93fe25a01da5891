/*
 * Lists, saves, encodes and fetches stored backup copies of earlier exports through
 * BackupOldExportSqlDB, choosing the query or receiver filter from the caller's rights in
 * BrukerInformasjon.TilgangsListe. Each public method forwards to an internal overload with a null
 * transaction. The list and save overloads then obtain their own helper from DataHelper, abort it
 * on failure, finalize it in finally and rethrow, while a passed transaction is left to the
 * caller. Fetching runs through DataHelper.TransactionWrapper and returns null on failure.
 * GetBytesToGenerateFile turns a cargo's KopiFil text into file bytes without touching the
 * database.
 */
using System;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Integration;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration
{
    /// <summary>
    /// Service over stored backup copies of earlier exports. Listing and fetching are narrowed to
    /// the caller's own entries unless the caller holds the SeAlleExportUtlegg right.
    /// </summary>
    public class BackupOldExportService : AbstractService
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof (BackupOldExportService));
        /// <summary>
        /// Used only for its Logingformat calls, which write the user-facing info and error lines;
        /// one instance is shared by every call on this service object.
        /// </summary>
        private readonly Calmeria.Service.Integration.Export.ExportService exportService = new Calmeria.Service.Integration.Export.ExportService();

        /// <summary>
        ///   Default constructor
        /// </summary>
        public BackupOldExportService()
        {
            _log.TraceEntry();
            _log.TraceExit();
        }

        /// <summary>
        /// Public entry point; passing null makes the internal overload create, abort and finalize
        /// its own transaction helper.
        /// </summary>
        public GeneriskIdOgCargoListe<int, BackupOldExportCargo> ListBackupOldExportForGivenDateRange(DateTime fraDato, DateTime tilDato, BrukerInformasjon brukerInfo)
        {
            return ListBackupOldExportForGivenDateRange(fraDato, tilDato, brukerInfo, null);
        }

        internal GeneriskIdOgCargoListe<int, BackupOldExportCargo> ListBackupOldExportForGivenDateRange(DateTime fraDato, DateTime tilDato, BrukerInformasjon brukerInfo, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { fraDato, tilDato, brukerInfo, transaction });
            // Holders of SeAlleExportUtlegg see every backup in the range; everyone else only sees rows
            // matching their own user id.
            bool listAll = brukerInfo.TilgangsListe.ContainsKey(((int)TilgangsRettigheter.SeAlleExportUtlegg));
            // brukerInfo is read before the try, so a null brukerInfo throws above with no UI log
            // entry and before any transaction helper exists.
            var backupOldExportSqlDB = new BackupOldExportSqlDB();
            // With a null argument a new helper is created here and owned by this method; a
            // caller's transaction is only used, and its commit or abort stays with the caller.
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, BackupOldExportCargo> retVal = null;
            try
            {
                if (listAll)
                {
                    retVal = backupOldExportSqlDB.ListBackupOldExportForGivenDateRange(fraDato, tilDato, transactionHelper);
                }
                else
                {
                    retVal = backupOldExportSqlDB.ListBackupOldExportForGivenDateRangeByUser(fraDato, tilDato, brukerInfo.Bruker.BrukerId, transactionHelper);
                }
            }
            catch (Exception e)
            {
                _log.TraceCatch(e);
                exportService.Logingformat("", "Error while Listing all backup old Export setups .", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                // Only a helper this method created is aborted; the exception is then rethrown
                // unchanged so callers see the original failure.
                if (transaction == null)
                        transactionHelper.Abort();
                throw;
            }
            finally
            {
                // Runs after Abort on the failure path as well, so a self-owned helper is
                // finalized whether the query succeeded or not.
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }
            _log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Public entry point; the save runs in a transaction of its own.
        /// </summary>
        public int SaveBackupOldExport(BackupOldExportCargo backupOldExportCargo)
        {
            return SaveBackupOldExport(backupOldExportCargo, null);
        }

        internal int SaveBackupOldExport(BackupOldExportCargo backupOldExportCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] {backupOldExportCargo, transaction});
            var sqlDB = new BackupOldExportSqlDB();
            int retVal = 0;
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Only new cargo is inserted: when IsNew is false nothing is written and retVal
                // stays 0, while the INFO line below is still logged.
                if (backupOldExportCargo.IsNew)
                {
                    retVal = sqlDB.NewBackupOldExport(backupOldExportCargo, transactionHelper);
                }

                exportService.Logingformat("", "Backup old Export Setup is Saved.", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
            }
            catch (Exception e)
            {
                exportService.Logingformat("", "Error while saving Backup old Export setup.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                _log.TraceCatch(e);
                // A self-owned helper is aborted here before finally finalizes it, and the
                // exception then reaches the caller.
                if (transaction == null)
                    transactionHelper.Abort();
                _log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            _log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Encodes the stored text without reading the database; for example the text "å" becomes
        /// the two bytes C3 A5, and no byte order mark is added in front.
        /// </summary>
        public byte[] GetBytesToGenerateFile(BackupOldExportCargo boeCargo)
        {
            _log.TraceEntry(new object[] { boeCargo });
            byte[] retval = null;
            var sqlDB = new BackupOldExportSqlDB();

            try
            {
                // UTF-8 encoding keeps every character of the stored text, and plain ASCII content
                // gives the same bytes as before.
                retval = new UTF8Encoding(false).GetBytes(boeCargo.KopiFil);
            }
            catch (Exception e)
            {
                exportService.Logingformat("", "Error while fetching backup file.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                _log.TraceCatch(e);
            }
           
            _log.TraceExit(retval);
            return retval;
        }

        /// <summary>
        /// Public entry point; forwards with a null transaction, as the other public methods do.
        /// </summary>
        public BackupOldExportCargo GetBackupOldExport(int exportId, BrukerInformasjon managerInfo)
        {

            return GetBackupOldExport(exportId, managerInfo, null);

           
        }

        [Log]
        internal BackupOldExportCargo GetBackupOldExport(int exportId, BrukerInformasjon managerInfo, ITransactionHelper transaction)
        {
            BackupOldExportCargo retVal = null;
            try
            {
                // The lambda's return value becomes retVal; the rights check runs inside it, so a
                // null managerInfo also ends in the catch below.
                retVal = SupportLibrary.Data.DataHelper.TransactionWrapper(transaction, transactionHelper =>
                {
                    var sqlDB = new BackupOldExportSqlDB();
                    // An empty receiver name lets SeAlleExportUtlegg holders fetch any backup; others are
                    // matched on their employee name.
                    string mottakerNavn = managerInfo.TilgangsListe.ContainsKey(((int)TilgangsRettigheter.SeAlleExportUtlegg)) ? "" : managerInfo.AnsattNavn;
                    return sqlDB.GetBackupOldExport(exportId, mottakerNavn, transactionHelper);
                });
            }
            catch (Exception e)
            {
                _log.TraceCatch("Error fetching backup file.", e);
                exportService.Logingformat("", "Error while fetching backup file.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
            }
            return retVal;
        }
    }
}
