using System;
using System.Collections.Generic;
using SupportLibrary.Extensions;
using System.Globalization;

namespace SupportLibrary.SupportLib
{
    [Serializable]
    public class DatoHelper
    {

        /// <summary>
        /// Collect and return a list with dates inclusively on both the from and to (example 3-1-2008 and 5-1-2008 returned a list with 3-1-2008,4-1-2008,5-1-2008)
        /// </summary>
        /// <param name="from">The from-date</param>
        /// <param name="to">The to-date</param>
        /// <returns>A List of Dates</returns>
        public static List<DateTime> GetDateRangeBetween(DateTime from, DateTime to)
        {
            List<DateTime> rangeOfDates = new List<DateTime>();
            // An empty list when from > to. Times of day are kept, so a to earlier in the day than
            // from on the last date drops that date.
            for (DateTime i = from; i <= to; i = i.AddDays(1))
            {
                rangeOfDates.Add(i);
            }
            return rangeOfDates;
        }

        [Obsolete("This method has been deprecated in favor of DateTime extension method MondayOfSameWeek.", false)]
        public static DateTime GetMondayInCorrespondingWeek(DateTime date)
        {
            if (date.DayOfWeek == DayOfWeek.Sunday)
                return date.AddDays(-6);

            // The DayOfWeek hash is its number with Sunday 0, handled above; Wednesday 3 gives
            // AddDays(-2).
            return date.AddDays(-date.DayOfWeek.GetHashCode() + 1);
        }

        /// <summary>
        /// Hent datoen i året som ferien starter
        /// </summary>
        /// <param name="ferieStartDato">Måned og dato i årstallets ferie starter</param>
        /// <param name="dato">Dato der året hentes</param>
        /// <returns>Datoen i året som ferien starter</returns>
        public static DateTime HentFerieAarStartDato(string ferieStartDato,
                                                     DateTime dato)
        {
            // Hent gjeldende år
            int runnedYear = dato.Year;
            // Utvid 
            string dateString = ferieStartDato.PadLeft(4, '0');
            // hent dag
            int day = int.Parse(dateString.Substring(0, 2));
            // hent måned
            int month = int.Parse(dateString.Substring(2, 2));
            // Throws on an invalid date, such as "2902" in a year that is not a leap year.
            DateTime returnDate = new DateTime(runnedYear, month, day);

            return returnDate;
        }

        /// <summary>
        /// Metoden returnerer nummeret på ukedagen i midtnorsk standard, der mandag er første dag.
        /// </summary>
        /// <param name="date">Dagen til ukedagen man vil ha i midtnorsk form</param>
        public static int GetDayNumberOfWeek(DateTime date)
        {
            var returnValue = 0;

            switch (date.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    returnValue = 7;
                    break;
                case DayOfWeek.Monday:
                    returnValue = 1;
                    break;
                case DayOfWeek.Tuesday:
                    returnValue = 2;
                    break;
                case DayOfWeek.Wednesday:
                    returnValue = 3;
                    break;
                case DayOfWeek.Thursday:
                    returnValue = 4;
                    break;
                case DayOfWeek.Friday:
                    returnValue = 5;
                    break;
                case DayOfWeek.Saturday:
                    returnValue = 6;
                    break;
            }
            return returnValue;
        }

        public static DateTime TruncateDateToSecond(DateTime dt)
        {
            DateTime truncatedDateTime =
                new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Kind);

            return truncatedDateTime;
        }

        /// <summary>
        /// A month outside 1 to 12 gives 0, not an exception.
        /// </summary>
        public static int GetLastDayOfMonth(int year, int month)
        {
            // See http://en.wikipedia.org/wiki/Leap_year for details regarding leap years.
            int lastDay = 0;
            switch (month)
            {
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12:
                    lastDay = 31;
                    break;
                case 2:
                    lastDay = DateTime.IsLeapYear(year) ? 29 : 28;
                    break;
                case 4:
                case 6:
                case 9:
                case 11:
                    lastDay = 30;
                    break;
            }
            return lastDay;
        }

