/*
 * Gives the work schedule detail services a shared base. The constructor takes a memory cache and
 * a key list from the caller, and each instance builds its own helper services and its own table
 * of per-key locks. A static hook can receive diagnostics about the early position-id gate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleBaseDetailService
    {
        public const int UnassignedGroupId = -1;
        public const string DontSupportAMLForUnassignedRows = "We dont support aml for unassigned rows";

        private readonly MemoryCache _memoryCache;
        private readonly SynchronizedCollection<string> _memoryCacheKeys;
        /// <summary>
        /// The dictionary belongs to the instance, so two instances guarding the same key do not
        /// share a semaphore.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Threading.SemaphoreSlim> _mainCacheLocks = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Threading.SemaphoreSlim>();
        /// <summary>
        /// Being static, a hook set here is seen by every instance.
        /// </summary>
        private static Action<WorkScheduleEarlyPositionIdsGateDiagnostics> EarlyPositionIdsGateDiagnosticsForTesting
        {
            get; set;
        }
        private readonly EnhetService _unitService = new EnhetService();
        private readonly Calmeria.Service.Assignments.AssignmentsService _assignmentsService = new Calmeria.Service.Assignments.AssignmentsService();
        private readonly ShiftTypesService _shiftTypeService = new ShiftTypesService();
        private readonly Calmeria.Service.Grunndata.GrunndataService _baseDataService = new Calmeria.Service.Grunndata.GrunndataService();


        private readonly Calmeria.Service.Beregning.BeregningskjemaService _calculationSchemeService = new Calmeria.Service.Beregning.BeregningskjemaService();

        private readonly WorkScheduleRowStateService _workScheduleRowStateService = new WorkScheduleRowStateService();

        /// <summary>
        /// Both arguments are kept as given, so instances built with the same cache and list share
        /// their entries.
        /// </summary>
        public WorkScheduleBaseDetailService(MemoryCache memoryCache, SynchronizedCollection<string> memoryCacheKeys)
        {
            _memoryCache = memoryCache;
            _memoryCacheKeys = memoryCacheKeys;
        }
    }
}
