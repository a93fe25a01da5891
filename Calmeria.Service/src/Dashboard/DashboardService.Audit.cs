/*
 * Builds and saves audit log entries for the differences between an original and an updated
 * dashboard setup and its widgets. The entry method first compares widgets, producing one audit
 * entry per added, deleted or changed widget. Each of those groups also yields a short record of
 * widget ids, which is merged into the setup's own change set under the WidgetAdded, WidgetRemoved
 * or WidgetChanged keys. The setup change set is chosen by event type (new values, removed values
 * or a comparison) and tagged with setup id and name when those are missing. The setup entry and
 * all widget entries are then saved in one call on the given transaction helper.
 */
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Dashboard;

public partial class DashboardService : AbstractService
{
    /// <summary>
    /// Entry point. Widgets are compared first because their id records must be merged into the
    /// setup change set before that set is built. Nothing is saved when neither the setup nor any
    /// widget shows a change.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void AuditPerformDashboardSetupAndWidgetChanges(DashboardSetup setup, DashboardSetup originalSetup, ITransactionHelper t)
    {
        List<AuditLogCargo> settingsAlteredWidgetsAudit = [];
        // The same target identity is used for every entry in this batch, for widgets and for the
        // setup alike.
        AuditIdentity targetIdentity = AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid);
        (List<AuditLogCargo> settingsAuditLogEntries, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetBasedChangesOnSetup) = ListAlteredWidgetChangesAuditData(setup, originalSetup, targetIdentity);
        settingsAlteredWidgetsAudit.AddRange(settingsAuditLogEntries);
        AuditEventType auditEvtType = GetSetupAuditEventType(setup, originalSetup);
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> setupChangedAudit = ListSetupAuditData(setup, originalSetup, auditEvtType, widgetBasedChangesOnSetup);
        // Because widget id records are merged into this dictionary, a change that touches only
        // widgets still produces a setup entry.
        if (setupChangedAudit.Count > 0)
        {
            AuditLogCargo setupAudit = AuditLogCargo.CreateNewEntry(_identity, targetIdentity, auditEvtType, setupChangedAudit);
            settingsAlteredWidgetsAudit.Add(setupAudit);
        }
        if (settingsAlteredWidgetsAudit.Count == 0)
        {
            return;
        }
        _auditLogService.SaveNewLogEntriesInList(settingsAlteredWidgetsAudit, t);
    }

    /// <summary>
    /// Picks the source of setup changes by event type. Created lists all of the new setup's values
    /// as added, deleted lists the original's values as removed, and any other type compares the
    /// current setup with the original's audit data.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> ListSetupAuditData(DashboardSetup setup,
        DashboardSetup originalSetup, AuditEventType evtType, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetBasedChangesOnSetup)
    {
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> auditDataChanges = evtType switch
        {
            AuditEventType.DashboardSetupCreated => setup.GetChangesForNew(),
            AuditEventType.DashboardSetupDeleted => originalSetup.GetChangesForDeleted(),
            _ => setup.AuditLogDataChanges(originalSetup.GetAuditData())
        };
        foreach (KeyValuePair<AuditLogDataKey, List<AuditLogCargoData>> widgetChange in widgetBasedChangesOnSetup)
        {
            // Dictionary.Add throws on a duplicate key, so the setup's own changes must not
            // already contain the WidgetAdded, WidgetRemoved or WidgetChanged keys.
            auditDataChanges.Add(widgetChange.Key, widgetChange.Value);
        }
        AddSetupIdAndNameAuditInfoIfMissing(auditDataChanges, evtType, setup);
        return auditDataChanges;
    }

    /// <summary>
    /// Makes sure a non-empty change set carries SetupId and SetupName, so the entry can be tied to
    /// its setup even when neither value changed. A key that is already present holds a real change
    /// and is left untouched.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void AddSetupIdAndNameAuditInfoIfMissing(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> auditDataChanges,
        AuditEventType evtType, DashboardSetup setup)
    {
        // An empty set stays empty, so an unchanged setup with unchanged widgets produces no setup
        // entry in the caller.
        if (auditDataChanges.Count == 0)
        {
            return;
        }
        // Despite their names, both flags are true when the key is absent from the dictionary.
        bool containsDashSetupIdChanges = !auditDataChanges.ContainsKey(AuditLogDataKey.SetupId);
        bool containsSetupNameChanges = !auditDataChanges.ContainsKey(AuditLogDataKey.SetupName);
        bool isUpdateEvtType = evtType == AuditEventType.DashboardSetupChanged;
        // An update counts as both a delete and an add, so both sides get the current value. For
        // example, updating a setup named "Sales" records ("Sales", "Sales"), while a creation
        // records only the after side and a deletion only the before side. Both values are read
        // from setup.
        bool isDeleteEvtType = evtType == AuditEventType.DashboardSetupDeleted || isUpdateEvtType;
        bool isAddEvtType = evtType == AuditEventType.DashboardSetupCreated || isUpdateEvtType;
        if (containsDashSetupIdChanges)
        {
            string dashSetupIdBeforeData = isDeleteEvtType ? setup.SetupId.ToString() : null;
            string dashSetupIdAfterData = isAddEvtType ? setup.SetupId.ToString() : null;
            AuditLogCargoData dashSetupData = new(dashSetupIdBeforeData, dashSetupIdAfterData);
            auditDataChanges.Add(AuditLogDataKey.SetupId, [dashSetupData]);
        }
        if (!containsSetupNameChanges)
        {
            return;
        }
        string setupNameBeforeData = isDeleteEvtType ? setup.SetupName : null;
        string setupNameAfterData = isAddEvtType ? setup.SetupName : null;
        AuditLogCargoData setupNameData = new(setupNameBeforeData, setupNameAfterData);
        auditDataChanges.Add(AuditLogDataKey.SetupName, [setupNameData]);
    }

    /// <summary>
    /// Runs the added, deleted and changed widget comparisons. It returns their entries
    /// concatenated in that order, together with the id records grouped by key.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private (List<AuditLogCargo>, Dictionary<AuditLogDataKey, List<AuditLogCargoData>>) ListAlteredWidgetChangesAuditData(DashboardSetup setup,
        DashboardSetup originalSetup, AuditIdentity targetIdentity)
    {
        (List<AuditLogCargo> addedAuditLogEntries, List<AuditLogCargoData> addedSetupData) = GetAuditLogsForAddedWidgets(setup, originalSetup, targetIdentity);
        (List<AuditLogCargo> deletedAuditLogEntries, List<AuditLogCargoData> deletedSetupData) = ListAuditLogsForDeletedWidgets(setup, originalSetup, targetIdentity);
        (List<AuditLogCargo> changedAuditLogEntries, List<AuditLogCargoData> changedSetupData) = ListAuditLogsForChangedWidgets(setup, originalSetup, targetIdentity);

        List<AuditLogCargo> allAuditLogEntries = addedAuditLogEntries.Concat(deletedAuditLogEntries).Concat(changedAuditLogEntries).ToList();
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetSetupData = CombineWidgetSetupDataChanges(addedSetupData, deletedSetupData, changedSetupData);
        return (allAuditLogEntries, widgetSetupData);
    }

    /// <summary>
    /// A key is added only for a non-empty group, so an empty result means no widget was added,
    /// removed or changed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CombineWidgetSetupDataChanges(List<AuditLogCargoData> addedSetupData,
        List<AuditLogCargoData> deletedSetupData, List<AuditLogCargoData> changedSetupData)
    {
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetSetupChanges = [];
        if (addedSetupData.Count > 0)
        {
            List<AuditLogCargoData> auditLogCargoDataAdd = ListCargoDataWithSufficesIfMany(addedSetupData);
            widgetSetupChanges.Add(AuditLogDataKey.WidgetAdded, auditLogCargoDataAdd);
        }
        if (deletedSetupData.Count > 0)
        {
            List<AuditLogCargoData> auditLogCargoDataDeleted = ListCargoDataWithSufficesIfMany(deletedSetupData);
            widgetSetupChanges.Add(AuditLogDataKey.WidgetRemoved, auditLogCargoDataDeleted);
        }
        if (changedSetupData.Count > 0)
        {
            List<AuditLogCargoData> auditLogCargoDataChanged = ListCargoDataWithSufficesIfMany(changedSetupData);
            widgetSetupChanges.Add(AuditLogDataKey.WidgetChanged, auditLogCargoDataChanged);
        }

        return widgetSetupChanges;
    }
        
    /// <summary>
    /// Leaves a single record as it is. When there are several, each is copied with its index as a
    /// suffix, so three added widgets get the suffixes "0", "1" and "2" in list order.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static List<AuditLogCargoData> ListCargoDataWithSufficesIfMany(List<AuditLogCargoData> cargoData)
    {
        if (cargoData.Count <= 1)
        {
            return cargoData;
        }
        return cargoData.Select((x, index) => new AuditLogCargoData(x.BeforeData, x.AfterData, index.ToString())).ToList();
    }

    /// <summary>
    /// Considers only widgets whose Id appears in both setups. A null setup or a null original
    /// setup gives empty lists. Each widget is compared separately, and only widgets with
    /// differences are kept.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private (List<AuditLogCargo>, List<AuditLogCargoData>) ListAuditLogsForChangedWidgets(DashboardSetup setup, DashboardSetup originalSetup,
        AuditIdentity targetIdentity)
    {
        List<AuditLogCargo> auditLogEntries = [];
        List<AuditLogCargoData> setupData = [];
        if (setup is null)
        {
            return (auditLogEntries, setupData);
        }
        IEnumerable<WidgetCargo> widgetsToUse = originalSetup?.Widgets.Where(x => setup.Widgets?.Any(y => y.Id == x.Id) == true);
        if (widgetsToUse is null)
        {
            return (auditLogEntries, setupData);
        }
        foreach (WidgetCargo orgWidget in widgetsToUse)
        {
            (AuditLogCargo auditLogEntry, AuditLogCargoData setupDataEntry) = GetWidgetsAuditLogAndSetupData(setup, targetIdentity, orgWidget);
            // The helper returns either both values or neither, so the two lists stay the same
            // length.
            if (auditLogEntry is not null || setupDataEntry is not null)
            {
                auditLogEntries.Add(auditLogEntry);
                setupData.Add(setupDataEntry);
            }
        }
        return (auditLogEntries, setupData);
    }

    /// <summary>
    /// Compares five aspects of a widget: base data, settings, table options, position and custom
    /// settings. It returns (null, null) when none of them differ, so the caller can drop the
    /// widget.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private (AuditLogCargo, AuditLogCargoData) GetWidgetsAuditLogAndSetupData(DashboardSetup setup, AuditIdentity targetIdentity,
        WidgetCargo orgWidget)
    {
        // Find cannot miss here because the caller passes only widgets whose Id is present in
        // setup.
        WidgetCargo changedWidget = setup.Widgets?.Find(x => x.Id == orgWidget.Id);
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetChanges = changedWidget.AuditLogDataChanges(orgWidget.GetAuditData());
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetSettingChanges = changedWidget.Settings.AuditLogDataChanges(
            orgWidget.Settings.GetAuditData());
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetTableOptionChanges = changedWidget.Settings.TableOptions.AuditLogDataChanges(
            orgWidget.Settings.TableOptions.GetAuditData());
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetPositionChanges = changedWidget.PositionData.AuditLogDataChanges(
            orgWidget.PositionData.GetAuditData());
        Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetCustomSettingsChanges = GetWidgetCustomSettingsChanges(
            changedWidget, orgWidget);

        var auditDataChanges = CombineWidgetAuditData(widgetChanges, widgetSettingChanges, widgetPositionChanges, widgetTableOptionChanges,
            widgetCustomSettingsChanges);
        if (auditDataChanges.Count == 0)
        {
            return (null, null);
        }

        AuditLogCargo auditLogEntry = AuditLogCargo.CreateNewEntry(_identity, targetIdentity, AuditEventType.WidgetChanged, auditDataChanges);
        // The same value on the before and after sides marks the setup as context for the entry
        // rather than as a change.
        auditLogEntry.AddData(AuditLogDataKey.SetupId, setup.SetupId.ToString(), setup.SetupId.ToString());
        auditLogEntry.AddData(AuditLogDataKey.SetupName, setup.SetupName, setup.SetupName);
        // This id record, with the same id on both sides, is listed under WidgetChanged in the
        // setup change set.
        AuditLogCargoData setupEntryData = new(changedWidget.Id.ToString(), changedWidget.Id.ToString());
        return (auditLogEntry, setupEntryData);
    }

    /// <summary>
    /// A widget counts as deleted when its Id no longer appears in setup. If setup.Widgets is null,
    /// every original widget counts as deleted. A null setup yields empty lists even when the
    /// original setup had widgets.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private (List<AuditLogCargo>, List<AuditLogCargoData>) ListAuditLogsForDeletedWidgets(DashboardSetup setup, DashboardSetup originalSetup,
        AuditIdentity targetIdentity)
    {
        List<AuditLogCargo> auditLogEntries = [];
        List<AuditLogCargoData> setupData = [];
        if (setup is null)
        {
            return (auditLogEntries, setupData);
        }
        List<WidgetCargo> deletedWidgets = originalSetup?.Widgets.Where(x => setup.Widgets is null || !setup.Widgets.Any(y => y.Id == x.Id)).ToList();
        if (deletedWidgets.IsNullOrEmpty())
        {
            return (auditLogEntries, setupData);
        }
        return PopulateAuditEntriesFromWidgetList(deletedWidgets, setup, targetIdentity);
    }

    /// <summary>
    /// Every widget in the list gets an entry without a comparison, holding the original's values
    /// as removed. Custom settings are not passed here (null).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private (List<AuditLogCargo>, List<AuditLogCargoData>) PopulateAuditEntriesFromWidgetList(List<WidgetCargo> widgetsToUse,
        DashboardSetup setup, AuditIdentity targetIdentity)
    {
        List<AuditLogCargo> auditLogEntries = [];
        List<AuditLogCargoData> setupData = [];
        foreach (WidgetCargo orgWidget in widgetsToUse)
        {
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetChanges = orgWidget.GetChangesForDeleted();
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetSettingChanges = orgWidget.Settings.GetChangesForDeleted();
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetTableOptionChanges = orgWidget.Settings.TableOptions.GetChangesForDeleted();
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetPositionChanges = orgWidget.PositionData.GetChangesForDeleted();
            var auditDataChanges = CombineWidgetAuditData(widgetChanges, widgetSettingChanges, widgetPositionChanges, widgetTableOptionChanges,
                null);
            AuditLogCargo auditLogEntry = AuditLogCargo.CreateNewEntry(_identity, targetIdentity, AuditEventType.WidgetDeleted, auditDataChanges);
            // A null after side shows that the widget left this setup.
            auditLogEntry.AddData(AuditLogDataKey.SetupId, setup.SetupId.ToString(), null);
            auditLogEntry.AddData(AuditLogDataKey.SetupName, setup.SetupName, null);
            auditLogEntries.Add(auditLogEntry);
            // The widget id sits only on the before side; this record ends up under WidgetRemoved.
            AuditLogCargoData setupEntryData = new(orgWidget.Id.ToString(), null);
            setupData.Add(setupEntryData);
        }
        return (auditLogEntries, setupData);
    }
}
