using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Cargo.Assignments
{
    /// <summary>
    /// Even though this is a cargo - its merged with a hidden iframe on the client and passed back and fourth - we are not using the model binder on the server.
    /// </summary>
    [System.Serializable]

    public class AssignmentsListingOptions
    {
        public List<int> DepartmentsAdded { get; set; }
        public List<int> DepartmentsRemoved { get; set; }
        public long? PositionIdDeleted { get; set; }
        public bool RemoveAll { get; set; }
        public bool? SetAllToReadOnlyState { get; set; }
        public string ActiveUserId { get; set; }
        public PositionReadOnlyModel PositionToSetReadOnlyOn { get; set; }
        public int? ActiveUserEmployeeId { get; set; }
        public string Filter { get; set; }
        public int NrOfItemsToTake { get; set; }
        public int CurrentIndex { get; set; }
        public List<PositionAssignmentType> AssignmentTypeFilter { get; set; }

        public List<long> PositionIdsWeDontWant { get; set; }

        /// <summary>
        /// Builds a new set on every read, so callers doing repeated lookups should read it once. A
        /// null list gives an empty set.
        /// </summary>
        public HashSet<long> PositionIdsWeDontWantMap
        {
            get
            {
                return new HashSet<long>(PositionIdsWeDontWant?.Distinct() ?? new List<long>());
            }
        }


        public List<PositionReadOnlyModel> SelectedPositions { get; set; }

        /// <summary>
        /// These were added manually - we need to get these positions from the employeeCache before asking for assignments from those employees
        /// </summary>
        public List<long> PositionIdsAdded { get; set; }

        public bool HasAccessToSelf { get; set; }

        public bool ResetCache { get; set; }

        public AssignmentOrderKeys OrderBy { get; set; }

        public bool OrderReverse { get; set; }

        /// <summary>
        /// Replaces null lists with empty ones. SanitizeSelectedPositionsFromManagersSelfAccess
        /// reads SelectedPositions.Count, so this must run before it.
        /// </summary>
        public void SanitizeLists()
        {
            PositionIdsWeDontWant = PositionIdsWeDontWant ?? new List<long>();
            SelectedPositions = SelectedPositions ?? new List<PositionReadOnlyModel>();
            PositionIdsAdded = PositionIdsAdded ?? new List<long>();
            AssignmentTypeFilter = AssignmentTypeFilter ?? new List<PositionAssignmentType>();
            DepartmentsRemoved = DepartmentsRemoved ?? new List<int>();
            DepartmentsAdded = DepartmentsAdded ?? new List<int>();
        }

        /// <summary>
        /// This mainly gets used when a manager was assigned his own position and access to self is set to false.
        /// Then that position needs to be shown as readonly, and thats what this does - so they only are able to 
        /// see the positions they where manually assigned in the selected positions
        /// </summary>
        public void SanitizeSelectedPositionsFromManagersSelfAccess(ManagerCacheInstances managersCache)
        {
            //We only do this for managers
            if (!ActiveUserEmployeeId.HasValue || SelectedPositions.Count == 0)
            {
                return;
            }

            //Here we only want to look at positions that belong to the myself employee
            var usersPositions = SelectedPositions.Where(x =>
            {
                // Every selected position must be in the manager cache; a missing id throws
                // instead of being skipped.
                if (!managersCache.PositionMap.TryGetValue(x.PositionId, out var pos))
                {
                    throw new System.InvalidOperationException();
                }

                return pos.EmployeeId == ActiveUserEmployeeId.Value;
            }).ToList();
            // Changes the shared PositionReadOnlyModel instances, so SelectedPositions shows the
            // new read-only state.
            foreach (var position in usersPositions)
            {
                position.ReadOnly = !HasAccessToSelf;
            }
        }
    }
}
