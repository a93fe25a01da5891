/*
 * Reads and writes per-user row display states (collapsed and pinned flags) for work schedule
 * pages in the work_schedule_row_state table, using Dapper on a transaction the caller supplies. A
 * read returns the rows owned by a manager id or an employee id on one page type. That set can be
 * narrowed by group id and type pairs and by explicit row ids. Inserts run as a batch that writes
 * each generated id back onto its row. Updates and deletes by ids, group or user each run a single
 * statement.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Microsoft.Data.SqlClient;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using Calmeria.DataAccess.Staffing.WorkSchedule;


namespace Calmeria.DataAccess.Staffing.WorkSchedule
{
    [LogAttribute]
    public class WorkScheduleRowStateSqlDb : WorkScheduleBaseSqlDb
    {
        private const string RowStateTableName = "work_schedule_row_state";

        /// <summary>
        /// Expression-bodied, so each access builds a fresh options object. The column names in
        /// Properties must match the dictionary keys, and enums are stored by their string names.
        /// BatchSize 3 here is separate from the BatchSize constant below.
        /// </summary>
        private BatchOptions<WorkScheduleRowState> BatchOptionStatesRowBase =>
                new BatchOptions<WorkScheduleRowState>
                {
                    BatchSize = 3,
                    Properties = new List<string>
                    {
                        "page_type", "is_collapsed", "is_pinned", "group_type", "group_id", "manager_id", "employee_id"
                    },
                    GetDynamicParametersFromObject = cargo =>
                        new Dictionary<string, object>
                        {
                            { "page_type", cargo.PageType.ToString() },
                            { "is_collapsed", cargo.IsCollapsed },
                            { "is_pinned", cargo.IsPinned },
                            { "group_type", cargo.GroupType.ToString() },
                            { "group_id", cargo.GroupId },
                            { "manager_id", cargo.ManagerId },
                            { "employee_id", cargo.EmployeeId }
                        },
                    IdProperty = "id",
                    TableName = RowStateTableName
                };

        /// <summary>
        /// Both values are passed only to SqlInPartHelper when ListRowStates builds its id filter.
        /// </summary>
        private const int BatchSize = 200;
        private const int MaxIterationsInStrategy = 1000;

        public List<WorkScheduleRowState> ListRowStates(WorkScheduleRowStateFilterDAL filter, ITransactionHelper t)
        {
            // ToList inside this block reads all results before the helper is disposed.
            using (var sqlInPartHelper = new SqlInPartHelper(t, BatchSize, MaxIterationsInStrategy, nameof(ListRowStates)))
            {
                var parameters = new DynamicParameters();

                // Group parameters are named groupId_i and groupType_i, so they cannot clash with
                // managerId, employeeId or pageType added below.
                var groupById = GetGroupPartQueryWithParams(filter);
                parameters.AddDynamicParams(groupById.DynamicParameters);

                var statesRowFilter = "";

                // With no row ids given, every row for the owner and page type that passes the
                // group filter is returned.
                if (!filter.StateRowIds.IsNullOrEmpty())
                {
                    var idInList = sqlInPartHelper.GetInPart(filter.StateRowIds, "id");
                    statesRowFilter = $"AND ({idInList})";
                }

                // Ownership is an OR. If managerId or employeeId is null, that comparison is never
                // true in SQL, so only rows owned by the other id match.
                var sql = $@"
                    SELECT work_schedule_row_state.id, group_id, group_type, manager_id, employee_id, page_type, is_collapsed, is_pinned FROM work_schedule_row_state
                    WHERE (manager_id = @managerId OR employee_id = @employeeId) AND page_type = @pageType {groupById.Query} {statesRowFilter}";

                // The manager id is sent as a non-Unicode string; the employee id uses Dapper's
                // default type mapping.
                parameters.Add("managerId", filter.ManagerId, DbType.AnsiString);
                parameters.Add("employeeId", filter.EmployeeId);
                parameters.Add("pageType", filter.PageType.ToString());

                return DapperHelper.Query<WorkScheduleRowState>(sql, parameters, t).ToList();
            }
        }


        private static QueryWithParameters GetGroupPartQueryWithParams(WorkScheduleRowStateFilterDAL filter)
        {
            var result = new QueryWithParameters();

            if (filter.GroupIdAndType.IsNullOrEmpty())
            {
                return result;
            }

            var groupFilterParts = new List<string>();

            foreach (var (x, i) in filter.GroupIdAndType.WithIndex())
            {
                var groupIdParameterName = $"groupId_{i}";
                var groupTypeParameterName = $"groupType_{i}";

                groupFilterParts.Add($"(group_id = @{groupIdParameterName} AND group_type = @{groupTypeParameterName})");

                result.DynamicParameters.Add(groupIdParameterName, x.Key);
                result.DynamicParameters.Add(groupTypeParameterName, x.Value.ToString());
            }

            // The leading space and AND let this text be appended straight after the page_type
            // condition.
            result.Query = $" AND ({string.Join(" OR ", groupFilterParts)})";
            return result;
        }

        public void AddRowStates(List<WorkScheduleRowState> rows, ITransactionHelper t)
        {
            // The callback sets Id on each inserted row, so callers can use the rows afterwards,
            // for example to update them.
            BatchInsertAndSetItemIds(BatchInsertOptions<WorkScheduleRowState, int>.FromBase(BatchOptionStatesRowBase, rows,
                (row, newId) => row.Id = newId), t);
        }


        public void DeleteRowStates(List<int> rowStateIds, ITransactionHelper t)
        {
            var idInList = SQLHelper.ExpandInClause("id IN ({0})", rowStateIds);
            var sqlWhere = $"({idInList})";

            // No parameter object is passed, so the ids are placed in the SQL text by
            // ExpandInClause.
            Delete(sqlWhere, parameterValue: null, tableName: RowStateTableName, t: t);
        }

        public void UpdateRowState(WorkScheduleRowState rowState, ITransactionHelper t)
        {
            var parameters = new DynamicParameters();
            parameters.Add("managerId", rowState.ManagerId, DbType.AnsiString);
            parameters.Add("employeeId", rowState.EmployeeId);
            parameters.Add("isPinned", rowState.IsPinned);
            parameters.Add("isCollapsed", rowState.IsCollapsed);
            parameters.Add("id", rowState.Id);
            parameters.Add("pageType", rowState.PageType.ToString());

            // Only the two flags change. The owner and page-type conditions mean an id from
            // another user or page updates nothing, and that case is not reported.
            var sql = @"UPDATE work_schedule_row_state SET is_collapsed = @isCollapsed, is_pinned = @isPinned
            WHERE id = @id AND (manager_id = @managerId OR employee_id = @employeeId) AND page_type = @pageType";

            DapperHelper.Execute(sql, parameters, t);
        }

        public void DeleteRowStatesForGroup(int groupId, WorkScheduleGroupType groupType, ITransactionHelper t)
        {
            var parameters = new DynamicParameters();

            parameters.Add(nameof(groupId), groupId);
            parameters.Add(nameof(groupType), groupType.ToString());

            // Removes the states of every user for this group and type.
            var sql = $@"DELETE FROM work_schedule_row_state WHERE group_type = @{nameof(groupType)} AND group_id  = @{nameof(groupId)}";

            DapperHelper.Execute(sql, parameters, t);
        }

        public void DeleteRowStatesForUser(string managerId, int? employeeId, ITransactionHelper t)
        {
            var parameters = new DynamicParameters();

            parameters.Add(nameof(managerId), managerId, DbType.AnsiString);
            parameters.Add(nameof(employeeId), employeeId);

            // Removes rows matching either id; a null argument matches nothing, so only the other
            // id's rows go.
            var sql = @"DELETE FROM work_schedule_row_state WHERE manager_id = @managerId OR employee_id = @employeeId";

            DapperHelper.Execute(sql, parameters, t);
        }
    }
}
