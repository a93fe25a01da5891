/*
 * Turns a CalendarRecurrenceModel into a list of occurrence dates, or into an Ical.Net
 * RecurrencePattern for other callers. GetRecurrencesDatesFromOptions builds an all-day
 * CalendarEvent over the model's date range, gets a weekly or monthly rule from
 * GetRecurrencePatternFromModel, and evaluates that rule with RecurrencePatternEvaluator. For
 * weekly rules with an interval above one, each selected weekday's dates are checked against the
 * interval, and an off-interval date is removed before returning. Both public methods raise
 * model.Interval to 1 when it is below 1, which changes the caller's model in place.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Evaluation;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Calmeria.Cargo;
using Calmeria.Cargo.Kalender;
using System;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;

namespace Calmeria.Service.Kalender
{
    public class RecurrenceService
    {
        #region Logger
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(RecurrenceService));
        #endregion
        /// <summary>
        /// Returns the date part of each occurrence from FromDate through ToDate; any exception is
        /// logged and rethrown unchanged.
        /// </summary>
        public static List<DateTime> GetRecurrencesDatesFromOptions(CalendarRecurrenceModel model)
        {
            Log.TraceEntry(model);
            try
            {
                // Decided to use a workaround for the "alldayevent should actually be 24 hours, not one second less" rule.
                // Before, the model end should be same day as actual end for all day events. This caused recurrences to be missing for the last day in the range.
                // The model parameter was then passed to CreateCalendarEventFromObject().
                // In that method, for all day events, the end was set to configEnd.AddDays(1) to avoid that recurrences was missing for the last day,
                // and then subtracting one second to create a recurrence rule where an event of start "2000-01-01 00:00:00" and end "2000-01-01 23:59:59" would be accepted as an all day event.
                // To get the expected list of resulting recurrences from the GetRecurrencesDatesFromOptions method simply add a day, without subtracting a second, so that the resulting event will be an event from 00:00 to 23:59 but is seen as a 24 hour all day event
                DateTime configStart = DateTime.SpecifyKind(model.FromDate, DateTimeKind.Utc);
                DateTime configEnd = DateTime.SpecifyKind(model.ToDate.AddDays(1), DateTimeKind.Utc);

                CalendarEvent calEvent = new CalendarEvent()
                {
                    Start = new CalDateTime(configStart),
                    DtStamp = new CalDateTime(DateTime.Now),
                    Sequence = Convert.ToInt32(Math.Floor((DateTime.Now - PublicConstants.DATETIME_MINVALUE_FOR_WINTID()).TotalMinutes)),
                    IsAllDay = true,
                    End = new CalDateTime(configEnd)
                };

                // Start and end are flagged as carrying a time of day even though IsAllDay is set.
                calEvent.DtStart.HasTime = true;
                calEvent.DtEnd.HasTime = true;

                calEvent.Duration = new TimeSpan(0, 0, 1);
                // The interval must be at least 1 before the pattern is built.
                if (model.Interval < 1)
                {
                    model.Interval = 1;
                }

                var rrule = GetRecurrencePatternFromModel(model);
                calEvent.RecurrenceRules.Add(rrule);

                var evaluator = new RecurrencePatternEvaluator(rrule);
                // Evaluates from the event start across the window configStart to configEnd, where
                // configEnd is the day after ToDate.
                var evalResult = evaluator.Evaluate(calEvent.DtStart, configStart, configEnd, false);

                // Occurrence times are reduced to their date and tagged as local, so callers get
                // plain calendar days.
                var returnDates = evalResult.Select(x => DateTime.SpecifyKind(x.StartTime.Date, DateTimeKind.Local)).ToList();
                var foundErrors = ShouldSanitizeEvaluatorResults(returnDates, model, configStart);

                // Sanitizing runs only when the check found a weekday whose dates break the week
                // interval.
                var finalReturnDates = foundErrors ? ListSanitizedEvaluatorResults(returnDates, model, configStart) : returnDates;

                Log.TraceExit(finalReturnDates);
                return finalReturnDates;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure generating absence recurrence model", ex);
                throw;
            }
        }

        /// <summary>
        /// For each selected weekday, removes at most one off-interval date, then checks that
        /// weekday again; if a second off-interval date remains, it throws instead of returning.
        /// Example: interval 2 with Mondays on the 1st, 8th and 22nd removes the 1st, leaving a
        /// 14-day gap that passes.
        /// </summary>
        private static List<DateTime> ListSanitizedEvaluatorResults(List<DateTime> results, CalendarRecurrenceModel model, DateTime start)
        {
            var modifiedResults = results.DeepCopy();
            for(int i = 0; i < model.SelectedDays.Count; i++)
            {
                if (model.SelectedDays[i])
                {
                    // SelectedDays is indexed by DayOfWeek, so index 0 is Sunday and index 6 is
                    // Saturday.
                    var day = (DayOfWeek)i;

                    var dateToRemove = GetDateFromResultsForDayOfWeekThatDoesntMatchWeekInterval(modifiedResults, day, model.Interval, start);
                    if (dateToRemove.HasValue)
                    {
                        modifiedResults.Remove(dateToRemove.Value);

                        var dateLeft = GetDateFromResultsForDayOfWeekThatDoesntMatchWeekInterval(modifiedResults, day, model.Interval, start);
                        if (dateLeft.HasValue)
                        {
                            throw new Exception("Unable to purge recurrence of invalid results");
                        }
                    }
                }
            }

            return modifiedResults;
        }

        //if there is only 1 day of a day of week in a complete week (7 days) assume that that day was inserted at the start date
        //even if the start date is on another day of the week, and that this is a bug of the recurrence pattern evaluator
        private static bool ShouldSanitizeEvaluatorResults(List<DateTime> results, CalendarRecurrenceModel model, DateTime start)
        {
            // Only weekly rules repeating every two or more weeks are checked; every other model
            // returns false.
            if (model.RepeatType == RecurrenceOptions.Weekly && model.Interval > 1)
            {
                var shouldSanitize = false;
                for (int i = 0; i < model.SelectedDays.Count; i++)
                {
                    if (model.SelectedDays[i])
                    {
                        var day = (DayOfWeek)i;

                        var dateToRemove = GetDateFromResultsForDayOfWeekThatDoesntMatchWeekInterval(results, day, model.Interval, start);
                        if (dateToRemove.HasValue)
                        {
                            shouldSanitize = true;
                            // One offending weekday is enough to send the whole list to
                            // sanitizing.
                            break;
                        }
                    }
                }

                return shouldSanitize;
            }
            return false;
        }
        
        //PreviousDate includes start date
        private static DateTime? GetDateFromResultsForDayOfWeekThatDoesntMatchWeekInterval(List<DateTime> results, DayOfWeek dow, int interval, DateTime startDt)
        {
            DateTime? previousDate = null;
            var dowResults = results.Where(x => x.DayOfWeek == dow).ToList();
            // True when exactly one date falls on this weekday, which is the only case the
            // start-date test below applies to.
            var both = dowResults.Count == 1;
            var startDtWeekOfYear = startDt.WeekOfYear();
            var weeks = interval * 7;
            foreach (var result in dowResults)
            {
                if (previousDate.HasValue)
                {
                    var cdiff = result - previousDate.Value;
                    if (cdiff.TotalDays != weeks)
                    {
                        return previousDate;
                    }
                }
                else if (both)
                {
                    var pdiff = result - startDt;
                    var days = pdiff.TotalDays;
                    // A lone date is flagged when it lies in a different week of year than the
                    // start yet less than seven days after it.
                    if (result.WeekOfYear() != startDtWeekOfYear && days < 7)
                    {
                        return result;
                    }
                }
                previousDate = result;
            }
            return null;
        }

        /// <summary>
        /// Builds the rule used for both evaluation and storage; errors are logged and rethrown.
        /// </summary>
        public static RecurrencePattern GetRecurrencePatternFromModel(CalendarRecurrenceModel model)
        {
            Log.TraceEntry(model);
            try
            {
                // Until is the last second of ToDate, converted to UTC, so occurrences on ToDate
                // itself stay inside the rule.
                DateTime parsedEnd = model.ToDate.AddDays(1).AddSeconds(-1).ToUniversalTime();
                bool monthlyRecurrence = model.RepeatType == RecurrenceOptions.Monthly;
                // Any repeat type other than Monthly is treated as weekly.
                FrequencyType frequency = monthlyRecurrence ? FrequencyType.Monthly : FrequencyType.Weekly;
                if (model.Interval < 1)
                {
                    model.Interval = 1;
                }

                var rrule = GetRecurrencePatternRule(frequency, model, parsedEnd, monthlyRecurrence);
                Log.TraceExit(rrule);
                return rrule;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure creating recurrence pattern from model", ex);
                throw;
            }
        }

        /// <summary>
        /// Monthly rules pick either a fixed day of the month or a set position within a group of
        /// weekdays, for example BySetPos 1 with the Weekday group giving the first weekday of each
        /// month; weekly rules use the selected weekdays.
        /// </summary>
        private static RecurrencePattern GetRecurrencePatternRule(FrequencyType type, CalendarRecurrenceModel model, DateTime parsedEnd, bool monthlyRecurrence)
        {
            RecurrencePattern returnPattern = new RecurrencePattern(type, model.Interval)
            {
                Until = parsedEnd
            };

            if (monthlyRecurrence)
            {
                if (model.UsingByMonthDay)
                {
                    returnPattern.ByMonthDay.Add(model.ByMonthDay);
                }
                else
                {
                    returnPattern.BySetPosition.Add((int)model.BySetPos);
                    returnPattern.ByDay = ListByDayRulesForMonthly(model.ByDay);
                }
            }
            else
            {
                returnPattern.ByDay = ListByDayRulesForSelectedDays(model.SelectedDays);
            }

            return returnPattern;
        }

        /// <summary>
        /// Maps a monthly by-day option to the Ical.Net weekdays it covers: Day gives all seven,
        /// WeekendDay gives Sunday and Saturday, Weekday gives Monday to Friday.
        /// </summary>
        private static List<WeekDay> ListByDayRulesForMonthly(RecurrenceByDayOptions byDay)
        {
            List<WeekDay> dayRules = new List<WeekDay>();
            IEnumerable<DayOfWeek> allDays = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>();

            switch (byDay)
            {
                case RecurrenceByDayOptions.Day:
                    foreach (var day in allDays)
                    {
                        dayRules.Add(new WeekDay(day));
                    }
                    break;
                case RecurrenceByDayOptions.WeekendDay:
                    dayRules.Add(new WeekDay(DayOfWeek.Sunday));
                    dayRules.Add(new WeekDay(DayOfWeek.Saturday));
                    break;
                case RecurrenceByDayOptions.Weekday:
                    foreach (var day in allDays.Where(x => x != DayOfWeek.Sunday && x != DayOfWeek.Saturday))
                    {
                        dayRules.Add(new WeekDay(day));
                    }
                    break;
                default:
                    DayOfWeek parsedDay;
                    // Any other option is matched to a DayOfWeek by name; if no name matches,
                    // parsedDay keeps its default value, Sunday.
                    Enum.TryParse(byDay.ToString(), out parsedDay);
                    dayRules.Add(new WeekDay(parsedDay));
                    break;
            }

            return dayRules;
        }

        /// <summary>
        /// Adds one weekday rule for each true flag, with the flag's index cast to DayOfWeek.
        /// </summary>
        private static List<WeekDay> ListByDayRulesForSelectedDays(List<bool> selectedDays)
        {
            List<WeekDay> dayRules = new List<WeekDay>();

            for (int i = 0; i < selectedDays.Count; i++)
            {
                if (selectedDays[i])
                {
                    dayRules.Add(new WeekDay((DayOfWeek)i));
                }
            }

            return dayRules;
        }
    }
}
