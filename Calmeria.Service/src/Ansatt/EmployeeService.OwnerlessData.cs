/*
 * Serializes concurrent changes to one employee by taking a SQL Server row lock. It then runs the
 * position-change actions of an already built snapshot, moving "ownerless data" (data no longer
 * tied to a position) either between two named positions or into a target position from other
 * positions in the same correlation chain. It also deletes immovable ownerless data, marks
 * positions deleted, and answers several position and manager queries. Most public methods pass a
 * null transaction to an internal overload, which then opens its own transaction, finalizes it and
 * aborts it on failure. A transaction the caller supplies is used as is and left for the caller to
 * end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using Itenso.TimePeriod;
using Calmeria.Cargo;
using Calmeria.DataAccess.Employee;
using Calmeria.Service.Employee;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Employee;
using SupportLibrary.Extensions;

namespace Calmeria.Service.Ansatt
{
    /// <summary>
    /// Handles communication with the employees entity.
    /// </summary>
    public partial class EmployeeService : AbstractService
    {
        /// <summary>
        /// Acquires a lock on the employee record to prevent concurrent updates.
        /// This method executes a SELECT statement with UPDLOCK and HOLDLOCK hints to lock the row
        /// for the duration of the transaction.
        /// </summary>
        /// <param name="externalEmployeeId">The external employee ID to lock.</param>
        /// <param name="t">The transaction helper that encompasses the transaction.</param>
        /// <exception cref="ValidationException">Thrown when the lock cannot be acquired within the timeout period.</exception>
        internal void AcquireEmployeeLockByExternalId(long externalEmployeeId, ITransactionHelper t)
        {
            // The lock is taken inside transaction t, so it protects only work done in that same
            // transaction. UPDLOCK with HOLDLOCK keeps the update lock until t commits or rolls
            // back, so a second caller locking the same external id waits here until then.
            var db = DataHelper.GetDataHelperObject();

            // First, set a reasonable lock timeout (30 seconds) to prevent indefinite waits
            var parameters = new[]
                    {
                        DataHelper.GetParameter("ExternalEmployeeId", externalEmployeeId)
                    };

            // Set lock timeout to 30 seconds
            try
            {
                // SET LOCK_TIMEOUT applies to the session, so it must run on the same transaction
                // as the SELECT below; 30000 ms matches the 30 seconds in the messages. A failure
                // is swallowed, and the SELECT then waits under whatever timeout the session
                // already has.
                db.ExecuteScalar(t, CommandType.Text, "SET LOCK_TIMEOUT 30000", null);
            }
            catch
            {
                // If setting lock timeout fails, continue anyway - the SELECT will still attempt to acquire the lock
            }

            // The value is bound as a parameter whose name comes from DataHelper.GetParameterName,
            // so it must match the "ExternalEmployeeId" parameter built above.
            var query = "SELECT employee_id FROM employee WITH (UPDLOCK, HOLDLOCK) WHERE external_employee_id = " + DataHelper.GetParameterName("ExternalEmployeeId");

            try
            {
                // The scalar result is discarded; only the lock this statement leaves behind
                // matters.
                db.ExecuteScalar(t, CommandType.Text, query, parameters);
            }
            catch (System.Exception ex)
            {
                // Check if it's a SQL lock timeout exception (SQL Server error 1222)
                // Use reflection to check the exception type and number to avoid direct dependency on SqlClient
                var isLockTimeout = false;
                try
                {
                    // Matching on the type's full name covers both SqlClient providers without a
                    // compile-time reference to either.
                    var exType = ex.GetType();
                    var exTypeName = exType.FullName;
                    if (exTypeName == "Microsoft.Data.SqlClient.SqlException" ||
                        exTypeName == "System.Data.SqlClient.SqlException")
                    {
                        var numberProperty = exType.GetProperty("Number");
                        if (numberProperty != null)
                        {
                            // A null Number becomes 0, which never equals 1222, so such an error
                            // falls through to the rethrow; for example Number 1205 leaves
                            // isLockTimeout false.
                            var errorNumber = (int)(numberProperty.GetValue(ex) ?? 0);
                            isLockTimeout = errorNumber == 1222; // Lock request time out
                        }
                    }
                }
                catch
                {
                    // Reflection failed, fall through to generic exception handling
                }
                
                // Only a recognised lock timeout becomes a ValidationException; every other error,
                // including ones met while reflection failed, is rethrown by the bare throw with
                // its original stack trace.
                if (isLockTimeout)
                {
                    Log.Error($"Lock timeout after 30 seconds waiting for employee with external_employee_id={externalEmployeeId}. " +
                              "The employee may be locked by another concurrent operation (import or UI edit).");
                    throw new ValidationException($"Unable to acquire lock for employee (external ID: {externalEmployeeId}) after 30 seconds. " +
                                                "The employee record is currently being modified by another process. Please try again in a few moments.");
                }

                // Re-throw other exceptions
                throw;
            }
        }

        /// <summary>
        /// Updates the positions according to the provided snapshot helper. All actions are based on the inputed change validation that
        /// summarizes and performs validations on all actions to perform. This can for instance be move data to new position, split absences due to holes in the chain etc.
        /// </summary>
        /// <param name="epsh">The already introduced snapshot containing all positions (before and after states). Also contains the list of actions to perform.</param>
        /// <param name="transaction">Encompassing transaction.</param>
        /// <param name="deletedPositionIds">List of position ids that should be deleted.</param>
        /// <exception cref="WinTidApplicationException">Thrown when the inputed position change is illegal or when an unknown action is inputed.</exception>
        private void UpdatePositionSnapshot(EmployeePositionSnapshotHelper epsh, ITransactionHelper transaction, HashSet<long> deletedPositionIds)
        {
            // Validation comes before any action, so an illegal snapshot throws before anything is
            // written in the transaction.
            Log.TraceEntry(epsh, transaction);
            if (!epsh.IsLegalChange)
            {
                throw new WinTidApplicationException("Updating dates fails. Reason: " + epsh.FailReason + ". Log: " + string.Join(Environment.NewLine, epsh.Log))
                {
                    ResourceName = "WinTid_Employee_Position_Validation_Error_Update_Failure",
                    ParamDictionary = {
                        { "0", epsh.FailReason }
                    }
                };
            }

            // Actions run in the order the snapshot lists them, all on the same transaction; if
            // one action throws, the remaining actions are skipped and rollback is up to whoever
            // owns the transaction.
            foreach (PositionChangeAction action in epsh.Actions)
            {
                Log.Debug(string.Format("Executing action: {0}", action));
                // Dispatch uses the runtime type's simple name, so renaming an action class, or
                // adding a subclass with another name, sends it to the default branch and throws.
                switch (action.GetType().Name)
                {
                    case "TryMoveData":
                        TryMoveDataAction(transaction, action);
                        break;
                    case "MarkPositionDeleted":
                        MarkPositionDeletedAction(transaction, action, deletedPositionIds);
                        break;
                    case "UpdateInResultOnPosition":
                        // CopyInResultsFromAllChains is taken from the snapshot itself, not from
                        // the action.
                        UpdateInResultsOnPositionAction((UpdateInResultOnPosition)action, transaction, epsh.CopyInResultsFromAllChains);
                        break;
                    case "SplitAbsencesInGap":
                        SplitAbsencesInGapAction((SplitAbsencesInGap)action, transaction);
                        break;
                    case "TryDeleteImmovableData":
                        TryDeleteImmovableDataAction(transaction, action);
                        break;
                    default:
                        throw new WinTidApplicationException("Unknown EmployeePosition date change action (" + action.GetType().Name + ")")
                        {
                            ResourceName = "WinTid_Employee_Position_Validation_Error_Unknown_Date_Change_Action"
                        };
                }
            }

            Log.TraceExit();
        }

        private void MarkPositionDeletedAction(ITransactionHelper transaction, PositionChangeAction action, HashSet<long> deletedPositionIds)
        {
            var markPositionDeleted = (MarkPositionDeleted)action;
            // The final false argument differs from the true used by the move and delete lookups;
            // when no position id comes back, the action does nothing.
            var positionId = GetPositionIdByExternalEmployeeIdAndExternalPositionId(markPositionDeleted.ExternalEmployeeId,
                                                                                    markPositionDeleted.ExternalPositionId,
                                                                                    transaction,
                                                                                    false);
            if (positionId != null)
            {
                MarkPositionDeleted((long)positionId, transaction);
                // Recording the id lets the caller know which positions this run deleted; the
                // HashSet ignores an id already present.
                deletedPositionIds.Add((long)positionId);
            }
        }

        private void TryMoveDataAction(ITransactionHelper transaction, PositionChangeAction action)
        {
            var tryMoveDataAction = (TryMoveData)action;
            // A fresh OwnerlessDataService is built for each action with the current audit
            // identity.
            var ownerlessDataService = new OwnerlessDataService(AuditLogService.GetIdentity());

            // A null or empty source means data is gathered from the target's own chain; otherwise
            // it moves from one named position to another.
            if (string.IsNullOrEmpty(tryMoveDataAction.FromExternalPositionId))
            {
                MoveOwnerlessDataToRetakenRangesInSameChain(transaction, tryMoveDataAction, ownerlessDataService);
            }
            else
            {
                MoveOwnerlessDataBetweenPositions(transaction, tryMoveDataAction, ownerlessDataService);
            }
        }

        private void MoveOwnerlessDataBetweenPositions(
            ITransactionHelper transaction,
            TryMoveData tryMoveData,
            OwnerlessDataService ownerlessDataService)
        {
            // The source lookup passes true as its last argument while the target uses the
            // default; if either comes back null, an InvalidOperationException is thrown instead
            // of skipping.
            var fromPositionId = GetPositionIdByExternalEmployeeIdAndExternalPositionId(tryMoveData.ExternalEmployeeId, tryMoveData.FromExternalPositionId, transaction, true);
            var toPositionId = GetPositionIdByExternalEmployeeIdAndExternalPositionId(tryMoveData.ExternalEmployeeId, tryMoveData.ToExternalPositionId, transaction);
            if (fromPositionId != null && toPositionId != null)
            {
                // Data is fetched only for the source; a missing key means the source has nothing,
                // and the action ends quietly.
                var result = ownerlessDataService.ListDataForPositionsInList(new List<long> { (long)fromPositionId }, transaction);
                if (result.ContainsKey(fromPositionId.Value))
                {
                    var positionData = result[fromPositionId.Value].Values;
                    // The DateInterval of every entry for the source is flattened and passed to
                    // ListCombinedIntervals before being compared with the action's interval.
                    var intervals = DateTimeHelper.ListCombinedIntervals(positionData
                        .SelectMany(x => x)
                        .Select(x => x.DateInterval).ToList());
                    // The source is wrapped as a one-element list so the same helper used for
                    // chains can pick the parts that meet tryMoveData.Interval.
                    var toMove = FindOwnerlessDataToMoveOrDelete(tryMoveData.Interval,
                        new List<PositionWithOwnerlessData> { new() { PositionId = fromPositionId.Value, DateIntervalsWithOwnerlessData = intervals } });
                    // Nothing is moved unless at least one interval meets the action's interval.
                    if (toMove.ContainsKey(fromPositionId.Value) && toMove[fromPositionId.Value].Count > 0)
                    {
                        Log.Debug($"Found ownerless data to move from position {fromPositionId.Value} to position {toPositionId.Value}");
                        ownerlessDataService.MoveOwnerlessDataToPosition(toMove, toPositionId.Value, transaction);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Failure finding the source and target positions for transferring ownerless data");
            }
        }

        private void MoveOwnerlessDataToRetakenRangesInSameChain(ITransactionHelper transaction,
                                                                TryMoveData tryMoveData,
                                                                OwnerlessDataService ownerlessDataService)
        {
            // This guard enforces the branch chosen in TryMoveDataAction, since a source here
            // would be ignored.
            if (!string.IsNullOrEmpty(tryMoveData.FromExternalPositionId))
            {
                throw new ArgumentException("TryMoveData.FromExternalPositionId can not be set when using this method.", "tryMoveData");
            }

            var employee = GetEmployeeByExternalId(tryMoveData.ExternalEmployeeId, transaction);
            // The target is resolved on the employee loaded in this transaction, and its
            // CorrelationId decides which chain is searched.
            var toPosition = employee.GetPositionByExternalPositionId(tryMoveData.ToExternalPositionId);
            var toPositionId = toPosition.PositionId;
            var correlationId = toPosition.CorrelationId;

            // Without a correlation id there is no chain to gather data from, so the request is
            // rejected rather than ignored.
            if (string.IsNullOrEmpty(correlationId))
            {
                throw new ArgumentException("TryMoveData.ToExternalpositionId " + tryMoveData.ToExternalPositionId
                                            + " must refer to a position that has a correlation Id set.", "tryMoveData");
            }

            var positionsWithOwnerlessDataInChain = GetPositionsWithOwnerlessDataInChain(ownerlessDataService, employee, correlationId, transaction);

            // Data is moved only when the chain has data and no two of its intervals overlap; when
            // they do overlap, nothing is moved and no error is raised.
            if (positionsWithOwnerlessDataInChain is { Count: > 0 } && !HasOverlaps(positionsWithOwnerlessDataInChain))
            {
                MoveOwnerlessDataToPosition(transaction, tryMoveData, ownerlessDataService, positionsWithOwnerlessDataInChain, toPositionId);
            }
        }

        private List<PositionWithOwnerlessData> GetPositionsWithOwnerlessDataInChain(OwnerlessDataService ownerlessDataService, EmployeeCargo employee, string correlationId, ITransactionHelper transaction)
        {
            // A null employee from the service yields an empty list, which the caller treats as
            // nothing to move.
            var employeeWithOwnerlessData = ownerlessDataService.GetEmployeeWithOwnerlessData(employee.EmployeeId, transaction);

            var positionsWithOwnerlessDataInChain = new List<PositionWithOwnerlessData>();

            if (employeeWithOwnerlessData != null)
            {
                // Positions are kept when they share the target's correlation id and hold at least
                // one interval; the target position itself is not excluded.
                positionsWithOwnerlessDataInChain = employeeWithOwnerlessData.Positions
                    .Where(x => x.CorrelationId == correlationId && x.DateIntervalsWithOwnerlessData.Any())
                    .ToList();
            }

            return positionsWithOwnerlessDataInChain;
        }

        private void MoveOwnerlessDataToPosition(
            ITransactionHelper transaction,
            TryMoveData tryMoveData, 
            OwnerlessDataService ownerlessDataService,
            List<PositionWithOwnerlessData> positionsWithOwnerlessDataInChain,
            long targetPositionId)
        {
            // toMove can hold several source positions, each mapped to the parts of its data that
            // meet the action's interval.
            var toMove = FindOwnerlessDataToMoveOrDelete(tryMoveData.Interval, positionsWithOwnerlessDataInChain);
            if (toMove.Count > 0)
            {
                ownerlessDataService.MoveOwnerlessDataToPosition(toMove, targetPositionId, transaction);
            }
        }

        private static bool HasOverlaps(List<PositionWithOwnerlessData> positionsWithOwnerlessDataInChain)
        {
            // Intervals from every position are pooled into one collection, so an overlap inside a
            // single position counts the same as one between positions.
            TimePeriodCollection dateRanges = new TimePeriodCollection();
            // The third TimeRange argument is Itenso's isReadOnly flag, here false.
            dateRanges.AddAll(positionsWithOwnerlessDataInChain.SelectMany(x => x.DateIntervalsWithOwnerlessData).Select(x => new TimeRange(x.Start, x.End, false)));
            return dateRanges.HasOverlapsInclusive();
        }

        private static Dictionary<long, List<DateTimeInterval>> FindOwnerlessDataToMoveOrDelete(TimeRange targetInterval, List<PositionWithOwnerlessData> positionsWithOwnerlessDataInChain)
        {
            var toMove = new Dictionary<long, List<DateTimeInterval>>();
            // Each position is checked against the single target interval on its own; for
            // positions 5 and 9 where only 9 has data meeting the interval, the result holds key 9
            // only.
            foreach (var position in positionsWithOwnerlessDataInChain)
            {
                var overlaps = DateTimeHelper.ListIntersectingIntervals(position.DateIntervalsWithOwnerlessData, new List<DateTimeInterval>() { targetInterval.ToDateTimeInterval() });
                if (overlaps.Count > 0)
                {
                    // Dictionary.Add throws on a repeated key, so the input list must not name the
                    // same position twice.
                    toMove.Add(position.PositionId, overlaps);
                }
            }

            // An empty dictionary means nothing meets the interval, and callers check for that
            // before calling the service.
            return toMove;
        }

        private void TryDeleteImmovableDataAction(ITransactionHelper transaction, PositionChangeAction action)
        {
            var tryDeleteImmovableDataAction = (TryDeleteImmovableData)action;
            var ownerlessDataService = new OwnerlessDataService(AuditLogService.GetIdentity());

            // Unlike TryMoveData, an action without a source position has no other path here and
            // does nothing.
            if (!string.IsNullOrEmpty(tryDeleteImmovableDataAction.FromExternalPositionId))
            {
                DeleteImmovableOwnerlessDataForPosition(transaction, tryDeleteImmovableDataAction, ownerlessDataService);
            }
        }

        private void DeleteImmovableOwnerlessDataForPosition(ITransactionHelper transaction,
                                                             TryDeleteImmovableData tryDeleteData,
                                                             OwnerlessDataService ownerlessDataService)
        {
            // A source that cannot be resolved throws, reusing the message text from the move
            // path.
            var positionId = GetPositionIdByExternalEmployeeIdAndExternalPositionId(tryDeleteData.ExternalEmployeeId, tryDeleteData.FromExternalPositionId, transaction, true);
            if (positionId != null)
            {
                var result = ownerlessDataService.ListDataForPositionsInList(
                    new List<long> { (long)positionId }, transaction);
                if (result.ContainsKey(positionId.Value))
                {
                    var positionData = result[positionId.Value].Values;
                    var intervals = DateTimeHelper.ListCombinedIntervals(positionData
                        .SelectMany(x => x)
                        .Select(x => x.DateInterval).ToList());
                    // The result can hold at most this one position's key, mapped to the parts of
                    // its data inside tryDeleteData.Interval.
                    var toMove = FindOwnerlessDataToMoveOrDelete(tryDeleteData.Interval,
                        new List<PositionWithOwnerlessData> { new() { PositionId = positionId.Value, DateIntervalsWithOwnerlessData = intervals } });
                    if (toMove.ContainsKey(positionId.Value) && toMove[positionId.Value].Count > 0)
                    {
                        Log.Debug($"Found ownerless data to delete from position {positionId.Value}");
                        // Only those matching intervals are passed on for deletion; data outside
                        // the action's interval stays.
                        ownerlessDataService.DeleteImmovableOwnerlessDataForPositions(toMove, transaction);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Failure finding the source and target positions for transferring ownerless data");
            }
        }

        /// <summary>
        /// Transaction encompassed logic for ListPositionsInDepartment.
        /// </summary>
        public IEnumerable<EmployeePositionCargo> ListPositionsInDepartment(int departmentId)
        {
            // Passing null makes the internal overload open, finalize and, on error, abort its own
            // transaction.
            return ListPositionsInDepartment(departmentId, null);
        }

        /// <summary>
        /// Transaction encompassed logic for ListPositionsInDepartment.
        /// </summary>
        internal IEnumerable<EmployeePositionCargo> ListPositionsInDepartment(int departmentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentId, transaction);
            // When transaction is null this method owns t: it aborts t on failure and always
            // finalizes it in finally; a supplied transaction is never ended here.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var positionsInDepartment = _db.ListPositionsInDepartment(departmentId, t);

                Log.TraceExit(positionsInDepartment);
                return positionsInDepartment;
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
        /// Gets a list of positions the employee could log in to, based on chains. Removes deleted positions, and
        /// only finds the latest position in each chain. If includeInactive is set, only positions that started today
        /// or earlier will be included. If not, only positions active today will be returned.
        /// </summary>
        public List<EmployeePositionCargo> GetPositionsToLoginTo(List<EmployeePositionCargo> allEmployeePositions, bool includeInactive)
        {
            // Midnight of tomorrow, so StartDate < tomorrow admits any position starting today or
            // earlier, whatever its time of day.
            var tomorrow = TimeProvider.CurrentTime.Today().AddDays(1);

            // Deleted positions and those whose SetupId is int.MinValue are dropped, then the rest
            // are grouped by CorrelationId; all positions with a null CorrelationId land in one
            // group with a null key.
            var positionsPerChainWithHistorical = from p in allEmployeePositions
                                                  where !p.IsDeleted
                                                      && p.SetupId != int.MinValue
                                                      && p.StartDate < tomorrow
                                                      && (includeInactive || p.IsActiveOn(TimeProvider.CurrentTime.Today()))
                                                  group p by p.CorrelationId into chain
                                                  select chain;
            var allValidPositions = new List<EmployeePositionCargo>();

            foreach (var positionsInChain in positionsPerChainWithHistorical)
            {
                // Example: A and B share chain "x", A active today and B ended, C has no chain;
                // with includeInactive false, B is filtered out above and the result is A and C;
                // with it true, the chain still yields A because an active position wins.
                if (positionsInChain.Key == null)
                {
                    // Not in a position chain, add it straight away if passing the other criteria
                    allValidPositions.AddRange(positionsInChain);
                }
                else
                {
                    // When includeInactive is false every position left in the chain is already
                    // active today, so the first one in input order is chosen.
                    var latestPositionInChain = GetLatestEmployeePositionFromChain(positionsInChain, includeInactive);
                    if (latestPositionInChain != null)
                    {
                        allValidPositions.Add(latestPositionInChain);
                    }
                }
            }

            return allValidPositions;
        }

        /// <summary>
        /// Gets the stored language setting for the position. Fetches the language code from the department the position
        /// has.
        /// </summary>
        [Log]
        public string GetPositionLanguageSetting(long positionId)
        {
            return GetPositionLanguageSetting(positionId, null);
        }

        /// <summary>
        /// Gets the stored language setting for the position. Fetches the language code from the department the position
        /// has.
        /// </summary>
        [Log]
        internal string GetPositionLanguageSetting(long positionId, ITransactionHelper transaction)
        {
            // The transaction is passed straight to the data layer, null included.
            return _db.GetPositionLanguageSetting(positionId, transaction);
        }

        private EmployeePositionCargo GetLatestEmployeePositionFromChain(IEnumerable<EmployeePositionCargo> employeePositions, bool includeHistorical)
        {
            var positions = employeePositions.ToArray();
            // "Latest" means the first position active on DateTime.Today in input order; if
            // several are active, later ones are ignored.
            EmployeePositionCargo latestPosition = positions.FirstOrDefault(p => p.IsActiveOn(DateTime.Today));

            if (latestPosition == null && includeHistorical)
                latestPosition = positions.OrderByDescending(p => p.EndDate).FirstOrDefault();

            return latestPosition;
        }

        /// <summary>
        /// Lists external employee ids and names for all managers.
        /// </summary>
        public List<KeyValuePair<long, string>> ListManagersExternalEmployeeIdsAndNames()
        {
            return ListManagersExternalEmployeeIdsAndNames(null);
        }

        /// <summary>
        /// Lists external employee ids and names for all managers.
        /// </summary>
        internal List<KeyValuePair<long, string>> ListManagersExternalEmployeeIdsAndNames(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var returnList = new List<KeyValuePair<long, string>>();
            // returnList starts empty and is replaced by whatever the data layer returns inside
            // the wrapped transaction.
            DataHelper.TransactionWrapper(transaction, t => returnList = _db.ListManagersExternalEmployeeIdsAndNames(t));
            Log.TraceExit(returnList);
            return returnList;
        }

        public Dictionary<long, EmployeeCargo> GetPositionEmployeeCargoMapForAuditLogFromListOfPositions(List<long> positionIds)
        {
            // Passing null lets the internal overload manage its own transaction.
            return GetPositionEmployeeCargoMapForAuditLogFromListOfPositions(positionIds, null);
        }

        /// <summary>
        /// Gets all employee positions and the employee cargo connected see 
        /// to it for each position id provided.
        /// </summary>
        /// <param name="positionIds">A list of position ids.</param>
        /// <param name="transaction">The transaction wrapper object.</param>
        /// <returns>Returns a dictionary of position ids and employee cargo objects.</returns>
        internal Dictionary<long, EmployeeCargo> GetPositionEmployeeCargoMapForAuditLogFromListOfPositions(List<long> positionIds, ITransactionHelper transaction)
        {
            // The same ownership rule as ListPositionsInDepartment applies: t is aborted and
            // finalized here only when no transaction was passed in.
            var t = DataHelper.GetTransactionObject(transaction);

            var returnDict = new Dictionary<long, EmployeeCargo>();
            try {
                // An empty id list skips the lookup entirely; otherwise the ids are copied with
                // ToList and looked up as position ids, with null for employee ids and the flags
                // true and false.
                var employeeCargos = (positionIds.Count > 0 ? GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(positionIds.ToList(), null, true, false, t) : new Dictionary<int, EmployeeCargo>()).Values;
                foreach (var employeeCargo in employeeCargos)
                {
                    // Every position of each returned employee is mapped, not only the requested
                    // ids, so the dictionary can hold more keys than positionIds has.
                    foreach (var positionCargo in employeeCargo.AllPositions)
                    {
                        // If two employees list the same position id, the first one seen stays and
                        // later ones are ignored rather than throwing on Add.
                        if (!returnDict.ContainsKey(positionCargo.PositionId))
                        {
                            returnDict.Add(positionCargo.PositionId, employeeCargo);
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
            } finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            return returnDict;
        }
    }
}
