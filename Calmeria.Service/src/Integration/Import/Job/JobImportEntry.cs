/*
 * Wraps one job for the job import and describes it by the job's number and status.
 */
using Calmeria.Cargo;

namespace Calmeria.Service.Integration.Import.Job
{
    public class JobImportEntry
    {
        public JobbCargo Job;

        public JobImportEntry()
        {
        }

        public JobImportEntry(JobbCargo job)
        {
            this.Job = job;
        }

        public override string ToString()
        {
            // Job must be set before this is called.
            return $"Job - {Job.Nr}, status: {Job.Status}";
        }
    }
}
