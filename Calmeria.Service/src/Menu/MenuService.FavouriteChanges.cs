/*
 * Manages a user's menu favourites and works out which menu pages and functions a person may
 * reach. Adding favourites first checks access, building it from the person when none is passed.
 * It then expands grouping ids into their descendant items, drops ids already saved and appends
 * the rest after the highest existing order. Deleting a favourite also removes its grouping when
 * it was that grouping's last saved child, and can remove a grouping's descendants too. Grouping
 * is decided only by a numeric id threshold, and parent links come from a flattened copy of the
 * fully built menu.
 */
using SupportLibrary;
using SupportLibrary.Configuration;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Menu;
using Calmeria.Cargo.Person;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Person;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Calmeria.Service;

namespace Calmeria.Service.Menu
{
    public partial class MenuService : AbstractService
    {
        /// <summary>
        /// Saves the given menu ids as favourites for the employee or manager in favItem. Example:
        /// with favourites ordered 2 and 5 and new ids [X, Y], X gets order 6 and Y gets 7. Any id
        /// the user may not reach rejects the whole call, and nothing is written.
        /// </summary>
        internal void AddMenuFavourites(List<WebHovedMenyEnum> menuItems, FavouriteItem favItem, long positionId, ITransactionHelper transaction, MenuAccessCargo usersMenuAccess = null)
        {
            Log.TraceEntry(menuItems, favItem, transaction, usersMenuAccess);

            // When transaction is null, this method owns trans: it aborts it on any exception and
            // finalizes it in the finally block. A caller's transaction is left for the caller to
            // finish.
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Access is loaded only when the caller did not supply it. Setup favourites cannot
                // be resolved from a person, so they must arrive with access already listed.
                if (usersMenuAccess == null)
                {
                    if (favItem.IsSetup)
                        throw new WinTidApplicationException("Adding menu favourites without menu access listed for setup!");
                    
                    // Employees are looked up by the numeric EmployeeId, which is cast to int
                    // here, and managers by the ManagerId string.
                    PersonCargoNew person = favItem.IsEmployee
                        ? PersonService.GetPersonNew((int)favItem.EmployeeId, trans)
                        : PersonService.GetPersonNew(favItem.ManagerId, trans);
                    usersMenuAccess = ListAccessibleMenuItems(person, positionId, trans);
                }

                // The same access cargo is checked against the employee or the manager side,
                // depending on whose favourite this is.
                PageAccesses accessType = favItem.IsEmployee ? PageAccesses.Employee : PageAccesses.Manager;

                var menusYouDontHaveAccessTo = GetMenuIdsYouDontHaveAccessTo(menuItems, usersMenuAccess, accessType);
                if (menusYouDontHaveAccessTo.Count > 0)
                {
                    throw new WinTidApplicationException("Not allowed to set selected items as menu favourites");
                }

                // Grouping ids pick up their child items. The full menu and the current favourites
                // are only loaded when at least one grouping was selected.
                var expandableMenuItems = menuItems.Where(x => IsGroupedTypeMenuId(x)).ToList();

                if (expandableMenuItems.Any())
                {
                    var listOfCurrentFavourites = ListUserMenuFavouriteItems(favItem, trans);
                    var fullMenu = GetBuiltMenuWithAllContents(favItem.ManagerId, favItem.IsEmployee, trans);

                    foreach (WebHovedMenyEnum menuItem in expandableMenuItems)
                    {
                        // menuItems is appended to, not replaced, inside the call. The loop runs
                        // over the separate expandableMenuItems list, so growing menuItems does
                        // not disturb it.
                        AddNodesFromGroupingIfNeedBe(menuItem, listOfCurrentFavourites, fullMenu, ref menuItems);
                    }
                }

                // Expansion can add ids the caller also listed, or that two groupings share.
                // Distinct keeps each id once so no id gets two order slots.
                menuItems = menuItems.Distinct().ToList();

                // Favourites are read again here because the earlier read only happens when a
                // grouping was selected.
                var currentFavourites = ListUserMenuFavouriteItems(favItem, trans);
                // Ids that are already favourites are skipped rather than saved twice.
                var menuItemsToSave = menuItems.Where(x => currentFavourites.Any(y => y.MenuId == x) == false).ToList();

                // Returning here still runs the finally block, so an owned transaction is
                // finalized even when nothing is written.
                if (menuItemsToSave.Count == 0)
                {
                    Log.TraceExit("No menu items to save, doing nothing");
                    return;
                }

                // Favourites without an order are ignored when finding the next slot. If none has
                // an order, numbering starts at 1.
                int nextAvailableOrder = 1;
                if (currentFavourites.Any(x => x.HasOrder))
                {
                    nextAvailableOrder = currentFavourites.Where(x => x.HasOrder).Select(x => (int)x.Order).Max() + 1;
                }

                // Each new row copies the owner ids from favItem, so employee, manager and setup
                // favourites keep the same owner fields.
                var listOfItemsToAdd = menuItemsToSave.Select(
                    (menuId, index) =>
                    new FavouriteItem
                    {
                        EmployeeId = favItem.EmployeeId,
                        ManagerId = favItem.ManagerId,
                        SetupId = favItem.SetupId,
                        Order = nextAvailableOrder + index,
                        MenuId = menuId
                    })
                    .ToList();

                MenuSqlDB.AddUserMenuFavouriteItemsInList(listOfItemsToAdd, trans);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Appends every descendant of groupingId to listToSave, but only if no descendant is
        /// already in listToSave and none is already a saved favourite. If the user picked specific
        /// children of the grouping, or saved some earlier, the grouping adds nothing more.
        /// </summary>
        public static void AddNodesFromGroupingIfNeedBe(WebHovedMenyEnum groupingId, List<FavouriteItem> existingFavourites, MenuCargo fullMenu, ref List<WebHovedMenyEnum> listToSave)
        {
            // The descendant list includes nested grouping ids as well as their leaf items.
            var childrenOfId = ListMenuIdsThatAreChildrenOfId(groupingId, fullMenu);
            foreach (var listId in listToSave)
            {
                if (childrenOfId.Contains(listId))
                {
                    return;
                }
            }
            if (existingFavourites.Any(x => childrenOfId.Contains(x.MenuId)) == false)
            {
                listToSave.AddRange(childrenOfId);
            }
        }

        /// <summary>
        /// Collects the direct children of id and then recurses into each child that is itself a
        /// grouping. Example: if G has children A and H, and H has B and C, the result for G is [A,
        /// H, B, C]. Recursion ends only if the parent links form a tree.
        /// </summary>
        public static List<WebHovedMenyEnum> ListMenuIdsThatAreChildrenOfId(WebHovedMenyEnum id, MenuCargo fullMenu)
        {
            // Distinct applies only to this level's children. Ids found through the recursion are
            // appended without deduplication.
            var allChildIdsFromParent = MenuCargo.GetFlattenedMenuList(fullMenu.Menu)
                .Where(x => x.ParentId == id).Select(x => x.Id).Distinct().ToList();

            var intermediateGroupings = allChildIdsFromParent.Where(x => IsGroupedTypeMenuId(x)).ToList();
            if (intermediateGroupings.Count > 0)
            {
                foreach (var nextId in intermediateGroupings)
                {
                    var childrenOfNextId = ListMenuIdsThatAreChildrenOfId(nextId, fullMenu);
                    allChildIdsFromParent.AddRange(childrenOfNextId);
                }
            }

            return allChildIdsFromParent;
        }

        /// <summary>
        /// Returns the parent of id in the built menu, or null for a top-level item. First throws
        /// InvalidOperationException when id is not in the menu at all.
        /// </summary>
        public static WebHovedMenyEnum? GetGroupingIdForId(WebHovedMenyEnum id, MenuCargo fullMenu)
        {
            return MenuCargo.GetFlattenedMenuList(fullMenu.Menu).First(x => x.Id == id).ParentId;
        }

        /// <summary>
        /// True when id is a favourite and no other favourite lies anywhere under the same parent
        /// grouping. Example: the parent holds A and B, and the favourites are [A, parent]; then
        /// for A this returns true, because the parent id itself is not among its descendants.
        /// </summary>
        public static bool IsLastChildNodeOfExistingMenuGrouping(WebHovedMenyEnum id, MenuCargo fullMenu, List<WebHovedMenyEnum> favourites)
        {
            var parentId = GetGroupingIdForId(id, fullMenu);
            if (parentId.HasValue == false)
                return false;

            List<WebHovedMenyEnum> containedInGroup = ListMenuIdsThatAreChildrenOfId(parentId.Value, fullMenu);

            return CheckIfIsLastNodeOfExistingGrouping(id, favourites, containedInGroup);
        }

        private static bool CheckIfIsLastNodeOfExistingGrouping(WebHovedMenyEnum id, List<WebHovedMenyEnum> favourites, List<WebHovedMenyEnum> containedInGroup)
        {
            return favourites.Contains(id) && containedInGroup.Contains(id) && favourites.Count(x => containedInGroup.Contains(x)) == 1;
        }

        /// <summary>
        /// An id counts as a grouping purely by its numeric value, at or above
        /// MenuIdsWithGroupingsStartFrom. No menu lookup is made.
        /// </summary>
        public static bool IsGroupedTypeMenuId(WebHovedMenyEnum id)
        {
            return (int)id >= MenuIdsWithGroupingsStartFrom;
        }

        /// <summary>
        /// Public entry point. It passes no transaction, so the internal overload opens and
        /// finishes its own.
        /// </summary>
        public void DeleteMenuFavouriteItemForManager(WebHovedMenyEnum menuItem, string username, bool deleteChildren)
        {
            DeleteMenuFavouriteItemForManager(menuItem, username, deleteChildren, null);
        }

        internal void DeleteMenuFavouriteItemForManager(WebHovedMenyEnum menuItem, string username, bool deleteChildren, ITransactionHelper transaction)
        {
            // Only ManagerId is set, so IsEmployee on this item decides the lookups below from
            // that field alone.
            var item = new FavouriteItem { ManagerId = username };
            DeleteMenuFavouriteItem(menuItem, item, deleteChildren, transaction);
        }

        public void DeleteMenuFavouriteItemForEmployee(WebHovedMenyEnum menuItem, int employeeId, bool deleteChildren)
        {
            DeleteMenuFavouriteItemForEmployee(menuItem, employeeId, deleteChildren, null);
        }

        internal void DeleteMenuFavouriteItemForEmployee(WebHovedMenyEnum menuItem, int employeeId, bool deleteChildren, ITransactionHelper transaction)
        {
            var item = new FavouriteItem { EmployeeId = employeeId };
            DeleteMenuFavouriteItem(menuItem, item, deleteChildren, transaction);
        }

        /// <summary>
        /// Removes one favourite and keeps groupings consistent. If it was the last saved child,
        /// its grouping is removed too. With deleteChildren set on a grouping id, its descendants
        /// are removed as well.
        /// </summary>
        internal void DeleteMenuFavouriteItem(WebHovedMenyEnum menuItemToDelete, FavouriteItem favItem, bool deleteChildren, ITransactionHelper transaction)
        {
            Log.TraceEntry(menuItemToDelete, favItem, deleteChildren, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The favourites are captured before the delete, so the last-child check below
                // still sees the item being removed.
                var existingFavs = ListUserMenuFavouriteItems(favItem, trans).Select(item => item.MenuId).ToList();

                // GroupFavourites stands for the whole favourites group. It is never deleted as a
                // row itself, and with deleteChildren it clears every saved favourite.
                bool deletingAll = menuItemToDelete == WebHovedMenyEnum.GroupFavourites;
                if (!deletingAll)
                    MenuSqlDB.DeleteUserMenuFavouriteItems(new List<WebHovedMenyEnum> { menuItemToDelete }, favItem, trans);

                var fullMenu = GetBuiltMenuWithAllContents(favItem.ManagerId, favItem.IsEmployee, trans);

                if (IsLastChildNodeOfExistingMenuGrouping(menuItemToDelete, fullMenu, existingFavs))
                {
                    // Value is safe here, because the last-child check only returns true when a
                    // parent exists.
                    var parentId = GetGroupingIdForId(menuItemToDelete, fullMenu).Value;

                    MenuSqlDB.DeleteUserMenuFavouriteItem(parentId, favItem, trans);
                }

                if (deleteChildren && IsGroupedTypeMenuId(menuItemToDelete))
                {
                    // For a normal grouping, all descendants from the built menu are deleted,
                    // whether or not each one is saved. For GroupFavourites, the captured
                    // favourites are deleted instead.
                    var allMenuIdsToDelete = deletingAll ? existingFavs : ListMenuIdsThatAreChildrenOfId(menuItemToDelete, fullMenu);
                    if (allMenuIdsToDelete.IsNullOrEmpty() == false)
                    {
                        MenuSqlDB.DeleteUserMenuFavouriteItems(allMenuIdsToDelete, favItem, trans);
                    }
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting user menu favourite item", ex);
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

        public void DeleteAllFavouritesForItem(FavouriteItem item)
        {
            DeleteAllFavouritesForItem(item, null);
        }

        /// <summary>
        /// Deletes every favourite owned by favItem in one data-layer call, with the same
        /// transaction ownership as the other methods.
        /// </summary>
        internal void DeleteAllFavouritesForItem(FavouriteItem favItem, ITransactionHelper transaction)
        {
            Log.TraceEntry(favItem, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                MenuSqlDB.DeleteAllFavouritesForItem(favItem, trans);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting user menu favourite item", ex);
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
        /// Returns access cargo built from the page map alone, with no available menu ids or
        /// functions filled in.
        /// </summary>
        public static MenuAccessCargo GetBaseMenuAccessCargo()
        {
            Log.TraceEntry();
            try
            {
                MenuAccessCargo accessCargo = new MenuAccessCargo(PagePropertiesMap);
                Log.TraceExit(accessCargo);
                return accessCargo;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure getting base menu access cargo", ex);
                throw;
            }
        }

        public MenuAccessCargo ListAccessibleMenuItemsExcludeEmployee(PersonCargoNew person)
        {
            // Int64.MinValue is the sentinel that skips the employee branch, so only manager
            // functions can be filled.
            return ListAccessibleMenuItems(person, Int64.MinValue, null);
        }

        public MenuAccessCargo ListAccessibleMenuItemsIncludeEmployee(PersonCargoNew person, long positionId)
        {
            return ListAccessibleMenuItems(person, positionId, null);
        }

        /// <summary>
        /// Fills employee menu ids from the position's application options, and manager functions
        /// from the user's permission groups. Int64.MinValue as positionId leaves employee menus
        /// unset.
        /// </summary>
        internal MenuAccessCargo ListAccessibleMenuItems(PersonCargoNew person, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(person, transaction);

            var trans = DataHelper.GetTransactionObject(transaction);
            var menuAccess = new MenuAccessCargo(PagePropertiesMap);
            try
            {
                bool checkInternetAccess = false;

                if (person.IsAnsatt && positionId != Int64.MinValue)
                {
                    EmployeePositionCargo posCargo = person.Employee.GetPositionByPositionId(positionId);
                    ApplikasjonOppsettCargo applicationOptions = OppsettService.HentApplikasjonOppsett(posCargo, trans);
                    // When the internet check is enabled and the position only allows internet
                    // registration, the person gets no manager functions below, even if they are
                    // also a user.
                    checkInternetAccess = Settings.CheckInternetAccess && (applicationOptions?.AllowOnlyRegistrationFromInternet == true);
                    menuAccess.AvailableMenuIds = AvailableMenuIdsForEmployee(posCargo, applicationOptions, trans);
                    
                }
                if (person.IsBruker && !checkInternetAccess)
                {
                    menuAccess.AvailableFunctions = AvailableFunctionsForManager(person, trans);
                }
                
                Log.TraceExit(menuAccess);
                return menuAccess;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

        private TilgangsRettigheter[] AvailableFunctionsForManager(PersonCargoNew person, ITransactionHelper t)
        {
            // Takes the group ids from pairs whose first value matches BrukerId, ignoring letter
            // case. Pairs for other user ids are ignored.
            var permissionGroups = person.BrukerBrukergruppeList.Where(x => string.Equals(x.First.ToLower(), person.BrukerId.ToLower())).Select(x => x.Second).ToArray();
            // Function codes that are not defined in TilgangsRettigheter are dropped rather than
            // cast. A function granted by two groups appears twice.
            return GrunndataService.ListBrukerGruppeCargo(t).Where<KeyValuePair<int, BrukerGruppeCargo>>(x => permissionGroups.Contains(x.Key)).
                Select(x => x.Value.BrukerGruppeFunksjonListe)
                .SelectMany(x => x.Where(z => Enum.IsDefined(typeof(TilgangsRettigheter), z.Second)).Select(y => (TilgangsRettigheter)y.Second))
                .ToArray();
        }

        /// <summary>
        /// Returns the menu ids the position may open. With the internet check on, internet-only
        /// registration limits the list to Registration, and only if that menu is configured. No
        /// internet access gives an empty list.
        /// </summary>
        private int[] AvailableMenuIdsForEmployee(EmployeePositionCargo posCargo, ApplikasjonOppsettCargo applicationOptions, ITransactionHelper t)
        {
            if (Settings.CheckInternetAccess && applicationOptions != null)
            {
                if (applicationOptions.AllowOnlyRegistrationFromInternet)
                {
                    // If Registration is not among the configured menu keys, this returns an empty
                    // array.
                    return applicationOptions.MenyListe.Keys.Where(x => x == (int)WebHovedMenyEnum.Registration).ToArray();
                }
                else if (!applicationOptions.AllowInternetAccess)
                {
                    return new int[] { };
                }
            }

            // Missing options give an empty employee menu.
            if (applicationOptions == null)
                return new int[] { };

            return applicationOptions.MenyListe.Keys.Where(menuId => 
            {
                // The health registration page is shown only when the position has a project setup
                // and that setup exists. A missing setup hides the page instead of failing the
                // whole list.
                if (menuId == (int)WebHovedMenyEnum.HelseReg)
                {
                    try
                    {
                        // Int32.MinValue marks a position without a project setup, which hides the
                        // page.
                        int healthRegistrationSetup = posCargo.ProjectSetupId;
                        if (healthRegistrationSetup == Int32.MinValue)
                            return false;

                        // Only a missing setup hides the page. Any other exception from this
                        // lookup propagates and fails the whole call.
                        OppsettService.HentOppsett(oppsettCargoTypeEnum.Prosjekt, healthRegistrationSetup, t);
                    }
                    catch (CouldNotFindSetupException)
                    {
                        return false;
                    }
                }
                return true;
            }).ToArray();
        }

        /// <summary>
        /// Public entry point that forwards to the overload with a null transaction, so that
        /// overload manages its own.
        /// </summary>
        public MenuCargo DeleteMenuFavouriteItemWithFunctionIds(string managerId, List<int> functionIds, List<WebHovedMenyEnum> existingFavourites, WebHovedMenyEnum menuItemToDelete, bool deleteChildren, List<OrderingInfo> ordering)
        {
            return DeleteMenuFavouriteItemWithFunctionIds(managerId, functionIds, existingFavourites, menuItemToDelete, deleteChildren, ordering, null);
        }
    }
}
