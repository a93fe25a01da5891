/*
 * Defines the fixed vocabularies for audit logging: the kinds of event an entry can record, the
 * keys under which each entry's detail values are stored, the program or outside system that made
 * a change, and the options for viewing, filtering and ordering the log. AuditEventType and
 * AuditLogDataKey give every member an explicit number, so a stored value refers to an entry's
 * meaning by that number and not by its name. The Description attributes from
 * System.ComponentModel supply the Norwegian display label for each event type, and they are read
 * through reflection on the enum field. The view, filter and order enums use implicit numbering
 * from 0, so inserting a member anywhere but the end would shift the value of every member after
 * it.
 */
using System.ComponentModel;

namespace Calmeria.Cargo.AuditLog
{
    /// <summary>
    /// Values are set explicitly because they are stored with each audit entry; never renumber or
    /// reuse one, and give each new event the next free number. The Description text is the display
    /// label.
    /// </summary>
    public enum AuditEventType
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a named event: default(AuditEventType) is 0,
        /// Enum.IsDefined returns false for it, and it has no Description, so an entry whose type
        /// was never set shows no label.
        /// </summary>
        [Description("Projektuke godkjent")]
        Approval = 1,
        /// <summary>
        /// Approval and Unapproval are a pair, one for each direction of the same action;
        /// ProjectWeekApproval and ProjectWeekUnApproval (77 and 78) are separate values with their
        /// own labels, so code that checks for approvals has to decide which pair it means.
        /// </summary>
        [Description("Projektuke godkjenning fjernet")]
        Unapproval = 2,

        /// <summary>
        /// Calculation scheme events take three consecutive values, 3 to 5, in the order created,
        /// updated, deleted; later groups do not all keep that order, so nothing can infer the
        /// action from a value's position within its group.
        /// </summary>
        [Description("Utregningsregel opprettet")]
        CalculationSchemeCreated = 3,
        [Description("Utregningsregel endret")]
        CalculationSchemeUpdated = 4,
        [Description("Utregningsregel slettet")]
        CalculationSchemeDeleted = 5,

        /// <summary>
        /// Changes to the employee record itself use 6 to 8; the two Assignment members that follow
        /// record changes to what the employee is linked to, a calendar or a wage group, rather
        /// than edits of the employee.
        /// </summary>
        [Description("Ansatt opprettet")]
        EmployeeCreated = 6,
        [Description("Ansatt endret")]
        EmployeeChanged = 7,
        [Description("Ansatt slettet")]
        EmployeeDeleted = 8,
        /// <summary>
        /// Assignment events cover a changed link, so the same event value is used whether a link
        /// was added, replaced or removed; the detail has to come from the data keys stored with
        /// the entry.
        /// </summary>
        [Description("Ansatt kalender endret")]
        EmployeeCalendarAssignment = 9,
        [Description("Ansatt lønnsgruppe endret")]
        EmployeeWagegroupAssignment = 10,

        /// <summary>
        /// User events take 11 to 17, after the employee block; UserEmployeeAssignment and
        /// UserUnwantedEmployeeAssignment are separate values, so a change to each of the two kinds
        /// of link is logged under its own type.
        /// </summary>
        [Description("Bruker opprettet")]
        UserCreated = 11,
        [Description("Bruker endret")]
        UserChanged = 12,
        [Description("Bruker slettet")]
        UserDeleted = 13,
        [Description("Bruker hjelpemeny endret")]
        UserMenuAccess = 14,
        [Description("Bruker ansatt knytning endret")]
        UserEmployeeAssignment = 15,
        [Description("Bruker sperret ansatt knytning endret")]
        UserUnwantedEmployeeAssignment = 16,
        [Description("Bruker avdeling knytning endret")]
        UserDepartmentAssignment = 17,

        /// <summary>
        /// These date plan events (18 to 20) are distinct from the ShiftPlan events at 87 to 89,
        /// even though the labels of both groups are about plans; filters by event type must list
        /// both groups to cover both.
        /// </summary>
        [Description("Datoplan opprettet")]
        EmployeeShiftPlanCreated = 18,
        [Description("Datoplan endret")]
        EmployeeShiftPlanUpdated = 19,
        [Description("Datoplan slettet")]
        EmployeeShiftPlanDeleted = 20,

        /// <summary>
        /// Position events include two data operations, PositionDataMoved and PositionDataDeleted,
        /// besides the usual create, change and delete of the position itself, giving five values,
        /// 21 to 25.
        /// </summary>
        [Description("Stilling opprettet")]
        PositionCreated = 21,
        [Description("Stilling endret")]
        PositionChanged = 22,
        [Description("Stilling slettet")]
        PositionDeleted = 23,
        [Description("Stillingsdata flyttet")]
        PositionDataMoved = 24,
        [Description("Stillingsdata slettet")]
        PositionDataDeleted = 25,

        /// <summary>
        /// A single event value covers a manual upload; whatever was uploaded is described by data
        /// keys such as UploadedFile (195), not by the event type.
        /// </summary>
        [Description("Felles import manuell opplastning")]
        ManualImportUpload = 26,

        /// <summary>
        /// In this group the numbers run deleted, created, changed (27, 28, 29), unlike the
        /// created, updated, deleted order of the calculation scheme group at 3 to 5.
        /// </summary>
        [Description("Sykefravær slettet")]
        SickLeaveDeleted = 27,
        [Description("Sykefravær opprettet")]
        SickLeaveCreated = 28,
        [Description("Sykefravær endret")]
        SickLeaveChanged = 29,

        /// <summary>
        /// The export events 30 to 34 each describe one step of sending rows out; rows resent and
        /// rows dismissed after rejection are separate values, so a report of export activity has
        /// to include all five to be complete.
        /// </summary>
        [Description("Eksporter til API - Eksporter til tabeller")]
        ExportToApiExportToTables = 30,
        [Description("Eksporter til API - Send nye linjer til API")]
        ExportToApiNewRowsSent = 31,
        [Description("Eksporter til API - Send avviste linjer til API")]
        ExportToApiRejectedRowsReSent = 32,
        [Description("Eksporter til API - Avviste linjer feilretter")]
        ExportToApiRejectedRowsDismissed = 33,
        [Description("Eksporter til API - Send nye linjer til API, ubekreftede linjer")]
        ExportToApiUnconfirmedTransactionsReSent = 34,

