using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Fravaer
{
    /// <summary>
    /// Read-only grouping of one employee's absence codes together with the employee's department.
    /// </summary>
    [Serializable]
    public class AbsenceCodesEmployeeCargo
    {
        #region private members

        private readonly string departmentName;
        private readonly int departmentNo;
        private readonly long employeeNo;
        private readonly string employeeName;
        private readonly List<AbsenceCodeCargoSimpel> absenceCodeSimple;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="departmentName">Name of department</param>
        /// <param name="departmentNo">Number of department</param>
        /// <param name="employeeNo">Employee number</param>
        /// <param name="employeeName">Name of employee</param>
        /// <param name="absenceCodeSimple">List of absence codes</param>
        public AbsenceCodesEmployeeCargo(string departmentName, int departmentNo, long employeeNo, string employeeName, List<AbsenceCodeCargoSimpel> absenceCodeSimple)
        {
            this.departmentName = departmentName;
            this.departmentNo = departmentNo;
            this.employeeNo = employeeNo;
            this.employeeName = employeeName;
            // The list is kept by reference, not copied, so the caller and this object share the
            // same list.
            this.absenceCodeSimple = absenceCodeSimple;
        }

        #endregion

        #region public types

        /// <summary>
        /// Get the name of the department
        /// </summary>
        public string DepartmentName
        {
            get { return departmentName; }
        }

        /// <summary>
        /// Get department number
        /// </summary>
        public int DepartmentNo
        {
            get { return departmentNo; }
        }

        /// <summary>
        /// Get employee number
        /// </summary>
        public long EmployeeNo
        {
            get { return employeeNo; }
        }

        /// <summary>
        /// Get name of employee
        /// </summary>
        public string EmployeeName
        {
            get { return employeeName; }
        }

        /// <summary>
        /// Get the absence codes
        /// </summary>
        public List<AbsenceCodeCargoSimpel> AbsenceCodeSimple
        {
            get { return absenceCodeSimple; }
        }
        #endregion
    }
}
