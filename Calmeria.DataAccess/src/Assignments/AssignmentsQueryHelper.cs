/*
 * Holds SQL text for listing position ids assigned to managers.
 */
namespace Calmeria.DataAccess.Assignments
{
    public static class AssignmentsQueryHelper
    {
        /// <summary>
        /// Positions are kept when they have no manager or when the assigned user is their manager.
        /// The LEFT JOIN filters nothing, and the trailing space keeps appended text separate.
        /// </summary>
        public const string QueryForListAssignedPositionIdsForMultipleManagers = "SELECT pa.position_id FROM position_assignments_calc_all pa\r\n                JOIN employee e ON e.username = pa.user_id\r\n                JOIN employee_position ep\r\n                    ON ep.position_id = pa.position_id\r\n                    AND (ep.manager_employee_id IS NULL OR ep.manager_employee_id = e.employee_id)\r\n                LEFT JOIN avdeling a\r\n                    ON a.manager_ansatt_nr = e.employee_id\r\n                    AND ep.department_id = a.avdeling_nr\r\n                WHERE read_only = 0 ";
    }
}
