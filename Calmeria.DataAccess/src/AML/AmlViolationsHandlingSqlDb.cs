/*
 * Stores and reads the handling records for AML violations in aml_handle_violations, keyed by
 * employee and violation date, and reads the accumulated daily sums in aml_accumulated_sums that
 * flag those violations. ListEmployeeCalculatedViolations joins the two so that each flagged day
 * carries its handling comment and handler, if any. The insert, update and delete methods maintain
 * handling rows, and CheckIfViolationApprovalExists tests whether one exists. All statements run
 * on the caller's transaction, through DapperHelper or the inherited BatchInsert.
 */
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.AML;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Calmeria.DataAccess.AML
{
    [Log]
    public class AmlViolationsHandlingSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Updates every row with this employee and violation date; when none exists, nothing
        /// changes. No row is inserted here, so new records go through InsertAmlViolationsHandling.
        /// </summary>
        public void UpdateAmlViolationsHandling(AmlViolationsHandlingCargo cargo, ITransactionHelper t)
        {
            DapperHelper.Execute("UPDATE aml_handle_violations SET user_comment=" + DataHelper.GetParameterName("UserComment") + ",handled_by_user_id=" + DataHelper.GetParameterName("HandledByUserId") +
                ",handled_date_time=" + DataHelper.GetParameterName("HandledDateTime") + @"
                WHERE employee_id=" + DataHelper.GetParameterName("EmployeeId") + " AND violation_date=" + DataHelper.GetParameterName("ViolationDate"), new
                {
                    UserComment=cargo.UserComment,
                    HandledByUserId=cargo.HandledByUserId,
                    HandledDateTime=cargo.HandledDateTime,
                    EmployeeId=cargo.EmployeeId,
                    ViolationDate=cargo.ViolationDate
                }, t);
        }

        /// <summary>
        /// Rows are grouped into lists keyed by EmployeeId. Because employee_position is joined
        /// without picking one position, a handling row appears once for each non-deleted position
        /// of its employee, each copy carrying that position's department. An employee with no
        /// non-deleted position is absent.
        /// </summary>
        public Dictionary<int, List<EmployeeAmlViolationsHandlingCargo>> ListEmployeesWithViolationsHandling(ITransactionHelper t)
        {
            return DapperHelper.Query<EmployeeAmlViolationsHandlingCargo>(@"SELECT employee.employee_id, external_employee_id, first_name, last_name, avh.id,
                            avh.violation_date,avh.user_comment,avh.handled_by_user_id,avh.handled_date_time,avdeling.avdeling_nr AS DepartmentId,avdeling.avdeling_navn AS DepartmentName
                            FROM employee JOIN aml_handle_violations avh ON avh.employee_id = employee.employee_id
                            JOIN employee_position ON employee.employee_id = employee_position.employee_id 
                            JOIN avdeling on employee_position.department_id = avdeling.avdeling_nr
                            WHERE employee_position.deleted = 0", t).GroupBy(e => e.EmployeeId).ToDictionary(k => k.Key, v => v.Select(r => r).ToList());
        }

        public List<AmlCalculationViolationsCargo> ListEmployeeCalculatedViolations(List<int> employeeList, DateTimeInterval dates, ITransactionHelper t)
        {
            // string.Format puts the expanded employee IN clause at {0}. The date range is
            // inclusive at both ends, and only days with at least one violation flag equal to 1
            // are returned. The left join leaves the handling columns NULL for days nobody has
            // handled.
            return DapperHelper.Query<AmlCalculationViolationsCargo>(string.Format(@"SELECT aas.employee_id, aas.calculated_date, position_id, is_future_sum,overtime_today, overtime_current_week,
                overtime_cur_week_stipulated AS OvertimeCurrentWeekStipulated, overtime_4_weeks, overtime_26_weeks, overtime_52_weeks, 
                violation_overtime_1wk AS ViolationOvertime1Week, violation_overtime_4wk AS ViolationOvertime4Weeks, violation_overtime_26wk AS ViolationOvertime26Weeks,
                violation_overtime_52wk AS ViolationOvertime52Weeks,                workhours_today, workhours_current_week, workhours_8wk_avg_actual AS Workhours8WeeksAverageActual,
                workhours_8wk_avg_stipulated AS Workhours8WeeksAverageStipulated,violation_workhours_today, violation_workhours_week,
                violation_wrkh_week_stipulated AS ViolationWorkhoursWeekStipulated,violation_rest_day, violation_rest_day_hours, violation_rest_week, violation_rest_week_hours,
                workhours_26wk_avg AS Workhours26WeeksAverage,workhours_26wk_avg_stipulated AS Workhours26WeeksAverageStipulated, violation_rest_week_hours,
                workhours_52wk_avg AS Workhours52WeeksAverage,workhours_52wk_avg_stipulated AS Workhours52WeeksAverageStipulated, violation_26wk_avg AS Violation26WeeksAverage,
                violation_52wk_avg AS Violation52WeeksAverage,violation_workhours_8wk_avg AS ViolationWorkhours8WeeksAverage, setup_id, avh.violation_date, avh.user_comment,
                avh.handled_by_user_id, handled_date_time
                FROM aml_accumulated_sums aas LEFT JOIN aml_handle_violations avh ON avh.employee_id=aas.employee_id AND avh.violation_date=aas.calculated_date
                WHERE ({0}) AND aas.calculated_date BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @"
                AND (violation_overtime_1wk=1 OR violation_overtime_4wk=1 OR violation_overtime_26wk=1 OR violation_overtime_52wk=1
                OR violation_workhours_today=1 OR violation_workhours_week=1 OR violation_rest_day=1
                OR violation_rest_week=1 OR violation_26wk_avg=1 OR violation_52wk_avg=1 OR violation_workhours_8wk_avg=1)",
				SQLHelper.ExpandInClause("aas.employee_id IN ({0})", employeeList)),
                new { Start = dates.Start, End = dates.End }, t).AsList();
        }

        public Dictionary<int, int> ListSetupForEmployeesOnFirstDate(List<int> employeeIdList, System.DateTime date, ITransactionHelper transaction)
        {
            // A null or empty list returns an empty dictionary without querying.
            if (employeeIdList.IsNullOrEmpty())
            {
                return new Dictionary<int, int>();
            }

            var inClause = SQLHelper.ExpandInClause("employee_id IN ({0})", employeeIdList);
            // The aliases key and value let each row map onto KeyValuePair<int, int>. Only rows
            // whose calculated_date equals the given date are read, so employees with no sum on
            // that day are missing from the result.
            var setupIdForEmployeeList = DapperHelper.Query<KeyValuePair<int, int>>(@"SELECT employee_id as 'key',setup_id as 'value' FROM aml_accumulated_sums
                WHERE (" + inClause + ") AND calculated_date = @date"
                , new
                {
                    date = date
                }, transaction)
                .AsList();

            // ToDictionary throws if the query returns two rows for the same employee on that
            // date.
            var result = setupIdForEmployeeList.ToDictionary(x => x.Key, x =>
            {
                return x.Value;
            });

            return result;
        }

        public void InsertAmlViolationsHandling(List<AmlViolationsHandlingCargo> violationCargosList, ITransactionHelper transaction)
        {
            try
            {
                // Each cargo is projected to values in the same order as the column list; the two
                // orders must stay aligned.
                BatchInsert("INSERT INTO aml_handle_violations (employee_id,violation_date,user_comment,handled_by_user_id,handled_date_time)",
                    violationCargosList, violation => new List<object>
                    {
                        violation.EmployeeId,
                        violation.ViolationDate,
                        violation.UserComment,
                        violation.HandledByUserId,
                        violation.HandledDateTime,
                    }, 1, transaction);
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown with throw, so the original stack trace
                // reaches the caller and the transaction's outcome is decided there.
                LogHelper.GetTraceLogger(typeof(AmlViolationsHandlingSqlDb)).TraceCatch("Failure inserting multiple aml violation handlings", ex);
                throw;
            }
        }

        /// <summary>
        /// Removes all handling rows of the employee, whatever the violation date.
        /// </summary>
        public void DeleteAmlViolationsHandlingForEmployee(int employeeId, ITransactionHelper t)
        {
            DapperHelper.Execute("DELETE FROM aml_handle_violations WHERE employee_id = " + DataHelper.GetParameterName("employeeId"), new
            {
                employeeId = employeeId
            }, t);
        }

        public void DeleteTimeDataForAmlViolationsHandling(DateTime fromDate, DateTime toDate, ITransactionHelper t)
        {
            // BETWEEN includes rows on both fromDate and toDate.
            DapperHelper.Execute("DELETE FROM aml_handle_violations WHERE violation_date BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate"), new
            {
                fromDate = fromDate,
                toDate = toDate
            }, t);
        }

        public bool CheckIfViolationApprovalExists(int employeeId, DateTime violationDate, ITransactionHelper t)
        {
            // The SELECT yields 1 when a handling row exists for the employee and date, and no row
            // otherwise; the scalar is read as a bool.
            var resultRows = DapperHelper.ExecuteScalar<bool>("SELECT 1 FROM aml_handle_violations WHERE employee_id = " + DataHelper.GetParameterName("employeeId") + " and violation_date = " + DataHelper.GetParameterName("violationDate"),
                 new
                 {
                     employeeId = employeeId,
                     violationDate = violationDate
                 }, t);

            return resultRows;
        }
    }
}
