/*
 * Sets up the work schedule overview service: six helper services are created as field
 * initializers, the change listener goes to the base list service, and the shift notification
 * service is built in the constructor because it needs the push manager passed in there.
 */
using Newtonsoft.Json;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Notification;
using Calmeria.Service.Sikkerhet;
using Calmeria.Service.Staffing.WorkSchedule;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Transactions;

namespace Calmeria.Service.Staffing.WorkSchedule {
	using MethodBoundaryAspect.Fody.Attributes;
	using System.Linq.Expressions;

	// WorkScheduleOverviewService
	[SupportLibrary.Logging.LogAttribute]
	public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
	{

		// Services
		#region Services
		private readonly SikkerhetService _securityService = new SikkerhetService();
		/// <summary>
		/// Each overview service gets its own new helper instances; in C# these field initializers
		/// run before the base constructor.
		/// </summary>
		private readonly AnsattTilordningService _employeeAccessService = new AnsattTilordningService();
		private readonly OppsettService _setupService = new OppsettService();
		private readonly GrunndataService _baseDataService = new GrunndataService();
		private readonly AuditLogService _auditLogService = new AuditLogService();
		private readonly EmployeeService _employeeService = new EmployeeService();
		/// <summary>
		/// Readonly and set only in the constructor, since it depends on the constructor's push
		/// manager argument; protected, so subclasses can use it.
		/// </summary>
		protected readonly ShiftNotificationService _shiftNotificationService;

		#endregion

		/// <summary>
		/// The push manager may be null; it is passed as-is to the shift notification service.
		/// </summary>
		public WorkScheduleOverviewService(Action<WorkScheduleOverviewRowsChangeResult> changeListenerInput, PushNotificationManager pushNotificationManager = null)
			: base(changeListenerInput)
		{
			_shiftNotificationService = new ShiftNotificationService(pushNotificationManager);
		}
	}
}
