/*
 * Exposes data operations for API keys, their roles, role endpoints and key log entries, each as a
 * pair of overloads. The overload without a transaction passes null to the overload taking an
 * ITransactionHelper. That overload hands the transaction to DataHelper.TransactionWrapper with a
 * lambda that calls the matching ApiKeySqlDb method, using the transaction the wrapper supplies.
 * Every method goes through the one ApiKeySqlDb field.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SupportLibrary.Logging;
using Calmeria.Cargo.ApiKey;
using Calmeria.DataAccess.ApiKey;
using SupportLibrary.Data;

namespace Calmeria.Service.ApiKey
{
    [Log]
    public class ApiKeyService : AbstractService
    {
        /// <summary>
        /// Readonly and created with the service, so all calls on one service object share this
        /// instance.
        /// </summary>
        private readonly ApiKeySqlDb _apiKeySqlDb = new Calmeria.DataAccess.ApiKey.ApiKeySqlDb();


        public int SaveApiKey(ApiKeyCargo apiKey) => SaveApiKey(apiKey, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int SaveApiKey(ApiKeyCargo apiKey, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.SaveApiKey(apiKey, t));




        public ApiKeyCargo GetApiKey(int id) => GetAPiKey(id, null);
        internal ApiKeyCargo GetAPiKey(int id, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.GetApiKey(id, t));

        public ApiKeyCargo GetApiKeyBySha256Hash(byte[] hash) => GetApiKeyBySha256Hash(hash, null);
        /// <summary>
        /// Unlike the other transaction-taking overloads, which are internal, this one is public,
        /// so callers outside the assembly can pass their own transaction.
        /// </summary>
        public ApiKeyCargo GetApiKeyBySha256Hash(byte[] hash, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.GetApiKeyBySha256Hash(hash, t));

        public ApiKeyCargo GetApiKeyByName(string name) => GetAPiKeyByName(name, null);

        internal ApiKeyCargo GetAPiKeyByName(string name, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.GetApiKeyByName(name, t));




        public IEnumerable<ApiKeyCargo> ListApiKeys() => ListApiKeys(null);


        internal IEnumerable<ApiKeyCargo> ListApiKeys(ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.ListApiKeys(t));


        public bool DeleteApiKey(int id) => DeleteApiKey(id, null);


        /// <summary>
        /// The bool from ApiKeySqlDb.DeleteApiKey is returned unchanged.
        /// </summary>
        internal bool DeleteApiKey(int id, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.DeleteApiKey(id, t));




        public List<string> ListEndpointsForRole(int keyRoleId) => ListEndpointsForRole(keyRoleId, null);


        internal List<string> ListEndpointsForRole(int roleId, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.ListEndpointsForRole(roleId, t));




        public List<ApiRoleCargo> ListRoles() => ListRoles(null);


        internal List<ApiRoleCargo> ListRoles(ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.ListRoles(t));





        public void AddApiKeyLogEntry(ApiKeyLogCargo logEntry) => AddApiKeyLogEntry(logEntry, null);


        /// <summary>
        /// The lambda yields no value, so callers get nothing back from adding a log entry.
        /// </summary>
        internal void AddApiKeyLogEntry(ApiKeyLogCargo logEntry, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _apiKeySqlDb.AddApiKeyLogEntry(logEntry, t));
    }

}
