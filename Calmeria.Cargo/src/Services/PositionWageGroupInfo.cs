/*
 * Lists a position's wage groups, each with its id, active-from date and deadline setup ids, all
 * kept as public fields.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Services
{
    public class PositionWageGroupInfo
    {
        public long PositionId { get; set; }
        public List<WageGroupInfo> WageGroups { get; set; }
    }

    public class WageGroupInfo
    {
        public List<int> DeadlineSetupIds;
        public int WageGroupId;
        public DateTime ActiveFrom;
    }
}
