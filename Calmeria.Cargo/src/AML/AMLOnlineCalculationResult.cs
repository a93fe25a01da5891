using System;

namespace Calmeria.Cargo.AML
{
    /// <summary>
    /// Live forecast of the nearest upcoming limit, built from the state of the current day.
    /// </summary>
    [Serializable]
    public class AMLOnlineCalculationResult
    {
        public bool IsPresent { get; }

        /// <summary>
        /// Contains the latest time that employee can register out before violating the resting time between registrations
        /// </summary>
        public DateTime? RestingTimeLimitHit { get; set; }

        /// <summary>
        /// The date of the earliest potential violation caused by not resting enough between registrations.
        /// The employee isn't necessarily logged in - IsPresent contains that information.
        /// </summary>
        public DateTime? DateForPotentialNextRestTimeViolation { get; set; }

        /// <summary>
        /// The date that the current time belongs to
        /// </summary>
        public DateTime DateCurrentTimeBelongsTo { get; set; }

        /// <summary>
        /// Contains the exact time the employee will exceed Regular working hours in a working week
        /// </summary>
        public DateTime WorkingHoursLimitHit { get; set; }

        /// <summary>
        /// true = 26 week period
        /// </summary>
        public bool Period26Weeks { get; set; }

        /// <summary>
        /// true = 52 week period
        /// </summary>
        public bool Period52Weeks { get; set; }

        public AmlAccumulatedSumsCargo StateOfCurrentDay { get; set; }

        public AMLViolationType FutureViolationTypeNonRestTime { get; set; }
        public AMLViolationType FutureViolationTypeRestTime { get; set; }

        public double CurrentOvertimeHoursWorkedInPeriod { get; set; }

        public double? MaxOvertimeHoursInPeriod { get; set; }

        public double CurrentOvertimeHoursWorkedThisWeek { get; set; }

        public double MaxOvertimeHoursThisWeek { get; set; }

        public double CurrentWorkhoursThisWeek { get; set; }

        public double MaxWorkhoursThisWeek { get; set; }

        /// <summary>
        /// Lifted comparison: if RestingTimeLimitHit is null the test is false and
        /// WorkingHoursLimitHit is returned. For example, rest at 14:00 and work hours at 16:00
        /// gives 14:00.
        /// </summary>
        public DateTime? EarliestViolationTime
        {
            get
            {
                if (RestingTimeLimitHit < WorkingHoursLimitHit)
                {
                    return RestingTimeLimitHit;
                }
                return WorkingHoursLimitHit;
            }
        }

        /// <summary>
        /// False when RestingTimeLimitHit is null or equal to WorkingHoursLimitHit.
        /// </summary>
        public bool IsRestingTimeViolationFirst
        {
            get { return RestingTimeLimitHit < WorkingHoursLimitHit; }
        }

        public AMLOnlineCalculationResult()
        { }

        public AMLOnlineCalculationResult(DateTime workingHoursLimitHit, DateTime? restingTimeLimitHit, DateTime? dateForPotentialNextRestTimeViolation,
            DateTime dateCurrentTimeBelongsTo, double? maxOvertimeHoursInPeriod, bool period26Weeks, bool period52Weeks,
            AMLViolationType futureViolationTypeNonRestTime, AMLViolationType futureViolationTypeRestTime,
            double maxWorkhoursThisWeek, double maxOvertimeHoursThisWeek,
            bool isPresent, AmlAccumulatedSumsCargo stateOfCurrentDay)
        {
            WorkingHoursLimitHit = workingHoursLimitHit;
            RestingTimeLimitHit = restingTimeLimitHit;
            DateForPotentialNextRestTimeViolation = dateForPotentialNextRestTimeViolation;
            DateCurrentTimeBelongsTo = dateCurrentTimeBelongsTo;
            // Any value other than period26Weeks selects the 52-week overtime, even when
            // period52Weeks is false.
            CurrentOvertimeHoursWorkedInPeriod = period26Weeks ? stateOfCurrentDay.Overtime26Weeks : stateOfCurrentDay.Overtime52Weeks;
            MaxOvertimeHoursInPeriod = maxOvertimeHoursInPeriod;
            Period26Weeks = period26Weeks;
            Period52Weeks = period52Weeks;
            FutureViolationTypeNonRestTime = futureViolationTypeNonRestTime;
            FutureViolationTypeRestTime = futureViolationTypeRestTime;
            // stateOfCurrentDay must not be null here, because it is dereferenced three times.
            CurrentWorkhoursThisWeek = stateOfCurrentDay.WorkhoursCurrentWeek;
            MaxWorkhoursThisWeek = maxWorkhoursThisWeek;
            // The weekly overtime figure uses the stipulated sum, not OvertimeCurrentWeek.
            CurrentOvertimeHoursWorkedThisWeek = stateOfCurrentDay.OvertimeCurrentWeekStipulated;
            MaxOvertimeHoursThisWeek = maxOvertimeHoursThisWeek;
            IsPresent = isPresent;
            StateOfCurrentDay = stateOfCurrentDay;
        }
    }
}
