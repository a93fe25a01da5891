using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Access rights. DataContractSerializer writes each member by its name, because the EnumMember
    /// attributes carry no Value. Renaming a member therefore changes the serialized form, and
    /// changing a number changes what a stored integer means. Values are grouped into blocks (1-8,
    /// 10-15, 20-26, 30-37, 40-48, 60-66, 70-81, 90-94, 100-105, 110-114, 120-123, 130, 500 upward,
    /// 10000 upward). Within a block each unnumbered member is the previous value plus one. There
    /// is no member with value 0, so default(TilgangsRettigheter) matches no right.
    /// </summary>
    [Serializable, DataContract()]
    public enum TilgangsRettigheter
    {
        /// <summary>
        /// Value 1 starts the first block. The next seven members take 2 to 8 implicitly, which
        /// matches the numbers written in their summaries.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 1. Kan legge til ny bruker og endre firma på eksisterende bruker. 
        /// </summary>
        BrukeradministrasjonSkriv = 1,

        [EnumMember]
        /// <summary>
        /// 2. Brukeradministrasjon-Les Kan lese lister i systemadministrasjon uten å kunne skrive nye eller endre eksisterende.
        /// </summary>
        BrukeradministrasjonLes,

        [EnumMember]
        /// <summary>
        /// 3. Vedlikehold Kostnadssted. Oppsett, aktiviter og tilgang til aktifiteter.
        /// </summary>
        KostnadsstedSkriv,

        [EnumMember]
        /// <summary>
        /// 4. Vedlikehold Ansatt-Skriv.Kan skrive for valgt avdeling/selvinnlagt
        /// </summary>
        VedlikeholdAnsattSkriv,

        [EnumMember]
        /// <summary>
        /// 5. Vedlikehold System-Skriv. Kalender, helligdager, firma, avdeling, beregningsskjema,
        /// lønnsavdeling, loggliste m.m
        /// </summary>
        VedlikeholdSystemSkriv,

        [EnumMember]
        /// <summary>
        /// 6. Kan importere nye systemdatabaser til tidregnesystemet i produksjon.
        /// </summary>
        DatabasescriptSkriv,

        [EnumMember]
        /// <summary>
        /// 7. Kan eksportere registreringer.
        /// </summary>
        EksportfraWinTidSkriv,

        /// <summary>
        /// This member is implicitly 8. Inserting a member above it would shift this value and
        /// every later implicit one up to the explicit 10.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 8. WisPågang-Avdelings vedlikehold, som kun tilgang ved Terminal.Skrive
        /// </summary>
        VerftSkriv,

        /// <summary>
        /// Explicit 10 restarts numbering after 8, so 9 is unused. The following members run to 15.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 10.Web Terminal - stemplingsbildet
        /// </summary>
        Stemplingsbildet = 10,

        [EnumMember]
        /// <summary>
        /// 11.Web Terminal - resepsjonsmodulen
        /// </summary>
        Resepsjonsmodul,

        [EnumMember]
        /// <summary>
        /// 12.Web Terminal - beregningsfunksjonen
        /// </summary>
        Beregning,

        [EnumMember]
        /// <summary>
        /// 13.Web Terminal - ” Beskjed til terminal”, ” Ukemelding”, ”Kanalmelding” 
        /// </summary>
        Terminalbeskjeder,

        [EnumMember]
        /// <summary>
        /// 14.Webterminal-Arbeidsplan, oversikten
        /// </summary>
        ArbeidsplanWt,

        [EnumMember]
        /// <summary>
        /// 15 Webterminal-Fravaersjekkrapport
        /// </summary>
        FravaerssjekkRapport,

        /// <summary>
        /// Explicit 20. Members 16 to 19 are unused, and this block runs to 26.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 20.Månedsstatistikk-Status per termindato
        /// </summary>
        Monstringsrapport = 20,

        [EnumMember]
        /// <summary>
        /// 21.Alle perioderapporter i systemet
        /// </summary>
        Perioderapport,

        [EnumMember]
        /// <summary>
        /// 22.Lønnsrapporten i systemet
        /// </summary>
        Lonnsrapport,

        [EnumMember]
        /// <summary>
        /// 23.Resultatrapporten med og uten oppsett
        /// </summary>
        Resultatrapport,

        [EnumMember]
        /// <summary>
        /// 24.Fravaersrapporten i systemet
        /// </summary>
        Fravaersrapport,

        [EnumMember]
        /// <summary>
        /// 25.Ferierapporten i systemet
        /// </summary>
        Ferierapport,

        [EnumMember]
        /// <summary>
        /// 26. Oversikt
        /// </summary>
        Oversikt,

        /// <summary>
        /// Explicit 30. This block runs to 37 (ResultatrapportUtenOppsett).
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 30.AML/OT-rapporten(Arbeidsmilj¯loven og overtidsrapport) i systemet
        /// </summary>
        AmlOtRapportWt = 30,

        [EnumMember]
        /// <summary>
        /// 31.Faktisk arbeidstid i systemet
        /// </summary>
        FtoRapportMedAmlOt,

        [EnumMember]
        /// <summary>
        /// 32.Faktisk arbeidstid med prosentmulighet i systemet
        /// </summary>
        FtoRapportMedProsent,

        [EnumMember]
        /// <summary>
        /// 33.Resultatkorreksjoner
        /// </summary>
        Resultatkorreksjon,

        [EnumMember]
        /// <summary>
        /// 34.Stemplings-/Fravaerskorreksjon
        /// </summary>
        Stemplingskorreksjon,

        [EnumMember]
        /// <summary>
        /// 35.Individuelle variable tillegg
        /// </summary>
        VariableTillegg,

        [EnumMember]
        /// <summary>
        /// 36.Kostnadsstedsrapporten,også kalt Utførsrapporten med prosent
        /// </summary>
        Kostnadsstedsrapport,

        [EnumMember]
        /// <summary>
        /// 37.Resultatrapport uten oppsett
        /// </summary>
        ResultatrapportUtenOppsett,

        /// <summary>
        /// Explicit 40. This block runs to 48 (Feilstemplinger).
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 40.Avviksrapport
        /// </summary>
        Avviksrapport = 40,

        [EnumMember]
        /// <summary>
        /// 41.Dagsrapport per ansatt
        /// </summary>
        Dagsrapport,

        [EnumMember]
        /// <summary>
        /// 42.Glemte utstemplinger
        /// </summary>
        GlemteUtstemplinger,

        [EnumMember]
        /// <summary>
        /// 43.Saldoregnskap - Ansatte
        /// </summary>
        SaldoRapport,

        [EnumMember]
        /// <summary>
        /// 44.Register
        /// </summary>
        Inndatarapport,

        [EnumMember]
        /// <summary>
        /// 45.Tilstedeværende/fraværende
        /// </summary>
        TilstedeFravaersliste,

        [EnumMember]
        /// <summary>
        /// 46.Kjernetidsstemplinger
        /// </summary>
        Kjernetidsstemplinger,

        [EnumMember]
        /// <summary>
        /// 47.Tilsendte stemplinger
        /// </summary>
        Loggliste,

        [EnumMember]
        /// <summary>
        /// 48.Feilstemplinger (stemplinger som mangler inn/ut-stemplinger eller ligger utenfor hverandre)
        /// </summary>
        Feilstemplinger,

        /// <summary>
        /// Explicit 60. This block runs to 66 (Sykefravaersstatistikk).
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 60.Fravaersstatistikk
        /// </summary>
        Fravaersstatistikk = 60,

        [EnumMember]
        /// <summary>
        /// 61.Fremtidig planlagt fravaer
        /// </summary>
        FremtidigPlanlagtfravaer,

        [EnumMember]
        /// <summary>
        /// 62.Grunnlag for SSBs sykefraværsstatistikk
        /// </summary>
        GrunnlagForSsbSykefravaersstatistikk,

        [EnumMember]
        /// <summary>
        /// 63.Fraværsprosentrapport
        /// </summary>
        Fravaersprosentrapport,

        [EnumMember]
        /// <summary>
        /// 64.Skriftlig forsakran dag 120
        /// </summary>
        SkriftligForsakranDag120,

        [EnumMember]
        /// <summary>
        /// 65.Forsakrigfskkesaen etter 20 dager
        /// </summary>
        ForsakranskassanEtter20Dager,

        [EnumMember]
        /// <summary>
        /// 66.Sykefravaersstatistikk
        /// </summary>
        Sykefravaersstatistikk,

        /// <summary>
        /// Explicit 70. This block runs to 81 (GrunndatarapportAnsattFrietekster), so it passes 80
        /// with no reset.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 70.Grunndatarapport - Beregningsskjemaer
        /// </summary>
        GrunndatarapportBeregningsskjemaer = 70,

        [EnumMember]
        /// <summary>
        /// 71.Grunndatarapport - Beregningsskjemaer for alle ansatte
        /// </summary>
        GrunndatarapportBeregningsskjemaPrAnsatt,

        [EnumMember]
        /// <summary>
        /// 72.Grunndatarapport - Kalendere
        /// </summary>
        GrunndatarapportKalendere,

        [EnumMember]
        /// <summary>
        /// 73.Kalendertilordningsrapport
        /// </summary>
        GrunndatarapportKalenderTilordning,

        [EnumMember]
        /// <summary>
        /// 74.Grunndatarapport - Helligdager
        /// </summary>
        GrunndatarapportHelligdager,

        [EnumMember]
        /// <summary>
        /// 75.Grunndatarapport - Lønnsarter
        /// </summary>
        GrunndatarapportLonnsarter,

        [EnumMember]
        /// <summary>
        /// 76.Grunndatarapport - Frigrupper
        /// </summary>
        GrunndatarapportFrigrupper,

        [EnumMember]
        /// <summary>
        /// 77.Grunndatarapport - Kategorier
        /// </summary>
        GrunndatarapportKategorier,

        [EnumMember]
        /// <summary>
        /// 78.Grunndatarapport - Fraværskoder
        /// </summary>
        GrunndatarapportFravaerskoder,

        [EnumMember]
        /// <summary>
        /// 79.Grunndatarapport - Overtidskoder
        /// </summary>
        GrunndatarapportOvertidskoder,

        [EnumMember]
        /// <summary>
        /// 80.Grunndatarapport - Ansattdata
        /// </summary>
        GrunndatarapportAnsattdata,

        [EnumMember]
        /// <summary>
        /// 81.GrunndatarapportAnsattdataFrietekster
        /// </summary>
        GrunndatarapportAnsattFrietekster,

        /// <summary>
        /// Explicit 90. This block runs to 94.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 90.Personaldata
        /// </summary>
        Personaldata = 90,

        [EnumMember]
        /// <summary>
        /// 91.Koder og kategorier
        /// </summary>
        KoderOgKategorier,

        [EnumMember]
        /// <summary>
        /// 92.Tilordningsdata
        /// </summary>
        Tilordningsdata,

        [EnumMember]
        /// <summary>
        /// 93.Periodedata
        /// </summary>
        Periodedata,

        [EnumMember]
        /// <summary>
        /// 94.Adgangskontroll
        /// </summary>
        Adgangskontroll,

        /// <summary>
        /// Explicit 100. This block runs to 105.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 100.Regler for beregning av lønn.
        /// </summary>
        Grunnregler = 100,

        [EnumMember]
        /// <summary>
        /// 101.Beregningsskjemaer med avkryssing av funksjonalitet.
        /// </summary>
        Beregningsskjema,

        [EnumMember]
        /// <summary>
        /// 102.Helligdager i egenprofil og oppsett av bakgrunnsfarger
        /// </summary>
        Helligdager,

        [EnumMember]
        /// <summary>
        /// 103.Helligdagsprofiler
        /// </summary>
        Helligdagsprofiler,

        [EnumMember]
        /// <summary>
        /// 104.Kalender
        /// </summary>
        Kalender,

        [EnumMember]
        /// <summary>
        /// 105.Regeloppsett overtid
        /// </summary>
        RegeloppsettOvertid,

        /// <summary>
        /// Explicit 110. This block runs to 114.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 110.Godkjennelse av resultater/stemplinger
        /// </summary>
        GodkjenningAvResultaterStemplinger = 110,

        [EnumMember]
        /// <summary>
        /// 111.Godkjenn periode.
        /// </summary>
        GodkjennPeriode,

        [EnumMember]
        /// <summary>
        /// 112.Godkjenningsrapport.
        /// </summary>
        Godkjenningsrapport,

        [EnumMember]
        /// <summary>
        /// 113.Utførsrapport med godkjenning.
        /// </summary>
        KostnadsstedsrapportMedGodkjenning,

        [EnumMember]
        /// <summary>
        /// 114.Rapport for revisjon.
        /// </summary>
        RapportForRevisjon,

        /// <summary>
        /// Explicit 120. This block runs to 123.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 120.Jobbproduksjonsrapport.
        /// </summary>
        JobbProduksjonsrapport = 120,

        [EnumMember]
        /// <summary>
        /// 121.Jobbstatus
        /// </summary>
        JobbStatus,

        [EnumMember]
        /// <summary>
        /// 122.WinTid terminalstatus/leserstatus.
        /// </summary>
        JobbKontroll,

        [EnumMember]
        /// <summary>
        /// 123.Jobbinformasjon.
        /// </summary>
        JobbInformasjon,

        /// <summary>
        /// Explicit 130. This is a single member before the jump to 500.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 130.Kundespesifikke rapporter
        /// </summary>
        Kundespes = 130,

        /// <summary>
        /// Explicit 500. Numbering from here counts up implicitly, and the later explicit anchors
        /// (566, 581, 582, 593, 596, 600, 605-607, 609) only hold if nothing is inserted or removed
        /// between them.
        /// </summary>
        [EnumMember]
        /// <summary>
        /// 500.Management
        /// </summary>
        Management = 500,

        [EnumMember]
        /// <summary>
        /// 501.Configuration
        /// </summary>
        Configuration,

        [EnumMember]
        /// <summary>
        /// 502.Prosjekt
        /// </summary>
        Prosjekt,

        [EnumMember]
        /// <summary>
        /// 503.Min tid
        /// </summary>
        MinTid,

        [EnumMember]
        /// <summary>
        /// 504.Rapporter
        /// </summary>
        Rapporter,

        [EnumMember]
        /// <summary>
        /// 505.Daglig Oversikt lesetilgang
        /// </summary>
        DagligOversiktLes,

        [EnumMember]
        /// <summary>
        /// 506.Daglig Oversikt skrivetilgang
        /// </summary>
        DagligOversiktSkriv,

        [EnumMember]
        /// <summary>
        /// 507.Arbeidsplan
        /// </summary>
        Arbeidsplan,

        [EnumMember]
        /// <summary>
        /// 508.Overføring av ansatt
        /// </summary>
        Overforing,

        [EnumMember]
        /// <summary>
        /// 509.Produksjon-Definere oppsett
        /// </summary>
        ConfigurationTilgangDefinereOppsett,

        [EnumMember]
        /// <summary>
        /// 510.Produksjon-Velge oppsett
        /// </summary>
        ConfigurationTilgangVelgeOppsett,

        [EnumMember]
        /// <summary>
        /// 511.Oversikt over nåsituasjonen i organisasjonen
        /// </summary>
        ManagementStatus,

        [EnumMember]
        /// <summary>
        /// 512.Oppfølging (avvik/saldo/overtid/fravær/tilstedeværende/m.m)
        /// </summary>
        ManagementOppfolging,

        [EnumMember]
        /// <summary>
        /// 513.Godkjenningsnemnda
        /// </summary>
        ManagementGodkjenning,

        [EnumMember]
        /// <summary>
        /// 514.Innlaant pa andre enheter
        /// </summary>
        ManagementInnlanteKostnadssted,

        [EnumMember]
        /// <summary>
        /// 515.Utforstatistikk/produktivitetsvisning i sanntid
        /// </summary>
        ManagementResultater,

        [EnumMember]
        /// <summary>
        /// 516.Akkumulerte utførsrapporten
        /// </summary>
        ManagementAkkumulerteResultater,

        [EnumMember]
        /// <summary>
        /// 517.Produksjon-Leserstatus og gjennopprett leser
        /// </summary>
        ManagementVedlikehold,

        [EnumMember]
        /// <summary>
        /// 518.Fraværsplan
        /// </summary>
        ManagementFravaersplan,

        [EnumMember]
        /// <summary>
        /// 519.Fastfravær sykdom
        /// </summary>
        ManagementSykFastFravaer,

        [EnumMember]
        /// <summary>
        /// 520.Daglig oppfølging
        /// </summary>
        ProdukjsonsOppfolging,

        [EnumMember]
        /// <summary>
        /// 521.Endre beregningsskjema
        /// </summary>
        ChangeCalculationSchemes,

        [EnumMember]
        /// <summary>
        /// 522.Oppsett av ansatte spesifikke regler i prosess og team
        /// </summary>
        OppsettKoblingProsessTeam,

        [EnumMember]
        /// <summary>
        /// 523.Koblinger prosess og team
        /// </summary>
        KoblingProsessTeam,

        /// <summary>
        /// Implicitly 524, which follows KoblingProsessTeam at 523. Members without summaries
        /// continue the count from here.
        /// </summary>
        [EnumMember]//alle som registrerer egen tid
        PersonellAlleSomRegistrererEgenTid,
        [EnumMember]
        PersonellAdministrativeSomIkkeRegistrererEgenTid,
        [EnumMember]
        PersonellAlleSomRegistrererEgenTidLes,
        [EnumMember]
        OrganisasjonFirma,
        [EnumMember]
        OrganisasjonAvdeling,
        [EnumMember]
        OrganisasjonLonnsgruppe,
        [EnumMember]
        SysteminstillingerOppsettavmenytilganger,
        [EnumMember]
        SysteminnstillingerFravaerskoder,
        [EnumMember]
        KoderegistreFavaerskoder,
        [EnumMember]
        ImportEksport,
        [EnumMember]
        KoderegistreVariableTillegg,
        [EnumMember]
        KoderegistreOvertidsKoder,
        [EnumMember]
        KoderegistreKategorier,
        [EnumMember]//Oppmøtekoder
        KoderegisterOppmoteKoder,
        /// <summary>
        /// Implicitly 538. This right covers deleting time data.
        /// </summary>
        [EnumMember]
        DeleteTimeData,
        [EnumMember]
        DeleteEmployees,
        [EnumMember]
        MinMaxOvertime,
        [EnumMember]
        RoundingOff,
        [EnumMember]
        FerieOverforing,
        [EnumMember]
        HolidayProfiles,
        [EnumMember]
        PauseRegler,
        [EnumMember]
        DefinerePersonellopplysninger,
        [EnumMember]
        Holidays,
        [EnumMember]
        Calculation,
        [EnumMember]
        CalculationExtras,
        [EnumMember]
        SchedulerConfiguration,
        [EnumMember]
        ManualImport,
        [EnumMember]
        ManualExport,
        [EnumMember]
        ExportConfiguration,
        [EnumMember]
        ViewLog,
        [EnumMember]
        Onlinereplydefinition,
        [EnumMember]
        Passwordrules,
        [EnumMember]
        OvertidsReglement,
        [EnumMember]
        RulesforSickLeave,
        [EnumMember]
        CostCenterDefinition,
        [EnumMember]
        JobMaintenanceRead,
        [EnumMember]
        JobMaintenanceWrite,
        [EnumMember]
        RegistrationStringDefinition,
        [EnumMember]
        Wagetype,
        [EnumMember]
        GeneratePeriods,
        [EnumMember]
        Calculationrules,
        [EnumMember]
        Systemdata,
        /// <summary>
        /// Explicit 566 agrees with the implicit count. Systemdata is 565, so the anchor confirms
        /// no member was lost or added above it.
        /// </summary>
        [EnumMember]
        Productiondefinition = 566,
        /// <summary>
        /// Continues from 567. The count runs implicitly through
        /// PersonellAlleSomRegistrererEgenTidAnsatte at 580.
        /// </summary>
        [EnumMember]
        WintidScheduler,
        [EnumMember]
        DataCollectionStatus,
        [EnumMember]
        WintidSchedulerStatus,
        [EnumMember]
        JobReport,
        [EnumMember]
        Calender,
        [EnumMember]
        MoveJobs,
        [EnumMember]
        DeleteJobs,
        [EnumMember]
        BalanceRoundingOff,
        [EnumMember]
        EmployeeCalenderCalculation,
        [EnumMember]
        CalenderSeries,
        [EnumMember]
        SchemaSeries,
        [EnumMember]
        TelephoneCodesDefinition,
        [EnumMember]
        StillingsKategori,
        [EnumMember]
        PersonellAlleSomRegistrererEgenTidAnsatte,
        /// <summary>
        /// Explicit 581 agrees with the implicit count, since the previous member is 580.
        /// </summary>
        [EnumMember]
        PersonellKunneTildeleAlleAnsatte = 581,
        /// <summary>
        /// Explicit 582. It follows 581 directly.
        /// </summary>
        [EnumMember]
        SystemsettingsChangeownerandchangeallsetups = 582,
        /// <summary>
        /// Implicitly 583. The count continues to ProsjektJobb at 592.
        /// </summary>
        [EnumMember]
        StartPage,
        [EnumMember]
        MPSExportSetup,
        [EnumMember]
        TerminalBalanceTexts,
        [EnumMember]
        Fravaer,
        [EnumMember]
        Resultater,
        [EnumMember]
        Registration,
        [EnumMember]
        Tillegg,
        [EnumMember]
        Grunndata,
        [EnumMember]
        Trendrapporter,
        [EnumMember]
        ProsjektJobb,
        /// <summary>
        /// Explicit 593 agrees with the implicit count after ProsjektJobb at 592.
        /// </summary>
        [EnumMember]
        SickLeaveFollowUp = 593,
        /// <summary>
        /// Implicitly 594.
        /// </summary>
        [EnumMember]
        ManagementAnsattLogg,
        /// <summary>
        /// Explicit 596, so 595 has no member.
        /// </summary>
        [EnumMember]
        OrganisasjonGroups = 596,
        /// <summary>
        /// Implicitly 597.
        /// </summary>
        [EnumMember]
        ActivityStatistics,
        /// <summary>
        /// Explicit 600, so 598 and 599 are unused. The two members after this one take 601 and
        /// 602.
        /// </summary>
        [EnumMember]
        //SE alle utlegg (endre SE alle overføringer)
        SeAlleExportUtlegg = 600,
        [EnumMember]
        //Fraværsoversikt
        AbsenceOverview,
        [EnumMember]
        ResetExportResults,
        /// <summary>
        /// Implicitly 603. The explicit 605 that follows leaves 604 unused.
        /// </summary>
        [EnumMember]
        CostCenterReport,
        [EnumMember]
        RequestedPlannedAbsence = 605,
        [EnumMember]
        CategoryAndAbsenceWarnings = 606,
        /// <summary>
        /// Explicit 607. ShiftPlanAssignments is explicitly 609, so 608 is unused.
        /// </summary>
        [EnumMember]
        ShiftPlan = 607,
        [EnumMember]
        ShiftPlanAssignments = 609,

        //Endret pga at jar fil er brukt av kundemoduler på samme tilgangsrettighet
        [EnumMember]
        AddReports = 10000,

        /// <summary>
        /// From 10000 onward every member carries an explicit value. Reordering lines here cannot
        /// shift numbers, but two members must never share a value.
        /// </summary>
        [EnumMember]
        YearlyAbsenceOverview = 10001,

        [EnumMember]
        MyWorkSchedule = 10002,

        [EnumMember]
        AboutMinWinTid = 10003,

        [EnumMember]
        Help = 10004,

        [EnumMember]
        StaffingOverview = 10005,

        [EnumMember]
        DeleteUser = 10006,

        [EnumMember]
        GDPRReport = 10007,

        [EnumMember]
        MyPage = 10008,

        [EnumMember]
        SubstituteSelection = 10009,

        [EnumMember]
        AbsenceImport = 10010,

        [EnumMember]
        ProjectAllocationsMaintenance = 10011,

        [EnumMember]
        CountryCodes = 10012,

        [EnumMember]
        AbsencePlanGroups = 10013,

        [EnumMember]
        DeadlineSetups = 10014,

        [EnumMember]
        EmployeeStatusSetup = 10015,

        [EnumMember]
        StatusOverview = 10016,

        [EnumMember]
        EmployeeInformation = 10017,

        [EnumMember]
        AMLOverview = 10018,

        [EnumMember]
        ProjectApproval = 10019,

        [EnumMember]
        AuditLog = 10020,

        [EnumMember]
        ManageOwnerlessData = 10021,

        [EnumMember]
        AbsenceReport = 10022,

        [EnumMember]
        AbsenceReportDetailed = 10023,

        [EnumMember]
        HolidayReport = 10024,

        [EnumMember]
        AbsenceStatisticsReport = 10025,

        [EnumMember]
        AbsenceStatisticsSSBReport = 10026,

        [EnumMember]
        AbsencePercentReport = 10027,

        [EnumMember]
        OvertimeWithDescriptionReport = 10028,

        [EnumMember]
        ResultsReport = 10029,

        [EnumMember]
        ResultsPerDayReport = 10030,

        [EnumMember]
        ResultsGroupedReport = 10031,

        [EnumMember]
        WEAReport = 10032,

        [EnumMember]
        ResultCorrectionReport = 10033,

        [EnumMember]
        RevisionReport = 10034,

        [EnumMember]
        SalaryReport = 10035,

        [EnumMember]
        AttendanceReport = 10036,

        [EnumMember]
        ApprovalReport = 10037,

        [EnumMember]
        ResultReportForSelectedCategories = 10038,

        [EnumMember]
        RegistrationCorrectionsReport = 10039,

        [EnumMember]
        InDataReport = 10040,

        [EnumMember]
        CoreTimeRegistrationsReport = 10041,

        [EnumMember]
        RegistrationStatusReport = 10042,

        [EnumMember]
        ExtrasWithDescriptionReport = 10043,

        [EnumMember]
        ExtrasReport = 10044,

        [EnumMember]
        EmployeeTimePerProjectReport = 10045,

        [EnumMember]
        ProjectStatusReport = 10046,

        [EnumMember]
        HoursPerProjectReport = 10047,

        [EnumMember]
        AuthorizationReport = 10048,

        [EnumMember]
        DepartmentAssignedUsersReport = 10049,

        [EnumMember]
        EmployeeInformationReport = 10050,

        [EnumMember]
        SelfDefinedReports = 10051,

        [EnumMember]
        BalanceReport = 10052,

        [EnumMember]
        FailedTransactionsOverview = 10053,

        [EnumMember]
        PositionControlReport = 10054,

        /// <summary>
        /// Explicit 10055. The next member is 10058, so 10056 and 10057 have no member.
        /// </summary>
        [EnumMember]
        Dashboard = 10055,
        
        [EnumMember]
        DashboardCreateEditSetups = 10058,
        
        [EnumMember]
        ContingencyZoneSetup = 10059,

        [EnumMember]
        ContingencyOverview = 10060,

        [EnumMember]
        ContingencyRoles = 10061,

        [EnumMember]
        ShiftTypes = 10062,

        [EnumMember]
        WorkScheduleTemplates = 10063,

        [EnumMember]
        WorkScheduleOverview = 10064,

        [EnumMember]
        Locations = 10065,

        /// <summary>
        /// Kompetanseset
        /// </summary>
        [EnumMember]
        SkillSets = 10066,
        /// <summary>
        /// Explicit 10067. From 10058 up to the final 10071 the values are contiguous.
        /// </summary>
        [EnumMember]
        VacationTransferRequests = 10067,
        [EnumMember]
        AuditLogKunTildelteAnsatte = 10068,
        [EnumMember]
        EmployeeSickChildRuleOverviewReport = 10069,
        [EnumMember]
        HolidaySetup = 10070,

        [EnumMember]
        VersionHistory = 10071,

        /// <summary>
        /// Rights the callers name that no stored function number carries. The stored functions
        /// end at 10071, and self-defined functions are numbered above the highest one (20000, which
        /// the function listing leaves out), so 10072 to 10134 stay free for these.
        /// </summary>
        [EnumMember]
        AbsenceApproval = 10072,
        [EnumMember]
        Ansatt_AccessToAbsenceLists = 10074,
        [EnumMember]
        ArbeidsforholdOgArbeidsgivere_MappeForMeldingStempling = 10079,
        [EnumMember]
        FirmabevisningOsloNorge = 10083,
        [EnumMember]
        FirmabevisningOsloNorge_Konfigurering = 10084,
        [EnumMember]
        Generell_AppRapporter = 10085,
        [EnumMember]
        Generell_EgneProduksjonsKoder = 10086,
        [EnumMember]
        Generell_EpostRapport = 10089,
        [EnumMember]
        Generell_FagbrevEllerLedsager = 10090,
        [EnumMember]
        Generell_Historikk = 10091,
        [EnumMember]
        Generell_LeveringsStatus = 10093,
        [EnumMember]
        Generell_Maskinist_Naeringslivsregisteret_M_Intern_ETL = 10094,
        [EnumMember]
        Generell_OppgaveKategorykoder = 10095,
        [EnumMember]
        Generell_Poster = 10096,
        [EnumMember]
        Generell_Produksjon = 10097,
        [EnumMember]
        Generell_SkiftIGang = 10099,
        [EnumMember]
        Generell_Stillingsbeskrivelse_AMA = 10100,
        [EnumMember]
        Generell_TaktingskodeKonvertering = 10101,
        [EnumMember]
        Generell_Taktingskoder = 10102,
        [EnumMember]
        Generell_TilknyttBruker = 10103,
        [EnumMember]
        Generell_UtfoerelsesperiodeKoder = 10104,
        [EnumMember]
        Generell_VisEksportLogg = 10105,
        [EnumMember]
        Generell_WebTjenester = 10107,
        [EnumMember]
        InformasjonAnsvarligDeltagerehandling = 10109,
        [EnumMember]
        InformasjonAnsvarligDeltagerehandling_Konfigurerer = 10110,
        [EnumMember]
        ReceiveData = 10116,
        [EnumMember]
        Registrering_Lederavstemming = 10117,
        [EnumMember]
        Registrering_Oppgaveliste = 10118,
        [EnumMember]
        Registrering_Produksjonsliste = 10119,
        [EnumMember]
        Registrering_Sjekkliste = 10120,
        [EnumMember]
        Registrering_Skiftliste = 10121,
        [EnumMember]
        RevisorControl = 10124,
        [EnumMember]
        Staffing_Arbeidsstyrkesegmenter = 10125,
        [EnumMember]
        Staffing_Dekningsgrad = 10126,
        [EnumMember]
        Staffing_Hendelsestyper = 10127,
        [EnumMember]
        Staffing_Kalender = 10128,
        [EnumMember]
        Staffing_Resurskabler = 10129,
        [EnumMember]
        Staffing_Resurstyper = 10130,
        [EnumMember]
        Staffing_WinTidConnect = 10131,
        [EnumMember]
        TilgangAlleLederrapporter = 10132,
        [EnumMember]
        WageSupport = 10133,
        [EnumMember]
        WtWebshoppBlanketter = 10134,
    }
}
