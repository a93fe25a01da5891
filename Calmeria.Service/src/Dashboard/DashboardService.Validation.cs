/*
 * Validation and persistence helpers for dashboard setups, as part of DashboardService. The reads
 * and lists go through DataHelper.TransactionWrapper, so each helper can join a caller's
 * transaction; the overloads without one pass null. Validation throws ValidationException with a
 * DashboardValidationCodes error code, or a literal code for widget settings, and stops at the
 * first rule that fails. Saving widgets compares the incoming list with the stored setup: removed
 * widgets are deleted, kept widgets are updated and their settings replaced, and new widgets are
 * inserted with their settings, all on the transaction handle passed in. Changes of the default
 * setup are written to the audit log with the old and new ids and names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.Person;
using Calmeria.DataAccess.Dashboard;
using Calmeria.DataAccess.Dashboard.Widget;
using Calmeria.Service.Dashboard.Widgets;
using Calmeria.Service.Menu;
using Calmeria.Service.Person;

namespace Calmeria.Service.Dashboard;

public partial class DashboardService : AbstractService
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int? GetUsersExplicitDashboardSetup()
    {
        return GetUsersExplicitDashboardSetup(null);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int? GetUsersExplicitDashboardSetup(ITransactionHelper transaction)
    {
        // ValidateUserId runs inside the wrapper, so an empty UserId throws before the query for
        // the user's explicit setup is made.
        return DataHelper.TransactionWrapper(transaction, t =>
        {
            ValidateUserId();
            return _dashboardSqlDb.GetUsersExplicitDashboardSetup(UserId, t);
        });
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int? GetUsersDashboardSetupId()
    {
        return GetUsersDashboardSetupId(null);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int? GetUsersDashboardSetupId(ITransactionHelper transaction)
    {
        // Same user id guard as GetUsersExplicitDashboardSetup, followed by a different query,
        // GetUsersDashboardSetup.
        return DataHelper.TransactionWrapper(transaction, t =>
        {
            ValidateUserId();
            return _dashboardSqlDb.GetUsersDashboardSetup(UserId, t);
        });
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ValidateDashboardSetupIdCanBeMadeDefault(int setupId)
    {
        ValidateDashboardSetupIdCanBeMadeDefault(setupId, null);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void ValidateDashboardSetupIdCanBeMadeDefault(int setupId, ITransactionHelper transaction)
    {
        // The setup is read straight from _dashboardSqlDb rather than through GetDashboardSetup,
        // so its widgets are validated only if that call fills them. It is then validated with
        // canBeNew false, so -1 is rejected, and its name length and uniqueness are checked. A
        // missing setup fails there with NoSetupExists before the limited check reads
        // LimitedToUser.
        DataHelper.TransactionWrapper(transaction, t =>
        {
            var setupInfo = _dashboardSqlDb.GetDashboardSetup(setupId, t);
            ValidateDashboardSetup(setupInfo, false, t);
            ValidateDashboardSetupCanBeMadeDefault(setupInfo);
        });
    }

    /// <summary>
    /// Returns null if the setup doesnt exist
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private DashboardSetup GetDashboardSetup(int setupId)
    {
        return GetDashboardSetup(setupId, null);
    }

    /// <summary>
    /// Returns null if the setup doesnt exist
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private DashboardSetup GetDashboardSetup(int setupId, ITransactionHelper transaction)
    {
        return DataHelper.TransactionWrapper(transaction, t =>
        {
            // Widgets with their settings are loaded only for a setup that exists; for an unknown
            // id, null is returned without a second query.
            var setup = _dashboardSqlDb.GetDashboardSetup(setupId, t);
            if (setup != null)
            {
                setup.Widgets = _dashboardSqlDb.ListWidgetWithSettingsForSetup(setupId, t);
            }

            return setup;
        });
    }

    /// <summary>
    /// Lists all dashboard setups that can be used by everyone ie limitedToUser is null
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private List<DashboardSetupSelectable> ListDashboardSetupsUsableByEveryone()
    {
        return ListDashboardSetupsUsableByEveryone(null);
    }

    /// <summary>
    /// Lists all dashboard setups that can be used by everyone ie limitedToUser is null
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private List<DashboardSetupSelectable> ListDashboardSetupsUsableByEveryone(ITransactionHelper transaction)
    {
        return DataHelper.TransactionWrapper(transaction, t => _dashboardSqlDb.ListDashboardSetups(null, t));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private List<DashboardSetupSelectable> ListDashboardSetupsForUser()
    {
        return ListDashboardSetupsForUser(null);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private List<DashboardSetupSelectable> ListDashboardSetupsForUser(ITransactionHelper transaction)
    {
        // Same query as ListDashboardSetupsUsableByEveryone, but filtered by UserId instead of
        // null; ValidateSetupName uses this list for its name uniqueness check.
        return DataHelper.TransactionWrapper(transaction, t => _dashboardSqlDb.ListDashboardSetups(UserId, t));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void WriteAuditLogForChangedDefaultSetup(int? currentSetup, int? previousSetupId, ITransactionHelper t)
    {
        // This internal system identity is paired with _identity when the entry is created below.
        var internalSystemUser = AuditIdentity.InternalSystemIdentity(InternalSystemEnum.WinTidIntegrationServer);

        // Either id may be null to express clearing or setting a default, but not both; see
        // GetAuditLogCargoDataForSetupIdAndName.
        var (setupIdLogData, setupNameLogData) =
            GetAuditLogCargoDataForSetupIdAndName(currentSetup, previousSetupId, t);

        var cargo = AuditLogCargo.CreateNewEntry(_identity, internalSystemUser, AuditEventType.DashboardSetupAssignmentChanged);

        // setupIdLogData pairs the previous and new default setup ids, setupNameLogData
        // their names.
        cargo.AddData(AuditLogDataKey.DefaultDashboardSetup, setupIdLogData);
        cargo.AddData(AuditLogDataKey.SetupName, setupNameLogData);

        // Saved on the same transaction t that the setup lookups above used.
        _auditLogService.SaveNewLogEntry(cargo, t);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private (AuditLogCargoData setupIdLogData, AuditLogCargoData setupNameLogData) GetAuditLogCargoDataForSetupIdAndName
        (int? currentSetupId, int? previousSetupId, ITransactionHelper t)
    {
        // Three cases are derived from which ids are present. When both are null, switchingDefault is
        // also true, and the Value reads below then throw InvalidOperationException, so callers
        // must pass at least one id.
        bool clearingPreviousSetupAsDefault = !currentSetupId.HasValue && previousSetupId.HasValue;
        bool setNewSetupAsDefault = currentSetupId.HasValue && !previousSetupId.HasValue;
        // switchingDefault is true whenever both ids have values (switching from one default to
        // another), so both setups are looked up. Example: current 7, previous 3 gives ids ("3",
        // "7") and names (name of 3, name of 7).
        bool switchingDefault = !clearingPreviousSetupAsDefault && !setNewSetupAsDefault;

        bool needOldSetupInfo = clearingPreviousSetupAsDefault || switchingDefault;
        // Empty strings stand for the side that has no setup. Example: current null and previous 3
        // give ids ("3", "") and names (name of 3, ""); current 7 and previous null give ids ("",
        // "7").
        string oldSetupId = "";
        string oldSetupName = "";

        if (needOldSetupInfo)
        {
            // GetDashboardSetup returns null for an unknown id, so previousSetupId must name an
            // existing setup, or reading SetupName throws NullReferenceException; the same holds
            // for currentSetupId below.
            var setupInfo = GetDashboardSetup(previousSetupId.Value, t);
            oldSetupId = previousSetupId.Value.ToString();
            oldSetupName = setupInfo.SetupName;
        }

        bool needNewSetupInfo = setNewSetupAsDefault || switchingDefault;
        string newSetupId = "";
        string newSetupName = "";
        if (needNewSetupInfo)
        {
            var setupInfo = GetDashboardSetup(currentSetupId.Value, t);
            newSetupId = currentSetupId.Value.ToString();
            newSetupName = setupInfo.SetupName;
        }

        var setupIdLogData = new AuditLogCargoData(oldSetupId, newSetupId);
        var setupNameLogData = new AuditLogCargoData(oldSetupName, newSetupName);
        return (setupIdLogData, setupNameLogData);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ValidateDashboardSetupCanBeMadeDefault(DashboardSetup setup)
    {
        // Both null and empty LimitedToUser pass and may become the default; any other value is
        // refused with CantSetLimitedSetupAsDefault.
        if (!string.IsNullOrEmpty(setup.LimitedToUser))
        {
            throw new ValidationException("Cant set a limited setup as the default")
            {
                ErrorCode = DashboardValidationCodes.CantSetLimitedSetupAsDefault
            };
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ValidateUserId()
    {
        // Only null and empty are rejected; a UserId of whitespace only passes this check.
        if (string.IsNullOrEmpty(UserId))
        {
            throw new ValidationException("Invalid user id")
            {
                ErrorCode = DashboardValidationCodes.InvalidUserId
            };
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ValidateSetupInUse(int setupId, ITransactionHelper t)
    {
        // Any true result from IsSetupInUse throws SetupInUse, whose message refers to deleting
        // the setup.
        if (_dashboardSqlDb.IsSetupInUse(setupId, t))
        {
            throw new ValidationException("Cant delete a setup that is in use")
            {
                ErrorCode = DashboardValidationCodes.SetupInUse
            };
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ValidateSetupId(int setupId, bool canBeNew)
    {
        // -1 is accepted only when canBeNew is true. Examples: (-1, true) returns; (-1, false) and
        // (-5, true) throw InvalidSetupId; 0 and any positive id pass without a database check.
        if (setupId == -1 && canBeNew)
        {
            // New object;
            return;
        }

        if (setupId < 0)
        {
            throw new ValidationException("Invalid setup id")
            {
                ErrorCode = DashboardValidationCodes.InvalidSetupId
            };
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ValidateDashboardSetup(DashboardSetup setup, ITransactionHelper t)
    {
        // Make sure a user cant override settings for a user
        if (setup == null)
        {
            throw new ValidationException("Setup does not exist")
            {
                ErrorCode = DashboardValidationCodes.NoSetupExists
            };
        }

        // This ownership check runs before the rights check, so even a user with dashboard edit
        // rights cannot touch a setup limited to someone else.
        if (setup.LimitedToUser != null && setup.LimitedToUser != UserId)
        {
            throw new ValidationException("You are not allowed to edit other peoples setups")
            {
                ErrorCode = DashboardValidationCodes.CantEditOtherPeoplesSetups
            };
        }

        
        // May throw UserNotManager instead of returning false when the person is not found or
        // IsBruker is false, so this call can end validation on its own.
        if (UserHasDashboardEditRights(t))
        {
            // Allow the user to do what ever
            return;
        }

        // Reached only without edit rights. Since other users' setups were refused above, this
        // throws, when UserId is set, exactly for setups whose LimitedToUser is null.
        if (setup.LimitedToUser != UserId)
        {
            throw new ValidationException(
                "You can only save setups for yourself since you dont have the menu access right to edit all dashboard setups")
            {
                ErrorCode = DashboardValidationCodes.NoAccessToCreateOrChangeExistingSetups
            };
        }
    }

    /// <summary>
    /// Check if the user can edit all dashboards ie has menu access set for 
    /// ejiendom/dashboard , TilgangsRettigheter.Dashboard (10058)
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool UserHasDashboardEditRights(ITransactionHelper t)
    {
        // Fresh MenuService and PersonService instances are created on every call, and the person
        // lookup runs on the caller's transaction t.
        var menuService = new MenuService();

        var personService = new PersonService();
        PersonCargoNew userCargo = null;
        // An InvalidUserIdException from the lookup is swallowed, so an unknown id ends in the
        // same UserNotManager error as a person whose IsBruker is false.
        try
        {
            userCargo = personService.GetPersonNew(UserId, t);
        }
        catch (InvalidUserIdException)
        {
        }

        if (userCargo == null || !userCargo.IsBruker)
        {
            throw new ValidationException("Only managers can use the dashboard")
            {
                ErrorCode = DashboardValidationCodes.UserNotManager
            };
        }

        // Edit rights exist when TilgangsRettigheter.Dashboard is among the AvailableFunctions of
        // the user's accessible menu items.
        return menuService.ListAccessibleMenuItems(userCargo, long.MinValue, t).
            AvailableFunctions.Contains(TilgangsRettigheter.Dashboard);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ValidateWidgetCustomSettings(IEnumerable<WidgetCustomSettings> settingsForWidget)
    {
        // Settings are grouped by DataId, so duplicates count only within one DataId. Example:
        // values "a" and "a" under DataId 5 throw, while "a" under DataId 5 and "a" under DataId 6
        // pass.
        foreach (var settingGroup in settingsForWidget.GroupBy(x => x.DataId))
        {
            foreach (var setting in settingGroup)
            {
                // Null or empty values are refused before the duplicate test, so the first bad
                // setting in enumeration order decides which error is thrown.
                if (string.IsNullOrEmpty(setting.Value))
                {
                    throw new ValidationException("Custom widget setting value invalid")
                    {
                        ErrorCode = "Widget settings are invalid"
                    };
                }

                // Each setting is compared with the other entries of its group; the x != setting
                // test keeps it from matching itself.
                bool anyHasSameValue = settingGroup.Any(x => x != setting && x.Value == setting.Value);
                if (anyHasSameValue)
                {
                    throw new ValidationException("Setting value cant be a duplicate for the same dataId")
                    {
                        ErrorCode = "Widget custom settings cant have duplicates for the same keys and same dataIds"
                    };
                }
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ValidateDashboardSetup(DashboardSetup setup, bool canBeNew, ITransactionHelper t)
    {
        if (setup == null)
        {
            throw new ValidationException("No setup provided")
            {
                ErrorCode = DashboardValidationCodes.NoSetupExists
            };
        }

        // Checks run in the order id, name, widgets; a setup whose Widgets is null or empty skips
        // widget validation entirely.
        ValidateSetupId(setup.SetupId, canBeNew);
        ValidateSetupName(setup, t);
        if (!setup.Widgets.IsNullOrEmpty())
        {
            ValidateWidgets(setup.Widgets);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ValidateSetupName(DashboardSetup setup, ITransactionHelper t)
    {
        // Names are compared trimmed and lower-cased, so a name of whitespace only fails the
        // length rule and "Sales " collides with an existing "sales". Length is measured after
        // trimming: 80 characters pass, 81 fail.
        string trimmedName = setup.SetupName?.Trim().ToLowerInvariant();

        if (string.IsNullOrEmpty(trimmedName) || trimmedName.Length > 80)
        {
            throw new ValidationException("Setup name length must be between 1 and 80")
            {
                ErrorCode = DashboardValidationCodes.InvalidName
            };
        }

        // The setup's own row is excluded by SetupId, so re-saving an unchanged name passes;
        // stored names are normalised the same way before comparing.
        bool setupHasSameNameAsOtherInAvailableSetups =
            ListDashboardSetupsForUser(t).Where(x => x.SetupId != setup.SetupId).
                Any(x => x.SetupName?.Trim().ToLowerInvariant() == trimmedName);
        if (setupHasSameNameAsOtherInAvailableSetups)
        {
            throw new ValidationException("Setup name must be unique to global setups and users own setups")
            {
                ErrorCode = DashboardValidationCodes.SetupNameInUse
            };
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ValidateWidgets(List<WidgetCargo> widgets)
    {
        foreach (var widget in widgets)
        {
            // Each widget's Validate receives the whole list, not just the widget itself.
            widget.Validate(widgets);
            if (widget.CustomSettings != null)
            {
                ValidateWidgetCustomSettings(widget.CustomSettings);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void SaveWidgets(int setupId, List<WidgetCargo> widgets, DashboardSetup originalSetup,
        ITransactionHelper t)
    {
        // The WidgetManager is used only to save custom settings below.
        var manager = new WidgetManager(_identity, null);

        // A null list means the setup keeps no widgets, so every widget of originalSetup is
        // deleted. Deletion runs first, and the ids it returns are excluded when picking widgets
        // to update.
        widgets = widgets ?? new List<WidgetCargo>();

        // Make sure we get all the db ids for deleted widgets. 
        var deletedIds = DeleteOldWidgetsWithSettings(widgets, originalSetup, t);

        // Kept widgets are rewritten in place: the row is updated, and their custom settings and
        // settings are deleted and then saved again from the incoming cargo, so settings missing
        // from the request disappear.
        var existingWidgets = widgets.Where(x => !x.IsNew && !deletedIds.Contains(x.Id)).ToList();
        if (existingWidgets.Count > 0)
        {
            // Update the ones that already exists
            existingWidgets.ForEach(widget => _widgetSqlDb.UpdateWidget(widget, t));

            // And remove their settings
            var existingIds = existingWidgets.Select(x => x.Id).ToList();
            _widgetSqlDb.DeleteWidgetCustomSettings(existingIds, t);
            _widgetSqlDb.DeleteWidgetSettings(existingIds, t);

            // And save real widget settings
            _widgetSqlDb.SaveWidgetSettings(existingWidgets, t);

            // And save their custom settings
            var customSettingsForExisting = existingWidgets.SelectMany(x => x.CustomSettings ?? Enumerable.Empty<WidgetCustomSettings>()).ToList();
            if (customSettingsForExisting.Count > 0)
            {
                manager.SaveWidgetCustomSettings(customSettingsForExisting, t);
            }
        }

        var newWidgetList = widgets.Where(x => x.IsNew).ToList();

        if (newWidgetList.Count > 0)
        {
            // New widget rows are written for setupId before their settings and custom settings
            // are saved.
            _widgetSqlDb.SaveWidgetsForSetup(setupId, newWidgetList, t);

            // Save the real widget settings
            _widgetSqlDb.SaveWidgetSettings(newWidgetList, t);

            // And save their custom settings
            var customSettingsForNew = newWidgetList.SelectMany(x => x.CustomSettings ?? Enumerable.Empty<WidgetCustomSettings>()).ToList();
            if (customSettingsForNew.Count > 0)
            {
                manager.SaveWidgetCustomSettings(customSettingsForNew, t);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private List<int> DeleteOldWidgetsWithSettings(List<WidgetCargo> widgets, DashboardSetup originalSetup, ITransactionHelper t)
    {
        // Loop original widgets,
        if (originalSetup == null)
        {
            // A null originalSetup means there is nothing to compare against, so nothing is
            // deleted.
            return new List<int>();
        }

        // A stored widget is deleted when no incoming widget has its Id. Example: stored ids 1, 2,
        // 3 and incoming ids 2 and 3 plus a new widget whose Id is not 1 give [1].
        // originalSetup.Widgets must be non-null; GetDashboardSetup loads it for existing setups.
        var deletedIds = originalSetup.Widgets.Where(x => widgets.All(y => y.Id != x.Id)).Select(x => x.Id).ToList();
        if (deletedIds.Count == 0)
        {
            return deletedIds;
        }

        // Custom settings go first, then settings, then the widget rows, the same order that
        // SaveWidgets and DeleteWidgetsAndSettingsForSetup use.
        _widgetSqlDb.DeleteWidgetCustomSettings(deletedIds, t);
        _widgetSqlDb.DeleteWidgetSettings(deletedIds, t);
        _widgetSqlDb.DeleteWidgetsById(deletedIds, t);
        return deletedIds;
    }

    /// <summary>
    /// Works by setupId rather than by widget ids, removing every widget of the setup in the same
    /// order: custom settings, then settings, then widgets.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void DeleteWidgetsAndSettingsForSetup(int setupId, ITransactionHelper t)
    {
        // Delete the setup's widgets and their settings
        _widgetSqlDb.DeleteWidgetCustomSettingsForSetup(setupId, t);
        _widgetSqlDb.DeleteWidgetSettingsForSetup(setupId, t);
        _widgetSqlDb.DeleteWidgetsForSetup(setupId, t);
    }
}
