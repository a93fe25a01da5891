/*
 * Deletes, inserts and selects rows of online_svar, keyed by the registration type in
 * osvar_sttype. Each method runs inside the given transaction, or on the helper's own connection
 * when the transaction is null. Database errors are rethrown as CouldNotFetchDataException.
 * Selected rows are mapped through OnlineReplyReader, whose null conversions mirror the ones the
 * insert applies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.DataAccess.Felles;
using Calmeria.Cargo.DataCollection;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;


namespace Calmeria.DataAccess.DataCollection
{
    /// <summary>
    /// Data access class for Online reply setup
    /// </summary>
    public class OnlineReplySqlDB : AbstractDataAccess
    {

        /// <summary>
        /// log4net instance.
        /// </summary>
        static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(OnlineReplySqlDB));

        /// <summary>
        /// Initializes a new instance of the <see cref="OnlineReplySqlDB"/> class.
        /// </summary>
        public OnlineReplySqlDB()
        {
            // Only entry and exit tracing; the instance holds no state, and the static logger is
            // shared.
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the online reply setup.
        /// </summary>
        /// <param name="stType">Registration Type.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>number of records deleted</returns>
        /// <exception cref="CouldNotFetchDataException">Error while deleting online reply setup</exception>
        public int DeleteOnlineReply(string stType, ITransactionHelper transaction)
        {
            // Logs the arguments, including the transaction, at entry; the matching exit trace
            // below logs the row count.
            Log.TraceEntry(new object[] { stType, transaction });
            IDataParameter[] parameters;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int numberofRecords;
            // GetParameterName is used for the placeholder so that its name matches the parameter
            // created from "stType" below.
            string commandText = "DELETE FROM online_svar WHERE osvar_sttype = " + DataHelper.GetParameterName("stType");
            try
            {
                parameters = new[] { DataHelper.GetParameter("stType", stType) };
                if (transaction == null)
                {
                    // The count returned by ExecuteNonQuery is every row of that registration
                    // type; it is zero when none existed.
                    numberofRecords = dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters);
                }
                else
                {
                    numberofRecords = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
                }
            }
            catch (DbException dbe)
            {
                // Only the database message text is kept here; the exception thrown from this
                // catch is not caught by the general catch below it.
                throw new CouldNotFetchDataException("Delete Online Reply Setup Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                // Any other failure is wrapped with the original exception as the inner exception.
                throw new CouldNotFetchDataException("Error while deleting Online Reply Setup: ", e);
            }
            Log.TraceExit(numberofRecords);
            return numberofRecords;
        }

        /// <summary>
        /// Creates the new online reply setup.
        /// </summary>
        /// <param name="cargo">The cargo.</param>
        /// <param name="transaction">The transaction.</param>
        /// <exception cref="CouldNotFetchDataException">Error while Creating online reply setup</exception>
        public void NewOnlineReply(OnlineReplyCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataParameter[] parameters;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The four placeholder names must match the parameter names created in the try block
            // below, or the insert fails to bind.
            string commandText = "INSERT INTO online_svar " +
                                    "(osvar_sttype, osvar_svar_type, osvar_kategori_nr, osvar_1_20) VALUES (" +
                                     DataHelper.GetParameterName("RegistrationType") + "," +
                                     DataHelper.GetParameterName("RegistrationReplyType") + "," +
                                     DataHelper.GetParameterName("CategoryID") + "," +
                                     DataHelper.GetParameterName("FixedText") + ")";
            try
            {
                // IntMin2inull and EmptyString2Null store absent values as NULL;
                // OnlineReplyReader's Null2IntMin and Null2EmptyString turn them back when the row
                // is read.
                parameters = new[] {
                                                    DataHelper.GetParameter("RegistrationType", cargo.RegistrationType),
                                                    DataHelper.GetParameter("RegistrationReplyType", DataHelper.IntMin2inull(cargo.RegistrationReplyType)),
                                                    DataHelper.GetParameter("CategoryID", DataHelper.IntMin2inull(cargo.CategoryID)),
                                                    DataHelper.GetParameter("FixedText", DataHelper.EmptyString2Null(cargo.FixedText))
                                                };
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
                }
            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Insert Online Reply Setup Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while inserting Online Reply Setup : ", e);
            }


            Log.TraceExit();
        }

        /// <summary>
        /// Gets online reply setups.
        /// </summary>
        /// <param name="typeList">Registration Type list.</param>
        /// <param name="transaction"></param>
        /// <returns>online reply list</returns>
        public List<OnlineReplyCargo> GetOnlineReply(List<string> typeList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { typeList, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<OnlineReplyCargo> returnResult = null;
            // Builds the IN list from typeList and returns the query text with its placeholders
            // filled in, together with the matching parameters, so the type values are never
            // concatenated into the SQL.
            QueryWithParameters queryWithParameters = SQLHelper.ExpandInClauseAndParameterList("osvar_sttype In({0})", typeList);
            string commandText = string.Format(
                    "SELECT osvar_sttype, osvar_svar_type, osvar_kategori_nr,osvar_1_20 FROM online_svar WHERE ({0})", queryWithParameters.Query);
			// The parameter array is taken from the same QueryWithParameters object, so
			// placeholders and parameters stay in step.
			IDataParameter[] parameters = queryWithParameters.Parameters.ToArray();
            try
            {
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, commandText, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                }
                // The wrapper reads from the same reader, so its properties always return the row
                // that the last successful Read moved to.
                OnlineReplyReader dataReader = new OnlineReplyReader(reader);
                var resultBack = new List<OnlineReplyCargo>();
                while (reader.Read())
                {
                    OnlineReplyCargo dataCargo = new OnlineReplyCargo(
                                                                      dataReader.RegistrationType,
                                                                      dataReader.ReplyType,
                                                                      dataReader.CategoryID,
                                                                      dataReader.FixedText
                                                                );
                    resultBack.Add(dataCargo);
                }
                // returnResult stays null until the loop completes, and any exception skips past
                // the return.
                returnResult = new List<OnlineReplyCargo>(resultBack);
            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Select Online Reply Setup Failed: " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while selecting online reply setup: ", e);
            }
            finally
            {
                // The reader is closed on success and on failure; it is still null if
                // ExecuteReader itself threw.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(returnResult);
            return returnResult;
        }
    }
}
