/*
 * Validates, saves and updates planned absences for a single position, and encrypts or decrypts
 * the reason stored when an approval is declined. The create and update paths follow the same
 * order: run every rule check against data preloaded in an AbsenceSaveHelper, call the plugin's
 * validate hook, sanitize the reason, write through the shared transaction, then call the plugin's
 * post hook. The plugin can return an external id, which is written back onto the absence. The
 * rule checks report failure by throwing validation exceptions, so any failed rule stops the save
 * before anything is written. A public lookup of planned absences by external id opens its own
 * transaction when the caller does not pass one.
 */
namespace Calmeria.Service.Fravaer
{
    using Cargo;
    using Cargo.Ansatt;
    using Cargo.AuditLog;
    using Cargo.Fravaer;
    using Cargo.Plugins;
    using Cargo.Registrering;
    using Felles;
    using Registrering;
    using Resources;
    using Service.Plugins;
    using Sikkerhet;
    using SupportLibrary.Configuration;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using SupportLibrary.Helpers;
    using SupportLibrary.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ValidationException = SupportLibrary.Exceptions.ValidationException;
    using WinTidValidationException = SupportLibrary.Exceptions.ValidationException;

    /// <summary>
    /// Fravær
    /// <para>For å registrere fravær i Win/Tid</para>
    /// </summary>
    public partial class FravaersPlanService : AbstractService
    {
        #region Private Methods

