/*
 * Fetches jobs through JobbService inside the transaction given at construction, keeping each
 * fetched job in a per-instance dictionary so repeat lookups skip the service, and finds a job's
 * id and name from up to five field numbers.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Jobb
{
    public class JobProvider
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(JobProvider));

        private readonly ITransactionHelper _transaction;
        private readonly JobbService _service = new JobbService();
        /// <summary>
        /// This dictionary lasts as long as the provider and nothing here clears it, so a job keeps
        /// its first-fetched values.
        /// </summary>
        private readonly Dictionary<long, JobbCargo> _cache = new Dictionary<long, JobbCargo>();

        public JobProvider(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            _transaction = transaction;

            Log.TraceExit();
        }

        public JobbCargo GetJob(long jobId)
        {
            Log.TraceEntry(jobId);

            JobbCargo jobb;

            if (_cache.TryGetValue(jobId, out jobb) == false)
            {
                jobb = _service.HentJobb(jobId, _transaction);
                // The job is stored under its own Nr, not the requested id, so later lookups hit
                // the cache only when the two match.
                _cache.Add(jobb.Nr, jobb);
            }

            Log.TraceExit(jobb);
            return jobb;
        }

        public KeyValuePair<long, string> GetJobIdAndNameByPfieldNrs(string pfield1Nr, string pfield2Nr,
            string pfield3Nr = null, string pfield4Nr = null, string pfield5Nr = null)
        {
            var pfList = new PfeltNrOgVerdiListe();

            // Blank or whitespace numbers are left out, so only the given fields narrow the
            // search.
            if (!string.IsNullOrWhiteSpace(pfield1Nr)) pfList.Add(PfeltTypeEnum.pfelt1, pfield1Nr);
            if (!string.IsNullOrWhiteSpace(pfield2Nr)) pfList.Add(PfeltTypeEnum.pfelt2, pfield2Nr);
            if (!string.IsNullOrWhiteSpace(pfield3Nr)) pfList.Add(PfeltTypeEnum.pfelt3, pfield3Nr);
            if (!string.IsNullOrWhiteSpace(pfield4Nr)) pfList.Add(PfeltTypeEnum.pfelt4, pfield4Nr);
            if (!string.IsNullOrWhiteSpace(pfield5Nr)) pfList.Add(PfeltTypeEnum.pfelt5, pfield5Nr);

            // Only the first match is used; with none, the result is the default pair of key 0 and
            // a null name.
            return _service.ListJobberMedPfeltListe(pfList, true, _transaction).FirstOrDefault();
        }
    }
}
