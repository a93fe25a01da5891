using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Dashboard;

namespace Calmeria.Service.Dashboard
{
    /// <summary>
    /// WinTid3 Dashboard Service
    /// </summary>
    public partial class DashboardService : AbstractService
    {
        /// <summary>
        /// Returnerer om angitt avdeling er i bruk av dashboard widgets
        /// </summary>
        /// <param name="departmentId"></param>
        /// <returns></returns>
        private bool IsDepartmentUsedByWidgets(int departmentId)
        {
            return IsDepartmentUsedByWidgets(departmentId, null);
        }

        private bool IsDepartmentUsedByWidgets(int departmentId, ITransactionHelper transaction)
        {
            // Each pair names a widget type and the settings property that holds its department,
            // so the data layer can search each widget type under its own key. A new widget type
            // with a department setting must be added here, or a department it uses is reported as
            // unused.
            var widgetTypes = new List<(WidgetType, string)>
            {
                (WidgetType.AmlWeekOverview, nameof(TeamDistributionGraphWidget.DepartmentId)),
                (WidgetType.OvertimeStatistics, nameof(OvertimeGraphWidget.DepartmentId)),
                (WidgetType.VacationBalance, nameof(SaldoGraphWidget.DepartmentId)),
                (WidgetType.AmlDayViolation, nameof(TimeDistributionGraphWidget.DepartmentId)),
                (WidgetType.AbsenceStatistics, nameof(AbsenceStatisticsWidget.DepartmentId))
            };

            // With a null transaction the wrapper is handed no caller transaction; when one is
            // passed, the check runs inside it.
            return DataHelper.TransactionWrapper(transaction, t => _dashboardSqlDb.IsDepartmentUsedByWidgets(departmentId, widgetTypes, t));
        }

        /// <summary>
        /// Gets the general dashboard-widget AuditLog message for all Widget-types.
        /// </summary>
        /// <param name="setup">The new setup</param>
        /// <param name="targetIdentity">The targeted identity, for the user this setup is being applied to.</param>
        /// <param name="orgWidget">The original setup, to get the type of widget (WidgetTypeName)</param>
        /// <returns>A basic AuditLogCargo and AuditLogCargoData object</returns>
        private (AuditLogCargo widgetLogEntry, AuditLogCargoData widgetLogEntryData)
            GetWidgetsAuditLogAndSetupData(DashboardSetup setup, AuditIdentity targetIdentity, WidgetCargo orgWidget)
        {
            // Every entry built here gets the message "DashboardChange_WidgetAdded" and event type
            // DashboardChange, whether it is later used for added or deleted widgets; only the
            // data value carries the widget type name.
            return (new AuditLogCargo
            {
                SourceIdentity = _identity,
                TargetIdentity = targetIdentity,
                HasData = true,
                Message = "DashboardChange_WidgetAdded",
                RelatedReferenceId = setup.SetupId.ToString(),
                RelatedReferenceType = AuditLogRelatedReference.DashboardSetup,
                EventType = AuditEventType.DashboardSetupChanged
            }, new AuditLogCargoData
            {
                DataKey = AuditLogDataKey.WidgetType,
                DataValue = orgWidget.WidgetTypeName,
            });
        }

        /// <summary>
        /// Compares the new setup with the original setup, and creates audit-logs based on the widgets that were deleted from the original setup not found in the new setup.
        /// </summary>
        /// <param name="setup">The new setup</param>
        /// <param name="originalSetup">The original setup</param>
        /// <param name="targetIdentity">The targeted user identity for which this setup is being applied to.</param>
        /// <returns>A list of AuditLogCargo and AuditLogCargoData objects.</returns>
        private (List<AuditLogCargo> logEntries, List<AuditLogCargoData> logEntryData) ListAuditLogsForDeletedWidgets(DashboardSetup setup, DashboardSetup originalSetup, AuditIdentity targetIdentity)
        {
            // Deleted widgets are taken from the new setup by their HasBeenDeleted flag;
            // originalSetup is not consulted.
            var widgetsToUse = setup.Widgets.Where(x => x.HasBeenDeleted)
                .ToList();

            return PopulateAuditEntriesFromWidgetList(widgetsToUse, setup, targetIdentity);
        }

