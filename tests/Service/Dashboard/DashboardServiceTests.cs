/*
 * Tests three dashboard behaviours. A setup with a blank name is rejected by validation, new
 * widget settings produce audit data that includes the display type, and the AML day-violation
 * widget formats its Phone column as a string.
 */
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Service.AuditLog;
using Calmeria.Service.Dashboard;
using Calmeria.Service.Dashboard.Widgets.AmlDayViolation;
using SupportLibrary.Exceptions;
using System.Linq;
using Xunit;

namespace Backend.Tests.Service.Dashboard
{
    public class DashboardServiceTests
    {
        [Fact]
        public void ASetupWithAnEmptyNameIsRefusedBeforeItIsSaved()
        {
            var service = new DashboardService(AuditIdentity.FromSuperUser("manager"));
            // The name is a single space, so it is blank even though it is not empty.
            var setup = new DashboardSetup("manager", -1, " ", false, null);

            var refused = Assert.Throws<ValidationException>(() => service.SaveDashboardSetup(setup));

            // The refusal is identified by its error code, not by message text.
            Assert.Equal(DashboardValidationCodes.InvalidName, refused.ErrorCode);
        }

        [Fact]
        public void TheAuditDataOfWidgetSettingsWithTableAndChartOptionsIsMade()
        {
            var settings = WidgetSettings.ForTable(showIcon: true, rowLimit: 10, showPagination: true, showTitle: true);
            // The chained assignments set all three chart flags to true. The next line sets both
            // numbers to 5, so options outside the table are also present when the changes are
            // collected.
            settings.ShowLegend = settings.ShowCaption = settings.ShowChartDataLabels = true;
            settings.CaptionFontSize = settings.MaxDisplayCount = 5;

            var auditData = settings.GetChangesForNew();

            // The first change under WidgetDisplayType must hold "Table" as its new value, since
            // the settings were made by ForTable.
            Assert.Equal("Table", auditData[AuditLogDataKey.WidgetDisplayType][0].AfterData);
        }

        [Fact]
        public void TheAmlDayViolationWidgetShowsThePhoneColumnAsText()
        {
            WidgetVisualCargo widget;
            // The superuser identity applies only inside the using block, which covers the
            // GetWidget call.
            using (AuditIdentityContext.OverrideIdentity(AuditIdentity.FromSuperUser("manager")))
            {
                // The service gets null for both constructor arguments and -1 as the widget id.
                // Only the display formats are read.
                widget = new AmlDayViolationWidgetService(null, null).GetWidget(-1, null);
            }

            Assert.Equal(WidgetDataType.String, widget.DisplayFormats.Single(x => x.Key == "Phone").DataType);
        }
    }
}
