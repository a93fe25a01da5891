/*
 * Tests of the daily calculator, which turns one day's stamps, scheme and rules into result
 * minutes per category. Each test builds globals with two day schemes, one wage group, absence
 * codes, overtime code -1 and categories, and a position with stamps and scheduled days. It then
 * runs CalculateDay for a single date and adds up the result minutes of each category it checks.
 * Globals returns a new object on each call, so a test may change its overtime rules, extras,
 * absence codes or year calendar before it builds the calculator. The last test drives Agp on its
 * own with a sequence of sick and working days.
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
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.Calculator
{
    public class CalculatorTests
    {
        /// <summary>
        /// Used as the position id, on every stamp and as AnsattNr of each scheduled day; internal,
        /// so code outside this class can reuse it.
        /// </summary>
        internal const long PositionId = 50;
        /// <summary>
        /// Scheme 1 is 08:00 to 16:00 with a day length of 8 hours.
        /// </summary>
        internal const int SchemeNr = 1;
        /// <summary>
        /// Scheme 2 is 07:00 to 15:00 with a 7.5 hour day length and a break zone.
        /// </summary>
        private const int BreakSchemeNr = 2;
        /// <summary>
        /// Absence code 2 is set up in the globals with category 30, which the sick-leave tests
        /// read.
        /// </summary>
        private const int SickCode = 2, SickCategory = 30;
        internal const int WageGroupNr = 1;
        /// <summary>
        /// 5 March 2024 is a Tuesday, which is why the extras set their Tuesday flag.
        /// </summary>
        internal static readonly DateTime Day = new DateTime(2024, 3, 5);
        /// <summary>
        /// Every clock time in the schemes and rule zones is an offset in hours from this base
        /// date.
        /// </summary>
        private static readonly DateTime Zero = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        /// <summary>
        /// Both ends lie on the same day; breakMinutes is also given as an offset from Zero.
        /// </summary>
        private static CalculationGantTimeCargo Zone(int timeType, int category, double fromHour, double toHour, int breakMinutes = 0)
        {
            return new CalculationGantTimeCargo("zone " + timeType, new CalculationTimeTypesCargo(timeType, "type " + timeType, false, category), category,
                Zero.AddHours(fromHour), Zero.AddHours(toHour), CalculationFormDaysEnum.Today, CalculationFormDaysEnum.Today, Zero, Zero, Zero.AddMinutes(breakMinutes));
        }

        /// <summary>A day scheme: overtime (category 11) before and after the work day, normal time and the absence zone in it; an in more than 4 hours after the last stamp starts a new day.</summary>
        private static CalculationFormWithRelationsCargo Scheme(int nr, int start, int end, double length)
        {
            // The day length and the 4 hour gap are offsets from Zero, like the zone times.
            var form = new BeregningsskjemaCargo(nr, "Day", 0, 0, 0, Zero.AddHours(length), Zero, Zero.AddHours(4), 0, 0, false, Zero, false, "D", 0, false, Zero, 0, "A");
            var scheme = new CalculationFormWithRelationsCargo(form, true);
            scheme.CalculationTimes.Add(Zone(11, 11, 0, start));
            scheme.CalculationTimes.Add(Zone(20, 1, start, end));
            scheme.CalculationTimes.Add(Zone(11, 11, end, 24));
            scheme.CalculationTimes.Add(Zone(100, 0, start, end));
            return scheme;
        }

        /// <summary>07-15 of 7.5 hours, with a half-hour break zone at 11:00.</summary>
        private static CalculationFormWithRelationsCargo SchemeWithBreak()
        {
            // 07:00 to 15:00 is 8 hours; less the half-hour break, it gives the 7.5 hour length.
            var scheme = Scheme(BreakSchemeNr, 7, 15, 7.5);
            // The break zone runs 11:00 to 11:30 and carries 30 break minutes.
            scheme.CalculationTimes.Add(Zone(120, 0, 11, 11.5, 30));
            return scheme;
        }

        /// <summary>The scheme's rules are numbered 0: one default rule of each kind.</summary>
        private static GeneriskIdOgCargoListe<int, T> Single<T>(T rule) where T : IPersistable
        {
            // The only key is 0, so anything that looks up rule 0 finds this default object.
            return new GeneriskIdOgCargoListe<int, T>(new Dictionary<int, T> { { 0, rule } }, true);
        }

        private static KategoriListe Categories()
        {
            var categories = new KategoriListe();
            // Each category that the tests read (1, 11, 12, 30 and 1002) has an entry.
            foreach (var nr in new[] { 1, 2, 11, 12, SickCategory, 67, 1002 })
            {
                categories.Add(nr, new KategoriCargo(nr, "category " + nr, 0, true, 0, true, "K" + nr, false, ""));
            }
            return categories;
        }

        internal static CalculationGlobals Globals()
        {
            // The key -1 matches the overtime code that Stamp puts on every registration.
            var overtimeCodes = new Dictionary<int, OvertidsKodeCargo> { { -1, new OvertidsKodeCargo { OvertidskodeNr = -1 } } };
            // Code 1 updates normal time, overtime, flextime and extras and is the one the
            // day-of-hire test uses; SickCode puts its time in category 30.
            var absenceCodes = new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(new Dictionary<int, FravaerskodeCargo> { { 0, new FravaerskodeCargo { FravaerskodeNr = 0 } }, { 1, new FravaerskodeCargo { FravaerskodeNr = 1, OppdaterNormaltid = 1, OppdaterOvertid = 1, OppdaterFleks = 1, OppdaterTillegg = 1 } },
                { SickCode, new FravaerskodeCargo { FravaerskodeNr = SickCode, KategoriNr = SickCategory } } }, true);
            var wageGroups = new GeneriskIdOgCargoListe<int, LonnsgruppeCargo>(new Dictionary<int, LonnsgruppeCargo> { { WageGroupNr, new LonnsgruppeCargo { LonnsgruppeNr = WageGroupNr } } }, true);
            // Schemes are keyed by number; most rule collections are empty or hold a single
            // default rule.
            return new CalculationGlobals(Day.AddDays(-10), new ConcurrentDictionary<string, double>(),
                new Dictionary<int, CalculationFormWithRelationsCargo> { { SchemeNr, Scheme(SchemeNr, 8, 16, 8) }, { BreakSchemeNr, SchemeWithBreak() } },
                Single(new BreakRestrictionsCargo()),
                new Dictionary<int, AbsenceCalculationCargo> { { 0, new AbsenceCalculationCargo() } },
                absenceCodes,
                Categories(),
                new Dictionary<int, KalenderCargo>(),
                new Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>>(),
                new Dictionary<DateTime, YearCalendarCargo>(),
                overtimeCodes,
                new Dictionary<wtSystemNokkelEnum, WtSystemCargo>(),
                wageGroups,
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

        /// <summary>
        /// An in stamp when isIn is true; otherwise an absence out stamp when a code is given, or a
        /// plain out stamp.
        /// </summary>
        private static RegistreringCargo Stamp(DateTime time, bool isIn, int absenceCode = 0)
        {
            var stamp = isIn ? (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(PositionId, time, "T1", null, isOnlineRegistration: false)
                : absenceCode != 0 ? (RegistreringCargo)RegistreringCargo.CreateFravaerUtRegistrering(PositionId, time, "T1", null, absenceCode, "", false)
                : (RegistreringCargo)RegistreringCargo.CreateUtRegistrering(PositionId, time, "T1", null, false);
            // Every stamp carries overtime code -1, the only overtime code in the globals.
            stamp.RegistrationOvertimeCode = -1;
            return stamp;
        }

        private static PositionData Position(bool withScheme, params (int Hour, int Minute, bool In)[] stamps)
        {
            // Hours and minutes are taken from Day; withScheme false leaves no scheduled day at
            // all.
            return Position(SchemeNr, withScheme ? new[] { Day } : new DateTime[0], stamps.Select(x => Stamp(Day.AddHours(x.Hour).AddMinutes(x.Minute), x.In)).ToArray());
        }

        /// <summary>A position with the scheme on the given days and the stamps on their own dates.</summary>
        private static PositionData Position(int scheme, DateTime[] scheduledDays, params RegistreringCargo[] stamps)
        {
            // The position starts a year before Day, so every test date lies after the start.
            var position = new EmployeePositionCargoWithRelations { PositionId = PositionId, EmployeeId = 5, StartDate = Day.AddYears(-1) };
            position.DefaultJobSelectionStatus = AnsattFastJobbStatusEnum.IngenProduksjonsBeregning;
            // The wage group applies from a year before; the day-of-hire test moves that date to
            // Day.
            position.AnsattLonnsgruppeList.Add(new Triple<long, int, DateTime>(PositionId, WageGroupNr, Day.AddYears(-1)));

            // Each scheduled day gets the same scheme number in both MSkjema and PSkjema.
            var days = scheduledDays.ToDictionary(x => x, x => new AnsattDatoCargo { AnsattNr = PositionId, Dato = x, MSkjema = scheme, PSkjema = scheme });

            var employee = new EmployeeCargo { EmployeeId = 5 };
            employee.AllPositions.Add(position);
            // Stamps are grouped by their own date, so a stamp on another date never lands under
            // Day.
            return new PositionData(position,
                stamps.GroupBy(x => x.RegistrationDateAndTime.Date).ToDictionary(x => x.Key, x => x.ToList()),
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

        private static int Minutes(CalculationResults results, int category)
        {
            // Only rows for job 0 in the given category are added up.
            return results.DagligResultat.Where(x => x.JobbNr == 0 && x.KategoriNr == category).Sum(x => x.DagligResultatResultatMin);
        }

        [Fact]
        public void DayWithInAndOutGivesNormalTimeAndOvertimeBeyondTheDayLength()
        {
            var results = new global::Calculator.Calculator(Globals(), Position(true, (8, 0, true), (17, 30, false)), Day).CalculateDay(Day);

            Assert.False(results.AbortedDueToMissingScheme);
            // 08:00 to 16:00 within the 8 hour scheme gives 480 normal minutes.
            Assert.Equal(8 * 60, Minutes(results, 1));
            // 16:00 to 17:30 falls in the overtime zone after the work day: 90 minutes.
            Assert.Equal(90, Minutes(results, 11));
        }

        [Fact]
        public void DayWithoutSchemeIsAbortedDueToMissingScheme()
        {
            var results = new global::Calculator.Calculator(Globals(), Position(false, (8, 0, true), (16, 0, false)), Day).CalculateDay(Day);

            // With no scheduled day the calculation stops and no result rows are produced.
            Assert.True(results.AbortedDueToMissingScheme);
            Assert.Empty(results.DagligResultat);
        }

        [Fact]
        public void DayOfHireWithAnAbsenteeismCodeIsCalculated()
        {
            // The wage group starts on the day and carries an absenteeism code: in 08:00, out 16:00.
            var globals = Globals();
            // The wage group gets absence code 1 as its absenteeism code.
            globals.LonnsgruppeListe[WageGroupNr].FravaerskodeNrSkoft = 1;
            var position = Position(true, (8, 0, true), (16, 0, false));
            // The wage group now starts on the day being calculated.
            position.Position.AnsattLonnsgruppeList[0].Third = Day;

            var results = new global::Calculator.Calculator(globals, position, Day).CalculateDay(Day);

            Assert.Equal(8 * 60, Minutes(results, 1));
        }

        [Fact]
        public void DayBeforeAScheduledDayKeepsItsStamps()
        {
            // Monday in 07:00, out 15:30, with Tuesday scheduled too: the same as the day alone.
            var monday = Day.AddDays(-1);
            // Monday and Tuesday are both scheduled on the break scheme, but only Monday has
            // stamps.
            var position = Position(BreakSchemeNr, new[] { monday, Day }, Stamp(monday.AddHours(7), true), Stamp(monday.AddHours(15.5), false));

            var results = new global::Calculator.Calculator(Globals(), position, monday).CalculateDay(monday);

            // 07:00 to 15:00 is 480 minutes, less the 30 minute break: 450.
            Assert.Equal(450, Minutes(results, 1));
            // 15:00 to 15:30 lies after the work day: 30 minutes of overtime.
            Assert.Equal(30, Minutes(results, 11));
        }

        [Fact]
        public void SickLeaveBetweenTwoWorkPairsCountsEachSchemeRowOnce()
        {
            // Wednesday in 07:05, out sick 11:00, in 13:00, out 15:30: 505 minutes less the half-hour break.
            var wednesday = Day.AddDays(1);
            var position = Position(BreakSchemeNr, new[] { wednesday }, Stamp(wednesday.AddHours(7).AddMinutes(5), true),
                Stamp(wednesday.AddHours(11), false, SickCode), Stamp(wednesday.AddHours(13), true), Stamp(wednesday.AddHours(15.5), false));

            var results = new global::Calculator.Calculator(Globals(), position, wednesday).CalculateDay(wednesday);

            // Work pairs 07:05 to 11:00 (235) and 13:00 to 15:00 (120) give 355.
            Assert.Equal(355, Minutes(results, 1));
            // The sick gap 11:00 to 13:00 is 120 minutes, less the 30 minute break inside it: 90.
            Assert.Equal(90, Minutes(results, SickCategory));
            Assert.Equal(30, Minutes(results, 11));
        }

        [Fact]
        public void OvertimeRuleDayTypeWithoutGeneralRuleLeavesTheDayAsIs()
        {
            // The scheme uses the wage group's overtime rule 3, whose only day type has no general rule.
            var globals = Globals();
            // Scheme 1 switches to the overtime ruleset, and the wage group points at rule set 3.
            globals.BeregningsskjemaListe[SchemeNr].UseOvertimeRuleset = true;
            globals.LonnsgruppeListe[WageGroupNr].OtRegeloppsettNr = 3;
            // The day type is created with 3, the same number as the wage group's rule set, and no
            // general rule is added.
            globals.OtDayTypeList = new GeneriskIdOgCargoListe<long, OtDayTypeCargo>(new Dictionary<long, OtDayTypeCargo> { { 1, new OtDayTypeCargo(1, 3, -1, "day") } }, true);

            var results = new global::Calculator.Calculator(globals, Position(true, (8, 0, true), (17, 30, false)), Day).CalculateDay(Day);

            // Same as with no ruleset: 480 normal and 90 overtime minutes for 08:00 to 17:30.
            Assert.Equal(8 * 60, Minutes(results, 1));
            Assert.Equal(90, Minutes(results, 11));
        }

        [Fact]
        public void ExtraTimeZoneKeepsItsMinutesApartFromALaterZoneOfTheSameKind()
        {
            // Rule zones: overtime from 00:00, extra time (type 25) 16-18, category 12 from 18, type 25 in category 11 again from 20.
            // The part-time code pays the extra time 16-18 as normal time; 20-21 stays overtime. In 08:00, out 21:00.
            var globals = Globals();
            globals.BeregningsskjemaListe[SchemeNr].UseOvertimeRuleset = true;
            globals.LonnsgruppeListe[WageGroupNr].OtRegeloppsettNr = 3;
            // OtDeltid on code -1 is what pays the 16:00 to 18:00 extra time as normal time.
            globals.OvertidskodeListe[-1].OtDeltid = 1;
            globals.OtDayTypeList = new GeneriskIdOgCargoListe<long, OtDayTypeCargo>(new Dictionary<long, OtDayTypeCargo> { { 1, new OtDayTypeCargo(1, 3, -1, "day") } }, true);
            globals.OtGeneralRuleList.Add(new OtGeneralRuleCargo(1, 1, true, true, true, true, true, true, true, -1));
            var zones = new[] { new OtRuleZoneCargo(1, 1, Zero, 11, 11, 1), new OtRuleZoneCargo(2, 1, Zero.AddHours(16), 25, 11, 1),
                new OtRuleZoneCargo(3, 1, Zero.AddHours(18), 11, 12, 1), new OtRuleZoneCargo(4, 1, Zero.AddHours(20), 25, 11, 1) };
            // The zones are keyed by their own id.
            globals.OtRuleZoneList = new GeneriskIdOgCargoListe<long, OtRuleZoneCargo>(zones.ToDictionary(x => x.OtRegelSonerId), true);

            var results = new global::Calculator.Calculator(globals, Position(true, (8, 0, true), (21, 0, false)), Day).CalculateDay(Day);

            // 480 normal minutes plus the 120 minutes of 16:00 to 18:00 paid as normal gives 600.
            Assert.Equal(600, Minutes(results, 1));
            // Only 20:00 to 21:00 remains overtime: 60 minutes.
            Assert.Equal(60, Minutes(results, 11));
            // 18:00 to 20:00 falls in the category 12 zone: 120 minutes.
            Assert.Equal(120, Minutes(results, 12));
        }

        [Fact]
        public void FixedAbsenceExtraWithALimitStopsAtTheLimit()
        {
            // A whole day of fixed absence on the 07-15 scheme, with an extra over the day limited to 5 hours:
            // 240 minutes in 07-11, then only the 60 left in 11:30-15.
            var globals = Globals();
            // The sick code now updates extras, so absence time can earn the extra.
            globals.FravaerskodeListe[SickCode].OppdaterTillegg = 1;
            // Extra 1 pays into category 12 from 07:00 to 15:00 on Tuesdays, with BerTillParam2 of
            // 5.
            globals.BeregningsskjemaListe[BreakSchemeNr].CalculationExtras.Add(new CalculationExtraCargo { KategoriNr = 12, BerTillTyperNr = 1, BerTillParam2 = 5,
                BerTillFraKlokke1 = Zero.AddHours(7), BerTillTilKlokke1 = Zero.AddHours(15), BerTillAlle = 1, BerTillTirsdag = 1 });
            // Break scheme on Day with no stamps: the day is covered by the fixed absence alone.
            var position = Position(BreakSchemeNr, new[] { Day });
            // A fixed absence at 100 per cent with the sick code, from Day to Day.
            position.AnsattAvvikListe.Add(new AnsattAvvikCargo(PositionId, SickCode, Day, Day, "A", 100, false, false, false, "", Guid.Empty, default(AbsenceDateType)));

            var results = new global::Calculator.Calculator(globals, position, Day).CalculateDay(Day);

            // The scheme's 7.5 hour day, 450 minutes, shows up in category 1002.
            Assert.Equal(450, Minutes(results, 1002));
            // 240 minutes from 07:00 to 11:00, then 60 from 11:30, stop at the 5 hour limit: 300.
            Assert.Equal(300, Minutes(results, 12));
        }

        [Fact]
        public void ExtraForTheDaysTypeTakesItsOwnLimitNotThatOfAnotherDayType()
        {
            // Day type 2, in 08:00, out 16:00: extra 1 for day type 3 is limited to 1 hour, extra 1 for day type 2 has no limit.
            var globals = Globals();
            // The year calendar entry gives Day the day type the test comment names, 2.
            globals.AarsKalender[Day] = new YearCalendarCargo(Day, 2024, 3, 10, 2, 5, 2, "");
            foreach (var dayType in new[] { 3, 2 })
            {
                globals.BeregningsskjemaListe[SchemeNr].CalculationExtras.Add(new CalculationExtraCargo { KategoriNr = 12, BerTillTyperNr = 1, BerTillDagtype = dayType,
                    BerTillParam2 = dayType == 3 ? 1 : 0, BerTillFraKlokke1 = Zero.AddHours(8), BerTillTilKlokke1 = Zero.AddHours(16), BerTillTirsdag = 1 });
            }

            var results = new global::Calculator.Calculator(globals, Position(true, (8, 0, true), (16, 0, false)), Day).CalculateDay(Day);

            // The full 08:00 to 16:00, 480 minutes, shows the 1 hour limit of day type 3 was not
            // applied.
            Assert.Equal(8 * 60, Minutes(results, 12));
        }

        [Fact]
        public void FixedAbsenceExtraForTheDaysTypeTakesItsOwnLimit()
        {
            // A whole day of fixed absence on the 07-15 scheme on a day of type 2: the extra for day type 3 is limited to 1 hour,
            // the one for day type 2 to 5 hours.
            var globals = Globals();
            globals.FravaerskodeListe[SickCode].OppdaterTillegg = 1;
            globals.AarsKalender[Day] = new YearCalendarCargo(Day, 2024, 3, 10, 2, 5, 2, "");
            foreach (var dayType in new[] { 3, 2 })
            {
                globals.BeregningsskjemaListe[BreakSchemeNr].CalculationExtras.Add(new CalculationExtraCargo { KategoriNr = 12, BerTillTyperNr = 1, BerTillDagtype = dayType,
                    BerTillParam2 = dayType == 3 ? 1 : 5, BerTillFraKlokke1 = Zero.AddHours(7), BerTillTilKlokke1 = Zero.AddHours(15), BerTillTirsdag = 1 });
            }
            var position = Position(BreakSchemeNr, new[] { Day });
            position.AnsattAvvikListe.Add(new AnsattAvvikCargo(PositionId, SickCode, Day, Day, "A", 100, false, false, false, "", Guid.Empty, default(AbsenceDateType)));

            var results = new global::Calculator.Calculator(globals, position, Day).CalculateDay(Day);

            // 300 minutes is the 5 hour limit of day type 2; 60 would have been day type 3's
            // limit.
            Assert.Equal(300, Minutes(results, 12));
        }

        [Fact]
        public void SickDayAfterSixteenWorkingDaysStartsANewPeriodInCategory70()
        {
            // 17 days sick, 16 days at work, then sick again: a new employer period, day 1.
            var agp = new Agp(Day);
            for (var i = 0; i < 17; i++) agp.SickDay();
            for (var i = 0; i < 16; i++) agp.WorkingDay();
            agp.SickDay();

            // The new sick day is numbered 1, the first day of a new period.
            Assert.Equal(1, agp.Days.Last().Agp);
            // The counter's category after this sequence is 70, as the test name states.
            Assert.Equal(70, agp.CurrentCategory);
        }
    }
}
