using log4net;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using Newtonsoft.Json;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.AuditLog;
using Calmeria.Service.Enhet;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {
        /// <summary>
        /// method to be inlined, called from AssignPositionToShiftAndBroadcast,
        /// see Orc.cs method ModificationArgs.OnEntry before changing
        /// </summary>
        /// <param name="assignShiftOptions"></param>
        /// <param name="t"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckPreconditions(AssignShiftOptions assignShiftOptions, ITransactionHelper t)
        {
            var filters = new WorkScheduleFilters
            {
                ShiftIds = new List<long> {assignShiftOptions.ShiftId}
            };

            var rows = _workScheduleOverviewService.ListWorkScheduleOverviews(filters, t);

            // An unknown shift id yields no rows, which is reported as a validation error rather
            // than an empty result.
            var shiftRow = rows.FirstOrDefault()
                           ?? throw new ValidationException(WinTid.WinTid_ShiftPlan_ShiftDoesNotExist);

            // The shift was found through the ShiftIds filter, so a day holding it is expected to
            // exist; if none matches, Find returns null and the Date access throws instead of
            // giving a validation message.
            var date = (shiftRow.Days.Find(day => day.Shifts.Exists(shift => shift.Id == assignShiftOptions.ShiftId))!).OverviewData.Date;

            //make sure the position doesn't have a shift for the same day which is not a wished shift, if the position has a wish for the given day is a separate check. 
            CheckPreconditions(assignShiftOptions.PositionId, date, t);

            // The positions checked are those assigned to the current audit identity's user, so
            // the caller must be running under that user's identity.
            var auditIdentity = AuditLogService.GetIdentity();

            //this will also cache userinfo in the service for following functions called with same userid,
            //see also AssignOverviewService.logAudit()
            var employeePositionsDictionary = _assignmentsService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(auditIdentity.BrukerId, false, t);

            // Runs after the same-day check, so a position with a clashing shift fails on that
            // rule first even if it is inactive on the date.
            ValidatePositionIsAssignedAndActiveOnDate(employeePositionsDictionary, assignShiftOptions.PositionId, date);
        }

        /// <summary>
        /// Method to be inlined, called from PublishAndAssignRow - do not touch without very good reasons and 
        /// heavy testing when touching this, check on throw vs no throw >
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="date"></param>
        /// <param name="t"></param>
        /// <exception cref="ValidationException"></exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckPreconditions(long positionId, DateTime date, ITransactionHelper t)
        {
            var filters = new WorkScheduleFilters
            {
                PositionIds = new List<long> {positionId}, EndDate = date, StartDate = date
            };
            var rows = _workScheduleOverviewService.ListWorkScheduleOverviews(filters, t)
                .FirstOrDefault();

            if (rows is null || rows.Days.Count <= 0) return;

            // Only the first day and its first shift are inspected; the filter limits days to the
            // single date, so Days[0] is that date. A day with no shifts would throw here rather
            // than pass.
            var shift = rows.Days[0].Shifts[0];

            // An existing original or replacement shift on the date blocks the assignment; any
            // other kind of shift on the first slot lets it through without an error.
            if (shift.IsReplacementShift || shift.IsOriginalShift)
                throw new ValidationException(WinTid.NotAllowedToAddSubstitutionOnADayWithExistingShift);
        }

        /// <summary>
        /// will cause an immediate save if a valid transaction isn't provided by the caller.
        /// the call is inlined, so don't touch this signature or the body contents lightly, it should still
        /// perform as intended if there is a refactoring needed.
        ///
        /// This method is only intended to be called from Orc.cs methods ModificationArgs.OnEntry methods. 
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="shiftRequestList"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SaveShiftRequests(long positionId, PublishedShiftRequestList shiftRequestList)
        {
            SaveShiftRequests(positionId, shiftRequestList, null);
        }

        /// <summary>
        /// adds requests to the database when some are already existing, it will add some and remove others
        /// there is no UI for deleting and updating requests. If you add a request to a shift that already has
        /// one, the old one will be updated to the new request. 
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="shiftRequestList"></param>
        /// <param name="transaction"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SaveShiftRequests(long positionId, PublishedShiftRequestList shiftRequestList,
            ITransactionHelper? transaction)
        {
            // With a null transaction the wrapper opens its own and commits when the lambda
            // returns, which is the immediate save noted above.
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Requests are matched to shifts only by published shift id; duplicate ids
                // collapse to a single shift row in the lookup.
                var publishedShiftIds = shiftRequestList.Requests.Select(shift => shift.PublishedShiftId).ToList();
                var shiftRows = _workScheduleOverviewSqlDb.ListOverviewRowsWithRelationsForUserAndFilters(
                    new WorkScheduleFilters {PublishedShiftIds = publishedShiftIds}, t);

                var publishedShifts = shiftRows.SelectMany(row => row.Days).SelectMany(day => day.Shifts)
                    .Select(shift => shift.OverviewData.PublishedShift).ToList();

                // Both checks run before any delete or add, so a rejected request leaves existing
                // request rows untouched.
                ThrowIfAnyShiftIsAlreadyAssigned(publishedShifts);

                ThrowIfPositionApprovedOnAnyDateWithinRows(positionId, shiftRows, t);
                
                //update database, these are the ones with an existing request row
                var requestsWithExistingRequest = ListPendingShiftsForPosition(publishedShifts, positionId);

                //these got received from our UI to edit, but we don't have any request rows for them in the DB
                var publishedShiftsWithoutRequest = publishedShifts.Except(requestsWithExistingRequest).ToList();

                // Existing requests are handled before new ones are added; both go through the
                // same transaction so a failure in either undoes both.
                UpdateExistingRequests(shiftRequestList, positionId, requestsWithExistingRequest, t);

                RegisterShiftRequests(shiftRequestList, positionId, publishedShiftsWithoutRequest, t);

                // Assumes at least one row with at least one day; an empty request list gives no
                // rows and Min throws inside the transaction, rolling back the deletes
                // and adds above.
                var dates = shiftRows.SelectMany(row => row.Days).Select(day => day.OverviewData.Date).ToList();
                var start = dates.Min();
                var end = dates.Max();

                // The span from the earliest to the latest day of the rows is reloaded, so change
                // listeners see the affected rows for every date involved.
                var filters = new WorkScheduleFilters
                {
                    RowIds = shiftRows.Select(x => x.Id).ToList(), StartDate = start, EndDate = end
                };

                var rowsAffectedFromPublish =
                    new WorkScheduleOverviewRowsChangeResult(_workScheduleOverviewService.ListWorkScheduleOverviews(
                        filters, t));

                CallChangeListenerAndSaveDataMonitor(rowsAffectedFromPublish, t, WinTidDataType.StaffingShift);
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemovePositionFromPublishedShifts(long positionId, List<DateTimeInterval> intervals)
        {
            RemovePositionFromPublishedShifts(positionId, intervals, null);
        }

        /// <summary>
        /// removes the position from its published shifts within the given intervals: original shifts are deleted,
        /// replacement shifts are unassigned
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="intervals"></param>
        /// <param name="t"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void RemovePositionFromPublishedShifts(long positionId, List<DateTimeInterval> intervals,
            ITransactionHelper? t)
        {
            DataHelper.TransactionWrapper(t, tr =>
            {
                // Each interval is processed in the same transaction, so an error in a later
                // interval also rolls back deletions from earlier ones.
                intervals.ForEach(interval =>
                {
                    var filters = new WorkScheduleFilters
                    {
                        PositionIds = new List<long> {positionId}, StartDate = interval.Start, EndDate = interval.End
                    };

                    // Indexes the first row directly, so a filter returning no rows for the
                    // position throws instead of being skipped.
                    var shiftsWithAssignedPosition = _workScheduleOverviewSqlDb
                        .ListOverviewRowsWithRelationsForUserAndFilters(filters, tr)[0].Days
                        .SelectMany(day => day.Shifts)
                        .Where(shift => shift.IsOriginalShift || shift.IsReplacementShift)
                        .ToList();

                    // Original shifts are deleted together with their relations, while replacement
                    // shifts below are only unassigned, keeping the published shift for
                    // reassignment.
                    WorkScheduleOverviewSqlDb.DeletePublishedShiftsWithRelations(shiftsWithAssignedPosition.Where(shift => shift.IsOriginalShift)
                        .Select(shift => shift.OverviewData.PublishedShift.Id).ToList(), tr);

                    var replacementShifts = shiftsWithAssignedPosition.Where(shift => shift.IsReplacementShift).ToList();

                    var shiftTypeIds = replacementShifts.Select(shift => shift.ShiftTypeId).Distinct().ToList();

                    // ToDictionary throws on duplicate ids; the Distinct above keeps keys unique
                    // as long as the service returns each type once.
                    var locatedShiftTypes = _shiftTypesService.ListShiftTypesByIds(shiftTypeIds, tr).ToDictionary(shiftType => shiftType.Id, shiftType => shiftType.LocationId);

                    replacementShifts.ForEach(shift =>
                    {
                        UnassignFromShift(shift.OverviewData.PublishedShift.Id, tr);
                    });
                });
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string? GetShiftTypeName(int shiftTypeId, ITransactionHelper t)
        {
            var shiftType = _shiftTypesService.GetShiftTypesCargo(shiftTypeId, t);
            // Falls back to the numeric id as text, so callers such as audit logging always get a
            // printable name when the type is missing.
            return shiftType?.Name ?? shiftTypeId.ToString();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ShiftTypeCargo? GetShiftTypeCargo(int shiftTypeId, ITransactionHelper t)
        {
            return _shiftTypesService.GetShiftTypesCargo(shiftTypeId, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetShiftTypeLocationId(int shiftTypeId, ITransactionHelper t)
        {
            // Unlike GetShiftTypeName, a missing shift type is an error here because a location id
            // has no sensible fallback.
            var shiftType = GetShiftTypeCargo(shiftTypeId, t) ?? throw new InvalidOperationException($"Could not find shift type {shiftTypeId}");

            return shiftType.LocationId;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string? GetLocationName(ShiftTypeCargo? shiftType, ITransactionHelper t)
        {
            // A missing shift type gives no location name, which BuildPublishAuditData then leaves
            // out of the audit data.
            if (shiftType == null) return null;

            var location = _locationService.GetLocationById(shiftType.LocationId, t);
            return location?.Name;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int? TryGetEmployeeIdForPosition(long positionId, ITransactionHelper t, Dictionary<long, int?>? cache = null)
        {
            // A cached null is returned too, so a failed or empty lookup is not retried for the
            // same position.
            if (cache?.TryGetValue(positionId, out var cached) == true)
                return cached;

            try
            {
                // Lookup failures are logged and turned into null so that audit logging never
                // aborts the publish it describes.
                var employee = _employeeService.GetEmployeeByPositionId(positionId, t);
                var employeeId = employee?.EmployeeId;
                // Add throws on a duplicate key; the TryGetValue check above keeps each position
                // added once when the same cache is reused serially.
                cache?.Add(positionId, employeeId);
                return employeeId;
            }
            catch (Exception ex)
            {
                _log.Warn($"Failed to look up employee for position {positionId} during audit logging: {ex.Message}");
                cache?.Add(positionId, null);
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> BuildPublishAuditData(
            long workScheduleShiftId, long publishedShiftId,
            DateTime shiftDate, int shiftTypeId, string shiftTypeName,
            bool hasCustomNotificationContent,
            string? publishRecipientMode = null,
            string? locationName = null)
        {
            // Every value is stored as text; for example a shift on 5 March 2024 gives
            // "2024-03-05", and true gives "true" in lower case.
            var data = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            {
                [AuditLogDataKey.WorkScheduleShiftId] = new()
                    { new AuditLogCargoData(null, workScheduleShiftId.ToString()) },
                [AuditLogDataKey.PublishedShiftId] = new()
                    { new AuditLogCargoData(null, publishedShiftId.ToString()) },
                [AuditLogDataKey.Date] = new() { new AuditLogCargoData(null, shiftDate.ToString("yyyy-MM-dd")) },
                [AuditLogDataKey.ShiftTypeId] = new()
                    { new AuditLogCargoData(null, shiftTypeId.ToString()) },
                [AuditLogDataKey.ShiftTypeName] = new() { new AuditLogCargoData(null, shiftTypeName) },
                [AuditLogDataKey.HasCustomNotificationContent] = new()
                    { new AuditLogCargoData(null, hasCustomNotificationContent.ToString().ToLower()) }
            };
            // Optional keys are only written when they have content, so empty strings and nulls
            // leave the key absent rather than blank.
            if (!string.IsNullOrEmpty(publishRecipientMode))
                data[AuditLogDataKey.PublishRecipientMode] = new List<AuditLogCargoData>
                    { new AuditLogCargoData(null, publishRecipientMode) };
            if (!string.IsNullOrEmpty(locationName))
                data[AuditLogDataKey.Location] = new List<AuditLogCargoData>
                    { new AuditLogCargoData(null, locationName) };
            return data;
        }

        /// <summary>
        /// Collects the distinct dates of the given rows and validates that none of them lies in a time interval
        /// that has been approved by the position.
        ///
        /// The method throws the ValidationException if a shift is not allowed and the user should not be able to process it further.
        ///
        /// Inlined method - Do not touch the body unnecessarily. Signature change all the way up to the orc can break
        /// things, very carefull when altering the body, this is performance oriented
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="rows"></param>
        /// <param name="t"></param>
        /// <exception cref="ValidationException"></exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ThrowIfPositionApprovedOnAnyDateWithinRows(long positionId, List<WorkScheduleRow> rows,
            ITransactionHelper t)
        {
            var dates = rows.SelectMany(x => x.Days).Select(x => x.OverviewData.Date).Distinct().ToList();

            // A synthetic employee row carries just the distinct dates so the existing row
            // validator can be reused; for example three shifts on two dates give a row with two
            // days.
            var placeholder = new WorkScheduleRow
            {
                PositionId        = positionId,
                Type              = WorkScheduleRowType.Employee,
                Days              = dates.Select(date => new WorkScheduleDay { OverviewData = new DayOverviewData { Date = date } }).ToList()
            };

            ValidateRowDoesntContainApprovedDays(placeholder, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool UnassignedDayNeedsPublishing(WorkScheduleDay day)
        {
            // below applies only for shifts with publishedshifts, so if the unassigned shift(s) got flattened (join-in) in the overview by the priority logic
            // then we dont publish that, we publish only those original unassigned shifts which are shown in the overview
            return day.Shifts[0].GotFlattenedButOriginallyExisted == false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ValidateUnassignedShifts(List<WorkScheduleRow> updatedRows, List<WorkScheduleShift> newShifts)
        {
            // An empty list of new shifts is rejected before any row is looked at.
            if (newShifts.Count == 0)
                throw new ValidationException("Saving and immediately publishing is only supported for new shifts");

            //block for all shifts, we only support new unassigned shifts for this method.
            if (!updatedRows.TrueForAll(row => row.IsUnassigned))
                throw new ValidationException("Saving and immediately publishing is only supported for unassigned rows");

            //this is the entry call point, the rest of the method do not need to log that the shift doesn't exist when trying to 
            //publish an updated shift since that shouldn't be allowed
            updatedRows.ForEach(row =>
            {
                // Days whose first shift was flattened are skipped, so only shifts visible in the
                // overview are validated for publishing.
                row.Days
                    .Where(day => UnassignedDayNeedsPublishing(day))
                    .ForEach(day => day.ValidateShiftCanBePublishedOnDay());
            });
        }

        /// <summary>
        /// PublishAndAssignRow can publish several and unassigned shifts at the same time, the end result will
        /// NOT return unassigned shifts, we need to clean that.
        /// </summary>
        /// <param name="rowsAffectedFromPublish"></param>
        /// <param name="changeResult"></param>
        /// <param name="shiftId"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RemoveUnassignedShiftFromResult(WorkScheduleOverviewRowsChangeResult rowsAffectedFromPublish,
            WorkScheduleOverviewRowsChangeResult changeResult, long shiftId)
        {
            // Find returns null if no row holds the shift, and the IsUnassigned access then
            // throws; the shift is expected among the affected rows.
            var row = rowsAffectedFromPublish.Rows.Find(row => row.Days.Exists(day => day.Shifts[0].Id == shiftId));
            if (row.IsUnassigned) return;

            // Assumes an unassigned row is present once the shift has moved off it; if none is,
            // the Id access throws.
            var unassignedRow = rowsAffectedFromPublish.Rows.Find(x => x.IsUnassigned);

            // Keeps the unassigned row from being reported as deleted when the shift was taken
            // from it by a position.
            if (changeResult.DeletedRowIds.Contains(unassignedRow.Id))
            {
                changeResult.DeletedRowIds.Remove(unassignedRow.Id);
            }
        }
    }
}
