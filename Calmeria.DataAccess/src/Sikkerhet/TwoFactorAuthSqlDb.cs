/*
 * Reads and writes two-factor data in two tables. In two_factor_auth, each row ties a secret key
 * to a position id, a user id or both. In two_factor_auth_codes, each row records an entered code
 * with its position, user and entry time. Every method builds SQL text with named parameters, runs
 * it through ExecuteReader (alone or inside the caller's ITransactionHelper), closes the reader in
 * a finally block, and logs then rethrows failures. Secret-key lookups and code-reuse checks match
 * positions OR user; deletes and the model lookup join the two filters with AND. Two
 * employee_position queries produce the position lists those lookups take.
 */
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Felles;
using System;
using System.Collections.Generic;
using System.Data;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Sikkerhet
{
    /// <summary>
    /// Databehandling mot Sikkerhet
    /// </summary>
    public class TwoFactorAuthSqlDb:AbstractDataAccess
    {

        /// <summary>
        /// The log instance for the TwoFactorAuthSqlDb class.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(TwoFactorAuthSqlDb));

        /// <summary>
        /// Save a new two factor auth entry for user with or without position id
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="userId"></param>
        /// <param name="secretKey"></param>
        /// <param name="transaction"></param>
        public void SaveUserWithTwoFactorKey(long? positionId, string userId, string secretKey, ITransactionHelper transaction) {
            // The secret key is replaced by "***" in the trace, or left null when null, so the key
            // value itself is never written to the log on entry.
            Log.TraceEntry(new object[] { positionId, userId, secretKey == null ? null : "***", transaction });

            // A data helper is fetched on every call; nothing about the connection is kept in
            // fields of this class, only the static logger.
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The placeholders come from GetParameterName with the same names ("positionId",
            // "userId", "secretKey") given to GetParameter below; renaming one side without the
            // other breaks the binding.
            string query = "INSERT INTO two_factor_auth (position_id, user_id, secret_key) VALUES (" + DataHelper.GetParameterName("positionId") + ", " + DataHelper.GetParameterName("userId") + ", " + DataHelper.GetParameterName("secretKey") + ")";
            try
            {
                // Position and user id go through NullableLong2Null and EmptyString2Null before
                // binding, so a missing position or an empty user id is handed over in converted
                // form. The secret key is bound exactly as passed.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("positionId", DataHelper.NullableLong2Null(positionId)),
                    DataHelper.GetParameter("userId", DataHelper.EmptyString2Null(userId)),
                    DataHelper.GetParameter("secretKey", secretKey)
                };
                // ExecuteReader is used for the INSERT as well; with a null transaction it runs on
                // its own, otherwise it joins the caller's transaction and commits or rolls back
                // with it.
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
            }
            catch (Exception ex)
            {
                // The failure is traced and then rethrown with a bare throw, which keeps the
                // original stack trace for the caller.
                Log.TraceCatch("Failure inserting a new entry into two_factor_auth", ex);
                throw;
            }
            finally
            {
                // The reader stays null when building parameters or executing throws, so the null
                // check keeps the finally block from throwing over the original exception.
                if (reader != null)
                    reader.Close();
            }

            // Exit is traced only on success, because a failure leaves through the rethrow above.
            Log.TraceExit();
        }

        /// <summary>
        /// Get secret key for any of the positions in the list or user id
        /// </summary>
        /// <param name="positionIds"></param>
        /// <param name="userId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public string GetSecretKeyForPositionsInListOrUserId(List<long> positionIds, string userId, ITransactionHelper transaction)
        {
            // The position list and user id are traced as given; no secret is passed in here.
            Log.TraceEntry(new object[] { positionIds, userId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The WHERE is completed only by the position and user parts built below. Callers pass
            // a non-empty list, a non-empty user id, or both.
            string query = "SELECT distinct secret_key FROM two_factor_auth WHERE ";
            try
            {
                // Only the user id is bound as a parameter; the position values are not added to
                // this list.
                List<IDataParameter> parameterList = new List<IDataParameter>();

                // Position part
                var positionWhere = "";
                // IsNullOrEmpty covers both a null list and an empty one, and in either case the
                // position part is left out.
                if (!positionIds.IsNullOrEmpty())
                {
                    // ExpandInClause fills the {0} slot from positionIds. Because nothing is added
                    // to parameterList for positions, the IN list is carried in the query text
                    // itself. The result is wrapped in parentheses so it stays a single term next
                    // to the OR.
                    var positionInClause = SQLHelper.ExpandInClause("position_id IN ({0})", positionIds);
                    positionWhere = $"({positionInClause})";
                }
                // User Id part
                var userIdWhere = "";
                if (!String.IsNullOrEmpty(userId))
                {
                    // " OR" is only needed when a position part precedes it. With positions [5, 9]
                    // and user id "u1", the tail reads "(position_id IN (…))  OR user_id =
                    // <userId0>". With no positions it is just "  user_id = <userId0>". The extra
                    // spaces do no harm.
                    var connectionText = positionWhere.Length > 0 ? " OR" : "";
                    userIdWhere = $" {connectionText} user_id = {DataHelper.GetParameterName("userId0")}";
                    // User ids in filters in this class are bound through GetUserIdParam rather
                    // than GetParameter, under the name "userId0".
                    parameterList.Add(DataHelper.GetUserIdParam("userId0", userId));
                }

                // Parts are appended in a fixed order, positions then user, which matches how
                // connectionText decides whether " OR" is needed.
                string finalQuery = $"{query}{positionWhere}{userIdWhere}";

                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, finalQuery, parameterList.ToArray()) : dh.ExecuteReader(transaction, CommandType.Text, finalQuery, parameterList.ToArray());
                // Stays null when no row matches, so callers get null for "no key".
                string secretKey = null;
                // Only the first row is read. With no ORDER BY, if the positions and the user map
                // to several distinct keys, the one returned is whichever row the database yields
                // first.
                if (reader.Read())
                {
                    secretKey = DataHelper.Null2NullString(reader[0]);
                }

                // TraceExit is called without the key, so the returned secret does not reach the
                // trace.
                Log.TraceExit();
                return secretKey;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure getting secret key for positions in list or user id", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Delete two factor auth codes linked to position id and/or user id
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="username"></param>
        /// <param name="transaction"></param>
        public void DeleteTwoFactorAuthCodesForPositionOrUser(long? positionId, string username, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, username, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // There is no trailing space after WHERE because both parts below start with a space.
            // Callers give a position, a user name or both.
            string query = "DELETE FROM two_factor_auth_codes WHERE";
            try
            {
                var parameterList = new List<IDataParameter>();

                // Position part
                var positionWhere = "";
                // A null position leaves this part empty; the cast below is safe because of this
                // check.
                if (positionId != null) {
                    positionWhere = " position_id = " + DataHelper.GetParameterName("positionId");
                    parameterList.Add(DataHelper.GetParameter("positionId", (long)positionId));
                }
                // Users part
                var username0Where = "";
                if (!string.IsNullOrEmpty(username))
                {
                    // The filters are joined with AND, so when both are given a row must match the
                    // position and the user together. With only a user name the statement ends
                    // "WHERE  user_id = <userId0>".
                    var connectionText = positionWhere.Length > 0 ? " AND" : "";
                    username0Where = $" {connectionText} user_id = {DataHelper.GetParameterName("userId0")}";
                    parameterList.Add(DataHelper.GetUserIdParam("userId0", username));
                }
                
                // Parts are appended position first, the same order in which connectionText
                // decides on " AND".
                string finalQuery = $"{query}{positionWhere}{username0Where}";
                
                // Zero matched rows is not treated as an error; the reader's result is never
                // inspected.
                reader = (transaction == null) 
                    ? dh.ExecuteReader(CommandType.Text, finalQuery, parameterList.ToArray()) 
                    : dh.ExecuteReader(transaction, CommandType.Text, finalQuery, parameterList.ToArray());
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting the two factor auth entered codes for user", ex);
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
        /// Delete secret key linked to position id and/or user id
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="username"></param>
        /// <param name="transaction"></param>
        public void DeleteTwoFactorAuthDataForPositionOrUser(long? positionId, string username, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { positionId, username, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The same filter shape as the codes delete above, but applied to two_factor_auth, so
            // this removes stored secret keys rather than entered codes.
            string query = "DELETE FROM two_factor_auth WHERE";
            try
            {
                var parameterList = new List<IDataParameter>();

                // Position part
                var positionWhere = "";
                // As in the codes delete, a null position leaves this part out and the (long) cast
                // relies on this check.
                if (positionId != null)
                {
                    positionWhere = " position_id = " + DataHelper.GetParameterName("positionId");
                    parameterList.Add(DataHelper.GetParameter("positionId", (long)positionId));
                }
                // Users part
                var username0Where = "";
                if (!string.IsNullOrEmpty(username))
                {
                    // AND is used here too: position 7 plus user "u1" deletes only rows holding
                    // both, not every row for position 7.
                    var connectionText = positionWhere.Length > 0 ? " AND" : "";
                    username0Where = $" {connectionText} user_id = {DataHelper.GetParameterName("userId0")}";
                    parameterList.Add(DataHelper.GetUserIdParam("userId0", username));
                }

                // With neither filter given, nothing follows WHERE; callers supply at least one.
                string finalQuery = $"{query}{positionWhere}{username0Where}";

                // Runs inside the caller's transaction when one is passed, so the deletion can be
                // rolled back together with related changes.
                reader = (transaction == null)
                    ? dh.ExecuteReader(CommandType.Text, finalQuery, parameterList.ToArray())
                    : dh.ExecuteReader(transaction, CommandType.Text, finalQuery, parameterList.ToArray());
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting the two factor auth data for user", ex);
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
        /// Replace all two factor codes entered with specific position id to another
        /// </summary>
        /// <param name="oldPositionId"></param>
        /// <param name="newPositionId"></param>
        /// <param name="transaction"></param>
        public void ReplaceTwoFactorCodesPositionId(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldPositionId, newPositionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Every codes row with the old position id is moved to the new one; rows linked only
            // by user id are not touched.
            string query = "UPDATE two_factor_auth_codes SET position_id = " + DataHelper.GetParameterName("newPositionId") + " WHERE position_id = " + DataHelper.GetParameterName("oldPositionId");
            try
            {
                // Parameters are named, so their order in the array does not have to follow their
                // order in the query text.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newPositionId", newPositionId),
                    DataHelper.GetParameter("oldPositionId", oldPositionId)
                };
                // No row count is checked: an old id with no rows simply updates nothing.
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure setting old position Id to new in two-factor auth codes table", ex);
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
        /// Replace all secret keys with specific position id to another
        /// </summary>
        /// <param name="oldPositionId"></param>
        /// <param name="newPositionId"></param>
        /// <param name="transaction"></param>
        public void ReplaceTwoFactorPositionId(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldPositionId, newPositionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The same position move as for codes, applied to the secret-key table; the two
            // updates are separate and each must be called on its own.
            string query = "UPDATE two_factor_auth SET position_id = " + DataHelper.GetParameterName("newPositionId") + " WHERE position_id = " + DataHelper.GetParameterName("oldPositionId");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newPositionId", newPositionId),
                    DataHelper.GetParameter("oldPositionId", oldPositionId)
                };
                // Passing the same transaction to both replace methods keeps the two tables
                // consistent if one of them fails.
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure setting old position Id to new in two-factor auth table", ex);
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
        /// Replaces old username with new for all entered codes
        /// </summary>
        /// <param name="oldUsername"></param>
        /// <param name="newUsername"></param>
        /// <param name="transaction"></param>
        public void ReplaceTwoFactorAuthCodesUserId(string oldUsername, string newUsername, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUsername, newUsername, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Both user names are bound through GetParameter here, whereas user_id filters
            // elsewhere in this class use GetUserIdParam.
            string query = "UPDATE two_factor_auth_codes SET user_id = " + DataHelper.GetParameterName("newUsername") + " WHERE user_id = " + DataHelper.GetParameterName("oldUsername");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newUsername", newUsername),
                    DataHelper.GetParameter("oldUsername", oldUsername)
                };
                // Rows whose user_id equals oldUsername get newUsername; an old name with no rows
                // changes nothing.
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
            }
            catch (Exception ex)
            {
                // The failure message includes both user names, so they appear in the trace.
                Log.TraceCatch($"Failure setting old username of {oldUsername} to {newUsername} in two-factor auth codes table", ex);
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
        /// Replaces old username with new in two factor auth (for user column)
        /// </summary>
        /// <param name="oldUsername"></param>
        /// <param name="newUsername"></param>
        /// <param name="transaction"></param>
        public void ReplaceTwoFactorAuthUserId(string oldUsername, string newUsername, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUsername, newUsername, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The same rename applied to two_factor_auth, where the user's secret key row lives.
            string query = "UPDATE two_factor_auth SET user_id = " + DataHelper.GetParameterName("newUsername") + " WHERE user_id = " + DataHelper.GetParameterName("oldUsername");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newUsername", newUsername),
                    DataHelper.GetParameter("oldUsername", oldUsername)
                };
                // Like the other updates, this runs with or without the caller's transaction and
                // ignores how many rows changed.
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure setting old username of {oldUsername} to {newUsername} in two-factor auth table", ex);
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
        /// Returns true if an application setups should have two factor authentication active
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool ApplicationSetupRequiresTwoFactor(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Counts setups with the given OppsettId whose two_factor_auth_req equals 1. An
            // unknown setup id and a setup with any other flag value both count 0.
            string query = "SELECT COUNT(*) FROM ApplikasjonOppsett WHERE OppsettId = " + DataHelper.GetParameterName("setupId") + " AND two_factor_auth_req = 1";
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("setupId", setupId)
                    };
                // The setup id is an int and is bound through GetParameter, unlike the user id
                // filters.
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
                bool toReturn = false;
                if (reader.Read())
                {
                    // Convert.ToInt32 accepts whatever numeric type the provider returns for
                    // COUNT(*); any count above zero means two-factor is required.
                    toReturn = Convert.ToInt32(reader[0]) > 0;
                }

                Log.TraceExit(toReturn);
                return toReturn;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking if app setup requires two factor auth", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Returns true if user has two factor active
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool SuperuserHasTwoFactorActive(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Any two_factor_auth row with this user id counts, whether or not the row also
            // carries a position id.
            string query = "SELECT COUNT(*) FROM two_factor_auth WHERE user_id = " + DataHelper.GetParameterName("userId0");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                    {
                        DataHelper.GetUserIdParam("userId0", userId)
                    };
                // Runs alone or inside the caller's transaction, like every query in this class.
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
                bool toReturn = false;
                if (reader.Read())
                {
                    // True as soon as at least one key row exists for the user; duplicates make no
                    // difference.
                    toReturn = Convert.ToInt32(reader[0]) > 0;
                }

                Log.TraceExit(toReturn);
                return toReturn;
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure checking if two factor is active for bruker", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Returns true if employee has two factor active
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool PositionHasTwoFactorActive(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Matches on position_id alone, so a row that also has a user id still counts for the
            // position.
            string query = "SELECT COUNT(*) FROM two_factor_auth WHERE position_id = " + DataHelper.GetParameterName("positionId");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("positionId", positionId)
                    };
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
                bool toReturn = false;
                if (reader.Read())
                {
                    // True when the count is above zero; a position with no key row yields false.
                    toReturn = Convert.ToInt32(reader[0]) > 0;
                }

                Log.TraceExit(toReturn);
                return toReturn;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking if two factor is active for employee", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Loads one two_factor_auth row into a TwoFactorAuthModel, filtering on position and user
        /// id joined with AND, like the delete methods: with both given, the row must hold both.
        /// The same precondition applies: at least one filter must be supplied. Only the first
        /// matching row is used. Null is returned when nothing matches.
        /// </summary>
        public TwoFactorAuthModel GetTwoFactorDataForUsernameOrPositionId(long? positionId, string userId, ITransactionHelper transaction)
        {
            // The trace lists userId before positionId, the reverse of the parameter order.
            Log.TraceEntry(new object[] { userId, positionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            string query = "SELECT user_id, position_id, secret_key FROM two_factor_auth WHERE";
            try
            {
                var parameterList = new List<IDataParameter>();

                // Position part
                var positionWhere = "";
                if (positionId != null)
                {
                    // The (long) cast is safe because this branch only runs when positionId has a
                    // value.
                    positionWhere = " position_id = " + DataHelper.GetParameterName("positionId");
                    parameterList.Add(DataHelper.GetParameter("positionId", (long)positionId));
                }
                // Users part
                var username0Where = "";
                if (!string.IsNullOrEmpty(userId))
                {
                    // " AND" is added only when a position part exists, giving for example "WHERE
                    // position_id = <positionId>  AND user_id = <userId0>".
                    var connectionText = positionWhere.Length > 0 ? " AND" : "";
                    username0Where = $" {connectionText} user_id = {DataHelper.GetParameterName("userId0")}";
                    parameterList.Add(DataHelper.GetUserIdParam("userId0", userId));
                }

                string finalQuery = $"{query}{positionWhere}{username0Where}";

                reader = (transaction == null) 
                    ? dh.ExecuteReader(CommandType.Text, finalQuery, parameterList.ToArray())
                    : dh.ExecuteReader(transaction, CommandType.Text, finalQuery, parameterList.ToArray());
                // Stays null when no row matches, which is how callers see "no two-factor data".
                TwoFactorAuthModel model = null;
                if (reader.Read())
                {
                    // Columns are read by index, so they must match the SELECT order user_id,
                    // position_id, secret_key. SecretKey uses Convert.ToString, which gives an
                    // empty string rather than null for a database null.
                    model = new TwoFactorAuthModel()
                    {
                        UserId = DataHelper.Null2NullString(reader[0]),
                        PositionId = DataHelper.Object2NullableLong(reader[1]),
                        SecretKey = Convert.ToString(reader[2])
                    };
                }

                Log.TraceExit(model);
                return model;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure getting two factor data", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Returns true if any of the positions or the user has entered the same code within drift tolerance period
        /// </summary>
        /// <param name="positionIds"></param>
        /// <param name="userId"></param>
        /// <param name="enteredCode"></param>
        /// <param name="fromDateTime"></param>
        /// <param name="toDateTime"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool HasAnyPositionOrUserEnteredSameCodeWithinDriftTolerance(List<long> positionIds, string userId, string enteredCode, DateTime fromDateTime, DateTime toDateTime, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, userId, enteredCode, fromDateTime, toDateTime, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The code must match exactly, and BETWEEN includes both ends of the time window, so a
            // code entered exactly at fromDateTime or toDateTime counts.
            string query = "SELECT COUNT(*) FROM two_factor_auth_codes WHERE used_code = " + DataHelper.GetParameterName("enteredCode") + " AND code_entered_on BETWEEN " + DataHelper.GetParameterName("fromDateTime") + " AND " + DataHelper.GetParameterName("toDateTime");
            try
            {
                var parameters = new List<IDataParameter>() {
                    DataHelper.GetParameter("enteredCode", enteredCode),
                    DataHelper.GetParameter("fromDateTime", fromDateTime),
                    DataHelper.GetParameter("toDateTime", toDateTime)
                };

                // The base query already holds the code and time filters; the user and position
                // filters are appended to it below.
                var filteredQuery = query;
                var userIdWhere = "";
                if (!String.IsNullOrEmpty(userId))
                {
                    userIdWhere = "user_id = " + DataHelper.GetParameterName("userId0");
                    parameters.Add(DataHelper.GetUserIdParam("userId0", userId));
                }

                var positionWhere = "";
                if (!positionIds.IsNullOrEmpty())
                {
                    // As in the secret-key lookup, the IN list comes from ExpandInClause and is
                    // carried in the query text, not in parameters.
                    var positionInClause = SQLHelper.ExpandInClause("position_id IN ({0})", positionIds);
                    positionWhere = $"({positionInClause})";
                }

                // With both filters, the OR is wrapped in parentheses so it stays inside the code
                // and time conditions. For user "u1" and positions [3, 4] the tail is "AND
                // (user_id = <userId0> OR (position_id IN (…)))". Without the outer parentheses,
                // any row for the user would match regardless of code or time.
                if (userIdWhere.Length > 0 && positionWhere.Length > 0)
                {
                    filteredQuery = $"{filteredQuery} AND ({userIdWhere} OR {positionWhere})";
                }
                else if (userIdWhere.Length > 0)
                {
                    filteredQuery = $"{filteredQuery} AND {userIdWhere}";
                }
                else if (positionWhere.Length > 0)
                {
                    filteredQuery = $"{filteredQuery} AND {positionWhere}";
                }

                // When neither user nor positions are given, no filter is appended, so the count
                // covers the same code entered by anyone in the window.
                reader = (transaction == null) 
                    ? dh.ExecuteReader(CommandType.Text, filteredQuery, parameters.ToArray()) 
                    : dh.ExecuteReader(transaction, CommandType.Text, filteredQuery, parameters.ToArray());
                bool toReturn = false;
                if (reader.Read())
                {
                    // True when any matching row exists, meaning the code has already been used in
                    // the window.
                    toReturn = Convert.ToInt32(reader[0]) > 0;
                }

                Log.TraceExit(toReturn);
                return toReturn;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking if user is reusing same code", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Lists all positions held by the employee of the given position, together with the user attached to that employee
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public (string, List<long>) ListOtherPositionsAndAttachedUserByPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // ep2 pins the given position, and its employee_id selects every position of that
            // employee through ep1, including the given one. The LEFT JOIN keeps positions whose
            // employee has no bruker row, with a null bruker_id. Rows marked deleted on either
            // side are excluded.
            string query = $@"
        SELECT ep1.position_id, b.bruker_id FROM employee_position ep1
        INNER JOIN employee_position ep2 ON ep1.employee_id = ep2.employee_id AND ep2.position_id = {DataHelper.GetParameterName("positionId")}
        LEFT JOIN bruker b ON b.bruker_ansatt_nr = ep1.employee_id
        WHERE ep1.deleted = 0 AND ep2.deleted = 0";
            try
            {
                var parameters = new List<IDataParameter>() {
                    DataHelper.GetParameter("positionId", positionId)
                };

                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray()) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());
                List<long> toReturn = new List<long>();
                string userId = null;
                // One row comes back per position and per matching bruker row, so the same
                // position can appear several times.
                while (reader.Read())
                {
                    // Null2LongMin maps a null position to Int64.MinValue, which is skipped.
                    // Contains removes duplicates: rows for positions 3, 3, 8 yield [3, 8].
                    long readPositionId = DataHelper.Null2LongMin(reader[0]);
                    if (readPositionId != Int64.MinValue && !toReturn.Contains(readPositionId))
                    {
                        toReturn.Add(readPositionId);
                    }

                    string readUserId = DataHelper.Null2NullString(reader[1]);
                    // The user id is overwritten by each non-null value, so with several attached
                    // users the last row read wins. It stays null when none is attached.
                    if (readUserId != null)
                    {
                        userId = readUserId;
                    }
                }
                // If the given position has no active link, the result is (null, empty list).
                var returnValue = (userId, toReturn);

                Log.TraceExit(returnValue);
                return returnValue;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing positions and user attached to position", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Lists all position ids attached to user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public List<long> ListPositionIdsAttachedToUserId(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Joins active employee_position rows to the bruker row with this user id through
            // bruker_ansatt_nr; an unknown user yields no rows.
            string query = $@"
        SELECT ep.position_id FROM employee_position ep
        INNER JOIN bruker b ON ep.employee_id = b.bruker_ansatt_nr AND b.bruker_id = {DataHelper.GetParameterName("userId0")}
        WHERE ep.deleted = 0";
            try
            {
                var parameters = new List<IDataParameter>() {
                    DataHelper.GetUserIdParam("userId0", userId)
                };

                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray()) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());
                List<long> toReturn = new List<long>();
                // Positions are added as read, without removing duplicates, unlike
                // ListOtherPositionsAndAttachedUserByPosition.
                while (reader.Read())
                {
                    long readPositionId = Convert.ToInt64(reader[0]);
                    toReturn.Add(readPositionId);
                }

                Log.TraceExit(toReturn);
                return toReturn;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing positions attached to user id", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Deletes two factor used codes entered within the specified interval
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="positionId">Position id to hit specifially. If null then hits everybody</param>
        /// <param name="transaction"></param>
        /// <exception cref="Exception"></exception>
        public void DeleteTwoFactorUsedCodesInIntervalForPositionOrEverybody(DateTime fromDate, DateTime toDate, long? positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fromDate, toDate, positionId, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // BETWEEN includes both fromDate and toDate, so codes entered exactly at either bound
            // are deleted too.
            string query = $@"DELETE FROM two_factor_auth_codes WHERE code_entered_on BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND "+ DataHelper.GetParameterName("toDate");
            try
            {
                var parameters = new List<IDataParameter>() {
                        DataHelper.GetParameter("fromDate", fromDate),
                        DataHelper.GetParameter("toDate", toDate)
                    };
                var filteredQuery = query;
                // With a position id, only that position's codes in the interval are removed, and
                // rows holding only a user id are left. With null, every code row in the interval
                // is deleted, whatever its position or user.
                if (positionId != null)
                {
                    parameters.Add(DataHelper.GetParameter("positionId", (long)positionId));
                    filteredQuery = filteredQuery + " AND position_id = " + DataHelper.GetParameterName("positionId");
                }

                // Runs alone or inside the caller's transaction; an interval with no rows deletes
                // nothing and is not an error.
                reader = (transaction == null)
                    ? dh.ExecuteReader(CommandType.Text, filteredQuery, parameters.ToArray())
                    : dh.ExecuteReader(transaction, CommandType.Text, filteredQuery, parameters.ToArray());
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure removing old two factor used codes in interval", ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Saves latest used code to have a save of how long ago it was used
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="userId"></param>
        /// <param name="usedCode"></param>
        /// <param name="dateTime"></param>
        /// <param name="transaction"></param>
        /// <exception cref="Exception"></exception>
        public void SaveLatestUsedCodeToUser(long? positionId, string userId, string usedCode, DateTime dateTime, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, userId, usedCode, dateTime, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Each call inserts a new row, so repeated codes give several rows. These rows are
            // what the reuse check counts and what the interval delete prunes, both through
            // code_entered_on.
            string query = "INSERT INTO two_factor_auth_codes (position_id, user_id, used_code, code_entered_on) VALUES (" + DataHelper.GetParameterName("positionId") + ", " + DataHelper.GetParameterName("userId") + ", "+ DataHelper.GetParameterName("usedCode") + ", " + DataHelper.GetParameterName("dateTime") + ")";
            try
            {
                // Position and user id are converted the same way as in SaveUserWithTwoFactorKey.
                // The code and the caller's dateTime are bound as given, so the timestamp comes
                // from the caller, not from the database.
                var parameters = new IDataParameter[]{
                    DataHelper.GetParameter("positionId", DataHelper.NullableLong2Null(positionId)),
                    DataHelper.GetParameter("userId", DataHelper.EmptyString2Null(userId)),
                    DataHelper.GetParameter("usedCode", usedCode),
                    DataHelper.GetParameter("dateTime", dateTime)
                };
                // No result is read from the insert; the reader is only closed in the finally
                // block.
                reader = (transaction == null) ? dh.ExecuteReader(CommandType.Text, query, parameters) : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure inserting a new entry into two_factor_auth_codes", ex);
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
