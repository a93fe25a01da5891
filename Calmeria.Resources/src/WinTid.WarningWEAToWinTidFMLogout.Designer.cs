namespace Calmeria.Resources {
#pragma warning disable
    public partial class WinTid {
        
        public static string WarningWEADefaultSetupExists {
            get {
                return ResourceManager.GetString("WarningWEADefaultSetupExists", resourceCulture);
            }
        }
        
        public static string WarningWillReplaceFavourites {
            get {
                return ResourceManager.GetString("WarningWillReplaceFavourites", resourceCulture);
            }
        }
        
        public static string WEAAgreement {
            get {
                return ResourceManager.GetString("WEAAgreement", resourceCulture);
            }
        }
        
        public static string WEADayViolationWidget {
            get {
                return ResourceManager.GetString("WEADayViolationWidget", resourceCulture);
            }
        }
        
        public static string WEADayViolationWidgetDescription {
            get {
                return ResourceManager.GetString("WEADayViolationWidgetDescription", resourceCulture);
            }
        }
        
        public static string WEANumbeOfRestHoursViolation {
            get {
                return ResourceManager.GetString("WEANumbeOfRestHoursViolation", resourceCulture);
            }
        }
        
        public static string WEANumberOfViolations {
            get {
                return ResourceManager.GetString("WEANumberOfViolations", resourceCulture);
            }
        }
        
        public static string WEASetupName {
            get {
                return ResourceManager.GetString("WEASetupName", resourceCulture);
            }
        }
        
        public static string WEASetupOverlapsWithExistingTemporaryWEASetup {
            get {
                return ResourceManager.GetString("WEASetupOverlapsWithExistingTemporaryWEASetup", resourceCulture);
            }
        }
        
        public static string WEAWeekOverviewWidget {
            get {
                return ResourceManager.GetString("WEAWeekOverviewWidget", resourceCulture);
            }
        }
        
        public static string WEAWeekOverviewWidgetDescription {
            get {
                return ResourceManager.GetString("WEAWeekOverviewWidgetDescription", resourceCulture);
            }
        }
        
        public static string WebRegistration {
            get {
                return ResourceManager.GetString("WebRegistration", resourceCulture);
            }
        }
        
        public static string Wednesday {
            get {
                return ResourceManager.GetString("Wednesday", resourceCulture);
            }
        }
        
        public static string WednesdayShort {
            get {
                return ResourceManager.GetString("WednesdayShort", resourceCulture);
            }
        }
        
        public static string Week {
            get {
                return ResourceManager.GetString("Week", resourceCulture);
            }
        }
        
        public static string WeekAverage {
            get {
                return ResourceManager.GetString("WeekAverage", resourceCulture);
            }
        }
        
        public static string Weekday {
            get {
                return ResourceManager.GetString("Weekday", resourceCulture);
            }
        }
        
        public static string WeekdayRule {
            get {
                return ResourceManager.GetString("WeekdayRule", resourceCulture);
            }
        }
        
        public static string WeekDayRuleAplliesTo {
            get {
                return ResourceManager.GetString("WeekDayRuleAplliesTo", resourceCulture);
            }
        }
        
        public static string WeekDayRuleName {
            get {
                return ResourceManager.GetString("WeekDayRuleName", resourceCulture);
            }
        }
        
        public static string WeekDays {
            get {
                return ResourceManager.GetString("WeekDays", resourceCulture);
            }
        }
        
        public static string WeekDaysAppendixIsGiven {
            get {
                return ResourceManager.GetString("WeekDaysAppendixIsGiven", resourceCulture);
            }
        }
        
        public static string WeekIsNotEditable {
            get {
                return ResourceManager.GetString("WeekIsNotEditable", resourceCulture);
            }
        }
        
        public static string Weekly {
            get {
                return ResourceManager.GetString("Weekly", resourceCulture);
            }
        }
        
        public static string WeeklyHoursBeforeOvertime {
            get {
                return ResourceManager.GetString("WeeklyHoursBeforeOvertime", resourceCulture);
            }
        }
        
        public static string WeekNr {
            get {
                return ResourceManager.GetString("WeekNr", resourceCulture);
            }
        }
        
        public static string WeekNumbers {
            get {
                return ResourceManager.GetString("WeekNumbers", resourceCulture);
            }
        }
        
        public static string Weeks {
            get {
                return ResourceManager.GetString("Weeks", resourceCulture);
            }
        }
        
        public static string WeekShort {
            get {
                return ResourceManager.GetString("WeekShort", resourceCulture);
            }
        }
        
        public static string WeekWorkHours {
            get {
                return ResourceManager.GetString("WeekWorkHours", resourceCulture);
            }
        }
        
        public static string WeekWorkHoursInfo {
            get {
                return ResourceManager.GetString("WeekWorkHoursInfo", resourceCulture);
            }
        }
        
        public static string WhatChanged {
            get {
                return ResourceManager.GetString("WhatChanged", resourceCulture);
            }
        }
        
        public static string WhenIsProgramRunned {
            get {
                return ResourceManager.GetString("WhenIsProgramRunned", resourceCulture);
            }
        }
        
        public static string WhereprogramIsRunning {
            get {
                return ResourceManager.GetString("WhereprogramIsRunning", resourceCulture);
            }
        }
        
        public static string WhichDayRegistrationAffects {
            get {
                return ResourceManager.GetString("WhichDayRegistrationAffects", resourceCulture);
            }
        }
        
        public static string WidgetAdded {
            get {
                return ResourceManager.GetString("WidgetAdded", resourceCulture);
            }
        }
        
        public static string WidgetChanged {
            get {
                return ResourceManager.GetString("WidgetChanged", resourceCulture);
            }
        }
        
        public static string WidgetChangeHelpText {
            get {
                return ResourceManager.GetString("WidgetChangeHelpText", resourceCulture);
            }
        }
        
        public static string WidgetCreated {
            get {
                return ResourceManager.GetString("WidgetCreated", resourceCulture);
            }
        }
        
        public static string WidgetDeleted {
            get {
                return ResourceManager.GetString("WidgetDeleted", resourceCulture);
            }
        }
        
        public static string WidgetDisplayType {
            get {
                return ResourceManager.GetString("WidgetDisplayType", resourceCulture);
            }
        }
        
        public static string WidgetRemoved {
            get {
                return ResourceManager.GetString("WidgetRemoved", resourceCulture);
            }
        }
        
        public static string WidgetType {
            get {
                return ResourceManager.GetString("WidgetType", resourceCulture);
            }
        }
        
        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        public static string WillJoin {
            get {
                return ResourceManager.GetString("WillJoin", resourceCulture);
            }
        }
        
        public static string WillJoinFromTo {
            get {
                return ResourceManager.GetString("WillJoinFromTo", resourceCulture);
            }
        }
        
        public static string WinTidApi {
            get {
                return ResourceManager.GetString("WinTidApi", resourceCulture);
            }
        }
        
        public static string WinTidApiHasEmployeesWithRejectedResults {
            get {
                return ResourceManager.GetString("WinTidApiHasEmployeesWithRejectedResults", resourceCulture);
            }
        }
        
        public static string WinTidApiNotifyManagersOfRejectedResults {
            get {
                return ResourceManager.GetString("WinTidApiNotifyManagersOfRejectedResults", resourceCulture);
            }
        }
        
        public static string WinTidBM_AnsattIkkeValgt {
            get {
                return ResourceManager.GetString("WinTidBM_AnsattIkkeValgt", resourceCulture);
            }
        }
        
        public static string WinTidBM_Calculation_StartDateRestrictionMessage {
            get {
                return ResourceManager.GetString("WinTidBM_Calculation_StartDateRestrictionMessage", resourceCulture);
            }
        }
        
        public static string WinTidBM_DataIkkeHentet {
            get {
                return ResourceManager.GetString("WinTidBM_DataIkkeHentet", resourceCulture);
            }
        }
        
        public static string WinTidBM_EndringIkkeLagret {
            get {
                return ResourceManager.GetString("WinTidBM_EndringIkkeLagret", resourceCulture);
            }
        }
        
        public static string WinTidBM_EpostVarsel {
            get {
                return ResourceManager.GetString("WinTidBM_EpostVarsel", resourceCulture);
            }
        }
        
        public static string WinTidBM_FeilVerdierLagre {
            get {
                return ResourceManager.GetString("WinTidBM_FeilVerdierLagre", resourceCulture);
            }
        }
        
        public static string WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame {
            get {
                return ResourceManager.GetString("WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame", resourceCulture);
            }
        }
        
        public static string WinTidBM_FravaerSjekkKlarteIkkeHenteData {
            get {
                return ResourceManager.GetString("WinTidBM_FravaerSjekkKlarteIkkeHenteData", resourceCulture);
            }
        }
        
        public static string WinTidBM_FravaersjekkUventetFeil {
            get {
                return ResourceManager.GetString("WinTidBM_FravaersjekkUventetFeil", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_FantIngenData {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_FantIngenData", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_FeilInitAvSkjermbildet {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_FeilInitAvSkjermbildet", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_FeltetErIkkeNumerisk {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_FeltetErIkkeNumerisk", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_LagringAvbrytNumerisk {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_LagringAvbrytNumerisk", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_Month {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_Month", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_ObligatoriskeFelterMangler {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_ObligatoriskeFelterMangler", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_OnlineSvarByttJobb {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_OnlineSvarByttJobb", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_OnlineSvarByttKsted {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_OnlineSvarByttKsted", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_OnlineSvarFravaerInn {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_OnlineSvarFravaerInn", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_OnlineSvarFravaerUt {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_OnlineSvarFravaerUt", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_OnlineSvarInn {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_OnlineSvarInn", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_OnlineSvarOvertid {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_OnlineSvarOvertid", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_OnlineSvarUt {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_OnlineSvarUt", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_OnlineSvarVariabeltTillegg {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_OnlineSvarVariabeltTillegg", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_PassordVilSperres {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_PassordVilSperres", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_Period {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_Period", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_PeriodeGodkjentAnsatt {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_PeriodeGodkjentAnsatt", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_PeriodeGodkjentLeder {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_PeriodeGodkjentLeder", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_PeriodeGodkjentLonn {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_PeriodeGodkjentLonn", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_PeriodeIkkeGodkjent {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_PeriodeIkkeGodkjent", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_VerdierFinnesIvalgtElement {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_VerdierFinnesIvalgtElement", resourceCulture);
            }
        }
        
        public static string WinTidBM_Generell_Week {
            get {
                return ResourceManager.GetString("WinTidBM_Generell_Week", resourceCulture);
            }
        }
        
        public static string WinTidBM_Godkjenning_AvbrytKnapp {
            get {
                return ResourceManager.GetString("WinTidBM_Godkjenning_AvbrytKnapp", resourceCulture);
            }
        }
        
        public static string WinTidBM_Godkjenning_JaKnapp {
            get {
                return ResourceManager.GetString("WinTidBM_Godkjenning_JaKnapp", resourceCulture);
            }
        }
        
        public static string WinTidBM_Godkjenning_MeldingVedFoerGodkjenning {
            get {
                return ResourceManager.GetString("WinTidBM_Godkjenning_MeldingVedFoerGodkjenning", resourceCulture);
            }
        }
        
        public static string WinTidBM_Godkjenning_MeldingVedFoerGodkjenningPeriode {
            get {
                return ResourceManager.GetString("WinTidBM_Godkjenning_MeldingVedFoerGodkjenningPeriode", resourceCulture);
            }
        }
        
        public static string WinTidBM_Godkjenning_NeiKnap {
            get {
                return ResourceManager.GetString("WinTidBM_Godkjenning_NeiKnap", resourceCulture);
            }
        }
        
        public static string WinTidBM_IkkeLagreAdvarsel {
            get {
                return ResourceManager.GetString("WinTidBM_IkkeLagreAdvarsel", resourceCulture);
            }
        }
        
        public static string WinTidBM_IngenAnsattValgt {
            get {
                return ResourceManager.GetString("WinTidBM_IngenAnsattValgt", resourceCulture);
            }
        }
        
        public static string WinTidBM_IngenAvdelingValgt {
            get {
                return ResourceManager.GetString("WinTidBM_IngenAvdelingValgt", resourceCulture);
            }
        }
        
        public static string WinTidBM_IngenElementValgt {
            get {
                return ResourceManager.GetString("WinTidBM_IngenElementValgt", resourceCulture);
            }
        }
        
        public static string WinTidBM_IngenEndringUtfort {
            get {
                return ResourceManager.GetString("WinTidBM_IngenEndringUtfort", resourceCulture);
            }
        }
        
        public static string WinTidBM_IngenEpostAdresser {
            get {
                return ResourceManager.GetString("WinTidBM_IngenEpostAdresser", resourceCulture);
            }
        }
        
        public static string WinTidBM_KoderIkkeValgt {
            get {
                return ResourceManager.GetString("WinTidBM_KoderIkkeValgt", resourceCulture);
            }
        }
        
        public static string WinTidBM_LogonForm_ManglerParametere {
            get {
                return ResourceManager.GetString("WinTidBM_LogonForm_ManglerParametere", resourceCulture);
            }
        }
        
        public static string WinTidBM_Passord_PassordMaaByttes {
            get {
                return ResourceManager.GetString("WinTidBM_Passord_PassordMaaByttes", resourceCulture);
            }
        }
        
        public static string WinTidBM_Passord_PassordUtloper {
            get {
                return ResourceManager.GetString("WinTidBM_Passord_PassordUtloper", resourceCulture);
            }
        }
        
        public static string WinTidBM_PositionCategoryNotSelected {
            get {
                return ResourceManager.GetString("WinTidBM_PositionCategoryNotSelected", resourceCulture);
            }
        }
        
        public static string WinTidBM_Prosjekt_MaksDag {
            get {
                return ResourceManager.GetString("WinTidBM_Prosjekt_MaksDag", resourceCulture);
            }
        }
        
        public static string WinTidBM_Prosjekt_Rest {
            get {
                return ResourceManager.GetString("WinTidBM_Prosjekt_Rest", resourceCulture);
            }
        }
        
        public static string WinTidBM_RapportIkkeValgt {
            get {
                return ResourceManager.GetString("WinTidBM_RapportIkkeValgt", resourceCulture);
            }
        }
        
        public static string WinTidBM_RapportOppsettIkkeValgt {
            get {
                return ResourceManager.GetString("WinTidBM_RapportOppsettIkkeValgt", resourceCulture);
            }
        }
        
        public static string WinTidBM_Redigering_KategoriFinneIkke {
            get {
                return ResourceManager.GetString("WinTidBM_Redigering_KategoriFinneIkke", resourceCulture);
            }
        }
        
        public static string WinTidBM_SendeEpostFeilet {
            get {
                return ResourceManager.GetString("WinTidBM_SendeEpostFeilet", resourceCulture);
            }
        }
        
        public static string WinTidBM_Server_CheckingServerConnection {
            get {
                return ResourceManager.GetString("WinTidBM_Server_CheckingServerConnection", resourceCulture);
            }
        }
        
        public static string WinTidBM_Server_ConnectedToServer {
            get {
                return ResourceManager.GetString("WinTidBM_Server_ConnectedToServer", resourceCulture);
            }
        }
        
        public static string WinTidBM_Server_ServerConnectionFailed {
            get {
                return ResourceManager.GetString("WinTidBM_Server_ServerConnectionFailed", resourceCulture);
            }
        }
        
        public static string WinTidBM_Server_ServerConnectionTimeout {
            get {
                return ResourceManager.GetString("WinTidBM_Server_ServerConnectionTimeout", resourceCulture);
            }
        }
        
        public static string WinTidBM_SistHentet {
            get {
                return ResourceManager.GetString("WinTidBM_SistHentet", resourceCulture);
            }
        }
        
        public static string WinTidBM_SletteAdvarsel {
            get {
                return ResourceManager.GetString("WinTidBM_SletteAdvarsel", resourceCulture);
            }
        }
        
        public static string WinTidBM_TilleggStemplingTypeIkkeLov {
            get {
                return ResourceManager.GetString("WinTidBM_TilleggStemplingTypeIkkeLov", resourceCulture);
            }
        }
        
        public static string WinTidBM_VilDuLagre {
            get {
                return ResourceManager.GetString("WinTidBM_VilDuLagre", resourceCulture);
            }
        }
        
        public static string WinTidDashboard {
            get {
                return ResourceManager.GetString("WinTidDashboard", resourceCulture);
            }
        }
        
        public static string WinTidDataDirNotSet {
            get {
                return ResourceManager.GetString("WinTidDataDirNotSet", resourceCulture);
            }
        }
        
        public static string WinTidFM_DataFantesIkkeWEB {
            get {
                return ResourceManager.GetString("WinTidFM_DataFantesIkkeWEB", resourceCulture);
            }
        }
        
        public static string WinTidFM_DeletePosition_OnlyPosition {
            get {
                return ResourceManager.GetString("WinTidFM_DeletePosition_OnlyPosition", resourceCulture);
            }
        }
        
        public static string WinTidFM_ExternalLinks_ExternalLinkInUse {
            get {
                return ResourceManager.GetString("WinTidFM_ExternalLinks_ExternalLinkInUse", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_AccessDeniedMessage {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_AccessDeniedMessage", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_ApplicationErrorHandler {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_ApplicationErrorHandler", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_AssignHelpFileFailed {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_AssignHelpFileFailed", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_ConfigurationError {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_ConfigurationError", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_DatabaseServerNede {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_DatabaseServerNede", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_DataFantesIkke {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_DataFantesIkke", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_FantIkkeGyldigOppsett {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_FantIkkeGyldigOppsett", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_FormatFeil_UgyldigDato {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_FormatFeil_UgyldigDato", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_FormatFeil_UgyldigTid {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_FormatFeil_UgyldigTid", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_GrunndatalisteFeilet {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_GrunndatalisteFeilet", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_InvalidRegistrationRecordOrder {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_InvalidRegistrationRecordOrder", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_InvalidRegistrationRecordOrderDateTime {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_InvalidRegistrationRecordOrderDateTime", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_InvalidSession {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_InvalidSession", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeHenteData {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeHenteData", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeHenteDataTilBruker {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeHenteDataTilBruker", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeLagreData {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeLagreData", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeLoggPaaBrukerUventetFeil {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeLoggPaaBrukerUventetFeil", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeSletteData {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeSletteData", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeSletteOppsett {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeSletteOppsett", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeStarteApplikasjonen {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeStarteApplikasjonen", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeViseAnsattData {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeViseAnsattData", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeViseDagIVedlikehold {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeViseDagIVedlikehold", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeViseData {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeViseData", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeViseMinTidnet {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeViseMinTidnet", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_KlarteIkkeVisePeriode {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_KlarteIkkeVisePeriode", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_LogFileNotConfiguredIn {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_LogFileNotConfiguredIn", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_MessageBoxCaption {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_MessageBoxCaption", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_OppsettHarEndretSeg {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_OppsettHarEndretSeg", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_RegistrationAvailableWithEqualDateTime {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_RegistrationAvailableWithEqualDateTime", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_SchemaMissingForDay {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_SchemaMissingForDay", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_SperretPassord {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_SperretPassord", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_SystemErrorHandler {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_SystemErrorHandler", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_TilgangNektet {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_TilgangNektet", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_UgyldigBrukerNavnPassord {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_UgyldigBrukerNavnPassord", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_UgyldigDatoRekkeFolge {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_UgyldigDatoRekkeFolge", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_UgyldigSession {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_UgyldigSession", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_UgyldigTidRekkeFolge {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_UgyldigTidRekkeFolge", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_UtskriftFeilet {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_UtskriftFeilet", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_UventetFeil {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_UventetFeil", resourceCulture);
            }
        }
        
        public static string WinTidFM_Generell_ValgtRegistreringsTypeStoettesIkke {
            get {
                return ResourceManager.GetString("WinTidFM_Generell_ValgtRegistreringsTypeStoettesIkke", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_ApprovePeriodFailedPartially {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_ApprovePeriodFailedPartially", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_DaysApprovedTransfered {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_DaysApprovedTransfered", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_DelvisGodkjenning {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_DelvisGodkjenning", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_DelvisGodkjenningPeriode {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_DelvisGodkjenningPeriode", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_InvalidApprovalMissingInAndOutRegistrations {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_InvalidApprovalMissingInAndOutRegistrations", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_KlarteIkkeLagreDagen {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_KlarteIkkeLagreDagen", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_KlarteIkkeLagreDagenPeriode {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_KlarteIkkeLagreDagenPeriode", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_UgyldigGodkjenning {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_UgyldigGodkjenning", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_UgyldigGodkjenningPeriode {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_UgyldigGodkjenningPeriode", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_UgyldigGodkjenningPgaBeregningIkkeUtfort {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_UgyldigGodkjenningPgaBeregningIkkeUtfort", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_UgyldigGodkjenningPgaBeregningIkkeUtfortPeriode {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_UgyldigGodkjenningPgaBeregningIkkeUtfortPeriode", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_UgyldigGodkjenningPgaDagIkkeProsjektFordelt {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_UgyldigGodkjenningPgaDagIkkeProsjektFordelt", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_UgyldigGodkjenningPgaDagIkkeProsjektFordeltPeriode {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_UgyldigGodkjenningPgaDagIkkeProsjektFordeltPeriode", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_UgyldigGodkjenningPgaGlemtUtRegistrering {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_UgyldigGodkjenningPgaGlemtUtRegistrering", resourceCulture);
            }
        }
        
        public static string WinTidFM_Godkjenning_UgyldigGodkjenningPgaGlemtUtRegistreringPeriode {
            get {
                return ResourceManager.GetString("WinTidFM_Godkjenning_UgyldigGodkjenningPgaGlemtUtRegistreringPeriode", resourceCulture);
            }
        }
        
        public static string WinTidFM_Grouping_DeleteSubgroup_PositionsStillInSubgroup {
            get {
                return ResourceManager.GetString("WinTidFM_Grouping_DeleteSubgroup_PositionsStillInSubgroup", resourceCulture);
            }
        }
        
        public static string WinTidFM_Logout_AccessToMinWinTidRestricted {
            get {
                return ResourceManager.GetString("WinTidFM_Logout_AccessToMinWinTidRestricted", resourceCulture);
            }
        }
    }
}
