namespace Calmeria.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class WinTid {

        public static string WinTidFM_MinTid_Fravaer_HistoriskFravaer {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Fravaer_HistoriskFravaer", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_Fravaer_KlarteIkkeHenteFravaer {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Fravaer_KlarteIkkeHenteFravaer", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_Fravaer_KlarteIkkeLagrePlanlagtFravaer {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Fravaer_KlarteIkkeLagrePlanlagtFravaer", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_Fravaer_KlarteIkkeSlettePlanlagtFravaer {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Fravaer_KlarteIkkeSlettePlanlagtFravaer", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_Fravaer_OverlappendeFravaer {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Fravaer_OverlappendeFravaer", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_EndrePassordFeilet {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_EndrePassordFeilet", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_GammeltPassordErFeil {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_GammeltPassordErFeil", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_GammeltPassordObligatorisk {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_GammeltPassordObligatorisk", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_GammeltPassordUgyldigTegn {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_GammeltPassordUgyldigTegn", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_GjentaPasswordObligatorisk {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_GjentaPasswordObligatorisk", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_NyttOgBekreftPassordErIkkeLike {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_NyttOgBekreftPassordErIkkeLike", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_NyttPassordObligatorisk {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_NyttPassordObligatorisk", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_NyttPassordUgyldigTegn {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_NyttPassordUgyldigTegn", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_MinSide_PassordOppfyllerIkkeBetingelser {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_MinSide_PassordOppfyllerIkkeBetingelser", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_Registrering_KlarteIkkeLagreRegistrering {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Registrering_KlarteIkkeLagreRegistrering", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_Registrering_KlarteIkkeLagreTillegg {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Registrering_KlarteIkkeLagreTillegg", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_Registrering_KlarteIkkeSletteRegistrering {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Registrering_KlarteIkkeSletteRegistrering", resourceCulture);
            }
        }
        
        public static string WinTidFM_MinTid_Registrering_KlarteIkkeValidereStatus {
            get {
                return ResourceManager.GetString("WinTidFM_MinTid_Registrering_KlarteIkkeValidereStatus", resourceCulture);
            }
        }
        
        public static string WinTidFM_Passord_ForHyppigBytte {
            get {
                return ResourceManager.GetString("WinTidFM_Passord_ForHyppigBytte", resourceCulture);
            }
        }
        
        public static string WinTidFM_Passord_ForsokPaaGjenbruk {
            get {
                return ResourceManager.GetString("WinTidFM_Passord_ForsokPaaGjenbruk", resourceCulture);
            }
        }
        
        public static string WinTidFM_Prosjekt_FeilSammensetningAvPfelter {
            get {
                return ResourceManager.GetString("WinTidFM_Prosjekt_FeilSammensetningAvPfelter", resourceCulture);
            }
        }
        
        public static string WinTidFM_Prosjekt_IkkeBeregnet {
            get {
                return ResourceManager.GetString("WinTidFM_Prosjekt_IkkeBeregnet", resourceCulture);
            }
        }
        
        public static string WinTidFM_Rapporter_KlarteIkkeViseRapport {
            get {
                return ResourceManager.GetString("WinTidFM_Rapporter_KlarteIkkeViseRapport", resourceCulture);
            }
        }
        
        public static string WinTidFM_Redigering_AbsenceCalculationFailed {
            get {
                return ResourceManager.GetString("WinTidFM_Redigering_AbsenceCalculationFailed", resourceCulture);
            }
        }
        
        public static string WinTidFM_Redigering_KlarteIkkeUtforeBeregning {
            get {
                return ResourceManager.GetString("WinTidFM_Redigering_KlarteIkkeUtforeBeregning", resourceCulture);
            }
        }
        
        public static string WinTidFM_Redigering_RegistreringMedLikStempDatoTid {
            get {
                return ResourceManager.GetString("WinTidFM_Redigering_RegistreringMedLikStempDatoTid", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_AktivSykFeilaktigInnleggingException {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_AktivSykFeilaktigInnleggingException", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_CouldNotSaveDataException {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_CouldNotSaveDataException", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_EndretFraGodkjentDatoException {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_EndretFraGodkjentDatoException", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_EndretTilGodkjentDatoException {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_EndretTilGodkjentDatoException", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeException {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeException", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeExceptionWithDate {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeExceptionWithDate", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_OverlappendeAvvikException {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_OverlappendeAvvikException", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_StemplingerFinnesException {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_StemplingerFinnesException", resourceCulture);
            }
        }
        
        public static string WinTidFM_SykFastFravaer_SykefraverAapenTilDato {
            get {
                return ResourceManager.GetString("WinTidFM_SykFastFravaer_SykefraverAapenTilDato", resourceCulture);
            }
        }
        
        public static string WinTidFM_TilbakeInformasjon {
            get {
                return ResourceManager.GetString("WinTidFM_TilbakeInformasjon", resourceCulture);
            }
        }
        
        public static string WinTidFM_Varsling {
            get {
                return ResourceManager.GetString("WinTidFM_Varsling", resourceCulture);
            }
        }
        
        public static string WinTidOffice {
            get {
                return ResourceManager.GetString("WinTidOffice", resourceCulture);
            }
        }
        
        public static string WintidofficeAccess {
            get {
                return ResourceManager.GetString("WintidofficeAccess", resourceCulture);
            }
        }
        
        public static string WintidScheduler {
            get {
                return ResourceManager.GetString("WintidScheduler", resourceCulture);
            }
        }
        
        public static string WinTidSchedulerExportToDvh {
            get {
                return ResourceManager.GetString("WinTidSchedulerExportToDvh", resourceCulture);
            }
        }
        
        public static string WintidSchedulerMenuText {
            get {
                return ResourceManager.GetString("WintidSchedulerMenuText", resourceCulture);
            }
        }
        
        public static string WintidSchedulerStatus {
            get {
                return ResourceManager.GetString("WintidSchedulerStatus", resourceCulture);
            }
        }
        
        public static string WintidSchedulerStatusForm {
            get {
                return ResourceManager.GetString("WintidSchedulerStatusForm", resourceCulture);
            }
        }
        
        public static string WintidSchedulerStatusFormMenuText {
            get {
                return ResourceManager.GetString("WintidSchedulerStatusFormMenuText", resourceCulture);
            }
        }
        
        public static string WinTidScheduler_WithinLastDaysEnd {
            get {
                return ResourceManager.GetString("WinTidScheduler_WithinLastDaysEnd", resourceCulture);
            }
        }
        
        public static string WinTidShiftPlan_AmlViolation {
            get {
                return ResourceManager.GetString("WinTidShiftPlan_AmlViolation", resourceCulture);
            }
        }
        
        public static string WintidVersion {
            get {
                return ResourceManager.GetString("WintidVersion", resourceCulture);
            }
        }
        
        public static string WinTidWarnings {
            get {
                return ResourceManager.GetString("WinTidWarnings", resourceCulture);
            }
        }
        
        public static string WinTidWarningsRaised {
            get {
                return ResourceManager.GetString("WinTidWarningsRaised", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_AtLeastOneWorkDayBetweenTreatmentDayAndSelfDeclared {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_AtLeastOneWorkDayBetweenTreatmentDayAndSelfDeclared", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterLeave {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterLeave", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterShortDurationSick {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterShortDurationSick", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterSick {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterSick", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredSuspendedUntil {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredSuspendedUntil", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredTheLast {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredTheLast", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredTheLastAlternative {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredTheLastAlternative", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredTheSecondLast {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredTheSecondLast", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredTheSecondLastAlternative {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredTheSecondLastAlternative", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredTooMany {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredTooMany", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredTooManyWithinPeriod {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredTooManyWithinPeriod", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSelfDeclaredWhileFullTimeSick {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSelfDeclaredWhileFullTimeSick", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickChildAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickChildAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickChildAfterLeave {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickChildAfterLeave", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickChildAlreadyTooManyDays {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickChildAlreadyTooManyDays", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickChildAlreadyTooManyHours {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickChildAlreadyTooManyHours", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickChildTheLastDay {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickChildTheLastDay", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickChildTheLastHour {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickChildTheLastHour", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickChildTooManyDays {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickChildTooManyDays", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickChildTooManyHours {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickChildTooManyHours", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_EmployeeSickLeaveDoctorAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_EmployeeSickLeaveDoctorAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_TreatmentDayAfterSelfDeclaredSick {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_TreatmentDayAfterSelfDeclaredSick", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_TreatmentDayBeforeSelfDeclaredSick {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_TreatmentDayBeforeSelfDeclaredSick", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredAfterLeave {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredAfterLeave", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredAfterShortDurationSick {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredAfterShortDurationSick", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredAfterSick {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredAfterSick", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredSuspendedUntil {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredSuspendedUntil", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredTheLast {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredTheLast", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredTheLastAlternative {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredTheLastAlternative", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredTheSecondLast {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredTheSecondLast", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredTheSecondLastAlternative {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredTheSecondLastAlternative", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredTooMany {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredTooMany", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredTooManyWithinPeriod {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredTooManyWithinPeriod", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSelfDeclaredWhileFullTimeSick {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSelfDeclaredWhileFullTimeSick", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickChildAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickChildAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickChildAfterLeave {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickChildAfterLeave", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickChildAlreadyTooManyDays {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickChildAlreadyTooManyDays", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickChildAlreadyTooManyHours {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickChildAlreadyTooManyHours", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickChildTheLastDay {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickChildTheLastDay", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickChildTheLastHour {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickChildTheLastHour", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickChildTooManyDays {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickChildTooManyDays", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickChildTooManyHours {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickChildTooManyHours", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCheck_UserSickLeaveDoctorAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCheck_UserSickLeaveDoctorAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceCodes_ReasonTextMandatory {
            get {
                return ResourceManager.GetString("WinTid_AbsenceCodes_ReasonTextMandatory", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceImport {
            get {
                return ResourceManager.GetString("Wintid_AbsenceImport", resourceCulture);
            }
        }
        
        public static string WinTid_AbsencePercentReport {
            get {
                return ResourceManager.GetString("WinTid_AbsencePercentReport", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules {
            get {
                return ResourceManager.GetString("Wintid_Absencerules", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_CalenderDays {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_CalenderDays", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_CannotDelete {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_CannotDelete", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_ChangeDayNrLegalValues {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_ChangeDayNrLegalValues", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_ChangeDayNumber {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_ChangeDayNumber", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_ChangingCode {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_ChangingCode", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_Code25 {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_Code25", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_Code50 {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_Code50", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_Code75 {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_Code75", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_CodeRestrictedDay {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_CodeRestrictedDay", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_ContractName {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_ContractName", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_ContractNameAlreadyExists {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_ContractNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_ContractNameMandatoryField {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_ContractNameMandatoryField", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_ContractNrAlreadyExists {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_ContractNrAlreadyExists", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_ContractNrMandatoryField {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_ContractNrMandatoryField", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_ContractNumber {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_ContractNumber", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_CountDays {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_CountDays", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_FromCode {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_FromCode", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_FromCodeNotUnique {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_FromCodeNotUnique", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_MandatoryField {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_MandatoryField", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_MaxRestrictedDays {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_MaxRestrictedDays", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_PercentageValue {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_PercentageValue", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_PercentLegalValues {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_PercentLegalValues", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_Tocode {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_Tocode", resourceCulture);
            }
        }
        
        public static string Wintid_Absencerules_VabPeriod {
            get {
                return ResourceManager.GetString("Wintid_Absencerules_VabPeriod", resourceCulture);
            }
        }
        
        public static string Wintid_AbsenceRules_WorkingDays {
            get {
                return ResourceManager.GetString("Wintid_AbsenceRules_WorkingDays", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_ExpectantSickTooEarlySinceLast {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_ExpectantSickTooEarlySinceLast", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_ExpectantSickTooManyDays {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_ExpectantSickTooManyDays", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SelfDeclaredTooManyDays {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SelfDeclaredTooManyDays", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SelfDeclaredTooManyDaysInOneAbsence {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SelfDeclaredTooManyDaysInOneAbsence", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SelfDeclaredTooManyDaysWithinPeriod {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SelfDeclaredTooManyDaysWithinPeriod", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SelfDeclaredTooSoonAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SelfDeclaredTooSoonAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SelfDeclaredTooSoonAfterLeave {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SelfDeclaredTooSoonAfterLeave", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SickChildTooManyDays {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SickChildTooManyDays", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SickChildTooManyHours {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SickChildTooManyHours", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SickChildTooSoonAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SickChildTooSoonAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SickChildTooSoonAfterLeave {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SickChildTooSoonAfterLeave", resourceCulture);
            }
        }
        
        public static string WinTid_AbsenceWarning_SickLeaveTooSoonAfterEmployedDate {
            get {
                return ResourceManager.GetString("WinTid_AbsenceWarning_SickLeaveTooSoonAfterEmployedDate", resourceCulture);
            }
        }
        
        public static string Wintid_Absence_AbsenceCode {
            get {
                return ResourceManager.GetString("Wintid_Absence_AbsenceCode", resourceCulture);
            }
        }
        
        public static string WinTid_Absence_Code_Allowed_On_Pages {
            get {
                return ResourceManager.GetString("WinTid_Absence_Code_Allowed_On_Pages", resourceCulture);
            }
        }
        
        public static string Wintid_Absence_Day {
            get {
                return ResourceManager.GetString("Wintid_Absence_Day", resourceCulture);
            }
        }
        
        public static string Wintid_Absence_Department {
            get {
                return ResourceManager.GetString("Wintid_Absence_Department", resourceCulture);
            }
        }
        
        public static string WinTid_Absence_DepartmentLeftEmployees {
            get {
                return ResourceManager.GetString("WinTid_Absence_DepartmentLeftEmployees", resourceCulture);
            }
        }
        
        public static string Wintid_Absence_End {
            get {
                return ResourceManager.GetString("Wintid_Absence_End", resourceCulture);
            }
        }
        
        public static string Wintid_Absence_Name {
            get {
                return ResourceManager.GetString("Wintid_Absence_Name", resourceCulture);
            }
        }
        
        public static string Wintid_Absence_Print {
            get {
                return ResourceManager.GetString("Wintid_Absence_Print", resourceCulture);
            }
        }
        
        public static string Wintid_Absence_Start {
            get {
                return ResourceManager.GetString("Wintid_Absence_Start", resourceCulture);
            }
        }
        
        public static string Wintid_Absence_Week {
            get {
                return ResourceManager.GetString("Wintid_Absence_Week", resourceCulture);
            }
        }
        
        public static string WinTid_AccessToEditRegistrations {
            get {
                return ResourceManager.GetString("WinTid_AccessToEditRegistrations", resourceCulture);
            }
        }
        
        public static string Wintid_AddChangeSetupCostcenter_Level1name {
            get {
                return ResourceManager.GetString("Wintid_AddChangeSetupCostcenter_Level1name", resourceCulture);
            }
        }
    }
}
