/*
 * Reads and saves the integration configuration through IntegrationConfigurationSqlDB, logging
 * success and failure through an IntegrationBase instance. Public methods run without a caller
 * transaction, while the internal overloads accept one so the work joins a larger unit. Either way
 * the call ends in inc or ind with a transaction parameter. That method gets a helper from
 * DataHelper and aborts or finalizes it only when the caller passed null, leaving an outside
 * transaction for its owner to close. Saving validates the cargo first and writes to the database
 * only when the cargo reports changes.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration;
using Calmeria.DataAccess.Integration;
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Calmeria.Service.Integration
{
    [Log]
    public class IntegrationConfigurationService : AbstractService
    {
        /// <summary>
        /// Used here only for log messages; each service instance holds its own.
        /// </summary>
        private readonly IntegrationBase _integrationBase = new IntegrationBase();

        public IntegrationConfigurationService()
            : base()
        {
        }

        public IntegrationConfigurationCargo GetIntegrationConfiguration()
        {
            return inc();
        }

        internal IntegrationConfigurationCargo GetIntegrationConfiguration(ITransactionHelper transaction)
        {
            return inc(transaction);
        }

        public void SaveIntegrationConfiguration(IntegrationConfigurationCargo integrationConfiguration)
        {
            ind(integrationConfiguration);
        }

        internal void SaveIntegrationConfiguration(IntegrationConfigurationCargo integrationConfiguration, ITransactionHelper transaction)
        {
            ind(integrationConfiguration, transaction);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IntegrationConfigurationCargo inc() => GetIntegrationConfiguration(null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IntegrationConfigurationCargo inc(ITransactionHelper transaction)
        {
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);

            try
            {
                IntegrationConfigurationSqlDB dbIntegrationConfiguration = new IntegrationConfigurationSqlDB();
                return dbIntegrationConfiguration.GetIntegrationConfiguration(th);
            }
            catch (Exception)
            {
                // Logs the failure, aborts the transaction only if this method owns it, and then
                // rethrows the original exception unchanged.
                _integrationBase.Logingformat("", "Error while Getting Integration Configuration", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                // Runs after the return or the abort; an outside transaction stays open for its
                // caller to commit or abort.
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void ind(IntegrationConfigurationCargo integrationConfiguration) => SaveIntegrationConfiguration(integrationConfiguration, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void ind(IntegrationConfigurationCargo integrationConfiguration, ITransactionHelper transaction)
        {
            // Validation runs before any transaction is obtained, so invalid input never opens
            // one.
            ValidationResults results = Validation.Validate(integrationConfiguration);
            int validationResultsCount = 0;
            StringBuilder validationResults = new StringBuilder();

            foreach (ValidationResult result in results)
            {
                validationResultsCount++;
                validationResults.AppendLine("Key: " + result.Key + ", Message: " + result.Message);
            }

            if (!results.IsValid)
            {
                // The message carries the error count, followed by one "Key: ..., Message: ..."
                // line per result.
                throw new ArgumentException(string.Format("Integration Configuration cargo {0} validation errors, and not saved. Details: ", validationResultsCount) + validationResults.ToString());
            }

            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // An unchanged cargo skips the update, yet the info message below is still logged.
                if (integrationConfiguration.IsChanged)
                {
                    IntegrationConfigurationSqlDB dbIntegrationConfiguration = new IntegrationConfigurationSqlDB();
                    dbIntegrationConfiguration.UpdateIntegrationConfiguration(integrationConfiguration, th);
                }
                _integrationBase.Logingformat("", "Integration Configuration is Saved", TraceLogManager.LoggingLevelsEnum.INFO, false, false);
            }
            catch (Exception)
            {
                _integrationBase.Logingformat("", "Error while Saving Integration Configuration", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                // Same ownership rule as in inc: only a helper obtained here is finalized here.
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }
        }
    }
}
