namespace Calmeria.Resources {
    public partial class WinTid {
        
        public static string Wintid_Export_CorrelationId {
            get {
                return ResourceManager.GetString("Wintid_Export_CorrelationId", resourceCulture);
            }
        }
        
        public static string Wintid_Export_costcenter {
            get {
                return ResourceManager.GetString("Wintid_Export_costcenter", resourceCulture);
            }
        }
        
        public static string Wintid_Export_CostCenterLevel1 {
            get {
                return ResourceManager.GetString("Wintid_Export_CostCenterLevel1", resourceCulture);
            }
        }
        
        public static string Wintid_Export_CostCenterLevel2 {
            get {
                return ResourceManager.GetString("Wintid_Export_CostCenterLevel2", resourceCulture);
            }
        }
        
        public static string Wintid_Export_CostCenterLevel3 {
            get {
                return ResourceManager.GetString("Wintid_Export_CostCenterLevel3", resourceCulture);
            }
        }
        
        public static string Wintid_Export_CostCenterLevel4 {
            get {
                return ResourceManager.GetString("Wintid_Export_CostCenterLevel4", resourceCulture);
            }
        }
        
        public static string Wintid_Export_CostCenterLevel5 {
            get {
                return ResourceManager.GetString("Wintid_Export_CostCenterLevel5", resourceCulture);
            }
        }
        
        public static string WinTid_Export_Criteria {
            get {
                return ResourceManager.GetString("WinTid_Export_Criteria", resourceCulture);
            }
        }
        
