/*
 * Reads and writes per-user menu favourites in user_favourites_menu, and the per-user mark in
 * menu_fav_created that records when default favourites were saved. Most methods work the same
 * way. They build SQL text with placeholders, pick the owner column (employee_id, manager_id or
 * setup_id) from the flags on the passed item or user, bind every value as a named parameter, and
 * run the command either on its own or inside the caller's transaction. The owner is chosen by the
 * first true flag, in the order employee, manager, setup. An object with several flags set is
 * therefore treated as the first one. The class declares no state of its own beyond a static trace
 * logger, and each call asks DataHelper.GetDataHelperObject for its helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo.Menu;
using Calmeria.DataAccess.Felles;
using System.Text;
using SupportLibrary.Logging;
using Calmeria;
using Debugger = System.Diagnostics.Debugger;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Konfigurasjon
{
    public class MenuSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Shared trace logger. Each method except the single-item delete wrapper logs entry and
        /// exit through it. Methods with a catch block also log the failure before rethrowing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(MenuSqlDB));

        /// <summary>
        /// Hents en brukers favoritt items fra db
        /// </summary>
        /// <param name="favItem">Bruker informasjonen</param>
        /// <param name="transaction">transaksjon</param>
        /// <returns>list over bruker sine favoritt items</returns>
        public List<FavouriteItem> GetUserMenuFavouriteItems(FavouriteItem favItem, ITransactionHelper transaction)
        {
            Log.TraceEntry(favItem, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // The {0} placeholder is filled with the owner column below, while the id stays a
            // bound parameter. For an employee the text becomes SELECT menu_id, ordering FROM
            // user_favourites_menu WHERE employee_id = <id parameter> ORDER BY ordering.
            string fetchUserItems = "SELECT menu_id, ordering FROM user_favourites_menu WHERE {0} = " + DataHelper.GetParameterName("id");

            try
            {
                // Holds exactly one parameter, the owner id. All three branches below use the same
                // name "id", so only the column in the text changes.
                List<IDataParameter> parameterList = new List<IDataParameter>(1);

                string queryString = null;

                // The first true flag wins: employee, then manager, then setup. Manager ids are
                // strings and go through EmptyString2Null, while employee and setup ids are
                // nullable ints and go through NullableInt2Null.
                if (favItem.IsEmployee)
                {
                    queryString = string.Format(fetchUserItems, "employee_id");
                    parameterList.Add(DataHelper.GetParameter("id", DataHelper.NullableInt2Null(favItem.EmployeeId)));
                }
                else if (favItem.IsManager)
                {
                    queryString = string.Format(fetchUserItems, "manager_id");
                    parameterList.Add(DataHelper.GetParameter("id", DataHelper.EmptyString2Null(favItem.ManagerId)));
                }
                else if (favItem.IsSetup)
                {
                    queryString = string.Format(fetchUserItems, "setup_id");
                    parameterList.Add(DataHelper.GetParameter("id", DataHelper.NullableInt2Null(favItem.SetupId)));
                }

                //Må hente i orden
                queryString += " ORDER BY ordering";

                List<FavouriteItem> allItems = new List<FavouriteItem>();
                // With no transaction the command runs on its own. Otherwise it runs through the
                // caller's transaction, so the read takes part in work the caller later commits or
                // rolls back.
                reader = transaction == null ? 
                                        dataHelper.ExecuteReader(CommandType.Text, queryString, parameterList.ToArray())
                                        : dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, parameterList.ToArray());
                while (reader.Read())
                {
                    // menu_id is read with Null2IntMin and cast to WebHovedMenyEnum. ordering is
                    // read with Object2NullableInt and kept as a nullable int on the item.
                    WebHovedMenyEnum menuId = (WebHovedMenyEnum)DataHelper.Null2IntMin(reader[0]);
                    int? ordering = DataHelper.Object2NullableInt(reader[1]);

                    // Each result copies all three owner ids from the query item rather than from
                    // the row, because the query reads only menu_id and ordering.
                    FavouriteItem theItem = new FavouriteItem()
                    {
                        MenuId = menuId,
                        Order = ordering,
                        EmployeeId = favItem.EmployeeId,
                        ManagerId = favItem.ManagerId,
                        SetupId = favItem.SetupId
                    };

                    allItems.Add(theItem);
                }
                Log.TraceExit(allItems);
                return allItems;
            }
            catch (Exception e)
            {
                // Logs and rethrows with a bare throw, so the caller gets the original exception
                // and stack trace.
                Log.TraceCatch("Failure fetching users favourite items from db", e);
                throw;
            }
            finally
            {
                // Closed in finally so the reader is released on success and on error. It is still
                // null if ExecuteReader itself threw, hence the check.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }


        /// <summary>
        /// legg til en liste over favoritter
        /// </summary>
        /// <param name="listOfFavourites">liste over favoritter</param>
        /// <param name="transaction">trans</param>
        public void AddUserMenuFavouriteItemsInList(List<FavouriteItem> listOfFavourites, ITransactionHelper transaction)
        {
            Log.TraceEntry(listOfFavourites, transaction);

            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Builds one multi-row INSERT. The VALUES list becomes a derived table named SUB,
            // whose columns are selected in the same order as the insert's column list. Each tuple
            // must therefore list menu id, employee id, manager id, order and setup id in exactly
            // that order.
            string insertString = @"
            INSERT INTO user_favourites_menu (menu_id, employee_id, manager_id, ordering, setup_id)
                SELECT * FROM (VALUES {0}) SUB (menu_id, employee_id, manager_id, ordering, setup_id) ";

            try
            {
                StringBuilder valueString = new StringBuilder();
                List<IDataParameter> parameters = new List<IDataParameter>();

                // prefix is empty before the first tuple and a comma afterwards. c numbers the
                // tuples so parameter names stay unique across rows.
                string prefix = "";
                int c = 0;
                listOfFavourites.ForEach(item =>
                {
                    // For two items the text is
                    // (MenuId0,EmployeeId0,ManagerId0,Order0,SetupId0),(MenuId1,EmployeeId1,ManagerId1,Order1,SetupId1),
                    // with each name passed through GetParameterName.
                    valueString.AppendFormat("{0}(" + DataHelper.GetParameterName(string.Format("MenuId{0}", c)) + ","
                                                    + DataHelper.GetParameterName(string.Format("EmployeeId{0}", c)) + ","
                                                    + DataHelper.GetParameterName(string.Format("ManagerId{0}", c)) + ","
                                                    + DataHelper.GetParameterName(string.Format("Order{0}", c)) + ","
                                                    + DataHelper.GetParameterName(string.Format("SetupId{0}", c)) + ")", prefix);
                    prefix = ",";

                    // The parameters reuse the exact names written into the tuple, five per item.
                    // Item values are bound here and never written into the SQL text. MenuId is
                    // bound as the enum value itself.
                    parameters.Add(DataHelper.GetParameter(string.Format("MenuId{0}", c), item.MenuId));
                    parameters.Add(DataHelper.GetParameter(string.Format("EmployeeId{0}", c), DataHelper.NullableInt2Null(item.EmployeeId)));
                    parameters.Add(DataHelper.GetParameter(string.Format("ManagerId{0}", c), DataHelper.EmptyString2Null(item.ManagerId)));
                    parameters.Add(DataHelper.GetParameter(string.Format("Order{0}", c), DataHelper.NullableInt2Null(item.Order)));
                    parameters.Add(DataHelper.GetParameter(string.Format("SetupId{0}", c), DataHelper.NullableInt2Null(item.SetupId)));
                    // Incremented only after all five parameters for this item are added, so the
                    // tuple and its parameters share one suffix.
                    c++;
                });

                // Only the tuple text built from generated parameter names is formatted into the
                // statement. All rows are inserted by a single command.
                string queryString = string.Format(insertString, valueString);

                // The whole batch runs in one statement, either alone or inside the caller's
                // transaction.
                reader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, queryString, parameters.ToArray())
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, parameters.ToArray());

                Log.TraceExit();
                return;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure inserting data into user_favourites table", e);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// slett en favoritt
        /// </summary>
        /// <param name="menuIdToDelete">item to delete</param>
        /// <param name="item">bruker som det skal slettes for</param>
        /// <param name="transaction">transaksjon</param>
        public void DeleteUserMenuFavouriteItem(WebHovedMenyEnum menuIdToDelete, FavouriteItem item, ITransactionHelper transaction)
        {
            // Wraps the single menu id in a one-element list, so one IN-clause delete serves both
            // the single and the list case.
            this.DeleteUserMenuFavouriteItems(new List<WebHovedMenyEnum>() { menuIdToDelete}, item, transaction);
        }

        /// <summary>
        /// Deletes the given favourites for the user.
        /// </summary>
        /// <param name="menuIdsToDelete">items to delete</param>
        /// <param name="item">bruker som det skal slettes for</param>
        /// <param name="transaction">transaksjon</param>
        public void DeleteUserMenuFavouriteItems(List<WebHovedMenyEnum> menuIdsToDelete, FavouriteItem item, ITransactionHelper transaction)
        {
            Log.TraceEntry(menuIdsToDelete, item, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            string insertString = "DELETE FROM user_favourites_menu WHERE ({0}) AND {1}";

            try
            {
                // SQLHelper.ExpandInClauseAndParameterList returns the expanded clause together
                // with its parameter list. The owner parameter is then appended to that same list,
                // so one array carries every value.
                QueryWithParameters inClause = SQLHelper.ExpandInClauseAndParameterList("menu_id IN ({0})", menuIdsToDelete);

                string restOfStatement = null;

                if (item.IsEmployee)
                {
                    restOfStatement = "employee_id = " + DataHelper.GetParameterName("EmployeeId");
                    inClause.Parameters.Add(DataHelper.GetParameter("EmployeeId", DataHelper.NullableInt2Null(item.EmployeeId)));
                }
                else if (item.IsManager)
                {
                    restOfStatement = "manager_id = " + DataHelper.GetParameterName("ManagerId");
                    inClause.Parameters.Add(DataHelper.GetParameter("ManagerId", DataHelper.EmptyString2Null(item.ManagerId)));
                }
                else if (item.IsSetup)
                {
                    restOfStatement = "setup_id = " + DataHelper.GetParameterName("SetupId");
                    inClause.Parameters.Add(DataHelper.GetParameter("SetupId", DataHelper.NullableInt2Null(item.SetupId)));
                }

                // The owner condition limits the delete to the given user. Rows with the same menu
                // ids that belong to other owners stay.
                string queryString = string.Format(insertString, inClause.Query, restOfStatement);

                reader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, queryString, inClause.Parameters.ToArray())
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, inClause.Parameters.ToArray());

                Log.TraceExit();
                return;
            }
            finally
            {
                // There is no catch here, so failures go straight to the caller without a
                // TraceCatch entry. The finally only closes the reader.
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Delete the mark that the user has saved default favourites
        /// </summary>
        /// <param name="user">bruker som det skal slettes for</param>
        /// <param name="transaction">transaksjon</param>
        public void DeleteUserLastSetFavourites(FavouriteUser user, ITransactionHelper transaction)
        {
            Log.TraceEntry(user, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Removes the owner's rows in menu_fav_created. These are the mark rows that
            // UserHasDefaultFavouritesSet counts and SetUserAsDefaultFavouritesSaved inserts. Only
            // the employee and manager branches exist here.
            string insertString = "DELETE FROM menu_fav_created WHERE {0}";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>();

                string restOfStatement = null;

                if (user.IsEmployee)
                {
                    restOfStatement = "employee_id = " + DataHelper.GetParameterName("EmployeeId");
                    parameters.Add(DataHelper.GetParameter("EmployeeId", DataHelper.NullableInt2Null(user.EmployeeId)));
                }
                else if (user.IsManager)
                {
                    restOfStatement = "manager_id = " + DataHelper.GetParameterName("ManagerId");
                    parameters.Add(DataHelper.GetParameter("ManagerId", DataHelper.EmptyString2Null(user.ManagerId)));
                }
                
                string queryString = string.Format(insertString, restOfStatement);

                reader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, queryString, parameters.ToArray())
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, parameters.ToArray());

                Log.TraceExit();
                return;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Foretar en søking for å finne ut om en bruker har lagret favoritter for default visning.
        /// </summary>
        /// <param name="user">bruker som det gjøres søking for</param>
        /// <param name="transaction">transaksjon</param>
        /// <returns>True hvis bruker har lagret favoritter, false hvis ingen funnet</returns>
        public bool UserHasDefaultFavouritesSet(FavouriteUser user, ITransactionHelper transaction)
        {
            Log.TraceEntry(user, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Counts the owner's mark rows instead of fetching them, so one scalar comes back.
            string insertString = "SELECT COUNT(*) FROM menu_fav_created WHERE {0}";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>();

                string restOfStatement = null;

                if (user.IsEmployee)
                {
                    restOfStatement = "employee_id = " + DataHelper.GetParameterName("EmployeeId");
                    parameters.Add(DataHelper.GetParameter("EmployeeId", DataHelper.NullableInt2Null(user.EmployeeId)));
                }
                else if (user.IsManager)
                {
                    restOfStatement = "manager_id = " + DataHelper.GetParameterName("ManagerId");
                    parameters.Add(DataHelper.GetParameter("ManagerId", DataHelper.EmptyString2Null(user.ManagerId)));
                }

                string queryString = string.Format(insertString, restOfStatement);

                // ExecuteScalar returns the single COUNT(*) value, which is converted with
                // Convert.ToInt32. The reader declared above is never assigned in this method.
                int count = transaction == null ?
                    Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, queryString, parameters.ToArray()))
                    : Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, queryString, parameters.ToArray()));

                // Any count above zero gives true. For example, 1 after one
                // SetUserAsDefaultFavouritesSaved call, or 2 after two calls without a delete in
                // between.
                bool returnvalue = count > 0;

                Log.TraceExit(returnvalue);
                return returnvalue;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }


        /// <summary>
        /// Sets the user as default favourites saved in db
        /// </summary>
        /// <param name="user">To set for</param>
        /// <param name="transaction">trans</param>
        public void SetUserAsDefaultFavouritesSaved(FavouriteUser user, ITransactionHelper transaction)
        {
            Log.TraceEntry(user, transaction);

            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Writes employee_id and manager_id together without checking the IsEmployee or
            // IsManager flags, and writes no setup_id. date_when_set records when the call was
            // made.
            string insertString = "INSERT INTO menu_fav_created (employee_id, manager_id, date_when_set) " +
                                              "VALUES(" + DataHelper.GetParameterName("EmployeeId") + "," + DataHelper.GetParameterName("ManagerId") + "," +  DataHelper.GetParameterName("Now") + ")";
            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("EmployeeId", DataHelper.NullableInt2Null(user.EmployeeId)),
                    DataHelper.GetParameter("ManagerId", DataHelper.EmptyString2Null(user.ManagerId)),
                    DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now))
                };

                reader = transaction == null ?
                                        dataHelper.ExecuteReader(CommandType.Text, insertString, parameters.ToArray())
                                        : dataHelper.ExecuteReader(transaction, CommandType.Text, insertString, parameters.ToArray());
                Log.TraceExit();
                return;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure inserting data into user_favourites table", e);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Delete all the user's favourites
        /// </summary>
        /// <param name="item">bruker som det skal slettes for</param>
        /// <param name="transaction">transaksjon</param>
        public void DeleteAllFavouritesForItem(FavouriteItem item, ITransactionHelper transaction)
        {
            Log.TraceEntry(item, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Unlike DeleteUserMenuFavouriteItems there is no menu id filter, so every favourite
            // row for the owner is removed.
            string deleteString = "DELETE FROM user_favourites_menu WHERE {0}";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>();

                string restOfStatement = null;

                if (item.IsEmployee)
                {
                    restOfStatement = "employee_id = " + DataHelper.GetParameterName("EmployeeId");
                    parameters.Add(DataHelper.GetParameter("EmployeeId", DataHelper.NullableInt2Null(item.EmployeeId)));
                }
                else if (item.IsManager)
                {
                    restOfStatement = "manager_id = " + DataHelper.GetParameterName("ManagerId");
                    parameters.Add(DataHelper.GetParameter("ManagerId", DataHelper.EmptyString2Null(item.ManagerId)));
                }
                else if (item.IsSetup)
                {
                    restOfStatement = "setup_id = " + DataHelper.GetParameterName("SetupId");
                    parameters.Add(DataHelper.GetParameter("SetupId", DataHelper.NullableInt2Null(item.SetupId)));
                }

                string queryString = string.Format(deleteString, restOfStatement);

                reader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, queryString, parameters.ToArray())
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, parameters.ToArray());

                Log.TraceExit();
                return;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Edits the items already present and saves new order -position
        /// </summary>
        /// <param name="menuItemWithOrder">the new position</param>
        /// <param name="favouriteItem">to set for employee/manager.. </param>
        /// <param name="transaction">trans</param>
        public void SaveFavouriteMenuOrdering(FavouriteItem menuItemWithOrder, FavouriteItem favouriteItem, ITransactionHelper transaction)
        {
            Log.TraceEntry(menuItemWithOrder, favouriteItem, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Changes only the ordering column of existing rows that match both the menu id and
            // the owner. If none match, nothing is updated and nothing signals it.
            string updateString = "UPDATE user_favourites_menu SET ordering = " + DataHelper.GetParameterName("Order") 
                                                            + " WHERE menu_id = " + DataHelper.GetParameterName("MenuId")
                                                            + " AND {0}";

            try
            {
                // Order and MenuId come from menuItemWithOrder, while the owner comes from
                // favouriteItem. The two arguments can therefore be different objects.
                List<IDataParameter> parameters = new List<IDataParameter>()
                                                             { DataHelper.GetParameter("Order", menuItemWithOrder.Order),
                                                               DataHelper.GetParameter("MenuId", menuItemWithOrder.MenuId)};

                string restOfStatement = "";
                                                             

                if (favouriteItem.IsEmployee)
                {
                    restOfStatement = "employee_id = " + DataHelper.GetParameterName("EmployeeId");
                    parameters.Add(DataHelper.GetParameter("EmployeeId", DataHelper.NullableInt2Null(favouriteItem.EmployeeId)));
                }
                else if (favouriteItem.IsManager)
                {
                    restOfStatement = "manager_id = " + DataHelper.GetParameterName("ManagerId");
                    parameters.Add(DataHelper.GetParameter("ManagerId", DataHelper.EmptyString2Null(favouriteItem.ManagerId)));
                }
                else if (favouriteItem.IsSetup)
                {
                    restOfStatement = "setup_id = " + DataHelper.GetParameterName("SetupId");
                    parameters.Add(DataHelper.GetParameter("SetupId", DataHelper.NullableInt2Null(favouriteItem.SetupId)));
                }


                string queryString = string.Format(updateString, restOfStatement);

                reader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, queryString, parameters.ToArray())
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, parameters.ToArray());

                Log.TraceExit();
                return;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure saving ordering in user_favourites table", e);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
    }
}
