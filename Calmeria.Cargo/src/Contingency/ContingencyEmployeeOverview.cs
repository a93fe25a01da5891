/*
 * A shared base carries the employee id, external id, name and phone number. The role overview
 * adds an area-manager status and a priority, and the employee overview adds an employee status,
 * department name and terminal address and location.
 */
namespace Calmeria.Cargo.Contingency
{
    public class ContingencyRoleOverview : ContingencyEmployeeOverviewBase
    {
        public AreaManagerStatus Status { get; set; }
        public int Priority { get; set; }
    }

    public class ContingencyEmployeeOverview : ContingencyEmployeeOverviewBase
    {
        public EmployeeStatus Status { get; set; }

        public string DepartmentName { get; set; }

        public string TerminalAddress { get; set; }

        public string TerminalLocation { get; set; }
    }

    public class ContingencyEmployeeOverviewBase
    {
        public int EmployeeId { get; set; }

        public long ExternalEmployeeId { get; set; }

        public string FullName { get; set; }

        public string PhoneNr { get; set; }
    }
}
