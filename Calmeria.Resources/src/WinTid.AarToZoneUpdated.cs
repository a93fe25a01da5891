/*
 * Exposes localized text as static read-only string properties. Each getter passes a key literal
 * and the shared resourceCulture to ResourceManager.GetString, and it does so on every read. The
 * properties keep no state of their own. ResourceManager and resourceCulture belong to another
 * part of the partial WinTid class, so that part decides which culture is used and what comes back
 * for a key the resources lack. The key is a separate string literal rather than something derived
 * from the property name. Renaming a property therefore leaves its lookup alone, while editing a
 * literal changes which resource entry is read.
 */
namespace Calmeria.Resources {
    public partial class WinTid {
        
        /// <summary>
        ///   Looks up a localized string similar to Year.
        /// </summary>
        public static string Aar {
            get {
                // The property caches nothing: every read calls GetString again. Two reads of Aar
                // therefore each return the text for whatever resourceCulture holds at the moment
                // of that call, and keeping a returned string keeps the old text.
                return ResourceManager.GetString("Aar", resourceCulture);
            }
        }
        
        public static string Absence {
            get {
                // The culture argument is always the shared resourceCulture, and the property
                // takes no parameter. A caller cannot ask for another language through this
                // getter; the choice can only be made through whatever sets resourceCulture.
                return ResourceManager.GetString("Absence", resourceCulture);
            }
        }
        
        public static string AbsenceApprovalHasBeenRemovedInWinTid {
            // This key and the other ...HasBeen...InWinTid keys below (Added, Approved, Declined,
            // Deleted, Updated) are six separate entries. Nothing here derives one from another,
            // so adding a new case means a new resource entry and a new property with its own
            // literal.
            get {
                return ResourceManager.GetString("AbsenceApprovalHasBeenRemovedInWinTid", resourceCulture);
            }
        }
        
        public static string AbsenceApprovalRemoved {
            get {
                return ResourceManager.GetString("AbsenceApprovalRemoved", resourceCulture);
            }
        }
        
        public static string AbsenceApproved {
            get {
                return ResourceManager.GetString("AbsenceApproved", resourceCulture);
            }
        }
        
        public static string AbsenceCodeAbsenceRemovesFlexTime {
            get {
                return ResourceManager.GetString("AbsenceCodeAbsenceRemovesFlexTime", resourceCulture);
            }
        }
        
        public static string AbsenceCodeAvspasseringsFravaer {
            get {
                return ResourceManager.GetString("AbsenceCodeAvspasseringsFravaer", resourceCulture);
            }
        }
        
        public static string AbsenceCodeFlexNotPlussTime {
            get {
                return ResourceManager.GetString("AbsenceCodeFlexNotPlussTime", resourceCulture);
            }
        }
        
        public static string AbsenceCodeFlexPresent {
            get {
                return ResourceManager.GetString("AbsenceCodeFlexPresent", resourceCulture);
            }
        }
        
        public static string AbsenceCodeRegularAbsence {
            get {
                return ResourceManager.GetString("AbsenceCodeRegularAbsence", resourceCulture);
            }
        }
        
        public static string AbsenceCodes {
            get {
                return ResourceManager.GetString("AbsenceCodes", resourceCulture);
            }
        }
        
        public static string AbsenceDeclined {
            get {
                return ResourceManager.GetString("AbsenceDeclined", resourceCulture);
            }
        }
        
        public static string AbsenceHasBeenAddedInWinTid {
            get {
                return ResourceManager.GetString("AbsenceHasBeenAddedInWinTid", resourceCulture);
            }
        }
        
        public static string AbsenceHasBeenApprovedInWinTid {
            get {
                return ResourceManager.GetString("AbsenceHasBeenApprovedInWinTid", resourceCulture);
            }
        }
        
        public static string AbsenceHasBeenDeclinedInWinTid {
            get {
                return ResourceManager.GetString("AbsenceHasBeenDeclinedInWinTid", resourceCulture);
            }
        }
        
        public static string AbsenceHasBeenDeletedInWinTid {
            get {
                return ResourceManager.GetString("AbsenceHasBeenDeletedInWinTid", resourceCulture);
            }
        }
        
        public static string AbsenceHasBeenUpdatedInWinTid {
            get {
                return ResourceManager.GetString("AbsenceHasBeenUpdatedInWinTid", resourceCulture);
            }
        }
        
        public static string AbsenceNormalTimeStartAndEnd {
            get {
                return ResourceManager.GetString("AbsenceNormalTimeStartAndEnd", resourceCulture);
            }
        }
        
        public static string AbsencePlanGrouped {
            get {
                return ResourceManager.GetString("AbsencePlanGrouped", resourceCulture);
            }
        }
        
        public static string AbsenceReportAbsenceSum {
            get {
                return ResourceManager.GetString("AbsenceReportAbsenceSum", resourceCulture);
            }
        }
        
        /// <summary>
        /// AbsenceReportDaysTotal and AbsenceReportTotalDays differ only in word order, yet they
        /// are distinct keys. Pointing a caller at the wrong one silently reads a different entry,
        /// and nothing in this getter can tell the two apart.
        /// </summary>
        public static string AbsenceReportDaysTotal {
            get {
                return ResourceManager.GetString("AbsenceReportDaysTotal", resourceCulture);
            }
        }
        
        public static string AbsenceReportDetailed {
            get {
                return ResourceManager.GetString("AbsenceReportDetailed", resourceCulture);
            }
        }
        
        public static string AbsenceReportEmployeeTotal {
            get {
                return ResourceManager.GetString("AbsenceReportEmployeeTotal", resourceCulture);
            }
        }
        
        public static string AbsenceReportFromDateTotal {
            get {
                return ResourceManager.GetString("AbsenceReportFromDateTotal", resourceCulture);
            }
        }
        
        public static string AbsenceReportHoursTotal {
            get {
                return ResourceManager.GetString("AbsenceReportHoursTotal", resourceCulture);
            }
        }
        
        public static string AbsenceReportToDateTotal {
            get {
                return ResourceManager.GetString("AbsenceReportToDateTotal", resourceCulture);
            }
        }
        
        public static string AbsenceReportTotalDays {
            get {
                return ResourceManager.GetString("AbsenceReportTotalDays", resourceCulture);
            }
        }
        
        /// <summary>
        /// AbsenceReportTotalDaysAll is its own key, not AbsenceReportTotalDays with a suffix added
        /// at runtime. The two lookups are independent, and either can be present or absent in a
        /// given culture's resources without affecting the other.
        /// </summary>
        public static string AbsenceReportTotalDaysAll {
            get {
                return ResourceManager.GetString("AbsenceReportTotalDaysAll", resourceCulture);
            }
        }
        
        public static string AbsenceReturnTESS {
            get {
                return ResourceManager.GetString("AbsenceReturnTESS", resourceCulture);
            }
        }
        
        public static string AbsenceStatistics {
            get {
                return ResourceManager.GetString("AbsenceStatistics", resourceCulture);
            }
        }
        
        public static string AbsenceStatisticsTotalAbsenceNotSpecified {
            get {
                return ResourceManager.GetString("AbsenceStatisticsTotalAbsenceNotSpecified", resourceCulture);
            }
        }
        
        public static string AbsenceStatisticsTotalAbsenceOther {
            get {
                return ResourceManager.GetString("AbsenceStatisticsTotalAbsenceOther", resourceCulture);
            }
        }
        
        public static string AbsenceStatisticsWidget {
            get {
                return ResourceManager.GetString("AbsenceStatisticsWidget", resourceCulture);
            }
        }
        
        public static string AbsenceStatisticsWidgetDescription {
            get {
                return ResourceManager.GetString("AbsenceStatisticsWidgetDescription", resourceCulture);
            }
        }
        
        public static string AbsenceZone {
            get {
                return ResourceManager.GetString("AbsenceZone", resourceCulture);
            }
        }
        
        public static string AbsenceZoneEnd {
            get {
                return ResourceManager.GetString("AbsenceZoneEnd", resourceCulture);
            }
        }
        
        public static string AbsenceZoneStart {
            get {
                return ResourceManager.GetString("AbsenceZoneStart", resourceCulture);
            }
        }
        
        public static string Actions {
            get {
                return ResourceManager.GetString("Actions", resourceCulture);
            }
        }
        
        public static string Active {
            get {
                return ResourceManager.GetString("Active", resourceCulture);
            }
        }
        
        public static string ActivityProduction {
            get {
                return ResourceManager.GetString("ActivityProduction", resourceCulture);
            }
        }
        
        public static string AdjustmentDays {
            get {
                return ResourceManager.GetString("AdjustmentDays", resourceCulture);
            }
        }
        
        public static string AdjustmentHours {
            get {
                return ResourceManager.GetString("AdjustmentHours", resourceCulture);
            }
        }
        
        public static string Alder {
            get {
                return ResourceManager.GetString("Alder", resourceCulture);
            }
        }
        
        public static string Alle {
            get {
                return ResourceManager.GetString("Alle", resourceCulture);
            }
        }
        
        public static string AllowedDays {
            get {
                return ResourceManager.GetString("AllowedDays", resourceCulture);
            }
        }
        
        public static string AllowedHours {
            get {
                return ResourceManager.GetString("AllowedHours", resourceCulture);
            }
        }
        
        public static string AML {
            // AML and AMLHeader, along with the other AML-prefixed keys, are unrelated lookups as
            // far as this code goes. The shared prefix creates no grouping, inheritance or
            // fallback from one entry to another.
            get {
                return ResourceManager.GetString("AML", resourceCulture);
            }
        }
        
        public static string AMLConfigurationMissingForCalendar {
            get {
                return ResourceManager.GetString("AMLConfigurationMissingForCalendar", resourceCulture);
            }
        }
        
        public static string AMLConfigurationMissingForShiftPlan {
            get {
                return ResourceManager.GetString("AMLConfigurationMissingForShiftPlan", resourceCulture);
            }
        }
        
        public static string AMLHeader {
            get {
                return ResourceManager.GetString("AMLHeader", resourceCulture);
            }
        }
        
        public static string AMLNotificationWarningRestingtimeEmployeeSMS {
            // The employee SMS text, the manager e-mail body and the manager e-mail subject each
            // come from their own key. A notification that uses body and subject together makes
            // two independent lookups, and each lookup has its own outcome if the entry is
            // missing.
            get {
                return ResourceManager.GetString("AMLNotificationWarningRestingtimeEmployeeSMS", resourceCulture);
            }
        }
        
        public static string AMLNotificationWarningRestingtimeManagerEmailBody {
            get {
                return ResourceManager.GetString("AMLNotificationWarningRestingtimeManagerEmailBody", resourceCulture);
            }
        }
        
        public static string AMLNotificationWarningRestingtimeManagerEmailSubject {
            get {
                return ResourceManager.GetString("AMLNotificationWarningRestingtimeManagerEmailSubject", resourceCulture);
            }
        }
        
        public static string AMLNotificationWarningWorkingtimeEmployeeSMS {
            get {
                return ResourceManager.GetString("AMLNotificationWarningWorkingtimeEmployeeSMS", resourceCulture);
            }
        }
        
        public static string AMLNotificationWarningWorkingtimeManagerEmailBody {
            get {
                return ResourceManager.GetString("AMLNotificationWarningWorkingtimeManagerEmailBody", resourceCulture);
            }
        }
        
        public static string AMLNotificationWarningWorkingtimeManagerEmailSubject {
            // The subject key for the working-time warning pairs with the body key above it only
            // by name. Neither getter refers to the other, so renaming one key does not carry over
            // to its partner.
            get {
                return ResourceManager.GetString("AMLNotificationWarningWorkingtimeManagerEmailSubject", resourceCulture);
            }
        }
        
        public static string AMLOppsett {
            get {
                return ResourceManager.GetString("AMLOppsett", resourceCulture);
            }
        }
        
        public static string AMLOverview {
            get {
                return ResourceManager.GetString("AMLOverview", resourceCulture);
            }
        }
        
        public static string AMLRapport {
            get {
                return ResourceManager.GetString("AMLRapport", resourceCulture);
            }
        }
        
        public static string AmlRestTimeViolation {
            // This key begins with "Aml" while the keys above begin with "AML". The literal is
            // passed exactly as written, so the resource entry must carry this same spelling for
            // the lookup to find it.
            get {
                return ResourceManager.GetString("AmlRestTimeViolation", resourceCulture);
            }
        }
        
        public static string AmlViolationOvertime1Week {
            // The digits in AmlViolationOvertime1Week, 4Weeks, 26Weeks and 52Weeks are plain
            // characters of the key. No period length is computed or passed here, and each period
            // has its own entry and property.
            get {
                return ResourceManager.GetString("AmlViolationOvertime1Week", resourceCulture);
            }
        }
        
        public static string AmlViolationOvertime26Weeks {
            get {
                return ResourceManager.GetString("AmlViolationOvertime26Weeks", resourceCulture);
            }
        }
        
        public static string AmlViolationOvertime4Weeks {
            get {
                return ResourceManager.GetString("AmlViolationOvertime4Weeks", resourceCulture);
            }
        }
        
        public static string AmlViolationOvertime52Weeks {
            get {
                return ResourceManager.GetString("AmlViolationOvertime52Weeks", resourceCulture);
            }
        }
        
