/*
 * Holds the outcome of one position adjustment: a result count, added and adjusted assignments,
 * and position ids to delete, un-hide or change read-only state on. PositionAssignmentResult keeps
 * these list references as its own, and GetEmptyAdjustmentResult supplies the no-change case.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Assignments
{
    public class PositionAdjustmentResult
    {
        /// <summary>
        /// If this is 0 and the other lists are empty with no selected positions,
        /// PositionAssignmentResult sets RemoveAllResults.
        /// </summary>
        public int NrOfResults { get; set; }
        public PositionAdjustmentType AdjustmentType { get; set; }
        /// <summary>
        /// PositionAssignmentResult does not read this or AssignmentsAdded; it takes the added
        /// lists as separate arguments.
        /// </summary>
        public List<PositionReadOnlyModel> PositionsAdded { get; set; }
        public List<PositionAssignmentModel> AssignmentsAdded { get; set; }
        public List<PositionAssignmentModel> AssignmentsAdjusted { get; set; }
        public List<long> PositionIdsToRemoveFromUnwanted { get; set; }
        public List<long> PositionIdsDeleted { get; set; }
        public List<long> PositionsToRemoveFromVisibleAssignments { get; set; }
        public List<PositionReadOnlyModel> PositionsToChangeReadOnlyOn { get; set; }
        /// <summary>
        /// Adjusted assignments apply for every adjustment type except AddViewNodes.
        /// </summary>
        public bool UseAdjustedAssignments => AdjustmentType != PositionAdjustmentType.AddViewNodes;

        /// <summary>
        /// Every list starts empty instead of null, so PositionAssignmentResult can read Count
        /// without null checks.
        /// </summary>
        public static PositionAdjustmentResult GetEmptyAdjustmentResult()
        {
            // AddViewNodes makes UseAdjustedAssignments false for this empty result.
            return new PositionAdjustmentResult()
            {
                AdjustmentType = PositionAdjustmentType.AddViewNodes,
                AssignmentsAdjusted = new List<PositionAssignmentModel>(),
                PositionIdsDeleted = new List<long>(),
                PositionIdsToRemoveFromUnwanted = new List<long>(),
                PositionsAdded = new List<PositionReadOnlyModel>(),
                AssignmentsAdded = new List<PositionAssignmentModel>(),
                PositionsToRemoveFromVisibleAssignments = new List<long>(),
                NrOfResults = 0,
                PositionsToChangeReadOnlyOn = new List<PositionReadOnlyModel>()
            };
        }
    }


}
