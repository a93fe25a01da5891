/*
 * Holds both sides of a report on selected categories. ResultReportSelectedCategoriesCargo carries
 * the request: a category list that starts empty, plus the report type set in its constructor.
 * SelectedCategoriesReportResultsCargo carries one output row: employee and department identity, a
 * result date, a list of daily result table rows, and two flags that mark employee or department
 * summary rows. The two types share no fields or references in this code.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;

namespace Calmeria.Cargo.Rapportering
{
    [Serializable]
    public class ResultReportSelectedCategoriesCargo : RapportCargoBase
    {
        #region private variables
        private KategoriListe _kategoriListe;
        #endregion
        #region constructors
        /// <summary>
        /// Cargo for resultatrapport med valgte kategorier.
        /// </summary>
        public ResultReportSelectedCategoriesCargo() {
            // Starts with an empty list so callers can add categories without a null check; the
            // setter can still replace it with null.
            _kategoriListe = new KategoriListe();
            // The report type is fixed during construction. This class has no member that changes
            // it afterwards.
            _rapportType = RapportTypeEnum.ResultReportSelectedCategories;
        }
        #endregion

        #region properties
        public KategoriListe KategoriListe {
            get {
                return this._kategoriListe;
            }
            set {
                this._kategoriListe = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Unlike the request cargo, this row type doesn't derive from RapportCargoBase, so it has no
    /// report type.
    /// </summary>
    [Serializable]
    public class SelectedCategoriesReportResultsCargo
    {

      
       #region Private Variables
        /// <summary>
        /// The employee id is an int, while the position id and the external employee id are long
        /// values.
        /// </summary>
        private int _employeeId;
        private long _positionId;
        private long _externalEmployeeId;
        private string _firstName;
        private string _lastName;
        private int _departmentId;
        private string _departmentIdAlpha;
        private string _departmentName;
        private bool _isEmployeeSummary;
        private bool _isDepartmentSummary;
        /// <summary>
        /// Starts at the shared "minimum" date constant as the "not set" marker.
        /// </summary>
        private DateTime _resultDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private List<DagligResultatTabellCargo> _results;
        #endregion

        #region Public Constructors 
        /// <summary>
        /// The field initializers still run here, so the row starts with zero ids, null strings, a
        /// null Results list, both flags false and the date at the marker.
        /// </summary>
        public SelectedCategoriesReportResultsCargo()
        {
        }

        /// <summary>
        /// The results list reference is stored as is, not copied, so later changes to the caller's
        /// list show up in this row. The summary flags aren't parameters and stay false.
        /// </summary>
        public SelectedCategoriesReportResultsCargo(int employeeId, long positionId, long externalEmployeeId, string firstName, string lastName, int departmentId, string departmentIdAlpha,
            string departmentName, DateTime resultDate, List<DagligResultatTabellCargo> results)
        {
            _employeeId = employeeId;
            _positionId = positionId;
            _externalEmployeeId = externalEmployeeId;
            _firstName = firstName;
            _lastName = lastName;
            _departmentId = departmentId;
            _departmentIdAlpha = departmentIdAlpha;
            _departmentName = departmentName;
            _resultDate = resultDate;
            _results = results;
        }

        #region Public Properties
        public long PositionId
        {
            get
            {
                return _positionId;
            }
            set
            {
                _positionId = value;
            }
        }

        public int EmployeeId
        {
            get
            {
                return _employeeId;
            }
            set
            {
                _employeeId = value;
            }
        }

        public long ExternalEmployeeId
        {
            get
            {
                return _externalEmployeeId;
            }
            set
            {
                _externalEmployeeId = value;
            }
        }

        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
            }
        }

        /// <summary>
        /// EmployeeName has no setter and is rebuilt on each read, so changing FirstName or
        /// LastName changes it. With both names null it yields ", ".
        /// </summary>
        public string EmployeeName
        {
            get
            {
                // Formatted "Last, First", for example "Hansen, Kari".
                return _lastName + ", " + _firstName;
            }
        }

        public int DepartmentId
        {
            get
            {
                return _departmentId;
            }
            set
            {
                _departmentId = value;
            }
        }

        /// <summary>
        /// Exposes the same field that the constructor receives as departmentIdAlpha, under a
        /// different name.
        /// </summary>
        public string DepartmentNoAlpha
        {
            get
            {
                return _departmentIdAlpha;
            }
            set
            {
                _departmentIdAlpha = value;
            }
        }

        public string DepartmentName
        {
            get
            {
                return _departmentName;
            }
            set
            {
                _departmentName = value;
            }
        }

        /// <summary>
        /// Any date can be assigned, including the marker value, which resets the row to "not set".
        /// </summary>
        public DateTime ResultDate
        {
            get
            {
                return _resultDate;
            }
            set
            {
                _resultDate = value;
            }
        }

        /// <summary>
        /// The getter returns the stored list itself, so adding to it changes this row. It is null
        /// after the parameterless constructor unless a list is assigned.
        /// </summary>
        public List<DagligResultatTabellCargo> Results
        {
            get
            {
                return _results;
            }
            set
            {
                _results = value;
            }
        }

        /// <summary>
        /// Nothing ties the two summary flags together, so a row can be marked as both an employee
        /// and a department summary.
        /// </summary>
        public bool IsEmployeeSummary
        {
            get
            {
                return _isEmployeeSummary;
            }
            set
            {
                _isEmployeeSummary = value;
            }
        }

        public bool IsDepartmentSummary
        {
            get
            {
                return _isDepartmentSummary;
            }
            set
            {
                _isDepartmentSummary = value;
            }
        }
        #endregion

        #endregion
    }
}
