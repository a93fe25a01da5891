/*
 * Reads and writes rows of integration_absence_import and integration_absence_archive, and looks
 * up the per-system absence code mappings, the external system list and the absence codes listed
 * for deletion. Every data method gets its own helper from DataHelper.GetDataHelperObject and
 * builds text SQL. The placeholders in that SQL come from DataHelper.GetParameterName, using the
 * same names given to DataHelper.GetParameter. The SQL runs on its own, or inside the caller's
 * ITransactionHelper when one is passed. Every reader is closed in a finally block. Import rows
 * are addressed by external_id: the update and delete match on it, and both import listings key
 * their dictionaries by it.
 */
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration.Import;
using ImportCargo = Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.DataAccess.Felles;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Calmeria.DataAccess.Integration
{
    /// <summary>
    /// Holds no instance state besides the shared logger. Each call creates its own data helper, so
    /// one instance can serve calls made with different transactions or with none.
    /// </summary>
    public class AbsenceImportSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Static and shared by all instances. Each method brackets its work with TraceEntry and
        /// TraceExit, and every listing method passes its result to TraceExit.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceImportSqlDb));

        /// <summary>
        /// Only traces. Nothing has to be set up before the data methods are called.
        /// </summary>
        public AbsenceImportSqlDb()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one import row with all fourteen columns taken from the cargo. ApprovalStatus
        /// and ImportStatus are stored as their ToString names, which is the form
        /// ListReceivedAbsences filters import_status by. The dates go through EmptyDateTime2Null,
        /// and CameFrom, StatusMessage and CorrelationId go through EmptyString2Null. ExternalId,
        /// ExternalEmployeeId, ExternalAbsenceCode, AbsencePercentage and ImportSystem are passed
        /// unchanged.
        /// </summary>
        public void NewReceivedAbsence(IntegrationAbsenceImportCargo importCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { importCargo, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("ExternalId", importCargo.ExternalId),
                DataHelper.GetParameter("ExternalEmployeeId", importCargo.ExternalEmployeeId),
                DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null(importCargo.StartDate)),
                DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(importCargo.EndDate)),
                DataHelper.GetParameter("AbsencePercentage", importCargo.AbsencePercentage),
                DataHelper.GetParameter("ApprovalStatus", importCargo.ApprovalStatus.ToString()),
                DataHelper.GetParameter("ExternalAbsenceCode", importCargo.ExternalAbsenceCode),
                DataHelper.GetParameter("CreatedDate", DataHelper.EmptyDateTime2Null(importCargo.CreatedDate)),
                DataHelper.GetParameter("CameFrom", DataHelper.EmptyString2Null(importCargo.CameFrom)),
                DataHelper.GetParameter("ImportStatus", importCargo.ImportStatus.ToString()),
                DataHelper.GetParameter("ImportSystem", importCargo.ImportSystem),
                DataHelper.GetParameter("StatusDate", DataHelper.EmptyDateTime2Null(importCargo.StatusDate)),
                DataHelper.GetParameter("StatusMessage", DataHelper.EmptyString2Null(importCargo.StatusMessage)),
                DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(importCargo.CorrelationId)),
            };

            // Placeholders are built from the same names as the parameter array, so renaming a
            // parameter means changing both places. The column list and the value list must stay
            // in the same order; for example, the fifth column, absence_percentage, takes the
            // AbsencePercentage placeholder.
            string query = @"
        INSERT INTO integration_absence_import (external_id, external_employee_id, start_date, end_date, absence_percentage,
            approval_status, external_absencecode, created_date, came_from, import_status, import_system, status_date,
            status_message, correlation_id) VALUES (" + DataHelper.GetParameterName("ExternalId") + "," + DataHelper.GetParameterName("ExternalEmployeeId") + "," + DataHelper.GetParameterName("StartDate") + "," + DataHelper.GetParameterName("EndDate") + "," +
            DataHelper.GetParameterName("AbsencePercentage") + "," + DataHelper.GetParameterName("ApprovalStatus") + "," + DataHelper.GetParameterName("ExternalAbsenceCode") + "," + DataHelper.GetParameterName("CreatedDate") + "," + DataHelper.GetParameterName("CameFrom") + "," +
            DataHelper.GetParameterName("ImportStatus") + "," + DataHelper.GetParameterName("ImportSystem") + "," + DataHelper.GetParameterName("StatusDate") + "," + DataHelper.GetParameterName("StatusMessage") + "," + DataHelper.GetParameterName("CorrelationId") + ")";

            // With no transaction, the helper runs the statement by itself. With one, the
            // statement runs inside the caller's transaction, so it commits or rolls back together
            // with the caller's other statements.
            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, query, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);
            Log.TraceExit();
        }

        /// <summary>
        /// Update existing absence. The absence for this external id has to exist, no action will be taken if it doesn't
        /// </summary>
        public void UpdateReceivedAbsence(IntegrationAbsenceImportCargo importCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { importCargo, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();

            // CameFrom is passed as it is here, unlike in the insert, so an
            // empty value is written as is and is not turned into NULL. ExternalId is last because
            // it is used only in the WHERE clause.
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("ExternalEmployeeId", importCargo.ExternalEmployeeId),
                DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null(importCargo.StartDate)),
                DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(importCargo.EndDate)),
                DataHelper.GetParameter("AbsencePercentage", importCargo.AbsencePercentage),
                DataHelper.GetParameter("ApprovalStatus", importCargo.ApprovalStatus.ToString()),
                DataHelper.GetParameter("ExternalAbsenceCode", importCargo.ExternalAbsenceCode),
                DataHelper.GetParameter("CreatedDate", DataHelper.EmptyDateTime2Null(importCargo.CreatedDate)),
                DataHelper.GetParameter("CameFrom", importCargo.CameFrom),
                DataHelper.GetParameter("ImportStatus", importCargo.ImportStatus.ToString()),
                DataHelper.GetParameter("ImportSystem", importCargo.ImportSystem),
                DataHelper.GetParameter("StatusDate", DataHelper.EmptyDateTime2Null(importCargo.StatusDate)),
                DataHelper.GetParameter("StatusMessage", DataHelper.EmptyString2Null(importCargo.StatusMessage)),
                DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(importCargo.CorrelationId)),
                DataHelper.GetParameter("ExternalId", importCargo.ExternalId),
            };

            // Every column except external_id is overwritten from the cargo. The stored row
            // therefore takes all values from the cargo, including empty ones, instead of being
            // merged with what was there. external_id itself is never changed by this statement.
            string query = @"
        UPDATE integration_absence_import SET external_employee_id = " + DataHelper.GetParameterName("ExternalEmployeeId") + ", start_date = " + DataHelper.GetParameterName("StartDate") + ", end_date = " + DataHelper.GetParameterName("EndDate") + ", absence_percentage = " + DataHelper.GetParameterName("AbsencePercentage") + @",
            approval_status = " + DataHelper.GetParameterName("ApprovalStatus") + ", external_absencecode = " + DataHelper.GetParameterName("ExternalAbsenceCode") + ", created_date = " + DataHelper.GetParameterName("CreatedDate") + ", came_from = " + DataHelper.GetParameterName("CameFrom") + ", import_status = " + DataHelper.GetParameterName("ImportStatus") + ", import_system = " + DataHelper.GetParameterName("ImportSystem") + @",
            status_date = " + DataHelper.GetParameterName("StatusDate") + ", status_message = " + DataHelper.GetParameterName("StatusMessage") + ", correlation_id = " + DataHelper.GetParameterName("CorrelationId") + @"
        WHERE external_id = " + DataHelper.GetParameterName("ExternalId");

            // The same transaction choice as the insert: the statement runs alone or inside the
            // caller's transaction.
            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, query, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);
            Log.TraceExit();
        }

        /// <summary>
        /// Removes the import row with this external_id. Passing an id that has no row affects
        /// nothing.
        /// </summary>
        public void DeleteReceivedAbsence(string externalId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { externalId, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();

            // The parameter is spelled externalId here; it only has to match the GetParameterName
            // call in the query below.
            var parameters = new IDataParameter[] {
                DataHelper.GetParameter("externalId", externalId)
            };

            var query = "DELETE from integration_absence_import WHERE external_id = " + DataHelper.GetParameterName("externalId");
            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, query, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);
            Log.TraceExit();
        }

        /// <summary>
        /// Returns import rows, keyed by external_id, whose import_status is one of the given
        /// statuses. The filter must not be null, because its Length is read before anything else.
        /// If two returned rows share an external_id, Dictionary.Add throws ArgumentException; the
        /// reader is still closed by the finally block.
        /// </summary>
        public Dictionary<string, IntegrationAbsenceImportCargo> ListReceivedAbsences(ImportCargo.IntegrationAbsenceImportStatusEnum[] importStatusFilter, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { importStatusFilter, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var result = new Dictionary<string, IntegrationAbsenceImportCargo>();

            string query;
            var parameterList = new List<IDataParameter>();

            const string sql = @"
        SELECT external_id, external_employee_id, start_date, end_date, absence_percentage, approval_status, external_absencecode,
            created_date, came_from, import_status, import_system, status_date, status_message, correlation_id
        FROM integration_absence_import";
            // Handed to SQLHelper.ExpandInClauseAndParameterList as its item limit, the same 1000
            // that the external id listing passes as maxItemsInClause.
            const int MaximumElements = 1000;

            // An empty filter adds no WHERE clause, so every import row is returned rather than
            // none.
            if (importStatusFilter.Length == 0)
                query = sql;
            else
            {
                // Statuses are turned into their ToString names so they match what the insert and
                // update write into import_status. For example, a filter of two statuses passes
                // two names as IN values.
                var statusQuery = SQLHelper.ExpandInClauseAndParameterList(
                            "import_status IN ({0})",
                            importStatusFilter.Select(x => x.ToString()),
                            null, MaximumElements);

                // The expanded condition is wrapped in parentheses after WHERE. Its parameters are
                // collected in parameterList, which stays empty without a filter, so the reader
                // then runs with an empty parameter array.
                query = sql + " WHERE (" + statusQuery.Query + ")";
                parameterList.AddRange(statusQuery.Parameters);
            }

            try
            {
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parameterList.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameterList.ToArray());

                // The wrapper is built once over the reader and read inside the loop after each
                // Read, so every cargo is filled from the current row.
                var dataHandle = new IntegrationAbsenceImportReader(dataReader);

                while (dataReader.Read())
                {
                    var row = new IntegrationAbsenceImportCargo()
                    {
                        AbsencePercentage = dataHandle.AbsencePercentage,
                        ApprovalStatus = dataHandle.ApprovalStatus,
                        CameFrom = dataHandle.CameFrom,
                        CreatedDate = dataHandle.CreatedDate,
                        EndDate = dataHandle.EndDate,
                        ExternalAbsenceCode = dataHandle.ExternalAbsenceCode,
                        ExternalEmployeeId = dataHandle.ExternalEmployeeId,
                        ExternalId = dataHandle.ExternalId,
                        ImportStatus = dataHandle.ImportStatus,
                        ImportSystem = dataHandle.ImportSystem,
                        StartDate = dataHandle.StartDate,
                        StatusMessage = dataHandle.StatusMessage,
                        StatusDate = dataHandle.StatusDate,
                        CorrelationId = dataHandle.CorrelationId
                    };

                    // A second row with the same external_id makes Add throw instead of replacing
                    // the first one.
                    result.Add(row.ExternalId, row);
                }
            }
            finally
            {
                // Closing in finally releases the reader even when mapping a row or adding a
                // duplicate key throws.
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Fetches the import rows whose external_id is in the given list and keys them by
        /// external_id. Ids that have no stored row are simply absent from the dictionary rather
        /// than mapped to null. A repeated external_id in the results makes Add throw, as in
        /// ListReceivedAbsences.
        /// </summary>
        public Dictionary<string, IntegrationAbsenceImportCargo> ListReceivedAbsencesByExternalId(IEnumerable<string> externalIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { externalIdList, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var result = new Dictionary<string, IntegrationAbsenceImportCargo>();

            const int maximumElements = 1000;
            // The id list is expanded into an IN condition with maxItemsInClause set to 1000. The
            // condition text is placed in the WHERE through string.Format's {0}, and its
            // parameters go to the reader.
            var parametersDesc = SQLHelper.ExpandInClauseAndParameterList("external_id in ({0})", externalIdList,
                maxItemsInClause: maximumElements);

            string query = string.Format(@"SELECT external_id, external_employee_id, start_date, end_date, absence_percentage, approval_status,
            external_absencecode, created_date, came_from, import_status, import_system, status_date, status_message, correlation_id
        FROM integration_absence_import WHERE ({0})", parametersDesc.Query);

            try
            {
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parametersDesc.Parameters.ToArray()) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parametersDesc.Parameters.ToArray());

                // As in ListReceivedAbsences, the wrapper is created once and read after each Read
                // call.
                var dataHandle = new IntegrationAbsenceImportReader(dataReader);

                while (dataReader.Read())
                {
                    var row = new IntegrationAbsenceImportCargo()
                    {
                        AbsencePercentage = dataHandle.AbsencePercentage,
                        ApprovalStatus = dataHandle.ApprovalStatus,
                        CameFrom = dataHandle.CameFrom,
                        CreatedDate = dataHandle.CreatedDate,
                        EndDate = dataHandle.EndDate,
                        ExternalAbsenceCode = dataHandle.ExternalAbsenceCode,
                        ExternalEmployeeId = dataHandle.ExternalEmployeeId,
                        ExternalId = dataHandle.ExternalId,
                        ImportStatus = dataHandle.ImportStatus,
                        ImportSystem = dataHandle.ImportSystem,
                        StartDate = dataHandle.StartDate,
                        StatusMessage = dataHandle.StatusMessage,
                        StatusDate = dataHandle.StatusDate,
                        CorrelationId = dataHandle.CorrelationId
                    };

                    result.Add(row.ExternalId, row);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Adds the imported absence in the import DB to the import archive
        /// </summary>
        public void AddAbsenceImportToArchive(IntegrationAbsenceImportCargo importCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { importCargo, transaction });

            var dataHelper = DataHelper.GetDataHelperObject();

            // Writes the same fourteen columns as the import insert, but into
            // integration_absence_archive. Unlike that insert, CameFrom and StatusMessage are
            // passed as they are, so empty strings are stored as empty rather than turned into
            // NULL.
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("ExternalId", importCargo.ExternalId),
                DataHelper.GetParameter("ExternalEmployeeId", importCargo.ExternalEmployeeId),
                DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null(importCargo.StartDate)),
                DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(importCargo.EndDate)),
                DataHelper.GetParameter("AbsencePercentage", importCargo.AbsencePercentage),
                DataHelper.GetParameter("ApprovalStatus", importCargo.ApprovalStatus.ToString()),
                DataHelper.GetParameter("ExternalAbsenceCode", importCargo.ExternalAbsenceCode),
                DataHelper.GetParameter("CreatedDate", DataHelper.EmptyDateTime2Null(importCargo.CreatedDate)),
                DataHelper.GetParameter("CameFrom", importCargo.CameFrom),
                DataHelper.GetParameter("ImportStatus", importCargo.ImportStatus.ToString()),
                DataHelper.GetParameter("ImportSystem", importCargo.ImportSystem),
                DataHelper.GetParameter("StatusDate", DataHelper.EmptyDateTime2Null(importCargo.StatusDate)),
                DataHelper.GetParameter("StatusMessage", importCargo.StatusMessage),
                DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(importCargo.CorrelationId)),
            };

            string query = @"
        INSERT INTO integration_absence_archive (external_id, external_employee_id, start_date, end_date, absence_percentage,
            approval_status, external_absencecode, created_date, came_from, import_status, import_system,
            status_date, status_message, correlation_id) VALUES (" + DataHelper.GetParameterName("ExternalId") + "," + DataHelper.GetParameterName("ExternalEmployeeId") + "," + DataHelper.GetParameterName("StartDate") + "," + DataHelper.GetParameterName("EndDate") + "," +
            DataHelper.GetParameterName("AbsencePercentage") + "," + DataHelper.GetParameterName("ApprovalStatus") + "," + DataHelper.GetParameterName("ExternalAbsenceCode") + "," + DataHelper.GetParameterName("CreatedDate") + "," + DataHelper.GetParameterName("CameFrom") + "," +
            DataHelper.GetParameterName("ImportStatus") + "," + DataHelper.GetParameterName("ImportSystem") + "," + DataHelper.GetParameterName("StatusDate") + "," + DataHelper.GetParameterName("StatusMessage") + "," + DataHelper.GetParameterName("CorrelationId") + ")";

            // Runs alone or inside the caller's transaction. Passing the same transaction to this
            // call and to a delete makes both take effect together or not at all.
            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, query, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);
            Log.TraceExit();
        }

        /// <summary>
        /// Maps each external absence code of the given system to a pair: Item1 is
        /// WintidAbsencecode and Item2 is IsPlannedAbsence. A system with no rows yields an empty
        /// dictionary. Two rows with the same external code make Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, Tuple<int, bool>> GetAbsenceCodeInList(int externalSystemId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { externalSystemId, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var result = new Dictionary<string, Tuple<int, bool>>();

            string query = "SELECT * FROM integration_absencecode_in WHERE system_id = " + DataHelper.GetParameterName("externalSystemId");

            try
            {
                // The system id is bound as a parameter, and the name passed here must match the
                // one used in the query text above.
                var parameterArray = new IDataParameter[] {
                    DataHelper.GetParameter("externalSystemId", externalSystemId) };

                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parameterArray) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameterArray);

                var dataHandle = new AbsenceCodeInReader(dataReader);

                while (dataReader.Read())
                {
                    result.Add(dataHandle.ExternalAbsencecode, new Tuple<int, bool>(dataHandle.WintidAbsencecode, dataHandle.IsPlannedAbsence));
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Builds the mapping in the other direction, keyed by WintidAbsencecode with the external
        /// code as the value. Each internal code may therefore appear only once per system, or Add
        /// throws. Several internal codes may still share one external code.
        /// </summary>
        public Dictionary<int, string> GetAbsenceCodeOutList(int externalSystemId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { externalSystemId, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var result = new Dictionary<int, string>();

            string query = "SELECT * FROM integration_absencecode_out WHERE system_id = " + DataHelper.GetParameterName("externalSystemId");

            try
            {
                var parameterArray = new IDataParameter[] {
                    DataHelper.GetParameter("externalSystemId", externalSystemId) };

                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parameterArray) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameterArray);

                var dataHandle = new AbsenceCodeOutReader(dataReader);

                while (dataReader.Read())
                {
                    result.Add(dataHandle.WintidAbsencecode, dataHandle.ExternalAbsencecode);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Keys each system's system_id by its system_name; that id is the value the code list
        /// methods compare with system_id. Duplicate names make Add throw. No parameters are bound,
        /// because the query has no filter.
        /// </summary>
        public Dictionary<string, int> GetExternalSystemList(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var result = new Dictionary<string, int>();

            string query = "SELECT system_id, system_name, system_description FROM integration_externalsystem";

            try
            {
                // With no parameter array, the overloads taking just the command type and text are
                // used.
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query) : dataHelper.ExecuteReader(transaction, CommandType.Text, query);

                var dataHandle = new ExternalSystemReader(dataReader);

                while (dataReader.Read())
                {
                    result.Add(dataHandle.SystemName, dataHandle.SystemId);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Returns the absence codes listed for the system. Rows with equal codes are all kept,
        /// because the result is a list.
        /// </summary>
        public List<int> ListAbsenceCodesToDelete(int externalSystemId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { externalSystemId, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var result = new List<int>();

            string query = "SELECT absencecode FROM integration_abscodes_delete WHERE system_id = " + DataHelper.GetParameterName("externalSystemId");

            try
            {
                var parameterArray = new IDataParameter[] {
                    DataHelper.GetParameter("externalSystemId", externalSystemId) };

                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parameterArray) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameterArray);

                while (dataReader.Read())
                {
                    // The first column is read by position and converted with Convert.ToInt32, so
                    // absencecode must stay first in the SELECT. A NULL value arrives as DBNull,
                    // and the conversion then throws InvalidCastException.
                    var absenceCode = Convert.ToInt32(dataReader[0]);
                    result.Add(absenceCode);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Returns every archived row, with no filter and no ORDER BY, so the order is whatever the
        /// database delivers. A List is used, so several archive rows with the same external_id are
        /// all returned without error.
        /// </summary>
        public List<IntegrationAbsenceImportCargo> ListAbsenceImportArchive(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var result = new List<IntegrationAbsenceImportCargo>();

            string query = "SELECT * FROM integration_absence_archive";

            try
            {
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query) : dataHelper.ExecuteReader(transaction, CommandType.Text, query);

                var dataHandle = new IntegrationAbsenceImportReader(dataReader);

                while (dataReader.Read())
                {
                    var row = new IntegrationAbsenceImportCargo()
                    {
                        AbsencePercentage = dataHandle.AbsencePercentage,
                        ApprovalStatus = dataHandle.ApprovalStatus,
                        CameFrom = dataHandle.CameFrom,
                        CreatedDate = dataHandle.CreatedDate,
                        EndDate = dataHandle.EndDate,
                        ExternalAbsenceCode = dataHandle.ExternalAbsenceCode,
                        ExternalEmployeeId = dataHandle.ExternalEmployeeId,
                        ExternalId = dataHandle.ExternalId,
                        ImportStatus = dataHandle.ImportStatus,
                        ImportSystem = dataHandle.ImportSystem,
                        StartDate = dataHandle.StartDate,
                        StatusMessage = dataHandle.StatusMessage,
                        StatusDate = dataHandle.StatusDate,
                        CorrelationId = dataHandle.CorrelationId
                    };

                    result.Add(row);
                }
            }
            finally
            {
                // The reader is closed even if building a cargo from a row throws.
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(result);

            return result;
        }
    }
}
