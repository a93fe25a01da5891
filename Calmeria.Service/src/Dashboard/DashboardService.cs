/*
 * Dashboard setups are saved, deleted and assigned to the current user, widget references to
 * departments and absence statistics setups are checked, and each change is recorded in the audit
 * log. Each public method opens its own TransactionWrapper, calls an internal overload with it and
 * completes it. Internal overloads take an ITransactionHelper so that callers can chain several
 * steps into one transaction. The current user comes from the logging context on each access.
 */
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.DataAccess.Dashboard;
using Calmeria.DataAccess.Dashboard.Widget;

namespace Calmeria.Service.Dashboard
{
	[SupportLibrary.Logging.Log]
	public partial class DashboardService : AbstractService
	{
		/// <summary>
		/// Identity attached to every audit entry; when the constructor receives null it is taken
		/// from AuditLogService.GetIdentity.
		/// </summary>
		private readonly AuditIdentity _identity;
		/// <summary>
		/// Read from LogAttribute on every access rather than stored, so each call uses the user
		/// current at that moment.
		/// </summary>
		private string UserId => LogAttribute.GetUserId();

		private readonly DashboardSqlDb _dashboardSqlDb = new DashboardSqlDb();
		private readonly WidgetSqlDb _widgetSqlDb = new WidgetSqlDb();

		private readonly AuditLogService _auditLogService = new AuditLogService();
		
		public DashboardService(AuditIdentity identity = null)
		{
			_identity = identity ?? AuditLogService.GetIdentity();
		}

		/// <summary>
		/// Complete is reached only if the inner call returns; an exception leaves the transaction
		/// uncompleted when the using block disposes it.
		/// </summary>
		public bool IsDepartmentUsedByWidgets(int departmentId)
		{
			using (var transaction = new TransactionWrapper())
			{
				var isUsedByWidgets = IsDepartmentUsedByWidgets(departmentId, transaction);
				transaction.Complete();

				return isUsedByWidgets;
			}
		}
		
		/// <summary>
		/// Work task widgets are checked first, and the waiting call query runs only when none of
		/// them use the department.
		/// </summary>
		internal bool IsDepartmentUsedByWidgets(int departmentId, ITransactionHelper transaction)
		{
			var isDepartmentUsedByWorkTaskWidgets = _widgetSqlDb.IsDepartmentUsedByWorkTaskWidgets(departmentId, transaction);
			if (isDepartmentUsedByWorkTaskWidgets)
			{
				return true;
			}

			var isDepartmentUsedByWaitingCallWidgets = _widgetSqlDb.IsDepartmentUsedByWaitingCallWidgets(departmentId, transaction);
			return isDepartmentUsedByWaitingCallWidgets;
		}
		
		public bool IsAbsenceStatisticsSetupUsedByWidgets(int setupId)
		{
			using (var transaction = new TransactionWrapper())
			{
				var isUsedByWidgets = IsAbsenceStatisticsSetupUsedByWidgets(setupId, transaction);
				transaction.Complete();

				return isUsedByWidgets;
			}
		}
		
		/// <summary>
		/// Returns true at the first widget kind that references the setup, so the graph widget
		/// query runs only when no statistics widget uses it.
		/// </summary>
		internal bool IsAbsenceStatisticsSetupUsedByWidgets(int setupId, ITransactionHelper transaction)
		{
			var isUsedByAbsenceStatisticsWidgets = _widgetSqlDb.IsStatisticsSetupUsedByAbsenceStatisticsWidgets(setupId, transaction);
			if (isUsedByAbsenceStatisticsWidgets)
			{
				return true;
			}
			
			var isUsedByAbsenceGraphWidgets = _widgetSqlDb.IsStatisticsSetupUsedByAbsenceGraphWidgets(setupId, transaction);
			if (isUsedByAbsenceGraphWidgets)
			{
				return true;
			}
			
			return false;
		}

		public void DeleteDashboardSetup(int setupId)
		{
			using (var transaction = new TransactionWrapper())
			{
				DeleteDashboardSetup(setupId, transaction);
				transaction.Complete();
			}
		}
		
		internal void DeleteDashboardSetup(int setupId, ITransactionHelper transaction)
		{
			_dashboardSqlDb.DeleteDashboardSetup(setupId, UserId, transaction);
			
			// The deletion and its audit entry share one transaction, so both are kept or both are
			// dropped.
			_auditLogService.Log(AuditEventType.DashboardSetupDeleted, _identity, $"DashboardSetup={setupId}", transaction);
		}

		public int SaveDashboardSetup(DashboardSetup setup)
		{
			using (var transaction = new TransactionWrapper())
			{
				var setupId = SaveDashboardSetup(setup, transaction);
				transaction.Complete();

				return setupId;
			}
		}
		
