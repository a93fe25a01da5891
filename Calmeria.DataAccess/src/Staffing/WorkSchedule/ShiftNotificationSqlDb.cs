/*
 * Builds and runs a SQL query that lists the employee positions to notify about a published shift
 * on a given date. It also looks up the calculation scheme id and date behind shifts.
 * BuildShiftNotificationQuery assembles the query from fragment builders. The skill, department
 * and selected-position filters come back as plain strings. The work-day, absence, valid-position
 * and approved-absence fragments are QueryWithParameters, whose parameters are merged into the
 * main query afterwards. The remaining public methods are separate lookups that join a shift to
 * its shift type and overview day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Staffing.WorkSchedule.Notification;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;
using Calmeria.DataAccess.Shared;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;

namespace Calmeria.DataAccess.Staffing.WorkSchedule
{
    [SupportLibrary.Logging.Log]
    public class ShiftNotificationSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Runs the assembled query under the caller's transaction helper; rows come back ordered
        /// by employee id, then position id.
        /// </summary>
        public List<NotificationModel> ListEmployeesToNotify(NotificationListingOptions options, ITransactionHelper t)
        {
            var query = BuildShiftNotificationQuery(options);

            return DapperHelper.Query<NotificationModel>(query.Query, query.DynamicParameters, t).AsList();
        }

        private QueryWithParameters BuildShiftNotificationQuery(NotificationListingOptions options)
        {
            var query = new QueryWithParameters();
            query.DynamicParameters.Add("notificationType", EmployeeNotificationTypes.SMSOnPublishedShift);
            query.DynamicParameters.Add("shiftDate", options.Filters.Date);
            // today comes from TimeProvider, so the notification window is measured from the
            // application's clock, not the database's.
            query.DynamicParameters.Add("today", TimeProvider.CurrentTime.Today());

            var skillQueryPart = GetSkillFilterQueryPart(options);
            var departmentQueryPart = GetDepartmentFilterQueryPart(options);
            var positionsQueryPart = GetSelectedPositionsQueryPart(options);
            var positionWorkDayPart = GetPositionWorkDayPart(options);
            var positionAbsencesPart = GetPositionAbsencesPart(options);
            var validPositionsPart = GetValidPositionsOnDate(options.Filters.Date);
            // Reuses the replacement module's approved-absences fragment with a one-day range,
            // MinDate and MaxDate both set to the shift date.
            var approvedAbsencesPart = WorkScheduleReplacementSqlDb.GetApprovedPart(new ReplacementListingOptions
            {
                Filters = new ReplacementFilters
                {
                    MinDate = options.Filters.Date,
                    MaxDate = options.Filters.Date
                }
            });

            // Join fragments are spliced in before the user_settings LEFT JOIN, and AND-prefixed
            // filter fragments after the NOT IN condition, so each fragment must keep that form.
            // The employee_notif join keeps an employee only when shiftDate <= today +
            // days_for_msgs: with days_for_msgs 3, a shift three days ahead passes and one four
            // days ahead does not. IsWorkDay is 1 when the work-day view matched, and the last
            // condition keeps such positions only if send_workday_notifs is 1. No fragment built
            // in this class declares the alias ad, so the approved-absences fragment has to supply
            // it.
            query.Query = @"
            SELECT employee.employee_id, employee.external_employee_id, position.position_id, position.department_id,
                pos_working.m_scheme_nr as scheme_nr, notif.days_for_msgs, send_workday_notifs, COALESCE(user_settings.language_code, setup.Spraakkode) as LanguageCode,
                CASE WHEN pos_working.position_id IS NULL THEN 0 ELSE 1 END as IsWorkDay
            FROM employee
            JOIN employee_position position ON position.employee_id = employee.employee_id
            JOIN applikasjonoppsett setup ON position.setup_id = setup.OppsettId AND setup.IsStaffing = 1
            JOIN employee_notif notif on position.employee_id = notif.employee_id AND notification_type = " + DataHelper.GetParameterName("notificationType") + " AND " + DataHelper.GetParameterName("shiftDate") + @" <= DATEADD(day, notif.days_for_msgs, " + DataHelper.GetParameterName("today") + @")
            " + skillQueryPart + @"
            " + positionWorkDayPart.Query + @"
            " + approvedAbsencesPart.Query + @"

            LEFT JOIN user_settings on employee.employee_id = user_settings.employee_id
            WHERE ad.ansatt_nr IS NULL AND position.position_id NOT IN (
                " + positionAbsencesPart.Query + @"
            )
            " + positionsQueryPart + @"
            " + departmentQueryPart + @"
            " + validPositionsPart.Query + @"
            AND (pos_working.position_id IS NULL OR send_workday_notifs = 1)
            ORDER BY employee.employee_id, position.position_id";

            // Only these four fragments carry parameters; their names differ (minDateWorking,
            // minDateAbsences, minDatePosition and so on), so they can share one parameter set.
            AddDynamicParameters(query, positionWorkDayPart, positionAbsencesPart, validPositionsPart, approvedAbsencesPart);

            return query;
        }

        private string GetSelectedPositionsQueryPart(NotificationListingOptions options)
        {
            // An empty selection applies no position filter; it does not mean matching nothing.
            if (!options.Filters.SelectedPositionIds.Any())
            {
                return string.Empty;
            }

            var selectedPositionsString = Calmeria.DataAccess.Felles.SQLHelper.ExpandInClause("position.position_id IN ({0})", options.Filters.SelectedPositionIds);
            return "AND (" + selectedPositionsString + ")";
        }

        private QueryWithParameters GetPositionWorkDayPart(NotificationListingOptions options)
        {
            var workdayParameters = new List<IDataParameter>
            {
                DataHelper.GetParameter("@minDateWorking", options.Filters.Date),
                DataHelper.GetParameter("@maxDateWorking", options.Filters.Date.EndOfDay())
            };

            // A LEFT JOIN, so positions with no work-date entry stay in the result with NULL
            // pos_working columns. The range runs from the filter date to its end of day.
            return new QueryWithParameters($"LEFT JOIN vw_position_work_date_scheme pos_working ON pos_working.position_id = position.position_id AND pos_working.date BETWEEN {DataHelper.GetParameterName("minDateWorking")} AND {DataHelper.GetParameterName("maxDateWorking")}", workdayParameters);
        }

        private QueryWithParameters GetPositionAbsencesPart(NotificationListingOptions options)
        {
            var absenceParameters = new List<IDataParameter>
            {
                DataHelper.GetParameter("@minDateAbsences", options.Filters.Date),
                DataHelper.GetParameter("@maxDateAbsences", options.Filters.Date.EndOfDay())
            };

            // Feeds the NOT IN in the main WHERE: positions that position_absent returns for the
            // day are excluded.
            return new QueryWithParameters($"SELECT position_id FROM position_absent({DataHelper.GetParameterName("minDateAbsences")}, {DataHelper.GetParameterName("maxDateAbsences")})", absenceParameters);
        }

        private string GetDepartmentFilterQueryPart(NotificationListingOptions options)
        {
            // No selected departments leaves every department in.
            if (options.Filters.DepartmentIds.Count == 0)
            {
                return string.Empty;
            }

            var inClause = Calmeria.DataAccess.Felles.SQLHelper.ExpandInClause("position.department_id IN ({0})", options.Filters.DepartmentIds);
            return "AND (" + inClause + ")";
        }

        private string GetSkillFilterQueryPart(NotificationListingOptions options)
        {
            if (options.Filters.Skills.Count == 0)
            {
                return string.Empty;
            }

            // Requires every selected skill, not just one. Rows are limited to the selected
            // skills, grouped per employee, and kept only when the distinct count equals the list
            // size. With skills 4 and 7, an employee holding only 4 counts 1 and is dropped.
            var distinctEmployeeWithSkills = Calmeria.DataAccess.Felles.SQLHelper.ExpandInClause("skill_id IN ({0})", options.Filters.Skills);

            return "JOIN ( SELECT employee_id FROM skill_employee_assignment WHERE (" + distinctEmployeeWithSkills + ") "
                   + $@"GROUP BY employee_id HAVING COUNT(DISTINCT skill_id) = {options.Filters.Skills.Count} ) as skill_matched " + "on employee.employee_id = skill_matched.employee_id";
        }

        private QueryWithParameters GetValidPositionsOnDate(DateTime date)
        {
            // A position qualifies when it is not deleted, is not the id bound as
            // invalidPositionId, starts on or before the date, and is open-ended or ends no
            // earlier than that day's end. A position ending earlier on the same day is excluded.
            string additionalQuery = $"AND position.deleted = 0 AND position.position_id <> {DataHelper.GetParameterName("invalidPositionId")}\r\n            AND (position.position_start_date <= {DataHelper.GetParameterName("minDatePosition")} AND (position.position_end_date IS NULL OR position.position_end_date >= {DataHelper.GetParameterName("maxDatePosition")}))";

            List<IDataParameter> parameters = new List<IDataParameter>
            {
                DataHelper.GetParameter("@minDatePosition", date),
                DataHelper.GetParameter("@maxDatePosition", date.EndOfDay()),
                DataHelper.GetParameter("@invalidPositionId", -999999L)
            };

            return new QueryWithParameters(additionalQuery, parameters);
        }

        public (int schemeId, DateTime shiftDate) GetCalculationSchemeIdAndDateFromPublishedShiftId(long publishedShiftId, ITransactionHelper t)
        {
            // Follows the published shift to its replacement shift, then to its shift type for the
            // scheme and its overview day for the date. QuerySingle throws unless exactly one row
            // matches.
            var result = DapperHelper.QuerySingle<(int schemeId, DateTime shiftDate)>(@"SELECT shift_type.scheme_id schemeId, date shiftDate
                            FROM work_schedule_overview_published_shift published_shift
                            INNER JOIN work_schedule_overview_shift ws_shift ON published_shift.replacement_shift_id = ws_shift.id
                            INNER JOIN shift_type ON ws_shift.shift_type_id = shift_type.id
                            INNER JOIN work_schedule_overview_day day on day.id = overview_day_id
                            WHERE published_shift.id = @publishedShiftId", new { publishedShiftId }, t);
            return result;
        }

        public (int schemeId, DateTime shiftDate) GetCalculationSchemeIdAndDateFromShiftId(long shiftId, ITransactionHelper t)
        {
            // Same lookup, starting directly from an overview shift id.
            var result = DapperHelper.QuerySingle<(int schemeId, DateTime shiftDate)>(@"SELECT shift_type.scheme_id schemeId, date shiftDate
                            FROM work_schedule_overview_shift ws_shift
                            INNER JOIN shift_type ON ws_shift.shift_type_id = shift_type.id
                            INNER JOIN work_schedule_overview_day day on day.id = overview_day_id
                            WHERE ws_shift.id = @shiftId", new { shiftId }, t);
            return result;
        }

        public int? GetCalculationSchemeIdFromShiftTypeId(long shiftTypeId, ITransactionHelper t)
        {
            // Null when the shift type has no scheme; a missing shift type still throws, because
            // QuerySingle needs exactly one row.
            var result = DapperHelper.QuerySingle<int?>(@"SELECT shift_type.scheme_id schemeId
                            FROM shift_type WHERE shift_type.id = @shiftTypeId", new { shiftTypeId }, t);
            return result;
        }

        public (int schemeId, DateTime shiftDate) GetCalculationSchemeIdAndDateForShift(long shiftId, ITransactionHelper t)
        {
            // Single throws when the id has no matching shift, type or day.
            return GetCalculationSchemeIdAndDateForShifts(new List<long> { shiftId }, t).Single().Value;
        }

        public Dictionary<long, (int schemeId, DateTime shiftDate)> GetCalculationSchemeIdAndDateForShifts(IEnumerable<long> shiftIdList,
            ITransactionHelper t)
        {
            const string query = @"SELECT ws_shift.id shiftId, shift_type.scheme_id schemeId, date shiftDate
                            FROM work_schedule_overview_shift ws_shift
                            INNER JOIN shift_type ON ws_shift.shift_type_id = shift_type.id
                            INNER JOIN work_schedule_overview_day day on day.id = overview_day_id
                            WHERE ({0})";

            // The expanded IN clause replaces {0} in the query. Ids with no matching shift, type
            // or day are simply absent from the returned dictionary.
            var inClause = Calmeria.DataAccess.Felles.SQLHelper.ExpandInClause("ws_shift.id in ({0})", shiftIdList);
            var result = DapperHelper.Query<(long shiftId, int schemeId, DateTime shiftDate)>(string.Format(query, inClause), t).ToDictionary(x => x.shiftId, y => (y.schemeId, y.shiftDate));

            return result;
        }
    }
}
