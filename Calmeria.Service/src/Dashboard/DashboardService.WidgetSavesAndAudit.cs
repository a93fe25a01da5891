/*
 * Validates a dashboard setup, saves its widgets and their settings, and builds audit logs for
 * what changed, with every DAO and audit call sharing the transaction helper t. Saving creates or
 * updates each submitted widget, then deletes the original setup's widgets that
 * GetWidgetIdsToRemove selects, and deletes their settings last. For auditing,
 * ListAuditLogsForChangedWidgets compares the new and original widgets and sorts them into added,
 * deleted and changed. ListAlteredWidgetChangesAuditData files that data under Create and Delete
 * keys, and ListSetupAuditData merges it with the setup's own changes. SaveAuditLogChanges then
 * writes one log per key, followed by the widget event logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.DataAccess;
using SupportLibrary.Data;

namespace Calmeria.Service.Dashboard
{
    public partial class DashboardService : AbstractService
    {
        /// <summary>
        /// Checks run in a fixed order and the first failure throws, so a setup with several
        /// problems reports only one: name first, then owner and participant, then toolbar fields,
        /// then widget titles. A setup with ParticipantId set is rejected even when everything else
        /// is valid.
        /// </summary>
        private void ValidateDashboardSetup(DashboardSetup setup, bool canBeNew, ITransactionHelper t)
        {
            # region Name validation.
            // The name check reads the owner's existing setups from the database, so it runs
            // inside the caller's transaction t.
            ValidateSetupName(setup, t);
            #endregion

            #region OwnerId validation.
            if (setup.OwnerId == null)
            {
                throw new TimSchedMissingParameterException(" Owner ( employeeid ) not set.");
            }

            if (setup.ParticipantId != null)
            {
                throw new TimSchedApplicationException("Participant is not permitted for dashboard setup.");
            }
            #endregion

            #region Toolbar validation.
            // Both toolbar fields must be present; only null fails, so a ToolbarHidden of false
            // passes.
            if (setup.ToolbarPosition == null)
            {
                throw new TimSchedMissingParameterException("Toolbar position not set.");
            }

            if (setup.ToolbarHidden == null)
            {
                throw new TimSchedMissingParameterException("Toolbar hidden not set.");
            }
            #endregion

            #region Validate widgets.
            // A null widget list is accepted; titles are checked only when a list is given.
            if (setup.Widgets != null)
            {
                ValidateWidgets(setup.Widgets);
            }
            #endregion
        }

        private void ValidateSetupName(DashboardSetup setup, ITransactionHelper t)
        {
            // Null, empty and whitespace-only names all fail here, before any database lookup.
            if (string.IsNullOrWhiteSpace(setup.Name))
            {
                throw new TimSchedMissingParameterException("Missing dashboard name.");
            }

            // IsValidSetupName compares the setup against those returned for its OwnerId; a clash
            // throws as illegal data rather than as a missing parameter.
            var setups = DashboardSetupDAO.GetSetupsForCompany(setup.OwnerId, t);
            if (!IsValidSetupName(setup, setups))
            {
                throw new TimSchedIllegalDataException(
                    "Duplicate name. Owneremployeeid and/or setup name is already in use in the database.");
            }
        }

        private static void ValidateWidgets(List<WidgetCargo> widgets)
        {
            // Stops at the first widget whose Name is blank, and the exception message carries
            // that widget's WidgetId.
            widgets.ForEach(w =>
            {
                if (!string.IsNullOrWhiteSpace(w.Name))
                {
                    return;
                }

                throw new TimSchedMissingParameterException($"Widget title missing for widget: { w.WidgetId }");
            });
        }

        /// <summary>
        /// Widgets are written one by one. Afterwards the original setup's widgets that are no
        /// longer wanted are deleted, and their settings are removed last, using the ids returned
        /// by the delete step.
        /// </summary>
        private void SaveDashboardWidgetsAndTheirSettings(int setupId, List<WidgetCargo> widgets, DashboardSetup originalSetup, ITransactionHelper t)
        {
            #region Save or update widgets.
            widgets.ForEach(w =>
            {
                // A widget is created when it has no setup id or belongs to another setup. For
                // example, a widget with DashboardSetupId 7 saved under setupId 9 becomes a new
                // row under 9 instead of being updated.
                var saveWidget = w.DashboardSetupId == null || w.DashboardSetupId != setupId;
                if (saveWidget)
                {
                    // DashboardSetupId is assigned before Create so the new row is linked to this
                    // setup.
                    w.DashboardSetupId = setupId;
                    var savedWidget = DashboardWidgetDAO.Create(w, t);
                    // SetWidgetIdIfNull runs before the settings write below, so the settings
                    // Create sees w after it has been given the widget Create result.
                    w.SetWidgetIdIfNull(savedWidget);
                }
                else
                {
                    DashboardWidgetDAO.Update(w, t);
                }

                // Settings follow the same create-or-update choice as their widget; a widget with
                // null Settings has no settings written.
                if (w.Settings != null)
                {
                    if(saveWidget)
                    {
                        WidgetSettingsDAO.Create(w, t);
                    }
                    else
                    {
                        WidgetSettingsDAO.Update(w, t);
                    }
                }
            });
            #endregion

            // Removal runs only after every create and update, and each removed widget's settings
            // are deleted after the widget itself.
            var widgetIdsToRemove = DeleteOldWidgetsWithSettings(widgets, originalSetup, t);
            foreach (var widgetIdToRemove in widgetIdsToRemove)
            {
                WidgetSettingsDAO.DeleteSettings(widgetIdToRemove, t);
            }
        }

        /// <summary>
        /// Compares the ids stored for the original setup with the submitted widgets through
        /// GetWidgetIdsToRemove and deletes each chosen widget. It returns those ids so the caller
        /// can delete their settings, and it does not touch settings itself.
        /// </summary>
        private List<int> DeleteOldWidgetsWithSettings(List<WidgetCargo> widgets, DashboardSetup originalSetup, ITransactionHelper t)
        {
            #region Remove widgets if needed.
            var existingDashboardWidgetIds = DashboardWidgetDAO.ListIdsForDashboard(originalSetup.DashboardSetupId, t);
            var widgetIdsToRemove = GetWidgetIdsToRemove(widgets, existingDashboardWidgetIds);

            foreach (var widgetIdToRemove in widgetIdsToRemove)
            {
                DashboardWidgetDAO.Delete(widgetIdToRemove, t);
            }
            #endregion

            return widgetIdsToRemove;
        }

        /// <summary>
        /// Deletes every widget stored for setupId, whatever the submitted list holds; unlike the
        /// save path, it does not delete widget settings.
        /// </summary>
        private void DeleteWidgetsForSetup(int setupId, ITransactionHelper t)
        {
            #region Remove widgets if needed.
            var existingDashboardWidgetIds = DashboardWidgetDAO.ListIdsForDashboard(setupId, t);
            foreach (var existingDashboardWidgetId in existingDashboardWidgetIds)
            {
                DashboardWidgetDAO.Delete(existingDashboardWidgetId, t);
            }
            #endregion
        }

        /// <summary>
        /// Widget data and the setup's own changes are merged by key. Each key becomes one audit
        /// log of type WidgetChanged holding all the data for that key, including the
        /// DashboardSetupChanged key. The widget event logs from the comparison are written after
        /// these.
        /// </summary>
        private void SaveAuditLogChanges(DashboardSetup setup, DashboardSetup originalSetup, ITransactionHelper t)
        {
            var targetIdentity = AuditIdentity.ForCargo(setup);

            var (widgetSetupAddAuditLogs, changesOnSetupWidgets) = ListAlteredWidgetChangesAuditData(setup, originalSetup, targetIdentity);
            ListSetupAuditData(setup, originalSetup, AuditEventType.DashboardSetupChanged,
                changesOnSetupWidgets).ToList()
                .ForEach(kvp =>
                {
                    var (key, data) = (kvp.Key, kvp.Value);
                    _audit.CreateAuditLog(key, AuditEventType.WidgetChanged, targetIdentity, data, null, t: t);
                });
            widgetSetupAddAuditLogs.ForEach(auditLog => _audit.CreateAuditLog(auditLog, t: t));
        }

        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> ListSetupAuditData(
            DashboardSetup setup, DashboardSetup originalSetup,
            AuditEventType evtType,
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> widgetBasedChangesOnSetup)
        {
            // ListAuditLogDataChanges yields the setup's differences keyed by AuditLogDataKey, and
            // the setup's own audit cargo is then appended under the DashboardSetupChanged key.
            var auditDataChanges = setup.ListAuditLogDataChanges(originalSetup);
            AddSetupIdAndNameAuditInfoIfMissing(auditDataChanges, evtType, setup);

            // Keys found in both dictionaries collapse into one entry that lists the widget
            // entries first, then the setup entries; for example, a key holding [a] on the widget
            // side and [b] on the setup side becomes [a, b]. Grouping relies on AuditLogDataKey
            // equality.
            return widgetBasedChangesOnSetup
                .Concat(
                    auditDataChanges)
                .GroupBy(kvp => kvp.Key)
                .ToDictionary(
                    g => g.Key,
                    g => g.SelectMany(kvp => kvp.Value)
                        .ToList());
        }

        private static void AddSetupIdAndNameAuditInfoIfMissing(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> auditDataChanges, AuditEventType evtType, DashboardSetup setup)
        {
            // Only the DashboardSetupChanged event gets the setup's own audit data
            // appended. Every other event type leaves the dictionary unchanged.
            switch (evtType)
            {
                case AuditEventType.DashboardSetupChanged:
                    // The key is built from the event type alone, and the cargo is appended even
                    // when that key already exists, so any entry already there from
                    // ListAuditLogDataChanges is kept beside it.
                    var key = new AuditLogDataKey(evtType);

                    if (!auditDataChanges.ContainsKey(key))
                    {
                        auditDataChanges[key] = new List<AuditLogCargoData>();
                    }

                    auditDataChanges[key].Add(setup.ToAuditCargo());

                    break;
                default:
                    break;
            }
        }

        private (List<AuditLogCargo> widgetSetupAddAuditLogs, Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            changesOnSetupWidgets) ListAlteredWidgetChangesAuditData(DashboardSetup setup, DashboardSetup originalSetup, AuditIdentity targetIdentity)
        {
            // The first element is the list of widget event logs; the second is the flat list of
            // widget audit data.
            var (addedWidgetAuditCargo, removedWidgetAuditCargo) = ListAuditLogsForChangedWidgets(setup, originalSetup, targetIdentity);

            // Data taken from the event logs gets numeric suffixes when there is more than one
            // entry and is filed under Create keys. The second list is filed under Delete keys,
            // and no Modify data is passed.
            return (addedWidgetAuditCargo, CombineWidgetSetupDataChanges(ListCargoDataWithSufficesIfMany(addedWidgetAuditCargo.SelectMany(m => m.AuditLogCargoData).ToList()), removedWidgetAuditCargo, null));
        }

        /// <summary>
        /// Builds one bucket per pair of update kind and PropertyName, so entries with the same
        /// name and kind share a list; for example, two added entries named Widget 1 land together
        /// under Create. addedSetupData and deletedSetupData must be non-null, while a null
        /// changedSetupData counts as empty.
        /// </summary>
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CombineWidgetSetupDataChanges(List<AuditLogCargoData> addedSetupData, List<AuditLogCargoData> deletedSetupData,
            List<AuditLogCargoData> changedSetupData)
        {
            var widgetBasedChangesOnSetup = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

            foreach (var added in addedSetupData)
            {
                var key = new AuditLogDataKey(AuditPropertyUpdate.Create, added.PropertyName);
                if (!widgetBasedChangesOnSetup.ContainsKey(key))
                {
                    widgetBasedChangesOnSetup[key] = new List<AuditLogCargoData>();
                }
                widgetBasedChangesOnSetup[key].Add(added);
            }
            foreach (var changed in deletedSetupData)
            {
                var key = new AuditLogDataKey(AuditPropertyUpdate.Delete, changed.PropertyName);
                if (!widgetBasedChangesOnSetup.ContainsKey(key))
                {
                    widgetBasedChangesOnSetup[key] = new List<AuditLogCargoData>();
                }
                widgetBasedChangesOnSetup[key].Add(changed);
            }
            foreach (var changed in changedSetupData ?? new List<AuditLogCargoData>())
            {
                var key = new AuditLogDataKey(AuditPropertyUpdate.Modify, changed.PropertyName);
                if (!widgetBasedChangesOnSetup.ContainsKey(key))
                {
                    widgetBasedChangesOnSetup[key] = new List<AuditLogCargoData>();
                }

                widgetBasedChangesOnSetup[key].Add(changed);
            }

            return widgetBasedChangesOnSetup;
        }

        /// <summary>
        /// A list with zero or one entry comes back as the same list. Otherwise every entry, the
        /// first included, gets the first entry's PropertyName plus its 1-based position: for three
        /// entries whose first is named Widget, they become Widget 1, Widget 2 and Widget 3,
        /// whatever the later ones were called.
        /// </summary>
        private static List<AuditLogCargoData> ListCargoDataWithSufficesIfMany(List<AuditLogCargoData> cargoData)
        {
            if (cargoData.Count <= 1)
            {
                return cargoData;
            }

            var backup = cargoData.First();
            var tmp = backup.ChangeToAnotherPropName($"{backup.PropertyName} 1");

            var result = new List<AuditLogCargoData>() { tmp };
            for (var i = 1; i < cargoData.Count; i++)
            {
                var sufix = i + 1;

                result.Add(cargoData[i].ChangeToAnotherPropName($"{backup.PropertyName} {sufix}"));
            }

            return result;
        }

        /// <summary>
        /// Returns the widget event logs to write and the flat list of widget audit data, handling
        /// a missing widget list on either side apart from the case where both lists exist.
        /// </summary>
        private (
            List<AuditLogCargo> widgetSetupAddAuditLogs,
            List<AuditLogCargoData> changesOnSetupWidgets
            ) ListAuditLogsForChangedWidgets(DashboardSetup setup,
                DashboardSetup originalSetup, AuditIdentity targetIdentity)
        {
            var old = originalSetup.Widgets;
            var newData = setup.Widgets;
            if (old == null && newData == null)
            {
                return (new List<AuditLogCargo>(), new List<AuditLogCargoData>());
            }
            if (old == null)
            {
                // With no original widgets, every new widget counts as created, and each
                // WidgetCreated log is kept beside its data for the second result.
                var widgetAuditLogs = newData
                    .Select(w => ToAuditCargo(w, AuditPropertyUpdate.Create))
                    .Select(cargoData => (cargoData.ToAuditLogCargo(AuditEventType.WidgetCreated, targetIdentity), cargoData))
                    .ToList();

                // The per-widget logs are folded with Union into a single log. With no widgets the
                // fold stays null and the Where drops it, leaving an empty list.
                var totalAuditLogs = new List<AuditLogCargo>(
                    new[] {
                        widgetAuditLogs
                            .Select(tpl=>tpl.Item1)
                            .Aggregate( null as AuditLogCargo, (tot, cur) => cur.Union(tot))
                    }.Where(m => m != null));

                return (totalAuditLogs, widgetAuditLogs.Select(tpl=>tpl.cargoData).ToList());
            }

            if (newData == null)
            {
                // With no new widgets, every original widget is logged as deleted, and the same
                // fold yields at most one combined log, whose data becomes the second result.
                var widgetAuditLogs = old
                    .Select(w => ToAuditCargo(w, AuditPropertyUpdate.Delete))
                    .Select(cargoData => cargoData.ToAuditLogCargo(AuditEventType.WidgetDeleted, targetIdentity))
                    .ToList();

                var totalAuditLogs = new List<AuditLogCargo>(
                    new[]
                        {widgetAuditLogs.Aggregate(null as AuditLogCargo, (tot, cur) => cur.Union(tot))}.Where(m =>
                        m != null));

                return (totalAuditLogs, totalAuditLogs.SelectMany(m => m.AuditLogCargoData).ToList());
            }

            // Except relies on the widget type's equality, so each list keeps only widgets that
            // differ from every widget on the other side.
            var oldList = old.Except(newData).ToList();
            var newList = newData.Except(old).ToList();

            // An id found in both remaining lists means the same widget with different content.
            // These ids are taken out of both lists, and their original versions are kept in
            // unchangedList for the change comparison.
            var unchangedIds = (from itm in oldList
                              from itm2 in newList
                              where itm.WidgetId == itm2.WidgetId
                              select itm.WidgetId).Distinct()
                .ToList();

            var unchangedList = (from itm in oldList
                                 where unchangedIds.Contains(itm.WidgetId)
                                 select itm).ToList();

            oldList = oldList.Where(item => unchangedIds.All(id => id != item.WidgetId)).ToList();
            newList = newList.Where(item => unchangedIds.All(id => id != item.WidgetId)).ToList();

            // A new widget counts as added only when every remaining old widget reports audit
            // differences against it. If no old widgets remain, every new widget counts as added.
            var addedList = newList.Where(item => oldList.All(f => f.ListAuditLogDataChanges(item).Count() != 0)).ToList();
            // Mirrors addedList: an old widget counts as deleted only when it differs from every
            // remaining new widget. A widget that matches one on the other side with no audit
            // differences, such as the same content under a new id, ends up in neither list.
            var deletedList = oldList.Where(item => newList.All(f => f.ListAuditLogDataChanges(item).Count() != 0)).ToList();

            var changedList = GetChangedItems(newList, unchangedList, oldList);

            var changesInSetupWidgets = addedList
                .Select(w => new { data = ToAuditCargo(w, AuditPropertyUpdate.Create), widget = w })
                .Concat(
                deletedList.Select(w => new { data = ToAuditCargo(w, AuditPropertyUpdate.Delete), widget = w })
                    ).ToList();

            // Unlike the one-sided cases, each added or deleted widget gets its own log here and
            // none are folded together.
            var totalAuditLogsCreatedEvents =
                    addedList
                        .Select(w => ToAuditCargo(w, AuditPropertyUpdate.Create))
                        .Select(data => data.ToAuditLogCargo(AuditEventType.WidgetCreated, targetIdentity))
                        .ToList();

            var totalAuditLogsDeletedEvents =
                deletedList
                        .Select(w => ToAuditCargo(w, AuditPropertyUpdate.Delete))
                        .Select(data => data.ToAuditLogCargo(AuditEventType.WidgetDeleted, targetIdentity))
                        .ToList();

            var resultTotalAuditLogs = totalAuditLogsCreatedEvents
                .Concat(totalAuditLogsDeletedEvents).ToList();

            // More than one event log, for example one widget added and one deleted, adds a third
            // DashboardSetupChanged log whose single Modify entry carries the setup id; a single
            // event adds nothing.
            if (resultTotalAuditLogs.Count( )> 1)
            {
                resultTotalAuditLogs.Add(new AuditLogCargo(AuditEventType.DashboardSetupChanged, "Modified.", targetIdentity)
                {
                    AuditLogCargoData = new List<AuditLogCargoData>{
                        new AuditLogCargoData("<Multiple widgets moved within the setup>", AuditPropertyUpdate.Modify, setup.DashboardSetupId,
                            null)
                    }
                });
            }

            // The second result holds Create and Delete data for added and deleted widgets,
            // followed by Modify data built from each changed pair's Key and Value. Distinct
            // removes repeats only among the Modify entries.
            var totalChangedList = changesInSetupWidgets
                    .Select(w => w.data)
                    .Concat(
                changedList
                    .SelectMany(
                        changedPair => ToAuditCargoChange(changedPair.Key, changedPair.Value, AuditPropertyUpdate.Modify))
                    .Distinct()
                    ).ToList();

            return (resultTotalAuditLogs, totalChangedList);
        }
    }
}
