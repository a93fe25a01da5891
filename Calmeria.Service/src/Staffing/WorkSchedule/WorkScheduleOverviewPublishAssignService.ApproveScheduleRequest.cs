/*
 * Approving a schedule request moves an existing shift to the position that asked for it, and
 * records the move. One transaction holds the whole path. The code checks the request, then puts
 * the original shift's day on the replacing position's row, either the internal row named in the
 * options or the position's own row for an external position. It then publishes the shift without
 * notifications and assigns the position to that published shift. Finally it removes leftover rows
 * from the result, writes an audit entry and calls the change listener once. The static helpers
 * split a position's request changes into recipients to add, update or delete, and only
 * UpdateExistingRequests writes them to the database.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static Calmeria.Service.Staffing.WorkSchedule.WorkScheduleOverviewPublishAssignService;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {

        /// <summary>
        /// Handles only changes that are requested now, and only if the change's published shift is
        /// among the shifts the position has no request on yet. If that shift has no recipient for
        /// the position, a new recipient is built and goes to the add list. Otherwise the existing
        /// recipient is returned unchanged in the update list. Nothing is saved here. Example: two
        /// requested changes, where one shift already lists the position and one does not, give one
        /// recipient to add and one to update.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static (List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToAdd, List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToUpdate) GetRequestsToCreate(PublishedShiftRequestList shiftRequestList, long positionId,
            List<WorkScheduleOverviewPublishedShift> publishedShiftsWithoutRequest)
        {
            List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToUpdate = new List<WorkScheduleOverviewPublishedShiftRecipient>();
            List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToAdd = new List<WorkScheduleOverviewPublishedShiftRecipient>();

            shiftRequestList.Requests.ForEach(requestChange =>
            {
                // Withdrawn requests are left to GetRequestsToRemove, so the two helpers never
                // handle the same change.
                if (requestChange.IsRequestedNow == false) return;

                WorkScheduleOverviewPublishedShift? notPublished =
                    requestChange.FindPublishedShift(publishedShiftsWithoutRequest);

                if (notPublished != null) // publish request
                {
                    // Matches on position id, and Find takes the first recipient with that id.
                    WorkScheduleOverviewPublishedShiftRecipient? recipient = notPublished.Recipients
                        .Find(rec => rec.PositionId == positionId);

                    if (recipient == null)
                    {
                        recipient = new WorkScheduleOverviewPublishedShiftRecipient(notPublished.Id, positionId, false, true);
                        recipientsToAdd.Add(recipient);
                    }
                    else
                        recipientsToUpdate.Add(recipient);
                }
            }); // publish requests

            return (recipientsToAdd, recipientsToUpdate);
        }

        /// <summary>
        /// Withdrawn requests either keep their recipient with HasRequested cleared or lose it.
        /// Both writes run in the caller's transaction t, and each runs only when its list is not
        /// empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void UpdateExistingRequests(PublishedShiftRequestList shiftRequestList, long positionId, List<WorkScheduleOverviewPublishedShift> publishedShiftsWithExistingRequest, ITransactionHelper? t)
        {
            (List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToUpdate,
                List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToDelete)
                = GetRequestsToRemove(shiftRequestList, positionId, publishedShiftsWithExistingRequest);

            if (recipientsToUpdate.Any())
            {
                // The flag is cleared in memory first, so the update call writes the cleared
                // value.
                recipientsToUpdate.ForEach(rec => rec.HasRequested = false);
                _workScheduleOverviewSqlDb.UpdatePublishedShiftRecipients(recipientsToUpdate, t);
            }

            if (recipientsToDelete.Any())
                _workScheduleOverviewSqlDb.DeletePublishedShiftRecipients(recipientsToDelete, t);
        }

        /// <summary>
        /// The mirror of GetRequestsToCreate: it handles only changes that are no longer requested,
        /// looked up among the shifts that already carry a request. The recipient is dereferenced
        /// with the null-forgiving operator, so this relies on every such shift having a recipient
        /// for the position.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static (List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToUpdate, List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToDelete) GetRequestsToRemove(PublishedShiftRequestList shiftRequestList, long positionId,
            List<WorkScheduleOverviewPublishedShift> publishedShiftsWithExistingRequest)
        {
            List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToUpdate = new List<WorkScheduleOverviewPublishedShiftRecipient>();
            List<WorkScheduleOverviewPublishedShiftRecipient> recipientsToDelete = new List<WorkScheduleOverviewPublishedShiftRecipient>();

            shiftRequestList.Requests.ForEach(requestChange =>
            {
                if (requestChange.IsRequestedNow) return; // skip

                WorkScheduleOverviewPublishedShift? existingPublishedShift =
                    requestChange.FindPublishedShift(publishedShiftsWithExistingRequest);

                if (existingPublishedShift != null)
                {
                    WorkScheduleOverviewPublishedShiftRecipient? recipient = existingPublishedShift.Recipients
                        .Find(rec => rec.PositionId == positionId);

                    // Example: for a shift published to all whose recipient was never notified,
                    // the recipient row is deleted. For a shift published to chosen recipients, or
                    // one whose recipient was already notified, the row is kept and only updated.
                    if (existingPublishedShift.IsPublishedToAll && recipient!.IsNotified == false)
                    {
                        recipientsToDelete.Add(recipient!);
                    }
                    else
                        recipientsToUpdate.Add(recipient!);
                }
            }); // unpublish requests

            return (recipientsToUpdate, recipientsToDelete);
        }

		/// <summary>
		/// Collects the published shift, if any, from the first shift of the first day of each row
		/// and passes them to ThrowIfAnyShiftIsAlreadyAssigned. The original row may be null. The
		/// replacement row is indexed without checks, so it must have at least one day with one
		/// shift.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void ValidateReplacementAndOriginalRow(WorkScheduleRow replacementRow, WorkScheduleRow? originalRow)
        {
            List<WorkScheduleOverviewPublishedShift> publishedShifts = new List<WorkScheduleOverviewPublishedShift>();

            if (originalRow?.Days[0].Shifts[0].OverviewData.PublishedShift is not null)
				publishedShifts.Add(originalRow.Days[0].Shifts[0].OverviewData.PublishedShift!);

            if (replacementRow.Days[0].Shifts[0].OverviewData.PublishedShift is not null)
				publishedShifts.Add(replacementRow.Days[0].Shifts[0].OverviewData.PublishedShift!);

			ThrowIfAnyShiftIsAlreadyAssigned(publishedShifts);
        }
			
		/// <summary>
		/// Every step, including validation, the row save, publish, assign and audit, uses the same
		/// transaction t from DataHelper.TransactionWrapper, and the assign result is what the
		/// wrapper returns.
		/// </summary>
		public WorkScheduleOverviewRowsChangeResult AssignToPublishedShiftAndApproveScheduleRequest(AssignShiftOptions assignShiftOptions)
		{
            return DataHelper.TransactionWrapper(null, t =>
            {
                // Preconditions are checked before any row is read or changed.
                CheckPreconditions(assignShiftOptions, t);

				// validera schemaförändring på arbetsledande positionen, ska vara möjligt, för att frigöra denne som ev gjort sig tillgänlig
				if (assignShiftOptions.RowId is not null)
					ValidateReplacementWithDisposalAndSchemeChanges(assignShiftOptions.RowId.Value, t);

				// hämta originalskiftet den som frigör sig borde haft innan den sökt bilden av lediga pass
				WorkScheduleFilters workScheduleFilter = new WorkScheduleFilters { ShiftIds = new() { assignShiftOptions.ShiftId } };
				// The shift is found by its id alone, and only the first row, its first day and
				// that day's first shift are used. A miss at any of these levels ends in the
				// ValidationException below.
				WorkScheduleRow? originalWorkScheduleRow = ListWorkScheduleOverviews(workScheduleFilter, t).FirstOrDefault();
				WorkScheduleDay? workScheduleDay = originalWorkScheduleRow?.Days?.FirstOrDefault();
				WorkScheduleShift? originalShift = workScheduleDay?.Shifts?.FirstOrDefault();

				if (originalShift is null)
					throw new ValidationException(WinTid.WinTid_ShiftPlan_ShiftDoesNotExist);

				// if assignShiftOptions.RowId is not null, then the user replaces internally, otherwise assign external position
				ReplaceWorkScheduleDayResult replacementResult = assignShiftOptions.RowId is not null ?
						ReplaceWorkScheduleDayAndApproveScheduleRequest(originalShift, workScheduleDay!.OverviewData.Date, assignShiftOptions, t) :
						ReplaceWorkScheduleDayAndApproveScheduleRequestExternally(originalShift, workScheduleDay!.OverviewData.Date, assignShiftOptions, t);

				// Runs after the replacement save, so the replacement row's state as that save
				// left it is checked together with the original row.
				ValidateReplacementAndOriginalRow(replacementResult.ReplacementRow, originalWorkScheduleRow);

				// The shift type is captured from the original shift before publishing, and it is
				// used for the audit name, type id and scheme.
				int shiftTypeId = originalShift.ShiftTypeId;

                // Publishing is silent. Only the later assign step carries the caller's
                // SendNotifications choice.
                PublishShiftOptions publishShiftOptions = new PublishShiftOptions(assignShiftOptions)
                {
                    SendNotifications = false
                };

                // The new published shift is read from the first row, first day and first shift of
                // the publish result.
                WorkScheduleOverviewRowsChangeResult result = PublishShift(publishShiftOptions, t, true);

                WorkScheduleOverviewPublishedShift publishedShift = result.Rows[0].Days[0].Shifts[0].OverviewData.PublishedShift!;

                // The assign step is keyed by the new published shift's id and copies position,
                // notifications and both scheme settings from the caller's options.
                AssignShiftOptions assignToPublishedShiftOptions = new AssignShiftOptions(publishedShift.Id)
                {
                    PositionId = assignShiftOptions.PositionId,
                    SendNotifications = assignShiftOptions.SendNotifications,
                    SchemeOverrideId = assignShiftOptions.SchemeOverrideId,
                    UseExistingSchemeOnDay = assignShiftOptions.UseExistingSchemeOnDay
                };

                // This result is the one returned and the one passed to the change listener.
                WorkScheduleOverviewRowsChangeResult updatedResult =
                    AssignToPublishedShift(assignToPublishedShiftOptions, t, true);

                // remove rows that has been created and immediately deleted, so they are not marked in our amazing frontend!
                RemoveUnassignedShiftFromResult(result, updatedResult, assignShiftOptions.ShiftId);

                // If no shift type cargo is found, the name falls back to the id. For example,
                // shift type 12 is logged as "12".
                ShiftTypeCargo? shiftTypeCargo = GetShiftTypeCargo(shiftTypeId, t);
                string shiftTypeName = shiftTypeCargo?.Name ?? shiftTypeId.ToString();

                // The lookup may return null, and the cache is shared through the
                // _positionEmployeeIdCache field.
                int? employeeId = TryGetEmployeeIdForPosition(assignShiftOptions.PositionId, t, _positionEmployeeIdCache);

                // These six keys are always written. The date is formatted as yyyy-MM-dd from the
                // original shift's day.
                Dictionary<AuditLogDataKey, List<AuditLogCargoData>> auditLogData = new() {
                    {
                        AuditLogDataKey.WorkScheduleShiftId,
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, assignShiftOptions.ShiftId.ToString())}
                    }, {
                        AuditLogDataKey.PublishedShiftId,
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, publishedShift.Id.ToString())}
                    }, {
                        AuditLogDataKey.Date,
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, workScheduleDay.OverviewData.Date.ToString("yyyy-MM-dd"))}
                    }, {
                        AuditLogDataKey.ShiftTypeId,
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, shiftTypeId.ToString())}
                    }, {
                        AuditLogDataKey.ShiftTypeName,
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, shiftTypeName)}
                    }, {
                        AuditLogDataKey.PositionId,
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, assignShiftOptions.PositionId.ToString())}
                    }
                };

                // The employee key is added only when the position maps to an employee.
                if (employeeId.HasValue)
                {
                    auditLogData[AuditLogDataKey.EmployeeId] =
                    new List<AuditLogCargoData> { new AuditLogCargoData(null, employeeId.Value.ToString()) };
                }

                // An explicit scheme override takes precedence. If there is none and
                // UseExistingSchemeOnDay is set, the shift type's SchemeId is logged instead,
                // which assumes the shift type cargo was found.
                if (assignShiftOptions.SchemeOverrideId.HasValue)
                {
                    auditLogData[AuditLogDataKey.SchemeOverrideId] =
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, assignShiftOptions.SchemeOverrideId.Value.ToString()) };
                }
                else if (assignShiftOptions.UseExistingSchemeOnDay)
                {
                    auditLogData[AuditLogDataKey.SchemeOverrideId] =
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, shiftTypeCargo!.SchemeId.ToString()) };
                }

                // Location is logged only when the lookup gives a non-empty name.
                string locationName = GetLocationName(shiftTypeCargo, t);
                if (!string.IsNullOrEmpty(locationName))
                {
                    auditLogData[AuditLogDataKey.Location] =
                        new List<AuditLogCargoData> { new AuditLogCargoData(null, locationName) };
                }

                // The entry is attributed to the position, with the employee when known, and dated
                // to the original shift's day.
                AuditLogCargo auditLog = AuditLogService.CreateAuditLogEntry(
                    AuditIdentity.FromPosition(assignShiftOptions.PositionId, employeeId),
                    AuditEventType.WorkScheduleOverviewPublishedShiftAssigned,
                    auditLogData,
                    workScheduleDay.OverviewData.Date);

                _auditLogService.SaveNewLogEntry(auditLog, t);

                // The listener is called only here, after the audit entry is saved, because the
                // row save earlier skips it.
                CallChangeListenerAndSaveDataMonitor(updatedResult, t, WinTidDataType.ShiftPlan);
                return updatedResult;

            });
		}

        /// <summary>
        /// An internal replacement changes the day, and with a scheme override the scheme, on the
        /// row the position made itself available on: that row must be a position's row, and the
        /// user must be allowed to change schemes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateReplacementWithDisposalAndSchemeChanges(long rowId, ITransactionHelper t)
        {
            // A missing row and a row that is unassigned both raise the same access error. Only
            // after that is the user's right to change schemes checked.
            WorkScheduleRow? row = ListWorkScheduleOverviews(new WorkScheduleFilters { RowIds = [rowId] }, t).FirstOrDefault();
            if (row == null || row.IsUnassigned)
                throw new ValidationException(WinTid.YouDontHaveAccessToThePositionsRequested);

            _workScheduleOverviewService.ValidateUserAllowedToChangeSchemes(t);
        }

        /// <summary>
        /// The position replaces internally on its row <see cref="AssignShiftOptions.RowId"/>: that
        /// row's day on <paramref name="date"/> takes the original shift, and the change is saved at
        /// once under the scheme of the options.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ReplaceWorkScheduleDayResult ReplaceWorkScheduleDayAndApproveScheduleRequest(WorkScheduleShift originalShift, DateTime date, AssignShiftOptions assignShiftOptions, ITransactionHelper t)
        {
            // Limiting the query to one row and one date means the returned row holds at most the
            // day being replaced. The scheme override from the options is passed as a manual
            // override.
            WorkScheduleFilters filters = new WorkScheduleFilters
            {
                RowIds = [assignShiftOptions.RowId!.Value],
                StartDate = date,
                EndDate = date,
                ManualSchemeOverride = assignShiftOptions.SchemeOverrideId
            };
            // The day join is limited to the date, so the row comes back with that day or none.
            WorkScheduleRow row = ListWorkScheduleOverviews(filters, t).First();
            // With no day on that date, a new day for the original shift is created and tied to
            // the row's id. Otherwise the existing day's shift is updated in place.
            if (row.Days.Count == 0)
            {
                WorkScheduleDay day = GetNewWorkScheduleDayForShift(originalShift, date);
                day.RowId = row.Id;
                row.Days.Add(day);
            }
            else
            {
                UpdateShiftOnRow(originalShift, row);
            }

            // The save skips the change listener because the public method calls it once at the
            // end. The filters passed are the ones used for the load.
            _workScheduleOverviewService.SaveWorkScheduleOverviewsWithOutCallingChangeListener([row], filters, t, true);
            return new ReplaceWorkScheduleDayResult { ReplacementRow = row };
        }

        /// <summary>
        /// An external position replaces on its row found by position, made when it has none.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ReplaceWorkScheduleDayResult ReplaceWorkScheduleDayAndApproveScheduleRequestExternally(WorkScheduleShift originalShift, DateTime date, AssignShiftOptions assignShiftOptions, ITransactionHelper t)
        {
            // The helper finds the position's row or makes one, puts the shift on the date under
            // the optional scheme override, and saves it.
            return new ReplaceWorkScheduleDayResult
            {
                ReplacementRow = SaveAndGetExistingOrNewRowForPositionWithShiftOnDate(assignShiftOptions.PositionId, originalShift, date, assignShiftOptions.SchemeOverrideId, t)
            };
        }

        /// <summary>
        /// The row that took over the original shift's day when a position replaces on it.
        /// </summary>
        private sealed class ReplaceWorkScheduleDayResult
        {
            /// <summary>
            /// Set by both replace methods and then passed to ValidateReplacementAndOriginalRow.
            /// </summary>
            public WorkScheduleRow ReplacementRow { get; set; }
        }

        private struct ShiftWithDate
        {
            public WorkScheduleShift Shift { get; set; }
            public DateTime Date { get; set; }

            public ShiftWithDate(WorkScheduleShift shift, DateTime date)
            {
                Shift = shift;
                Date = date;
            }
        }
	}
}
