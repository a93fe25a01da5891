/*
 * Gives each entry of the web main menu a fixed integer and a fixed text that
 * DataContractSerializer writes and reads in place of the member name. Single pages use 1 to 153,
 * and menu groups and nodes use 10000 to 10031. The two ranges do not overlap, so among the
 * declared members any value of 10000 or more is a group or node. The enum holds no logic; its
 * numbers and its strings are its whole contract. Many names also appear in TilgangsRettigheter
 * but with other numbers, so a value cannot be moved between the two enums by a cast.
 */
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Main menu entries. The EnumMember Value string, not the member name, is the serialized form.
    /// For example, VacationTransferRequests travels as "MainMenu.VacationRequestTransfers".
    /// Because every member has an explicit number, declaration order does not matter, and some
    /// entries (13, 14, 20) are listed out of numeric order. Numbers 8, 16, 32, 35, 89 and 95 have
    /// no member. No member is 0, so default(WebHovedMenyEnum) matches no entry.
    /// </summary>
    [Serializable, DataContract()]
    public enum WebHovedMenyEnum
    {
        /// <summary>
        /// Renaming the member keeps this wire string. Changing the Value string breaks any reader
        /// that expects the old text.
        /// </summary>
        [EnumMember( Value = "MainMenu.Registration" )]
        Registration = 1,
        /// <summary>
        /// Overview.ToString() gives "Overview", but the serializer writes "MainMenu.Oversikt".
        /// Code that builds or parses the wire text from the member name will not match this entry.
        /// The same is true of every other entry whose Value uses different words than its name.
        /// </summary>
        [EnumMember( Value = "MainMenu.Oversikt" )]
        Overview = 2,
        /// <summary>
        /// Maintenance travels as "MainMenu.Vedlikehold". The wire texts of VedlikeholdRegistrering
        /// and VedlikeholdTillegg below start with the same word, so a prefix match on
        /// "MainMenu.Vedlikehold" hits all three entries.
        /// </summary>
        [EnumMember( Value = "MainMenu.Vedlikehold" )]
        Maintenance = 3,
        /// <summary>
        /// The member is spelled FravaersPlan and the wire text ends in Fravaersplan. They differ
        /// only in the case of the P, so a case-sensitive comparison between the name and the text
        /// fails.
        /// </summary>
        [EnumMember( Value = "MainMenu.Fravaersplan" )]
        FravaersPlan = 4,
        /// <summary>
        /// MyPage is 5 here but 10008 in TilgangsRettigheter. Casting 5 to TilgangsRettigheter
        /// gives VedlikeholdSystemSkriv, an unrelated right. Map between the enums by meaning, not
        /// by number.
        /// </summary>
        [EnumMember( Value = "MainMenu.MinSide" )]
        MyPage = 5,
        /// <summary>
        /// The wire text shortens the name to VedlikeholdReg, and the next entry shortens its name
        /// to VedlikeholdTill. Neither text can be derived from its member name.
        /// </summary>
        [EnumMember( Value = "MainMenu.VedlikeholdReg" )]
        VedlikeholdRegistrering = 6,
        [EnumMember( Value = "MainMenu.VedlikeholdTill" )]
        VedlikeholdTillegg = 7,
        [EnumMember( Value = "MainMenu.Slette" )]
        Slette = 9,
        /// <summary>
        /// ResultaterAkkumulert is written as "MainMenu.Resultater", without the Akkumulert part.
        /// No member here is named Resultater, so reading that text back yields
        /// ResultaterAkkumulert.
        /// </summary>
        [EnumMember( Value = "MainMenu.Resultater" )]
        ResultaterAkkumulert = 10,
        /// <summary>
        /// ActivityAllocation (11) is a single page. GroupEmployeeActivityAllocation (10000) is a
        /// separate member with its own wire text, and it opens the group range.
        /// </summary>
        [EnumMember( Value = "MainMenu.ActivityAllocation" )]
        ActivityAllocation = 11,
        [EnumMember( Value = "MainMenu.ProsjektRapport" )]
        ProsjektRapport = 12,
        /// <summary>
        /// Enum.GetValues sorts by value, not by declaration order. It therefore yields
        /// SickLeaveFollowUp (13) and RequestedPlannedAbsence (14) between ProsjektRapport and this
        /// entry, even though both are declared much further down.
        /// </summary>
        [EnumMember( Value = "MainMenu.SickLeave" )]
        SickLeave = 15,
        [EnumMember( Value = "MainMenu.SummaryApproval" )]
        SummaryApproval = 17,
        [EnumMember( Value = "MainMenu.Reports" )]
        Reports = 18,
        [EnumMember( Value = "MainMenu.Test" )]
        Test = 19,
        [EnumMember( Value = "MainMenu.Statuses" )]
        Statuses = 21,
        [EnumMember( Value = "MainMenu.ShiftPlan" )]
        ShiftPlan = 22,
        [EnumMember( Value = "MainMenu.Personnel" )]
        Personnel = 23,
        [EnumMember( Value = "MainMenu.Locations" )]
        Locations = 24,
        [EnumMember( Value = "MainMenu.ShiftPlanAssignments" )]
        ShiftPlanAssignments = 25,
        [EnumMember( Value = "MainMenu.DailyFollowUp" )]
        DailyFollowUp = 26,
        [EnumMember( Value = "MainMenu.DeviationsRegistering" )]
        DeviationsRegistering = 27,
        [EnumMember( Value = "MainMenu.WorkSchedule" )]
        WorkSchedule = 28,
        [EnumMember( Value = "MainMenu.YearlyAbsenceOverview" )]
        YearlyAbsenceOverview = 29,
        [EnumMember( Value = "MainMenu.ExternalLinks" )]
        ExternalLinks = 30,
        [EnumMember( Value = "MainMenu.StaffingOverview" )]
        StaffingOverview = 31,
        /// <summary>
        /// Explicit 13 sits among the 30s. Any new entry needs a number that is checked against the
        /// whole list, not just the line above.
        /// </summary>
        [EnumMember( Value = "MainMenu.SickLeaveFollowUp" )]
        SickLeaveFollowUp = 13,
        /// <summary>
        /// Explicit 14.
        /// </summary>
        [EnumMember( Value = "MainMenu.RequestedPlannedAbsence" )]
        RequestedPlannedAbsence = 14,
        /// <summary>
        /// Explicit 20. It is declared here but numerically falls between Test (19) and Statuses
        /// (21).
        /// </summary>
        [EnumMember( Value = "MainMenu.CategoryAndAbsenceWarnings" )]
        CategoryAndAbsenceWarnings = 20,
        /// <summary>
        /// This entry resumes the ascending run after StaffingOverview (31). In numeric order, only
        /// the three entries declared just above break the match between source order and value
        /// order.
        /// </summary>
        [EnumMember( Value = "MainMenu.SubstituteSelection" )]
        SubstituteSelection = 33,
        [EnumMember( Value = "MainMenu.AbsenceOverview" )]
        AbsenceOverview = 34,
        [EnumMember( Value = "MainMenu.Firm" )]
        Firm = 36,
        [EnumMember( Value = "MainMenu.Department" )]
        Department = 37,
        [EnumMember( Value = "MainMenu.WageGroup" )]
        WageGroup = 38,
        /// <summary>
        /// Groups (39) is a single page with the wire text "MainMenu.Groups". None of the GroupXxx
        /// entries from 10000 upward shares that text, although they share the word.
        /// </summary>
        [EnumMember( Value = "MainMenu.Groups" )]
        Groups = 39,
        [EnumMember( Value = "MainMenu.PositionType" )]
        PositionType = 40,
        [EnumMember( Value = "MainMenu.ActivityStatistics" )]
        ActivityStatistics = 41,
        [EnumMember( Value = "MainMenu.CostCenterApproval" )]
        CostCenterApproval = 42,
        [EnumMember( Value = "MainMenu.RoundingRules" )]
        RoundingRules = 43,
        [EnumMember( Value = "MainMenu.MinMaxOvertimeLimit" )]
        MinMaxOvertimeLimit = 44,
        [EnumMember( Value = "MainMenu.BreakRules" )]
        BreakRules = 45,
        [EnumMember( Value = "MainMenu.AbsenceCode" )]
        AbsenceCode = 46,
        [EnumMember( Value = "MainMenu.AttendanceCode" )]
        AttendanceCode = 47,
        [EnumMember( Value = "MainMenu.CategoryCode" )]
        CategoryCode = 48,
        [EnumMember( Value = "MainMenu.ExtrasCode" )]
        ExtrasCode = 49,
        [EnumMember( Value = "MainMenu.OvertimeCode" )]
        OvertimeCode = 50,
        [EnumMember( Value = "MainMenu.WageType" )]
        WageType = 51,
        [EnumMember( Value = "MainMenu.DeleteJob" )]
        DeleteJob = 52,
        [EnumMember( Value = "MainMenu.ProductionDefinition" )]
        ProductionDefinition = 53,
        [EnumMember( Value = "MainMenu.MoveJob" )]
        MoveJob = 54,
        [EnumMember( Value = "MainMenu.JobMaintenance" )]
        JobMaintenance = 55,
        [EnumMember( Value = "MainMenu.DefinePersonnelInformation" )]
        DefinePersonnelInformation = 56,
        [EnumMember( Value = "MainMenu.SystemData" )]
        SystemData = 57,
        [EnumMember( Value = "MainMenu.TerminalBalanceTexts" )]
        TerminalBalanceTexts = 58,
        [EnumMember( Value = "MainMenu.TelephoneCodesDefinition" )]
        TelephoneCodesDefinition = 59,
        [EnumMember( Value = "MainMenu.PasswordRules" )]
        PasswordRules = 60,
        [EnumMember( Value = "MainMenu.CalculationRules" )]
        CalculationRules = 61,
        [EnumMember( Value = "MainMenu.Holidays" )]
        Holidays = 62,
        [EnumMember( Value = "MainMenu.WinTidSchedulerSetup" )]
        WinTidSchedulerSetup = 63,
        [EnumMember( Value = "MainMenu.RegistrationStringDefinition" )]
        RegistrationStringDefinition = 64,
        [EnumMember( Value = "MainMenu.OnlineReplyDefinition" )]
        OnlineReplyDefinition = 65,
        [EnumMember( Value = "MainMenu.ProgramSetup" )]
        ProgramSetup = 66,
        /// <summary>
        /// This entry is named ChangeOwnerAndAllSetups here, while TilgangsRettigheter has
        /// SystemsettingsChangeownerandchangeallsetups at 582. Neither the number nor the name
        /// carries over between the two enums.
        /// </summary>
        [EnumMember( Value = "MainMenu.ChangeOwnerAndAllSetups" )]
        ChangeOwnerAndAllSetups = 67,
        [EnumMember( Value = "MainMenu.AbsenceCodeSettings" )]
        AbsenceCodeSettings = 68,
        [EnumMember( Value = "MainMenu.RulesForSickLeave" )]
        RulesForSickLeave = 69,
        [EnumMember( Value = "MainMenu.CostCenterDefinition" )]
        CostCenterDefinition = 70,
        [EnumMember( Value = "MainMenu.SchemaSeries" )]
        SchemaSeries = 71,
        /// <summary>
        /// CalendarSeries is spelled with -ar here, but TilgangsRettigheter has CalenderSeries. A
        /// lookup by name from one enum into the other fails for this entry, and the same holds for
        /// Calendar below and Calender there.
        /// </summary>
        [EnumMember( Value = "MainMenu.CalendarSeries" )]
        CalendarSeries = 72,
        [EnumMember( Value = "MainMenu.WinTidSchedulerStatus" )]
        WinTidSchedulerStatus = 73,
        [EnumMember( Value = "MainMenu.DataCollectionStatus" )]
        DataCollectionStatus = 74,
        [EnumMember( Value = "MainMenu.MenuAccessSetup" )]
        MenuAccessSetup = 75,
        [EnumMember( Value = "MainMenu.AdministrativesNotRegisteringTime" )]
        AdministrativesNotRegisteringTime = 76,
        [EnumMember( Value = "MainMenu.Calculation" )]
        Calculation = 77,
        [EnumMember( Value = "MainMenu.DeleteRegistrationData" )]
        DeleteRegistrationData = 78,
        [EnumMember( Value = "MainMenu.DeleteResignedPersonnel" )]
        DeleteResignedPersonnel = 79,
        [EnumMember( Value = "MainMenu.HolidayTransfer" )]
        HolidayTransfer = 80,
        [EnumMember( Value = "MainMenu.ChangeCalculationSchemes" )]
        ChangeCalculationSchemes = 81,
        [EnumMember( Value = "MainMenu.Extras" )]
        Extras = 82,
        [EnumMember( Value = "MainMenu.OvertimeRule" )]
        OvertimeRule = 83,
        [EnumMember( Value = "MainMenu.CalculationScheme" )]
        CalculationScheme = 84,
        [EnumMember( Value = "MainMenu.HolidayProfiles" )]
        HolidayProfiles = 85,
        [EnumMember( Value = "MainMenu.Calendar" )]
        Calendar = 86,
        [EnumMember( Value = "MainMenu.GeneratePeriods" )]
        GeneratePeriods = 87,
        [EnumMember( Value = "MainMenu.BalanceRoundingOff" )]
        BalanceRoundingOff = 88,
        /// <summary>
        /// Explicit 90. 89 is unused.
        /// </summary>
        [EnumMember( Value = "MainMenu.ExportConfiguration" )]
        ExportConfiguration = 90,
        [EnumMember( Value = "MainMenu.ManualExport" )]
        ManualExport = 91,
        /// <summary>
        /// MPSExport has no member of the same name in TilgangsRettigheter, which names
        /// MPSExportSetup instead. An exact name match between the enums finds nothing for it.
        /// </summary>
        [EnumMember( Value = "MainMenu.MPSExport" )]
        MPSExport = 92,
        [EnumMember( Value = "MainMenu.ManualImport" )]
        ManualImport = 93,
        [EnumMember( Value = "MainMenu.SchedulerConfiguration" )]
        SchedulerConfiguration = 94,
        /// <summary>
        /// Explicit 96. 95 is unused.
        /// </summary>
        [EnumMember( Value = "MainMenu.AboutWinTid" )]
        AboutWinTid = 96,
        /// <summary>
        /// Help (97) is a page and GroupHelp (10002) is a group entry. Their wire texts differ only
        /// by the Group prefix, so each stays a distinct value when read back.
        /// </summary>
        [EnumMember( Value = "MainMenu.Help" )]
        Help = 97,
        [EnumMember( Value = "MainMenu.DeleteUser" )]
        DeleteUser = 98,
        [EnumMember( Value = "MainMenu.GDPRReport" )]
        GDPRReport = 99,
        /// <summary>
        /// AbsenceOverview (34) and AbsenceOverviewViewAll (100) are separate entries whose wire
        /// texts share a prefix. A prefix match on "MainMenu.AbsenceOverview" returns both of them.
        /// </summary>
        [EnumMember( Value = "MainMenu.AbsenceOverviewViewAll" )]
        AbsenceOverviewViewAll = 100,
        [EnumMember( Value = "MainMenu.ProductionFollowUp" )]
        ProductionFollowUp = 101,
        [EnumMember( Value = "MainMenu.Error" )]
        Error = 102,
        [EnumMember( Value = "MainMenu.Template" )]
        Template = 103,
        [EnumMember( Value = "MainMenu.AbsenceImport" )]
        AbsenceImport = 104,
        [EnumMember( Value = "MainMenu.ProjectAllocationsMaintenance" )]
        ProjectAllocationsMaintenance = 105,
        [EnumMember( Value = "MainMenu.EmployeeLog" )]
        EmployeeLog = 106,
        [EnumMember( Value = "MainMenu.CountryCodes" )]
        CountryCodes = 107,
        [EnumMember( Value = "MainMenu.AbsencePlanGroups" )]
        AbsencePlanGroups = 108,
        [EnumMember( Value = "MainMenu.DeadlineSetups" )]
        DeadlineSetups = 109,
        [EnumMember( Value = "MainMenu.EmployeeStatusSetup" )]
        EmployeeStatusSetup = 110,
        [EnumMember( Value = "MainMenu.StatusOverview" )]
        StatusOverview = 111,
        [EnumMember( Value = "MainMenu.EmployeeInformation" )]
        EmployeeInformation = 112,
        [EnumMember( Value = "MainMenu.AMLOverview" )]
        AMLOverview = 113,
        [EnumMember( Value = "MainMenu.ProjectApproval" )]
        ProjectApproval = 114,
        [EnumMember( Value = "MainMenu.AuditLog" )]
        AuditLog = 115,
        [EnumMember( Value = "MainMenu.ManageOwnerlessData" )]
        ManageOwnerlessData = 116,
        [EnumMember( Value = "MainMenu.OvertimeWithDescriptionReport" )]
        OvertimeWithDescriptionReport = 117,
        [EnumMember( Value = "MainMenu.ExtrasWithDescriptionReport" )]
        ExtrasWithDescriptionReport = 118,
        [EnumMember( Value = "MainMenu.AttendanceReport" )]
        AttendanceReport = 119,
        [EnumMember( Value = "MainMenu.FailedTransactionsOverview" )]
        FailedTransactionsOverview = 120,
        /// <summary>
        /// Dashboard is 121 here and 10055 in TilgangsRettigheter. This is one more case where
        /// equal names do not mean equal numbers.
        /// </summary>
        [EnumMember( Value = "MainMenu.Dashboard" )]
        Dashboard = 121,

        [EnumMember( Value = "MainMenu.TeamConnectionSetups" )]
        TeamConnectionSetups = 122,
        [EnumMember( Value = "MainMenu.TeamConnection" )]
        TeamConnection = 123,
        [EnumMember( Value = "MainMenu.ContingencyZoneSetup" )]
        ContingencyZoneSetup = 124,
        [EnumMember( Value = "MainMenu.ContingencyOverview" )]
        ContingencyOverview = 125,
        [EnumMember( Value = "MainMenu.ContingencyRoles" )]
        ContingencyRoles = 126,
        [EnumMember( Value = "MainMenu.ShiftTypes" )]
        ShiftTypes = 127,
        [EnumMember( Value = "MainMenu.WorkScheduleTemplates" )]
        WorkScheduleTemplates = 128,
        [EnumMember( Value = "MainMenu.WorkScheduleOverview" )]
        WorkScheduleOverview = 129,
        [EnumMember( Value = "MainMenu.SkillSets" )]
        SkillSets = 130,
        /// <summary>
        /// The member name and the serialized string use different word orders, so a lookup by name
        /// and a lookup by wire value give different texts.
        /// </summary>
        [EnumMember( Value = "MainMenu.VacationRequestTransfers" )]
        VacationTransferRequests = 131,

        [EnumMember( Value = "MainMenu.EmployeeSickChildRuleOverviewReport" )]
        EmployeeSickChildRuleOverviewReport = 132,
        [EnumMember( Value = "MainMenu.HolidaySetup" )]
        HolidaySetup = 133,

        [EnumMember( Value = "MainMenu.VersionHistory" )]
        VersionHistory = 134,

        /// <summary>
        /// From here to 153, each wire text is "MainMenu." followed by the member name exactly,
        /// with underscores and casing included. For these entries the text can be rebuilt from
        /// ToString().
        /// </summary>
        [EnumMember( Value = "MainMenu.HelseReg" )]
        HelseReg = 135,
        [EnumMember( Value = "MainMenu.Inbox" )]
        Inbox = 136,
        [EnumMember( Value = "MainMenu.RapportNy" )]
        RapportNy = 137,
        [EnumMember( Value = "MainMenu.Report_Absence_ListPerEmployee" )]
        Report_Absence_ListPerEmployee = 138,
        [EnumMember( Value = "MainMenu.Report_Absence_MyData" )]
        Report_Absence_MyData = 139,
        [EnumMember( Value = "MainMenu.Report_AdditionalData" )]
        Report_AdditionalData = 140,
        [EnumMember( Value = "MainMenu.Report_AdditionalData_NonSalary" )]
        Report_AdditionalData_NonSalary = 141,
        [EnumMember( Value = "MainMenu.Report_ApprovalDeviation" )]
        Report_ApprovalDeviation = 142,
        [EnumMember( Value = "MainMenu.Report_Attendance_Statistics" )]
        Report_Attendance_Statistics = 143,
        [EnumMember( Value = "MainMenu.Report_Holiday" )]
        Report_Holiday = 144,
        [EnumMember( Value = "MainMenu.Report_MyData_ReseptionData" )]
        Report_MyData_ReseptionData = 145,
        [EnumMember( Value = "MainMenu.Report_OrdinaryWork" )]
        Report_OrdinaryWork = 146,
        [EnumMember( Value = "MainMenu.Report_Position_Control" )]
        Report_Position_Control = 147,
        [EnumMember( Value = "MainMenu.Report_Projects_RegisteredStatus" )]
        Report_Projects_RegisteredStatus = 148,
        [EnumMember( Value = "MainMenu.Report_RegistrationOverview" )]
        Report_RegistrationOverview = 149,
        [EnumMember( Value = "MainMenu.Report_ResultAbsenceStatistics" )]
        Report_ResultAbsenceStatistics = 150,
        [EnumMember( Value = "MainMenu.Report_ResultCorrection" )]
        Report_ResultCorrection = 151,
        [EnumMember( Value = "MainMenu.Report_Salary" )]
        Report_Salary = 152,
        /// <summary>
        /// At 153 this is the highest single-page value. A new page can take 154 and stay below
        /// 10000. A page numbered 10000 or above would sit among the group entries and collide with
        /// values already taken up to 10031.
        /// </summary>
        [EnumMember( Value = "MainMenu.Staffer_Work_Scheduler_To_Employee_Mode" )]
        Staffer_Work_Scheduler_To_Employee_Mode = 153,

        /// <summary>
        /// Values from 10000 upward are menu group entries, kept apart from the single pages
        /// numbered below 10000.
        /// </summary>
        [EnumMember( Value = "MainMenu.GroupEmployeeActivityAllocation" )]
        GroupEmployeeActivityAllocation = 10000,
        [EnumMember( Value = "MainMenu.GroupEmployeeReports" )]
        GroupEmployeeReports = 10001,
        /// <summary>
        /// GroupHelp takes its own number in the group range. That number is not derived from the
        /// number of the page Help (97), so adding or moving a page never shifts a group value.
        /// </summary>
        [EnumMember( Value = "MainMenu.GroupHelp" )]
        GroupHelp = 10002,
        [EnumMember( Value = "MainMenu.GroupImportExport" )]
        GroupImportExport = 10003,
        [EnumMember( Value = "MainMenu.GroupSystemSettings" )]
        GroupSystemSettings = 10004,
        [EnumMember( Value = "MainMenu.GroupReports" )]
        GroupReports = 10005,
        [EnumMember( Value = "MainMenu.GroupAbsenceReports" )]
        GroupAbsenceReports = 10006,
        [EnumMember( Value = "MainMenu.GroupResultsReports" )]
        GroupResultsReports = 10007,
        [EnumMember( Value = "MainMenu.GroupRegistrationReports" )]
        GroupRegistrationReports = 10008,
        [EnumMember( Value = "MainMenu.GroupExtrasReports" )]
        GroupExtrasReports = 10009,
        [EnumMember( Value = "MainMenu.GroupProjectReports" )]
        GroupProjectReports = 10010,
        [EnumMember( Value = "MainMenu.GroupBaseDataReports" )]
        GroupBaseDataReports = 10011,
        [EnumMember( Value = "MainMenu.GroupGdprReports" )]
        GroupGdprReports = 10012,
        [EnumMember( Value = "MainMenu.GroupActivityProduction" )]
        GroupActivityProduction = 10013,
        [EnumMember( Value = "MainMenu.GroupRegisterCodes" )]
        GroupRegisterCodes = 10014,
        [EnumMember( Value = "MainMenu.GroupWorkingHoursRegulations" )]
        GroupWorkingHoursRegulations = 10015,
        [EnumMember( Value = "MainMenu.GroupFollowUp" )]
        GroupFollowUp = 10016,
        [EnumMember( Value = "MainMenu.GroupOrganisation" )]
        GroupOrganisation = 10017,
        [EnumMember( Value = "MainMenu.GroupPersonalia" )]
        GroupPersonalia = 10018,
        [EnumMember( Value = "MainMenu.GroupPersonaliaTimeRegistration" )]
        GroupPersonaliaTimeRegistration = 10019,
        [EnumMember( Value = "MainMenu.GroupSelfDefinedReports" )]
        GroupSelfDefinedReports = 10020,
        [EnumMember( Value = "MainMenu.GroupFavourites" )]
        GroupFavourites = 10021,
        [EnumMember( Value = "MainMenu.GroupSsrsReports" )]
        GroupSsrsReports = 10022,
        /// <summary>
        /// The trailing comma is allowed in C# enums. Adding a member after it needs no other edit.
        /// </summary>
        [EnumMember( Value = "MainMenu.GroupStaffing" )]
        GroupStaffing = 10023,
        /// <summary>
        /// From Approve_Node on, most names end in _Node, and the suffix stays in the wire text.
        /// The values continue the group range without a break, so a check on the 10000 limit
        /// counts these entries as groups.
        /// </summary>
        [EnumMember( Value = "MainMenu.Approve_Node" )]
        Approve_Node = 10024,
        [EnumMember( Value = "MainMenu.LoneslippTransport_Menu_Node" )]
        LoneslippTransport_Menu_Node = 10025,
        [EnumMember( Value = "MainMenu.ManagerReport_RevisionControl_Node" )]
        ManagerReport_RevisionControl_Node = 10026,
        [EnumMember( Value = "MainMenu.Projects_Employees_Node" )]
        Projects_Employees_Node = 10027,
        [EnumMember( Value = "MainMenu.RapportINLEDENDE" )]
        RapportINLEDENDE = 10028,
        [EnumMember( Value = "MainMenu.Report_Approval_Node" )]
        Report_Approval_Node = 10029,
        [EnumMember( Value = "MainMenu.Report_Misc_Node" )]
        Report_Misc_Node = 10030,
        /// <summary>
        /// This is the last member, at 10031. The range 10000 to 10031 has no gap, so a new group
        /// or node takes 10032. Any lower number there would give two members one value, and
        /// ToString and the serializer could not tell those two members apart.
        /// </summary>
        [EnumMember( Value = "MainMenu.Report_Projects_Executed_Node" )]
        Report_Projects_Executed_Node = 10031,
    }
}
