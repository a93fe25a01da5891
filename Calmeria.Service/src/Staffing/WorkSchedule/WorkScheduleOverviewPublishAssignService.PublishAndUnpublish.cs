/*
 * Publishes a work-schedule shift to replacement candidates and undoes that publication, with
 * helpers that save new shift days into per-position rows before they are published. PublishShift
 * loads the row holding the shift by its id and checks the day, the shift and approved days. It
 * takes recipients from the valid replacements, creates the published shift, notifies employees
 * and writes audit entries, then calls the change listener. UnpublishShift resolves the published
 * shift's row and the original shift's row, deletes the published shift with its relations, clears
 * the link on the original shift, saves the affected rows and logs one audit entry. Database work
 * runs inside DataHelper.TransactionWrapper, and the public overloads pass a null transaction to
 * the internal ones.
 */
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Notification;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Staffing.WorkSchedule
{
	public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
	{
		/// <summary>
		/// Builds temporary unassigned rows, one per PositionId, each holding only the dates of its
		/// shifts, so the shared approved-day check can run on shifts that are not saved yet. For
		/// example, shifts for position 5 on two dates and position 7 on one date give two rows
		/// with two days and one day.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void ValidateShiftsToPublishDontContainApprovedDays(List<ShiftToSaveAndPublish> shiftsToPublish, ITransactionHelper t)
		{
			List<WorkScheduleRow> rows = new List<WorkScheduleRow>();

			foreach (IGrouping<long, ShiftToSaveAndPublish> item in shiftsToPublish.GroupBy(x => x.PositionId))
			{
				WorkScheduleRow workScheduleRow = new WorkScheduleRow
				{
					PositionId = item.Key,
					Type = WorkScheduleRowType.Unassigned,
					Days = (from x in item
						select new WorkScheduleDay
						{
							// Only the date is copied, because the approved-day check is given
							// nothing else from these days.
							OverviewData = new DayOverviewData
							{
								Date = x.Day.OverviewData.Date
							}
						}).ToList()
				};
				rows.Add(workScheduleRow);
			}

			ValidateRowsDontContainApprovedDays(rows, t);
		}

		/// <summary>
		/// Groups rows by Id and keeps the first row of each group, mutating it so that its Days
		/// become the union of every group member's Days. Distinct uses WorkScheduleDay equality,
		/// which is reference equality unless the type overrides Equals, so two day objects with
		/// the same date from different row instances can both survive.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static List<WorkScheduleRow> MergeRowsById(List<WorkScheduleRow> rows)
		{
			List<WorkScheduleRow> list = new List<WorkScheduleRow>();

			foreach (IGrouping<long, WorkScheduleRow> item in rows.GroupBy(x => x.Id))
			{
				WorkScheduleRow workScheduleRow = item.First();
				workScheduleRow.Days = item.SelectMany((WorkScheduleRow x) => x.Days).Distinct().ToList();
				list.Add(workScheduleRow);
			}

			return list;
		}

		/// <summary>
		/// Null or empty input returns an empty list before any listing or saving happens.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<ShiftToSaveAndPublish> SaveShiftsToPublish(List<ShiftToSaveAndPublish> shiftInfoToSave, ITransactionHelper t)
		{
			if (shiftInfoToSave.IsNullOrEmpty())
			{
				return new List<ShiftToSaveAndPublish>();
			}

			shiftInfoToSave.ForEach(delegate(ShiftToSaveAndPublish x)
			{
				x.Validate();
				return;
			});
			// The load covers the whole span: dates on the 3rd and 10th load days 3 to 10 for the
			// involved positions, but only the dates named by entries are replaced.
			DateTime startDate = shiftInfoToSave.Min((ShiftToSaveAndPublish x) => x.Day.OverviewData.Date);
			DateTime endDate = shiftInfoToSave.Max((ShiftToSaveAndPublish x) => x.Day.OverviewData.Date);
			WorkScheduleFilters workScheduleFilters = new WorkScheduleFilters
			{
				PositionIds = shiftInfoToSave.Select((ShiftToSaveAndPublish x) => x.PositionId).Distinct().ToList(),
				StartDate = startDate,
				EndDate = endDate
			};

			// ToDictionary throws on a duplicate PositionId and .Value throws on a row with no
			// PositionId, so the listing must return at most one row per position, each with a
			// position.
			Dictionary<long, WorkScheduleRow> existingRows = ListWorkScheduleOverviews(workScheduleFilters, t).ToDictionary((WorkScheduleRow x) => x.PositionId.Value, (WorkScheduleRow x) => x);
			Dictionary<long, WorkScheduleRow> dictionary = GetRowsToSaveWithShiftDayAdded(existingRows, shiftInfoToSave);
			// The save receives the same row objects that GetShiftsToPublishAfterSaving reads
			// next, so the shift ids it reads must be present on those objects after this call.
			_workScheduleOverviewService.SaveWorkScheduleOverviewsWithOutCallingChangeListener(dictionary.Values.ToList(), workScheduleFilters, t, true);
			return GetShiftsToPublishAfterSaving(shiftInfoToSave, dictionary);
		}

		/// <summary>
		/// For each requested shift, looks up its position's saved row, finds the day by date and
		/// uses that day's first shift id as the ShiftId. The dictionary indexer throws if the
		/// position is missing, and Shifts[0] requires at least one shift on the saved day. Options
		/// are copied, then custom content and selected positions are set explicitly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<ShiftToSaveAndPublish> GetShiftsToPublishAfterSaving(List<ShiftToSaveAndPublish> shiftInfoToSave, Dictionary<long, WorkScheduleRow> savedRows)
		{
			List<ShiftToSaveAndPublish> list = new List<ShiftToSaveAndPublish>();

			foreach (ShiftToSaveAndPublish shiftToPublish in shiftInfoToSave)
			{
				WorkScheduleDay day = savedRows[shiftToPublish.PositionId].Days.Find((WorkScheduleDay x) => x.OverviewData.Date == shiftToPublish.Day.OverviewData.Date);
				long id = day.Shifts[0].Id;
				list.Add(new ShiftToSaveAndPublish
				{
					PositionId = shiftToPublish.PositionId,
					PublishOptions = new PublishShiftOptions(shiftToPublish.PublishOptions)
					{
						ShiftId = id,
						CustomNotificationContent = shiftToPublish.PublishOptions.CustomNotificationContent,
						SelectedPositionIds = shiftToPublish.PublishOptions.SelectedPositionIds
					},
					Day = day
				});
			}

			return list;
		}

		/// <summary>
		/// Mutates existingRows by adding new rows for unknown positions, and mutates each row's
		/// Days. Returns only the rows touched by the entries, keyed by position.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Dictionary<long, WorkScheduleRow> GetRowsToSaveWithShiftDayAdded(Dictionary<long, WorkScheduleRow> existingRows, List<ShiftToSaveAndPublish> shiftsToSave)
		{
			Dictionary<long, WorkScheduleRow> dictionary = new Dictionary<long, WorkScheduleRow>();

			foreach (ShiftToSaveAndPublish entry in shiftsToSave)
			{
				WorkScheduleRow row;
				if (!existingRows.TryGetValue(entry.PositionId, out row))
				{
					row = new WorkScheduleRow
					{
						PositionId = entry.PositionId,
						Type = WorkScheduleRowType.Unassigned,
						Days = new List<WorkScheduleDay>()
					};
					// Registering the new row lets a later entry for the same position reuse it
					// instead of creating a second row.
					existingRows.Add(row.PositionId.Value, row);
				}
				// For a new row this is whatever Id the freshly created object holds.
				entry.Day.RowId = row.Id;
				WorkScheduleDay workScheduleDay = row.Days.Find((WorkScheduleDay x) => x.OverviewData.Date == entry.Day.OverviewData.Date);
				// Replacing by date keeps one day per date on a row; if two entries share a
				// position and date, the later entry wins.
				if (workScheduleDay != null)
				{
					row.Days.Remove(workScheduleDay);
				}
				row.Days.Add(entry.Day);
				if (!dictionary.ContainsKey(row.PositionId.Value))
				{
					dictionary.Add(row.PositionId.Value, row);
				}
			}

			return dictionary;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public WorkScheduleOverviewRowsChangeResult PublishShift(PublishShiftOptions publishOptions)
		{
			return PublishShift(publishOptions, null);
		}

		/// <summary>
		/// Options are validated before the transaction opens. skipAuditLog lets an internal caller
		/// suppress the audit entries.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal WorkScheduleOverviewRowsChangeResult PublishShift(PublishShiftOptions publishOptions, ITransactionHelper transaction, bool skipAuditLog = false)
		{
			ValidatePublishShiftOptions(publishOptions);

			return DataHelper.TransactionWrapper(transaction, delegate(ITransactionHelper t)
			{
				ValidateUserHasAccessToDepartments(publishOptions.Departments, t);
				// The listing is filtered by one shift id, and the code treats the first row's
				// first day's first shift as the requested shift.
				WorkScheduleRow workScheduleRow = ListWorkScheduleOverviews(new WorkScheduleFilters
				{
					ShiftIds = new List<long>
					{
						publishOptions.ShiftId
					}
				}, t).FirstOrDefault();
				WorkScheduleDay workScheduleDay = workScheduleRow?.Days[0];
				WorkScheduleShift workScheduleShift = workScheduleDay?.Shifts[0];

				// A missing row, day or shift all end in the same does-not-exist error.
				if (workScheduleShift == null)
				{
					throw new ValidationException(Resources.WinTid.WinTid_ShiftPlan_ShiftDoesNotExist);
				}

				workScheduleDay.ValidateShiftCanBePublishedOnDay();
				workScheduleShift.ValidateShiftCanBePublished();
				ValidateRowDoesntContainApprovedDays(workScheduleRow, t);
				List<ReplacementModel> validReplacements = ListValidReplacements(workScheduleDay.OverviewData.Date, publishOptions, t);
				// Recipients come from the valid replacements for the shift's date.
				// publishOptions.SelectedPositionIds is used further down only to label the
				// recipient mode in the audit data.
				List<long> selectedPositionIds = validReplacements.Select((ReplacementModel rep) => rep.PositionId).ToList();
				List<NotificationModel> employeesToNotify = _shiftNotificationService.ListEmployeesToNotifyOfPublishedShift(new NotificationListingOptions
				{
					ShiftId = publishOptions.ShiftId,
					Filters = new NotificationFilters
					{
						Date = workScheduleDay.OverviewData.Date,
						DepartmentIds = publishOptions.Departments,
						SelectedPositionIds = selectedPositionIds,
						Skills = publishOptions.Skills
					}
				}, t);
				// The published shift is created before the status removal and notifications.
				WorkScheduleOverviewRowsChangeResult workScheduleOverviewRowsChangeResult = CreateAndGetPublishedShiftForSelectedPositions(publishOptions, workScheduleRow, workScheduleShift, selectedPositionIds, employeesToNotify, t);

				_workScheduleOverviewService.RemoveShiftStatus(workScheduleShift.Id, t);

				if (publishOptions.SendNotifications)
				{
					_shiftNotificationService.NotifyEmployeesOfPublishedShift(workScheduleShift, employeesToNotify, publishOptions.CustomNotificationContent, t);
				}
				if (!skipAuditLog)
				{
					DateTime date = workScheduleDay.OverviewData.Date;
					// Reads the new published shift id from the result's first row, day and shift,
					// so the result must carry the published shift there.
					long publishedShiftId = workScheduleOverviewRowsChangeResult.Rows[0].Days[0].Shifts[0].OverviewData.PublishedShift.Id;
					ShiftTypeCargo shiftTypeCargo = GetShiftTypeCargo(workScheduleShift.ShiftTypeId, t);
					string shiftTypeName = shiftTypeCargo?.Name ?? workScheduleShift.ShiftTypeId.ToString();
					string locationName = GetLocationName(shiftTypeCargo, t);
					string publishRecipientMode = (publishOptions.SelectedPositionIds?.Count > 0) ? "Selection" : "EveryoneMatching";
					Dictionary<AuditLogDataKey, List<AuditLogCargoData>> logData = BuildPublishAuditData(publishOptions.ShiftId, publishedShiftId, date, workScheduleShift.ShiftTypeId, shiftTypeName, !string.IsNullOrEmpty(publishOptions.CustomNotificationContent), publishRecipientMode, locationName);
					List<AuditLogCargo> auditLogEntries = new List<AuditLogCargo>();

					// Writes one entry per valid replacement, identified by position and by
					// employee when EmployeeId is above zero. Three replacements give three
					// entries sharing the same logData; with none, a single entry is logged under
					// the internal system identity.
					if (validReplacements?.Count > 0)
					{
						foreach (ReplacementModel item in validReplacements)
						{
							AuditIdentity auditIdentity = AuditIdentity.FromPosition(item.PositionId, (item.EmployeeId > 0) ? item.EmployeeId : null);
							auditLogEntries.Add(AuditLogService.CreateAuditLogEntry(auditIdentity, AuditEventType.WorkScheduleOverviewShiftPublished, logData, date));
						}
					}
					else
					{
						AuditIdentity auditIdentity2 = AuditIdentity.InternalSystemIdentity(InternalSystemEnum.WinTidIntegrationService);
						auditLogEntries.Add(AuditLogService.CreateAuditLogEntry(auditIdentity2, AuditEventType.WorkScheduleOverviewShiftPublished, logData, date));
					}

					_auditLogService.SaveNewLogEntriesInList(auditLogEntries, t);
				}

				// Runs last, after every write, inside the same transaction.
				CallChangeListenerAndSaveDataMonitor(workScheduleOverviewRowsChangeResult, t, WinTidDataType.StaffingShift);
				return workScheduleOverviewRowsChangeResult;
			});
		}

		/// <summary>
		/// Looks up the shift type's location before checking the row, so the lookup runs even when
		/// the row is null. A null row or a row without a location fails first. Row location 4 with
		/// shift type location 4 passes, while 6 against 4 fails.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void ValidateShiftTypeLocationMatchesRow(WorkScheduleShift shift, WorkScheduleRow unassignedRow, ITransactionHelper t)
		{
			int shiftTypeLocationId = GetShiftTypeLocationId(shift.ShiftTypeId, t);

			if (unassignedRow?.LocationId == null)
			{
				throw new ValidationException("Can't publish or unpublish to this row - it has no location.");
			}

			if (unassignedRow?.LocationId != shiftTypeLocationId)
			{
				throw new ValidationException("The location of the shift type does not match the provided location");
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public WorkScheduleOverviewRowsChangeResult UnpublishShift(long publishedShiftId)
		{
			return UnpublishShift(publishedShiftId, null);
		}

		/// <summary>
		/// Unlike PublishShift, this overload does no validation before the transaction opens.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal WorkScheduleOverviewRowsChangeResult UnpublishShift(long publishedShiftId, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, delegate(ITransactionHelper t)
			{
				(WorkScheduleRow, WorkScheduleRow) rowsAffectedByPublishedShiftIdWithValidation = GetRowsAffectedByPublishedShiftIdWithValidation(publishedShiftId, t);
				// The first row holds the published shift. The second holds the original shift and
				// may be null, as the check further down allows.
				var (workScheduleRow, originalShiftRow) = rowsAffectedByPublishedShiftIdWithValidation;
				WorkScheduleShift workScheduleShift = workScheduleRow.Days[0].Shifts[0];
				workScheduleShift.ValidateShiftCanBeUnpublished();
				ValidateRowDoesntContainApprovedDays(originalShiftRow, t);
				DateTime date = workScheduleRow.Days[0].OverviewData.Date;
				int shiftTypeId = workScheduleShift.ShiftTypeId;
				// Falls back to the published shift's own Id when it has no OriginalShiftId. The
				// value is used only in the audit data.
				long workScheduleShiftId = workScheduleShift.OverviewData.PublishedShift.OriginalShiftId ?? workScheduleShift.Id;
				// The shift type details are read before the deletion and are used only for the
				// audit entry.
				ShiftTypeCargo shiftTypeCargo = GetShiftTypeCargo(shiftTypeId, t);
				string shiftTypeName = shiftTypeCargo?.Name ?? shiftTypeId.ToString();
				_workScheduleOverviewSqlDb.DeletePublishedShiftWithRelations(workScheduleShift.OverviewData.PublishedShift.Id, t);
				if (originalShiftRow != null)
				{
					// Clears the in-memory link so the original row passed to the save below no
					// longer references the deleted published shift.
					originalShiftRow.Days[0].Shifts[0].OverviewData.PublishedShift = null;
				}
				WorkScheduleOverviewRowsChangeResult workScheduleOverviewRowsChangeResult = DeleteShiftFromRowAndSaveAffectedRows(workScheduleRow, originalShiftRow, null, t);
				// The date is stored as year-month-day text so audit entries read the same
				// whatever the culture.
				Dictionary<AuditLogDataKey, List<AuditLogCargoData>> argsDict = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
				{
					{
						AuditLogDataKey.PublishedShiftId,
						new List<AuditLogCargoData>
						{
							new AuditLogCargoData(publishedShiftId.ToString())
						}
					},
					{
						AuditLogDataKey.WorkScheduleShiftId,
						new List<AuditLogCargoData>
						{
							new AuditLogCargoData(workScheduleShiftId.ToString())
						}
					},
					{
						AuditLogDataKey.Date,
						new List<AuditLogCargoData>
						{
							new AuditLogCargoData(date.ToString("yyyy-MM-dd"))
						}
					},
					{
						AuditLogDataKey.ShiftTypeId,
						new List<AuditLogCargoData>
						{
							new AuditLogCargoData(shiftTypeId.ToString())
						}
					},
					{
						AuditLogDataKey.ShiftTypeName,
						new List<AuditLogCargoData>
						{
							new AuditLogCargoData(shiftTypeName)
						}
					}
				};
				string locationName = GetLocationName(shiftTypeCargo, t);

				// The Location key is added only when a name was found.
				if (!string.IsNullOrEmpty(locationName))
				{
					argsDict[AuditLogDataKey.Location] = new List<AuditLogCargoData>
					{
						new AuditLogCargoData(locationName)
					};
				}
				// Unpublishing always logs a single entry under the internal system identity,
				// unlike publishing, which logs one entry per replacement.
				AuditLogCargo logEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.WinTidIntegrationService), AuditEventType.WorkScheduleOverviewShiftUnpublished, argsDict, date);
				_auditLogService.SaveNewLogEntry(logEntry, t);
				CallChangeListenerAndSaveDataMonitor(workScheduleOverviewRowsChangeResult, t, WinTidDataType.StaffingShift);
				return workScheduleOverviewRowsChangeResult;
			});
		}

		/// <summary>
		/// Passes a null transaction to the internal overload.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public WorkScheduleOverviewRowsChangeResult UnassignFromShift(long publishedShiftId)
		{
			return UnassignFromShift(publishedShiftId, null);
		}
	}
}
