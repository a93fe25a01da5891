/*
 * Builds and runs the SQL behind the contingency feature: zones with up to three responsible
 * employees, firm roles, meeting-point check-ins, incidents, and overviews of who is at work. Each
 * public method builds a query from DataHelper parameter placeholders and runs it through
 * DapperHelper on the caller's transaction, so the caller decides what commits together. Private
 * helpers return SQL fragments that name fixed table aliases such as employee1..3,
 * ansatt_status1..3, ep, p and e, so any query that embeds a fragment must declare the alias it
 * names. The class holds no state of its own.
 */
using Dapper;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using Calmeria.Cargo.Contingency;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Contingency {
    [Log]
    public class ContingencySqlDb : AbstractDataAccess {
        /// <summary>
        /// Reuses the zone query and appends the id filter after its joins, so the responsible
        /// names and ids come back with the zone; an unknown id gives the default result.
        /// </summary>
        public ContingencyZone GetZone(int zoneId, ITransactionHelper t) {
            return DapperHelper.QuerySingleOrDefault<ContingencyZone>(ZoneQuery() + " WHERE id = " +
                    DataHelper.GetParameterName("zoneId"), new { zoneId }, t);
        }

        /// <summary>
        /// Returns the zones of every firm, because the zone query has no firm filter.
        /// </summary>
        public List<ContingencyZone> ListZones(ITransactionHelper t) {            
            return DapperHelper.Query<ContingencyZone>(ZoneQuery(), t).AsList();
        }

        /// <summary>
        /// Selects each zone with the name and id of its three responsible employees. The id
        /// columns come from the joined employee rows, so a responsible id with no matching
        /// employee reads back as null. Status joins are left out because no status is selected.
        /// </summary>
        private string ZoneQuery() {
            // For priority 2 this yields name_responsible_2 and employee2.employee_id aliased
            // responsible_employee_id2, matching the employee2 alias that
            // JoinsForResponsibleNth(2, false) declares.
            string SelectForResponsibleFn(int priority) =>
                $"{GetFieldEmployeeFullNameForResponsibleNth(priority)}, employee{priority}.employee_id responsible_employee_id{priority}";

            return @"
                SELECT
                    name, firm_id, id,
                    " + SelectForResponsibleFn(1) + @",
                    " + SelectForResponsibleFn(2) + @",
                    " + SelectForResponsibleFn(3) + @"
                FROM contingency_zone
                    " + JoinsForResponsibleNth(1, false) + @"
                    " + JoinsForResponsibleNth(2, false) + @"
                    " + JoinsForResponsibleNth(3, false);
        }

        /// <summary>
        /// Inserts the zone and reads the generated id back through OUTPUT INSERTED.id in the same
        /// statement; the zone's own Id is not sent.
        /// </summary>
        public int CreateZone(ContingencyZone zone, ITransactionHelper t) {
            var q = "INSERT INTO contingency_zone (firm_id, name, responsible_employee_id1, responsible_employee_id2, responsible_employee_id3) OUTPUT INSERTED.id VALUES ("
                                + DataHelper.GetParameterName("FirmId") + ", " + DataHelper.GetParameterName("Name")
                                + ", " + DataHelper.GetParameterName("ResponsibleEmployeeId1")
                                + ", " + DataHelper.GetParameterName("ResponsibleEmployeeId2")
                                + ", " + DataHelper.GetParameterName("ResponsibleEmployeeId3") + ")";
            return DapperHelper.QuerySingle<int>(q, new { zone.FirmId, zone.Name, zone.ResponsibleEmployeeId1, zone.ResponsibleEmployeeId2, zone.ResponsibleEmployeeId3 }, t);
        }

        /// <summary>
        /// Overwrites every stored column of the zone matched by zone.Id, including the firm, so
        /// the object must carry all values and not only the changed ones.
        /// </summary>
        public void UpdateZone(ContingencyZone zone, ITransactionHelper t) {
            var q = "UPDATE contingency_zone SET firm_id = " + DataHelper.GetParameterName("FirmId") +
                    ", name = " + DataHelper.GetParameterName("Name") +
                    ", responsible_employee_id1 = " + DataHelper.GetParameterName("ResponsibleEmployeeId1") +
                    ", responsible_employee_id2 = " + DataHelper.GetParameterName("ResponsibleEmployeeId2") +
                    ", responsible_employee_id3 = " + DataHelper.GetParameterName("ResponsibleEmployeeId3") +
                    " WHERE id = " + DataHelper.GetParameterName("Id");
            DapperHelper.Execute(q, new { zone.FirmId, zone.Name, zone.ResponsibleEmployeeId1, zone.ResponsibleEmployeeId2, zone.ResponsibleEmployeeId3, zone.Id }, t);
        }

        public void CheckEmployeeAtMeetingPoint(int employeeId, int firmId, ITransactionHelper t) {
            // Uses positional VALUES with no column list, so the employee and firm order must
            // match the table's column order.
            var q = "INSERT INTO contingency_employee_marked_at_checkpoint VALUES (" +
                DataHelper.GetParameterName("employeeId") + ", " + DataHelper.GetParameterName("firmId") + ")";
            DapperHelper.Execute(q, new { employeeId, firmId }, t);
        }

        /// <summary>
        /// Removes this employee's check-in marks for every firm, not just one.
        /// </summary>
        public void ResetCheckingEmployeeAtMeetingPoint(int employeeId, ITransactionHelper t) {
            var q = "DELETE FROM contingency_employee_marked_at_checkpoint WHERE employee_id = " +
                DataHelper.GetParameterName("employeeId");
            DapperHelper.Execute(q, new { employeeId }, t);
        }

        /// <summary>
        /// Clears every check-in mark of the firm, after which its employees show as In again in
        /// GetFirmEmployeesThatAreAtWork.
        /// </summary>
        public void DeleteCheckedAtMeetingPointInfoForFirm(int firmId, ITransactionHelper t) {
            var q = "DELETE FROM contingency_employee_marked_at_checkpoint WHERE firm_id = " +
                DataHelper.GetParameterName("firmId");
            DapperHelper.Execute(q, new { firmId }, t);
        }

        /// <summary>
        /// Counts matching check-in rows and reads the count as a bool, so zero means not checked
        /// in and any positive count means checked in.
        /// </summary>
        public bool IsEmployeeCheckedInAtMeetingPointForFirm(int employeeId, int firmId, ITransactionHelper t) {
            var q = "SELECT COUNT(1) FROM contingency_employee_marked_at_checkpoint WHERE employee_id = " +
                DataHelper.GetParameterName("employeeId") + " AND firm_id = " +
                DataHelper.GetParameterName("firmId");
            return DapperHelper.ExecuteScalar<bool>(q, new { employeeId, firmId }, t);
        }

        /// <summary>
        /// Deletes only the zone row; roles and check-in marks live in other tables and are left
        /// untouched.
        /// </summary>
        public void DeleteZone(int zoneId, ITransactionHelper t) {
            var q = "DELETE FROM contingency_zone WHERE id = " + DataHelper.GetParameterName("zoneId");
            DapperHelper.Execute(q, new { zoneId }, t);
        }

        public IEnumerable<ContingencyEmployeeOverview> GetFirmEmployeesThatAreAtWork(int firmId, ITransactionHelper t) {
            var selectStatusSql = GetEmployeeStatusSelect();

            // The CROSS APPLY takes the newest 'B1' stamping per position, ordered by date and
            // then time, and drops positions that have none, so an employee without such a
            // stamping is not listed. The check-in join is limited to this firm, so a mark made
            // for another firm does not change the status. DISTINCT merges repeated rows, but an
            // employee with qualifying positions in two departments, or with differing terminals,
            // still yields one row per combination.
            string q = $@"SELECT DISTINCT e.employee_id, e.external_employee_id, e.phone phone_nr,
                CONCAT(e.last_name, ' ', e.first_name) full_name,
                a.avdeling_navn department_name,
                {selectStatusSql},
                latest_in_reg.terminal terminal_address
                FROM employee e
                JOIN employee_position ep ON ep.employee_id = e.employee_id
                JOIN avdeling a ON a.avdeling_nr = ep.department_id
                LEFT JOIN contingency_employee_marked_at_checkpoint cemac ON e.employee_id = cemac.employee_id
                    AND cemac.firm_id = {DataHelper.GetParameterName("firmId")}
                LEFT JOIN ansatt_status ON ansatt_status.ansatt_nr = ep.position_id
                CROSS APPLY (SELECT TOP 1 terminal FROM stemplinger
                    WHERE ansatt_nr = ep.position_id AND stempling_type = 'B1' ORDER BY dato DESC, tid DESC) latest_in_reg
                WHERE ep.company_id = {DataHelper.GetParameterName("firmId")}
                AND {SqlForPositionActiveTodayAndNotDeletedCheck("ep")}
                AND ansatt_status.status_stemp_kode = 1";

            return DapperHelper.Query<ContingencyEmployeeOverview>(q, new { firmId }, t);
        }

        /// <summary>
        /// Yields CheckedInAtMeetingPoint when the cemac join found a row and In otherwise; it
        /// works only inside a query that left-joins the check-in table as cemac.
        /// </summary>
        private string GetEmployeeStatusSelect() {
            return $@"
                (CASE
                WHEN cemac.employee_id IS NOT NULL
                    THEN {(int)EmployeeStatus.CheckedInAtMeetingPoint}
                ELSE {(int)EmployeeStatus.In}
                END) status";
        }

        /// <summary>
        /// Builds one row per zone of the firm with each responsible's name, phone and
        /// availability. The inner query yields a row for every combination of the three
        /// responsibles' active positions, because ansatt_status{n} is joined through IN. The outer
        /// GROUP BY collapses these rows, and MAX keeps the highest status value per responsible.
        /// </summary>
        public IEnumerable<ContingencyZoneManagersOverview> ListZoneManagersOverviews(int firmId, ITransactionHelper t) {
            // The WHERE keeps a zone only if each responsible slot is empty or holds an employee
            // active today; for example, a zone whose second substitute has an employee_end_date
            // of yesterday is left out entirely. Grouping is by zone name, so two zones of the
            // firm with the same name and the same responsibles come back as one row.
            string innerQuery = @"
                SELECT name, " + string.Join(", ", OuterSelectForResponsibleNth(1).Concat(OuterSelectForResponsibleNth(2)).Concat(OuterSelectForResponsibleNth(3))) + @"
                FROM (
                    SELECT name, " + string.Join(", ", InnerSelectForResponsibleNth(1).Concat(InnerSelectForResponsibleNth(2)).Concat(InnerSelectForResponsibleNth(3))) + @"
                    FROM contingency_zone
                    " + JoinsForResponsibleNth(1, true) + @"
                    " + JoinsForResponsibleNth(2, true) + @"
                    " + JoinsForResponsibleNth(3, true) + $@"
                    WHERE contingency_zone.firm_id = {DataHelper.GetParameterName("firmId")}
                    AND {SqlForEmployeeActiveTodayCheck("employee1", allowEmployeeToNotExist: true)}
                    AND {SqlForEmployeeActiveTodayCheck("employee2", allowEmployeeToNotExist: true)}
                    AND {SqlForEmployeeActiveTodayCheck("employee3", allowEmployeeToNotExist: true)}
                ) grouped GROUP BY name
                  {GroupByFieldsForResponsibleNth(1)}
                  {GroupByFieldsForResponsibleNth(2)}
                  {GroupByFieldsForResponsibleNth(3)}
                ";

            return DapperHelper.Query<ContingencyZoneManagersOverview>(innerQuery, new { firmId }, t);
        }

        /// <summary>
        /// Each fragment starts with a comma because it follows GROUP BY name; its columns must
        /// match the non-aggregated columns in OuterSelectForResponsibleNth.
        /// </summary>
        private string GroupByFieldsForResponsibleNth(int n) =>
            $", name_responsible_{n}, phone_nr_responsible_{n}";

        /// <summary>
        /// Left-joins the responsible in slot n as employee{n}, so zones with an empty slot are
        /// kept with null columns. The unqualified responsible_employee_id{n} resolves to the
        /// contingency_zone column.
        /// </summary>
        private string JoinsForResponsibleNth(int n, bool joinStatus) {
            var innerSql = $"LEFT JOIN employee employee{n} ON employee{n}.employee_id = responsible_employee_id{n} ";

            // With joinStatus, adds ansatt_status{n} for any of the responsible's active
            // positions; one responsible with two active positions doubles the zone's rows, which
            // ListZoneManagersOverviews groups back together.
            if (joinStatus) {
                innerSql += $@"LEFT JOIN ansatt_status as ansatt_status{n}
                    ON ansatt_status{n}.ansatt_nr IN
                    (SELECT position_id FROM employee_position p
                    WHERE p.employee_id = responsible_employee_id{n}
                    AND {SqlForPositionActiveTodayAndNotDeletedCheck("p")}
                    )";
            }

            return innerSql;
        }

        /// <summary>
        /// Outer-query columns for slot n; the names match the aliases that
        /// InnerSelectForResponsibleNth(n) produces.
        /// </summary>
        private string[] OuterSelectForResponsibleNth(int n) {
            return new[] {
                $"name_responsible_{n}",
                $"phone_nr_responsible_{n}",
                $"MAX(status_responsible_{n}) status_responsible_{n}"
            };
        }

        /// <summary>
        /// Inner-query columns for slot n. The status field reads ansatt_status{n}, so it is valid
        /// only together with JoinsForResponsibleNth(n, true).
        /// </summary>
        private string[] InnerSelectForResponsibleNth(int n) {
            return new[] {
                GetFieldEmployeeFullNameForResponsibleNth(n),
                $"employee{n}.phone phone_nr_responsible_{n}",
                GetFieldStatusForResonsibleNth(n)
            };
        }

        /// <summary>
        /// The CASE returns NULL for an empty slot because SQL Server CONCAT treats NULLs as empty
        /// strings and would otherwise yield a single space.
        /// </summary>
        private string GetFieldEmployeeFullNameForResponsibleNth(int n) =>
                $@"
                (CASE WHEN responsible_employee_id{n} IS NULL
                THEN NULL
                ELSE CONCAT(employee{n}.last_name, ' ', employee{n}.first_name)
                END ) name_responsible_{n}";

        /// <summary>
        /// Status code 1 maps to Available. Any other code, or no status row because the
        /// responsible has no active position, maps to NotAvailable.
        /// </summary>
        private string GetFieldStatusForResonsibleNth(int n) {
            return $@"
                (CASE WHEN ansatt_status{n}.status_stemp_kode = 1
                THEN {(int)AreaManagerStatus.Available} ELSE {(int)AreaManagerStatus.NotAvailable} END) status_responsible_{n}";
        }

        public List<ContingencyRole> ListContingencyRoles(int firmId, ITransactionHelper t) {
            var q = "SELECT firm_id, employee_id, role_in_firm, priority FROM contingency_role WHERE firm_id = " +
                    DataHelper.GetParameterName("firmId");
            return DapperHelper.Query<ContingencyRole>(q, new { firmId }, t).AsList();
        }

        /// <summary>
        /// Passes the rows to BatchInsert with four values per role, given in the INSERT's column
        /// order; the count 4 equals the number of values the lambda returns.
        /// </summary>
        public void CreateContingencyRole(List<ContingencyRole> roles, ITransactionHelper t) {
            BatchInsert($@"INSERT INTO contingency_role (firm_id, employee_id, role_in_firm, priority)",
                roles, 
                role => new List<object> { role.FirmId, role.EmployeeId, role.RoleInFirm, role.Priority }, 4, t);
        }

        /// <summary>
        /// Removes every assignment of this role within the firm.
        /// </summary>
        public void DeleteContingencyRoleByRole(int firmId, RoleInFirm role, ITransactionHelper t) {
            var q = "DELETE FROM contingency_role WHERE firm_id = " + DataHelper.GetParameterName("firmId") + 
                    " AND role_in_firm = " + DataHelper.GetParameterName("role");
            DapperHelper.Execute(q , new {  firmId, role }, t);
        }

        /// <summary>
        /// Removes the employee's roles in every firm.
        /// </summary>
        public void DeleteContingencyRoleByEmployeeId(int employeeId, ITransactionHelper t) {
            var q = "DELETE FROM contingency_role WHERE employee_id = " + DataHelper.GetParameterName("employeeId");
            DapperHelper.Execute(q, new { employeeId }, t);
        }

        /// <summary>
        /// Clears the manager slot in every zone, of any firm, that names the employee; the zone
        /// itself stays.
        /// </summary>
        public void DeleteContingencyZoneManagerByEmployeeId(int employeeId, ITransactionHelper t) {
            var q = "UPDATE contingency_zone SET responsible_employee_id1 = NULL WHERE responsible_employee_id1 = " + DataHelper.GetParameterName("employeeId");
            DapperHelper.Execute(q, new { employeeId }, t);
        }

        /// <summary>
        /// Same as the manager case, for the first substitute slot responsible_employee_id2.
        /// </summary>
        public void DeleteContingencyZone1stSubstituteByEmployeeId(int employeeId, ITransactionHelper t) {
            var q = "UPDATE contingency_zone SET responsible_employee_id2 = NULL WHERE responsible_employee_id2 = " + DataHelper.GetParameterName("employeeId");
            DapperHelper.Execute(q, new { employeeId }, t);
        }

        /// <summary>
        /// Same again, for the second substitute slot responsible_employee_id3.
        /// </summary>
        public void DeleteContingencyZone2ndSubstituteByEmployeeId(int employeeId, ITransactionHelper t) {
            var q = "UPDATE contingency_zone SET responsible_employee_id3 = NULL WHERE responsible_employee_id3 = " + DataHelper.GetParameterName("employeeId");
            DapperHelper.Execute(q, new { employeeId }, t);
        }

        public void DeleteContingencyRoleByFirmId(int firmId, ITransactionHelper t) {
            var q = "DELETE FROM contingency_role WHERE firm_id = " + DataHelper.GetParameterName("firmId");
            DapperHelper.Execute(q, new { firmId }, t);
        }

        public void DeleteContingencyZoneByFirmId(int firmId, ITransactionHelper t) {
            var q = "DELETE FROM contingency_zone WHERE firm_id = " + DataHelper.GetParameterName("firmId");
            DapperHelper.Execute(q, new { firmId }, t);
        }

        /// <summary>
        /// Deletes all of the firm's incidents, whether ended or still open.
        /// </summary>
        public void DeleteContingencyIncidentByFirmId(int firmId, ITransactionHelper t) {
            var q = "DELETE FROM contingency_incident WHERE firm_id = " + DataHelper.GetParameterName("firmId");
            DapperHelper.Execute(q, new { firmId }, t);
        }

        /// <summary>
        /// Returns one row per non-deleted position of the firm whose employee and position have
        /// not ended, ordered by employee and then start date, so an employee with several
        /// positions appears several times. The end checks compare against GETDATE() including its
        /// time of day, unlike the date-only helpers. No start-date check applies, so future
        /// positions are included.
        /// </summary>
        public List<FirmEmployee> ListFirmEmployees(int firmId, ITransactionHelper t) {
            var q = @"
            SELECT DISTINCT ep.position_start_date as PositionStartDate, ep.position_end_date as PositionEndDate, ep.employee_id as EmployeeId, ep.position_id as positionId, external_employee_id as ExternalEmployeeId,
                CONCAT(emp.last_name, ' ', emp.first_name) as 'Name' FROM employee_position ep
            JOIN firma ON ep.company_id = firma.firma_nr
            JOIN employee emp ON emp.employee_id = ep.employee_id
            WHERE ep.deleted = 0 AND firma_nr = " + DataHelper.GetParameterName("firmId") + @"
                AND (emp.employee_end_date IS NULL OR emp.employee_end_date >= GETDATE())
                AND (ep.position_end_date IS NULL OR ep.position_end_date >= GETDATE())
            ORDER BY ep.employee_id ASC, ep.position_start_date ASC";
            return DapperHelper.Query<FirmEmployee>(q, new { firmId }, t).AsList();
        }
        
        /// <summary>
        /// Lists the firm's holders of one role, with priority and availability. The employee must
        /// be active today, and the JOIN drops roles whose employee row is missing. OUTER APPLY
        /// takes the highest status value over the employee's active positions, so a holder with no
        /// active position still appears, with a null status.
        /// </summary>
        public IEnumerable<ContingencyRoleOverview> GetFirmEmployeesWithRole(RoleInFirm role, int firmId, ITransactionHelper t) {
            string q = $@"
                SELECT role.employee_id, phone phone_nr, external_employee_id,
                CONCAT(e.last_name, ' ', e.first_name) full_name, priority, status
                FROM contingency_role role
                JOIN employee e ON e.employee_Id = role.employee_id
                OUTER APPLY (SELECT TOP 1
				    (CASE WHEN ans.status_stemp_kode = 1
                    THEN {(int)AreaManagerStatus.Available} ELSE {(int)AreaManagerStatus.NotAvailable} END) status
				    FROM ansatt_status ans
			        WHERE ans.ansatt_nr IN (
                        SELECT position_id FROM employee_position p
                        WHERE p.employee_id = e.employee_id
                        AND {SqlForPositionActiveTodayAndNotDeletedCheck("p")})
				    ORDER BY status DESC) ans
                WHERE firm_id = {DataHelper.GetParameterName("firmId")} AND role_in_firm = {DataHelper.GetParameterName("role")}
                AND {SqlForEmployeeActiveTodayCheck("e", allowEmployeeToNotExist: false)}";

            return DapperHelper.Query<ContingencyRoleOverview>(q, new { firmId, role }, t);
        }

        /// <summary>
        /// Per department name, counts the distinct employees with status code 1 on an active firm
        /// position, and how many of them have a check-in mark for this firm. An employee active in
        /// two departments counts in both, and departments sharing a name are merged. Unlike
        /// GetFirmEmployeesThatAreAtWork, no 'B1' stamping is required, so these totals can exceed
        /// that list.
        /// </summary>
        public IEnumerable<ContingencyDepartmentOverview> GetDepartmentContingencyOverview(int firmId, ITransactionHelper t) {
            var q = $@"
                SELECT avdeling_navn department_name,
                COUNT(DISTINCT e.employee_id) AS employee_count_in,
                COUNT(DISTINCT cemac.employee_id) AS employee_count_checked_at_meeting_point
                FROM avdeling a
                JOIN employee_position ep ON ep.department_id = a.avdeling_nr
                JOIN employee e ON e.employee_id = ep.employee_id
                JOIN ansatt_status ON ansatt_status.ansatt_nr = ep.position_id
                LEFT JOIN contingency_employee_marked_at_checkpoint cemac ON cemac.employee_id = e.employee_id
                    AND cemac.firm_id = {DataHelper.GetParameterName("firmId")}
                WHERE ansatt_status.status_stemp_kode = 1
                AND ep.company_id = {DataHelper.GetParameterName("firmId")}
                AND {SqlForPositionActiveTodayAndNotDeletedCheck("ep")}
                GROUP BY avdeling_navn";

            return DapperHelper.Query<ContingencyDepartmentOverview>(q, new { firmId }, t);
        }
        

        /// <summary>
        /// An open incident is one whose end_time is null. There is no ORDER BY, so if several are
        /// open, any one of them may come back; if none is open, the default is returned.
        /// </summary>
        public ContingencyIncident GetActiveIncidentForFirm(int firmId, ITransactionHelper t) {
            string q = @"
                SELECT *
                FROM contingency_incident
                WHERE firm_id = " + DataHelper.GetParameterName("firmId") + @"
                AND end_time IS NULL";
            return DapperHelper.QueryFirstOrDefault<ContingencyIncident>(q, new { firmId }, t);
        }

        public ContingencyIncident GetIncidentWithId(int incidentId, ITransactionHelper t) {
            string q = @"
                SELECT *
                FROM contingency_incident
                WHERE incident_id = " + DataHelper.GetParameterName("incidentId");
            return DapperHelper.QueryFirstOrDefault<ContingencyIncident>(q, new { incidentId }, t);
        }

        /// <summary>
        /// Opens an incident with a null end time, which is what GetActiveIncidentForFirm looks
        /// for; the positional VALUES must match the table's column order.
        /// </summary>
        public void StartIncidentForFirm(int firmId, DateTime startTime, ITransactionHelper t) {
            string q = "INSERT INTO contingency_incident VALUES (" + DataHelper.GetParameterName("firmId") + 
                ", " + DataHelper.GetParameterName("startTime") + ", NULL)";
            DapperHelper.Execute(q, new { firmId, startTime }, t);
        }

        /// <summary>
        /// Setting end_time closes the incident, so GetActiveIncidentForFirm no longer returns it.
        /// </summary>
        public void EndIncident(int incidentId, DateTime endTime, ITransactionHelper t) {
            string q = "UPDATE contingency_incident SET end_time = " + DataHelper.GetParameterName("endTime") +
                    " WHERE incident_id = " + DataHelper.GetParameterName("incidentId");
            DapperHelper.Execute(q, new { endTime, incidentId }, t);
        }

        /// <summary>
        /// True for a non-deleted position that started on or before today and ends today, later or
        /// never. The date casts mean a position ending today still counts for the whole day. The
        /// fragment ends in bare ANDs, so it must be combined with AND, as every caller here does.
        /// </summary>
        private string SqlForPositionActiveTodayAndNotDeletedCheck(string tableAlias) {
            return $@"(
                        {tableAlias}.position_end_date IS NULL OR {tableAlias}.position_end_date >= CAST(GETDATE() AS date))
                        AND {tableAlias}.position_start_date <= CAST(GETDATE() AS date)
                        AND {tableAlias}.deleted = 0";
        }

        /// <summary>
        /// Checks that the employee is active today, using the same date rules as for positions.
        /// With allowEmployeeToNotExist, a null employee_id also passes, which lets left-joined
        /// empty zone slots through. The result is parenthesized so that the OR stays local.
        /// </summary>
        private string SqlForEmployeeActiveTodayCheck(string tableAlias, bool allowEmployeeToNotExist) {
            string employeeToNotExistCheck = $"{tableAlias}.employee_id IS NULL";
            string employeeActiveTodayCheck = $@"(
                        {tableAlias}.employee_end_date IS NULL OR {tableAlias}.employee_end_date >= CAST(GETDATE() AS date))
                        AND {tableAlias}.employee_start_date <= CAST(GETDATE() AS date)";

            return allowEmployeeToNotExist ? $"({employeeToNotExistCheck} OR {employeeActiveTodayCheck})" : employeeActiveTodayCheck;
        }
    }
}
