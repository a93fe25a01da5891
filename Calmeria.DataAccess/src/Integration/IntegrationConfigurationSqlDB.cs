/*
 * Loads and saves the scheduler recurrence time kept in the Integration table. It follows the same
 * pattern as ImportTypeConfigurationSqlDB: a fresh data helper, an optional caller transaction,
 * and every failure wrapped in CouldNotFetchDataException. Unlike that class, it makes no explicit
 * trace calls.
 */
using System;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo.Integration;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Integration
{
    [LogAttribute]
    public class IntegrationConfigurationSqlDB: AbstractDataAccess
    {
        public IntegrationConfigurationSqlDB()
        {
        }

        /// <summary>
        /// Returns the value from the first row of Integration, or null when the table is empty;
        /// any further rows are ignored.
        /// </summary>
        public IntegrationConfigurationCargo GetIntegrationConfiguration(ITransactionHelper transaction)
        {
            IntegrationConfigurationCargo integrationConfiguration = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            string sqlText = "SELECT schedulerRecurrenceTime FROM Integration";

            try
            {
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlText);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText);

                if (reader.Read())
                {
                    IntegrationConfigurationReader itreader = new IntegrationConfigurationReader(reader);
                    integrationConfiguration = new IntegrationConfigurationCargo(itreader.SchedulerTimeRecurrence);
                }
            }

            catch (DbException e)
            {
                // Unlike the import-type methods, the DbException is kept as the inner exception,
                // here and in the update.
                throw new CouldNotFetchDataException("Get Integration Configuration Failed", e);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving Integration Configuration setup: ", e);
            }
            finally
            {
                // Closes the reader whether the read succeeded or threw.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return integrationConfiguration;
        }

        /// <summary>
        /// The statement has no WHERE clause, so it sets schedulerRecurrenceTime on every row of
        /// Integration, which matches the first-row read above. A null cargo fails while the
        /// parameters are built, and the resulting NullReferenceException surfaces wrapped in
        /// CouldNotFetchDataException.
        /// </summary>
        public void UpdateIntegrationConfiguration(IntegrationConfigurationCargo integrationConfiguration, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string stmt = "UPDATE Integration "
                        + "SET schedulerRecurrenceTime = " + DataHelper.GetParameterName("SchedulerTimeRecurrence");

            try
            {
                IDataParameter[] sqlParm = { DataHelper.GetParameter("SchedulerTimeRecurrence", integrationConfiguration.SchedulerTimeRecurrence)};

                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, stmt, sqlParm);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, stmt, sqlParm);
            }

            catch (DbException e)
            {
                throw new CouldNotFetchDataException("Update Integration Configuration Failed ", e);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating Import Type Configuration setup: ", e);
            }
        }
    }
}
