/*
 * Wraps the export-info data layer in a service that reads export records by transfer id, by type
 * and status, or by type, status and date range, saves new records and updates status and
 * completion time by numeric id or by transfer id. Each operation is a public overload that passes
 * a null transaction to an internal overload. The internal overload gets a transaction helper from
 * DataHelper, calls the shared _sqlDb, and traces entry, exit and errors. When no transaction was
 * supplied, the method aborts on failure and finalizes afterwards; a supplied transaction is left
 * for the caller to abort or finalize. Every catch block rethrows after logging.
 */
using System;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration.Export;
using System.Collections.Generic;
using System.Globalization;
using SupportLibrary.Data;
using Calmeria.DataAccess.Integration;

namespace Calmeria.Service.Integration.Export
{
    /// <summary>
    /// Methods are instance methods but do all data work through the static _sqlDb, which the
    /// constructor assigns.
    /// </summary>
    public class ExportInfoService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportInfoService));

        /// <summary>
        /// Static, and reassigned by every constructor call, so all instances share whichever
        /// ExportInfoSqlDb was created most recently.
        /// </summary>
        private static ExportInfoSqlDb _sqlDb;

        public ExportInfoService()
        {
            Log.TraceEntry();
            _sqlDb = new ExportInfoSqlDb();
            Log.TraceExit();
        }
        public ExportInfoCargo GetExportInfoByTransferId(Guid transferId)
        {
            // Passing null makes the internal overload own the transaction, so it aborts on error
            // and finalizes when done.
            return GetExportInfoByTransferId(transferId, null);
        }

        /// <summary>
        /// Retrieves export info by transfer id.
        /// </summary>
        /// <param name="transferId">Unique transfer id</param>
        /// <param name="transaction"></param>
        /// <returns>export info, information regarding data export</returns>
        internal ExportInfoCargo GetExportInfoByTransferId(Guid transferId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transferId, transaction });
            // Cleanup below tests the original transaction argument rather than th, because
            // ownership depends on whether the caller supplied one, not on what DataHelper
            // returned.
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Get export info by transferId.
                ExportInfoCargo cargo = _sqlDb.GetExportInfoByTransferId(transferId, th);

                Log.TraceExit(cargo);
                return cargo;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while retrieving export info data", ex);
                // Only a transaction this method owns is aborted; a caller's transaction is left
                // intact so the caller, seeing the rethrown exception, decides what happens to its
                // wider unit of work.
                if (null == transaction)
                {
                    th.Abort();
                }
                // A bare throw keeps the original stack trace.
                throw;
            }
            finally
            {
                // On failure this runs after the Abort in the catch block, and on success it runs
                // alone, so an owned transaction is finalized once on every path.
                if (null == transaction)
                {
                    th.FinalizeTransaction();
                }
            }

        }

        /// <summary>
        /// exportCount defaults to 50 and reaches the data layer unchanged; nothing here bounds it,
        /// so zero or negative values are passed on as given.
        /// </summary>
        public List<ExportInfoCargo> GetExportInfoByTypeAndStatus(int exportInfoType, int exportStatus, int exportCount = 50)
        {
            return GetExportInfoByTypeAndStatus(exportInfoType, exportStatus, exportCount, null);
        }

        /// <summary>
        /// Retrieves export info by type and status.
        /// </summary>
        /// <param name="exportInfoType">Export info type</param>
        /// <param name="exportStatus">Export status</param>
        /// <param name="transaction"></param>
        /// <returns>export info list, list of information regarding data export</returns>
        internal List<ExportInfoCargo> GetExportInfoByTypeAndStatus(int exportInfoType, int exportStatus, int exportCount, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportInfoType, exportStatus, transaction });
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Get export info list by type and status
                List<ExportInfoCargo> cargoes = _sqlDb.GetExportInfoByTypeAndStatus(exportInfoType, exportStatus, exportCount, th);

                Log.TraceExit(cargoes);
                return cargoes;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while retrieving export info data", ex);
                if (null == transaction)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (null == transaction)
                {
                    th.FinalizeTransaction();
                }
            }

        }
        /// <summary>
        /// fromDate and toDate are forwarded as given; nothing here checks that fromDate precedes
        /// toDate.
        /// </summary>
        public List<ExportInfoCargo> GetExportInfoByTypeForDates(int exportInfoType, int exportStatus, DateTime fromDate, DateTime toDate)
        {
            return GetExportInfoByTypeForDates(exportInfoType, exportStatus, fromDate, toDate, null);
        }
        /// <summary>
        /// Retrieves export info by type, status and period.
        /// </summary>
        /// <param name="exportInfoType">Export info type</param>
        /// <param name="exportStatus">Export status</param>
        /// <param name="fromDate">From date</param>
        /// <param name="toDate">To date</param>
        /// <param name="transaction"></param>
        /// <returns>export info list, list of information regarding data export</returns>
        internal List<ExportInfoCargo> GetExportInfoByTypeForDates(int exportInfoType, int exportStatus, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportInfoType, exportStatus, fromDate, toDate, transaction });
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Get export info list by type, status and period
                List<ExportInfoCargo> cargoes = _sqlDb.GetExportInfoByTypeForDates(exportInfoType, exportStatus, fromDate, toDate, th);

                Log.TraceExit(cargoes);
                return cargoes;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while retrieving export info data", ex);
                if (null == transaction)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (null == transaction)
                {
                    th.FinalizeTransaction();
                }
            }

        }
        /// <summary>
        /// Returns the id of the new record, which is the key the numeric UpdateExportInfo overload
        /// takes; the transferId passed with it is the key used by GetExportInfoByTransferId and
        /// the Guid UpdateExportInfo overload.
        /// </summary>
        public long SaveExportInfo(int exportInfoType, DateTime exportCreated, int exportStatus, Guid transferId)
        {
            return SaveExportInfo(exportInfoType, exportCreated, exportStatus, transferId, null);
        }
        /// <summary>
        /// Saves an ExportInfo object.
        /// </summary>
        /// <param name="exportInfoType">Export info type</param>
        /// <param name="exportCreated">Created for export date and time</param>
        /// <param name="exportStatus">Export status</param>
        /// <param name="transaction"></param>
        /// <returns>ExportInfoId, ID of created ExportInfo</returns>
        internal long SaveExportInfo(int exportInfoType, DateTime exportCreated, int exportStatus, Guid transferId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportInfoType, exportCreated, exportStatus, transferId, transaction });
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Saves information regarding data exported to excel file.
                long exportInfoId = _sqlDb.SaveExportInfo(exportInfoType, exportCreated, exportStatus, transferId, th);

                Log.TraceExit(exportInfoId);
                return exportInfoId;
            }
            catch (Exception ex)
            {
                // Concatenating exportCreated uses the current culture's default DateTime
                // formatting, so the logged date format follows the thread culture.
                Log.TraceCatch("Error occurred while inserting export info: export type - " + exportInfoType + " created at: " + exportCreated + " wit status: " + exportStatus, ex);
                if (null == transaction)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (null == transaction)
                {
                    th.FinalizeTransaction();
                }
            }
        }
        /// <summary>
        /// Keyed by the numeric id that SaveExportInfo returns; exportSucceeded and exportStatus
        /// are passed through as supplied.
        /// </summary>
        public void UpdateExportInfo(long exportInfoId, DateTime exportSucceeded, int exportStatus)
        {
            UpdateExportInfo(exportInfoId, exportSucceeded, exportStatus, null);
        }
        /// <summary>
        /// Updates export info.
        /// </summary>
        /// <param name="exportInfoId">Export info id</param>
        /// <param name="exportSucceeded">Export succeeded date and time</param>
        /// <param name="exportStatus">Export status</param>
        internal void UpdateExportInfo(long exportInfoId, DateTime exportSucceeded, int exportStatus, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportInfoId, exportSucceeded, exportStatus, transaction });
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            try
            {
                _sqlDb.UpdateExportInfo(exportInfoId, exportSucceeded, exportStatus, th);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                // The id is formatted with InvariantCulture, so the log text does not depend on
                // the thread culture.
                Log.TraceCatch("Error occurred while updating export info for id: " + exportInfoId.ToString(CultureInfo.InvariantCulture), ex);
                if (null == transaction)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (null == transaction)
                {
                    th.FinalizeTransaction();
                }
            }
        }

        public void UpdateExportInfo(Guid transferId, DateTime exportSucceeded, int exportStatus)
        {
            this.UpdateExportInfo(transferId, exportSucceeded, exportStatus, null);
        }
        /// <summary>
        /// Same ownership and cleanup contract as the numeric overload, but the record is located
        /// by transferId through UpdateExportInfoByTransferId.
        /// </summary>
        internal void UpdateExportInfo(Guid transferId, DateTime exportSucceeded, int exportStatus, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transferId, exportSucceeded, exportStatus, transaction });
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            try
            {
                _sqlDb.UpdateExportInfoByTransferId(transferId, exportSucceeded, exportStatus, th);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while updating export info for id: " + transferId.ToString(), ex);
                if (null == transaction)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (null == transaction)
                {
                    th.FinalizeTransaction();
                }
            }
        }
    }
}
