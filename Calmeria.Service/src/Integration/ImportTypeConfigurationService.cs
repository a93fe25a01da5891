/*
 * Validates, stores and reads import type configurations, their recurrence pairs and their last
 * run time through ImportTypeConfigurationSqlDB. Every public method forwards to an internal
 * overload with a null transaction. Each internal overload gets a helper from
 * DataHelper.GetTransactionObject; when it created that helper itself, it aborts it on failure,
 * finalizes it in finally and rethrows. A caller that passes its own transaction can run several
 * of these calls on it, such as saving a configuration and then its recurrence pairs, and keeps
 * control of commit or abort. Outcomes are written to the UI log through an IntegrationBase
 * instance.
 */
using System;
using System.Text;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.DataAccess.Integration;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System.Linq;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Integration
{
    public class ImportTypeConfigurationService : AbstractService
    {
        /// <summary>
        /// Used only for its Logingformat overload, which writes INFO and ERROR lines to the UI
        /// log.
        /// </summary>
        private readonly IntegrationBase _integrationBase= new IntegrationBase();
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ImportTypeConfigurationService));

        /// <summary>Default constructor
        /// 
        /// </summary>
        public ImportTypeConfigurationService()
        {
            _log.TraceEntry();
            _log.TraceExit();
        }


        /// <summary>
        /// Public entry point; the configuration is validated and then inserted or updated in a
        /// transaction of its own.
        /// </summary>
        public void SaveImportTypeConfiguration(ImportTypeConfigurationCargo importTypeConfiguration)
        {
            SaveImportTypeConfiguration(importTypeConfiguration, null);
        }

        internal void SaveImportTypeConfiguration(ImportTypeConfigurationCargo importTypeConfiguration, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { importTypeConfiguration, transaction });

			// Runs the Enterprise Library validation rules declared for the cargo type before any
			// database work, so invalid input never opens a transaction.
			Microsoft.Practices.EnterpriseLibrary.Validation.ValidationResults validationResults = Microsoft.Practices.EnterpriseLibrary.Validation.Validation.Validate(importTypeConfiguration);
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			int valCount = 0;
			// Every result is counted and added as one Key/Message line; with two failures the
			// exception text reads "2 validation errors" followed by both lines.
			foreach (Microsoft.Practices.EnterpriseLibrary.Validation.ValidationResult validationResult in validationResults)
			{
				valCount++;
				result.AppendLine(string.Format("Key: {0}, Message: {1}", validationResult.Key, validationResult.Message));
			}
			// The throw sits outside the try, so invalid input gets no UI log line and there is no
			// helper to abort.
			if (!validationResults.IsValid)
			{
				throw new ArgumentException(string.Format("ImportType Configuration cargo {0} validation errors, and not saved. Details: {1}", valCount, result));
			}
            // With a null transaction a helper is created here and owned by this method; a
            // caller's transaction is only used and is never aborted or finalized here.
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sqlDB = new ImportTypeConfigurationSqlDB();
                // The cargo's IsNew flag alone chooses between insert and update; no other check
                // is made here.
                if (importTypeConfiguration.IsNew)
                    {

                        sqlDB.NewImportTypeConfiguration(importTypeConfiguration, transactionHelper);
                    }
                else
                {

                    sqlDB.UpdateImportTypeConfiguration(importTypeConfiguration, transactionHelper);
                }

                _integrationBase.Logingformat("", "Import Type Configuration is Saved.", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
            }
            catch (Exception e)
            {
                _integrationBase.Logingformat("", "Error while saving Import Type Configuration.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                _log.TraceCatch(e);
                // Abort runs before finally calls FinalizeTransaction, and only for a self-owned
                // helper.
                if (transaction == null)
                        transactionHelper.Abort();
                _log.TraceCatch(e);
                // Save errors are rethrown, as in the other methods of this class.
                throw;
            }
            finally
            {
                    if (transaction == null)
                        transactionHelper.FinalizeTransaction();
            }

            _log.TraceExit();

        }


        /// <summary>
        /// Public entry point; reads one configuration by import type in a transaction of its own.
        /// </summary>
        public ImportTypeConfigurationCargo GetImportTypeConfiguration(int importType)
        {
            return GetImportTypeConfiguration(importType, null);
        }

        internal ImportTypeConfigurationCargo GetImportTypeConfiguration(int importType, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { importType, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            var sqlDB = new ImportTypeConfigurationSqlDB();
            ImportTypeConfigurationCargo retVal = null;
            try
            {
                    // The cargo is returned as the SQL layer gives it; this method adds no check
                    // for an unknown import type.
                    retVal = sqlDB.GetImportTypeConfiguration(importType, transactionHelper);
            }
            catch (Exception e)
            {
                _integrationBase.Logingformat("", "Error while retrieving Import Type Configuration.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                _log.TraceCatch(e);
                if (transaction == null)
                    transactionHelper.Abort();
                throw;
            }
            finally
            {
                if(transaction==null)
                    transactionHelper.FinalizeTransaction();
            }
            _log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Public entry point; reads the recurrence pairs in a transaction of its own.
        /// </summary>
        public RelationList<int,int> GetRecurrencePattern(int importTypeID)
        {
            return GetRecurrencePattern(importTypeID, null);
        }

        /// <summary>
        /// Returns the recurrence pairs for one import type; a failed read is rethrown after aborting.
        /// </summary>
        internal RelationList<int, int> GetRecurrencePattern(int importTypeID, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { importTypeID, transaction });

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            var sqlDB = new ImportTypeConfigurationSqlDB();
            RelationList<int, int> retVal = null;

            try
            {
                  retVal = sqlDB.ListRecurrencePattern(importTypeID, transactionHelper);
                
            }
            catch (Exception e)
            {
                _log.TraceCatch(e);
                _integrationBase.Logingformat("", "Error while Listing Recurrence Pattern.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                        transactionHelper.Abort();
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
        /// Public entry point listing the stored configurations in a transaction of its own.
        /// </summary>
        public GeneriskIdOgCargoListe<int, ImportTypeConfigurationCargo> ListImportTypeConfiguration()
        {
            return ListImportTypeConfiguration(null);
        }

        internal GeneriskIdOgCargoListe<int, ImportTypeConfigurationCargo> ListImportTypeConfiguration(ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { transaction });

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            var sqlDB = new ImportTypeConfigurationSqlDB();
            GeneriskIdOgCargoListe<int, ImportTypeConfigurationCargo> retval = null;
            try
            {
                // The list comes back as the SQL layer builds it; a failure aborts a self-owned
                // helper and is rethrown.
                retval = sqlDB.ListImportTypeConfiguration(transactionHelper);
            }
            catch (Exception e)
            {
                _log.TraceCatch(e);
                _integrationBase.Logingformat("", "Error while Listing Import Type Configuration.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                        transactionHelper.Abort();
                throw;
            }
            finally
            {
                        if (transaction == null)
                            transactionHelper.FinalizeTransaction();
            }

            _log.TraceExit(retval);
            return retval;
        }

        /// <summary>
        /// Public entry point; stores the last run time for one import type.
        /// </summary>
        public void SaveLastRun(DateTime lastRun, int importTypeID)
        {
            SaveLastRun(lastRun, importTypeID, null);
        }

        /// <summary>
        /// Any failure is logged to the user log and rethrown, so the caller does not take the last
        /// run as stored.
        /// </summary>
        internal void SaveLastRun(DateTime lastRun, int importTypeID, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { lastRun , importTypeID, transaction});

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                var sqlDB = new ImportTypeConfigurationSqlDB();
                    // The INFO line below is logged only when the update returned without
                    // throwing.
                    sqlDB.UpdateLastRun(lastRun, importTypeID, transactionHelper);
                    _integrationBase.Logingformat("", "Last run is Saved.", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
            }
            catch
            {
                // This catch has no exception variable, so unlike the other methods nothing goes
                // to the trace log; only the UI log line is written before the abort and rethrow.
                _integrationBase.Logingformat("", "Error while Saving the Last Run.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                        transactionHelper.Abort();
                throw;
            }
            finally
            {
                        if (transaction == null)
                            transactionHelper.FinalizeTransaction();
                    
            }

            _log.TraceExit();

        }

        /// <summary>
        /// Public entry point; replaces the whole recurrence set for one import type in a
        /// transaction of its own.
        /// </summary>
        public void SaveImportTypeRecurrenceConfiguration(RelationList<int, int> list, int importTypeID)
        {
            SaveImportTypeRecurrenceConfiguration(list, importTypeID, null);
        }

        internal void SaveImportTypeRecurrenceConfiguration(RelationList<int, int> list, int importTypeID, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { list, importTypeID ,transaction});

           var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sqlDB = new ImportTypeConfigurationSqlDB();
                    // Existing rows are deleted first and the list is then inserted pair by pair,
                    // so the stored set is rebuilt from list. With a self-owned helper, a failed
                    // insert aborts the same helper the delete ran on.
                    sqlDB.DeleteImportTypeRecurrenceConfiguration(importTypeID, transactionHelper);
                    // A new, empty list skips the loop, and a non-new empty list runs it zero
                    // times, so both leave only the delete. A null list throws here, after the
                    // delete, and takes the abort path.
                    if (!(list.IsNew && list.Count == 0))
                    {
                        foreach (SupportLibrary.SupportLib.Pair<int, int> pair in list)
                        {
                            // Each pair's First and Second are stored as one recurrence row;
                            // duplicate pairs are passed on as they are.
                            sqlDB.NewImportTypeRecurrenceConfiguration(pair.First, pair.Second, transactionHelper);
                        }
                    }

                    _integrationBase.Logingformat("", "Import Type Recurrence Configuration is saved.", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
            }
            catch (Exception e)
            {
                _integrationBase.Logingformat("", "Error while Listing Recurrence Pattern.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                _log.TraceCatch(e);
                if (transaction == null)
                        transactionHelper.Abort();
                throw;
            }
            finally
            {
                        if (transaction == null)
                            transactionHelper.FinalizeTransaction();
            }

            // Reached only when the delete and every insert returned without throwing.
            _log.TraceExit();
        }
    }
}
