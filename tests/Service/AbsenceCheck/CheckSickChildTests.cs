/*
 * Tests four absence checks, each built from in-memory cargo objects. CheckSickChild applies a
 * yearly sick-child day limit, CheckHoliday measures planned vacation against the employee's
 * allowance, WarningSickChild dates an hour-limit warning, and AbsenceCheckService sums planned
 * vacation hours from calendar rows. The warning test pins the clock through TimeProvider and puts
 * the default provider back in a finally block, so other tests see the real time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Service.AbsenceCheck;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.Service.AbsenceCheck
{
    public class CheckSickChildTests
    {
        /// <summary>
        /// Builds daysUsed consecutive used days, one day and 7.5 hours each, starting 1 February
        /// 2024. It then checks 2 May 2024, so every used day falls before the checked date.
        /// </summary>
        private static AbsenceCheckResultsCargo CheckWithDaysUsed(int daysUsed)
        {
            // The agreement allows 10 sick-child days a year, counted in days (check type 1).
            var agreement = new AbsenceCheckCargo { SickChildCheckType = (int)SyktBarnTypeEnum.SyktBarnIDager, SickChildMaxDays = 10 };
            var employee = new EmployeeCargo { StartDate = new DateTime(2015, 1, 1) };
            var used = Enumerable.Range(0, daysUsed)
                .Select(i => new DagligResultatTabellCargo { AnsattNr = 1, Dato = new DateTime(2024, 2, 1).AddDays(i), KategoriNr = 1010, KorrigertResultat = 7.5, KorrigertResultatDager = 1 })
                .ToList();

            return new CheckSickChild(employee, new DateTime(2024, 5, 2), agreement, null, used, null).PerformAbsenceCheck();
        }

        [Fact]
        public void ADayWithinTheYearlyLimitIsAllowed()
        {
            // 5 of the 10 allowed days are used, so one more day still fits.
            Assert.Equal(AbsenceCheckReturnValue.Passed, CheckWithDaysUsed(5).AbsenceCheckReturn);
        }

        [Fact]
        public void ADayAfterTheLimitIsUsedUpIsRefused()
        {
            // All 10 allowed days are already used, so the day checked on 2 May goes over the
            // limit.
            var result = CheckWithDaysUsed(10);

            Assert.Equal(AbsenceCheckReturnValue.Denied, result.AbsenceCheckReturn);
            // A refusal must also come with a message that can be shown to the employee.
            Assert.False(string.IsNullOrEmpty(result.MessageForEmployee));
        }

        [Fact]
        public void VacationIsMeasuredAgainstTheAllowanceAndUnpaidVacationAgainstTheDaysWithoutPay()
        {
            // An allowance of 25 days, of which 5 are days without pay.
            var employee = new EmployeeCargo { VacationAllowanceCurrent = 25, VacationDaysWithoutPay = 5, VacationCountedInDays = true };
            // Builds a fresh CheckHoliday for each planned amount and check type, against the same
            // employee.
            AbsenceCheckReturnValue Check(double planned, AbsenceCheckTypeEnum type) =>
                new CheckHoliday(employee, planned, type).PerformAbsenceCheck().AbsenceCheckReturn;

            // Vacation is measured against the allowance of 25: 20 days fit and 27 go over.
            Assert.Equal(AbsenceCheckReturnValue.Passed, Check(20, AbsenceCheckTypeEnum.CheckVacation));
            Assert.Equal(AbsenceCheckReturnValue.Denied, Check(27, AbsenceCheckTypeEnum.CheckVacation));
            // Vacation without pay is measured against the 5 days without pay: 3 fit and 7 go
            // over.
            Assert.Equal(AbsenceCheckReturnValue.Passed, Check(3, AbsenceCheckTypeEnum.CheckVacationWithoutPay));
            Assert.Equal(AbsenceCheckReturnValue.Denied, Check(7, AbsenceCheckTypeEnum.CheckVacationWithoutPay));
        }

        [Fact]
        public void TheSickChildHourWarningIsDatedOnTheFirstDayOverTheLimit()
        {
            // A limit of 10 hours: 7.5 hours on 8 and 9 January pass it on the 9th; 15 January comes after.
            var check = new Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> { [EgenmeldingsTypeEnum.Standard] = new AbsenceCheckCargo { SickChildCheckType = (int)SyktBarnTypeEnum.SyktBarnITimer, SickChildMaxHours = 10 } };
            // The setting value "10" equals the AbsenceCode given to every absence built below.
            var codes = new List<WtSystemCargo> { new WtSystemCargo("barn_syk_kode", "10", null, 0) };
            // SumFravTid is 7.5 hours per day of the range, so Absence(8, 9) totals 15 hours and
            // Absence(15, 15) totals 7.5.
            AbsenceWarningDataCargo Absence(int from, int to) => new AbsenceWarningDataCargo { EmployeeId = 1, PositionId = 7, AbsenceCode = 10, AbsenceFromDate = new DateTime(2024, 1, from), AbsenceToDate = new DateTime(2024, 1, to), SumFravTid = 7.5 * (to - from + 1) };
            // With 7.5 hours on each row the running total is 7.5, 15 and 22.5, so the limit of 10
            // is first passed on 9 January.
            var results = new[] { 8, 9, 15 }.Select(d => new DagligResultatTabellCargo { AnsattNr = 7, Dato = new DateTime(2024, 1, d), KorrigertResultat = 7.5 }).ToList();
            try
            {
                // Fixes the current date at 2 May 2024, so the outcome does not depend on when the
                // test runs.
                TimeProvider.SetCurrentDateTime(new DateTime(2024, 5, 2));
                var warnings = new WarningSickChild(check, codes, new List<AbsenceWarningDataCargo> { Absence(8, 9), Absence(15, 15) }, results, new List<int>()).GenerateWarningOutputList();

                // A single warning is expected even though 15 January also lies over the limit,
                // and it is dated on the first day over.
                Assert.Equal(new DateTime(2024, 1, 9), Assert.Single(warnings).ErrorDate);
            }
            finally
            {
                // Restores the default time provider even when an assertion fails.
                TimeProvider.CurrentTime = new TimeProvider.CurrentTimeProvider();
            }
        }

        [Fact]
        public void PlannedVacationHoursSkipADayWithoutACalendarRow()
        {
            // Calendar rows with a 7.5-hour schema on 1 and 3 July; 2 July has none.
            var schema = new BeregningsskjemaCargo { SkjemaNr = 5, UseFixedValueForVacation = true, NumberOfHours = new DateTime(1900, 1, 1, 7, 30, 0) };
            // Both calendar rows use scheme 5, the SkjemaNr of the schema below.
            var calendar = new[] { 1, 3 }.Select(d => new AnsattAvvikKalenderCargo(7, new DateTime(2024, 7, d), 5, 5, default)).ToList();
            var plan = new List<FravaersPlanCargo> { new FravaersPlanCargo { AnsattNr = 7, FraDato = new DateTime(2024, 7, 1), TilDato = new DateTime(2024, 7, 3) } };

            // The interval from May 2024 to April 2025 contains all of the planned July days.
            var hours = new AbsenceCheckService().PlannedVacationHoursForEmployee(plan, new DateTimeInterval(new DateTime(2024, 5, 1), new DateTime(2025, 4, 30)), calendar, new List<BeregningsskjemaCargo> { schema });

            // Two calendar days at 7.5 hours each give 15 hours. 2 July has no calendar row and
            // adds nothing. The comparison is made to 3 decimal places.
            Assert.Equal(15, hours, 3);
        }
    }
}
