/*
 * Builds the report part of the menu as four independent trees, one each for the absence, results,
 * registration and supplements sections. Each method returns a fresh SecondLevelParent
 * MenuBuildItem whose child list holds ThirdLevelChild entries. Each entry pairs a WinTid text key
 * with a RouteValue made from one of the class's ReportType constants and a TilgangsRettigheter
 * value. The methods are static, read no shared state and allocate new objects on every call. They
 * can therefore be called in any order and any number of times, and changing one returned tree
 * never touches another.
 */
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Menu;
using Calmeria.Resources;

namespace Calmeria.Service.Menu
{
    public partial class MenuService : AbstractService
    {
        /// <summary>
        /// Returns six absence entries under a parent keyed GroupAbsenceReports. The parent's
        /// fourth argument is the child list, while its fifth, sixth, eighth and ninth are null, so
        /// it has no RouteValue of its own. Every child passes null in its fourth and fifth
        /// positions, so none has children, and null in the last two. Text key, route constant and
        /// right are separate positional arguments of one constructor call. For example, the
        /// holiday entry pairs WinTid_Generell_Ferie with ReportTypeHoliday and HolidayReport.
        /// Swapping only one of the three would label or guard a different report than the route
        /// opens.
        /// </summary>
        private static MenuBuildItem GetBuildItemForAbsenceReports()
        {
            // Builds the absence-report section. The section node is a second-level parent whose
            // children are third-level entries, each with a route key and its own access right.
            // The section itself is guarded by Fravaer, so a user needs that
            // right to reach the section as well as the right on an individual report. The children
            // appear in the order listed here; moving an entry moves it in the menu.
            return new MenuBuildItem(
                WebHovedMenyEnum.GroupAbsenceReports,
                WinTid.WinTid_Generell_Fravaer,
                MenuNodeType.SecondLevelParent,
                new List<MenuBuildItem>
                    {
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.Rapporter_Fravaerrapport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeAbsenceReport),
                            TilgangsRettigheter.AbsenceReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.AbsenceReportDetailed,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeAbsenceReportDetailed),
                            TilgangsRettigheter.AbsenceReportDetailed,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.WinTid_Generell_Ferie,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeHoliday),
                            TilgangsRettigheter.HolidayReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.SykeFravaersStatistikkTilSSB,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeAbsenceStatisticsSSB),
                            TilgangsRettigheter.AbsenceStatisticsSSBReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.FunctionName_Fravaersstatistikk,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeAbsenceStatistics),
                            TilgangsRettigheter.AbsenceStatisticsReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.WinTid_AbsencePercentReport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeAbsencePercent),
                            TilgangsRettigheter.AbsencePercentReport,
                            null,
                            null)
                    },
                null,
                null,
                TilgangsRettigheter.Fravaer,
                null,
                null);
        }

        /// <summary>
        /// The results section has the most entries of the four, thirteen report entries. Their
        /// order here is their menu order.
        /// </summary>
        private static MenuBuildItem GetBuildItemForResultsReports()
        {
            // Builds the results-report section under Resultater. Every child uses
            // WebHovedMenyEnum.Reports as its menu key, so entries are told apart only by their
            // route value and access right, not by that key. A new report added here needs its own
            // ReportType route constant and its own right. Reusing another entry's route would
            // open that entry's report.
            return new MenuBuildItem(
                WebHovedMenyEnum.GroupResultsReports,
                WinTid.ResultsStandard,
                MenuNodeType.SecondLevelParent,
                new List<MenuBuildItem>
                    {
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.WinTid_Generell_OtBegrunnelseRapport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeOvertimeWithDescription),
                            TilgangsRettigheter.OvertimeWithDescriptionReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.WinTid_Generell_Resultat,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeResult),
                            TilgangsRettigheter.ResultsReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.ResultaterPerDag,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeResultsPerDay),
                            TilgangsRettigheter.ResultsPerDayReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.ResultReportGrouped,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeResultsPerReportGrouped),
                            TilgangsRettigheter.ResultsGroupedReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.Saldo,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeBalance),
                            TilgangsRettigheter.BalanceReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.AMLHeader,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeWEA),
                            TilgangsRettigheter.WEAReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.ResultCorrectionReportTitle,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeResultCorrection),
                            TilgangsRettigheter.ResultCorrectionReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.RevisionReport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeRevision),
                            TilgangsRettigheter.RevisionReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.SalaryReport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeSalary),
                            TilgangsRettigheter.SalaryReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.AttendanceReport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeAttendance),
                            TilgangsRettigheter.AttendanceReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.WinTid_Generell_Godkjenning,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeApproval),
                            TilgangsRettigheter.ApprovalReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.ResultReportSelectedCategories,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeResultReportSelectedCategories),
                            TilgangsRettigheter.ResultReportForSelectedCategories,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.KostnadsStedRapport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeCostCenter),
                            TilgangsRettigheter.CostCenterReport,
                            null,
                            null)
                    },
                null,
                null,
                TilgangsRettigheter.Resultater,
                null,
                null);
        }

        /// <summary>
        /// Returns four entries under GroupRegistrationReports, in the order corrections, in-data,
        /// core-time registrations and status. Like the other sections, the parent keeps null in
        /// its fifth, sixth, eighth and ninth positions and carries only its child list and the
        /// Registration right. Each child keeps the same nine-argument shape with nulls in
        /// positions four, five, eight and nine. So adding a report means appending one more such
        /// call with its own WinTid key, ReportType route and right. It does not mean changing the
        /// parent.
        /// </summary>
        private static MenuBuildItem GetBuildItemForRegistrationReports()
        {
            // Builds the registration-report section under Registration. The
            // registration status entry is guarded by RegistrationStatusReport, the right of the
            // report its route constant opens.
            return new MenuBuildItem(
                WebHovedMenyEnum.GroupRegistrationReports,
                WinTid.MinTid_Meny_Registrering,
                MenuNodeType.SecondLevelParent,
                new List<MenuBuildItem>
                    {
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.WinTid_Leder_Registreringskorreksjoner,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeRegistrationCorrections),
                            TilgangsRettigheter.RegistrationCorrectionsReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.InDataReport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeInData),
                            TilgangsRettigheter.InDataReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.MinWinTidCoreTimeRegistrationsReport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeCoreTimeRegistrations),
                            TilgangsRettigheter.CoreTimeRegistrationsReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.RegistrationStatusReport,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeRegistrationStatus),
                            TilgangsRettigheter.RegistrationStatusReport,
                            null,
                            null)
                    },
                null,
                null,
                TilgangsRettigheter.Registration,
                null,
                null);
        }

        /// <summary>
        /// Returns the smallest section, two entries under GroupExtrasReports with the
        /// WinTid_Generell_Tillegg label. The entry with descriptions is listed first, so by the
        /// list-order rule it shows above the plain supplements report. Reordering the two new(...)
        /// calls swaps them in the menu. Both children have null in the fourth and fifth positions,
        /// so they are leaves with no nested list.
        /// </summary>
        private static MenuBuildItem GetBuildItemForExtrasReports()
        {
            // Builds the supplements section under Tillegg. It has two entries. One is
            // the summary, routed by ReportTypeExtras and checked against ExtrasReport.
            // The other is the variant with descriptions.
            return new MenuBuildItem(
                WebHovedMenyEnum.GroupExtrasReports,
                WinTid.WinTid_Generell_Tillegg,
                MenuNodeType.SecondLevelParent,
                new List<MenuBuildItem>
                    {
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.TilleggsregistreringerMedBeskrivelse,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeExtrasWithDescription),
                            TilgangsRettigheter.ExtrasWithDescriptionReport,
                            null,
                            null),
                        new(
                            WebHovedMenyEnum.Reports,
                            WinTid.Rapporter_Tilleggsregistreringer,
                            MenuNodeType.ThirdLevelChild,
                            null,
                            null,
                            new RouteValue(ReportTypeExtras),
                            TilgangsRettigheter.ExtrasReport,
                            null,
                            null)
                    },
                null,
                null,
                TilgangsRettigheter.Tillegg,
                null,
                null);
        }
    }
}
