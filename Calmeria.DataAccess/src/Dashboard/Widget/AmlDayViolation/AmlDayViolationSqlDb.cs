/*
 * Maps employee id to phone number for employees holding any position returned by
 * position_assignments_calc for the given user; employees without a phone are skipped.
 */
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.DataAccess.Dashboard.Widget.AmlDayViolation {
    [Log]
    public class AmlDayViolationSqlDb: AbstractDataAccess {
        /*
         * Returns phone to EmployeeId
         */
        public Dictionary<int, string> ListEmployeePhoneMapForAssignedUsers(string userId, ITransactionHelper t) {
            // DISTINCT removes the repeats caused by employees with several assigned positions,
            // and each dynamic row's id and phone are cast into the dictionary.
            return DapperHelper.Query(@"
                SELECT DISTINCT employee.employee_id, employee.phone FROM employee
                JOIN employee_position ep ON ep.employee_id = employee.employee_id
                JOIN position_assignments_calc(@userId) pac ON pac.position_id = ep.position_id
                WHERE employee.phone IS NOT NULL ORDER BY employee.employee_id", new { userId }, t)
                .ToDictionary(row => (int)row.employee_id, row => (string)row.phone);
        }
    }
}
