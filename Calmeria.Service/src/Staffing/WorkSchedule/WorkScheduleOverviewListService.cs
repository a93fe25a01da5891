/*
 * Lists work-schedule overview rows and supplies the shared save and validation steps used by
 * services that change them. Listing passes the caller's transaction, or null from the public
 * overload, to DataHelper.TransactionWrapper and the overview SQL layer. Saving inserts new rows,
 * then new days, then new shifts, then new tasks. Each shift's Id is copied onto its tasks between
 * the shift and task inserts. Validation checks that the current user holds a writable, active
 * assignment for each position and date, and that past or current days are not approved. After a
 * change, the listener is notified and a data update is recorded under the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Runtime.CompilerServices;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Resources;
using Calmeria.Service.Approval;
using Calmeria.Service.Assignments;
using Calmeria.Service.Ansatt;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Email;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public class WorkScheduleOverviewListService : WorkScheduleBaseService
    {
        /// <summary>
        /// May be null when the service is only used for listing;
        /// CallChangeListenerAndSaveDataMonitor throws if it is null at change time.
        /// </summary>
        protected readonly Action<WorkScheduleOverviewRowsChangeResult> ChangeListener;
        protected readonly AssignmentsService _assignmentsService = new AssignmentsService();
        protected readonly ShiftTypesService _shiftTypesService = new ShiftTypesService();
        private readonly ApprovalService _approvalService = new ApprovalService();
        protected readonly AnsattService _ansattSvc = new AnsattService();
     
        /// <summary>
        /// Casts the base class's _sqlDb, which the constructor sets to a
        /// WorkScheduleOverviewSqlDb, so the cast yields null only if _sqlDb is later replaced with
        /// another type.
        /// </summary>
        protected WorkScheduleOverviewSqlDb _workScheduleOverviewSqlDb => _sqlDb as WorkScheduleOverviewSqlDb;
        
        public WorkScheduleOverviewListService(Action<WorkScheduleOverviewRowsChangeResult> changeListenerInput)
        {
            _sqlDb = new WorkScheduleOverviewSqlDb();
            ChangeListener = changeListenerInput;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<WorkScheduleRow> ListWorkScheduleOverviews(WorkScheduleFilters filters) => ListWorkScheduleOverviews(filters, null);

        /// <summary>
        /// Rows come back with their relations, limited to the current user and the given filters.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<WorkScheduleRow> ListWorkScheduleOverviews(WorkScheduleFilters filters, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => _workScheduleOverviewSqlDb.ListOverviewRowsWithRelationsForUserAndFilters(filters, t));

        /// <summary>
        /// Lets a service narrow an overview to what it works on; here the overview is kept whole.
        /// </summary>
        public virtual WorkScheduleOverview FilterOverview(WorkScheduleOverview overview) => overview;

        /// <summary>
        /// The listener runs first, then the data update is recorded with the same transaction t,
        /// so both belong to one unit of work.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void CallChangeListenerAndSaveDataMonitor(WorkScheduleOverviewRowsChangeResult changeResult, ITransactionHelper t,
            WinTidDataType dataType = WinTidDataType.StaffingShift)
        {
            if (ChangeListener == null)
            {
                throw new InvalidOperationException("This service can only be used with a change listener when calling it to apply changes!");
            }

            ChangeListener(changeResult);

            DataMonitorService.SaveDataUpdateForIdentity(dataType, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ValidatePositionsAssignedAndActiveForRows(List<WorkScheduleRow> rows, ITransactionHelper t)
        {
            // Unassigned rows have no position to check; every remaining row is expected to have
            // PositionId set, since it is read with the null-forgiving operator below.
            var rowsWithPosition = rows.Where(x => x.IsUnassigned == false).ToList();
            if (rowsWithPosition.Count == 0)
            {
                return;
            }

            var user = AuditLogService.GetIdentity();
            // Assignments for the current user are keyed by position id and built from calculated
            // assignments, then looked up once per day.
            var assignments = _assignmentsService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(user.BrukerId, false, transaction: t, queryType: AssignmentQueryType.CalculatedAssignments);

            foreach (var row in rowsWithPosition)
            {
                foreach (var day in row.Days)
                {
                    // Every day of every row is checked, and the first failing day throws, so
                    // nothing is partly accepted.
                    ValidatePositionIsAssignedAndActiveOnDate(assignments, row.PositionId!.Value, day.OverviewData.Date);
                }
            }
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ValidatePositionIsAssignedAndActiveOnDate(Dictionary<long, EmployeeAssignmentCargoMini> assignments, long positionId, DateTime date)
        {
            // A missing or read-only assignment counts as no access and is reported before the
            // activity check.
            if (!assignments.TryGetValue(positionId, out var assignment) || assignment.ReadOnly)
            {
                throw new ValidationException(WinTid.YouDontHaveAccessToThePositionsRequested) { ErrorCode = "No access to position" };
            }

            if (!assignment.IsActiveOn(date))
            {
                throw new ValidationException(WinTid.EmployeeNotActiveOnDates) { ErrorCode = "Position not employed on the days saved" };
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ValidateUpdatedShifts(List<WorkScheduleShift> updatedShifts)
        {
            updatedShifts.ForEach(shift => shift.ValidatedShiftCanBeChanged());
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void AddNewRowsWithDaysShiftsAndTasks(List<WorkScheduleRow> rowsToSave, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
        {
            // An empty list returns before any insert, so no days, shifts or tasks are looked at.
            if (rowsToSave.Count == 0)
            {
                return;
            }

            // Only new rows are inserted, but existing rows are still scanned below for new days,
            // shifts and tasks.
            var newRows = rowsToSave.Where(x => x.IsNew).ToList();
            if (newRows.Count > 0)
            {
                _workScheduleOverviewSqlDb.AddOverviewRows(newRows, t: t);
            }

            // This order matters: tasks take their ShiftId from shifts saved in AddNewShifts.
            AddNewDays(rowsToSave, t);
            AddNewShifts(rowsToSave, schemeInfo, t);
            AddNewTasks(rowsToSave, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddNewDays(List<WorkScheduleRow> rowsToSave, ITransactionHelper t)
        {
            var newDays = rowsToSave!
                .SelectMany(x => x.Days)
                .Where(x => x.IsNew)
                .ToList();

            // A new day without shifts rejects the whole batch before any day is inserted, though
            // new rows may already have been added inside t.
            if (newDays.Exists(x => x.Shifts.Count == 0))
            {
                throw new ValidationException("Cant save empty days");
            }

            _workScheduleOverviewSqlDb.AddOverviewDays(newDays, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddNewShifts(List<WorkScheduleRow> rowsToSave, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
        {
            var newShifts = ListShiftsFromRows(rowsToSave).Where(x => x.IsNew).ToList();
            if (newShifts.Any())
            {
                // The optional scheme info is notified with the full row list as both arguments
                // before the shifts are inserted.
                schemeInfo?.OnShiftsAdded(rowsToSave, rowsToSave, newShifts);
                _workScheduleOverviewSqlDb.AddOverviewShifts(newShifts, t);
                // After the insert, each shift's Id is written onto its tasks, so the new tasks
                // saved next carry their parent shift's id.
                newShifts.ForEach(shift => shift.OverviewData?.Tasks.ForEach(task => task.ShiftId = shift.Id));
            }

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddNewTasks(List<WorkScheduleRow> rowsToSave, ITransactionHelper t)
        {
            // Only shifts holding at least one new task are picked; those shifts are validated as
            // changeable, and only their new tasks are saved.
            var shiftsWithTasks = ListShiftsFromRows(rowsToSave).Where(x => x.OverviewData?.Tasks.Count > 0 && x.OverviewData.Tasks.Exists(task => task.IsNew)).ToList();
            if (shiftsWithTasks.Any())
            {
                ValidateUpdatedShifts(shiftsWithTasks);
                var tasks = shiftsWithTasks.SelectMany(x => x.OverviewData.Tasks).Where(task => task.IsNew).ToList();
                _workScheduleOverviewSqlDb.AddOverviewTasks(tasks, t: t);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected IEnumerable<WorkScheduleShift> ListShiftsFromRows(IEnumerable<WorkScheduleRow> rows) => rows.SelectMany(x => x.Days).SelectMany(x => x.Shifts);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<WorkScheduleRow> ListUpdatedRowsWithGanttRowIdsSet(List<WorkScheduleRow> updatedRows, WorkScheduleFilters filters, ITransactionHelper t)
        {
            // The filters are deep-copied so setting RowIds does not alter the caller's object;
            // null filters fall back to a default filter.
            var filter = filters != null ? filters.DeepCopy() : new WorkScheduleFilters();
            filter.RowIds = updatedRows.Select(row => row.Id).ToList();

            var listedRows = ListWorkScheduleOverviews(filter, t);
            listedRows.ForEach(savedRow =>
            {
                // GanttRowId is not stored, so it is copied back from the updated row with the
                // same Id; a listed row with no match gets null.
                var ganttId = updatedRows.Find(updatedRow => updatedRow.Id == savedRow.Id)?.GanttRowId;
                savedRow.GanttRowId = ganttId;
            });

            return listedRows;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ValidateRowDoesntContainApprovedDays(WorkScheduleRow rowToCheck, ITransactionHelper t)
        {
            ValidateRowsDontContainApprovedDays([rowToCheck], t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ValidateRowsDontContainApprovedDays(List<WorkScheduleRow> rowsToCheck, ITransactionHelper t)
        {
            // Null rows, unassigned rows and rows without days are dropped, and an empty result
            // skips the approval lookup.
            var rows = rowsToCheck.Where(x => x != null && x.IsUnassigned == false && x.Days.Count > 0).ToList();
            if (rows.Count == 0)
            {
                return;
            }

            var positionsWithDays = ListPositionsAndDatesToCheckForApprovals(rows);
            _approvalService.ValidatePositionsNotApprovedOnDates(positionsWithDays, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<KeyValuePair<long, List<DateTime>>> ListPositionsAndDatesToCheckForApprovals(List<WorkScheduleRow> rowsToCheck)
        {
            var positionsWithDays = new List<KeyValuePair<long, List<DateTime>>>();
            // Only days on or before today can be approved, so future days are left out. For
            // example, with today the 10th and days on the 9th, 10th and 11th, only the 9th and
            // 10th are checked, truncated to midnight.
            var today = TimeProvider.CurrentTime.Today();
            foreach (var row in rowsToCheck.Where(x => x.IsUnassigned == false && x.Days.Count > 0).ToList())
            {
                var daysToCheck = row.Days.Where(x => x.OverviewData.Date.Date <= today).ToList();
                if (daysToCheck.Count > 0)
                {
                    // A position is added only when it has at least one such day, paired with
                    // those dates.
                    positionsWithDays.Add(new KeyValuePair<long, List<DateTime>>(row.PositionId!.Value, daysToCheck.Select(x => x.OverviewData.Date.Date).ToList()));
                }
            }
            return positionsWithDays;
        }
    }
}
