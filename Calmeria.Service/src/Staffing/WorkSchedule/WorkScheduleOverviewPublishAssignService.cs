/*
 * Holds the collaborators for this part of the publish-and-assign service: audit log, employee,
 * location and loan services created with each instance, and three services built in the
 * constructor from its arguments. The same change listener goes to the base class and to the inner
 * overview service, so both report row changes to one callback.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Enhet;
using Calmeria.Service.Notification;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {
        private readonly AuditLogService _auditLogService = new AuditLogService();
        private readonly EmployeeService _employeeService = new EmployeeService();
        private readonly LocationService _locationService = new LocationService();
        private readonly UtlaanService _employeeLoanService = new UtlaanService();
        /// <summary>
        /// The cache is per instance, keyed by a long id, and a null value can be stored for an id.
        /// </summary>
        private readonly Dictionary<long, int?> _positionEmployeeIdCache = new Dictionary<long, int?>();

        private readonly WorkScheduleOverviewService _workScheduleOverviewService;
        private readonly ShiftReplacementService _shiftReplacementService;
        protected readonly ShiftNotificationService _shiftNotificationService;

        /// <summary>
        /// The task handler defaults to null and is passed on unchanged to the replacement service,
        /// so a caller that omits it builds that service with null.
        /// </summary>
        public WorkScheduleOverviewPublishAssignService(Action<WorkScheduleOverviewRowsChangeResult> changeListenerInput, PushNotificationManager pushNotificationManager, ITaskHandler taskHandler = null) : base(changeListenerInput)
        {
            _workScheduleOverviewService = new WorkScheduleOverviewService(changeListenerInput, pushNotificationManager);
            // The overview and notification services share one push notification manager.
            _shiftNotificationService = new ShiftNotificationService(pushNotificationManager);
            _shiftReplacementService = new ShiftReplacementService(taskHandler);
        }
    }
}
