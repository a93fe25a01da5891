/*
 * Reads and writes the work schedule overview tables: rows, their days, shifts, tasks and shift
 * statuses, published shifts with their departments, skills, recipients and listing statuses, and
 * per-location notes. The single read path runs one joined query and folds the repeated result
 * lines back into a row, day and shift tree through id-keyed maps that live only for that call.
 * Inserts go through base-class batch helpers driven by the BatchOptions getters further down, and
 * most copy generated ids back so that parents go in before the children that reference them.
 * Position-scoped deletes walk row, day, shift and published shift, optionally narrowed by date
 * intervals from GetIntervalsPart. Because of that walk, relation tables must be cleared before
 * published shifts, and published shifts before the days and shifts that locate them.
 */
using Dapper;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Calmeria.DataAccess.Staffing.WorkSchedule;

[Log]
public class WorkScheduleOverviewSqlDb : WorkScheduleBaseSqlDb
{
    /// <summary>
    /// Loads rows with their days, shifts, published shifts and tasks in one joined query. Each
    /// parent repeats on every joined child line, so the mapper dedupes by id and returns each row
    /// once.
    /// </summary>
    public List<WorkScheduleRow> ListOverviewRowsWithRelationsForUserAndFilters(WorkScheduleFilters filters, ITransactionHelper t)
    {
       // FromFilters turns the filters into SQL text and parameters. CombinedFiltersQuery is
       // appended after WHERE 1=1, and Parameters is handed to Dapper with the query, so the two
       // must always travel together. The 1=1 keeps the statement valid when the filter text is
       // empty.
       var filtersQuery = FiltersQuery.FromFilters(filters, null);

       // This join text is spliced in directly after FROM row. Everything that follows refers to
       // the aliases day and shift, which only this text introduces, so a change to the shared
       // builder must keep those alias names or the whole query stops compiling.
       string dayRowJoinPart = GetDayRowJoinPartForFiltersQuery(filtersQuery);

       // Hides recipients whose position already has an assigned replacement shift on the same
       // date, since they cannot take another shift that day.
       string manualRecipientExclusionQuery = """
           AND NOT EXISTS (
                SELECT *
                FROM work_schedule_overview_row row2
                JOIN work_schedule_overview_day day2 ON day2.overview_row_id = row2.id
                JOIN work_schedule_overview_shift shift2 ON shift2.overview_day_id = day2.id
                JOIN work_schedule_overview_published_shift published_shift2 ON shift2.id = published_shift2.replacement_shift_id
                WHERE day2.date = day.date AND row2.position_id = recipient.position_id AND published_shift2.status = 'Assigned'
            )
        """;

       // Each published shift links to both its original and its replacement shift through the
       // union below, so a shift row picks it up from either side. When both ids are equal, the
       // second branch skips it so the shift is not joined twice.
       string query = $@"
            SELECT row.id, row.position_id, row.location_id,
                day.id, day.overview_row_id as RowId,
                day.date as Date,
                shift.id, shift.shift_type_id, shift.overview_day_id as DayId,
                shift_status.status as Status,
                (CASE WHEN row.position_id IS NULL THEN 1 ELSE 0 END) as IsUnassigned,
                published_shift.id, published_shift.replacement_shift_id, published_shift.status, published_shift.original_shift_id, published_shift.is_published_to_all, day.date,
                
            CASE WHEN e_substitutes.employee_id IS NOT NULL THEN CONCAT(e_substitutes.last_name, ' ', e_substitutes.first_name) ELSE NULL END as substitutes,
            CASE WHEN e_subsituted_by.employee_id IS NOT NULL THEN CONCAT(e_subsituted_by.last_name, ' ', e_subsituted_by.first_name) ELSE NULL END as substitutedBy,
        
                published_shift_department.department_id, published_shift_skill.skill_id, published_shift_listing_status.status,
                recipient.id, recipient.published_shift_id, recipient.position_id, recipient.created_date, recipient.is_notified, recipient.has_requested,
                task.id, task.overview_shift_id as ShiftId, task.shift_type_id, task.start_time, task.end_time, task.notes
            FROM work_schedule_overview_row row
            {dayRowJoinPart}
            LEFT JOIN (
            SELECT published_shift.id, published_shift.original_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.original_shift_id IS NOT NULL
            UNION ALL
            SELECT published_shift.id, published_shift.replacement_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.replacement_shift_id IS NOT NULL
                AND (published_shift.original_shift_id IS NULL OR published_shift.replacement_shift_id <> published_shift.original_shift_id)
        ) published_shift_link ON published_shift_link.linked_shift_id = shift.id
            LEFT JOIN work_schedule_overview_published_shift published_shift ON published_shift.id = published_shift_link.id
            LEFT JOIN work_schedule_overview_published_shift_department published_shift_department ON published_shift_department.published_shift_id = published_shift.id
            LEFT JOIN work_schedule_overview_published_shift_skill published_shift_skill ON published_shift_skill.published_shift_id = published_shift.id
            LEFT JOIN work_schedule_overview_published_shift_listing_status published_shift_listing_status ON published_shift_listing_status.published_shift_id = published_shift.id
            LEFT JOIN work_schedule_overview_published_shift_recipient recipient ON recipient.published_shift_id = published_shift.id {manualRecipientExclusionQuery} AND published_shift.status != 'Assigned'
            
            --Person being substituted (only on replacement-shift rows)
            LEFT JOIN work_schedule_overview_shift original_shift_for_substitutes
                ON original_shift_for_substitutes.id = published_shift.original_shift_id
                AND published_shift.original_shift_id <> shift.id
            LEFT JOIN work_schedule_overview_day original_day_for_substitutes ON original_day_for_substitutes.id = original_shift_for_substitutes.overview_day_id
            LEFT JOIN work_schedule_overview_row original_row_for_substitutes ON original_row_for_substitutes.id = original_day_for_substitutes.overview_row_id
            LEFT JOIN employee_position ep_subsitutes ON ep_subsitutes.position_id = original_row_for_substitutes.position_id
            LEFT JOIN employee e_substitutes ON e_substitutes.employee_id = ep_subsitutes.employee_id

            --Person doing the substitution (only on original-shift rows)
            LEFT JOIN work_schedule_overview_shift replacement_shift_for_substituted_by
                ON replacement_shift_for_substituted_by.id = published_shift.replacement_shift_id
                AND published_shift.replacement_shift_id <> shift.id
            LEFT JOIN work_schedule_overview_day replacement_day_for_substituted_by ON replacement_day_for_substituted_by.id = replacement_shift_for_substituted_by.overview_day_id
            LEFT JOIN work_schedule_overview_row replacement_row_for_substituted_by ON replacement_row_for_substituted_by.id = replacement_day_for_substituted_by.overview_row_id
            LEFT JOIN employee_position ep_substituted_by ON ep_substituted_by.position_id = replacement_row_for_substituted_by.position_id
            LEFT JOIN employee e_subsituted_by ON e_subsituted_by.employee_id = ep_substituted_by.employee_id
        
            LEFT JOIN work_schedule_overview_task task ON task.overview_shift_id = shift.id
            LEFT JOIN work_schedule_overview_shift_status shift_status ON shift_status.shift_id = shift.id
            WHERE 1=1 {filtersQuery.CombinedFiltersQuery}
            ORDER BY row.id, row.position_id, day.overview_row_id, day.id, shift.overview_day_id, shift.id, task.start_time, task.end_time";

        // These maps persist across all result lines so repeated parents resolve to the first
        // instance, and children attach to it only once.
        Dictionary<long, WorkScheduleRow> rowMap = new Dictionary<long, WorkScheduleRow>();
        // dayMap is shared across every row of the result. That works because a day id belongs to
        // exactly one row through overview_row_id.
        Dictionary<long, WorkScheduleDay> dayMap = new Dictionary<long, WorkScheduleDay>();
        Dictionary<long, WorkScheduleShift> shiftMap = new Dictionary<long, WorkScheduleShift>();
        // One published shift can arrive on lines for two different shifts. With original shift 10
        // and replacement shift 20, the union yields links (p, 10) and (p, 20), so p shows up
        // under both shifts. If both ids are 10, only (p, 10) remains. This map is keyed by
        // string, unlike the others.
        Dictionary<string, WorkScheduleOverviewPublishedShift> publishedShiftMap = new Dictionary<string, WorkScheduleOverviewPublishedShift>();
        // Task ids repeat because the department, skill, listing status and recipient joins
        // multiply lines. A shift with 2 departments, 3 skills, one listing status and 2
        // recipients returns each of its tasks on 12 lines.
        Dictionary<long, WorkScheduleTask> taskMap = new Dictionary<long, WorkScheduleTask>();

        // The two ints and the string take the department id, skill id and listing status columns
        // between the published shift and the recipient.
        var mappingTypes = new[] { typeof(WorkScheduleRow), typeof(WorkScheduleDay), typeof(DayOverviewData),
                                   typeof(WorkScheduleShift), typeof(OverviewShiftStatus), typeof(WorkScheduleOverviewPublishedShift),
                                   typeof(int), typeof(int), typeof(string),
                                   typeof(WorkScheduleOverviewPublishedShiftRecipient),
                                   typeof(WorkScheduleTask) };

        // Each result line is split into the eleven mapped types in the order of mappingTypes. The
        // column order in the SELECT must match this list and splitOn.
        t.Connection.Query(query, mappingTypes,
            (readObjs) => MapQueryResultsToOverviewRowsWithData(readObjs, mappingTypes, rowMap, dayMap, shiftMap, publishedShiftMap, taskMap),
            filtersQuery.Parameters,
            t.Transaction,
            splitOn: "id, id, Date, id, Status, id, department_id, skill_id, status, id, id")
                        .AsList();

        // Rows come out in the query's ORDER BY order, starting with row.id, because rowMap is
        // filled as lines arrive and is never removed from.
        return rowMap.Values.ToList();
    }

