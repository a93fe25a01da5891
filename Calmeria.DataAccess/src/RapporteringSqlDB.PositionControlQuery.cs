/*
 * Builds SQL for a position control report and fetches vacation transfer requests for a vacation
 * report. BuildPositionControlReportQuery picks table and column names for either calendar or
 * shiftplan schedules and limits the rows to the given position ids through a caller-supplied
 * SqlInPartHelper. It returns SQL text that still holds a date parameter the caller must bind.
 * GetVacationTransferRequestListForVacationReport creates its own in-clause helper, queries
 * through DapperHelper within the given transaction and returns the rows as a list.
 */
using SupportLibrary.Data;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Dapper;
using System.Data;
using Microsoft.Data.SqlClient;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Shared;
using Calmeria.Cargo.Sikkerhet;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(RapporteringSqlDB));
        /// <summary>
        /// Returns SQL only. The caller owns inPartHelper and must supply a value for the date
        /// parameter named by DataHelper.GetParameterName when executing the query.
        /// </summary>
        private string BuildPositionControlReportQuery(IEnumerable<long> positionIds, HourCounterTypeEnum selectionType, SqlInPartHelper inPartHelper)
        {
            string scheduleIdFieldName;
            string scheduleTableName;
            string scheduleCycleTableName;
            string scheduleIdFieldNameCycle;
            string calendarAssignmentDateFieldName;
            string scheduleMasterTableName;
            string scheduleNameFieldName;

            // CalendarHours selects the kalender tables, and every other selection type falls to
            // the shiftplan branch. Both branches set all seven names used below.
            if (selectionType == HourCounterTypeEnum.CalendarHours)
            {
                scheduleIdFieldName = "kalender_nr";
                scheduleCycleTableName = "calendar_cycle_hours";
                scheduleIdFieldNameCycle = "calendar_nr";
                scheduleTableName = "ansatt_kalender";
                calendarAssignmentDateFieldName = "ansatt_kalender_fra_dato";
                scheduleMasterTableName = "kalender";
                scheduleNameFieldName = "kalender_navn";
            }
            else
            {
                scheduleIdFieldName = "shiftplan_nr";
                scheduleCycleTableName = "shiftplan_cycle_hours";
                scheduleIdFieldNameCycle = "shiftplan_nr";
                scheduleTableName = "ansatt_shiftplan";
                calendarAssignmentDateFieldName = "from_date";
                scheduleMasterTableName = "shiftplan";
                scheduleNameFieldName = "[name]";
            }
            // Position ids are matched against the assignment table's ansatt_nr, which the join
            // below equates with ep.position_id.
            string positionIdParam = scheduleTableName + ".ansatt_nr";
            string positionInPart = inPartHelper.GetInPart<long>(positionIds, positionIdParam);
            #region Get cycle sql
            // Keeps rows whose average cycle hours differ from the position's expected weekly
            // hours by more than the tolerance, using only each position's latest assignment dated
            // on or before the date parameter. For example, 37.5 week hours at 80 percent gives
            // 30.00. An avg_cycle_hours of 28.5 then differs by 1.5, so the row is kept when
            // tolerance is null or 0 and dropped when it is 2. The join conditions exclude
            // positions with zero week hours or zero percentage.
            string cycleSql = string.Format(
            @"SELECT ep.position_id PositionId,employee.external_employee_id ExternalEmployeeId, ep.external_position_id ExternalPositionId,
                    {1}.{0} ScheduleId,position_in_percent CycleWorkingPercentage,
                    full_time_week_hours CycleFullTimeWeekHours, Coalesce(tolerance, 0) CycleTolerance, avg_cycle_hours CycleAverageHours, ep.week_work_hours PositionFullTimeWeekHours,
                    ep.working_percentage PositionWorkingPercentage,employee.last_name LastName,employee.first_name FirstName,ep.department_id DepartmentId,avdeling.avdeling_nr_alfa DepartmentIdAlpha,
                    avdeling.avdeling_navn DepartmentName, {8} ScheduleName
                    FROM {2} CycleTable JOIN {1} ON {1}.{0}=CycleTable.{3}
                    JOIN employee_position ep ON ep.position_id = {1}.ansatt_nr AND ep.week_work_hours > 0 AND ep.working_percentage > 0
                    JOIN employee ON employee.employee_id=ep.employee_id
                    JOIN avdeling ON avdeling.avdeling_nr = ep.department_id
                    JOIN {6} ON {6}.{0} = CycleTable.{3}
                    WHERE ({4})
                    AND ABS(ROUND(avg_cycle_hours, 2) - ROUND((ep.week_work_hours*ep.working_percentage)/100, 2)) > Coalesce(tolerance, 0)
                    AND {1}.{5} = (SELECT Max(AssignmentTable.{5})
                    FROM {1} AssignmentTable WHERE AssignmentTable.ansatt_nr = {1}.ansatt_nr AND AssignmentTable.{5}<={7})",
                    scheduleIdFieldName,             // 0
                    scheduleTableName,    // 1
                    scheduleCycleTableName,                // 2
                    scheduleIdFieldNameCycle,              // 3
                    positionInPart,             // 4
                    calendarAssignmentDateFieldName,        // 5
                    scheduleMasterTableName,    // 6
                    DataHelper.GetParameterName("date"),              // 7
                    scheduleNameFieldName);     // 8
            return cycleSql;
            #endregion
        }

        /// <summary>
        /// Loads vacation transfer requests for every EmployeeId in selectedEmployees, inside the
        /// given transaction.
        /// </summary>
        [Log]
        public List<VacationTransferRequestCargo> GetVacationTransferRequestListForVacationReport(EmployeeAssignmentCargoDictionaryList selectedEmployees, ITransactionHelper transaction) {
            // The using block disposes the in-clause helper once the list has been built and
            // returned.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, "GetVacationTransferRequestListForVacationReport")) {
                string inPart = inPartHelper.GetInPart(selectedEmployees.Values.Select(x => x.EmployeeId), "employee_id");
                string sql = $@"
                SELECT employee_id,requested_year,requested_date,requested_vacation_amount,approved_date,approved_by,user_comment
                FROM vacation_transfer_request
                WHERE {inPart}";
                // AsList materialises the Dapper result before the helper is disposed.
                return DapperHelper.Query<VacationTransferRequestCargo>(sql, transaction).AsList();
            }
        }
    }

}
