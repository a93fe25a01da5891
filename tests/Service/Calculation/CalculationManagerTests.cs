/*
 * Tests CalculationManager.CalculateDays over a short run of days, using the constants and globals
 * from CalculatorTests. The checks cover one result per day in date order, results written back
 * into the position data for the following days, and the loop stopping at the first day without a
 * scheme. Position builds the in- and out-stamps and the per-date scheme rows. Every other
 * collection passed to PositionData is empty, apart from a null argument, an employee holding this
 * position and a fresh AnsattDataCargo.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Mps;
using Calmeria.Cargo.Registrering;
using Calmeria.Service.Beregning;
using SupportLibrary.SupportLib;
using Xunit;
using CalculatorTests = Backend.Tests.Calculator.CalculatorTests;

namespace Backend.Tests.Service.Calculation
{
    public class CalculationManagerTests
    {
        private const long PositionId = CalculatorTests.PositionId;
        private const int SchemeNr = CalculatorTests.SchemeNr;
        private const int WageGroupNr = CalculatorTests.WageGroupNr;
        private static readonly DateTime Day = CalculatorTests.Day;

        private static CalculationGlobals Globals() => CalculatorTests.Globals();

        /// <summary>One day per out-stamp hour, each worked from 08:00 (0: no stamps); a day listed in withoutScheme has no scheme.</summary>
        private static PositionData Position(int[] outHours, params int[] withoutScheme)
        {
            // The position starts one year before Day, as does the wage group row added below, so
            // every test day lies after both start dates.
            var position = new EmployeePositionCargoWithRelations { PositionId = PositionId, EmployeeId = 5, StartDate = Day.AddYears(-1) };
            position.DefaultJobSelectionStatus = AnsattFastJobbStatusEnum.IngenProduksjonsBeregning;
            position.AnsattLonnsgruppeList.Add(new Triple<long, int, DateTime>(PositionId, WageGroupNr, Day.AddYears(-1)));

            var registrations = new Dictionary<DateTime, List<RegistreringCargo>>();
            var days = new Dictionary<DateTime, AnsattDatoCargo>();
            // The index i is both the day's offset from Day and the value compared against
            // withoutScheme.
            for (var i = 0; i < outHours.Length; i++)
            {
                var date = Day.AddDays(i);
                // An entry of 0 leaves the day without stamps. That day still gets a scheme row
                // unless its index is listed in withoutScheme.
                if (outHours[i] > 0)
                {
                    var stamps = new List<RegistreringCargo>
                    {
                        (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(PositionId, date.AddHours(8), "T1", null, isOnlineRegistration: false),
                        (RegistreringCargo)RegistreringCargo.CreateUtRegistrering(PositionId, date.AddHours(outHours[i]), "T1", null, false)
                    };
                    stamps.ForEach(x => x.RegistrationOvertimeCode = -1);
                    registrations.Add(date, stamps);
                }
                if (!withoutScheme.Contains(i))
                {
                    // Both MSkjema and PSkjema are set to the same scheme.
                    days.Add(date, new AnsattDatoCargo { AnsattNr = PositionId, Dato = date, MSkjema = SchemeNr, PSkjema = SchemeNr });
                }
            }

            var employee = new EmployeeCargo { EmployeeId = 5 };
            employee.AllPositions.Add(position);
            return new PositionData(position, registrations,
                new Dictionary<long, List<RegistrationJobCargo>>(),
                new FravaersPlanListe(),
                days,
                new Dictionary<DateTime, List<DagligResultatTabellCargo>>(),
                new Dictionary<DateTime, List<AnsattDatoJobbCargo>>(),
                new List<AnsattAvvikCargo>(),
                new Dictionary<DateTime, AnsattAvvikKalenderCargo>(),
                new Dictionary<DateTime, List<TilleggCargo>>(),
                new Dictionary<DateTime, List<ResultatkorreksjonCargo>>(),
                new List<AnsattTilleggCargo>(),
                new List<BeregnetFravaerCargo>(),
                new List<MpsCargo>(),
                new List<StempParCargo>(),
                new List<StempParResultatCargo>(),
                null, employee, new AnsattDataCargo(), false);
        }

        /// <summary>
        /// Sums the minutes of the rows in category 11 on job 0 from one day's results.
        /// </summary>
        private static int Overtime(CalculationResults results)
        {
            return results.DagligResultat.Where(x => x.JobbNr == 0 && x.KategoriNr == 11).Sum(x => x.DagligResultatResultatMin);
        }

        [Fact]
        public void EachDayFromTheFromDateGivesOneResultInOrder()
        {
            // Day 0 is worked 08:00 to 16:00, day 1 has no stamps and day 2 is worked 08:00 to
            // 18:00.
            var positionData = Position(new[] { 16, 0, 18 });

            var cargo = CalculationManager.CalculateDays(Globals(), positionData, Day, Day.AddDays(2));

            var days = new[] { Day, Day.AddDays(1), Day.AddDays(2) };
            // The result keys, each result's Date and every row's Dato must all match the three
            // days in order.
            Assert.Equal(days, cargo.CalculationResultsMap.Keys);
            Assert.Equal(days, cargo.CalculationResultsMap.Values.Select(x => x.Date));
            Assert.All(cargo.CalculationResultsMap, day => Assert.All(day.Value.DagligResultat, row => Assert.Equal(day.Key, row.Dato)));
            Assert.Equal(days, cargo.CalculationTimer.Select(x => x.Key));
            // CalculationDate ends on the last day that was calculated.
            Assert.Equal(Day.AddDays(2), cargo.CalculationDate);
            // The 10-hour day 2 must give 120 minutes in category 11.
            Assert.Equal(120, Overtime(cargo.CalculationResultsMap[Day.AddDays(2)]));
            // The following days read each day's results back from the position data.
            Assert.Equal(days, positionData.DagligResultatListe.Keys.OrderBy(x => x));
        }

        [Fact]
        public void DayWithoutSchemeStopsTheLoop()
        {
            // Index 1 is listed in withoutScheme, so the second day has stamps but no scheme row.
            var cargo = CalculationManager.CalculateDays(Globals(), Position(new[] { 16, 0, 16 }, 1), Day, Day.AddDays(2));

            // Only the first day is calculated, and the third day is never reached.
            Assert.Equal(new[] { Day }, cargo.CalculationResultsMap.Keys);
            Assert.True(cargo.AbortedDueToMissingScheme);
            // The abort records the date of the day that had no scheme.
            Assert.Equal(Day.AddDays(1), cargo.MissingSchemeDate);
        }
    }
}
