/*
 * Converts between report selection cargo objects and the report objects built from them, with one
 * static method per direction and report type. Every conversion goes through one of the two
 * private Kopier overloads, which copy the six settings shared by RapportBase and
 * RapportCargoBase; most report builders also keep the incoming cargo in ReportCargo. The matching
 * cargo builders take that stored cargo back out of the report, overwrite its shared settings with
 * the report's current values, and cast it to the specific cargo type. A round trip therefore
 * returns the same cargo instance, not a new one. A report must be built with its cargo stored
 * before it can be turned back into cargo.
 */
namespace Calmeria.Service
{
    using System;
    using System.Collections.Generic;
    using Calmeria.Cargo;
    using Calmeria.Cargo.Rapportering;
    using Calmeria.Service.Rapportering;
    using Calmeria.Service.Rapportering.AbsenceStatistics;

    /// <summary>
    /// Stateless: every member is static and touches only the objects passed in, so calls need no
    /// instance and no ordering beyond building a report before asking it for its cargo.
    /// </summary>
    [Serializable]
    internal class RapportAssembler
    {
        #region Ansatte prosjekttimer rapport

        /// <summary>
        /// Copies the shared settings first, then keeps the cargo itself in ReportCargo so
        /// LagAnsattProsjektTimerRapportCargo can later hand back that same instance.
        /// </summary>
        public static AnsattProsjektTimerRapport LagAnsattProsjektTimerRapport(AnsattProsjektTimerRapportCargo reportCargo)
        {
            var report = new AnsattProsjektTimerRapport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        /// <summary>
        /// Reuses the cargo stored in the report instead of creating one, so any cargo fields that
        /// Kopier does not cover keep the values they had when the report was built. The stored
        /// cargo is changed in place before the cast. If ReportCargo is null, the property writes
        /// in Kopier throw NullReferenceException. If it holds another cargo type, the cast throws
        /// InvalidCastException after the shared fields were already overwritten.
        /// </summary>
        public static AnsattProsjektTimerRapportCargo LagAnsattProsjektTimerRapportCargo(AnsattProsjektTimerRapport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (AnsattProsjektTimerRapportCargo)reportCargo;
        }

        #endregion Ansatte prosjekttimer rapport

        #region Godkjenningsrapport

        /// <summary>
        /// Keeps the cargo for LagGodkjenningsRapportCargo, which writes the report's shared
        /// settings back into it.
        /// </summary>
        public static GodkjenningRapport LagGodkjenningsRapport(GodkjenningRapportCargo reportCargo)
        {
            var report = new GodkjenningRapport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;

            return report;
        }

        public static GodkjenningRapportCargo LagGodkjenningsRapportCargo(GodkjenningRapport report)
        {
            // Example: cargo C with VisDetaljer false builds report R. After R.VisDetaljer is set
            // to true, this call writes true into C and returns C itself, the object R.ReportCargo
            // points to.
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (GodkjenningRapportCargo)reportCargo;
        }
        #endregion

        #region KostnadsSted rapport
        /// <summary>
        /// In the cost-centre pair the cargo direction comes first; it keeps the same round-trip
        /// contract as the other pairs and needs a report whose ReportCargo holds a
        /// KostnadStedRapportCargo.
        /// </summary>
        public static KostnadStedRapportCargo CreateCostCenterReportCargo(KostnadstedRapport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (KostnadStedRapportCargo)reportCargo;
        }

        public static KostnadstedRapport LagKostnadstedRapport(KostnadStedRapportCargo reportCargo)
        {
            var report = new KostnadstedRapport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }
        #endregion

        #region Prosjekttimerrapport

        /// <summary>
        /// Besides the shared settings, this carries the five NullValuesPfield flags and
        /// IsRunFromDashboard onto the report. CreateProjectHoursReportCargo writes back only the
        /// five flags. IsRunFromDashboard travels one way, and the returned cargo keeps whatever
        /// value it already held for it.
        /// </summary>
        public static ProsjektTimerRapport LagProsjektTimerRapport(ProsjektTimerRapportCargo reportCargo)
        {
            var report = new ProsjektTimerRapport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            report.NullValuesPfield1 = reportCargo.NullValuesPfield1;
            report.NullValuesPfield2 = reportCargo.NullValuesPfield2;
            report.NullValuesPfield3 = reportCargo.NullValuesPfield3;
            report.NullValuesPfield4 = reportCargo.NullValuesPfield4;
            report.NullValuesPfield5 = reportCargo.NullValuesPfield5;
            report.IsRunFromDashboard = reportCargo.IsRunFromDashboard;
            return report;
        }
        /// <summary>
        /// Unlike most builders here, this keeps no reference to the cargo: ReportCargo is not set.
        /// The schema, department, employee, grouping, setup and user selections are copied field
        /// by field. No method in this class turns an AbsencePercentReport back into cargo.
        /// </summary>
        public static AbsencePercentReport CreateAbsencePercentReport(AbsencePercentReportCargo reportCargo)
        {
            var report = new AbsencePercentReport();
            Kopier(report, reportCargo);

            report.CalculationSchemaList = reportCargo.CalculationSchemaList;
            report.DepartmentList = reportCargo.DepartmentList;
            report.GroupBy = reportCargo.GroupBy;
            report.SetupId = reportCargo.SetupId;
            report.UserId = reportCargo.UserId;
            report.EmployeeList = reportCargo.EmployeeList;
            return report;

        }

        public static ProsjektTimerRapportCargo CreateProjectHoursReportCargo(ProsjektTimerRapport report)
        {
            // The cast comes before Kopier, so a stored cargo of the wrong type throws
            // InvalidCastException before anything is written. In the pairs that cast on return,
            // the write happens first.
            var reportCargo = (ProsjektTimerRapportCargo)report.ReportCargo;

            Kopier(reportCargo, report);
            // Mirrors the five flags set in LagProsjektTimerRapport; a flag added there needs a
            // matching line here to survive the round trip.
            reportCargo.NullValuesPfield1 = report.NullValuesPfield1;
            reportCargo.NullValuesPfield2 = report.NullValuesPfield2;
            reportCargo.NullValuesPfield3 = report.NullValuesPfield3;
            reportCargo.NullValuesPfield4 = report.NullValuesPfield4;
            reportCargo.NullValuesPfield5 = report.NullValuesPfield5;

            return reportCargo;
        }

        #endregion Prosjekttimerrapport

        #region Prosjektstatusrapport

        /// <summary>
        /// Stores the cargo so CreateProjectStatusCargo can return it later.
        /// </summary>
        public static ProsjektstatusRapport LagProsjektstatusRapport(ProsjektstatusRapportCargo reportCargo)
        {
            var report = new ProsjektstatusRapport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        /// <summary>
        /// Returns the cargo first passed to LagProsjektstatusRapport, with its shared settings
        /// refreshed from the report.
        /// </summary>
        public static ProsjektstatusRapportCargo CreateProjectStatusCargo(ProsjektstatusRapport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (ProsjektstatusRapportCargo)reportCargo;
        }

        #endregion Prosjektstatusrapport

        #region Authorization Report
        /// <summary>
        /// IncludeFutureAuthorizations is set in the initializer and the shared settings follow.
        /// The cargo itself is not kept, and no converter back to cargo exists in this class.
        /// </summary>
        public static AuthorizationReport CreateAuthorizationReport(AuthorizationReportSelectionCargo reportCargo)
        {
            AuthorizationReport report = new AuthorizationReport
            {
                IncludeFutureAuthorizations = reportCargo.IncludeFutureAuthorizations
            };

            Kopier(report, reportCargo);
            return report;
        }
        #endregion

        #region Assigned Departments Report

        /// <summary>
        /// Only the six shared settings reach this report. Nothing specific to the
        /// assigned-departments selection cargo is copied, and ReportCargo is not set.
        /// </summary>
        public static AssignedDepartmentsReport CreateAssignedDepartmentsReport(AssignedDepartmentsReportSelectionCargo reportCargo)
        {
            var report = new AssignedDepartmentsReport();

            Kopier(report, reportCargo);

            return report;
        }

        #endregion

        #region DepartmentsWithAssignedUsers Report

        public static DepartmentsWithAssignedUsersReport CreateDepartmentsWithAssignedUsersReport(DepartmentsWithAssignedUsersReportSelectionCargo reportCargo)
        {
            // A null SelectedDepartments becomes an empty list, so DepartmentList is never null
            // afterwards. A non-null list is assigned by reference, so later changes to its
            // contents show in both objects.
            var report = new DepartmentsWithAssignedUsersReport
            {
                DepartmentList = reportCargo.SelectedDepartments ?? new List<int>()
        };

            Kopier(report, reportCargo);

            return report;
        }

        #endregion

        #region Saldo rapport.

        /// <summary>
        /// LagSaldoRapportCargo below relies on ReportCargo being set here; without it the reverse
        /// call has no cargo to update.
        /// </summary>
        public static SaldoRapport LagSaldoRapport(SaldoRapportCargo reportCargo)
        {
            var report = new SaldoRapport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }
        public static SaldoRapportCargo LagSaldoRapportCargo(SaldoRapport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (SaldoRapportCargo)reportCargo;
        }
        #endregion Saldo rapport.

        #region Indata rapport.
        /// <summary>
        /// The cargo direction is declared first. It needs a report whose ReportCargo holds an
        /// IndataReportCargo, as CreateIndataReport leaves it.
        /// </summary>
        public static IndataReportCargo CreateIndataReportCargo(IndataReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (IndataReportCargo)reportCargo;
        }

        public static IndataReport CreateIndataReport(IndataReportCargo reportCargo)
        {
            var report = new IndataReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }
        #endregion

        #region Job-rapport
        /// <summary>
        /// Stores the cargo so CreateJobReportCargo can return the same object later.
        /// </summary>
        public static JobReport CreateJobReport(JobReportCargo reportCargo)
        {
            var report = new JobReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        /// <summary>
        /// Throws InvalidCastException if the stored cargo is not a JobReportCargo, after Kopier
        /// has already overwritten that object's shared settings.
        /// </summary>
        public static JobReportCargo CreateJobReportCargo(JobReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (JobReportCargo)reportCargo;
        }

        #endregion

        #region Timerapport
        /// <summary>
        /// Keeps the cargo for CreateAttendanceReportCargo, which writes the report's shared
        /// settings back into it.
        /// </summary>
        public static AttendanceReport CreateAttendanceReport(AttendanceReportCargo reportCargo)
        {
            var report = new AttendanceReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        public static AttendanceReportCargo CreateAttendanceReportCargo(AttendanceReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (AttendanceReportCargo)reportCargo;
        }

        #endregion

        #region SimpleAbsenceCodes rapport
        /// <summary>
        /// Expects a report built by CreateAbsenceCodesSSBReport below, whose stored cargo is
        /// updated in place and returned.
        /// </summary>
        public static AbsenceStatisticsSSBReportCargo CreateAbsenceCodesSSBReportCargo(AbsenceStatisticsSSBReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (AbsenceStatisticsSSBReportCargo)reportCargo;
        }

        public static AbsenceStatisticsSSBReport CreateAbsenceCodesSSBReport(AbsenceStatisticsSSBReportCargo reportCargo)
        {
            var report = new AbsenceStatisticsSSBReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }
        #endregion  SimpleAbsenceCodes rapport

        #region ResultCorrection rapport

        /// <summary>
        /// Stores the cargo for CreateResultCorrectionReportCargo to return later.
        /// </summary>
        public static ResultCorrectionReport CreateResultCorrectionReport(ResultCorrectionReportCargo reportCargo)
        {
            var report = new ResultCorrectionReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        public static ResultCorrectionReportCargo CreateResultCorrectionReportCargo(ResultCorrectionReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (ResultCorrectionReportCargo)reportCargo;
        }


        #endregion ResultCorrection rappor

        #region Ansattinfo rapport
        /// <summary>
        /// Returns the cargo kept by CreateEmployeeInfoReport, with its shared settings taken from
        /// the report's current values.
        /// </summary>
        public static EmployeeInfoReportCargo CreateEmployeeInfoReportCargo(EmployeeInfoReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (EmployeeInfoReportCargo)reportCargo;
        }

        public static EmployeeInfoReport CreateEmployeeInfoReport(EmployeeInfoReportCargo reportCargo)
        {
            var report = new EmployeeInfoReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }
        #endregion Ansattinfo rapport

        #region EmployeeSickChildRuleOverview rapport

        /// <summary>
        /// Stores the cargo, but this class has no method converting an
        /// EmployeeSickChildRuleOverviewReport back to cargo.
        /// </summary>
        public static EmployeeSickChildRuleOverviewReport CreateEmployeeSickChildRuleOverviewReport(EmployeeSickChildRuleOverviewReportSelectionCargo reportCargo)
        {
            var report = new EmployeeSickChildRuleOverviewReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        #endregion EmployeeSickChildRuleOverview rapport

        #region Fravær rapport
        public static AbsenceReport CreateAbsenceReport(AbsenceReportCargo reportCargo)
        {
            var report = new AbsenceReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        /// <summary>
        /// Any change made to the report's shared settings after CreateAbsenceReport is written
        /// into the original cargo object here.
        /// </summary>
        public static AbsenceReportCargo CreateAbsenceReportCargo(AbsenceReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (AbsenceReportCargo)reportCargo;
        }

        #endregion

        #region RevisionReport

        /// <summary>
        /// Keeps the cargo so CreateRevisionReportCargo can update and return it.
        /// </summary>
        public static RevisionReport CreateRevisionReport(RevisionReportCargo reportCargo)
        {
            var report = new RevisionReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }
        public static RevisionReportCargo CreateRevisionReportCargo(RevisionReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (RevisionReportCargo)reportCargo;
        }

        #endregion RevisionReport

        #region SalaryReport

        /// <summary>
        /// The reverse direction is CreateSalaryReportCargo, in the second SalaryReport region
        /// further down.
        /// </summary>
        public static SalaryReport CreateSalaryReport(SalaryReportCargo reportCargo)
        {
            var report = new SalaryReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        #endregion SalaryReport

        #region CoreTimeRegistrationReport

        /// <summary>
        /// Beyond the shared settings, this copies only the employee list. ReportCargo is left
        /// unset, so the cargo cannot be recovered from the report.
        /// </summary>
        public static CoreTimeRegistrationReport CreateCoreTimeRegistrationReport(CoreTimeRegistrationReportCargo
            reportCargo)
        {
            var report = new CoreTimeRegistrationReport();
            Kopier(report, reportCargo);
            report.EmployeeList = reportCargo.EmployeeList;
            return report;
        }
        #endregion

        #region ResultSelectedCategories rapport

        /// <summary>
        /// Maps the cargo's KategoriListe and VisDetaljer onto SelectedCategoriesList and
        /// ShowDetails, alongside the employee list. The cargo is not stored.
        /// </summary>
        public static ResultSelectedCategoriesReport CreateResultSelectedCategoriesReport(ResultReportSelectedCategoriesCargo
            reportCargo)
        {
            var report = new ResultSelectedCategoriesReport();
            Kopier(report, reportCargo);
            report.EmployeeList = reportCargo.EmployeeList;
            report.SelectedCategoriesList = reportCargo.KategoriListe;
            report.ShowDetails = reportCargo.VisDetaljer;
            return report;
        }
        #endregion

        #region Stempelstatus rapport
        /// <summary>
        /// Copies the department and employee selections, the in/out display switches and the
        /// output format. The cargo is not stored, and no reverse converter exists in this class.
        /// </summary>
        public static RegistrationStatusReport CreateRegistrationStatusReport(RegistrationStatusReportCargo reportCargo)
        {
            var report = new RegistrationStatusReport();
            Kopier(report, reportCargo);
            report.SelectedDepartments = reportCargo.SelectedDepartments;
            report.EmployeeList = reportCargo.EmployeeList;
            report.ShowIn = reportCargo.ShowIn;
            report.ShowOut = reportCargo.ShowOut;
            report.ReportFormat = reportCargo.ReportFormat;
            return report;
        }
        #endregion

        #region SalaryReport

        /// <summary>
        /// Expects a SalaryReport built by CreateSalaryReport, whose ReportCargo holds the
        /// SalaryReportCargo that is updated and returned here.
        /// </summary>
        public static SalaryReportCargo CreateSalaryReportCargo(SalaryReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (SalaryReportCargo)reportCargo;
        }

        #endregion SalaryReport

        #region Fraværsstatistikkrapport

        /// <summary>
        /// Stores the cargo so CreateAbsenceStatisticsReportCargo can hand back the same object.
        /// </summary>
        public static AbsenceStatisticsReport CreateAbsenceStatisticsReport(FravaersStatistikkCargo reportCargo)
        {
            var report = new AbsenceStatisticsReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        public static FravaersStatistikkCargo CreateAbsenceStatisticsReportCargo(AbsenceStatisticsReport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (FravaersStatistikkCargo)reportCargo;
        }

        #endregion

        #region Ferierapport

        public static FerieRapport LagFerieRapport(FerieRapportCargo reportCargo)
        {
            var report = new FerieRapport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        /// <summary>
        /// Returns the cargo kept by LagFerieRapport after copying the report's shared settings
        /// into it.
        /// </summary>
        public static FerieRapportCargo LagFerieRapportCargo(FerieRapport report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (FerieRapportCargo)reportCargo;
        }


        #endregion

        #region Result report grouped
        public static ResultReportGrouped CreateResultReportGrouped(ResultReportGroupedCargo reportCargo)
        {
            var report = new ResultReportGrouped();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            return report;
        }

        /// <summary>
        /// Expects a report whose ReportCargo holds a ResultReportGroupedCargo, as
        /// CreateResultReportGrouped leaves it.
        /// </summary>
        public static ResultReportGroupedCargo CreateResultReportGroupedCargo(ResultReportGrouped report)
        {
            var reportCargo = report.ReportCargo;
            Kopier(reportCargo, report);
            return (ResultReportGroupedCargo)reportCargo;
        }


        #endregion

        #region Bemanningsavviksrapport
        /// <summary>
        /// ReportFormat is copied explicitly even though the whole cargo is kept in ReportCargo.
        /// The report's own ReportFormat is fixed at build time, so later assignments to the
        /// cargo's ReportFormat do not change it.
        /// </summary>
        public static PositionControlReport CreatePositionControlReport(PositionControlReportSelectionCargo reportCargo)
        {
            var report = new PositionControlReport();
            Kopier(report, reportCargo);
            report.ReportCargo = reportCargo;
            report.ReportFormat = reportCargo.ReportFormat;
            return report;
        }

        #endregion

        #region Private/generiske metoder

        /// <summary>
        /// Copies the six shared settings from cargo to report. Argument order alone picks the
        /// overload, because the two parameter types differ: report first reads from the cargo,
        /// cargo first reads from the report. Swapping the arguments silently reverses the copy. A
        /// null argument throws NullReferenceException on first access.
        /// </summary>
        private static void Kopier(RapportBase rapportBase, RapportCargoBase rapportCargoBase)
        {
            rapportBase.DateTimeInterval = rapportCargoBase.DateTimeInterval;
            rapportBase.Sortering = rapportCargoBase.Sortering;
            rapportBase.Spraakkode = rapportCargoBase.Spraakkode;
            rapportBase.VisDetaljer = rapportCargoBase.VisDetaljer;
            rapportBase.PersonNoChecked = rapportCargoBase.PersonNoChecked;
            rapportBase.TakeAllPfields = rapportCargoBase.TakeAllPfields;
        }

        /// <summary>
        /// Mirrors the overload above in the report-to-cargo direction. A shared setting added to
        /// one overload needs the same line in the other, or it is lost on the way back.
        /// </summary>
        private static void Kopier(RapportCargoBase rapportCargoBase, RapportBase rapportBase)
        {
            rapportCargoBase.DateTimeInterval = rapportBase.DateTimeInterval;
            rapportCargoBase.Sortering = rapportBase.Sortering;
            rapportCargoBase.Spraakkode = rapportBase.Spraakkode;
            rapportCargoBase.VisDetaljer = rapportBase.VisDetaljer;
            rapportCargoBase.PersonNoChecked = rapportBase.PersonNoChecked;
            rapportCargoBase.TakeAllPfields = rapportBase.TakeAllPfields;
        }

        #endregion
    }
}
