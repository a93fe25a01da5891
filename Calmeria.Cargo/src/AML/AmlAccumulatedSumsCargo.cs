/*
 * Holds one dated snapshot of an employee position's AML totals: overtime and work-hour sums for a
 * day, a week and 4, 8, 26 and 52 week spans, per-rule violation flags, hour figures for the two
 * rest violations, and the setup id used. IsViolationAny and ViolationMessages derive results from
 * the flags; Copy clones the snapshot and CreateEmpty starts a zeroed one for a date. Both helpers
 * and the derived violations cargo build through the full constructor, so a new value must be
 * added there, in Copy, in CreateEmpty and in the derived constructor together.
 */
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.AML
{
    [Serializable]
    public class AmlAccumulatedSumsCargo : IPersistable
    {
        public int EmployeeId { get; set; }

        public long PositionId { get; set; }

        public DateTime CalculatedDate { get; set; }

        public bool IsFutureSum { get; set; }

        /// <summary>
        /// True when any of the twelve violation flags is set, including the three average-based
        /// flags that ViolationMessages does not report.
        /// </summary>
        public bool IsViolationAny => ViolationOvertime1Week
            || ViolationOvertime4Weeks
            || ViolationOvertime26Weeks
            || ViolationOvertime52Weeks
            || ViolationWorkhoursToday
            || ViolationWorkhoursWeek
            || ViolationWorkhoursWeekStipulated
            || ViolationRestDay
            || ViolationRestWeek
            || Violation26WeeksAverage
            || Violation52WeeksAverage
            || ViolationWorkhours8WeeksAverage;

        public double OvertimeToday { get; set; }

        public double OvertimeCurrentWeek { get; set; }

        public double OvertimeCurrentWeekStipulated { get; set; }

        public double Overtime4Weeks { get; set; }

        public double Overtime26Weeks { get; set; }

        public double Overtime52Weeks { get; set; }

        public bool ViolationOvertime1Week { get; set; }

        public bool ViolationOvertime4Weeks { get; set; }

        public bool ViolationOvertime26Weeks { get; set; }

        public bool ViolationOvertime52Weeks { get; set; }

        public double WorkhoursToday { get; set; }

        public double WorkhoursCurrentWeek { get; set; }

        public double Workhours8WeeksAverageActual { get; set; }

        public double Workhours8WeeksAverageStipulated { get; set; }

        public double Workhours26WeeksAverage { get; set; }

        public double Workhours26WeeksAverageStipulated { get; set; }

        public double Workhours52WeeksAverage { get; set; }

        public double Workhours52WeeksAverageStipulated { get; set; }

        public bool Violation26WeeksAverage { get; set; }

        public bool Violation52WeeksAverage { get; set; }

        public bool ViolationWorkhours8WeeksAverage { get; set; }

        public bool ViolationWorkhoursToday { get; set; }

        public bool ViolationWorkhoursWeek { get; set; }

        public bool ViolationWorkhoursWeekStipulated { get; set; }

        public bool ViolationRestDay { get; set; }

        public double ViolationRestDayHours { get; set; }

        public bool ViolationRestWeek { get; set; }

        public double ViolationRestWeekHours { get; set; }

        /// <summary>
        /// Neither flag is a constructor parameter: the full constructor resets both to false, so
        /// Copy returns an object with both false whatever the source held.
        /// </summary>
        public bool IsChanged { get; set; }

        public bool IsNew { get; set; }

        public int SetupId { get; set; }

        /// <summary>
        /// Not passed to any constructor, so Copy and CreateEmpty leave it at 0; it must be set
        /// after building the object.
        /// </summary>
        public double NumberOfHoursBetweenOutAndInRegistration { get; set; }

        /// <summary>
        /// Leaves every value at its type default: 0, false, and DateTime.MinValue for
        /// CalculatedDate.
        /// </summary>
        public AmlAccumulatedSumsCargo()
        {
        }

        /// <summary>
        /// Parameter order does not follow property declaration order: positionId is second and the
        /// rest-violation pair comes before the 26 and 52 week averages. Copy, CreateEmpty and the
        /// derived constructor depend on this exact positional order. Swapping two same-typed
        /// parameters still compiles but silently mixes values.
        /// </summary>
        public AmlAccumulatedSumsCargo(
            int employeeId,
            long positionId,
            DateTime calculatedDate,
            bool isFutureSum,
            double overtimeToday,
            double overtimeCurrentWeek,
            double overtimeCurrentWeekStipulated,
            double overtime4Weeks,
            double overtime26Weeks,
            double overtime52Weeks,
            bool violationOvertime1Week,
            bool violationOvertime4Weeks,
            bool violationOvertime26Weeks,
            bool violationOvertime52Weeks,
            double workhoursToday,
            double workhoursCurrentWeek,
            double workhours8WeeksAverageActual,
            double workhours8WeeksAverageStipulated,
            bool violationWorkhoursToday,
            bool violationWorkhoursWeek,
            bool violationWorkhoursWeekStipulated,
            bool violationRestDay,
            double violationRestDayHours,
            bool violationRestWeek,
            double violationRestWeekHours,
            double workhours26WeeksAverage,
            double workhours26WeeksAverageStipulated,
            double workhours52WeeksAverage,
            double workhours52WeeksAverageStipulated,
            bool violation26WeeksAverage,
            bool violation52WeeksAverage,
            bool violationWorkhours8WeeksAverage,
            int setupId)
        {
            EmployeeId = employeeId;
            CalculatedDate = calculatedDate;
            IsFutureSum = isFutureSum;
            OvertimeToday = overtimeToday;
            OvertimeCurrentWeek = overtimeCurrentWeek;
            OvertimeCurrentWeekStipulated = overtimeCurrentWeekStipulated;
            Overtime4Weeks = overtime4Weeks;
            Overtime26Weeks = overtime26Weeks;
            Overtime52Weeks = overtime52Weeks;
            ViolationOvertime1Week = violationOvertime1Week;
            ViolationOvertime4Weeks = violationOvertime4Weeks;
            ViolationOvertime26Weeks = violationOvertime26Weeks;
            ViolationOvertime52Weeks = violationOvertime52Weeks;
            WorkhoursToday = workhoursToday;
            WorkhoursCurrentWeek = workhoursCurrentWeek;
            Workhours8WeeksAverageActual = workhours8WeeksAverageActual;
            Workhours8WeeksAverageStipulated = workhours8WeeksAverageStipulated;
            ViolationWorkhoursToday = violationWorkhoursToday;
            ViolationWorkhoursWeek = violationWorkhoursWeek;
            ViolationWorkhoursWeekStipulated = violationWorkhoursWeekStipulated;
            ViolationRestDay = violationRestDay;
            ViolationRestDayHours = violationRestDayHours;
            ViolationRestWeek = violationRestWeek;
            ViolationRestWeekHours = violationRestWeekHours;
            Workhours26WeeksAverage = workhours26WeeksAverage;
            Workhours26WeeksAverageStipulated = workhours26WeeksAverageStipulated;
            Workhours52WeeksAverage = workhours52WeeksAverage;
            Workhours52WeeksAverageStipulated = workhours52WeeksAverageStipulated;
            Violation26WeeksAverage = violation26WeeksAverage;
            Violation52WeeksAverage = violation52WeeksAverage;
            ViolationWorkhours8WeeksAverage = violationWorkhours8WeeksAverage;
            PositionId = positionId;
            SetupId = setupId;
            // A freshly built sums object is marked neither new nor changed; callers set these
            // flags themselves.
            IsChanged = false;
            IsNew = false;
        }

        /// <summary>
        /// Builds a new instance through the full constructor from the current values. Every passed
        /// value is a value type, so changes to the copy never reach the original. IsChanged and
        /// IsNew come back false and NumberOfHoursBetweenOutAndInRegistration comes back 0. Called
        /// on an AmlCalculationViolationsCargo, it returns a plain AmlAccumulatedSumsCargo without
        /// the violation date, comment or handling fields.
        /// </summary>
        public AmlAccumulatedSumsCargo Copy()
        {
            return new AmlAccumulatedSumsCargo(
                EmployeeId,
                PositionId,
                CalculatedDate,
                IsFutureSum,
                OvertimeToday,
                OvertimeCurrentWeek,
                OvertimeCurrentWeekStipulated,
                Overtime4Weeks,
                Overtime26Weeks,
                Overtime52Weeks,
                ViolationOvertime1Week,
                ViolationOvertime4Weeks,
                ViolationOvertime26Weeks,
                ViolationOvertime52Weeks,
                WorkhoursToday,
                WorkhoursCurrentWeek,
                Workhours8WeeksAverageActual,
                Workhours8WeeksAverageStipulated,
                ViolationWorkhoursToday,
                ViolationWorkhoursWeek,
                ViolationWorkhoursWeekStipulated,
                ViolationRestDay,
                ViolationRestDayHours,
                ViolationRestWeek,
                ViolationRestWeekHours,
                Workhours26WeeksAverage,
                Workhours26WeeksAverageStipulated,
                Workhours52WeeksAverage,
                Workhours52WeeksAverageStipulated,
                Violation26WeeksAverage,
                Violation52WeeksAverage,
                ViolationWorkhours8WeeksAverage,
                SetupId);
        }

        /// <summary>
        /// Starting point for a date with no data: all sums are 0 and all flags false, keeping only
        /// identity, date, setup id and the future marker. Example: CreateEmpty(5, 12, d, 2, false)
        /// gives a sum for employee 5, position 12 on d with setup 2, where IsViolationAny is false
        /// and ViolationMessages is empty.
        /// </summary>
        public static AmlAccumulatedSumsCargo CreateEmpty(
            int employeeId,
            long positionId,
            DateTime date,
            int setupId,
            bool isFutureSum)
        {
            return new AmlAccumulatedSumsCargo(
                employeeId,
                positionId,
                date,
                isFutureSum,
                0d,
                0d,
                0d,
                0d,
                0d,
                0d,
                false,
                false,
                false,
                false,
                0,
                0,
                0,
                0,
                false,
                false,
                false,
                false,
                0,
                false,
                0,
                0,
                0,
                0,
                0,
                false,
                false,
                false,
                setupId);
        }

        /// <summary>
        /// Builds a new list on each read, adding one WinTid resource text per set flag in a fixed
        /// order: overtime 1, 26, 4 and 52 weeks, rest day, rest week, then work hours today, week
        /// and week stipulated. The three average flags are not covered. A sum with only
        /// Violation26WeeksAverage set therefore has IsViolationAny true but an empty list.
        /// </summary>
        public List<string> ViolationMessages
        {
            get
            {
                List<string> result = new List<string>();
                if (ViolationOvertime1Week)
                {
                    result.Add(WinTid.AmlViolationOvertime1Week);
                }
                if (ViolationOvertime26Weeks)
                {
                    result.Add(WinTid.AmlViolationOvertime26Weeks);
                }
                if (ViolationOvertime4Weeks)
                {
                    result.Add(WinTid.AmlViolationOvertime4Weeks);
                }
                if (ViolationOvertime52Weeks)
                {
                    result.Add(WinTid.AmlViolationOvertime52Weeks);
                }
                if (ViolationRestDay)
                {
                    result.Add(WinTid.AmlViolationRestDay);
                }
                if (ViolationRestWeek)
                {
                    result.Add(WinTid.AmlViolationRestWeek);
                }
                if (ViolationWorkhoursToday)
                {
                    result.Add(WinTid.AmlViolationWorkhoursToday);
                }
                if (ViolationWorkhoursWeek)
                {
                    result.Add(WinTid.AmlViolationWorkhoursWeek);
                }
                if (ViolationWorkhoursWeekStipulated)
                {
                    result.Add(WinTid.AmlViolationWorkhoursWeekStipulated);
                }
                return result;
            }
        }

        public override string ToString()
        {
            // Reports VIOLATION if any of the twelve flags is set, else OK; the sums themselves
            // are not printed.
            string violation = IsViolationAny ? "VIOLATION" : "OK";

            return $"Employee: {EmployeeId}, Position: {PositionId}, Date: {CalculatedDate}, " +
                $"status: {violation}";
        }
    }
}
