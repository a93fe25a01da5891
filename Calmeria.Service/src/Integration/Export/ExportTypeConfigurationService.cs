/*
 * Manages stored export type configurations and their recurrence patterns: it validates and saves
 * configurations, lists them, reads a setup's export type and a type's recurrence pattern, records
 * last run times and deletes. Each public method passes a null transaction to an internal
 * overload, and the internal overloads accept a caller's transaction so several calls can share
 * one unit of work. Most internal overloads get a helper from DataHelper.GetTransactionObject and
 * use an ExportTypeConfigurationSqlDB for the database work. On failure most of them log through
 * an ExportService and rethrow. Only when no transaction was passed in do they abort the helper on
 * error and finalize it in finally; a passed-in transaction is left to its owner.
 */
using System;
using System.Collections.Generic;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration;

namespace Calmeria.Service.Integration.Export
{
    /// <summary>
    /// Logging aspect applied at class level; the messages written through Logingformat below are
    /// separate from it.
    /// </summary>
    [SupportLibrary.Logging.Log]
    public class ExportTypeConfigurationService : AbstractService
    {
        /// <summary>
        /// Used here only for its Logingformat method; every call passes an empty first argument
        /// and false for the last two.
        /// </summary>
        private readonly ExportService _exportService = new ExportService();

        /// <summary>
        /// Shared instance used only by ListExportTypeConfiguration and
        /// EmptySelectionValuesForScheduledExports; the other methods create their own
        /// ExportTypeConfigurationSqlDB per call.
        /// </summary>
        private readonly ExportTypeConfigurationSqlDB _sqlDb = new ExportTypeConfigurationSqlDB();

        public ExportTypeConfigurationService()
        {
        }

        /// <summary>
        ///     Inserts or updated a ExportTypeConfiguration depending if there are any set to be new
        /// </summary>
        /// <param name="exportTypeConfiguration">ExportTypeConfiguration which you want to insert or update</param>
        /// <returns>Id of the ExportTypeConfiguration which you have inserted or updated</returns>
        public int SaveExportTypeConfiguration(ExportTypeConfigurationCargo exportTypeConfiguration)
        {
            // Passing null makes the overload below own its transaction, aborting it on error and
            // finalizing it when done.
            return SaveExportTypeConfiguration(exportTypeConfiguration, null);
        }

