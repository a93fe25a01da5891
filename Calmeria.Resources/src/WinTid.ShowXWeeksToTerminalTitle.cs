/*
 * Serves display texts as read-only static string properties on WinTid. Each getter passes one
 * fixed key and the resourceCulture value to ResourceManager.GetString and returns whatever that
 * lookup yields. Nothing is cached or stored in these members, so every read performs a new lookup
 * and uses the culture value current at that moment. The properties are independent: none calls
 * another, and no order of access is needed. The key literal inside each getter, not the property
 * name, decides which entry is returned, and in every getter here the two are spelled identically.
 */
namespace Calmeria.Resources {
    
    
    public partial class WinTid {
        
        /// <summary>
        /// Getter-only, with no setter or backing field, so callers cannot assign a text here and
        /// the value always comes from the lookup below. The property is static, so ResourceManager
        /// and resourceCulture are reached without an instance and are shared by every caller of
        /// WinTid.
        /// </summary>
        public static string ShowXWeeks {
            get {
                // The string literal is the lookup key. Renaming the property alone keeps
                // returning the same entry. Editing the literal alone makes this property return a
                // different entry, or whatever the lookup gives for a name it does not hold.
                return ResourceManager.GetString("ShowXWeeks", resourceCulture);
            }
        }
        
        public static string Sick {
            get {
                // resourceCulture is read on each call, not captured once. If it changes between
                // two reads of Sick, the second read can return the text stored for the other
                // culture.
                return ResourceManager.GetString("Sick", resourceCulture);
            }
        }
        
        /// <summary>
        /// The SickChild keys share a prefix but are unrelated lookups. This getter has no fallback
        /// to SickChildDays or any other entry when its own key yields nothing.
        /// </summary>
        public static string SickChildAdjustment {
            get {
                // The getter returns the lookup result as is, with no check for an empty or absent
                // result, so callers receive exactly what the lookup produced.
                return ResourceManager.GetString("SickChildAdjustment", resourceCulture);
            }
        }
        
        public static string SickChildCountedInHours {
            get {
                return ResourceManager.GetString("SickChildCountedInHours", resourceCulture);
            }
        }
        
        public static string SickChildDays {
            get {
                return ResourceManager.GetString("SickChildDays", resourceCulture);
            }
        }
        
        public static string SickChildMaxDays {
            get {
                return ResourceManager.GetString("SickChildMaxDays", resourceCulture);
            }
        }
        
        /// <summary>
        /// SickChildMaxDays and SickChildMaxDaysValidation are two distinct keys, so each carries
        /// its own wording, and editing one entry leaves the other untouched.
        /// </summary>
        public static string SickChildMaxDaysValidation {
            get {
                return ResourceManager.GetString("SickChildMaxDaysValidation", resourceCulture);
            }
        }
        
        public static string SickChildMaxHours {
            get {
                return ResourceManager.GetString("SickChildMaxHours", resourceCulture);
            }
        }
        
        /// <summary>
        /// This validation key pairs with SickChildMaxHours in the same way the day-based pair
        /// does. Both are fetched separately on every access.
        /// </summary>
        public static string SickChildMaxHoursValidation {
            get {
                return ResourceManager.GetString("SickChildMaxHoursValidation", resourceCulture);
            }
        }
        
        public static string SickChildRuleType {
            get {
                return ResourceManager.GetString("SickChildRuleType", resourceCulture);
            }
        }
        
        public static string SickChildSetupPerEmployee {
            get {
                return ResourceManager.GetString("SickChildSetupPerEmployee", resourceCulture);
            }
        }
        
        public static string SickChildTotal {
            get {
                return ResourceManager.GetString("SickChildTotal", resourceCulture);
            }
        }
        
        public static string SickLeave {
            get {
                return ResourceManager.GetString("SickLeave", resourceCulture);
            }
        }
        
        /// <summary>
        /// SickLeaveChanged, SickLeaveCreated and SickLeaveDeleted are three independent entries. A
        /// caller choosing among them decides which text appears; nothing in these getters links
        /// them.
        /// </summary>
        public static string SickLeaveChanged {
            get {
                return ResourceManager.GetString("SickLeaveChanged", resourceCulture);
            }
        }
        
        public static string SickLeaveCreated {
            get {
                return ResourceManager.GetString("SickLeaveCreated", resourceCulture);
            }
        }
        
        public static string SickLeaveDataForSelectedEmployee {
            get {
                return ResourceManager.GetString("SickLeaveDataForSelectedEmployee", resourceCulture);
            }
        }
        
        public static string SickLeaveDeadLines {
            get {
                return ResourceManager.GetString("SickLeaveDeadLines", resourceCulture);
            }
        }
        
        public static string SickLeaveDeleted {
            get {
                return ResourceManager.GetString("SickLeaveDeleted", resourceCulture);
            }
        }
        
        public static string SickLeaveFollowUp {
            get {
                return ResourceManager.GetString("SickLeaveFollowUp", resourceCulture);
            }
        }
        
        /// <summary>
        /// The longer the shared prefix, the easier it is to pick a neighbour by mistake. This
        /// literal has to match SickLeaveFollowUpDeadlineApproaching exactly, not
        /// SickLeaveFollowUpNextDeadline beside it.
        /// </summary>
        public static string SickLeaveFollowUpDeadlineApproaching {
            get {
                return ResourceManager.GetString("SickLeaveFollowUpDeadlineApproaching", resourceCulture);
            }
        }
        