        /// <summary>
        /// Writes through the caller's transaction t and never commits or aborts it, so the caller
        /// decides whether a thrown exception rolls back the save. Every exception is logged and
        /// rethrown.
        /// </summary>
        private void CreateAbsencePlanForPositionWithoutBreakingTransaction(FravaersPlanCargo absence, AbsenceSaveHelper absenceSaveHelper, bool allowUnencryptedData, ITransactionHelper t)
        {
            Log.TraceEntry(absence, absenceSaveHelper, absenceSaveHelper, t);
            try
            {

                // All rule checks run before anything is written, so a rule failure leaves nothing
                // half-saved in t.
                ValidateCreateAbsence(absence, absenceSaveHelper);

                // A result with AvbrytLagring set becomes an AbsenceOverrideNotSetException that
                // carries both the failure text and the "save anyway" text, so the caller can ask
                // the user to override.
                var result = ValidateAbsencesForRemainingAbsenceDaysForCreating(new List<FravaersPlanCargo> { absence }, absenceSaveHelper); ;
                if (result?.AvbrytLagring == true)
                {
                    throw new AbsenceOverrideNotSetException(result.Brukermelding) { OverrideMessage = result.UserMessageSaveAnyway, FailureMessage = result.Brukermelding };
                }

                // The plugin is resolved once here and reused for the post-create hook below, so
                // both hooks run on the same instance.
                IFravaerServicePlugin plugin = null;

                // A plugin failure is logged and rethrown, so a plugin can veto the save by
                // throwing.
                if (PluginManager.PluginsEnabled())
                {
                    try
                    {
                        plugin = PluginManager.ResolvePlugin<IFravaerServicePlugin>();
                        plugin.ValidateBeforeCreateNewPlanlagtFravaer(absence);
                    }
                    catch (Exception e)
                    {
                        Log.TraceCatch($"Error calling {nameof(IFravaerServicePlugin)}.{nameof(IFravaerServicePlugin.ValidateBeforeCreateNewPlanlagtFravaer)}()", e);
                        throw;
                    }
                }

                // Must run before the insert so that a non-declined absence is stored with an
                // empty reason and a declined one is stored encrypted unless plain text is
                // allowed.
                SanitizeApprovalChangeReason(absence, allowUnencryptedData);

                // The plan is inserted before the day is marked uncalculated and before the
                // approval history is written, so both of those steps see the saved row within the
                // same transaction.
                _fravaersPlanSqlDb.SaveNewAbsencePlan(absence, t);

                // Only the start date is checked. The matching AnsattDato entry from the helper's
                // preloaded map is passed on when one exists.
                if (DayCalculationShouldBeRemovedFor(absence.FraDato))
                {
                    var ansattDatoCargo = absenceSaveHelper.GetActivePositionsAnsattDatoMap().FirstOrDefault(x => x.Dato == absence.FraDato);

                    // With no entry for FraDato in the map, a new cargo holding only AnsattNr
                    // stands in for it.
                    ansattDatoCargo ??= new AnsattDatoCargo() { AnsattNr = absence.AnsattNr };

                    RegistreringService.SettDagTilUberegnet(absence.AnsattNr, absence.FraDato, t, true, ansattDatoCargo);
                }

                // A history row is written on every create, whatever the approval status.
                _fravaersPlanSqlDb.SavePlannedAbsenceApprovalHistory(absence, t);

                // The external id from the plugin is set on the cargo and persisted with the same
                // transaction. A null or empty id leaves ExternalId unchanged.
                if (PluginManager.PluginsEnabled())
                {
                    try
                    {
                        var externalId = plugin.PostCreatePlanlagtFravaer(absence);

                        if (!string.IsNullOrEmpty(externalId))
                        {
                            absence.ExternalId = externalId;
                            _fravaersPlanSqlDb.SetExternalIdOnFravaersPlan(absence, externalId, t);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.TraceCatch($"Error calling {nameof(IFravaerServicePlugin)}.{nameof(IFravaerServicePlugin.PostCreatePlanlagtFravaer)}()", e);
                        throw;
                    }
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                // This outer catch also logs the plugin and validation exceptions that the inner
                // blocks already logged, then rethrows them unchanged.
                Log.TraceCatch("Failure creating absence plan for position", e);
                throw;
            }
        }

        /// <summary>
        /// Runs the create-time rules in a fixed order, and the first failing rule throws. Every
        /// check reads the helper's preloaded maps rather than the database, so the helper must be
        /// filled for the absence's position before this is called.
        /// </summary>
        private void ValidateCreateAbsence(
                FravaersPlanCargo absence,
                AbsenceSaveHelper absenceSaveHelper)
        {
            ValidateEmployeeIsNotCreatingHistoricalAbsence(absence);

            ValidateAbsenceContainedWithinPositionsFromCargos(
                absence,
                absenceSaveHelper.EmployeeCargo);


            CheckAbsencePeriodDoesNotContainInOrOutRegistrations(
                absence,
                absenceSaveHelper.ActivePositionsRegistrationsMap);

            CheckNewAbsencePeriodDoesNotHaveApprovedDays(
                absence,
                absenceSaveHelper.GetActivePositionsAnsattDatoMap());

            // Runs only when the absence uses the helper's pending sick code. See
            // CheckNewAbsencePendingSickCode for the gap rule.
            CheckNewAbsencePendingSickCode(absence, absenceSaveHelper);

            CheckAbsenceFromDateBeforeEndDate(absence);
        }

        /// <summary>
        /// Update counterpart of the create path. It validates against the stored version, removes
        /// flagged registrations in the period, saves, records history only when the approval
        /// status changes, then lets the plugin assign a new external id.
        /// </summary>
        private void UpdateSingleAbsencePlan(
            FravaersPlanCargo absence,
            FravaersPlanCargo originalAbsence,
            AbsenceSaveHelper absenceSaveHelper,
            bool allowUnencryptedData,
            ITransactionHelper t)
        {
            ValidateUpdateAbsence(
                absence,
                originalAbsence,
                absenceSaveHelper);

            /* Overlapping absence plan */
            if (!absenceSaveHelper.OverrideRules)
            {
                // The overlap check is skipped entirely when the helper has OverrideRules set. A
                // result asking to abort becomes an AbsenceOverrideNotSetException, the same way
                // as on create.
                var result = CheckPlannedAbsenceDoesntOverlapExistingOne(absence, originalAbsence, t, absenceSaveHelper);
                if (result?.AvbrytLagring == true)
                {
                    throw new AbsenceOverrideNotSetException()
                    {
                        OverrideMessage = result.UserMessageSaveAnyway,
                        FailureMessage = result.Brukermelding
                    }; ;
                }
            }

            /* Remove absent registrations */
            if (absence.TilDato.Date <= DateTime.Today ||
                absence.FraDato.Date <= DateTime.Today)
            {
                // The delete runs when either end of the period is today or earlier, so fully
                // future absences keep their registrations. Example: FraDato yesterday and TilDato
                // next week triggers the delete for that whole span.
                RegistreringService.DeleteRegistrationsForPositionRegistrationFlag(
                    absence.AnsattNr,
                    absence.FraDato,
                    absence.TilDato,
                    _registrationFlags,
                    t);
            }

            // Resolved once and reused by the post-edit hook, as on create.
            IFravaerServicePlugin plugin = null;

            if (PluginManager.PluginsEnabled())
            {
                try
                {
                    plugin = PluginManager.ResolvePlugin<IFravaerServicePlugin>();
                    plugin.ValidateBeforeEditPlanlagtFravaer(absence, originalAbsence);
                }
                catch (Exception e)
                {
                    Log.TraceCatch("Error calling IFravaerServicePlugin.ValidateBeforeUpdateNewPlanlagtFravaer()", e);
                    throw;
                }
            }

            SanitizeApprovalChangeReason(absence, allowUnencryptedData);

            // Passing ansattDatoMap as null makes UpdateAbsencePlan work without the helper's
            // preloaded day map.
            UpdateAbsencePlan(
                originalAbsence,
                absence,
                t,
                ansattDatoMap: null);

            // History is only appended when the approval status actually differs from the stored
            // one, so edits to dates or codes alone add no history row.
            if (originalAbsence.ApprovalStatus != absence.ApprovalStatus)
            {
                _fravaersPlanSqlDb.SavePlannedAbsenceApprovalHistory(absence, t);
            }

            if (PluginManager.PluginsEnabled())
            {
                try
                {
                    // A non-empty id from the plugin is saved by a second UpdateAbsencePlan call
                    // on a copy. The just-saved absence is passed as the "original", so ExternalId
                    // is the only difference between the two.
                    var newExternalId = plugin.PostEditPlanlagtFravaer(absence, originalAbsence);

                    if (!string.IsNullOrEmpty(newExternalId))
                    {
                        var updatedAbsence = absence.Copy();
                        updatedAbsence.ExternalId = newExternalId;
                        UpdateAbsencePlan(absence, updatedAbsence, t);
                    }
                }
                catch (Exception e)
                {
                    Log.TraceCatch($"Error calling {nameof(IFravaerServicePlugin)}.{nameof(IFravaerServicePlugin.PostEditPlanlagtFravaer)}()", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Mutates the cargo in place. Any status other than Declined clears the reason to an empty
        /// string. A declined reason is encrypted only when allowUnencryptedData is false, and an
        /// empty reason is left as is.
        /// </summary>
        private static void SanitizeApprovalChangeReason(FravaersPlanCargo absence, bool allowUnencryptedData)
        {
            // Only denied absences keep a reason; it is encrypted unless plain text is allowed.
            if (absence.ApprovalStatus != AbsenceApprovalStatus.Declined)
            {
                absence.ApprovalChangeReason = "";
                return;
            }

            if (!allowUnencryptedData)
            {
                EncryptApprovalChangeReason(absence);
            }

        }

        /// <summary>
        /// Skips null or empty reasons, so CryptoService is never given an empty value and an empty
        /// reason stays empty.
        /// </summary>
        private static void EncryptApprovalChangeReason(FravaersPlanCargo plannedAbsence)
        {
            if (string.IsNullOrEmpty(plannedAbsence.ApprovalChangeReason))
            {
                return;
            }

            var encryptedReason = CryptoService.Encrypt(plannedAbsence.ApprovalChangeReason);

            plannedAbsence.ApprovalChangeReason = encryptedReason;
        }

        /// <summary>
        /// Overload for FravaersPlanListe that decrypts all its values through the list version.
        /// The cargos are changed in place, so the caller's list sees the plain text.
        /// </summary>
        private static void DecryptApprovalChangeReasonIfNeeded(FravaersPlanListe list, ITransactionHelper t)
        {
            DecryptApprovalChangeReasonIfNeeded(list.Values.ToList(), t);
        }

        private static void DecryptApprovalChangeReasonIfNeeded(List<FravaersPlanCargo> list, ITransactionHelper t)
        {
            // When the allow_unencrypted_data system value is "1", the stored reasons were saved
            // as plain text and must not be decrypted.
            if (GrunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.allow_unencrypted_data, t) == "1")
            {
                return;
            }

            foreach (var plannedAbsence in list)
            {
                DecryptApprovalChangeReason(plannedAbsence);
            }
        }

        /// <summary>
        /// Skips null or empty reasons, in line with EncryptApprovalChangeReason, so cleared
        /// reasons stay empty.
        /// </summary>
        private static void DecryptApprovalChangeReason(FravaersPlanCargo plannedAbsence)
        {
            if (string.IsNullOrEmpty(plannedAbsence.ApprovalChangeReason))
            {
                return;
            }

            var decryptedReason = CryptoService.Decrypt(plannedAbsence.ApprovalChangeReason);

            plannedAbsence.ApprovalChangeReason = decryptedReason;
        }

        /// <summary>
        /// Update-time check that blocks externally managed absence codes. It passes when the
        /// helper allows such codes or when only the approval status changed, so an existing
        /// externally coded absence can still be approved or declined.
        /// </summary>
        private void ValidateAbsenceAgainstExternallyManagedAbsenceCodes(
            FravaersPlanCargo originalAbsence,
            FravaersPlanCargo updatedAbsence,
            AbsenceSaveHelper absenceSaveHelper)
        {
            if (absenceSaveHelper.CanHandleAbsencesWithExternalCodes)
            {
                return;
            }

            // An approval-only change bypasses the externally managed code rule.
            if (OnlyApprovalWasChanged(originalAbsence, updatedAbsence))
            {
                return;
            }

            if (absenceSaveHelper.AbsenceCodeCargo.ManagedExternally)
            {
                throw new WinTidValidationException(WinTid.CantUseExternallyManagedAbsenceCodes);
            }
        }

        /// <summary>
        /// Create-time variant. There is no approval-only exception, and the helper's cached code
        /// must match the absence's code.
        /// </summary>
        private void ValidateCreatingAbsenceAgainstExternallyManagedAbsenceCodes(
            FravaersPlanCargo absence,
            AbsenceSaveHelper absenceSaveHelper)
        {
            if (absenceSaveHelper.CanHandleAbsencesWithExternalCodes)
            {
                return;
            }

            // A null AbsenceCodeCargo also fails this comparison, so the helper must be loaded for
            // this exact code before validating.
            if (absenceSaveHelper.AbsenceCodeCargo?.FravaerskodeNr != absence.FravaerskodeId)
            {
                throw new WinTidValidationException("Absence save helper does not have the absence code properly initialized");
            }

            if (absenceSaveHelper.AbsenceCodeCargo.ManagedExternally)
            {
                throw new WinTidValidationException(WinTid.CantUseExternallyManagedAbsenceCodes);
            }
        }

        /// <summary>
        /// True only when the approval status differs and all eight compared fields are equal:
        /// dates, clock times, code, position number, reason and the all-day flag. Other fields are
        /// not compared, so changes to them still count as approval-only.
        /// </summary>
        private static bool OnlyApprovalWasChanged(FravaersPlanCargo originalAbsence, FravaersPlanCargo updatedAbsence)
        {
            var approvalStatusNotTheSame = originalAbsence.ApprovalStatus != updatedAbsence.ApprovalStatus;
            var otherStatusesTheSame =
                    updatedAbsence.FraDato == originalAbsence.FraDato &&
                    updatedAbsence.FraKl == originalAbsence.FraKl &&
                    updatedAbsence.FravaerskodeId == originalAbsence.FravaerskodeId &&
                    updatedAbsence.TilDato == originalAbsence.TilDato &&
                    updatedAbsence.TilKl == originalAbsence.TilKl &&
                    updatedAbsence.AnsattNr == originalAbsence.AnsattNr &&
                    updatedAbsence.FravaerAarsak == originalAbsence.FravaerAarsak &&
                    updatedAbsence.IsAllDayAbsence == originalAbsence.IsAllDayAbsence;

            // Example: original and updated share all eight fields and the status changes from
            // pending to approved, so this returns true. If FraDato also moved, it returns false.
            return approvalStatusNotTheSame && otherStatusesTheSame;
        }

        /// <summary>
        /// When the AbsencePlanContinuousOnly setting is on, only Interval date types are accepted.
        /// When the setting is off, any date type passes.
        /// </summary>
        private void ValidateAbsenceIsContinuousIfSettingRequiresIt(FravaersPlanCargo absence)
        {
            if (!Settings.AbsencePlanContinuousOnly)
            {
                return;
            }

            if (absence.DateType != AbsenceDateType.Interval)
            {
                throw new WinTidValidationException(WinTid.MustUseDateIntervalForAbsence);
            }
        }

        /// <summary>
        /// Throws only for Interval absences whose TilDato is empty or default. Other date types
        /// may omit an end date.
        /// </summary>
        private static void ValidateAbsenceEndDateIsPresent(FravaersPlanCargo absence)
        {
            // Returns early for non-Interval absences or when an end date is present.
            if (absence.DateType != AbsenceDateType.Interval || !absence.TilDato.IsWintidEmptyOrDefault())
            {
                return;
            }

            throw new WinTidValidationException("Absence end date is required")
                      {
                          ResourceName = "WinTidBM_Generell_ObligatoriskeFelterMangler"
                      };
        }

        /// <summary>
        /// Runs the update-time rules in order, and the first failure throws. Like create, these
        /// checks read the helper's preloaded data, so it must match the absence's position and
        /// code.
        /// </summary>
        private void ValidateUpdateAbsence(
            FravaersPlanCargo updatedAbsence,
            FravaersPlanCargo originalAbsence,
            AbsenceSaveHelper absenceSaveHelper)
        {
            ValidateAbsenceAgainstExternallyManagedAbsenceCodes(
                originalAbsence,
                updatedAbsence,
                absenceSaveHelper);

            ValidateAbsenceContainedWithinPositionsFromCargos(
                updatedAbsence,
                absenceSaveHelper.EmployeeCargo);

            CheckIfAbsenceCodeAllDayRequirementSatisfied(
                absenceSaveHelper.AbsenceCodeCargo,
                updatedAbsence);

            CheckAbsenceStartAndEndDatesDontHaveInsAndOuts(
                updatedAbsence,
                originalAbsence,
                absenceSaveHelper);

            ValidateEmployeeIsNotApprovingAnExistingAbsence(updatedAbsence, originalAbsence);

            ValidateNotUpdatingApprovedAbsence(updatedAbsence, originalAbsence, absenceSaveHelper);

            CheckUpdatedAbsencePeriodDoesNotAffectApprovedDays(
                updatedAbsence,
                originalAbsence,
                absenceSaveHelper);

            CheckUpdatedAbsencePendingSickState(updatedAbsence, absenceSaveHelper);

            ValidateIdentityAgainstHistoricalAbsence(updatedAbsence, originalAbsence);
        }

        /// <summary>
        /// Only employee identities are limited here. Other identity types may edit historical
        /// absences.
        /// </summary>
        private void ValidateIdentityAgainstHistoricalAbsence(
            FravaersPlanCargo updatedAbsence,
            FravaersPlanCargo originalAbsence)
        {
            // Only identities of type Employee are checked here, so other identity types may edit
            // historical absences.
            if (AuditLogService.GetIdentity().Type != IdentityType.Employee)
            {
                return;
            }

            // The original is checked first, so an employee editing a historical absence gets
            // CantEditHistoricalAbsences even if the new version is also historical.
            if (originalAbsence.IsHistorical)
            {
                throw new WinTidValidationException(WinTid.CantEditHistoricalAbsences);
            }

            if (updatedAbsence.IsHistorical)
            {
                throw new WinTidValidationException(WinTid.WinTidFM_MinTid_Fravaer_HistoriskFravaer);
            }
        }

        /// <summary>
        /// Throws only when the absence is approved both before and after the change. Approving, or
        /// moving away from approved, still passes. CanEditApprovedAbsences on the helper disables
        /// the check.
        /// </summary>
        private void ValidateNotUpdatingApprovedAbsence(
            FravaersPlanCargo updatedAbsence,
            FravaersPlanCargo originalAbsence,
            AbsenceSaveHelper absenceSaveHelper)
        {
            if (absenceSaveHelper.CanEditApprovedAbsences)
            {
                return;
            }

            // Example: original approved and update still approved with a changed TilDato, so this
            // throws. Original approved and update declined does not throw.
            if (originalAbsence.IsApproved && updatedAbsence.IsApproved)
            {
                throw new WinTidValidationException(WinTid.YouCanNotEditApprovedAbsences);
            }
        }

        /// <summary>
        /// Any non-zero time of day on FraKl or TilKl counts as a time component. The three
        /// conditions are joined with ||, each pair with &amp;&amp;, so it throws when an all-day
        /// code has a non-all-day absence, when an all-day code has times, or when an all-day
        /// absence has times.
        /// </summary>
        private static void CheckIfAbsenceCodeAllDayRequirementSatisfied(
            FravaerskodeCargo absenceCode,
            FravaersPlanCargo absence)
        {
            var absenceCodeIsAllDay = absenceCode.OnlyAlldayAbsenceInPlannedAbsence;
            var absenceHasTimeAttached =
                absence.FraKl.TimeOfDay.TotalSeconds > 0 || absence.TilKl.TimeOfDay.TotalSeconds > 0;

            // Example: a code that does not require all day, an absence flagged all day and FraKl
            // at 08:00 fails through the third condition, even though the message mentions the
            // code.
            if (absenceCodeIsAllDay && !absence.IsAllDayAbsence ||
                absenceCodeIsAllDay && absenceHasTimeAttached ||
                absence.IsAllDayAbsence && absenceHasTimeAttached)
            {
                throw new ValidationException(
                    "Absence has a code that requires all day absence but it has a time component");
            }
        }

        /// <summary>
        /// Compares full DateTime values, so equal dates with the same time pass and a single-day
        /// absence is allowed.
        /// </summary>
        private static void CheckAbsenceFromDateBeforeEndDate(FravaersPlanCargo absence)
        {
            if (absence.FraDato > absence.TilDato)
            {
                throw new WinTidValidationException { ResourceName = "WinTidFM_Generell_UgyldigDatoRekkeFolge" };
            }
        }

        /// <summary>
        /// Looks at this position's registrations between FraDato and TilDato, both inclusive, and
        /// compares only the date part.
        /// </summary>
        private static void CheckAbsencePeriodDoesNotContainInOrOutRegistrations(
            FravaersPlanCargo absence,
            RegistreringsListe registrationsList)
        {
            // Only all day absences have IN/OUT restriction because those absences have a start and stop
            // registration generated that we should not overwrite
            if (!absence.IsAllDayAbsence)
            {
                return;
            }

            // AnsattNr of the absence is matched against each registration's PositionId.
            var registrationGroup = registrationsList.Values.Where(x =>
                x.PositionId == absence.AnsattNr &&
                x.Dato.Date >= absence.FraDato.Date &&
                x.Dato.Date <= absence.TilDato.Date);

            CheckIsThereInOrOut(registrationGroup);
        }

        /// <summary>
        /// For all-day updates, checks only the days added at either end. Example: original FraDato
        /// 1 March and new FraDato 5 March scans registrations from 1 to 5 March. Original TilDato
        /// 10 and new TilDato 12 scans from 10 to 13. Shrinking either end adds no check.
        /// </summary>
        private static void CheckAbsenceStartAndEndDatesDontHaveInsAndOuts(
            FravaersPlanCargo absence,
            FravaersPlanCargo originalAbsence,
            AbsenceSaveHelper absenceSaveHelper)
        {
            if (!absence.IsAllDayAbsence)
            {
                return;
            }

            // Unlike the create check, these ranges compare full DateTime values and do not filter
            // by position.
            if (originalAbsence.FraDato < absence.FraDato)
            {
                CheckIsThereInOrOut(
                    absenceSaveHelper.ActivePositionsRegistrationsMap.Values.Where(x =>
                        x.Dato >= originalAbsence.FraDato && x.Dato <= absence.FraDato));
            }

            // The upper bound is one day past the new TilDato, so registrations dated on the day
            // after the end date are included.
            if (originalAbsence.TilDato < absence.TilDato)
            {
                CheckIsThereInOrOut(
                    absenceSaveHelper.ActivePositionsRegistrationsMap.Values.Where(x =>
                        x.Dato >= originalAbsence.TilDato && x.Dato <= absence.TilDato.AddDays(1)));
            }
        }

        /// <summary>
        /// Throws at the first registration whose type is "B1" or "B2". An empty sequence passes.
        /// </summary>
        private static void CheckIsThereInOrOut(IEnumerable<RegistreringCargo> registrationsList)
        {
            var hasInOrOut = registrationsList.Any(registering => registering.RegistrationType == "B1" || registering.RegistrationType == "B2");

            if (hasInOrOut)
            {
                throw new ValidationException { ResourceName = "WinTid_Leder_HistoricalAbsenceRegistrationsInPeriod" };
            }
        }

        /// <summary>
        /// Checks that none of the days covered by a new absence are already approved.
        /// </summary>
        /// <param name="absence"></param>
        /// <param name="ansattDatoMap"></param>
        private static void CheckNewAbsencePeriodDoesNotHaveApprovedDays(
            FravaersPlanCargo absence,
            List<AnsattDatoCargo> ansattDatoMap)
        {
            //----- Check if the days in use are already approved -----//
            CheckPeriodApprovalStatus(
                ansattDatoMap.Where(x => x.Dato.Date >= absence.FraDato.Date && x.Dato.Date <= absence.TilDato.Date));
        }

        /// <summary>
        /// If a sick code is changing its period of time, we need to check that the days to add or remove
        /// are not already approved.
        /// </summary>
        /// <param name="absence"></param>
        /// <param name="originalAbsence"></param>
        /// <param name="absenceSaveHelper"></param>
        private static void CheckUpdatedAbsencePeriodDoesNotAffectApprovedDays(
            FravaersPlanCargo absence,
            FravaersPlanCargo originalAbsence,
            AbsenceSaveHelper absenceSaveHelper)
        {
            // only check when the absence has passed
            if (originalAbsence.TilDato < DateTime.Today || absence.TilDato < DateTime.Today)
            {
                //------------- Check if the TO DATE has changed -------------//
                if (absence.TilDato.CompareTo(originalAbsence.TilDato) != 0)
                {
                    // The later of the two end dates, so the range covers both the days added and
                    // the days dropped by the new TilDato.
                    var highestToDate = DateTimeHelper.MaxOfDates(absence.TilDato, originalAbsence.TilDato);

                    // We need to check that the changed days are not already reported.
                    var affectedAbsencePeriod = absenceSaveHelper.GetActivePositionsAnsattDatoMap().Where(x =>
                        x.Dato.Date >= absence.FraDato.Date && x.Dato.Date <= highestToDate);

                    /* New toDate interferes with any already approved date */
                    var overlapsApprovedDay = AvvikService.CheckIfNewToDateInterferesApprovals(affectedAbsencePeriod, absence.TilDato);
                    // Only when AvvikService reports that the new TilDato interferes with
                    // approvals is every day in the range checked. Otherwise the changed end date
                    // passes without a day check.
                    if (overlapsApprovedDay)
                    {
                        CheckPeriodApprovalStatus(affectedAbsencePeriod);
                        return;
                    }
                }
                else if (!OnlyApprovalWasChanged(originalAbsence, absence))
                {
                    // Otherwise, check that the updated days don't correspond to a reported day
                    CheckPeriodApprovalStatus(
                        absenceSaveHelper.GetActivePositionsAnsattDatoMap().Where(x =>
                            x.Dato >= absence.FraDato && x.Dato <= absence.TilDato));
                }
            }
        }

        /// <summary>
        /// Throws at the first day whose Godkjent value is between 1 and 7 inclusive. Zero,
        /// negative values and values above 7 pass, and so does an empty sequence.
        /// </summary>
        private static void CheckPeriodApprovalStatus(IEnumerable<AnsattDatoCargo> ansattDatoCargos)
        {
            // Check once all the days have already been reviewed by the leader
            foreach (var day in ansattDatoCargos)
            {
                int dayApproveStatus = day.Godkjent;
                if (dayApproveStatus >= 1 && dayApproveStatus <= 7)
                {
                    throw new WinTidValidationException()
                    { ResourceName = "WinTid_Leder_HistoricalAbsenceApprovedDaysInPeriod" };
                }
            }
        }

        /// <summary>
        /// Looks up the position whose id equals the absence's AnsattNr, and requires the whole
        /// absence to fall inside that position's StartDate and SanitizedEndDate.
        /// </summary>
        private void ValidateAbsenceContainedWithinPositionsFromCargos(
            FravaersPlanCargo absence,
            EmployeeCargo employeeCargo)
        {
            // A missing position is reported with its own message, separate from the out-of-range
            // case.
            var position = employeeCargo.GetPositionByPositionId(absence.AnsattNr);

            if (position == null)
            {
                throw new ValidationException("Did not find absence position for employee");
            }

            var absenceFirstDay = absence.FraDato;
            var absenceLastDay = absence.TilDato;

            var positionFirstDay = position.StartDate;
            var positionLastDay = position.SanitizedEndDate;

            // Comparisons use full DateTime values. Example: a position starting on 1 May and an
            // absence from 30 April fails as starting too early.
            var absenceStartsBeforePosition = absenceFirstDay < positionFirstDay;
            var absenceEndsAfterPosition = absenceLastDay > positionLastDay;
            var absenceDatesOutOfPosition = absenceStartsBeforePosition || absenceEndsAfterPosition;

            if (absenceDatesOutOfPosition)
            {
                throw new WinTidValidationException(WinTid.WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame);
            }
        }

        /// <summary>
        /// If the current absence code and the new dates match with the planned sick code that requires
        /// Uke-/Enkeltregistrering to report for the percentage that is payed by Arbeidsgiver,
        /// check so it does not overlap with any already created period with the same needs and periods.
        /// </summary>
        /// <param name="absence"></param>
        /// <param name="absenceSaveHelper"></param>
        private void CheckNewAbsencePendingSickCode(FravaersPlanCargo absence, AbsenceSaveHelper absenceSaveHelper)
        {
            // Runs only when the new absence uses the helper's pending sick code.
            if (absence.FravaerskodeId != absenceSaveHelper.PendingSickCode)
            {
                // If it's not pending sick, we do not bother to check
                return;
            }

            // Falls back to 16 days when the helper has no check cargo or no EmployerPeriod.
            var pendingSickMaxDays = absenceSaveHelper.AbsenceCheckCargo?.EmployerPeriod ?? 16;

            foreach (var absencePlan in absenceSaveHelper.ActivePositionsAbsencePlansForValidating
                .Where(x => x.FravaerskodeId == absenceSaveHelper.PendingSickCode))
            {
                // if the same day overlaps with the new plan, and the difference in days is lower than the MaxDays
                var dateDif = absencePlan.FraDato < absence.FraDato
                    ? absence.FraDato - absencePlan.TilDato
                    : absencePlan.FraDato - absence.TilDato;
                // The gap is the new start minus the earlier plan's end, or the later plan's start
                // minus the new end. Example: existing 1–10 January, new from 20 January gives 10
                // days, which is not above 16, so it throws. Overlapping plans give zero or
                // negative gaps and also throw.
                if (dateDif.Days <= pendingSickMaxDays)
                {
                    throw new WinTidValidationException()
                              {
                                  ResourceName = "AvventendeSykArgiverPeriodeMellom",
                                  ParamDictionary = { { "0", pendingSickMaxDays } }
                              };
                }
            }
        }

        /// <summary>
        /// If the current absence code and the new dates match with the planned sick code that requires
        /// Uke-/Enkeltregistrering to report for the percentage that is payed by Arbeidsgiver,
        /// check so it does not overlap with any already created period with the same needs and periods.
        /// </summary>
        /// <param name="absence"></param>
        /// <param name="absenceSaveHelper"></param>
        private void CheckUpdatedAbsencePendingSickState(FravaersPlanCargo absence, AbsenceSaveHelper absenceSaveHelper)
        {
            // Update variant of the gap check. It compares against plans for the same position and
            // code from GetActivePositionsAbsencePlans.
            if (absence.FravaerskodeId == absenceSaveHelper.PendingSickCode)
            {
                var pendingSickMaxDays = absenceSaveHelper.AbsenceCheckCargo?.EmployerPeriod ?? 16;

                // from holds the updated TilDato and to holds the updated FraDato. The formula
                // below therefore subtracts the other plan's TilDato from the updated start, or
                // the updated end from the other plan's FraDato.
                var from = absence.TilDato;
                var to = absence.FraDato;

                foreach (var absencePlan in absenceSaveHelper.GetActivePositionsAbsencePlans().Where(x => x.AnsattNr == absence.AnsattNr && x.FravaerskodeId == absence.FravaerskodeId))
                {
                    // Example: another plan for 1–5 March and the updated absence starting 15
                    // March gives 15 − 5 = 10 days, which is within the default 16, so it throws.
                    var dateDif = absencePlan.FraDato < absence.FraDato
                        ? to - absencePlan.TilDato
                        : absencePlan.FraDato - from;

                    // if the same day overlaps with the new plan, and the difference in days is lower than the MaxDays
                    if (dateDif.Days <= pendingSickMaxDays)
                    {
                        throw new WinTidValidationException()
                        {
                            ResourceName = "AvventendeSykArgiverPeriodeMellom",
                            ParamDictionary = { { "0", pendingSickMaxDays } }
                        };
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Public entry point that passes no transaction, so the internal overload opens and
        /// finalizes its own.
        /// </summary>
        public Dictionary<string, FravaersPlanCargo> ListPlannedAbsencesByExternalIdList(IEnumerable<string> externalIdList)
        {
            return ListPlannedAbsencesByExternalIdList(externalIdList, null);
        }

        /// <summary>
        /// Returns the planned absences keyed as the SQL layer builds the dictionary. The ids are
        /// materialized once with ToArray, so a null list fails before the query runs.
        /// </summary>
        internal Dictionary<string, FravaersPlanCargo> ListPlannedAbsencesByExternalIdList(IEnumerable<string> externalIdList,
                                                                                                    ITransactionHelper transaction)
        {
            Log.TraceEntry(externalIdList, transaction);

            // Returns the caller's transaction when one is given, otherwise a new one owned by
            // this method.
            var t = DataHelper.GetTransactionObject(transaction);

            Dictionary<string, FravaersPlanCargo> result;

            try
            {
                result = _fravaersPlanSqlDb.ListPlannedAbsencesByExternalIdList(externalIdList.ToArray(), t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                // Only a transaction this method created is aborted. A caller's transaction is
                // left for the caller to roll back.
                if (transaction == null)
                {
                    t.Abort();
                }

                throw;
            }
            finally
            {
                // Finalizes only the transaction opened here, on success and on failure alike.
                // After an abort in the catch block this still runs.
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);

            return result;
        }

        #endregion
    }
}