        /// <summary>
        /// A helper method to create AuditLogCargo and AuditLogCargoData objects from a given list of widgets, for the given target user identity.
        /// </summary>
        /// <param name="widgetsToUse">The list of widgets to create AuditLog entries of.</param>
        /// <param name="setup">The setup being changed.</param>
        /// <param name="targetIdentity">The user identity, for which the setup is being applied to.</param>
        /// <returns>A list of AuditLogCargo and AuditLogCargoData objects.</returns>
        private (List<AuditLogCargo> logEntries, List<AuditLogCargoData> logEntryData) PopulateAuditEntriesFromWidgetList(List<WidgetCargo> widgetsToUse, DashboardSetup setup, AuditIdentity targetIdentity)
        {
            // Each widget gives one entry and one data item, and both lists keep the same order,
            // so index i in one belongs to index i in the other. An empty widget list gives two
            // empty lists.
            var auditEntryData = widgetsToUse
                .Select(x => GetWidgetsAuditLogAndSetupData(setup, targetIdentity, x)).ToList();

            var auditEntries = auditEntryData
                .Select(x => x.widgetLogEntry).ToList();

            var auditEntryDataList = auditEntryData
                .Select(x => x.widgetLogEntryData).ToList();

            return (auditEntries, auditEntryDataList);
        }

        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CombineWidgetAuditData(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> workListDataMap = null, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> projectCodeLiabilityGroupDataMap = null, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> projectCodeSelectableGroupDataMap = null, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> quickReportAuditDataMap = null, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> stampingListDataMap = null)
        {
            var result = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

            // Maps are merged in this fixed order, with the stamping list first; null maps are
            // skipped, so any subset of widget kinds may be passed.
            AddItemsToAuditMap(result, stampingListDataMap);
            AddItemsToAuditMap(result, workListDataMap);
            AddItemsToAuditMap(result, projectCodeLiabilityGroupDataMap);
            AddItemsToAuditMap(result, projectCodeSelectableGroupDataMap);
            AddItemsToAuditMap(result, quickReportAuditDataMap);

            return result;
        }

        private static void AddItemsToAuditMap(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> result, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> source)
        {
            // A null source is ignored, which lets callers pass the result of a widget helper that
            // found no changes.
            if (source != null)
            {
                result.AddRange(source);
            }
        }

        /// <summary>
        /// Finds the added widgets, based on a list of widget setups and creates the AuditLogCargo and AuditLogCargoData objects.
        /// </summary>
        /// <param name="setup">The new setup being applied.</param>
        /// <param name="originalSetup">The original setup to compare with.</param>
        /// <param name="targetIdentity">The targeted identity for which this setup is being applied to.</param>
        /// <returns>A list of AuditLogCargo and AuditLogCargoData objects.</returns>
        private (List<AuditLogCargo> logEntries, List<AuditLogCargoData> logEntryDatas) ListAuditLogsForAddedWidgets(DashboardSetup setup, DashboardSetup originalSetup, AuditIdentity targetIdentity)
        {
            // Added widgets are those flagged IsNew in the new setup; originalSetup is not used.
            return PopulateAuditEntriesFromWidgetList(setup.Widgets.Where(x=>x.IsNew).ToList(), setup, targetIdentity);
        }

