/*
 * Two approval deadlines, employee 1 and manager 2; zero names none.
 */
namespace Calmeria.Cargo
{
    public enum DeadlineType
    {
        EmployeeApproval = 1,
        ManagerApproval = 2,
    }
}
