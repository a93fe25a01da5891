using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SupportLibrary.Data;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    using Cargo;
    using Cargo.AuditLog;
    using Cargo.Notification;
    using Cargo.Staffing.WorkSchedule;
    using Cargo.Staffing.WorkSchedule.Notification;
    using Cargo.Staffing.WorkSchedule.Overview;
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {
        /// <summary>
        /// Retrieves the employee id for the given position with an optional cache to prevent 
        /// multiple retrieval of the same employee id
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="t"></param>
        /// <param name="cache"></param>
        /// <returns></returns>
        private int? TryGetEmployeeIdForPosition(long positionId, ITransactionHelper t,
            Dictionary<long, int?> cache = null
        )
        {
            // If the cache doesn't already exist create it
            if (cache == null)
            {
                cache = new Dictionary<long, int?>();
            }

            // A stored null means the lookup was already done and found no employee, so a repeated
            // call returns it without querying again.
            if (cache.ContainsKey(positionId))
            {
                return cache[positionId];
            }

            int? employeeId;
            // The bool result is ignored, and only the out value decides the outcome. When no
            // cache is passed in, the new one is local, so it only avoids repeat lookups within
            // this one call.
            bool tryGet = new wtPositionW(t).TryGetEmployeeIdForPosition(positionId, out employeeId);

            if (employeeId == null)
            {
                // There's no employee associated with the position 
                // (e.g. position with grader 1 Uname but no employee with that name)
                //  so we keep a null in the position to employee cache
                // as we expect to frequently attempt to load this information but it value will never be present
                cache.Add(positionId, null);
                return null;
            }

            //Getting the employee id succeeded
            cache.Add(positionId, employeeId);
            return employeeId;
        }

        /// <summary>
        /// Publishing shifts naturally leaves audit log entries attached to the shifts published and not the original shift.
        /// Also, the Timereg list relies on the created on date on the unassigned shift and is task to figuring out
        /// what name the shift should have under the current implementation. It may not be exactly what we'd want to do for
        /// audit logging, but it ties audit logs to the original shift, which is in turn tied to timereg requests
        /// </summary>
        /// <param name="workScheduleShiftId"></param>
        /// <param name="publishedShiftId"></param>
        /// <param name="shiftDate"></param>
        /// <param name="shiftTypeId"></param>
        /// <param name="shiftTypeName"></param>
        /// <param name="hasCustomNotificationContent"></param>
        /// <param name="publishRecipientMode"></param>
        /// <param name="locationName"></param>
        /// <returns></returns>
        private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CreatePublishAuditData(long workScheduleShiftId,
            long publishedShiftId,
            DateTime shiftDate,
            int shiftTypeId,
            string shiftTypeName,
            bool hasCustomNotificationContent,
            string publishRecipientMode = null,
            string locationName = null)
        {
            // Audit data is tied to the original work schedule shift id as well as the published
            // shift id. The comment above gives the reason.
            return wtWorkScheduleShiftPublishAuditLogCargoFactory.CreateAuditDataForShiftUpdate(workScheduleShiftId,
                publishedShiftId,
                shiftDate,
                shiftTypeId,
                shiftTypeName,
                hasCustomNotificationContent,
                publishRecipientMode: publishRecipientMode,
                locationName: locationName);
        }

        /// <summary>
        /// Validates whether the position is approved for an existing shift on any of the provided dates
        /// </summary>
        private void ThrowIfPositionApprovedOnAnyDateWithinRows(long positionId, List<WorkScheduleRow> rows, ITransactionHelper t)
        {
            // Any approved request for this position on any of the rows stops the whole operation
            // with error 2094087.
            if (wtIsValidStaffingRequestPositionForShift.AnyRowHasApprovedRequestWithPosition(positionId, rows, t))
            {
                throw wtCore.GetException(wtErrorArea.FrontEnd, wtErrorType.GeneralBll, 2094087);
            }
        }

        /// <summary>
        /// Returns true if a shift may exist on the given day and the shift has not yet been published
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public static bool UnassignedDayNeedsPublishing(WorkScheduleDay day)
        {
            // All five conditions must hold. A locked day, a day that is not assignable, a day
            // with no shift, a shift already published, or a day already assigned never needs
            // publishing.
            return day.IsLocked == false
                && day.IsAssignable
                && day.Shift != null
                && day.Shift.IsPublished == false
                && day.IsAssigned == false;
        }

        /// <summary>
        /// Validates whether a list of rows and their potentially combined shifts/shift ids are valid as per the constraints
        /// for manual grader overrides in RFO scheduling
        /// </summary>
        private static void ValidateCanSaveAndPublishRows(
            List<WorkScheduleRow> updatedRows,
            List<WorkScheduleShift> newShifts)
        {
            // The check runs on every updated row, but the exception thrown is built without the
            // failing row, so the message does not name it.
            if (updatedRows.Any(x =>
                WorkScheduleManualGraderValidationRules.SavingManualGraderWithoutShiftException(x, true) != null))
            {
                throw WorkScheduleManualGraderValidationRules.SavingManualGraderWithoutShiftException();
            }

            // If saveAndPublish is called with a shift that is intended to replace an existing shift,
            // Two option is passed, and as a shift cannot have two shift ids in the backend, the old shift with manual grader
            // is deleted when the combined shift/new shift with manual overload is saved. There's an exception for `one shift multiple rows`,
            // in which the shift on id is contained, so the shift with manual id won't ever be deleted.
            // This function checks for combinations of shifts to save and publish that would delete a manual grader override

            var shiftIdCombinations =
                WorkScheduleManualGraderValidationRules.GetManualGraderShiftIdsPresentInPublishSavesNotContainingShifts(
                    updatedRows,
                    newShifts);

            // A row is flagged when its saved shift id equals a manual grader shift id that the
            // save would remove. Rows with no shift id are skipped, because a shift not yet saved
            // has no override to lose.
            var overridesThatWillBeDeleted = updatedRows
                .Where(x => x.Shift?.Id != null)
                .Join(shiftIdCombinations,
                    rowsShift => rowsShift.Shift.Id.Value,
                    overrideShiftIds => overrideShiftIds.ManualGraderShiftId,
                    (rowsShift, overrideShiftIds) => new { rowsShift, overrideShiftIds })
                .ToList();

            if (overridesThatWillBeDeleted.Count > 0)
            {
                throw WorkScheduleManualGraderValidationRules
                    .GetSaveAndPublishWorkScheduleShiftManualGraderDeletedBecauseOfShiftReplacementError(
                        overridesThatWillBeDeleted.Select(x => x.rowsShift.Shift));
            }
        }

        private static void RemoveUnassignedRowsCreatedAndImmediatelyDeletedFromResult(
            WorkScheduleOverviewRowsChangeResult rowsAffectedFromPublish, WorkScheduleOverviewRowsChangeResult changeResult, long shiftId)
        {
            // If the publish deleted a row holding this shift, the unassigned row made for that
            // shift would only point to a deleted shift, so it is dropped from the result. Only
            // rows of slot type UnassignedSlot are removed.
            if (changeResult.DeletedRows?.Any(x => x.Shift.Id == shiftId) == true)
            {
                rowsAffectedFromPublish.UpdatedRows?
                    .RemoveAll(r => r.Shift?.Id == shiftId && r.SlotType == WorkScheduleSlotType.UnassignedSlot);
            }
        }

        /// <summary>
        /// Delete a shift based when it is replaced by a publish shift
        /// Also deletes the unassigned row created when an assigned shift is published
        /// </summary>
        /// <param name="rowWithShift"></param>
        /// <param name="originalRowShiftIsReplacing"></param>
        /// <param name="unassignedRowCreatedFromPublishing"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        private WorkScheduleOverviewRowsChangeResult DeleteShiftFromRowAndSaveAffectedRows(
            WorkScheduleRow rowWithShift,
            WorkScheduleRow originalRowShiftIsReplacing,
            WorkScheduleRow unassignedRowCreatedFromPublishing,
            ITransactionHelper t)
        {
            var changeResult = new WorkScheduleOverviewRowsChangeResult();
            wtWorkScheduleShiftDeleteW shiftDeleteW = new wtWorkScheduleShiftDeleteW(rowWithShift, t);
            shiftDeleteW.Delete(changeResult);

            // The shift is cleared only after the delete has run, because the delete writer was
            // built from this row while it still held its shift.
            rowWithShift.Shift = null;
            // The unassigned row made by publishing takes over the original row's id as its
            // ShiftRowId, which keeps it linked to the row the published shift replaces.
            unassignedRowCreatedFromPublishing.ShiftRowId = originalRowShiftIsReplacing.Id;
            // The original row and the shift row may be the same because an empty unassigned rows can be deleted
            // In this case we just deleted the Shift of this row and moved the row id to the original row
            // it's confusing, and a bandage that began about 07/2022. Timereg requests deleted after publishings are 
            // delicate because as they are tied to shifts, unassigned shift and potentially to the unassigned/emptied row.
            // Objectively, the invariant here is that if we have emptied a row deleted its shift and emptied it within this 
            // save operation, we don't want the slot/row to exist within the deleted rows. If it does it'll need more time
            // spent on validation sets successfully removing both the row and the shift.
            if (ReferenceEquals(rowWithShift, originalRowShiftIsReplacing) == false)
            {
                new wtWorkScheduleRowDeleteW(rowWithShift, t).Delete(changeResult);
            }
            
            return changeResult;
        }

        /// <summary>
        /// Validates a users permissions to edit a particular rows.
        /// If the row is being emptied and saved,
        /// the identity of the user should have permissions to edit both the original row and the replacement row.
        /// Note that this allows users to both update shift times tailored to employees and change the name of 
        /// a shift in the same action without any additional validations
        /// </summary>
        /// <param name="replacementRow"></param>
        /// <param name="originalRow"></param>
        /// <param name="t"></param>
        private void ValidateUserIsAuthorizedToChangeShiftData(
            WorkScheduleRow replacementRow,
            WorkScheduleRow originalRow,
            ITransactionHelper t)
        {
            // Both rows are checked, original first, and either check may stop the operation. When
            // both arguments are the same row it is checked twice.
            new wtWorkScheduleRowAccessW(t).ValidatePermissionToViewAndEditRow(originalRow);
            new wtWorkScheduleRowAccessW(t).ValidatePermissionToViewAndEditRow(replacementRow);
        }

        /// <summary>
        /// Assigns position to shift and returns data on rows affected from the assignment/publishing
        /// </summary>
        /// <param name="replacementRow"></param>
        /// <param name="originalRow"></param>
        /// <param name="positionIdToAssign"></param>
        /// <param name="publishedShiftId"></param>
        /// <param name="manualSchemeOverride"></param>
        /// <returns></returns>
        private WorkScheduleOverviewRowsChangeResult SavePositionShiftAssignment(
            WorkScheduleRow replacementRow,
            WorkScheduleRow originalRow,
            long positionIdToAssign,
            long publishedShiftId,
            int? manualSchemeOverride,
            ITransactionHelper t)
        {
            var changeResult = new WorkScheduleOverviewRowsChangeResult();
            var assigner = new wtWorkScheduleShiftAssignW(replacementRow, t);

            // Do not check permissions when the shift is created by a shift regulation.
            // This is done after validation has been done upon creation of the shift though.
            // Reassignments should still check permissions.
            bool hasCreator = (originalRow.Shift?.CreatorType.HasValue == true && originalRow.Shift.CreatorId.HasValue);
            // Permissions are skipped only for shifts that have a creator and are not original.
            // All other shifts, and every reassignment, are checked against both rows.
            if (hasCreator == false || originalRow.Shift.IsOriginal)
            {
                ValidateUserIsAuthorizedToChangeShiftData(replacementRow, originalRow, t);
            }

            assigner.AssignPosition(positionIdToAssign,
                publishedShiftId,
                overrideManualSchemeId: manualSchemeOverride,
                t);
            assigner.SaveChanges(changeResult);

            // Virtual rows are stripped from UpdatedRows, so callers only get rows whose state
            // really changed.
            changeResult.UpdatedRows = changeResult.StateChangingRowsWithoutVirtualRows();
            return changeResult;
        }

        /// <summary>
        /// Gets rows by requests that match the position id and dates provided
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="date"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        private List<WorkScheduleRow> GetRowsWithRequestsByPositionOnDate(long positionId, DateTime date,
            ITransactionHelper t)
        {
            // No cache is passed here, so each call makes a new empty one and the employee lookup
            // is not shared between calls.
            var employeeId = TryGetEmployeeIdForPosition(positionId, t);
            if (employeeId == null)
            {
                // There's no employee associated with the position (e.g. position with grader 1 Uname but no employee with that name)
                return new List<WorkScheduleRow>();
            }

            // The filter covers one date, uses no sorting, and keeps only rows with requests that
            // match this employee id and position id.
            var filter = new WorkScheduleOverviewParameterMapping
            {
                ListSort = new List<SortOption>(),
                Dates = new List<DateTime> { date },
                RowsWithRequests = true,
                RowsWithRequestsOptions = new List<string>
                {
                    WorkScheduleOverviewFilter_RowsWithRequests_Options.WithSearchF
                        .SetParameters(searchf: employeeId.Value, searchTerm: positionId.ToString())
                        .ToString()
                },
            }.ToFilterObject();

            return GetRows(filter: filter).Rows.ToList();
        }

        /// <summary>
        /// Creates (virtual) unassigned shifts for the given positions and shift.
        /// Assign requests related to the given shift on rows that match the position ids 
        /// and publish them (finalizing the shift)
        /// </summary>
        /// <param name="publishOptions"></param>
        /// <param name="rowOfShift"></param>
        /// <param name="shift"></param>
        /// <param name="validSelectedPositionIds"></param>
        /// <param name="positionsToNotify"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        private WorkScheduleOverviewRowsChangeResult SavePublishedShiftForShiftOnRow(
            PublishShiftOptions publishOptions,
            WorkScheduleRow rowOfShift,
            WorkScheduleShift shift,
            List<long> validSelectedPositionIds,
            List<NotificationModel> positionsToNotify,
            ITransactionHelper t)
        {
            var shiftedRowsByPositionId = new Dictionary<long, List<WorkScheduleRow>>();

            // Apply manual overrides ready for publish cleanup below
            if (publishOptions.SchemesWithPositionIds != null)
            {
                // Each scheme gets a manual grader for only the first of its position ids. First
                // throws if a scheme has an empty PositionIds list.
                shift.ManualGraders = publishOptions.SchemesWithPositionIds.Select(x => new ManualGrader
                {
                    SchemeId = x.SchemeId,
                    SaveOption = publishOptions.ManualOverloadSaveOption,
                    PositionId = x.PositionIds.First()
                }).ToList();
            }

            // The transaction lock is taken before any per-position publish or row update runs, so
            // everything below works under it.
            wtDbTransactionLock.DoExisting(t);

            // Handle rows replaced by published shifts
            var existingRowsUpdatedFromPublishing =
                publishOptions.SchemesWithPositionIds?.SelectMany(sp => sp.PositionIds)
                    .Select(
                        positionId => PublishShiftBasedOnPositionId(shift, validSelectedPositionIds, positionId, rowOfShift, t)
                        ).Where(result => result != null)  // skip update logic pertaining to current row as shift and row is explicitly modified as caller parameter
                    .ToList() ?? new List<WorkScheduleOverviewRowsChangeResult>();
            


            WorkScheduleOverviewRowsChangeResult changeResult = new WorkScheduleOverviewRowsChangeResult();
            wtWorkScheduleRowsPublishUpdateW publisher = new wtWorkScheduleRowsPublishUpdateW(publishOptions, t);
            publisher.Publish(rowOfShift, changeResult, validSelectedPositionIds);

            // Rows emptied by publishing get an unassigned row, and each one is published once per
            // selected position. With 2 such rows and 3 positions that gives 6 publish calls.
            var unassignedRowsToBeFilledByPublishing = changeResult.UpdatedRows
                .Where(x => x.IsEmptiedByPublishing_CreateUnassignedRow)
                .ToList();
            foreach (var unassignedRow in unassignedRowsToBeFilledByPublishing)
            {
                foreach (var positionId in validSelectedPositionIds)
                {
                    // The "1" passed here is a lookup argument to the localization helper. The
                    // count shown in the text comes from the string.Format call below, which
                    // always formats the number 1.
                    string shiftsCountString = Cargo.localization.LocalizationHelper.GetString(
                        Cargo.localization.LocalizationSection.Staffing,
                        "1",
                        "Staffing.WorkSchedule.Overview.ShiftsPublishedX");

                    // If we haven't published this unassigned row with the currently iterated position id, we return null from publish, as change result shouldn't be relevant for any notifications yet
                    var publishResultData = PublishShiftBasedOnPositionId(
                        unassignedRow.Shift.Id,
                        unassignedRow.PlacementInSchedule,
                        validSelectedPositionIds,
                        positionId,
                        unassignedRow,
                        $"{unassignedRow.Shift.WorkSchedule.Name}, {unassignedRow.Department.Name}, {unassignedRow.Shift.Date:d} - {string.Format(shiftsCountString, 1)}",
                        t);

                    if (publishResultData != null)
                    {
                        existingRowsUpdatedFromPublishing.Add(publishResultData);
                    }
                }
            }

            // Return false if publish was cancelled
            if (changeResult.Errors?.Any(e => e.Code == 2090054) ?? false)
            {
                changeResult.FailedSaveCount = 1;
                return changeResult;
            }

            // Combine with original result
            var rowsAffectedFromPublish = existingRowsUpdatedFromPublishing.Aggregate(changeResult, (total, next) =>
            {
                total.UpdatedRows.AddRange(next.UpdatedRows);
                return total;
            });

            new wtWorkScheduleGraderDataW(t).LoadWorkScheduleShiftGradersIncludingData(rowsAffectedFromPublish);

            var rows = rowsAffectedFromPublish.UpdatedRows;
            changeResult.UpdatedRows = rows;

            // First throws if no updated row carries the shift being published, so the aggregate
            // above must still contain the publisher's row for this shift.
            var publishedShift = rows.First(x => x.Shift.Id == shift.Id).Shift;
            changeResult.PublishedShift = new WorkScheduleOverviewPublishedShift()
            {
                HasEmailRecipients = publishedShift.PublishRecipientMode.HasFlag(ShiftPublishRecipientMode.Email),
                PublishedShift = publishedShift.CloneToPublishedShiftPublic(new List<wtWorkScheduleShiftAccess>(), new List<wtWorkScheduleGraderDataAccess>())
            };

            // This can only raise HasEmailRecipients from the recipient-mode value set just above,
            // never lower it.
            changeResult.PublishedShift = GetPublishedShiftRecipientRelatedData(publishOptions, validSelectedPositionIds, positionsToNotify, shiftToPublish: changeResult.PublishedShift);

            return changeResult;
        }

        private static WorkScheduleOverviewPublishedShift GetPublishedShiftRecipientRelatedData(
            PublishShiftOptions publishOptions,
            List<long> validSelectedPositionIds,
            List<NotificationModel> positionsToNotify,
            WorkScheduleOverviewPublishedShift shiftToPublish)
        {
            bool hasNotifyPosition(bool semantic) => positionsToNotify?.Any(p => p.NotifyMethod == semantic) == true;

            // True only when at least one position id, from the override schemes or the selected
            // list, has no entry in the notification list. If SchemesWithPositionIds is null the
            // whole chain is null and this returns false, even if validSelectedPositionIds holds
            // ids.
            bool hasPositionIdsOutsideNotificationList() => publishOptions.SchemesWithPositionIds?
                .SelectMany(sp => sp.PositionIds)
                .Union(validSelectedPositionIds)
                .Distinct()
                .Any(positionId => positionsToNotify?.Any(p => p.PositionId == positionId) != true) == true;

            // Any notify entry counts, whether its NotifyMethod is true or false, so a non-empty
            // notification list always sets the flag. The flag is only ever raised here, never
            // cleared, so an Email flag set from the recipient mode is kept.
            var hasEmailRecipients = hasNotifyPosition(semantic: true)
                || hasNotifyPosition(semantic: false)
                || hasPositionIdsOutsideNotificationList();

            if (hasEmailRecipients)
            {
                shiftToPublish.HasEmailRecipients = true;
            }
            return shiftToPublish;
        }
    }
}