		internal int SaveDashboardSetup(DashboardSetup setup, ITransactionHelper transaction)
		{
			var setupId = _dashboardSqlDb.Save(setup, UserId, transaction);

			// A SetupId of 0 marks a new setup; the audit entry logs the id returned by Save, so a
			// new setup is logged under its generated id.
			var eventType = setup.SetupId == 0 ? AuditEventType.DashboardSetupCreated : AuditEventType.DashboardSetupChanged;
			_auditLogService.Log(eventType, _identity, $"DashboardSetup={setupId}", transaction);

			return setupId;
		}

		public void SaveUsersDashboardSetupId(int? setupId)
		{
			using (var transaction = new TransactionWrapper())
			{
				SaveUsersDashboardSetupId(setupId, transaction);
				transaction.Complete();
			}
		}
		
		internal void SaveUsersDashboardSetupId(int? setupId, ITransactionHelper transaction)
		{
			// Match compares the stored explicit choice with the requested id; with no stored
			// choice, a null request gives ExplicitNull and any other request gives Default.
			var state = _dashboardSqlDb.GetUsersExplicitDashboardSetup(UserId, transaction)
				.Match(explicitSetup => explicitSetup == setupId ? UserDashboardSetupState.Explicit : UserDashboardSetupState.ExplicitButDifferent,
					() => setupId == null ? UserDashboardSetupState.ExplicitNull : UserDashboardSetupState.Default);
			if (state == UserDashboardSetupState.Explicit)
			{
				return;
			}

			var defaultSetupId = _dashboardSqlDb.GetDefaultDashboardSetupId(null, UserId, transaction);
			// Example: no stored choice, default setup 5, request 5 gives state Default, so null
			// is saved instead of 5.
			var isDefault = setupId == defaultSetupId && state != UserDashboardSetupState.ExplicitNull;
			_dashboardSqlDb.SaveUsersDashboardSetupId(UserId, isDefault ? null : setupId, transaction);
		}
		
		public int? GetUsersExplicitDashboardSetup()
		{
			using (var transaction = new TransactionWrapper())
			{
				var usersDashboardSetup = GetUsersExplicitDashboardSetup(transaction);
				transaction.Complete();

				return usersDashboardSetup;			
			}
		}
		
		internal int? GetUsersExplicitDashboardSetup(ITransactionHelper transaction)
		{
			// GetValueOrDefault turns an absent explicit choice into null.
			return _dashboardSqlDb.GetUsersExplicitDashboardSetup(UserId, transaction).GetValueOrDefault();
		}
		
		public int? GetUsersDashboardSetupId()
		{
			using (var transaction = new TransactionWrapper())
			{
				var setupId = GetUsersDashboardSetupId(transaction);
				transaction.Complete();

				return setupId;
			}
		}
		
		internal int? GetUsersDashboardSetupId(ITransactionHelper transaction)
		{
			// With no explicit choice, the user's default setup id is returned instead.
			return _dashboardSqlDb.GetUsersExplicitDashboardSetup(UserId, transaction).GetValueOrDefault() ?? _dashboardSqlDb.GetDefaultDashboardSetupId(UserId, transaction);
		}

		public void ValidateDashboardSetupIdCanBeMadeDefault(int setupId)
		{
			using (var transaction = new TransactionWrapper())
			{
				ValidateDashboardSetupIdCanBeMadeDefault(setupId, transaction);
				transaction.Complete();
			}
		}
		
		/// <summary>
		/// Makes setupId the default with a null user and then for the current user, restores the
		/// user's previous default and finally restores the previous null-user default; an
		/// exception from any of these saves reaches the caller.
		/// </summary>
		internal void ValidateDashboardSetupIdCanBeMadeDefault(int setupId, ITransactionHelper transaction)
		{
			var userId = _dashboardSqlDb.GetDefaultDashboardSetupId(null, UserId, transaction).GetValueOrDefault();
			var usersDefaultSetupId = _dashboardSqlDb.GetDefaultDashboardSetupId(UserId, UserId, transaction).GetValueOrDefault();

			_dashboardSqlDb.SaveDefaultDashboardSetup(setupId, null, transaction);
			try
			{
				_dashboardSqlDb.SaveDefaultDashboardSetup(setupId, UserId, transaction);
				_dashboardSqlDb.SaveDefaultDashboardSetup(usersDefaultSetupId, UserId, transaction);
			}
			finally
			{
				// Runs in finally so the null-user default is put back even when a save above
				// throws.
				_dashboardSqlDb.SaveDefaultDashboardSetup(userId, null, transaction);
			}
		}
	}
}