        public static string Wintid_Export_CurrentDate {
            get {
                return ResourceManager.GetString("Wintid_Export_CurrentDate", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Dateselection {
            get {
                return ResourceManager.GetString("Wintid_Export_Dateselection", resourceCulture);
            }
        }
        
        public static string Wintid_Export_DateType {
            get {
                return ResourceManager.GetString("Wintid_Export_DateType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_DepartmentId {
            get {
                return ResourceManager.GetString("Wintid_Export_DepartmentId", resourceCulture);
            }
        }
        
        public static string Wintid_Export_DepartmentIdAlfa {
            get {
                return ResourceManager.GetString("Wintid_Export_DepartmentIdAlfa", resourceCulture);
            }
        }
        
        public static string WinTid_Export_Descending {
            get {
                return ResourceManager.GetString("WinTid_Export_Descending", resourceCulture);
            }
        }
        
        public static string Wintid_Export_DifferentGroupMappingError {
            get {
                return ResourceManager.GetString("Wintid_Export_DifferentGroupMappingError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_DocType {
            get {
                return ResourceManager.GetString("Wintid_Export_DocType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_DocTypeGroupError {
            get {
                return ResourceManager.GetString("Wintid_Export_DocTypeGroupError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_DocTypeMappingError {
            get {
                return ResourceManager.GetString("Wintid_Export_DocTypeMappingError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_DoExport {
            get {
                return ResourceManager.GetString("Wintid_Export_DoExport", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Either {
            get {
                return ResourceManager.GetString("Wintid_Export_Either", resourceCulture);
            }
        }
        
        public static string Wintid_Export_EmployeePersonNumber {
            get {
                return ResourceManager.GetString("Wintid_Export_EmployeePersonNumber", resourceCulture);
            }
        }
        
        public static string Wintid_Export_EmployeePositionId {
            get {
                return ResourceManager.GetString("Wintid_Export_EmployeePositionId", resourceCulture);
            }
        }
        
        public static string Wintid_Export_EmployeeWageNumber {
            get {
                return ResourceManager.GetString("Wintid_Export_EmployeeWageNumber", resourceCulture);
            }
        }
        
        public static string Wintid_Export_EmptyFieldGroupError {
            get {
                return ResourceManager.GetString("Wintid_Export_EmptyFieldGroupError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_EndDatePeriod {
            get {
                return ResourceManager.GetString("Wintid_Export_EndDatePeriod", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Export {
            get {
                return ResourceManager.GetString("Wintid_Export_Export", resourceCulture);
            }
        }
        
        public static string WinTid_Export_ExportFromRegistrations {
            get {
                return ResourceManager.GetString("WinTid_Export_ExportFromRegistrations", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ExportName {
            get {
                return ResourceManager.GetString("Wintid_Export_ExportName", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Exportsetup1 {
            get {
                return ResourceManager.GetString("Wintid_Export_Exportsetup1", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ExportStatusDone {
            get {
                return ResourceManager.GetString("Wintid_Export_ExportStatusDone", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ExportStatusNotDone {
            get {
                return ResourceManager.GetString("Wintid_Export_ExportStatusNotDone", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Exporttype {
            get {
                return ResourceManager.GetString("Wintid_Export_Exporttype", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ExportTypefieldMappingBelowRoot {
            get {
                return ResourceManager.GetString("Wintid_Export_ExportTypefieldMappingBelowRoot", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ExternalEmployeeId {
            get {
                return ResourceManager.GetString("Wintid_Export_ExternalEmployeeId", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Field {
            get {
                return ResourceManager.GetString("Wintid_Export_Field", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FieldFormat {
            get {
                return ResourceManager.GetString("Wintid_Export_FieldFormat", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FieldGroup {
            get {
                return ResourceManager.GetString("Wintid_Export_FieldGroup", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FieldLengthEmptyError {
            get {
                return ResourceManager.GetString("Wintid_Export_FieldLengthEmptyError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Fields {
            get {
                return ResourceManager.GetString("Wintid_Export_Fields", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FieldType {
            get {
                return ResourceManager.GetString("Wintid_Export_FieldType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FieldValue {
            get {
                return ResourceManager.GetString("Wintid_Export_FieldValue", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FieldValueLengthError {
            get {
                return ResourceManager.GetString("Wintid_Export_FieldValueLengthError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Filename {
            get {
                return ResourceManager.GetString("Wintid_Export_Filename", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FilePath {
            get {
                return ResourceManager.GetString("Wintid_Export_FilePath", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Fillcharacter {
            get {
                return ResourceManager.GetString("Wintid_Export_Fillcharacter", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FillGreaterthan1Error {
            get {
                return ResourceManager.GetString("Wintid_Export_FillGreaterthan1Error", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FirmId {
            get {
                return ResourceManager.GetString("Wintid_Export_FirmId", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FixedLength {
            get {
                return ResourceManager.GetString("Wintid_Export_FixedLength", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Fixed_value {
            get {
                return ResourceManager.GetString("Wintid_Export_Fixed_value", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Fixed_valueOrformat {
            get {
                return ResourceManager.GetString("Wintid_Export_Fixed_valueOrformat", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Footer {
            get {
                return ResourceManager.GetString("Wintid_Export_Footer", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FooterDetails {
            get {
                return ResourceManager.GetString("Wintid_Export_FooterDetails", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Format {
            get {
                return ResourceManager.GetString("Wintid_Export_Format", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FormatNotSpecified {
            get {
                return ResourceManager.GetString("Wintid_Export_FormatNotSpecified", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FreeText {
            get {
                return ResourceManager.GetString("Wintid_Export_FreeText", resourceCulture);
            }
        }
        
        public static string Wintid_Export_FromTime {
            get {
                return ResourceManager.GetString("Wintid_Export_FromTime", resourceCulture);
            }
        }
        
        public static string WinTid_Export_GenerateNewFile {
            get {
                return ResourceManager.GetString("WinTid_Export_GenerateNewFile", resourceCulture);
            }
        }
        
        public static string Wintid_Export_GenericType {
            get {
                return ResourceManager.GetString("Wintid_Export_GenericType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_GenericTypeError {
            get {
                return ResourceManager.GetString("Wintid_Export_GenericTypeError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_GridError {
            get {
                return ResourceManager.GetString("Wintid_Export_GridError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_GroupType {
            get {
                return ResourceManager.GetString("Wintid_Export_GroupType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Header {
            get {
                return ResourceManager.GetString("Wintid_Export_Header", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Insert {
            get {
                return ResourceManager.GetString("Wintid_Export_Insert", resourceCulture);
            }
        }
        
        public static string Wintid_Export_InvalidCharInFieldName {
            get {
                return ResourceManager.GetString("Wintid_Export_InvalidCharInFieldName", resourceCulture);
            }
        }
        
        public static string Wintid_Export_InvalidDateFormatError {
            get {
                return ResourceManager.GetString("Wintid_Export_InvalidDateFormatError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_InvalidFieldLength {
            get {
                return ResourceManager.GetString("Wintid_Export_InvalidFieldLength", resourceCulture);
            }
        }
        
        public static string Wintid_Export_InvalidFilePath {
            get {
                return ResourceManager.GetString("Wintid_Export_InvalidFilePath", resourceCulture);
            }
        }
        
        public static string Wintid_Export_InvalidFormat {
            get {
                return ResourceManager.GetString("Wintid_Export_InvalidFormat", resourceCulture);
            }
        }
        
        public static string Wintid_Export_InvalidFreeTextIds {
            get {
                return ResourceManager.GetString("Wintid_Export_InvalidFreeTextIds", resourceCulture);
            }
        }
        
        public static string Wintid_Export_InvalidSpecialCharInFieldName {
            get {
                return ResourceManager.GetString("Wintid_Export_InvalidSpecialCharInFieldName", resourceCulture);
            }
        }
        
        public static string Wintid_Export_JobNumber {
            get {
                return ResourceManager.GetString("Wintid_Export_JobNumber", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Left {
            get {
                return ResourceManager.GetString("Wintid_Export_Left", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Length {
            get {
                return ResourceManager.GetString("Wintid_Export_Length", resourceCulture);
            }
        }
        
        public static string Wintid_Export_MadatoryColumnError {
            get {
                return ResourceManager.GetString("Wintid_Export_MadatoryColumnError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_MandatoryList {
            get {
                return ResourceManager.GetString("Wintid_Export_MandatoryList", resourceCulture);
            }
        }
        
        public static string Wintid_Export_MarkerRules {
            get {
                return ResourceManager.GetString("Wintid_Export_MarkerRules", resourceCulture);
            }
        }
        
        public static string Wintid_Export_MoreDocTypeError {
            get {
                return ResourceManager.GetString("Wintid_Export_MoreDocTypeError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Mustering {
            get {
                return ResourceManager.GetString("Wintid_Export_Mustering", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Nooftransactions {
            get {
                return ResourceManager.GetString("Wintid_Export_Nooftransactions", resourceCulture);
            }
        }
        
        public static string Wintid_Export_NoSelection {
            get {
                return ResourceManager.GetString("Wintid_Export_NoSelection", resourceCulture);
            }
        }
        
        public static string Wintid_Export_NumberOfCalendarDays {
            get {
                return ResourceManager.GetString("Wintid_Export_NumberOfCalendarDays", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Opencopyoffile {
            get {
                return ResourceManager.GetString("Wintid_Export_Opencopyoffile", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Or {
            get {
                return ResourceManager.GetString("Wintid_Export_Or", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Perday {
            get {
                return ResourceManager.GetString("Wintid_Export_Perday", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Period1 {
            get {
                return ResourceManager.GetString("Wintid_Export_Period1", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Perperiod {
            get {
                return ResourceManager.GetString("Wintid_Export_Perperiod", resourceCulture);
            }
        }
        
        public static string Wintid_Export_PreventExport {
            get {
                return ResourceManager.GetString("Wintid_Export_PreventExport", resourceCulture);
            }
        }
        
        public static string wintid_Export_Preview {
            get {
                return ResourceManager.GetString("wintid_Export_Preview", resourceCulture);
            }
        }
        
        public static string Wintid_Export_PreviewStatusDone {
            get {
                return ResourceManager.GetString("Wintid_Export_PreviewStatusDone", resourceCulture);
            }
        }
        
        public static string Wintid_Export_PreviewStatusNotDone {
            get {
                return ResourceManager.GetString("Wintid_Export_PreviewStatusNotDone", resourceCulture);
            }
        }
        
        public static string Wintid_Export_PreviewXML {
            get {
                return ResourceManager.GetString("Wintid_Export_PreviewXML", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Printfile {
            get {
                return ResourceManager.GetString("Wintid_Export_Printfile", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Printtable {
            get {
                return ResourceManager.GetString("Wintid_Export_Printtable", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ProductionOrProject {
            get {
                return ResourceManager.GetString("Wintid_Export_ProductionOrProject", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Punctuationmark {
            get {
                return ResourceManager.GetString("Wintid_Export_Punctuationmark", resourceCulture);
            }
        }
        
        public static string Wintid_Export_RaiseApprovalLevelToTransferred {
            get {
                return ResourceManager.GetString("Wintid_Export_RaiseApprovalLevelToTransferred", resourceCulture);
            }
        }
        
        public static string Wintid_Export_RegistrationMethod {
            get {
                return ResourceManager.GetString("Wintid_Export_RegistrationMethod", resourceCulture);
            }
        }
        
        public static string Wintid_Export_RegistrationMethod_All {
            get {
                return ResourceManager.GetString("Wintid_Export_RegistrationMethod_All", resourceCulture);
            }
        }
        
        public static string Wintid_Export_RegistrationMethod_ProductionWorkers {
            get {
                return ResourceManager.GetString("Wintid_Export_RegistrationMethod_ProductionWorkers", resourceCulture);
            }
        }
        
        public static string Wintid_Export_RegistrationMethod_ProjectAllocationWorkers {
            get {
                return ResourceManager.GetString("Wintid_Export_RegistrationMethod_ProjectAllocationWorkers", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ResultInHour {
            get {
                return ResourceManager.GetString("Wintid_Export_ResultInHour", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ResultInWorkingDay {
            get {
                return ResourceManager.GetString("Wintid_Export_ResultInWorkingDay", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Right {
            get {
                return ResourceManager.GetString("Wintid_Export_Right", resourceCulture);
            }
        }
        
        public static string Wintid_Export_RootType {
            get {
                return ResourceManager.GetString("Wintid_Export_RootType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_RowSendingId {
            get {
                return ResourceManager.GetString("Wintid_Export_RowSendingId", resourceCulture);
            }
        }
        
        public static string Wintid_Export_SameExportTypefield {
            get {
                return ResourceManager.GetString("Wintid_Export_SameExportTypefield", resourceCulture);
            }
        }
        
        public static string Wintid_Export_SameFieldTypeError {
            get {
                return ResourceManager.GetString("Wintid_Export_SameFieldTypeError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_SameNamesError {
            get {
                return ResourceManager.GetString("Wintid_Export_SameNamesError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_SameXMLFieldError {
            get {
                return ResourceManager.GetString("Wintid_Export_SameXMLFieldError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Schematime {
            get {
                return ResourceManager.GetString("Wintid_Export_Schematime", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Schematimeexportsetup {
            get {
                return ResourceManager.GetString("Wintid_Export_Schematimeexportsetup", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Selected {
            get {
                return ResourceManager.GetString("Wintid_Export_Selected", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Selection {
            get {
                return ResourceManager.GetString("Wintid_Export_Selection", resourceCulture);
            }
        }
        
        public static string Wintid_Export_SelectionOfApproval {
            get {
                return ResourceManager.GetString("Wintid_Export_SelectionOfApproval", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Separated {
            get {
                return ResourceManager.GetString("Wintid_Export_Separated", resourceCulture);
            }
        }
        
        public static string WinTid_Export_SortingSetup {
            get {
                return ResourceManager.GetString("WinTid_Export_SortingSetup", resourceCulture);
            }
        }
        
        public static string Wintid_Export_StartDatePeriod {
            get {
                return ResourceManager.GetString("Wintid_Export_StartDatePeriod", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Summingup {
            get {
                return ResourceManager.GetString("Wintid_Export_Summingup", resourceCulture);
            }
        }
        
        public static string WinTid_Export_SumTimer {
            get {
                return ResourceManager.GetString("WinTid_Export_SumTimer", resourceCulture);
            }
        }
        
        public static string Wintid_Export_SystemType {
            get {
                return ResourceManager.GetString("Wintid_Export_SystemType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Table {
            get {
                return ResourceManager.GetString("Wintid_Export_Table", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ToTime {
            get {
                return ResourceManager.GetString("Wintid_Export_ToTime", resourceCulture);
            }
        }
        
        public static string Wintid_Export_TransactionCounter {
            get {
                return ResourceManager.GetString("Wintid_Export_TransactionCounter", resourceCulture);
            }
        }
        
        public static string Wintid_Export_UseOtCriteria {
            get {
                return ResourceManager.GetString("Wintid_Export_UseOtCriteria", resourceCulture);
            }
        }
        
        public static string Wintid_Export_UserId {
            get {
                return ResourceManager.GetString("Wintid_Export_UserId", resourceCulture);
            }
        }
        
        public static string Wintid_Export_UserInput {
            get {
                return ResourceManager.GetString("Wintid_Export_UserInput", resourceCulture);
            }
        }
        
        public static string Wintid_Export_UseStandardWagetypes {
            get {
                return ResourceManager.GetString("Wintid_Export_UseStandardWagetypes", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Use_XML_mapping {
            get {
                return ResourceManager.GetString("Wintid_Export_Use_XML_mapping", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ValidationHeader {
            get {
                return ResourceManager.GetString("Wintid_Export_ValidationHeader", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ValidFormats {
            get {
                return ResourceManager.GetString("Wintid_Export_ValidFormats", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ValidFreeTextIdsAre {
            get {
                return ResourceManager.GetString("Wintid_Export_ValidFreeTextIdsAre", resourceCulture);
            }
        }
        
        public static string Wintid_Export_VariousSetup {
            get {
                return ResourceManager.GetString("Wintid_Export_VariousSetup", resourceCulture);
            }
        }
        
        public static string Wintid_Export_WageType {
            get {
                return ResourceManager.GetString("Wintid_Export_WageType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_WorkHours {
            get {
                return ResourceManager.GetString("Wintid_Export_WorkHours", resourceCulture);
            }
        }
        
        public static string Wintid_Export_X100 {
            get {
                return ResourceManager.GetString("Wintid_Export_X100", resourceCulture);
            }
        }
        
        public static string Wintid_Export_XMLFieldName {
            get {
                return ResourceManager.GetString("Wintid_Export_XMLFieldName", resourceCulture);
            }
        }
        
        public static string Wintid_Export_XMLNodeType {
            get {
                return ResourceManager.GetString("Wintid_Export_XMLNodeType", resourceCulture);
            }
        }
        
        public static string Wintid_Export_XML_mapping {
            get {
                return ResourceManager.GetString("Wintid_Export_XML_mapping", resourceCulture);
            }
        }
        
        public static string WinTid_Extras_ReasonTextMandatory {
            get {
                return ResourceManager.GetString("WinTid_Extras_ReasonTextMandatory", resourceCulture);
            }
        }
        
        public static string WinTid_FlexGridSearchControl_FindOrFindNext {
            get {
                return ResourceManager.GetString("WinTid_FlexGridSearchControl_FindOrFindNext", resourceCulture);
            }
        }
        
        public static string WinTid_FlexGridSearchControl_FindPrevious {
            get {
                return ResourceManager.GetString("WinTid_FlexGridSearchControl_FindPrevious", resourceCulture);
            }
        }
        
        public static string WinTid_FlexGridSearchControl_HelpTooltip {
            get {
                return ResourceManager.GetString("WinTid_FlexGridSearchControl_HelpTooltip", resourceCulture);
            }
        }
        
        public static string WinTid_FutureAbsence_SelectedAbsences {
            get {
                return ResourceManager.GetString("WinTid_FutureAbsence_SelectedAbsences", resourceCulture);
            }
        }
        
        public static string Wintid_General_AddToReserve {
            get {
                return ResourceManager.GetString("Wintid_General_AddToReserve", resourceCulture);
            }
        }
        
        public static string WinTid_General_AdjustmentHours {
            get {
                return ResourceManager.GetString("WinTid_General_AdjustmentHours", resourceCulture);
            }
        }
        
        public static string WinTid_General_Advanced {
            get {
                return ResourceManager.GetString("WinTid_General_Advanced", resourceCulture);
            }
        }
        
        public static string WinTid_General_AdvancedWorkHours {
            get {
                return ResourceManager.GetString("WinTid_General_AdvancedWorkHours", resourceCulture);
            }
        }
        
        public static string Wintid_General_AssignedEmployeesOnly {
            get {
                return ResourceManager.GetString("Wintid_General_AssignedEmployeesOnly", resourceCulture);
            }
        }
        
        public static string Wintid_General_AvailableShift {
            get {
                return ResourceManager.GetString("Wintid_General_AvailableShift", resourceCulture);
            }
        }
        
        public static string WinTid_General_AvailableShifts {
            get {
                return ResourceManager.GetString("WinTid_General_AvailableShifts", resourceCulture);
            }
        }
        
        public static string Wintid_General_CategoryAndAbsenceWarnings {
            get {
                return ResourceManager.GetString("Wintid_General_CategoryAndAbsenceWarnings", resourceCulture);
            }
        }
        
        public static string WinTid_General_Children {
            get {
                return ResourceManager.GetString("WinTid_General_Children", resourceCulture);
            }
        }
        
        public static string WinTid_General_ChronicallyIll {
            get {
                return ResourceManager.GetString("WinTid_General_ChronicallyIll", resourceCulture);
            }
        }
        
        public static string Wintid_General_Color {
            get {
                return ResourceManager.GetString("Wintid_General_Color", resourceCulture);
            }
        }
        
        public static string WinTid_General_CurrentDate {
            get {
                return ResourceManager.GetString("WinTid_General_CurrentDate", resourceCulture);
            }
        }
        
        public static string Wintid_General_DayOff {
            get {
                return ResourceManager.GetString("Wintid_General_DayOff", resourceCulture);
            }
        }
        
        public static string WinTid_General_DaysHours {
            get {
                return ResourceManager.GetString("WinTid_General_DaysHours", resourceCulture);
            }
        }
        
        public static string Wintid_General_DeleteDepartmentInUseByEmployees {
            get {
                return ResourceManager.GetString("Wintid_General_DeleteDepartmentInUseByEmployees", resourceCulture);
            }
        }
        
        public static string WinTid_General_EmailConfirmation {
            get {
                return ResourceManager.GetString("WinTid_General_EmailConfirmation", resourceCulture);
            }
        }
        
        public static string Wintid_General_InReserve {
            get {
                return ResourceManager.GetString("Wintid_General_InReserve", resourceCulture);
            }
        }
        
        public static string Wintid_General_InReserveAdding {
            get {
                return ResourceManager.GetString("Wintid_General_InReserveAdding", resourceCulture);
            }
        }
        
        public static string Wintid_General_InReserveRemoval {
            get {
                return ResourceManager.GetString("Wintid_General_InReserveRemoval", resourceCulture);
            }
        }
        
        public static string Wintid_General_MandatoryCorrectionComment {
            get {
                return ResourceManager.GetString("Wintid_General_MandatoryCorrectionComment", resourceCulture);
            }
        }
        
        public static string Wintid_General_MultipleAbsences {
            get {
                return ResourceManager.GetString("Wintid_General_MultipleAbsences", resourceCulture);
            }
        }
        
        public static string Wintid_General_NotAllowed {
            get {
                return ResourceManager.GetString("Wintid_General_NotAllowed", resourceCulture);
            }
        }
        
        public static string Wintid_General_NumberOfDays {
            get {
                return ResourceManager.GetString("Wintid_General_NumberOfDays", resourceCulture);
            }
        }
        
        public static string Wintid_General_NumberOfWeeks {
            get {
                return ResourceManager.GetString("Wintid_General_NumberOfWeeks", resourceCulture);
            }
        }
        
        public static string WinTid_General_OvertimeShift {
            get {
                return ResourceManager.GetString("WinTid_General_OvertimeShift", resourceCulture);
            }
        }
        
        public static string Wintid_General_PfieldSearchCriteria {
            get {
                return ResourceManager.GetString("Wintid_General_PfieldSearchCriteria", resourceCulture);
            }
        }
        
        public static string Wintid_General_RequestShift {
            get {
                return ResourceManager.GetString("Wintid_General_RequestShift", resourceCulture);
            }
        }
        
        public static string Wintid_General_SelectColor {
            get {
                return ResourceManager.GetString("Wintid_General_SelectColor", resourceCulture);
            }
        }
        
        public static string Wintid_General_SelectReportView {
            get {
                return ResourceManager.GetString("Wintid_General_SelectReportView", resourceCulture);
            }
        }
        
        public static string WinTid_General_Sent {
            get {
                return ResourceManager.GetString("WinTid_General_Sent", resourceCulture);
            }
        }
        
        public static string Wintid_General_ShortName {
            get {
                return ResourceManager.GetString("Wintid_General_ShortName", resourceCulture);
            }
        }
        
        public static string WinTid_General_SickChildTooltip {
            get {
                return ResourceManager.GetString("WinTid_General_SickChildTooltip", resourceCulture);
            }
        }
        
        public static string WinTid_General_SickChildTooltipHours {
            get {
                return ResourceManager.GetString("WinTid_General_SickChildTooltipHours", resourceCulture);
            }
        }
        
        public static string WinTid_General_SoleCustody {
            get {
                return ResourceManager.GetString("WinTid_General_SoleCustody", resourceCulture);
            }
        }
        
        public static string Wintid_General_TimeDataDeleteConfirmation {
            get {
                return ResourceManager.GetString("Wintid_General_TimeDataDeleteConfirmation", resourceCulture);
            }
        }
        
        public static string Wintid_General_TimeDataDeleteConfirmationNumber {
            get {
                return ResourceManager.GetString("Wintid_General_TimeDataDeleteConfirmationNumber", resourceCulture);
            }
        }
        
        public static string Wintid_General_TimeDataDeleted {
            get {
                return ResourceManager.GetString("Wintid_General_TimeDataDeleted", resourceCulture);
            }
        }
        
        public static string WinTid_General_TotalHours {
            get {
                return ResourceManager.GetString("WinTid_General_TotalHours", resourceCulture);
            }
        }
        
        public static string Wintid_General_UseActualPercentage {
            get {
                return ResourceManager.GetString("Wintid_General_UseActualPercentage", resourceCulture);
            }
        }
        
        public static string Wintid_General_UseFixedValueForVacation {
            get {
                return ResourceManager.GetString("Wintid_General_UseFixedValueForVacation", resourceCulture);
            }
        }
        
        public static string Wintid_General_VacationHandling {
            get {
                return ResourceManager.GetString("Wintid_General_VacationHandling", resourceCulture);
            }
        }
        
        public static string Wintid_General_WaitingManagerApproval {
            get {
                return ResourceManager.GetString("Wintid_General_WaitingManagerApproval", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriodsMenuText {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriodsMenuText", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_14Days {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_14Days", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_EndDateMandatory {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_EndDateMandatory", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_Generate {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_Generate", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_GeneratePeriods {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_GeneratePeriods", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_InvalidaEndDate {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_InvalidaEndDate", resourceCulture);
            }
        }
        
        public static string Wintid_GeneratePeriods_InvalidaPeriodNr {
            get {
                return ResourceManager.GetString("Wintid_GeneratePeriods_InvalidaPeriodNr", resourceCulture);
            }
        }
    }
}
