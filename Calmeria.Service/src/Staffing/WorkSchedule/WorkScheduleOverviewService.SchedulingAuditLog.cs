using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Cargo.Ansatt;
using Calmeria.Service.Ansatt;

namespace Calmeria.Service.Staffing.WorkSchedule
{
	public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
	{
		/// <summary>
		/// Logs audit log entries for all position shift changes (added, deleted, updated) and related scheme changes.
		/// Pairs highly probable add+delete (move) transactions into move audit entries.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void LogSchedulingAuditEvents(OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
		{
			if (!schemeInfo.PositionInfoMap.Any())
			{
				return;
			}

			// Build Dictionaries for shift type names and employee IDs to avoid repeated service calls
			var shiftTypeNamesCache = new Dictionary<int, string>();
			// Both caches live for a single call only, so names and employees are looked up fresh
			// each time.
			var employeePositionCache = new Dictionary<long, int?>();

			// Collect all deletions and additions across all positions
			var allDeletions = new List<(long PositionId, OverviewDayChange Change)>();
			var allAdditions = new List<(long PositionId, OverviewDayChange Change)>();

			foreach (var kvp in schemeInfo.PositionInfoMap)
			{
				long positionId = kvp.Key;
				var positionMap = kvp.Value;

				foreach (var deleted in positionMap.DeletedDays)
				{
					allDeletions.Add((positionId, deleted));
				}

				foreach (var added in positionMap.AddedDays)
				{
					allAdditions.Add((positionId, added));
				}
			}

			// Pair deletions and additions based on highly probable move transactions
			var pairedDeletionIndices = new HashSet<int>();
			var pairedAdditionIndices = new HashSet<int>();
			var pairedMoves = new List<(long DeletionPositionId, long AdditionPositionId, OverviewDayChange BeforeChange, OverviewDayChange AfterChange)>();

			// A deletion pairs with an addition only when it is the sole deletion of its shift
			// type on that date and exactly one unpaired addition of that shift type and date sits
			// on another position. For example, one deletion of shift 7 on a date plus additions
			// of shift 7 on that date on positions 2 and 3 stays unpaired, because either addition
			// could be the target.
			for (int i = 0; i < allDeletions.Count; i++)
			{
				var deletion = allDeletions[i];
				// Days without a shift type are never paired, and later they also get no Added or
				// Deleted entry.
				if (!deletion.Change.ShiftTypeId.HasValue)
				{
					continue;
				}

				// Count deletions with this exact shift/date combo
				int deletionCount = 0;
				// This counts every deletion with the same date and shift type, including the
				// current one, so it is always at least 1. Deletions on the same position count
				// too.
				for (int d = 0; d < allDeletions.Count; d++)
				{
					var otherDeletion = allDeletions[d];
					if (otherDeletion.Change.ShiftTypeId.HasValue &&
					    otherDeletion.Change.Date == deletion.Change.Date &&
					    otherDeletion.Change.ShiftTypeId.Value == deletion.Change.ShiftTypeId.Value)
						deletionCount++;
				}

				// Skip if there are multiple deletions for the same date/shift (ambiguous)
				if (deletionCount > 1)
				{
					continue;
				}

				// Find addition with the exact same shift/date combo, different position, not already paired
				var additionMatches = new List<int>();
				for (int j = 0; j < allAdditions.Count; j++)
				{
					// Skipping additions that are already paired keeps an addition from being
					// claimed by two deletions. Because of this check, pairing depends on the
					// order of the deletions.
					if (pairedAdditionIndices.Contains(j))
					{
						continue;
					}

					var addition = allAdditions[j];
					if (addition.Change.ShiftTypeId.HasValue &&
					    addition.PositionId != deletion.PositionId &&
					    addition.Change.Date == deletion.Change.Date &&
					    addition.Change.ShiftTypeId.Value == deletion.Change.ShiftTypeId.Value)
					{
						additionMatches.Add(j);
					}
				}

				// Only pair if there's exactly one addition match
				if (additionMatches.Count == 1)
				{
					int additionIndex = additionMatches[0];
					pairedDeletionIndices.Add(i);
					pairedAdditionIndices.Add(additionIndex);
					pairedMoves.Add((
						deletion.PositionId,
						allAdditions[additionIndex].PositionId,
						deletion.Change,
						allAdditions[additionIndex].Change
					));
				}
			}

			var allAuditLogs = new List<AuditLogCargo>();

			// Create paired move audit entries for matched move transactions
			foreach (var move in pairedMoves)
			{
				// Pairing required equal shift type ids on both sides, so the name looked up from
				// the deletion also applies to the addition.
				string shiftTypeName = GetCachedShiftTypeName(move.BeforeChange.ShiftTypeId!.Value, shiftTypeNamesCache, t);
				int? deletionEmployeeId = GetCachedEmployeeId(move.DeletionPositionId, employeePositionCache, t);
				int? additionEmployeeId = GetCachedEmployeeId(move.AdditionPositionId, employeePositionCache, t);

				// Audit log entry on deletion side: record that employee was shifted TO the addition position
				var beforeData = CreateSchedulingAuditData(move.BeforeChange, shiftTypeName, isBeforeData: true);
				// Each side of a move carries the other position's id, so either entry can be
				// followed to its counterpart.
				beforeData[AuditLogDataKey.ToPositionId] = [new AuditLogCargoData(null, move.AdditionPositionId.ToString())];
				var deletionAuditEntry = AuditIdentity.FromPosition(move.DeletionPositionId, deletionEmployeeId);
				allAuditLogs.Add(AuditLogService.CreateAuditLogEntry(
					deletionAuditEntry,
					AuditEventType.WorkScheduleOverviewShiftMovedFrom,
					beforeData,
					move.BeforeChange.Date));

				// Audit log entry on addition side: record that employee was shifted FROM the deletion position
				var afterData = CreateSchedulingAuditData(move.AfterChange, shiftTypeName, isBeforeData: false);
				afterData[AuditLogDataKey.FromPositionId] = [new AuditLogCargoData(null, move.DeletionPositionId.ToString())];
				var additionAuditEntry = AuditIdentity.FromPosition(move.AdditionPositionId, additionEmployeeId);
				allAuditLogs.Add(AuditLogService.CreateAuditLogEntry(
					additionAuditEntry,
					AuditEventType.WorkScheduleOverviewShiftMovedTo,
					afterData,
					move.AfterChange.Date));
			}

			// Create individual Added/Deleted audit entries for unpaired changes
			foreach (var kvp in schemeInfo.PositionInfoMap)
			{
				long positionId = kvp.Key;
				var positionMap = kvp.Value;

				// Get employee ID once per position
				int? employeeId = GetCachedEmployeeId(positionId, employeePositionCache, t);

				// Unpaired additions
				foreach (var added in positionMap.AddedDays)
				{
					// Paired indices refer to positions in allAdditions, so each day is found
					// again by reference within its position. If no match is found, the index is
					// -1, which never appears in the paired set, so the day is logged as unpaired.
					int addedIndex = allAdditions.FindIndex(a => a.PositionId == positionId && ReferenceEquals(a.Change, added));
					if (pairedAdditionIndices.Contains(addedIndex) || !added.ShiftTypeId.HasValue)
					{
						continue;
					}

					string shiftTypeName = GetCachedShiftTypeName(added.ShiftTypeId.Value, shiftTypeNamesCache, t);
					var auditLogData = CreateSchedulingAuditData(added, shiftTypeName, isBeforeData: false);

					var auditEntry = AuditIdentity.FromPosition(positionId, employeeId);
					allAuditLogs.Add(AuditLogService.CreateAuditLogEntry(
						auditEntry,
						AuditEventType.WorkScheduleOverviewShiftAssigned,
						auditLogData,
						added.Date));
				}

				// Unpaired deletions
				foreach (var deleted in positionMap.DeletedDays)
				{
					// This matches deletions by reference in the same way as additions. A -1
					// result means the day counts as unpaired.
					int deletedIndex = allDeletions.FindIndex(d => d.PositionId == positionId && ReferenceEquals(d.Change, deleted));
					if (pairedDeletionIndices.Contains(deletedIndex) || !deleted.ShiftTypeId.HasValue)
					{
						continue;
					}

					string shiftTypeName = GetCachedShiftTypeName(deleted.ShiftTypeId.Value, shiftTypeNamesCache, t);
					var auditLogData = CreateSchedulingAuditData(deleted, shiftTypeName, isBeforeData: true);

					var auditEntry = AuditIdentity.FromPosition(positionId, employeeId);
					allAuditLogs.Add(AuditLogService.CreateAuditLogEntry(
						auditEntry,
						AuditEventType.WorkScheduleOverviewShiftUnassigned,
						auditLogData,
						deleted.Date));
				}

				// Updates (always standalone - these are changes to existing days)
				foreach (var updated in positionMap.UpdatedDays)
				{
					string beforeShiftName = null;
					if (updated.BeforeShiftTypeId.HasValue)
					{
						beforeShiftName = GetCachedShiftTypeName(updated.BeforeShiftTypeId.Value, shiftTypeNamesCache, t);
					}

					string afterShiftName = null;
					if (updated.ShiftTypeId.HasValue)
					{
						afterShiftName = GetCachedShiftTypeName(updated.ShiftTypeId.Value, shiftTypeNamesCache, t);
					}

					var auditLogData = CreateSchedulingAuditDataForChanged(updated, beforeShiftName, afterShiftName);

					var auditEntry = AuditIdentity.FromPosition(positionId, employeeId);
					allAuditLogs.Add(AuditLogService.CreateAuditLogEntry(
						auditEntry,
						AuditEventType.WorkScheduleOverviewShiftChanged,
						auditLogData,
						updated.Date));
				}
			}

			// Save all audit log entries in a single batch operation
			if (allAuditLogs.Count > 0)
			{
				// Every entry from this call is saved through the same transaction helper in one
				// call. When there are no changes, the save call is skipped.
				_auditLogService.SaveNewLogEntriesInList(allAuditLogs, t);
			}
		}

		/// <summary>
		/// Creates audit log data for a schedule day.
		/// Returns a Dictionary containing Date, ShiftTypeId, ShiftTypeName, MusteringScheme, ProductionScheme, and ManualSchemeOverride.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CreateSchedulingAuditData(OverviewDayChange change, string shiftTypeName, bool isBeforeData = false)
		{
			// Before-data fills only the first value of each AuditLogCargoData and after-data only
			// the second. So a deletion records its values as old and an addition records them as
			// new.
			var auditData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
			{
				{ AuditLogDataKey.Date, [isBeforeData ? new AuditLogCargoData(change.Date.ToString("yyyy-MM-dd"), null) : new AuditLogCargoData(null, change.Date.ToString("yyyy-MM-dd"))] }
			};

			if (change.ShiftTypeId.HasValue)
			{
				string shiftId = change.ShiftTypeId.Value.ToString();
				auditData[AuditLogDataKey.ShiftTypeId] = [isBeforeData ? new AuditLogCargoData(shiftId, null) : new AuditLogCargoData(null, shiftId)];
			}

			if (shiftTypeName != null)
			{
				auditData[AuditLogDataKey.ShiftTypeName] = [isBeforeData ? new AuditLogCargoData(shiftTypeName, null) : new AuditLogCargoData(null, shiftTypeName)];
			}

			if (change.MusteringScheme.HasValue)
			{
				string mustering = change.MusteringScheme.Value.ToString();
				auditData[AuditLogDataKey.MusteringScheme] = [isBeforeData ? new AuditLogCargoData(mustering, null) : new AuditLogCargoData(null, mustering)];
			}

			if (change.ProductionScheme.HasValue)
			{
				string production = change.ProductionScheme.Value.ToString();
				auditData[AuditLogDataKey.ProductionScheme] = [isBeforeData ? new AuditLogCargoData(production, null) : new AuditLogCargoData(null, production)];
			}

			if (change.ManualSchemeOverride.HasValue)
			{
				string manual = change.ManualSchemeOverride.Value.ToString();
				auditData[AuditLogDataKey.SchemeOverrideId] = [isBeforeData ? new AuditLogCargoData(manual, null) : new AuditLogCargoData(null, manual)];
			}

			return auditData;
		}

		/// <summary>
		/// Creates audit log data for a changed schedule day (scheme or shift change).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CreateSchedulingAuditDataForChanged(OverviewDayChange change, string beforeShiftTypeName, string afterShiftTypeName)
		{
			// The date is always written as a new value only. The shift id and shift name carry
			// both old and new values. The scheme fields record only the new value.
			var auditData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
			{
				{ AuditLogDataKey.Date, [new AuditLogCargoData(null, change.Date.ToString("yyyy-MM-dd"))] }
			};

			// The shift id entry is written when either side has a value, so a shift added to or
			// cleared from an existing day still shows up. The missing side stays null.
			if (change.BeforeShiftTypeId.HasValue || change.ShiftTypeId.HasValue)
			{
				auditData[AuditLogDataKey.ShiftTypeId] = [new AuditLogCargoData(change.BeforeShiftTypeId?.ToString(), change.ShiftTypeId?.ToString())];
			}

			if (beforeShiftTypeName != null || afterShiftTypeName != null)
			{
				auditData[AuditLogDataKey.ShiftTypeName] = [new AuditLogCargoData(beforeShiftTypeName, afterShiftTypeName)];
			}

			if (change.MusteringScheme.HasValue)
			{
				auditData[AuditLogDataKey.MusteringScheme] = [new AuditLogCargoData(null, change.MusteringScheme.Value.ToString())];
			}

			if (change.ProductionScheme.HasValue)
			{
				auditData[AuditLogDataKey.ProductionScheme] = [new AuditLogCargoData(null, change.ProductionScheme.Value.ToString())];
			}

			if (change.ManualSchemeOverride.HasValue)
			{
				auditData[AuditLogDataKey.SchemeOverrideId] = [new AuditLogCargoData(null, change.ManualSchemeOverride.Value.ToString())];
			}

			return auditData;
		}

		/// <summary>
		/// Gets the shift type name for a shift type ID, using a cache Dictionary to avoid repeated service calls.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private string GetCachedShiftTypeName(int shiftTypeId, Dictionary<int, string> cache, ITransactionHelper t)
		{
			if (cache.TryGetValue(shiftTypeId, out string cachedName))
			{
				return cachedName;
			}

			// When a shift type is not found, its numeric id is used as the name. The fallback is
			// cached as well, so the service is asked only once per id for each call of the outer
			// method.
			string name = _shiftTypesService.GetShiftTypesCargo(shiftTypeId, t)?.Name ?? shiftTypeId.ToString();
			cache[shiftTypeId] = name;
			return name;
		}

		/// <summary>
		/// Gets the employee ID for a position ID, using a cache Dictionary to avoid repeated lookups.
		/// Returns null if no employee is assigned to the position.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int? GetCachedEmployeeId(long positionId, Dictionary<long, int?> cache, ITransactionHelper t)
		{
			if (cache.TryGetValue(positionId, out int? cachedId))
			{
				return cachedId;
			}

			// A failed employee lookup is only logged and then treated as "no employee". This
			// keeps the audit batch from being aborted.
			try
			{
				var employee = _employeeService.GetEmployeeByPositionId(positionId, t, false);
				int? result = employee?.EmployeeId;
				cache[positionId] = result;
				return result;
			}
			catch (Exception ex)
			{
				_log.Warn($"Failed to look up employee for position {positionId} during audit logging: {ex.Message}");
				// Null is cached after a failure, so a failing position is tried only once for
				// each outer call. TryGetValue still finds a cached null and returns it without a
				// new lookup.
				cache[positionId] = null;
				return null;
			}
		}
	}
}
