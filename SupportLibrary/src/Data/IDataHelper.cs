/*
 * Describes one provider's data access as overload families: parameter builders, connection
 * builders, and five ways to run a command, giving no result, a DataSet, a reader, one value or an
 * XML reader. Each command family repeats by its first argument: nothing, an IDbConnection, or an
 * ITransactionHelper, whose Connection and Transaction let several calls share one transaction.
 * Within each group a command is given either as CommandType and text, optionally with built
 * parameters, or as a procedure name with bare values. Parameters are built through GetParameter,
 * so callers handle them as IDataParameter only.
 */
using System.Data;
using System.Data.Common;
using System.Xml;

namespace SupportLibrary.Data
{
    /// <summary>
    /// The database provider's helper: parameters, connections and command execution, either on
    /// a connection of its own or inside an ITransactionHelper.
    /// </summary>
    public interface IDataHelper
    {
        /// <summary>
        /// Settable, so one instance can be pointed at another database; the overloads with neither
        /// connection nor transaction take no connection details of their own.
        /// </summary>
        string ConnectionString { get; set; }

        string SqlWildcard { get; }

        IDataParameter GetParameter(string parameterName, object parameterValue);
        /// <summary>
        /// Int and Integer end up as the same SQL Server type, so either can be passed.
        /// </summary>
        IDataParameter GetParameter(string parameterName, GeneralDbType type);
        IDataParameter GetParameter(string parameterName, GeneralDbType type, int size);
        /// <summary>
        /// Output or InputOutput directions mark parameters the command writes back; their Value is
        /// read after the command has run.
        /// </summary>
        IDataParameter GetParameter(string parameterName, GeneralDbType type, int size, ParameterDirection direction);
        IDataParameter GetParameter(string parameterName, object parameterValue, GeneralDbType type);
        /// <summary>
        /// The two long forms set every property in one call; the next one drops isNullable, adds
        /// sourceColumnNullMapping and names an XML schema collection by database, owning schema
        /// and collection name.
        /// </summary>
        IDataParameter GetParameter(string parameterName, GeneralDbType type, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value);
        IDataParameter GetParameter(string parameterName, GeneralDbType type, int size, ParameterDirection direction, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, bool sourceColumnNullMapping, object value, string xmlSchemaCollectionDatabase, string xmlSchemaCollectionOwningSchema, string xmlSchemaCollectionName);
        /// <summary>
        /// Unlike the other builders it returns IDbDataParameter, so Size, Precision and Scale can
        /// also be set on it.
        /// </summary>
        IDbDataParameter GetUserIdParam(string paramName, string userId);
        /// <summary>
        /// Sends a whole DataTable as one parameter; typeName names the type the database expects
        /// for it.
        /// </summary>
        IDataParameter GetStructuredParameter(string name, DataTable tvp, string typeName);
        string GetParameterName(string paramName);

        DbConnectionStringBuilder GetNewConnectionStringBuilder(string connectionString);
        /// <summary>
        /// IDbConnection is IDisposable, so the caller disposes what this returns.
        /// </summary>
        IDbConnection GetNewConnection(string connectionString);

        int ExecuteNonQuery(CommandType commandType, string commandText);
        int ExecuteNonQuery(CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        /// <summary>
        /// Takes the values alone, without names or types, unlike the IDataParameter forms.
        /// </summary>
        int ExecuteNonQuery(string spName, params object[] parameterValues);
        int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText);
        int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        int ExecuteNonQuery(IDbConnection connection, string spName, params object[] parameterValues);
        /// <summary>
        /// Passing the same helper to several calls makes their work commit or roll back together
        /// when the helper is finalized.
        /// </summary>
        int ExecuteNonQuery(ITransactionHelper transactionHelper, CommandType commandType, string commandText);
        int ExecuteNonQuery(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        int ExecuteNonQuery(ITransactionHelper transactionHelper, string spName, params object[] parameterValues);

        /// <summary>
        /// The DataSet holds its rows in memory, so it can be used after the call, unlike a reader.
        /// </summary>
        DataSet ExecuteDataset(CommandType commandType, string commandText);
        DataSet ExecuteDataset(CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        DataSet ExecuteDataset(string spName, params object[] parameterValues);
        DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText);
        DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        DataSet ExecuteDataset(IDbConnection connection, string spName, params object[] parameterValues);
        DataSet ExecuteDataset(ITransactionHelper transactionHelper, CommandType commandType, string commandText);
        DataSet ExecuteDataset(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        DataSet ExecuteDataset(ITransactionHelper transactionHelper, string spName, params object[] parameterValues);

        /// <summary>
        /// Has no IDbConnection overloads, unlike ExecuteNonQuery, ExecuteDataset and
        /// ExecuteScalar; the reader is IDisposable, so the caller disposes it after reading.
        /// </summary>
        IDataReader ExecuteReader(CommandType commandType, string commandText);
        IDataReader ExecuteReader(CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        IDataReader ExecuteReader(string spName, params object[] parameterValues);
        IDataReader ExecuteReader(ITransactionHelper transactionHelper, CommandType commandType, string commandText);
        IDataReader ExecuteReader(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        IDataReader ExecuteReader(ITransactionHelper transactionHelper, string spName, params object[] parameterValues);

        /// <summary>
        /// The single value comes back as object, which the caller converts.
        /// </summary>
        object ExecuteScalar(CommandType commandType, string commandText);
        object ExecuteScalar(CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        object ExecuteScalar(string spName, params object[] parameterValues);
        object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText);
        object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        object ExecuteScalar(IDbConnection connection, string spName, params object[] parameterValues);
        object ExecuteScalar(ITransactionHelper transactionHelper, CommandType commandType, string commandText);
        object ExecuteScalar(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        object ExecuteScalar(ITransactionHelper transactionHelper, string spName, params object[] parameterValues);

        /// <summary>
        /// Only comes with a given connection or transaction, never from ConnectionString alone.
        /// </summary>
        XmlReader ExecuteXmlReader(IDbConnection connection, CommandType commandType, string commandText);
        XmlReader ExecuteXmlReader(IDbConnection connection, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        XmlReader ExecuteXmlReader(IDbConnection connection, string spName, params object[] parameterValues);
        XmlReader ExecuteXmlReader(ITransactionHelper transactionHelper, CommandType commandType, string commandText);
        XmlReader ExecuteXmlReader(ITransactionHelper transactionHelper, CommandType commandType, string commandText, params IDataParameter[] commandParameters);
        XmlReader ExecuteXmlReader(ITransactionHelper transactionHelper, string spName, params object[] parameterValues);
    }
}
