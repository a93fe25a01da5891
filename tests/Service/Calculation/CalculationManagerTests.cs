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

namespace Backend.Tests.Service.Calculation
{
    public class CalculationManagerTests
    {
        private const long PositionId = 50;
        private const int SchemeNr = 1;
        private const int WageGroupNr = 1;
        private static readonly DateTime Day = new DateTime(2024, 3, 5);
        private static readonly DateTime Zero = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        private static CalculationGantTimeCargo Zone(int timeType, int category, int fromHour, int toHour)
        {
            return new CalculationGantTimeCargo("zone " + timeType, new CalculationTimeTypesCargo(timeType, "type " + timeType, false, category), category,
                Zero.AddHours(fromHour), Zero.AddHours(toHour), CalculationFormDaysEnum.Today, CalculationFormDaysEnum.Today, Zero, Zero, Zero);
        }

        /// <summary>Normal time 08-16, overtime (category 11) before and after.</summary>
        private static CalculationFormWithRelationsCargo Scheme()
        {
            var form = new BeregningsskjemaCargo(SchemeNr, "Day", 0, 0, 0, Zero.AddHours(8), Zero, Zero, 0, 0, false, Zero, false, "D", 0, false, Zero, 0, "A");
            var scheme = new CalculationFormWithRelationsCargo(form, true);
            scheme.CalculationTimes.Add(Zone(11, 11, 0, 8));
            scheme.CalculationTimes.Add(Zone(20, 1, 8, 16));
            scheme.CalculationTimes.Add(Zone(11, 11, 16, 24));
            scheme.CalculationTimes.Add(Zone(100, 0, 8, 16));
            return scheme;
        }

        private static GeneriskIdOgCargoListe<int, T> Single<T>(T rule) where T : IPersistable
        {
            return new GeneriskIdOgCargoListe<int, T>(new Dictionary<int, T> { { 0, rule } }, true);
        }

        private static CalculationGlobals Globals()
        {
            var categories = new KategoriListe();
            foreach (var nr in new[] { 1, 2, 11, 12, 67 })
            {
                categories.Add(nr, new KategoriCargo(nr, "category " + nr, 0, true, 0, true, "K" + nr, false, ""));
            }
            var absenceCodes = new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(new Dictionary<int, FravaerskodeCargo> { { 0, new FravaerskodeCargo { FravaerskodeNr = 0 } }, { 1, new FravaerskodeCargo { FravaerskodeNr = 1, OppdaterNormaltid = 1, OppdaterOvertid = 1, OppdaterFleks = 1, OppdaterTillegg = 1 } } }, true);
            return new CalculationGlobals(Day.AddDays(-10), new ConcurrentDictionary<string, double>(),
                new Dictionary<int, CalculationFormWithRelationsCargo> { { SchemeNr, Scheme() } },
                Single(new BreakRestrictionsCargo()),
                new Dictionary<int, AbsenceCalculationCargo> { { 0, new AbsenceCalculationCargo() } },
                absenceCodes,
                categories,
                new Dictionary<int, KalenderCargo>(),
                new Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>>(),
                new Dictionary<DateTime, YearCalendarCargo>(),
                new Dictionary<int, OvertidsKodeCargo> { { -1, new OvertidsKodeCargo { OvertidskodeNr = -1 } } },
                new Dictionary<wtSystemNokkelEnum, WtSystemCargo>(),
                new GeneriskIdOgCargoListe<int, LonnsgruppeCargo>(new Dictionary<int, LonnsgruppeCargo> { { WageGroupNr, new LonnsgruppeCargo { LonnsgruppeNr = WageGroupNr } } }, true),
                Single(new MinMaksCargo()),
                Single(new RoundingOffCargo()),
                Single(new FlextimeCalculationCargo()),
                new Dictionary<int, AbsenceCalculationCargo> { { 0, new AbsenceCalculationCargo() } },
                new GeneriskIdOgCargoListe<string, DelerCargo>(),
                new GeneriskIdOgCargoListe<int, OtRuleCargo>(),
                new List<OtGeneralRuleCargo>(),
                new GeneriskIdOgCargoListe<long, OtDayTypeCargo>(),
                new GeneriskIdOgCargoListe<long, OtRuleZoneCargo>(),
                new Dictionary<int, List<SumKategoriCargo>>(),
                new Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo>(),
                new Dictionary<int, List<ReducedExtraCargo>>(),
                new List<PeriodeCargo>(),
                new List<DivergingCycleCargo>(),
                new Dictionary<int, List<BalanceRoundingOffCargo>>(),
                new GeneriskIdOgCargoListe<int, FirmaCargo>(),
                new List<int>(), new List<int>());
        }

        /// <summary>One day per out-stamp hour, each worked from 08:00 (0: no stamps); a day listed in withoutScheme has no scheme.</summary>
        private static PositionData Position(int[] outHours, params int[] withoutScheme)
        {
            var position = new EmployeePositionCargoWithRelations { PositionId = PositionId, EmployeeId = 5, StartDate = Day.AddYears(-1) };
            position.DefaultJobSelectionStatus = AnsattFastJobbStatusEnum.IngenProduksjonsBeregning;
            position.AnsattLonnsgruppeList.Add(new Triple<long, int, DateTime>(PositionId, WageGroupNr, Day.AddYears(-1)));

            var registrations = new Dictionary<DateTime, List<RegistreringCargo>>();
            var days = new Dictionary<DateTime, AnsattDatoCargo>();
            for (var i = 0; i < outHours.Length; i++)
            {
                var date = Day.AddDays(i);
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

        private static int Overtime(CalculationResults results)
        {
            return results.DagligResultat.Where(x => x.JobbNr == 0 && x.KategoriNr == 11).Sum(x => x.DagligResultatResultatMin);
        }

        [Fact]
        public void EachDayFromTheFromDateGivesOneResultInOrder()
        {
            var positionData = Position(new[] { 16, 0, 18 });

            var cargo = CalculationManager.CalculateDays(Globals(), positionData, Day, Day.AddDays(2));

            var days = new[] { Day, Day.AddDays(1), Day.AddDays(2) };
            Assert.Equal(days, cargo.CalculationResultsMap.Keys);
            Assert.Equal(days, cargo.CalculationResultsMap.Values.Select(x => x.Date));
            Assert.All(cargo.CalculationResultsMap, day => Assert.All(day.Value.DagligResultat, row => Assert.Equal(day.Key, row.Dato)));
            Assert.Equal(days, cargo.CalculationTimer.Select(x => x.Key));
            Assert.Equal(Day.AddDays(2), cargo.CalculationDate);
            Assert.Equal(120, Overtime(cargo.CalculationResultsMap[Day.AddDays(2)]));
            // The following days read each day's results back from the position data.
            Assert.Equal(days, positionData.DagligResultatListe.Keys.OrderBy(x => x));
        }

        [Fact]
        public void DayWithoutSchemeStopsTheLoop()
        {
            var cargo = CalculationManager.CalculateDays(Globals(), Position(new[] { 16, 0, 16 }, 1), Day, Day.AddDays(2));

            Assert.Equal(new[] { Day }, cargo.CalculationResultsMap.Keys);
            Assert.True(cargo.AbortedDueToMissingScheme);
            Assert.Equal(Day.AddDays(1), cargo.MissingSchemeDate);
        }
    }
}
