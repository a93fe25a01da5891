using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Notification;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;

namespace Calmeria.Service.Staffing.WorkSchedule;

public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
{
  #region Methods

  /// <summary>
  /// Remove the shift from <paramref name="rowWithShift"/> and save it together with the related rows.
  /// </summary>
  /// <param name="rowWithShift"><see cref="WorkScheduleRow"/> one day only, its shifts are removed.</param>
  /// <param name="originalRowShiftIsReplacing">The row the shift was replacing, can be null.</param>
  /// <param name="unassignedRowCreatedFromPublishing">The unassigned row created when publishing, can be null.</param>
  /// <param name="t"></param>
  /// <returns><see cref="WorkScheduleOverviewRowsChangeResult"/> with the saved rows.</returns>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleOverviewRowsChangeResult DeleteShiftFromRowAndSaveAffectedRows(WorkScheduleRow rowWithShift, WorkScheduleRow originalRowShiftIsReplacing, WorkScheduleRow unassignedRowCreatedFromPublishing, ITransactionHelper t)
  {
    // The date is read before the shifts are cleared, because Days[0] is the single day this save
    // covers.
    var date = rowWithShift.Days[0].OverviewData.Date;
    rowWithShift.Days[0].Shifts.Clear();

    var rowsToUpdate = new List<WorkScheduleRow> { rowWithShift };
    if (originalRowShiftIsReplacing != null)
    {
      rowsToUpdate.Add(originalRowShiftIsReplacing);
    }
    if (unassignedRowCreatedFromPublishing != null)
    {
      rowsToUpdate.Add(unassignedRowCreatedFromPublishing);
    }

    // Saving is limited to the one date and the affected rows, so other days on those rows are not
    // touched.
    var filters = new WorkScheduleFilters
    {
      StartDate = date,
      EndDate = date,
      RowIds = rowsToUpdate.Select(x => x.Id).ToList()
    };

    return _workScheduleOverviewService.SaveWorkScheduleOverviewsWithOutCallingChangeListener(rowsToUpdate, filters, t, true);
  }

  /// <summary>
  /// Validate that the positions on the original row and on an assigned replacement row are assigned and active.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private void ValidatePositionsOfReplacementAndOriginalRows(WorkScheduleRow replacementRow, WorkScheduleRow originalRow, ITransactionHelper t)
  {
    var rowsToValidate = new List<WorkScheduleRow>();
    if (originalRow != null)
    {
      rowsToValidate.Add(originalRow);
    }
    if (!replacementRow.IsUnassigned)
    {
      rowsToValidate.Add(replacementRow);
    }
    // An unassigned replacement row with no original row leaves nothing to validate, so the
    // validation call is skipped.
    if (rowsToValidate.Count == 0)
    {
      return;
    }
    ValidatePositionsAssignedAndActiveForRows(rowsToValidate, t);
  }

  /// <summary>
  /// <para>Save the shift of the provided <paramref name="replacementRow"/> to <paramref name="positionIdToAssign"/> replacing the <paramref name="originalRow"/>.</para>
  /// <para>Relate the new shift to the <paramref name="publishedShiftId"/>.</para>
  /// </summary>
  /// <param name="replacementRow"><see cref="WorkScheduleRow"/> one day only with a shift, the shift will replace the shift on <paramref name="originalRow"/> at <paramref name="positionIdToAssign"/>.</param>
  /// <param name="originalRow">The row that the shift will be replacing, can be null.</param>
  /// <param name="positionIdToAssign"><see cref="WorkScheduleRow.TargetEmployee"/>.</param>
  /// <param name="publishedShiftId">The <see cref="WorkScheduleOverviewPublishedShift"/> to relate the new shift to.</param>
  /// <param name="manualSchemeOverride"><see cref="WorkScheduleFilters.ManualSchemeOverride"/></param>
  /// <param name="t"></param>
  /// <returns><see cref="WorkScheduleOverviewRowsChangeResult"/> with <see cref="WorkScheduleRow"/> including at least the new and updated rows.</returns>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleOverviewRowsChangeResult PublishAssignShift(WorkScheduleRow replacementRow, WorkScheduleRow originalRow, long positionIdToAssign, long publishedShiftId, int? manualSchemeOverride, ITransactionHelper t)
  {
    var newShift = replacementRow.Days[0];
    newShift.ValidateShiftCanBeAssignedOnDay();
    var date = newShift.OverviewData.Date;

    // The shift is copied onto the assignee's row, so its id differs from the shift on the
    // replacement row; the published shift is linked by the new id read back below.
    var replacementsPositionRow = SaveAndGetExistingOrNewRowForPositionWithShiftOnDate(positionIdToAssign, replacementRow.Days[0].Shifts[0], date, manualSchemeOverride, t);

    // Reassign the published shift to the new replacement shift
    var newShiftId = replacementsPositionRow.Days[0].Shifts[0].Id;
    // This runs only after the assignee's row is saved, since the new shift id exists only once
    // that save has happened.
    _workScheduleOverviewSqlDb.SetPublishedShiftAssigned(newShiftId, publishedShiftId, t);

    var rowIdsToUpdate = new List<WorkScheduleRow> { replacementsPositionRow, replacementRow };
    if (originalRow != null)
    {
      rowIdsToUpdate.Add(originalRow);
    }

    // An unassigned replacement row gives up its shift once that shift is assigned; an employee's
    // replacement row keeps it.
    if (replacementRow.IsUnassigned)
    {
      replacementRow.Days[0].Shifts.Clear();
    }

    var filters = new WorkScheduleFilters
    {
      RowIds = rowIdsToUpdate.Select(x => x.Id).ToList(),
      StartDate = date,
      EndDate = date
    };

    var saveResult = _workScheduleOverviewService.SaveWorkScheduleOverviewsWithOutCallingChangeListener(rowIdsToUpdate, filters, t, true);

    // Get rows where replacements were requested on the positions
    var rowsWithRequestsOnReplacementPosition = GetRowsWithRequestsByPositionOnDate(positionIdToAssign, date, t);

    // Add them to the other updated rows
    saveResult.Rows = saveResult.Rows
        .Concat(rowsWithRequestsOnReplacementPosition)
        .GroupBy(row => row.Id)
        .Select(row => row.First())
        .ToList();

    // Return result
    return saveResult;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private List<WorkScheduleRow> GetRowsWithRequestsByPositionOnDate(long positionId, DateTime date, ITransactionHelper t)
  {
    var filters = new WorkScheduleFilters
    {
      RequestedByPositionIds = new List<long> { positionId },
      StartDate = date,
      EndDate = date
    };
    return _workScheduleOverviewSqlDb.ListOverviewRowsWithRelationsForUserAndFilters(filters, t);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleOverviewRowsChangeResult CreateAndGetPublishedShiftForSelectedPositions(PublishShiftOptions publishOptions, WorkScheduleRow rowOfShift, WorkScheduleShift shift, List<long> validSelectedPositionIds, List<NotificationModel> positionsToNotify, ITransactionHelper t)
  {
    var rowsToUpdate = new List<WorkScheduleRow> { rowOfShift };
    var date = rowOfShift.Days[0].OverviewData.Date;

    // Create the published shift
    WorkScheduleOverviewPublishedShift rowOfShiftToPublish;
    if (rowOfShift.IsUnassigned)
    {
      rowOfShiftToPublish = WorkScheduleOverviewPublishedShift.FromUnassignedShift(shift, date);
    }
    else
    {
      WorkScheduleRow unassignedRowCreatedFromPublishing = null;
      if (publishOptions.UnassignedRowId.HasValue)
      {
        unassignedRowCreatedFromPublishing = GetExistingUnassignedRowWithShift(publishOptions.UnassignedRowId.Value, shift, date, t);
        ValidateShiftTypeLocationMatchesRow(shift, unassignedRowCreatedFromPublishing, t);
      }
      else
      {
        unassignedRowCreatedFromPublishing = SaveNewUnassignedRowWithShift(shift, date, GetShiftTypeLocationId(shift.ShiftTypeId, t), t);
      }
      // The published shift for an employee's shift also refers to the copy on the unassigned row,
      // read from the first shift of its first day.
      rowOfShiftToPublish = WorkScheduleOverviewPublishedShift.FromEmployeeShift(shift, unassignedRowCreatedFromPublishing.Days[0].Shifts[0], date);
      rowsToUpdate.Add(unassignedRowCreatedFromPublishing);
    }

    //Add publish target
    rowOfShiftToPublish = GetPublishedShiftRecipientRelatedData(publishOptions, validSelectedPositionIds, positionsToNotify, rowOfShiftToPublish);

    //Add filters for published audits
    rowOfShiftToPublish.Skills = publishOptions.Skills;
    rowOfShiftToPublish.Departments = publishOptions.Departments;
    rowOfShiftToPublish.EmployeeListingStatuses = publishOptions.EmployeeListingStatuses;

    //Save the published shift
    AddPublishedShiftsWithDependencies([rowOfShiftToPublish], t);
    // The saved published shift is set on the caller's shift object as well as being stored.
    shift.OverviewData.PublishedShift = rowOfShiftToPublish;

    //Create filters for the overview
    var filters = new WorkScheduleFilters
    {
      RowIds = rowsToUpdate.Select(x => x.Id).ToList(),
      StartDate = date,
      EndDate = date
    };
    // Rows are read back after the save so the result shows the published shift data as stored.
    return new WorkScheduleOverviewRowsChangeResult(_workScheduleOverviewService.ListWorkScheduleOverviews(filters, t));
  }

  /// <summary>
  /// If no positions are selected then set the publish target as all. Otherwise publish to the selected target
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static WorkScheduleOverviewPublishedShift GetPublishedShiftRecipientRelatedData(PublishShiftOptions publishOptions, List<long> validSelectedPositionIds, List<NotificationModel> positionsToNotify, WorkScheduleOverviewPublishedShift shiftToPublish)
  {
    // The choice depends on the options' selected ids, not on the validated list, so a selection
    // where no id passes validation still gives an empty recipient list and is not published to
    // all.
    if (publishOptions.SelectedPositionIds.Any())
    {
      // A selected position is flagged for notification only when it also appears in
      // positionsToNotify.
      shiftToPublish.Recipients = validSelectedPositionIds.Select(positionId => new WorkScheduleOverviewPublishedShiftRecipient(shiftToPublish.Id, positionId, positionsToNotify.Find(position => positionId == position.PositionId) != null, false)).ToList();
    }
    else
    {
      // When published to all, the recipients are exactly the positions to notify, and each one is
      // flagged for notification.
      shiftToPublish.IsPublishedToAll = true;
      shiftToPublish.Recipients = positionsToNotify.Select(position => new WorkScheduleOverviewPublishedShiftRecipient(shiftToPublish.Id, position.PositionId, true, false)).ToList();
    }
    return shiftToPublish;
  }

  /// <summary>
  /// only user who publishes and user to whom replaced shift is asigned are able to change publised shift info.
  /// </summary>
  /// <param name="publishedShiftId"></param>
  /// <param name="t"></param>
  /// <returns></returns>
  /// <exception cref="ValidationException"></exception>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private (WorkScheduleRow ShiftRow, WorkScheduleRow OriginalShiftRow) GetRowsAffectedByPublishedShiftIdWithValidation(long publishedShiftId, ITransactionHelper t)
  {
    var filters = new WorkScheduleFilters
    {
      PublishedShiftIds = [publishedShiftId]
    };

    /**** While this should be unnecessary since the overview already filters down to the shiftRow - the provided
     **** publishedShiftId it doesn't hurt to filter it additionally on a service level as well in case the mapping
     **** should change sometime in the future ****/
    var allRows = _workScheduleOverviewSqlDb.ListOverviewRowsWithRelationsForUserAndFilters(filters, t);
    // The first day's first shift must carry the published shift, so a row whose Days or Shifts
    // are empty, or whose shift has no published shift, makes this lookup throw rather than be
    // skipped.
    var shiftRow = allRows.Find(row => row.Days[0].Shifts[0].OverviewData.PublishedShift.Id == publishedShiftId);
    // A row holds the original shift only when it has exactly two days and the second day's first
    // shift points to this published shift; a single-day row is never taken as the original here.
    var originalShiftRow = allRows.Find(row => 2 == row.Days.Count && row.Days[1].Shifts[0].OverviewData.PublishedShift.Id == publishedShiftId);

    if (shiftRow == null)
    {
      throw new ValidationException(WinTid.WinTid_ShiftPlan_ShiftDoesNotExist);
    }

    // After filtering, only the days whose every shift belongs to this published shift remain, so
    // later code can use Days[0] as the published day.
    FilterRowDaysToPublishedShift(shiftRow, publishedShiftId);
    if (originalShiftRow != null)
    {
      FilterRowDaysToPublishedShift(originalShiftRow, publishedShiftId);
    }

    ValidatePositionsOfReplacementAndOriginalRows(shiftRow, originalShiftRow, t);
    return (shiftRow, originalShiftRow);
  }

  /// <summary>
  /// Removes days from the row which don't hold the provide <paramref name="publishedShiftId"/>
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static void FilterRowDaysToPublishedShift(WorkScheduleRow row, long publishedShiftId)
  {
    // A null row, null Days or an empty Days list is left as it is.
    if (row?.Days == null || row.Days.Count == 0) return;
    // A day with no shifts is dropped, and so is a day where even one shift belongs to another
    // published shift.
    row.Days = row.Days
        .Where(day => day.Shifts.Count > 0 &&
                      day.Shifts.TrueForAll(t => t.OverviewData.PublishedShift.Id == publishedShiftId))
        .ToList();
  }

  /// <summary>
  /// Fetch existing unassigned row, check for shift on date and if so throw an exception
  /// </summary>
  /// <param name="unassignedRowId">The id of the row to add the shift onto</param>
  /// <param name="shift">The shift which will just be copied on to the existing unassigned row</param>
  /// <param name="date">The date for which the unassigned row will be created</param>
  /// <param name="t"></param>
  /// <returns></returns>
  /// <exception cref="InvalidOperationException"><paramref name="unassignedRowId"/> does not exist as an unassigned row</exception>
  /// <exception cref="ValidationException">The <paramref name="unassignedRowId"/> already has a shift on <paramref name="date"/>.</exception>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleRow GetExistingUnassignedRowWithShift(
      long unassignedRowId,
      WorkScheduleShift shift,
      DateTime date,
      ITransactionHelper t)
  {
    var filters = new WorkScheduleFilters
    {
      RowIds = [unassignedRowId],
      StartDate = date,
      EndDate = date
    };

    // The first row is taken, which is the requested row if it exists, since only its id is in the
    // filter.
    var rowToAddShiftOn = _workScheduleOverviewService.ListWorkScheduleOverviews(filters, t).FirstOrDefault();
    if (rowToAddShiftOn == null)
    {
      throw new InvalidOperationException("The unassigned row to set this shift onto does not exist");
    }
    // The filter covers only this date, so any returned day means the row already has a day on
    // that date.
    if (rowToAddShiftOn.Days.Any())
    {
      throw new ValidationException("The unassigned row already contains a shift on this date")
      {
        ResourceName = "CantAddShiftOnDayAsShiftExists"
      };
    }
    var newDay = GetNewWorkScheduleDayForShift(shift, date);
    newDay.RowId = rowToAddShiftOn.Id;
    rowToAddShiftOn.Days.Add(newDay);

    // The row already exists, so only its new day, shift and tasks need to be added.
    AddNewRowsWithDaysShiftsAndTasks([rowToAddShiftOn], null, t);

    return rowToAddShiftOn;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleRow SaveNewUnassignedRowWithShift(WorkScheduleShift shift, DateTime date, int? locationId, ITransactionHelper t)
  {
    // A null position id gives a row of type Unassigned.
    var newRow = GetNewRowForPositionWithShiftOnDate(null, shift, date);
    newRow.LocationId = locationId;
    //Save the unassigned row
    AddNewRowsWithDaysShiftsAndTasks([newRow], null, t);
    return newRow;
  }

  /// <summary>
  /// Find or create row via <paramref name="positionId"/>, <paramref name="date"/> and <paramref name="schemeOverride"/> and set the given shift as the shift of its day
  /// </summary>
  /// <param name="positionId">The employee to add the shift to</param>
  /// <param name="shift">The shift to add to the employee</param>
  /// <param name="date">The date from which row has to have a shift</param>
  /// <param name="schemeOverride">Override the scheme applied</param>
  /// <param name="t">The transaction helper, if any</param>
  /// <returns></returns>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleRow SaveAndGetExistingOrNewRowForPositionWithShiftOnDate(long positionId, WorkScheduleShift shift, DateTime date, int? schemeOverride, ITransactionHelper t)
  {
    var filters = new WorkScheduleFilters
    {
      PositionIds = [positionId],
      StartDate = date,
      EndDate = date,
      ManualSchemeOverride = schemeOverride
    };

    var positionsRow = _workScheduleOverviewService.ListWorkScheduleOverviews(filters, t).FirstOrDefault();

    // First check whether the position has a row, and if it does whether it has any days
    if (positionsRow == null || positionsRow.Days.Count == 0)
    {
      positionsRow = SaveAndGetRowForPositionWithShiftOnDateWhenSomeDataIsMissing(positionId, shift, date, t, filters, positionsRow);
    }
    else
    {
      UpdateShiftOnRow(shift, positionsRow);
      // A row that already exists is saved here only when a scheme override is given.
      if (filters.ManualSchemeOverride.HasValue)
      {
        _workScheduleOverviewService.SaveWorkScheduleOverviewsWithOutCallingChangeListener([positionsRow], filters, t, true);
      }
    }
    return positionsRow;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleRow SaveAndGetRowForPositionWithShiftOnDateWhenSomeDataIsMissing(long positionId, WorkScheduleShift shift, DateTime date, ITransactionHelper t, WorkScheduleFilters filters, WorkScheduleRow positionsRow)
  {
    if (positionsRow == null)
    {
      positionsRow = GetNewRowForPositionWithShiftOnDate(positionId, shift, date);
    }
    else // If it does not have any days, then add a new day to the row
    {
      var newDay = GetNewWorkScheduleDayForShift(shift, date);
      positionsRow.Days.Add(newDay);
    }
    _workScheduleOverviewService.SaveWorkScheduleOverviewsWithOutCallingChangeListener([positionsRow], filters, t,skipSchedulingAuditLog:true);
    return positionsRow;
  }

  /// <summary>
  /// Find existing shift on date and modify its information with the <paramref name="shift"/>
  /// </summary>
  /// <param name="shift">This shifts info will be "added" on top of the existing shifts info.</param>
  /// <param name="positionsRow">The row the shift exists on.</param>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static void UpdateShiftOnRow(
      WorkScheduleShift shift,
      WorkScheduleRow positionsRow)
  {
    // Only the first shift of the day is updated; any other shifts on that day are left unchanged.
    var shiftOnDate = positionsRow.Days[0].Shifts[0];
    // A day that already holds one side of a replacement cannot take another substitution.
    if (shiftOnDate.IsReplacementShift || shiftOnDate.IsOriginalShift)
    {
      throw new ValidationException(WinTid.NotAllowedToAddSubstitutionOnADayWithExistingShift);
    }
    shiftOnDate.ShiftTypeId = shift.ShiftTypeId;
    // The tasks are copied with new ids and related to the existing shift
    shiftOnDate.OverviewData.Tasks = shift.OverviewData.Tasks.Select(task =>
      {
        var orderDataTask = task.Copy();
        orderDataTask.SetNewId(-1);
        orderDataTask.ShiftId = shiftOnDate.Id;
        return orderDataTask;
      })
      .ToList();
  }

  /// <summary>
  /// Create a new <see cref="WorkScheduleRow"/> and add the individual days in the list
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleRow GetNewRowForPositionWithShiftOnDate(long? positionId, WorkScheduleShift shift, DateTime date)
  {
    var day = GetNewWorkScheduleDayForShift(shift, date);
    return new WorkScheduleRow
    {
      PositionId = positionId,
      Type = positionId is null ? WorkScheduleRowType.Unassigned : WorkScheduleRowType.Employee,
      Days = [day]
    };
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private WorkScheduleDay GetNewWorkScheduleDayForShift(WorkScheduleShift shift, DateTime date)
  {
    // Each new day gets its own copy of the shift, so the source shift's collections are not
    // changed while a caller may still be iterating over them.
    var copyOfShift = shift.Copy(); //We need to do a copy in case someone are going to iterate over the source shift (ie "It causes modified collection exception")
    return new WorkScheduleDay
    {
      OverviewData = new DayOverviewData
      {
        Date = date
      },
      Shifts = [copyOfShift]
    };
  }

  #endregion
}
