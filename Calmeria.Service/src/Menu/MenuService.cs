/*
 * Builds the navigation menu for an employee or a manager, cuts it down to what the user may open,
 * adds the user's favourites, and decides which report types a user may run. The two public menu
 * entry points set up a FavouriteItem for the owner and pass it to GetMenuForUser. That method
 * works out the user's menu access when none is given, builds and filters the full menu in
 * GetFilteredMenu, then attaches favourites, copying them from defaults on the first load. Report
 * access goes from a report key through ReportTypesAccessRightMap to an access right, then through
 * employee or manager rules that compare it with the built menu and the user's permissions.
 * Methods taking an ITransactionHelper join the caller's transaction or, given null, open their
 * own, abort it on failure and finalize it on exit; inner calls are handed that same transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Menu;
using Calmeria.Cargo.Person;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Konfigurasjon;
using Calmeria.Service.Person;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Menu
{
    public partial class MenuService : AbstractService
    {
        /// <summary>
        /// One trace log for the whole type; the methods that trace record entry, exit and any
        /// caught exception through it before rethrowing or recovering.
        /// </summary>
        private static readonly ITraceLog Log = TraceLogManager.GetLog();
        /// <summary>
        /// Data access for favourites and for the flag marking defaults as copied; being static,
        /// one instance serves every MenuService, and each call on it is given the current
        /// transaction.
        /// </summary>
        private static readonly MenuSqlDB MenuSqlDB = new MenuSqlDB();
        /// <summary>
        /// These sibling services are created once when the type is first used and shared by all
        /// instances; those called in this file are handed the current transaction, so the reads
        /// made while building one menu stay in a single transaction.
        /// </summary>
        private static readonly ExternalLinkService ExternalLinkService = new ExternalLinkService();
        private static readonly GrunndataService GrunndataService = new GrunndataService();
        private static readonly OppsettService OppsettService = new OppsettService();
        private static readonly PersonService PersonService = new PersonService();
        private static readonly SikkerhetService SikkerhetService = new SikkerhetService();
        /// <summary>
        /// Menu ids from this value upward are taken to carry groupings.
        /// </summary>
        public const int MenuIdsWithGroupingsStartFrom = 10000;
        /// <summary>
        /// Report keys as sent by callers; each key here is both a key of ReportTypesAccessRightMap
        /// and a case of GetReportTypeEnumFromReportType, so a new key must be added to both or one
        /// of the two lookups throws ValidationException for it.
        /// </summary>
        public const string ReportTypeHoursPerProject = "hoursPerProject";
        public const string ReportTypeOvertimeWithDescription = "overtimeWithDescription";
        public const string ReportTypeAbsenceReport = "absenceReport";
        public const string ReportTypeAbsenceReportDetailed = "absenceReportDetailed";
        /// <summary>
        /// The holiday report is the only key gated by AbsenceApproval rather than by a report
        /// right.
        /// </summary>
        public const string ReportTypeHoliday = "holiday";
        /// <summary>
        /// The SSB statistics key is gated by AbsenceStatisticsSSBReport, while the plain
        /// statistics key below needs only Rapporter.
        /// </summary>
        public const string ReportTypeAbsenceStatisticsSSB = "absenceStatisticsSSBReport";
        public const string ReportTypeAbsenceStatistics = "absenceStatisticsReport";
        public const string ReportTypeAbsencePercent = "absencePercentReport";
        public const string ReportTypeResult = "resultReport";
        public const string ReportTypeResultsPerDay = "resultsPerDayReport";
        public const string ReportTypeResultsPerReportGrouped = "resultReportGrouped";
        public const string ReportTypeWEA = "weaReport";
        /// <summary>
        /// Gated by RevisorControl in the access map rather than by Rapporter.
        /// </summary>
        public const string ReportTypeResultCorrection = "resultCorrectionReport";
        /// <summary>
        /// Gated by ReceiveData in the access map rather than by Rapporter.
        /// </summary>
        public const string ReportTypeRevision = "revisionReport";
        public const string ReportTypeSalary = "salaryReport";
        public const string ReportTypeBalance = "balanceReport";
        public const string ReportTypeAttendance = "attendanceReport";
        public const string ReportTypeApproval = "approvalReport";
        /// <summary>
        /// Matching is case-sensitive and the casing of these values is mixed: this key and the
        /// core time and registration status keys start with a capital letter, so
        /// "resultReportSelectedCategories" would be rejected as unknown.
        /// </summary>
        public const string ReportTypeResultReportSelectedCategories = "ResultReportSelectedCategories";
        public const string ReportTypeCostCenter = "costCenterReport";
        public const string ReportTypeRegistrationCorrections = "registrationCorrections";
        /// <summary>
        /// Gated by its own InDataReport right.
        /// </summary>
        public const string ReportTypeInData = "inDataReport";
        public const string ReportTypeCoreTimeRegistrations = "CoreTimeRegistrationReport";
        public const string ReportTypeRegistrationStatus = "RegistrationStatusReport";
        public const string ReportTypeExtrasWithDescription = "extrasWithDescription";
        public const string ReportTypeExtras = "extras";
        public const string ReportTypeEmployeeTimePerProject = "employeeTimePerProject";
        public const string ReportTypeProjectStatus = "projectStatus";
        public const string ReportTypeJob = "jobReport";
        public const string ReportTypeAuthorization = "authorizationReport";
        public const string ReportTypeDepartmentsWithAssignedUsers = "departmentsWithAssignedUsersReport";
        /// <summary>
        /// Gated by PositionControlReport, the same right that PagePropertiesMap attaches to the
        /// position control menu entry.
        /// </summary>
        public const string ReportTypePositionControl = "positionControlReport";
        public const string ReportTypeEmployeeInformation = "employeeInformation";
        /// <summary>
        /// Gated by Rapporter and mapped to GDPRReport.
        /// </summary>
        public const string ReportTypeGDPR = "gdprReport";

        /// <summary>
        /// Split over two lines only for width; gated by Rapporter like most keys.
        /// </summary>
        public const string ReportTypeEmployeeSickChildRuleOverview =
            "employeeSickChildRuleOverview";

        /// <summary>
        /// Report nodes that group other reports beneath them in the menu.
        /// </summary>
        public static readonly List<WebHovedMenyEnum> GroupedReportsNodes =
            new List<WebHovedMenyEnum>
            {
                WebHovedMenyEnum.GroupAbsenceReports,
                WebHovedMenyEnum.GroupEmployeeReports,
                WebHovedMenyEnum.Report_Approval_Node,
                WebHovedMenyEnum.GroupRegistrationReports,
                WebHovedMenyEnum.Report_Misc_Node
            };

        /// <summary>
        /// Maps a menu id to the parent node it sits under, and in some entries to an access right
        /// and a display text.
        /// </summary>
        private static readonly Dictionary<WebHovedMenyEnum, PagePropertiesCargo> PagePropertiesMap =
            new Dictionary<WebHovedMenyEnum, PagePropertiesCargo>
            {
                {
                    WebHovedMenyEnum.ProjectApproval, new PagePropertiesCargo(WebHovedMenyEnum.Approve_Node,
                        TilgangsRettigheter.ProjectApproval,
                        Resources.WinTid.MinTid_Menu_Node_ProjectApproval)
                },
                {
                    WebHovedMenyEnum.Report_Projects_Executed_Node, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupRegistrationReports)
                },
                {
                    WebHovedMenyEnum.Projects_Employees_Node, new PagePropertiesCargo(WebHovedMenyEnum.GroupReports,
                        Resources.WinTid.MinTid_Menu_Report_ProjectEmployees)
                },
                {
                    WebHovedMenyEnum.GroupProjectReports, new PagePropertiesCargo(WebHovedMenyEnum.GroupReports,
                        Resources.WinTid.MinTid_Menu_Report_ProjectsNode)
                },
                {
                    WebHovedMenyEnum.Report_Attendance_Statistics, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupAbsenceReports)
                },
                {
                    WebHovedMenyEnum.Report_Salary, new PagePropertiesCargo(WebHovedMenyEnum.GroupEmployeeReports)
                },
                {
                    WebHovedMenyEnum.ManagerReport_RevisionControl_Node, new PagePropertiesCargo(WebHovedMenyEnum
                        .Report_Misc_Node)
                },
                {
                    WebHovedMenyEnum.Report_ResultCorrection, new PagePropertiesCargo(WebHovedMenyEnum.GroupReports)
                },
                {
                    WebHovedMenyEnum.Report_ResultAbsenceStatistics, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupAbsenceReports, TilgangsRettigheter.AbsenceStatisticsSSBReport,
                        Resources.WinTid.MinTid_Menu_Report_AbsenceStatisticsSSB)
                },
                {
                    WebHovedMenyEnum.Report_Absence_MyData, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupAbsenceReports)
                },
                {
                    WebHovedMenyEnum.Report_OrdinaryWork, new PagePropertiesCargo(WebHovedMenyEnum.GroupEmployeeReports)
                },
                {
                    WebHovedMenyEnum.Report_AdditionalData, new PagePropertiesCargo(WebHovedMenyEnum.GroupEmployeeReports)
                },
                {
                    WebHovedMenyEnum.Report_AdditionalData_NonSalary, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupEmployeeReports)
                },
                {
                    WebHovedMenyEnum.Report_Projects_RegisteredStatus, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupRegistrationReports)
                },
                {
                    WebHovedMenyEnum.Report_RegistrationOverview, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupRegistrationReports)
                },
                {
                    WebHovedMenyEnum.Report_ApprovalDeviation, new PagePropertiesCargo(WebHovedMenyEnum.GroupReports)
                },
                {
                    WebHovedMenyEnum.Report_MyData_ReseptionData, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupEmployeeReports, TilgangsRettigheter.Rapporter,
                        Resources.WinTid.MinTid_Rapport_ResultReceptionData)
                },
                {
                    WebHovedMenyEnum.Report_Holiday, new PagePropertiesCargo(WebHovedMenyEnum.GroupAbsenceReports)
                },
                {
                    WebHovedMenyEnum.Report_Absence_ListPerEmployee, new PagePropertiesCargo(WebHovedMenyEnum
                        .GroupAbsenceReports,
                        TilgangsRettigheter.AbsenceStatisticsSSBReport,
                        Resources.WinTid.MinTid_Menu_Report_Absence_ListPerEmployee)
                },
                {
                    WebHovedMenyEnum.Report_Position_Control, new PagePropertiesCargo(WebHovedMenyEnum.GroupReports,
                        TilgangsRettigheter.PositionControlReport,
                        Resources.WinTid.MinTid_Menu_Report_Position_Control)
                }
            };

        /// <summary>
        /// Every report key accepted by HasAccessToReportType and HasAccessToAnyReport must be
        /// listed here, or it is rejected as unknown.
        /// </summary>
        public static readonly Dictionary<string, TilgangsRettigheter> ReportTypesAccessRightMap =
            new Dictionary<string, TilgangsRettigheter>
            {
                {
                    ReportTypeAbsenceReport,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeAbsenceReportDetailed,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeHoliday, TilgangsRettigheter.AbsenceApproval
                },
                {
                    ReportTypeRegistrationCorrections,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeResult, TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeResultsPerDay,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeResultsPerReportGrouped,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeResultCorrection,
                    TilgangsRettigheter.RevisorControl
                },
                {
                    ReportTypeInData, TilgangsRettigheter.InDataReport
                },
                {
                    ReportTypeRevision, TilgangsRettigheter.ReceiveData
                },
                {
                    ReportTypeSalary, TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeAttendance, TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeApproval,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeOvertimeWithDescription,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeExtrasWithDescription,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeExtras,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeEmployeeTimePerProject,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeHoursPerProject,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeAbsencePercent,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeCoreTimeRegistrations,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeRegistrationStatus,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeResultReportSelectedCategories,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeAuthorization, TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeProjectStatus,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeJob, TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeDepartmentsWithAssignedUsers,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeEmployeeInformation,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeWEA, TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypePositionControl, TilgangsRettigheter.PositionControlReport
                },
                {
                    ReportTypeAbsenceStatistics,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeAbsenceStatisticsSSB,
                    TilgangsRettigheter.AbsenceStatisticsSSBReport
                },
                {
                    ReportTypeCostCenter, TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeGDPR, TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeEmployeeSickChildRuleOverview,
                    TilgangsRettigheter.Rapporter
                },
                {
                    ReportTypeBalance,
                    TilgangsRettigheter.Rapporter
                }
            };

        /// <summary>
        /// Only two ids have translated names; every other id falls back to its enum name.
        /// </summary>
        public static string GetTranslatedNameForId(WebHovedMenyEnum id)
        {
            switch (id)
            {
                case WebHovedMenyEnum.MyPage:
                    return Resources.WinTid.MinTid_Meny_MinSide;
                case WebHovedMenyEnum.SubstituteSelection:
                    return Resources.WinTid.WinTid_ShiftPlan_SubstituteSelection;
                default:
                    // The fallback is the enum member's name, so WebHovedMenyEnum.Report_Salary
                    // yields the text "Report_Salary" rather than a translated label.
                    return id.ToString();
            }
        }

        /// <summary>
        /// Employee entry point: access and external links may be supplied by the caller; when
        /// access is null it is worked out from the person and positionId inside GetMenuForUser,
        /// and the whole call runs in a transaction of its own.
        /// </summary>
        public MenuCargo GetEmployeeMenuForEmployeeId(
            int employeeId,
            long positionId,
            MenuAccessCargo accessibleMenuItems = null,
            List<ExternalLinkCargo> externalLinksForUser = null)
        {
            // The owner carries only EmployeeId; later steps branch on this item's IsEmployee and
            // IsManager to choose the person lookup, the menu build and where favourites are
            // stored.
            var favouritesOwner = new FavouriteItem {EmployeeId = employeeId};
            // Passing null as the transaction makes GetMenuForUser own the transaction for the
            // whole build.
            return GetMenuForUser(favouritesOwner, positionId, null, accessibleMenuItems,
                externalLinksForUser);
        }

        /// <summary>
        /// Managers have no position, so long.MinValue is passed as positionId.
        /// </summary>
        public MenuCargo GetManagerMenuForUsername(string managerId, MenuAccessCargo accessibleMenuItems = null,
            List<ExternalLinkCargo> externalLinksForUser = null, string versionHistoryLink = null)
        {
            // The owner carries only ManagerId, so the person is looked up by it and favourites
            // are read and stored against it.
            var favouritesOwner = new FavouriteItem {ManagerId = managerId};
            // versionHistoryLink is taken only on this path; GetFilteredMenu hands it to
            // BuildManagerMenu and never to the employee build.
            return GetMenuForUser(favouritesOwner, long.MinValue, null, accessibleMenuItems,
                externalLinksForUser, versionHistoryLink);
        }

        /// <summary>
        /// Opens its own transaction when none is passed and then aborts on failure and finalizes
        /// it; a caller's transaction is left for the caller to end.
        /// </summary>
        private MenuCargo GetMenuForUser(FavouriteItem favouritesOwner, long positionId, ITransactionHelper transaction,
            MenuAccessCargo accessibleMenuItems = null, List<ExternalLinkCargo> externalLinksForUser = null,
            string versionHistoryLink = null)
        {
            Log.TraceEntry(favouritesOwner, transaction, accessibleMenuItems, externalLinksForUser);
            // t is the caller's transaction when one is passed; otherwise it belongs to this
            // method, which alone aborts and finalizes it below.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Access is worked out from the person only when the caller has not supplied it;
                // an employee is looked up by EmployeeId, anyone else by ManagerId.
                if (accessibleMenuItems == null)
                {
                    // The person is needed only to derive access, so this lookup is skipped
                    // entirely when the caller supplies accessibleMenuItems.
                    var person = favouritesOwner.IsEmployee
                        ? PersonService.GetPersonNew(favouritesOwner.EmployeeId.Value, t)
                        : PersonService.GetPersonNew(favouritesOwner.ManagerId, t);
                    // positionId is passed on as given, which is long.MinValue for managers.
                    accessibleMenuItems = ListAccessibleMenuItems(person, positionId, t);
                }

                // The same access object is reused for favourites below, so the menu and the
                // favourites are judged by one set of rights.
                var filteredMenu =
                    GetFilteredMenu(favouritesOwner, accessibleMenuItems, externalLinksForUser, versionHistoryLink, t);

                // Favourites are set after filtering so that they are placed into the menu the
                // user can actually see.
                SetFavouritesInMenu(favouritesOwner, filteredMenu, accessibleMenuItems, positionId, t);

                Log.TraceExit(filteredMenu);
                return filteredMenu;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // Only a transaction opened here is aborted; a caller's transaction is left for
                // the caller to roll back.
                if (transaction == null)
                {
                    t.Abort();
                }

                // The bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Runs on success and after the abort above, so a transaction owned here is
                // finalized once on every exit.
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// A failure in fetching or copying favourites does not fail the menu: the menu is still
        /// returned, carrying an error message instead of favourites.
        /// </summary>
        private void SetFavouritesInMenu(FavouriteItem favouritesOwner, MenuCargo filteredMenu, MenuAccessCargo accessibleMenuItems,
            long positionId, ITransactionHelper t)
        {
            // Stays null when fetching fails, so SetFavouritesMenu gets null rather than an empty
            // list.
            List<FavouriteItem> userFavourites = null;
            try
            {
                userFavourites =
                    GetUsersFavouritesAndCheckFirstTimeFavourites(favouritesOwner, accessibleMenuItems, positionId, t);
            }
            catch (Exception e)
            {
                const string msg = "Fetching favourites menu failed";
                Log.TraceCatch(msg, e);
                // MenuErrors is replaced by a list holding only this message, not appended to. The
                // exception is swallowed here, so GetMenuForUser never sees it and does not abort
                // its transaction.
                filteredMenu.MenuErrors = new List<string> {msg};
            }

            // Called on both paths, so the favourites section is set even when fetching failed and
            // userFavourites is null.
            SetFavouritesMenu(filteredMenu, userFavourites);
        }

        /// <summary>
        /// Builds the complete menu for the owner's kind, licence and settings, then keeps only the
        /// elements the access object allows.
        /// </summary>
        private MenuCargo GetFilteredMenu(FavouriteItem favouritesOwner, MenuAccessCargo accessibleMenuItems,
            List<ExternalLinkCargo> externalLinksForUser, string versionHistoryLink,
            ITransactionHelper t)
        {
            // Only employees get this check; it stays false for managers.
            var hasTilgangTilKonfigurasjonssjekken = false;
            // Manager whenever the owner is not an employee; this decides which page access the
            // filters and checks use.
            var accessType = favouritesOwner.IsEmployee ? PageAccesses.Employee : PageAccesses.Manager;
            // Manager links are needed only for the manager build, so the lookup is skipped for
            // employees.
            if (favouritesOwner.IsManager)
            {
                // Manager links under the "reports" category are fetched only when the caller
                // supplied none; an empty list passed in is kept as is.
                externalLinksForUser = externalLinksForUser ??
                                       ExternalLinkService.ListManagerExternalLinksByCategory(favouritesOwner.ManagerId,
                                           "reports", t);
            }
            else
            {
                // Whether the employee can open AbsenceOverviewViewAll becomes the first flag of
                // BuildEmployeeMenu.
                hasTilgangTilKonfigurasjonssjekken = accessibleMenuItems.HasAccessToPageAnyAs(accessType,
                    WebHovedMenyEnum.AbsenceOverviewViewAll);
            }

            // The licence is read on each call; its Produksjon flag goes to both menu builds.
            var hasProductionLicense = SikkerhetService.HentLisens(t).Produksjon;
            // Given t, CanUseProjectApproval joins this transaction rather than opening one.
            var canUseProjectApproval = CanUseProjectApproval(t);
            // The employee build takes only the two flags; the manager build also takes the
            // manager id, the links, the project approval setting and the version history link.
            var unfilteredMenu = favouritesOwner.IsEmployee
                ? BuildEmployeeMenu(hasTilgangTilKonfigurasjonssjekken, hasProductionLicense)
                : BuildManagerMenu(favouritesOwner.ManagerId, externalLinksForUser, hasProductionLicense, canUseProjectApproval,
                    versionHistoryLink);
            // The menu is built in full for the user kind and licence, then cut down by
            // accessibleMenuItems.
            return new MenuCargo(favouritesOwner.IsEmployee
                ? FilterMenuElementsForEmployee(unfilteredMenu, accessibleMenuItems)
                : FilterMenuElementsForManager(unfilteredMenu, accessibleMenuItems));
        }

        /// <summary>
        /// Public form that runs the check in a transaction of its own.
        /// </summary>
        public bool CanUseProjectApproval()
        {
            return CanUseProjectApproval(null);
        }

        /// <summary>
        /// Project approval is off when the use_project_approval system value is missing; otherwise
        /// it follows that value's Enabled flag.
        /// </summary>
        internal bool CanUseProjectApproval(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // False is the default, so a missing system value reads as disabled.
                var isProjectApprovalEnabled = false;
                // Read through the shared GrunndataService in the current transaction.
                var wtSystemCargo =
                    GrunndataService.GetWtSystemValue(wtSystemNokkelEnum.use_project_approval, t);
                if (wtSystemCargo != null)
                {
                    isProjectApprovalEnabled = wtSystemCargo.Enabled;
                }

                Log.TraceExit(isProjectApprovalEnabled);
                return isProjectApprovalEnabled;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure checking if user has access to project approval", e);
                // Same ownership rule as the other transactional methods: only a transaction
                // opened here is aborted and finalized.
                if (transaction == null)
                {
                    t.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Copies defaults on first use, then returns whatever favourites are stored for the owner.
        /// </summary>
        private List<FavouriteItem> GetUsersFavouritesAndCheckFirstTimeFavourites(FavouriteItem favouritesOwner,
            MenuAccessCargo accessibleMenuItems, long positionId, ITransactionHelper t)
        {
            // Defaults are copied only the first time: once the user is flagged as saved, later
            // calls read the stored favourites as they are, so a user who removes every favourite
            // is not refilled.
            if (!UserHasDefaultFavouritesSet(favouritesOwner.ToUser(), t))
            {
                // Replacing runs before the flag is set; if replacing throws, the flag stays unset
                // and the next menu load tries again.
                ReplaceUsersFavouritesWithSetupDefaults(favouritesOwner, accessibleMenuItems, positionId, t);
                // The flag is stored against the owner's ToUser(), the same key
                // UserHasDefaultFavouritesSet reads above.
                SetUserAsDefaultFavouritesSaved(favouritesOwner.ToUser(), t);
            }

            // Read after any copying in the same transaction, so a first load returns the defaults
            // just written.
            var userFavourites = ListUserMenuFavouriteItems(favouritesOwner, t);
            Log.TraceExit(userFavourites);

            return userFavourites;
        }

        /// <summary>
        /// Public form that runs the replacement in a transaction of its own; the internal overload
        /// lets menu loading do it inside its own transaction.
        /// </summary>
        public void ReplaceUsersFavouritesWithSetupDefaults(FavouriteItem item, MenuAccessCargo usersMenuAccess,
            long positionId)
        {
            ReplaceUsersFavouritesWithSetupDefaults(item, usersMenuAccess, positionId, null);
        }

        internal void ReplaceUsersFavouritesWithSetupDefaults(FavouriteItem item, MenuAccessCargo usersMenuAccess,
            long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(item, usersMenuAccess, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // All existing favourites for the item are deleted first, so whatever is added
                // below replaces them entirely; on an empty setup list or no matching favourites
                // the user ends up with none.
                MenuSqlDB.DeleteAllFavouritesForItem(item, t);
                // Managers are given their setups' stored defaults; employees get defaults taken
                // from the menu itself.
                if (item.IsManager)
                {
                    // A manager gets the union of the default favourites of every setup returned
                    // by ListBrukerBrukerGruppe, taken from the Second member of each entry.
                    var setups = BrukerService.ListBrukerBrukerGruppe(t, item.ManagerId).Select(x => x.Second)
                        .ToList();

                    // A manager in no setup gets nothing added, so after the delete above they
                    // have no favourites.
                    if (!setups.IsNullOrEmpty())
                    {
                        var favouritesToAdd = new List<FavouriteItem>();
                        setups.ForEach(setupId =>
                        {
                            // Only SetupId is set, so the lookup below is keyed by the setup
                            // rather than by a user.
                            var favouriteItem = new FavouriteItem
                            {
                                SetupId = setupId
                            };
                            var defaultFavourites = MenuSqlDB.GetUserMenuFavouriteItems(favouriteItem, t);
                            // Defaults of all setups are gathered before de-duplication, so an
                            // item shared by two setups appears twice at this point.
                            favouritesToAdd.AddRange(defaultFavourites);
                        });

                        // With no defaults in any setup nothing is written.
                        if (!favouritesToAdd.IsNullOrEmpty())
                        {
                            // Distinct relies on FavouriteItem equality; entries from different
                            // setups collapse only if that equality treats them as equal.
                            favouritesToAdd = favouritesToAdd.Distinct().ToList();
                            // Order is renumbered from 1 in list order, so three merged favourites
                            // get 1, 2 and 3 regardless of their order within their setups.
                            var order = 1;
                            favouritesToAdd.ForEach(x =>
                            {
                                // Each merged default is rewritten in place before saving;
                                // EmployeeId and ManagerId are copied from item so the rows belong
                                // to the user.
                                x.EmployeeId = item.EmployeeId;
                                x.ManagerId = item.ManagerId;
                                // Each copied default is retargeted at the user: the SetupId read
                                // from the setup defaults is overwritten with the item's own
                                // SetupId.
                                x.SetupId = item.SetupId;
                                // The post-increment gives the first element 1 and raises the
                                // counter for the next.
                                x.Order = order++;
                            });

                            // All merged favourites are written in one call after the loop.
                            MenuSqlDB.AddUserMenuFavouriteItemsInList(favouritesToAdd, t);
                        }
                    }
                }
                else
                {
                    // An employee's defaults come from the full built menu, flattened, minus ids
                    // the employee cannot access or that cannot be favourites.
                    var menuIds = MenuCargo.GetFlattenedMenuList(GetBuiltMenuWithAllContents(
                            null, true, t).Menu)
                        .Select(x => x.Id)
                        .ToList();
                    // Ids the employee may not favourite, judged with employee page access.
                    var itemsYouDontHaveAccessTo =
                        GetMenuIdsYouDontHaveAccessTo(menuIds, usersMenuAccess, PageAccesses.Employee);
                    // Keeps the menu order of the remaining ids; for example ids [A, B, C] with B
                    // excluded become [A, C].
                    menuIds = menuIds.Where(x => !itemsYouDontHaveAccessTo.Contains(x)).ToList();
                    // With nothing left the add is skipped, leaving the employee with no
                    // favourites after the delete.
                    if (!menuIds.IsNullOrEmpty())
                    {
                        // The filtered ids go to AddMenuFavourites together with positionId and
                        // the access object.
                        AddMenuFavourites(menuIds, item, positionId, t, usersMenuAccess);
                    }
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Returns the subset of menuIds that must not become favourites; the input order is kept
        /// and duplicates in menuIds stay duplicated.
        /// </summary>
        public List<WebHovedMenyEnum> GetMenuIdsYouDontHaveAccessTo(List<WebHovedMenyEnum> menuIds,
            MenuAccessCargo usersMenuAccess, PageAccesses pageAccess)
        {
            // Each id is tested on its own, so the result for an id depends only on that id and
            // the access object.
            return menuIds.Where(x =>
            {
                // An id that CanSetMenuIdAsFavourite rejects is excluded whatever the user's
                // access.
                var cantSetMenuIdAsFavourite = !CanSetMenuIdAsFavourite(x);
                var isNotDefaultFavourite = true;
                // Grouped-type ids skip the page access check and count as accessible, so only
                // CanSetMenuIdAsFavourite can exclude them.
                if (!IsGroupedTypeMenuId(x))
                {
                    // For example, a non-grouped id the user cannot open as pageAccess gives false
                    // here, so the return below is true and the id is excluded.
                    isNotDefaultFavourite = usersMenuAccess.HasAccessToPageAnyAs(pageAccess, x);
                }

                // Inverted naming: isNotDefaultFavourite is true when the user has access, so an
                // id is excluded when it can't be a favourite or, for non-grouped ids, when the
                // user lacks access to it as the given page access.
                return cantSetMenuIdAsFavourite || !isNotDefaultFavourite;
            }).ToList();
        }

        /// <summary>
        /// Keys not listed throw a ValidationException; matching is exact and case-sensitive.
        /// </summary>
        public RapportTypeEnum GetReportTypeEnumFromReportType(string reportType)
        {
            // Case-sensitive string switch: "balanceReport" yields SaldoRapport, while
            // "BalanceReport" falls to the default.
            switch (reportType)
            {
                case ReportTypeBalance:
                    return RapportTypeEnum.SaldoRapport;
                case ReportTypeAbsenceReport:
                    return RapportTypeEnum.FravaerRapport;
                case ReportTypeAbsenceReportDetailed:
                    return RapportTypeEnum.AbsenceReportDetailed;
                case ReportTypeHoliday:
                    return RapportTypeEnum.FerieRapport;
                case ReportTypeOvertimeWithDescription:
                    return RapportTypeEnum.OvertidMedBegrunnelseRapport;
                case ReportTypeResult:
                    return RapportTypeEnum.ResultatRapport;
                case ReportTypeResultsPerDay:
                    return RapportTypeEnum.ResultatPrDatoRapport;
                case ReportTypeResultsPerReportGrouped:
                    return RapportTypeEnum.ResultReportGroups;
                case ReportTypeResultCorrection:
                    return RapportTypeEnum.ResultCorrectionsReport;
                case ReportTypeInData:
                    return RapportTypeEnum.IndataReport;
                case ReportTypeRevision:
                    return RapportTypeEnum.RevisionReport;
                case ReportTypeSalary:
                    return RapportTypeEnum.SalaryReport;
                case ReportTypeAttendance:
                    return RapportTypeEnum.AttendanceReport;
                case ReportTypeApproval:
                    return RapportTypeEnum.GodkjenningsRapport;
                case ReportTypeRegistrationCorrections:
                    return RapportTypeEnum.RegistreringKorreksjonRapport;
                case ReportTypeExtrasWithDescription:
                    return RapportTypeEnum.TilleggRegistreringerMedBeskrivelseRapport;
                case ReportTypeExtras:
                    return RapportTypeEnum.TilleggRegistreringerRapport;
                case ReportTypeEmployeeTimePerProject:
                    return RapportTypeEnum.AnsattProsjektTimerRapport;
                case ReportTypeHoursPerProject:
                    return RapportTypeEnum.ProsjektTimerRapport;
                case ReportTypeAbsencePercent:
                    return RapportTypeEnum.AbsencePercentReport;
                case ReportTypeCoreTimeRegistrations:
                    return RapportTypeEnum.CoreTimeRegistrationReport;
                case ReportTypeRegistrationStatus:
                    return RapportTypeEnum.RegistrationStatusReport;
                case ReportTypeResultReportSelectedCategories:
                    return RapportTypeEnum.ResultReportSelectedCategories;
                case ReportTypeAuthorization:
                    return RapportTypeEnum.AuthorizationReport;
                case ReportTypeDepartmentsWithAssignedUsers:
                    return RapportTypeEnum.DepartmentsWithAssignedUsersReport;
                case ReportTypeEmployeeInformation:
                    return RapportTypeEnum.EmployeeInformationReport;
                case ReportTypeWEA:
                    return RapportTypeEnum.AmlRapport;
                case ReportTypePositionControl:
                    return RapportTypeEnum.PositionControlReport;
                case ReportTypeAbsenceStatistics:
                    return RapportTypeEnum.AbsenceStatisticsReport;
                case ReportTypeAbsenceStatisticsSSB:
                    return RapportTypeEnum.AbsenceStatisticsSSBReport;
                case ReportTypeJob:
                    return RapportTypeEnum.JobReport;
                case ReportTypeProjectStatus:
                    return RapportTypeEnum.ProsjektStatusrapport;
                case ReportTypeCostCenter:
                    return RapportTypeEnum.KostnadstedRapport;
                case ReportTypeGDPR:
                    return RapportTypeEnum.GDPRReport;
                case ReportTypeEmployeeSickChildRuleOverview:
                    return RapportTypeEnum.EmployeeSickChildRuleOverviewReport;
                default:
                    // Throws the same ValidationException message that HasAccessToReportType uses
                    // for an unknown key.
                    throw new ValidationException("Report type does not exist");
            }
        }

        /// <summary>
        /// True when any listed report key passes; an unknown key cannot arise here since only the
        /// map's keys are tried.
        /// </summary>
        public bool HasAccessToAnyReport(MenuAccessCargo menuAccess, MenuCargo menu,
            PageAccesses accessType)
        {
            Log.TraceEntry(menuAccess, menu, accessType);
            try
            {
                // Any stops at the first key that grants access. For an employee, each key tried
                // builds the full employee menu in EmployeeMenuIncludesReport, so a user with no
                // report access causes one build for each of the 35 keys.
                var hasAccess = ReportTypesAccessRightMap.Keys.Any(reportType =>
                    HasAccessToReportType(reportType, menuAccess, menu, accessType));
                Log.TraceExit(hasAccess);
                return hasAccess;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // Rethrown after tracing, so the caller sees any failure from the access checks.
                throw;
            }
        }

        /// <summary>
        /// Decides whether the user may run one report key: the key is turned into its access
        /// right, which is then judged by the manager or employee rules against the passed menu.
        /// </summary>
        public bool HasAccessToReportType(string reportType, MenuAccessCargo menuAccess, MenuCargo menu,
            PageAccesses accessType)
        {
            Log.TraceEntry(reportType, menuAccess, menu, accessType);

            try
            {
                // A key missing from the map throws rather than returning false.
                if (!ReportTypesAccessRightMap.TryGetValue(reportType, out var reportAccessor))
                {
                    throw new ValidationException("Report type does not exist");
                }

                // Any access type other than Manager is judged by the employee rules.
                var hasAccess = accessType == PageAccesses.Manager
                    ? ManagerHasAccessToReportType(reportAccessor, menuAccess, menu)
                    : EmployeeHasAccessToReportType(reportAccessor, menuAccess, menu);

                Log.TraceExit(hasAccess);
                return hasAccess;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
        }

        /// <summary>
        /// Employee access needs the report's right to exist in the full employee menu, then any
        /// one of three grants.
        /// </summary>
        private bool EmployeeHasAccessToReportType(TilgangsRettigheter reportAccessor, MenuAccessCargo menuAccess,
            MenuCargo menu)
        {
            // A report whose access right appears nowhere in the full employee menu is never open
            // to an employee, whatever other rights the employee holds.
            if (!EmployeeMenuIncludesReport(reportAccessor))
            {
                // Returned before any access lookup, so the three grants below are never consulted
                // for such a report.
                return false;
            }

            // Access to the additional data page alone opens every report that passed the check
            // above.
            var hasAccessToAdditionalData = menuAccess.HasAccessToPageAnyAs(
                PageAccesses.Employee,
                WebHovedMenyEnum.Report_AdditionalData);

            // The parent path looks at the first menu element whose direct children carry this
            // right.
            var hasAccessToParentMenuItem = HasAccessToParentMenuItemAsEmployee(reportAccessor, menuAccess, menu);

            var hasAccessToMenuItem = false;
            // Only the first menu element carrying this right is checked; later elements with the
            // same right are ignored.
            var menuElement = MenuCargo.GetFlattenedMenuList(menu.Menu)
                .Find(x => x.AdditionalPermission == reportAccessor);
            // With no element carrying this right in the passed menu, this path stays false.
            if (menuElement != null)
            {
                hasAccessToMenuItem = menuAccess.HasAccessToPageAnyAs(
                    PageAccesses.Employee,
                    menuElement.Id);
            }

            // For example, a report whose right sits on a child of a group the employee can open
            // passes through the parent path, even when the child page itself is not accessible,
            // provided the right appears in the full employee menu.
            return hasAccessToAdditionalData || hasAccessToParentMenuItem || hasAccessToMenuItem;
        }

        /// <summary>
        /// Builds the employee menu afresh on each call, independent of the user, so the answer
        /// depends only on the right.
        /// </summary>
        private bool EmployeeMenuIncludesReport(TilgangsRettigheter reportAccessor)
        {
            // Built with both flags true so that the check sees the largest employee menu.
            return MenuCargo.GetFlattenedMenuList(BuildEmployeeMenu(true, true).Menu)
                .Find(x => x.AdditionalPermission == reportAccessor) != null;
        }

        private bool ManagerHasAccessToReportType(TilgangsRettigheter reportAccessor, MenuAccessCargo menuAccess,
            MenuCargo menu)
        {
            var hasAccessToParentMenuItem = HasAccessToParentMenuItemAsManager(reportAccessor, menuAccess, menu);
            // WageSupport alone makes the result true, so a manager holding it passes for every
            // known report key.
            var hasAdminAuthAndAccessToReportAccessor =
                menuAccess.HasPermission(TilgangsRettigheter.WageSupport);
            // WageSupport opens every report to a manager; otherwise the parent item's right or
            // all the rights in reportAccessor are needed.
            return hasAdminAuthAndAccessToReportAccessor ||
                   hasAccessToParentMenuItem ||
                   menuAccess.HasAllPermissions(reportAccessor);
        }

        /// <summary>
        /// Finds the first element in the flattened menu with a direct child carrying the right,
        /// and asks whether the employee can open that parent page.
        /// </summary>
        private bool HasAccessToParentMenuItemAsEmployee(TilgangsRettigheter reportAccessor, MenuAccessCargo menuAccess,
            MenuCargo menu)
        {
            var hasAccessToMenuItem = false;
            // The payslip transport node is never taken as the parent, even if it holds a child
            // with this right.
            var parentMenuElement = MenuCargo.GetFlattenedMenuList(menu.Menu).FirstOrDefault(x =>
                x.Id != WebHovedMenyEnum.LoneslippTransport_Menu_Node &&
                x.SubMenu.Menu.Any(y => y.AdditionalPermission == reportAccessor));
            // With no such parent, this path gives no access.
            if (parentMenuElement != null)
            {
                hasAccessToMenuItem = menuAccess.HasAccessToPageAnyAs(
                    PageAccesses.Employee,
                    parentMenuElement.Id);
            }

            return hasAccessToMenuItem;
        }

        /// <summary>
        /// Like the employee version, but the manager must hold the parent element's own access
        /// right rather than page access to it.
        /// </summary>
        private bool HasAccessToParentMenuItemAsManager(TilgangsRettigheter reportAccessor, MenuAccessCargo menuAccess,
            MenuCargo menu)
        {
            var hasAccessToMenuItem = false;
            var parentMenuElement = MenuCargo.GetFlattenedMenuList(menu.Menu)
                .FirstOrDefault(x =>
                    x.Id != WebHovedMenyEnum.LoneslippTransport_Menu_Node && x.SubMenu.Menu.Any(y =>
                        y.AdditionalPermission == reportAccessor));
            if (parentMenuElement != null)
            {
                // A parent without its own access right gives no access through this path.
                if (parentMenuElement.AdditionalPermission != null)
                {
                    // For example, a parent carrying Rapporter lets a manager holding Rapporter
                    // run a child report gated by another right.
                    hasAccessToMenuItem = menuAccess.HasPermission(parentMenuElement.AdditionalPermission.Value);
                }
            }

            return hasAccessToMenuItem;
        }
    }
}
