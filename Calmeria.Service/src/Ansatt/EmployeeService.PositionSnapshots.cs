using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.DataAccess.Employee;
using Calmeria.Service.Grunndata;
using System.ServiceModel;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.AuditLog;
using Calmeria.DataAccess;
using Calmeria.Service.ShiftPlan;
using Calmeria.Service;
using Calmeria.Service.Assignments;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration;

namespace Calmeria.Service.Ansatt
{
    public partial class EmployeeService : AbstractService
    {
        internal List<int> GetEmployeeIdsFromPositionIds(List<long> positions, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positions, transaction });
            // When no transaction is passed, this method owns a new one; it aborts it on failure
            // and finalizes it in finally. A transaction passed by the caller is left for the
            // caller to end. The same pattern is used by the other methods that take a
            // transaction.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var result = _db.GetEmployeeIdsFromPositionIds(positions, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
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

        public int GetEmployeeIdsFromUserName(string userName)
        {
            return this.GetEmployeeIdsFromUserName(userName, null);
        }


        /// <summary>
        /// Get employee id's from user name.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="transaction">The transaction helper to abort transaction if exception is thrown.</param>
        /// <returns></returns>
        [Log]
        internal int GetEmployeeIdsFromUserName(string userName, ITransactionHelper transaction)
        {
            return _db.GetEmployeeIdFromUserName(userName, transaction);
        }


        /// <summary>
        /// Gets the position ids for all positions that are active on a given date. Also returned are positions for employees without positions.
        /// </summary>
        /// <param name="activeDate">The active date.</param>
        /// <returns></returns>
        public List<long> ListPositionsThatAreActiveOnGivenDate(DateTime activeDate)
        {
            return ListPositionsThatAreActiveOnGivenDate(activeDate, null);
        }
        /// <summary>
        /// Gets the position ids for all positions that are active on a given date. Also returned are positions for employees without positions.
        /// </summary>
        /// <param name="activeDate">The active date.</param>
        /// <param name="transaction">The transaction helper to abort transaction if exception is thrown.</param>
        /// <returns></returns>
        [Log]
        internal List<long> ListPositionsThatAreActiveOnGivenDate(DateTime activeDate, ITransactionHelper transaction)
        {
            return _db.ListPositionsThatAreActiveOnGivenDate(activeDate, transaction);
        }

        public long? GetPositionIdFromExternalPositionId(string externalPositionId)
        {
            return this.GetPositionIdFromExternalPositionId(externalPositionId, null);
        }