    private string GetDayRowJoinPartForFiltersQuery(FiltersQuery filtersQuery)
    {
        return GetDayRowJoinPartForFiltersQuery(filtersQuery, "overview");
    }

    /// <summary>
    /// Dapper calls this once per result line and collects the return values into a list, which the
    /// caller drops after AsList. So returning the same row for many lines does no harm. The real
    /// output is the tree built up in the maps passed in, which persist between calls.
    /// </summary>
    private WorkScheduleRow MapQueryResultsToOverviewRowsWithData(
        object[] readObjs,
        Type[] mappingTypes,
        Dictionary<long, WorkScheduleRow> rowMap,
        Dictionary<long, WorkScheduleDay> dayMap,
        Dictionary<long, WorkScheduleShift> shiftMap,
        Dictionary<string, WorkScheduleOverviewPublishedShift> publishedShiftMap,
        Dictionary<long, WorkScheduleTask> taskMap)
    {
        // The row is always present. Day, shift and later parts can be null from the LEFT JOINs,
        // so mapping stops at the first missing level.
        WorkScheduleRow rowToUse = AddRowInfo(readObjs, rowMap);
        WorkScheduleDay dayToUse = AddDayInfo(readObjs, rowToUse, dayMap);
        // A row with no matched day on this line is still in rowMap, so it is returned without any
        // day being added from this line.
        if (dayToUse == null) return rowToUse;
        WorkScheduleShift shiftToUse = AddShiftInfo(readObjs, dayToUse, shiftMap, mappingTypes);
        // A day without a shift keeps its place in Days. Published shifts and tasks hang only off
        // shifts, so this line has nothing more to attach.
        if (shiftToUse == null) return rowToUse;
        // Both calls receive the stored shiftToUse, not this line's freshly mapped shift, so
        // children attach to the first instance seen for the id.
        AddPublishedShiftInfo(readObjs, mappingTypes, shiftToUse, publishedShiftMap);
        AddTaskInfo(readObjs, mappingTypes, shiftToUse, taskMap);
        return rowToUse;
    }

    private WorkScheduleRow AddRowInfo(
        object[] readObjs,
        Dictionary<long, WorkScheduleRow> rowMap)
    {
        // Index 0 is set on every line because each line starts from a row in FROM, and row.id is
        // its key.
        var row = (WorkScheduleRow)readObjs[0];
        // On a repeated id, the row object Dapper just built is dropped and the stored one is
        // returned, so the row's fields come from the first line seen.
        if (!rowMap.ContainsKey(row.Id))
        {
            rowMap.Add(row.Id, row);
        }
        return rowMap[row.Id];
    }

