/*
 * Serializable record of an employee's ids and name parts; LastNameFirstName is rebuilt on each
 * read as LastName, a space and FirstName, with a null part read as empty.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable()]
    public class SchemeUsedByEmployeeCargo
    {
        public SchemeUsedByEmployeeCargo()
        { }
        public long ExternalEmployeeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string LastNameFirstName { get { return LastName + " " + FirstName;} }
        public long PositionId { get; set; }
        public int EmployeeId { get; set; }
    }
}
