/*
 * Edits a user's favourite menu entries and their stored ordering, and returns a menu filtered by
 * the caller's function ids. The add and delete paths build the full menu once and work out the
 * new list of favourite ids, adding or dropping grouping nodes and their children. They then hand
 * that list to GetMenuFilteredByFunctionIds, which filters the menu, applies ordering overrides
 * and attaches the favourites. The save paths load the stored favourites and write back only those
 * whose order changed. Each method that calls DataHelper.GetTransactionObject aborts and finalizes
 * the transaction only when the caller passed none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Menu;
using Calmeria.DataAccess.Konfigurasjon;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Menu
{
    public partial class MenuService : AbstractService
    {
        /// <summary>
        /// Builds the new favourite list by subtraction from existingFavourites, then delegates the
        /// filtering to GetMenuFilteredByFunctionIds with the already built full menu.
        /// </summary>
        internal MenuCargo DeleteMenuFavouriteItemWithFunctionIds(string managerId, List<int> functionIds, List<WebHovedMenyEnum> existingFavourites, WebHovedMenyEnum menuItemToDelete, bool deleteChildren, List<OrderingInfo> ordering, ITransactionHelper transaction)
        {
            Log.TraceEntry(functionIds, existingFavourites, menuItemToDelete, deleteChildren, ordering, transaction);
            // A caller-supplied transaction is reused and left for the caller to abort or
            // finalize, because the catch and finally blocks only act when transaction is null.
            ITransactionHelper transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The full menu is built once and passed on, so the non-null check in
                // GetMenuFilteredByFunctionIds skips building it a second time.
                var fullMenu = GetBuiltMenuWithAllContents(managerId, false, transactionToUse);
                // Every occurrence of the deleted id is removed, so existing [A, B, A] with A
                // deleted leaves [B].
                var idsToKeep = existingFavourites.Where(x => x != menuItemToDelete).ToList();

                // When this returns true, the grouping id that GetGroupingIdForId finds for the
                // deleted item is removed from the kept ids as well.
                if (IsLastChildNodeOfExistingMenuGrouping(menuItemToDelete, fullMenu, existingFavourites))
                {
                    var idToAlsoDelete = GetGroupingIdForId(menuItemToDelete, fullMenu);
                    idsToKeep = idsToKeep.Where(x => x != idToAlsoDelete).ToList();
                }

                // Child removal only happens when the caller asks for it and the deleted id is a
                // grouping type, and it runs after the grouping check above.
                if (deleteChildren && IsGroupedTypeMenuId(menuItemToDelete))
                {
                    // GroupFavourites treats every existing favourite as its child, so idsToKeep
                    // ends up empty in that case.
                    var deleteAllFavourites = menuItemToDelete == WebHovedMenyEnum.GroupFavourites;
                    var childrenIdsToDelete = deleteAllFavourites ? existingFavourites : ListMenuIdsThatAreChildrenOfId(menuItemToDelete, fullMenu);

                    idsToKeep = idsToKeep.Where(x => !childrenIdsToDelete.Contains(x)).ToList();
                }

                var result = GetMenuFilteredByFunctionIds(managerId, functionIds, idsToKeep, fullMenu, ordering, transactionToUse);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting menu favourite items from function-id-based menu", e);
                if (transaction == null)
                {
                    transactionToUse.Abort();
                }
                // The bare throw rethrows the original exception with its stack trace after an
                // owned transaction has been aborted.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToUse.FinalizeTransaction();
                }
            }
        }

        public MenuCargo GetMenuFilteredByFunctionIds(string managerId, List<int> functionIds, List<WebHovedMenyEnum> favourites, MenuCargo fullMenu, List<OrderingInfo> ordering)
        {
            return GetMenuFilteredByFunctionIds(managerId, functionIds, favourites, fullMenu, ordering, null);
        }

        /// <summary>
        /// Filters fullMenu down to the requested functions, copies Order values from ordering onto
        /// matching items, and attaches the favourites found in the unfiltered menu. A null
        /// fullMenu is built here inside the transaction.
        /// </summary>
        internal MenuCargo GetMenuFilteredByFunctionIds(string managerId, List<int> functionIds, List<WebHovedMenyEnum> favourites, MenuCargo fullMenu, List<OrderingInfo> ordering, ITransactionHelper transaction)
        {
            Log.TraceEntry(functionIds, transaction, favourites, fullMenu, ordering);
            ITransactionHelper transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (fullMenu == null)
                {
                    fullMenu = GetBuiltMenuWithAllContents(managerId, false, transactionToUse);
                }

                // Ids with no matching TilgangsRettigheter member are dropped and duplicates
                // collapsed, so [3, 3, 999] with only 3 defined yields one entry for 3.
                var wantedFunctions = functionIds.Where(x => Enum.IsDefined(typeof(TilgangsRettigheter), x)).Distinct().Select(x => (TilgangsRettigheter) x).ToList();

                var menuAccessCargo = new MenuAccessCargo(PagePropertiesMap){AvailableFunctions = wantedFunctions.ToArray()};
                var filteredMenu = new MenuCargo(FilterMenuElementsForManager(fullMenu, menuAccessCargo));
                // A null or empty ordering leaves every item's Order as built. Items with no
                // matching Id keep their Order, and when several ordering entries share an Id the
                // first one wins.
                if (!ordering.IsNullOrEmpty())
                {
                    MenuCargo.GetFlattenedMenuList(filteredMenu.Menu).ForEach(x =>
                                                                         {
                                                                             if (ordering.Any(y => x.Id == y.Id))
                                                                             {
                                                                                 x.Order = ordering.First(y => x.Id == y.Id).Order;
                                                                             }
                                                                         });
                }

                var existingFavourites = new List<FavouriteItem>();
                if (!favourites.IsNullOrEmpty())
                {
                    // The favourites are looked up in fullMenu rather than filteredMenu. Requested
                    // ids that do not appear in the flattened full menu produce no FavouriteItem.
                    existingFavourites = MenuCargo.GetFlattenedMenuList(fullMenu.Menu).Where(x => favourites.Contains(x.Id)).Select(x => new FavouriteItem { MenuId = x.Id, Order = x.Order }).ToList();
                }

                SetFavouritesMenu(filteredMenu, existingFavourites);

                Log.TraceExit(filteredMenu);
                return filteredMenu;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionToUse.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToUse.FinalizeTransaction();
                }
            }
        }

        public MenuCargo AddMenuFavouritesWithFunctionIds(string managerId, List<int> functionIds, List<WebHovedMenyEnum> existingFavourites, List<WebHovedMenyEnum> favouritesToAdd, List<OrderingInfo> ordering)
        {
            return AddMenuFavouritesWithFunctionIds(managerId, functionIds, existingFavourites, favouritesToAdd, ordering, null);
        }

        /// <summary>
        /// Expands any grouping ids in favouritesToAdd into their nodes, merges the result with the
        /// existing favourites and returns the filtered menu built from that merged list.
        /// </summary>
        internal MenuCargo AddMenuFavouritesWithFunctionIds(string managerId, List<int> functionIds, List<WebHovedMenyEnum> existingFavourites, List<WebHovedMenyEnum> favouritesToAdd, 
            List<OrderingInfo> ordering, ITransactionHelper transaction)
        {
            Log.TraceEntry(functionIds, existingFavourites, favouritesToAdd, ordering, transaction);
            ITransactionHelper transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                var fullMenu = GetBuiltMenuWithAllContents(managerId, false, transactionToUse);

                // Only grouping-type ids need expansion, and when there are none the flattened
                // menu is not walked at all.
                var groupsInFavouritesToAdd = favouritesToAdd.Where(x => IsGroupedTypeMenuId(x)).ToList();
                if (groupsInFavouritesToAdd.Any())
                {
                    // These items carry only MenuId. They serve as the reference set that
                    // AddNodesFromGroupingIfNeedBe checks the grouping's nodes against.
                    var existingFavouriteItems = MenuCargo.GetFlattenedMenuList(fullMenu.Menu).Where(x => existingFavourites.Contains(x.Id)).Select(x => new FavouriteItem { MenuId = x.Id }).ToList();

                    foreach (var groupingId in groupsInFavouritesToAdd)
                    {
                        // favouritesToAdd is passed by ref, so the helper may replace the list,
                        // which is still being read by the Distinct call below.
                        AddNodesFromGroupingIfNeedBe(groupingId, existingFavouriteItems, fullMenu, ref favouritesToAdd);
                    }
                }

                favouritesToAdd = favouritesToAdd.Distinct().ToList();
                // New ids come first and existing ids follow, with duplicates removed: adding [C,
                // A] to existing [A, B] gives [C, A, B].
                var totalListOfFavourites = favouritesToAdd.Concat(existingFavourites).Distinct().ToList();

                var result = GetMenuFilteredByFunctionIds(managerId, functionIds, totalListOfFavourites, fullMenu, ordering, transactionToUse);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure adding a new favourite to a function-id-based menu", e);
                if (transaction == null)
                {
                    transactionToUse.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToUse.FinalizeTransaction();
                }
            }
        }

        public void SaveFavouriteMenuOrderingForManager(List<FavouriteItem> orderedFlattenedMenu, string managerId)
        {
            SaveFavouriteMenuOrderingForManager(orderedFlattenedMenu, managerId, null);
        }

        /// <summary>
        /// The FavouriteItem holds only ManagerId and serves as the owner key for loading and
        /// saving the stored favourites.
        /// </summary>
        internal void SaveFavouriteMenuOrderingForManager(List<FavouriteItem> orderedFlattenedMenu, string managerId, ITransactionHelper transaction)
        {
            var user = new FavouriteItem { ManagerId = managerId };
            SaveFavouriteMenuOrdering(orderedFlattenedMenu, user, transaction);
        }


        public void SaveFavouriteMenuOrderingForEmployee(List<FavouriteItem> orderedFlattenedMenu, int employeeId)
        {
            SaveFavouriteMenuOrderingForEmployee(orderedFlattenedMenu, employeeId, null);
        }

        /// <summary>
        /// The FavouriteItem holds only EmployeeId and acts as the owner key, in the same way as in
        /// the manager variant.
        /// </summary>
        internal void SaveFavouriteMenuOrderingForEmployee(List<FavouriteItem> orderedFlattenedMenu, int employeeId, ITransactionHelper transaction)
        {
            var user = new FavouriteItem { EmployeeId = employeeId };
            SaveFavouriteMenuOrdering(orderedFlattenedMenu, user, transaction);
        }


        public void DeleteUserLastSetFavourites(FavouriteUser user)
        {
            DeleteUserLastSetFavourites(user, null);
        }

        /// <summary>
        /// Passes the user straight to MenuSqlDB inside the same owned-or-supplied transaction
        /// pattern, with no checks or changes of its own.
        /// </summary>
        internal void DeleteUserLastSetFavourites(FavouriteUser user, ITransactionHelper transaction)
        {
            Log.TraceEntry(user, transaction);
            ITransactionHelper transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                MenuSqlDB.DeleteUserLastSetFavourites(user, transactionToUse);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionToUse.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToUse.FinalizeTransaction();
                }
            }
        }

        public void SaveFavouriteMenuOrdering(List<FavouriteItem> menuItemsWithOrder, FavouriteItem item)
        {
            SaveFavouriteMenuOrdering(menuItemsWithOrder, item, null);
        }

        /// <summary>
        /// Writes the new order only for stored favourites whose Order differs from the submitted
        /// value, so unchanged items cost no database call.
        /// </summary>
        internal void SaveFavouriteMenuOrdering(List<FavouriteItem> menuItemsWithOrder, FavouriteItem item, ITransactionHelper transaction)
        {
            Log.TraceEntry(menuItemsWithOrder, item, transaction);
            ITransactionHelper transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                // An empty list returns before anything is loaded, and the finally block still
                // finalizes an owned transaction. A null list throws inside the try, so an owned
                // transaction is aborted.
                if (menuItemsWithOrder.Count == 0)
                {
                    Log.TraceExit();
                    return;
                }

                var existingFavourites = ListUserMenuFavouriteItems(item, transactionToUse);
                // One MenuSqlDB.SaveFavouriteMenuOrdering call is made for each changed item, and
                // all of them run in the same transaction.
                GetOrderChangedFavourites(menuItemsWithOrder, existingFavourites).ForEach(favouriteToSave => MenuSqlDB.SaveFavouriteMenuOrdering(favouriteToSave, item, transactionToUse));

                Log.TraceExit();
                return;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionToUse.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToUse.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Loops over the stored favourites, not the submitted ones, so submitted items with no
        /// stored counterpart are ignored. The returned objects are the submitted items, carrying
        /// the new Order values.
        /// </summary>
        private List<FavouriteItem> GetOrderChangedFavourites(List<FavouriteItem> orderedFavourites, List<FavouriteItem> existingFavourites)
        {
            var result = new List<FavouriteItem>();
            foreach (var favourite in existingFavourites)
            {
                // The submitted item's own flags choose which owner id must match, checked in the
                // order IsManager, IsEmployee, IsSetup. An item with none of these flags set never
                // matches.
                var matchingFavouriteCandidate = orderedFavourites.FirstOrDefault(x => x.MenuId == favourite.MenuId && (x.IsManager
                            ? x.ManagerId == favourite.ManagerId
                            : x.IsEmployee 
                            ? x.EmployeeId == favourite.EmployeeId
                            : x.IsSetup 
                            ? x.SetupId == favourite.SetupId
                            : false));

                // A stored favourite with no matching submitted item is logged at Info level and
                // skipped, so it is never saved.
                if (matchingFavouriteCandidate == null)
                {
                    ((ILog)Log).Info($"Tried to update favourite for menuid {favourite.MenuId} while not having it as a favourite");
                    continue;
                }

                // Example: stored A with order 1 and B with order 2, submitted A with 1 and B with
                // 3, gives a result containing only the submitted B with Order 3.
                if (matchingFavouriteCandidate.Order != favourite.Order)
                {
                    result.Add(matchingFavouriteCandidate);
                }
            }

            return result;
        }

        /// <summary>
        /// Concatenates the section build lists in a fixed order, which is the order the items
        /// appear in the result. The activity-production section is empty without
        /// productionLicense, and null entries are removed after concatenation.
        /// </summary>
        private static List<MenuBuildItem> GetCompleteManagerBuildList(string managerId, List<ExternalLinkCargo> externalLinks, bool productionLicense, bool accessToProjectApproval, string versionHistoryLink)
        {
            var buildListPersonalia = GetBuildListForPersonalia();
            var buildListForOrganization = GetBuildListForOrganization();
            var buildListForFollowUp = GetBuildListForFollowUp();
            var buildListForWorkingHourRegulations = GetBuildListForWorkingHourRegulations();
            var buildListForRegisterOfCodes = GetBuildListForRegisterOfCodes();
            var buildListForActivityProduction = productionLicense ? GetBuildListForActivityProduction(accessToProjectApproval) : new List<MenuBuildItem>();
            var buildListForReports = GetBuildListForReports(managerId, externalLinks, productionLicense);
            var buildListForSystemSettings = GetBuildListForSystemSettings();
            var buildListForImportExport = GetBuildListForImportExport();
            var buildListForStaffing = GetBuildListForStaffing();
            var buildBuildListForHelp = GetBuildListForHelp(versionHistoryLink);

            return buildListPersonalia
                .Concat(buildListForOrganization)
                .Concat(buildListForFollowUp)
                .Concat(buildListForWorkingHourRegulations)
                .Concat(buildListForRegisterOfCodes)
                .Concat(buildListForActivityProduction)
                .Concat(buildListForReports)
                .Concat(buildListForSystemSettings)
                .Concat(buildListForImportExport)
                .Concat(buildListForStaffing)
                .Concat(buildBuildListForHelp)
                .Where(x => x != null)
                .ToList();
        }
    }
}
