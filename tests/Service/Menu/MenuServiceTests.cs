/*
 * Tests MenuService's employee and manager menu builders. The checks cover which pages depend on
 * the production and full absence-overview rights, how a group's submenu entries point back at it
 * through ParentId, and that the reports node and its entries carry additional permissions. The
 * group checked at MenuIdsWithGroupingsStartFrom holds the two activity pages.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Service.Menu;
using Xunit;

namespace Backend.Tests.Service.Menu
{
    public class MenuServiceTests
    {
        [Fact]
        public void BuildEmployeeMenu_WithoutProductionOrFullAbsenceRights_LeavesOutTheirPages()
        {
            var menu = MenuService.BuildEmployeeMenu(hasFullAccessToAbsenceOverview: false, accessToProductionPages: false).Menu;
            var ids = menu.Select(x => x.Id).ToList();

            // The first three entries keep a fixed order regardless of the rights.
            Assert.Equal(new[] { WebHovedMenyEnum.MyPage, WebHovedMenyEnum.Maintenance, WebHovedMenyEnum.FravaersPlan }, ids.Take(3).ToArray());
            // Without production access, the group at MenuIdsWithGroupingsStartFrom is left out
            // entirely.
            Assert.DoesNotContain((WebHovedMenyEnum)MenuService.MenuIdsWithGroupingsStartFrom, ids);
            // Without full rights, the absence overview entry is still listed but has no
            // Controller; with full rights its Controller is set to its own id.
            Assert.Null(menu.Single(x => x.Id == WebHovedMenyEnum.AbsenceOverview).Controller);
        }

        [Fact]
        public void BuildEmployeeMenu_WithProductionAndFullAbsenceRights_AddsActivitiesAndFullAbsenceOverview()
        {
            var menu = MenuService.BuildEmployeeMenu(hasFullAccessToAbsenceOverview: true, accessToProductionPages: true).Menu;

            // The group id is the constant cast to WebHovedMenyEnum, the same value checked as
            // absent in the previous test.
            var activities = menu.Single(x => x.Id == (WebHovedMenyEnum)MenuService.MenuIdsWithGroupingsStartFrom);
            Assert.Equal(new[] { WebHovedMenyEnum.ActivityAllocation, WebHovedMenyEnum.ActivityStatistics },
                activities.SubMenu.Menu.Select(x => x.Id).ToArray());
            // Every submenu entry must name the group as its parent.
            Assert.All(activities.SubMenu.Menu, x => Assert.Equal(activities.Id, x.ParentId));

            var absenceOverview = menu.Single(x => x.Id == WebHovedMenyEnum.AbsenceOverview);
            Assert.Equal(WebHovedMenyEnum.AbsenceOverview, absenceOverview.Controller);

            // The reports come last, each gated by its own right under the absence-lists right.
            var reports = menu.Last();
            Assert.Equal(TilgangsRettigheter.Ansatt_AccessToAbsenceLists, reports.AdditionalPermission);
            Assert.All(reports.SubMenu.Menu, x => Assert.NotNull(x.AdditionalPermission));
        }

        [Fact]
        public void BuildManagerMenu_NestsReportGroupsUnderTheReportsNode()
        {
            // The manager menu is built with a name, no external links and both flags false, which
            // leaves out GroupActivityProduction.
            var menu = MenuService.BuildManagerMenu("manager", new List<ExternalLinkCargo>(), false, false).Menu;

            Assert.DoesNotContain(menu, x => x.Id == WebHovedMenyEnum.GroupActivityProduction);
            var absenceReports = menu.Single(x => x.Id == WebHovedMenyEnum.GroupReports).SubMenu.Menu
                .Single(x => x.Id == WebHovedMenyEnum.GroupAbsenceReports);
            // Every entry inside the absence report group has the Id Reports.
            Assert.All(absenceReports.SubMenu.Menu, x => Assert.Equal(WebHovedMenyEnum.Reports, x.Id));
        }
    }
}
