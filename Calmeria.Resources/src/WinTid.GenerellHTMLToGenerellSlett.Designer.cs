namespace Calmeria.Resources {
    
    
    public partial class WinTid {
        
        public static string WinTid_Generell_HTML {
            get {
                return ResourceManager.GetString("WinTid_Generell_HTML", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_IkkeGodkjent {
            get {
                return ResourceManager.GetString("WinTid_Generell_IkkeGodkjent", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_IkkeOverfort {
            get {
                return ResourceManager.GetString("WinTid_Generell_IkkeOverfort", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_IkkOt {
            get {
                return ResourceManager.GetString("WinTid_Generell_IkkOt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Include {
            get {
                return ResourceManager.GetString("WinTid_Generell_Include", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Initials {
            get {
                return ResourceManager.GetString("WinTid_Generell_Initials", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Inn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Inn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Innlogging {
            get {
                return ResourceManager.GetString("WinTid_Generell_Innlogging", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_InUse {
            get {
                return ResourceManager.GetString("WinTid_Generell_InUse", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_InvalidPasswordLock {
            get {
                return ResourceManager.GetString("WinTid_Generell_InvalidPasswordLock", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_InvalidTimeFormat {
            get {
                return ResourceManager.GetString("WinTid_Generell_InvalidTimeFormat", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_InvalidZonesDetected {
            get {
                return ResourceManager.GetString("WinTid_Generell_InvalidZonesDetected", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_IssuesDetectedOnTab {
            get {
                return ResourceManager.GetString("WinTid_Generell_IssuesDetectedOnTab", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Items {
            get {
                return ResourceManager.GetString("WinTid_Generell_Items", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_IUnderstandDataCantBeRecovered {
            get {
                return ResourceManager.GetString("WinTid_Generell_IUnderstandDataCantBeRecovered", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Ja {
            get {
                return ResourceManager.GetString("WinTid_Generell_Ja", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Jan {
            get {
                return ResourceManager.GetString("WinTid_Generell_Jan", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Job {
            get {
                return ResourceManager.GetString("WinTid_Generell_Job", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_JobFocusFilterDetails {
            get {
                return ResourceManager.GetString("WinTid_Generell_JobFocusFilterDetails", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_JobStatus {
            get {
                return ResourceManager.GetString("WinTid_Generell_JobStatus", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Jul {
            get {
                return ResourceManager.GetString("WinTid_Generell_Jul", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Jun {
            get {
                return ResourceManager.GetString("WinTid_Generell_Jun", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Kalendere {
            get {
                return ResourceManager.GetString("WinTid_Generell_Kalendere", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Kalendernavn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Kalendernavn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Kategori {
            get {
                return ResourceManager.GetString("WinTid_Generell_Kategori", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Kategorier {
            get {
                return ResourceManager.GetString("WinTid_Generell_Kategorier", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Kl {
            get {
                return ResourceManager.GetString("WinTid_Generell_Kl", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_KlOblig {
            get {
                return ResourceManager.GetString("WinTid_Generell_KlOblig", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Kopi {
            get {
                return ResourceManager.GetString("WinTid_Generell_Kopi", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Korreksjon {
            get {
                return ResourceManager.GetString("WinTid_Generell_Korreksjon", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Korreksjoner {
            get {
                return ResourceManager.GetString("WinTid_Generell_Korreksjoner", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Korrigert {
            get {
                return ResourceManager.GetString("WinTid_Generell_Korrigert", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Leder {
            get {
                return ResourceManager.GetString("WinTid_Generell_Leder", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_LederGodkjent {
            get {
                return ResourceManager.GetString("WinTid_Generell_LederGodkjent", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_LeggTil {
            get {
                return ResourceManager.GetString("WinTid_Generell_LeggTil", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_LimitReachedForMemoryValue {
            get {
                return ResourceManager.GetString("WinTid_Generell_LimitReachedForMemoryValue", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_LoggInn {
            get {
                return ResourceManager.GetString("WinTid_Generell_LoggInn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_LoggUt {
            get {
                return ResourceManager.GetString("WinTid_Generell_LoggUt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_LonnGodkjent {
            get {
                return ResourceManager.GetString("WinTid_Generell_LonnGodkjent", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Lor {
            get {
                return ResourceManager.GetString("WinTid_Generell_Lor", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Lukk {
            get {
                return ResourceManager.GetString("WinTid_Generell_Lukk", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Maaned {
            get {
                return ResourceManager.GetString("WinTid_Generell_Maaned", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Man {
            get {
                return ResourceManager.GetString("WinTid_Generell_Man", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ManageDefaultFavourites {
            get {
                return ResourceManager.GetString("WinTid_Generell_ManageDefaultFavourites", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ManagerSetup {
            get {
                return ResourceManager.GetString("WinTid_Generell_ManagerSetup", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Mar {
            get {
                return ResourceManager.GetString("WinTid_Generell_Mar", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_MaximumFailureCountReachedNextWillBlock {
            get {
                return ResourceManager.GetString("WinTid_Generell_MaximumFailureCountReachedNextWillBlock", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_May {
            get {
                return ResourceManager.GetString("WinTid_Generell_May", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Melding {
            get {
                return ResourceManager.GetString("WinTid_Generell_Melding", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_MinTid {
            get {
                return ResourceManager.GetString("WinTid_Generell_MinTid", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Monstring {
            get {
                return ResourceManager.GetString("WinTid_Generell_Monstring", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_MovePosDataFromPeriodToNextPosition {
            get {
                return ResourceManager.GetString("WinTid_Generell_MovePosDataFromPeriodToNextPosition", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_MovePosDataFromPeriodToPreviousPosition {
            get {
                return ResourceManager.GetString("WinTid_Generell_MovePosDataFromPeriodToPreviousPosition", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_MoveRowDown {
            get {
                return ResourceManager.GetString("WinTid_Generell_MoveRowDown", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_MoveRowUp {
            get {
                return ResourceManager.GetString("WinTid_Generell_MoveRowUp", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_MovingTaskTimeSnapsTo {
            get {
                return ResourceManager.GetString("WinTid_Generell_MovingTaskTimeSnapsTo", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_MustTurnOffWarningForSaving {
            get {
                return ResourceManager.GetString("WinTid_Generell_MustTurnOffWarningForSaving", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NameOrEmployeeId {
            get {
                return ResourceManager.GetString("WinTid_Generell_NameOrEmployeeId", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Navn {
            get {
                return ResourceManager.GetString("WinTid_Generell_Navn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NavnOblig {
            get {
                return ResourceManager.GetString("WinTid_Generell_NavnOblig", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Nei {
            get {
                return ResourceManager.GetString("WinTid_Generell_Nei", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Neste {
            get {
                return ResourceManager.GetString("WinTid_Generell_Neste", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_New {
            get {
                return ResourceManager.GetString("WinTid_Generell_New", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewAssociatedCategory {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewAssociatedCategory", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewCalendar {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewCalendar", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewCostCenter {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewCostCenter", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewEmployee {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewEmployee", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewFromDate {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewFromDate", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewJob {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewJob", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewOvertime {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewOvertime", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewShiftPlan {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewShiftPlan", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewToDate {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewToDate", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NewWageGroup {
            get {
                return ResourceManager.GetString("WinTid_Generell_NewWageGroup", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NextWorkDay {
            get {
                return ResourceManager.GetString("WinTid_Generell_NextWorkDay", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NoAbsenceImportsToList {
            get {
                return ResourceManager.GetString("WinTid_Generell_NoAbsenceImportsToList", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NoAmlSetupWarningsNotDisplayed {
            get {
                return ResourceManager.GetString("WinTid_Generell_NoAmlSetupWarningsNotDisplayed", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NoPhoneNumberAvailable {
            get {
                return ResourceManager.GetString("WinTid_Generell_NoPhoneNumberAvailable", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NoPosition {
            get {
                return ResourceManager.GetString("WinTid_Generell_NoPosition", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NoResults {
            get {
                return ResourceManager.GetString("WinTid_Generell_NoResults", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NormalTid {
            get {
                return ResourceManager.GetString("WinTid_Generell_NormalTid", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_NotRequired {
            get {
                return ResourceManager.GetString("WinTid_Generell_NotRequired", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Nov {
            get {
                return ResourceManager.GetString("WinTid_Generell_Nov", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Nr {
            get {
                return ResourceManager.GetString("WinTid_Generell_Nr", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Nummer {
            get {
                return ResourceManager.GetString("WinTid_Generell_Nummer", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Oct {
            get {
                return ResourceManager.GetString("WinTid_Generell_Oct", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Ok {
            get {
                return ResourceManager.GetString("WinTid_Generell_Ok", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OldFromDate {
            get {
                return ResourceManager.GetString("WinTid_Generell_OldFromDate", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OldToDate {
            get {
                return ResourceManager.GetString("WinTid_Generell_OldToDate", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OnlyShowValidEmployees {
            get {
                return ResourceManager.GetString("WinTid_Generell_OnlyShowValidEmployees", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Ons {
            get {
                return ResourceManager.GetString("WinTid_Generell_Ons", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Oppdater {
            get {
                return ResourceManager.GetString("WinTid_Generell_Oppdater", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Oppsett {
            get {
                return ResourceManager.GetString("WinTid_Generell_Oppsett", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OriginatesFrom {
            get {
                return ResourceManager.GetString("WinTid_Generell_OriginatesFrom", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OtBegrunnelse {
            get {
                return ResourceManager.GetString("WinTid_Generell_OtBegrunnelse", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OtBegrunnelseRapport {
            get {
                return ResourceManager.GetString("WinTid_Generell_OtBegrunnelseRapport", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OutlookCantBeUsedWithSuperusers {
            get {
                return ResourceManager.GetString("WinTid_Generell_OutlookCantBeUsedWithSuperusers", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OverlappingData {
            get {
                return ResourceManager.GetString("WinTid_Generell_OverlappingData", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Overtid {
            get {
                return ResourceManager.GetString("WinTid_Generell_Overtid", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OvertidTilAvspassering {
            get {
                return ResourceManager.GetString("WinTid_Generell_OvertidTilAvspassering", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_OvertimeHoursExceededIfAssigning {
            get {
                return ResourceManager.GetString("WinTid_Generell_OvertimeHoursExceededIfAssigning", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Overview {
            get {
                return ResourceManager.GetString("WinTid_Generell_Overview", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Page {
            get {
                return ResourceManager.GetString("WinTid_Generell_Page", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Passord {
            get {
                return ResourceManager.GetString("WinTid_Generell_Passord", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PathTooLong {
            get {
                return ResourceManager.GetString("WinTid_Generell_PathTooLong", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PDF {
            get {
                return ResourceManager.GetString("WinTid_Generell_PDF", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Periode {
            get {
                return ResourceManager.GetString("WinTid_Generell_Periode", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PeriodNameIsMandatoryField {
            get {
                return ResourceManager.GetString("WinTid_Generell_PeriodNameIsMandatoryField", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PermDeletePosDataFromPriod {
            get {
                return ResourceManager.GetString("WinTid_Generell_PermDeletePosDataFromPriod", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PermDeletePosDataFromPriodToNull {
            get {
                return ResourceManager.GetString("WinTid_Generell_PermDeletePosDataFromPriodToNull", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Pfelt {
            get {
                return ResourceManager.GetString("WinTid_Generell_Pfelt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Pfield {
            get {
                return ResourceManager.GetString("WinTid_Generell_Pfield", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PlannedAbsence {
            get {
                return ResourceManager.GetString("WinTid_Generell_PlannedAbsence", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PleaseCheckYourEmailToResetYourPassword {
            get {
                return ResourceManager.GetString("WinTid_Generell_PleaseCheckYourEmailToResetYourPassword", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PleaseClickHereToLogIn {
            get {
                return ResourceManager.GetString("WinTid_Generell_PleaseClickHereToLogIn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PleaseResetYourPasswordByClicking {
            get {
                return ResourceManager.GetString("WinTid_Generell_PleaseResetYourPasswordByClicking", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Position {
            get {
                return ResourceManager.GetString("WinTid_Generell_Position", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PositionDateChanged {
            get {
                return ResourceManager.GetString("WinTid_Generell_PositionDateChanged", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PositionWillBeOpenEnded {
            get {
                return ResourceManager.GetString("WinTid_Generell_PositionWillBeOpenEnded", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Position_Description {
            get {
                return ResourceManager.GetString("WinTid_Generell_Position_Description", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PreviousWorkDay {
            get {
                return ResourceManager.GetString("WinTid_Generell_PreviousWorkDay", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_PrivacyStatement {
            get {
                return ResourceManager.GetString("WinTid_Generell_PrivacyStatement", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Produksjon {
            get {
                return ResourceManager.GetString("WinTid_Generell_Produksjon", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Profile {
            get {
                return ResourceManager.GetString("WinTid_Generell_Profile", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Project {
            get {
                return ResourceManager.GetString("WinTid_Generell_Project", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Prosjekt {
            get {
                return ResourceManager.GetString("WinTid_Generell_Prosjekt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ProsjektfordelingDelt {
            get {
                return ResourceManager.GetString("WinTid_Generell_ProsjektfordelingDelt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Rapporter {
            get {
                return ResourceManager.GetString("WinTid_Generell_Rapporter", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Recurring {
            get {
                return ResourceManager.GetString("WinTid_Generell_Recurring", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Rediger {
            get {
                return ResourceManager.GetString("WinTid_Generell_Rediger", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_RememberMe {
            get {
                return ResourceManager.GetString("WinTid_Generell_RememberMe", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_RemoveAll {
            get {
                return ResourceManager.GetString("WinTid_Generell_RemoveAll", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ReplacementFromAnotherDepartmentWorkingInThisOne {
            get {
                return ResourceManager.GetString("WinTid_Generell_ReplacementFromAnotherDepartmentWorkingInThisOne", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ReplacementFromThisDepartmentWorkingInAnother {
            get {
                return ResourceManager.GetString("WinTid_Generell_ReplacementFromThisDepartmentWorkingInAnother", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Reports {
            get {
                return ResourceManager.GetString("WinTid_Generell_Reports", resourceCulture);
            }
        }
        
        public static string Wintid_Generell_Required {
            get {
                return ResourceManager.GetString("Wintid_Generell_Required", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ResetPassword {
            get {
                return ResourceManager.GetString("WinTid_Generell_ResetPassword", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ResettingJobStatusNotAllowed {
            get {
                return ResourceManager.GetString("WinTid_Generell_ResettingJobStatusNotAllowed", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ResetYourPassword {
            get {
                return ResourceManager.GetString("WinTid_Generell_ResetYourPassword", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Rest {
            get {
                return ResourceManager.GetString("WinTid_Generell_Rest", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_RestDuring24HExceededIfAssigning {
            get {
                return ResourceManager.GetString("WinTid_Generell_RestDuring24HExceededIfAssigning", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_RestOfDay {
            get {
                return ResourceManager.GetString("WinTid_Generell_RestOfDay", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Resultat {
            get {
                return ResourceManager.GetString("WinTid_Generell_Resultat", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ResultattypeFravaer {
            get {
                return ResourceManager.GetString("WinTid_Generell_ResultattypeFravaer", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ResultattypeOvertidTillegg {
            get {
                return ResourceManager.GetString("WinTid_Generell_ResultattypeOvertidTillegg", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ResultattypeSaldi {
            get {
                return ResourceManager.GetString("WinTid_Generell_ResultattypeSaldi", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_RetryImport {
            get {
                return ResourceManager.GetString("WinTid_Generell_RetryImport", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ReturnToLogin {
            get {
                return ResourceManager.GetString("WinTid_Generell_ReturnToLogin", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_RoundingOff {
            get {
                return ResourceManager.GetString("WinTid_Generell_RoundingOff", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SameDay {
            get {
                return ResourceManager.GetString("WinTid_Generell_SameDay", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SameHolidayTypeWithSameNameAlreadySelected {
            get {
                return ResourceManager.GetString("WinTid_Generell_SameHolidayTypeWithSameNameAlreadySelected", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SaveCalculationRule {
            get {
                return ResourceManager.GetString("WinTid_Generell_SaveCalculationRule", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SchemaEnds {
            get {
                return ResourceManager.GetString("WinTid_Generell_SchemaEnds", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SchemaStarts {
            get {
                return ResourceManager.GetString("WinTid_Generell_SchemaStarts", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SearchFrom {
            get {
                return ResourceManager.GetString("WinTid_Generell_SearchFrom", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectCompetences {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectCompetences", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectedCombinationOvertPfieldLimit {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectedCombinationOvertPfieldLimit", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectedEmployeeNotFound {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectedEmployeeNotFound", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectedEmployeeNotFoundRefresh {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectedEmployeeNotFoundRefresh", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectedExtras {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectedExtras", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectedOptions {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectedOptions", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectItem {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectItem", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectNumber {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectNumber", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectSomeWildcardsOrLessPfields {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectSomeWildcardsOrLessPfields", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectStatuses {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectStatuses", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SelectWageGroup {
            get {
                return ResourceManager.GetString("WinTid_Generell_SelectWageGroup", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Send {
            get {
                return ResourceManager.GetString("WinTid_Generell_Send", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SendEpost {
            get {
                return ResourceManager.GetString("WinTid_Generell_SendEpost", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SendNotificationsForManagers {
            get {
                return ResourceManager.GetString("WinTid_Generell_SendNotificationsForManagers", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SendSms {
            get {
                return ResourceManager.GetString("WinTid_Generell_SendSms", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Sep {
            get {
                return ResourceManager.GetString("WinTid_Generell_Sep", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ServerVersion {
            get {
                return ResourceManager.GetString("WinTid_Generell_ServerVersion", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SetupType {
            get {
                return ResourceManager.GetString("WinTid_Generell_SetupType", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ShowHideCalendar {
            get {
                return ResourceManager.GetString("WinTid_Generell_ShowHideCalendar", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ShowHideDetails {
            get {
                return ResourceManager.GetString("WinTid_Generell_ShowHideDetails", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ShowHideEmployeeTree {
            get {
                return ResourceManager.GetString("WinTid_Generell_ShowHideEmployeeTree", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ShowHoursAsDecimals {
            get {
                return ResourceManager.GetString("WinTid_Generell_ShowHoursAsDecimals", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ShowInactive {
            get {
                return ResourceManager.GetString("WinTid_Generell_ShowInactive", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ShowSchemasNotInUse {
            get {
                return ResourceManager.GetString("WinTid_Generell_ShowSchemasNotInUse", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ShowSickLeaveCheckpointsNotifications {
            get {
                return ResourceManager.GetString("WinTid_Generell_ShowSickLeaveCheckpointsNotifications", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_ShowXNotInUse {
            get {
                return ResourceManager.GetString("WinTid_Generell_ShowXNotInUse", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SickLeaveCheckPoint {
            get {
                return ResourceManager.GetString("WinTid_Generell_SickLeaveCheckPoint", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SkjemaNavn {
            get {
                return ResourceManager.GetString("WinTid_Generell_SkjemaNavn", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Skoft {
            get {
                return ResourceManager.GetString("WinTid_Generell_Skoft", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_SkrivUt {
            get {
                return ResourceManager.GetString("WinTid_Generell_SkrivUt", resourceCulture);
            }
        }
        
        public static string WinTid_Generell_Slett {
            get {
                return ResourceManager.GetString("WinTid_Generell_Slett", resourceCulture);
            }
        }
    }
}
