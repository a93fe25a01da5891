/*
 * Serves employee lookups and updates: resigned employees, applying position date changes,
 * notification settings, duplicate email checks, password reset tokens and a position's first
 * calendar and deviation dates. A position date change flows from UpdateEmployeePositionDates,
 * which checks the prepared EmployeePositionHelper, into ExecuteActions. ExecuteActions runs each
 * action in turn through a private handler that reads and saves employees, positions, absences and
 * balances under one transaction. Most public methods are thin wrappers that pass a null
 * transaction to an internal or private overload. That overload then owns the transaction object
 * it gets from DataHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Employee;
using Calmeria.Resources;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.ShiftPlan;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using static Calmeria.Cargo.Ansatt.EmployeePositionHelper;

namespace Calmeria.Service.Ansatt
{
    public partial class EmployeeService : AbstractService
    {
        #region Employee
        #region Employee position

        #region Resigned employees
        /// <summary>
        /// Public entry point with a null transaction, so the overload below owns the transaction
        /// object it gets from DataHelper.
        /// </summary>
        public List<EmployeeCargo> ListResignedEmployees(DateTime resignedBeforeDate)
        {
            return ListResignedEmployees(resignedBeforeDate, null);
        }

        /// <summary>
        /// Returns whatever the SQL query reports as resigned before resignedBeforeDate; the date
        /// filter itself is applied in EmployeeSqlDb, not here.
        /// </summary>
        internal List<EmployeeCargo> ListResignedEmployees(DateTime resignedBeforeDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(resignedBeforeDate, transaction);

            // The transaction pattern used across this file: with a null transaction this method
            // owns the returned object, aborting it on an exception and finalizing it in finally,
            // while a transaction passed in is left for the caller to complete.
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            List<EmployeeCargo> result;

            try
            {
                // Uses a new EmployeeSqlDb instance for this query rather than the shared _db
                // field used elsewhere in the class.
                result = new EmployeeSqlDb().ListResignedEmployees(resignedBeforeDate, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error retrieving resigned employees", e);
                if (transaction == null)
                {
                    // The catch block runs before finally, so on failure an owned transaction is
                    // first aborted and then finalized; the bare throw keeps the original stack
                    // trace.
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }
        #endregion

        /// <summary>
        /// Updates the dates of the specified position and all affected positions or times which falls outside the new start and end dates.
        /// </summary>
        /// <param name="employeePositionHelper">The position to update its dates for.</param>
        /// <param name="transaction">The transaction to use.</param>
        /// <exception cref="WinTidApplicationException"></exception>
        private void UpdateEmployeePositionDates(EmployeePositionHelper employeePositionHelper,
            ITransactionHelper transaction)
        {
            // IsLegalChange is tested before CanExecuteActions, so a change that fails both
            // reports the legality failure. Both failures use the same resource name and pass
            // FailReason as parameter "0", while the message text also carries the helper's log
            // joined with newlines.
            Log.TraceEntry(employeePositionHelper, transaction);

            var helper = employeePositionHelper;
            if (!helper.IsLegalChange)
            {
                var exception =
                    new WinTidApplicationException("Updating dates fails. Reason: " + helper.FailReason + ". Log: " +
                                                   string.Join(Environment.NewLine, helper.Log))
                    {
                        ResourceName = "WinTid_Employee_Position_Validation_Error_Update_Failure"
                    };
                exception.ParamDictionary.Add("0", helper.FailReason);
                throw exception;
            }

            if (!helper.CanExecuteActions)
            {
                var exception =
                    new WinTidApplicationException("Updating dates can not be executed. Reason: " + helper.FailReason +
                                                   ". Log: " + string.Join(Environment.NewLine, helper.Log))
                    {
                        ResourceName = "WinTid_Employee_Position_Validation_Error_Update_Failure"
                    };
                exception.ParamDictionary.Add("0", helper.FailReason);
                throw exception;
            }

            // Nothing is written until both checks pass; lastUpdatedBy is used only when an
            // AddNewPosition action saves its new position.
            var actions = helper.Actions;
            var lastUpdatedBy = helper.LastUpdatedBy;
            ExecuteActions(actions, lastUpdatedBy, transaction);

            Log.TraceExit();
        }

        /// <summary>
        /// Runs the actions in list order against the caller's transaction, so later actions see
        /// earlier writes, and an exception stops the loop with rollback left to the transaction's
        /// owner. Dispatch compares the runtime type's simple name with nameof, so only those exact
        /// type names match; any other type reaches default and throws.
        /// </summary>
        public void ExecuteActions(List<PositionChangeAction> actions, string lastUpdatedBy, ITransactionHelper transaction)
        {
            foreach (var action in actions)
            {
                Log.Debug($"Executing action: {action}");
                switch (action.GetType().Name)
                {
                    case nameof(GrowEmployeeStart):
                        GrowEmployeeStartAction((GrowEmployeeStart)action, transaction);
                        break;

                    case nameof(GrowEmployeeEnd):
                        GrowEmployeeEndAction((GrowEmployeeEnd)action, transaction);
                        break;

                    case nameof(DeletePosition):
                        long? transferLogDataToPosition = null;
                        // Find scans the whole list, before and after this action, and returns
                        // only the first MoveDataBetweenPositions. The deleted position's audit
                        // log moves to that action's destination only when its source is the
                        // deleted position; otherwise no destination is passed.
                        var deleteDataFromDelAction = (MoveDataBetweenPositions)actions.Find(e => e.GetType().Name == nameof(MoveDataBetweenPositions));
                        if (deleteDataFromDelAction != null && ((DeletePosition)action).PositionId == deleteDataFromDelAction.SourcePositionId)
                        {
                            transferLogDataToPosition = deleteDataFromDelAction.DestinationPositionId;
                        }

                        DeletePositionAction((DeletePosition)action, transferLogDataToPosition, transaction);
                        break;

                    case nameof(ShrinkPosition):
                        ShrinkPositionAction((ShrinkPosition)action, transaction);
                        break;

                    case nameof(GrowPosition):
                        GrowPositionAction((GrowPosition)action, transaction);
                        break;

                    case nameof(AddNewPosition):
                        // create the new position from the template position with start + end from action and save it
                        long newPositionId = AddNewPositionAction((AddNewPosition)action, lastUpdatedBy, transaction);

                        // if we deleted a position since, replace the new position ID in uncalculated actions
                        actions.SetNewPositionIdForActions(newPositionId);
                        break;

                    case nameof(DeleteDataFromPosition):
                        DeleteDataFromPositionAction((DeleteDataFromPosition)action, transaction);
                        break;

                    // UnapproveData is accepted but does nothing besides the warning, so it never
                    // aborts the run.
                    case nameof(UnapproveData):
                        Log.Warn("Ignoring UnapproveAction.");
                        break;

                    case nameof(MoveDataBetweenPositions):
                        MoveDataBetweenPositionsAction((MoveDataBetweenPositions)action, transaction);
                        break;

                    case nameof(UpdateInResultOnPosition):
                        // System setting pos_copy_result_from_all_chains equal to "1" lets the
                        // balance copy follow prior positions across all chains. A missing setting
                        // or any other value keeps it off.
                        var wtSystemCargo = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.pos_copy_result_from_all_chains, transaction);
                        var copyInResultsFromAllChains = wtSystemCargo != null && wtSystemCargo.Value == "1";
                        // The system setting is read again for each UpdateInResultOnPosition
                        // action, inside the same transaction.
                        UpdateInResultsOnPositionAction((UpdateInResultOnPosition)action, transaction, copyInResultsFromAllChains);
                        break;

                    // An unmatched action type aborts the run; actions already executed remain in
                    // the transaction until its owner aborts or finalizes it.
                    default:
                        throw new WinTidApplicationException("Unknown EmployeePosition date change action (" +
                                                             action.GetType().Name +
                                                             ")")
                        { ResourceName = "WinTid_Employee_Position_Validation_Error_Unknown_Date_Change_Action" };
                }
            }
        }

        /// <summary>
        /// Ends sick leave and planned absence at the action's boundary and hands them to the same
        /// position, since positionId and newPositionId are equal. At a position start the last
        /// date is the day before the boundary and is included: a boundary of 10 March gives 9
        /// March, inclusive. At the end it is the day after and excluded: a boundary of 20 March
        /// gives 21 March, exclusive.
        /// </summary>
        private void SplitAbsencesInGapAction(SplitAbsencesInGap action, ITransactionHelper transaction)
        {
            AvvikService sickLeaveService = new();
            FravaersPlanService fravaersPlanService = new();

            var positionId = action.PositionId;
            var newPositionId = action.PositionId; // the same position ID
            DateTime lastDateForAbsence;
            bool includeLastDate;

            if (action.Location == PositionLocation.PositionStart)
            {
                includeLastDate = true;
                lastDateForAbsence = action.PositionBoundary.AddDays(-1);
            }
            else
            {
                includeLastDate = false;
                lastDateForAbsence = action.PositionBoundary.AddDays(1);
            }

            sickLeaveService.EndAndMoveSickLeaveToNewPosition(positionId, newPositionId, lastDateForAbsence, includeLastDate, transaction);
            fravaersPlanService.EndAndMovePlannedAbsenceToNewPosition(positionId, newPositionId, lastDateForAbsence, includeLastDate, transaction);
        }

        /// <summary>
        /// Allows only moving the employee's start earlier. The check uses SanitizedStartDate,
        /// while the message shows the raw StartDate. Example: a start of 1 Feb with NewStart 15
        /// Jan saves 15 Jan; NewStart 1 Feb or later throws, because an equal date counts as not
        /// growing.
        /// </summary>
        private void GrowEmployeeStartAction(GrowEmployeeStart action, ITransactionHelper transaction)
        {
            var employee = GetEmployee(action.EmployeeId, transaction);

            if (employee.SanitizedStartDate <= action.NewStart)
            {
                throw new WinTidApplicationException(
                        $"Employee with id {action.EmployeeId} start date is {employee.StartDate} and it makes no sense to 'grow' it to {action.NewStart}")
                    {
                        ResourceName = "WinTid_Employee_Position_Validation_Error_Grow_Employee_Start_Old_Start_Higher",
                        ParamDictionary = new Dictionary<string, object>
                        {
                            {"1", employee.StartDate},
                            {"2", action.NewStart}
                        }
                    };
            }

            employee.StartDate = action.NewStart;
            _db.SaveEmployee(employee, transaction);
        }

        private void GrowEmployeeEndAction(GrowEmployeeEnd action, ITransactionHelper transaction)
        {
            var employee = GetEmployee(action.EmployeeId, transaction);

            // Mirror of the start check: only a NewEnd strictly later than the sanitized end
            // passes. For example, an end of 30 June accepts 31 July but rejects 30 June.
            if (employee.SanitizedEndDate >= action.NewEnd)
            {
                throw new WinTidApplicationException(
                        $"Employee with id {action.EmployeeId} end date is {employee.EndDate} and it makes no sense to 'grow' it to {action.NewEnd}")
                    {
                        ResourceName = Resources.WinTid.WinTid_Employee_Position_Validation_Error_Grow_Employee_End_Old_End_Lower,
                        ParamDictionary = { { "1", employee.EndDate }, { "2", action.NewEnd } }
                    };
            }

            // A NewEnd of DateTime.MaxValue is not stored as is but replaced with the value of
            // PublicConstants.DATETIME_MINVALUE_FOR_WINTID(); any other date is stored unchanged.
            employee.EndDate = action.NewEnd == DateTime.MaxValue
                ? PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                : action.NewEnd;
            _db.SaveEmployee(employee, transaction);
        }

        private void DeletePositionAction(DeletePosition action, long? transferLogDataToPosition, ITransactionHelper transaction)
        {
            AuditLogService auditLogService = new();
            // Log entries are moved before the position is deleted, so the source position still
            // exists while they are reassigned.
            if (transferLogDataToPosition.HasValue)
            {
                auditLogService.MoveLogEntriesBetweenPositions(action.PositionId, transferLogDataToPosition.Value, transaction);
            }

            _ansattService.DeleteEmployeePosition(action.PositionId, true, transaction);
        }

        /// <summary>
        /// Shift plan assignments are corrected against the new range before the dates are saved.
        /// Both start and end are written from the action, even when only one of them changed.
        /// </summary>
        private void ShrinkPositionAction(ShrinkPosition action, ITransactionHelper transaction)
        {
            // Find all ShiftPlanAssignments to/from position, and remove them it if no longer exists.
            _shiftPlanService.CorrectPositionsShiftPlanAssignmentsByDate(action.PositionId, action.NewStart, action.NewEnd, transaction);


            // Move start/end to new
            var position = GetEmployeePositionCargo(action.PositionId, transaction);
            position.StartDate = action.NewStart;
            position.EndDate = action.NewEnd;
            _db.SaveEmployeePosition(position, transaction);
        }

        /// <summary>
        /// Unlike ShrinkPositionAction, growing leaves shift plan assignments alone; it only
        /// overwrites both dates and saves the position.
        /// </summary>
        private void GrowPositionAction(GrowPosition action, ITransactionHelper transaction)
        {
            // Move start/end to new
            var position = GetEmployeePositionCargo(action.PositionId, transaction);
            position.StartDate = action.NewStart;
            position.EndDate = action.NewEnd;
            _db.SaveEmployeePosition(position, transaction);
        }

        /// <summary>
        /// Copies the template's primary flag and correlation id into the new position, then sets
        /// the end date and calls SanitizeAsNewPosition before saving. brukerId is the
        /// lastUpdatedBy passed in by ExecuteActions, and the returned id is what ExecuteActions
        /// hands to SetNewPositionIdForActions.
        /// </summary>
        private long AddNewPositionAction(AddNewPosition action, string brukerId, ITransactionHelper transaction)
        {
            var templatePosition = action.TemplatePosition;

            var newPosition = EmployeePositionCargoWithRelations.CreateNewPosition(
                templatePosition,
                action.StartDate,
                templatePosition.IsPrimaryPosition,
                templatePosition.CorrelationId,
                null);
            newPosition.EndDate = action.EndDate;
            newPosition.SanitizeAsNewPosition();

            return SaveEmployeePositionCargoWithRelations(newPosition, brukerId, transaction);
        }

        /// <summary>
        /// Aligns the position's in-result balance with its single predecessor. Existing in-results
        /// are dropped when forced or misdated and kept when still valid. Otherwise the
        /// predecessor's out-result balance is copied, but only when the two positions point at
        /// each other unambiguously. Passing employee avoids reloading it by position id.
        /// </summary>
        private void UpdateInResultsOnPositionAction(UpdateInResultOnPosition action, ITransactionHelper transaction, bool copyInResultsFromAllChains = false, EmployeeCargo employee = null)
        {
            long positionId = action.PositionId;
            employee ??= GetEmployeeByPositionId(action.PositionId, transaction);
            // Single throws if the position is missing from the employee's positions or appears
            // more than once.
            var targetPosition = employee.AllPositions.Single(x => x.PositionId == positionId);
            var results = _resultatKorreksjonsService.ListInResultOnPositions(positionId, transaction);
            var hasDeletedCorrectionsFromEarlierPosition = false;
            bool hasInResultOnPostion = results.Any();
            // Because && binds tighter than ||, ForceUpdate alone clears in-results even when
            // there are none. Without it, any entry not dated the day before the start counts as
            // stale. For a start of 1 March 2023 the expected date is 28 February, and a single
            // entry on 27 February causes all entries to be deleted.
            if (action.ForceUpdate || hasInResultOnPostion && results.Any(x => x.Dato != targetPosition.StartDate.AddDays(-1)))
            {
                _resultatKorreksjonsService.DeleteInResultsFromPositions(positionId, transaction);
                hasInResultOnPostion = false;
                // Days from the position's start are marked uncalculated right after the delete;
                // the flag set next keeps this from being repeated at the end.
                _registreringService.SetDaysUncalculatedForUnapprovedPositionDatesOrAll([new KeyValuePair<DateTime, long>(targetPosition.StartDate, positionId)], transaction);
                hasDeletedCorrectionsFromEarlierPosition = true;
            }
            // In-results that passed the date check are kept and nothing is copied over them.
            if (hasInResultOnPostion)
            {
                return;
            }
            // With no single predecessor (none, or several), the position keeps no in-result at
            // all.
            if (!InResultHelper.TryGetUnambiguousPriorPosition(employee.AllPositions, positionId, copyInResultsFromAllChains, out var sourcePosition))
            {
                return;
            }
            // The check runs in both directions: the predecessor's own unambiguous next position
            // must be this one. If the predecessor leads elsewhere or ambiguously, nothing is
            // copied.
            if (!InResultHelper.TryGetUnambiguousNextPosition(employee.AllPositions, sourcePosition.PositionId, copyInResultsFromAllChains, out var nextPosition) || nextPosition.PositionId != positionId)
            {
                return;
            }
            // The target's start date is passed as the reference date for the copied balance.
            CopyOutResultAccumulatedBalanceToOtherPosition(sourcePosition.PositionId, positionId, targetPosition.StartDate, transaction);
            if (!hasDeletedCorrectionsFromEarlierPosition)
            {
                _registreringService.SetDaysUncalculatedForUnapprovedPositionDatesOrAll([new KeyValuePair<DateTime, long>(targetPosition.StartDate, positionId)], transaction);
            }
        }

        private void DeleteDataFromPositionAction(DeleteDataFromPosition action, ITransactionHelper transaction)
        {
            // Passes the position's original start and end together with the start and end of the
            // data range taken from the action.
            EndAndDeleteDataOnPosition(action.PositionId, action.OriginalPositionStartDate, action.OriginalPositionEndDate, action.Start, action.End, transaction);
        }

        private void MoveDataBetweenPositionsAction(MoveDataBetweenPositions action, ITransactionHelper transaction)
        {
            // fra = source position - til = destination position
            var sourcePosition = GetEmployeePositionCargo(action.SourcePositionId, transaction);
            var destinationPosition = GetEmployeePositionCargo(action.DestinationPositionId, transaction);

            // The other position is before current if it starts before
            bool moveToEndBoundary = destinationPosition.SanitizedStartDate <= sourcePosition.SanitizedStartDate;

            // New end date gap position will end at, either before or after the "new" position, as we did "prefer sick leaves to split instead of delete"
            DateTime endNewPosition = moveToEndBoundary ? destinationPosition.EndDate : destinationPosition.StartDate;
            // moveToEndBoundary is true when the destination starts on or before the source.
            // Example: source 1 to 30 June and destination 1 January to 31 May give true and the
            // date 31 May. A destination starting 1 July gives false and the date 1 July.
            // Sanitized starts decide the direction, but the raw EndDate or StartDate is passed
            // on.
            EndAndMoveDataToNewPosition(sourcePosition.PositionId, destinationPosition.PositionId, endNewPosition, moveToEndBoundary, transaction);
        }
        #endregion


        #region Employee Notification
        /// <summary>
        /// Save employee notification settings
        /// </summary>
        /// <param name="employeeId"></param>
        /// <param name="notificationType"></param>
        /// <param name="enabled"></param>
        /// <param name="numberOfDaysForMsg"></param>
        /// <param name="sendNotifsOnWorkDays"></param>
        public void SaveEmployeeNotification(int employeeId, string notificationType, bool enabled, int numberOfDaysForMsg, bool sendNotifsOnWorkDays)
        {
            // Public wrapper with a null transaction, so the overload below owns its transaction
            // object.
            SaveEmployeeNotification(employeeId, notificationType, enabled, numberOfDaysForMsg, sendNotifsOnWorkDays, null);
        }

        internal void SaveEmployeeNotification(int employeeId, string notificationType, bool enabled, int numberOfDaysForMsg, bool sendNotifsOnWorkDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, notificationType, enabled, numberOfDaysForMsg, sendNotifsOnWorkDays, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // if the numberOfDaysForMessage is missing and we are setting noticications to enabled, then just default to 15.
                if (enabled && numberOfDaysForMsg <= 0)
                {
                    // Only the enabled path uses the default. Zero or negative days while
                    // disabling are ignored, because disabling deletes the setting.
                    numberOfDaysForMsg = 15;
                }

                if (enabled)
                {
                    // Checks for an existing setting first, so enabling twice updates it instead
                    // of inserting a second entry.
                    if (!_notifDb.CheckIfEmployeeNotificationIsSet(employeeId, notificationType, transactionObject))
                    {
                        _notifDb.SaveEmployeeNotification(employeeId, notificationType, numberOfDaysForMsg, sendNotifsOnWorkDays, transactionObject);
                    }
                    else
                    {
                        _notifDb.UpdateEmployeeNotification(employeeId, notificationType, numberOfDaysForMsg, sendNotifsOnWorkDays, transactionObject);
                    }
                }
                else
                {
                    // Disabling deletes the setting of this type for the employee; the day count
                    // and workday flag are not used on this path.
                    _notifDb.DeleteEmployeeNotificationsForEmployee(employeeId, notificationType, transactionObject);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }
        #endregion

        public int? GetEmployeeIdByEmail(string email)
        {
            // Public wrapper with a null transaction.
            return GetEmployeeIdByEmail(email, null);
        }

        internal int? GetEmployeeIdByEmail(string email, ITransactionHelper transaction)
        {
            Log.TraceEntry(email, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A blank email returns null without querying. Because the return sits inside try,
                // the finally block still finalizes an owned transaction.
                if (string.IsNullOrWhiteSpace(email))
                {
                    return null;
                }

                var employeeId = (int?)null;

                // Keys are turned into strings to fit the helper's dictionary type; ToDictionary
                // throws if two rows produce the same key string.
                var parsedEmailsAndUsers = _db.ListEmployeesWithSimilarEmail(email, transactionObject).ToDictionary(x => x.Key.ToString(), x => x.Value);

                // If a dup was found, send the employee id to the client
                var dupe = GetDuplicateEmailFromEmailsAndUsers(parsedEmailsAndUsers, email);
                if (dupe != null)
                {
                    // The helper returns the matching employee's key as a string, which
                    // Convert.ToInt32 parses back into an id. A key that is not an integer string
                    // throws here, and an owned transaction is then aborted.
                    employeeId = Convert.ToInt32(dupe.Value.Item1);
                }

                Log.TraceExit(employeeId);
                return employeeId;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }

        public long? GetEmployeeExternalIdByUsername(string username)
        {
            return GetEmployeeExternalIdByUsername(username, null);
        }

        internal long? GetEmployeeExternalIdByUsername(string username, ITransactionHelper transaction)
        {
            Log.TraceEntry(username, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null result from the data layer is returned unchanged, and the exit trace
                // records it.
                var result = _db.GetEmployeeExternalIdByUsername(username, transactionObject);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }

        public int InsertEmployeePasswordResetToken(int employeeId, string token, string timestamp)
        {
            return InsertEmployeePasswordResetToken(employeeId, token, timestamp, null);
        }

        internal int InsertEmployeePasswordResetToken(int employeeId, string token, string timestamp, ITransactionHelper transaction)
        {
            // The token argument is left out of the entry trace; only employeeId, timestamp and
            // the transaction are logged.
            Log.TraceEntry(employeeId, timestamp, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            int result;

            try
            {
                result = _db.InsertEmployeePasswordResetToken(employeeId, token, timestamp, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        public UserPasswordResetCargo GetPasswordResetTokenTimestamp(string token)
        {
            return GetPasswordResetTokenTimestamp(token, null);
        }

        private UserPasswordResetCargo GetPasswordResetTokenTimestamp(string token, ITransactionHelper transaction)
        {
            // Only the transaction is traced on entry; the token is not.
            Log.TraceEntry(transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            UserPasswordResetCargo result;

            try
            {
                // The lookup is keyed by the token string alone, and a null result from the data
                // layer is returned unchanged.
                result = _db.GetPasswordResetTokenTimestamp(token, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        public void DeletePasswordResetToken(int employeeId)
        {
            DeletePasswordResetToken(employeeId, null);
        }

        private void DeletePasswordResetToken(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The delete is keyed by employee id, not by a particular token.
                _db.DeletePasswordResetToken(employeeId, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public (string, string)? GetDuplicateEmailOfDifferentEmployee(int employeeId, string email)
        {
            return GetDuplicateEmailOfDifferentEmployee(employeeId, email, null);
        }

        internal (string, string)? GetDuplicateEmailOfDifferentEmployee(int employeeId, string email, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, email, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A blank email returns null before the database is queried, and the exit trace
                // records null.
                if (string.IsNullOrWhiteSpace(email))
                {
                    Log.TraceExit(null);
                    return null;
                }
                (string, string)? result = GetDuplicateEmailFromEmailsAndUsers(_db.ListSimilarEmailsOfOtherEmployees(employeeId, email, transactionObject), email);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Checks the email from the employee with the other employees emails & users and if there is a duplicate,
        /// returns the key (the employeeId) and the matched email. In the case there is no duplicate then null is
        /// returned. Comparisons are case insensitive
        /// </summary>
        /// <returns>Tuple of the key and the duplicate email, or null if there is none.</returns>
        public static (string, string)? GetDuplicateEmailFromEmailsAndUsers(Dictionary<string, string> parsedEmailsAndUsers, string email)
        {
            // Blank input yields null before the dictionary is examined, so a null dictionary is
            // never touched in that case.
            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }

            // Only the target is trimmed here; stored entries are trimmed one by one below.
            string target = email.Trim();

            if (!parsedEmailsAndUsers.IsNullOrEmpty())
            {
                foreach (var idAndEmailsOrUsers in parsedEmailsAndUsers)
                {
                    // Each value is a comma-separated list. Entries are trimmed, blanks dropped,
                    // and case-insensitive repeats collapsed to their first occurrence. Example:
                    // the value "Xy, b" with email " xy " trims the target to "xy", keeps "Xy" and
                    // "b", and matches "Xy". The returned email keeps the stored casing, not the
                    // caller's.
                    var matchedEmail = idAndEmailsOrUsers.Value.Split(',')
                        .Select(x => x?.Trim())
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList()
                        .FirstOrDefault(x => string.Equals(x, target, StringComparison.OrdinalIgnoreCase));

                    if (matchedEmail != null)
                    {
                        // The first dictionary entry with a match wins. When several employees
                        // match, which key is returned follows the dictionary's enumeration order.
                        return (idAndEmailsOrUsers.Key, matchedEmail);
                    }
                }
            }
            return null;
        }

        public (string, string)? GetDuplicateEmailOfEmployeesNotLinkedToManager(string email, string brukerId, int employeeIdToExclude)
        {
            // The public brukerId argument is passed through as managerId.
            return GetDuplicateEmailOfEmployeesNotLinkedToManager(email, brukerId, employeeIdToExclude, null);
        }

        internal (string, string)? GetDuplicateEmailOfEmployeesNotLinkedToManager(string email, string managerId, int employeeIdToExclude, ITransactionHelper transaction)
        {
            Log.TraceEntry(email, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Only email and transaction are traced. A blank email still reaches the database,
                // and the helper then returns null.
                var duplicate = GetDuplicateEmailFromEmailsAndUsers(_db.GetDuplicateEmailOfEmployeesNotLinkedToManager(managerId, email, employeeIdToExclude, transactionObject), email);
                Log.TraceExit(duplicate);
                return duplicate;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }

        public DateTime? GetPositionFirstCalendarStart(long positionId)
        {
            return GetPositionFirstCalendarStart(positionId, null);
        }

        internal DateTime? GetPositionFirstCalendarStart(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, transaction });

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime? result;

            try
            {
                // A null result from the data layer comes back unchanged and is also what the exit
                // trace records.
                result = _db.GetPositionFirstCalendarStart(positionId, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        public DateTime? GetPositionFirstDeviation(long positionId)
        {
            return GetPositionFirstDeviation(positionId, null);
        }

        internal DateTime? GetPositionFirstDeviation(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, transaction });

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime? result;

            try
            {
                // As with the calendar start above, a null result from the data layer is returned
                // unchanged.
                result = _db.GetPositionFirstDeviation(positionId, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Writes the position's deviation calendar entry on the date with the given main and
        /// production schemes (the entry of the date has been cleared before, so it is added as a
        /// new one), and sets the schemes on the day and marks it uncalculated, so the planned
        /// absence and the results of the day are worked out again on the replaced calendar.
        /// </summary>
        internal void UpdateReplaceAnsattDeviationCalendar(long positionId, DateTime date, int mschema, int pschema, ComingFromTypeEnum comingFrom, ITransactionHelper transaction)
        {
            var deviationCalendar = new AnsattAvvikKalenderCargo(positionId, date, mschema, pschema, comingFrom) { IsNew = true };
            // The single entry goes through the batch method as a one-item list. It runs inside
            // the caller's transaction, which this method neither aborts nor finalizes.
            new AnsattTilordningService().AddOrUpdatePositionDeviationCalendarsInBatches(new List<AnsattAvvikKalenderCargo> { deviationCalendar }, transaction);
        }

        public List<int> GetEmployeeIdsFromPositionIds(List<long> positions)
        {
            // Public wrapper passing a null transaction, like the other public overloads in this
            // class.
            return GetEmployeeIdsFromPositionIds(positions, null);
        }


        #endregion
    }
}
