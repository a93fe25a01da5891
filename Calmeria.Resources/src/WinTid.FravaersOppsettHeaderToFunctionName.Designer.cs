namespace Calmeria.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class WinTid {
        
        public static string FravaersOppsettHeader1 => ResourceManager.GetString("FravaersOppsettHeader1", resourceCulture);
        
        public static string FravaersOppsettHeader2 => ResourceManager.GetString("FravaersOppsettHeader2", resourceCulture);
        
        public static string FravaersOppsettHeader3 => ResourceManager.GetString("FravaersOppsettHeader3", resourceCulture);
        
        public static string FravaersOppsettHeader4 => ResourceManager.GetString("FravaersOppsettHeader4", resourceCulture);
        
        public static string FravaersOppsettKategorierForFravaerene => ResourceManager.GetString("FravaersOppsettKategorierForFravaerene", resourceCulture);
        
        public static string FravaersOppsettKategorierIkkeInkludert => ResourceManager.GetString("FravaersOppsettKategorierIkkeInkludert", resourceCulture);
        
        public static string FravaersOppsettRapportNavn => ResourceManager.GetString("FravaersOppsettRapportNavn", resourceCulture);
        
        public static string FravaersOppsettVarighet1 => ResourceManager.GetString("FravaersOppsettVarighet1", resourceCulture);
        
        public static string FravaersOppsettVarighet2 => ResourceManager.GetString("FravaersOppsettVarighet2", resourceCulture);
        
        public static string FravaersOppsettVarighet3 => ResourceManager.GetString("FravaersOppsettVarighet3", resourceCulture);
        
        public static string FravaersOppsettVarighet4 => ResourceManager.GetString("FravaersOppsettVarighet4", resourceCulture);
        
        public static string FravaersStatistikkAldersgruppe => ResourceManager.GetString("FravaersStatistikkAldersgruppe", resourceCulture);
        
        public static string FravaersstatistikkAldersgrupper => ResourceManager.GetString("FravaersstatistikkAldersgrupper", resourceCulture);
        
        public static string FravaersstatistikkAvdelingsvis => ResourceManager.GetString("FravaersstatistikkAvdelingsvis", resourceCulture);
        
        public static string FravaersStatistikkDeltid => ResourceManager.GetString("FravaersStatistikkDeltid", resourceCulture);
        
        public static string FravaersStatistikkGjsnittligAntAnsatte => ResourceManager.GetString("FravaersStatistikkGjsnittligAntAnsatte", resourceCulture);
        
        public static string FravaersStatistikkGruppering => ResourceManager.GetString("FravaersStatistikkGruppering", resourceCulture);
        
        public static string FravaersStatistikkHeltid => ResourceManager.GetString("FravaersStatistikkHeltid", resourceCulture);
        
        public static string FravaersstatistikkHeltidDeltid => ResourceManager.GetString("FravaersstatistikkHeltidDeltid", resourceCulture);
        
        public static string FravaersStatistikkHeravBetavBedrift => ResourceManager.GetString("FravaersStatistikkHeravBetavBedrift", resourceCulture);
        
        public static string FravaersStatistikkMuligeDagsverk => ResourceManager.GetString("FravaersStatistikkMuligeDagsverk", resourceCulture);
        
        public static string FravaersStatistikkProsentFravaer => ResourceManager.GetString("FravaersStatistikkProsentFravaer", resourceCulture);
        
        public static string FravaersStatistikkStillingsandel => ResourceManager.GetString("FravaersStatistikkStillingsandel", resourceCulture);
        
        public static string FravaersstatistikkStillingskategori => ResourceManager.GetString("FravaersstatistikkStillingskategori", resourceCulture);
        
        public static string FravaersStatistikkTilsammen => ResourceManager.GetString("FravaersStatistikkTilsammen", resourceCulture);
        
        public static string FravaersStatistikkTotaltfravaer => ResourceManager.GetString("FravaersStatistikkTotaltfravaer", resourceCulture);
        
        public static string FravaersStatistikkTotaltfravaerKvinner => ResourceManager.GetString("FravaersStatistikkTotaltfravaerKvinner", resourceCulture);
        
        public static string FravaersStatistikkTotaltfravaerMenn => ResourceManager.GetString("FravaersStatistikkTotaltfravaerMenn", resourceCulture);
        
        public static string FravaersStatistikkVisAnsatte => ResourceManager.GetString("FravaersStatistikkVisAnsatte", resourceCulture);
        
        public static string Fravsjekk => ResourceManager.GetString("Fravsjekk", resourceCulture);
        
        public static string FreeDay => ResourceManager.GetString("FreeDay", resourceCulture);
        
        public static string Friday => ResourceManager.GetString("Friday", resourceCulture);
        
        public static string FridayShort => ResourceManager.GetString("FridayShort", resourceCulture);
        
        public static string From => ResourceManager.GetString("From", resourceCulture);
        
        public static string FromAccessToEmployee => ResourceManager.GetString("FromAccessToEmployee", resourceCulture);
        
        public static string FromAuthorizationAssignment => ResourceManager.GetString("FromAuthorizationAssignment", resourceCulture);
        
        public static string FromDate => ResourceManager.GetString("FromDate", resourceCulture);
        
        public static string FromNo => ResourceManager.GetString("FromNo", resourceCulture);
        
        public static string FromNrGreaterToNr => ResourceManager.GetString("FromNrGreaterToNr", resourceCulture);
        
        public static string FromNrMandatory => ResourceManager.GetString("FromNrMandatory", resourceCulture);
        
        public static string FromNrRange1 => ResourceManager.GetString("FromNrRange1", resourceCulture);
        
        public static string FromNrRangeSchema => ResourceManager.GetString("FromNrRangeSchema", resourceCulture);
        
        public static string FromPositionId => ResourceManager.GetString("FromPositionId", resourceCulture);
        
        public static string FromShiftType => ResourceManager.GetString("FromShiftType", resourceCulture);
        
        public static string FromTime => ResourceManager.GetString("FromTime", resourceCulture);
        
        public static string FromToTimeApplyPerDay => ResourceManager.GetString("FromToTimeApplyPerDay", resourceCulture);
        
        public static string FullAccessToOwnData => ResourceManager.GetString("FullAccessToOwnData", resourceCulture);
        
        public static string FullAccessToSelf => ResourceManager.GetString("FullAccessToSelf", resourceCulture);
        
        public static string FullAccessToSelfInfo => ResourceManager.GetString("FullAccessToSelfInfo", resourceCulture);
        
        public static string FullTimeMen => ResourceManager.GetString("FullTimeMen", resourceCulture);
        
        public static string FullTimeNotSpecified => ResourceManager.GetString("FullTimeNotSpecified", resourceCulture);
        
        public static string FullTimeOther => ResourceManager.GetString("FullTimeOther", resourceCulture);
        
        public static string FullTimeWomen => ResourceManager.GetString("FullTimeWomen", resourceCulture);
        
        public static string FullTimeWorkHoursPerWeekForEmployees => ResourceManager.GetString("FullTimeWorkHoursPerWeekForEmployees", resourceCulture);
        
        public static string FunctionId => ResourceManager.GetString("FunctionId", resourceCulture);
        
        public static string FunctionName => ResourceManager.GetString("FunctionName", resourceCulture);
        
        public static string FunctionName_AboutMinWinTid => ResourceManager.GetString("FunctionName_AboutMinWinTid", resourceCulture);
        
        public static string FunctionName_AbsenceImport => ResourceManager.GetString("FunctionName_AbsenceImport", resourceCulture);
        
        public static string FunctionName_AbsenceOverview => ResourceManager.GetString("FunctionName_AbsenceOverview", resourceCulture);
        
        public static string FunctionName_AbsencePercentReport => ResourceManager.GetString("FunctionName_AbsencePercentReport", resourceCulture);
        
        public static string FunctionName_AbsencePlanGroups => ResourceManager.GetString("FunctionName_AbsencePlanGroups", resourceCulture);
        
        public static string FunctionName_AbsenceReport => ResourceManager.GetString("FunctionName_AbsenceReport", resourceCulture);
        
        public static string FunctionName_AbsenceReportDetailed => ResourceManager.GetString("FunctionName_AbsenceReportDetailed", resourceCulture);
        
        public static string FunctionName_AbsenceStatisticsReport => ResourceManager.GetString("FunctionName_AbsenceStatisticsReport", resourceCulture);
        
        public static string FunctionName_AbsenceStatisticsSSBReport => ResourceManager.GetString("FunctionName_AbsenceStatisticsSSBReport", resourceCulture);
        
        public static string FunctionName_ActivityStatistics => ResourceManager.GetString("FunctionName_ActivityStatistics", resourceCulture);
        
        public static string FunctionName_AddReports => ResourceManager.GetString("FunctionName_AddReports", resourceCulture);
        
        public static string FunctionName_Adgangskontroll => ResourceManager.GetString("FunctionName_Adgangskontroll", resourceCulture);
        
        public static string FunctionName_AllEmployeeReports => ResourceManager.GetString("FunctionName_AllEmployeeReports", resourceCulture);
        
        public static string FunctionName_AmlOtRapportWt => ResourceManager.GetString("FunctionName_AmlOtRapportWt", resourceCulture);
        
        public static string FunctionName_AMLOverview => ResourceManager.GetString("FunctionName_AMLOverview", resourceCulture);
        
        public static string FunctionName_ApprovalReport => ResourceManager.GetString("FunctionName_ApprovalReport", resourceCulture);
        
        public static string FunctionName_Arbeidsplan => ResourceManager.GetString("FunctionName_Arbeidsplan", resourceCulture);
        
        public static string FunctionName_ArbeidsplanWt => ResourceManager.GetString("FunctionName_ArbeidsplanWt", resourceCulture);
        
        public static string FunctionName_AttendanceReport => ResourceManager.GetString("FunctionName_AttendanceReport", resourceCulture);
        
        public static string FunctionName_AuditLog => ResourceManager.GetString("FunctionName_AuditLog", resourceCulture);
        
        public static string FunctionName_AuditLogKunTildelteAnsatte => ResourceManager.GetString("FunctionName_AuditLogKunTildelteAnsatte", resourceCulture);
        
        public static string FunctionName_AuthorizationReport => ResourceManager.GetString("FunctionName_AuthorizationReport", resourceCulture);
        
        public static string FunctionName_Avviksrapport => ResourceManager.GetString("FunctionName_Avviksrapport", resourceCulture);
        
        public static string FunctionName_BalanceReport => ResourceManager.GetString("FunctionName_BalanceReport", resourceCulture);
        
        public static string FunctionName_BalanceRoundingOff => ResourceManager.GetString("FunctionName_BalanceRoundingOff", resourceCulture);
        
        public static string FunctionName_BalanceRoundingOff_MenuTranslation => ResourceManager.GetString("FunctionName_BalanceRoundingOff_MenuTranslation", resourceCulture);
        
        public static string FunctionName_Beregning => ResourceManager.GetString("FunctionName_Beregning", resourceCulture);
        
        public static string FunctionName_Beregningsskjema => ResourceManager.GetString("FunctionName_Beregningsskjema", resourceCulture);
        
        public static string FunctionName_BrukeradministrasjonLes => ResourceManager.GetString("FunctionName_BrukeradministrasjonLes", resourceCulture);
        
        public static string FunctionName_BrukeradministrasjonSkriv => ResourceManager.GetString("FunctionName_BrukeradministrasjonSkriv", resourceCulture);
        
        public static string FunctionName_Calculation => ResourceManager.GetString("FunctionName_Calculation", resourceCulture);
        
        public static string FunctionName_CalculationExtras => ResourceManager.GetString("FunctionName_CalculationExtras", resourceCulture);
        
        public static string FunctionName_Calculationrules => ResourceManager.GetString("FunctionName_Calculationrules", resourceCulture);
        
        public static string FunctionName_Calender => ResourceManager.GetString("FunctionName_Calender", resourceCulture);
        
        public static string FunctionName_CalenderSeries => ResourceManager.GetString("FunctionName_CalenderSeries", resourceCulture);
        
        public static string FunctionName_CategoryAndAbsenceWarnings => ResourceManager.GetString("FunctionName_CategoryAndAbsenceWarnings", resourceCulture);
        
        public static string FunctionName_ChangeCalculationSchemes => ResourceManager.GetString("FunctionName_ChangeCalculationSchemes", resourceCulture);
        
        public static string FunctionName_Configuration => ResourceManager.GetString("FunctionName_Configuration", resourceCulture);
        
        public static string FunctionName_ConfigurationTilgangDefinereOppsett => ResourceManager.GetString("FunctionName_ConfigurationTilgangDefinereOppsett", resourceCulture);
        
        public static string FunctionName_ConfigurationTilgangVelgeOppsett => ResourceManager.GetString("FunctionName_ConfigurationTilgangVelgeOppsett", resourceCulture);
        
        public static string FunctionName_ContingencyOverview => ResourceManager.GetString("FunctionName_ContingencyOverview", resourceCulture);

        public static string FunctionName_ContingencyRoles => ResourceManager.GetString("FunctionName_ContingencyRoles", resourceCulture);

        public static string FunctionName_ContingencyZoneSetup => ResourceManager.GetString("FunctionName_ContingencyZoneSetup", resourceCulture);
        
        public static string FunctionName_CoreTimeRegistrationsReport => ResourceManager.GetString("FunctionName_CoreTimeRegistrationsReport", resourceCulture);
        
        public static string FunctionName_CostCenterDefinition => ResourceManager.GetString("FunctionName_CostCenterDefinition", resourceCulture);
        
        public static string FunctionName_CostCenterReport => ResourceManager.GetString("FunctionName_CostCenterReport", resourceCulture);
        
        public static string FunctionName_CountryCodes => ResourceManager.GetString("FunctionName_CountryCodes", resourceCulture);
        
        public static string FunctionName_DagligOversiktLes => ResourceManager.GetString("FunctionName_DagligOversiktLes", resourceCulture);
        
        public static string FunctionName_DagligOversiktSkriv => ResourceManager.GetString("FunctionName_DagligOversiktSkriv", resourceCulture);
        
        public static string FunctionName_Dagsrapport => ResourceManager.GetString("FunctionName_Dagsrapport", resourceCulture);
        
        public static string FunctionName_Dashboard => ResourceManager.GetString("FunctionName_Dashboard", resourceCulture);
        
        public static string FunctionName_DashboardCreateEditSetups => ResourceManager.GetString("FunctionName_DashboardCreateEditSetups", resourceCulture);
        
        public static string FunctionName_DatabasescriptSkriv => ResourceManager.GetString("FunctionName_DatabasescriptSkriv", resourceCulture);
        
        public static string FunctionName_DataCollectionStatus => ResourceManager.GetString("FunctionName_DataCollectionStatus", resourceCulture);
        
        public static string FunctionName_DeadlineSetups => ResourceManager.GetString("FunctionName_DeadlineSetups", resourceCulture);
        
        public static string FunctionName_DefinerePersonellopplysninger => ResourceManager.GetString("FunctionName_DefinerePersonellopplysninger", resourceCulture);
        
        public static string FunctionName_DeleteEmployees => ResourceManager.GetString("FunctionName_DeleteEmployees", resourceCulture);
        
        public static string FunctionName_DeleteJobs => ResourceManager.GetString("FunctionName_DeleteJobs", resourceCulture);
        
        public static string FunctionName_DeleteTimeData => ResourceManager.GetString("FunctionName_DeleteTimeData", resourceCulture);
        
        public static string FunctionName_DeleteUser => ResourceManager.GetString("FunctionName_DeleteUser", resourceCulture);
        
        public static string FunctionName_DepartmentAssignedUsersReport => ResourceManager.GetString("FunctionName_DepartmentAssignedUsersReport", resourceCulture);
        
        public static string FunctionName_EksportfraWinTidSkriv => ResourceManager.GetString("FunctionName_EksportfraWinTidSkriv", resourceCulture);
        
        public static string FunctionName_EmployeeCalenderCalculation => ResourceManager.GetString("FunctionName_EmployeeCalenderCalculation", resourceCulture);
        
        public static string FunctionName_EmployeeInformation => ResourceManager.GetString("FunctionName_EmployeeInformation", resourceCulture);
        
        public static string FunctionName_EmployeeInformationReport => ResourceManager.GetString("FunctionName_EmployeeInformationReport", resourceCulture);
        
        public static string FunctionName_EmployeeSickChildRuleOverviewReport => ResourceManager.GetString("FunctionName_EmployeeSickChildRuleOverviewReport", resourceCulture);
        
        public static string FunctionName_EmployeeStatusSetup => ResourceManager.GetString("FunctionName_EmployeeStatusSetup", resourceCulture);
        
        public static string FunctionName_EmployeeTimePerProjectReport => ResourceManager.GetString("FunctionName_EmployeeTimePerProjectReport", resourceCulture);
        
        public static string FunctionName_ExportConfiguration => ResourceManager.GetString("FunctionName_ExportConfiguration", resourceCulture);
        
        public static string FunctionName_ExtrasReport => ResourceManager.GetString("FunctionName_ExtrasReport", resourceCulture);
        
        public static string FunctionName_ExtrasWithDescriptionReport => ResourceManager.GetString("FunctionName_ExtrasWithDescriptionReport", resourceCulture);
        
        public static string FunctionName_FailedTransactionsOverview => ResourceManager.GetString("FunctionName_FailedTransactionsOverview", resourceCulture);
        
        public static string FunctionName_Feilstemplinger => ResourceManager.GetString("FunctionName_Feilstemplinger", resourceCulture);
        
        public static string FunctionName_FerieOverforing => ResourceManager.GetString("FunctionName_FerieOverforing", resourceCulture);
        
        public static string FunctionName_Ferierapport => ResourceManager.GetString("FunctionName_Ferierapport", resourceCulture);
        
        public static string FunctionName_ForsakranskassanEtter20Dager => ResourceManager.GetString("FunctionName_ForsakranskassanEtter20Dager", resourceCulture);
        
        public static string FunctionName_Fravaer => ResourceManager.GetString("FunctionName_Fravaer", resourceCulture);
        
        public static string FunctionName_Fravaersprosentrapport => ResourceManager.GetString("FunctionName_Fravaersprosentrapport", resourceCulture);
        
        public static string FunctionName_Fravaersrapport => ResourceManager.GetString("FunctionName_Fravaersrapport", resourceCulture);
        
        public static string FunctionName_FravaerssjekkRapport => ResourceManager.GetString("FunctionName_FravaerssjekkRapport", resourceCulture);
        
        public static string FunctionName_Fravaersstatistikk => ResourceManager.GetString("FunctionName_Fravaersstatistikk", resourceCulture);
        
        public static string FunctionName_FremtidigPlanlagtfravaer => ResourceManager.GetString("FunctionName_FremtidigPlanlagtfravaer", resourceCulture);
        
        public static string FunctionName_FtoRapportMedAmlOt => ResourceManager.GetString("FunctionName_FtoRapportMedAmlOt", resourceCulture);
        
        public static string FunctionName_FtoRapportMedProsent => ResourceManager.GetString("FunctionName_FtoRapportMedProsent", resourceCulture);
        
        public static string FunctionName_GDPRReport => ResourceManager.GetString("FunctionName_GDPRReport", resourceCulture);
        
        public static string FunctionName_GeneratePeriods => ResourceManager.GetString("FunctionName_GeneratePeriods", resourceCulture);
        
        public static string FunctionName_GeneratePeriods_MenuTranslation => ResourceManager.GetString("FunctionName_GeneratePeriods_MenuTranslation", resourceCulture);
        
        public static string FunctionName_GlemteUtstemplinger => ResourceManager.GetString("FunctionName_GlemteUtstemplinger", resourceCulture);
        
        public static string FunctionName_GodkjenningAvResultaterStemplinger => ResourceManager.GetString("FunctionName_GodkjenningAvResultaterStemplinger", resourceCulture);
        
        public static string FunctionName_Godkjenningsrapport => ResourceManager.GetString("FunctionName_Godkjenningsrapport", resourceCulture);
        
        public static string FunctionName_GodkjennPeriode => ResourceManager.GetString("FunctionName_GodkjennPeriode", resourceCulture);
        
        public static string FunctionName_Grunndata => ResourceManager.GetString("FunctionName_Grunndata", resourceCulture);
        
        public static string FunctionName_GrunndatarapportAnsattdata => ResourceManager.GetString("FunctionName_GrunndatarapportAnsattdata", resourceCulture);
        
        public static string FunctionName_GrunndatarapportAnsattFrietekster => ResourceManager.GetString("FunctionName_GrunndatarapportAnsattFrietekster", resourceCulture);
        
        public static string FunctionName_GrunndatarapportBeregningsskjemaer => ResourceManager.GetString("FunctionName_GrunndatarapportBeregningsskjemaer", resourceCulture);
        
        public static string FunctionName_GrunndatarapportBeregningsskjemaPrAnsatt => ResourceManager.GetString("FunctionName_GrunndatarapportBeregningsskjemaPrAnsatt", resourceCulture);
        
        public static string FunctionName_GrunndatarapportFravaerskoder => ResourceManager.GetString("FunctionName_GrunndatarapportFravaerskoder", resourceCulture);
        
        public static string FunctionName_GrunndatarapportFrigrupper => ResourceManager.GetString("FunctionName_GrunndatarapportFrigrupper", resourceCulture);
        
        public static string FunctionName_GrunndatarapportHelligdager => ResourceManager.GetString("FunctionName_GrunndatarapportHelligdager", resourceCulture);
        
        public static string FunctionName_GrunndatarapportKalendere => ResourceManager.GetString("FunctionName_GrunndatarapportKalendere", resourceCulture);
        
        public static string FunctionName_GrunndatarapportKalenderTilordning => ResourceManager.GetString("FunctionName_GrunndatarapportKalenderTilordning", resourceCulture);
        
        public static string FunctionName_GrunndatarapportKategorier => ResourceManager.GetString("FunctionName_GrunndatarapportKategorier", resourceCulture);
        
        public static string FunctionName_GrunndatarapportLonnsarter => ResourceManager.GetString("FunctionName_GrunndatarapportLonnsarter", resourceCulture);
        
        public static string FunctionName_GrunndatarapportOvertidskoder => ResourceManager.GetString("FunctionName_GrunndatarapportOvertidskoder", resourceCulture);
        
        public static string FunctionName_GrunnlagForSsbSykefravaersstatistikk => ResourceManager.GetString("FunctionName_GrunnlagForSsbSykefravaersstatistikk", resourceCulture);
        
        public static string FunctionName_Grunnregler => ResourceManager.GetString("FunctionName_Grunnregler", resourceCulture);
        
        public static string FunctionName_Helligdager => ResourceManager.GetString("FunctionName_Helligdager", resourceCulture);
        
        public static string FunctionName_Helligdagsprofiler => ResourceManager.GetString("FunctionName_Helligdagsprofiler", resourceCulture);
        
        public static string FunctionName_Help => ResourceManager.GetString("FunctionName_Help", resourceCulture);
        
        public static string FunctionName_HolidayProfiles => ResourceManager.GetString("FunctionName_HolidayProfiles", resourceCulture);
        
        public static string FunctionName_HolidayReport => ResourceManager.GetString("FunctionName_HolidayReport", resourceCulture);
        
        public static string FunctionName_Holidays => ResourceManager.GetString("FunctionName_Holidays", resourceCulture);
        
        public static string FunctionName_HolidaySetup => ResourceManager.GetString("FunctionName_HolidaySetup", resourceCulture);
        
        public static string FunctionName_HoursPerProjectReport => ResourceManager.GetString("FunctionName_HoursPerProjectReport", resourceCulture);
        
        public static string FunctionName_ImportEksport => ResourceManager.GetString("FunctionName_ImportEksport", resourceCulture);
        
        public static string FunctionName_InDataReport => ResourceManager.GetString("FunctionName_InDataReport", resourceCulture);
        
        public static string FunctionName_Inndatarapport => ResourceManager.GetString("FunctionName_Inndatarapport", resourceCulture);
        
        public static string FunctionName_JobbInformasjon => ResourceManager.GetString("FunctionName_JobbInformasjon", resourceCulture);
        
        public static string FunctionName_JobbKontroll => ResourceManager.GetString("FunctionName_JobbKontroll", resourceCulture);
        
        public static string FunctionName_JobbProduksjonsrapport => ResourceManager.GetString("FunctionName_JobbProduksjonsrapport", resourceCulture);
        
        public static string FunctionName_JobbStatus => ResourceManager.GetString("FunctionName_JobbStatus", resourceCulture);
        
        public static string FunctionName_JobMaintenanceRead => ResourceManager.GetString("FunctionName_JobMaintenanceRead", resourceCulture);
        
        public static string FunctionName_JobMaintenanceWrite => ResourceManager.GetString("FunctionName_JobMaintenanceWrite", resourceCulture);
        
        public static string FunctionName_JobReport => ResourceManager.GetString("FunctionName_JobReport", resourceCulture);
        
        public static string FunctionName_Kalender => ResourceManager.GetString("FunctionName_Kalender", resourceCulture);
        
        public static string FunctionName_Kjernetidsstemplinger => ResourceManager.GetString("FunctionName_Kjernetidsstemplinger", resourceCulture);
        
        public static string FunctionName_KoblingProsessTeam => ResourceManager.GetString("FunctionName_KoblingProsessTeam", resourceCulture);
        
        public static string FunctionName_KoderegisterOppmoteKoder => ResourceManager.GetString("FunctionName_KoderegisterOppmoteKoder", resourceCulture);
        
        public static string FunctionName_KoderegistreFavaerskoder => ResourceManager.GetString("FunctionName_KoderegistreFavaerskoder", resourceCulture);
        
        public static string FunctionName_KoderegistreKategorier => ResourceManager.GetString("FunctionName_KoderegistreKategorier", resourceCulture);
        
        public static string FunctionName_KoderegistreOvertidsKoder => ResourceManager.GetString("FunctionName_KoderegistreOvertidsKoder", resourceCulture);
        
        public static string FunctionName_KoderegistreVariableTillegg => ResourceManager.GetString("FunctionName_KoderegistreVariableTillegg", resourceCulture);
        
        public static string FunctionName_KoderOgKategorier => ResourceManager.GetString("FunctionName_KoderOgKategorier", resourceCulture);
        
        public static string FunctionName_KostnadsstedSkriv => ResourceManager.GetString("FunctionName_KostnadsstedSkriv", resourceCulture);
        
        public static string FunctionName_Kostnadsstedsrapport => ResourceManager.GetString("FunctionName_Kostnadsstedsrapport", resourceCulture);
        
        public static string FunctionName_KostnadsstedsrapportMedGodkjenning => ResourceManager.GetString("FunctionName_KostnadsstedsrapportMedGodkjenning", resourceCulture);
        
        public static string FunctionName_Kundespes => ResourceManager.GetString("FunctionName_Kundespes", resourceCulture);
        
        public static string FunctionName_LesOppsett => ResourceManager.GetString("FunctionName_LesOppsett", resourceCulture);
        
        public static string FunctionName_Locations => ResourceManager.GetString("FunctionName_Locations", resourceCulture);
    }
}
