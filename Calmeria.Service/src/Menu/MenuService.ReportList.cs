/*
 * Builds the Reports part of the menu as a tree of MenuBuildItem nodes. GetBuildListForReports is
 * the entry point. It gathers the report groups from the static group builders and nests them
 * under one top-level Reports parent. It then appends optional groups based on the production
 * license flag, the external links, enabled plugins and the SSRS settings. Each leaf is a
 * third-level child carrying a route value or a link, and each group is a second-level parent with
 * its own privilege. The order in which groups are added fixes the order of the parent's Children.
 */
#region

using Calmeria.Cargo;
using Calmeria.Cargo.Menu;
using Calmeria.Resources;

using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Plugins;
using Calmeria.Service.Plugins;
using Calmeria.Service.Ssrs;
using SupportLibrary.Extensions;

#endregion

namespace Calmeria.Service.Menu
{
    public partial class MenuService : AbstractService
    {
        /// <summary>
        /// Builds the project and job report group. Each page has its own privilege, and the group
        /// as a whole also requires ProsjektJobb.
        /// </summary>
        private static MenuBuildItem GetBuildItemForProjectWorkReports()
        {
            // All four leaves share the Reports id and are told apart only by the report type in
            // their route value, so each page here needs its own distinct report type constant.
            var reports = new List<MenuBuildItem>
            {

                new MenuBuildItem(WebHovedMenyEnum.Reports,
                    WinTid.AnsattesTimerPerProsjekt,
                    MenuNodeType.ThirdLevelChild,
                    routeValues: new RouteValue(ReportTypeEmployeeTimePerProject),
                    requiredPrivilege: TilgangsRettigheter.EmployeeTimePerProjectReport),

                new MenuBuildItem(WebHovedMenyEnum.Reports,
                    WinTid.Prosjektstatus,
                    MenuNodeType.ThirdLevelChild,
                    routeValues: new RouteValue(ReportTypeProjectStatus),
                    requiredPrivilege: TilgangsRettigheter.ProjectStatusReport),
                new MenuBuildItem(WebHovedMenyEnum.Reports,
                    WinTid.JobReportMenuText,
                    MenuNodeType.ThirdLevelChild,
                    routeValues: new RouteValue(ReportTypeJob),
                    requiredPrivilege: TilgangsRettigheter.JobMaintenanceWrite),
                new MenuBuildItem(WebHovedMenyEnum.Reports,
                    WinTid.TimerPerProsjekt,
                    MenuNodeType.ThirdLevelChild,
                    routeValues: new RouteValue(ReportTypeHoursPerProject),
                    requiredPrivilege: TilgangsRettigheter.HoursPerProjectReport)

            };

            // The list above becomes this group's children, which nests the four pages one level
            // under the project and job group.
            return new MenuBuildItem(
                    WebHovedMenyEnum.GroupProjectReports,
                        WinTid.ProsjektJobb,
                        MenuNodeType.SecondLevelParent,
                        reports,
                        requiredPrivilege: TilgangsRettigheter.ProsjektJobb);
        }

