/*
 * A job filter whose JobCriteria returns the same array as Criteria, plus two shared ready-made
 * filters: one on JobId and one on the five Pfield numbers.
 */
using System;

namespace Calmeria.Cargo.Integration.Import.ImportCargo.Job
{
    [Serializable]
    public class JobImportFilter : ImportFilter
    {
        public JobImportFilter(string[] jobCriteria) : base(jobCriteria)
        {
        }

        public string[] JobCriteria
        {
            get { return Criteria; }
        }

        #region Static Instances

        /// <summary>
        /// These instances are static and shared, so any change to their arrays affects every user.
        /// </summary>
        public static JobImportFilter ByJobIdImportFilter = new JobImportFilter(new []{"JobId"});

        public static JobImportFilter ByPfieldImportFilter = new JobImportFilter(
            new string[] { "Pfield1No", "Pfield2No", "Pfield3No", "Pfield4No", "Pfield5No" });

        #endregion
    }
}
