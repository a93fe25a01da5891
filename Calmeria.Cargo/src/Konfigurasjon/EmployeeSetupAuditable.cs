using System.Linq;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// Contains an employee setup cargo in a form suited for Audit.
    /// </summary>
    public class EmployeeSetupAuditable : ApplicationSetupWithRelationsAuditable
    {
        /// <summary>
        /// Allow to use the solution from other locations, that is, outside WinTid terminals.
        /// </summary>
        public bool AllowInternetAccess { get; set; }

        /// <summary>
        /// Only allow use of solution (that is, editing registrations) from inside WinTid
        /// terminals.
        /// </summary>
        public bool AllowOnlyRegistrationFromInternet { get; set; }

        /// <summary>
        /// Allow exempted employee setup to edit subordinates.
        /// </summary>
        public bool CanEditChildren { get; set; }

        /// <summary>
        /// Allow employees to enter self-defined info (GENERALREGDATA)?
        /// </summary>
        public bool CanEnterSelfDefinedInformation { get; set; }

        /// <summary>
        /// Allow to know <see cref="Calmeria.Aml.AmlStatus"/> for a day.
        /// </summary>
        public bool EnableAmlStatusDisplay { get; set; }

        /// <summary>
        /// Indicate whether to only add startup time for the first work period rather
        /// than for all work periods.
        /// </summary>
        public bool StartUpTimeOnlyOnFirst { get; set; }

        /// <summary>
        /// Gangtid lagt til stemple inn tid.
        /// </summary>
        public int GangtidInn { get; set; }

        /// <summary>
        /// Gangtid trukket fra stemple ut tid.
        /// </summary>
        public int GangtidUt { get; set; }

        /// <summary>
        /// Flagg om applikasjonsoppsettet definerer at stillingsprosent er i bruk i
        /// en bemanningsapplikasjon.
        /// </summary>
        public bool IsStaffingEmployee { get; set; }

        /// <summary>
        /// String with comma-separated page IDs accessed from the menu.
        /// </summary>
        public string AvailableMinWinTidPages { get; set; }

        /// <summary>
        /// Når flagget for rapportmeny er <see cref="PageAccesses.Admin"/>,
        /// er det brukerens valgte kategori er satt her (avhengig av nummer).
        /// </summary>
        public int OverviewCategory1 { get; set; }

        /// <summary>
        /// Når flagget for rapportmeny er <see cref="PageAccesses.Admin"/>,
        /// er det brukerens valgte kategori er satt her (avhengig av nummer).
        /// </summary>
        public int OverviewCategory2 { get; set; }

        /// <summary>
        /// Når flagget for rapportmeny er <see cref="PageAccesses.Admin"/>,
        /// er det brukerens valgte kategori er satt her (avhengig av nummer).
        /// </summary>
        public int OverviewCategory3 { get; set; }

        /// <summary>
        /// Når flagget for rapportmeny er <see cref="PageAccesses.Admin"/>,
        /// er det brukerens valgte kategori er satt her (avhengig av nummer).
        /// </summary>
        public int OverviewCategory4 { get; set; }

        /// <summary>
        /// Send fravær til medarbeideres Outlook-kalender.
        /// </summary>
        public bool SendAbsencesToOutlook { get; set; }

        /// <summary>
        /// Send fravær til brukerens Outlook-kalender etter at medarbeider har godkjent brukerens fravær.
        /// </summary>
        public bool SendAbsencesToOutlookAfterManagerApproval { get; set; }

        /// <summary>
        /// Brukerens startside; 1 for liggende, 2 for stående, 0 for default (stående).
        /// </summary>
        public int StartSide { get; set; }

        /// <summary>
        /// Starttid for WinTid-terminalen (i minutter).
        /// </summary>
        public int StartUpTimeTerminal { get; set; }

        /// <summary>
        /// Innlogget brukers timeout i minutter på medarbeidernivå.
        /// </summary>
        public int SessionTimeOut { get; set; }

        /// <summary>
        /// Number of days allowed backwards to allow from MinWinTid page to edit registrations.
        /// </summary>
        public int NrOfDaysForHistoricalEditing { get; set; }

        /// <summary>
        /// Show employee deadline notifications reminder in main menu (MinWinTid).
        /// </summary>
        public bool ShowEmployeeDeadlineNotifReminder { get; set; }

        /// <summary>
        /// Send employee deadline email reminder before deadline (MinWinTid).
        /// </summary>
        public bool SendEmployeeDeadlineEmailReminder { get; set; }

        /// <summary>
        /// Send email to prompt employee when they are near the weekly working
        /// time for a week with a factor larger than 1.
        /// </summary>
        public bool SendEmployeeWeaWarningEmail { get; set; }

        /// <summary>
        /// Creates a new cargo from an existing one.
        /// </summary>
        /// <param name="setupCargo">Employee setup to convert.</param>
        /// <returns>Converted employee setup cargo.</returns>
        public static EmployeeSetupAuditable FromEmployeeSetup(
            ApplikasjonOppsettMedRelasjonerCargo setupCargo)
        {
            // The setup proper is the relation-free part; code lists and notifications are read
            // from the wrapper instead.
            ApplikasjonOppsettCargo c = setupCargo.ApplikasjonOppsettCargoUtenRelasjoner;
            // The result is a flat, string-valued form for audit, so two setups can be compared
            // field by field without walking nested lists.
            return new EmployeeSetupAuditable
            {
                SetupId = c.OppsettId,
                IsStaffingEmployee = c.IsStaffingEmployee,
                AccessToEmployeeStatuses = c.AccessToEmployeeStatuses,
                TwoFactorAuthRequired = c.TwoFactorAuthRequired,
                ApprovalAccess = c.TilgangTilGodkjenning,
                AccessToEditOwnRegistrations = c.TilgangTilKorrigering,
                AccessToRegistrationExtras = c.BrukerTillegg,
                AccessToMaintenanceExtras = c.AccessToMaintenanceExtras,
                StartSide = c.StartSide,
                StartUpTimeOnlyOnFirst = c.GangtidLeggesBarePaaInn,
                GangtidInn = c.GangtidInn,
                GangtidUt = c.GangtidUt,
                StartUpTimeTerminal = c.StartUpTimeTerminal,
                SessionTimeOut = c.SessionTimeOut,
                NrOfDaysForHistoricalEditing = c.NrOfDaysForHistoricalEditing,
                Spraakkode = c.Spraakkode,
                Navn = c.Navn,
                AvailableMinWinTidPages = string.Join(",", c.MenyListe
                                                         .Select(x => GetAvailablePageName(x.Key))
                                                         .OrderBy(x => x)),
                KanBrukesAvAndre = c.KanBrukesAvAndre,
                WorkdaysMustHaveRegistrations = c.MaaHaStemplingFoerGodkjenning,
                MinWinTidForVisuallyImpaired = c.MinWinTidForVisuallyImpaired,
                ShowJobResultsInMinWinTid = c.ShowJobResultsInMinWinTid,
                ShowCostCenterResultsInMinWinTid = c.ShowKstedResultsInMinWinTid,
                AllowInternetAccess = c.AllowInternetAccess,
                AllowOnlyRegistrationFromInternet = c.AllowOnlyRegistrationFromInternet,
                AllowEditCalculationScheme = c.AllowEditCalculationScheme,
                MandatoryCorrectionComment = c.MandatoryCorrectionComment,
                OverviewCategory1 = c.OverviewCategory1,
                OverviewCategory2 = c.OverviewCategory2,
                OverviewCategory3 = c.OverviewCategory3,
                OverviewCategory4 = c.OverviewCategory4,
                SendAbsencesToOutlook = c.SendAbsencesToOutlook,
                SendAbsencesToOutlookAfterManagerApproval = c.SendAbsencesToOutlookAfterManagerApproval,
                CanEnterSelfDefinedInformation = c.CanEnterSelfDefinedInformation,
                EnableAmlStatusDisplay = c.EnableAMLStatusDisplay,
                CanEditChildren = c.CanEditChildren,
                OvertimeCodes = setupCargo.OTKodeliste.ToSortedString(),
                AbsenceCodes = setupCargo.FravaerKodeListe.ToSortedString(),
                RegistrationTypesInMaintenance = setupCargo.StemplingTypeListe.ToString(),
                CodeSetExtras = setupCargo.VariableTilleggListe.ToString(),
                ShowEmployeeDeadlineNotifReminder = setupCargo.Notifications
                .FirstOrDefault(x => x.NotificationType == 9)
                ?.Enabled ?? false,
                SendEmployeeDeadlineEmailReminder = setupCargo.Notifications
                .FirstOrDefault(x => x.NotificationType == 10)
                ?.Enabled ?? false,
                SendEmployeeWeaWarningEmail = setupCargo.Notifications
                .FirstOrDefault(x => x.NotificationType == 7)
                ?.Enabled ?? false
            };
        }

        /// <summary>
        /// Maps a menu page ID to its localized resource name. Any ID not listed returns null; a
        /// new menu page needs a case here to show by name in audit output.
        /// </summary>
        private static string GetAvailablePageName(int pageId)
        {
            switch (pageId)
            {
                case 1:
                    return Calmeria.Resources.WinTid.MinTid_Meny_Registrering;
                case 2:
                    return Calmeria.Resources.WinTid.MinTid_Meny_Resultater;
                case 3:
                    return Calmeria.Resources.WinTid.MinTid_Meny_Vedlikehold;
                case 4:
                    return Calmeria.Resources.WinTid.MinTid_Meny_Fravaer;
                case 5:
                    return Calmeria.Resources.WinTid.MinTid_Meny_MinSide;
                case 18:
                    return Calmeria.Resources.WinTid.FunctionName_Rapporter;
                case 117:
                    return Calmeria.Resources.WinTid.OvertimeWithDescriptionReportEmployeeFunction;
                case 118:
                    return Calmeria.Resources.WinTid.ExtrasWithDescriptionReportEmployeeFunction;
                case 119:
                    return Calmeria.Resources.WinTid.AttendanceReportEmployeeFunction;
                case 28:
                    return Calmeria.Resources.WinTid.Mobil_Meny_WorkSchedule;
                case 29:
                    return Calmeria.Resources.WinTid.Mobil_Meny_YearlyAbsenceOverview;
                case 34:
                    return Calmeria.Resources.WinTid.WinTid_PublicAbsenceOverview;
                case 100:
                    return Calmeria.Resources.WinTid.WinTid_Mobil_AbsenceOverviewViewAll;
                case 11:
                    return Calmeria.Resources.WinTid.Menu_ActivityAllocation;
                case 41:
                    return Calmeria.Resources.WinTid.WinTid_Prosjekt_Fordelingsstatistikk;
                default:
                    return null;
            }
        }
    }
}
