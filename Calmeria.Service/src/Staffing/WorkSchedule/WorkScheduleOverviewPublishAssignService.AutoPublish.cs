/*
 * Publishes unassigned work schedule shifts automatically and holds helpers for the publish and
 * request flow. AutoPublishUnassignedShifts drives the path. It validates every shift and loads
 * each shift type once. ListUnassignedShiftsToPublishAndNotify then builds, per shift, a published
 * shift with skills, departments, replacements and notification targets.
 * AddPublishedShiftsWithDependencies stores those rows, employees are notified, and one bulk batch
 * of audit entries is saved. Every database call receives the same ITransactionHelper passed in by
 * the caller. The other helpers check options, department access and assignment status, filter
 * pending shifts and record shift requests for one position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Staffing.WorkSchedule.Notification;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using ValidationException = SupportLibrary.Exceptions.ValidationException;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {
        /// <summary>
        /// Builds, stores, notifies and audits every shift in the list as one batch. It returns
        /// nothing and relies on the caller's transaction for all writes.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void AutoPublishUnassignedShifts(
            List<ShiftWithDate> shiftsWithDates,
            ITransactionHelper t
        )
        {
            // Validation runs over the whole list before any query or insert, so an exception from
            // any one shift surfaces before a row is written.
            shiftsWithDates.ForEach(shift => shift.Shift.ValidateShiftCanBePublished());

            // Batch fetch all unique shift types to avoid N+1 queries
            var shiftTypeIds = shiftsWithDates
                .Select(x => x.Shift.ShiftTypeId)
                .Distinct()
                .ToList();
            // This one map serves both the build step and the audit step.
            // ListUnassignedShiftsToPublishAndNotify indexes it directly, so a shift type id
            // absent from the result throws KeyNotFoundException there, before
            // AddPublishedShiftsWithDependencies runs.
            var shiftTypesById = _shiftTypesService.ListShiftTypesByIds(shiftTypeIds, t)
                .ToDictionary(x => x.Id, x => x);

            var unassignedShiftsToPublishAndNotify =
                ListUnassignedShiftsToPublishAndNotify(shiftsWithDates, t, shiftTypesById);

            // Published shifts are stored before notifications and audit entries are made. The
            // audit data below reads publishedShift.Id, which is taken after this call.
            AddPublishedShiftsWithDependencies(unassignedShiftsToPublishAndNotify
                .Select(wrapper => wrapper.PublishedShift).ToList(), t);
            _shiftNotificationService.NotifyEmployeesOfPublishedShifts(unassignedShiftsToPublishAndNotify, t);

            // Create audit logs for each published shift
            var auditLogs = new List<Calmeria.Cargo.AuditLog.AuditLogCargo>();
            foreach (var wrapper in unassignedShiftsToPublishAndNotify)
            {
                var publishedShift = wrapper.PublishedShift;

                // Find the shift and date for this published shift using ReplacementShiftId
                var shiftWithDate =
                    shiftsWithDates.Find(s => s.Shift.Id == publishedShift.ReplacementShiftId);
                // Relies on each published shift's ReplacementShiftId matching the Id of one input
                // shift; Find returns the first such match.
                var shiftDate = shiftWithDate.Date;

                // Get shift type name if available
                var shiftType = shiftTypesById.ContainsKey(shiftWithDate.Shift.ShiftTypeId)
                    ? shiftTypesById[shiftWithDate.Shift.ShiftTypeId]
                    : null;
                // When the type is not in the map, its id is used as the name, so shift type 7 is
                // logged as "7".
                var shiftTypeName = shiftType?.Name ?? shiftWithDate.Shift.ShiftTypeId.ToString();

                // Location lookup takes the possibly null shift type and runs once per published
                // shift.
                var locationName = GetLocationName(shiftType, t);

                // One audit payload is built per shift and shared by all its entries. The fixed
                // false and "EveryoneMatching" values describe this automatic publish, which sets
                // IsPublishedToAll.
                var auditData = BuildPublishAuditData(
                    workScheduleShiftId: shiftWithDate.Shift.Id,
                    publishedShiftId: publishedShift.Id,
                    shiftDate: shiftDate,
                    shiftTypeId: shiftWithDate.Shift.ShiftTypeId,
                    shiftTypeName: shiftTypeName,
                    hasCustomNotificationContent: false,
                    publishRecipientMode: "EveryoneMatching",
                    locationName: locationName);

                // Create individual audit log for each position that received notifications
                if (wrapper.PublishedToRecipients?.Count > 0)
                {
                    foreach (var recipient in wrapper.PublishedToRecipients)
                    {
                        // A recipient whose EmployeeId is 0 or less is logged by position only,
                        // with a null employee.
                        var identity = Cargo.AuditLog.AuditIdentity.FromPosition(
                            recipient.PositionId,
                            recipient.EmployeeId > 0 ? recipient.EmployeeId : null);
                        auditLogs.Add(AuditLogService.CreateAuditLogEntry(
                            identity,
                            AuditEventType.WorkScheduleOverviewShiftPublished,
                            auditData,
                            shiftDate));
                    }
                }
                else
                {
                    // Fallback if no recipients
                    var identity = Cargo.AuditLog.AuditIdentity.InternalSystemIdentity(Cargo.AuditLog.InternalSystemEnum.WinTidScheduler);
                    // With no recipients the entry is attributed to the scheduler system identity,
                    // so each published shift yields at least one entry. For example, two shifts
                    // with three and zero recipients give four entries.
                    auditLogs.Add(AuditLogService.CreateAuditLogEntry(
                        identity,
                        AuditEventType.WorkScheduleOverviewShiftPublished,
                        auditData,
                        shiftDate));
                }
            }
            // All audit entries are saved in one call, and the call is skipped when the list is
            // empty.
            if (auditLogs.Count > 0)
            {
                _auditLogService.SaveNewLogEntriesInList(auditLogs, t);
            }
        }

        /// <summary>
        /// Prepares a list of shifts with their replacements and recipients
        /// </summary>
        /// <param name="shiftsWithDates">List of shifts with their respective dates</param>
        /// <param name="t"></param>
        /// <param name="shiftTypeMap">Batch-fetched shift types keyed by ID</param>
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private List<PublishedShiftForNotification> ListUnassignedShiftsToPublishAndNotify(List<ShiftWithDate> shiftsWithDates,
            ITransactionHelper t,
            Dictionary<int, Calmeria.Cargo.Staffing.ShiftType.ShiftTypeCargo> shiftTypeMap)
        {
            // Each shift runs its own replacement and notification queries inside this projection.
            // The result keeps the input order because ToList forces every query before returning.
            return shiftsWithDates.Select(shiftWithDate =>
            {
                // Find skills from the existing shift type
                var shiftSkillIds = shiftTypeMap[shiftWithDate.Shift.ShiftTypeId].Skills?.Select(x => x.SkillId)
                    .ToList();
                // The same department list is written on the shift, passed to the publish options
                // and used as the notification filter.
                var shiftDepartments = shiftTypeMap[shiftWithDate.Shift.ShiftTypeId].DepartmentsToPublishTo;

                // Map including skills and departments from the existing shift type
                var publishedShiftCreate =
                    WorkScheduleOverviewPublishedShift.FromUnassignedShift(shiftWithDate.Shift, shiftWithDate.Date);
                // Skills stays null when the shift type has no Skills list, and
                // AddPublishedShiftsWithDependencies then adds no skill rows for it.
                publishedShiftCreate.Skills = shiftSkillIds;
                publishedShiftCreate.Departments = shiftDepartments;

                // Base the find replacements options on publish options since the API does this last step as well
                var publishOptions = new PublishShiftOptions(shiftWithDate.Shift.Id, shiftDepartments,
                    shiftSkillIds,
                    null)
                {
                    EmployeeListingStatuses = publishedShiftCreate.EmployeeListingStatuses,
                    AmlViolationsOptions = new AmlOverviewViolationOptions()
                    {
                        StartDate = shiftWithDate.Date,
                        EndDate = shiftWithDate.Date,
                        // Add one week because AML is calculated that way, might need to change this if publishing is complicated further
                        NrOfWeeksForBuffer = 1
                    }
                };

                // Replacements must be found first, because their position ids become
                // SelectedPositionIds and narrow who is notified. With no replacements that filter
                // is an empty list, not null.
                var replacements = ListValidReplacements(shiftWithDate.Date, publishOptions, t);
                var notifyingEmployees = _shiftNotificationService.ListEmployeesToNotifyOfPublishedShift(
                    new NotificationListingOptions()
                    {
                        ShiftId = shiftWithDate.Shift.Id,
                        Filters = new NotificationFilters()
                        {
                            Date = shiftWithDate.Date,
                            DepartmentIds = shiftDepartments,
                            Skills = shiftSkillIds,
                            SelectedPositionIds = replacements.Select(rep => rep.PositionId).ToList()
                        }
                    }, t);
                // This flag is set only after the publish options have copied
                // EmployeeListingStatuses, so it plays no part in finding replacements or
                // recipients.
                publishedShiftCreate.IsPublishedToAll = true;
                return new PublishedShiftForNotification(publishedShiftCreate, notifyingEmployees, replacements);
            }).ToList();
        }

        /// <summary>
        /// Adds published shifts with their dependencies,
        /// published shift skills, departments and employee list statuses
        /// and register them
        /// </summary>
        /// <param name="shifts">List of shifts to add</param>
        /// <param name="t"></param>
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void AddPublishedShiftsWithDependencies(List<WorkScheduleOverviewPublishedShift> shifts, ITransactionHelper t)
        {
            // Shifts are stored first; each child row below is built from publishedShift.Id as it
            // stands after this call.
            _workScheduleOverviewSqlDb.AddPublishedShifts(shifts, t);

            // Departments, EmployeeListingStatuses and Recipients must be non-null,
            // because each is read without a null check.
            var departments = shifts.Where(x => x.Departments.Count > 0).SelectMany(
                publishedShift =>
                    publishedShift.Departments.Select(departmentId =>
                        new PublishedShiftDepartment(departmentId, publishedShift.Id))
            ).ToList();
            // Each child batch is written only when it is non-empty, so shifts with no
            // departments, skills or statuses cause no database call.
            if (departments.Count > 0)
            {
                _workScheduleOverviewSqlDb.AddPublishedShiftDepartments(departments, t);
            }

            // Skills is the only child list read through a null check here.
            var skills = shifts.Where(x => x.Skills?.Count > 0).SelectMany(
                publishedShift =>
                    publishedShift.Skills.Select(skillId =>
                        new PublishedShiftSkill(skillId, publishedShift.Id))).ToList();
            if (skills.Count > 0)
            {
                _workScheduleOverviewSqlDb.AddPublishedShiftSkills(skills, t);
            }

            var listingStatuses = shifts.Where(x => x.EmployeeListingStatuses.Count > 0).SelectMany(
                publishedShift =>
                    publishedShift.EmployeeListingStatuses.Select(status =>
                        new PublishedShiftEmployeeListingStatus(status, publishedShift.Id))).ToList();
            if (listingStatuses.Count > 0)
            {
                _workScheduleOverviewSqlDb.AddPublishedShiftEmployeeListingStatuses(listingStatuses, t);
            }

            // Recipients are not filtered by count; a shift with an empty list adds nothing. Each
            // row gets its CreatedDate from TimeProvider when the projection runs.
            var recipients = shifts
                .SelectMany(publishedShift => publishedShift.Recipients.Select(notif =>
                    new WorkScheduleOverviewPublishedShiftRecipient(publishedShift.Id, notif.PositionId,
                        notif.IsNotified, notif.HasRequested) {CreatedDate = TimeProvider.CurrentTime.Now()})).ToList();

            if (recipients.Any())
            {
                _workScheduleOverviewSqlDb.AddPublishedShiftRecipients(recipients, t);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void ValidatePublishShiftOptions(PublishShiftOptions publishOptions)
        {
            // Throws InvalidOperationException when the options object is null, and also when its
            // AML options are null, because those decide which positions are dropped for
            // violations.
            if (publishOptions == null)
                throw new InvalidOperationException("Publishing shift options invalid");

            if (publishOptions.AmlViolationsOptions == null)
                throw new InvalidOperationException(
                    "Aml options are required to find out which position would have violations and need to be removed");
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void ValidateUserHasAccessToDepartments(
            List<int> departmentIds,
            ITransactionHelper t
        )
        {
            // An empty list passes at once, without loading the user's assignments.
            if (departmentIds.Count == 0)
            {
                return;
            }

            // Access comes from the current audit identity's calculated assignments, looked up by
            // identity.BrukerId.
            var identity = AuditLogService.GetIdentity();
            var assignedPositionIdToMiniCargoMap =
                _assignmentsService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(identity.BrukerId,
                    false, t, AssignmentQueryType.CalculatedAssignments);

            // The set holds every department of any position assigned to the user.
            var assignedDepartments =
                new HashSet<int>(
                    assignedPositionIdToMiniCargoMap.Values.Select(x => x.Department).Distinct());

            // Every requested department must be in that set. With requested [10, 20] and assigned
            // {10}, department 20 fails and the whole publish is rejected.
            if (departmentIds.Exists(deptId => !assignedDepartments.Contains(deptId)))
            {
                throw new ValidationException(
                    "User tried to publish to a department they dont have access to")
                {
                    ResourceName = "ValidationFailure"
                };
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void ThrowIfAnyShiftIsAlreadyAssigned(List<WorkScheduleOverviewPublishedShift> publishedShifts)
        {
            // One shift with status Assigned rejects the whole list, so a request never covers a
            // mix of open and assigned shifts.
            if (publishedShifts.Exists(publishedShift =>
                    publishedShift.Status == WorkScheduleOverviewPublishedShiftStatus.Assigned))
            {
                throw new ValidationException("Can't request already assigned shifts.")
                {
                    ResourceName = "WinTid_ShiftPlan_ShiftAlreadyAssigned"
                };
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static List<WorkScheduleOverviewPublishedShift> ListPendingShiftsForPosition(
            List<WorkScheduleOverviewPublishedShift> publishedShifts, long positionId)
        {
            // The result keeps the shifts for which IsPendingFor(positionId) is true, in their
            // input order.
            return publishedShifts.Where(publishedShift => publishedShift.IsPendingFor(positionId))
                .ToList();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void RegisterShiftRequests(PublishedShiftRequestList shiftRequestList,
            long positionId,
            List<WorkScheduleOverviewPublishedShift> publishedShiftsWithoutRequest,
            ITransactionHelper t)
        {
            // GetRequestsToCreate splits the work into two lists. The second holds rows updated in
            // place here; the first holds rows inserted as new recipients.
            var (recipientsToRequest, recipientsToAddData) =
                GetRequestsToCreate(shiftRequestList, positionId, publishedShiftsWithoutRequest);

            if (recipientsToAddData.Any())
            {
                // HasRequested is set before writing, so the updated rows are stored as requested.
                recipientsToAddData.ForEach(rec => rec.HasRequested = true);
                _workScheduleOverviewSqlDb.UpdatePublishedShiftRecipients(recipientsToAddData, t);
            }

            if (recipientsToRequest.Any())
            {
                // New recipient rows are also marked as requested before insert. Either list may
                // be empty, and then its write is skipped.
                recipientsToRequest.ForEach(rec => rec.HasRequested = true);
                _workScheduleOverviewSqlDb.AddPublishedShiftRecipients(recipientsToRequest, t);
            }
        }
    }
}
