/*
 * Immutable, serializable snapshot of an employee position with an end date. Values are set once
 * through the constructor and read through expression-bodied properties; first and last name are
 * exposed only as a combined EmployeeName.
 */
using System;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class ResignedEmployeeCargo
    {
        private readonly int _employeeId;
        private readonly long _externalEmployeeId;
        private readonly long _positionId;
        private readonly string _firstName;
        private readonly string _lastName;
        private readonly int _departmentId;
        private readonly int _companyId;
        private readonly DateTime _employeeEndDate;

        /// <summary>
        /// Leaves every field at its type default: zero ids, null names and DateTime.MinValue for
        /// the end date.
        /// </summary>
        public ResignedEmployeeCargo()
        {
        }

        public ResignedEmployeeCargo( int employeeId, long externalEmployeeId, long positionId, string firstName, 
                                      string lastName, int departmentId, int companyId, DateTime employeeEndDate )
        {
            _employeeId = employeeId;
            _externalEmployeeId = externalEmployeeId;
            _positionId = positionId;
            _firstName = firstName;
            _lastName = lastName;
            _departmentId = departmentId;
            _companyId = companyId;
            _employeeEndDate = employeeEndDate;
        }

        public int EmployeeId => _employeeId;
        public long ExternalEmployeeId => _externalEmployeeId;
        public long PositionId => _positionId;
        /// <summary>
        /// Joins the names as last name, comma, first name. For example, "Doe" and "Jane" give
        /// "Doe, Jane". Null names interpolate as empty text, so two nulls give ", ".
        /// </summary>
        public string EmployeeName => $"{_lastName}, {_firstName}";
        public int DepartmentId => _departmentId;
        public int CompanyId => _companyId;
        public DateTime EmployeeEndDate => _employeeEndDate;
    }
}