        public static string SickLeaveFollowUpNextDeadline {
            get {
                return ResourceManager.GetString("SickLeaveFollowUpNextDeadline", resourceCulture);
            }
        }
        
        public static string SickLeaveIncident {
            get {
                return ResourceManager.GetString("SickLeaveIncident", resourceCulture);
            }
        }
        
        public static string SickLeavesAndLeaveOfAbsence {
            get {
                return ResourceManager.GetString("SickLeavesAndLeaveOfAbsence", resourceCulture);
            }
        }
        
        /// <summary>
        /// Siste4Uker and SisteNUker are separate entries. The getter returns the stored text
        /// unchanged: it inserts no number and applies no formatting, so placing any value into the
        /// text is the caller's job.
        /// </summary>
        public static string Siste4Uker {
            get {
                return ResourceManager.GetString("Siste4Uker", resourceCulture);
            }
        }
        
        public static string SisteNUker {
            get {
                return ResourceManager.GetString("SisteNUker", resourceCulture);
            }
        }
        
        public static string SjekkISkjemaForBytte {
            get {
                return ResourceManager.GetString("SjekkISkjemaForBytte", resourceCulture);
            }
        }
        
        public static string SkiftOgDeltidsansatte {
            get {
                return ResourceManager.GetString("SkiftOgDeltidsansatte", resourceCulture);
            }
        }
        
        public static string SkiftSyklus {
            get {
                return ResourceManager.GetString("SkiftSyklus", resourceCulture);
            }
        }
        
        /// <summary>
        /// Skill and the Skill-prefixed keys that follow are looked up one at a time. Each read of
        /// Skill costs one GetString call, so a caller reading it in a loop repeats the lookup on
        /// every pass.
        /// </summary>
        public static string Skill {
            get {
                return ResourceManager.GetString("Skill", resourceCulture);
            }
        }
        
        public static string SkillAdded {
            get {
                return ResourceManager.GetString("SkillAdded", resourceCulture);
            }
        }
        
        public static string SkillAssignmentAdded {
            get {
                return ResourceManager.GetString("SkillAssignmentAdded", resourceCulture);
            }
        }
        
        public static string SkillAssignmentDeleted {
            get {
                return ResourceManager.GetString("SkillAssignmentDeleted", resourceCulture);
            }
        }
        
        public static string SkillDeleted {
            get {
                return ResourceManager.GetString("SkillDeleted", resourceCulture);
            }
        }
        
        public static string SkillId {
            get {
                return ResourceManager.GetString("SkillId", resourceCulture);
            }
        }
        
        public static string SkillInUseByPublishedShifts {
            get {
                return ResourceManager.GetString("SkillInUseByPublishedShifts", resourceCulture);
            }
        }
        
        public static string SkillInUseCantDelete {
            get {
                return ResourceManager.GetString("SkillInUseCantDelete", resourceCulture);
            }
        }
        
