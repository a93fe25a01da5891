/*
 * Builds menu trees from build lists, filters them by a user's access, adds a favourites group at
 * the top, and wraps the data-access calls that read and store menu favourites.
 * CreateMenuElementsFromInput turns nested MenuBuildItem lists into MenuElement trees, stamping
 * each child with its parent's id and a favourite flag. The employee and manager filters then walk
 * those trees recursively, dropping leaves without access and parents left with no children.
 * SetFavouritesMenu marks stored favourites on the flattened menu and puts the favourite child
 * nodes into a group inserted at index 0. The favourites read and write methods share one
 * transaction pattern: they use the caller's transaction if one is given, or else own one for the
 * length of the call.
 */
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Menu;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Service.Konfigurasjon;
using Calmeria.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;

namespace Calmeria.Service.Menu
{
    public partial class MenuService : AbstractService
    {
        /// <summary>
        /// Marks favourites on the built menu, then always adds the favourites group, which is
        /// empty when the stored list is null or empty. Items that cannot be favourites inherit the
        /// flag from their parent, so favouriting a parent also shows such a child.
        /// </summary>
        private void SetFavouritesMenu(MenuCargo fullMenu, List<FavouriteItem> existingFavourites)
        {
            var favouritesList = new List<MenuElement>();

            if (!existingFavourites.IsNullOrEmpty())
            {
                // Working on the flattened list lets one loop reach nodes at every depth.
                var fullMenuList = MenuCargo.GetFlattenedMenuList(fullMenu.Menu);

                foreach (var menuItem in fullMenuList)
                {
                    if (CanSetMenuIdAsFavourite(menuItem.Id))
                    {
                        // Find returns the first match, so if the same MenuId is stored twice,
                        // only the first entry's Order is used.
                        var existingFav = existingFavourites.Find(favourite => favourite.MenuId == menuItem.Id);
                       
                        //This setting only applies if the item exists as a favourite
                        //It does not apply to setting something as not a favourite
                        if (existingFav != null)
                        {
                            menuItem.IsFavourite = existingFav != null;
                            // The stored Order is carried onto the element; the list built below
                            // keeps flattened order and does not sort by it.
                            menuItem.Order = existingFav.Order;
                        }
                    }
                    else
                    {
                        // First throws if no item has this parent id, so each item that cannot be
                        // a favourite needs its parent somewhere in the flattened menu.
                        var reportNodesParent = fullMenuList.First(x => x.Id == menuItem.ParentId);

                        // Example: a RapportNy item whose parent's id is stored as a favourite
                        // gets IsFavourite true, even though RapportNy itself can never be stored.
                        menuItem.IsFavourite = existingFavourites.Any(favourite => favourite.MenuId == reportNodesParent.Id);
                    }
                }

                // Parent nodes are left out even when flagged, so the group holds only leaf-type
                // items.
                favouritesList = fullMenuList.Where(x => x.IsFavourite && IsChildNodeType(x.NodeType)).ToList();
            }
            
            // Runs even with no stored favourites, so the group is present in every menu built
            // this way.
            AddFavouritesNode(fullMenu, favouritesList);
        }

        /// <summary>
        /// Builds the top-level favourites group around the given list; the group itself cannot be
        /// favourited, which matches CanSetMenuIdAsFavourite excluding GroupFavourites.
        /// </summary>
        private static void AddFavouritesNode(MenuCargo fullMenu, List<MenuElement> favourites)
        {
            var favouritesElement = new MenuElement
            {
                Name = WinTid.WinTid_Generell_Favourites,
                Id = WebHovedMenyEnum.GroupFavourites,
                NodeType = MenuNodeType.FirstLevelParent,
                IsFavourite = true,
                CanSetFavourite = false,
                SubMenu = new MenuCargo(favourites)
            };

            // Inserting at index 0 puts the group first; calling this twice on one menu adds two
            // groups.
            fullMenu.Menu.Insert(0, favouritesElement);
        }

        private static bool IsChildNodeType(MenuNodeType type)
        {
            return type == MenuNodeType.FirstLevelChild || type == MenuNodeType.SecondLevelChild || type == MenuNodeType.ThirdLevelChild;
        }

