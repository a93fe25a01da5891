/*
 * Saves employee positions, changes position start and end dates and checks user names, each under
 * a transaction that is either passed in or created locally. The public save overloads lead to one
 * that locks the employee, reloads it, builds an EmployeePositionHelper and hands off to
 * SaveEmployeePositionCargoWithRelations2. That method validates, writes the position, audits it,
 * updates assignments and dates, checks the card number and saves relation lists.
 * ChangeEmployeePositionStartEnd instead turns the helper's actions into edits on a loaded person
 * snapshot and saves that snapshot. Methods that call DataHelper.GetTransactionObject share one
 * pattern: given a null transaction they own the new one, aborting it on exception and finalizing
 * it in finally, while a passed-in one is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Person;
using Calmeria.DataAccess.Employee;
using Calmeria.Service.AML;
using Calmeria.Service.Assignments;
using Calmeria.Service.Contingency;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Person;
using Calmeria.Service.Prosjekt;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary;

namespace Calmeria.Service.Ansatt
{
    public partial class EmployeeService : AbstractService
	{
		/// <summary>
		/// Requires a helper built from the same cargo, so that its legality checks, actions and
		/// original position match what is saved here. The order of steps matters: an existing
		/// position has its dates adjusted before it is written, while a new position gets its
		/// dates adjusted only after the insert has given it an id.
		/// </summary>
		internal long SaveEmployeePositionCargoWithRelations2(EmployeePositionCargoWithRelations positionCargo, EmployeePositionHelper eph, string lastChangedBy, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionCargo, eph, lastChangedBy, transaction);

			// Stays long.MinValue only on the early return for an unchanged cargo, so callers can
			// tell that nothing was written.
			long positionId = long.MinValue;
			// Lower-cases the user before it is stamped on the cargo and passed on; a null or
			// empty value goes through as it is.
			if (!string.IsNullOrEmpty(lastChangedBy))
				lastChangedBy = lastChangedBy.ToLowerInvariant();

			// Both checks run before any transaction is obtained, so a rejected change touches no
			// database state; the message carries the helper's reason and its log joined by CRLF.
			if(!eph.IsLegalChange)
				throw new ValidationException("The requested change to the position is not legal. Reason: " + eph.FailReason + ", Log:\r\n" + string.Join("\r\n", eph.Log));
			if (!eph.CanExecuteActions)
				throw new ValidationException("Unable to execute the specified actions. This typically means that the updated position would shrink, but not shrinkoptions provided (or .None provided). Reason: " + eph.FailReason + ", Log:\r\n" + string.Join("\r\n", eph.Log));

			// With a null transaction a new one is created here and this method must abort or
			// finalize it below.
			var t = DataHelper.GetTransactionObject(transaction);
			try
			{
				AuditLogService auditLogService = new AuditLogService();
				var contingencyService = new ContingencyService();

				// The finally block still finalizes an owned transaction on this early return.
				if (!positionCargo.IsChanged)
				{
					Log.Debug("isChanged = false. No need to process further. Aborting save.");
					return positionId;
				}

				// Stamped before validation, so the validator sees the final change date and user.
				positionCargo.LastChangeDate = DateTime.Now;
				positionCargo.LastChangedBy = lastChangedBy;

				//Validate entity
				ValidateEmployeePositionCargoWithRelationsAndThrowErrorIfNotValid(positionCargo, t, false);

				var originalMainEmployee = GetEmployee(positionCargo.EmployeeId, t, false);

				// For a new position the cargo is its own original; for an update the original
				// comes from the employee read before any write in this call, which is what the
				// audit diff and assignment update compare against.
				EmployeePositionCargo originalPosition = positionCargo.IsNew ? positionCargo : originalMainEmployee.GetPositionByPositionId(positionCargo.PositionId);

				ClearCostCenterBeforeSavingIfApplicable(positionCargo);

				// Example: a new employee with EmployeeId 15 gets "15_0"; an existing employee
				// with two positions gets an id built from its external employee id and the count
				// 2.
				if (positionCargo.IsNew && string.IsNullOrEmpty(positionCargo.ExternalPositionId))
				{
					if (originalMainEmployee == null)
					{
						// New employee - autogenerate position id based on employee id
						positionCargo.ExternalPositionId = positionCargo.EmployeeId + "_0";
					}
					else
					{
						//Existing employee - Autogenerate position id based on externalemployeeid and positionNr
						positionCargo.ExternalPositionId =
							EmployeePositionCargo.AutogenerateExternalPositionId(originalMainEmployee.ExternalEmployeeId.ToString(),
								originalMainEmployee.AllPositions.Count);
					}
				}
				// remove 'fire assignments' (typically when ending a position) before updating
				contingencyService.RemoveFireContingencyRolesIfAssigned(originalPosition, positionCargo, t);

				if (!positionCargo.IsNew)
				{
					// Update/Change 
					// remove dates from the original position so that the postion can not be updated into 
					// overlapping dates with exact the same father and mother
					if (positionCargo.StartDate != eph.OriginalPosition.StartDate ||
						positionCargo.EndDate != eph.OriginalPosition.EndDate)
					{
						// Runs only when the start or end differs from the helper's original
						// position, and before the position row itself is written.
						UpdateEmployeePositionDates(eph, t);
					}
				}
				// Must run before the insert or update so the overwritten job selection status is
				// saved with the position.
				UpdatePositionDefaultJobSelectionIfLicenseRequiresIt(positionCargo, t);
				
				Dictionary<AuditLogDataKey, List<AuditLogCargoData>> logChangeData;
				AuditEventType auditEventType;

				// When the employee loaded into the helper already holds a position with this
				// correlation id, the helper's actions are pointed at the new id before they run.
				if (positionCargo.IsNew)
				{   // Saving a new position
					// The id comes from the database and is written back to the cargo, because the
					// assignment update, card number check and relation id update all read
					// PositionId from it.
					positionId = _db.NewEmployeePosition(positionCargo, t);				// new position
					positionCargo.PositionId = positionId;			// set new id in this cargo
					logChangeData = positionCargo.GetChangesForNew();		// Get data for logging
					auditEventType = AuditEventType.PositionCreated;

					// Update any actions if they are dependent on the id of the new position
					if (eph.OriginalEmployee.AllPositions.Any(x => x.CorrelationId == positionCargo.CorrelationId))
						eph.Actions.SetNewPositionIdForActions(positionId);
				}
				else
				{   // Updating a original position
					_db.SaveEmployeePosition(positionCargo, t);
					positionId = positionCargo.PositionId;
					// Differences are taken against the pre-save copy, so only fields that really
					// changed go into the audit entry.
					logChangeData = positionCargo.AuditLogDataChanges(originalPosition.GetAuditData());
					auditEventType = AuditEventType.PositionChanged;
				}

				// Logg changes
				if (logChangeData.Any())
				{
					// An audit entry is written only when at least one change was found, for both
					// the new and the changed case.
					var auditLogEntry = AuditLogService.CreateAuditLogEntry(
						AuditIdentity.FromPosition(positionId, positionCargo.EmployeeId), 
						auditEventType, 
						logChangeData);
					auditLogService.SaveNewLogEntry(auditLogEntry, t);
				}

				// update assignments
				UpdateUserAssignmentsWhenSavingPosition(positionCargo, originalPosition, lastChangedBy, t);

				if (positionCargo.IsNew)
				{
					// Date adjustments for a new position wait until here so they can use the id
					// set on the actions above.
					UpdateEmployeePositionDates(eph, t);
				}

				// Kort nummeret som blir registrert må bare ha en funksjon-/stillingsprosent i hvert tidsrom.
				// Sjekk at ingen andre har samme kort nummeret i samme tidsrom.
				if (!_db.IsCardNumberAvailableInDateRangeExcludeExistingPosition(positionCargo.CardNumber, positionCargo.StartDate, positionCargo.EndDate, positionCargo.PositionId, t))
				{
					// The availability check leaves out this position's own id, so re-saving the
					// same card on the same position is no conflict. Throwing here, after the
					// position row was written, aborts an owned transaction and with it the insert
					// or update.
					var exception = new ValidationException($"Card number conflict detected. save aborted. Cardnumber = {positionCargo.CardNumber}, EmployeeId = {positionCargo.EmployeeId}, PositionId= {positionCargo.PositionId}.");
					exception.ResourceName = "DataCollection_CardNumberUsedOnMultiplePositions";

					throw exception;
				}

				// Update relationId to id
				UpdateRelationId(positionCargo, positionId);

				// Save data defined in relations/relationlists
				SaveRelationLists(positionCargo, t);
			}
			catch (Exception ex)
			{
				// Only a transaction created here is aborted; a caller's transaction is left for
				// the caller to abort, and the exception is rethrown with its stack intact.
				Log.TraceCatch(ex);
				if (transaction == null)
				{   // transaction made on this side - abort on errors
					t.Abort();
				}
				throw; // pass to caller
			}
			finally
			{
				// Runs after the abort on failure, after the early return and after success, so an
				// owned transaction is always finalized exactly once.
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(positionId);
			return positionId;
		}

		private void UpdatePositionDefaultJobSelectionIfLicenseRequiresIt(
			EmployeePositionCargo positionCargo, ITransactionHelper t)
		{
			// A license with production enabled leaves the cargo untouched; any other license
			// forces the status to IngenProduksjonsBeregning whatever the caller set.
			var lisens = _sikkerhetService.HentLisens(t);
			if (lisens.Produksjon)
				return; // wintid ok with any setting
			
			positionCargo.DefaultJobSelectionStatus = AnsattFastJobbStatusEnum.IngenProduksjonsBeregning;
		}

		public long SaveEmployeePositionCargoWithRelations(EmployeePositionCargoWithRelations positionCargo, string lastChangedBy)
		{
			// Shrink options default to None here; per the message at the CanExecuteActions check,
			// a change that would shrink the position then fails.
			return SaveEmployeePositionCargoWithRelations(positionCargo, lastChangedBy, null);
		}

		internal long SaveEmployeePositionCargoWithRelations(EmployeePositionCargoWithRelations positionCargo, string lastChangedBy, ITransactionHelper transaction)
		{
			return SaveEmployeePositionCargoWithRelations(positionCargo, lastChangedBy, PositionShrinkOptions.None, transaction);
		}
		
		public long SaveEmployeePositionCargoWithRelations(EmployeePositionCargoWithRelations positionCargo, string lastChangedBy, PositionShrinkOptions shrinkOptions)
		{
			return SaveEmployeePositionCargoWithRelations(positionCargo, lastChangedBy, shrinkOptions, null);
		}

		/// <summary>
		/// All save overloads end here; this is the one that takes the employee lock before the
		/// helper is built.
		/// </summary>
		internal long SaveEmployeePositionCargoWithRelations(EmployeePositionCargoWithRelations positionCargo, string lastChangedBy, PositionShrinkOptions shrinkOptions, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionCargo, lastChangedBy, shrinkOptions, transaction);

			long positionId;

			var t = DataHelper.GetTransactionObject(transaction);
			try
			{

				// The first read only supplies the external id to lock on; the employee is read
				// again after locking so the helper works from state no other writer can change
				// during this transaction.
				var originalEmployee = GetEmployee(positionCargo.EmployeeId, t, false);
				AcquireEmployeeLockByExternalId(originalEmployee.ExternalEmployeeId, t);
				originalEmployee = GetEmployee(positionCargo.EmployeeId, t, false);

				var eph = new EmployeePositionHelper(originalEmployee, positionCargo, lastChangedBy, shrinkOptions);
				
				// The now non-null transaction is passed down, so the inner method never aborts or
				// finalizes it; this method does that when it owns t.
				positionId = SaveEmployeePositionCargoWithRelations2(positionCargo, eph, lastChangedBy, t);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null)
				{   // transaction made on this side - abort on errors
					t.Abort();
				}
				throw; // pass to caller
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			Log.TraceExit(positionId);
			return positionId;
		}

		public ChangeEmployeePositionStartEndResult ChangeEmployeePositionStartEnd(EmployeePositionCargoWithRelations position, string brukerId, PositionShrinkOptions shrinkOption, bool validateOnly = false)
		{
			return ChangeEmployeePositionStartEnd(position, brukerId, shrinkOption, validateOnly, null);
		}

		internal ChangeEmployeePositionStartEndResult ChangeEmployeePositionStartEnd(EmployeePositionCargoWithRelations position, string userId, PositionShrinkOptions shrinkOption, bool validateOnly, ITransactionHelper transaction)
		{
			// With validateOnly true the helper's actions are still computed and returned as
			// warnings, but nothing is saved. The result always reports success; any failure comes
			// out as an exception.
			Log.TraceEntry(position, userId, shrinkOption, validateOnly, transaction);

			List<string> warnings;
			var t = DataHelper.GetTransactionObject(transaction);
			try
			{
				var personService = new PersonService();
				var personFromDb = personService.GetPersonNew(position.EmployeeId, t);
				// Yields the caller's position plus the employee's other positions from the
				// database; the action translation below edits and extends this list.
				var positions = personService.LoadMissingPositionsInListFromDb(personFromDb, new List<EmployeePositionCargoWithRelations>() { position }, null, t);
				var unassignedPositionsIds = _assignmentsService.GetUnassignedPositionsForEmployee(personFromDb.Employee, userId, t);
				// Positions not yet assigned for this user are fed to the helper, which takes them
				// into account when computing actions.
				var eph = new EmployeePositionHelper(personFromDb.Employee, position, userId, shrinkOption, unassignedPositionsIds);

				// Throws before anything is written if the change is illegal or needs shrink
				// options that were not given.
				ValidatePositionByEmployeePositionHelper(eph);

				warnings = eph.Actions.Select(a => a.ToString()).ToList();

				if (!validateOnly)
				{
					// Edits personFromDb and the positions list in place; the snapshot save then
					// writes the employee and every position in that list in the same transaction.
					TranslateEphActionsToEpsh(eph, positions, personFromDb);
					personService.SavePersonSnapshot(personFromDb, positions, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, true, t);
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null)
				{   // transaction made on this side - abort on errors
					t.Abort();
				}
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					t.FinalizeTransaction();
				}
			}

			return new ChangeEmployeePositionStartEndResult(true, warnings);
		}

		/// <summary>
		/// Matches actions by runtime type name, so renaming an action class makes it fall into the
		/// default branch and throw. Four action types are accepted but change nothing here, and an
		/// action naming a position missing from the list is skipped without error.
		/// </summary>
		private void TranslateEphActionsToEpsh(EmployeePositionHelper employeePositionHelper, List<EmployeePositionCargoWithRelations> positions, PersonCargoNew personFromDb)
		{
			var addedPositionCount = 0;
			foreach (var action in employeePositionHelper.Actions)
			{
				switch (action.GetType().Name)
				{
					case "GrowEmployeeStart":
						personFromDb.Employee.StartDate = ((GrowEmployeeStart)action).NewStart;
						break;

					case "GrowEmployeeEnd":
						// A DateTime.MaxValue end is not stored as it is but replaced by
						// PublicConstants.DATETIME_MINVALUE_FOR_WINTID().
						personFromDb.Employee.EndDate = ((GrowEmployeeEnd)action).NewEnd == DateTime.MaxValue ? PublicConstants.DATETIME_MINVALUE_FOR_WINTID() : ((GrowEmployeeEnd)action).NewEnd;
						break;

					case "DeletePosition":
						// Deletion only flags the position; the snapshot save decides what happens
						// to flagged rows.
						var positionIdToDelete = ((DeletePosition)action).PositionId;
						var deletePosition = positions.FirstOrDefault(x => x.PositionId == positionIdToDelete);
						if (deletePosition != null)
							deletePosition.IsDeleted = true;
						break;

					case "ShrinkPosition":
						var shrinkAction = (ShrinkPosition)action;
						var shrinkPosition = positions.FirstOrDefault(x => x.PositionId == shrinkAction.PositionId);
						if (shrinkPosition != null)
						{
							shrinkPosition.StartDate = shrinkAction.NewStart;
							shrinkPosition.EndDate = shrinkAction.NewEnd;
						}
						break;

					case "GrowPosition":
						var growAction = (GrowPosition)action;
						var growPosition = positions.FirstOrDefault(x => x.PositionId == growAction.PositionId);
						if (growPosition != null)
						{
							growPosition.StartDate = growAction.NewStart;
							growPosition.EndDate = growAction.NewEnd;
						}
						break;

					case "AddNewPosition":
						var addAction = (AddNewPosition)action;
						var templatePosition = addAction.TemplatePosition;
						// The new position is cloned from the action's template, keeping its
						// primary flag and correlation id, then given the action's end date.
						var newPosition = EmployeePositionCargoWithRelations.CreateNewPosition(templatePosition, addAction.StartDate, templatePosition.IsPrimaryPosition, templatePosition.CorrelationId, null);
						newPosition.EndDate = addAction.EndDate;

						newPosition.SanitizeAsNewPosition();
						// The new id's suffix is the employee's current position count plus the
						// positions added earlier in this loop, which go only into the local list.
						newPosition.ExternalPositionId = EmployeePositionCargo.AutogenerateExternalPositionId(personFromDb.ExternalEmployeeId.ToString(), personFromDb.Employee.AllPositions.Count + addedPositionCount++);

						positions.Add(newPosition);
						break;

					case "DeleteDataFromPosition":
						break;

					case "UnapproveData":
						break;

					case "MoveDataBetweenPositions":
						break;

					case "UpdateInResultOnPosition":
						break;

					default:
						// Any action type not listed aborts the translation, so no snapshot is
						// saved for a partly handled action list.
						throw new WinTidApplicationException("Unknown EmployeePosition date change action (" + action.GetType().Name + ")")
						{
							ResourceName = "WinTid_Employee_Position_Validation_Error_Unknown_Date_Change_Action"
						};
				}
			}
		}

		/// <summary>
		/// Log changes different to what we normally encounter. This mainly works on allpositions for a given employee.
		/// The current implementation does not log changes related object (relation cargo).
		/// </summary>
		/// <param name="originalEmployee"></param>
		/// <param name="t"></param>
		private void HandleLoggingChangesForAnyPosition(EmployeeCargo originalEmployee, ITransactionHelper t)
		{
			// Reloads the employee in the same transaction, so it must be called after the writes,
			// with originalEmployee captured before them. Positions missing from the reload are
			// skipped, and positions present only in the reload are never logged.
			var changedEmployee = GetEmployee(originalEmployee.EmployeeId, t, false);

			var auditLogService = new AuditLogService();

			foreach (var originalPosition in originalEmployee.AllPositions)
			{
				// find the corresponding cargo (changed version)
				var changedPosition = changedEmployee.GetPositionByPositionId(originalPosition.PositionId);
				if (changedPosition != null)
				{
					HandleChangedPosition(originalPosition, changedPosition, auditLogService, t);
				}
			}
		}

		private void HandleChangedPosition(EmployeePositionCargo originalPosition,
										   EmployeePositionCargo changedPosition, AuditLogService svc, ITransactionHelper t)
		{
			// Diffs the changed position against the original's audit data; nothing is written
			// when no field differs.
			var changes = changedPosition.AuditLogDataChanges(originalPosition.GetAuditData());
			if (changes.Count == 0)
				return;

			var logCargo = AuditLogService.CreateAuditLogEntry(
				AuditIdentity.FromPosition(changedPosition.PositionId, changedPosition.EmployeeId),
				AuditEventType.PositionChanged,
				changes);
			svc.SaveNewLogEntry(logCargo, t);
		}

		/// <summary>
		/// Validates whether the action are legal or not. Not legal actions can either be a result of:
		/// * a resulting position that would have no timespan covered and is not allowed
		/// * no shrink options provided if shrinking or removing is nessesary
		/// * other internal editors have locked the employee for edit
		/// </summary>
		/// <param name="employeePositionHelper"></param>
		/// <exception cref="WinTidApplicationException"></exception>
		private void ValidatePositionByEmployeePositionHelper(EmployeePositionHelper employeePositionHelper)
		{
			// The illegal-change check runs first, so a change that is both illegal and missing
			// shrink options reports only the illegal change.
			if (!employeePositionHelper.IsLegalChange)
			{
				throw new WinTidApplicationException("This kind of change is not allowed for position")
				{
					ErrorCode = "InvalidChange",
					LocalizedMessage = employeePositionHelper.FailReason,
				};
			}

			if (employeePositionHelper.ShrinkOptionsRequired && !employeePositionHelper.ShrinkOptionsProvided)
			{
				throw new WinTidApplicationException("No shrink options specified")
				{
					ErrorCode = "NoPositionShrinkOptionsSpecified",
					ResourceName = "WinTid_Employee_Position_Validation_Error_No_Shrink_Options",
				};
			}
		}

		/// <summary>
		/// Copies all determined accumulated balances for OutResult selected here: <see cref="WinTidSharedSettings.TransferAccumulatedBalancesToNewPosition"/>
		/// All the other categories depends on the person for what should be transfered to the new postition
		/// </summary>
		/// <param name="sourcePositionId">Where accumulated balances are copied from</param>
		/// <param name="destinationPositionId">Where accumulated balances are copied to</param>
		/// <param name="destinationPositionStartdate">The StartDate of the destination position</param>
		/// <param name="transaction"></param>
		private void CopyOutResultAccumulatedBalanceToOtherPosition(long sourcePositionId, long destinationPositionId,
			DateTime destinationPositionStartdate, ITransactionHelper transaction)
		{
			// The second tuple value tells whether vacation codes are day based and feeds the
			// adjustment before the copy.
			var (activeCategories, vacationCodeDayBased) = ListCategoriesForAccumulatedBalancesToTransferToNewPosition(transaction);

			// Categories are adjusted against the source position before the copy, so the copy
			// uses the updated set.
			UpdateVacationCodeDayHourBasedOnEmployee(activeCategories, sourcePositionId, vacationCodeDayBased, transaction);
			_resultatKorreksjonsService.CopyOutResultsToNewPosition(sourcePositionId, destinationPositionId,
				destinationPositionStartdate, activeCategories, transaction);
		}

		
		private void EndAndMoveDataToNewPosition(long oldPositionId, long newPositionId, DateTime newPositionStartDate,
			bool moveFromStart, ITransactionHelper transaction)
		{
			// Every move and copy shares the given transaction, so a failure in any service can
			// roll back the whole sequence together. The old position's period time data is
			// deleted only after all data has been moved or copied off it.
			var avvikService = new AvvikService();
			var fravaersPlanService = new FravaersPlanService();
			var tidsregService = new RegistreringService();
			var prosjektService = new ProsjektService();
			var ansattTilordningService = new AnsattTilordningService();
			var tilleggService = new TilleggService();
			var resultatKorreksjonsService = new ResultatKorreksjonsService();
			avvikService.EndAndMoveSickLeaveToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			fravaersPlanService.EndAndMovePlannedAbsenceToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			tidsregService.MoveRegistrationsBetweenPositions(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			prosjektService.CopyProjectAllocationsToNewPosition(oldPositionId, newPositionId, newPositionStartDate,
				moveFromStart, transaction);
			ansattTilordningService.MoveAnsattAvvikKalenderToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			tidsregService.CopyEmployeeDateToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			tidsregService.CopyAnsattDatoJobbToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			tilleggService.MoveDelerUttakToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			resultatKorreksjonsService.CopyCalculatedResultsToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			resultatKorreksjonsService.MoveResultCorrectionsToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			_amlService.UpdatePositionIdOnCalculatedSums(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, transaction);
			var ansattService = new AnsattService();
			ansattService.DeletePeriodTimeDataOnPosition(oldPositionId, newPositionStartDate, moveFromStart, transaction);
		}

		private void EndAndDeleteDataOnPosition(long positionId, DateTime positionStartDate, DateTime positionEndDate,
			DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			bool? deleteFromDateIsPositionStartDate;

			// Picks which end of the position is cut. Example: for a position 1 Jan to 31 Dec,
			// deleting from 1 Jan gives true, deleting 1 Jul to 31 Dec gives false, and deleting 1
			// Mar to 30 Jun throws. A range covering the whole position matches the first test and
			// counts as a start deletion.
			if (fromDate == positionStartDate)
				deleteFromDateIsPositionStartDate = true;
			else if (toDate == positionEndDate)
				deleteFromDateIsPositionStartDate = false;
			else
				throw new WinTidApplicationException("Failed to endAndDeleteDataOnPosition since deletion does not start on position start or end on position end, making it impossible to know if the deletion is on the start or end of position.")
				{
					ResourceName = "WinTid_Employee_Position_Validation_Error_End_And_Delete_Data_On_Position_Deletion_Not_On_Start_Or_End_Position",
				};

			var avvikService = new AvvikService();
			// The flag always has a value here, since every branch above either sets it or throws.
			avvikService.EndAndDeleteSickLeavesOnOrAfterDate(positionId, fromDate, transaction, deleteFromDateIsPositionStartDate.Value);
			_fravaersPlanService.EndAndDeletePlannedAbsenceOnOrAfterDate(positionId, fromDate, deleteFromDateIsPositionStartDate.Value, transaction);
			_registreringService.DeleteRegistrationsForPositionOnOrAfterDate(positionId, fromDate,
				deleteFromDateIsPositionStartDate.Value, transaction);
			_amlService.DeleteAmlCalculatedSumsByPositionId(positionId, fromDate, deleteFromDateIsPositionStartDate.Value, transaction);
			// Unlike the calls above, this one uses the explicit from and to dates rather than the
			// direction flag.
			_ansattService.SlettPeriodeTidsdataForAnsatt(positionId, fromDate, toDate, false, transaction);
		}

		public bool CheckIfUsernameIsInUse(string username, int employeeId)
		{
			return CheckIfUsernameIsInUse(username, employeeId, null);
		}
		/// <summary>
		/// Asks the data layer about the name for the given employee, as opposed to the overload
		/// below that takes no employee id.
		/// </summary>
		internal bool CheckIfUsernameIsInUse(string username, int employeeId, ITransactionHelper transaction)
		{
			Log.TraceEntry(username, employeeId, transaction);
			// no need for a transaction
			var t = DataHelper.GetTransactionObject(transaction);
			bool result;
			try
			{
				result = _db.CheckIfUsernameIsInUseForEmployee(username, employeeId, t);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null)
				{   // transaction made on this side - abort on errors
					t.Abort();
				}
				Log.TraceCatch(ex);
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

		public bool CheckIfUsernameIsInUse(string username)
		{
			return CheckIfUsernameIsInUse(username, null);
		}

		internal bool CheckIfUsernameIsInUse(string username, ITransactionHelper transaction)
		{
			Log.TraceEntry(username,transaction);
			// no need for a transaction
			var t = DataHelper.GetTransactionObject(transaction);
			bool result;
			try
			{
				// Checks the name across all employees, with no employee id to narrow it.
				result = _db.CheckIfUsernameIsInUse(username, t);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null)
				{   // transaction made on this side - abort on errors
					t.Abort();
				}
				Log.TraceCatch(ex);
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

		public bool DoesEmployeeWithUsernameExistWithAllPositionsMarkedDeleted(string username)
		{
			// Runs with a null transaction, so the overload it calls creates and manages its own
			// transaction.
			return DoesEmployeeWithUsernameExistWithAllPositionsMarkedDeleted(username, null);
		}
	}
}
