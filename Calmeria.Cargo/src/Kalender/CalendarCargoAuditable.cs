using Newtonsoft.Json;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using CalmeriaException = SupportLibrary.Exceptions.ValidationException;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Kalender
{
    /// <summary>
    /// Cross-system audit wrapper for calendar
    /// </summary>
    public class CalendarCargoAuditable : IAuditable, IEquatable<CalendarCargoAuditable>
    {
        /// <summary>
        /// CalendarId
        /// </summary>
        public int CalendarId { get; set; }
        /// <summary>
        /// CalendarName
        /// </summary>
        public string CalendarName { get; set; }
        /// <summary>
        /// NrOfWeeksPerCycle
        /// </summary>
        public int NrOfWeeksPerCycle { get; set; }
        /// <summary>
        /// Year for calendar
        /// </summary>
        public int Year { get; set; }
        /// <summary>
        /// AutoGenerateNextYear
        /// </summary>
        public bool AutoGenerateNextYear { get; set; }
        /// <summary>
        /// AMLSetupNr
        /// </summary>
        public int? AmlSetupId { get; set; }
        /// <summary>
        /// Use public holidays
        /// </summary>
        public bool UsePublicHolidayInCalendar { get; set; }
        /// <summary>
        /// ProfileForDayAndFlexTime
        /// </summary>
        public int? ProfileForDayAndFlexTime { get; set; }
        /// <summary>
        /// ProfileForShiftAndPartTime
        /// </summary>
        public int? ProfileForShiftAndPartTime { get; set; }
        /// <summary>
        /// StartDateInCycle
        /// </summary>
        public DateTime StartDateInCycle { get; set; }
        /// <summary>
        /// StartDateSummertime
        /// </summary>
        public DateTime? StartDateSummertime { get; set; }
        /// <summary>
        /// EndDateSummertime
        /// </summary>
        public DateTime? EndDateSummertime { get; set; }
        /// <summary>
        /// Employee position % filter for cycle hours check
        /// </summary>
        public double? ForEmployeesWithPositionInPercent { get; set; }
        /// <summary>
        /// Full time weekly work hours filter for cycle hours check
        /// </summary>
        public double? FullTimeWorkHoursPerWeekForEmployees { get; set; }
        /// <summary>
        /// Budget hours tolerance 0-1
        /// </summary>
        public double? CycleHoursTolerance { get; set; }
        /// <summary>
        /// Calculated avg hours from calender cycle
        /// </summary>
        public double? HoursPerWeekAvgFromCycle { get; set; }
        /// <summary>
        /// Calendar Cycle
        /// </summary>
        public List<KalSyklusCargo> CalendarCycle { get; set; }
        /// <summary>
        /// Calendar Summer Cycle
        /// </summary>
        public List<KalSyklusCargo> CalendarSummerCycle { get; set; }

        public static CalendarCargoAuditable FromCargo(KalenderCargo cargo, List<KalSyklusCargo> calenderCycle, List<KalSyklusCargo> calenderSummerCycle, List<KalenderDataCargo> calenderData, int year, CycleWorkHours cycleHours)
        {
            // Only the value 1 counts as true for the flag fields. The holiday profiles are
            // carried only when holidays are used. A summer date is null when its day or month is
            // int.MinValue; otherwise it is built in the given year, and an impossible day or
            // month throws ArgumentOutOfRangeException. A null cycleHours leaves the four cycle
            // fields null.
            return new CalendarCargoAuditable()
            {
                CalendarId = cargo.KalenderNr,
                CalendarName = cargo.KalenderNavn,
                NrOfWeeksPerCycle = cargo.NrOfWeeksInCycle,
                Year = year,
                AutoGenerateNextYear = cargo.KalAutogenerering == 1,
                AmlSetupId = cargo.AmlSetupId,
                UsePublicHolidayInCalendar = cargo.KalMedHelligdager == 1,
                ProfileForDayAndFlexTime = cargo.KalMedHelligdager == 1 ? cargo.HellProfilNr : null,
                ProfileForShiftAndPartTime = cargo.KalMedHelligdager == 1 ? cargo.HellProfilSkiftNr : null,
                StartDateInCycle = cargo.KalStartDato,
                StartDateSummertime = cargo.KalSommerFomDag == int.MinValue || cargo.KalSommerFomMnd == int.MinValue ? null : new DateTime(year, cargo.KalSommerFomMnd, cargo.KalSommerFomDag),
                EndDateSummertime = cargo.KalSommerTomDag == int.MinValue || cargo.KalSommerTomMnd == int.MinValue ? null : new DateTime(year, cargo.KalSommerTomMnd, cargo.KalSommerTomDag),

                ForEmployeesWithPositionInPercent = cycleHours?.PositionInPercent,
                FullTimeWorkHoursPerWeekForEmployees = cycleHours?.FullTimeWeekHours,
                CycleHoursTolerance = cycleHours?.Tolerance,
                HoursPerWeekAvgFromCycle = cycleHours?.CalculatedAvgHoursFromCycle,

                CalendarCycle = calenderCycle,
                CalendarSummerCycle = calenderSummerCycle,

            };
        }

        /// <summary>
        /// Equals
        /// </summary>
        public bool Equals(CalendarCargoAuditable other)
        {
            // Equality uses CalendarId alone, so two instances with the same id are equal even if
            // every other field differs.
            if (other == null) { return false; }
            return CalendarId == other.CalendarId;
        }

        /// <summary>
        /// GetAuditData
        /// </summary>
        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        /// <summary>
        /// ListPropertiesExcludedFromAudit
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit()
        {
            // An empty array means no property is excluded from the audit data.
            return new string[] { };
        }
    }


}
