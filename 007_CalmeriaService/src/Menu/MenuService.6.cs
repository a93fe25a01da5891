using Calmeria.Cargo;
using Calmeria.Cargo.Menu;
using Calmeria.Resources;
using System.Collections.Generic;

namespace Calmeria.Service.Menu;

public partial class MenuService : AbstractService {
    /// <summary>
    /// Builds the organisation setup section: one parent entry with its child pages. Each entry
    /// pairs a menu enum value with its display text resource, and children appear in the order
    /// listed here.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForOrganization() {
        return new() {
            new(WebHovedMenyEnum.GroupOrganisation, WinTid.FirmaFormOrganisasjon, MenuNodeType.Parent, new() {
                new(WebHovedMenyEnum.Firm,
                    WinTid.Firma,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.Department,
                    WinTid.PersonaliaAvdeling,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.WageGroup,
                    WinTid.Lonsgruppe,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.PositionType,
                    WinTid.StillingsType,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.Groups,
                    WinTid.Groups,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.Locations,
                    WinTid.Locations,
                    MenuNodeType.Child
                ),
            }),
        };
    }

    /// <summary>
    /// Builds the manager follow-up section. A new list is created on every call, so callers can
    /// change what they get back without touching later results.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForFollowUp() {
        return new() {
            new(WebHovedMenyEnum.GroupFollowUp, WinTid.WinTid_Leder_Oppfolging, MenuNodeType.Parent, new() {
                new(WebHovedMenyEnum.DailyFollowUp,
                    WinTid.DagOversikt,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.SickLeaveFollowUp,
                    WinTid.Mobil_Meny_SickLeaveFollowUp,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.RequestedPlannedAbsence,
                    WinTid.RequestedPlannedAbsence,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.CategoryAndAbsenceWarnings,
                    WinTid.Wintid_General_CategoryAndAbsenceWarnings,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.StatusOverview,
                    WinTid.StatusOverview,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.AMLOverview,
                    WinTid.AMLOverview,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.AuditLog,
                    WinTid.AuditLog,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.VacationTransferRequests,
                    WinTid.VacationTransferRequests,
                    MenuNodeType.Child
                ),
            }),
        };
    }

    /// <summary>
    /// Builds the working-hour rules section. Its children are always the same, with no access
    /// check, so every caller gets all twelve entries in this order.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForWorkingHourRegulations() {
        return new() {
            new(WebHovedMenyEnum.GroupWorkingHoursRegulations, WinTid.Arbeidstidregler, MenuNodeType.Parent, new() {
                new(WebHovedMenyEnum.RoundingRules,
                    WinTid.Avrunding,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.MinMaxOvertimeLimit,
                    WinTid.MinMaxOvertimeRules,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.BreakRules,
                    WinTid.BreakRules,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.Extras,
                    WinTid.WinTid_Generell_Tillegg,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.OvertimeRule,
                    WinTid.OvertimeRule,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.CalculationScheme,
                    WinTid.WinTid_Generell_Beregningsskjema,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.HolidayProfiles,
                    WinTid.Helligdagsprofiler,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.Calendar,
                    WinTid.Wintid_Calender,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.GeneratePeriods,
                    WinTid.FunctionName_GeneratePeriods_MenuTranslation,
                    MenuNodeType.Child
                ),
                new(
                    WebHovedMenyEnum.BalanceRoundingOff,
                    WinTid.FunctionName_BalanceRoundingOff_MenuTranslation,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.ShiftPlan,
                    WinTid.Mobil_Meny_ShiftPlan,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.ShiftPlanAssignments,
                    WinTid.Mobil_Meny_ShiftPlanAssignment,
                    MenuNodeType.Child
                ),
            }),
        };
    }

    /// <summary>
    /// Builds the code register section. The last three children differ only in layout from the
    /// rest, and all of them are plain child nodes under one parent.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForRegisterOfCodes() {
        return new() {
            new(WebHovedMenyEnum.GroupRegisterCodes, WinTid.Koderegistre, MenuNodeType.Parent, new() {
                new(WebHovedMenyEnum.AbsenceCode,
                    WinTid.AbsenceCodes,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.OvertimeCode,
                    WinTid.OvertimeCodes,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.AttendanceCode,
                    WinTid.AttendanceCodes,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.ExtrasCode,
                    WinTid.Extras,
                    MenuNodeType.Child
                ),
                new(WebHovedMenyEnum.CategoryCode, WinTid.WinTid_Generell_Kategorier, MenuNodeType.Child),
                new(WebHovedMenyEnum.WageType, WinTid.Wintid_Wagetype, MenuNodeType.Child),
                new(WebHovedMenyEnum.CountryCodes, WinTid.CountryCodes, MenuNodeType.Child),
            }),
        };
    }

    /// <summary>
    /// Builds the activity and production section as a single parent whose child list depends on
    /// the caller. Children is filled in steps rather than in one initializer because one entry is
    /// optional; with accessToProjectApproval false the parent ends up with ten children, with true
    /// it has eleven.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForActivityProduction(bool accessToProjectApproval) {
        var parent = new MenuBuildItem(WebHovedMenyEnum.GroupActivityProduction, WinTid.ActivityProduction, MenuNodeType.Parent, new() {
            new(WebHovedMenyEnum.JobMaintenance,
                WinTid.JobMaintenance,
                MenuNodeType.Child
            ),
            new(WebHovedMenyEnum.ActivityAllocation,
                WinTid.Menu_ActivityAllocation,
                MenuNodeType.Child
            ),
            new(WebHovedMenyEnum.ProductionFollowUp,
                WinTid.Produksjonsoppfolging,
                MenuNodeType.Child
            ),
            new(WebHovedMenyEnum.ProductionDefinition,
                WinTid.Wintid_ProductionDefinition,
                MenuNodeType.Child
            ),
            new(WebHovedMenyEnum.DeleteJob,
                WinTid.Wintid_DeleteJobs,
                MenuNodeType.Child
            ),
            new(WebHovedMenyEnum.MoveJob,
                WinTid.Wintid_MoveJobs,
                MenuNodeType.Child
            ),
            new(WebHovedMenyEnum.ProjectAllocationsMaintenance,
                WinTid.ProjectAllocationsMaintenance,
                MenuNodeType.Child
            ),
            new(WebHovedMenyEnum.ActivityStatistics,
                WinTid.WinTid_Prosjekt_Fordelingsstatistikk,
                MenuNodeType.Child
            ),
        });
        // The project-approval child is added only when the caller grants access, so users without
        // it never see the entry. It goes in after the eight fixed children, so the order of the
        // Add calls sets where it sits in the menu.
        if (accessToProjectApproval) {
            parent.Children.Add(new(WebHovedMenyEnum.ProjectApproval,
                WinTid.ProjectApproval,
                MenuNodeType.Child
            ));
        }
        // The two team entries are appended after the conditional one, so they always come last,
        // and their positions shift by one depending on whether project approval is present.
        parent.Children.Add(new(WebHovedMenyEnum.TeamConnectionSetups,
            WinTid.TeamKnytningSkiftOppsett,
            MenuNodeType.Child
        ));
        parent.Children.Add(new(WebHovedMenyEnum.TeamConnection,
            WinTid.TeamConnection,
            MenuNodeType.Child
        ));
        // The section is still wrapped in a list, like the other builders, so callers can treat
        // every section the same way even though each returns exactly one parent.
        return new() {
            parent,
        };
    }
}
