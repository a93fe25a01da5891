/*
 * Copies production, absence and extras transactions from a start date into the data warehouse
 * export table and records the run in the export status for ExportType. ExportToDataWareHouse
 * drives one shared transaction through every step in order: check the status, call
 * DeleteOldTransactions with the start date, fetch the three domains, insert each row, mark the
 * covered days as transferred, then set the status to 1. Each internal helper opens and finalizes
 * its own transaction only when given null, so under the shared one it leaves abort and finalize
 * to ExportToDataWareHouse. The public overloads run the same helpers, each in a transaction of
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration;
using SupportLibrary.Data;


namespace Calmeria.Service.Integration.Export
{
    public class ExportToDataWareHouseService : AbstractService
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private readonly SupportLibrary.Logging.ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(ExportToDataWareHouseService));

        private readonly ExportToDataWareHouseSqlDb _sqlDb;
        /// <summary>
        /// Identifies this export's status row; it is passed to every status read and write and
        /// quoted in error logs.
        /// </summary>
        private const string ExportType = "prod_dvh";
        /// <summary>
        /// Wage type arguments passed to the absence and extras transaction queries respectively.
        /// </summary>
        private const int AbsenceWageType = 755;
        private const int ExtrasWageType = 655;

        public ExportToDataWareHouseService()
        {
            Log.TraceEntry();
            _sqlDb = new ExportToDataWareHouseSqlDb();
            Log.TraceExit();
        }

        #region public methods

        /// <summary>
        /// Returns how many cargos were inserted, or 0 without exporting when numberOfDays is zero
        /// or negative. With numberOfDays 7 the start date is today minus 7 days at midnight, since
        /// DateTime.Today has no time part.
        /// </summary>
        public int ExportToDataWareHouse(int numberOfDays)
        {
            Log.TraceEntry(numberOfDays);
            int numberOfTransactionsSent;
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(null);
            if (numberOfDays <= 0)
            {
                return 0;
            }

            bool newExport = false;
            DateTime exportFromDate = DateTime.Today.AddDays(-numberOfDays);

            try
            {
                // A status of 1 stops the run before anything is deleted; -1 makes the last step
                // insert the status instead of updating it.
                int exportStatus = GetExportStatus(transactionHelper);
                if (exportStatus == 1)
                {
                    throw new ExportToDataWareHouseException("Eksport avbrytes da status = 1 i trc.status_eksport");
                }
                if (exportStatus == -1)
                {
                    newExport = true;
                }
                // Runs in the shared transaction, so a failure in a later step aborts the deletion
                // together with the inserts.
                DeleteOldTransactions(exportFromDate, transactionHelper);
                List<ExportToDataWareHouseCargo> productionResults = GetTransactionsForExport(exportFromDate, ExportDomain.Production, transactionHelper);
                List<ExportToDataWareHouseCargo> absenceResults = GetTransactionsForExport(exportFromDate, ExportDomain.Absence, transactionHelper);
                List<ExportToDataWareHouseCargo> extrasResults = GetTransactionsForExport(exportFromDate, ExportDomain.Extras, transactionHelper);

                // The three lists are joined in domain order; MarkAllDaysAsTransferred later sorts
                // this same list in place.
                List<ExportToDataWareHouseCargo> allResults = productionResults.Concat(absenceResults).Concat(extrasResults).ToList();
                foreach (ExportToDataWareHouseCargo result in allResults)
                {
                    InsertProdExport(result, transactionHelper);
                }

                MarkAllDaysAsTransferred(allResults, transactionHelper);
                // Writes status 1 with the current time; as long as it stays 1, later runs stop at
                // the status check.
                UpdateExportStatus(newExport, transactionHelper);

                // One per inserted cargo; the row counts returned by InsertProdExport are not
                // summed.
                numberOfTransactionsSent = allResults.Count;
            }
            catch (Exception exp)
            {
                // Any failure, including the status 1 stop, is logged, aborts the shared
                // transaction and is rethrown wrapped in ExportToDataWareHouseException with the
                // original as inner exception.
                Log.TraceCatch("Error occurred while retrieving export info: export type: " + ExportType, exp);
                if (transactionHelper != null)
                {
                    transactionHelper.Abort();
                }
                throw new ExportToDataWareHouseException("Eksport til datavarehus feilet", exp);
            }
            finally
            {
                // Runs after success and after Abort alike, so the shared transaction is finalized
                // on either path.
                if (transactionHelper != null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(numberOfTransactionsSent);
            return numberOfTransactionsSent;
        }

        public void MarkAllDaysAsTransferred(List<ExportToDataWareHouseCargo> allExports)
        {
            // Passing null makes the internal overload own, abort and finalize a transaction of
            // its own.
            MarkAllDaysAsTransferred(allExports, null);
        }

        #endregion public methods

        #region internal/database methods

        /// <summary>
        /// Denne metoden er merket som internal for at de unit-testene i annen assembly skal få tilgang til den
        /// </summary>
        /// <param name="allExports"></param>
        /// <param name="transaction"></param>
        internal void MarkAllDaysAsTransferred(List<ExportToDataWareHouseCargo> allExports, ITransactionHelper transaction)
        {
            // Calls MarkDaysAsTransferred once per distinct PositionId and RegistrationDate pair:
            // after sorting, equal pairs lie next to each other, so a row is skipped when it
            // matches the row before it. Rows (5, d2), (5, d1), (5, d1), (7, d1) sort to (5, d1),
            // (5, d1), (5, d2), (7, d1) and make three calls. The sort reorders the caller's list.
            Log.TraceEntry(allExports, transaction);
            ExportResultsComparer exportResultsComparer = new ExportResultsComparer();
            allExports.Sort(exportResultsComparer);
            // An empty list runs no iterations, so nothing is marked, but an owned local
            // transaction is still finalized.
            int numberOfResults = allExports.Count();

            ITransactionHelper selfLocalTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                for (int i = 0; i < numberOfResults; i++)
                {
                    if (i == 0)
                    {
                        //første pro
                        _sqlDb.MarkDaysAsTransferred(allExports[i].PositionId, allExports[i].RegistrationDate, selfLocalTransaction);
                    }
                    else
                    {
                        ExportToDataWareHouseCargo exportCargoFromPreviousRow = allExports[i - 1];
                        if (exportCargoFromPreviousRow.PositionId != allExports[i].PositionId || exportCargoFromPreviousRow.RegistrationDate != allExports[i].RegistrationDate)
                        {
                            //vi har kommel til et nytt minimalt datum for gjeldende funksjon, vi merker alle dager med det i ansatt_dato f og med denne raden
                            _sqlDb.MarkDaysAsTransferred(allExports[i].PositionId, allExports[i].RegistrationDate, selfLocalTransaction);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch("Oppdatering feilet! Dager ble ikke markert som overført i ansatt_dato", exp);
                // Only a transaction created here is aborted; a caller's transaction is left to
                // the caller, and the exception is rethrown unchanged.
                if (transaction == null)
                {
                    selfLocalTransaction.Abort();
                }
                throw;
            }
            finally
            {
                // The same ownership rule holds in every helper below: finalize only what this
                // method opened.
                if (transaction == null)
                {
                    selfLocalTransaction.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public int InsertProdExport(ExportToDataWareHouseCargo resultCargo)
        {
            return InsertProdExport(resultCargo, null);
        }

        /// <summary>
        /// Denne metoden er merket som internal for at de unit-testene i annen assembly skal få tilgang til den
        /// </summary>
        /// <param name="resultCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal int InsertProdExport(ExportToDataWareHouseCargo resultCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(resultCargo, transaction);
            ITransactionHelper selfLocalTransaction = DataHelper.GetTransactionObject(transaction);
            // Stamps local time onto the caller's cargo before the insert, so the cargo keeps the
            // new value even when the insert fails.
            resultCargo.LastChangedDate = DateTime.Now;
            int insertedRows;
            try
            {
                // The returned count is what the data layer reports for this single cargo.
                insertedRows = _sqlDb.InsertProdExport(resultCargo, selfLocalTransaction);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("Error occurred while retrieving export info: export type: " + ExportType, exp);
                if (transaction == null)
                {
                    selfLocalTransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    selfLocalTransaction.FinalizeTransaction();
                }
            }
            Log.TraceExit(insertedRows);
            return insertedRows;
        }

        public int GetExportStatus()
        {
            return GetExportStatus(null);
        }

        /// <summary>
        /// Denne metoden er merket som internal for at de unit-testene i annen assembly skal få tilgang til den
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal int GetExportStatus(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper selfLocalTransaction = DataHelper.GetTransactionObject(transaction);
            int exportStatus;
            try
            {
                // The value is returned as read; ExportToDataWareHouse treats 1 as a stop and -1
                // as the signal to insert rather than update the status.
                exportStatus = _sqlDb.GetExportStatus(ExportType, selfLocalTransaction);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("Error occurred while retrieving export info: export type: " + ExportType, exp);
                if (transaction == null)
                {
                    selfLocalTransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    selfLocalTransaction.FinalizeTransaction();
                }
            }

            Log.TraceExit(exportStatus);
            return exportStatus;
        }

        /// <summary>
        /// Denne metoden er merket som internal for at de unit-testene i annen assembly skal få tilgang til den
        /// </summary>
        /// <param name="addNew"></param>
        /// <param name="transaction"></param>
        internal void UpdateExportStatus(bool addNew, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper selfLocalTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Both branches write status 1 with the current time; addNew only chooses between
                // InsertExportStatus and UpdateExportStatus.
                if (addNew)
                {
                    _sqlDb.InsertExportStatus(1, DateTime.Now, ExportType, selfLocalTransaction);
                }
                else
                {
                    _sqlDb.UpdateExportStatus(1, DateTime.Now, ExportType, selfLocalTransaction);
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch("Oppdatering feilet! Klarte ikke å oppdatere status for eksport.", exp);
                if (transaction == null)
                {
                    selfLocalTransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    selfLocalTransaction.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public void DeleteOldTransactions(DateTime beforeDate)
        {
            DeleteOldTransactions(beforeDate, null);
        }

        /// <summary>
        /// Denne metoden er merket som internal for at de unit-testene i annen assembly skal få tilgang til den
        /// </summary>
        /// <param name="beforeDate"></param>
        /// <param name="transaction"></param>
        internal void DeleteOldTransactions(DateTime beforeDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(beforeDate, transaction);
            ITransactionHelper selfLocalTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The start date from ExportToDataWareHouse is passed on as the cutoff; which rows
                // go is decided by the query in ExportToDataWareHouseSqlDb.
                _sqlDb.DeleteOldTransactions(beforeDate, selfLocalTransaction);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("Eksport avbrytes pga feil ved sletting av transer i trc.prod_eksport", exp);
                if (transaction == null)
                {
                    selfLocalTransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    selfLocalTransaction.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Denne metoden er merket som internal for at de unit-testene i annen assembly skal få tilgang til den
        /// </summary>
        /// <param name="exportType"></param>
        /// <param name="transaction"></param>
        internal List<ExportToDataWareHouseCargo> GetTransactionsForExport(DateTime fromDate, ExportDomain exportType, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, exportType, transaction);
            ITransactionHelper selfLocalTransaction = DataHelper.GetTransactionObject(transaction);
            // ReSharper disable once InconsistentNaming
            List<ExportToDataWareHouseCargo> resultList = null;

            try
            {
                // Production takes only the date; absence and extras also get their wage type
                // constant.
                switch (exportType)
                {
                    case ExportDomain.Production:
                        resultList = _sqlDb.GetProductionTransactions(fromDate, selfLocalTransaction);
                        break;
                    case ExportDomain.Absence:
                        resultList = _sqlDb.GetAbsenceTransactions(fromDate, AbsenceWageType, selfLocalTransaction);
                        break;
                    case ExportDomain.Extras:
                        resultList = _sqlDb.GetExtrasTransactions(fromDate, ExtrasWageType, selfLocalTransaction);
                        break;
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch("Error occurred while retrieving export info data", exp);
                if (transaction == null)
                {
                    selfLocalTransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    selfLocalTransaction.FinalizeTransaction();
                }
            }

            Log.TraceExit(resultList);
            return resultList;
        }

        #endregion internal/database methods

        #region helper classes

        // ReSharper disable once InconsistentNaming
        internal enum ExportDomain
        {
            /// <summary>
            /// Selects which transaction query GetTransactionsForExport runs.
            /// </summary>
            Production,
            Absence,
            Extras
        }

        #endregion helper classes
    }

    /// <summary>
    /// Orders cargos ascending by PositionId and, for equal positions, ascending by
    /// RegistrationDate, returning only -1, 0 or 1. MarkAllDaysAsTransferred relies on this so rows
    /// with the same pair end up adjacent.
    /// </summary>
    public class ExportResultsComparer : IComparer<ExportToDataWareHouseCargo>
    {
        public int Compare(ExportToDataWareHouseCargo x, ExportToDataWareHouseCargo y)
        {
            int compareResult;
            // For x with position 3 and a later date and y with position 3 and an earlier date,
            // this gives 0, the date check below gives 1, and x sorts after y.
            if (x.PositionId == y.PositionId)
            {
                compareResult = 0;
            }
            else if (x.PositionId > y.PositionId)
            {
                compareResult = 1;
            }
            else
            {
                compareResult = -1;
            }

            if (compareResult == 0)//sjekker dato kun om funksjonsnumrene er like
            {
                if (x.RegistrationDate == y.RegistrationDate)
                {
                    compareResult = 0;
                }
                else if (x.RegistrationDate > y.RegistrationDate)
                {
                    compareResult = 1;
                }
                else
                {
                    compareResult = -1;
                }
            }
            // Zero is returned only when both PositionId and RegistrationDate are equal, which is
            // exactly the duplicate case MarkAllDaysAsTransferred skips.
            return compareResult;
        }

    }
}
