/*
 * Reads, replaces and deletes yearly employee history records through EmployeeHistorySqlDb. Each
 * public method forwards to an internal overload with a null transaction. An internal overload
 * either uses the caller's transaction or owns one, which it aborts on failure and finalizes in
 * its finally block. Exit tracing comes after the finally block, so it is logged only when the
 * call succeeds.
 */
using Calmeria.Cargo.Ansatt;
using Calmeria.DataAccess.Ansatt;
using log4net;
using System;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Ansatt
{
    /// <summary>
    /// Holds no state besides the logger and the data-access object, so one instance can serve any
    /// employee and year.
    /// </summary>
    public class EmployeeHistoryService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmployeeHistoryService));
        /// <summary>
        /// Set once by a constructor and used by every method.
        /// </summary>
        private readonly EmployeeHistorySqlDb _db;

        //----------------------------------------------------------------
        #region Construction

        /// <summary>
        /// Standard EmployeeHistoryService constructor
        /// </summary>
        public EmployeeHistoryService() : this(new EmployeeHistorySqlDb())
        {
        }

        /// <summary>
        /// Used for overriding the data access module
        /// </summary>
        /// <param name="db"></param>
        public EmployeeHistoryService(EmployeeHistorySqlDb db)
        {
            _db = db;
        }
        #endregion Construction

        //----------------------------------------------------------------
        #region public methods

        public EmployeeHistoryCargo GetEmployeeHistory(int employeeId, int year)
        {
            return GetEmployeeHistory(employeeId, year, null);
        }
        
        /// <summary>
        /// Returns whatever the data layer gives for the employee and year, with no check here for
        /// a missing record. On failure the employee id is written to the trace log before the
        /// exception is rethrown.
        /// </summary>
        internal EmployeeHistoryCargo GetEmployeeHistory(int employeeId, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, year, transaction);
            EmployeeHistoryCargo returnValue;

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                returnValue = _db.GetEmployeeHistory(employeeId, year, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while retrieving data " + employeeId, ex);
                // Only a transaction created here is aborted; a caller's transaction is left for
                // the caller to end after the rethrow.
                if (transaction == null) t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }


        public void InsertEmployeeHistory(EmployeeHistoryCargo employeeHistory)
        {
            InsertEmployeeHistory(employeeHistory, null);
        }

        /// <summary>
        /// Deletes the employee's record for HistoryYear before inserting, so the call replaces an
        /// existing record for that year instead of adding a second one. Both steps run on t, so a
        /// failed insert leads to Abort on the same transaction that ran the delete when the
        /// transaction is owned here.
        /// </summary>
        internal void InsertEmployeeHistory(EmployeeHistoryCargo employeeHistory, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeHistory, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _db.DeleteEmployeeHistory(employeeHistory.EmployeeId, employeeHistory.HistoryYear, t);
                _db.InsertEmployeeHistory(employeeHistory, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while inserting data.", ex);
                if (transaction == null) t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void DeleteEmployeeHistory(int employeeId, int year)
        {
            DeleteEmployeeHistory(employeeId, year, null);
        }

        /// <summary>
        /// Removes only the given year for the employee; DeleteEmployeeHistoryByEmployeeId deletes
        /// by employee id without a year.
        /// </summary>
        internal void DeleteEmployeeHistory(int employeeId, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, year, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _db.DeleteEmployeeHistory(employeeId, year, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while deleting data.", ex);
                if (transaction == null) t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }


        public void DeleteEmployeeHistoryByEmployeeId(int employeeId)
        {
            DeleteEmployeeHistoryByEmployeeId(employeeId, null);
        }

        internal void DeleteEmployeeHistoryByEmployeeId(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _db.DeleteEmployeeHistoryByEmployeeId(employeeId, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while deleting data.", ex);
                if (transaction == null) t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }
        #endregion public methods
    }
}
