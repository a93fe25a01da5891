/*
 * Reads, inserts and deletes rows of the employee_history table, keyed by employee_id and
 * history_year, through parameterized text commands whose placeholders come from
 * DataHelper.GetParameterName. Every method accepts an optional ITransactionHelper: when it is
 * null the command runs through the IDataHelper overload without one, otherwise it runs inside
 * that transaction, so callers can group several writes. Each method brackets its work with trace
 * entry and exit logging and turns failures into a CouldNotFetch, CouldNotSave or CouldNotDelete
 * exception that carries a resource key for a user-facing message. GetEmployeeHistory maps a row
 * into an EmployeeHistoryCargo through EmployeeHistoryReader.
 */
using System;
using System.Data;
using System.Data.Common;
using SupportLibrary.Logging;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;

namespace Calmeria.DataAccess.Ansatt
{
    public class EmployeeHistorySqlDb : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (EmployeeChildrenSqlDb));

        /// <summary>
        /// Returns the history for one employee and year, or null when no row matches; only the
        /// first row read is mapped, so any further rows for the same pair are ignored.
        /// </summary>
        public EmployeeHistoryCargo GetEmployeeHistory(int employeeId, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {
                employeeId,
                year,
                transaction
            });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            EmployeeHistoryCargo result = null;

            // Values are never concatenated into the text, only placeholders, and the names used
            // here are the same ones given to GetParameter below.
            string selectStatementText =
                "select * from employee_history where employee_id=" + DataHelper.GetParameterName("employeeId") +
                " AND history_year=" + DataHelper.GetParameterName("year");

            try
            {
                IDataParameter[] selectParams = new IDataParameter[2]
                {
                    DataHelper.GetParameter("employeeId", employeeId),
                    DataHelper.GetParameter("year", year)
                };

                // A null transaction selects the overload without a transaction helper; any other
                // value makes the select run inside the caller's transaction.
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, selectStatementText, selectParams)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, selectStatementText, selectParams);

                // When the reader has no row, result stays null and is returned as such.
                if (reader.Read())
                {
                    EmployeeHistoryReader r = new EmployeeHistoryReader(reader);
                    result = new EmployeeHistoryCargo(r.EmployeeId, r.HistoryYear, r.SickChildCountedMode,
                        r.SickChildTotal);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one raised while reading the row's columns, is wrapped
                // with the employee id; TraceExit is then skipped because the method leaves here.
                throw new CouldNotFetchDataException("History selection failed for the selected employee: " + employeeId, e)
                {
                    ResourceName = "WinTidFM_Generell_KlarteIkkeViseData"
                };
            }
            finally
            {
                // The null check covers ExecuteReader throwing before reader is assigned; the
                // finally block also closes the reader after a successful read.
                reader?.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Writes one new history row from the cargo's four values and throws
        /// CouldNotSaveDataException when the command reports zero affected rows or raises a
        /// DbException.
        /// </summary>
        public void InsertEmployeeHistory(EmployeeHistoryCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {
                cargo,
                transaction
            });
            string instertStatementText =
                "INSERT INTO employee_history(employee_id, history_year, sick_child_counted_mode, sick_child_total) VALUES(" +
                DataHelper.GetParameterName("EmployeeId") + "," +
                DataHelper.GetParameterName("HistoryYear") + "," +
                DataHelper.GetParameterName("SickChildCountedMode") + "," +
                DataHelper.GetParameterName("SickChildTotal") + ")";

            try
            {
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] insertParams = new IDataParameter[4]
                {
                    DataHelper.GetParameter("EmployeeId", cargo.EmployeeId),
                    DataHelper.GetParameter("HistoryYear", cargo.HistoryYear),
                    DataHelper.GetParameter("SickChildCountedMode", cargo.SickChildCountedMode),
                    DataHelper.GetParameter("SickChildTotal", DataHelper.DoubleMinToDBNull(cargo.SickChildTotal))
                };

                int rowsAffected = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, instertStatementText, insertParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, instertStatementText, insertParams);
                // An insert that reports no affected row is treated as a failure rather than
                // silently accepted.
                if (rowsAffected == 0)
                {
                    var exp = new CouldNotSaveDataException("Employee History insertion failed ")
                    {
                        ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData"
                    };
                    throw exp;
                }
            }
            catch (DbException e)
            {
                // Only DbException is caught and wrapped here; exceptions of other types leave the
                // method as they were thrown.
                throw new CouldNotSaveDataException("Employee History insertion failed " + e.Message, e)
                {
                    ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData"
                };
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Removes the rows for one employee and year. The affected row count is not checked, so
        /// deleting a pair that has no row completes without error.
        /// </summary>
        public void DeleteEmployeeHistory(int employeeId, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {
                employeeId,
                year,
                transaction
            });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string statement = "DELETE FROM employee_history WHERE employee_id=" + DataHelper.GetParameterName("employeeId") +
                               " AND history_year=" + DataHelper.GetParameterName("year");
            try
            {
                IDataParameter[] selectParams = new IDataParameter[2]
                {
                    DataHelper.GetParameter("employeeId", employeeId),
                    DataHelper.GetParameter("year", year)
                };
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, statement, selectParams);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, selectParams);
            }
            catch (Exception e)
            {
                // Any failure is wrapped with both the employee id and the year in the message.
                throw new CouldNotDeleteDataException(string.Format("Failed to delete employee history for the selected employee: {0} and year: {1}", employeeId, year), e)
                {
                    ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData"
                };
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Removes every history row of the employee across all years, using the same transaction
        /// choice and error wrapping as the year-specific delete.
        /// </summary>
        public void DeleteEmployeeHistoryByEmployeeId(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {
                employeeId,
                transaction
            });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string statement = "DELETE FROM employee_history WHERE employee_id=" + DataHelper.GetParameterName("employeeId");
            try
            {
                IDataParameter[] selectParams = new IDataParameter[1]
                {
                    DataHelper.GetParameter("employeeId", employeeId)
                };
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, statement, selectParams);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, statement, selectParams);
            }
            catch (Exception e)
            {
                throw new CouldNotDeleteDataException(string.Format("Failed to delete employee history for the selected employee: {0}", employeeId), e)
                {
                    ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData"
                };
            }

            Log.TraceExit();
        }
    }
}
