/*
 * Turns a list of values into SQL fragments for IN, NOT IN and JOIN filters. Short non-string
 * lists are written inline through SQLHelper or a table variable. Longer lists, string lists and
 * every GetJoinPart list go into '#' temp tables named from the caller's member name and a random
 * prefix. CreateTempTableAndInsertData dedupes the values, reuses a table already holding them,
 * and loads by batched INSERT, table-valued parameter or SqlBulkCopy depending on count. Tables
 * are tracked in _existingTempTables and dropped on Dispose, so fragments must run in the same
 * session before disposal.
 */
using Calmeria.DataAccess.Felles;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Dapper;
using Microsoft.Data.SqlClient;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;

namespace Calmeria.DataAccess.Shared
{
    public sealed class SqlInPartHelper : AbstractDataAccess, IDisposable
    {
        private readonly IDataHelper _dh;
        private readonly ITransactionHelper _transaction;
        private readonly string _tempTableNameStart;
        private readonly string _primaryKeyNameStart;
        private readonly int _inlineParameterThreshold;
        private readonly int _batchSize;

        /// <summary>
        /// Holds one entry per table this instance created and still keeps: name, column, distinct
        /// count and content hash. A table is reused only when all four match, and Dispose drops
        /// every entry.
        /// </summary>
        private readonly List<(string TempTableName, string ColumnName, int ItemCount, int ContentHash)> _existingTempTables = new List<(string, string, int, int)>();
        
        /// <summary>
        /// The single column of each temp table, and the name the JOIN fragments and inserts refer
        /// to.
        /// </summary>
        public static string TempTableColumnName => "Id";

        /// <summary>
        /// Only string, int and long are supported, and GetColumnType throws for any other T.
        /// Strings take the database collation so comparisons with regular columns don't hit a
        /// collation mismatch with tempdb.
        /// </summary>
        private static readonly Dictionary<Type, string> _columnTypes = new Dictionary<Type, string>
        {
            { typeof(string), "nvarchar(255) COLLATE DATABASE_DEFAULT"},
            { typeof(int), "int"},
            { typeof(long), "bigint"},
        };

        /// <summary>
        /// The CallerMemberName attribute fills callingMethodName with the calling member's name
        /// unless it is passed. A null transaction is accepted here, but the TVP and bulk-copy
        /// paths use _transaction's connection.
        /// </summary>
        public SqlInPartHelper(
            ITransactionHelper transaction = null,
            int batchSize = 200,
            int inlineParameterThreshold = 1000,
            [CallerMemberName] string callingMethodName = "")
        {
            int maxAllowedParameters = 2100;
            // Only the upper bound is checked; SQL Server accepts at most 2100 parameters per
            // request.
            if (inlineParameterThreshold > maxAllowedParameters)
            {
                throw new ArgumentException($"inlineParameterThreshold cannot be greater than {maxAllowedParameters}, as that's the maximum number of IN parameters allowed in SQL Server. Current value: {inlineParameterThreshold}");
            }

            if (batchSize <= 0)
            {
                throw new ArgumentException($"batchSize must be greater than 0!");
            }

            _dh = DataHelper.GetDataHelperObject();
            _transaction = transaction;
            // Example: a 70-character member name is cut to its first 50 characters. That gives
            // '#' + 50 + '_' + 20 = 72 characters before a suffix such as _inPart_ and the column
            // name are added.
            int tempTableNameLength = Math.Min(callingMethodName.Length, 50); //table name can be 128 characters max, and max index id takes 40 extra characters
            string shortCallingMethodName = callingMethodName.Substring(0, tempTableNameLength);
            // The 32-digit 'N' form is cut to 20 hex digits. The same prefix goes into both the
            // table and key names, so two instances in one session get different tables.
            string applicationUniqueGuid = Guid.NewGuid().ToString("N").Substring(0, 20);
            _tempTableNameStart = $"#{shortCallingMethodName}_{applicationUniqueGuid}";
            int primaryKeyNameLength = Math.Min(callingMethodName.Length, 20); //primary key name can be 128 characters max
            string shortCallingMethodName2 = callingMethodName.Substring(0, primaryKeyNameLength);
            _primaryKeyNameStart = $"PK_{shortCallingMethodName2}_{applicationUniqueGuid}";
            _inlineParameterThreshold = inlineParameterThreshold;
            _batchSize = batchSize;
        }

