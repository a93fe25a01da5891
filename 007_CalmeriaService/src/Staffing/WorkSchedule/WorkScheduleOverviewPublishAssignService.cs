using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Enhet;
using Calmeria.Service.Notification;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
    {
        private readonly AuditLogService _auditLogService = new AuditLogService();
        private readonly EmployeeService _employeeService = new EmployeeService();
        private readonly LocationService _locationService = new LocationService();
        private readonly UtlaanService _employeeLoanService = new UtlaanService();
        /// <summary>
        /// The cache is per instance, keyed by a long id, and a null value can be stored for an id.
        /// </summary>
        private readonly Dictionary<long, int?> _positionEmployeeIdCache = new Dictionary<long, int?>();

        private readonly WorkScheduleOverviewService _workScheduleOverviewService;
        private readonly ShiftReplacementService _shiftReplacementService;
        protected readonly ShiftNotificationService _shiftNotificationService;

        public WorkScheduleOverviewPublishAssignService(Action<WorkScheduleOverviewRowsChangeResult> changeListenerInput, PushNotificationManager pushNotificationManager, ITaskHandler taskHandler = null) : base(changeListenerInput)
        {
            _workScheduleOverviewService = new WorkScheduleOverviewService(changeListenerInput, pushNotificationManager);
            _shiftNotificationService = new ShiftNotificationService(pushNotificationManager);
            _shiftReplacementService = new ShiftReplacementService(taskHandler);
        }

        public WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviewsAndPublish(List<WorkScheduleRow> updatedRows, WorkScheduleFilters filters)
        {
            // Rows sharing an Id are merged first, so each row is saved once with the shift days
            // from every edit of it.
            var rowsCombinedByDay = ListRowsWhereDaysAreCombinedForSameRowPelrimex(updatedRows);

            var res = _workScheduleOverviewService.SaveWorkScheduleOverviewsToExistingRows(rowsCombinedByDay, filters);
            RaiseEvent(res);

            // With no signed-in employee, -1 is used as the employee number, so no employee is
            // taken to be the current user.
            var shiftEmployeeWasIn = _otherNotifications.GetOtherShiftForEmployeeIfAvailable(res.updated, AuthorizationHelper.Instance.CurrentAuthUser?.Ansatt?.Ansattnummer ?? -1);

            // A row being added takes precedence. Only the first added row is reported, and the
            // other employee's shift is reported only when no rows were added.
            if (res.added.Count > 0)
                CalmeriaEvent<FratattSkiftEvent>.Raise(new FratattSkiftEvent(res.added.FirstOrDefault()));
            else if (shiftEmployeeWasIn != null)
                CalmeriaEvent<FratattSkiftEvent>.Raise(new FratattSkiftEvent(shiftEmployeeWasIn));

            _shiftNotificationService.PublishNotificationsForSpecifiedShifts(res.updated);

            return res;
        }

        /// <summary>
        /// Callers of this overload own the transaction and handle events and notifications
        /// themselves.
        /// </summary>
        internal WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviewsAndPublish(List<WorkScheduleRow> updatedRows, WorkScheduleFilters filters, ITransactionHelper transaction)
        {
            var rowsCombinedByDay = ListRowsWhereDaysAreCombinedForSameRowPelrimex(updatedRows);

            return _workScheduleOverviewService.SaveWorkScheduleOverviewsToExistingRows(rowsCombinedByDay, filters, transaction);
        }

        public WorkScheduleOverviewRowsChangeResult SaveAndPublishShiftsInList(List<ShiftToSaveAndPublish> shiftsToSaveAndPublish)
        {
            var trans = new TransactionHelper();

            // The transaction is committed only by the explicit Commit below, so the shifts and
            // their domain events are stored together or not at all.
            using (trans.DontCommitForThisInstance())
            using (var _ = trans.Start())
            {
                var result = SaveAndPublishShiftsInList(shiftsToSaveAndPublish, trans);

                var domainEvents = DomainEventHelper.GetList(DomainEventHelper.Actions.SaveChangesToShiftsPublish, shiftsToSaveAndPublish);
                trans.Repository.Save(domainEvents);

                // Notifications go out after the commit, so employees are never told about shifts
                // that were rolled back.
                trans.Commit();

                _shiftNotificationService.PublishNotificationsAndRemoveShiftReplacementsOnDayBreak(shiftsToSaveAndPublish, Enumerable.Empty<ShiftToSaveAndPublish>());

                return result;
            }
        }

        internal WorkScheduleOverviewRowsChangeResult SaveAndPublishShiftsInList(List<ShiftToSaveAndPublish> shiftsToSaveAndPublish, ITransactionHelper transaction)
        {
            // SaveShiftsBeforePublishing writes the ChangedRow of each shift in place, so the
            // publish step that follows sees the saved rows.
            var result = this.SaveShiftsBeforePublishing(shiftsToSaveAndPublish, transaction);

            return SaveChangesToAndPublishShiftsInList(shiftsToSaveAndPublish, transaction);
        }

        private WorkScheduleOverviewRowsChangeResult PublishShiftsInListAndGetCombinedChanges(List<ShiftToSaveAndPublish> shiftsToPublish, ITransactionHelper t)
        {
            var res = SaveChangesToAndPublishShiftsInList(shiftsToPublish, t);

            var resLoan = RemoveLoanRemovalChangesForRows(res.updated);

            return new WorkScheduleOverviewRowsChangeResult()
            {
                added = res.added,
                updated = res.updated,
                deleted = res.deleted
            };
        }

        private void ValidateShiftsDontContainApprovedDays(List<ShiftToSaveAndPublish> shiftsToPublish, ITransactionHelper t)
        {
            // Admins skip this check. For other users, CurrentAuthUser and its Ansatt must be set.
            if (!AuthorizationHelper.Instance.CurrentAuthUser.Admin)
            {
                var ps = _workScheduleOverviewService.GetPositionsForStedIdAndAvdelingId2(AuthorizationHelper.Instance.CurrentAuthUser.Ansatt.Ansattnummer, new List<WorkScheduleShortCode>(), -1, -1, null, false, false, true, true);

                foreach (var shiftInfo in shiftsToPublish)
                {
                    var position = ps?.FirstOrDefault(_ => _.Id == shiftInfo.ChangedRow.PositionId);
                    // A position missing from the editable list counts as allowed, because the
                    // null falls back to true. Only a position that was found and is not editable
                    // stops publishing.
                    if (!(position?.IsEditable() ?? true))
                        throw new Exception($"Du har ikke tilgang til å publisere vakter for ar.{position?.PositionId}");
                }
            }
        }
        /// <summary>
        /// Combines the shift days of all rows with the same id into the last row with that id.
        /// </summary>
        /// <returns>One row per id, holding the shift days of all rows with that id</returns>
        private static List<WorkScheduleRow> ListRowsWhereDaysAreCombinedForSameRowPelrimex(List<WorkScheduleRow> rows)
        {
            var rowsBySameId = rows.GroupBy(_ => _.Id);
            var rowsById = new List<WorkScheduleRow>();

            foreach (var groupBySameId in rowsBySameId)
            {
                var lastRow = groupBySameId.Last();
                // Despite the name, this keeps only the last row of the group; that row's own
                // selected date and short code become its starting day list, and its incoming
                // ShiftOnDays are replaced.
                var listOfOnlyFirst = groupBySameId.Where((_, i) => i == (groupBySameId.Count() - 1)).ToList();
                lastRow.ShiftOnDays = listOfOnlyFirst.Select(_ => new ShiftOnDay()
                {
                    SelectedDate = _.SelectedDate,
                    ShiftShortCodeId = _.ShiftShortCodeId,
                    ShiftShortCode = _.ShiftShortCode
                }).ToList();

                var shiftsToAdd = new List<ShiftOnDay>();
                // Each earlier row with the same Id contributes copies of its ShiftOnDays. For
                // three rows A, B, C with one id, C ends up holding its own day followed by the
                // days of A and then B.
                groupBySameId.Where((_, i) => i != (groupBySameId.Count() - 1)).ToList().ForEach(_ =>
                {
                    shiftsToAdd.AddRange(_.ShiftOnDays.Select(shiftOnDay => new ShiftOnDay()
                    {
                        SelectedDate = shiftOnDay.SelectedDate,
                        ShiftShortCodeId = shiftOnDay.ShiftShortCodeId,
                        ShiftShortCode = shiftOnDay.ShiftShortCode
                    }));
                });

                // The added days come after the last row's own day, and duplicates of a date are
                // not removed here.
                lastRow.ShiftOnDays.AddRange(shiftsToAdd);

                rowsById.Add(lastRow);
            }

            return rowsById;
        }

        private List<ShiftToSaveAndPublish> SaveShiftsBeforePublishing(List<ShiftToSaveAndPublish> shiftInfoToSave, ITransactionHelper t)
        {
            var pelrimex = shiftInfoToSave.Select(_ => _.ChangedRow.Id).ToList();

            var existingRows = t.Repository.Find<WorkScheduleRow>(pelrimex.ToArray()).ToDictionary(_ => _.Id);
            var rowsWithAddedShift = GetRowsToSaveWithShiftDayAdded(existingRows, shiftInfoToSave);

            var rowsJustSaved = _workScheduleOverviewService.SaveWorkScheduleOverviewsToExistingRows(rowsWithAddedShift.Values.ToList(), new WorkScheduleFilters(), t);

            return GetShiftsToPublishAfterSaving(shiftInfoToSave, rowsJustSaved.updatedExcludingChangesToDeletedRows);
        }

        private List<ShiftToSaveAndPublish> GetShiftsToPublishAfterSaving(List<ShiftToSaveAndPublish> shiftInfoToSave, Dictionary<long, WorkScheduleRow> savedRows)
        {
            // Shifts whose row was not saved, or whose changes only touched deleted rows, keep the
            // ChangedRow they came in with. The objects in the list are changed in place as well
            // as returned.
            return shiftInfoToSave.Select(_ => { if (savedRows.TryGetValue(_.ChangedRow.Id, out var row)) _.ChangedRow = row; return _; }).ToList();
        }

        private Dictionary<long, Cargo.Staffing.WorkSchedule.WorkScheduleRow> GetRowsToSaveWithShiftDayAdded(Dictionary<long, WorkScheduleRow> existingRows, List<ShiftToSaveAndPublish> shiftsToSave)
        {
            var rowsToSave = new Dictionary<long, WorkScheduleRow>();

            shiftsToSave.ForEach(shift =>
            {
                // When one row id has several shifts, the first shift takes the row from the
                // database and later shifts reuse the row already collected, so their day changes
                // build up on it.
                rowsToSave.TryGetValue(shift.ChangedRow.Id, out var row);
                if (existingRows.TryGetValue(shift.ChangedRow.Id, out var dbRow) && row is null) row = dbRow;

                // Shifts whose row id is not in the database are skipped and are not saved.
                if (row is null) return;

                rowsToSave[shift.ChangedRow.Id] = row;

                // When ShiftWasFrom has no short code id, -1 is passed to look up the shift
                // information.
                shift.ChangedRow.ShiftShortCode = WorkSchedulePublishingHelper.GetShiftInformation(shift.ShiftWasFrom.ShiftShortCodeId ?? -1, row.TypeId, _allShiftCodes);

                if(shift.ChangedRow.IsPartEmployeeLoanRow)
                    AddShiftDaysFromOriginalRow(shift, rowsToSave);
                else
                    AddShiftDaysFromShiftChange(shift, rowsToSave);
            });

            return rowsToSave;
        }

        public WorkScheduleOverviewRowsChangeResult PublishShift(PublishShiftOptions publishOptions)
        {
            var shiftRow = publishOptions.Shift;
            var t = new TransactionHelper();

            // The save, the publish and the domain events all share this one transaction, and the
            // commit happens before any event or notification goes out.
            using (var _ = t.DontCommitForThisInstance())
            using (var __ = t.Start())
            {
                // The override of the automatic publish period lasts only while this scope is
                // open.
                using (var ___ = WorkScheduleRowsPublishHelper.SetOverridingAutomaticPublishPeriod(publishOptions.IsOverridenPublishing))
                {
                    var result = PublishShiftsInListAndGetCombinedChanges(publishOptions.ShiftsToPublish, t);

                    var shiftFromOtherEmployeeRemoved = _otherNotifications.GetOtherShiftForEmployeeIfAvailable(result.updated, publishOptions.Ansattnummer);

                    var domainEvents = DomainEventHelper.GetList(publishOptions.DomainEventAction, publishOptions.ShiftsToPublish);
                    t.Repository.Save(domainEvents);

                    t.Commit();
                    _eventMask.Unmask();
                    // FratattSkiftEvent is raised only when a shift was taken from an employee and
                    // either the published shift belongs to someone else or at least one row was
                    // updated.
                    if (shiftFromOtherEmployeeRemoved != null && ((shiftRow != null && shiftRow.AnsattId != shiftFromOtherEmployeeRemoved.AnsattId) || result.updated.Any()))
                    {
                        var DEventFratatt = new FratattSkiftEvent(shiftFromOtherEmployeeRemoved);
                        CalmeriaEvent<FratattSkiftEvent>.Raise(DEventFratatt);
                    }

                    // A missing Shift sends -1 as the employee id.
                    _autoUnclassifiedEntriesHandler.CallAlarmUnderminSisteTreMndForAnsatt(shiftRow?.AnsattId ?? -1);
                    _shiftNotificationService.PublishNotificationsForSpecifiedShifts(result.updated);
                    _shiftNotificationService.RemoveShiftReplacementsOnDayBreak(publishOptions.ShiftsToPublish, result.updated);

                    return result;
                }
            }
        }
    }
}
