/*
 * Shared base for work-schedule SQL data access. It holds SQL fragments that link published shifts
 * to the shifts they come from or replace, and that look up substitute names. It also has helpers
 * to delete by condition or id list, and row-mapping helpers that fold the flat rows of a
 * multi-mapped Dapper query into shifts, published shifts and tasks. The mapping helpers are
 * called per result row with the same dictionaries each time, so repeated rows for one shift or
 * published shift enrich one object instead of making copies. FiltersQuery turns a
 * WorkScheduleFilters into SQL fragments plus the DynamicParameters they refer to, and both must
 * go into the same query.
 */
#region

using Dapper;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using static Dapper.SqlMapper;

#endregion

namespace Calmeria.DataAccess.Staffing.WorkSchedule;

[Log]
public class WorkScheduleBaseSqlDb : AbstractDataAccess
{
    protected const int BatchNrToAdd = 3;

    /// <summary>
    /// Yields one row per link between a published shift and a shift: one for the original shift
    /// and one for the replacement shift. The replacement row is left out when it points at the
    /// same shift as the original. So original 7 and replacement 7 give the single row (id, 7),
    /// while original 7 and replacement 9 give two rows.
    /// </summary>
    protected const string PublishedShiftLinkSubQuery = @"
            SELECT published_shift.id, published_shift.original_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.original_shift_id IS NOT NULL
            UNION ALL
            SELECT published_shift.id, published_shift.replacement_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.replacement_shift_id IS NOT NULL
                AND (published_shift.original_shift_id IS NULL OR published_shift.replacement_shift_id <> published_shift.original_shift_id)
        ";

    /// <summary>
    /// Builds each name as last name, a space, then first name, and yields NULL when the matching
    /// join found no employee. It relies on the aliases e_substitutes and e_subsituted_by from
    /// JoinsForSubstitutorNames, and its trailing comma means more select columns must follow it.
    /// </summary>
    protected const string SubstitutorNames = @"
            CASE WHEN e_substitutes.employee_id IS NOT NULL THEN CONCAT(e_substitutes.last_name, ' ', e_substitutes.first_name) ELSE NULL END as substitutes,
            CASE WHEN e_subsituted_by.employee_id IS NOT NULL THEN CONCAT(e_subsituted_by.last_name, ' ', e_subsituted_by.first_name) ELSE NULL END as substitutedBy,
        ";

    /// <summary>
    /// Expects the enclosing query to have the aliases published_shift and shift. The &lt;&gt;
    /// shift.id conditions pick the side. On the original shift's row, original_shift_id equals
    /// shift.id, so only the replacement chain matches and fills substitutedBy. On the replacement
    /// shift's row, only the original chain matches and fills substitutes. Each chain goes shift,
    /// day, row, position, employee.
    /// </summary>
    protected const string JoinsForSubstitutorNames = @"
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
        ";

    /// <summary>
    /// Names of the row, day, shift and note tables, in that order. It is virtual, so a subclass
    /// may override which tables are used.
    /// </summary>
    public virtual (string RowTable, string DayTable, string ShiftTable, string NoteTable) TableNames { get; set; }

    /// <summary>
    /// Deletes the rows of tableName that match condition. The condition can refer to
    /// parameterValue under the parameter name Value and to any names in additionalParameters. With
    /// a null condition no WHERE is written, so every row of the table is deleted. Runs in the
    /// given transaction.
    /// </summary>
    protected void Delete(string condition, long? parameterValue, string tableName,
        ITransactionHelper t, DynamicParameters additionalParameters = null)
    {
        var parameters = new DynamicParameters();
        if (parameterValue.HasValue)
        {
            parameters.Add("Value", parameterValue.Value);
        }

        if (additionalParameters != null)
        {
            parameters.AddDynamicParams(additionalParameters);
        }

        var whereCondition = condition != null ? $"WHERE ({condition})" : "";
        var fullDeleteQuery = $"DELETE FROM {tableName} {whereCondition}";
        DapperHelper.Execute(fullDeleteQuery, parameters, t);
    }

    /// <summary>
    /// Deletes the rows of tableName whose id is in idList; SQLHelper.ExpandInClause fills the id
    /// IN template with the list.
    /// </summary>
    public void DeleteByIdListFromTable(List<long> idList, string tableName, ITransactionHelper t)
    {
        var idListInPart = SQLHelper.ExpandInClause("id IN ({0})", idList);
        DapperHelper.Execute($"DELETE FROM {tableName} WHERE ({idListInPart})", t);
    }

