/*
 * Manages which positions and departments each user is assigned to, and the positions a user marks
 * as unwanted. Reads and writes go through one data-access object, and an audit entry is recorded
 * when a stored set changes. Almost every public method forwards to an internal overload with a
 * null transaction; that overload aborts and finalizes t only when it was handed none, so helpers
 * pass t down to keep multi-step work together. Replace methods diff the stored set against the
 * requested one before deleting, inserting and updating. Per-user listings are cached in a static
 * memory cache for fifteen minutes.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Assignments;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Assignments
{
    /// <summary>
    /// Each instance creates its own data-access object, while the logger and the memory cache are
    /// static and shared by all instances. The employee, user, security, department and audit
    /// services are created inside methods when needed rather than held in fields.
    /// </summary>
    public class AssignmentsService : AbstractService
    {
        /// <summary>
        /// Shared class-level trace logger for entry, exit and caught exceptions; every catch block
        /// that logs rethrows afterwards, so logging never hides an error from the caller.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AssignmentsService));

        /// <summary>
        /// Looks up employees by id. Ids of employees not found in the database are skipped. Does not list additional employees.
        /// </summary>
        /// <param name="selectedEmployees">The employee ids to query for. Does not include additional employees.</param>
        public EmployeeAssignmentCargoDictionaryList GetPositionAssignmentDictionaryFromEmployeeIds(string[] selectedEmployees)
        { return GetPositionAssignmentDictionaryFromEmployeeIds(selectedEmployees, null); }


        /// <summary>
        /// Builds one assignment cargo per position of each requested employee, keyed by position
        /// id, from a single batched employee lookup. The employee's personal fields (name, email,
        /// birth date, social security number, employment start and end, phone) are copied into
        /// each of that employee's position entries, so an employee with three positions yields
        /// three entries carrying the same personal data.
        /// </summary>
        internal EmployeeAssignmentCargoDictionaryList GetPositionAssignmentDictionaryFromEmployeeIds(string[] selectedEmployeeIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(selectedEmployeeIds, transaction);
            // When transaction is null this method treats t as its own: the catch aborts it and
            // the finally finalizes it. When a transaction is passed in, both steps are skipped
            // and the caller decides, which is how this method joins a larger unit of work.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            EmployeeAssignmentCargoDictionaryList result = new EmployeeAssignmentCargoDictionaryList();

            try
            {
                // Null and empty input return the empty result without touching the database; the
                // return is inside try, so the finally still finalizes a transaction this method
                // owns.
                if (selectedEmployeeIds == null || selectedEmployeeIds.Length == 0)
                {
                    return result;
                }

                // Look up the alpha-numeric based ids as integers before we can call list
                var empIds = selectedEmployeeIds.Select(x => Convert.ToInt32(x)).ToList();

                EmployeeService es = new EmployeeService();

                // empIds came from Convert.ToInt32, which throws FormatException for a non-numeric
                // id and OverflowException outside the int range, and turns a null entry into 0;
                // those throws reach the catch below. The employee service then loads every
                // requested employee in one call and returns them in a dictionary keyed by
                // employee id.
                var employeewithpositions = es.ListEmployeeCargosWithPositionsFromListOfEmployeeIds(empIds, t);

                // And lookup the right ones in the dictionary to create the result with positions unioned
                foreach (int empId in empIds)
                {
                    EmployeeCargo correctEmployee;
                    // Looping over empIds rather than the returned dictionary keeps the requested
                    // order and silently drops ids with no match; a repeated id in the input adds
                    // that employee's positions to the result a second time.
                    if (employeewithpositions.TryGetValue(empId, out correctEmployee))
                    {
                        // No position is filtered out here; the IsDeleted flag is only copied into
                        // the cargo, so consumers must check it themselves.
                        foreach (var pos in correctEmployee.AllPositions)
                        {
                            // The constructor receives position fields and employee fields
                            // interleaved in a fixed positional order, so adding or reordering a
                            // constructor parameter means re-aligning this whole argument list.
                            result.Add(
                                pos.PositionId,
                                new EmployeeAssignmentCargo(
                                        pos.ExternalPositionId,
                                        pos.CorrelationId,
                                        pos.EmployeeId,
                                        pos.SalaryTableId,
                                        pos.SalaryId,
                                        correctEmployee.ExternalEmployeeId,
                                        pos.PositionId,
                                        correctEmployee.LastName,
                                        correctEmployee.FirstName,
                                        pos.DepartmentId,
                                        pos.CardNumber,
                                        correctEmployee.Email,
                                        pos.ProjectSetupId,
                                        pos.StartDate,
                                        pos.EndDate,
                                        correctEmployee.BirthDate,
                                        pos.CompanyId,
                                        pos.DefaultJobSelection,
                                        pos.Description,
                                        correctEmployee.SocialSecurityNumber,
                                        pos.SetupId,
                                        correctEmployee.StartDate,
                                        correctEmployee.EndDate,
                                        correctEmployee.Phone,
                                        pos.HourlyWage,
                                        pos.Pfield1Id,
                                        pos.Pfield2Id,
                                        pos.Pfield3Id,
                                        pos.Pfield4Id,
                                        pos.Pfield5Id,
                                        pos.IsDeleted,
                                        false, // ReadOnly
                                        pos.WorkingPercentage,
                                        pos.IsPrimaryPosition,
                                        true));
                        }
                    }
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // Only an owned transaction is aborted; a passed-in one is left for its owner to
                // abort, and the bare throw keeps the original stack trace.
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<long> GetUnassignedPositionsForEmployee(EmployeeCargo employee, string userId)
        { return GetUnassignedPositionsForEmployee( employee, userId, null); }

        /// <summary>
        /// Returns the ids of the employee's positions that are not yet assigned to userId, with
        /// one lookup per position through PositionIsAssignedToUser. The nested call receives t, so
        /// it neither aborts nor finalizes it. An employee with no positions yields an empty list,
        /// and a null employee throws at the loop and goes through the catch.
        /// </summary>
        internal List<long> GetUnassignedPositionsForEmployee(EmployeeCargo employee, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employee, userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<long> unassignedPositions = new List<long>();

            try
            {
                foreach (var position in employee.AllPositions)
                {
                    // Positions are checked in AllPositions order, so the returned ids keep that
                    // order.
                    if(!PositionIsAssignedToUser(userId, position.PositionId, t))
                    {
                        unassignedPositions.Add(position.PositionId);
                    }
                }

                Log.TraceExit(unassignedPositions);
                return unassignedPositions;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void UpdateManagerOverrideAssignmentsWhenUpdatingPosition(EmployeePositionCargo updatedPosition, EmployeePositionCargo originalPosition)
        { UpdateManagerOverrideAssignmentsWhenUpdatingPosition(updatedPosition, originalPosition, null); }

        /// <summary>
        /// Applies a position edit to manager-based assignments inside one transaction: first the
        /// previous manager loses the position when needed, then the new manager gets it when
        /// needed. Example: an existing position moves from manager employee 5 to 8; the remove
        /// step drops it from 5's user unless that user sees all employees or owns the position's
        /// department, and the add step saves it for 8's user unless already assigned.
        /// </summary>
        internal void UpdateManagerOverrideAssignmentsWhenUpdatingPosition(EmployeePositionCargo updatedPosition, EmployeePositionCargo originalPosition, ITransactionHelper transaction)
        {
            Log.TraceEntry(updatedPosition, originalPosition, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Remove must run before add: when a position is being deleted, the remove step
                // clears all of its assignment and unwanted data, and the add step then returns on
                // IsDeleted, so nothing is re-added afterwards.
                RemovePositionAssignmentFromPreviousManagerIfNeeded(updatedPosition, originalPosition, t);
                AddPositionAssignmentToNewManagerIfNeeded(updatedPosition, originalPosition, t);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                // A manager employee id with no matching user raises a ValidationException in the
                // lookup helper; it is logged here and rethrown after an owned transaction is
                // aborted.
                Log.TraceCatch("Failure updating manager override assignments for position", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public EmployeeAssignmentCargoDictionaryList ListNotAssignedPositionsForUser(string userId)
        { return ListNotAssignedPositionsForUser(userId, null); }

        /// <summary>
        /// A single data-layer query; which positions count as not assigned is decided by that
        /// query, and nothing is filtered here.
        /// </summary>
        internal EmployeeAssignmentCargoDictionaryList ListNotAssignedPositionsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _sqlDb.ListNotAssignedPositionsForUser(userId, t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Replaces the user's list of unwanted position assignments with the position ids passed in.
        /// </summary>
        /// <param name="userId">User to replace the unwanted assignments for</param>
        /// <param name="unwantedPositions">The position ids that are replacing the users unwanted assignments</param>
        public void ReplaceUsersUnwantedPositionAssignments(string userId, List<long> unwantedPositions)
        { ReplaceUsersUnwantedPositionAssignments(userId, unwantedPositions, null); }

        /// <summary>
        /// Replaces the user's unwanted positions only when the requested set differs from the
        /// stored one. SetEquals ignores order and duplicates, so a request of [3, 3, 7] against a
        /// stored {7, 3} counts as unchanged and nothing is written or audited.
        /// </summary>
        internal void ReplaceUsersUnwantedPositionAssignments(string userId, List<long> unwantedPositions, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, unwantedPositions, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The stored set is read on the same transaction as the delete and save that
                // follow, so the comparison and the audit see the same state those writes start
                // from.
                HashSet<long> originalUnwantedList = ListUnwantedPositionsForUser(userId, t);
                var updatedUnwantedList = new HashSet<long>(unwantedPositions);

                if (!updatedUnwantedList.SetEquals(originalUnwantedList))
                {
                    // Delete-all followed by save-all rather than a per-id diff; the save gets the
                    // list as passed in, duplicates included, not the deduplicated set.
                    DeleteUnwantedPositionAssignmentsForUser(userId, t);
                    _sqlDb.SaveUnwantedPositionAssignmentsForUser(unwantedPositions, userId, t);

                    // The audit is given the set read before the delete, so it compares the state
                    // before the replace with the requested state.
                    SaveAuditLogForUnwantedAssignmentChanges(userId, unwantedPositions, originalUnwantedList, t);
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure replacing user position assignments", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Builds (userId, positionId) pair lists for the new and old unwanted sets and lets
        /// RelationList.GetAuditChanges diff them, naming each position by its employee's name and
        /// external employee id. No audit entry is saved when the diff is empty.
        /// </summary>
        private void SaveAuditLogForUnwantedAssignmentChanges(string userId, List<long> unwantedPositions, HashSet<long> originalUnwantedList, ITransactionHelper t)
        {
            // Each pair ties userId to one position id; the new list keeps any duplicates from the
            // requested list.
            RelationList<string, long> updatedPositionsList = new RelationList<string, long>(unwantedPositions.Select(x => new Pair<string, long>(userId, x)));
            RelationList<string, long> originalPositionsList = new RelationList<string, long>(originalUnwantedList.Select(x => new Pair<string, long>(userId, x)));

            // Employees are looked up for the union of both sides so that positions present on
            // only one side can still be named. Example: new [4, 9] and old {9, 12} give [4, 9,
            // 12].
            var union = unwantedPositions.Union(originalUnwantedList).ToList();

            var employeeCargoLookupList = GetPositionEmployeeCargoMapForAuditLogFromListOfPositions(union, t);

            var changes = updatedPositionsList.GetAuditChanges(AuditLogDataKey.EmployeeUnwantedAssignment, AuditLogDataKey.NONE, AuditLogDataKey.PositionId,
                                                                        originalPositionsList, employeeCargoLookupList,
                                                                        new Pair<AuditLogDataKey, Func<EmployeeCargo, object>>(AuditLogDataKey.Employee, s => s.Name),
                                                                        new Pair<AuditLogDataKey, Func<EmployeeCargo, object>>(AuditLogDataKey.ExternalEmployeeId, s => s.ExternalEmployeeId));

            if (changes.Any())
            {
                // The audit identity is built with FromSuperUser from userId, the user whose
                // unwanted list changed.
                AuditLogCargo newLogEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromSuperUser(userId), AuditEventType.UserUnwantedEmployeeAssignment, changes);

                AuditLogService auditLogService = new AuditLogService();
                auditLogService.SaveNewLogEntry(newLogEntry, t);
            }
        }


        /// <summary>
        /// Replaces the user's position assignments with the position ids passed in.
        /// </summary>
        /// <param name="userId">The user to replace the assignments for</param>
        /// <param name="assignments">The new position assignments for the user</param>
        public void ReplaceUsersPositionAssignments(string userId, List<PositionAssignment> assignments)
        { ReplaceUsersPositionAssignments(userId, assignments, null); }

        /// <summary>
        /// Replaces a user's explicit position assignments with the given list, including each
        /// one's read-only flag. Steps in order: read stored explicit assignments, force read-only
        /// on the user's own positions, stop if nothing changed, delete removed ids, insert new ids
        /// (validated first), update the flag on kept ids, then re-read and audit. Example: stored
        /// {10 ro=false, 11 ro=true}, requested {11 ro=false, 12 ro=false}: 10 is deleted, 12
        /// inserted, and 11 updated to false.
        /// </summary>
        internal void ReplaceUsersPositionAssignments(string userId, List<PositionAssignment> assignments, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, assignments, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // get a dictionary of the explicit assignments
                Dictionary<long, EmployeeAssignmentCargoMini> originalAssignments = ListAllUserAssignedPositionsAsMiniCargos(userId, t, AssignmentQueryType.ExplicitAssignments);
                // originalIds is captured before any write, so every later diff step compares
                // against the state at entry. The sync call that follows edits ReadOnly on the
                // passed-in PositionAssignment objects, so the change check, the inserts and the
                // read-only updates all use the forced values.
                HashSet<long> originalIds = new HashSet<long>(originalAssignments.Keys);

                // update ReadOnly value to FullAccessToSelf if needed
                SyncAssignedPositionsReadOnlyToFullAccessToSelf(userId, assignments, t);

                // early abort id list and readonly values are the same
                if (AssignmentsHaveNotChanged(originalIds, originalAssignments, assignments))
                { return; }

                // Reached only when ids or read-only flags differ; the early return above is
                // inside try, so an owned transaction is still finalized. newPositionIds removes
                // duplicate requested ids for the set-difference steps.
                HashSet<long> newPositionIds = new HashSet<long>(assignments.Select(x => x.PositionId));

                // delete old assignments
                DeleteUserAssignmentsWhereNeeded(originalIds, newPositionIds, userId, t);

                // save new assignments
                var positionsToCreateAssignmentsFor = assignments.Where(x => !originalIds.Contains(x.PositionId)).ToList();
                // Only ids that were not stored before are inserted; kept ids never go through the
                // insert, and their read-only changes are handled by the update step. The save
                // throws ValidationException if any new position is missing or deleted, which
                // stops the whole replace.
                if (positionsToCreateAssignmentsFor.Count > 0)
                {
                    SavePositionAssignmentsForUser(positionsToCreateAssignmentsFor, userId, t);
                }

                // Update readonly values --------
                UpdateUserAssignmentsReadOnlyValues(originalAssignments, assignments, newPositionIds, originalIds, userId, t);

                // Save audit log
                var updatedAssignments = ListAllUserAssignedPositionsAsMiniCargos(userId, t, AssignmentQueryType.ExplicitAssignments);
                // The audit compares the entry snapshot with a fresh read taken after all writes,
                // so it records what the database holds now rather than what was requested.
                SaveAuditLogForAssignmentChanges(userId, originalAssignments, updatedAssignments, t);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure replacing user position assignments", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Sets the read only value of the user's own positions among the passed assignments from the user's FullAccessToSelf setting
        /// </summary>
        private void SyncAssignedPositionsReadOnlyToFullAccessToSelf(string userId, List<PositionAssignment> assignments, ITransactionHelper t)
        {
            // The user lookup is skipped when there are no assignments to adjust. For a user
            // linked to an employee, each requested assignment on one of that employee's own
            // positions gets ReadOnly set to the opposite of FullAccessToSelf; other assignments
            // are left alone. Example: FullAccessToSelf is false and the user's employee holds
            // position 40, so an assignment for 40 becomes read-only even if it was requested as
            // editable.
            if (assignments.Count > 0)
            {
                BrukerService bruserService = new BrukerService();
                BrukerCargo user = bruserService.HentBruker(userId, t);

                // int.MinValue marks a user with no employee link; such a user has no own
                // positions, so no assignment is changed.
                if (user.EmployeeId != int.MinValue)
                {
                    EmployeeService employeeService = new EmployeeService();
                    var userEmployee = employeeService.GetEmployee(user.EmployeeId, t, false);

                    foreach (var posId in userEmployee.AllPositionIds)
                    {
                        // Only the first assignment with a matching id is changed; a second entry
                        // for the same position keeps its requested value.
                        var match = assignments.FirstOrDefault(x => x.PositionId == posId);

                        if (match != null)
                        {
                            match.ReadOnly = !user.FullAccessToSelf;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the positions for the requested ids in one call and checks each assignment against
        /// them. The first missing position, or a position with IsDeleted set, throws a
        /// ValidationException carrying an ErrorCode before anything is saved. ToDictionary throws
        /// ArgumentException if the loaded list holds the same position id twice.
        /// </summary>
        private void ValidatePositionsToSaveAsAssignmentsAreNotMarkedDeleted(List<PositionAssignment> assignments, ITransactionHelper t)
        {
            var employeeService = new EmployeeService();
            var positionsToSaveAssignmentsOn = assignments.Select(x => x.PositionId).ToList();
            var positionCargoMap = employeeService.ListPositionsByPositionIdsOrAll(positionsToSaveAssignmentsOn, t, true).ToDictionary(x => x.PositionId, x => x);

            // Validate that none are marked deleted. Also validity and exsistance
            foreach (var assignment in assignments)
            {
                EmployeePositionCargo positionCargo;
                if (!positionCargoMap.TryGetValue(assignment.PositionId, out positionCargo))
                {
                    throw new ValidationException($"Position with Id {assignment.PositionId} does not exist") { ErrorCode = "The position with this ID does not exist" };
                }

                if (positionCargo.IsDeleted)
                {
                    throw new ValidationException("Cant assign a deleted position") { ErrorCode = "Cant assign a deleted position" };
                }
            }
        }

        /// <summary>
        /// A two-stage check: the id sequences must match, and only then are read-only flags
        /// compared. The dictionary lookup in the second stage cannot miss, because every requested
        /// id is then a stored key. SequenceEqual compares position by position, so the same ids in
        /// another order count as changed and flow on to the diff steps, which work on sets.
        /// </summary>
        private bool AssignmentsHaveNotChanged(HashSet<long> originalIds, Dictionary<long, EmployeeAssignmentCargoMini> originalAssignments, List<PositionAssignment> assignments)
        {
            bool assignmentsHaveNotChanged = ListsHaveNotChanged(originalIds, assignments.Select(x => x.PositionId));
            if (assignmentsHaveNotChanged)
            {
                // Same positions, so the read only values decide
                assignmentsHaveNotChanged = !assignments.Any(x => originalAssignments[x.PositionId].ReadOnly != x.ReadOnly);
            }

            return assignmentsHaveNotChanged;
        }

        /// <summary>
        /// An empty requested set deletes all of the user's position assignments in one call
        /// instead of listing each stored id. Otherwise only stored ids missing from the request
        /// are deleted, and no call is made when there are none. Example: stored {1, 2, 3} and
        /// requested {2, 5} delete 1 and 3.
        /// </summary>
        private void DeleteUserAssignmentsWhereNeeded(HashSet<long> originalIds, HashSet<long> newPositionIds, string userId, ITransactionHelper t)
        {
            if (newPositionIds.Count == 0)
            {
                DeletePositionAssignmentsForUser(userId, t);
                return;
            }

            // delete old
            var positionsToRemoveAssignmentsFor = originalIds.Where(x => !newPositionIds.Contains(x)).ToList();
            if (positionsToRemoveAssignmentsFor.Count > 0)
            {
                DeletePositionsFromAssignmentsForUser(userId, positionsToRemoveAssignmentsFor, t);
            }
        }

        /// <summary>
        /// Takes ids present both before and after whose read-only flag changed, then groups them
        /// by the new flag, so the data layer is called at most twice, once for true and once for
        /// false. Example: kept 11 going from true to false and 14 going from false to true give
        /// one call with [11] and false and one with [14] and true.
        /// </summary>
        private void UpdateUserAssignmentsReadOnlyValues(Dictionary<long, EmployeeAssignmentCargoMini> originalAssignments, List<PositionAssignment> assignments, 
                                                        HashSet<long> newPositionIds, HashSet<long> originalIds, string userId, ITransactionHelper t)
        {
            var itemsUpdated = new HashSet<long>(newPositionIds.Where(x => originalIds.Contains(x)));
            var assignmentsUpdated = assignments.Where(x => itemsUpdated.Contains(x.PositionId) && originalAssignments[x.PositionId].ReadOnly != x.ReadOnly);
            foreach (var group in assignmentsUpdated.GroupBy(x => x.ReadOnly))
            {
                var posIds = group.Select(x => x.PositionId).ToList();
                _sqlDb.UpdatePositionsForUserWithReadOnlyValue(userId, posIds, group.Key, t);
            }
        }

        /// <summary>
        /// Diffs the two snapshots as lists of mini cargos and records changed, created and deleted
        /// entries under the three keys given to AuditListChangeOptions; a null snapshot counts as
        /// an empty list. The always-included keys put position, employee, external employee id and
        /// id on every change line. No entry is saved when the diff is empty.
        /// </summary>
        private void SaveAuditLogForAssignmentChanges(string userId, Dictionary<long, EmployeeAssignmentCargoMini> originalAssignments, Dictionary<long, EmployeeAssignmentCargoMini> newAssignments, ITransactionHelper t)
        {
            List<EmployeeAssignmentCargoMini> originalCargoes = originalAssignments?.Values.ToList() ?? new List<EmployeeAssignmentCargoMini>();
            List<EmployeeAssignmentCargoMini> updatedCargoes = newAssignments?.Values.ToList() ?? new List<EmployeeAssignmentCargoMini>();

            var auditCargoListKeyOptions = new AuditListChangeOptions(AuditLogDataKey.EmployeeAssignmentChanged, AuditLogDataKey.EmployeeAssignmentCreated,
                        AuditLogDataKey.EmployeeAssignmentDeleted);

            auditCargoListKeyOptions.AuditKeysToAlwaysInclude = new List<AuditLogDataKey> { AuditLogDataKey.PositionId, AuditLogDataKey.Employee, AuditLogDataKey.ExternalEmployeeId, AuditLogDataKey.Id };

            var changes = originalCargoes.GetAuditChangesForList(updatedCargoes, auditCargoListKeyOptions);

            if (changes.Any())
            {
                AuditLogCargo newLogEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromSuperUser(userId), AuditEventType.UserEmployeeAssignment, changes);

                AuditLogService auditLogService = new AuditLogService();
                auditLogService.SaveNewLogEntry(newLogEntry, t);
            }
        }

        /// <summary>
        /// Maps position ids to the employee cargo that holds them, for naming positions in audit
        /// entries. Every position of each returned employee enters the map, not only the requested
        /// ones, and when two employees list the same position id, the first one seen wins.
        /// </summary>
        private Dictionary<long, EmployeeCargo> GetPositionEmployeeCargoMapForAuditLogFromListOfPositions(List<long> positionIds, ITransactionHelper t)
        {
            var employeeService = new EmployeeService();

            // includeDeletedPositions is true so that positions of deleted employees can still be named
            // in the audit entry. The service is skipped when the list is empty.
            var employees = positionIds.Count > 0 ? employeeService.GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(positionIds.ToList(), null, includeDeletedPositions: true, false, t) :
                new Dictionary<int, EmployeeCargo>();

            var map = new Dictionary<long, EmployeeCargo>();
            foreach (var employee in employees.Values)
            {
                foreach (var position in employee.AllPositions)
                {
                    if (!map.ContainsKey(position.PositionId))
                    {
                        map.Add(position.PositionId, employee);
                    }
                }
            }

            return map;
        }

        public StringIdOgStringListe GetAuthorizationList(string userId, bool includeSelectItem = false)
        { return GetAuthorizationList(userId, includeSelectItem, null); }

        /// <summary>
        /// Builds the id/name list of users that can be picked. Restricted users, the user given by
        /// userId, and users whose linked employee is missing or ended before today are left out.
        /// Users without an employee link are added directly; linked users are resolved in one
        /// batched employee query. An empty display name falls back to the user id.
        /// </summary>
        internal StringIdOgStringListe GetAuthorizationList(string userId, bool includeSelectItem, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, includeSelectItem, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            StringIdOgStringListe list = new StringIdOgStringListe();
            // The placeholder keyed "-999" (formatted with the invariant culture) is added before
            // any user, so it comes first, and it is added outside the try.
            if (includeSelectItem)
            {
                list.Add((-999).ToString(System.Globalization.CultureInfo.InvariantCulture), Resources.WinTid.WinTid_Generell_VelgElement);
            }

            try
            {
                //hente autorisasjonsbrukere
                BrukerService bruserService = new BrukerService();
                BrukerListe brukere = bruserService.ListBrukere(t);

                SikkerhetService sikkerhetService = new SikkerhetService();
                EmployeeService employeeService = new EmployeeService();
                var restrictedPasswords = sikkerhetService.ListRestrictedPassordInfoCargoes(t);

                List<BrukerCargo> brukereWithEmployeeLink = new List<BrukerCargo>();
                List<int> employeeIds = new List<int>();
                foreach (var cargo in brukere.Values)
                {
                    // A user counts as restricted when any restricted-password record has the same
                    // user id, compared case-insensitively; the whole restricted list is scanned
                    // for each user.
                    var isRestricted = restrictedPasswords.Any(x => string.Equals(x.BrukerId, cargo.BrukerId, StringComparison.OrdinalIgnoreCase));
                    if (isRestricted)
                    {
                        continue;
                    }

                    //at some point, all users (but SA) will have at least one position
                    if (cargo.EmployeeId != int.MinValue)
                    {
                        // Linked users are held back until their employees are loaded, so in the
                        // result they follow all unlinked users.
                        brukereWithEmployeeLink.Add(cargo);
                        employeeIds.Add(cargo.EmployeeId);
                    }
                    //this is the superadministrator
                    else if (string.IsNullOrEmpty(userId) || cargo.BrukerId != userId)
                    {
                        // An unlinked user other than userId is added at once; a null or empty
                        // userId excludes nobody. This comparison with userId is ordinal and
                        // case-sensitive, while the restricted check is not.
                        if (!string.IsNullOrEmpty(cargo.Navn))
                        {
                            list.Add(cargo.BrukerId, cargo.Navn);
                        }
                        else
                        {
                            list.Add(cargo.BrukerId, cargo.BrukerId);
                        }
                    }
                }

                List<EmployeeCargo> employees = new List<EmployeeCargo>();
                // The employee query runs only when at least one user has an employee link.
                if (!employeeIds.IsNullOrEmpty())
                {
                    employees = employeeService.ListEmployeesByEmployeeId(employeeIds, t);
                }

                foreach (var bruker in brukereWithEmployeeLink)
                {
                    if(bruker.EmployeeId != int.MinValue)
                    {
                        // The list is scanned once per user, so two users linked to the same
                        // employee both find it.
                        var applicableEmployee = employees.FirstOrDefault(x => x.EmployeeId == bruker.EmployeeId);

                        // First condidion ensures no deleted, second condition ensures employee not retired
                        if(!(applicableEmployee == null || applicableEmployee.EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && applicableEmployee.EndDate < DateTime.Today))
                        {
                            // Reached when an employee was found and its EndDate is either the
                            // DATETIME_MINVALUE_FOR_WINTID sentinel or today or later, because &&
                            // binds tighter than || in the condition above. Example: EndDate
                            // yesterday leaves the user out, while EndDate today or the sentinel
                            // keeps them.
                            if (string.IsNullOrEmpty(userId) || bruker.BrukerId != userId)
                            {
                                if (!string.IsNullOrEmpty(bruker.Navn))
                                {
                                    list.Add(bruker.BrukerId, bruker.Navn);
                                }
                                else
                                {
                                    list.Add(bruker.BrukerId, bruker.BrukerId);
                                }
                            }
                        }
                    }
                    
                }
            }
            catch (Exception Ex)
            {
                Log.TraceCatch(Ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            // The exit trace and return come after the finally, so an owned transaction is already
            // finalized when the list is returned.
            Log.TraceExit(list);
            return list;
        }

        public bool PositionIsAssignedToUser(string userId, long positionId)
        { return PositionIsAssignedToUser(userId, positionId, null); }

        /// <summary>
        /// A single data-layer check; GetUnassignedPositionsForEmployee (once per position) and the
        /// manager add step both call it with their own transaction.
        /// </summary>
        internal bool PositionIsAssignedToUser(string userId, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, positionId, transaction);
            bool result;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                result = _sqlDb.PositionIsAssignedToUser(userId, positionId, t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Returns the user's calculated assignments, optionally for one department, from the
        /// per-user cache, filling it on a miss through ListUserAssignedPositions, which runs in a
        /// transaction of its own. emptyCache replaces the user's whole cache holder first, so
        /// every listing cached for that user is recomputed. Unlike the mini-cargo variant, a null
        /// or empty userId is not rejected here.
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Wrapper method for ListUserAssignedPositions")]
        public virtual EmployeeAssignmentCargoDictionaryList ListUserAssignedPositionsWithCaching(string userId, int? departmentId = null, bool emptyCache = false)
        {
            Log.TraceEntry(userId, departmentId, emptyCache);
            try
            {
                var cachedResults = GetUsersAssignmentCacheOrAdd(userId, emptyCache);
                var itemName = GetCalculatedAssignmentsItemNameFromOptions(MemoryCacheTypeEnum.UserAssignedPositions, departmentId);
                EmployeeAssignmentCargoDictionaryList assignments;
                bool found;
                // The lock guards only the dictionary read and write while the query runs outside
                // it, so two threads that miss together both query and the later write wins.
                lock (cachedResults.AssignmentCargoResults)
                { found = cachedResults.AssignmentCargoResults.TryGetValue(itemName, out assignments); }
                if (!found)
                {
                    assignments = ListUserAssignedPositions(userId, departmentId);

                    // The inner dictionaries are not thread safe, so they are only read and
                    // written under a lock.
                    lock (cachedResults.AssignmentCargoResults)
                    { cachedResults.AssignmentCargoResults[itemName] = assignments; }
                }

                Log.TraceExit(assignments);
                // The returned object is the instance held in the cache, so changes made to it are
                // seen by later readers until the holder is dropped or expires.
                return assignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed getting user assigned positions with caching", e);
                throw;
            }
        }

        /// <summary>
        /// The two kinds of cached listing; each maps to a fixed segment of the item name built
        /// below.
        /// </summary>
        private enum MemoryCacheTypeEnum
        {
            UserAssignedPositions, UserAssignedPositionsAsMiniCargos
        }

        /// <summary>
        /// Builds the item name used inside a user's cache holder from the listing kind, the query
        /// type and an optional department, joined with underscores. Example: UserAssignedPositions
        /// with department 7 and the default query type gives
        /// "assignmentsBase_ListUserAssignedPositions_calculated_forDepartmentId7". An enum value
        /// not listed throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetCalculatedAssignmentsItemNameFromOptions(MemoryCacheTypeEnum itemType, int? departmentId = null, AssignmentQueryType queryType = AssignmentQueryType.CalculatedAssignments)
        {
            var sb = new List<string> { "assignmentsBase" };

            switch (itemType)
            {
                case MemoryCacheTypeEnum.UserAssignedPositions:
                    sb.Add("ListUserAssignedPositions");
                    break;

                case MemoryCacheTypeEnum.UserAssignedPositionsAsMiniCargos:
                    sb.Add("ListUserAssignedPositionsMini");
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(itemType));
            }

            switch (queryType)
            {
                case AssignmentQueryType.CalculatedAssignments:
                    sb.Add("calculated");
                    break;

                case AssignmentQueryType.ExplicitAssignments:
                    sb.Add("explicit");
                    break;

                case AssignmentQueryType.AuthorizedAssignments:
                    sb.Add("authorized");
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(queryType));
            }

            // With no department no segment is added, so the whole-user listing and each
            // department's listing are stored under different names.
            if (departmentId.HasValue)
            {
                sb.Add($"forDepartmentId{departmentId.Value}");
            }

            return string.Join("_", sb);
        }

        public virtual Dictionary<long, EmployeeAssignmentCargoMini> ListAndCacheAllUserAssignedPositionsAsMiniCargos(string userId, bool emptyCache, 
                                                                                                    AssignmentQueryType queryType = AssignmentQueryType.CalculatedAssignments)
        { return ListAndCacheAllUserAssignedPositionsAsMiniCargos(userId, emptyCache, null, queryType); }

        /// <summary>
        /// The same cache pattern as the full-cargo listing, but for mini cargos keyed by position
        /// id, with one item per query type and no department segment. A null or empty userId
        /// throws InvalidOperationException inside try, so it is logged and an owned transaction is
        /// aborted. On a miss the query runs on t.
        /// </summary>
        internal virtual Dictionary<long, EmployeeAssignmentCargoMini> ListAndCacheAllUserAssignedPositionsAsMiniCargos(string userId, bool emptyCache, 
                                                                                                      ITransactionHelper transaction, AssignmentQueryType queryType = AssignmentQueryType.CalculatedAssignments)
        {
            Log.TraceEntry(userId, emptyCache, transaction, queryType);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (String.IsNullOrEmpty(userId))
                {
                    throw new InvalidOperationException("A user id must be provided for assignments!");
                }
                var cachedResults = GetUsersAssignmentCacheOrAdd(userId, emptyCache);
                var itemName = GetCalculatedAssignmentsItemNameFromOptions(MemoryCacheTypeEnum.UserAssignedPositionsAsMiniCargos, queryType : queryType);

                Dictionary<long, EmployeeAssignmentCargoMini> assignments;
                bool found;
                lock (cachedResults.AssignmentCargoMiniResults)
                { found = cachedResults.AssignmentCargoMiniResults.TryGetValue(itemName, out assignments); }
                if (!found)
                {
                    assignments = ListAllUserAssignedPositionsAsMiniCargos(userId, t, queryType);

                    lock (cachedResults.AssignmentCargoMiniResults)
                    { cachedResults.AssignmentCargoMiniResults[itemName] = assignments; }
                }

                Log.TraceExit(assignments);
                return assignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed getting user assigned positions", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Returns the user's cache holder, creating and storing an empty one when none is found or
        /// when emptyCache asks for a reset. The holder's absolute expiry is fifteen minutes after
        /// creation, so reads do not extend it and everything cached for the user expires together.
        /// </summary>
        private UserAssignmentsCache GetUsersAssignmentCacheOrAdd(string userId, bool emptyCache)
        {
            var keyForUser = GetListingCacheNameForUser(userId);

            UserAssignmentsCache cachedResultsForUser = null;
            if (emptyCache)
            {
                // With emptyCache the stored holder is removed and never read, so the fresh holder
                // built below takes its place.
                MemoryCache.Remove(keyForUser);
            }
            else
            {
                cachedResultsForUser = (UserAssignmentsCache)MemoryCache.Get(keyForUser);
            }

            // MemoryCache.Get returns null for a missing or expired key, so both cases build a new
            // holder.
            if (cachedResultsForUser == null)
            {
                cachedResultsForUser = new UserAssignmentsCache()
                {
                    AssignmentCargoResults = new Dictionary<string, EmployeeAssignmentCargoDictionaryList>(),
                    AssignmentCargoMiniResults = new Dictionary<string, Dictionary<long, EmployeeAssignmentCargoMini>>(),
                    UserId = userId
                };

                MemoryCache.Add(keyForUser, cachedResultsForUser, new System.Runtime.Caching.CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(15)
                });
            }

            return cachedResultsForUser;
        }

        public Dictionary<long, EmployeeAssignmentCargoMini> ListAllUserAssignedPositionsAsMiniCargos(string userId, AssignmentQueryType queryType = AssignmentQueryType.CalculatedAssignments)
        { return ListAllUserAssignedPositionsAsMiniCargos(userId, null, queryType); }

        /// <summary>
        /// Uncached read; ReplaceUsersPositionAssignments uses it with ExplicitAssignments so that
        /// its diff and audit see the database rather than a cached listing.
        /// </summary>
        internal Dictionary<long, EmployeeAssignmentCargoMini> ListAllUserAssignedPositionsAsMiniCargos(string userId, ITransactionHelper transaction, AssignmentQueryType queryType = AssignmentQueryType.CalculatedAssignments)
        {
            Log.TraceEntry(userId, transaction, queryType);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var assignments = _sqlDb.ListAllUserAssignedPositionsAsMiniCargos(userId, t, queryType);

                Log.TraceExit(assignments);
                return assignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing all user assigned positions as mini cargos", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public Dictionary<long, EmployeeAssignmentCargoMini> ListUserAssignedWithDeletedPositionsAsMiniCargos(string userId)
        { return ListUserAssignedWithDeletedPositionsAsMiniCargos(userId, null); }

        internal Dictionary<long, EmployeeAssignmentCargoMini> ListUserAssignedWithDeletedPositionsAsMiniCargos(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var assignments = _sqlDb.ListUserAssignedWithDeletedPositionsAsMiniCargos(userId, t);
                Log.TraceExit(assignments);
                return assignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing all user accessable deleted positions", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Lists the users position ids of unwanted assignments.
        /// </summary>
        /// <param name="userId">The user</param>
        /// <returns>The position ids representing the users chosen unwanted assignments</returns>
        public HashSet<long> ListUnwantedPositionsForUser(string userId)
        { return ListUnwantedPositionsForUser(userId, null); }

        /// <summary>
        /// Returns the stored unwanted ids as a set; ReplaceUsersUnwantedPositionAssignments
        /// compares the requested set against it with SetEquals.
        /// </summary>
        internal HashSet<long> ListUnwantedPositionsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                HashSet<long> unwantedAssignments = _sqlDb.ListUnwantedPositionsForUser(userId, t);
                Log.TraceExit(unwantedAssignments);
                return unwantedAssignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Lists all positions.
        /// </summary>
        /// <returns>a dictionary with the positionId as key and the assignment cargo as value</returns>
        public Dictionary<long, EmployeeAssignmentCargoMini> ListAllPositionsAsMiniCargos()
        { return ListAllPositionsAsMiniCargos(null); }

        internal Dictionary<long, EmployeeAssignmentCargoMini> ListAllPositionsAsMiniCargos(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var assignments = _sqlDb.ListAllPositionsAsMiniCargos(t);
                Log.TraceExit(assignments);
                return assignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing all positions as mini cargos", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Lists all employees who have a position assigned to a given user
        /// </summary>
        /// <param name="userId">The user</param>
        /// <param name="selectedDepartments">The departments which should be filtered on</param>
        /// <returns>The list of employees</returns>
        public EmployeeAssignmentCargoDictionaryList ListUserAssignedEmployees(string userId, List<int> selectedDepartments)
        { return ListUserAssignedEmployees(userId, selectedDepartments, null); }

        /// <summary>
        /// selectedDepartments is passed to the data layer unchanged; ListUserAssignedPositions
        /// sends null for no department filter and a one-element list for a single department.
        /// </summary>
        internal EmployeeAssignmentCargoDictionaryList ListUserAssignedEmployees(string userId, List<int> selectedDepartments, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, selectedDepartments, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var assignments = _sqlDb.ListUserAssignedEmployees(userId, selectedDepartments, t);
                Log.TraceExit(assignments);
                return assignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Could not list assigned positions for user " + userId, e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Lists all user assigned positions (all of them)
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList ListUserAssignedPositions(string userId, int? departmentId = null)
        { return ListUserAssignedPositions(userId, departmentId, null); }

        internal EmployeeAssignmentCargoDictionaryList ListUserAssignedPositions(string userId, int? departmentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, departmentId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A department id becomes a one-element filter list, and null means no filter. The
                // nested call receives t, so it neither aborts nor finalizes it.
                var assignments = ListUserAssignedEmployees(userId, departmentId.HasValue ? new List<int> { departmentId.Value } : null, t);

                Log.TraceExit(assignments);
                return assignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Could not list assigned positions for user " + userId, e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Lists the ids of the positions assigned to the given users
        /// </summary>
        /// <param name="userIds">The users</param>
        /// <returns>The position ids</returns>
        [Log]
        public List<long> ListAssignedPositionIdsForMultipleManagers(List<string> userIds)
        { return ListAssignedPositionIdsForMultipleManagers(userIds, null); }

        /// <summary>
        /// Uses DataHelper.TransactionWrapper, which receives the passed transaction and a lambda
        /// that is handed the transaction to use, in place of the explicit try/catch/finally used
        /// by most methods here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Log]
        internal List<long> ListAssignedPositionIdsForMultipleManagers(List<string> userIds, ITransactionHelper transaction)
        { return DataHelper.TransactionWrapper(transaction, t => _sqlDb.ListAssignedPositionIdsForMultipleManagers(userIds, t)); }

        public List<long> ListPositionIdsOfAssignedEmployees(string userId, List<int> selectedDepartments, List<long> positionIds = null)
        { return ListPositionIdsOfAssignedEmployees(userId, selectedDepartments, null, positionIds); }

        /// <summary>
        /// positionIds is an optional extra filter forwarded as is, with null leaving it out;
        /// ListUserAssignedPositionsRelationList calls this with no department filter.
        /// </summary>
        internal List<long> ListPositionIdsOfAssignedEmployees(string userId, List<int> selectedDepartments, ITransactionHelper transaction, List<long> positionIds = null)
        {
            Log.TraceEntry(userId, selectedDepartments, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var assignments = _sqlDb.ListPositionIdsOfAssignedEmployees(userId, selectedDepartments, t, positionIds);
                Log.TraceExit(assignments);
                return assignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Could not list assigned position ids for user " + userId, e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

        }

        /// <summary>
        /// Wraps the single id in a list and uses the list overload, in a transaction of its own.
        /// </summary>
        public void DeletePositionFromAssignmentsForUser(string userId, long positionId)
        {DeletePositionsFromAssignmentsForUser(userId, new List<long>(){positionId}, null);}

        public void DeletePositionsFromAssignmentsForUser(string userId, List<long> positionIds)
        { DeletePositionsFromAssignmentsForUser(userId, positionIds, null); }

        /// <summary>
        /// The catch aborts an owned transaction and rethrows without logging.
        /// </summary>
        internal void DeletePositionsFromAssignmentsForUser(string userId, List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, positionIds, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.DeletePositionFromAssignmentsForUser(userId, positionIds, t);
                Log.TraceExit();
            }
            catch (Exception)
            {
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Sletter en position fra unwantedassignments og position assignments
        /// </summary>
        /// <param name="positionId">Positionen som skal slettes.</param>
        public void DeletePositionFromPositionAssignmentsWithUnwanted(long positionId)
        { DeletePositionFromPositionAssignmentsWithUnwanted(positionId, null); }

        /// <summary>
        /// Takes no user id, so the removal from unwanted data and from assignments is by position
        /// alone. ManagerOverride handling calls this when a position goes from not deleted to
        /// deleted.
        /// </summary>
        internal void DeletePositionFromPositionAssignmentsWithUnwanted(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.DeletePositionFromUnwantedPositions(positionId, t);
                // Unwanted entries are removed before assignments, and both calls run on the same
                // t.
                _sqlDb.DeletePositionFromPositionAssignments(positionId, t);

                Log.TraceExit();
            }
            catch (Exception)
            {
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<ResignedEmployeeCargo> ListAssignedResignedEmployees(string userId)
        { return ListAssignedResignedEmployees(userId, null); }

        internal List<ResignedEmployeeCargo> ListAssignedResignedEmployees(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var resignedCargos = _sqlDb.ListAssignedResignedEmployees(userId, t);
                Log.TraceExit(resignedCargos);
                return resignedCargos;

            }
            catch (Exception e)
            {
                Log.TraceCatch("Error occurred when getting resigned employees assigned to user: " + userId, e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public Dictionary<string, HashSet<long>> ListAllUserPositionAssignments()
        { return ListAllUserPositionAssignments(null); }

        /// <summary>
        /// One query that returns each user id mapped to the set of its assigned position ids.
        /// </summary>
        internal Dictionary<string, HashSet<long>> ListAllUserPositionAssignments(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var allUserAssignments = _sqlDb.ListAllUserPositionAssignments(t);

                Log.TraceExit(allUserAssignments);
                return allUserAssignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing all user assignments", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public RelationList<string, long> ListUserAssignedPositionsRelationList(string userId)
        { return ListUserAssignedPositionsRelationList(userId, null); }

        /// <summary>
        /// Turns the user's assigned position ids, with no department filter, into a relation list
        /// of (userId, positionId) pairs; the nested call receives t.
        /// </summary>
        internal RelationList<string, long> ListUserAssignedPositionsRelationList(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var listAssignedPositionIdsForUser = ListPositionIdsOfAssignedEmployees(userId, null, t);
                var list = new RelationList<string, long>(userId);
                listAssignedPositionIdsForUser.ForEach(x => list.Add(userId, x));

                Log.TraceExit(list);
                return list;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void AssignPositionToManagersInList(long positionId, List<string> userList)
        { AssignPositionToManagersInList(positionId, userList, null); }

        /// <summary>
        /// Passes false as the data layer's flag; AssignPositionToManagersInListAsReadOnly makes
        /// the same call with true.
        /// </summary>
        internal void AssignPositionToManagersInList(long positionId, List<string> userList, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, userList, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.AssignPositionToManagersInList(positionId, userList, false, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void AssignPositionToManagersInListAsReadOnly(long positionId, List<string> userList)
        { AssignPositionToManagersInListAsReadOnly(positionId, userList, null); }

        /// <summary>
        /// Same data-layer call as AssignPositionToManagersInList but with the flag set to true,
        /// run through TransactionWrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Log]
        internal void AssignPositionToManagersInListAsReadOnly(long positionId, List<string> userList, ITransactionHelper transaction)
        { DataHelper.TransactionWrapper(transaction, t => { _sqlDb.AssignPositionToManagersInList(positionId, userList, true, t); }); }

        public void DeletePositionFromAssignmentsWhereDepartmentIsAutoAssigned(int departmentId, long positionId)
        { DeletePositionFromAssignmentsWhereDepartmentIsAutoAssigned(departmentId, positionId, null); }

        /// <summary>
        /// Paired with AssignPositionToUsersWithAutoAssignmentWhoOwnDepartment below; both take a
        /// department id and a position id and leave the choice of affected users to the data
        /// layer.
        /// </summary>
        internal void DeletePositionFromAssignmentsWhereDepartmentIsAutoAssigned(int departmentId, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentId, positionId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.DeletePositionFromAssignmentsWhereDepartmentIsAutoAssigned(departmentId, positionId, t);
                Log.TraceExit();
            }
            catch (Exception)
            {
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void AssignPositionToUsersWithAutoAssignmentWhoOwnDepartment(int departmentId, long positionId)
        { AssignPositionToUsersWithAutoAssignmentWhoOwnDepartment(departmentId, positionId, null); }

        internal void AssignPositionToUsersWithAutoAssignmentWhoOwnDepartment(int departmentId, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentId, positionId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.AssignPositionToUsersWithAutoAssignmentWhoOwnDepartment(departmentId, positionId, t);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void SavePositionAssignmentsForUser(List<PositionAssignment> assignments, string userId)
        { SavePositionAssignmentsForUser(assignments, userId, null); }

        /// <exception cref="ValidationException">Throws exception if any position has been marked as deleted</exception>
        internal void SavePositionAssignmentsForUser(List<PositionAssignment> positionIds, string userId, ITransactionHelper transaction)
        {
            // Validation runs first, so one missing or deleted position fails the whole batch
            // before anything is written; ReplaceUsersPositionAssignments and the manager add step
            // both save through here.
            Log.TraceEntry(positionIds, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                ValidatePositionsToSaveAsAssignmentsAreNotMarkedDeleted(positionIds, t);

                _sqlDb.SavePositionAssignmentsForUser(positionIds, userId, t);
                Log.TraceExit();
            }
            catch (Exception)
            {
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Deletes all unwanted position assignments for user.
        /// </summary>
        /// <param name="userId">The id of the user.</param>
        public void DeleteUnwantedPositionAssignmentsForUser(string userId)
        { DeleteUnwantedPositionAssignmentsForUser(userId, null); }

        /// <summary>
        /// ReplaceUsersUnwantedPositionAssignments calls this right before re-saving the list, on
        /// the same transaction.
        /// </summary>
        internal void DeleteUnwantedPositionAssignmentsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.DeleteUnwantedPositionAssignmentsForUser(userId, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Deletes all position assignments for the user.
        /// </summary>
        /// <param name="userId">The id of the user.</param>
        public void DeletePositionAssignmentsForUser(string userId)
        { DeletePositionAssignmentsForUser(userId, null); }

        /// <summary>
        /// DeleteUserAssignmentsWhereNeeded uses this single call when the requested set is empty.
        /// </summary>
        internal void DeletePositionAssignmentsForUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.DeletePositionAssignmentsForUser(userId, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void ChangeUserIdInPositionAssignments(string oldUserId, string newUserId)
        { ChangeUserIdInPositionAssignments(oldUserId, newUserId, null); }

        /// <summary>
        /// Moves the position assignments from oldUserId to newUserId through one data-layer call;
        /// ChangeUserIdInDepartmentAssignments is the department counterpart.
        /// </summary>
        internal void ChangeUserIdInPositionAssignments(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldUserId, newUserId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.ChangeUserIdInPositionAssignments(oldUserId, newUserId, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void ChangePositionIdInPositionAssignments(long oldPositionId, long newPositionId)
        { ChangePositionIdInPositionAssignments(oldPositionId, newPositionId, null); }

        /// <summary>
        /// Public route for code that already holds a transaction; the plain public overload passes
        /// null instead.
        /// </summary>
        public void ChangePositionIdInPositionAssignmentsPublic(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            ChangePositionIdInPositionAssignments(oldPositionId, newPositionId, transaction);
        }

        internal void ChangePositionIdInPositionAssignments(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldPositionId, newPositionId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.ChangePositionIdInPositionAssignments(oldPositionId, newPositionId, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        private void AddPositionAssignmentToNewManagerIfNeeded(EmployeePositionCargo updatedPosition, EmployeePositionCargo originalPosition, ITransactionHelper t)
        {
            // True only for an existing position whose manager id did not change; a new position
            // always counts as a manager change. Example: a new position with manager 8 goes on,
            // while an edit that keeps manager 8 returns.
            bool havePreviousManager = !updatedPosition.IsNew && !originalPosition.IsNew && updatedPosition.ManagerEmployeeId == originalPosition.ManagerEmployeeId;

            // Returns early unless we have new manager setup
            if (updatedPosition.ManagerEmployeeId == int.MinValue || havePreviousManager)
            { return; }

            if (updatedPosition.IsDeleted)
            {
                // When deleting a position, remove the assignment instead of adding
                return;
            }

            // The manager is found through their employee id; when no user matches, a
            // ValidationException stops the whole position update.
            var manager = GetManagerCargoByEmployeeIdOrThrowException(updatedPosition.ManagerEmployeeId, t);

            // A manager with the all-employees setting gets no explicit assignment.
            if (IsManagerAssignedAllEmployees(manager))
            { return; }

            // Positions the manager already has are skipped, so the insert never duplicates an
            // assignment.
            if (PositionIsAssignedToUser(manager.BrukerId, updatedPosition.PositionId, t))
            { return; }

            SavePositionAssignmentsForUser(new List<PositionAssignment> { new PositionAssignment(updatedPosition.PositionId, false) }, manager.BrukerId, t);
        }

        /// <summary>
        /// HentBruker is called here with an employee id, so the lookup is by employee rather than
        /// by user id.
        /// </summary>
        private BrukerCargo GetManagerCargoByEmployeeIdOrThrowException(int employeeId, ITransactionHelper t)
        {
            BrukerService brukerService = new BrukerService();
            var manager = brukerService.HentBruker(employeeId, t);

            if (manager == null)
            {
                throw new ValidationException($"Manager with employee Id {employeeId} not found");
            }

            return manager;
        }

        private bool IsManagerAssignedAllEmployees(BrukerCargo managerCargo)
        {
            // Value of 1 means assigned all employees
            return managerCargo.Vedlikehold == 1;
        }

        /// <summary>
        /// Decides whether the previous manager loses the position. In order: nothing happens for
        /// new positions or when the previous state had no manager; a delete transition removes the
        /// position from all assignment and unwanted data; an unchanged manager stops here;
        /// otherwise the previous manager keeps the position only when they see all employees or
        /// own its department.
        /// </summary>
        private void RemovePositionAssignmentFromPreviousManagerIfNeeded(EmployeePositionCargo updatedPosition, EmployeePositionCargo originalPosition, ITransactionHelper t)
        {
            // Early return for situations where we don't need to remove any assignments
            if (updatedPosition.IsNew || originalPosition.ManagerEmployeeId == int.MinValue)
            { return; }

            // Only the transition from not deleted to deleted triggers this, and it comes before
            // the manager comparison, so it applies even when the manager did not change.
            if (updatedPosition.IsDeleted && !originalPosition.IsDeleted)
            {
                // When deleting a position, remove the assignment after deletion and all unwanted
                DeletePositionFromPositionAssignmentsWithUnwanted(updatedPosition.PositionId, t);
                return;
            }

            // Check if the update had an impact on the manager cargo in a way that we dont need to do any removal
            if (!updatedPosition.IsNew && !originalPosition.IsNew && updatedPosition.ManagerEmployeeId == originalPosition.ManagerEmployeeId)
            { return; }

            var manager = GetManagerCargoByEmployeeIdOrThrowException(originalPosition.ManagerEmployeeId, t);

            // The updated position's department is checked, so a previous manager who owns the
            // department the position now belongs to keeps the assignment.
            if (IsManagerAssignedAllEmployeesOrOwnsPositionsDepartment(manager, updatedPosition.DepartmentId, t))
            { return; }

            DeletePositionsFromAssignmentsForUser(manager.BrukerId, new List<long> { updatedPosition.PositionId }, t);
        }

        /// <summary>
        /// Department ownership is read from the database through ListUsersDepartmentAssignments;
        /// each pair's Second holds the department id.
        /// </summary>
        private bool IsManagerAssignedAllEmployeesOrOwnsPositionsDepartment(BrukerCargo managerCargo, int departmentId, ITransactionHelper t)
        {
            if (IsManagerAssignedAllEmployees(managerCargo))
            { return true; }

            var managersAssignedDepartments = ListUsersDepartmentAssignments(managerCargo.BrukerId, t);
            if (managersAssignedDepartments.Any(x => x.Second == departmentId))
            { return true; }

            return false;
        }

        public void ReplaceUsersDepartmentAssignments(string userId, List<int> departmentIds)
        { ReplaceUsersDepartmentAssignments(userId, departmentIds, null); }

        /// <summary>
        /// Replaces a user's department assignments: read the stored pairs, stop early when the
        /// lists match, delete dropped departments, save added ones, then audit against the stored
        /// pairs. Example: stored {1, 2} and requested [2, 4] delete 1 and save 4.
        /// </summary>
        internal void ReplaceUsersDepartmentAssignments(string userId, List<int> departmentIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, departmentIds, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Do not use department cache here, use sql instead to avoid any invalid cache items
                var departmentAssignments = ListUsersDepartmentAssignments(userId, t);

                // The set removes repeated department ids from the stored pairs.
                var originalDepartmentIdsMap = new HashSet<int>(departmentAssignments.Select(x => x.Second));

                // early abort if id lists are the same
                if (ListsHaveNotChanged(originalDepartmentIdsMap.ToList(), departmentIds))
                {
                    return;
                }

                // Reached when the sequences differ, including the same ids in another order,
                // because SequenceEqual compares position by position; the steps below use sets,
                // so order no longer matters there.
                var departmentIdsMap = new HashSet<int>(departmentIds);

                // old assigments should be removed
                DeleteDepartmentAssignmentsWhereNeeded(departmentIdsMap, originalDepartmentIdsMap, userId, t);

                // New assigments should be added
                var departmentIdsToCreateAssignmentsFor = departmentIdsMap.Where(x => !originalDepartmentIdsMap.Contains(x)).ToList();
                // Called even when no department is new, in which case the list is empty.
                SaveDepartmentAssignmentsForUser(userId, departmentIdsToCreateAssignmentsFor, t);

                // The audit gets the stored pairs read at entry and the requested list, not the
                // deduplicated set.
                SaveAuditLogForDepartmentAssignmentchanges(departmentAssignments, departmentIds, userId, t);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Names each department in the audit by its name and, when department ids are
        /// alphanumeric, also by its alphanumeric id, taken from a full department listing. The new
        /// state is rebuilt as (userId, departmentId) pairs and diffed against the stored pairs; no
        /// entry is saved for an empty diff.
        /// </summary>
        private void SaveAuditLogForDepartmentAssignmentchanges(RelationList<string, int> original, List<int> departmentIds, string userId, ITransactionHelper t)
        {
            // Get department cargoes for logging purposes.
            var enhetService = new EnhetService();
            var departmentCargoes = enhetService.ListDepartmentNameNrAlfa(t);
            // ToDictionary throws ArgumentException if the listing holds the same department id
            // twice.
            var departmentCargoMap = departmentCargoes.ToDictionary(x => x.DepartmentId , x => x);

            // Build audit configuration
            List<Pair<AuditLogDataKey, Func<DepartmentNameNrCargo, object>>> dataFunctionList = new List<Pair<AuditLogDataKey, Func<DepartmentNameNrCargo, object>>>()
            {
                new Pair<AuditLogDataKey, Func<DepartmentNameNrCargo, object>>(AuditLogDataKey.Employee, department => department.DepartmentName)
            };

            var grunndataService = new GrunndataService();
            // The alphanumeric id is added to the audit data only when this setting reports
            // department ids as alphanumeric.
            if (grunndataService.IsDepartmentIdAlphaNumeric(t))
            {
                dataFunctionList.Add(new Pair<AuditLogDataKey, Func<DepartmentNameNrCargo, object>>(AuditLogDataKey.DepartmentIdAlphanumeric, department => department.DepartmentAlphaNumeric));
            }

            var changes = new RelationList<string, int>(departmentIds.Select(x => new Pair<string, int>(userId, x)))
                .GetAuditChanges(AuditLogDataKey.DepartmentAssignment, AuditLogDataKey.NONE, AuditLogDataKey.DepartmentId, original, departmentCargoMap, dataFunctionList.ToArray());

            if (changes.Any())
            {
                var logEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromSuperUser(userId), AuditEventType.UserDepartmentAssignment, changes);

                AuditLogService auditLogService = new AuditLogService();
                auditLogService.SaveNewLogEntry(logEntry, t);
            }
        }

        /// <summary>
        /// An empty request deletes through the no-list form of the delete call; otherwise only
        /// stored departments missing from the request are passed, and no call is made when there
        /// are none. Example: stored {1, 2, 3} and requested {3} delete 1 and 2.
        /// </summary>
        private void DeleteDepartmentAssignmentsWhereNeeded(HashSet<int> departmentIdsMap, HashSet<int> originalDepartmentIdsMap, string userId, ITransactionHelper t)
        {
            // Remove departments that are not in original
            if (departmentIdsMap.Count == 0)
            {
                DeleteDepartmentAssignmentsInListOrAllForUser(userId, t);
                return;
            }
            var departmentAssignmentsToDelete = originalDepartmentIdsMap.Where(x => !departmentIdsMap.Contains(x)).ToList();
            if (departmentAssignmentsToDelete.Count > 0)
            {
                DeleteDepartmentAssignmentsInListOrAllForUser(userId, t, departmentAssignmentsToDelete);
            }
        }

        /// <summary>
        /// An ordered, element-wise comparison using the default equality of T; it is true only
        /// when both sequences have the same length and the same order.
        /// </summary>
        private bool ListsHaveNotChanged<T>(IEnumerable<T> original, IEnumerable<T> newList)
        {
            return original.SequenceEqual(newList);
        }

        public EmployeeAssignmentCargoDictionaryList ListResignedAssignedPositionsForUser(string userId, DateTime fromDate)
        { return ListResignedAssignedPositionsForUser(userId, fromDate, null); }

        /// <summary>
        /// fromDate is passed to the data layer but is not part of the entry trace.
        /// </summary>
        internal EmployeeAssignmentCargoDictionaryList ListResignedAssignedPositionsForUser(string userId, DateTime fromDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var list = _sqlDb.ListResignedAssignedPositionsForUser(userId, fromDate, t);
                Log.TraceExit(list);
                return list;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<long> ListPositionIdsAssignedByDepartmentsForBruker(string userId)
        { return ListPositionIdsAssignedByDepartmentsForBruker(userId, null); }

        /// <summary>
        /// The single-user form of the batch lookup; a user missing from the result gets a new
        /// empty list. The transaction is passed through untouched, so the batch method decides
        /// ownership.
        /// </summary>
        internal List<long> ListPositionIdsAssignedByDepartmentsForBruker(string userId, ITransactionHelper transaction)
        {
            var userPosList = ListPositionIdsAssignedByDepartmentsForBrukerIds(new List<string> { userId }, transaction);

            if (userPosList.ContainsKey(userId))
            { return userPosList[userId]; }

            return new List<long>();
        }

        public Dictionary<string, List<long>> ListPositionIdsAssignedByDepartmentsForBrukerIds(List<string> userIds)
        { return ListPositionIdsAssignedByDepartmentsForBrukerIds(userIds, null); }

        internal Dictionary<string, List<long>> ListPositionIdsAssignedByDepartmentsForBrukerIds(List<string> userIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(userIds, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Null or empty input returns an empty dictionary without a query; the return is
                // inside try, so an owned transaction is still finalized.
                if (userIds.IsNullOrEmpty())
                { return new Dictionary<string, List<long>>(); }


                var result = _sqlDb.ListPositionIdsAssignedByDepartmentsForBrukerIds(userIds, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing positionids assigned by departments for bruker ids in list", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<string> ListUsersWhoShouldGetPositionAutoAssigned(long positionId)
        { return ListUsersWhoShouldGetPositionAutoAssigned(positionId, null); }

        /// <summary>
        /// Returns the user ids the data layer selects for auto-assignment of the position; on
        /// failure it rethrows after aborting an owned transaction, without logging.
        /// </summary>
        internal List<string> ListUsersWhoShouldGetPositionAutoAssigned(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _sqlDb.ListUsersWhoShouldGetPositionAutoAssigned(positionId, t);

                Log.TraceExit(result);
                return result;
            }
            catch
            {
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void ChangeUserIdInDepartmentAssignments(string oldUserId, string newUserId)
        { ChangeUserIdInDepartmentAssignments(oldUserId, newUserId, null); }

        internal void ChangeUserIdInDepartmentAssignments(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldUserId, newUserId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Department counterpart of ChangeUserIdInPositionAssignments.
                _sqlDb.ChangeUserIdInDepartmentAssignments(oldUserId, newUserId, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void DeleteDepartmentFromDepartmentAssignments(int departmentId)
        { DeleteDepartmentFromDepartmentAssignments(departmentId, null); }

        internal void DeleteDepartmentFromDepartmentAssignments(int departmentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.DeleteDepartmentFromDepartmentAssignments(departmentId, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void DeleteDepartmentAssignmentsInListOrAllForUser(string userId, List<int> departmentsToDelete = null)
        { DeleteDepartmentAssignmentsInListOrAllForUser(userId, null, departmentsToDelete); }

        /// <summary>
        /// A null departmentsToDelete is passed to the data layer as is;
        /// DeleteDepartmentAssignmentsWhereNeeded uses that form when the requested set is empty.
        /// </summary>
        internal void DeleteDepartmentAssignmentsInListOrAllForUser(string userId, ITransactionHelper transaction, List<int> departmentsToDelete = null)
        {
            Log.TraceEntry(userId, transaction, departmentsToDelete);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.DeleteDepartmentAssignmentsInListOrAllForUser(userId, departmentsToDelete, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Saves department assignment via user
        /// </summary>
        /// <param name="userId">Id of user</param>
        /// <param name="departmentId">Id to assign to user</param>
        public void SaveDepartmentAssignmentsforUser(string userId, int departmentId)
        { SaveDepartmentAssignmentsForUser(userId, new List<int> { departmentId }, null); }

        /// <summary>
        /// Saves department assignment via user
        /// </summary>
        /// <param name="userId">Id of user</param>
        /// <param name="departmentIds">Id's to assign to user</param>
        public void SaveDepartmentAssignmentsforUser(string userId, List<int> departmentIds)
        { SaveDepartmentAssignmentsForUser(userId, departmentIds, null); }

        /// <summary>
        /// Both public SaveDepartmentAssignmentsforUser overloads end up here, each with a
        /// transaction of its own.
        /// </summary>
        internal void SaveDepartmentAssignmentsForUser(string userId, List<int> departmentIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, departmentIds, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.SaveDepartmentAssignmentsforUser(userId, departmentIds, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Lists all assigned departments for the given user
        /// </summary>
        /// <param name="userId">The id of the user</param>
        /// <returns>A relationlist of assigned departments</returns>
        public RelationList<string, int> ListUsersDepartmentAssignments(string userId)
        { return ListUsersDepartmentAssignments(userId, null); }

        /// <summary>
        /// Read from the database on every call; ReplaceUsersDepartmentAssignments and the manager
        /// department check both depend on it being uncached.
        /// </summary>
        internal RelationList<string, int> ListUsersDepartmentAssignments(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var userDepartmentAssignments = _sqlDb.ListUsersDepartmentAssignments(userId, t);
                Log.TraceExit(userDepartmentAssignments);
                return userDepartmentAssignments;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing users department assignments", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Lists all assigned departments for the given user
        /// </summary>
        /// <param name="userId">The id of the user</param>
        /// <returns>A collection of assigned departments</returns>
        public List<DepartmentNameNrCargo> ListAssignedDepartmentsForUser(string userId)
        { return ListAssignedDepartmentsForUser(userId, null); }

        /// <summary>
        /// Runs through TransactionWrapper; the exit trace is written inside the lambda, before the
        /// list is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Log]
        internal List<DepartmentNameNrCargo> ListAssignedDepartmentsForUser(string userId, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                List<DepartmentNameNrCargo> list = _sqlDb.ListAssignedDepartmentsForUser(userId, t);

                Log.TraceExit(list);
                return list;
            });
        }

        /// <summary>
        /// Lists all assigned firms for the given user
        /// </summary>
        /// <param name="userId">The id of the user</param>
        /// <returns>A collection of assigned firms</returns>
        public List<FirmNameNrCargo> ListAssignedFirmsForUser(string userId)
        { return ListAssignedFirmsForUser(userId, null); }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Log]
        internal List<FirmNameNrCargo> ListAssignedFirmsForUser(string userId, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                List<FirmNameNrCargo> list = _sqlDb.ListAssignedFirmsForUser(userId, t);

                Log.TraceExit(list);
                return list;
            });
        }

        /// <summary>
        /// One data-access object per service instance; every database call in this class goes
        /// through it.
        /// </summary>
        private readonly AssignmentsSqlDb _sqlDb = new AssignmentsSqlDb();

        /// <summary>
        /// Static and shared by every instance in the process; each user gets one entry holding a
        /// holder with two result dictionaries.
        /// </summary>
        public static readonly System.Runtime.Caching.MemoryCache MemoryCache = new System.Runtime.Caching.MemoryCache("AssignmentsServiceCache");
        /// <summary>
        /// Drops the user's whole cache holder, so both the full-cargo and the mini-cargo listings
        /// are recomputed on next use; being static, it can be called without a service instance.
        /// </summary>
        public static void ClearMemoryCacheListingEntriesForUser(string username)
        {
            Log.TraceEntry(username);

            try
            {
                RemoveListingMemoryCacheForUser(username);
            }
            catch (Exception e)
            {
                Log.TraceCatch(string.Format("Failure clearing memorycache entries for username {0}", username), e);
                throw;
            }
        }

        /// <summary>
        /// The same key is used to store, read and remove a user's holder; user ids that differ
        /// only in case get separate entries.
        /// </summary>
        private static string GetListingCacheNameForUser(string userId)
        { return "AssignmentsCache_listing_" + userId; }

        private static void RemoveListingMemoryCacheForUser(string username)
        {
            string keyForUsername = GetListingCacheNameForUser(username);
            MemoryCache.Remove(keyForUsername);
        }
    }
}
