/*
 * Holds one serializable working-time setup: rest periods, overtime thresholds, hour limits and
 * week layout, plus who owns it and who last changed it. The same object is exposed through
 * IOppsett, whose OppsettId, Navn and BrukerId map onto SetupId, Name and UserId. Derived members
 * align the year start to the configured first weekday and name the last weekday. Two comparison
 * methods take a newer copy of the setup. One reports whether the edit touches the fields that
 * feed calculation results, and the other whether it switches the default flag on.
 * AmlSetupListCargo is a separate plain record of a setup id and its date range.
 */
using System;
using SupportLibrary.Extensions;
using Calmeria.Cargo.Konfigurasjon;

namespace Calmeria.Cargo.AML
{
    [Serializable]
    public class AMLSetupCargo : IOppsett
    {
        public AMLSetupCargo()
        {
        }

        /// <summary>
        /// Copies each argument to its property; hoursPerWeekTariff lands in MaxHoursWeekTariff and
        /// isPublic in PubliclyAvailable. IsNew is not among the arguments and stays false.
        /// </summary>
        public AMLSetupCargo(int setupId, string name, string userId, AmlTypeEnum amlType, string description, DateTime lastChanged, string lastChangedBy, bool isPublic, double pauseHours, bool defaultSetup,
            DayOfWeek weekStarts, DateTime yearStartDate, double restBetweenDays, double restBetweenWeeks, double hoursBeforeOvertimeDaily,
            double hoursBeforeOvertime8WeekAverage, double hoursBeforeOvertime1WeekMax, double maxHoursDaily, double maxHours8WeekAverage,
            double maxHours1Week, double overtimeWeekly, double overtime4WeekWindow, double? overtime26Weeks, double? overtime52Weeks, double? hoursPerWeekTariff, AmlShiftTypeEnum shiftType)
        {
            this.SetupId = setupId;
            this.Name = name;
            this.AmlType = amlType;
            this.Description = description;
            this.UserId = userId;
            this.LastChanged = lastChanged;
            this.LastChangedBy = lastChangedBy;
            this.PubliclyAvailable = isPublic;
            this.PauseHours = pauseHours;
            this.DefaultSetup = defaultSetup;
            this.WeekStarts = weekStarts;
            this.YearStartDate = yearStartDate;
            this.RestBetweenDays = restBetweenDays;
            this.RestBetweenWeeks = restBetweenWeeks;
            this.HoursBeforeOvertimeDaily = hoursBeforeOvertimeDaily;
            this.HoursBeforeOvertime8WeekAverage = hoursBeforeOvertime8WeekAverage;
            this.HoursBeforeOvertime1WeekMax = hoursBeforeOvertime1WeekMax;
            this.MaxHoursDaily = maxHoursDaily;
            this.MaxHours8WeekAverage = maxHours8WeekAverage;
            this.MaxHours1Week = maxHours1Week;
            this.OvertimeWeekly = overtimeWeekly;
            this.Overtime4WeekWindow = overtime4WeekWindow;
            this.Overtime26Weeks = overtime26Weeks;
            this.Overtime52Weeks = overtime52Weeks;
            this.MaxHoursWeekTariff = hoursPerWeekTariff;
            this.ShiftType = shiftType;
        }

        public int SetupId { get; set; }
        public string Name { get; set; }
        public string UserId { get; set; }
        public AmlTypeEnum AmlType { get; set; }
        public string Description { get; set; }
        public DateTime LastChanged { get; set; }
        public string LastChangedBy { get; set; }
        public bool PubliclyAvailable { get; set; }
        public double PauseHours { get; set; }
        public bool DefaultSetup { get; set; }
        public DayOfWeek WeekStarts { get; set; }
        public DateTime YearStartDate { get; set; }
        public double RestBetweenDays { get; set; }
        public double RestBetweenWeeks { get; set; }
        public double HoursBeforeOvertimeDaily { get; set; }
        public double HoursBeforeOvertime8WeekAverage { get; set; }
        public double HoursBeforeOvertime1WeekMax { get; set; }
        public double MaxHoursDaily { get; set; }
        public double MaxHours8WeekAverage { get; set; }
        public double MaxHours1Week { get; set; }
        public double OvertimeWeekly { get; set; }
        public double Overtime4WeekWindow { get; set; }
        public double? Overtime26Weeks { get; set; }
        public double? Overtime52Weeks { get; set; }
        /// <summary>
        /// Set by neither constructor, and not part of the change comparison.
        /// </summary>
        public bool IsNew { get; set; }
        public AmlShiftTypeEnum ShiftType { get; set; }
        /// <summary>
        /// Left out of IsAmlSetupChangeAffectAmlCalculationResults, as are ShiftType and AmlType.
        /// </summary>
        public double? MaxHoursWeekTariff { get; set; }

        #region IOppsett implementation
        public int OppsettId => SetupId;

        public string Navn => Name;

