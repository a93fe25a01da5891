/*
 * Bundles the start date, a timing map and a set of lookup lists and dictionaries into one
 * serializable object, so they can be passed around together as a single argument. The constructor
 * takes every value by position and stores each reference unchanged in the public property of the
 * same name. Nothing is validated, copied or defaulted, so a null argument leaves that property
 * null. Every setter is public, so any holder of the instance can replace a collection after
 * construction, and all holders of that instance see the change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Kalender;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// Runtime serialization of this object also walks every collection it references, so each
    /// stored element type must itself be serializable for the whole graph to serialize.
    /// </summary>
    [Serializable] 
    public class CalculationGlobals
    {
        /// <summary>
        /// Argument order matters more than the types show: absenceCalculationList and
        /// berFravaerListe share the type Dictionary&lt;int, AbsenceCalculationCargo&gt;, and
        /// selfDeclaredSickLeaveCodes and sickLeaveCodes are both List&lt;int&gt;, so swapping
        /// either pair still compiles and silently fills the wrong property.
        /// </summary>
        public CalculationGlobals(DateTime startDate, 
                                  ConcurrentDictionary<string, double> initializationTimingInMs,
                                  Dictionary<int, CalculationFormWithRelationsCargo> beregningsskjemaListe,
                                  GeneriskIdOgCargoListe<int,BreakRestrictionsCargo> pauseregelListe, 
                                  Dictionary<int,AbsenceCalculationCargo> absenceCalculationList,
                                  GeneriskIdOgCargoListe<int,FravaerskodeCargo> fravaerskodeListe,
                                  KategoriListe kategoriListe,
                                  Dictionary<int,KalenderCargo> kalenderListe,
                                  Dictionary<int,Dictionary<DateTime,List<KalenderDataCargo>>> kalenderData,
                                  Dictionary<DateTime,YearCalendarCargo> aarsKalender,
                                  Dictionary<int,OvertidsKodeCargo> overtidskodeListe, 
                                  Dictionary<wtSystemNokkelEnum,WtSystemCargo> wtSystemListe,
                                  GeneriskIdOgCargoListe<int,LonnsgruppeCargo> lonnsgruppeListe,
                                  GeneriskIdOgCargoListe<int,MinMaksCargo> minmaksListe,
                                  GeneriskIdOgCargoListe<int,RoundingOffCargo> berAvrundingListe,
                                  GeneriskIdOgCargoListe<int,FlextimeCalculationCargo> berFleksitidListe,
                                  Dictionary<int,AbsenceCalculationCargo> berFravaerListe,
                                  GeneriskIdOgCargoListe<string,DelerCargo> delerListe,
                                  GeneriskIdOgCargoListe<int, OtRuleCargo> otRuleList,
                                  List<OtGeneralRuleCargo> otGeneralRuleList, 
                                  GeneriskIdOgCargoListe<long, OtDayTypeCargo> otDayTypeList, 
                                  GeneriskIdOgCargoListe<long, OtRuleZoneCargo> otRuleZoneList, 
                                  Dictionary<int,List<SumKategoriCargo>> sumKategoriList,
                                  Dictionary<EgenmeldingsTypeEnum,AbsenceCheckCargo> fravaerssjekkListe,
                                  Dictionary<int,List<ReducedExtraCargo>> reduserTilleggListe,
                                  List<PeriodeCargo> periodeListe,
                                  List<DivergingCycleCargo> periodeAvvikListe,
                                  Dictionary<int,List<BalanceRoundingOffCargo>> periodeAvrundingListe,
                                  GeneriskIdOgCargoListe<int,FirmaCargo> firmaListe,
                                  List<int> selfDeclaredSickLeaveCodes,
                                  List<int> sickLeaveCodes)

        {
            // Assignments follow a different order from the parameters (beregningsskjemaListe is
            // passed third but stored seventh); each assignment is independent, so the order has
            // no effect.
            StartDate = startDate;
            // The dictionary is stored by reference, so entries added later through this property
            // also appear in the caller's ConcurrentDictionary.
            InitializationTimingInMs = initializationTimingInMs;
            PauseregelListe = pauseregelListe;
            AbsenceCalculationList = absenceCalculationList;
            FravaerskodeListe = fravaerskodeListe;
            KategoriListe = kategoriListe;
            BeregningsskjemaListe = beregningsskjemaListe;
            KalenderListe = kalenderListe;
            KalenderData  = kalenderData;
            AarsKalender = aarsKalender;
            OvertidskodeListe = overtidskodeListe;
            WtSystemListe = wtSystemListe;
            LonnsgruppeListe = lonnsgruppeListe;
            MinmaksListe = minmaksListe;
            BerAvrundingListe = berAvrundingListe;
            BerFleksitidListe = berFleksitidListe;
            BerFravaerListe = berFravaerListe;
            DelerListe = delerListe;
            OtRuleList = otRuleList;
            OtGeneralRuleList = otGeneralRuleList;
            OtDayTypeList = otDayTypeList;
            OtRuleZoneList = otRuleZoneList;
            SumKategoriList = sumKategoriList;
            FravaerssjekkListe = fravaerssjekkListe;
            ReduserTilleggListe = reduserTilleggListe;
            PeriodeListe = periodeListe;
            PeriodeAvvikListe = periodeAvvikListe;
            PeriodeAvrundingListe = periodeAvrundingListe;
            FirmaListe = firmaListe;

            // Both sick-leave code lists are held as the caller's own list instances, so later
            // changes to those lists show through these properties.
            SelfDeclaredSickLeaveCodes = selfDeclaredSickLeaveCodes;
            SickLeaveCodes = sickLeaveCodes;
        }

        public DateTime StartDate { get; set; }
        /// <summary>
        /// ConcurrentDictionary lets several threads add or update entries at once without an
        /// outside lock.
        /// </summary>
        public ConcurrentDictionary<string, double> InitializationTimingInMs { get; set; }
        public GeneriskIdOgCargoListe<int, BreakRestrictionsCargo> PauseregelListe { get; set; }
        public Dictionary<int, AbsenceCalculationCargo> AbsenceCalculationList { get; set; }
        public GeneriskIdOgCargoListe<int, FravaerskodeCargo> FravaerskodeListe { get; set; }
        public KategoriListe KategoriListe { get; set; }
        public Dictionary<int, CalculationFormWithRelationsCargo> BeregningsskjemaListe { get; set; }
        public Dictionary<int, KalenderCargo> KalenderListe { get; set; }
        /// <summary>
        /// This is a two-level lookup: the outer int key selects an inner dictionary, whose
        /// DateTime key selects a list. A missing key at either level makes the indexer throw
        /// KeyNotFoundException, so TryGetValue suits lookups where the key may be absent.
        /// </summary>
        public Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> KalenderData { get; set; }
        public Dictionary<DateTime, YearCalendarCargo> AarsKalender { get; set; }
        public Dictionary<int, OvertidsKodeCargo> OvertidskodeListe { get; set; }
        /// <summary>
        /// Keyed by wtSystemNokkelEnum, so it holds at most one WtSystemCargo per enum value.
        /// </summary>
        public Dictionary<wtSystemNokkelEnum, WtSystemCargo> WtSystemListe { get; set; }
        public GeneriskIdOgCargoListe<int, LonnsgruppeCargo> LonnsgruppeListe { get; set; }
        public GeneriskIdOgCargoListe<int, MinMaksCargo> MinmaksListe { get; set; }
        public GeneriskIdOgCargoListe<int, RoundingOffCargo> BerAvrundingListe { get; set; }
        public GeneriskIdOgCargoListe<int, FlextimeCalculationCargo> BerFleksitidListe { get; set; }
        /// <summary>
        /// Same type as AbsenceCalculationList but a separate property; whether the two reference
        /// the same dictionary depends only on what the caller passed.
        /// </summary>
        public Dictionary<int, AbsenceCalculationCargo> BerFravaerListe { get; set; }
        public GeneriskIdOgCargoListe<string, DelerCargo> DelerListe { get; set; }
        public GeneriskIdOgCargoListe<int, OtRuleCargo> OtRuleList { get; set; }
        public List<OtGeneralRuleCargo> OtGeneralRuleList { get; set; }
        public GeneriskIdOgCargoListe<long, OtDayTypeCargo> OtDayTypeList { get; set; }
        public GeneriskIdOgCargoListe<long, OtRuleZoneCargo> OtRuleZoneList { get; set; }
        public Dictionary<int, List<SumKategoriCargo>> SumKategoriList { get; set; }
        /// <summary>
        /// Holds at most one AbsenceCheckCargo per EgenmeldingsTypeEnum value.
        /// </summary>
        public Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> FravaerssjekkListe { get; set; }
        public Dictionary<int, List<ReducedExtraCargo>> ReduserTilleggListe { get; set; }
        /// <summary>
        /// PeriodeListe and PeriodeAvvikListe are plain lists that must be scanned, while
        /// PeriodeAvrundingListe groups its BalanceRoundingOffCargo entries into one list per int
        /// key.
        /// </summary>
        public List<PeriodeCargo> PeriodeListe { get; set; }
        public List<DivergingCycleCargo> PeriodeAvvikListe { get; set; }
        public Dictionary<int, List<BalanceRoundingOffCargo>> PeriodeAvrundingListe { get; set; }
        public GeneriskIdOgCargoListe<int,FirmaCargo> FirmaListe { get; set; }

        public List<int> SelfDeclaredSickLeaveCodes { get; set; }
        public List<int> SickLeaveCodes { get; set; }
    }
}