        /// <summary>
        /// Dashboard setup events (35 to 37, 41) and widget events (38 to 40) share one numeric
        /// block; the widget layout details recorded with them use the data keys from 212 to 228.
        /// </summary>
        [Description("Dashboard oppsett opprettet")]
        DashboardSetupCreated = 35,
        [Description("Dashboard oppsett endret")]
        DashboardSetupChanged = 36,
        [Description("Dashboard oppsett slettet")]
        DashboardSetupDeleted = 37,
        [Description("Widget opprettet")]
        WidgetCreated = 38,
        [Description("Widget endret")]
        WidgetChanged = 39,
        [Description("Widget slettet")]
        WidgetDeleted = 40,
        [Description("Dashboard oppsett tilordning endret")]
        DashboardSetupAssignmentChanged = 41,

        /// <summary>
        /// Incident start and end events carry the ResponsibleExternalEmployeeId and
        /// NameResponsible data keys.
        /// </summary>
        [Description("Beredskap hendelsen startet")]
        ContingencyIncidentStarted = 42,
        /// <summary>
        /// The end event carries the same responsible-person data as the start event; the data keys
        /// come in three numbered slots each, ResponsibleExternalEmployeeId1 to 3 and
        /// NameResponsible1 to 3 (229 to 234).
        /// </summary>
        [Description("Beredskap hendelsen avsluttet")]
        ContingencyIncidentEnded = 43,
        /// <summary>
        /// The check-in and check-out events at a meeting point are a pair (44 and 45); the person
        /// counted is stored under the Employee data key (236).
        /// </summary>
        [Description("Beredskap - tellt sjekket inn")]
        ContingencyEmployeeCheckedAtMeetingPoint = 44,
        [Description("Beredskap - tellt sjekket ut")]
        ContingencyEmployeeRemovedFromBeingCheckedAtMeetingPoint = 45,
        [Description("Beredskap sone opprettet")]
        ContingencyZoneCreated = 46,
        [Description("Beredskap sone endret")]
        ContingencyZoneChanged = 47,
        [Description("Beredskap sone slettet")]
        ContingencyZoneDeleted = 48,
        [Description("Beredskap rolle endret")]
        ContingencyRoleChanged = 49,

        /// <summary>
        /// Report is a single value for every report; which report and which options were used are
        /// stored under keys such as ReportType (129) and ReportFormat (130).
        /// </summary>
        [Description("Rapport")]
        Report = 50,

        /// <summary>
        /// One event value covers every change to an employee's children; whether a child was
        /// added, updated or removed is told by the data keys EmployeeChildCreated,
        /// EmployeeChildUpdated and EmployeeChildDeleted (307 to 309).
        /// </summary>
        [Description("AMZ barn endret")]
        EmployeeChildrenChanged = 51,

        /// <summary>
        /// These events concern the table; the individual rows inside it are reported through the
        /// data keys WageTypeCreated, WageTypeDeleted and WageTypeUpdated (250 to 252).
        /// </summary>
        [Description("Lønnsarttabell opprettet")]
        WageTypeTableCreated = 52,
        [Description("Lønnsarttabell endret")]
        WageTypeTableChanged = 53,
        [Description("Lønnsarttabell slettet")]
        WageTypeTableDeleted = 54,

        /// <summary>
        /// Manager and employee setup events alternate: 55 and 56 are the two creates, 57 and 58
        /// the two changes, 59 and 60 the two deletes, so the manager events are the odd numbers
        /// and the employee events the even ones in this range.
        /// </summary>
        [Description("Leder oppsett opprettet")]
        ManagerSetupCreated = 55,
        [Description("Ansatt oppsett opprettet")]
        EmployeeSetupCreated = 56,
        [Description("Leder oppsett endret")]
        ManagerSetupChanged = 57,
        [Description("Ansatt oppsett endret")]
        EmployeeSetupChanged = 58,
        [Description("Leder oppsett slettet")]
        ManagerSetupDeleted = 59,
        [Description("Ansatt oppsett slettet")]
        EmployeeSetupDeleted = 60,

        /// <summary>
        /// A single value covers adding or removing a skill link; SkillAssignmentAdded and
        /// SkillAssignmentDeleted (313, 314) in the data keys tell which.
        /// </summary>
        [Description("Ansatt kompetanse knytning endret")]
        EmployeeSkillAssignment = 61,

        /// <summary>
        /// Skill set events run deleted, updated, created (62, 63, 64), the reverse of the usual
        /// order.
        /// </summary>
        [Description("Kompetansegruppe slettet")]
        SkillSetDeleted = 62,
        [Description("Kompetansegruppe endret")]
        SkillSetUpdated = 63,
        [Description("Kompetansegruppe opprettet")]
        SkillSetCreated = 64,

        /// <summary>
        /// These events are about the code definitions; changes to absence records themselves use
        /// CreateAbsence, UpdateAbsence and DeleteAbsence (105 to 107).
        /// </summary>
        [Description("Fraværskode endret")]
        AbsenceCodeChanged = 65,
        [Description("Fraværskode opprettet")]
        AbsenceCodeCreated = 66,
        [Description("Fraværskode slettet")]        
        AbsenceCodeDeleted = 67,

        [Description("Tilleggskode endret")]
        OvertimeCodeChanged = 68,
        [Description("Tilleggskode opprettet")]
        OvertimeCodeCreated = 69,
        [Description("Tilleggskode slettet")]
        OvertimeCodeDeleted = 70,

        [Description("Tilstedeværelseskode endret")]
        AttendanceCodeChanged = 71,
        [Description("Tilstedeværelseskode opprettet")]
        AttendanceCodeCreated = 72,
        [Description("Tilstedeværelseskode slettet")]
        AttendanceCodeDeleted = 73,

        [Description("Kalender endret")]
        CalendarChanged = 74,
        [Description("Kalender opprettet")]
        CalendarCreated = 75,
        [Description("Kalender slettet")]
        CalendarDeleted = 76,

