using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Shared;
using Calmeria.DataAccess.AML;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Email;
using Calmeria.Service.Grunndata;
using System;
using System.Collections.Generic;
using System.Linq;
using SmsNotifier;
using System.Globalization;
using Calmeria.Cargo;
using System.Text;

namespace Calmeria.Service.AML
{
	/// <summary>
	/// Sorting by ""Ansattnavn"" then ""EmployeeId"" then ""Dato""
	/// </summary>
	public class EmployeeNameComparer : IComparer<AmlResultatCargo>
	{
		/// <summary>
		/// Names are compared ordinally, so case and accents sort by character code rather than by
		/// culture.
		/// </summary>
		public int Compare(AmlResultatCargo x, AmlResultatCargo y)
		{
			int retur = string.CompareOrdinal(x.AnsattNavn, y.AnsattNavn);

			if (retur == 0)
			{
				if (x.EmployeeId == y.EmployeeId)
				{
					retur = 0;
				}
				else if (x.EmployeeId > y.EmployeeId)
				{
					retur = 1;
				}
				else
				{
					retur = -1;
				}
			}

			if (retur == 0)
			{
				if (x.Dato == y.Dato)
				{
					retur = 0;
				}
				else if (x.Dato > y.Dato)
				{
					retur = 1;
				}
				else
				{
					retur = -1;
				}
			}

			return retur;
		}
	}

	/// <summary>
	/// Sorting by ""AvdelingsNavn"" then ""Ansattnavn"" then ""AnsattNr"" then ""Dato""
	/// </summary>
	public class DepartmentNameComparer : IComparer<AmlResultatCargo>
	{
		/// <summary>
		/// Ties on department and name fall back to AnsattNr and then Dato, giving a stable order
		/// for one employee's rows.
		/// </summary>
		public int Compare(AmlResultatCargo x, AmlResultatCargo y)
		{
			int retur = string.CompareOrdinal(x.AvdelingNavn, y.AvdelingNavn);

			if (retur == 0)
			{
				retur = string.CompareOrdinal(x.AnsattNavn, y.AnsattNavn);
			}

			if (retur == 0)
			{
				if (x.AnsattNr == y.AnsattNr)
				{
					retur = 0;
				}
				else if (x.AnsattNr > y.AnsattNr)
				{
					retur = 1;
				}
				else
				{
					retur = -1;
				}
			}

			if (retur == 0)
			{
				if (x.Dato == y.Dato)
				{
					retur = 0;
				}
				else if (x.Dato > y.Dato)
				{
					retur = 1;
				}
				else
				{
					retur = -1;
				}
			}

			return retur;
		}
	}

	/// <summary>
	/// This class provides methods for a notification service that sends AML notifications to employees and/or managers.
	/// </summary>
	public class AMLNotificationService
	{
		/// <summary>
		/// The default number of minutes an employee will receive a warning before exceeding limits.
		/// </summary>
		private const int DEFAULT_WARNING_MINUTES = 2 * 60;

		private readonly Calmeria.Cargo.Shared.ITaskHandler _taskHandler;