        /// <summary>
        /// This method is used to populate AuditLog entries to the AuditLog-service.
        /// Gets the changes of a widget settings between an old settings widget and a new one.
        /// If the setting is changed, it is typically updated, and a custom message will be created.
        /// The reason that these entries are populated via this method is to cater for custom AuditLog messages
        /// - e.g; adding certain ProjectCodes to an existing list of ProjectCodes.
        ///       Updating these entries would not add information on exactly which entries have been changed.
        /// </summary>
        /// <param name="widget">New widget which was adjusted in one way or another</param>
        /// <param name="oldWidget">Original widget to compare against.</param>
        /// <returns>A map of information detailing the what changed between an old widget and the new one, based on a number of factors.</returns>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetWidgetCustomSettingsChanges(WidgetCargo widget, WidgetCargo oldWidget)
        {
            // Every helper is called on every widget whatever its type, and all five results are
            // merged into one map.
            var workListDataMap = widget
                .GetWorkListWidgetLogData(oldWidget);

            var projectCodeLiabilityGroupDataMap = widget
                .GetProjectCodeLiabilityGroupsAuditLogDataMap(oldWidget);

            var projectCodeSelectableGroupDataMap = widget
                .GetProjectCodeSelectableGroupsAuditLogDataMap(oldWidget);

            var quickReportAuditDataMap = widget
                .GetQuickReportWidgetLogData(oldWidget);

            var stampingListDataMap = widget
                .GetStampingListAuditLogDataStringAndIntegerMap(oldWidget);

            var auditEntryDataMap = CombineWidgetAuditData(
                workListDataMap,
                projectCodeLiabilityGroupDataMap,
                projectCodeSelectableGroupDataMap,
                quickReportAuditDataMap,
                stampingListDataMap);

            return auditEntryDataMap;
        }

        /// <summary>
        /// This method gets the AuditEventType, based on a changed dashboard-setup once compared to its original.
        /// Since the user can change widgets-around on a setup, save the setup, then set another setup to its original settings, and save,
        /// It is a much more complex matter deciding on the DashboardEventType, based on these changes.
        /// </summary>
        /// <param name="setup">The new dashboard-setup</param>
        /// <param name="originalSetup">The original dashboard-setup</param>
        /// <returns>AuditEventType</returns>
        private static AuditEventType GetAuditEventTypeForDashboardSetup(DashboardSetup setup, DashboardSetup originalSetup)
        {
            AuditEventType auditEventType;

            // originalSetup must not be null here; the method is only meaningful for a setup that
            // already existed.
            var nameChanged = setup.Name != originalSetup.Name;
            var defaultChanged = setup.IsDefault != originalSetup.IsDefault;
            var applicationChanged = setup.Application != originalSetup.Application;

            var widgetSettingsChanged = setup.Widgets
                .Where(x => x.ChangeType.HasFlag(WidgetChangeType.SettingsChanged))
                .ToList();

            var widgetSizeChanged = setup.Widgets
                .Where(x => x.ChangeType.HasFlag(WidgetChangeType.SizeChanged))
                .ToList();

            var widgetOrderChanged = setup.Widgets
                .Where(x => x.ChangeType.HasFlag(WidgetChangeType.OrderChanged))
                .ToList();

            var widgetTypeChanged = setup.Widgets
                .Where(x => x.ChangeType.HasFlag(WidgetChangeType.WidgetTypeChanged))
                .ToList();

            // Every kind of change is logged as a setup change.
            if (nameChanged)
            {
                auditEventType = AuditEventType.DashboardSetupChanged;
            }
            else if (applicationChanged)
            {
                auditEventType = AuditEventType.DashboardSetupChanged;
            }
            else if (defaultChanged)
            {
                auditEventType = AuditEventType.DashboardSetupChanged;
            }
            else if (widgetSettingsChanged.Any())
            {
                auditEventType = AuditEventType.DashboardSetupChanged;
            }
            else if (widgetSizeChanged.Any())
            {
                auditEventType = AuditEventType.DashboardSetupChanged;
            }
            else if (widgetOrderChanged.Any())
            {
                auditEventType = AuditEventType.DashboardSetupChanged;
            }
            else if (widgetTypeChanged.Any())
            {
                auditEventType = AuditEventType.DashboardSetupChanged;
            }
            else
            {
                auditEventType = AuditEventType.DashboardSetupChanged;
            }

            return auditEventType;
        }
    }
}
