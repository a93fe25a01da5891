using Calmeria.Cargo.AML;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;

namespace AMLCalculator
{
    /// <summary>
    /// Finds the start dates of the calculation periods from an AMLSetupCargo. Every method reads
    /// the setup, so a null setup fails.
    /// </summary>
    public static class WeaCalculatorHelper
    {
        /// <summary>
        /// Steps back one day at a time until the setup's week start day. A date already on that
        /// day is returned unchanged, for example a Wednesday with weeks starting Monday gives the
        /// Monday two days earlier.
        /// </summary>
        public static DateTime GetStartOfCurrentWeek(AMLSetupCargo setup, DateTime date)
        {
            var weekCounter = date;
            while (weekCounter.DayOfWeek != setup.WeekStarts)
            {
                weekCounter = weekCounter.Yesterday();
            }
            return weekCounter;
        }

        /// <summary>
        /// Calculates the start of the period that date is in, of the given length.
        /// Periods are counted from the setup's start date adjusted by week start day.
        /// </summary>
        /// <param name="setup">AMLSetupCargo to use to find the start date</param>
        /// <param name="date">DateTime</param>
        /// <param name="numberOfWeeks">Int number of weeks in the period</param>
        /// <returns>DateTime</returns>
        public static DateTime GetStartOfCurrentPeriod(AMLSetupCargo setup, DateTime date, int numberOfWeeks)
        {
            // Periods are counted forward from this date in blocks of numberOfWeeks * 7 days. The
            // result is the last block start that is not after date.
            var yearStartDateMin = setup.StartDateAdjustedByWeekStartDay;
            DateTime nextYearStartAnniversary = yearStartDateMin;
            DateTime yearStartAnniversary;
            var numberOfDays = numberOfWeeks * 7;
            // The do-while always runs once, so a date before the setup start still returns the
            // setup start. With numberOfWeeks zero or less the loop never moves forward and never
            // ends.
            do
            {
                yearStartAnniversary = nextYearStartAnniversary;
                // For example, with a start of 1 Jan and 4 weeks, the blocks start 1 Jan, 29 Jan
                // and 26 Feb. For date 10 Feb the loop stops when next reaches 26 Feb and returns
                // 29 Jan.
                nextYearStartAnniversary = nextYearStartAnniversary.AddDays(numberOfDays);
            }
            while (nextYearStartAnniversary <= date); // loop until date is before next anniversary

            return yearStartAnniversary;
        }

        public static DateTime GetStartOf26Or52WeeksPeriod(AMLSetupCargo setup, DateTime calculationStartDate)
        {
            // Is26WeeksPeriod decides the branch, so a null or zero Overtime26Weeks gives the
            // 52-week period.
            if (!Is26WeeksPeriod(setup))
            {
                return GetStartDateOf52WeeksPeriod(setup, calculationStartDate);
            }
            
            return GetStartDateOf26WeeksPeriod(setup, calculationStartDate);
        }

        /// <summary>
        /// Startdate of a 4 weekperiod is the start of the current week minus three weeks
        /// </summary>
        public static DateTime GetStartOf4WeeksPeriod(AMLSetupCargo setup, DateTime date)
        {
            // The window covers the current week plus the three weeks before it, which makes four
            // weeks. For example, a week starting Monday 22 Jan gives Monday 1 Jan.
            return GetStartOfCurrentWeek(setup, date).AddDays(-21);
        }

        /// <summary>
        /// Rules for this function
        /// Overtime26Weeks = 0 --> 52 week period
        /// Overtime26Weeks NULL --> 52 week period
        /// Overtime26Weeks greater than 0 --> 26 week period
        /// </summary>
        public static bool Is26WeeksPeriod(AMLSetupCargo setup)
        {
            return (setup.Overtime26Weeks.HasValue && setup.Overtime26Weeks.Value > 0);
        }

        private static DateTime GetStartDateOf52WeeksPeriod(AMLSetupCargo setup, DateTime calculationStartDate)
        {
            // Takes the year-start month and day in the year of calculationStartDate. If that date
            // is later, the previous year is used, so the result is never after
            // calculationStartDate. A year start of 29 Feb throws in a non-leap year.
            var calculatedStartDate = new DateTime(calculationStartDate.Year, setup.YearStartDate.Month, setup.YearStartDate.Day);
            calculatedStartDate = calculatedStartDate > calculationStartDate ? calculatedStartDate.AddYears(-1) : calculatedStartDate;

            return calculatedStartDate;
        }

        private static DateTime GetStartDateOf26WeeksPeriod(AMLSetupCargo setup, DateTime calculationStartDate)
        {
            // Anchors the year the same way as the 52-week case, then splits that year into two
            // six-month halves.
            var firstCalculatedStartDate = new DateTime(calculationStartDate.Year, setup.YearStartDate.Month, setup.YearStartDate.Day);
            if (firstCalculatedStartDate > calculationStartDate)
            {
                firstCalculatedStartDate = firstCalculatedStartDate.AddYears(-1);
            }

            // For example, a start of 1 Jan gives a first half of 1 Jan to 30 Jun and a second
            // half of 1 Jul to 31 Dec.
            var firstPeriodEndDate = firstCalculatedStartDate.AddMonths(6).Yesterday();
            var secondPeriodStartDate = firstPeriodEndDate.Tomorrow();
            var secondPeriodEndDate = secondPeriodStartDate.AddMonths(6).Yesterday();

            var firstInterval = new DateTimeInterval(firstCalculatedStartDate, firstPeriodEndDate);
            var secondInterval = new DateTimeInterval(secondPeriodStartDate, secondPeriodEndDate);

            var isCalculationStartDateBetweenFirstPeriod = calculationStartDate.IsBetween(firstInterval.Start, firstInterval.End);
            var isCalculationStartDateBetweenSecondPeriod = calculationStartDate.IsBetween(secondInterval.Start, secondInterval.End);

            // The two halves cover the anchored year, so this throws only if the halves leave a
            // gap or IsBetween excludes an end.
            if (!isCalculationStartDateBetweenFirstPeriod && !isCalculationStartDateBetweenSecondPeriod)
            {
                throw new InvalidOperationException("Unable to find the proper start date for wea calculation");
            }

            // if calc start date is not between first, then it must be between second
            // if calc startdate is not between second, than it must be firstperiod.

            return isCalculationStartDateBetweenFirstPeriod ? firstInterval.Start : secondInterval.Start;
        }

        public static AMLSetupCargo GetDefaultSetup(Dictionary<int, AMLSetupCargo> allSetups)
        {
            // The first setup flagged as DefaultSetup wins when several are flagged. Dictionary
            // order decides which one that is. An empty dictionary or no flagged setup throws.
            return (allSetups.FirstOrDefault(x => x.Value.DefaultSetup).Value) ?? throw new InvalidOperationException("No default AML setup found.");
        }
    }
}
