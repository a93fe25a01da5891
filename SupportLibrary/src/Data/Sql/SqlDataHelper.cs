using Microsoft.Data.SqlClient;
using System;
using System.Text;
using SupportLibrary.Tools;
using System.Data;
using System.Data.Common;
using SupportLibrary.Configuration;
using SupportLibrary.Logging;
using System.Xml;
using SupportLibrary.SupportLib;
using System.Threading;

namespace SupportLibrary.Data.Sql
{
    /// <summary>
    /// A SQL Server implementation of IDataHelper. Every call goes through one of the internal
    /// execute methods, which share the same rules: prepare the command, hook up context
    /// cancellation, log at debug level, release resources only when no transaction owns them, and
    /// map server-side cancellation to OperationCanceledException.
    /// </summary>
    public sealed class SqlDataHelper : Singleton, IDataHelper, IConfigurable
    {
        #region Fields

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SqlDataHelper));
        /// <summary>
        /// The command timeout is in seconds and applies to every command this instance creates
        /// with it, so the limit here is five minutes.
        /// </summary>
        private int _queryTimeout = 300;
        /// <summary>
        /// The name of the attribute that LoadConfiguration reads from the configuration node.
        /// </summary>
        private const string CONNECTIONSTRING_ATTR = "connectionString";

        #endregion Fields

        #region Constructors

        public SqlDataHelper() : base() { }

        #endregion Constructors

        #region Helper Methods

        private static void AttachParameters(IDbCommand command, IDataParameter[] commandParameters)
        {
            // Every parameter is cast to SqlParameter, so parameters created by another provider
            // fail here with an InvalidCastException.
            foreach (SqlParameter p in commandParameters)
            {
                // An InputOutput parameter whose Value is null is sent as DBNull instead. For
                // SqlClient, a null Value means the parameter is not supplied at all, while DBNull
                // sends an SQL NULL.
                if ((p.Direction == ParameterDirection.InputOutput) && (p.Value == null))
                {
                    p.Value = DBNull.Value;
                }

                ((SqlCommand)command).Parameters.Add(p);
            }
        }

        private static void AssignParameterValues(IDataParameter[] commandParameters, object[] parameterValues)
        {
            // If either array is null, nothing is assigned and no error is raised.
            if ((commandParameters == null) || (parameterValues == null))
            {
                return;
            }

            // Values are matched to parameters strictly by position. For example, a procedure with
            // three discovered parameters called with two values throws here instead of leaving
            // one parameter unset.
            if (commandParameters.Length != parameterValues.Length)
            {
                throw new ArgumentException("Parameter count does not match Parameter Value count.");
            }

            for (int i = 0, j = commandParameters.Length; i < j; i++)
            {
                // Position i in the values array goes to position i in the discovered parameter
                // set, so the caller's order must match the order in the procedure definition.
                commandParameters[i].Value = parameterValues[i];
            }
        }

        /// <summary>
        /// Prepares a connection to execute a command. The given command is prepared with the best connection available 
        /// (connection given, external transaction, internal connection)
        /// </summary>
        /// <param name="command">The reference to the main command that will be prepared</param>
        /// <param name="connection">The sql connection to be used (can be null)</param>
        /// <param name="transaction">The external transaction to be used (can be null)</param>
        /// <param name="commandType">The command type (e.g. stored procedure, text, etc)</param>
        /// <param name="commandText">The sql instruction</param>
        /// <param name="commandParameters">The parameters of the sql instruction</param>
        /// <returns>The registration of the cancellation token related to the current context, or null if there is none</returns>
        private static CancellationTokenRegistration? PrepareCommandAndRegisterCancellationToken(IDbCommand command, IDbConnection connection,
            IDbTransaction transaction, CommandType commandType, string commandText, IDataParameter[] commandParameters)
        {
            // A connection that is already open is used as it is. A closed connection is opened
            // here and is left open afterwards unless a failure triggers CleanUp.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            command.Connection = connection;
            command.CommandText = commandText;

            if (transaction != null)
            {
                // Assigning the transaction is required when the connection has an active local
                // transaction, because SqlClient refuses to run a command on such a connection
                // without it.
                command.Transaction = transaction;
            }
            // Put here to differentiate from the case in which we explicitly do not want to use a transaction. In this case, we will throw an exception 
            // when the test is running in order to verify that we are inside a transaction
            else if (DataHelper.TestRunning)
                throw new InvalidOperationException("A test without a test transaction is not allowed");

            command.CommandType = commandType;

            // A null parameter array is allowed and simply means the command has no parameters.
            if (commandParameters != null)
            {
                AttachParameters(command, commandParameters);
            }

            CancellationToken? ct = AsyncContextUsageHelper.GetCancellationTokenFromContext();
            if (ct.HasValue)
            {
                // A token that is already cancelled stops the call here, before anything is sent
                // to the server. The connection may already have been opened above, and the
                // caller's catch block runs CleanUp for it.
                ct.Value.ThrowIfCancellationRequested();
                // When the context token fires, the command is cancelled on the server. The
                // registration is returned so the caller can dispose it in its finally block. Once
                // it is disposed, a later cancellation no longer reaches this command, and that
                // includes a reader that is still being read after the method returned.
                return ct.Value.Register(() => command.Cancel());
            }

            return null;
        }

        /// <summary>
        /// Cleanup after a failed reader call. When a transaction is given, nothing is touched,
        /// because the connection and the transaction belong to the transaction helper. Otherwise
        /// the reader is closed, then the command is cancelled, then the connection is closed.
        /// </summary>
        private static void CleanUp(IDbConnection connection, IDbTransaction transaction, IDbCommand cmd, IDataReader dr)
        {
            if (transaction == null)
            {
                if (dr != null)
                {
                    try
                    {
                        if (dr.IsClosed == false)
                        {
                            dr.Close();
                        }
                    }
                    catch { }
                }

                CleanUp(connection, transaction, cmd);
            }
        }

        /// <summary>
        /// This overload is used for commands without a reader. It follows the same rule: it acts
        /// only when no transaction was passed in.
        /// </summary>
        private static void CleanUp(IDbConnection connection, IDbTransaction transaction, IDbCommand cmd)
        {
            if (transaction == null)
            {
                if (cmd != null)
                {
                    try
                    {
                        // Cancelling first stops any server work still running for this command
                        // before its connection is closed.
                        cmd.Cancel();
                    }
                    catch { }
                }

                CleanUp(connection, transaction);
            }
        }

        /// <summary>
        /// Closes the connection only when it is not already closed. Any error is swallowed so that
        /// the caller's original exception is the one that propagates.
        /// </summary>
        private static void CleanUp(IDbConnection connection, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                try
                {
                    if (transaction != null)
                        transaction.Rollback();
                    // Closing a caller-supplied connection here means that, after a failed call
                    // without a transaction, the caller gets its connection back closed.
                    if ((connection != null) && (connection.State != ConnectionState.Closed))
                        connection.Close();
                }
                catch { }
            }
        }
        #endregion Helper Methods

        #region Object Parameters helper

        /// <summary>
        /// Private helper method that execute a stored procedure and its parameters retrieving the stored procedure parameters from the stored procedure cache.
        /// </summary>
        /// <param name="spName">The stored procedure/functiojn name</param>
        /// <param name="parameterValues">The array of parameter values</param>
        /// <returns>An array of SqlParamters with the set of parameters needed to call the stored procedure/function</returns>
        private SqlParameter[] commandParametersFromObjectParameters(string spName, object[] parameterValues)
        {
            // A null or empty value array gives null, and the command then runs with no parameters
            // attached.
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                // The parameter set is looked up using this instance's ConnectionString, even in
                // overloads that execute on a connection or transaction supplied by the caller.
                // The procedure therefore has to exist with the same signature in the database
                // that this connection string points to.
                SqlParameter[] commandParameters = SqlHelperParameterCache.GetSpParameterSet(ConnectionString, spName);

                AssignParameterValues(commandParameters, parameterValues);

                return commandParameters;
            }
            return null;
        }

        #endregion Object Parameters helper

        #region Implementation Interfaces

        public string ConnectionString { get; set; }

        public string SqlWildcard
        {
            // The multi-character wildcard used in SQL Server LIKE patterns.
            get { return "%"; }
        }

        /// <summary>
        /// This acts as a factory for DbParameter inheritants with some default values defined
        /// like an empty string as default, the input direction and the NULLable flag setted.
        /// </summary>
        /// <param name="parameterName">the name of the parameter</param>
        /// <param name="parameterValue">The value of the parameter</param>
        /// <returns>The new parameter</returns>
        public IDataParameter GetParameter(string parameterName, object parameterValue)
        {
            // The value's SQL type is inferred by SqlClient from its CLR type. IsNullable is set
            // to true on every parameter this overload creates.
            return new SqlParameter(parameterName, parameterValue)
                            {
                                IsNullable = true
                            };
        }

        public IDataParameter GetParameter(string parameterName, GeneralDbType type)
        {
            return GetParameter(parameterName, type, 0);
        }

        public IDataParameter GetParameter(string parameterName, GeneralDbType type, int size)
        {
            var dbType = ConvertDbType(type);
            // A size of 0, which the two-argument overload passes, leaves the size to be inferred
            // by SqlClient from the value.
            return new SqlParameter(parameterName, dbType, size);
        }

        public IDataParameter GetParameter(string parameterName, GeneralDbType type, int size,
                                    ParameterDirection direction)
        {
            var dbType = ConvertDbType(type);
            var sqlParameter = new SqlParameter(parameterName, dbType, size)
            {
                Direction = direction
            };
            return sqlParameter;
        }

        public IDataParameter GetParameter(string parameterName, object parameterValue, GeneralDbType type)
        {
            // The explicit type overrides the type that SqlClient would infer from the value.
            var sqlParameter = new SqlParameter(parameterName, parameterValue) { SqlDbType = ConvertDbType(type)};
            return sqlParameter;
        }

        public IDataParameter GetParameter(string parameterName, GeneralDbType type, int size,
                                    ParameterDirection direction, bool isNullable, byte precision, byte scale,
                                    string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            var dbType = ConvertDbType(type);
            return new SqlParameter(parameterName, dbType, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, value);
        }

        [Obsolete("Not supported in the new NET Framework SDK data provider")]
        public IDataParameter GetParameter(string parameterName, GeneralDbType type, int size,
                                    ParameterDirection direction, byte precision, byte scale,
                                    string sourceColumn, DataRowVersion sourceVersion, bool sourceColumnNullMapping,
                                    object value,
                                    string xmlSchemaCollectionDatabase, string xmlSchemaCollectionOwningSchema,
                                    string xmlSchemaCollectionName)
        {
            var dbType = ConvertDbType(type);
            var sqlParameter = new SqlParameter(parameterName, dbType, size);
            return sqlParameter;
        }

        public IDbDataParameter GetUserIdParam(string paramName, string userId)
        {
           // The user id is lower-cased with the invariant culture, so the comparison in the
           // database does not depend on the caller's casing. For example, "JSmith" is sent as
           // "jsmith". The result then passes through DataHelper.EmptyString2Null, and a null
           // userId stays null before that call.
           object value = DataHelper.EmptyString2Null(userId?.ToLowerInvariant());
            SqlParameter retVal = new SqlParameter(paramName, value)
            {
                SqlDbType = SqlDbType.VarChar
            };
            return retVal;
        }

        public IDataParameter GetStructuredParameter(string name, DataTable tvp, string typeName)
        {
            // The value is sent as a table-valued parameter. typeName must name the user-defined
            // table type that the server expects, and the columns of the DataTable must match that
            // type.
            var param = new SqlParameter(name, SqlDbType.Structured)
            {
                TypeName = typeName,
                Value = tvp
            };

            return param;
        }

        private static SqlDbType ConvertDbType(GeneralDbType type)
        {
            // Integer is the one name that differs, because SqlDbType calls this type Int, so it
            // is mapped explicitly before the name lookup.
            if (type == GeneralDbType.Integer)
            {
                return SqlDbType.Int;
            }

            // GeneralDbType is mapped to SqlDbType by member name. Any GeneralDbType member
            // without a SqlDbType member of the same name throws InvalidOperationException. For
            // example, a value named VarChar maps to SqlDbType.VarChar.
            if (!Enum.IsDefined(typeof(SqlDbType), type.ToString()))
            {
                var message = string.Format("SqlDbType enum doesn't include the value {0}", type);
                throw new InvalidOperationException(message);
            }

            // Enum.Parse here is case-sensitive. It succeeds only because IsDefined above has
            // already confirmed an exact name match.
            var dbType = (SqlDbType)Enum.Parse(typeof(SqlDbType), type.ToString());
            return dbType;
        }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <returns></returns>
        public string GetParameterName(string paramName)
        {
            // Prefixes the name with the SQL Server parameter marker. For example, "Id" becomes
            // "@Id".
            return "@" + paramName;
        }


        /// <summary>
        /// Gets a new connection string builder given a connection string
        /// </summary>
        /// <param name="connectionString">The connection string that the builder should use</param>
        /// <returns>A new connection string builder with the given connection string that can be used to see the different parameters of the connection string 
        /// (data source, user id, password, etc)</returns>
        public DbConnectionStringBuilder GetNewConnectionStringBuilder(string connectionString)
        {
            return new SqlConnectionStringBuilder(connectionString);
        }

        /// <summary>
        /// Gets a new connectiion based on the given connection string
        /// </summary>
        /// <param name="connectionString">The connection string used in the database connection</param>
        /// <returns>The connection object</returns>
        public IDbConnection GetNewConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        #endregion Implementation Interfaces

        /// <summary>
        /// Overload to the exec query method opening a connection
        /// </summary>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>The number of records affected by the query</returns>
        public int ExecuteNonQuery(CommandType commandType, string commandText)
        {
            return ExecuteNonQuery(commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method opening a connection with the parameters of the instruction
        /// </summary>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>The number of records affected by the query</returns>
        public int ExecuteNonQuery(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            // The using block closes the connection once the call has fully completed and its
            // result has been read, and it does so even if the call throws.
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                return internalExecuteNonQuery(connection, null, commandType, commandText, commandParameters);
            }
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order and using internal connection
        /// </summary>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>The number of records affected by the query</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public int ExecuteNonQuery(string spName, params object[] parameterValues)
        {
            // An empty or null value array skips parameter discovery entirely, so a procedure
            // without parameters costs no extra lookup.
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return ExecuteNonQuery(CommandType.StoredProcedure, spName, commandParameters);
            }
            else return ExecuteNonQuery(CommandType.StoredProcedure, spName);
        }

        /// <summary>
        /// Overload to the exec query method with a connection
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>The number of records affected by the query</returns>
        public int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText)
        {
            return internalExecuteNonQuery(connection, null, commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method with a connection with the parameters of the instruction
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>The number of records affected by the query</returns>
        public int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return internalExecuteNonQuery(connection, null, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given db connection
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>The number of records affected by the query</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public int ExecuteNonQuery(IDbConnection connection, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                // The caller's connection is used without a transaction. On success it stays open,
                // and on failure CleanUp closes it.
                return internalExecuteNonQuery(connection, null, CommandType.StoredProcedure, spName, commandParameters);
            }
            else return internalExecuteNonQuery(connection, null, CommandType.StoredProcedure, spName, null);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>The number of records affected by the query</returns>
        public int ExecuteNonQuery(ITransactionHelper transactionHelper, CommandType commandType, string commandText)
        {
            // The transaction helper supplies both the connection and the transaction. The
            // transaction must belong to that same connection.
            return internalExecuteNonQuery(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper with the parameters of the instruction
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>The number of records affected by the query</returns>
        public int ExecuteNonQuery(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return internalExecuteNonQuery(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the external connection and the possible transaction to execute the given query</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>The number of records affected by the query</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public int ExecuteNonQuery(ITransactionHelper transactionHelper, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                // With a transaction, a failure leaves the connection and the transaction
                // untouched. Rolling back is up to the transaction helper's owner.
                return internalExecuteNonQuery(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, commandParameters);
            }
            else return internalExecuteNonQuery(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, null);
        }

        /// <summary>
        /// Helper method to execute a query given a connection, a transaction, a command type and a sql instruction
        /// </summary>
        /// <param name="connection">The db connection to be used (can be null)</param>
        /// <param name="transaction">The external transaction to be used (can be null)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The sql instruction to execute</param>
        /// <param name="commandParameters">The parameters of the sql instruction</param>
        /// <returns>The number of records affected by the query</returns>
        private int internalExecuteNonQuery(IDbConnection connection, IDbTransaction transaction,
            CommandType commandType, string commandText, IDataParameter[] commandParameters)
        {
            SqlCommand cmd = null;
            CancellationTokenRegistration? registration = null;
            try
            {
                cmd = new SqlCommand { CommandTimeout = _queryTimeout };
                registration = PrepareCommandAndRegisterCancellationToken(cmd, connection, transaction, commandType, commandText, commandParameters);

                // The query text is built only when debug logging is on, so the string formatting
                // costs nothing otherwise.
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(GetQueryStringWithParameters(commandText, commandParameters));
                }
                
                // The count covers rows affected by the statements. With SET NOCOUNT ON in a
                // procedure, SqlClient returns -1.
                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Cleanup happens only on failure. On success, a connection opened by a public
                // overload is closed by its using block, and a caller-supplied connection stays
                // open for the caller.
                CleanUp(connection, transaction, cmd);

                // CleanUp runs first, so the connection is released whether the original exception
                // is rethrown or translated into a cancellation.
                ThrowCancelledExceptionIfFound(ex);

                if (ex is SqlException)
                {
                    // Only SqlExceptions are logged here with the query and its parameters. Other
                    // exceptions are rethrown without that log entry.
                    Log.TraceCatch("Problem with query: " + GetQueryStringWithParameters(commandText, commandParameters), ex);
                }

                // A bare throw keeps the original stack trace when no cancellation was detected.
                throw;
            }
            finally
            {
                // The registration is disposed before the command, so a cancellation that arrives
                // late cannot call Cancel on a command that has already been disposed.
                registration?.Dispose();
                cmd?.Dispose();
            }
        }

        static void ThrowCancelledExceptionIfFound(Exception ex)
        {
            // SqlClient reports a cancelled command as a SqlException. Only an exception with this
            // message text is rethrown as OperationCanceledException, with the original kept as
            // the inner exception. Every other exception passes through unchanged to the caller's
            // throw.
            if (ex is SqlException 
                && ex.Message.Contains ("Operation cancelled by user"))
                throw new OperationCanceledException("The operation was canceled by the user", ex);
        }
        #region ExecuteDataset

        /// <summary>
        /// Overload to the exec query method registering a connection with the database
        /// </summary>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        public DataSet ExecuteDataset(CommandType commandType, string commandText)
        {
            return ExecuteDataset(commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method opening a connection with the parameters of the instruction
        /// </summary>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters used to execute the instruction</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        public DataSet ExecuteDataset(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            // DataSet results are fully loaded in memory, so closing the connection when the using
            // block ends does not affect the returned data.
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                return internalExecuteDataSet(connection, null, commandType, commandText, commandParameters);
            }
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order and using internal connection
        /// </summary>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public DataSet ExecuteDataset(string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return ExecuteDataset(CommandType.StoredProcedure, spName, commandParameters);
            }
            else return ExecuteDataset(CommandType.StoredProcedure, spName);
        }

        /// <summary>
        /// Overload to the exec query method with a connection
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        public DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText)
        {
            return internalExecuteDataSet(connection, null, commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method with a connection with the parameters of the instruction
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        public DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return internalExecuteDataSet(connection, null, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given db connection
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public DataSet ExecuteDataset(IDbConnection connection, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return internalExecuteDataSet(connection, null, CommandType.StoredProcedure, spName, commandParameters);
            }
            else return internalExecuteDataSet(connection, null, CommandType.StoredProcedure, spName, null);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        public DataSet ExecuteDataset(ITransactionHelper transactionHelper, CommandType commandType, string commandText)
        {
            return internalExecuteDataSet(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper with the parameters of the instruction
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        public DataSet ExecuteDataset(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return internalExecuteDataSet(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the external connection and the possible transaction to execute the given query</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public DataSet ExecuteDataset(ITransactionHelper transactionHelper, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return internalExecuteDataSet(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, commandParameters);
            }
            else return internalExecuteDataSet(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, null);
        }

        /// <summary>
        /// Helper method to execute a query given a connection, a transaction, a command type and a sql instruction
        /// </summary>
        /// <param name="connection">The sql connection to be used (can be null)</param>
        /// <param name="transaction">The external transaction to be used (can be null)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The sql instruction to execute</param>
        /// <param name="commandParameters">The parameters of the sql instruction</param>
        /// <returns>A DataSet object with the data returned in the query execution</returns>
        private DataSet internalExecuteDataSet(IDbConnection connection, IDbTransaction transaction,
            CommandType commandType, string commandText, IDataParameter[] commandParameters)
        {
            SqlCommand cmd = null;
            CancellationTokenRegistration? registration = null;
            try
            {
                cmd = new SqlCommand { CommandTimeout = _queryTimeout };
                registration = PrepareCommandAndRegisterCancellationToken(cmd, connection, transaction, commandType, commandText, commandParameters);

                if (Log.IsDebugEnabled)
                {
                    Log.Debug(GetQueryStringWithParameters(commandText, commandParameters));
                }
                
                // Every result set returned by the command becomes a separate table in the
                // DataSet, in the order the server returns them.
                var da = new SqlDataAdapter(cmd);
                var ds = new DataSet();
                // The connection is already open, and Fill leaves an open connection open. Closing
                // it is left to the caller's using block or to the transaction owner.
                da.Fill(ds);

                return ds;
            }
            catch (Exception ex)
            {
                CleanUp(connection, transaction, cmd);

                ThrowCancelledExceptionIfFound(ex);

                throw;
            }
            finally
            {
                registration?.Dispose();
                cmd?.Dispose();
            }
        }
        #endregion ExecuteDataset

        /// <summary>
        /// Helper method to execute a query given a connection, a transaction, a command type and a sql instruction returning a data reader with the result
        /// </summary>
        /// <param name="connection">The sql connection to be used (can be null)</param>
        /// <param name="transaction">The external transaction to be used (can be null)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The sql instruction to execute</param>
        /// <param name="commandParameters">The parameters of the sql instruction</param>
        /// <returns>A SqlDataReader object with the data returned in the query execution</returns>
        private SqlDataReader internalExecuteReader(IDbConnection connection, IDbTransaction transaction,
            CommandType commandType, string commandText, IDataParameter[] commandParameters, SqlConnectionOwnership connectionOwnership)
        {
            SqlCommand cmd = null;
            SqlDataReader dr = null;
            CancellationTokenRegistration? registration = null;
            try
            {
                cmd = new SqlCommand { CommandTimeout = _queryTimeout };
                registration = PrepareCommandAndRegisterCancellationToken(cmd, connection, transaction, commandType, commandText, commandParameters);

                if (Log.IsDebugEnabled)
                {
                    Log.Debug(GetQueryStringWithParameters(commandText, commandParameters));
                }
                
                // With Internal ownership the reader is opened with CloseConnection, so closing
                // the reader also closes the connection that ExecuteReader opened for it. With
                // External ownership the connection belongs to the transaction helper and must
                // stay open after the reader closes, so the plain overload is used.
                dr = connectionOwnership == SqlConnectionOwnership.External ?
                    cmd.ExecuteReader() : 
                    cmd.ExecuteReader(CommandBehavior.CloseConnection);
                // The caller owns the returned reader and has to close or dispose it. For internal
                // connections, that is the only thing that releases the connection.
                return dr;
            }
            catch (Exception ex)
            {
                CleanUp(connection, transaction, cmd, dr);

                ThrowCancelledExceptionIfFound(ex);

                throw;
            }
            finally
            {
                registration?.Dispose();
                // Disposing the command does not close the reader that was returned. The reader
                // stays usable until the caller closes it.
                cmd?.Dispose();
            }
        }

        #region ExecuteReader

        /// <summary>
        /// Overload to the exec query method registering a db connection
        /// </summary>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>A data reader with the data returned in the query execution</returns>
        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            return ExecuteReader(commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method opening a connection with the parameters of the instruction
        /// </summary>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters used to execute the instruction</param>
        /// <returns>A data reader with the data returned in the query execution</returns>
        public IDataReader ExecuteReader(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            // The connection is not wrapped in a using block because the returned reader still
            // needs it after this method returns. It is closed when the caller closes the reader,
            // through CommandBehavior.CloseConnection.
            var connection = new SqlConnection(ConnectionString);
            connection.Open();
            return internalExecuteReader(connection, null, commandType, commandText, commandParameters, SqlConnectionOwnership.Internal);
        }

        /// <summary>
        /// Executes an stored procedure/function with its parameters values with the parameters values in the given order and using internal connection
        /// </summary>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>A data reader with the data returned in the query execution</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public IDataReader ExecuteReader(string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return ExecuteReader(CommandType.StoredProcedure, spName, commandParameters);
            }
            else return ExecuteReader(CommandType.StoredProcedure, spName);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>A data reader with the data returned in the query execution</returns>
        public IDataReader ExecuteReader(ITransactionHelper transactionHelper, CommandType commandType, string commandText)
        {
            return internalExecuteReader(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, null, SqlConnectionOwnership.External);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper with the parameters of the instruction
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>A data reader with the data returned in the query execution</returns>
        public IDataReader ExecuteReader(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return internalExecuteReader(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, commandParameters, SqlConnectionOwnership.External);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the external connection and the possible transaction to execute the given query</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>A data reader with the data returned in the query execution</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public IDataReader ExecuteReader(ITransactionHelper transactionHelper, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return internalExecuteReader(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, commandParameters, SqlConnectionOwnership.External);
            }
            else return internalExecuteReader(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, null, SqlConnectionOwnership.External);
        }

        #endregion ExecuteReader

        #region ExecuteScalar

        /// <summary>
        /// Overload to the exec query method opening a connection
        /// </summary>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            return ExecuteScalar(commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method opening a connection with the parameters of the instruction
        /// </summary>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        public object ExecuteScalar(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                return internalExecuteScalar(connection, null, commandType, commandText, commandParameters);
            }
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order and using internal connection
        /// </summary>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public object ExecuteScalar(string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                var commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return ExecuteScalar(CommandType.StoredProcedure, spName, commandParameters);
            }
            return ExecuteScalar(CommandType.StoredProcedure, spName);
        }

        /// <summary>
        /// Overload to the exec query method with a connection
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        public object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText)
        {
            return internalExecuteScalar(connection, null, commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method with a connection with the parameters of the instruction
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        public object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText,
                                    params IDataParameter[] commandParameters)
        {
            return internalExecuteScalar(connection, null, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given db connection
        /// </summary>
        /// <param name="connection">The db connection (Note: It will be open if not open)</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public object ExecuteScalar(IDbConnection connection, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return internalExecuteScalar(connection, null, CommandType.StoredProcedure, spName, commandParameters);
            }
            return internalExecuteScalar(connection, null, CommandType.StoredProcedure, spName, null);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        public object ExecuteScalar(ITransactionHelper transactionHelper, CommandType commandType, string commandText)
        {
            return internalExecuteScalar(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper with the parameters of the instruction
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        public object ExecuteScalar(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return internalExecuteScalar(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the external connection and the possible transaction to execute the given query</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public object ExecuteScalar(ITransactionHelper transactionHelper, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return internalExecuteScalar(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, commandParameters);
            }
            else return internalExecuteScalar(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, null);
        }

        /// <summary>
        /// Helper method to execute a query given a connection, a transaction, a command type and a sql instruction
        /// </summary>
        /// <param name="connection">The sql connection to be used (can be null)</param>
        /// <param name="transaction">The external transaction to be used (can be null)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The sql instruction to execute</param>
        /// <param name="commandParameters">The parameters of the sql instruction</param>
        /// <returns>The result is returned as an object that the user will need to cast</returns>
        private object internalExecuteScalar(IDbConnection connection, IDbTransaction transaction,
            CommandType commandType, string commandText, IDataParameter[] commandParameters)
        {
            SqlCommand cmd = null;
            CancellationTokenRegistration? registration = null;
            try
            {
                cmd = new SqlCommand { CommandTimeout = _queryTimeout };
                registration = PrepareCommandAndRegisterCancellationToken(cmd, connection, transaction, commandType, commandText, commandParameters);

                if (Log.IsDebugEnabled)
                {
                    Log.Debug(GetQueryStringWithParameters(commandText, commandParameters));
                }
                
                // This returns the first column of the first row. The result is null when there
                // are no rows and DBNull when that value is SQL NULL.
                return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                CleanUp(connection, transaction, cmd);

                ThrowCancelledExceptionIfFound(ex);

                throw;
            }
            finally
            {
                registration?.Dispose();
                cmd?.Dispose();
            }
        }

        #endregion ExecuteScalar

        #region ExecuteXmlReader
        /// <summary>
        /// Overload to the exec query method
        /// </summary>
        /// <param name="connection">The sql connection to be used (can be null)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>An XmlReader with the result of the query execution</returns>
        public XmlReader ExecuteXmlReader(IDbConnection connection, CommandType commandType, string commandText)
        {
            // This runs on the given connection without a transaction. On failure CleanUp closes
            // the connection.
            return internalExecuteXmlReader(connection, null, commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method with a connection with the parameters of the instruction
        /// </summary>
        /// <param name="connection">The sql connection to be used (can be null)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>An XmlReader with the result of the query execution</returns>
        public XmlReader ExecuteXmlReader(IDbConnection connection, CommandType commandType, string commandText,
                                    params IDataParameter[] commandParameters)
        {
            return internalExecuteXmlReader(connection, null, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given db connection
        /// </summary>
        /// <param name="connection">The db connection</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>An XmlReader with the result of the query execution</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public XmlReader ExecuteXmlReader(IDbConnection connection, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return internalExecuteXmlReader(connection, null, CommandType.StoredProcedure, spName, commandParameters);
            }
            else return internalExecuteXmlReader(connection, null, CommandType.StoredProcedure, spName, null);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <returns>An XmlReader with the result of the query execution</returns>
        public XmlReader ExecuteXmlReader(ITransactionHelper transactionHelper, CommandType commandType, string commandText)
        {
            return internalExecuteXmlReader(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, null);
        }

        /// <summary>
        /// Overload to the exec query method with a transaction helper with the parameters of the instruction
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the connection and the transaction to execute the given query</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The string with the sql instruction</param>
        /// <param name="commandParameters">An array of parameters</param>
        /// <returns>An XmlReader with the result of the query execution</returns>
        public XmlReader ExecuteXmlReader(ITransactionHelper transactionHelper, CommandType commandType, string commandText,
                                    params IDataParameter[] commandParameters)
        {
            return internalExecuteXmlReader(transactionHelper.Connection, transactionHelper.Transaction, commandType, commandText, commandParameters);
        }

        /// <summary>
        /// Excecute an stored procedure/function with its parameters values with the parameters values in the given order with a given transaction helper
        /// </summary>
        /// <param name="transactionHelper">The transaction helper given that will specify the external connection and the possible transaction to execute the given query</param>
        /// <param name="spName">The stored procedure/function</param>
        /// <param name="parameterValues">An array of parameter values</param>
        /// <returns>An XmlReader with the result of the query execution</returns>
        /// <remarks>
        /// This method will query the database to discover the parameters for the 
        /// stored procedure (the first time each stored procedure is called), and cache
        /// the information for future use. 
        /// 
        /// The parameter values will be assigned in the order they are defined in the stored procedure definition(only following the same order,
        /// the values will be correctly assigned)
        /// </remarks>
        public XmlReader ExecuteXmlReader(ITransactionHelper transactionHelper, string spName, params object[] parameterValues)
        {
            if ((parameterValues != null) && (parameterValues.Length > 0))
            {
                SqlParameter[] commandParameters = commandParametersFromObjectParameters(spName, parameterValues);
                return internalExecuteXmlReader(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, commandParameters);
            }
            else return internalExecuteXmlReader(transactionHelper.Connection, transactionHelper.Transaction, CommandType.StoredProcedure, spName, null);
        }

        /// <summary>
        /// Helper method to execute a query given a connection, a transaction, a command type and a sql instruction
        /// </summary>
        /// <param name="connection">The sql connection to be used (can be null)</param>
        /// <param name="transaction">The external transaction to be used (can be null)</param>
        /// <param name="commandType">The command type (statement, stored procedure, function, etc) that will be executed</param>
        /// <param name="commandText">The sql instruction to execute</param>
        /// <param name="commandParameters">The parameters of the sql instruction</param>
        /// <returns>An XmlReader with the result of the query execution</returns>
        private XmlReader internalExecuteXmlReader(IDbConnection connection, IDbTransaction transaction,
            CommandType commandType, string commandText, IDataParameter[] commandParameters)
        {
            SqlCommand cmd = null;
            CancellationTokenRegistration? registration = null;
            try
            {
                cmd = new SqlCommand();
                registration = PrepareCommandAndRegisterCancellationToken(cmd, connection, transaction, commandType, commandText, commandParameters);

                // The caller owns the returned XmlReader. The connection stays open while it is
                // being read, and a connection passed without a transaction is not closed here on
                // success.
                return cmd.ExecuteXmlReader();
            }
            catch (Exception ex)
            {
                CleanUp(connection, transaction, cmd);

                ThrowCancelledExceptionIfFound(ex);

                throw;
            }
            finally
            {
                registration?.Dispose();
                cmd?.Dispose();
            }
        }

        #endregion

        #region ISingletonBase Members

        /// <summary>
        /// There is no per-instance setup. The connection string comes from LoadConfiguration or
        /// from the ConnectionString setter.
        /// </summary>
        protected override void initialize()
        {

        }

        /// <summary>
        /// Gets the instance of the type.
        /// </summary>
        /// <returns></returns>
        public new static SqlDataHelper GetInstance()
        {
            // There is a single shared instance obtained through the Singleton base class, so
            // ConnectionString and the timeout are shared by every caller.
            return (SqlDataHelper)internalGetInstance(typeof(SqlDataHelper));
        }

        #endregion ISingletonBase Members

        #region IConfigurable Members

        /// <summary>
        /// Reads the connection string from the configuration node. The node must be non-null,
        /// because its Attributes are read without a check.
        /// </summary>
        public void LoadConfiguration(XmlNode configurationNode)
        {
            //now it is possible to change the connection if necessary.
            //This can now be done through the use of the Config data
            XmlAttribute connectionAttribute = configurationNode.Attributes[CONNECTIONSTRING_ATTR];

            // A missing or empty attribute keeps the current ConnectionString. Configuration can
            // replace the connection string but never clear it.
            if (connectionAttribute != null && connectionAttribute.Value != string.Empty)
            {
                // Whatever comes from configuration always goes through the pool-size adjustment
                // before it is stored.
                this.ConnectionString = GetAdjustedConnectionString(connectionAttribute.Value);
            }
        }

        static string GetAdjustedConnectionString(string givenConnection)
        {
            // A null input is returned unchanged, so ToLower below is never called on null.
            if (givenConnection == null)
                return givenConnection;

            // The check ignores case, so "Max Pool Size", "MAX POOL SIZE" or "max pool size" given
            // in configuration is left as it is. Only when the setting is missing is a pool limit
            // of 1000 appended. For example, "Server=s;Database=d" becomes
            // "Server=s;Database=d;Max Pool Size=1000".
            if (!givenConnection.ToLower().Contains("max pool size"))
                givenConnection += ";Max Pool Size=1000";

            return givenConnection;
        }
        #endregion

        /// <summary>
        /// Sql connection ownership enumerated type.
        /// Internal => the connection must be used by the command. Command can close it. If the connection given was null => the command uses the connection stored in the string
        /// External => the connection was provided by an external mechanism e.g. transaction. The command cannot close it.
        /// </summary>
        enum SqlConnectionOwnership
        {
            /// <summary>
            /// The command may close this connection, through CloseConnection on the reader.
            /// </summary>
            Internal,
            /// <summary>
            /// The connection belongs to the caller or to the transaction helper and is never
            /// closed by the command.
            /// </summary>
            External
        }
        
        private string GetQueryStringWithParameters(string commandText, IDataParameter[] commandParameters)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(string.Format("Query: {0}", commandText));
            // Without parameters, the log entry contains only the query line.
            if (commandParameters != null)
            {
                stringBuilder.AppendLine("Parameters: ");
                foreach (var commandParameter in commandParameters)
                {
                    // Each parameter value is written as it is through its ToString, so whatever
                    // values are passed appear in the debug log.
                    stringBuilder.AppendLine(string.Format("{0} : {1}", commandParameter.ParameterName, commandParameter.Value));
                }                
            }
            return stringBuilder.ToString();
        }
    }
}
