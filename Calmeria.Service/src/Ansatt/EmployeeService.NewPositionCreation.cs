using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Castle.Windsor;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Employee;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;

namespace Calmeria.Service.Ansatt
{
    public partial class EmployeeService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmployeeService));

        public EmployeePositionCargo GetPositionCargoByCardNumber(int cardNumber)
        {
            return GetPositionCargoByCardNumber(cardNumber, null);
        }

        [Log]
        internal EmployeePositionCargo GetPositionCargoByCardNumber(int cardNumber, ITransactionHelper transaction)
        {
            // TransactionWrapper receives the optional transaction, so the query can run in a
            // caller's transaction or in one of its own.
            return DataHelper.TransactionWrapper(transaction, t => _db.GetPositionCargoByCardNumber(cardNumber, t));
        }

        public Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditLogDataForPositions(List<long> selectedPositions)
        {
            return GetAuditLogDataForPositions(selectedPositions, null);
        }

        internal Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditLogDataForPositions(List<long> selectedPositions, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { selectedPositions, transaction });

            // The same ownership rule applies here: only a transaction created by this method is
            // aborted or finalized.
            var t = DataHelper.GetTransactionObject(transaction);
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> result;
            try
            {
                var positionEmployeeMapForAuditLog = GetPositionEmployeeCargoMapForAuditLogFromListOfPositions(selectedPositions, t);
                // Each selected position becomes a "userId" relation. A position listed twice
                // produces two identical pairs.
                var listOfCargoPairs = selectedPositions.Select(x => new Pair<string, long>("userId", x));
                var auditLogDataRelationList = new RelationList<string, long>(listOfCargoPairs);

                // Only changes to Name and ExternalSystemEmployeeNumber are tracked. The empty
                // RelationList means no secondary relations are included.
                result = auditLogDataRelationList.GetAuditChanges<EmployeeCargo>(
                                AuditLogDataKey.UserId,
                                AuditLogDataKey.NONE,
                                AuditLogDataKey.PositionId,
                                new RelationList<string, long>(),
                                positionEmployeeMapForAuditLog,
                                new Pair<AuditLogDataKey, Func<EmployeeCargo, object>>(AuditLogDataKey.Name, s => s.Name),
                                new Pair<AuditLogDataKey, Func<EmployeeCargo, object>>(AuditLogDataKey.ExternalEmployeeId, s => s.ExternalEmployeeId)
                            );
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        public PushNotificationType GetPushNotificationTypeForEmployee(int employeeId)
        {
            return GetPushNotificationTypeForEmployee(employeeId, null);
        }

        [Log]
        internal PushNotificationType GetPushNotificationTypeForEmployee(int employeeId, ITransactionHelper transaction)
        {
            // The value is assigned inside the lambda because this wrapper overload is used
            // without a return value. If the wrapper never runs the lambda, the enum default is
            // returned.
            PushNotificationType notificationType = default(PushNotificationType);
            DataHelper.TransactionWrapper(transaction, t => notificationType = _db.GetPushNotificationTypeForEmployee(employeeId, t));
            return notificationType;
        }

        public void UpdatePushNotificationTypeForEmployee(int employeeId, PushNotificationType type)
        {
            UpdatePushNotificationTypeForEmployee(employeeId, type, null);
        }

        [Log]
        internal void UpdatePushNotificationTypeForEmployee(int employeeId, PushNotificationType type, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _db.UpdatePushNotificationTypeForEmployee(employeeId, type, t));
        }

        /// <param name="selectedPositionId">String containing the position id to use as a base for the new position</param>
        /// <param name="startDate">The start date of the new position</param>
        /// <param name="endDate">The end date of the new position</param>
        /// <param name="description">Free text description of the new position</param>
        /// <param name="isPrimaryPosition">Whether or not the position should be primary</param>
        /// <param name="correlationId">If the given pension scheme enables correlation ids, all employment with this id are affected. If empty, only this position is affected.</param>
        /// <param name="managerId">The manager to be set on the new position</param>
        /// <param name="validateOnly">Whether or not to run all checks without actually changing any data</param>
        /// <param name="explicitPositionId">If supplied, the new position is created with this id instead of being given one by the sql function</param>
        /// <param name="transaction">Database transaction</param>
        /// <returns>A CreateNewPositionResult with information regarding the created position and what actions were taken during it's creation</returns>
        /// <exception cref="ArgumentException">selectedPositionId must be set</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal CreateNewPositionResult CreateNewPosition(string selectedPositionId, DateTime startDate, DateTime? endDate
            , string description, bool isPrimaryPosition, string correlationId, string managerId, bool validateOnly, long? explicitPositionId, ITransactionHelper transaction)
        {
            #region Checks&Balances

            // Only null and empty are rejected here. Whitespace or non-numeric text fails later,
            // at the parse.
            if (string.IsNullOrEmpty(selectedPositionId))
            {
                throw new ArgumentException("selectedPositionId must be set");
            }
            #endregion Checks&Balances

            List<string> actions;
            // When transaction is null a new transaction is created and owned here. It is aborted
            // on failure and finalized in finally. A caller-supplied transaction is left for the
            // caller to commit or abort.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // If no correlation ID is supplied, use the reserved string "__default". This ensures that all newly created
                // positions has a non-empty correlation ID, which is a prerequisite in the optimistic lock employed by
                // ChangeEmployeePositionCargo. If they did not have a correlation ID, then the positions of Ansatt 3 would
                // not get aligned when creating a new position
                var hasCorrelationAlignmentEnabled =
                    _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.PensjonsordningKorrelasjon, t) == "1";
                // The caller's correlation id is used only when the system value is exactly "1"
                // and the id is neither null nor empty. In every other
                // case the reserved "__default" is used.
                var correlationIdToUse = hasCorrelationAlignmentEnabled && !string.IsNullOrEmpty(correlationId)
                                             ? correlationId
                                             : "__default";

                // A non-numeric selectedPositionId makes long.Parse throw FormatException inside
                // the try. A transaction created here is then aborted.
                var basePosition = GetEmployeePositionCargoWithRelations(long.Parse(selectedPositionId), t);
                var newPositionCargo = EmployeePositionCargoWithRelations.CreateNewPosition(
                    basePosition, startDate, isPrimaryPosition, correlationIdToUse);
                if (explicitPositionId.HasValue)
                {
                    // Checking before the insert gives a clear error for an id that is already
                    // taken. It cannot rule out a race, which is why the row is read back after
                    // the insert.
                    if (_ansattService.CheckIfPositionIdInUse(explicitPositionId.Value, t))
                        throw new InvalidOperationException(
                            $"Cannot create a new position with explicit position_id {explicitPositionId.Value}: "
                            + "that id is already in use.");
                    newPositionCargo.PositionId = explicitPositionId.Value;
                }
                // A null end date is stored as the minimum-date constant rather than as null, so
                // an open-ended position still has a non-null EndDate.
                newPositionCargo.EndDate = endDate ?? PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                newPositionCargo.Description = description;
                // Creation goes through the start/end change path with the Delete shrink option, so
                // any adjustment to other positions is reported in Actions. validateOnly is passed
                // through, so a dry run returns the same actions without changing data.
                actions = ChangeEmployeePositionStartEnd(newPositionCargo, managerId, PositionShrinkOptions.Delete, validateOnly, t).Actions.ToList();

                // A validation-only run inserts nothing, so there is no row to read back and the
                // check is skipped.
                if (explicitPositionId.HasValue && !validateOnly)
                {
                    // Open the newly inserted row by ID, and detect if another position (of another employee nontheless)
                    // took the ID we wanted between our SELECT statement above and the INSERT.
                    // This is extremely unlikely, but very important to detect, so that the id is EXACTLY as expected:
                    // the gdi job using it will check for an exact match, and otherwise fail and leave the products without an Ansatt 3 id.
                    var positionRead = _db.GetEmployeePosition(explicitPositionId.Value, t);
                    // The row is matched by employee and start date only. If the id was taken
                    // between the in-use check and the insert, the row read belongs to someone
                    // else, and throwing here rolls back a transaction this method owns.
                    if (positionRead.EmployeeId != basePosition.EmployeeId
                        || positionRead.StartDate.Date != startDate.Date)
                        throw new InvalidOperationException(
                            $"Explicit position_id {explicitPositionId.Value} was taken by another position while this one was being created; "
                            + "the new position did not get that id.");
                }
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            // NewPositionId is -1 for a validation-only run and whenever no explicit id was given;
            // only a committed create with an explicit id reports a real id, so callers cannot
            // read a generated id from this result.
            return new CreateNewPositionResult(
                newPositionId: validateOnly ? -1 : explicitPositionId ?? -1,
                actions: actions);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetEmployeeIdFromUserName(string userName, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _db.GetEmployeeIdFromUserName(userName, t));
        }

        public class CreateNewPositionResult
        {
            public CreateNewPositionResult(long newPositionId, List<string> actions)
            {
                NewPositionId = newPositionId;
                Actions = actions;
            }

            /// <summary>
            /// This id is -1 unless an explicit id was supplied and the run was not
            /// validation-only.
            /// </summary>
            public long NewPositionId { get; private set; }

            public List<string> Actions { get; private set; }
        }

        public class ChangeEmployeePositionStartEndResult
        {
            public ChangeEmployeePositionStartEndResult(bool succeeded, List<string> actions)
            {
                Succeeded = succeeded;
                Actions = actions;
            }

            public List<string> Actions { get; private set; }

            public bool Succeeded { get; private set; }
        }
    }
}
