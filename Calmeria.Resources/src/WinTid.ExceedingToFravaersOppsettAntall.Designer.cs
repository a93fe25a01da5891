namespace Calmeria.Resources {
    public partial class WinTid {
        
        public static string Exceeding8WeeksAverageWorkHours {
            get {
                return ResourceManager.GetString("Exceeding8WeeksAverageWorkHours", resourceCulture);
            }
        }
        
        public static string ExceedingDailyWorkHours {
            get {
                return ResourceManager.GetString("ExceedingDailyWorkHours", resourceCulture);
            }
        }
        
        public static string ExceedingLimitOfAmlSetup {
            get {
                return ResourceManager.GetString("ExceedingLimitOfAmlSetup", resourceCulture);
            }
        }
        
        public static string ExceedingStipulatedWeeklyWorkHours {
            get {
                return ResourceManager.GetString("ExceedingStipulatedWeeklyWorkHours", resourceCulture);
            }
        }
        
        public static string ExceedingWeeklyOvertime {
            get {
                return ResourceManager.GetString("ExceedingWeeklyOvertime", resourceCulture);
            }
        }
        
        public static string ExceedingWeeklyWorkHours {
            get {
                return ResourceManager.GetString("ExceedingWeeklyWorkHours", resourceCulture);
            }
        }
        
        public static string ExcludeTheLatestYDays {
            get {
                return ResourceManager.GetString("ExcludeTheLatestYDays", resourceCulture);
            }
        }
        
        public static string ExecuteTransfer {
            get {
                return ResourceManager.GetString("ExecuteTransfer", resourceCulture);
            }
        }
        
        public static string ExistingPosition {
            get {
                return ResourceManager.GetString("ExistingPosition", resourceCulture);
            }
        }
        
        public static string ExistingShifts {
            get {
                return ResourceManager.GetString("ExistingShifts", resourceCulture);
            }
        }
        
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        public static string Expand {
            get {
                return ResourceManager.GetString("Expand", resourceCulture);
            }
        }
        
        public static string ExpectedHours {
            get {
                return ResourceManager.GetString("ExpectedHours", resourceCulture);
            }
        }
        
        public static string ExplicitAssignment {
            get {
                return ResourceManager.GetString("ExplicitAssignment", resourceCulture);
            }
        }
        
        public static string ExplicitAssignmentInfo {
            get {
                return ResourceManager.GetString("ExplicitAssignmentInfo", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        public static string ExportConfigurationApiConfigurationInvalidError {
            get {
                return ResourceManager.GetString("ExportConfigurationApiConfigurationInvalidError", resourceCulture);
            }
        }
        
        public static string ExportConfigurationJsonFieldNameAndFieldGroupAreSame {
            get {
                return ResourceManager.GetString("ExportConfigurationJsonFieldNameAndFieldGroupAreSame", resourceCulture);
            }
        }
        
        public static string ExportedFileToPath {
            get {
                return ResourceManager.GetString("ExportedFileToPath", resourceCulture);
            }
        }
        
        public static string ExportFileNameError {
            get {
                return ResourceManager.GetString("ExportFileNameError", resourceCulture);
            }
        }
        
        public static string ExportFilePathError {
            get {
                return ResourceManager.GetString("ExportFilePathError", resourceCulture);
            }
        }
        
        public static string ExportFilePathPrefixViolation {
            get {
                return ResourceManager.GetString("ExportFilePathPrefixViolation", resourceCulture);
            }
        }
        
        public static string ExportMandatoryJsonColumnsAreEmpty {
            get {
                return ResourceManager.GetString("ExportMandatoryJsonColumnsAreEmpty", resourceCulture);
            }
        }
        
        public static string ExportMandatoryJsonColumnsAreEmptyWithFieldValue {
            get {
                return ResourceManager.GetString("ExportMandatoryJsonColumnsAreEmptyWithFieldValue", resourceCulture);
            }
        }
        
        public static string ExportPreviousMonthsError {
            get {
                return ResourceManager.GetString("ExportPreviousMonthsError", resourceCulture);
            }
        }
        
        public static string ExportResultIn {
            get {
                return ResourceManager.GetString("ExportResultIn", resourceCulture);
            }
        }
        
        public static string ExportSetupDoesNotExist {
            get {
                return ResourceManager.GetString("ExportSetupDoesNotExist", resourceCulture);
            }
        }
        
        public static string ExportSumHoursOnly {
            get {
                return ResourceManager.GetString("ExportSumHoursOnly", resourceCulture);
            }
        }
        
        public static string ExportToApi {
            get {
                return ResourceManager.GetString("ExportToApi", resourceCulture);
            }
        }
        
        public static string ExportToApiExportToTables {
            get {
                return ResourceManager.GetString("ExportToApiExportToTables", resourceCulture);
            }
        }
        
        public static string ExportToApiHasRejectedResults {
            get {
                return ResourceManager.GetString("ExportToApiHasRejectedResults", resourceCulture);
            }
        }
        
        public static string ExportToApiNewRowsSent {
            get {
                return ResourceManager.GetString("ExportToApiNewRowsSent", resourceCulture);
            }
        }
        
        public static string ExportToApiRejectedRowsDismissed {
            get {
                return ResourceManager.GetString("ExportToApiRejectedRowsDismissed", resourceCulture);
            }
        }
        
        public static string ExportToApiRejectedRowsReSent {
            get {
                return ResourceManager.GetString("ExportToApiRejectedRowsReSent", resourceCulture);
            }
        }
        
        public static string ExportToApiResendUnconfirmedTransactions {
            get {
                return ResourceManager.GetString("ExportToApiResendUnconfirmedTransactions", resourceCulture);
            }
        }
        
        public static string ExportToApiResendUnconfirmedTransactionsOlderThan {
            get {
                return ResourceManager.GetString("ExportToApiResendUnconfirmedTransactionsOlderThan", resourceCulture);
            }
        }
        
        public static string ExportToApiUnconfirmedTransactionsReSent {
            get {
                return ResourceManager.GetString("ExportToApiUnconfirmedTransactionsReSent", resourceCulture);
            }
        }
        
        public static string ExportToPath {
            get {
                return ResourceManager.GetString("ExportToPath", resourceCulture);
            }
        }
        
        public static string ExportType {
            get {
                return ResourceManager.GetString("ExportType", resourceCulture);
            }
        }
        
        public static string ExportTypeAbsence {
            get {
                return ResourceManager.GetString("ExportTypeAbsence", resourceCulture);
            }
        }
        
        public static string ExportTypeConfiguration {
            get {
                return ResourceManager.GetString("ExportTypeConfiguration", resourceCulture);
            }
        }
        
        public static string ExportTypeCostCenter {
            get {
                return ResourceManager.GetString("ExportTypeCostCenter", resourceCulture);
            }
        }
        
        public static string ExportTypeMustering {
            get {
                return ResourceManager.GetString("ExportTypeMustering", resourceCulture);
            }
        }
        
        public static string ExportTypeProduction {
            get {
                return ResourceManager.GetString("ExportTypeProduction", resourceCulture);
            }
        }
        
        public static string ExportTypeSchema {
            get {
                return ResourceManager.GetString("ExportTypeSchema", resourceCulture);
            }
        }
        
        public static string ExportTypeSwedishSchema {
            get {
                return ResourceManager.GetString("ExportTypeSwedishSchema", resourceCulture);
            }
        }
        
        public static string ExportUserInput {
            get {
                return ResourceManager.GetString("ExportUserInput", resourceCulture);
            }
        }
        
        public static string ExternalAbsencecode {
            get {
                return ResourceManager.GetString("ExternalAbsencecode", resourceCulture);
            }
        }
        
        public static string ExternalAccessToWintidDisabledFromSetup {
            get {
                return ResourceManager.GetString("ExternalAccessToWintidDisabledFromSetup", resourceCulture);
            }
        }
        
        public static string ExternalEmployeeId {
            get {
                return ResourceManager.GetString("ExternalEmployeeId", resourceCulture);
            }
        }
        
        public static string ExternalId {
            get {
                return ResourceManager.GetString("ExternalId", resourceCulture);
            }
        }
        
        public static string ExternalLinks {
            get {
                return ResourceManager.GetString("ExternalLinks", resourceCulture);
            }
        }
        
        public static string ExternalPositionId {
            get {
                return ResourceManager.GetString("ExternalPositionId", resourceCulture);
            }
        }
        
        public static string ExternalProjectAllocationUnApproved {
            get {
                return ResourceManager.GetString("ExternalProjectAllocationUnApproved", resourceCulture);
            }
        }
        
        public static string ExternalSystem {
            get {
                return ResourceManager.GetString("ExternalSystem", resourceCulture);
            }
        }
        
        public static string ExtraCreated {
            get {
                return ResourceManager.GetString("ExtraCreated", resourceCulture);
            }
        }
        
        public static string ExtraDeleted {
            get {
                return ResourceManager.GetString("ExtraDeleted", resourceCulture);
            }
        }
        
        public static string ExtraHoursZone {
            get {
                return ResourceManager.GetString("ExtraHoursZone", resourceCulture);
            }
        }
        
        public static string Extras {
            get {
                return ResourceManager.GetString("Extras", resourceCulture);
            }
        }
        
        public static string ExtrasCouldNotDeleteCategory {
            get {
                return ResourceManager.GetString("ExtrasCouldNotDeleteCategory", resourceCulture);
            }
        }
        
        public static string ExtrasCouldNotDeleteInUse {
            get {
                return ResourceManager.GetString("ExtrasCouldNotDeleteInUse", resourceCulture);
            }
        }
        
        public static string ExtrasDetails {
            get {
                return ResourceManager.GetString("ExtrasDetails", resourceCulture);
            }
        }
        
        public static string ExtraShift {
            get {
                return ResourceManager.GetString("ExtraShift", resourceCulture);
            }
        }
        
        public static string ExtrasHours {
            get {
                return ResourceManager.GetString("ExtrasHours", resourceCulture);
            }
        }
        
        public static string ExtrasIsTravel {
            get {
                return ResourceManager.GetString("ExtrasIsTravel", resourceCulture);
            }
        }
        
        public static string ExtrasName {
            get {
                return ResourceManager.GetString("ExtrasName", resourceCulture);
            }
        }
        
        public static string ExtrasNameAlreadyInUse {
            get {
                return ResourceManager.GetString("ExtrasNameAlreadyInUse", resourceCulture);
            }
        }
        
        public static string ExtrasNr {
            get {
                return ResourceManager.GetString("ExtrasNr", resourceCulture);
            }
        }
        
        public static string ExtrasNrAlreadyInUse {
            get {
                return ResourceManager.GetString("ExtrasNrAlreadyInUse", resourceCulture);
            }
        }
        
        public static string ExtrasOverview {
            get {
                return ResourceManager.GetString("ExtrasOverview", resourceCulture);
            }
        }
        
        public static string ExtrasType {
            get {
                return ResourceManager.GetString("ExtrasType", resourceCulture);
            }
        }
        
        public static string ExtrasUpdateCategory {
            get {
                return ResourceManager.GetString("ExtrasUpdateCategory", resourceCulture);
            }
        }
        
        public static string ExtrasWithDescriptionReport {
            get {
                return ResourceManager.GetString("ExtrasWithDescriptionReport", resourceCulture);
            }
        }
        
        public static string ExtrasWithDescriptionReportEmployeeFunction {
            get {
                return ResourceManager.GetString("ExtrasWithDescriptionReportEmployeeFunction", resourceCulture);
            }
        }
        
        public static string ExtrasWithDescriptionReportIncludeCostCenter {
            get {
                return ResourceManager.GetString("ExtrasWithDescriptionReportIncludeCostCenter", resourceCulture);
            }
        }
        
        public static string ExtrasWithDescriptionReportIncludeJob {
            get {
                return ResourceManager.GetString("ExtrasWithDescriptionReportIncludeJob", resourceCulture);
            }
        }
        
        public static string ExtrasWithDescriptionReportIncludeMustering {
            get {
                return ResourceManager.GetString("ExtrasWithDescriptionReportIncludeMustering", resourceCulture);
            }
        }
        
        public static string ExtraUpdated {
            get {
                return ResourceManager.GetString("ExtraUpdated", resourceCulture);
            }
        }
        
        public static string ExtraWithDuplicateZones {
            get {
                return ResourceManager.GetString("ExtraWithDuplicateZones", resourceCulture);
            }
        }
        
        public static string FailedCalculatingPositionsInChain {
            get {
                return ResourceManager.GetString("FailedCalculatingPositionsInChain", resourceCulture);
            }
        }
        
        public static string FailedDeletingGroup {
            get {
                return ResourceManager.GetString("FailedDeletingGroup", resourceCulture);
            }
        }
        
        public static string FailedDeletingShifts {
            get {
                return ResourceManager.GetString("FailedDeletingShifts", resourceCulture);
            }
        }
        
        public static string FailedLoadingData {
            get {
                return ResourceManager.GetString("FailedLoadingData", resourceCulture);
            }
        }
        
        public static string FailedPublishingShifts {
            get {
                return ResourceManager.GetString("FailedPublishingShifts", resourceCulture);
            }
        }
        
        public static string FailedSavingAbsences {
            get {
                return ResourceManager.GetString("FailedSavingAbsences", resourceCulture);
            }
        }
        
        public static string FailedSavingCostCenter {
            get {
                return ResourceManager.GetString("FailedSavingCostCenter", resourceCulture);
            }
        }
        
        public static string FailedToFindAbsenceZoneEnd {
            get {
                return ResourceManager.GetString("FailedToFindAbsenceZoneEnd", resourceCulture);
            }
        }
        
        public static string FailedToGetApprovalData {
            get {
                return ResourceManager.GetString("FailedToGetApprovalData", resourceCulture);
            }
        }
        
        public static string FailedToGetSpecifiedPeriodSelectingLastValidDate {
            get {
                return ResourceManager.GetString("FailedToGetSpecifiedPeriodSelectingLastValidDate", resourceCulture);
            }
        }
        
        public static string FailedTransactionsOverview {
            get {
                return ResourceManager.GetString("FailedTransactionsOverview", resourceCulture);
            }
        }
        
        public static string FailureSavingNewShiftPlanData {
            get {
                return ResourceManager.GetString("FailureSavingNewShiftPlanData", resourceCulture);
            }
        }
        
        public static string FailureUpdatingExistingShiftPlanData {
            get {
                return ResourceManager.GetString("FailureUpdatingExistingShiftPlanData", resourceCulture);
            }
        }
        
        public static string FantikkeAngittKalender {
            get {
                return ResourceManager.GetString("FantikkeAngittKalender", resourceCulture);
            }
        }
        
        public static string FantikkeFastJobb {
            get {
                return ResourceManager.GetString("FantikkeFastJobb", resourceCulture);
            }
        }
        
        public static string FantikkeJobbVedForrigeJobbstempling {
            get {
                return ResourceManager.GetString("FantikkeJobbVedForrigeJobbstempling", resourceCulture);
            }
        }
        
        public static string FastPfelt1 {
            get {
                return ResourceManager.GetString("FastPfelt1", resourceCulture);
            }
        }
        
        public static string FastPfelt2 {
            get {
                return ResourceManager.GetString("FastPfelt2", resourceCulture);
            }
        }
        
        public static string FastPfelt3 {
            get {
                return ResourceManager.GetString("FastPfelt3", resourceCulture);
            }
        }
        
        public static string FastPfelt4 {
            get {
                return ResourceManager.GetString("FastPfelt4", resourceCulture);
            }
        }
        
        public static string FastPfelt5 {
            get {
                return ResourceManager.GetString("FastPfelt5", resourceCulture);
            }
        }
        
        public static string FavouriteAddedOnlyFromParent {
            get {
                return ResourceManager.GetString("FavouriteAddedOnlyFromParent", resourceCulture);
            }
        }
        
        public static string FavouriteMenuItems {
            get {
                return ResourceManager.GetString("FavouriteMenuItems", resourceCulture);
            }
        }
        
        public static string FavouriteMenuItemsFor {
            get {
                return ResourceManager.GetString("FavouriteMenuItemsFor", resourceCulture);
            }
        }
        
        public static string FavouriteMenuItemsNotFitting {
            get {
                return ResourceManager.GetString("FavouriteMenuItemsNotFitting", resourceCulture);
            }
        }
        
        public static string FavouriteRemovedOnlyFromParent {
            get {
                return ResourceManager.GetString("FavouriteRemovedOnlyFromParent", resourceCulture);
            }
        }
        
        public static string February {
            get {
                return ResourceManager.GetString("February", resourceCulture);
            }
        }
        
        public static string FebruaryShort {
            get {
                return ResourceManager.GetString("FebruaryShort", resourceCulture);
            }
        }
        
        public static string FelxTimeWithSone {
            get {
                return ResourceManager.GetString("FelxTimeWithSone", resourceCulture);
            }
        }
        
        public static string FelxTimeWorkHours {
            get {
                return ResourceManager.GetString("FelxTimeWorkHours", resourceCulture);
            }
        }
        
        public static string FerdigTotaltFerdigUtGaatt {
            get {
                return ResourceManager.GetString("FerdigTotaltFerdigUtGaatt", resourceCulture);
            }
        }
        
        public static string Ferieoverforing {
            get {
                return ResourceManager.GetString("Ferieoverforing", resourceCulture);
            }
        }
        
        public static string FieldMustBeBetween {
            get {
                return ResourceManager.GetString("FieldMustBeBetween", resourceCulture);
            }
        }
        
        public static string FieldValueGridLengthError {
            get {
                return ResourceManager.GetString("FieldValueGridLengthError", resourceCulture);
            }
        }
        
        public static string FieldValueMustBeUnique {
            get {
                return ResourceManager.GetString("FieldValueMustBeUnique", resourceCulture);
            }
        }
        
        public static string FileAction {
            get {
                return ResourceManager.GetString("FileAction", resourceCulture);
            }
        }
        
        public static string FileAlreadyExistsAtPathAborting {
            get {
                return ResourceManager.GetString("FileAlreadyExistsAtPathAborting", resourceCulture);
            }
        }
        
        public static string FileArea {
            get {
                return ResourceManager.GetString("FileArea", resourceCulture);
            }
        }
        
        public static string FileExistsErrorMessage {
            get {
                return ResourceManager.GetString("FileExistsErrorMessage", resourceCulture);
            }
        }
        
        public static string FilePathStartMissingInSystem {
            get {
                return ResourceManager.GetString("FilePathStartMissingInSystem", resourceCulture);
            }
        }
        
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        public static string FilterAbsenceWarningsToShow {
            get {
                return ResourceManager.GetString("FilterAbsenceWarningsToShow", resourceCulture);
            }
        }
        
        public static string FilterActive {
            get {
                return ResourceManager.GetString("FilterActive", resourceCulture);
            }
        }
        
        public static string FilterByAppliesToDate {
            get {
                return ResourceManager.GetString("FilterByAppliesToDate", resourceCulture);
            }
        }
        
        public static string FilterByAssignmentType {
            get {
                return ResourceManager.GetString("FilterByAssignmentType", resourceCulture);
            }
        }
        
        public static string FilterByDay {
            get {
                return ResourceManager.GetString("FilterByDay", resourceCulture);
            }
        }
        
        public static string FilterByDepartments {
            get {
                return ResourceManager.GetString("FilterByDepartments", resourceCulture);
            }
        }
        
        public static string FilterByEmployees {
            get {
                return ResourceManager.GetString("FilterByEmployees", resourceCulture);
            }
        }
        
        public static string FilterByLogEventType {
            get {
                return ResourceManager.GetString("FilterByLogEventType", resourceCulture);
            }
        }
        
        public static string FilterByLogTime {
            get {
                return ResourceManager.GetString("FilterByLogTime", resourceCulture);
            }
        }
        
        public static string FilterByManagers {
            get {
                return ResourceManager.GetString("FilterByManagers", resourceCulture);
            }
        }
        
        public static string FilterBySkills {
            get {
                return ResourceManager.GetString("FilterBySkills", resourceCulture);
            }
        }
        
        public static string FilterByStatuses {
            get {
                return ResourceManager.GetString("FilterByStatuses", resourceCulture);
            }
        }
        
        public static string FilterCategoryWarningsToShow {
            get {
                return ResourceManager.GetString("FilterCategoryWarningsToShow", resourceCulture);
            }
        }
        
        public static string FilterChangedByData {
            get {
                return ResourceManager.GetString("FilterChangedByData", resourceCulture);
            }
        }
        
        public static string FilterChangeTypes {
            get {
                return ResourceManager.GetString("FilterChangeTypes", resourceCulture);
            }
        }
        
        public static string FilteredOut {
            get {
                return ResourceManager.GetString("FilteredOut", resourceCulture);
            }
        }
        
        public static string FilteredOutShift {
            get {
                return ResourceManager.GetString("FilteredOutShift", resourceCulture);
            }
        }
        
        public static string FilterFor {
            get {
                return ResourceManager.GetString("FilterFor", resourceCulture);
            }
        }
        
        public static string FilterLogData {
            get {
                return ResourceManager.GetString("FilterLogData", resourceCulture);
            }
        }
        
        public static string FilterRegistrationStatuses {
            get {
                return ResourceManager.GetString("FilterRegistrationStatuses", resourceCulture);
            }
        }
        
        public static string FilterResults {
            get {
                return ResourceManager.GetString("FilterResults", resourceCulture);
            }
        }
        
        public static string Filters {
            get {
                return ResourceManager.GetString("Filters", resourceCulture);
            }
        }
        
        public static string FilterShifts {
            get {
                return ResourceManager.GetString("FilterShifts", resourceCulture);
            }
        }
        
        public static string FiltersRowData {
            get {
                return ResourceManager.GetString("FiltersRowData", resourceCulture);
            }
        }
        
        public static string FilterStatuses {
            get {
                return ResourceManager.GetString("FilterStatuses", resourceCulture);
            }
        }
        
        public static string FilterSubjectData {
            get {
                return ResourceManager.GetString("FilterSubjectData", resourceCulture);
            }
        }
        
        public static string FiltrerAnsatte {
            get {
                return ResourceManager.GetString("FiltrerAnsatte", resourceCulture);
            }
        }
        
        public static string FindEmployee {
            get {
                return ResourceManager.GetString("FindEmployee", resourceCulture);
            }
        }
        
        public static string FindReplacements {
            get {
                return ResourceManager.GetString("FindReplacements", resourceCulture);
            }
        }
        
        public static string FindReplacemnts {
            get {
                return ResourceManager.GetString("FindReplacemnts", resourceCulture);
            }
        }
        
        public static string FindViolations {
            get {
                return ResourceManager.GetString("FindViolations", resourceCulture);
            }
        }
        
        public static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        public static string FinishedInitializingData {
            get {
                return ResourceManager.GetString("FinishedInitializingData", resourceCulture);
            }
        }
        
        public static string FinnesIkkeKsteder {
            get {
                return ResourceManager.GetString("FinnesIkkeKsteder", resourceCulture);
            }
        }
        
        public static string FireProtectionManager {
            get {
                return ResourceManager.GetString("FireProtectionManager", resourceCulture);
            }
        }
        
        public static string Firm {
            get {
                return ResourceManager.GetString("Firm", resourceCulture);
            }
        }
        
        public static string Firma {
            get {
                return ResourceManager.GetString("Firma", resourceCulture);
            }
        }
        
        public static string FirmaFormAvtaletypeForEgenmeldinger {
            get {
                return ResourceManager.GetString("FirmaFormAvtaletypeForEgenmeldinger", resourceCulture);
            }
        }
        
        public static string FirmaFormBenyttSysteminnstilling {
            get {
                return ResourceManager.GetString("FirmaFormBenyttSysteminnstilling", resourceCulture);
            }
        }
        
        public static string FirmaFormFrimaNavn {
            get {
                return ResourceManager.GetString("FirmaFormFrimaNavn", resourceCulture);
            }
        }
        
        public static string FirmaFormJobbProduksjon {
            get {
                return ResourceManager.GetString("FirmaFormJobbProduksjon", resourceCulture);
            }
        }
        
        public static string FirmaFormJobbProduskjonOgMonstring {
            get {
                return ResourceManager.GetString("FirmaFormJobbProduskjonOgMonstring", resourceCulture);
            }
        }
        
        public static string FirmaFormKostnadsstedogMonstring {
            get {
                return ResourceManager.GetString("FirmaFormKostnadsstedogMonstring", resourceCulture);
            }
        }
        
        public static string FirmaFormKostnadstedOppsett {
            get {
                return ResourceManager.GetString("FirmaFormKostnadstedOppsett", resourceCulture);
            }
        }
        
        public static string FirmaFormKunneIkkeSletteFirmaAlleredeIBruk {
            get {
                return ResourceManager.GetString("FirmaFormKunneIkkeSletteFirmaAlleredeIBruk", resourceCulture);
            }
        }
        
        public static string FirmaFormNavnAlleredeIBruk {
            get {
                return ResourceManager.GetString("FirmaFormNavnAlleredeIBruk", resourceCulture);
            }
        }
        
        public static string FirmaFormNr {
            get {
                return ResourceManager.GetString("FirmaFormNr", resourceCulture);
            }
        }
        
        public static string FirmaFormNrAlleredeIBruk {
            get {
                return ResourceManager.GetString("FirmaFormNrAlleredeIBruk", resourceCulture);
            }
        }
        
        public static string FirmaFormOrganisasjon {
            get {
                return ResourceManager.GetString("FirmaFormOrganisasjon", resourceCulture);
            }
        }
        
        public static string FirmaFormStartDatoFroTellingAvEgenmedlinger {
            get {
                return ResourceManager.GetString("FirmaFormStartDatoFroTellingAvEgenmedlinger", resourceCulture);
            }
        }
        
        public static string FirmaFormVariableTilleggRegistrerespaa {
            get {
                return ResourceManager.GetString("FirmaFormVariableTilleggRegistrerespaa", resourceCulture);
            }
        }
        
        public static string FirmId {
            get {
                return ResourceManager.GetString("FirmId", resourceCulture);
            }
        }
        
        public static string FirmName {
            get {
                return ResourceManager.GetString("FirmName", resourceCulture);
            }
        }
        
        public static string First {
            get {
                return ResourceManager.GetString("First", resourceCulture);
            }
        }
        
        public static string FirstAbsenceStartsOn {
            get {
                return ResourceManager.GetString("FirstAbsenceStartsOn", resourceCulture);
            }
        }
        
        public static string FirstName {
            get {
                return ResourceManager.GetString("FirstName", resourceCulture);
            }
        }
        
        public static string FirstOwnerlessDataInstanceAlreadyVisible {
            get {
                return ResourceManager.GetString("FirstOwnerlessDataInstanceAlreadyVisible", resourceCulture);
            }
        }
        
        public static string FirstRegistrationOnDayConflictsWithPreviousRegistrationOnDay {
            get {
                return ResourceManager.GetString("FirstRegistrationOnDayConflictsWithPreviousRegistrationOnDay", resourceCulture);
            }
        }
        
        public static string FirstSubstitute {
            get {
                return ResourceManager.GetString("FirstSubstitute", resourceCulture);
            }
        }
        
        public static string FitToScreen {
            get {
                return ResourceManager.GetString("FitToScreen", resourceCulture);
            }
        }
        
        public static string FixedHoliday {
            get {
                return ResourceManager.GetString("FixedHoliday", resourceCulture);
            }
        }
        
        public static string FixedHolidayCouldNotDelete {
            get {
                return ResourceManager.GetString("FixedHolidayCouldNotDelete", resourceCulture);
            }
        }
        
        public static string FixedHolidayDayAndMonthAlreadyExists {
            get {
                return ResourceManager.GetString("FixedHolidayDayAndMonthAlreadyExists", resourceCulture);
            }
        }
        
        public static string FixedHolidayDayMissing {
            get {
                return ResourceManager.GetString("FixedHolidayDayMissing", resourceCulture);
            }
        }
        
        public static string FixedHolidayInvalidDayAndMonth {
            get {
                return ResourceManager.GetString("FixedHolidayInvalidDayAndMonth", resourceCulture);
            }
        }
        
        public static string FixedHolidayMonthMissing {
            get {
                return ResourceManager.GetString("FixedHolidayMonthMissing", resourceCulture);
            }
        }
        
        public static string FixedHolidayName {
            get {
                return ResourceManager.GetString("FixedHolidayName", resourceCulture);
            }
        }
        
        public static string FixedHolidayNameAlreadyInUse {
            get {
                return ResourceManager.GetString("FixedHolidayNameAlreadyInUse", resourceCulture);
            }
        }
        
        public static string FixedHolidays {
            get {
                return ResourceManager.GetString("FixedHolidays", resourceCulture);
            }
        }
        
        public static string FixedHolidayType {
            get {
                return ResourceManager.GetString("FixedHolidayType", resourceCulture);
            }
        }
        
        public static string FixedValueForHolidays {
            get {
                return ResourceManager.GetString("FixedValueForHolidays", resourceCulture);
            }
        }
        
        public static string FlexibleBreak {
            get {
                return ResourceManager.GetString("FlexibleBreak", resourceCulture);
            }
        }
        
        public static string FM_IngenPfeltValgt {
            get {
                return ResourceManager.GetString("FM_IngenPfeltValgt", resourceCulture);
            }
        }
        
        public static string FocusSelectedEmployee {
            get {
                return ResourceManager.GetString("FocusSelectedEmployee", resourceCulture);
            }
        }
        
        public static string FollowupSetupId {
            get {
                return ResourceManager.GetString("FollowupSetupId", resourceCulture);
            }
        }
        
        public static string FomEmployeeNr {
            get {
                return ResourceManager.GetString("FomEmployeeNr", resourceCulture);
            }
        }
        
        public static string For {
            get {
                return ResourceManager.GetString("For", resourceCulture);
            }
        }
        
        public static string ForbidChangeToDefaultPassword {
            get {
                return ResourceManager.GetString("ForbidChangeToDefaultPassword", resourceCulture);
            }
        }
        
        public static string Forbruk {
            get {
                return ResourceManager.GetString("Forbruk", resourceCulture);
            }
        }
        
        public static string ForEachHolidayTypeThereHasToBeARowStartingAt00 {
            get {
                return ResourceManager.GetString("ForEachHolidayTypeThereHasToBeARowStartingAt00", resourceCulture);
            }
        }
        
        public static string ForEmployeesWithPositionInPercent {
            get {
                return ResourceManager.GetString("ForEmployeesWithPositionInPercent", resourceCulture);
            }
        }
        
        public static string ForgotPasswordDisabled {
            get {
                return ResourceManager.GetString("ForgotPasswordDisabled", resourceCulture);
            }
        }
        
        public static string ForgottenOutRegistration {
            get {
                return ResourceManager.GetString("ForgottenOutRegistration", resourceCulture);
            }
        }
        
        public static string ForYear {
            get {
                return ResourceManager.GetString("ForYear", resourceCulture);
            }
        }
        
        public static string FoundAvailableShifts {
            get {
                return ResourceManager.GetString("FoundAvailableShifts", resourceCulture);
            }
        }
        
        public static string FoundNoDataToManageInTheRequestedInterval {
            get {
                return ResourceManager.GetString("FoundNoDataToManageInTheRequestedInterval", resourceCulture);
            }
        }
        
        public static string Fourth {
            get {
                return ResourceManager.GetString("Fourth", resourceCulture);
            }
        }
        
        public static string FraDatoSenereEnnTilDato {
            get {
                return ResourceManager.GetString("FraDatoSenereEnnTilDato", resourceCulture);
            }
        }
        
        public static string FraSkjema {
            get {
                return ResourceManager.GetString("FraSkjema", resourceCulture);
            }
        }
        
        public static string FraTid {
            get {
                return ResourceManager.GetString("FraTid", resourceCulture);
            }
        }
        
        public static string FravaerEgneOgInnlaante {
            get {
                return ResourceManager.GetString("FravaerEgneOgInnlaante", resourceCulture);
            }
        }
        
        public static string FravaersOppsettAldersgruppe1 {
            get {
                return ResourceManager.GetString("FravaersOppsettAldersgruppe1", resourceCulture);
            }
        }
        
        public static string FravaersOppsettAldersgruppe2 {
            get {
                return ResourceManager.GetString("FravaersOppsettAldersgruppe2", resourceCulture);
            }
        }
        
        public static string FravaersOppsettAldersgruppe3 {
            get {
                return ResourceManager.GetString("FravaersOppsettAldersgruppe3", resourceCulture);
            }
        }
        
        public static string FravaersOppsettAldersgruppe4 {
            get {
                return ResourceManager.GetString("FravaersOppsettAldersgruppe4", resourceCulture);
            }
        }
        
        public static string FravaersOppsettAntallTimerDagsverk {
            get {
                return ResourceManager.GetString("FravaersOppsettAntallTimerDagsverk", resourceCulture);
            }
        }
    }
}
