/*
 * Reads, filters, writes, rewrites and deletes audit log entries in the audit_log table and their
 * data items in audit_log_data. It also looks up display data for employees, positions and bruker
 * rows. Most methods build SQL text with parameter names from DataHelper and run it through an
 * IDataHelper, either on its own or inside the caller's transaction when one is passed, then close
 * the reader in a finally block. The filtered listing fills a SELECT template with optional
 * columns and joins, then appends WHERE fragments, an ORDER BY and OFFSET/FETCH paging; the
 * fragment builders that need parameters add them to one list passed by ref. Data rows are deleted
 * through subqueries over audit_log, so each such delete has to run before the audit_log delete
 * with the same condition.
 */
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo.AuditLog;
using Calmeria.DataAccess.AuditLog;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Calmeria.DataAccess.Konfigurasjon
{
    /// <summary>
    /// Derives from AbstractDataAccess, whose BatchInsert and BatchInsertAndSetItemIds the save
    /// methods use. The class has only static fields, so instances keep no state between calls.
    /// Methods that read or write get a fresh data helper from DataHelper.GetDataHelperObject on
    /// each call.
    /// </summary>
    public class AuditLogSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Shared by all instances. Public methods bracket their work with TraceEntry and
        /// TraceExit, and the reading methods also call TraceCatch before rethrowing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AuditLogSqlDB));
        /// <summary>
        /// The SQL LIKE wildcard that ListParsedFilters puts around or after search terms. A "*"
        /// typed by the user is removed there, not turned into this character.
        /// </summary>
        private const string WildcardForDb = "%";
        public const int MaxNrOfDataInstancesToFetchWithFilters = 1;

        /// <summary>
        /// Get an audit log cargo with all its data for a given database entry id
        /// </summary>
        /// <param name="entryId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public AuditLogCargo GetLogEntryWithDataById(long entryId, ITransactionHelper transaction)
        {
            Log.TraceEntry(entryId, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // The LEFT JOIN returns one row per data item of the entry. An entry without data
            // gives a single row whose data columns are null. The loop below therefore has to fold
            // several rows into one cargo. Only the id is passed as a parameter.
            string query = @"
        SELECT al.log_id, al.audit_date_time, al.subject_type, al.subject_employee_id, al.subject_position_id,
            al.subject_system_name, al.subject_bruker_id, al.event_type, al.target_type, al.target_employee_id, al.target_position_id,
            al.target_system_name, al.target_bruker_id, al.event_applies_to_date, ald.data_before, ald.data_after, ald.data_key,
            ald.data_key_suffix, al.original_subject
        FROM audit_log al
        LEFT JOIN audit_log_data ald ON ald.log_id = al.log_id
        WHERE al.log_id = " + DataHelper.GetParameterName("entryId");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                        DataHelper.GetParameter("entryId", entryId)
                };

                // A null transaction runs the query on its own; otherwise it runs inside the
                // caller's transaction. Every other database call in this class uses the same
                // choice.
                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                    : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                // The typed properties read below come from this wrapper. ExecuteAuditLogQuery
                // uses the same wrapper on a query that selects the same header columns, with
                // nulls in the data columns.
                AuditLogReader auditReader = new AuditLogReader(reader);

                // Stays null when no row has the given id, so an unknown id makes the method
                // return null rather than throw.
                AuditLogCargo cargo = null;

                while (auditReader.Read())
                {
                    // The header columns repeat on every joined row, so the identities and the
                    // cargo are built only from the first row.
                    if (cargo == null)
                    {
                        AuditIdentity subject = new AuditIdentity(auditReader.SubjectSystemName, auditReader.SubjectType, auditReader.SubjectEmployeeId, auditReader.SubjectBrukerId, auditReader.SubjectPositionId);
                        AuditIdentity target = new AuditIdentity(auditReader.TargetSystemName, auditReader.TargetType, auditReader.TargetEmployeeId, auditReader.TargetBrukerId, auditReader.TargetPositionId);
                        cargo = new AuditLogCargo(auditReader.LogId, auditReader.AuditDateTime, auditReader.EventAppliesToDate, subject, target, auditReader.EventType, new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>(), auditReader.OriginalSubject);
                    }
                    // A null DataKey marks the lone row that the LEFT JOIN produces for an entry
                    // without data. That row adds no item, so Data stays empty.
                    if (auditReader.DataKey.HasValue)
                    {
                        // Several rows can carry the same key, so items are grouped in a list per
                        // key. For example, rows with keys A, A, B give two dictionary entries
                        // holding two items and one item.
                        if (!cargo.Data.ContainsKey(auditReader.DataKey.Value))
                        {
                            cargo.Data.Add(auditReader.DataKey.Value, new List<AuditLogCargoData>());
                        }
                        cargo.Data[auditReader.DataKey.Value].Add(new AuditLogCargoData(auditReader.DataBefore, auditReader.DataAfter, auditReader.DataKeySuffix));
                    }
                }

                Log.TraceExit(cargo);

                return cargo;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure fetching audit log cargo with data by id", e);
                // A bare throw keeps the original stack trace after the failure is logged.
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the reader is closed even when reading a
                // row throws.
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Create a map of audit log employee info for the given employee ids
        /// </summary>
        /// <param name="employeeIds"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public Dictionary<int, AuditLogEmployeeInfo> ListEmployeeMapForEmployeeIds(List<int> employeeIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeIds, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // {0} is replaced by the IN condition built below. The parentheses keep that condition
            // a single boolean term.
            string query = @"
        SELECT employee_id, external_employee_id, first_name, last_name FROM employee WHERE ({0})";

            try
            {
                // No parameters are passed to ExecuteReader for this query, so the condition
                // returned here must carry the id values in the SQL text itself.
                string whereIn = SQLHelper.ExpandInClause("employee_id IN ({0})", employeeIds);

                string finalQuery = string.Format(query, whereIn);

                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, finalQuery)
                    : dh.ExecuteReader(transaction, CommandType.Text, finalQuery);

                Dictionary<int, AuditLogEmployeeInfo> map = new Dictionary<int, AuditLogEmployeeInfo>();

                while (reader.Read())
                {
                    // Columns are read by position, so this order must match the SELECT list: id,
                    // external id, first name, last name.
                    int empId = DataHelper.Null2IntMin(reader[0]);
                    long extEmpId = DataHelper.Null2LongMin(reader[1]);
                    string firstName = DataHelper.Null2EmptyString(reader[2]);
                    string lastName = DataHelper.Null2EmptyString(reader[3]);

                    AuditLogEmployeeInfo info = new AuditLogEmployeeInfo(firstName, lastName, empId, extEmpId);

                    // Dictionary.Add throws ArgumentException if the same employee id comes back
                    // twice, which ends the call through the catch below.
                    map.Add(empId, info);
                }

                Log.TraceExit(map);

                return map;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing positions map", e);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Create a map of audit log employee info for the given position ids
        /// </summary>
        /// <param name="positionIds"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public Dictionary<long, AuditLogEmployeeInfo> ListPositionMapForPositionIds(List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // The position filter sits in the INNER JOIN's ON clause. Only employee_position rows
            // whose position is in the list and that have a matching employee survive. Positions
            // without such a row are simply missing from the returned map.
            string query = @"
        SELECT ep.position_id, ep.employee_id, e.external_employee_id, e.first_name, e.last_name FROM employee_position ep
        INNER JOIN employee e ON e.employee_id = ep.employee_id AND ({0})";

            try
            {
                string whereIn = SQLHelper.ExpandInClause("ep.position_id IN ({0})", positionIds);

                string finalQuery = string.Format(query, whereIn);

                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, finalQuery)
                    : dh.ExecuteReader(transaction, CommandType.Text, finalQuery);

                Dictionary<long, AuditLogEmployeeInfo> map = new Dictionary<long, AuditLogEmployeeInfo>();

                while (reader.Read())
                {
                    // Read by position in SELECT order: position id, employee id, external id,
                    // first name, last name.
                    long posId = DataHelper.Null2LongMin(reader[0]);
                    int empId = DataHelper.Null2IntMin(reader[1]);
                    long extEmpId = DataHelper.Null2LongMin(reader[2]);
                    string firstName = DataHelper.Null2EmptyString(reader[3]);
                    string lastName = DataHelper.Null2EmptyString(reader[4]);

                    AuditLogEmployeeInfo info = new AuditLogEmployeeInfo(firstName, lastName, empId, extEmpId);

                    // Keyed by position id. If two employee_position rows share a listed position,
                    // the second Add throws and the call fails.
                    map.Add(posId, info);
                }

                Log.TraceExit(map);

                return map;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing positions map", e);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Create a map of bruker for bruker ids
        /// </summary>
        /// <param name="brukerIds"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public Dictionary<string, string> ListBrukerMapForBrukerIds(List<string> brukerIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerIds, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            string query = @"SELECT bruker_id, bruker_navn FROM bruker WHERE ({0})";

            try
            {
                // Unlike the two lookups above, the ids are de-duplicated and sent as parameters.
                // The column is wrapped in LOWER, so the stored ids are compared in lower case.
                QueryWithParameters where = SQLHelper.ExpandInClauseAndParameterList<string>("LOWER(bruker_id) IN ({0})", brukerIds.Distinct());

                string finalQuery = string.Format(query, where.Query);

                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, finalQuery, where.Parameters.ToArray())
                    : dh.ExecuteReader(transaction, CommandType.Text, finalQuery, where.Parameters.ToArray());

                Dictionary<string, string> map = new Dictionary<string, string>();

                while (reader.Read())
                {
                    // Keys are lower-cased to match the LOWER comparison, so callers look up the
                    // map with lower-case ids. Two rows whose ids differ only in case would
                    // collide here and make Add throw.
                    string brukerId = DataHelper.Null2EmptyString(reader[0]).ToLowerInvariant();
                    string brukerNavn = DataHelper.Null2EmptyString(reader[1]);

                    map.Add(brukerId, brukerNavn);
                }

                Log.TraceExit(map);

                return map;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing bruker map", e);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Get a map of logIds with a value of the number of entries for each given log_id
        /// </summary>
        /// <param name="logIds"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public Dictionary<long, int> GetMapOfLogIdsWithNrOfOverallDataTheyHave(List<long> logIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(logIds, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            try
            {
                string logIdInPart = SQLHelper.ExpandInClause("log_id IN ({0})", logIds);

                // GROUP BY returns a row only for log ids that have data. Ids without any
                // audit_log_data rows are missing from the map rather than mapped to 0. For
                // example, ids 5 and 6, where 5 has three data rows, give {5: 3}.
                string query = @"SELECT log_id, COUNT(*) as data_count_all FROM audit_log_data WHERE (" + logIdInPart + ") GROUP BY log_id";

                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, query)
                    : dh.ExecuteReader(transaction, CommandType.Text, query);

                Dictionary<long, int> map = new Dictionary<long, int>();

                while (reader.Read())
                {
                    long logId = DataHelper.Null2LongMin(reader[0]);
                    int data = DataHelper.Null2IntMin(reader[1]);

                    map.Add(logId, data);
                }

                Log.TraceExit(map);

                return map;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing audit entry data count map for log ids", e);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Lists data for given log_ids, but only when log_id has only one data entry (no dual data items allowed). 
        /// </summary>
        /// <param name="filter">Must have use of DataFilter, because if not, there is no need to use this method</param>
        /// <param name="logIds"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public Dictionary<long, AuditLogDataMap> ListFilteredAuditLogDataForIdsWithOneDataItem(AuditLogFilter filter, List<long> logIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(filter, logIds, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            try
            {
                // One list receives the parameters of both GetDataFilterSearchParts calls below,
                // and the query is run with all of them.
                List<IDataParameter> whereParameters = new List<IDataParameter>();

                string logIdInPart = SQLHelper.ExpandInClause("log_id IN ({0})", logIds);

                // The same data filter is built twice: once with no prefix for the subquery and
                // once with "ald." for the outer select. Each build draws new GUID fragments in
                // GetDataKeySearchParts and ListParsedFilters, so the two calls add different
                // parameter names carrying the same values. A null DataFilter yields "" from both
                // calls, but a null filter itself throws here.
                string dataInnerWherePart = GetDataFilterSearchParts(filter.DataFilter, ref whereParameters, "");
                string dataOuterWherePart = GetDataFilterSearchParts(filter.DataFilter, ref whereParameters, "ald.");

                // The subquery counts, per listed log id, the data rows that pass the data filter.
                // The join keeps log ids whose count is exactly 1, and the outer WHERE applies the
                // filter again so that only that row is returned. For example, a log with rows A
                // and B where only A matches returns A; if both match, the count is 2 and the log
                // is dropped. With no data conditions, only logs with exactly one data row remain.
                string query = string.Format(@"                
                SELECT ald.log_id, ald.data_key, ald.data_before, ald.data_after, ald.data_key_suffix FROM audit_log_data ald 
                -- Join against the subquery that returns the number of results per this query
                INNER JOIN (
	                SELECT log_id, COUNT(*) result_count FROM audit_log_data WHERE ({0}) {1} GROUP BY log_id
                ) log_count ON log_count.log_id = ald.log_id AND log_count.result_count = {2}
                WHERE 1=1 {3}",
                    logIdInPart,
                    // Inner where part
                    dataInnerWherePart,
                    // The "OneDataItem" part
                    1,
                    // Outer where part
                    dataOuterWherePart);

                // No parameters means null rather than an empty array is passed to ExecuteReader;
                // ExecuteAuditLogQuery makes the same choice.
                IDataParameter[] parameters = whereParameters.Count > 0
                    ? whereParameters.ToArray()
                    : null;

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters)
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                Dictionary<long, AuditLogDataMap> map = new Dictionary<long, AuditLogDataMap>();

                while (reader.Read())
                {
                    long logId = DataHelper.Null2LongMin(reader[0]);
                    string dataKey = DataHelper.NullOrEmpty2NullString(reader[1]);
                    string dataBefore = DataHelper.NullOrEmpty2NullString(reader[2]);
                    string dataAfter = DataHelper.NullOrEmpty2NullString(reader[3]);
                    string dataKeySuffix = DataHelper.NullOrEmpty2NullString(reader[4]);

                    // Add map entry if log id does not exist
                    AuditLogDataMap currentDataMap;
                    // The first row seen for a log id creates its map entry. Later rows for the
                    // same id are added to that entry's list.
                    if (!map.TryGetValue(logId, out currentDataMap))
                    {
                        currentDataMap = new AuditLogDataMap(0, new List<AuditLogDataCargo>());
                        map.Add(logId, currentDataMap);
                    }

                    // Mappings for the data key for all old data keys to the new data key
                    dataKey = AuditLogLegacyNameMapper.GetCurrentDataKeyName(dataKey);

                    // Enum.Parse is case-sensitive in this overload. It throws for any name, after
                    // legacy mapping, that is not an AuditLogDataKey member, and that fails the
                    // whole call through the catch below.
                    AuditLogDataKey key = (AuditLogDataKey)Enum.Parse(typeof(AuditLogDataKey), dataKey);

                    AuditLogDataCargo cargo = new AuditLogDataCargo(logId, key, dataBefore, dataAfter, dataKeySuffix);

                    // Add data entry
                    currentDataMap.DataList.Add(cargo);
                }

                Log.TraceExit(map);

                return map;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing log data for log ids", e);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Gets a list of filtered audit log entries with no data
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<AuditLogCargo> ListFilteredLogEntriesWithoutData(AuditLogFilter filter, List<long> restrictToPositionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(filter, restrictToPositionIds, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            // Placeholders: {0} external employee id columns used for name ordering, {1} and {2}
            // the subject and target name expressions, {3} the event type CASE, {4} the LEFT
            // JOINs. Each non-empty fill starts with a comma or a newline, so blanks leave valid
            // SQL. The data columns are selected as null to keep the same column list as
            // GetLogEntryWithDataById. WHERE 1=1 lets every filter fragment begin with AND.
            const string query = @"
        SELECT al.log_id, al.audit_date_time, al.subject_type, al.subject_employee_id, al.subject_position_id,
            al.subject_system_name, al.subject_bruker_id, al.event_type, al.target_type, al.target_employee_id, al.target_position_id,
            al.target_system_name, al.target_bruker_id, al.event_applies_to_date, null as data_key, null as data_after, null as data_before,
            null as data_key_suffix, al.original_subject {0} {1} {2} {3}
        FROM audit_log al {4}
        WHERE 1=1";

            try
            {
                // ConstructAuditLogQuery fills this list through a ref. The helpers append in a
                // fixed order, and the list's order is the order the parameters are passed.
                List<IDataParameter> parameters = new List<IDataParameter>();

                // Special formatting to only select top logs with a search in them

                string finalQuery = ConstructAuditLogQuery(filter, query, ref parameters);

                // If we are restricting to a limited set of positions we use a different query modification
                // to reduce the time spent since the IN-part is often very heavy
                if (restrictToPositionIds != null)
                {
                    // A null list means no restriction. An empty list means no position is
                    // allowed, so an empty result is returned without touching the database.
                    if (restrictToPositionIds.Count == 0)
                    {
                        // Shortcut - no positions means no results
                        Log.TraceExit(new List<AuditLogCargo>());
                        return new List<AuditLogCargo>();
                    }

                    // The using block disposes the helper only after ExecuteAuditLogQuery below
                    // has run, so the IN parts it produced are used while it is still alive.
                    using (SqlInPartHelper partHelper = new SqlInPartHelper(transaction, 200, 1000, "ListFilteredLogEntriesWithoutData"))
                    {
                        // Two IN parts are built from the same ids. One matches entries whose
                        // target position is listed. The other feeds a subquery of employees
                        // holding a listed position in rows with deleted = 0, so entries that
                        // target such an employee directly are included as well.
                        string inPartTarget = partHelper.GetInPart(restrictToPositionIds, "al.target_position_id");
                        string inPartEp = partHelper.GetInPart(restrictToPositionIds, "ep.position_id");

                        string inPartClause = @"
                AND (
                    " + inPartTarget + @"
                    OR al.target_employee_id IN (
                        SELECT DISTINCT ep.employee_id
                        FROM employee_position ep
                        WHERE " + inPartEp + @"
                          AND ep.deleted = 0
                    )
                )";

                        // ConstructAuditLogQuery always appends " ORDER BY ", so the clause is
                        // inserted just before it and stays inside the WHERE. For example, "...
                        // AND (al.event_type IN (...)) ORDER BY al.audit_date_time ..." becomes
                        // "... AND (al.event_type IN (...)) AND (al.target_position_id IN ... OR
                        // ...) ORDER BY ...". The append branch runs only when the text is not
                        // found.
                        int orderByIndex = finalQuery.IndexOf(" ORDER BY ", StringComparison.OrdinalIgnoreCase);
                        if (orderByIndex > 0)
                        {
                            finalQuery = finalQuery.Insert(orderByIndex, inPartClause);
                        }
                        else
                        {
                            finalQuery += inPartClause;
                        }

                        List<AuditLogCargo> restrictedResults = ExecuteAuditLogQuery(dh, transaction, finalQuery, parameters);
                        Log.TraceExit(restrictedResults);
                        return restrictedResults;
                    }
                }

                // If we reach here, we have not set any restrictions
                {
                    // Reached only when restrictToPositionIds is null, so the query built above
                    // runs unchanged.
                    List<AuditLogCargo> results = ExecuteAuditLogQuery(dh, transaction, finalQuery, parameters);
                    Log.TraceExit(results);
                    return results;
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing log entries in date interval", e);
                throw;
            }
        }

        /// <summary>
        /// Has no catch, so failures reach the caller's catch, while the finally still closes the
        /// reader. Only header fields are read, and each cargo gets an empty data dictionary.
        /// </summary>
        private List<AuditLogCargo> ExecuteAuditLogQuery(IDataHelper dh, ITransactionHelper transaction, string query, List<IDataParameter> parameters)
        {
            IDataReader reader = null;
            try
            {
                IDataParameter[] queryParameters = parameters.Count > 0 ? parameters.ToArray() : null;
                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, query, queryParameters)
                    : dh.ExecuteReader(transaction, CommandType.Text, query, queryParameters);

                AuditLogReader auditReader = new AuditLogReader(reader);
                // Keyed by log id, so when joins return several rows for one log, only the first
                // row builds its cargo and later rows are skipped.
                Dictionary<long, AuditLogCargo> retval = new Dictionary<long, AuditLogCargo>();

                while (auditReader.Read())
                {
                    if (!retval.TryGetValue(auditReader.LogId, out var cargo))
                    {
                        var subject = new AuditIdentity(
                            auditReader.SubjectSystemName,
                            auditReader.SubjectType,
                            auditReader.SubjectEmployeeId,
                            auditReader.SubjectBrukerId,
                            auditReader.SubjectPositionId);
                        var target = new AuditIdentity(
                            auditReader.TargetSystemName,
                            auditReader.TargetType,
                            auditReader.TargetEmployeeId,
                            auditReader.TargetBrukerId,
                            auditReader.TargetPositionId);
                        cargo = new AuditLogCargo(
                            auditReader.LogId,
                            auditReader.AuditDateTime,
                            auditReader.EventAppliesToDate,
                            subject,
                            target,
                            auditReader.EventType,
                            new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>(),
                            auditReader.OriginalSubject);
                        retval.Add(auditReader.LogId, cargo);
                    }
                }

                return retval.Values.ToList();
            }
            finally
            {
                reader?.Close();
            }
        }

        /// <summary>
        /// Adds the COALESCE name column to the SELECT list only when this side is the sort key,
        /// because GetFilterOrderPart then sorts by its alias. For example, OrderType TargetName
        /// with isTarget true gives ", COALESCE(b_target.bruker_navn, CASE ... END,
        /// al.target_system_name) target_name". Every other combination gives "".
        /// </summary>
        private string GetBaseQueryIdentityPart(AuditLogFilter filter, bool isTarget)
        {
            bool shouldOrderByIdentityNameFieldsTargetOrSubject =
                (isTarget && filter.OrderType == AuditLogOrderTypeEnum.TargetName) ||
                (!isTarget && filter.OrderType == AuditLogOrderTypeEnum.SubjectName);
            if (!shouldOrderByIdentityNameFieldsTargetOrSubject)
            {
                return "";
            }

            // The expression uses the b_ and e_ aliases that GetAuditLogQueryJoinPartForIdentity
            // joins under the same ordering condition, so the alias is always backed by its join.
            string coalesce = GetCoalescePart(isTarget, true);
            return ", " + coalesce;
        }

        // Adds two external employee ids, but only when needed to
        private string GetExtEmpIdPartsForOrder(AuditLogFilter filter)
        {
            // OrderType holds a single value, so at most one of the two parts is non-empty. For
            // example, SubjectName gives ", e_subject.external_employee_id". The column comes from
            // the e_ join added for that ordering.
            bool shouldOrderSubject = filter.OrderType == AuditLogOrderTypeEnum.SubjectName;
            bool shouldOrderTarget = filter.OrderType == AuditLogOrderTypeEnum.TargetName;
            string subjectPart = shouldOrderSubject ? ", e_subject.external_employee_id" : "";
            string targetPart = shouldOrderTarget ? ", e_target.external_employee_id" : "";
            return subjectPart + targetPart;
        }

        /// <summary>
        /// Builds the LEFT JOINs for one side. Nothing is joined unless that side is the sort key
        /// or its filter is in use, and each table is joined only when a sort or filter field needs
        /// it.
        /// </summary>
        private string GetAuditLogQueryJoinPartForIdentity(AuditLogFilter filter, bool isTarget)
        {
            bool shouldOrderByIdentityNameFieldsTargetOrSubject =
                (isTarget && filter.OrderType == AuditLogOrderTypeEnum.TargetName) ||
                (!isTarget && filter.OrderType == AuditLogOrderTypeEnum.SubjectName);
            AuditLogFilterIdentity filterIdentity = isTarget ? filter.TargetFilter : filter.SubjectFilter;
            // Without name ordering, joins exist only to serve filter conditions, so a null or
            // unused filter yields no joins.
            if (!shouldOrderByIdentityNameFieldsTargetOrSubject)
            {
                // We don't order by identityname, so we only want to add it when the filter is set
                if (filterIdentity == null || !filterIdentity.FilterIsUsed)
                {
                    return "";
                }
            }

            string identityType = isTarget ? "target" : "subject";
            bool useNameFilter = !string.IsNullOrEmpty(filterIdentity?.Name);
            // A name filter compares the COALESCE of the bruker name and the employee name, so it
            // needs both joins, as does name ordering. A bruker id or external id filter needs
            // only its own table.
            bool addUserId = shouldOrderByIdentityNameFieldsTargetOrSubject || useNameFilter || !string.IsNullOrEmpty(filterIdentity?.BrukerId);
            bool addExtEmpId = shouldOrderByIdentityNameFieldsTargetOrSubject || useNameFilter || !string.IsNullOrEmpty(filterIdentity?.ExtEmpId);
            bool addPositionId = !string.IsNullOrEmpty(filterIdentity?.PositionId);

            // The ON clauses use unqualified audit_log column names. For the target side with a
            // name filter, the result is "\nLEFT JOIN bruker b_target ON b_target.bruker_id =
            // target_bruker_id \nLEFT JOIN employee e_target ON e_target.employee_id =
            // target_employee_id ".
            string userIdPart = addUserId ? "\nLEFT JOIN bruker b_" + identityType + @" ON b_" + identityType + @".bruker_id = " + identityType + @"_bruker_id " : "";
            string extEmpIdPart = addExtEmpId ? "\nLEFT JOIN employee e_" + identityType + @" ON e_" + identityType + @".employee_id = " + identityType + @"_employee_id " : "";
            string positionPart = addPositionId ? "\nLEFT JOIN employee_position e_" + identityType + @"_pos ON e_" + identityType + @"_pos.position_id = " + identityType + @"_position_id " : "";
            return userIdPart + extEmpIdPart + positionPart;
        }

        private string GetAuditLogQuerySubjectTargetJoinsPart(AuditLogFilter filter)
        {
            // The aliases carry the side name, so subject and target joins on the same tables can
            // appear together without clashing.
            var subjectJoinPart = GetAuditLogQueryJoinPartForIdentity(filter, false);
            var targetJoinPart = GetAuditLogQueryJoinPartForIdentity(filter, true);

            return subjectJoinPart + targetJoinPart;
        }

        /// <summary>
        /// Construct query for audit log filter
        /// 
        /// NOTE: The 'parameters' variable needs constant sorting, since the 'ExpandInClause' method does not add parameters that are used multiple times. Therefore we use a _list_ here.
        /// </summary>
        /// <param name="sqlQuery"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string ConstructAuditLogQuery(AuditLogFilter filter, string sqlQuery, ref List<IDataParameter> parameters)
        {
            // The SELECT fragments and joins depend only on OrderType and the identity filters.
            // They are filled into the template before any WHERE fragment is added.
            string extEmpIdPart = GetExtEmpIdPartsForOrder(filter);
            string subjectBaseQueryIdentityPart = GetBaseQueryIdentityPart(filter, false);
            string targetBaseQueryIdentityPart = GetBaseQueryIdentityPart(filter, true);
            string translatedEventTypePart = GetEventTypeTranslatedPart(filter);
            string joinPart = GetAuditLogQuerySubjectTargetJoinsPart(filter);
            string baseQueryNoWhere = string.Format(sqlQuery,
                extEmpIdPart,
                subjectBaseQueryIdentityPart,
                targetBaseQueryIdentityPart,
                translatedEventTypePart,
                joinPart);

            // The WHERE fragments are built in this order, each appending its parameters as it
            // goes. Each one is empty or starts with " AND", so they can follow "WHERE 1=1"
            // directly. The date parameters have fixed names, which works because each date helper
            // runs once per query.
            string eventPart = GetFilterEventPart(filter, ref parameters);
            string auditTimePart = GetFilterAuditTimePart(filter, ref parameters);
            string eventAppliesToTimePart = GetFilterEventAppliesToTimePart(filter, ref parameters);
            string searchPart = GetFilterSearchPart(filter, ref parameters);
            // GetFilterOrderPart throws NotImplementedException for an order type it does not
            // handle, which stops construction before any query runs.
            string orderPart = GetFilterOrderPart(filter);
            string countPart = GetFilterCountPart(filter);

            // OFFSET/FETCH is valid in SQL Server only after an ORDER BY, so the order part is
            // always present. ListFilteredLogEntriesWithoutData relies on that " ORDER BY " text
            // to place its position clause.
            return baseQueryNoWhere + " " + eventPart + " " + auditTimePart + " " + eventAppliesToTimePart + " " + searchPart + " ORDER BY " + orderPart + " " + countPart;
        }

        /// <summary>
        /// Get sql query part for translating event type names in order by clause
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private string GetEventTypeTranslatedPart(AuditLogFilter filter)
        {
            // Only EventType ordering sorts by the translated name, so every other order type adds
            // no column.
            if (filter.OrderType != AuditLogOrderTypeEnum.EventType)
            {
                // empty
                return "";
            }

            // The leading comma attaches the CASE to the SELECT list. nr puts the CASE keyword
            // before the first WHEN only.
            string casePart = ", ";
            int nr = 0;

            // Loop through all audit event types
            foreach (AuditEventType val in Enum.GetValues(typeof(AuditEventType)))
            {
                // The translation is placed in the SQL as a string literal, so single quotes are
                // doubled: it's becomes it''s. A null translation becomes ''.
                string valTranslation = (AuditEventTypeHelper.GetEventTypeTranslation(val) ?? "").Replace("'", "''");

                string stmt = nr == 0 ? "CASE" : "";
                // The enum value formats as its name, giving for example " WHEN al.event_type =
                // 'UserMenuAccess' THEN '...'". The finished text reads ", CASE WHEN ... WHEN ...
                // END as event_type_translation".
                stmt += string.Format(" WHEN al.event_type = '{0}' THEN '{1}'", val, valTranslation);

                // Rows stored with event_type UserProgramFunction get the same translation as
                // UserMenuAccess, so the two sort together.
                if (val == AuditEventType.UserMenuAccess) // special case
                {
                    stmt += " WHEN al.event_type = 'UserProgramFunction' THEN '" + valTranslation + "'";
                }

                casePart += stmt;

                nr++;
            }

            casePart += " END as event_type_translation";

            return casePart;
        }

        private string GetFilterEventPart(AuditLogFilter filter, ref List<IDataParameter> parameters)
        {
            // A null or empty list adds no condition, so all event types are returned.
            if (filter.EventTypes.IsNullOrEmpty())
            {
                return "";
            }

            // Each selected type is expanded through the legacy mapper into every stored name it
            // returns, then de-duplicated, so rows saved under any of those names match.
            List<string> eventNames = filter.EventTypes.SelectMany(x => AuditLogLegacyNameMapper.GetTransitionEventTypeNames(x.ToString())).Distinct().ToList();

            var res = SQLHelper.ExpandInClauseAndParameterList<string>("al.event_type IN ({0})", eventNames);

            // The IN parameters join the shared list after any already there, in the order the
            // helper returned them.
            parameters.AddRange(res.Parameters.Select(x => x).ToList());

            return " AND (" + res.Query + ")";
        }

        /// <summary>
        /// Construct identity part for sql query of audit log filter
        /// </summary>
        /// <param name="isTarget"></param>
        /// <param name="includeAlias"></param>
        /// <returns></returns>
        private string GetCoalescePart(bool isTarget, bool includeAlias = true)
        {
            string identityType = isTarget ? "target" : "subject";
            // The alias is left out when the expression is used in a WHERE condition, where a
            // column alias cannot be written.
            string selectNameAlias = includeAlias ? " " + identityType + "_name" : "";

            string navn = "b_" + identityType + ".bruker_navn";
            // COALESCE takes the first non-null: bruker name, then "last first", then the system
            // name. For example, first_name 'A' and last_name 'B' with no bruker row give 'B A'.
            // The CASE returns null when first_name is null, so such a row falls through to the
            // system name rather than yielding only the last name.
            string emp = "CASE WHEN e_" + identityType + ".first_name IS NOT NULL THEN CONCAT(e_" + identityType + ".last_name, ' ', e_" + identityType + ".first_name) ELSE NULL END";
            string sys = "al." + identityType + "_system_name";
            return "COALESCE(" + navn + ", " + emp + ", " + sys + @")" + selectNameAlias;
        }

        private List<string> GetIdentityFilterNameParts(AuditLogFilterIdentity filter, bool isTarget, ref List<IDataParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(filter.Name))
            {
                return new List<string>();
            }

            // Name terms are compared against the whole COALESCE expression, so a term can match a
            // bruker name, an employee name or a system name.
            string coalescePart = GetCoalescePart(isTarget, false);
            List<string> parsedFilters = ListParsedFilters(filter.Name, filter.FilterType, coalescePart, ref parameters);

            // Original subject also supports filtering for 'name'
            if (!isTarget)
            {
                // ListParsedFilters runs again with new parameter names. The caller ORs these
                // conditions together with the COALESCE ones, so for the subject side a term
                // matching either the resolved name or al.original_subject is enough.
                string originalSubject = "al.original_subject";
                List<string> parsedOriginalSubject = ListParsedFilters(filter.Name, filter.FilterType, originalSubject, ref parameters);
                parsedFilters.AddRange(parsedOriginalSubject);
            }

            return parsedFilters;
        }

        private List<string> GetIdentityFilterBrukerIdParts(AuditLogFilterIdentity filter, bool isTarget, ref List<IDataParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(filter.BrukerId))
            {
                return new List<string>();
            }

            string identityType = isTarget ? "target" : "subject";
            // The b_ alias exists whenever BrukerId is set, because
            // GetAuditLogQueryJoinPartForIdentity adds the bruker join in that case.
            string tableField = "b_" + identityType + ".bruker_id";
            return ListParsedFilters(filter.BrukerId, filter.FilterType, tableField, ref parameters);
        }

        private List<string> GetIdentityFilterPositionIdParts(AuditLogFilterIdentity filter, bool isTarget, ref List<IDataParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(filter.PositionId))
            {
                return new List<string>();
            }

            string identityType = isTarget ? "target" : "subject";
            // Compares the audit_log column itself, so this condition needs no joined table.
            string tableField = identityType + "_position_id";
            return ListParsedFilters(filter.PositionId, filter.FilterType, tableField, ref parameters);
        }

        /// <summary>
        /// Turns a ";"-separated search string into one condition per term against tableFieldName.
        /// Each condition gets its own parameter, appended in term order. The callers OR the
        /// returned conditions together.
        /// </summary>
        private List<string> ListParsedFilters(string filter, AuditLogFilterType type, string tableFieldName, ref List<IDataParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return new List<string>();
            }

            // Terms are trimmed, lower-cased with the invariant culture, stripped of "*", and
            // dropped if blank. For example, " Ab* ; ;cd" becomes ["ab", "cd"], and a lone "*"
            // adds nothing.
            List<string> searchValues = filter.Split(char.Parse(";"))
                .Select(x => x.Trim().ToLowerInvariant().Replace("*", ""))
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            List<string> retval = new List<string>();
            // Unique id for each search parameter, because if we _don't_ add a unique id, then parameters with the same
            
            // name (default values doesn't matter, the first parameter will be used if same name), but will be replaced if we look at pagination for example
            string uniqueSearchId = Guid.NewGuid().ToString().Split(char.Parse("-"))[0];
            // Parameter names combine the kind, the first GUID block and the term index, for
            // example containsFilter_<id>_0 and containsFilter_<id>_1 for two Contains terms.
            for (int i = 0; i < searchValues.Count; i++)
            {
                string searchValue = searchValues[i];
                switch (type)
                {
                    // Contains wraps the value as "%value%", and StartsWith appends a trailing
                    // "%". ExactMatch produces an exact equality match.
                    // '%' and '_' typed by the user are not escaped, so inside LIKE they still act
                    // as patterns.
                    case AuditLogFilterType.Contains:
                        // Need to prepend and append wildcards for sql
                        string sValue = WildcardForDb + searchValue + WildcardForDb;
                        // For term "ab" this adds a parameter with value "%ab%" and the condition
                        // "<field> LIKE <name>", where <name> is that parameter's name from
                        // GetParameterName.
                        parameters.Add(DataHelper.GetParameter(string.Format("containsFilter_{0}_{1}", uniqueSearchId, i), sValue));

                        string containsPart = tableFieldName + " LIKE " + DataHelper.GetParameterName(string.Format("containsFilter_{0}_{1}", uniqueSearchId, i));
                        retval.Add(containsPart);
                        break;
                    case AuditLogFilterType.StartsWith:
                        // For term "ab" the parameter value is "ab%", so only values beginning
                        // with it match.
                        string startsWithValue = searchValue + WildcardForDb;
                        parameters.Add(DataHelper.GetParameter(string.Format("startsWithFilter_{0}_{1}", uniqueSearchId, i), startsWithValue));

                        string startsWithPart = tableFieldName + " LIKE " + DataHelper.GetParameterName(string.Format("startsWithFilter_{0}_{1}", uniqueSearchId, i));
                        retval.Add(startsWithPart);
                        break;
                    case AuditLogFilterType.ExactMatch:
                        // Compares with = against the lower-cased term, so the parameter has no
                        // wildcards added.
                        parameters.Add(DataHelper.GetParameter(string.Format("search_{0}_{1}", uniqueSearchId, i), searchValue));

                        string searchPart = tableFieldName + " = " + DataHelper.GetParameterName(string.Format("search_{0}_{1}", uniqueSearchId, i));
                        retval.Add(searchPart);
                        break;
                    // Any other filter type adds neither parameter nor condition. If every term is
                    // skipped, the list is empty and the caller adds no condition for this field.
                    default:
                        break;
                }
            }

            return retval.ToList();
        }

        private List<string> GetIdentityFilterExtEmpIdParts(AuditLogFilterIdentity filter, bool isTarget, ref List<IDataParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(filter.ExtEmpId))
            {
                return new List<string>();
            }

            string identityType = isTarget ? "target" : "subject";
            string tableField = "e_" + identityType + ".external_employee_id";
            return ListParsedFilters(filter.ExtEmpId, filter.FilterType, tableField, ref parameters);
        }

        /// <summary>
        /// A null data filter gives "". prefix lets the same conditions address the aliased table
        /// ("ald.") or the unaliased one, as ListFilteredAuditLogDataForIdsWithOneDataItem needs
        /// both.
        /// </summary>
        private string GetDataFilterSearchParts(AuditLogFilterData filter, ref List<IDataParameter> parameters, string prefix)
        {
            if (filter == null)
            {
                return "";
            }

            string searchName = prefix + "data_key";
            // Key terms always compare with equality whatever FilterType says. Only the before and
            // after terms follow FilterType.
            List<string> dataKeySearch = GetDataKeySearchParts(filter.SearchKey, searchName, ref parameters);
            string tableBeforeName = prefix + "data_before"; 
            List<string> searchBefore = ListParsedFilters(filter.SearchBefore, filter.FilterType, tableBeforeName, ref parameters);
            string tableAfterName = prefix + "data_after";
            List<string> searchAfter = ListParsedFilters(filter.SearchAfter, filter.FilterType, tableAfterName, ref parameters);

            // When no field yields a condition, the empty string tells callers to add nothing, for
            // example GetFilterDataSearchExists skips its subquery.
            if (dataKeySearch.Count <= 0 && searchBefore.Count <= 0 && searchAfter.Count <= 0)
            {
                return "";
            }

            // Each non-empty group becomes " AND (a OR b ...)", and groups are chained. Terms
            // within a field are alternatives, while different fields must all hold on the same
            // row. For example, key X plus after "ab" with Contains gives " AND (data_key = @k0)
            // AND (data_after LIKE @c0)".
            StringBuilder searchQuery = new StringBuilder();

            if (dataKeySearch.Count > 0)
            {
                string dataKeyFilter = GetConstructedAndOrQueryFromStringList(dataKeySearch);
                searchQuery.Append(dataKeyFilter);
            }

            if (searchBefore.Count > 0)
            {
                string searchBeforeFilter = GetConstructedAndOrQueryFromStringList(searchBefore);
                searchQuery.Append(searchBeforeFilter);
            }

            if (searchAfter.Count > 0)
            {
                string searchAfterFilter = GetConstructedAndOrQueryFromStringList(searchAfter);
                searchQuery.Append(searchAfterFilter);
            }

            return searchQuery.ToString();
        }

        private List<string> GetDataKeySearchParts(string searchKey, string dbTableFieldKey, ref List<IDataParameter> parameters)
        {
            if (string.IsNullOrWhiteSpace(searchKey))
            {
                return new List<string>();
            }

            // Unlike ListParsedFilters, key terms are neither lower-cased nor stripped of "*".
            // Each term is expanded by the mapper to all the names it returns and then
            // de-duplicated, so one term can produce several OR-ed equality conditions.
            List<string> searchValues = searchKey.Split(char.Parse(";"))
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                // Translate all search values that are new AND old to their _new_ value, so search results can show old and new values,
                // despite the fact that we don't translate the actual data
                .SelectMany(AuditLogLegacyNameMapper.GetTransitionDataKeyNames)
                .Distinct()
                .ToList();

            List<string> retval = new List<string>();
            // A fresh GUID block per call keeps these dataKey_ names distinct when the same data
            // filter is built twice for one query.
            string uniqueSearchId = Guid.NewGuid().ToString().Split(char.Parse("-"))[0];
            for (int i = 0; i < searchValues.Count; i++)
            {
                string searchValue = searchValues[i];

                parameters.Add(DataHelper.GetParameter(string.Format("dataKey_{0}_{1}", uniqueSearchId, i), searchValue));

                string containsPart = dbTableFieldKey + " = " + DataHelper.GetParameterName(string.Format("dataKey_{0}_{1}", uniqueSearchId, i));
                retval.Add(containsPart);
            }

            return retval;
        }

        /// <summary>
        /// A null filter gives "". Otherwise up to four AND groups are added, one each for external
        /// id, position id, bruker id and name. Within a group the terms are ORed, and all groups
        /// use the filter's single FilterType.
        /// </summary>
        private string GetIdentityFilterSearchParts(AuditLogFilterIdentity filter, bool isTarget, ref List<IDataParameter> parameters)
        {
            if (filter == null)
            {
                return "";
            }

            List<string> extEmpIdSearch = GetIdentityFilterExtEmpIdParts(filter, isTarget, ref parameters);
            List<string> positionIdSearch = GetIdentityFilterPositionIdParts(filter, isTarget, ref parameters);
            List<string> brukerIdSearch = GetIdentityFilterBrukerIdParts(filter, isTarget, ref parameters);
            List<string> nameSearch = GetIdentityFilterNameParts(filter, isTarget, ref parameters);

            if (extEmpIdSearch.Count <= 0 && positionIdSearch.Count <= 0 && brukerIdSearch.Count <= 0 && nameSearch.Count <= 0)
            {
                return "";
            }

            StringBuilder searchQuery = new StringBuilder();

            if (extEmpIdSearch.Count > 0)
            {
                string extEmpIdFilter = GetConstructedAndOrQueryFromStringList(extEmpIdSearch);
                searchQuery.Append(extEmpIdFilter);
            }

            if (positionIdSearch.Count > 0)
            {
                string positionIdFilter = GetConstructedAndOrQueryFromStringList(positionIdSearch);
                searchQuery.Append(positionIdFilter);
            }

            if (brukerIdSearch.Count > 0)
            {
                string brukerIdFilter = GetConstructedAndOrQueryFromStringList(brukerIdSearch);
                searchQuery.Append(brukerIdFilter);
            }

            if (nameSearch.Count > 0)
            {
                string nameFilter = GetConstructedAndOrQueryFromStringList(nameSearch);
                searchQuery.Append(nameFilter);
            }

            return searchQuery.ToString();
        }

        /// <summary>
        /// For example, ["a = 1", "b = 2"] gives " AND (a = 1 OR b = 2)", and a null or empty list
        /// gives "". The leading AND lets callers chain the result after "WHERE 1=1" or after
        /// another group.
        /// </summary>
        private string GetConstructedAndOrQueryFromStringList(List<string> searchesForOR)
        {
            if (searchesForOR.IsNullOrEmpty())
            {
                return "";
            }

            StringBuilder sb = new StringBuilder(" AND (");

            bool useOr = false;
            searchesForOR.ForEach(
                searchText =>
                {
                    string ss = (useOr ? " OR " : "") + searchText;
                    sb.Append(ss);

                    useOr = true;
                });
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// The data conditions go into an IN subquery, so a log matches when at least one of its
        /// data rows meets all of them. The main query still returns each log from its own
        /// audit_log row instead of one row per data item.
        /// </summary>
        private string GetFilterDataSearchExists(AuditLogFilterData dataFilter, ref List<IDataParameter> parameters)
        {
            string dataSearchSql = GetDataFilterSearchParts(dataFilter, ref parameters, "");

            if (string.IsNullOrEmpty(dataSearchSql))
            {
                return "";
            }

            return " AND al.log_id IN (SELECT log_id FROM audit_log_data WHERE 1=1 " + dataSearchSql + ")";
        }

        /// <summary>
        /// Concatenated in the order data, subject, target; empty parts add nothing. Parameters
        /// were appended to the list in the same order.
        /// </summary>
        private string GetFilterSearchPart(AuditLogFilter filter, ref List<IDataParameter> parameters)
        {
            string dataFilterSearchFinal = GetFilterDataSearchExists(filter.DataFilter, ref parameters);
            string subjectFilterSearchFinal = GetIdentityFilterSearchParts(filter.SubjectFilter, false, ref parameters);
            string targetFilterSearchFinal = GetIdentityFilterSearchParts(filter.TargetFilter, true, ref parameters);

            StringBuilder fullSearchQuery = new StringBuilder();
            fullSearchQuery.Append(dataFilterSearchFinal);
            fullSearchQuery.Append(subjectFilterSearchFinal);
            fullSearchQuery.Append(targetFilterSearchFinal);

            return fullSearchQuery.ToString();
        }

        private string GetFilterCountPart(AuditLogFilter filter)
        {
            // OFFSET is the "0 based-index" of our "CurrentIndex", and the rows next based on number of rows to fetch
            return string.Format("OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", filter.CurrentIndex, filter.NrToTake);
        }

        /// <summary>
        /// With both bounds the range is inclusive at both ends through BETWEEN; with one bound it
        /// becomes &gt;= or &lt;=; with none it returns "". For example, only EventAppliesToDate
        /// set gives " AND al.event_applies_to_date &lt;= &lt;param&gt;".
        /// </summary>
        private string GetFilterEventAppliesToTimePart(AuditLogFilter filter, ref List<IDataParameter> parameters)
        {
            string eventAppliesToTimepartPart = "";

            if (filter.EventAppliesFromDate != null && filter.EventAppliesToDate != null)
            {
                parameters.Add(DataHelper.GetParameter("eventAppliesFromDate", filter.EventAppliesFromDate.Value));
                parameters.Add(DataHelper.GetParameter("eventAppliesToDate", filter.EventAppliesToDate.Value));
                eventAppliesToTimepartPart = " AND (al.event_applies_to_date BETWEEN " + DataHelper.GetParameterName("eventAppliesFromDate") + " AND " + DataHelper.GetParameterName("eventAppliesToDate") + ")";
            }
            else if (filter.EventAppliesFromDate != null)
            {
                parameters.Add(DataHelper.GetParameter("eventAppliesFromDate", filter.EventAppliesFromDate.Value));
                eventAppliesToTimepartPart = " AND al.event_applies_to_date >= " + DataHelper.GetParameterName("eventAppliesFromDate");
            }
            else if (filter.EventAppliesToDate != null)
            {
                parameters.Add(DataHelper.GetParameter("eventAppliesToDate", filter.EventAppliesToDate.Value));
                eventAppliesToTimepartPart = " AND al.event_applies_to_date <= " + DataHelper.GetParameterName("eventAppliesToDate");
            }

            return eventAppliesToTimepartPart;
        }

        /// <summary>
        /// Same three cases as GetFilterEventAppliesToTimePart, applied to al.audit_date_time with
        /// its own fixed parameter names.
        /// </summary>
        private string GetFilterAuditTimePart(AuditLogFilter filter, ref List<IDataParameter> parameters)
        {
            string auditTimepartPart = "";

            if (filter.AuditFromDate != null && filter.AuditToDate != null)
            {
                parameters.Add(DataHelper.GetParameter("auditFromDate", filter.AuditFromDate.Value));
                parameters.Add(DataHelper.GetParameter("auditToDate", filter.AuditToDate.Value));
                auditTimepartPart = " AND (al.audit_date_time BETWEEN " + DataHelper.GetParameterName("auditFromDate") + " AND " + DataHelper.GetParameterName("auditToDate") + ")";
            }
            else if (filter.AuditFromDate != null)
            {
                parameters.Add(DataHelper.GetParameter("auditFromDate", filter.AuditFromDate.Value));
                auditTimepartPart = " AND al.audit_date_time >= " + DataHelper.GetParameterName("auditFromDate");
            }
            else if (filter.AuditToDate != null)
            {
                parameters.Add(DataHelper.GetParameter("auditToDate", filter.AuditToDate.Value));
                auditTimepartPart = " AND al.audit_date_time <= " + DataHelper.GetParameterName("auditToDate");
            }

            return auditTimepartPart;
        }

        private string GetFilterOrderPart(AuditLogFilter filter)
        {
            // Reverse adds DESC to the main sort keys, while an empty string leaves SQL's default
            // ascending order. The trailing keys in alwaysAdd keep their own direction either way.
            string orderType = filter.Reverse ? "DESC" : "";

            // We always add the date and id at the end, just to make sure we sort correctly
            string alwaysAdd = @", al.audit_date_time DESC, al.log_id";
            // target_name, subject_name and event_type_translation exist only because the SELECT
            // fragments add them for exactly these order types. For example, TargetName without
            // Reverse gives "target_name , e_target.external_employee_id , al.target_position_id
            // , al.audit_date_time DESC, al.log_id". AuditDate builds its own tail ending in
            // al.log_id, so paged results still have a fixed order.
            switch (filter.OrderType)
            {
                case AuditLogOrderTypeEnum.AppliesToDate:
                    return "al.event_applies_to_date " + orderType + " " + alwaysAdd;
                case AuditLogOrderTypeEnum.AuditDate:
                    return "al.audit_date_time " + orderType + ", al.event_applies_to_date " + orderType + ", al.log_id";
                case AuditLogOrderTypeEnum.TargetName:
                    return "target_name " + orderType + ", e_target.external_employee_id " + orderType + ", al.target_position_id " + orderType + " " + alwaysAdd;
                case AuditLogOrderTypeEnum.SubjectName:
                    return "subject_name " + orderType + ", e_subject.external_employee_id " + orderType + ", al.subject_position_id " + orderType + " " + alwaysAdd;
                case AuditLogOrderTypeEnum.EventType:
                    return "event_type_translation " + orderType + " " + alwaysAdd;
                default:
                    throw new NotImplementedException("Filter order type not implemented yet");
            }
        }

        /// <summary>
        /// Save new log entry to database
        /// </summary>
        /// <param name="log"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public long SaveNewLogEntry(AuditLogCargo log, ITransactionHelper transaction)
        {
            Log.TraceEntry(log, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The INSERT and "SELECT <output> = @@IDENTITY" run as one batch, so the output
            // parameter receives the id generated by this insert. Subject columns use unsuffixed
            // parameter names and target columns the suffix 1, and these must match the array
            // below.
            string insert = @"
        INSERT INTO audit_log (audit_date_Time, subject_type, subject_system_name, subject_position_id, subject_employee_id, subject_bruker_id, event_type,
            target_type, target_system_name, target_position_id, target_employee_id, target_bruker_id, event_applies_to_date, original_subject)
        VALUES (" + DataHelper.GetParameterName("AuditDateTime") + ", " + DataHelper.GetParameterName("SubjectType") + ", " + DataHelper.GetParameterName("SystemName") + ", " + DataHelper.GetParameterName("PositionId") + ", " + DataHelper.GetParameterName("EmployeeId") + ", " + DataHelper.GetParameterName("userId0") + ", " + DataHelper.GetParameterName("EventType") + ", " + DataHelper.GetParameterName("TargetType") + ", " + DataHelper.GetParameterName("SystemName1") + ", " + DataHelper.GetParameterName("PositionId1") + ", " + DataHelper.GetParameterName("EmployeeId1") + ", " + DataHelper.GetParameterName("userId1") + ", " + DataHelper.GetParameterName("EventAppliesTo") + ", " + DataHelper.GetParameterName("OriginalSubject") + ") SELECT " + DataHelper.GetParameterName("output") + " = @@IDENTITY";

            try
            {
                // Declared as a BigInt output of size 8. It has to be in the array passed to
                // ExecuteNonQuery so the value can be read back after execution.
                IDataParameter output = DataHelper.GetParameter(
                        "output",
                        GeneralDbType.BigInt,
                        8,
                        ParameterDirection.Output);

                IDataParameter[] parameters = {
                    DataHelper.GetParameter("AuditDateTime", log.AuditDateTime),
                    DataHelper.GetParameter("SubjectType", log.Subject.Type.ToString()),
                    DataHelper.GetParameter("SystemName", DataHelper.EmptyString2Null(log.Subject.SystemName)),
                    DataHelper.GetParameter("PositionId", DataHelper.NullableLong2Null(log.Subject.PositionId)),
                    DataHelper.GetParameter("EmployeeId", DataHelper.NullableInt2Null(log.Subject.EmployeeId)),
                    DataHelper.GetUserIdParam("userId0", log.Subject.BrukerId),
                    DataHelper.GetParameter("EventType", log.EventType.ToString()),

                    DataHelper.GetParameter("TargetType", log.Target.Type.ToString()),
                    DataHelper.GetParameter("SystemName1", DataHelper.EmptyString2Null(log.Target.SystemName)),
                    DataHelper.GetParameter("PositionId1", DataHelper.NullableLong2Null(log.Target.PositionId)),
                    DataHelper.GetParameter("EmployeeId1", DataHelper.NullableInt2Null(log.Target.EmployeeId)),
                    DataHelper.GetUserIdParam("userId1", log.Target.BrukerId),
                    DataHelper.GetParameter("EventAppliesTo", DataHelper.EmptyNullableDateTime2DbNull(log.EventAppliesTo)),
                    DataHelper.GetParameter("OriginalSubject", DataHelper.EmptyString2Null(log.OriginalSubject)),

                    output
                };

                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, insert, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, insert, parameters);
                }

                // The cast unboxes Value and needs a boxed long there; a DBNull or any other type
                // makes it throw InvalidCastException, which the catch logs and rethrows.
                long generatedId = (long)output.Value;

                Log.TraceExit(generatedId);

                return generatedId;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure saving new log entry", e);
                throw;
            }
        }

        [LogAttribute]
        public void SaveNewAuditLogEntriesInList(List<AuditLogCargo> dataList, ITransactionHelper transaction)
        {
            // Options for the base class's BatchInsertAndSetItemIds. GetParametersFromObject
            // returns fourteen parameters in the same order as the fourteen columns in Properties,
            // so adding a column means adding its parameter at the same position. log_id is named
            // as the id column, whose new values come back through OnNewId.
            BatchInsertOptions<AuditLogCargo, long> options = new BatchInsertOptions<AuditLogCargo, long>()
            {
                BatchSize = 2,
                IdProperty = "log_id",
                Properties = new List<string>()
                {
                    "audit_date_time",
                    "subject_type",
                    "subject_system_name",
                    "subject_position_id",
                    "subject_employee_id",
                    "subject_bruker_id",
                    "event_type",
                    "target_type",
                    "target_system_name",
                    "target_position_id",
                    "target_employee_id",
                    "target_bruker_id",
                    "event_applies_to_date",
                    "original_subject",
                },
                TableName = "audit_log",
                GetParametersFromObject = cargo =>
                {
                    return new List<IDataParameter>()
                    {
                        DataHelper.GetParameter("AuditDateTime", cargo.AuditDateTime),
                        DataHelper.GetParameter("SubjectType", cargo.Subject.Type.ToString()),
                        DataHelper.GetParameter("subjectSystemName", DataHelper.EmptyString2Null(cargo.Subject.SystemName)),
                        DataHelper.GetParameter("subjectPositionId", DataHelper.NullableLong2Null(cargo.Subject.PositionId)),
                        DataHelper.GetParameter("subjectEmployeeId", DataHelper.NullableInt2Null(cargo.Subject.EmployeeId)),
                        DataHelper.GetUserIdParam("subjectUserId", cargo.Subject.BrukerId),
                        DataHelper.GetParameter("EventType", cargo.EventType.ToString()),
                        DataHelper.GetParameter("TargetType", cargo.Target.Type.ToString()),
                        DataHelper.GetParameter("targetSystemName", DataHelper.EmptyString2Null(cargo.Target.SystemName)),
                        DataHelper.GetParameter("targetPositionId", DataHelper.NullableLong2Null(cargo.Target.PositionId)),
                        DataHelper.GetParameter("targetEmployeeId", DataHelper.NullableInt2Null(cargo.Target.EmployeeId)),
                        DataHelper.GetUserIdParam("targetUserId", cargo.Target.BrukerId),
                        DataHelper.GetParameter("EventAppliesTo", DataHelper.EmptyNullableDateTime2DbNull(cargo.EventAppliesTo)),
                        DataHelper.GetParameter("OriginalSubject", DataHelper.EmptyString2Null(cargo.OriginalSubject)),
                    };
                },
                Items = dataList,
                OnNewId = (cargo, id) =>
                {
                    // Writes the generated id into the caller's own cargo objects, so after the
                    // call each list item carries the log id that audit_log_data rows need.
                    cargo.LogId = id;
                },
            };
            BatchInsertAndSetItemIds(options, transaction);
        }

        /// <summary>
        /// Save new audit log data to database
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="transaction"></param>
        public void SaveNewAuditLogData(List<AuditLogDataCargo> dataList, ITransactionHelper transaction)
        {
            Log.TraceEntry(dataList, transaction);

            DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            try
            {
                int batchSize = 4;

                // The INSERT prefix names five columns, and each item yields five values in that
                // same order. LogId must already hold the audit_log id, for example as set by
                // SaveNewAuditLogEntriesInList.
                this.BatchInsert<AuditLogDataCargo>(@"INSERT INTO audit_log_data (log_id, data_key, data_before, data_after, data_key_suffix)", dataList,
                    logData =>
                    {
                        return new List<object>
                        {
                            logData.LogId,
                            logData.Key.ToString(),
                            DataHelper.EmptyString2Null(logData.DataBefore),
                            DataHelper.EmptyString2Null(logData.DataAfter),
                            logData.KeySuffix,
                        };
                    },
                    batchSize,
                    transaction);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                reader?.Close();
            }
        }

        /// <summary>
        /// Replace a user id value with a new one, for all audit log entries with the old user id
        /// </summary>
        /// <param name="userIdToReplaceWithResigned"></param>
        /// <param name="transaction"></param>
        public void ReplaceLogSubjectBrukerIdsWithResigned(string userIdToReplaceWithResigned, ITransactionHelper transaction)
        {
            Log.TraceEntry(userIdToReplaceWithResigned, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Every row whose subject bruker id equals the given id gets the fixed value
            // "user_resigned". The statement is run through ExecuteReader, and the reader is only
            // closed, so no row count is returned. There is no catch, so failures propagate
            // without a TraceCatch entry.
            string query = @"UPDATE audit_log SET subject_bruker_id = " + DataHelper.GetParameterName("userId0")
                        + @" WHERE subject_bruker_id = " + DataHelper.GetParameterName("userId1");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetUserIdParam("userId0", "user_resigned"),
                    DataHelper.GetUserIdParam("userId1", userIdToReplaceWithResigned)
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Delete all log entries for a given bruker_id, where it is the target fo the action
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="transaction"></param>
        public void DeleteLogEntriesWhereUserIsTarget(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Deletes only entries whose target is given by bruker id alone, with employee,
            // position and system name all null, and whose target_type is the Superuser name. Data
            // rows are not removed here. DeleteDataForLogEntriesWhereUserIsTarget uses the same
            // condition and has to run first, because afterwards its subquery finds no log ids.
            string query = @"
        DELETE FROM audit_log WHERE target_employee_id IS NULL AND target_position_id IS NULL AND target_system_name IS NULL
            AND target_bruker_id = " + DataHelper.GetParameterName("userId0")
                        + " AND target_type = " + DataHelper.GetParameterName("IdentityTypeSuperuser");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("IdentityTypeSuperuser", IdentityType.Superuser.ToString())
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void DeleteDataForLogEntriesWhereEmployeeIsTarget(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // The data rows go through a subquery with the same condition as
            // DeleteLogEntriesWhereEmployeeIsTarget, so this must run before that delete. Target
            // position is not checked, only employee id, no system name, no bruker id and type
            // Employee.
            string query = @"
        DELETE FROM audit_log_data WHERE log_id IN (
            SELECT log_id FROM audit_log WHERE target_employee_id = " + DataHelper.GetParameterName("employeeId") + @" AND target_system_name IS NULL
            AND target_bruker_id IS NULL AND target_type = " + DataHelper.GetParameterName("IdentityTypeEmployee")
            + ")";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("employeeId", employeeId),
                    DataHelper.GetParameter("IdentityTypeEmployee", IdentityType.Employee.ToString())
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void DeleteDataForLogEntriesWherePositionIsTargetInDateRangeOrAll(long positionId, DateTime? from, DateTime? to, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, from, to, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // {0} receives the optional date condition. The target_type value is the Employee
            // name, the same condition that
            // DeleteLogEntriesWherePositionIsTargetInDateIntervalOrAll uses, which should
            // therefore run after this one.
            string query = @"
        DELETE FROM audit_log_data WHERE log_id IN (
        SELECT log_id FROM audit_log WHERE target_position_id = " + DataHelper.GetParameterName("positionId") + @" AND target_system_name IS NULL
            AND target_bruker_id IS NULL AND target_type = " + DataHelper.GetParameterName("IdentityTypeEmployee") + @" {0})";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("IdentityTypeEmployee", IdentityType.Employee.ToString())
                };

                string dateIntervalPart = "";
                // The interval applies only when both bounds are set. With one or none, data for
                // every matching entry is deleted regardless of date. BETWEEN includes both end
                // points.
                if (from != null && to != null)
                {
                    dateIntervalPart = "AND audit_date_time BETWEEN " + DataHelper.GetParameterName("from") + " AND " + DataHelper.GetParameterName("to");
                    parameters.Add(DataHelper.GetParameter("from", from.Value));
                    parameters.Add(DataHelper.GetParameter("to", to.Value));
                }

                string finalQuery = string.Format(query, dateIntervalPart);

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, finalQuery, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, finalQuery, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Replace a employee id value with a new one, for all audit log entries with the old employee id
        /// </summary>
        /// <param name="employeeIdToReplaceWithResigned"></param>
        /// <param name="transaction"></param>
        public void ReplaceLogSubjectEmployeeIdWithResigned(int employeeIdToReplaceWithResigned, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeIdToReplaceWithResigned, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Every row with the given subject employee id gets the fixed value passed as
            // EMPLOYEE_RESIGNED_EMPLOYEEID. Target columns are left unchanged.
            string query = @"UPDATE audit_log SET subject_employee_id = " + DataHelper.GetParameterName("EMPLOYEE_RESIGNED_EMPLOYEEID")
                        + @" WHERE subject_employee_id = " + DataHelper.GetParameterName("employeeIdToReplaceWithResigned");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("EMPLOYEE_RESIGNED_EMPLOYEEID", -999),
                    DataHelper.GetParameter("employeeIdToReplaceWithResigned", employeeIdToReplaceWithResigned)
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void ReplaceLogTargetBrukerIdWithValue(string brukerIdToReplace, string idToReplaceWith, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerIdToReplace, idToReplaceWith, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // userId0 carries the new value and userId1 the old one that is matched. Swapping the
            // arguments reverses the rewrite.
            string query = @"UPDATE audit_log SET target_bruker_id = " + DataHelper.GetParameterName("userId0")
                        + @" WHERE target_bruker_id = " + DataHelper.GetParameterName("userId1");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetUserIdParam("userId0", idToReplaceWith),
                    DataHelper.GetUserIdParam("userId1", brukerIdToReplace)
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void ReplaceLogSubjectBrukerIdWithValue(string brukerIdToReplace, string idToReplaceWith, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerIdToReplace, idToReplaceWith, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Same as ReplaceLogTargetBrukerIdWithValue but for the subject column.
            // ReplaceLogSubjectBrukerIdsWithResigned is this call with a fixed new value.
            string query = @"UPDATE audit_log SET subject_bruker_id = " + DataHelper.GetParameterName("userId0")
                        + @" WHERE subject_bruker_id = " + DataHelper.GetParameterName("userId1");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetUserIdParam("userId0", idToReplaceWith),
                    DataHelper.GetUserIdParam("userId1", brukerIdToReplace)
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void ReplaceLogTargetPositionIdWithValue(long positionIdToReplace, long idToReplaceWith, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdToReplace, idToReplaceWith, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Moves every entry targeting the old position, whatever its event type or date.
            // MoveLogEntriesToNewPositionTarget does the same but leaves one event type behind.
            string query = @"UPDATE audit_log SET target_position_id = " + DataHelper.GetParameterName("idToReplaceWith")
                        + @" WHERE target_position_id = " + DataHelper.GetParameterName("positionIdToReplace");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("idToReplaceWith", idToReplaceWith),
                    DataHelper.GetParameter("positionIdToReplace", positionIdToReplace)
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void MoveLogEntriesToNewPositionTarget(long positionIdToReplace, long idToReplaceWith, AuditEventType excludeEventType, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdToReplace, idToReplaceWith, excludeEventType, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // The excluded type is compared by its exact enum name, without the legacy name
            // expansion that GetFilterEventPart applies when filtering.
            string query = @"UPDATE audit_log SET target_position_id = " + DataHelper.GetParameterName("idToReplaceWith")
                        + @" WHERE target_position_id = " + DataHelper.GetParameterName("positionIdToReplace")
                        + @" AND event_type <> " + DataHelper.GetParameterName("excludeEventType");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("idToReplaceWith", idToReplaceWith),
                    DataHelper.GetParameter("positionIdToReplace", positionIdToReplace),
                    DataHelper.GetParameter("excludeEventType", excludeEventType.ToString())
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void ReplaceLogSubjectPositionIdWithValueInDateIntervalOrAll(long positionIdToReplace, long idToReplaceWith, DateTime? from, DateTime? to, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdToReplace, idToReplaceWith, from, to, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            string query = @"UPDATE audit_log SET subject_position_id = " + DataHelper.GetParameterName("idToReplaceWith")
                        + @" WHERE subject_position_id = " + DataHelper.GetParameterName("positionIdToReplace");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("idToReplaceWith", idToReplaceWith),
                    DataHelper.GetParameter("positionIdToReplace", positionIdToReplace)
                };

                string finalQuery = query;

                // The interval is appended only when both bounds are set and includes both ends.
                // With one or none, every matching subject row is rewritten. No target_type
                // condition applies here.
                if (from != null && to != null)
                {
                    finalQuery += " AND audit_date_time BETWEEN " + DataHelper.GetParameterName("from") + " AND " + DataHelper.GetParameterName("to");
                    parameters.Add(DataHelper.GetParameter("from", from.Value));
                    parameters.Add(DataHelper.GetParameter("to", to.Value));
                }

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, finalQuery, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, finalQuery, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void DeleteLogEntriesWhereEmployeeIsTarget(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Same condition as the subquery in DeleteDataForLogEntriesWhereEmployeeIsTarget,
            // which should run before this so its data rows can still be found.
            string query = @"
        DELETE FROM audit_log WHERE target_employee_id = " + DataHelper.GetParameterName("employeeId") + @" AND target_system_name IS NULL
            AND target_bruker_id IS NULL AND target_type = " + DataHelper.GetParameterName("IdentityTypeEmployee")
                        + "";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("employeeId", employeeId),
                    DataHelper.GetParameter("IdentityTypeEmployee", IdentityType.Employee.ToString())
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Delete entries where position is target
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="transaction"></param>
        public void DeleteLogEntriesWherePositionIsTargetInDateIntervalOrAll(long positionId, DateTime? from, DateTime? to, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, from, to, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            string query = @"
        DELETE FROM audit_log WHERE target_position_id = " + DataHelper.GetParameterName("positionId") + @" AND target_system_name IS NULL
            AND target_bruker_id IS NULL AND target_type = " + DataHelper.GetParameterName("IdentityTypeEmployee")
                        + "";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("IdentityTypeEmployee", IdentityType.Employee.ToString())
                };

                string finalQuery = query;

                // The interval is added only when both bounds are set, matching
                // DeleteDataForLogEntriesWherePositionIsTargetInDateRangeOrAll. With one or none,
                // every matching entry is deleted regardless of date.
                if (from != null && to != null)
                {
                    finalQuery += " AND audit_date_time BETWEEN " + DataHelper.GetParameterName("from") + " AND " + DataHelper.GetParameterName("to");
                    parameters.Add(DataHelper.GetParameter("from", from.Value));
                    parameters.Add(DataHelper.GetParameter("to", to.Value));
                }

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, finalQuery, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, finalQuery, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        public void DeleteDataForLogEntriesWhereUserIsTarget(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;


            // Same condition as DeleteLogEntriesWhereUserIsTarget. This delete has to come first,
            // since the subquery finds log ids only while the audit_log rows still exist.
            string query = @"
        DELETE FROM audit_log_data WHERE log_id IN (
        SELECT log_id FROM audit_log WHERE target_employee_id IS NULL AND target_position_id IS NULL AND
            target_system_name IS NULL AND target_bruker_id = " + DataHelper.GetParameterName("userId0") + " AND target_type = " + DataHelper.GetParameterName("IdentityTypeSuperuser")
                        + ")";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("IdentityTypeSuperuser", IdentityType.Superuser.ToString())
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Delete log entries in a given time interval
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="transaction"></param>
        public void DeleteLogEntriesInDateRange(DateTime from, DateTime to, ITransactionHelper transaction)
        {
            Log.TraceEntry(from, to, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // BETWEEN includes both end points. Only audit_log rows are deleted;
            // DeleteLogDataForLogsInDateRange with the same bounds must run before this to reach
            // their data rows.
            string query = @"DELETE FROM audit_log WHERE audit_date_time BETWEEN "
                + DataHelper.GetParameterName("from") + " AND " + DataHelper.GetParameterName("to");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("from", from),
                    DataHelper.GetParameter("to", to),
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Delete log data for log entries in a given time interval
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="transaction"></param>
        public void DeleteLogDataForLogsInDateRange(DateTime from, DateTime to, ITransactionHelper transaction)
        {
            Log.TraceEntry(from, to, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Selects data rows through their log's audit_date_time, so it finds them only while
            // the audit_log rows are still present.
            string query = @"
        DELETE FROM audit_log_data WHERE log_id IN (
            SELECT log_id FROM audit_log WHERE audit_log.audit_date_time BETWEEN " + DataHelper.GetParameterName("from") + @" AND " + DataHelper.GetParameterName("to") + @"
        )";

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("from", from),
                    DataHelper.GetParameter("to", to),
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Delete log data for log ids where the list of ids are in
        /// </summary>
        /// <param name="logIds">List of log ids. Recursive processing (chunked with max 1000)</param>
        /// <param name="transaction"></param>
        public void DeleteLogDataByLogIds(List<long> logIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(logIds, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Built before the try block and run with no parameters, so the condition returned
            // here must carry the id values in the SQL text.
            string inLogData = SQLHelper.ExpandInClause("log_id IN ({0})", logIds);

            string queryTemplate = "DELETE FROM audit_log_data WHERE ({0})";

            string finalQuery = string.Format(queryTemplate, inLogData);

            try
            {
                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, finalQuery)
                            : dh.ExecuteReader(transaction, CommandType.Text, finalQuery);

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Delete log entry with given id
        /// </summary>
        /// <param name="entryId"></param>
        /// <param name="transaction"></param>
        public void DeleteLogEntryById(long entryId, ITransactionHelper transaction)
        {
            Log.TraceEntry(entryId, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Removes only the audit_log row. Its data rows have to be removed beforehand, for
            // example with DeleteLogDataByLogIds.
            string query = @"DELETE FROM audit_log WHERE log_id = " + DataHelper.GetParameterName("entryId");

            try
            {
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                        DataHelper.GetParameter("entryId", entryId)
                };

                reader = transaction == null
                            ? dh.ExecuteReader(CommandType.Text, query, parameters.ToArray())
                            : dh.ExecuteReader(transaction, CommandType.Text, query, parameters.ToArray());

                Log.TraceExit();
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }
    }
}
