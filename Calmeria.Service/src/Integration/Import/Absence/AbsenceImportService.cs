using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Integration.Import;
using Calmeria.DataAccess.Integration;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Fravaer;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using IntegrationAbsenceImportStatusEnum = Calmeria.Cargo.Integration.Import.ImportCargo.IntegrationAbsenceImportStatusEnum;

namespace Calmeria.Service.Integration.Import.Absence
{
	/// <summary>
	/// The two cache dictionaries live on the instance and are keyed by external system id, so one
	/// instance reuses the code mappings for every entry it processes, in intake, batch and manual
	/// runs alike.
	/// </summary>
	public class AbsenceImportService : AbstractService
	{
		/// <summary>
		/// Data access for the queue, its archive and the code-mapping tables; every call below
		/// hands it the transaction the surrounding method is working in.
		/// </summary>
		private readonly AbsenceImportSqlDb _db = new AbsenceImportSqlDb();
		private readonly AvvikService _avvikService = new AvvikService();
		private readonly FravaersPlanService _fravaersplanService = new FravaersPlanService();
		private readonly FravaerskodeService _fravaerskodeService = new FravaerskodeService();
		private readonly EmployeeService _employeeService = new EmployeeService();
		/// <summary>
		/// Per external system id, the internal absence codes that AddNewAnsattAvvikThrowOnError
		/// clears from a new record's period; filled lazily by AbsenceCodesToDelete.
		/// </summary>
		private readonly Dictionary<int, List<int>> _absenceCodesToDeleteBySystem = new Dictionary<int, List<int>>();

		// Dictionary with Key=External System ID, Value=Dictionary<AbsenceCode, Tuple<WintidCode, ToSchedule>
		private readonly Dictionary<int, Dictionary<string, Tuple<int, bool>>> _absenceCodeInBySystem =
			new Dictionary<int, Dictionary<string, Tuple<int, bool>>>();

		/// <summary>
		/// Import absences to receive. Update if they exist by external ID. Cancel if denied.
		/// </summary>
		public void ImportNewAndUpdatedAbsencesFromExternalSystem(List<IntegrationAbsenceImportCargo> importList)
		{
			// Passing null makes the internal overload open, abort on error and finalize its own
			// transaction.
			ImportNewAndUpdatedAbsencesFromExternalSystem(importList, null);
		}

		/// <summary>
		/// Static and shared by all instances; used for entry, catch and exit tracing and for the
		/// debug and error messages below.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceImportService));

