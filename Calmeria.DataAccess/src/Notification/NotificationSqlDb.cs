/*
 * Stores, reads and changes rows of the notification_inbox table through DapperHelper, each call
 * optionally inside the caller's transaction. New notifications go in through the inherited batch
 * insert. That insert gets the column names, per-row parameters and a callback that hands each new
 * notification_id back to its message. Reads share one column list and turn each row into a
 * NotificationMessageDto and then a NotificationMessage. Removal comes in two forms: a soft delete
 * that sets the deleted flag, which the list filter and the push query skip, and hard purges by
 * date or recipient. Push handling reads rows with status ShouldPush and changes that status
 * through SetNotificationsPushStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Notification;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.Notification
{
    [Log]
    public class NotificationSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Passed as BatchSize in the insert options built by BatchOptionsNotificationMessage.
        /// </summary>
        private readonly int BatchSize = 3;

        /// <summary>
        /// Column list shared by every SELECT in this class, so GetNotificationMessage,
        /// ListNotificationMessages and ListNotificationsThatShouldBePushed all read the same
        /// shape. Two columns are renamed on read: inbox_action becomes InboxActionType and
        /// action_parameters becomes InboxActionParameters. When adding a column, add it here and
        /// to the insert Properties together.
        /// </summary>
        private const string NotificationSelectPart = @"notification_id, sender_type, sender_employee_id, sender_bruker_id, sender_system_name, recipient_type, recipient_employee_id,
            recipient_bruker_id, sent_timestamp, notification_title, notification_content, read_timestamp, push_status, no_push_after, deleted,
            inbox_action InboxActionType, action_parameters InboxActionParameters, notification_type, metadata, expiry_datetime";

        /// <summary>
        /// Inserts all messages through the inherited batch insert, and the callback stores each
        /// generated id on its message through SetNewId. Unlike most methods here, the transaction
        /// is not nullable.
        /// </summary>
        public void SaveNotificationsToInbox(List<NotificationMessage> messages, ITransactionHelper transaction)
        {
            BatchInsertAndSetItemIds(BatchInsertOptions<NotificationMessage, int>.FromBase(BatchOptionsNotificationMessage, messages, (setup, newId) => setup.SetNewId(newId)), transaction);
        }


        /// <summary>
        /// An expression-bodied property, so a new options object is built on each access.
        /// Properties and GetParametersFromObject hold 19 entries each, in the same order, column
        /// for value, so add or move a column in both. Nullable values fall back to DBNull.Value so
        /// the column gets SQL NULL. Enums (sender and recipient type, push status, inbox action,
        /// notification type) are stored as their ToString names, which is why the queries below
        /// compare against names such as ShouldPush.
        /// </summary>
        private BatchOptions<NotificationMessage> BatchOptionsNotificationMessage =>
            new()
            {
                BatchSize = BatchSize,
                Properties =
                   [
                        "sender_type",
                        "sender_employee_id",
                        "sender_bruker_id",
                        "sender_system_name",
                        "recipient_type",
                        "recipient_employee_id",
                        "recipient_bruker_id",
                        "sent_timestamp",
                        "notification_title",
                        "notification_content",
                        "read_timestamp",
                        "push_status",
                        "no_push_after",
                        "deleted",
                        "inbox_action",
                        "action_parameters",
                        "notification_type",
                        "metadata",
                        "expiry_datetime"
                   ],
                GetParametersFromObject = cargo =>
                [
                    DataHelper.GetParameter("SenderType", cargo.Sender.SenderType.ToString()),
                    DataHelper.GetParameter("SenderEmployeeId", (object?)cargo.Sender.EmployeeId ?? DBNull.Value),
                    DataHelper.GetParameter("SenderBrukerId", (object?)cargo.Sender.BrukerId ?? DBNull.Value),
                    DataHelper.GetParameter("SenderSystemName", (object?)cargo.Sender.SenderSystemName ?? DBNull.Value),

                    DataHelper.GetParameter("RecipientType", cargo.Recipient.RecipientType.ToString()),
                    DataHelper.GetParameter("RecipientEmployeeId", (object?)cargo.Recipient.EmployeeId ?? DBNull.Value),
                    DataHelper.GetParameter("RecipientBrukerId", (object?)cargo.Recipient.BrukerId ?? DBNull.Value),

                    DataHelper.GetParameter("Sent", cargo.Sent),
                    DataHelper.GetParameter("Title", cargo.Content.Title),
                    DataHelper.GetParameter("Content", cargo.Content.Content),

                    DataHelper.GetParameter("ReadTimestamp", (object?)cargo.ReadTimestamp ?? DBNull.Value),
                    DataHelper.GetParameter("PushStatus", cargo.PushStatus.ToString()),
                    DataHelper.GetParameter("DoNotPushAfter", (object?)cargo.DoNotPushAfter ?? DBNull.Value),
                    DataHelper.GetParameter("Deleted", cargo.Deleted),
                    DataHelper.GetParameter("InboxActionType", (object?)cargo.InboxActionType?.ToString() ?? DBNull.Value),
                    DataHelper.GetParameter("InboxActionParameters", (object?)cargo.InboxActionParameters ?? DBNull.Value),
                    DataHelper.GetParameter("NotificationType", cargo.NotificationType.ToString()),
                    DataHelper.GetParameter("Metadata", (object?)cargo.Metadata ?? DBNull.Value),
                    DataHelper.GetParameter("ExpiryDateTime", (object?)cargo.ExpiryDateTime ?? DBNull.Value)
                ],
                IdProperty = "notification_id",
                TableName = "notification_inbox"
            };

        /// <summary>
        /// Returns null when no row has the id; otherwise the single row is mapped through the DTO.
        /// </summary>
        public NotificationMessage? GetNotificationMessage(int notificationId, ITransactionHelper? transaction)
        {
            var sql = $@"
                SELECT {NotificationSelectPart}
                FROM notification_inbox
                WHERE notification_id = {DataHelper.GetParameterName("notificationId")}";
            var dto = DapperHelper.QuerySingleOrDefault<NotificationMessageDto>(sql, new { notificationId }, transaction);
            return dto?.ToNotificationMessage();
        }

        public void SetNotificationsPushStatus(NotificationPushStatus pushStatus, List<int> notifications,
            ITransactionHelper? transaction)
        {
            // The id list is bound as one parameter written right after IN, with no parentheses in
            // the SQL, leaving its expansion into a value list to the query layer. The status is
            // stored as its enum name, matching the insert.
            var sql = @$"UPDATE notification_inbox SET push_status = {DataHelper.GetParameterName("pushStatus")} WHERE notification_id in {DataHelper.GetParameterName("notifications")}";
            var queryParameters = new { pushStatus = pushStatus.ToString(), notifications };
            DapperHelper.Execute(sql, queryParameters, transaction);
        }

        public void SetNotificationsRead(List<int> notifications, ITransactionHelper? transaction)
        {
            // The read_timestamp IS NULL condition keeps the first read time. Calling again on
            // already-read ids changes nothing, and in a mixed list only the unread rows get the
            // current time.
            var sql = @$"UPDATE notification_inbox SET read_timestamp = {DataHelper.GetParameterName("ReadTimestamp")} WHERE notification_id IN {DataHelper.GetParameterName("notifications")} AND read_timestamp IS NULL";
            var queryParameters = new { ReadTimestamp = TimeProvider.CurrentTime.Now(), notifications };
            DapperHelper.Execute(sql, queryParameters, transaction);
        }

        public void MarkNotificationsDeleted(List<int> notificationIds, ITransactionHelper? transaction)
        {
            // Soft delete: rows stay with deleted = 1. ListNotificationMessages hides them unless
            // the filter sets IncludeDeleted, the push query skips them, and only the Purge
            // methods remove rows.
            var sql = $"UPDATE notification_inbox set deleted = 1 where notification_id in {DataHelper.GetParameterName("notificationIds")}";
            var queryParameters = new { notificationIds };
            DapperHelper.Execute(sql, queryParameters, transaction);
        }

        public IEnumerable<NotificationMessage> ListNotificationMessages(NotificationFilter filter, ITransactionHelper? transaction)
        {
            var (sqlConditions, queryParameters) = GetNotificationFilterConditionsAndParameters(filter);
            // Newest first; notification_id DESC breaks ties between notifications sent at the
            // same timestamp, so the order is fixed.
            var sql = $@"SELECT {NotificationSelectPart}
                           FROM notification_inbox WHERE {sqlConditions}
                           ORDER BY sent_timestamp DESC, notification_id DESC";
            var dtos = DapperHelper.Query<NotificationMessageDto>(sql, queryParameters, transaction);
            // Select is deferred, so each DTO is converted only when the caller enumerates the
            // result.
            return dtos.Select(x => x.ToNotificationMessage());
        }

        public void PurgeAllNotificationsOlderThanDate(DateTime cutoffDate, ITransactionHelper? transaction)
        {
            // Strict less-than, so a notification sent exactly at cutoffDate stays. Rows go
            // whatever their deleted or read state.
            var sql = @$"DELETE FROM notification_inbox WHERE sent_timestamp < {DataHelper.GetParameterName("cutoffDate")}";
            var queryParameters = new { cutoffDate };
            DapperHelper.Execute(sql, queryParameters, transaction);
        }

        public void PurgeNotificationForRecipientBrukerList(List<string> brukerIdList, ITransactionHelper? transaction)
        {
            // Hard delete of every row addressed to any of the given brukerIds; rows those users
            // sent are kept.
            var sql = $"DELETE FROM notification_inbox WHERE recipient_bruker_id in {DataHelper.GetParameterName("brukerIdList")}";
            var queryParameters = new { brukerIdList };
            DapperHelper.Execute(sql, queryParameters, transaction);
        }

        public void PurgeNotificationForRecipientEmployeeIdList(List<int> employeeIdList, ITransactionHelper? transaction)
        {
            // Same as the brukerId purge but keyed on recipient_employee_id; sender columns are
            // not checked.
            var sql = $"DELETE FROM notification_inbox WHERE recipient_employee_id in {DataHelper.GetParameterName("employeeIdList")}";
            var queryParameters = new { employeeIdList };
            DapperHelper.Execute(sql, queryParameters, transaction);
        }

        public IEnumerable<NotificationMessage> ListNotificationsThatShouldBePushed(ITransactionHelper? transaction,
            int maxCount = 1)
        {
            // maxCount is an int, so it is written straight into TOP rather than bound. Rows
            // qualify when not deleted, with status ShouldPush, and with no_push_after either null
            // or at or after now, so a deadline equal to the current time still counts. There is
            // no ORDER BY, so which matching rows TOP returns is left to the database.
            var sql = @$"SELECT TOP {maxCount} {NotificationSelectPart}
                FROM notification_inbox WHERE deleted=0 AND push_status = {DataHelper.GetParameterName("pushStatus")} AND (no_push_after IS null OR no_push_after >= {DataHelper.GetParameterName("currentDate")} )";
            var queryParameters = new { pushStatus = NotificationPushStatus.ShouldPush.ToString(), currentDate = TimeProvider.CurrentTime.Now() };
            var dtos = DapperHelper.Query<NotificationMessageDto>(sql, queryParameters, transaction);
            return dtos.Select(x => x.ToNotificationMessage());
        }

        /// <summary>
        /// Builds the WHERE text and its parameters for ListNotificationMessages; each active
        /// filter appends one " AND ..." clause and adds its values to the same DynamicParameters.
        /// Example: IncludeDeleted false, UnreadOnly true, IncludeExpired true and nothing else set
        /// gives "1=1 AND deleted = " plus the deleted parameter plus " AND read_timestamp is
        /// null". The only parameter is then deleted = Bool2Int(false).
        /// </summary>
        private (string, DynamicParameters) GetNotificationFilterConditionsAndParameters(NotificationFilter filter)
        {
            var queryConditions = new System.Text.StringBuilder();
            // The always-true start lets every later clause begin with " AND" and leaves a valid
            // condition when no filter applies.
            queryConditions.Append("1=1");
            var parameterList = new DynamicParameters();

            if (!filter.IncludeDeleted)
            {
                queryConditions.Append($" AND deleted = {DataHelper.GetParameterName("deleted")}");
                parameterList.Add("deleted", DataHelper.Bool2Int(false));
            }

            // A missing MinDate and one equal to the DATETIME_MINVALUE_FOR_WINTID sentinel both
            // mean no lower bound; any other value gives an inclusive bound.
            if (filter.MinDate.HasValue && filter.MinDate.Value != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                queryConditions.Append($" AND sent_timestamp >= {DataHelper.GetParameterName("minDate")}");
                parameterList.Add("minDate", filter.MinDate);
            }

            // Mirrors the lower bound: no value or the DATETIME_MAXVALUE_FOR_WINTID sentinel means
            // no upper bound, otherwise inclusive.
            if (filter.MaxDate.HasValue && filter.MaxDate.Value != PublicConstants.DATETIME_MAXVALUE_FOR_WINTID())
            {
                queryConditions.Append($" AND sent_timestamp <= {DataHelper.GetParameterName("maxDate")}");
                parameterList.Add("maxDate", filter.MaxDate);
            }

            // Null and empty lists both add no condition, so an empty list means any recipient,
            // not none; the three id filters below follow the same rule.
            if (filter.RecipientEmployeeIdFilter is { Count: > 0 })
            {
                queryConditions.Append($" AND recipient_employee_id in {DataHelper.GetParameterName("recipientEmployeeIdFilter")}");
                parameterList.Add("recipientEmployeeIdFilter", filter.RecipientEmployeeIdFilter);
            }

            if (filter.SenderEmployeeIdFilter is { Count: > 0 })
            {
                queryConditions.Append($" AND sender_employee_id in {DataHelper.GetParameterName("senderEmployeeIdFilter")}");
                parameterList.Add("senderEmployeeIdFilter", filter.SenderEmployeeIdFilter);
            }

            if (filter.RecipientBrukerIdFilter is { Count: > 0 })
            {
                queryConditions.Append($" AND recipient_bruker_id in {DataHelper.GetParameterName("recipientBrukerIdFilter")}");
                parameterList.Add("recipientBrukerIdFilter", filter.RecipientBrukerIdFilter);
            }

            if (filter.SenderBrukerIdFilter is { Count: > 0 })
            {
                queryConditions.Append($" AND sender_bruker_id in {DataHelper.GetParameterName("senderBrukerIdFilter")}");
                parameterList.Add("senderBrukerIdFilter", filter.SenderBrukerIdFilter);
            }

            // Needs no parameter; unread means read_timestamp is still null, the state that
            // SetNotificationsRead changes.
            if (filter.UnreadOnly)
            {
                queryConditions.Append($" AND read_timestamp is null");
            }

            if (filter.ShouldBePushedOnly)
            {
                // This repeats the selection rules of ListNotificationsThatShouldBePushed: the
                // status is ShouldPush, no_push_after is null or not yet passed, and the row is not
                // deleted. Keep the two methods in step.
                queryConditions.Append($" AND push_status = {DataHelper.GetParameterName("shouldBePushedOnlyPushStatus")} AND (no_push_after IS NULL OR no_push_after >= {DataHelper.GetParameterName("shouldBePushedOnlyNow")}) AND deleted = 0");
                parameterList.Add("shouldBePushedOnlyPushStatus", NotificationPushStatus.ShouldPush.ToString());
                // The clock is read separately from the expiry check below, so the two conditions
                // may use slightly different times.
                parameterList.Add("shouldBePushedOnlyNow", TimeProvider.CurrentTime.Now());
            }

            if (!filter.IncludeExpired)
            {
                var now = TimeProvider.CurrentTime.Now();
                // Strict greater-than, so a notification whose expiry equals now counts as
                // expired, while a no_push_after equal to now still counts as pushable.
                queryConditions.Append(" AND (expiry_datetime IS NULL OR expiry_datetime > @includeExpiredNow)");
                parameterList.Add("includeExpiredNow", now);
            }

            if (!filter.NotificationTypes.IsNullOrEmpty())
            {
                // The helper fills {0} with one placeholder per value and returns matching
                // parameters named from "notification_type". These are copied into the shared
                // DynamicParameters so one object carries every value. Types are compared by their
                // enum names, the form the insert stores.
                var expandNotification = SQLHelper.ExpandInClauseAndParameterList(
                    " AND notification_type IN ({0})",
                    filter.NotificationTypes.Select(type => type.ToString()), "notification_type");
                queryConditions.Append(expandNotification.Query);
                expandNotification.Parameters.ForEach(p =>
                    parameterList.Add(p.ParameterName, p.Value));
            }

            if (!filter.Metadata.IsNullOrEmpty())
            {
                // Same expansion for metadata values, which must match the column exactly.
                var expandClause = SQLHelper.ExpandInClauseAndParameterList(
                    " AND metadata IN ({0})",
                    filter.Metadata, "metadata");
                queryConditions.Append(expandClause.Query);
                expandClause.Parameters.ForEach(p =>
                    parameterList.Add(p.ParameterName, p.Value));
            }
            return (queryConditions.ToString(), parameterList);
        }

        /// <summary>
        /// When changing a user's brukerId, must update notification_inbox table, sender_bruker_id column
        /// </summary>
        public void ChangeNotificationSenderBrukerId(string oldBrukerId, string newBrukerId, ITransactionHelper? transaction)
        {
            // Moves every row with the old sender id to the new one; rows where the user is the
            // recipient are handled by ChangeNotificationRecipientBrukerId.
            var sql = $"UPDATE notification_inbox SET sender_bruker_id = {DataHelper.GetParameterName("newBrukerId")} WHERE sender_bruker_id = {DataHelper.GetParameterName("oldBrukerId")}";
            DapperHelper.Execute(sql, new { newBrukerId, oldBrukerId }, transaction);
        }

        /// <summary>
        /// When changing a user's brukerId, must update notification_inbox table, recipient_bruker_id column
        /// </summary>
        public void ChangeNotificationRecipientBrukerId(string oldBrukerId, string newBrukerId, ITransactionHelper? transaction)
        {
            // Counterpart of the sender rename; sender_bruker_id is left as it is.
            var sql = $"UPDATE notification_inbox SET recipient_bruker_id = {DataHelper.GetParameterName("newBrukerId")} WHERE recipient_bruker_id = {DataHelper.GetParameterName("oldBrukerId")}";
            DapperHelper.Execute(sql, new { newBrukerId, oldBrukerId }, transaction);
        }

        public void ChangeNotificationSenderEmployeeId(int oldEmployeeId, int newEmployeeId, ITransactionHelper? transaction)
        {
            // Same rename for sender employee ids; recipient_employee_id is not touched.
            var sql = $"UPDATE notification_inbox SET sender_employee_id = {DataHelper.GetParameterName("newEmployeeId")} WHERE sender_employee_id = {DataHelper.GetParameterName("oldEmployeeId")}";
            DapperHelper.Execute(sql, new { newEmployeeId, oldEmployeeId }, transaction);
        }
    }

    /// <summary>
    /// Row shape for web_push_registration as read by
    /// WebPushSqlDb.ListWebPushRegistrationsForEmployee, which turns each row into a
    /// WintidWebPushRegistrationCargo. Being internal, it is visible only inside this assembly.
    /// </summary>
    internal class WebPushRegistrationDto
    {
        public int RegistrationId { get; set; }
        public int EmployeeId { get; set; }
        public DateTime LastChanged { get; set; }
        public string Endpoint { get; set; }
        public DateTime? ExpirationTime { get; set; }
        public string Key { get; set; }
        public string Auth { get; set; }
        public string UserAgent { get; set; }
        public string Description { get; set; }
        public string VapidPublicKey { get; set; }
    }
}
