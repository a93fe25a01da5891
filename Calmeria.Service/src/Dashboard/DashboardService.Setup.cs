/*
 * Saves, deletes and chooses dashboard setups for the service's user. Each public method passes a
 * null transaction to a private overload, which runs all of its steps through
 * DataHelper.TransactionWrapper, so the validations, writes and audit entry share one transaction.
 * Saving and deleting write an audit entry that compares the new setup with the one stored before.
 */
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Service.Dashboard.Widgets;

namespace Calmeria.Service.Dashboard
{
    /// <summary>
    /// Saving, deleting and choosing a dashboard setup.
    /// </summary>
    public partial class DashboardService : AbstractService
    {
        public bool IsAbsenceStatisticsSetupUsedByWidgets(int setupId)
        {
            return IsAbsenceStatisticsSetupUsedByWidgets(setupId, null);
        }

        private bool IsAbsenceStatisticsSetupUsedByWidgets(int setupId, ITransactionHelper transaction)
        {
            // The data id is passed so the data layer looks up the setup id under the same
            // key the absence-statistics widget stores it as.
            return DataHelper.TransactionWrapper(transaction, t =>
                        _dashboardSqlDb.IsAbsenceStatisticsSetupUsedByWidgets(setupId, WidgetDataKeys.DataKeySetupId, t));
        }

        public void DeleteDashboardSetup(int setupId)
        {
            DeleteDashboardSetup(setupId, null);
        }

        private void DeleteDashboardSetup(int setupId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction,
                t =>
                {
                    // The in-use check comes before anything is removed, so a setup still in use
                    // is refused with its application-setup usages, widgets and row untouched.
                    ValidateSetupId(setupId, false);
                    var setup = GetDashboardSetup(setupId, t);
                    ValidateDashboardSetup(setup, t);
                    ValidateSetupInUse(setupId, t);
                    var oppsettService = new OppsettService();
                    oppsettService.RemoveUsagesOfDashboardSetupFromApplicationSetups(setupId, t);
                    // Widgets and their settings go before the setup row they belong to.
                    DeleteWidgetsAndSettingsForSetup(setup.SetupId, t);
                    _dashboardSqlDb.DeleteDashboardSetup(setupId, t);
                    // The new state is null and the loaded setup is the original, the reverse of
                    // SaveDashboardSetup's call, so the entry records a removal.
                    AuditPerformDashboardSetupAndWidgetChanges(null, setup, t);
                });
        }

        /// <summary>
        /// Lagrer eit dashboard-oppsett
        /// Returnerer SetupId.
        /// </summary>
        /// <param name="setup"></param>
        /// <returns></returns>
        public int SaveDashboardSetup(DashboardSetup setup)
        {
            return SaveDashboardSetup(setup, null);
        }

        private int SaveDashboardSetup(DashboardSetup setup, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                ValidateUserId();
                ValidateDashboardSetup(setup, true, t);
                ValidateDashboardSetup(setup, t);

                var isNew = setup.IsNew; // Setting SetupId later on resets this prop so we need extra reference
                // The stored setup is read before any write, so SaveWidgets and the audit compare
                // against the state before this save.
                var originalSetup = isNew ? null : GetDashboardSetup(setup.SetupId, t);

                if (setup.IsDefault)
                {
                    // Every stored setup loses its default state before this one is written.
                    ValidateDashboardSetupCanBeMadeDefault(setup);
                    _dashboardSqlDb.ResetDefaultStateOnAllSetups(t);
                }

                if (isNew)
                {
                    setup.SetupId = _dashboardSqlDb.SaveDashboardSetup(setup, t);
                }
                else
                {
                    _dashboardSqlDb.UpdateDashboardSetup(setup, t);
                }

                // This runs after the insert, so a new setup's widgets get the id just assigned.
                SaveWidgets(setup.SetupId, setup.Widgets, originalSetup, t);

                AuditPerformDashboardSetupAndWidgetChanges(setup, originalSetup, t);

                return setup.SetupId;
            });
        }

        public void SaveUsersDashboardSetupId(int? setupId)
        {
            SaveUsersDashboardSetupId(setupId, null);
        }

        private void SaveUsersDashboardSetupId(int? setupId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                ValidateUserId();
                var originalSetupId = _dashboardSqlDb.GetUsersExplicitDashboardSetup(UserId, t);
                // Equal includes both being null: clearing a choice the user never made is refused
                // as well.
                if (originalSetupId == setupId)
                    throw new ValidationException("This setup is already active for the user!")
                            { ErrorCode = DashboardValidationCodes.SetupAlreadyActiveForUser };

                // The old choice is always deleted; with a null setupId the user is left with no
                // explicit setup.
                _dashboardSqlDb.DeleteUsersDashboardSetup(UserId, t);

                if (setupId != null)
                {
                    ValidateSetupId(setupId.Value, false);
                    _dashboardSqlDb.SaveUsersDashboardSetup(setupId.Value, UserId, t);
                }

                WriteAuditLogForChangedDefaultSetup(setupId, originalSetupId, t);
            });
        }
    }
}