        /// <summary>
        /// Returns an empty string for an empty list, so the caller must leave the condition out.
        /// With the default threshold of 1000, 500 ints go inline through SQLHelper.ExpandInClause,
        /// while 1500 ints or any strings are loaded into a temp table and referenced by subquery.
        /// Any() and Count() each enumerate data.
        /// </summary>
        public string GetInPart<T>(IEnumerable<T> data, string columnName)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (!data.Any())
            {
                return "";
            }

            // Doubled braces leave a literal {0} placeholder, so columnName a.id gives a.id IN
            // ({0}).
            var whereStatementTemplate = $"{columnName} IN ({{0}})";

            if (data.Count() <= _inlineParameterThreshold && typeof(T) != typeof(string)) // Parsing a lot of strings into a VALUES statement is crazy slow
            {
                return SQLHelper.ExpandInClause(whereStatementTemplate, data, 1000);
            }
            else
            {
                // The name depends only on the prefix and columnName, so a second call for the
                // same column reuses or replaces the same table.
                var tempTableName = _tempTableNameStart + "_inPart_" + columnName;
                CreateTempTableAndInsertData(data, tempTableName, columnName);
                return string.Format(whereStatementTemplate, $"SELECT * FROM [tempdb].[dbo].[{tempTableName}]");
            }
        }

        public (QueryWithParameters? Ids, QueryWithParameters JoinStatement) GetJoinIdsWithListPart<T>(IEnumerable<T> ids, string columnName, bool shouldAddLeft = false)
        {
            if (ids == null)
            {
                throw new ArgumentNullException(nameof(ids));
            }

            // Checked on every call: with a threshold above 1000, an inline list could exceed the
            // VALUES row limit, so that configuration is refused outright.
            var batchSizeLimit = 1000; // 1000 is the maximum number of rows that INSERT INTO statement can accept
            if (_inlineParameterThreshold > batchSizeLimit)
            {
                throw new InvalidOperationException($"The amount of values in an INSERT statement cannot exceed {batchSizeLimit}. Please change {nameof(_inlineParameterThreshold)}");
            }

            // Values are deduplicated first, so 1, 1, 2 becomes two rows and repeated ids add no
            // duplicate join matches.
            var distinctIds = ids.Distinct().ToList();
            if (distinctIds.Count == 0)
            {
                return (null, null);
            }
            QueryWithParameters? declareIds = null;
            // shouldAddLeft turns the inner JOIN into a LEFT JOIN, and the ids alias must not
            // clash with aliases in the caller's query.
            var joinStatement = new QueryWithParameters { Query = $"{(shouldAddLeft ? "LEFT" : "")} JOIN @Ids ids ON {columnName} = ids.Id" };
            if (distinctIds.Count <= _inlineParameterThreshold && typeof(T) != typeof(string)) // Parsing a lot of strings into a VALUES statement is crazy slow
            {
                var idsString = SQLHelper.ExpandValuesList(distinctIds);
                var joinTableType = GetColumnType<T>();
                declareIds = new QueryWithParameters
                {
                    Query = $@" DECLARE @Ids TABLE (Id {joinTableType});
                        INSERT INTO @Ids VALUES {idsString};"
                };
            }
            else
            {
                var tempTableName = _tempTableNameStart + "_joinIdsWithListPart_" + columnName;
                CreateTempTableAndInsertData(distinctIds, tempTableName, columnName);
                // The temp-table path swaps in a JOIN on the temp table and declares no table
                // variable.
                joinStatement.Query = $"{(shouldAddLeft ? "LEFT" : "")} JOIN [tempdb].[dbo].[{tempTableName}] ids ON {columnName} = ids.{TempTableColumnName}";
            }
            return (declareIds, joinStatement);
        }

