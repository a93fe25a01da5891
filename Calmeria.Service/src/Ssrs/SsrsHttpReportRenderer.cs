using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Calmeria.Service.Ssrs
{
    /// <summary>
    /// Renders a report on the report server through its URL access (rs:Command=Render,
    /// rs:Format=PDF), signed in with the service's own Windows credentials.
    /// </summary>
    public class SsrsHttpReportRenderer : ISsrsReportRenderer
    {
        private readonly HttpMessageHandler _handler;

        public SsrsHttpReportRenderer() : this(new HttpClientHandler { UseDefaultCredentials = true })
        {
        }

        public SsrsHttpReportRenderer(HttpMessageHandler handler)
        {
            _handler = handler;
        }

        public async Task<SsrsRenderedReport> RenderPdfAsync(string reportServerUrl, string reportPath, string managerId = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(reportServerUrl)) throw new ArgumentException("No report server address", nameof(reportServerUrl));
            if (string.IsNullOrWhiteSpace(reportPath)) throw new ArgumentException("No report path", nameof(reportPath));

            var url = BuildRenderUrl(reportServerUrl, reportPath, managerId);
            using (var client = new HttpClient(_handler, false))
            using (var response = await client.GetAsync(url, cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return new SsrsRenderedReport
                {
                    Content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false),
                    ContentType = response.Content.Headers.ContentType?.MediaType ?? "application/pdf",
                    FileName = GetReportName(reportPath) + ".pdf"
                };
            }
        }

        /// <summary>
        /// The report path goes first in the query, as URL access expects; the manager id is sent
        /// as the report parameter ManagerId only when one is given.
        /// </summary>
        public static string BuildRenderUrl(string reportServerUrl, string reportPath, string managerId)
        {
            var path = reportPath.StartsWith("/") ? reportPath : "/" + reportPath;
            var url = reportServerUrl.TrimEnd('/') + "?" + Uri.EscapeDataString(path).Replace("%2F", "/")
                      + "&rs:Command=Render&rs:Format=PDF";
            if (!string.IsNullOrEmpty(managerId))
            {
                url += "&ManagerId=" + Uri.EscapeDataString(managerId);
            }
            return url;
        }

        private static string GetReportName(string reportPath)
        {
            var name = reportPath.TrimEnd('/');
            return name.Substring(name.LastIndexOf('/') + 1);
        }
    }
}
