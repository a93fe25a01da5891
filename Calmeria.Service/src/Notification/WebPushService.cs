/*
 * Manages browser web push state: the VAPID key pair stored as wt_system values and the
 * per-employee push subscriptions held by WebPushSqlDb. Each public method hands a null
 * transaction to an internal or public overload, and most of those run their work through
 * DataHelper.TransactionWrapper so a caller can join an existing transaction. Key handling and
 * subscription cleanup are linked: when a key is missing, every registration is deleted before a
 * new pair is generated, because existing subscriptions would not match the new key.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Notification.WebPush;
using Calmeria.DataAccess.Notification;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System.Linq;
using WebPush;

namespace Calmeria.Service.Notification
{
	[Log]
	public class WebPushService : AbstractService
	{
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(WebPushService));
		private readonly GrunndataService _grunndataService = new GrunndataService();
		private readonly WebPushSqlDb _webPushSqlDb = new WebPushSqlDb();
		/// <summary>
		/// VAPID contact subject, put on every VapidDetails this service returns, whether the keys
		/// were loaded or newly generated.
		/// </summary>
		private const string Subject = "mailto:notifications@push-sender.example";

		public VapidDetails EnsureVapidKeysExist()
		{
			return EnsureVapidKeysExist(null);
		}

		/// <summary>
		/// If either key is blank or absent, both are replaced, so a lone surviving public key is
		/// discarded rather than reused with a fresh private key.
		/// </summary>
		internal VapidDetails EnsureVapidKeysExist(ITransactionHelper transaction)
		{
			var publicKey = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.vapid_publickey, transaction);
			var privateKey = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.vapid_privatekey, transaction);
			VapidDetails vapidDetails;
			if (string.IsNullOrWhiteSpace(publicKey?.Value) || string.IsNullOrWhiteSpace(privateKey?.Value))
			{
				Log.Info("VAPID keys for web push are missing or invalid. Removing old registrations and regenerating keys.");

				// Delete outdated web push subscriptions
				DeleteAllWebPushRegistrations(transaction);

				vapidDetails = CreateVapidKeys(transaction);
			}
			else
			{
				// The subject is left null here and filled in below for both branches.
				vapidDetails = new VapidDetails(null, publicKey.Value, privateKey.Value);
			}
			vapidDetails.Subject = Subject;  // Always set the subject
			return vapidDetails;
		}

		public void SaveWebPushRegistration(WintidWebPushRegistrationCargo registration)
		{
			SaveWebPushRegistration(registration, null);
		}

		/// <summary>
		/// A new registration first removes any row with the same endpoint, so re-subscribing a
		/// browser moves it to the current employee instead of duplicating it. Updates skip that
		/// delete and rely on the existing row's identity.
		/// </summary>
		internal void SaveWebPushRegistration(WintidWebPushRegistrationCargo registration, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t =>
			{
				if (registration.IsNew)
				{
					// New registrations are stored with a new ID. Delete any existing registration with the same
					// endpoint to ensure that the same web push information can only be linked to one employee.
					_webPushSqlDb.DeleteByEndpoint(registration.WebPushRegistration.Endpoint, t);

					_webPushSqlDb.SaveNewWebPushRegistration(registration, t);
				}
				else
				{
					_webPushSqlDb.UpdateExistingWebPushRegistration(registration, t);
				}
			});
		}

		public void DeleteWebPushRegistrationByEndpoint(string endpoint)
		{
			DeleteWebPushRegistrationByEndpoint(endpoint, null);
		}

		internal void DeleteWebPushRegistrationByEndpoint(string endpoint, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t =>
			{
				_webPushSqlDb.DeleteByEndpoint(endpoint, t);
			});
		}

		public void DeleteAllWebPushRegistrationsForEmployee(int employeeId)
		{
			DeleteAllWebPushRegistrationsForEmployee(employeeId, null);
		}

		internal void DeleteAllWebPushRegistrationsForEmployee(int employeeId, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t =>
			{
				_webPushSqlDb.DeleteAllWebPushRegistrationsForEmployee(employeeId, t);
			});
		}

		public int DeleteAllWebPushRegistrations()
		{
			return DeleteAllWebPushRegistrations(null);
		}

		/// <summary>
		/// The count is written from inside the lambda into the captured local, so it can be logged
		/// and returned after the wrapper finishes.
		/// </summary>
		internal int DeleteAllWebPushRegistrations(ITransactionHelper transaction)
		{
			Log.Info("Removing ALL Web Push registrations from the database");
			int countDeleted = 0;
			DataHelper.TransactionWrapper(transaction, t =>
			{
				countDeleted = _webPushSqlDb.DeleteAllWebPushRegistrations(t);
			});
			Log.Info($"{countDeleted} registrations removed.");
			return countDeleted;
		}

		/// <summary>
		/// Old values are deleted before saving so each key is written fresh. Both saves use the
		/// caller's transaction directly, without a TransactionWrapper, so with a null transaction
		/// each call stands on its own.
		/// </summary>
		private VapidDetails CreateVapidKeys(ITransactionHelper transaction)
		{
			DeleteVapidKeysFromWtSystem(transaction);
			var vapidDetails = VapidHelper.GenerateVapidKeys();
			vapidDetails.Subject = Subject;
			_grunndataService.SaveWtSystemValue(new WtSystemCargo(wtSystemNokkelEnum.vapid_publickey, vapidDetails.PublicKey), transaction);
			_grunndataService.SaveWtSystemValue(new WtSystemCargo(wtSystemNokkelEnum.vapid_privatekey, vapidDetails.PrivateKey), transaction);
			Log.Info("VAPID keys for Web Push generated and stored in wt_system.");
			return vapidDetails;
		}

		private void DeleteVapidKeysFromWtSystem(ITransactionHelper transaction)
		{
			GrunndataService.DeleteWtSystemValue(wtSystemNokkelEnum.vapid_publickey, transaction);
			GrunndataService.DeleteWtSystemValue(wtSystemNokkelEnum.vapid_privatekey, transaction);

		}

		public IEnumerable<WintidWebPushRegistrationCargo> ListWebPushRegistrationsForEmployee(int employeeId)
		{
			return ListWebPushRegistrationsForEmployee(employeeId, null);
		}

		/// <summary>
		/// Public overload that lets callers such as IsWebPushEnabledForEmployee pass their own
		/// transaction.
		/// </summary>
		public IEnumerable<WintidWebPushRegistrationCargo> ListWebPushRegistrationsForEmployee(int employeeId, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t => _webPushSqlDb.ListWebPushRegistrationsForEmployee(employeeId, t));
		}

		/// <summary>
		/// Only 4xx results are removed; for example a 410 Gone deletes that endpoint, while a 500
		/// leaves the registration in place. Deletes go straight to WebPushSqlDb with the given
		/// transaction, not through a wrapper.
		/// </summary>
		public void RemoveFailedPushRegistrations(List<WebPushException> webPushExceptions, ITransactionHelper transaction)
		{
			// A 4xx response indicates a permanent failure (gone, bad endpoint, invalid payload, etc.)
			foreach (var failedRegistration in webPushExceptions
						 .Where(x => (int)x.StatusCode >= 400 && (int)x.StatusCode <= 499)
						 .Select(x => x.PushSubscription.Endpoint))
			{
				_webPushSqlDb.DeleteByEndpoint(failedRegistration, transaction);
				Log.Debug("Removed endpoint due to 4xx error: " + failedRegistration);
			}
		}

		public bool IsWebPushEnabled()
		{
			return IsWebPushEnabled(null);
		}

		internal bool IsWebPushEnabled(ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t =>
			{
				var webPushEnabledSetting = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.web_push_enabled, t);
				// A missing setting counts as disabled, not as an error.
				return webPushEnabledSetting != null && webPushEnabledSetting.Enabled;
			});
		}

		public bool IsWebPushEnabledForEmployee(int employeeId)
		{
			return IsWebPushEnabledForEmployee(employeeId, null);
		}

		internal bool IsWebPushEnabledForEmployee(int employeeId, ITransactionHelper transaction)
		{
			// Currently simple existence check of an active registration
			return DataHelper.TransactionWrapper(transaction, t =>
			{
				// True when at least one of the employee's registrations passes Active(); an
				// employee with no registrations gets false.
				return ListWebPushRegistrationsForEmployee(employeeId, t).Active().Any();
			});
		}
	}
}
