/*
 * Creates a batch of planned absences and reports how each one fared.
 * PopulateAbsenceHelperMappings must run first: it fills the shared AbsenceSaveHelper with
 * registrations, absence plans, calculation schemas and the Outlook setup map, which the
 * validation and email steps then read. ValidateAndSplitPotentialAbsencesByPositionState turns
 * date intervals into absence copies split at position boundaries and checks access.
 * CreateAbsencesForModelsInList validates the whole batch against remaining balances and then
 * creates each absence inside the caller's transaction. Each absence ends up in the
 * AbsenceSaveResult either as a success or as a failure with its message and exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Castle.MicroKernel.Registration;
using Google.Authenticator;
using log4net.Repository;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Beregning;
using Calmeria.Service.EmailNotifier;
using Calmeria.Service.Registrering;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Annotations;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Kalender;
using System.Data.SqlTypes;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Transactions;
using System.Xml.Serialization;

namespace Calmeria.Service.Fravaer
{
    /// <summary>
    /// Fravaersplan-tjeneste
    /// </summary>
    public partial class FravaersPlanService : AbstractService
    {
        #region Saving and validating absences

        /// <summary>
        /// The remaining-balance check runs once for the whole batch, and a denial creates nothing.
        /// Otherwise each absence is created on its own: one that throws is logged and recorded,
        /// and the loop goes on. An absence whose save succeeded counts as saved even when its
        /// email fails.
        /// </summary>
        private void CreateAbsencesForModelsInList(
            [NotNull] List<FravaersPlanCargo> absencesToCreate,
            [NotNull] AbsenceSaveHelper absenceSaveHelper,
            [NotNull] AbsenceSaveResult saveResult,
            [NotNull] ITransactionHelper t)
        {
            // This early return is needed because Min/Max below and First() in
            // ValidateAbsencesForRemainingAbsenceDays throw on an empty list.
            if (absencesToCreate.Count == 0)
            {
                return;
            }

            foreach (var absence in absencesToCreate)
            {
                // A partial range cut at the start limit date is saved as a plain interval with no
                // group, so it no longer points back to the absence it was split from.
                if (absence.DateType == AbsenceDateType.PartialRangeFromStartLimitDate)
                {
                    absence.DateType = AbsenceDateType.Interval;
                    absence.GroupingGuid = Guid.Empty;
                }

                // Every absence in the batch joins the helper's cross-position plan list, whether
                // or not the validation below passes.
                absenceSaveHelper.AbsencePlansAcrossPositions.Add(absence);
            }

            // A null result means the batch passed; any other result carries the denial messages.
            var failedValidationOnRemainingBalance = ValidateAbsencesForRemainingAbsenceDaysForCreating(absencesToCreate, absenceSaveHelper);
            if (failedValidationOnRemainingBalance != null)
            {
                var fromDate = absencesToCreate.Select(x => x.FraDato).Min();
                var toDate = absencesToCreate.Select(x => x.TilDato).Max();

                // One failure entry spans the whole batch: absences on 3–5 and 10–12 of a month
                // give one interval from the 3rd to the 12th. The manager's save-anyway message
                // travels as the override message, so the caller can offer to save anyway.
                saveResult.IntervalsSavingFailedOn.Add(new AbsenceDateIntervalResult
                {
                    DateInterval = new DateTimeInterval(fromDate, toDate),
                    Message = failedValidationOnRemainingBalance.Brukermelding,
                    PositionId = absencesToCreate.FirstOrDefault()?.AnsattNr ?? long.MinValue,
                    Exception = new AbsenceOverrideNotSetException
                    {
                        OverrideMessage = failedValidationOnRemainingBalance.UserMessageSaveAnyway,
                        FailureMessage = failedValidationOnRemainingBalance.Brukermelding
                    }
                });
                return;
            }

            // The notifier is built lazily on the first email that is actually needed, so batches
            // that send no mail never create it.
            var emailNotifier = new Lazy<PlannedAbsenceEmailNotifierManager>(() => new PlannedAbsenceEmailNotifierManager(t));
            // The flag passed on is true only when this system value reads exactly "1".
            var birthdayUseSpecialAbsenceCode = GrunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.allow_unencrypted_data, t) == "1";
            try
            {
                foreach (var absence in absencesToCreate)
                {
                    var interval = new DateTimeInterval(absence.FraDato, absence.TilDato);
                    try
                    {
                        // The active position is switched before each create, so helper lookups
                        // during the save use this absence's position.
                        absenceSaveHelper.ActivePositionId = absence.AnsattNr;
                        CreateAbsencePlanForPositionWithoutBreakingTransaction(absence, absenceSaveHelper, birthdayUseSpecialAbsenceCode, t);

                        var absenceDateResult = new AbsenceDateIntervalResult
                        {
                            DateInterval = interval,
                            Guid = absence.UnikId,
                            ParentGuid = absence.GroupingGuid,
                            PositionId = absence.AnsattNr
                        };
                        // Email errors are caught here, inside the save's try, so a stored absence
                        // is still reported as saved, flagged with EmailSendingFailure and the
                        // error message.
                        try
                        {
                            SendEmailWithOutlookAppointmentForAbsenceIfRequired(absenceSaveHelper, absence, emailNotifier);
                        }
                        catch (Exception ex)
                        {
                            // Only the first SmtpException is kept. Later absences that need mail
                            // get that same exception rethrown without another send attempt. Other
                            // exception types are recorded but not kept.
                            if (ex is SmtpException && !absenceSaveHelper.SMTPFailure)
                            {
                                absenceSaveHelper.SMTPFailure = true;
                                absenceSaveHelper.SMTPException = ex;
                            }
                            absenceDateResult.Exception = ex;
                            absenceDateResult.EmailSendingFailure = true;
                            absenceDateResult.Message = ex.Message;
                            Log.TraceCatch("Failure sending an email with outlook calendar appointment after saving absences", ex);
                        }

                        saveResult.IntervalGuidKvp.Add(absenceDateResult);
                    }
                    catch (Exception exception)
                    {
                        // A failed save is recorded with a user-facing message and the loop goes
                        // on to the next absence. The shared transaction is not aborted here.
                        Log.TraceCatch(
                            $"Failure creating absence plan for an absence on positionid {absence.AnsattNr}",
                            exception);

                        saveResult.IntervalsSavingFailedOn.Add(new AbsenceDateIntervalResult
                        {
                            DateInterval = interval,
                            Guid = absence.UnikId,
                            ParentGuid = absence.GroupingGuid,
                            PositionId = absence.AnsattNr,
                            Exception = exception,
                            Message = ErrorUtility.GetUserMessage(exception)
                        });
                    }
                }
            }
            finally
            {
                // The notifier is disposed only if some absence actually created it.
                if (emailNotifier.IsValueCreated)
                {
                    emailNotifier.Value.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends a calendar request only when per-absence email is on and the position's
        /// application setup has Outlook sending enabled. The setup map is filled by
        /// PopulateAbsenceHelperMappings only when SendEmailPerAbsence is set, so the two checks
        /// must keep this order.
        /// </summary>
        private void SendEmailWithOutlookAppointmentForAbsenceIfRequired(
            [NotNull] AbsenceSaveHelper absenceSaveHelper,
            [NotNull] FravaersPlanCargo absence,
            [NotNull] Lazy<PlannedAbsenceEmailNotifierManager> emailNotifier)
        {
            if (!absenceSaveHelper.SendEmailPerAbsence)
            {
                return;
            }

            var position = absenceSaveHelper.EmployeeCargo.GetPositionByPositionId(absence.AnsattNr);
            // A setup id missing from the map is treated the same as one mapped to false.
            if (!absenceSaveHelper.ApplicationSetupSendToOutlookDictionary.ContainsKey(position.SetupId) ||
                !absenceSaveHelper.ApplicationSetupSendToOutlookDictionary[position.SetupId])
            {
                return;
            }

            // After an SMTP failure in this batch, each later email-needing absence fails at once
            // with the stored exception.
            if (absenceSaveHelper.SMTPFailure)
            {
                throw absenceSaveHelper.SMTPException;
            }

            emailNotifier.Value.SendOutEmailNotificationForNewAbsenceWithOutlookCalendarAppointment(
                OutlookMethod.Request,
                absenceSaveHelper.EmployeeCargo,
                absence.UnikId,
                absence,
                absenceCodeCargo: absenceSaveHelper.AbsenceCodeCargo);
        }

        /// <summary>
        /// Each interval produces a deep copy of the template absence carrying that interval's
        /// dates. The copies are then split at position boundaries, checked for valid dates, and
        /// checked for the caller's access to each distinct position involved. Pieces that cannot
        /// be placed are returned through failedAbsences.
        /// </summary>
        private List<FravaersPlanCargo> ValidateAndSplitPotentialAbsencesByPositionState(
            [NotNull] List<DateTimeInterval> intervals,
            [NotNull] FravaersPlanCargo absence,
            [NotNull] AbsenceSaveHelper absenceSaveHelper,
            long positionId,
            [NotNull] ITransactionHelper t,
            out List<AbsenceDateIntervalResult> failedAbsences)
        {
            var splitAbsences = intervals.Select(dateInterval =>
            {
                var newAbsene = absence.DeepCopy();
                newAbsene.FraDato = dateInterval.Start;
                newAbsene.TilDato = dateInterval.End;
                // With a single interval the copy keeps the template's UnikId. With two or more,
                // each copy gets a fresh Guid so the pieces stay distinct.
                if (intervals.Count > 1)
                {
                    newAbsene.UnikId = Guid.NewGuid();
                }
                return newAbsene;
            }).ToList();

            var position = absenceSaveHelper.EmployeeCargo.GetPositionByPositionId(positionId);
            failedAbsences = new List<AbsenceDateIntervalResult>();
            splitAbsences = SplitMultipleAbsencesBasedOnPositionBoundaries(splitAbsences, absenceSaveHelper, out failedAbsences);
            ValidateAbsenceDatesForPositionsMultiple(absenceSaveHelper.EmployeeCargo, splitAbsences);

            var identity = AuditLogService.GetIdentity();
            ValidateIdentityManagingAbsencesHasAccessToPositionsListed(identity, splitAbsences.Select(x => x.AnsattNr).Distinct(), absenceSaveHelper, t);
            return splitAbsences;
        }

        /// <summary>
        /// Gathers everything later steps need into the helper. When several positions are handled,
        /// only the first successful call does the work. With one position the mappings are rebuilt
        /// on every call. An empty list makes Min throw.
        /// </summary>
        private void PopulateAbsenceHelperMappings(
            [NotNull] List<FravaersPlanCargo> absencesToCreate,
            [NotNull] AbsenceSaveHelper absenceSaveHelper,
            [NotNull] ITransactionHelper t)
        {
            Log.TraceEntry(absencesToCreate, absenceSaveHelper, t);
            try
            {
                if (absenceSaveHelper.HandlingMultiplePositions && absenceSaveHelper.MappingGenerated)
                {
                    return;
                }

                // The range covers all new absences and is widened by the original dates of any
                // updates. New 10th–20th plus an update originally on the 5th–8th gives the 5th to
                // the 20th.
                var fromDate = absencesToCreate.Select(x => x.FraDato.Date).Min();
                var toDate = absencesToCreate.Select(x => x.TilDato.Date).Max();

                if (absenceSaveHelper.AbsencesToUpdate != null)
                {
                    foreach (var absenceUpdateModel in absenceSaveHelper.AbsencesToUpdate)
                    {
                        fromDate = DateTimeHelper.MinOfDates(fromDate, absenceUpdateModel.Original.FraDato.Date);
                        toDate = DateTimeHelper.MaxOfDates(toDate, absenceUpdateModel.Original.TilDato.Date);
                    }
                }

                var listOfPositionIds = absencesToCreate.Select(x => x.AnsattNr).Distinct().ToList();

                // Registrations only exist up to today, so the end is clamped. In the example
                // above, with today the 15th, toDate becomes the 15th. The clamped value also
                // feeds the plan window below.
                if (toDate > DateTime.Today)
                {
                    toDate = DateTime.Today;
                }

                absenceSaveHelper.WtSystemCargoList = GrunndataService.ListAllWtSystemCargos(t);
                // Both maps are reset first, so a future-only range leaves them empty rather than
                // holding data from an earlier call.
                absenceSaveHelper.AnsattDatoMap = new List<AnsattDatoCargo>();
                absenceSaveHelper.RegistrationsMap = new Dictionary<long, RegistreringsListe>();

                if (fromDate <= DateTime.Today)
                {
                    absenceSaveHelper.AnsattDatoMap = RegistreringService.ListAnsattDato(listOfPositionIds, fromDate, toDate, t).Values.ToList();
                    absenceSaveHelper.RegistrationsMap =
                        RegistreringService.ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(listOfPositionIds, fromDate, toDate, t);
                }
                // The helper's AbsenceCheckCargo is filled from HentFravaersSjekk, called with 1
                // and the transaction.
                absenceSaveHelper.AbsenceCheckCargo = FravaersSjekkService.HentFravaersSjekk(1, t);
                var listOfPositions = GetAllPositions(absenceSaveHelper, listOfPositionIds);

                PopulateAbsenceSaveHelperAbsencePlansAcrossPositions(absenceSaveHelper, listOfPositions, fromDate, toDate, t);

                absenceSaveHelper.DeviationsMapAcrossPositions = new List<AnsattAvvikKalenderCargo>();
                absenceSaveHelper.CalculationSchemasMap = new List<BeregningsskjemaCargo>();
                var absenceCode = absenceSaveHelper.AbsenceCodeCargo.FravaerskodeNr;
                // Schemas are loaded only for absence codes checked against a remaining balance.
                // They cover the calendar year of fromDate: a fromDate anywhere in year Y gives 1
                // January to 31 December of Y.
                if (_absenceCheckService.AbsenceCodeWillBeValidatedAgainstRemaining(absenceCode, absenceSaveHelper))
                {
                    var startOfYear = new DateTime(fromDate.Year, 1, 1);
                    var endOfYear = startOfYear.AddYears(1).AddDays(-1);

                    absenceSaveHelper.DeviationsMapAcrossPositions =
                        AnsattTilordningService.GetCalculationSchemesInDateInterval(listOfPositions, new DateTimeInterval(startOfYear, endOfYear), t);

                    // Both P and M schema numbers are collected. int.MinValue marks an unset
                    // number and is dropped, and the lookup is skipped when nothing remains.
                    var calculationSchemaNumber = absenceSaveHelper.DeviationsMapAcrossPositions.Select(x => x.PSkjemaNr)
                        .Concat(absenceSaveHelper.DeviationsMapAcrossPositions.Select(x => x.MSkjemaNr)).Distinct().Where(x => x != int.MinValue).ToList();

                    absenceSaveHelper.CalculationSchemasMap = new List<BeregningsskjemaCargo>();
                    if (calculationSchemaNumber.Count > 0)
                    {
                        absenceSaveHelper.CalculationSchemasMap = BeregningskjemaService.ListCalculationSchemes(calculationSchemaNumber, t).Values.ToList();
                    }
                }

                if (absenceSaveHelper.SendEmailPerAbsence)
                {
                    // The map is keyed by setup id, so ToDictionary would throw if two setups
                    // shared an OppsettId.
                    var namedBasedSetupList = oppsettService.ListApplikasjonOppsett(null, type: ApplicationSetupType.All, transaction: t);
                    absenceSaveHelper.ApplicationSetupSendToOutlookDictionary =
                        namedBasedSetupList.ToDictionary(x => x.Value.OppsettId, x => x.Value.SendAbsencesToOutlook);
                }

                // The flag is set only after every step succeeded. If any step throws, the flag
                // stays false and the next call retries the work.
                absenceSaveHelper.MappingGenerated = true;
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure populating absence helper mappings", ex);
                throw;
            }
        }

        /// <summary>
        /// With multiple positions, the user's assigned positions are grouped by
        /// ExternalEmployeeId, and each requested position pulls in every position with the same
        /// external id. If positions 1 and 2 share an id and 3 has another, a request for [1]
        /// yields [1, 2]. A requested id missing from PositionsAssignedToUser throws
        /// KeyNotFoundException. With a single position, the employee's full position list is
        /// returned unfiltered.
        /// </summary>
        [NotNull]
        private List<long> GetAllPositions([NotNull] AbsenceSaveHelper saveHelper, [NotNull] List<long> listOfPositionIds)
        {
            List<long> positions;
            if (saveHelper.HandlingMultiplePositions)
            {
                positions = new List<long>();
                var dictOfExternalEmployeeIdAndPositionsInNeedOfPsa =
                    new Dictionary<long, List<long>>();
                foreach (var positionId in saveHelper.PositionsAssignedToUser)
                {
                    if (!dictOfExternalEmployeeIdAndPositionsInNeedOfPsa.ContainsKey(positionId.Value.ExternalEmployeeId))
                    {
                        dictOfExternalEmployeeIdAndPositionsInNeedOfPsa.Add(positionId.Value.ExternalEmployeeId, new List<long>());
                    }
                    dictOfExternalEmployeeIdAndPositionsInNeedOfPsa[positionId.Value.ExternalEmployeeId].Add(positionId.Key);
                }

                foreach (var positionId in listOfPositionIds)
                {
                    var externalEmployeeId = saveHelper.PositionsAssignedToUser[positionId].ExternalEmployeeId;
                    var positionsInOtherSystems = dictOfExternalEmployeeIdAndPositionsInNeedOfPsa[externalEmployeeId];
                    positions.AddRange(positionsInOtherSystems);
                }
                positions = positions.Distinct().ToList();
            }
            else
            {
                positions = saveHelper.EmployeeCargo.AllPositionIds;
            }

            return positions;
        }

        /// <summary>
        /// The window runs from 1 January of the year before fromDate to 31 December of the year
        /// after toDate: for dates in year Y, that is Y-1 through Y+1. The helper's list is
        /// replaced, not appended to.
        /// </summary>
        private void PopulateAbsenceSaveHelperAbsencePlansAcrossPositions([NotNull] AbsenceSaveHelper saveHelper, [NotNull] List<long> listOfPositionIds, DateTime fromDate, DateTime toDate, [NotNull] ITransactionHelper t)
        {
            var firstDay = new DateTime(fromDate.Year - 1, 1, 1);
            var lastDay = new DateTime(toDate.Year + 2, 1, 1).AddDays(-1);

            saveHelper.AbsencePlansAcrossPositions = ListAbsencePlansForPositionsInInterval(listOfPositionIds, firstDay, lastDay, t);
        }

        /// <summary>
        /// Passing no transaction makes the internal overload open, finalize and, on error, abort
        /// its own transaction.
        /// </summary>
        public List<FravaersPlanCargo> ListAbsencePlansForPositionsInInterval(
            [NotNull] List<long> positionIds,
            DateTime fromDate,
            DateTime toDate,
            bool shouldExcludeDeclined = false)
        {
            return ListAbsencePlansForPositionsInInterval(positionIds, fromDate, toDate, null, shouldExcludeDeclined);
        }

        /// <summary>
        /// Only a transaction opened here is aborted on failure and finalized afterwards. A
        /// caller's transaction is left for the caller to finish. shouldExcludeDeclined chooses
        /// which approval statuses are returned.
        /// </summary>
        internal List<FravaersPlanCargo> ListAbsencePlansForPositionsInInterval(
            [NotNull] List<long> positionIds,
            DateTime fromDate,
            DateTime toDate,
            [CanBeNull] ITransactionHelper transaction,
            bool shouldExcludeDeclined = false)
        {
            Log.TraceEntry(positionIds, fromDate, toDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var plans = _fravaersPlanSqlDb.ListPlannedAbsences(
                        positionIds,
                        dateInterval: new DateTimeInterval(fromDate, toDate),
                        allowedStatuses: FravaersPlanSqlDB.GetAllowedAbsenceApprovalStatuses(shouldExcludeDeclined),
                        transaction: t)
                    .Values
                    .ToList();
                Log.TraceExit(plans);
                return plans;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing absence plans for positions in interval", ex);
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
        /// Each new absence is wrapped as an update with a null Original, so the shared check
        /// treats it as purely new.
        /// </summary>
        private ReturCargoFravaerSjekk ValidateAbsencesForRemainingAbsenceDaysForCreating(
            [NotNull] List<FravaersPlanCargo> absences,
            [NotNull] AbsenceSaveHelper absenceSaveHelper)
        {
            var absenceUpdateModels = absences.Select(x => new AbsencePlanCargoUpdateModel
            {
                Original = null,
                Updated = x
            }).ToList();

            return ValidateAbsencesForRemainingAbsenceDays(absenceUpdateModels, absenceSaveHelper);
        }

        /// <summary>
        /// Returns null when every model passes. Otherwise it returns the first denial, with the
        /// employee's message and the manager's save-anyway text. The active position comes from
        /// the first model only, and an empty list makes First() throw.
        /// </summary>
        private ReturCargoFravaerSjekk ValidateAbsencesForRemainingAbsenceDays(
            [NotNull] List<AbsencePlanCargoUpdateModel> checkModel,
            [NotNull] AbsenceSaveHelper absenceSaveHelper)
        {
            ReturCargoFravaerSjekk response = null;

            absenceSaveHelper.ActivePositionId = checkModel.First().Updated.AnsattNr;
            // A deep copy is used so that adding batch members during validation never changes the
            // helper's own plan list.
            absenceSaveHelper.ActivePositionsAbsencePlansForValidating = absenceSaveHelper.GetActivePositionsAbsencePlans().DeepCopy();

            foreach (var updateModel in checkModel)
            {
                var newAbsenceInterval = new DateTimeInterval(updateModel.Updated.FraDato, updateModel.Updated.TilDato);
                // Candidates for overlap exclude the absence itself, matched by UnikId, and
                // declined absences. The check is inclusive, so plans that only touch at an end
                // date still count.
                var absencesToConsider = absenceSaveHelper.ActivePositionsAbsencePlansForValidating.Where(absence =>
                        absence.UnikId != updateModel.Updated.UnikId &&
                        absence.ApprovalStatus != AbsenceApprovalStatus.Declined &&
                        new DateTimeInterval(absence.FraDato, absence.TilDato).DateIntervalsHaveOverlapInclusive(newAbsenceInterval))
                    .ToList();

                CheckAbsenceOverlapsBetweenAbsences(updateModel, absencesToConsider);

                // Setting OverrideRules skips the rule check, but the overlap check above still
                // runs.
                if (!absenceSaveHelper.OverrideRules)
                {
                    // The full batch is checked on every pass, not just the current update. The
                    // first Denied result stops the loop.
                    var absenceCheckResultsCargo = _absenceCheckService.PerformAbsenceCheckPlannedAbsence(
                        checkModel.Select(x => x.Updated).ToList(),
                        checkModel.Select(x=>x.Original).ToList()
                        , absenceSaveHelper);

                    if (absenceCheckResultsCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Denied)
                    {
                        response = new ReturCargoFravaerSjekk
                        {
                            Brukermelding = absenceCheckResultsCargo.MessageForEmployee,
                            AvbrytLagring = true,
                            VisMelding = true,
                            ContinueAnyway = true,
                            UserMessageSaveAnyway = absenceCheckResultsCargo.MessageForManager
                        };
                        break;
                    }
                }
                
                // Each checked absence joins the working copy, so later models in the same batch
                // are checked for overlap against it.
                absenceSaveHelper.ActivePositionsAbsencePlansForValidating.Add(updateModel.Updated);
            }

            Log.TraceExit(response);
            return response;
        }

        #endregion
    }
}
