/*
 * Reads and writes work schedule templates in SQL through Dapper: the template header, its rows,
 * days and shifts, and per-day notes. Listing rows runs one joined query and folds the flat
 * records into a row, day and shift tree, using two dictionaries that the query method shares with
 * the mapping callback. Rows, days and shifts are inserted through base-class batch helpers that
 * write each generated id back onto its object, so parents must be inserted before the children
 * that carry their ids. Template and position deletes of days and shifts find their targets
 * through subqueries on the row table, so they must run before the rows themselves are deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess.Staffing.WorkSchedule
{
    [Log]
    public class WorkScheduleTemplateSqlDb : WorkScheduleBaseSqlDb
    {
        /// <summary>
        /// Dapper builds one object per type in this order for each record, so the order must match
        /// the column groups of the SELECT in ListTemplateRowsWithRelationsForTemplateId and the
        /// names in its splitOn; the trailing comments list the columns each type receives.
        /// </summary>
        private readonly Type[] _templateRowsMappingTypes =
        {
            typeof(WorkScheduleRow), // Id, TemplateId, PositionId

            typeof(RowTemplateData), // TemplateId

            typeof(WorkScheduleDay), // Id, RowId
            typeof(DayTemplateData), // DayNr

            typeof(WorkScheduleShift) // Id, DayId
        };

        /// <summary>
        /// Returns the rows of one template, each with its days and each day with its shifts,
        /// narrowed by the given filters.
        /// </summary>
        public List<WorkScheduleRow> ListTemplateRowsWithRelationsForTemplateId(long templateIdToUse,
            WorkScheduleFilters filters, ITransactionHelper t)
        {
            // The template id is handed to the filter builder, and only its Parameters are sent
            // with the query, so they must carry the templateId value that the WHERE clause names.
            var filterQuery = FiltersQuery.FromFilters(filters, templateIdToUse);
            // The join text is placed between FROM and WHERE, so it must define the day and shift
            // aliases used by the SELECT and ORDER BY; the mapper accepts a null day or shift, so
            // rows with no match still come back.
            var joinPart = GetDayRowJoinPartForFiltersQuery(filterQuery, "template");

            // The ORDER BY sets the order in which days are appended to a row and shifts to a day,
            // because the mapper appends them as records arrive.
            var query = $@"
            SELECT row.id, row.position_id as PositionId,
                row.template_id as TemplateId,
                day.id, day.template_row_id as RowId,
                day.day_nr as DayNr,
                shift.id, shift.shift_type_id as ShiftTypeId, shift.template_day_id as DayId
            FROM work_schedule_template_row row
            {joinPart}
            WHERE row.template_id = {DataHelper.GetParameterName("templateId")} {filterQuery.CombinedFiltersQuery}
            ORDER BY row.id, row.position_id, day.template_row_id, day.id, shift.template_day_id, shift.id";


            // Both maps live across all records of this one call: rowMap collapses repeated row
            // ids and dayMap repeated day ids, and rowMap holds the final answer.
            var rowMap = new Dictionary<long, WorkScheduleRow>();
            var dayMap = new Dictionary<long, WorkScheduleDay>();
            
            // The list Dapper returns is discarded; AsList only forces every record through the
            // callback before rowMap is read. Each splitOn name marks the column where the next
            // type in _templateRowsMappingTypes begins.
            t.Connection.Query<WorkScheduleRow>(
                query, 
                _templateRowsMappingTypes,
                readObjects =>
                {
                    return MapQueryResultsToTemplateRowsWithData(readObjects, rowMap, dayMap);
                },
                splitOn: "id, TemplateId, id, DayNr, id",
                param: filterQuery.Parameters,
                transaction: t.Transaction).AsList();

            // Holds one entry per distinct row id, however many joined records that row produced.
            return rowMap.Values.ToList();
        }

        /// <summary>
        /// Merges one joined record into the shared maps and returns the stored row for that
        /// record. For example, records (row 5, day 10, shift 100), (row 5, day 10, shift 101) and
        /// (row 5, day 11, no shift) yield row 5 with day 10 holding shifts 100 and 101, and day 11
        /// holding none.
        /// </summary>
        private WorkScheduleRow MapQueryResultsToTemplateRowsWithData(
            object[] readObjs,
            Dictionary<long, WorkScheduleRow> rowMap,
            Dictionary<long, WorkScheduleDay> dayMap)
        {
            var row = (WorkScheduleRow) readObjs[0];

            var rowTemplateData = (RowTemplateData) readObjs[1];

            var day = (WorkScheduleDay) readObjs[2];

            var dayTemplateData = (DayTemplateData) readObjs[3];

            var shift = (WorkScheduleShift) readObjs[4];

            //If Row is already in map, we don´t want to change current state
            if (!rowMap.ContainsKey(row.Id))
            {
                // Template data is attached only on the first record for a row; later records for
                // the same id are dropped in favour of the stored instance.
                row.TemplateData = rowTemplateData;

                rowMap.Add(row.Id, row);
            }

            // Reading back from the map makes every record of one row return and fill the same
            // object.
            var currentRowReference = rowMap[row.Id];

            // A null day means the row had no matching day in the join; the row is kept, and any
            // shift on the record is not used.
            if (day == null)
            {
                return currentRowReference;
            }

            //If Day is already in map, we don´t want to change current state
            if (!dayMap.ContainsKey(day.Id))
            {
                // A day is attached to its row only once, under the row of the first record in
                // which its id appears.
                day.TemplateData = dayTemplateData;

                dayMap.Add(day.Id, day);

                currentRowReference.Days.Add(day);
            }

            var currentDayReference = dayMap[day.Id];

            // Shifts are appended without a lookup, one for each record that carries a shift.
            if (shift != null)
            {
                currentDayReference.Shifts.Add(shift);
            }

            return currentRowReference;
        }

        /// <summary>
        /// Reads only the template table columns by id; rows, days and shifts are loaded separately
        /// by ListTemplateRowsWithRelationsForTemplateId.
        /// </summary>
        public WorkScheduleTemplateWithRows GetTemplateById(long templateId, ITransactionHelper t)
        {
            var query =
                $@"SELECT
                    id,
                    location_id,
                    name,
                    status,
                    last_updated,
                    number_of_weeks,
                    wea_setup_id
                FROM work_schedule_template
                WHERE id = {DataHelper.GetParameterName("templateId")}";

            var parameter = new
            {
                templateId
            };

            return DapperHelper.QueryFirstOrDefault<WorkScheduleTemplateWithRows>(query, parameter, t);
        }

        /// <summary>
        /// Same column set as GetTemplateById, filtered by location instead of id; an unknown
        /// location gives an empty list.
        /// </summary>
        public List<WorkScheduleTemplateWithRows> ListTemplatesByLocationId(int locationId, ITransactionHelper t)
        {
            var query =
                $@"SELECT
                    id,
                    location_id,
                    name,
                    status,
                    last_updated,
                    number_of_weeks,
                    wea_setup_id
                FROM work_schedule_template
                WHERE location_id = {DataHelper.GetParameterName("locationId")}";

            var parameter = new
            {
                locationId
            };

            return DapperHelper.Query<WorkScheduleTemplateWithRows>(query, parameter, t).AsList();
        }

        /// <summary>
        /// OUTPUT INSERTED.id makes the insert return the new key as its scalar result; template.Id
        /// is not set here, so callers must use the returned value.
        /// </summary>
        public long AddTemplate(WorkScheduleTemplateWithRows template, ITransactionHelper t)
        {
            var query =
                $@"INSERT INTO work_schedule_template (
                    location_id,
                    name,
                    status,
                    last_updated,
                    number_of_weeks,
                    wea_setup_id)
                OUTPUT INSERTED.id
                VALUES ({DataHelper.GetParameterName(nameof(template.LocationId))}, {DataHelper.GetParameterName(nameof(template.Name))}, {DataHelper.GetParameterName(nameof(template.Status))}, {DataHelper.GetParameterName(nameof(template.LastUpdated))}, {DataHelper.GetParameterName(nameof(template.NumberOfWeeks))}, {DataHelper.GetParameterName(nameof(template.WeaSetupId))})";

            var parameter = new
            {
                template.LocationId,
                template.Name,
                template.Status,
                template.LastUpdated,
                template.NumberOfWeeks,
                template.WeaSetupId
            };

            return DapperHelper.ExecuteScalar<long>(query, parameter, t);
        }


        /// <summary>
        /// Overwrites every header column from the given object, matched on template.Id; no new id
        /// is returned.
        /// </summary>
        public void UpdateTemplate(WorkScheduleTemplateWithRows template, ITransactionHelper t)
        {
            var query =
                $@"UPDATE work_schedule_template SET
                    location_id = {DataHelper.GetParameterName(nameof(template.LocationId))},
                    name = {DataHelper.GetParameterName(nameof(template.Name))},
                    status = {DataHelper.GetParameterName(nameof(template.Status))},
                    last_updated = {DataHelper.GetParameterName(nameof(template.LastUpdated))},
                    number_of_weeks = {DataHelper.GetParameterName(nameof(template.NumberOfWeeks))},
                    wea_setup_id = {DataHelper.GetParameterName(nameof(template.WeaSetupId))}
                WHERE id = {DataHelper.GetParameterName(nameof(template.Id))}";

            var parameter = new
            {
                template.LocationId,
                template.Name,
                template.Status,
                template.LastUpdated,
                template.NumberOfWeeks,
                template.WeaSetupId,
                template.Id
            };

            DapperHelper.Execute(query, parameter, t);
        }

        /// <summary>
        /// Delete from the base class is passed the id together with a filter that names its
        /// parameter Value; every filter in these delete helpers uses that same name.
        /// </summary>
        public void DeleteActiveTemplateShiftSummaries(long templateId, ITransactionHelper t)
        {
            var filterPart = $"template_id = {DataHelper.GetParameterName("Value")}";

            Delete(filterPart, templateId, "shift_summary_active", t);
        }

        public void DeleteShiftSummaryTemplateCustomTargets(long templateId, ITransactionHelper t)
        {
            var filterPart = $"template_id = {DataHelper.GetParameterName("Value")}";

            Delete(filterPart, templateId, "shift_summary_target_custom_template", t);
        }

        public void DeleteTemplate(long templateId, ITransactionHelper t)
        {
            var filterPart = $"id = {DataHelper.GetParameterName("Value")}";

            Delete(filterPart, templateId, "work_schedule_template", t);
        }

        public void DeleteTemplateRows(long templateId, ITransactionHelper t)
        {
            var filterPart = $"template_id = {DataHelper.GetParameterName("Value")}";

            Delete(filterPart, templateId, "work_schedule_template_row", t);
        }

        /// <summary>
        /// The subquery finds days through the template's rows, so this must run before
        /// DeleteTemplateRows or it matches nothing.
        /// </summary>
        public void DeleteTemplateDays(long templateId, ITransactionHelper t)
        {
            var filterPart = $"template_row_id IN ({GetSelectIdQueryPart()})";

            Delete(filterPart, templateId, "work_schedule_template_day", t);
        }

        /// <summary>
        /// Removes shifts on days past the template's length. With number_of_weeks = 2, days 1 to
        /// 14 are kept and shifts on day 15 or later are deleted; the days themselves remain for
        /// DeleteOrphanedTemplateData.
        /// </summary>
        public void DeleteTemplateShiftsOutsideWeekRange(long templateId, ITransactionHelper t)
        {
            var deleteQuery = $@"DELETE shift FROM work_schedule_template_shift shift
                JOIN work_schedule_template_day day ON day.id = shift.template_day_id
                JOIN work_schedule_template_row row ON row.id = day.template_row_id
                JOIN work_schedule_template template ON template.id = row.template_id
                WHERE template.id = {DataHelper.GetParameterName("templateId")} AND day.day_nr > (template.number_of_weeks * 7)";

            var parameter = new
            {
                templateId
            };

            DapperHelper.Execute(deleteQuery, parameter, t);
        }

        /// <summary>
        /// The first statement deletes this template's days that have no shift; the second then
        /// deletes rows that have no day, so it also removes rows emptied by the first. Swapping
        /// the order would leave those rows behind.
        /// </summary>
        public void DeleteOrphanedTemplateData(long templateId, ITransactionHelper t)
        {
            var deleteQuery = $@"DELETE day FROM work_schedule_template_day day
                JOIN work_schedule_template_row row ON row.id = day.template_row_id
                JOIN work_schedule_template template ON template.id = row.template_id
                WHERE template.id = {DataHelper.GetParameterName("templateId")} AND day.id NOT IN (SELECT template_day_id FROM work_schedule_template_shift)";

            var parameter = new
            {
                templateId
            };

            DapperHelper.Execute(deleteQuery, parameter, t);

            deleteQuery = $@"DELETE row FROM work_schedule_template_row row
                JOIN work_schedule_template template ON template.id = row.template_id
                WHERE template.id = {DataHelper.GetParameterName("templateId")} AND row.id NOT IN (SELECT template_row_id FROM work_schedule_template_day)";

            DapperHelper.Execute(deleteQuery, parameter, t);
        }

        /// <summary>
        /// Goes from rows to days to shifts, so both the days and rows of the template must still
        /// exist when this runs.
        /// </summary>
        public void DeleteTemplateShifts(long templateId, ITransactionHelper t)
        {
            var filterPart = $@"template_day_id IN (
                       SELECT id FROM work_schedule_template_day
                       WHERE template_row_id IN (
                          {GetSelectIdQueryPart()}))";

            Delete(filterPart, templateId, "work_schedule_template_shift", t);
        }

        /// <summary>
        /// Shared subquery for the template-based deletes; it reuses the Value parameter that
        /// Delete binds to the template id.
        /// </summary>
        private string GetSelectIdQueryPart()
        {
            return $@"
                    SELECT id FROM work_schedule_template_row
                          WHERE template_id = {DataHelper.GetParameterName("Value")}
                ";
        }

        /// <summary>
        /// Table names come from the batch options, so these id-list deletes hit the same tables as
        /// the batch inserts.
        /// </summary>
        public void DeleteTemplateDaysById(List<long> dayIds, ITransactionHelper t)
        {
            DeleteByIdListFromTable(dayIds, BatchOptionsDaysBase.TableName, t);
        }

        public void DeleteTemplateRowsById(List<long> rowIds, ITransactionHelper t)
        {
            DeleteByIdListFromTable(rowIds, BatchOptionsRowBase.TableName, t);
        }

        /// <summary>
        /// Each row must have TemplateData set, since the row options read TemplateId from it; the
        /// callback stores the generated id on the row.
        /// </summary>
        public void AddTemplateRows(List<WorkScheduleRow> rows, ITransactionHelper t)
        {
            BatchInsertAndSetItemIds(
                BatchInsertOptions<WorkScheduleRow, long>.FromBase(
                    BatchOptionsRowBase,
                    rows,
                    (setup, newId) => setup.SetNewId(newId)),
                t);
        }

        /// <summary>
        /// Day inserts send each day's RowId, so the parent rows must already be inserted and their
        /// ids copied onto the days.
        /// </summary>
        public void AddTemplateDays(List<WorkScheduleDay> days, ITransactionHelper t)
        {
            BatchInsertAndSetItemIds(
                BatchInsertOptions<WorkScheduleDay, long>.FromBase(
                    BatchOptionsDaysBase,
                    days,
                    (setup, newId) => setup.SetNewId(newId)),
                t);
        }

        public void AddTemplateShifts(List<WorkScheduleShift> shifts, ITransactionHelper t)
        {
            BatchInsertAndSetItemIds(
                BatchInsertOptions<WorkScheduleShift, long>.FromBase(
                    BatchOptionsShiftsBase,
                    shifts,
                    (setup, newId) => setup.SetNewId(newId)),
                t);
        }

        /// <summary>
        /// Updates template_day_id and shift_type_id of existing shifts, matching each one by the
        /// id parameter from GetIdParameter.
        /// </summary>
        public void UpdateTemplateShifts(List<WorkScheduleShift> days, ITransactionHelper t)
        {
            BatchUpdate(
                BatchUpdateOptions<WorkScheduleShift>.FromBase(BatchOptionsShiftsBase, GetIdParameter, days),
                t);
        }

        /// <summary>
        /// Same sequence as the template deletes but keyed by position; days and shifts must be
        /// deleted before the rows they are found through.
        /// </summary>
        public void DeleteTemplateRowsForPosition(long positionId, ITransactionHelper t)
        {
            var filterPart = $"position_id = {DataHelper.GetParameterName("Value")}";

            Delete(filterPart, positionId, "work_schedule_template_row", t);
        }

        public void DeleteTemplateDaysForPosition(long positionId, ITransactionHelper t)
        {
            var filterPart = $"template_row_id IN ({GetSelectIdForPositionQueryPart()})";

            Delete(filterPart, positionId, "work_schedule_template_day", t);
        }

        public void DeleteTemplateShiftsForPosition(long positionId, ITransactionHelper t)
        {
            var filterPart = $@"template_day_id IN (
                       SELECT id FROM work_schedule_template_day
                       WHERE template_row_id IN (
                          {GetSelectIdForPositionQueryPart()}))";

            Delete(filterPart, positionId, "work_schedule_template_shift", t);
        }

        /// <summary>
        /// Its Value parameter is bound to the position id by Delete.
        /// </summary>
        private string GetSelectIdForPositionQueryPart()
        {
            return $@"
                    SELECT id FROM work_schedule_template_row
                          WHERE position_id = {DataHelper.GetParameterName("Value")}
                ";
        }

        /// <summary>
        /// Returns notes of one template and location that the given bruker wrote or that are
        /// visible to all. The inner join drops notes whose bruker_id has no bruker record, and
        /// ManagerName is taken from that record.
        /// </summary>
        public List<WorkScheduleTemplateNote> GetWorkScheduleTemplateNotes(
            string brukerId,
            long templateId,
            int locationId,
            ITransactionHelper t)
        {
            var query =
                $@"SELECT
                    id,
                    note,
                    template_id AS TemplateId,
                    day_nr AS DayNr,
                    edit_time AS EditTime,
                    is_visible_to_all AS IsVisibleToAll,
                    wstn.bruker_id AS BrukerId,
                    b.bruker_navn AS ManagerName,
                    location_id AS LocationId 
                FROM work_schedule_template_note wstn
                INNER JOIN bruker b on b.bruker_id = wstn.bruker_id
                WHERE location_id = {DataHelper.GetParameterName(nameof(locationId))}
                AND template_id = {DataHelper.GetParameterName(nameof(templateId))}
                AND (wstn.bruker_id = {DataHelper.GetParameterName(nameof(brukerId))}
                    OR wstn.is_visible_to_all = 1)";

            var parameter = new
            {
                locationId,
                templateId,
                brukerId
            };

            return DapperHelper.Query<WorkScheduleTemplateNote>(query, parameter, t).AsList();
        }

        /// <summary>
        /// Inserts a new note; the generated id is not read back.
        /// </summary>
        public void SaveWorkScheduleTemplateNotes(WorkScheduleTemplateNote note, ITransactionHelper t)
        {
            var query =
                $@"INSERT INTO dbo.work_schedule_template_note (bruker_id, location_id, template_id, day_nr, edit_time, note, is_visible_to_all)
                        VALUES ({DataHelper.GetParameterName("brukerId")},
                                {DataHelper.GetParameterName("locationId")},
                                {DataHelper.GetParameterName("templateId")},
                                {DataHelper.GetParameterName("dayNr")},
                                {DataHelper.GetParameterName("editTime")},
                                {DataHelper.GetParameterName("note")},
                                {DataHelper.GetParameterName("isVisibleToAll")})";

            var parameter = new DynamicParameters();
            parameter.Add("brukerId", note.BrukerId);
            parameter.Add("locationId", note.LocationId);
            parameter.Add("templateId", note.TemplateId);
            parameter.Add("dayNr", note.DayNr);
            parameter.Add("editTime", note.EditTime);
            parameter.Add("note", note.Note);
            parameter.Add("isVisibleToAll", note.IsVisibleToAll);

            DapperHelper.Execute(query, parameter, t);
        }

        /// <summary>
        /// Changes only the text, edit time and visibility; owner, template, location and day stay
        /// as stored.
        /// </summary>
        public void UpdateWorkScheduleTemplateNote(WorkScheduleTemplateNote note, ITransactionHelper t)
        {
            var query =
                $@"UPDATE dbo.work_schedule_template_note 
                            SET note = {DataHelper.GetParameterName("note")},
                            edit_time = {DataHelper.GetParameterName("editTime")},
                            is_visible_to_all = {DataHelper.GetParameterName("isVisibleToAll")}
                            WHERE id = {DataHelper.GetParameterName("id")}";

            var parameter = new DynamicParameters();
            parameter.Add("id", note.Id);
            parameter.Add("note", note.Note);
            parameter.Add("editTime", note.EditTime);
            parameter.Add("isVisibleToAll", note.IsVisibleToAll);

            DapperHelper.Execute(query, parameter, t);
        }

        /// <summary>
        /// Only note.Id is used to pick the record to delete.
        /// </summary>
        public void DeleteWorkScheduleTemplateNote(WorkScheduleTemplateNote note, ITransactionHelper t)
        {
            var query =
                $@"DELETE FROM dbo.work_schedule_template_note 
                            WHERE id = {DataHelper.GetParameterName("id")}";

            var parameter = new DynamicParameters();
            parameter.Add("id", note.Id);

            DapperHelper.Execute(query, parameter, t);
        }

        /// <summary>
        /// Removes every note of the template regardless of owner or visibility.
        /// </summary>
        public void DeleteWorkScheduleTemplateNotes(long templateId, ITransactionHelper t)
        {
            var query =
                $@"DELETE FROM dbo.work_schedule_template_note 
                            WHERE template_id = {DataHelper.GetParameterName("templateId")}";

            var parameter = new DynamicParameters();
            parameter.Add("templateId", templateId);

            DapperHelper.Execute(query, parameter, t);
        }
        /// <summary>
        /// Exposes the row, day and shift table names to the base class; no note table is given, so
        /// that entry is null.
        /// </summary>
        public override (string RowTable, string DayTable, string ShiftTable, string NoteTable) TableNames =>(BatchOptionsRowBase.TableName, BatchOptionsDaysBase.TableName, BatchOptionsShiftsBase.TableName, null);

        /// <summary>
        /// Expression-bodied, so each access builds a new options object. Properties lists the
        /// columns in the same order as the parameters built from each row.
        /// </summary>
        private static BatchOptions<WorkScheduleRow> BatchOptionsRowBase => new BatchOptions<WorkScheduleRow>
        {
            BatchSize = 3,
            Properties = new List<string> {"template_id", "position_id"},
            GetParametersFromObject = cargo => new List<IDataParameter>
            {
                DataHelper.GetParameter("TemplateId", cargo.TemplateData.TemplateId),
                DataHelper.GetParameter("PositionId", DataHelper.NullableLong2Null(cargo.PositionId))
            },
            IdProperty = "id",
            TableName = "work_schedule_template_row"
        };

        /// <summary>
        /// Reads DayNr through TemplateData with the null-forgiving operator, so every day passed
        /// to an insert must have TemplateData set.
        /// </summary>
        private static BatchOptions<WorkScheduleDay> BatchOptionsDaysBase => new BatchOptions<WorkScheduleDay>
        {
            BatchSize = 3,
            Properties = new List<string> {"template_row_id", "day_nr"},
            GetParametersFromObject = cargo => new List<IDataParameter>
            {
                DataHelper.GetParameter("RowId", cargo.RowId),
                DataHelper.GetParameter("DayNr", cargo.TemplateData!.DayNr)
            },
            IdProperty = "id",
            TableName = "work_schedule_template_day"
        };

        /// <summary>
        /// Each shift supplies its DayId, so its day must already be inserted and its id copied
        /// onto the shift.
        /// </summary>
        private static BatchOptions<WorkScheduleShift> BatchOptionsShiftsBase => new BatchOptions<WorkScheduleShift>
        {
            BatchSize = 3,
            Properties = new List<string> {"template_day_id", "shift_type_id"},
            GetParametersFromObject = cargo => new List<IDataParameter>
            {
                DataHelper.GetParameter("DayId", cargo.DayId),
                DataHelper.GetParameter("ShiftTypeId", cargo.ShiftTypeId)
            },
            IdProperty = "id",
            TableName = "work_schedule_template_shift"
        };
    }
}
