using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Service.Beregning;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.Service.AML
{
    public class CycleAMLValidator : AbstractService
    {
        private const int AbsenceZoneStart = 100;
        private const int AbsenceZoneEnd = 101;

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (CycleAMLValidator));

        public List<CycleValidationResult> ValidateCycleAgainstAmlSetup(List<CycleDay> cycleDays, int? amlSetupId)
        {
            return ValidateCycleAgainstAmlSetup(cycleDays, amlSetupId, null);
        }

        internal List<CycleValidationResult> ValidateCycleAgainstAmlSetup(List<CycleDay> cycleDays, int? amlSetupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cycleDays, amlSetupId, transaction});

            // A transaction passed in by the caller is used as is; one made here is aborted on
            // failure and finalized here.
            ITransactionHelper myTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A missing cycle or setup id gives an empty result, not an error.
                if (cycleDays.IsNullOrEmpty() || !amlSetupId.HasValue)
                {
                    return new List<CycleValidationResult>();
                }

                var amlSetup = new OppsettService().GetAmlSetupById(amlSetupId.Value, myTransaction);
                // An id that finds no setup is treated as a validation error, unlike a missing id.
                if(amlSetup is null)
                {
                    throw new ValidationException(Resources.WinTid.SetupNotFound);
                }

                List<int> distinctMusteringSchemeNrs =
                    cycleDays
                        .Select(x => x.MusteringScheme)
                        .Where(x => x != Int32.MinValue && x != -999)
                        .Distinct()
                        .ToList();


                // Without any usable scheme there is nothing to calculate, and an empty result is
                // returned before the scheme lookups.
                if(distinctMusteringSchemeNrs.Count == 0)
                {
                    return new List<CycleValidationResult>();
                }
                BeregningsskjemaListe calculationSchemeList = new BeregningskjemaService().ListCalculationSchemes(distinctMusteringSchemeNrs, myTransaction);
                List<CalculationTimesCargo>  calculationTimesCargoes = new BeregningskjemaService().ListCalculationTimesCargos(distinctMusteringSchemeNrs, myTransaction);
                List<CycleValidationResult> ret = ListAllCycleValidationResults(cycleDays, 
                                                                                amlSetup,
                                                                                calculationSchemeList, 
                                                                                calculationTimesCargoes);

                Log.TraceExit(ret);
                return ret;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    //Only abort if the caller did not supply its own transaction, a supplied transaction is aborted by its owner
                    myTransaction.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    myTransaction.FinalizeTransaction();
                }
            }
        }



        public List<CycleValidationResult> ListAllCycleValidationResults(List<CycleDay> cycleDays, AMLSetupCargo amlSetup, BeregningsskjemaListe schemeList, List<CalculationTimesCargo> calculationTimesCargoes)
        {
            List<CycleDay> orderedRows = ListFilteredOrderedCycleDaysByWeekDayAndTime(cycleDays);
            if (orderedRows.Count == 0)
            {
                return new List<CycleValidationResult>();
            }

            // The week rules depend on this order, because they count days in blocks of seven from
            // the configured week start.
            List<CycleDay> orderedCycleDays = ListCycleDaysOrderedByAmlStartDayOfWeek(orderedRows, amlSetup.WeekStarts);

            List<CycleValidationResult> hoursPerWeekResults = ValidateCycleDaysAgainstTooManyHoursPerWeeks(orderedCycleDays, amlSetup, schemeList);
            List<CycleValidationResult> dayWeekRestResults = ValidateCycleRowsAgainstWeekAndDayRestRules(orderedCycleDays, amlSetup, calculationTimesCargoes);

            List<CycleValidationResult> allResults = hoursPerWeekResults.Concat(dayWeekRestResults).ToList();


            // Take all results and group them by weekNr, then day and each message (within the day), remove duplicates by distinct on text and add to return list)
            List<CycleValidationResult> ret = new List<CycleValidationResult>();
            // The day rule sets DayNr while the week rules leave it null, so week messages form
            // their own group per week.
            foreach (IGrouping<int, CycleValidationResult> groupedByWeek in allResults.GroupBy(x => x.WeekNr))
            {
                foreach (IGrouping<int?, CycleValidationResult> groupedByDay in groupedByWeek.GroupBy(x => x.DayNr))
                {
                    var messages = new CycleValidationResult()
                                   {
                                           DayNr = groupedByDay.Key,
                                           WeekNr = groupedByWeek.Key,
                                           ValidationIssues = (groupedByDay.SelectMany(x => x.ValidationIssues).Select(x => x.Trim())).Distinct().ToList()
                                   };

                    ret.Add(messages);
                }
            }

            return ret;
        }

        private List<CycleDay> ListCycleDaysOrderedByAmlStartDayOfWeek(List<CycleDay> cycleDays, DayOfWeek amlSetupStartDayOfWeek)
        {
            int startDayIndex = (int) amlSetupStartDayOfWeek;
            // DayOfWeek numbers Sunday as 0; moving it to 7 assumes DayNr runs from 1 to 7 with
            // Sunday as 7, so Sunday sorts last for any start day.
            if(startDayIndex == 0) //starting on sunday, move sunday to end of week for correct ordering
            {
                startDayIndex = 7;
            }
            // Days from the configured week start come first, followed by the earlier days, for
            // example a Wednesday start gives Wednesday to Sunday and then Monday and Tuesday.
            IEnumerable<CycleDay> firstPart = cycleDays.Where(sprCargo => sprCargo.DayNr >= startDayIndex);
            IEnumerable<CycleDay> listedBeforeAmlWeekStart = cycleDays.Where(sprCargo => sprCargo.DayNr < startDayIndex);

            return firstPart.Concat(listedBeforeAmlWeekStart).ToList();
        }
          
        /// <summary>
        /// Sums the work hours for each day and checks <see cref="AMLSetupCargo.HoursBeforeOvertimeDaily"/> against the worked amount per day. Once per week the overtime of the week is checked against <see cref="AMLSetupCargo.OvertimeWeekly"/>, additionally the overtime for four consecutive weeks is checked. Violations are marked by week number.
        /// </summary>
        /// <remarks>The check against <see cref="AMLSetupCargo.Overtime4WeekWindow"/> starts once the first 7x4=28 days of the cycle have been counted.</remarks>
        private List<CycleValidationResult> ValidateCycleDaysAgainstTooManyHoursPerWeeks(List<CycleDay> orderedCycleDays, AMLSetupCargo amlSetup, BeregningsskjemaListe schemeList)
        {
            List<double> overtimeFourWeeks = new List<double>();

            List<CycleValidationResult> cycleValidations = new List<CycleValidationResult>();
            double hourCounter = 0.0;
            double overtimeLastFourWeeks = 0.0;
            double overtimePerWeekBasedOnDays = 0.0;
            // The counter starts at 1 so the seventh day completes the first week.
            int cycleDayCounter = 1;
            foreach (CycleDay day in orderedCycleDays)
            {
                var validationResults = ValidateCycleDayAgainstTooManyHoursPerWeekOr4Weeks(day,
                                                                                           schemeList,
                                                                                           amlSetup,
                                                                                           2,
                                                                                           7,
                                                                                           cycleDayCounter,
                                                                                           ref hourCounter,
                                                                                           ref overtimePerWeekBasedOnDays,
                                                                                           ref overtimeLastFourWeeks,
                                                                                           ref overtimeFourWeeks);
                cycleDayCounter++;
                cycleValidations.AddRange(validationResults);
            }
        
            return cycleValidations;
        }
        
        private List<CycleValidationResult> ValidateCycleRowsAgainstWeekAndDayRestRules(List<CycleDay> orderedCycleDays, AMLSetupCargo amlSetup, List<CalculationTimesCargo> calculationTimesCargoes)
        {
            List<CycleValidationResult> cycleValidationResults1 = this.ValidateCycleDaysForDayRestRules(orderedCycleDays, amlSetup, calculationTimesCargoes);
            List<CycleValidationResult> cycleValidationResults2 = this.ValidateCycleDaysForWeekRestRules(orderedCycleDays, amlSetup, calculationTimesCargoes);
            return cycleValidationResults1.Concat<CycleValidationResult>(cycleValidationResults2).ToList<CycleValidationResult>();
        }

        private List<CycleValidationResult> ValidateCycleDaysForWeekRestRules(List<CycleDay> cycleDays, AMLSetupCargo amlCargo, List<CalculationTimesCargo> calculationTimesCargoes)
        {
            var ret = new List<CycleValidationResult>();

            // Weeks are formed by position in the reordered list, seven days each; a short last
            // week is checked with fewer days and still wraps to the first week.
            var byWeek = cycleDays.Select((x, i) => new {i, Value = new CycleDayWithWeekFollow()
                                                                     {
                                                                             DayNr = x.DayNr, MusteringScheme = x.MusteringScheme, ProductionScheme = x.ProductionScheme, Time = x.Time, WeekRestRuleFollowed = true}
                                                                     })
                                  .GroupBy(x=> x.i/7)
                                  .Select(x => x.Select(v => v.Value).ToList()).ToList();


            //Per week check each day end time against the next day start time and find the longest rest period, which must be within amlCargo.RestBetweenWeeks
            int weeksDone = 0;
            int weeks = byWeek.Count;
            foreach (List<CycleDayWithWeekFollow> cycleDayRows in byWeek)
            {
                double hourCounterBetweenDays = 0.00;
                double max = 0.00;
                //As we are only validating one week at a time, for the last day in a week we need the start-time of the first day next week, for the last week in the cycle the first week of the cycle is used
                for (int i = 1; i < cycleDayRows.Count; i++)
                {
                    var shiftPlanRowPrevious = cycleDayRows[i-1];
                    var shiftPlanRowCurrent = cycleDayRows[i];
                    var endTimePrevious =  calculationTimesCargoes.Where(x => x.TimeTypeNr == AbsenceZoneEnd && x.SchemaNr == shiftPlanRowPrevious.MusteringScheme).OrderByDescending(z => z.CalculationTimeFromTime).FirstOrDefault();
                    var startTimeCurrent = calculationTimesCargoes.Where(x => x.TimeTypeNr == AbsenceZoneStart && x.SchemaNr == shiftPlanRowCurrent.MusteringScheme).OrderBy(z => z.CalculationTimeFromTime).FirstOrDefault();
                    CalculateRestHoursBetween2Days(endTimePrevious, startTimeCurrent, ref hourCounterBetweenDays, ref max);

                    // If last element then we must check against next week
                    if (i == cycleDayRows.Count - 1 && startTimeCurrent == null)
                    {
                        CycleDayWithWeekFollow firstDayNextWeek = weeksDone == weeks -1 ? byWeek[0][0] :  byWeek[weeksDone+1][0];
                        // The last day itself was a day off, so its full 24 hours are added to the
                        // running rest before the next week's first start is added.
                        hourCounterBetweenDays = hourCounterBetweenDays + 24;
                        var startTimeNextWeekFirstDay = calculationTimesCargoes.Where(x => x.TimeTypeNr == AbsenceZoneStart && x.SchemaNr == firstDayNextWeek.MusteringScheme).OrderBy(z => z.CalculationTimeFromTime).FirstOrDefault();
                        // When the week's last day has no start time, the rest run is extended
                        // through the following week's first start (the cycle wraps to week one),
                        // and that run is compared to max like any other.
                        max = Math.Max(max, startTimeNextWeekFirstDay == null
                                  ? hourCounterBetweenDays + 24
                                  : hourCounterBetweenDays + startTimeNextWeekFirstDay.CalculationTimeFromTime.Hour
                                          + (startTimeNextWeekFirstDay.CalculationTimeFromTime.Minute/60.0));
                    }
                }

                // The reported week number is the position of the seven-day block, which after
                // reordering need not match the days' own WeekNr.
                if (max < amlCargo.RestBetweenWeeks)
                {
                    ret.Add(new CycleValidationResult(null, weeksDone + 1, string.Format(Resources.WinTid.CycleValidationMessageRestHoursWeekly, amlCargo.RestBetweenWeeks)));
                }

                weeksDone++;
            }

            return ret;

        }

        private static void CalculateRestHoursBetween2Days(CalculationTimesCargo endTimePrevious, CalculationTimesCargo startTimeCurrent, ref double hourCounterBetweenDays, ref double max)
        {
            if (endTimePrevious is null) //Not worked yesterday
            {
                hourCounterBetweenDays = hourCounterBetweenDays + 24;
                if (startTimeCurrent is not null) //Has work today, so max is updated
                {
                    // A run of days off followed by work: the accumulated rest plus today's start
                    // hour, for example 24 + 24 + 7.5 = 55.5 when one day off follows a shift
                    // ending at midnight and work starts 07:30; max keeps the longest run.
                    max = Math.Max(max, hourCounterBetweenDays + startTimeCurrent.CalculationTimeFromTime.Hour + (startTimeCurrent.CalculationTimeFromTime.Minute / 60.0));
                    hourCounterBetweenDays = 0; // todays work hours already accounted for in max here
                }
            }
            else if (startTimeCurrent is null) // Worked yesterday, not today any more, count this days rest hours, 
            {
                // Rest that starts after yesterday's last end and runs to midnight, for example an
                // end at 22:30 gives 24 - 22 hours minus 30 minutes = 1.5 hours; following days
                // off then add 24 each.
                hourCounterBetweenDays = new TimeSpan(0, (24 - endTimePrevious.CalculationTimeFromTime.Hour), -endTimePrevious.CalculationTimeFromTime.Minute, 0, 0).TotalHours;
            }
            else // Worked yesterday also, count this days rest hours
            {
                // Yesterday's end to today's first start across midnight, for example an end at
                // 22:00 and a start at 07:00 gives 7 + 24 - 22 = 9 hours.
                hourCounterBetweenDays =
                    new TimeSpan(0, startTimeCurrent.CalculationTimeFromTime.Hour + 24 - endTimePrevious.CalculationTimeFromTime.Hour, -endTimePrevious.CalculationTimeFromTime.Minute, 0, 0).TotalHours;
                if (hourCounterBetweenDays > max)
                {
                    max = hourCounterBetweenDays;
                }
                hourCounterBetweenDays = 0; // todays work hours already accounted for in max here
            }
        }


        /// <summary>
        ///     Compares all starttime for first absence in a day with endtime for the last absence in previous day and verifies so that the rest time is above or equals amlSetup.RestBetweenDays
        /// </summary>
        private List<CycleValidationResult> ValidateCycleDaysForDayRestRules(List<CycleDay> cycleDays, AMLSetupCargo amlSetup, List<CalculationTimesCargo> calculationTimesCargoes)
        {
            // The cast truncates fractional hours, so a setup of 10.5 hours is checked as 10.
            TimeSpan restTimeBetweenDays = new TimeSpan(0,(int)amlSetup.RestBetweenDays,0,0);

            List<CycleValidationResult> ret = new List<CycleValidationResult>();

            for (int i = 0; i < cycleDays.Count; i++)
            {
                var day = cycleDays[i];
                int schemeNr = day.MusteringScheme;
                var startTime = calculationTimesCargoes.Where(x => x.TimeTypeNr == AbsenceZoneStart && x.SchemaNr == schemeNr).OrderBy(z => z.CalculationTimeFromTime).FirstOrDefault();
                var endTime = calculationTimesCargoes.Where(x => x.TimeTypeNr == AbsenceZoneEnd && x.SchemaNr == schemeNr).OrderByDescending(z => z.CalculationTimeFromTime).FirstOrDefault();

                // The cycle is treated as repeating, so the first day's rest is measured from the
                // last day of the list.
                if (i == 0) // First in cycle, previous day is the last day in the cycle list as validating the cycle and not with regards to calendar days
                {
                    var lastCycleRowIndx = cycleDays.Count - 1;
                    var lastCycleDay = cycleDays[lastCycleRowIndx];
                    var lastDayEndTimeCargo = calculationTimesCargoes.Where(x => x.TimeTypeNr == AbsenceZoneEnd && x.SchemaNr == lastCycleDay.MusteringScheme).OrderByDescending(z => z.CalculationTimeFromTime).FirstOrDefault();


                    // A day with no work, or after a day with no work, never produces a daily rest
                    // error.
                    if (lastDayEndTimeCargo != null && startTime != null)
                    {
                        var cStart = startTime.CalculationTimeFromTime;
                        // Start times are compared as next-day times, so an end at 22:00 and a
                        // start at 06:00 gives 8 hours of rest; this assumes the end is on the
                        // previous calendar day.
                        cStart = cStart.AddDays(1.00);
                        if (cStart.Subtract(lastDayEndTimeCargo.CalculationTimeFromTime) < restTimeBetweenDays)
                        {
                            ret.Add(GetDayRestRuleValidationErrorForSecondDay(day, amlSetup));
                        }
                    }
                }
                else
                {
                    var previousCycleDay = cycleDays[i-1];
                    var previousEndTime  = calculationTimesCargoes.Where(x => x.TimeTypeNr == AbsenceZoneEnd && x.SchemaNr == previousCycleDay.MusteringScheme).OrderByDescending(z => z.CalculationTimeFromTime).FirstOrDefault();
                    
                    if (previousEndTime != null && startTime != null)
                    {
                        var cStart = startTime.CalculationTimeFromTime;
                        cStart = cStart.AddDays(1.00);
                        if(cStart.Subtract(previousEndTime.CalculationTimeFromTime) < restTimeBetweenDays)
                        {
                            ret.Add(GetDayRestRuleValidationErrorForSecondDay( day, amlSetup));
                        }
                    }
                }
            }

            return ret;
        }

        private CycleValidationResult GetDayRestRuleValidationErrorForSecondDay(CycleDay day, AMLSetupCargo amlSetup)
        {
            return new CycleValidationResult(day.DayNr, day.WeekNr, string.Format(Resources.WinTid.CycleValidationMessageRestHoursDaily, amlSetup.RestBetweenDays));
        }

        private List<CycleValidationResult> ValidateCycleDayAgainstTooManyHoursPerWeekOr4Weeks(CycleDay day,
                                                                                               BeregningsskjemaListe schemeList,
                                                                                               AMLSetupCargo amlSetup,
                                                                                               int maxNumberOfHoursBeforeBreakIsCounted,
                                                                                               int numberOfDaysInWeek,
                                                                                               int cycleDayCounter,
                                                                                               ref double workHoursOneWeek,
                                                                                               ref double overtimePerWeekBasedOnDays,
                                                                                               ref double overtimeLastFourWeeks,
                                                                                               ref List<double> overtimeFourWeeks)
        {
            int musteringSchemeNr = day.MusteringScheme;
            List<CycleValidationResult> validationResult = new List<CycleValidationResult>();

            BeregningsskjemaCargo calculationSchemeCargo;
            // A day whose mustering scheme has no calculation scheme (a day off) adds no hours; the
            // weekly check still runs on the week's last day.
            double dailyJobHours = schemeList.TryGetValue(musteringSchemeNr, out calculationSchemeCargo) ? calculationSchemeCargo.SkjemaArbLengde.ConvertTimePartFromDateToNumberOfHoursIn100s() : 0;
            workHoursOneWeek += dailyJobHours;

            double hoursAfterConsideringOvertimeForOneDay = dailyJobHours - (double) amlSetup.HoursBeforeOvertimeDaily;

            if(hoursAfterConsideringOvertimeForOneDay > 0)
            {
                // The pause is only deducted when the daily overtime exceeds the given hour limit
                // (2 from the caller), for example 10 worked hours with 7.5 before overtime gives
                // 2.5, minus the pause.
                if(hoursAfterConsideringOvertimeForOneDay > maxNumberOfHoursBeforeBreakIsCounted)
                {
                    hoursAfterConsideringOvertimeForOneDay -= (double) amlSetup.PauseHours;
                }

                overtimePerWeekBasedOnDays += hoursAfterConsideringOvertimeForOneDay;
            }

            

            int restFromCycleDays;
            // cycleDayCounter starts at 1, so the remainder is zero on days 7, 14, 21, and so on;
            // the weekly check runs on the last day of each seven-day block after reordering, not
            // per WeekNr.
            Math.DivRem(cycleDayCounter, numberOfDaysInWeek, out restFromCycleDays);
            if(restFromCycleDays != 0) // Only execute the eval rule below once/week
            {
                return validationResult;
            }

            // Negative values are clamped to zero so a short week cannot lower the maximum chosen
            // below.
            double overtimeConsideringWeekMaxHours = workHoursOneWeek- (double) amlSetup.HoursBeforeOvertime1WeekMax;
            if (overtimeConsideringWeekMaxHours < 0)
            {
                overtimeConsideringWeekMaxHours = 0;
            }

            // The week's overtime is the larger of the overtime summed per day and the hours above
            // the weekly limit, so a week with long days but a short total is still counted.
            double workHoursWithMaxConsidered = overtimeConsideringWeekMaxHours > overtimePerWeekBasedOnDays ? overtimeConsideringWeekMaxHours : overtimePerWeekBasedOnDays;
            overtimeFourWeeks.Add(workHoursWithMaxConsidered);

            if (workHoursWithMaxConsidered > amlSetup.OvertimeWeekly)
            {
                validationResult.Add(new CycleValidationResult( null, day.WeekNr, Resources.WinTid.CycleWillBreakMaximumHoursPerWeek)); // Overtime exceeds setting in aml setup for one week
            }

            // The four-week sum starts on day 28 and then slides one week at a time, because the
            // oldest weekly value is removed after each check; with a four-week list this always
            // sums exactly the last four weeks.
            if (cycleDayCounter >= numberOfDaysInWeek * 4) // When there is a period of four weeks, sum those values and compare it with the Overtime4WeekWindow hours
            {
                // overtimeLastFourWeeks is reset after each use, so it holds only this window's
                // sum.
                for (int i = overtimeFourWeeks.Count - 1; i >= 0; i--)
                {
                    overtimeLastFourWeeks += overtimeFourWeeks[i];
                }

                if (overtimeLastFourWeeks > amlSetup.Overtime4WeekWindow)
                {
                    validationResult.Add(new CycleValidationResult(null, day.WeekNr, Resources.WinTid.CycleWillBreakMaximumHoursPer4Weeks));
                }

                overtimeFourWeeks.RemoveAt(0);
                overtimeLastFourWeeks = 0.00;
            }
                
            overtimePerWeekBasedOnDays = 0.00;
            workHoursOneWeek = 0.00;

            return validationResult;
        }

        private List<CycleDay> ListFilteredOrderedCycleDaysByWeekDayAndTime(List<CycleDay> cycleDays)
        {
            List<CycleDay> filteredCycleDays = new List<CycleDay>();

            // Grouping by week and then day keeps one row per week and day.
            foreach (IGrouping<int, CycleDay> week in cycleDays.GroupBy(x => x.WeekNr))
            {
                foreach (IGrouping<int, CycleDay> cycleDayForWeek in week.GroupBy(x => x.DayNr))
                {
                    // Where one day has several rows only the midnight row is kept; if none is at
                    // 00:00 the whole day is dropped.
                    CycleDay sprCargo2 = cycleDayForWeek.Count() > 1 
                                         ? cycleDayForWeek.FirstOrDefault(x => x.Time == "00:00")
                                         : cycleDayForWeek.First();
                    if (sprCargo2 != null)
                    {
                        filteredCycleDays.Add(sprCargo2);
                    }
                }
            }
            
            // The result is ordered by DayNr across all weeks, so rows from different weeks with
            // the same DayNr end up next to each other.
            return filteredCycleDays.OrderBy(x => x.DayNr).ThenBy(x => x.Time?.KonverterTidString2Double100Deler(":") ?? "00:00".KonverterTidString2Double100Deler(":")).ToList();
        }
    }
}
