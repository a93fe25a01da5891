/*
 * Builds the audit trail for widgets that are in a saved dashboard setup but not in its previous
 * version. GetAuditLogsForAddedWidgets picks out the new widgets. For each one it gathers change
 * data from the widget, its settings, table options, position data and custom settings, merges
 * those maps with CombineWidgetAuditData, and wraps the result in one WidgetCreated log entry.
 * Custom settings pass through WidgetDataKeys, so an unmapped DataId ends the run with a
 * ValidationException. GetSetupAuditEventType separately classifies a whole setup change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Service.Dashboard.Widgets;

namespace Calmeria.Service.Dashboard
{
    public partial class DashboardService : AbstractService
    {
        /// <summary>
        /// Merges five per-key maps into a fresh map in the order a to e, so lists under a shared
        /// key keep that order. Maps a to d are enumerated with no null check, while a null e is
        /// skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CombineWidgetAuditData(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> a, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> b, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> c, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> d, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> e)
        {
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> result = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

            AddItemsToAuditMap(result, a);
            AddItemsToAuditMap(result, b);
            AddItemsToAuditMap(result, c);
            AddItemsToAuditMap(result, d);

            if (e != null)
            {
                AddItemsToAuditMap(result, e);
            }

            return result;
        }

        /// <summary>
        /// A key already in result gets the source items appended. A new key gets a copy of the
        /// source list, so later appends into result never grow a list still held by the source
        /// map.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AddItemsToAuditMap(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> result, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> source)
        {
            foreach (KeyValuePair<AuditLogDataKey, List<AuditLogCargoData>> kvp in source)
            {
                if (result.TryGetValue(kvp.Key, out List<AuditLogCargoData> existingList))
                {
                    existingList.AddRange(kvp.Value);
                }
                else
                {
                    result[kvp.Key] = new List<AuditLogCargoData>(kvp.Value);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private (List<AuditLogCargo> auditLogs, List<AuditLogCargoData> globalAuditData) GetAuditLogsForAddedWidgets(DashboardSetup setup, DashboardSetup originalSetup, AuditIdentity targetIdentity)
        {
            List<AuditLogCargo> auditLogs = new List<AuditLogCargo>();
            List<AuditLogCargoData> globalAuditData = new List<AuditLogCargoData>();

            // With no new setup nothing was added, so both lists come back empty.
            if (setup == null)
            {
                return (auditLogs, globalAuditData);
            }

            // With a previous setup, only widgets whose Id is absent from it count as added: ids
            // 1, 2, 3 against a previous 1 yield 2 and 3. With no previous setup every widget
            // counts. The filter is lazy and runs inside the foreach.
            IEnumerable<WidgetCargo> widgetsToAudit = (originalSetup != null ? setup.Widgets?.Where(x => !originalSetup.Widgets.Any(y => y.Id == x.Id)) : setup.Widgets);

            if (widgetsToAudit == null)
            {
                return (auditLogs, globalAuditData);
            }

            // Single pass over widgets - combine all audit data retrieval in one operation
            foreach (WidgetCargo widget in widgetsToAudit)
            {
                // Settings, TableOptions and PositionData are dereferenced directly, so every
                // added widget must carry all three.
                var widgetAuditData = widget.GetChangesForNew();
                var widgetSettingsAuditData = widget.Settings.GetChangesForNew();
                var tableOptionsAuditData = widget.Settings.TableOptions.GetChangesForNew();
                var positionDataAuditData = widget.PositionData.GetChangesForNew();
                // No old widget is passed, so each custom setting value is compared against an
                // empty list.
                var customSettingsAuditData = GetWidgetCustomSettingsChanges(widget);

                // Combine all audit data in one operation
                var combinedAuditData = CombineWidgetAuditData(
                    widgetAuditData,
                    widgetSettingsAuditData,
                    tableOptionsAuditData,
                    positionDataAuditData,
                    customSettingsAuditData);

                // Create audit log
                AuditLogCargo auditLog = AuditLogCargo.CreateNewEntry(
                    _identity,
                    targetIdentity,
                    AuditEventType.WidgetCreated,
                    combinedAuditData);

                auditLog.AddData(AuditLogDataKey.SetupId, null, setup.SetupId.ToString());
                auditLog.AddData(AuditLogDataKey.SetupName, null, setup.SetupName);

                auditLogs.Add(auditLog);

                // Add to global audit data
                AuditLogCargoData oldDashboardIdAudit = new AuditLogCargoData(null, widget.Id.ToString());
                // Each added widget also adds one entry holding its id to the list returned beside
                // the logs. In the example above that list holds 2 and 3.
                globalAuditData.Add(oldDashboardIdAudit);
            }

            return (auditLogs, globalAuditData);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetWidgetCustomSettingsChanges(WidgetCargo widget, WidgetCargo oldWidget = null)
        {
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> allCustomSettingsAuditData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

            // Group by DataId to handle multiple items per DataId
            foreach (IGrouping<string, WidgetCustomSettings> group in (widget.CustomSettings ?? Enumerable.Empty<WidgetCustomSettings>()).GroupBy(x => x.DataId))
            {
                // Grouping gives one audit key per DataId, and an unmapped DataId throws here. Two
                // Filters settings with values a and b form one group with newValues [a, b].
                AuditLogDataKey auditDataKey = WidgetDataKeys.GetAuditDataKeyForCustomSettingDataId(group.Key);
                List<string> newValues = group.Select(x => x.Value).ToList();

                // Old values are the old widget's values for the same DataId. The list is empty
                // when there is no old widget or it has no custom settings.
                List<string> oldValues = oldWidget?.CustomSettings?.Where(x => x.DataId == group.Key).Select(x => x.Value).ToList();
                oldValues ??= new List<string>();

                Dictionary<AuditLogDataKey, List<AuditLogCargoData>> customSettingAuditData = oldValues.GetAuditChanges(auditDataKey, newValues);

                // Only groups whose comparison yielded changes are kept, and the list is read back
                // under the same key that was passed to GetAuditChanges.
                if (customSettingAuditData.Count > 0)
                {
                    allCustomSettingsAuditData.Add(auditDataKey, customSettingAuditData[auditDataKey]);
                }
            }

            return allCustomSettingsAuditData;
        }

        /// <summary>
        /// Only a one-sided null means created or deleted. Both present, and also both null, fall
        /// through to DashboardSetupChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static AuditEventType GetSetupAuditEventType(DashboardSetup setup, DashboardSetup originalSetup)
        {
            if (setup == null && originalSetup != null)
                return AuditEventType.DashboardSetupDeleted;

            if (setup != null && originalSetup == null)
                return AuditEventType.DashboardSetupCreated;

            return AuditEventType.DashboardSetupChanged;
        }
    }
}