        /// <summary>
        /// This method calculates five weeks, one suggested as the current process week, as well as two weeks into the past and two into the future. Each week tipple's week number in year, week start monday, week end sunday.
        /// </summary>
        /// <returns></returns>
        public static List<Triple<int, DateTime, DateTime>> GetFiveWeeksWithStartAndEndDate()
        {
            // First; let's find this week's monday
            var firstDayOfWeek = DayOfWeek.Monday;
            DateTime todaysDate = DateTime.Today;

            // CurrentCulture is never null in practice, so the culture's first day always replaces
            // Monday.
            if (CultureInfo.CurrentCulture != null)
            {
                firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            }

            DateTime firstDateOfProcessWeek;

            if (todaysDate.DayOfWeek == firstDayOfWeek)
            {
                firstDateOfProcessWeek = todaysDate;
            }
            else
            {
                // Sunday is always treated as 6 days after the first day. For another first day,
                // such as Sunday, Saturday (6) gives a diff of 6.
                var diff = todaysDate.DayOfWeek == 0
                    ? 6
                    : (int)todaysDate.DayOfWeek - (int)firstDayOfWeek;

                firstDateOfProcessWeek = todaysDate.AddDays(-diff);
            }
            var lastDateOfProcessWeek = firstDateOfProcessWeek.AddDays(6);

            // Each week is 7 days; the week number comes from WeekOfYear of that week's first day.
            var returnList = new List<Triple<int, DateTime, DateTime>>
                {
                    new Triple<int, DateTime, DateTime>(firstDateOfProcessWeek.AddDays(-14).WeekOfYear(), firstDateOfProcessWeek.AddDays(-14), lastDateOfProcessWeek.AddDays(-14)),
                    new Triple<int, DateTime, DateTime>(firstDateOfProcessWeek.AddDays(-7).WeekOfYear(), firstDateOfProcessWeek.AddDays(-7), lastDateOfProcessWeek.AddDays(-7)),
                    new Triple<int, DateTime, DateTime>(firstDateOfProcessWeek.WeekOfYear(), firstDateOfProcessWeek, lastDateOfProcessWeek),
                    new Triple<int, DateTime, DateTime>(firstDateOfProcessWeek.AddDays(7).WeekOfYear(), firstDateOfProcessWeek.AddDays(7), lastDateOfProcessWeek.AddDays(7)),
                    new Triple<int, DateTime, DateTime>(firstDateOfProcessWeek.AddDays(14).WeekOfYear(), firstDateOfProcessWeek.AddDays(14), lastDateOfProcessWeek.AddDays(14))
                };

            return returnList;
        }

