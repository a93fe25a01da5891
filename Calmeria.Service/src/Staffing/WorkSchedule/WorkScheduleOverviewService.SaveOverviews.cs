/*
 * Writes work schedule overview data: it saves edited rows, sets or clears shift statuses, saves
 * day scheme changes, and deletes or moves a position's data. Each public method passes a null
 * transaction to an internal overload that runs inside DataHelper.TransactionWrapper and hands the
 * same ITransactionHelper to every SQL, validation and listener call, so nested calls share the
 * caller's transaction. Most writes end by passing a WorkScheduleOverviewRowsChangeResult to
 * CallChangeListenerAndSaveDataMonitor. SaveWorkScheduleOverviewsWithOutCallingChangeListener
 * leaves that call to its caller. The main save path fills one OverviewDeviationSchemeInfo that
 * later steps read for scheme saving, audit logging and notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Staffing.WorkSchedule;

namespace Calmeria.Service.Staffing.WorkSchedule
{
	public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
	{
		private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(WorkScheduleOverviewService));

		public static readonly string ErrorDayAlreadyContainsShiftScheme = "Cant change the days scheme if its set by a shift type";

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public long? GetJobOnShiftForPositionOnDate(long positionId, DateTime date) => this.GetJobOnShiftForPositionOnDate(positionId, date, null);

		/// <summary>
		/// date.Date drops the time of day, so any time on the same calendar date gives the same
		/// lookup.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal long? GetJobOnShiftForPositionOnDate(long positionId, DateTime date, ITransactionHelper transaction) => DataHelper.TransactionWrapper<long?>(transaction, t => this._workScheduleOverviewSqlDb.GetJobOnShiftForPositionOnDate(positionId, date.Date, t));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SetShiftNotToBeReplacedStatus(long shiftId) => this.SetShiftNotToBeReplacedStatus(shiftId, null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void SetShiftNotToBeReplacedStatus(long shiftId, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => {
			this._workScheduleOverviewSqlDb.RemoveShiftStatus(shiftId, t);
			this._workScheduleOverviewSqlDb.InsertShiftNotToBeReplacedStatus(shiftId, t);
			this.CallChangeListenerForShiftStatus(shiftId, OverviewShiftStatus.WontBeReplaced, t);
		});

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RemoveShiftStatus(long shiftId) => this.RemoveShiftStatus(shiftId, null);

		/// <summary>
		/// Clearing the status is reported to listeners as None.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void RemoveShiftStatus(long shiftId, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => {
			this._workScheduleOverviewSqlDb.RemoveShiftStatus(shiftId, t);
			this.CallChangeListenerForShiftStatus(shiftId, OverviewShiftStatus.None, t);
		});

		/// <summary>
		/// Loads the overview rows filtered to this one shift and takes the first shift of the
		/// first day of the first row. The null-conditional chain turns a null or empty level at
		/// any depth into the ValidationException below.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void CallChangeListenerForShiftStatus(long shiftId, OverviewShiftStatus newStatus, ITransactionHelper t)
		{
			List<WorkScheduleRow> listOfScheduleRows = this.ListWorkScheduleOverviews(new WorkScheduleFilters() {
				ShiftIds = new List<long>() {
					shiftId
				}
			}, t);
			WorkScheduleShift shift = listOfScheduleRows?.FirstOrDefault()?.Days?.FirstOrDefault()?.Shifts?.FirstOrDefault();
			if (shift == null)
				throw new ValidationException("Can't change status for a shift that doesn't exist");
			// The status is set only on the loaded copy sent to listeners. The database write was
			// already done by the caller before this method runs.
			shift.OverviewData.Status = newStatus;
			var result = new WorkScheduleOverviewRowsChangeResult(listOfScheduleRows);
			this.CallChangeListenerAndSaveDataMonitor(result, t);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviews(List<WorkScheduleRow> rows, WorkScheduleFilters filters) => this.SaveWorkScheduleOverviews(rows, filters, null);

		/// <summary>
		/// Saving and notifying share one transaction, so the listener and data monitor run against
		/// the rows just written.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviews(List<WorkScheduleRow> rowsToSave, WorkScheduleFilters filters, ITransactionHelper transaction) => DataHelper.TransactionWrapper<WorkScheduleOverviewRowsChangeResult>(transaction, t => {
			WorkScheduleOverviewRowsChangeResult scheduleOverviewRowsChangeResult = this.SaveWorkScheduleOverviewsWithOutCallingChangeListener(rowsToSave, filters, t);
			this.CallChangeListenerAndSaveDataMonitor(scheduleOverviewRowsChangeResult, t);
			return scheduleOverviewRowsChangeResult;
		});

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviewsWithOutCallingChangeListener(List<WorkScheduleRow> rows, WorkScheduleFilters filters) => this.SaveWorkScheduleOverviewsWithOutCallingChangeListener(rows, filters, null);

		/// <summary>
		/// For each unassigned row, only days that have at least one shift are used, and only the
		/// first shift of each such day. That shift's Id becomes ReplacementShiftId on its
		/// published shift. Shifts without a published shift are skipped, and no update is sent
		/// when nothing was collected.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void UpdateFlattenedRows(List<WorkScheduleRow> unassignedRowsToSave, ITransactionHelper t)
		{
			List<WorkScheduleOverviewPublishedShift> publishedShifts = new List<WorkScheduleOverviewPublishedShift>();
			unassignedRowsToSave.ForEach(row => {
				row.Days.Where<WorkScheduleDay>(day => day.Shifts.Any<WorkScheduleShift>()).ForEach(day => {
					WorkScheduleOverviewPublishedShift publishedShift = day.Shifts[0].OverviewData.PublishedShift;
					if (publishedShift == null)
						return;
					publishedShift.ReplacementShiftId = day.Shifts[0].Id;
					publishedShifts.Add(publishedShift);
				});
			});
			if (!publishedShifts.Any<WorkScheduleOverviewPublishedShift>())
				return;
			this._workScheduleOverviewSqlDb.UpdateOverviewPublishedShifts(publishedShifts, t);
		}

		/// <summary>
		/// The main save pipeline. The order of the steps matters because each one adds to or reads
		/// schemeInfo. Unassigned rows are added first, then existing rows are updated or deleted,
		/// then employee rows are added. Scheme changes are saved only after all three steps have
		/// recorded theirs.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviewsWithOutCallingChangeListener(
			List<WorkScheduleRow> rowsToSave,
			WorkScheduleFilters filters,
			ITransactionHelper transaction,
			bool skipSchedulingAuditLog = false)
		{
			// A null input becomes an empty list, so the steps below iterate nothing instead of
			// failing.
			rowsToSave = rowsToSave ?? new List<WorkScheduleRow>();
			// Runs on the caller's rows before the transaction starts, so the ids are already
			// sanitized when validation and saving read them.
			SanitizeIdsOfRows(rowsToSave);
			return DataHelper.TransactionWrapper<WorkScheduleOverviewRowsChangeResult>(transaction, t =>
			{
				// Both validations run before any write, so a failure here throws with nothing yet
				// changed in this call.
				this.ValidatePositionsAssignedAndActiveForRows(rowsToSave, t);
				this.ValidateRowsDontContainApprovedDays(rowsToSave, t);
				OverviewDeviationSchemeInfo schemeInfo = new OverviewDeviationSchemeInfo();
				this.SaveNewUnassignedRowChangesAndHandleFlattening(rowsToSave, schemeInfo, t);
				WorkScheduleOverviewRowsChangeResult changedRows = this.UpdateExistingRowsAndDeleteRemoved(rowsToSave, filters, false, schemeInfo, t);
				this.SaveNewEmployeeRowChanges(rowsToSave, schemeInfo, t);
				// Must come before SaveSchemeChanges so the override is stored with the day
				// changes.
				this.AttachManualSchemeOverrideInfoToChanges(schemeInfo, filters);
				// The returned map is keyed by row id and is used below to adjust the reloaded
				// rows' overview data.
				Dictionary<long, List<OverviewSchemeChange>> changeRowIdToNewSchemeChanges = this.SaveSchemeChanges(schemeInfo, ComingFromTypeEnum.WorkScheduleOverview, t);
				this.DeleteOrphanedOverviewData(t);
				// The rows are read back after saving so the result reflects stored state. It is
				// then compared with the input rows and the rows changed by the update step.
				List<WorkScheduleRow> rowsForAffectedPeriodsWithGanttRowIds = this.ListUpdatedRowsWithGanttRowIdsSet(rowsToSave, filters, t);
				AdjustSavedRowsOverviewDataFromSchemeChanges(rowsForAffectedPeriodsWithGanttRowIds, changeRowIdToNewSchemeChanges);
				WorkScheduleOverviewRowsChangeResult scheduleOverviewRowsChangeResult = GetAffectedRowsFromInputOutputDifferences(rowsToSave, rowsForAffectedPeriodsWithGanttRowIds, changedRows);
				// Callers can suppress only the audit log. Notifications below still run.
				if (!skipSchedulingAuditLog)
					this.LogSchedulingAuditEvents(schemeInfo, t);
				this.HandleNotificationsForShiftChangesIfNecessary(filters, rowsToSave, schemeInfo, t);
				return scheduleOverviewRowsChangeResult;
			});
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void SaveNewUnassignedRowChangesAndHandleFlattening(List<WorkScheduleRow> rowsToSave, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
		{
			List<WorkScheduleRow> unassignedRowsToSave = rowsToSave.Where<WorkScheduleRow>(x => x.IsUnassigned).ToList<WorkScheduleRow>();
			this.AddNewRowsWithDaysShiftsAndTasks(unassignedRowsToSave, schemeInfo, t);
			this.UpdateFlattenedRows(unassignedRowsToSave, t);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void SaveNewEmployeeRowChanges(List<WorkScheduleRow> rowsToSave, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
		{
			List<WorkScheduleRow> employeeRowsToSave = rowsToSave.Where<WorkScheduleRow>(x => !x.IsUnassigned).ToList<WorkScheduleRow>();
			this.AddNewRowsWithDaysShiftsAndTasks(employeeRowsToSave, schemeInfo, t);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void HandleNotificationsForShiftChangesIfNecessary(WorkScheduleFilters filters, List<WorkScheduleRow> rowsToSave, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
		{
			// A null filters object or a null flag counts as false, so no employee is notified.
			if (!(filters?.NotifyEmployeesOfChangedShifts).GetValueOrDefault())
				return;
			rowsToSave.ForEach(row => {
				long? positionId = row.PositionId;
				if (!positionId.HasValue)
					return;
				long posId = positionId.Value;
				row.Days.ForEach(day =>
				{
					// A day with no shifts is treated as a removed shift. The shift type comes
					// from the deleted-day change recorded in schemeInfo for the same position and
					// date.
					if (day.Shifts.IsNullOrEmpty<WorkScheduleShift>())
					{
						OverviewDayChange overviewDayChange = schemeInfo.PositionInfoMap[posId].DeletedDays.Find(x => x.Date == day.OverviewData.Date);
						this._shiftNotificationService.NotifyEmployeeOfRemovedShift(row.PositionId.Value, overviewDayChange.ShiftTypeId.Value, day.OverviewData.Date, t);
					}
					else
					{
						// Only the first shift of the day is notified.
						long id = day.Shifts[0].Id;
						this._shiftNotificationService.NotifyEmployeeOfChangedShift(posId, id, t);
					}
				});
			});
		}

		/// <summary>
		/// Applies the filter's override to added and updated day changes only. Deleted days keep
		/// their value, and nothing changes when filters or the override is null.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void AttachManualSchemeOverrideInfoToChanges(OverviewDeviationSchemeInfo schemeInfo, WorkScheduleFilters filters)
		{
			if (filters == null)
				return;
			var scheduleOverride = filters.ManualSchemeOverride;
			if (!scheduleOverride.HasValue)
				return;
			foreach (KeyValuePair<long, PositionOverviewDayChangeMap> positionInfo in schemeInfo.PositionInfoMap)
			{
				foreach (OverviewDayChange overviewDayChange in positionInfo.Value.UpdatedDays)
					overviewDayChange.ManualSchemeOverride = filters.ManualSchemeOverride;
				foreach (OverviewDayChange overviewDayChange in positionInfo.Value.AddedDays)
					overviewDayChange.ManualSchemeOverride = filters.ManualSchemeOverride;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public WorkScheduleOverviewRowsChangeResult SaveSchemeChangesForOverviews(List<WorkScheduleRow> rows) => this.SaveSchemeChangesForOverviews(rows, null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal WorkScheduleOverviewRowsChangeResult SaveSchemeChangesForOverviews(List<WorkScheduleRow> rowsToSave, ITransactionHelper transaction)
		{
			// A null or empty list returns an empty result without opening a transaction or
			// running any validation.
			if (rowsToSave.IsNullOrEmpty<WorkScheduleRow>())
				return new WorkScheduleOverviewRowsChangeResult(new List<WorkScheduleRow>());
			return DataHelper.TransactionWrapper<WorkScheduleOverviewRowsChangeResult>(transaction, t =>
			{
				// Input checks come first, then the position, permission and approved-day checks
				// against the database, all before scheme changes are saved.
				ValidateRowsToSaveSchemesFor(rowsToSave);
				this.ValidatePositionsAssignedAndActiveForRows(rowsToSave, t);
				this.ValidateUserAllowedToChangeSchemes(t);
				this.ValidateRowsDontContainApprovedDays(rowsToSave, t);
				OverviewDeviationSchemeInfo schemeInfo = new OverviewDeviationSchemeInfo();
				// Builds the day changes directly from the rows' schemes. Unlike the main save
				// path, no rows, days or shifts are written.
				schemeInfo.OnSchemesChanged(rowsToSave);
				this.SaveSchemeChanges(schemeInfo, ComingFromTypeEnum.ChangeCalculationSchemes, t);
				this.LogSchedulingAuditEvents(schemeInfo, t);
				WorkScheduleOverviewRowsChangeResult scheduleOverviewRowsChangeResult = new WorkScheduleOverviewRowsChangeResult(rowsToSave);
				// The rows are passed to listeners as given, tagged with the DayScheme data type,
				// rather than reloaded.
				this.CallChangeListenerAndSaveDataMonitor(scheduleOverviewRowsChangeResult, t, WinTidDataType.DayScheme);
				return scheduleOverviewRowsChangeResult;
			});
		}

		/// <summary>
		/// Goes straight to the three-argument overload with no intervals. Unlike the internal
		/// two-argument overload, it does not also call DeleteOverviewRowsForPosition.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void DeleteWorkScheduleOverviewDataForPosition(long positionId) => this.DeleteWorkScheduleOverviewDataForPosition(positionId, null, null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void DeleteWorkScheduleOverviewDataForPosition(long positionId, ITransactionHelper transaction)
		{
			// The day-level data is cleared first, with no intervals, and the position's overview
			// rows are then removed in a second call sharing the same transaction.
			this.DeleteWorkScheduleOverviewDataForPosition(positionId, null, transaction);
			DataHelper.TransactionWrapper(transaction, t => this._workScheduleOverviewSqlDb.DeleteOverviewRowsForPosition(positionId, t));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void DeleteWorkScheduleOverviewDataForPosition(long positionId, List<DateTimeInterval> intervals) => this.DeleteWorkScheduleOverviewDataForPosition(positionId, intervals, null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void DeleteWorkScheduleOverviewDataForPosition(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
		{
			this.DeletePublishedShiftsWithRelationsForPosition(positionId, intervals, t);
			this._workScheduleOverviewSqlDb.DeletePublishedShiftRecipientsForPosition(positionId, intervals, t);
			this._workScheduleOverviewSqlDb.DeleteOverviewShiftsForPosition(positionId, intervals, t);
			this._workScheduleOverviewSqlDb.DeleteOverviewDaysForPosition(positionId, intervals, t);
		});

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void DeletePublishedShiftsWithRelationsForPosition(long positionId, List<DateTimeInterval> intervals) => this.DeletePublishedShiftsWithRelationsForPosition(positionId, intervals, null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void DeletePublishedShiftsWithRelationsForPosition(long positionId, List<DateTimeInterval> intervals, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => this._workScheduleOverviewSqlDb.DeletePublishedShiftsWithRelationsForPosition(positionId, intervals, t));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ChangePositionForWorkScheduleOverviewData(long oldPositionId, long newPositionId, List<DateTimeInterval> intervals) => this.ChangePositionForWorkScheduleOverviewData(oldPositionId, newPositionId, intervals, null);

		/// <summary>
		/// Moves a position's overview days in the given intervals to another position's row,
		/// creating that row when only one of the two exists.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void ChangePositionForWorkScheduleOverviewData(long oldPositionId, long newPositionId, List<DateTimeInterval> intervals, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
		{
			WorkScheduleOverviewSqlDb.ChangePositionIdForPublishedShiftRecipients(oldPositionId, newPositionId, intervals, t);
			// ShowDeletedPositions includes rows whose position is deleted, so the old position's
			// row is still found.
			List<WorkScheduleRow> rows = this.ListWorkScheduleOverviews(new WorkScheduleFilters() {
				PositionIds = new List<long>() {
					oldPositionId,
					newPositionId
				},
				ShowDeletedPositions = true
			}, t);
			// One row means only one of the two positions has a row. The code treats it as the old
			// one: for old 10 and new 20 with only row 10 found, a copy without days gets
			// PositionId 20 and is stored and added to the list.
			if (rows.Count == 1)
			{
				WorkScheduleRow newRow = rows[0].GetCopyWithoutDays();
				newRow.PositionId = newPositionId;
				this._workScheduleOverviewSqlDb.AddOverviewRows(new List<WorkScheduleRow>() {
					newRow
				}, t);
				rows.Add(newRow);
			}
			// Single throws if either position has no row or more than one row.
			long oldRowId = rows.Single<WorkScheduleRow>(row => row.PositionId == oldPositionId).Id;
			long newRowId = rows.Single<WorkScheduleRow>(row => row.PositionId == newPositionId).Id;
			WorkScheduleOverviewSqlDb.ChangeRowIdForOverviewDays(oldRowId, newRowId, intervals, t);
			WorkScheduleOverviewRowsChangeResult result = new WorkScheduleOverviewRowsChangeResult(rows);
			// Listeners receive both rows, the one losing days and the one gaining them.
			this.CallChangeListenerAndSaveDataMonitor(result, t);
		});
	}
}