        /// <summary>
        /// Always uses a temp table, whatever the size. Empty input gives an empty string, and the
        /// join uses the alias tempTable.
        /// </summary>
        public string GetJoinPart<T>(IEnumerable<T> data, string columnName)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (!data.Any())
            {
                return "";
            }

            var tempTableName = _tempTableNameStart + "_joinPart_" + columnName;
            CreateTempTableAndInsertData(data, tempTableName, columnName);
            return $"JOIN [tempdb].[dbo].[{tempTableName}] tempTable ON tempTable.{TempTableColumnName} = {columnName}";
        }

        public string GetNotInPart<T>(IEnumerable<T> data, string columnName)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (!data.Any())
            {
                return "";
            }

            // Unlike GetInPart, the inline path calls ExpandNotInClause without a size argument.
            var whereStatementTemplate = $"{columnName} NOT IN ({{0}})";
            if (data.Count() <= _inlineParameterThreshold && typeof(T) != typeof(string)) // Parsing a lot of strings into a VALUES statement is crazy slow
            {
                return SQLHelper.ExpandNotInClause(whereStatementTemplate, data);
            }
            else
            {
                var tempTableName = _tempTableNameStart + "_notInPart_" + columnName;
                CreateTempTableAndInsertData(data, tempTableName, columnName);
                return string.Format(whereStatementTemplate, $"SELECT * FROM [tempdb].[dbo].[{tempTableName}]");
            }
        }

        /// <summary>
        /// Shared by all fragment builders and callable directly; distinct values are loaded once,
        /// and an empty list creates nothing.
        /// </summary>
        public void CreateTempTableAndInsertData<T>(IEnumerable<T> data, string tempTableName, string columnName)
        {
            IReadOnlyList<T> distinctItems = data.Distinct().ToList();
            if (distinctItems.Count == 0)
            {
                return; // Ingenting å opprette/insert'e om listen er tom
            }

            // Compute a lightweight content hash so that temp tables with the same
            // name but different content are treated as distinct. This avoids scenarios
            // where tempTableName + columnName + Count match, but the actual values differ.
            int contentHash = ComputeContentHash(distinctItems);

            // Hvis tabellen allerede finnes med samme navn (inkludert session ID),
            // antar vi at den inneholder riktig data for denne sesjonen
            var (tempTableNameResult, columnNameResult, itemCountResult, contentHashResult) = GetExistingTempTable(tempTableName, columnName, distinctItems.Count, contentHash);
            // List.Find returns the default tuple (null, null, 0, 0) when nothing matches. Any
            // non-default field therefore means a table with the same name, column, count and hash
            // already exists, and it is reused as is.
            if (tempTableNameResult != null || columnNameResult != null || itemCountResult != 0 || contentHashResult != 0)
            {
                return;
            }

            string distinctColumnType = GetColumnType<T>();
            // A table of the same name with other content is dropped and its entry removed before
            // the new one is created, so each name has at most one entry.
            int existingIndex = _existingTempTables.FindIndex(t => t.TempTableName == tempTableName);
            if (existingIndex >= 0)
            {
                RemoveTempTableAndName(tempTableName, existingIndex);
            }
            // Order is create, load, then record: the entry is added only once the insert has
            // returned.
            CreateTempTable(distinctColumnType, tempTableName);
            InsertDataAdaptive(distinctItems, tempTableName);
            _existingTempTables.Add((tempTableName, columnName, distinctItems.Count, contentHash));
        }

        private (string TempTableNameResult, string ColumnNameResult, int ItemCountResult, int ContentHashResult) GetExistingTempTable(string tempTableName, string columnName, int count, int contentHash)
        {
            return _existingTempTables.Find(t =>
                t.Item1 == tempTableName &&
                t.Item2 == columnName &&
                t.Item3 == count &&
                t.Item4 == contentHash);
        }

        /// <summary>
        /// Computes an order-sensitive rolling hash over the distinct values, with unchecked
        /// letting the multiply wrap on overflow. For ints 1, 2: 17*31+1 = 528, then 528*31+2 =
        /// 16370. Strings use ordinal hashing, and hashes are compared only within this instance's
        /// list.
        /// </summary>
        private static int ComputeContentHash<T>(IEnumerable<T> items)
        {
            unchecked
            {
                int hash = 17;
                foreach (var item in items)
                {
                    int itemHash = 0;
                    if (item != null)
                    {
                        itemHash = item is string s ? StringComparer.Ordinal.GetHashCode(s) : item.GetHashCode();
                    }

                    hash = hash * 31 + itemHash;
                }

                return hash;
            }
        }

        private static string GetColumnType<T>()
        {
            // An unmapped type leaves the value null, which the IsNullOrEmpty check turns into an
            // exception.
            _columnTypes.TryGetValue(typeof(T), out var distinctColumnType);
            if (string.IsNullOrEmpty(distinctColumnType))
            {
                throw new InvalidOperationException($"Data type {typeof(T)} not implemented for temp table creation!");
            }

            return distinctColumnType;
        }

        /// <summary>
        /// Example: 3000 longs exceed 2500 but not 12000, so they go through a TVP, while 9000
        /// strings exceed 8000 and use SqlBulkCopy.
        /// </summary>
        private void InsertDataAdaptive<T>(
            IReadOnlyList<T> items,
            string tempTableName)
        {
            if (items == null || items.Count == 0) return;

            // Small → regular INSERT, medium → TVP, huge → BulkCopy
            int inlineThreshold = typeof(T) == typeof(string) ? 1000 : 2500;
            int tvpThreshold = typeof(T) == typeof(string) ? 8000 : 12000;

            // Up to inlineThreshold items go through BatchInsert with the configured _batchSize,
            // each item bound as its row's only value.
            if (items.Count <= inlineThreshold)
            {
                // EFFICIENT INSERT (WITH (TABLOCKX) is needed for temp tables to avoid multiple lock checks against tempDB that lead to temp table lock contention)
                BatchInsert(
                    sqlInsert: $"INSERT INTO [tempdb].[dbo].[{tempTableName}] WITH (TABLOCKX) ({TempTableColumnName})",
                    items: items,
                    bindFunc: item => new List<object> { item },
                    _batchSize,
                    _transaction);
            }
            else if (items.Count <= tvpThreshold)
            {
                // MEDIUM: TVP (CPU-efficient, 1 call)
                InsertWithTvp(items, tempTableName);
            }
            else
            {
                // LARGE: BulkCopy (best for massive loads)
                InsertWithBulkCopy(items, tempTableName);
            }
        }

        /// <summary>
        /// These user-defined table types must exist in the database with an Id column, since
        /// InsertWithTvp selects Id from the parameter.
        /// </summary>
        private static string GetTvpTypeName<T>()
        {
            return typeof(T) switch
            {
                Type t when t == typeof(long) => "dbo.BigintIdList",
                Type t when t == typeof(string) => "dbo.Nvarchar255List",
                Type t when t == typeof(int) => "dbo.IntIdList",
                _ => throw new InvalidOperationException($"Data type {typeof(T)} not implemented for TVP insertion!")
            };
        }

        /// <summary>
        /// Builds a one-column DataTable in list order and sends it as a single statement.
        /// </summary>
        private void InsertWithTvp<T>(IReadOnlyList<T> items, string tempTableName)
        {
            using DataTable dt = new DataTable();
            dt.Columns.Add(TempTableColumnName, typeof(T));
            foreach (var item in items)
            {
                var row = dt.NewRow();
                row[0] = item;
                dt.Rows.Add(row);
            }

            var tvpTypeName = GetTvpTypeName<T>();

            var parameters = new DynamicParameters();
            parameters.Add("@TVP", dt.AsTableValuedParameter(tvpTypeName));

            // DapperHelper dereferences _transaction, so this path needs a non-null transaction.
            DapperHelper.Execute(
                $"INSERT INTO [tempdb].[dbo].[{tempTableName}] ({TempTableColumnName}) SELECT Id FROM @TVP;",
                parameters,
                _transaction);
        }

        private void InsertWithBulkCopy<T>(IReadOnlyList<T> items, string tempTableName)
        {
            using DataTable dt = new DataTable();
            dt.Columns.Add(TempTableColumnName, typeof(T));
            foreach (var item in items)
            {
                var row = dt.NewRow();
                row[0] = item;
                dt.Rows.Add(row);
            }

            // The casts assume SQL Server client types and a non-null transaction.
            var connection = (SqlConnection)_transaction.Connection;
            var transaction = (SqlTransaction)_transaction.Transaction;

            // TableLock takes a bulk update lock on the destination for the copy.
            using var bulk = new SqlBulkCopy(connection,
                SqlBulkCopyOptions.TableLock,
                transaction);

            bulk.DestinationTableName = $"[tempdb].[dbo].[{tempTableName}]";
            // Measured in seconds; the copy fails if it runs longer.
            bulk.BulkCopyTimeout = 60;
            // Maps the DataTable's Id column to the temp table's Id column by name.
            bulk.ColumnMappings.Add(TempTableColumnName, TempTableColumnName);

            bulk.WriteToServer(dt);
        }

        /// <summary>
        /// Drops every recorded table; one already dropped elsewhere is skipped by the IF OBJECT_ID
        /// guard.
        /// </summary>
        public void Dispose()
        {
            if (!_existingTempTables.Any())
            {
                return;
            }
            // Walks from the end so RemoveAt does not shift entries not yet visited.
            for (int i = _existingTempTables.Count - 1; i >= 0; i--)
            {
                var tempTableName = _existingTempTables[i].TempTableName;
                RemoveTempTableAndName(tempTableName, i);
            }
        }

        /// <summary>
        /// Each creation adds 8 more random hex digits to the key name, since constraint names on
        /// temp tables are tempdb objects and must not clash with those of other sessions.
        /// </summary>
        private void CreateTempTable(string columnType, string tempTableName)
        {
            // The IF OBJECT_ID guard makes creation a no-op when a table with the same name
            // already exists in the session.
            _dh.ExecuteNonQueryWrapper(CommandType.Text,
                $@"IF OBJECT_ID(N'[tempdb].[dbo].[{tempTableName}]') IS NULL
                CREATE TABLE [tempdb].[dbo].[{tempTableName}] (
                    {TempTableColumnName} {columnType} NOT NULL,
                    CONSTRAINT {_primaryKeyNameStart + Guid.NewGuid().ToString("N").Substring(0, 8)} PRIMARY KEY CLUSTERED ({TempTableColumnName})
                ) --just working with temp table here", _transaction);
        }

        /// <summary>
        /// Drops first and removes the entry afterwards, so a failed drop leaves the entry in the
        /// list.
        /// </summary>
        private void RemoveTempTableAndName(string tempTableName, int index)
        {
            DropTempTable(tempTableName);
            _existingTempTables.RemoveAt(index);
        }

        /// <summary>
        /// The guard makes dropping a table that no longer exists a no-op.
        /// </summary>
        private void DropTempTable(string tempTableName)
        {
            _dh.ExecuteNonQueryWrapper(CommandType.Text, $@"IF OBJECT_ID(N'[tempdb].[dbo].[{tempTableName}]') IS NOT NULL
                DROP TABLE [tempdb].[dbo].[{tempTableName}] --just working with temp table here", _transaction);
        }
    }
}
