using System;

namespace Calmeria.Cargo.AML
{
    /// <summary>
    /// Registers a violation on an employee. A violation is always registered on a date.
    /// </summary>
    public class EmployeeAMLViolationCargo : AmlAccumulatedSumsCargo
    {
        /// <summary>
        /// The date the violation is registered on; the accumulated sums come from the base class.
        /// </summary>
        public DateTime Date { get; set; }
        public string Comment { get; set; }
        public string ApprovedBy { get; set; }
        public DateTime? ApprovedOn { get; set; }

        public EmployeeAMLViolationCargo()
        {
        }
    }
}