        public static string SkillName {
            get {
                return ResourceManager.GetString("SkillName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Skills, SkillSet and SkillSets differ only by letters. A dropped or added trailing s in
        /// a literal selects another key rather than failing.
        /// </summary>
        public static string Skills {
            get {
                return ResourceManager.GetString("Skills", resourceCulture);
            }
        }
        
        public static string SkillSet {
            get {
                return ResourceManager.GetString("SkillSet", resourceCulture);
            }
        }
        
        public static string SkillSetCreated {
            get {
                return ResourceManager.GetString("SkillSetCreated", resourceCulture);
            }
        }
        
        public static string SkillSetDeleted {
            get {
                return ResourceManager.GetString("SkillSetDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        /// SkillSetId and SkillId are separate keys even though their names overlap. Each returns
        /// only its own entry.
        /// </summary>
        public static string SkillSetId {
            get {
                return ResourceManager.GetString("SkillSetId", resourceCulture);
            }
        }
        
        public static string SkillSetInfo {
            get {
                return ResourceManager.GetString("SkillSetInfo", resourceCulture);
            }
        }
        
        public static string SkillSetName {
            get {
                return ResourceManager.GetString("SkillSetName", resourceCulture);
            }
        }
        
        public static string SkillSets {
            get {
                return ResourceManager.GetString("SkillSets", resourceCulture);
            }
        }
        
        public static string SkillSetUpdated {
            get {
                return ResourceManager.GetString("SkillSetUpdated", resourceCulture);
            }
        }
        
        public static string SkillUpdated {
            get {
                return ResourceManager.GetString("SkillUpdated", resourceCulture);
            }
        }
        
        public static string Skjema {
            get {
                return ResourceManager.GetString("Skjema", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is used exactly as written, including its spelling. The literal and the stored
        /// entry name must always be changed together, or the lookup no longer reaches the same
        /// text.
        /// </summary>
        public static string SkjemaForMonstirng {
            get {
                return ResourceManager.GetString("SkjemaForMonstirng", resourceCulture);
            }
        }
        
        public static string SkjemaForProduksjon {
            get {
                return ResourceManager.GetString("SkjemaForProduksjon", resourceCulture);
            }
        }
        
        public static string SkrivUtHistorikk {
            get {
                return ResourceManager.GetString("SkrivUtHistorikk", resourceCulture);
            }
        }
        
        public static string SkruAvVarslingTilDato {
            get {
                return ResourceManager.GetString("SkruAvVarslingTilDato", resourceCulture);
            }
        }
        
        public static string SlettePersonellSomHarSluttet {
            get {
                return ResourceManager.GetString("SlettePersonellSomHarSluttet", resourceCulture);
            }
        }
        
        public static string SlettePersonellSomHarSluttetMenuText {
            get {
                return ResourceManager.GetString("SlettePersonellSomHarSluttetMenuText", resourceCulture);
            }
        }
        
        /// <summary>
        /// SlettWithS and SlettWithT differ only in their last letter. Swapping the two at a call
        /// site shows the other entry without any error.
        /// </summary>
        public static string SlettWithS {
            get {
                return ResourceManager.GetString("SlettWithS", resourceCulture);
            }
        }
        
        public static string SlettWithT {
            get {
                return ResourceManager.GetString("SlettWithT", resourceCulture);
            }
        }
        
        /// <summary>
        /// Sluttdato and Sluttede are unrelated keys that share a stem. Each getter reads only its
        /// own.
        /// </summary>
        public static string Sluttdato {
            get {
                return ResourceManager.GetString("Sluttdato", resourceCulture);
            }
        }
        
        public static string Sluttede {
            get {
                return ResourceManager.GetString("Sluttede", resourceCulture);
            }
        }
        
        public static string SnittPrUke {
            get {
                return ResourceManager.GetString("SnittPrUke", resourceCulture);
            }
        }
        
        /// <summary>
        /// SocialSecurityNr and SocialSecurityNumber are two different keys, not aliases. Callers
        /// get whichever text the chosen entry holds, and the two may differ.
        /// </summary>
        public static string SocialSecurityNr {
            get {
                return ResourceManager.GetString("SocialSecurityNr", resourceCulture);
            }
        }
        
        public static string SocialSecurityNumber {
            get {
                return ResourceManager.GetString("SocialSecurityNumber", resourceCulture);
            }
        }
        
        public static string SoleCustody {
            get {
                return ResourceManager.GetString("SoleCustody", resourceCulture);
            }
        }
        
        /// <summary>
        /// SomeActionsFailed is returned as stored. Nothing here adds a count or a list of actions
        /// to it.
        /// </summary>
        public static string SomeActionsFailed {
            get {
                return ResourceManager.GetString("SomeActionsFailed", resourceCulture);
            }
        }
        
        public static string SomePositionsMissingSkills {
            get {
                return ResourceManager.GetString("SomePositionsMissingSkills", resourceCulture);
            }
        }
        
        /// <summary>
        /// SortedAscending and SortedDescending are looked up independently. A caller toggling
        /// between them performs a fresh lookup on each switch.
        /// </summary>
        public static string SortedAscending {
            get {
                return ResourceManager.GetString("SortedAscending", resourceCulture);
            }
        }
        
        public static string SortedBy {
            get {
                return ResourceManager.GetString("SortedBy", resourceCulture);
            }
        }
        
        public static string SortedDescending {
            get {
                return ResourceManager.GetString("SortedDescending", resourceCulture);
            }
        }
        
        public static string SortingType {
            get {
                return ResourceManager.GetString("SortingType", resourceCulture);
            }
        }
        
        /// <summary>
        /// Every key in the SSBReport group begins with the same capitalized prefix. The literals
        /// are passed exactly as written, so the casing of that prefix is part of each key.
        /// </summary>
        public static string SSBReportAbsence13 {
            get {
                return ResourceManager.GetString("SSBReportAbsence13", resourceCulture);
            }
        }
        
        public static string SSBReportHeader {
            get {
                return ResourceManager.GetString("SSBReportHeader", resourceCulture);
            }
        }
        
        public static string SSBReportMen {
            get {
                return ResourceManager.GetString("SSBReportMen", resourceCulture);
            }
        }
        
        public static string SSBReportNoDays {
            get {
                return ResourceManager.GetString("SSBReportNoDays", resourceCulture);
            }
        }
        
        public static string SSBReportNoDaysCalc {
            get {
                return ResourceManager.GetString("SSBReportNoDaysCalc", resourceCulture);
            }
        }
        
        public static string SSBReportNoEmployeesAbsent {
            get {
                return ResourceManager.GetString("SSBReportNoEmployeesAbsent", resourceCulture);
            }
        }
        
        public static string SSBReportNoOccurrences {
            get {
                return ResourceManager.GetString("SSBReportNoOccurrences", resourceCulture);
            }
        }
        
        public static string SSBReportQuarter {
            get {
                return ResourceManager.GetString("SSBReportQuarter", resourceCulture);
            }
        }
        
        /// <summary>
        /// SSBReportSelectionButtonText, SSBReportSelectionCurrentYear and
        /// SSBReportSelectionDisplayFields share a longer prefix. Each is still a separate entry
        /// with no grouping in the lookup.
        /// </summary>
        public static string SSBReportSelectionButtonText {
            get {
                return ResourceManager.GetString("SSBReportSelectionButtonText", resourceCulture);
            }
        }
        
        public static string SSBReportSelectionCurrentYear {
            get {
                return ResourceManager.GetString("SSBReportSelectionCurrentYear", resourceCulture);
            }
        }
        
        public static string SSBReportSelectionDisplayFields {
            get {
                return ResourceManager.GetString("SSBReportSelectionDisplayFields", resourceCulture);
            }
        }
        
        public static string SSBReportTotal {
            get {
                return ResourceManager.GetString("SSBReportTotal", resourceCulture);
            }
        }
        
        public static string SSBReportWomen {
            get {
                return ResourceManager.GetString("SSBReportWomen", resourceCulture);
            }
        }
        
        /// <summary>
        /// SSRSReports and the SSBReport keys above differ by one letter in the prefix. They are
        /// separate entries.
        /// </summary>
        public static string SSRSReports {
            get {
                return ResourceManager.GetString("SSRSReports", resourceCulture);
            }
        }
        
        public static string StandardBreak {
            get {
                return ResourceManager.GetString("StandardBreak", resourceCulture);
            }
        }
        
        public static string StandardHoursTransferTo {
            get {
                return ResourceManager.GetString("StandardHoursTransferTo", resourceCulture);
            }
        }
        
        public static string StandardValue {
            get {
                return ResourceManager.GetString("StandardValue", resourceCulture);
            }
        }
        
        /// <summary>
        /// A long key like this is still a single literal lookup. Its full name, not a shortened
        /// form, must exist as the entry.
        /// </summary>
        public static string StandardVerdiForMaksimumAntallDagerSom {
            get {
                return ResourceManager.GetString("StandardVerdiForMaksimumAntallDagerSom", resourceCulture);
            }
        }
        
        /// <summary>
        /// StartDate and Startdato are different keys, so either can be changed without affecting
        /// the other.
        /// </summary>
        public static string StartDate {
            get {
                return ResourceManager.GetString("StartDate", resourceCulture);
            }
        }
        
        public static string StartDateInCycle {
            get {
                return ResourceManager.GetString("StartDateInCycle", resourceCulture);
            }
        }
        
        public static string StartDateSummertime {
            get {
                return ResourceManager.GetString("StartDateSummertime", resourceCulture);
            }
        }
        
        public static string Startdato {
            get {
                return ResourceManager.GetString("Startdato", resourceCulture);
            }
        }
        
        public static string StartDay {
            get {
                return ResourceManager.GetString("StartDay", resourceCulture);
            }
        }
        
        public static string StartedSavingData {
            get {
                return ResourceManager.GetString("StartedSavingData", resourceCulture);
            }
        }
        
        public static string StartEndTime {
            get {
                return ResourceManager.GetString("StartEndTime", resourceCulture);
            }
        }
        
        public static string StartIncident {
            get {
                return ResourceManager.GetString("StartIncident", resourceCulture);
            }
        }
        
        public static string StartPage {
            get {
                return ResourceManager.GetString("StartPage", resourceCulture);
            }
        }
        
        public static string Starts {
            get {
                return ResourceManager.GetString("Starts", resourceCulture);
            }
        }
        
        /// <summary>
        /// StartsFromPreviousDay and StartsOnPreviousDay are distinct entries differing in one
        /// word. Each getter reads only its own.
        /// </summary>
        public static string StartsFromPreviousDay {
            get {
                return ResourceManager.GetString("StartsFromPreviousDay", resourceCulture);
            }
        }
        
        public static string StartsOnPreviousDay {
            get {
                return ResourceManager.GetString("StartsOnPreviousDay", resourceCulture);
            }
        }
        
        public static string StartStream {
            get {
                return ResourceManager.GetString("StartStream", resourceCulture);
            }
        }
        
        public static string StartTime {
            get {
                return ResourceManager.GetString("StartTime", resourceCulture);
            }
        }
        
        /// <summary>
        /// StartTimeIsRequired is fetched like any other entry. The getter performs no validation
        /// itself and only supplies the text.
        /// </summary>
        public static string StartTimeIsRequired {
            get {
                return ResourceManager.GetString("StartTimeIsRequired", resourceCulture);
            }
        }
        
        /// <summary>
        /// StartupTime and StartUpTimeFromTerminal differ in the casing of Up as well as in length.
        /// Each literal keeps the casing of its own property.
        /// </summary>
        public static string StartupTime {
            get {
                return ResourceManager.GetString("StartupTime", resourceCulture);
            }
        }
        
        public static string StartUpTimeFromTerminal {
            get {
                return ResourceManager.GetString("StartUpTimeFromTerminal", resourceCulture);
            }
        }
        
        public static string StartWeekInCycle {
            get {
                return ResourceManager.GetString("StartWeekInCycle", resourceCulture);
            }
        }
        
        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        public static string StatusDate {
            get {
                return ResourceManager.GetString("StatusDate", resourceCulture);
            }
        }
        
        /// <summary>
        /// StatusJobStarted, StatusLastUpdated and StatusMessage sit next to each other only by
        /// name order. There is no shared state between them.
        /// </summary>
        public static string StatusJobStarted {
            get {
                return ResourceManager.GetString("StatusJobStarted", resourceCulture);
            }
        }
        
        public static string StatusLastUpdated {
            get {
                return ResourceManager.GetString("StatusLastUpdated", resourceCulture);
            }
        }
        
        public static string StatusMessage {
            get {
                return ResourceManager.GetString("StatusMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Property name and key both start lowercase here, unlike the neighbouring Status entries.
        /// C# member names are case-sensitive, so callers must write statusNotRunning exactly, and
        /// the literal keeps the same casing for the lookup.
        /// </summary>
        public static string statusNotRunning {
            get {
                return ResourceManager.GetString("statusNotRunning", resourceCulture);
            }
        }
        
        public static string StatusOverview {
            get {
                return ResourceManager.GetString("StatusOverview", resourceCulture);
            }
        }
        
        /// <summary>
        /// StatusRegisteredIn and StatusRegisteredOut form a pair of independent keys. A caller
        /// picking the text by state does its own selection.
        /// </summary>
        public static string StatusRegisteredIn {
            get {
                return ResourceManager.GetString("StatusRegisteredIn", resourceCulture);
            }
        }
        
        public static string StatusRegisteredOut {
            get {
                return ResourceManager.GetString("StatusRegisteredOut", resourceCulture);
            }
        }
        
        public static string StatusRunning {
            get {
                return ResourceManager.GetString("StatusRunning", resourceCulture);
            }
        }
        
        public static string StatutoryLeave {
            get {
                return ResourceManager.GetString("StatutoryLeave", resourceCulture);
            }
        }
        
        /// <summary>
        /// Callers must use this member name exactly as written. Any other spelling at a call site
        /// fails to compile rather than falling back to another text.
        /// </summary>
        public static string stausDataCollectionService {
            get {
                return ResourceManager.GetString("stausDataCollectionService", resourceCulture);
            }
        }
        
        public static string Step {
            get {
                return ResourceManager.GetString("Step", resourceCulture);
            }
        }
        
        /// <summary>
        /// The StillingsType keys below differ only by suffix. The suffix is part of each literal
        /// and selects a separate entry.
        /// </summary>
        public static string StillingsType {
            get {
                return ResourceManager.GetString("StillingsType", resourceCulture);
            }
        }
        
        public static string StillingsTypeNavnErAlleredeIBruk {
            get {
                return ResourceManager.GetString("StillingsTypeNavnErAlleredeIBruk", resourceCulture);
            }
        }
        
        public static string StillingsTypeNr {
            get {
                return ResourceManager.GetString("StillingsTypeNr", resourceCulture);
            }
        }
        
        /// <summary>
        /// StillingsTypeNummerErAlleredeIBruk and StillingsTypeNavnErAlleredeIBruk are separate
        /// entries. Neither getter checks anything; each only returns text.
        /// </summary>
        public static string StillingsTypeNummerErAlleredeIBruk {
            get {
                return ResourceManager.GetString("StillingsTypeNummerErAlleredeIBruk", resourceCulture);
            }
        }
        
        public static string StillingsTypeNummerKanIkkeSlette {
            get {
                return ResourceManager.GetString("StillingsTypeNummerKanIkkeSlette", resourceCulture);
            }
        }
        
        public static string StopStream {
            get {
                return ResourceManager.GetString("StopStream", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is used as it stands. The literal and its entry must keep the same spelling for
        /// the lookup to match.
        /// </summary>
        public static string StramStausStatistics {
            get {
                return ResourceManager.GetString("StramStausStatistics", resourceCulture);
            }
        }
        
        public static string StreamNr {
            get {
                return ResourceManager.GetString("StreamNr", resourceCulture);
            }
        }
        
        public static string Stroket {
            get {
                return ResourceManager.GetString("Stroket", resourceCulture);
            }
        }
        
        /// <summary>
        /// SubGroup and SubGroups capitalize the G, while SubgroupName and SubgroupsIn do not. Each
        /// literal matches its own property, so casing has to be kept per key when adding related
        /// entries.
        /// </summary>
        public static string SubGroup {
            get {
                return ResourceManager.GetString("SubGroup", resourceCulture);
            }
        }
        
        public static string SubgroupName {
            get {
                return ResourceManager.GetString("SubgroupName", resourceCulture);
            }
        }
        
        public static string SubGroups {
            get {
                return ResourceManager.GetString("SubGroups", resourceCulture);
            }
        }
        
        public static string SubgroupsIn {
            get {
                return ResourceManager.GetString("SubgroupsIn", resourceCulture);
            }
        }
        
        public static string Subject {
            get {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }
        
        public static string SubmitDay {
            get {
                return ResourceManager.GetString("SubmitDay", resourceCulture);
            }
        }
        
        public static string SubstitutedBy {
            get {
                return ResourceManager.GetString("SubstitutedBy", resourceCulture);
            }
        }
        
        public static string Substitutes {
            get {
                return ResourceManager.GetString("Substitutes", resourceCulture);
            }
        }
        
        /// <summary>
        /// SubstitutesOnShift and Substitutes are two separate entries. Reading one does not load
        /// or affect the other.
        /// </summary>
        public static string SubstitutesOnShift {
            get {
                return ResourceManager.GetString("SubstitutesOnShift", resourceCulture);
            }
        }
        
        public static string SubstitutionsAvailable {
            get {
                return ResourceManager.GetString("SubstitutionsAvailable", resourceCulture);
            }
        }
        
        public static string SubstitutionSelection {
            get {
                return ResourceManager.GetString("SubstitutionSelection", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter returns this validation text without applying it. Any check it describes
        /// happens elsewhere.
        /// </summary>
        public static string SubStringFormatValidation {
            get {
                return ResourceManager.GetString("SubStringFormatValidation", resourceCulture);
            }
        }
        
        public static string SuccessfullyCopiedToClipboard {
            get {
                return ResourceManager.GetString("SuccessfullyCopiedToClipboard", resourceCulture);
            }
        }
        
        /// <summary>
        /// SuccessfullyDisabledTwoFactorAuth and SuccessfullyEnabledTwoFactorAuth are independent
        /// lookups, so a caller must choose the key that matches the outcome it reports.
        /// </summary>
        public static string SuccessfullyDisabledTwoFactorAuth {
            get {
                return ResourceManager.GetString("SuccessfullyDisabledTwoFactorAuth", resourceCulture);
            }
        }
        
        public static string SuccessfullyEnabledTwoFactorAuth {
            get {
                return ResourceManager.GetString("SuccessfullyEnabledTwoFactorAuth", resourceCulture);
            }
        }
        
        public static string SuccessfullyExportedDataToApi {
            get {
                return ResourceManager.GetString("SuccessfullyExportedDataToApi", resourceCulture);
            }
        }
        
        public static string SumAbsenceAndNormalTime {
            get {
                return ResourceManager.GetString("SumAbsenceAndNormalTime", resourceCulture);
            }
        }
        
        public static string Summaries {
            get {
                return ResourceManager.GetString("Summaries", resourceCulture);
            }
        }
        
        public static string SummariesActiveSaveTemplateInfo {
            get {
                return ResourceManager.GetString("SummariesActiveSaveTemplateInfo", resourceCulture);
            }
        }
        
        public static string Summary {
            get {
                return ResourceManager.GetString("Summary", resourceCulture);
            }
        }
        
        /// <summary>
        /// SummaryForApprovingPeriod and SummaryForUnApprovingPeriod differ only by the Un prefix.
        /// A swapped key at a call site returns the other text silently.
        /// </summary>
        public static string SummaryForApprovingPeriod {
            get {
                return ResourceManager.GetString("SummaryForApprovingPeriod", resourceCulture);
            }
        }
        
        public static string SummaryForUnApprovingPeriod {
            get {
                return ResourceManager.GetString("SummaryForUnApprovingPeriod", resourceCulture);
            }
        }
        
        public static string SummaryNameMustBeUnique {
            get {
                return ResourceManager.GetString("SummaryNameMustBeUnique", resourceCulture);
            }
        }
        
        public static string SummaryOfResultsWithIssues {
            get {
                return ResourceManager.GetString("SummaryOfResultsWithIssues", resourceCulture);
            }
        }
        
        public static string SummaryOptions {
            get {
                return ResourceManager.GetString("SummaryOptions", resourceCulture);
            }
        }
        
        public static string SummaryOptionsInfo {
            get {
                return ResourceManager.GetString("SummaryOptionsInfo", resourceCulture);
            }
        }
        
        /// <summary>
        /// SummerCycle and the three SummerCycleDay keys after it are separate entries, each
        /// resolved on its own access.
        /// </summary>
        public static string SummerCycle {
            get {
                return ResourceManager.GetString("SummerCycle", resourceCulture);
            }
        }
        
        public static string SummerCycleDayCreated {
            get {
                return ResourceManager.GetString("SummerCycleDayCreated", resourceCulture);
            }
        }
        
        public static string SummerCycleDayDeleted {
            get {
                return ResourceManager.GetString("SummerCycleDayDeleted", resourceCulture);
            }
        }
        
        public static string SummerCycleDayUpdated {
            get {
                return ResourceManager.GetString("SummerCycleDayUpdated", resourceCulture);
            }
        }
        
        public static string SummerWintertime {
            get {
                return ResourceManager.GetString("SummerWintertime", resourceCulture);
            }
        }
        
        public static string SumType {
            get {
                return ResourceManager.GetString("SumType", resourceCulture);
            }
        }
        
        /// <summary>
        /// Sunday and SundayShort are separate keys. Any short form comes from its own entry, not
        /// from trimming the full text.
        /// </summary>
        public static string Sunday {
            get {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }
        
        public static string SundayShort {
            get {
                return ResourceManager.GetString("SundayShort", resourceCulture);
            }
        }
        
        public static string Support {
            get {
                return ResourceManager.GetString("Support", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Swe-prefixed keys here are spread out by name order, not kept together. Each one is
        /// an independent entry.
        /// </summary>
        public static string SweDaysBeforeDoctorNotice {
            get {
                return ResourceManager.GetString("SweDaysBeforeDoctorNotice", resourceCulture);
            }
        }
        
        public static string Swedish {
            get {
                return ResourceManager.GetString("Swedish", resourceCulture);
            }
        }
        
        public static string SwedishSchemaExportName {
            get {
                return ResourceManager.GetString("SwedishSchemaExportName", resourceCulture);
            }
        }
        
        /// <summary>
        /// SweOvertimeAvailableHours and SweOvertimeHoursLimit are distinct keys. The getters hold
        /// no numbers, only the text stored under each name.
        /// </summary>
        public static string SweOvertimeAvailableHours {
            get {
                return ResourceManager.GetString("SweOvertimeAvailableHours", resourceCulture);
            }
        }
        
        public static string SweOvertimeHoursLimit {
            get {
                return ResourceManager.GetString("SweOvertimeHoursLimit", resourceCulture);
            }
        }
        
        public static string SweWorkingDaysPerWeek {
            get {
                return ResourceManager.GetString("SweWorkingDaysPerWeek", resourceCulture);
            }
        }
        
        public static string SwitchOffFlexitime {
            get {
                return ResourceManager.GetString("SwitchOffFlexitime", resourceCulture);
            }
        }
        
        public static string SykeFravaersStatistikkTilSSB {
            get {
                return ResourceManager.GetString("SykeFravaersStatistikkTilSSB", resourceCulture);
            }
        }
        
        public static string SymbolsLegend {
            get {
                return ResourceManager.GetString("SymbolsLegend", resourceCulture);
            }
        }
        
        public static string Syncing {
            get {
                return ResourceManager.GetString("Syncing", resourceCulture);
            }
        }
        
        /// <summary>
        /// SystemDefault is a text entry like the rest. The getter supplies no default value of its
        /// own.
        /// </summary>
        public static string SystemDefault {
            get {
                return ResourceManager.GetString("SystemDefault", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Systeminstillinger keys share a stem, and the longer ones add suffixes. Every suffix
        /// is part of the literal, so each yields its own entry.
        /// </summary>
        public static string Systeminstillinger {
            get {
                return ResourceManager.GetString("Systeminstillinger", resourceCulture);
            }
        }
        
        public static string SysteminstillingerFravaerskoder {
            get {
                return ResourceManager.GetString("SysteminstillingerFravaerskoder", resourceCulture);
            }
        }
        
        public static string SysteminstillingerFravaerskoderDescription {
            get {
                return ResourceManager.GetString("SysteminstillingerFravaerskoderDescription", resourceCulture);
            }
        }
        
        public static string SysteminstillingerFravaerskoderMenuText {
            get {
                return ResourceManager.GetString("SysteminstillingerFravaerskoderMenuText", resourceCulture);
            }
        }
        
        public static string SysteminstillingerFravaerskoderMidlertidigFleks {
            get {
                return ResourceManager.GetString("SysteminstillingerFravaerskoderMidlertidigFleks", resourceCulture);
            }
        }
        
        public static string SysteminstillingerFravaerskoderSkalOppdatere {
            get {
                return ResourceManager.GetString("SysteminstillingerFravaerskoderSkalOppdatere", resourceCulture);
            }
        }
        
        /// <summary>
        /// SystemsettingsChangeownerandchangeallsetups and its MenuText variant are two entries. A
        /// caller choosing the menu label must use the MenuText key.
        /// </summary>
        public static string SystemsettingsChangeownerandchangeallsetups {
            get {
                return ResourceManager.GetString("SystemsettingsChangeownerandchangeallsetups", resourceCulture);
            }
        }
        
        public static string SystemsettingsChangeownerandchangeallsetupsMenuText {
            get {
                return ResourceManager.GetString("SystemsettingsChangeownerandchangeallsetupsMenuText", resourceCulture);
            }
        }
        
        public static string Table {
            get {
                return ResourceManager.GetString("Table", resourceCulture);
            }
        }
        
        /// <summary>
        /// TableOrderKey and TableOrderType name separate entries. The getters return text only and
        /// hold no ordering data.
        /// </summary>
        public static string TableOrderKey {
            get {
                return ResourceManager.GetString("TableOrderKey", resourceCulture);
            }
        }
        
        public static string TableOrderType {
            get {
                return ResourceManager.GetString("TableOrderType", resourceCulture);
            }
        }
        
        public static string TableSettings {
            get {
                return ResourceManager.GetString("TableSettings", resourceCulture);
            }
        }
        
        public static string TagsForSelectedItems {
            get {
                return ResourceManager.GetString("TagsForSelectedItems", resourceCulture);
            }
        }
        
        public static string Target {
            get {
                return ResourceManager.GetString("Target", resourceCulture);
            }
        }
        
        public static string TargetFilters {
            get {
                return ResourceManager.GetString("TargetFilters", resourceCulture);
            }
        }
        
        /// <summary>
        /// Within WinTid, an unqualified Task used as an expression binds to this string property
        /// rather than to any type of that name.
        /// </summary>
        public static string Task {
            get {
                return ResourceManager.GetString("Task", resourceCulture);
            }
        }
        
        public static string Tasks {
            get {
                return ResourceManager.GetString("Tasks", resourceCulture);
            }
        }
        
        public static string Teal {
            get {
                return ResourceManager.GetString("Teal", resourceCulture);
            }
        }
        
        public static string TeamConnection {
            get {
                return ResourceManager.GetString("TeamConnection", resourceCulture);
            }
        }
        
        /// <summary>
        /// The TeamKnytning keys form a long family sharing a prefix. Each is resolved with its own
        /// call, so every entry must exist under its exact name.
        /// </summary>
        public static string TeamKnytningAnsvarlig {
            get {
                return ResourceManager.GetString("TeamKnytningAnsvarlig", resourceCulture);
            }
        }
        
        public static string TeamKnytningFraKl {
            get {
                return ResourceManager.GetString("TeamKnytningFraKl", resourceCulture);
            }
        }
        
        public static string TeamKnytningOppSettForKobling {
            get {
                return ResourceManager.GetString("TeamKnytningOppSettForKobling", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsess {
            get {
                return ResourceManager.GetString("TeamKnytningProsess", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserBrukSyklusenFremTil {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserBrukSyklusenFremTil", resourceCulture);
            }
        }
        
        /// <summary>
        /// The literal is passed exactly as written. Its stored entry must carry the same spelling
        /// for this getter to return it.
        /// </summary>
        public static string TeamKnytningProsesserDafinisjonAvSkift {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserDafinisjonAvSkift", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserDagnr1Isyklus {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserDagnr1Isyklus", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserKobletmotTeam {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserKobletmotTeam", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserKopier {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserKopier", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserKopieringAvVisteKoblinger {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserKopieringAvVisteKoblinger", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserVelgEnProsess {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserVelgEnProsess", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserVelgEtSkift {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserVelgEtSkift", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserVelgEtTeam {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserVelgEtTeam", resourceCulture);
            }
        }
        
        /// <summary>
        /// TeamKnytningProsesserVisAlleProsesser, VisAlleSkift and VisAlleTeam differ only in their
        /// final word, and each final word selects a separate entry.
        /// </summary>
        public static string TeamKnytningProsesserVisAlleProsesser {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserVisAlleProsesser", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserVisAlleSkift {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserVisAlleSkift", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsesserVisAlleTeam {
            get {
                return ResourceManager.GetString("TeamKnytningProsesserVisAlleTeam", resourceCulture);
            }
        }
        
        public static string TeamKnytningProsessOppsett {
            get {
                return ResourceManager.GetString("TeamKnytningProsessOppsett", resourceCulture);
            }
        }
        
        public static string TeamKnytningSkift {
            get {
                return ResourceManager.GetString("TeamKnytningSkift", resourceCulture);
            }
        }
        
        public static string TeamKnytningSkiftOppsett {
            get {
                return ResourceManager.GetString("TeamKnytningSkiftOppsett", resourceCulture);
            }
        }
        
        public static string TeamKnytningTeam {
            get {
                return ResourceManager.GetString("TeamKnytningTeam", resourceCulture);
            }
        }
        
        public static string TeamKnytningTeamOppsett {
            get {
                return ResourceManager.GetString("TeamKnytningTeamOppsett", resourceCulture);
            }
        }
        
        public static string TeamKnytningTilKl {
            get {
                return ResourceManager.GetString("TeamKnytningTilKl", resourceCulture);
            }
        }
        
        public static string TeamKnytningVelgEnAnsvarlig {
            get {
                return ResourceManager.GetString("TeamKnytningVelgEnAnsvarlig", resourceCulture);
            }
        }
        
        public static string TeamSetupId {
            get {
                return ResourceManager.GetString("TeamSetupId", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is used as written, and the entry it names must match it character for
        /// character.
        /// </summary>
        public static string TelefonstoetteOppsettMenuText {
            get {
                return ResourceManager.GetString("TelefonstoetteOppsettMenuText", resourceCulture);
            }
        }
        
        public static string TelephoneCodesDefinition {
            get {
                return ResourceManager.GetString("TelephoneCodesDefinition", resourceCulture);
            }
        }
        
        public static string TemplateHasNothingToRollOut {
            get {
                return ResourceManager.GetString("TemplateHasNothingToRollOut", resourceCulture);
            }
        }
        
        public static string TemplateList {
            get {
                return ResourceManager.GetString("TemplateList", resourceCulture);
            }
        }
        
        public static string TemporarilyDisable {
            get {
                return ResourceManager.GetString("TemporarilyDisable", resourceCulture);
            }
        }
        
        /// <summary>
        /// TemporaryWEASetup is used as it stands. The casing of its letters is part of the key.
        /// </summary>
        public static string TemporaryWEASetup {
            get {
                return ResourceManager.GetString("TemporaryWEASetup", resourceCulture);
            }
        }
        
        public static string TerminalAddress {
            get {
                return ResourceManager.GetString("TerminalAddress", resourceCulture);
            }
        }
        
        /// <summary>
        /// TerminalBalanceTexts and TerminalBalanceTextsMenuText are two entries, one without and
        /// one with the MenuText suffix, following the same pairing as other MenuText keys here.
        /// </summary>
        public static string TerminalBalanceTexts {
            get {
                return ResourceManager.GetString("TerminalBalanceTexts", resourceCulture);
            }
        }
        
        public static string TerminalBalanceTextsMenuText {
            get {
                return ResourceManager.GetString("TerminalBalanceTextsMenuText", resourceCulture);
            }
        }
        
        public static string TerminalLocation {
            get {
                return ResourceManager.GetString("TerminalLocation", resourceCulture);
            }
        }
        
        /// <summary>
        /// terminals starts lowercase in both the property name and the key. Callers must match
        /// that casing exactly.
        /// </summary>
        public static string terminals {
            get {
                return ResourceManager.GetString("terminals", resourceCulture);
            }
        }
        
        /// <summary>
        /// TerminalTitle behaves like every getter above it: a fresh lookup with the current
        /// resourceCulture, returned without change.
        /// </summary>
        public static string TerminalTitle {
            get {
                return ResourceManager.GetString("TerminalTitle", resourceCulture);
            }
        }
    }
}