        /// <summary>
        /// Returns true only when the item is a grouped report node and access allowed adding it. A
        /// grouped node without access returns false and the caller goes on to check it by the
        /// normal parent or page rules.
        /// </summary>
        private static bool HandleAndAddGroupedReportNodeToFilteredMenu(MenuElement menuItem, MenuAccessCargo accessibleMenuItems, bool accessToAllReports, List<MenuElement> filteredMenu)
        {
            if (GroupedReportsNodes.Contains(menuItem.Id))
            {
                bool hasAccess;
                // This node is gated by access to the RapportNy page, not by its own id.
                if (menuItem.Id == WebHovedMenyEnum.RapportINLEDENDE)
                {
                    //Check if the user has permission for messages on the "Reports" page
                    //We use it instead of the page itself because it well never change otherwise the menu item will disappear
                    hasAccess = accessibleMenuItems.HasAccessToPageAnyAs(PageAccesses.Manager, WebHovedMenyEnum.RapportNy);
                }
                else
                {
                    // With no AdditionalPermission set, the node is denied unless the caller
                    // passed accessToAllReports.
                    var hasPermission = menuItem.AdditionalPermission.HasValue && accessibleMenuItems.HasPermission(menuItem.AdditionalPermission.Value);
                    hasAccess = hasPermission;
                }

                if (accessToAllReports || hasAccess)
                {
                    filteredMenu.Add(menuItem);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Filters recursively, in place. A leaf is kept when it passes the Manager-level page
        /// check for its id. A parent is kept only if at least one child survives, and its SubMenu
        /// is then replaced, which changes the input elements.
        /// </summary>
        private static List<MenuElement> FilterMenuElementsForEmployee(MenuCargo menu, MenuAccessCargo accessibleMenuItems)
        {
            var filteredMenu = new List<MenuElement>();
            // For employees, access to all grouped reports comes from page access to RapportNy,
            // the same check used for RapportINLEDENDE.
            var accessToAllReports = accessibleMenuItems.HasAccessToPageAnyAs(PageAccesses.Manager, WebHovedMenyEnum.RapportNy);

            foreach (var menuItem in menu.Menu)
            {
                if (HandleAndAddGroupedReportNodeToFilteredMenu(menuItem, accessibleMenuItems, accessToAllReports, filteredMenu))
                {
                    continue;
                }
                
                var hasPermission = false;
                if(menuItem.IsParentItem)
                {
                    var filteredSubMenus = FilterMenuElementsForEmployee(menuItem.SubMenu, accessibleMenuItems);

                    // A parent with no surviving children is dropped, so empty groups never show.
                    if (!filteredSubMenus.IsNullOrEmpty())
                    {
                        hasPermission = true;
                        menuItem.SubMenu = new MenuCargo(filteredSubMenus);
                    }
                }
                else
                {
                    hasPermission = accessibleMenuItems.HasAccessToPageAnyAs(PageAccesses.Manager, menuItem.Id);
                }

                if (hasPermission)
                {
                    filteredMenu.Add(menuItem);
                }
            }

            return filteredMenu;
        }

        /// <summary>
        /// Same recursive shape as the employee filter, but access to all reports comes from the
        /// TilgangAlleLederrapporter function, and some leaves have their own rules.
        /// </summary>
        private static List<MenuElement> FilterMenuElementsForManager(MenuCargo menu, MenuAccessCargo accessibleMenuItems)
        {
            var filteredMenu = new List<MenuElement>();
            var accessToAllReports = accessibleMenuItems.AvailableFunctions.Contains(TilgangsRettigheter.TilgangAlleLederrapporter);
            
            foreach (var menuItem in menu.Menu)
            {
                if (HandleAndAddGroupedReportNodeToFilteredMenu(menuItem, accessibleMenuItems, accessToAllReports, filteredMenu))
                {
                    continue;
                }
                
                var hasPermission = false;
                if (menuItem.IsParentItem)
                {
                    var filteredSubMenus = FilterMenuElementsForManager(menuItem.SubMenu, accessibleMenuItems);

                    if (!filteredSubMenus.IsNullOrEmpty())
                    {
                        hasPermission = true;
                        menuItem.SubMenu = new MenuCargo(filteredSubMenus);
                    }
                }
                else
                {
                    // Every direct child of GroupReports is gated together by access to the
                    // Reports page, not by each page's own id.
                    if (menuItem.ParentId == WebHovedMenyEnum.GroupReports) //Report pages
                    {
                        hasPermission = accessToAllReports || accessibleMenuItems.HasAccessToPageAnyAs(PageAccesses.Manager, WebHovedMenyEnum.Reports);
                    }
                    else if (menuItem.Id == WebHovedMenyEnum.RapportNy) //Info & announcements page
                    {
                        // Here HasAnyPermission is used, whereas grouped report nodes use
                        // HasPermission; without an AdditionalPermission, only accessToAllReports
                        // lets this page through.
                        hasPermission = accessToAllReports || (menuItem.AdditionalPermission.HasValue && accessibleMenuItems.HasAnyPermission(menuItem.AdditionalPermission.Value)); 
                    }
                    else
                    {
                        hasPermission = accessibleMenuItems.HasAccessToPageAnyAs(PageAccesses.Manager, menuItem.Id); //Normal case
                    }
                }

                if (hasPermission)
                {
                    filteredMenu.Add(menuItem);
                }
            }

            return filteredMenu;
        }

        /// <summary>
        /// Converts build items recursively; each element gets CanSetFavourite from its id, and
        /// children get the id of the element they are built under as ParentId.
        /// </summary>
        private static List<MenuElement> CreateMenuElementsFromInput(List<MenuBuildItem> itemsToBuildFrom, 
            WebHovedMenyEnum? parentId = null)
        {
            var menuElements = new List<MenuElement>();

            foreach (var buildItem in itemsToBuildFrom)
            {
                var menuElement = buildItem.ToMenuElement();
                menuElement.CanSetFavourite = CanSetMenuIdAsFavourite(menuElement.Id);

                // Top-level calls pass no parentId, so root elements keep the ParentId that
                // ToMenuElement gives them.
                if (parentId.HasValue)
                {
                    menuElement.ParentId = parentId.Value;
                }

                if (!buildItem.Children.IsNullOrEmpty())
                {
                    // Throws for any node type that is not a parent type, so a build item with
                    // children must be a first- or second-level parent.
                    var childNodeTypeToPassOn = GetChildNodeTypeFromCurrentNodeType(menuElement.NodeType);

                    menuElement.SubMenu.Menu.ForEach(x => x.NodeType = childNodeTypeToPassOn);
                    // Children are built by recursion, with this element's id passed as their
                    // parent.
                    menuElement.SubMenu.Menu = CreateMenuElementsFromInput(buildItem.Children, 
                        menuElement.Id);
                }
                
                menuElements.Add(menuElement);
            }

            return menuElements;
        }

        /// <summary>
        /// Limits depth to three levels: FirstLevelParent gives SecondLevelChild, SecondLevelParent
        /// gives ThirdLevelChild, and any other type cannot have children.
        /// </summary>
        private static MenuNodeType GetChildNodeTypeFromCurrentNodeType(MenuNodeType nodeType)
        {
            switch (nodeType)
            {
                case MenuNodeType.FirstLevelParent:
                    return MenuNodeType.SecondLevelChild;
                
                case MenuNodeType.SecondLevelParent:
                    return MenuNodeType.ThirdLevelChild;
                
                default:
                    throw new WinTidApplicationException("A child menu item cant have more children!");
            }
        }

        /// <summary>
        /// Both variants use the AbsenceOverview id; with full access the item also names
        /// AbsenceOverview as its controller.
        /// </summary>
        private static MenuBuildItem GetAbsenceOverviewMenu(bool useFullAbsenceOverview)
        {
            if (useFullAbsenceOverview)
            {
                return new MenuBuildItem(WebHovedMenyEnum.AbsenceOverview, WinTid.WinTid_PublicAbsenceOverview, 
                    MenuNodeType.FirstLevelChild, null, WebHovedMenyEnum.AbsenceOverview);
            }
            
            return new MenuBuildItem(WebHovedMenyEnum.AbsenceOverview, WinTid.WinTid_PublicAbsenceOverview, MenuNodeType.FirstLevelChild);
        }

        /// <summary>
        /// Builds the employee menu from its build list with no access filtering. Failures are
        /// logged and rethrown with the plain throw, which keeps the original stack trace.
        /// </summary>
        public static MenuCargo BuildEmployeeMenu(bool hasFullAccessToAbsenceOverview, bool accessToProductionPages)
        {
            Log.TraceEntry(hasFullAccessToAbsenceOverview, accessToProductionPages);

            try
            {
                var menuElements = CreateMenuElementsFromInput(GetBuildListForEmployeeMenu(accessToProductionPages, hasFullAccessToAbsenceOverview));
                var menu = new MenuCargo(menuElements);

                Log.TraceExit(menu);
                return menu;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure building employee menu", e);
                throw;
            }
        }

        /// <summary>
        /// Builds the unfiltered menu with every option switched on, for choosing items. The empty
        /// favourites group makes its layout match menus built by SetFavouritesMenu.
        /// </summary>
        private static MenuCargo GetBuiltMenuWithAllContents(string managerId, bool employeeMode, ITransactionHelper transaction)
        {
            MenuCargo menu;
            
            if (employeeMode)
            {
                menu = BuildEmployeeMenu(true, true); //Is set to true because the other option should not be included when choosing
            }
            else
            {
                // Only the manager menu takes external links, read within the caller's
                // transaction.
                var externalLinks = ExternalLinkService.ListExternalLinks(transaction);
                menu = BuildManagerMenu(managerId, externalLinks, true, true);
            }
            
            AddFavouritesNode(menu, new List<MenuElement>());
            return menu;
        }

        /// <summary>
        /// Manager counterpart of BuildEmployeeMenu; the flags and links go to
        /// GetCompleteManagerBuildList, and errors are logged and rethrown the same way.
        /// </summary>
        public static MenuCargo BuildManagerMenu(string managerId, List<ExternalLinkCargo> externalLinks, 
            bool accessToProductionPages, bool accessToProjectApproval, 
            string versionHistoryLink = null)
        {
            try
            {
                var menuElements = CreateMenuElementsFromInput(GetCompleteManagerBuildList(managerId, 
                    externalLinks, accessToProductionPages, accessToProjectApproval, versionHistoryLink));
                var menu = new MenuCargo(menuElements);

                Log.TraceExit(menu);
                return menu;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure building manager menu", e);
                throw;
            }
        }

        /// <summary>
        /// RapportNy and the favourites group can never be stored as favourites; SetFavouritesMenu
        /// instead gives such items their parent's favourite state.
        /// </summary>
        private static bool CanSetMenuIdAsFavourite(WebHovedMenyEnum id)
        {
            return id != WebHovedMenyEnum.RapportNy && id != WebHovedMenyEnum.GroupFavourites;
        }

        /// <summary>
        /// Public overloads pass a null transaction, so the shared method opens and closes its own.
        /// </summary>
        public List<FavouriteItem> ListMenuFavouritesForManager(string username)
        {
            return ListMenuFavouritesForManager(username, null);
        }
        
        internal List<FavouriteItem> ListMenuFavouritesForManager(string username, ITransactionHelper transaction)
        {
            // Only ManagerId is set on the lookup cargo; the employee and setup variants set
            // EmployeeId or SetupId instead.
            var itemCargo = new FavouriteItem { ManagerId = username };
            
            return ListUserMenuFavouriteItems(itemCargo, transaction);
        }

        public List<FavouriteItem> ListMenuFavouritesForEmployee(int employeeId)
        {
            return ListMenuFavouritesForEmployee(employeeId, null);
        }
        
        internal List<FavouriteItem> ListMenuFavouritesForEmployee(int employeeId, ITransactionHelper transaction)
        {
            var itemCargo = new FavouriteItem { EmployeeId = employeeId };
            
            return ListUserMenuFavouriteItems(itemCargo, transaction);
        }
        
        public List<FavouriteItem> ListMenuFavouritesForMenuAccessSetup(int setupId)
        {
            return ListMenuFavouritesForMenuAccessSetup(setupId, null);
        }
        
        internal List<FavouriteItem> ListMenuFavouritesForMenuAccessSetup(int setupId, ITransactionHelper transaction)
        {
            var itemCargo = new FavouriteItem { SetupId = setupId };
            
            return ListUserMenuFavouriteItems(itemCargo, transaction);
        }

        /// <summary>
        /// When the caller passes no transaction, this method owns the one from DataHelper: it
        /// aborts it on failure and finalizes it in finally. A transaction the caller supplied is
        /// left for the caller to finish.
        /// </summary>
        internal List<FavouriteItem> ListUserMenuFavouriteItems(FavouriteItem item, ITransactionHelper transaction)
        {
            Log.TraceEntry(item, transaction);

            var trans = DataHelper.GetTransactionObject(transaction);
            
            try
            {
                var reply = MenuSqlDB.GetUserMenuFavouriteItems(item, trans);
                
                Log.TraceExit(reply);
                return reply;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    // Abort runs before the rethrow, and FinalizeTransaction still runs afterwards
                    // in finally.
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }
        
        public bool UserHasDefaultFavouritesSet(FavouriteUser user)
        {
            return UserHasDefaultFavouritesSet(user, null);
        }

        /// <summary>
        /// Same owned-transaction pattern as ListUserMenuFavouriteItems; the check itself is done
        /// by MenuSqlDB.
        /// </summary>
        internal bool UserHasDefaultFavouritesSet(FavouriteUser user, ITransactionHelper transaction)
        {
            Log.TraceEntry(user, transaction);
            
            var trans = DataHelper.GetTransactionObject(transaction);
            
            try
            {
                var reply = MenuSqlDB.UserHasDefaultFavouritesSet(user, trans);
                Log.TraceExit(reply);
                return reply;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure checking if user has default favourites set", e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }
        
        public void SetUserAsDefaultFavouritesSaved(FavouriteUser user)
        {
            SetUserAsDefaultFavouritesSaved(user, null);
        }

        /// <summary>
        /// Writes the flag through MenuSqlDB using the same owned-transaction pattern. A
        /// caller-supplied transaction is neither aborted nor finalized here.
        /// </summary>
        internal void SetUserAsDefaultFavouritesSaved(FavouriteUser user, ITransactionHelper transaction)
        {
            Log.TraceEntry(user, transaction);
            
            var trans = DataHelper.GetTransactionObject(transaction);
            
            try
            {
                MenuSqlDB.SetUserAsDefaultFavouritesSaved(user, trans);
                
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure setting user with default favourites saved", e);
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Wraps the single item in a list and passes a null transaction, so the shared method
        /// handles the transaction.
        /// </summary>
        public void AddMenuFavouritesForEmployee(WebHovedMenyEnum menuItem, int employeeId, long positionId, MenuAccessCargo usersMenuAccess = null)
        {
            AddMenuFavouritesForEmployee(new List<WebHovedMenyEnum> { menuItem }, employeeId, positionId, null, usersMenuAccess);
        }
        
        internal void AddMenuFavouritesForEmployee(List<WebHovedMenyEnum> menuItems, int employeeId, long positionId, 
            ITransactionHelper transaction, MenuAccessCargo usersMenuAccess = null)
        {
            var itemCargo = new FavouriteItem { EmployeeId = employeeId };
            
            AddMenuFavourites(menuItems, itemCargo, positionId, transaction, usersMenuAccess);
        }
        
        public void AddMenuFavouritesForManager(WebHovedMenyEnum menuItem, string managerId, MenuAccessCargo usersMenuAccess = null)
        {
            AddMenuFavouritesForManager(new List<WebHovedMenyEnum> { menuItem }, managerId, null, usersMenuAccess);
        }
        
        public void AddMenuFavouritesForManager(List<WebHovedMenyEnum> menuItems, string managerId, MenuAccessCargo usersMenuAccess = null)
        {
            AddMenuFavouritesForManager(menuItems, managerId, null, usersMenuAccess);
        }
        
        internal void AddMenuFavouritesForManager(List<WebHovedMenyEnum> menuItems, string managerId, 
            ITransactionHelper transaction, MenuAccessCargo usersMenuAccess = null)
        {
            var itemCargo = new FavouriteItem { ManagerId = managerId };
            
            // The manager path has no position, so the shared AddMenuFavourites receives
            // long.MinValue in that argument.
            AddMenuFavourites(menuItems, itemCargo, long.MinValue, transaction, usersMenuAccess);
        }

        /// <summary>
        /// Public entry point without a transaction; it forwards null so the overload that takes a
        /// transaction handles it.
        /// </summary>
        public void AddMenuFavourites(List<WebHovedMenyEnum> menuItems, FavouriteItem favItem, long positionId, MenuAccessCargo usersMenuAccess = null)
        {
            AddMenuFavourites(menuItems, favItem, positionId, null, usersMenuAccess);
        }
    }
}
