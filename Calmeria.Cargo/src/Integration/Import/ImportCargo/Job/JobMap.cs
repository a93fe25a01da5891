using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration.Import.ImportCargo.Job
{
    /// <summary>
    /// The jobs already stored, looked up by job number or by the job's five pfield numbers. A key
    /// that matches no job gives null; when two jobs share a key, the first one is kept.
    /// </summary>
    public class JobMap
    {
        private readonly Dictionary<long, JobbCargo> _byJobId = new Dictionary<long, JobbCargo>();
        private readonly Dictionary<Tuple<string, string, string, string, string>, JobbCargo> _byPfields =
            new Dictionary<Tuple<string, string, string, string, string>, JobbCargo>();

        /// <summary>
        /// A null list gives an empty map. A pfield number that is not set counts as an empty string.
        /// </summary>
        public JobMap(IEnumerable<JobbCargo> jobs)
        {
            if (jobs == null) return;
            foreach (var job in jobs)
            {
                if (!_byJobId.ContainsKey(job.Nr)) _byJobId.Add(job.Nr, job);
                var key = Tuple.Create(job.Pfelt1Nr ?? string.Empty, job.Pfelt2Nr ?? string.Empty, job.Pfelt3Nr ?? string.Empty,
                    job.Pfelt4Nr ?? string.Empty, job.Pfelt5Nr ?? string.Empty);
                if (!_byPfields.ContainsKey(key)) _byPfields.Add(key, job);
            }
        }

        public JobbCargo this[long jobId]
        {
            get { return _byJobId.TryGetValue(jobId, out var job) ? job : null; }
        }

        public JobbCargo this[Tuple<string, string, string, string, string> pfieldNumbers]
        {
            get { return _byPfields.TryGetValue(pfieldNumbers, out var job) ? job : null; }
        }
    }
}