    private WorkScheduleDay AddDayInfo(
        object[] readObjs,
        WorkScheduleRow rowToUse,
        Dictionary<long, WorkScheduleDay> dayMap)
    {
        // Index 1 follows the order of mappingTypes. Dapper leaves this slot null when every
        // column of the day segment on this line is null.
        WorkScheduleDay day = (WorkScheduleDay)readObjs[1];
        if (day == null)
        {
            return null;
        }

        // The overview data is attached only the first time a day is seen. Later lines for the
        // same day reuse the stored instance.
        if (!dayMap.ContainsKey(day.Id))
        {
            // Index 2 holds the DayOverviewData built from the columns starting at Date, the split
            // point after the day id and RowId.
            DayOverviewData daysOverviewData = (DayOverviewData)readObjs[2];
            day.OverviewData = daysOverviewData;
            dayMap.Add(day.Id, day);
            // Days are appended in first-seen order. The ORDER BY makes that day.id order within
            // each row.
            rowToUse.Days.Add(day);
        }
        return dayMap[day.Id];
    }

    private WorkScheduleShift AddShiftInfo(
        object[] readObjs,
        WorkScheduleDay dayToUse,
        Dictionary<long, WorkScheduleShift> shiftMap,
        Type[] mappingTypes)
    {
        // Index 3 is the shift segment. It is null on lines that carry no shift.
        var shift = (WorkScheduleShift)readObjs[3];
        if (shift == null)
        {
            return null;
        }
        // The status is set on every line's fresh shift object, but only the first one seen for an
        // id is stored and returned.
        shift.OverviewData.Status = GetShiftStatus(readObjs, mappingTypes);
        if (!shiftMap.ContainsKey(shift.Id))
        {
            // Shifts join their day's list in first-seen order, which the ORDER BY keeps as
            // shift.id order within each day.
            dayToUse.Shifts.Add(shift);
            shiftMap.Add(shift.Id, shift);
        }
        return shiftMap[shift.Id];
    }

    /// <summary>
    /// With no row in the shift status table the column is null, and the shift gets status 0.
    /// </summary>
    private OverviewShiftStatus GetShiftStatus(object[] readObjs, Type[] mappingTypes)
    {
        // The slot is looked up by type in mappingTypes rather than taken from a fixed position.
        int otherStatusIndex = GetTypeIndexInMap<OverviewShiftStatus>(mappingTypes);
        var badStatus = readObjs[otherStatusIndex];
        // A null here comes from the shift status LEFT JOIN finding no status row for this shift.
        if (badStatus != null)
        {
            return (OverviewShiftStatus)badStatus;
        }

        return 0;
    }

    public void AddOverviewRows(List<WorkScheduleRow> rows, ITransactionHelper t)
    {
        // The setter copies each generated id onto its row object. New days need that id as their
        // RowId. PositionId passes through NullableLong2Null, and a row stored with a NULL
        // position_id is what the load query reports as IsUnassigned = 1.
        BatchInsertAndSetItemIds(
           BatchInsertOptions<WorkScheduleRow, long>.FromBase(BatchOptionsRowBase, rows, (setup, newId) => { setup.SetNewId(newId); }), t);
    }

    public void AddOverviewDays(List<WorkScheduleDay> days, ITransactionHelper t)
    {
        // The insert reads each day's RowId and OverviewData.Date. Rows must therefore already
        // have ids, and OverviewData must not be null or the parameter lambda throws. Generated
        // ids are copied back for use as the shifts' DayId.
        BatchInsertAndSetItemIds(
           BatchInsertOptions<WorkScheduleDay, long>.FromBase(BatchOptionsDaysBase, days, (setup, newId) => { setup.SetNewId(newId); }), t);
    }

    public void AddOverviewShifts(List<WorkScheduleShift> shifts, ITransactionHelper t)
    {
        // New shifts need their day's DayId. Their generated ids are what tasks take as ShiftId
        // and published shifts take as ReplacementShiftId or OriginalShiftId.
        BatchInsertAndSetItemIds(
           BatchInsertOptions<WorkScheduleShift, long>.FromBase(BatchOptionsShiftsBase, shifts, (setup, newId) => { setup.SetNewId(newId); }), t);
    }
    public void AddOverviewTasks(List<WorkScheduleTask> tasks, ITransactionHelper t)
    {
        // A null Notes value is stored as an empty string through Null2EmptyString. Generated ids
        // are copied back onto the tasks.
        BatchInsertAndSetItemIds(
           BatchInsertOptions<WorkScheduleTask, long>.FromBase(BatchOptionsTasksBase, tasks, (setup, newId) => { setup.SetNewId(newId); }), t);
    }

    public void AddPublishedShifts(List<WorkScheduleOverviewPublishedShift> publishedShifts, ITransactionHelper t)
    {
        // Status is written by enum name. Generated ids are copied back, and the department,
        // skill, recipient and listing status inserts need them as PublishedShiftId.
        BatchInsertAndSetItemIds(
           BatchInsertOptions<WorkScheduleOverviewPublishedShift, long>.FromBase(BatchOptionsPublishedShiftsBase, publishedShifts, (setup, newId) => { setup.SetNewId(newId); }), t);
    }

    public void AddPublishedShiftSkills(List<PublishedShiftSkill> skills, ITransactionHelper t)
    {
        // The skill, department, recipient and listing status inserts pass no id setter, so the
        // objects keep their ids after insert.
        BatchInsertAndSetItemIds(
          BatchInsertOptions<PublishedShiftSkill, int>.FromBase(BatchOptionsPublishedShiftSkillBase, skills, null), t);
    }

    /// <summary>
    /// Each department entry pairs a PublishedShiftId with a DepartmentId. The published shift must
    /// already exist with its id.
    /// </summary>
    public void AddPublishedShiftDepartments(List<PublishedShiftDepartment> departments, ITransactionHelper t)
    {
        BatchInsertAndSetItemIds(
          BatchInsertOptions<PublishedShiftDepartment, int>.FromBase(BatchOptionsPublishedShiftDepartmentBase, departments, null), t);
    }

    /// <summary>
    /// The recipient's PositionId and PublishedShiftId must already be set. CreatedDate, IsNotified
    /// and HasRequested are written as given.
    /// </summary>
    public void AddPublishedShiftRecipients(List<WorkScheduleOverviewPublishedShiftRecipient> recipients, ITransactionHelper t)
    {
        BatchInsertAndSetItemIds(
          BatchInsertOptions<WorkScheduleOverviewPublishedShiftRecipient, int>.FromBase(BatchOptionsPublishedShiftRecipientBase, recipients, null), t);
    }

