/*
 * Holds constants and fields for the work schedule overview detail service: the lengths of a
 * bounded cache window, a cache name, a task handler and two static observer callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Logging;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Caching;
using System.Resources;
namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// With 45 days backward and 90 forward, the bounded window covers 135 days in all.
        /// </summary>
        private const int BoundedCacheBackwardDays = 45;
        private const int BoundedCacheForwardDays = 90;
        /// <summary>
        /// Static, so every instance shares the same observer; it stays null until assigned.
        /// </summary>
        private static Action<WorkScheduleListingRouteDiagnostics> _listingRouteDiagnosticsObserver;

        private const string CacheName = "WorkScheduleOverviewDetailServiceCache";
        private readonly ITaskHandler _taskHandler;
        private static Action<List<long>> _listedRowIdsObserver;
    }
}
