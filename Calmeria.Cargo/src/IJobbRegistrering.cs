/*
 * A job registration combining the five Pfelt strings with registration data, a job number, an
 * optional job status and a list of job entries.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Registrering;

namespace Calmeria.Cargo
{
    public interface IJobbRegistrering : IPfeltFromCargo, IRegistrering
    {
        long JobbNr { get; set; }
        List<RegistrationJobCargo> RegistrationJobs { get; set; }
        int? JobStatus { get; set; }
        bool HasMultipleJobsSupport { get; }
    }
}
