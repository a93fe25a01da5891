/*
 * Validates and saves edits to existing sick-leave absences, one position at a time, and records
 * each outcome in an AbsenceSaveResult. UpdateSickLeavesInListForPosition checks end dates and
 * builds a SickLeaveSaveHelper from the updated cargos. When the batch holds a single update, it
 * also splits that update by position state. It then validates and saves each update separately,
 * so one failing entry does not stop the others. Validation goes through ValidateSickLeaveEntry
 * and ValidateSickLeave, and saving goes through UpdateSingleSickLeave, all on one shared
 * transaction. Audit entries and a data-monitor update are written after the loop on that same
 * transaction.
 */
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Plugins;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Plugins;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;

namespace Calmeria.Service
{
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// Builds one audit entry for each absence whose data map is not null or empty, so absences
        /// with nothing to log are skipped. The caller identity is read once and shared by every
        /// entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AuditLogCargo> CreateAuditLogsFromFilteredAbsences(List<PositionSickLeaveUpdateModel> filteredAbsences,
            TypeOfChange typeOfChange)
        {
            var auditLogList = new List<AuditLogCargo>();
            AuditIdentity auditIdentity = AuditLogService.GetIdentity();

            foreach (PositionSickLeaveUpdateModel absence in filteredAbsences)
            {
                var auditLogDataMap = GetAuditLogDataMapForAbsence(absence.Original, typeOfChange, absence.Updated);
                
                if (!auditLogDataMap.IsNullOrEmpty())
                {
                    AuditEventType auditEventType = GetAuditEventTypeFromTypeOfAbsenceChange(typeOfChange);

                    // An update may move the leave to another position (see
                    // UpdateSingleSickLeave), so updates are logged against the updated position
                    // number and other changes against the original one.
                    AuditIdentity objectIdentity = AuditIdentity.FromPosition(typeOfChange == TypeOfChange.UpdateExisting
                            ? absence.Updated.AnsattNr
                            : absence.Original.AnsattNr);
                    
                    AuditLogCargo cargo = AuditLogCargo.CreateNewEntry(auditIdentity,
                        objectIdentity,
                        auditEventType,
                        auditLogDataMap);

                    auditLogList.Add(cargo);
                }
            }

            return auditLogList;
        }
        
        /// <summary>
        /// Returns the split message only when the intervals reach more than one distinct
        /// PositionId. For example, intervals on positions 5 and 7 return the message, while two
        /// intervals both on 5, or an empty list, return null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GetInfoMessageForAbsenceSaveResult(List<AbsenceDateIntervalResult> intervalGuidKvp)
        {
            if (intervalGuidKvp.Select(x => x.PositionId).Distinct().Count() > 1)
            {
                return WinTid.ThisAbsenceCrossesOverMultiplePositionsAndHasBeenSplitInMultipleParts;
            }

            return null;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckIfMoreThanOneTreatmentDayWithinTheWeek(AnsattAvvikCargo addedSickLeave, List<AnsattAvvikCargo> absencesToCreate,
            int treatmentDayCode, SickLeaveSaveHelper helper)
        {
            // Positions are taken from the first employee in EmployeeMap only, so existing
            // treatment days on other employees' positions are not counted.
            var firstEmployee = helper.EmployeeMap.First();
            var positionsList = firstEmployee.Value.AllPositions.Select(pos => pos.PositionId)
                .ToList();
                
            // Existing treatment days are combined with the start dates of the treatment days being
            // created. Only created leaves with the treatment day code count toward the limit.
            List<DateTime> dateList = helper.SickLeaveMapForAllPositions.FindAll(dev => dev.AvvikNr == treatmentDayCode
                 && positionsList.Contains(dev.AnsattNr))
                .Select(sickLeave => sickLeave.FraDato)
                .Concat(absencesToCreate.Where(added => added.AvvikNr == treatmentDayCode).Select(added => added.FraDato)).ToList();
                
            // The week window runs from the Sunday before the start date (searched with step -1)
            // to the Saturday after it (step 1).
            var datePreviosuSunday = DatoHelper.GetNextDateThatMatchesWeekDay(DayOfWeek.Sunday, addedSickLeave.FraDato,
                -1);
            var dateNextSaturday = DatoHelper.GetNextDateThatMatchesWeekDay(DayOfWeek.Saturday, addedSickLeave.FraDato, 1);

            // The count must stay at one, and the leave being saved counts itself when it is in
            // absencesToCreate. For example, a new treatment day on Wednesday plus a stored one on
            // Monday of the same week gives two dates, so this throws.
            if (dateList.FindAll(d => d.Date >= datePreviosuSunday && d.Date <= dateNextSaturday).Count > 1)
            {
                var exception = new TreatmentDaysRecurrenceTooManyException("Can not have more than one treatment day during a week.");
                exception.ResourceName = "WinTid_TreatmentDays_OnlyOncePerWeek";
                throw exception;
            }
        }
        
        
        /// <summary>
        /// Passing null makes the internal overload open and own its transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AbsenceSaveResult UpdateSickLeavesInListForPosition(List<PositionSickLeaveUpdateModel> sickLeavesToUpdate)
        {
            return UpdateSickLeavesInListForPosition(sickLeavesToUpdate, null);
        }
        
        /// <summary>
        /// When transaction is null, this method owns t: it aborts t on an escaping exception and
        /// always finalizes it. When the caller passes a transaction, committing or aborting is
        /// left to the caller. Per-entry errors are caught inside the loop, so only failures
        /// outside it (end dates, helper setup, splitting, audit, data monitor) reach the outer
        /// catch.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AbsenceSaveResult UpdateSickLeavesInListForPosition(List<PositionSickLeaveUpdateModel> sickLeavesToUpdate, ITransactionHelper transaction)
        {
            var t = DataHelper.GetTransactionObject(transaction);
            
            try
            {
                var sickLeaveSaveResult = new AbsenceSaveResult()
                {
                    IntervalGuidKvp = new List<AbsenceDateIntervalResult>(),
                    IntervalsSavingFailedOn = new List<AbsenceDateIntervalResult>()
                };
                  
                // A missing end date throws out of the whole batch before anything is read or
                // written, instead of failing a single entry.
                ValidateSickLeaveEndDatesArePresent(sickLeavesToUpdate);
                
                List<DateTimeInterval> dateTimeIntervals = sickLeavesToUpdate.Select(x =>
                    new DateTimeInterval(x.Updated.FraDato, x.Updated.TilDato, false)).ToList();

                List<AnsattAvvikCargo> sickLeavesToCreate =
                    sickLeavesToUpdate.Select(x => x.Updated).ToList();

                SickLeaveSaveHelper helper = GetInitializedSickLeaveHelper(sickLeavesToCreate, t);
                helper.SickLeavesToUpdate = sickLeavesToUpdate;

                // Only a single-update batch is split. Intervals that fail the position-state
                // check go straight to the failure list. The split parts replace
                // sickLeavesToCreate, which later feeds the treatment-day and overlap checks, but
                // the loop below still iterates the original updates.
                if (sickLeavesToCreate.Count == 1)
                {
                    var singularSickleave = sickLeavesToCreate.First();

                    sickLeavesToCreate = ValidateAndSplitPotentialSickLeavesByPositionState(dateTimeIntervals, singularSickleave, helper, singularSickleave.AnsattNr, out var unPassedIntervals);
                    
                    sickLeaveSaveResult.IntervalsSavingFailedOn.AddRange(unPassedIntervals);
                }

                foreach (var update in sickLeavesToUpdate)
                {
                    try
                    {
                        // Validation must pass before the write. An exception from either step
                        // records the interval with a user message in IntervalsSavingFailedOn, and
                        // the loop moves on to the next update.
                        ValidateSickLeaveEntry(update.Updated, TypeOfChange.UpdateExisting, helper, sickLeavesToCreate, t, update.Original);

                        UpdateSingleSickLeave(update.Updated, update.Original, helper, t);
                        
                        sickLeaveSaveResult.IntervalGuidKvp.Add(new AbsenceDateIntervalResult
                        {
                            DateInterval = new DateTimeInterval(update.Updated.FraDato, update.Updated.TilDato, false),
                            ParentGuid = update.Updated.GroupingGuid,
                            PositionId = update.Updated.AnsattNr
                        });
                    }
                    catch (Exception e)
                    {
                        sickLeaveSaveResult.IntervalsSavingFailedOn.Add(new AbsenceDateIntervalResult
                        {
                            DateInterval = new DateTimeInterval(update.Updated.FraDato, update.Updated.TilDato, false),
                            Exception = e,
                            ParentGuid = update.Updated.GroupingGuid,
                            PositionId = update.Updated.AnsattNr,
                            Message = ErrorUtility.GetUserMessage(e)
                        });
                    }
                }

                // Audit entries are written after all updates, together with the result collected
                // so far.
                SaveAuditLogEntriesForAbsences(sickLeavesToUpdate, sickLeaveSaveResult, TypeOfChange.UpdateExisting, t);

                // The data monitor is notified only when at least one update was saved.
                if (sickLeaveSaveResult.IntervalGuidKvp.Count > 0)
                {
                    DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.Absence, t);
                }
                
                return sickLeaveSaveResult;
            }
            catch (Exception)
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ValidateSickLeaveEndDatesArePresent(IEnumerable<PositionSickLeaveUpdateModel> sickLeaves)
        {
            foreach (var sickLeaveUpdate in sickLeaves)
            {
                ValidateSickLeaveEndDateIsPresent(sickLeaveUpdate.Updated);
            }
        }
        
        /// <summary>
        /// Throws only for Interval leaves whose TilDato is empty or default. Leaves of any other
        /// date type pass without an end date.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ValidateSickLeaveEndDateIsPresent(AnsattAvvikCargo sickLeave)
        {
            // Only date-interval leaves require an end date. Other date types pass without one.
            if (sickLeave.DateType != AbsenceDateType.Interval)
                return;

            if(sickLeave.TilDato.IsWintidEmptyOrDefault() == false)
                return;

            var validationException = new ValidationException("Sick leave end date is required");
            validationException.ResourceName = "WinTidBM_Generell_ObligatoriskeFelterMangler";
            throw validationException;
        }
        
        /// <summary>
        /// Does nothing when plugins are disabled. A non-empty external id from the plugin is
        /// stored only when the original had none, so an existing id is never replaced. Plugin
        /// errors are logged and rethrown, so in the update loop they mark that entry as failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void HandleEditSickLeavePlugin(AnsattAvvikCargo updatedCargo, AnsattAvvikCargo originalCargo, ITransactionHelper t)
        {
            if (!PluginManager.PluginsEnabled())
                return;

            try
            {
                var externalId = PluginManager.ResolvePlugin<IAvvikServicePlugin>().PostEditAvvik(updatedCargo, originalCargo);

                if (!string.IsNullOrEmpty(externalId) && string.IsNullOrEmpty(originalCargo.ExternalId))
                {
                    _avvikSqlDb.SetExternalIdOnAvvik(updatedCargo, externalId, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure posting to sick leave edit plugin", e);
                throw;
            }
        }

        /// <summary>
        /// On the same position, the existing row is validated and updated in place. Days are then
        /// marked uncalculated from the first changed day, and the follow-up incident is adjusted
        /// when follow-up is enabled. On a different position, this method only saves the edited
        /// leave as a new record and marks days from its start date. The edit plugin runs in both
        /// cases.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateSingleSickLeave(AnsattAvvikCargo editedSickLeave, AnsattAvvikCargo originalSickLeave, SickLeaveSaveHelper helper,
            ITransactionHelper t)
        {
            if (editedSickLeave.AnsattNr == originalSickLeave.AnsattNr)
            {   
                ValidateSickLeaveCargo(editedSickLeave, false, helper, null);
                
                // Same employee, just editing the existing sick leave instance
                _avvikSqlDb.UpdateSickLeave(editedSickLeave, originalSickLeave, t);
                
                // Recalculation marking happens only when FravaersPlanService reports it is needed
                // for the edited start date.
                if (FravaersPlanService.DayCalculationShouldBeRemovedFor(editedSickLeave.FraDato))
                {
                    var firstChangedDay = GetFirstChangedDay(editedSickLeave, originalSickLeave);

                    _registreringService.SettDagTilUberegnet(editedSickLeave.AnsattNr, firstChangedDay, t);
                }

                if (helper.SickLeaveFollowUpEnabled)
                {
                    _sickLeaveService.AdjustSickleaveIncidentWhenUpdatingAbsence(originalSickLeave, editedSickLeave, t);
                }
            }
            else
            {
                // Different employee, transition the sick leave from one employee to another
                _avvikSqlDb.SaveNewSickLeave(editedSickLeave, t);
                
                if (FravaersPlanService.DayCalculationShouldBeRemovedFor(editedSickLeave.FraDato))
                {
                    _registreringService.SettDagTilUberegnet(editedSickLeave.AnsattNr, editedSickLeave.FraDato, t);
                }
            }

            HandleEditSickLeavePlugin(editedSickLeave, originalSickLeave, t);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SaveNewSickLeaveWithoutValidation(AnsattAvvikCargo cargo)
        {
            SaveNewSickLeaveWithoutValidation(cargo, null);
        }
        
        /// <summary>
        /// Saves without any checks, using the same transaction ownership rule as the update
        /// method: abort and finalize only when no transaction was passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SaveNewSickLeaveWithoutValidation(AnsattAvvikCargo cargo, ITransactionHelper transaction)
        {
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _avvikSqlDb.SaveNewSickLeave(cargo, t);
            }
            catch (Exception)
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Checks in order and returns at the first match. A start moved earlier returns the new
        /// start. A changed flag, or a percentage differing by more than 0.00001, returns the
        /// edited start, since the whole period changes. With no change, or only a later start, it
        /// returns the original start.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTime GetFirstChangedDay(AnsattAvvikCargo editedSickLeave, AnsattAvvikCargo originalSickLeave)
        {
            var editedFraDato = editedSickLeave.FraDato;
            var editedTilDato = editedSickLeave.TilDato;
            var originalFraDato = originalSickLeave.FraDato;
            var originalTilDato = originalSickLeave.TilDato;
            var editedPaadrag = editedSickLeave.AvvikVerdi;
            var originalPaadrag = originalSickLeave.AvvikVerdi;
            var editedAvkryssingsflagg = editedSickLeave.AvvikFlagg;
            var originalAvkryssingsflagg = originalSickLeave.AvvikFlagg;

            // Vi må se etter endring i fraDato, endring av fra 30% til 100%, endring av tilDato utover
            
            if (editedFraDato.Date < originalFraDato.Date)
                return editedFraDato;
            if (editedAvkryssingsflagg != originalAvkryssingsflagg)
                return editedFraDato;
            if (Math.Abs(editedPaadrag - originalPaadrag) > 0.00001)
                return editedFraDato;
            // For a changed end date: original 10–20 edited to 10–15 returns 15, and original
            // 10–20 extended to 10–25 returns 20. An edit that makes the end empty also returns
            // the original end when one existed. The remaining cases fall back to the original
            // start.
            if (editedTilDato != originalTilDato)
            {
                var editedHasTilDato = !editedTilDato.IsWintidEmpty();
                var originalHasTilDato = !originalTilDato.IsWintidEmpty();
                // Shortening the end date from 20 to 15 re-marks from day 15.
                var isTilDatoShortened = editedTilDato < originalTilDato;

                if (editedHasTilDato && isTilDatoShortened)
                {
                    return editedTilDato;
                }
                else if (originalHasTilDato)
                // Originalt hadde tilDato men redigert lengre inni et range
                {
                    return originalTilDato;
                }

                return originalFraDato;
            }

            return originalFraDato;
        }
        
        /// <summary>
        /// Throws when any approved day for the leave's position lies in the affected range, with
        /// open ends treated as the maximum date. For updates, the range spans both versions, from
        /// the earlier start to the later end, so originalCargo must be set. Creates and deletes
        /// use only the leave's own range.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckIfSickLeaveHasApprovedDaysInInterval(AnsattAvvikCargo sickLeave, AnsattAvvikCargo originalCargo, TypeOfChange editType, SickLeaveSaveHelper helper)
        {
            List<AnsattDatoCargo> approvedDays;

            if (editType == TypeOfChange.UpdateExisting)
            {
                var startDate = sickLeave.FraDato < originalCargo.FraDato ? sickLeave.FraDato : originalCargo.FraDato;

                var editedEndDate = sickLeave.HasEndDate()
                    ? sickLeave.TilDato
                    : PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
                var originalEndDate = originalCargo.HasEndDate()
                    ? originalCargo.TilDato
                    : PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
                var endDate = editedEndDate > originalEndDate ? editedEndDate : originalEndDate;

                // When only the end date changed, the scan starts at the earlier end. For example,
                // 1–20 edited to 1–15 scans 15–20, so approved days inside the untouched part do
                // not block the edit.
                if (sickLeave.FraDato == originalCargo.FraDato && sickLeave.TilDato != originalCargo.TilDato)
                {
                    startDate = editedEndDate < originalEndDate ? editedEndDate : originalEndDate;
                }

                approvedDays =
                    helper.AnsattDatoMap.Where(x => x.AnsattNr == sickLeave.AnsattNr && x.Dato >= startDate && x.Dato <= endDate)
                        .ToList();
            }
            else
            {
                var parsedEndTime = sickLeave.HasEndDate() ? sickLeave.TilDato : PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

                approvedDays =
                    helper.AnsattDatoMap.Where(
                        x => x.AnsattNr == sickLeave.AnsattNr && x.Dato >= sickLeave.FraDato && x.Dato <= parsedEndTime).ToList();
            }

            if (HasApprovedDaysInList(approvedDays))
            {
                var exception = new PeriodContainsApprovedDaysException("Found approved days in sick leave period that is to be deleted");
                exception.ResourceName = "WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeException";
                throw exception;
            }
        }
      
        /// <summary>
        /// After the base validation, non-delete changes also run the absence check when the
        /// FravaersjekkNOR setting is on. The check uses the position, the start date and the
        /// absence code, and an AvbrytLagring result aborts the save with an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateSickLeaveEntry(AnsattAvvikCargo editedCargo, TypeOfChange editType, SickLeaveSaveHelper helper,
          List<AnsattAvvikCargo> sickLeavesToCreate, ITransactionHelper t, AnsattAvvikCargo originalCargo = null)
        {
            ValidateSickLeave(editedCargo, editType, helper, sickLeavesToCreate, originalCargo);

            if (editType != TypeOfChange.DeleteExisting && WebApplikasjonsInnstillinger.GetInstance().FravaersjekkNOR)
            {
                var absenceCheck = new FravaersSjekkService();

                var validationResult = absenceCheck.ValiderInnleggelseAvFravaer(editedCargo.AnsattNr, editedCargo.FraDato, editedCargo.AvvikNr, t);

                if (validationResult.AvbrytLagring)
                {
                    throw new AbsenceCheckFailedException(validationResult);
                }
            }
        }
        
        /// <summary>
        /// Runs the checks in a fixed order: absence code, percentage, approved days, then (except
        /// for deletes) the employer period, treatment days, past-date edits and finally overlap.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ValidateSickLeave(AnsattAvvikCargo editedCargo, TypeOfChange editType, SickLeaveSaveHelper helper, List<AnsattAvvikCargo> sickLeavesToCreate, AnsattAvvikCargo originalCargo = null)
        {
            if (editedCargo.AvvikNr == 0)
            {
                var validationException =
                    new WinTidApplicationException("Absence code is required on a sick leave");
                validationException.ResourceName = "WinTidBM_Generell_ObligatoriskeFelterMangler";
                throw validationException;
            }

            // The 0–100 range check runs only when AvvikVerdi is above int.MinValue, so a value
            // equal to int.MinValue passes unchecked here.
            if (editedCargo.AvvikVerdi > int.MinValue)
            {
                if (editedCargo.AvvikVerdi < 0 || editedCargo.AvvikVerdi > C100Prosent)
                {
                    var validationException =
                        new WinTidApplicationException("Percentage value must be between 0 and 100");
                    validationException.ResourceName = "Wintid_AbsenceRules_PercentLegalValues";
                    throw validationException;
                }
            }


            // The approved-day check also applies to deletes, since removing a leave changes
            // approved days too.
            CheckIfSickLeaveHasApprovedDaysInInterval(editedCargo, originalCargo, editType, helper);

            if (editType != TypeOfChange.DeleteExisting)
            {
                // A missing setting parses as 0, which never matches because a code of 0 was
                // rejected above. A non-numeric setting makes int.Parse throw.
                var employerPeriodCode = int.Parse(
                    helper.GetWtSystemCargoByKey(wtSystemNokkelEnum.avventende_syk_kode)
                        ?.Value ?? "0");

                if (editedCargo.AvvikNr == employerPeriodCode && editedCargo.HasEndDate())
                {
                    // TimeSpan.Days counts whole days between the dates. For example, start 1st
                    // and end 17th gives 16, which throws only when EmployerPeriod is below 16.
                    // The check is skipped when AbsenceCheckCargo is null.
                    var timeSpan = editedCargo.TilDato - editedCargo.FraDato;

                    if (helper.AbsenceCheckCargo != null &&
                        timeSpan.Days > helper.AbsenceCheckCargo.EmployerPeriod)
                    {
                        throw new AwaitingSickExceeds16DaysException("The user tried to post pending sick longer for an employer period");
                    }
                }
                
                var treatmentDayCode = int.Parse(
                    helper.GetWtSystemCargoByKey(wtSystemNokkelEnum.TreatmentDaysCode)?.Value ?? "0");
                
                // A treatment day must be a full 100% single day, compared with exact DateTime
                // equality. An unset value of int.MinValue is below 100% and throws.
                if (editedCargo.AvvikNr == treatmentDayCode)
                {
                    if (editedCargo.AvvikVerdi < C100Prosent)
                    {
                        throw new TreatmentDayNotWholeDayException("Tried to add treatment day as a part time absence");
                    }

                    if (editedCargo.FraDato != editedCargo.TilDato)
                    {
                        throw new TreatmentDayTooManyDaysException("Tried to add treatment day with more than one day duration");
                    }

                    CheckIfMoreThanOneTreatmentDayWithinTheWeek(editedCargo, sickLeavesToCreate, treatmentDayCode, helper);
                }

                // The stricter approval checks apply only when the edited or the original start
                // lies before today. An open original end falls back to the edited start, and an
                // open edited end falls back to today.
                if (editType == TypeOfChange.UpdateExisting)
                {
                    if (editedCargo.FraDato < DateTime.Today || originalCargo.FraDato < DateTime.Today)
                    {
                        var today = DateTime.Today;
                        var origEndDate = originalCargo.HasEndDate() ? originalCargo.TilDato : editedCargo.FraDato;
                        var editedEndDate = editedCargo.HasEndDate() ? editedCargo.TilDato : today;

                        if (editedCargo.FraDato != originalCargo.FraDato)
                        {
                            var existingAnsattDatoListe = new AnsattDatoListe(helper.AnsattDatoMap);
                            
                            CheckModifiedDateAgainstApproval(existingAnsattDatoListe, originalCargo.FraDato, editedCargo.FraDato);
                        }
                        
                        // A changed end date is checked only when one of the ends lies before
                        // today. It throws only when approved days exist, the original was a
                        // single day (end equal to start), and the later of the two ends
                        // interferes with an approval.
                        if (editedCargo.TilDato != originalCargo.TilDato && ( origEndDate < today || editedEndDate < today ))
                        {
                            var registreringAnsattDatoListe = new AnsattDatoListe(helper.AnsattDatoMap);
                            var maxDate = DateTimeHelper.MaxOfDates(editedEndDate, origEndDate, false);
                            // Only when the original end equals the original start can a new end
                            // date be rejected for crossing approved days.
                            var originalEndDateIsEqualToStartDate = origEndDate == originalCargo.FraDato;
                            
                            if (CheckIfDaysInTheListAreApproved(registreringAnsattDatoListe) && originalEndDateIsEqualToStartDate && CheckIfNewToDateInterferesApprovals(registreringAnsattDatoListe.Values, maxDate))
                            {
                                throw new PeriodContainsApprovedDaysException($"New ToDate must be after approved days, employee no: {registreringAnsattDatoListe[1].AnsattNr} date: {maxDate}");
                            }
                        }
                    }
                }

                // Overlap with other leaves is checked last, and only for non-delete changes.
                CheckSickLeaveCargoOverlap(editedCargo, helper, originalCargo);
            }
        }
    }
}
