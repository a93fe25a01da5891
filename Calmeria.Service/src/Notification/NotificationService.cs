/*
 * Routes notification inbox operations (saving, reading, listing, marking, purging and reassigning
 * notifications) from callers to a notification SQL data-access object, with each operation run
 * through DataHelper.TransactionWrapper. Each public method passes a null transaction to an
 * internal overload, while the internal overloads accept a caller's transaction and hand the
 * wrapper's transaction to the data layer. The one piece of state kept between calls is a base URL
 * read through GrunndataService and held per instance, which is used to build links to a single
 * notification.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.Logging;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Notification;
using Calmeria.DataAccess.Notification;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;

namespace Calmeria.Service.Notification
{
	[Log]
	public class NotificationService
	{
		/// <summary>
		/// Both collaborators are created per service instance, so every NotificationService holds
		/// its own data-access and Grunndata objects.
		/// </summary>
		private readonly NotificationSqlDb _notificationSqlDb = new NotificationSqlDb();
		private readonly GrunndataService _grunndataService = new GrunndataService();
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(NotificationService));

		/// <summary>
		/// Cache for the base URL, filled on the first GetUrlToNotificationInbox call that finds it
		/// empty. An empty lookup result is not kept, so the lookup is retried on each later call
		/// until a value is found.
		/// </summary>
		private string MinWinTidBaseUrl { get; set; }

		public void SaveNotificationToInbox(NotificationMessage message)
		{
			SaveNotificationToInbox(message, null);
		}

		internal void SaveNotificationToInbox(NotificationMessage message, ITransactionHelper transaction)
		{
			// The nested save reuses the transaction object given to this lambda, so the check and
			// the insert run inside the same wrapper call.
			DataHelper.TransactionWrapper(transaction, t =>
			{
				if (message.IsNew)
				{
					// A single new message goes through the batch path as a one-element list, so
					// single and bulk saves share the same SQL code.
					SaveNotificationsToInbox(new List<NotificationMessage>(1) { message }, t);
				}
				else
				{
					throw new NotImplementedException("Can't update existing yet... consider implementing support for it.");
				}
			});
		}

		internal void SaveNotificationsToInbox(List<NotificationMessage> messages, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.SaveNotificationsToInbox(messages, t));
		}

		public NotificationMessage GetNotificationMessage(int notificationId)
		{
			return GetNotificationMessage(notificationId, null);
		}

		internal NotificationMessage GetNotificationMessage(int notificationId, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.GetNotificationMessage(notificationId, t));
		}

		public void SetNotificationsPushStatus(NotificationPushStatus pushStatus, List<int> notifications)
		{
			SetNotificationsPushStatus(pushStatus, notifications, null);
		}

		public void SetNotificationsPushStatus(NotificationPushStatus pushStatus, List<int> notifications, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.SetNotificationsPushStatus(pushStatus, notifications, t));
		}

		public void MarkNotificationsRead(List<int> notifications)
		{
			MarkNotificationsRead(notifications, null);
		}

		internal void MarkNotificationsRead(List<int> notifications, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.SetNotificationsRead(notifications, t));
		}

		public void MarkNotificationsDeleted(List<int> notifications)
		{
			MarkNotificationsDeleted(notifications, null);
		}

		internal void MarkNotificationsDeleted(List<int> notificationIds, ITransactionHelper transaction)
		{
			// Null or empty id lists return before the wrapper is entered, so no database call is
			// made. The other marking and purging methods have no such guard.
			if (notificationIds == null || notificationIds.Count == 0)
			{
				return;
			}
			DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.MarkNotificationsDeleted(notificationIds, t));
		}

		public void PurgeAllNotificationsForEmployee(List<int> employeeIdList)
		{
			PurgeAllNotificationsForEmployee(employeeIdList, null);
		}

		internal void PurgeAllNotificationsForEmployee(List<int> employeeIdList, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.PurgeNotificationForRecipientEmployeeIdList(employeeIdList, t));
		}

		public void PurgeAllNotificationsForBruker(List<string> brukerIdList)
		{
			PurgeAllNotificationsForBruker(brukerIdList, null);
		}

		internal void PurgeAllNotificationsForBruker(List<string> brukerIdList, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.PurgeNotificationForRecipientBrukerList(brukerIdList, t));
		}

		public void PurgeAllNotificationsOlderThanDate(DateTime cutoffDate)
		{
			PurgeAllNotificationsOlderThanDate(cutoffDate, null);
		}

		internal void PurgeAllNotificationsOlderThanDate(DateTime cutoffDate, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.PurgeAllNotificationsOlderThanDate(cutoffDate, t));
		}

		public IEnumerable<NotificationMessage> ListNotificationMessages(NotificationFilter filter = null)
		{
			return ListNotificationMessages(filter, null);
		}

		internal IEnumerable<NotificationMessage> ListNotificationMessages(NotificationFilter filter, ITransactionHelper transaction)
		{
			// A null filter is swapped for NotificationFilter.DefaultFilter before the query, so
			// the data layer never receives null here.
			if (filter == null)
				filter = NotificationFilter.DefaultFilter;
			
			return DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.ListNotificationMessages(filter, t));
		}

		public IEnumerable<NotificationMessage> ListNotificationsThatShouldBePushed(int maxCount = 1)
		{
			return ListNotificationsThatShouldBePushed(null, maxCount);
		}

		/// <summary>
		/// The transaction comes first here because maxCount is optional, and C# requires optional
		/// parameters to come last.
		/// </summary>
		internal IEnumerable<NotificationMessage> ListNotificationsThatShouldBePushed(ITransactionHelper transaction, int maxCount = 1)
		{
			return DataHelper.TransactionWrapper(transaction, t => _notificationSqlDb.ListNotificationsThatShouldBePushed(t, maxCount));
		}

		public string GetUrlToNotificationInbox(int notificationId)
		{
			return GetUrlToNotificationInbox(notificationId, null);
		}

		[Log]
		internal string GetUrlToNotificationInbox(int notificationId, ITransactionHelper transaction)
		{
			// The lookup runs only while the cached value is empty, so a found URL costs one query
			// per service instance.
			if (string.IsNullOrEmpty(MinWinTidBaseUrl))
				MinWinTidBaseUrl = DataHelper.TransactionWrapper(transaction, t => GetMinWinTidBaseUrl(t));

			// Without a base URL, a relative link is returned; for id 42 this gives
			// "Notification?id=42".
			if (string.IsNullOrEmpty(MinWinTidBaseUrl))
				return string.Format("Notification?id={0}", notificationId);

			// With base B, id 42 gives "B/Notification?id=42"; a trailing slash in B would produce
			// a double slash.
			return string.Format("{0}/Notification?id={1}", MinWinTidBaseUrl, notificationId);
		}

		public string GetMinWinTidBaseUrl()
		{
			return GetMinWinTidBaseUrl(null);
		}

		internal string GetMinWinTidBaseUrl(ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t =>
			{
				// Starts as an empty string, so a null system-value record yields "" and not a
				// null reference.
				var minWinTidBaseUrl = string.Empty;
				var minWinTidBaseUrlValue = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.minwintid_base_url, t);
				if (minWinTidBaseUrlValue != null)
				{
					minWinTidBaseUrl = minWinTidBaseUrlValue.Value;
				}
				return minWinTidBaseUrl;
			});
		}

		public void ChangeBrukerIdOnNotifications(string oldBrukerId, string newBrukerId)
		{
			ChangeBrukerIdOnNotifications(oldBrukerId, newBrukerId, null);
		}

		internal void ChangeBrukerIdOnNotifications(string oldBrukerId, string newBrukerId, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t =>
			{
				// Sender and recipient ids are changed in the same wrapper call, so both updates
				// share one transaction.
				_notificationSqlDb.ChangeNotificationSenderBrukerId(oldBrukerId, newBrukerId, t);
				_notificationSqlDb.ChangeNotificationRecipientBrukerId(oldBrukerId, newBrukerId, t);
			});
		}

		public void ReplaceNotificationSenderBrukerIdWithResigned(string brukerId)
		{
			ReplaceNotificationSenderBrukerIdWithResigned(brukerId, null);
		}

		internal void ReplaceNotificationSenderBrukerIdWithResigned(string brukerId, ITransactionHelper transaction)
		{
			// Only the sender id is replaced, with the fixed string "user_resigned"; recipient ids
			// are left unchanged.
			DataHelper.TransactionWrapper(transaction, t => { _notificationSqlDb.ChangeNotificationSenderBrukerId(brukerId, "user_resigned", t); });
		}

		/// <summary>
		/// Unlike the other public methods, this one takes the transaction directly and has no
		/// overload without it.
		/// </summary>
		public void ReplaceNotificationSenderEmployeeIdWithResigned(int employeeId, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t => { _notificationSqlDb.ChangeNotificationSenderEmployeeId(employeeId, -999, t); });
		}
	}
}