        /// <summary>
        /// Builds the base data report group, gated by Grunndata plus a separate privilege
        /// for each page.
        /// </summary>
        private static MenuBuildItem GetBuildItemForBaseDataReports()
        {
            // Five base data pages, each under the Reports id with its own report type route value
            // and privilege.
            var reports = new List<MenuBuildItem>
                          {
                              new MenuBuildItem(WebHovedMenyEnum.Reports,
                                  WinTid.AuthorizationReport,
                                  MenuNodeType.ThirdLevelChild,
                                  routeValues: new RouteValue(ReportTypeAuthorization),
                                  requiredPrivilege: TilgangsRettigheter.AuthorizationReport),
                              new MenuBuildItem(WebHovedMenyEnum.Reports,
                                  WinTid.DepartmentsAssignedToUsers,
                                  MenuNodeType.ThirdLevelChild,
                                  routeValues: new RouteValue(ReportTypeDepartmentsWithAssignedUsers),
                                  requiredPrivilege: TilgangsRettigheter.DepartmentAssignedUsersReport),
                              new MenuBuildItem(WebHovedMenyEnum.Reports,
                                  WinTid.AnsattData,
                                  MenuNodeType.ThirdLevelChild,
                                  routeValues: new RouteValue(ReportTypeEmployeeInformation),
                                  requiredPrivilege: TilgangsRettigheter.EmployeeInformationReport),
                              new MenuBuildItem(WebHovedMenyEnum.Reports,
                                  WinTid.SickChildSetupPerEmployee,
                                  MenuNodeType.ThirdLevelChild,
                                  routeValues: new RouteValue(ReportTypeEmployeeSickChildRuleOverview),
                                  requiredPrivilege: TilgangsRettigheter.EmployeeSickChildRuleOverviewReport),
                              new MenuBuildItem(WebHovedMenyEnum.Reports,
                                  WinTid.PositionControlReport,
                                  MenuNodeType.ThirdLevelChild,
                                  routeValues: new RouteValue(ReportTypePositionControl),
                                  requiredPrivilege: TilgangsRettigheter.PositionControlReport)

                          };

            // The finished list is passed as the children, so these five pages sit under the
            // BaseData heading.
            return new MenuBuildItem(
                WebHovedMenyEnum.GroupBaseDataReports,
                WinTid.BaseData,
                MenuNodeType.SecondLevelParent,
                reports,
                requiredPrivilege: TilgangsRettigheter.Grunndata);
        }

        /// <summary>
        /// Builds the GDPR report group, which holds one page.
        /// </summary>
        private static MenuBuildItem GetBuildItemForGdprReports()
        {
            // A one-element list, so the group has a single child page.
            var reports = new List<MenuBuildItem>
                          {
                              new MenuBuildItem(WebHovedMenyEnum.Reports,
                                  WinTid.WinTid_Reports_GdprReport,
                                  MenuNodeType.ThirdLevelChild,
                                  routeValues: new RouteValue(ReportTypeGDPR),
                                  requiredPrivilege: TilgangsRettigheter.GDPRReport),
                          };

            // The group and its single page both require GDPRReport, so the group is
            // shown only when its one report can be opened.
            return new MenuBuildItem(
                WebHovedMenyEnum.GroupGdprReports,
                WinTid.WinTid_Reports_Gdpr,
                MenuNodeType.SecondLevelParent,
                reports,
                requiredPrivilege: TilgangsRettigheter.GDPRReport);
        }

        /// <summary>
        /// Returns null for a null or empty list so the caller adds no empty custom reports group.
        /// Each link opens in a new browser tab and has no privilege of its own; the whole group
        /// depends on SelfDefinedReports.
        /// </summary>
        private static MenuBuildItem GetBuildItemForExternalLinksReports(List<ExternalLinkCargo> externalLinks)
        {
            if (externalLinks.IsNullOrEmpty())
            {
                return null;
            }
            
            // Each external link becomes a leaf that carries a raw link instead of a route value.
            // Its text comes straight from the link's Name rather than from a resource string.
            var reports =
                externalLinks.Select(x =>
                    new MenuBuildItem(WebHovedMenyEnum.Reports,
                                      x.Name,
                                      MenuNodeType.ThirdLevelChild,
                                      link: x.Link,
                                      target: "_blank")
                ).ToList();

            // The group is built only when at least one link exists, because the empty case
            // already returned null above.
            return new MenuBuildItem(
                WebHovedMenyEnum.GroupSelfDefinedReports,
                WinTid.SelfDefinedReports,
                MenuNodeType.SecondLevelParent,
                reports,
                requiredPrivilege: TilgangsRettigheter.SelfDefinedReports);
        }

