/*
 * Reads and writes per-user configuration in two tables: settings rows carry domain, group, user,
 * setting name, value and data type, while each setting_values row carries a user, a setting name
 * and one value, so one setting name can hold many values. Every method builds parameterized SQL
 * from DataHelper placeholder names and runs it with ExecuteReader, inside the caller's
 * transaction when one is given. Read methods walk the reader into cargo objects or strings; write
 * and delete methods only run the statement. A finally block closes the reader in every method,
 * and most catch DbException only to trace it before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Configuration
{
    /// <summary>
    /// Keeps no instance fields; each method gets its DataHelper object per call, and the
    /// constructor only traces entry and exit.
    /// </summary>
    public class ConfigurationSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Shared by all instances; each public method brackets its normal path with TraceEntry and
        /// TraceExit on it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ConfigurationSqlDB));

        public ConfigurationSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }


        /// <summary>
        /// Metode som henter all user-specific settings fra databasen.
        /// </summary>
        /// <param name="userName">Brukernavnet til den aktuelle brukeren.</param>
        /// <param name="transaction"></param>
        /// <returns>List(ConfigurationCargo)</returns>
        public List<Calmeria.Cargo.Configuration.ConfigurationCargo> GetUserSpecificSettings(string userName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{userName, transaction});

            var result = new List<Calmeria.Cargo.Configuration.ConfigurationCargo>();
            // Starts null so the finally block can tell whether ExecuteReader returned before an
            // exception.
            IDataReader reader = null;

            var dataHelper = DataHelper.GetDataHelperObject();
            // The user name is bound as a parameter, not spliced into the text; the same name is
            // given to GetParameter below so placeholder and value line up.
            var query = "Select * from settings where wintid_user_name = " + DataHelper.GetParameterName("userName");

            try
            {
                var dataParams = new IDataParameter[] {
                    DataHelper.GetParameter("userName", userName)
                };

                // The overload is picked by whether a transaction is given, so callers can read
                // inside a unit of work they already hold.
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);

                // One wrapper is built before the loop; its properties read whatever row the
                // reader is on, so each Read moves every property to the next row.
                var readerObject = new ConfigurationReader(reader);
                while (reader.Read())
                {
                    // Each row becomes a new cargo with all six columns, nulls turned into empty
                    // strings by the reader; no matching rows gives an empty list.
                    result.Add(new Calmeria.Cargo.Configuration.ConfigurationCargo(readerObject.DomainName, readerObject.GroupName, readerObject.UserName, readerObject.SettingName, readerObject.SettingValue, readerObject.DataType));
                }
            }
            catch (DbException ex)
            {
                Log.TraceCatch("Failed to get user specific settings", ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Closes the reader on both success and failure; it is null only if ExecuteReader
                // itself threw.
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Metode som henter setting spesifikk til en bruker i databasen.
        /// </summary>
        /// <param name="userName">Brukernavnet til brukeren som man vil hente setting fra.</param>
        /// <param name="settingName">Navnet til setting som man vil hente.</param>
        /// <param name="domainName">Navn til domenet som setting tilhører.</param>
        /// <param name="transaction"></param>
        /// <returns>List(ConfigurationCargo)</returns>
        public List<Calmeria.Cargo.Configuration.ConfigurationCargo> GetSingleValueSettingForUser(string userName, string settingName, string domainName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userName, settingName, domainName, transaction});

            var result = new List<Calmeria.Cargo.Configuration.ConfigurationCargo>();
            IDataReader reader = null;

            var dataHelper = DataHelper.GetDataHelperObject();
            // All three conditions must match, but group_name is not filtered, so the list can be
            // empty or hold several rows. Example: user u with setting s in domain d stored under
            // groups g1 and g2 returns two cargos.
            var query =  "SELECT * FROM settings WHERE wintid_user_name = " + DataHelper.GetParameterName("userName") + " AND setting_name = " + DataHelper.GetParameterName("settingName") + " AND domain_name = " + DataHelper.GetParameterName("domainName");

            try
            {
                var dataParams = new IDataParameter[] {
                                              DataHelper.GetParameter("userName", userName),
                                              DataHelper.GetParameter("settingName", settingName),
                                              DataHelper.GetParameter("domainName", domainName)
                                          };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);

                var readerObject = new ConfigurationReader(reader);
                while (reader.Read())
                {
                    result.Add(new Calmeria.Cargo.Configuration.ConfigurationCargo(readerObject.DomainName, readerObject.GroupName,
                          readerObject.UserName, readerObject.SettingName,readerObject.SettingValue, readerObject.DataType));
                }
            }
            catch (DbException ex)
            {
                Log.TraceCatch("Failed to get setting for user", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Metode som henter setting spesifikk til en bruker i databasen.
        /// </summary>
        /// <param name="userName">Brukernavnet til brukeren som man vil hente setting fra.</param>
        /// <param name="settingNames">Navnene til settings som man vil hente.</param>
        /// <param name="domainName">Navn til domenet som setting tilhører.</param>
        /// <param name="transaction"></param>
        /// <returns>List(ConfigurationCargo)</returns>
        public List<Calmeria.Cargo.Configuration.ConfigurationCargo> GetManySingleValueSettingsForUser(string userName, string[] settingNames, string domainName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userName, settingNames, domainName, transaction});

            var result = new List<Calmeria.Cargo.Configuration.ConfigurationCargo>();

            // The fixed parameters go first in a growable list, since the expanded IN clause adds
            // a variable number more before execution.
            var dataParams = new List<IDataParameter>{
                                              DataHelper.GetParameter("userName", userName),
                                              DataHelper.GetParameter("domainName", domainName)
                                          };
            IDataReader reader = null;

            var dataHelper = DataHelper.GetDataHelperObject();
            // The {0} slot, already wrapped in parentheses, is filled later with the expanded
            // setting_name clause.
            var queryTemplate = "SELECT * FROM settings WHERE wintid_user_name = " + DataHelper.GetParameterName("userName") + " AND domain_name = " + DataHelper.GetParameterName("domainName") + " AND ({0})";

            try
            {
                //handle settings name list
                QueryWithParameters query = SQLHelper.ExpandInClauseAndParameterList("setting_name IN ({0})", settingNames, null, 1000);

                var settingsNameClause = query.Query;

                // Gives text of the form "... AND domain_name = <p> AND (setting_name IN (...))".
                var finalQuery = string.Format(queryTemplate, settingsNameClause);

                // Appended after userName and domainName, so the array passed below holds every
                // parameter that finalQuery names.
                dataParams.AddRange(query.Parameters);

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, finalQuery, dataParams.ToArray())
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, finalQuery, dataParams.ToArray());

                var readerObject = new ConfigurationReader(reader);
                while (reader.Read())
                {
                    result.Add(new Calmeria.Cargo.Configuration.ConfigurationCargo(readerObject.DomainName, readerObject.GroupName,
                          readerObject.UserName, readerObject.SettingName, readerObject.SettingValue, readerObject.DataType));
                }

            }
            catch (DbException ex)
            {
                Log.TraceCatch("Failed to get setting for user", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Metode som henter setting values spesifikk til en bruker i databasen.
        /// </summary>
        /// <param name="userName">Brukernavnet til brukeren som man vil hente setting fra.</param>
        /// <param name="settingName">Navnet til setting values som man vil hente.</param>
        /// <param name="transaction"></param>
        /// <returns>List(ConfigurationCargo)</returns>
        public List<string> GetManyMultipleValueSettingsValues(string userName, string settingName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userName, settingName, transaction});

            var result = new List<string>();

            IDataReader reader = null;

            var dataHelper = DataHelper.GetDataHelperObject();
            // Selects exactly the three columns SettingValuesReader maps, in the order of its
            // enum.
            var query = "SELECT wintid_user_name, setting_name, setting_value FROM setting_values WHERE wintid_user_name = " + DataHelper.GetParameterName("userName") + " AND setting_name = " + DataHelper.GetParameterName("settingName");

            try
            {
                var dataParams = new IDataParameter[] {
                                              DataHelper.GetParameter("userName", userName),
                                              DataHelper.GetParameter("settingName", settingName)
                                          };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);

                // Only the value column is used; each row adds one string, duplicates are kept,
                // and the order is whatever the database returns, since the query has no ORDER BY.
                var readerObject = new SettingValuesReader(reader);
                while (reader.Read())
                {
                    result.Add(readerObject.Value);
                }
            }
            catch (DbException ex)
            {
                Log.TraceCatch("Failed to read setting values", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Metode som lagrer setting values til en bruker i databasen.
        /// </summary>
        /// <param name="userName">Brukernavn for brukeren som skal ha setting values.</param>
        /// <param name="settingName">Navn på setting som skal ha sett values.</param>
        /// <param name="values">Verdiene som settingen skal ha.</param>
        /// <param name="transaction"></param>
        public void SaveAllMultipleValueSettings(string userName, string settingName, List<string> values, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userName, settingName, values, transaction});

            var dataHelper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            var builder = new StringBuilder();
            string first = "";
            var queryParams = new List<IDataParameter>();
            // Inserts all values in one statement: the {0} slot gets a comma-separated list of row
            // tuples, which the VALUES table constructor turns into rows of the derived table sub.
            string query = "INSERT INTO setting_values (wintid_user_name, setting_name, setting_value) SELECT * FROM (VALUES {0}) sub(wintid_user_name, setting_name, setting_value)";

            // An empty list returns before any SQL is built, since an empty VALUES list would not
            // be valid SQL; values must not be null, as Count is read first.
            if (values.Count == 0)
            {
                Log.TraceExit();
                return;
            }

            try
            {
                // Each index i gets its own parameter names userName{i}, settingName{i} and
                // value{i}, so no two tuples share a placeholder.
                for (int i = 0; i < values.Count; i++)
                {
                    var value = values[i];

                    // Only {0} in the format string is filled, taking the separator; the
                    // placeholder names are already in the string. Example: for two values the
                    // builder ends as (userName0, settingName0, value0),(userName1, settingName1,
                    // value1), each name in GetParameterName's form.
                    builder.AppendFormat("{0}(" + DataHelper.GetParameterName(string.Format("userName{0}", i)) + ", " + DataHelper.GetParameterName(string.Format("settingName{0}", i)) + ", " + DataHelper.GetParameterName(string.Format("value{0}", i)) + ")", new Object[] { first, userName, settingName, value });
                    // From the second tuple on the separator is a comma, so commas fall only
                    // between tuples and never lead.
                    first = ",";
                    queryParams.Add(DataHelper.GetParameter(string.Format("userName{0}", i), userName));
                    queryParams.Add(DataHelper.GetParameter(string.Format("settingName{0}", i), settingName));
                    queryParams.Add(DataHelper.GetParameter(string.Format("value{0}", i), value));
                }


                // The builder's text fills the VALUES slot, completing the single multi-row
                // insert.
                var finalQuery = string.Format(query, builder);

                // The user name and setting name are bound again for every row. There is no catch
                // block here, so a DbException reaches the caller without a trace entry.
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, finalQuery, queryParams.ToArray())
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, finalQuery, queryParams.ToArray());
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metode som lagrer en setting i databasen.
        /// </summary>
        /// <param name="userName">Brukernavn for brukeren som skal ha setting value.</param>
        /// <param name="cargo">Cargo som inneholder informasjon om setting.</param>
        /// <param name="transaction"></param>
        public void SaveSettingValue(string userName, Calmeria.Cargo.Configuration.Setting cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{userName, cargo, transaction});
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Inserts one setting_values row; the placeholders Name, Name1 and cargo bind by name
            // to the three parameters below.
            string query = "INSERT INTO setting_values (wintid_user_name, setting_name, setting_value) Values(" + DataHelper.GetParameterName("Name") + "," + DataHelper.GetParameterName("Name1") + "," + DataHelper.GetParameterName("cargo") +")";
            try
            {
                // The user name goes to the user name column and cargo.Name to the setting name column.
                var dataParams = new IDataParameter[] {
                                              DataHelper.GetParameter("Name", userName),
                                              DataHelper.GetParameter("Name1", cargo.Name),
                                              DataHelper.GetParameter("cargo", cargo.Value)
                                          };

                // Unlike the read methods, this has no DbException catch, so failures go straight
                // to the caller.
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Metode som lagrer en setting i databasen.
        /// </summary>
        /// <param name="cargo">Cargo som inneholder informasjon om setting.</param>
        /// <param name="transaction"></param>
        public void SaveSetting(Calmeria.Cargo.Configuration.ConfigurationCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Inserts one settings row from all six cargo fields; each placeholder name equals a
            // GetParameter name below.
            string query = "Insert Into settings (domain_name,group_name,wintid_user_name,setting_name,setting_value,data_type) Values(" + DataHelper.GetParameterName("DomainName") + "," + DataHelper.GetParameterName("GroupName") + "," + DataHelper.GetParameterName("UserName") + "," + DataHelper.GetParameterName("SettingName") + "," + DataHelper.GetParameterName("SettingValue") +"," + DataHelper.GetParameterName("DataType") + ")";
            try
            {
                var dataParams = new IDataParameter[] {
                                              DataHelper.GetParameter("DomainName", cargo.DomainName),
                                              DataHelper.GetParameter("GroupName", cargo.GroupName),
                                              DataHelper.GetParameter("UserName", cargo.UserName),
                                              DataHelper.GetParameter("SettingName", cargo.SettingName),
                                              DataHelper.GetParameter("SettingValue", cargo.SettingValue),
                                              DataHelper.GetParameter("DataType", cargo.DataType)
                                          };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);
            }
            finally
            {
               if(reader!=null) 
                reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Metode som oppdaterer en setting i databasen.
        /// </summary>
        /// <param name="cargo">Cargo som inneholder informasjon om setting.</param>
        /// <param name="transaction"></param>
        public void UpdateSetting(Calmeria.Cargo.Configuration.ConfigurationCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // SET writes all six columns, while WHERE finds the row by domain, group, user and
            // setting name through second copies of the parameters suffixed 1. Both copies come
            // from the same cargo, so the key columns are rewritten with their own values and only
            // setting_value and data_type can change; if no row matches, nothing is updated and no
            // error is raised.
            string query = "UPDATE settings SET domain_name=" + DataHelper.GetParameterName("DomainName") + ",group_name=" + DataHelper.GetParameterName("GroupName") + ",wintid_user_name=" + DataHelper.GetParameterName("UserName") + ",setting_name=" + DataHelper.GetParameterName("SettingName") + ",setting_value=" + DataHelper.GetParameterName("SettingValue") + ", data_type=" + DataHelper.GetParameterName("DataType") + " where (domain_name=" + DataHelper.GetParameterName("DomainName1") + " And group_name=" + DataHelper.GetParameterName("GroupName1") + " And wintid_user_name=" + DataHelper.GetParameterName("UserName1") + " And setting_name=" + DataHelper.GetParameterName("SettingName1") + ")";
            try
            {
                // Example: cargo (d, g, u, s, "42", "int") sets value 42 and type int on the row
                // keyed d, g, u, s.
                var dataParams = new IDataParameter[] {
                                              DataHelper.GetParameter("DomainName", cargo.DomainName),
                                              DataHelper.GetParameter("GroupName", cargo.GroupName),
                                              DataHelper.GetParameter("UserName", cargo.UserName),
                                              DataHelper.GetParameter("SettingName", cargo.SettingName),
                                              DataHelper.GetParameter("SettingValue", cargo.SettingValue),
                                              DataHelper.GetParameter("DataType", cargo.DataType),
                                              DataHelper.GetParameter("DomainName1", cargo.DomainName),
                                              DataHelper.GetParameter("GroupName1", cargo.GroupName),
                                              DataHelper.GetParameter("UserName1", cargo.UserName),
                                              DataHelper.GetParameter("SettingName1", cargo.SettingName)
                                          };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Metode som sletter angitte settingvalues som matcher exakt.
        /// </summary>
        /// <param name="userName">Brukernavnet til brukeren.</param>
        /// <param name="settingName">Navnet til settingen som settingvalues hører til. dette er valgfritt</param>
        /// <param name="values">verdiene som skal slettes. der alle slettes hvis ikke denne er angitt</param>
        /// <param name="transaction"></param>
        public void DeleteAllMultipleValueSettingsWithGivenValues(string userName, string settingName, List<string> values, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userName, settingName, values, transaction });
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            // Base statement limited to one user; the optional filters below are appended to it.
            string query = "DELETE FROM setting_values WHERE wintid_user_name = " + DataHelper.GetParameterName("userName");

            var queryParameters = new List<IDataParameter>{DataHelper.GetParameter("userName", userName)};

            try
            {
                // Copy of the base text that gathers the optional conditions.
                var whereClauseForQuery = query;

                // A null or empty settingName adds no setting filter, widening the delete to every
                // setting of the user.
                if(!string.IsNullOrEmpty(settingName)) {
                    //setting som brukes opp mot delete fra brukergruppe siden denne er ett multivalue setting som ikke kan slette basert på verdi
                    whereClauseForQuery = whereClauseForQuery + " AND setting_name = " + DataHelper.GetParameterName("settingName") + " ";
                    queryParameters.Add(DataHelper.GetParameter("settingName", settingName));
                }

                // values?.Count > 0 is false for both null and an empty list, so then no value
                // filter is added. Example: settingName null and values null deletes every
                // setting_values row of the user; settingName s with values a and b deletes only
                // the rows of s holding a or b.
                if (values?.Count > 0)
                {
                    QueryWithParameters queryResult = SQLHelper.ExpandInClauseAndParameterList(" setting_value IN({0}) ", values, null, 1000);
                    // Parentheses keep the expanded clause as one condition joined by AND.
                    whereClauseForQuery = whereClauseForQuery + " AND (" + queryResult.Query + ") ";
                    queryParameters.AddRange(queryResult.Parameters);
                }
                /*Dataparametere lages litt annerledes her for en spesiell situasjon, siden vi i bakgrunnsjobben trenger ha ett where x in(x,x,x,x) i spørringen og dermed ikke visste hva parameter navnene ble.*/
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, whereClauseForQuery, queryParameters.ToArray())
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, whereClauseForQuery, queryParameters.ToArray());
            } catch (DbException ex)
            {
                Log.TraceCatch("Failed to delete setting value", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }/// <summary>
        /// Sletter når det ikke skal finnes noen verdier tilknyttet en setting som er fler-verdi
        /// </summary>
        /// <param name="userName">Brukernavnet til brukeren.</param>
        /// <param name="settingName">Navnet til settingen som settingvalues hører til.</param>
        /// <param name="transaction"></param>
        public void DeleteMultipleValueSettings(string userName, string settingName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{userName, settingName, transaction});
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            // Removes every value row of one setting for one user, the same result as
            // DeleteAllMultipleValueSettingsWithGivenValues with a setting name and no values.
            string query = "DELETE FROM setting_values WHERE wintid_user_name = " + DataHelper.GetParameterName("userName") + " AND setting_name = " + DataHelper.GetParameterName("settingName");
            try
            {
                var dataParams = new IDataParameter[] {
                                              DataHelper.GetParameter("userName", userName),
                                              DataHelper.GetParameter("settingName", settingName)
                                          };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);
            }
            catch (DbException ex)
            {
                Log.TraceCatch("Failed to delete setting values", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter en enkelt setting. Kjøres f.eks. når en bruker ikke har den angitte settingen lengre i settings tabellen.
        /// </summary>
        /// <param name="username">Brukernavnet til brukeren.</param>
        /// <param name="domainName">Domenet til brukeren.</param>
        /// <param name="settingName">Navnet til settingen som skal slettes.</param>
        /// <param name="transaction"></param>
        public void DeleteSingleSetting(string username, string domainName, string settingName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { username, domainName, settingName, transaction });
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            // Targets the settings table, not setting_values; group_name is not in the filter, so
            // matching rows in every group are removed.
            string query = "DELETE FROM settings WHERE domain_name = " + DataHelper.GetParameterName("domainName") + " AND wintid_user_name = " + DataHelper.GetParameterName("username") + " AND setting_name = " + DataHelper.GetParameterName("settingName");
            try
            {
                var dataParams = new IDataParameter[] {
                                              DataHelper.GetParameter("domainName", domainName),
                                              DataHelper.GetParameter("username", username),
                                              DataHelper.GetParameter("settingName", settingName)
                                          };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);
            }
            catch (DbException ex)
            {
                Log.TraceCatch("Failed to delete setting", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter alle settingvalues til den angitte brukeren. -
        /// Private-metode som bare skal kalles til SaveUserSettings i ConfigurationControlleren. -
        /// Trenger ikke kalle til DeleteMultipleValueSettings før denne siden denne sletter alt.
        /// </summary>
        /// <param name="userName">Brukernavnet til brukeren som man vil slette multivalue setting values fra.</param>
        /// <param name="transaction"></param>
        public void DeleteAllUsersSettings(string userName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userName, transaction });
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            // Only the settings table is touched by this statement; setting_values rows for the
            // same user stay as they are.
            string query = "DELETE FROM settings WHERE wintid_user_name = " + DataHelper.GetParameterName("userName");
            try
            {
                var dataParams = new IDataParameter[] {
                                              DataHelper.GetParameter("userName", userName)
                                          };

                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, query, dataParams)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query, dataParams);
            }
            catch (DbException ex)
            {
                Log.TraceCatch("Failed to delete setting values", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }
    }
}