        /// <summary>
        /// This method calculates weeks and return them as a list of tripples containing WeekOfYear, WeekStartDate and WeekEndDate - Start and end date is typically decided by 
        /// </summary>
        /// <param name="dates"></param>
        /// <returns></returns>
        public static List<Triple<int, DateTime, DateTime>> GetWeeksWithStartAndEndDatesForGivenPeriod(DateTimeInterval dates)
        {
            var wantedFirstDayOfWeek = DayOfWeek.Monday;
            var tempStartDate = dates.Start;
            var returnList = new List<Triple<int, DateTime, DateTime>>();

            if (CultureInfo.CurrentCulture != null)
            {
                wantedFirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            }

            DateTime firstDateOfProcessWeek;

            //Find the first date in the period, rolled back to "wantedFirstDayOfWeek" so the output is [WeekOfYear, "firstDateOfWeek", "lastDateOfWeek"]
            if (tempStartDate.DayOfWeek == wantedFirstDayOfWeek)
            {
                firstDateOfProcessWeek = tempStartDate;
            }
            else
            {
                // A negative diff, with today before the culture's first day in numbering, moves
                // back a further week below.
                var dayDiff = tempStartDate.DayOfWeek == 0
                    ? 6
                    : (int)tempStartDate.DayOfWeek - (int)wantedFirstDayOfWeek;

                firstDateOfProcessWeek = tempStartDate.AddDays(-dayDiff);

                if (dayDiff < 0)
                {
                    firstDateOfProcessWeek = firstDateOfProcessWeek.AddDays(-7);
                }
            }

            //Since it can contain the possibility that this is no 6 day period, the last date can be overalpping and will be wrong if we only calculte it by adding 6 days
            var lastDateOfProcessWeek = firstDateOfProcessWeek.AddDays(6);
            // The first row runs from the real period start, not the rolled-back Monday, and is
            // cut at the period end.
            if (lastDateOfProcessWeek > dates.End)
            {
                lastDateOfProcessWeek = dates.End;
            }

            //Resetting the beginning of the period and adding the first week of the list, using actual start date as the beginning of the week
            tempStartDate = dates.Start;
            var weekOfYear = tempStartDate.WeekOfYear();
            var tempTriple = new Triple<int, DateTime, DateTime>(weekOfYear, tempStartDate, lastDateOfProcessWeek);
            returnList.Add(tempTriple);

            //Adding all the rest of the weeks, making sure there is no overlapping as long as the wantedFirstDayOfWeek has no effect on the test
            while (lastDateOfProcessWeek < dates.End)
            {
                tempStartDate = lastDateOfProcessWeek.AddDays(1);
                lastDateOfProcessWeek = lastDateOfProcessWeek.AddDays(7);

                if (lastDateOfProcessWeek > dates.End)
                {
                    lastDateOfProcessWeek = dates.End;
                }

                weekOfYear = tempStartDate.WeekOfYear();
                tempTriple = new Triple<int, DateTime, DateTime>(weekOfYear, tempStartDate, lastDateOfProcessWeek);
                returnList.Add(tempTriple);
            }
            return returnList;
        }

        public static int GetAgeAtSpecificDay(DateTime dateOfBirth, DateTime dateOnWhichAgeShouldBeDetected)
        {
            var age = dateOnWhichAgeShouldBeDetected.Year - dateOfBirth.Year;

            // For someone born 29 Feb, the birthday is reached on 1 Mar in years that are not leap
            // years.
            if (dateOnWhichAgeShouldBeDetected.Month < dateOfBirth.Month)
                age--;
            else if (dateOnWhichAgeShouldBeDetected.Month == dateOfBirth.Month && dateOnWhichAgeShouldBeDetected.Day < dateOfBirth.Day)
                age--;

            return age;
        }

        public static bool IsDayAndMonthInInterval(DateTime testDate, DateTime intervalStart, DateTime intervalEnd)
        {
            DateTime intervalStartDate;

            // A 29 Feb test date maps to 1 Mar in a year that is not a leap year, so it cannot
            // throw.
            if (!DateTime.IsLeapYear(intervalStart.Year) && testDate.Month == 2 && testDate.Day == 29)
            {
                intervalStartDate = new DateTime(intervalStart.Year, 3, 1);
            }
            else
            {
                intervalStartDate = new DateTime(intervalStart.Year, testDate.Month, testDate.Day);
            }

            DateTime intervalEndDate;

            if (!DateTime.IsLeapYear(intervalEnd.Year) && testDate.Month == 2 && testDate.Day == 29)
            {
                intervalEndDate = new DateTime(intervalEnd.Year, 3, 1);
            }
            else
            {
                intervalEndDate = new DateTime(intervalEnd.Year, testDate.Month, testDate.Day);
            }

            // Checks the day and month in the start year and in the end year only, so a span over
            // more than two years misses the years between.
            return (intervalStart <= intervalStartDate && intervalStartDate <= intervalEnd) ||
                (intervalStart <= intervalEndDate && intervalEndDate <= intervalEnd);
        }

        /// <summary>
        /// Returns whether the given datetime's time part is between start (inclusive) and end (inclusive)
        /// </summary>
        public static bool TimeBetween(DateTime datetime, TimeSpan start, TimeSpan end)
        {
            // convert datetime to a TimeSpan
            TimeSpan now = datetime.TimeOfDay;
            // see if start comes before end
            if (start < end)
                return start <= now && now <= end;
            // start is after end, so do the inverse comparison
            return !(end < now && now < start);
        }

