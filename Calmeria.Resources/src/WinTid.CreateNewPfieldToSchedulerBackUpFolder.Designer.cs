namespace Calmeria.Resources {
    public partial class WinTid {
        
        /// <summary>
        ///   Looks up a localized string similar to Destination for new production field (1).
        /// </summary>
        public static string Wintid_ProductionDefinition_CreateNewPfield1 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_CreateNewPfield1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination for new production field (2).
        /// </summary>
        public static string Wintid_ProductionDefinition_CreateNewPfield2 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_CreateNewPfield2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination for new production field (3).
        /// </summary>
        public static string Wintid_ProductionDefinition_CreateNewPfield3 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_CreateNewPfield3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination for new production field (4).
        /// </summary>
        public static string Wintid_ProductionDefinition_CreateNewPfield4 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_CreateNewPfield4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination for new production field (5).
        /// </summary>
        public static string Wintid_ProductionDefinition_CreateNewPfield5 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_CreateNewPfield5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check employee permission for job.
        /// </summary>
        public static string Wintid_ProductionDefinition_EmployeePermission {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_EmployeePermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Report the finished/stopped job to everybody?.
        /// </summary>
        public static string Wintid_ProductionDefinition_EverybodyReport {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_EverybodyReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Job finished.
        /// </summary>
        public static string Wintid_ProductionDefinition_FinishedJob {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_FinishedJob", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide completed job.
        /// </summary>
        public static string Wintid_ProductionDefinition_HideFinishedJob {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_HideFinishedJob", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finished.
        /// </summary>
        public static string WinTid_ProductionDefinition_JobStatusFinished {
            get {
                return ResourceManager.GetString("WinTid_ProductionDefinition_JobStatusFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt; Select status &gt;.
        /// </summary>
        public static string WinTid_ProductionDefinition_JobStatusSelect {
            get {
                return ResourceManager.GetString("WinTid_ProductionDefinition_JobStatusSelect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopped.
        /// </summary>
        public static string WinTid_ProductionDefinition_JobStatusStopped {
            get {
                return ResourceManager.GetString("WinTid_ProductionDefinition_JobStatusStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Working.
        /// </summary>
        public static string WinTid_ProductionDefinition_JobStatusWorking {
            get {
                return ResourceManager.GetString("WinTid_ProductionDefinition_JobStatusWorking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Structure of job name (automatic):.
        /// </summary>
        public static string Wintid_ProductionDefinition_JobStructure {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_JobStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Job status for maintenance order.
        /// </summary>
        public static string WinTid_ProductionDefinition_MaintenanceJobStatus {
            get {
                return ResourceManager.GetString("WinTid_ProductionDefinition_MaintenanceJobStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of production field to show:.
        /// </summary>
        public static string Wintid_ProductionDefinition_NumberOfPfield {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_NumberOfPfield", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set up production job name.
        /// </summary>
        public static string Wintid_ProductionDefinition_OppbyggingAvJobbnavn {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_OppbyggingAvJobbnavn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Production field name (1).
        /// </summary>
        public static string Wintid_ProductionDefinition_Pfield1Name {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_Pfield1Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Production field name (2).
        /// </summary>
        public static string Wintid_ProductionDefinition_Pfield2Name {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_Pfield2Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Production field name (3).
        /// </summary>
        public static string Wintid_ProductionDefinition_Pfield3Name {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_Pfield3Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Production field name (4).
        /// </summary>
        public static string Wintid_ProductionDefinition_Pfield4Name {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_Pfield4Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Production field name (5).
        /// </summary>
        public static string Wintid_ProductionDefinition_Pfield5Name {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_Pfield5Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prevent resetting of job status mould clozed/maintenance orders.
        /// </summary>
        public static string WinTid_ProductionDefinition_PreventStatusReset {
            get {
                return ResourceManager.GetString("WinTid_ProductionDefinition_PreventStatusReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Production schema:.
        /// </summary>
        public static string Wintid_ProductionDefinition_ProductionSchema {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_ProductionSchema", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rules for job.
        /// </summary>
        public static string Wintid_ProductionDefinition_RulesRegardingJob {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_RulesRegardingJob", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please specify: Production field name 1.
        /// </summary>
        public static string Wintid_ProductionDefinition_SameNamePfield1 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_SameNamePfield1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please specify: Production field name 2.
        /// </summary>
        public static string Wintid_ProductionDefinition_SameNamePfield2 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_SameNamePfield2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please specify: Production field name 3.
        /// </summary>
        public static string Wintid_ProductionDefinition_SameNamePfield3 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_SameNamePfield3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please specify: Production field name 4.
        /// </summary>
        public static string Wintid_ProductionDefinition_SameNamePfield4 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_SameNamePfield4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please specify: Production field name 5.
        /// </summary>
        public static string Wintid_ProductionDefinition_SameNamePfield5 {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_SameNamePfield5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings for the different charge codes, absence codes and overtime codes on status Finished and Stopped.
        /// </summary>
        public static string WinTid_ProductionDefinition_SetupForStatus {
            get {
                return ResourceManager.GetString("WinTid_ProductionDefinition_SetupForStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default job status for work order.
        /// </summary>
        public static string Wintid_ProductionDefinition_StoppedJob {
            get {
                return ResourceManager.GetString("Wintid_ProductionDefinition_StoppedJob", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please select the program setup that you do you want to work on.
        /// </summary>
        public static string WinTid_ProgramSetup_SelectSetup {
            get {
                return ResourceManager.GetString("WinTid_ProgramSetup_SelectSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standard activity on activity allocation.
        /// </summary>
        public static string WinTid_Project_DefaultCategoryOnActivityAllocation {
            get {
                return ResourceManager.GetString("WinTid_Project_DefaultCategoryOnActivityAllocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pfield.
        /// </summary>
        public static string Wintid_Prosjektoppsett_MandatoryPfield {
            get {
                return ResourceManager.GetString("Wintid_Prosjektoppsett_MandatoryPfield", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Possible to generate new projects: .
        /// </summary>
        public static string WinTid_Prosjekt_AllowedToGenerateProjects {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_AllowedToGenerateProjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You must specify the standard category on the activity allocation in project definition.
        /// </summary>
        public static string WinTid_Prosjekt_DefaultCategoryOnActivityAllocationNotSelectedError {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_DefaultCategoryOnActivityAllocationNotSelectedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Distribute start time by calculation time.
        /// </summary>
        public static string Wintid_Prosjekt_FordeleEtterBeregnetTid {
            get {
                return ResourceManager.GetString("Wintid_Prosjekt_FordeleEtterBeregnetTid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Distribute freely set number of maximum hours per day.
        /// </summary>
        public static string Wintid_Prosjekt_FordeleFrittMedMaksAntallTimerPrDogn {
            get {
                return ResourceManager.GetString("Wintid_Prosjekt_FordeleFrittMedMaksAntallTimerPrDogn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Distribution of hours.
        /// </summary>
        public static string WinTid_Prosjekt_FordelingAvTid {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_FordelingAvTid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Distribution statistics.
        /// </summary>
        public static string WinTid_Prosjekt_Fordelingsstatistikk {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_Fordelingsstatistikk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Distribution statistics on split projects.
        /// </summary>
        public static string WinTid_Prosjekt_FordelingsstatistikkDelt {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_FordelingsstatistikkDelt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variables for MsgMessenger.
        /// </summary>
        public static string WinTid_Prosjekt_grbMsgIntegration {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_grbMsgIntegration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project selection.
        /// </summary>
        public static string WinTid_Prosjekt_grbProsjektSelektering {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_grbProsjektSelektering", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calculate time calculation by month.
        /// </summary>
        public static string WinTid_Prosjekt_HaandtereMaanedSkift {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_HaandtereMaanedSkift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not distributed.
        /// </summary>
        public static string WinTid_Prosjekt_IkkeFordelt {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_IkkeFordelt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total distributed hours :.
        /// </summary>
        public static string WinTid_Prosjekt_lblAntallFordelteTimer {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_lblAntallFordelteTimer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total undistributed hours :.
        /// </summary>
        public static string WinTid_Prosjekt_lblAntallIkkeFordelteTimer {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_lblAntallIkkeFordelteTimer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total : .
        /// </summary>
        public static string WinTid_Prosjekt_lblAntTimerFordele {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_lblAntTimerFordele", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Degree of distribution :.
        /// </summary>
        public static string WinTid_Prosjekt_lblFordelingsgrad {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_lblFordelingsgrad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Projects.
        /// </summary>
        public static string WinTid_Prosjekt_lblProsjekter {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_lblProsjekter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show details.
        /// </summary>
        public static string WinTid_Prosjekt_lbtnVisDetaljer {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_lbtnVisDetaljer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add project.
        /// </summary>
        public static string WinTid_Prosjekt_LeggTilProsjekt {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_LeggTilProsjekt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selection on pfield1.
        /// </summary>
        public static string WinTid_Prosjekt_Pfelt1sok {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_Pfelt1sok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selection on pfield2.
        /// </summary>
        public static string WinTid_Prosjekt_Pfelt2sok {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_Pfelt2sok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selection on pfield3.
        /// </summary>
        public static string WinTid_Prosjekt_Pfelt3sok {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_Pfelt3sok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selection on pfield4.
        /// </summary>
        public static string WinTid_Prosjekt_Pfelt4sok {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_Pfelt4sok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selection on pfield5.
        /// </summary>
        public static string WinTid_Prosjekt_Pfelt5sok {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_Pfelt5sok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project selection.
        /// </summary>
        public static string WinTid_Prosjekt_ProsjektSelekteringNedtrekk {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_ProsjektSelekteringNedtrekk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select pfield.
        /// </summary>
        public static string WinTid_Prosjekt_ProsjektSelekteringPfeltSok {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_ProsjektSelekteringPfeltSok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project selection
        /// </summary>
        public static string WinTid_Prosjekt_ProsjektSelekteringSok {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_ProsjektSelekteringSok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Planned hours distribution.
        /// </summary>
        public static string WinTid_Prosjekt_TimefordelingProsent {
            get {
                return ResourceManager.GetString("WinTid_Prosjekt_TimefordelingProsent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence percent.
        /// </summary>
        public static string WinTid_PublicAbsenceOverview {
            get {
                return ResourceManager.GetString("WinTid_PublicAbsenceOverview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quarter.
        /// </summary>
        public static string WinTid_QuarterlyView {
            get {
                return ResourceManager.GetString("WinTid_QuarterlyView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results pr. day.
        /// </summary>
        public static string WinTid_Rapporter_ResultaterPrDag {
            get {
                return ResourceManager.GetString("WinTid_Rapporter_ResultaterPrDag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registration string.
        /// </summary>
        public static string Wintid_Registrationstring {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registration string.
        /// </summary>
        public static string Wintid_RegistrationstringMenuText {
            get {
                return ResourceManager.GetString("Wintid_RegistrationstringMenuText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alphanumeric.
        /// </summary>
        public static string Wintid_Registrationstring_Alphanumeric {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_Alphanumeric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Charge code.
        /// </summary>
        public static string Wintid_Registrationstring_CommonCostcenter {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_CommonCostcenter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Charge code.
        /// </summary>
        public static string Wintid_Registrationstring_CostCenter {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_CostCenter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Absence code length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthAbsencecode {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthAbsencecode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calendar content length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthCalender {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthCalender", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Card number length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthCardNumber {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthCardNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ChargeCode Length 1.
        /// </summary>
        public static string Wintid_Registrationstring_LengthCCLevel1 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthCCLevel1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ChargeCode Length 2.
        /// </summary>
        public static string Wintid_Registrationstring_LengthCCLevel2 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthCCLevel2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ChargeCode Length 3.
        /// </summary>
        public static string Wintid_Registrationstring_LengthCCLevel3 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthCCLevel3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ChargeCode Length 4.
        /// </summary>
        public static string Wintid_Registrationstring_LengthCCLevel4 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthCCLevel4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ChargeCode Length 5.
        /// </summary>
        public static string Wintid_Registrationstring_LengthCCLevel5 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthCCLevel5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extra ID length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthExtrasId {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthExtrasId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extra values length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthExtrasValues {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthExtrasValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Length for jobnumber.
        /// </summary>
        public static string Wintid_Registrationstring_LengthJobNumber {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthJobNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overtime code length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthOvertime {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthOvertime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pfield 1 length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthPfield1 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthPfield1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pfield 2 length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthPfield2 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthPfield2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pfield 3 length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthPfield3 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthPfield3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pfield 4 length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthPfield4 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthPfield4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pfield 5 length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthPfield5 {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthPfield5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Produced number / defects.
        /// </summary>
        public static string Wintid_Registrationstring_LengthProducedDefects {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthProducedDefects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Produced number length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthProducedNr {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthProducedNr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Schema length.
        /// </summary>
        public static string Wintid_Registrationstring_LengthSchema {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_LengthSchema", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Numeric.
        /// </summary>
        public static string Wintid_Registrationstring_Numeric {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_Numeric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Produced number/defects.
        /// </summary>
        public static string Wintid_Registrationstring_ProducedNrDefects {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_ProducedNrDefects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Production.
        /// </summary>
        public static string Wintid_Registrationstring_Production {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_Production", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registration string details.
        /// </summary>
        public static string Wintid_Registrationstring_RegistrationstringDetails {
            get {
                return ResourceManager.GetString("Wintid_Registrationstring_RegistrationstringDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selection for GDPR.
        /// </summary>
        public static string WinTid_Reports_Gdpr {
            get {
                return ResourceManager.GetString("WinTid_Reports_Gdpr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GDPR.
        /// </summary>
        public static string WinTid_Reports_GdprReport {
            get {
                return ResourceManager.GetString("WinTid_Reports_GdprReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show report.
        /// </summary>
        public static string WinTid_Reports_GetReport {
            get {
                return ResourceManager.GetString("WinTid_Reports_GetReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic sequence number.
        /// </summary>
        public static string Wintid_Report_AutomaticSequenceNumber {
            get {
                return ResourceManager.GetString("Wintid_Report_AutomaticSequenceNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From time.
        /// </summary>
        public static string Wintid_Report_FromTime {
            get {
                return ResourceManager.GetString("Wintid_Report_FromTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Row number.
        /// </summary>
        public static string Wintid_Report_RowNumber {
            get {
                return ResourceManager.GetString("Wintid_Report_RowNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to See attached report.
        /// </summary>
        public static string WinTid_Report_SeeAttachedReport {
            get {
                return ResourceManager.GetString("WinTid_Report_SeeAttachedReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To time.
        /// </summary>
        public static string Wintid_Report_ToTime {
            get {
                return ResourceManager.GetString("Wintid_Report_ToTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Employees who not arrived.
        /// </summary>
        public static string Wintid_Resepsjon_AnsattIkkeAnkomet {
            get {
                return ResourceManager.GetString("Wintid_Resepsjon_AnsattIkkeAnkomet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit daily status overview reason.
        /// </summary>
        public static string Wintid_Resepsjon_EndreDagligstatusOversiktAarsak {
            get {
                return ResourceManager.GetString("Wintid_Resepsjon_EndreDagligstatusOversiktAarsak", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today results.
        /// </summary>
        public static string WinTid_ResultatKorr_DagensRes {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_DagensRes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only add risult value.
        /// </summary>
        public static string WinTid_ResultatKorr_LeggTilVerdiResultat {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_LeggTilVerdiResultat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update sum overtime.
        /// </summary>
        public static string WinTid_ResultatKorr_OppdatereSumOvertid {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_OppdatereSumOvertid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update sum time.
        /// </summary>
        public static string WinTid_ResultatKorr_OppdatereSumTimer {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_OppdatereSumTimer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results in (days).
        /// </summary>
        public static string WinTid_ResultatKorr_ResInnDager {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_ResInnDager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results in (time).
        /// </summary>
        public static string WinTid_ResultatKorr_ResInnTimer {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_ResInnTimer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results out (days).
        /// </summary>
        public static string WinTid_ResultatKorr_ResUtDager {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_ResUtDager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results out (time).
        /// </summary>
        public static string WinTid_ResultatKorr_ResUtTimer {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_ResUtTimer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Must select category.
        /// </summary>
        public static string WinTid_ResultatKorr_VelgKategoriOblig {
            get {
                return ResourceManager.GetString("WinTid_ResultatKorr_VelgKategoriOblig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results by month.
        /// </summary>
        public static string WinTid_Results_By_Month {
            get {
                return ResourceManager.GetString("WinTid_Results_By_Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Results by week.
        /// </summary>
        public static string WinTid_Results_By_Week {
            get {
                return ResourceManager.GetString("WinTid_Results_By_Week", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select by period.
        /// </summary>
        public static string WinTid_Results_Select_By_Period {
            get {
                return ResourceManager.GetString("WinTid_Results_Select_By_Period", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rules for sick leave.
        /// </summary>
        public static string Wintid_RulesForSickLeave {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use the actual registered days/absence percent when counting self reported absence percent.
        /// </summary>
        public static string WinTid_RulesForSickLeaveCountActualDays {
            get {
                return ResourceManager.GetString("WinTid_RulesForSickLeaveCountActualDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed.
        /// </summary>
        public static string Wintid_RulesForSickLeave_Allowed {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_Allowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max number in one self declaration.
        /// </summary>
        public static string Wintid_RulesForSickLeave_AllowedSelfDefined {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_AllowedSelfDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checkpoints.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CheckPoints {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CheckPoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for sick leave (awaiting first date of sickness).
        /// </summary>
        public static string Wintid_RulesForSickLeave_CodeAwaitingSickness {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CodeAwaitingSickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for child care sick leave.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CodeChildCarersSickness {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CodeChildCarersSickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for sick leave due to illness in the family.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CodeChildSickness {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CodeChildSickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for absence during permission for nursing mothers.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CodeForPermission {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CodeForPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for sick leave with a part time sickness certificate.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CodePartialSickness {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CodePartialSickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for sick leave with self declaration.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CodeSelfCertificate {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CodeSelfCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for work load absence.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CodeWorkLoad {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CodeWorkLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for reduced working time.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CodeWorktime {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CodeWorktime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Count occurrences in.
        /// </summary>
        public static string Wintid_RulesForSickLeave_CountOccurrence {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_CountOccurrence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Days.
        /// </summary>
        public static string Wintid_RulesForSickLeave_Daynumber {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_Daynumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to delete the checkpoint ?.
        /// </summary>
        public static string Wintid_RulesForSickLeave_DeleteCheckpointWarning {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_DeleteCheckpointWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        public static string Wintid_RulesForSickLeave_Description {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable category in employer&#39;s period (Day 1-15).
        /// </summary>
        public static string Wintid_RulesForSickLeave_EnableCategoryInsideEmployersPeriod {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_EnableCategoryInsideEmployersPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable category outside emaployer&#39;s period (From day 16).
        /// </summary>
        public static string Wintid_RulesForSickLeave_EnableCategoryOutsideEmployersPeriod {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_EnableCategoryOutsideEmployersPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to General.
        /// </summary>
        public static string Wintid_RulesForSickLeave_General {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_General", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show warnings.
        /// </summary>
        public static string Wintid_RulesForSickLeave_MakeWarnings {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_MakeWarnings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum day in one self declaration.
        /// </summary>
        public static string Wintid_RulesForSickLeave_MaxDaysInOneSelfDefined {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_MaxDaysInOneSelfDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum days with self declared sick leave.
        /// </summary>
        public static string Wintid_RulesForSickLeave_MaxDayswithSelfcertified {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_MaxDayswithSelfcertified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum number of days with self certified absence.
        /// </summary>
        public static string Wintid_RulesForSickLeave_MinNumDays {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_MinNumDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Days.
        /// </summary>
        public static string Wintid_RulesForSickLeave_NumDaysInEmployerPeriod {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_NumDaysInEmployerPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of months employed.
        /// </summary>
        public static string Wintid_RulesForSickLeave_NumMonthsEmployed {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_NumMonthsEmployed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Among weeks after permission for nursing mothers.
        /// </summary>
        public static string Wintid_RulesForSickLeave_NumWeeksAfterPermission {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_NumWeeksAfterPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Among weeks before child carers sickness.
        /// </summary>
        public static string Wintid_RulesForSickLeave_NumWeeksBeforeChildSick {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_NumWeeksBeforeChildSick", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Occurrence count on.
        /// </summary>
        public static string Wintid_RulesForSickLeave_OccurrenceCountedIn {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_OccurrenceCountedIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One child (0-14 years).
        /// </summary>
        public static string Wintid_RulesForSickLeave_OneChild {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_OneChild", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Over two children (0-12 years).
        /// </summary>
        public static string Wintid_RulesForSickLeave_OverTwoChildren {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_OverTwoChildren", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rules for child care sick leave.
        /// </summary>
        public static string Wintid_RulesForSickLeave_RulesForChildSickness {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_RulesForChildSickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Self certificate.
        /// </summary>
        public static string Wintid_RulesForSickLeave_SelfCertificate {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_SelfCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Self certificate on day number.
        /// </summary>
        public static string Wintid_RulesForSickLeave_SendAlertOnDayNumber {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_SendAlertOnDayNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send alert to manager.
        /// </summary>
        public static string Wintid_RulesForSickLeave_SendAlertToManagers {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_SendAlertToManagers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sick children.
        /// </summary>
        public static string Wintid_RulesForSickLeave_SickChildren {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_SickChildren", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code for sick leave.
        /// </summary>
        public static string Wintid_RulesForSickLeave_SickLeave {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_SickLeave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Two children (0-24 years).
        /// </summary>
        public static string Wintid_RulesForSickLeave_TwoChildren {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_TwoChildren", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Values for child care sick leave.
        /// </summary>
        public static string Wintid_RulesForSickLeave_ValuesForChildSickness {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_ValuesForChildSickness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Values for IA.
        /// </summary>
        public static string Wintid_RulesForSickLeave_ValuesIA {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_ValuesIA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Values.
        /// </summary>
        public static string Wintid_RulesForSickLeave_ValuesStd {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_ValuesStd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Just now you have zero self certificates left in the current period. Note that the self certificate period may have begun before the actual absence, and that the dates may differ. Please so check the Self certificate overview..
        /// </summary>
        public static string Wintid_RulesForSickLeave_WarningLastAllowed {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_WarningLastAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Just now you have one self certificate left in the current period. Note that the self certificate period may have begun before the actual absence, and that the dates may differ. Please so check the Self certificate overview..
        /// </summary>
        public static string Wintid_RulesForSickLeave_WarningLastButOne {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_WarningLastButOne", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have reached your quota for self certified absence. Please consult your manager about this.
        /// </summary>
        public static string Wintid_RulesForSickLeave_WarningTooMany {
            get {
                return ResourceManager.GetString("Wintid_RulesForSickLeave_WarningTooMany", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scheduler configuration.
        /// </summary>
        public static string Wintid_SchedulerConfiguration {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup directory.
        /// </summary>
        public static string Wintid_SchedulerConfiguration_BackUpFolder {
            get {
                return ResourceManager.GetString("Wintid_SchedulerConfiguration_BackUpFolder", resourceCulture);
            }
        }
    }
}
