/*
 * Tests of the AML calculator, which checks working hours and rest against limits, for a single
 * employee who holds one position and one setup. Each test turns (in, out) pairs into an in stamp,
 * an out stamp and a daily result in minutes, keyed by the date of the in time. It then checks
 * either the per-day sums that CalculateDays returns or the state that
 * CalculateLatestEmployeeState builds from those sums. Setup supplies the limits the expected
 * numbers come from. The Calculator overloads pair that setup with mostly empty globals and wrap
 * the days in a calculation window. Some tests add stored sums, today's results or a later
 * position start.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Xunit;

namespace Backend.Tests.AMLCalculator
{
    public class AMLCalculatorTests
    {
        /// <summary>
        /// Used for the employee, the position's owner, the stored sums and the employee's AML
        /// setup, so every input names the same person.
        /// </summary>
        private const int EmployeeId = 7;
        /// <summary>
        /// Put on the position, on every stamp and on every daily result, so all registrations
        /// belong to the one position.
        /// </summary>
        private const long PositionId = 70;
        // A Monday; the setup's weeks start on Monday.
        private static readonly DateTime Monday = new DateTime(2024, 3, 4);

        /// <summary>
        /// Builds a new instance on each call, so a test can change a limit (as the week-start test
        /// does with MaxHoursDaily) without touching other tests. The expected numbers follow from
        /// these limits: 48 hours a week, 13 a day, 11 hours of rest between days, 35 between
        /// weeks, 10 overtime hours a week and a 0.5 hour pause.
        /// </summary>
        private static AMLSetupCargo Setup()
        {
            // SetupId 1 is the key under which the globals hold this setup and the id the
            // employee's AML setup points to.
            return new AMLSetupCargo
            {
                SetupId = 1,
                DefaultSetup = true,
                WeekStarts = DayOfWeek.Monday,
                YearStartDate = new DateTime(2024, 1, 1),
                RestBetweenDays = 11,
                RestBetweenWeeks = 35,
                HoursBeforeOvertimeDaily = 9,
                HoursBeforeOvertime8WeekAverage = 40,
                HoursBeforeOvertime1WeekMax = 40,
                MaxHoursDaily = 13,
                MaxHours8WeekAverage = 48,
                MaxHours1Week = 48,
                OvertimeWeekly = 10,
                Overtime4WeekWindow = 25,
                Overtime26Weeks = 200,
                PauseHours = 0.5
            };
        }

        /// <summary>Runs the calculator over the given days; each day is (in, out) on its date.</summary>
        private static Dictionary<DateTime, AmlAccumulatedSumsCargo> Calculate(params (DateTime In, DateTime Out)[] days)
        {
            // The window runs from the date of the first day's in time to that of the last, so
            // days must be passed in date order.
            var start = days[0].In.Date;
            var end = days[days.Length - 1].In.Date;
            // No results for today and no stored sums; the current date lies 30 days past the last
            // day, well after the whole range.
            return Calculator(null, end.AddDays(30), null, days).CalculateDays(start, end);
        }

        /// <summary>A calculator over the given days, with today's results from the daily calculation and the sums stored before.</summary>
        private static global::AMLCalculator.AMLCalculator Calculator(List<ResultsOnCurrentDateFromCalculation> resultsToday, DateTime currentDate, Dictionary<DateTime, AmlAccumulatedSumsCargo> storedSums, params (DateTime In, DateTime Out)[] days)
        {
            // The position starts a year before the test Monday, so no test day falls before it
            // unless a test passes its own start.
            return Calculator(resultsToday, currentDate, storedSums, Monday.AddYears(-1), days);
        }

        private static global::AMLCalculator.AMLCalculator Calculator(List<ResultsOnCurrentDateFromCalculation> resultsToday, DateTime currentDate, Dictionary<DateTime, AmlAccumulatedSumsCargo> storedSums, DateTime positionStart, params (DateTime In, DateTime Out)[] days)
        {
            var setup = Setup();
            // The setup dictionary is keyed by SetupId and every other collection is empty; the
            // date a year before Monday is the one the employee's AML setup also starts on.
            var globals = new AMLCalculationGlobals(
                new Dictionary<int, AMLSetupCargo> { { setup.SetupId, setup } },
                new GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo>(),
                new Dictionary<int, List<CalculationTimesCargo>>(),
                Monday.AddYears(-1),
                new Dictionary<int, DateTime>(),
                new Dictionary<int, AmlAccumulatedSumsCargo>(),
                new Dictionary<int, List<EmployeeAMLSetupCargo>>(),
                new Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>>(),
                0, false, 0,
                new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(),
                new Dictionary<int, List<AnsattKalenderCargo>>(),
                new Dictionary<int, List<Calmeria.Cargo.ShiftPlan.EmployeeShiftPlanCargo>>());

            // The one position, owned by EmployeeId and starting at positionStart, is the only
            // entry in the employee's AllPositions.
            var position = new EmployeePositionCargo { PositionId = PositionId, EmployeeId = EmployeeId, StartDate = positionStart, WorkingPercentage = 100 };
            var employee = new EmployeeCargo { EmployeeId = EmployeeId };
            employee.AllPositions.Add(position);

            // Both dictionaries are keyed by the in time's date, so a second day on the same date
            // replaces the first.
            var registrations = new Dictionary<DateTime, List<RegistreringCargo>>();
            var results = new Dictionary<DateTime, List<AnsattDatoResultaterCargo>>();
            foreach (var day in days)
            {
                // An out time after midnight still lands under the in date, because the key comes
                // from In.
                registrations[day.In.Date] = new List<RegistreringCargo>
                {
                    (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(PositionId, day.In, "T1", null),
                    (RegistreringCargo)RegistreringCargo.CreateUtRegistrering(PositionId, day.Out, "T1", null)
                };
                // The day's minutes are Out minus In; for example Day(0, 7, 17) gives 600 minutes.
                results[day.In.Date] = new List<AnsattDatoResultaterCargo>
                {
                    new AnsattDatoResultaterCargo(PositionId, day.In.Date, (day.Out - day.In).TotalMinutes)
                };
            }

            // A null storedSums becomes an empty dictionary, so the calculator always receives a
            // dictionary.
            var employeeData = new EmployeeData(employee, storedSums ?? new Dictionary<DateTime, AmlAccumulatedSumsCargo>(), registrations,
                new Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>>(),
                new List<EmployeeAMLSetupCargo> { new EmployeeAMLSetupCargo(EmployeeId, setup.SetupId, Monday.AddYears(-1)) },
                results);

            // The calculation covers the first to the last day's date; resultsToday may be null,
            // meaning the daily calculation gave nothing for today.
            return new global::AMLCalculator.AMLCalculator(globals, employeeData, days[0].In.Date, resultsToday, days[days.Length - 1].In.Date, currentDate);
        }

        /// <summary>
        /// The offset counts days from the test Monday and the hours count from midnight, so Day(1,
        /// 6, 14) is Tuesday 06:00 to 14:00.
        /// </summary>
        private static (DateTime, DateTime) Day(int dayOffset, int inHour, int outHour)
        {
            var date = Monday.AddDays(dayOffset);
            return (date.AddHours(inHour), date.AddHours(outHour));
        }

        [Fact]
        public void WeekOverTheWeeklyLimitGivesTheWeekViolation()
        {
            // Five days of 10 hours: 50 hours, over the weekly maximum of 48, reached on Friday.
            var sums = Calculate(Day(0, 7, 17), Day(1, 7, 17), Day(2, 7, 17), Day(3, 7, 17), Day(4, 7, 17));

            // Monday to Thursday come to 4 × 10 = 40 hours, still under the 48 a week.
            Assert.False(sums[Monday.AddDays(3)].ViolationWorkhoursWeek);
            var friday = sums[Monday.AddDays(4)];
            Assert.Equal(50, friday.WorkhoursCurrentWeek, 3);
            Assert.True(friday.ViolationWorkhoursWeek);
            // Friday alone has 10 hours, under the daily maximum of 13.
            Assert.False(friday.ViolationWorkhoursToday);
        }

        [Fact]
        public void ShortRestBetweenTwoDaysGivesTheRestViolation()
        {
            // Out at 22:00, in again at 06:00: 8 hours of rest where 11 are required.
            var sums = Calculate(Day(0, 14, 22), Day(1, 6, 14));

            var tuesday = sums[Monday.AddDays(1)];
            Assert.True(tuesday.ViolationRestDay);
            // 11 required hours less the 8 taken gives 3 hours short.
            Assert.Equal(3, tuesday.ViolationRestDayHours, 3);
        }

        [Fact]
        public void DayWithinTheLimitsGivesNoViolation()
        {
            var sums = Calculate(Day(0, 8, 16), Day(1, 8, 16));

            var tuesday = sums[Monday.AddDays(1)];
            Assert.Equal(8, tuesday.WorkhoursToday, 3);
            // Rest from Monday's 16:00 out to Tuesday's 08:00 in is 16 hours.
            Assert.Equal(16, tuesday.NumberOfHoursBetweenOutAndInRegistration, 3);
            Assert.False(tuesday.ViolationRestDay || tuesday.ViolationRestWeek || tuesday.ViolationWorkhoursToday
                || tuesday.ViolationWorkhoursWeek || tuesday.ViolationOvertime1Week || tuesday.ViolationOvertime4Weeks
                || tuesday.ViolationWorkhours8WeeksAverage || tuesday.Violation26WeeksAverage);
        }

        [Fact]
        public void WeeklyRestIsCheckedOverTheWeekBeforeTheWeekStartOnly()
        {
            // Eight days of 08-18 leave at most 14 hours of rest before the second Monday, where 35 are required. The sum
            // stored for the Wednesday after, with 38 hours of rest over the Tuesday off, belongs to the next week.
            var nextMonday = Monday.AddDays(7);
            // The stamps leave out Day(8), the Tuesday off; Day(9) is this Wednesday.
            var wednesday = nextMonday.AddDays(2);
            var stored = new Dictionary<DateTime, AmlAccumulatedSumsCargo> { { wednesday, AmlAccumulatedSumsCargo.CreateEmpty(EmployeeId, PositionId, wednesday, 1, false) } };
            var calculator = Calculator(null, nextMonday.AddDays(30), stored, Day(0, 8, 18), Day(1, 8, 18), Day(2, 8, 18),
                Day(3, 8, 18), Day(4, 8, 18), Day(5, 8, 18), Day(6, 8, 18), Day(7, 8, 18), Day(9, 8, 18));

            // Only Monday through the next Monday are calculated, which leaves the stored
            // Wednesday sum outside the range.
            var sums = calculator.CalculateDays(Monday, nextMonday);

            Assert.True(sums[nextMonday].ViolationRestWeek);
            // 35 required hours less the 14 from Sunday 18:00 to Monday 08:00 gives 21.
            Assert.Equal(21, sums[nextMonday].ViolationRestWeekHours, 3);
            // Zero rather than 38 shows that the rest counted for the next week start was not
            // written into the stored Wednesday sum.
            Assert.Equal(0, sums[wednesday].NumberOfHoursBetweenOutAndInRegistration, 3);
        }

        [Fact]
        public void LatestStateOnTodayGivesTheWeeksOvertimeLeft()
        {
            // Monday to Thursday 07-17 and Friday 07-12: 45 hours, 5 of them overtime over the week's 40; 10 are allowed.
            var friday = Monday.AddDays(4);
            // Today's result from the daily calculation: present since 07:00 on Friday with 300
            // minutes of overtime for the position.
            var present = new List<ResultsOnCurrentDateFromCalculation> { new ResultsOnCurrentDateFromCalculation(friday.AddHours(7), friday, 5 * 60, true, PositionId) };
            var calculator = Calculator(present, friday, null, Day(0, 7, 17), Day(1, 7, 17), Day(2, 7, 17), Day(3, 7, 17), Day(4, 7, 12));

            // The state is asked for at 12:00 on Friday, using the sums from Monday to Friday.
            var state = calculator.CalculateLatestEmployeeState(friday.AddHours(12), Setup(), calculator.CalculateDays(Monday, friday));

            Assert.Equal(5, state.CurrentOvertimeHoursWorkedThisWeek, 3);
            // 10 allowed overtime hours less the 5 worked leaves 5.
            Assert.Equal(5, state.MaxOvertimeHoursThisWeek, 3);
        }

        [Fact]
        public void LatestStateOnTheWeekStartCountsTodaysOvertimeOnceAgainstTheWeek()
        {
            // 13 hours on Monday, 4 of them overtime; the caller's setup allows 16 hours a day and 10 of overtime a week,
            // so the day's 16 hours (and the pause) are reached at 23:30 before the week's overtime.
            var present = new List<ResultsOnCurrentDateFromCalculation> { new ResultsOnCurrentDateFromCalculation(Monday.AddHours(7), Monday, 13 * 60, true, PositionId) };
            // Only Monday is stamped, and the current date is that Monday, which is the week's
            // first day.
            var calculator = Calculator(present, Monday, null, Day(0, 7, 20));
            var setup = Setup();
            // Only the setup passed to CalculateLatestEmployeeState gets the 16 hour day; the
            // calculator's globals keep 13.
            setup.MaxHoursDaily = 16;

            // The sums run from the Sunday before, so the previous week's last day is included.
            var state = calculator.CalculateLatestEmployeeState(Monday.AddHours(20), setup, calculator.CalculateDays(Monday.AddDays(-1), Monday));

            // In at 07:00, plus the 16 hour daily maximum, plus the 0.5 hour pause, gives 23:30.
            Assert.Equal(Monday.AddHours(23.5), state.WorkingHoursLimitHit);
        }

        [Fact]
        public void LatestStateWithoutTodaysResultsComesFromYesterdaysSums()
        {
            // No results from the daily calculation are given: Friday's state is Thursday's sums, with nobody present.
            var friday = Monday.AddDays(4);
            var calculator = Calculator(null, friday, null, Day(0, 8, 16), Day(1, 8, 16), Day(2, 8, 16), Day(3, 8, 16));
            // The sums stop at Thursday, the day before the current date.
            var sums = calculator.CalculateDays(Monday, friday.AddDays(-1));

            var state = calculator.CalculateLatestEmployeeState(friday.AddHours(12), Setup(), sums);

            Assert.False(state.IsPresent);
            // Assert.Same requires the very object stored for Thursday, not an equal copy.
            Assert.Same(sums[friday.AddDays(-1)], state.StateOfCurrentDay);
        }

        [Fact]
        public void UnknownSchemeOnADayThatMayBeEmptyLeavesTheDayAsItIs()
        {
            var calculator = Calculator(null, Monday.AddDays(30), null, Day(0, 8, 16), Day(1, 8, 16));

            // Scheme 99 does not exist, since the globals' collection of calculation forms is
            // empty; the call is made for Tuesday only.
            calculator.ReplaceFutureWorkSchemes(new Dictionary<DateTime, int> { { Monday.AddDays(1), 99 } }, PositionId, true);

            // Tuesday's 8 hours from its stamps remain after the replacement.
            Assert.Equal(8, calculator.CalculateDays(Monday, Monday.AddDays(1))[Monday.AddDays(1)].WorkhoursToday, 3);
        }

        [Fact]
        public void DaysBeforeThePositionStartAreLeftOut()
        {
            var tuesday = Monday.AddDays(1);

            // The position starts on Tuesday, but the range asked for begins on Monday.
            var sums = Calculator(null, Monday.AddDays(30), null, tuesday, Day(1, 8, 16)).CalculateDays(Monday, tuesday);

            Assert.False(sums.ContainsKey(Monday));
            Assert.Equal(8, sums[tuesday].WorkhoursToday, 3);
        }

        [Fact]
        public void DaysBeforeThePositionStartWithOlderStoredSumsAreLeftOut()
        {
            // A sum is stored for the week before, none for the Sunday before the start.
            var tuesday = Monday.AddDays(1);
            // Monday.AddDays(-5) is the Wednesday of the week before; no sum is stored for the
            // Sunday just before the start.
            var stored = new Dictionary<DateTime, AmlAccumulatedSumsCargo> { { Monday.AddDays(-5), AmlAccumulatedSumsCargo.CreateEmpty(EmployeeId, PositionId, Monday.AddDays(-5), 1, false) } };

            var sums = Calculator(null, Monday.AddDays(30), stored, tuesday, Day(1, 8, 16)).CalculateDays(Monday, tuesday);

            Assert.False(sums.ContainsKey(Monday));
            Assert.Equal(8, sums[tuesday].WorkhoursToday, 3);
        }

        [Fact]
        public void WeeksStartOnTheLastWeekStartDayOnOrBeforeTheYearStart()
        {
            // 1 January 2024 is a Monday; weeks that start on Tuesday begin on 26 December 2023.
            var setup = new AMLSetupCargo { WeekStarts = DayOfWeek.Tuesday, YearStartDate = new DateTime(2024, 1, 1) };

            // 26 December 2023 is the last Tuesday on or before the year start, six days before
            // it.
            Assert.Equal(new DateTime(2023, 12, 26), setup.StartDateAdjustedByWeekStartDay);
        }
    }
}
