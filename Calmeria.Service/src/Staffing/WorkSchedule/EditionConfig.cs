using System.Configuration;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    /// <summary>
    /// The work schedule overview's settings, read from appSettings under the property's name on
    /// each read. A flag is on only when its value parses as true; a missing or unparseable page
    /// size gives 50.
    /// </summary>
    public static class EditionConfig
    {
        public static bool IsWorkScheduleOverviewPush => Flag(nameof(IsWorkScheduleOverviewPush));

        public static bool WorkScheduleOverviewCursorEnabled => Flag(nameof(WorkScheduleOverviewCursorEnabled));

        public static bool WorkScheduleOverviewCachePrintWhenGroupsNotFound => Flag(nameof(WorkScheduleOverviewCachePrintWhenGroupsNotFound));

        public static bool OptsV6Setting => Flag(nameof(OptsV6Setting));

        public static int WorkScheduleOverviewMaximumPageSize =>
            int.TryParse(ConfigurationManager.AppSettings[nameof(WorkScheduleOverviewMaximumPageSize)], out int size) ? size : 50;

        private static bool Flag(string key)
        {
            return bool.TryParse(ConfigurationManager.AppSettings[key], out bool value) && value;
        }
    }
}
