/*
 * Assigns each report type a fixed number, FravaerRapport being 0 and so the default; the names
 * mix Norwegian and English, and related reports need not sit next to each other.
 */
namespace Calmeria.Cargo
{
    /// <summary>
    /// Explicit, gap-free values 0 to 42; a new report takes 43, and existing numbers must not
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
        /// <summary>
        /// Keeps its number 9 even though its comment marks it as out of use, so every later report
        /// keeps its value.
        /// </summary>
        TilleggRegistreringerRapport = 9, // ikke i bruk i 4.0
        SaldoRapport = 10,
        FerieRapport = 11,
        AmlRapport = 12,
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
        /// The AML reports are spread apart: AmlRapport is 12, this one 23, and
        /// AmlSkiftRapportMedPott 27.
        /// </summary>
        AmlSkiftRapport = 23,
        ResultReportGroups = 24,
        GodkjenningsRapport = 25,
        KostnadstedRapport = 26,
        AmlSkiftRapportMedPott = 27,
        /// <summary>
        /// The grouping and row enums for this report are AbsencePercentReportGroupByEnum and
        /// AbsencePercentReportRowTypeEnum.
        /// </summary>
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
        AvklarteDagerPrDato = 38,
        Projektprislistor = 39,
        Tidkoder = 40,
        TilleggsregistreringMedProsjektnummerRapport = 41,
        Vakanser = 42,
    }
}
