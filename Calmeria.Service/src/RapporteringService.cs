namespace Calmeria.Service {
    using Calmeria.Cargo;
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Grunndata;
    using Calmeria.Cargo.Rapportering;
    using Calmeria.DataAccess;
    using Calmeria.Service.Rapportering;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Tilbyr tjeneste for å hente ut enkle rapporter
    /// </summary>
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - not sure if we need transactions")]
    public partial class RapporteringService : AbstractService
    {

        private static IdOgStrengListe _fravaerkodelisteGrunndata;
        private static IdOgStrengListe _otKodelisteGrunndata;
        private static StringIdOgStringListe _registreringsTypeListeGrunndata;
        private static StringIdOgStringListe _variabeltTilleggListeGrunndata;
        private static LongIdOgStrengListe _jobbListeGrunndata;
        private static LongIdOgStrengListe _kstedListeGrunndata;
        private static KategoriListe _kategoriListeGrunndata;
        private static IdOgStrengListe _departmentList;

        #region Konstruktører

        /// <summary>
        /// konstruktør
        /// </summary>
        public RapporteringService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        #endregion

        /// <summary>
        /// Genererer rapport for innrapportering til SSB av lønnsarter.
        /// May return null in case of error.
        /// </summary>
        /// <param name="reportCargo"></param>
        /// <param name="lonnsarttabellNr"></param>
        /// <param name="lonnsarttabellName"></param>
        /// <returns></returns>
        public XmlDocumentSerializable GenerateSalaryReport(RapportCargoBase reportCargo, int lonnsarttabellNr, string lonnsarttabellName)
        {
            // The cast throws InvalidCastException unless reportCargo is a SalaryReportCargo. This
            // path opens no transaction of its own, unlike GenererRapport.
            var rapport =  RapportAssembler.CreateSalaryReport((SalaryReportCargo) reportCargo);

            return rapport.GetSalaryReport(lonnsarttabellNr, lonnsarttabellName);

        }
      
        /// <summary>
        /// Generer rapport fra et sett med parametere.
        /// </summary>
        /// <param name="reportCargo">Rapportparametere</param>
        /// <returns>Rapporten som Xml dokument.</returns>
        public List<XmlDocumentSerializable> GenererRapport(RapportCargoBase reportCargo)
        {
            RapportBase rapport = null;
            // Only the report types listed here are handled; any other RapportType leaves rapport
            // null, and the call below then fails inside the try and that exception is rethrown. Each cast
            // assumes the cargo's runtime type matches its RapportType; a mismatch throws
            // InvalidCastException before any transaction is opened, so that exception reaches the
            // caller.
            switch (reportCargo.RapportType)
            {
                case RapportTypeEnum.AnsattProsjektTimerRapport:
                    rapport = RapportAssembler.LagAnsattProsjektTimerRapport((AnsattProsjektTimerRapportCargo)reportCargo);
                    break;
                case RapportTypeEnum.ProsjektStatusrapport:
                    rapport = RapportAssembler.LagProsjektstatusRapport((ProsjektstatusRapportCargo)reportCargo);
                    break;
                case RapportTypeEnum.ProsjektTimerRapport:
                    rapport = RapportAssembler.LagProsjektTimerRapport((ProsjektTimerRapportCargo)reportCargo);
                    break;
                case RapportTypeEnum.SaldoRapport:
                    rapport = RapportAssembler.LagSaldoRapport((SaldoRapportCargo)reportCargo);
                    break;
                case RapportTypeEnum.FerieRapport:
                    rapport = RapportAssembler.LagFerieRapport((FerieRapportCargo)reportCargo);
                    break;
                case RapportTypeEnum.AmlRapport:
                    rapport = new AmlRapport((AmlRapportCargo)reportCargo);
                    break;
                case RapportTypeEnum.AbsenceStatisticsSSBReport:
                    rapport = RapportAssembler.CreateAbsenceCodesSSBReport((AbsenceStatisticsSSBReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.RevisionReport:
                    rapport = RapportAssembler.CreateRevisionReport((RevisionReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.ResultCorrectionsReport:
                    rapport = RapportAssembler.CreateResultCorrectionReport((ResultCorrectionReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.AbsenceReportDetailed:
                    rapport = RapportAssembler.CreateAbsenceReport((AbsenceReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.EmployeeInformationReport:
                    rapport = RapportAssembler.CreateEmployeeInfoReport((EmployeeInfoReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.JobReport:
                    rapport = RapportAssembler.CreateJobReport((JobReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.AttendanceReport:
                    rapport = RapportAssembler.CreateAttendanceReport((AttendanceReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.IndataReport:
                    rapport = RapportAssembler.CreateIndataReport((IndataReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.AbsenceStatisticsReport:
                    rapport = RapportAssembler.CreateAbsenceStatisticsReport((FravaersStatistikkCargo)reportCargo);
                    break;
                case RapportTypeEnum.ResultReportGroups:
                    rapport = RapportAssembler.CreateResultReportGrouped((ResultReportGroupedCargo)reportCargo);
                    break;
                case RapportTypeEnum.GodkjenningsRapport:
                    rapport = RapportAssembler.LagGodkjenningsRapport((GodkjenningRapportCargo)reportCargo);
                    break;
                case RapportTypeEnum.KostnadstedRapport:
                    rapport = RapportAssembler.LagKostnadstedRapport((KostnadStedRapportCargo)reportCargo);
                    break;
                case RapportTypeEnum.SalaryReport:
                    rapport = RapportAssembler.CreateSalaryReport((SalaryReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.AbsencePercentReport:
                    rapport = RapportAssembler.CreateAbsencePercentReport((AbsencePercentReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.CoreTimeRegistrationReport:
                    rapport = RapportAssembler.CreateCoreTimeRegistrationReport((CoreTimeRegistrationReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.RegistrationStatusReport:
                    rapport = RapportAssembler.CreateRegistrationStatusReport((RegistrationStatusReportCargo)reportCargo);
                    break;
                case RapportTypeEnum.ResultReportSelectedCategories:
                    rapport = RapportAssembler.CreateResultSelectedCategoriesReport((ResultReportSelectedCategoriesCargo)reportCargo);
                    break;
                case RapportTypeEnum.AuthorizationReport:
                    rapport = RapportAssembler.CreateAuthorizationReport((AuthorizationReportSelectionCargo)reportCargo);
                    break;
                case RapportTypeEnum.AssignedDepartmentsReport:
                    rapport = RapportAssembler.CreateAssignedDepartmentsReport((AssignedDepartmentsReportSelectionCargo)reportCargo);
                    break;
                case RapportTypeEnum.DepartmentsWithAssignedUsersReport:
                    rapport = RapportAssembler.CreateDepartmentsWithAssignedUsersReport((DepartmentsWithAssignedUsersReportSelectionCargo)reportCargo);
                    break;
                case RapportTypeEnum.PositionControlReport:
                    rapport = RapportAssembler.CreatePositionControlReport((PositionControlReportSelectionCargo)reportCargo);
                    break;
                case RapportTypeEnum.EmployeeSickChildRuleOverviewReport:
                    rapport = RapportAssembler.CreateEmployeeSickChildRuleOverviewReport((EmployeeSickChildRuleOverviewReportSelectionCargo)reportCargo);
                    break;
            }

            ITransactionHelper transaction = DataHelper.GetTransactionObject(null);
            try
            {
                // Any exception from building the report, including the null reference thrown when
                // the report type matched no case above, is rethrown to the caller after the
                // transaction is aborted.
                return rapport.HentRapport(transaction);
            }
            catch (Exception)
            {
                // The transaction is always created by this method, so it is aborted here before
                // FinalizeTransaction runs in the finally block.
                transaction.Abort();
                throw;
            }
            finally
            {
                // Runs on success, on failure and after the early return inside try, so every
                // transaction opened above is finalized exactly once.
                transaction.FinalizeTransaction();
            }
        }
        /// <summary>
        /// Henter rapport fra et sett med parametere
        /// </summary>
        /// <param name="cargo">Rapportparametere</param>
        /// <returns>Rapporten som Xml dokument</returns>
        public string HentRapport(RapportUtvalgsCargo cargo)
        {
            // Passing null lets the internal overload obtain and manage its own transaction.
            return HentRapport(cargo, null);
        }

        /// <summary>
        /// Henter rapport fra et sett med parametere
        /// </summary>
        /// <param name="cargo">Rapportparametere</param>
        /// <param name="transaction">Transaksjonsobjekt</param>
        /// <returns>Rapporten som Xml dokument</returns>
        internal string HentRapport(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            // TransactionWrapper receives the caller's transaction, or null from the public
            // overload, and hands the lambda the transaction to use as t.
            return DataHelper.TransactionWrapper(transaction, t =>
                                                                  {
                                                                      // Default result for report types with no case
                                                                      // below, so an unlisted RapportType yields the
                                                                      // OuterXml of an empty document rather than
                                                                      // throwing.
                                                                      XmlDocumentSerializable dokument = new XmlDocumentSerializable();

                                                                      switch (cargo.RapportType)
                                                                      {
                                                                          case RapportTypeEnum.FravaerRapport:
                                                                              dokument = HentFravaerRapport(cargo, t);
                                                                              break;
                                                                          case RapportTypeEnum.RegistreringKorreksjonRapport:
                                                                              dokument = HentRegistreringKorreksjonRapport(cargo, t);
                                                                              break;
                                                                          case RapportTypeEnum.ResultatRapport:
                                                                              dokument = HentResultatRapport(cargo, t);
                                                                              break;
                                                                          case RapportTypeEnum.TilleggRegistreringerRapport:
                                                                              dokument = HentTilleggRegistreringerRapport(cargo, t);
                                                                              break;
                                                                          // ResultatPrDato and AvklarteDagerPrDato share one
                                                                          // builder; any difference between them must come
                                                                          // from values carried in the cargo.
                                                                          case RapportTypeEnum.ResultatPrDatoRapport:
                                                                              dokument = HentResultatPrDatoRapport(cargo, t);
                                                                              break;
                                                                          case RapportTypeEnum.AvklarteDagerPrDato:
                                                                              dokument = HentResultatPrDatoRapport(cargo, t);
                                                                              break;
                                                                          case RapportTypeEnum.OvertidMedBegrunnelseRapport:
                                                                              dokument = HentOvertidMedBegrunnelseRapport(cargo, t);
                                                                              break;
                                                                      }
                                                                      return dokument.OuterXml;
                                                                  });
        }

        /// <summary>
        /// Lists jobs through looked up code, name, status, and all pfields
        /// </summary>
        /// <param name="jobStatus">Status</param>
        /// <param name="name">Name</param>
        /// <param name="pfield1Name">Name of pfield 1</param>
        /// <param name="pfield2Name">Name of pfield 2</param>
        /// <param name="pfield3Name">Name of pfield 3</param>
        /// <param name="pfield4Name">Name of pfield 4</param>
        /// <param name="pfield5Name">Name of pfield 5</param>
        /// <param name="count">result limit, -1 means no limit</param>
        /// <returns>List with Jobs</returns>
        public LongIdOgStrengListe ListJobReportJobsWithStatusWithLimits(JobbStatusEnum jobStatus, string name, string pfield1Name, string pfield2Name, string pfield3Name, string pfield4Name, string pfield5Name, int count = -1)
        {
            // Passing a null transaction makes the internal overload own and close its
            // transaction.
            return ListJobReportJobsWithStatusWithLimits(jobStatus, name, pfield1Name, pfield2Name, pfield3Name, pfield4Name, pfield5Name, null, count);
        }

        /// <summary>
        /// Lists jobs through looked up code, name, status, and all pfields
        /// </summary>
        /// <param name="jobStatus">Status</param>
        /// <param name="name">Name</param>
        /// <param name="pfield1Name">Name of pfield 1</param>
        /// <param name="pfield2Name">Name of pfield 2</param>
        /// <param name="pfield3Name">Name of pfield 3</param>
        /// <param name="pfield4Name">Name of pfield 4</param>
        /// <param name="pfield5Name">Name of pfield 5</param>
        /// <param name="transaction">Transaction to use</param>
        /// <param name="count">result limit, -1 means no limit</param>
        /// <returns>List with Jobs</returns>
        internal LongIdOgStrengListe ListJobReportJobsWithStatusWithLimits(JobbStatusEnum jobStatus, string name, string pfield1Name, string pfield2Name, string pfield3Name, string pfield4Name, string pfield5Name, ITransactionHelper transaction, int count = -1)
        {
            Log.TraceEntry(jobStatus, name, pfield1Name, pfield2Name, pfield3Name, pfield4Name, pfield5Name, transaction, count);

            LongIdOgStrengListe retur;
            // Returns either the caller's transaction or a new one; which one it is decides who
            // aborts and finalizes it below.
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A count of -1 means no limit on the number of jobs returned.
                retur = _reportSqlDb.ListJobsWithNamePfieldsAndStatusWithLimits(jobStatus, name, pfield1Name, pfield2Name, pfield3Name, pfield4Name, pfield5Name, trans, count);
            }
            catch (Exception e)
            {
                // Only a transaction created here is aborted; a caller-supplied transaction is
                // left for the caller to roll back, since it may cover other work.
                if (transaction == null) trans.Abort();
                // The original exception is kept as the inner exception so the database error is
                // not lost when rethrown as CouldNotFetchDataException.
                var ex = new CouldNotFetchDataException("Error occurred while finding jobs", e);
                Log.TraceCatch(ex);
                throw ex;
            }
            finally
            {
                // A caller-supplied transaction must stay open for the caller's later work, so it
                // is finalized only when it was created here.
                if (transaction == null) trans.FinalizeTransaction();
            }
            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Lists jobber through looked up code, name, and all pfields
        /// </summary>
        /// <param name="navn">Name</param>
        /// <param name="pfelt1Navn">Name of pfield 1</param>
        /// <param name="pfelt2Navn">Name of pfield 2</param>
        /// <param name="pfelt3Navn">Name of pfield 3</param>
        /// <param name="pfelt4Navn">Name of pfield 4</param>
        /// <param name="pfelt5Navn">Name of pfield 5</param>
        /// <param name="count">result limit, -1 means no limit</param>
        /// <returns>List with Jobs</returns>
        public LongIdOgStrengListe ListJobReportJobsWithNameAndPfieldsWithLimits(string navn, string pfelt1Navn, string pfelt2Navn, string pfelt3Navn, string pfelt4Navn, string pfelt5Navn, int count = -1)
        {
            // Passing a null transaction makes the internal overload own and close its
            // transaction.
            return ListJobReportJobsWithNameAndPfieldsWithLimits(navn, pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, null, count);
        }

        /// <summary>
        /// Lists jobber through looked up code, name, and all pfields
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="pfield1Name">Name of pfield 1</param>
        /// <param name="pfield2Name">Name of pfield 2</param>
        /// <param name="pfield3Name">Name of pfield 3</param>
        /// <param name="pfield4Name">Name of pfield 4</param>
        /// <param name="pfelt5Navn">Name of pfield 5</param>
        /// <param name="transaction">Transaction to use</param>
        /// <param name="count">result limit, -1 means no limit</param>
        /// <returns>List with Jobs</returns>
        internal LongIdOgStrengListe ListJobReportJobsWithNameAndPfieldsWithLimits(string name, string pfield1Name, string pfield2Name, string pfield3Name, string pfield4Name, string pfelt5Navn, ITransactionHelper transaction, int count = -1)
        {
            Log.TraceEntry(name, pfield1Name, pfield2Name, pfield3Name, pfield4Name, pfelt5Navn, transaction, count);

            LongIdOgStrengListe retur;
            // Returns either the caller's transaction or a new one; which one it is decides who
            // aborts and finalizes it below.
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Unlike the status overload, this lookup applies no job status filter. A count of
                // -1 means no limit.
                retur = _reportSqlDb.ListJobsWithNameAndPfieldsWithResultLimits(name, pfield1Name, pfield2Name, pfield3Name, pfield4Name, pfelt5Navn, trans, count);
            }
            catch (Exception e)
            {
                // Only a transaction created here is aborted; a caller-supplied transaction is
                // left for the caller to handle.
                if (transaction == null) trans.Abort();
                // The original exception is kept as the inner exception when rethrown as
                // CouldNotFetchDataException.
                var ex = new CouldNotFetchDataException("Error occurred while finding jobs", e);
                Log.TraceCatch(ex);
                throw ex;
            }
            finally
            {
                // A caller-supplied transaction is left open; only a transaction created here is
                // finalized.
                if (transaction == null) trans.FinalizeTransaction();
            }
            Log.TraceExit(retur);
            return retur;
        }

        #region Hent rapport

        #endregion
    }
}
