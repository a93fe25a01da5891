/*
 * Data access for the vacation_transfer_request table through DapperHelper, with every statement
 * run inside the caller's ITransactionHelper. Each statement is built by concatenating SQL text
 * with placeholders from DataHelper.GetParameterName. The anonymous object passed alongside must
 * carry a property for each placeholder name, since Dapper binds parameters by property name.
 * Update and single-row read identify a request by employee_id and requested_year, while deletes
 * work per employee, per requested_date range, or both. Two list queries return pending requests
 * visible to a manager and the requests of a set of employees for one year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Fravaer
{
    [Log]
    public class VacationTransferRequestSqlDb
    {
        /// <summary>
        /// Inserts one row. The anonymous object's snake_case property names are the placeholder
        /// names, so renaming one side without the other leaves a placeholder unbound.
        /// </summary>
        public void InsertVacationTransferRequest(VacationTransferRequestCargo request, ITransactionHelper transaction)
        {
            DapperHelper.Execute(@"
                INSERT INTO vacation_transfer_request (
                    employee_id,requested_year,requested_date,requested_vacation_amount,approved_date,approved_by,user_comment)
                VALUES (" + DataHelper.GetParameterName("employee_id") + "," + DataHelper.GetParameterName("requested_year") + "," + DataHelper.GetParameterName("requested_date") + @",
                    " + DataHelper.GetParameterName("requested_vacation_amount") + "," + DataHelper.GetParameterName("approved_date") + @",
                    " + DataHelper.GetParameterName("approved_by") + "," + DataHelper.GetParameterName("user_comment") + ")",
                new
                {
                    employee_id = request.EmployeeId,
                    requested_year = request.RequestedYear,
                    requested_date = request.RequestedDate,
                    requested_vacation_amount = request.RequestedVacationAmount,
                    approved_date = request.ApprovedDate,
                    approved_by = request.ApprovedBy,
                    user_comment = request.UserComment
                }, transaction);
        }

        /// <summary>
        /// Overwrites date, amount, approval fields and comment on the row matching EmployeeId and
        /// RequestedYear. Here the placeholders use the cargo's PascalCase property names, which
        /// the projected anonymous object keeps. The affected-row count is not inspected.
        /// </summary>
        public void UpdateVacationTransferRequest(VacationTransferRequestCargo request, ITransactionHelper transaction)
        {
            DapperHelper.Execute(@"
                UPDATE vacation_transfer_request SET requested_date=" + DataHelper.GetParameterName("RequestedDate") +
                                 ",requested_vacation_amount= " + DataHelper.GetParameterName("RequestedVacationAmount") + @",
                approved_date= " + DataHelper.GetParameterName("ApprovedDate") + ",approved_by= " + DataHelper.GetParameterName("ApprovedBy") +
                                 ",user_comment= " + DataHelper.GetParameterName("UserComment") + @"
                WHERE employee_id= " + DataHelper.GetParameterName("EmployeeId") + " AND requested_year= " + DataHelper.GetParameterName("RequestedYear"),
                new
                {
                    request.RequestedDate,
                    request.RequestedVacationAmount,
                    request.ApprovedDate,
                    request.ApprovedBy,
                    request.UserComment,
                    request.EmployeeId,
                    request.RequestedYear
                }, transaction);
        }

        /// <summary>
        /// Reads the request for one employee and year. The placeholder names match the method's
        /// parameter names, which the anonymous object picks up by projection.
        /// </summary>
        public VacationTransferRequestCargo GetVacationTransferRequest(int employeeId, int requestedYear, ITransactionHelper transaction)
        {
            return DapperHelper.QuerySingleOrDefault<VacationTransferRequestCargo>(@"
                SELECT employee_id,requested_year,requested_date,requested_vacation_amount,approved_date,approved_by,user_comment
                FROM vacation_transfer_request
                WHERE employee_id = " + DataHelper.GetParameterName("employeeId") + " AND requested_year = " + DataHelper.GetParameterName("requestedYear"),
                new
                {
                    employeeId,
                    requestedYear
                }, transaction);
        }

        /// <summary>
        /// Removes every request of the employee, whatever the year. The placeholder is named
        /// employee, so the anonymous property is renamed to match.
        /// </summary>
        public void DeleteVacationTransferRequest(int employeeId, ITransactionHelper transaction)
        {
            DapperHelper.Execute(@"DELETE FROM vacation_transfer_request WHERE employee_id = " + DataHelper.GetParameterName("employee"),
                new
                {
                employee = employeeId
                }, transaction);
        }

        /// <summary>
        /// Deletes within one employee and a requested_date range. SQL BETWEEN includes both ends,
        /// so if to is midnight at the start of the last day, a request at that exact instant is
        /// deleted but one later that same day is not.
        /// </summary>
        public void DeleteVacationTransferRequestForEmployeeBetweenDates(int employeeId, DateTime from, DateTime to, ITransactionHelper transaction)
        {
            DapperHelper.Execute(@"DELETE FROM vacation_transfer_request WHERE employee_id =" + DataHelper.GetParameterName("employee") + " AND requested_date BETWEEN "
                                             + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate"),
                new
                {
                    employee = employeeId,
                    fromDate = from,
                    toDate = to
                }, transaction);
        }

        /// <summary>
        /// Same inclusive range rule as the per-employee variant, but applied across all employees.
        /// </summary>
        public void DeleteVacationTransferRequestBetweenDates(DateTime from, DateTime to, ITransactionHelper transaction)
        {
            DapperHelper.Execute(@"DELETE FROM vacation_transfer_request WHERE requested_date BETWEEN "
                + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate"),
                                new
                                {
                                    fromDate = from,
                                    toDate = to
                                }, transaction);
        }

        /// <summary>
        /// Lists unapproved requests for the year of date, among employees on positions returned by
        /// position_assignments_calc for the manager's user id.
        /// </summary>
        public List<VacationTransferRequestDisplayCargo> GetPendingVacationTransferRequestsForManagerOnDate(string managerUserId, DateTime date, ITransactionHelper transaction)
        {
            // The same date is bound three times under different names, one for each placeholder.
            // The position must have started by that date and not ended before it, the employee
            // must not have ended before it, and the assignment must not be read-only. requestYear
            // is date.Year, so any date in year Y selects requested_year Y.
            return DapperHelper.Query<VacationTransferRequestDisplayCargo>(@"
                        select vtr.*, e.first_name, e.last_name, e.vacation_counted_in_days,
                            e.vacation_allowance_current, e.vacation_taken, e.vacation_remaining
                        from position_assignments_calc(" + DataHelper.GetParameterName("userId") + @") pac
                        inner join employee_position ep on pac.position_id = ep.position_id
                        inner join employee e on ep.employee_id = e.employee_id
                        inner join vacation_transfer_request vtr on e.employee_id = vtr.employee_id
                        WHERE
                           ep.deleted = 0
                        and pac.read_only = 0
                        and (ep.position_start_date <= " + DataHelper.GetParameterName("posStartDate") + @")
                        and (ep.position_end_date is null or ep.position_end_date >= " + DataHelper.GetParameterName("posEndDate") + @")
                        and (e.employee_end_date is null or e.employee_end_date >= " + DataHelper.GetParameterName("empEndDate") + @")
                        and vtr.approved_date is null
                        and vtr.requested_year = " + DataHelper.GetParameterName("requestYear"),
                     new
                     {
                         userId = managerUserId,
                         posStartDate = date,
                         posEndDate = date,
                         empEndDate = date,
                         requestYear = date.Year
                     }, transaction).ToList();
        }

        public List<VacationTransferRequestCargo> ListVacationTransferRequestsForTheSelectedEmployeesAndYear(List<int> employeeIds, int year,
            ITransactionHelper transaction)
        {
            // SqlInPartHelper builds the employee_id filter. It is created with the caller's
            // transaction and disposed when the using block ends.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 100, "ListVacationTransferRequestsForTheSelectedEmployeesAndYear"))
            {
                // For a null or empty list the helper is not asked for an in-part, and inPart is
                // set to an empty string.
                string inPart = employeeIds.IsNullOrEmpty() ? "" : inPartHelper.GetInPart(employeeIds, "employee_id");
                // AsList materialises the rows before the using block disposes the helper.
                return DapperHelper.Query<VacationTransferRequestCargo>(@"
                SELECT employee_id,requested_year,requested_date,requested_vacation_amount,approved_date,approved_by,user_comment
                FROM vacation_transfer_request WHERE requested_year = " + DataHelper.GetParameterName("year") + " " + "AND " + inPart, new { year },
                    transaction).AsList();
            }
        }
    }
}
