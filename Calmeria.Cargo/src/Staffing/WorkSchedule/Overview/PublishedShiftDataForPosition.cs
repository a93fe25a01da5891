using Calmeria.Cargo.ShiftPlan;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class PublishedShiftDataForPosition
    {
        /// <summary>
        /// Optional; should only be used in situations where UI is going to inflate the object from JSON;
        /// otherwise, use the other overload
        /// </summary>
        public PublishedShiftDataForPosition()
        {
        }

        public PublishedShiftDataForPosition(WorkScheduleShift shift, long positionId)
        {
            Shift = shift;
            // Requires shift.OverviewData and its PublishedShift to be non-null. The status is
            // computed once here and is not refreshed later.
            RequestStatus = shift.OverviewData.PublishedShift.GetRequestStatusForPosition(positionId);
        }

        public ShiftRequestStatusForPosition RequestStatus { get; set; }

        public WorkScheduleShift Shift { get; set; }
    }
}
