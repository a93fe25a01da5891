/*
 * Names the DataId strings that widget custom settings carry and maps each one to the
 * AuditLogDataKey recorded in audit logs. Any id without a mapping raises a ValidationException.
 */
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
        /// Each of the eight constants has its own case. A null or unknown id falls to default and
        /// throws. A new DataId constant therefore needs a matching case here, or auditing any
        /// widget that uses it fails in GetWidgetCustomSettingsChanges.
        /// </summary>
        public static AuditLogDataKey GetAuditDataKeyForCustomSettingDataId(string dataId)
        {
            switch (dataId)
            {
                case DataKeyDepartmentId:
                    return AuditLogDataKey.DepartmentId;
                case DataKeySetupId:
                    return AuditLogDataKey.SetupId;
                // The DataId string and the audit key differ in name here. This setting is logged
                // as NoOfMonths, and WithinDays below is logged as WidgetDataKeyForWithinDays.
                case DataKeyNrOfMonthsBackToFetchData:
                    return AuditLogDataKey.NoOfMonths;
                case DataKeyFilters:
                    return AuditLogDataKey.Filters;
                case DataKeyFirmId:
                    return AuditLogDataKey.FirmId;
                case DataKeyRadioButton:
                    return AuditLogDataKey.RadioButton;
                case DataKeyMilestoneType:
                    return AuditLogDataKey.MilestoneType;
                case DataKeyWithinDays:
                    return AuditLogDataKey.WidgetDataKeyForWithinDays;
                default:
                    throw new ValidationException("No audit log data key found for " + dataId + " in a widget custom setting - this is required");
            }
        }
    }
}
