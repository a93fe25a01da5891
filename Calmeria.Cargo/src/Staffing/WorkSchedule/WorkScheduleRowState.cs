/*
 * Stores the display state of a schedule group, collapsed or pinned, keyed by group id and type.
 * It belongs to either a manager or an employee. The owner and page fields are JsonIgnore, so they
 * stay out of JSON and must be set in code before Validate runs.
 */
using Newtonsoft.Json;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.Shared;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleRowState : BaseCargo<int>
    {
        [JsonIgnore]
        public WebHovedMenyEnum PageType { get; set; }
        [JsonIgnore]
        public string ManagerId { get; set; }
        [JsonIgnore]
        public int? EmployeeId { get; set; }

        public WorkScheduleGroupType GroupType { get; set; }

        public int GroupId { get; set; }

        public bool IsCollapsed { get; set; }

        public bool IsPinned { get; set; }

        public WorkScheduleRowState()
        {
        }

        public WorkScheduleRowState(int groupId, WorkScheduleGroupType groupType, bool isCollapsed, bool isPinned)
        {
            IsCollapsed = isCollapsed;
            IsPinned = isPinned;

            GroupId = groupId;
            GroupType = groupType;
        }

        public void Validate ()
        {
            // Exactly one owner is required: neither set throws, and both set throws. An empty
            // ManagerId counts as unset.
            if(string.IsNullOrEmpty(this.ManagerId))
            {
                if(!this.EmployeeId.HasValue)
                {
                    throw new ValidationException("No manager or employee id found");
                }                
            }

            if(!string.IsNullOrEmpty(this.ManagerId))
            {
                if(this.EmployeeId.HasValue)
                {
                    throw new ValidationException("Can't have values for both manager and employee id");
                }
            }

            // int.MinValue counts as a missing group id, while the parameterless constructor
            // leaves GroupId at 0, which passes.
            if(GroupId == int.MinValue)
            {
                throw new ValidationException("The display id for the row must exist");
            }
        }
    }
}