        /// <summary>
        /// Returns a list that always holds exactly one top-level Reports node; every group becomes
        /// one of that node's children. managerId is used only by the plugin and SSRS builders,
        /// externalLinks feeds the custom links group, and productionLicense decides whether the
        /// project and job group is included.
        /// </summary>
        private static List<MenuBuildItem> GetBuildListForReports(string managerId, List<ExternalLinkCargo> externalLinks, bool productionLicense)
        {
            // These groups are built unconditionally, while the project, links, plugin and SSRS
            // groups are built only when they are needed further down.
            var absenceMenuBuildItem = GetBuildItemForAbsenceReports();
            var resultsMenuBuildItem = GetBuildItemForResultsReports();
            var registrationMenuBuildItem = GetBuildItemForRegistrationReports();
            var extrasMenuBuildItem = GetBuildItemForExtrasReports();
            var baseDataMenuBuildItem = GetBuildItemForBaseDataReports();
            var gdprMenuBuildItem = GetBuildItemForGdprReports();

            // The top-level parent is created without a requiredPrivilege argument, and its
            // caption is the shared report text with WinForms special characters stripped. It
            // starts with four children: absence, results, registration and extras.
            var result = new List<MenuBuildItem>()
                         {
                    new MenuBuildItem(
                            WebHovedMenyEnum.GroupReports,
                            WinTid.WinTid_Generell_Rapporter.StripWinFormsSpecialCharacters(),
                            MenuNodeType.SecondLevelParent,
                            new List<MenuBuildItem> { absenceMenuBuildItem, resultsMenuBuildItem, registrationMenuBuildItem, extrasMenuBuildItem }),
                         };

            // With a license, the project and job group goes right after extras. The children then
            // become absence, results, registration, extras, project work, base data, GDPR,
            // followed by any optional groups.
            if (productionLicense)
            {
                var projectWorkMenuBuildItem = GetBuildItemForProjectWorkReports();
                result.First().Children.Add(projectWorkMenuBuildItem);
            }

            // Base data and GDPR are added after the optional project group, so they follow it in
            // the children.
            result.First().Children.AddRange(new List<MenuBuildItem>
                                             {
                                                 baseDataMenuBuildItem,
                                                 gdprMenuBuildItem
                                             });


            // Legg til lenker hvis det er definert.
            var externalLinksMenuBuildItem = GetBuildItemForExternalLinksReports(externalLinks);
            // The links builder returns null for no links. This check keeps a null child out of
            // the tree.
            if (externalLinksMenuBuildItem != null)
            {
                result.First().Children.Add(externalLinksMenuBuildItem);
            }

            // Stays null when plugins are disabled, so the check below treats "disabled" and
            // "plugin returned nothing" the same way.
            MenuBuildItem pluginMenuBuildItem = null;

            // The plugin is resolved only when plugins are enabled, and its report group is keyed
            // by the manager.
            if (PluginManager.PluginsEnabled())
            {
                pluginMenuBuildItem = PluginManager
                    .ResolvePlugin<IMenuPlugin>()
                    .GetBuildItemForReports(managerId);
            }

            // A plugin group is added after the links group and before any SSRS group.
            if (pluginMenuBuildItem != null)
            {
                result.First().Children.Add(pluginMenuBuildItem);
            }

            // SSRS reports
            if (SsrsIntegrationSettings.Enabled)
            {
                // A new SsrsService is created on each call, and it builds its report group for
                // the same manager.
                var ssrsService = new SsrsService();
                var ssrsReports = ssrsService.GetBuildItemForReports(managerId);

                // The SSRS group is skipped if it is null or if any child already has the same Id.
                // Because plugin groups are added first, a plugin group with a matching Id takes
                // the slot and the SSRS group is dropped. Moving this block above the plugin step
                // would reverse which one wins.
                if (ssrsReports != null
                    && result.First().Children.All(reportGroup => reportGroup.Id != ssrsReports.Id))
                {
                    result.First().Children.Add(ssrsReports);
                }
            }

            // The caller receives the single-node list, with all children in the order they were
            // added above.
            return result;
        }
    }
}
