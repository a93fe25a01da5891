/*
 * Provides per-user configuration reads, writes and deletes by delegating each call to one
 * ConfigurationSqlDB object held by the service. Every public method forwards to an internal
 * overload with a null transaction. That overload gets a transaction object from DataHelper and
 * calls the data layer. Only when it created the transaction itself does it abort it on error and
 * finalize it afterward. Internal callers can pass their own ITransactionHelper so several calls
 * share one unit of work, and then aborting and finalizing stay with them.
 */
using System.Collections.Generic;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Configuration;
using Calmeria.DataAccess.Configuration;
using System.Linq;
using SupportLibrary.Extensions;

namespace Calmeria.Service.Configuration
{
    public class ConfigurationDBService : AbstractService, IConfigurationService
    {
        /// <summary>
        /// One data-access instance is created per service object and reused by every call; the
        /// transaction is passed in on each call rather than stored here.
        /// </summary>
        private readonly ConfigurationSqlDB _configurationSqlDb = new ConfigurationSqlDB();
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ConfigurationDBService));

        /// <summary>
        /// Runs in its own transaction: passing null makes the internal overload create it, abort
        /// it on failure and finalize it.
        /// </summary>
        public List<ConfigurationCargo> GetUserSpecificSettings(string userName)
        {
            return GetUserSpecificSettings(userName, null);
        }

        /// <summary>
        /// For callers in the same assembly that already hold a transaction. When transaction is
        /// non-null, this method neither aborts nor finalizes it, so a failure only propagates and
        /// the caller decides the outcome.
        /// </summary>
        internal List<ConfigurationCargo> GetUserSpecificSettings(string userName, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, transaction);
            // Ownership is decided by testing the original transaction argument for null, not
            // internalTransaction.
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            List<ConfigurationCargo> retVal;
            try
            {
                retVal = _configurationSqlDb.GetUserSpecificSettings(userName, internalTransaction);
            }
            catch (System.Exception ex)
            {
                // Only a transaction created here is aborted. The bare throw rethrows the original
                // exception with its stack, and the finally block still runs, so an owned
                // transaction sees Abort followed by FinalizeTransaction.
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                // Runs on both the success and failure paths, so an owned transaction is finalized
                // once either way.
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            // Reached only when the query succeeded, so a failed call writes an entry trace but no
            // exit trace.
            Log.TraceExit(retVal);
            return retVal;
        }

        public List<ConfigurationCargo> GetSingleValueSettingForUser(string userName, string settingName, string domainName)
        {
            return GetSingleValueSettingForUser(userName, settingName, domainName, null);
        }

        /// <summary>
        /// Follows the same ownership rule as GetUserSpecificSettings and returns the data layer's
        /// list for one setting name within a domain unchanged.
        /// </summary>
        internal List<ConfigurationCargo> GetSingleValueSettingForUser(string userName, string settingName, string domainName, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, settingName, domainName, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            List<ConfigurationCargo> retVal;
            try
            {
                retVal = _configurationSqlDb.GetSingleValueSettingForUser(userName, settingName, domainName, internalTransaction);
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        public void DeleteSingleSetting(string userName, string settingName, string domainName)
        {
            DeleteSingleSetting(userName, settingName, domainName, null);
        }

        internal void DeleteSingleSetting(string userName, string settingName, string domainName, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, settingName, domainName, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                _configurationSqlDb.DeleteSingleSetting(userName, domainName, settingName, internalTransaction);
                // The exit trace is written inside the try here, so it comes before an owned
                // transaction is finalized, whereas the read methods trace after the finally
                // block.
                Log.TraceExit();
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
        }

        public List<ConfigurationCargo> GetManySingleValueSettingsForUser(string userName, string[] settingNames, string domainName)
        {
            return GetManySingleValueSettingsForUser(userName, settingNames, domainName, null);
        }

        /// <summary>
        /// Hands the whole settingNames array to the data layer in one call.
        /// GetManyMultipleValueSettingsValues below instead issues one query per name.
        /// </summary>
        internal List<ConfigurationCargo> GetManySingleValueSettingsForUser(string userName, string[] settingNames, string domainName, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, settingNames, domainName, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            List<ConfigurationCargo> retVal;
            try
            {
                retVal = _configurationSqlDb.GetManySingleValueSettingsForUser(userName, settingNames, domainName, internalTransaction);
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        public List<string> GetMultipleValueSettingValues(string userName, string valueName)
        {
            return GetMultipleValueSettingValues(userName, valueName, null);
        }

        /// <summary>
        /// Returns the stored values of one multiple-value setting. It uses the data layer's
        /// GetManyMultipleValueSettingsValues, which takes a single value name.
        /// </summary>
        internal List<string> GetMultipleValueSettingValues(string userName, string valueName, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, valueName, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            List<string> retVal;
            try
            {
                retVal = _configurationSqlDb.GetManyMultipleValueSettingsValues(userName, valueName, internalTransaction);
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        public Dictionary<string, List<string>> GetManyMultipleValueSettingsValues(string userName, string[] valueNames)
        {
            return GetManyMultipleValueSettingsValues(userName, valueNames, null);
        }

        internal Dictionary<string, List<string>> GetManyMultipleValueSettingsValues(string userName, string[] valueNames, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, valueNames, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            // Each name in valueNames becomes a key that maps to its value list, and the names are
            // queried one by one under the same transaction. A null array throws in the foreach. A
            // null or repeated name makes Dictionary.Add throw; for example, {"x","x"} fails on
            // the second "x" after one query has already run, and an owned transaction is then
            // aborted.
            Dictionary<string, List<string>> retVal = new Dictionary<string, List<string>>();

            try
            {
                foreach (var valueName in valueNames)
                {
                    retVal.Add(valueName, _configurationSqlDb.GetManyMultipleValueSettingsValues(userName, valueName, internalTransaction));
                }
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        public void DeleteAllMultipleValueSettings(string userName, string valueName)
        {
            DeleteAllMultipleValueSettings(userName, valueName, null);
        }

        internal void DeleteAllMultipleValueSettings(string userName, string valueName, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, valueName, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                _configurationSqlDb.DeleteMultipleValueSettings(userName, valueName, internalTransaction);
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            // Written after the finally block, so it appears only once an owned transaction has
            // been finalized successfully.
            Log.TraceExit();
        }

        public void UpdateManyMultipleValueSettings(string userName, string valueName, List<string> newValues)
        {
            UpdateManyMultipleValueSettings(userName, valueName, newValues, null);
        }

        /// <summary>
        /// Brings the stored values for valueName in line with newValues: it reads the current
        /// values, saves the additions and removes the leftovers, all under one transaction. A null
        /// newValues throws while the two lists are built, before anything is written.
        /// </summary>
        internal void UpdateManyMultipleValueSettings(string userName, string valueName, List<string> newValues, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, valueName, newValues, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                var existingValues = _configurationSqlDb.GetManyMultipleValueSettingsValues(userName, valueName, internalTransaction);

                // valuesToSave collects the stored values that are absent from newValues, and
                // these are the ones removed below. Example: stored {a,b} and newValues {b,c} give
                // valuesToSave = [a], which is deleted, and valuesToDelete = [c], which is saved,
                // while b is left untouched.
                var valuesToSave = existingValues.Where(v => !newValues.Contains(v)).ToList();
                // valuesToDelete holds the new values that are not yet stored, and these are the
                // ones saved. Contains is a linear search, so the comparison costs roughly stored
                // count times new count. A value repeated in newValues and not yet stored appears
                // here twice and is sent to the save call twice.
                var valuesToDelete = newValues.Where(x => !existingValues.Contains(x)).ToList();

                if (valuesToDelete.Count > 0)
                {
                    // Additions are split with Batch(100) and sent as one
                    // SaveAllMultipleValueSettings call per batch, and they are made before any
                    // removals.
                    var aValuesBatches = valuesToDelete.Batch(100);
                    foreach (var batch in aValuesBatches)
                    {
                        _configurationSqlDb.SaveAllMultipleValueSettings(userName, valueName, batch.ToList(), internalTransaction);
                    }
                }

                // Removals go to the data layer as one unbatched call. With an empty newValues,
                // every stored value lands in valuesToSave and is removed here while nothing is
                // saved.
                if (valuesToSave.Count > 0)
                {
                    _configurationSqlDb.DeleteAllMultipleValueSettingsWithGivenValues(userName, valueName, valuesToSave, internalTransaction);
                }
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public void SaveSetting(ConfigurationCargo cargo)
        {
            SaveSetting(cargo, null);
        }

        /// <summary>
        /// No check of cargo is made here; it is handed to the data layer as is, under the chosen
        /// transaction.
        /// </summary>
        internal void SaveSetting(ConfigurationCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                _configurationSqlDb.SaveSetting(cargo, internalTransaction);
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public void DeleteAllSettingsForUsername(string userName)
        {
            DeleteAllSettingsForUsername(userName, null);
        }

        internal void DeleteAllSettingsForUsername(string userName, ITransactionHelper transaction)
        {
            Log.TraceEntry(userName, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Both deletes share one transaction. If the second call fails on a transaction
                // created here, Abort is called after the first delete has already run. The second
                // call passes null for both the value name and the value list, so their meaning is
                // left to the data layer.
                _configurationSqlDb.DeleteAllUsersSettings(userName, internalTransaction);
                _configurationSqlDb.DeleteAllMultipleValueSettingsWithGivenValues(userName, null, null, internalTransaction);
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public void UpdateSetting(ConfigurationCargo cargo)
        {
            UpdateSetting(cargo, null);
        }

        /// <summary>
        /// Mirrors SaveSetting but calls UpdateSetting on the data layer, with the same abort and
        /// finalize handling and an exit trace only on success.
        /// </summary>
        internal void UpdateSetting(ConfigurationCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var internalTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                _configurationSqlDb.UpdateSetting(cargo, internalTransaction);
            }
            catch (System.Exception ex)
            {
                if (transaction == null)
                    internalTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    internalTransaction.FinalizeTransaction();
            }
            Log.TraceExit();
        }
    }
}
