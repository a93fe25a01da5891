/*
 * Records one position as a recipient of a published shift, with flags for whether it was notified
 * and whether it has requested the shift. The constructors chain from fullest to emptiest, so each
 * of them stamps CreatedDate. The longest constructor fills all fields the others fill, plus both
 * flags.
 */
using System;
using SupportLibrary.Helpers;
using Calmeria.Cargo.Shared;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class WorkScheduleOverviewPublishedShiftRecipient : BaseCargo<long>
    {
        public WorkScheduleOverviewPublishedShiftRecipient()
        {
            // Every constructor runs this, so CreatedDate comes from TimeProvider.CurrentTime at
            // construction unless it is set afterwards.
            CreatedDate = TimeProvider.CurrentTime.Now();
        }

        public WorkScheduleOverviewPublishedShiftRecipient(
            long publishedShiftId, long positionId) : this()
        {
            PublishedShiftId = publishedShiftId;
            PositionId = positionId;
        }

        /// <summary>
        /// For the client to manually filter data
        /// </summary>
        public WorkScheduleOverviewPublishedShiftRecipient(
            long publishedShiftId, long positionId, bool isNotified, bool hasRequested) : this(publishedShiftId, positionId)
        {
            // Set after the chained constructors have filled the ids and CreatedDate; the shorter
            // constructors leave both flags false.
            IsNotified = isNotified;
            HasRequested = hasRequested;
        }

        public long PublishedShiftId { get; set; }

        public long PositionId { get; set; }

        public DateTime CreatedDate { get; set; }

        public bool IsNotified { get; set; }

        public bool HasRequested { get; set; }
    }
}
