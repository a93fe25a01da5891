/*
 * Holds one self-declared sick date for an employee. The parameterless constructor leaves
 * EmployeeId at 0 and the date at default(DateTime).
 */
using System;

namespace Calmeria.Cargo.Fravaer
{
    public class SelfDeclaredSickHistoryCargo
    {
        public SelfDeclaredSickHistoryCargo()
        {
        }

        public SelfDeclaredSickHistoryCargo(int employeeId, DateTime selfDeclaredSickDate)
        {
            EmployeeId = employeeId;
            SelfDeclaredSickDate = selfDeclaredSickDate;
        }

        public int EmployeeId { get; set; }
        public DateTime SelfDeclaredSickDate { get; set; }

        public override string ToString()
        {
            // Renders as "id - date", with the date in the current culture's format.
            return string.Format("{0} - {1}", EmployeeId, SelfDeclaredSickDate);
        }
    }
}
