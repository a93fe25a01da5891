/*
 * Records data-change entries, optionally with the positions they affect, and lists or purges
 * those entries, all gated by a licence flag. The static helpers build a single update from the
 * current audit identity and pass it to SaveDataUpdates. Each public overload forwards to an
 * internal one with a null transaction, and every internal method runs its work through
 * DataHelper.TransactionWrapper. Inside the wrapper the Staffing flag from
 * SikkerhetService.HentLisens is checked first: when it is false, saves and deletes do nothing and
 * listing returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.DataAccess.DataMonitor;
using Calmeria.Service.AuditLog;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;


namespace Calmeria.Service.DataMonitor {
    [Log]
    public class DataMonitorService : AbstractService {
        private readonly DataMonitorSqlDb _sqlDb = new DataMonitorSqlDb();
        private readonly SikkerhetService _securityService = new SikkerhetService();
        /// <summary>
        /// Age limit used by RemoveOldEntriesFromDb; entries older than this many hours are
        /// deleted.
        /// </summary>
        public const int AgeInHoursForOldEntry = 1;

        [DebuggerStepThrough]
        public static void SaveDataUpdateForIdentityAndPositions(WinTidDataType dataType,
            List<DataMonitorPosition> positionInfoList, ITransactionHelper t) {
            var auditIdentity = AuditLogService.GetIdentity();
            var service = new DataMonitorService();
            service.SaveDataUpdates(
                new List<DataMonitorUpdate> {new DataMonitorUpdate(dataType, auditIdentity, positionInfoList)}, t);
        }

        [DebuggerStepThrough]
        public static void SaveDataUpdateForIdentityAndPosition(WinTidDataType dataType,
            DataMonitorPosition position, ITransactionHelper t) {
            SaveDataUpdateForIdentityAndPositions(dataType, new List<DataMonitorPosition> {position}, t);
        }

        [DebuggerStepThrough]
        public static void SaveDataUpdateForIdentity(WinTidDataType dataType, ITransactionHelper t) {
            // With a null position list, SaveDataUpdates finds no PositionData and writes only the
            // update entry.
            SaveDataUpdateForIdentityAndPositions(dataType, null, t);
        }

        [DebuggerStepThrough]
        public List<DataMonitorUpdate> ListLatestUpdates(DateTime newerThan) {
            return ListLatestUpdates(newerThan, null);
        }

        [DebuggerStepThrough]
        internal List<DataMonitorUpdate> ListLatestUpdates(DateTime newerThan, ITransactionHelper transaction) {
            // The licence check and the query run on the same transaction t.
            return DataHelper.TransactionWrapper(transaction, t =>
                AreRealTimeUpdatesTurnedOn(t)
                    ? _sqlDb.ListLatestUpdatesNewerThan(newerThan, t)
                    : new List<DataMonitorUpdate>()
            );
        }

        [DebuggerStepThrough]
        public void DeleteOldUpdateEntries() {
            DeleteOldUpdateEntries(null);
        }

        [DebuggerStepThrough]
        internal void DeleteOldUpdateEntries(ITransactionHelper transaction) {
            DataHelper.TransactionWrapper(transaction, t => {
                if (!AreRealTimeUpdatesTurnedOn(t)) {
                    return;
                }
                RemoveOldEntriesFromDb(t);
            });
        }

        [DebuggerStepThrough]
        public void SaveDataUpdates(List<DataMonitorUpdate> updates) {
            SaveDataUpdates(updates, null);
        }

        [DebuggerStepThrough]
        internal void SaveDataUpdates(List<DataMonitorUpdate> updates, ITransactionHelper transaction) {
            // A null or empty list throws here, before any transaction is opened or the licence is
            // checked, so it throws even when real-time updates are off.
            if (updates.IsNullOrEmpty()) {
                throw new InvalidOperationException();
            }

            DataHelper.TransactionWrapper(transaction, t => {
                if (!AreRealTimeUpdatesTurnedOn(t)) {
                    return;
                }

                // Validate runs on every update before the first write to the database.
                updates.ForEach(update => update.Validate());
                _sqlDb.SaveNewDataUpdateEntries(updates, t);

                // Then save the updated positions
                var positionList = updates.Where(x => x.PositionData != null)
                    .SelectMany(x => x.PositionData).ToList();
                // The position write is skipped when none of the updates carries position data.
                if (positionList.Any()) {
                    _sqlDb.SaveNewDataUpdatePositions(positionList, t);
                }
            });
        }

        [DebuggerStepThrough]
        private bool AreRealTimeUpdatesTurnedOn(ITransactionHelper t) {
            // The licence is read on the caller's transaction, so the check and the work that
            // follows share it.
            return _securityService.HentLisens(t).Staffing;
        }

        [DebuggerStepThrough]
        private void RemoveOldEntriesFromDb(ITransactionHelper t) {
            // With AgeInHoursForOldEntry at 1 and a current time of 14:30, the cutoff is 13:30 and
            // earlier entries are removed.
            var fromDateTime = TimeProvider.CurrentTime.Now().AddHours(-AgeInHoursForOldEntry);
            _sqlDb.DeleteEntriesOlderThan(fromDateTime, t);
        }
    }
}
