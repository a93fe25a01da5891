/*
 * Plain record of one handled violation: the employee, the violation date, the user's comment, and
 * who handled it and when.
 */
using System;

namespace Calmeria.Cargo.AML
{
    public class AmlViolationsHandlingCargo
    {
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public DateTime ViolationDate { get; set; }
        public string UserComment { get; set; }
        public string HandledByUserId { get; set; }
        public DateTime HandledDateTime { get; set; }
    }
}
