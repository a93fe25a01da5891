using Calmeria.Cargo.AuditLog;
using SupportLibrary.Exceptions;

namespace Calmeria.Service.Dashboard.Widgets
{
    public static class WidgetDataKeys
    {
        public const string DataKeyDepartmentId = "DepartmentId";
        public const string DataKeySetupId = "SetupId";
        public const string DataKeyNrOfMonthsBackToFetchData = "DataKeyNrOfMonthsBackToFetchData";
        public const string DataKeyFilters = "Filters";
        public const string DataKeyFirmId = "FirmId";
        public const string DataKeyWithinDays = "WithinDays";
        public const string DataKeyRadioButton = "RadioButton";
        public const string DataKeyMilestoneType = "MilestoneType";

        /// <summary>
        /// Maps a widget custom setting DataId to its audit key. The match is ordinal and
        /// case-sensitive.
        /// </summary>
        public static AuditLogDataKey GetAuditDataKeyForCustomSettingDataId(string dataId)
        {
            switch (dataId)
            {
                case DataKeyDepartmentId:
                    return AuditLogDataKey.WidgetDataKeyForDepartmentId;
                case DataKeySetupId:
                    return AuditLogDataKey.WidgetDataKeyForDashboardSetupId;
                case DataKeyNrOfMonthsBackToFetchData:
                    return AuditLogDataKey.WidgetDataKeyForNrOfMonthsBackToFetchData;
                case DataKeyFilters:
                    return AuditLogDataKey.WidgetDataKeyForFilters;
                case DataKeyFirmId:
                    return AuditLogDataKey.WidgetDataKeyForFirm;
                case DataKeyRadioButton:
                    return AuditLogDataKey.WidgetDataKeyForRadioButtons;
                case DataKeyMilestoneType:
                    return AuditLogDataKey.WidgetDataKeyForMilestoneType;
                case DataKeyWithinDays:
                    return AuditLogDataKey.WidgetDataKeyForWithinDays;
                default:
                    // Every custom setting must map to an audit key, so a new DataId constant
                    // needs a case here or auditing widgets that use it will throw.
                    throw new ValidationException("No audit log data key found for " + dataId + " in a widget custom setting - this is required");
            }
        }
    }
}
