/*
 * Holds one row of the position control report. The row sets a position's cycle figures (work
 * percentage, full-time week hours, tolerance, average hours) beside the position's own percentage
 * and full-time hours, plus employee, department and schedule identifiers. The full constructor
 * fills these values. Most properties are get-only, so after construction only CycleAverageHours,
 * CycleTolerance and HourCounterType can change.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
    public class PositionControlReportResultsCargo
    {
        #region Public Constructors
        /// <summary>
        /// Every get-only property stays at its default (0 or null), because they can only be
        /// assigned in a constructor. Only the three settable properties can be filled afterwards.
        /// </summary>
        public PositionControlReportResultsCargo()
        {
        }

        public PositionControlReportResultsCargo(Int64 positionId, Int64 externalEmployeeId, string externalPositionId, string firstName, string lastName, int departmentId,
            double cycleWorkPercentage, double cycleFullTimeWeekHours, double cycleTolerance, double positionWorkPercentage, double positionFullTimeWeekHours,
            int scheduleId, string departmentIdAlpha, string departmentName, string scheduleName, HourCounterTypeEnum hourCounterType, double cycleAverageHours)
        {
            PositionId = positionId;
            ExternalEmployeeId = externalEmployeeId;
            ScheduleId = scheduleId;
            CycleWorkPercentage = cycleWorkPercentage;
            CycleAverageHours = cycleAverageHours;
            CycleFullTimeWeekHours = cycleFullTimeWeekHours;
            CycleTolerance = cycleTolerance;
            PositionFullTimeWeekHours = positionFullTimeWeekHours;
            PositionWorkPercentage = positionWorkPercentage;
            HourCounterType = hourCounterType;
            ExternalPositionId = externalPositionId;
            DepartmentId = departmentId;
            DepartmentName = departmentName;
            DepartmentIdAlpha = departmentIdAlpha;
            // Stored as last name, comma, first name, though firstName comes first in the
            // parameter list. For example, firstName "A" and lastName "B" gives "B, A". A null
            // part concatenates as empty, so both null gives ", ".
            EmployeeName = lastName + ", " + firstName;
            ScheduleName = scheduleName;
        }

        #endregion
        #region Public Properties
        public Int64 PositionId { get; }

        public Int64 ExternalEmployeeId { get; }

        public int ScheduleId { get; }

        public int DepartmentId { get; }

        public double CyclePositionInPercent { get; }

        public double CycleFullTimeWeekHours { get; }

        /// <summary>
        /// Settable, unlike most figures here, so a caller can replace the average after the row is
        /// built.
        /// </summary>
        public double CycleAverageHours { get; set; }

        public double CycleWorkPercentage { get;}

        public double CycleTolerance { get; set; }

        public double PositionFullTimeWeekHours { get; }

        public double PositionWorkPercentage { get; }

        public string EmployeeName { get; }

        public string ExternalPositionId { get; }

        public string DepartmentName { get; }

        public string DepartmentIdAlpha { get; }

        public string ScheduleName { get; }

        public HourCounterTypeEnum HourCounterType { get; set; }
        #endregion

    }
}