		/// <summary>
		/// Import absences to receive. Update if they exist by external ID. Cancel if denied.
		/// </summary>
		internal void ImportNewAndUpdatedAbsencesFromExternalSystem(List<IntegrationAbsenceImportCargo> importList, ITransactionHelper transaction)
		{
			Log.TraceEntry(importList, transaction);
			// When transaction is null the object obtained here belongs to this method: it is
			// aborted in the catch and finalized in the finally, while a caller-supplied
			// transaction is left for the caller to end.
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				// ExternalId is the key that links an incoming row to its queue row and to any
				// stored AnsattAvvikCargo or FravaersPlanCargo record.
				var externalIdList = importList.Select(x => x.ExternalId).ToList();
				
				//Hämta befintliga poster i tabellen för det genererade id:t
				var existingImportEntries = ListReceivedAbsencesByExternalId(externalIdList, t);
				
				// Sets ImportStatus to Updated on incoming rows whose ExternalId already has a
				// queue row or a stored record; every other row keeps the ImportStatus it arrived
				// with.
				RetrieveExistingAbsencesAndSetUpdatedFlag(importList, externalIdList, existingImportEntries, t);

				//Merga riktning från import -> existing
				var updatedImportEntries = importList.Where(x => existingImportEntries.ContainsKey(x.ExternalId)).ToList();
				foreach (var updatedImportEntry in updatedImportEntries)
				{
					var existingImportEntry = existingImportEntries[updatedImportEntry.ExternalId];
					// Only these fields are copied onto the cached queue row; ExternalEmployeeId,
					// ImportSystem and ImportStatus are not copied.
					existingImportEntry.ApprovalStatus = updatedImportEntry.ApprovalStatus;
					existingImportEntry.AbsencePercentage = updatedImportEntry.AbsencePercentage;
					existingImportEntry.ExternalAbsenceCode = updatedImportEntry.ExternalAbsenceCode;
					existingImportEntry.EndDate = updatedImportEntry.EndDate;
					existingImportEntry.StartDate = updatedImportEntry.StartDate;
					existingImportEntry.StatusDate = DateTime.Now;
					existingImportEntry.StatusMessage = "Update received from external system.";
					existingImportEntry.CorrelationId = updatedImportEntry.CorrelationId;
					// Called with t, so the write joins the surrounding transaction rather than
					// opening one of its own.
					UpdateReceivedAbsence(updatedImportEntry, t); //Updatera ursprunglig import post i tabellen.
				}
				
				// Except leaves the incoming rows not selected above, and each becomes a new queue
				// row.
				var newImportEntries = importList.Except(updatedImportEntries).ToList();
				foreach (var newImportEntry in newImportEntries)
				{
					NewReceivedAbsence(newImportEntry, t);
				}
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				// The abort applies only to a transaction this method opened; the bare throw
				// rethrows the same exception to the caller.
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		private void RetrieveExistingAbsencesAndSetUpdatedFlag(List<IntegrationAbsenceImportCargo> importList,
			List<string> externalIdList,  Dictionary<string, IntegrationAbsenceImportCargo> existingImportEntries, ITransactionHelper t)
		{
			
			// Both lookups return dictionaries keyed by ExternalId; only the ExternalId values of
			// the returned records are used here.
			var existingSickLeaves = _avvikService.ListAvvikByExternalIdList(externalIdList, t); //Hämta befintliga på det genererade id:t
			var existingPlannedAbsences = _fravaersplanService.ListPlannedAbsencesByExternalIdList(externalIdList, t);
			// Union drops repeated ids, so an id found both in the queue and in a stored record
			// counts once.
			var externalIdsWithExistingEntries = existingImportEntries.Values.Select(x => x.ExternalId)
				.Union(existingSickLeaves.Values.Select(x => x.ExternalId))
				.Union(existingPlannedAbsences.Values.Select(x => x.ExternalId));

			var updatedSickLeaveEntries = importList.Where(x =>
				externalIdsWithExistingEntries.Any(key => x.ExternalId == key)).ToList();
			// The status is set in place on the caller's objects, so the merge and insert steps
			// that follow write the Updated flag with the row.
			updatedSickLeaveEntries.ForEach(x => x.ImportStatus = IntegrationAbsenceImportStatusEnum.Updated);
		}

		/// <summary>
		/// Process the absence import entries in the input data queue.
		/// </summary>
		public void ProcessIntegrationAbsenceImportEntries()
		{
			ProcessIntegrationAbsenceImportEntries(null);
		}

		/// <summary>
		/// Process the absence import entries in the input data queue.
		/// </summary>
		internal void ProcessIntegrationAbsenceImportEntries(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			// Same ownership rule as the intake method: abort and finalize only when transaction
			// was null.
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try
			{
				// Only rows still New or Updated are picked; rows left with a failed status by an
				// earlier run are not selected by this filter.
				var receivedAbsences = _db.ListReceivedAbsences(new IntegrationAbsenceImportStatusEnum[] { IntegrationAbsenceImportStatusEnum.New, IntegrationAbsenceImportStatusEnum.Updated }, t);
				// Stored records are fetched once for all queued ids and handed to each entry, so
				// per-entry processing does no lookup of its own.
				var existingSickLeavesInWintid = _avvikService.ListAvvikByExternalIdList(receivedAbsences.Keys, t);
				var existingPlannedAbsencesInWintid = _fravaersplanService.ListPlannedAbsencesByExternalIdList(receivedAbsences.Keys, t);

				if (Log.IsDebugEnabled)
				{
					Log.Debug($"Processing integration_absence_import entries. Have {receivedAbsences.Count} entries to process. " +
					          $"Found {existingSickLeavesInWintid.Count} existing absences to update.");
				}

				// Entries run one after another on the same transaction; a failure caught inside a
				// handler is written onto its row and the loop goes on, while an exception raised
				// outside those catch blocks, such as from the employee lookup or archiving,
				// leaves the loop and aborts t when this method owns it.
				foreach (var importEntry in receivedAbsences.Values)
				{
					ProcessIntegrationAbsenceImportEntry(importEntry, existingSickLeavesInWintid, existingPlannedAbsencesInWintid, t);
				}
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Manually import queued entries from the input data queue (integration_absence_import).
		/// </summary>
		/// <param name="externalIdList"></parameter>
		public List<IntegrationAbsenceImportCargo> ManuallyProcessIntegrationAbsenceEntries(List<string> externalIdList)
		{
			return ManuallyProcessIntegrationAbsenceEntries(externalIdList, null);
		}

		/// <summary>
		/// Manually import queued entries from the input data queue (integration_absence_import).
		/// </summary>
		/// <param name="externalIdList"></parameter>
		internal List<IntegrationAbsenceImportCargo> ManuallyProcessIntegrationAbsenceEntries(List<string> externalIdList, ITransactionHelper transaction)
		{
			Log.TraceEntry(externalIdList, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			var results = new List<IntegrationAbsenceImportCargo>();

			try
			{
				// Unlike the batch run, no status filter is passed here; rows are chosen only by
				// the given ExternalIds.
				var queuedEntries = _db.ListReceivedAbsencesByExternalId(externalIdList, t);

				// Holds the stored AnsattAvvikCargo records for the queued ids, the same lookup
				// the batch run keeps in existingSickLeavesInWintid.
				var absencesToImport =
					_avvikService.ListAvvikByExternalIdList(queuedEntries.Keys, t);
				var existingPlannedAbsencesInWintid = _fravaersplanService.ListPlannedAbsencesByExternalIdList(queuedEntries.Keys, t);
				if (Log.IsDebugEnabled)
				{
					Log.Debug($"Attempting manual import of {queuedEntries.Count} entries.");
				}

				foreach (var importEntry in queuedEntries.Values)
				{
					// isManual = true makes each handler write the Manual variants of the Ok and
					// Failed statuses; every returned row is collected so the caller sees each
					// outcome.
					results.Add(ProcessIntegrationAbsenceImportEntry(importEntry, absencesToImport, existingPlannedAbsencesInWintid, t, true));
				}
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(results);
			return results;
		}

		/// <summary>
		/// Manually dismiss queued entries from the input data queue (integration_absence_import).
		/// </summary>
		/// <param name="externalIdList"></parameter>
		/// <param name="userId"></param>
		public void ManuallyDismissIntegrationAbsenceEntries(List<string> externalIdList, string userId)
		{
			ManuallyDismissIntegrationAbsenceEntries(externalIdList, userId, null);
		}

		/// <summary>
		/// Manually dismiss queued entries from the input data queue (integration_absence_import).
		/// </summary>
		/// <param name="externalIdList"></parameter>
		internal void ManuallyDismissIntegrationAbsenceEntries(List<string> externalIdList, string userId, ITransactionHelper transaction)
		{
			Log.TraceEntry(externalIdList, userId, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				var queuedEntries = _db.ListReceivedAbsencesByExternalId(externalIdList, t);

				foreach (var importEntry in queuedEntries.Values)
				{
					// Dismissal touches no stored absence record: the row is archived with
					// ManualDismissed and the user id in its message, then removed from the queue.
					importEntry.ImportStatus = IntegrationAbsenceImportStatusEnum.ManualDismissed;
					importEntry.StatusDate = DateTime.Now;
					importEntry.StatusMessage = "Manually dismissed by " + userId;
					// Archiving comes before deletion and both run on t, so the row reaches the
					// archive before it leaves the queue.
					_db.AddAbsenceImportToArchive(importEntry, t);
					_db.DeleteReceivedAbsence(importEntry.ExternalId, t);
				}
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Process an item in the absence import queue using second arg to prevent search. Must not be public.
		/// </summary>
		/// <param name="importEntry"></param>
		/// <param name="existingSickLeaves"></param>
		/// <param name="existingPlannedAbsences"></param>
		/// <param name="transaction"></param>
		/// <param name="isManual"></parameter>
		internal IntegrationAbsenceImportCargo ProcessIntegrationAbsenceImportEntry(IntegrationAbsenceImportCargo importEntry,
			Dictionary<string, AnsattAvvikCargo> existingSickLeaves,
			Dictionary<string, FravaersPlanCargo> existingPlannedAbsences,
			ITransactionHelper transaction, bool isManual = false)
		{
			Log.TraceEntry(existingSickLeaves, importEntry, transaction, isManual);

			// A null employee is allowed here; it only matters on paths that need a position, so
			// deleting a stored record for a cancelled entry still proceeds without one.
			var employeeCargo = GetEmployeeCargoFromImportCargo(importEntry.ExternalEmployeeId, transaction);
			// Null when the employee is unknown or has no position for the entry's correlation id
			// that is active on StartDate.
			var employeeId = GetPositionIdAtDateForImportCargo(importEntry, employeeCargo);

			// Wording appended to the missing-employee message for new entries; with no
			// CorrelationId it names the same default id that GetPositionIdAtDateForImportCargo
			// searches for.
			string correlationErrorPart = string.IsNullOrEmpty(importEntry.CorrelationId) ? " that would have the default correlation id of __default" : " that would also have a correlation id of " + importEntry.CorrelationId;

			// Four cases: stored record and cancelled deletes it; stored record and not cancelled
			// updates it; no stored record and cancelled is archived as Ok with nothing to delete;
			// otherwise a new record is created.
			if (existingSickLeaves.ContainsKey(importEntry.ExternalId) ||
			    existingPlannedAbsences.ContainsKey(importEntry.ExternalId))
			{
				// An ExternalId present in both dictionaries is handled as a planned absence.
				var existingIsPlannedAbsence = existingPlannedAbsences.ContainsKey(importEntry.ExternalId);

				if (importEntry.IsCancelled)
				{
					// A true return means the handler has already written a failed status and the
					// entry is returned at once; false means success and falls through to the
					// common exit.
					if (DeleteExistingAndCancelledEntry(importEntry, existingSickLeaves, existingPlannedAbsences, transaction, isManual,
						existingIsPlannedAbsence, out var result)) return result;
				}
				else
				{
					if (HandleExistingAndApprovedEntry(importEntry, existingSickLeaves, existingPlannedAbsences, transaction, isManual,
						existingIsPlannedAbsence, employeeCargo, employeeId, out var result)) return result;
				}
			}
			else
			{
				if (importEntry.IsCancelled)
				{
					ArchiveNewAndCancelledEntry(importEntry, transaction, isManual);
				}
				else
				{
					if (HandleNewAndApprovedEntry(importEntry, transaction, isManual, employeeId, correlationErrorPart, employeeCargo, out var result)) return result;
				}
			}

			// Reached on every success path; the returned object carries its Ok status even though
			// its queue row has been deleted.
			Log.TraceExit(importEntry);
			return importEntry;
		}

		/// <summary>
		/// Deletes the stored record matching a cancelled entry and archives the entry; any
		/// exception in the delete, including a failed-interval result rethrown below, becomes a
		/// failed status instead of escaping.
		/// </summary>
		private bool DeleteExistingAndCancelledEntry(IntegrationAbsenceImportCargo importEntry,
			Dictionary<string, AnsattAvvikCargo> existingSickLeaves,
			Dictionary<string, FravaersPlanCargo> existingPlannedAbsences, ITransactionHelper transaction, bool isManual,
			bool existingIsPlannedAbsence, out IntegrationAbsenceImportCargo returnEntry)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug($"{importEntry.ExternalId} has an existing absence, status is {importEntry.ApprovalStatus}. Deleting existing absence.");
			}
			
			try
			{
				if (existingIsPlannedAbsence)
				{
					// These options let the delete act on records whose codes come from an
					// external system and on approved ones; planned absences created by this
					// import are stored with Godkjent = 1.
					var deleteOptions= new AbsenceHandlingOptions()
					{
						CanHandleAbsencesWithExternalCodes = true,
						CanEditApprovedAbsences = true,
					};
					var result = _fravaersplanService.DeleteAbsencePlan(
						existingPlannedAbsences[importEntry.ExternalId],
						transaction, deleteOptions);
					// A save result listing failed intervals is turned back into an exception:
					// only the first interval's exception is rethrown, with its original stack
					// trace kept by ExceptionDispatchInfo, so the catch below treats it like any
					// other failure.
					if (result.IntervalsSavingFailedOn.Count > 0)
					{
						ExceptionDispatchInfo.Capture(result.IntervalsSavingFailedOn[0].Exception).Throw();
					}
				}
				else
				{
					// The single stored record is wrapped in a one-item list to use the list-based
					// delete.
					var deleteResult =
						_avvikService.DeleteSickLeavesInList(
							new List<AnsattAvvikCargo> { existingSickLeaves[importEntry.ExternalId] }, transaction);
					if (deleteResult.IntervalsSavingFailedOn.Count > 0)
					{
						ExceptionDispatchInfo.Capture(deleteResult.IntervalsSavingFailedOn[0].Exception).Throw();
					}
				}
			}
			catch (Exception exception)
			{
				// The failure is written to the queue row rather than rethrown, so a batch or
				// manual loop moves on to the next entry.
				HandleFailedDeletionOfExistingCancelledEntry(importEntry, transaction, isManual, exception);
				Log.TraceExit(importEntry);
				returnEntry = importEntry;
				return true;
			}

			// Runs only when the chosen delete branch finished without an exception.
			ArchiveDeletedCancelledEntryAfterSuccessfulDelete(importEntry, transaction, isManual);

			returnEntry = null;
			return false;
		}

		private void ArchiveDeletedCancelledEntryAfterSuccessfulDelete(IntegrationAbsenceImportCargo importEntry,
			ITransactionHelper transaction, bool isManual)
		{
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus = isManual ? IntegrationAbsenceImportStatusEnum.ManualImportOk : IntegrationAbsenceImportStatusEnum.AutoImportOk;
			importEntry.StatusMessage = "Cancellation of absence with external id = " + importEntry.ExternalId + " processed OK.";
			// The row is copied to the archive with its final status, then removed from the queue
			// so a later batch run does not pick it up again.
			_db.AddAbsenceImportToArchive(importEntry, transaction);
			_db.DeleteReceivedAbsence(importEntry.ExternalId, transaction);

			if (Log.IsDebugEnabled)
			{
				Log.Debug(importEntry.StatusMessage);
			}
		}

		private void HandleFailedDeletionOfExistingCancelledEntry(IntegrationAbsenceImportCargo importEntry,
			ITransactionHelper transaction, bool isManual, Exception e)
		{
			Log.TraceCatch(
				$"Error deleting an existing absence for external_employee_id {importEntry.ExternalEmployeeId} after receiving " +
				$"CANCELLED absence import entry with external id {importEntry.ExternalId}, startdate {importEntry.StartDate.ToShortDateString()}. Entry in integration_absence_import set to FAILED.", e);
			// A failed status leaves the row in the queue but outside the New/Updated filter of
			// the batch run.
			importEntry.ImportStatus =
				isManual ? IntegrationAbsenceImportStatusEnum.ManualImportFailed : IntegrationAbsenceImportStatusEnum.AutoImportFailed;
			importEntry.StatusDate = DateTime.Now;
			// StatusMessage takes the text ErrorUtility derives from the exception.
			importEntry.StatusMessage = ErrorUtility.GetUserMessage(e);
			_db.UpdateReceivedAbsence(importEntry, transaction);
		}

		/// <summary>
		/// Applies an approved change to the stored record with the same ExternalId; the mapping
		/// lookup runs before the try, so a missing mapping gets its own message while update
		/// errors get the exception's message.
		/// </summary>
		private bool HandleExistingAndApprovedEntry(IntegrationAbsenceImportCargo importEntry,
			Dictionary<string, AnsattAvvikCargo> existingSickLeaves,
			Dictionary<string, FravaersPlanCargo> existingPlannedAbsences, ITransactionHelper transaction, bool isManual,
			bool existingIsPlannedAbsence, EmployeeCargo employee, long? positionId, out IntegrationAbsenceImportCargo returnEntry)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug($"{importEntry.ExternalId}: Update of existing absence. Updating existing.");
			}

			// Get the WinTid absence code from the mapping
			int wintidAbsenceCode;
			// The external code is looked up in the per-system cache; only Item1 is used, because
			// the kind of stored record, not the mapping's Item2 flag, decides which update path
			// runs.
			if (AbsenceCodeIn(importEntry.ImportSystem, transaction).TryGetValue(importEntry.ExternalAbsenceCode,
				out Tuple<int, bool> tuple))
			{
				wintidAbsenceCode = tuple.Item1;
			}
			else
			{
				FailUpdateExistingDueToFailedMapping(importEntry, transaction, isManual);
				returnEntry = importEntry;
				return true;
			}

			try
			{
				if (existingIsPlannedAbsence)
				{
					UpdateExistingPlannedAbsenceThrowOnError(importEntry,
						existingPlannedAbsences, transaction, employee, wintidAbsenceCode);
				}
				else
				{
					// The AnsattAvvikCargo path can stop with a failure of its own (no position)
					// and return true without throwing.
					if (UpdateExistingSickleaveThrowOnError(importEntry, existingSickLeaves, transaction, isManual, employee, positionId,
						out returnEntry, wintidAbsenceCode)) return true;
				}
			}
			catch (Exception exception)
			{
				HandleFailedImportOfUpdatedEntry(importEntry, transaction, isManual, exception);
				Log.TraceExit(importEntry);
				returnEntry = importEntry;
				return true;
			}

			// Reached only after the chosen update finished without throwing.
			ArchiveUpdatedEntryAfterSuccessfulImport(importEntry, transaction, isManual);

			returnEntry = null;
			return false;
		}

		private void HandleFailedImportOfUpdatedEntry(IntegrationAbsenceImportCargo importEntry,
			ITransactionHelper transaction, bool isManual, Exception exception)
		{
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus =
				isManual ? IntegrationAbsenceImportStatusEnum.ManualImportFailed : IntegrationAbsenceImportStatusEnum.AutoImportFailed;
			importEntry.StatusMessage = ErrorUtility.GetUserMessage(exception);
			Log.TraceCatch(
				$"Error updating an existing absence for external_employee_id {importEntry.ExternalEmployeeId} " +
				$"after receiving absence import with external id {importEntry.ExternalId}, startdate {importEntry.StartDate.ToShortDateString()}. Entry in integration_absence_import set to FAILED.",
				exception);
			_db.UpdateReceivedAbsence(importEntry, transaction);
		}

		private void ArchiveUpdatedEntryAfterSuccessfulImport(IntegrationAbsenceImportCargo importEntry,
			ITransactionHelper transaction, bool isManual)
		{
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus = isManual ? IntegrationAbsenceImportStatusEnum.ManualImportOk : IntegrationAbsenceImportStatusEnum.AutoImportOk;
			importEntry.StatusMessage = "Attempt to update existing absence with external id = " + importEntry.ExternalId +
			                            " processed OK.";
			_db.AddAbsenceImportToArchive(importEntry, transaction);
			_db.DeleteReceivedAbsence(importEntry.ExternalId, transaction);
			if (Log.IsDebugEnabled)
			{
				Log.Debug(importEntry.StatusMessage);
			}
		}

		/// <summary>
		/// The position is needed only to find the company for validation; the updated record keeps
		/// the AnsattNr it already had.
		/// </summary>
		private bool UpdateExistingSickleaveThrowOnError(IntegrationAbsenceImportCargo importEntry,
			Dictionary<string, AnsattAvvikCargo> existingSickLeaves, ITransactionHelper transaction, bool isManual,
			EmployeeCargo employee, long? positionId, out IntegrationAbsenceImportCargo returnEntry, int wintidAbsenceCode)
		{
			if (positionId == null)
			{
				FailUpdateExistingSickleaveDueToMissingEmployeeOrNoPositionOnDate(importEntry, transaction, isManual);
				returnEntry = importEntry;
				return true;
			}

			var employeePositionCargo = employee.GetPositionByPositionId(positionId.Value);

			var original = existingSickLeaves[importEntry.ExternalId];
			// Changes go on a copy so both the original and the updated version reach validation
			// and the update call.
			var updated = original.Copy();

			updated.AvvikNr = wintidAbsenceCode; //Lägg in det mappade isf det skickade
			updated.AvvikVerdi = importEntry.AbsencePercentage;
			updated.FraDato = importEntry.StartDate;
			updated.TilDato = importEntry.EndDate;

			// An exception from validation reaches the catch in HandleExistingAndApprovedEntry and
			// is recorded as a failed update.
			_avvikService.ValiderAnsattAvvik(updated, original, false, employeePositionCargo.CompanyId, transaction);
			var updateModel = new List<PositionSickLeaveUpdateModel>()
                    {
                        new PositionSickLeaveUpdateModel() { Original = original, Updated = updated }
                    };

			var saveResult = _avvikService.UpdateSickLeavesInListForPosition(updateModel, transaction);
			if (saveResult.IntervalsSavingFailedOn.Count > 0)
			{
				// The first failed interval is rethrown with its stack trace, so the caller's
				// catch marks the row failed.
				ExceptionDispatchInfo.Capture(saveResult.IntervalsSavingFailedOn[0].Exception).Throw();
			}

			returnEntry = null;
			return false;
		}
		/// <summary>
		/// The stored StatusMessage names only the missing employee, while the logged error also
		/// mentions a missing primary position on StartDate.
		/// </summary>
		private void FailUpdateExistingSickleaveDueToMissingEmployeeOrNoPositionOnDate(
			IntegrationAbsenceImportCargo importEntry, ITransactionHelper transaction, bool isManual)
		{
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus =
				isManual ? IntegrationAbsenceImportStatusEnum.ManualImportFailed : IntegrationAbsenceImportStatusEnum.AutoImportFailed;
			importEntry.StatusMessage =
				$"Could not find employee with external_employee_id = {importEntry.ExternalEmployeeId} in Wintid.";
			_db.UpdateReceivedAbsence(importEntry, transaction);
			Log.Error(
				$"Employee with external employee id = {importEntry.ExternalEmployeeId} was not found, or did not have a primary position " +
				$"on the date of the absence ({importEntry.StartDate}). Record not imported. Absence details:\r\n {importEntry}");
			Log.TraceExit(importEntry);
		}

		/// <summary>
		/// No position is required here and AbsencePercentage is not carried over; only the code
		/// and the dates change on the copy.
		/// </summary>
		private void UpdateExistingPlannedAbsenceThrowOnError(IntegrationAbsenceImportCargo importEntry,
			Dictionary<string, FravaersPlanCargo> existingPlannedAbsences, ITransactionHelper transaction, EmployeeCargo employee, int wintidAbsenceCode)
		{
			var original = existingPlannedAbsences[importEntry.ExternalId];
			var updated = original.Copy();

			updated.FravaerskodeId = wintidAbsenceCode; //Lägg in det mappade isf det skickade
			updated.FraDato = importEntry.StartDate;
			updated.TilDato = importEntry.EndDate;
			// The helper carries the employee and the code record for the new code;
			// CanEditApprovedAbsences is set because planned absences created by this import are
			// stored approved.
			var helper = new AbsenceSaveHelper()
			{
				CanHandleAbsencesWithExternalCodes = true,
				CanEditApprovedAbsences = true,
				EmployeeCargo = employee,
				AbsenceCodeCargo = _fravaerskodeService.GetAbsenceCodeCargoById(updated.FravaerskodeId, transaction)
			};
			var updateModel = new List<AbsencePlanCargoUpdateModel>()
			{
				new AbsencePlanCargoUpdateModel() { Original = original, Updated = updated }
			};

			var saveResult =
				_fravaersplanService.UpdateAbsencePlansInListForPosition(updateModel, helper, transaction);
			// Every failed interval is logged at debug level, but only the first one's exception
			// is rethrown.
			if (saveResult.IntervalsSavingFailedOn.Any())
			{
				var firstDateIntervalResult = saveResult.IntervalsSavingFailedOn[0];
				if (Log.IsDebugEnabled)
				{
					foreach (var exceptionResult in saveResult.IntervalsSavingFailedOn)
					{
						Log.Debug(
							$"Exception updating existing absence ({original} - {updated}) for interval {exceptionResult.DateInterval}",
							exceptionResult.Exception);
					}
				}

				ExceptionDispatchInfo.Capture(firstDateIntervalResult.Exception).Throw();
			}
		}

		private void FailUpdateExistingDueToFailedMapping(IntegrationAbsenceImportCargo importEntry,
			ITransactionHelper transaction, bool isManual)
		{
			// A missing mapping is a status write, not an exception, so no exception text is
			// stored; the message names the unmapped external code.
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus =
				isManual ? IntegrationAbsenceImportStatusEnum.ManualImportFailed : IntegrationAbsenceImportStatusEnum.AutoImportFailed;
			importEntry.StatusMessage =
				"External absence code " + importEntry.ExternalAbsenceCode +
				" does not have a mapping in the mapping table so it cannot be correctly mapped to a Wintid absence code.";
			if (Log.IsDebugEnabled)
			{
				Log.Debug(
					$"Error updating an existing absence for external_employee_id {importEntry.ExternalEmployeeId} after receiving absence import " +
					$"with external id {importEntry.ExternalId}, startdate {importEntry.StartDate.ToShortDateString()}. Entry in integration_absence_import set to FAILED.");
			}

			_db.UpdateReceivedAbsence(importEntry, transaction);
			Log.TraceExit(importEntry);
		}

		/// <summary>
		/// Creates a stored record for an approved entry that has no existing match; the position
		/// check comes before the mapping lookup, so an entry failing both reports the missing
		/// employee.
		/// </summary>
		private bool HandleNewAndApprovedEntry(IntegrationAbsenceImportCargo importEntry, ITransactionHelper transaction, bool isManual,
			long? positionId, string correlationErrorPart, EmployeeCargo employee, out IntegrationAbsenceImportCargo returnEntry)
		{
			try
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug(
						$"{importEntry.ExternalId} new absence with no WinTid match. Attempting to import absence into ansatt_avvik.");
				}

				if (positionId == null)
				{
					// This call sits inside the try, so if writing the failure status throws, the
					// catch below writes a failed status with that exception's message instead.
					FailImportDueToMissingEmployeeOrNoPositionOnDate(importEntry, transaction, isManual, correlationErrorPart, out returnEntry);
					return true;
				}

				var absencesToImport = AbsenceCodeIn(importEntry.ImportSystem, transaction);
				if (!absencesToImport.TryGetValue(importEntry.ExternalAbsenceCode, out Tuple<int, bool> tuple))
				{
					FailImportDueToMissingMapping(importEntry, transaction, isManual, out returnEntry);
					return true;
				}

				var absenceCode = tuple.Item1;

				// Item2 of the mapping picks the target: true creates a FravaersPlanCargo, false
				// an AnsattAvvikCargo.
				if (absencesToImport[importEntry.ExternalAbsenceCode].Item2)
				{
					AddNewPlannedAbsenceThrowOnError(importEntry, transaction, positionId.Value, employee,
						absenceCode);
				}
				else
				{
					AddNewAnsattAvvikThrowOnError(importEntry, transaction, positionId.Value, employee, absenceCode);
				}
			}
			catch (Exception exception)
			{
				HandleFailedImportOfNewEntry(importEntry, transaction, isManual, exception);
				Log.TraceExit(importEntry);
				returnEntry = importEntry;
				return true;
			}

			// Reached only when the chosen create finished without throwing.
			ArchiveNewEntryAfterSuccessfulImport(importEntry, transaction, isManual);
			returnEntry = null;
			return false;
		}

		private void HandleFailedImportOfNewEntry(IntegrationAbsenceImportCargo importEntry,
			ITransactionHelper transaction, bool isManual, Exception exception)
		{
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus =
				isManual ? IntegrationAbsenceImportStatusEnum.ManualImportFailed : IntegrationAbsenceImportStatusEnum.AutoImportFailed;
			importEntry.StatusMessage = ErrorUtility.GetUserMessage(exception);
			Log.TraceCatch(
				$"Error adding a new absence for external_employee_id {importEntry.ExternalEmployeeId} after receiving absence import " +
				$"with external id {importEntry.ExternalId}, startdate {importEntry.StartDate.ToShortDateString()}. Entry in integration_absence_import set to FAILED.",
				exception);
			_db.UpdateReceivedAbsence(importEntry, transaction);
		}

		private void ArchiveNewEntryAfterSuccessfulImport(IntegrationAbsenceImportCargo importEntry,
			ITransactionHelper transaction, bool isManual)
		{
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus = isManual ? IntegrationAbsenceImportStatusEnum.ManualImportOk : IntegrationAbsenceImportStatusEnum.AutoImportOk;
			importEntry.StatusMessage = "Added new absence with external id = " + importEntry.ExternalId + " OK.";
			_db.AddAbsenceImportToArchive(importEntry, transaction);
			_db.DeleteReceivedAbsence(importEntry.ExternalId, transaction);

			if (Log.IsDebugEnabled)
			{
				Log.Debug(importEntry.StatusMessage);
			}
		}

		private void AddNewAnsattAvvikThrowOnError(IntegrationAbsenceImportCargo importEntry, ITransactionHelper transaction, long positionId,
			EmployeeCargo employee, int wintidAbsenceCode)
		{
			// Only absence percentage 100% (i.e., full-day absences) are "real" absences
			var avvikType = Math.Abs(importEntry.AbsencePercentage - 100.0) < 0.01 ? "F" : "A";
			
			// avvikType above: 100.0 gives a difference of 0.0, below 0.01, so F; 99.995 gives
			// 0.005 and also F; 50.0 gives A. AnsattNr receives the position id, not an employee
			// id.
			var cargo = new AnsattAvvikCargo()
			{
				AnsattNr = positionId,
				AvvikNr = wintidAbsenceCode, //Lägg in det som nu är mappat.
				AvvikVerdi = importEntry.AbsencePercentage,
				FraDato = importEntry.StartDate,
				TilDato = importEntry.EndDate,
				ExternalId = importEntry.ExternalId,
				AvvikType = avvikType
			};

			// The list of codes to clear comes from the per-system cache filled on first use.
			var absenceCodesToClear = AbsenceCodesToDelete(importEntry.ImportSystem, transaction);
			if (Log.IsDebugEnabled)
			{
				Log.Debug(
					importEntry.ExternalId + " Deleting any existing absences that should be removed in the time span of the absence.");
			}
			// The clearing call runs first, so validation and creation run after the listed codes
			// are removed from this position's FraDato..TilDato period, all on one transaction.
			_avvikService.DeleteExistingAbsenceRegistrationsInPeriod(cargo.AnsattNr, cargo.FraDato, cargo.TilDato, absenceCodesToClear, transaction);
			var employeePositionCargo = employee.GetPositionByPositionId(positionId);
			_avvikService.ValiderAnsattAvvik(cargo, null, false, employeePositionCargo.CompanyId, transaction);
			var result = _avvikService.CreateSickLeavesForDatesInList(cargo, null, transaction);
			if (result.IntervalsSavingFailedOn.Count > 0)
			{
				// As on the other paths, the first failed interval's exception is rethrown and
				// handled by HandleNewAndApprovedEntry's catch.
				ExceptionDispatchInfo.Capture(result.IntervalsSavingFailedOn[0].Exception).Throw();
			}
		}

		/// <summary>
		/// Unlike AddNewAnsattAvvikThrowOnError, this path clears no other codes in the period and
		/// calls no validator, and its helper does not set CanEditApprovedAbsences.
		/// </summary>
		private void AddNewPlannedAbsenceThrowOnError(IntegrationAbsenceImportCargo importEntry, ITransactionHelper transaction, long positionId, EmployeeCargo employee,
			int wintidAbsenceCode)
		{
			// Created already approved (Godkjent = 1) with a fixed ApprovedBy value, as one
			// interval from StartDate to EndDate.
			var cargo = new FravaersPlanCargo()
			{
				AnsattNr = positionId,
				FravaerskodeId = wintidAbsenceCode,
				Godkjent = 1,
				FraDato = importEntry.StartDate,
				TilDato = importEntry.EndDate,
				ExternalId = importEntry.ExternalId,
				ApprovedBy = "wtweb",
				DateType = AbsenceDateType.Interval
			};

			var helper = new AbsenceSaveHelper()
			{
				CanHandleAbsencesWithExternalCodes = true,
				EmployeeCargo = employee,
				AbsenceCodeCargo = _fravaerskodeService.GetAbsenceCodeCargoById(cargo.FravaerskodeId, transaction)
			};
			var result = _fravaersplanService.CreateAbsencesForDatesInList(cargo, null, helper, transaction);
			if (result.IntervalsSavingFailedOn.Any())
			{
				var firstDateIntervalResult = result.IntervalsSavingFailedOn[0];
				if (Log.IsDebugEnabled)
				{
					foreach (var exceptionResult in result.IntervalsSavingFailedOn)
					{
						Log.Debug($"Exception creating absence for fravaer ({cargo}) for interval {exceptionResult.DateInterval}",
							exceptionResult.Exception);
					}
				}

				ExceptionDispatchInfo.Capture(firstDateIntervalResult.Exception).Throw();
			}
		}

		private void FailImportDueToMissingMapping(IntegrationAbsenceImportCargo importEntry,
			ITransactionHelper transaction, bool isManual, out IntegrationAbsenceImportCargo returnEntry)
		{
			// Same status and message as FailUpdateExistingDueToFailedMapping, with the ExternalId
			// added to the debug line.
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus =
				isManual ? IntegrationAbsenceImportStatusEnum.ManualImportFailed : IntegrationAbsenceImportStatusEnum.AutoImportFailed;
			importEntry.StatusMessage = "External absence code " + importEntry.ExternalAbsenceCode +
			                            " does not have a mapping in the mapping table so it cannot be correctly mapped to a Wintid absence code.";
			if (Log.IsDebugEnabled)
			{
				Log.Debug(importEntry.ExternalId + " External absence code " + importEntry.ExternalAbsenceCode +
				          " does not have a mapping in the mapping table so it cannot be correctly mapped to a Wintid absence code.");
			}

			_db.UpdateReceivedAbsence(importEntry, transaction);
			Log.TraceExit(importEntry);
			returnEntry = importEntry;
		}

		private void FailImportDueToMissingEmployeeOrNoPositionOnDate(IntegrationAbsenceImportCargo importEntry, ITransactionHelper transaction, bool isManual, string correlationErrorPart, out IntegrationAbsenceImportCargo integrationAbsenceImportCargo1)
		{
			// The message includes correlationErrorPart, so it states which correlation id the
			// position search used.
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus =
				isManual ? IntegrationAbsenceImportStatusEnum.ManualImportFailed : IntegrationAbsenceImportStatusEnum.AutoImportFailed;
			importEntry.StatusMessage =
				$"Could not find employee with external_employee_id = {importEntry.ExternalEmployeeId}{correlationErrorPart} in Wintid.";
			_db.UpdateReceivedAbsence(importEntry, transaction);
			Log.Error(
				$"Employee with external employee id = {importEntry.ExternalEmployeeId} was not found or did not have a position on the date " +
				$"of the absence ({importEntry.StartDate}){correlationErrorPart}. Record not imported. Absence details:\r\n {importEntry}");
			Log.TraceExit(importEntry);
			integrationAbsenceImportCargo1 = importEntry;
		}

		private void ArchiveNewAndCancelledEntry(IntegrationAbsenceImportCargo importEntry, ITransactionHelper transaction, bool isManual)
		{
			// A cancellation with no stored record still ends as Ok and leaves the queue, so it is
			// not processed again.
			importEntry.StatusDate = DateTime.Now;
			importEntry.ImportStatus = isManual ? IntegrationAbsenceImportStatusEnum.ManualImportOk : IntegrationAbsenceImportStatusEnum.AutoImportOk;
			importEntry.StatusMessage =
				"Processed cancellation of import but did not find any existing absence in Wintid to delete.";
			_db.AddAbsenceImportToArchive(importEntry, transaction);
			_db.DeleteReceivedAbsence(importEntry.ExternalId, transaction);

			if (Log.IsDebugEnabled)
			{
				Log.Debug(importEntry.StatusMessage);
			}
		}

		/// <summary>
		/// Fetch employee cargo without throwing exception on not found.
		/// </summary>
		private EmployeeCargo GetEmployeeCargoFromImportCargo(long externalEmployeeId, ITransactionHelper t)
		{
			// Only DataNotFoundException becomes null; any other exception propagates to the
			// caller's transaction handling.
			EmployeeCargo result = null;
			try
			{
				result = _employeeService.GetEmployeeByExternalId(externalEmployeeId, t);
			}
			catch (DataNotFoundException)
			{
				//fall through, we don't care.
			}

			return result;
		}

		/// <summary>
		/// Using an existent employee cargo, and the date and correlationId of an import entry, extract the positionId belonging to the input correlation id
		/// at the date of the input date. If no correlation id has been supplied, check for '__default'.
		/// Defaults to null if employee = null and return.
		/// </summary>
		/// <param name="cargo"></param>
		/// <param name="employee"></param>
		/// <returns></returns>
		private static long? GetPositionIdAtDateForImportCargo(IntegrationAbsenceImportCargo cargo, EmployeeCargo employee)
		{
			if (employee == null)
			{
				return null;
			}

			var dateToUse = cargo.StartDate;
		    // Example: an empty or null CorrelationId searches positions tagged "__default"; "X"
		    // searches only positions tagged "X". The first match in AllPositions order whose
		    // IsActiveOn(StartDate) is true gives the id; no match gives null.
		    var correlationIdToUse = string.IsNullOrEmpty(cargo.CorrelationId) ? "__default" : cargo.CorrelationId;
		    var eventPosition = employee.AllPositions.Where(x => x.CorrelationId == correlationIdToUse).ToList();
			return eventPosition.FirstOrDefault(x => x.IsActiveOn(dateToUse))?.PositionId;
		}

		public void NewReceivedAbsence(IntegrationAbsenceImportCargo importCargo)
		{
			NewReceivedAbsence(importCargo, null);
		}

		/// <summary>
		/// Store an entry in  the input data queue (table integration_absence_import).
		/// </summary>
		/// <param name="importCargo"></param>
		/// <param name="transaction"></param>
		internal void NewReceivedAbsence(IntegrationAbsenceImportCargo importCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(importCargo, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				// Inserts the row with whatever ImportStatus the caller set, which is how intake
				// passes an Updated flag into the queue.
				_db.NewReceivedAbsence(importCargo, t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public void UpdateReceivedAbsence(IntegrationAbsenceImportCargo importCargo)
		{
			UpdateReceivedAbsence(importCargo, null);
		}

		/// <summary>
		/// Make updates to an entry in the input data queue (table integration_absence_import).
		/// <param name="importCargo"></parameter>
		/// <param name="transaction"></parameter>
		/// </summary>
		internal void UpdateReceivedAbsence(IntegrationAbsenceImportCargo importCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(importCargo, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				// Writes the row's current field values to its queue entry.
				_db.UpdateReceivedAbsence(importCargo, t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public void DeleteReceivedAbsence(string externalId)
		{
			DeleteReceivedAbsence(externalId, null);
		}

		/// <summary>
		/// Permanently remove an entry from the input data queue (table integration_absence_import).
		/// </summary>
		/// <param name="externalId">The identifier of the entry to remove.</param>
		internal void DeleteReceivedAbsence(string externalId, ITransactionHelper transaction)
		{
			Log.TraceEntry(externalId, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				// Removes the queue row only; it does not archive it first.
				_db.DeleteReceivedAbsence(externalId, t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public Dictionary<string, IntegrationAbsenceImportCargo> ListReceivedAbsences(IntegrationAbsenceImportStatusEnum[] importStatusFilter = null)
		{
			return ListReceivedAbsences(null, importStatusFilter);
		}

		/// <summary>
		/// Return a list of entries in the input data queue (table integration_absence_import).
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="importStatusFilter"></param>
		internal Dictionary<string, IntegrationAbsenceImportCargo> ListReceivedAbsences(ITransactionHelper transaction, IntegrationAbsenceImportStatusEnum[] importStatusFilter = null)
		{
			Log.TraceEntry(importStatusFilter, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			Dictionary<string, IntegrationAbsenceImportCargo> result;

			try
			{
				// A null filter is replaced by an empty array before reaching the data layer,
				// which decides what an empty filter selects.
				result = _db.ListReceivedAbsences(importStatusFilter ?? new IntegrationAbsenceImportStatusEnum[0], t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(result);
			return result;
		}

		public Dictionary<string, IntegrationAbsenceImportCargo> ListReceivedAbsencesByExternalId(List<string> externalIdList)
		{
			return ListReceivedAbsencesByExternalId(externalIdList, null);
		}

		/// <summary>
		/// Return a list of entries based on a list of external ids.
		/// </summary>
		/// <param name="externalIdList"></param>
		/// <param name="transaction"></param>
		internal Dictionary<string, IntegrationAbsenceImportCargo> ListReceivedAbsencesByExternalId(List<string> externalIdList, ITransactionHelper transaction)
		{
			Log.TraceEntry(externalIdList, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			Dictionary<string, IntegrationAbsenceImportCargo> result;

			try
			{
				// Returns queue rows keyed by ExternalId, the shape the merge and processing steps
				// index into.
				result = _db.ListReceivedAbsencesByExternalId(externalIdList, t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(result);
			return result;
		}

		public void AddAbsenceImportToArchive(IntegrationAbsenceImportCargo importCargo)
		{
			AddAbsenceImportToArchive(importCargo, null);
		}

		/// <summary>
		/// Save an entry to the data archive table (integration_absence_import_archive).
		/// </summary>
		/// <param name="importCargo"></param>
		/// <param name="transaction"></param>
		internal void AddAbsenceImportToArchive(IntegrationAbsenceImportCargo importCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(importCargo, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				// Writes to the archive table only; the queue row stays until
				// DeleteReceivedAbsence removes it.
				_db.AddAbsenceImportToArchive(importCargo, t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public List<IntegrationAbsenceImportCargo> ListAbsenceImportArchive()
		{
			return ListAbsenceImportArchive(null);
		}

		/// <summary>
		/// Return a list of entries in the data archive table (integration_absence_import_archive).
		/// </summary>
		/// <param name="transaction"></param>
		internal List<IntegrationAbsenceImportCargo> ListAbsenceImportArchive(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				var result = _db.ListAbsenceImportArchive(t);
				// Trace and return sit inside the try, so the finally still finalizes an owned
				// transaction after the result is read.
				Log.TraceExit(result);
				return result;
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}
		}

		public Dictionary<string, Tuple<int, bool>> GetAbsenceCodeInList(int externalSystemId)
		{
			return GetAbsenceCodeInList(externalSystemId, null);
		}

		/// <summary>
		/// Return a dictionary of external codes and their mapped Wintid codes.
		/// <param name="externalSystemId"></parameter>
		/// </summary>
		internal Dictionary<string, Tuple<int, bool>> GetAbsenceCodeInList(int externalSystemId, ITransactionHelper transaction)
		{
			Log.TraceEntry(externalSystemId, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			Dictionary<string, Tuple<int, bool>> result;

			try
			{
				// Keys are external codes; Item1 is the mapped internal code and Item2 the flag
				// HandleNewAndApprovedEntry uses to choose a planned absence.
				result = _db.GetAbsenceCodeInList(externalSystemId, t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(result);
			return result;
		}

		public Dictionary<int, string> GetAbsenceCodeOutList(int externalSystemId)
		{
			return GetAbsenceCodeOutList(externalSystemId, null);
		}

		/// <summary>
		/// Return a dictionary of Wintid codes and their mapped external codes.
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="externalSystemId"></param>
		internal Dictionary<int, string> GetAbsenceCodeOutList(int externalSystemId, ITransactionHelper transaction)
		{
			Log.TraceEntry(externalSystemId, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			Dictionary<int, string> result;

			try
			{
				// Keyed the other way round from GetAbsenceCodeInList: internal code to external
				// code.
				result = _db.GetAbsenceCodeOutList(externalSystemId, t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(result);
			return result;
		}

		public Dictionary<string, int> GetExternalSystemList()
		{
			return GetExternalSystemList(null);
		}

		/// <summary>
		/// Return a dictionary of external system names and their ids.
		/// </summary>
		/// <param name="transaction"></param>
		internal Dictionary<string, int> GetExternalSystemList(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			Dictionary<string, int> result;

			try
			{
				// Maps each external system's name to its id.
				result = _db.GetExternalSystemList(t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(result);
			return result;
		}

		/// <summary>
		/// Method to get the mapping between external absence code and Wintid absence code. Data is cached when first read from DB.
		/// </summary>
		/// <param name="externalSystemId"></param>
		/// <param name="transaction"></param>
		/// <param name="refreshFromDb"></param> Optional, default false. Set to true if
		/// the cached data should not be used, but re-read from the DB.
		/// <returns></returns>
		private Dictionary<string, Tuple<int, bool>> AbsenceCodeIn(int externalSystemId, ITransactionHelper transaction, bool refreshFromDb = false)
		{
			Dictionary<string, Tuple<int, bool>> result;
			// Without refreshFromDb the first read for a system is reused for the life of this
			// instance, so mapping changes in the database are seen only by a new instance or a
			// refresh.
			if (_absenceCodeInBySystem.ContainsKey(externalSystemId) && !refreshFromDb)
			{
				result = _absenceCodeInBySystem[externalSystemId];
			}
			else
			{
				result = GetAbsenceCodeInList(externalSystemId, transaction);
				// Remove then Add replaces any cached entry without Add throwing on a duplicate
				// key; Remove on a missing key does nothing.
				_absenceCodeInBySystem.Remove(externalSystemId);
				_absenceCodeInBySystem.Add(externalSystemId, result);
			}

			return result;
		}

		/// <summary>
		/// Method to get the list of absence codes to delete, based on creation of a new absence. Data is cached when first loaded.
		/// </summary>
		/// <param name="externalSystemId"></param>
		/// <param name="transaction"></param>
		/// <param name="refreshFromDb"></param> Optional, default false. Set to true if
		/// the cached data should not be used, but re-read from the DB.
		private List<int> AbsenceCodesToDelete(int externalSystemId, ITransactionHelper transaction, bool refreshFromDb = false)
		{
			List<int> result;
			// Same caching rule as AbsenceCodeIn, for the list of codes to clear when a new
			// AnsattAvvikCargo is created.
			if (_absenceCodesToDeleteBySystem.ContainsKey(externalSystemId) && !refreshFromDb)
			{
				result = _absenceCodesToDeleteBySystem[externalSystemId];
			}
			else
			{
				result = GetAbsenceCodesToDelete(externalSystemId, transaction);
				_absenceCodesToDeleteBySystem.Remove(externalSystemId);
				_absenceCodesToDeleteBySystem.Add(externalSystemId, result);
			}

			return result;
		}

		public List<int> GetAbsenceCodesToDelete(int externalSystemId)
		{
			return GetAbsenceCodesToDelete(externalSystemId, null);
		}

		/// <summary>
		/// Return a list of Wintid absence codes to delete when importing a new absence.
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="externalSystemId"></param>
		internal List<int> GetAbsenceCodesToDelete(int externalSystemId, ITransactionHelper transaction)
		{
			Log.TraceEntry(externalSystemId, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			List<int> result;

			try
			{
				// Returns the internal codes configured for clearing on this external system.
				result = _db.ListAbsenceCodesToDelete(externalSystemId, t);
			}
			catch (Exception exception)
			{
				Log.TraceCatch(exception);
				if (transaction == null)
				{
					t.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(result);
			return result;
		}
	}
}
