using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Calmeria.Service.Ssrs
{
    /// <summary>
    /// Lists the reports of the report server's catalog (REST API v2.0, /api/v2.0/Reports). The
    /// server applies its own item security, so the list holds what the signed-in identity may
    /// see; a report is marked to pass the manager id when its path is configured for that.
    /// </summary>
    public class SsrsCatalogStorage : ISsrsStorage
    {
        private readonly string _reportServerUrl;
        private readonly HttpMessageHandler _handler;

        public SsrsCatalogStorage(string reportServerUrl)
            : this(reportServerUrl, new HttpClientHandler { UseDefaultCredentials = true })
        {
        }

        public SsrsCatalogStorage(string reportServerUrl, HttpMessageHandler handler)
        {
            _reportServerUrl = reportServerUrl;
            _handler = handler;
        }

        public IEnumerable<SsrsReport> GetAllowedReportsForUser(string userId)
        {
            if (string.IsNullOrWhiteSpace(_reportServerUrl))
            {
                return Enumerable.Empty<SsrsReport>();
            }

            using (var client = new HttpClient(_handler, false))
            {
                var json = client.GetStringAsync(_reportServerUrl.TrimEnd('/') + "/api/v2.0/Reports").GetAwaiter().GetResult();
                var items = (JObject.Parse(json)["value"] as JArray) ?? new JArray();
                return items
                    .Where(item => item["Hidden"]?.Value<bool>() != true)
                    .Select(item => new SsrsReport
                    {
                        Name = (string)item["Name"],
                        Path = (string)item["Path"],
                        PassManagerId = SsrsIntegrationSettings.ShouldPassManagerId((string)item["Path"])
                    })
                    .OrderBy(report => report.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
            }
        }
    }
}
