/*
 * Holds one row of the core time registrations report: an employee, position and department with a
 * registration date, time and type. It also has IsDepartmentSummary and CountDepartment, which
 * only their setters change. Settable properties sit over private fields, except the two name
 * parts, which are fixed at construction and joined by EmployeeName.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
    [Serializable]
    public class CoreTimeRegistrationsReportResultCargo
    {
        private int _employeeId = 0;
        private long _positionId = 0;
        private long _externalEmployeeId = 0;
        /// <summary>
        /// These are readonly, so only the constructor can set them. After the parameterless
        /// constructor they stay null, and EmployeeName then returns just ", ".
        /// </summary>
        private readonly string _firstName;
        private readonly string _lastName;
        private int _departmentId = 0;
        private string _departmentNoAlpha;
        private string _departmentName;
        /// <summary>
        /// Both dates start at PublicConstants.DATETIME_MINVALUE_FOR_WINTID() rather than
        /// default(DateTime). RegistrationTime keeps that start value unless its setter is used,
        /// because neither constructor sets it.
        /// </summary>
        private DateTime _registrationDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _registrationTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private bool _isDepartmentSummary = false;
        private string _registrationType;
        private int _countDepartment = 0;

        public CoreTimeRegistrationsReportResultCargo()
        {
        }

        /// <summary>
        /// Fills the identity and registration fields, while IsDepartmentSummary stays false and
        /// CountDepartment stays 0. The departmentIdAlpha argument is stored in DepartmentNoAlpha.
        /// </summary>
        public CoreTimeRegistrationsReportResultCargo(int employeeId, long positionId, long externalEmployeeId, string firstName, string lastName, int departmentId, string departmentIdAlpha, string departmentName, DateTime registrationDate, string registrationType)
        {
            _employeeId = employeeId;
            _positionId = positionId;
            _externalEmployeeId = externalEmployeeId;
            _firstName = firstName;
            _lastName = lastName;
            _departmentId = departmentId;
            _departmentNoAlpha = departmentIdAlpha;
            _departmentName = departmentName;
            _registrationDate = registrationDate;
            _registrationType = registrationType;
        }

        public long PositionId
        {
            get { return _positionId; }
            set { _positionId = value; }
        }

        public int EmployeeId
        {
            get { return _employeeId; }
            set { _employeeId = value; }
        }

        public Int64 ExternalEmployeeId
        {
            get { return _externalEmployeeId; }
            set { _externalEmployeeId = value; }
        }

        /// <summary>
        /// Joins the parts in last, first order, and C# treats a null part as empty. For example,
        /// lastName "X" with a null firstName yields "X, ".
        /// </summary>
        public String EmployeeName
        {
            get { return _lastName + ", " + _firstName; }
        }

        public int DepartmentId
        {
            get { return _departmentId; }
            set { _departmentId = value; }
        }

        public String DepartmentNoAlpha
        {
            get { return _departmentNoAlpha; }
            set { _departmentNoAlpha = value; }
        }

        public String DepartmentName
        {
            get { return _departmentName; }
            set { _departmentName = value; }
        }

        public DateTime RegistrationDate
        {
            get { return _registrationDate; }
            set { _registrationDate = value; }
        }

         public DateTime RegistrationTime
        {
            get { return _registrationTime; }
            set { _registrationTime = value; }
        }

         public String RegistrationType
         {
             get { return _registrationType; }
             set { _registrationType = value; }
         }

         public Int32 CountDepartment
         {
             get { return _countDepartment; }
             set { _countDepartment = value; }
         }

         public bool IsDepartmentSummary
         {
             get { return _isDepartmentSummary; }
             set { _isDepartmentSummary = value; }
         }

        
    }
}