        /// <summary>
        /// The only IOppsett member with a setter; writing BrukerId changes UserId directly, so
        /// both names always read the same value.
        /// </summary>
        public string BrukerId
        {
            get => UserId;
            set => UserId = value;
        }
        #endregion

        /// <summary>
        /// Returns the latest day on or before YearStartDate that falls on WeekStarts. Example:
        /// with YearStartDate on a Wednesday and WeekStarts Monday, the search starts at the
        /// Thursday six days earlier. It steps through Friday, Saturday and Sunday to Monday and
        /// returns the Monday two days before.
        /// </summary>
        public DateTime StartDateAdjustedByWeekStartDay
        {
            get
            {
                if (YearStartDate.DayOfWeek == WeekStarts)
                {
                    return YearStartDate;
                }
                else
                {
                    // Go backwards less than a week to get the offset by startday so we can get exact start date that corresponds to the startday
                    var offsetDate = YearStartDate.AddDays(-6);
                    // Ends within seven steps, since the seven days from the offset through
                    // YearStartDate cover every weekday once.
                    while (true)
                    {
                        if (offsetDate.DayOfWeek == WeekStarts)
                            return offsetDate;
                        else
                            offsetDate = offsetDate.AddDays(1);
                    }
                }
            }
        }

        /// <summary>
        /// DayOfWeek numbers Sunday as 0, so adding 6 modulo 7 gives the day before WeekStarts.
        /// Monday (1) gives 7 % 7 = 0, which is Sunday; Sunday (0) gives 6, which is Saturday.
        /// </summary>
        public DayOfWeek WeekEnds => (DayOfWeek)(((int)WeekStarts + 6) % 7);

        public static int NumberOfWeeksInAMLPeriod => 8;

        /// <summary>
        /// Returns false only when every compared value matches. The doubles and the two nullable
        /// overtime values are compared within IsEqualToWithinTolerance, and WeekStarts,
        /// YearStartDate and DefaultSetup are compared exactly. Any single difference returns true.
        /// Name, Description, the owner, the change stamps, PubliclyAvailable, AmlType, ShiftType
        /// and MaxHoursWeekTariff are not compared, so edits to them alone return false.
        /// </summary>
        public bool IsAmlSetupChangeAffectAmlCalculationResults(AMLSetupCargo newCargo)
        {
            if (this.PauseHours.IsEqualToWithinTolerance(newCargo.PauseHours)
                        && this.WeekStarts == newCargo.WeekStarts
                        && this.YearStartDate == newCargo.YearStartDate
                        && this.RestBetweenDays.IsEqualToWithinTolerance(newCargo.RestBetweenDays)
                        && this.RestBetweenWeeks.IsEqualToWithinTolerance(newCargo.RestBetweenWeeks)
                        && this.HoursBeforeOvertimeDaily.IsEqualToWithinTolerance(newCargo.HoursBeforeOvertimeDaily)
                        && this.HoursBeforeOvertime8WeekAverage.IsEqualToWithinTolerance(newCargo.HoursBeforeOvertime8WeekAverage)
                        && this.HoursBeforeOvertime1WeekMax.IsEqualToWithinTolerance(newCargo.HoursBeforeOvertime1WeekMax)
                        && this.MaxHoursDaily.IsEqualToWithinTolerance(newCargo.MaxHoursDaily)
                        && this.MaxHours8WeekAverage.IsEqualToWithinTolerance(newCargo.MaxHours8WeekAverage)
                        && this.MaxHours1Week.IsEqualToWithinTolerance(newCargo.MaxHours1Week)
                        && this.OvertimeWeekly.IsEqualToWithinTolerance(newCargo.OvertimeWeekly)
                        && this.Overtime4WeekWindow.IsEqualToWithinTolerance(newCargo.Overtime4WeekWindow)
                        && this.Overtime26Weeks.IsEqualToWithinTolerance(newCargo.Overtime26Weeks)
                        && this.Overtime52Weeks.IsEqualToWithinTolerance(newCargo.Overtime52Weeks)
                        && this.DefaultSetup == newCargo.DefaultSetup)
            {

                return false;
            }
            return true;
        }

        /// <summary>
        /// True only for a switch from off here to on in newCargo; turning the flag off or leaving
        /// it unchanged returns false.
        /// </summary>
        public bool IsDefaultSetupTurnedOn(AMLSetupCargo newCargo)
        {
            return !DefaultSetup && newCargo.DefaultSetup;
        }

        /// <summary>
        /// Always the name of the AML member of oppsettCargoTypeEnum, whatever the setup holds.
        /// </summary>
        public string OppsettType => oppsettCargoTypeEnum.AML.ToString();
    }

    /// <summary>
    /// Plain record pairing a setup id with a from date and an optional to date, without the change
    /// tracking of EmployeeAMLSetupCargo.
    /// </summary>
    public class AmlSetupListCargo
    {
        public int AMLSetupId { get; set; }
        public DateTime SetupFromDate { get; set; }

        /// <summary>
        /// Could be null if it is currently active.
        /// </summary>
        public DateTime? SetupToDate { get; set; }
    }
}
