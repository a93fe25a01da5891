/*
 * Flattens a manager's setup with relations into a flat audit model in one pass. FromManagerSetup
 * reads most plain settings from the setup without relations, and the code lists and notification
 * flags from the outer setup object. The notification flags declared here are not stored settings:
 * each one is derived from whether a notification of a given type is enabled.
 */
using System.Linq;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// The general setup fields filled by FromManagerSetup, such as name, id, language code and the
    /// code-list strings, are not declared here and come from the base class.
    /// </summary>
    public class ManagerSetupAuditable : ApplicationSetupWithRelationsAuditable
    {
        public bool AccessToAllEmployeesInStatus { get; set; }
        public bool IncludeManagerFunctionality { get; set; }
        public bool EmailNotificationOnSaveAbsence { get; set; }
        public bool ShowAbsenceWarningNotifications { get; set; }
        /// <summary>
        /// This flag and the ones below it are set from setupCargo.Notifications, not from the
        /// setup's own properties.
        /// </summary>
        public bool ShowCategoryWarningNotifications { get; set; }
        public bool ShowBirthdayNotifications { get; set; }
        public bool ShowApprovalDeadlineNotifications { get; set; }
        public bool SendApprovalDeadlineEmails { get; set; }
        public bool ShowAbsencePlanNotifications { get; set; }
        public bool SendWeaWarningEmail { get; set; }

        /// <summary>
        /// Builds an audit snapshot from a manager's setup. Code lists are turned into strings so
        /// they can be compared between snapshots.
        /// </summary>
        public static ManagerSetupAuditable FromManagerSetup(ApplikasjonOppsettMedRelasjonerCargo setupCargo)
        {
            // The inner setup is read on every assignment below, so if
            // ApplikasjonOppsettCargoUtenRelasjoner is null, a NullReferenceException is thrown
            // before any model is built.
            var managerSetupCargo = setupCargo.ApplikasjonOppsettCargoUtenRelasjoner;
            // Each notification flag looks up the first entry of its type, so if several entries
            // share a type, only the first counts. If no entry has that type, the ?. gives null
            // and ?? turns it into false, so a setup without a Birthday entry gets
            // ShowBirthdayNotifications = false. Overtime and absence codes use ToSortedString,
            // while registration types and extras use plain ToString.
            var model = new ManagerSetupAuditable
            {
                Navn = managerSetupCargo.Navn,
                SetupId = managerSetupCargo.OppsettId,
                Spraakkode = managerSetupCargo.Spraakkode,
                KanBrukesAvAndre = managerSetupCargo.KanBrukesAvAndre,
                OvertimeCodes = setupCargo.OTKodeliste.ToSortedString(),
                AbsenceCodes = setupCargo.FravaerKodeListe.ToSortedString(),
                RegistrationTypesInMaintenance = setupCargo.StemplingTypeListe.ToString(),
                CodeSetExtras = setupCargo.VariableTilleggListe.ToString(),
                AccessToEmployeeStatuses = managerSetupCargo.AccessToEmployeeStatuses,
                AllowEditCalculationScheme = managerSetupCargo.AllowEditCalculationScheme,
                AccessToRegistrationExtras = managerSetupCargo.BrukerTillegg,
                WorkdaysMustHaveRegistrations = managerSetupCargo.MaaHaStemplingFoerGodkjenning,
                MandatoryCorrectionComment = managerSetupCargo.MandatoryCorrectionComment,
                MinWinTidForVisuallyImpaired = managerSetupCargo.MinWinTidForVisuallyImpaired,
                ShowJobResultsInMinWinTid = managerSetupCargo.ShowJobResultsInMinWinTid,
                ShowCostCenterResultsInMinWinTid = managerSetupCargo.ShowKstedResultsInMinWinTid,
                TwoFactorAuthRequired = managerSetupCargo.TwoFactorAuthRequired,
                ApprovalAccess = managerSetupCargo.TilgangTilGodkjenning,
                AccessToEditOwnRegistrations = managerSetupCargo.TilgangTilKorrigering,
                AccessToAllEmployeesInStatus = managerSetupCargo.AccessToAllEmployeesInStatus,
                IncludeManagerFunctionality = managerSetupCargo.IncludeManagerFunctionality,
                EmailNotificationOnSaveAbsence = managerSetupCargo.EmailNotificationOnSaveAbsence,
                ShowAbsenceWarningNotifications = setupCargo.Notifications.FirstOrDefault(x => x.NotificationType == (short)NotificationTypeEnum.AbsenceWarning)?.Enabled ?? false,
                ShowCategoryWarningNotifications = setupCargo.Notifications.FirstOrDefault(x => x.NotificationType == (short)NotificationTypeEnum.CategoryWarning)?.Enabled ?? false,
                ShowBirthdayNotifications = setupCargo.Notifications.FirstOrDefault(x => x.NotificationType == (short)NotificationTypeEnum.Birthday)?.Enabled ?? false,
                ShowApprovalDeadlineNotifications = setupCargo.Notifications.FirstOrDefault(x => x.NotificationType == (short)NotificationTypeEnum.ManagerDeadlineNotifReminder)?.Enabled ?? false,
                SendApprovalDeadlineEmails = setupCargo.Notifications.FirstOrDefault(x => x.NotificationType == (short)NotificationTypeEnum.ManagerDeadlineEmailReminder)?.Enabled ?? false,
                ShowAbsencePlanNotifications = setupCargo.Notifications.FirstOrDefault(x => x.NotificationType == (short)NotificationTypeEnum.RequestedPlannedAbsence)?.Enabled ?? false,
                SendWeaWarningEmail = setupCargo.Notifications.FirstOrDefault(x => x.NotificationType == (short)NotificationTypeEnum.AMLSMSWarning)?.Enabled ?? false,
            };

            return model;
        }
    }
}