        /// <summary>
        /// Finds position id from external position id.
        /// </summary>
        /// <param name="externalPositionId">The external position id.</param>
        /// <param name="transaction">The transaction to abort transaction if exception is thrown.</param>
        /// <returns></returns>
        internal long? GetPositionIdFromExternalPositionId(string externalPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { externalPositionId, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            long? result = null;
            try
            {
                // A null or empty external id returns null without querying.
                if (!string.IsNullOrEmpty(externalPositionId))
                {
                    result = _db.GetPositionIdFromExternalPositionId(externalPositionId, t);
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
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
        /// Gets the position id from employee id and external position id
        /// </summary>
        /// <param name="externalEmployeeId"></param>
        /// <param name="externalPositionId"></param>
        /// <param name="includeDeletedPositions"></param>
        /// <returns></returns>
        public long? GetPositionIdByExternalEmployeeIdAndExternalPositionId(long externalEmployeeId, string externalPositionId, bool includeDeletedPositions = false)
        {
            return this.GetPositionIdByExternalEmployeeIdAndExternalPositionId(externalEmployeeId, externalPositionId, null, includeDeletedPositions);
        }


        /// <summary>
        /// Gets the position id from employee id and external position id
        /// </summary>
        /// <param name="externalEmployeeId"></param>
        /// <param name="externalPositionId"></param>
        /// <param name="transaction"></param>
        /// <param name="includeDeletedPositions"></param>
        /// <returns></returns>
        internal long? GetPositionIdByExternalEmployeeIdAndExternalPositionId(long externalEmployeeId, string externalPositionId, ITransactionHelper transaction,
            bool includeDeletedPositions = false)
        {
            Log.TraceEntry(externalEmployeeId, externalPositionId, transaction, includeDeletedPositions);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                long? result = _db.GetPositionIdByExternalEmployeeIdAndExternalPositionId(externalEmployeeId, externalPositionId, t, includeDeletedPositions);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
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
        /// Marks the position as deleted.
        /// </summary>
        /// <param name="positionId">The position id.</param>
        public void MarkPositionDeleted(long positionId)
        {
            MarkPositionDeleted(positionId, null);
        }


        /// <summary>
        /// Marks the position as deleted.
        /// </summary>
        /// <param name="positionId">The position id.</param>
        /// <param name="transaction">The transaction to abort if exception is thrown.</param>
        internal void MarkPositionDeleted(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // load current position data
                var position = _db.GetEmployeePosition(positionId, t);

                // copy old data for comparison
                var oldData = position.GetAuditData();


                // The position is only flagged deleted and saved, not removed. The audit data is
                // captured before the flag is set, so the diff shows the change.
                position.IsDeleted = true;
                _db.SaveEmployeePosition(position, t);


                // Audit log of marking position deleted
                AuditEventType action = AuditEventType.PositionChanged;
                var changes = position.AuditLogDataChanges(oldData);

                // An audit entry is written only when something actually changed, so marking an
                // already deleted position logs nothing.
                if (changes.Any())
                {
                    var logEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromPosition(positionId, position.EmployeeId), action, changes);
                    AuditLogService svc = new AuditLogService();
                    svc.SaveNewLogEntry(logEntry, t);
                }


                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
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
        /// Saves the employee position snapshot from WTJobb.
        /// </summary>
        /// <param name="employee">The EmployeeCargo object with all the changes.</param>
        /// <param name="newAndUpdatedPositions">The new and updated positions.</param>
        /// <param name="lastChangedBy"></param>
        /// <param name="importType"></param>
        /// <param name="log"></param>
        /// <returns>The EmployeeId of the employee</returns>
        public int SaveEmployeePositionSnapshot(
            EmployeeCargo employee, 
            IEnumerable<EmployeePositionCargoWithRelations> newAndUpdatedPositions,
            string lastChangedBy,
            EmployeePositionImportTypeEnum importType,
            List<string> log)
        {
            HashSet<long> deletedPositionIds;
            return SaveEmployeePositionSnapshot(employee, newAndUpdatedPositions, lastChangedBy, importType, null, log, out deletedPositionIds);
        }

        /// <summary>
        /// Saves the employee position snapshot from WTJobb.
        /// </summary>
        /// <param name="newOrUpdatedEmployee">EmployeeCargo with the desired state.</param>
        /// <param name="newAndUpdatedPositions">The new and updated positions.</param>
        /// <param name="lastChangedBy">Who initiated the change we are saving</param>
        /// <param name="importType">How have you generated the input. I.e. what sources of your datasource should we believe if the input is contradictory to reality?</param>
        /// <param name="transaction">The transaction to abort transaction if exception is thrown.</param>
        /// <param name="log">The log.</param>
        /// <param name="deletedPositionIds">The deleted position ids.</param>
        /// <param name="stretchPositionDatesWithEmployeeDates">If you do not specify the StartDate and EndDate of the position, then tell this submethod to make position duration set to the start and/or end of the employee.</param>
        /// <param name="originalEmployee">(Optional) You can give back the EmployeeCargo that you read from the server if you are doing that anyways, as we otherwise need to re-read the data.</param>
        /// <returns>
        /// The EmployeeId of the employee
        /// </returns>
        internal int SaveEmployeePositionSnapshot(
            EmployeeCargo newOrUpdatedEmployee,
            IEnumerable<EmployeePositionCargoWithRelations> newAndUpdatedPositions,
            string lastChangedBy,
            EmployeePositionImportTypeEnum importType,
            ITransactionHelper transaction, 
            List<string> log, 
            out HashSet<long> deletedPositionIds,
            bool stretchPositionDatesWithEmployeeDates = false,
            EmployeeCargo originalEmployee = null)
        {
            Log.TraceEntry(newOrUpdatedEmployee, lastChangedBy, transaction, importType);

            deletedPositionIds = new HashSet<long>();



            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {

                int employeeId = newOrUpdatedEmployee.EmployeeId;
                var newpositionsList = newAndUpdatedPositions.ToList();
                
                if (!newOrUpdatedEmployee.IsNew)
                {
                    // Existing employees need their stored state to validate and diff the
                    // snapshot; a caller-supplied originalEmployee saves a second read.
                    originalEmployee = originalEmployee ?? GetEmployee(newOrUpdatedEmployee.EmployeeId, t, false);
                }

                // Results are copied in from all chains only when the system value is exactly "1"; a
                // missing value means off.
                bool wtHRActive = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.pos_copy_result_from_all_chains, t)?.Value == "1";


                int generatedPositionCount = newOrUpdatedEmployee.AllPositions.Count;
                foreach (var position in newpositionsList)
                {
                    if (position.IsNew && string.IsNullOrEmpty(position.ExternalPositionId))
                    {
                        // The generated id starts from the employee's current position count, taken
                        // before any new positions are saved, and rises by one per generated id.
                        position.ExternalPositionId = EmployeePositionCargo.AutogenerateExternalPositionId(newOrUpdatedEmployee.ExternalEmployeeId.ToString(), generatedPositionCount++);
                        log.Add($"Generated ExternalPositionId ({position.ExternalPositionId}) for new or updated position that is currently missing it.");
                    }
                }
                var epsh = new EmployeePositionSnapshotHelper(originalEmployee, newpositionsList.ToArray(), lastChangedBy, importType, wtHRActive, newOrUpdatedEmployee, stretchPositionDatesWithEmployeeDates);
                log.AddRange(epsh.Log);
                // The whole snapshot is rejected before anything is written if the helper judged
                // the change illegal.
                ValidateLegalChangeAndThrowExceptionIfNot(epsh);

                // This query is deferred, so it is evaluated after the save loop, once new
                // positions have their ids assigned.
                var newPositions = epsh.Positions.Where(x => x.IsNew);
                foreach (var position in epsh.Positions)
                {
                    long currentPositionId;
                    currentPositionId = this.SaveEmployeePositionCargoAsPartOfSnapshot(originalEmployee, position, lastChangedBy, t);
                    // -1 marks a position without a database id; it takes the id returned by the
                    // save.
                    if (position.PositionId == -1)
                    {
                        position.PositionId = currentPositionId; //position.PositionId inneholder current position id
                    }
                    // Deleted positions are collected by id so UpdatePositionSnapshot can act on
                    // them; -1 ids are skipped because they have no row.
                    if (position.IsDeleted && currentPositionId != -1)
                    {
                        deletedPositionIds.Add(currentPositionId);
                    }

                }



                foreach (var position in epsh.DeletedPositions)
                {
                    if (position.PositionId != -1)
                    {
                        deletedPositionIds.Add(position.PositionId);
                    }
                }

                foreach (var position in newPositions)
                {
                    // Each new position gets a result update action carrying its new id.
                    epsh.Actions.Add(new UpdateInResultOnPosition(position.PositionId, ""));
                }

                this.UpdatePositionSnapshot(epsh, t, deletedPositionIds);

                Log.TraceExit(employeeId);
                return employeeId;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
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

        private long SaveEmployeePositionCargoAsPartOfSnapshot(EmployeeCargo originalEmployee, EmployeePositionCargoWithRelations position, string lastChangedBy, ITransactionHelper t)
        {
            Log.TraceEntry(originalEmployee, position, lastChangedBy, t);
            AuditLogService auditLogSvc = new AuditLogService();
            var originalPosition = DetermineOriginalEmployee(originalEmployee, position);
            // Change stamps are set before validation and saving, so they are included in the
            // stored row and the audit diff.
            position.LastChangeDate = DateTime.Now;
            position.LastChangedBy = lastChangedBy;

            ValidateEmployeePositionCargoWithRelationsAndThrowErrorIfNotValid(position, t, true);

            ClearCostCenterBeforeSavingIfApplicable(position);

            UpdatePositionDefaultJobSelectionIfLicenseRequiresIt(position, t);

            CorrectShiftplanOnPositionIfRequired(position, t);

            long positionId;
            AuditEventType act;
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> dataChanges;

            if (position.IsNew)
            {
                try
                {
                    // Check if position exists before
                    if ((originalEmployee != null || position.EmployeeId != int.MinValue))
                    {
                        long externalEmployeeId = originalEmployee?.ExternalEmployeeId ?? GetEmployee(position.EmployeeId, t, false).ExternalEmployeeId;
                        var foundPositionId = GetPositionIdByExternalEmployeeIdAndExternalPositionId(externalEmployeeId, position.ExternalPositionId, t);
                        if (foundPositionId != null)
                        {
                            position.IsNew = false;
                            position.PositionId = (long)foundPositionId;
                        }
                    }
                }
                catch
                {
                    // Do nothing
                }

                // IsNew is checked again because the pre-check above may have cleared it.
                if (position.IsNew)
                {
                    try
                    {
                        positionId = _db.NewEmployeePosition(position, t);

                        position.PositionId = positionId;

                        dataChanges = position.GetChangesForNew();
                        act = AuditEventType.PositionCreated;

                    }
                    catch (Exception e)
                    {
                        // A unique-key clash here means the position row already exists for this
                        // employee and external id, so it is looked up again and saved as an
                        // update instead; if no row is found the original exception is rethrown.
                        if (IsDuplicateKeySqlException(e))
                        {
                            long externalEmployeeId = originalEmployee?.ExternalEmployeeId ?? GetEmployee(position.EmployeeId, t, false).ExternalEmployeeId;
                            var existingId = GetPositionIdByExternalEmployeeIdAndExternalPositionId(externalEmployeeId, position.ExternalPositionId, t);
                            if (existingId == null)
                            {
                                throw;
                            }

                            position.IsNew = false;
                            position.PositionId = (long)existingId;
                            _db.SaveEmployeePosition(position, t);
                            positionId = position.PositionId;

                            // The audit diff is taken against the position found in the original
                            // employee when there is one, otherwise against the position itself,
                            // which gives no changes.
                            dataChanges = position.AuditLogDataChanges(originalPosition.GetAuditData());
                            act = AuditEventType.PositionChanged;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    _db.SaveEmployeePosition(position, t);
                    positionId = position.PositionId;


                    dataChanges = position.AuditLogDataChanges(originalPosition.GetAuditData());
                    act = AuditEventType.PositionChanged;
                }


            }
            else
            {
                _db.SaveEmployeePosition(position, t);
                positionId = position.PositionId;

                dataChanges = position.AuditLogDataChanges(originalPosition.GetAuditData());
                act = AuditEventType.PositionChanged;
            }







            // Write data to log
            if (dataChanges.Any())
            {
                var logEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromPosition(positionId, position.EmployeeId), act, dataChanges);
                auditLogSvc.SaveNewLogEntry(logEntry, t);
            }


            // Assignments run after the insert because new positions need their PositionId for
            // auto-assignment.
            UpdateUserAssignmentsWhenSavingPosition(position, originalPosition, lastChangedBy, t);


            // Relation rows are given the final position id before they are saved.
            UpdateRelationId(position, positionId);



            SaveRelationLists(position, t);

            Log.TraceExit(positionId);
            return positionId;
        }

        private void CorrectShiftplanOnPositionIfRequired(EmployeePositionCargoWithRelations position, ITransactionHelper transaction)
        {
            // Shift plan assignments are corrected to the position's dates only for existing
            // positions; a new position has no assignments yet.
            if (!position.IsNew)
            {
                this._shiftPlanService.CorrectPositionsShiftPlanAssignmentsByDate(position.PositionId, position.StartDate, position.EndDate, transaction);
            }
        }

        /// <summary>
        /// Returns the single active position of the original employee with the same
        /// ExternalPositionId, or the incoming position itself when there is no original employee
        /// or no match. More than one active match throws a ValidationException, because the old
        /// state would be ambiguous.
        /// </summary>
        private static EmployeePositionCargo DetermineOriginalEmployee(EmployeeCargo originalEmployee, EmployeePositionCargoWithRelations position)
        {
            Log.TraceEntry(originalEmployee, position);
            if (originalEmployee != null)
            {
                List<EmployeePositionCargo> originalPositions = originalEmployee.AllPositions.Where(x => x.ExternalPositionId == position.ExternalPositionId && x.IsDeleted == false).ToList();
                if (originalPositions.Count == 1)
                {
                    Log.TraceExit(originalPositions[0]);
                    return originalPositions[0];
                }
                else if (originalPositions.Count > 1)
                {
                    var ex = new ValidationException($"Multiple active positions share ExternalPositionId '{position.ExternalPositionId}' for employee_id {originalEmployee.EmployeeId}.");
                    ex.ResourceName = "WinTid_Employee_Position_Validation_Error_Update_Failure";
                    throw ex;
                }
            }
            Log.TraceExit(position);
            return position;
        }
        private static void ValidateLegalChangeAndThrowExceptionIfNot(EmployeePositionSnapshotHelper epsh)
        {
            if (!epsh.IsLegalChange)
            {
                throw new ValidationException("The requested change to the position is not legal. Reason: " + epsh.FailReason + ", Log:\r\n" + String.Join("\r\n", epsh.Log));
            }
        }
        private void UpdateUserAssignmentsWhenSavingPosition(EmployeePositionCargoWithRelations position, EmployeePositionCargo originalPosition, string lastChangedBy, ITransactionHelper t)
        {
            Log.TraceEntry(position, originalPosition, lastChangedBy);
            if (position.IsNew)
            {
                var definedUsersWithAutoAssi = _assignmentsService.ListUsersWhoShouldGetPositionAutoAssigned(position.PositionId, t);

                //Legge til InitiatedBy med mindre InitiatedBy er wtweb
                string changedByLower = lastChangedBy.ToLowerInvariant();
                // The initiator gets auto-assigned unless it is wtweb. The check compares the
                // lowercased name, but the name is added with its original casing.
                if (changedByLower != "wtweb" && !definedUsersWithAutoAssi.Contains(changedByLower))
                {
                    definedUsersWithAutoAssi.Add(lastChangedBy);
                }



                var whitelist = _brukerService.HentBruker(position.EmployeeId, t);
                // When the position's own employee has a user without full access to self, that
                // user is taken out of the full assignment list and given read-only access
                // instead.
                if (whitelist != null && !whitelist.FullAccessToSelf && definedUsersWithAutoAssi.Contains(whitelist.BrukerId))
                {
                    definedUsersWithAutoAssi.Remove(whitelist.BrukerId);
                    _assignmentsService.AssignPositionToManagersInListAsReadOnly(position.PositionId, new List<string> { whitelist.BrukerId }, t);
                }

                _assignmentsService.AssignPositionToManagersInList(position.PositionId, definedUsersWithAutoAssi, t);
            }
            else if (originalPosition.DepartmentId != position.DepartmentId)
            {
                _assignmentsService.DeletePositionFromAssignmentsWhereDepartmentIsAutoAssigned(originalPosition.DepartmentId, originalPosition.PositionId, t);
                _assignmentsService.DeletePositionFromAssignmentsWhereDepartmentIsAutoAssigned(position.DepartmentId, position.PositionId, t);
                _assignmentsService.AssignPositionToUsersWithAutoAssignmentWhoOwnDepartment(position.DepartmentId, position.PositionId, t);
            }


            // Manager override assignments are updated for every save, new or existing.
            _assignmentsService.UpdateManagerOverrideAssignmentsWhenUpdatingPosition(position, originalPosition, t);

            Log.TraceExit();
        }
        private static void ClearCostCenterBeforeSavingIfApplicable(EmployeePositionCargoWithRelations position)
        {
            if (position.CostCenterType == (short)KostnadsstedTypeEnum.ForrigeKostnadsted)
            {
                // For CostCenter type the cost-center list is emptied before saving.
                position.AnsattKostnadsStedList.Clear();
            }
        }

        /// <summary>
        /// Detect SQL Server duplicate-key errors from ADO.NET/ADODB providers
        /// (Msg 2601 / 2627) without taking a hard NuGet dependency on Microsoft.Data.SqlClient.
        /// </summary>
        private static bool IsDuplicateKeySqlException(Exception ex)
        {
            // Types are matched by full name and Number is read by reflection, so both SqlClient
            // providers are recognised with no reference to either. Any reflection failure counts
            // as not a duplicate key.
            try
            {
                var t = ex.GetType();
                var fullName = t.FullName;
                if (fullName == "Microsoft.Data.SqlClient.SqlException"
                    || fullName == "System.Data.SqlClient.SqlException")
                {
                    var prop = t.GetProperty("Number");
                    if (prop != null)
                    {
                        // A null Number becomes 0, which is never a duplicate-key code.
                        int number = (int)(prop.GetValue(ex) ?? 0);
                        return number == 2601 || number == 2627;
                    }
                }
            }
            catch
            {
                // ignore and fall through
            }

            return false;
        }
    }
}
