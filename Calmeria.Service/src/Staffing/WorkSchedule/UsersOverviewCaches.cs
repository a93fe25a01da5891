/*
 * Extends the per-user work schedule caches with a user's overview rows, plus the date bounds and
 * flags kept alongside them.
 */
using System;
using Calmeria.Cargo.Staffing.WorkSchedule;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public class UsersOverviewCaches : UsersWorkScheduleCaches
    {
        public List<WorkScheduleRow> AllRows { get; set; } = new List<WorkScheduleRow>();

        /// <summary>
        /// Recomputed on every read: keeps unassigned rows and rows whose position is in
        /// PositionAssignments, so a row not marked unassigned needs a non-null PositionId.
        /// </summary>
        public List<WorkScheduleRow> RowsWithAccess => AllRows
            .Where(x => x.IsUnassigned || PositionAssignments.ContainsKey(x.PositionId.Value))
            .ToList();

        // Date range used to populate AllRows (bounded overview cache only).
        public DateTime? CachedFromDate { get; set; }
        public DateTime? CachedToDate { get; set; }

        public bool UseBoundedOverviewCache { get; set; }

        public int CacheMutationVersion { get; set; }
    }
}