        internal int SaveExportTypeConfiguration(ExportTypeConfigurationCargo exportTypeConfiguration, ITransactionHelper transaction)
        {
            // Validation runs before any transaction is obtained, so a rejected configuration
            // leaves nothing to abort or finalize.
            ValidateParameters(exportTypeConfiguration);
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sqlDb = new ExportTypeConfigurationSqlDB();
                if (exportTypeConfiguration.IsNew)
                {
                    // A new id is the current maximum plus one. For example, a maximum of 7 gives
                    // id 8.
                    var result = sqlDb.GetMaxExportTypeConfigurationId(transactionHelper);
                    // int.MinValue from the lookup is treated as no rows, so the first id becomes
                    // 0 + 1 = 1.
                    if (result == int.MinValue)
                    {
                        result = 0;
                    }

                    // The id is written onto the passed cargo, so the caller's object carries it
                    // afterwards and it is also the return value.
                    exportTypeConfiguration.Id = result + 1;
                    sqlDb.NewExportTypeConfiguration(exportTypeConfiguration, transactionHelper);
                }
                else
                {
                    // IsNew alone decides between insert and update; an updated configuration
                    // keeps the id the caller set.
                    sqlDb.UpdateExportTypeConfiguration(exportTypeConfiguration, transactionHelper);
                }

                _exportService.Logingformat("", "Export Type Configuration is Saved.", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
            }
            catch (Exception)
            {
                _exportService.Logingformat("", "Error while saving Export Type Configuration.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                // A caller-supplied transaction is not aborted here; the rethrow leaves that
                // decision to the caller.
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }
            finally
            {
                // Runs after both success and failure, so an own transaction is always finalized,
                // after an abort if one happened.
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            // Reached only after success; a failed save has already rethrown.
            return exportTypeConfiguration.Id;
        }

        /// <summary>
        /// Validates export type configuration parameters before saving
        /// </summary>
        /// <param name="exportTypeConfiguration">The export type configuration to validate</param>
        /// <exception cref="ValidationException">When validation fails</exception>
        private void ValidateParameters(ExportTypeConfigurationCargo exportTypeConfiguration)
        {
            // Checks run in order and stop at the first failure, so only one message is reported
            // even when several fields are bad.
            if (string.IsNullOrEmpty(exportTypeConfiguration.SetupName))
            {
                throw new ValidationException("Export type configuration name must not be empty");
            }

            if (string.IsNullOrEmpty(exportTypeConfiguration.ExportType))
            {
                throw new ValidationException("Export type must not be empty");
            }

            // Zero and negative ids are rejected: ExportId 0 fails, 1 passes.
            if (exportTypeConfiguration.ExportId <= 0)
            {
                throw new ValidationException("Export ID must be greater than zero");
            }
        }
        
        /// <summary>
        ///     Gets the recurrence pattern from the source
        /// </summary>
        /// <param name="exportTypeId">Export type id</param>
        /// <returns>A RelationList with the recurrence pattern</returns>
        public RelationList<int, int> GetRecurrencePattern(int exportTypeId)
        {
            return GetRecurrencePattern(exportTypeId, null);
        }

        internal RelationList<int, int> GetRecurrencePattern(int exportTypeId, ITransactionHelper transaction)
        {
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            // Declared outside try so the value read inside can be returned after finally has
            // handled the transaction.
            RelationList<int, int> recurrencePatternList = null;
            try
            {
                var sqlDb = new ExportTypeConfigurationSqlDB();

                recurrencePatternList = sqlDb.ListRecurrencePattern(exportTypeId, transactionHelper);
            }
            catch (Exception)
            {
                _exportService.Logingformat("", "Error while Listing Recurrence Pattern.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            return recurrencePatternList;
        }

        /// <summary>
        ///     Gets a list of ExportTypeConfigurationCargo
        /// </summary>
        /// <returns>List of ExportTypeConfigurationCargo</returns>
        public List<ExportTypeConfigurationCargo> ListExportTypeConfiguration()
        {
            return ListExportTypeConfiguration(null);
        }

        internal List<ExportTypeConfigurationCargo> ListExportTypeConfiguration(ITransactionHelper transaction)
        {
            // Transaction handling is left to DataHelper.TransactionWrapper, which gets the
            // caller's transaction and supplies the helper t to the shared _sqlDb.
            return DataHelper.TransactionWrapper(transaction, t => _sqlDb.ListExportTypeConfiguration(t));
        }

        /// <summary>
        ///     Save the last run time of the export
        /// </summary>
        /// <param name="lastRun">Datetime of the last run</param>
        /// <param name="exportTypeId">Export type id</param>
        public void SaveLastRun(DateTime lastRun, int exportTypeId)
        {
            SaveLastRun(lastRun, exportTypeId, null);
        }

        internal void SaveLastRun(DateTime lastRun, int exportTypeId, ITransactionHelper transaction)
        {
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sqlDb = new ExportTypeConfigurationSqlDB();
                // lastRun and exportTypeId are passed through to the database layer unchanged.
                sqlDb.UpdateLastRun(lastRun, exportTypeId, transactionHelper);
                _exportService.Logingformat("", "Last run is Saved.", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
            }
            catch
            {
                _exportService.Logingformat("", "Error while Saving the Last Run.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                // Rethrown as in the other saves, so a caller does not take the last run as saved.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        ///     Saves the Export Recurrence Configuration
        /// </summary>
        /// <param name="list">The recurrence pattern</param>
        /// <param name="exportTypeId">The export type id</param>
        public void SaveExportTypeRecurrenceConfiguration(RelationList<int, int> list, int exportTypeId)
        {
            SaveExportTypeRecurrenceConfiguration(list, exportTypeId, null);
        }

        internal void SaveExportTypeRecurrenceConfiguration(RelationList<int, int> list, int exportTypeId, ITransactionHelper transaction)
        {
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sqlDb = new ExportTypeConfigurationSqlDB();

                // The existing pattern is deleted first and the list is then inserted in full, so
                // a save replaces the pattern rather than merging with it. An empty list therefore
                // leaves the type with no recurrence rows.
                sqlDb.DeleteExportTypeRecurrenceConfiguration(exportTypeId, transactionHelper);
                // A list that is not new is always iterated, and a new list is iterated only when
                // it has entries; either way an empty list inserts nothing.
                if (!list.IsNew || list.Count > 0)
                {
                    foreach (var pair in list)
                    {
                        // Each pair becomes one row from its First and Second values. For example,
                        // pairs (1,2) and (3,4) give two rows.
                        sqlDb.NewExportTypeRecurrenceConfiguration(pair.First, pair.Second, transactionHelper);
                    }
                }

                _exportService.Logingformat("", "Export Type Recurrence Configuration is saved.", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
            }
            catch (Exception)
            {
                _exportService.Logingformat("", "Error while Listing Recurrence Pattern.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                // Rethrown as in the other saves, so a caller's transaction is not committed with
                // the old pattern deleted and the new one partly stored.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        ///     Gets the export type from the export setup id
        /// </summary>
        /// <param name="setupId">The export setup Id</param>
        /// <returns>A string with the type</returns>
        public string GetExportType(int setupId)
        {
            return GetExportType(setupId, null);
        }

        internal string GetExportType(int setupId, ITransactionHelper transaction)
        {
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            // Starts empty; on failure the exception is rethrown, so this empty value is never
            // returned in that case.
            var str = string.Empty;

            try
            {
                var db = new ExportTypeConfigurationSqlDB();

                str = db.GetExportType(setupId, transactionHelper);
            }
            catch (Exception)
            {
                _exportService.Logingformat("", "Error while Getting Export Type.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            return str;
        }

        /// <summary>
        ///     Deletes the export type configuration
        /// </summary>
        /// <param name="id">Id of the export type configuration</param>
        /// <returns>Id of the deleted ExportTypeConfiguration</returns>
        public int DeleteExportTypeConfiguration(int id)
        {
            return DeleteExportTypeConfiguration(id, null);
        }

        internal int DeleteExportTypeConfiguration(int id, ITransactionHelper transaction)
        {
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                var sqlDb = new ExportTypeConfigurationSqlDB();

                // Recurrence rows for this id are removed before the configuration itself, in the
                // same transaction, so none remain for a deleted configuration.
                sqlDb.DeleteExportTypeRecurrenceConfiguration(id, transactionHelper);

                // Returns what the database delete reports; finally still runs after this return
                // and finalizes an own transaction.
                return sqlDb.DeleteExportTypeConfiguration(id, transactionHelper);
            }
            catch
            {
                // No message is logged here; the catch only aborts an own transaction and
                // rethrows.
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Has no public overload, so it is reachable only within the assembly. It can join a
        /// caller's transaction, or with null it runs in its own.
        /// </summary>
        internal void EmptySelectionValuesForScheduledExports(int exportSetupId, ITransactionHelper transaction)
        {
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Uses the shared _sqlDb with the export setup id; the outcome of the call is
                // neither returned nor logged on success.
                _sqlDb.EmptySelectionValuesForScheduledExports(exportSetupId, transactionHelper);
            }
            catch (Exception)
            {
                _exportService.Logingformat("", "Error while setting configuration selection empty.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
        }
    }
}
