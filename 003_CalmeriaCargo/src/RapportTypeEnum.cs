namespace Calmeria.Cargo
{
    /// <summary>
    /// Explicit, gap-free values 0 to 37; a new report takes 38, and existing numbers must not
    /// shift.
    /// </summary>
    public enum RapportTypeEnum
    {
        FravaerRapport = 0,
        ResultatRapport = 1,
        RegistreringKorreksjonRapport = 2,
        TilleggRegistreringerMedBeskrivelseRapport = 3,
        ResultatPrDatoRapport = 4,
        OvertidMedBegrunnelseRapport = 5,
        ProsjektTimerRapport = 6,
        AnsattProsjektTimerRapport = 7,
        ProsjektStatusrapport = 8,
        TilleggRegistreringerRapport = 9, // ikke i bruk i 4.0
        SaldoRapport = 10,
        FerieRapport = 11,
        AmlRapport = 12,
        /// <summary>
        /// Two absence statistics reports exist: this one at 13 and AbsenceStatisticsReport at 22.
        /// </summary>
        AbsenceStatisticsSSBReport = 13,
        RevisionReport = 14,
        ResultCorrectionsReport = 15,
        EmployeeInformationReport = 16,
        AbsenceReportDetailed = 17,  // Langtidsfravær. Navn som kommer i lista er avr_langtidsrapport
        JobReport = 18,
        SalaryReport = 19,
        AttendanceReport = 20,
        IndataReport = 21,
        AbsenceStatisticsReport = 22,
        /// <summary>
        /// AML reports are spread out: AmlRapport 12, AmlSkiftRapport 23, AmlSkiftRapportMedPott
        /// 27.
        /// </summary>
        AmlSkiftRapport = 23,
        ResultReportGroups = 24,
        GodkjenningsRapport = 25,
        KostnadstedRapport = 26,
        AmlSkiftRapportMedPott = 27,
        AbsencePercentReport = 28,
        CoreTimeRegistrationReport = 29,
        RegistrationStatusReport = 30,
        ResultReportSelectedCategories = 31,
        AuthorizationReport = 32,
        AssignedDepartmentsReport = 33,
        DepartmentsWithAssignedUsersReport = 34,
        GDPRReport = 35,
        PositionControlReport = 36,
        EmployeeSickChildRuleOverviewReport = 37,
        AnsattHarSamtalebehovOverikt = 42,
        AvklarteDagerPrDato = 43,
        DepartmentsAssignedToUsers = 44,
        ExportGDPR = 45,
        ExtrasReport = 46,
        ExtrasReportWithoutDetails = 47,
        Feriesaldorapport = 48,
        Lønnarttabell = 49,
        MinWinTidCoreTimeRegistrationsReport = 50,
        OversiktPonginterval = 52,
        OvertimeReport = 53,
        Projektprislistor = 54,
        Registrations = 55,
        ReportAttendanceValidation = 56,
        ReportEmployeeInformation = 57,
        Result = 58,
        ResultFlex = 59,
        ResultRapportStotting = 60,
        ResultatSjekkListe = 61,
        ResultaterPerDag = 62,
        RevisionControl = 63,
        SelfService = 64,
        Tidkoder = 65,
        TilleggsregistreringMedProsjektnummerRapport = 66,
        Vakanser = 70,
        WEAReport = 71,
    }
}
