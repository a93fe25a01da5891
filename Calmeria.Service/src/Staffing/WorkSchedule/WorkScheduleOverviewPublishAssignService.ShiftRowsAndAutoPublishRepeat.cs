/*
 * Helpers for publishing work-schedule shifts: they find the rows a published shift belongs to,
 * trim rows down to published shifts, and find or create position and unassigned rows holding a
 * shift on one date. SaveAndNotifyPublishedShifts drives the main flow. For each shift it reads
 * the current row, saves a draft copy of that row through ListUnassignedShiftsToPublishAndNotify,
 * and builds published-shift records. It then hands those records to
 * AddPublishedShiftsWithDependencies, which loads week schemes and placements, registers missing
 * department managers and sends notifications. Every data access goes through the passed
 * ITransactionHelper, so all writes share the caller's transaction. Validation helpers reject
 * input by throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Notification;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {
        /// <summary>
        /// Returns the first overview row with an employee row id and the first with a position row
        /// id, both read from rows matching only this published shift id. Either can be null, and
        /// one row may fill both slots.
        /// </summary>
        private (WorkScheduleRow employeesRow, WorkScheduleRow positionsRow) GetRowsAffectedByPublishedShiftIdWithValidation(
            long publishedShiftId, ITransactionHelper t)
        {
            var allPublishedShiftIds = new List<long> { publishedShiftId };
            var rows = ListWorkScheduleOverview(t, wrapped: false, new WorkScheduleFilters(), allPublishedShiftIds);
            // With no matching rows it throws once the current UTC time is past a fixed moment;
            // before that it returns a pair of nulls.
            if (rows.Count < 1)
            {
                if (DateTime.UtcNow > new DateTime(2020, 03, 01))
                {
                    throw new Exception($"Could not locate published shifts rows from shiftID {publishedShiftId}");
                }

                return (null, null);
            }

            var employeesRow = rows.FirstOrDefault(row => row.RowId != null);
            var positionsRow = rows.FirstOrDefault(row => row.RowPositionId != null);

            return (employeesRow, positionsRow);
        }

        /// <summary>
        /// Mutates the row in place. Days without a ShiftId are kept untouched. Other days keep
        /// only shifts that are already published or carry this published shift id, and a day left
        /// with no shifts is dropped. Example: publishedShiftId 7 with shifts [published A,
        /// unpublished B with PublishedShiftId 7, unpublished C with PublishedShiftId 9] keeps A
        /// and B.
        /// </summary>
        private static void FilterRowDaysToPublishedShift(WorkScheduleRow row, long publishedShiftId)
        {
            // Remove shifts that were not published, inorder to ensure they are saved as drafts.
            var days = new List<WorkScheduleDay>();
            foreach (var day in row.Days)
            {
                if (day.ShiftId.HasValue == false)
                {
                    days.Add(day);
                    continue;
                }

                // Replaces the day's shift list rather than removing items from it, so the
                // predicate sees the original list.
                day.Shifts = day.Shifts.Where(shift => shift.IsPublished || shift.PublishedShiftId == publishedShiftId).ToList();
                if (day.Shifts.Count > 0)
                {
                    days.Add(day);
                }
            }

            row.Days = days;
        }

        /// <summary>
        /// Queries unassigned rows for this row id on this single date and returns the first row
        /// whose days contain a shift with the same ShiftId, or null. Nothing is saved.
        /// </summary>
        private WorkScheduleRow GetExistingUnassignedRowWithShift(long unassignedRowId, WorkScheduleShift shift, DateTime date, ITransactionHelper t)
        {
            var unassignedFilters = new WorkScheduleFilters
            {
                RowAssignedStatus = RowAssignedStatus.UnAssigned,
                FromDate = date,
                ToDate = date,
                RowIntIds = (new List<int> { (int)unassignedRowId }),
            };

            var existingRow = GetWorkScheduleOverview(ignoreDeadline: true, hydrateOccupancy: false, unassignedFilters, t)
                .FirstOrDefault(row => row.Days.Any(day =>
                day.Shifts.Any(singleShift => singleShift.ShiftId == shift.ShiftId)));

            return existingRow;
        }

        /// <summary>
        /// Builds and saves a row with no position or employee, holding one day with the given
        /// shift. The location is set only when one is supplied.
        /// </summary>
        private WorkScheduleRow SaveNewUnassignedRowWithShift(WorkScheduleShift shift, DateTime date, int? locationId, ITransactionHelper t)
        {
            var newUnassignedRow = new WorkScheduleRow
            {
                Days = new List<WorkScheduleDay>()
            };

            newUnassignedRow.Days.Add(GetNewWorkScheduleDayForShift(shift, date));

            if (locationId != null)
            {
                newUnassignedRow.UnassignedRowLocationId = locationId;
            }

            SaveScheduleRow(newUnassignedRow, t);

            return newUnassignedRow;
        }

        /// <summary>
        /// Looks for a published row of this position on this date that already holds a shift with
        /// the same ShiftId. A found row is returned unchanged and is not saved again. Otherwise a
        /// new position row is created with the optional scheme override and a single day for the
        /// shift, then saved.
        /// </summary>
        private WorkScheduleRow SaveAndGetExistingOrNewRowForPositionWithShiftOnDate(long positionId, WorkScheduleShift shift, DateTime date, int? schemeOverride, ITransactionHelper t)
        {
            var existingFilters = new WorkScheduleFilters
            {
                RowAssignedStatus = RowAssignedStatus.Published,
                FromDate = date,
                ToDate = date,
                RowPositionIntIds = new List<int> { (int)positionId }
            };

            var existingRow = (GetWorkScheduleOverview(ignoreDeadline: true, hydrateOccupancy: false, existingFilters, t)).FirstOrDefault(
                row => row.Days.Any(day =>
                day.Shifts.Any(singleShift => singleShift.ShiftId == shift.ShiftId)));

            var newRow = existingRow ??
                new WorkScheduleRow
                {
                    PositionId = positionId,
                    Days = new List<WorkScheduleDay>()
                };

            if (existingRow is null) // If we have an existing row we don't want to update anything about the it.
            {
                if (schemeOverride != null)
                {
                    newRow.PositionEmployeeStaffingSchemeOverride = ((int)schemeOverride);
                }
                newRow.Days.Add(GetNewWorkScheduleDayForShift(shift, date));

                SaveScheduleRow(newRow, t);
            }

            return newRow;
        }

        /// <summary>
        /// Gets or creates the position row for the shift, then applies two confirmation gates
        /// before returning it. Each gate throws its confirmation unless its condition is fine or
        /// the transaction reports Confirmed true with CbResult false.
        /// </summary>
        private WorkScheduleRow SaveAndGetRowForPositionWithShiftOnDateWhenSomeDataIsMissing(long positionId, WorkScheduleShift shift, DateTime date, ITransactionHelper t,
                                                                            WorkScheduleFilters filters, WorkScheduleRow positionsRow)
        {
            var unpublishedRow = SaveAndGetExistingOrNewRowForPositionWithShiftOnDate(positionId, shift, date, null, t);

            // Employments of this position from the date onward. Only the count is used below; an
            // empty list triggers the first gate.
            var employmentIds = ListEmployments(t, wrapped: false, new EmploymentFilters { FromDate = date, PositionIntIds = new List<int> { (int)positionId } }, new List<int> { (int)positionId })
                                .Select(e => new WorkScheduleEmployee { Id = e.EmploymentId, RowId = (long)e.EmploymentId })
                                .ToList();

            // The confirmation object is built every time, but it is thrown only when the check
            // below fails. positionsRow must be non-null because its PositionName is read here.
            var employmentIdsConfirmation = Confirmations.UnpublishedConfirmation(t, WorkScheduleConfirmation.TypeConfirmation.PublishShift,
                $"Der mangler kontrakter med placeringen {positionsRow.PositionName}, men denne tildeling kan stadig publiceres, er du sikker?", 409);
            var employmentIdsConfirmedAgainstChoseDecision = t.Confirmed == true && t.CbResult == false;
            if (employmentIds.Count == 0 && employmentIdsConfirmedAgainstChoseDecision == false)
            {
                throw employmentIdsConfirmation;
            }

            // Expects at most one day containing the shift and at most one matching shift within
            // that day, because SingleOrDefault and Single throw otherwise. A null result skips
            // the type gate.
            var unpublishedShift = unpublishedRow.Days?.SingleOrDefault(day => day.Shifts.Any(sh => sh.ShiftId == shift.ShiftId))?.Shifts.Single(sh => sh.ShiftId == shift.ShiftId);

            if (unpublishedShift != null)
            {
                var hasNoTypeConfirmation = Confirmations.UnpublishedConfirmation(t, WorkScheduleConfirmation.TypeConfirmation.PublishShift,
                    $"Der mangler en rette type for den valgte placering, men denne tildeling kan stadig publiceres, er du sikker?", 400);
                var hasNoTypeConfirmedAgainstChoseDecision = t.Confirmed == true && t.CbResult == false;
                // Second gate: a shift without a Type needs the same confirmed-with-CbResult-false
                // state to pass.
                if (unpublishedShift.Type == null && hasNoTypeConfirmedAgainstChoseDecision == false)
                {
                    throw hasNoTypeConfirmation;
                }
            }


            return unpublishedRow;
        }

        /// <summary>
        /// Edits the matching shift inside positionsRow in place. It appends the row's tags to the
        /// shift's tags. When the shift has no Start, it also takes start, end and breaks from the
        /// position's first placement.
        /// </summary>
        private static void UpdateShiftOnRow(WorkScheduleShift shift, WorkScheduleRow positionsRow)
        {
            var positionPlacement = ListPositionPlacements(enabled: null, new List<int> { positionsRow.PositionId.ToInt() }).FirstOrDefault();

            var shiftToAlter = positionsRow.Days.FirstOrDefault(day => day.Shifts.Any(s => s.ShiftId == shift.ShiftId))
                                                .Shifts.Single(sh => sh.ShiftId == shift.ShiftId);

            // Creates the tag list first, so AddRange has a list to append to.
            shiftToAlter.Tags ??= new List<WorkScheduleShiftTag>();
            shiftToAlter.Tags.AddRange(positionsRow.Tags);

            if (shiftToAlter.Start is null && positionPlacement is not null)
            {
                shiftToAlter.Start = positionPlacement.Start;
                shiftToAlter.End = positionPlacement.End;
                // Breaks are replaced only when the placement has any, so an empty placement break
                // list leaves the shift's breaks alone.
                if (positionPlacement.Breaks.Any())
                {
                    shiftToAlter.Breaks = positionPlacement.Breaks;
                }
            }
        }

        /// <summary>
        /// Builds an unsaved position row holding one day for the shift; positionId may be null.
        /// </summary>
        private WorkScheduleRow GetNewRowForPositionWithShiftOnDate(long? positionId, WorkScheduleShift shift, DateTime date)
        {
            return new WorkScheduleRow
            {
                PositionId = positionId,
                Days = new List<WorkScheduleDay>() { GetNewWorkScheduleDayForShift(shift, date) }
            };
        }

        private WorkScheduleDay GetNewWorkScheduleDayForShift(WorkScheduleShift shift, DateTime date)
        {
            return new WorkScheduleDay
            {
                Date = date,
                Shifts = new List<WorkScheduleShift>() { shift }
            };
        }

        /// <summary>
        /// Pairs a shift with the schedule date it is published on; it is the input unit for the
        /// publish-and-notify flow.
        /// </summary>
        internal sealed class ShiftWithDate
        {
            public WorkScheduleShift Shift { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// Shift types are keyed by id for lookup in the draft step. ToDictionary throws if two
        /// types share an id.
        /// </summary>
        private void SaveAndNotifyPublishedShifts(List<ShiftWithDate> shiftsWithDates, ITransactionHelper t)
        {
            var shiftTypeMap =
                ListShiftTypes().ToDictionary(keySelector: st => st.ShiftTypeId, elementSelector: st => st);

            var publishedShiftsForNotification = ListUnassignedShiftsToPublishAndNotify(shiftsWithDates, t, shiftTypeMap);

            var publishedShifts = new List<WorkScheduleOverviewPublishedShift>();
            foreach (var singlePublishedShiftForNotification in publishedShiftsForNotification)
            {
                // A shift without a type yields a null ShiftType on the published record.
                var shiftType = singlePublishedShiftForNotification.Shift.Type?.ShiftType;

                // Department, employee and position values come from the row as read inside this
                // transaction, not from the incoming shift. A null breaks-included flag on the row
                // is treated as false.
                var newPublishedShift = new WorkScheduleOverviewPublishedShift
                {
                    DepartmentName = singlePublishedShiftForNotification.CurrentEmployeeRow.DepartmentName,
                    EmployeeName = singlePublishedShiftForNotification.CurrentEmployeeRow.EmployeeName, // For notification we want name from UI to be stored
                    PositionName = singlePublishedShiftForNotification.CurrentPositionName,
                    EmployeeId = singlePublishedShiftForNotification.CurrentEmployeeRow.EmployeeId,
                    PositionId = singlePublishedShiftForNotification.CurrentEmployeeRow.PositionId,
                    NormIncludedBreaks =
                        singlePublishedShiftForNotification.CurrentEmployeeRow.EmployeeStaffingSchemeIncludingBreaks ?? false ? WorkScheduleShiftBreak.IsIncluded.True : WorkScheduleShiftBreak.IsIncluded.False,
                    ShiftId = singlePublishedShiftForNotification.Shift.ShiftId,
                    ShiftComment = singlePublishedShiftForNotification.Shift.Comment,
                    ShiftType = shiftType,
                    ShiftDate = singlePublishedShiftForNotification.Date,
                    ShiftStart = singlePublishedShiftForNotification.Shift.Start,
                    ShiftEnd = singlePublishedShiftForNotification.Shift.End,
                    ShiftBreaks = singlePublishedShiftForNotification.Shift.Breaks,
                };

                publishedShifts.Add(newPublishedShift);
            }

            // Runs only after every draft row has been saved by the call above.
            AddPublishedShiftsWithDependencies(publishedShifts, t);
        }

        /// <summary>
        /// Gather list of published shifts and create new draft rows for those shifts.
        /// </summary>
        private List<PublishedShiftForNotification> ListUnassignedShiftsToPublishAndNotify(List<ShiftWithDate> shiftsWithDates, ITransactionHelper t,
                                                            Dictionary<int, ShiftTypeCargo> shiftTypeMap)
        {
            var publishedShiftsForNotification = new List<PublishedShiftForNotification>();
            // For each shift, the matching row is read for that date, its notification entry is
            // recorded, and a draft copy of the row is saved.
            foreach (var shiftWithDate in shiftsWithDates)
            {
                var singleDateTimeForFilter = new WorkScheduleFilters()
                {
                    FromDate = shiftWithDate.Date,
                    ToDate = shiftWithDate.Date,
                    RowIntIds = new List<int> { ((int)shiftWithDate.Shift.RowId) },
                    PublishedShiftConfirmations = false
                };

                // Single requires exactly one row for this row id and date; zero or several rows
                // throw.
                var currentEmployeeRow = GetWorkScheduleOverview(ignoreDeadline: false, hydrateOccupancy: false, singleDateTimeForFilter, t).Single();

                // Uses the row's position name when present, otherwise looks up the position by
                // id, otherwise null.
                var currentPositionName = currentEmployeeRow.PositionName ?? (currentEmployeeRow.PositionId is not null ?
                                                                            GetPosition(currentEmployeeRow.PositionId.ToInt(), null).Name : null);

                publishedShiftsForNotification.Add(new PublishedShiftForNotification
                {
                    Shift = shiftWithDate.Shift,
                    Date = shiftWithDate.Date,
                    CurrentEmployeeRow = currentEmployeeRow,
                    CurrentPositionName = currentPositionName
                });

                // Create a freshly new assigned row with all the same data but without publish confirmation flag and not the shift inside the row
                var newAssignedRow = GetWorkScheduleOverview(ignoreDeadline: false, hydrateOccupancy: false, singleDateTimeForFilter, t).Single();

                // Clearing RowId means SaveScheduleRow receives the row without its existing id.
                newAssignedRow.RowId = null!;


                // Clearing ShiftId and PublishedShiftId detaches the draft copy from the published
                // shift. The PublishedShiftForNotification added above keeps the published values.
                var draftShift = newAssignedRow.Days.SelectMany(day => day.Shifts)
                                                    .FirstOrDefault(s => s.ShiftId == shiftWithDate.Shift.ShiftId);
                // When no shift on the row has this ShiftId, only the row id is cleared before
                // saving.
                if (draftShift != null)
                {
                    // We used to create a new shift when the user clicks publish. This causes the clone to have the published shift comment as well.
                    // Therefor we must remove it before creating a new draft.
                    // This clears the comment only for rows with an employee, so the fresh draft
                    // does not inherit the published comment.
                    if (currentEmployeeRow.EmployeeId != null)
                    {
                        draftShift.Comment = null;
                    }

                    draftShift.ShiftId = null!;
                    draftShift.PublishedShiftId = null;
                }

                // For a typed shift, the draft's shift of that type takes its name, activity and
                // description from the shift type. Its derived time and pay fields are cleared.
                var shiftType = shiftWithDate.Shift.Type?.ShiftType;
                if (shiftType.HasValue)
                {
                    // The indexer throws when the shift's type id is missing from the map.
                    var shiftTypeCargo = shiftTypeMap[shiftType.Value];
                    // Expects exactly one shift on this row with the same shift type, otherwise
                    // Single throws.
                    var thisShift = newAssignedRow.Days.SelectMany(day => day.Shifts)
                                                                    .Where(s => s.RowId == shiftWithDate.Shift.RowId)
                                                                    .Single(s => s.Type?.ShiftType.ToNullableInt() == shiftType.Value.ToInt());
                    thisShift.Activity = shiftTypeCargo.Activity;
                    thisShift.Description = shiftTypeCargo.Description;
                    thisShift.Name = shiftTypeCargo.Name;
                    thisShift.Days = null;
                    thisShift.Show24Hours = null;
                    thisShift.CrossesMidnight = null;
                    thisShift.DurationPaid = null;
                    thisShift.TimePaid = null;
                    thisShift.ProductionTime = null;
                }

                SaveScheduleRow(newAssignedRow, t);
            }

            return publishedShiftsForNotification;
        }

        /// <summary>
        /// Gathers week schemes, position placements and missing department managers for the
        /// published shifts. It then runs the unpublished-shift check, adds the managers and sends
        /// notifications, in that order.
        /// </summary>
        private void AddPublishedShiftsWithDependencies(List<WorkScheduleOverviewPublishedShift> shifts, ITransactionHelper t)
        {
            var positionIntIds = new List<int>();
            var existingPositionPlacements = new List<PositionPlacement>();
            var weekSchemeMap = new Dictionary<long, WeekScheme>();
            var departmentManagers = new List<DepartmentManagerCargo>();

            foreach (var publishedShift in shifts)
            {
                // A positive week-schema override wins. Otherwise the employee staffing scheme is
                // used, and a null id skips the scheme lookup.
                var overridenWeekScheme = publishedShift.EmployeeWeekSchemaOverride is not null and > 0;
                int? weekSchemaId = overridenWeekScheme ? publishedShift.EmployeeWeekSchemaOverride : publishedShift.EmployeeStaffingScheme;

                var hasWeekSchemaId = weekSchemaId is not null;

                if (hasWeekSchemaId)
                {
                    var weekSchemaIdAsLong = weekSchemaId.ToLong();
                    // Each week scheme id is loaded at most once and cached in the map. Ids that
                    // load as null are not cached, so they are queried again for later shifts.
                    if (!weekSchemeMap.ContainsKey(weekSchemaIdAsLong))
                    {
                        var weekScheme = new WeekSchemeDataProvider().UseTransaction(t).Get(weekSchemaIdAsLong).BreakOnNull();
                        if (weekScheme is not null)
                        {
                            weekSchemeMap.Add(weekSchemaIdAsLong, WeekSchemeMapper.MapToCargo(weekScheme));
                        }
                    }
                }

                // Only positive position ids collect placements and manager checks. positionIntIds
                // can hold the same id more than once.
                if (publishedShift.PositionId is not null and > 0)
                {
                    var positionId = (long)publishedShift.PositionId;

                    var positionPlacement = ListPositionPlacements(id: positionId, enabled: null, locationId: null).BreakOnNull();
                    if (positionPlacement is not null)
                    {
                        existingPositionPlacements.Add(positionPlacement);
                    }

                    var positionHasManagerr = new DepartmentManagerDataProvider().UseTransaction(t).List(new DepartmentManagerFilters
                    {
                        PositionIds = new List<long> { positionId },
                    }).Any();

                    // A placeholder manager entry is queued only when the position has no stored
                    // manager and is not already queued. This keeps one entry per position.
                    if (positionHasManagerr == false && departmentManagers.Any(dm => dm.PositionId == positionId) == false)
                    {
                        departmentManagers.Add(new DepartmentManagerCargo
                        {
                            PositionId = positionId,
                        });
                    }

                    positionIntIds.Add(positionId.ToInt());
                }
            }

            StaffedPositionChecker.CheckUnpublishedShiftsInternal(t, positionIntIds);

            foreach (var departmentManager in departmentManagers)
            {
                DepartmentManagerAdd(departmentManager, t);
            }

            PublishedShiftsNotify(shifts, existingPositionPlacements, weekSchemeMap, t);
        }

        /// <summary>
        /// Throws when options are missing or when no date range lists any department. Department
        /// ids are pooled across all ranges, so one range with a department is enough.
        /// </summary>
        private static void ValidatePublishOptions(PublishShiftOptions publishOptions)
        {
            if (publishOptions == null)
            {
                throw new InvalidOperationException("Der mangler publiceringsindstillinger, kontakt din udvikler.");
            }

            var departments = new List<int>();
            foreach(var option in publishOptions.PublishDateRanges)
            {
                departments.AddRange(option.DepartmentIds);
            }

            if (departments.Any() == false)
            {
                throw new InvalidOperationException("Der skal vælges mindst en afdeling.");
            }
        }

        /// <summary>
        /// Loads department-type locations for the given ids and throws an error that lists every
        /// requested id not returned. ToDictionary throws if two returned locations share an id.
        /// </summary>
        private void ValidatePublishOptionsDepartments(List<int> departmentIds, ITransactionHelper t)
        {
            var location = ListLocations(t, false, (int)LocationFilterOptions.LocationType, (int)LocationType.Department, departmentIds, onlyDepartmentIds: true);
            var locationNameAndIds = location.ToDictionary(loc => (int)loc.Id, loc => loc.LocationName);

            var notValidDepartmentIds = departmentIds.Where(dId => locationNameAndIds.Keys.Contains(dId) == false);
            if (notValidDepartmentIds.Any())
            {
                throw new InvalidOperationException($"Følgende institution er ikke en gyldig institution. Id: {string.Join(", ", notValidDepartmentIds)}");
            }
        }
    }
}
