namespace Calmeria.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class WinTid {
        #region Properties and indexers
        public static string Wintid_GeneratePeriods_InvalidaStartDate {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_InvalidaStartDate", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_MondayDate {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_MondayDate", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_Month {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_Month", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_NamingPeriod14Days {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_NamingPeriod14Days", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_NamingPeriodMonth {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_NamingPeriodMonth", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_PeriodName {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_PeriodName", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_PeriodNr {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_PeriodNr", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_PeriodNrAlreadyExist {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_PeriodNrAlreadyExist", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_PeriodNrDates {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_PeriodNrDates", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_PeriodNrMandatory {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_PeriodNrMandatory", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_PeriodType {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_PeriodType", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_StartDateMandatory {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_StartDateMandatory", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_StartValuePeriod {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_StartValuePeriod", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_YearMonthFeb {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_YearMonthFeb", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_YearMonthJan {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_YearMonthJan", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_YearWeek {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_YearWeek", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_2FAEnabled {
            get {
                return ResourceManager.GetString("WinTid_Generell_2FAEnabled", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Aarsak {
            get {
                return ResourceManager.GetString("WinTid_Generell_Aarsak", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Aarsakstekst {
            get {
                return ResourceManager.GetString("WinTid_Generell_Aarsakstekst", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AbsenceCodeNotFound {
            get {
                return ResourceManager.GetString("WinTid_Generell_AbsenceCodeNotFound", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Absence_Setup {
            get {
                return ResourceManager.GetString("WinTid_Generell_Absence_Setup", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Activity {
            get {
                return ResourceManager.GetString("WinTid_Generell_Activity", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ActivityRequired {
            get {
                return ResourceManager.GetString("WinTid_Generell_ActivityRequired", resourceCulture);
            }
        }
        
        public static string Wintid_Generell_AddAllSearchResults {
            get {
                return ResourceManager.GetString("Wintid_Generell_AddAllSearchResults", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AddingNewItemNotSaved {
            get {
                return ResourceManager.GetString("WinTid_Generell_AddingNewItemNotSaved", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AddingNewSetupNotSaved {
            get {
                return ResourceManager.GetString("WinTid_Generell_AddingNewSetupNotSaved", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AdjustingTheFromDate {
            get {
                return ResourceManager.GetString("WinTid_Generell_AdjustingTheFromDate", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AdjustingTheToDate {
            get {
                return ResourceManager.GetString("WinTid_Generell_AdjustingTheToDate", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AdministrativeUser {
            get {
                return ResourceManager.GetString("WinTid_Generell_AdministrativeUser", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AktivSyk {
            get {
                return ResourceManager.GetString("WinTid_Generell_AktivSyk", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AllDatesSavedSuccessfullyBut {
            get {
                return ResourceManager.GetString("WinTid_Generell_AllDatesSavedSuccessfullyBut", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Alle {
            get {
                return ResourceManager.GetString("WinTid_Generell_Alle", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AllowDraggingToCreateTask {
            get {
                return ResourceManager.GetString("WinTid_Generell_AllowDraggingToCreateTask", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AllowedHoursInWeekExceededIfAssigning {
            get {
                return ResourceManager.GetString("WinTid_Generell_AllowedHoursInWeekExceededIfAssigning", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AllowMovingTasks {
            get {
                return ResourceManager.GetString("WinTid_Generell_AllowMovingTasks", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AllowResizingTasks {
            get {
                return ResourceManager.GetString("WinTid_Generell_AllowResizingTasks", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AllRefsMovedToSystemUser {
            get {
                return ResourceManager.GetString("WinTid_Generell_AllRefsMovedToSystemUser", resourceCulture);
            }
        }
        
        public static string Wintid_Generell_AllResultsSelected {
            get {
                return ResourceManager.GetString("Wintid_Generell_AllResultsSelected", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Ansatt {
            get {
                return ResourceManager.GetString("WinTid_Generell_Ansatt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AnsattGodkjent {
            get {
                return ResourceManager.GetString("WinTid_Generell_AnsattGodkjent", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Ansattnavn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Ansattnavn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Ansattnr {
            get {
                return ResourceManager.GetString("WinTid_Generell_Ansattnr", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Antall {
            get {
                return ResourceManager.GetString("WinTid_Generell_Antall", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Apr {
            get {
                return ResourceManager.GetString("WinTid_Generell_Apr", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AreYouSure {
            get {
                return ResourceManager.GetString("WinTid_Generell_AreYouSure", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Assign {
            get {
                return ResourceManager.GetString("WinTid_Generell_Assign", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Aug {
            get {
                return ResourceManager.GetString("WinTid_Generell_Aug", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AvailableExtras {
            get {
                return ResourceManager.GetString("WinTid_Generell_AvailableExtras", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AvailableOptions {
            get {
                return ResourceManager.GetString("WinTid_Generell_AvailableOptions", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Avbryt {
            get {
                return ResourceManager.GetString("WinTid_Generell_Avbryt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Avdeling {
            get {
                return ResourceManager.GetString("WinTid_Generell_Avdeling", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AvdelingNr {
            get {
                return ResourceManager.GetString("WinTid_Generell_AvdelingNr", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Avdelingsnavn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Avdelingsnavn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AvGodkjenn {
            get {
                return ResourceManager.GetString("WinTid_Generell_AvGodkjenn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Avlever {
            get {
                return ResourceManager.GetString("WinTid_Generell_Avlever", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AvleverSplitt1 {
            get {
                return ResourceManager.GetString("WinTid_Generell_AvleverSplitt1", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AvleverSplitt2 {
            get {
                return ResourceManager.GetString("WinTid_Generell_AvleverSplitt2", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_AvventendeSyk {
            get {
                return ResourceManager.GetString("WinTid_Generell_AvventendeSyk", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Beregn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Beregn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Beregnet {
            get {
                return ResourceManager.GetString("WinTid_Generell_Beregnet", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Beregningsskjema {
            get {
                return ResourceManager.GetString("WinTid_Generell_Beregningsskjema", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Beskrivelse {
            get {
                return ResourceManager.GetString("WinTid_Generell_Beskrivelse", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_BlankUt {
            get {
                return ResourceManager.GetString("WinTid_Generell_BlankUt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Breaks {
            get {
                return ResourceManager.GetString("WinTid_Generell_Breaks", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_BrukerNavn {
            get {
                return ResourceManager.GetString("WinTid_Generell_BrukerNavn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_btnBlankut {
            get {
                return ResourceManager.GetString("WinTid_Generell_btnBlankut", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_btnEndre {
            get {
                return ResourceManager.GetString("WinTid_Generell_btnEndre", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_btnNy {
            get {
                return ResourceManager.GetString("WinTid_Generell_btnNy", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_btnSlett {
            get {
                return ResourceManager.GetString("WinTid_Generell_btnSlett", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CalendarNotGeneratedForCurrentYear {
            get {
                return ResourceManager.GetString("WinTid_Generell_CalendarNotGeneratedForCurrentYear", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CalendarNotGeneratedForNextYear {
            get {
                return ResourceManager.GetString("WinTid_Generell_CalendarNotGeneratedForNextYear", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Calendars {
            get {
                return ResourceManager.GetString("WinTid_Generell_Calendars", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CantChangeSchemaOnOneOrMore {
            get {
                return ResourceManager.GetString("WinTid_Generell_CantChangeSchemaOnOneOrMore", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CantChangeTransferredAllocation {
            get {
                return ResourceManager.GetString("WinTid_Generell_CantChangeTransferredAllocation", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CantDeleteInUseSetupByShiftPlan {
            get {
                return ResourceManager.GetString("WinTid_Generell_CantDeleteInUseSetupByShiftPlan", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CantSetEmployeeToJobNoAccessTo {
            get {
                return ResourceManager.GetString("WinTid_Generell_CantSetEmployeeToJobNoAccessTo", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CantUseTimeAfterSchema {
            get {
                return ResourceManager.GetString("WinTid_Generell_CantUseTimeAfterSchema", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CantUseTimeBeforeSchema {
            get {
                return ResourceManager.GetString("WinTid_Generell_CantUseTimeBeforeSchema", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ChangingJobOfFinishedNotAllowed {
            get {
                return ResourceManager.GetString("WinTid_Generell_ChangingJobOfFinishedNotAllowed", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ChangingJobOfStoppedNotAllowed {
            get {
                return ResourceManager.GetString("WinTid_Generell_ChangingJobOfStoppedNotAllowed", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ChooseTimeType {
            get {
                return ResourceManager.GetString("WinTid_Generell_ChooseTimeType", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ChooseValidCalendar {
            get {
                return ResourceManager.GetString("WinTid_Generell_ChooseValidCalendar", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ClearSelection {
            get {
                return ResourceManager.GetString("WinTid_Generell_ClearSelection", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ClickToGoTo {
            get {
                return ResourceManager.GetString("WinTid_Generell_ClickToGoTo", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ClientVersion {
            get {
                return ResourceManager.GetString("WinTid_Generell_ClientVersion", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Code {
            get {
                return ResourceManager.GetString("WinTid_Generell_Code", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CodeMustBe6Numbers {
            get {
                return ResourceManager.GetString("WinTid_Generell_CodeMustBe6Numbers", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CollapseAll {
            get {
                return ResourceManager.GetString("WinTid_Generell_CollapseAll", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CollapseAllOnLoad {
            get {
                return ResourceManager.GetString("WinTid_Generell_CollapseAllOnLoad", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CompetencesSelected {
            get {
                return ResourceManager.GetString("WinTid_Generell_CompetencesSelected", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ConfirmFirmDelete {
            get {
                return ResourceManager.GetString("WinTid_Generell_ConfirmFirmDelete", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ConfirmPassword {
            get {
                return ResourceManager.GetString("WinTid_Generell_ConfirmPassword", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CreateNewOpenEndedPosWithExistingData {
            get {
                return ResourceManager.GetString("WinTid_Generell_CreateNewOpenEndedPosWithExistingData", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CreateNewPosWithExistingData {
            get {
                return ResourceManager.GetString("WinTid_Generell_CreateNewPosWithExistingData", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CtrlClickNewTab {
            get {
                return ResourceManager.GetString("WinTid_Generell_CtrlClickNewTab", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CurrentlyOnPage {
            get {
                return ResourceManager.GetString("WinTid_Generell_CurrentlyOnPage", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_CurrentOwner {
            get {
                return ResourceManager.GetString("WinTid_Generell_CurrentOwner", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Dager {
            get {
                return ResourceManager.GetString("WinTid_Generell_Dager", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DagerAntall {
            get {
                return ResourceManager.GetString("WinTid_Generell_DagerAntall", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DateMustBeTodayOrLater {
            get {
                return ResourceManager.GetString("WinTid_Generell_DateMustBeTodayOrLater", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Dato {
            get {
                return ResourceManager.GetString("WinTid_Generell_Dato", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DayAlreadyHasCheckPoint {
            get {
                return ResourceManager.GetString("WinTid_Generell_DayAlreadyHasCheckPoint", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DayApprovedUnapproveToDelete {
            get {
                return ResourceManager.GetString("WinTid_Generell_DayApprovedUnapproveToDelete", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Dec {
            get {
                return ResourceManager.GetString("WinTid_Generell_Dec", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DeleteUser {
            get {
                return ResourceManager.GetString("WinTid_Generell_DeleteUser", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DeletingAtResignDate {
            get {
                return ResourceManager.GetString("WinTid_Generell_DeletingAtResignDate", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DeletingFailedForUsersInList {
            get {
                return ResourceManager.GetString("WinTid_Generell_DeletingFailedForUsersInList", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DelvisGodkjent {
            get {
                return ResourceManager.GetString("WinTid_Generell_DelvisGodkjent", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DepartmentsSelected {
            get {
                return ResourceManager.GetString("WinTid_Generell_DepartmentsSelected", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Detaljer {
            get {
                return ResourceManager.GetString("WinTid_Generell_Detaljer", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DirectoryNotFound {
            get {
                return ResourceManager.GetString("WinTid_Generell_DirectoryNotFound", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Disabled {
            get {
                return ResourceManager.GetString("WinTid_Generell_Disabled", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DisabledDueToMissingFilters {
            get {
                return ResourceManager.GetString("WinTid_Generell_DisabledDueToMissingFilters", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Dismiss {
            get {
                return ResourceManager.GetString("WinTid_Generell_Dismiss", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DontUseDefaultAdminUserPw {
            get {
                return ResourceManager.GetString("WinTid_Generell_DontUseDefaultAdminUserPw", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Download {
            get {
                return ResourceManager.GetString("WinTid_Generell_Download", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_DuplicateEmailError {
            get {
                return ResourceManager.GetString("WinTid_Generell_DuplicateEmailError", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EditCategoryWarning {
            get {
                return ResourceManager.GetString("WinTid_Generell_EditCategoryWarning", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Egenmelding {
            get {
                return ResourceManager.GetString("WinTid_Generell_Egenmelding", resourceCulture);
            }
        }
        
        public static string Wintid_Generell_Email {
            get {
                return ResourceManager.GetString("Wintid_Generell_Email", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EmailFormatInvalid {
            get {
                return ResourceManager.GetString("WinTid_Generell_EmailFormatInvalid", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EmailLink {
            get {
                return ResourceManager.GetString("WinTid_Generell_EmailLink", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EmployeeHasNoWorkSchemaOnThatDate {
            get {
                return ResourceManager.GetString("WinTid_Generell_EmployeeHasNoWorkSchemaOnThatDate", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EmployeeNumber {
            get {
                return ResourceManager.GetString("WinTid_Generell_EmployeeNumber", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EmployeePositionId {
            get {
                return ResourceManager.GetString("WinTid_Generell_EmployeePositionId", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EmployeeSetup {
            get {
                return ResourceManager.GetString("WinTid_Generell_EmployeeSetup", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Employee_Positions {
            get {
                return ResourceManager.GetString("WinTid_Generell_Employee_Positions", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EnableChangingTransferLimit {
            get {
                return ResourceManager.GetString("WinTid_Generell_EnableChangingTransferLimit", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EncryptionKeyMissing {
            get {
                return ResourceManager.GetString("WinTid_Generell_EncryptionKeyMissing", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EncryptionKeyWrong {
            get {
                return ResourceManager.GetString("WinTid_Generell_EncryptionKeyWrong", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Enter {
            get {
                return ResourceManager.GetString("WinTid_Generell_Enter", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EnterAtLeastThreeCharsOrStarsignsForFirst30 {
            get {
                return ResourceManager.GetString("WinTid_Generell_EnterAtLeastThreeCharsOrStarsignsForFirst30", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EnterCodeFrom2FA {
            get {
                return ResourceManager.GetString("WinTid_Generell_EnterCodeFrom2FA", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EnteringTooManyWrongsWillLockAccount {
            get {
                return ResourceManager.GetString("WinTid_Generell_EnteringTooManyWrongsWillLockAccount", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EnterValidPhoneNumber {
            get {
                return ResourceManager.GetString("WinTid_Generell_EnterValidPhoneNumber", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Epost {
            get {
                return ResourceManager.GetString("WinTid_Generell_Epost", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Etternavn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Etternavn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_EXCEL {
            get {
                return ResourceManager.GetString("WinTid_Generell_EXCEL", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Exclude {
            get {
                return ResourceManager.GetString("WinTid_Generell_Exclude", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ExpandAll {
            get {
                return ResourceManager.GetString("WinTid_Generell_ExpandAll", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ExpandToMakeChanges {
            get {
                return ResourceManager.GetString("WinTid_Generell_ExpandToMakeChanges", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_FailedSavingSomeDates {
            get {
                return ResourceManager.GetString("WinTid_Generell_FailedSavingSomeDates", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_FailedSendingEmailToManager {
            get {
                return ResourceManager.GetString("WinTid_Generell_FailedSendingEmailToManager", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_FailedSendingOutlookAppointmentMail {
            get {
                return ResourceManager.GetString("WinTid_Generell_FailedSendingOutlookAppointmentMail", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Favourites {
            get {
                return ResourceManager.GetString("WinTid_Generell_Favourites", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Feb {
            get {
                return ResourceManager.GetString("WinTid_Generell_Feb", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Ferie {
            get {
                return ResourceManager.GetString("WinTid_Generell_Ferie", resourceCulture);
            }
        }
        
        public static string Wintid_Generell_FileName {
            get {
                return ResourceManager.GetString("Wintid_Generell_FileName", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_FileNotFound {
            get {
                return ResourceManager.GetString("WinTid_Generell_FileNotFound", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_FileOrDirectoryAccessDenied {
            get {
                return ResourceManager.GetString("WinTid_Generell_FileOrDirectoryAccessDenied", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fleks {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fleks", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fleksitid {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fleksitid", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ForbidChangeToDefaultPassword {
            get {
                return ResourceManager.GetString("WinTid_Generell_ForbidChangeToDefaultPassword", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fordelingsgrunnlag {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fordelingsgrunnlag", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fordelt {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fordelt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ForgotYourPassword {
            get {
                return ResourceManager.GetString("WinTid_Generell_ForgotYourPassword", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fornavn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fornavn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Forrige {
            get {
                return ResourceManager.GetString("WinTid_Generell_Forrige", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fra {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fra", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fravaer {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fravaer", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fravaerende {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fravaerende", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Fre {
            get {
                return ResourceManager.GetString("WinTid_Generell_Fre", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_GanttChartOptions {
            get {
                return ResourceManager.GetString("WinTid_Generell_GanttChartOptions", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_GeneralSettings {
            get {
                return ResourceManager.GetString("WinTid_Generell_GeneralSettings", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Generelt {
            get {
                return ResourceManager.GetString("WinTid_Generell_Generelt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Gjenapne {
            get {
                return ResourceManager.GetString("WinTid_Generell_Gjenapne", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_GjenapneSplitt1 {
            get {
                return ResourceManager.GetString("WinTid_Generell_GjenapneSplitt1", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_GjenapneSplitt2 {
            get {
                return ResourceManager.GetString("WinTid_Generell_GjenapneSplitt2", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_GlemtInnogUt {
            get {
                return ResourceManager.GetString("WinTid_Generell_GlemtInnogUt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Glemtut {
            get {
                return ResourceManager.GetString("WinTid_Generell_Glemtut", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Godkjenn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Godkjenn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Godkjenning {
            get {
                return ResourceManager.GetString("WinTid_Generell_Godkjenning", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Godkjent {
            get {
                return ResourceManager.GetString("WinTid_Generell_Godkjent", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_GradertSykRedusertArbeidstid {
            get {
                return ResourceManager.GetString("WinTid_Generell_GradertSykRedusertArbeidstid", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_GradertSykRedusertKapasitet {
            get {
                return ResourceManager.GetString("WinTid_Generell_GradertSykRedusertKapasitet", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Hent {
            get {
                return ResourceManager.GetString("WinTid_Generell_Hent", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Hjelp {
            get {
                return ResourceManager.GetString("WinTid_Generell_Hjelp", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_HoursWorkedThisWeek {
            get {
                return ResourceManager.GetString("WinTid_Generell_HoursWorkedThisWeek", resourceCulture);
            }
        }
        #endregion
    }
}
