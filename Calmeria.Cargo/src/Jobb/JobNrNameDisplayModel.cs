/*
 * Settable display row for a job: the number as text, the name, a search name and a Disabled flag.
 */
using System;

namespace Calmeria.Cargo.Jobb
{
    [Serializable]
    public class JobNrNameDisplayModel
    {
        public JobNrNameDisplayModel()
        {

        }

        /// <summary>
        /// Disabled defaults to false. The number is converted to its decimal text, so 42 becomes
        /// "42".
        /// </summary>
        public JobNrNameDisplayModel(long jobNr, string jobName, string jobSearchName, bool disabled = false)
        {
            JobName = jobName;
            JobNr = jobNr.ToString();
            JobSearchName = jobSearchName;
            Disabled = disabled;
        }

        public string JobNr { get; set; }
        public string JobName { get; set; }
        public string JobSearchName { get; set; }
        public bool Disabled { get; set; }
    }
}