    protected KeyValuePair<string, object> GetIdParameter(BaseCargo<long> setup)
    {
        return new KeyValuePair<string, object>("id", setup.Id);
    }

    /// <summary>
    /// tableName fills the middle of the table names, so overview gives work_schedule_overview_day
    /// and work_schedule_overview_shift. The day range parts sit in the ON clause of a LEFT JOIN,
    /// so rows with no days in range are still returned, with null day and shift columns. Needs a
    /// row alias in the enclosing query.
    /// </summary>
    protected string GetDayRowJoinPartForFiltersQuery(FiltersQuery filtersQuery, string tableName)
    {
        return $@"
                LEFT JOIN work_schedule_{tableName}_day day ON row.id = day.{tableName}_row_id {filtersQuery.StartDayPart} {filtersQuery.EndDayPart}
                LEFT JOIN work_schedule_{tableName}_shift shift ON day.id = shift.{tableName}_day_id";
    }

    /// <summary>
    /// The key joins the shift id and the published shift id, so shift 5 and published shift 12
    /// give 5_12. The same published shift under two shifts is therefore kept as two entries, while
    /// repeats of one pair across rows reuse the object stored first.
    /// </summary>
    protected void AddPublishedShiftInfo(
                    object[] readObjs,
                    Type[] mappingTypes,
                    WorkScheduleShift shiftToUse,
                    Dictionary<string, WorkScheduleOverviewPublishedShift> publishedShiftMap)
    {
        int index = GetTypeIndexInMap<WorkScheduleOverviewPublishedShift>(mappingTypes);
        var publishedShift = (WorkScheduleOverviewPublishedShift)readObjs[index];

        if (publishedShift == null)
            return;

        string mapKey = $"{shiftToUse.Id}_{publishedShift.Id}";

        if (!publishedShiftMap.ContainsKey(mapKey))
        {
            publishedShiftMap.Add(mapKey, publishedShift);
            // This runs before the null check below, so it only applies when OverviewData is
            // already set.
            if (shiftToUse.OverviewData != null)
                shiftToUse.OverviewData.PublishedShift = publishedShift;
        }

        // Later rows of the same pair get the object stored on first sight. Their departments,
        // skills, statuses and recipients are merged onto that one instance.
        var publishEntry = publishedShiftMap[mapKey];

        if (shiftToUse.OverviewData == null)
        {
            shiftToUse.OverviewData = new ShiftOverviewData
            {
                PublishedShift = publishEntry
            };
        }
        else
        {
            shiftToUse.OverviewData.PublishedShift = publishEntry;
        }

        AddPublishedShiftDepartmentsSkillsAndStatusesInfo(readObjs, mappingTypes, publishEntry);
        AddPublishedShiftRecipientsInfo(readObjs, mappingTypes, publishEntry);
    }

    /// <summary>
    /// Adds the row's recipient unless one with the same PositionId is already on the published
    /// shift. An index of -1 means the query mapped no recipient type, and the step is skipped.
    /// </summary>
    private void AddPublishedShiftRecipientsInfo(object[] readObjs, Type[] mappingTypes, WorkScheduleOverviewPublishedShift publishedShiftToUse)
    {
        int index = GetTypeIndexInMap<WorkScheduleOverviewPublishedShiftRecipient>(mappingTypes);
        if (index != -1)
        {
            var recipient = (WorkScheduleOverviewPublishedShiftRecipient)readObjs[index];
            if (recipient != null && !publishedShiftToUse.Recipients.Any(rec => rec.PositionId == recipient.PositionId))
            {
                publishedShiftToUse.Recipients.Add(recipient);
            }
        }
    }

    /// <summary>
    /// Reads the department from the slot GetTypeIndexInMap reports for int, and the skill from the
    /// slot right after it, so the query must map these two values side by side. Null values and
    /// values already in the lists are skipped. The status text is parsed into
    /// EmployeeListingStatus; null or unknown text fails the parse and adds nothing.
    /// </summary>
    private void AddPublishedShiftDepartmentsSkillsAndStatusesInfo(object[] readObjs, Type[] mappingTypes, WorkScheduleOverviewPublishedShift publishedShiftToUse)
    {
        int index = GetTypeIndexInMap<int>(mappingTypes);
        int? publishedShiftDepartment = (int?)readObjs[index];
        if (publishedShiftDepartment.HasValue && !publishedShiftToUse.Departments.Contains(publishedShiftDepartment.Value))
        {
            publishedShiftToUse.Departments.Add(publishedShiftDepartment.Value);
        }

        int nextIndex = index + 1;
        var publishedShiftSkill = (int?)readObjs[nextIndex];
        if (publishedShiftSkill.HasValue && !publishedShiftToUse.Skills.Contains(publishedShiftSkill.Value))
        {
            publishedShiftToUse.Skills.Add(publishedShiftSkill.Value);
        }

        int nextIndex2 = GetTypeIndexInMap<string>(mappingTypes);
        if (Enum.TryParse<EmployeeListingStatus>((string)readObjs[nextIndex2], out var status))
        {
            if (!publishedShiftToUse.EmployeeListingStatuses.Contains(status))
            {
                publishedShiftToUse.EmployeeListingStatuses.Add(status);
            }
        }
    }

