/*
 * Builds and runs SQL that finds, deletes or reassigns rows tied to an employee position id on
 * given date intervals, across many position-keyed tables. Each public Delete or Change method
 * names one table with its position and date columns and hands off to a private runner. The runner
 * splits long interval lists, builds the statement through the query builders and runs it, either
 * on its own or inside the caller's transaction. Every statement's date filter comes from the
 * shared interval builder. The listing path combines one SELECT per PositionDataType into a common
 * four-column shape, keeps rows that lie outside their position's span or belong to deleted
 * positions, and groups the results into nested dictionaries. Three tables named in DBTables get
 * subquery-based statements instead of a direct filter on position and date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo.Employee;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.Employee
{
    /// <summary>
    /// Holds no instance fields; all inputs arrive per call, and the optional transaction decides
    /// whether each statement runs on its own or through the caller's transaction.
    /// </summary>
    public class OwnerlessDataSqlDb: AbstractDataAccess
    {
        /// <summary>
        /// Shared tracing logger. The runners, the published-shift update and the listing method
        /// log entry, exit and caught exceptions here, then rethrow.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(OwnerlessDataSqlDb));

        /// <summary>
        /// Table names that the query builders compare by string value to pick subquery-based WHERE
        /// clauses. A caller passing the same text as a literal would take the same branch.
        /// </summary>
        private static class DBTables
        {
            public const string ShiftShiftRequest = "shift_shift_request";
            public const string RegistrationJobs = "registration_jobs";
            public const string PlannedAbsenceApprovalStatusChange = "planned_absence_approval_status_change";
        }

        /// <summary>
        /// Clears the substitution link on published shifts that substitute for positionId on a
        /// shift_date inside any interval, leaving the shifts themselves in place.
        /// ChangePositionIdForIntervalsOnPublishedShifts instead moves the link to another
        /// position.
        /// </summary>
        public void UpdatePublishedShiftRemoveSubstitutionsForPositionInIntervals(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, intervals, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();

            // Lists over 1000 intervals are split with Batch(1000), and each chunk re-enters this
            // method as its own statement. For example, 2500 intervals run as three UPDATEs of
            // 1000, 1000 and 500 intervals, each through the same transaction if one was given.
            if (intervals.Count > 1000)
            {
                foreach (var intervalChunk in intervals.Batch(1000))
                {
                    UpdatePublishedShiftRemoveSubstitutionsForPositionInIntervals(positionId, intervalChunk.ToList(), transaction);
                }
                return;
            }

            try
            {
                // Only the from-date column is passed, so each interval adds a single shift_date
                // BETWEEN test and no to-date test.
                var query = GetIntervalsQuery(intervals, "shift_date");

                var sql = $@"UPDATE shift_published_shift SET substitution_for = NULL WHERE substitution_for = {positionId} AND ({query})";

                // A null transaction runs the statement by itself; otherwise it is executed
                // through the caller's transaction object together with the caller's other
                // statements.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original exception and stack trace; TraceExit is not
                // reached on failure.
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Shared delete runner behind every DeletePositionDataForIntervalsOn method. The defaults
        /// ansatt_nr and dato fit tables keyed by those columns. toDateColumn is given only for
        /// tables whose rows span a range; a ranged row is then deleted only when both its start
        /// and its end fall inside the same interval.
        /// </summary>
        private void RunDeletePositionDataActionForTable(string tableName, long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction,
            string positionColumn = "ansatt_nr", string dateColumn = "dato", string toDateColumn = null)
        {
            Log.TraceEntry(new object[] { positionId, intervals, transaction, positionColumn, dateColumn, toDateColumn });
            var dataHelper = DataHelper.GetDataHelperObject();

            // Same chunking as the published-shift update: each chunk of at most one Batch is
            // deleted by its own statement, with all optional column arguments carried through.
            if (intervals.Count > 1000)
            {
                foreach (var intervalChunk in intervals.Batch(1000))
                {
                    RunDeletePositionDataActionForTable(tableName, positionId, intervalChunk.ToList(), transaction, positionColumn, dateColumn, toDateColumn);
                }
                return;
            }

            try
            {
                // The table name also decides the statement shape; see
                // GetDeleteQueryForDeletePositionDataAction for the three subquery cases.
                var sql = GetDeleteQueryForDeletePositionDataAction(tableName, positionColumn, dateColumn, positionId, intervals, toDateColumn);

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        public void DeletePositionDataForIntervalsOnShiftRequests(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // shift_shift_request rows are matched on their own position_id. shift_date, however,
            // is a column of shift_published_shift, and the builder applies it through a shift_id
            // subquery.
            RunDeletePositionDataActionForTable(DBTables.ShiftShiftRequest, positionId, intervals, transaction, "position_id", "shift_date");
        }

        public void DeletePositionDataForIntervalsOnShiftReserve(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Reserve dates are single-day rows keyed by position_id and reserve_date, so only the
            // from-date test applies.
            RunDeletePositionDataActionForTable("shift_reserve_date", positionId, intervals, transaction, "position_id", "reserve_date");            
        }

        public void DeletePositionDataForIntervalsOnAnsattDatoJobbsBoundTables(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Both tables use the default ansatt_nr and dato columns and are cleared in sequence,
            // stemp_par_resultater first, each with its own chunking.
            RunDeletePositionDataActionForTable("stemp_par_resultater", positionId, intervals, transaction);
            RunDeletePositionDataActionForTable("stemp_par", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnRegistrationsBoundTables(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // registration_jobs is filtered through stemplinger. The builder deletes jobs whose
            // registration_id matches stemplinger rows of this position in the intervals. This
            // must therefore run before DeletePositionDataForIntervalsOnRegistrations removes
            // those stemplinger rows; otherwise the subquery finds nothing and the jobs remain.
            RunDeletePositionDataActionForTable(DBTables.RegistrationJobs, positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnRegistrations(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Deletes the registrations themselves on ansatt_nr and dato; jobs pointing at them
            // are handled by the registrations-bound method above.
            RunDeletePositionDataActionForTable("stemplinger", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnDeviationCalendars(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("ansatt_avvik_kalender", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnDeviationCalendarsHistory(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("ansatt_avvik_kalender_history", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnVariableExtras(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("deler_uttak", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnResultsCorrections(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("resultat_korreksjon", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnExternalProjectAllocation(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // The column name date is wrapped in double quotes so the database reads it as an
            // identifier and not as the SQL keyword.
            RunDeletePositionDataActionForTable("ep_project_allocation", positionId, intervals, transaction, "position_id", "\"date\"");
        }

        public void DeletePositionDataForIntervalsOnExternalProjectAllocationLog(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // The log table carries its date in proj_alloc_day_date, so that column is the one
            // compared against the intervals.
            RunDeletePositionDataActionForTable("ep_project_allocation_log", positionId, intervals, transaction, "position_id", "proj_alloc_day_date");
        }

        public void DeletePositionDataForIntervalsOnExportProjectAllocation(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("exp_project_allocation", positionId, intervals, transaction, "position_id", "\"date\"");
        }

        public void DeletePositionDataForIntervalsOnExportProjectAllocationDay(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Export allocation days are filtered on project_allocation_date rather than the
            // quoted date column used by exp_project_allocation.
            RunDeletePositionDataActionForTable("exp_project_allocation_day", positionId, intervals, transaction, "position_id", "project_allocation_date");
        }

        public void DeletePositionDataForIntervalsOnDailyResults(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("daglig_resultat", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnPlannedAbsence(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Status changes are located through a subquery on planlagt_fravaer, so they are
            // deleted before the absences themselves; swapping these two calls would leave the
            // status changes behind. The from and to column names given here belong to
            // planlagt_fravaer, where that subquery applies them.
            RunDeletePositionDataActionForTable(DBTables.PlannedAbsenceApprovalStatusChange, positionId, intervals, transaction, "ansatt_nr", "planlagt_fravaer_fra_dato", "planlagt_fravaer_til_dato");
            RunDeletePositionDataActionForTable("planlagt_fravaer", positionId, intervals, transaction, "ansatt_nr", "planlagt_fravaer_fra_dato", "planlagt_fravaer_til_dato");
        }

        public void DeletePositionDataForIntervalsOnCalculatedAbsence(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Ranged rows: a null fravaer_til_dato is compared as DateTime.MaxValue.Date, so an
            // open-ended absence is deleted only by an interval whose end reaches that date.
            RunDeletePositionDataActionForTable("fravaer", positionId, intervals, transaction, "ansatt_nr", "fravaer_fra_dato", "fravaer_til_dato");
        }

        public void DeletePositionDataForIntervalsOnAnsattDatoMerknad(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("ansatt_dato_merknad", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnAnsattDato(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("ansatt_dato", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnAnsattDatoJobb(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunDeletePositionDataActionForTable("ansatt_dato_jobb", positionId, intervals, transaction);
        }

        public void DeletePositionDataForIntervalsOnPositionJob(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Job assignments are ranged rows from jobb_fradato to jobb_tildato and are deleted
            // only when wholly inside one interval.
            RunDeletePositionDataActionForTable("ansatt_jobb", positionId, intervals, transaction, "ansatt_nr", "jobb_fradato", "jobb_tildato");
        }

        public void DeletePositionDataForIntervalsOnSickLeave(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Sick leave rows run from avvik_fradato to avvik_tildato, with the same open-end rule
            // as the other ranged tables.
            RunDeletePositionDataActionForTable("ansatt_avvik", positionId, intervals, transaction, "ansatt_nr", "avvik_fradato", "avvik_tildato");
        }

        /// <summary>
        /// Shared runner for the ChangePositionIdForIntervalsOn methods. It rewrites the position
        /// column from originalPosition to targetPosition on rows dated inside the intervals. Only
        /// one date column is filtered, so no to-date test applies. beforeWhere is inserted as raw
        /// SQL right after the SET assignment, and additionalWhere after the interval condition;
        /// both are empty by default.
        /// </summary>
        private void RunChangePositionActionForTable(string tableName, long originalPosition, long targetPosition, List<DateTimeInterval> intervals,
            ITransactionHelper transaction, string positionColumn = "ansatt_nr", string dateColumn = "dato", string additionalWhere = "", string beforeWhere = "")
        {
            Log.TraceEntry(new object[] { originalPosition, targetPosition, intervals, transaction, positionColumn, dateColumn, additionalWhere, beforeWhere });
            var dataHelper = DataHelper.GetDataHelperObject();

            // Chunked like the delete runner, with all extra SQL fragments passed unchanged to
            // each chunk.
            if (intervals.Count > 1000)
            {
                foreach (var intervalChunk in intervals.Batch(1000))
                {
                    RunChangePositionActionForTable(tableName, originalPosition, targetPosition, intervalChunk.ToList(), transaction, positionColumn, dateColumn, additionalWhere, beforeWhere);
                }
                return;
            }

            try
            {
                // For shift_shift_request, the update builder wraps the interval test in a
                // shift_id subquery against shift_published_shift, as the delete path does.
                var sql = GetUpdateQueryForUpdatePositionAction(tableName, positionColumn, dateColumn, originalPosition, targetPosition,
                    intervals, additionalWhere, beforeWhere);

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql);
                }

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        public void ChangePositionIdForIntervalsOnShiftRequests(long originalPosition, long targetPosition, 
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Moves shift requests whose published shift falls on a date in the intervals; the
            // request table's own position_id column is rewritten.
            RunChangePositionActionForTable(DBTables.ShiftShiftRequest, originalPosition, targetPosition, 
                intervals, transaction, "position_id", "shift_date");
        }

        public void ChangePositionIdForIntervalsOnShiftReserve(long originalPosition, long targetPosition, 
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Reserve dates carry position_id and reserve_date, so both are named explicitly
            // instead of using the defaults.
            RunChangePositionActionForTable("shift_reserve_date", originalPosition, targetPosition,
                intervals, transaction, "position_id", "reserve_date");
        }

        public void ChangePositionIdForIntervalsOnPublishedShifts(long originalPosition, long targetPosition,
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Here the position column is substitution_for, so shifts that substituted for
            // originalPosition on those dates now substitute for targetPosition.
            RunChangePositionActionForTable("shift_published_shift", originalPosition, targetPosition,
                intervals, transaction, "substitution_for", "shift_date");
        }

        public void ChangePositionIdForIntervalsOnRegistrations(long originalPosition, long targetPosition,
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // Registrations use the default ansatt_nr and dato. Jobs linked to them by
            // registration_id are unaffected, since they do not store the position.
            RunChangePositionActionForTable("stemplinger", originalPosition, targetPosition,
                intervals, transaction);
        }

        public void ChangePositionIdForIntervalsOnDeviationCalendarsHistory(long originalPosition, long targetPosition,
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunChangePositionActionForTable("ansatt_avvik_kalender_history", originalPosition, targetPosition,
                intervals, transaction);
        }

        public void ChangePositionIdForIntervalsOnDeviationCalendars(long originalPosition, long targetPosition, 
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunChangePositionActionForTable("ansatt_avvik_kalender", originalPosition, targetPosition,
                intervals, transaction);
        }

        public void ChangePositionIdForIntervalsOnVariableExtras(long originalPosition, long targetPosition, 
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunChangePositionActionForTable("deler_uttak", originalPosition, targetPosition,
                intervals, transaction);
        }

        public void ChangePositionIdForIntervalsOnResultsCorrections(long originalPosition, long targetPosition, 
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunChangePositionActionForTable("resultat_korreksjon", originalPosition, targetPosition,
                intervals, transaction);
        }

        public void ChangePositionIdForIntervalsOnExternalProjectAllocation(long originalPosition, long targetPosition,
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            // The quoted date column is needed here for the same reason as in the matching delete
            // method.
            RunChangePositionActionForTable("ep_project_allocation", originalPosition, targetPosition,
                intervals, transaction, "position_id", "\"date\"");
        }

        public void ChangePositionIdForIntervalsOnExternalProjectAllocationLog(long originalPosition, long targetPosition,
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunChangePositionActionForTable("ep_project_allocation_log", originalPosition, targetPosition,
                intervals, transaction, "position_id", "proj_alloc_day_date");
        }

        public void ChangePositionIdForIntervalsOnExportProjectAllocation(long originalPosition, long targetPosition,
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunChangePositionActionForTable("exp_project_allocation", originalPosition, targetPosition,
                intervals, transaction, "position_id", "\"date\"");
        }

        public void ChangePositionIdForIntervalsOnExportProjectAllocationDay(long originalPosition, long targetPosition,
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunChangePositionActionForTable("exp_project_allocation_day", originalPosition, targetPosition,
                intervals, transaction, "position_id", "project_allocation_date");
        }

        public void ChangePositionIdForIntervalsOnDailyResults(long originalPosition, long targetPosition, 
            List<DateTimeInterval> intervals, ITransactionHelper transaction)
        {
            RunChangePositionActionForTable("daglig_resultat", originalPosition, targetPosition,
                intervals, transaction);
        }

        /// <summary>
        /// Returns, per position id and data type, the rows from the position-keyed tables that
        /// have no valid owner. These are rows of deleted positions, rows lying wholly or partly
        /// outside their position's start-to-end span, and every row of positionIdToFetchAllDataFor
        /// when one is given. Positions and types with no such rows are absent from the result
        /// rather than mapped to empty lists.
        /// </summary>
        public Dictionary<long, Dictionary<PositionDataType, List<PositionData>>> ListDataForPositionsInList(List<long> positionIdsForOwnerlessData,
            long? positionIdToFetchAllDataFor, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIdsForOwnerlessData, positionIdToFetchAllDataFor, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // The helper builds the IN condition for the position ids and is disposed by the using
            // block only after the finally has closed the reader.
            using (var inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "ListDataForPositionsInList"))
            {
                try
                {
                    var sql = ConstructQueryForListingPositionData(positionIdsForOwnerlessData, positionIdToFetchAllDataFor, inPartHelper);
                    // Reader execution follows the same transaction rule as the non-query
                    // statements.
                    dr = transaction == null
                        ? dataHelper.ExecuteReader(CommandType.Text, sql)
                        : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);

                    var returnVal = new Dictionary<long, Dictionary<PositionDataType, List<PositionData>>>();
                    // Rows arrive ordered by position, type, from date and to date, so each list
                    // in the map ends up in ascending date order.
                    while (dr.Read())
                    {
                        PopulateOwnerlessDataMapFromReader(dr, returnVal);
                    }

                    Log.TraceExit(returnVal);
                    return returnVal;
                }
                catch (Exception ex)
                {
                    Log.TraceCatch("Failure listing ownerless data for positions", ex);
                    throw;
                }
                finally
                {
                    // Closes the reader on both success and failure; dr stays null if building the
                    // query or ExecuteReader threw.
                    if (dr != null) dr.Close();
                }
            }
        }

        /// <summary>
        /// Reads one row by column index, relying on the select order position_id, from_date,
        /// to_date, data_type. It appends a PositionData to the list for that position and type,
        /// creating the inner dictionary and the list the first time that key appears.
        /// </summary>
        private void PopulateOwnerlessDataMapFromReader(IDataReader dr,
            Dictionary<long, Dictionary<PositionDataType, List<PositionData>>> dataMap)
        {
            var positionId = DataHelper.Null2LongMin(dr[0]);
            var fromDate = DataHelper.Null2EmptyDateTime(dr[1]);
            var toDate = DataHelper.Null2NullableDateTime(dr[2]);
            // data_type holds the enum member name written into each SELECT by interpolating the
            // enum value, so Enum.Parse maps it back. A name not defined in PositionDataType makes
            // Enum.Parse throw, which aborts the whole listing through the caller's catch.
            var dataType = (PositionDataType)System.Enum.Parse(typeof(PositionDataType),
                DataHelper.Null2NullString(dr[3]));

            Dictionary<PositionDataType, List<PositionData>> dataMapForPosition;
            if (!dataMap.TryGetValue(positionId, out dataMapForPosition))
            {

                dataMapForPosition = new Dictionary<PositionDataType, List<PositionData>>();
                dataMap.Add(positionId, dataMapForPosition);
            }

            List<PositionData> positionDataList;
            if (!dataMapForPosition.TryGetValue(dataType, out positionDataList))
            {
                positionDataList = new List<PositionData>();
                dataMapForPosition.Add(dataType, positionDataList);
            }

            var positionData = new PositionData()
            {
                DataType = dataType,
                FromDate = fromDate,
                ToDate = toDate,
                PositionId = positionId
            };

            positionDataList.Add(positionData);
        }

        /// <summary>
        /// Builds an OR chain with one inclusive BETWEEN test per interval. For two intervals A and
        /// B with only a from-date column it yields c BETWEEN A.start AND A.end OR c BETWEEN
        /// B.start AND B.end. Every caller wraps the result in parentheses so the ORs stay inside
        /// their own group. An empty list yields an empty string.
        /// </summary>
        private string GetIntervalsQuery(List<DateTimeInterval> intervals, string fromDateColumn, string toDateColumn = null)
        {
            string sql = "";
            bool first = true;
            // Used in place of a null to-date, so open-ended rows compare as ending on
            // DateTime.MaxValue.Date.
            var endOfIndefiniteDate = DataHelper.DateTime2dbDateTimeStringFormat(DateTime.MaxValue.Date);
            foreach (var interval in intervals)
            {
                var startAsString = DataHelper.DateTime2dbDateTimeStringFormat(interval.Start);
                var endAsString = DataHelper.DateTime2dbDateTimeStringFormat(interval.End);
                if (!first)
                {
                    sql += " OR ";
                }

                sql += fromDateColumn + " BETWEEN " + startAsString + " AND " + endAsString;
                // With a to-date column, both ends of a row must lie in the same interval. Because
                // SQL binds AND tighter than OR, each interval's two tests group together without
                // extra parentheses.
                if (!string.IsNullOrEmpty(toDateColumn))
                {
                    var toDateQueryPart = "(CASE WHEN " + toDateColumn + " IS NULL THEN " + endOfIndefiniteDate + " ELSE " + toDateColumn + " END)";
                    sql += " AND " + toDateQueryPart + " BETWEEN " + startAsString + " AND " + endAsString;
                }
                first = false;
            }
            return sql;
        }

        /// <summary>
        /// Plain tables get position = id AND (intervals). The three DBTables tables instead apply
        /// the position and date columns to a related table inside a subquery. The default
        /// toDateColumn of "" behaves like null, since the interval builder checks IsNullOrEmpty.
        /// </summary>
        private string GetDeleteQueryForDeletePositionDataAction(string tableName, string positionIdColumn, string fromDateColumn,
            long positionId, List<DateTimeInterval> intervals, string toDateColumn = "")
        {
            string sql = "DELETE FROM " + tableName + " WHERE";
            var query = GetIntervalsQuery(intervals, fromDateColumn, toDateColumn);

            if (tableName == DBTables.RegistrationJobs)
            {
                // Position and dates are tested on stemplinger, and jobs are removed by matching
                // registration_id against stemplinger.sekvensnummer.
                sql += $" registration_id IN (SELECT sekvensnummer FROM stemplinger WHERE {positionIdColumn} = {positionId} AND ({query}))";
            }
            else if(tableName == DBTables.ShiftShiftRequest)
            {
                // The position filter stays on shift_shift_request, while the dates come from the
                // published shift with the same shift_id.
                sql += $" {positionIdColumn} = {positionId} AND shift_id IN (SELECT shift_id FROM shift_published_shift WHERE ({query}))";
            }
            else if(tableName == DBTables.PlannedAbsenceApprovalStatusChange)
            {
                // Status changes are matched through planned_absence_id = planlagt_fravaer.unikid,
                // with the range test applied to the absence's from and to dates.
                sql += $" planned_absence_id IN (SELECT unikid FROM planlagt_fravaer WHERE {positionIdColumn} = {positionId} AND ({query}))";
            }
            else
            {
                sql += $" {positionIdColumn} = {positionId} AND ({query})";
            }

            return sql;
        }

        /// <summary>
        /// Produces UPDATE t SET col = target {beforeWhere} WHERE col = original AND (intervals)
        /// {additionalWhere}. Because the WHERE tests the old id, rows already on targetPosition
        /// are untouched, and a second run with the same arguments changes nothing more.
        /// </summary>
        private string GetUpdateQueryForUpdatePositionAction(string tableName, string positionIdColumn, string dateColumn, long originalPosition,
            long targetPosition, List<DateTimeInterval> intervals, string additionalWhere = "", string beforeWhere = "")
        {
            var query = GetIntervalsQuery(intervals, dateColumn);
            if (tableName == DBTables.ShiftShiftRequest)
            {
                query = "shift_id IN (SELECT shift_id FROM shift_published_shift WHERE (" + query + "))";
            }
            var sql = $"UPDATE {tableName} SET {positionIdColumn} = {targetPosition} {beforeWhere} WHERE {positionIdColumn} = {originalPosition} AND ({query}) {additionalWhere}";
            return sql;
        }

        /// <summary>
        /// Produces one SELECT per PositionDataType member in enum declaration order, except
        /// CalculatedAbsence, which adds none. A member without a case throws
        /// NotImplementedException, so each new enum member needs a case here before any listing
        /// can run.
        /// </summary>
        private List<string> ListQueryPartsForPositionDataTables()
        {
            var queryParts = new List<string>();
            foreach (var dataType in System.Enum.GetValues(typeof(PositionDataType)))
            {
                switch ((PositionDataType) dataType)
                {
                    case PositionDataType.Registrations:
                        queryParts.Add(GetRegistrationsPart());
                        break;
                    case PositionDataType.AnsattDato:
                        queryParts.Add(GetAnsattDatoPart());
                        break;
                    case PositionDataType.AnsattDatoJobb:
                        queryParts.Add(GetAnsattDatoJobbPart());
                        break;
                    case PositionDataType.DailyResults:
                        queryParts.Add(GetDailyResultsPart());
                        break;
                    case PositionDataType.PublishedShift:
                        queryParts.Add(GetPublishedShiftsPart());
                        break;
                    case PositionDataType.VariableExtras:
                        queryParts.Add(GetVariableExtrasPart());
                        break;
                    case PositionDataType.ResultsCorrections:
                        queryParts.Add(GetResultsCorrectionsPart());
                        break;
                    case PositionDataType.DeviationsCalendars:
                        queryParts.Add(GetDeviationsCalendarsPart());
                        break;
                    case PositionDataType.DeviationsCalendarsHistory:
                        queryParts.Add(GetDeviationsCalendarsHistoryPart());
                        break;
                    case PositionDataType.SickLeave:
                        queryParts.Add(GetSickLeavePart());
                        break;
                    case PositionDataType.ShiftRequest:
                        queryParts.Add(GetShiftRequestPart());
                        break;
                    case PositionDataType.ShiftReserve:
                        queryParts.Add(GetShiftReservePart());
                        break;
                    case PositionDataType.ExportProjectAllocationDay:
                        queryParts.Add(GetExportProjectAllocationDayPart());
                        break;
                    case PositionDataType.ExportProjectAllocation:
                        queryParts.Add(GetExportProjectAllocationPart());
                        break;
                    case PositionDataType.ExternalProjectAllocationLog:
                        queryParts.Add(GetExternalProjectAllocationLogPart());
                        break;
                    case PositionDataType.ExternalProjectAllocation:
                        queryParts.Add(GetExternalProjectAllocationPart());
                        break;
                    case PositionDataType.PlannedAbsence:
                        queryParts.Add(GetPlannedAbsencePart());
                        break;
                    case PositionDataType.WorkScheduleOverviewDay:
                        queryParts.Add(GetWorkScheduleOverviewDayPart());
                        break;
                    case PositionDataType.CalculatedAbsence:
                        break;
                    default:
                        throw new NotImplementedException();
                }

            }
            return queryParts;
        }

        /// <summary>
        /// Every part selects position_id, from_date, to_date and data_type in that order, so the
        /// parts can be joined with UNION, which also drops duplicate rows. Each combined row is
        /// then joined to its employee_position row and kept only if it passes the ownership test.
        /// </summary>
        private string ConstructQueryForListingPositionData(List<long> positionIdsForOwnerlessData, long? positionIdToFetchAllDataFor, SqlInPartHelper inPartHelper)
        {
            var queryParts = ListQueryPartsForPositionDataTables();
            var union = string.Join(" UNION ", queryParts);

            // The lower bound comes from PublicConstants and the upper is DateTime.MaxValue.Date.
            // A row must start no later than the upper bound and either end no earlier than the
            // lower bound or have no end.
            var startOfIndefiniteDate = DataHelper.DateTime2dbDateTimeStringFormat(PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
            var endOfIndefiniteDate = DataHelper.DateTime2dbDateTimeStringFormat(DateTime.MaxValue.Date);
            var dateString = DataHelper.DateTime2dbDateTimeStringFormat(DateTime.MaxValue.Date);
            // Both fragments are raw SQL placed inside the join condition, so the position filter
            // and the fetch-all exception are checked for each joined row.
            var positionPart = GetPositionInPart(positionIdsForOwnerlessData, positionIdToFetchAllDataFor, inPartHelper);
            var allDataPart = GetPositionsToFetchAllDataPart(positionIdToFetchAllDataFor);
            // A position with no end date is treated as running until DateTime.MaxValue.Date.
            var endDatePart = "CASE WHEN ep.position_end_date IS NULL THEN " + endOfIndefiniteDate + " ELSE ep.position_end_date END";

            // For a position spanning S to E that is not deleted: a single-day row inside S..E is
            // dropped, while a single-day row before S or after E is kept. A ranged row from S-2
            // to S+3 is kept by the last branch, because it overlaps the span but starts before
            // it. A ranged row wholly inside S..E is dropped. Single-day rows have equal from and
            // to dates and never use that last branch.
            return "SELECT a.position_id, a.from_date, a.to_date, a.data_type FROM (" + union + @") a
            INNER JOIN employee_position ep ON a.position_id = ep.position_id " + positionPart + @" AND
                a.from_date <= " + dateString + @" AND (a.to_date IS NULL OR a.to_date >= " + startOfIndefiniteDate + @") AND /*Requested data must overlap with positions intervals*/
                (   ep.deleted = 1  /*Position must either be deleted or be included in the list of positions to fetch all data for*/ 
                    " + allDataPart + @" OR /*Or the data must exist outside the positions work interval */
                    /*Data must end before the position starts*/
                    (a.to_date < ep.position_start_date 
                        OR
                    /*or data must start after the position ends*/
                    CAST(a.from_date as date) > " + endDatePart + @"
                        OR
                    (a.from_date <> a.to_date /*data is interval type*/ 
                        AND a.from_date <= " + endDatePart + @" AND a.to_date >= ep.position_start_date /* interval overlaps position start-end-date range */
                        AND (a.from_date < ep.position_start_date OR a.to_date > " + endDatePart + @") /* data extends outside of position start-end-date range */
                        )
                    )
                ) ORDER BY a.position_id ASC, a.data_type ASC, a.from_date ASC, a.to_date ASC";
        }

        /// <summary>
        /// Returns an OR term that lets every row of that one position pass the ownership test, or
        /// an empty string when no id is given.
        /// </summary>
        private string GetPositionsToFetchAllDataPart(long? positionIdToFetchAllDataFor)
        {
            var allDataPart = "";
            if (positionIdToFetchAllDataFor.HasValue)
            {
                allDataPart = string.Format(" OR (ep.position_id = {0})", positionIdToFetchAllDataFor.Value);
            }
            return allDataPart;
        }

        /// <summary>
        /// A null list returns an empty string, which leaves the join without any position
        /// restriction; an empty list with no fetch-all id does the same. Otherwise the fetch-all
        /// id is added to positionIds unless already present. Since positionIds is the caller's own
        /// list object, the caller sees the addition. The helper then turns the ids into a
        /// condition on ep.position_id.
        /// </summary>
        private string GetPositionInPart(List<long> positionIdsForOwnerlessData, long? positionIdToFetchAllDataFor,
            SqlInPartHelper inPartHelper)
        {
            var positionPart = "";
            if (positionIdsForOwnerlessData == null)
            {
                return positionPart;
            }
            if (!positionIdsForOwnerlessData.IsNullOrEmpty() || positionIdToFetchAllDataFor.HasValue)
            {
                var positionIds = positionIdsForOwnerlessData ?? new List<long>();
                if (positionIdToFetchAllDataFor.HasValue && !positionIds.Contains(positionIdToFetchAllDataFor.Value))
                {
                    positionIds.Add(positionIdToFetchAllDataFor.Value);
                }

                var positionInPart = inPartHelper.GetInPart(positionIds, "ep.position_id");
                positionPart = " AND (" + positionInPart + ")";
            }
            return positionPart;
        }

        /// <summary>
        /// Shorthand for tables keyed by ansatt_nr and dato; dateColumn2 becomes the to-date column
        /// when given.
        /// </summary>
        private string GetOwnerlessDataQueryListAnsattNrDato(PositionDataType type, string tableName, string dateColumn2 = null)
        {
            return GetOwnerlessDataQueryList("ansatt_nr", "dato", type, tableName, dateColumn2);
        }

        /// <summary>
        /// Builds the common four-column SELECT for one table. Without a to-date column, to_date
        /// repeats from_date, which marks the row as single-day for the main query. With one, a
        /// null to-date becomes DateTime.MaxValue.Date, so to_date is never null in the union. The
        /// type is written as a quoted literal of the enum name.
        /// </summary>
        private string GetOwnerlessDataQueryList(string positionIdColumn, string fromDateColumn, PositionDataType type,
            string tableName, string toDateColumn = null)
        {
            string lastDateColumnUsed;
            if (toDateColumn == null)
            {
                lastDateColumnUsed = fromDateColumn;
            }
            else
            {
                string dateString = DataHelper.DateTime2dbDateTimeStringFormat(DateTime.MaxValue.Date);
                lastDateColumnUsed = "CASE WHEN " + toDateColumn + " IS NULL THEN " + dateString + " ELSE " + toDateColumn+ " END";
            }
            return $@"SELECT {positionIdColumn} as position_id, {fromDateColumn} as from_date, 
                {lastDateColumnUsed} as to_date, '{type}' as data_type FROM {tableName}";
        }

        private string GetDeviationsCalendarsHistoryPart()
        {
            return GetOwnerlessDataQueryListAnsattNrDato(PositionDataType.DeviationsCalendarsHistory, "ansatt_avvik_kalender_history");
        }

        private string GetDeviationsCalendarsPart()
        {
            return GetOwnerlessDataQueryListAnsattNrDato(PositionDataType.DeviationsCalendars, "ansatt_avvik_kalender");
        }

        private string GetResultsCorrectionsPart()
        {
            return GetOwnerlessDataQueryListAnsattNrDato(PositionDataType.ResultsCorrections, "resultat_korreksjon");
        }

        private string GetVariableExtrasPart()
        {
            return GetOwnerlessDataQueryListAnsattNrDato(PositionDataType.VariableExtras, "deler_uttak");
        }

        private string GetShiftReservePart()
        {
            return GetOwnerlessDataQueryList("position_id", "reserve_date", PositionDataType.ShiftReserve, "shift_reserve_date");
        }

        /// <summary>
        /// shift_shift_request has no date column, so each request takes its published shift's
        /// shift_date as both from and to date. A request whose shift is missing from
        /// shift_published_shift is dropped by the inner join.
        /// </summary>
        private string GetShiftRequestPart()
        {
            return $@"SELECT ssr.position_id, sps.shift_date as from_date, sps.shift_date as to_date, 
                '{PositionDataType.ShiftRequest}' as data_type FROM shift_published_shift sps
                INNER JOIN shift_shift_request ssr ON sps.shift_id = ssr.shift_id";
        }

        private string GetPublishedShiftsPart()
        {
            // substitution_for serves as the position column, so a published shift is attributed
            // to the position it substitutes for. Shifts with no substitution_for cannot match
            // employee_position in the main join and never appear.
            return GetOwnerlessDataQueryList("substitution_for", "shift_date", PositionDataType.PublishedShift, "shift_published_shift");
        }

        private string GetDailyResultsPart()
        {
            return GetOwnerlessDataQueryListAnsattNrDato(PositionDataType.DailyResults, "daglig_resultat");
        }

        private string GetAnsattDatoJobbPart()
        {
            return GetOwnerlessDataQueryListAnsattNrDato(PositionDataType.AnsattDatoJobb, "ansatt_dato_jobb");
        }

        private string GetAnsattDatoPart()
        {
            return GetOwnerlessDataQueryListAnsattNrDato(PositionDataType.AnsattDato, "ansatt_dato");
        }

        private string GetPlannedAbsencePart()
        {
            // Planned absences are ranged rows from planlagt_fravaer_fra_dato to
            // planlagt_fravaer_til_dato, with an open end read as DateTime.MaxValue.Date.
            return GetOwnerlessDataQueryList("ansatt_nr", "planlagt_fravaer_fra_dato", PositionDataType.PlannedAbsence, "planlagt_fravaer", "planlagt_fravaer_til_dato");
        }

        private string GetSickLeavePart()
        {
            // Sick leave is listed as ranged rows from avvik_fradato to avvik_tildato, matching
            // the columns its delete method uses.
            return GetOwnerlessDataQueryList("ansatt_nr", "avvik_fradato", PositionDataType.SickLeave, "ansatt_avvik", "avvik_tildato");
        }

        private string GetExternalProjectAllocationPart()
        {
            // The quoted date column is used here as well, so the listing and the delete and
            // change methods read the same column.
            return GetOwnerlessDataQueryList("position_id", "\"date\"", PositionDataType.ExternalProjectAllocation, "ep_project_allocation");
        }

        private string GetExternalProjectAllocationLogPart()
        {
            return GetOwnerlessDataQueryList("position_id", "proj_alloc_day_date", PositionDataType.ExternalProjectAllocationLog, "ep_project_allocation_log");
        }

        private string GetExportProjectAllocationDayPart()
        {
            return GetOwnerlessDataQueryList("position_id", "project_allocation_date", PositionDataType.ExportProjectAllocationDay, "exp_project_allocation_day");
        }

        private string GetExportProjectAllocationPart()
        {
            return GetOwnerlessDataQueryList("position_id", "\"date\"", PositionDataType.ExportProjectAllocation, "exp_project_allocation");
        }

        private string GetRegistrationsPart()
        {
            // Registrations are listed through the general builder with explicit ansatt_nr and
            // dato; the result is the same as the shorthand.
            return GetOwnerlessDataQueryList("ansatt_nr", "dato", PositionDataType.Registrations, "stemplinger");
        }

        /// <summary>
        /// Each day of an overview row is reported as a single-day row for that row's position.
        /// Overview rows with no days drop out through the inner join.
        /// </summary>
        private static string GetWorkScheduleOverviewDayPart()
        {
            return $@"SELECT row.position_id, day.date as from_date, day.date as to_date, 
                '{PositionDataType.WorkScheduleOverviewDay}' as data_type FROM work_schedule_overview_row row
                INNER JOIN work_schedule_overview_day day ON day.overview_row_id = row.id";
        }
    }
}