        public static DateTime GetNextDateThatMatchesWeekDay(DayOfWeek weekDay, DateTime date, int interval)
        {
            var nextDateMatchingRequest = date;
            // Throws if interval is a multiple of 7, including 0, and the start day does not
            // already match.
            if (interval % 7 == 0 && nextDateMatchingRequest.DayOfWeek != weekDay)
            {
                throw new ArgumentException("No date with the wanted weekday can be reached with this interval.", "interval");
            }
            while (nextDateMatchingRequest.DayOfWeek != weekDay)
            {
                nextDateMatchingRequest = nextDateMatchingRequest.AddDays(interval);
            }

            return nextDateMatchingRequest;
        }

        public static double GetHoursAndMinutesAsDouble(DateTime time)
        {
            // Seconds are dropped: 08:45:59 gives 8.75.
            return time.Hour + (time.Minute / 60.0);
        }

        public static string GetHourMinuteStringFromDouble(double input)
        {
            bool isNegative = input < 0;

            if (input < 0.0d)
            {
                input *= -1;
            }

            double hours = Math.Truncate(input);
            // Rounds to tenths, so minutes can show "59.5" or reach "60": 1.9999 gives "01:60".
            double minutes = Math.Round((input - hours) * 60, 1);

            string stringHours = (hours < 10) ? "0" + hours.ToString(CultureInfo.InvariantCulture) :
                hours.ToString(CultureInfo.InvariantCulture);

            string stringMinutes = (minutes < 10) ? "0" + minutes.ToString(CultureInfo.InvariantCulture) :
                minutes.ToString(CultureInfo.InvariantCulture);

            string returnString = stringHours + ":" + stringMinutes;
            if (isNegative)
            {
                returnString = "-" + returnString;
            }

            return returnString;
        }

        public static double GetDoubleFromString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }
            string[] numbers = input.Split(':');
            // int.MinValue is the error marker for bad form or minutes over 59; an empty input
            // gives 0.
            if (numbers.Length != 2 || numbers[0] == "" || numbers[1] == "")
            {
                return int.MinValue;
            }
            // Parses with the current culture and throws FormatException on text that is not a
            // number.
            double hours = Convert.ToDouble(numbers[0]);
            // Checks the string as well, since "-0:30" parses hours to 0 but must still give -0.5.
            bool isNegative = hours < 0 || numbers[0].StartsWith("-");
            if (isNegative) hours *= -1;
            double minutes = Convert.ToDouble(numbers[1]);
            if (minutes > 59)
            {
                return int.MinValue;
            }

            double returnDouble = Math.Round(hours + (minutes / 60.0d), 5);
            if (isNegative)
            {
                returnDouble *= -1;
            }
            return returnDouble;
        }

        /// <summary>
        /// Simple method to find the next birthday in a year for a specified user
        /// </summary>
        /// <param name="birthday">Birthdate of the specified timereporter</param>
        /// <param name="currentDate">Usually DateTime.Now, but a should be possible to specify any time</param>
        /// <returns></returns>
        public static DateTime GetNextBirthday(DateTime birthday, DateTime currentDate)
        {
            // AddYears moves 29 Feb to 28 Feb in years that are not leap years. The comparison
            // uses dates only, so a birthday on the same day has not passed.
            var nextBirthday = birthday.AddYears(currentDate.Year - birthday.Year);
            if (nextBirthday.Date < currentDate.Date)
            {
                nextBirthday = nextBirthday.AddYears(1);
            }

            return nextBirthday;
        }

        public static int GetDaysUntilBirthday(DateTime birthday, DateTime currentDate)
        {
            // Whole days only; the remaining hours are dropped.
            return (GetNextBirthday(birthday, currentDate) - currentDate).Days;
        }

    }
}
