/*
 * Defines the fixed menu trees for several manager sections of MenuService, each as a list holding
 * one first-level parent MenuBuildItem whose children are second-level items. Each item pairs a
 * WebHovedMenyEnum value with a WinTid resource text and a node type. The order in which children
 * are written is the order in their list. Every method builds fresh objects on each call, so a
 * caller that changes a returned list does not affect later calls. Only the activity and
 * production section takes input: a flag decides whether a project approval item is added among
 * its children.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Menu;
using Calmeria.Resources;
using System.Collections.Generic;

namespace Calmeria.Service.Menu;

public partial class MenuService : AbstractService {
    /// <summary>
    /// Returns the organization section: a single GroupOrganisation parent with six children, from
    /// Firm through Locations. It takes no arguments and has no conditions, so its shape is the
    /// same on every call.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForOrganization() {
        return new() {
            new(WebHovedMenyEnum.GroupOrganisation, WinTid.FirmaFormOrganisasjon, MenuNodeType.FirstLevelParent, new() {
                new(WebHovedMenyEnum.Firm,
                    WinTid.Firma,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.Department,
                    WinTid.PersonaliaAvdeling,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.WageGroup,
                    WinTid.Lonsgruppe,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.PositionType,
                    WinTid.StillingsType,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.Groups,
                    WinTid.Groups,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.Locations,
                    WinTid.Locations,
                    MenuNodeType.SecondLevelChild
                ),
            }),
        };
    }

    /// <summary>
    /// Returns the follow-up section: a single GroupFollowUp parent with eight children, from
    /// DailyFollowUp to VacationTransferRequests. The parent's text comes from
    /// WinTid_Leder_Oppfolging, and every child uses the three-argument form, passing no list of
    /// its own.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForFollowUp() {
        return new() {
            new(WebHovedMenyEnum.GroupFollowUp, WinTid.WinTid_Leder_Oppfolging, MenuNodeType.FirstLevelParent, new() {
                new(WebHovedMenyEnum.DailyFollowUp,
                    WinTid.DagOversikt,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.SickLeaveFollowUp,
                    WinTid.Mobil_Meny_SickLeaveFollowUp,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.RequestedPlannedAbsence,
                    WinTid.RequestedPlannedAbsence,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.CategoryAndAbsenceWarnings,
                    WinTid.Wintid_General_CategoryAndAbsenceWarnings,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.StatusOverview,
                    WinTid.StatusOverview,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.AMLOverview,
                    WinTid.AMLOverview,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.AuditLog,
                    WinTid.AuditLog,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.VacationTransferRequests,
                    WinTid.VacationTransferRequests,
                    MenuNodeType.SecondLevelChild
                ),
            }),
        };
    }

    /// <summary>
    /// Returns the working hour regulations section, the largest here: one
    /// GroupWorkingHoursRegulations parent with twelve children. They run from RoundingRules to
    /// ShiftPlanAssignments, and the last two take their texts from the Mobil_Meny resource keys.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForWorkingHourRegulations() {
        return new() {
            new(WebHovedMenyEnum.GroupWorkingHoursRegulations, WinTid.Arbeidstidregler, MenuNodeType.FirstLevelParent, new() {
                new(WebHovedMenyEnum.RoundingRules,
                    WinTid.Avrunding,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.MinMaxOvertimeLimit,
                    WinTid.MinMaxOvertimeRules,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.BreakRules,
                    WinTid.BreakRules,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.Extras,
                    WinTid.WinTid_Generell_Tillegg,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.OvertimeRule,
                    WinTid.OvertimeRule,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.CalculationScheme,
                    WinTid.WinTid_Generell_Beregningsskjema,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.HolidayProfiles,
                    WinTid.Helligdagsprofiler,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.Calendar,
                    WinTid.Wintid_Calender,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.GeneratePeriods,
                    WinTid.FunctionName_GeneratePeriods_MenuTranslation,
                    MenuNodeType.SecondLevelChild
                ),
                new(
                    WebHovedMenyEnum.BalanceRoundingOff,
                    WinTid.FunctionName_BalanceRoundingOff_MenuTranslation,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.ShiftPlan,
                    WinTid.Mobil_Meny_ShiftPlan,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.ShiftPlanAssignments,
                    WinTid.Mobil_Meny_ShiftPlanAssignment,
                    MenuNodeType.SecondLevelChild
                ),
            }),
        };
    }

    /// <summary>
    /// Returns the register-of-codes section: one GroupRegisterCodes parent with seven children.
    /// The last three are written on single lines but are built the same way as the others.
    /// ExtrasCode takes its text from WinTid.Extras, while the Extras item in the working hours
    /// section uses WinTid_Generell_Tillegg.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForRegisterOfCodes() {
        return new() {
            new(WebHovedMenyEnum.GroupRegisterCodes, WinTid.Koderegistre, MenuNodeType.FirstLevelParent, new() {
                new(WebHovedMenyEnum.AbsenceCode,
                    WinTid.AbsenceCodes,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.OvertimeCode,
                    WinTid.OvertimeCodes,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.AttendanceCode,
                    WinTid.AttendanceCodes,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.ExtrasCode,
                    WinTid.Extras,
                    MenuNodeType.SecondLevelChild
                ),
                new(WebHovedMenyEnum.CategoryCode, WinTid.WinTid_Generell_Kategorier, MenuNodeType.SecondLevelChild),
                new(WebHovedMenyEnum.WageType, WinTid.Wintid_Wagetype, MenuNodeType.SecondLevelChild),
                new(WebHovedMenyEnum.CountryCodes, WinTid.CountryCodes, MenuNodeType.SecondLevelChild),
            }),
        };
    }

    /// <summary>
    /// Builds the activity and production section in steps instead of one expression, because one
    /// child depends on accessToProjectApproval. Example: with the flag true the parent ends up
    /// with 8 + 1 + 2 = 11 children, and ProjectApproval is ninth. With the flag false there are 10
    /// children, and TeamConnectionSetups comes right after ActivityStatistics.
    /// </summary>
    private static List<MenuBuildItem> GetBuildListForActivityProduction(bool accessToProjectApproval) {
        // Holds the parent in a local so that later children can be appended to its Children after
        // the eight fixed ones, from JobMaintenance to ActivityStatistics, are set up.
        var parent = new MenuBuildItem(WebHovedMenyEnum.GroupActivityProduction, WinTid.ActivityProduction, MenuNodeType.FirstLevelParent, new() {
            new(WebHovedMenyEnum.JobMaintenance,
                WinTid.JobMaintenance,
                MenuNodeType.SecondLevelChild
            ),
            new(WebHovedMenyEnum.ActivityAllocation,
                WinTid.Menu_ActivityAllocation,
                MenuNodeType.SecondLevelChild
            ),
            new(WebHovedMenyEnum.ProductionFollowUp,
                WinTid.Produksjonsoppfolging,
                MenuNodeType.SecondLevelChild
            ),
            new(WebHovedMenyEnum.ProductionDefinition,
                WinTid.Wintid_ProductionDefinition,
                MenuNodeType.SecondLevelChild
            ),
            new(WebHovedMenyEnum.DeleteJob,
                WinTid.Wintid_DeleteJobs,
                MenuNodeType.SecondLevelChild
            ),
            new(WebHovedMenyEnum.MoveJob,
                WinTid.Wintid_MoveJobs,
                MenuNodeType.SecondLevelChild
            ),
            new(WebHovedMenyEnum.ProjectAllocationsMaintenance,
                WinTid.ProjectAllocationsMaintenance,
                MenuNodeType.SecondLevelChild
            ),
            new(WebHovedMenyEnum.ActivityStatistics,
                WinTid.WinTid_Prosjekt_Fordelingsstatistikk,
                MenuNodeType.SecondLevelChild
            ),
        });
        // Adds ProjectApproval only when the caller grants that access. It is appended before the
        // team items, so it sits between ActivityStatistics and TeamConnectionSetups, not at the
        // end.
        if (accessToProjectApproval) {
            parent.Children.Add(new(WebHovedMenyEnum.ProjectApproval,
                WinTid.ProjectApproval,
                MenuNodeType.SecondLevelChild
            ));
        }
        // The team items are added after the optional step, so on either branch they remain the
        // last two children.
        parent.Children.Add(new(WebHovedMenyEnum.TeamConnectionSetups,
            WinTid.TeamKnytningSkiftOppsett,
            MenuNodeType.SecondLevelChild
        ));
        // TeamConnection is appended last, after TeamConnectionSetups, keeping that order on both
        // branches.
        parent.Children.Add(new(WebHovedMenyEnum.TeamConnection,
            WinTid.TeamConnection,
            MenuNodeType.SecondLevelChild
        ));
        // Wraps the single parent in a new list, giving the same return shape as the other section
        // builders.
        return new() {
            parent,
        };
    }
}
