/*
 * Reads and writes planned absences in planlagt_fravaer and their approval history in
 * planned_absence_approval_status_change, and some reads also merge rows from ansatt_avvik. Most
 * list methods only set filters and call ListPlannedAbsences, which builds SQL through
 * ConstructAbsencePlanQuery and ConstructCommonConditions and maps the rows into a
 * FravaersPlanListe keyed from 1. The other reads write their own SQL, some with two string.Format
 * passes in which doubled braces survive the first pass as placeholders for the second. Writes
 * find a planned absence either by its four-column key (position, absence code, start date, start
 * time) or by UnikId, which the history table stores as planned_absence_id. The data methods pass
 * the caller's ITransactionHelper on to the query helpers, so callers can group several changes in
 * one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Both fields hold helper objects that are created once and reused by every call. The history
    /// reads and deletes, InsertPlannedAbsenceApprovalHistory and GetAllowedAbsenceApprovalStatuses
    /// are static and need no instance.
    /// </summary>
    [Log]
    public class FravaersPlanSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Fills the {name} placeholders in the SQL templates of ConstructAbsencePlanQuery and
        /// GetAbsencePlansForPositionsInPeriod from a dictionary that maps each name to its text.
        /// </summary>
        private readonly FormatterWithNamedParameters _formatter = new FormatterWithNamedParameters();
        /// <summary>
        /// Supplies AbsencePlanSelectColumns, the column list that maps planlagt_fravaer onto
        /// FravaersPlanCargo, so the queries that use it all select the same shape.
        /// </summary>
        private readonly AbsenceSqlHelper _absenceSqlHelper = new AbsenceSqlHelper();

        /// <summary>
        /// Returns the not-declined planned absences for these positions and codes that overlap the
        /// interval. Passing true makes GetAllowedAbsenceApprovalStatuses return NotApproved and
        /// Approved, and ConstructCommonConditions turns the interval into an overlap test.
        /// </summary>
        public FravaersPlanListe ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(List<long> positionIdList, List<int> absenceCodes, DateTimeInterval dateInterval, ITransactionHelper transaction)
        {
            return ListPlannedAbsences(positionIdList, absenceCodes, dateInterval, allowedStatuses: GetAllowedAbsenceApprovalStatuses(true), transaction: transaction);
        }

        /// <summary>
        /// Merges planned absences and ansatt_avvik rows for the given positions and codes into one
        /// simple list. A planned row must overlap [Start, End] and must not be declined. An
        /// ansatt_avvik row must start on or before End, and must end on or after Start or have no
        /// end. Both branches clamp FromDate to today: an absence that began three days ago is
        /// reported as starting today, while a future absence keeps its own start.
        /// </summary>
        public List<AbsenceCodeCargoSimpel> ListFutureValidPlannedAbsenceAndSickLeaveAbsenceForEmployee(List<long> positionsIdList, List<int> absenceCodes, DateTimeInterval dates, ITransactionHelper transaction)
        {
            var returnList = new List<AbsenceCodeCargoSimpel>();

            // An empty position list or an empty code list returns an empty list without a query.
            // A null position list passes this check, because null == 0 is false, and then gets no
            // employee filter below, so every employee is searched.
            if (positionsIdList?.Count == 0 || absenceCodes.Count == 0) return returnList;

            string whereString = "";

            if (!positionsIdList.IsNullOrEmpty())
            {
                // This one employee filter is shared by both UNION branches through placeholder
                // {0} of the second format pass.
                var inStatement = SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionsIdList, 1000);
                whereString = " AND (" + inStatement + ")";
            }

            // The code filter is built twice because the planned branch compares
            // fravaerskode.fravaerskode_nr and the ansatt_avvik branch compares avviks_nr.
            string absenceCodesWhereString1 = SQLHelper.ExpandInClause("fravaerskode.fravaerskode_nr IN({0})", absenceCodes);
            string absenceCodesWhereString2 = SQLHelper.ExpandInClause("avviks_nr IN({0})", absenceCodes);

            // In the inner pass, {0}-{8} receive the parameter names and the Declined status
            // number, and the doubled braces become {0}, {1} and {2}. The outer pass fills those
            // with the employee filter and the two code filters. Each use of today, Start and End
            // has its own parameter name, and the object below supplies the same value under every
            // name. In the ansatt_avvik branch a row counts as all-day only when avvik_verdi is
            // 100. UNION also drops rows that come out identical.
            string sql = string.Format(string.Format(@"SELECT ansatt_nr AS EmployeeNr,fravaerskode.fravaerskode_nr AS AbsenceCodeNr,fravaerskode_navn AS AbsenceCodeName,
                                    CASE WHEN planlagt_fravaer_fra_dato > {0}
                                    THEN planlagt_fravaer_fra_dato ELSE {1}
                                    END AS FromDate,planlagt_fravaer_til_dato AS ToDate, is_all_day_absence AS IsAllDayAbsence
                                FROM planlagt_fravaer,fravaerskode
                                WHERE planlagt_fravaer.fravaerskode_nr=fravaerskode.fravaerskode_nr {{0}} AND {{1}} AND planlagt_fravaer.planlagt_frav_r_godkjent <> {2}
                                AND planlagt_fravaer_til_dato>={3} AND planlagt_fravaer_fra_dato<={4}
                                UNION SELECT ansatt_nr AS EmployeeNr,avviks_nr AS AbsenceCodeNr,fravaerskode_navn AS AbsenceCodeName,
                                    CASE WHEN avvik_fradato > {5}
                                    THEN avvik_fradato ELSE {6} END AS FromDate, avvik_tildato AS ToDate,
                                    CASE WHEN avvik_verdi = 100 THEN 1 ELSE 0 END AS IsAllDayAbsence
                                FROM ansatt_avvik,fravaerskode
                                WHERE avviks_nr=fravaerskode.fravaerskode_nr {{0}} AND {{2}} AND avvik_fradato<={7}
                                AND (avvik_tildato>={8} OR avvik_tildato IS NULL)",
                        DataHelper.GetParameterName("Today"),
                        DataHelper.GetParameterName("Today1"),
                        (int)AbsenceApprovalStatus.Declined,
                        DataHelper.GetParameterName("Start"),
                        DataHelper.GetParameterName("End"),
                        DataHelper.GetParameterName("Today2"),
                        DataHelper.GetParameterName("Today3"),
                        DataHelper.GetParameterName("End1"),
                        DataHelper.GetParameterName("Start1")), whereString, absenceCodesWhereString1, absenceCodesWhereString2);
            try
            {
                // Read once, so that every Today parameter in the query carries the same date.
                var now = TimeProvider.CurrentTime.Today();
                var parameterList = new { Today = now, Today1 = now, Start = dates.Start, End = dates.End, Today2 = now, Today3 = now, End1 = dates.End, Start1 = dates.Start };
                return DapperHelper.Query<AbsenceCodeCargoSimpel>(sql, parameterList, transaction).AsList();
            }
            catch (DbException dbException)
            {
                // A database error is rethrown as CouldNotFetchDataException, with the original as
                // inner exception and a resource id for the user message. Other exceptions pass
                // through unchanged.
                var exception = new CouldNotFetchDataException("Could not fetch absence plan for employee. Error message: " + dbException.Message, dbException)
                {
                    ResourceName = MessageResourceId.WinTidFM_Generell_KlarteIkkeViseData
                };
                throw exception;
            }
        }

        /// <summary>
        /// Returns absences that start on or after date and whose status equals the one given.
        /// Declined absences are returned only when Declined is the status asked for.
        /// </summary>
        public FravaersPlanListe ListPlannedAbsencesByApprovalStatus(List<long> positionIds, DateTime date, AbsenceApprovalStatus approvalStatus, ITransactionHelper transaction)
        {
            return ListPlannedAbsencesFromDate(positionIds, date, new List<AbsenceApprovalStatus> { approvalStatus }, transaction);
        }

        /// <summary>
        /// When shouldExcludeDeclined is false the status list is empty, and
        /// ConstructCommonConditions treats an empty list as no status filter, so every status is
        /// returned.
        /// </summary>
        public FravaersPlanListe ListPlannedAbsencesOrderedByStartDate(List<long> positionIds, ITransactionHelper transaction, bool shouldExcludeDeclined)
        {
            return ListPlannedAbsences(positionIds, order: "planlagt_fravaer_fra_dato", allowedStatuses: GetAllowedAbsenceApprovalStatuses(shouldExcludeDeclined), transaction: transaction);
        }

        /// <summary>
        /// Passes no status list, so declined absences with this code are returned too, sorted by
        /// start date.
        /// </summary>
        public FravaersPlanListe ListPlannedAbsencesWithAbsenceCodeOrderedByStartDate(List<long> positionIds, int fravaerskodeNr, ITransactionHelper transaction)
        {
            return ListPlannedAbsences(positionIds, new List<int> { fravaerskodeNr }, order: "planlagt_fravaer_fra_dato", transaction: transaction);
        }

        /// <summary>
        /// Selects the absences in force on date: those that started on or before it and that end
        /// on or after it or have no end. The same value goes in under both date and date1 because
        /// the condition uses two parameter names. The text starts with AND because
        /// ConstructAbsencePlanQuery appends it directly after the common conditions.
        /// </summary>
        public FravaersPlanListe ListPlannedAbsencesContainingDate(List<long> positionList, DateTime date, ITransactionHelper transaction, bool shouldExcludeDeclined)
        {
            string additionalWhereConditions = " AND planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("date") + " AND (planlagt_fravaer_til_dato >= " + DataHelper.GetParameterName("date1") + " OR planlagt_fravaer_til_dato is null)";
            var parameters = new DynamicParameters(new { date = DataHelper.DateTime2dbDateTimeFormat(date), date1 = DataHelper.DateTime2dbDateTimeFormat(date) });
            return ListPlannedAbsences(positionList, additionalConditionsString: additionalWhereConditions, additionalParamsList: parameters, allowedStatuses: GetAllowedAbsenceApprovalStatuses(shouldExcludeDeclined), transaction: transaction);
        }

        /// <summary>
        /// Lists not-approved planned absences with employee details. The list is limited to
        /// positions that position_assignments_calc returns for userId, and can also be limited to
        /// departments and to positions that have not ended. The first format pass inserts the user
        /// id parameter name and the NotApproved number, and turns {{0}} {{1}} into placeholders
        /// for the department and resignation filters added in the second pass. DISTINCT collapses
        /// identical rows produced by the joins.
        /// </summary>
        public FravaersPlanStartsidenListe GetUnapprovedAbsencePlanListsByDepartmentsAndUser(string userId, List<int> departmentNrs, bool includeResignedPositions, ITransactionHelper transaction)
        {
            string sql = string.Format(@"
                SELECT DISTINCT ansatt.external_employee_id, ansatt.ansatt_nr,ansatt.ansatt_fornavn, ansatt.ansatt_etternavn,ansatt.epostadresse as AnsattEmail,ansatt.description as AnsattDescription,
                    planlagt_fravaer.fravaerskode_nr as FravaerskodeID,planlagt_fravaer.godkjent_av as ApprovedBy, planlagt_fravaer.godkjent_dato as ApprovedDate,planlagt_fravaer.planlagt_frav_r_godkjent as ApprovalStatus, planlagt_fravaer.approval_change_reason,
                    planlagt_fravaer.planlagt_fravaer_fra_dato as FraDato,planlagt_fravaer.planlagt_fravaer_fra_tid as FraKl,planlagt_fravaer.planlagt_fravaer_til_dato as TilDato,
                    planlagt_fravaer.planlagt_fravaer_til_tid as TilKl, planlagt_fravaer.fravaeraarsak,planlagt_fravaer.is_all_day_absence as IsFullDayAbsence,ansatt.employee_id,
                    ansatt.avdeling_nr as DepartmentId,planlagt_fravaer.request_time, planlagt_fravaer.unikid as UniqueId, planlagt_fravaer.grouping_id, planlagt_fravaer.date_type
                FROM planlagt_fravaer
                JOIN ansatt ON ansatt.ansatt_nr=planlagt_fravaer.ansatt_nr
                JOIN position_assignments_calc({0}) pac ON pac.position_id = ansatt.ansatt_nr
                WHERE 1=1 {{0}} {{1}} AND planlagt_fravaer.planlagt_frav_r_godkjent = {1}
                ORDER BY planlagt_fravaer.planlagt_fravaer_fra_dato", DataHelper.GetParameterName("userId0"), (int)AbsenceApprovalStatus.NotApproved);

            // GetUserIdParam returns a provider parameter. Its name, value and DbType are copied
            // into the Dapper collection, so the declared type is kept.
            var userIdParam = DataHelper.GetUserIdParam("userId0", userId);

            var parms = new DynamicParameters();
            parms.Add(userIdParam.ParameterName, userIdParam.Value, userIdParam.DbType);

            string departmentFilter = string.Empty;
            // A null or empty department list adds no filter. WHERE 1=1 lets either filter begin
            // with AND.
            if (departmentNrs?.Count > 0)
            {
                string inClause = SQLHelper.ExpandInClause("ansatt.avdeling_nr IN ({0})", departmentNrs);
                departmentFilter = " AND (" + inClause + ")";
            }

            string resignationFilter = "";
            // Keeps positions that have no end date or that end today or later. The Today
            // parameter is added only when this filter is used, so the SQL and the parameters stay
            // in step.
            if (!includeResignedPositions)
            {
                parms.Add("Today", DateTime.Today);
                resignationFilter = " AND (ansatt_til_dato IS NULL OR ansatt_til_dato >= " + DataHelper.GetParameterName("Today") + ")";
            }

            var sqlWithFilter = string.Format(sql, departmentFilter, resignationFilter);

            // Rows are added under keys 1, 2, 3 and so on, in the ORDER BY order of start date.
            int index = 1;
            var liste = new FravaersPlanStartsidenListe();
            DapperHelper.Query<FravaersPlanStartsidenCargo>(sqlWithFilter, parms, transaction).ForEach(cargo => liste.Add(index++, cargo));
            return liste;
        }

        /// <summary>
        /// Returns the planned absences whose external_id is in the list, keyed by ExternalId. A
        /// null or empty list returns an empty dictionary without a query. ToDictionary throws if
        /// two returned rows share an ExternalId, so each external id is expected to appear only
        /// once.
        /// </summary>
        public Dictionary<string, FravaersPlanCargo> ListPlannedAbsencesByExternalIdList(string[] externalIdList, ITransactionHelper transaction)
        {
            string sql = "SELECT " + _absenceSqlHelper.AbsencePlanSelectColumns() + " FROM planlagt_fravaer WHERE ({0}) ";
            if (externalIdList == null || externalIdList.Length == 0) return new Dictionary<string, FravaersPlanCargo>();
            // Builds the IN clause and its parameters together. The resulting text replaces {0} in
            // the WHERE.
            var sqlInClauseWithParameters = SQLHelper.ExpandInClauseAndDynamicParameters<string>("external_id in ({0})", externalIdList);
            string sqlWithInParams = string.Format(sql, sqlInClauseWithParameters.Query);
            var list = DapperHelper.Query<FravaersPlanCargo>(sqlWithInParams, sqlInClauseWithParameters.DynamicParameters, transaction);
            return list.ToDictionary(item => item.ExternalId);
        }

        /// <summary>
        /// Returns absences that end on or after fromDate, including ones that started before it.
        /// An open-ended absence has a NULL end date, fails the &gt;= test and is left out.
        /// </summary>
        public FravaersPlanListe ListPlannedAbsencesEndingAfterDate(List<long> positionIds, DateTime fromDate, List<AbsenceApprovalStatus> allowedApprovalStatuses, ITransactionHelper transaction)
        {
            string additionalWhereConditions = "AND planlagt_fravaer_til_dato >= " + DataHelper.GetParameterName("fromDate") + " ";
            var parameters = new DynamicParameters(new { fromDate });
            return ListPlannedAbsences(positionIds, additionalConditionsString: additionalWhereConditions, additionalParamsList: parameters, allowedStatuses: allowedApprovalStatuses, transaction: transaction);
        }

        /// <summary>
        /// Returns absences that start on or after fromDate, filtered to the given statuses. A null
        /// or empty status list means no status filter.
        /// </summary>
        public FravaersPlanListe ListPlannedAbsencesFromDate(List<long> positionIds, DateTime fromDate, List<AbsenceApprovalStatus> allowedApprovalStatuses, ITransactionHelper transaction)
        {
            string additionalWhereConditions = " AND planlagt_fravaer_fra_dato >= " + DataHelper.GetParameterName("fromDate") + " ";
            var parameters = new DynamicParameters(new { fromDate });
            return ListPlannedAbsences(positionIds, additionalConditionsString: additionalWhereConditions, additionalParamsList: parameters, allowedStatuses: allowedApprovalStatuses, transaction: transaction);
        }

        /// <summary>
        /// Returns absences that are now NotApproved, start on or after fromDate, and whose status
        /// before the latest change was Approved. Among the history rows of the outer row's UnikId,
        /// the subquery picks the one that has exactly one later row, which is the second-newest
        /// change. Example: with the history Approved then NotApproved, the second-newest row is
        /// Approved, so the absence is returned. With only one history row, no row has exactly one
        /// later row, the subquery yields NULL and the absence is left out.
        /// </summary>
        public List<FravaersPlanCargo> ListPlannedAbsencesWithApprovalRemoved(List<long> positionIds, DateTime fromDate, ITransactionHelper transaction)
        {
            string additionalWhereConditionsApproved = @"
                AND @approved = (
                    SELECT pas1.approval_status
                    FROM planned_absence_approval_status_change pas1
                    WHERE pas1.planned_absence_id = UnikId
                    AND 1 = (
                      SELECT COUNT(*) FROM planned_absence_approval_status_change pas2
                      WHERE pas2.planned_absence_id = pas1.planned_absence_id
                      AND pas2.changed_date > pas1.changed_date
                    )
                )";
            string additionalWhereConditionsFromDate = "AND planlagt_fravaer_fra_dato >= @fromDate";
            // The positional arguments give no code or interval filter. The empty order string
            // adds no ORDER BY, and the status list limits rows to NotApproved. The conditions use
            // the literal names @approved and @fromDate, which match the DynamicParameters.
            return ListPlannedAbsences(positionIds,null,null, additionalWhereConditionsApproved + " " + additionalWhereConditionsFromDate,new DynamicParameters(new { approved = AbsenceApprovalStatus.Approved, fromDate }),"", new List<AbsenceApprovalStatus>{AbsenceApprovalStatus.NotApproved},transaction).Values.ToList();
        }

        /// <summary>
        /// Returns every history row for one planned absence, in no fixed order. The id is that
        /// absence's UnikId.
        /// </summary>
        public static List<PlannedAbsenceApprovalStatusChange> ListPlannedAbsenceApprovalStatusChanges(Guid plannedAbsenceId, ITransactionHelper transaction)
        {
            return DapperHelper.Query<PlannedAbsenceApprovalStatusChange>(@"SELECT id,planned_absence_id,approval_status,approval_change_reason,changed_by,changed_date
                            FROM planned_absence_approval_status_change WHERE planned_absence_id = @plannedAbsenceId", new { plannedAbsenceId }, transaction).ToList();
        }

        /// <summary>
        /// Returns absences for these positions that began on or before the period's Start and that
        /// end between its End and maxDate inclusive, so they cover the whole period. Example: with
        /// a period from day 10 to day 20 and maxDate at day 40, an absence from day 5 to day 25 is
        /// returned. An absence from day 12 to day 25 is not, and neither is one ending on day 45.
        /// Open-ended absences never pass BETWEEN.
        /// </summary>
        public List<FravaersPlanCargo> GetAbsencePlansForPositionsInPeriod(List<long> positions, DateTimeInterval datesInPeriod, DateTime maxDate, bool shouldExcludeDeclined, ITransactionHelper transaction)
        {
            // An empty list returns early. Without this check the position filter would be dropped
            // and rows for every position could match.
            if (!positions.Any())
                return new List<FravaersPlanCargo>();

            string parameterizedSql = @"SELECT {absencePlanSelectColumns}
            FROM planlagt_fravaer WHERE {commonConditions}
                AND planlagt_fravaer_fra_dato<=" + DataHelper.GetParameterName("Start") +
                @"
                AND planlagt_fravaer_til_dato BETWEEN " + DataHelper.GetParameterName("End") + @"
                AND " + DataHelper.GetParameterName("maxDate");

            // The query runs inside the using block, so the helper is disposed only after the SQL
            // that uses its IN parts has run.
            using (var inPartHelper = new SqlInPartHelper(transaction))
            {
                // ConstructCommonConditions gets a null parameter collection. This works because
                // it adds parameters only when a date interval is given, and none is passed here.
                // Start, End and maxDate come from the anonymous object below.
                string sql = _formatter.Format(parameterizedSql, new Dictionary<string, object>
                {
                    { "absencePlanSelectColumns", _absenceSqlHelper.AbsencePlanSelectColumns() },
                    { "commonConditions", ConstructCommonConditions(positions, null, null, null, inPartHelper, GetAllowedAbsenceApprovalStatuses(shouldExcludeDeclined)) }
                });
                var parameters = new { End = datesInPeriod.End, Start = datesInPeriod.Start, maxDate };
                return DapperHelper.Query<FravaersPlanCargo>(sql, parameters, transaction).AsList();
            }
        }

        /// <summary>
        /// Merges planned absences and ansatt_avvik rows that start on or after date into the
        /// FravaersPlanCargo shape. When employeeNo is null the employee condition is concatenated
        /// as null, which adds nothing, so all employees are included. An ansatt_avvik row fills
        /// the columns it lacks with NULL, 0 or an empty string, reuses avvik_fradato and
        /// avvik_tildato as the times, and takes IsAllDayAbsence from the allDayAbsenceValue
        /// parameter.
        /// </summary>
        public List<FravaersPlanCargo> ListPlannedAbsenceWithAnsattAvvikByStartDate(long? employeeNo, DateTime date, ITransactionHelper transaction)
        {
            var sql = @"
                SELECT fravaerskode_nr as FravaerskodeId,ansatt_nr as AnsattNr,planlagt_fravaer_fra_dato as FraDato,planlagt_fravaer_fra_tid as FraKl,
                    planlagt_fravaer_til_dato as TilDato,planlagt_fravaer_til_tid as TilKl,planlagt_frav_r_godkjent as Godkjent, godkjent_av as ApprovedBy,
                    godkjent_dato as ApprovedDate, approval_change_reason as ApprovalChangeReason, FravaerAarsak,UnikId, is_all_day_absence as IsAllDayAbsence, external_id as ExternalId,
                    request_time as RequestTime, grouping_id as GroupingGuid, date_type as DateType
                FROM planlagt_fravaer
                WHERE
                    " + (employeeNo.HasValue ? "ansatt_nr=" + DataHelper.GetParameterName("employeeNo") + " AND " : null) + @"
                     (planlagt_fravaer_fra_dato>=" + DataHelper.GetParameterName("date") + @")
                UNION SELECT avviks_nr as FravaerskodeId,ansatt_nr as AnsattNr,avvik_fradato as FraDato,avvik_fradato as FraKl,avvik_tildato as TilDato,avvik_tildato as TilKl, 0
                    as Godkjent, null as ApprovedBy, null as ApprovedDate, null as ApprovalChangeReason, ''
                    AS FravaerAarsak, null as UnikId, " + DataHelper.GetParameterName("allDayAbsenceValue") + @" AS IsAllDayAbsence,
                    null as ExternalId,null as RequestTime, null as GroupingGuid, 0 as DateType FROM ansatt_avvik
                WHERE " + (employeeNo.HasValue ? "ansatt_nr=" + DataHelper.GetParameterName("employeeNo1") + " AND " : null) + " (avvik_fradato>=" + DataHelper.GetParameterName("date1") + @")
                ORDER BY planlagt_fravaer_fra_dato";

            // Bound to the IsAllDayAbsence column of every ansatt_avvik row.
            var allDayAbsenceValue = "1";

            // employeeNo1 and date1 repeat the same values because each UNION branch uses its own
            // parameter names.
            var list = DapperHelper.Query<FravaersPlanCargo>(sql, new { employeeNo, date, allDayAbsenceValue, employeeNo1 = employeeNo, date1 = date }, transaction).AsList();

            return list;
        }

        /// <summary>
        /// Lists planned absences and ansatt_avvik rows for one position that start on or after
        /// date, ordered by start date and time. Planned rows report Percentage 0. An ansatt_avvik
        /// row reports its avvik_verdi as Percentage, counts as all-day, has status 0 and has no
        /// GroupingId.
        /// </summary>
        public List<FutureAbsenceForRegistrationPageCargo> ListFutureAbsencesForRegistrationPage(long positionId, DateTime date, ITransactionHelper transaction)
        {
            var sql = @"SELECT [grouping_id] AS GroupingId, planlagt_fravaer.fravaerskode_nr AS AbsenceCodeId,
            planlagt_fravaer_fra_dato AS FromDate,planlagt_fravaer_fra_tid AS FromTime, planlagt_fravaer_til_dato AS ToDate, planlagt_fravaer_til_tid AS ToTime,
            planlagt_frav_r_godkjent AS ApprovalStatus, 0 AS [Percentage],is_all_day_absence AS IsAllDayAbsence
            FROM planlagt_fravaer
            WHERE ansatt_nr = @positionId AND planlagt_fravaer_fra_dato >= @date
            UNION
            SELECT null AS GroupingId,avviks_nr AS AbsenceCodeId,avvik_fradato AS FromDate, avvik_fradato AS FromTime,
            avvik_tildato AS ToDate, avvik_tildato AS ToTime, 0 AS ApprovalStatus, avvik_verdi AS [Percentage],1 AS IsAllDayAbsence
            FROM ansatt_avvik
            WHERE ansatt_nr = @positionId AND avvik_fradato >= @date
            ORDER BY FromDate, FromTime";

            // Calls Dapper directly on the transaction's connection and transaction, with
            // buffering on, so transaction and its Connection must not be null here.
            return transaction.Connection.Query<FutureAbsenceForRegistrationPageCargo>(sql, new { positionId, date }, transaction.Transaction, true).AsList();
        }

        /// <summary>
        /// Selects the position's absences whose end date is strictly after toDate, sorted by start
        /// date, with no status filter. Absences that end on toDate, and open-ended ones, are not
        /// returned.
        /// </summary>
        public FravaersPlanListe ListAbsencesUpToEndDate(long positionId, DateTime toDate, ITransactionHelper transaction)
        {
            try
            {
                var positionIds = new List<long>
				{
					positionId
				};
                string additionalWhereConditions = "AND planlagt_fravaer_til_dato > " + DataHelper.GetParameterName("toDate") + " ";
                var parameters = new DynamicParameters(new { toDate });
                return ListPlannedAbsences(positionIds, additionalConditionsString: additionalWhereConditions, additionalParamsList: parameters, order: "planlagt_fravaer_fra_dato", transaction: transaction);
            }
            catch (CouldNotFetchDataException cfd)
            {
                // A CouldNotFetchDataException raised below is wrapped again so that the message
                // carries the position id. The original stays as the inner exception.
                throw new CouldNotFetchDataException("Planned abseneces list retrieval failed: PositionId = " + positionId, cfd)
                {
                    ResourceName = MessageResourceId.WinTidFM_Generell_KlarteIkkeViseData
                };
            }
        }

        /// <summary>
        /// Inserts one planned absence through the DataHelper object rather than Dapper. Both dates
        /// lose their time of day, and the other values pass through the DataHelper converters
        /// before binding. UnikId is stored as given, and it is the key the history table links to
        /// through planned_absence_id.
        /// </summary>
        public void SaveNewAbsencePlan(FravaersPlanCargo fc, ITransactionHelper transaction)
        {
            int rowsAffected;
            // The VALUES list follows the column list position by position. Date and Date1 are the
            // start date and the end date.
            string sql = @"
            INSERT INTO planlagt_fravaer
                (fravaerskode_nr, ansatt_nr, planlagt_fravaer_fra_dato, planlagt_fravaer_fra_tid,
                planlagt_fravaer_til_dato, planlagt_fravaer_til_tid, planlagt_frav_r_godkjent, godkjent_av,
                godkjent_dato, approval_change_reason, FravaerAarsak, unikid, is_all_day_absence, external_id,request_time,
                grouping_id, date_type)
             VALUES
             (" + DataHelper.GetParameterName("FravaerskodeId") + "," + DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("Date") + "," + DataHelper.GetParameterName("FraKl") + "," + DataHelper.GetParameterName("Date1") + "," + DataHelper.GetParameterName("TilKl") + "," + DataHelper.GetParameterName("Godkjent") + "," + DataHelper.GetParameterName("ApprovedBy") + "," + DataHelper.GetParameterName("ApprovedDate") + "," + DataHelper.GetParameterName("ApprovalChangeReason") + "," + DataHelper.GetParameterName("FravaerAarsak") + "," + DataHelper.GetParameterName("UnikId") + "," + DataHelper.GetParameterName("IsAllDayAbsence") + "," + DataHelper.GetParameterName("ExternalId") + "," + DataHelper.GetParameterName("RequestTime") + "," + DataHelper.GetParameterName("GroupingGuid") + ", " + DataHelper.GetParameterName("DateType") + ")";
            try
            {
                var dh = DataHelper.GetDataHelperObject();

                IDataParameter[] parameters = new IDataParameter[]
                {
					//Parameter values
					DataHelper.GetParameter("FravaerskodeId", fc.FravaerskodeId), //9999
					DataHelper.GetParameter("AnsattNr", fc.AnsattNr), //99999
					DataHelper.GetParameter("Date", fc.FraDato.Date), //DATE
					DataHelper.GetParameter("FraKl", fc.FraKl), //DATE
					DataHelper.GetParameter("Date1", DataHelper.EmptyDateTime2Null(fc.TilDato.Date)), //DATE
					DataHelper.GetParameter("TilKl", DataHelper.EmptyDateTime2Null(fc.TilKl)), //DATE
					DataHelper.GetParameter("Godkjent", DataHelper.IntMin2inull(fc.Godkjent)), //9
					DataHelper.GetParameter("ApprovedBy", DataHelper.EmptyString2Null(fc.ApprovedBy)), //20
					DataHelper.GetParameter("ApprovedDate", DataHelper.EmptyDateTime2Null(fc.ApprovedDate)), //DATE
					DataHelper.GetParameter("ApprovalChangeReason", DataHelper.EmptyString2Null(fc.ApprovalChangeReason)), //255
					DataHelper.GetParameter("FravaerAarsak", DataHelper.EmptyString2Null(fc.FravaerAarsak)), //50
                    DataHelper.GetParameter("UnikId", fc.UnikId), //GUID
                    DataHelper.GetParameter("IsAllDayAbsence", DataHelper.Bool2Int(fc.IsAllDayAbsence)), //bool
                    DataHelper.GetParameter("ExternalId", DataHelper.EmptyString2Null(fc.ExternalId)), //255
                    DataHelper.GetParameter("RequestTime",DataHelper.EmptyDateTime2Null(fc.RequestTime)),//date
                    DataHelper.GetParameter("GroupingGuid",fc.GroupingGuid), //Guid
                    DataHelper.GetParameter("DateType",fc.DateType) // Int  
                                               };

                // With no transaction the insert runs on its own; otherwise it joins the caller's
                // transaction.
                if (transaction == null)
                {
                    rowsAffected = dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    rowsAffected = dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException dbe)
            {
                var exception = new CouldNotSaveDataException($"Saving new absence plan failed: positionId = {fc.AnsattNr}, Reason: {dbe.Message}", dbe)
                {
                    ResourceName = MessageResourceId.WinTidFM_MinTid_Fravaer_KlarteIkkeLagrePlanlagtFravaer
                };
                throw exception;
            }

            // An insert that reports zero rows also counts as a failure. It is raised without an
            // inner exception because no database error occurred.
            if (rowsAffected == 0)
            {
                var exception = new CouldNotSaveDataException($"Saving new absence plan failed: positionId = {fc.AnsattNr}")
                {
                    ResourceName = MessageResourceId.WinTidFM_MinTid_Fravaer_KlarteIkkeLagrePlanlagtFravaer
                };
                throw exception;
            }
        }

        /// <summary>
        /// Appends a history row for the absence's current ApprovalStatus and reason. It records
        /// ApprovedBy as the person who made the change and the current time from TimeProvider as
        /// the change date. The row links to the absence through UnikId, so that value must match
        /// the stored planlagt_fravaer row.
        /// </summary>
        public void SavePlannedAbsenceApprovalHistory(FravaersPlanCargo absence, ITransactionHelper t)
        {
            var insertStatusChange = @"
                INSERT INTO planned_absence_approval_status_change
                    (planned_absence_id, approval_status, approval_change_reason, changed_by,
                    changed_date)
                 VALUES
                 (@plannedAbsenceId,@approvalStatus,@approvalChangeReason,@changedBy,@changedDate)";
            var parameters = new
            {
                PlannedAbsenceId = absence.UnikId,
                ApprovalStatus = absence.ApprovalStatus,
                ApprovalChangeReason = absence.ApprovalChangeReason,
                ChangedBy = absence.ApprovedBy,
                ChangedDate = TimeProvider.CurrentTime.Now()
            };

            DapperHelper.Execute(insertStatusChange, parameters, t);
        }


        /// <summary>
        /// Sets external_id on every row that matches the four-column key (position, absence code,
        /// start date, start time), the same key UpdateAbsencePlan and DeleteAbsencePlan use. A
        /// match of zero rows is not reported.
        /// </summary>
        public void SetExternalIdOnFravaersPlan(FravaersPlanCargo cargo, string externalId, ITransactionHelper transaction)
        {
            var sql = @"UPDATE planlagt_fravaer
                set external_id = " + DataHelper.GetParameterName("externalId") + @"
                where ansatt_nr = " + DataHelper.GetParameterName("AnsattNr") + @"
                    AND fravaerskode_nr = " + DataHelper.GetParameterName("FravaerskodeId") + @"
                    AND planlagt_fravaer_fra_dato = " + DataHelper.GetParameterName("FraDato") + @"
                    AND planlagt_fravaer_fra_tid = " + DataHelper.GetParameterName("FraKl");
            var parameters = new
            {
                externalId = externalId,
                AnsattNr = cargo.AnsattNr,
                FravaerskodeId = cargo.FravaerskodeId,
                FraDato = cargo.FraDato,
                FraKl = cargo.FraKl
            };
            DapperHelper.Execute(sql, parameters, transaction);
        }

        /// <summary>
        /// Overwrites the row found by existingAbsencePlan's four-column key with the values of
        /// updateAbsencePlan, so the key columns themselves may change. UnikId is not in the SET
        /// list, so the absence keeps its history rows. Updating zero rows raises
        /// CouldNotSaveDataException, which is not a DbException and so passes the catch below
        /// without being wrapped.
        /// </summary>
        public void UpdateAbsencePlan(FravaersPlanCargo updateAbsencePlan, FravaersPlanCargo existingAbsencePlan, ITransactionHelper transaction)
        {
            string sql = @"
                UPDATE planlagt_fravaer SET fravaerskode_nr=" + DataHelper.GetParameterName("FravaerskodeId") + @",ansatt_nr=" + DataHelper.GetParameterName("AnsattNr") + @",planlagt_fravaer_fra_dato=" + DataHelper.GetParameterName("FraDato") + @",
                    planlagt_fravaer_fra_tid=" + DataHelper.GetParameterName("FraKl") + @",planlagt_fravaer_til_dato=" + DataHelper.GetParameterName("TilDato") + @",planlagt_fravaer_til_tid=" + DataHelper.GetParameterName("TilKl") + @",
                    planlagt_frav_r_godkjent=" + DataHelper.GetParameterName("Godkjent") + @",godkjent_av=" + DataHelper.GetParameterName("ApprovedBy") + @", godkjent_dato=" + DataHelper.GetParameterName("ApprovedDate") + @", approval_change_reason=" + DataHelper.GetParameterName("ApprovalChangeReason") + @", FravaerAarsak=" + DataHelper.GetParameterName("FravaerAarsak") + @",
                    is_all_day_absence = " + DataHelper.GetParameterName("IsAllDayAbsence") + @", external_id=" + DataHelper.GetParameterName("ExternalId") + @", request_time=" + DataHelper.GetParameterName("RequestTime") + @", grouping_id = " + DataHelper.GetParameterName("GroupingGuid") + @", date_type = " + DataHelper.GetParameterName("DateType") + @"
                WHERE fravaerskode_nr=" + DataHelper.GetParameterName("FravaerskodeId1") + @" AND  ansatt_nr=" + DataHelper.GetParameterName("AnsattNr1") + @" AND planlagt_fravaer_fra_dato=" + DataHelper.GetParameterName("FraDato1") + @" AND planlagt_fravaer_fra_tid=" + DataHelper.GetParameterName("FraKl1") + @" ";
            // The names ending in 1 hold the old key for the WHERE; the others hold the new
            // values.
            var parameters = new DynamicParameters(new
            {
                FravaerskodeId = updateAbsencePlan.FravaerskodeId,
                AnsattNr = updateAbsencePlan.AnsattNr,
                FraDato = updateAbsencePlan.FraDato,
                FraKl = updateAbsencePlan.FraKl,
                Godkjent = DataHelper.IntMin2inull(updateAbsencePlan.Godkjent),
                ApprovedBy = DataHelper.EmptyString2Null(updateAbsencePlan.ApprovedBy),
                ApprovalChangeReason = DataHelper.EmptyString2Null(updateAbsencePlan.ApprovalChangeReason),
                FravaerAarsak = DataHelper.EmptyString2Null(updateAbsencePlan.FravaerAarsak),
                IsAllDayAbsence = DataHelper.Bool2Int(updateAbsencePlan.IsAllDayAbsence),
                ExternalId = DataHelper.EmptyString2Null(updateAbsencePlan.ExternalId),
                GroupingGuid = DataHelper.Null2EmptyGuid(updateAbsencePlan.GroupingGuid),
                DateType = updateAbsencePlan.DateType,
                FravaerskodeId1 = existingAbsencePlan.FravaerskodeId,
                AnsattNr1 = existingAbsencePlan.AnsattNr,
                FraDato1 = existingAbsencePlan.FraDato,
                FraKl1 = existingAbsencePlan.FraKl
            });
            // The four nullable date values are added through AddNullableDateTimeParameter rather
            // than through the anonymous object.
            parameters.AddNullableDateTimeParameter("TilKl", updateAbsencePlan.TilKl);
            parameters.AddNullableDateTimeParameter("ApprovedDate", updateAbsencePlan.ApprovedDate);
            parameters.AddNullableDateTimeParameter("RequestTime", updateAbsencePlan.RequestTime);
            parameters.AddNullableDateTimeParameter("TilDato", updateAbsencePlan.TilDato);

            try
            {
                var result = DapperHelper.Execute(sql, parameters, transaction);
                if (result == 0)
                {
                    var exception = new CouldNotSaveDataException($"Lagre fraværsplan feilet: Ansattnr={updateAbsencePlan.AnsattNr}")
                    {
                        ResourceName = MessageResourceId.WinTidFM_Generell_KlarteIkkeLagreData
                    };
                    throw exception;
                }
            }
            catch (DbException excp)
            {
                var exception = new CouldNotSaveDataException($"Lagre fraværsplan feilet: Ansattnr={updateAbsencePlan.AnsattNr} Feilmelding:{excp.Message}", excp)
                {
                    ResourceName = MessageResourceId.WinTidFM_Generell_KlarteIkkeLagreData
                };
                throw exception;
            }
        }

        /// <summary>
        /// Deletes the row that matches the four-column key. Zero rows raises
        /// CouldNotDeleteDataException, which passes the DbException catch untouched. The absence's
        /// history rows are not removed here; DeletePlannedAbsenceStatusChanges removes them by
        /// UnikId.
        /// </summary>
        public void DeleteAbsencePlan(FravaersPlanCargo absence, ITransactionHelper transaction)
        {
            string sql = @"
            DELETE FROM planlagt_fravaer
                WHERE ansatt_nr = " + DataHelper.GetParameterName("AnsattNr") + " AND fravaerskode_nr = " + DataHelper.GetParameterName("FravaerskodeId") + " AND planlagt_fravaer_fra_dato = " + DataHelper.GetParameterName("FraDato") + " AND planlagt_fravaer_fra_tid = " + DataHelper.GetParameterName("FraKl");
            try
            {
                var parameters = new { AnsattNr = absence.AnsattNr, FravaerskodeId = absence.FravaerskodeId, FraDato = absence.FraDato, FraKl = absence.FraKl };
                if (DapperHelper.Execute(sql, parameters, transaction) == 0)
                {
                    var exception = new CouldNotDeleteDataException("Found no planned absence to delete.")
                    {
                        ResourceName = MessageResourceId.WinTidFM_Generell_KlarteIkkeSletteData
                    };
                    throw exception;
                }
            }
            catch (DbException excp)
            {
                var cde = new CouldNotDeleteDataException($"Failure deleting absence plan: PositionId = {absence.AnsattNr}, Reason: {excp.Message}", excp)
                {
                    ResourceName = MessageResourceId.WinTidFM_Generell_KlarteIkkeSletteData
                };
                throw cde;
            }
        }

        /// <summary>
        /// Removes every history row of one absence, found by its UnikId.
        /// </summary>
        public static void DeletePlannedAbsenceStatusChanges(Guid unikId, ITransactionHelper t)
        {
            DapperHelper.Execute("DELETE FROM planned_absence_approval_status_change WHERE planned_absence_id = @unikId", new { unikId }, t);
        }

        /// <summary>
        /// Finds the history to delete through planlagt_fravaer, so it must run before the
        /// position's absences are deleted. Otherwise the subquery matches nothing and the history
        /// rows remain.
        /// </summary>
        public static void DeletePlannedAbsenceApprovalHistoryForPosition(long positionId, ITransactionHelper t)
        {
            DapperHelper.Execute(@"DELETE FROM planned_absence_approval_status_change
            WHERE planned_absence_id In(SELECT unikid FROM planlagt_fravaer WHERE ansatt_nr = @positionId)", new { positionId }, t);
        }

        /// <summary>
        /// Covers only absences that lie wholly within [start, end] and have an end date.
        /// Open-ended absences, and ones that cross either bound, keep their history. Like the
        /// method above, it must run before those absences are deleted.
        /// </summary>
        public static void DeletePlannedAbsenceApprovalHistoryForPositionBetweenDates(long positionId, DateTimeInterval dates, ITransactionHelper t)
        {
            DapperHelper.Execute(@"DELETE FROM planned_absence_approval_status_change
            WHERE planned_absence_id In(SELECT unikid FROM planlagt_fravaer WHERE ansatt_nr = @positionId
            AND planlagt_fravaer_fra_dato >= @start AND planlagt_fravaer_til_dato <= @end
            AND planlagt_fravaer_til_dato IS NOT NULL)", new { positionId, start = dates.Start, end = dates.End }, t);
        }

        /// <summary>
        /// Does the same as the previous method, but for all positions.
        /// </summary>
        public static void DeletePlannedAbsenceApprovalHistoryBetweenDates(DateTimeInterval dates, ITransactionHelper t)
        {
            DapperHelper.Execute(@"DELETE FROM planned_absence_approval_status_change
            WHERE planned_absence_id In(SELECT unikid FROM planlagt_fravaer WHERE planlagt_fravaer_fra_dato >= @start AND planlagt_fravaer_til_dato <= @end
            AND planlagt_fravaer_til_dato IS NOT NULL)", new { start = dates.Start, end = dates.End }, t);
        }

        /// <summary>
        /// Inserts a history row with the caller's ChangedDate, whereas
        /// SavePlannedAbsenceApprovalHistory stamps the current time. This lets history rows be
        /// written with their own dates.
        /// </summary>
        public static void InsertPlannedAbsenceApprovalHistory(PlannedAbsenceApprovalStatusChange absenceStatus, ITransactionHelper t)
        {
            DapperHelper.Execute(@"INSERT INTO planned_absence_approval_status_change (planned_absence_id, approval_status, approval_change_reason, changed_by, changed_date)
            VALUES (@plannedAbsenceId, @approvalStatus, @approvalChangeReason, @changedBy, @changedDate)",new {
                PlannedAbsenceId = absenceStatus.PlannedAbsenceId,
                ApprovalStatus = absenceStatus.ApprovalStatus,
                ApprovalChangeReason = absenceStatus.ApprovalChangeReason,
                ChangedBy = absenceStatus.ChangedBy,
                ChangedDate = absenceStatus.ChangedDate
                                      },t);
        }

        /// <summary>
        /// The general reader behind most list methods. Every argument is optional, and a null or
        /// empty argument drops its filter. It builds the SQL and parameters through
        /// ConstructAbsencePlanQuery and maps the rows into a FravaersPlanListe keyed from 1. The
        /// in-part helper is disposed only after the query has run.
        /// </summary>
        public FravaersPlanListe ListPlannedAbsences(List<long> positionList = null, List<int> absenceCodes = null, DateTimeInterval? dateInterval = null, string additionalConditionsString = null, DynamicParameters additionalParamsList = null, string order = null, List<AbsenceApprovalStatus> allowedStatuses = null, ITransactionHelper transaction = null)
        {
            using (var inPartHelper = new SqlInPartHelper(transaction))
            {
                var query = ConstructAbsencePlanQuery(positionList, absenceCodes, dateInterval, additionalConditionsString, additionalParamsList, inPartHelper, order, allowedStatuses);
                return QueryToPlannedAbsenceList(query.Query, query.DynamicParameters, transaction);
            }
        }

        /// <summary>
        /// Fills the template's named placeholders: the select columns, the common conditions, the
        /// caller's extra conditions appended as given, and an optional ORDER BY. The inner JOIN to
        /// fravaerskode returns only absences whose code exists there. It is also why filters must
        /// name the column as planlagt_fravaer.fravaerskode_nr.
        /// </summary>
        private QueryWithParameters ConstructAbsencePlanQuery(List<long> positionList, List<int> absenceCodes, DateTimeInterval? dateInterval, string additionalConditionsString, DynamicParameters additionalParamsList, SqlInPartHelper inPartHelper, string order = null, List<AbsenceApprovalStatus> allowedStatuses = null)
        {
            var parameterizedSql = @"SELECT {absencePlanSelectColumns} FROM planlagt_fravaer
                            JOIN fravaerskode ON fravaerskode.fravaerskode_nr=planlagt_fravaer.fravaerskode_nr
                            WHERE {commonConditions}{additionalConditionsString}{order}";

            var dynamicParameters = new DynamicParameters();
            // ConstructCommonConditions runs while the dictionary is built, and adds Start and End
            // to dynamicParameters when an interval is given. The caller's parameters are merged
            // into the same collection afterwards, so they need other names.
            var sqlWithParameters = _formatter.Format(parameterizedSql, new Dictionary<string, object>
            {
                {"absencePlanSelectColumns", _absenceSqlHelper.AbsencePlanSelectColumns() },
                {"commonConditions", ConstructCommonConditions(positionList, absenceCodes, dateInterval, dynamicParameters, inPartHelper, allowedStatuses) },
                {"additionalConditionsString", additionalConditionsString ?? string.Empty },
                {"order", !string.IsNullOrEmpty(order) ? " ORDER BY " + order : string.Empty }
            });

            // The extra parameters must carry every name used in additionalConditionsString.
            if (additionalParamsList != null)
            {
                dynamicParameters.AddDynamicParams(additionalParamsList);
            }
            return new QueryWithParameters(sqlWithParameters, dynamicParameters);
        }

        /// <summary>
        /// Builds the shared WHERE part from the filters that are present, putting each IN part in
        /// parentheses and joining them with AND. Example: positions 5 and 7 with
        /// shouldExcludeDeclined true give the ansatt_nr IN part AND the planlagt_frav_r_godkjent
        /// IN part for NotApproved and Approved. With no filters at all it returns an empty string.
        /// </summary>
        private static string ConstructCommonConditions(List<long> positionList, List<int> absenceCodes, DateTimeInterval? dateInterval, DynamicParameters paramList, SqlInPartHelper inPartHelper, List<AbsenceApprovalStatus> allowedStatuses = null)
        {
            var conditions = new List<string>();
            if (!positionList.IsNullOrEmpty())
            {
                string positionPart = inPartHelper.GetInPart(positionList, "ansatt_nr");
                conditions.Add("(" + positionPart + ")");
            }

            if (!absenceCodes.IsNullOrEmpty())
            {
                string absenceCodePart = inPartHelper.GetInPart(absenceCodes, "planlagt_fravaer.fravaerskode_nr");
                conditions.Add("(" + absenceCodePart + ")");
            }

            if (dateInterval.HasValue)
            {
                // Overlap test: the absence ends on or after Start and begins on or before End. An
                // absence with a NULL end date fails the first comparison and is left out.
                conditions.Add("planlagt_fravaer_til_dato >= " + DataHelper.GetParameterName("Start") + " AND planlagt_fravaer_fra_dato <=" + DataHelper.GetParameterName("End") + " ");
                paramList.Add("Start", DataHelper.DateTime2dbDateTimeFormat(dateInterval.Value.Start));
                paramList.Add("End", DataHelper.DateTime2dbDateTimeFormat(dateInterval.Value.End));
            }

            if (!allowedStatuses.IsNullOrEmpty()) // Add allowed approval statuses
            {
                // Statuses are compared as their integer values.
                string statusePart = inPartHelper.GetInPart(allowedStatuses.Select(status => (int)status).ToList(), "planlagt_frav_r_godkjent");
                conditions.Add("(" + statusePart + ")");
            }
            return string.Join(" AND ", conditions);
        }

        /// <summary>
        /// Keys run 1, 2, 3 and so on, in the order the rows come back.
        /// </summary>
        private static FravaersPlanListe QueryToPlannedAbsenceList(String parameterizedSql, DynamicParameters paramList, ITransactionHelper transaction)
        {
            var fpList = new FravaersPlanListe();
            int index = 1;
            DapperHelper.Query<FravaersPlanCargo>(parameterizedSql, paramList, transaction).ForEach(plannedAbsence => fpList.Add(index++, plannedAbsence));
            return fpList;
        }

        /// <summary>
        /// Sets only the end date of the absence with this UnikId. The number of rows affected is
        /// not checked.
        /// </summary>
        public void CalculationSetPlannedAbsenceEndDate(Guid unikId, DateTime newEndDate, ITransactionHelper transaction)
        {
            var sql = "UPDATE planlagt_fravaer SET planlagt_fravaer_til_dato = " + DataHelper.GetParameterName("newEndDate") + " WHERE UnikId = " + DataHelper.GetParameterName("unikId");
            var parameters = new { newEndDate, unikId };
            DapperHelper.Execute(sql, parameters, transaction);
        }

        /// <summary>
        /// Moves the absence with this UnikId to another position and replaces both of its dates.
        /// UnikId is kept, so the history stays attached. newToDate goes through
        /// AddNullableDateTimeParameter, as the date columns do in UpdateAbsencePlan.
        /// </summary>
        public void UpdatePositionIdAndDatesOnAbsence(Guid guid, long newPositionId, DateTime newFromDate, DateTime newToDate, ITransactionHelper transaction)
        {
            var sql = "UPDATE planlagt_fravaer SET ansatt_nr = " + DataHelper.GetParameterName("newPositionId")
                + ", planlagt_fravaer_fra_dato = " + DataHelper.GetParameterName("newFromDate")
                + ", planlagt_fravaer_til_dato = " + DataHelper.GetParameterName("newToDate")
                + " WHERE UnikId = " + DataHelper.GetParameterName("guid");
            var parameters = new DynamicParameters(new { newPositionId, newFromDate, guid });
            parameters.AddNullableDateTimeParameter("newToDate", newToDate);
            DapperHelper.Execute(sql, parameters, transaction);
        }

        /// <summary>
        /// false returns an empty list, which the query builders treat as no status filter, so
        /// every status matches, Declined included. true allows only NotApproved and Approved, so
        /// Declined and any other status are excluded.
        /// </summary>
        public static List<AbsenceApprovalStatus> GetAllowedAbsenceApprovalStatuses(bool shouldExcludeDeclined)
        {
            if (!shouldExcludeDeclined)
            {
                return new List<AbsenceApprovalStatus>();
            }
            return new List<AbsenceApprovalStatus>
                   {
                       AbsenceApprovalStatus.NotApproved,
                       AbsenceApprovalStatus.Approved
                   };
        }
    }
}