    /// <summary>
    /// Expects shiftToUse.OverviewData to be set. taskMap is keyed only by task id, so a task is
    /// attached to the shift of the first row where its id appears and is skipped on later rows,
    /// whichever shift they belong to.
    /// </summary>
    protected void AddTaskInfo(object[] readObjs, Type[] mappingTypes, WorkScheduleShift shiftToUse, Dictionary<long, WorkScheduleTask> taskMap)
    {
        int index = GetTypeIndexInMap<WorkScheduleTask>(mappingTypes);
        var task = (WorkScheduleTask)readObjs[index];

        if (task == null)
            return;

        if (!taskMap.ContainsKey(task.Id))
        {
            taskMap.Add(task.Id, task);
            shiftToUse.OverviewData.Tasks.Add(task);
        }
    }

    /// <summary>
    /// StartDayPart and EndDayPart go into the day join, while the other parts are joined by
    /// CombinedFiltersQuery. Each part begins with AND, so the combined text must follow an
    /// existing WHERE condition.
    /// </summary>
    protected sealed class FiltersQuery
    {
        public DynamicParameters Parameters { get; set; }
        public string StartDayPart { get; set; }
        public string EndDayPart { get; set; }
        private string RowIdPart { get; set; }

        private string PublishedShiftIdPart { get; set; }

        private string ShiftIdPart { get; set; }

        private string PositionIdPart { get; set; }

        private string RequestedByPositionIdPart { get; set; }

        private string WhereDeletedPositionsPart { get; set; }
        public string CombinedFiltersQuery
        {
            get
            {
                // Parts left null, such as filters that were not given, are dropped before joining
                // with spaces.
                var parts = new List<string>()
            {
                RowIdPart,
                PublishedShiftIdPart,
                ShiftIdPart,
                PositionIdPart,
                RequestedByPositionIdPart,
                WhereDeletedPositionsPart
            }.Where(x => x != null).ToList();

                return string.Join(" ", parts);
            }
        }

        /// <summary>
        /// templateId and the deleted-positions part are set before the null check. A null filters
        /// therefore still yields a query that hides deleted positions and binds templateId when
        /// given.
        /// </summary>
        public static FiltersQuery FromFilters(WorkScheduleFilters filters, long? templateId)
        {
            var queryResult = new FiltersQuery()
            {
                Parameters = new DynamicParameters(),
            };

            if (templateId.HasValue)
                queryResult.Parameters.Add("templateId", templateId.Value);

            SetDeletedPositionsFilterPart(filters, queryResult);

            if (filters == null)
                return queryResult;

            SetStartEndParts(filters, queryResult);

            SetRowFilterParts(filters, queryResult);

            SetPublishedShiftIdFilterParts(filters, queryResult);

            SetShiftIdFilterParts(filters, queryResult);

            SetPositionIdFilterParts(filters, queryResult);

            SetRequestedByPositionIdFilterParts(filters, queryResult);

            return queryResult;
        }

        /// <summary>
        /// Dates are applied after day numbers and overwrite the same fragment. When DayStartNr and
        /// StartDate are both set, the SQL compares day.date, though both parameters are still
        /// added. Start and end are set independently, so either bound alone gives an open range.
        /// </summary>
        private static void SetStartEndParts(WorkScheduleFilters filters,
            FiltersQuery queryResult)
        {
            if (filters.DayStartNr.HasValue)
            {
                queryResult.Parameters.Add("startDayNr", filters.DayStartNr.Value);
                queryResult.StartDayPart = $" AND day.day_nr >= {DataHelper.GetParameterName("startDayNr")}";
            }

            if (filters.DayEndNr.HasValue)
            {
                queryResult.Parameters.Add("endDayNr", filters.DayEndNr.Value);
                queryResult.EndDayPart = $" AND day.day_nr <= {DataHelper.GetParameterName("endDayNr")}";
            }

            if (filters.StartDate.HasValue)
            {
                queryResult.Parameters.Add("startDate", filters.StartDate.Value);
                queryResult.StartDayPart = $" AND day.date >= {DataHelper.GetParameterName("startDate")}";
            }

            if (filters.EndDate.HasValue)
            {
                queryResult.Parameters.Add("endDate", filters.EndDate.Value);
                queryResult.EndDayPart = $" AND day.date <= {DataHelper.GetParameterName("endDate")}";
            }
        }