        public static string AmlViolationRestDay {
            get {
                return ResourceManager.GetString("AmlViolationRestDay", resourceCulture);
            }
        }
        
        public static string AmlViolationRestWeek {
            get {
                return ResourceManager.GetString("AmlViolationRestWeek", resourceCulture);
            }
        }
        
        public static string AmlViolationWarnings {
            get {
                return ResourceManager.GetString("AmlViolationWarnings", resourceCulture);
            }
        }
        
        public static string AmlViolationWorkhoursToday {
            get {
                return ResourceManager.GetString("AmlViolationWorkhoursToday", resourceCulture);
            }
        }
        
        public static string AmlViolationWorkhoursWeek {
            get {
                return ResourceManager.GetString("AmlViolationWorkhoursWeek", resourceCulture);
            }
        }
        
        public static string AmlViolationWorkhoursWeekStipulated {
            get {
                return ResourceManager.GetString("AmlViolationWorkhoursWeekStipulated", resourceCulture);
            }
        }
        
        public static string AND {
            // AND is an all-capitals key, separate from XAndY further down. Callers combining text
            // must choose the property themselves, because neither getter builds on the other.
            get {
                return ResourceManager.GetString("AND", resourceCulture);
            }
        }
        
        public static string AnsattData {
            get {
                return ResourceManager.GetString("AnsattData", resourceCulture);
            }
        }
        
        public static string AnsattesTimerPerProsjekt {
            get {
                return ResourceManager.GetString("AnsattesTimerPerProsjekt", resourceCulture);
            }
        }
        
        public static string AnsattLogg {
            get {
                return ResourceManager.GetString("AnsattLogg", resourceCulture);
            }
        }
        
        public static string AnsattNr {
            get {
                return ResourceManager.GetString("AnsattNr", resourceCulture);
            }
        }
        
        public static string AnsattnrErLik {
            // The keys from AnsattData to AntallTimer form another prefixed run. Like the rest,
            // each one is a fixed literal looked up on every read, and no shared code combines
            // them.
            get {
                return ResourceManager.GetString("AnsattnrErLik", resourceCulture);
            }
        }
        
        public static string AnsattPlussLeder {
            get {
                return ResourceManager.GetString("AnsattPlussLeder", resourceCulture);
            }
        }
        
        public static string AnsattPlussLederPlussOverfoert {
            get {
                return ResourceManager.GetString("AnsattPlussLederPlussOverfoert", resourceCulture);
            }
        }
        
        public static string AnsattPlussOverfoert {
            get {
                return ResourceManager.GetString("AnsattPlussOverfoert", resourceCulture);
            }
        }
        
        public static string AntallGodkjente {
            get {
                return ResourceManager.GetString("AntallGodkjente", resourceCulture);
            }
        }
        
        public static string AntallIkkeGodkjente {
            get {
                return ResourceManager.GetString("AntallIkkeGodkjente", resourceCulture);
            }
        }
        
        public static string AntallLisenserNaadd {
            get {
                return ResourceManager.GetString("AntallLisenserNaadd", resourceCulture);
            }
        }
        
        public static string AntallTimer {
            get {
                return ResourceManager.GetString("AntallTimer", resourceCulture);
            }
        }
        
        public static string ApprovalAuthorNotSet {
            get {
                return ResourceManager.GetString("ApprovalAuthorNotSet", resourceCulture);
            }
        }
        
        public static string ApprovalPeriodTheDeadlineAppliesTo {
            get {
                return ResourceManager.GetString("ApprovalPeriodTheDeadlineAppliesTo", resourceCulture);
            }
        }
        
        public static string ApprovalPeriodTypeVariable {
            get {
                return ResourceManager.GetString("ApprovalPeriodTypeVariable", resourceCulture);
            }
        }
        
        public static string ApprovalPeriodVariable {
            get {
                return ResourceManager.GetString("ApprovalPeriodVariable", resourceCulture);
            }
        }
        
        public static string Approved {
            // Approved and the ApprovedBy... keys that follow cover each combination of employee,
            // manager and transferred as its own entry. The text for a combined state is fetched
            // whole under one key, not assembled from the text of its parts.
            get {
                return ResourceManager.GetString("Approved", resourceCulture);
            }
        }
        
        public static string ApprovedBy {
            get {
                return ResourceManager.GetString("ApprovedBy", resourceCulture);
            }
        }
        
        public static string ApprovedByEmployee {
            get {
                return ResourceManager.GetString("ApprovedByEmployee", resourceCulture);
            }
        }
        
        public static string ApprovedByEmployeeAndManager {
            get {
                return ResourceManager.GetString("ApprovedByEmployeeAndManager", resourceCulture);
            }
        }
        
        public static string ApprovedByEmployeeAndManagerAndTransferred {
            get {
                return ResourceManager.GetString("ApprovedByEmployeeAndManagerAndTransferred", resourceCulture);
            }
        }
        
        public static string ApprovedByEmployeeAndTransferred {
            get {
                return ResourceManager.GetString("ApprovedByEmployeeAndTransferred", resourceCulture);
            }
        }
        
        public static string ApprovedByManager {
            get {
                return ResourceManager.GetString("ApprovedByManager", resourceCulture);
            }
        }
        
        public static string ApprovedByManagerAndTransferred {
            get {
                return ResourceManager.GetString("ApprovedByManagerAndTransferred", resourceCulture);
            }
        }
        
        public static string ApprovedOn {
            get {
                return ResourceManager.GetString("ApprovedOn", resourceCulture);
            }
        }
        
        public static string ApprovingFutureDatesForbidden {
            get {
                return ResourceManager.GetString("ApprovingFutureDatesForbidden", resourceCulture);
            }
        }
        
        public static string April {
            // The months appear here as individual properties in alphabetical order. Nothing in
            // this code maps a month number to a property, so code that holds a number must do
            // that mapping itself.
            get {
                return ResourceManager.GetString("April", resourceCulture);
            }
        }
        
        public static string Arbeidstidregler {
            get {
                return ResourceManager.GetString("Arbeidstidregler", resourceCulture);
            }
        }
        
        public static string AttendanceAnvisning {
            get {
                return ResourceManager.GetString("AttendanceAnvisning", resourceCulture);
            }
        }
        
        public static string AttendanceAttestation {
            get {
                return ResourceManager.GetString("AttendanceAttestation", resourceCulture);
            }
        }
        
        public static string AttendanceBalanceIn {
            get {
                return ResourceManager.GetString("AttendanceBalanceIn", resourceCulture);
            }
        }
        
        public static string AttendanceBalanceUt {
            get {
                return ResourceManager.GetString("AttendanceBalanceUt", resourceCulture);
            }
        }
        
        public static string AttendanceCodes {
            get {
                return ResourceManager.GetString("AttendanceCodes", resourceCulture);
            }
        }
        
        public static string AttendanceReport {
            get {
                return ResourceManager.GetString("AttendanceReport", resourceCulture);
            }
        }
        
        public static string AttendanceReportEmployeeFunction {
            get {
                return ResourceManager.GetString("AttendanceReportEmployeeFunction", resourceCulture);
            }
        }
        
        public static string AttendanceResultCalculationSchema {
            get {
                return ResourceManager.GetString("AttendanceResultCalculationSchema", resourceCulture);
            }
        }
        
        public static string AttendanceResultFixedCategory {
            get {
                return ResourceManager.GetString("AttendanceResultFixedCategory", resourceCulture);
            }
        }
        
        public static string AttendanceResultForOnplaceCalculationSchema {
            get {
                return ResourceManager.GetString("AttendanceResultForOnplaceCalculationSchema", resourceCulture);
            }
        }
        
        public static string AttendanceResultForOnplaceFixedCategory {
            get {
                return ResourceManager.GetString("AttendanceResultForOnplaceFixedCategory", resourceCulture);
            }
        }
        
        public static string AttendanceResultForOnplaceInStemp {
            get {
                return ResourceManager.GetString("AttendanceResultForOnplaceInStemp", resourceCulture);
            }
        }
        
        public static string AttendanceResultInStemptTime {
            get {
                return ResourceManager.GetString("AttendanceResultInStemptTime", resourceCulture);
            }
        }
        
        public static string AttendenceReportLonnsNr {
            get {
                return ResourceManager.GetString("AttendenceReportLonnsNr", resourceCulture);
            }
        }
        
        public static string AttendenceReportPersonNo {
            get {
                return ResourceManager.GetString("AttendenceReportPersonNo", resourceCulture);
            }
        }
        
        public static string AuditLog {
            get {
                return ResourceManager.GetString("AuditLog", resourceCulture);
            }
        }
        
        public static string August {
            get {
                return ResourceManager.GetString("August", resourceCulture);
            }
        }
        
        public static string AuthorizationReport {
            get {
                return ResourceManager.GetString("AuthorizationReport", resourceCulture);
            }
        }
        
        public static string AutoGenerated {
            get {
                return ResourceManager.GetString("AutoGenerated", resourceCulture);
            }
        }
        
        public static string AutomaticInRegistration {
            get {
                return ResourceManager.GetString("AutomaticInRegistration", resourceCulture);
            }
        }
        
        public static string AutomaticOutRegistration {
            get {
                return ResourceManager.GetString("AutomaticOutRegistration", resourceCulture);
            }
        }
        
        public static string AuxiliaryInformationEmployee {
            get {
                return ResourceManager.GetString("AuxiliaryInformationEmployee", resourceCulture);
            }
        }
        
        public static string AvdelingFormAvdelingNavn {
            get {
                return ResourceManager.GetString("AvdelingFormAvdelingNavn", resourceCulture);
            }
        }
        
        public static string AvdelingFormAvdelingNr {
            get {
                return ResourceManager.GetString("AvdelingFormAvdelingNr", resourceCulture);
            }
        }
        
        public static string AverageHoursPerWorkDay {
            get {
                return ResourceManager.GetString("AverageHoursPerWorkDay", resourceCulture);
            }
        }
        
        public static string Avrunding {
            get {
                return ResourceManager.GetString("Avrunding", resourceCulture);
            }
        }
        
        public static string Avsluttet {
            get {
                return ResourceManager.GetString("Avsluttet", resourceCulture);
            }
        }
        
        public static string AvventendeSykArgiverPeriodeMellom {
            get {
                return ResourceManager.GetString("AvventendeSykArgiverPeriodeMellom", resourceCulture);
            }
        }
        
        public static string AvventendeSykLengreEnnArbGiverPeriode {
            get {
                return ResourceManager.GetString("AvventendeSykLengreEnnArbGiverPeriode", resourceCulture);
            }
        }
        
        public static string Avvik {
            get {
                return ResourceManager.GetString("Avvik", resourceCulture);
            }
        }
        
        public static string BaseData {
            get {
                return ResourceManager.GetString("BaseData", resourceCulture);
            }
        }
        
        public static string Beregningsprogram {
            get {
                return ResourceManager.GetString("Beregningsprogram", resourceCulture);
            }
        }
        
        public static string Bergningsdato {
            get {
                return ResourceManager.GetString("Bergningsdato", resourceCulture);
            }
        }
        
        public static string Birthday {
            get {
                return ResourceManager.GetString("Birthday", resourceCulture);
            }
        }
        
        public static string Birthdays {
            get {
                return ResourceManager.GetString("Birthdays", resourceCulture);
            }
        }
        
        public static string BrakeRule {
            get {
                return ResourceManager.GetString("BrakeRule", resourceCulture);
            }
        }
        
        public static string BreakDeductionStart {
            get {
                return ResourceManager.GetString("BreakDeductionStart", resourceCulture);
            }
        }
        
        public static string BreakEnd {
            get {
                return ResourceManager.GetString("BreakEnd", resourceCulture);
            }
        }
        
        public static string BreakRules {
            get {
                return ResourceManager.GetString("BreakRules", resourceCulture);
            }
        }
        
        public static string BreakStart {
            get {
                return ResourceManager.GetString("BreakStart", resourceCulture);
            }
        }
        
        public static string BrukFastkategori {
            get {
                return ResourceManager.GetString("BrukFastkategori", resourceCulture);
            }
        }
        
        public static string BrukSoneSkifte {
            get {
                return ResourceManager.GetString("BrukSoneSkifte", resourceCulture);
            }
        }
        
        public static string Budsjett {
            get {
                return ResourceManager.GetString("Budsjett", resourceCulture);
            }
        }
        
        public static string ByDepartments {
            get {
                return ResourceManager.GetString("ByDepartments", resourceCulture);
            }
        }
        
        public static string ByFirms {
            get {
                return ResourceManager.GetString("ByFirms", resourceCulture);
            }
        }
        
        public static string Calculated {
            get {
                return ResourceManager.GetString("Calculated", resourceCulture);
            }
        }
        
        public static string CalculatedMode {
            get {
                return ResourceManager.GetString("CalculatedMode", resourceCulture);
            }
        }
        
        public static string CalculatedXOutOfYEmployeesInProgress {
            get {
                // The X and Y in CalculatedXOutOfYEmployeesInProgress are letters of the key. This
                // getter fills in nothing and returns whatever GetString returns for the literal,
                // unchanged.
                return ResourceManager.GetString("CalculatedXOutOfYEmployeesInProgress", resourceCulture);
            }
        }
        
        public static string Calculating {
            get {
                return ResourceManager.GetString("Calculating", resourceCulture);
            }
        }
        
        public static string Calculation {
            get {
                return ResourceManager.GetString("Calculation", resourceCulture);
            }
        }
        
