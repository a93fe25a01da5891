/*
 * Creates inbox notifications that tell an employee a planned absence's approval status has
 * changed. SendApprovalChangeNotification first deletes the earlier approval notifications for the
 * same absence, or for the same recurrence group. It then maps the status to a notification type
 * and a localized text, builds the message and saves it through the shared NotificationService
 * instance. Both methods run inside TransactionWrapper with the caller's transaction, so the
 * delete and the save use the same transaction t. The absence Guid is stored as the message's
 * metadata string, and that string is what the delete filter matches on.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Notification;
using SupportLibrary.Data;
using Calmeria.Cargo.Ansatt;
using Calmeria.Service.Notification;
using static SupportLibrary.Data.DataHelper;
using System;
using System.Globalization;

namespace Calmeria.Service.Fravaer
{
	public class PlannedAbsenceNotificationService
	{
		private readonly NotificationService _notificationService = new NotificationService();

		/// <summary>
		/// The resource text in the locale's language (e.g. "nb-no").
		/// </summary>
		private static string GetTranslation(string resourceName, string locale)
		{
			// An unknown culture name makes the CultureInfo constructor throw, so locale must be a
			// valid culture name such as the one in the summary.
			return Resources.WinTid.ResourceManager.GetString(resourceName, new CultureInfo(locale));
		}

		internal void SendApprovalChangeNotification(FravaersPlanCargo absence, string absenceCodeName, EmployeeCargo employee, bool isRecurrence, string locale, ITransactionHelper transaction)
		{
			TransactionWrapper(transaction, t =>
			{
				// A recurrence is keyed by its GroupingGuid, so one notification covers the whole
				// series and replaces any earlier one for that series. A single absence is keyed
				// by its own UnikId.
				Guid absenceIdForNotification = isRecurrence ? absence.GroupingGuid : absence.UnikId;
				// Deleting before saving leaves the employee with only the latest approval
				// notification for this key.
				DeleteExistingApprovalNotifications(employee.EmployeeId, new List<Guid> { absenceIdForNotification }, t);

				NotificationTypeEnum notificationType;

				// Only Approved, Declined and NotApproved are mapped. Any other status throws
				// before anything is saved, but after the delete above has run within the
				// transaction.
				switch (absence.ApprovalStatus)
				{
					case AbsenceApprovalStatus.Approved:
						notificationType = NotificationTypeEnum.PlannedAbsenceApproved;
						break;
					case AbsenceApprovalStatus.Declined:
						notificationType = NotificationTypeEnum.PlannedAbsenceDeclined;
						break;
					case AbsenceApprovalStatus.NotApproved:
						notificationType = NotificationTypeEnum.PlannedAbsenceApprovalRemoved;
						break;
					default:
						throw new NotImplementedException("Unknown approval status for notification type mapping.");
				}

				string notificationText;
				switch (absence.ApprovalStatus)
				{
					case AbsenceApprovalStatus.Approved:
						// The wording depends on absence.IsPartOfRecurrentAbsence, while the Guid
						// and the date range depend on the isRecurrence argument.
						notificationText = absence.IsPartOfRecurrentAbsence ? GetTranslation("RecurringAbsenceApproved", locale) : GetTranslation("AbsenceApproved", locale);
						break;
					case AbsenceApprovalStatus.Declined:
						notificationText = absence.IsPartOfRecurrentAbsence ? GetTranslation("RecurringAbsenceDeclined", locale) : GetTranslation("AbsenceDeclined", locale);
						break;
					case AbsenceApprovalStatus.NotApproved:
						notificationText = absence.IsPartOfRecurrentAbsence ? GetTranslation("RecurringAbsenceApprovalRemoved", locale) : GetTranslation("AbsenceApprovalRemoved", locale);
						break;
					default:
						throw new NotImplementedException("Unknown approval status for notification text mapping.");
				}

				var reasonLabel = GetTranslation("Reason", locale);
				// Only a decline appends the reason, with the leading ". " that ends the bracketed
				// part.
				var reasonText = absence.ApprovalStatus == AbsenceApprovalStatus.Declined
					? $". {reasonLabel}: {absence.ApprovalChangeReason}"
					: string.Empty;
				// When isRecurrence is true the date range is left out, because the message then
				// stands for the whole series.
				var absenceDateRange = isRecurrence ? string.Empty : $" {ConvertToShortDateString(absence.FromDate)} - {ConvertToShortDateString(absence.ToDate)}";

				// A declined single absence gives "<text>: (<code> <from> - <to>). <Reason>:
				// <why>". An approved recurrence gives "<text>: (<code>)".
				var notificationContent = $"{notificationText}: ({absenceCodeName}{absenceDateRange}){reasonText}";
				// The link is the base URL followed by the enum member name, i.e. ".../Inbox".
				var navigationUrl = $"{_notificationService.GetMinWinTidBaseUrl(t)}/{Enum.GetName(typeof(WebHovedMenyEnum), WebHovedMenyEnum.Inbox)}";
				var sender = NotificationSender.CreateSuperUserSender(AuditLogService.GetIdentity().BrukerId);
				var recipient = NotificationRecipient.CreateEmployeeRecipient(employee.EmployeeId);
				var content = new SimpleMessageContent(notificationContent, notificationContent);
				// The time given to the message is the absence start date at FraKl's time of day,
				// or at midnight when FraKl is null. For example, a start of 3 March with FraKl
				// 08:30:00 gives 3 March 08:30:00.
				var fakeTime = absence.FraKl == null ? new DateTime(absence.FromDate.Year, absence.FromDate.Month, absence.FromDate.Day, 0, 0, 0) : new DateTime(absence.FromDate.Year, absence.FromDate.Month, absence.FromDate.Day, absence.FraKl.Hour, absence.FraKl.Minute, absence.FraKl.Second);
				// The metadata argument is the same Guid string that
				// DeleteExistingApprovalNotifications filters on.
				var notificationMessage = NotificationMessage.CreateNew(sender, recipient, content, notificationType, InboxActionType.OpenPage, navigationUrl, null, NotificationPushStatus.ShouldPush, absenceIdForNotification.ToString(), fakeTime);

				_notificationService.SaveNotificationToInbox(notificationMessage, t);
			});
		}

		/// <summary>
		/// Marks as deleted every approved, declined or approval-removed notification for this
		/// employee whose metadata matches one of absenceIds. The matches are collected first and
		/// then deleted in one call.
		/// </summary>
		internal void DeleteExistingApprovalNotifications(int employeeId, List<Guid> absenceIds, ITransactionHelper transaction)
		{
			TransactionWrapper(transaction, t =>
			{
				// The collection initializers add to the collections the filter already holds,
				// instead of replacing them.
				NotificationFilter filter = new NotificationFilter
				{
					RecipientEmployeeIdFilter = { employeeId },
					NotificationTypes = { NotificationTypeEnum.PlannedAbsenceApproved, NotificationTypeEnum.PlannedAbsenceApprovalRemoved, NotificationTypeEnum.PlannedAbsenceDeclined },
					Metadata = absenceIds.Select(id => id.ToString()).ToList()
				};

				var existingNotifications = _notificationService.ListNotificationMessages(filter, t);
				var notificationIdsToDelete = existingNotifications.Select(notif => notif.NotificationId).ToList();
				_notificationService.MarkNotificationsDeleted(notificationIdsToDelete, t);
			});
		}
	}
}
