/*
 * Holds feature-flag keys as string constants, so callers share one spelling instead of repeating
 * literals. Each value is a dotted path that starts with an area name. Because they are const, the
 * values are compiled into the calling assemblies, so changing one means rebuilding those callers.
 */
namespace Calmeria.Service.Config {
    public static class FeatureFlagKeys {
        public const string SchedulingRestoreGuard = "Scheduling.Restore.Guard";
        public const string SchedulingRestoreNonDestructiveHistory = "Scheduling.Restore.NonDestructiveHistory";
        public const string UseStoredNotificationsForBellIcon = "Notification.UseStoredNotificationsForBellIcon";
        public const string EnforceExportPathPrefix = "Export.EnforceExportPathPrefix";
        public const string WsoDisableForceEmptyCacheOnFirstLoad = "Scheduling.WSO.DisableForceEmptyCacheOnFirstLoad";
        public const string WsoBoundedOverviewCache = "Scheduling.WSO.BoundedOverviewCache";
        public const string ActivityAllocationVue = "ActivityAllocation.EnableVue";
        public const string DailyFollowUpVue = "DailyFollowUp.EnableVue";
        public const string UiRedesign = "Ui.Redesign";
    }
}
