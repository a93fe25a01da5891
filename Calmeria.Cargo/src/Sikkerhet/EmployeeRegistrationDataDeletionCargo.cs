/*
 * Serializable record of an employee's identifiers, name, department and firm, with a derived
 * display name.
 */
using System;

namespace Calmeria.Cargo.Sikkerhet
{
    [Serializable]
    public class EmployeeRegistrationDataDeletionCargo
    {
        #region public properties

        public int EmployeeId { get; set; }
        public long PositionId { get; set; }
        public long ExternalEmployeeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Department { get; set; }
        public string Firm { get; set; }
        /// <summary>
        /// Builds "Last, First". A null part concatenates as empty, so a null LastName gives ",
        /// First".
        /// </summary>
        public string FullName { get { return LastName + ", " + FirstName; } }

        #endregion


        #region constructors

        /// <summary>
        /// Parameters put externalEmployeeId before positionId, unlike the property order, so
        /// positional callers must follow this signature.
        /// </summary>
        public EmployeeRegistrationDataDeletionCargo(int employeeId, long externalEmployeeId, long positionId, string firstName, string lastName,
                                                                string department, string firm)
        {
            ExternalEmployeeId = externalEmployeeId;
            EmployeeId = employeeId;
            PositionId = positionId;
            FirstName = firstName;
            LastName = lastName;
            Department = department;
            Firm = firm;
        }

        #endregion
    }
}
