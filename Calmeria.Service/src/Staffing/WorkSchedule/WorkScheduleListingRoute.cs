/*
 * Types that record whether work schedule listing takes the optimized path or falls back, with the
 * reason, and diagnostic counts.
 */
using Calmeria.Cargo.Staffing.WorkSchedule;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public sealed class WorkScheduleListingRoute
    {
        public bool UseOptimizedPath { get; set; }
        public WorkScheduleListingFallbackReason FallbackReason { get; set; }
    }

    public sealed class WorkScheduleListingRouteDiagnostics
    {
        public bool UseOptimizedPath { get; set; }
        public WorkScheduleListingFallbackReason FallbackReason { get; set; }
        /// <summary>
        /// These counts are nullable, so a stage that never ran can stay unset.
        /// </summary>
        public int? CandidatesConsidered { get; set; }
        public int? CandidatesAfterFilters { get; set; }
        public int? RowsMaterialized { get; set; }
        public int? RowsEnriched { get; set; }
    }
}
