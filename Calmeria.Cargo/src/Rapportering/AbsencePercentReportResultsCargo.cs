/*
 * Carries one row of the absence percent report from the data layer to the web layer as plain
 * mutable state with no logic. Each row holds three column sums and their percentages for the
 * report period and, in parallel, for this year, next to work hours and a not-included sum for
 * both ranges. Nothing here derives a percent from a sum, so whoever fills the row must set each
 * pair. RowType marks the kind of row, and the identity fields tie it to an employee, position,
 * department, group and position category.
 */
using System;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// Fraværsrapportens resultater.&nbsp;
    /// I denne klassen finnes alle egenskapene til Sykerapporten.&nbsp;
    /// Befolkes på database laget, og kan returneres til web laget for visning.
    /// </summary>
    [System.Serializable]
    public class AbsencePercentReportResultsCargo
    {
        private Int64 _externalEmployeeId;
        private int _employeeId;

        private int _departmentId;
        private string _departmentIdAlpha;
        private string _departmentName;

        private string _groupName;
        private int _positionCategoryId;

        /// <summary>
        /// Column fields come in pairs of a sum and its percent. They are independent doubles, so
        /// setting SumColumn1 leaves SumColumn1Percent unchanged until it is set as well.
        /// </summary>
        private double _sumColumn1;
        private double _sumColumn1Percent;
        private double _sumColumn2;
        private double _sumColumn2Percent;
        private double _sumColumn3;
        private double _sumColumn3Percent;

        /// <summary>
        /// These are period totals beside the column sums, and the ThisYear fields below mirror the
        /// same layout.
        /// </summary>
        private double _sumWorkHours;
        private double _sumNotIncluded;

        /// <summary>
        /// The year-to-date counterparts of the period fields above sit in separate fields, so one
        /// row can show both ranges at once.
        /// </summary>
        private double _sumColumn1ThisYear;
        private double _sumColumn1ThisYearPercent;

        private double _sumColumn2ThisYear;
        private double _sumColumn2ThisYearPercent;

        private double _sumColumn3ThisYear;
        private double _sumColumn3ThisYearPercent;

        private double _sumWorkHoursThisYear;
        private double _sumNotIncludedThisYear;

        /// <summary>
        /// Stays at default(DateTime) unless it is set, because neither constructor assigns it.
        /// </summary>
        private DateTime _employeeEndDate;

        /// <summary>
        /// Stays false unless it is set, because no constructor touches it.
        /// </summary>
        private bool _fullTime;

        private AbsencePercentReportRowTypeEnum _rowType;

        /// <summary>
        /// Use this when the row kind is known at creation. Only RowType is set, and every other
        /// field keeps its default of zero, null or default(DateTime).
        /// </summary>
        public AbsencePercentReportResultsCargo(AbsencePercentReportRowTypeEnum rowType)
        {
            this._rowType = rowType;
        }

        /// <summary>
        /// Leaves RowType at the enum's zero-valued default, so callers must set RowType afterwards
        /// when another kind is wanted.
        /// </summary>
        public AbsencePercentReportResultsCargo()
        {
        }

        public Int64 ExternalEmployeeId
        {
            get { return _externalEmployeeId; }
            set { _externalEmployeeId = value; }
        }

        public int EmployeeId
        {
            get { return _employeeId; }
            set { _employeeId = value; }
        }
        public int DepartmentId
        {
            get { return _departmentId; }
            set { _departmentId = value; }
        }

        public string DepartmentIdAlpha
        {
            get { return _departmentIdAlpha; }
            set { _departmentIdAlpha = value; }
        }

        public string DepartmentName
        {
            get { return _departmentName; }
            set { _departmentName = value; }
        }

        public Int32 PositionCategoryId
        {
            get { return _positionCategoryId; }
            set { _positionCategoryId = value; }
        }

        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }

        /// <summary>
        /// Nullable, unlike the GenderEnum on the employee cargo, so a row can carry no gender at
        /// all. It is null until it is assigned.
        /// </summary>
        public GenderEnum? Gender { get; set; }

        public DateTime EmployeeEndDate
        {
            get { return _employeeEndDate; }
            set { _employeeEndDate = value;}
        }

        public Double SumColumn1
        {
            get { return _sumColumn1; }
            set { _sumColumn1 = value; }
        }

        public Double SumColumn2
        {
            get { return _sumColumn2; }
            set { _sumColumn2 = value; }
        }

        public Double SumColumn3
        {
            get { return _sumColumn3; }
            set { _sumColumn3 = value; }
        }

         public Double SumColumn1Percent
        {
            get { return _sumColumn1Percent; }
            set { _sumColumn1Percent = value; }
        }

        public Double SumColumn2Percent
        {
            get { return _sumColumn2Percent; }
            set { _sumColumn2Percent = value; }
        }

        public Double SumColumn3Percent
        {
            get { return _sumColumn3Percent; }
            set { _sumColumn3Percent = value; }
        }

        public Double SumWorkHours
        {
            get { return _sumWorkHours; }
            set { _sumWorkHours = value; }
        }

        public Double SumColumn1ThisYear
        {
            get { return _sumColumn1ThisYear; }
            set { _sumColumn1ThisYear = value; }
        }

        public Double SumColumn2ThisYear
        {
            get { return _sumColumn2ThisYear; }
            set { _sumColumn2ThisYear = value; }
        }

        public Double SumColumn3ThisYear
        {
            get { return _sumColumn3ThisYear; }
            set { _sumColumn3ThisYear = value; }
        }

        public Double SumColumn1ThisYearPercent
        {
            get { return _sumColumn1ThisYearPercent; }
            set { _sumColumn1ThisYearPercent = value; }
        }

        public Double SumColumn2ThisYearPercent
        {
            get { return _sumColumn2ThisYearPercent; }
            set { _sumColumn2ThisYearPercent = value; }
        }

        public Double SumColumn3ThisYearPercent
        {
            get { return _sumColumn3ThisYearPercent; }
            set { _sumColumn3ThisYearPercent = value; }
        }

        public Double SumWorkHoursThisYear
        {
            get { return _sumWorkHoursThisYear; }
            set { _sumWorkHoursThisYear = value; }
        }

        public Double SumNotIncluded
        {
            get { return _sumNotIncluded; }
            set { _sumNotIncluded = value; }
        }

        public Double SumNotIncludedThisYear
        {
            get { return _sumNotIncludedThisYear; }
            set { _sumNotIncludedThisYear = value; }
        }


        public bool FullTime
        {
            get { return _fullTime; }
            set { _fullTime = value; }
        }



        public AbsencePercentReportRowTypeEnum RowType
        {
            get { return _rowType; }
            set { _rowType = value; }
        }

        /// <summary>
        /// An auto-property with no backing field among those above, and neither constructor sets
        /// it, so it reads 0 until it is assigned.
        /// </summary>
        public Int64 PositionId { get; set; }


    }
}
