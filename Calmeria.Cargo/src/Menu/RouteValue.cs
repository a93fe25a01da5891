/*
 * Wraps one report type string used as a route value; the only constructor takes it.
 */
using System;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.Menu
{
    [Serializable]

    public class RouteValue
    {
        public string ReportType { get; set; }

        public RouteValue(string reportType)
        {
            ReportType = reportType;
        }
    }
}
