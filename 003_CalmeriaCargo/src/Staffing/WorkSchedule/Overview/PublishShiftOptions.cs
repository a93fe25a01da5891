using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class PublishShiftOptions : FindReplacementsOptions
    {
        public PublishShiftOptions()
        {
        }

        public PublishShiftOptions(long shiftId, List<int> departments, List<int> skills, List<long> positionPelrimex) : base(shiftId, departments, skills)
        {
            SelectedPositionPelrimex = positionPelrimex;
        }

        public PublishShiftOptions(long shiftId) : base(shiftId)
        {
            ShiftId = shiftId;
        }

        public PublishShiftOptions(FindReplacementsOptions publishOptions) : base(publishOptions)
        {
        }

        public string CustomNotificationContent { get; set; }

        public List<long> SelectedPositionPelrimex { get; set; } = new List<long>();

        public long? UnassignedRowId { get; set; }
    }
}
