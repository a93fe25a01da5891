/*
 * Reads dashboard setups for the current user and runs the checks used when a setup is saved. Each
 * public read method opens its own transaction and hands it to an internal overload, so callers
 * that already hold a transaction can reuse it. Which setups are visible depends on User_id: a
 * single setup is returned only if the user owns it or it belongs to everyone, and the user's list
 * is extended with the setups for everyone. The save helpers write an audit log entry when the
 * user's default dashboard changes. The validation methods throw DashboardValidationException with
 * a specific error code when an id, an owner, an edit right or a widget setting fails its check.
 */
using System.Collections.Generic;
using DataAccess;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.DataAccess.Dashboard;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using wtLicenseManager;

namespace Calmeria.Service.Dashboard
{
    using Cargo;
    public partial class DashboardService : AbstractService
    {
        #region GetDashboardSetup

        public DashboardSetup GetDashboardSetup(int setupId)
        {
            // The transaction is disposed when the using block ends, after the inner call has
            // produced its result.
            using (var t = NewTransactionHelper())
            {
                return GetDashboardSetup(setupId, t);
            }
        }

        internal DashboardSetup GetDashboardSetup(int setupId, ITransactionHelper transaction)
        {
            DashboardSetup setup = DashboardDA.GetDashboardSetup(setupId, transaction);

            // A null setup makes the left side null, and null == false is false, so null is
            // returned unchanged. A setup owned by another user and not meant for everyone is also
            // turned into null, so callers cannot tell a missing setup from a hidden one.
            if (setup?.IsSetupOfUser(User_id) == false && !setup.IsEveryonesSetup())
            {
                setup = null;
            }

            return setup;
        }

        #endregion GetDashboardSetup

        #region ListDashboardSetupsUsableByEveryone

        public List<DashboardSetupSelectable> ListDashboardSetupsUsableByEveryone()
        {
            using (var t = NewTransactionHelper())
            {
                return ListDashboardSetupsUsableByEveryone(t);
            }
        }

        internal List<DashboardSetupSelectable> ListDashboardSetupsUsableByEveryone(ITransactionHelper transaction)
        {
            return DashboardDA.ListDashboardSetupsUsableByEveryone(transaction);
        }

        #endregion ListDashboardSetupsUsableByEveryone

        #region ListDashboardSetupsForUser

        public List<DashboardSetupSelectable> ListDashboardSetupsForUser()
        {
            using (var transaction = NewTransactionHelper())
            {
                return ListDashboardSetupsForUser(transaction);
            }
        }

        internal List<DashboardSetupSelectable> ListDashboardSetupsForUser(ITransactionHelper transaction)
        {
            // The list from the data layer is extended in place; setups for everyone are appended
            // after the user's own.
            var setups = DashboardDA.ListDashboardSetupsForUser(User_id, transaction);

            foreach (var setup in ListDashboardSetupsUsableByEveryone(transaction))
            {
                var widgetNames = setup.WidgetList;

                // Each setup for everyone is rebuilt from its id, name, template, widget list and
                // icon code, with Settings.Default.WebServiceId as the fourth argument.
                setups.Add(new DashboardSetupSelectable(setup.Id, setup.Name, setup.TemplateName,
                    Settings.Default.WebServiceId, widgetNames, setup.IconCode));
            }

            return setups;
        }

        #endregion ListDashboardSetupsForUser

        #region SaveDashboardSetup

        private void SaveAuditLogInfoAboutUsersDashboardSetupChange(int? currentSetup, int? previousSetupId, ITransactionHelper t)
        {
            // Nullable comparison: null to null and 5 to 5 write nothing, while null to 5 or 5 to
            // 8 is logged.
            if (currentSetup == previousSetupId) return;

            var (currentSetupAuditLogData, previousSetupAuditLogData) = GetAuditLogCargoDataForSetupIdAndName(currentSetup, previousSetupId, t);

            // The user has either had a dashboard set or they've changed from a dashboard to another
            new AuditLogController().SaveAuditLogInfoAboutUsersSettingChange(
                t,
                previousSetupAuditLogData,
                currentSetupAuditLogData,
                AuditLogRelevance.LOW);
        }

        private (AuditLogCargoData Current, AuditLogCargoData Previous)
            GetAuditLogCargoDataForSetupIdAndName(int? currentSetupId, int? previousSetupId, ITransactionHelper t)
        {
            // The same own-plus-everyone combination as ListDashboardSetupsForUser is built
            // directly from the data layer; only the names are used here.
            List<DashboardSetupSelectable> setupList = DashboardDA.ListDashboardSetupsForUser(User_id, t);
            List<DashboardSetupSelectable> everyonesSetups = DashboardDA.ListDashboardSetupsUsableByEveryone(t);
            setupList.AddRange(everyonesSetups);

            DashboardSetupSelectable currentSetup = setupList.GetForId(currentSetupId);
            DashboardSetupSelectable previousSetup = setupList.GetForId(previousSetupId);

            var currentSetupAuditLogData = SettingType.MyDefaultDashboard.ToCargoData(currentSetup?.Name); // On first selection, setup could be null.
            // A missing previous setup is logged as "None". For example, a first choice of setup 7
            // named "Sales" logs "None" as previous and "Sales" as current.
            var previousSetupAuditLogData = SettingType.MyDefaultDashboard.ToCargoData(previousSetup?.Name ?? "None");

            return (currentSetupAuditLogData, previousSetupAuditLogData);
        }

