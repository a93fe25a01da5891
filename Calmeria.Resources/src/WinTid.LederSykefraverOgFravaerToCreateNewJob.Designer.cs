namespace Calmeria.Resources
{
    public partial class WinTid
    {
        public static string WinTid_Leder_SykefraverOgFravaerFastVerdi
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_SykefraverOgFravaerFastVerdi", resourceCulture);
            }
        }

        public static string WinTid_Leder_SykFastFravaer
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_SykFastFravaer", resourceCulture);
            }
        }

        public static string WinTid_Leder_UpcomingBirthdays
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_UpcomingBirthdays", resourceCulture);
            }
        }

        public static string WinTid_Leder_ValgtElement
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_ValgtElement", resourceCulture);
            }
        }

        public static string WinTid_Leder_VedlikeholdFravaer
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_VedlikeholdFravaer", resourceCulture);
            }
        }

        public static string WinTid_Leder_VedlikeholdRegistrering
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_VedlikeholdRegistrering", resourceCulture);
            }
        }

        public static string WinTid_Leder_VelgSkjema
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_VelgSkjema", resourceCulture);
            }
        }

        public static string WinTid_Leder_Visningsmodus
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Visningsmodus", resourceCulture);
            }
        }

        public static string Wintid_LoadingScreen_LoadingScreen
        {
            get
            {
                return ResourceManager.GetString("Wintid_LoadingScreen_LoadingScreen", resourceCulture);
            }
        }

        public static string Wintid_LoadingScreen_PleaseWait
        {
            get
            {
                return ResourceManager.GetString("Wintid_LoadingScreen_PleaseWait", resourceCulture);
            }
        }

        public static string Wintid_ManualExport
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualExport", resourceCulture);
            }
        }

        public static string Wintid_ManualExportMenuText
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualExportMenuText", resourceCulture);
            }
        }

        public static string Wintid_ManualExport_PathError
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualExport_PathError", resourceCulture);
            }
        }

        public static string Wintid_ManualImport
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualImport", resourceCulture);
            }
        }

        public static string Wintid_ManualImport_BackUpFolder
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualImport_BackUpFolder", resourceCulture);
            }
        }

        public static string Wintid_ManualImport_DoImport
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualImport_DoImport", resourceCulture);
            }
        }

        public static string Wintid_ManualImport_FiletoImport
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualImport_FiletoImport", resourceCulture);
            }
        }

        public static string Wintid_ManualImport_Import
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualImport_Import", resourceCulture);
            }
        }

        public static string Wintid_ManualImport_ImportDone
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualImport_ImportDone", resourceCulture);
            }
        }

        public static string Wintid_ManualImport_ImportNotDone
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualImport_ImportNotDone", resourceCulture);
            }
        }

        public static string Wintid_ManualImport_ViewLog
        {
            get
            {
                return ResourceManager.GetString("Wintid_ManualImport_ViewLog", resourceCulture);
            }
        }

        public static string WinTid_MinTid
        {
            get
            {
                return ResourceManager.GetString("WinTid_MinTid", resourceCulture);
            }
        }

        public static string WinTid_MinTid_VisSkjulTillegg
        {
            get
            {
                return ResourceManager.GetString("WinTid_MinTid_VisSkjulTillegg", resourceCulture);
            }
        }

        public static string WinTId_MinWinTidUrl
        {
            get
            {
                return ResourceManager.GetString("WinTId_MinWinTidUrl", resourceCulture);
            }
        }

        public static string WinTid_Mobile_AskIfUpdatePositionEndDateAlso
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobile_AskIfUpdatePositionEndDateAlso", resourceCulture);
            }
        }

        public static string WinTid_Mobile_AskIfUpdatePositionsEndDateAlso
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobile_AskIfUpdatePositionsEndDateAlso", resourceCulture);
            }
        }

        public static string WinTid_Mobile_ThisWillOverwritePositionDataCompletely
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobile_ThisWillOverwritePositionDataCompletely", resourceCulture);
            }
        }

        public static string WinTid_Mobil_AbsenceOverviewViewAll
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_AbsenceOverviewViewAll", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_Absence
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_Absence", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_Jobs
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_Jobs", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_LegendJobCostCenter
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_LegendJobCostCenter", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_NoAssignedPfieldsError
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_NoAssignedPfieldsError", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_NotAssignedEmployee
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_NotAssignedEmployee", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_NotRegisteredIn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_NotRegisteredIn", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_RegisteredIn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_RegisteredIn", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_Search
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_Search", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_SelectionOfJobs
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_SelectionOfJobs", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_ShowWithJobFocus
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_ShowWithJobFocus", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_Sorting
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_Sorting", resourceCulture);
            }
        }

        public static string WinTid_Mobil_DFU_UnAssignedShift
        {
            get
            {
                return ResourceManager.GetString("WinTid_Mobil_DFU_UnAssignedShift", resourceCulture);
            }
        }

        public static string WinTid_MonthlyView
        {
            get
            {
                return ResourceManager.GetString("WinTid_MonthlyView", resourceCulture);
            }
        }

        public static string Wintid_MoveJobs
        {
            get
            {
                return ResourceManager.GetString("Wintid_MoveJobs", resourceCulture);
            }
        }

        public static string Wintid_MoveJobs_DataFromJob
        {
            get
            {
                return ResourceManager.GetString("Wintid_MoveJobs_DataFromJob", resourceCulture);
            }
        }

        public static string Wintid_MoveJobs_DataToJob
        {
            get
            {
                return ResourceManager.GetString("Wintid_MoveJobs_DataToJob", resourceCulture);
            }
        }

        public static string Wintid_MoveJobs_FromJob
        {
            get
            {
                return ResourceManager.GetString("Wintid_MoveJobs_FromJob", resourceCulture);
            }
        }

        public static string Wintid_MoveJobs_MoveData
        {
            get
            {
                return ResourceManager.GetString("Wintid_MoveJobs_MoveData", resourceCulture);
            }
        }

        public static string Wintid_MoveJobs_MoveDataText
        {
            get
            {
                return ResourceManager.GetString("Wintid_MoveJobs_MoveDataText", resourceCulture);
            }
        }

        public static string Wintid_MoveJobs_ToJob
        {
            get
            {
                return ResourceManager.GetString("Wintid_MoveJobs_ToJob", resourceCulture);
            }
        }

        public static string Wintid_MPSExport
        {
            get
            {
                return ResourceManager.GetString("Wintid_MPSExport", resourceCulture);
            }
        }

        public static string Wintid_Nav_AltinnCertificate
        {
            get
            {
                return ResourceManager.GetString("Wintid_Nav_AltinnCertificate", resourceCulture);
            }
        }

        public static string WinTid_Nav_AltinnReferanse
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_AltinnReferanse", resourceCulture);
            }
        }

        public static string WinTid_Nav_AnnenKontaktpersonNavn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_AnnenKontaktpersonNavn", resourceCulture);
            }
        }

        public static string WinTid_Nav_ArbeidstakerNavn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_ArbeidstakerNavn", resourceCulture);
            }
        }

        public static string WinTid_Nav_BedriftensNavn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BedriftensNavn", resourceCulture);
            }
        }

        public static string WinTid_Nav_BedriftensNr
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BedriftensNr", resourceCulture);
            }
        }

        public static string WinTid_Nav_BedriftsNrEnhetsRegister
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BedriftsNrEnhetsRegister", resourceCulture);
            }
        }

        public static string WinTid_Nav_BehovAvklaringLege
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BehovAvklaringLege", resourceCulture);
            }
        }

        public static string WinTid_Nav_BehovBistandAndre
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BehovBistandAndre", resourceCulture);
            }
        }

        public static string WinTid_Nav_BehovBistandNav
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BehovBistandNav", resourceCulture);
            }
        }

        public static string WinTid_Nav_BehovForNyeTiltak
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BehovForNyeTiltak", resourceCulture);
            }
        }

        public static string WinTid_Nav_BeskrivelseAvTiltak
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BeskrivelseAvTiltak", resourceCulture);
            }
        }

        public static string WinTid_Nav_BistandAndre
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BistandAndre", resourceCulture);
            }
        }

        public static string WinTid_Nav_BistandArbeidsrettedeTiltak
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BistandArbeidsrettedeTiltak", resourceCulture);
            }
        }

        public static string WinTid_Nav_BistandBedriftshelsetjenesten
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BistandBedriftshelsetjenesten", resourceCulture);
            }
        }

        public static string WinTid_Nav_BistandDialogMoete
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BistandDialogMoete", resourceCulture);
            }
        }

        public static string WinTid_Nav_BistandHjelpemidler
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BistandHjelpemidler", resourceCulture);
            }
        }

        public static string WinTid_Nav_BistandRaadOgVeiledning
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_BistandRaadOgVeiledning", resourceCulture);
            }
        }

        public static string WinTid_Nav_CertificateMissing
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_CertificateMissing", resourceCulture);
            }
        }

        public static string Wintid_Nav_CertificateValidUntil
        {
            get
            {
                return ResourceManager.GetString("Wintid_Nav_CertificateValidUntil", resourceCulture);
            }
        }

        public static string Wintid_Nav_ChooseCertificateAndSpecifyPassword
        {
            get
            {
                return ResourceManager.GetString("Wintid_Nav_ChooseCertificateAndSpecifyPassword", resourceCulture);
            }
        }

        public static string WinTid_Nav_DatoUnderskrift
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_DatoUnderskrift", resourceCulture);
            }
        }

        public static string WinTid_Nav_DeliveredToAltinnForProcessing
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_DeliveredToAltinnForProcessing", resourceCulture);
            }
        }

        public static string WinTid_Nav_EndringsDatoMaaFyllesInn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_EndringsDatoMaaFyllesInn", resourceCulture);
            }
        }

        public static string WinTid_Nav_FantIkkeKatalogForPdf
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_FantIkkeKatalogForPdf", resourceCulture);
            }
        }

        public static string WinTid_Nav_FantIkkeOppfolgingsRapportPdf
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_FantIkkeOppfolgingsRapportPdf", resourceCulture);
            }
        }

        public static string WinTid_Nav_FeilmeldingFraNav
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_FeilmeldingFraNav", resourceCulture);
            }
        }

        public static string WinTid_Nav_FoedselsNummer
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_FoedselsNummer", resourceCulture);
            }
        }

        public static string WinTid_Nav_FoersteFravaersdag
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_FoersteFravaersdag", resourceCulture);
            }
        }

        public static string WinTid_Nav_FollowupPlan
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_FollowupPlan", resourceCulture);
            }
        }

        public static string WinTid_Nav_FollowUpReportInfoText
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_FollowUpReportInfoText", resourceCulture);
            }
        }

        public static string WinTid_Nav_ForsteFravaersDatoMaaFyllesInn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_ForsteFravaersDatoMaaFyllesInn", resourceCulture);
            }
        }

        public static string WinTid_Nav_HentStatus
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_HentStatus", resourceCulture);
            }
        }

        public static string Wintid_Nav_Install
        {
            get
            {
                return ResourceManager.GetString("Wintid_Nav_Install", resourceCulture);
            }
        }

        public static string WinTid_Nav_InvalidCertificateFileOrInvalidPassword
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_InvalidCertificateFileOrInvalidPassword", resourceCulture);
            }
        }

        public static string WinTid_Nav_KunneIkkeAapnePdf
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_KunneIkkeAapnePdf", resourceCulture);
            }
        }

        public static string WinTid_Nav_LastChanged
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_LastChanged", resourceCulture);
            }
        }

        public static string WinTid_Nav_LederKontakPersonMaaFyllesInn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_LederKontakPersonMaaFyllesInn", resourceCulture);
            }
        }

        public static string WinTid_Nav_LeggInnBrukernavnOgPassord
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_LeggInnBrukernavnOgPassord", resourceCulture);
            }
        }

        public static string WinTid_Nav_MaalMedTiltak
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_MaalMedTiltak", resourceCulture);
            }
        }

        public static string WinTid_Nav_Mottaker
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_Mottaker", resourceCulture);
            }
        }

        public static string WinTid_Nav_MottakerFastlege
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_MottakerFastlege", resourceCulture);
            }
        }

        public static string WinTid_Nav_MottakerNav
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_MottakerNav", resourceCulture);
            }
        }

        public static string WinTid_Nav_NaermesteLederNavn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_NaermesteLederNavn", resourceCulture);
            }
        }

        public static string WinTid_Nav_NavSomMottaker
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_NavSomMottaker", resourceCulture);
            }
        }

        public static string WinTid_Nav_NoekkelOpplysningerInfoText
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_NoekkelOpplysningerInfoText", resourceCulture);
            }
        }

        public static string WinTid_Nav_NotSentToAltinn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_NotSentToAltinn", resourceCulture);
            }
        }

        public static string WinTid_Nav_OpplysningerOmArbeidstaker
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_OpplysningerOmArbeidstaker", resourceCulture);
            }
        }

        public static string WinTid_Nav_OpplysningerOmFramdrift
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_OpplysningerOmFramdrift", resourceCulture);
            }
        }

        public static string WinTid_Nav_OpplysningerOmSykefravaeret
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_OpplysningerOmSykefravaeret", resourceCulture);
            }
        }

        public static string WinTid_Nav_OpplysningerOmVirksomheten
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_OpplysningerOmVirksomheten", resourceCulture);
            }
        }

        public static string WinTid_Nav_OpprettNyVersjon
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_OpprettNyVersjon", resourceCulture);
            }
        }

        public static string WinTid_Nav_OrdinaereArbeidsoppgaver
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_OrdinaereArbeidsoppgaver", resourceCulture);
            }
        }

        public static string WinTid_Nav_OrdinaereArboppgSomIkkeKanUtfoeres
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_OrdinaereArboppgSomIkkeKanUtfoeres", resourceCulture);
            }
        }

        public static string WinTid_Nav_PeriodeFra
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_PeriodeFra", resourceCulture);
            }
        }

        public static string WinTid_Nav_PeriodeFraDatoMaaFyllesInn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_PeriodeFraDatoMaaFyllesInn", resourceCulture);
            }
        }

        public static string WinTid_Nav_PeriodeTil
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_PeriodeTil", resourceCulture);
            }
        }

        public static string WinTid_Nav_PeriodeTilDatoMaaFyllesInn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_PeriodeTilDatoMaaFyllesInn", resourceCulture);
            }
        }

        public static string WinTid_Nav_ProcessedByAltinnAndDeliveredToNav
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_ProcessedByAltinnAndDeliveredToNav", resourceCulture);
            }
        }

        public static string WinTid_Nav_ReceiptStatusNotSet
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_ReceiptStatusNotSet", resourceCulture);
            }
        }

        public static string WinTid_Nav_ReceiptStatusOk
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_ReceiptStatusOk", resourceCulture);
            }
        }

        public static string WinTid_Nav_ReceiptStatusRejected
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_ReceiptStatusRejected", resourceCulture);
            }
        }

        public static string WinTid_Nav_ReceiptStatusUnexpectedError
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_ReceiptStatusUnexpectedError", resourceCulture);
            }
        }

        public static string WinTid_Nav_ReceiptStatusValidationFailed
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_ReceiptStatusValidationFailed", resourceCulture);
            }
        }

        public static string WinTid_Nav_RejectedByAltinnBeforeProcessing
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_RejectedByAltinnBeforeProcessing", resourceCulture);
            }
        }

        public static string WinTid_Nav_RejectedByAltinnDuringProcessing
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_RejectedByAltinnDuringProcessing", resourceCulture);
            }
        }

        public static string WinTid_Nav_SistEndret
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_SistEndret", resourceCulture);
            }
        }

        public static string WinTid_Nav_SykmeldingsDato
        {
            get
            {
                return ResourceManager.GetString("WinTid_Nav_SykmeldingsDato", resourceCulture);
            }
        }

        public static string WinTid_NoActivePositionForLoanMessage
        {
            get
            {
                return ResourceManager.GetString("WinTid_NoActivePositionForLoanMessage", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply", resourceCulture);
            }
        }

        public static string Wintid_OnlineReplyMenuText
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReplyMenuText", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_Category
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_Category", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_EmployeeFromSales
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_EmployeeFromSales", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_EmployeeName
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_EmployeeName", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_EmployeeNameBalance
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_EmployeeNameBalance", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_FixedText
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_FixedText", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_InRegistration
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_InRegistration", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_JobName
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_JobName", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_JobRegistration
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_JobRegistration", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_OnlineCalculation
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_OnlineCalculation", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_OutRegistration
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_OutRegistration", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_Pfield1
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_Pfield1", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_Pfield2
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_Pfield2", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_Pfield3
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_Pfield3", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_Pfield4
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_Pfield4", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_Pfield5
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_Pfield5", resourceCulture);
            }
        }

        public static string WinTid_OnlineReply_ReplyFixed
        {
            get
            {
                return ResourceManager.GetString("WinTid_OnlineReply_ReplyFixed", resourceCulture);
            }
        }

        public static string WinTid_OnlineReply_ReplyFlex
        {
            get
            {
                return ResourceManager.GetString("WinTid_OnlineReply_ReplyFlex", resourceCulture);
            }
        }

        public static string Wintid_OnlineReply_SelectCategory
        {
            get
            {
                return ResourceManager.GetString("Wintid_OnlineReply_SelectCategory", resourceCulture);
            }
        }

        public static string WinTid_OnlyShowResultsWithAbsences
        {
            get
            {
                return ResourceManager.GetString("WinTid_OnlyShowResultsWithAbsences", resourceCulture);
            }
        }

        public static string WinTid_OverrideActivityAllocation
        {
            get
            {
                return ResourceManager.GetString("WinTid_OverrideActivityAllocation", resourceCulture);
            }
        }

        public static string WinTid_Passord_EndrePassord
        {
            get
            {
                return ResourceManager.GetString("WinTid_Passord_EndrePassord", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules", resourceCulture);
            }
        }

        public static string Wintid_PasswordRulesMenuText
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRulesMenuText", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_AlertUser
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_AlertUser", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_BlockScandinavianLetters
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_BlockScandinavianLetters", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_CapitalAtleast
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_CapitalAtleast", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_CharsAtleast
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_CharsAtleast", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_General
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_General", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_HelpText
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_HelpText", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_MinimumLength
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_MinimumLength", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_NoofDays
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_NoofDays", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_NoOfdaysFromLastDate
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_NoOfdaysFromLastDate", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_NoofRequirements
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_NoofRequirements", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_NumberAtleast
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_NumberAtleast", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_PasswordChangeAfterDays
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_PasswordChangeAfterDays", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_Requirements
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_Requirements", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_Rules
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_Rules", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_SmallAtleast
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_SmallAtleast", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_UncessfulAttempts
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_UncessfulAttempts", resourceCulture);
            }
        }

        public static string Wintid_PasswordRules_UsersChanges
        {
            get
            {
                return ResourceManager.GetString("Wintid_PasswordRules_UsersChanges", resourceCulture);
            }
        }

        public static string WinTid_Personalia_EmployeeEndChangedTo
        {
            get
            {
                return ResourceManager.GetString("WinTid_Personalia_EmployeeEndChangedTo", resourceCulture);
            }
        }

        public static string WinTid_Personalia_EmployeeEndRemoved
        {
            get
            {
                return ResourceManager.GetString("WinTid_Personalia_EmployeeEndRemoved", resourceCulture);
            }
        }

        public static string WinTid_Personalia_EmployeeStartChangedTo
        {
            get
            {
                return ResourceManager.GetString("WinTid_Personalia_EmployeeStartChangedTo", resourceCulture);
            }
        }

        public static string WinTid_PlannedAbsence_ApprovalRequired
        {
            get
            {
                return ResourceManager.GetString("WinTid_PlannedAbsence_ApprovalRequired", resourceCulture);
            }
        }

        public static string WinTid_PositionHistoryIsEnabledHeader
        {
            get
            {
                return ResourceManager.GetString("WinTid_PositionHistoryIsEnabledHeader", resourceCulture);
            }
        }

        public static string WinTid_PositionHistoryIsEnabledText
        {
            get
            {
                return ResourceManager.GetString("WinTid_PositionHistoryIsEnabledText", resourceCulture);
            }
        }

        public static string WinTid_Primary
        {
            get
            {
                return ResourceManager.GetString("WinTid_Primary", resourceCulture);
            }
        }

        public static string WinTid_PrimaryPosition
        {
            get
            {
                return ResourceManager.GetString("WinTid_PrimaryPosition", resourceCulture);
            }
        }

        public static string WinTid_PrimaryPositions
        {
            get
            {
                return ResourceManager.GetString("WinTid_PrimaryPositions", resourceCulture);
            }
        }

        public static string Wintid_ProductionDefinition
        {
            get
            {
                return ResourceManager.GetString("Wintid_ProductionDefinition", resourceCulture);
            }
        }

        public static string Wintid_ProductionDefinition_CreateJob
        {
            get
            {
                return ResourceManager.GetString("Wintid_ProductionDefinition_CreateJob", resourceCulture);
            }
        }

        public static string Wintid_ProductionDefinition_CreateNewJob
        {
            get
            {
                return ResourceManager.GetString("Wintid_ProductionDefinition_CreateNewJob", resourceCulture);
            }
        }
    }
}
