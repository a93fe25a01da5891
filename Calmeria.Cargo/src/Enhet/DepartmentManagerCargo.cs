/*
 * Links an employee id and name to a manager user id.
 */
namespace Calmeria.Cargo.Enhet
{
    public class DepartmentManagerCargo
    {
        public int EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public string ManagerUserId { get; set; }
    }
}
