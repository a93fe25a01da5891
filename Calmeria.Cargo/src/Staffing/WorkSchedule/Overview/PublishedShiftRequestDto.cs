/*
 * Carries a batch of requests on published shifts; each request names a shift id and says whether
 * it is requested now.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class PublishedShiftRequestList
    {
        public List<PublishedShiftRequestDto> Requests { get; set; }
    }

    public class PublishedShiftRequestDto
    {
        public long PublishedShiftId { get; set; }

        public bool IsRequestedNow { get; set; }

        /// <summary>
        /// This method and WasNotRequestedYet perform the same id lookup; only the list passed in
        /// gives each its meaning. A null list throws.
        /// </summary>
        public bool WasAlreadyRequested(List<long> alreadyRequestedIds)
        {
            return alreadyRequestedIds.Contains(PublishedShiftId);
        }

        public bool WasNotRequestedYet(List<long> notRequestedIds)
        {
            return notRequestedIds.Contains(PublishedShiftId);
        }

        public WorkScheduleOverviewPublishedShift FindPublishedShift(
            List<WorkScheduleOverviewPublishedShift> shifts)
        {
            // Returns null when no shift has this id; if several match, returns the first.
            return shifts.Find(shift => shift.Id == PublishedShiftId);
        }
    }
}
