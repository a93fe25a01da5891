/*
 * Writes and reads AML notification records. LogNotificationAsSent inserts one row into
 * aml_notification_log, and ListNotificationsSentOnDate reads back whole rows whose sent time
 * falls within one calendar day. ListAmlNotificationRecipients resolves positions to the employee
 * and department-manager contact details and the notification flags needed to send notices. Every
 * query runs through DapperHelper on the caller's ITransactionHelper, so commit and rollback stay
 * with the caller.
 */
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.DataAccess.AML
{
    [Log]
    public class AMLNotificationSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Inserts logentry for aml notifications
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="sent"></param>
        /// <param name="t"></param>
        public void LogNotificationAsSent(AMLNotificationLogCargo notification,DateTime sent, ITransactionHelper t)
        {
            // The id column is not supplied by this insert. Placeholder names come from
            // DataHelper.GetParameterName and must match the property names of the parameter
            // object below.
            var sql = @"INSERT INTO aml_notification_log (employee_id, position_id, created, notification_timestamp,
            violation_timestamp, violation_date, violation_type, notification_sent, employee_notified, managers_notified_count)
                VALUES (" + DataHelper.GetParameterName("EmployeeId") + "," + DataHelper.GetParameterName("PositionId") + "," + DataHelper.GetParameterName("Created") + "," + DataHelper.GetParameterName("NotificationTimestamp") + "," +
                    DataHelper.GetParameterName("ViolationTimeStamp") + "," + DataHelper.GetParameterName("ViolationDate") + "," + DataHelper.GetParameterName("ViolationType") + "," +
                    DataHelper.GetParameterName("sent") + "," + DataHelper.GetParameterName("EmployeeNotified") + "," + DataHelper.GetParameterName("ManagersNotifiedCount") + ")";
            // The sent value comes from the method argument, not from the cargo's own
            // NotificationSent, so the stored time is whatever the caller passes.
            var parameters = new DynamicParameters(new
            {
                EmployeeId=notification.EmployeeId,
                PositionId=notification.PositionId,
                Created=notification.Created,
                NotificationTimestamp=notification.NotificationTimestamp,
                ViolationTimeStamp=notification.ViolationTimeStamp,
                ViolationDate=notification.ViolationDate,
                ViolationType=notification.ViolationType,
                sent=sent,
                EmployeeNotified=notification.EmployeeNotified,
                ManagersNotifiedCount=notification.ManagersNotifiedCount
            });
            DapperHelper.Execute(sql, parameters, t);
        }

        /// <summary>
        /// Gets a list of all notifications sent on a given date
        /// </summary>
        /// <param name="date"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public List<AMLNotificationLogCargo> ListNotificationsSentOnDate(DateTime date, ITransactionHelper t)
        {
            string sql = @"SELECT * FROM aml_notification_log WHERE notification_sent BETWEEN " + DataHelper.GetParameterName("from") + " and " + DataHelper.GetParameterName("to");

            var startDate = date.Date;
            // Ends the range one millisecond before the next midnight, so the inclusive BETWEEN
            // covers exactly one day. For example, a date at 14:30 gives 00:00:00.000 to
            // 23:59:59.999 of that same day.
            var endDate = startDate.AddDays(1).AddMilliseconds(-1);
            var parameters = new
            {
                from = startDate,
                to = endDate,
            };

            // SELECT * means columns are mapped to AMLNotificationLogCargo by name, so a renamed
            // column leaves its property at its default.
            return DapperHelper.Query<AMLNotificationLogCargo>(sql, parameters, t).AsList();
        }

        public IEnumerable<AMLNotificationRecipientCargo> ListAmlNotificationRecipients(IEnumerable<long> positions, ITransactionHelper t)
        {
            var result = new List<AMLNotificationRecipientCargo>();
            // An empty position list returns the empty list at once, which also avoids building an
            // IN clause with no values.
            if (!positions.Any())
            {
                return result;
            }
            var inClause = SQLHelper.ExpandInClause("ep.position_id IN ({0}) ", positions);

            // Enabled flags fall back to 0 when an employee's or manager's setup has no row for
            // notification type 7. Each language falls back from user_settings to the setup
            // language code. The manager is the department's manager_employee_id, or
            // manager_ansatt_nr when that is NULL, joined to bruker for setup and to employee for
            // the email. Deleted positions are excluded.
            result = DapperHelper.Query<AMLNotificationRecipientCargo>($@"
            SELECT
            --employee info
            ep.employee_id, position_id, COALESCE(nEmployee.enabled, 0) AMLNotificationEmployeeEnabled,
            e.phone AS EmployeePhone, e.first_name,
            e.last_name, e.external_employee_id, COALESCE(usEmployee.language_code, aoEmployee.Spraakkode) employee_language,
            --manager info
            COALESCE(manager_employee_id, manager_ansatt_nr) manager_employee_id,
            COALESCE(nManager.enabled, 0) AMLNotificationManagerEnabled,
            em.email AS ManagerEmail, COALESCE(usBruker.language_code,aoManager.Spraakkode) manager_language
            FROM employee_position ep
            JOIN employee e ON ep.employee_id = e.employee_id
            JOIN avdeling a ON ep.department_id = a.avdeling_nr  --avdeling to get manager assigned to department
            LEFT JOIN bruker b ON COALESCE(manager_employee_id, manager_ansatt_nr) = b.bruker_ansatt_nr	--we need the bruker/user for assigned managers in order to check setup
            LEFT JOIN employee em ON COALESCE(manager_employee_id, manager_ansatt_nr) = em.employee_id -- we need the employee entry of managers to get their email (category warning uses the email ON the employee part, not the bruker/manager part of a manager, so we are doing the same here)
            LEFT JOIN ApplikasjonOppsett aoEmployee ON ep.setup_id = aoEmployee.OppsettId -- employee setup to get language code
            LEFT JOIN ApplikasjonOppsett_Notif nEmployee ON ep.setup_id = nEmployee.setup_id and nEmployee.notification_type = 7 -- is notification type enabled for AMLSMSWarning for employee
            LEFT JOIN ApplikasjonOppsett aoManager ON b.ApplikasjonsOppsettId = aoManager.OppsettId -- manager setup to get language code
            LEFT JOIN ApplikasjonOppsett_Notif nManager ON b.ApplikasjonsOppsettId = nManager.setup_id and nManager.notification_type = 7 -- is notification type enabled to AMLSMSWarning for bruker
			LEFT JOIN user_settings usEmployee ON e.employee_id = usEmployee.employee_id
			LEFT JOIN user_settings usBruker ON b.bruker_id = usBruker.manager_id
            WHERE({inClause})
            AND ep.deleted = 0
        ", transaction: t).AsList();
            return result;
        }
    }
}
