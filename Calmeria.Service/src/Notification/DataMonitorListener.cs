/*
 * Polls a data monitor on a timer and raises a PageUpdateEvent with the update entries not sent
 * yet, while a second, hourly timer prunes old entries. All state is static and shared by the two
 * timer callbacks. Start records a startup time and arms both timers, and Stop disarms them and
 * clears that state. Each check reads the updates since the last successful run, or since startup,
 * and drops the ids already recorded. Both callbacks do nothing while the license's Staffing flag
 * is off.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Events;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using DomainEvent;
using Calmeria.Service.DataMonitor;

namespace Calmeria.Service.Notification {
    [Log]
    public class DataMonitorListener {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(DataMonitorListener));
        private static readonly Timer _timerForChanges = new Timer(CheckForDataChanges);
        private static readonly Timer _timerForDeletingOldEntries = new Timer(DeleteOlderEntries);
        private static readonly DataMonitorService _monitorService = new DataMonitorService();
        private static readonly SikkerhetService _securityService = new SikkerhetService();

        /// <summary>
        /// Maps each raised update id to the time of the run that raised it, so that overlapping
        /// query windows do not raise the same id twice.
        /// </summary>
        private static readonly ConcurrentDictionary<long, DateTime> _idsAlreadyUsed =
            new ConcurrentDictionary<long, DateTime>();

        /// <summary>
        /// Holds the transaction of the check that is running, so later ticks skip and Stop can
        /// abort it.
        /// </summary>
        private static ITransactionHelper _lastRunningTransaction = null;
        private static DateTime? _lastRun = null;
        private static DateTime? _startUpTime = null;
        private const double HowOftenToCheckInMsDefault = 3000;//default 3s
        public static bool IsInTestMode = false;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Stop() {
            _lastRun = null;
            _startUpTime = null;
            _idsAlreadyUsed.Clear();
            // A due time and period of -1 disable the timer without disposing it, so Start can arm
            // it again.
            _timerForChanges.Change(-1, -1);
            _timerForDeletingOldEntries.Change(-1, -1);
            _lastRunningTransaction?.Abort();
            _lastRunningTransaction = null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Start() {
            Start(null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Start(ITransactionHelper transaction) {
            DataHelper.TransactionWrapper(transaction, t => {
                // The startup time is set even in test mode, so a check called by hand still has a
                // starting point.
                _startUpTime = TimeProvider.CurrentTime.Now();

                if (IsInTestMode) {
                    return;
                }

                // The configured interval is used for both the first tick and the repeat.
                var howOftenToCheck = GetHowOftenToCheck(t);
                var timeSpanForChange = TimeSpan.FromMilliseconds(howOftenToCheck);
                var repeatForChange = TimeSpan.FromMilliseconds(howOftenToCheck);
                _timerForChanges.Change(timeSpanForChange, repeatForChange);

                var timeSpanForDataMonitor = TimeSpan.FromHours(1);
                var repeatDataMonitor = TimeSpan.FromHours(1);
                _timerForDeletingOldEntries.Change(timeSpanForDataMonitor, repeatDataMonitor);
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double GetHowOftenToCheck(ITransactionHelper t) {
            var howOftenToCheck = HowOftenToCheckInMsDefault;

            var grunndata = new GrunndataService();
            var config = grunndata.GetWtSystemValue(wtSystemNokkelEnum.real_time_update_interval, t);
            // A missing value, a value that is not an integer, or one below 500 falls back to 3000
            // ms; for example "400" gives 3000 and "750" gives 750.
            if (config != null && int.TryParse(config.Value, out int configValue) && configValue >= 500) {
                howOftenToCheck = configValue;
            }

            return howOftenToCheck;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DeleteOlderEntries(object sender) {
            try {
                DataHelper.TransactionWrapper(null, t => {
                    if (!AreRealTimeUpdatesTurnedOn(t)) {
                        return;
                    }

                    var now = TimeProvider.CurrentTime.Now();
                    var comparisonDate = now.AddHours(-1);
                    // Collects the expired keys first and then removes each one; when now is
                    // 14:00, ids recorded before 13:00 are dropped.
                    _idsAlreadyUsed.Where(x => x.Value < comparisonDate).ToList()
                        .ForEach(x => _idsAlreadyUsed.TryRemove(x.Key, out _));

                    _monitorService.DeleteOldUpdateEntries(t);
                });
            }
            catch (Exception e) {
                _log.TraceCatch("Failed deleting older entries", e);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CheckForDataChanges(object sender) {
            // Skips this tick while an earlier check is still running, so their queries and events
            // do not overlap.
            if (_lastRunningTransaction != null) {
                return;
            }

            try {
                DataHelper.TransactionWrapper(null, t => {
                    _lastRunningTransaction = t;

                    if (!AreRealTimeUpdatesTurnedOn(t)) {
                        return;
                    }

                    var now = TimeProvider.CurrentTime.Now();
                    // Start must have been called first, or Value throws and the check is logged
                    // as failed.
                    var timeForUse = _lastRun ?? _startUpTime.Value;
                    var updates = FilterUpdatesByNotSentYet(_monitorService.ListLatestUpdates(timeForUse, t), now);

                    if (updates.Count > 0) {
                        DomainEvent.DomainEvent.Raise(new PageUpdateEvent(updates));
                    }

                    // Advances only after a full pass, so a failed or disabled run reads again
                    // from the same point.
                    _lastRun = now;
                });
            }
            catch (Exception e) {
                _log.TraceCatch("Failed checking for data changes in data monitor", e);
            }
            finally {
                // Cleared in finally so that a thrown exception does not block every later tick.
                _lastRunningTransaction = null;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<DataMonitorUpdate> FilterUpdatesByNotSentYet(List<DataMonitorUpdate> original,
            DateTime runTime) {
            
            var result =  original.Where(x => !_idsAlreadyUsed.ContainsKey(x.Id)).ToList();

            // Records the new ids with this run's time so the next query does not raise them
            // again.
            result.ForEach(item => _idsAlreadyUsed.TryAdd(item.Id, runTime));

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool AreRealTimeUpdatesTurnedOn(ITransactionHelper t) {
            return _securityService.HentLisens(t).Staffing;
        }
    }
}
