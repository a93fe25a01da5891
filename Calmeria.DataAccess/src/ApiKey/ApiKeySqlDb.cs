/*
 * Reads and writes API key rows, the endpoints allowed for a role, the role list and key usage log
 * entries through DapperHelper, with every method running inside the transaction the caller passes
 * in. Keys are created with SaveApiKey, found later by id, by stored SHA-256 hash or by name, and
 * removed with DeleteApiKey. Each value goes in as a named parameter from
 * DataHelper.GetParameterName and is bound from an anonymous object whose member names match those
 * parameter names.
 */
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using Calmeria.Cargo.ApiKey;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess.ApiKey
{
    [SupportLibrary.Logging.Log]
    public class ApiKeySqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Column list whose aliases rename key_sha256 and expiration_date to the cargo's
        /// Sha256Hash and ExpirationDate property names. The same list is written out again inside
        /// each SELECT below.
        /// </summary>
        private const string SelectFields = "id, key_sha256 Sha256Hash, name, description, expiration_date ExpirationDate, role_id";

        /// <summary>
        /// Creates a new API key
        /// </summary>
        public int SaveApiKey(ApiKeyCargo apiKey, ITransactionHelper transaction)
        {
            // The INSERT and the SELECT SCOPE_IDENTITY() run as one batch, so the single returned
            // row holds the identity id that SQL Server gave the new row, cast to int. Because the
            // id is taken from the same scope, rows inserted elsewhere at the same time do not
            // change it.
            return DapperHelper.QuerySingle<int>(
                    "INSERT INTO " +
                    "wintidapi_apikey (key_sha256, name, description, expiration_date, role_id) VALUES (" +
                    $"{DataHelper.GetParameterName("Sha256Hash")}," +
                    $"{DataHelper.GetParameterName("Name")}," +
                    $"{DataHelper.GetParameterName("Description")}," +
                    $"{DataHelper.GetParameterName("ExpirationDate")}," +
                    $"{DataHelper.GetParameterName("RoleId")}); " +
                    "SELECT CAST(SCOPE_IDENTITY() as int); ",
                new { apiKey.Sha256Hash, apiKey.Name, apiKey.Description, apiKey.ExpirationDate, apiKey.RoleId }, transaction);
        }

        /// <summary>
        /// Gets an API key
        /// </summary>
        public ApiKeyCargo GetApiKey(int id, ITransactionHelper transaction)
        {
            // Uses the same column list and aliases as the other key lookups, so each of them
            // fills ApiKeyCargo the same way.
            return DapperHelper.QuerySingleOrDefault<ApiKeyCargo>(
                    $"SELECT id, key_sha256 Sha256Hash, name, description, expiration_date ExpirationDate, role_id FROM wintidapi_apikey WHERE id = {DataHelper.GetParameterName("id")}",
                    new { id }, transaction);
        }

        /// <summary>
        /// Gets an API key by SHA256 hash
        /// </summary>
        public ApiKeyCargo GetApiKeyBySha256Hash(byte[] sha256Hash, ITransactionHelper transaction)
        {
            // Compares the stored hash byte for byte, so the caller must pass the same SHA-256
            // bytes that SaveApiKey stored.
            return DapperHelper.QuerySingleOrDefault<ApiKeyCargo>(
                $"SELECT id, key_sha256 Sha256Hash, name, description, expiration_date ExpirationDate, role_id FROM wintidapi_apikey WHERE key_sha256 = {DataHelper.GetParameterName("sha256Hash")}",
                       new { sha256Hash }, transaction);
        }

        /// <summary>
        /// Gets an API key by name
        /// </summary>
        public ApiKeyCargo GetApiKeyByName(string name, ITransactionHelper transaction)
        {
            return DapperHelper.QuerySingleOrDefault<ApiKeyCargo>(
                $"SELECT id, key_sha256 Sha256Hash, name, description, expiration_date ExpirationDate, role_id FROM wintidapi_apikey WHERE name = {DataHelper.GetParameterName("name")}",
                       new { name }, transaction);
        }

        /// <summary>
        /// Deletes an API key
        /// </summary>
        public bool DeleteApiKey(int id, ITransactionHelper transaction)
        {
            // Execute gives back the number of rows the DELETE touched. True means a key with this
            // id existed and was removed; false means no key matched.
            return DapperHelper.Execute($"DELETE FROM wintidapi_apikey WHERE id = {DataHelper.GetParameterName("id")}",
                new { id }, transaction) > 0;
        }

        /// <summary>
        /// List endpoints for role
        /// </summary>
        public List<string> ListEndpointsForRole(int roleId, ITransactionHelper transaction)
        {
            // ToList builds the list before returning. A role with no rows in
            // wintidapi_role_endpoint yields an empty list.
            return DapperHelper.Query<string>($"SELECT endpoint FROM wintidapi_role_endpoint WHERE role_id = {DataHelper.GetParameterName("roleId")}",
                new { roleId }, transaction).ToList();
        }

        /// <summary>
        /// List all API keys
        /// </summary>
        public IEnumerable<ApiKeyCargo> ListApiKeys(ITransactionHelper transaction)
        {
            // Ordered by id so the listing is stable. The result is returned as the query's
            // enumerable, without the ToList that the other list methods use.
            return DapperHelper.Query<ApiKeyCargo>($"SELECT id, key_sha256 Sha256Hash, name, description, expiration_date ExpirationDate, role_id FROM wintidapi_apikey ORDER BY id ", transaction);
        }

        /// <summary>
        /// List all roles
        /// </summary>
        public List<ApiRoleCargo> ListRoles(ITransactionHelper transaction)
        {
            // There is no ORDER BY, so roles come back in whatever order the database returns
            // them.
            return DapperHelper.Query<ApiRoleCargo>($@"SELECT id, name FROM wintidapi_role", transaction).ToList();
        }

        /// <summary>
        /// Adds an API key usage log entry
        /// </summary>
        public void AddApiKeyLogEntry(ApiKeyLogCargo logEntry, ITransactionHelper transaction)
        {
            // Parameter names here match the object's property names, so each value binds to its
            // column.
            DapperHelper.Execute($"INSERT INTO wintidapi_apikey_usage_log (time_stamp, apikey_id, result, endpoint, ip_Address, verb) VALUES ({DataHelper.GetParameterName("TimeStamp")},{DataHelper.GetParameterName("ApikeyId")},{DataHelper.GetParameterName("result")},{DataHelper.GetParameterName("endpoint")},{DataHelper.GetParameterName("IpAddress")},{DataHelper.GetParameterName("verb")})",
            new { logEntry.TimeStamp, logEntry.ApikeyId, Result = logEntry.Result.ToString(), logEntry.Endpoint, logEntry.IpAddress, logEntry.Verb }, transaction);
        }
    }
}
