/*
 * Looks up users by user id through BrukerService within the one transaction given at
 * construction. Each result is cached per user id for the life of the instance, so repeated
 * lookups reach the service once.
 */
using System.Collections.Generic;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Sikkerhet
{
    public class UserProvider
    {
        private readonly ITransactionHelper _transaction;

        private readonly BrukerService _service = new BrukerService();
        /// <summary>
        /// Keys are matched with the default string comparer, so user ids differing only in case
        /// are cached separately.
        /// </summary>
        private readonly Dictionary<string, BrukerCargo> _cache=new Dictionary<string, BrukerCargo>(); 

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(UserProvider));

        public UserProvider(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            _transaction = transaction;
            Log.TraceExit();
        }

        public BrukerCargo GetUserByUserId(string userId)
        {
            Log.TraceEntry(userId);
            BrukerCargo bruker;
            // Whatever HentBruker returns, null included, is cached, so a missing user is not
            // fetched again.
            if (!_cache.TryGetValue(userId, out bruker))
            {
                bruker = _service.HentBruker(userId, _transaction);
                _cache.Add(userId, bruker);
            }

            Log.TraceExit(bruker);
            return bruker;
        }
    }
}