        public static string CalculationFormExportName {
            get {
                return ResourceManager.GetString("CalculationFormExportName", resourceCulture);
            }
        }
        
        public static string CalculationFormShortName {
            get {
                return ResourceManager.GetString("CalculationFormShortName", resourceCulture);
            }
        }
        
        public static string CalculationTimeCreated {
            get {
                return ResourceManager.GetString("CalculationTimeCreated", resourceCulture);
            }
        }
        
        public static string CalculationTimeDeleted {
            get {
                return ResourceManager.GetString("CalculationTimeDeleted", resourceCulture);
            }
        }
        
        public static string CalculationTimeUpdated {
            get {
                return ResourceManager.GetString("CalculationTimeUpdated", resourceCulture);
            }
        }
        
        public static string Calendar {
            get {
                return ResourceManager.GetString("Calendar", resourceCulture);
            }
        }
        
        public static string CalenderSeries {
            get {
                return ResourceManager.GetString("CalenderSeries", resourceCulture);
            }
        }
        
        public static string CannotChangeApprovalMissingData {
            get {
                return ResourceManager.GetString("CannotChangeApprovalMissingData", resourceCulture);
            }
        }
        
        public static string CanNotExceptRegistrationYouAreNotIn {
            get {
                return ResourceManager.GetString("CanNotExceptRegistrationYouAreNotIn", resourceCulture);
            }
        }
        
        public static string CanNotRegistredInCoreTimeRegistrationRejected {
            get {
                return ResourceManager.GetString("CanNotRegistredInCoreTimeRegistrationRejected", resourceCulture);
            }
        }
        
        public static string CannotStampInOrOutDuringCoreTime {
            get {
                return ResourceManager.GetString("CannotStampInOrOutDuringCoreTime", resourceCulture);
            }
        }
        
        public static string CostCenterDefinition {
            get {
                return ResourceManager.GetString("CostCenterDefinition", resourceCulture);
            }
        }
        
        public static string CouldNotfindJobb {
            get {
                return ResourceManager.GetString("CouldNotfindJobb", resourceCulture);
            }
        }
        
        public static string CountryCode {
            get {
                return ResourceManager.GetString("CountryCode", resourceCulture);
            }
        }
        
        public static string CountryCodeMandatory {
            get {
                return ResourceManager.GetString("CountryCodeMandatory", resourceCulture);
            }
        }
        
        public static string CountryCodes {
            get {
                return ResourceManager.GetString("CountryCodes", resourceCulture);
            }
        }
        
        public static string CurrentHasLaterDateThanPreviousRegistration {
            get {
                return ResourceManager.GetString("CurrentHasLaterDateThanPreviousRegistration", resourceCulture);
            }
        }
        
        public static string CurrentlyRemaining {
            get {
                return ResourceManager.GetString("CurrentlyRemaining", resourceCulture);
            }
        }
        
        public static string CustomMessageParameterDoesntExist {
            get {
                return ResourceManager.GetString("CustomMessageParameterDoesntExist", resourceCulture);
            }
        }
        
        public static string CycleValidationMessageRestHoursDaily {
            get {
                return ResourceManager.GetString("CycleValidationMessageRestHoursDaily", resourceCulture);
            }
        }
        
        public static string CycleValidationMessageRestHoursWeekly {
            get {
                return ResourceManager.GetString("CycleValidationMessageRestHoursWeekly", resourceCulture);
            }
        }
        
        public static string CycleWillBreakMaximumHoursPer4Weeks {
            // The "4Weeks" and "Week" endings separate two keys. This getter only reads text and
            // does no hours check, so any rule about maximum hours has to be applied by whichever
            // caller picks this message.
            get {
                return ResourceManager.GetString("CycleWillBreakMaximumHoursPer4Weeks", resourceCulture);
            }
        }
        
        public static string CycleWillBreakMaximumHoursPerWeek {
            get {
                return ResourceManager.GetString("CycleWillBreakMaximumHoursPerWeek", resourceCulture);
            }
        }
        
        public static string Dager {
            get {
                return ResourceManager.GetString("Dager", resourceCulture);
            }
        }
        
        public static string DagOversikt {
            get {
                return ResourceManager.GetString("DagOversikt", resourceCulture);
            }
        }
        
        public static string DataCollectionStatusForm {
            get {
                return ResourceManager.GetString("DataCollectionStatusForm", resourceCulture);
            }
        }
        
