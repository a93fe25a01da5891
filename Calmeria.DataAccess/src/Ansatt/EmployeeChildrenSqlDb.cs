/*
 * Reads, inserts and deletes employee_children rows and sets sick_child_days on employee rows,
 * each time with one SQL text command built in the method. Every method takes an optional
 * ITransactionHelper. When it is null the command runs through the DataHelper overload without a
 * transaction; otherwise it runs through the overload that takes it, so several calls can share
 * one transaction. Values are bound as named parameters built with GetParameter and
 * GetParameterName. Failures are rethrown as SupportLibrary exceptions that carry a resource name
 * and keep the original as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.Logging;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;

namespace Calmeria.DataAccess.Ansatt
{
    public class EmployeeChildrenSqlDb : AbstractDataAccess
    {
        #region Private members
        /// <summary>
        /// One trace logger shared by all instances, created once for the type.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmployeeChildrenSqlDb));
        #endregion

        /// <summary>
        /// Returns the children of one employee, or of every employee when employeeId is null. The
        /// list is empty when nothing matches, and the rows come in database order because the
        /// query has no ORDER BY.
        /// </summary>
        public List<EmployeeChildrenCargo> ListEmployeeChildrens(int? employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader _reader = null;
            List<EmployeeChildrenCargo> employeeList = new List<EmployeeChildrenCargo>();
            // {0} is filled with either a WHERE clause or an empty string. The column order here
            // must stay in line with EmployeeChildrenReader's enum.
            String sql = "SELECT employee_id,child_name,birth_year,child_chronic_illness FROM employee_children {0}";

            try
            {
                string query;

                if (employeeId.HasValue)
                {
                    // For employeeId 7 the query ends with " WHERE employee_id=" plus the name
                    // GetParameterName gives for "employeeId", and 7 is bound to that parameter.
                    query = string.Format(sql, " WHERE employee_id=" + DataHelper.GetParameterName("employeeId") + " ");
                    IDataParameter[] parameter = new IDataParameter[] { DataHelper.GetParameter("employeeId", employeeId) };

                    _reader = (transaction != null) ? dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameter) : dataHelper.ExecuteReader(CommandType.Text, query, parameter);
                }
                else
                {
                    query = string.Format(sql, string.Empty);
                    _reader = (transaction != null) ? dataHelper.ExecuteReader(transaction, CommandType.Text, query) : dataHelper.ExecuteReader(CommandType.Text, query);
                }
                // One wrapper is built before the loop. Each Read moves the shared reader, so the
                // same wrapper's properties then return the new row.
                EmployeeChildrenReader employeeReader = new EmployeeChildrenReader(_reader);
                while (_reader.Read())
                {
                    employeeList.Add(new EmployeeChildrenCargo(employeeReader.EmployeeId, employeeReader.ChildName, employeeReader.ChildBirthYear, employeeReader.ChildChronicIllness));
                }
            }
            catch (Exception ex)
            {

                // Any exception, including one thrown while reading a row, is wrapped, and the
                // partly filled list is discarded.
                throw new CouldNotFetchDataException("Children selection failed for the selected item", ex) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
            }
            finally
            {
                // Closes the reader on both success and failure. The null check covers a failure
                // before ExecuteReader returned.
                if (_reader != null)
                    _reader.Close();
            }

            return employeeList;
        }

        /// <summary>
        /// Removes every child row of the employee. An employee with no children leads to a DELETE
        /// that matches zero rows.
        /// </summary>
        public void DeleteEmployeeChildren(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            String sql = "DELETE FROM employee_children WHERE employee_id="
                            + DataHelper.GetParameterName("employeeId");

            try
            {
                IDataParameter[] parameter = new IDataParameter[] {
                                                                              DataHelper.GetParameter("employeeId", employeeId)};
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameter);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameter);
                }
            }
            catch (Exception ex)
            {
                // The message repeats the inner exception's text, and the exception is also kept
                // as the inner exception.
                throw new CouldNotDeleteDataException("Children deletion failed " + ex.Message, ex) { ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData" };
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The employee id comes from the employeeId argument. The cargo supplies only the name,
        /// birth year and illness flag.
        /// </summary>
        public void AddEmployeeChildren(int employeeId, EmployeeChildrenCargo employeeChildrenCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, employeeChildrenCargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            String sql = "INSERT INTO employee_children (employee_id, child_name, birth_year, child_chronic_illness) " +
                "VALUES(" +
                DataHelper.GetParameterName("employeeId") + "," +
                DataHelper.GetParameterName("ChildName") + "," +
                DataHelper.GetParameterName("ChildBirthYear") + "," +
                DataHelper.GetParameterName("ChildChronicIllness") + ")";
            try
            {
                // IntMin2inull and Bool2Int pair with the Null2IntMin and Int2bool calls that
                // EmployeeChildrenReader uses when reading these columns.
                IDataParameter[] parameters = new IDataParameter[] {
                                                                          DataHelper.GetParameter("employeeId", employeeId)
                                                                         ,DataHelper.GetParameter("ChildName", employeeChildrenCargo.ChildName)
                                                                         ,DataHelper.GetParameter("ChildBirthYear", DataHelper.IntMin2inull(employeeChildrenCargo.ChildBirthYear))
                                                                         ,DataHelper.GetParameter("ChildChronicIllness", DataHelper.Bool2Int(employeeChildrenCargo.ChildChronicIllness))
                                                                           };
                if (transaction != null)
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
            }
            catch (Exception ex)
            {
                throw new CouldNotSaveDataException("Children saving failed " + ex.Message, ex) { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sets sick_child_days for many employees with a single UPDATE statement instead of one
        /// per employee.
        /// </summary>
        public void BatchUpdateEmployeeSickChildDays(IEnumerable<EmployeeCargo> employeeList, ITransactionHelper transaction)
        {
            // https://stackoverflow.com/a/15464437
            // https://stackoverflow.com/a/11854258

            Log.TraceEntry(employeeList, transaction);

            // For two employees the finished text is CASE employee_id WHEN (EmployeeId0 name) THEN
            // (SickChildDays0 name) WHEN (EmployeeId1 name) THEN (SickChildDays1 name) ELSE
            // sick_child_days END, with the names taken from GetParameterName.
            var sql = new System.Text.StringBuilder("UPDATE employee SET sick_child_days = CASE employee_id ");
            var parameterList = new List<IDataParameter>();
            // The index suffix gives each item its own pair of parameter names.
            var parameterIndex = 0;

            // employeeList is enumerated once. A duplicated employee id produces two WHEN
            // branches, and a SQL CASE takes the first match, so the earlier entry wins.
            foreach (var item in employeeList)
            {
                var employeeIdName = "EmployeeId" + parameterIndex;
                var sickChildDaysName = "SickChildDays" + parameterIndex;
                parameterList.Add(DataHelper.GetParameter(employeeIdName, item.EmployeeId));
                parameterList.Add(DataHelper.GetParameter(sickChildDaysName, DataHelper.NullableInt2Null(item.SickChildDays))); // Nullable value

                sql.Append($" WHEN {DataHelper.GetParameterName(employeeIdName)} THEN {DataHelper.GetParameterName(sickChildDaysName)} ");
                parameterIndex++;
            }

            // An empty list returns without running anything. A CASE with no WHEN branch would not
            // be valid SQL.
            if (parameterIndex == 0)
            {
                return;
            }

            // The statement has no WHERE, so it reaches every employee row. ELSE writes back the
            // current value for ids that are not listed.
            sql.Append($" ELSE sick_child_days END");

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            try
            {
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql.ToString(), parameterList.ToArray());
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql.ToString(), parameterList.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Wrapped the same way as AddEmployeeChildren, with the inner message appended.
                throw new CouldNotSaveDataException("Update calculated limit for sick children failed " + ex.Message, ex) { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
            }
        }
    }
}
