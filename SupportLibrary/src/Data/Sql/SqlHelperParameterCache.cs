using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace SupportLibrary.Data.Sql
{
    /// <summary>
    /// The parameters of stored procedures, read from the database once per connection string and
    /// procedure and kept. Each call gets copies, so callers can set values freely.
    /// </summary>
    public static class SqlHelperParameterCache
    {
        private static readonly ConcurrentDictionary<string, SqlParameter[]> _cache = new ConcurrentDictionary<string, SqlParameter[]>();

        /// <summary>
        /// The procedure's parameters in declaration order, without the return value.
        /// </summary>
        public static SqlParameter[] GetSpParameterSet(string connectionString, string spName)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException(nameof(connectionString));
            if (string.IsNullOrEmpty(spName)) throw new ArgumentNullException(nameof(spName));

            var cached = _cache.GetOrAdd(connectionString + ":" + spName, _ => DiscoverSpParameterSet(connectionString, spName));
            return cached.Select(p => (SqlParameter)((ICloneable)p).Clone()).ToArray();
        }

        private static SqlParameter[] DiscoverSpParameterSet(string connectionString, string spName)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(spName, connection) { CommandType = CommandType.StoredProcedure })
            {
                connection.Open();
                SqlCommandBuilder.DeriveParameters(command);
                return command.Parameters.Cast<SqlParameter>()
                    .Where(p => p.Direction != ParameterDirection.ReturnValue)
                    .Select(p => { p.Value = DBNull.Value; return p; })
                    .ToArray();
            }
        }
    }
}
