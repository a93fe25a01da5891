using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary.Extensions;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess.ShiftPlan
{
    public class ShiftSqlDb : AbstractDataAccess
    {
        private static readonly ITraceLog Log = TraceLogManager.GetLogger(typeof(ShiftSqlDb));

        /// <summary>
        ///     Updates the given shift.
        /// </summary>
        /// <param name="shift">The shift which to update.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void UpdatePublishedShift(PublishedShiftCargo shift, ITransactionHelper transaction)
        {
            Log.TraceEntry(shift, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new[]
                {
                    DataHelper.GetParameter("Date", DataHelper.DateTime2dbDateTimeFormat(shift.Date)),
                    DataHelper.GetParameter("Mskjema", shift.Mskjema),
                    DataHelper.GetParameter("Pskjema", DataHelper.IntMin2inull(shift.Pskjema)),
                    DataHelper.GetParameter("DepartmentId", shift.DepartmentId),
                    DataHelper.GetParameter("FromTime", shift.FromTime),
                    DataHelper.GetParameter("ToTime", shift.ToTime),
                    DataHelper.GetParameter("HasValue", shift.SubstitutionFor.HasValue ? shift.SubstitutionFor.Value : DBNull.Value),
                    DataHelper.GetParameter("Type", DataHelper.IntMin2inull((Int32)shift.Type)),
                    DataHelper.GetParameter("OriginalMskjema", DataHelper.IntMin2inull(shift.OriginalMskjema)),
                    DataHelper.GetParameter("ShiftId", shift.ShiftId)
                };

            String sql = @"
                    UPDATE shift_published_shift SET
                        shift_date = " + @DataHelper.GetParameterName("Date") + ", " + @"mskjema = " + @DataHelper.GetParameterName("Mskjema") + ", " + @"pskjema = " + @DataHelper.GetParameterName("Pskjema") + ", " + @"department_id = " + @DataHelper.GetParameterName("DepartmentId") + ", " + @"fromTime = " + @DataHelper.GetParameterName("FromTime") + @"," + @"
                        toTime = " + @DataHelper.GetParameterName("ToTime") + ", " + @"substitution_for = " + @DataHelper.GetParameterName("HasValue") + ", " + @"shift_type = " + @DataHelper.GetParameterName("Type") + ", " + @"original_mskjema = " + @DataHelper.GetParameterName("OriginalMskjema") + @"
                    WHERE shift_id = " + @DataHelper.GetParameterName("ShiftId");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }


        /// <summary>
        ///     Publishes the given shift with its competences and departments.
        /// </summary>
        /// <param name="shift">The shift which to publish.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        /// <returns> The unique Id for the saved shift. </returns>
        public long PublishShift(ShiftCargo shift, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { shift, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new[]
                {
                    DataHelper.GetParameter("Date", DataHelper.DateTime2dbDateTimeFormat(shift.Date)),
                    DataHelper.GetParameter("Mskjema", shift.Mskjema),
                    DataHelper.GetParameter("OriginalMskjema", shift.OriginalMskjema),
                    DataHelper.GetParameter("Pskjema", DataHelper.IntMin2inull(shift.Pskjema)),
                    DataHelper.GetParameter("DepartmentId", shift.DepartmentId),
                    DataHelper.GetParameter("FromTime", shift.FromTime),
                    DataHelper.GetParameter("ToTime", shift.ToTime),
                    DataHelper.GetParameter("CreatedBy", DataHelper.EmptyString2Null(shift.CreatedBy)),
                    DataHelper.GetParameter("Created", DataHelper.EmptyDateTime2Null(shift.Created)),
                    DataHelper.GetParameter("HasValue", shift.SubstitutionFor.HasValue ? shift.SubstitutionFor.Value : DBNull.Value),
                    DataHelper.GetParameter("Type", DataHelper.IntMin2inull((Int32)shift.Type)),
                    DataHelper.GetParameter("output", GeneralDbType.BigInt, 8, ParameterDirection.Output)
                };

            String sql = @"
            INSERT INTO shift_published_shift
                            (shift_date, mskjema, original_mskjema, pskjema, department_id, fromTime, toTime,
                                created_by, created_date, substitution_for, shift_type)
            VALUES (" + @DataHelper.GetParameterName("Date") + "," + @DataHelper.GetParameterName("Mskjema") + "," + @DataHelper.GetParameterName("OriginalMskjema") + "," + @DataHelper.GetParameterName("Pskjema") + "," + @DataHelper.GetParameterName("DepartmentId") + "," + @DataHelper.GetParameterName("FromTime") + "," + @DataHelper.GetParameterName("ToTime") + "," + @DataHelper.GetParameterName("CreatedBy") + "," + @DataHelper.GetParameterName("Created") + "," + @DataHelper.GetParameterName("HasValue") + "," + @DataHelper.GetParameterName("Type") + @")
            SELECT " + @DataHelper.GetParameterName("output") + @" = SCOPE_IDENTITY()";

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            // The generated id is read back from the output parameter, which must stay last in the
            // parameter array. Adding a parameter after "output" would make this read the wrong
            // value.
            Int64 shiftId = Convert.ToInt64(parameters[parameters.Length - 1].Value);

            Log.TraceExit(shiftId);
            return shiftId;
        }

        /// <summary>
        ///     Delete the published shift (shift_published_shift) with specific Id.
        /// </summary>
        /// <param name="shiftId">The Id of the shift to delete.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeletePublishedShift(Int64 shiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("shiftId", shiftId)
                };

            // Only the shift row is deleted here. Its requests, competences and departments are
            // removed by their own methods.
            String sql = "DELETE FROM shift_published_shift WHERE shift_id = " + DataHelper.GetParameterName("shiftId");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        ///     Delete the published shifts (shift_published_shift) with the given Ids.
        /// </summary>
        /// <param name="shiftIds">The shift ids of the shifts to delete.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeletePublishedShiftsInList(List<Int64> shiftIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftIds, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string whereCondition = SQLHelper.ExpandInClause("shift_id IN ({0})", shiftIds);
            // This filters on the expanded IN clause alone, without bound parameters, so the ids
            // become part of the SQL text.
            string sql = string.Format("DELETE FROM shift_published_shift WHERE ({0})", whereCondition);

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql);
        }

        /// <summary>
        ///     Adds a shift competence.
        /// </summary>
        /// <param name="cargo">cargo containing shift id, skill set id and skill id</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void AddShiftCompetence(ShiftCompetenceCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("ShiftId", cargo.ShiftId),
                    DataHelper.GetParameter("GroupId", cargo.GroupId),
                    DataHelper.GetParameter("SubGroupId", cargo.SubGroupId)
                };

            String sql = @"INSERT INTO shift_shift_competence (shift_id, skill_set_id, skill_id) values (" +
                         DataHelper.GetParameterName("ShiftId") +
                         "," + DataHelper.GetParameterName("GroupId") +
                         "," + DataHelper.GetParameterName("SubGroupId") + ")";

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        ///     Deletes a shift competences.
        /// </summary>
        /// <param name="shiftId">Id of shift which to delete all competences for.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeleteShiftCompetences(long shiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("shiftId", shiftId)
                };

            String sql = "DELETE FROM shift_shift_competence WHERE shift_id=" + DataHelper.GetParameterName("shiftId");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        ///     Delete the shift's competences with specific list of ids.
        /// </summary>
        /// <param name="shiftIds">The shift ids of the shifts to delete competences for.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeleteShiftCompetencesInList(List<Int64> shiftIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftIds, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string whereCondition = SQLHelper.ExpandInClause("shift_id IN ({0})", shiftIds);
            string sql = string.Format("DELETE FROM shift_shift_competence WHERE ({0})", whereCondition);

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql);
        }


        /// <summary>
        ///     Adds a shift department.
        /// </summary>
        /// <param name="cargo">cargo containing shift id and department</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void AddShiftDepartment(ShiftDepartmentCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("ShiftId", cargo.ShiftId),
                    DataHelper.GetParameter("DepartmentId", cargo.DepartmentId)
                };

            String sql = @"INSERT INTO shift_shift_department (shift_id, avdeling_nr) values (" +
                         DataHelper.GetParameterName("ShiftId") +
                         "," + DataHelper.GetParameterName("DepartmentId") + ")";

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        ///     Deletes a shift department.
        /// </summary>
        /// <param name="shiftId">shift id for the shift which to delete department for</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeleteShiftDepartments(long shiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("shiftId", shiftId)
                };

            String sql = "DELETE FROM shift_shift_department WHERE shift_id=" + DataHelper.GetParameterName("shiftId");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        ///     Delete the shift's departments with specific list of ids.
        /// </summary>
        /// <param name="shiftIds">The shift ids of the shifts to delete department for.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeleteShiftDepartmentsInList(List<Int64> shiftIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftIds, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string whereCondition = SQLHelper.ExpandInClause("shift_id IN ({0})", shiftIds);
            string sql = string.Format("DELETE FROM shift_shift_department WHERE ({0})", whereCondition);

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql);
        }


        /// <summary>
        ///     Adds a shift request.
        /// </summary>
        /// <param name="cargo">cargo containing the info which to save</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void AddShiftRequest(ShiftRequestCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("ShiftId", cargo.ShiftId),
                    DataHelper.GetParameter("PositionId", cargo.PositionId),
                    DataHelper.GetParameter("Created", cargo.Created),
                    DataHelper.GetParameter("Status", cargo.Status),
                    DataHelper.GetParameter("SmsSent", (Byte) (cargo.SmsSent ? 1 : 0)),
                    DataHelper.GetParameter("Mskjema", DataHelper.IntMin2inull(cargo.Mskjema)),
                    DataHelper.GetParameter("Pskjema", DataHelper.IntMin2inull(cargo.Pskjema))
                };

            string sql = @"INSERT INTO shift_shift_request (shift_id, position_id, created_date, status, sms_sent, mskjema, pskjema) values (" +
                         DataHelper.GetParameterName("ShiftId") +
                         "," + DataHelper.GetParameterName("PositionId") +
                         "," + DataHelper.GetParameterName("Created") +
                         "," + DataHelper.GetParameterName("Status") +
                         "," + DataHelper.GetParameterName("SmsSent") +
                         "," + DataHelper.GetParameterName("Mskjema") +
                         "," + DataHelper.GetParameterName("Pskjema") +
                         ")";

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        ///     Updates a shift request.
        /// </summary>
        /// <param name="cargo">cargo containing the info to update</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void UpdateShiftRequest(ShiftRequestCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("Created", cargo.Created),
                    DataHelper.GetParameter("Status", cargo.Status),
                    DataHelper.GetParameter("SmsSent", (Byte) (cargo.SmsSent ? 1 : 0)),
                    DataHelper.GetParameter("Mskjema", DataHelper.IntMin2inull(cargo.Mskjema)),
                    DataHelper.GetParameter("Pskjema", DataHelper.IntMin2inull(cargo.Pskjema)),
                    // where
                    DataHelper.GetParameter("ShiftId", cargo.ShiftId),
                    DataHelper.GetParameter("PositionId", cargo.PositionId),
                };

            // The request is identified by the pair of shift_id and position_id. Those two values
            // are not updated; only the listed columns change.
            string sql = @"UPDATE shift_shift_request SET created_date=" +
                         DataHelper.GetParameterName("Created") +
                         ", status=" + DataHelper.GetParameterName("Status") +
                         ", sms_sent=" + DataHelper.GetParameterName("SmsSent") +
                         ", mskjema=" + DataHelper.GetParameterName("Mskjema") +
                         ", pskjema=" + DataHelper.GetParameterName("Pskjema") +
                         " WHERE shift_id=" + DataHelper.GetParameterName("ShiftId") +
                         " and position_id=" + DataHelper.GetParameterName("PositionId");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        ///     Deletes a shift request.
        /// </summary>
        /// <param name="shiftId">shift id</param>
        /// <param name="status">the shift request status</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeleteShiftRequestsByStatus(long shiftId, string status, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { shiftId, status, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("shiftId", shiftId),
                    DataHelper.GetParameter("status", status)
                };

            // Only requests of the shift with exactly this status are removed. Requests with other
            // statuses remain.
            string sql = "DELETE FROM shift_shift_request WHERE shift_id = " + DataHelper.GetParameterName("shiftId") + " AND status = " + DataHelper.GetParameterName("status");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        ///     Deletes a shift request for the specified shift and position.
        /// </summary>
        /// <param name="positionId">employee id</param>
        /// <param name="shiftId">shift id</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeleteShiftRequest(long positionId, long shiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, shiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("shiftId", shiftId),
                    DataHelper.GetParameter("positionId", positionId)
                };

            string sql = "DELETE FROM shift_shift_request WHERE shift_id = " + DataHelper.GetParameterName("shiftId") + " AND position_id = " + DataHelper.GetParameterName("positionId");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        public void CancelPositionsOtherShiftRequestsOnDate(long positionId, DateTime date, ShiftTypeEnum shiftTypeToDelete, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, shiftTypeToDelete, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("ShiftRequestCancelled", ShiftConstants.ShiftRequestCancelled),
                    DataHelper.GetParameter("ShiftRequestNotified", ShiftConstants.ShiftRequestNotified),
                    DataHelper.GetParameter("ShiftRequestPending", ShiftConstants.ShiftRequestPending),
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("Date", date.Date),
                    DataHelper.GetParameter("shiftTypeToDelete", DataHelper.IntMin2inull((int) shiftTypeToDelete)),
                };

            // Only Notified and Pending requests are moved to Cancelled. Requests in any other
            // status, including Approved, are left unchanged. The EXISTS ties each request to a
            // shift of the given type on the given date.
            string sql = @"
            UPDATE shift_shift_request SET status = " + DataHelper.GetParameterName("ShiftRequestCancelled") + @"
            WHERE
                status IN(" + DataHelper.GetParameterName("ShiftRequestNotified") + "," + DataHelper.GetParameterName("ShiftRequestPending") + @") AND
                position_id = " + DataHelper.GetParameterName("positionId") + @" AND
                EXISTS (SELECT * FROM shift_published_shift WHERE shift_id = shift_shift_request.shift_id AND shift_date = " + DataHelper.GetParameterName("Date") + " AND shift_type = " + DataHelper.GetParameterName("shiftTypeToDelete") + ")"
            ;

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        ///     Deletes shift request for a specified shift and all employees.
        /// </summary>
        /// <param name="shiftId">shift id</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeleteShiftRequests(long shiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("shiftId", shiftId)
                };

            string sql = "DELETE FROM shift_shift_request WHERE shift_id = " + DataHelper.GetParameterName("shiftId");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        ///     Deletes all shift requests for the given shifts and possibly for a specific position, if positionId has a value
        /// </summary>
        /// <param name="shiftIds">List of shift ids for which to delete requests</param>
        /// <param name="positionId">If has value, deletes requests for a specific employee only</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public void DeleteShiftRequestsInListForPosition(List<Int64> shiftIds, Int64? positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftIds, transaction, positionId);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            const string sqlParts = "DELETE FROM shift_shift_request WHERE ({0})";

            try
            {
                string inClause = SQLHelper.ExpandInClause("shift_id IN ({0})", shiftIds);

                var sql = string.Format(sqlParts, inClause);

                // The position condition is appended after the parenthesised IN clause, so the AND
                // restricts the whole shift list. When positionId is null, requests from every
                // position on those shifts are deleted.
                if (positionId.HasValue)
                    sql += string.Format(" AND position_id = {0}", positionId.Value);

                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql);
                else dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting shift requests for shift ids in list", e);
                throw;
            }
        }


        /// <summary>
        ///     Get published shifts in specified interval
        /// </summary>
        /// <param name="fromDate">
        ///     from date, inclusive. Allows <c>null</c>.
        ///     Must be all or nothing, the date filter only applies if both fromDate and toDate have value.
        /// </param>
        /// <param name="toDate">
        ///     to date, inclusive. Allows <c>null</c>.
        ///     Must be all or nothing, the date filter only applies if both fromDate and toDate have value.
        /// </param>
        /// <param name="positionIds">List of position ids for which to get shifts for. Allows <c>null</c> if not applicable.</param>
        /// <param name="departmentId">Department id for which to get shifts for. Allows <c>null</c> if not applicable.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <param name="shiftIds">Optional, default null, list of shift ids to get</param>
        /// <returns>List of published shifts for match</returns>
        /// <exception cref="SupportLibrary.Exceptions.DatabaseException"></exception>
        public List<PublishedShiftCargo> ListPublishedShiftsInInterval(DateTime? fromDate, DateTime? toDate,
            ITransactionHelper transaction, List<long> positionIds = null, int? departmentId = null, List<long> shiftIds = null)
        {
            Log.TraceEntry(fromDate, toDate, positionIds, departmentId, shiftIds, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<PublishedShiftCargo> result = new List<PublishedShiftCargo>();

            // Each LEFT JOIN multiplies the rows per shift, so one shift comes back as requests ×
            // competences × departments rows. For example, 2 requests, 3 competences and 2
            // departments give 12 rows for the same shift_id. The loop below folds them back into
            // one cargo per shift.
            const string sql = @"SELECT sps.shift_id, sps.shift_date, sps.mskjema, sps.original_mskjema, sps.pskjema, sps.department_id, sps.fromTime, sps.toTime,
                                sps.created_by, sps.substitution_for, ssr.position_id, ssr.created_date, ssr.status, ssr.sms_sent,
                                ssr.mskjema as shift_request_mskjema, ssr.pskjema as shift_request_pskjema, ssc.skill_set_id, ssc.skill_id, ssd.avdeling_nr,
                                sps.shift_type
                              FROM shift_published_shift sps
                              LEFT JOIN shift_shift_request ssr ON sps.shift_id = ssr.shift_id
                              LEFT JOIN shift_shift_competence ssc ON sps.shift_id = ssc.shift_id
                              LEFT JOIN shift_shift_department ssd ON sps.shift_id = ssd.shift_id
                                WHERE 1=1 ";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>();

                string sqlLocal = sql;

                if (positionIds != null && positionIds.Count > 0)
                {
                    var posIdInWhereClause = SQLHelper.ExpandInClause("ssr2.position_id IN ({0})", positionIds);

                    // The position filter is applied through a subquery on a second alias (ssr2)
                    // rather than on ssr. This keeps a matching shift whole: all of its requests
                    // are still joined and returned, not only those from the listed positions.
                    var requestWhereClause = "sps.shift_id IN ("
                        + "SELECT ssr2.shift_id "
                        + "FROM shift_shift_request ssr2 "
                        + "WHERE ssr2.shift_id = sps.shift_id AND ("
                        + posIdInWhereClause + "))";

                    // A shift also matches when it substitutes for one of the positions, even if
                    // that position has no request on it.
                    var substitutionInWherecaluse = SQLHelper.ExpandInClause("sps.substitution_for IN ({0})", positionIds);

                    sqlLocal += "AND ((" + substitutionInWherecaluse + ") OR (" + requestWhereClause + "))";
                }

                if (shiftIds != null && shiftIds.Count > 0)
                {
                    var inWhereClause = SQLHelper.ExpandInClause("sps.shift_id IN ({0})", shiftIds);
                    sqlLocal += " AND (" + inWhereClause + ")";
                }

                if (departmentId != null)
                {
                    sqlLocal += string.Format(" AND department_id = {0}", departmentId);
                }

                // The date filter applies only when both bounds are set. If only one is given, it
                // is ignored and no date restriction is used. BETWEEN includes both ends.
                if (fromDate.HasValue && toDate.HasValue)
                {
                    parameters.Add(DataHelper.GetParameter("fromDate", fromDate));
                    parameters.Add(DataHelper.GetParameter("toDate", toDate));
                    sqlLocal += " AND sps.shift_date BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");
                }

                reader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, sqlLocal, parameters.ToArray()) :
                        dataHelper.ExecuteReader(transaction, CommandType.Text, sqlLocal, parameters.ToArray());

                PublishedShiftReader publishedShiftReader = new PublishedShiftReader(reader);
                Dictionary<long, PublishedShiftCargo> publishedShifts = new Dictionary<long, PublishedShiftCargo>();

                while (reader.Read())
                {
                    PublishedShiftCargo publishedShift;

                    // The first row seen for a shift creates its cargo. Later rows for the same
                    // shift only add child items to it.
                    if (!publishedShifts.TryGetValue(publishedShiftReader.ShiftId, out publishedShift))
                    {
                        publishedShift = new PublishedShiftCargo
                        {
                            ShiftId = publishedShiftReader.ShiftId,
                            Date = publishedShiftReader.Date,
                            CreatedBy = publishedShiftReader.CreatedBy,
                            Mskjema = publishedShiftReader.Mskjema,
                            OriginalMskjema = publishedShiftReader.OriginalMskjema,
                            Pskjema = publishedShiftReader.Pskjema,
                            DepartmentId = publishedShiftReader.DepartmentId,
                            FromTime = publishedShiftReader.FromTime,
                            ToTime = publishedShiftReader.ToTime,
                            SubstitutionFor = publishedShiftReader.SubstitutionFor,
                            Type = (ShiftTypeEnum)Enum.ToObject(typeof(ShiftTypeEnum), publishedShiftReader.ShiftType),
                        };
                        publishedShifts.Add(publishedShiftReader.ShiftId, publishedShift);
                    }

                    if (publishedShiftReader.PositionId != null)
                    {
                        AddShiftRequestToPublishedShifts(publishedShiftReader, publishedShifts);
                    }
                    // A competence is added only when both skill_set_id and skill_id are present
                    // on the row. A row with just one of them adds nothing.
                    if (publishedShiftReader.SkillSetId != null)
                    {
                        if (publishedShiftReader.SkillId != null)
                        {
                            AddSkillsToPublishedShifts(publishedShiftReader, publishedShifts);
                        }
                    }
                    if (publishedShiftReader.AvdelingNr != null)
                    {
                        AddDepartmentToPublishedShifts(publishedShiftReader, publishedShifts);
                    }
                }

                // The shifts come from dictionary values, so callers should not rely on any
                // particular order.
                result.AddRange(publishedShifts.Values);
            }
            finally
            {
                // The reader is closed in finally, so the connection's reader is released even
                // when mapping a row throws.
                if (reader != null) reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        private void AddShiftRequestToPublishedShifts(PublishedShiftReader psr, Dictionary<long, PublishedShiftCargo> publishedShifts)
        {
            var newShiftRequestCargo =
                new ShiftRequestCargo(
                    psr.ShiftId,
                    (Int64)psr.PositionId,
                    psr.Created,
                    psr.Status,
                    psr.SmsSent,
                    psr.ShiftRequestMskjema,
                    psr.ShiftRequestPskjema);

            // check that request was not already added (avoid duplicates)
            PublishedShiftCargo publishedShiftCargo = publishedShifts[psr.ShiftId];
            // Requests are de-duplicated on position only, because the join repeats the same
            // request once for every competence and department row.
            if (!publishedShiftCargo.Requests.Any(x => x.PositionId == newShiftRequestCargo.PositionId))
            {
                publishedShiftCargo.Requests.Add(newShiftRequestCargo);
            }
        }

        private void AddSkillsToPublishedShifts(PublishedShiftReader psr, Dictionary<long, PublishedShiftCargo> publishedShifts)
        {
            var newShiftCompetenceCargo = new ShiftCompetenceCargo(psr.ShiftId, (Int32) psr.SkillSetId, (Int32) psr.SkillId);

            // check that competence was not already added (avoid duplicates)
            PublishedShiftCargo publishedShiftCargo = publishedShifts[psr.ShiftId];
            // Competences are unique on the pair of GroupId and SubGroupId. A repeated pair comes
            // from join multiplication.
            if (!publishedShiftCargo.Competences.Any(y => y.GroupId == newShiftCompetenceCargo.GroupId && y.SubGroupId == newShiftCompetenceCargo.SubGroupId))
            {
                publishedShiftCargo.Competences.Add(newShiftCompetenceCargo);
            }
        }

        private void AddDepartmentToPublishedShifts(PublishedShiftReader psr, Dictionary<long, PublishedShiftCargo> publishedShifts)
        {
            var newShiftDeptCargo = new ShiftDepartmentCargo(psr.ShiftId, (Int32) psr.AvdelingNr);

            // check that department was not already added (avoid duplicates)
            PublishedShiftCargo publishedShiftCargo = publishedShifts[psr.ShiftId];
            // Departments are unique on DepartmentId within one shift.
            if (!publishedShiftCargo.Departments.Any(x => x.DepartmentId == newShiftDeptCargo.DepartmentId))
            {
                publishedShiftCargo.Departments.Add(newShiftDeptCargo);
            }
        }

        /// <summary>
        ///     Returns a dictionary keeping track of which positions have approved shifts on which dates.
        /// </summary>
        /// <param name="positionIds">Positions to list</param>
        /// <param name="fromDate">From date inclusive</param>
        /// <param name="toDate">To date inclusive</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <returns>
        ///     {
        ///     date1: [1, 2, 5],
        ///     date3: [6, 7, 9],
        ///     date4: [8, 2]
        ///     }
        /// </returns>
        public Dictionary<DateTime, HashSet<long>> ListShiftsApprovedToPositions(List<long> positionIds, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, fromDate, toDate, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Only shift_type 0 with approved requests is counted. The {0} placeholder receives
            // the position IN clause before the status and date conditions.
            string sql = "SELECT sps.shift_date, ssr.position_id FROM shift_published_shift sps INNER JOIN shift_shift_request ssr ON sps.shift_id = ssr.shift_id WHERE sps.shift_type = 0 {0} AND ssr.status = " + DataHelper.GetParameterName("statusApprovedValue") + " AND sps.shift_date BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");

            Dictionary<DateTime, HashSet<long>> result = new Dictionary<DateTime, HashSet<long>>();

            try
            {
                const string statusApprovedValue = ShiftConstants.ShiftRequestApproved;
                var parameters = new[]
                {
                    DataHelper.GetParameter("statusApprovedValue", statusApprovedValue),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

                var inClause = SQLHelper.ExpandInClause("ssr.position_id IN ({0})", positionIds);
                var posIdInSqlInClause = "AND (" + inClause + ")";

                var fullSql = string.Format(sql, posIdInSqlInClause);
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, fullSql, parameters.ToArray()) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, fullSql, parameters.ToArray());

                PositionsWithApprovedShiftsOnDatesReader psr = new PositionsWithApprovedShiftsOnDatesReader(reader);

                while (reader.Read())
                {
                    HashSet<long> positionIdsOnDate;

                    // Each date gets its set on first sight. The HashSet absorbs a position that
                    // has several approved shifts on the same day.
                    if (!result.TryGetValue(psr.Date, out positionIdsOnDate))
                    {
                        positionIdsOnDate = new HashSet<long>();
                        result[psr.Date] = positionIdsOnDate;
                    }

                    result[psr.Date].Add(psr.PositionId);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        ///     List all shift requests for the specified shift
        /// </summary>
        /// <param name="shiftId">shift id for which to list shift requests for</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <returns>List of shift requests for shift</returns>
        public List<ShiftRequestCargo> ListShiftRequests(long shiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<ShiftRequestCargo> result = new List<ShiftRequestCargo>();

            string sql = "SELECT * FROM shift_shift_request WHERE shift_id = " + DataHelper.GetParameterName("shiftId");

            try
            {
                var parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("shiftId", shiftId)
                };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                ShiftRequestReader shiftRequestReader = new ShiftRequestReader(reader);

                while (reader.Read())
                {
                    result.Add(new ShiftRequestCargo(
                        shiftRequestReader.ShiftId,
                        shiftRequestReader.PositionId,
                        shiftRequestReader.Created,
                        shiftRequestReader.Status,
                        shiftRequestReader.SmsSent,
                        shiftRequestReader.Mskjema,
                        shiftRequestReader.Pskjema));
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }


        /// <summary>
        /// Add shift reserve date
        /// </summary>
        /// <param name="positionId">shift reserve position ID</param>
        /// <param name="reserveDate">date on which to reserve</param>
        /// <param name="fromDate">Reserve from date, null means reserve indefinitely before date.</param>
        /// <param name="toDate">Reserve to date, null means reserve indefinitely after date.</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        [Log]
        public void AddShiftReserveDate(long positionId, DateTime reserveDate, DateTime? fromDate, DateTime? toDate, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("reserveDate", DataHelper.EmptyDateTime2Null(reserveDate)),
                    DataHelper.GetParameter("fromDate", DataHelper.EmptyNullableDateTime2DbNull(fromDate)),
                    DataHelper.GetParameter("toDate", DataHelper.EmptyNullableDateTime2DbNull(toDate))
                };

            string sql = "INSERT INTO shift_reserve_date (position_id, reserve_date, from_date, to_date) values (" + DataHelper.GetParameterName("positionId") + "," + DataHelper.GetParameterName("reserveDate") + "," + DataHelper.GetParameterName("fromDate") + "," + DataHelper.GetParameterName("toDate") + ")";

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Delete shift reserve
        /// </summary>
        /// <param name="positionId">Position for which shift reserve date is to be deleted</param>
        /// <param name="reserveDate">date for which shift reserve exists and should be deleted</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        public void DeleteShiftReserveDate(long positionId, DateTime reserveDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, reserveDate, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("reserveDate", DataHelper.EmptyDateTime2Null(reserveDate))
                };

            // The date must match reserve_date exactly. Only rows for this position are deleted.
            string sql = "DELETE FROM shift_reserve_date WHERE position_id = " + DataHelper.GetParameterName("positionId") + " AND reserve_date = " + DataHelper.GetParameterName("reserveDate");

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        ///     list shift reserve dates for positions in list (or all), and between given dates
        /// </summary>
        /// <param name="positionIds">List of position ids for which to get shift reserve dates for, if parameter no supplied, or empty list in parameter, gets all shift reserve dates for interval instead</param>
        /// <param name="fromDate">From date inclusive</param>
        /// <param name="toDate">To date inclusive</param>
        /// <param name="t">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <returns>Dictionary of list of shift reservation dates (value) for specific positions (key)</returns>
        [Log]
        public Dictionary<long, List<ShiftReserve>> ListShiftReserveDatesForPositionsInListOrAll(List<Int64> positionIds, DateTime fromDate, DateTime toDate, ITransactionHelper t)
        {
            using (var inPartHelper = new SqlInPartHelper(transaction: t, batchSize: 200, inlineParameterThreshold: 1000, callingMethodName: "ListShiftReserveDatesForPositionsInListOrAll"))
            {
                // A null or empty position list means no position filter at all: every reserve
                // date in the interval is returned.
                var inPart = positionIds.IsNullOrEmpty() ? null : inPartHelper.GetInPart(positionIds, "position_id");
                var inPartWhere = string.IsNullOrEmpty(inPart) ? "" : "AND (" + inPart + ")";

                var sql = "SELECT position_id as PositionId, reserve_date as Date, from_date as FromDate, to_date as ToDate FROM shift_reserve_date WHERE reserve_date BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " " + inPartWhere + "";

                // Rows are grouped per position. A position with no reserve dates in the interval
                // has no key in the result, rather than an empty list.
                var reservesByPosition = DapperHelper.Query(sql,
                    new {fromDate, toDate}, t)
                    .GroupBy(x => (long)x.PositionId).ToDictionary(x => x.Key, x => x.Select(y => new ShiftReserve(y.Date, y.FromDate, y.ToDate))
                    .ToList());

                return reservesByPosition;
            }
        }

        /// <summary>
        /// list shift reserve dates for the given position, and between given dates
        /// </summary>
        /// <param name="positionId">position id</param>
        /// <param name="fromDate">From date inclusive</param>
        /// <param name="toDate">To date inclusive</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <returns>List of shift reservation dates for specific positions</returns>
        public List<DateTime> ListShiftReserveDatesForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<DateTime> result = new List<DateTime>();
            string sql = "SELECT position_id, reserve_date FROM shift_reserve_date WHERE position_id = " + DataHelper.GetParameterName("positionId") + " AND reserve_date BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " ";

            try
            {
                var parameters = new List<IDataParameter>
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters.ToArray()) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());

                ShiftReserveDateReader shiftReserveDateReader = new ShiftReserveDateReader(reader);

                while (reader.Read())
                {
                    result.Add(shiftReserveDateReader.ReserveDate);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Create a set that keeps track of what positions are reserved for a specified date
        /// </summary>
        /// <param name="date">The date to get reservations for</param>
        /// <param name="transaction">Applicable ITransactionHelper object for transactions, null if not applicable</param>
        /// <returns>Set of the position ids that are reserved on the date</returns>
        public HashSet<long> MapShiftReservePositionsForDate(DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(date, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var result = new HashSet<long>();
            string sql = "SELECT position_id, reserve_date FROM shift_reserve_date WHERE reserve_date = " + DataHelper.GetParameterName("date");

            try
            {
                var parameters = new List<IDataParameter>
                {
                    DataHelper.GetParameter("date", date),
                };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters.ToArray()) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());

                ShiftReserveDateReader shiftReserveDateReader = new ShiftReserveDateReader(reader);

                // The HashSet keeps each position once, even if it has several rows for the same
                // date.
                while (reader.Read())
                {
                    result.Add(shiftReserveDateReader.PositionId);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(result);
            return result;
        }
    }
}
