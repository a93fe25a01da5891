/*
 * Links one department to one published shift by id. The parameterless constructor leaves both ids
 * at zero until the properties are set.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class PublishedShiftDepartment
    {
        /// <summary>
        /// For WinTid use only
        /// </summary>
        public PublishedShiftDepartment()
        {
        }

        public PublishedShiftDepartment(int departmentId, long publishedShiftId)
        {
            DepartmentId = departmentId;
            PublishedShiftId = publishedShiftId;
        }

        public int DepartmentId { get; set; }

        public long PublishedShiftId { get; set; }
    }
}
