/*
 * Carries an employee's two ids and names; FullName joins last name, a space, then first name.
 */
namespace Calmeria.Cargo.Employee
{
    public class EmployeeMini
    {
        public int EmployeeId { get; set; }
        public long ExternalEmployeeId { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName => LastName + " " + FirstName;
    }
}