		private readonly AMLNotificationSqlDb _amlNotificationSqlDb = new AMLNotificationSqlDb();
		private readonly RegistreringService _registreringService = new RegistreringService();
		private readonly GrunndataService _grunndataService = new GrunndataService();
		private readonly EmployeeService _employeeService = new EmployeeService();
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AMLNotificationService));

		public AMLNotificationService(ITaskHandler taskHandler)
		{
            // A null task handler is replaced by DefaultTaskHandler so calculations always have a
            // handler.
            _taskHandler = taskHandler ?? new DefaultTaskHandler();
        }

		/// <summary>
		/// Process and send a list of notifications to employees and/or managers with a warning about upcoming working and resting hour limit violations.
		/// Send the compiled list of employee ids to the calculation engine in order to evaluate. Send appropriate notifications to employees and managers. Log historical
		/// data to DB when notifications have been sent.
		/// </summary>
		/// <param name="currentTime">The current time. Usually DateTime.Now</param>
		public void ProcessNotifications(DateTime currentTime)
		{
			ProcessNotifications(currentTime, null);
		}

		internal void ProcessNotifications(DateTime currentTime, ITransactionHelper transaction)
		{
			Log.TraceEntry(currentTime, transaction);

			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				// All steps share one transaction, so a failure in any step aborts the whole run
				// when this method owns the transaction.
				var notificationsToSend = ListNotificationsToSend(currentTime, t);
				var messages = CreateNotifications(notificationsToSend, t);

				SendNotifications(messages.emailMessages, messages.smsMessages, t);
				// Notifications are logged even when sending failed, since SendNotifications
				// swallows send errors; the EmployeeNotified and ManagersNotifiedCount flags
				// record what actually went out. Logging them stops the same warning being sent
				// again the same day.
				LogNotificationsAsSent(notificationsToSend, t);

			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				// Only a transaction created here is aborted and finalized; a caller-supplied one
				// is left to the caller.
				if (transaction == null)
				{
					t.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Logs notifications as sent to DB for historical record.
		/// </summary>
		/// <param name="notifications"></param>
		public void LogNotificationsAsSent(List<AMLNotificationLogCargo> notifications)
		{
			LogNotificationsAsSent(notifications, null);
		}

		internal void LogNotificationsAsSent(List<AMLNotificationLogCargo> notifications, ITransactionHelper transaction)
		{
			Log.TraceEntry(new
			{
				notifications,
				transaction
			});

			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				foreach (AMLNotificationLogCargo notification in notifications)
				{
					// Every entry is stamped with the same clock time at which it is stored, not
					// currentTime.
					this._amlNotificationSqlDb.LogNotificationAsSent(notification, DateTime.Now, t);
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					t.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Checks the current wintid time to see if any employees are approaching exceeding AML limits, and prepares an array of notifications required.
		/// </summary>
		/// <returns>List of notifications to send to employees before they exceed AML limits.</returns>
		public List<AMLNotificationLogCargo> ListNotificationsToSend(DateTime currentTime)
		{
			return ListNotificationsToSend(currentTime, null);
		}

		internal List<AMLNotificationLogCargo> ListNotificationsToSend(DateTime currentTime, ITransactionHelper transaction)
		{
			Log.TraceEntry(new
			{
				currentTime,
				transaction
			});

			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			var toReturn = new List<AMLNotificationLogCargo>();

			try
			{
				//Parse Grunndata value into int. Must also successfully parse into int to check if within the parse range of an int
				if (!int.TryParse(_grunndataService.GetWtSystemValue(wtSystemNokkelEnum.aml_notification_warning_minutes, t)?.Value, out var warningMinutes))
				{
					warningMinutes = DEFAULT_WARNING_MINUTES;
				}

				// Example: at 13:00 with the default 120 minutes, any limit reached by 15:00
				// triggers a warning.
				var lowerLimit = currentTime.AddMinutes(warningMinutes);
				var toNotifyDictionary = FilterByPresenceAndAlreadySentNotifications(currentTime, t, lowerLimit);
				var sentToday = ListNotificationsSentOnDate(currentTime.Date, t);

				var toNotifyList = toNotifyDictionary.Values;

				foreach (var result in toNotifyList)
				{
					// When rest time is not the first violation only a working-hour warning is
					// added, even if a rest-time limit is also inside the window. When rest time
					// comes first, a working-hour warning is added too if that limit also lies
					// within the window and none was sent today.
					if (!result.IsRestingTimeViolationFirst)
					{
						toReturn.Add(CreateWorkhourNotification(result, warningMinutes));
					}
					else
					{
						toReturn.Add(CreateRestingTimeNotification(result, warningMinutes));
						if (result.WorkingHoursLimitHit != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && result.WorkingHoursLimitHit <= lowerLimit
							&& !sentToday.Any(x => x.EmployeeId == result.StateOfCurrentDay.EmployeeId && x.ViolationType != AMLViolationType.RestingTime))
						{
							toReturn.Add(CreateWorkhourNotification(result, warningMinutes));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					t.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(toReturn);
			return toReturn;
		}

		private Dictionary<int, AMLOnlineCalculationResult> FilterByPresenceAndAlreadySentNotifications(DateTime currentTime, ITransactionHelper t, DateTime triggerTime)
		{
			var presentPositionsList = _registreringService
				.ListAnsattStatusPresentPositions(currentTime, t)
				.Select(x => x.AnsattNr)
				.ToList();

			//The ListAnsattStatusPresentPositions returns position ids, but the calculation requires employee ids.
			var presentEmployeesList = _employeeService.GetEmployeeIdsFromPositionIds(presentPositionsList, t);

			var amlCalculationService = new AMLCalculationService(presentEmployeesList, currentTime.Date, _taskHandler);

			var calculationResultList = new List<AMLOnlineCalculationResult>(); 

			foreach (int employeeId in presentEmployeesList)
			{
				// A failing calculation for one employee is logged and skipped so the others are
				// still evaluated.
				try
				{
					calculationResultList.Add(amlCalculationService.CalculateLatestEmployeeState(employeeId, currentTime));
				}
				catch (Exception e)
				{
					Log.Error(string.Format("Unable to calculate wea results for employee {0}", employeeId), e);
				}
			}

			// An employee qualifies when either limit falls at or before triggerTime (now plus the
			// warning window). A null RestingTimeLimitHit or a WorkingHoursLimitHit equal to the
			// wintid minimum date means no such limit is pending. ToDictionary throws on a
			// duplicate EmployeeId, so two results for one employee would fail the whole run.
			var toNotify = calculationResultList.Where(x => (x.RestingTimeLimitHit != null && x.RestingTimeLimitHit <= triggerTime) ||
															 x.WorkingHoursLimitHit != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && x.WorkingHoursLimitHit <= triggerTime)
												.ToDictionary(x => x.StateOfCurrentDay.EmployeeId, y => y);

			// Grouping by employee lets RemoveIfAlreadySent count how many notifications each
			// employee already received today.
			var alreadySentNotifications = ListNotificationsSentOnDate(currentTime.Date, t).GroupBy(x => x.EmployeeId);

			//Removes if all notifications have been sent. Modifies toNotify
			RemoveIfAlreadySent(toNotify, alreadySentNotifications);

			return toNotify;
		}

		private void RemoveIfAlreadySent(Dictionary<int, AMLOnlineCalculationResult> toNotifyDictionary, IEnumerable<IGrouping<int, AMLNotificationLogCargo>> alreadySentNotifications)
		{
			foreach (var employeeNotifications in alreadySentNotifications)
			{
				if (toNotifyDictionary.TryGetValue(employeeNotifications.Key, out var employeeResult))
				{
					//Remove if both notifications have been sent
					if (employeeNotifications.Count() >= 2)
					{
						toNotifyDictionary.Remove(employeeNotifications.Key);
						continue;
					}

					// With exactly one logged entry, the employee is dropped only when the
					// earliest coming violation is of the same kind as the one already sent. If
					// the other kind is earlier, the employee stays and ListNotificationsToSend
					// adds only the kind not yet sent.
					var notification = employeeNotifications.First();
					switch (notification.ViolationType)
					{
						case AMLViolationType.WorkHours:
						case AMLViolationType.Overtime:
							// Working-hour notifications are always created as WorkHours, but
							// Overtime entries in the log are treated the same way.
							if (employeeResult.EarliestViolationTime == employeeResult.WorkingHoursLimitHit)
							{
								toNotifyDictionary.Remove(employeeNotifications.Key);
							}
							break;
						case AMLViolationType.RestingTime:
							if (employeeResult.RestingTimeLimitHit != null && employeeResult.EarliestViolationTime == employeeResult.RestingTimeLimitHit)
							{
								toNotifyDictionary.Remove(employeeNotifications.Key);
							}
							break;
					}
				}
			}
		}

		public (List<(string managerEmail, string body, IEnumerable<string> recipients, AMLNotificationLogCargo notification)> emailMessages, List<(string employeePhone, string body, AMLNotificationLogCargo notification)> smsMessages) CreateNotifications(List<AMLNotificationLogCargo> notifications)
		{
			return CreateNotifications(notifications, null);
		}

		internal (List<(string managerEmail, string body, IEnumerable<string> recipients, AMLNotificationLogCargo notification)> emailMessages, List<(string employeePhone, string body, AMLNotificationLogCargo notification)> smsMessages) CreateNotifications(List<AMLNotificationLogCargo> notifications, ITransactionHelper transaction)
        {
			Log.TraceEntry(new
			{
				notifications,
				transaction
			});

			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			var uniquePositionsToNotify = notifications.Select(x => x.PositionId);
			var amlNotificationRecipients = _amlNotificationSqlDb.ListAmlNotificationRecipients(uniquePositionsToNotify, t).ToList();

			var smsMessages = new List<(string employeePhone, string body, AMLNotificationLogCargo notification)>();
			var emailMessages = new List<(string managerEmail, string body, IEnumerable<string> recipients, AMLNotificationLogCargo notification)>();

			try
			{
				foreach (var notification in notifications)
				{
					try
					{
						//Each notification is associated with a position.
						var recipient = amlNotificationRecipients.SingleOrDefault(x => x.PositionId == notification.PositionId);
						if (recipient == null)
						{
							Log.Warn($"Found neither employee nor manager to sent AML notification to: {notification}");
							continue;
						}

						if (recipient.ShouldSendToEmployee)
						{
							var employeeBody = notification.ViolationType == AMLViolationType.RestingTime ?
								Resources.WinTid.ResourceManager.GetString("AMLNotificationWarningRestingtimeEmployeeSMS", new CultureInfo(recipient.EmployeeLanguage)) :
								Resources.WinTid.ResourceManager.GetString("AMLNotificationWarningWorkingtimeEmployeeSMS", new CultureInfo(recipient.EmployeeLanguage));
							// The SMS template takes the violation time as its only argument; the
							// manager template takes the employee name and then the violation
							// time.
							employeeBody = string.Format(employeeBody, notification.ViolationTimeStamp);
							smsMessages.Add((recipient.EmployeePhone, employeeBody, notification));
						}
						else
						{
							Log.Debug("AML notification not sent to employee, as the employee is not configured for AML notifications in the application setup, or does not have a phone number recorded.");
						}

						if (recipient.ShouldSendToManager)
						{
							//Two different types of messages. One for employees, one for their manager.
							var subject = notification.ViolationType == AMLViolationType.RestingTime ?
								Resources.WinTid.ResourceManager.GetString("AMLNotificationWarningRestingtimeManagerEmailSubject", new CultureInfo(recipient.ManagerLanguage)) :
								Resources.WinTid.ResourceManager.GetString("AMLNotificationWarningWorkingtimeManagerEmailSubject", new CultureInfo(recipient.ManagerLanguage));

							var name = $"{recipient.FirstName} {recipient.LastName}";

							var managerBody = notification.ViolationType == AMLViolationType.RestingTime ?
								Resources.WinTid.ResourceManager.GetString("AMLNotificationWarningRestingtimeManagerEmailBody", new CultureInfo(recipient.ManagerLanguage)) :
								Resources.WinTid.ResourceManager.GetString("AMLNotificationWarningWorkingtimeManagerEmailBody", new CultureInfo(recipient.ManagerLanguage));
							managerBody = string.Format(managerBody, name, notification.ViolationTimeStamp);
							// The tuple's first field, named managerEmail, holds the subject,
							// which is passed as the first argument to EmailService.Send.
							emailMessages.Add((subject, managerBody, new[] { recipient.ManagerEmail }, notification));
						}
						else
						{
							Log.Debug("AML notification not sent to manager, as the manager is not configured for AML notifications in the application setup, or does not have an e-mail address configured on the employee entry.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error sending AML notification {notification}", ex);
                    }
                }
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					t.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			var returnValue = (emailMessages, smsMessages);
			Log.TraceExit(returnValue);
			return returnValue;
		}

		private void SendNotifications(List<(string managerEmail, string body, IEnumerable<string> recipients, AMLNotificationLogCargo notification)> emailList, List<(string employeePhone, string body, AMLNotificationLogCargo notification)> smsList, ITransactionHelper transaction)
		{
			foreach (var message in smsList)
			{
				// Without SMS configuration the message is only logged and EmployeeNotified stays
				// false.
				if (SmsSender.IsConfigured())
				{
					try
					{
						SmsSender.Send(message.employeePhone, message.body);
						message.notification.EmployeeNotified = true;
					}
					catch (Exception e)
					{
						Log.Error($"Failed to send AML Notification SMS to employee id {message.notification.EmployeeId} at phone number {message.employeePhone}", e);
					}
				}
				else
				{
					Log.Warn($"Wintid is not configured to send SMS. AML notification SMS not sent to employee: {message.employeePhone}: {message.body}");
				}
			}

			using (EmailService emailService = new EmailService(transaction))
			{
				foreach (var message in emailList)
				{
					try
					{
						emailService.Send(message.managerEmail, message.body, message.recipients);
						// Counts successful e-mails so the log shows how many managers were
						// reached.
						message.notification.ManagersNotifiedCount += 1;
					}
					catch (Exception e)
					{
						Log.Error($"Failed to send AML Notification email to manager for employee id {message.notification.EmployeeId} at {message.recipients}", e);
					}
				}
			}
		}

        private AMLNotificationLogCargo CreateRestingTimeNotification(AMLOnlineCalculationResult result, int warningMinutes)
		{

			// The wintid minimum date stands for no pending rest limit; ViolationDate and
			// ViolationTimeStamp fall back to it the same way.
			var notificationTimeStamp = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			if (result.RestingTimeLimitHit != null)
			{
				// The notification timestamp is the moment the warning window opens. Example: a
				// rest limit at 22:00 with 120 warning minutes gives 20:00.
				notificationTimeStamp = ((DateTime)result.RestingTimeLimitHit).AddMinutes(-warningMinutes);
			}

			return new AMLNotificationLogCargo
			{
				Created = DateTime.Now,
				EmployeeId = result.StateOfCurrentDay.EmployeeId,
				NotificationTimestamp = notificationTimeStamp,
				PositionId = result.StateOfCurrentDay.PositionId,
				ViolationDate = result.DateForPotentialNextRestTimeViolation ?? PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
				ViolationType = AMLViolationType.RestingTime,
				ViolationTimeStamp = result.RestingTimeLimitHit ?? PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
			};
		}

		private AMLNotificationLogCargo CreateWorkhourNotification(AMLOnlineCalculationResult result, int warningMinutes)
		{
			var notificationTimeStamp = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			// Skips the subtraction when no working-hour limit is pending, which also avoids
			// subtracting from the minimum date.
			if (result.WorkingHoursLimitHit != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
			{
				notificationTimeStamp = result.WorkingHoursLimitHit.AddMinutes(-warningMinutes);
			}

			return new AMLNotificationLogCargo
			{
				Created = DateTime.Now,
				EmployeeId = result.StateOfCurrentDay.EmployeeId,
				NotificationTimestamp = notificationTimeStamp,
				PositionId = result.StateOfCurrentDay.PositionId,
				ViolationDate = result.DateCurrentTimeBelongsTo,
				ViolationType = AMLViolationType.WorkHours,
				ViolationTimeStamp = result.WorkingHoursLimitHit
			};
		}

		/// <summary>
		/// Lists all notifications sent on a given date.
		/// </summary>
		/// <param name="date">The date to list notifications for</param>
		/// <returns>A list of notifications sent on the given date.</returns>
		public List<AMLNotificationLogCargo> ListNotificationsSentOnDate(DateTime date)
		{
			return ListNotificationsSentOnDate(date, null);
		}

		internal List<AMLNotificationLogCargo> ListNotificationsSentOnDate(DateTime date, ITransactionHelper transaction)
		{
			Log.TraceEntry(date, transaction);

			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				var returnValue = this._amlNotificationSqlDb.ListNotificationsSentOnDate(date, t);
				Log.TraceExit(returnValue);

				return returnValue;
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					t.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}
		}

		/// <summary>
		/// Lists relevant details about the recipient of an AML SMS/E-mail notification
		/// </summary>
		/// <param name="positions">The positions to lists notifications for</param>
		/// <returns>A list of <see cref="AMLNotificationRecipientCargo"/>, containing contact information for the recipients of AML SMS/E-mail notifications.</returns>
		public IEnumerable<AMLNotificationRecipientCargo> ListAmlNotificationRecipients(IEnumerable<long> positions)
		{
			return ListAmlNotificationRecipients(positions, null);
		}

		internal IEnumerable<AMLNotificationRecipientCargo> ListAmlNotificationRecipients(IEnumerable<long> positions, ITransactionHelper transaction)
		{
			Log.TraceEntry(new
			{
				positions,
				transaction
			});

			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			IEnumerable<AMLNotificationRecipientCargo> returnValue;

			try
			{
				returnValue = this._amlNotificationSqlDb.ListAmlNotificationRecipients(positions, t);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					t.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(returnValue);

			return returnValue;
		}
	}
}
