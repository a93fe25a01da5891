/*
 * Fixed message strings, one for each widget validation failure, grouped by settings, identifiers,
 * position and custom settings.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    /// <summary>
    /// Because these are const, their values are copied into calling assemblies at compile time, so
    /// a changed string needs those callers recompiled.
    /// </summary>
    public static class WidgetValidationCodes
    {
        public const string SettingsMissing = "settings missing";
        public const string SettingsInvalidRefreshInterval = "invalid refresh interval";
        /// <summary>
        /// Reported when a refresh interval is given while auto refresh is not enabled.
        /// </summary>
        public const string SettingsCantUseRefreshIntervalWithoutAutoRefresh = "cant use refresh interval";
        public const string SettingsCustomNameLengthInvalid = "custom name must be between 1 and 80 chars";
        public const string SettingsCustomDescriptionLengthInvalid = "custom name must be between 1 and 254 chars";

        public const string IdDuplicate = "id not unique";

        public const string PositionDataMissing = "position data missing";
        public const string PositionDataInvalidParameters = "position data has invalid parameters";
        public const string PositionDataOverlappingOtherWidget = "position data of widget overlaps other widget";
        public const string PositionDataExceedingGrid = "position data of widget exceeds grid size";

        /// <summary>
        /// Reported when a custom setting names a widget that cannot be found.
        /// </summary>
        public const string WidgetNotFoundForCustomSetting = "Widget not found the custom setting should belong to";

        public const string CustomSettingDuplicate = "Widget custom settings cant have duplicates for the same keys and same dataIds";
        public const string CustomSettingsInvalidValue = "Widget settings are invalid";

    }
}
