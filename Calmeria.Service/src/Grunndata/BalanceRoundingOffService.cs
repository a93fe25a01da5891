/*
 * Reads and writes two per-salary-group tables, balance rounding off and diverging cycle, with
 * each call going to a new BalanceRoundingOffSqlDB. Every operation has a public overload that
 * passes a null transaction and an internal overload that takes one from the caller. With null,
 * the internal overload gets its own transaction object from DataHelper. On an exception it aborts
 * that object, logs the error and rethrows, and it finalizes the object in the finally block. When
 * a caller supplies the transaction, abort and finalize are left to the caller, so several calls
 * can share one unit of work. The save methods first call a delete for the salary group and then
 * insert each item.
 */
using System;
using System.Collections.Generic;

using SupportLibrary.Caching;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Grunndata;


namespace Calmeria.Service.Grunndata
{
    public class BalanceRoundingOffService : AbstractService
    {
        /// <summary>
        /// Static logger shared by all instances; each method traces entry, caught exceptions and
        /// exit through it.
        /// </summary>
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(BalanceRoundingOffService));

        public BalanceRoundingOffService()
        {
            _log.TraceEntry();

            _log.TraceExit();
        }

        #region BalanceRoundingOff

        /// <summary>
        /// Function for getting a list of balance rounding off per salary group
        /// </summary>
        /// <param name="lonnsgruppNr"></param>
        /// <returns></returns>
        public List<BalanceRoundingOffCargo> GetBalanceRoundingOff(int lonnsgruppNr)
        {
            return GetBalanceRoundingOff(lonnsgruppNr, null);
        }

