/*
 * Holds the dependencies of the work schedule overview detail service. Each instance builds its
 * own helper services in field initializers instead of receiving them. The constructor takes only
 * a task handler. Two static hooks expose listing route diagnostics and non-staffing data maps to
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SupportLibrary.Data;
using Calmeria.Cargo.Config;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Service.AML;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using Calmeria.Service.Config;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Utlaan;
namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        private readonly EnhetService _unitService = new EnhetService();
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        private readonly ShiftTypesService _shiftTypeService = new ShiftTypesService();
        private readonly GrunndataService _baseDataService = new GrunndataService();
        private readonly FravaersPlanService _absencePlanService = new FravaersPlanService();
        private readonly EmployeeService _employeeService = new EmployeeService();
        private readonly AvvikService _absenceService = new AvvikService();
        private readonly BrukerService _brukerService = new BrukerService();
        private readonly RegistreringService _registrationService = new RegistreringService();
        private readonly ResultatService _resultatService = new ResultatService();
        private readonly UtlaanService _utlaanService = new UtlaanService();
        /// <summary>
        /// A field initializer cannot reference the instance, so OverviewServiceChangeListener must
        /// be a static member.
        /// </summary>
        private readonly WorkScheduleOverviewService _workScheduleOverviewService = new WorkScheduleOverviewService(OverviewServiceChangeListener, null);
        private readonly AMLService _amlService = new AMLService();

        private readonly FeatureFlagService _featureFlagService = new FeatureFlagService();
        /// <summary>
        /// MemoryCache and _memoryCacheKeys are used before the instance exists, so they are
        /// static. The field initializers above run before this base call.
        /// </summary>
        public WorkScheduleOverviewDetailService(ITaskHandler taskHandler) : base(MemoryCache, _memoryCacheKeys)
        {
            // A null handler is replaced with a DefaultTaskHandler, so _taskHandler is never null
            // after construction.
            _taskHandler = taskHandler ?? new DefaultTaskHandler();
        }

        /// <summary>
        /// Because this hook is static, a value set here applies to every instance at once.
        /// </summary>
        private static Action<WorkScheduleListingRouteDiagnostics>? ListingRouteDiagnosticsForTesting { get; set; }

        private static Action<List<Int64>?>? NonStaffingDataMapsCreatedForTesting { get; set; }
    }
}