        private static void SetPositionIdFilterParts(WorkScheduleFilters filters,
            FiltersQuery queryResult)
        {
            if (!filters.PositionIds.IsNullOrEmpty())
            {
                var inPart = SQLHelper.ExpandInClause("row.position_id IN ({0})", filters.PositionIds);
                queryResult.PositionIdPart = $" AND ({inPart})";
            }
        }

        private static void SetShiftIdFilterParts(WorkScheduleFilters filters,
            FiltersQuery queryResult)
        {
            if (!filters.ShiftIds.IsNullOrEmpty())
            {
                var inPart = SQLHelper.ExpandInClause("shift.id IN ({0})", filters.ShiftIds);
                queryResult.ShiftIdPart = $" AND ({inPart})";
            }
        }

        private static void SetPublishedShiftIdFilterParts(WorkScheduleFilters filters,
            FiltersQuery queryResult)
        {
            if (!filters.PublishedShiftIds.IsNullOrEmpty())
            {
                var inPart = SQLHelper.ExpandInClause("published_shift.id IN ({0})", filters.PublishedShiftIds);
                queryResult.PublishedShiftIdPart = $" AND ({inPart})";
            }
        }

        private static void SetRowFilterParts(WorkScheduleFilters filters,
            FiltersQuery queryResult)
        {
            if (!filters.RowIds.IsNullOrEmpty())
            {
                var inPart = SQLHelper.ExpandInClause("row.id IN ({0})", filters.RowIds);
                queryResult.RowIdPart = $" AND ({inPart})";
            }

            // This sets the same condition that SetPositionIdFilterParts also sets.
            if (!filters.PositionIds.IsNullOrEmpty())
            {
                var inPart = SQLHelper.ExpandInClause("row.position_id IN ({0})", filters.PositionIds);
                queryResult.PositionIdPart = $" AND ({inPart})";
            }
        }

        private static void SetRequestedByPositionIdFilterParts(WorkScheduleFilters filters,
            FiltersQuery queryResult)
        {
            if (!filters.RequestedByPositionIds.IsNullOrEmpty())
            {
                var inPart = SQLHelper.ExpandInClause("recipient3.position_id IN ({0})", filters.RequestedByPositionIds);
                // Keeps a day only if a shift on the same row and date is linked, through
                // PublishedShiftLinkSubQuery, to a published shift that one of the given positions
                // has requested (has_requested = 1). Aliases end in 3 so they do not clash with
                // the outer row and day aliases they correlate with.
                queryResult.RequestedByPositionIdPart = $@"AND EXISTS (
                        SELECT *
                        FROM work_schedule_overview_row row3
                        JOIN work_schedule_overview_day day3 ON day3.overview_row_id = row3.id
                        JOIN work_schedule_overview_shift shift3 ON shift3.overview_day_id = day3.id
                        JOIN ({PublishedShiftLinkSubQuery}) published_shift_link3 ON shift3.id = published_shift_link3.linked_shift_id
                        JOIN work_schedule_overview_published_shift published_shift3 ON published_shift3.id = published_shift_link3.id
                        JOIN work_schedule_overview_published_shift_recipient recipient3 ON recipient3.published_shift_id = published_shift3.id AND recipient3.has_requested = 1
                        WHERE ({inPart}) AND day3.date = day.date AND row3.id = row.id
                    )";
            }
        }

        private static void SetDeletedPositionsFilterPart(WorkScheduleFilters filters, FiltersQuery queryResult)
        {
            // Unless ShowDeletedPositions is true, rows are kept only when they have no position,
            // or a position not marked deleted in employee_position. A null filters also hides
            // deleted positions.
            queryResult.WhereDeletedPositionsPart = filters?.ShowDeletedPositions == true ? null : " AND (row.position_id IS NULL OR row.position_id NOT IN (SELECT position_id FROM employee_position where deleted = 1))";
        }
    }

}
