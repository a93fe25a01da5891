/*
 * Validates a batch of edits to existing absence plans for one position, saves each edit and
 * reports every interval as saved or failed. UpdateAbsencePlansInListForPosition first runs
 * ValidateAbsencesToUpdate, which checks dates, checks that one position is involved, checks that
 * the identity may access that position and checks absence-code access. It then narrows a single
 * edit by position state, checks remaining absence days, saves each absence on its own and sends
 * approval notifications. AbsenceSaveHelper is passed through all of these steps. It caches
 * looked-up data such as IdentityEmployee and IdentityAccessableAbsenceCodes, and it carries state
 * such as AbsencesToUpdate and IsFollowingRules to later steps. The transaction is aborted or
 * finalized here only when the caller passed none.
 */
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Fravaer;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Employee;
using SupportLibrary.Configuration;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.AuditLog;
using Calmeria.Service.Config;
using Calmeria.Service.Grunndata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Fravaer
{
    /**
            <summary>
            Handles actions regarding absence plans (going on or coming off of summer holiday, sick leave et cetera)
            <para>The services main purpose is to protect the <see cref='DataAccess.Fravaer.FravaersPlanTableAdapter'>data access</see> from the "Business Layer".</para>
            </summary>
      */
    public partial class FravaersPlanService : AbstractService
    {
        /// <summary>
        /// Nulls are dropped from the pooled originals and updates, and that pool must then share
        /// one position. For example, an original and an update both on position 10 pass, while an
        /// edit that moves an absence from 10 to 11 is rejected.
        /// </summary>
        private void ValidatePositionsAbsencesToUpdateContainSamePosition(List<AbsencePlanCargoUpdateModel> absencesToUpdate)
        {
            var allAbsences =
                absencesToUpdate.Select(x => x.Original).Concat(absencesToUpdate.Select(x => x.Updated)).Where(
                    x => x != null).ToList();
            ValidateAllAbsencesInListUseTheSamePosition(allAbsences);

            // This also rejects any pair whose original and updated AnsattNr differ, and it throws
            // the same multiple-positions error.
            if (absencesToUpdate.Any(x => x.Original.AnsattNr != x.Updated.AnsattNr))
            {
                throw new ValidationException(HandlingAbsencesForMultiplePositionsError);
            }
        }

        /// <summary>
        /// Both the original and the updated positions are collected as distinct AnsattNr values,
        /// so the identity must have access to the old position as well as the new one.
        /// </summary>
        private void ValidateIdentityUpdatingAbsencesHasAccessToAllPositionsAffected(List<AbsencePlanCargoUpdateModel> absencesToUpdate, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            var identity = AuditLogService.GetIdentity();

            var listOfPositionWhereAbsenceIsTarget = absencesToUpdate.Select(x => x.Original).Concat(absencesToUpdate.Select(x => x.Updated)).Where(
                    x => x != null).Select(x => x.AnsattNr).Distinct();
            ValidateIdentityManagingAbsencesHasAccessToPositionsListed(identity, listOfPositionWhereAbsenceIsTarget, helper, t);
        }

        /// <summary>
        /// The per-absence date checks look only at the updated values. All checks throw on the
        /// first failure, so nothing in the batch is saved when any edit is invalid.
        /// </summary>
        private void ValidateAbsencesToUpdate(List<AbsencePlanCargoUpdateModel> absencesToUpdate, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            absencesToUpdate.ForEach(absence => {
                ValidateAbsenceIsContinuousIfSettingRequiresIt(absence.Updated);
                ValidateAbsenceEndDateIsPresent(absence.Updated);
                CheckAbsenceFromDateBeforeEndDate(absence.Updated);
            });

            // The cross-list checks run after every absence has passed the per-absence date
            // checks.
            ValidatePositionsAbsencesToUpdateContainSamePosition(absencesToUpdate);
            ValidateIdentityUpdatingAbsencesHasAccessToAllPositionsAffected(absencesToUpdate, helper, t);
            ValidateAbsencesToUpdateAgainstAbsencesCodesIdentityCanAccess(absencesToUpdate, helper, t);
        }

        private void ValidateAbsencesToUpdateAgainstAbsencesCodesIdentityCanAccess(List<AbsencePlanCargoUpdateModel> absencesToUpdate, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            // Edits where only the approval changed skip the code check, so an approver can
            // approve an absence whose code they cannot otherwise use.
            var absencesToValidateAgainstAccessableAbsenceCodes = absencesToUpdate.Where(x => !OnlyApprovalWasChanged(x.Original, x.Updated))
                .Select(x => x.Updated).ToList();

            // When every edit only changes approval, this returns before the identity or its setup
            // is looked up.
            if (absencesToValidateAgainstAccessableAbsenceCodes.Count == 0)
            {
                return;
            }


            ValidateAbsencesContainAbsenceCodesIdentityHasAccessTo(absencesToValidateAgainstAccessableAbsenceCodes, helper, t);
        }

        /// <summary>
        /// Every distinct FravaerskodeId used in the absences must be a key in the identity's
        /// accessible codes, or the whole validation fails.
        /// </summary>
        private void ValidateAccessableAbsenceCodesContainUsedCodes(IEnumerable<FravaersPlanCargo> absences, AuditIdentity identity, int applicationSetupId, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            var distinctFravaerskodeIder = absences.Select(x => x.FravaerskodeId).Distinct();

            // The accessible codes are loaded once per helper and then reused by later calls that
            // share the same helper. They are loaded for the current year, and an identity without
            // an EmployeeId is passed as int.MinValue.
            if (helper.IdentityAccessableAbsenceCodes == null)
            {
                helper.IdentityAccessableAbsenceCodes = oppsettService.GetAbsenceCodesFilterBySickChildTotal(identity.EmployeeId ?? int.MinValue, applicationSetupId, true, DateTime.Today.Year,
                    t, null, null, 1);
            }

            if (distinctFravaerskodeIder.Any(x => !helper.IdentityAccessableAbsenceCodes.ContainsKey(x)))
            {
                throw new ValidationException(WinTid.ValidationFailure);
            }
        }

        private void ValidateAbsencesContainAbsenceCodesIdentityHasAccessTo(IEnumerable<FravaersPlanCargo> absences, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            var identity = AuditLogService.GetIdentity();

            int applicationSetupId = int.MinValue;
            // External systems and employees skip the code check completely. Any identity type
            // not listed here reaches the check with applicationSetupId still int.MinValue.
            switch (identity.Type)
            {
                case IdentityType.External: // identity.EmployeeId is null - else it would have been regarded as an employee - we can still allow it to save absences for all positions
                case IdentityType.Employee: // identity.EmployeeId is set - else it would have been regarded as an application user - there is no need to validate absence codes for employees
                    return;
                // The employee is fetched once and cached on the helper. The setup id comes from
                // the position that the identity currently has selected.
                case IdentityType.PositionAndRoleSelector:
                    if (helper.IdentityEmployee == null)
                    {
                        helper.IdentityEmployee = EmployeeService.GetEmployee(identity.EmployeeId.Value, t);
                    }
                    applicationSetupId = helper.IdentityEmployee.GetPositionByPositionId(identity.PositionId.Value).SetupId;
                    break;
                case IdentityType.Superuser:
                    // A superuser is checked against the application setup of its user account.
                    applicationSetupId = _brukerService.HentBruker(identity.BrukerId, t).ApplikasjonsOppsettId;
                    break;
            }

            ValidateAccessableAbsenceCodesContainUsedCodes(absences, identity, applicationSetupId, helper, t);
        }

        /// <summary>
        /// Returns the saved intervals in IntervalGuidKvp and the rejected ones in
        /// IntervalsSavingFailedOn. Validation failures and other exceptions outside the
        /// per-absence loop are rethrown instead of being reported as failed intervals.
        /// </summary>
        internal AbsenceSaveResult UpdateAbsencePlansInListForPosition(List<AbsencePlanCargoUpdateModel> absencesToUpdate, AbsenceSaveHelper absenceSaveHelper, ITransactionHelper transaction)
        {
            Log.TraceEntry(absencesToUpdate, absenceSaveHelper, transaction);

            // When transaction is null, this method owns t. It aborts t on an exception and
            // finalizes it in finally, while a transaction passed in by the caller is left for the
            // caller to finish.
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var absenceResult = new AbsenceSaveResult() { IntervalGuidKvp = new List<AbsenceDateIntervalResult>(), IntervalsSavingFailedOn = new List<AbsenceDateIntervalResult>() };
                // A failure here reaches the outer catch, so the whole batch is rejected by an
                // exception.
                ValidateAbsencesToUpdate(absencesToUpdate, absenceSaveHelper, t);
                //All legal changes here

                var absenceIntervals = absencesToUpdate.Select(x => new DateTimeInterval(x.Updated.FraDato, x.Updated.TilDato)).ToList();
                var absencesToEdit = absencesToUpdate.Select(x => x.Updated).ToList();

                absenceSaveHelper.AbsencesToUpdate = absencesToUpdate; // Available when validating the absences here
                // Only a one-edit batch goes through the position-state check and split. Batches
                // with several edits go straight on to the later steps.
                if (absencesToEdit.Count == 1)
                {
                    var absence = absencesToEdit.First();
                    // absencesToEdit is replaced by whatever the split returns, and every interval
                    // that the split rejected is added to the failure list.
                    absencesToEdit = ValidateAndSplitPotentialAbsencesByPositionState(absenceIntervals, absence, absenceSaveHelper, absence.AnsattNr, t, out var intervalFailures);
                    absenceResult.IntervalsSavingFailedOn.AddRange(intervalFailures);
                
                    // Only update models whose updated UnikId is still among the returned absences
                    // are kept. If none remain, the result holds only failures and nothing is
                    // saved.
                    absencesToUpdate = absencesToUpdate.Where(x => absencesToEdit.Any(y => y.UnikId == x.Updated.UnikId)).ToList();
                    if (absencesToUpdate.Count == 0)
                    {
                        Log.TraceExit(absenceResult);
                        return absenceResult;
                    }
                }

                if (absencesToEdit.Count > 0)
                {
                    PopulateAbsenceHelperMappings(absencesToEdit, absenceSaveHelper, t);
                }

                ReturCargoFravaerSjekk sjekkRetur = null;
                if (absencesToEdit.Count > 0)
                {
                    // A non-null result means the remaining-days check failed for this batch.
                    sjekkRetur = ValidateAbsencesForRemainingAbsenceDays(absencesToUpdate, absenceSaveHelper);
                }

                if (sjekkRetur != null)
                {
                    var failureStartDate = absencesToEdit.Select(x => x.FraDato).Min();
                    var failureEndDate = absencesToEdit.Select(x => x.FraDato).Max();

                    // The whole batch is reported as one failed interval and nothing is saved. It
                    // carries AbsenceOverrideNotSetException with both the failure message and the
                    // save-anyway message.
                    absenceResult.IntervalsSavingFailedOn.Add(new AbsenceDateIntervalResult()
                    {
                        DateInterval = new DateTimeInterval(failureStartDate, failureEndDate),
                        Message = sjekkRetur.Brukermelding,
                        PositionId = absencesToEdit.FirstOrDefault()?.AnsattNr ?? long.MinValue,
                        Exception = new AbsenceOverrideNotSetException()
                        {
                            OverrideMessage = sjekkRetur.UserMessageSaveAnyway,
                            FailureMessage = sjekkRetur.Brukermelding
                        }
                    });
                    Log.TraceExit(absenceResult);
                    return absenceResult;
                }

                absenceSaveHelper.ActivePositionsAbsencePlansForValidating = null;

                // Only an exact "1" in allow_unencrypted_data keeps the approval reasons as plain
                // text; any other value, including a missing one, has them encrypted.
                var isFollowingRules = GrunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.allow_unencrypted_data, t) == "1";
                // The same flag is stored on the helper and also passed to each
                // UpdateSingleAbsencePlan call.
                absenceSaveHelper.IsFollowingRules = isFollowingRules;
                //************Saving new absences after validation*********************

                //Can only be one employee in plan
                var employeeLocale = GetEmployeeLocale(absenceSaveHelper.EmployeeCargo);

                // For a recurrence, the first member found is later used to decide on the one
                // notification for the whole recurrence.
                var recurrence = IsRecurrence(absencesToUpdate);
                bool isRecurrence = recurrence != null;
                var unifiedNotificationEnabled = new FeatureFlagService().IsEnabledOrMissing("Notification.UseStoredNotificationsForBellIcon", t);

                // Each absence is saved in its own try, so one failure is recorded with a user
                // message and the loop goes on. The batch can therefore be partly saved within the
                // same transaction.
                foreach (var absence in absencesToUpdate)
                {
                    try
                    {
                        UpdateSingleAbsencePlan(absence.Updated, absence.Original, absenceSaveHelper, isFollowingRules, t);
                        // Outside a recurrence, one notification is sent for each absence. The
                        // approval-change reason is decrypted first.
                        if (unifiedNotificationEnabled && !isRecurrence)
                        {
                            DecryptApprovalChangeReasonIfNeeded(new List<FravaersPlanCargo>(1) { absence.Updated }, t);
                            _plannedAbsenceNotificationService.SendApprovalChangeNotification(absence.Updated, absenceSaveHelper.AbsenceCodeCargo.FravaerskodeNavn, absenceSaveHelper.EmployeeCargo, isRecurrence, employeeLocale, t);
                        }

                        // An absence counts as saved only after both the save and its notification
                        // succeed. If the notification throws, the absence is listed as failed
                        // even though UpdateSingleAbsencePlan has already run.
                        absenceResult.IntervalGuidKvp.Add(new AbsenceDateIntervalResult()
                        {
                            DateInterval = new DateTimeInterval(absence.Updated.FraDato, absence.Updated.TilDato),
                            Guid = absence.Updated.UnikId,
                            ParentGuid = absence.Updated.GroupingGuid,
                            PositionId = absence.Updated.AnsattNr
                        });
                    }
                    catch (Exception ex)
                    {
                        absenceResult.IntervalsSavingFailedOn.Add(new AbsenceDateIntervalResult
                        {
                            DateInterval = new DateTimeInterval(absence.Updated.FraDato, absence.Updated.TilDato),
                            Exception = ex,
                            Guid = absence.Updated.UnikId,
                            ParentGuid = absence.Updated.GroupingGuid,
                            PositionId = absence.Updated.AnsattNr,
                            Message = ErrorUtility.GetUserMessage(ex),
                        });

                        Log.TraceCatch("Failure updating absence", ex);
                    }
                }
                // A recurrence gets a single notification after the loop. It is sent only when at
                // least one save succeeded and the approval status of the first recurrence member
                // changed.
                if (unifiedNotificationEnabled && absenceResult.IntervalGuidKvp.Any() && isRecurrence && recurrence.Updated.ApprovalStatus != recurrence.Original.ApprovalStatus)
                {
                    // Copy cargo to prevent decryption issues for subsequent calls
                    var recurrenceOriginalCopy = recurrence.Updated.DeepCopy();
                    DecryptApprovalChangeReasonIfNeeded(new List<FravaersPlanCargo>(1) { recurrenceOriginalCopy }, t); // decrypted here since it is only 1 absence and we can reuse the decrypted content
                    _plannedAbsenceNotificationService.SendApprovalChangeNotification(recurrenceOriginalCopy, absenceSaveHelper.AbsenceCodeCargo.FravaerskodeNavn, absenceSaveHelper.EmployeeCargo, isRecurrence, employeeLocale, t);
                }

                // Data monitoring records an absence update only when at least one absence was
                // saved.
                if (absenceResult.IntervalGuidKvp.Any())
                {
                    DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.Absence, t);
                }

                Log.TraceExit(absenceResult);
                return absenceResult;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure updating absences", ex);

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

        /// <summary>
        /// The user's own language setting wins. Otherwise the setup language from the position
        /// nearest today is used in lower case, and "nb-no" is used when that setup cannot be
        /// found.
        /// </summary>
        private static string GetEmployeeLocale(EmployeeCargo employee)
        {
            var languageCode = EmployeeService.GetUserSettings(employee.EmployeeId, null)?.LanguageCode;
            try
            {
                // The setup is looked up even when a user language is already set. Only
                // CouldNotFindSetupException is caught, so any other exception from this lookup
                // propagates to the caller.
                var oppsett = oppsettService.HentApplikasjonOppsett(employee.AllPositions.GetPositionNearestToDate(TimeProvider.CurrentTime.Today()));
                languageCode = languageCode ?? oppsett.Spraakkode.ToLower();
            }
            catch (CouldNotFindSetupException)
            {
                languageCode = languageCode ?? "nb-no";
            }
            return languageCode;
        }

        /// <summary>
        /// Returns the first model whose updated absence belongs to a recurrence, or null when
        /// there is none, rather than a bool.
        /// </summary>
        private AbsencePlanCargoUpdateModel IsRecurrence(List<AbsencePlanCargoUpdateModel> absencesToUpdate)
        {
            return absencesToUpdate.Find((absence) => absence.Updated.IsPartOfRecurrentAbsence);
        }
    }
}
