/*
 * Builds the default menu trees for the system settings, import/export, staffing and help sections
 * of the menu service. Each builder is static, reads no shared state and returns a new list on
 * every call, so a caller may change the result without affecting later calls. Each result holds
 * exactly one first-level parent whose children are second-level entries. Every entry pairs a
 * WebHovedMenyEnum identifier with a label read from Resources.WinTid when the builder runs. Only
 * the help builder takes input, and that input decides whether a version-history link is included.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Menu;
using System.Collections.Generic;

namespace Calmeria.Service.Menu
{
    public partial class MenuService : AbstractService
    {
        #region Default menu lists

        /// <summary>
        /// Returns the system settings group, one FirstLevelParent with 24 SecondLevelChild
        /// entries. These cover program setup, access rules, absence and sick-leave rules,
        /// scheduler and data-collection status, terminal texts, series definitions and zone setup.
        /// To add a screen here, append another SecondLevelChild to the inner list with its own
        /// WebHovedMenyEnum value and resource label.
        /// </summary>
        private static List<MenuBuildItem> GetBuildListForSystemSettings()
        {
            // The outer list always has one element, the group node. The screens are nested in
            // that node's child list rather than placed beside it in this list.
            return new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.GroupSystemSettings, Resources.WinTid.Systeminstillinger, MenuNodeType.FirstLevelParent, new List<MenuBuildItem>
                {
                    new MenuBuildItem(WebHovedMenyEnum.ProgramSetup, Resources.WinTid.ProgramOppsett, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.ChangeOwnerAndAllSetups, Resources.WinTid.SystemsettingsChangeownerandchangeallsetupsMenuText, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.MenuAccessSetup, Resources.WinTid.MenuAccessSetup, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.AbsenceCodeSettings, Resources.WinTid.SysteminstillingerFravaerskoder, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.RulesForSickLeave, Resources.WinTid.Wintid_RulesForSickLeave, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.DefinePersonnelInformation, Resources.WinTid.AuxiliaryInformationEmployee, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.CostCenterDefinition, Resources.WinTid.CostCenterDefinition, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.PasswordRules, Resources.WinTid.Wintid_PasswordRules, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.CalculationRules, Resources.WinTid.Wintid_CalculationRules, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.SystemData, Resources.WinTid.Wintid_SystemData, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.Holidays, Resources.WinTid.Holidays, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.WinTidSchedulerSetup, Resources.WinTid.WintidScheduler, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.WinTidSchedulerStatus, Resources.WinTid.WintidSchedulerStatusForm, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.DataCollectionStatus, Resources.WinTid.DataCollectionStatusForm, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.RegistrationStringDefinition, Resources.WinTid.Wintid_Registrationstring, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.OnlineReplyDefinition, Resources.WinTid.Wintid_OnlineReply, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.TerminalBalanceTexts, Resources.WinTid.TerminalBalanceTexts, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.SchemaSeries, Resources.WinTid.SchemaSeries, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.TelephoneCodesDefinition, Resources.WinTid.TelephoneCodesDefinition, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.CalendarSeries, Resources.WinTid.CalenderSeries, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.ExternalLinks, Resources.WinTid.ExternalLinks, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.DeadlineSetups, Resources.WinTid.DeadlineSetups, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.EmployeeStatusSetup, Resources.WinTid.EmployeeStatusSetup, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.ContingencyZoneSetup, Resources.WinTid.ContingencyZoneSetup, MenuNodeType.SecondLevelChild)
                })
            };
        }

        /// <summary>
        /// Returns the import/export group, one FirstLevelParent with seven SecondLevelChild
        /// entries. The manual, configuration and MPS export screens come first, then the manual
        /// and absence import screens. Scheduler configuration and the failed-transactions overview
        /// close the list.
        /// </summary>
        private static List<MenuBuildItem> GetBuildListForImportExport()
        {
            // This follows the same shape as the other builders: a single-element outer list whose
            // only item carries the group's children.
            return new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.GroupImportExport, Resources.WinTid.Wintid_ImportExport, MenuNodeType.FirstLevelParent, new List<MenuBuildItem>
                {
                    new MenuBuildItem(WebHovedMenyEnum.ManualExport, Resources.WinTid.Wintid_ManualExport, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.ExportConfiguration, Resources.WinTid.Wintid_ExportConfiguration, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.MPSExport, Resources.WinTid.Wintid_MPSExport, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.ManualImport, Resources.WinTid.Wintid_ManualImport, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.AbsenceImport, Resources.WinTid.Wintid_AbsenceImport, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.SchedulerConfiguration, Resources.WinTid.Wintid_SchedulerConfiguration, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.FailedTransactionsOverview, Resources.WinTid.FailedTransactionsOverview, MenuNodeType.SecondLevelChild)
                })
            };
        }

        /// <summary>
        /// Returns the staffing group, one FirstLevelParent with five SecondLevelChild entries.
        /// They cover shift types, holiday setup, the work-schedule templates and overview, and
        /// skill sets.
        /// </summary>
        private static List<MenuBuildItem> GetBuildListForStaffing()
        {
            // This is a new list on each call, with one group node holding the five staffing
            // entries.
            return new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.GroupStaffing, Resources.WinTid.Wintid_Staffing, MenuNodeType.FirstLevelParent, new List<MenuBuildItem>
                {
                    new MenuBuildItem(WebHovedMenyEnum.ShiftTypes, Resources.WinTid.Wintid_ShiftTypes, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.HolidaySetup, Resources.WinTid.Wintid_HolidaySetup, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.WorkScheduleTemplates, Resources.WinTid.Wintid_WorkScheduleTemplates, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.WorkScheduleOverview, Resources.WinTid.Wintid_WorkScheduleOverview, MenuNodeType.SecondLevelChild),
                    new MenuBuildItem(WebHovedMenyEnum.SkillSets, Resources.WinTid.SkillSets, MenuNodeType.SecondLevelChild)
                })
            };
        }

        /// <summary>
        /// Builds the help group, whose children depend on versionHistoryLink. For example, a null
        /// or empty link gives one child, the About entry. A link such as "/history" gives two
        /// children, About first and then Version History pointing to that link.
        /// </summary>
        private static List<MenuBuildItem> GetBuildListForHelp(string versionHistoryLink)
        {
            // The About entry is always present and is built with the short two-argument
            // constructor. Unlike the other entries in this file, it passes no node type.
            var helpMenus = new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.AboutWinTid, Resources.WinTid.Generell_OmWinTid)
            };

            // The version-history entry is added only when a link was supplied, so the menu never
            // shows an entry with no target.
            if (!string.IsNullOrEmpty(versionHistoryLink))
            {
                // Named arguments set the link and a target of "_blank", which in HTML opens the
                // link in a new browsing context.
                helpMenus.Add(new MenuBuildItem(
                    WebHovedMenyEnum.VersionHistory,
                    Resources.WinTid.VersionHistory,
                    MenuNodeType.SecondLevelChild,
                    link: versionHistoryLink,
                    target: "_blank"));
            }

            // The parent node is built after the optional entry has been added. It receives the
            // same helpMenus list, so the child count is already fixed here.
            return new List<MenuBuildItem>
            {
                new MenuBuildItem(WebHovedMenyEnum.Help, Resources.WinTid.MinTid_Meny_Hjelp, MenuNodeType.FirstLevelParent, helpMenus)
            };
        }

        #endregion
    }
}
