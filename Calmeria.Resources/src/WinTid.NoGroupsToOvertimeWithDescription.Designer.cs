namespace Calmeria.Resources {
    using System;
    
    public partial class WinTid {
        
        public static string NoGroupsAvailable {
            get {
                return ResourceManager.GetString("NoGroupsAvailable", resourceCulture);
            }
        }
        
        public static string NoHoursOnThisProject {
            get {
                return ResourceManager.GetString("NoHoursOnThisProject", resourceCulture);
            }
        }
        
        public static string NoIncidentHasBeenReportedYet {
            get {
                return ResourceManager.GetString("NoIncidentHasBeenReportedYet", resourceCulture);
            }
        }
        
        public static string NoJobsSelected {
            get {
                return ResourceManager.GetString("NoJobsSelected", resourceCulture);
            }
        }
        
        public static string NoLocationsExist {
            get {
                return ResourceManager.GetString("NoLocationsExist", resourceCulture);
            }
        }
        
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        public static string NoOfMonths {
            get {
                return ResourceManager.GetString("NoOfMonths", resourceCulture);
            }
        }
        
        public static string NoOwnerlessDataExistsFor {
            get {
                return ResourceManager.GetString("NoOwnerlessDataExistsFor", resourceCulture);
            }
        }
        
        public static string NoPageAccessRights {
            get {
                return ResourceManager.GetString("NoPageAccessRights", resourceCulture);
            }
        }
        
        public static string NoPendingTasks {
            get {
                return ResourceManager.GetString("NoPendingTasks", resourceCulture);
            }
        }
        
        public static string NoPlannedAbsences {
            get {
                return ResourceManager.GetString("NoPlannedAbsences", resourceCulture);
            }
        }
        
        public static string NoPositionExistsOnDay {
            get {
                return ResourceManager.GetString("NoPositionExistsOnDay", resourceCulture);
            }
        }
        
        public static string NoPositionsInRangeOfData {
            get {
                return ResourceManager.GetString("NoPositionsInRangeOfData", resourceCulture);
            }
        }
        
        public static string NoRegistrations {
            get {
                return ResourceManager.GetString("NoRegistrations", resourceCulture);
            }
        }
        
        public static string NoRegistrationsOnDay {
            get {
                return ResourceManager.GetString("NoRegistrationsOnDay", resourceCulture);
            }
        }
        
        public static string NoRemindersHaveBeenSet {
            get {
                return ResourceManager.GetString("NoRemindersHaveBeenSet", resourceCulture);
            }
        }
        
        public static string NoRemindersOnThisDay {
            get {
                return ResourceManager.GetString("NoRemindersOnThisDay", resourceCulture);
            }
        }
        
        public static string NoResults {
            get {
                return ResourceManager.GetString("NoResults", resourceCulture);
            }
        }
        
        public static string NormalShift {
            get {
                return ResourceManager.GetString("NormalShift", resourceCulture);
            }
        }
        
        public static string NormaltimePlussMoretime {
            get {
                return ResourceManager.GetString("NormaltimePlussMoretime", resourceCulture);
            }
        }
        
        public static string NormalWorkingTime {
            get {
                return ResourceManager.GetString("NormalWorkingTime", resourceCulture);
            }
        }
        
        public static string Norwegian {
            get {
                return ResourceManager.GetString("Norwegian", resourceCulture);
            }
        }
        
        public static string NoSelectionMade {
            get {
                return ResourceManager.GetString("NoSelectionMade", resourceCulture);
            }
        }
        
        public static string NoSelectionSelectOneOrMoreDates {
            get {
                return ResourceManager.GetString("NoSelectionSelectOneOrMoreDates", resourceCulture);
            }
        }
        
        public static string NoSetupForCreatingJobName {
            get {
                return ResourceManager.GetString("NoSetupForCreatingJobName", resourceCulture);
            }
        }
        
        public static string NoShiftPlansFoundForGenerating {
            get {
                return ResourceManager.GetString("NoShiftPlansFoundForGenerating", resourceCulture);
            }
        }
        
        public static string NoShiftsToPublish {
            get {
                return ResourceManager.GetString("NoShiftsToPublish", resourceCulture);
            }
        }
        
        public static string NoShiftTypeOnTheDay {
            get {
                return ResourceManager.GetString("NoShiftTypeOnTheDay", resourceCulture);
            }
        }
        
        public static string NoStatus {
            get {
                return ResourceManager.GetString("NoStatus", resourceCulture);
            }
        }
        
        public static string NotAllowedToAccessOverInternet {
            get {
                return ResourceManager.GetString("NotAllowedToAccessOverInternet", resourceCulture);
            }
        }
        
        public static string NotAllowedToAddASickLeaveIfThereAlreadyIsASickLeaveOnDay {
            get {
                return ResourceManager.GetString("NotAllowedToAddASickLeaveIfThereAlreadyIsASickLeaveOnDay", resourceCulture);
            }
        }
        
        public static string NotAllowedToAddOvertimeWithAttendanceOvertime {
            get {
                return ResourceManager.GetString("NotAllowedToAddOvertimeWithAttendanceOvertime", resourceCulture);
            }
        }
        
        public static string NotAllowedToAddSubstitutionOnADayWithExistingShift {
            get {
                return ResourceManager.GetString("NotAllowedToAddSubstitutionOnADayWithExistingShift", resourceCulture);
            }
        }
        
        public static string NotAllowedToCrateNewJobs {
            get {
                return ResourceManager.GetString("NotAllowedToCrateNewJobs", resourceCulture);
            }
        }
        
        public static string NotAllowedToSelectDisabledDates {
            get {
                return ResourceManager.GetString("NotAllowedToSelectDisabledDates", resourceCulture);
            }
        }
        
        public static string NotApproved {
            get {
                return ResourceManager.GetString("NotApproved", resourceCulture);
            }
        }
        
        public static string NotAssignedEmployee {
            get {
                return ResourceManager.GetString("NotAssignedEmployee", resourceCulture);
            }
        }
        
        public static string Notat {
            get {
                return ResourceManager.GetString("Notat", resourceCulture);
            }
        }
        
        public static string NotAvailable {
            get {
                return ResourceManager.GetString("NotAvailable", resourceCulture);
            }
        }
        
        public static string NotByOvertime {
            get {
                return ResourceManager.GetString("NotByOvertime", resourceCulture);
            }
        }
        
        public static string NotCalculated {
            get {
                return ResourceManager.GetString("NotCalculated", resourceCulture);
            }
        }
        
        public static string Note {
            get {
                return ResourceManager.GetString("Note", resourceCulture);
            }
        }
        
        public static string NoteChangingPositionResetsChanges {
            get {
                return ResourceManager.GetString("NoteChangingPositionResetsChanges", resourceCulture);
            }
        }
        
        public static string NoteDataFiltersSlowRestriction {
            get {
                return ResourceManager.GetString("NoteDataFiltersSlowRestriction", resourceCulture);
            }
        }
        
        public static string NoteMark {
            get {
                return ResourceManager.GetString("NoteMark", resourceCulture);
            }
        }
        
        public static string Notes {
            get {
                return ResourceManager.GetString("Notes", resourceCulture);
            }
        }
        
        public static string NoteShiftDoesntCountTowardsTotal {
            get {
                return ResourceManager.GetString("NoteShiftDoesntCountTowardsTotal", resourceCulture);
            }
        }
        
        public static string NoteValidationRequiredBeforeSave {
            get {
                return ResourceManager.GetString("NoteValidationRequiredBeforeSave", resourceCulture);
            }
        }
        
        public static string Notification {
            get {
                return ResourceManager.GetString("Notification", resourceCulture);
            }
        }
        
        public static string NotificationMessage {
            get {
                return ResourceManager.GetString("NotificationMessage", resourceCulture);
            }
        }
        
        public static string NotificationPreference {
            get {
                return ResourceManager.GetString("NotificationPreference", resourceCulture);
            }
        }
        
        public static string NotificationPreview {
            get {
                return ResourceManager.GetString("NotificationPreview", resourceCulture);
            }
        }
        
        public static string Notifications {
            get {
                return ResourceManager.GetString("Notifications", resourceCulture);
            }
        }
        
        public static string NotificationsDisabled {
            get {
                return ResourceManager.GetString("NotificationsDisabled", resourceCulture);
            }
        }
        
        public static string NotificationsDisabledForWorkingDays {
            get {
                return ResourceManager.GetString("NotificationsDisabledForWorkingDays", resourceCulture);
            }
        }
        
        public static string NotificationsDisabledInBrowser {
            get {
                return ResourceManager.GetString("NotificationsDisabledInBrowser", resourceCulture);
            }
        }
        
        public static string NotificationsDisabledInTheFuture {
            get {
                return ResourceManager.GetString("NotificationsDisabledInTheFuture", resourceCulture);
            }
        }
        
        public static string NotificationsEnabledForBrowser {
            get {
                return ResourceManager.GetString("NotificationsEnabledForBrowser", resourceCulture);
            }
        }
        
        public static string NotificationsInThisBrowser {
            get {
                return ResourceManager.GetString("NotificationsInThisBrowser", resourceCulture);
            }
        }
        
        public static string NotifyEmployeesOfShiftTypeChange {
            get {
                return ResourceManager.GetString("NotifyEmployeesOfShiftTypeChange", resourceCulture);
            }
        }
        
        public static string NotifyMeAboutPublishedShift {
            get {
                return ResourceManager.GetString("NotifyMeAboutPublishedShift", resourceCulture);
            }
        }
        
        public static string NotInUse {
            get {
                return ResourceManager.GetString("NotInUse", resourceCulture);
            }
        }
        
        public static string NotRequired {
            get {
                return ResourceManager.GetString("NotRequired", resourceCulture);
            }
        }
        
        public static string NotSelected {
            get {
                return ResourceManager.GetString("NotSelected", resourceCulture);
            }
        }
        
        public static string NotSpecified {
            get {
                return ResourceManager.GetString("NotSpecified", resourceCulture);
            }
        }
        
        public static string NotSubmitted {
            get {
                return ResourceManager.GetString("NotSubmitted", resourceCulture);
            }
        }
        
        public static string NotUsingWEASetupAssignedDefault {
            get {
                return ResourceManager.GetString("NotUsingWEASetupAssignedDefault", resourceCulture);
            }
        }
        
        public static string NotValidAbsenceKode {
            get {
                return ResourceManager.GetString("NotValidAbsenceKode", resourceCulture);
            }
        }
        
        public static string NoValidEmployeesSelectedNoEmployeesTransferred {
            get {
                return ResourceManager.GetString("NoValidEmployeesSelectedNoEmployeesTransferred", resourceCulture);
            }
        }
        
        public static string November {
            get {
                return ResourceManager.GetString("November", resourceCulture);
            }
        }
        
        public static string NovemberShort {
            get {
                return ResourceManager.GetString("NovemberShort", resourceCulture);
            }
        }
        
        public static string NoVisibleAbsences {
            get {
                return ResourceManager.GetString("NoVisibleAbsences", resourceCulture);
            }
        }
        
        public static string NoWEASetupsExist {
            get {
                return ResourceManager.GetString("NoWEASetupsExist", resourceCulture);
            }
        }
        
        public static string NrOfDaysAfterDeadlineWarning {
            get {
                return ResourceManager.GetString("NrOfDaysAfterDeadlineWarning", resourceCulture);
            }
        }
        
        public static string NrOfDaysBeforeDeadlineReminder {
            get {
                return ResourceManager.GetString("NrOfDaysBeforeDeadlineReminder", resourceCulture);
            }
        }
        
        public static string NrOfDaysForHistoricalEditing {
            get {
                return ResourceManager.GetString("NrOfDaysForHistoricalEditing", resourceCulture);
            }
        }
        
        public static string NrOfDaysForHistoricalEditingHelpText {
            get {
                return ResourceManager.GetString("NrOfDaysForHistoricalEditingHelpText", resourceCulture);
            }
        }
        
        public static string NrOfDeadlines {
            get {
                return ResourceManager.GetString("NrOfDeadlines", resourceCulture);
            }
        }
        
        public static string NrOfEmployeesOnShiftsVersusTarget {
            get {
                return ResourceManager.GetString("NrOfEmployeesOnShiftsVersusTarget", resourceCulture);
            }
        }
        
        public static string NrOfMonths {
            get {
                return ResourceManager.GetString("NrOfMonths", resourceCulture);
            }
        }
        
        public static string NrOfNewUnassignedRowsToCreate {
            get {
                return ResourceManager.GetString("NrOfNewUnassignedRowsToCreate", resourceCulture);
            }
        }
        
        public static string NrOfPeriods {
            get {
                return ResourceManager.GetString("NrOfPeriods", resourceCulture);
            }
        }
        
        public static string NrOfWeeksForAmlValidation {
            get {
                return ResourceManager.GetString("NrOfWeeksForAmlValidation", resourceCulture);
            }
        }
        
        public static string NrOfWeeksForWeeksView {
            get {
                return ResourceManager.GetString("NrOfWeeksForWeeksView", resourceCulture);
            }
        }
        
        public static string NrOfWeeksPerCycle {
            get {
                return ResourceManager.GetString("NrOfWeeksPerCycle", resourceCulture);
            }
        }
        
        public static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
            }
        }
        
        public static string NumberOfDaysShouldBeHigherThanNumberOfDaysChangingIsNotAllowed {
            get {
                return ResourceManager.GetString("NumberOfDaysShouldBeHigherThanNumberOfDaysChangingIsNotAllowed", resourceCulture);
            }
        }
        
        public static string NumberOfDaysToSaveData {
            get {
                return ResourceManager.GetString("NumberOfDaysToSaveData", resourceCulture);
            }
        }
        
        public static string NumberOfEmployeesAssigned {
            get {
                return ResourceManager.GetString("NumberOfEmployeesAssigned", resourceCulture);
            }
        }
        
        public static string NumberOfLevels {
            get {
                return ResourceManager.GetString("NumberOfLevels", resourceCulture);
            }
        }
        
        public static string NumberOfWeeks {
            get {
                return ResourceManager.GetString("NumberOfWeeks", resourceCulture);
            }
        }
        
        public static string NumberShort {
            get {
                return ResourceManager.GetString("NumberShort", resourceCulture);
            }
        }
        
        public static string Object {
            get {
                return ResourceManager.GetString("Object", resourceCulture);
            }
        }
        
        public static string ObjectAndArrayTypeCanOnlyBeAppliedForJsonGeneric {
            get {
                return ResourceManager.GetString("ObjectAndArrayTypeCanOnlyBeAppliedForJsonGeneric", resourceCulture);
            }
        }
        
        public static string October {
            get {
                return ResourceManager.GetString("October", resourceCulture);
            }
        }
        
        public static string OctoberShort {
            get {
                return ResourceManager.GetString("OctoberShort", resourceCulture);
            }
        }
        
        public static string Of {
            get {
                return ResourceManager.GetString("Of", resourceCulture);
            }
        }
        
        public static string OfDeadline {
            get {
                return ResourceManager.GetString("OfDeadline", resourceCulture);
            }
        }
        
        public static string OfflineMPS {
            get {
                return ResourceManager.GetString("OfflineMPS", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OldPassword {
            get {
                return ResourceManager.GetString("OldPassword", resourceCulture);
            }
        }
        
        public static string On {
            get {
                return ResourceManager.GetString("On", resourceCulture);
            }
        }
        
        public static string OnDay {
            get {
                return ResourceManager.GetString("OnDay", resourceCulture);
            }
        }
        
        public static string OneGroupNotInStaffing {
            get {
                return ResourceManager.GetString("OneGroupNotInStaffing", resourceCulture);
            }
        }
        
        public static string OneItemWithDefaultTimeRequired {
            get {
                return ResourceManager.GetString("OneItemWithDefaultTimeRequired", resourceCulture);
            }
        }
        
        public static string OneOrMoreDaysHaveIssuesTheseMustBeResolvedBeforeSaving {
            get {
                return ResourceManager.GetString("OneOrMoreDaysHaveIssuesTheseMustBeResolvedBeforeSaving", resourceCulture);
            }
        }
        
        public static string OneOrMoreFieldsAreMissingValues {
            get {
                return ResourceManager.GetString("OneOrMoreFieldsAreMissingValues", resourceCulture);
            }
        }
        
        public static string OnlineMPS {
            get {
                return ResourceManager.GetString("OnlineMPS", resourceCulture);
            }
        }
        
        public static string OnlyAfter {
            get {
                return ResourceManager.GetString("OnlyAfter", resourceCulture);
            }
        }
        
        public static string OnlyAlldayAbsenceInPlannedAbsence {
            get {
                return ResourceManager.GetString("OnlyAlldayAbsenceInPlannedAbsence", resourceCulture);
            }
        }
        
        public static string OnlyASingleDayCanBeDraggedAtOnce {
            get {
                return ResourceManager.GetString("OnlyASingleDayCanBeDraggedAtOnce", resourceCulture);
            }
        }
        
        public static string OnlyASingleDayCanBeEditedAtOnce {
            get {
                return ResourceManager.GetString("OnlyASingleDayCanBeEditedAtOnce", resourceCulture);
            }
        }
        
        public static string OnlyBefore {
            get {
                return ResourceManager.GetString("OnlyBefore", resourceCulture);
            }
        }
        
        public static string OnlyEmployeesAssignedATypeWillBeIncludedInReport {
            get {
                return ResourceManager.GetString("OnlyEmployeesAssignedATypeWillBeIncludedInReport", resourceCulture);
            }
        }
        
        public static string OnlyFirstXVisible {
            get {
                return ResourceManager.GetString("OnlyFirstXVisible", resourceCulture);
            }
        }
        
        public static string OnlyOnFirstInRegistration {
            get {
                return ResourceManager.GetString("OnlyOnFirstInRegistration", resourceCulture);
            }
        }
        
        public static string OnlyRegistrationAllowedFromInternetButNoAccessToIt {
            get {
                return ResourceManager.GetString("OnlyRegistrationAllowedFromInternetButNoAccessToIt", resourceCulture);
            }
        }
        
        public static string OnlyRepeatingRemindersUseStartsAfter {
            get {
                return ResourceManager.GetString("OnlyRepeatingRemindersUseStartsAfter", resourceCulture);
            }
        }
        
        public static string OnlyShowEmployeesWithoutAmlViolations {
            get {
                return ResourceManager.GetString("OnlyShowEmployeesWithoutAmlViolations", resourceCulture);
            }
        }
        
        public static string OnlyShowingEmployeesFromFirm {
            get {
                return ResourceManager.GetString("OnlyShowingEmployeesFromFirm", resourceCulture);
            }
        }
        
        public static string OnlyShowNotifiedEmployees {
            get {
                return ResourceManager.GetString("OnlyShowNotifiedEmployees", resourceCulture);
            }
        }
        
        public static string OnlyShowProjectsWithResults {
            get {
                return ResourceManager.GetString("OnlyShowProjectsWithResults", resourceCulture);
            }
        }
        
        public static string OnlyShowPublishedEmployees {
            get {
                return ResourceManager.GetString("OnlyShowPublishedEmployees", resourceCulture);
            }
        }
        
        public static string OnlyShowRequestedEmployees {
            get {
                return ResourceManager.GetString("OnlyShowRequestedEmployees", resourceCulture);
            }
        }
        
        public static string OnlyShowRowsWithSelectedShiftTypes {
            get {
                return ResourceManager.GetString("OnlyShowRowsWithSelectedShiftTypes", resourceCulture);
            }
        }
        
        public static string OnlyShowSchemesWithoutWorkHours {
            get {
                return ResourceManager.GetString("OnlyShowSchemesWithoutWorkHours", resourceCulture);
            }
        }
        
        public static string OnThe {
            get {
                return ResourceManager.GetString("OnThe", resourceCulture);
            }
        }
        
        public static string OpenDatepicker {
            get {
                return ResourceManager.GetString("OpenDatepicker", resourceCulture);
            }
        }
        
        public static string OppdatertJobbenDagenStarterMed {
            get {
                return ResourceManager.GetString("OppdatertJobbenDagenStarterMed", resourceCulture);
            }
        }
        
        public static string OppdatertKstedDagenStarterMed {
            get {
                return ResourceManager.GetString("OppdatertKstedDagenStarterMed", resourceCulture);
            }
        }
        
        public static string OppdatertSistBrukteJobb {
            get {
                return ResourceManager.GetString("OppdatertSistBrukteJobb", resourceCulture);
            }
        }
        
        public static string OppdatertSistBrukteKsted {
            get {
                return ResourceManager.GetString("OppdatertSistBrukteKsted", resourceCulture);
            }
        }
        
        public static string OppdatertUtfraTilstedetid {
            get {
                return ResourceManager.GetString("OppdatertUtfraTilstedetid", resourceCulture);
            }
        }
        
        public static string OppdatertVaktJobb {
            get {
                return ResourceManager.GetString("OppdatertVaktJobb", resourceCulture);
            }
        }
        
        public static string OppdatertVaktKsted {
            get {
                return ResourceManager.GetString("OppdatertVaktKsted", resourceCulture);
            }
        }
        
        public static string Opprettet {
            get {
                return ResourceManager.GetString("Opprettet", resourceCulture);
            }
        }
        
        public static string OpprettetAv {
            get {
                return ResourceManager.GetString("OpprettetAv", resourceCulture);
            }
        }
        
        public static string OpptjentIAAr {
            get {
                return ResourceManager.GetString("OpptjentIAAr", resourceCulture);
            }
        }
        
        public static string OpptjentIFjor {
            get {
                return ResourceManager.GetString("OpptjentIFjor", resourceCulture);
            }
        }
        
        public static string OptionsForMessageBasedIntegration {
            get {
                return ResourceManager.GetString("OptionsForMessageBasedIntegration", resourceCulture);
            }
        }
        
        public static string OR {
            get {
                return ResourceManager.GetString("OR", resourceCulture);
            }
        }
        
        public static string Orange {
            get {
                return ResourceManager.GetString("Orange", resourceCulture);
            }
        }
        
        public static string OrderByTime {
            get {
                return ResourceManager.GetString("OrderByTime", resourceCulture);
            }
        }
        
        public static string OrderedBy {
            get {
                return ResourceManager.GetString("OrderedBy", resourceCulture);
            }
        }
        
        public static string Ordering {
            get {
                return ResourceManager.GetString("Ordering", resourceCulture);
            }
        }
        
        public static string OrderKey {
            get {
                return ResourceManager.GetString("OrderKey", resourceCulture);
            }
        }
        
        public static string OrderPosition {
            get {
                return ResourceManager.GetString("OrderPosition", resourceCulture);
            }
        }
        
        public static string OrderPositionIn {
            get {
                return ResourceManager.GetString("OrderPositionIn", resourceCulture);
            }
        }
        
        public static string OrderType {
            get {
                return ResourceManager.GetString("OrderType", resourceCulture);
            }
        }
        
        public static string OrganisationGroupsChangesWillDeleteReferences {
            get {
                return ResourceManager.GetString("OrganisationGroupsChangesWillDeleteReferences", resourceCulture);
            }
        }
        
        public static string OrUseDragAndDrop {
            get {
                return ResourceManager.GetString("OrUseDragAndDrop", resourceCulture);
            }
        }
        
        public static string Ot {
            get {
                return ResourceManager.GetString("Ot", resourceCulture);
            }
        }
        
        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        public static string OtherwiseSetupWontSendEmailsButDoesSendNotifs {
            get {
                return ResourceManager.GetString("OtherwiseSetupWontSendEmailsButDoesSendNotifs", resourceCulture);
            }
        }
        
        public static string OTTimer {
            get {
                return ResourceManager.GetString("OTTimer", resourceCulture);
            }
        }
        
        public static string Out {
            get {
                return ResourceManager.GetString("Out", resourceCulture);
            }
        }
        
        public static string OutForAbsence {
            get {
                return ResourceManager.GetString("OutForAbsence", resourceCulture);
            }
        }
        
        public static string OutgoingDays {
            get {
                return ResourceManager.GetString("OutgoingDays", resourceCulture);
            }
        }
        
        public static string OutgoingHours {
            get {
                return ResourceManager.GetString("OutgoingHours", resourceCulture);
            }
        }
        
        public static string OutRegistrationIsMissing {
            get {
                return ResourceManager.GetString("OutRegistrationIsMissing", resourceCulture);
            }
        }
        
        public static string OutWhileNotIn {
            get {
                return ResourceManager.GetString("OutWhileNotIn", resourceCulture);
            }
        }
        
        public static string OutWithNoPriorRegistration {
            get {
                return ResourceManager.GetString("OutWithNoPriorRegistration", resourceCulture);
            }
        }
        
        public static string Overfores {
            get {
                return ResourceManager.GetString("Overfores", resourceCulture);
            }
        }
        
        public static string OVerfort {
            get {
                return ResourceManager.GetString("OVerfort", resourceCulture);
            }
        }
        
        public static string OverfortRad {
            get {
                return ResourceManager.GetString("OverfortRad", resourceCulture);
            }
        }
        
        public static string OverlappingData {
            get {
                return ResourceManager.GetString("OverlappingData", resourceCulture);
            }
        }
        
        public static string OverrideActivityAllocationRequirementForApproval {
            get {
                return ResourceManager.GetString("OverrideActivityAllocationRequirementForApproval", resourceCulture);
            }
        }
        
        public static string OverrideDuplicateHolidayTypeAndFromShiftType {
            get {
                return ResourceManager.GetString("OverrideDuplicateHolidayTypeAndFromShiftType", resourceCulture);
            }
        }
        
        public static string OverrideFromAndToShiftTypeMustDiffer {
            get {
                return ResourceManager.GetString("OverrideFromAndToShiftTypeMustDiffer", resourceCulture);
            }
        }
        
        public static string OverrideVacationValidation {
            get {
                return ResourceManager.GetString("OverrideVacationValidation", resourceCulture);
            }
        }
        
        public static string Overskredet {
            get {
                return ResourceManager.GetString("Overskredet", resourceCulture);
            }
        }
        
        public static string Overtid {
            get {
                return ResourceManager.GetString("Overtid", resourceCulture);
            }
        }
        
        public static string Overtime {
            get {
                return ResourceManager.GetString("Overtime", resourceCulture);
            }
        }
        
        public static string Overtime4Weeks {
            get {
                return ResourceManager.GetString("Overtime4Weeks", resourceCulture);
            }
        }
        
        public static string OvertimeAfterWorkhoursEnd {
            get {
                return ResourceManager.GetString("OvertimeAfterWorkhoursEnd", resourceCulture);
            }
        }
        
        public static string OvertimeAndExtras {
            get {
                return ResourceManager.GetString("OvertimeAndExtras", resourceCulture);
            }
        }
        
        public static string OvertimeAvailableHours {
            get {
                return ResourceManager.GetString("OvertimeAvailableHours", resourceCulture);
            }
        }
        
        public static string OvertimeCodeChanged {
            get {
                return ResourceManager.GetString("OvertimeCodeChanged", resourceCulture);
            }
        }
        
        public static string OvertimeCodeCouldNotSave {
            get {
                return ResourceManager.GetString("OvertimeCodeCouldNotSave", resourceCulture);
            }
        }
        
        public static string OvertimeCodeCreated {
            get {
                return ResourceManager.GetString("OvertimeCodeCreated", resourceCulture);
            }
        }
        
        public static string OvertimeCodeDeleted {
            get {
                return ResourceManager.GetString("OvertimeCodeDeleted", resourceCulture);
            }
        }
        
        public static string OvertimeCodeDoesNotExist {
            get {
                return ResourceManager.GetString("OvertimeCodeDoesNotExist", resourceCulture);
            }
        }
        
        public static string OvertimeCodeDoesNotExistForUserTerminalMessage {
            get {
                return ResourceManager.GetString("OvertimeCodeDoesNotExistForUserTerminalMessage", resourceCulture);
            }
        }
        
        public static string OvertimeCodeId {
            get {
                return ResourceManager.GetString("OvertimeCodeId", resourceCulture);
            }
        }
        
        public static string OvertimeCodeNameAlreadyInUse {
            get {
                return ResourceManager.GetString("OvertimeCodeNameAlreadyInUse", resourceCulture);
            }
        }
        
        public static string OvertimeCodeNameAlreadyInUseByAttendenceName {
            get {
                return ResourceManager.GetString("OvertimeCodeNameAlreadyInUseByAttendenceName", resourceCulture);
            }
        }
        
        public static string OvertimeCodeNrAlreadyInUse {
            get {
                return ResourceManager.GetString("OvertimeCodeNrAlreadyInUse", resourceCulture);
            }
        }
        
        public static string OvertimeCodeNrAlreadyInUseByAttendenceNr {
            get {
                return ResourceManager.GetString("OvertimeCodeNrAlreadyInUseByAttendenceNr", resourceCulture);
            }
        }
        
        public static string OvertimeCodes {
            get {
                return ResourceManager.GetString("OvertimeCodes", resourceCulture);
            }
        }
        
        public static string OvertimeCodesCalculationScheme {
            get {
                return ResourceManager.GetString("OvertimeCodesCalculationScheme", resourceCulture);
            }
        }
        
        public static string OvertimeCodesExtraPayment {
            get {
                return ResourceManager.GetString("OvertimeCodesExtraPayment", resourceCulture);
            }
        }
        
        public static string OvertimeCodesExtraUpdate {
            get {
                return ResourceManager.GetString("OvertimeCodesExtraUpdate", resourceCulture);
            }
        }
        
        public static string OvertimeCodesGbGeneratedResults {
            get {
                return ResourceManager.GetString("OvertimeCodesGbGeneratedResults", resourceCulture);
            }
        }
        
        public static string OvertimeCodesGbRules {
            get {
                return ResourceManager.GetString("OvertimeCodesGbRules", resourceCulture);
            }
        }
        
        public static string OvertimeCodesMaximumRule {
            get {
                return ResourceManager.GetString("OvertimeCodesMaximumRule", resourceCulture);
            }
        }
        
        public static string OvertimeCodesMinimumRule {
            get {
                return ResourceManager.GetString("OvertimeCodesMinimumRule", resourceCulture);
            }
        }
        
        public static string OvertimeCodesMultiplyFactor {
            get {
                return ResourceManager.GetString("OvertimeCodesMultiplyFactor", resourceCulture);
            }
        }
        
        public static string OvertimeCodesName {
            get {
                return ResourceManager.GetString("OvertimeCodesName", resourceCulture);
            }
        }
        
        public static string OvertimeCodesOvertimeCategory {
            get {
                return ResourceManager.GetString("OvertimeCodesOvertimeCategory", resourceCulture);
            }
        }
        
        public static string OvertimeCodesPartTimeCategory {
            get {
                return ResourceManager.GetString("OvertimeCodesPartTimeCategory", resourceCulture);
            }
        }
        
        public static string OvertimeCodesReasonTextMandatory {
            get {
                return ResourceManager.GetString("OvertimeCodesReasonTextMandatory", resourceCulture);
            }
        }
        
        public static string OvertimeCodesUseRuleForMinimum {
            get {
                return ResourceManager.GetString("OvertimeCodesUseRuleForMinimum", resourceCulture);
            }
        }
        
        public static string OvertimeDetails {
            get {
                return ResourceManager.GetString("OvertimeDetails", resourceCulture);
            }
        }
        
        public static string OvertimeGivenAsHelpText {
            get {
                return ResourceManager.GetString("OvertimeGivenAsHelpText", resourceCulture);
            }
        }
        
        public static string OvertimeHoursLimit {
            get {
                return ResourceManager.GetString("OvertimeHoursLimit", resourceCulture);
            }
        }
        
        public static string OvertimeInHours {
            get {
                return ResourceManager.GetString("OvertimeInHours", resourceCulture);
            }
        }
        
        public static string OvertimeRule {
            get {
                return ResourceManager.GetString("OvertimeRule", resourceCulture);
            }
        }
        
        public static string OvertimeRuleCouldNotDeleteInUse {
            get {
                return ResourceManager.GetString("OvertimeRuleCouldNotDeleteInUse", resourceCulture);
            }
        }
        
        public static string OvertimeRuleName {
            get {
                return ResourceManager.GetString("OvertimeRuleName", resourceCulture);
            }
        }
        
        public static string OvertimeStatistics {
            get {
                return ResourceManager.GetString("OvertimeStatistics", resourceCulture);
            }
        }
        
        public static string OvertimeThisWeek {
            get {
                return ResourceManager.GetString("OvertimeThisWeek", resourceCulture);
            }
        }
        
        public static string OvertimeWhileNotIn {
            get {
                return ResourceManager.GetString("OvertimeWhileNotIn", resourceCulture);
            }
        }
        
        public static string OvertimeWithDescriptionReport {
            get {
                return ResourceManager.GetString("OvertimeWithDescriptionReport", resourceCulture);
            }
        }
    }
}
