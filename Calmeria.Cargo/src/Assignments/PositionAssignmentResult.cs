using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Assignments
{
    public class PositionAssignmentResult
    {
        /// <summary>
        /// Every list it reads must be non-null, and options.SelectedPositions too, because
        /// ShouldRemoveAllResults calls Count on them.
        /// </summary>
        public PositionAssignmentResult(PositionAdjustmentResult adjustmentResult, List<PositionAssignmentModel> assignmentsAdded, List<PositionReadOnlyModel> positionsAdded, AssignmentsListingOptions options)
        {
            NrOfResults = adjustmentResult.NrOfResults;
            Assignments = adjustmentResult.AssignmentsAdjusted;
            AssignmentsAdded = assignmentsAdded;
            PositionIdsDeleted = adjustmentResult.PositionIdsDeleted;
            PositionsToRemoveFromVisibleAssignments = adjustmentResult.PositionsToRemoveFromVisibleAssignments;
            PositionsAdded = positionsAdded;
            PositionsToChangeReadOnlyOn = adjustmentResult.PositionsToChangeReadOnlyOn;
            PositionIdsToRemoveFromUnwanted = adjustmentResult.PositionIdsToRemoveFromUnwanted;
            AdjustmentType = adjustmentResult.AdjustmentType;
            // Must run last, because ShouldRemoveAllResults reads the properties assigned above.
            RemoveAllResults = ShouldRemoveAllResults(options);
        }
        public int NrOfResults { get; set; }

        public List<PositionAssignmentModel> Assignments { get; set; }
        public List<PositionAssignmentModel> AssignmentsAdded { get; set; }
        public List<long> PositionIdsDeleted { get; set; }
        public List<long> PositionsToRemoveFromVisibleAssignments { get; set; }
        public List<PositionReadOnlyModel> PositionsAdded { get; set; }
        public List<PositionReadOnlyModel> PositionsToChangeReadOnlyOn { get; set; }
        public List<long> PositionIdsToRemoveFromUnwanted { get; set; }
        public PositionAdjustmentType AdjustmentType { get; set; }
        public bool RemoveAllResults { get; private set; }

        private bool ShouldRemoveAllResults(AssignmentsListingOptions options)
        {
            //This is if there is one filter that was used, what you filtered before should be removed
            if (ShouldRemoveAllVisibleResultsDueToFilters(options, AssignmentsAdded))
            {
                return true;
            }
            
            //If we didnt remove anything - and there is no results to tell us to remove all - then we only want to see what was added
            if (options.SelectedPositions.Count == 0 && Assignments.Count == 0 && AssignmentsAdded.Count == 0 && PositionsAdded.Count == 0 && NrOfResults == 0)
            {
                return true;
            }

            return false;
        }

        private static bool ShouldRemoveAllVisibleResultsDueToFilters(AssignmentsListingOptions options, List<PositionAssignmentModel> finalAssignmentsAdded)
        {
            // Read-only and delete actions keep what is shown, even when a filter is active.
            if (options.PositionToSetReadOnlyOn != null || options.SetAllToReadOnlyState != null)
            {
                return false;
            }
            if (options.PositionIdDeleted != null || options.RemoveAll)
            {
                return false;
            }
            //The current index is 0 - which means we are at the first page - so if things where added something is shown
            if (options.CurrentIndex > 0)
            {
                return false;
            }
            //At least something was searched for in a filter
            if (!(options.AssignmentTypeFilter?.Count > 0) && string.IsNullOrEmpty(options.Filter))
            {
                return false;
            }
            //Because some results where added - they should be displayed
            return finalAssignmentsAdded.Count == 0;
        }
    }

    [Serializable]
    public class PositionReadOnlyModel
    {
        public PositionReadOnlyModel()
        {
            
        }

        public PositionReadOnlyModel(long positionId, bool readOnly)
        {
            PositionId = positionId;
            ReadOnly = readOnly;
        }
        public long PositionId { get; set; }
        public bool ReadOnly { get; set; }
    }
}
