/*
 * Carries accumulated AML sums and error messages keyed by long, both starting as empty
 * collections rather than null.
 */
using System.Collections.Generic;
using Calmeria.Cargo.AML;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public class AmlSumsAndErrorsResult
    {
        public List<AmlAccumulatedSumsCargo> Sums { get; set; } = new List<AmlAccumulatedSumsCargo>();
        public Dictionary<long, string> Errors { get; set; } = new Dictionary<long, string>();
    }
}