        /// <summary>
        /// These week approval values are distinct from Approval and Unapproval (1, 2), even though
        /// the labels are close.
        /// </summary>
        [Description("Uke godkjent")]
        ProjectWeekApproval = 77,
        [Description("Uke ikke godkjent")]
        ProjectWeekUnApproval = 78,
        /// <summary>
        /// The same three names exist in AuditLogDataKey with other numbers: here they are 79 to
        /// 81, there 407 to 409.
        /// </summary>
        [Description("Egendefinert info knytning opprettet")]
        SelfDefinedInformationAdded = 79,
        [Description("Egendefinert info knytning slettet")]
        SelfDefinedInformationDeleted = 80,
        [Description("Egendefinert info knytning endret")]
        SelfDefinedInformationUpdated = 81,    
        
        /// <summary>
        /// PasswordRulesUpdated is recorded with the password setting keys from 412 to 424.
        /// </summary>
        [Description("Passord rehashed")]
        PasswordRehashed = 82,
        [Description("Passord systemet krav endret")]
        PasswordRulesUpdated = 83,
        
        /// <summary>
        /// Shift type events run created, deleted, changed (84, 85, 86).
        /// </summary>
        [Description("Skifttype opprettet")]
        ShiftTypeCreated = 84,
        [Description("Skifttype slettet")]
        ShiftTypeDeleted = 85,
        [Description("Skifttype endret")]
        ShiftTypeChanged = 86,

        /// <summary>
        /// These shift plan events are a separate group from EmployeeShiftPlanCreated and its
        /// siblings at 18 to 20.
        /// </summary>
        [Description("Skiftplan opprettet")]
        ShiftPlanCreated = 87,
        [Description("Skiftplan endret")]
        ShiftPlanChanged = 88,
        [Description("Skiftplan slettet")]
        ShiftPlanDeleted = 89,

        /// <summary>
        /// Location events run changed, created, deleted (90 to 92); the Location data key (425)
        /// has its own number.
        /// </summary>
        [Description("Lokasjon endret")]
        LocationChanged = 90,
        [Description("Lokasjon opprettet")]
        LocationCreated = 91,
        [Description("Lokasjon slettet")]
        LocationDeleted = 92,
        /// <summary>
        /// The data key with the same name is 495, not 93; VacationTransferRequestApproval (496) is
        /// the matching key for the approved event.
        /// </summary>
        [Description("Vaktransfer forespørsel endret")]
        VacationTransferRequest = 93,
        [Description("Vaktransfer forespørsel godkjent")]
        VacationTransferRequestApproved = 94,
        

