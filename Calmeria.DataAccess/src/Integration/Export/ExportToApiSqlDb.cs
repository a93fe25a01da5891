/*
 * Stores and reads records queued for export to an external API, split between an absence table
 * and a table for the other (various) record kinds. Insert methods turn a record into named
 * parameters for a plain INSERT. List methods build SELECT text, run it through an IDataReader and
 * turn each row into a record through typed reader wrappers and the two Create...FromDataReader
 * helpers. Other methods change a row's status, looked up by row id or by sending id; keep the
 * sending-id counters in a separately locked table; and build a union of both tables for the
 * paged, searchable list of rejected rows shown to a manager. Most methods use the data helper
 * overload without a transaction when the transaction argument is null, and otherwise run inside
 * the caller's transaction.
 */
using Dapper;
using log4net;
using Microsoft.Data.SqlClient;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Reminders;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Integration.Export;
using Calmeria.DataAccess.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary.Extensions;

namespace Calmeria.DataAccess.Integration.Export
{
    /// <summary>
    /// Holds no instance fields: each method fetches its own data helper per call, and every query
    /// except the counter and email ones targets one of the two table-name constants below or the
    /// literal table names in ListAllUnconfirmedTransactionsOlderThan.
    /// </summary>
    public class ExportToApiSqlDb : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportToApiSqlDb));
        /// <summary>
        /// Table names are interpolated into SQL text rather than bound, since SQL parameters
        /// cannot stand for identifiers. ListAllUnconfirmedTransactionsOlderThan spells both names
        /// out literally instead, so a rename has to touch that query too.
        /// </summary>
        private const string AbsenceTableName = "api_export_absence_data";
        private const string VariousTableName = "api_export_various_data";


        /// <summary>
        /// Adds an absence record to the export table.
        /// </summary>
        /// <param name="record">The absence export record to add.</param>
        /// <param name="transaction">The transaction helper to use for the operation.</param>
        /// <exception cref="DatabaseException">Thrown if a database error occurs.</exception>
        public void AddAbsenceExportRecordToExportTable(ApiExportAbsenceRecord record, ITransactionHelper transaction)
        {
            // Trace entry and exit wrap the whole insert. The method has no catch block, so a
            // failing insert propagates to the caller without a TraceCatch entry.
            Log.TraceEntry(record, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            // Each name here must match a GetParameterName call in the VALUES list below. The
            // VALUES order, not this array's order, decides which column receives which value.
            // Most values first pass through DataHelper conversion helpers, which decide which
            // inputs are written as NULL. ExportType is stored as the enum member's name string,
            // while Status and ExportResultOption are stored as their integer values.
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("RowSendingId", DataHelper.NullableInt2Null(record.RowSendingId)),
                DataHelper.GetParameter("SetupId", record.SetupId),
                DataHelper.GetParameter("ExportType", record.ExportType.ToString()),
                DataHelper.GetParameter("Status", (int)record.Status),
                DataHelper.GetParameter("ExternalErrorCode", DataHelper.NullableInt2Null(record.ExternalErrorCode)),
                DataHelper.GetParameter("ExternalErrorMessage", DataHelper.EmptyString2Null(record.ExternalErrorMessage)),
                DataHelper.GetParameter("Created", record.Created),
                DataHelper.GetParameter("PositionId", record.PositionId),
                DataHelper.GetParameter("EmployeeWageNumber", record.EmployeeWageNumber),
                DataHelper.GetParameter("CompanyId", DataHelper.IntMin2inull(record.CompanyId)),
                DataHelper.GetParameter("DepartmentId", DataHelper.IntMin2inull(record.DepartmentId)),
                DataHelper.GetParameter("DepartmentAlfaId", record.DepartmentAlfaId),
                DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null(record.StartDate)),
                DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(record.EndDate)),
                DataHelper.GetParameter("WageType", record.WageType),
                DataHelper.GetParameter("CategoryType", DataHelper.IntMin2inull(record.CategoryType)),
                DataHelper.GetParameter("ResultInHours", DataHelper.DoubleMinToDBNull(record.ResultInHours)),
                DataHelper.GetParameter("ResultInDays", DataHelper.DoubleMinToDBNull(record.ResultInDays)),
                DataHelper.GetParameter("CalendarDays", DataHelper.IntMin2inull(record.CalendarDays)),
                DataHelper.GetParameter("Percentage", DataHelper.DoubleMinToDBNull(record.Percentage)),
                DataHelper.GetParameter("JobCategoryId", DataHelper.IntMin2inull(record.JobCategoryId)),
                DataHelper.GetParameter("EmployeePersonNumber", DataHelper.LongMin2null(record.EmployeePersonNumber)),
                DataHelper.GetParameter("ExportResultOption", (int)record.ExportResultOption),
                DataHelper.GetParameter("TransactionId", DataHelper.LongMin2null(record.TransactionId)),
                DataHelper.GetParameter("AbsenceCode", DataHelper.IntMin2inull(record.AbsenceCode)),
                DataHelper.GetParameter("ExternalEmployeeId", DataHelper.LongMin2null(record.ExternalEmployeeId)),
                DataHelper.GetParameter("Mschema", DataHelper.IntMin2inull(record.Mschema)),
                DataHelper.GetParameter("DateOfBirth", DataHelper.EmptyNullableDateTime2DbNull(record.DateOfBirth)),
                DataHelper.GetParameter("ExternalPositionId", DataHelper.EmptyString2Null(record.ExternalPositionId)),
                DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(record.CorrelationId))
            };


            // Columns and placeholders pair up by position: thirty of each. export_row_id is
            // absent from the list, so the database supplies it. Adding a field needs a parameter
            // above, a column here and a placeholder in the same position in VALUES.
            string query = @$"INSERT INTO {AbsenceTableName} (
            export_row_sending_id, export_setup_id, export_type, status, external_error_code, external_error_message, created, position_id, employee_wage_number,
            company_id, department_id, department_alfa_id, start_date, end_Date, wage_type, category_type, result_in_hours, result_in_days, calendar_days,
            percentage, job_category_id, employee_person_number, export_result_option, transaction_id, absence_code, external_employee_id, mschema,
            date_of_birth, external_position_id, correlation_id)
            VALUES({DataHelper.GetParameterName("RowSendingId")}, {DataHelper.GetParameterName("SetupId")}, {DataHelper.GetParameterName("ExportType")}, {DataHelper.GetParameterName("Status")}, {DataHelper.GetParameterName("ExternalErrorCode")}, {DataHelper.GetParameterName("ExternalErrorMessage")}, {DataHelper.GetParameterName("Created")}, {DataHelper.GetParameterName("PositionId")}, {DataHelper.GetParameterName("EmployeeWageNumber")},
            {DataHelper.GetParameterName("CompanyId")}, {DataHelper.GetParameterName("DepartmentId")}, {DataHelper.GetParameterName("DepartmentAlfaId")}, {DataHelper.GetParameterName("StartDate")}, {DataHelper.GetParameterName("EndDate")}, {DataHelper.GetParameterName("WageType")}, {DataHelper.GetParameterName("CategoryType")}, {DataHelper.GetParameterName("ResultInHours")}, {DataHelper.GetParameterName("ResultInDays")}, {DataHelper.GetParameterName("CalendarDays")},
            {DataHelper.GetParameterName("Percentage")}, {DataHelper.GetParameterName("JobCategoryId")}, {DataHelper.GetParameterName("EmployeePersonNumber")}, {DataHelper.GetParameterName("ExportResultOption")}, {DataHelper.GetParameterName("TransactionId")}, {DataHelper.GetParameterName("AbsenceCode")}, {DataHelper.GetParameterName("ExternalEmployeeId")}, {DataHelper.GetParameterName("Mschema")},
            {DataHelper.GetParameterName("DateOfBirth")}, {DataHelper.GetParameterName("ExternalPositionId")}, {DataHelper.GetParameterName("CorrelationId")})
            ";


            // A null transaction selects the overload without one. Otherwise the insert runs
            // inside the caller's transaction, and that transaction decides whether the row is
            // kept.
            if (transaction == null)
                dataHelperObject.ExecuteNonQuery(CommandType.Text, query, parameters);
            else
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Adds a various (non-absence) record to the export table.
        /// </summary>
        /// <param name="record">The various export record to add.</param>
        /// <param name="transaction">The transaction helper to use for the operation.</param>
        /// <exception cref="DatabaseException">Thrown if a database error occurs.</exception>
        public void AddVariousExportRecordToExportTable(ApiExportVariousRecord record, ITransactionHelper transaction)
        {
            // Follows the same steps as the absence insert, but targets the various table and its
            // wider column set.
            Log.TraceEntry(record, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            // The first twelve parameters are the same as in the absence insert. From the
            // various-specific block on, the record's Date property is bound as "Date" and lands
            // in the result_date column.
            IDataParameter[] parameters = new IDataParameter[]
            {
                    DataHelper.GetParameter("RowSendingId", DataHelper.NullableInt2Null(record.RowSendingId)),
                    DataHelper.GetParameter("SetupId", record.SetupId),
                    DataHelper.GetParameter("ExportType", record.ExportType.ToString()),
                    DataHelper.GetParameter("Status", (int)record.Status),
                    DataHelper.GetParameter("ExternalErrorCode", DataHelper.NullableInt2Null(record.ExternalErrorCode)),
                    DataHelper.GetParameter("ExternalErrorMessage", DataHelper.EmptyString2Null(record.ExternalErrorMessage)),
                    DataHelper.GetParameter("Created", record.Created),
                    DataHelper.GetParameter("PositionId", record.PositionId),
                    DataHelper.GetParameter("EmployeeWageNumber", record.EmployeeWageNumber),
                    DataHelper.GetParameter("CompanyId", DataHelper.IntMin2inull(record.CompanyId)),
                    DataHelper.GetParameter("DepartmentId", DataHelper.IntMin2inull(record.DepartmentId)),
                    DataHelper.GetParameter("DepartmentAlfaId", record.DepartmentAlfaId),
                    // Various Params
                    DataHelper.GetParameter("Date", record.Date),
                    DataHelper.GetParameter("StartDatePeriod", DataHelper.EmptyDateTime2Null(record.StartDatePeriod)),
                    DataHelper.GetParameter("EndDatePeriod", DataHelper.EmptyDateTime2Null(record.EndDatePeriod)),
                    DataHelper.GetParameter("WageType", record.WageType),
                    DataHelper.GetParameter("Result", DataHelper.DoubleMinToDBNull(record.Result)),
                    DataHelper.GetParameter("JobNr", DataHelper.LongMin2null(record.JobNr)),
                    DataHelper.GetParameter("PField1", record.PField1),
                    DataHelper.GetParameter("PField2", record.PField2),
                    DataHelper.GetParameter("PField3", record.PField3),
                    DataHelper.GetParameter("PField4", record.PField4),
                    DataHelper.GetParameter("PField5", record.PField5),
                    DataHelper.GetParameter("CostCenterLevel1", record.CostCenterLevel1),
                    DataHelper.GetParameter("CostCenterLevel2", record.CostCenterLevel2),
                    DataHelper.GetParameter("CostCenterLevel3", record.CostCenterLevel3),
                    DataHelper.GetParameter("CostCenterLevel4", record.CostCenterLevel4),
                    DataHelper.GetParameter("CostCenterLevel5", record.CostCenterLevel5),
                    DataHelper.GetParameter("ResultInDays", DataHelper.DoubleMinToDBNull(record.ResultInDays)),
                    DataHelper.GetParameter("JobCategoryId", DataHelper.IntMin2inull(record.JobCategoryId)),
                    DataHelper.GetParameter("EmployeePersonNumber", DataHelper.LongMin2null(record.EmployeePersonNumber)),
                    DataHelper.GetParameter("ExportResultOption", record.ExportResultOption),
                    DataHelper.GetParameter("InvoiceText", record.InvoiceText),
                    DataHelper.GetParameter("TransactionId", DataHelper.LongMin2null(record.TransactionId)),
                    DataHelper.GetParameter("NumberOfItemsProduced", DataHelper.DoubleMinToDBNull(record.NumberOfItemsProduced)),
                    DataHelper.GetParameter("NumberOfDefectsProduced", DataHelper.DoubleMinToDBNull(record.NumberOfDefectsProduced)),
                    DataHelper.GetParameter("ExternalEmployeeId", DataHelper.LongMin2null(record.ExternalEmployeeId)),
                    DataHelper.GetParameter("WeekNr", DataHelper.EmptyString2Null(record.WeekNr)),
                    DataHelper.GetParameter("JobStatus", DataHelper.EmptyString2Null(record.JobStatus)),
                    DataHelper.GetParameter("DateOfBirth", DataHelper.EmptyNullableDateTime2DbNull(record.DateOfBirth)),
                    DataHelper.GetParameter("CountryCode", DataHelper.EmptyString2Null(record.CountryCode)),
                    DataHelper.GetParameter("ExternalPositionId", DataHelper.EmptyString2Null(record.ExternalPositionId)),
                    DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(record.CorrelationId))
            };

            // Forty-three columns pair with forty-three placeholders by position. The column names
            // differ from the parameter names in places (result_date for Date, pfield1 for
            // PField1, cost_center_level_1 for CostCenterLevel1), so keep both lists aligned when
            // editing.
            string variousQuery = @$"INSERT INTO {VariousTableName} (
            export_row_sending_id, export_setup_id, export_type, status, external_error_code, external_error_message, created, position_id,
            employee_wage_number, company_id, department_id,
            department_alfa_id, result_date, start_date_period, end_date_period, wage_type, result, job_nr, pfield1, pfield2, pfield3, pfield4, pfield5,
            cost_center_level_1, cost_center_level_2, cost_center_level_3, cost_center_level_4, cost_center_level_5, result_in_days, job_category_id,
            employee_person_number, export_result_option, invoice_text, transaction_id, number_of_items_produced, number_of_defects_produced,
            external_employee_id, week_nr, job_status, date_of_birth, country_code, external_position_id, correlation_id)
            VALUES ({DataHelper.GetParameterName("RowSendingId")}, {DataHelper.GetParameterName("SetupId")}, {DataHelper.GetParameterName("ExportType")}, {DataHelper.GetParameterName("Status")}, {DataHelper.GetParameterName("ExternalErrorCode")}, {DataHelper.GetParameterName("ExternalErrorMessage")}, {DataHelper.GetParameterName("Created")}, {DataHelper.GetParameterName("PositionId")},
                {DataHelper.GetParameterName("EmployeeWageNumber")}, {DataHelper.GetParameterName("CompanyId")}, {DataHelper.GetParameterName("DepartmentId")},
                {DataHelper.GetParameterName("DepartmentAlfaId")}, {DataHelper.GetParameterName("Date")}, {DataHelper.GetParameterName("StartDatePeriod")}, {DataHelper.GetParameterName("EndDatePeriod")}, {DataHelper.GetParameterName("WageType")}, {DataHelper.GetParameterName("Result")}, {DataHelper.GetParameterName("JobNr")}, {DataHelper.GetParameterName("PField1")}, {DataHelper.GetParameterName("PField2")}, {DataHelper.GetParameterName("PField3")}, {DataHelper.GetParameterName("PField4")}, {DataHelper.GetParameterName("PField5")},
                {DataHelper.GetParameterName("CostCenterLevel1")}, {DataHelper.GetParameterName("CostCenterLevel2")}, {DataHelper.GetParameterName("CostCenterLevel3")}, {DataHelper.GetParameterName("CostCenterLevel4")}, {DataHelper.GetParameterName("CostCenterLevel5")}, {DataHelper.GetParameterName("ResultInDays")}, {DataHelper.GetParameterName("JobCategoryId")},
                {DataHelper.GetParameterName("EmployeePersonNumber")}, {DataHelper.GetParameterName("ExportResultOption")}, {DataHelper.GetParameterName("InvoiceText")}, {DataHelper.GetParameterName("TransactionId")}, {DataHelper.GetParameterName("NumberOfItemsProduced")}, {DataHelper.GetParameterName("NumberOfDefectsProduced")},
                {DataHelper.GetParameterName("ExternalEmployeeId")}, {DataHelper.GetParameterName("WeekNr")}, {DataHelper.GetParameterName("JobStatus")}, {DataHelper.GetParameterName("DateOfBirth")}, {DataHelper.GetParameterName("CountryCode")}, {DataHelper.GetParameterName("ExternalPositionId")}, {DataHelper.GetParameterName("CorrelationId")})
        ";

            // Same transaction choice as the absence insert: null runs standalone, otherwise the
            // insert joins the caller's transaction.
            if (transaction == null)
                dataHelperObject.ExecuteNonQuery(CommandType.Text, variousQuery, parameters);
            else
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, variousQuery, parameters);

            Log.TraceExit();
        }


        /// <summary>
        /// Lists users for email notifications.
        /// </summary>
        /// <param name="transaction">The transaction helper to use for the operation.</param>
        /// <returns>A list of BrukerEmailInfoCargo objects containing brukerId and email address.</returns>
        /// <exception cref="DatabaseException">Thrown if a database error occurs.</exception>
        public List<BrukerEmailInfoCargo> ListBrukersForEmailNotifications(ITransactionHelper transaction)
        {
            // Returns one entry per row the join yields. Each entry holds the user id, the email
            // address and a language code.
            Log.TraceEntry(transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // Declared outside the try so the finally block can close it even when ExecuteReader
            // is what threw.
            IDataReader reader = null;
            var returnList = new List<BrukerEmailInfoCargo>();

            // Inner-joining passordinfo keeps only users whose Sperret flag is NULL or not 1, and
            // only those with an email address. The language comes from the first non-null of the
            // user's own setting, the application setup's spraakkode, and finally the bound
            // English fallback code.
            string query = @$"
        SELECT b.bruker_id, b.epostadresse, COALESCE(us.language_code, ao.spraakkode, {DataHelper.GetParameterName("LOCATIONCODE_English")}) FROM bruker b
        INNER JOIN passordinfo pi ON b.bruker_id = pi.bruker_id AND (pi.Sperret IS NULL OR pi.Sperret <> 1) AND b.epostadresse IS NOT NULL
        LEFT JOIN user_settings us ON us.manager_id = b.bruker_id
        LEFT JOIN ApplikasjonOppsett ao ON ao.OppsettId = b.ApplikasjonsOppsettId
        ";

            try
            {
                // The fallback language is bound as a parameter rather than written into the SQL.
                // Its name has to match the GetParameterName call inside COALESCE.
                var parameters = new List<IDataParameter>() { DataHelper.GetParameter("LOCATIONCODE_English", "en-gb") };
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, query, parameters.ToArray()) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                // Columns are read by position (0 user id, 1 email, 2 language), matching the
                // SELECT order. Reordering the SELECT silently swaps fields. NULLs become empty
                // strings, so no entry carries a null field.
                while (reader.Read())
                {
                    string bruker = DataHelper.Null2EmptyString(reader[0]);
                    string email = DataHelper.Null2EmptyString(reader[1]);
                    string spraakkodeEllerAppOppsett = DataHelper.Null2EmptyString(reader[2]);
                    returnList.Add(new BrukerEmailInfoCargo(bruker, email, spraakkodeEllerAppOppsett));
                }

                // Tracing happens before the return, inside the try. On failure, the catch logs
                // through TraceCatch instead.
                Log.TraceExit(returnList);
                return returnList;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // The bare throw rethrows the original exception with its stack trace intact after
                // it has been logged.
                throw;
            }
            finally
            {
                // Runs on success and on failure. The null check covers the case where
                // ExecuteReader threw before reader was assigned.
                if (reader != null)
                    reader.Close();
            }
        }


        /// <summary>
        /// Lists all absence export records from the API export table matching optional statuses and/or RowSendingId.
        /// </summary>
        /// <param name="statuses">Optional list of ExportToApiRowStatusEnum values to filter by. If null/empty, no status filter is applied.</param>
        /// <param name="rowSendingId">Optional RowSendingId to filter by. If null, no RowSendingId filter is applied.</param>
        /// <param name="transaction">The transaction helper to use for the operation.</param>
        /// <returns>A list of absence export records matching the filters.</returns>
        /// <exception cref="DatabaseException">Thrown if a database error occurs.</exception>
        public List<ApiExportAbsenceRecord> ListApiAbsenceExportDataWithStatusesOrId(List<ExportToApiRowStatusEnum> statuses, int? rowSendingId, ITransactionHelper transaction)
        {
            // Reads the whole absence table, optionally narrowed by status and by sending id. Both
            // filters combine with AND.
            Log.TraceEntry(statuses, rowSendingId, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // WHERE 1=1 lets each optional filter be appended as " AND ..." without tracking
            // whether it is the first condition. With no filters, every row of the table is
            // returned.
            string query = @$"SELECT * FROM {AbsenceTableName} WHERE 1=1";

            try
            {
                string queryToUse = query;
                var parameters = new List<IDataParameter>();

                // IsNullOrEmpty treats a null list and an empty list alike, so either one means no
                // status filter at all.
                if (!statuses.IsNullOrEmpty())
                {
                    // The helper fills the {0} placeholder with one entry per status and returns
                    // both the expanded SQL and a matching parameter list.
                    var inClauseAndParams = SQLHelper.ExpandInClauseAndParameterList("status IN ({0})", statuses);
                    queryToUse += $" AND ({inClauseAndParams.Query})";
                    // Replaces the parameter list instead of adding to it. This is why the status
                    // block must come before the sending-id block: in the other order, the
                    // sending-id parameter would be thrown away.
                    parameters = inClauseAndParams.Parameters;
                }

                if (rowSendingId.HasValue)
                {
                    // For example, statuses [A, B] and rowSendingId 7 give "... WHERE 1=1 AND
                    // (status IN (...two placeholders...)) AND export_row_sending_id =
                    // <rowSendingId>", with three bound parameters.
                    queryToUse += $" AND export_row_sending_id = {DataHelper.GetParameterName("rowSendingId")}";
                    parameters.Add(DataHelper.GetParameter("rowSendingId", rowSendingId.Value));
                }

                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, queryToUse, parameters.ToArray()) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, queryToUse, parameters.ToArray());

                // The wrapper is built once over the live reader. Its properties read whichever
                // row the last reader.Read() moved to, so it must not be used before the first
                // Read.
                var recordReader = new ApiExportAbsenceRecordReader(reader);
                var returnList = new List<ApiExportAbsenceRecord>();

                while (reader.Read())
                {
                    // Turns the current row into a record. This call must come after Read has
                    // returned true for that row.
                    var absenceRecord = CreateAbsenceRecordFromDataReader(recordReader);
                    returnList.Add(absenceRecord);
                }

                Log.TraceExit(returnList);
                return returnList;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                // Closes the reader whether the loop finished or threw. The null check handles a
                // failure inside ExecuteReader.
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Used wherever the caller holds an ExportTypeEnum, so UpdateRowSendingId and
        /// UpdateRowStatus both go through it. A new export type has to be mapped here before those
        /// updates will accept it.
        /// </summary>
        private string GetApiExportTableNameByExportType(ExportTypeEnum exportType)
        {
            // Absence goes to the absence table. L, P and C share the
            // various table. Any other export type throws ArgumentException before any SQL runs.
            return exportType switch
            {
                ExportTypeEnum.F => AbsenceTableName,
                ExportTypeEnum.L or ExportTypeEnum.P or ExportTypeEnum.C => VariousTableName,
                _ => throw new ArgumentException($"Invalid export type - can not export to api for export type {exportType}"),
            };
        }

        // This method exists to be used when the enum is from the database. Otherwise use the one based on enum type 
        private string GetApiExportTableNameByBoolIsAbsenceData(bool isAbsenceData)
        {
            // false always means the various table, whichever non-absence export type the caller
            // had in mind.
            return isAbsenceData ? AbsenceTableName : VariousTableName;
        }

        /// <summary>
        /// Marks absence rows as accepted by sending id and returns the number of rows the UPDATE
        /// touched.
        /// </summary>
        public int SetAbsenceExportsInListToAcceptedStatus(List<int> rowSendingIds, ITransactionHelper transaction)
        {
            return SetApiExportTableStatusToAcceptedForIdsInList(rowSendingIds, AbsenceTableName, transaction);
        }

        /// <summary>
        /// Marks various rows as accepted by sending id and returns the number of rows the UPDATE
        /// touched.
        /// </summary>
        public int SetVariousExportsInListToAcceptedStatus(List<int> rowSendingIds, ITransactionHelper transaction)
        {
            return SetApiExportTableStatusToAcceptedForIdsInList(rowSendingIds, VariousTableName, transaction);
        }

        private int SetApiExportTableStatusToAcceptedForIdsInList(List<int> rowSendingIds, string tableName, ITransactionHelper transaction)
        {
            // Shared by the two accept wrappers, which differ only in the table name they pass.
            Log.TraceEntry(rowSendingIds, tableName, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            try
            {
                // The status is an enum constant, so its integer value is written straight into
                // the SQL text rather than bound.
                var acceptedStatus = (int)ExportToApiRowStatusEnum.AcceptedByExternalSystem;
                // No parameters are passed to ExecuteNonQuery below, so whatever ExpandInClause
                // puts in place of {0} is the id list itself, embedded in the SQL text.
                var inClause = SQLHelper.ExpandInClause("export_row_sending_id IN ({0})", rowSendingIds);
                var query = $"UPDATE {tableName} SET status = {acceptedStatus} WHERE ({inClause})";

                // The result counts rows, not ids. It can differ from rowSendingIds.Count when an
                // id matches no row or matches several rows.
                int retval = transaction == null ? dataHelperObject.ExecuteNonQuery(CommandType.Text, query) : dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, query);

                Log.TraceExit(retval);
                return retval;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Marks absence rows as dismissed, matched by export_row_id rather than by sending id.
        /// </summary>
        public void DismissAbsenceExportRows(IEnumerable<int> rowIds, ITransactionHelper transaction)
        {
            DismissRowsForTable(rowIds, AbsenceTableName, transaction);
        }

        /// <summary>
        /// Marks various rows as dismissed, matched by export_row_id rather than by sending id.
        /// </summary>
        public void DismissVariousExportRows(IEnumerable<int> rowIds, ITransactionHelper transaction)
        {
            DismissRowsForTable(rowIds, VariousTableName, transaction);
        }

        private void DismissRowsForTable(IEnumerable<int> rowIds, string tableName, ITransactionHelper transaction)
        {
            // Shared by both dismiss wrappers. Unlike the accept path, the affected-row count goes
            // only to the trace log and is not returned.
            Log.TraceEntry(rowIds, tableName, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            try
            {
                var dismissedStatus = (int)ExportToApiRowStatusEnum.DismissedByUser;

                // Matching uses the per-row id, so each listed row is dismissed on its own,
                // whatever sending id it carries.
                var rowInClause = SQLHelper.ExpandInClause("export_row_id IN ({0})", rowIds);
                var rowStatusUpdateQuery = $"UPDATE {tableName} SET status = {dismissedStatus} WHERE ({rowInClause})";

                // Same literal-in-SQL approach as the accept update: the ids and the status value
                // are embedded in the text, and no parameters are bound.
                int retval = transaction == null ? dataHelperObject.ExecuteNonQuery(CommandType.Text, rowStatusUpdateQuery) : dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, rowStatusUpdateQuery);
                Log.TraceExit(retval);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Records an external rejection against the various table.
        /// </summary>
        public int SetApiVariousExportTableExternalCodeAndMessageForRecord(ApiExportRecordConfirmation record, ITransactionHelper transaction)
        {
            return SetApiExportTableExternalCodeAndMessageForRecord(record, VariousTableName, transaction);
        }

        /// <summary>
        /// Records an external rejection against the absence table.
        /// </summary>
        public int SetApiAbsenceExportTableExternalCodeAndMessageForRecord(ApiExportRecordConfirmation record, ITransactionHelper transaction)
        {
            return SetApiExportTableExternalCodeAndMessageForRecord(record, AbsenceTableName, transaction);
        }

        private int SetApiExportTableExternalCodeAndMessageForRecord(ApiExportRecordConfirmation record, string tableName, ITransactionHelper transaction)
        {
            // Sets the status to RejectedByExternalSystem and stores the external error code and
            // message. Every row carrying the record's sending id is updated the same way.
            Log.TraceEntry(record, tableName, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            try
            {
                // The status parameter gets the enum value itself, without an int cast, so its
                // conversion is left to DataHelper.GetParameter. An empty error message is turned
                // into NULL by EmptyString2Null.
                var parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("RejectedByExternalSystem", ExportToApiRowStatusEnum.RejectedByExternalSystem),
                    DataHelper.GetParameter("ErrorCode", record.ErrorCode),
                    DataHelper.GetParameter("ErrorMessage", DataHelper.EmptyString2Null(record.ErrorMessage)),
                    DataHelper.GetParameter("RowSendingId", record.RowSendingId)
                };

                // The WHERE clause uses export_row_sending_id, so the rejection applies to the
                // whole sending batch that shares that id, not to a single row.
                string query = $"UPDATE {tableName} SET status = {DataHelper.GetParameterName("RejectedByExternalSystem")}, external_error_code = {DataHelper.GetParameterName("ErrorCode")}, external_error_message = {DataHelper.GetParameterName("ErrorMessage")} WHERE export_row_sending_id = {DataHelper.GetParameterName("RowSendingId")}";

                // Returns the number of rows updated. Zero means no row had that sending id.
                int retval = transaction == null ? dataHelperObject.ExecuteNonQuery(CommandType.Text, query, parameters.ToArray()) : dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit(retval);
                return retval;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Lists all various export records from the API export table matching optional statuses and/or RowSendingId.
        /// </summary>
        /// <param name="statuses">Optional list of ExportToApiRowStatusEnum values to filter by. If null/empty, no status filter is applied.</param>
        /// <param name="rowSendingId">Optional RowSendingId to filter by. If null, no RowSendingId filter is applied.</param>
        /// <param name="transaction">The transaction helper to use for the operation.</param>
        /// <returns>A list of various export records matching the filters.</returns>
        /// <exception cref="DatabaseException">Thrown if a database error occurs.</exception>
        public List<ApiExportVariousRecord> ListApiVariousExportDataWithStatusesOrId(List<ExportToApiRowStatusEnum> statuses, int? rowSendingId, ITransactionHelper transaction)
        {
            // Mirrors ListApiAbsenceExportDataWithStatusesOrId against the various table, with the
            // same filter rules and the same order constraint between the status and sending-id
            // blocks.
            Log.TraceEntry(statuses, rowSendingId, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // WHERE 1=1 again lets the optional filters each begin with " AND ".
            string query = @$"SELECT * FROM {VariousTableName} WHERE 1=1";

            try
            {
                string queryToUse = query;
                var parameters = new List<IDataParameter>();

                if (!statuses.IsNullOrEmpty())
                {
                    var inClauseAndParams = SQLHelper.ExpandInClauseAndParameterList("status IN ({0})", statuses);
                    queryToUse += $" AND ({inClauseAndParams.Query})";
                    // Replaces the list, so the sending-id parameter has to be added after this
                    // point, as it is below.
                    parameters = inClauseAndParams.Parameters;
                }

                if (rowSendingId.HasValue)
                {
                    queryToUse += $" AND export_row_sending_id = {DataHelper.GetParameterName("rowSendingId")}";
                    parameters.Add(DataHelper.GetParameter("rowSendingId", rowSendingId.Value));
                }

                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, queryToUse, parameters.ToArray()) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, queryToUse, parameters.ToArray());

                // Bound to the live reader. It reads the current row after each Read.
                var recordReader = new ApiExportVariousRecordReader(reader);
                var returnList = new List<ApiExportVariousRecord>();

                while (reader.Read())
                {
                    // Like the absence path, this only works when Read has just returned true.
                    var variousRecord = CreateVariousRecordFromDataReader(recordReader);
                    returnList.Add(variousRecord);
                }

                Log.TraceExit(returnList);
                return returnList;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }


        /// <summary>
        /// Reads rows of one table with a given setup id and status. isAbsenceData picks both the
        /// table and the record type the rows are turned into.
        /// </summary>
        public List<IApiExportRecord> ListExportRecordsByStatusAndSetupId(int exportSetupId, bool isAbsenceData, ExportToApiRowStatusEnum status, ITransactionHelper transaction)
        {
            Log.TraceEntry(exportSetupId, isAbsenceData, status, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The interpolation builds the whole text; string.Format receives no arguments. Table
            // and parameter names contain no braces, so the text passes through unchanged.
            string query = string.Format($"SELECT * FROM {GetApiExportTableNameByBoolIsAbsenceData(isAbsenceData)} WHERE export_setup_id = {DataHelper.GetParameterName("exportSetupId")} AND status = {DataHelper.GetParameterName("status")}");
            var returnList = new List<IApiExportRecord>();

            try
            {
                var parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("exportSetupId", exportSetupId),
                    DataHelper.GetParameter("status", (int)status)
                };

                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, query, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // The same flag chose the table above. Using it again here keeps the reader
                // wrapper matched to the table's columns, which it would not be if the two choices
                // diverged.
                if (isAbsenceData)
                {
                    var recordReader = new ApiExportAbsenceRecordReader(reader);
                    while (reader.Read())
                    {
                        returnList.Add(CreateAbsenceRecordFromDataReader(recordReader));
                    }
                }
                else
                {
                    var recordReader = new ApiExportVariousRecordReader(reader);
                    while (reader.Read())
                    {
                        returnList.Add(CreateVariousRecordFromDataReader(recordReader));
                    }
                }
            }
            finally
            {
                // There is no catch here, so failures propagate without a TraceCatch entry. The
                // finally block still closes the reader.
                if (reader != null)
                    reader.Close();
            }
            // Tracing and the return sit after the try/finally. They run only when no exception
            // occurred.
            Log.TraceExit(returnList);
            return returnList;

        }

        /// <summary>
        /// Reads rows of one table that have the given status and whose export_row_id is in
        /// rowIdList. The table and the record type follow isAbsenceData.
        /// </summary>
        public List<IApiExportRecord> ListExportRecordsByExportSetupIdStatusAndRowId(bool isAbsenceData, int exportSetupId, ExportToApiRowStatusEnum status, IEnumerable<int> rowIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(isAbsenceData, exportSetupId, status, rowIdList, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<IApiExportRecord> returnList = new List<IApiExportRecord>();
            // Only the status is bound as a parameter. The row ids are embedded in the text by
            // ExpandInClause just below.
            string query = string.Format($"SELECT * FROM {GetApiExportTableNameByBoolIsAbsenceData(isAbsenceData)} WHERE status = {DataHelper.GetParameterName("status")}");
            // Inside an interpolated string, {{0}} yields the literal "{0}". That placeholder is
            // what ExpandInClause fills, giving "export_row_id in (...)".
            string inClause = $"export_row_id in ({{0}})";
            // The expanded IN clause is wrapped in parentheses and joined with " and ", so the
            // query reads "... WHERE status = <status> and (export_row_id in (...))".
            string queryPartWithInClause = " and (" + SQLHelper.ExpandInClause(inClause, rowIdList) + ")";
            query += queryPartWithInClause;
            try
            {
                var parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("status", (int)status)
                };

                // Only the status parameter is passed; the row ids are already part of the query
                // text.
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, query, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // Picks the reader wrapper that matches the table chosen from the same flag.
                if (isAbsenceData)
                {
                    var recordReader = new ApiExportAbsenceRecordReader(reader);
                    while (reader.Read())
                    {
                        returnList.Add(CreateAbsenceRecordFromDataReader(recordReader));
                    }
                }
                else
                {
                    var recordReader = new ApiExportVariousRecordReader(reader);
                    while (reader.Read())
                    {
                        returnList.Add(CreateVariousRecordFromDataReader(recordReader));
                    }
                }
            }
            finally
            {
                // No catch: errors propagate as thrown. The reader is still closed here.
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnList);
            return returnList;
        }


        /// <summary>
        /// Fetches both counters and locks the table at the same time
        /// </summary>
        public ApiExportRowCounter GetExportToApiRowSendingIdCounters(ITransactionHelper transaction)
        {
            // Returns every row of the counter table as (export type, counter) pairs wrapped in an
            // ApiExportRowCounter.
            Log.TraceEntry(transaction);
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            ApiExportRowCounter returnValue;
            var returnList = new List<(ExportTypeEnum, int)>();
            // On SQL Server, TABLOCKX takes an exclusive lock on the whole counter table. Inside a
            // transaction it is held until that transaction ends, so readers and writers of the
            // counters wait behind it. Called without a transaction, the lock lasts only for this
            // statement, so it cannot guard a later save.
            string query = "SELECT * FROM api_export_row_counters WITH (TABLOCKX)";

            try
            {
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, query) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, query);

                // Reads the export type and counter of the current row after each Read.
                var counterReader = new ApiExportRowCounterReader(reader);

                while (reader.Read())
                {
                    // One tuple per counter row. The order is whatever the unordered SELECT
                    // returns.
                    returnList.Add((counterReader.ExportType, counterReader.Counter));
                }

                // Built only after the reader has been fully drained. If the read fails,
                // returnValue stays unassigned and the exception propagates.
                returnValue = new ApiExportRowCounter(returnList);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnValue);
            return returnValue;

        }

        public void SaveExportToApiRowSendingIdCounter(ExportTypeEnum exportType, int counter, ITransactionHelper transaction)
        {
            // Writes back one export type's counter. To keep the exclusive lock from
            // GetExportToApiRowSendingIdCounters across the read-increment-write sequence, pass
            // the same transaction to both calls.
            Log.TraceEntry(exportType, counter, transaction);
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();

            var dataParameters = new IDataParameter[]
            {
                DataHelper.GetParameter("counter", counter),
                DataHelper.GetParameter("exportType", exportType.ToString())
            };

            // Rows are matched by the export type's name string, the same ToString form used when
            // storing export_type elsewhere. If no row has that type, the UPDATE changes nothing,
            // and the unchecked result means no error is raised.
            string query = "UPDATE api_export_row_counters set counter = " + DataHelper.GetParameterName("counter") + " where export_type = " + DataHelper.GetParameterName("exportType");

            if (transaction == null)
                dataHelperObject.ExecuteNonQuery(CommandType.Text, query, dataParameters);
            else
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, query, dataParameters);

            Log.TraceExit();
        }

        public void UpdateRowSendingId(ExportTypeEnum exportType, int rowId, int rowSendingId, ITransactionHelper transaction)
        {
            // Assigns a sending id to one row, found by export_row_id.
            Log.TraceEntry(exportType, rowId, rowSendingId, transaction);
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            // The table comes from the export type. For a type other than F, L, P or C,
            // GetApiExportTableNameByExportType throws ArgumentException before any SQL runs.
            string query = string.Format($"UPDATE {GetApiExportTableNameByExportType(exportType)} SET export_row_sending_id = {DataHelper.GetParameterName("rowSendingId")} WHERE export_row_id = {DataHelper.GetParameterName("rowId")}");

            var parameters = new IDataParameter[]
            {
                    DataHelper.GetParameter("rowSendingId", rowSendingId),
                    DataHelper.GetParameter("rowId", rowId)
            };

            if (transaction == null)
                dataHelperObject.ExecuteNonQuery(CommandType.Text, query, parameters);
            else
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Updates the export setting for the row to the specified status. 
        /// If the new status is <c>ExportToApiRowStatusEnum.New</c>, old error codes and messages will be cleared.
        /// </summary>
        /// <param name="record">
        /// The export record for the row to update, which can be <c>ApiExportAbsenceRecord</c> or <c>ApiExportVariousRecord</c>.
        /// </param>
        /// <param name="status">
        /// The new status to set for the specified row. If the status is <c>ExportToApiRowStatusEnum.New</c>, 
        /// error codes and messages will be cleared.
        /// </param>
        /// <param name="transaction">
        /// The transaction helper to use for the operation.
        /// </param>
        /// <exception cref="DatabaseException">
        /// Thrown if a database error occurs.
        /// </exception>
        public void UpdateRowStatus(IApiExportRecord record, ExportToApiRowStatusEnum status, ITransactionHelper transaction)
        {
            // The table is chosen from record.ExportType, so the record's own type decides which
            // table is updated. Only the row with record.RowId changes.
            Log.TraceEntry(record, status, transaction);

            // For status New, the SET list also clears the error columns: "UPDATE <table> SET
            // status = <status> , external_error_code = NULL, external_error_message = NULL WHERE
            // export_row_id = <RowId>". For any other status, only status changes and any stored
            // error stays.
            string query = string.Format($"UPDATE {GetApiExportTableNameByExportType(record.ExportType)} SET status = {DataHelper.GetParameterName("status")} {(status == ExportToApiRowStatusEnum.New ? ", external_error_code = NULL, external_error_message = NULL" : "")} WHERE export_row_id = {DataHelper.GetParameterName("RowId")}");
            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                    DataHelper.GetParameter("status", (int)status),
                    DataHelper.GetParameter("RowId", record.RowId)
            };

            // Same null-transaction choice as the other writes.
            if (transaction == null)
                dataHelperObject.ExecuteNonQuery(CommandType.Text, query, parameters);
            else
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Builds the shared query text for the rejected-rows overview and appends its parameters
        /// to the caller's list. The caller must already have added "userId0", which the
        /// position_assignments_calc call in the query refers to.
        /// </summary>
        private string GetQueryForListAllFailedTransactionsAndAddParameters(bool fetchingBaseCargoDict, ref List<IDataParameter> parameters, ApiExportDataFilter filter)
        {
            // Bound here once; the WHERE clause below refers to it.
            parameters.Add(DataHelper.GetParameter("RejectedByExternalSystem", ExportToApiRowStatusEnum.RejectedByExternalSystem));

            // The short column set that the mini reader in
            // ListAllFailedTransactionsForManagerAsBaseCargoDicts expects.
            string selectColumns = "export_row_id, export_setup_id, export_type, av_union.position_id";
            // The full column set for the overview reader. Department name comes from avdeling,
            // the full name is last name, a space, then first name, and the date columns come from
            // the union, where a row's missing kind is NULL.
            string selectColumnsForFullCargo = "export_row_id, external_error_code, external_error_message, created, wage_type,\r\n                export_row_sending_id, result_in_hours, result_in_days, status, e.external_employee_id, av_union.external_position_id,\r\n                a.avdeling_navn AS department_name, CONCAT(CONCAT(e.last_name, ' '), e.first_name) AS full_name,\r\n                export_type, start_date, end_date, result_date, export_setup_id, av_union.position_id";

            // true gives the short column set and no ORDER BY; false gives the full column set
            // with ordering.
            string selectCount = fetchingBaseCargoDict ? selectColumns : selectColumnsForFullCargo;
            string mainSelectQuery = ListApiExportDataMainSelectQuery();
            // The search and date builders each append their own parameters to the list, so every
            // name they produce must be distinct from those already in it.
            string searchQueryPart = ListAllFailedTransactionsSearchPart(filter, ref parameters);
            string dateQueryPart = ListAllFailedTransactionsDatePart(filter, ref parameters);
            // The base-dict query gets no ORDER BY. This suits it because it is never paged,
            // whereas OFFSET/FETCH on SQL Server requires an ORDER BY.
            string orderByQueryPart = fetchingBaseCargoDict ? "" : ListAllFailedTransactionsOrderByPart(filter, ref parameters);

            // The union of both export tables is joined to position, department, employee and the
            // user's position assignments. These are inner joins, so a row without a matching
            // position, department, employee or assignment for this user drops out. Only
            // non-deleted positions and rejected rows remain, and the search, date and ordering
            // fragments follow the WHERE.
            string query = $@"
            SELECT {selectCount}
            FROM ({mainSelectQuery}) av_union
            JOIN employee_position ep on ep.position_id = av_union.position_id
            JOIN avdeling a ON ep.department_id = a.avdeling_nr
            JOIN employee e ON e.employee_id = ep.employee_id
            JOIN position_assignments_calc({DataHelper.GetParameterName("userId0")}) pac ON pac.position_id = ep.position_id
            WHERE status = {DataHelper.GetParameterName("RejectedByExternalSystem")} AND ep.deleted = 0
            {searchQueryPart} {dateQueryPart} {orderByQueryPart}";

            return query;
        }

        /// <summary>
        /// This method lists failed "transactions", paged by the filter
        /// </summary>
        public List<ApiExportDataOverviewCargo> ListAllFailedTransactionsForManager(ApiExportDataFilter filter, string username, ITransactionHelper transaction)
        {
            // Returns one page of rejected rows visible to the user, with search, date range,
            // ordering and paging taken from the filter.
            Log.TraceEntry(filter, username, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var returnList = new List<ApiExportDataOverviewCargo>();
            try
            {
                // userId0 has to be in the list before the query is built, since the shared
                // builder refers to it but does not add it.
                var parameters = new List<IDataParameter>(){
                        DataHelper.GetUserIdParam("userId0", username)
                    };


                // false selects the full column set and adds ORDER BY, which the paging clause
                // appended next depends on.
                var query = GetQueryForListAllFailedTransactionsAndAddParameters(false, ref parameters, filter);
                // Paging is appended last so that OFFSET/FETCH follows the ORDER BY clause.
                query = ListAllFailedTransactionsQueryWithRowsToTakeInfoAdded(query, filter);

                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, query, parameters.ToArray()) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                // Reads the full column set by name from the current row after each Read.
                var rowReader = new ApiExportRecordOverviewReader(reader);

                while (reader.Read())
                {
                    // ExternalEmployeeId and PositionId are turned into strings with ToString; the
                    // other fields are copied as the reader returns them.
                    returnList.Add(new ApiExportDataOverviewCargo()
                    {
                        RowId = rowReader.ExportRowId,
                        Created = rowReader.Created,
                        ErrorCode = rowReader.ExternalErrorCode,
                        ErrorMessage = rowReader.ExternalErrorMessage,
                        WageType = rowReader.WageType,
                        ResultInHours = rowReader.ResultInHours,
                        ResultInDays = rowReader.ResultInDays,
                        RowSendingId = rowReader.RowSendingId,
                        ExternalEmployeeId = rowReader.ExternalEmployeeId.ToString(),
                        ExternalPositionId = rowReader.ExternalPositionId,
                        EmployeeName = rowReader.FullName,
                        DepartmentName = rowReader.DepartmentName,
                        ExportType = rowReader.ExportType,
                        StartDate = rowReader.StartDate,
                        EndDate = rowReader.EndDate,
                        ResultDate = rowReader.ResultDate,
                        SetupId = rowReader.ExportSetupId,
                        PositionId = rowReader.PositionId.ToString()
                    });
                }
            }
            finally
            {
                // No catch here; the finally block only closes the reader.
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnList);
            return returnList;
        }


        public Dictionary<string, ApiExportDataOverviewCargoBase> ListAllFailedTransactionsForManagerAsBaseCargoDicts(ApiExportDataFilter filter, string username, ITransactionHelper transaction)
        {
            // Returns every rejected row visible to the user, unpaged and unordered, keyed by the
            // cargo's UniqueId.
            Log.TraceEntry(filter, username, transaction);

            IDataHelper dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var returnDict = new Dictionary<string, ApiExportDataOverviewCargoBase>();
            // The same user parameter as the paged overview; the shared builder needs it in place
            // before it is called.
            var parameters = new List<IDataParameter>(){
                        DataHelper.GetUserIdParam("userId0", username)
                    };

            // Built outside the try. An error while building the query leaves nothing to close and
            // propagates directly.
            var query = GetQueryForListAllFailedTransactionsAndAddParameters(true, ref parameters, filter);

            try
            {
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, query, parameters.ToArray()) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                // Reads only the four short columns (row id, setup id, export type, position id).
                var rowReader = new ApiExportRecordMiniOverviewReader(reader);

                while (reader.Read())
                {
                    var cargo = new ApiExportDataOverviewCargoBase()
                    {
                        RowId = rowReader.ExportRowId,
                        SetupId = rowReader.ExportSetupId,
                        ExportType = rowReader.ExportType,
                        PositionId = rowReader.PositionId.ToString()
                    };
                    // The indexer assignment overwrites entries: two rows with the same UniqueId
                    // leave only the later one in the dictionary, without throwing.
                    returnDict[cargo.UniqueId] = cargo;
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnDict);
            return returnDict;
        }

        public IEnumerable<IApiExportRecord> ListAllUnconfirmedTransactionsOlderThan(DateTime cutOffDateTime, ITransactionHelper transaction)
        {
            // Finds rows in both tables that have status 1, no external error code, and a creation
            // time at or before the cutoff.
            Log.TraceEntry(cutOffDateTime, transaction);

            // Each alias equals a property name of ApiExportVariousRecord, so Dapper can map the
            // columns by name. For example, result_date is aliased to Date.
            string variousQuery = @"select export_row_id as RowId, export_row_sending_id as RowSendingId, export_setup_id as SetupId, export_type as ExportType, status as Status, external_error_code as ExternalErrorCode, external_error_message as ExternalErrorMessage, created as Created, position_id as PositionId, employee_wage_number as EmployeeWageNumber, company_id as CompanyId, department_id as DepartmentId, department_alfa_id as DepartmentAlfaId, result_date as Date, start_date_period as StartDatePeriod, end_date_period as EndDatePeriod, wage_type as WageType, result as Result, job_nr as JobNr, pfield1 as PField1, pfield2 as PField2, pfield3 as PField3, pfield4 as PField4, pfield5 as PField5, cost_center_level_1 as CostCenterLevel1, cost_center_level_2 as CostCenterLevel2, cost_center_level_3 as CostCenterLevel3, cost_center_level_4 as CostCenterLevel4, cost_center_level_5 as CostCenterLevel5, result_in_days as ResultInDays, job_category_id as JobCategoryId, employee_person_number as EmployeePersonNumber, export_result_option as ExportResultOption, invoice_text as InvoiceText, transaction_id as TransactionId, number_of_items_produced as NumberOfItemsProduced, number_of_defects_produced as NumberOfDefectsProduced, external_employee_id as ExternalEmployeeId, week_nr as WeekNr, job_status as JobStatus, date_of_birth as DateOfBirth, country_code as CountryCode, external_position_id as ExternalPositionId, correlation_id as CorrelationId from api_export_various_data where status = 1 and external_error_code is null and created <= " + DataHelper.GetParameterName("cutOffDateTime");
            // The aliases match ApiExportAbsenceRecord property names, with end_Date mapped to
            // EndDate. The parameter name comes from GetParameterName("cutOffDateTime"), matching
            // the anonymous object's member below.
            string absenceQuery = @"select export_type as ExportType, export_row_id as RowId, export_row_sending_id as RowSendingId, export_setup_id as SetupId, status as Status, external_error_code as ExternalErrorCode, external_error_message as ExternalErrorMessage, created as Created, position_id as PositionId, employee_wage_number as EmployeeWageNumber, company_id as CompanyId, department_id as DepartmentId, department_alfa_id as DepartmentAlfaId, start_date as StartDate, end_Date as EndDate, wage_type as WageType, category_type as CategoryType, result_in_hours as ResultInHours, result_in_days as ResultInDays, calendar_days as CalendarDays, percentage as Percentage, job_category_id as JobCategoryId, employee_person_number as EmployeePersonNumber, export_result_option as ExportResultOption, transaction_id as TransactionId, absence_code as AbsenceCode, external_employee_id as ExternalEmployeeId, mschema as Mschema, date_of_birth as DateOfBirth, external_position_id as ExternalPositionId, correlation_id as CorrelationId from api_export_absence_data where status = 1 and external_error_code is null and created <= " + DataHelper.GetParameterName("cutOffDateTime");

            // Dapper binds the anonymous object's cutOffDateTime member to the parameter of the
            // same name in each query.
            var variousResult = DapperHelper.Query<ApiExportVariousRecord>(variousQuery, new { cutOffDateTime }, transaction);
            var absenceResult = DapperHelper.Query<ApiExportAbsenceRecord>(absenceQuery, new { cutOffDateTime }, transaction);


            // Concat is deferred, so the combined sequence yields the various records first, then
            // the absence records, each time it is enumerated.
            var returnValue = variousResult.Cast<IApiExportRecord>().Concat(absenceResult);
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Merges both export tables into one row shape for the overview queries, with seventeen
        /// columns on each side in the same order, as UNION ALL requires.
        /// </summary>
        private string ListApiExportDataMainSelectQuery()
        {
            // Shared columns, followed by five columns that differ per table. On the various side,
            // result is renamed to result_in_hours, export_type is the literal 0, and start_date
            // and end_date are NULL. On the absence side, export_type is the literal 1 and
            // result_date is NULL. UNION ALL keeps every row of both tables.
            string columns = "export_row_id, external_error_code, external_error_message, created, wage_type,\r\n                export_row_sending_id, external_employee_id, external_position_id, position_id, result_in_days, status, export_setup_id";
            // Various
            string variousQuery = $@"
                SELECT {columns}, result AS result_in_hours,
                0 as export_type,
                NULL as start_date, NULL as end_date, result_date
                FROM {VariousTableName}";

            // Absence
            string absenceQuery = $@"
                SELECT {columns}, result_in_hours,
                1 as export_type,
                start_date, end_date, NULL as result_date
                FROM {AbsenceTableName}";

            // Combine both subqueries using UNION ALL
            return variousQuery + " UNION ALL " + absenceQuery;

        }

        private string ListAllFailedTransactionsDatePart(ApiExportDataFilter filter, ref List<IDataParameter> parameters)
        {
            // Each bound produces its own condition and parameter. With no dates set, the result
            // is an empty string and no date filter is applied.
            string datesPart = "";

            if (filter.StartDate.HasValue)
            {
                // Casting created to DATE drops the time of day, so both bounds include whole
                // days: a start of day D keeps rows created at any time on D.
                datesPart += " AND CAST(created as DATE) >= " + DataHelper.GetParameterName("StartDate");
                parameters.Add(DataHelper.GetParameter("StartDate", filter.StartDate.Value));
            }

            if (filter.EndDate.HasValue)
            {
                // An end date of day D likewise keeps rows created late on D, which a plain
                // datetime comparison against midnight would exclude.
                datesPart += " AND CAST(created as DATE) <= " + DataHelper.GetParameterName("EndDate");
                parameters.Add(DataHelper.GetParameter("EndDate", filter.EndDate.Value));
            }

            return datesPart;
        }

        private string ListAllFailedTransactionsOrderByPart(ApiExportDataFilter filter, ref List<IDataParameter> parameters)
        {
            // The result always starts with " ORDER BY ", so this part must only be used where an
            // ORDER BY is wanted, as in the full overview query.
            string orderByPart = $" ORDER BY ";
            // Used when the filter names no order column.
            var defaultColumnsWithAscending = new string[] { "external_employee_id", "external_position_id", "created" };

            // Column names come from the cargo's column map, never from user text. Reverse adds
            // DESC to every column, for example " ORDER BY external_employee_id DESC,
            // external_position_id DESC, created DESC" for the default set.
            IEnumerable<string> orderByColumnsWithAscendingPossiblyApplied = (filter.OrderBy == null ? defaultColumnsWithAscending : ApiExportDataOverviewCargo.ClassPropertyDbColumnNamesDict[filter.OrderBy]).Select(x => filter.Reverse ? $"{x} DESC" : x);
            orderByPart += string.Join(", ", orderByColumnsWithAscendingPossiblyApplied);

            return orderByPart;
        }

        private string ListAllFailedTransactionsSearchPart(ApiExportDataFilter filter, ref List<IDataParameter> parameters)
        {
            // The array holds SearchFilterFormatted alone. The Where call drops it when null or
            // empty, so filledSearchArray has zero or one entry.
            var searchStrArray = new string[] { filter.SearchFilterFormatted };
            var filledSearchArray = searchStrArray.Where(x => !string.IsNullOrEmpty(x)).ToList();
            var searchPart = "";

            // The search array only ever holds SearchFilterFormatted, so the loop runs at most
            // once. An empty search string gives an empty list, and no search condition is then added;
            // a search text that leaves no column to compare matches no row.
            if (filter.SearchFilterFormatted != null && filter.SearchBy != null)
            {
                // Collects one OR group per search string. The groups are joined with OR below and
                // wrapped in a single AND.
                var allSearches = new List<string>();
                for (var i = 0; i < filledSearchArray.Count; i++)
                {
                    var single = filledSearchArray[i];
                    // Looks up the database columns that the chosen SearchBy property maps to in
                    // the cargo's column map.
                    IEnumerable<string> columnsToSearch = ApiExportDataOverviewCargo.ClassPropertyDbColumnNamesDict[filter.SearchBy];
                    // When the search text is not an integer, numeric columns are removed, as the
                    // filter helper below does.
                    var filteredColumnsToSearch = FilterOutNumericOrStringColumnsDependingOnApiExportDataFilterSearch(columnsToSearch, filter).ToList();
                    // Properties listed for case-invariant search get LOWER around the column and
                    // a lower-cased value. Others are compared exactly as given.
                    var useLower = ApiExportDataOverviewCargo.ClassPropertyMapForCaseInvariantSearch.Contains(filter.SearchBy);
                    var lowerStart = useLower ? "LOWER(" : "";
                    var lowerEnd = useLower ? ")" : "";


                    // Equality per column, joined with OR. For example, search "smith" on two
                    // columns with LOWER gives "LOWER(c0) = <useLower_0_0> OR LOWER(c1) =
                    // <useLower_0_1>", where the parameter names combine the search index and the
                    // column index.
                    var columnWhereQuery = string.Join(" OR ", filteredColumnsToSearch.Select((columnName, columnIndex) => $"{lowerStart}{columnName}{lowerEnd} = {DataHelper.GetParameterName($"useLower_{i}_{columnIndex}")}"));

                    // Adds one parameter per remaining column, with names built the same way as in
                    // the SQL above, so the two stay paired by index.
                    parameters.AddRange(filteredColumnsToSearch.Select((_, columnIndex) => DataHelper.GetParameter($"useLower_{i}_{columnIndex}", useLower ? single.ToLowerInvariant() : single)));

                    // When filtering left no column, "1=0" is used in place of an empty condition,
                    // so the clause stays valid and matches no row.
                    allSearches.Add(string.IsNullOrEmpty(columnWhereQuery) ? "1=0" : columnWhereQuery);
                }
                var allSearchesStr = string.Join(" OR ", allSearches);
                // Only a non-empty set of groups adds the " AND (...)" clause, so a blank search
                // leaves the query unfiltered.
                if (allSearches.Count > 0)
                    searchPart = $" AND ({allSearchesStr})";
            }

            return searchPart;
        }

        /// <summary>
        /// We filter out columns depending on the search for optimization or to avoid undesired errors
        /// </summary>
        private IEnumerable<string> FilterOutNumericOrStringColumnsDependingOnApiExportDataFilterSearch(IEnumerable<string> columnsToSearch, ApiExportDataFilter filter)
        {
            // A search text that parses as an int keeps every column. "12" keeps the
            // department-number column, while "abc" drops it.
            var isNumeric = int.TryParse(filter.SearchFilterFormatted, out var nr);
            if (isNumeric)
                return columnsToSearch;

            // Comparing a non-numeric string with a numeric column in SQL Server would fail on
            // conversion. The columns listed here are removed for any search text that is not an
            // integer.
            var numericColumns = new List<string>() { ApiExportDataOverviewCargo.ColumnDepartmentNr };
            return columnsToSearch.Where(x => !numericColumns.Contains(x));
        }

        /// <summary>
        /// The cargo dictionary mapping column names to filterable property contains all columns in the overview, so we need to filter rows to take depending on the type of query we are doing - whether it's an overview query
        /// or just to search with capped rows to take
        /// This method depends on the query and filter params to be correct before calling this method
        /// </summary>
        private string ListAllFailedTransactionsQueryWithRowsToTakeInfoAdded(string mainQuery, ApiExportDataFilter filter)
        {
            // The offset and count are written into the text as integers. For example,
            // CurrentIndex 40 and NrToTake 20 return rows 41 to 60 of the ordered result. SQL
            // Server accepts this only after an ORDER BY, which the full overview query has.
            return $"{mainQuery} OFFSET {filter.CurrentIndex} ROWS FETCH NEXT {filter.NrToTake} ROWS ONLY";
        }

        /// <summary>
        /// Turns the reader's current row into an absence record. The caller must have advanced the
        /// reader with a successful Read first.
        /// </summary>
        private ApiExportAbsenceRecord CreateAbsenceRecordFromDataReader(ApiExportAbsenceRecordReader reader)
        {
            // Arguments are passed by position, so this order must match the
            // ApiExportAbsenceRecord constructor exactly. Two adjacent values of the same type
            // swapped here would compile and still store the wrong fields.
            var absenceRecord = new ApiExportAbsenceRecord(
                reader.ExportType,
                reader.ExportRowId,
                reader.ExportSetupId,
                reader.ExportRowSendingId,
                reader.Status,
                reader.ExternalErrorCode,
                reader.ExternalErrorMessage,
                reader.Created,
                reader.PositionId,
                reader.EmployeeWageNumber,
                reader.CompanyId,
                reader.DepartmentId,
                reader.DepartmentIdAlfa,
                reader.StartDate,
                reader.EndDate,
                reader.WageType,
                reader.CategoryType,
                reader.ResultInHours,
                reader.ResultInDays,
                reader.CalendarDays,
                reader.Percentage,
                reader.JobCategoryId,
                reader.EmployeePersonNumber,
                reader.ExportResultOption,
                reader.TransactionId,
                reader.AbsenceCode,
                reader.ExternalEmployeeId,
                reader.MSchema,
                reader.DateOfBirth,
                reader.ExternalPositionId,
                reader.CorrelationId);
            return absenceRecord;
        }

        /// <summary>
        /// Turns the current row into a various record. As with the absence helper, it reads
        /// whichever row the last successful Read moved to.
        /// </summary>
        private ApiExportVariousRecord CreateVariousRecordFromDataReader(ApiExportVariousRecordReader reader)
        {
            // Passed by position to the ApiExportVariousRecord constructor. Most values are int,
            // string or date, so a swapped pair would compile without error and put data in the
            // wrong fields.
            var variousRecord = new ApiExportVariousRecord(
                reader.ExportType,
                reader.ExportRowId,
                reader.ExportSetupId,
                reader.ExportRowSendingId,
                reader.Status,
                reader.ExternalErrorCode,
                reader.ExternalErrorMessage,
                reader.Created,
                reader.PositionId,
                reader.EmployeeWageNumber,
                reader.CompanyId,
                reader.DepartmentId,
                reader.DepartmentIdAlfa,
                reader.Date,
                reader.StartDatePeriod,
                reader.EndDatePeriod,
                reader.WageType,
                reader.Result,
                reader.JobNr,
                reader.PField1,
                reader.PField2,
                reader.PField3,
                reader.PField4,
                reader.PField5,
                reader.CostCenterLevel1,
                reader.CostCenterLevel2,
                reader.CostCenterLevel3,
                reader.CostCenterLevel4,
                reader.CostCenterLevel5,
                reader.ResultInDays,
                reader.JobCategoryId,
                reader.EmployeePersonNumber,
                reader.ExportResultOption,
                reader.InvoiceText,
                reader.TransactionId,
                reader.NumberOfItemsProduced,
                reader.NumberOfDefectsProduced,
                reader.ExternalEmployeeId,
                reader.WeekNr,
                reader.JobStatus,
                reader.DateOfBirth,
                reader.CountryCode,
                reader.ExternalPositionId,
                reader.CorrelationId);
            return variousRecord;
        }

    }
}
