/*
 * Moves shifts between unassigned rows and position rows in the work schedule overview.
 * UnassignFromShift takes a published shift off a position. The AssignToPublishedShift overloads
 * put a position on a published shift, one at a time or for a list of ids.
 * AssignToUnpublishedShift copies an unassigned row's unpublished shift onto a position's row.
 * Each public operation runs its steps through DataHelper.TransactionWrapper with one transaction
 * t, writes through helpers defined elsewhere in the class, and passes its change result to
 * CallChangeListenerAndSaveDataMonitor. The multi-shift path merges per-shift results into one,
 * keyed by row id, day date and deleted ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Service.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {
        /// <summary>
        /// Unpublishes a shift by assigning it to a new unassigned row
        /// </summary>
        /// <param name="publishedShiftId">The shift to unpublish</param>
        /// <param name="transaction"></param>
        /// <returns>The rows that was changed, includes a new unassigned row with the shift not published</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkScheduleOverviewRowsChangeResult UnassignFromShift(long publishedShiftId, ITransactionHelper transaction)
        {
            // Every step below receives t, so the new unassigned row, the reset, the deletion and
            // the audit entry are all written through the same transaction helper.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // Get the row to unpublish and the first unassigned row on the same day
                var (rowToUnpublish, firstUnassignedRowOnDay) = GetRowsAffectedByPublishedShiftIdWithValidation(publishedShiftId, t);
                
                // Find the date and positionId
                var date = rowToUnpublish.Days[0].OverviewData.Date;
                // PositionId is nullable. The validated row is treated as a position's row here,
                // and .Value throws InvalidOperationException if it has no position.
                var positionId = rowToUnpublish.PositionId.Value;
                
                // Get shiftType data for location resolution (needed and for shiftToUnpublish and Id)
                var shiftTypeIdToUnpublish = rowToUnpublish.Days[0].Shifts[0].ShiftTypeId;
                
                // Create a new row for this day. We need a new row because the first unassigned row might be full already
                var unassignedRow = SaveNewUnassignedRowWithShift(rowToUnpublish.Days[0].Shifts[0], date, locationId: GetShiftTypeLocationId(shiftTypeIdToUnpublish, t), t: t);

                // Set this shift to be not published so that it looks like an unpublished shift
                _workScheduleOverviewSqlDb.ResetAssignedShiftToPublished(unassignedRow.Days[0].Shifts[0].Id, publishedShiftId, t);
                
                // Delete the old row
                var result = DeleteShiftFromRowAndSaveAffectedRows(rowToUnpublish, firstUnassignedRowOnDay, unassignedRow, t);
                
                // Get all rows with requests
                var rowsWithRequests = GetRowsWithRequestsByPositionOnDate(positionId, date, t);

                // Append to result rows
                result.Rows = result.Rows.Concat(rowsWithRequests).GroupBy(row => row.Id).Select(row => row.First()).ToList();
                
                // Notify the position about the unassignment
                _shiftNotificationService.NotifyEmployeeUnassignedFromShift(positionId, publishedShiftId, t);
                
                // Resolve shiftType name for audit log
                var shiftTypeCargoForUnpublish = GetShiftTypeCargo(shiftTypeIdToUnpublish, t);
                // Falls back to the numeric shift type id as text when the shift type cargo or its
                // name is null, so the audit entry always carries some name.
                var shiftTypeNameForUnpublish = shiftTypeCargoForUnpublish?.Name ?? shiftTypeIdToUnpublish.ToString();
                // _positionEmployeeIdCache is an instance field shared by every call on this
                // service, so repeated lookups for the same position can reuse earlier results.
                var employeeIdForUnpublish = TryGetEmployeeIdForPosition(positionId, t, _positionEmployeeIdCache);
                
                // Each key holds a one-element list whose AuditLogCargoData gets the value as its
                // first argument and null as the second. The date is written as yyyy-MM-dd.
                var unpublishData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
                {
                    { AuditLogDataKey.WorkScheduleShiftId, new List<AuditLogCargoData> { new AuditLogCargoData(publishedShiftId.ToString(), null) } },
                    { AuditLogDataKey.Date, new List<AuditLogCargoData> { new AuditLogCargoData(date.ToString("yyyy-MM-dd"), null) } },
                    { AuditLogDataKey.ShiftTypeId, new List<AuditLogCargoData> { new AuditLogCargoData(shiftTypeIdToUnpublish.ToString(), null) } },
                    { AuditLogDataKey.ShiftTypeName, new List<AuditLogCargoData> { new AuditLogCargoData(shiftTypeNameForUnpublish, null) } },
                    { AuditLogDataKey.PositionId, new List<AuditLogCargoData> { new AuditLogCargoData(positionId.ToString(), null) } }
                };
                // Location is resolved from the same shift type cargo used for the name. It may be
                // null when the cargo lookup returned null.
                var locationNameForUnpublish = GetLocationName(shiftTypeCargoForUnpublish, t);
                // The Location key is only added when a non-empty name was found, so entries
                // without a location simply lack that key.
                if (!string.IsNullOrEmpty(locationNameForUnpublish))
                {
                    unpublishData[AuditLogDataKey.Location] = new List<AuditLogCargoData> { new AuditLogCargoData(locationNameForUnpublish, null) };
                }
                // The Employee key is added only when the position resolved to an employee id. The
                // same nullable id is also passed to AuditIdentity.FromPosition below.
                if (employeeIdForUnpublish.HasValue)
                {
                    unpublishData[AuditLogDataKey.Employee] = new List<AuditLogCargoData> { new AuditLogCargoData(employeeIdForUnpublish.Value.ToString(), null) };
                }
                // The entry is dated with the shift's day rather than the time of the change.
                var auditLogEntry = AuditLogService.CreateAuditLogEntry(
                    AuditIdentity.FromPosition(positionId, employeeIdForUnpublish),
                    AuditEventType.WorkScheduleOverviewShiftUnpublished,
                    unpublishData,
                    date
                );
                // Saved with t, so the audit entry goes through the same transaction helper as the
                // row changes above.
                _auditLogService.SaveNewLogEntry(auditLogEntry, t);
                
                // By now result.Rows also holds the request rows for the position and date,
                // deduplicated by Id keeping the first occurrence. A row returned by the delete
                // step therefore wins over a request row with the same id.
                CallChangeListenerAndSaveDataMonitor(result, t);
                return result;
            });
        }

        /// <inheritdoc cref="AssignToPublishedShift(Calmeria.Cargo.Staffing.WorkSchedule.Overview.AssignShiftOptions,SupportLibrary.Data.ITransactionHelper,bool)"/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkScheduleOverviewRowsChangeResult AssignToPublishedShift(AssignShiftOptions assignOptions)
        {
            // Passes a null transaction to the main overload. skipAuditLog keeps its default of
            // false, so an audit entry is written.
            return AssignToPublishedShift(assignOptions, null);
        }

        /// <summary>
        /// Assigns assignShiftOptions.PositionId to the published shift assignShiftOptions.ShiftId.
        /// It validates the rows, optionally resolves the scheme for that day, moves the shift,
        /// then notifies, audits and calls the change listener.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkScheduleOverviewRowsChangeResult AssignToPublishedShift(AssignShiftOptions assignShiftOptions, ITransactionHelper transaction, bool skipAuditLog = false)
        {
            // A caller-supplied transaction is handed on as t. AssignToMultiplePublishedShifts
            // relies on this to run several assignments through one helper.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // Get the appropriate rows and do some validations, none of the rows should have a row id of 0, since we are manipulating an existing assigned and published shift
                var (publishedShiftRow, unassignedRow) = GetRowsAffectedByPublishedShiftIdWithValidation(assignShiftOptions.ShiftId, t);
                // Validation runs before any write, so an invalid pair of rows throws without
                // changing anything.
                ValidateReplacementAndOriginalRow(publishedShiftRow, unassignedRow);
                // Date and shift type are read from the first day and first shift of the published
                // row. The validated row is expected to hold exactly that shift.
                var date = publishedShiftRow.Days[0].OverviewData.Date;
                // Captured before PublishAssignShift runs, so the audit entry describes the shift
                // type as it was when read.
                var shiftTypeId = publishedShiftRow.Days[0].Shifts[0].ShiftTypeId;

                // In some situations, where replacements are fetched through a secondary data source that go through this resolution step:
                // PositionCalculationService.ResolveOverrideIdAndCalculationSchemeSkjemaIdFromDate
                // then the resolution did not occur yet since it was postponed to when the data had to be resolved, until this point.
                if (assignShiftOptions.UseExistingSchemeOnDay)
                {
                    // Queries scheme dates for just this position over the one-day range [date,
                    // date]. SingleOrDefault gives null when nothing is returned and throws when
                    // more than one entry comes back. The result is written back into the caller's
                    // options object, so after the call SchemeOverrideId holds the resolved value,
                    // or null when no scheme is in effect.
                    var schemeOverride = _employeeLoanService.ListPositionCalculationSchemaDates(
                        new List<long> { assignShiftOptions.PositionId },
                        date,
                        date,
                        t
                    ).SingleOrDefault();

                    // If no override found (everything was null), then we know no scheme is in effect on day
                    assignShiftOptions.SchemeOverrideId = schemeOverride?.SkjemaNr;
                }

                // The scheme override passed here is either the caller's value or the one resolved
                // above when UseExistingSchemeOnDay is set.
                var result = PublishAssignShift(publishedShiftRow, unassignedRow, assignShiftOptions.PositionId, assignShiftOptions.ShiftId, assignShiftOptions.SchemeOverrideId, t);
                // Notifications are opt-in per call. AssignToMultiplePublishedShifts always turns
                // them on.
                if (assignShiftOptions.SendNotifications)
                {
                    // Runs through t after the shift has been moved, passing the position and
                    // shift ids.
                    _shiftNotificationService.NotifyEmployeeAssignedToPublishedShift(assignShiftOptions.PositionId, assignShiftOptions.ShiftId, t);
                }
                // skipAuditLog only suppresses the audit entry. The change listener and data
                // monitor below still run.
                if (!skipAuditLog)
                {
                    // Resolve shiftType name for audit log
                    var shiftTypeCargo = GetShiftTypeCargo(shiftTypeId, t);
                    // Same fallback as the unassign path: the id as text when no name is
                    // available.
                    var shiftTypeName = shiftTypeCargo?.Name ?? shiftTypeId.ToString();
                    // Shares the instance-wide position-to-employee cache.
                    var employeeId = TryGetEmployeeIdForPosition(assignShiftOptions.PositionId, t, _positionEmployeeIdCache);
                    
                    // Values go in through the newValue named argument. The unassign path instead
                    // passes them positionally with a null second argument.
                    var assignData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
                    {
                        { AuditLogDataKey.WorkScheduleShiftId, new List<AuditLogCargoData> { new AuditLogCargoData(newValue: assignShiftOptions.ShiftId.ToString()) } },
                        { AuditLogDataKey.Date, new List<AuditLogCargoData> { new AuditLogCargoData(newValue: date.ToString("yyyy-MM-dd")) } },
                        { AuditLogDataKey.ShiftTypeId, new List<AuditLogCargoData> { new AuditLogCargoData(newValue: shiftTypeId.ToString()) } },
                        { AuditLogDataKey.ShiftTypeName, new List<AuditLogCargoData> { new AuditLogCargoData(newValue: shiftTypeName) } },
                        { AuditLogDataKey.PositionId, new List<AuditLogCargoData> { new AuditLogCargoData(newValue: assignShiftOptions.PositionId.ToString()) } }
                    };
                    // The Employee key is present only when the position maps to an employee.
                    if (employeeId.HasValue)
                    {
                        assignData[AuditLogDataKey.Employee] = new List<AuditLogCargoData> { new AuditLogCargoData(newValue: employeeId.Value.ToString()) };
                    }
                    // The scheme is logged only when one applies, including a value resolved from
                    // the position's scheme dates above.
                    if (assignShiftOptions.SchemeOverrideId != null)
                    {
                        assignData[AuditLogDataKey.SchemeOverrideId] = new List<AuditLogCargoData> { new AuditLogCargoData(newValue: assignShiftOptions.SchemeOverrideId.Value.ToString()) };
                    }
                    // Location is looked up from the shift type cargo read just before, which may
                    // be null.
                    var locationName = GetLocationName(shiftTypeCargo, t);
                    // Empty or null location names are left out of the entry.
                    if (!string.IsNullOrEmpty(locationName))
                    {
                        assignData[AuditLogDataKey.Location] = new List<AuditLogCargoData> { new AuditLogCargoData(newValue: locationName) };
                    }
                    // The entry is attributed to the assigned position and its employee, if any,
                    // and dated with the shift's day.
                    var auditLogEntry = AuditLogService.CreateAuditLogEntry(
                        AuditIdentity.FromPosition(assignShiftOptions.PositionId, employeeId),
                        AuditEventType.WorkScheduleOverviewPublishedShiftAssigned,
                        assignData,
                        date
                    );
                    _auditLogService.SaveNewLogEntry(auditLogEntry, t);
                }
                // Runs whether or not the audit entry was written.
                CallChangeListenerAndSaveDataMonitor(result, t);
                return result;
            });
        }

        /// <summary>
        /// Convenience overload that starts without a caller transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkScheduleOverviewRowsChangeResult AssignToMultiplePublishedShifts(List<long> publishedShiftIds, long positionIdToAssign)
        {
            return AssignToMultiplePublishedShifts(publishedShiftIds, positionIdToAssign, null);
        }

        /// <summary>
        /// Assigns the same position to every id in publishedShiftIds and returns one merged change
        /// result.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkScheduleOverviewRowsChangeResult AssignToMultiplePublishedShifts(List<long> publishedShiftIds, long positionIdToAssign, ITransactionHelper transaction)
        {
            // The combined result starts with an empty row list and is filled by the merge helpers
            // as each shift is processed.
            var combinedResult = new WorkScheduleOverviewRowsChangeResult(new List<WorkScheduleRow>());

            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // Ids are processed in list order. An exception for any id leaves the loop, so the
                // remaining ids are not processed.
                publishedShiftIds.ForEach(publishedShiftId =>
                {
                    // Notifications are always sent in this path. No scheme override or
                    // UseExistingSchemeOnDay is set here, so those keep the AssignShiftOptions
                    // defaults.
                    var assignShiftOptions = new AssignShiftOptions(publishedShiftId)
                    {
                        PositionId = positionIdToAssign,
                        SendNotifications = true,
                    };

                    // Each call does its own validation, audit entry and change listener call. The
                    // combined result is returned without another listener call.
                    var rowsChangeResult = AssignToPublishedShift(assignShiftOptions, t);
                    // Rows are merged before deleted ids are applied, so a row deleted by this
                    // step is removed from the combined rows even if an earlier step added it.
                    UpdateRowsForCombinedChangeResult(rowsChangeResult, combinedResult);
                    // Also removes any combined row whose id this step reported as deleted.
                    UpdateDeletedRowIdsForCombinedChangeResult(rowsChangeResult, combinedResult);
                    // Only the id list is merged. Days already held in combined rows are not
                    // removed.
                    UpdateDeletedDayIdsForCombinedChangeResult(rowsChangeResult, combinedResult);
                });
                return combinedResult;
            });
        }

        /// <summary>
        /// Adds each row of the step result to the combined rows. A row whose id is already present
        /// has its days merged by date instead of being added twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateRowsForCombinedChangeResult(WorkScheduleOverviewRowsChangeResult resultToAddFrom,
            WorkScheduleOverviewRowsChangeResult combinedResult)
        {
            resultToAddFrom.Rows.ForEach(row =>
            {
                // Row identity is the Id alone, and the first matching row in the combined list
                // receives the merge.
                var existingRow = combinedResult.Rows.Find(x => x.Id == row.Id);
                if (existingRow != null)
                {
                    MergeDaysByDate(existingRow, row.Days);
                }
                else
                {
                    combinedResult.Rows.Add(row);
                }
            });
        }

        /// <summary>
        /// Merges incoming days into a row by date. For example, row 5 holds Monday with day id 10,
        /// and the incoming row 5 has Monday with id 10 plus Tuesday: Monday is replaced and
        /// Tuesday appended. If the incoming Monday had id 11, it throws instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void MergeDaysByDate(WorkScheduleRow existingRow, List<WorkScheduleDay> daysToMerge)
        {
            // Returns without changes when there are no days to merge.
            if (daysToMerge.IsNullOrEmpty())
            {
                return;
            }

            // Null days and days without OverviewData are skipped, since they have no date to
            // match on.
            foreach (var incomingDay in
                daysToMerge.Where(x => x?.OverviewData != null))
            {
                var date = incomingDay.OverviewData.Date;
                // The null-conditional comparison means existing days without OverviewData never
                // match a date.
                var index = existingRow.Days.FindIndex(x => x?.OverviewData?.Date == date);
                if (index < 0)
                {
                    // A date the row does not yet have is appended at the end, so days are not
                    // kept sorted.
                    existingRow.Days.Add(incomingDay);
                    continue;
                }

                ThrowIfConflictingPersistedDayIds(existingRow.Days[index], incomingDay);
                // The incoming day replaces the existing one completely, including its shifts.
                existingRow.Days[index] = incomingDay;
            }
        }

        /// <summary>
        /// Throws only when both days carry persisted ids and the ids differ. In that case two
        /// different stored days claim the same date on one row.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ThrowIfConflictingPersistedDayIds(WorkScheduleDay existingDay,
            WorkScheduleDay incomingDay)
        {
            // A null on either side cannot conflict.
            if (existingDay == null || incomingDay == null)
            {
                return;
            }

            // Ids of 0 or below count as not yet persisted. An existing day with id 0 is replaced
            // by id 7 without error, and so is the reverse.
            if (existingDay.Id > 0 && incomingDay.Id > 0 && existingDay.Id != incomingDay.Id)
            {
                throw new ValidationException("Day already exists on row");
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateDeletedRowIdsForCombinedChangeResult(WorkScheduleOverviewRowsChangeResult resultToAddFrom,
            WorkScheduleOverviewRowsChangeResult combinedResult)
        {
            // Adds each deleted row id once and removes that row from the combined rows so the
            // result does not return a deleted row.
            resultToAddFrom.DeletedRowIds.ForEach(x =>
            {
                if (!combinedResult.DeletedRowIds.Contains(x))
                {
                    combinedResult.DeletedRowIds.Add(x);
                }
                // Remove from combined rows, if it exists
                var row = combinedResult.Rows.Find(y => y.Id == x);
                // Find returns null when the deleted row was never added, in which case there is
                // nothing to remove.
                if (row != null)
                {
                    combinedResult.Rows.Remove(row);
                }
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateDeletedDayIdsForCombinedChangeResult(WorkScheduleOverviewRowsChangeResult resultToAddFrom,
            WorkScheduleOverviewRowsChangeResult combinedResult)
        {
            // Adds each deleted day id once and keeps the first-seen order.
            resultToAddFrom.DeletedDayIds.ForEach(x =>
            {
                if (!combinedResult.DeletedDayIds.Contains(x))
                {
                    combinedResult.DeletedDayIds.Add(x);
                }
            });
        }

        /// <summary>
        /// Builds replacement filters for a single day from the publish options and asks the
        /// replacement service for candidates for the shift.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<ReplacementModel> ListValidReplacements(DateTime date, PublishShiftOptions publishOptions, ITransactionHelper t)
        {
            // MinDate and MaxDate take the date as given, while Date is truncated to midnight with
            // date.Date. Each EmployeeListingStatus flag maps to exactly one boolean filter.
            var findReplacementsOptions = new ReplacementListingOptions()
            {
                ShiftId = publishOptions.ShiftId,
                Filters = new ReplacementFilters()
                {
                    DepartmentIds = publishOptions.Departments,
                    MinDate = date,
                    MaxDate = date,
                    Date = date.Date,
                    Skills = publishOptions.Skills,
                    ShowEmployeesWorkingSameDayViaScheme = publishOptions.HasEmployeeListingStatus(EmployeeListingStatus.WorkingSameDayViaScheme),
                    ShowEmployeesWorkingSameDayViaShiftType = publishOptions.HasEmployeeListingStatus(EmployeeListingStatus.WorkingSameDayViaShiftType),
                    OnlyInReserve = publishOptions.HasEmployeeListingStatus(EmployeeListingStatus.OnlyInReserve),
                    OnlyShowNotifiedEmployees = publishOptions.HasEmployeeListingStatus(EmployeeListingStatus.OnlyNotified),
                    OnlyShowPublishedEmployees = publishOptions.HasEmployeeListingStatus(EmployeeListingStatus.OnlyPublished),
                    OnlyShowRequestedEmployees = publishOptions.HasEmployeeListingStatus(EmployeeListingStatus.OnlyRequested),
                    ShowWithAmlViolations = publishOptions.HasEmployeeListingStatus(EmployeeListingStatus.BreaksAml),
                    PositionIds = publishOptions.SelectedPositionIds ?? new List<long>()
                },
                AmlOptions = publishOptions.AmlViolationsOptions
            };
            // The service's list is returned unchanged, without further filtering here.
            return _shiftReplacementService.ListShiftReplacements(findReplacementsOptions, t);
        }

        /// <inheritdoc cref="AssignToUnpublishedShift(Calmeria.Cargo.Staffing.WorkSchedule.Overview.AssignShiftOptions,SupportLibrary.Data.ITransactionHelper)"/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkScheduleOverviewRowsChangeResult AssignToUnpublishedShift(AssignShiftOptions assignShiftOptions)
        {
            // Passes a null transaction to the main overload.
            return AssignToUnpublishedShift(assignShiftOptions, null);
        }

        /// <summary>
        /// Assigns a position to an unpublished shift
        /// </summary>
        /// <param name="assignShiftOptions"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkScheduleOverviewRowsChangeResult AssignToUnpublishedShift(AssignShiftOptions assignShiftOptions,
            ITransactionHelper transaction)
        {
            // All work runs through the supplied or null transaction via the wrapper.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // A shift id of 0 asks for a new shift copied from the unpublished one, rather
                // than reusing that shift.
                const long unpublishedShiftIdToCreate = 0; // We are creating a new shift with id = 0
                // Unlike the published path, no scheme is resolved here, so a missing
                // SchemeOverrideId throws before anything is read or written.
                if (assignShiftOptions.SchemeOverrideId == null)
                {
                    throw new ValidationException("Can not assign a position to an unpublished shift without giving a schemeId");
                }
                
                // Returns the position's row that received the shift and the unassigned row it was
                // taken from.
                var (shiftAssignedWasAddedTo, rowWithShiftAssigned) =
                    AssignPositionToRowAndUnpublishedShift(assignShiftOptions.PositionId, assignShiftOptions.UnpublishedRowId, unpublishedShiftIdToCreate, assignShiftOptions.SchemeOverrideId.Value, t);

                // The change result is built from just these two rows, with no request rows added.
                var resultOfAssignChange = new WorkScheduleOverviewRowsChangeResult(shiftAssignedWasAddedTo, rowWithShiftAssigned);
                // The private helper does not call the change listener, so it runs here once, for
                // both rows.
                CallChangeListenerAndSaveDataMonitor(resultOfAssignChange, t);

                // The returned result is the same object passed to the change listener.
                return resultOfAssignChange;
            });
        }

        /// <summary>
        /// Moves the unpublished shift of the unassigned row <paramref name="unpublishedRowId"/> to the position's row
        /// on the same date under the scheme <paramref name="schemeId"/>, and takes it off the unassigned row.
        /// </summary>
        /// <param name="shiftId">0: the position's row gets a new shift, a copy of the unpublished one, which is not
        /// reused.</param>
        /// <returns>The position's row the shift was added to, and the unassigned row it came from.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private (WorkScheduleRow ShiftAssignedWasAddedTo, WorkScheduleRow RowWithShiftAssigned) AssignPositionToRowAndUnpublishedShift(
            long positionId, long unpublishedRowId, long shiftId, int schemeId, ITransactionHelper t)
        {
            // The row is read by id and must be unassigned. A position row's id yields null and
            // ends in the ValidationException below.
            var unpublishedRow = ListWorkScheduleOverviews(new WorkScheduleFilters { RowIds = [unpublishedRowId] }, t)
                .FirstOrDefault(row => row.IsUnassigned);
            // The row's first day with a shift holds the unpublished shift.
            var day = unpublishedRow?.Days.Find(x => x.Shifts.Count > 0)
                ?? throw new ValidationException(Resources.WinTid.WinTid_ShiftPlan_ShiftDoesNotExist);
            // Both checks run before any save, so a shift or day that cannot be changed throws
            // with nothing written.
            day.Shifts[0].ValidatedShiftCanBeChanged();
            // The day-level check runs on the same day whose first shift was validated above.
            day.ValidateShiftCanBeAssignedOnDay();
            // The date is taken from the day holding the shift, which is not necessarily the row's
            // first day.
            var date = day.OverviewData.Date;

            // The position's row is saved first, with a copy of the shift on the same date under
            // schemeId.
            var positionRow = SaveAndGetExistingOrNewRowForPositionWithShiftOnDate(positionId, day.Shifts[0], date, schemeId, t);

            // Only that day of the unassigned row is saved, without its shift.
            unpublishedRow.Days = [day];
            // Days is set to just this day before the shifts are cleared, so the later save sends
            // only this day, now without its shift.
            day.Shifts.Clear();
            // The filters limit the save to this row and this single date, so other days of the
            // unassigned row are outside its scope.
            var filters = new WorkScheduleFilters { RowIds = [unpublishedRow.Id], StartDate = date, EndDate = date };
            _workScheduleOverviewService.SaveWorkScheduleOverviewsWithOutCallingChangeListener([unpublishedRow], filters, t, true);
            // Returns before any change listener call; AssignToUnpublishedShift runs it with both
            // rows.
            return (positionRow, unpublishedRow);
        }
    }
}
