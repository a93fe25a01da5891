/*
 * Reads and writes shift summaries for one user: a shift_summary row owned by user_id, plus child
 * rows keyed by summary_id for shift types, default targets per weekday, custom targets per date,
 * custom targets per template day, the active choice per page and per-user hide flags. Each public
 * method builds parameterized SQL and runs it on the caller's transaction helper t. Listing joins
 * the summary with its shift types and default targets, then folds the multiplied rows back into
 * one object per summary. Per-user cleanup must delete the child tables before the shift_summary
 * rows, because the child deletes find their rows through shift_summary.user_id. Bulk inserts go
 * through the BatchOptions fields below.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;
using Calmeria.Cargo.Staffing;
using Calmeria.DataAccess.Shared;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Staffing.WorkSchedule
{
    /// <summary>
    /// BatchInsert, which the Add methods at the end call, is not declared in this class, so it
    /// comes through WorkScheduleBaseSqlDb.
    /// </summary>
    [Log]
    public class ShiftSummarySqlDb : WorkScheduleBaseSqlDb
    {
        /// <summary>
        /// Properties lists the column names, and GetParametersFromObject must give one parameter
        /// per column in the same order.
        /// </summary>
        BatchOptions<ShiftSummaryTargetCustomTemplate> _batchOptionsCustomTemplateTargets =
            new BatchOptions<ShiftSummaryTargetCustomTemplate>()
            {
                BatchSize = 3,
                Properties = new List<string>() { "summary_id", "template_id", "day_nr", "target" },
                GetParametersFromObject = cargo =>
                {
                    // The parameter names differ from the column names in Properties. Only their
                    // position links them, so a reordered list writes values into the wrong
                    // columns.
                    return new List<IDataParameter>()
                    {
                        DataHelper.GetParameter("SummaryId", cargo.SummaryId),
                        DataHelper.GetParameter("TemplateId", cargo.TemplateId),
                        DataHelper.GetParameter("DayNr", cargo.DayNr),
                        DataHelper.GetParameter("Target", DataHelper.NullableDouble2Null(cargo.Target))
                    };
                },
                TableName = "shift_summary_target_custom_template",
            };

        /// <summary>
        /// Custom targets are keyed by summary and calendar date, one target per row.
        /// </summary>
        BatchOptions<ShiftSummaryTargetCustom> _batchOptionsCustomTargets =
            new BatchOptions<ShiftSummaryTargetCustom>()
            {
                BatchSize = 3,
                Properties = new List<string>() { "summary_id", "date", "target" },
                GetParametersFromObject = cargo =>
                {
                    return new List<IDataParameter>()
                    {
                        DataHelper.GetParameter("SummaryId", cargo.SummaryId),
                        DataHelper.GetParameter("Date", cargo.Date),
                        DataHelper.GetParameter("Target", DataHelper.NullableDouble2Null(cargo.Target))
                    };
                },
                TableName = "shift_summary_target_custom",
            };

        /// <summary>
        /// Default targets are keyed by summary and weekday and are the rows that
        /// ListSummariesForUser later reads back as DefaultTargets.
        /// </summary>
        BatchOptions<ShiftSummaryTargetDefaultDAL> _batchOptionsDefaultTargetsInSummary =
            new BatchOptions<ShiftSummaryTargetDefaultDAL>()
            {
                BatchSize = 3,
                Properties = new List<string>() { "summary_id", "day_of_week", "target" },
                GetParametersFromObject = cargo =>
                {
                    // The weekday enum is cast to int, so day_of_week holds its number. The
                    // page_type column in this class holds enum names instead.
                    return new List<IDataParameter>()
                    {
                        DataHelper.GetParameter("SummaryId", cargo.SummaryId),
                        DataHelper.GetParameter("DayOfWeek", (int)cargo.DayOfWeek),
                        DataHelper.GetParameter("Target", DataHelper.NullableDouble2Null(cargo.Target))
                    };
                },
                TableName = "shift_summary_target_default",
            };

        /// <summary>
        /// One row per shift type chosen for a summary, with its two display flags.
        /// </summary>
        BatchOptions<ShiftTypeInSummaryDAL> _batchOptionsShiftTypesInSummary = new
            BatchOptions<ShiftTypeInSummaryDAL>()
            {
                BatchSize = 3,
                Properties = new List<string>() { "summary_id", "shift_type_id", "counts_towards_totals", "work_hours_visible" },
                GetParametersFromObject = cargo =>
                {
                    return new List<IDataParameter>
                    {
                            DataHelper.GetParameter("SummaryId", cargo.SummaryId),
                            DataHelper.GetParameter("ShiftTypeId", cargo.ShiftTypeId),
                            DataHelper.GetParameter("CountsTowardsTotals", cargo.CountsTowardsTotals),
                            DataHelper.GetParameter("WorkHoursVisible", cargo.WorkHoursVisible)
                    };
                },
                TableName = "shift_summary_shift_type",
            };

        /// <summary>
        /// Used twice: as Dapper's split column in QueryForUsersSummaries, and as the child-table
        /// column name in the per-user deletes. In the list query, summary_id is selected only from
        /// shift_summary_shift_type and shift_summary_target_default, so the split makes three
        /// objects from each row.
        /// </summary>
        private const string SplitOn = "summary_id";

        /// <summary>
        /// Deletes only when the user owns the summary. Returns false for a missing id or another
        /// user's summary. Child rows are not deleted here.
        /// </summary>
        public bool TryDeleteSummaryOfId(int summaryId, string userId, ITransactionHelper t)
        {
            // Each GetParameterName placeholder must match a name given to p.Add below, or the
            // query runs with an unbound parameter.
            string sql = $"DELETE FROM shift_summary WHERE user_id = {DataHelper.GetParameterName("userId")} AND id = {DataHelper.GetParameterName("id")}";

            var p = new DynamicParameters();
            p.Add("userId", userId);
            p.Add("id", summaryId);

            // Execute returns the affected row count. Any deleted row counts as success.
            return DapperHelper.Execute(sql, p, t) > 0;
        }

        /// <summary>
        /// Returns true only when every id is owned by the user. An empty list returns false.
        /// Repeated ids make the count fall short, so they also return false.
        /// </summary>
        public bool DoesUserHaveAccessToSummaries(string userId, List<int> summaryIds, ITransactionHelper t)
        {
            // Without this guard, an empty list would compare a count of 0 with a list count of 0
            // and return true.
            if (summaryIds.Count == 0)
            {
                return false;
            }
            // The IN list adds nothing to p, so the text from SQLHelper.ExpandInClause has to
            // stand on its own in the SQL.
            var inClause = SQLHelper.ExpandInClause("id IN ({0})", summaryIds);

            // Example: ids [4, 9], where only 4 belongs to the user. COUNT(*) is 1, which is not
            // 2, so the method returns false.
            string sql = $"SELECT COUNT(*) FROM shift_summary WHERE user_id = {DataHelper.GetParameterName("userId")} AND ({inClause})";

            var p = new DynamicParameters();
            p.Add("userId", userId);

            var count = DapperHelper.ExecuteScalar<int?>(sql, p, t);
            // A null count (no result) never equals the list count, so it returns false.
            return count == summaryIds.Count;
        }

        /// <summary>
        /// Only targets on summaries the user owns are removed, even though
        /// ListCustomTemplateTargets also returns shared ones.
        /// </summary>
        public bool DeleteCustomTemplateTargets(long templateId, string userId, ITransactionHelper t)
        {
            // The subquery limits deletion to summaries whose shift_summary.user_id is the caller,
            // whatever template rows other users hold.
            string sql = $@"DELETE FROM shift_summary_target_custom_template
                              WHERE template_id = {DataHelper.GetParameterName("templateId")}
                                AND summary_id IN (SELECT id FROM shift_summary WHERE user_id = {DataHelper.GetParameterName("userId")})";

            var p = new DynamicParameters();

            p.Add("templateId", templateId);
            p.Add("userId", userId);

            // False means nothing matched: either the template had no targets on the user's
            // summaries, or none existed at all.
            return DapperHelper.Execute(sql, p, t) > 0;
        }

        /// <summary>
        /// No ownership check is made here. A caller that needs one checks access first, for
        /// example with DoesUserHaveAccessToSummaries.
        /// </summary>
        public bool DeleteCustomTargetsOnDates(List<DateTime> dates, int summaryId, ITransactionHelper t)
        {
            var inClause = SQLHelper.ExpandInClause("date IN ({0})", dates);
            // Dates are compared with the stored date column as they are given, and only within
            // the one summary.
            string sql = $"DELETE FROM shift_summary_target_custom WHERE summary_id = {DataHelper.GetParameterName("summaryId")} AND ({inClause})";

            var p = new DynamicParameters();

            p.Add("summaryId", summaryId);

            return DapperHelper.Execute(sql, p, t) > 0;
        }

        /// <summary>
        /// No user filter, so the hide rows of every user for this summary are removed.
        /// </summary>
        public void DeleteShiftSummaryHideStatus(int summaryId, ITransactionHelper t)
        {
            DeleteFromTableForSummaryId("shift_summary_hide_status", summaryId, t);
        }

        /// <summary>
        /// Removes the summary's active rows for every page type and template.
        /// </summary>
        public void DeleteShiftSummaryActive(int summaryId, ITransactionHelper t)
        {
            DeleteFromTableForSummaryId("shift_summary_active", summaryId, t);
        }

        /// <summary>
        /// Passing "id" makes the shared helper delete the shift_summary rows themselves. Run it
        /// after the child-table deletes for the user.
        /// </summary>
        public bool DeleteSummariesForUser(string userId, ITransactionHelper t)
        {
            return DeleteFromSummaryTableForUserId("shift_summary", userId, t, "id");
        }

        /// <summary>
        /// Rows are matched by the summary's owner, not by the hide row's own user_id. Hide flags
        /// that other users set on this user's summaries go, and this user's flags on other users'
        /// summaries stay.
        /// </summary>
        public void DeleteShiftSummaryHideStatusForUser(string userId, ITransactionHelper t)
        {
            DeleteFromSummaryTableForUserId("shift_summary_hide_status", userId, t, SplitOn);
        }

        public void DeleteShiftSummaryActiveForUser(string userId, ITransactionHelper t)
        {
            DeleteFromSummaryTableForUserId("shift_summary_active", userId, t, SplitOn);
        }

        public void DeleteCustomTemplateTargetsForUser(string userId, ITransactionHelper t)
        {
            DeleteFromSummaryTableForUserId("shift_summary_target_custom_template", userId, t, SplitOn);
        }

        public void DeleteCustomTargetsForUser(string userId, ITransactionHelper t)
        {
            DeleteFromSummaryTableForUserId("shift_summary_target_custom", userId, t, SplitOn);
        }

        public void DeleteShiftSummaryDefaultTargetsForUser(string userId, ITransactionHelper t)
        {
            DeleteFromSummaryTableForUserId("shift_summary_target_default", userId, t, SplitOn);
        }

        /// <summary>
        /// Removes the user's shift_summary_shift_type rows, the shift types chosen for each
        /// summary.
        /// </summary>
        public void DeleteShiftSummarySelectionForUser(string userId, ITransactionHelper t)
        {
            DeleteFromSummaryTableForUserId("shift_summary_shift_type", userId, t, SplitOn);
        }

        /// <summary>
        /// Child tables are matched through shift_summary's user_id. They must be deleted before
        /// DeleteSummariesForUser removes the shift_summary rows, or the subquery no longer finds
        /// them. shift_summary itself passes "id" as the column. The table name is placed into the
        /// SQL text, so callers pass only fixed table names.
        /// </summary>
        private static bool DeleteFromSummaryTableForUserId(string tableName, string userId, ITransactionHelper t, string columnName = "summary_id")
        {
            // Both tableName and columnName are pasted into the SQL text. Only userId is bound as
            // a parameter.
            string sql = $@"DELETE FROM {tableName} WHERE {columnName} IN (SELECT id FROM shift_summary WHERE user_id = {DataHelper.GetParameterName("userId")})";

            var p = new DynamicParameters();

            p.Add("userId", userId);

            return DapperHelper.Execute(sql, p, t) > 0;
        }

        /// <summary>
        /// Includes targets from other users' summaries that are marked available to others.
        /// </summary>
        public List<ShiftSummaryTargetCustomTemplate> ListCustomTemplateTargets(long templateId, string userId, ITransactionHelper t)
        {
            // Shared summaries count whether or not they are active on any page. Rows come sorted
            // by day_nr and may mix several summaries.
            string sql = $@"
                SELECT target_custom.day_nr, target_custom.target, target_custom.summary_id, target_custom.template_id
                FROM shift_summary_target_custom_template target_custom
                INNER JOIN shift_summary summary ON summary.id = target_custom.summary_id
                WHERE (summary.user_id = {DataHelper.GetParameterName("userId")} OR summary.is_available_to_others = 1) AND target_custom.template_id = {DataHelper.GetParameterName("templateIdTargetCustom")}
                ORDER BY target_custom.day_nr";

            var p = new DynamicParameters();

            p.Add("userId", userId);
            p.Add("templateIdTargetCustom", templateId);


            // AsList comes from Dapper and gives the query results as a List.
            return DapperHelper.Query<ShiftSummaryTargetCustomTemplate>(sql, p, t).AsList();
        }

        /// <summary>
        /// True only when every id is a shift type in the location. Repeated ids in the list make
        /// the count fall short and return false.
        /// </summary>
        public bool ValidateShiftTypesBelongToLocationId(int locationId, List<int> shiftTypeIds, ITransactionHelper t)
        {
            // The helper is built on the same transaction helper as the query and is disposed when
            // this block ends, after the count has been read.
            using (var sqlInPartHelper = new SqlInPartHelper(t))
            {
                var whereClauseForShiftTypeIds = sqlInPartHelper.GetInPart(shiftTypeIds, "shift_type.id");
                var sql = $@"SELECT COUNT(*) FROM shift_type WHERE location_id = {DataHelper.GetParameterName("locationId")} AND ({whereClauseForShiftTypeIds})";

                var p = new DynamicParameters();
                p.Add("locationId", locationId);

                var count = DapperHelper.ExecuteScalar<int?>(sql, p, t);
                // Example: ids [4, 5], where 5 belongs to another location. The count is 1, which
                // is not 2, so the method returns false. A null count also returns false.
                return count == shiftTypeIds.Count;
            }
        }

        /// <summary>
        /// A null summaryId returns custom targets for all own and shared summaries.
        /// </summary>
        public List<ShiftSummaryTargetCustom> ListCustomTargets(int? summaryId, string userId, ITransactionHelper t)
        {

            // Unlike ListSummariesForUser, shared summaries here need not be active on any page to
            // have their custom targets returned.
            string sql = $@"
            SELECT target_custom.date, target_custom.target, target_custom.summary_id
                FROM shift_summary_target_custom target_custom
            INNER JOIN shift_summary summary ON summary.id = target_custom.summary_id
            WHERE (summary.user_id = {DataHelper.GetParameterName("userId")} OR summary.is_available_to_others = 1)";

            var p = new DynamicParameters();

            p.Add("userId", userId);

            // The ownership-or-shared condition still applies. A private summary of another user
            // returns an empty list, not an error.
            if (summaryId != null)
            {
                p.Add("summaryId", summaryId);
                sql += $" AND summary.id = {DataHelper.GetParameterName("summaryId")}";
            }

            // ORDER BY is appended only after the optional summary filter, because it must close
            // the statement.
            var orderByClause = " ORDER BY target_custom.date";

            return DapperHelper.Query<ShiftSummaryTargetCustom>(sql + orderByClause, p, t).AsList();
        }

        public List<ShiftSummary> ListSummariesForUser(WebHovedMenyEnum pageType, string userId, SummaryFetchOptions options, ITransactionHelper t)
        {
            // The helper supplies the IN part for options.SummaryIds and lives until the query
            // below has run.
            using (var sqlInPartHelper = new SqlInPartHelper(t))
            {
                // LEFT JOIN shift_summary_shift_type & LEFT JOIN shift_summary_target_default to append to ShiftSummary
                var query = $@"
                    SELECT summary.id, summary.name, summary.location_id,
                        CASE WHEN summary_active.summary_id IS NOT NULL
                            THEN 1
                            ELSE 0
                            END as is_active,
                        summary_active.template_id,
                        CASE WHEN summary.user_id <> {DataHelper.GetParameterName("userId")}
                            THEN 1
                            ELSE 0
                            END as is_readonly,
                        summary.is_available_to_others, hide.is_hidden_in_gantt,
                        summary_shifts.summary_id, summary_shifts.shift_type_id,
                        summary_shifts.counts_towards_totals, summary_shifts.work_hours_visible,
                        target_default.summary_id, target_default.day_of_week, target_default.target
                    FROM shift_summary summary
                    LEFT JOIN shift_summary_active summary_active ON summary_active.summary_id = summary.id AND
                        summary_active.page_type = {DataHelper.GetParameterName("pageType")}
                    LEFT JOIN shift_summary_shift_type summary_shifts ON summary_shifts.summary_id = summary.id
                    LEFT JOIN shift_summary_target_default target_default ON target_default.summary_id = summary.id
                    LEFT JOIN shift_summary_hide_status hide ON hide.summary_id = summary.id AND hide.user_id = {DataHelper.GetParameterName("userId")}
                    WHERE 1=1";

                // Every filter below that uses a parameter adds its own entry here before its text
                // is appended.
                var p = new DynamicParameters();

                p.Add("userId", userId);
                // The page type is stored and compared as the enum name, not its number. Renaming
                // an enum member breaks matching for existing rows.
                p.Add("pageType", pageType.ToString());

                // GetAllInLocation skips every ownership, active, template, id and Gantt filter
                // below. Only the LocationId filter still applies, so all summaries in the
                // location come back.
                if (options?.GetAllInLocation != true)
                {
                    // The non-owner branch only admits summaries the owner has shared and that are
                    // active on this page. Without it, other users' summaries are never listed.
                    if (options?.WasCreatedByCurrentUser == true)
                    {
                        // Own summaries only, shared or not.
                        query += $" AND summary.user_id = @userId";
                    }
                    else
                    {
                        query += $" AND (summary.user_id = @userId OR (summary.is_available_to_others = 1 AND summary_active.summary_id IS NOT NULL))";
                    }

                    // Keeps only summaries with an active row for this page type.
                    if (options?.IsActive == true)
                    {
                        query += $" AND summary_active.summary_id IS NOT NULL";
                    }

                    // summary_active.template_id is null when there is no active row, so this
                    // filter also drops summaries that are not active on the page.
                    if (options?.TemplateId != null)
                    {
                        p.Add("templateId", options.TemplateId.Value);
                        query += $" AND summary_active.template_id = {DataHelper.GetParameterName("templateId")}";
                    }

                    // A null or empty SummaryIds list applies no id filter at all, rather than
                    // matching nothing.
                    if (options?.SummaryIds?.Count > 0)
                    {
                        var whereClauseForSummaryId = sqlInPartHelper.GetInPart(options.SummaryIds, "summary.id");
                        query += $" AND ({whereClauseForSummaryId})";
                    }

                    // A missing hide row leaves hide.is_hidden_in_gantt null, which counts as
                    // visible.
                    if (options?.IsVisibleInGantt == true)
                    {
                        query += $" AND (hide.is_hidden_in_gantt IS NULL OR hide.is_hidden_in_gantt = 0)";
                    }
                }

                // This filter sits outside the GetAllInLocation branch, so it applies in both
                // modes.
                if (options?.LocationId != null)
                {
                    p.Add("locationId", options.LocationId);
                    query += $" AND summary.location_Id = {DataHelper.GetParameterName("locationId")}";
                }

                var order = $" ORDER BY summary.id, summary.name, summary_shifts.shift_type_id, target_default.day_of_week";

                // The query text and parameters are complete at this point, and the helper is
                // still alive while the query runs.
                return QueryForUsersSummaries(query + order, p, t);
            }
        }

        /// <summary>
        /// Both LEFT JOINs multiply rows per summary. A summary with 3 shift types and 7 default
        /// targets yields 3 × 7 = 21 rows. The dictionaries collapse these into one ShiftSummary
        /// with 3 ShiftTypes and 7 DefaultTargets. Results are unordered dictionary values, not the
        /// SQL order.
        /// </summary>
        private static List<ShiftSummary> QueryForUsersSummaries(string query, DynamicParameters parameters, ITransactionHelper t)
        {
            // All three dictionaries are keyed by summary id and exist only for this call.
            var summaryDictionary = new Dictionary<int, ShiftSummary>();
            // Each set holds the shift type ids already added to one summary.
            var shiftTypeDictionary = new Dictionary<int, HashSet<int>>();
            // Each set holds the weekdays already given a default target in one summary.
            var dayTargetDefaultDictionary = new Dictionary<int, HashSet<DayOfWeek>>();

            // Multi-mapping needs Dapper's Query on the raw connection. Passing t.Transaction
            // keeps the read inside the caller's transaction. The returned sequence is not used,
            // because the results are gathered in the dictionaries.
            t.Connection.Query<ShiftSummary, ShiftTypeInSummary, ShiftSummaryTargetDefault, ShiftSummary>(query,
                (summary, shiftType, dayTargetDefault) =>
                {
                    // Example: rows (A, type 1, Mon), (A, type 1, Tue), (A, type 2, Mon) give one
                    // summary A with types [1, 2] and targets [Mon, Tue].
                    var summaryEntry = GetOrCreateSummary(summaryDictionary, summary);

                    AddShiftTypeIfNotExists(summaryEntry, shiftType, shiftTypeDictionary);

                    AddDayTargetIfNotExists(summaryEntry, dayTargetDefault, dayTargetDefaultDictionary);

                    return summaryEntry;
                }, parameters, t.Transaction, splitOn: SplitOn);

            return summaryDictionary.Values.ToList();
        }

        /// <summary>
        /// Dapper builds a new ShiftSummary for every row. The first instance seen for an id is
        /// kept and later duplicates are dropped.
        /// </summary>
        private static ShiftSummary GetOrCreateSummary(Dictionary<int, ShiftSummary> summaryDictionary, ShiftSummary summary)
        {
            // The first row's instance supplies the summary fields, including is_active and
            // template_id, for the whole summary.
            if (!summaryDictionary.TryGetValue(summary.Id, out var summaryEntry))
            {
                summaryEntry = summary;
                summaryDictionary.Add(summaryEntry.Id, summaryEntry);
            }
            return summaryEntry;
        }

        /// <summary>
        /// A null shiftType comes from a summary with no shift_summary_shift_type rows. Duplicates
        /// by ShiftTypeId are skipped because the target join repeats each shift type once per day.
        /// </summary>
        private static void AddShiftTypeIfNotExists(ShiftSummary summary, ShiftTypeInSummary shiftType, Dictionary<int, HashSet<int>> shiftTypeDictionary)
        {
            if (shiftType == null)
            {
                return;
            }
            // The set for a summary is created on its first non-null shift type.
            if (!shiftTypeDictionary.TryGetValue(summary.Id, out var shiftTypesForSummaryId))
            {
                shiftTypesForSummaryId = new HashSet<int>();
                shiftTypeDictionary.Add(summary.Id, shiftTypesForSummaryId);
            }
            // Example: type 1 arrives on Mon and on Tue rows. It is added on the first row and
            // skipped on the second.
            if (!shiftTypesForSummaryId.Contains(shiftType.ShiftTypeId))
            {
                summary.ShiftTypes.Add(shiftType);
                shiftTypesForSummaryId.Add(shiftType.ShiftTypeId);
            }
        }

        /// <summary>
        /// Rows with no default target, or a null DayOfWeek, are skipped. Each day of the week is
        /// added at most once per summary.
        /// </summary>
        private static void AddDayTargetIfNotExists(ShiftSummary summary, ShiftSummaryTargetDefault dayTargetDefault, Dictionary<int, HashSet<DayOfWeek>> dayTargetDefaultDictionary)
        {
            // A null DayOfWeek can't be a HashSet key, so such a row is dropped rather than added.
            if (dayTargetDefault == null || dayTargetDefault.DayOfWeek == null)
            {
                return;
            }
            if (!dayTargetDefaultDictionary.TryGetValue(summary.Id, out var dayTargetDefaultForSummaryId))
            {
                dayTargetDefaultForSummaryId = new HashSet<DayOfWeek>();
                dayTargetDefaultDictionary.Add(summary.Id, dayTargetDefaultForSummaryId);
            }
            // Example: Mon arrives once for each shift type. It is added on the first row and
            // skipped afterwards.
            if (!dayTargetDefaultForSummaryId.Contains(dayTargetDefault.DayOfWeek.Value))
            {
                summary.DefaultTargets.Add(dayTargetDefault);
                dayTargetDefaultForSummaryId.Add(dayTargetDefault.DayOfWeek.Value);
            }
        }

        /// <summary>
        /// The templateId may be null for pages without a template.
        /// </summary>
        public void AddUsersActiveSummaryForPage(int summaryId, WebHovedMenyEnum pageType, long? templateId, ITransactionHelper t)
        {
            // Nothing here removes an earlier active row for the page.
            // DeleteUsersActiveSummaryForPage and DeleteAllActiveSummariesForUserOnPage do that.
            string sql = $"INSERT INTO shift_summary_active (summary_id, page_type, template_id) VALUES ({DataHelper.GetParameterName("summaryId")}, {DataHelper.GetParameterName("pageType")}, {DataHelper.GetParameterName("templateId")})";

            var p = new DynamicParameters();

            // The enum name is stored so that ListSummariesForUser's page_type comparison, which
            // also uses ToString, matches it.
            p.Add("pageType", pageType.ToString());
            p.Add("summaryId", summaryId);
            // A null templateId is bound as a null value.
            p.Add("templateId", templateId);

            DapperHelper.Execute(sql, p, t);
        }

        /// <summary>
        /// A null templateId clears active entries for every template on the page. Only the user's
        /// summaries in the given location are affected.
        /// </summary>
        public void DeleteAllActiveSummariesForUserOnPage(WebHovedMenyEnum pageType, long? templateId, int locationId, string userId, ITransactionHelper t)
        {
            // The subquery keeps the delete to the user's own summaries in this location. Other
            // users' active rows on the page stay.
            string sql = $@"DELETE FROM shift_summary_active WHERE page_type = {DataHelper.GetParameterName("pageType")}
                AND summary_id IN (SELECT id FROM shift_summary WHERE user_id = {DataHelper.GetParameterName("userId")} AND location_id = {DataHelper.GetParameterName("locationId")})";

            var p = new DynamicParameters();

            p.Add("userId", userId);
            p.Add("locationId", locationId);
            p.Add("pageType", pageType.ToString());

            if (templateId.HasValue)
            {
                p.Add("templateId", templateId.Value);
                // The clause is appended after the subquery's closing parenthesis, so it filters
                // shift_summary_active.template_id.
                sql += $" AND template_id = {DataHelper.GetParameterName("templateId")}";
            }

            DapperHelper.Execute(sql, p, t);
        }

        /// <summary>
        /// No user or location check: the summary's active row on this page is removed, whoever
        /// owns the summary.
        /// </summary>
        public void DeleteUsersActiveSummaryForPage(int summaryId, WebHovedMenyEnum pageType, ITransactionHelper t)
        {
            string sql = $"DELETE FROM shift_summary_active WHERE page_type = {DataHelper.GetParameterName("pageType")} AND summary_id = {DataHelper.GetParameterName("summaryId")}";

            var p = new DynamicParameters();

            p.Add("pageType", pageType.ToString());
            p.Add("summaryId", summaryId);

            DapperHelper.Execute(sql, p, t);
        }

        /// <summary>
        /// The WHERE clause on user_id makes this a no-op when the caller does not own the summary.
        /// </summary>
        public void UpdateShiftSummary(ShiftSummary summary, string userId, ITransactionHelper t)
        {
            // Moving a summary to another location_id leaves its shift type rows as they are.
            // ValidateShiftTypesBelongToLocationId is the shown way to check them.
            string sql = $@"UPDATE shift_summary SET
                                name = {DataHelper.GetParameterName("name")},
                                location_id = {DataHelper.GetParameterName("locationId")},
                                is_available_to_others = {DataHelper.GetParameterName("isAvailableToOthers")}
                              WHERE id = {DataHelper.GetParameterName("summaryId")}
                                AND user_id = {DataHelper.GetParameterName("userId")}";

            var p = new DynamicParameters();

            p.Add("name", summary.Name);
            p.Add("summaryId", summary.Id);
            p.Add("locationId", summary.LocationId);
            p.Add("userId", userId);
            p.Add("isAvailableToOthers", summary.IsAvailableToOthers);

            // The affected row count is discarded, so a caller can't tell an update from the
            // ownership no-op.
            DapperHelper.Execute(sql, p, t);
        }

        /// <summary>
        /// OUTPUT INSERTED.id returns the new identity from the same statement.
        /// </summary>
        public int AddShiftSummary(ShiftSummary summary, string userId, ITransactionHelper t)
        {
            // OUTPUT INSERTED.id is T-SQL, so this statement needs SQL Server.
            string sql = $@"
                INSERT INTO shift_summary (
                    name,
                    user_id,
                    location_id,
                    is_available_to_others)
                OUTPUT INSERTED.id
                VALUES ({DataHelper.GetParameterName("name")},
                        {DataHelper.GetParameterName("userId")},
                        {DataHelper.GetParameterName("locationId")},
                        {DataHelper.GetParameterName("isAvailableToOthers")})";

            var p = new DynamicParameters();

            p.Add("name", summary.Name);
            p.Add(
                "userId", userId);
            p.Add("locationId", summary.LocationId);
            p.Add("isAvailableToOthers", summary.IsAvailableToOthers);

            // ExecuteScalar reads the single id value that the OUTPUT clause produced.
            return DapperHelper.ExecuteScalar<int>(sql, p, t);
        }

        public void UpsertSummaryHideStatus(int summaryId, string userId, bool shouldHide, ITransactionHelper t)
        {
            // Updates the user's hide flag. When no row matched, @@ROWCOUNT is 0 and a row is
            // inserted instead. The names are written as @literals here, so they must match the
            // p.Add names below.
            string sql = @"UPDATE shift_summary_hide_status
                SET is_hidden_in_gantt = @shouldHide
                WHERE summary_id = @summaryId
                  AND user_id = @userId;

                IF @@ROWCOUNT = 0
                BEGIN
                    INSERT INTO shift_summary_hide_status (summary_id, user_id, is_hidden_in_gantt)
                    VALUES (@summaryId, @userId, @shouldHide);
                END";

            var p = new DynamicParameters();

            p.Add("summaryId", summaryId);
            p.Add("userId", userId);
            p.Add("shouldHide", shouldHide);

            DapperHelper.Execute(sql, p, t);
        }


        /// <summary>
        /// These four per-summary deletes check no ownership. They clear one child table for any
        /// summary id.
        /// </summary>
        public void DeleteCustomTargetsForSummary(int summaryId, ITransactionHelper t)
        {
            DeleteFromTableForSummaryId("shift_summary_target_custom", summaryId, t);
        }

        public void DeleteCustomTemplateTargetsForSummary(int summaryId, ITransactionHelper t)
        {
            DeleteFromTableForSummaryId("shift_summary_target_custom_template", summaryId, t);
        }

        public void DeleteDefaultTargetsForSummary(int summaryId, ITransactionHelper t)
        {
            DeleteFromTableForSummaryId("shift_summary_target_default", summaryId, t);
        }

        public void DeleteSummaryShiftTypes(int summaryId, ITransactionHelper t)
        {
            DeleteFromTableForSummaryId("shift_summary_shift_type", summaryId, t);
        }

        /// <summary>
        /// The table name is placed into the SQL text. Callers in this class pass only fixed table
        /// names. No ownership check is made here.
        /// </summary>
        private static void DeleteFromTableForSummaryId(string tableName, int summaryId, ITransactionHelper t)
        {
            // Only summaryId is bound. The table name comes from the fixed strings in the callers.
            var sql = $"DELETE FROM {tableName} WHERE summary_id = {DataHelper.GetParameterName("summaryId")}";

            var p = new DynamicParameters();
            p.Add("summaryId", summaryId);

            DapperHelper.Execute(sql, p, t);
        }

        /// <summary>
        /// The rows are written in batches of the configured size, here 3.
        /// </summary>
        public void AddSummaryShiftTypes(List<ShiftTypeInSummaryDAL> shiftTypesInSummary, ITransactionHelper t)
        {
            // FromBase joins the shared field options with this call's list. The rows are written
            // through BatchInsert on the caller's transaction.
            BatchInsert(BatchInsertOptions<ShiftTypeInSummaryDAL, int>.FromBase(_batchOptionsShiftTypesInSummary, shiftTypesInSummary, null), t);
        }

        public void AddCustomTargets(List<ShiftSummaryTargetCustom> targets, ITransactionHelper t)
        {
            // The date-keyed custom target options drive this insert.
            BatchInsert(BatchInsertOptions<ShiftSummaryTargetCustom, int>.FromBase(_batchOptionsCustomTargets, targets, null), t);
        }

        public void AddCustomTemplateTargets(List<ShiftSummaryTargetCustomTemplate> targets, ITransactionHelper t)
        {
            // Rows go to shift_summary_target_custom_template, keyed by template and day_nr.
            BatchInsert(BatchInsertOptions<ShiftSummaryTargetCustomTemplate, int>.FromBase(_batchOptionsCustomTemplateTargets, targets, null), t);
        }

        public void AddDefaultTargets(List<ShiftSummaryTargetDefaultDAL> targets, ITransactionHelper t)
        {
            // The weekday is stored as its int value, as set up in
            // _batchOptionsDefaultTargetsInSummary.
            BatchInsert(BatchInsertOptions<ShiftSummaryTargetDefaultDAL, int>.FromBase(_batchOptionsDefaultTargetsInSummary, targets, null), t);
        }
    }
}
