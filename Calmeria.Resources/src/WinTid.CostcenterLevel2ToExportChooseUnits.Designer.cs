namespace Calmeria.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class WinTid {
        
        public static string Wintid_AddChangeSetupCostcenter_Level2name {
            get {
                return ResourceManager.GetString("Wintid_AddChangeSetupCostcenter_Level2name", resourceCulture);
            }
        }
        
        public static string Wintid_AddChangeSetupCostcenter_Level3name {
            get {
                return ResourceManager.GetString("Wintid_AddChangeSetupCostcenter_Level3name", resourceCulture);
            }
        }
        
        public static string Wintid_AddChangeSetupCostcenter_Level4name {
            get {
                return ResourceManager.GetString("Wintid_AddChangeSetupCostcenter_Level4name", resourceCulture);
            }
        }
        
        public static string Wintid_AddChangeSetupCostcenter_Level5name {
            get {
                return ResourceManager.GetString("Wintid_AddChangeSetupCostcenter_Level5name", resourceCulture);
            }
        }
        
        public static string WinTid_Administrasjon_LicenseError {
            get {
                return ResourceManager.GetString("WinTid_Administrasjon_LicenseError", resourceCulture);
            }
        }
        
        public static string WinTid_Approval_HideApprovePeriod {
            get {
                return ResourceManager.GetString("WinTid_Approval_HideApprovePeriod", resourceCulture);
            }
        }
        
        public static string WinTid_AttendanceCreatedCorrection {
            get {
                return ResourceManager.GetString("WinTid_AttendanceCreatedCorrection", resourceCulture);
            }
        }
        
        public static string Wintid_Autogenerate {
            get {
                return ResourceManager.GetString("Wintid_Autogenerate", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_Categories {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_Categories", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_Daily {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_Daily", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_DatesDiveregingcycles {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_DatesDiveregingcycles", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_Divergent {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_Divergent", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_Excess {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_Excess", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_GetCategories {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_GetCategories", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_Monthly {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_Monthly", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_Periodically {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_Periodically", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_RoundDown {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_RoundDown", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_RoundUp {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_RoundUp", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_Weekly {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_Weekly", resourceCulture);
            }
        }
        
        public static string Wintid_BalanceRoundingOff_Yearly {
            get {
                return ResourceManager.GetString("Wintid_BalanceRoundingOff_Yearly", resourceCulture);
            }
        }
        
        public static string WinTid_BtnIkkeLagre {
            get {
                return ResourceManager.GetString("WinTid_BtnIkkeLagre", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRulesMenuText {
            get {
                return ResourceManager.GetString("Wintid_CalculationRulesMenuText", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_AbsenceAutomaticIn {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_AbsenceAutomaticIn", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_AbsenceCodeForNotValidAbsence {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_AbsenceCodeForNotValidAbsence", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_BlockInOutRegistrations {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_BlockInOutRegistrations", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_CalculatingWatchAttendanceRules {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_CalculatingWatchAttendanceRules", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_CoreTimeRules {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_CoreTimeRules", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_CostCenter {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_CostCenter", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_ExchangeInOutWithAbsence {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_ExchangeInOutWithAbsence", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_GeneralCalculationRules {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_GeneralCalculationRules", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_HolidayYear {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_HolidayYear", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_RoundingOffPrior {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_RoundingOffPrior", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_WatchAttendancesDependent {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_WatchAttendancesDependent", resourceCulture);
            }
        }
        
        public static string Wintid_CalculationRules_WatchAttendancesSeparately {
            get {
                return ResourceManager.GetString("Wintid_CalculationRules_WatchAttendancesSeparately", resourceCulture);
            }
        }
        
        public static string Wintid_Calender {
            get {
                return ResourceManager.GetString("Wintid_Calender", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_BasicData {
            get {
                return ResourceManager.GetString("Wintid_Calender_BasicData", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalculateHolidayFactor {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalculateHolidayFactor", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalenderEmployeesInUse {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalenderEmployeesInUse", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalenderName {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalenderName", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalenderNameAlreadyExists {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalenderNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalenderNameMandatoryField {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalenderNameMandatoryField", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalenderNotInUse {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalenderNotInUse", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalenderNr {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalenderNr", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalenderNrAlreadyExists {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalenderNrAlreadyExists", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CalenderNrMandatoryField {
            get {
                return ResourceManager.GetString("Wintid_Calender_CalenderNrMandatoryField", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CopyCalender {
            get {
                return ResourceManager.GetString("Wintid_Calender_CopyCalender", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_CopyFromDate {
            get {
                return ResourceManager.GetString("Wintid_Calender_CopyFromDate", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_Cycle {
            get {
                return ResourceManager.GetString("Wintid_Calender_Cycle", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_DayNr {
            get {
                return ResourceManager.GetString("Wintid_Calender_DayNr", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_DayNrDafultTime {
            get {
                return ResourceManager.GetString("Wintid_Calender_DayNrDafultTime", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_DayNrTimeNotUnique {
            get {
                return ResourceManager.GetString("Wintid_Calender_DayNrTimeNotUnique", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_DaysInCycle {
            get {
                return ResourceManager.GetString("Wintid_Calender_DaysInCycle", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_Generate {
            get {
                return ResourceManager.GetString("Wintid_Calender_Generate", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_GenerateCycle {
            get {
                return ResourceManager.GetString("Wintid_Calender_GenerateCycle", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_IncorrectDays {
            get {
                return ResourceManager.GetString("Wintid_Calender_IncorrectDays", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_IncorrectDaysSummer {
            get {
                return ResourceManager.GetString("Wintid_Calender_IncorrectDaysSummer", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_Mschema {
            get {
                return ResourceManager.GetString("Wintid_Calender_Mschema", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_Pschema {
            get {
                return ResourceManager.GetString("Wintid_Calender_Pschema", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_PublicHolidaysMandatory {
            get {
                return ResourceManager.GetString("Wintid_Calender_PublicHolidaysMandatory", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_RulesPublicHoliday {
            get {
                return ResourceManager.GetString("Wintid_Calender_RulesPublicHoliday", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_SchemaMustering {
            get {
                return ResourceManager.GetString("Wintid_Calender_SchemaMustering", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_SchemaMusteringShort {
            get {
                return ResourceManager.GetString("Wintid_Calender_SchemaMusteringShort", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_SchemaName {
            get {
                return ResourceManager.GetString("Wintid_Calender_SchemaName", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_SchemaProduction {
            get {
                return ResourceManager.GetString("Wintid_Calender_SchemaProduction", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_SchemaProductionShort {
            get {
                return ResourceManager.GetString("Wintid_Calender_SchemaProductionShort", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_Weekday {
            get {
                return ResourceManager.GetString("Wintid_Calender_Weekday", resourceCulture);
            }
        }
        
        public static string Wintid_Calender_WeekNumber {
            get {
                return ResourceManager.GetString("Wintid_Calender_WeekNumber", resourceCulture);
            }
        }
        
        public static string WinTid_Category {
            get {
                return ResourceManager.GetString("WinTid_Category", resourceCulture);
            }
        }
        
        public static string WinTid_Click_To_Expand {
            get {
                return ResourceManager.GetString("WinTid_Click_To_Expand", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinitionMenuText {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinitionMenuText", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_AddSetup {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_AddSetup", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_AutoGenerate {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_AutoGenerate", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_CantbeDeleteCostCenter {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_CantbeDeleteCostCenter", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_CantbeDeleteFirm {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_CantbeDeleteFirm", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_CantDeleteCCInUse {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_CantDeleteCCInUse", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_ChangeSetup {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_ChangeSetup", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_DeleteSetup {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_DeleteSetup", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_Level1 {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_Level1", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_Level2 {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_Level2", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_Level3 {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_Level3", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_Level4 {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_Level4", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_Level5 {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_Level5", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_SelectData {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_SelectData", resourceCulture);
            }
        }
        
        public static string Wintid_CostCenterDefinition_SetupName {
            get {
                return ResourceManager.GetString("Wintid_CostCenterDefinition_SetupName", resourceCulture);
            }
        }
        
        public static string WinTid_Dashboard {
            get {
                return ResourceManager.GetString("WinTid_Dashboard", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_DeleteMarkedRows {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_DeleteMarkedRows", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_Get {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_Get", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_GetJobsDelete {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_GetJobsDelete", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_GetJobsNoResultsExceptPlanned {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_GetJobsNoResultsExceptPlanned", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_GetJobsNoResultsWithPlanned {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_GetJobsNoResultsWithPlanned", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_GetJobsSearch {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_GetJobsSearch", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_GetText {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_GetText", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_JobNr {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_JobNr", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_JobStatus {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_JobStatus", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_JobsWillBeDeleted {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_JobsWillBeDeleted", resourceCulture);
            }
        }
        
        public static string Wintid_DeleteJobs_RemoveMarkedRows {
            get {
                return ResourceManager.GetString("Wintid_DeleteJobs_RemoveMarkedRows", resourceCulture);
            }
        }
        
        public static string WinTid_DeselectAll {
            get {
                return ResourceManager.GetString("WinTid_DeselectAll", resourceCulture);
            }
        }
        
        public static string WinTid_DeselectAllMarkings {
            get {
                return ResourceManager.GetString("WinTid_DeselectAllMarkings", resourceCulture);
            }
        }
        
        public static string Wintid_DFU_JobYouHaveNoAccessTo {
            get {
                return ResourceManager.GetString("Wintid_DFU_JobYouHaveNoAccessTo", resourceCulture);
            }
        }
        
        public static string WinTid_EmailAddressDoesNotExist {
            get {
                return ResourceManager.GetString("WinTid_EmailAddressDoesNotExist", resourceCulture);
            }
        }
        
        public static string Wintid_EmployeeCalenderCalculation {
            get {
                return ResourceManager.GetString("Wintid_EmployeeCalenderCalculation", resourceCulture);
            }
        }
        
        public static string Wintid_EmployeeCalenderCalculation_CalculationFromDate {
            get {
                return ResourceManager.GetString("Wintid_EmployeeCalenderCalculation_CalculationFromDate", resourceCulture);
            }
        }
        
        public static string Wintid_EmployeeCalenderCalculation_CalenderSection {
            get {
                return ResourceManager.GetString("Wintid_EmployeeCalenderCalculation_CalenderSection", resourceCulture);
            }
        }
        
        public static string Wintid_EmployeeCalenderCalculation_CalenderToBeCalculated {
            get {
                return ResourceManager.GetString("Wintid_EmployeeCalenderCalculation_CalenderToBeCalculated", resourceCulture);
            }
        }
        
        public static string Wintid_EmployeeCalenderCalculation_ChooseCalender {
            get {
                return ResourceManager.GetString("Wintid_EmployeeCalenderCalculation_ChooseCalender", resourceCulture);
            }
        }
        
        public static string Wintid_EmployeeCalenderCalculation_EmployeeNr {
            get {
                return ResourceManager.GetString("Wintid_EmployeeCalenderCalculation_EmployeeNr", resourceCulture);
            }
        }
        
        public static string Wintid_EmployeeCalenderCalculation_EmployeeSection {
            get {
                return ResourceManager.GetString("Wintid_EmployeeCalenderCalculation_EmployeeSection", resourceCulture);
            }
        }
        
        public static string Wintid_EmployeeCalenderCalculation_Remove {
            get {
                return ResourceManager.GetString("Wintid_EmployeeCalenderCalculation_Remove", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeExtras_Beregningskategori {
            get {
                return ResourceManager.GetString("WinTid_EmployeeExtras_Beregningskategori", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeExtras_FraDatoTilDato {
            get {
                return ResourceManager.GetString("WinTid_EmployeeExtras_FraDatoTilDato", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeExtras_Prosentverdi {
            get {
                return ResourceManager.GetString("WinTid_EmployeeExtras_Prosentverdi", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeExtras_Tilbakestill {
            get {
                return ResourceManager.GetString("WinTid_EmployeeExtras_Tilbakestill", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeExtras_TilknyttetKategori {
            get {
                return ResourceManager.GetString("WinTid_EmployeeExtras_TilknyttetKategori", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeExtras_VelgBeregningkategori {
            get {
                return ResourceManager.GetString("WinTid_EmployeeExtras_VelgBeregningkategori", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeExtras_VelgKategori {
            get {
                return ResourceManager.GetString("WinTid_EmployeeExtras_VelgKategori", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeInfoReport_ShiftPlanName {
            get {
                return ResourceManager.GetString("WinTid_EmployeeInfoReport_ShiftPlanName", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeInfoReport_WageTypeName {
            get {
                return ResourceManager.GetString("WinTid_EmployeeInfoReport_WageTypeName", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeInfoReport_WageTypeNumber {
            get {
                return ResourceManager.GetString("WinTid_EmployeeInfoReport_WageTypeNumber", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeReports_NoPositionsInPeriod {
            get {
                return ResourceManager.GetString("WinTid_EmployeeReports_NoPositionsInPeriod", resourceCulture);
            }
        }
        
        public static string WinTid_EmployeeWithExternalIdNotFound {
            get {
                return ResourceManager.GetString("WinTid_EmployeeWithExternalIdNotFound", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Snapshot_Validation_Error_Missing_ExternalPositionId {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Snapshot_Validation_Error_Missing_ExternalPositionId", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Snapshot_Validation_Error_PositionsInChain_OverlappingDates {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Snapshot_Validation_Error_PositionsInChain_OverlappingDates", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Change_Position_Start_And_End_Same_Time {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Change_Position_Start_And_End_Same_Time", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Change_Will_Affect_Position_User_Does_Not_Have_Access_To {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Change_Will_Affect_Position_User_Does_Not_Have_Access_To", resourceCulture);
            }
        }
        
        public static string Wintid_Employee_Position_Validation_Error_Changing_End_Date_Back_In_Time {
            get {
                return ResourceManager.GetString("Wintid_Employee_Position_Validation_Error_Changing_End_Date_Back_In_Time", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_End_And_Delete_Data_On_Position_Deletion_Not_On_Start_Or_End_Position {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_End_And_Delete_Data_On_Position_Deletion_Not_On_Start_Or_End_Position", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Grow_Employee_End_Old_End_Lower {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Grow_Employee_End_Old_End_Lower", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Grow_Employee_Start_Old_Start_Higher {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Grow_Employee_Start_Old_Start_Higher", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_In_Between_Position {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_In_Between_Position", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Multiple_Positions_Affected {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Multiple_Positions_Affected", resourceCulture);
            }
        }
        
        public static string Wintid_Employee_Position_Validation_Error_Must_Remove_Manual_Registrations_Before_Ending_Position {
            get {
                return ResourceManager.GetString("Wintid_Employee_Position_Validation_Error_Must_Remove_Manual_Registrations_Before_Ending_Position", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_No_Shrink_Options {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_No_Shrink_Options", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Position_End_Date_Before_Start {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Position_End_Date_Before_Start", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Position_Not_Found_In_Existing_Positions {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Position_Not_Found_In_Existing_Positions", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Position_Start_Date_After_End {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Position_Start_Date_After_End", resourceCulture);
            }
        }
        
        public static string Wintid_Employee_Position_Validation_Error_RejectHistoricalChanges_AndAffectsOtherPositions {
            get {
                return ResourceManager.GetString("Wintid_Employee_Position_Validation_Error_RejectHistoricalChanges_AndAffectsOtherPositions", resourceCulture);
            }
        }
        
        public static string Wintid_Employee_Position_Validation_Error_RejectHistoricalChanges_AndShrinksHistoricalDates {
            get {
                return ResourceManager.GetString("Wintid_Employee_Position_Validation_Error_RejectHistoricalChanges_AndShrinksHistoricalDates", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Shrink_Pos_Start_Border_Pos_Follows_No_Pos_Borders_Start {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Shrink_Pos_Start_Border_Pos_Follows_No_Pos_Borders_Start", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Unknown_Date_Change_Action {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Unknown_Date_Change_Action", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Position_Validation_Error_Update_Failure {
            get {
                return ResourceManager.GetString("WinTid_Employee_Position_Validation_Error_Update_Failure", resourceCulture);
            }
        }
        
        public static string WinTid_Employee_Resigned {
            get {
                return ResourceManager.GetString("WinTid_Employee_Resigned", resourceCulture);
            }
        }
        
        public static string WinTid_EnableJobFocus {
            get {
                return ResourceManager.GetString("WinTid_EnableJobFocus", resourceCulture);
            }
        }
        
        public static string WinTid_EnablePositionHistory {
            get {
                return ResourceManager.GetString("WinTid_EnablePositionHistory", resourceCulture);
            }
        }
        
        public static string WinTid_EnablePositionHistoryWarning {
            get {
                return ResourceManager.GetString("WinTid_EnablePositionHistoryWarning", resourceCulture);
            }
        }
        
        public static string Wintid_ExportConfiguration {
            get {
                return ResourceManager.GetString("Wintid_ExportConfiguration", resourceCulture);
            }
        }
        
        public static string WinTid_ExportToExcel {
            get {
                return ResourceManager.GetString("WinTid_ExportToExcel", resourceCulture);
            }
        }
        
        public static string Wintid_Export_AbsenceCode {
            get {
                return ResourceManager.GetString("Wintid_Export_AbsenceCode", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Absenceexportsetup {
            get {
                return ResourceManager.GetString("Wintid_Export_Absenceexportsetup", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Adjustment {
            get {
                return ResourceManager.GetString("Wintid_Export_Adjustment", resourceCulture);
            }
        }
        
        public static string Wintid_Export_AllResults {
            get {
                return ResourceManager.GetString("Wintid_Export_AllResults", resourceCulture);
            }
        }
        
        public static string Wintid_Export_AlphanumericDepartment {
            get {
                return ResourceManager.GetString("Wintid_Export_AlphanumericDepartment", resourceCulture);
            }
        }
        
        public static string WinTid_Export_Ascending {
            get {
                return ResourceManager.GetString("WinTid_Export_Ascending", resourceCulture);
            }
        }
        
        public static string Wintid_Export_AutomaticSequenceNumber {
            get {
                return ResourceManager.GetString("Wintid_Export_AutomaticSequenceNumber", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Available {
            get {
                return ResourceManager.GetString("Wintid_Export_Available", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Backupfiletodb {
            get {
                return ResourceManager.GetString("Wintid_Export_Backupfiletodb", resourceCulture);
            }
        }
        
        public static string Wintid_Export_Backupofoldexport {
            get {
                return ResourceManager.GetString("Wintid_Export_Backupofoldexport", resourceCulture);
            }
        }
        
        public static string Wintid_Export_BelowRootError {
            get {
                return ResourceManager.GetString("Wintid_Export_BelowRootError", resourceCulture);
            }
        }
        
        public static string Wintid_Export_BlankFieldName {
            get {
                return ResourceManager.GetString("Wintid_Export_BlankFieldName", resourceCulture);
            }
        }
        
        public static string Wintid_Export_btnPreview {
            get {
                return ResourceManager.GetString("Wintid_Export_btnPreview", resourceCulture);
            }
        }
        
        public static string Wintid_Export_btnTransfer {
            get {
                return ResourceManager.GetString("Wintid_Export_btnTransfer", resourceCulture);
            }
        }
        
        public static string Wintid_Export_ChooseUnits {
            get {
                return ResourceManager.GetString("Wintid_Export_ChooseUnits", resourceCulture);
            }
        }
    }
}
