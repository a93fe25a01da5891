/*
 * Settings for an approval run: an optional current date, flags that skip or relax checks, an
 * optional choice of which approvals to use, and a position-to-cost-center map.
 */
using Calmeria.Cargo.Integration;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Approval
{
    [Serializable]
    public class ApprovalOptions
    {
        public DateTime? CurrentDate { get; set; }
        public bool SkipApprovingToday { get; set; } = false;
        public bool DayCanBeUncalculated { get; set; } = false;
        public bool SkipExternalUserValidation { get; set; } = false;
        public ExportSetupApprovalLevel? WhichApprovalsToUse { get; set; } = null;
        public bool SkipResultsWhereApprovalDoesntChange { get; set; } = false;
        public bool ApproveOnlyUntilAndIncludingCurrentDate { get; set; }
        public Dictionary<long, long> CostCentersMap { get; set; }

        public bool UsingCostCenterForPosition(long positionId)
        {
            return GetCostCenterIdForPosition(positionId).HasValue;
        }

        public long? GetCostCenterIdForPosition(long positionId)
        {
            // Null is returned both when no map is set and when the position has no entry, so
            // UsingCostCenterForPosition is true only for mapped positions.
            if (CostCentersMap == null || !CostCentersMap.TryGetValue(positionId, out long cc))
            {
                return null;
            }
            return cc;
        }
    }
}
