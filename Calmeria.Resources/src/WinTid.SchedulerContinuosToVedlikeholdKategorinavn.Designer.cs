namespace Calmeria.Resources {
    public partial class WinTid {
        
        public static string Wintid_SchedulerConfiguration_Continuos {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_Continuos", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_Daily {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_Daily", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_Day {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_Day", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_DeleteFilesError {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_DeleteFilesError", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_DeleteOldFilesInDays {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_DeleteOldFilesInDays", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_DeleteOldFilesOption {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_DeleteOldFilesOption", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_ImportType {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_ImportType", resourceCulture);
            }
        }
        
        public static string WinTid_SchedulerConfiguration_ImportTypeConfiguration {
            get {
                return ResourceManager.GetString("WinTid_SchedulerConfiguration_ImportTypeConfiguration", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_Monthly {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_Monthly", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_MonthlyError {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_MonthlyError", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_PickUpFolder {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_PickUpFolder", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_RecurrencePattern {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_RecurrencePattern", resourceCulture);
            }
        }
        
        public static string WinTid_SchedulerConfiguration_SchedulerRecurrenceConfiguration {
            get {
                return ResourceManager.GetString("WinTid_SchedulerConfiguration_SchedulerRecurrenceConfiguration", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_SelectStartTime {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_SelectStartTime", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_StarttimeError {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_StarttimeError", resourceCulture);
            }
        }
        
        public static string WinTid_SchedulerConfiguration_TimeRecurrenceScheduler {
            get {
                return ResourceManager.GetString("WinTid_SchedulerConfiguration_TimeRecurrenceScheduler", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_Weekly {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_Weekly", resourceCulture);
            }
        }
        
        public static string Wintid_SchedulerConfiguration_WeeklyError {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_WeeklyError", resourceCulture);
            }
        }
        
        public static string Wintid_Scheduler_AMLCalculation {
            get {
                return ResourceManager.GetString("Wintid_Scheduler_AMLCalculation", resourceCulture);
            }
        }
        
        public static string Wintid_Scheduler_ArchiveTotals {
            get {
                return ResourceManager.GetString("Wintid_Scheduler_ArchiveTotals", resourceCulture);
            }
        }
        
        public static string WinTid_Scheduler_DeleteEmployees {
            get {
                return ResourceManager.GetString("WinTid_Scheduler_DeleteEmployees", resourceCulture);
            }
        }
        
        public static string WinTid_Scheduler_EmployeesDeleted {
            get {
                return ResourceManager.GetString("WinTid_Scheduler_EmployeesDeleted", resourceCulture);
            }
        }
        
        public static string Wintid_Scheduler_ShiftPlan {
            get {
                return ResourceManager.GetString("Wintid_Scheduler_ShiftPlan", resourceCulture);
            }
        }
        
        public static string WinTid_SchemaUsesShiftPlan {
            get {
                return ResourceManager.GetString("WinTid_SchemaUsesShiftPlan", resourceCulture);
            }
        }
        
        public static string WinTid_Secondary {
            get {
                return ResourceManager.GetString("WinTid_Secondary", resourceCulture);
            }
        }
        
        public static string WinTid_SecondaryPosition {
            get {
                return ResourceManager.GetString("WinTid_SecondaryPosition", resourceCulture);
            }
        }
        
        public static string WinTid_SelectAbsenceCodes {
            get {
                return ResourceManager.GetString("WinTid_SelectAbsenceCodes", resourceCulture);
            }
        }
        
        public static string WinTid_SelectCompetences {
            get {
                return ResourceManager.GetString("WinTid_SelectCompetences", resourceCulture);
            }
        }
        
        public static string WinTid_SelectDepartments {
            get {
                return ResourceManager.GetString("WinTid_SelectDepartments", resourceCulture);
            }
        }
        
        public static string WinTid_SelectPositionToManage {
            get {
                return ResourceManager.GetString("WinTid_SelectPositionToManage", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_AdditionalShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_AdditionalShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_AdditionalShiftDescription {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_AdditionalShiftDescription", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_AllShiftsHaveBeenAssigned {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_AllShiftsHaveBeenAssigned", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_Approved {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_Approved", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_Assigned {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_Assigned", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_AssignedTo {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_AssignedTo", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_AssigningAdditionalShiftWorkDayError {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_AssigningAdditionalShiftWorkDayError", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_AvailableShiftsInInterval {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_AvailableShiftsInInterval", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_CantAssignAdditionalDueToExtension {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_CantAssignAdditionalDueToExtension", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_CantAssignSchemaMissingWorkHours {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_CantAssignSchemaMissingWorkHours", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_CantSelectOvertimeSchemaDueToExtension {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_CantSelectOvertimeSchemaDueToExtension", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_CantSendMessagesForNoWorkHours {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_CantSendMessagesForNoWorkHours", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ChangePublishingShiftsSchema {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ChangePublishingShiftsSchema", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_CustomSmsMessage {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_CustomSmsMessage", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_Declined {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_Declined", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_DeleteTimeData {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_DeleteTimeData", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_EmployeeAlreadyHasHisShiftPublishedOnDate {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_EmployeeAlreadyHasHisShiftPublishedOnDate", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_EmployeeAssignedToAShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_EmployeeAssignedToAShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_EnterValues {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_EnterValues", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_FailedSendingMessage {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_FailedSendingMessage", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_FailurePublishingShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_FailurePublishingShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_GoToFindReplacements {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_GoToFindReplacements", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_InUseWarning {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_InUseWarning", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_IsInUse {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_IsInUse", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ListPeopleWorkingToday {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ListPeopleWorkingToday", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ManualCorrectionOrAssignedShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ManualCorrectionOrAssignedShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_MissingSchema {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_MissingSchema", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ModifySmsMessage {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ModifySmsMessage", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_NameInUse {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_NameInUse", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_NoDepartmentsAssignedCantPublish {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_NoDepartmentsAssignedCantPublish", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_NotificationSmsMessage {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_NotificationSmsMessage", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_NotificationSmsMessageOptIn {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_NotificationSmsMessageOptIn", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_Notified {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_Notified", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_NotInReserve {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_NotInReserve", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_NoWorkHoursInfo {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_NoWorkHoursInfo", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_PositionAlreadyAssignedToShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_PositionAlreadyAssignedToShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_PublishingNotAllowed {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_PublishingNotAllowed", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_Rejected {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_Rejected", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ReplacementFrom {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ReplacementFrom", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ReplacementResigned {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ReplacementResigned", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_Requested {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_Requested", resourceCulture);
            }
        }
        
        public static string Wintid_ShiftPlan_RestDuring24Hours {
            get {
                return ResourceManager.GetString("Wintid_ShiftPlan_RestDuring24Hours", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_Select {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_Select", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_SelectShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_SelectShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftAlreadyAssigned {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftAlreadyAssigned", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftAlreadyRequested {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftAlreadyRequested", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftApprovedCantChange {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftApprovedCantChange", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftDoesNotExist {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftDoesNotExist", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftHasNotBeenCreatedYet {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftHasNotBeenCreatedYet", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftRequestDescriptionApproved {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftRequestDescriptionApproved", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftRequestDescriptionCancelled {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftRequestDescriptionCancelled", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftRequestDescriptionNotCreated {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftRequestDescriptionNotCreated", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftRequestDescriptionNotified {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftRequestDescriptionNotified", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftRequestDescriptionPending {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftRequestDescriptionPending", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftRequestDescriptionRejected {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftRequestDescriptionRejected", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftRequested {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftRequested", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftSchemaChangeInDfu {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftSchemaChangeInDfu", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftsCurrentSchema {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftsCurrentSchema", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftsToday {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftsToday", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftTypeAdditionalDescription {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftTypeAdditionalDescription", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftTypePrimaryDescription {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftTypePrimaryDescription", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShiftWillNotBePublished {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShiftWillNotBePublished", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShowAllRequests {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShowAllRequests", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShowOnlyManualCorrections {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShowOnlyManualCorrections", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShowOnlyReserveEmployees {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShowOnlyReserveEmployees", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShowOnlyShiftPlan {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShowOnlyShiftPlan", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ShowOnlyWhoDontBreakAMLRules {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ShowOnlyWhoDontBreakAMLRules", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_SmsMessage {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_SmsMessage", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_Staffing {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_Staffing", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_StandardShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_StandardShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_StandardShiftDescription {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_StandardShiftDescription", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_SubstituteSelection {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_SubstituteSelection", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_SubstitutionShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_SubstitutionShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_ThisWillPublishTheShift {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_ThisWillPublishTheShift", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_UpdateShiftsSchema {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_UpdateShiftsSchema", resourceCulture);
            }
        }
        
        public static string Wintid_ShiftPlan_UsePublicHoliday {
            get {
                return ResourceManager.GetString("Wintid_ShiftPlan_UsePublicHoliday", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_WarningDeletingTimeData {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_WarningDeletingTimeData", resourceCulture);
            }
        }
        
        public static string Wintid_ShiftPlan_WeeklyRestPeriod {
            get {
                return ResourceManager.GetString("Wintid_ShiftPlan_WeeklyRestPeriod", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_WrongNumberOfRows {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_WrongNumberOfRows", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_YouHaveBeenAssigned {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_YouHaveBeenAssigned", resourceCulture);
            }
        }
        
        public static string WinTid_ShiftPlan_YouHaveBeenRemoved {
            get {
                return ResourceManager.GetString("WinTid_ShiftPlan_YouHaveBeenRemoved", resourceCulture);
            }
        }
        
        public static string Wintid_ShiftTypes {
            get {
                return ResourceManager.GetString("Wintid_ShiftTypes", resourceCulture);
            }
        }
        
        public static string WinTid_SoFarThisYear {
            get {
                return ResourceManager.GetString("WinTid_SoFarThisYear", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing {
            get {
                return ResourceManager.GetString("Wintid_Staffing", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Published_Shift_Assigned_Notification_Content {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Published_Shift_Assigned_Notification_Content", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Published_Shift_Assigned_Notification_Content_NoWorkhours {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Published_Shift_Assigned_Notification_Content_NoWorkhours", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Published_Shift_Assigned_Notification_Title {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Published_Shift_Assigned_Notification_Title", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Published_Shift_Unassigned_Notification_Content {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Published_Shift_Unassigned_Notification_Content", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Published_Shift_Unassigned_Notification_Content_NoWorkhours {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Published_Shift_Unassigned_Notification_Content_NoWorkhours", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Published_Shift_Unassigned_Notification_Title {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Published_Shift_Unassigned_Notification_Title", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Shift_Published_Notification_Content {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Shift_Published_Notification_Content", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Shift_Published_Notification_Content_Footer {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Shift_Published_Notification_Content_Footer", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Shift_Published_Notification_Content_NoWorkhours {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Shift_Published_Notification_Content_NoWorkhours", resourceCulture);
            }
        }
        
        public static string Wintid_Staffing_Shift_Published_Notification_Title {
            get {
                return ResourceManager.GetString("Wintid_Staffing_Shift_Published_Notification_Title", resourceCulture);
            }
        }
        
        public static string Wintid_SystemData {
            get {
                return ResourceManager.GetString("Wintid_SystemData", resourceCulture);
            }
        }
        
        public static string Wintid_SystemDataMenuText {
            get {
                return ResourceManager.GetString("Wintid_SystemDataMenuText", resourceCulture);
            }
        }
        
        public static string Wintid_SystemData_MailSender {
            get {
                return ResourceManager.GetString("Wintid_SystemData_MailSender", resourceCulture);
            }
        }
        
        public static string Wintid_SystemData_MailServer {
            get {
                return ResourceManager.GetString("Wintid_SystemData_MailServer", resourceCulture);
            }
        }
        
        public static string Wintid_SystemData_MailServerPassword {
            get {
                return ResourceManager.GetString("Wintid_SystemData_MailServerPassword", resourceCulture);
            }
        }
        
        public static string Wintid_SystemData_MailServerUsername {
            get {
                return ResourceManager.GetString("Wintid_SystemData_MailServerUsername", resourceCulture);
            }
        }
        
        public static string WinTid_SystemData_ShowWageTypeInAttendanceReport {
            get {
                return ResourceManager.GetString("WinTid_SystemData_ShowWageTypeInAttendanceReport", resourceCulture);
            }
        }
        
        public static string WinTid_TransferredBy {
            get {
                return ResourceManager.GetString("WinTid_TransferredBy", resourceCulture);
            }
        }
        
        public static string WinTid_TransferredTime {
            get {
                return ResourceManager.GetString("WinTid_TransferredTime", resourceCulture);
            }
        }
        
        public static string WinTid_TreatmentDays_HasToBeFullDayAbsence {
            get {
                return ResourceManager.GetString("WinTid_TreatmentDays_HasToBeFullDayAbsence", resourceCulture);
            }
        }
        
        public static string WinTid_TreatmentDays_MustBeOnlyOneDay {
            get {
                return ResourceManager.GetString("WinTid_TreatmentDays_MustBeOnlyOneDay", resourceCulture);
            }
        }
        
        public static string WinTid_TreatmentDays_OnlyOncePerWeek {
            get {
                return ResourceManager.GetString("WinTid_TreatmentDays_OnlyOncePerWeek", resourceCulture);
            }
        }
        
        public static string WinTid_UnsavedChanges_AreYouSureYouWantToContinue {
            get {
                return ResourceManager.GetString("WinTid_UnsavedChanges_AreYouSureYouWantToContinue", resourceCulture);
            }
        }
        
        public static string WinTid_Use_Hourly_Wage_Rule {
            get {
                return ResourceManager.GetString("WinTid_Use_Hourly_Wage_Rule", resourceCulture);
            }
        }
        
        public static string WinTid_ValidateVacationAgainstRemaining {
            get {
                return ResourceManager.GetString("WinTid_ValidateVacationAgainstRemaining", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_AktiverFullmakt {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_AktiverFullmakt", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_AntallDagerTilbake {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_AntallDagerTilbake", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_Applikasjonsoppsett {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_Applikasjonsoppsett", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_AppOppsettNavnErrorText {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_AppOppsettNavnErrorText", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_AutomaticAllocationExportOnSave {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_AutomaticAllocationExportOnSave", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_Benevning {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_Benevning", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_Brukerid {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_Brukerid", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_btnEndrePrikkPrikkPrikk {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_btnEndrePrikkPrikkPrikk", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_EllerStorreEnn {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_EllerStorreEnn", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_FraDato {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_FraDato", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_Fravaersvarsling {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_Fravaersvarsling", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_FullmaktTilBruker {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_FullmaktTilBruker", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_Godkjenningsoppsett {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_Godkjenningsoppsett", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_InkludertOppsett {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_InkludertOppsett", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_Innstillinger {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_Innstillinger", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_Kategoribetingelser {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_Kategoribetingelser", resourceCulture);
            }
        }
        
        public static string WinTid_Vedlikehold_Kategorinavn {
            get {
                return ResourceManager.GetString("WinTid_Vedlikehold_Kategorinavn", resourceCulture);
            }
        }
    }
}