    /// <summary>
    /// The listing status is written by enum name, as
    /// BatchOptionsPublishedShiftEmployeeListingStatusBase shows.
    /// </summary>
    public void AddPublishedShiftEmployeeListingStatuses(List<PublishedShiftEmployeeListingStatus> listingStatuses, ITransactionHelper t)
    {
        BatchInsertAndSetItemIds(
          BatchInsertOptions<PublishedShiftEmployeeListingStatus, int>.FromBase(BatchOptionsPublishedShiftEmployeeListingStatusBase, listingStatuses, null), t);
    }

    public void SetPublishedShiftAssigned(long replacementShiftId, long publishedShiftId, ITransactionHelper t)
    {
        // Once the status is Assigned, the load query stops joining this published shift's
        // recipients. It also hides, on that date, any recipient whose position owns the row that
        // holds replacementShiftId.
        UpdatePublishedShift(WorkScheduleOverviewPublishedShiftStatus.Assigned, replacementShiftId, publishedShiftId, t);
    }

    /// <summary>
    /// Points the published shift at a new shift on an unassigned row and puts it back to
    /// Published.
    /// </summary>
    public void ResetAssignedShiftToPublished(long newUnassignedRowShiftId, long publishedShiftId, ITransactionHelper t)
    {
        UpdatePublishedShift(WorkScheduleOverviewPublishedShiftStatus.Published, newUnassignedRowShiftId, publishedShiftId, t);
    }

    /// <summary>
    /// The status is stored by enum name, so renaming an enum member breaks matches against
    /// existing rows and the 'Assigned' literals in the load query.
    /// </summary>
    private void UpdatePublishedShift(WorkScheduleOverviewPublishedShiftStatus status, long replacementShiftId, long publishedShiftId, ITransactionHelper t)
    {
        // The three placeholders come from GetParameterName and must match the property names of
        // the anonymous object below.
        string query = $@"UPDATE work_schedule_overview_published_shift SET status = {DataHelper.GetParameterName("status")}, replacement_shift_id = {DataHelper.GetParameterName("replacementShiftId")} WHERE id = {DataHelper.GetParameterName("publishedShiftId")}";

        var parameters = new
        {
            status = status.ToString(),
            replacementShiftId = replacementShiftId,
            publishedShiftId = publishedShiftId,
        };

        DapperHelper.Execute(query, parameters, t);
    }

    public void DeletePublishedShiftWithRelations(long id, ITransactionHelper t)
    {
        // Goes through the list version, so a single id still runs all five delete statements in
        // the same order.
        DeletePublishedShiftsWithRelations(new List<long> { id }, t);
    }

    /// <summary>
    /// Deletes child tables first and the published shift itself last, so no relation row is left
    /// pointing at a removed published shift. An empty list returns before any SQL runs.
    /// </summary>
    public static void DeletePublishedShiftsWithRelations(List<long> ids, ITransactionHelper t)
    {
        if (ids.Count == 0)
        {
            return;
        }

        // The table order matters. The main table must stay last.
        var deleteStatements = new List<(string TableName, string InPartTableKey)>
        {
            ("work_schedule_overview_published_shift_department", "published_shift_id"),
            ("work_schedule_overview_published_shift_skill", "published_shift_id"),
            ("work_schedule_overview_published_shift_recipient", "published_shift_id"),
            ("work_schedule_overview_published_shift_listing_status", "published_shift_id"),
            ("work_schedule_overview_published_shift", "id")
        };

        // One helper serves all five statements and is disposed when the method returns, after the
        // last delete.
        using var helper = new SqlInPartHelper(t, batchSize: 200, inlineParameterThreshold: 1000, callingMethodName: "DeletePublishedShiftsWithRelations");

        foreach (var (tableName, inPartTableKey) in deleteStatements)
        {
            // The IN clause is rebuilt for each table because the key column differs:
            // published_shift_id on the four relation tables, and id on the main table.
            string idIn = helper.GetInPart(ids, inPartTableKey);
            // The table and column names come only from the fixed list above, and the ids go
            // through the helper.
            string query = $"DELETE FROM {tableName} WHERE {idIn}";
            DapperHelper.Execute(query, t);
        }
    }

    public static void ChangeRowIdForOverviewDays(long oldRowId, long newRowId, List<DateTimeInterval> intervals, ITransactionHelper t)
    {
        // With no intervals the date filter is dropped, and every day of oldRowId moves to
        // newRowId.
        QueryWithParameters intervalsPart = GetIntervalsPart(select: "date BETWEEN {0} AND {1}", intervals);

        // UPDATE with an alias and a FROM clause is SQL Server syntax. The interval text names
        // date unqualified, which resolves to this day table.
        string updateStatement = $@"UPDATE day
                            SET overview_row_id = @newRowId
                            FROM work_schedule_overview_day day
                            WHERE overview_row_id = @oldRowId {intervalsPart.Query}";

        // The interval parameters start0, end0 and so on already sit in this object. The two row
        // ids are added alongside them under names that cannot clash.
        intervalsPart.DynamicParameters.AddDynamicParams(new
        {
            oldRowId,
            newRowId
        });

        DapperHelper.Execute(updateStatement, intervalsPart.DynamicParameters, t);
    }

    public static void ChangePositionIdForPublishedShiftRecipients(long oldPositionId, long newPositionId, List<DateTimeInterval> intervals, ITransactionHelper t)
    {
        // A recipient's date comes only from the original shift of its published shift. With
        // intervals given, recipients of published shifts without an original shift never match.
        QueryWithParameters intervalsPart = GetIntervalsPart(select: @"(
                                SELECT TOP 1 date FROM work_schedule_overview_day day
                                INNER JOIN work_schedule_overview_shift shift ON shift.overview_day_id = day.id
                                INNER JOIN work_schedule_overview_published_shift pubshift ON pubshift.original_shift_id = shift.id
                                WHERE pubshift.id = rec.published_shift_id
                            ) BETWEEN {0} AND {1}", intervals);

        // Only recipient rows currently on oldPositionId are moved. Rows already on newPositionId
        // stay as they are.
        string updateStatement = $@"UPDATE rec
                            SET position_id = @newPositionId
                            FROM work_schedule_overview_published_shift_recipient rec
                            WHERE position_id = @oldPositionId {intervalsPart.Query}";

        // Added to the same DynamicParameters that already holds the interval bounds, so one
        // object binds every placeholder in the statement.
        intervalsPart.DynamicParameters.AddDynamicParams(new
        {
            oldPositionId,
            newPositionId
        });

        DapperHelper.Execute(updateStatement, intervalsPart.DynamicParameters, t);
    }

