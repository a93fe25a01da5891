/*
 * Tests NorwegianAbsenceCalculation.CalculateAbsence on daily result rows for one position.
 * Consecutive days with the same absence code are joined into one absence, a work day splits the
 * run, vacation days are counted against the allowance, and two codes on the same days stay
 * separate absences. The settings give the vacation code, the agreement gives EmployerPeriod 16,
 * and the remaining inputs are empty apart from the cutoff date of 30 June 2024.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Resultat;
using Calmeria.Service.Fravaer;
using Xunit;

namespace Backend.Tests.Service.Fravaer
{
    public class NorwegianAbsenceCalculationTests
    {
        private const long PositionId = 4711;
        private const int VacationCode = 5;

        /// <summary>
        /// Builds one result row for PositionId, storing the hours as both the raw and the
        /// corrected result and the days as corrected days.
        /// </summary>
        private static DagligResultatTabellCargo Day(DateTime date, int category, double hours, double days)
        {
            return new DagligResultatTabellCargo
            {
                AnsattNr = PositionId,
                Dato = date,
                KategoriNr = category,
                DagligResultatResultat = hours,
                KorrigertResultat = hours,
                KorrigertResultatDager = days
            };
        }

        [Fact]
        public void VacationDaysAreGroupedIntoAbsencesAndCountedAgainstTheAllowance()
        {
            // Vacation (code 5, category 1005) Monday to Wednesday, a work day on Thursday and one
            // more vacation day on Friday; the employee has 25 vacation days for the year.
            var vacationCategory = VacationCode + 1000;
            var results = new List<DagligResultatTabellCargo>
            {
                Day(new DateTime(2024, 6, 3), vacationCategory, 7.5, 1),
                Day(new DateTime(2024, 6, 4), vacationCategory, 7.5, 1),
                Day(new DateTime(2024, 6, 5), vacationCategory, 7.5, 1),
                Day(new DateTime(2024, 6, 6), 98, 7.5, 0),
                Day(new DateTime(2024, 6, 7), vacationCategory, 7.5, 1)
            };
            var settings = new List<WtSystemCargo>
            {
                new WtSystemCargo(wtSystemNokkelEnum.ferie_kode, VacationCode.ToString()),
                new WtSystemCargo(wtSystemNokkelEnum.ferie_aar_start, "101")
            };
            var agreement = new Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo>
            {
                { EgenmeldingsTypeEnum.Standard, new AbsenceCheckCargo { EmployerPeriod = 16 } }
            };
            var employee = new EmployeeCargo { VacationCountedInDays = true, VacationAllowanceCurrent = 25 };

            // Only the four category-1005 rows are passed as the separate vacation row list, so
            // the Thursday row is left out of it.
            var calculation = new NorwegianAbsenceCalculation(new List<AnsattPlanlagtFravaerCargo>(), results,
                new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(), settings, agreement, new RelationCargoList<HolidaysCargo>(),
                new Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>>(), employee,
                new List<VacationHoursBalanceCargo>(), new List<VacationHoursBalanceCargo>(),
                results.Where(x => x.KategoriNr == vacationCategory).ToList(), new List<int>(), new List<int>(),
                new DateTime(2024, 6, 30));

            var calculated = calculation.CalculateAbsence();

            // The absences are sorted by start date so the index-based assertions do not depend on
            // the order they are returned in.
            var absences = calculated.CalculatedResultsList.OrderBy(x => x.FravaerFraDato).ToList();
            Assert.Equal(2, absences.Count);
            Assert.All(absences, x => Assert.Equal(VacationCode, x.FravaerskodeNr));
            Assert.Equal(new DateTime(2024, 6, 3), absences[0].FravaerFraDato);
            Assert.Equal(new DateTime(2024, 6, 5), absences[0].FravaerTilDato);
            // Monday to Wednesday at one day each gives 3 absence days.
            Assert.Equal(3, absences[0].AntallFravDager);
            Assert.Equal(new DateTime(2024, 6, 7), absences[1].FravaerFraDato);
            Assert.Equal(1, absences[1].AntallFravDager);
            // 3 + 1 = 4 days are taken, leaving 25 − 4 = 21 of the allowance.
            Assert.Equal(4, calculated.UpdatedEmployeeCargo.VacationTaken);
            Assert.Equal(21, calculated.UpdatedEmployeeCargo.VacationRemaining);
        }

        [Fact]
        public void TwoAbsenceCodesOnTheSameDaysGiveOneAbsenceEach()
        {
            // Half a day of code 20 and half a day of code 21 on each day, Monday to Wednesday.
            var results = new List<DagligResultatTabellCargo>();
            // Runs 3 to 5 June inclusive and adds two half-day rows for each day.
            for (var date = new DateTime(2024, 6, 3); date <= new DateTime(2024, 6, 5); date = date.AddDays(1))
            {
                // The test expects code 20 for category 1020 and code 21 for category 1021.
                results.Add(Day(date, 1020, 3.75, 0.5));
                results.Add(Day(date, 1021, 3.75, 0.5));
            }
            var settings = new List<WtSystemCargo>
            {
                new WtSystemCargo(wtSystemNokkelEnum.ferie_kode, VacationCode.ToString()),
                new WtSystemCargo(wtSystemNokkelEnum.ferie_aar_start, "101")
            };
            var agreement = new Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo>
            {
                { EgenmeldingsTypeEnum.Standard, new AbsenceCheckCargo { EmployerPeriod = 16 } }
            };
            var employee = new EmployeeCargo { VacationCountedInDays = true, VacationAllowanceCurrent = 25 };

            var calculated = new NorwegianAbsenceCalculation(new List<AnsattPlanlagtFravaerCargo>(), results,
                new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(), settings, agreement, new RelationCargoList<HolidaysCargo>(),
                new Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>>(), employee,
                new List<VacationHoursBalanceCargo>(), new List<VacationHoursBalanceCargo>(),
                new List<DagligResultatTabellCargo>(), new List<int>(), new List<int>(),
                new DateTime(2024, 6, 30)).CalculateAbsence();

            // Sorting by code pins the order for the assertions below.
            var absences = calculated.CalculatedResultsList.OrderBy(x => x.FravaerskodeNr).ToList();
            Assert.Equal(new[] { 20, 21 }, absences.Select(x => x.FravaerskodeNr));
            Assert.All(absences, x =>
            {
                Assert.Equal(new DateTime(2024, 6, 3), x.FravaerFraDato);
                Assert.Equal(new DateTime(2024, 6, 5), x.FravaerTilDato);
                // Three days at 0.5 each give 1.5 days for each code.
                Assert.Equal(1.5, x.AntallFravDager);
            });
        }
    }
}
