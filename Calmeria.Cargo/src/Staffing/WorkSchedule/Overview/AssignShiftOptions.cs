using System.Collections.Generic;
using Calmeria.Cargo.Shared;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    /// <summary>
    /// Find options that can also carry the position and scheme handling for the assignment.
    /// </summary>
    public class AssignShiftOptions : FindReplacementsOptions
    {
        public AssignShiftOptions()
        {
        }

        public AssignShiftOptions(long shiftId, List<int> departments, List<int> skills) 
            : base(shiftId, departments, skills)
        {
        }

        /// <summary>
        /// Sets ShiftId a second time after the base constructor has already set it; the result is
        /// the same.
        /// </summary>
        public AssignShiftOptions(long shiftId) : base(shiftId)
        {
            ShiftId = shiftId;
        }

        public long PositionId { get; set; }

        public AssignShiftOptions(FindReplacementsOptions publishOptions)
            : base(publishOptions)
        {
        }
        
        public int? SchemeOverrideId { get; set; }

        public bool UseExistingSchemeOnDay { get; set; }

        /// <summary>
        /// The position's own row when it replaces internally; null for an external position.
        /// </summary>
        public long? RowId { get; set; }

        /// <summary>
        /// The unassigned row that holds the unpublished shift the position is assigned to.
        /// </summary>
        public long UnpublishedRowId { get; set; }
    }
}