    private static QueryWithParameters GetIntervalsPart(string select, List<DateTimeInterval> intervals)
    {
        var result = new QueryWithParameters();
        // A null list is handled the same as an empty one, so callers may pass either.
        var intervalParameters = (intervals ?? new List<DateTimeInterval>()).Select((interval, index) =>
        {
            var parameters = new DynamicParameters();
            // The index suffix keeps names unique across intervals, so no parameter overwrites
            // another.
            var startDateParameterName = $"start{index}";
            var endDateParameterName = $"end{index}";

            parameters.Add(startDateParameterName, interval.Start);
            parameters.Add(endDateParameterName, interval.End);

            // string.Format fills the placeholders, so any other brace in select must be doubled.
            // Interpolated callers write {{0}} so that a literal {0} reaches this call.
            return new QueryWithParameters(
                string.Format(select, $"@{startDateParameterName}", $"@{endDateParameterName}"),
                parameters);
        }).ToList();
        // Callers read the interval bounds back from result.DynamicParameters and add their own
        // values to it, so this merge must happen before the result is returned.
        AddDynamicParameters(result, intervalParameters);
        // An empty list leaves the Query null rather than an empty "AND ()", which would be
        // invalid SQL.
        result.Query = intervalParameters.Any() ? $" AND ({string.Join(" OR ", intervalParameters.Select(param => param.Query))})" : null;
        return result;
    }

    /// <summary>
    /// Deletes by each recipient's Id alone. The other fields of the passed objects play no part.
    /// </summary>
    public void DeletePublishedShiftRecipients(List<WorkScheduleOverviewPublishedShiftRecipient> recipients, ITransactionHelper t)
    {
        var ids = recipients.Select(rec => rec.Id);
        string idIn = SQLHelper.ExpandInClause("id IN ({0})", ids);

        string query = "DELETE FROM work_schedule_overview_published_shift_recipient WHERE " + idIn;
        DapperHelper.Execute(query, t);
    }

    public void UpdatePublishedShiftRecipients(List<WorkScheduleOverviewPublishedShiftRecipient> recipients, ITransactionHelper t)
    {
        // Reuses the insert options, so an update writes the same columns an insert would, matched
        // on the id that GetIdParameter supplies.
        BatchUpdate(BatchUpdateOptions<WorkScheduleOverviewPublishedShiftRecipient>.FromBase(BatchOptionsPublishedShiftRecipientBase, GetIdParameter, recipients), t);
    }

    public void UpdateOverviewShifts(List<WorkScheduleShift> shifts, ITransactionHelper t)
    {
        // Writes overview_day_id and shift_type_id for each shift, the same column set as the
        // shift insert.
        BatchUpdate(BatchUpdateOptions<WorkScheduleShift>.FromBase(BatchOptionsShiftsBase, GetIdParameter, shifts), t);
    }

    public void UpdateOverviewPublishedShifts(List<WorkScheduleOverviewPublishedShift> shifts, ITransactionHelper t)
    {
        // Rewrites replacement, original, status and visibility for each published shift. The
        // status is again stored by enum name.
        BatchUpdate(BatchUpdateOptions<WorkScheduleOverviewPublishedShift>.FromBase(BatchOptionsPublishedShiftsBase, GetIdParameter, shifts), t);
    }

    public void UpdateOverviewTasks(List<WorkScheduleTask> tasks, ITransactionHelper t)
    {
        // Rewrites every task column, and a null Notes value is again stored as an empty string.
        BatchUpdate(BatchUpdateOptions<WorkScheduleTask>.FromBase(BatchOptionsTasksBase, GetIdParameter, tasks), t);
    }

    public void DeleteOverviewRowsForPosition(long positionId, ITransactionHelper t)
    {
        // Value is the parameter name that Delete binds positionId to, and
        // GetSelectIdForPositionQueryPart relies on the same name.
        string whereQueryPart = $"position_id = {DataHelper.GetParameterName("Value")}";
        Delete(whereQueryPart, positionId, "work_schedule_overview_row", t);
    }

    public void DeleteOverviewDaysForPosition(long positionId, List<DateTimeInterval> intervals, ITransactionHelper t)
    {
        QueryWithParameters intervalsPart = GetIntervalsPart(select: $"date BETWEEN {{0}} AND {{1}}", intervals);

        // The interval text sits outside the IN, so it narrows the days themselves by date. With
        // no intervals, every day of the position's rows is deleted.
        string whereQueryPart = $@"overview_row_id IN ({GetSelectIdForPositionQueryPart()}) {intervalsPart.Query}";
        Delete(whereQueryPart, positionId, "work_schedule_overview_day", t, intervalsPart.DynamicParameters);
    }

