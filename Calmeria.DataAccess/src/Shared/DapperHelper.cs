/*
 * Wraps Dapper calls so each runs on the connection and transaction held by an ITransactionHelper
 * and picks up the cancellation token from the current async context. Every public method builds
 * its CommandDefinition through GetCommandDefinition and then calls the matching Dapper extension
 * on transaction.Connection. Because of that, a non-null transaction is required throughout.
 */
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess.Shared
{
    public static class DapperHelper
    {
        public static T ExecuteScalar<T>(string sql, object parameters, ITransactionHelper transaction)
        {
            CommandDefinition commandDefinition = GetCommandDefinition(transaction, sql, parameters);
            return transaction.Connection.ExecuteScalar<T>(commandDefinition);
        }

        public static int Execute(string sql, ITransactionHelper transaction)
        {
            // Passes null parameters, for SQL with no placeholders.
            return Execute(sql, null, transaction);
        }

        public static int Execute(string sql, object parameters, ITransactionHelper transaction)
        {
            CommandDefinition commandDefinition = GetCommandDefinition(transaction, sql, parameters);
            return transaction.Connection.Execute(commandDefinition);
        }

        public static T QueryFirstOrDefault<T>(string sql, object parameters, ITransactionHelper transaction)
        {
            CommandDefinition commandDefinition = GetCommandDefinition(transaction, sql, parameters);
            return transaction.Connection.QueryFirstOrDefault<T>(commandDefinition);
        }

        public static T QuerySingle<T>(string sql, object parameters, ITransactionHelper transaction)
        {
            CommandDefinition commandDefinition = GetCommandDefinition(transaction, sql, parameters);
            return transaction.Connection.QuerySingle<T>(commandDefinition);
        }

        public static T QuerySingleOrDefault<T>(string sql, object parameters, ITransactionHelper transaction)
        {
            CommandDefinition commandDefinition = GetCommandDefinition(transaction, sql, parameters);
            return transaction.Connection.QuerySingleOrDefault<T>(commandDefinition);
        }
        
        public static IEnumerable<TReturn> Query<T, T1, T2, TReturn>(string sql, object parameters, Func<T, T1, T2, TReturn> mapper, string splitOn, ITransactionHelper transaction)
        {
            CommandDefinition commandDefinition = GetCommandDefinition(transaction, sql, parameters);
            // Runs Dapper's async multi-mapping query and blocks on Result. The mapper receives
            // the three row parts split at the splitOn columns, and a failure surfaces wrapped in
            // an AggregateException.
            return transaction.Connection.QueryAsync(commandDefinition, mapper, splitOn).Result;
        }

        public static IEnumerable<T> Query<T>(string sql, ITransactionHelper transaction)
        {
            return Query<T>(sql, null, transaction);
        }

        public static IEnumerable<T> Query<T>(string sql, object parameters, ITransactionHelper transaction)
        {
            CommandDefinition commandDefinition = GetCommandDefinition(transaction, sql, parameters);
            return transaction.Connection.Query<T>(commandDefinition);
        }

        public static IEnumerable<dynamic> Query(string sql, object parameters, ITransactionHelper t)
        {
            // Dapper materialises rows requested as object as its dynamic row type, so each item
            // can be read by column name.
            return Query<object>(sql, parameters, t);
        }

        private static CommandDefinition GetCommandDefinition(ITransactionHelper t, string sql, object parameters)
        {
            // The token comes from the async context, so cancelling that context can cancel the
            // command.
            var ct = AsyncContextUsageHelper.GetCancellationTokenOrDefaultFromContext();
            return new CommandDefinition(sql, parameters, t.Transaction, cancellationToken: ct);
        }

        /// <summary>
        /// Extension for DynamicParameters. The DateTime goes through DataHelper.EmptyDateTime2Null
        /// and is always typed DbType.DateTime, so a null value still carries a SQL type.
        /// </summary>
        public static void AddNullableDateTimeParameter(this DynamicParameters parameters, string paramName, DateTime paramValue)
        {
            parameters.Add(paramName, value: DataHelper.EmptyDateTime2Null(paramValue), dbType: DbType.DateTime);
        }
    }
}
