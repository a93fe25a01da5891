using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Menu;

namespace Calmeria.Service.Ssrs
{
    /// <summary>
    /// The reports of the SSRS report server as a menu group, each linking to its PDF rendering.
    /// Nothing is done while the integration is off (SsrsIntegrationSettings.Enabled).
    /// </summary>
    public class SsrsService
    {
        private readonly ISsrsStorage _storage;

        public SsrsService()
            : this(new SsrsCatalogStorage(SsrsIntegrationSettings.ReportServerUrl))
        {
        }

        public SsrsService(ISsrsStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// The group of report server reports the manager may see, one page per report linking to
        /// its rendering; null when the integration is off or no report is allowed.
        /// </summary>
        public MenuBuildItem GetBuildItemForReports(string managerId)
        {
            if (!SsrsIntegrationSettings.Enabled)
            {
                return null;
            }

            var reports = _storage.GetAllowedReportsForUser(managerId)?.ToList() ?? new List<SsrsReport>();
            if (reports.Count == 0)
            {
                return null;
            }

            var children = reports.Select(report =>
                new MenuBuildItem(WebHovedMenyEnum.GroupSsrsReports,
                                  report.Name,
                                  MenuNodeType.ThirdLevelChild,
                                  link: SsrsHttpReportRenderer.BuildRenderUrl(SsrsIntegrationSettings.ReportServerUrl ?? string.Empty, report.Path,
                                      report.PassManagerId ? managerId : null),
                                  target: "_blank")).ToList();

            return new MenuBuildItem(WebHovedMenyEnum.GroupSsrsReports, "SSRS", MenuNodeType.SecondLevelParent, children);
        }
    }
}
