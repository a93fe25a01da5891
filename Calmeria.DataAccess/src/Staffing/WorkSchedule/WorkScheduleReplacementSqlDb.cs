/*
 * Builds and runs the SQL used to fill shifts with replacements. It lists candidate positions for
 * a shift and date range, lists published replacement shifts that one position may take, and looks
 * up a shift's type and listing statuses. The candidate query is assembled from fragments: static
 * builders each return SQL plus named parameters, and GetReplacementsQueryParts gathers them into
 * AvailableReplacementsQueryParts. BuildAvailableReplacementsQuery then splices them around fixed
 * aliases such as position, employee and pos_working and merges their parameters into one command.
 * Shared SQL constants, above all the published-shift link table, let each query find published
 * shifts from either their original or their replacement shift. ListAvailableShiftsForPosition
 * maps joined rows with Dapper multi-mapping and folds them into one object per shift through
 * per-call dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess.Staffing.WorkSchedule {
  [Log]
  public class WorkScheduleReplacementSqlDb : WorkScheduleBaseSqlDb {
    /// <summary>
    /// Working by scheme only: a scheme workday row exists for the filter date and shift_type_id is
    /// null, that is, there is no shift on that day or the shift has no type.
    /// </summary>
    private const string PositionWorkingViaSchemeCondition = "(pos_working.position_id IS NOT NULL AND shift_type_id IS NULL)";
    /// <summary>
    /// Counterpart of the scheme condition: a scheme workday exists and the shift on that day has a
    /// shift type. The two conditions exclude each other, so a working position matches exactly one
    /// of them.
    /// </summary>
    private const string PositionWorkingViaShiftTypeCondition = "(pos_working.position_id IS NOT NULL AND shift_type_id IS NOT NULL)";
    /// <summary>
    /// Passed as both format arguments so that absence and validity checks compare against each
    /// shift's own day instead of a parameter.
    /// </summary>
    private const string DayDate = "day.date";

    /// <summary>
    /// {0} and {1} take the start and end of the absence window, either as parameter names or as a
    /// column such as day.date. Callers correlate on the pos_absent alias.
    /// </summary>
    private const string PositionAbsenceQueryPart = "SELECT position_id FROM position_absent({0}, {1}) pos_absent";

    /// <summary>
    /// Derived table mapping each published shift to the overview shifts it touches: one row for
    /// its original shift and one for its replacement shift. The replacement row is dropped when it
    /// equals the original, so each (id, linked_shift_id) pair appears at most once. Joining on
    /// linked_shift_id finds a published shift from either side.
    /// </summary>
    private const string PublishedShiftLinkQueryPart = @"(
            SELECT published_shift.id, published_shift.original_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.original_shift_id IS NOT NULL
            UNION ALL
            SELECT published_shift.id, published_shift.replacement_shift_id AS linked_shift_id
            FROM work_schedule_overview_published_shift published_shift
            WHERE published_shift.replacement_shift_id IS NOT NULL
                AND (published_shift.original_shift_id IS NULL OR published_shift.replacement_shift_id <> published_shift.original_shift_id)
        )";

    /// <summary>
    /// Builds 'last first' display names for both sides of a substitution, or null when that side's
    /// employee join found nobody. The trailing comma lets the next select columns follow directly.
    /// </summary>
    private const string SubstitutionNamesSelectPart = @"
            CASE WHEN e_substitutes.employee_id IS NOT NULL THEN CONCAT(e_substitutes.last_name, ' ', e_substitutes.first_name) ELSE NULL END as substitutes,
            CASE WHEN e_subsituted_by.employee_id IS NOT NULL THEN CONCAT(e_subsituted_by.last_name, ' ', e_subsituted_by.first_name) ELSE NULL END as substitutedBy,
        ";

    /// <summary>
    /// Each side is joined only when its linked shift differs from the current shift row. A
    /// replacement-shift row therefore gets the original holder, and an original-shift row gets the
    /// replacement holder. The chain shift, day, row, employee_position, employee resolves a shift
    /// to the person holding its row's position.
    /// </summary>
    private const string SubstitutionNamesJoinPart = @"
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
    /// Returns null both when no shift has this id and when the shift has no shift type; the result
    /// does not tell the two apart.
    /// </summary>
    public static int? GetShiftTypeIdForShift(long shiftId, ITransactionHelper t) {
      const string query = @"SELECT shift_type_id FROM work_schedule_overview_shift WHERE id = @shiftId";
      return DapperHelper.QuerySingleOrDefault<int?>(query, new { shiftId }, t);
    }

    /// <summary>
    /// Collects listing statuses from every published shift linked to this shift as original or
    /// replacement, so duplicates are possible across several published shifts. Enum.Parse throws
    /// on a stored status that is not an EmployeeListingStatus name.
    /// </summary>
    public List<EmployeeListingStatus> GetListingStatusesForPublishedShift(long shiftId, ITransactionHelper t) {
      var query = $@"SELECT listing_status.status
                FROM {PublishedShiftLinkQueryPart} pub_shift_link
                JOIN work_schedule_overview_published_shift_listing_status listing_status ON listing_status.published_shift_id = pub_shift_link.id
                WHERE pub_shift_link.linked_shift_id = @shiftId";

      return DapperHelper.Query<string>(query, new { shiftId }, t).ToList()
        .Select((status) => (EmployeeListingStatus)Enum.Parse(typeof(EmployeeListingStatus), status))
        .ToList();
    }

    /// <summary>
    /// Returns candidate replacement positions for the options' dates and shift, limited to
    /// positions the user may edit. There is one ReplacementModel per row, ordered by employee and
    /// then by position.
    /// </summary>
    public List<ReplacementModel> ListSubstitutionsForOptions(ReplacementListingOptions options, string userId, ITransactionHelper t) {
      var queryWithDynamicParams = BuildAvailableReplacementsQuery(options, userId);

      return DapperHelper.Query<ReplacementModel>(queryWithDynamicParams.Query, queryWithDynamicParams.DynamicParameters, t)
        .AsList();
    }

    /// <summary>
    /// Bundle of the fragments spliced in by BuildAvailableReplacementsQuery. String members carry
    /// no parameters. QueryWithParameters members carry parameters that must reach the final
    /// command. The Filter members are either empty or WHERE conditions starting with AND.
    /// </summary>
    struct AvailableReplacementsQueryParts {
      public string SkillPart { get; set; }
      public string DepartmentPart { get; set; }
      public string PositionsPart { get; set; }
      public QueryWithParameters WorkDayPart { get; set; }
      public QueryWithParameters PreviousWorkDayPart { get; set; }
      public QueryWithParameters NextWorkDayPart { get; set; }
      public QueryWithParameters AbsencesPart { get; set; }
      public QueryWithParameters ReservePart { get; set; }
      public QueryWithParameters AssignedShiftPart { get; set; }
      public QueryWithParameters ValidPositionPart { get; set; }
      public QueryWithParameters PublishedPositionPart { get; set; }
      public QueryWithParameters NotificationsDisabledPart { get; set; }
      public QueryWithParameters PublishedShiftPart { get; set; }
      public QueryWithParameters ApprovedPart { get; set; }
      public QueryWithParameters ShiftTypeOnDayPart { get; set; }
      public string CanSeePublishedShiftPart { get; set; }

      public string WorkingSameDayFilter { get; set; }
      public string InReserveFilter { get; set; }
      public string HasRequestedFilter { get; set; }
      public string IsNotifiedFilter { get; set; }
      public string IsApprovedFilter { get; set; }

      /// <summary>
      /// Argument order differs from property order (canSeePublishedShiftPart comes before
      /// shiftTypeOnDayPart). Many neighbouring parameters share a type, so a swapped argument
      /// still compiles.
      /// </summary>
      public AvailableReplacementsQueryParts(string skillPart, string departmentPart, string positionsPart, QueryWithParameters workDayPart, QueryWithParameters previousWorkDayPart, QueryWithParameters nextWorkDayPart, QueryWithParameters absencesPart, QueryWithParameters reservePart, QueryWithParameters assignedShiftPart, QueryWithParameters validPositionPart, QueryWithParameters publishedPositionPart, QueryWithParameters notificationsDisabledPart, QueryWithParameters publishedShiftPart, QueryWithParameters approvedPart, string canSeePublishedShiftPart, QueryWithParameters shiftTypeOnDayPart, string workingSameDayFilter, string inReserveFilter, string hasRequestedFilter, string isNotifiedFilter, string isApprovedFilter) {
        SkillPart = skillPart;
        DepartmentPart = departmentPart;
        PositionsPart = positionsPart;
        WorkDayPart = workDayPart;
        PreviousWorkDayPart = previousWorkDayPart;
        NextWorkDayPart = nextWorkDayPart;
        AbsencesPart = absencesPart;
        ReservePart = reservePart;
        AssignedShiftPart = assignedShiftPart;
        ValidPositionPart = validPositionPart;
        PublishedPositionPart = publishedPositionPart;
        NotificationsDisabledPart = notificationsDisabledPart;
        PublishedShiftPart = publishedShiftPart;
        CanSeePublishedShiftPart = canSeePublishedShiftPart;
        WorkingSameDayFilter = workingSameDayFilter;
        InReserveFilter = inReserveFilter;
        HasRequestedFilter = hasRequestedFilter;
        IsNotifiedFilter = isNotifiedFilter;
        IsApprovedFilter = isApprovedFilter;
        ApprovedPart = approvedPart;
        ShiftTypeOnDayPart = shiftTypeOnDayPart;
      }
    }

    /// <summary>
    /// The fixed parameters are added first, and the parameters of the fragments are merged at the
    /// end.
    /// </summary>
    private QueryWithParameters BuildAvailableReplacementsQuery(ReplacementListingOptions options, string userId) {
      var queryWithDynamicParams = new QueryWithParameters();
      // userId goes to position_assignments_calc as a non-Unicode string.
      queryWithDynamicParams.DynamicParameters.Add("userId", userId, DbType.AnsiString);
      // The notification range is compared by whole days, so the time parts of MinDate and MaxDate
      // are dropped here.
      queryWithDynamicParams.DynamicParameters.Add("minNotifDate", options.Filters.MinDate.Date);
      queryWithDynamicParams.DynamicParameters.Add("maxNotifDate", options.Filters.MaxDate.Date);
      // EmployeeNotifStatus is tested in this order. It is 1 when there is no settings row, and 2
      // when workday notifications are off and the position works on the filter date. It is 3 when
      // the range starts before today or ends after today plus days_for_msgs, and 0 otherwise.
      // Example: days_for_msgs = 7 and a MaxDate nine days after today gives 3.
      queryWithDynamicParams.DynamicParameters.Add("minToday", TimeProvider.CurrentTime.Today());
      queryWithDynamicParams.DynamicParameters.Add("maxToday", TimeProvider.CurrentTime.Today());

      // The NOT IN drops positions that hold a published-linked shift in the range (or the
      // requested shift itself) and positions absent in the range. Every filter fragment after it
      // starts with AND so that it chains onto this WHERE.
      var query = GetReplacementsQueryParts(options);
      // Join order matters. ApprovedPart declares ad for IsApprovedFilter, PublishedShiftPart
      // declares pub_shift for CanSeePublishedShift, WorkDayPart declares pos_working, and
      // ShiftTypeOnDayPart declares the shift row read by the working conditions. Only positions
      // returned by position_assignments_calc with read_only = 0 remain. HasRequested and
      // IsNotified are 0 without a recipient row, 1 when the flag is 1, and NULL otherwise because
      // the CASE has no ELSE.
      queryWithDynamicParams.Query = $@"
            SELECT CONCAT(employee.last_name, ' ', employee.first_name) as name, employee.employee_id, employee.external_employee_id,
                position.description, position.position_id, position.department_id, position.hourly_wage as HourlyRate,
                pos_working.m_scheme_nr as scheme_nr, pos_working_previous.m_scheme_nr as scheme_nr_previous, pos_working_next.m_scheme_nr as scheme_nr_next,
                CASE WHEN reserve.position_id IS NULL THEN 0 ELSE 1 END as IsOnReserve,
                CASE WHEN published_position.position_id IS NULL THEN 0 WHEN published_position.has_requested = 1 THEN 1 END as HasRequested,
                CASE WHEN published_position.position_id IS NULL THEN 0 WHEN published_position.is_notified = 1 THEN 1 END as IsNotified,
                {query.CanSeePublishedShiftPart}
                CASE WHEN notif.employee_id IS NULL THEN 1
                     WHEN (notif.send_workday_notifs = 0 OR notif.send_workday_notifs IS NULL) AND pos_working.position_id IS NOT NULL THEN 2
                     WHEN @minNotifDate < @minToday OR @maxNotifDate > DATEADD(day, notif.days_for_msgs, @maxToday) THEN 3
                     ELSE 0
                END as EmployeeNotifStatus
            FROM employee
            JOIN employee_position position ON position.employee_id = employee.employee_id
            JOIN position_assignments_calc(@userId) pac ON pac.position_id = position.position_id AND pac.read_only = 0
            {query.ApprovedPart.Query}
            {query.PublishedShiftPart.Query}
            {query.SkillPart}
            {query.WorkDayPart.Query}
            {query.PreviousWorkDayPart.Query}
            {query.NextWorkDayPart.Query}
            {query.ReservePart.Query}
            {query.PublishedPositionPart.Query}
            {query.NotificationsDisabledPart.Query}
            {query.ShiftTypeOnDayPart.Query}
            WHERE position.position_id NOT IN (
                {query.AssignedShiftPart.Query}
                UNION
                {query.AbsencesPart.Query}
            )
            {query.IsApprovedFilter}
            {query.InReserveFilter}
            {query.HasRequestedFilter}
            {query.IsNotifiedFilter}
            {query.WorkingSameDayFilter}
            {query.DepartmentPart}
            {query.PositionsPart}
            {query.ValidPositionPart.Query}
            ORDER BY employee.employee_id, position.position_id";

      // All twelve QueryWithParameters parts are passed here. Their parameter names are all
      // distinct, which is required because they share one command.
      AddDynamicParameters(queryWithDynamicParams, query.WorkDayPart, query.PreviousWorkDayPart, query.NextWorkDayPart, query.ReservePart, query.AssignedShiftPart, query.AbsencesPart, query.ValidPositionPart, query.PublishedPositionPart, query.NotificationsDisabledPart, query.PublishedShiftPart, query.ApprovedPart, query.ShiftTypeOnDayPart);
      return queryWithDynamicParams;
    }

    /// <summary>
    /// Gathers every fragment for one options object. The three workday joins use suffixes 0, 1 and
    /// 2 so their parameters do not clash; the previous and next days feed scheme_nr_previous and
    /// scheme_nr_next. Assigned shifts, absences and approvals use MinDate..MaxDate, while
    /// workdays, the reserve day, the shift type and validity use the single Filters.Date.
    /// </summary>
    private static AvailableReplacementsQueryParts GetReplacementsQueryParts(ReplacementListingOptions options) {
      var skillPart = GetSkillFilterQueryPart(options);
      var departmentPart = GetDepartmentFilterQueryPart(options);
      var positionPart = GetPositionFilterQueryPart(options, "position.position_id");
      var workDayPart = GetPositionWorkDayPart(options.Filters.Date, "pos_working", 0);
      var previousWorkDayPart = GetPositionWorkDayPart(options.Filters.Date.AddDays(-1), "pos_working_previous", 1);
      var nextWorkDayPart = GetPositionWorkDayPart(options.Filters.Date.AddDays(1), "pos_working_next", 2);
      var absencesPart = GetPositionAbsencesPart(options);
      var reservePart = GetPositionReservePart(options);
      var approvedPart = GetApprovedPart(options);
      var assignedShiftPart = GetOverviewShiftPositionsInInterval(options);
      var validPositionPart = GetValidPositionsInInterval(options.Filters.Date, options.Filters.Date);
      var publishedPositionPart = GetPublishedPositions(options);
      var notificationsDisabledPart = GetNotificationsDisabledPart();
      var publishedShiftPart = GetPublishedShift(options);
      var shiftTypeOnDayPart = GetQueryPartForShiftTypeOnDay(options.Filters);
      string canSeePublishedShiftPart = GetCanSeePublishedShiftPart();

      string workingSameDayFilter = GetWorkingSameDayFilter(options.Filters);
      string inReserveFilter = options.Filters.OnlyInReserve ? $"AND reserve.position_id IS NOT NULL" : "";
      // The requested and notified filters read published_position, which only matches when
      // ShiftId is set. Without a ShiftId, turning either filter on yields no rows.
      string hasRequestedFilter = options.Filters.OnlyShowRequestedEmployees ? $"AND published_position.has_requested = 1" : "";
      string isNotifiedFilter = options.Filters.OnlyShowNotifiedEmployees ? $"AND published_position.is_notified = 1" : "";
      // When approved employees are hidden, GetApprovedPart joins ad, and this filter keeps only
      // positions with no approved date in the range. When they are shown, neither the join nor
      // the filter is emitted, so ad is never referenced unjoined.
      string isApprovedFilter = options.Filters.ShowApprovedEmployees ? "" : "AND ad.ansatt_nr IS NULL";

      return new AvailableReplacementsQueryParts(skillPart, departmentPart, positionPart, workDayPart, previousWorkDayPart, nextWorkDayPart, absencesPart, reservePart, assignedShiftPart, validPositionPart, publishedPositionPart, notificationsDisabledPart, publishedShiftPart, approvedPart, canSeePublishedShiftPart, shiftTypeOnDayPart, workingSameDayFilter, inReserveFilter, hasRequestedFilter, isNotifiedFilter, isApprovedFilter);
    }

    /// <summary>
    /// Joins the position's overview row, day and shift for exactly Filters.Date, since both bounds
    /// share one value. This supplies shift_type_id to the working conditions; a position with no
    /// shift that day gets null columns.
    /// </summary>
    private static QueryWithParameters GetQueryPartForShiftTypeOnDay(ReplacementFilters filters) {
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter("@dateForShiftType", filters.Date)
      };

      var query = $@"
                LEFT JOIN work_schedule_overview_row row ON row.position_id = position.position_id
                LEFT JOIN work_schedule_overview_day day ON day.overview_row_id = row.id AND day.date >= @dateForShiftType AND day.date <= @dateForShiftType
                LEFT JOIN work_schedule_overview_shift shift ON shift.overview_day_id = day.id";

      return new QueryWithParameters(query, parameterList);
    }

    /// <summary>
    /// Working positions are hidden unless a flag allows their kind. Example: with only
    /// ShowEmployeesWorkingSameDayViaScheme set, the result is 'AND ((scheme condition) OR
    /// pos_working.position_id IS NULL)'; with neither flag set, it is 'AND pos_working.position_id
    /// IS NULL'.
    /// </summary>
    private static string GetWorkingSameDayFilter(ReplacementFilters filters) {
      string whereCondition = null;

      if ((filters.ShowEmployeesWorkingSameDayViaScheme && filters.ShowEmployeesWorkingSameDayViaShiftType)) {
        // Show both working and not working
        return "";
      }

      // Positions with no scheme workday on the date always pass.
      var filterOutNotWorking = "pos_working.position_id IS NULL";

      if (filters.ShowEmployeesWorkingSameDayViaScheme) {
        whereCondition = PositionWorkingViaSchemeCondition;
      }

      // The case where both flags are true has already returned, so at most one of these two
      // assignments runs.
      if (filters.ShowEmployeesWorkingSameDayViaShiftType) {
        whereCondition = PositionWorkingViaShiftTypeCondition;
      }

      if (whereCondition != null) {
        return "AND (" + whereCondition + " OR " + filterOutNotWorking + ")";
      }

      return "AND " + filterOutNotWorking;
    }

    /// <summary>
    /// Joins the employee's settings row for SMS on published shifts; when there is no such row,
    /// EmployeeNotifStatus is 1.
    /// </summary>
    private static QueryWithParameters GetNotificationsDisabledPart() {
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter("notificationType", EmployeeNotificationTypes.SMSOnPublishedShift)
      };
      return new QueryWithParameters("LEFT JOIN employee_notif notif on position.employee_id = notif.employee_id AND notification_type = @notificationType", parameterList);
    }

    /// <summary>
    /// With ShowApprovedEmployees set, the join is left out entirely, which matches the empty
    /// IsApprovedFilter.
    /// </summary>
    public static QueryWithParameters GetApprovedPart(ReplacementListingOptions options) {
      if (options.Filters.ShowApprovedEmployees) {
        return new QueryWithParameters();
      }
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter("@minDateApproved", options.Filters.MinDate),
        DataHelper.GetParameter("@maxDateApproved", options.Filters.MaxDate)
      };

      // Matches the position's dates within MinDate..MaxDate that have ansatt_dato_godkjent above
      // zero, with position_id as the key into ansatt_nr.
      return new QueryWithParameters(
        $@"LEFT JOIN ansatt_dato ad ON ad.ansatt_nr = position.position_id AND ad.dato BETWEEN @minDateApproved AND @maxDateApproved
                AND ad.ansatt_dato_godkjent > 0",
        parameterList);
    }

    /// <summary>
    /// Joins reserve rows that cover the request. A row without from_date or to_date must have its
    /// reserve_date on Filters.Date. A timed row must start at or before MinDate and end at or
    /// after the upper bound. The two ends are checked independently, so a row with only one of the
    /// two dates mixes both rules.
    /// </summary>
    public static QueryWithParameters GetPositionReservePart(ReplacementListingOptions options) {
      // A range whose MinDate equals MaxDate widens to EndOfDay of that date. Example: MinDate =
      // MaxDate = 08:00 means a timed reserve must run until the end of that day, not just past
      // 08:00.
      var maxDateReserved = options.Filters.MinDate == options.Filters.MaxDate
        ? options.Filters.MaxDate.EndOfDay()
        : options.Filters.MaxDate;
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter("@minDateReserved", options.Filters.Date),
        DataHelper.GetParameter("@maxDateReserved", options.Filters.Date),
        DataHelper.GetParameter("@minDateTimeReserved", options.Filters.MinDate),
        DataHelper.GetParameter("@maxDateTimeReserved", maxDateReserved),
      };

      return new QueryWithParameters(
        $@"LEFT JOIN shift_reserve_date reserve ON reserve.position_id = position.position_id
                AND (
                (reserve.from_date IS NULL AND reserve.reserve_date >= @minDateReserved
                OR reserve.from_date IS NOT NULL AND reserve.from_date <= @minDateTimeReserved)
                AND
                (reserve.to_date IS NULL AND reserve.reserve_date <= @maxDateReserved
                OR reserve.to_date IS NOT NULL AND reserve.to_date >= @maxDateTimeReserved)
                )",
        parameterList);
    }

    /// <summary>
    /// i becomes a parameter suffix and must differ on each call within one statement. alias names
    /// the join for the select list and the filters.
    /// </summary>
    public static QueryWithParameters GetPositionWorkDayPart(DateTime date, string alias, int i) {
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter($@"@minDateWorking{i}", date),
        DataHelper.GetParameter($@"@maxDateWorking{i}", date)
      };

      var queryPart = $@"LEFT JOIN vw_position_work_date_scheme {alias} ON {alias}.position_id = position.position_id AND {alias}.date BETWEEN @minDateWorking{i} AND @maxDateWorking{i}";

      return new QueryWithParameters(queryPart, parameterList);
    }

    /// <summary>
    /// Feeds the NOT IN of the candidate query, so positions absent anywhere in MinDate..MaxDate
    /// are dropped.
    /// </summary>
    public static QueryWithParameters GetPositionAbsencesPart(ReplacementListingOptions options) {
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter("@minDateAbsences", options.Filters.MinDate),
        DataHelper.GetParameter("@maxDateAbsences", options.Filters.MaxDate)
      };

      return new QueryWithParameters(string.Format(PositionAbsenceQueryPart, "@minDateAbsences", "@maxDateAbsences"), parameterList);
    }

    public static string GetPositionFilterQueryPart(ReplacementListingOptions options, string tableColumnName) {
      // An empty list means no restriction and yields no SQL.
      if (options.Filters.PositionIds.Count == 0) {
        return "";
      }

      var positionInClause = SQLHelper.ExpandInClause(tableColumnName + " IN ({0})", options.Filters.PositionIds);
      return $"AND ({positionInClause})";
    }

    public static string GetDepartmentFilterQueryPart(ReplacementListingOptions options) {
      if (options.Filters.DepartmentIds.Count == 0) {
        return "";
      }

      var positionInClause = SQLHelper.ExpandInClause("position.department_id IN ({0})", options.Filters.DepartmentIds);
      return $"AND ({positionInClause})";
    }

    /// <summary>
    /// Keeps employees who hold every requested skill: rows are limited to the requested ids, and
    /// the distinct count must equal Skills.Count. Example: with Skills {3, 5}, an employee holding
    /// 3 and 5 counts 2 and passes, while one holding only 3 counts 1 and is dropped. Duplicate ids
    /// in Skills raise the required count above what any employee can reach.
    /// </summary>
    public static string GetSkillFilterQueryPart(ReplacementListingOptions options) {
      if (options.Filters.Skills.Count == 0) {
        return "";
      }

      var skillsInClause = SQLHelper.ExpandInClause("skill_id IN ({0})", options.Filters.Skills);
      var subquery =
        $@"JOIN (SELECT employee_id FROM skill_employee_assignment WHERE ({skillsInClause})
                GROUP BY employee_id HAVING COUNT(DISTINCT skill_id) = {options.Filters.Skills.Count} ) AS skill_matched ON employee.employee_id = skill_matched.employee_id";
      return subquery;
    }

    /// <summary>
    /// A position is valid when it is not deleted, is not the excluded id, and is set up under a
    /// staffing configuration. It must also be employed over the whole interval: started by minDate
    /// and not ended before maxDate.
    /// </summary>
    public static QueryWithParameters GetValidPositionsInInterval(DateTime minDate, DateTime maxDate) {
      var positionsQuery = string.Format(ValidPositionsQueryPart, "@minDatePosition", "@maxDatePosition");
      var parameterList = new List<IDataParameter>
      {
        DataHelper.GetParameter("@minDatePosition", minDate),
        DataHelper.GetParameter("@maxDatePosition", maxDate),
        DataHelper.GetParameter("@invalidPositionId", -999999L)
      };

      return new QueryWithParameters(positionsQuery, parameterList);
    }

    /// <summary>
    /// Lists the positions holding any shift in the day range that is the original or replacement
    /// of a published shift. When ShiftId is set, the holder of that shift is added too, so it is
    /// not offered as its own replacement. row.position_id IS NOT NULL keeps nulls out of the NOT
    /// IN list.
    /// </summary>
    public static QueryWithParameters GetOverviewShiftPositionsInInterval(ReplacementListingOptions options) {
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter("@minDateOverviewDay", options.Filters.MinDate.Date),
        DataHelper.GetParameter("@maxDateOverviewDay", options.Filters.MaxDate.Date),
      };

      var shiftDateFilter = "";
      if (options.ShiftId.HasValue) {
        shiftDateFilter = "OR shift.id = @shiftId3";
        parameterList.Add(DataHelper.GetParameter("@shiftId3", options.ShiftId.Value));
      }
      return new QueryWithParameters($@"
            SELECT row.position_id FROM work_schedule_overview_row row
                JOIN work_schedule_overview_day day ON day.overview_row_id = row.id AND day.date >= @minDateOverviewDay AND day.date <= @maxDateOverviewDay
                JOIN work_schedule_overview_shift shift ON shift.overview_day_id = day.id
                LEFT JOIN {PublishedShiftLinkQueryPart} pub_shift_link_2 ON pub_shift_link_2.linked_shift_id = shift.id
            WHERE row.position_id IS NOT NULL AND (pub_shift_link_2.id IS NOT NULL {shiftDateFilter})", parameterList);
    }

    /// <summary>
    /// Joins the position's recipient row on the published shift linked to ShiftId. The subquery
    /// returns at most one id because it is tied to the recipient's own published_shift_id and each
    /// (id, linked_shift_id) pair is unique. Without ShiftId the CASE yields NULL, so the equality
    /// never holds and published_position stays null.
    /// </summary>
    private static QueryWithParameters GetPublishedPositions(ReplacementListingOptions options) {
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter("@publishedPositionShiftId", options.ShiftId),
      };

      return new QueryWithParameters($@"
                LEFT JOIN work_schedule_overview_published_shift_recipient published_position ON position.position_id = published_position.position_id
                    AND published_position.published_shift_id = (
                        CASE WHEN @publishedPositionShiftId IS NOT NULL
                        THEN (
                            SELECT pub_shift_link.id
                            FROM {PublishedShiftLinkQueryPart} pub_shift_link
                            WHERE published_position.published_shift_id = pub_shift_link.id
                                AND pub_shift_link.linked_shift_id = @publishedPositionShiftId
                        )
                        ELSE NULL END)
            ", parameterList);
    }

    /// <summary>
    /// Declares pub_shift, the published shift linked to ShiftId, for CanSeePublishedShift; its
    /// columns are null when there is no match. The join is not tied to the position, so the same
    /// published shift is joined to every candidate row.
    /// </summary>
    private static QueryWithParameters GetPublishedShift(ReplacementListingOptions options) {
      var parameterList = new List<IDataParameter> {
        DataHelper.GetParameter("@shiftId", options.ShiftId),
      };

      return new QueryWithParameters($@"
                LEFT JOIN {PublishedShiftLinkQueryPart} pub_shift_link ON pub_shift_link.linked_shift_id = @shiftId
                LEFT JOIN work_schedule_overview_published_shift pub_shift ON pub_shift.id = pub_shift_link.id", parameterList);
    }

    /// <summary>
    /// CanSeePublishedShift is 1 for a recipient. It is also 1 when the shift is published to all
    /// and the position passes every restriction: the department is unrestricted or matching, the
    /// listing status admits the position's kind of work (a non-working position always fits), and
    /// every required skill is held. With no listing status rows, only non-working positions pass.
    /// </summary>
    private static string GetCanSeePublishedShiftPart() {
      // Skills are matched by joining skill_employee_assignment only for the required skills the
      // employee holds, so the two distinct counts are equal only when all are held. Example: with
      // required {4, 9} and an employee holding 4, the counts are 2 and 1 and the check fails;
      // with no required skills, 0 equals 0 and it passes. Enum values are inlined as their names.
      string queryCanSeeShiftIfWorking = $@"
                    pub_shift.is_published_to_all = 1
                    AND EXISTS (
                        SELECT published_shift.id FROM work_schedule_overview_published_shift published_shift
                        LEFT JOIN work_schedule_overview_published_shift_department published_shift_department ON published_shift_department.published_shift_id = published_shift.id
                        LEFT JOIN work_schedule_overview_published_shift_skill published_shift_skill ON published_shift_skill.published_shift_id = published_shift.id
                        LEFT JOIN work_schedule_overview_published_shift_listing_status published_shift_listing_status ON published_shift_listing_status.published_shift_id = published_shift.id
                        LEFT JOIN skill_employee_assignment skill_employee_assignment ON skill_employee_assignment.skill_id = published_shift_skill.skill_id
                                                                                        AND skill_employee_assignment.employee_id = employee.employee_id
                        WHERE (published_shift_department.department_id IS NULL OR position.department_id = published_shift_department.department_id)
                        AND (
                            (published_shift_listing_status.status = '{EmployeeListingStatus.WorkingSameDayViaScheme}' AND {PositionWorkingViaSchemeCondition})
                            OR (published_shift_listing_status.status = '{EmployeeListingStatus.WorkingSameDayViaShiftType}' AND {PositionWorkingViaShiftTypeCondition})
                            OR pos_working.position_id IS NULL
                        )
                        AND published_shift.id = pub_shift.id
                        GROUP BY published_shift.id HAVING COUNT(DISTINCT published_shift_skill.skill_id) = COUNT(DISTINCT skill_employee_assignment.skill_id)
                    )
            ";

      // The trailing comma lets EmployeeNotifStatus follow in the select list.
      return $@"
                CASE WHEN published_position.position_id IS NOT NULL OR (
                    {queryCanSeeShiftIfWorking}
                ) THEN 1 ELSE 0 END as CanSeePublishedShift,
            ";
    }

    /// <summary>
    /// Finds published replacement shifts in fromDate..toDate that are not yet Assigned and that
    /// this position may take, judged on each shift's own day. A shift passing the filters is
    /// offered if the position is a recipient or the shift is published to all, or else if the
    /// position is on reserve. Rows multiply across tasks, departments, skills and statuses and are
    /// folded back into one object per shift.
    /// </summary>
    public List<WorkScheduleShift> ListAvailableShiftsForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper t) {
      // Leaves out days on which this position already holds an assigned replacement shift. The
      // position comes from the outer query, so this holds whether or not it is a direct recipient.
      var availableShiftFilter = @"
                NOT EXISTS (
                    SELECT *
                    FROM work_schedule_overview_row other_row
                    JOIN work_schedule_overview_day other_day ON other_day.overview_row_id = other_row.id
                    JOIN work_schedule_overview_shift other_shift ON other_shift.overview_day_id = other_day.id
                    JOIN work_schedule_overview_published_shift other_published_shift ON other_shift.id = other_published_shift.replacement_shift_id AND other_published_shift.status = 'Assigned'
                    WHERE other_day.date = day.date AND other_row.position_id = position.position_id
                )
            ";

      // Both ends are correlated on day.date, so absence is judged for each shift's day.
      var absenceFilter = $@"
                AND NOT EXISTS ({string.Format(PositionAbsenceQueryPart, DayDate, DayDate)}
                WHERE pos_absent.position_id = position.position_id)
            ";

      // Checked per joined skill row: a row whose skill the employee lacks is dropped, rows for
      // held skills stay, and shifts with no skill rows pass.
      var skillFilter = @"
                AND (
                    published_shift_skill.skill_id IS NULL
                    OR published_shift_skill.skill_id IN (
                        SELECT skill_id
                        FROM skill_employee_assignment emp_skills
                        WHERE emp_skills.employee_id = position.employee_id
                    )
                )
            ";

      // A shift without department rows is open to every department; otherwise the position's
      // department must be listed.
      var departmentFilter = @"
                AND (
                    NOT EXISTS (
                        SELECT department_id
                        FROM work_schedule_overview_published_shift_department
                        WHERE published_shift_id = published_shift.id
                    ) OR (
                        position.department_id IN (
                            SELECT department_id
                            FROM work_schedule_overview_published_shift_department
                            WHERE published_shift_id = published_shift.id
                        )
                    )
                )
            ";
      // Validity is checked against each shift's day.date rather than a fixed interval.
      var validPositionPart = GetIsPositionValidPart();

      DateTime minDateForPositionToBeOnReserve = fromDate;
      // The upper bound is EndOfDay of the day after toDate. Example: with fromDate Monday and
      // toDate Wednesday, a reserve window qualifies if it starts on or after Monday's fromDate
      // and ends by the end of Thursday.
      DateTime maxDateForPositionToBeOnReserve = toDate.AddDays(1).EndOfDay();

      // Qualifies a reserve on the shift's exact day, or a timed reserve window lying entirely
      // within the bounds above. Unlike GetPositionReservePart, the window must fit inside the
      // range rather than cover it.
      var reservedPositionsCondition = $@"
                EXISTS (
                    SELECT 1
                    FROM shift_reserve_date reserve
                    WHERE reserve.position_id = position.position_id
                        AND
                            (reserve.reserve_date = day.date
                            OR reserve.from_date IS NOT NULL AND reserve.from_date >= @minDateForReserve
                            AND reserve.to_date IS NOT NULL AND reserve.to_date <= @maxDateForReserve)

                )
            ";

      // Starts with AND so it can follow the 1 = 1 placeholder in the query.
      var openForOtherEmployees = "AND (recipient.position_id IS NOT NULL OR published_shift.is_published_to_all = 1)";
      // Column order defines the multi-mapping split: shift, then published shift (including
      // day.date and both substitution names), recipient, department_id, skill_id, listing status
      // and task. Reordering or inserting columns moves values into the wrong object.
      var queryWithDynamicParams = new QueryWithParameters {
        Query = $@"
                    SELECT
                    shift.id, shift.shift_type_id, shift.overview_day_id as DayId,
                    published_shift.id, published_shift.original_shift_id, published_shift.replacement_shift_id, published_shift.status, published_shift.is_published_to_all, day.date,
                    {SubstitutionNamesSelectPart}
                    recipient.id, recipient.position_id, recipient.published_shift_id, recipient.created_date, recipient.is_notified, recipient.has_requested,
                    published_shift_department.department_id, published_shift_skill.skill_id, published_shift_listing_status.status,
                    task.id, task.overview_shift_id as ShiftId, task.shift_type_id, task.start_time, task.end_time, task.notes
                FROM work_schedule_overview_shift shift
                JOIN employee_position position ON position.position_id = @positionId
                JOIN work_schedule_overview_day day ON day.id = shift.overview_day_id
                JOIN work_schedule_overview_published_shift published_shift ON shift.id = published_shift.replacement_shift_id AND published_shift.status != 'Assigned'
                LEFT JOIN work_schedule_overview_task task ON shift.id = task.overview_shift_id
                LEFT JOIN work_schedule_overview_published_shift_recipient recipient ON recipient.published_shift_id = published_shift.id AND recipient.position_id = position.position_id
                LEFT JOIN work_schedule_overview_published_shift_department published_shift_department ON published_shift_department.published_shift_id = published_shift.id
                LEFT JOIN work_schedule_overview_published_shift_skill published_shift_skill ON published_shift_skill.published_shift_id = published_shift.id
                LEFT JOIN work_schedule_overview_published_shift_listing_status published_shift_listing_status ON published_shift_listing_status.published_shift_id = published_shift.id
                {SubstitutionNamesJoinPart}
                WHERE day.date BETWEEN @shiftFromDate AND @shiftToDate

                AND (
                    {availableShiftFilter}
                    {absenceFilter}
                    {skillFilter}
                    {departmentFilter}
                    {validPositionPart.Query}
                    AND (
                        (1 = 1 {openForOtherEmployees})
                        OR {reservedPositionsCondition}
                    )
                )
            "
      };
      // This part carries only parameters, hence the empty query text; validPositionPart adds
      // @invalidPositionId.
      AddDynamicParameters(
        queryWithDynamicParams,
        new QueryWithParameters("", new List<IDataParameter> {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("shiftFromDate", fromDate),
                    DataHelper.GetParameter("shiftToDate", toDate),
                    DataHelper.GetParameter("minDateForReserve", minDateForPositionToBeOnReserve),
                    DataHelper.GetParameter("maxDateForReserve", maxDateForPositionToBeOnReserve),
        }), validPositionPart);
      // These per-call maps keep a single object per shift, published shift and task while rows
      // repeat; the mapping callback fills them.
      var shiftMap = new Dictionary<long, WorkScheduleShift>();
      var publishedShiftMap = new Dictionary<string, WorkScheduleOverviewPublishedShift>();
      var taskMap = new Dictionary<long, WorkScheduleTask>();
      // The seven types are listed in select order and paired with the seven split column names
      // passed to Query.
      var mappingTypes = new Type[] { typeof(WorkScheduleShift), typeof(WorkScheduleOverviewPublishedShift), typeof(WorkScheduleOverviewPublishedShiftRecipient), typeof(int), typeof(int), typeof(string), typeof(WorkScheduleTask) };

      // The list Query returns is discarded; the merged shifts are read from shiftMap. The
      // buffered argument is true.
      t.Connection.Query<WorkScheduleShift>(queryWithDynamicParams.Query
        , mappingTypes
        , readObjs => MapPublishedShiftDataToShift(readObjs, mappingTypes, shiftMap, publishedShiftMap, taskMap)
        , queryWithDynamicParams.DynamicParameters
        , t.Transaction
        , true
        , "id, id, id, department_id, skill_id, status, id")
        .AsList();

      // Returns one entry per distinct shift id, or an empty list when nothing matches.
      return shiftMap.Values.ToList();
    }

    /// <summary>
    /// Applies the same rules as GetValidPositionsInInterval, but against day.date for both bounds,
    /// so only the excluded-id parameter is needed.
    /// </summary>
    private static QueryWithParameters GetIsPositionValidPart() {
      var validPositionQuery = string.Format(ValidPositionsQueryPart, DayDate, DayDate);
      var parameterList = new List<IDataParameter>
      {
        DataHelper.GetParameter("@invalidPositionId", -999999L)
      };

      var positionsQuery = validPositionQuery;
      return new QueryWithParameters(positionsQuery, parameterList);
    }

    /// <summary>
    /// The first row seen for a shift id becomes the cached instance. Every later row with that id
    /// adds its published shift and task data to that same instance, which is also what the
    /// callback returns.
    /// </summary>
    private WorkScheduleShift MapPublishedShiftDataToShift(object[] readObjs, Type[] mappingTypes, Dictionary<long, WorkScheduleShift> shiftMap, Dictionary<string, WorkScheduleOverviewPublishedShift> publishedShiftMap, Dictionary<long, WorkScheduleTask> taskMap) {
      var shift = (WorkScheduleShift)readObjs[0];
      if (!shiftMap.ContainsKey(shift.Id)) {
        shiftMap.Add(shift.Id, shift);
      }

      var cachedShift = shiftMap[shift.Id];
      AddPublishedShiftInfo(readObjs, mappingTypes, cachedShift, publishedShiftMap);
      AddTaskInfo(readObjs, mappingTypes, cachedShift, taskMap);
      return cachedShift;
    }

    /// <summary>
    /// Begins with AND so it can be appended to an existing WHERE. {0} is the latest allowed start
    /// date and {1} the earliest allowed end date. A new string is returned on each access.
    /// </summary>
    private static string ValidPositionsQueryPart => @"
            AND position.deleted = 0 AND position.position_id <> @invalidPositionId
            AND position.setup_id IN (SELECT OppsettId FROM ApplikasjonOppsett WHERE IsStaffing = 1)
            AND (position.position_start_date <= {0} AND (position.position_end_date IS NULL OR position.position_end_date >= {1}))
        ";
  }
}