        /// <summary>
        /// Only when transaction is null does this method abort or finalize trans. Exceptions are
        /// logged and rethrown with throw, which keeps the original stack trace.
        /// </summary>
        internal List<BalanceRoundingOffCargo> GetBalanceRoundingOff(int lonnsgruppNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(lonnsgruppNr, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            List<BalanceRoundingOffCargo> result = new List<BalanceRoundingOffCargo>();

            try
            {
                result = new BalanceRoundingOffSqlDB().GetBalanceRoundingOff(lonnsgruppNr, trans);
            }
            catch (Exception ex)
            {
                // For a transaction this method created, a failure runs Abort here and then
                // FinalizeTransaction in the finally block, in that order.
                if (transaction == null)
                    trans.Abort();

                _log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    trans.FinalizeTransaction();
            }

            _log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Function for getting a list of balance rounding off
        /// </summary>
        /// <returns></returns>
        public List<BalanceRoundingOffCargo> GetBalanceRoundingOffList()
        {
            return GetBalanceRoundingOffList(null);
        }

        /// <summary>
        /// Uses the same ownership pattern as the per-group read, but with no salary group filter.
        /// </summary>
        internal List<BalanceRoundingOffCargo> GetBalanceRoundingOffList(ITransactionHelper transaction)
        {
            _log.TraceEntry(transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            // Assigned only inside try; the catch always rethrows, so the result is never read
            // unassigned.
            List<BalanceRoundingOffCargo> result;

            try
            {
                result = new BalanceRoundingOffSqlDB().GetBalanceRoundingOffList(trans);
            }
            catch (Exception ex)
            {
                _log.TraceCatch(ex);
                if (transaction == null)
                    trans.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    trans.FinalizeTransaction();
            }

            _log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Function for saving balance rounding off
        /// </summary>
        /// <param name="lonnsgruppeNr"></param>
        /// <param name="cargoList"></param>
        public void SaveBalanceRoundingOff(int lonnsgruppeNr, List<BalanceRoundingOffCargo> cargoList)
        {
            SaveBalanceRoundingOff(lonnsgruppeNr, cargoList, null);
        }

        /// <summary>
        /// The delete for the salary group runs before any insert, so the saved list replaces what
        /// was stored for that group. Passing an empty list leaves the group with no rows.
        /// </summary>
        internal void SaveBalanceRoundingOff(int lonnsgruppeNr, List<BalanceRoundingOffCargo> cargoList, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargoList, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            try
            {
                BalanceRoundingOffSqlDB db = new BalanceRoundingOffSqlDB();

                db.DeleteBalanceRoundingOff(lonnsgruppeNr, trans);

                // A null cargoList throws here, after the delete has already been issued. If this
                // method owns the transaction, that transaction is then aborted.
                if (cargoList.Count > 0)
                {
                    foreach (BalanceRoundingOffCargo cargo in cargoList)
                    {
                        // Any negative ExcessCategory is stored as int.MinValue, and 0 or higher
                        // is kept. For example, -1 becomes int.MinValue and 3 stays 3. The
                        // caller's cargo objects are changed in place.
                        cargo.ExcessCategory = cargo.ExcessCategory > -1 ? cargo.ExcessCategory : int.MinValue;
                        // Each cargo is inserted as given; its salary group field is not set from
                        // lonnsgruppeNr here.
                        db.NewBalanceRoundingOff(cargo, trans);
                    }
                }
            }
            catch (Exception ex)
            {
                if (transaction == null)
                    trans.Abort();

                _log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    trans.FinalizeTransaction();
            }

            _log.TraceExit();
        }

        /// <summary>
        /// Function to update and delete from balance rounding off
        /// </summary>
        /// <param name="salaryGroupId"></param>
        /// <param name="newBalanceList"></param>
        /// <param name="delBalanceList"></param>
        public void UpdateDeleteBalanceRoundingOff(int salaryGroupId, List<int> newBalanceList, List<int> delBalanceList)
        {
            UpdateDeleteBalanceRoundingOff(salaryGroupId, newBalanceList, delBalanceList, null);
        }

        /// <summary>
        /// Deletions run first, then each category in newBalanceList is deleted and inserted again.
        /// A category that appears in both lists therefore ends with a fresh row.
        /// </summary>
        internal void UpdateDeleteBalanceRoundingOff(int salaryGroupId, List<int> newBalanceList, List<int> delBalanceList, ITransactionHelper transaction)
        {
            _log.TraceEntry(newBalanceList, delBalanceList, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            try
            {
                BalanceRoundingOffSqlDB db = new BalanceRoundingOffSqlDB();

                // A null or empty list is skipped, so either list may be omitted.
                if (delBalanceList != null && delBalanceList.Count > 0)
                {
                    //Delete 
                    foreach (int category in delBalanceList)
                    {
                        db.DeleteBalanceRoundingOffByCategorySalary(salaryGroupId, category, trans);
                    }
                }

                if (newBalanceList != null && newBalanceList.Count > 0)
                {
                    //Delete and add entry for update
                    foreach (int category in newBalanceList)
                    {
                        // This delete comes before the insert so that re-adding an existing
                        // category does not leave two rows for the same group and category.
                        db.DeleteBalanceRoundingOffByCategorySalary(salaryGroupId, category, trans);

                        // Only the category and the salary group are set; every other field keeps
                        // its default value.
                        BalanceRoundingOffCargo cargo = new BalanceRoundingOffCargo()
                        {
                            CategoryNr = category,
                            LonnsgruppeNr = salaryGroupId
                        };

                        db.NewBalanceRoundingOff(cargo, trans);
                    }
                }
            }
            catch (Exception ex)
            {
                if (transaction == null)
                    trans.Abort();

                _log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    trans.FinalizeTransaction();
            }

            _log.TraceExit();
        }

        #endregion BalanceRoundingOff

        #region Diverging Cycle

        /// <summary>
        /// A null lonnsgruppNr is passed through unchanged to the SQL layer.
        /// </summary>
        public List<DivergingCycleCargo> GetDivergingCycle(int? lonnsgruppNr = null)
        {
            return GetDivergingCycle(null, lonnsgruppNr);
        }

        /// <summary>
        /// The transaction comes first in this overload because an optional parameter must be the
        /// last one.
        /// </summary>
        internal List<DivergingCycleCargo> GetDivergingCycle(ITransactionHelper transaction, int? lonnsgruppNr = null)
        {
            _log.TraceEntry(lonnsgruppNr, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            List<DivergingCycleCargo> result = new List<DivergingCycleCargo>();

            try
            {
                result = new BalanceRoundingOffSqlDB().GetDivergingCycle(trans, lonnsgruppNr);
            }
            catch (Exception ex)
            {
                if (transaction == null)
                    trans.Abort();

                _log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    trans.FinalizeTransaction();
            }

            _log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Function for saving divergine cycle
        /// </summary>
        /// <param name="lonnsgruppeNr"></param>
        /// <param name="cargoList"></param>
        public void SaveDivergingCycle(int lonnsgruppeNr, List<DivergingCycleCargo> cargoList)
        {
            SaveDivergingCycle(lonnsgruppeNr, cargoList, null);
        }

        internal void SaveDivergingCycle(int lonnsgruppeNr, List<DivergingCycleCargo> cargoList, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargoList, transaction);

            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

            try
            {
                BalanceRoundingOffSqlDB db = new BalanceRoundingOffSqlDB();

                db.DeleteDivergingCycle(lonnsgruppeNr, trans);

                // Uses IsNullOrEmpty, unlike the balance save, so a null list only deletes the
                // group's diverging cycles and does not throw.
                if (!cargoList.IsNullOrEmpty())
                {
                    foreach (DivergingCycleCargo cargo in cargoList)
                    {
                        db.NewDivergingCycle(cargo, trans);
                    }
                }
            }
            catch (Exception ex)
            {
                if (transaction == null)
                    trans.Abort();

                _log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                    trans.FinalizeTransaction();
            }

            _log.TraceExit();
        }

        #endregion Diverging Cycle

    }
}