        public static string DataSelection {
            get {
                return ResourceManager.GetString("DataSelection", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string DateEnteredIsInvalidSelectingLastValidDate {
            get {
                return ResourceManager.GetString("DateEnteredIsInvalidSelectingLastValidDate", resourceCulture);
            }
        }
        
        public static string DateOfDeadline {
            get {
                return ResourceManager.GetString("DateOfDeadline", resourceCulture);
            }
        }
        
        /// <summary>
        /// DateOfDeadline and DateOfTheDeadline are two distinct keys whose names differ by one
        /// word. They are fetched independently, and changing one resource entry leaves the other
        /// as it is.
        /// </summary>
        public static string DateOfTheDeadline {
            get {
                return ResourceManager.GetString("DateOfTheDeadline", resourceCulture);
            }
        }
        
        public static string Datonavn {
            get {
                return ResourceManager.GetString("Datonavn", resourceCulture);
            }
        }
        
        public static string Day {
            get {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }
        
        public static string Day2 {
            // Day2 is a key in its own right, not a second use of Day. Merging the two properties
            // would change which entry the callers of Day2 receive.
            get {
                return ResourceManager.GetString("Day2", resourceCulture);
            }
        }
        
        public static string DayAlreadyTransferredCantRetransfer {
            get {
                return ResourceManager.GetString("DayAlreadyTransferredCantRetransfer", resourceCulture);
            }
        }
        
        public static string DayNotActivityAllocated {
            get {
                return ResourceManager.GetString("DayNotActivityAllocated", resourceCulture);
            }
        }
        
        public static string DayNumber {
            get {
                return ResourceManager.GetString("DayNumber", resourceCulture);
            }
        }
        
        public static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        public static string DeadlineCustomMessageMustHaveTest {
            get {
                return ResourceManager.GetString("DeadlineCustomMessageMustHaveTest", resourceCulture);
            }
        }
        
        public static string DeadlineCustomMessageNotDefault {
            get {
                return ResourceManager.GetString("DeadlineCustomMessageNotDefault", resourceCulture);
            }
        }
        
        public static string DeadlineCustomMessageUnique {
            get {
                return ResourceManager.GetString("DeadlineCustomMessageUnique", resourceCulture);
            }
        }
        
        public static string DeadlineDateVariable {
            get {
                return ResourceManager.GetString("DeadlineDateVariable", resourceCulture);
            }
        }
        
        public static string DeadlineMessageMaxLength {
            get {
                return ResourceManager.GetString("DeadlineMessageMaxLength", resourceCulture);
            }
        }
        
        public static string DeadlineReminderMaxDayNr {
            // The "Max" and "Nr" in the name belong to the key only. No limit is read or enforced
            // in this getter.
            get {
                return ResourceManager.GetString("DeadlineReminderMaxDayNr", resourceCulture);
            }
        }
        
        public static string DeadlineSetupMustUseEmailOrNotif {
            get {
                return ResourceManager.GetString("DeadlineSetupMustUseEmailOrNotif", resourceCulture);
            }
        }
        
        public static string DeadlineSetupNameAlreadyExists {
            get {
                return ResourceManager.GetString("DeadlineSetupNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string DeadlineSetupNameMustBeBetween {
            get {
                return ResourceManager.GetString("DeadlineSetupNameMustBeBetween", resourceCulture);
            }
        }
        
        public static string DeadlineSetupReminderAfterDeadline {
            get {
                return ResourceManager.GetString("DeadlineSetupReminderAfterDeadline", resourceCulture);
            }
        }
        
        public static string DeadlineSetupReminderBeforeDeadline {
            get {
                return ResourceManager.GetString("DeadlineSetupReminderBeforeDeadline", resourceCulture);
            }
        }
        
        public static string DeadlineSetupRepeatingFromFirstDay {
            get {
                return ResourceManager.GetString("DeadlineSetupRepeatingFromFirstDay", resourceCulture);
            }
        }
        
        public static string DeadlineSetups {
            get {
                return ResourceManager.GetString("DeadlineSetups", resourceCulture);
            }
        }
        
        public static string DeadlineSetupUniqueDeadlineTypeOnDate {
            get {
                return ResourceManager.GetString("DeadlineSetupUniqueDeadlineTypeOnDate", resourceCulture);
            }
        }
        
        public static string DeadlineTypeDescription {
            get {
                return ResourceManager.GetString("DeadlineTypeDescription", resourceCulture);
            }
        }
        
        public static string DeadlineTypeVariable {
            get {
                return ResourceManager.GetString("DeadlineTypeVariable", resourceCulture);
            }
        }
        
        public static string December {
            get {
                return ResourceManager.GetString("December", resourceCulture);
            }
        }
        
        public static string DeclinedPlannedAbsenceEditedByEmployee {
            get {
                return ResourceManager.GetString("DeclinedPlannedAbsenceEditedByEmployee", resourceCulture);
            }
        }
        
        public static string DefaultSetup {
            get {
                return ResourceManager.GetString("DefaultSetup", resourceCulture);
            }
        }
        
        public static string DefaultWEASetupRequiredForCalculation {
            get {
                return ResourceManager.GetString("DefaultWEASetupRequiredForCalculation", resourceCulture);
            }
        }
        
        public static string DeleteCalendar {
            get {
                return ResourceManager.GetString("DeleteCalendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Department is in use by a shift type.
        /// </summary>
        public static string DeleteDepartmentInUseInShiftType {
            // This getter works like every other one in the file. The summary above describes the
            // expected entry, but the code returns whatever the resource file holds under this key
            // for resourceCulture.
            get {
                return ResourceManager.GetString("DeleteDepartmentInUseInShiftType", resourceCulture);
            }
        }
        
        public static string DeleteHolidays {
            get {
                return ResourceManager.GetString("DeleteHolidays", resourceCulture);
            }
        }
        
        public static string DeleteInData {
            get {
                return ResourceManager.GetString("DeleteInData", resourceCulture);
            }
        }
        
        public static string DeleteLogg {
            get {
                return ResourceManager.GetString("DeleteLogg", resourceCulture);
            }
        }
        
        public static string DeleteTimeData {
            get {
                return ResourceManager.GetString("DeleteTimeData", resourceCulture);
            }
        }
        
        public static string DeleteYearCalendar {
            get {
                return ResourceManager.GetString("DeleteYearCalendar", resourceCulture);
            }
        }
        
        public static string Department {
            get {
                return ResourceManager.GetString("Department", resourceCulture);
            }
        }
        
        public static string DepartmentsAssignedToUsers {
            get {
                return ResourceManager.GetString("DepartmentsAssignedToUsers", resourceCulture);
            }
        }
        
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static string EligibleChildrenCount {
            get {
                return ResourceManager.GetString("EligibleChildrenCount", resourceCulture);
            }
        }
        
        public static string EligibleChronicallyIllChildrenCount {
            get {
                return ResourceManager.GetString("EligibleChronicallyIllChildrenCount", resourceCulture);
            }
        }
        
        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        public static string EmployedForOneYear {
            get {
                return ResourceManager.GetString("EmployedForOneYear", resourceCulture);
            }
        }
        
        public static string EmployedSince {
            get {
                return ResourceManager.GetString("EmployedSince", resourceCulture);
            }
        }
        
        public static string EmployeeAmlRestingTimeLimitWarning {
            get {
                return ResourceManager.GetString("EmployeeAmlRestingTimeLimitWarning", resourceCulture);
            }
        }
        
        public static string EmployeeAmlRestingTimeLimitWarningPassed {
            get {
                return ResourceManager.GetString("EmployeeAmlRestingTimeLimitWarningPassed", resourceCulture);
            }
        }
        
        public static string EmployeeAmlViolationTimeLimitWarning {
            get {
                return ResourceManager.GetString("EmployeeAmlViolationTimeLimitWarning", resourceCulture);
            }
        }
        
        public static string EmployeeAmlViolationTimeLimitWarningPassed {
            get {
                return ResourceManager.GetString("EmployeeAmlViolationTimeLimitWarningPassed", resourceCulture);
            }
        }
        
        public static string EmployeeApproval {
            get {
                return ResourceManager.GetString("EmployeeApproval", resourceCulture);
            }
        }
        
        public static string EmployeeCalendar {
            get {
                return ResourceManager.GetString("EmployeeCalendar", resourceCulture);
            }
        }
        
        public static string EmployeeDateOfBirth {
            get {
                return ResourceManager.GetString("EmployeeDateOfBirth", resourceCulture);
            }
        }
        
        public static string EmployeeHasEditedDeclinedRecurringAbsence {
            get {
                return ResourceManager.GetString("EmployeeHasEditedDeclinedRecurringAbsence", resourceCulture);
            }
        }
        
        public static string EmployeeHeadcountWidget {
            get {
                return ResourceManager.GetString("EmployeeHeadcountWidget", resourceCulture);
            }
        }
        
        public static string EmployeeHeadcountWidgetDescription {
            get {
                return ResourceManager.GetString("EmployeeHeadcountWidgetDescription", resourceCulture);
            }
        }
        
        public static string EmployeeId {
            get {
                return ResourceManager.GetString("EmployeeId", resourceCulture);
            }
        }
        
        public static string EmployeeInformation {
            get {
                return ResourceManager.GetString("EmployeeInformation", resourceCulture);
            }
        }
        
        public static string EmployeeNotActiveOnDates {
            get {
                return ResourceManager.GetString("EmployeeNotActiveOnDates", resourceCulture);
            }
        }
        
        public static string EmployeePositionId {
            get {
                return ResourceManager.GetString("EmployeePositionId", resourceCulture);
            }
        }
        
        public static string EmployeeRequestsAbsenceOnFollowingDates {
            get {
                return ResourceManager.GetString("EmployeeRequestsAbsenceOnFollowingDates", resourceCulture);
            }
        }
        
        public static string EmployeeRequestsRecurringAbsence {
            get {
                return ResourceManager.GetString("EmployeeRequestsRecurringAbsence", resourceCulture);
            }
        }
        
        public static string EmployeeRequestsVacationTransferDaysEmailContent {
            get {
                return ResourceManager.GetString("EmployeeRequestsVacationTransferDaysEmailContent", resourceCulture);
            }
        }
        
        public static string EmployeeRequestsVacationTransferDaysEmailSubject {
            get {
                return ResourceManager.GetString("EmployeeRequestsVacationTransferDaysEmailSubject", resourceCulture);
            }
        }
        
        public static string EmployeeSetupDoesNotAllowApproval {
            get {
                return ResourceManager.GetString("EmployeeSetupDoesNotAllowApproval", resourceCulture);
            }
        }
        
        public static string EmployeeStatus {
            get {
                return ResourceManager.GetString("EmployeeStatus", resourceCulture);
            }
        }
        
        public static string EmployeeStatusSetup {
            get {
                return ResourceManager.GetString("EmployeeStatusSetup", resourceCulture);
            }
        }
        
        public static string EmployeeWageGroup {
            get {
                return ResourceManager.GetString("EmployeeWageGroup", resourceCulture);
            }
        }
        
        public static string EndDay {
            get {
                return ResourceManager.GetString("EndDay", resourceCulture);
            }
        }
        
        public static string English {
            // Even the English entry is looked up through resourceCulture, so its text can differ
            // between cultures like any other entry's. The key name does not pin the culture.
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        public static string ErrorMessageCouldNotFindCost {
            get {
                return ResourceManager.GetString("ErrorMessageCouldNotFindCost", resourceCulture);
            }
        }
        
        public static string ErrorPositionNotAccessible {
            get {
                return ResourceManager.GetString("ErrorPositionNotAccessible", resourceCulture);
            }
        }
        
        public static string FunctionName_Rapporter {
            // The underscore is part of the key "FunctionName_Rapporter". Lookups match the
            // literal as written, so dropping or moving the underscore would point at a different
            // entry.
            get {
                return ResourceManager.GetString("FunctionName_Rapporter", resourceCulture);
            }
        }
        
        public static string FunctionName_SelfDefinedReports {
            get {
                return ResourceManager.GetString("FunctionName_SelfDefinedReports", resourceCulture);
            }
        }
        
        public static string GenderNotSpecified {
            get {
                return ResourceManager.GetString("GenderNotSpecified", resourceCulture);
            }
        }
        
        public static string GenderOther {
            get {
                return ResourceManager.GetString("GenderOther", resourceCulture);
            }
        }
        
        public static string GeneratedXOutOfYShiftPlans {
            get {
                return ResourceManager.GetString("GeneratedXOutOfYShiftPlans", resourceCulture);
            }
        }
        
        public static string GeneratingShiftPlansFailed {
            get {
                return ResourceManager.GetString("GeneratingShiftPlansFailed", resourceCulture);
            }
        }
        
        public static string Generell_OmWinTid {
            get {
                return ResourceManager.GetString("Generell_OmWinTid", resourceCulture);
            }
        }
        
        public static string GodkjenningRapport {
            get {
                return ResourceManager.GetString("GodkjenningRapport", resourceCulture);
            }
        }
        
        public static string Groups {
            get {
                return ResourceManager.GetString("Groups", resourceCulture);
            }
        }
        
        public static string HandledBy {
            get {
                return ResourceManager.GetString("HandledBy", resourceCulture);
            }
        }
        
        public static string HandledDateTime {
            get {
                return ResourceManager.GetString("HandledDateTime", resourceCulture);
            }
        }
        
        public static string HandlingAbsence {
            get {
                return ResourceManager.GetString("HandlingAbsence", resourceCulture);
            }
        }
        
        public static string HasFollowingOwnerlessDataIntervals {
            get {
                return ResourceManager.GetString("HasFollowingOwnerlessDataIntervals", resourceCulture);
            }
        }
        
        public static string Helligdagsprofiler {
            get {
                return ResourceManager.GetString("Helligdagsprofiler", resourceCulture);
            }
        }
        
        public static string HogiaExportSlutDag {
            get {
                return ResourceManager.GetString("HogiaExportSlutDag", resourceCulture);
            }
        }
        
        public static string HogiaExportSlutTid {
            get {
                return ResourceManager.GetString("HogiaExportSlutTid", resourceCulture);
            }
        }
        
        public static string HogiaExportStartDag {
            // The Start/Slut and Dag/Tid keys here form four independent entries. The getters
            // share nothing beyond the ResourceManager and resourceCulture members.
            get {
                return ResourceManager.GetString("HogiaExportStartDag", resourceCulture);
            }
        }
        
        public static string HogiaExportStartTid {
            get {
                return ResourceManager.GetString("HogiaExportStartTid", resourceCulture);
            }
        }
        
        public static string HolidayProfileIsInUse {
            get {
                return ResourceManager.GetString("HolidayProfileIsInUse", resourceCulture);
            }
        }
        
        public static string Holidays {
            get {
                return ResourceManager.GetString("Holidays", resourceCulture);
            }
        }
        
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        public static string HowLongAwayBeforeNewDayStarts {
            get {
                return ResourceManager.GetString("HowLongAwayBeforeNewDayStarts", resourceCulture);
            }
        }
        
        public static string If {
            get {
                return ResourceManager.GetString("If", resourceCulture);
            }
        }
        
        public static string ImportFailedFor {
            get {
                return ResourceManager.GetString("ImportFailedFor", resourceCulture);
            }
        }
        
        public static string ImportFailures {
            get {
                return ResourceManager.GetString("ImportFailures", resourceCulture);
            }
        }
        
        public static string IncidentDoesNotExist {
            get {
                return ResourceManager.GetString("IncidentDoesNotExist", resourceCulture);
            }
        }
        
        public static string IncidentHasAlreadyEnded {
            get {
                return ResourceManager.GetString("IncidentHasAlreadyEnded", resourceCulture);
            }
        }
        
        public static string InDataReport {
            get {
                return ResourceManager.GetString("InDataReport", resourceCulture);
            }
        }
        
        public static string IndataReportDateSummaryText {
            get {
                return ResourceManager.GetString("IndataReportDateSummaryText", resourceCulture);
            }
        }
        
        public static string IndataReportHeaderCollectedDateTime {
            get {
                return ResourceManager.GetString("IndataReportHeaderCollectedDateTime", resourceCulture);
            }
        }
        
        public static string IndataReportHeaderRegDateTime {
            get {
                return ResourceManager.GetString("IndataReportHeaderRegDateTime", resourceCulture);
            }
        }
        
        public static string IndataReportHeaderRegistration {
            get {
                return ResourceManager.GetString("IndataReportHeaderRegistration", resourceCulture);
            }
        }
        
        public static string IndataReportHeaderRegType {
            get {
                return ResourceManager.GetString("IndataReportHeaderRegType", resourceCulture);
            }
        }
        
        public static string IndataReportHeaderTermAddress {
            get {
                return ResourceManager.GetString("IndataReportHeaderTermAddress", resourceCulture);
            }
        }
        
        public static string IndustrialProtectionFire {
            get {
                return ResourceManager.GetString("IndustrialProtectionFire", resourceCulture);
            }
        }
        
        public static string IndustrialProtectionMedical {
            get {
                return ResourceManager.GetString("IndustrialProtectionMedical", resourceCulture);
            }
        }
        
        public static string InitializingData {
            get {
                return ResourceManager.GetString("InitializingData", resourceCulture);
            }
        }
        
        public static string InResult {
            get {
                return ResourceManager.GetString("InResult", resourceCulture);
            }
        }
        
        public static string Inside {
            get {
                return ResourceManager.GetString("Inside", resourceCulture);
            }
        }
        
        public static string InstillingerBrukRegelAngittPaaFirma {
            get {
                return ResourceManager.GetString("InstillingerBrukRegelAngittPaaFirma", resourceCulture);
            }
        }
        
        public static string InternalEmployeeId {
            get {
                return ResourceManager.GetString("InternalEmployeeId", resourceCulture);
            }
        }
        
        public static string InvalidApprovalSequence {
            get {
                return ResourceManager.GetString("InvalidApprovalSequence", resourceCulture);
            }
        }
        
        public static string InvoiceText {
            get {
                return ResourceManager.GetString("InvoiceText", resourceCulture);
            }
        }
        
        public static string InWhileNotOut {
            get {
                return ResourceManager.GetString("InWhileNotOut", resourceCulture);
            }
        }
        
        public static string January {
            get {
                return ResourceManager.GetString("January", resourceCulture);
            }
        }
        
        public static string JobAdditionIsRequired {
            get {
                return ResourceManager.GetString("JobAdditionIsRequired", resourceCulture);
            }
        }
        
        public static string JobAdditionNotEnabled {
            get {
                return ResourceManager.GetString("JobAdditionNotEnabled", resourceCulture);
            }
        }
        
        public static string JobbNrErLik {
            get {
                return ResourceManager.GetString("JobbNrErLik", resourceCulture);
            }
        }
        
        public static string JobCategoryId {
            get {
                return ResourceManager.GetString("JobCategoryId", resourceCulture);
            }
        }
        
        public static string JobChangeWhileNoPriorRegistration {
            get {
                return ResourceManager.GetString("JobChangeWhileNoPriorRegistration", resourceCulture);
            }
        }
        
        public static string JobChangeWhileNotIn {
            get {
                return ResourceManager.GetString("JobChangeWhileNotIn", resourceCulture);
            }
        }
        
        public static string JobMaintenance {
            get {
                return ResourceManager.GetString("JobMaintenance", resourceCulture);
            }
        }
        
        public static string JobNrNotFound {
            get {
                return ResourceManager.GetString("JobNrNotFound", resourceCulture);
            }
        }
        
        public static string JobReport {
            get {
                return ResourceManager.GetString("JobReport", resourceCulture);
            }
        }
        
        public static string JobReportMenuText {
            get {
                return ResourceManager.GetString("JobReportMenuText", resourceCulture);
            }
        }
        
        public static string JobStatusExpired {
            get {
                return ResourceManager.GetString("JobStatusExpired", resourceCulture);
            }
        }
        
        public static string JobStatusExportFailure {
            get {
                return ResourceManager.GetString("JobStatusExportFailure", resourceCulture);
            }
        }
        
        public static string JobStatusFinished {
            get {
                return ResourceManager.GetString("JobStatusFinished", resourceCulture);
            }
        }
        
        public static string JobStatusPlanned {
            get {
                return ResourceManager.GetString("JobStatusPlanned", resourceCulture);
            }
        }
        
        public static string JobStatusStopped {
            get {
                return ResourceManager.GetString("JobStatusStopped", resourceCulture);
            }
        }
        
        public static string JobStatusTotalFinished {
            get {
                return ResourceManager.GetString("JobStatusTotalFinished", resourceCulture);
            }
        }
        
        public static string JobStatusWork {
            get {
                return ResourceManager.GetString("JobStatusWork", resourceCulture);
            }
        }
        
        public static string JoinedEmployees {
            get {
                return ResourceManager.GetString("JoinedEmployees", resourceCulture);
            }
        }
        
        public static string JsonFieldHasBlankSpace {
            // The Json... keys are message lookups only. No JSON is parsed or checked in this
            // code, and a caller has to pick the message that matches its own check.
            get {
                return ResourceManager.GetString("JsonFieldHasBlankSpace", resourceCulture);
            }
        }
        
        public static string JsonFieldNameHasSomeInvalidSpecialCharacters {
            get {
                return ResourceManager.GetString("JsonFieldNameHasSomeInvalidSpecialCharacters", resourceCulture);
            }
        }
        
        public static string JsonFieldNameStartedWithInvalidCharacter {
            get {
                return ResourceManager.GetString("JsonFieldNameStartedWithInvalidCharacter", resourceCulture);
            }
        }
        
        public static string JsonGeneric {
            get {
                return ResourceManager.GetString("JsonGeneric", resourceCulture);
            }
        }
        
        public static string JsonGenericFieldTypeIsOnlyAllowedWithObjectOrArrayNodeType {
            get {
                return ResourceManager.GetString("JsonGenericFieldTypeIsOnlyAllowedWithObjectOrArrayNodeType", resourceCulture);
            }
        }
        
        public static string July {
            get {
                return ResourceManager.GetString("July", resourceCulture);
            }
        }
        
        public static string June {
            get {
                return ResourceManager.GetString("June", resourceCulture);
            }
        }
        
        public static string Koderegistre {
            get {
                return ResourceManager.GetString("Koderegistre", resourceCulture);
            }
        }
        
        public static string Korrigeringstype_EndretMSkjema {
            // The six Korrigeringstype_ keys each fetch their own entry. The shared prefix and
            // underscore do nothing at runtime; they are simply characters of each literal.
            get {
                return ResourceManager.GetString("Korrigeringstype_EndretMSkjema", resourceCulture);
            }
        }
        
        public static string Korrigeringstype_EndretPskjema {
            get {
                return ResourceManager.GetString("Korrigeringstype_EndretPskjema", resourceCulture);
            }
        }
        
        public static string Korrigeringstype_EndretRegistrering {
            get {
                return ResourceManager.GetString("Korrigeringstype_EndretRegistrering", resourceCulture);
            }
        }
        
        public static string Korrigeringstype_IngenKorreksjon {
            get {
                return ResourceManager.GetString("Korrigeringstype_IngenKorreksjon", resourceCulture);
            }
        }
        
        public static string Korrigeringstype_NyRegistrering {
            get {
                return ResourceManager.GetString("Korrigeringstype_NyRegistrering", resourceCulture);
            }
        }
        
        public static string Korrigeringstype_Slett {
            get {
                return ResourceManager.GetString("Korrigeringstype_Slett", resourceCulture);
            }
        }
        
        public static string KostnadsStedRapport {
            get {
                return ResourceManager.GetString("KostnadsStedRapport", resourceCulture);
            }
        }
        
        public static string Kostnadsted {
            get {
                return ResourceManager.GetString("Kostnadsted", resourceCulture);
            }
        }
        
        public static string KostnadstedFastKostnadSted {
            get {
                return ResourceManager.GetString("KostnadstedFastKostnadSted", resourceCulture);
            }
        }
        
        public static string KostnadstedForrigeKostnadssted {
            get {
                return ResourceManager.GetString("KostnadstedForrigeKostnadssted", resourceCulture);
            }
        }
        
        public static string KostnadstedIngenBeregningAvKostnadssted {
            get {
                return ResourceManager.GetString("KostnadstedIngenBeregningAvKostnadssted", resourceCulture);
            }
        }
        
        public static string KostnadStedNivaa {
            get {
                return ResourceManager.GetString("KostnadStedNivaa", resourceCulture);
            }
        }
        
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        public static string LastDay {
            get {
                return ResourceManager.GetString("LastDay", resourceCulture);
            }
        }
        
        public static string LeaveResultEmpty {
            get {
                return ResourceManager.GetString("LeaveResultEmpty", resourceCulture);
            }
        }
        
        public static string LederPlussOverfoert {
            get {
                return ResourceManager.GetString("LederPlussOverfoert", resourceCulture);
            }
        }
        
        public static string LengthOfSchema {
            get {
                return ResourceManager.GetString("LengthOfSchema", resourceCulture);
            }
        }
        
        public static string LimitedAbsence {
            get {
                return ResourceManager.GetString("LimitedAbsence", resourceCulture);
            }
        }
        
        public static string LimitedFlextimeEnd {
            get {
                return ResourceManager.GetString("LimitedFlextimeEnd", resourceCulture);
            }
        }
        
        public static string LimitedFlextimeStart {
            get {
                return ResourceManager.GetString("LimitedFlextimeStart", resourceCulture);
            }
        }
        
        public static string LocationDoesntExist {
            get {
                return ResourceManager.GetString("LocationDoesntExist", resourceCulture);
            }
        }
        
        public static string Locations {
            get {
                return ResourceManager.GetString("Locations", resourceCulture);
            }
        }
        
        public static string Lonsgruppe {
            get {
                return ResourceManager.GetString("Lonsgruppe", resourceCulture);
            }
        }
        
        public static string LonsgruppeNavn {
            get {
                return ResourceManager.GetString("LonsgruppeNavn", resourceCulture);
            }
        }
        
        public static string ManageOwnerlessData {
            get {
                return ResourceManager.GetString("ManageOwnerlessData", resourceCulture);
            }
        }
        
        public static string Manager {
            get {
                return ResourceManager.GetString("Manager", resourceCulture);
            }
        }
        
        public static string ManagerApproval {
            get {
                return ResourceManager.GetString("ManagerApproval", resourceCulture);
            }
        }
        
        public static string ManagerMissingApprovalPrivileges {
            get {
                return ResourceManager.GetString("ManagerMissingApprovalPrivileges", resourceCulture);
            }
        }
        
        public static string ManagerSetupDoesNotAllowApproval {
            get {
                return ResourceManager.GetString("ManagerSetupDoesNotAllowApproval", resourceCulture);
            }
        }
        
        public static string March {
            get {
                return ResourceManager.GetString("March", resourceCulture);
            }
        }
        
        public static string May {
            get {
                return ResourceManager.GetString("May", resourceCulture);
            }
        }
        
        public static string MeetingPointManager {
            get {
                return ResourceManager.GetString("MeetingPointManager", resourceCulture);
            }
        }
        
        public static string Menu_ActivityAllocation {
            // Menu_ActivityAllocation has an underscore after "Menu" while MenuAccessSetup does
            // not. Each literal has to match its resource entry exactly, so the two styles cannot
            // be normalized in one place without also renaming the entries.
            get {
                return ResourceManager.GetString("Menu_ActivityAllocation", resourceCulture);
            }
        }
        
        public static string MenuAccessSetup {
            get {
                return ResourceManager.GetString("MenuAccessSetup", resourceCulture);
            }
        }
        
        public static string MilestonesWidget {
            get {
                return ResourceManager.GetString("MilestonesWidget", resourceCulture);
            }
        }
        
        public static string MilestonesWidgetDescription {
            get {
                return ResourceManager.GetString("MilestonesWidgetDescription", resourceCulture);
            }
        }
        
        public static string MilestoneType {
            get {
                return ResourceManager.GetString("MilestoneType", resourceCulture);
            }
        }
        
        public static string MinTid_Menu_Node_ProjectApproval {
            // The MinTid_Menu_... keys join several segments with underscores, and every segment
            // is part of the one literal. No part of the path is computed or shared between these
            // properties.
            get {
                return ResourceManager.GetString("MinTid_Menu_Node_ProjectApproval", resourceCulture);
            }
        }
        
        public static string MinTid_Menu_Report_Absence_ListPerEmployee {
            get {
                return ResourceManager.GetString("MinTid_Menu_Report_Absence_ListPerEmployee", resourceCulture);
            }
        }
        
        public static string MinTid_Menu_Report_AbsenceStatisticsSSB {
            get {
                return ResourceManager.GetString("MinTid_Menu_Report_AbsenceStatisticsSSB", resourceCulture);
            }
        }
        
        public static string MinTid_Menu_Report_Position_Control {
            get {
                return ResourceManager.GetString("MinTid_Menu_Report_Position_Control", resourceCulture);
            }
        }
        
        public static string MinTid_Menu_Report_ProjectEmployees {
            get {
                return ResourceManager.GetString("MinTid_Menu_Report_ProjectEmployees", resourceCulture);
            }
        }
        
        public static string MinTid_Menu_Report_ProjectsNode {
            get {
                return ResourceManager.GetString("MinTid_Menu_Report_ProjectsNode", resourceCulture);
            }
        }
        
        public static string MinTid_Rapport_ResultReceptionData {
            get {
                return ResourceManager.GetString("MinTid_Rapport_ResultReceptionData", resourceCulture);
            }
        }
        
        public static string OvertimeWithDescriptionReportEmployeeFunction {
            get {
                return ResourceManager.GetString("OvertimeWithDescriptionReportEmployeeFunction", resourceCulture);
            }
        }
        
        public static string OvertimeWithNoPriorRegistration {
            get {
                return ResourceManager.GetString("OvertimeWithNoPriorRegistration", resourceCulture);
            }
        }
        
        public static string OvertimeYTD {
            get {
                return ResourceManager.GetString("OvertimeYTD", resourceCulture);
            }
        }
        
        public static string OvertimeZone {
            get {
                return ResourceManager.GetString("OvertimeZone", resourceCulture);
            }
        }
        
        public static string OwnerlessDataFoundAfterEmployeeImport {
            get {
                return ResourceManager.GetString("OwnerlessDataFoundAfterEmployeeImport", resourceCulture);
            }
        }
        
        public static string OwnerlessDataFoundForXEmployeesAfterEmployeeImport {
            // OwnerlessDataFoundAfterEmployeeImport and
            // OwnerlessDataFoundForXEmployeesAfterEmployeeImport are separate keys. This getter
            // inserts no count, and the caller decides which of the two applies.
            get {
                return ResourceManager.GetString("OwnerlessDataFoundForXEmployeesAfterEmployeeImport", resourceCulture);
            }
        }
        
        public static string PartiallyApprovedByOtherManager {
            get {
                return ResourceManager.GetString("PartiallyApprovedByOtherManager", resourceCulture);
            }
        }
        
        public static string PartTimeMen {
            // PartTimeMen has no underscore, while TotalPartTime_Men further down has one. These
            // are different keys that must each match their entry as spelled, and neither refers
            // to the other.
            get {
                return ResourceManager.GetString("PartTimeMen", resourceCulture);
            }
        }
        
        public static string PartTimeNotSpecified {
            get {
                return ResourceManager.GetString("PartTimeNotSpecified", resourceCulture);
            }
        }
        
        public static string PartTimeOther {
            get {
                return ResourceManager.GetString("PartTimeOther", resourceCulture);
            }
        }
        
        public static string PartTimeWomen {
            get {
                return ResourceManager.GetString("PartTimeWomen", resourceCulture);
            }
        }
        
        public static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        public static string PercentOfEmployees {
            get {
                return ResourceManager.GetString("PercentOfEmployees", resourceCulture);
            }
        }
        
        public static string PeriodInDays {
            get {
                return ResourceManager.GetString("PeriodInDays", resourceCulture);
            }
        }
        
        public static string PeriodInUseByDeadlineSetups {
            get {
                return ResourceManager.GetString("PeriodInUseByDeadlineSetups", resourceCulture);
            }
        }
        
        public static string PeriodToBeApprovedByDeadline {
            get {
                return ResourceManager.GetString("PeriodToBeApprovedByDeadline", resourceCulture);
            }
        }
        
        public static string PeriodTotal {
            get {
                return ResourceManager.GetString("PeriodTotal", resourceCulture);
            }
        }
        
        public static string PeriodTypeThatIsApproved {
            get {
                return ResourceManager.GetString("PeriodTypeThatIsApproved", resourceCulture);
            }
        }
        
        public static string Personalia {
            get {
                return ResourceManager.GetString("Personalia", resourceCulture);
            }
        }
        
        public static string PersonaliaAnsattFomDato {
            get {
                return ResourceManager.GetString("PersonaliaAnsattFomDato", resourceCulture);
            }
        }
        
        public static string PersonaliaAnsattNr {
            get {
                return ResourceManager.GetString("PersonaliaAnsattNr", resourceCulture);
            }
        }
        
        public static string PersonaliaAnsattTomDato {
            get {
                return ResourceManager.GetString("PersonaliaAnsattTomDato", resourceCulture);
            }
        }
        
        public static string PersonaliaAvdeling {
            get {
                return ResourceManager.GetString("PersonaliaAvdeling", resourceCulture);
            }
        }
        
        public static string PersonaliaEpostAdresse {
            get {
                return ResourceManager.GetString("PersonaliaEpostAdresse", resourceCulture);
            }
        }
        
        public static string PersonaliaFodselsdato {
            get {
                return ResourceManager.GetString("PersonaliaFodselsdato", resourceCulture);
            }
        }
        
        public static string PersonaliaKalenderNr {
            get {
                return ResourceManager.GetString("PersonaliaKalenderNr", resourceCulture);
            }
        }
        
        public static string PersonaliaKjonn {
            get {
                return ResourceManager.GetString("PersonaliaKjonn", resourceCulture);
            }
        }
        
        public static string PersonaliaKortnummer {
            get {
                return ResourceManager.GetString("PersonaliaKortnummer", resourceCulture);
            }
        }
        
        public static string PersonaliaKvinne {
            get {
                return ResourceManager.GetString("PersonaliaKvinne", resourceCulture);
            }
        }
        
        public static string PersonaliaLonnartTabell {
            get {
                return ResourceManager.GetString("PersonaliaLonnartTabell", resourceCulture);
            }
        }
        
        public static string PersonaliaLonnsgruppe {
            get {
                return ResourceManager.GetString("PersonaliaLonnsgruppe", resourceCulture);
            }
        }
        
        public static string PersonaliaLonnsnummer {
            get {
                return ResourceManager.GetString("PersonaliaLonnsnummer", resourceCulture);
            }
        }
        
        public static string PersonaliaMann {
            get {
                return ResourceManager.GetString("PersonaliaMann", resourceCulture);
            }
        }
        
        public static string PersonaliaMenyAdministrativeSomIkkeRegistrererEgenTid {
            get {
                return ResourceManager.GetString("PersonaliaMenyAdministrativeSomIkkeRegistrererEgenTid", resourceCulture);
            }
        }
        
        public static string PersonaliaOpptjentFerie {
            get {
                return ResourceManager.GetString("PersonaliaOpptjentFerie", resourceCulture);
            }
        }
        
        public static string PersonaliaPersonell {
            get {
                return ResourceManager.GetString("PersonaliaPersonell", resourceCulture);
            }
        }
        
        public static string PersonaliaPersonNummer {
            get {
                return ResourceManager.GetString("PersonaliaPersonNummer", resourceCulture);
            }
        }
        
        public static string PersonaliaRettTilFerieIAar {
            get {
                return ResourceManager.GetString("PersonaliaRettTilFerieIAar", resourceCulture);
            }
        }
        
        public static string PersonaliaStillingskategori {
            get {
                return ResourceManager.GetString("PersonaliaStillingskategori", resourceCulture);
            }
        }
        
        public static string PersonaliaStillingsprosent {
            get {
                return ResourceManager.GetString("PersonaliaStillingsprosent", resourceCulture);
            }
        }
        
        public static string PfieldDoesNotExistForJobAddition {
            get {
                return ResourceManager.GetString("PfieldDoesNotExistForJobAddition", resourceCulture);
            }
        }
        
        public static string Phone {
            get {
                return ResourceManager.GetString("Phone", resourceCulture);
            }
        }
        
        public static string Planned {
            get {
                return ResourceManager.GetString("Planned", resourceCulture);
            }
        }
        
        public static string PleaseApproveXAsSoonAsPossible {
            // The X in PleaseApproveXAsSoonAsPossible and PleaseApproveXByThisDate is part of the
            // key. Both getters pass no arguments and return the stored text as GetString gives
            // it.
            get {
                return ResourceManager.GetString("PleaseApproveXAsSoonAsPossible", resourceCulture);
            }
        }
        
        public static string PleaseApproveXByThisDate {
            get {
                return ResourceManager.GetString("PleaseApproveXByThisDate", resourceCulture);
            }
        }
        
        public static string PleaseRemoveItFromCalendar {
            get {
                return ResourceManager.GetString("PleaseRemoveItFromCalendar", resourceCulture);
            }
        }
        
        public static string Position {
            get {
                return ResourceManager.GetString("Position", resourceCulture);
            }
        }
        
        public static string PositionControlReport {
            get {
                return ResourceManager.GetString("PositionControlReport", resourceCulture);
            }
        }
        
        public static string PositionDoesNotExistOnDate {
            get {
                return ResourceManager.GetString("PositionDoesNotExistOnDate", resourceCulture);
            }
        }
        
        public static string PositionFulltimeWorkhours {
            get {
                return ResourceManager.GetString("PositionFulltimeWorkhours", resourceCulture);
            }
        }
        
        public static string PositionShiftPlanMismatch {
            get {
                return ResourceManager.GetString("PositionShiftPlanMismatch", resourceCulture);
            }
        }
        
        public static string PositionWorkhoursWeek {
            get {
                return ResourceManager.GetString("PositionWorkhoursWeek", resourceCulture);
            }
        }
        
        public static string PositionWorkPercent {
            get {
                return ResourceManager.GetString("PositionWorkPercent", resourceCulture);
            }
        }
        
        public static string PreparingData {
            get {
                return ResourceManager.GetString("PreparingData", resourceCulture);
            }
        }
        
        public static string ProduksjonDagenStarterMed {
            get {
                return ResourceManager.GetString("ProduksjonDagenStarterMed", resourceCulture);
            }
        }
        
        public static string ProduksjonFastJobb {
            get {
                return ResourceManager.GetString("ProduksjonFastJobb", resourceCulture);
            }
        }
        
        public static string ProduksjonForrigeJobb {
            get {
                return ResourceManager.GetString("ProduksjonForrigeJobb", resourceCulture);
            }
        }
        
        public static string ProduksjonForslagTilJobb {
            get {
                return ResourceManager.GetString("ProduksjonForslagTilJobb", resourceCulture);
            }
        }
        
        public static string ProduksjonIngenproduksjonJobbstempling {
            get {
                return ResourceManager.GetString("ProduksjonIngenproduksjonJobbstempling", resourceCulture);
            }
        }
        
        public static string ProduksjonIngenProduksjonsberegning {
            get {
                return ResourceManager.GetString("ProduksjonIngenProduksjonsberegning", resourceCulture);
            }
        }
        
        public static string Produksjonsoppfolging {
            get {
                return ResourceManager.GetString("Produksjonsoppfolging", resourceCulture);
            }
        }
        
        public static string ProfileForDayAndFlexTime {
            get {
                return ResourceManager.GetString("ProfileForDayAndFlexTime", resourceCulture);
            }
        }
        
        public static string ProfileForShiftAndPartTime {
            get {
                return ResourceManager.GetString("ProfileForShiftAndPartTime", resourceCulture);
            }
        }
        
        public static string ProgramAbsenceAccount {
            get {
                return ResourceManager.GetString("ProgramAbsenceAccount", resourceCulture);
            }
        }
        
        public static string ProgramCalenderSetUp {
            get {
                return ResourceManager.GetString("ProgramCalenderSetUp", resourceCulture);
            }
        }
        
        public static string ProgramCheckAbsenceSetUp {
            get {
                return ResourceManager.GetString("ProgramCheckAbsenceSetUp", resourceCulture);
            }
        }
        
        public static string ProgramHolidaysSetUp {
            get {
                return ResourceManager.GetString("ProgramHolidaysSetUp", resourceCulture);
            }
        }
        
        public static string ProgramOppsett {
            get {
                return ResourceManager.GetString("ProgramOppsett", resourceCulture);
            }
        }
        
        public static string ProgramYearlyCalenderSetUp {
            get {
                return ResourceManager.GetString("ProgramYearlyCalenderSetUp", resourceCulture);
            }
        }
        
        public static string ProjectAllocationsMaintenance {
            get {
                return ResourceManager.GetString("ProjectAllocationsMaintenance", resourceCulture);
            }
        }
        
        public static string ProjectApproval {
            get {
                return ResourceManager.GetString("ProjectApproval", resourceCulture);
            }
        }
        
        public static string ProjectApproved {
            get {
                return ResourceManager.GetString("ProjectApproved", resourceCulture);
            }
        }
        
        public static string ResignationAfterOneYear {
            get {
                return ResourceManager.GetString("ResignationAfterOneYear", resourceCulture);
            }
        }
        
        public static string ResignationAfterXYears {
            get {
                return ResourceManager.GetString("ResignationAfterXYears", resourceCulture);
            }
        }
        
        public static string Resignations {
            get {
                return ResourceManager.GetString("Resignations", resourceCulture);
            }
        }
        
        public static string ResignedEmployee {
            get {
                return ResourceManager.GetString("ResignedEmployee", resourceCulture);
            }
        }
        
        public static string ResignedEmployees {
            get {
                return ResourceManager.GetString("ResignedEmployees", resourceCulture);
            }
        }
        
        public static string ResignedManager {
            get {
                return ResourceManager.GetString("ResignedManager", resourceCulture);
            }
        }
        
        public static string Resigns {
            get {
                return ResourceManager.GetString("Resigns", resourceCulture);
            }
        }
        
        public static string ResourcePerson {
            get {
                return ResourceManager.GetString("ResourcePerson", resourceCulture);
            }
        }
        
        public static string Resultat {
            get {
                return ResourceManager.GetString("Resultat", resourceCulture);
            }
        }
        
        public static string ResultaterPerDag {
            get {
                return ResourceManager.GetString("ResultaterPerDag", resourceCulture);
            }
        }
        
        public static string ResultatLikOppmoteresultat {
            get {
                return ResourceManager.GetString("ResultatLikOppmoteresultat", resourceCulture);
            }
        }
        
        public static string ResultCorrectionReportChangedBy {
            get {
                return ResourceManager.GetString("ResultCorrectionReportChangedBy", resourceCulture);
            }
        }
        
        public static string ResultCorrectionReportJobName {
            get {
                return ResourceManager.GetString("ResultCorrectionReportJobName", resourceCulture);
            }
        }
        
        public static string ResultCorrectionReportReason {
            get {
                return ResourceManager.GetString("ResultCorrectionReportReason", resourceCulture);
            }
        }
        
        public static string ResultCorrectionReportTitle {
            get {
                return ResourceManager.GetString("ResultCorrectionReportTitle", resourceCulture);
            }
        }
        
        public static string ResultReportGrouped {
            get {
                return ResourceManager.GetString("ResultReportGrouped", resourceCulture);
            }
        }
        
        public static string ResultReportSelectedCategories {
            get {
                return ResourceManager.GetString("ResultReportSelectedCategories", resourceCulture);
            }
        }
        
        public static string ResultsStandard {
            get {
                return ResourceManager.GetString("ResultsStandard", resourceCulture);
            }
        }
        
        public static string RevisionReport {
            get {
                return ResourceManager.GetString("RevisionReport", resourceCulture);
            }
        }
        
        public static string RevisionReportApprovedBy {
            get {
                return ResourceManager.GetString("RevisionReportApprovedBy", resourceCulture);
            }
        }
        
        public static string RevisionReportTitle {
            get {
                return ResourceManager.GetString("RevisionReportTitle", resourceCulture);
            }
        }
        
        public static string RoundedTime {
            get {
                return ResourceManager.GetString("RoundedTime", resourceCulture);
            }
        }
        
        public static string RoundingBsaDayNumber {
            get {
                return ResourceManager.GetString("RoundingBsaDayNumber", resourceCulture);
            }
        }
        
        public static string RoundingFromTimeDayNumber {
            get {
                return ResourceManager.GetString("RoundingFromTimeDayNumber", resourceCulture);
            }
        }
        
        public static string RoundingOffAfter {
            get {
                return ResourceManager.GetString("RoundingOffAfter", resourceCulture);
            }
        }
        
        public static string RoundingOffBefore {
            get {
                return ResourceManager.GetString("RoundingOffBefore", resourceCulture);
            }
        }
        
        public static string RoundingOffCreated {
            // RoundingOffCreated, RoundingOffDeleted and RoundingOffUpdated sit beside the
            // CalculationTime... and Zone... sets of the same three endings. Each of these is a
            // separate lookup, and no code links the ending to an action.
            get {
                return ResourceManager.GetString("RoundingOffCreated", resourceCulture);
            }
        }
        
        public static string RoundingOffDeleted {
            get {
                return ResourceManager.GetString("RoundingOffDeleted", resourceCulture);
            }
        }
        
        public static string RoundingOffName {
            get {
                return ResourceManager.GetString("RoundingOffName", resourceCulture);
            }
        }
        
        public static string RoundingOffNumber {
            get {
                return ResourceManager.GetString("RoundingOffNumber", resourceCulture);
            }
        }
        
        public static string RoundingOffRule {
            get {
                return ResourceManager.GetString("RoundingOffRule", resourceCulture);
            }
        }
        
        public static string RoundingOffUpdated {
            get {
                return ResourceManager.GetString("RoundingOffUpdated", resourceCulture);
            }
        }
        
        public static string RoundingTimeTypeBeforeAfter {
            get {
                return ResourceManager.GetString("RoundingTimeTypeBeforeAfter", resourceCulture);
            }
        }
        
        public static string RoundingTimeTypeBreakTime {
            get {
                return ResourceManager.GetString("RoundingTimeTypeBreakTime", resourceCulture);
            }
        }
        
        public static string RoundingToTimeDayNumber {
            get {
                return ResourceManager.GetString("RoundingToTimeDayNumber", resourceCulture);
            }
        }
        
        public static string RowWithPublishedShiftsCantBeDeleted {
            get {
                return ResourceManager.GetString("RowWithPublishedShiftsCantBeDeleted", resourceCulture);
            }
        }
        
        public static string RulesForWorkingPastMidnight {
            get {
                return ResourceManager.GetString("RulesForWorkingPastMidnight", resourceCulture);
            }
        }
        
        public static string SalaryReport {
            get {
                return ResourceManager.GetString("SalaryReport", resourceCulture);
            }
        }
        
        public static string Saldo {
            get {
                return ResourceManager.GetString("Saldo", resourceCulture);
            }
        }
        
        public static string SameJsonFieldError {
            get {
                return ResourceManager.GetString("SameJsonFieldError", resourceCulture);
            }
        }
        
        public static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        
        public static string SavedXOutOfYAbsencePlans {
            // SavedXOutOfYAbsencePlans, like GeneratedXOutOfYShiftPlans, only reads its entry. Any
            // values the text refers to would have to be supplied by the caller after this getter
            // returns.
            get {
                return ResourceManager.GetString("SavedXOutOfYAbsencePlans", resourceCulture);
            }
        }
        
        public static string ScheduledFulltimeWorkhours {
            get {
                return ResourceManager.GetString("ScheduledFulltimeWorkhours", resourceCulture);
            }
        }
        
        public static string ScheduledTolerance {
            get {
                return ResourceManager.GetString("ScheduledTolerance", resourceCulture);
            }
        }
        
        public static string ScheduledWorkhoursWeek {
            get {
                return ResourceManager.GetString("ScheduledWorkhoursWeek", resourceCulture);
            }
        }
        
        public static string ScheduledWorkPercentage {
            get {
                return ResourceManager.GetString("ScheduledWorkPercentage", resourceCulture);
            }
        }
        
        public static string SchemaLastDay {
            get {
                return ResourceManager.GetString("SchemaLastDay", resourceCulture);
            }
        }
        
        public static string SchemaNextDay {
            get {
                return ResourceManager.GetString("SchemaNextDay", resourceCulture);
            }
        }
        
        public static string schemaNumber {
            // Unlike its neighbours, schemaNumber starts with a lowercase letter in both the
            // property name and the key. Changing the property's casing is safe on its own, but
            // changing the literal also needs the resource entry renamed to match.
            get {
                return ResourceManager.GetString("schemaNumber", resourceCulture);
            }
        }
        
        public static string SchemaSeries {
            get {
                return ResourceManager.GetString("SchemaSeries", resourceCulture);
            }
        }
        
        public static string SelectAbsenceStatisticsSetup {
            get {
                return ResourceManager.GetString("SelectAbsenceStatisticsSetup", resourceCulture);
            }
        }
        
        public static string SelectDepartments {
            get {
                return ResourceManager.GetString("SelectDepartments", resourceCulture);
            }
        }
        
        public static string SelectFirms {
            get {
                return ResourceManager.GetString("SelectFirms", resourceCulture);
            }
        }
        
        public static string SelectMilestoneType {
            get {
                return ResourceManager.GetString("SelectMilestoneType", resourceCulture);
            }
        }
        
        public static string SelectValidElement {
            get {
                return ResourceManager.GetString("SelectValidElement", resourceCulture);
            }
        }
        
        public static string SelfDeclaredSickLeaveLock {
            get {
                return ResourceManager.GetString("SelfDeclaredSickLeaveLock", resourceCulture);
            }
        }
        
        public static string SelfDefinedReports {
            get {
                return ResourceManager.GetString("SelfDefinedReports", resourceCulture);
            }
        }
        
        public static string SendEmployeeDeadlineReminders {
            get {
                return ResourceManager.GetString("SendEmployeeDeadlineReminders", resourceCulture);
            }
        }
        
        public static string SendManagerDeadlineReminders {
            get {
                return ResourceManager.GetString("SendManagerDeadlineReminders", resourceCulture);
            }
        }
        
        public static string SeniorityDates {
            get {
                return ResourceManager.GetString("SeniorityDates", resourceCulture);
            }
        }
        
        public static string September {
            get {
                return ResourceManager.GetString("September", resourceCulture);
            }
        }
        
        public static string SetupDoesntExistCantDelete {
            get {
                return ResourceManager.GetString("SetupDoesntExistCantDelete", resourceCulture);
            }
        }
        
        public static string SetupInUseByWidgetConfirm {
            get {
                return ResourceManager.GetString("SetupInUseByWidgetConfirm", resourceCulture);
            }
        }
        
        public static string SetupName {
            get {
                return ResourceManager.GetString("SetupName", resourceCulture);
            }
        }
        
        public static string SetupNameMustBeBetween1And80Chars {
            // The 1 and 80 in SetupNameMustBeBetween1And80Chars are part of the key. This getter
            // checks no length, and the name limit itself is not held here.
            get {
                return ResourceManager.GetString("SetupNameMustBeBetween1And80Chars", resourceCulture);
            }
        }
        
        public static string SetupNotFound {
            get {
                return ResourceManager.GetString("SetupNotFound", resourceCulture);
            }
        }
        
        public static string SetupRequiresUserInputButMissing {
            get {
                return ResourceManager.GetString("SetupRequiresUserInputButMissing", resourceCulture);
            }
        }
        
        public static string ShiftAlreadyPublished {
            get {
                return ResourceManager.GetString("ShiftAlreadyPublished", resourceCulture);
            }
        }
        
        public static string ShiftPlan {
            get {
                return ResourceManager.GetString("ShiftPlan", resourceCulture);
            }
        }
        
        public static string ShiftPlanNameMustBeBetween {
            get {
                return ResourceManager.GetString("ShiftPlanNameMustBeBetween", resourceCulture);
            }
        }
        
        public static string ShiftPlanNr {
            get {
                return ResourceManager.GetString("ShiftPlanNr", resourceCulture);
            }
        }
        
        public static string ShiftTypeDepartmentToPublishToRequired {
            get {
                return ResourceManager.GetString("ShiftTypeDepartmentToPublishToRequired", resourceCulture);
            }
        }
        
        public static string ShowJoinedEmployees {
            get {
                return ResourceManager.GetString("ShowJoinedEmployees", resourceCulture);
            }
        }
        
        public static string ShowNrOfAllEmployees {
            get {
                return ResourceManager.GetString("ShowNrOfAllEmployees", resourceCulture);
            }
        }
        
        public static string ShowResignedEmployees {
            get {
                return ResourceManager.GetString("ShowResignedEmployees", resourceCulture);
            }
        }
        
        public static string ShowsOvertimeInHours {
            get {
                return ResourceManager.GetString("ShowsOvertimeInHours", resourceCulture);
            }
        }
        
        public static string ThisAbsenceCrossesOverMultiplePositionsAndHasBeenSplitInMultipleParts {
            get {
                return ResourceManager.GetString("ThisAbsenceCrossesOverMultiplePositionsAndHasBeenSplitInMultipleParts", resourceCulture);
            }
        }
        
        public static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        
        public static string TilgangOgRettigheterAvdelingsvis {
            get {
                return ResourceManager.GetString("TilgangOgRettigheterAvdelingsvis", resourceCulture);
            }
        }
        
        public static string TilgangOgRettigheterIngenAutomatisktildeling {
            get {
                return ResourceManager.GetString("TilgangOgRettigheterIngenAutomatisktildeling", resourceCulture);
            }
        }
        
        public static string TilgangOgRettigheterProsjektOppsett {
            get {
                return ResourceManager.GetString("TilgangOgRettigheterProsjektOppsett", resourceCulture);
            }
        }
        
        public static string TilleggresultatLikOppmoteresultat {
            get {
                return ResourceManager.GetString("TilleggresultatLikOppmoteresultat", resourceCulture);
            }
        }
        
        public static string Tilleggsregistreringer {
            get {
                return ResourceManager.GetString("Tilleggsregistreringer", resourceCulture);
            }
        }
        
        public static string TilleggsregistreringerMedBeskrivelse {
            get {
                return ResourceManager.GetString("TilleggsregistreringerMedBeskrivelse", resourceCulture);
            }
        }
        
        public static string TilleggsresultatLikTilstedetiden {
            get {
                return ResourceManager.GetString("TilleggsresultatLikTilstedetiden", resourceCulture);
            }
        }
        
        public static string Timer {
            get {
                return ResourceManager.GetString("Timer", resourceCulture);
            }
        }
        
        public static string TimerPerProsjekt {
            get {
                return ResourceManager.GetString("TimerPerProsjekt", resourceCulture);
            }
        }
        
        public static string TimeType {
            get {
                return ResourceManager.GetString("TimeType", resourceCulture);
            }
        }
        
        public static string TimeTypeRoundingOff {
            get {
                return ResourceManager.GetString("TimeTypeRoundingOff", resourceCulture);
            }
        }
        
        public static string TimeZoneDayNumber {
            get {
                return ResourceManager.GetString("TimeZoneDayNumber", resourceCulture);
            }
        }
        
        public static string TimeZoneDayType {
            get {
                return ResourceManager.GetString("TimeZoneDayType", resourceCulture);
            }
        }
        
        public static string TimeZoneNumber {
            get {
                return ResourceManager.GetString("TimeZoneNumber", resourceCulture);
            }
        }
        
        public static string TodayDay {
            get {
                return ResourceManager.GetString("TodayDay", resourceCulture);
            }
        }
        
        public static string Total {
            // Total and Totalt are distinct keys one letter apart, and TotaltIPerioden and
            // TotaltUke are separate again. A typo when choosing among them gives another entry
            // without any error from this code.
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }
        
        public static string TotalDepartment {
            get {
                return ResourceManager.GetString("TotalDepartment", resourceCulture);
            }
        }
        
        public static string TotalEmployees {
            get {
                return ResourceManager.GetString("TotalEmployees", resourceCulture);
            }
        }
        
        public static string TotalFullTime_Men {
            // The TotalFullTime_ and TotalPartTime_ keys each come in Men, NotSpecified, Other and
            // Women versions. Every version is its own entry, so a new category needs a new key
            // and property in each set.
            get {
                return ResourceManager.GetString("TotalFullTime_Men", resourceCulture);
            }
        }
        
        public static string TotalFullTime_NotSpecified {
            get {
                return ResourceManager.GetString("TotalFullTime_NotSpecified", resourceCulture);
            }
        }
        
        public static string TotalFullTime_Other {
            get {
                return ResourceManager.GetString("TotalFullTime_Other", resourceCulture);
            }
        }
        
        public static string TotalFullTime_Women {
            get {
                return ResourceManager.GetString("TotalFullTime_Women", resourceCulture);
            }
        }
        
        public static string TotalMen {
            get {
                return ResourceManager.GetString("TotalMen", resourceCulture);
            }
        }
        
        public static string TotalNotSpecified {
            get {
                return ResourceManager.GetString("TotalNotSpecified", resourceCulture);
            }
        }
        
        public static string TotalOther {
            get {
                return ResourceManager.GetString("TotalOther", resourceCulture);
            }
        }
        
        public static string TotalPartTime_Men {
            get {
                return ResourceManager.GetString("TotalPartTime_Men", resourceCulture);
            }
        }
        
        public static string TotalPartTime_NotSpecified {
            get {
                return ResourceManager.GetString("TotalPartTime_NotSpecified", resourceCulture);
            }
        }
        
        public static string TotalPartTime_Other {
            get {
                return ResourceManager.GetString("TotalPartTime_Other", resourceCulture);
            }
        }
        
        public static string TotalPartTime_Women {
            get {
                return ResourceManager.GetString("TotalPartTime_Women", resourceCulture);
            }
        }
        
        public static string Totalt {
            get {
                return ResourceManager.GetString("Totalt", resourceCulture);
            }
        }
        
        public static string TotaltIPerioden {
            get {
                return ResourceManager.GetString("TotaltIPerioden", resourceCulture);
            }
        }
        
        public static string TotaltUke {
            get {
                return ResourceManager.GetString("TotaltUke", resourceCulture);
            }
        }
        
        public static string TotalWomen {
            get {
                return ResourceManager.GetString("TotalWomen", resourceCulture);
            }
        }
        
        public static string ToTime {
            get {
                return ResourceManager.GetString("ToTime", resourceCulture);
            }
        }
        
        public static string TransactionType {
            get {
                return ResourceManager.GetString("TransactionType", resourceCulture);
            }
        }
        
        public static string TransferApproved {
            get {
                return ResourceManager.GetString("TransferApproved", resourceCulture);
            }
        }
        
        public static string Transferred {
            get {
                return ResourceManager.GetString("Transferred", resourceCulture);
            }
        }
        
        public static string TransferredFromPreviousPosition {
            get {
                return ResourceManager.GetString("TransferredFromPreviousPosition", resourceCulture);
            }
        }
        
        public static string TransferRequested {
            get {
                return ResourceManager.GetString("TransferRequested", resourceCulture);
            }
        }
        
        public static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        
        public static string TwoFactorAuthentication {
            get {
                return ResourceManager.GetString("TwoFactorAuthentication", resourceCulture);
            }
        }
        
        public static string TwoFactorAuthRequiredBySetup {
            get {
                return ResourceManager.GetString("TwoFactorAuthRequiredBySetup", resourceCulture);
            }
        }
        
        public static string TwoFactorCodeAlreadyEntered {
            // The two-factor keys hold message text only. No code or setting is read here, and the
            // getter's result does not depend on the user's authentication state.
            get {
                return ResourceManager.GetString("TwoFactorCodeAlreadyEntered", resourceCulture);
            }
        }
        
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        public static string TypeOfApprovalPeriod {
            get {
                return ResourceManager.GetString("TypeOfApprovalPeriod", resourceCulture);
            }
        }
        
        public static string TypeOfDeadlinePlusExamples {
            get {
                return ResourceManager.GetString("TypeOfDeadlinePlusExamples", resourceCulture);
            }
        }
        
        public static string TypeOfWorkHours {
            get {
                return ResourceManager.GetString("TypeOfWorkHours", resourceCulture);
            }
        }
        
        public static string Unassigned {
            get {
                return ResourceManager.GetString("Unassigned", resourceCulture);
            }
        }
        
        public static string UnpaidCurrentYear {
            get {
                return ResourceManager.GetString("UnpaidCurrentYear", resourceCulture);
            }
        }
        
        public static string UnpaidDue {
            get {
                return ResourceManager.GetString("UnpaidDue", resourceCulture);
            }
        }
        
        public static string UnpaidPlanned {
            get {
                return ResourceManager.GetString("UnpaidPlanned", resourceCulture);
            }
        }
        
        public static string UnpaidRemaining {
            get {
                return ResourceManager.GetString("UnpaidRemaining", resourceCulture);
            }
        }
        
        public static string UnpaidVacation {
            get {
                return ResourceManager.GetString("UnpaidVacation", resourceCulture);
            }
        }
        
        public static string UpgradeInvalid {
            get {
                return ResourceManager.GetString("UpgradeInvalid", resourceCulture);
            }
        }
        
        public static string UseOvertimeConfig {
            get {
                return ResourceManager.GetString("UseOvertimeConfig", resourceCulture);
            }
        }
        
        public static string UserDoesNotHaveAccessToEmployeeOnDate {
            get {
                return ResourceManager.GetString("UserDoesNotHaveAccessToEmployeeOnDate", resourceCulture);
            }
        }
        
        public static string UserHasNoDailyFollow_UpSetup {
            get {
                return ResourceManager.GetString("UserHasNoDailyFollow_UpSetup", resourceCulture);
            }
        }
        
        public static string UserMissingApplicationSetupCantApprove {
            get {
                return ResourceManager.GetString("UserMissingApplicationSetupCantApprove", resourceCulture);
            }
        }
        
        public static string UserNameInUseByEmployeeNumber {
            get {
                return ResourceManager.GetString("UserNameInUseByEmployeeNumber", resourceCulture);
            }
        }
        
        public static string UserNoPermissionToHandleTransferredResults {
            get {
                return ResourceManager.GetString("UserNoPermissionToHandleTransferredResults", resourceCulture);
            }
        }
        
        public static string UseSchemaRule {
            get {
                return ResourceManager.GetString("UseSchemaRule", resourceCulture);
            }
        }
        
        public static string VacationBalanceWidget {
            get {
                return ResourceManager.GetString("VacationBalanceWidget", resourceCulture);
            }
        }
        
        public static string VacationBalanceWidgetDescription {
            get {
                return ResourceManager.GetString("VacationBalanceWidgetDescription", resourceCulture);
            }
        }
        
        public static string VacationTaken {
            get {
                return ResourceManager.GetString("VacationTaken", resourceCulture);
            }
        }
        
        public static string VacationToTransfer {
            get {
                return ResourceManager.GetString("VacationToTransfer", resourceCulture);
            }
        }
        
        public static string VacationTransferRequests {
            get {
                return ResourceManager.GetString("VacationTransferRequests", resourceCulture);
            }
        }
        
        public static string VacationUnit {
            get {
                return ResourceManager.GetString("VacationUnit", resourceCulture);
            }
        }
        
        public static string Validation_AnsattCargo_OpptjentFerieMustBeValidRangeDager {
            // The Dager and Timer pairs for OpptjentFerie and RettTilFerie are four separate
            // lookups. A caller reporting a range error must choose the day or hour variant
            // itself, since these getters take no unit argument.
            get {
                return ResourceManager.GetString("Validation_AnsattCargo_OpptjentFerieMustBeValidRangeDager", resourceCulture);
            }
        }
        
        public static string Validation_AnsattCargo_OpptjentFerieMustBeValidRangeTimer {
            get {
                return ResourceManager.GetString("Validation_AnsattCargo_OpptjentFerieMustBeValidRangeTimer", resourceCulture);
            }
        }
        
        public static string Validation_AnsattCargo_RettTilFerieMustBeValidRangeDager {
            get {
                return ResourceManager.GetString("Validation_AnsattCargo_RettTilFerieMustBeValidRangeDager", resourceCulture);
            }
        }
        
        public static string Validation_AnsattCargo_RettTilFerieMustBeValidRangeTimer {
            get {
                return ResourceManager.GetString("Validation_AnsattCargo_RettTilFerieMustBeValidRangeTimer", resourceCulture);
            }
        }
        
        public static string Validation_BrukerCargo_FullMaktBrukerIDRequiredWhenFullmaktAktiv {
            get {
                return ResourceManager.GetString("Validation_BrukerCargo_FullMaktBrukerIDRequiredWhenFullmaktAktiv", resourceCulture);
            }
        }
        
        public static string Validation_BrukerCargo_FullMaktFraDatoRequiredWhenFullmaktAktiv {
            get {
                return ResourceManager.GetString("Validation_BrukerCargo_FullMaktFraDatoRequiredWhenFullmaktAktiv", resourceCulture);
            }
        }
        
        public static string Validation_DuplicateDateNotAllowedInList {
            // This validation key, like the Validation_ keys after it, carries the message only.
            // No list or dates are examined here, and duplicate or overlapping dates must be
            // detected by whatever code shows this message.
            get {
                return ResourceManager.GetString("Validation_DuplicateDateNotAllowedInList", resourceCulture);
            }
        }
        
        public static string Validation_EmployeePositionCargo_PositionStartDateMustBeEarlierThanPositionEndDate {
            get {
                return ResourceManager.GetString("Validation_EmployeePositionCargo_PositionStartDateMustBeEarlierThanPositionEndDate", resourceCulture);
            }
        }
        
        public static string Validation_FieldFromDateLessThanToDate {
            get {
                return ResourceManager.GetString("Validation_FieldFromDateLessThanToDate", resourceCulture);
            }
        }
        
        public static string Validation_FieldMustBeBetween {
            get {
                return ResourceManager.GetString("Validation_FieldMustBeBetween", resourceCulture);
            }
        }
        
        public static string Validation_FieldMustBePath {
            get {
                return ResourceManager.GetString("Validation_FieldMustBePath", resourceCulture);
            }
        }
        
        public static string Validation_FieldMustBeValidDateTime {
            get {
                return ResourceManager.GetString("Validation_FieldMustBeValidDateTime", resourceCulture);
            }
        }
        
        public static string Validation_FieldMustBeValidInt {
            get {
                return ResourceManager.GetString("Validation_FieldMustBeValidInt", resourceCulture);
            }
        }
        
        public static string Validation_FieldNotBeEmpty {
            get {
                return ResourceManager.GetString("Validation_FieldNotBeEmpty", resourceCulture);
            }
        }
        
        public static string Validation_FieldOrgNrMustContain {
            get {
                return ResourceManager.GetString("Validation_FieldOrgNrMustContain", resourceCulture);
            }
        }
        
        public static string Validation_FieldValueMustBeBetween {
            get {
                return ResourceManager.GetString("Validation_FieldValueMustBeBetween", resourceCulture);
            }
        }
        
        public static string Validation_FromDateCannotBeGreaterThanToDate {
            get {
                return ResourceManager.GetString("Validation_FromDateCannotBeGreaterThanToDate", resourceCulture);
            }
        }
        
        public static string Validation_InvalidFieldCombination {
            get {
                return ResourceManager.GetString("Validation_InvalidFieldCombination", resourceCulture);
            }
        }
        
        public static string Validation_NewPositionStartDate_MustBeDifferentFrom_OriginalPositionStartDate {
            get {
                return ResourceManager.GetString("Validation_NewPositionStartDate_MustBeDifferentFrom_OriginalPositionStartDate", resourceCulture);
            }
        }
        
        public static string Validation_OverlappingDatesNotAllowed {
            get {
                return ResourceManager.GetString("Validation_OverlappingDatesNotAllowed", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_AnsattAndBrukerAnsattNrMustBeIdentical {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_AnsattAndBrukerAnsattNrMustBeIdentical", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_AnsattAndBrukerBrukerNavnMustBeIdentical {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_AnsattAndBrukerBrukerNavnMustBeIdentical", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_BrukerAnsattNrInvalidWithNoAnsatt {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_BrukerAnsattNrInvalidWithNoAnsatt", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_PersonType {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_PersonType", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_PersonType_AnsattBrukernavnRequired {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_PersonType_AnsattBrukernavnRequired", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_PersonType_AnsattOppsettIDRequired {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_PersonType_AnsattOppsettIDRequired", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_PersonType_AnsattPassordRequired {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_PersonType_AnsattPassordRequired", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_ProgramSetupMustBeSelected {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_ProgramSetupMustBeSelected", resourceCulture);
            }
        }
        
        public static string Validation_PersonCargo_UserSetupMustBeSelected {
            get {
                return ResourceManager.GetString("Validation_PersonCargo_UserSetupMustBeSelected", resourceCulture);
            }
        }
        
        public static string Validation_SelectConfiguration {
            get {
                return ResourceManager.GetString("Validation_SelectConfiguration", resourceCulture);
            }
        }
        
        public static string Validation_ShiftPlan_OverlappingDatesNotAllowed {
            get {
                return ResourceManager.GetString("Validation_ShiftPlan_OverlappingDatesNotAllowed", resourceCulture);
            }
        }
        
        public static string ValidationFailure {
            get {
                return ResourceManager.GetString("ValidationFailure", resourceCulture);
            }
        }
        
        public static string ValidationMustBeBetween0And10 {
            // ValidationMustBeBetween0And10 carries its bounds only in the key. It performs no
            // range check, unlike what the name might suggest, and it is separate from the generic
            // Validation_FieldMustBeBetween and ValueMustBeBetween keys.
            get {
                return ResourceManager.GetString("ValidationMustBeBetween0And10", resourceCulture);
            }
        }
        
        public static string ValueForHoliday {
            get {
                return ResourceManager.GetString("ValueForHoliday", resourceCulture);
            }
        }
        
        public static string ValueMustBeBetween {
            get {
                return ResourceManager.GetString("ValueMustBeBetween", resourceCulture);
            }
        }
        
        public static string ValueNotFound {
            get {
                return ResourceManager.GetString("ValueNotFound", resourceCulture);
            }
        }
        
        public static string VanligArbeid {
            get {
                return ResourceManager.GetString("VanligArbeid", resourceCulture);
            }
        }
        
        public static string Various {
            get {
                return ResourceManager.GetString("Various", resourceCulture);
            }
        }
        
        public static string VersionHistory {
            get {
                return ResourceManager.GetString("VersionHistory", resourceCulture);
            }
        }
        
        public static string WageType {
            get {
                return ResourceManager.GetString("WageType", resourceCulture);
            }
        }
        
        public static string WarningForXDeadlineOnYDate {
            get {
                return ResourceManager.GetString("WarningForXDeadlineOnYDate", resourceCulture);
            }
        }
        
        public static string WarningName {
            get {
                return ResourceManager.GetString("WarningName", resourceCulture);
            }
        }
        
        public static string Wintid_Wagetype {
            // Wintid_Wagetype starts with "Wintid", while
            // WinTid_Wagetype_SwedishPOLExportHoursEmptyIf100PercentAbsence starts with "WinTid".
            // The literals are passed as written, so each resource entry has to use the same
            // capitalization as its key.
            get {
                return ResourceManager.GetString("Wintid_Wagetype", resourceCulture);
            }
        }
        
        public static string Wintid_Wagetype_OtCriteria {
            get {
                return ResourceManager.GetString("Wintid_Wagetype_OtCriteria", resourceCulture);
            }
        }
        
        public static string WinTid_Wagetype_SwedishPOLExportHoursEmptyIf100PercentAbsence {
            // The "100Percent" in this key is text only. The getter looks at no absence data and
            // no export settings.
            get {
                return ResourceManager.GetString("WinTid_Wagetype_SwedishPOLExportHoursEmptyIf100PercentAbsence", resourceCulture);
            }
        }
        
        public static string Wintid_WorkScheduleOverview {
            get {
                return ResourceManager.GetString("Wintid_WorkScheduleOverview", resourceCulture);
            }
        }
        
        public static string Wintid_WorkScheduleTemplates {
            get {
                return ResourceManager.GetString("Wintid_WorkScheduleTemplates", resourceCulture);
            }
        }
        
        public static string WourkHourLength {
            get {
                return ResourceManager.GetString("WourkHourLength", resourceCulture);
            }
        }
        
        public static string WtKonfig {
            get {
                return ResourceManager.GetString("WtKonfig", resourceCulture);
            }
        }
        
        public static string XAndY {
            // XAndY is one fixed lookup, and nothing here joins two values. Whatever the entry
            // holds is returned exactly as GetString supplies it.
            get {
                return ResourceManager.GetString("XAndY", resourceCulture);
            }
        }
        
        public static string XMLParseAndSaveFailed {
            get {
                return ResourceManager.GetString("XMLParseAndSaveFailed", resourceCulture);
            }
        }
        
        public static string XMLSchemaValidationFailed {
            // XMLParseAndSaveFailed and XMLSchemaValidationFailed are message lookups only. No XML
            // is parsed, saved or validated in this code.
            get {
                return ResourceManager.GetString("XMLSchemaValidationFailed", resourceCulture);
            }
        }
        
        public static string YearsOfService {
            get {
                return ResourceManager.GetString("YearsOfService", resourceCulture);
            }
        }
        
        public static string YearsOld {
            get {
                return ResourceManager.GetString("YearsOld", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        public static string YouCanNotEditApprovedAbsences {
            get {
                return ResourceManager.GetString("YouCanNotEditApprovedAbsences", resourceCulture);
            }
        }
        
        public static string YouDontHaveAccessToThePositionsRequested {
            get {
                return ResourceManager.GetString("YouDontHaveAccessToThePositionsRequested", resourceCulture);
            }
        }
        
        public static string YouHaveNoActivePositions {
            get {
                return ResourceManager.GetString("YouHaveNoActivePositions", resourceCulture);
            }
        }
        
        public static string YouHaveNotDefinedThisPfieldLevel {
            get {
                return ResourceManager.GetString("YouHaveNotDefinedThisPfieldLevel", resourceCulture);
            }
        }
        
        public static string ZoneCreated {
            get {
                return ResourceManager.GetString("ZoneCreated", resourceCulture);
            }
        }
        
        public static string ZoneDeleted {
            get {
                return ResourceManager.GetString("ZoneDeleted", resourceCulture);
            }
        }
        
        public static string ZoneUpdated {
            // ZoneUpdated is the last of the three Zone... keys. Like every other getter here, it
            // calls GetString afresh on each read with the shared resourceCulture, so its text
            // follows any change to that culture between reads.
            get {
                return ResourceManager.GetString("ZoneUpdated", resourceCulture);
            }
        }
    }
}
