/*
 * Keeps a screen's change results and a position's shift assignments in step with unpublished and
 * published shifts. Two static helpers merge the deleted row ids and deleted day ids of one
 * rows-change result into a combined result. The public entry points wrap internal overloads in
 * Execute, which supplies the ITransactionHelper. The internal overloads take that transaction so
 * they can be chained inside one unit of work; RemovePositionFromPublishedShifts calls
 * AssignToUnpublishedShift this way to re-open an unpublished slot. Shift type and location
 * lookups go through data-access contexts and turn ObjectNotFoundException into an empty string,
 * zero or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {
        /// <summary>
        /// Merges deleted row ids group by group for copied shifts, publish type, published,
        /// unpublished, shift request and note rows. A group is created on combinedResult only when
        /// the source group exists and has ids to add. Except skips ids already present and also
        /// collapses repeats in the source. For example, combined [1,2] and source [2,3,3] leave
        /// combined as [1,2,3].
        /// </summary>
        private static void UpdateDeletedRowIdsForCombinedChangeResult(
            WorkScheduleOverviewRowsChangeResult resultToAddFrom, WorkScheduleOverviewRowsChangeResult combinedResult)
        {
            // A null source group makes the lifted comparison null > 0, which is false, so a
            // missing group is skipped without a null check.
            if (resultToAddFrom.CopiedShifts?.DeletedRowIds.Count > 0)
            {
                // ??= keeps a group that already exists, so ids merged from earlier results are
                // kept and not replaced.
                combinedResult.CopiedShifts ??= new WorkScheduleOverviewCopiedShiftsRowsResult();
                combinedResult.CopiedShifts.DeletedRowIds.AddRange(
                    resultToAddFrom.CopiedShifts.DeletedRowIds.Except(combinedResult.CopiedShifts.DeletedRowIds));
            }

            if (resultToAddFrom.PublishTypeRows?.DeletedRowIds.Count > 0)
            {
                combinedResult.PublishTypeRows ??= new WorkScheduleOverviewPublishTypeRowsResult();
                combinedResult.PublishTypeRows.DeletedRowIds.AddRange(resultToAddFrom.PublishTypeRows.DeletedRowIds
                    .Except(combinedResult.PublishTypeRows.DeletedRowIds));
            }

            if (resultToAddFrom.WorkScheduleOverviewPublishedRows?.DeletedRowIds.Count > 0)
            {
                combinedResult.WorkScheduleOverviewPublishedRows ??= new WorkScheduleOverviewPublishedRowsResult();
                combinedResult.WorkScheduleOverviewPublishedRows.DeletedRowIds.AddRange(resultToAddFrom
                    .WorkScheduleOverviewPublishedRows.DeletedRowIds.Except(
                        combinedResult.WorkScheduleOverviewPublishedRows.DeletedRowIds));
            }

            if (resultToAddFrom.WorkScheduleOverviewUnpublishedRows?.DeletedRowIds.Count > 0)
            {
                combinedResult.WorkScheduleOverviewUnpublishedRows ??= new WorkScheduleOverviewUnpublishedRowsResult();
                combinedResult.WorkScheduleOverviewUnpublishedRows.DeletedRowIds.AddRange(resultToAddFrom
                    .WorkScheduleOverviewUnpublishedRows.DeletedRowIds.Except(combinedResult
                        .WorkScheduleOverviewUnpublishedRows.DeletedRowIds));
            }

            if (resultToAddFrom.WorkScheduleOverviewShiftRequestRows?.DeletedRowIds.Count > 0)
            {
                combinedResult.WorkScheduleOverviewShiftRequestRows ??=
                    new WorkScheduleOverviewShiftRequestRowsResult();
                combinedResult.WorkScheduleOverviewShiftRequestRows.DeletedRowIds.AddRange(resultToAddFrom
                    .WorkScheduleOverviewShiftRequestRows.DeletedRowIds.Except(combinedResult
                        .WorkScheduleOverviewShiftRequestRows.DeletedRowIds));
            }

            if (resultToAddFrom.WorkScheduleOverviewNoteRows?.DeletedRowIds.Count > 0)
            {
                combinedResult.WorkScheduleOverviewNoteRows ??= new WorkScheduleOverviewNoteRowsResult();
                combinedResult.WorkScheduleOverviewNoteRows.DeletedRowIds.AddRange(resultToAddFrom
                    .WorkScheduleOverviewNoteRows.DeletedRowIds.Except(combinedResult.WorkScheduleOverviewNoteRows
                        .DeletedRowIds));
            }
        }

        /// <summary>
        /// Mirrors the row-id merge for DeletedDayIds and works independently of it. A group
        /// created by either method is reused by the other, and a group that has only day ids still
        /// gets an empty row-id list from its constructor.
        /// </summary>
        private static void UpdateDeletedDayIdsForCombinedChangeResult(
            WorkScheduleOverviewRowsChangeResult resultToAddFrom, WorkScheduleOverviewRowsChangeResult combinedResult)
        {
            // Same rule as for rows: only a non-null source group with at least one day id causes
            // a merge.
            if (resultToAddFrom.CopiedShifts?.DeletedDayIds.Count > 0)
            {
                combinedResult.CopiedShifts ??= new WorkScheduleOverviewCopiedShiftsRowsResult();
                combinedResult.CopiedShifts.DeletedDayIds.AddRange(resultToAddFrom.CopiedShifts.DeletedDayIds
                    .Except(combinedResult.CopiedShifts.DeletedDayIds));
            }

            if (resultToAddFrom.PublishTypeRows?.DeletedDayIds.Count > 0)
            {
                combinedResult.PublishTypeRows ??= new WorkScheduleOverviewPublishTypeRowsResult();
                combinedResult.PublishTypeRows.DeletedDayIds.AddRange(resultToAddFrom.PublishTypeRows.DeletedDayIds
                    .Except(combinedResult.PublishTypeRows.DeletedDayIds));
            }

            if (resultToAddFrom.WorkScheduleOverviewPublishedRows?.DeletedDayIds.Count > 0)
            {
                combinedResult.WorkScheduleOverviewPublishedRows ??= new WorkScheduleOverviewPublishedRowsResult();
                combinedResult.WorkScheduleOverviewPublishedRows.DeletedDayIds.AddRange(resultToAddFrom
                    .WorkScheduleOverviewPublishedRows.DeletedDayIds.Except(
                        combinedResult.WorkScheduleOverviewPublishedRows.DeletedDayIds));
            }

            if (resultToAddFrom.WorkScheduleOverviewUnpublishedRows?.DeletedDayIds.Count > 0)
            {
                combinedResult.WorkScheduleOverviewUnpublishedRows ??= new WorkScheduleOverviewUnpublishedRowsResult();
                combinedResult.WorkScheduleOverviewUnpublishedRows.DeletedDayIds.AddRange(resultToAddFrom
                    .WorkScheduleOverviewUnpublishedRows.DeletedDayIds.Except(combinedResult
                        .WorkScheduleOverviewUnpublishedRows.DeletedDayIds));
            }

            if (resultToAddFrom.WorkScheduleOverviewShiftRequestRows?.DeletedDayIds.Count > 0)
            {
                combinedResult.WorkScheduleOverviewShiftRequestRows ??=
                    new WorkScheduleOverviewShiftRequestRowsResult();
                combinedResult.WorkScheduleOverviewShiftRequestRows.DeletedDayIds.AddRange(resultToAddFrom
                    .WorkScheduleOverviewShiftRequestRows.DeletedDayIds.Except(combinedResult
                        .WorkScheduleOverviewShiftRequestRows.DeletedDayIds));
            }

            if (resultToAddFrom.WorkScheduleOverviewNoteRows?.DeletedDayIds.Count > 0)
            {
                combinedResult.WorkScheduleOverviewNoteRows ??= new WorkScheduleOverviewNoteRowsResult();
                combinedResult.WorkScheduleOverviewNoteRows.DeletedDayIds.AddRange(resultToAddFrom
                    .WorkScheduleOverviewNoteRows.DeletedDayIds.Except(combinedResult.WorkScheduleOverviewNoteRows
                        .DeletedDayIds));
            }
        }

        /// <summary>
        /// Builds replacement candidates for one calendar day and one position from the published
        /// shifts that allow assignment. Only versions holding a shift for
        /// publishOptions.PositionId are kept. Within each kept version only the first such shift
        /// is used. The results are ordered by version key, and each model carries that key as
        /// ScheduleName.
        /// </summary>
        private List<Calmeria.Cargo.Staffing.WorkSchedule.Replacement.ReplacementModel> ListValidReplacements(
            DateTime date, PublishShiftOptions publishOptions, ITransactionHelper t)
        {
            // StartingDate is date as passed in, while EndingDate is the last tick of date's day.
            // For a date at 00:00 the window covers the whole day up to 23:59:59.9999999. A time
            // part on date moves only the start of the window.
            var publishedShiftsRows = new PublishedShiftsListService().List(new PublishedShiftsFilter
            {
                AssignmentAllowed = true,
                StartingDate = date,
                EndingDate = date.Date.AddDays(1).AddTicks(-1)
            }, t);
            // DayRows is keyed by version. The Where guarantees that the First below finds a
            // shift, so it cannot throw here.
            var validPublishedShifts = publishedShiftsRows.DayRows
                .Where(x => x.Value.Shifts.Any(y => y.PositionId == publishOptions.PositionId))
                .Select(x => new
                {
                    Version = x.Key,
                    Shift = x.Value.Shifts.First(y => y.PositionId == publishOptions.PositionId)
                })
                .OrderBy(x => x.Version)
                .ToList();

            // Both times take date's year, month and day and keep only the shift's hour, minute
            // and second, dropping fractions. A shift that ends after midnight therefore gets an
            // ending time on the same day as its start.
            return validPublishedShifts.Select(publishedShift =>
                    new Calmeria.Cargo.Staffing.WorkSchedule.Replacement.ReplacementModel
                    {
                        ShiftId = publishedShift.Shift.ShiftId,
                        LocationName = publishedShift.Shift.LocationName,
                        ShiftTypeStartingTime = new DateTime(date.Year, date.Month, date.Day,
                            publishedShift.Shift.ShiftStartingDate.Hour, publishedShift.Shift.ShiftStartingDate.Minute,
                            publishedShift.Shift.ShiftStartingDate.Second),
                        ShiftTypeEndingTime = new DateTime(date.Year, date.Month, date.Day,
                            publishedShift.Shift.ShiftEndingDate.Hour, publishedShift.Shift.ShiftEndingDate.Minute,
                            publishedShift.Shift.ShiftEndingDate.Second),
                        ShiftTypeStarterName = publishedShift.Shift.ShiftTypeStarterName,
                        DepartmentName = publishedShift.Shift.DepartmentName,
                        ShiftTypeName = publishedShift.Shift.ShiftTypeName,
                        ScheduleName = publishedShift.Version
                    })
                .ToList();
        }

        /// <summary>
        /// Runs the internal overload inside the transaction provided by Execute and returns the
        /// changed and deleted rows it builds.
        /// </summary>
        public WorkScheduleOverviewRowsChangeResult AssignToUnpublishedShift(AssignShiftOptions assignShiftOptions)
        {
            return Execute(f =>
                AssignToUnpublishedShift(assignShiftOptions, f));
        }

        /// <summary>
        /// Looks for the single unpublished shift matching location, shift type, department and
        /// date. With exactly one match, it saves an assignment onto that shift and returns the
        /// updated rows. With more than one match, it throws. With none, it creates a new
        /// unpublished shift carrying the position and returns that shift's rows. Setting
        /// positionRequired to false lets a caller create the slot with no position.
        /// </summary>
        internal WorkScheduleOverviewRowsChangeResult AssignToUnpublishedShift(AssignShiftOptions assignShiftOptions,
            ITransactionHelper transaction, bool positionRequired = true)
        {
            // Validation may fill ShiftTypeName and throws on a missing type, date or (when
            // required) position. It returns early when a matching manual unpublished shift is
            // ready for approval.
            ValidateShiftAssignment(assignShiftOptions, transaction, positionRequired);
            {
                // Guards the Date.Value reads below. A null or DateTime.MinValue date fails with
                // the Assign_Date field code.
                if (assignShiftOptions.Date is null || assignShiftOptions.Date.Value == DateTime.MinValue)
                {
                    throw new FieldValidationException(FieldValidationErrorCodes.RequiredFieldIsEmpty, "Assign_Date");
                }

                var unpublishedShiftService = new UnpublishedShiftService(CurrentUserInformation, SupportUser);
                // A missing department is passed as an empty array, not as null. The list is
                // materialised so it can be counted and indexed.
                var list = unpublishedShiftService.List(new UnpublishedShiftFilter
                {
                    LocationId = assignShiftOptions.LocationId,
                    ShiftTypeId = assignShiftOptions.ShiftTypeId,
                    DepartmentId =
                        assignShiftOptions.DepartmentId != null ? new[] { assignShiftOptions.DepartmentId.Value } : [],
                    ShiftDate = assignShiftOptions.Date,
                }, transaction).ToList();
                {
                    // Only the single-match case reuses an existing unpublished shift; the two
                    // other outcomes follow below.
                    if (list.Count == 1)
                    {
                        var shift = list[0];
                        {
                            // The step is picked in order. An overwrite id gives Update, otherwise
                            // existing assignments give Append, and otherwise it is New. For
                            // example, a shift with assignments but no overwrite id is saved as
                            // Append.
                            var assignment = new UnpublishedShiftAssignment
                            {
                                Step = shift.HasOverWriteId ? UnpublishedShiftAssignment.StepTypes.Update :
                                    shift.HasAssignments ? UnpublishedShiftAssignment.StepTypes.Append :
                                    UnpublishedShiftAssignment.StepTypes.New,
                                UnpublishedShiftId = shift.UnpublishedShiftId,
                                DepartmentId = shift.DepartmentId,
                                ShiftTypeId = shift.ShiftTypeId,
                                ShiftStarterName = shift.ShiftTypeStarterName,
                                PositionId = assignShiftOptions.PositionId,
                                Date = assignShiftOptions.Date.Value,
                                ShiftDate = shift.UnpublishedShiftDate
                            };
                            var unpublishedShiftAssignmentService = new UnpublishedShiftAssignmentService();
                            // SaveDetailed reports the id, assignment flags and lock version as
                            // they stand after the save. These may differ from the values that
                            // were listed before.
                            var assignToUnpublishedShiftResult =
                                unpublishedShiftAssignmentService.SaveDetailed(assignment, transaction);
                            // The record copy keeps the listed shift's other fields and swaps in
                            // the saved id, flags and lock version, so the returned rows reflect
                            // the stored state.
                            return UpdateModifiedAndDeletedRowsForAssignToUnpublished(
                                shift with
                                {
                                    UnpublishedShiftId = assignToUnpublishedShiftResult.UnpublishedShiftId,
                                    UnpublishedShiftAssignmentFlags =
                                        assignToUnpublishedShiftResult.UnpublishedShiftAssignmentFlags,
                                    UnpublishedShiftLockVersion =
                                        assignToUnpublishedShiftResult.UnpublishedShiftLockVersion
                                },
                                assignmentWasFromOvertake: false, transaction);
                        }
                    }

                    // This point is reached only when the count is not one, so more than one match
                    // is rejected and zero falls through to creation.
                    if (list.Count > 1)
                    {
                        throw new InvalidActionForDataException(
                            "Should not be able to have more than one unpublished shift with same location, shift type and department");
                    }

                    // The new shift's location comes from the shift type, not from
                    // assignShiftOptions.LocationId. This value is 0 when the shift type is not
                    // found or has no location type.
                    var locationTypeId =
                        GetShiftTypeLocationId(assignShiftOptions.ShiftTypeId.Value, transaction);
                    // DepartmentId.Value makes a department mandatory for creation; a null here
                    // throws InvalidOperationException from Nullable. Add returns the new
                    // unpublished shift id, which is used for the row lookup below.
                    var unpublishedShiftId = new UnpublishedShiftSaveService
                    {
                        CurrentUserInformation = CurrentUserInformation,
                        SupportUser = SupportUser
                    }.Add(new Calmeria.Cargo.Staffing.WorkSchedule.Unpublished.UnpublishedShiftDetails
                    {
                        LocationId = locationTypeId, ShiftTypeId = assignShiftOptions.ShiftTypeId.Value,
                        DepartmentId = assignShiftOptions.DepartmentId.Value,
                        ShiftDetails = new Calmeria.Cargo.Staffing.WorkSchedule.Unpublished.UnpublishedShiftDetailsRow
                        {
                            PositionId = assignShiftOptions.PositionId,
                            DepartmentName = assignShiftOptions.DepartmentName,
                            ShiftDate = assignShiftOptions.Date.Value,
                            ShiftStarterName = assignShiftOptions.ShiftStarterName
                        }
                    }, transaction);
                    // Assignment-field filtering is turned off so the newly created shift's rows
                    // come back without that narrowing.
                    return GetUnpublishedShiftRowUpdatesAndDeletes(t: transaction, unpublishedShiftId: unpublishedShiftId,
                        date: assignShiftOptions.Date, includeAssignmentFieldFiltering: false);
                }
            }
        }

        /// <summary>
        /// Runs its checks in order: it fills the shift type name, rejects missing or past input,
        /// can stop early for a pending manual shift, and only then checks for an overlapping
        /// active assignment. Each failure throws, so a normal return means the assignment may
        /// proceed.
        /// </summary>
        private void ValidateShiftAssignment(AssignShiftOptions assignShiftOptions, ITransactionHelper t,
            bool positionRequired = true)
        {
            // set the shift type name
            if (string.IsNullOrEmpty(assignShiftOptions.ShiftTypeName) && assignShiftOptions.ShiftTypeId.HasValue)
            {
                // GetShiftTypeName yields an empty string for an unknown id. An id that does not
                // exist therefore passes this step, leaving the name empty, and is only caught by
                // the checks below when it is null or not positive.
                assignShiftOptions.ShiftTypeName = GetShiftTypeName(assignShiftOptions.ShiftTypeId.Value, t);
            }

            // general validation
            if ((assignShiftOptions.ShiftTypeId == null) || assignShiftOptions.ShiftTypeId.Value <= 0)
            {
                throw new FieldValidationException(FieldValidationErrorCodes.RequiredFieldIsEmpty, "Assign_ShiftType");
            }

            if (assignShiftOptions.Date is null)
            {
                throw new FieldValidationException(FieldValidationErrorCodes.RequiredFieldIsEmpty, "Assign_Date");
            }

            // Dates older than 24 hours before the current UTC time are rejected. With UtcNow at
            // 10:00, yesterday at 09:00 fails and yesterday at 11:00 passes. The error carries
            // today's date as its argument.
            if (assignShiftOptions.Date < DateTime.UtcNow.AddDays(-1))
            {
                throw new FieldValidationException(FieldValidationErrorCodes.GENERAL_DATE_MUST_BE_AFTER_DATE, "Date",
                    SerializationUtils.DateTimeToDateString(DateTime.UtcNow));
            }

            // When positionRequired is false, a null or non-positive PositionId is accepted. This
            // is the case for the unpublished slot that RemovePositionFromPublishedShifts
            // recreates.
            if (positionRequired && (assignShiftOptions.PositionId == null || assignShiftOptions.PositionId.Value <= 0))
            {
                throw new FieldValidationException(FieldValidationErrorCodes.RequiredFieldIsEmpty, "POSITION_ID");
            }

            // The match needs a MANUAL process type and READY_FOR_APPROVAL status with GetLatest
            // false. Returning here skips only the overlap check below, and the caller goes on to
            // assign.
            if (new UnpublishedShiftService(CurrentUserInformation, SupportUser).HasUnpublishedShift(t,
                new UnpublishedShiftFilter
                {
                    LocationId = assignShiftOptions.LocationId,
                    ShiftTypeId = assignShiftOptions.ShiftTypeId,
                    DepartmentId =
                        assignShiftOptions.DepartmentId != null ? new[] { assignShiftOptions.DepartmentId.Value } : [],
                    ShiftDate = assignShiftOptions.Date, ProcessType = (Calmeria.Cargo.Definitions.ProcessType.MANUAL),
                    ApprovalStatus = (ApprovalStatus.READY_FOR_APPROVAL),
                    GetLatest = false
                }))
            {
                return;
            }

            // validate time interval is not overlapping
            var positionTimeIntervalService = new PositionTimeIntervalService
            {
                CurrentUserInformation = CurrentUserInformation, SupportUser = SupportUser
            };
            // A null interval counts as false. The conflict check runs only when a position is given
            // and its interval at that date is the current one.
            if (assignShiftOptions.PositionId.HasValue &&
                (positionTimeIntervalService.GetPositionTimeIntervalAtGivenDate(t, assignShiftOptions.PositionId.Value,
                    assignShiftOptions.Date.Value.Date)?.IsCurrentDateInterval ?? false))
            {
                // validate that position is not assigned to any similar shift, only do this check is the existing assignment is not ongoing
                ValidateAnotherShiftNotAlreadyAssignedToPosition(assignShiftOptions.PositionId.Value,
                    assignShiftOptions.Date.Value.Date, t);
            }
        }

        /// <summary>
        /// Blocks the assignment when the position already has an Active shift whose
        /// assign-to-last-usage range covers date. Shifts in any other state do not block.
        /// </summary>
        private void ValidateAnotherShiftNotAlreadyAssignedToPosition(long positionId, DateTime date,
            ITransactionHelper t)
        {
            // validate that position is not assigned to any similar shift
            var shiftService =
                new ShiftSaveService(ShiftSaveService.SaveType.Add) { CurrentUserInformation = CurrentUserInformation, SupportUser = SupportUser };
            if (shiftService.ListShiftsWhereGivenDateIsBetweenAssignAndLastUsageDate(positionId, date, t)
                    .Any(x => x.State == Common.Staffing.Shift.ShiftState.Active))
            {
                throw new ActionIsBlockedByAnotherRuleException(ServiceUtils.ShiftAlreadyAssigned);
            }
        }

        /// <summary>
        /// Commits with SaveChanges only after the internal save returns, so a validation or save
        /// exception leaves nothing committed by this call.
        /// </summary>
        public void SaveShiftRequests(long positionId, PublishedShiftRequestList shiftRequestList)
        {
            Execute(f =>
            {
                SaveShiftRequests(positionId, shiftRequestList, f);
                f.SaveChanges();
            });
        }

        internal void SaveShiftRequests(long positionId, PublishedShiftRequestList shiftRequestList,
            ITransactionHelper transaction)
        {
            // A null list is rejected with the PUBLISHED_SHIFTS field code before any save service
            // is created.
            if (shiftRequestList == null)
            {
                throw new FieldValidationException(FieldValidationErrorCodes.RequiredFieldIsEmpty, "PUBLISHED_SHIFTS");
            }

            var publishedShiftRequestSaveService = new PublishedShiftRequestSaveService();
            publishedShiftRequestSaveService.Save(positionId, shiftRequestList, transaction);
        }

        /// <summary>
        /// Runs the removal for all intervals in one transaction and commits once at the end, so a
        /// failure on a later interval also drops the work done for earlier ones.
        /// </summary>
        public void RemovePositionFromPublishedShifts(long positionId,
            List<SupportLibrary.SupportLib.DateTimeInterval> intervals)
        {
            Execute(f =>
            {
                RemovePositionFromPublishedShifts(positionId, intervals, f);
                f.SaveChanges();
            });
        }

        /// <summary>
        /// For each interval and each matching published version, it works calendar day by calendar
        /// day. It first clears recorded presence. Then it either unlocks locked assignments,
        /// possibly recreating an unpublished slot and marking publish info as unchanged, or it
        /// drops movement info and shifts that are ongoing from the plan. Finally it removes
        /// repeated shift templates for the position on that day.
        /// </summary>
        internal void RemovePositionFromPublishedShifts(long positionId,
            List<SupportLibrary.SupportLib.DateTimeInterval> intervals, ITransactionHelper t)
        {
            // The version date ranges are read once and reused for every interval. Each entry maps
            // a version description to nullable start and end dates.
            var versionDescriptionCountDictionary = new PublishedShiftsListService().GetPublishedVersionDateCounts(t);
            foreach (var interval in intervals)
            {
                // Given a FromDate, a version is kept when its start is null or on or after that
                // day; without a FromDate, only versions with a start are kept. The end date is
                // tested the same way against ToDate. For an interval from day 10 to day 20, a
                // 12–18 version is kept and an 8–18 version is dropped. Null bounds become
                // MinValue and MaxValue in the tuple.
                var filter = new PublishedShiftsFilter
                {
                    VersionDescriptionsWithDate = versionDescriptionCountDictionary
                        .Where(d => interval.FromDate.HasValue
                            ? d.Value.startDate == null || d.Value.startDate >= interval.FromDate.Value.Date
                            : d.Value.startDate.HasValue)
                        .Where(d => interval.ToDate.HasValue
                            ? d.Value.endDate == null || d.Value.endDate <= interval.ToDate.Value.Date
                            : d.Value.endDate.HasValue)
                        .ToDictionary(kv => kv.Key, kv =>
                            new Tuple<DateTime, DateTime>(kv.Value.startDate?.Date ?? DateTime.MinValue,
                                kv.Value.endDate?.Date ?? DateTime.MaxValue)),
                    PositionId = positionId,
                    AssignmentAllowed = true
                };
                var publishedShiftsRows = new PublishedShiftsListService().List(filter, t);
                // Keeps only the versions selected by the filter, so rows the list returns for
                // other versions are not touched.
                var dayRows = publishedShiftsRows.DayRows
                    .Where(f => filter.VersionDescriptionsWithDate.ContainsKey(f.Key))
                    .ToDictionary(kv => kv.Key, kv => kv.Value);

                foreach (var version in dayRows.Keys)
                {
                    var dayRow = dayRows[version];
                    // Days are taken from every shift in the version row, not only the position's
                    // shifts, and the time part is dropped so each calendar day is handled once.
                    foreach (var dayKey in dayRow.Shifts.Select(s => new DateTime(s.Date.Year, s.Date.Month, s.Date.Day))
                                 .Distinct().ToList())
                    {
                        // The shifts are chosen by position and by dayKey within the version row.
                        var shifts = dayRow.Shifts.Where(s => s.PositionId == positionId && s.Date.Date == dayKey).ToList();

                        //Remove possible conflict. This in case where we wish to change an authorised or ongoing shift that has been assigned with hours recorded. 
                        foreach (var shift in shifts.Where(s => s.RecordedPresenceTypeId.HasValue))
                        {
                            // Each shift with a recorded presence type has its presence and
                            // assignment removed at TimeProvider.Now. This happens before the lock
                            // test below, so it applies in both branches.
                            var usedShiftsService =
                                new UsedShiftsService { CurrentUserInformation = CurrentUserInformation, SupportUser = SupportUser };
                            usedShiftsService.RemvoveRecordedPresenceAndShiftAssignment(t, shift.PositionId,
                                shift.ShiftId, TimeProvider.Now);
                        }
                        
                        // Takes the locked branch when any of the day's shifts is ongoing-locked
                        // or authorised-locked, or is Active, locked and manually changed since
                        // the last plan.
                        if (shifts.Any(s =>
                                s.IsOngoingLock || s.IsAuthorisedLock ||
                                (s.State == Common.Staffing.Shift.ShiftState.Active && s.IsLocked &&
                                 s.ManualChangeSinceLastPlan)))
                        {
                            // remove the assignment if necessary
                            foreach (var shift2 in shifts.Where(s => s.IsOngoingLock || s.IsAuthorisedLock))
                            {
                                // Only ongoing-locked or authorised-locked shifts are removed. An
                                // Active locked shift with a manual change triggers this branch
                                // but is not removed by this loop.
                                var removeShiftService = new ShiftService { CurrentUserInformation = CurrentUserInformation, SupportUser = SupportUser };
                                removeShiftService.Remove(
                                    new Calmeria.Cargo.Staffing.Shift.ShiftCargo
                                    {
                                        ShiftId = shift2.ShiftId, Date = shift2.Date, HasBeenModified = false
                                    }, t, false);
                            }

                            // if managed on unplanned, add to unpublished if not yet there
                            if (shifts.Any(s =>
                                    s.State == Common.Staffing.Shift.ShiftState.Active &&
                                    !s.IsConnectedToMasterPlan))
                            {
                                // The lookup uses the first shift's location, type and department
                                // on dayKey, and only the first unpublished match is considered.
                                var unpublishedShift = new UnpublishedShiftService(CurrentUserInformation, SupportUser)
                                    .List(new UnpublishedShiftFilter
                                    {
                                        LocationId = shifts.FirstOrDefault().LocationId,
                                        ShiftTypeId = shifts.FirstOrDefault().ShiftTypeId,
                                        DepartmentId = shifts.FirstOrDefault().DepartmentId != null ?
                                            new[] { shifts.FirstOrDefault().DepartmentId.Value } : [],
                                        ShiftDate = dayKey
                                    }, t).FirstOrDefault();
                                // A slot is recreated only when no unpublished shift exists and
                                // the first shift has no starter name, no shift type starter name
                                // and no starter id. ShiftTypeId, LocationId and DepartmentId must
                                // then have values, or Nullable.Value throws.
                                if (unpublishedShift == null && shifts.FirstOrDefault().ShiftStarterName == null &&
                                    shifts.FirstOrDefault().ShiftTypeStarterName == null &&
                                    !shifts.FirstOrDefault().ShiftStarterId.HasValue)
                                {
                                    // This reuses the assign path within the same transaction. The
                                    // options carry no PositionId, as the shift is left without the
                                    // removed position, so the validation is told not to require one.
                                    AssignToUnpublishedShift(new AssignShiftOptions
                                    {
                                        ShiftTypeId = shifts.FirstOrDefault().ShiftTypeId.Value,
                                        LocationId = shifts.FirstOrDefault().LocationId.Value,
                                        DepartmentId = shifts.FirstOrDefault().DepartmentId.Value,
                                        Date = dayKey
                                    }, t, positionRequired: false);
                                }
                            }

                            // mark in publish cache with no change
                            var publishInformationService = new PublishInformationSaveService
                            {
                                CurrentUserInformation = CurrentUserInformation, SupportUser = SupportUser
                            };
                            // The publish information is written for the first shift's id under
                            // the current version with PublishType.None.
                            publishInformationService.AddPublishedShiftInformation(t, shifts.First().ShiftId, version,
                                PublishType.None);
                        }
                        else
                        {
                            // remove the movement information
                            var shiftMovementService =
                                new ShiftMovementService { CurrentUserInformation = CurrentUserInformation, SupportUser = SupportUser };
                            // Movement information is removed for the first shift of the day only.
                            shiftMovementService.RemoveShiftMovementInformation(shifts.First().ShiftId, t);

                            // remove ongoing shifts
                            foreach (var shift in shifts.Where(s => s.IsOngoingFromPlan))
                            {
                                // Only shifts flagged as ongoing from the plan are removed here;
                                // the other shifts of the day stay.
                                var removeShiftService = new ShiftService { CurrentUserInformation = CurrentUserInformation, SupportUser = SupportUser };
                                removeShiftService.Remove(
                                    new Calmeria.Cargo.Staffing.Shift.ShiftCargo
                                    {
                                        ShiftId = shift.ShiftId, Date = shift.Date, HasBeenModified = false
                                    }, t, false);
                            }
                        }

                        // remove published shift requests
                        var repeatedShiftTemplateService = new RepeatedShiftTemplateService
                            { CurrentUserInformation = CurrentUserInformation, SupportUser = SupportUser };
                        // The query date is one millisecond before dayKey. For dayKey at midnight
                        // of day D, that is 23:59:59.999 of the day before, and the filter below
                        // keeps only templates dated D.
                        var repeatedRows =
                            repeatedShiftTemplateService.ListRepeatedShiftTemplatesForDate(
                                dayKey.AddMilliseconds(-1), t);
                        // A template is removed when it belongs to the position, its shift is
                        // dated dayKey, and its ShiftId is not among any shift ids in the version
                        // row. ShiftId.Value throws if a matching template has no shift id.
                        var repeatedShiftsToRemove = repeatedRows.Where(rr => rr.ActualPositionId == positionId)
                            .Where(
                                r => !dayRow.Shifts.Select(s => s.ShiftId).Contains(r.RepeatedShiftTemplateCargo
                                    .ShiftId.Value) && r.RepeatedShiftTemplateCargo.ShiftDate.Date == dayKey.Date);
                        foreach (var repeatedShiftToRemove in repeatedShiftsToRemove)
                        {
                            // Each template is removed through the same transaction, with the flag
                            // argument set to false.
                            repeatedShiftTemplateService.Remove(repeatedShiftToRemove.RepeatedShiftTemplateCargo, t,
                                false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shift type's name, or an empty string when GetSingle throws
        /// ObjectNotFoundException. The using declaration disposes the context when the method
        /// exits, on either path.
        /// </summary>
        private string GetShiftTypeName(int shiftTypeId, ITransactionHelper t)
        {
            using var context = new ShiftTypeDataAccess(t);
            try
            {
                var shiftType = context.GetSingle(shiftTypeId);
                return shiftType.ShiftTypeName;
            }
            catch (System.Data.Entity.Core.ObjectNotFoundException)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns the shift type cargo, or null when it is not found, so callers must handle null.
        /// </summary>
        private Calmeria.Cargo.Staffing.ShiftType.ShiftTypeCargo GetShiftTypeCargo(int shiftTypeId, ITransactionHelper t)
        {
            using var context = new ShiftTypeDataAccess(t);
            try
            {
                return context.GetSingle(shiftTypeId);
            }
            catch (System.Data.Entity.Core.ObjectNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the shift type's location type id. Both a missing shift type and a null
        /// LocationTypeId give 0.
        /// </summary>
        private int GetShiftTypeLocationId(int shiftTypeId, ITransactionHelper t)
        {
            using var context = new ShiftTypeDataAccess(t);
            try
            {
                return context.GetSingle(shiftTypeId).LocationTypeId ?? 0;
            }
            catch (System.Data.Entity.Core.ObjectNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the location type name, or an empty string when that location is not found. A
        /// null shiftType or LocationTypeId throws before the lookup, and that exception is not
        /// caught here.
        /// </summary>
        private string GetLocationName(Calmeria.Cargo.Staffing.ShiftType.ShiftTypeCargo shiftType, ITransactionHelper t)
        {
            using var context = new LocationTypeDataAccess(t);
            try
            {
                return context.GetSingle(shiftType.LocationTypeId.Value).LocationTypeName;
            }
            catch (System.Data.Entity.Core.ObjectNotFoundException)
            {
                return String.Empty;
            }
        }
    }
}
