/*
 * Builds and runs one query that maps user IDs from the bruker table to language codes, either for
 * a given list of IDs or for every user. GetLanguageMapQueryWithParams assembles the SQL and its
 * parameters. ListLanguageMapForManagersInListOrAll executes the query, inside the caller's
 * transaction if one is given, and turns each row into a UserLanguageSettings entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Language;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Language
{
    #region Class LanguageSqlDb

    /// <summary>
    ///     SQL implementation of the ILanguageDb interface.
    /// </summary>
    public class LanguageSqlDb : AbstractDataAccess
    {
        #region Variables

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(LanguageSqlDb));

        #endregion

        #region Public methods

        /// <summary>
        /// A null or empty managerIds returns every user. Rows are added with Dictionary.Add, so a
        /// repeated or null bruker_id throws; the exception is logged and rethrown. The finally
        /// block closes the reader on both the success and failure paths.
        /// </summary>
        public Dictionary<string, UserLanguageSettings> ListLanguageMapForManagersInListOrAll(List<string> managerIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(managerIds, transaction);

            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            try
            {
                var queryWithParams = GetLanguageMapQueryWithParams(managerIds);
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, queryWithParams.Query, queryWithParams.Parameters.ToArray());
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, queryWithParams.Query, queryWithParams.Parameters.ToArray());
                }

                var languageMap = new Dictionary<string, UserLanguageSettings>();
                while (reader.Read())
                {
                    // Columns are read by position: 0 is bruker_id and 1 is the COALESCE result
                    // from the SELECT list.
                    string managerId = DataHelper.Null2NullString(reader[0]);
                    string languageCode = DataHelper.Null2NullString(reader[1]);

                    languageMap.Add(managerId, new UserLanguageSettings(languageCode));
                }

                Log.TraceExit(languageMap);
                return languageMap;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing language map", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

        }

        private QueryWithParameters GetLanguageMapQueryWithParams(List<string> managerIds)
        {

            // COALESCE picks the first non-null language: the user's own
            // user_settings.language_code, then the Spraakkode of the user's ApplikasjonOppsett,
            // then the en-gb parameter. For example, a user with no settings row and a setup
            // Spraakkode of nb-no gets nb-no.
            string sql = @"
                SELECT b.bruker_id, COALESCE(settings.language_code, setup.Spraakkode, " + DataHelper.GetParameterName("LOCATIONCODE_English") + ")" + @"
                FROM bruker b
                LEFT JOIN ApplikasjonOppsett setup ON b.ApplikasjonsOppsettId = setup.OppsettId
                LEFT JOIN user_settings settings ON b.bruker_id = settings.manager_id";

            var parameters = new List<IDataParameter> { DataHelper.GetParameter("LOCATIONCODE_English", "en-gb") };
            // The WHERE clause is appended only for a non-empty list and goes after the joins. Its
            // parameters follow the LOCATIONCODE_English parameter in the same list.
            if (!managerIds.IsNullOrEmpty())
            {
                var inClause = SQLHelper.ExpandInClauseAndParameterList("b.bruker_id IN ({0})", managerIds);
                sql = sql + " WHERE (" + inClause.Query + ")";
                parameters.AddRange(inClause.Parameters);
            }

            var queryWithParams = new QueryWithParameters(sql, parameters);
            return queryWithParams;
        }

        #endregion
    }
    #endregion
}
