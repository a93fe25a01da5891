/*
 * Selects row states by state ids or by group id and type pairs. The DAL subclass adds page type,
 * manager id and employee id for the lookup.
 */
using Calmeria.Cargo.Shared;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    //Needs to recreate this class since these properties are ignored when creating a WorkScheduleRowState
    public class WorkScheduleRowStateFilterDAL : WorkScheduleRowStateFilter
    {
        public string ManagerId { get; set; }
        public int? EmployeeId { get; set; }

        public WebHovedMenyEnum PageType { get; set; }

        public WorkScheduleRowStateFilterDAL(WebHovedMenyEnum pageType, string managerId, int? employeeId)
        {
            this.ManagerId = managerId;
            this.EmployeeId = employeeId;
            this.PageType = pageType;
        }

        /// <summary>
        /// A null filter makes both lists null, not the empty lists the base class starts with.
        /// Otherwise the lists are shared by reference with the given filter.
        /// </summary>
        public static WorkScheduleRowStateFilterDAL FromBase(WorkScheduleRowStateFilter filter, WebHovedMenyEnum pageType, string managerId, int? employeeId)
        {
            return new WorkScheduleRowStateFilterDAL(pageType, managerId, employeeId)
            {
                GroupIdAndType = filter?.GroupIdAndType,
                StateRowIds = filter?.StateRowIds
            };
        }
    }

    public class WorkScheduleRowStateFilter
    {
        /// <summary>
        /// Both lists start empty, so a new filter has no criteria instead of null lists.
        /// </summary>
        public List<int> StateRowIds { get; set; } = new List<int>();

        public List<KeyValuePair<int, WorkScheduleGroupType>> GroupIdAndType { get; set; } = new List<KeyValuePair<int, WorkScheduleGroupType>>();

        public WorkScheduleRowStateFilter()
        {
        }
    }
}
