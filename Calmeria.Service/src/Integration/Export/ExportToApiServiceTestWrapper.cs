/*
 * Lets tests reach ExportToApiService members: two methods forward their list and transaction to
 * the inherited row sending id routines, and two read absence and various export rows straight
 * from ExportToApiSqlDb.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration.Export;
using SupportLibrary.Data;

namespace Calmeria.Service.Integration.Export
{
    public class ExportToApiServiceTestWrapper : ExportToApiService
    {
        /// <summary>
        /// The base is built with null for both constructor arguments; the wrapped methods take
        /// their transaction from the caller instead.
        /// </summary>
        public ExportToApiServiceTestWrapper() : base(null, null)
        {
        }

        public void TestAddRowSendingIdToNewExportRecords(List<IApiExportRecord> rowsToExport, ITransactionHelper transaction)
        {
            AddRowSendingIdToNewExportRecords(rowsToExport, transaction);
        }

        public void TestUpdateRowSendingIdOnRejectedRecords(List<IApiExportRecord> rowsToExport, ITransactionHelper transaction)
        {
            UpdateRowSendingIdOnRejectedRecords(rowsToExport, transaction);
        }

        public List<ApiExportAbsenceRecord> ListAbsenceRecords(ITransactionHelper transaction)
        {
            // An empty status list and a null id go to the query; each call creates its own
            // ExportToApiSqlDb and runs in the caller's transaction.
            return new ExportToApiSqlDb().ListApiAbsenceExportDataWithStatusesOrId(new List<ExportToApiRowStatusEnum>(), null, transaction);
        }

        public List<ApiExportVariousRecord> ListVariousRecords(ITransactionHelper transaction)
        {
            return new ExportToApiSqlDb().ListApiVariousExportDataWithStatusesOrId(new List<ExportToApiRowStatusEnum>(), null, transaction);
        }

    }
}