    public void DeleteOverviewShiftsForPosition(long positionId, List<DateTimeInterval> intervals, ITransactionHelper t)
    {
        QueryWithParameters intervalsPart = GetIntervalsPart(select: $"date BETWEEN {{0}} AND {{1}}", intervals);

        // Here the interval text sits inside the day subquery, so only shifts on the position's
        // days within range are removed. The days themselves are left in place.
        string whereQueryPart = $@"overview_day_id IN (
                       SELECT id FROM work_schedule_overview_day
                       WHERE overview_row_id IN (
                          {GetSelectIdForPositionQueryPart()}) {intervalsPart.Query})";
        Delete(whereQueryPart, positionId, "work_schedule_overview_shift", t, intervalsPart.DynamicParameters);
    }

    public void DeletePublishedShiftRecipientsForPosition(long positionId, List<DateTimeInterval> intervals, ITransactionHelper t)
    {
        // The full table name, not an alias, is used inside the subquery below to refer to the
        // outer recipient row being deleted.
        string recipientTable = "work_schedule_overview_published_shift_recipient";
        // Dates are looked up through both the original and the replacement shift. TOP 1 keeps the
        // subquery scalar when both link to days.
        QueryWithParameters intervalsPart = GetIntervalsPart(select: $@"(
                                SELECT TOP 1 date FROM work_schedule_overview_day day
                                INNER JOIN work_schedule_overview_shift shift ON shift.overview_day_id = day.id
                                INNER JOIN (
            SELECT published_shift.id, published_shift.original_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.original_shift_id IS NOT NULL
            UNION ALL
            SELECT published_shift.id, published_shift.replacement_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.replacement_shift_id IS NOT NULL
                AND (published_shift.original_shift_id IS NULL OR published_shift.replacement_shift_id <> published_shift.original_shift_id)
        ) pubshift_link ON pubshift_link.linked_shift_id = shift.id
                                INNER JOIN work_schedule_overview_published_shift pubshift ON pubshift.id = pubshift_link.id
                                WHERE pubshift.id = {recipientTable}.published_shift_id
                            ) BETWEEN {{0}} AND {{1}}", intervals);

        // The literal @Value must match the parameter name that Delete binds positionId to, as
        // GetSelectIdForPositionQueryPart uses the same name.
        string whereQueryPart = $"position_id = @Value {intervalsPart.Query}";
        Delete(whereQueryPart, positionId, recipientTable, t, intervalsPart.DynamicParameters);
    }

    /// <summary>
    /// Relation tables are cleared before the published shifts they point to. All five steps use
    /// the same position and intervals, so they select the same set of published shifts.
    /// </summary>
    public void DeletePublishedShiftsWithRelationsForPosition(long positionId, List<DateTimeInterval> intervals, ITransactionHelper t)
    {
        List<string> relationTablesToDeleteFrom = new List<string>();
        relationTablesToDeleteFrom.Add("work_schedule_overview_published_shift_department");
        relationTablesToDeleteFrom.Add("work_schedule_overview_published_shift_skill");
        relationTablesToDeleteFrom.Add("work_schedule_overview_published_shift_recipient");
        relationTablesToDeleteFrom.Add("work_schedule_overview_published_shift_listing_status");

        foreach (var relationTableName in relationTablesToDeleteFrom)
        {
            // Each call repeats the same walk through the position's rows, days and shifts. These
            // deletes therefore find anything only while those days and shifts still exist.
            DeletePublishedShiftRelationForPosition(positionId, relationTableName, intervals, t);
        }

        // The relation deletes find their targets through the published shift table. Deleting the
        // published shifts first would leave those relation rows unmatched.
        DeletePublishedShiftsForPosition(positionId, intervals, t);
    }

    private void DeletePublishedShiftsForPosition(long positionId, List<DateTimeInterval> intervals, ITransactionHelper t)
    {
        QueryWithParameters intervalsPart = GetIntervalsPart(select: $"date BETWEEN {{0}} AND {{1}}", intervals);
        // Matches published shifts whose original or replacement shift lies on the position's days
        // within the intervals.
        string whereQueryPart = $@"id IN (
                    SELECT published_shift_link.id
                    FROM (
            SELECT published_shift.id, published_shift.original_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.original_shift_id IS NOT NULL
            UNION ALL
            SELECT published_shift.id, published_shift.replacement_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.replacement_shift_id IS NOT NULL
                AND (published_shift.original_shift_id IS NULL OR published_shift.replacement_shift_id <> published_shift.original_shift_id)
        ) published_shift_link
                    WHERE published_shift_link.linked_shift_id IN (
                        SELECT id FROM work_schedule_overview_shift
                        WHERE overview_day_id IN (
                            SELECT id FROM work_schedule_overview_day
                            WHERE overview_row_id IN (
                                {GetSelectIdForPositionQueryPart()}) {intervalsPart.Query})))";
        // The date filter applies inside the day subquery. A published shift is therefore deleted
        // when either its original or its replacement shift falls on one of the position's days
        // within range, even if the other shift belongs to another position.
        Delete(whereQueryPart, positionId, "work_schedule_overview_published_shift", t, intervalsPart.DynamicParameters);
    }

    private void DeletePublishedShiftRelationForPosition(long positionId, string relationTableName, List<DateTimeInterval> intervals, ITransactionHelper t)
    {
        QueryWithParameters intervalsPart = GetIntervalsPart(select: $"date BETWEEN {{0}} AND {{1}}", intervals);
        // This is the same selection as in DeletePublishedShiftsForPosition, applied to
        // published_shift_id. Each relation table thus loses the rows of the published shifts that
        // call will delete.
        string whereQueryPart = $@"published_shift_id IN (
                    SELECT published_shift_link.id
                    FROM (
            SELECT published_shift.id, published_shift.original_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.original_shift_id IS NOT NULL
            UNION ALL
            SELECT published_shift.id, published_shift.replacement_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.replacement_shift_id IS NOT NULL
                AND (published_shift.original_shift_id IS NULL OR published_shift.replacement_shift_id <> published_shift.original_shift_id)
        ) published_shift_link
                    WHERE published_shift_link.linked_shift_id IN (
                        SELECT id FROM work_schedule_overview_shift
                        WHERE overview_day_id IN (
                            SELECT id FROM work_schedule_overview_day
                            WHERE overview_row_id IN (
                                {GetSelectIdForPositionQueryPart()}) {intervalsPart.Query})))";
        Delete(whereQueryPart, positionId, relationTableName, t, intervalsPart.DynamicParameters);
    }

    /// <summary>
    /// Intended to run after day deletes, so rows whose days were all removed are cleared too.
    /// </summary>
    public void DeleteOverviewRowsWithoutDays(ITransactionHelper t)
    {
        DapperHelper.Execute(@"DELETE row FROM work_schedule_overview_row row WHERE NOT EXISTS
                (SELECT * FROM work_schedule_overview_day day WHERE day.overview_row_id = row.id)", t);
    }

    /// <summary>
    /// Intended to run after shift deletes, so emptied days go before the rows are checked.
    /// </summary>
    public void DeleteOverviewDaysWithoutShifts(ITransactionHelper t)
    {
        DapperHelper.Execute(@"DELETE day FROM work_schedule_overview_day day WHERE NOT EXISTS
                (SELECT * FROM work_schedule_overview_shift shift WHERE shift.overview_day_id = day.id)", t);
    }

    /// <summary>
    /// Uses the parameter "Value", which each Delete call fills with positionId.
    /// </summary>
    private string GetSelectIdForPositionQueryPart()
    {
        // Returns bare SELECT text with no terminator, so it can be nested inside IN (...) by
        // every position-scoped delete.
        return $@"
                    SELECT id FROM work_schedule_overview_row
                          WHERE position_id = {DataHelper.GetParameterName("Value")}
                ";
    }

    public override (string RowTable, string DayTable, string ShiftTable, string NoteTable) TableNames
    {
        get
        {
            // The names are read from the batch option getters, so they match the tables the
            // inserts write to.
            return (
               RowTableName: BatchOptionsRowBase.TableName,
               DayTableName: BatchOptionsDaysBase.TableName,
               ShiftTableName: BatchOptionsShiftsBase.TableName,
               TaskTableName: BatchOptionsTasksBase.TableName
            );
        }
    }

    private BatchOptions<WorkScheduleRow> BatchOptionsRowBase
    {
        get
        {
            // Each getter builds a new options object on every access. The Properties columns and
            // the parameter list are written in the same order.
            return new BatchOptions<WorkScheduleRow>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "position_id",
                    "location_id",
                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("PositionId", DataHelper.NullableLong2Null(cargo.PositionId)),
                    DataHelper.GetParameter("LocationId", DataHelper.NullableLong2Null(cargo.LocationId))
                },
                IdProperty = "id",
                TableName = "work_schedule_overview_row"
            };
        }
    }

    private BatchOptions<WorkScheduleDay> BatchOptionsDaysBase
    {
        get
        {
            // The date is taken from OverviewData, the same place the load path puts it.
            return new BatchOptions<WorkScheduleDay>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "overview_row_id",
                    "date",
                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("RowId", cargo.RowId),
                    DataHelper.GetParameter("Date", cargo.OverviewData.Date),
                },
                IdProperty = "id",
                TableName = "work_schedule_overview_day"
            };
        }
    }

    private BatchOptions<WorkScheduleShift> BatchOptionsShiftsBase
    {
        get
        {
            // Only the day link and the shift type are stored. A shift's status lives in its own
            // table.
            return new BatchOptions<WorkScheduleShift>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "overview_day_id",
                    "shift_type_id",
                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("DayId", cargo.DayId),
                    DataHelper.GetParameter("ShiftTypeId", cargo.ShiftTypeId),
                },
                IdProperty = "id",
                TableName = "work_schedule_overview_shift"
            };
        }
    }

    private BatchOptions<WorkScheduleTask> BatchOptionsTasksBase
    {
        get
        {
            // The five columns and their five parameters appear in the same order. A null Notes
            // value becomes an empty string.
            return new BatchOptions<WorkScheduleTask>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "overview_shift_id",
                    "shift_type_id",
                    "notes",
                    "start_time",
                    "end_time",
                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("ShiftId", cargo.ShiftId),
                    DataHelper.GetParameter("ShiftTypeId", cargo.ShiftTypeId),
                    DataHelper.GetParameter("Notes", DataHelper.Null2EmptyString(cargo.Notes)),
                    DataHelper.GetParameter("StartTime", cargo.StartTime),
                    DataHelper.GetParameter("EndTime", cargo.EndTime),
                },
                IdProperty = "id",
                TableName = "work_schedule_overview_task"
            };
        }
    }

    private BatchOptions<WorkScheduleOverviewPublishedShift> BatchOptionsPublishedShiftsBase
    {
        get
        {
            // ReplacementShiftId is passed as is. OriginalShiftId may be null for a published
            // shift with no original shift, and the load query's union handles either case.
            return new BatchOptions<WorkScheduleOverviewPublishedShift>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "replacement_shift_id",
                    "original_shift_id",
                    "status",
                    "is_published_to_all",
                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("ReplacementShiftId", cargo.ReplacementShiftId),
                    DataHelper.GetParameter("OriginalShiftId", DataHelper.NullableLong2Null(cargo.OriginalShiftId)),
                    DataHelper.GetParameter("Status", cargo.Status.ToString()),
                    DataHelper.GetParameter("IsPublishedToAll", cargo.IsPublishedToAll),
                },
                IdProperty = "id",
                TableName = "work_schedule_overview_published_shift"
            };
        }
    }

    /// <summary>
    /// This table has no IdProperty, so no generated id is read back.
    /// </summary>
    private BatchOptions<PublishedShiftDepartment> BatchOptionsPublishedShiftDepartmentBase
    {
        get
        {
            return new BatchOptions<PublishedShiftDepartment>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "published_shift_id",
                    "department_id",
                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("PublishedShiftId", cargo.PublishedShiftId),
                    DataHelper.GetParameter("DepartmentId", cargo.DepartmentId),
                },
                TableName = "work_schedule_overview_published_shift_department"
            };
        }
    }

    private BatchOptions<PublishedShiftSkill> BatchOptionsPublishedShiftSkillBase
    {
        get
        {
            // As with departments, no IdProperty is set here.
            return new BatchOptions<PublishedShiftSkill>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "published_shift_id",
                    "skill_id",
                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("PublishedShiftId", cargo.PublishedShiftId),
                    DataHelper.GetParameter("SkillId", cargo.SkillId),
                },
                TableName = "work_schedule_overview_published_shift_skill"
            };
        }
    }

    private BatchOptions<WorkScheduleOverviewPublishedShiftRecipient> BatchOptionsPublishedShiftRecipientBase
    {
        get
        {
            // IdProperty is set here, and these options also drive UpdatePublishedShiftRecipients.
            return new BatchOptions<WorkScheduleOverviewPublishedShiftRecipient>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "published_shift_id",
                    "position_id",
                    "created_date",
                    "is_notified",
                    "has_requested",
                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("PublishedShiftId", cargo.PublishedShiftId),
                    DataHelper.GetParameter("PositionId", cargo.PositionId),
                    DataHelper.GetParameter("CreatedDate", cargo.CreatedDate),
                    DataHelper.GetParameter("IsNotified", cargo.IsNotified),
                    DataHelper.GetParameter("HasRequested", cargo.HasRequested),
                },
                IdProperty = "id",
                TableName = "work_schedule_overview_published_shift_recipient"
            };
        }
    }

    private BatchOptions<PublishedShiftEmployeeListingStatus> BatchOptionsPublishedShiftEmployeeListingStatusBase
    {
        get
        {
            // The listing status is stored by enum name, as published shift statuses are.
            return new BatchOptions<PublishedShiftEmployeeListingStatus>
            {
                BatchSize = 3,
                Properties = new List<string>
                {
                    "published_shift_id",
                    "status",

                },
                GetParametersFromObject = (cargo) => new List<IDataParameter>
                {
                    DataHelper.GetParameter("PublishedShiftId", cargo.PublishedShiftId),
                    DataHelper.GetParameter("Status", cargo.Status.ToString()),
                },
                TableName = "work_schedule_overview_published_shift_listing_status"
            };
        }
    }

    /// <summary>
    /// ExecuteScalar reads the first column of the first row. With several shifts that day, which
    /// job is returned is not fixed. With none, the result is null.
    /// </summary>
    public long? GetJobOnShiftForPositionOnDate(long positionId, DateTime date, ITransactionHelper transaction)
    {
        return DapperHelper.ExecuteScalar<long?>(@$"SELECT job_id
                            FROM work_schedule_overview_row wsor
                            JOIN work_schedule_overview_day wsod ON wsor.id = wsod.overview_row_id
                            JOIN work_schedule_overview_shift wsos ON wsod.id = wsos.overview_day_id
                            JOIN shift_type st ON st.id = wsos.shift_type_id
                            WHERE date = {DataHelper.GetParameterName("date")} AND position_id = {DataHelper.GetParameterName("positionId")}",
                            new { date, positionId },
                            transaction);
    }

    public void InsertShiftNotToBeReplacedStatus(long shiftId, ITransactionHelper transaction)
    {
        // The shift status is stored as the enum's integer value, unlike the published shift
        // status, which is stored by name.
        int notToBeReplacedStatusIndex = ((int)OverviewShiftStatus.WontBeReplaced);

        // The stored value is the int of WontBeReplaced, which GetShiftStatus later reads back as
        // an OverviewShiftStatus on load.
        DapperHelper.Execute(@"INSERT INTO dbo.work_schedule_overview_shift_status(shift_id, status) VALUES(@shiftId, @status); ",
             new { shiftId = shiftId, status = notToBeReplacedStatusIndex }, transaction);
    }

    public void RemoveShiftStatus(long shiftId, ITransactionHelper transaction)
    {
        // Removes every status row for the shift. After this, the load path reports status 0 for
        // it.
        DapperHelper.Execute(@"DELETE FROM work_schedule_overview_shift_status WHERE shift_id = @shiftId",
             new { shiftId = shiftId }, transaction);
    }

    /// <summary>
    /// Both date bounds are inclusive. A user sees their own notes plus notes marked visible to
    /// all.
    /// </summary>
    public List<WorkScheduleOverviewNote> GetWorkScheduleOverviewNotes(string brukerId, int locationId, DateTime startDate, DateTime endDate, ITransactionHelper t)
    {
        //Notes are shown on a calendar-browser per locationId. Needs to be filtered to locationId
        string query = $@"SELECT
                    id,
                    note,
                    note_date AS Date,
                    edit_time AS EditTime,
                    is_visible_to_all AS IsVisibleToAll,
                    wson.bruker_id AS BrukerId,
                    b.bruker_navn AS ManagerName,
                    location_id AS LocationId 
                FROM work_schedule_overview_note wson
                INNER JOIN bruker b on b.bruker_id = wson.bruker_id
                WHERE location_id = {DataHelper.GetParameterName("locationId")}
                AND note_date >= {DataHelper.GetParameterName("startDate")}
                AND note_date <= {DataHelper.GetParameterName("endDate")}
                AND (wson.bruker_id = {DataHelper.GetParameterName("brukerId")}
                    OR wson.is_visible_to_all = 1)";

        // The property names match the placeholders built with GetParameterName above.
        var overviewNoteParameters = new
        {
            locationId,
            startDate,
            endDate,
            brukerId
        };

        return DapperHelper.Query<WorkScheduleOverviewNote>(query, overviewNoteParameters, t).AsList();
    }

    public void SaveWorkScheduleOverviewNotes(WorkScheduleOverviewNote note, ITransactionHelper t)
    {
        // No generated id is read back, so the passed note keeps whatever Id it had.
        string query = $@"INSERT INTO dbo.work_schedule_overview_note (bruker_id, location_id, note_date, edit_time, note, is_visible_to_all)
                        VALUES ({DataHelper.GetParameterName("brukerId")},
                                {DataHelper.GetParameterName("locationId")},
                                {DataHelper.GetParameterName("date")},
                                {DataHelper.GetParameterName("editTime")},
                                {DataHelper.GetParameterName("note")},
                                {DataHelper.GetParameterName("isVisibleToAll")})";

        var overviewNoteParameters = new DynamicParameters();
        overviewNoteParameters.Add("brukerId", note.BrukerId);
        overviewNoteParameters.Add("locationId", note.LocationId);
        overviewNoteParameters.Add("date", note.Date);
        overviewNoteParameters.Add("editTime", note.EditTime);
        overviewNoteParameters.Add("note", note.Note);
        overviewNoteParameters.Add("isVisibleToAll", note.IsVisibleToAll);

        DapperHelper.Execute(query, overviewNoteParameters, t);
    }

    /// <summary>
    /// Only the text, edit time and visibility change. The owner, location and date stay as first
    /// saved.
    /// </summary>
    public void UpdateWorkScheduleOverviewNote(WorkScheduleOverviewNote note, ITransactionHelper t)
    {
        string query = $@"UPDATE dbo.work_schedule_overview_note 
                            SET note = {DataHelper.GetParameterName("note")},
                            edit_time = {DataHelper.GetParameterName("editTime")},
                            is_visible_to_all = {DataHelper.GetParameterName("isVisibleToAll")}
                            WHERE id = {DataHelper.GetParameterName("id")}";

        // id selects the note, and the other three values overwrite its stored text, edit time and
        // visibility.
        var overviewNoteParameters = new DynamicParameters();
        overviewNoteParameters.Add("id", note.Id);
        overviewNoteParameters.Add("note", note.Note);
        overviewNoteParameters.Add("editTime", note.EditTime);
        overviewNoteParameters.Add("isVisibleToAll", note.IsVisibleToAll);

        DapperHelper.Execute(query, overviewNoteParameters, t);
    }


    public void DeleteWorkScheduleOverviewNote(WorkScheduleOverviewNote note, ITransactionHelper t)
    {
        string query = $@"DELETE FROM dbo.work_schedule_overview_note 
                            WHERE id = {DataHelper.GetParameterName("id")}";

        // Only the note's Id is read. Its other fields do not affect which row is deleted.
        var overviewNoteParameters = new DynamicParameters();
        overviewNoteParameters.Add("id", note.Id);

        DapperHelper.Execute(query, overviewNoteParameters, t);
    }
}
