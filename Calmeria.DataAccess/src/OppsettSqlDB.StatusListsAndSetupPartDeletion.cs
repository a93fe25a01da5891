/*
 * Reads employee statuses, employee status setups, approval setups and follow-up setups. It also
 * maintains the selected categories of a setup and deletes setup rows from a series of setup
 * tables by OppsettId. Every method gets an IDataHelper from DataHelper.GetDataHelperObject. It
 * calls the overload without a transaction when the caller passes null, and the one taking the
 * caller's ITransactionHelper otherwise, so several of these calls can run inside one caller-owned
 * transaction. Queries map rows by column position into item or cargo objects, and any reader
 * opened is closed in a finally block. Failures are either logged and rethrown unchanged, or, for
 * DbException, wrapped in CouldNotFetchDataException or CouldNotDeleteDataException with the id in
 * the message.
 */
using System.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using Dapper;
using log4net;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Konfigurasjon;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using System.Linq;
using SupportLibrary.Logging;
using SupportLibrary.Extensions;

namespace Calmeria.DataAccess
{
    public partial class OppsettSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Returns one EmployeeStatusItem per employee_statuses row, limited to the given employee
        /// ids when the list has entries and covering the whole table when it is null or empty. An
        /// employee with several status rows gives several items, since nothing is grouped or
        /// de-duplicated.
        /// </summary>
        public List<EmployeeStatusItem> ListEmployeeStatusesForEmployeesInListOrAll(List<int> employeeIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeIds, transaction });

            // Declared outside the try so the finally block can reach it; it stays null if
            // building the statement or ExecuteReader throws, which the null check in finally
            // allows for.
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The {0} slot receives either an empty string or a complete WHERE clause, so one
            // template serves both the filtered listing and the full listing.
            const string SQL_STATEMENT_TEMPLATE = "SELECT employee_id, status_id FROM employee_statuses {0}";

            try
            {
                string filter = "";

                // Null and an empty list both skip the filter. For example, employeeIds [4, 9]
                // wraps the IN condition built by SQLHelper.ExpandInClause in a WHERE clause,
                // while [] leaves the statement as a plain SELECT returning every employee's
                // statuses.
                if (!employeeIds.IsNullOrEmpty())
                {
                    //Expand employeeIds into sql parameters in a IN-clause...
                    string inClauseContent = SQLHelper.ExpandInClause("employee_id IN ({0})", employeeIds);
                    filter = "WHERE ("+inClauseContent+")";
                }

                // When filter is empty the formatted statement ends with a trailing space after
                // the table name, which the database accepts as is.
                string sqlStatement = string.Format(SQL_STATEMENT_TEMPLATE, filter);

                // With a null transaction the helper runs the query on its own. Otherwise the
                // transaction overload is used, so the read takes part in the caller's
                // transaction.
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sqlStatement);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStatement);
                }

                List<EmployeeStatusItem> statusList = new List<EmployeeStatusItem>();

                // Columns are read by position, so the SELECT must keep employee_id first and
                // status_id second. Both values pass through DataHelper.Null2IntMin before the
                // item is built.
                while (dataReader.Read())
                {
                    int employeeId = DataHelper.Null2IntMin(dataReader[0]);
                    int statusId = DataHelper.Null2IntMin(dataReader[1]);

                    var statusItem = new EmployeeStatusItem(employeeId, statusId);

                    statusList.Add(statusItem);
                }

                // Trace exit is logged only on the success path. Failures go through the catch
                // instead.
                Log.TraceExit(statusList);

                return statusList;
            }
            catch (Exception dbException)
            {
                // Logs the failure and rethrows with a bare throw, so the caller receives the
                // original exception and stack trace rather than a wrapped one.
                Log.TraceCatch("Failure fetching employee statuses", dbException);
                throw;
            }
            finally
            {
                //Close the database connection...
                if (dataReader != null)
                {
                    // The finally block runs on both the success and the failure path, so the
                    // reader is closed whether reading completed or threw part way through.
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// List all employee status setups. 
        /// Name and id is present.
        /// </summary>
        /// <param name="transaction">The current transaction</param>
        /// <returns>The list of status setups</returns>
        public List<EmployeeStatusSetup> ListEmployeeStatusSetupsMini(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // No filter and no ORDER BY: every employee_status_setup row is returned in the order
            // the database yields.
            const string sqlStatement = @"SELECT status_id, status_name FROM employee_status_setup";

            try
            {
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sqlStatement);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStatement);
                }

                List<EmployeeStatusSetup> statusList = new List<EmployeeStatusSetup>();

                // Each row becomes one EmployeeStatusSetup. Column 0 is status_id, read with
                // Null2IntMin, and column 1 is status_name, read with Null2EmptyString.
                while (dataReader.Read())
                {
                    int id = DataHelper.Null2IntMin(dataReader[0]);
                    string name = DataHelper.Null2EmptyString(dataReader[1]);

                    // The third argument is fixed at false because this query does not look at
                    // employee_statuses. Use ListEmployeeStatusSetupsById when the real in-use
                    // flag is needed.
                    var statusSetup = new EmployeeStatusSetup(id, name, false);

                    statusList.Add(statusSetup);
                }

                Log.TraceExit(statusList);

                return statusList;
            }
            catch (Exception dbException)
            {
                // Same log-and-rethrow handling as the status listing; only the trace message
                // differs.
                Log.TraceCatch("Failure fetching employee status setups mini list", dbException);
                throw;
            }
            finally
            {
                //Close the database connection
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// List all employee status setups from a list of Ids. 
        /// Name, id and "isUsedInEmployeeStatuses" are present.
        /// </summary>
        /// <param name="transaction">The current transaction</param>
        /// <returns>The list of status setups</returns>
        public List<EmployeeStatusSetup> ListEmployeeStatusSetupsById(List<int> setupIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupIdList, transaction });

            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The LEFT JOIN keeps setups that no employee uses, with a NULL employee_id. The CASE
            // maps each joined row to 0 or 1, and MAX over the group gives 1 when any employee row
            // refers to the setup. Example: setup 3 joined to two employee rows gives 1 and 1, so
            // is_in_use is 1. Setup 7 with no match gives one NULL row, value 0, so is_in_use is
            // 0. The {0} slot sits before GROUP BY, so the filter removes rows before grouping.
            const string statementTemplate = @"
            SELECT a.status_id, a.status_name, MAX(CASE WHEN b.employee_id IS NULL THEN 0 ELSE 1 END) AS is_in_use
            FROM employee_status_setup a LEFT JOIN employee_statuses b ON a.status_id = b.status_id {0} GROUP BY a.status_id, a.status_name";

            try
            {
                string filter = "";
                // A null or empty setupIdList leaves the filter empty, so every setup is returned
                // with its in-use flag rather than an empty list.
                if (!setupIdList.IsNullOrEmpty())
                {
                    // Expand setupIdList into sql parameters in a IN-clause...
                    string inClauseContent = SQLHelper.ExpandInClause("a.status_id IN({0})", setupIdList);
                    filter = string.Format("WHERE ({0})", inClauseContent);
                }

                string sqlStatement = string.Format(statementTemplate, filter);

                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sqlStatement);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStatement);
                }

                List<EmployeeStatusSetup> statusList = new List<EmployeeStatusSetup>();

                while (dataReader.Read())
                {
                    // Despite the local names, column 0 is a.status_id and column 1 is
                    // a.status_name. Column 2 is the 0 or 1 from is_in_use, turned into a bool by
                    // Null2bool.
                    int employeeId = DataHelper.Null2IntMin(dataReader[0]);
                    string employeeName = DataHelper.Null2EmptyString(dataReader[1]);
                    bool isInUse = DataHelper.Null2bool(dataReader[2]);

                    var statusSetup = new EmployeeStatusSetup(employeeId, employeeName, isInUse);

                    statusList.Add(statusSetup);
                }

                Log.TraceExit(statusList);

                return statusList;
            }
            catch (Exception dbException)
            {
                // Logged and rethrown unchanged, like the other status listings.
                Log.TraceCatch("Failure fetching employee status setups by id", dbException);
                throw;
            }
            finally
            {
                // Close the database connection
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// Henter alle eller bestem brukers Godkjenningsoppsett fra GodkjenningOppsett 
        /// </summary>
        /// <returns>list of GodkjenningOppsett </returns>
        public GodkjenningOppsettListe ListGodkjenningOppsett(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerId, transaction });

            // Created before the try so it can be returned after the finally block. Rows are added
            // to it keyed by OppsettId.
            GodkjenningOppsettListe oppsettListe = new GodkjenningOppsettListe();
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Built up front but appended only when brukerId has a value. It matches rows owned by
            // that user plus any row with KanBrukesAvAndre = 1, whoever owns it.
            string parameter = " WHERE BrukerId = " + DataHelper.GetParameterName("brukerId") + " OR KanBrukesAvAndre = 1 ";

            string statement = "Select * From GodkjenningOppsett ";
            bool listAll = true;
            // A null or empty brukerId keeps listAll true and returns every row. For example,
            // brukerId "U1" appends WHERE BrukerId = <placeholder> OR KanBrukesAvAndre = 1 and
            // switches to the parameterised call.
            if (!String.IsNullOrEmpty(brukerId)) // list for en eller global
            {
                statement += parameter;
                listAll = false;
            }
            // ORDER BY is appended after the optional WHERE so the clauses stay in valid SQL order
            // on both paths. Results come back sorted by Navn.
            statement += " ORDER BY Navn";
            try
            {
                // The parameter array is built on both paths but passed only when listAll is
                // false. The unfiltered statement has no placeholder to bind it to.
                IDataParameter[] dataParameters =
                {
                    DataHelper.GetParameter("brukerId", brukerId)
                };
                // The two conditional expressions pick one of four ExecuteReader overloads from
                // the pair transaction null or present and listAll true or false.
                if (transaction == null)
                {
                    dataReader = listAll
                                     ? dataHelper.ExecuteReader(CommandType.Text, statement)
                                     : dataHelper.ExecuteReader(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    dataReader = listAll
                                     ? dataHelper.ExecuteReader(transaction, CommandType.Text, statement)
                 : dataHelper.ExecuteReader(transaction, CommandType.Text, statement, dataParameters);
                }
                // GodkjenningOppsettReader reads the current row. Its properties are copied into a
                // GodkjenningOppsettCargo, and the cargo is stored under the row's OppsettId.
                while (dataReader.Read())
                {
                    GodkjenningOppsettReader godkjenningOppsettReader = new GodkjenningOppsettReader(dataReader);
                    GodkjenningOppsettCargo cargo = new GodkjenningOppsettCargo(godkjenningOppsettReader.OppsettId, godkjenningOppsettReader.Navn,
                                                                                godkjenningOppsettReader.BrukerId, godkjenningOppsettReader.KostnadstedSomDefault,
                                                                                godkjenningOppsettReader.KanBrukesAvAndre, godkjenningOppsettReader.HideApprovePeriod,
                                                                                godkjenningOppsettReader.SistEndret, godkjenningOppsettReader.SistEndretAv);
                    oppsettListe.Add(godkjenningOppsettReader.OppsettId, cargo);
                }

            }
            catch (DbException e)
            {
                // Only DbException is wrapped, into CouldNotFetchDataException carrying brukerId,
                // the database message and the original exception as inner exception. Other
                // exception types propagate unchanged and without a trace log.
                throw new CouldNotFetchDataException("Hent ListGodkjenningOppsett feilet: BrukerId=" + brukerId + " Feilmelding: " + e.Message, e);
            }
            finally
            {
                //Luker datareaderen..
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            // Reached only when no exception escaped the try. The finally block has already closed
            // the reader at this point.
            Log.TraceExit(oppsettListe);
            return oppsettListe;
        }

        /// <summary>
        /// Returns the selected_setup_categories rows of one setup as SelectedCategoryForSetup
        /// objects. A setupId with no rows gives an empty list, not null.
        /// </summary>
        public List<SelectedCategoryForSetup> GetListOfSelectedCategoriesFoSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // setupId is bound as a named parameter. Its placeholder text comes from
            // DataHelper.GetParameterName, so the name here must match the one given to
            // GetParameter below.
            string statement = "SELECT setup_id, category_nr, is_part_of_total " +
                                     "FROM selected_setup_categories WHERE setup_id = " + DataHelper.GetParameterName("setupId");

            try
            {
                IDataParameter[] dataParameters =
                {
                    DataHelper.GetParameter("setupId", setupId)
                };
                if (transaction == null)
                {
                    //Setter opp database søket..
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, statement, dataParameters);
                }

                List<SelectedCategoryForSetup> categoriesForSetup = new List<SelectedCategoryForSetup>();

                while (dataReader.Read())
                {
                    // is_part_of_total is stored as an integer and turned back into a bool with
                    // Int2bool, the counterpart of the Bool2Int that SaveSelectedCategoryForSetup
                    // uses when writing it.
                    var selectedCategoryForSetup = new SelectedCategoryForSetup
                    {
                        SetupId = DataHelper.Null2IntMin(dataReader[0]),
                        CategoryNr = DataHelper.Null2IntMin(dataReader[1]),
                        IsPartOfTotal = DataHelper.Int2bool(dataReader[2])
                    };
                    categoriesForSetup.Add(selectedCategoryForSetup);
                }

                Log.TraceExit(categoriesForSetup);
                return categoriesForSetup;
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged, so a database failure reaches the caller with its
                // original type.
                Log.TraceCatch("Failure listing selected categories for setup", ex);
                throw;
            }
            finally
            {
                //Luker datareaderen..
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// Removes every selected_setup_categories row of one setup. SaveSelectedCategoryForSetup
        /// inserts single rows into the same table, and passing the same non-null transaction to
        /// both keeps a clear-then-insert sequence inside one transaction.
        /// </summary>
        public void DeleteSelectedCategoriesForSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Filters on setup_id only, so all category rows of that setup are removed whatever
            // their category_nr or is_part_of_total. A setup without rows simply deletes nothing
            // and raises no error.
            string statement = "DELETE FROM selected_setup_categories WHERE setup_id = " + DataHelper.GetParameterName("setupId");

            try
            {
                IDataParameter[] dataParameters =
                {
                    DataHelper.GetParameter("setupId", setupId)
                };
                if (transaction == null)
                {
                    // The DELETE runs through ExecuteReader. No rows are read from the result, and
                    // the returned reader is kept only so the finally block can close it.
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, statement, dataParameters);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged.
                Log.TraceCatch("Failure deleting selected categories for setup", ex);
                throw;
            }
            finally
            {
                //Luker datareaderen...
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// Inserts one selected_setup_categories row. The method does not check for an existing row
        /// with the same setup and category, so any such rule rests with the database.
        /// </summary>
        public void SaveSelectedCategoryForSetup(int setupId, int categoryNr, bool isPartOfTotal, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, categoryNr, isPartOfTotal, transaction });
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The three placeholders follow the column list order. Each is bound by the same name
            // in dataParameters, so renaming one side requires renaming the other.
            string statement = "INSERT INTO selected_setup_categories (setup_id, category_nr, is_part_of_total) VALUES " +
                                     "(" + DataHelper.GetParameterName("setupId") + ", " +
                                     DataHelper.GetParameterName("categoryNr") + ", " +
                                     DataHelper.GetParameterName("isPartOfTotal") + ")";

            try
            {
                // isPartOfTotal is stored as an integer through Bool2Int, so
                // GetListOfSelectedCategoriesFoSetup can read it back with Int2bool.
                IDataParameter[] dataParameters =
                {
                    DataHelper.GetParameter("setupId", setupId),
                    DataHelper.GetParameter("categoryNr", categoryNr),
                    DataHelper.GetParameter("isPartOfTotal", DataHelper.Bool2Int(isPartOfTotal))
                };
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, statement, dataParameters);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting selected categories for setup", ex);
                throw;
            }
            finally
            {
                //Luker datareaderen...
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// Henter alle eller bestem brukers Oppfolgingoppsett fra OppfolgingOppsett.
        /// </summary>
        /// <param name="brukerId">alle eller bestem bruker</param>
        /// <returns>list of oppfolgingOppsett.</returns>
        public OppfolgingOppsettListe ListOppfolgingOppsett(string brukerId, ITransactionHelper transaction)
        {
            // Uses the same filtering as ListGodkjenningOppsett. A null or empty brukerId lists
            // every OppfolgingOppsett row; otherwise the result holds the user's own rows plus
            // those with KanBrukesAvAndre = 1, sorted by Navn.
            Log.TraceEntry(new object[] { brukerId, transaction });
            OppfolgingOppsettListe oppsettListe = new OppfolgingOppsettListe();
            IDataParameter[] dataParameters;
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string parameter = " WHERE BrukerId = " + DataHelper.GetParameterName("brukerId") + " OR KanBrukesAvAndre = 1 ";
            string orderBy = " ORDER BY Navn";
            string statement = "Select * From OppfolgingOppsett ";
            bool listAll = true;
            if (!String.IsNullOrEmpty(brukerId)) // list for en eller global
            {
                statement += parameter;
                listAll = false;
            }
            statement += orderBy;

            try
            {
                // Bound only on the filtered branches below, since the unfiltered statement has no
                // placeholder.
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("brukerId", brukerId)};

                // The nested branches cover the four combinations of null or present transaction
                // and listing all or filtering, each choosing the matching ExecuteReader overload.
                if (transaction == null)
                {
                    if (listAll)
                    {
                        dataReader = dataHelper.ExecuteReader(CommandType.Text, statement);
                    }
                    else
                    {
                        dataReader = dataHelper.ExecuteReader(CommandType.Text, statement, dataParameters);
                    }
                }
                else if (listAll)
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, statement);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, statement, dataParameters);
                }
                while (dataReader.Read())
                {
                    // Each row is read through OppfolgingOppsettReader, and its sixteen values go
                    // to the OppfolgingOppsettCargo constructor by position. SistEndret comes
                    // before Godkjenning and SistEndretAv comes last, so the argument order must
                    // match the constructor's parameter order.
                    OppfolgingOppsettReader oppfolgingOppsettReader = new OppfolgingOppsettReader(dataReader);
                    OppfolgingOppsettCargo cargo = new OppfolgingOppsettCargo(oppfolgingOppsettReader.OppsettId,
                                                                              oppfolgingOppsettReader.Navn,
                                                                              oppfolgingOppsettReader.BrukerId,
                                                                              oppfolgingOppsettReader.KanBrukesAvAndre,
                                                                              oppfolgingOppsettReader.FravaerVarsling,
                                                                              oppfolgingOppsettReader.GlemtUtOgInn,
                                                                              oppfolgingOppsettReader.AntallDagerUtOgInn,
                                                                              oppfolgingOppsettReader.GlemtUt,
                                                                              oppfolgingOppsettReader.AntallDagerGlemtUt,
                                                                              oppfolgingOppsettReader.KorreksjonVarsling,
                                                                              oppfolgingOppsettReader.KorreksjonVerdi,
                                                                              oppfolgingOppsettReader.AntallDagerKorreksjon,
                                                                              oppfolgingOppsettReader.SistEndret,
                                                                              oppfolgingOppsettReader.Godkjenning,
                                                                              oppfolgingOppsettReader.AntallDagerGodkjenning,
                                                                              oppfolgingOppsettReader.SistEndretAv);

                    oppsettListe.Add(oppfolgingOppsettReader.OppsettId, cargo);
                }
            }
            catch (DbException e)
            {
                // A DbException becomes CouldNotFetchDataException with brukerId and the database
                // message text in its message. Other exception types propagate unchanged.
                throw new CouldNotFetchDataException("Hent ListOppfolgingOppsett feilet: BrukerId= " + brukerId + " Feilmelding:" + e.Message);
            }
            finally
            {
                //Luker datareaderen..
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            // Reached only after a successful read, with the reader already closed by the finally
            // block.
            Log.TraceExit(oppsettListe);
            return oppsettListe;
        }

        /// <summary>
        /// Sletter FravaersKodeOppsett. ACPT
        /// </summary>
        /// <param name="oppsettId">ID for FravaersKodeOppsett som skal slettes</param>
        public void SlettFravaersKodeOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Deletes the FravaersKodeOppsett rows with the given OppsettId through
            // ExecuteNonQuery, whose affected-row count is stored in rader.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM FravaersKodeOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };
                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // A DbException is turned into CouldNotDeleteDataException with the id and the
                // database message. Exceptions of other types pass through unchanged.
                throw new CouldNotDeleteDataException("Klarte ikke slette FravaersKodeOppsett: OppsettId=" +
                                                          oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            if (rader == 0)
            {
                new CouldNotDeleteDataException("Slettet ingen rader i FravaersKodeOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter OTKodeoppsett. ACPT
        /// </summary>
        /// <param name="oppsettId">ID for OTKodeoppsett som skal slettes</param>
        public void SlettOTKodeOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Same delete pattern as SlettFravaersKodeOppsett, applied to OTKodeOppsett by
            // OppsettId, with the affected-row count kept in rader.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM OTKodeOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };
                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // Database failures are reported as CouldNotDeleteDataException naming the table
                // and the id.
                throw new CouldNotDeleteDataException("Klarte ikke slette OTKodeOppsett: OppsettId=" + oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            if (rader == 0)
            {
                new CouldNotDeleteDataException("Slettet ingen rader i OTKodeOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter MenyOppsett. ACPT
        /// </summary>
        /// <param name="oppsettId">ID for MenyOppsett som skal slettes</param>
        public void SlettMenyOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Deletes MenyOppsett rows by OppsettId. A null transaction runs the statement on its
            // own, while a given transaction makes it part of the caller's unit of work.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM MenyOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };
                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // The message is assembled from pieces but reads the same as the other delete
                // messages: table, OppsettId and the database message.
                throw new CouldNotDeleteDataException("Klarte ikke slette MenyOppsett" +
                                                          ": OppsettId=" + oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            if (rader == 0)
            {
                new CouldNotDeleteDataException("Slettet ingen rader i MenyOppsett" +
                                                    ": OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter TilleggOppsett. ACPT
        /// </summary>
        /// <param name="oppsettId">ID for TilleggOppsett som skal slettes</param>
        public void SlettTilleggOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Deletes TilleggOppsett rows by OppsettId, binding the id as a named parameter rather
            // than placing it in the SQL text.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM TilleggOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };
                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // A DbException surfaces as CouldNotDeleteDataException carrying the id.
                throw new CouldNotDeleteDataException("Klarte ikke slette TilleggOppsett: OppsettId=" + oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            if (rader == 0)
            {
                new CouldNotDeleteDataException("Slettet ingen rader i TilleggOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter StemplingTypeOppsett. ACPT
        /// </summary>
        public void SlettStemplingTypeOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Deletes StemplingTypeOppsett rows by OppsettId through ExecuteNonQuery.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM StemplingTypeOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };

                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // Failures from the database are rethrown as CouldNotDeleteDataException with the
                // id and database message.
                throw new CouldNotDeleteDataException("Klarte ikke slette StemplingTypeOppsett: OppsettId=" + oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            if (rader == 0)
            {
                new CouldNotDeleteDataException("Klarte ikke slette StemplingTypeOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter ResultatOppsett. ACPT
        /// </summary>
        /// <param name="oppsettId">ID for ResultatOppsett som skal slettes</param>
        public void SlettResultatOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Deletes ResultatOppsett rows matching OppsettId, keeping the affected-row count in
            // rader.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM ResultatOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };

                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // A DbException is reported as CouldNotDeleteDataException naming ResultatOppsett
                // and the id.
                throw new CouldNotDeleteDataException("Klarte ikke slette ResultatOppsett: OppsettId=" + oppsettId.ToString() + " Feilmelding:" + e.Message);
            }
            if (rader == 0)
            {
                new CouldNotDeleteDataException("Klarte ikke slette ResultatOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();

        }

        /// <summary>
        /// Sletter KategoriOppsett. ACPT
        /// </summary>
        /// <param name="oppsettId">ID for KategoriOppsett som skal slettes</param>
        public void SlettKategoriOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Deletes KategoriOppsett rows by OppsettId. KategoriVarsling has its own delete
            // method below, so each table is cleared by a separate call.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM KategoriOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };

                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // Database failures become CouldNotDeleteDataException with the id.
                throw new CouldNotDeleteDataException("Klarte ikke slette KategoriOppsett: OppsettId=" + oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            if (rader == 0)
            {
                new CouldNotDeleteDataException("Klarte ikke slette KategoriOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter KategoriVarsling. ACPT
        /// </summary>
        /// <param name="oppsettId">ID for KategoriOppsett som skal slettes</param>
        public void SlettKategoriVarsling(int oppsettId, ITransactionHelper transaction)
        {
            // Deletes KategoriVarsling rows whose OppsettId matches. The parameter doc names
            // KategoriOppsett, but the statement targets KategoriVarsling.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM KategoriVarsling " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };
                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // A DbException is wrapped in CouldNotDeleteDataException with the id and database
                // message.
                throw new CouldNotDeleteDataException("Klarte ikke slette KategoriVarsling: OppsettId=" + oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            if (rader == 0)
            {
                new CouldNotDeleteDataException("Klarte ikke slette KategoriVarsling: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter FravaerOppsett. ACPT
        /// </summary>
        public void SlettFravaerOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // rader needs no initial value. Both branches assign it and the catch always throws,
            // so it is definitely assigned when the check below runs.
            int rader;
            // Deletes FravaerOppsett rows by OppsettId; the statement has no trailing space, which
            // makes no difference to the SQL.
            string statement = "DELETE FROM FravaerOppsett WHERE OppsettId=" + DataHelper.GetParameterName("oppsettId");
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] dataParameters = new IDataParameter[]{
                                         DataHelper.GetParameter("oppsettId", oppsettId)};

                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // A DbException becomes CouldNotDeleteDataException with the id and the database
                // message.
                throw new CouldNotDeleteDataException("Klarte ikke slette FraværOppsett: OppsettId=" +
                                                          oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            // A delete that affects no rows throws CouldNotDeleteDataException. For example,
            // oppsettId 42 with no FravaerOppsett row throws after the statement ran, so the
            // caller learns the id matched nothing.
            if (rader == 0)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette FraværOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes ResultatRapportOppsett rows by OppsettId. The concatenated pieces give DELETE
        /// FROM ResultatRapportOppsett WHERE OppsettId= followed by the parameter placeholder.
        /// </summary>
        public void SlettResultatRapportOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });
            // Left unassigned on purpose: both execution branches set it and the catch throws, so
            // the compiler accepts the later read.
            int rader;
            string statement = "DELETE FROM ResultatRapportOppsett" +
                                           " WHERE OppsettId" + "=" +
                                           DataHelper.GetParameterName("oppsettId");

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] dataParameters = new IDataParameter[]{
                 DataHelper.GetParameter("oppsettId", oppsettId)};

                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // Database failures surface as CouldNotDeleteDataException with the id and the
                // database message.
                throw new CouldNotDeleteDataException("Klarte ikke slette ResultatRapportOppsett: OppsettId=" +
                                                          oppsettId.ToString() + " Feilmelding: " + e.Message);
            }

            // Zero affected rows is treated as a failure and throws CouldNotDeleteDataException,
            // so Log.TraceExit runs only when at least one row was deleted.
            if (rader == 0)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette ResultatRapportOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter AMLOppsett. ACPT
        /// </summary>
        /// <param name="oppsettId">ID for AmlOppsett som skal slettes</param>
        public void SlettAMLOppsett(int oppsettId, ITransactionHelper transaction)
        {
            // Deletes AMLOppsett rows by OppsettId through ExecuteNonQuery, with the affected-row
            // count kept in rader.
            Log.TraceEntry(new object[] { oppsettId, transaction });
            IDataParameter[] dataParameters;
            int rader = 0;
            string statement = "DELETE FROM AMLOppsett " +
                               "WHERE OppsettId = " + DataHelper.GetParameterName("oppsettId") + " ";
            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                dataParameters = new IDataParameter[]{
                    DataHelper.GetParameter("oppsettId", oppsettId)
                };

                if (transaction == null)
                {
                    rader = dataHelper.ExecuteNonQuery(CommandType.Text, statement, dataParameters);
                }
                else
                {
                    rader = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, dataParameters);
                }
            }
            catch (DbException e)
            {
                // A DbException is rewrapped as CouldNotDeleteDataException naming AMLOppsett and
                // the id.
                throw new CouldNotDeleteDataException("Klarte ikke slette AMLOppsett: OppsettId=" + oppsettId.ToString() + " Feilmelding:" + e.Message);
            }

            // When no row matched, for example an id that was already deleted, the method throws
            // CouldNotDeleteDataException instead of returning normally.
            if (rader == 0)
            {
                throw new CouldNotDeleteDataException("Klarte ikke slette AMLOppsett: OppsettId=" + oppsettId.ToString());
            }
            Log.TraceExit();
        }
    }
}
