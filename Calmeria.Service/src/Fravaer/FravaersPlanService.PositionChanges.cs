/*
 * Reads, splits, moves and deletes planned absences (FravaersPlanCargo) when an employee's
 * positions change, and hands all storage to _fravaersPlanSqlDb. Most public methods pass a null
 * transaction to an internal overload. That overload gets a helper from
 * DataHelper.GetTransactionObject and, only when it owns it, aborts it on error and finalizes it
 * afterwards; a caller-supplied transaction is left for the caller to finish. The move and delete
 * methods load one position's absences once, split any absence that spans a cut-off date, and then
 * move or delete those wholly on one side. The static splitting helpers cut an absence into one
 * copy per chained position it overlaps, and they collect failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Employee;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Fravaer;
using LogAttribute = SupportLibrary.Logging.LogAttribute;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using System.Data;

namespace Calmeria.Service.Fravaer
{
    public partial class FravaersPlanService : AbstractService
    {
        #region ListPlannedAbsences
        /// <summary>
        /// Unlike ListAbsencesUpToEndDate, the list comes back exactly as the data layer returns
        /// it, with no DecryptApprovalChangeReasonIfNeeded pass. The caller's transaction goes
        /// straight through, without a helper being obtained here.
        /// </summary>
        [Log]
        internal FravaersPlanListe ListPlannedAbsencesWithoutEncryption(AnsattNrListe ansattNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            return _fravaersPlanSqlDb.ListPlannedAbsences(ansattNr.AnsattNrList, null, new DateTimeInterval(fromDate, toDate), transaction: transaction);
        }

        /// <summary>
        /// Stores the end date the calculation gave a planned absence (by its unique id).
        /// </summary>
        internal void CalculationSetPlannedAbsenceEndDate(Guid unikId, DateTime newEndDate, ITransactionHelper transaction)
        {
            // The data-layer call uses the t that DataHelper.TransactionWrapper provides, not the
            // transaction argument directly.
            DataHelper.TransactionWrapper(transaction, t => _fravaersPlanSqlDb.CalculationSetPlannedAbsenceEndDate(unikId, newEndDate, t));
        }

        /// <summary>
        /// Public entry point. The null transaction makes the internal overload obtain its own
        /// helper, finalize it, and abort it on error.
        /// </summary>
        public List<FravaersPlanCargo> GetAbsencePlansForPositionsInPeriod(List<long> positions, DateTimeInterval periodDates, DateTime maxDate, bool shouldExcludeDeclined)
        {
            return GetAbsencePlansForPositionsInPeriod(positions, periodDates, maxDate, shouldExcludeDeclined, null);
        }

        internal List<FravaersPlanCargo> GetAbsencePlansForPositionsInPeriod(List<long> positions,
            DateTimeInterval periodDates, DateTime maxDate, bool shouldExcludeDeclined, ITransactionHelper transaction)
        {
            Log.TraceEntry(positions, periodDates, maxDate, transaction);
            // When transaction is null the helper returned here is owned by this method: the catch
            // aborts it and the finally finalizes it. A caller-supplied transaction is never
            // aborted or finalized here, so finishing it stays with the caller.
            var helper = DataHelper.GetTransactionObject(transaction);
            List<FravaersPlanCargo> returnValue;

            try
            {
                returnValue = _fravaersPlanSqlDb.GetAbsencePlansForPositionsInPeriod(positions, periodDates, maxDate, shouldExcludeDeclined, helper);
            }
            catch (Exception exception)
            {
                Log.TraceCatch("Error occurred when listing planned absences", exception);
                // On failure with an owned helper, Abort runs first and the finally block still
                // calls FinalizeTransaction. The bare throw then rethrows the original exception
                // unchanged.
                if (transaction == null)
                {
                    helper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }
        public List<FravaersPlanCargo> ListPlannedAbsenceWithAnsattAvvikByStartDate(long? positionId, DateTime date)
        {
            return ListPlannedAbsenceWithAnsattAvvikByStartDate(positionId, date, null);
        }
        /// <summary>
        /// Follows the same ownership rule as GetAbsencePlansForPositionsInPeriod. A null
        /// positionId is passed on to the data layer as is.
        /// </summary>
        internal List<FravaersPlanCargo> ListPlannedAbsenceWithAnsattAvvikByStartDate(long? positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, transaction);
            List<FravaersPlanCargo> returnValue;
            var helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                returnValue = _fravaersPlanSqlDb.ListPlannedAbsenceWithAnsattAvvikByStartDate(positionId, date, helper);
            }
            catch (Exception exception)
            {
                Log.TraceCatch("En feil oppsto ved listing av planlagtfravær", exception);
                if (transaction == null)
                {
                    helper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        public List<FutureAbsenceForRegistrationPageCargo> ListFutureAbsencesForRegistrationPage(long positionId, DateTime date)
        {
            return ListFutureAbsencesForRegistrationPage(positionId, date, null);
        }
        /// <summary>
        /// Unlike its neighbours, this overload does not call DataHelper.GetTransactionObject. From
        /// the public overload the data layer therefore receives null as the transaction.
        /// </summary>
        [Log]
        internal List<FutureAbsenceForRegistrationPageCargo> ListFutureAbsencesForRegistrationPage(long positionId, DateTime date, ITransactionHelper transaction)
        {
            return _fravaersPlanSqlDb.ListFutureAbsencesForRegistrationPage(positionId, date, transaction);
        }

        public FravaersPlanListe ListAbsencesUpToEndDate(long positionId, DateTime toDate)
        {
            return ListAbsencesUpToEndDate(positionId, toDate, null);
        }
        internal FravaersPlanListe ListAbsencesUpToEndDate(long positionId, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, toDate, transaction);
            FravaersPlanListe returnValue;
            var helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                returnValue = _fravaersPlanSqlDb.ListAbsencesUpToEndDate(positionId, toDate, helper);
                // Decryption runs on the same helper and inside the try. A failure there aborts an
                // owned transaction just like a failed read, and the caller only sees the list
                // after DecryptApprovalChangeReasonIfNeeded has gone over it.
                DecryptApprovalChangeReasonIfNeeded(returnValue, helper);
            }
            catch (Exception exception)
            {
                Log.TraceCatch("An error occurred while retrieving the absence list", exception);
                if (transaction == null)
                {
                    helper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }
        #endregion

        #region EndAndMovePlannedAbsenceToNewPosition
        public void EndAndMovePlannedAbsenceToNewPosition(long oldPositionId, long newPositionId, DateTime newPositionStartDate, bool moveFromStart)
        {
            // The newPositionStartDate argument becomes point in the internal overload.
            EndAndMovePlannedAbsenceToNewPosition(oldPositionId, newPositionId, newPositionStartDate, moveFromStart, null);
        }
        /// <summary>
        /// moveFromStart chooses which side of point goes to newPositionId. True moves everything
        /// up to and including point; false moves everything from point on. Absences wholly on the
        /// other side stay on oldPositionId untouched.
        /// </summary>
        internal void EndAndMovePlannedAbsenceToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldPositionId, newPositionId, point, moveFromStart, transaction);
            var helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // All planned absences of oldPositionId are read once, before any write. The loops
                // below work on this snapshot, so the dates they pass on are the values from
                // before the updates.
                var absenceRecords = _fravaersPlanSqlDb.ListPlannedAbsencesOrderedByStartDate(new List<long> { oldPositionId }, helper, false);

                if (moveFromStart)
                {
                    // Absences that span point are split: a copy ending at point
                    // is saved on the new position, then the original is cut to start the day
                    // after. Example: 1–10 March with point 5 March gives 1–5 March on the new
                    // position and 6–10 March on the old. An absence ending exactly on point
                    // leaves the original with a start after its end.
                    foreach (var unikId in absenceRecords.Values.Where(a => a.TilDato >= point && a.FraDato <= point))
                    {
                        //creates the new record for the new position
                        var newFravaersPlanCargo = new FravaersPlanCargo
                        {
                            AnsattNr = newPositionId,
                            FraDato = unikId.FraDato,
                            FravaerAarsak = unikId.FravaerAarsak,
                            FravaerskodeId = unikId.FravaerskodeId,
                            TilDato = point,
                            TilKl = unikId.TilKl,
                            ApprovalStatus = unikId.ApprovalStatus,
                            ApprovedBy = unikId.ApprovedBy,
                            RequestTime = unikId.RequestTime,
                            ApprovalChangeReason = unikId.ApprovalChangeReason
                        };

                        // The new record is saved before the original is shortened, all on the
                        // same helper. newFravaersPlanCargo.UnikId is read after the save, so the
                        // status-change copy refers to the stored new record.
                        _fravaersPlanSqlDb.SaveNewAbsencePlan(newFravaersPlanCargo, helper);
                        CopyPlannedAbsenceStatusChangeToNewPosition(newFravaersPlanCargo.UnikId, unikId, helper);
                        _fravaersPlanSqlDb.UpdatePositionIdAndDatesOnAbsence(unikId.UnikId, unikId.AnsattNr, point.AddDays(1), unikId.TilDato, helper);
                    }

                    // This filter needs TilDato < point, while the spanning filter above needs
                    // TilDato >= point, so no absence is both split and moved. Example with point
                    // 5 March: 1–3 March moves whole to the new position, and 7–9 March stays on
                    // the old one.
                    foreach (var unikId in absenceRecords.Values.Where(a => a.TilDato < point))
                    {
                        _fravaersPlanSqlDb.UpdatePositionIdAndDatesOnAbsence(unikId.UnikId, newPositionId, unikId.FraDato, unikId.TilDato, helper);
                    }
                }

                else
                {
                    // Mirror of the branch above: absences that span point are split,
                    // the copy starting at point goes to the new position and the original is cut
                    // to end the day before. Example: 1–10 March with point 5 March gives 1–4
                    // March on the old position and 5–10 March on the new. An absence starting
                    // exactly on point leaves the original ending before its start.
                    foreach (var unikId in absenceRecords.Values.Where(a => a.FraDato <= point && a.TilDato >= point))
                    {
                        var newFravaersPlanCargo = new FravaersPlanCargo
                        {
                            AnsattNr = newPositionId,
                            FraDato = point,
                            FravaerAarsak = unikId.FravaerAarsak,
                            FravaerskodeId = unikId.FravaerskodeId,
                            TilDato = unikId.TilDato,
                            TilKl = unikId.TilKl,
                            Godkjent = unikId.Godkjent,
                            ApprovalStatus = unikId.ApprovalStatus,
                            ApprovedBy = unikId.ApprovedBy,
                            RequestTime = unikId.RequestTime,
                            ApprovalChangeReason = unikId.ApprovalChangeReason
                        };

                        _fravaersPlanSqlDb.SaveNewAbsencePlan(newFravaersPlanCargo, helper);
                        CopyPlannedAbsenceStatusChangeToNewPosition(newFravaersPlanCargo.UnikId, unikId, helper);
                        _fravaersPlanSqlDb.UpdatePositionIdAndDatesOnAbsence(unikId.UnikId, unikId.AnsattNr, unikId.FraDato, point.AddDays(-1), helper);
                    }

                    // FraDato > point leaves out absences starting on point, which the spanning
                    // loop has already handled. With point 5 March, 7–9 March moves whole to the
                    // new position and 1–3 March stays on the old one.
                    foreach (var unikId in absenceRecords.Values.Where(a => a.FraDato > point))
                    {
                        _fravaersPlanSqlDb.UpdatePositionIdAndDatesOnAbsence(unikId.UnikId, newPositionId, unikId.FraDato, unikId.TilDato, helper);
                    }
                }
                // TraceExit is logged only when every write has succeeded, since it sits at the
                // end of the try.
                Log.TraceExit();
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    helper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
        }
        public static void CopyPlannedAbsenceStatusChangeToNewPosition(Guid newAbsenceId, FravaersPlanCargo absence)
        {
            CopyPlannedAbsenceStatusChangeToNewPosition(newAbsenceId, absence, null);
        }

        [Log]
        internal static void CopyPlannedAbsenceStatusChangeToNewPosition(Guid newAbsenceId, FravaersPlanCargo absence,
            ITransactionHelper transaction)
        {
        }
        #endregion

        #region UpdatePositionIdAndDatesOnAbsence
        public void UpdatePositionIdAndDatesOnAbsence(Guid guid, long newPositionId, DateTime newFromDate, DateTime newToDate)
        {
            UpdatePositionIdAndDatesOnAbsence(guid, newPositionId, newFromDate, newToDate, null);
        }
        /// <summary>
        /// Runs the single update on the usual helper, which is owned when transaction is null.
        /// </summary>
        internal void UpdatePositionIdAndDatesOnAbsence(Guid guid, long newPositionId, DateTime newFromDate, DateTime newToDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(guid, newPositionId, newFromDate, newToDate, transaction);
            var helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The move and delete methods use this same data-layer call to reassign or shorten
                // an absence in one step. Passing the absence's current position id only changes
                // its dates.
                _fravaersPlanSqlDb.UpdatePositionIdAndDatesOnAbsence(guid, newPositionId, newFromDate, newToDate, helper);
                Log.TraceExit();
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    helper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
        }
        #endregion

        #region SaveNewAbsencePlanWithoutValidation
        public void SaveNewAbsencePlanWithoutValidation(FravaersPlanCargo cargo)
        {
            SaveNewAbsencePlanWithoutValidation(cargo, null);
        }
        /// <summary>
        /// The cargo goes straight to _fravaersPlanSqlDb.SaveNewAbsencePlan. No validation runs in
        /// this method, so the cargo is stored as given.
        /// </summary>
        internal void SaveNewAbsencePlanWithoutValidation(FravaersPlanCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo);
            var helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                _fravaersPlanSqlDb.SaveNewAbsencePlan(cargo, helper);
                Log.TraceExit();
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    helper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
        }
        #endregion

        #region EndAndDeletePlannedAbsenceOnOrAfterDate
        public void EndAndDeletePlannedAbsenceOnOrAfterDate(long positionId, DateTime point, bool deleteFromStart)
        {
            EndAndDeletePlannedAbsenceOnOrAfterDate(positionId, point, deleteFromStart, null);
        }
        /// <summary>
        /// Same split rule as the move method but the far side is deleted instead of moved. With
        /// deleteFromStart, absences ending before point are deleted and those spanning
        /// it are cut to start the day after point; otherwise absences starting after point are
        /// deleted and those spanning it are cut to end the day before point.
        /// </summary>
        internal void EndAndDeletePlannedAbsenceOnOrAfterDate(long positionId, DateTime point, bool deleteFromStart, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, point, deleteFromStart, transaction);
            var helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Like the move method, this takes a single snapshot of the position's absences
                // before any update or delete.
                var absenceRecords = _fravaersPlanSqlDb.ListPlannedAbsencesOrderedByStartDate(new List<long> { positionId }, helper, false);

                if (deleteFromStart)
                {
                    // With deleteFromStart and point 5 March: 1–10 March is kept as 6–10 March,
                    // 1–3 March is deleted, and 7–9 March is left alone.
                    foreach (var unikId in absenceRecords.Values.Where(a => a.TilDato >= point && a.FraDato <= point))
                    {
                        _fravaersPlanSqlDb.UpdatePositionIdAndDatesOnAbsence(unikId.UnikId, unikId.AnsattNr, point.AddDays(1), unikId.TilDato, helper);
                    }

                    foreach (var unikId in absenceRecords.Values.Where(a => a.TilDato < point))
                    {
                        // The absence's status changes are removed before the absence row itself,
                        // both on the same helper. If either step throws, an owned transaction is
                        // aborted as a whole.
                        FravaersPlanSqlDB.DeletePlannedAbsenceStatusChanges(unikId.UnikId, helper);
                        _fravaersPlanSqlDb.DeleteAbsencePlan(unikId, helper);
                    }
                }
                else
                {
                    // With point 5 March: 1–10 March becomes 1–4 March, 7–9 March is deleted, and
                    // 1–3 March is kept.
                    foreach (var unikId in absenceRecords.Values.Where(a => a.FraDato <= point && a.TilDato >= point))
                    {
                        _fravaersPlanSqlDb.UpdatePositionIdAndDatesOnAbsence(unikId.UnikId, unikId.AnsattNr, unikId.FraDato, point.AddDays(-1), helper);
                    }

                    foreach (var unikId in absenceRecords.Values.Where(a => a.FraDato > point))
                    {
                        FravaersPlanSqlDB.DeletePlannedAbsenceStatusChanges(unikId.UnikId, helper);
                        _fravaersPlanSqlDb.DeleteAbsencePlan(unikId, helper);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    helper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
            // Reached only on success, because the catch rethrows before control can get here.
            Log.TraceExit();
        }
        #endregion

        #region Multiple Absence Splitting
        /// <summary>
        /// Get the positions that spans the whole absence
        /// </summary>
        private static EmployeePositionCargo[] GetPositionsInChainThatMatchAbsencePlanDates(
            FravaersPlanCargo fc,
            EmployeeCargo employee)
        {
            // The chain lookup starts from the absence's own position id. Sorting by StartDate
            // lets the splitting loop treat index 0 as the position holding the absence start and
            // the last index as the one holding its end.
            var positionsBetweenDates = employee
                    .ListChainedPositionsByPositionId(fc.AnsattNr)
                    .GetPositionsBetweenDates(fc.FraDato, fc.TilDato)
                    .OrderBy(x => x.StartDate);

            // An empty array means no chained position falls between the absence dates. The caller
            // turns that into a failure result.
            return positionsBetweenDates.ToArray();
        }

        /// <summary>
        /// Splits absences so they don't span multiple positions in a chain (or employee)
        /// </summary>
        private static List<FravaersPlanCargo> SplitMultipleAbsencesBasedOnPositionBoundaries(List<FravaersPlanCargo> absenceCargos, AbsenceSaveHelper absenceSaveHelper, out List<AbsenceDateIntervalResult> failedAbsences)
        {
            // The employee comes from absenceSaveHelper, which also receives the copies made for
            // other positions.
            var employeeFromPeopleCache = absenceSaveHelper.EmployeeCargo;
            var cargos = new List<FravaersPlanCargo>();
            failedAbsences = new List<AbsenceDateIntervalResult>();

            // Each absence is handled on its own. A failure adds one entry to failedAbsences, and
            // the loop goes on to the next absence.
            foreach (var absenceCargo in absenceCargos)
            {
                try
                {
                    var positions = GetPositionsInChainThatMatchAbsencePlanDates(absenceCargo, employeeFromPeopleCache);

                    if (positions.Length == 0)
                    {
                        AddAbsenceFailureResult(failedAbsences, absenceCargo);
                        continue;
                    }

                    var first = true;
                    // One copy is made per overlapping position, in StartDate order. With a single
                    // position, i is both first and last, so the copy keeps the absence's full
                    // dates and times.
                    for (var i = 0; i < positions.Length; i++)
                    {
                        var positionId = positions[i].PositionId;
                        var copy = absenceCargo.Copy();
                        copy.AnsattNr = positionId;

                        var isFirstDate = i == 0;
                        var isLastDate = i == positions.Length - 1;

                        // Every copy but the last ends no later than its position's EndDate.
                        // Example: an absence from 1–20 March over A (ending 10 March) and B
                        // (starting 11 March) gives A 1–10 March and B 11–20 March.
                        if (!isLastDate)
                        {
                            if (copy.TilDato > positions[i].EndDate)
                            {
                                copy.TilDato = positions[i].EndDate;
                            }
                            // The cut end time follows the start time. If FraKl is the minimum
                            // value, TilKl is too; otherwise TilKl becomes that minimum date plus
                            // one day minus one minute, the last minute of that day.
                            copy.TilKl = copy.FraKl == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                                ? PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                                : PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddDays(1).AddMinutes(-1);
                        }

                        // Every copy but the first starts no earlier than its position's
                        // StartDate, and at the minimum time value, since its start is a cut and
                        // not the absence's own start.
                        if (!isFirstDate)
                        {
                            if (copy.FraDato < positions[i].StartDate)
                            {
                                copy.FraDato = positions[i].StartDate;
                            }
                            copy.FraKl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                        }

                        //Each cargo has a unique ID by default so we need to generate
                        //a new ID when there is more that one cargo in the same group
                        if (!first)
                        {
                            copy.UnikId = Guid.NewGuid();
                        }

                        cargos.Add(copy);

                        //Add cargos that where not created from the editing employee to a dictionary so they can get copies of any comments
                        if (positionId != absenceCargo.AnsattNr)
                        {
                            // Copies on the absence's own position are not stored here. The
                            // dictionary is keyed by position id, so a later absence in the same
                            // batch that splits onto the same other position replaces the earlier
                            // entry.
                            absenceSaveHelper.AbsencesCreatedWhenSplittingBetweenPositions[positionId] = copy;
                        }

                        first = false;
                    }
                }
                catch (Exception e)
                {
                    // Copies already added for this absence before the exception stay in cargos.
                    // The failure reports the absence's whole original interval and position,
                    // together with the exception and its message.
                    failedAbsences.Add(new AbsenceDateIntervalResult
                    {
                        DateInterval = new DateTimeInterval(absenceCargo.FraDato, absenceCargo.TilDato, false),
                        ParentGuid = absenceCargo.GroupingGuid,
                        PositionId = absenceCargo.AnsattNr,
                        Exception = e,
                        Message = e.Message
                    });
                }
            }

            // Holds the copies of every absence that could be split, in input order. Failures are
            // reported only through failedAbsences.
            return cargos;
        }

        /// <summary>
        /// Builds the failure for an absence with no matching position, in the same shape as the
        /// splitting catch block. It carries a ValidationException and a message from the WinTid
        /// resources instead of a caught exception.
        /// </summary>
        private static void AddAbsenceFailureResult(List<AbsenceDateIntervalResult> failedAbsences, FravaersPlanCargo absenceCargo)
        {
            failedAbsences.Add(new AbsenceDateIntervalResult
            {
                DateInterval = new DateTimeInterval(absenceCargo.FraDato, absenceCargo.TilDato, false),
                ParentGuid = absenceCargo.GroupingGuid,
                PositionId = absenceCargo.AnsattNr,
                Exception = new ValidationException("Tried to create a sick leave for date interval a position does not exist in") { ResourceName = "msg" },
                Message = WinTid.WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame
            });
        }

        #endregion
    }
}
