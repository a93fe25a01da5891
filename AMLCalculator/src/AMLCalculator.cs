/*
 * Accumulates one employee's daily, weekly, 4-week, 8-week-average and 26- or 52-week figures for
 * work hours, overtime and rest, flags limit breaches and proposes clock-out times. The
 * constructor builds a per-day map of in and out times from registrations plus forecasts from
 * future schemes. It then merges today's results and future scheme hours into the employee data's
 * daily result list, which it changes in place. CalculateDays walks a date range day by day,
 * carrying the previous day's sums forward, and CalculateLatestEmployeeState reads those sums
 * together with today's results. Schemes changed through ReplaceFutureWorkSchemes only show in
 * sums calculated afterwards.
 */
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Employee;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AMLCalculator
{
    /// <summary>
    /// One instance of this class performs all calculations for one employee.
    /// </summary>
    [Serializable]
    public class AMLCalculator
    {
        /// <summary>
        /// Incremented for all revisions
        /// </summary>
        public static readonly int Revision = 5;

        /// <summary>
        /// Date of revision
        /// </summary>
        public static readonly DateTime RevisionDate = new DateTime(2026, 5, 25);

        /// <summary>
        /// Shared by every instance; used for entry, exit and catch tracing in
        /// CalculateLatestEmployeeState and the in/out build, and for the no-position summary line
        /// in CalculateDays.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AMLCalculator));

        /// <summary>
        /// Lookups shared across employees: scheme forms and their calculation times by scheme
        /// number, setups by id, and the default setup used when an employee has none for a date.
        /// </summary>
        private readonly AMLCalculationGlobals _globalData;
        /// <summary>
        /// The daily result list it holds is changed in place by the constructor and by
        /// ReplaceFutureWorkSchemes, so anyone holding that dictionary sees the forecast rows
        /// afterwards.
        /// </summary>
        private readonly EmployeeData _employeeData;
        /// <summary>
        /// Last date for which in/out times and daily results are forecast from future assigned
        /// schemes; forecasting starts at the current date.
        /// </summary>
        private readonly DateTime _calculationEndDate;

        /// <summary>
        /// Daily overtime beyond this many hours is treated as including a pause: GetOvertimeOnDay
        /// subtracts PauseHours and CalculateRemainingTime adds them.
        /// </summary>
        private const double OvertimeLimitBeforeBreak = 2.0;
        /// <summary>
        /// Average weekly hours allowed over a 26- or 52-week period; also the base of the
        /// total-hours threshold in the weekly workhours check, for example 52 × 40 = 2080.
        /// </summary>
        private const double DefaultMaxWorkhoursAverageTotalPeriod = 40;
        /// <summary>
        /// Divisors that turn total hours into weekly averages for the long and short total
        /// periods, and the number of weeks in the 8-week average.
        /// </summary>
        private const int NumberOfWeeksInLongPeriod = 52;
        private const int NumberOfWeeksInShortPeriod = 26;
        private const int NumberOfWeeksForAverageWorkhours = 8;
        /// <summary>
        /// Used as the out-to-in gap when no earlier out time can be found; it then also takes part
        /// in the weekly maximum gap.
        /// </summary>
        private const double NumberOfHoursThatWillNeverViolateRestTime = 168;

        /// <summary>
        /// Per-day in/out times keyed by work date: filled from registrations, then forecast from
        /// future schemes, and overwritten or removed by ReplaceFutureWorkSchemes. The rest checks
        /// read it sorted by key.
        /// </summary>
        private readonly Dictionary<DateTime, InOutTimesCargo> _inOutTimes;
        /// <summary>
        /// Today's live results; null when built through the shorter constructor. Methods that read
        /// it without a null check are reached only when it holds at least one present result.
        /// </summary>
        private readonly List<ResultsOnCurrentDateFromCalculation> _resultsTodayFromCalculation;

        public int EmployeeId => _employeeData.Employee.EmployeeId;
        /// <summary>
        /// Returns the live dictionary itself, so changes made through this property reach the map
        /// the rest checks use.
        /// </summary>
        public Dictionary<DateTime, InOutTimesCargo> InOutTimes => _inOutTimes;

        /// <summary>Creates an instance of AMLCalculator that is ready for calculation</summary>
        /// <param name="calculationGlobals"></param>
        /// <param name="employeeData">All data used to calculate for employee</param>
        /// <param name="calculationStartDate"></param>
        /// <param name="endDate"></param>
        /// <param name="currentDate">Allows tests to specify a current date other than DateTime.Today</param>
        /// <param name="maxLimitForAverageWeekTotalPeriod">Only for test. Limit for average workhours week total period</param>
        public AMLCalculator(
            AMLCalculationGlobals calculationGlobals,
            EmployeeData employeeData,
            DateTime calculationStartDate,
            DateTime endDate,
            DateTime? currentDate = null,
            double maxLimitForAverageWeekTotalPeriod = DefaultMaxWorkhoursAverageTotalPeriod)
            : this(calculationGlobals, employeeData, calculationStartDate, null, endDate, currentDate)
        { }

        /// <summary>
        /// Field initializers run before the constructor body, so this default of the provider's
        /// today is replaced when a currentDate is passed.
        /// </summary>
        private readonly DateTime _currentDateTime = TimeProvider.CurrentTime.Today();

        /// <summary>
        /// Main constructor. resultsTodayFromCalculation may be null; endDate bounds the
        /// forecasting of in/out times and daily results.
        /// </summary>
        public AMLCalculator(
            AMLCalculationGlobals calculationGlobals,
            EmployeeData employeeData,
            DateTime calculationStartDate,
            List<ResultsOnCurrentDateFromCalculation> resultsTodayFromCalculation,
            DateTime endDate,
            DateTime? currentDate = null)
        {
            // All four fields must be set before the build steps below, which read the results
            // list and the end date.
            this._globalData = calculationGlobals;
            this._employeeData = employeeData;
            this._calculationEndDate = endDate;
            this._resultsTodayFromCalculation = resultsTodayFromCalculation;

            // Lets tests fix the date that splits past sums from future (stipulated) ones and
            // where forecasting begins.
            if (currentDate != null)
            {
                _currentDateTime = currentDate.Value;
            }

            // Created here because the readonly dictionary is filled by the build call below.
            _inOutTimes = new Dictionary<DateTime, InOutTimesCargo>();

            // Registrations are parsed before forecasting, so forecasts only add missing days or
            // missing out times; the daily result list is updated afterwards and does not feed the
            // in/out map.
            CreateInOutTimesDictionary();
            // Writes today's results and future scheme hours into the employee's daily result
            // list, which CalculateDays and the hour sums read later.
            CreateWorkHoursDictionary();
        }
        
        /// <summary>Returns the first suggestion for required out registration to avoid a violation in workhours or overtime.
        /// The calculation does not account for future scheme changes or registrations.</summary>
        /// <param name="currentDateTime">The current time and date</param>
        /// <param name="amlCalculatedSums">The newly calculated AML sums from calculation</param>
        /// <param name="setup">The employees' AML setup</param>
        /// <returns>Date and time of required registration today to avoid violation in total period, week, or day</returns>
        private DateTime GetRequiredClockOutTimeToAvoidViolation(
            DateTime currentDateTime,
            Dictionary<DateTime, AmlAccumulatedSumsCargo> amlCalculatedSums,
            AMLSetupCargo setup)
        {
            // Start of today's first result; this method is reached only from
            // CalculateLatestEmployeeState when a present result exists, so index 0 is there.
            var dayStart = _resultsTodayFromCalculation[0].WorkStart;
            // Clock time at which the weekly or total-period workhours limit would be hit.
            DateTime violationWeek = GetRequiredCheckOutTimeToAvoidViolationWorkhoursWeek(currentDateTime, amlCalculatedSums, setup);
            // A weekly limit time earlier than today's work start is returned at once, without the
            // overtime checks.
            if (violationWeek < dayStart) { return violationWeek; }

            // Time at which today's hours reach the daily overtime threshold
            // HoursBeforeOvertimeDaily.
            var reqToday = GetRequiredClockOutTimeToAvoidOvertimeOnDay(currentDateTime, setup, true);

            // The week, 4-week and 26- or 52-week overtime limit times are folded together through
            // MinOfDates.
            var reqOvertimeWeek = GetRequiredClockOutTimeToAvoidOvertimeViolationWeek(currentDateTime, amlCalculatedSums, setup);
            var reqOvertime4Weeks = GetRequiredClockOutTimeToAvoidOvertimeViolation4Weeks(currentDateTime, amlCalculatedSums, setup);
            var reqOvertimeFirst = DateTimeHelper.MinOfDates(reqOvertimeWeek, reqOvertime4Weeks);
            reqOvertimeFirst =DateTimeHelper.MinOfDates(GetRequiredClockOutTimeToAvoidOvertimeViolation26Or52Weeks(currentDateTime, amlCalculatedSums, setup), reqOvertimeFirst);

            DateTime reqTime;
            // If the combined overtime limit time lies before today's start, the result is the
            // earlier of the normal-hours end and the weekly limit time. Example: start 07:00 and
            // an overtime limit at 06:30 take this branch.
            if (reqOvertimeFirst < dayStart)
            {
                reqTime = DateTimeHelper.MinOfDates(reqToday, violationWeek);
            }
            else
            {
                // Otherwise MaxHoursDaily is the day's limit, capped by the overtime and weekly
                // limit times.
                reqTime = GetRequiredClockOutTimeToAvoidOvertimeOnDay(currentDateTime, setup, false);
                reqTime = DateTimeHelper.MinOfDates(reqTime, reqOvertimeFirst);
                reqTime = DateTimeHelper.MinOfDates(reqTime, violationWeek);
            }
            return reqTime;
        }

        /// <summary>Returns number of work hours before the Work hours limit in WT for current week limit is hit.</summary>
        private DateTime GetRequiredCheckOutTimeToAvoidViolationWorkhoursWeek(DateTime currentDateAndTime, Dictionary<DateTime, AmlAccumulatedSumsCargo> amlCalculatedSums, AMLSetupCargo setup)
        {
            var today = currentDateAndTime.Date;

            // A set 52-week overtime limit selects the 52-week total for the threshold below;
            // otherwise the 26-week one is used.
            bool checkStipulated = (setup.Overtime52Weeks ?? 0) > 0;

            // Minutes are summed over today's results and turned into hours, for example 450
            // minutes to 7.5.
            double workhoursToday = _resultsTodayFromCalculation.Sum(x => x.MinutesWorked) / 60.0;

            double workhoursBeforeViolation26or52 = 0;
            double workhoursCurrentWeek = 0;
            // Without yesterday's sums the week cannot be counted, and the max-value constant is
            // returned instead of a limit time.
            if (!amlCalculatedSums.TryGetValue(today.Yesterday(), out var sumsYesterday))
            {
                return PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
            }

            // On the week's start day the week count starts over, so only today's hours apply.
            if (today.DayOfWeek != setup.WeekStarts)
            {
                workhoursCurrentWeek = sumsYesterday.WorkhoursCurrentWeek;
            }

            // Week hours including today's live hours; the remaining-hours rules below subtract
            // this from their limits.
            double workhoursCurrentWeekUpToNow = workhoursCurrentWeek + workhoursToday;

            // Hours since the start of the current 8-week period: stored daily hours before today
            // plus today's live hours.
            var periodStartDate = WeaCalculatorHelper.GetStartOfCurrentPeriod(setup, today, NumberOfWeeksForAverageWorkhours);
            double workhoursStipulated8Weeks = amlCalculatedSums.Where(s => s.Key >= periodStartDate && s.Key < today).Sum(c => c.Value.WorkhoursToday) + workhoursToday;

            // Hours allowed over the whole 8 weeks, for example an average of 50 gives 50 × 8 =
            // 400.
            double maxHoursTotalPeriod = setup.MaxHours8WeekAverage*NumberOfWeeksForAverageWorkhours;

            // if not exceeded 8-week limit, then max 48, else use normal limit
            workhoursBeforeViolation26or52 = workhoursStipulated8Weeks <= maxHoursTotalPeriod ? (setup.MaxHours1Week - workhoursCurrentWeekUpToNow) : (setup.MaxHours8WeekAverage - workhoursCurrentWeekUpToNow);
            // The total-period check below can replace the remaining hours chosen from the 8-week
            // test.
            var startTotalPeriodDate = WeaCalculatorHelper.GetStartOf26Or52WeeksPeriod(setup, today);

            // Hours booked since the start of the 26- or 52-week period, forecast rows included,
            // plus today's live hours.
            double workhorsTillNow = _employeeData.DagligResultatListe.Where(d => d.Key >= startTotalPeriodDate).SelectMany(x => x.Value).Sum(y => y.NumberOfWorkhours) / 60 + workhoursToday;

            // Total-period hours threshold: 52 × 40 = 2080 when checkStipulated holds, otherwise
            // 26 × 40 = 1040.
            double numberOfWeeks = checkStipulated ? (NumberOfWeeksInLongPeriod * DefaultMaxWorkhoursAverageTotalPeriod) : (NumberOfWeeksInShortPeriod * DefaultMaxWorkhoursAverageTotalPeriod);

            // Past that threshold, the week may only reach the 40-hour average: with 30 hours so
            // far this week, 10 remain.
            if (workhorsTillNow > numberOfWeeks)
            {
                workhoursBeforeViolation26or52 = DefaultMaxWorkhoursAverageTotalPeriod - workhoursCurrentWeekUpToNow;
            }
            // Turns the remaining hours into a clock time, adding a pause when the day would run
            // more than 2 hours into overtime.
            return CalculateRemainingTime(currentDateAndTime, workhoursToday, workhoursBeforeViolation26or52, setup);
        }

        /// <summary>
        /// Returns remaining overtime hours today in 4 weeks period.
        /// </summary>
        /// <param name="currentDateAndTime">The current time and date</param>
        /// <param name="amlCalculatedSums">Latest sums from last calculation</param>
        /// <param name="setup">The employees' AML setup</param>
        /// <returns>Date and time of required registration today to avoid violation in total period</returns>
        private DateTime GetRequiredClockOutTimeToAvoidOvertimeViolation4Weeks(DateTime currentDateAndTime,
            Dictionary<DateTime, AmlAccumulatedSumsCargo> amlCalculatedSums, AMLSetupCargo setup)
        {
            var today = currentDateAndTime.Date;
            double workhoursToday = _resultsTodayFromCalculation.Sum(x => x.MinutesWorked) / 60.0;

            double overtimeBeforeLimit4Weeks = 0;
            double overtime4WeekLimitCurrent = 0;

            // Hours left before today's normal daily hours end; negative once today is already in
            // overtime.
            double remainOvertimeLimit = GetRemainingWorkhoursBeforeLimitHitsToday(workhoursToday, setup);

            // Today's overtime, counted only once the normal daily hours are used up.
            double overtimeToday = GetOvertimeHoursToday(remainOvertimeLimit, workhoursToday, setup);

            // Floor for the result: the time at which normal daily hours end.
            var reqToday = GetRequiredClockOutTimeToAvoidOvertimeOnDay(currentDateAndTime, setup,true);
            
            // Yesterday's sums give the overtime left in the 4-week window before today and the
            // window total including today's overtime.
            if (amlCalculatedSums.TryGetValue(today.Yesterday(), out var sumsYesterday))
            {
                overtimeBeforeLimit4Weeks = setup.Overtime4WeekWindow - sumsYesterday.Overtime4Weeks;
                overtime4WeekLimitCurrent = sumsYesterday.Overtime4Weeks + overtimeToday;
            }
            else if (today.DayOfWeek != setup.WeekStarts) //sums yesterday dont exist, can still be ok if its first day of period
            {
                // On other days a missing yesterday means the window cannot be counted, and the
                // min-value constant is returned.
                return PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            }

            // If the window was already over before today, the remaining figure is limit minus
            // total, which is then negative; otherwise it is normal hours left plus window
            // overtime left. Example: threshold 7.5 and 5 worked leave 2.5; window 20 with 16 used
            // leaves 4; the limit is reached in 6.5 hours.
            double minimumRemainingTime = overtimeBeforeLimit4Weeks < 0 ? setup.Overtime4WeekWindow - overtime4WeekLimitCurrent : remainOvertimeLimit + overtimeBeforeLimit4Weeks;

            // On the week's start day without yesterday's sums both window figures stay zero, so
            // only today's normal hours left are used.
            var dateTimeTomorrow = CalculateRemainingTime(currentDateAndTime, workhoursToday, minimumRemainingTime, setup);

            // The result is never earlier than the end of normal daily hours, even when the window
            // is already exceeded.
            if (dateTimeTomorrow < reqToday) { dateTimeTomorrow = reqToday; }

            return dateTimeTomorrow;
        }

        /// <summary>
        /// Returns remaining overtime hours today in current week.
        /// </summary>
        /// <param name="currentDateAndTime">The current time and date</param>
        /// <param name="amlCalculatedSums">Latest sums from last calculation</param>
        /// <param name="setup">The employees' AML setup</param>
        /// <returns>Date and time of required registration today to avoid violation in week</returns>
        private DateTime GetRequiredClockOutTimeToAvoidOvertimeViolationWeek(DateTime currentDateAndTime,
            Dictionary<DateTime, AmlAccumulatedSumsCargo> amlCalculatedSums, AMLSetupCargo setup)
        {
            var today = currentDateAndTime.Date;
            double workhoursToday = _resultsTodayFromCalculation.Sum(x => x.MinutesWorked) / 60.0;
            double overtimeBeforeLimitWeek = 0;
            double overtimeWeekLimitCurrent = 0;

            double remainOvertimeLimit = GetRemainingWorkhoursBeforeLimitHitsToday(workhoursToday, setup);

            double overtimeToday = GetOvertimeHoursToday(remainOvertimeLimit, workhoursToday, setup);

            var reqToday = GetRequiredClockOutTimeToAvoidOvertimeOnDay(currentDateAndTime, setup, true);

            // The weekly count runs from the week's start day, so yesterday's sums matter only on
            // later days.
            if (today.DayOfWeek != setup.WeekStarts)
            {
                if (amlCalculatedSums.TryGetValue(today.Yesterday(), out var sums))
                {
                    // Overtime left this week before today, and this week's total including
                    // today's overtime.
                    overtimeBeforeLimitWeek = setup.OvertimeWeekly - sums.OvertimeCurrentWeek;
                    overtimeWeekLimitCurrent = sums.OvertimeCurrentWeek + overtimeToday;
                }
                else
                {
                    // Yesterday missing mid-week: the min-value constant is returned.
                    return PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                }
            }
            else
            {
                // On the week's start day the weekly overtime resets, so only today's overtime
                // counts; it is already in the normal-hours left, so the whole limit remains.
                overtimeBeforeLimitWeek = setup.OvertimeWeekly;
                overtimeWeekLimitCurrent = overtimeToday;
            }

            // Same rule as for the 4-week window. Example: threshold 7.5 and 8 worked leave -0.5;
            // weekly limit 10 with 6 used leaves 4; the limit is reached in 3.5 hours.
            double minimumRemainingTime = overtimeBeforeLimitWeek < 0 ? setup.OvertimeWeekly - overtimeWeekLimitCurrent : remainOvertimeLimit + overtimeBeforeLimitWeek;

            var dateTimeTomorrow = CalculateRemainingTime(currentDateAndTime, workhoursToday, minimumRemainingTime, setup);
            // Floored at the end of normal daily hours.
            if (dateTimeTomorrow < reqToday) {dateTimeTomorrow = reqToday;}
            return dateTimeTomorrow;
        }


        /// <summary>
        /// Returns remaining overtime hours today in 26 or 52 weeks period.
        /// </summary>
        /// <param name="currentDateAndTime">The current time and date</param>
        /// <param name="amlCalculatedSums">Latest sums from last calculation</param>
        /// <param name="setup">The employees' AML setup</param>
        /// <returns>Date and time of required registration today to avoid violation in total period</returns>
        private DateTime GetRequiredClockOutTimeToAvoidOvertimeViolation26Or52Weeks(DateTime currentDateAndTime, Dictionary<DateTime, AmlAccumulatedSumsCargo> amlCalculatedSums, AMLSetupCargo setup)
        {
            var today = currentDateAndTime.Date;
            double workhoursToday = _resultsTodayFromCalculation.Sum(x => x.MinutesWorked) / 60.0;

            double overtimeBeforeLimit26or52 = 0;
            double minutesBeforeViolation;

            double overtime26Or52WeeksSums = 0;
            // WeaCalculatorHelper decides from the setup whether the 26- or 52-week figures and
            // limit apply.
            bool use26WeeksPeriod = WeaCalculatorHelper.Is26WeeksPeriod(setup);

            double remainOvertimeLimit = GetRemainingWorkhoursBeforeLimitHitsToday(workhoursToday, setup);

            double overtimeToday = GetOvertimeHoursToday(remainOvertimeLimit, workhoursToday, setup);

            var reqToday = GetRequiredClockOutTimeToAvoidOvertimeOnDay(currentDateAndTime, setup, true);

            if (amlCalculatedSums.TryGetValue(today.Yesterday(), out var sums))
            {
                if (use26WeeksPeriod)
                {
                    // Nullable Value throws InvalidOperationException when the chosen limit is
                    // unset, so the setup must carry the limit for its period length.
                    overtimeBeforeLimit26or52 = setup.Overtime26Weeks.Value - sums.Overtime26Weeks;
                    overtime26Or52WeeksSums = sums.Overtime26Weeks + overtimeToday;
                }
                else
                {
                    overtimeBeforeLimit26or52 = setup.Overtime52Weeks.Value - sums.Overtime52Weeks;
                    overtime26Or52WeeksSums = sums.Overtime52Weeks + overtimeToday;
                }
            }
            else if (today.DayOfWeek != setup.WeekStarts)
            {
                // Mid-week with no sums for yesterday, the min-value constant is returned; on the
                // week's start day the figures stay zero.
                return PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            }

            // Already over the period limit before today: the remaining figure is the limit minus
            // the total including today, so it is negative.
            if (overtimeBeforeLimit26or52 < 0)
            {
                minutesBeforeViolation = use26WeeksPeriod
                    ? setup.Overtime26Weeks.Value - overtime26Or52WeeksSums
                    : setup.Overtime52Weeks.Value - overtime26Or52WeeksSums;
            }
            else
            {
                // Otherwise normal hours left today plus overtime left in the period; the value is
                // in hours.
                minutesBeforeViolation = remainOvertimeLimit + overtimeBeforeLimit26or52;
            }

            // Converted to a clock time and floored at the end of normal daily hours.
            var dateTimeTomorrow = CalculateRemainingTime(currentDateAndTime, workhoursToday, minutesBeforeViolation, setup);
            if (dateTimeTomorrow < reqToday) {dateTimeTomorrow = reqToday;}
            return dateTimeTomorrow;
        }

        /// <summary>
        /// Returns the time of day when the daily limit is reached.
        /// </summary>
        /// <param name="currentDateTime">The current time and date</param>
        /// <param name="setup">The employees' AML setup</param>
        /// <param name="checkHoursBeforeOvertimeLimit">Use the daily overtime limit instead of the daily maximum</param>
        /// <returns></returns>
        private DateTime GetRequiredClockOutTimeToAvoidOvertimeOnDay(DateTime currentDateTime, AMLSetupCargo setup, bool checkHoursBeforeOvertimeLimit)
        {
            // Sum of today's live minutes, in hours.
            double workhoursToday = _resultsTodayFromCalculation.Sum(x => x.MinutesWorked) / 60.0;

            // With the flag set, the daily overtime threshold is the limit; without it, the daily
            // maximum. Example: MaxHoursDaily 10 with 3 worked puts the limit 7 hours ahead, plus
            // a pause if that runs more than 2 hours past the threshold.
            double remainWhAndOtInThisPeriod = (checkHoursBeforeOvertimeLimit ? setup.HoursBeforeOvertimeDaily : setup.MaxHoursDaily) - workhoursToday;
            return CalculateRemainingTime(currentDateTime, workhoursToday, remainWhAndOtInThisPeriod, setup);
        }

        /// <summary>
        /// Keeps a position's daily result for a date in step with a newly assigned scheme by
        /// replacing, adding or removing that position's entry.
        /// </summary>
        private void ReplaceOrAddDateScheme(EmployeePositionCargo position, KeyValuePair<DateTime, int> daySchemeInfo)
        {
            // ReplaceFutureWorkSchemes checks that the scheme number exists before calling, so
            // this indexer lookup finds it.
            var calculationForm = this._globalData.CalculationSchemeList[daySchemeInfo.Value];
            var newDaysResult = new AnsattDatoResultaterCargo(position.PositionId, daySchemeInfo.Key, calculationForm.WorkingTimeLength);
            // A scheme whose working time length equals the min-value constant counts as a day off
            // and leaves no result for the position.
            var isWorkingDay = calculationForm.WorkingTimeLength != PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

            if (this._employeeData.DagligResultatListe.ContainsKey(daySchemeInfo.Key))
            {
                // Matching is by AnsattNr against the position id, so the entry for this position
                // is the one replaced or removed.
                var index =
                    this._employeeData.DagligResultatListe[daySchemeInfo.Key].FindIndex(x => x.AnsattNr == position.PositionId);

                //found position result on day already, replace or remove
                if (index >= 0)
                {
                    if (isWorkingDay)
                        this._employeeData.DagligResultatListe[daySchemeInfo.Key][index] = newDaysResult;
                    else
                        this._employeeData.DagligResultatListe[daySchemeInfo.Key].RemoveAt(index);

                    // Returning here keeps a second entry for the same position from being added
                    // below.
                    return;
                }

                //no match or result, add if working day.
                if (isWorkingDay)
                    this._employeeData.DagligResultatListe[daySchemeInfo.Key].Add(newDaysResult);
            }
            else if (isWorkingDay) //No result on day, add as new if working day.
            {
                // The first result on a date gets a new list.
                this._employeeData.DagligResultatListe.Add(daySchemeInfo.Key, new List<AnsattDatoResultaterCargo> { newDaysResult });
            }
        }

        /// <summary>
        /// For each date, assigns the given scheme number to the position active on that date and
        /// refreshes that date's in/out times. With canHaveEmptyDays, dates lacking a position or a
        /// known scheme are skipped instead of throwing.
        /// </summary>
        public void ReplaceFutureWorkSchemes(Dictionary<DateTime, int> datesWithNewSchemes, long? positionId,
            bool canHaveEmptyDays = false)
        {
            foreach (var daySchemeInfo in datesWithNewSchemes)
            {
                // Checked inside the loop, so an empty dictionary passes even with a null position
                // id.
                if (!positionId.HasValue) throw new InvalidOperationException("Position id must have a value in order to change calculation scheme");
                
                // Position active on the date: started on or before it, and either ending on or
                // after it or carrying the min-value end date, which is treated as open-ended.
                var position = _employeeData.Employee.AllPositions.Find(x => x.PositionId == positionId.Value && daySchemeInfo.Key >= x.StartDate
                     && (daySchemeInfo.Key <= x.EndDate || x.EndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()));

                if (position == null)
                {
                    if (!canHaveEmptyDays)
                    {
                        throw new InvalidOperationException(_employeeData.Employee.Name + " has no position on " +
                                                       daySchemeInfo.Key.ToShortDateString() +
                                                       " to change scheme for");
                    }

                    // Skipped dates keep their existing results and in/out times.
                    continue;
                }

                #region VALIDATION

                //invalid calculation form id.
                if (this._globalData.CalculationSchemeList.ContainsKey(daySchemeInfo.Value) == false && !canHaveEmptyDays)
                {
                    // Thrown only when empty days are not allowed.
                    throw new InvalidOperationException(string.Format(
                        "{0} tried to be set to scheme {1} which doesnt exist in scheme maps",
                        this._employeeData.Employee.Name, daySchemeInfo.Value));
                }

                // With empty days allowed, a day whose scheme is unknown is left as it is, like a
                // day without a position.
                if (this._globalData.CalculationSchemeList.ContainsKey(daySchemeInfo.Value) == false) continue;

                #endregion

                // Results are changed before in/out times; both steps work on the same date key.
                ReplaceOrAddDateScheme(position, daySchemeInfo);
                ReplaceInOutTimesInMappingsForScheme(daySchemeInfo);
            }
        }

        /// <summary>
        /// Replaces a date's in/out times with the start and end entries of the scheme's
        /// calculation times, or removes the date when the scheme has none.
        /// </summary>
        private void ReplaceInOutTimesInMappingsForScheme(KeyValuePair<DateTime, int> daySchemeInfo)
        {
            if (_globalData.CalculationTimes.TryGetValue(daySchemeInfo.Value, out var schemeTimes))
            {
                // Entries with type numbers 100 and 101 are taken as start and end; either may be
                // missing, which leaves its times null.
                var startTime = schemeTimes?.Find(t => t.TimeTypeNr == 100);
                var endTime = schemeTimes?.Find(t => t.TimeTypeNr == 101);

                // Start day number 0 puts the in registration on the previous day; any other
                // value, or a missing start, uses the date itself.
                DateTime? fromReg = startTime?.CalculationTimeDayNumber == 0
                    ? daySchemeInfo.Key.Yesterday()
                    : daySchemeInfo.Key;
                DateTime? fromTime = startTime?.CalculationTimeFromTime;
                // End day number 2 puts the out registration on the next day; otherwise the date
                // itself.
                DateTime? toReg = endTime?.CalculationTimeDayNumber == 2
                    ? daySchemeInfo.Key.Tomorrow()
                    : daySchemeInfo.Key;
                DateTime? toTime = endTime?.CalculationTimeFromTime;

                InOutTimesCargo io = new InOutTimesCargo(fromReg, fromTime, toReg, toTime);
                // Overwrites any registration-based entry for the date.
                if (_inOutTimes.ContainsKey(daySchemeInfo.Key)) _inOutTimes[daySchemeInfo.Key] = io;
                else _inOutTimes.Add(daySchemeInfo.Key, io);
            }
            else
            {
                // No calculation times for the scheme: the date loses its in/out entry, so the
                // rest checks no longer see one for it.
                _inOutTimes.Remove(daySchemeInfo.Key);
            }
        }
        

        /// <summary>Calculates the latest state of the employee on all workdays up until end date</summary>
        /// <param name="currentDateTime"></param>
        /// <param name="amlSetup"></param>
        /// <param name="amlCalculatedSums"></param>
        /// <returns>AMLOnlineCalculationResult contains information about the current AML status of the employee</returns>
        /// <exception cref="InvalidOperationException">No calculated sums today</exception>
        public AMLOnlineCalculationResult CalculateLatestEmployeeState(DateTime currentDateTime, AMLSetupCargo amlSetup, Dictionary<DateTime, AmlAccumulatedSumsCargo> amlCalculatedSums)
        {
            // Traces the inputs; the catch below traces the failure and rethrows.
            Log.TraceEntry(currentDateTime, amlSetup, amlCalculatedSums);
            try
            {
                // Values returned when no present result exists: no suggestions, min-value dates,
                // zero allowances and no violations.
                DateTime? suggestedCheckOut = null;
                DateTime? suggestedCheckOutLatest = null;

                var dateOfFirstViolation = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                var reqCheckOut = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

                double allowedWhBeforeLimit = 0;
                double allowedOtBeforeLimit = 0;
                // True only when the results list exists and at least one result is marked
                // present.
                bool dayHasResult = this._resultsTodayFromCalculation?.Exists(x => x.IsPresent) == true;
                AmlAccumulatedSumsCargo? stateOfCurrentDay = null;
                
                // Nullable comparison: an unset 26-week limit is not greater than zero, so the
                // 52-week period is assumed.
                bool use26Weeks = amlSetup.Overtime26Weeks > 0;
                AMLViolationType dateRestPeriodViolation = AMLViolationType.None;
                AMLViolationType dateMaxPeriodViolation = AMLViolationType.None;

                // Without today's results, yesterday's sums supply the state; if yesterday has
                // none, the passed setup stays and the state is null.
                if (_resultsTodayFromCalculation == null || _resultsTodayFromCalculation.Count == 0)
                {
                    var yesterday = currentDateTime.Date.Yesterday();

                    // If yesterday has sums, its setup and period length replace the passed ones.
                    if (amlCalculatedSums.TryGetValue(yesterday, out stateOfCurrentDay))
                    {
                        // Indexer lookup: the setup id stored in the sums must exist in the shared
                        // setup dictionary.
                        amlSetup = this._globalData.SetupDictionary[stateOfCurrentDay.SetupId];
                        use26Weeks = WeaCalculatorHelper.Is26WeeksPeriod(amlSetup);
                    }
                }
                else
                {
                    // With results today, today's sums must already be calculated; their absence
                    // throws.
                    if (!amlCalculatedSums.TryGetValue(currentDateTime.Date, out stateOfCurrentDay))
                    {
                        throw new InvalidOperationException(
                            "No WEA calculated sums exist on the current day, employee isnt present as they should be or calculation fails.");
                    }

                    if (dayHasResult)
                    {
                        // Date of the first present result, reported as the first-violation date.
                        dateOfFirstViolation = _resultsTodayFromCalculation.First(x => x.IsPresent).DateCurrentTimeBelongsTo;


                        (DateTime? tempSuggestedDate, DateTime? tempSuggestedLatest) = GetSuggestedCheckOutTimeToAvoidRestViolation(currentDateTime.Date, amlCalculatedSums, amlSetup);
                        // The rest-based suggestions are derived from tomorrow's in time and the
                        // in time on the next week start.
                        suggestedCheckOut = tempSuggestedDate;
                        suggestedCheckOutLatest = tempSuggestedLatest;

                        // time to clock out today
                        reqCheckOut = GetRequiredClockOutTimeToAvoidViolation(currentDateTime, amlCalculatedSums, amlSetup);
                        // The clock-out times above use the passed setup; from here the setup
                        // stored on today's sums drives the violation check and the allowances.
                        amlSetup = this._globalData.SetupDictionary[stateOfCurrentDay.SetupId];
                        use26Weeks = WeaCalculatorHelper.Is26WeeksPeriod(amlSetup);

                        // Allowances and the next violations are worked out only when today shows
                        // no violation; otherwise they stay at zero and None.
                        if (GetViolationOnDay(currentDateTime.Date, amlCalculatedSums, amlSetup) == AMLViolationType.None)
                        {
                            allowedWhBeforeLimit = GetAllowedWorkhoursBeforeLimitHit(stateOfCurrentDay, amlSetup);

                            allowedOtBeforeLimit = GetAllowedOtHoursBeforeLimitHit(stateOfCurrentDay, amlSetup, use26Weeks);
                            dateMaxPeriodViolation = GetFirstViolationIfAny(amlCalculatedSums, currentDateTime);
                            dateRestPeriodViolation = GetFirstDateRestTimeViolationIfAny(amlCalculatedSums, currentDateTime, amlSetup);
                        }
                    }
                    else
                    {
                        // No present result: the date of the last result is reported.
                        dateOfFirstViolation = _resultsTodayFromCalculation[_resultsTodayFromCalculation.Count - 1].DateCurrentTimeBelongsTo;
                    }
                }

                // Overtime limit of the total period in force; unset when the setup lacks it.
                double? totalPeriodOvertimeLimit = use26Weeks ? amlSetup.Overtime26Weeks : amlSetup.Overtime52Weeks;
                // use26Weeks and its negation are passed as the two period flags.
                var result = new AMLOnlineCalculationResult(
                    reqCheckOut,
                    suggestedCheckOut,
                    suggestedCheckOutLatest,
                    dateOfFirstViolation, 
                    totalPeriodOvertimeLimit,
                    use26Weeks,
                    !use26Weeks,
                    dateMaxPeriodViolation,
                    dateRestPeriodViolation,
                    allowedWhBeforeLimit, 
                    allowedOtBeforeLimit, dayHasResult, 
                    stateOfCurrentDay);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                // throw; rethrows the same exception with its stack trace after logging.
                Log.TraceCatch( "Failure fetching latest aml state for employee", ex);

                throw;
            }
        }

        /// <summary>
        /// Merges the daily and weekly rest suggestions into one suggested clock-out and one latest
        /// time; either may be null.
        /// </summary>
        private (DateTime?, DateTime?) GetSuggestedCheckOutTimeToAvoidRestViolation(DateTime currentDate,
            Dictionary<DateTime, AmlAccumulatedSumsCargo> amlCalculatedSums, AMLSetupCargo amlSetup)
        {
            DateTime? suggestedCheckOut = null;
            DateTime? suggestedCheckOutLatest = null;

            (DateTime? suggestCheckOutToAvoidRestViolationDay, DateTime? suggestCheckOutToAvoidRestViolationDayLatest) = GetSuggestedCheckOutTimeToAvoidRestViolationDay(currentDate, amlSetup);
            (DateTime? suggestCheckOutToAvoidRestViolationWeek, DateTime? suggestCheckOutToAvoidRestViolationWeekLatest) = GetSuggestedCheckOutTimeToAvoidRestViolationWeek(currentDate, amlCalculatedSums, amlSetup);
            // Each helper sets its two values together, so when a suggestion exists its latest
            // time exists too and the Value reads hold.
            if (suggestCheckOutToAvoidRestViolationDay.HasValue && suggestCheckOutToAvoidRestViolationWeek.HasValue)
            {
                suggestedCheckOut = DateTimeHelper.MinOfDates(suggestCheckOutToAvoidRestViolationDay.Value, suggestCheckOutToAvoidRestViolationWeek.Value);
                // Both present: suggestions are combined through MinOfDates, and the latest times
                // through its overload with the extra false argument.
                suggestedCheckOutLatest = DateTimeHelper.MinOfDates(suggestCheckOutToAvoidRestViolationDayLatest.Value, suggestCheckOutToAvoidRestViolationWeekLatest.Value, false);
            }
            else if (!suggestCheckOutToAvoidRestViolationDay.HasValue && suggestCheckOutToAvoidRestViolationWeek.HasValue)
            {
                suggestedCheckOut = suggestCheckOutToAvoidRestViolationWeek.Value;
                suggestedCheckOutLatest = suggestCheckOutToAvoidRestViolationWeekLatest;
            }
            else if (suggestCheckOutToAvoidRestViolationDay.HasValue && !suggestCheckOutToAvoidRestViolationWeek.HasValue)
            {
                suggestedCheckOut = suggestCheckOutToAvoidRestViolationDay.Value;
                suggestedCheckOutLatest = suggestCheckOutToAvoidRestViolationDayLatest;
            }

            // Neither helper found anything: both stay null.
            return (suggestedCheckOut, suggestedCheckOutLatest);
        }

        /// <summary>
        /// Reports a rest violation when tomorrow's in time leaves too little rest after the
        /// current moment, or when the sums on the next week start carry the weekly rest flag;
        /// otherwise None.
        /// </summary>
        private AMLViolationType GetFirstDateRestTimeViolationIfAny(Dictionary<DateTime, AmlAccumulatedSumsCargo> todayAndFutureSums, DateTime currentDateTime, AMLSetupCargo setup)
        {
            DateTime? firstWorkhoursViolationDateTime = null;
            AMLViolationType firstViolationType = AMLViolationType.None;

            var tomorrow = currentDateTime.Date.Tomorrow();
            if (_inOutTimes.TryGetValue(tomorrow, out var tomorrowsTimes))
            {
                var inTime = tomorrowsTimes.InTime;
                if (inTime != null)
                {
                    // Gap from the current moment to tomorrow's in time.
                    var restGap = inTime.Value - currentDateTime;
                    // Written as hours:minutes and converted through DataHelper to a number
                    // compared with RestBetweenDays; for example 9 hours 5 minutes becomes the
                    // string 9:05.
                    var restHours = DataHelper.KonverterTidString2Double100Deler($"{restGap.Hours}:{restGap.Minutes:00}");

                    // A gap that is too short marks tomorrow; the date only serves to skip the
                    // weekly check below.
                    if (restHours < setup.RestBetweenDays)
                    {
                        firstWorkhoursViolationDateTime = tomorrow;
                        firstViolationType = AMLViolationType.RestingTime;
                    }
                }
            }

            if (firstWorkhoursViolationDateTime == null)
            {
                // The next week start strictly after today, even when today is itself a week
                // start.
                DateTime weekStart = GetNextDateForWeekStart(currentDateTime.Date, setup);

                if (todayAndFutureSums.TryGetValue(weekStart, out var ss))
                {
                    if (ss.ViolationRestWeek)
                    {
                        firstViolationType = AMLViolationType.RestingTime;
                    }
                }
            }

            return firstViolationType;
        }

        /// <summary>
        /// Daily rest suggestion derived from tomorrow's planned or registered in time.
        /// </summary>
        private (DateTime?, DateTime?) GetSuggestedCheckOutTimeToAvoidRestViolationDay(DateTime currentDate, AMLSetupCargo amlSetup)
        {
            DateTime? suggestedCheckOutToAvoidRestViolationDay = null;
            DateTime? suggestedCheckOutToAvoidRestViolationDayLatest = null;
            var dateTimeTomorrow = currentDate.Date.Tomorrow();
            if (_inOutTimes.TryGetValue(dateTimeTomorrow, out var tomorrowsTimes))
            {
                if (tomorrowsTimes.InTime.HasValue)
                {
                    // Latest clock-out keeping the daily rest: in at 07:00 tomorrow with 11 hours
                    // of rest gives 20:00 today.
                    suggestedCheckOutToAvoidRestViolationDay = tomorrowsTimes.InTime.Value.AddHours(-amlSetup.RestBetweenDays);
                    // The latest bound is midnight at the start of tomorrow.
                    suggestedCheckOutToAvoidRestViolationDayLatest = dateTimeTomorrow;
                }
            }

            return (suggestedCheckOutToAvoidRestViolationDay, suggestedCheckOutToAvoidRestViolationDayLatest);
        }

        /// <summary>
        /// Weekly rest suggestion: none if this week already has a long enough gap, if the next
        /// week start has no in time, or if the suggestion falls after today.
        /// </summary>
        private (DateTime?, DateTime?) GetSuggestedCheckOutTimeToAvoidRestViolationWeek(DateTime currentDate, Dictionary<DateTime, AmlAccumulatedSumsCargo> amlCalculatedSums,
            AMLSetupCargo amlSetup)
        {
            // Days from the day after the current week start up to the current date.
            DateTime checkStartDate = WeaCalculatorHelper.GetStartOfCurrentWeek(amlSetup, currentDate).Tomorrow();

            DateTime? suggestedCheckOutToAvoidRestViolationWeek = null;
            DateTime? suggestedCheckOutToAvoidRestViolationWeekLatest = null;

            // A deferred query, run again by the loop, Any and Max below.
            var sumspanningToDateCurrentSumLastIn8Weeks = amlCalculatedSums.Where(s => s.Key >= checkStartDate && s.Key <= currentDate);

            foreach (var sum in sumspanningToDateCurrentSumLastIn8Weeks)
            {
                // Recomputes each day's rest gap and flags on the stored sums objects themselves.
                RestTimeDayViolation(sum.Value, amlSetup);
            }

            if (sumspanningToDateCurrentSumLastIn8Weeks.Any())
            {
                // Largest out-to-in gap this week; one at or above RestBetweenWeeks already covers
                // the weekly rest.
                double maxHours = sumspanningToDateCurrentSumLastIn8Weeks.Max(t => t.Value.NumberOfHoursBetweenOutAndInRegistration);

                if (maxHours >= amlSetup.RestBetweenWeeks)
                {
                    // we allready have enough hours since last clockout to have enough time in the next week.
                    return (suggestedCheckOutToAvoidRestViolationWeek, suggestedCheckOutToAvoidRestViolationWeekLatest);
                }
            }

            // The in time on the next week's start day decides the suggestion.
            DateTime weekStart = GetNextDateForWeekStart(currentDate, amlSetup);

            // Without an in/out entry for the next week start there is nothing to count back from.
            if (!this._inOutTimes.TryGetValue(weekStart, out InOutTimesCargo? nextWeekStartTime))
            {
                return (suggestedCheckOutToAvoidRestViolationWeek, suggestedCheckOutToAvoidRestViolationWeekLatest);
            }

            if (nextWeekStartTime.InTime != null)
            {
                // Rest counted back from that in time: in at 08:00 with 35 hours of rest gives
                // 21:00 two days earlier.
                suggestedCheckOutToAvoidRestViolationWeek = nextWeekStartTime.InTime.Value.AddHours(-amlSetup.RestBetweenWeeks);
                suggestedCheckOutToAvoidRestViolationWeekLatest = weekStart;

                // A suggestion dated after the current date is dropped; only one falling today or
                // earlier is returned.
                if (currentDate < suggestedCheckOutToAvoidRestViolationWeek.Value.Date)
                {
                    suggestedCheckOutToAvoidRestViolationWeek = null;
                    suggestedCheckOutToAvoidRestViolationWeekLatest = null;
                }
            }

            return (suggestedCheckOutToAvoidRestViolationWeek, suggestedCheckOutToAvoidRestViolationWeekLatest);
        }

        /// <summary>
        /// Returns the AML setup active on the specified date, or the default setup if none exists
        /// </summary>
        /// <param name="date">to check setups for</param>
        /// <returns>setup</returns>
        public AMLSetupCargo GetSetupAtDate(DateTime date)
        {
            //use setup with toDate first if exists with date, else the open ended at date.. 

            var amlSetup = _employeeData.AmlSetupCargoList.LastOrDefault(e => e.SetupFromDate <= date && e.SetupToDate >= date && !e.IsOpenEnded);
            // Bounded setups win over open-ended ones, and among matches the last in list order is
            // taken; only when no bounded setup covers the date is the last open-ended one
            // starting on or before it used.
            if (amlSetup == null)
            {
                amlSetup = _employeeData.AmlSetupCargoList.LastOrDefault(e => e.SetupFromDate <= date && e.IsOpenEnded);
            }

            // The result is the shared instance from the setup dictionary by id, or the default
            // setup when nothing matches.
            return (amlSetup == null) ? _globalData.DefaultAmlSetup : _globalData.SetupDictionary[amlSetup.AMLSetupId];
        }

        /// <summary>
        /// Non-deleted position with the highest working percentage on the date, the first one on a
        /// tie, or null when none.
        /// </summary>
        private EmployeePositionCargo? GetMainPosition(DateTime date)
        {
            var positionsOnDate = _employeeData.Employee.ListAllPositionsInDateRange(date, date).Where(x => !x.IsDeleted);

            return positionsOnDate.Any() ? positionsOnDate.First(y => y.WorkingPercentage == positionsOnDate.Max(x => x.WorkingPercentage)) : null;
        }

        /// <summary>
        /// Gives the sums for the day before startDate, taken from the dictionary or created empty;
        /// created sums are not stored in it.
        /// </summary>
        private AmlAccumulatedSumsCargo GetOrCreateYesterdaySums(Dictionary<DateTime, AmlAccumulatedSumsCargo> sumsLastWeek,
            EmployeePositionCargo? currentPosition, DateTime startDate, AMLSetupCargo firstSetup)
        {
            var yesterday = startDate.Yesterday();
            AmlAccumulatedSumsCargo? previousSums = null;
            // No sums at all: an empty start state for yesterday under the first setup, using the
            // nearest position when none covers startDate.
            if (sumsLastWeek.Count == 0)
            {
                currentPosition =
                    currentPosition ?? _employeeData.Employee.AllPositions.GetPositionNearestToDate(startDate);
                // Marked future when yesterday is on or after the current date, matching the flag
                // set on calculated days.
                previousSums = AmlAccumulatedSumsCargo.CreateEmpty(_employeeData.Employee.EmployeeId,
                    currentPosition.PositionId, yesterday, firstSetup.SetupId,
                    yesterday >= _currentDateTime.Date);
            }
            else if (!sumsLastWeek.TryGetValue(startDate.Yesterday(), out previousSums))
            {
                // With no position on the start date, the nearest position is used here as well.
                currentPosition =
                    currentPosition ?? _employeeData.Employee.AllPositions.GetPositionNearestToDate(startDate);
                // The same empty state is created when sums exist but not for yesterday.
                previousSums = AmlAccumulatedSumsCargo.CreateEmpty(_employeeData.Employee.EmployeeId,
                    currentPosition.PositionId, yesterday, firstSetup.SetupId,
                    yesterday >= _currentDateTime.Date);
            }

            return previousSums;
        }

        /// <summary>
        /// Calculates accumulated sums for sums for all days within daterange, and for previous day if exists
        /// </summary>
        /// <param name="startDate">First day to calculate</param>
        /// <param name="endDate">Last day to calculate</param>
        /// <returns>Returns calculated sums per day</returns>
        public Dictionary<DateTime, AmlAccumulatedSumsCargo> CalculateDays(DateTime startDate, DateTime endDate)
        {
            // A new dictionary copied from the last calculated sums, so recomputed days replace
            // entries in the copy only; the sums objects inside are shared with the original.
            Dictionary<DateTime, AmlAccumulatedSumsCargo> calculatedResults =
                new Dictionary<DateTime, AmlAccumulatedSumsCargo>(_employeeData.LastCalculatedSums);

            // Setup, main position and previous-day sums at the start date seed the running state.
            var firstSetup = GetSetupAtDate(startDate);
            var currentPosition = GetMainPosition(startDate);
            var previousSums = GetOrCreateYesterdaySums(calculatedResults, currentPosition, startDate, firstSetup);

            DateTime date = startDate;

            // Running totals carried from day to day: overtime of finished weeks in the total
            // period, overtime of the period so far, hours of the period and hours of the 8-week
            // period.
            double overtimeOnPreviousPeriod = 0;
            double overtimeCurrentPeriod = 0;
            double workhoursTotalPeriod = 0;

            double workhoursStipulated8WeekPeriod = 0;

            // Start of the 26- or 52-week period containing startDate, under the first setup.
            var startTime26or52WeeksPeriod = WeaCalculatorHelper.GetStartOf26Or52WeeksPeriod(firstSetup, date);
            // Hours of that period before startDate seed the period total.
            workhoursTotalPeriod = CalculateNumberOfWorkhoursBetweenDates(startTime26or52WeeksPeriod, startDate.Yesterday());
            var weekStartDateTime =
                WeaCalculatorHelper.GetStartOfCurrentPeriod(firstSetup, date,
                    NumberOfWeeksForAverageWorkhours);
            // Start of the current week, compared with the period start below.
            var weekStartDate = WeaCalculatorHelper.GetStartOfCurrentWeek(firstSetup, date);
            // If the current week began after the total period did, overtime up to the end of last
            // week is read from the day before the week start; this week's overtime is added on
            // top later.
            if (weekStartDate > startTime26or52WeeksPeriod)
            {
                var previousDaySums = weekStartDate.Yesterday();

                if (calculatedResults.TryGetValue(previousDaySums, out var testSums))
                {
                    overtimeOnPreviousPeriod = WeaCalculatorHelper.Is26WeeksPeriod(firstSetup) ? testSums.Overtime26Weeks : testSums.Overtime52Weeks;
                }
            }

            // Hours of the 8-week period before startDate seed its running sum.
            workhoursStipulated8WeekPeriod = CalculateNumberOfWorkhoursBetweenDates(weekStartDateTime, startDate.Yesterday());

            // Days without a position are gathered for one log line after the loop.
            List<DateTime> positionNullDates = new List<DateTime>();
            while (date <= endDate)
            {
                // Setup is looked up per day, so a setup change inside the range applies from its
                // first day.
                AMLSetupCargo setupCargo = GetSetupAtDate(date);
                weekStartDate = WeaCalculatorHelper.GetStartOfCurrentWeek(setupCargo, date);
                // Start of the 4-week window for this day.
                var weekStartDateTime8Or48HoursAv = WeaCalculatorHelper.GetStartOf4WeeksPeriod(setupCargo, date);

                var position = GetMainPosition(date);

                //Isnt an employee on this day
                if (position == null)
                {
                    // No position: no sums are stored for the day and previousSums stays on the
                    // last calculated day.
                    positionNullDates.Add(date);
                    date = date.Tomorrow();
                    continue;
                }

                // Fresh sums for the day; IsFutureSum is true from the current date on and selects
                // the stipulated fields.
                AmlAccumulatedSumsCargo sumCargo = AmlAccumulatedSumsCargo.CreateEmpty(
                    this._employeeData.Employee.EmployeeId,
                    position.PositionId,
                    date, setupCargo.SetupId, date >= _currentDateTime.Date);

                // Period totals are recounted from the daily results when there were no prior sums
                // or the setup differs from the previous day's; otherwise they are updated
                // incrementally.
                bool resultSumsShouldNotNormallyExistThisDay = calculatedResults.Count == 0 || previousSums.SetupId != setupCargo.SetupId;

                // A day without results gets one empty result for the position, so its hours sum
                // to zero.
                if (!_employeeData.DagligResultatListe.TryGetValue(date,
                        out List<AnsattDatoResultaterCargo>? dayResults))
                {
                    dayResults = new List<AnsattDatoResultaterCargo>();
                    dayResults.Add(AnsattDatoResultaterCargo.CreateEmpty(position.PositionId, date));
                }

                // Minutes to hours: 480 minutes become 8.0.
                var numberOfWorkhours = dayResults.Sum(x => x.NumberOfWorkhours) / 60.0;

                sumCargo.WorkhoursToday = numberOfWorkhours;
                // More than MaxHoursDaily flags the day.
                if (sumCargo.WorkhoursToday > setupCargo.MaxHoursDaily)
                {
                    sumCargo.ViolationWorkhoursToday = true;
                }

                // Rest gap between the previous out and today's in.
                RestTimeDayViolation(sumCargo, setupCargo);

                sumCargo.OvertimeToday = GetOvertimeOnDay(sumCargo.WorkhoursToday, setupCargo);
                // Weekly rest is checked only on the week's start day.
                if (date.DayOfWeek == setupCargo.WeekStarts)
                {
                    RestTimeWeekViolation(sumCargo, calculatedResults, setupCargo);
                }

                // only WT within current week
                sumCargo.WorkhoursCurrentWeek = CalculateNumberOfWorkhoursBetweenDates(weekStartDate, sumCargo.CalculatedDate);

                // current week should be valid value OvertimeCurrentWeek
                SetNumberOfOvertimeHoursAndViolationCurrentOrStipulatedIfAny(sumCargo, previousSums, weekStartDate, setupCargo);

                // 4-week overtime total and its flag.
                SetNumberOfOvertimeHours4WeekAndViolationIfAny(sumCargo, previousSums, weekStartDateTime8Or48HoursAv, weekStartDate, setupCargo);

                var startOfPeriod = WeaCalculatorHelper.GetStartOfCurrentPeriod(setupCargo, date, NumberOfWeeksForAverageWorkhours);

                // The 8-week sum restarts on the period's first day; on other days today's hours
                // are added.
                if (date == startOfPeriod)
                {
                    workhoursStipulated8WeekPeriod = numberOfWorkhours;
                }
                else
                {
                    workhoursStipulated8WeekPeriod += numberOfWorkhours;
                }

                // Weekly average over 8 weeks: 360 hours give 45.
                var workhoursWeekAv = workhoursStipulated8WeekPeriod / NumberOfWeeksForAverageWorkhours;

                SetNumberOfAverage8WeeksWorkHoursActualOrStipulated(sumCargo, workhoursWeekAv);

                // At or under HoursBeforeOvertime8WeekAverage the weekly limit is MaxHours1Week;
                // above it MaxHours8WeekAverage is the weekly limit.
                if (workhoursWeekAv <= setupCargo.HoursBeforeOvertime8WeekAverage)
                {
                    SetNumberOfWorkhoursWeekAndViolationIfAny(sumCargo, previousSums, weekStartDate, setupCargo.MaxHours1Week);
                }
                else
                {
                    // The 8-week average flag is evaluated only on this branch.
                    SetNumberOfWorkhoursWeekAndViolationIfAny(sumCargo, previousSums, weekStartDate, setupCargo.MaxHours8WeekAverage);

                    SetViolation8WeeksAverage(sumCargo, previousSums);
                }

                bool use26WeeksPeriod = WeaCalculatorHelper.Is26WeeksPeriod(setupCargo);

                var startTotalPeriodDate =
                    WeaCalculatorHelper.GetStartOf26Or52WeeksPeriod(setupCargo, date);

                // The first day of a new total period drops overtime carried from earlier weeks.
                if (date == startTotalPeriodDate)
                {
                    overtimeOnPreviousPeriod = 0;
                }

                if (resultSumsShouldNotNormallyExistThisDay)
                {
                    // Calculate sums over period only if a new type of aml setup appears
                    workhoursTotalPeriod = CalculateNumberOfWorkhoursBetweenDates(startTotalPeriodDate, date);
                    // Full recount from the period start, used after a setup change or when there
                    // were no prior sums.
                    overtimeCurrentPeriod = SumOvertimePeriod(startTotalPeriodDate, date,
                        sumCargo.WorkhoursCurrentWeek,
                        sumCargo.OvertimeToday,
                        setupCargo);
                }
                else
                {
                    // Period's first day: the totals start from today's own figures.
                    if (date == startTotalPeriodDate)
                    {
                        workhoursTotalPeriod = sumCargo.WorkhoursToday;
                        overtimeCurrentPeriod = sumCargo.OvertimeToday;
                    }
                    else
                    {
                        // Later days add today's hours to the running period total.
                        workhoursTotalPeriod = workhoursTotalPeriod + numberOfWorkhours;
                        // On a week start after the range's first day, last week's final overtime
                        // joins the carried total, stipulated when the previous day is future.
                        // Example: carried 10 and last week 3 give 13.
                        if (date == weekStartDate && date != startDate)
                        {
                            // previous overtime is in the Overtime1WeekLimit
                            overtimeOnPreviousPeriod =
                                overtimeOnPreviousPeriod + (previousSums.IsFutureSum
                                    ? previousSums.OvertimeCurrentWeekStipulated
                                    : previousSums.OvertimeCurrentWeek);
                        }

                        // This week's overtime so far, from the field matching the day's future
                        // flag.
                        var overtimeCurrentWeekPreviousDayWeek = sumCargo.IsFutureSum
                            ? sumCargo.OvertimeCurrentWeekStipulated
                            : sumCargo.OvertimeCurrentWeek;

                        // Period overtime is finished weeks plus the current week.
                        overtimeCurrentPeriod = overtimeOnPreviousPeriod + overtimeCurrentWeekPreviousDayWeek;
                    }
                }

                //violation overtime period
                Set26Or52WeeksPeriodValues(sumCargo, previousSums, setupCargo, overtimeCurrentPeriod, workhoursTotalPeriod,
                    use26WeeksPeriod);

                // Recomputed days overwrite entries copied from earlier sums.
                if (calculatedResults.ContainsKey(date))
                {
                    calculatedResults[date] = sumCargo;
                }
                else
                {
                    calculatedResults.Add(date, sumCargo);
                }

                // Today's sums become the comparison base for tomorrow's flags.
                previousSums = sumCargo;
                date = date.Tomorrow();
            }
            // One summary line with the earliest and latest dates without a position.
            if (positionNullDates.Count > 0)
            {
                DateTime positionNullMin = positionNullDates.Min();
                DateTime positionNullMax = positionNullDates.Max();
                Log.Info($"There are days where no position exists in period between {positionNullMin.ToShortDateString()} and " +
                            $"{positionNullMax.ToShortDateString()} for employee {_employeeData.Employee.ExternalEmployeeId}, {_employeeData.Employee.Name}");
            }

            // Holds the copied earlier sums plus every day calculated in the range.
            return calculatedResults;
        }

        /// <summary>
        /// Sets the 4-week overtime total and flags it against Overtime4WeekWindow.
        /// </summary>
        private void SetNumberOfOvertimeHours4WeekAndViolationIfAny(AmlAccumulatedSumsCargo currentSums, AmlAccumulatedSumsCargo previousSums, DateTime periodStartDate, DateTime weekStartDate, AMLSetupCargo setup)
        {
            // Counts overtime from the 4-week period start through this day, week by week.
            double tmpOT4Weeks = SumOvertimePeriod(periodStartDate, currentSums.CalculatedDate, currentSums.WorkhoursCurrentWeek, currentSums.OvertimeToday, setup);

            currentSums.Overtime4Weeks = tmpOT4Weeks;

            // On the period's first day any excess flags; on later days
            // Set4WeekOvertimeViolationIfAny compares with the previous day.
            if (currentSums.CalculatedDate == periodStartDate && currentSums.Overtime4Weeks > setup.Overtime4WeekWindow)
            {
                currentSums.ViolationOvertime4Weeks = true;
            }
            else
            {
                Set4WeekOvertimeViolationIfAny(currentSums, previousSums, weekStartDate, setup.Overtime4WeekWindow);
            }
        }

        /// <summary>
        /// Stores this week's overtime in the actual or stipulated field by the day's future flag,
        /// then sets the weekly overtime flag.
        /// </summary>
        private void SetNumberOfOvertimeHoursAndViolationCurrentOrStipulatedIfAny(AmlAccumulatedSumsCargo currentSums, AmlAccumulatedSumsCargo previousSums, DateTime weekStartDate, AMLSetupCargo setup)
        {
            // Overtime from the week's start through this day.
            var overtimeCurrentWeek = SumOvertimePeriod(weekStartDate, currentSums.CalculatedDate, currentSums.WorkhoursCurrentWeek, currentSums.OvertimeToday, setup);
            double overtimePreviousWeek = 0;

            // Future days compare with the previous day's stipulated figure, or with its actual
            // one when the previous day is past.
            if (currentSums.IsFutureSum)
            {
                overtimePreviousWeek = previousSums.IsFutureSum
                    ? previousSums.OvertimeCurrentWeekStipulated
                    : previousSums.OvertimeCurrentWeek;

                currentSums.OvertimeCurrentWeekStipulated = overtimeCurrentWeek;
                SetWeekOvertimeViolationIfAny(currentSums, previousSums, currentSums.OvertimeCurrentWeekStipulated, overtimePreviousWeek, weekStartDate, setup);
            }
            else
            {
                // Past days compare with the previous day's actual figure.
                overtimePreviousWeek = previousSums.OvertimeCurrentWeek;

                currentSums.OvertimeCurrentWeek = overtimeCurrentWeek;
                SetWeekOvertimeViolationIfAny(currentSums, previousSums, currentSums.OvertimeCurrentWeek, overtimePreviousWeek, weekStartDate, setup);
            }
        }

        /// <summary>
        /// Hours booked in the daily result list between the two dates, both included; forecast
        /// rows added by the constructor count too.
        /// </summary>
        private double CalculateNumberOfWorkhoursBetweenDates(DateTime startDate, DateTime endDate)
        {
            return this._employeeData.DagligResultatListe.Where(d => d.Key >= startDate && d.Key <= endDate).SelectMany(x => x.Value).Sum(y => y.NumberOfWorkhours) / 60;
        }

        /// <summary>
        /// Writes the 26- or 52-week overtime and average hours with their flags; the two helpers
        /// take the current and previous sums in opposite order.
        /// </summary>
        private void Set26Or52WeeksPeriodValues(AmlAccumulatedSumsCargo sumCargo, AmlAccumulatedSumsCargo previousSums,
            AMLSetupCargo setup, double overtimePeriod, double workhoursPeriod, bool use26WeeksPeriod)
        {
            SetOvertimeSumsAndViolationsPeriod(sumCargo, previousSums, overtimePeriod, setup, use26WeeksPeriod);
            SetAvgWorkhoursSumsAndViolationsPeriod(previousSums, sumCargo, workhoursPeriod, use26WeeksPeriod);
        }

        /// <summary>
        /// Overtime from periodStartDate to periodEndDate: for each finished week the larger of
        /// week-threshold excess and summed daily overtime, plus the same for the current week
        /// using the passed week hours and today's overtime.
        /// </summary>
        private double SumOvertimePeriod(DateTime periodStartDate, DateTime periodEndDate,
            double workhoursWeekCalculatedDate, double overtimeToday, AMLSetupCargo setup)
        {
            var yesterday = periodEndDate.Yesterday();

            // Looks for any booked day in the range; with none, earlier days are not walked and
            // only the current figures count.
            DateTime d = periodStartDate;
            bool containsDays = false;
            while (d <= periodEndDate)
            {
                if (_employeeData.DagligResultatListe.ContainsKey(d))
                {
                    containsDays = true;
                    break;
                }
                d = d.Tomorrow();
            }

            double overtimeOnDay = 0;
            double overtimeTodayIcludingPreviousDays = 0;
            double overtimeCurrentWeekOnDate = 0;
            double cumulativeOvertimeCurrentWeek = 0;
            double workhoursSoFarInPeriod = 0;
            if (containsDays)
            {
                // Walks each day before periodEndDate, collecting hours and daily overtime until
                // the week's end day.
                for (DateTime date = periodStartDate; date <= yesterday; date = date.Tomorrow())
                {
                    double workhours = 0;
                    if (_employeeData.DagligResultatListe.TryGetValue(date, out var dayResult))
                    {
                        workhours = dayResult.Sum(x => x.NumberOfWorkhours) / 60.0;
                    }

                    workhoursSoFarInPeriod += workhours;

                    // Daily overtime follows the pause rule of GetOvertimeOnDay.
                    overtimeOnDay = GetOvertimeOnDay(workhours, setup);
                    overtimeTodayIcludingPreviousDays += overtimeOnDay;

                    // Running weekly overtime so far; only its value on the week's end day is
                    // banked.
                    overtimeCurrentWeekOnDate = GetOvertimeDuringCurrentWeek(workhoursSoFarInPeriod,
                        overtimeTodayIcludingPreviousDays, setup);

                    // On the week's end day the week's overtime is banked and the running figures
                    // reset for the next week.
                    if (date.DayOfWeek == setup.WeekEnds)
                    {
                        cumulativeOvertimeCurrentWeek += overtimeCurrentWeekOnDate;

                        overtimeTodayIcludingPreviousDays = 0;
                        workhoursSoFarInPeriod = 0;
                    }
                }
            }

            // Example: week threshold 37.5, week hours 42 and daily overtime 2 give 4.5 for this
            // week, added to the banked weeks.
            return GetOvertimeDuringCurrentWeek(workhoursWeekCalculatedDate, overtimeTodayIcludingPreviousDays + overtimeToday, setup) + cumulativeOvertimeCurrentWeek;
        }

        /// <summary>
        /// On a week start day, finds the longest out-to-in gap over the seven days ending today
        /// and flags weekly rest when it is positive but below RestBetweenWeeks.
        /// </summary>
        private void RestTimeWeekViolation(AmlAccumulatedSumsCargo sumCargo,
            Dictionary<DateTime, AmlAccumulatedSumsCargo> calculatedResults, AMLSetupCargo setup)
        {
            // Six days back plus today make the seven-day window.
            DateTime weekStartDate = sumCargo.CalculatedDate.AddDays(-6);

            // Sets today's own gap first.
            RestTimeDayViolation(sumCargo, setup);

            // A zero gap is replaced by the time from the out time of the last matching window
            // entry to midnight starting today.
            if (sumCargo.NumberOfHoursBetweenOutAndInRegistration == 0)
            {
                var lastDateSumsForWeek =
                    this._inOutTimes.Where(x => x.Key >= weekStartDate && x.Key < sumCargo.CalculatedDate).Where(s => s.Value.OutTime.HasValue);
                if (lastDateSumsForWeek.Any())
                {
                    var lastDateSums = lastDateSumsForWeek.Last();

                    // Example: out at 16:00 two days earlier gives 32 hours.
                    TimeSpan timeSinceLastOut = sumCargo.CalculatedDate - lastDateSums.Value.OutTime.Value;
                    sumCargo.NumberOfHoursBetweenOutAndInRegistration = timeSinceLastOut.TotalHours;
                }
                else
                {
                    // No out time in the window: the gap is the never-violating constant.
                    sumCargo.NumberOfHoursBetweenOutAndInRegistration = NumberOfHoursThatWillNeverViolateRestTime;
                }
            }

            // Stored sums in the window; CalculateDays adds today's new sums only after this call,
            // so an entry for today here is an older one.
            var sumsForDaysBetween = calculatedResults.Where(r => r.Key >= weekStartDate && r.Key <= sumCargo.CalculatedDate);

            if (sumsForDaysBetween.Any())
            {
                // Each stored day's gap is recomputed in place before the largest is taken.
                foreach (var sum in sumsForDaysBetween)
                {
                    RestTimeDayViolation(sum.Value, setup);
                }

                double setSum = sumsForDaysBetween.Max(r => r.Value.NumberOfHoursBetweenOutAndInRegistration);

                var numberOfHoursBetweenOutAndInRegistration=(setSum > sumCargo.NumberOfHoursBetweenOutAndInRegistration ? setSum : sumCargo.NumberOfHoursBetweenOutAndInRegistration);

                // A zero gap is not flagged. Example: a largest gap of 30 hours against 35 gives a
                // 5-hour shortfall.
                if (numberOfHoursBetweenOutAndInRegistration < setup.RestBetweenWeeks && numberOfHoursBetweenOutAndInRegistration > 0)
                {
                    sumCargo.ViolationRestWeek = true;
                    sumCargo.ViolationRestWeekHours = setup.RestBetweenWeeks - numberOfHoursBetweenOutAndInRegistration;
                }
            }
        }

        /// <summary>
        /// Sets the day's out-to-in gap and, when it is shorter than RestBetweenDays, the daily
        /// rest flag and shortfall. The in time comes from today's live results or the in/out map;
        /// the out time from the last earlier map entry or the newest live result.
        /// </summary>
        private void RestTimeDayViolation(AmlAccumulatedSumsCargo sumCargo, AMLSetupCargo setup)
        {
            double setHours = 0;

            DateTime? dtLastTimeOut = null;
            DateTime? dtTimeIn = null;
            
            bool hasExtraResult = false;
            bool inRegIsCurrentResult = false;

            // With live results, their first start is preferred as the in time when it falls on
            // this date.
            if (this._resultsTodayFromCalculation != null)
            {
                inRegIsCurrentResult = this._resultsTodayFromCalculation.Any();
            }

            // Sorted by date so the First and Last lookups below pick the nearest entries on each
            // side.
            var orderedInOutTimes = this._inOutTimes.OrderBy(r => r.Key);
                
            if (inRegIsCurrentResult)
            {
                // Start of the first live result.
                var buildInTime = this._resultsTodayFromCalculation[0].WorkStart;

                if (buildInTime.Date == sumCargo.CalculatedDate)
                {
                    dtTimeIn = buildInTime;
                    hasExtraResult = true;
                }
            }
            
            if (!hasExtraResult)
            {
                // First entry on or after the date; its in time may belong to a later day when the
                // date itself has no entry.
                var foundInOutDaysSorted = orderedInOutTimes.FirstOrDefault(k => k.Key >= sumCargo.CalculatedDate);
                if (foundInOutDaysSorted.Value != null)
                {
                    dtTimeIn = foundInOutDaysSorted.Value.InTime;
                }
            }

            // The last entry before the date supplies the previous out time.
            var foundInOutDaysSortedOut = orderedInOutTimes.LastOrDefault(s => s.Key < sumCargo.CalculatedDate);

            InOutTimesCargo? timesBeforeToday = foundInOutDaysSortedOut.Value;

            if (timesBeforeToday == null)
            {
                if (inRegIsCurrentResult)
                {
                    // No earlier entry: the newest live result's end, start plus minutes worked,
                    // counts if it started before this date.
                    var newestRegistrationResult = this._resultsTodayFromCalculation[this._resultsTodayFromCalculation.Count - 1];
                    var timeBefore = newestRegistrationResult.WorkStart;
                    if (timeBefore.Date < sumCargo.CalculatedDate) dtLastTimeOut = timeBefore.AddMinutes(newestRegistrationResult.MinutesWorked);

                }
            }
            else
            {
                dtLastTimeOut = timesBeforeToday.OutTime;

                // A live result that started on or after the earlier out date and before this date
                // replaces that out time with its own end.
                if (inRegIsCurrentResult && dtLastTimeOut.HasValue)
                {
                    var newestRegistrationResult = this._resultsTodayFromCalculation[this._resultsTodayFromCalculation.Count - 1];
                    var timeBefore = newestRegistrationResult.WorkStart;
                    if (timeBefore.Date >= dtLastTimeOut.Value.Date && timeBefore.Date < sumCargo.CalculatedDate) dtLastTimeOut = timeBefore.AddMinutes(newestRegistrationResult.MinutesWorked);
                }
            }

            // No out time found: the gap is set to the never-violating constant.
            if (!dtLastTimeOut.HasValue)
            {
                sumCargo.NumberOfHoursBetweenOutAndInRegistration = NumberOfHoursThatWillNeverViolateRestTime;
            }

            // An in time without an out time keeps the constant set above; an out time without an
            // in time leaves the gap unchanged.
            if (dtLastTimeOut.HasValue && dtTimeIn.HasValue)
            {
                // Example: out at 22:00 and in at 07:00 give 9 hours; with RestBetweenDays 11 the
                // shortfall is 2.
                setHours = (dtTimeIn.Value - dtLastTimeOut.Value).TotalHours;

                if (setHours < setup.RestBetweenDays)
                {
                    sumCargo.ViolationRestDay = true;
                    sumCargo.ViolationRestDayHours = setup.RestBetweenDays - setHours;
                }

                sumCargo.NumberOfHoursBetweenOutAndInRegistration = setHours;
            }
        }

        /// <summary>
        /// Registrations first, then forecasts, which only add missing days or missing out times.
        /// </summary>
        private void CreateInOutTimesDictionary()
        {
            Log.TraceEntry();
            ParseInOutTimes();
            ForecastInOutTimes();
            Log.TraceExit();
        }

        /// <summary>
        /// Builds one in/out entry per registration day from the earliest in and the latest out
        /// registration dated that day, borrowing from the next or previous day when only one side
        /// is found.
        /// </summary>
        private void ParseInOutTimes()
        {
            RegistreringCargo? dayStart = null;
            RegistreringCargo? dayEnd = null;

            foreach (var daysRegistrations in _employeeData.RegistrationsList)
            {
                dayStart = null;
                dayEnd = null;

                // Only registrations whose Dato equals the key day count.
                List<RegistreringCargo> inReg = daysRegistrations.Value.Where(x => x.IsInTypeOfRegistration && x.Dato == daysRegistrations.Key).ToList();
                if (inReg.Count > 0)
                {
                    // Earliest in registration of the day.
                    dayStart = inReg.OrderBy(x => x.RegistrationDateAndTime).First();
                }

                // Latest out registration of the day.
                List<RegistreringCargo> outReg = daysRegistrations.Value.Where(x => x.IsOutTypeOfRegistration && x.Dato == daysRegistrations.Key).ToList();
                if (outReg.Count > 0)
                {
                    dayEnd = outReg.OrderBy(x => x.RegistrationDateAndTime).Last();
                }

                // An in without an out: if the next day's first registration, ordered by Dato then
                // Time, is an out, it ends this day.
                if (isMissingOutRegistration(dayStart, dayEnd))
                {
                    DateTime tomorrow = daysRegistrations.Key.Tomorrow();
                    if (_employeeData.RegistrationsList.TryGetValue(tomorrow, out var rg))
                    {
                        if (rg.Any())
                        {
                            RegistreringCargo firstRegistrationToday = rg.OrderBy(r => r.Dato).ThenBy(r => r.Time).First();
                            if (firstRegistrationToday.IsOutTypeOfRegistration)
                            {
                                dayEnd = firstRegistrationToday;
                            }
                        }
                    }
                }
                else if (isMissingInRegistration(dayStart, dayEnd))
                {
                    // An out without an in: if the previous day's last registration is an in, it
                    // starts this day.
                    DateTime yesterday = daysRegistrations.Key.Yesterday();
                    if (_employeeData.RegistrationsList.TryGetValue(yesterday, out var rg))
                    {
                        if (rg.Any())
                        {
                            RegistreringCargo lastRegistrationThatDay = rg.OrderBy(r => r.Dato).ThenBy(r => r.Time).Last();
                            if (lastRegistrationThatDay.IsInTypeOfRegistration)
                            {
                                dayStart = lastRegistrationThatDay;
                            }
                        }
                    }
                }

                if (!(isMissingInRegistration(dayStart, dayEnd) && isMissingOutRegistration(dayStart, dayEnd)))
                {
                    // Each registration day key is visited once and this runs on the fresh
                    // dictionary, so Add meets no existing key; a missing start or end gives null
                    // fields.
                    _inOutTimes.Add(daysRegistrations.Key, new InOutTimesCargo(dayStart?.RegistrationDate, dayStart?.Time, dayEnd?.RegistrationDate, dayEnd?.Time));
                }
            }
        }

        /// <summary>
        /// From the current date to the end date, derives in/out times from the future schemes
        /// assigned on each date, when any exist.
        /// </summary>
        private void ForecastInOutTimes()
        {
            DateTime date = _currentDateTime;

            // Without any future scheme lists, no forecasting happens.
            if (_employeeData.FutureAssignedSchemesList.Any())
            {
                while (date <= _calculationEndDate)
                {
                    DateTime currentDate = date;
                    //this vill produce a dict<calcId,CalcTimeCargosList> that will provide mappings for the days/dates of a future changed schema
                    HashSet<int> setSchemeNrs = new HashSet<int>(_employeeData.FutureAssignedSchemesList.SelectMany(x => x.Value.Where(y => y.Key == currentDate)).ToList().Select(x => x.Value.MSkjemaNr));

                    // Calculation times of all distinct scheme numbers assigned on the date,
                    // across every list of future schemes.
                    List<CalculationTimesCargo> futureCalcTimes = new List<CalculationTimesCargo>();
                    foreach (int cNr in setSchemeNrs)
                    {
                        if (_globalData.CalculationTimes.TryGetValue(cNr, out var cTimesTemp))
                        {
                            futureCalcTimes.AddRange(cTimesTemp);
                        }
                    }

                    if (futureCalcTimes.Any())
                    {
                        // Earliest start entry and latest end entry across these schemes; First
                        // and Last throw if times exist but lack an entry of type 100 or 101.
                        var startTime = futureCalcTimes.Where(x => x.TimeTypeNr == 100).OrderBy(y => y.CalculationTimeFromTime).First();
                        var endTime = futureCalcTimes.Where(x => x.TimeTypeNr == 101).OrderBy(y => y.CalculationTimeFromTime).Last();

                        // Day numbers map as in ReplaceInOutTimesInMappingsForScheme: 0 means the
                        // previous day, 2 the next.
                        DateTime fromReg = startTime.CalculationTimeDayNumber == 0
                            ? currentDate.Yesterday()
                            : currentDate;
                        DateTime fromTime = startTime.CalculationTimeFromTime;
                        DateTime toReg = endTime.CalculationTimeDayNumber == 2
                            ? currentDate.Tomorrow()
                            : currentDate;
                        DateTime toTime = endTime.CalculationTimeFromTime;

                        if (_resultsTodayFromCalculation != null && _resultsTodayFromCalculation.Any())
                        {
                            DateTime calcStartTime = _resultsTodayFromCalculation[0].WorkStart;

                            // If today's live results start on this date, their actual start
                            // replaces the planned in time.
                            if (currentDate == calcStartTime.Date)
                            {
                                fromReg = calcStartTime.Date;
                                fromTime = calcStartTime;
                            }
                        }

                        // A registered day keeps its times; only a missing out time is filled with
                        // the planned end.
                        if (_inOutTimes.ContainsKey(currentDate))
                        {
                            _inOutTimes[currentDate].OutTime = _inOutTimes[currentDate].OutTime ?? toTime;
                        }
                        else
                        {
                            InOutTimesCargo dayInOutTimes = new InOutTimesCargo(fromReg, fromTime, toReg, toTime);
                            _inOutTimes.Add(currentDate, dayInOutTimes);
                        }
                    }

                    date = date.Tomorrow();
                }
            }
        }

        /// <summary>
        /// Merges today's live results into the daily result list, then adds forecast results from
        /// future schemes up to the end date.
        /// </summary>
        private void CreateWorkHoursDictionary()
        {
            DateTime date = _currentDateTime;
            if (_resultsTodayFromCalculation != null)
            {
                foreach (var resultOnDay in _resultsTodayFromCalculation)
                {
                    // Keyed by the date of the work start, with minutes worked as the amount.
                    AnsattDatoResultaterCargo currentResult = new AnsattDatoResultaterCargo(resultOnDay.PositionId, resultOnDay.WorkStart.Date, resultOnDay.MinutesWorked);

                    if (_employeeData.DagligResultatListe.ContainsKey(resultOnDay.WorkStart.Date))
                    {
                        List<AnsattDatoResultaterCargo> dayResult = _employeeData.DagligResultatListe[resultOnDay.WorkStart.Date];
                        // The position's existing entry on that date is replaced; otherwise the
                        // result is appended.
                        int findCurrentIndex = dayResult.FindIndex(x => x.AnsattNr == resultOnDay.PositionId);

                        if (findCurrentIndex > -1)
                        {
                            dayResult[findCurrentIndex] = currentResult;
                        }
                        else
                        {
                            _employeeData.DagligResultatListe[resultOnDay.WorkStart.Date].Add(currentResult);
                        }
                    }
                    else
                    {
                        List<AnsattDatoResultaterCargo> lstResults = new List<AnsattDatoResultaterCargo> { currentResult };
                        _employeeData.DagligResultatListe.Add(resultOnDay.WorkStart.Date, lstResults);
                    }
                }

                // Forecasting starts the day after the current date when live results were given,
                // otherwise on the current date.
                date = date.Tomorrow();
            }

            if (_employeeData.FutureAssignedSchemesList.Any())
            {

                while (date <= _calculationEndDate)
                {
                    // All scheme assignments on this date across every list of future schemes.
                    IEnumerable<KeyValuePair<DateTime, AnsattAvvikKalenderCargo>> datewisSchemesInDateRange = _employeeData.FutureAssignedSchemesList.SelectMany(x => x.Value.Where(y => y.Key == date));
                    List<AnsattDatoResultaterCargo> lstResults = new List<AnsattDatoResultaterCargo>();

                    foreach (KeyValuePair<DateTime, AnsattAvvikKalenderCargo> daySchemeInfo in datewisSchemesInDateRange)
                    {
                        // Indexer lookup: each assigned scheme number must exist in the shared
                        // scheme list.
                        Calmeria.Cargo.Beregning.CalculationFormWithRelationsCargo calculationForm = _globalData.CalculationSchemeList[daySchemeInfo.Value.MSkjemaNr];
                        AnsattDatoResultaterCargo arc = new AnsattDatoResultaterCargo(daySchemeInfo.Value.AnsattNr, daySchemeInfo.Key, calculationForm.WorkingTimeLength);
                        lstResults.Add(arc);
                    }

                    // Forecast rows are added only for dates without any entry, so booked results
                    // are kept; a date with no assignments gets an empty list.
                    if (!_employeeData.DagligResultatListe.ContainsKey(date))
                    {
                        _employeeData.DagligResultatListe.Add(date, lstResults);
                    }

                    date = date.Tomorrow();
                }
            }
        }

        /// <summary>
        /// Stores the day's 26- or 52-week overtime and flags it when it exceeds the current limit
        /// and either rose above the previous day's figure or the setup changed.
        /// </summary>
        private void SetOvertimeSumsAndViolationsPeriod(AmlAccumulatedSumsCargo sumCargo, AmlAccumulatedSumsCargo previousSums, double overtime, AMLSetupCargo setup, bool is26WeeksPeriod)
        {
            // Indexer lookup: the previous day's setup id must be in the shared dictionary.
            var previousSetup = _globalData.SetupDictionary[previousSums.SetupId];

            bool prevIs26WeeksPeriod = WeaCalculatorHelper.Is26WeeksPeriod(previousSetup);
            double? setupLimitCurrent = is26WeeksPeriod ? setup.Overtime26Weeks : setup.Overtime52Weeks;
            // Holds the previous day's overtime figure, picked by the previous setup's period
            // length, for the rise test below.
            double? setupLimitPrevious = prevIs26WeeksPeriod ? previousSums.Overtime26Weeks : previousSums.Overtime52Weeks;

            // Comparisons with an unset limit are false, so no flag. Example: limit 200 and
            // yesterday 201: today at 201 stays unflagged, at 202 it is flagged.
            if (overtime > setupLimitCurrent && (overtime > setupLimitPrevious || (sumCargo.SetupId != previousSums.SetupId)))
            {
                SetOvertimeViolation26Or52WeeksPeriod(sumCargo, is26WeeksPeriod);
            }

            if (is26WeeksPeriod)
            {
                sumCargo.Overtime26Weeks = overtime;
            }
            else
            {
                sumCargo.Overtime52Weeks = overtime;
            }
        }

        /// <summary>
        /// First violation type found for the date, checked in a fixed order: daily hours, weekly
        /// hours, weekly overtime, 4-week overtime, 26- or 52-week overtime, then rest.
        /// </summary>
        private AMLViolationType GetViolationOnDay(
            DateTime date, 
            Dictionary<DateTime,AmlAccumulatedSumsCargo> calculatedSums,
            AMLSetupCargo setup)
        {
            // Without sums for the date, None is returned.
            if (calculatedSums.TryGetValue(date, out var sumCargo))
            {
                if (sumCargo.ViolationWorkhoursToday)
                    return AMLViolationType.WorkHours;

                // The period checks read the employee data's last calculated sums, not the
                // dictionary passed in; only the daily hours and rest flags come from the passed
                // sums.
                DateTime startOfPeriod = WeaCalculatorHelper.GetStartOfCurrentWeek(setup, date);
                if (this._employeeData.LastCalculatedSums.Where(x => x.Key.IsBetween(startOfPeriod, date))
                    .Any(x => x.Value.ViolationWorkhoursWeek || x.Value.ViolationWorkhoursWeekStipulated))
                    return AMLViolationType.WorkHours;

                if (this._employeeData.LastCalculatedSums.Where(x => x.Key.IsBetween(startOfPeriod, date))
                    .Any(x => x.Value.ViolationOvertime1Week))
                    return AMLViolationType.Overtime;

                startOfPeriod = WeaCalculatorHelper.GetStartOf4WeeksPeriod(setup, date);
                if (this._employeeData.LastCalculatedSums.Where(x => x.Key.IsBetween(startOfPeriod, date))
                    .Any(x => x.Value.ViolationOvertime4Weeks))
                    return AMLViolationType.Overtime;

                startOfPeriod = WeaCalculatorHelper.GetStartOf26Or52WeeksPeriod(setup, date);

                if (this._employeeData.LastCalculatedSums.Where(x => x.Key.IsBetween(startOfPeriod, date))
                    .Any(x => x.Value.ViolationOvertime26Weeks || x.Value.ViolationOvertime52Weeks))
                    return AMLViolationType.Overtime;

                // Rest flags are checked last, so any workhours or overtime violation takes
                // precedence.
                if (sumCargo.ViolationRestDay || sumCargo.ViolationRestWeek)
                {
                    return AMLViolationType.RestingTime;
                }
            }

            return AMLViolationType.None;
        }

        /// <summary>
        /// Smallest overtime left across the week, the 4-week window and the 26- or 52-week period.
        /// Example: week 10−6 = 4, window 20−18 = 2, period 200−150 = 50 gives 2.
        /// </summary>
        private static double GetAllowedOtHoursBeforeLimitHit(AmlAccumulatedSumsCargo stateOfCurrentDay,
            AMLSetupCargo setup, bool use26Weeks)
        {
            // The week figure follows the day's future flag: stipulated for future days, actual
            // otherwise.
            double maxOvertimeCurrentWeek = setup.OvertimeWeekly - (stateOfCurrentDay.IsFutureSum ? stateOfCurrentDay.OvertimeCurrentWeekStipulated : stateOfCurrentDay.OvertimeCurrentWeek);
            double maxOvertimeLast4Weeks = setup.Overtime4WeekWindow - stateOfCurrentDay.Overtime4Weeks;

            double maxOvertime = maxOvertimeCurrentWeek < maxOvertimeLast4Weeks ? maxOvertimeCurrentWeek : maxOvertimeLast4Weeks;

            double maxOvertimelessThan52 = 0;

            // The period length passed in picks which limit is read.
            if (use26Weeks)
            {
                if (setup.Overtime26Weeks.HasValue)
                {
                    maxOvertimelessThan52 = setup.Overtime26Weeks.Value - stateOfCurrentDay.Overtime26Weeks;
                }
                else
                {
                    // A setup without the limit for its period length throws instead of returning
                    // an allowance.
                    throw new InvalidOperationException(string.Format("WEA Setup {0} has no 26 week overtime limit set",
                        setup.OppsettId));
                }
            }
            else if (setup.Overtime52Weeks.HasValue)
            {
                maxOvertimelessThan52 = setup.Overtime52Weeks.Value - stateOfCurrentDay.Overtime52Weeks;
            }
            else
            {
                throw new InvalidOperationException(string.Format("WEA Setup {0} has no 52 week overtime limit set",
                    setup.OppsettId));
            }

            // The period allowance lowers the result only when it is the smallest.
            maxOvertime = maxOvertimelessThan52 < maxOvertime
                ? maxOvertimelessThan52
                : maxOvertime;

            return maxOvertime;
        }

        /// <summary>
        /// Smallest of the hours left today, this week and under the 8-week average.
        /// </summary>
        private static double GetAllowedWorkhoursBeforeLimitHit(AmlAccumulatedSumsCargo stateOfCurrentDay, AMLSetupCargo setup)
        {
            // Example: MaxHoursDaily 10 with 6 worked leaves 4; week 48−40 leaves 8; average 48−45
            // leaves 3; the result is 3.
            double maximumWorkday = setup.MaxHoursDaily - stateOfCurrentDay.WorkhoursToday;
            double maxWorkweek = setup.MaxHours1Week - stateOfCurrentDay.WorkhoursCurrentWeek;
            double maxAverage8Week = setup.MaxHours8WeekAverage - stateOfCurrentDay.Workhours8WeeksAverageStipulated;
                
            double maxWorkweekAndAverage8Week = (maxWorkweek < maxAverage8Week) ? maxWorkweek : maxAverage8Week;

            return maximumWorkday < maxWorkweekAndAverage8Week ? maximumWorkday : maxWorkweekAndAverage8Week;                
        }

        /// <summary>
        /// Called only when the 8-week average is above HoursBeforeOvertime8WeekAverage; flags it
        /// when it rose over the previous day's figure beyond tolerance or the setup changed, and
        /// clears it otherwise.
        /// </summary>
        private static void SetViolation8WeeksAverage(AmlAccumulatedSumsCargo sumCargo,
            AmlAccumulatedSumsCargo previousSums)
        {
            //Work around: 8 sec difference happens when spring-time
            if (sumCargo.IsFutureSum)
            {
                // Future days compare their stipulated average with the previous day's stipulated
                // one, or with its actual one when the previous day is past.
                sumCargo.ViolationWorkhours8WeeksAverage = previousSums.IsFutureSum
                    ? sumCargo.Workhours8WeeksAverageStipulated.IsLargerThanWithinTolerance(previousSums.Workhours8WeeksAverageStipulated) ||
                      (sumCargo.SetupId != previousSums.SetupId)
                    : sumCargo.Workhours8WeeksAverageStipulated.IsLargerThanWithinTolerance(
                          previousSums.Workhours8WeeksAverageActual) ||
                      (sumCargo.SetupId != previousSums.SetupId);
            }
            else
            {
                sumCargo.ViolationWorkhours8WeeksAverage = sumCargo.Workhours8WeeksAverageActual
                                                               .IsLargerThanWithinTolerance(previousSums
                                                                   .Workhours8WeeksAverageActual) ||
                                                           (sumCargo.SetupId != previousSums.SetupId);
            }
        }

        /// <summary>
        /// Flags weekly hours over the limit; CalculateDays passes the week start as
        /// periodStartDate.
        /// </summary>
        private static void SetNumberOfWorkhoursWeekAndViolationIfAny(AmlAccumulatedSumsCargo currentSums, AmlAccumulatedSumsCargo previousSums, DateTime periodStartDate, double limit)
        {  
            // On the week's first day any excess flags; later days flag only on a rise or a setup
            // change.
            if (currentSums.CalculatedDate == periodStartDate && currentSums.WorkhoursCurrentWeek > limit)
            {
                SetFutureOrPastWorkhoursWeekViolation(currentSums);
            }
            else
            {
                SetWeekWorkhoursViolation(currentSums, previousSums, limit);
            }
        }

        private static DateTime GetNextDateForWeekStart(DateTime date, AMLSetupCargo amlSetup)
        {
            // The do-while steps at least one day, so a week start date yields the next one seven
            // days later.
            do
            {
                date = date.Tomorrow();
            } while (date.DayOfWeek != amlSetup.WeekStarts);

            return date;
        }

        /// <summary>
        /// Weekly average over the total period and its flag.
        /// </summary>
        private static void SetAvgWorkhoursSumsAndViolationsPeriod(AmlAccumulatedSumsCargo previousSums,
            AmlAccumulatedSumsCargo sumCargo, double workhoursPeriodTotal, bool is26WeeksPeriod)
        {
            double avgPeriodPrevious = 0;
            double avgPeriodCurrent = 0;

            if (is26WeeksPeriod)
            {
                // Example: 1066 hours over 26 weeks give 41, above the 40-hour average.
                avgPeriodCurrent = workhoursPeriodTotal / NumberOfWeeksInShortPeriod;
                avgPeriodPrevious = previousSums.IsFutureSum ? previousSums.Workhours26WeeksAverageStipulated : previousSums.Workhours26WeeksAverage;
                sumCargo.Workhours26WeeksAverage = avgPeriodCurrent;
            }
            else
            {
                avgPeriodCurrent = workhoursPeriodTotal / NumberOfWeeksInLongPeriod;
                avgPeriodPrevious = previousSums.IsFutureSum ? previousSums.Workhours52WeeksAverageStipulated : previousSums.Workhours52WeeksAverage;
                sumCargo.Workhours52WeeksAverage = avgPeriodCurrent;
            }

            // Flags only above 40 and when the average rose beyond tolerance or the setup changed.
            if (avgPeriodCurrent > DefaultMaxWorkhoursAverageTotalPeriod && (avgPeriodCurrent.IsLargerThanWithinTolerance(avgPeriodPrevious) ||
                previousSums.SetupId != sumCargo.SetupId))
            {
                if (is26WeeksPeriod)
                {
                    sumCargo.Violation26WeeksAverage = true;
                }
                else
                {
                    sumCargo.Violation52WeeksAverage = true;
                }
            }
        }

        /// <summary>
        /// Sets the flag of whichever period length applies.
        /// </summary>
        private static void SetOvertimeViolation26Or52WeeksPeriod(AmlAccumulatedSumsCargo sumCargo, bool is26WeeksPeriod)
        {
            if (is26WeeksPeriod)
            {
                sumCargo.ViolationOvertime26Weeks = true;
            }
            else
            {
                sumCargo.ViolationOvertime52Weeks = true;
            }
        }

        /// <summary>
        /// Based on current time of day calculate time of day after remaining time.
        /// </summary>
        /// <param name="currentDateAndTime">current datetime</param>
        /// <param name="workhoursToday">hours worked today</param>
        /// <param name="numberOfHoursBeforeLimitHits">hours to add to current time of day</param>
        /// <param name="setup">aml setup</param>
        /// <returns></returns>
        private static DateTime CalculateRemainingTime(DateTime currentDateAndTime, double workhoursToday, double numberOfHoursBeforeLimitHits,
            AMLSetupCargo setup)
        {
            // if overtime exceeds the limit before break, add pauseHours.
            if (workhoursToday + numberOfHoursBeforeLimitHits - setup.HoursBeforeOvertimeDaily > OvertimeLimitBeforeBreak)
            {
                // Example: 3 worked and 8.5 remaining against a daily threshold of 7.5 give 4
                // hours of overtime, over 2, so PauseHours are added.
                numberOfHoursBeforeLimitHits += setup.PauseHours;
            }

            // Hours are added to the time of day; a negative total moves the time back, possibly
            // to the previous day.
            var timeOfDayAtLimit = currentDateAndTime.TimeOfDay;
            timeOfDayAtLimit = timeOfDayAtLimit + TimeSpan.FromHours(numberOfHoursBeforeLimitHits);

            // Rebuilt from whole days, hours and minutes, so seconds are dropped. Example: 10:15
            // plus 9 hours gives 19:15 the same day.
            DateTime datetimeRemainingHours = currentDateAndTime.Date;
            datetimeRemainingHours = datetimeRemainingHours.AddDays(timeOfDayAtLimit.Days);
            datetimeRemainingHours = datetimeRemainingHours.AddHours(timeOfDayAtLimit.Hours);
            datetimeRemainingHours = datetimeRemainingHours.AddMinutes(timeOfDayAtLimit.Minutes);

            return datetimeRemainingHours;
        }
        
        /// <summary>
        /// Negative once today's hours pass the daily overtime threshold.
        /// </summary>
        private static double GetRemainingWorkhoursBeforeLimitHitsToday(double workhours, AMLSetupCargo setup)
        {
            return setup.HoursBeforeOvertimeDaily - workhours;
        }

        /// <summary>
        /// Today's overtime, zero while normal daily hours remain.
        /// </summary>
        private static double GetOvertimeHoursToday(double remainingWorkhoursTodayBeforeOvertime, double workhoursToday, AMLSetupCargo setup)
        {
            double overtimeToday = 0;

            //if we already exceeded normal workhours, the workhours overtime today was "higher than" zero.
            if (remainingWorkhoursTodayBeforeOvertime <= 0)
            {
                overtimeToday = GetOvertimeOnDay(workhoursToday, setup);
            }

            // Never returns less than zero.
            if (overtimeToday < 0) overtimeToday = 0;

            return overtimeToday;
        }

        /// <summary>
        /// A daily hours violation today wins; otherwise the first workhours-type and first
        /// overtime-type flagged entries decide the type.
        /// </summary>
        private static AMLViolationType GetFirstViolationIfAny(Dictionary<DateTime, AmlAccumulatedSumsCargo> todayAndFutureSums, DateTime currentDate)
        {
            DateTime? firstWorkhoursViolationDateTime = null;
            AMLViolationType firstViolationType = AMLViolationType.None;

            if (todayAndFutureSums.TryGetValue(currentDate, out var daySum))
            {
                if (daySum.ViolationWorkhoursToday)
                {
                    firstWorkhoursViolationDateTime = currentDate;
                    firstViolationType = AMLViolationType.WorkHours;
                }
            }

            if (firstWorkhoursViolationDateTime == null)
            {
                // FirstOrDefault takes the first match in the dictionary's enumeration order; no
                // match gives a default pair with a null Value.
                var workHoursViolationDaySumDateTimeFuture = todayAndFutureSums.FirstOrDefault(sum =>
                    sum.Value.ViolationWorkhoursWeekStipulated || sum.Value.ViolationWorkhours8WeeksAverage ||
                    sum.Value.Violation26WeeksAverage || sum.Value.Violation52WeeksAverage);
                var overtimeViolationDaySumDateTimeFuture = todayAndFutureSums.FirstOrDefault(sum =>
                    sum.Value.ViolationOvertime1Week || sum.Value.ViolationOvertime4Weeks ||
                    sum.Value.ViolationOvertime26Weeks || sum.Value.ViolationOvertime52Weeks);

                bool hasWorkhourWeekViolation = workHoursViolationDaySumDateTimeFuture.Value != null;
                bool hasOvertimeWeekViolation = overtimeViolationDaySumDateTimeFuture.Value != null;

                // Both found: the earlier key decides; equal keys give Overtime.
                if (hasWorkhourWeekViolation && hasOvertimeWeekViolation)
                {
                    firstWorkhoursViolationDateTime = workHoursViolationDaySumDateTimeFuture.Key <
                                                      overtimeViolationDaySumDateTimeFuture.Key
                        ? workHoursViolationDaySumDateTimeFuture.Key
                        : overtimeViolationDaySumDateTimeFuture.Key;
                    firstViolationType = workHoursViolationDaySumDateTimeFuture.Key <
                                         overtimeViolationDaySumDateTimeFuture.Key
                        ? AMLViolationType.WorkHours
                        : AMLViolationType.Overtime;
                }
                else
                {
                    // Only one found: its type is returned.
                    if (hasWorkhourWeekViolation)
                    {
                        firstViolationType = AMLViolationType.WorkHours;
                    }

                    if (hasOvertimeWeekViolation)
                    {
                        firstViolationType = AMLViolationType.Overtime;
                    }
                }
            }

            return firstViolationType;
        }

        /// <summary>
        /// Weekly overtime is the larger of the hours over HoursBeforeOvertime1WeekMax and the
        /// summed daily overtime. Example: 40 hours against 37.5 give 2.5; with daily overtime 3
        /// the result is 3.
        /// </summary>
        private static double GetOvertimeDuringCurrentWeek(double workhoursWeek, double otHoursWeek, AMLSetupCargo setup)
        {
            var overtime = workhoursWeek - setup.HoursBeforeOvertime1WeekMax;
            if (overtime < 0) { overtime = 0; }
            return overtime > otHoursWeek ? overtime : otHoursWeek;
        }

        /// <summary>
        /// Returns overtime hours for a specific day, (includes pause for workdays > 9.30)
        /// </summary>
        /// <param name="workhours">total workhours for the day</param>
        /// <returns></returns>
        private static double GetOvertimeOnDay(double workhours, AMLSetupCargo setup)
        {
            // Example: 10.5 hours against 7.5 give 3, over 2, so a 0.5 pause leaves 2.5.
            var overtime = workhours - setup.HoursBeforeOvertimeDaily;
            if (overtime > OvertimeLimitBeforeBreak) { overtime -= setup.PauseHours; }
            return (overtime < 0) ? 0 : overtime;
        }

        /// <summary>
        /// True when an in was found but no out.
        /// </summary>
        private static bool isMissingOutRegistration(RegistreringCargo inRegistration, RegistreringCargo outRegistration)
        {
            return inRegistration != null && outRegistration == null;
        }

        /// <summary>
        /// True when an out was found but no in.
        /// </summary>
        private static bool isMissingInRegistration(RegistreringCargo inRegistration, RegistreringCargo outRegistration)
        {
            return inRegistration == null && outRegistration != null;
        }

        /// <summary>
        /// Future days set the stipulated weekly flag, past days the actual one.
        /// </summary>
        private static void SetFutureOrPastWorkhoursWeekViolation(AmlAccumulatedSumsCargo sumCargo)
        {
            if (sumCargo.IsFutureSum)
            {
                sumCargo.ViolationWorkhoursWeekStipulated = true;
            }
            else
            {
                sumCargo.ViolationWorkhoursWeek = true;
            }
        }

        /// <summary>
        /// Over the limit, the flag is set only when weekly hours rose beyond tolerance from the
        /// previous day or the setup changed, so an unchanged excess does not flag the day.
        /// </summary>
        private static void SetWeekWorkhoursViolation(AmlAccumulatedSumsCargo currentSums, AmlAccumulatedSumsCargo previousSums, double limitCurrent)
        {
            if (currentSums.WorkhoursCurrentWeek > limitCurrent)
            {
                if (currentSums.WorkhoursCurrentWeek.IsLargerThanWithinTolerance(previousSums.WorkhoursCurrentWeek) || (currentSums.SetupId != previousSums.SetupId))
                {
                    SetFutureOrPastWorkhoursWeekViolation(currentSums);
                }
            }
        }

        /// <summary>
        /// On the week's start day any excess over OvertimeWeekly flags; later days go through the
        /// rise test.
        /// </summary>
        private static void SetWeekOvertimeViolationIfAny(AmlAccumulatedSumsCargo currentSums,
            AmlAccumulatedSumsCargo previousSums, double currentOt, double previousOt, DateTime weekStartDate, AMLSetupCargo setup)
        {
            if (currentOt > setup.OvertimeWeekly && currentSums.CalculatedDate == weekStartDate)
            {
                currentSums.ViolationOvertime1Week = true;
            }
            else
            {
                SetWeekOvertimeViolation(currentSums, previousSums, currentOt, previousOt, setup);
            }
        }

        /// <summary>
        /// Stores the 8-week average in the stipulated or actual field by the day's future flag.
        /// </summary>
        private static void SetNumberOfAverage8WeeksWorkHoursActualOrStipulated(AmlAccumulatedSumsCargo currentSums,
            double average8Weeks)
        {
            if (currentSums.IsFutureSum)
            {
                currentSums.Workhours8WeeksAverageStipulated = average8Weeks;
            }
            else
            {
                currentSums.Workhours8WeeksAverageActual = average8Weeks;
            }
        }

        /// <summary>
        /// Flags weekly overtime over the limit only when it rose beyond tolerance or the setup
        /// changed.
        /// </summary>
        private static void SetWeekOvertimeViolation(AmlAccumulatedSumsCargo currentSums, AmlAccumulatedSumsCargo previousSums, double currentOt, double previousOt, AMLSetupCargo setup)
        {
            if (currentOt > setup.OvertimeWeekly)
            {
                if (currentOt.IsLargerThanWithinTolerance(previousOt) || (currentSums.SetupId != previousSums.SetupId))
                {
                    currentSums.ViolationOvertime1Week = true;
                }
            }
        }

        /// <summary>
        /// Over the window limit, the flag is skipped only when the total equals the previous day's
        /// within tolerance, the setup is unchanged and the day is not a week start. Example: limit
        /// 20, yesterday 22, today 22 mid-week gives no flag; 23 is flagged.
        /// </summary>
        private static void Set4WeekOvertimeViolationIfAny(AmlAccumulatedSumsCargo currentSums, AmlAccumulatedSumsCargo previousSums, DateTime weekStartDate, double limitCurrent)
        {
            if (currentSums.Overtime4Weeks > limitCurrent)
            {
                if (!(currentSums.Overtime4Weeks.IsEqualToWithinTolerance(previousSums.Overtime4Weeks)
                      && currentSums.SetupId == previousSums.SetupId &&
                      currentSums.CalculatedDate != weekStartDate))
                {
                    currentSums.ViolationOvertime4Weeks = true;
                }
            }
        }
    }
}
