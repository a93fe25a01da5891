/*
 * Keeps process-wide report-server settings in one snapshot that Configure replaces whole, so each
 * property read sees values from a single Configure call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Ssrs
{
    public static class SsrsIntegrationSettings
    {
        /// <summary>
        /// Until Configure runs, settings are disabled, with no paths and a null URL; volatile
        /// makes a newly assigned snapshot visible to other threads.
        /// </summary>
        private static volatile SettingsSnapshot Current = new SettingsSnapshot(false, new HashSet<string>(StringComparer.OrdinalIgnoreCase));

        public static bool Enabled => Current.Enabled;

        /// <summary>
        /// Address of the report server (its URL access endpoint, e.g. http://host/ReportServer).
        /// </summary>
        public static string ReportServerUrl => Current.ReportServerUrl;

        public static void Configure(bool enabled, IEnumerable<string> reportPathsPassingManagerId = null, string reportServerUrl = null)
        {
            // A null list yields an empty set, and blank entries are dropped. Other entries are
            // trimmed, and duplicates differing only in case collapse, so " /A " and "/a" become
            // one entry.
            var paths = new HashSet<string>(
                (reportPathsPassingManagerId ?? Enumerable.Empty<string>())
                    .Where(path => !string.IsNullOrWhiteSpace(path))
                    .Select(path => path.Trim()),
                StringComparer.OrdinalIgnoreCase);

            Current = new SettingsSnapshot(enabled, paths) { ReportServerUrl = reportServerUrl?.Trim() };
        }

        public static bool ShouldPassManagerId(string reportPath)
        {
            // The argument isn't trimmed, so "/a " misses a stored "/a".
            return !string.IsNullOrWhiteSpace(reportPath) && Current.ReportPathsPassingManagerId.Contains(reportPath);
        }

        private sealed class SettingsSnapshot
        {
            public SettingsSnapshot(bool enabled, HashSet<string> reportPathsPassingManagerId)
            {
                Enabled = enabled;
                ReportPathsPassingManagerId = reportPathsPassingManagerId;
            }

            public bool Enabled { get; }
            public HashSet<string> ReportPathsPassingManagerId { get; }
            public string ReportServerUrl { get; set; }
        }
    }
}