        /// <summary>
        /// The work schedule overview events 95 to 104 record publishing, staffing and moving of
        /// shifts; a move is logged as two entries, MovedFrom and MovedTo, one for each side.
        /// </summary>
        [Description("Skift i arbeidsplanoversikten publisert")]
        WorkScheduleOverviewShiftPublished = 95,
        [Description("Skift i arbeidsplanoversikten avpublisert")]
        WorkScheduleOverviewShiftUnpublished = 96,
        [Description("Publisert skift i arbeidsplanoversikten bemannet")]
        WorkScheduleOverviewPublishedShiftAssigned = 97,
        [Description("Publisert skift i arbeidsplanoversikten avbemannet")]
        WorkScheduleOverviewPublishedShiftUnassigned = 98,
        /// <summary>
        /// Publishing and staffing a shift in one step has its own value (99), separate from
        /// logging 95 and 100 one after the other.
        /// </summary>
        [Description("Skift i arbeidsplanoversikten publisert og bemannet")]
        WorkScheduleOverviewShiftPublishedAndAssigned = 99,
        [Description("Skift i arbeidsplanoversikten bemannet")]
        WorkScheduleOverviewShiftAssigned = 100,
        [Description("Skift i arbeidsplanoversikten avbemannet")]
        WorkScheduleOverviewShiftUnassigned = 101,
        [Description("Skift i arbeidsplanoversikten endret")]
        WorkScheduleOverviewShiftChanged = 102,        
        [Description("Skift i arbeidsplanoversikten flyttet fra")]
        WorkScheduleOverviewShiftMovedFrom = 103,
        [Description("Skift i arbeidsplanoversikten flyttet til")]
        WorkScheduleOverviewShiftMovedTo = 104,
        /// <summary>
        /// Absence events from 105 to 113 put the verb first in the name; 109 to 113 record changes
        /// made as a result of another change, such as a changed schedule, employment date or
        /// employee type.
        /// </summary>
        [Description("Fravær opprettet")]
        CreateAbsence = 105,
        [Description("Fravær endret")]
        UpdateAbsence = 106,
        [Description("Fravær slettet")]
        DeleteAbsence = 107,
        [Description("Fravær overføringsstatus endret")]
        AbsenceTransferStateChange = 108,
        [Description("Fravær endret etter endret arbeidsplan")]
        AbsenceUpdatedDueToUpdatedSchedule = 109,
        [Description("Fravær endret etter endret fraværskode")]
        AbsenceUpdatedDueToUpdatedAbsenceCode = 110,
        [Description("Fravær slettet etter endret arbeidsplan for ansatt")]
        AbsenceDeletedDueToChangeInEmployeeSchedule = 111,
        [Description("Fravær slettet etter endret ansattype")]
        AbsenceDeletedDueToChangeInEmployeeType = 112,
        [Description("Fravær slettet etter endret ansettelsesdato")]
        AbsenceDeletedDueToChangeInEmploymentDate = 113,
        /// <summary>
        /// Attendance events from 114 to 122 tell automatic from manual creation and update (115
        /// and 116, 114 and 117), so a filter on edits by hand needs only the Manual values.
        /// </summary>
        [Description("Tilstedeværelse endret")]
        UpdateAttendance = 114,
        [Description("Tilstedeværelse opprettet")]
        CreateAttendance = 115,
        [Description("Tilstedeværelse opprettet manuelt")]
        CreateAttendanceManual = 116,
        [Description("Tilstedeværelse endret manuelt")]
        UpdateAttendanceManual = 117,
        [Description("Tilstedeværelse slettet")]
        RemoveAttendance = 118,
        [Description("Godkjenning av tilstedeværelse utløpt")]
        AttendanceApprovalExpired = 119,
        [Description("Tilstedeværelse overføringsstatus endret")]
        AttendanceTransferStateChange = 120,
        [Description("Tilstedeværelse endret etter endret arbeidsplan")]
        AttendanceUpdatedDueToUpdatedSchedule = 121,
        [Description("Tilstedeværelse endret etter endret overtidsgruppe")]
        AttendanceUpdatedDueToUpdatedOvertimeGroup = 122,
        /// <summary>
        /// MoreTime and RemainingTime (123, 124) are single values whose labels name a kind of time
        /// rather than an action.
        /// </summary>
        [Description("Mertid")]
        MoreTime = 123,
        [Description("Gjenstående tid")]
        RemainingTime = 124,
        /// <summary>
        /// The three code handling events (125 to 127) each log that a whole kind of code was
        /// processed, not one code.
        /// </summary>
        [Description("Arbeidstidskoder behandlet")]
        HandleWorkTimeCodes = 125,
        [Description("Tilleggskoder behandlet")]
        HandleOvertimeCodes = 126,
        [Description("Fraværskoder behandlet")]
        HandleAbsenceCodes = 127,
        /// <summary>
        /// In and out registrations are created under separate values (128, 129), but a deletion of
        /// either uses the single DeleteRegistration value (130).
        /// </summary>
        [Description("Innregistrering opprettet")]
        CreateInRegistration = 128,
        [Description("Utregistrering opprettet")]
        CreateOutRegistration = 129,
        [Description("Registrering slettet")]
        DeleteRegistration = 130,
        /// <summary>
        /// This is the highest value; a new event takes 132, and adding it after this line needs a
        /// comma after 131, because the last member has none.
        /// </summary>
        [Description("Signatur bekreftet")]
        SignatureConfirmation = 131
    }
    
    /// <summary>
    /// Keys for the data dictionary that IAuditable.GetAuditData returns. Values are stored with
    /// audit entries, so they must stay stable and unique; add new keys after the highest value.
    /// </summary>
    public enum AuditLogDataKey
    {
        /// <summary>
        /// -1 sits outside the range of real keys, so it can stand for "no key".
        /// </summary>
        NONE = -1,
        /// <summary>
        /// Real keys start at 0, so default(AuditLogDataKey) is AccessCode, not NONE; a field of
        /// this type that was never assigned reads as AccessCode, and code that needs "no key" has
        /// to set NONE itself.
        /// </summary>
        AccessCode = 0,
        /// <summary>
        /// The early block is only partly alphabetical, so alphabetical order is not a rule here: a
        /// key placed alphabetically would have to reuse or shift an existing number.
        /// </summary>
        ProjectAllocated = 1,
        ProjectApproved = 2,
        ProductionTransferred = 3,
        AbsenceTransferred = 4,
        MusteringTransferred = 5,
        TransferredBy = 6,
        TransferredDate = 7,
        AccessGroupId = 8,
        AccessToAllEmployees = 9,
        AdvancedWorkHours = 10,
        Approval = 11,
        ApprovalLevel = 12,
        ApprovalDate = 13,
        ApprovalRightsCostcenter = 14,
        ApprovalRightsJob = 15,
        ApprovalRightsMustering = 16,
        ApprovalSetupId = 17,
        ApprovalStatus = 18,
        ApprovedByEmployee = 19,
        ApprovedByManager = 20,
        ApproveProject = 21,
        Approver = 22,
        AuthoriseUserId = 23,
        AuthorizationReportIncludeFutureAuthorizations = 24,
        AuthorityActivated = 25,
        AuthorityFromDate = 26,
        /// <summary>
        /// AccessToMaintenanceExtras sits among the A and B keys out of alphabetical order, which
        /// shows the numbers, not the order of the names, are what matter.
        /// </summary>
        AccessToMaintenanceExtras = 27,
        BirthDate = 28,
        CalendarAssignment = 29,
        CalendarId = 30,
        CanEnterQuantityAndDefects = 31,
        CanFinishJob = 32,
        CanSeeEmployeeInReports = 33,
        CardNumber = 34,
        Category = 35,
        CompanyId = 36,
        /// <summary>
        /// Count and CorrelationId (37, 38) are general keys that any event may carry.
        /// </summary>
        Count = 37,
        CorrelationId = 38,
        CostCenterApprovalLevel = 39,
        CostCenterId = 40,
        CostCenterLevel1 = 41,
        CostCenterLevel2 = 42,
        CostCenterLevel3 = 43,
        CostCenterLevel4 = 44,
        CostCenterLevel5 = 45,
        CostCentersAffected = 46,
        CostCenterType = 47,
        CreatedDate = 48,
        CreatedTime = 49,
        DailyFollowupSetupId = 50,
        Date = 51,
        DateApproved = 52,
        DefaultJobSelection = 53,
        DefaultJobSelectionStatus = 54,
        Deleted = 55,
        DepartmentallyAssignment = 56,
        DepartmentAssignment = 57,
        DepartmentId = 58,
        DepartmentIdAlphanumeric = 59,
        Description = 60,
        Email = 61,
        EmployeeAssignment = 62,
        EmployeeUnwantedAssignment = 63,
        EmployeeBorrowed = 64,
        EmployeeId = 65,
        EmployeeShift = 66,
        EndDate = 67,
        Erasable = 68,
        ExternalEmployeeId = 69,
        ExtrasWithDescriptionReportIncludeCostCenter = 70,
        ExtrasWithDescriptionReportIncludeJob = 71,
        ExtrasWithDescriptionReportIncludeMustering = 72,
        FirstName = 73,
        FollowupSetupId = 74,
        FromDate = 75,
        FullAccessToOwnData = 76,
        FunctionId = 77,
        Gender = 78,
        HashIterations = 79,
        HasTwoFactorAuth = 80,
        HourlyWage = 81,
        Hours = 82,
        IndataReportShowOnlyErroneousRegistrations = 83,
        Initials = 84,
        IsOpenEnded = 85,
        IsPrimaryPosition = 86,
        IsDefault = 87,
        JobId = 88,
        JobReportIncludeQuantityAndDefects = 89,
        JobReportIncludeRegistrationPairs = 90,
        LanguageCode = 91,
        LastName = 92,
        LimitedToUser = 93,
        ManagerEmployeeId = 94,
        ManagerSetupId = 95,
        MaxSelfDeclaredLeave = 96,
        MenuId = 97,
        MilestoneType = 98,
        MinwintidAccess = 99,
        Name = 100,
        NotApproved = 101,
        NumberOfEmployeesAssigned = 102,
        OverrideActivityAllocationRequirementForApproval = 103,
        Password = 104,
        PasswordCannotBeChanged = 105,
        PasswordChangeRequired = 106,
        PasswordEternal = 107,
        PeriodStartDate = 108,
        PeriodEndDate = 109,
        PersonaliaRights = 110,
        Pfield1Id = 111,
        Pfield2Id = 112,
        Pfield3Id = 113,
        Pfield4Id = 114,
        Pfield5Id = 115,
        Phone = 116,
        PositionCategoryId = 117,
        PositionId = 118,
        ProcessSetupId = 119,
        MenuAccessAssignment = 120,
        ProjectApproval = 121,
        ProjectApprovalLevel = 122,
        ProjectHourReportShowPfields = 123,
        ProjectSetupId = 124,
        RadioButton = 125,
        RegistrationReportIncludeInRegistrations = 126,
        RegistrationReportIncludeOutRegistrations = 127,
        ReportDisplayMode = 128,
        ReportType = 129,
        ReportFormat = 130,
        SalaryId = 131,
        SalaryTableId = 132,
        SelectedAbsenceCodes = 133,
        SelectedActivities = 134,
        SelectedActivityLevel = 135,
        SelectedCalculationSchemes = 136,
        SelectedCategories = 137,
        SelectedDepartments = 138,
        SelectedExtras = 139,
        SelectedJobs = 140,
        SelectedPfields = 141,
        SelectedPositionCategory = 142,
        SelectedPositions = 143,
        SelectedSetup = 144,
        SelfDeclaredPeriod = 145,
        SelfDeclaredRule = 146,
        SelfDeclaredRuleFromDate = 147,
        SelfDeclaredSickLeaveLock = 148,
        SetupDefinitionRight = 149,
        SetupId = 150,
        SetupName = 151,
        ShiftPlanId = 152,
        ShiftSetupId = 153,
        ShowDetails = 154,
        ShowEmployees = 155,
        ShowEmployeesAndDepartmentsOnAllLines = 156,
        ShowOnlyExceeded = 157,
        ShowUserHandledComments = 158,
        SickChildAdjustment = 159,
        SickChildCountedInHours = 160,
        SickChildDays = 161,
        SickChildMaxDays = 162,
        SickChildMaxHours = 163,
        SickChildTotal = 164,
        SocialSecurityNumber = 165,
        SoleCustody = 166,
        StartDate = 167,
        SweDaysBeforeDoctorNotice = 168,
        SweOvertimeAvailableHours = 169,
        SweOvertimeHoursLimit = 170,
        SweWorkingDaysPerWeek = 171,
        TeamSetupId = 172,
        Transferred = 173,
        UnapprovalRightsTransferred = 174,
        UserId = 175,
        Username = 176,
        VacationAllowanceCurrent = 177,
        VacationAllowanceLastYear = 178,
        VacationAllowanceOriginal = 179,
        VacationCountedInDays = 180,
        VacationDaysWithoutPay = 181,
        VacationRemaining = 182,
        VacationTaken = 183,
        VacationTransferYear = 184,
        VacationWithoutPayBalance = 185,
        VariableExtrasDefaultType = 186,
        WagegroupAssignment = 187,
        WagegroupId = 188,
        WeekNr = 189,
        WeekWorkHours = 190,
        WintidofficeAccess = 191,
        WorkingPercentage = 192,
        ExternalPositionId = 193,
        /// <summary>
        /// DateInterval (194) and UploadedFile (195) end the first block.
        /// </summary>
        DateInterval = 194,
        UploadedFile = 195,
        
        /// <summary>
        /// These share names with AuditEventType members but are separate data keys with their own
        /// numbers; a value from one enum must not be cast to the other.
        /// </summary>
        SickLeaveDeleted = 196,
        SickLeaveCreated = 197,
        SickLeaveChanged = 198,
        /// <summary>
        /// AbsenceCode (199) is a single key, separate from the absence code detail keys from 322
        /// to 350.
        /// </summary>
        AbsenceCode = 199,
        SwitchOffFlexitime = 200,
        Percentage = 201,
        StatutoryLeave = 202,
        UseHourlyWageRule = 203,

        /// <summary>
        /// ExternalId (204) and GroupingGUID (205) start the export keys.
        /// </summary>
        ExternalId = 204,
        GroupingGUID = 205,
        /// <summary>
        /// ToDate is 206 while FromDate is 75, so related keys can sit far apart in number.
        /// </summary>
        ToDate = 206, //Eksport til API

        ExportType = 207,
        RowId = 208,
        RowSendingId = 209,
        RowStatus = 210,
        Id = 211,
        /// <summary>
        /// Widget keys run from 212 to 228; WidgetChanged (228) shares its name with
        /// AuditEventType.WidgetChanged, which is 39.
        /// </summary>
        WidgetType = 212, //Dashbord widget
        ShowFilter = 213,
        ShowManualRefresh = 214,
        RefreshInterval = 215,
        CustomName = 216,
        CustomDescription = 217,
        AutoRefresh = 218,
        WidgetDisplayType = 219,
        OrderType = 220,
        OrderKey = 221,
        Height = 222,
        Width = 223,
        PositionY = 224,
        PositionX = 225,
        WidgetAdded = 226,
        WidgetRemoved = 227,
        WidgetChanged = 228, //Dashbord widget slutt
        /// <summary>
        /// Up to three responsible people are stored, one per numbered slot, with ids in 229 to 231
        /// and names in 232 to 234.
        /// </summary>
        ResponsibleExternalEmployeeId1 = 229, //Beredskap hendelsen startet
        ResponsibleExternalEmployeeId2 = 230,
        ResponsibleExternalEmployeeId3 = 231,
        NameResponsible1 = 232,
        NameResponsible2 = 233,
        NameResponsible3 = 234,
        Role = 235, //Beredskap hendelsen slutt
        /// <summary>
        /// Employee (236) is the key for the person counted at a meeting point; it is distinct from
        /// EmployeeId (65).
        /// </summary>
        Employee = 236, //Beredskap tellt slutt
        FirmName = 237, //Beredskap - Sone
        FirmId = 238,
        Priority = 239, //Beredskap - Sone slutt
        JobChoiceMethod = 240, //Søknadsskjema for AAP h.v.a. egne barn
        ChildName = 241, //Søknadsskjema for AAP h.v.a. egne barn
        ChildBirthYear = 242,
        ChildChronicIllness = 243, //Søknadsskjema for AAP h.v.a. egne barn
        /// <summary>
        /// These wage type table keys (244 to 247) are separate from WageTypeCreated,
        /// WageTypeDeleted and WageTypeUpdated (250 to 252).
        /// </summary>
        LonnsartTabellNr = 244, //Lønnsart nr
        LonnsartTabellNavn = 245, //Lønnsart navn
        Lonnart = 246, //lonnart
        KategoriNr = 247, //Kategri nr
        OtCriteria = 248, //OT kriterier
        ExportResultOption = 249, //Dataavgit
        /// <summary>
        /// These keys record row changes inside a wage type table; the table events themselves are
        /// 52 to 54 in AuditEventType.
        /// </summary>
        WageTypeCreated = 250,
        WageTypeDeleted = 251,
        WageTypeUpdated = 252, //Lønnsart slutt
        IsStaffingEmployee = 253,
        EmployeeStatusAccess = 254,
        AccessToAllEmployeesInStatus = 255,
        DefaultDashboardSetup = 256,
        /// <summary>
        /// TwoFactorAuthRequired (257) is separate from HasTwoFactorAuth (80), so the two can be
        /// logged as separate settings.
        /// </summary>
        TwoFactorAuthRequired = 257, //min win tid
        ApprovalAccess = 258,
        AccessToEditOwnRegistrations = 259,
        AccessToExtras = 260,
        GangtidLeggespaaInn = 261,
        StartupTime = 262,
        ClosedownTime = 263,
        StartUpTimeFromTerminal = 264,
        SessionDuration = 265,
        AvailableMinWinTidPages = 266,
        SetupAvailableToOthers = 267,
        WorkdaysMustHaveRegistrations = 268,
        MinWinTidAdaptedForVisuallyImpaired = 269,
        ManagerFunctionalityInMinWinTid = 270,
        ShowJobsResultsInMinWinTid = 271,
        ShowResultsForCostCenterInMinWintid = 272,
        AllowInternetAccess = 273,
        CanOnlyAccessRegistrationFromInternet = 274, //min win tid slutt
        AllowEditCalculationScheme = 275,
        MandatoryCorrectionComment = 276,
        OverviewCategory1 = 277,
        OverviewCategory2 = 278,
        OverviewCategory3 = 279,
        OverviewCategory4 = 280,
        SendAbsencesToOutlook = 281,
        SendAbsencesToOutlookAfterManagerApproval = 282,
        EmailNotificationOnPlannedAbsence = 283,
        CanEnterSelfDefinedInfo = 284,
        ShowWEAInformationInRegistration = 285,
        CanEditChildrenInMyPage = 286,
        OvertimeCodes = 287,
        AbsenceCodes = 288,
        RegTypesInMaintenance = 289,
        CodeSetExtras = 290,
        StartPage = 291,
        ShowAbsenceWarningNotifications = 292,
        ShowCategoryWarningNotifications = 293,
        ShowBirthdays = 294,
        ShowApprovalDeadlineNotifications = 295,
        SendApprovalDeadlineEmails = 296,
        ShowAbsencePlanNotifications = 297,
        SendWeaWarningEmail = 298, //Min win tit
        SendWeaWarningSms = 299,

        /// <summary>
        /// Totals keys run from 300 to 306, and the totals setup changes follow at 310 to 312.
        /// </summary>
        TotalsResultType = 300,
        CategoryName = 301,
        SumType = 302,
        TotalFromDate = 303,
        TotalCalculatedFromDate = 304,
        DisplayMode = 305,
        LimitForTotalsOfClassSecondary = 306,

        /// <summary>
        /// These three keys tell what happened to each child under the one EmployeeChildrenChanged
        /// event (51).
        /// </summary>
        EmployeeChildUpdated = 307,
        EmployeeChildCreated = 308,
        EmployeeChildDeleted = 309, //AMZ barn sluttet

        TotalSetupAdded = 310,
        TotalSetupUpdated = 311,
        TotalSetupDeleted = 312, //Synliggjøring av sluttet

        SkillAssignmentAdded = 313,
        SkillAssignmentDeleted = 314, //Ansatt kompetanse sluttet

        /// <summary>
        /// Skill set and skill keys run from 315 to 321.
        /// </summary>
        SkillSetName = 315,
        SkillSetId = 316,
        SkillId = 317,
        SkillName = 318,
        SkillAdded = 319,
        SkillUpdated = 320,
        SkillDeleted = 321, //Kompetanse sluttet

        /// <summary>
        /// Absence code keys run from 322 to 350; each records one setting of an absence code.
        /// </summary>
        AbsenceCodeName = 322,
        AbsenceCodeNr = 323,
        AbsenceCodeTessCode = 324,
        Color = 325,
        CategoryShortName = 326,
        AbsenceCodeCountIn = 327, // Tegn til i byggeskjemaet "antall timer skal inn i budsjett og plan"
        ReasonForAbsenceMandatory = 328,
        AbsenceCodeUpdateNormalHours = 329,
        UpdateExtras = 330,
        AbsenceCodeUseReplacement = 331,
        UpdateOvertime = 332,
        UpdateProduction = 333,
        AbsenceCodeMaxAllowdAbsenceTime = 334,
        OnlyAlldayAbsenceInPlannedAbsence = 335,
        AbsenceCodeOnlyAbsencePreviusDay = 336, // tegn til: kun fr avr dagen før periodestart
        AbsenceCodeHalfDay = 337, // "tegn til: halv dag
        AbsenceCodeAllDay = 338, // Tegn til: Helligdag
        AbsenceCodeType = 339, // Fraværskategori (Fravr, Overtid, Annet fravr, Orlov, Innkalt, Av dagen (til sluttkontroll), Egenmelding)
        AbsenceCodeAvailableInRegistration = 340,
        AbsenceCodeAvailableInMaintenance = 341,
        AbsenceCodeAvailableInPlannedAbsence = 342,
        AbsenceCodeAvailableInSickLeave = 343,
        AbsenceCodesFilterAbsenceOverlaps = 344,
        AbsenceCodeAvailableAsPrivateAppointment = 345, // Available in private appointment
        AbsenceCodeAbsenceReplaceHelligdagG = 346,
        AbsenceCodeBreak = 347,    // Pause automatisk registrering 
        AbsenceCodeNextDayNr = 348, // Absence code nr for if it is after midnight (next day)
        AbsenceCodeNextDayName = 349, // Absence code name for if it is after midnight (next day)
        /// <summary>
        /// Numbering goes on at 351 after the blank lines, so blank lines carry no numeric meaning.
        /// </summary>
        UpdateFlexitime = 350,



        /// <summary>
        /// Overtime code keys run from 351 to 362.
        /// </summary>
        OvertimeCodeId = 351,
        OvertimeCodesName = 352,
        OvertimeCodesReasonTextMandatory = 353,
        OvertimeCodesOvertimeCategory = 354,
        OvertimeCodesExtraPayment = 355,
        OvertimeCodesExtraUpdate = 356,
        OvertimeCodesMultiplyFactor = 357,
        OvertimeCodesPartTimeCategory = 358,
        OvertimeCodesMaximumRule = 359, // Will the system limit the amount of hours thar can be registered since the maximum (TMIN) is reached?
        OvertimeCodesMinimumRule = 360, // Will the system limit the amount of hours thar can be registered since the minimum (TMAX) is reached?
        OvertimeCodesCalculationScheme = 361,
        OvertimeCodesUseRuleForMinimum = 362,


        /// <summary>
        /// Attendance code keys run from 363 to 379.
        /// </summary>
        AttendanceCodeNr = 363,
        AttendanceCodeName = 364,
        AttendanceUpdateMustering = 365, // Should registered hours update the Mustering account or not?
        AttendanceUpdateCostcenter = 366,
        TotalHoursforAttendance = 367, // Total hours of registrated attendance over a period
        AttendanceUpdateProduction = 368,
        AttendanceUpdateExtras = 369,
        AttendanceUpdateSumtime = 370,
        AttendanceUpdateSumtimereal = 371,
        AttendanceUpdateSumOvertime = 372,
        AttendanceUpdateSumOvertimereal = 373, // Tegn til Oppdater overtid for realplan
        AttendanceCategoryresultForAttendance = 374, // Category result for attendance
        AttendanceCategoryresultOverAttendance = 375, // Category result over attendance
        AttendanceResultForOnplaceAndAttendance = 376, // Påkalt for
        AttendanceCategoryresult = 377, // Attendance category result
        AttendanceManageOnplacetime = 378, // Manage onplace time
        AttendanceResultForOnplaceFixedCategory = 379, // Påkalt overskriv kategoriresultat

        /// <summary>
        /// Calendar keys run from 380 to 394; the cycle day changes follow at 395 to 402.
        /// </summary>
        CalendarName = 380,
        NrOfWeeksPerCycle = 381,
        Year = 382,
        AutoGenerateNextYear = 383,
        AMLOppsett = 384,
        UsePublicHolidayInCalendar = 385, // Offentlige helligdager
        ProfileForDayAndFlexTime = 386,
        ProfileForShiftAndPartTime = 387,
        StartDateInCycle = 388,
        StartDateSummertime = 389,
        EndDateSummertime = 390,
        ForEmployeesWithPositionInPercent = 391,
        FullTimeWorkHoursPerWeekForEmployees = 392,
        CycleHoursTolerance = 393,
        HoursPerWeekAvgFromCycle = 394,


        /// <summary>
        /// Ordinary cycle day changes take 395 to 397; the summer cycle day changes have their own
        /// three keys at 400 to 402.
        /// </summary>
        CycleDayUpdated = 395,
        CycleDayCreated = 396,
        CycleDayDeleted = 397,

        CycleDayNumber = 398,
        Time = 399,

        SummerCycleDayUpdated = 400,
        SummerCycleDayCreated = 401,
        SummerCycleDayDeleted = 402,

        ReadOnly = 403,

        /// <summary>
        /// These keys tell whether a link was changed, created or deleted; the single
        /// EmployeeAssignment key (62) is separate from them.
        /// </summary>
        EmployeeAssignmentChanged = 404,
        EmployeeAssignmentCreated = 405,
        EmployeeAssignmentDeleted = 406,

        /// <summary>
        /// As an example of why the enums must not be cast into each other,
        /// AuditEventType.SelfDefinedInformationAdded is 79, and casting 79 to this enum gives
        /// HashIterations, not the key at 408.
        /// </summary>
        SelfDefinedInformationUpdated = 407,
        SelfDefinedInformationAdded = 408,
        SelfDefinedInformationDeleted = 409,

        NotificationPreference = 410,
        PushNotificationType = 411,
        // enums used for settings from PasswordSettings
        MinimumPasswordLength = 412,
        /// <summary>
        /// The password setting keys run from 412 to 424; Location (425) follows and does not
        /// belong to that group.
        /// </summary>
        UnsuccessfulAttemptsLimit = 413,
        BlockScandinavianLetters = 414,
        OneCapitalLetter = 415,
        OneSmallLetter = 416,
        OneNumber = 417,
        SpecialCharacters = 418,
        OmitRequirements = 419,
        ChangePassword = 420,
        DaysToChangePassword = 421,
        DaysNotToChangePasswordSinceLastChange = 422,
        DaysAlertToChangePassword = 423,
        HelpText = 424,
        Location = 425,

        /// <summary>
        /// Scheme keys run from 426 to 432, and department keys from 433 to 435.
        /// </summary>
        SchemeName = 426,
        JobName = 427,
        MusteringScheme = 428,
        ProductionScheme = 429,
        NumberOfWeeks = 430,
        IsPublicHolidayAllowed = 431,
        Finished = 432,

        DepartmentName = 433,
        BsaDayNumber = 434,
        BerTillNavn = 435,

        /// <summary>
        /// Calculation scheme keys run from 436 to 470 and are alphabetical only within this block.
        /// </summary>
        CalculationSchemeAbsence = 436,
        CalculationSchemeAutoGenerated = 437,
        CalculationSchemeBreak = 438,
        CalculationSchemeDayExtension = 439,
        CalculationSchemeExtraCreated = 440,
        CalculationSchemeExtraDeleted = 441,
        CalculationSchemeExtraNr = 442,
        CalculationSchemeExtraUpdated = 443,
        CalculationSchemeFlex = 444,
        CalculationSchemeHolidayValue = 445,
        CalculationSchemeId = 446,
        CalculationSchemeMinMax = 447,
        CalculationSchemeNegativeDayExtension = 448,
        CalculationSchemeNewDayAfter = 449,
        CalculationSchemeNumberOfDays = 450,
        CalculationSchemeNumberOfVacationHours = 451,
        CalculationSchemeRounding = 452,
        CalculationSchemeRoundingCreated = 453,
        CalculationSchemeRoundingDeleted = 454,
        CalculationSchemeRoundingName = 455,
        CalculationSchemeRoundingNr = 456,
        CalculationSchemeRoundingUpdated = 457,
        CalculationSchemeShallChange = 458,
        CalculationSchemeShortName = 459,
        CalculationSchemeTimesCreated = 460,
        CalculationSchemeTimesDeleted = 461,
        CalculationSchemeTimesUpdated = 462,
        CalculationSchemeTypeCode = 463,
        CalculationSchemeUseFixedValueForVacation = 464,
        CalculationSchemeUseOvertimeConfig = 465,
        CalculationSchemeWorkHourLength = 466,
        CalculationSchemeZonesCreated = 467,
        CalculationSchemeZonesDeleted = 468,
        CalculationSchemeZonesUpdated = 469,
        CalculationTimeDayNumber = 470,

        /// <summary>
        /// Calculation and time keys run from 471 to 494.
        /// </summary>
        TimeTypeNr = 471,
        CalculationRoundingBefore = 472,
        CalculationRoundingAfter = 473,
        SkTidssoneNr = 474,
        SkTillTypeNr = 475,
        SkDagNr = 476,
        SkDagtype = 477,
        SkMandag = 478,
        SkTirsdag = 479,
        SkOnsdag = 480,
        SkTorsdag = 481,
        SkFredag = 482,
        SkLordag = 483,
        SkSondag = 484,
        ErstattKategoriNr = 485,
        FraTid = 486,
        TilTid = 487,
        AvrundetTid = 488,
        TimeTypeRounding = 489,
        FratidDagnr = 490,
        TiltidDagnr = 491,
        FravaerSone = 492,
        StartDag = 493,
        SluttDag = 494,
        /// <summary>
        /// These keys match the event names at 93 and 94 but carry their own numbers.
        /// </summary>
        VacationTransferRequest = 495,
        VacationTransferRequestApproval = 496,

        Amount = 497,
        DepartmentToPublishToChanged = 498,

        InvoiceText = 499,
        NoOfMonths = 500,
        Filters = 501,
        
        NrOfDaysForHistoricalEditing = 502,
        SelectedFirms = 503,

        ProcessingTime = 504,
        ProcessingMode = 505,

        WorkScheduleShiftId = 506,
        PublishedShiftId = 507,

        ShiftTypeId = 508,
        ShiftTypeName = 509,

        HasCustomNotificationContent = 510,
        SchemeOverrideId = 511,
        PublishRecipientMode = 512,
        FromPositionId = 513,
        ToPositionId = 514,
        AttendanceReportIdType = 515,
        OvertimeGrossPayRateCalculationPayRate = 516,
        OvertimeGrossPayRateCalculationWeeklyLimit = 517,
        /// <summary>
        /// This is the highest key; the next one is 519, and adding it after this line needs a
        /// comma, because the last member has none.
        /// </summary>
        WidgetDataKeyForWithinDays = 518
    }

    /// <summary>
    /// Only one member; the value 0 is also the default for an unset field of this type.
    /// </summary>
    public enum ExternalSystemEnum
    {
        /// <summary>
        /// This is the only member, so a field of this type holds ExternalApi whether it was set on
        /// purpose or left unset.
        /// </summary>
        ExternalApi = 0
    }

    /// <summary>
    /// Identifies which internal program made an audited change; the explicit values must stay
    /// stable once stored.
    /// </summary>
    public enum InternalSystemEnum
    {
        /// <summary>
        /// MinWinTid is 0, so an InternalSystemEnum field that was never assigned reads as
        /// MinWinTid.
        /// </summary>
        MinWinTid = 0,
        WinTidAPI = 1,
        WinTidScheduler = 2,
        WinTidIntegrationServer = 3,
        WinTidIntegrationService = 4,
        WinTidCLI = 5,
        Bertil = 6,
        ImportTool = 7,
        DataGenerator = 8
    }

    /// <summary>
    /// Full shows every audit entry; the other mode limits the view to the employees assigned to
    /// the viewer.
    /// </summary>
    public enum AuditLogViewMode
    {
        /// <summary>
        /// Full is implicitly 0 and is therefore the default, so a view mode that was never set
        /// gives the unrestricted view.
        /// </summary>
        Full,
        RestrictedToAssignedEmployees
    }

    /// <summary>
    /// How a text filter is compared with the audit field values.
    /// </summary>
    public enum AuditLogFilterType
    {
        /// <summary>
        /// ExactMatch is implicitly 0, so a filter type that was never set compares for an exact
        /// match.
        /// </summary>
        ExactMatch,
        StartsWith,
        Contains
    }

    /// <summary>
    /// Fields an audit log listing can be sorted by; AuditDate is 0, so an order type that was
    /// never set sorts by audit date.
    /// </summary>
    public enum AuditLogOrderTypeEnum
    {
        AuditDate,
        AppliesToDate,
        SubjectName,
        TargetName,
        EventType
    }
}
