using System;

namespace Calmeria.Cargo.AML
{
    /// <summary>
    /// Displays the status of warnings that has been registered in the collection table for Aml violation.
    /// </summary>
    public class EmployeeAmlViolationsHandlingCargo
    {
        /// <summary>
        /// Handled violation joined with the employee's name, external id and department, for
        /// listing the status of registered warnings.
        /// </summary>
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public DateTime ViolationDate { get; set; }
        public string UserComment { get; set; }
        public string HandledByUserId { get; set; }
        public DateTime HandledDateTime { get; set; }
        public string EmployeeFirstName { get; set; }
        public string EmployeeLastName { get; set; }
        public long ExternalEmployeeId { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
    }
}
