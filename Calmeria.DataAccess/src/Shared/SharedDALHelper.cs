/*
 * Static helpers for writing through IDataHelper. One rewrites an id value in a chosen column of a
 * chosen table. The others pick the transactional or non-transactional ExecuteNonQuery overload
 * depending on whether a transaction was given.
 */
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess.Shared
{
    public static class SharedDALHelper
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SharedDALHelper));

        /// <summary>
        /// Updates every row whose columnToChange equals oldID to newId. tableName and
        /// columnToChange are pasted into the SQL as text, while both ids are bound as parameters.
        /// Failures are logged with the names and ids and rethrown.
        /// </summary>
        public static void ReplaceIdInGivenTableForGivenColumns<T>(string tableName, string columnToChange, T oldID, T newId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                tableName,
                columnToChange,
                oldID,
                newId,
                transaction

            });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            List<IDataParameter> parameterList = new List<IDataParameter>();
            parameterList.Add(DataHelper.GetParameter("newId", newId));
            parameterList.Add(DataHelper.GetParameter("oldID", oldID));

            // The helper's result decides the path: when it is null, the update runs without a
            // transaction.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                string query = "UPDATE " + tableName + " SET " + columnToChange + " = " + DataHelper.GetParameterName("newId") + " WHERE " + columnToChange + " = " + DataHelper.GetParameterName("oldID");
                if (t == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, query, parameterList.ToArray());
                }
                else
                {
                    dh.ExecuteNonQuery(t, CommandType.Text, query, parameterList.ToArray());
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while renaming column " + columnToChange + " in table " +
                               tableName + " from " + oldID + " to " + newId, e);
                // A bare throw keeps the caught exception and its stack trace.
                throw;
            }
        }

        public static int ExecuteNonQueryWrapper(this IDataHelper dh, CommandType commandType, string query,
            ITransactionHelper transaction = null)
        {
            // A null transaction, the default, selects the overload without one.
            return transaction != null
                ? dh.ExecuteNonQuery(transaction, commandType, query)
                : dh.ExecuteNonQuery(commandType, query);
        }

        /// <summary>
        /// Makes the same choice as the overload above, but forwards commandParameters to the
        /// command.
        /// </summary>
        public static int ExecuteNonQueryWrapper(this IDataHelper dh, CommandType commandType, string query,
            ITransactionHelper transaction = null, params IDataParameter[] commandParameters)
        {
            return transaction != null
                ? dh.ExecuteNonQuery(transaction, commandType, query, commandParameters)
                : dh.ExecuteNonQuery(commandType, query, commandParameters);
        }
    }
}
