/*
 * Exposes a run of localized text entries as static read-only string properties on the partial
 * class WinTid, one property per resource key. Every getter makes a fresh call to
 * Resources.WinTid.ResourceManager.GetString, passing a key literal spelled exactly like its own
 * property name together with the shared static field resourceCulture. Nothing is cached here, so
 * each read reflects whatever culture resourceCulture holds at that moment. The properties only
 * read ResourceManager and resourceCulture and never change them. Callers receive the raw stored
 * text, with no formatting, trimming or substitution applied.
 */
namespace Calmeria.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class WinTid {

        /// <summary>
        /// Looks up the entry stored under ProjectedHoursThisWeek. The literal must match the
        /// resource name exactly, because ResourceManager compares keys case-sensitively unless its
        /// IgnoreCase flag is set.
        /// </summary>
        public static string ProjectedHoursThisWeek {
            get {
                // Resources.WinTid is qualified from inside the Calmeria.Resources namespace. With
                // no nearer Resources name in scope it refers to this same partial class, so the
                // lookup goes through the class's static ResourceManager.
                return Resources.WinTid.ResourceManager.GetString("ProjectedHoursThisWeek", resourceCulture);
            }
        }

        /// <summary>
        /// Reads the text for ProjectHasInvoice. With the standard ResourceManager, a key missing
        /// from resourceCulture and every fallback culture makes GetString return null rather than
        /// throw, so callers would get null here.
        /// </summary>
        public static string ProjectHasInvoice {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProjectHasInvoice", resourceCulture);
            }
        }

        /// <summary>
        /// The key and the property name are the same string, ProjectHourReportShowPfields.
        /// Renaming only the property leaves the lookup working, while editing only the literal
        /// breaks the link to the stored text.
        /// </summary>
        public static string ProjectHourReportShowPfields {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProjectHourReportShowPfields", resourceCulture);
            }
        }

        /// <summary>
        /// Each access repeats the lookup. Two reads of ProjectName can therefore return text in
        /// two different languages if resourceCulture changes between them.
        /// </summary>
        public static string ProjectName {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProjectName", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the stored ProjectNumber text exactly as GetString yields it. No trimming,
        /// formatting or null replacement happens in this getter.
        /// </summary>
        public static string ProjectNumber {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProjectNumber", resourceCulture);
            }
        }

        /// <summary>
        /// ProjectSetup and ProjectSetupId below are separate keys. A value stored under one of
        /// them is never returned for the other, since lookup matches the whole key.
        /// </summary>
        public static string ProjectSetup {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProjectSetup", resourceCulture);
            }
        }

        public static string ProjectSetupId {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProjectSetupId", resourceCulture);
            }
        }

        /// <summary>
        /// Paired with ProjectWeekUnApproval below. The two keys differ only by the Un prefix and
        /// each has its own entry, so every culture needs a translation for both.
        /// </summary>
        public static string ProjectWeekApproval {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProjectWeekApproval", resourceCulture);
            }
        }

        /// <summary>
        /// The literal keeps the capital A in UnApproval. A resource stored with a lowercase a
        /// would not be found by a case-sensitive lookup.
        /// </summary>
        public static string ProjectWeekUnApproval {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProjectWeekUnApproval", resourceCulture);
            }
        }

        /// <summary>
        /// Keys in this run mix languages as they stand. The lookup treats ProsjektJobb purely as
        /// an identifier, so its spelling must stay identical to the resource entry's name.
        /// </summary>
        public static string ProsjektJobb {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProsjektJobb", resourceCulture);
            }
        }

        /// <summary>
        /// Read with a single call like the shorter keys. The whole literal is matched, so dropping
        /// or changing any character would make the lookup miss.
        /// </summary>
        public static string ProsjektOppsettKanGodkjenneFoerFordelt {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProsjektOppsettKanGodkjenneFoerFordelt", resourceCulture);
            }
        }

        public static string ProsjektProduksjon {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProsjektProduksjon", resourceCulture);
            }
        }

        /// <summary>
        /// Distinct from Prosjekt_ProsjektStatus further down. The missing underscore and the
        /// lowercase s make the two keys independent entries with separate stored text.
        /// </summary>
        public static string Prosjektstatus {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjektstatus", resourceCulture);
            }
        }

        /// <summary>
        /// The Prosjekt_ prefix is part of the key itself, not a separator the code interprets. The
        /// full literal is passed unchanged to GetString.
        /// </summary>
        public static string Prosjekt_AnsattTimerPrProsjekt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_AnsattTimerPrProsjekt", resourceCulture);
            }
        }

        /// <summary>
        /// Only supplies text. The getter shows no prompt and asks for no confirmation; displaying
        /// the text and acting on the answer is left to the caller.
        /// </summary>
        public static string Prosjekt_ConfirmCreateNewJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_ConfirmCreateNewJob", resourceCulture);
            }
        }

        public static string Prosjekt_CreateJobFromSearchCriteria {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_CreateJobFromSearchCriteria", resourceCulture);
            }
        }

        /// <summary>
        /// Like every Prosjekt_ key here, this is looked up by its full name. Nothing groups the
        /// Prosjekt_ entries or loads them together.
        /// </summary>
        public static string Prosjekt_FinnIkkeAvleverte {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_FinnIkkeAvleverte", resourceCulture);
            }
        }

        public static string Prosjekt_FordeleForAndre {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_FordeleForAndre", resourceCulture);
            }
        }

        public static string Prosjekt_GaaTilFordeling {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_GaaTilFordeling", resourceCulture);
            }
        }

        public static string Prosjekt_KlarteIkkeLagreSammensattJobb {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_KlarteIkkeLagreSammensattJobb", resourceCulture);
            }
        }

        public static string Prosjekt_LeggTilProsjekt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_LeggTilProsjekt", resourceCulture);
            }
        }

        /// <summary>
        /// This entry and Prosjekt_MeldingOmUavleverteUkerSpesifisert below are looked up
        /// separately. The longer key is not built by appending to the shorter one.
        /// </summary>
        public static string Prosjekt_MeldingOmUavleverteUker {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_MeldingOmUavleverteUker", resourceCulture);
            }
        }

        public static string Prosjekt_MeldingOmUavleverteUkerSpesifisert {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_MeldingOmUavleverteUkerSpesifisert", resourceCulture);
            }
        }

        public static string Prosjekt_ProsjektNivaa {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_ProsjektNivaa", resourceCulture);
            }
        }

        /// <summary>
        /// Separate from Prosjektstatus above. Changing the text of one leaves the other as it was.
        /// </summary>
        public static string Prosjekt_ProsjektStatus {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_ProsjektStatus", resourceCulture);
            }
        }

        public static string Prosjekt_SetteSammenProsjekt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_SetteSammenProsjekt", resourceCulture);
            }
        }

        public static string Prosjekt_SokEtterProsjekt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_SokEtterProsjekt", resourceCulture);
            }
        }

        public static string Prosjekt_TimerPrProsjekt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_TimerPrProsjekt", resourceCulture);
            }
        }

        public static string Prosjekt_UavleverteUker {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_UavleverteUker", resourceCulture);
            }
        }

        public static string Prosjekt_VelgProsjekt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_VelgProsjekt", resourceCulture);
            }
        }

        public static string Prosjekt_VisAnsatteProsjekt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Prosjekt_VisAnsatteProsjekt", resourceCulture);
            }
        }

        /// <summary>
        /// The key is exactly ProvidedCodeDoesntExist, with no apostrophe. The wording shown to
        /// users comes only from the stored value.
        /// </summary>
        public static string ProvidedCodeDoesntExist {
            get {
                return Resources.WinTid.ResourceManager.GetString("ProvidedCodeDoesntExist", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the localized PublicHoliday text for resourceCulture. When resourceCulture is
        /// null, ResourceManager falls back to the current UI culture.
        /// </summary>
        public static string PublicHoliday {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublicHoliday", resourceCulture);
            }
        }

        /// <summary>
        /// Publish is the shortest of the Publish keys. Exact matching means it never returns text
        /// stored under PublishShift or any of the longer names.
        /// </summary>
        public static string Publish {
            get {
                return Resources.WinTid.ResourceManager.GetString("Publish", resourceCulture);
            }
        }

        /// <summary>
        /// PublishedShift, PublishedShiftDepartments, PublishedShiftId and PublishedShiftSkills are
        /// four separate entries, each fetched by its own GetString call.
        /// </summary>
        public static string PublishedShift {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishedShift", resourceCulture);
            }
        }

        public static string PublishedShiftDepartments {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishedShiftDepartments", resourceCulture);
            }
        }

        public static string PublishedShiftId {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishedShiftId", resourceCulture);
            }
        }

        public static string PublishedShiftSkills {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishedShiftSkills", resourceCulture);
            }
        }

        /// <summary>
        /// A plain lookup of PublishExtraShift. Reading it only fetches text and publishes nothing.
        /// </summary>
        public static string PublishExtraShift {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishExtraShift", resourceCulture);
            }
        }

        /// <summary>
        /// Gives the label text only. It does not relate the label to PublishToAll or
        /// PublishToSelection further down.
        /// </summary>
        public static string PublishRecipientMode {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishRecipientMode", resourceCulture);
            }
        }

        /// <summary>
        /// The singular PublishShift and the plural PublishShifts below are distinct keys with
        /// their own stored text.
        /// </summary>
        public static string PublishShift {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishShift", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the message text alone. The conditions under which publishing is disabled are
        /// not checked here.
        /// </summary>
        public static string PublishShiftDisabledReason {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishShiftDisabledReason", resourceCulture);
            }
        }

        /// <summary>
        /// Returned unformatted. If the stored text contains placeholders, the caller must fill
        /// them in.
        /// </summary>
        public static string PublishShiftFor {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishShiftFor", resourceCulture);
            }
        }

        public static string PublishShifts {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishShifts", resourceCulture);
            }
        }

        /// <summary>
        /// PublishToAll and PublishToSelection are read independently, and neither getter depends
        /// on the other.
        /// </summary>
        public static string PublishToAll {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishToAll", resourceCulture);
            }
        }

        public static string PublishToSelection {
            get {
                return Resources.WinTid.ResourceManager.GetString("PublishToSelection", resourceCulture);
            }
        }

        /// <summary>
        /// Yields the localized word only. Nothing here maps it to an actual color value.
        /// </summary>
        public static string Purple {
            get {
                return Resources.WinTid.ResourceManager.GetString("Purple", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the label stored under PushNotificationType. The getter sends no notification
        /// and reads no notification settings.
        /// </summary>
        public static string PushNotificationType {
            get {
                return Resources.WinTid.ResourceManager.GetString("PushNotificationType", resourceCulture);
            }
        }

        /// <summary>
        /// A single key covering departments and employees. The text comes back as one string with
        /// no splitting.
        /// </summary>
        public static string QuickSearchDepartmentsEmployees {
            get {
                return Resources.WinTid.ResourceManager.GetString("QuickSearchDepartmentsEmployees", resourceCulture);
            }
        }

        /// <summary>
        /// A plain label lookup like the rest. The property carries no control or UI logic despite
        /// its name.
        /// </summary>
        public static string RadioButton {
            get {
                return Resources.WinTid.ResourceManager.GetString("RadioButton", resourceCulture);
            }
        }

        /// <summary>
        /// Keys from Rapporter_BrukteFeriedager through Rapporter_Trendrapport share a prefix. Each
        /// getter still names its full key, so no prefix lookup or grouping takes place.
        /// </summary>
        public static string Rapporter_BrukteFeriedager {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_BrukteFeriedager", resourceCulture);
            }
        }

        public static string Rapporter_FeriedagerIAar {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_FeriedagerIAar", resourceCulture);
            }
        }

        public static string Rapporter_Ferierapport {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Ferierapport", resourceCulture);
            }
        }

        public static string Rapporter_Fravaerrapport {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Fravaerrapport", resourceCulture);
            }
        }

        /// <summary>
        /// Rapporter_Gammelverdi keeps its second word in lowercase, while Rapporter_NyVerdi below
        /// capitalises it. Each literal must match its own entry exactly.
        /// </summary>
        public static string Rapporter_Gammelverdi {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Gammelverdi", resourceCulture);
            }
        }

        public static string Rapporter_Generert {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Generert", resourceCulture);
            }
        }

        public static string Rapporter_Korreksjonstype {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Korreksjonstype", resourceCulture);
            }
        }

        /// <summary>
        /// Separate from Rapporter_Gammelverdi above. The two are looked up independently, even if
        /// a report shows them side by side.
        /// </summary>
        public static string Rapporter_NyVerdi {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_NyVerdi", resourceCulture);
            }
        }

        public static string Rapporter_OpptjentFerie {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_OpptjentFerie", resourceCulture);
            }
        }

        /// <summary>
        /// This Delt variant is a separate entry from Rapporter_Registreringskorreksjonsrapport
        /// below. Neither lookup falls back to the other.
        /// </summary>
        public static string Rapporter_RegistreringskorreksjonerDelt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_RegistreringskorreksjonerDelt", resourceCulture);
            }
        }

        public static string Rapporter_Registreringskorreksjonsrapport {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Registreringskorreksjonsrapport", resourceCulture);
            }
        }

        public static string Rapporter_Resultatrapport {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Resultatrapport", resourceCulture);
            }
        }

        public static string Rapporter_Saldorapport {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Saldorapport", resourceCulture);
            }
        }

        public static string Rapporter_TilDato {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_TilDato", resourceCulture);
            }
        }

        public static string Rapporter_TilgodeFeriedager {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_TilgodeFeriedager", resourceCulture);
            }
        }

        /// <summary>
        /// Paired with Rapporter_TilleggsregistreringerDelt below. Each of the two has its own key
        /// and its own translations.
        /// </summary>
        public static string Rapporter_Tilleggsregistreringer {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Tilleggsregistreringer", resourceCulture);
            }
        }

        public static string Rapporter_TilleggsregistreringerDelt {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_TilleggsregistreringerDelt", resourceCulture);
            }
        }

        /// <summary>
        /// Closes the Rapporter_ run. Like the others, it only returns text and generates no
        /// report.
        /// </summary>
        public static string Rapporter_Trendrapport {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rapporter_Trendrapport", resourceCulture);
            }
        }

        /// <summary>
        /// ReadOnly, ReadonlyAccess and ReadOnlyInfo write the same word with different casing.
        /// Each literal must stay exactly as written to reach its entry.
        /// </summary>
        public static string ReadOnly {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReadOnly", resourceCulture);
            }
        }

        public static string ReadonlyAccess {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReadonlyAccess", resourceCulture);
            }
        }

        public static string ReadOnlyInfo {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReadOnlyInfo", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the status text only. No transfer state is read or checked by this getter.
        /// </summary>
        public static string ReadyForTransfer {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReadyForTransfer", resourceCulture);
            }
        }

        /// <summary>
        /// Reason is a separate key from ReasonForAbsence, ReasonForEdit and ReasonForOvertime
        /// below. Those longer keys are not built from it.
        /// </summary>
        public static string Reason {
            get {
                return Resources.WinTid.ResourceManager.GetString("Reason", resourceCulture);
            }
        }

        public static string ReasonForAbsence {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReasonForAbsence", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the message only. Whether a reason is actually required is decided elsewhere,
        /// not by reading this property.
        /// </summary>
        public static string ReasonForAbsenceMandatory {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReasonForAbsenceMandatory", resourceCulture);
            }
        }

        public static string ReasonForEdit {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReasonForEdit", resourceCulture);
            }
        }

        public static string ReasonForOvertime {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReasonForOvertime", resourceCulture);
            }
        }

        /// <summary>
        /// Overtime counterpart of ReasonForAbsenceMandatory, stored under its own key. Changing
        /// one translation leaves the other untouched.
        /// </summary>
        public static string ReasonForOvertimeMandatory {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReasonForOvertimeMandatory", resourceCulture);
            }
        }

        /// <summary>
        /// Recurrence, RecurrenceChangedGenerate, RecurrenceOnlyAddsOnAvailableDays and
        /// RecurrenceOptions are four independent lookups.
        /// </summary>
        public static string Recurrence {
            get {
                return Resources.WinTid.ResourceManager.GetString("Recurrence", resourceCulture);
            }
        }

        public static string RecurrenceChangedGenerate {
            get {
                return Resources.WinTid.ResourceManager.GetString("RecurrenceChangedGenerate", resourceCulture);
            }
        }

        /// <summary>
        /// The getter enforces nothing about days or recurrence. It returns whatever message text
        /// is stored under this key.
        /// </summary>
        public static string RecurrenceOnlyAddsOnAvailableDays {
            get {
                return Resources.WinTid.ResourceManager.GetString("RecurrenceOnlyAddsOnAvailableDays", resourceCulture);
            }
        }

        public static string RecurrenceOptions {
            get {
                return Resources.WinTid.ResourceManager.GetString("RecurrenceOptions", resourceCulture);
            }
        }

        /// <summary>
        /// Recurring is matched as a whole key, so it is not confused with the longer
        /// RecurringAbsence keys that follow.
        /// </summary>
        public static string Recurring {
            get {
                return Resources.WinTid.ResourceManager.GetString("Recurring", resourceCulture);
            }
        }

        /// <summary>
        /// RecurringAbsenceApprovalRemoved, RecurringAbsenceApproved and RecurringAbsenceDeclined
        /// are three separate entries, each read with one call.
        /// </summary>
        public static string RecurringAbsenceApprovalRemoved {
            get {
                return Resources.WinTid.ResourceManager.GetString("RecurringAbsenceApprovalRemoved", resourceCulture);
            }
        }

        public static string RecurringAbsenceApproved {
            get {
                return Resources.WinTid.ResourceManager.GetString("RecurringAbsenceApproved", resourceCulture);
            }
        }

        public static string RecurringAbsenceDeclined {
            get {
                return Resources.WinTid.ResourceManager.GetString("RecurringAbsenceDeclined", resourceCulture);
            }
        }

        /// <summary>
        /// WinTid here is part of the key text and is matched as a literal. It is not resolved to
        /// the class of the same name.
        /// </summary>
        public static string RecurringAbsenceHasBeenDeclinedInWinTid {
            get {
                return Resources.WinTid.ResourceManager.GetString("RecurringAbsenceHasBeenDeclinedInWinTid", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the stored text for RedoRunningOfPrograms. Reading it does not run or rerun
        /// anything.
        /// </summary>
        public static string RedoRunningOfPrograms {
            get {
                return Resources.WinTid.ResourceManager.GetString("RedoRunningOfPrograms", resourceCulture);
            }
        }

        /// <summary>
        /// Fetches the text stored under ReduceAppendixOnGivenCategory. The getter makes no
        /// reduction and reads no category.
        /// </summary>
        public static string ReduceAppendixOnGivenCategory {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReduceAppendixOnGivenCategory", resourceCulture);
            }
        }

        /// <summary>
        /// Message text only. The getter places no limit on search results.
        /// </summary>
        public static string RefineSearchQueryForMoreResults {
            get {
                return Resources.WinTid.ResourceManager.GetString("RefineSearchQueryForMoreResults", resourceCulture);
            }
        }

        /// <summary>
        /// Refresh and RefreshEmployeeTree below are separate keys. The shorter key is not used as
        /// a fallback for the longer one.
        /// </summary>
        public static string Refresh {
            get {
                return Resources.WinTid.ResourceManager.GetString("Refresh", resourceCulture);
            }
        }

        public static string RefreshEmployeeTree {
            get {
                return Resources.WinTid.ResourceManager.GetString("RefreshEmployeeTree", resourceCulture);
            }
        }

        /// <summary>
        /// RefreshInterval and RefreshIntervalInMinutes below each have their own entry.
        /// </summary>
        public static string RefreshInterval {
            get {
                return Resources.WinTid.ResourceManager.GetString("RefreshInterval", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text, not a number. No unit conversion or interval value comes from this getter.
        /// </summary>
        public static string RefreshIntervalInMinutes {
            get {
                return Resources.WinTid.ResourceManager.GetString("RefreshIntervalInMinutes", resourceCulture);
            }
        }

        /// <summary>
        /// The key Regelnavn is used exactly as spelled. GetString receives it unchanged.
        /// </summary>
        public static string Regelnavn {
            get {
                return Resources.WinTid.ResourceManager.GetString("Regelnavn", resourceCulture);
            }
        }

        /// <summary>
        /// RegisterAbsence, RegisterIn, RegisterOut and RegisterOvertime form a group separate from
        /// the Registration keys below.
        /// </summary>
        public static string RegisterAbsence {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegisterAbsence", resourceCulture);
            }
        }

        /// <summary>
        /// RegisterIn and RegisterOut differ from RegistrationIn and RegistrationOut further down.
        /// All four are distinct keys with separate stored text.
        /// </summary>
        public static string RegisterIn {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegisterIn", resourceCulture);
            }
        }

        public static string RegisterOut {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegisterOut", resourceCulture);
            }
        }

        public static string RegisterOvertime {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegisterOvertime", resourceCulture);
            }
        }

        public static string Registration {
            get {
                return Resources.WinTid.ResourceManager.GetString("Registration", resourceCulture);
            }
        }

        /// <summary>
        /// RegistrationAbsenceAllDay, RegistrationAbsenceIn and RegistrationAbsenceOut are three
        /// distinct lookups with no shared code path.
        /// </summary>
        public static string RegistrationAbsenceAllDay {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationAbsenceAllDay", resourceCulture);
            }
        }

        public static string RegistrationAbsenceIn {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationAbsenceIn", resourceCulture);
            }
        }

        public static string RegistrationAbsenceOut {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationAbsenceOut", resourceCulture);
            }
        }

        /// <summary>
        /// One of several job-related Registration keys, including ChangeJob, ContinueJob, EndJob,
        /// RestartJob, StartJob and StopJob. Each is fetched separately.
        /// </summary>
        public static string RegistrationChangeAndEndJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationChangeAndEndJob", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the text for RegistrationChangeCostCenter. Nothing in this getter reads or
        /// changes a cost center.
        /// </summary>
        public static string RegistrationChangeCostCenter {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationChangeCostCenter", resourceCulture);
            }
        }

        public static string RegistrationChangeJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationChangeJob", resourceCulture);
            }
        }

        public static string RegistrationContinueJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationContinueJob", resourceCulture);
            }
        }

        public static string RegistrationEndJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationEndJob", resourceCulture);
            }
        }

        /// <summary>
        /// The literal spells Sjema and Fantesikke as shown, unlike the next key. Each literal must
        /// stay character for character identical to its stored entry name.
        /// </summary>
        public static string RegistrationErrorSjemaFantesikkeForKalender {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationErrorSjemaFantesikkeForKalender", resourceCulture);
            }
        }

        /// <summary>
        /// A separate key from the Sjema variant above. Changing the text of one has no effect on
        /// the other.
        /// </summary>
        public static string RegistrationErrorSkjemaFantesIkke {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationErrorSkjemaFantesIkke", resourceCulture);
            }
        }

        /// <summary>
        /// RegistrationExtraOnAttendance and RegistrationExtraOnJob below are two entries looked up
        /// independently.
        /// </summary>
        public static string RegistrationExtraOnAttendance {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationExtraOnAttendance", resourceCulture);
            }
        }

        public static string RegistrationExtraOnJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationExtraOnJob", resourceCulture);
            }
        }

        public static string RegistrationIn {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationIn", resourceCulture);
            }
        }

        public static string RegistrationOut {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationOut", resourceCulture);
            }
        }

        public static string RegistrationOvertime {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationOvertime", resourceCulture);
            }
        }

        /// <summary>
        /// Returns confirmation text only. Reading it does not report whether any registration was
        /// actually received.
        /// </summary>
        public static string RegistrationReceivedOk {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationReceivedOk", resourceCulture);
            }
        }

        /// <summary>
        /// The include-in and include-out report labels are two separate entries. This one is read
        /// with the In key only.
        /// </summary>
        public static string RegistrationReportIncludeInRegistrations {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationReportIncludeInRegistrations", resourceCulture);
            }
        }

        public static string RegistrationReportIncludeOutRegistrations {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationReportIncludeOutRegistrations", resourceCulture);
            }
        }

        public static string RegistrationRestartJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationRestartJob", resourceCulture);
            }
        }

        /// <summary>
        /// The plural Registrations is a different key from Registration above. Neither lookup
        /// falls back to the other.
        /// </summary>
        public static string Registrations {
            get {
                return Resources.WinTid.ResourceManager.GetString("Registrations", resourceCulture);
            }
        }

        public static string RegistrationSaved {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationSaved", resourceCulture);
            }
        }

        /// <summary>
        /// Returns only the message text. The check for existing registrations is not done by this
        /// getter.
        /// </summary>
        public static string RegistrationsExistCantSaveAbsence {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationsExistCantSaveAbsence", resourceCulture);
            }
        }

        public static string RegistrationsManagement {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationsManagement", resourceCulture);
            }
        }

        /// <summary>
        /// The X in the key name is part of the identifier. This property returns the stored text
        /// without inserting any time, so any value must come from the caller.
        /// </summary>
        public static string RegistrationsOnNextDayLaterThanXAreNotAllowedWithSelectedScheme {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationsOnNextDayLaterThanXAreNotAllowedWithSelectedScheme", resourceCulture);
            }
        }

        /// <summary>
        /// Previous-day counterpart of the next-day key above, with its own entry. Long keys are
        /// matched as whole strings, just like short ones.
        /// </summary>
        public static string RegistrationsOnPreviousDayEarlierThanXAreNotAllowedWithSelectedScheme {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationsOnPreviousDayEarlierThanXAreNotAllowedWithSelectedScheme", resourceCulture);
            }
        }

        public static string RegistrationStartJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationStartJob", resourceCulture);
            }
        }

        public static string RegistrationStatusReport {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationStatusReport", resourceCulture);
            }
        }

        /// <summary>
        /// Distinct from RegistrationStatusReport above. The longer key is its own entry and is not
        /// composed from the shorter one.
        /// </summary>
        public static string RegistrationStatusReportLatestRegistration {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationStatusReportLatestRegistration", resourceCulture);
            }
        }

        public static string RegistrationStopJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationStopJob", resourceCulture);
            }
        }

        public static string RegistrationType {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegistrationType", resourceCulture);
            }
        }

        /// <summary>
        /// The Registrering_ prefix and the Norwegian words are all part of the key. The literal
        /// must keep this exact spelling and casing.
        /// </summary>
        public static string Registrering_IkkeLovMedStemplingIKjerneTid {
            get {
                return Resources.WinTid.ResourceManager.GetString("Registrering_IkkeLovMedStemplingIKjerneTid", resourceCulture);
            }
        }

        /// <summary>
        /// The RegStatus keys from here through RegStatusUpdateStemplingerFailed are each fetched
        /// by one GetString call. None is derived from a status value in this code.
        /// </summary>
        public static string RegStatusDateTimeErrorMissing {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegStatusDateTimeErrorMissing", resourceCulture);
            }
        }

        public static string RegStatusNotApproved {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegStatusNotApproved", resourceCulture);
            }
        }

        public static string RegStatusNotProcessed {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegStatusNotProcessed", resourceCulture);
            }
        }

        public static string RegStatusUnableToSplit {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegStatusUnableToSplit", resourceCulture);
            }
        }

        /// <summary>
        /// RegStatusUnknown and RegStatusUnknownCardNo below are separate entries, since lookup
        /// never matches a key by its prefix.
        /// </summary>
        public static string RegStatusUnknown {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegStatusUnknown", resourceCulture);
            }
        }

        public static string RegStatusUnknownCardNo {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegStatusUnknownCardNo", resourceCulture);
            }
        }

        public static string RegStatusUpdateAnsattDatoFailed {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegStatusUpdateAnsattDatoFailed", resourceCulture);
            }
        }

        public static string RegStatusUpdateStemplingerFailed {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegStatusUpdateStemplingerFailed", resourceCulture);
            }
        }

        /// <summary>
        /// RegType, RegtypeFullDayAbsence, RegTypesInMaintenance and RegtypeStartJob mix Type and
        /// type. A case-sensitive lookup treats these spellings as different keys.
        /// </summary>
        public static string RegType {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegType", resourceCulture);
            }
        }

        public static string RegtypeFullDayAbsence {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegtypeFullDayAbsence", resourceCulture);
            }
        }

        public static string RegTypesInMaintenance {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegTypesInMaintenance", resourceCulture);
            }
        }

        public static string RegtypeStartJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegtypeStartJob", resourceCulture);
            }
        }

        /// <summary>
        /// RegularOvertime and RegularWorkHours below are independent labels with separate
        /// translations.
        /// </summary>
        public static string RegularOvertime {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegularOvertime", resourceCulture);
            }
        }

        public static string RegularWorkHours {
            get {
                return Resources.WinTid.ResourceManager.GetString("RegularWorkHours", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the label stored under Rejected. It holds no status value and compares none.
        /// </summary>
        public static string Rejected {
            get {
                return Resources.WinTid.ResourceManager.GetString("Rejected", resourceCulture);
            }
        }

        public static string Remaining {
            get {
                return Resources.WinTid.ResourceManager.GetString("Remaining", resourceCulture);
            }
        }

        /// <summary>
        /// Gives text only. No remaining amount is computed here.
        /// </summary>
        public static string RemainingAfterPlanned {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemainingAfterPlanned", resourceCulture);
            }
        }

        /// <summary>
        /// Label text only. The getter stores no login state and reads none.
        /// </summary>
        public static string RememberMe {
            get {
                return Resources.WinTid.ResourceManager.GetString("RememberMe", resourceCulture);
            }
        }

        /// <summary>
        /// The getter returns the stored template unformatted. If the text has placeholders,
        /// filling in values for the X and Y named in the key falls to the caller.
        /// </summary>
        public static string ReminderAForXDeadlineOnYDate {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderAForXDeadlineOnYDate", resourceCulture);
            }
        }

        /// <summary>
        /// ReminderAfterEmail and ReminderAfterEmailSubject below are separate keys. Reading one
        /// never returns the other's text.
        /// </summary>
        public static string ReminderAfterEmail {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderAfterEmail", resourceCulture);
            }
        }

        public static string ReminderAfterEmailSubject {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderAfterEmailSubject", resourceCulture);
            }
        }

        /// <summary>
        /// Its own entry, distinct from both ReminderAfterEmail keys above.
        /// </summary>
        public static string ReminderAfterNotif {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderAfterNotif", resourceCulture);
            }
        }

        public static string ReminderBeforeDeadline {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderBeforeDeadline", resourceCulture);
            }
        }

        /// <summary>
        /// ReminderBeforeEmail and ReminderBeforeEmailSubject below are read independently, in the
        /// same way as the After pair.
        /// </summary>
        public static string ReminderBeforeEmail {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderBeforeEmail", resourceCulture);
            }
        }

        public static string ReminderBeforeEmailSubject {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderBeforeEmailSubject", resourceCulture);
            }
        }

        /// <summary>
        /// Differs from ReminderAForXDeadlineOnYDate only by the A in the key, so the two are
        /// separate entries. This one is also returned without substitution.
        /// </summary>
        public static string ReminderForXDeadlineOnYDate {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderForXDeadlineOnYDate", resourceCulture);
            }
        }

        public static string ReminderMessages {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderMessages", resourceCulture);
            }
        }

        public static string Reminders {
            get {
                return Resources.WinTid.ResourceManager.GetString("Reminders", resourceCulture);
            }
        }

        /// <summary>
        /// ReminderSelectionSendAfterDeadline, ReminderSelectionSendAfterDeadlineRepeating and
        /// ReminderSelectionSendBeforeDeadline are three separate entries. The getters do not
        /// choose between them.
        /// </summary>
        public static string ReminderSelectionSendAfterDeadline {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderSelectionSendAfterDeadline", resourceCulture);
            }
        }

        public static string ReminderSelectionSendAfterDeadlineRepeating {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderSelectionSendAfterDeadlineRepeating", resourceCulture);
            }
        }

        public static string ReminderSelectionSendBeforeDeadline {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderSelectionSendBeforeDeadline", resourceCulture);
            }
        }

        public static string RemindersOnDay {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemindersOnDay", resourceCulture);
            }
        }

        /// <summary>
        /// Returns message text only. No range or start day is compared here.
        /// </summary>
        public static string ReminderStartsAfterRange {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReminderStartsAfterRange", resourceCulture);
            }
        }

        /// <summary>
        /// Remove and RemoveAll below are distinct keys, and exact matching keeps the shorter key
        /// from picking up longer Remove entries.
        /// </summary>
        public static string Remove {
            get {
                return Resources.WinTid.ResourceManager.GetString("Remove", resourceCulture);
            }
        }

        public static string RemoveAll {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveAll", resourceCulture);
            }
        }

        /// <summary>
        /// Returns a label or message only. Reading it removes nothing.
        /// </summary>
        public static string RemoveAllDeadlinesForThisType {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveAllDeadlinesForThisType", resourceCulture);
            }
        }

        public static string RemoveApproval {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveApproval", resourceCulture);
            }
        }

        /// <summary>
        /// RemoveApprovalFromMonth, RemoveApprovalFromPeriod and RemoveApprovalFromWeek are three
        /// entries. The getter does not pick one by period length.
        /// </summary>
        public static string RemoveApprovalFromMonth {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveApprovalFromMonth", resourceCulture);
            }
        }

        public static string RemoveApprovalFromPeriod {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveApprovalFromPeriod", resourceCulture);
            }
        }

        public static string RemoveApprovalFromWeek {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveApprovalFromWeek", resourceCulture);
            }
        }

        public static string RemoveFromFavourites {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveFromFavourites", resourceCulture);
            }
        }

        public static string RemoveJob {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveJob", resourceCulture);
            }
        }

        public static string RemoveMarkedRows {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveMarkedRows", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text only. No position is touched by reading it.
        /// </summary>
        public static string RemoveSelectedPositionFromReserve {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveSelectedPositionFromReserve", resourceCulture);
            }
        }

        /// <summary>
        /// X is part of the key name, and the value comes back with no substitution.
        /// </summary>
        public static string RemoveXFromSelection {
            get {
                return Resources.WinTid.ResourceManager.GetString("RemoveXFromSelection", resourceCulture);
            }
        }

        /// <summary>
        /// Message text only. The rule that a repeating reminder needs a start day is not checked
        /// in this getter.
        /// </summary>
        public static string RepeatingReminderMustHaveStartDay {
            get {
                return Resources.WinTid.ResourceManager.GetString("RepeatingReminderMustHaveStartDay", resourceCulture);
            }
        }

        /// <summary>
        /// Another key with X and Y in its name. The text is returned as stored, so any
        /// substitution happens at the caller.
        /// </summary>
        public static string RepeatingWarningForXDeadlineOnYDate {
            get {
                return Resources.WinTid.ResourceManager.GetString("RepeatingWarningForXDeadlineOnYDate", resourceCulture);
            }
        }

        public static string RepeatingWarningStartingOnDay {
            get {
                return Resources.WinTid.ResourceManager.GetString("RepeatingWarningStartingOnDay", resourceCulture);
            }
        }

        public static string ReplaceCategory {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReplaceCategory", resourceCulture);
            }
        }

        public static string ReplaceShift {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReplaceShift", resourceCulture);
            }
        }

        public static string Replacing {
            get {
                return Resources.WinTid.ResourceManager.GetString("Replacing", resourceCulture);
            }
        }

        /// <summary>
        /// Report is one of several Report keys, along with ReportDisplayMode, ReportFormat,
        /// ReportName and ReportType. Each is a distinct lookup.
        /// </summary>
        public static string Report {
            get {
                return Resources.WinTid.ResourceManager.GetString("Report", resourceCulture);
            }
        }

        public static string ReportDisplayMode {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReportDisplayMode", resourceCulture);
            }
        }

        public static string ReportFormat {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReportFormat", resourceCulture);
            }
        }

        public static string ReportName {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReportName", resourceCulture);
            }
        }

        /// <summary>
        /// Returns text only. Whether Excel output is actually disabled is not checked in this
        /// getter.
        /// </summary>
        public static string ReportsExcelDisabled {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReportsExcelDisabled", resourceCulture);
            }
        }

        public static string ReportShowUserComment {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReportShowUserComment", resourceCulture);
            }
        }

        public static string ReportType {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReportType", resourceCulture);
            }
        }

        public static string ReportTypeNotSelected {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReportTypeNotSelected", resourceCulture);
            }
        }

        /// <summary>
        /// Only text is returned. No output format is chosen here.
        /// </summary>
        public static string ReportWillBePdf {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReportWillBePdf", resourceCulture);
            }
        }

        /// <summary>
        /// RequestAlreadyApproved and RequestNotFound below are message entries. The getters look
        /// up no request.
        /// </summary>
        public static string RequestAlreadyApproved {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestAlreadyApproved", resourceCulture);
            }
        }

        public static string RequestDate {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestDate", resourceCulture);
            }
        }

        public static string RequestedPlannedAbsence {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestedPlannedAbsence", resourceCulture);
            }
        }

        public static string RequestedShiftNotAvailable {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestedShiftNotAvailable", resourceCulture);
            }
        }

        public static string RequestedToTransfer {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestedToTransfer", resourceCulture);
            }
        }

        /// <summary>
        /// The longest key in this run is matched as a whole string. Shortening or rewording it
        /// would make the lookup miss.
        /// </summary>
        public static string RequestingVacationTransferIsNotAllowedUntilPreviousYearIsTransferred {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestingVacationTransferIsNotAllowedUntilPreviousYearIsTransferred", resourceCulture);
            }
        }

        public static string RequestNotFound {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestNotFound", resourceCulture);
            }
        }

        public static string RequestShift {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestShift", resourceCulture);
            }
        }

        public static string RequestStatus {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestStatus", resourceCulture);
            }
        }

        public static string RequestToTransferVacation {
            get {
                return Resources.WinTid.ResourceManager.GetString("RequestToTransferVacation", resourceCulture);
            }
        }

        /// <summary>
        /// Returns the label text only. Validation happens elsewhere.
        /// </summary>
        public static string Required {
            get {
                return Resources.WinTid.ResourceManager.GetString("Required", resourceCulture);
            }
        }

        public static string ResendSelectedRows {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResendSelectedRows", resourceCulture);
            }
        }

        /// <summary>
        /// Reserve and ReserveEmployees below are separate keys with separate stored text.
        /// </summary>
        public static string Reserve {
            get {
                return Resources.WinTid.ResourceManager.GetString("Reserve", resourceCulture);
            }
        }

        public static string ReserveEmployees {
            get {
                return Resources.WinTid.ResourceManager.GetString("ReserveEmployees", resourceCulture);
            }
        }

        /// <summary>
        /// Reset and ResetAnyChangesMade below are independent entries. Reading either resets
        /// nothing.
        /// </summary>
        public static string Reset {
            get {
                return Resources.WinTid.ResourceManager.GetString("Reset", resourceCulture);
            }
        }

        public static string ResetAnyChangesMade {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResetAnyChangesMade", resourceCulture);
            }
        }

        public static string ResetCheckingIn {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResetCheckingIn", resourceCulture);
            }
        }

        /// <summary>
        /// ResetExportResults heads a group of keys that continue with AllocatedDate,
        /// ExportCreated, ExportFinished, Resend and RetrieveForPeriod. Each has its own entry.
        /// </summary>
        public static string ResetExportResults {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResetExportResults", resourceCulture);
            }
        }

        public static string ResetExportResultsAllocatedDate {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResetExportResultsAllocatedDate", resourceCulture);
            }
        }

        public static string ResetExportResultsExportCreated {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResetExportResultsExportCreated", resourceCulture);
            }
        }

        public static string ResetExportResultsExportFinished {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResetExportResultsExportFinished", resourceCulture);
            }
        }

        public static string ResetExportResultsResend {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResetExportResultsResend", resourceCulture);
            }
        }

        /// <summary>
        /// Last key in this run, looked up the same way as the rest. Its full name is passed to
        /// GetString with resourceCulture.
        /// </summary>
        public static string ResetExportResultsRetrieveForPeriod {
            get {
                return Resources.WinTid.ResourceManager.GetString("ResetExportResultsRetrieveForPeriod", resourceCulture);
            }
        }
    }
}
