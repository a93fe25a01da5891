namespace Calmeria.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class WinTid {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WinTid() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Calmeria.Resources.WinTid", typeof(WinTid).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string CantAddAnAbsenceBecauseAlreadyEditingAnExistingAbsence {
            get {
                return ResourceManager.GetString("CantAddAnAbsenceBecauseAlreadyEditingAnExistingAbsence", WinTid.resourceCulture);
            }
        }
        
        public static string CantAddAnAbsenceBecauseDayAlreadyHasAFullDayAbsence {
            get {
                return ResourceManager.GetString("CantAddAnAbsenceBecauseDayAlreadyHasAFullDayAbsence", WinTid.resourceCulture);
            }
        }
        
        public static string CantAddShiftOnDayAsShiftExists {
            get {
                return ResourceManager.GetString("CantAddShiftOnDayAsShiftExists", WinTid.resourceCulture);
            }
        }
        
        public static string CantAddUnassignedRowsWhileTheyAreFilteredOut {
            get {
                return ResourceManager.GetString("CantAddUnassignedRowsWhileTheyAreFilteredOut", WinTid.resourceCulture);
            }
        }
        
        public static string CantApproveDayBecauseNotCalculated {
            get {
                return ResourceManager.GetString("CantApproveDayBecauseNotCalculated", WinTid.resourceCulture);
            }
        }
        
        public static string CantApproveDayBecausePageHasChanges {
            get {
                return ResourceManager.GetString("CantApproveDayBecausePageHasChanges", WinTid.resourceCulture);
            }
        }
        
        public static string CantApproveDayMissingInOrOut {
            get {
                return ResourceManager.GetString("CantApproveDayMissingInOrOut", WinTid.resourceCulture);
            }
        }
        
        public static string CantAssignShiftOnPastDate {
            get {
                return ResourceManager.GetString("CantAssignShiftOnPastDate", WinTid.resourceCulture);
            }
        }
        
        public static string CantChangeAssignedShift {
            get {
                return ResourceManager.GetString("CantChangeAssignedShift", WinTid.resourceCulture);
            }
        }
        
        public static string CantChangeExistingFavouritesWhileOrdering {
            get {
                return ResourceManager.GetString("CantChangeExistingFavouritesWhileOrdering", WinTid.resourceCulture);
            }
        }
        
        public static string CantChangePastTargets {
            get {
                return ResourceManager.GetString("CantChangePastTargets", WinTid.resourceCulture);
            }
        }
        
        public static string CantChangePublishedShift {
            get {
                return ResourceManager.GetString("CantChangePublishedShift", WinTid.resourceCulture);
            }
        }
        
        public static string CantChangeReadOnlyOnAuthorized {
            get {
                return ResourceManager.GetString("CantChangeReadOnlyOnAuthorized", WinTid.resourceCulture);
            }
        }
        
        public static string CantChangeReadOnlySummary {
            get {
                return ResourceManager.GetString("CantChangeReadOnlySummary", WinTid.resourceCulture);
            }
        }
        
        public static string CantChangeSchemeOnShiftTypeInUseInOverview {
            get {
                return ResourceManager.GetString("CantChangeSchemeOnShiftTypeInUseInOverview", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteAbsenceInEdit {
            get {
                return ResourceManager.GetString("CantDeleteAbsenceInEdit", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteAbsenceUsingExternallyManagedCode {
            get {
                return ResourceManager.GetString("CantDeleteAbsenceUsingExternallyManagedCode", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteAmlSetupInUseByEmployees {
            get {
                return ResourceManager.GetString("CantDeleteAmlSetupInUseByEmployees", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteAmlSetupInUseInCalendars {
            get {
                return ResourceManager.GetString("CantDeleteAmlSetupInUseInCalendars", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteApprovedAbsence {
            get {
                return ResourceManager.GetString("CantDeleteApprovedAbsence", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteDeadlineSetupInUse {
            get {
                return ResourceManager.GetString("CantDeleteDeadlineSetupInUse", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteEmployeesOnlyPosition {
            get {
                return ResourceManager.GetString("CantDeleteEmployeesOnlyPosition", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteHistoricalAbsences {
            get {
                return ResourceManager.GetString("CantDeleteHistoricalAbsences", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteProjectWithResults {
            get {
                return ResourceManager.GetString("CantDeleteProjectWithResults", WinTid.resourceCulture);
            }
        }
        
        public static string CantDeleteTemplateWithoutFullAccess {
            get {
                return ResourceManager.GetString("CantDeleteTemplateWithoutFullAccess", WinTid.resourceCulture);
            }
        }
        
        public static string CantEditApprovedDays {
            get {
                return ResourceManager.GetString("CantEditApprovedDays", WinTid.resourceCulture);
            }
        }
        
        public static string CantEditHistoricalAbsences {
            get {
                return ResourceManager.GetString("CantEditHistoricalAbsences", WinTid.resourceCulture);
            }
        }
        
        public static string CantGenerateDataWhenYearlyCalendarNotGenerated {
            get {
                return ResourceManager.GetString("CantGenerateDataWhenYearlyCalendarNotGenerated", WinTid.resourceCulture);
            }
        }
        
        public static string CantHandleDataWhenNoneExist {
            get {
                return ResourceManager.GetString("CantHandleDataWhenNoneExist", WinTid.resourceCulture);
            }
        }
        
        public static string CantHideTimesWhenDayHasManySchemes {
            get {
                return ResourceManager.GetString("CantHideTimesWhenDayHasManySchemes", WinTid.resourceCulture);
            }
        }
        
        public static string CantMakeInactiveSummaryAvailableToOthers {
            get {
                return ResourceManager.GetString("CantMakeInactiveSummaryAvailableToOthers", WinTid.resourceCulture);
            }
        }
        
        public static string CantMoveDataFromDifferentPositionsOnSameDates {
            get {
                return ResourceManager.GetString("CantMoveDataFromDifferentPositionsOnSameDates", WinTid.resourceCulture);
            }
        }
        
        public static string CantMoveDataOutsideTargetPosition {
            get {
                return ResourceManager.GetString("CantMoveDataOutsideTargetPosition", WinTid.resourceCulture);
            }
        }
        
        public static string CantMoveDataOverlapInInterval {
            get {
                return ResourceManager.GetString("CantMoveDataOverlapInInterval", WinTid.resourceCulture);
            }
        }
        
        public static string CantMoveDataToDeletedPosition {
            get {
                return ResourceManager.GetString("CantMoveDataToDeletedPosition", WinTid.resourceCulture);
            }
        }
        
        public static string CantMoveDataToSamePosition {
            get {
                return ResourceManager.GetString("CantMoveDataToSamePosition", WinTid.resourceCulture);
            }
        }
        
        public static string CantMoveDataWhenTargetPositionHasDataOnDate {
            get {
                return ResourceManager.GetString("CantMoveDataWhenTargetPositionHasDataOnDate", WinTid.resourceCulture);
            }
        }
        
        public static string CantMoveJob {
            get {
                return ResourceManager.GetString("CantMoveJob", WinTid.resourceCulture);
            }
        }
        
        public static string CantPublishForDeclinedAbsences {
            get {
                return ResourceManager.GetString("CantPublishForDeclinedAbsences", WinTid.resourceCulture);
            }
        }
        
        public static string CantPublishForHistoricalAbsences {
            get {
                return ResourceManager.GetString("CantPublishForHistoricalAbsences", WinTid.resourceCulture);
            }
        }
        
        public static string CantPublishShiftOnPastDate {
            get {
                return ResourceManager.GetString("CantPublishShiftOnPastDate", WinTid.resourceCulture);
            }
        }
        
        public static string CantSaveInvalidShiftType {
            get {
                return ResourceManager.GetString("CantSaveInvalidShiftType", WinTid.resourceCulture);
            }
        }
        
        public static string CantSaveSetupWithoutAccessToAnyPositions {
            get {
                return ResourceManager.GetString("CantSaveSetupWithoutAccessToAnyPositions", WinTid.resourceCulture);
            }
        }
        
        public static string CantSaveSetupWithRegistrationPageFlagIfRegistrationPageIsNotAccessible {
            get {
                return ResourceManager.GetString("CantSaveSetupWithRegistrationPageFlagIfRegistrationPageIsNotAccessible", WinTid.resourceCulture);
            }
        }
        
        public static string CantSetDefaultSetupLimited {
            get {
                return ResourceManager.GetString("CantSetDefaultSetupLimited", WinTid.resourceCulture);
            }
        }
        
        public static string CantSetLimitedSetupDefault {
            get {
                return ResourceManager.GetString("CantSetLimitedSetupDefault", WinTid.resourceCulture);
            }
        }
        
        public static string CantSetNewPositionDeleted {
            get {
                return ResourceManager.GetString("CantSetNewPositionDeleted", WinTid.resourceCulture);
            }
        }
        
        public static string CantShowNextDayLatestDayAlreadyVisible {
            get {
                return ResourceManager.GetString("CantShowNextDayLatestDayAlreadyVisible", WinTid.resourceCulture);
            }
        }
        
        public static string CantShowNextWeekLatestWeekAlreadyVisible {
            get {
                return ResourceManager.GetString("CantShowNextWeekLatestWeekAlreadyVisible", WinTid.resourceCulture);
            }
        }
        
        public static string CantShowPreviousDayEarliestDayAlreadyVisible {
            get {
                return ResourceManager.GetString("CantShowPreviousDayEarliestDayAlreadyVisible", WinTid.resourceCulture);
            }
        }
        
        public static string CantShowPreviousWeekEarliestWeekAlreadyVisible {
            get {
                return ResourceManager.GetString("CantShowPreviousWeekEarliestWeekAlreadyVisible", WinTid.resourceCulture);
            }
        }
        
        public static string CantUseExternallyManagedAbsenceCodes {
            get {
                return ResourceManager.GetString("CantUseExternallyManagedAbsenceCodes", WinTid.resourceCulture);
            }
        }
        
        public static string CantUseWeekNumberWithPeriod {
            get {
                return ResourceManager.GetString("CantUseWeekNumberWithPeriod", WinTid.resourceCulture);
            }
        }
        
        public static string CardNumber {
            get {
                return ResourceManager.GetString("CardNumber", WinTid.resourceCulture);
            }
        }
        
        public static string Categories {
            get {
                return ResourceManager.GetString("Categories", WinTid.resourceCulture);
            }
        }
        
        public static string CategoriesBtnDefineContent {
            get {
                return ResourceManager.GetString("CategoriesBtnDefineContent", WinTid.resourceCulture);
            }
        }
        
        public static string CategoriesCategoryIsInUse {
            get {
                return ResourceManager.GetString("CategoriesCategoryIsInUse", WinTid.resourceCulture);
            }
        }
        
        public static string CategoriesCategoryName {
            get {
                return ResourceManager.GetString("CategoriesCategoryName", WinTid.resourceCulture);
            }
        }
        
        public static string CategoriesCategoryNr {
            get {
                return ResourceManager.GetString("CategoriesCategoryNr", WinTid.resourceCulture);
            }
        }
        
        public static string CategoriesCategoryType {
            get {
                return ResourceManager.GetString("CategoriesCategoryType", WinTid.resourceCulture);
            }
        }
        
        public static string CategoriesDefineContent {
            get {
                return ResourceManager.GetString("CategoriesDefineContent", WinTid.resourceCulture);
            }
        }
        
        public static string Category {
            get {
                return ResourceManager.GetString("Category", WinTid.resourceCulture);
            }
        }
        
        public static string CategoryCouldNotDeleteCategory {
            get {
                return ResourceManager.GetString("CategoryCouldNotDeleteCategory", WinTid.resourceCulture);
            }
        }
        
        public static string CategoryCouldNotSave {
            get {
                return ResourceManager.GetString("CategoryCouldNotSave", WinTid.resourceCulture);
            }
        }
        
        public static string CategoryExceedMax {
            get {
                return ResourceManager.GetString("CategoryExceedMax", WinTid.resourceCulture);
            }
        }
        
        public static string CategoryName {
            get {
                return ResourceManager.GetString("CategoryName", WinTid.resourceCulture);
            }
        }
        
        public static string CategoryNameAlreadyInUse {
            get {
                return ResourceManager.GetString("CategoryNameAlreadyInUse", WinTid.resourceCulture);
            }
        }
        
        public static string CategoryShortName {
            get {
                return ResourceManager.GetString("CategoryShortName", WinTid.resourceCulture);
            }
        }
        
        public static string Cc {
            get {
                return ResourceManager.GetString("Cc", WinTid.resourceCulture);
            }
        }
        
        public static string Change {
            get {
                return ResourceManager.GetString("Change", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeCalculationSchemes {
            get {
                return ResourceManager.GetString("ChangeCalculationSchemes", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeCostCenter {
            get {
                return ResourceManager.GetString("ChangeCostCenter", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeDate {
            get {
                return ResourceManager.GetString("ChangeDate", WinTid.resourceCulture);
            }
        }
        
        public static string ChangedBy {
            get {
                return ResourceManager.GetString("ChangedBy", WinTid.resourceCulture);
            }
        }
        
        public static string ChangedByFilters {
            get {
                return ResourceManager.GetString("ChangedByFilters", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeJob {
            get {
                return ResourceManager.GetString("ChangeJob", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeNotificationMessage {
            get {
                return ResourceManager.GetString("ChangeNotificationMessage", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeOwner {
            get {
                return ResourceManager.GetString("ChangeOwner", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeOwnerGroup {
            get {
                return ResourceManager.GetString("ChangeOwnerGroup", WinTid.resourceCulture);
            }
        }
        
        public static string ChangePassword {
            get {
                return ResourceManager.GetString("ChangePassword", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeProductionScheme {
            get {
                return ResourceManager.GetString("ChangeProductionScheme", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeScheme {
            get {
                return ResourceManager.GetString("ChangeScheme", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeSchemeDisabled {
            get {
                return ResourceManager.GetString("ChangeSchemeDisabled", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeSelectedRows {
            get {
                return ResourceManager.GetString("ChangeSelectedRows", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeSetup {
            get {
                return ResourceManager.GetString("ChangeSetup", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeSetupOwner {
            get {
                return ResourceManager.GetString("ChangeSetupOwner", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeShift {
            get {
                return ResourceManager.GetString("ChangeShift", WinTid.resourceCulture);
            }
        }
        
        public static string ChangesSuccessfullySaved {
            get {
                return ResourceManager.GetString("ChangesSuccessfullySaved", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeStartDateToLaterWarningForPreviousEmployee {
            get {
                return ResourceManager.GetString("ChangeStartDateToLaterWarningForPreviousEmployee", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeStartPage {
            get {
                return ResourceManager.GetString("ChangeStartPage", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeTasks {
            get {
                return ResourceManager.GetString("ChangeTasks", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeThisSchema {
            get {
                return ResourceManager.GetString("ChangeThisSchema", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeToDetailedMode {
            get {
                return ResourceManager.GetString("ChangeToDetailedMode", WinTid.resourceCulture);
            }
        }
        
        public static string ChangeToStandardMode {
            get {
                return ResourceManager.GetString("ChangeToStandardMode", WinTid.resourceCulture);
            }
        }
        
        public static string ChangingSchemesDisabledFromApplicationSetup {
            get {
                return ResourceManager.GetString("ChangingSchemesDisabledFromApplicationSetup", WinTid.resourceCulture);
            }
        }
        
        public static string ChangingSchemesDisabledFromManagerSetup {
            get {
                return ResourceManager.GetString("ChangingSchemesDisabledFromManagerSetup", WinTid.resourceCulture);
            }
        }
        
        public static string ChangingThePeriodAffectsAllDeadlinesOfThisType {
            get {
                return ResourceManager.GetString("ChangingThePeriodAffectsAllDeadlinesOfThisType", WinTid.resourceCulture);
            }
        }
        
        public static string CharacterCount {
            get {
                return ResourceManager.GetString("CharacterCount", WinTid.resourceCulture);
            }
        }
        
        public static string Chart {
            get {
                return ResourceManager.GetString("Chart", WinTid.resourceCulture);
            }
        }
        
        public static string CheckedInAtMeetingPoint {
            get {
                return ResourceManager.GetString("CheckedInAtMeetingPoint", WinTid.resourceCulture);
            }
        }
        
        public static string CheckEmployeeInAtMeetingPoint {
            get {
                return ResourceManager.GetString("CheckEmployeeInAtMeetingPoint", WinTid.resourceCulture);
            }
        }
        
        public static string CheckForUnapprovedDaysWithinLast {
            get {
                return ResourceManager.GetString("CheckForUnapprovedDaysWithinLast", WinTid.resourceCulture);
            }
        }
        
        public static string CheckIn {
            get {
                return ResourceManager.GetString("CheckIn", WinTid.resourceCulture);
            }
        }
        
        public static string ChildBirthYear {
            get {
                return ResourceManager.GetString("ChildBirthYear", WinTid.resourceCulture);
            }
        }
        
        public static string ChildChronicIllness {
            get {
                return ResourceManager.GetString("ChildChronicIllness", WinTid.resourceCulture);
            }
        }
        
        public static string ChildName {
            get {
                return ResourceManager.GetString("ChildName", WinTid.resourceCulture);
            }
        }
        
        public static string Children {
            get {
                return ResourceManager.GetString("Children", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseCalenderSeries {
            get {
                return ResourceManager.GetString("ChooseCalenderSeries", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseCalenderSeriesBtn {
            get {
                return ResourceManager.GetString("ChooseCalenderSeriesBtn", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseEventTypes {
            get {
                return ResourceManager.GetString("ChooseEventTypes", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseJobs {
            get {
                return ResourceManager.GetString("ChooseJobs", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseSchema {
            get {
                return ResourceManager.GetString("ChooseSchema", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseSchemaSeries {
            get {
                return ResourceManager.GetString("ChooseSchemaSeries", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseSchemaSeriesBtn {
            get {
                return ResourceManager.GetString("ChooseSchemaSeriesBtn", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseSeries {
            get {
                return ResourceManager.GetString("ChooseSeries", WinTid.resourceCulture);
            }
        }
        
        public static string ChooseWhenOverTime {
            get {
                return ResourceManager.GetString("ChooseWhenOverTime", WinTid.resourceCulture);
            }
        }
        
        public static string ChosenValuesUsedToGenerate {
            get {
                return ResourceManager.GetString("ChosenValuesUsedToGenerate", WinTid.resourceCulture);
            }
        }
        
        public static string ChronicallyIll {
            get {
                return ResourceManager.GetString("ChronicallyIll", WinTid.resourceCulture);
            }
        }
        
        public static string Clear {
            get {
                return ResourceManager.GetString("Clear", WinTid.resourceCulture);
            }
        }
        
        public static string ClearAllDeadlines {
            get {
                return ResourceManager.GetString("ClearAllDeadlines", WinTid.resourceCulture);
            }
        }
        
        public static string ClearAllFavourites {
            get {
                return ResourceManager.GetString("ClearAllFavourites", WinTid.resourceCulture);
            }
        }
        
        public static string ClearAllSelectedEmployees {
            get {
                return ResourceManager.GetString("ClearAllSelectedEmployees", WinTid.resourceCulture);
            }
        }
        
        public static string ClearAllSelectedShifts {
            get {
                return ResourceManager.GetString("ClearAllSelectedShifts", WinTid.resourceCulture);
            }
        }
        
        public static string ClearCycle {
            get {
                return ResourceManager.GetString("ClearCycle", WinTid.resourceCulture);
            }
        }
        
        public static string ClearFavouritesFor {
            get {
                return ResourceManager.GetString("ClearFavouritesFor", WinTid.resourceCulture);
            }
        }
        
        public static string ClearFilters {
            get {
                return ResourceManager.GetString("ClearFilters", WinTid.resourceCulture);
            }
        }
        
        public static string ClearSearch {
            get {
                return ResourceManager.GetString("ClearSearch", WinTid.resourceCulture);
            }
        }
        
        public static string ClearSelectedDepartments {
            get {
                return ResourceManager.GetString("ClearSelectedDepartments", WinTid.resourceCulture);
            }
        }
        
        public static string ClearSelectedEmployees {
            get {
                return ResourceManager.GetString("ClearSelectedEmployees", WinTid.resourceCulture);
            }
        }
        
        public static string ClearSelectedManagers {
            get {
                return ResourceManager.GetString("ClearSelectedManagers", WinTid.resourceCulture);
            }
        }
        
        public static string ClearSelectedShifts {
            get {
                return ResourceManager.GetString("ClearSelectedShifts", WinTid.resourceCulture);
            }
        }
        
        public static string ClearSelectedSkills {
            get {
                return ResourceManager.GetString("ClearSelectedSkills", WinTid.resourceCulture);
            }
        }
        
        public static string ClearSelection {
            get {
                return ResourceManager.GetString("ClearSelection", WinTid.resourceCulture);
            }
        }
        
        public static string ClearSession {
            get {
                return ResourceManager.GetString("ClearSession", WinTid.resourceCulture);
            }
        }
        
        public static string ClickingOnADayOpensADialogToEditIt {
            get {
                return ResourceManager.GetString("ClickingOnADayOpensADialogToEditIt", WinTid.resourceCulture);
            }
        }
        
        public static string ClickingOnADaySelectsIt {
            get {
                return ResourceManager.GetString("ClickingOnADaySelectsIt", WinTid.resourceCulture);
            }
        }
        
        public static string ClickOnChartItemsForDetails {
            get {
                return ResourceManager.GetString("ClickOnChartItemsForDetails", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToChangeRoleTo {
            get {
                return ResourceManager.GetString("ClickToChangeRoleTo", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToDeselect {
            get {
                return ResourceManager.GetString("ClickToDeselect", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToGoTo {
            get {
                return ResourceManager.GetString("ClickToGoTo", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToGoToAbsencePlan {
            get {
                return ResourceManager.GetString("ClickToGoToAbsencePlan", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToGoToRequestedPlannedAbsence {
            get {
                return ResourceManager.GetString("ClickToGoToRequestedPlannedAbsence", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToGoToSchedulerSetupAndSetItUp {
            get {
                return ResourceManager.GetString("ClickToGoToSchedulerSetupAndSetItUp", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToGoToVacationTransferRequests {
            get {
                return ResourceManager.GetString("ClickToGoToVacationTransferRequests", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToGoToWageGroupsAndAssignSetup {
            get {
                return ResourceManager.GetString("ClickToGoToWageGroupsAndAssignSetup", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToOpenMainMenu {
            get {
                return ResourceManager.GetString("ClickToOpenMainMenu", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToRemoveFromReserve {
            get {
                return ResourceManager.GetString("ClickToRemoveFromReserve", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToSelect {
            get {
                return ResourceManager.GetString("ClickToSelect", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToShowDetails {
            get {
                return ResourceManager.GetString("ClickToShowDetails", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToShowEmployeeTree {
            get {
                return ResourceManager.GetString("ClickToShowEmployeeTree", WinTid.resourceCulture);
            }
        }
        
        public static string ClickToSortBy {
            get {
                return ResourceManager.GetString("ClickToSortBy", WinTid.resourceCulture);
            }
        }
        
        public static string ClientVersion {
            get {
                return ResourceManager.GetString("ClientVersion", WinTid.resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", WinTid.resourceCulture);
            }
        }
        
        public static string CloseDatepicker {
            get {
                return ResourceManager.GetString("CloseDatepicker", WinTid.resourceCulture);
            }
        }
        
        public static string CloseDialog {
            get {
                return ResourceManager.GetString("CloseDialog", WinTid.resourceCulture);
            }
        }
        
        public static string ClosedownTime {
            get {
                return ResourceManager.GetString("ClosedownTime", WinTid.resourceCulture);
            }
        }
        
        public static string CloseLoader {
            get {
                return ResourceManager.GetString("CloseLoader", WinTid.resourceCulture);
            }
        }
        
        public static string Code {
            get {
                return ResourceManager.GetString("Code", WinTid.resourceCulture);
            }
        }
        
        public static string CodeAccepted {
            get {
                return ResourceManager.GetString("CodeAccepted", WinTid.resourceCulture);
            }
        }
        
        public static string CodeSetAbsence {
            get {
                return ResourceManager.GetString("CodeSetAbsence", WinTid.resourceCulture);
            }
        }
        
        public static string CodeSetExtras {
            get {
                return ResourceManager.GetString("CodeSetExtras", WinTid.resourceCulture);
            }
        }
        
        public static string CodeSetOvertime {
            get {
                return ResourceManager.GetString("CodeSetOvertime", WinTid.resourceCulture);
            }
        }
        
        public static string Collapse {
            get {
                return ResourceManager.GetString("Collapse", WinTid.resourceCulture);
            }
        }
        
        public static string Color {
            get {
                return ResourceManager.GetString("Color", WinTid.resourceCulture);
            }
        }
        
        public static string ColorInCalendar {
            get {
                return ResourceManager.GetString("ColorInCalendar", WinTid.resourceCulture);
            }
        }
        
        public static string ColorScheme {
            get {
                return ResourceManager.GetString("ColorScheme", WinTid.resourceCulture);
            }
        }
        
        public static string Column {
            get {
                return ResourceManager.GetString("Column", WinTid.resourceCulture);
            }
        }
        
        public static string ColumnHeader {
            get {
                return ResourceManager.GetString("ColumnHeader", WinTid.resourceCulture);
            }
        }
        
        public static string CombinedWithPositionInPercentTheWeeklyAverage {
            get {
                return ResourceManager.GetString("CombinedWithPositionInPercentTheWeeklyAverage", WinTid.resourceCulture);
            }
        }
        
        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", WinTid.resourceCulture);
            }
        }
        
        public static string CommentToExtra {
            get {
                return ResourceManager.GetString("CommentToExtra", WinTid.resourceCulture);
            }
        }
        
        public static string Compact {
            get {
                return ResourceManager.GetString("Compact", WinTid.resourceCulture);
            }
        }
        
        public static string CompanyId {
            get {
                return ResourceManager.GetString("CompanyId", WinTid.resourceCulture);
            }
        }
        
        public static string CompanyName {
            get {
                return ResourceManager.GetString("CompanyName", WinTid.resourceCulture);
            }
        }
        
        public static string Completed {
            get {
                return ResourceManager.GetString("Completed", WinTid.resourceCulture);
            }
        }
        
        public static string ConectingAdditions {
            get {
                return ResourceManager.GetString("ConectingAdditions", WinTid.resourceCulture);
            }
        }
        
        public static string ConectingRules {
            get {
                return ResourceManager.GetString("ConectingRules", WinTid.resourceCulture);
            }
        }
        
        public static string Confirm {
            get {
                return ResourceManager.GetString("Confirm", WinTid.resourceCulture);
            }
        }
        
        public static string ConfirmAndPublish {
            get {
                return ResourceManager.GetString("ConfirmAndPublish", WinTid.resourceCulture);
            }
        }
        
        public static string ConfirmNewPassword {
            get {
                return ResourceManager.GetString("ConfirmNewPassword", WinTid.resourceCulture);
            }
        }
        
        public static string ContactSystemAdministrator {
            get {
                return ResourceManager.GetString("ContactSystemAdministrator", WinTid.resourceCulture);
            }
        }
        
        public static string ContainsSelectedEmployee {
            get {
                return ResourceManager.GetString("ContainsSelectedEmployee", WinTid.resourceCulture);
            }
        }
        
        public static string Content {
            get {
                return ResourceManager.GetString("Content", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyDepartmentOverviewDescription {
            get {
                return ResourceManager.GetString("ContingencyDepartmentOverviewDescription", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyEmployeeCheckedAtMeetingPoint {
            get {
                return ResourceManager.GetString("ContingencyEmployeeCheckedAtMeetingPoint", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyEmployeeRemovedFromBeingCheckedAtMeetingPoint {
            get {
                return ResourceManager.GetString("ContingencyEmployeeRemovedFromBeingCheckedAtMeetingPoint", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyIncidentEnded {
            get {
                return ResourceManager.GetString("ContingencyIncidentEnded", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyIncidentStarted {
            get {
                return ResourceManager.GetString("ContingencyIncidentStarted", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyOverview {
            get {
                return ResourceManager.GetString("ContingencyOverview", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyRoleChanged {
            get {
                return ResourceManager.GetString("ContingencyRoleChanged", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyRoles {
            get {
                return ResourceManager.GetString("ContingencyRoles", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyZoneChanged {
            get {
                return ResourceManager.GetString("ContingencyZoneChanged", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyZoneCreated {
            get {
                return ResourceManager.GetString("ContingencyZoneCreated", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyZoneDeleted {
            get {
                return ResourceManager.GetString("ContingencyZoneDeleted", WinTid.resourceCulture);
            }
        }
        
        public static string ContingencyZoneSetup {
            get {
                return ResourceManager.GetString("ContingencyZoneSetup", WinTid.resourceCulture);
            }
        }
        
        public static string Continuous {
            get {
                return ResourceManager.GetString("Continuous", WinTid.resourceCulture);
            }
        }
        
        public static string Contract {
            get {
                return ResourceManager.GetString("Contract", WinTid.resourceCulture);
            }
        }
        
        public static string Copy {
            get {
                return ResourceManager.GetString("Copy", WinTid.resourceCulture);
            }
        }
        
        public static string CopyConnections {
            get {
                return ResourceManager.GetString("CopyConnections", WinTid.resourceCulture);
            }
        }
        
        public static string CopyOf {
            get {
                return ResourceManager.GetString("CopyOf", WinTid.resourceCulture);
            }
        }
        
        public static string CopyShownConnectionsTo {
            get {
                return ResourceManager.GetString("CopyShownConnectionsTo", WinTid.resourceCulture);
            }
        }
        
        public static string CoreTime {
            get {
                return ResourceManager.GetString("CoreTime", WinTid.resourceCulture);
            }
        }
        
        public static string CoreTimeEnd {
            get {
                return ResourceManager.GetString("CoreTimeEnd", WinTid.resourceCulture);
            }
        }
        
        public static string CoreTimeReportNumberOfRegistrationsPerDepartment {
            get {
                return ResourceManager.GetString("CoreTimeReportNumberOfRegistrationsPerDepartment", WinTid.resourceCulture);
            }
        }
        
        public static string CoreTimeReportNumberOfRegistrationsTotal {
            get {
                return ResourceManager.GetString("CoreTimeReportNumberOfRegistrationsTotal", WinTid.resourceCulture);
            }
        }
        
        public static string CoreTimeStart {
            get {
                return ResourceManager.GetString("CoreTimeStart", WinTid.resourceCulture);
            }
        }
        
        public static string Corrected {
            get {
                return ResourceManager.GetString("Corrected", WinTid.resourceCulture);
            }
        }
        
        public static string Correction {
            get {
                return ResourceManager.GetString("Correction", WinTid.resourceCulture);
            }
        }
        
        public static string CorrectionComment {
            get {
                return ResourceManager.GetString("CorrectionComment", WinTid.resourceCulture);
            }
        }
        
        public static string CorrectionCommentIsMandatory {
            get {
                return ResourceManager.GetString("CorrectionCommentIsMandatory", WinTid.resourceCulture);
            }
        }
        
        public static string CorrectionComments {
            get {
                return ResourceManager.GetString("CorrectionComments", WinTid.resourceCulture);
            }
        }
        
        public static string Corrections {
            get {
                return ResourceManager.GetString("Corrections", WinTid.resourceCulture);
            }
        }
        
        public static string CorrelationId {
            get {
                return ResourceManager.GetString("CorrelationId", WinTid.resourceCulture);
            }
        }
        
        public static string CostCenter {
            get {
                return ResourceManager.GetString("CostCenter", WinTid.resourceCulture);
            }
        }
    }
}