        /// <summary>
        /// Db setting for DashboardSetup is not tied to user, so there should only be one for the whole system. Must validate this at saving.
        /// </summary>
        private void ValidateDashboardSetupCanBeMadeDefault(DashboardSetup setup)
        {
            // The callback receives the affected users and adds each one to FaultingValues before
            // throwing, so the error names all users who must consent.
            this.TakeActionIfDefaultDashboardSetupWillAffectOtherUsers(setup.Id, (otherUsers) =>
            {
                var err = new DashboardValidationException(DashboardValidationError.OTHER_MODERATOR_USERS_MUST_CONSENT_TO_DEFAULTING, setup);

                foreach (var user in otherUsers) { err.FaultingValues.Add(user); }

                throw err;
            });
        }

        #region Validation

        private void ValidateUserId() => DashboardRuleValidation.ValidateUserId(User_id);

        private void ValidateSetupNotInUse(int setupId, ITransactionHelper t)
        {
            // The using declaration disposes the controller when the method returns or throws.
            using var user = new UserController();

            if (user.DashboardSetupIsInCurrentUse(setupId, t))
            {
                throw new DashboardValidationException(
                    DashboardValidationError.SETUP_IN_USE,
                    setupId);
            }
        }

        /// <summary>
        /// Check that the id of a new or existing setup is valid.
        /// </summary>
        private void ValidateSetupId(int setupId, bool canBeNew)
        {
            // New setups must have an id of zero or less and existing ones a positive id. With
            // canBeNew true and id 12, ID_TRYING_TO_EDIT_BUT_NOT_UPDATE is thrown; with canBeNew
            // false and id 0, SETUP_IDS_NOT_EQUAL is thrown.
            if (canBeNew && setupId > 0)
            {
                throw new DashboardValidationException(
                    DashboardValidationError.ID_TRYING_TO_EDIT_BUT_NOT_UPDATE,
                    setupId);
            }

            if (!canBeNew && setupId <= 0)
            {
                throw new DashboardValidationException(
                    DashboardValidationError.SETUP_IDS_NOT_EQUAL,
                    setupId);
            }
        }

        private void ValidateUserAllowedToEditSetup(DashboardSetup setup, ITransactionHelper t)
        {
            var bothUserAndHeModifyTheirOwnSetup = setup.OwnerUserId == AuthorizedUserId(true);
            var oneOfTheUsersIsAnAdmin = UserHasDashboardEditRights(t);

            // Either condition is enough: the setup owner matching AuthorizedUserId(true), or edit
            // rights from UserHasDashboardEditRights.
            if (!(bothUserAndHeModifyTheirOwnSetup || oneOfTheUsersIsAnAdmin))
            {
                throw new DashboardValidationException(DashboardValidationError.USER_DOESNT_HAVE_RIGHTS_TO_MODIFY_USERS_SETTING, setup);
            }
        }

        private bool UserHasDashboardEditRights(ITransactionHelper t)
        {
            var user = UserController.GetForUserCategoryId(User_id, t);
            // A User_id of 1 or lower always gets rights, whatever the lookup returned. Above 1, a
            // found user with HasAuthorisationToEditDashboard is required, so a failed lookup
            // means no rights.
            if (User_id > 1)
            {
                return user != null && user.HasAuthorisationToEditDashboard;
            }
            else
            {
                return true;
            }
        }

        private static void ValidateWidgetCustomSettings(IEnumerable<WidgetCustomSettings> settingsForWidget)
        {
            foreach (var widgetCustomSettings in settingsForWidget)
            {
                // A null SettingsType is reported before a null Settings, and the first failing
                // item stops the loop.
                if (widgetCustomSettings.SettingsType == null)
                {
                    throw new DashboardValidationException(
                        DashboardValidationError.SETTINGS_TYPE_NULL,
                        widgetCustomSettings);
                }
                else if (widgetCustomSettings.Settings == null)
                {
                    throw new DashboardValidationException(
                        DashboardValidationError.SETTINGS_NULL,
                        widgetCustomSettings);
                }

                // Once its null checks pass, each item is also checked by Validate, called on the
                // whole sequence.
                settingsForWidget.Validate(widgetCustomSettings);
            }
        }
        #endregion Validation

        #endregion SaveDashboardSetup
    }
}
