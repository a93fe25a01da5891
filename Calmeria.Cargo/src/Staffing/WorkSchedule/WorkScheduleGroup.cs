/*
 * Holds a named, typed group of schedule rows with a total child count, a row state and a flag for
 * groups left out of a result. GetCopyWithoutRows duplicates the group's own fields but gives it
 * an empty row list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleGroup
    {
        public string Name { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// JsonIgnore keeps this derived flag out of JSON, and it always follows Type.
        /// </summary>
        [JsonIgnore]
        public bool IsUnassignedGroup => Type == WorkScheduleGroupType.Unassigned;

        public WorkScheduleGroupType Type { get; set; }

        public int NrOfChildrenTotal { get; set; }

        public List<WorkScheduleRow> Rows { get; set; }
        
        public WorkScheduleRowState RowState { get; set; }

        public bool NotIncludedInResult { get; set; }

        public WorkScheduleGroup GetCopyWithoutRows()
        {
            // RowState is copied by reference, so the copy and the source share one state object.
            return new WorkScheduleGroup {
                Rows = new List<WorkScheduleRow>(),
                Id =  Id,
                Name = Name,
                NrOfChildrenTotal = NrOfChildrenTotal,
                Type = Type,
                RowState = RowState,
                NotIncludedInResult = NotIncludedInResult
            };
        }
    }
}
