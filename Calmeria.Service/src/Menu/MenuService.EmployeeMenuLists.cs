/*
 * Builds the two menu trees for the service as lists of MenuBuildItem, one for personalia and one
 * for the employee menu. Each entry pairs a WebHovedMenyEnum id with a WinTid resource title, and
 * entries with children become group nodes. GetBuildListForPersonalia returns a single root
 * holding all its pages. GetBuildListForEmployeeMenu returns a flat top-level list whose optional
 * group entries depend on the two access flags it receives. Both methods are static, build fresh
 * lists on every call and share no state.
 */
using MethodBoundaryAspect;
using Newtonsoft.Json;
using SupportLibrary;
using SupportLibrary.Extensions;
using Calmeria.Cargo;
using Calmeria.Cargo.Menu;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Contingency;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Calmeria.Service.Menu
{
    public partial class MenuService : AbstractService
    {
        #region Menu
        /// <summary>
        /// Builds the personalia menu: one root holding the pages for each employee followed by the administrative pages.
        /// </summary>
        /// <returns>a buildlist</returns>
        private static List<MenuBuildItem> GetBuildListForPersonalia()
        {
            // These nine pages are passed to the Personnel root as its initial children. Every one
            // is marked SecondLevelChild because the root is the only FirstLevelParent in this
            // tree.
            var personalPagesForEachEmployee = new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.Maintenance                          , WinTid.Mobil_Meny_Vedlikehold                                      , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.Dashboard                      , WinTid.WinTidDashboard                                             , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.FravaersPlan                           , WinTid.Mobil_Meny_Fravaersplan                                     , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.AbsencePlanGroups                , WinTid.AbsencePlanGrouped                                          , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.Overview                                , WinTid.MinTid_Meny_Resultater                                      , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.SickLeave       , WinTid.SickLeavesAndLeaveOfAbsence                                 , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.SummaryApproval                               , WinTid.WinTid_Generell_Godkjenning                                 , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.CostCenterApproval                           , WinTid.Kostnadsted                                                 , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.ContingencyOverview                   , WinTid.ContingencyOverview                                       , MenuNodeType.SecondLevelChild)
            };

            // The list holds exactly one element, so the caller always receives a single root
            // whose children carry every page of this menu.
            var parentsAdministrationPages = new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.Personnel                   , WinTid.PersonaliaPersonell                                        , MenuNodeType.FirstLevelParent, personalPagesForEachEmployee )
            };

            // The trailing comma after ContingencyRoles is allowed in a C# collection initializer
            // and adds no entry, so the list holds 17 pages.
            var administrativePages = new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.Statuses                                  , WinTid.WinTid_Generell_Statuses                                   , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.GroupPersonalia                             , WinTid.Personalia                                                 , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.AdministrativesNotRegisteringTime, WinTid.PersonaliaMenyAdministrativeSomIkkeRegistrererEgenTid, MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.ChangeCalculationSchemes                        , WinTid.ChangeCalculationSchemes                                   , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.Calculation                            , WinTid.Calculation                                                , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.DeleteRegistrationData                         , WinTid.DeleteTimeData                                             , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.DeleteResignedPersonnel                        , WinTid.SlettePersonellSomHarSluttet                               , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.HolidayTransfer                        , WinTid.Ferieoverforing                                            , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.WorkSchedule                               , WinTid.Mobil_Meny_ManagerWorkSchedule                             , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.StaffingOverview                      , WinTid.Mobil_Meny_Staffing_Overview                               , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.YearlyAbsenceOverview                      , WinTid.Mobil_Meny_YearlyAbsenceOverview                           , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.AbsenceOverview                            , WinTid.WinTid_PublicAbsenceOverview                               , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.DeleteUser            , WinTid.WinTid_Generell_DeleteUser                                 , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.EmployeeLog                            , WinTid.AnsattLogg                                                 , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.EmployeeInformation                   , WinTid.EmployeeInformation                                        , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.ManageOwnerlessData                  , WinTid.ManageOwnerlessData                                        , MenuNodeType.SecondLevelChild),
                new MenuBuildItem(WebHovedMenyEnum.ContingencyRoles                      , WinTid.ContingencyRoles                                        , MenuNodeType.SecondLevelChild),
            };

            // First() cannot fail here because the list was created with one element just above.
            // The 17 administrative pages are appended after whatever children the root already
            // holds, which keeps the employee pages ahead of them.
            parentsAdministrationPages.First().Children.AddRange(administrativePages);

            // Some ids, such as WorkSchedule, Maintenance and YearlyAbsenceOverview, also appear
            // in the employee menu. An id is therefore not unique across the two build lists.
            return parentsAdministrationPages;
        }

        /// <summary>
        /// currently the version of of the build list for employeemenu are unchanged from the legacy winweb version.
        /// NB this affects how the menus is build in the app naming must not be changed - that was a hazzle to rebuild the apps<br/>
        /// </summary>
        /// <param name="accessToProductionPages">this one needs to be true used to be if the user has production reserved access</param>
        /// <returns>a buildlist</returns>
        private static List<MenuBuildItem> GetBuildListForEmployeeMenu(bool accessToProductionPages , bool accessToFullAbsenceOverview)
        {
            // Entries are added in display order, and none of the calls below sort the list.
            var buildList = new List<MenuBuildItem>();

            // The next three calls pass no node type, so they take the MenuBuildItem constructor's
            // default, as do the other two-argument entries in this method.
            buildList.Add(new MenuBuildItem(WebHovedMenyEnum.MyPage,                Resources.WinTid.Mobil_Meny_Registrering));
            buildList.Add(new MenuBuildItem(WebHovedMenyEnum.Maintenance,             Resources.WinTid.Mobil_Meny_Vedlikehold));
            buildList.Add(new MenuBuildItem(WebHovedMenyEnum.FravaersPlan,              Resources.WinTid.Mobil_Meny_Fravaersplan));


            // A false flag leaves out the whole activity group, children included. This is the
            // only place where accessToProductionPages changes the result.
            if (accessToProductionPages)
            {
                var activities = new List<MenuBuildItem>
                {
                    new MenuBuildItem(WebHovedMenyEnum.ActivityAllocation,Resources.WinTid.Menu_ActivityAllocation),
                    new MenuBuildItem(WebHovedMenyEnum.ActivityStatistics, Resources.WinTid.WinTid_Prosjekt_Fordelingsstatistikk)
                };

                // The group id is not a named enum member. It is cast from
                // MenuIdsWithGroupingsStartFrom, and the reports group below uses that value plus
                // one, so the two groups get different ids. The group reuses the
                // Menu_ActivityAllocation title of its first child.
                buildList.Add(new MenuBuildItem((WebHovedMenyEnum)MenuIdsWithGroupingsStartFrom, Resources.WinTid.Menu_ActivityAllocation, MenuNodeType.FirstLevelParent, activities));
            }

            // Despite its name, this list is not a parent node. Its entries are added to buildList
            // at top level, after the optional activity group.
            var parentAbsenceOverview = new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.Overview, Resources.WinTid.MinTid_Meny_Resultater)
            };

            parentAbsenceOverview.Add(new MenuBuildItem(WebHovedMenyEnum.WorkSchedule, Resources.WinTid.Mobil_Meny_WorkSchedule));
            // accessToFullAbsenceOverview affects the result only through this helper. Its entry
            // sits between WorkSchedule and YearlyAbsenceOverview.
            parentAbsenceOverview.Add(GetAbsenceOverviewMenu(accessToFullAbsenceOverview));

            parentAbsenceOverview.Add(new MenuBuildItem(WebHovedMenyEnum.YearlyAbsenceOverview, Resources.WinTid.Mobil_Meny_YearlyAbsenceOverview));

            // Each report entry passes null children, names WebHovedMenyEnum.Reports as the fifth
            // argument, and gives a RouteValue built from its report type constant. It also gives
            // its own TilgangsRettigheter access right, so every report carries its own right.
            var reportChildren = new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.OvertimeWithDescriptionReport   , Resources.WinTid.OvertimeWithDescriptionReport  , MenuNodeType.SecondLevelChild, null, WebHovedMenyEnum.Reports, new RouteValue(ReportTypeOvertimeWithDescription)      , Calmeria.Cargo.TilgangsRettigheter.OvertimeWithDescriptionReport),
                new MenuBuildItem(WebHovedMenyEnum.ExtrasWithDescriptionReport    , Resources.WinTid.ExtrasWithDescriptionReport   , MenuNodeType.SecondLevelChild, null, WebHovedMenyEnum.Reports, new RouteValue(ReportTypeExtrasWithDescription)         , Calmeria.Cargo.TilgangsRettigheter.ExtrasWithDescriptionReport),
                new MenuBuildItem(WebHovedMenyEnum.AttendanceReport          , Resources.WinTid.AttendanceReport         , MenuNodeType.SecondLevelChild, null, WebHovedMenyEnum.Reports, new RouteValue(ReportTypeAttendance)                 , Calmeria.Cargo.TilgangsRettigheter.AttendanceReport),
            };

            // The title is passed through StripWinFormsSpecialCharacters before use. The group
            // itself carries Ansatt_AccessToAbsenceLists as its access right, separate from the
            // rights on its three children.
            var reports = new MenuBuildItem((WebHovedMenyEnum)(MenuIdsWithGroupingsStartFrom + 1), WinTid.WinTid_Generell_Rapporter.StripWinFormsSpecialCharacters(), MenuNodeType.FirstLevelParent, reportChildren, null, null, Calmeria.Cargo.TilgangsRettigheter.Ansatt_AccessToAbsenceLists);

            parentAbsenceOverview.Add(reports);
            // Worked count: with accessToProductionPages false, buildList gets MyPage, Maintenance
            // and FravaersPlan plus the five entries from this list, 8 top-level items in all.
            // With it true, the activity group makes it 9.
            buildList.AddRange(parentAbsenceOverview);

            // The caller receives the list in insertion order.
            return buildList;
        }
        #endregion

    }
}
