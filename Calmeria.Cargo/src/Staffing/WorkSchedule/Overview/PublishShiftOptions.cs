/*
 * Extends the find-replacements options with custom notification text, chosen position ids and an
 * optional unassigned row id.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class PublishShiftOptions : FindReplacementsOptions
    {
        public PublishShiftOptions()
        {
        }

        public PublishShiftOptions(long shiftId, List<int> departments, List<int> skills, List<long> positionIds) : base(shiftId, departments, skills)
        {
            // Replaces the empty default list with the caller's list, which may be null.
            SelectedPositionIds = positionIds;
        }

        public PublishShiftOptions(long shiftId) : base(shiftId)
        {
            // Assigned again after the base constructor, so ShiftId holds shiftId whatever the
            // base did with it.
            ShiftId = shiftId;
        }

        /// <summary>
        /// Copies through the base only; SelectedPositionIds stays empty, and the custom text and
        /// row id stay unset.
        /// </summary>
        public PublishShiftOptions(FindReplacementsOptions publishOptions) : base(publishOptions)
        {
        }

        public string CustomNotificationContent { get; set; }

        public List<long> SelectedPositionIds { get; set; } = new List<long>();

        public long? UnassignedRowId { get; set; }
    }
}
