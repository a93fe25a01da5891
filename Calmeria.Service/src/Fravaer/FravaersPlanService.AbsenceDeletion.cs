/*
 * Deletes a batch of planned absences for one position, checks a new or edited planned absence
 * against the position's existing plans, and lists planned absences. Deleting runs through
 * DeleteAbsencePlansInList, then HandleDeletingAbsencesInList, then HandleDeletingAbsence for each
 * item, and each step adds validation before anything is removed. An AbsenceSaveHelper created per
 * batch caches the identity's employee record or assigned positions, so repeated access checks
 * reuse one lookup. The public methods pass a null transaction; the internal overloads then own
 * the transaction object, abort it on failure and always finalize it, while a caller-supplied
 * transaction is left for the caller to finish.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Threading;
using Castle.Windsor;
using Dapper;
using Ical.Net;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Plugins;
using Calmeria.DataAccess;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.DataMonitor;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Registrering;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.AuditLog;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Assignments;
using Calmeria.Service.Config;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Plugins;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Fravaer
{
    public partial class FravaersPlanService : AbstractService
    {
        /// <summary>
        /// Runs the per-absence checks in a fixed order: externally managed code, approved flag,
        /// approved days in the interval, then historical status. The first failing check throws a
        /// ValidationException.
        /// </summary>
        private void ValidateDeletingAbsence(FravaersPlanCargo absence, bool validateHistoricalAbsence, HashSet<int> externalAbsenceCodes, List<AnsattDatoCargo> dateMappingInInterval, AbsenceHandlingOptions options)
        {
            // The pattern is true when options is null or CanHandleAbsencesWithExternalCodes is
            // false. So without options, external-code absences are always blocked.
            var shouldValidateAbsenceWithExternalCode = options is not {CanHandleAbsencesWithExternalCodes: true};
            var absenceHasExternalCode = externalAbsenceCodes.Contains(absence.FravaerskodeId);

            if (shouldValidateAbsenceWithExternalCode && absenceHasExternalCode)
            {
                throw new ValidationException(WinTid.CantDeleteAbsenceUsingExternallyManagedCode);
            }
            // As above, a null options object counts as not allowed to edit approved absences.
            if (!(options is {CanEditApprovedAbsences: true}) && absence.IsApproved)
            {
                throw new ValidationException(WinTid.CantDeleteApprovedAbsence);
            }

            ValidateAbsenceDoesntHaveApprovedDaysInInterval(absence, dateMappingInInterval);
            
            // The historical check runs only when the caller passes true, which
            // HandleDeletingAbsence does only for employee identities.
            if (validateHistoricalAbsence && absence.IsHistorical)
            {
                throw new ValidationException(WinTid.CantDeleteHistoricalAbsences);
            }
        }

        /// <summary>
        /// Any day record in the absence's interval with Godkjent greater than zero blocks the
        /// deletion. For absences wholly in the future the list is empty, because
        /// ListPositionsDateMapping loads nothing, so this check passes.
        /// </summary>
        private void ValidateAbsenceDoesntHaveApprovedDaysInInterval(FravaersPlanCargo absence, List<AnsattDatoCargo> dateMappingInInterval)
        {
            if (dateMappingInInterval.Any(x => x.Godkjent > 0))
            {
                // ResourceName and ParamDictionary let the message be localized, with the position
                // number and both dates filled in as parameters.
                var e = new ValidationException(
                    $"Some days are approved in the absence. Operation aborted. PositionId: {absence.AnsattNr}")
                {
                    ResourceName = "WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeException",
                    ParamDictionary = new Dictionary<string, object>
                    {
                        { "employee", absence.AnsattNr },
                        { "startdate", absence.FraDato.ToShortDateString() },
                        { "enddate", absence.TilDato.ToShortDateString() }
                    }
                };
                throw e;
            }
        }

        public AbsenceSaveResult DeleteAbsencePlansInList(List<FravaersPlanCargo> absenceList, AbsenceHandlingOptions options = null)
        {
            // Passes a null transaction, so the internal overload opens, commits and aborts its
            // own.
            return DeleteAbsencePlansInList(absenceList, null, options);
        }

        /// <summary>
        /// Deletes each listed absence independently. Failures are collected in
        /// result.IntervalsSavingFailedOn instead of stopping the batch, although access and
        /// same-position validation failures still throw for the whole batch.
        /// </summary>
        internal AbsenceSaveResult DeleteAbsencePlansInList(List<FravaersPlanCargo> absenceList, ITransactionHelper transaction, AbsenceHandlingOptions options = null)
        {
            Log.TraceEntry(absenceList, transaction, options);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = new AbsenceSaveResult
                {
                    IntervalGuidKvp = new List<AbsenceDateIntervalResult>(),
                    IntervalsSavingFailedOn = new List<AbsenceDateIntervalResult>()
                };
                
                // First() throws on an empty list. That exception lands in the catch below, which
                // aborts an owned transaction and rethrows.
                var positionId = absenceList.First().AnsattNr;
                // The range spans all absences, for example items 3–4 and 10–12 give a range of 3
                // to 12. Day records are loaded once for that span and filtered per absence later.
                var minDate = absenceList.Select(x => x.FraDato.Date).Min();
                var maxDate = absenceList.Select(x => x.TilDato.Date).Max();
                
                // A fresh helper per call means cached identity data never outlives one batch.
                HandleDeletingAbsencesInList(absenceList, positionId, minDate, maxDate, result, options, new AbsenceSaveHelper(), t);
                
                // Follow-up work runs only if at least one absence was actually deleted.
                if (result.IntervalGuidKvp.Any())
                {
                    DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.Absence, t);

                    var employeeId = EmployeeService.GetEmployeeByPositionId(positionId, t).EmployeeId;

                    var isNotificationsForAbsenceApprovalBehindFeatureFlag = new FeatureFlagService().IsEnabledOrMissing("Notification.UseStoredNotificationsForBellIcon", t);

                    if (isNotificationsForAbsenceApprovalBehindFeatureFlag)
                    {
                        // Passes the UnikId of every absence in the input list, including any that
                        // failed to delete.
                        _plannedAbsenceNotificationService.DeleteExistingApprovalNotifications(employeeId, absenceList.Select(a => a.UnikId).ToList(), t);
                    }
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting absence plans", e);
                // Only a transaction created here is aborted; a caller's transaction is left for
                // the caller to handle.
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
        /// Throws a ValidationException if any affected position is not one of the employee's own
        /// positions. The employee is fetched once and stored on the helper for later calls.
        /// </summary>
        private void ValidateEmployeeCanAccessPositionsInAbsences(IEnumerable<long> positionIdsAffected, int employeeId, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            Log.TraceEntry(positionIdsAffected, employeeId, helper, t);
            
            if (helper.IdentityEmployee == null)
            {
                helper.IdentityEmployee = EmployeeService.GetEmployee(employeeId, t);
            }
            
            var identityEmployee = helper.IdentityEmployee;
           
            if (positionIdsAffected.Any(x => !identityEmployee.HasPositionWithId(x)))
            {
                throw new ValidationException(WinTid.ValidationFailure);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Throws a ValidationException unless every affected position is a key in the user's
        /// assigned positions. That map is loaded on first use and cached on the helper.
        /// </summary>
        private void ValidateManagerCanAccessPositionsInAbsences(IEnumerable<long> positionIdsAffected, string userId, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            Log.TraceEntry(positionIdsAffected, userId, helper, t);
            
            if (helper.PositionsAssignedToUser == null)
            {
                // emptyCache: false lets the assignments service reuse its own cached list.
                helper.PositionsAssignedToUser = _assignmentsService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(userId, emptyCache: false, transaction: t);
            }

            var positionsAssignedToUser = helper.PositionsAssignedToUser;

            if (positionIdsAffected.Any(x => !positionsAssignedToUser.ContainsKey(x)))
            {
                throw new ValidationException(WinTid.ValidationFailure);
            }
            
            Log.TraceExit();
        }

        /// <summary>
        /// Returns day records only when the range touches today or the past. For example, a range
        /// starting two days ahead returns an empty list without querying.
        /// </summary>
        private List<AnsattDatoCargo> ListPositionsDateMapping(long positionId, DateTime minDate, DateTime maxDate, ITransactionHelper t)
        {
            var mapping = new List<AnsattDatoCargo>();
            // With minDate at or before maxDate, the second test can only be true when the first
            // already is.
            if (minDate <= DateTime.Today || maxDate <= DateTime.Today)
            {
                mapping = RegistreringService.ListAnsattDato(positionId, minDate, maxDate, t).Values.ToList();
            }

            return mapping;
        }

        private HashSet<int> ListExternallyManagedAbsenceCodes(ITransactionHelper t)
        {
            // The resulting set holds FravaerskodeNr values of codes flagged ManagedExternally.
            // ValidateDeletingAbsence looks up absence.FravaerskodeId in this set.
            return new HashSet<int>(FravaerskodeService.ListAbsenceCode(t).Values.Where(x => x.ManagedExternally).Select(x => x.FravaerskodeNr));
        }

        /// <summary>
        /// For an absence that starts or ends today or earlier, removes the flagged registrations
        /// over its dates and marks its start day as not calculated. Absences wholly in the future
        /// return early.
        /// </summary>
        private void HandlePastDataForDeletingAbsence(FravaersPlanCargo absence, List<AnsattDatoCargo> dateMappingInInterval, ITransactionHelper t)
        {
            if (!(absence.FraDato.Date <= DateTime.Today || absence.TilDato.Date <= DateTime.Today))
            {
                return;
            }
            
            RegistreringService.DeleteRegistrationsForPositionRegistrationFlag(absence.AnsattNr, absence.FraDato, absence.TilDato, _registrationFlags, t);
            // The record may be absent, in which case FirstOrDefault gives null and that null is
            // passed on. Only the start date is marked as not calculated here.
            var ansattDatoCargo = dateMappingInInterval.FirstOrDefault(x => x.Dato == absence.FraDato.Date);
            RegistreringService.SettDagTilUberegnet(absence.AnsattNr, absence.FraDato, t, false, ansattDatoCargo);
        }

        /// <summary>
        /// Handles deleting an absence
        /// </summary>
        /// <param name="absence"></param>
        /// <param name="externalAbsenceCodes"></param>
        /// <param name="positionsDateMapping"></param>
        /// <param name="identityIsEmployee"></param>
        /// <param name="result"></param>
        /// <param name="options"></param>
        /// <exception cref="ValidationException"></exception>
        private void HandleDeletingAbsence(FravaersPlanCargo absence, HashSet<int> externalAbsenceCodes, List<AnsattDatoCargo> positionsDateMapping, bool identityIsEmployee, AbsenceSaveResult result, AbsenceHandlingOptions options, ITransactionHelper t)
        {
            // Narrows the batch-wide day records to this absence's own interval, which the
            // approved-days check and the past-data step use.
            var dateMappingInAbsenceInterval = positionsDateMapping.Where(x => x.Dato >= absence.FraDato && x.Dato <= absence.TilDato).ToList();
            // Only employees are stopped from deleting historical absences; other identity types
            // skip that check.
            var checkForHistoricalAbsence = identityIsEmployee; 
            // Validation runs before any delete, so a rejected absence leaves no partial changes
            // from this method.
            ValidateDeletingAbsence(absence, checkForHistoricalAbsence, externalAbsenceCodes, dateMappingInAbsenceInterval, options);
            
            // Status-change rows for the absence are removed before the plan row itself.
            FravaersPlanSqlDB.DeletePlannedAbsenceStatusChanges(absence.UnikId, t);
            _fravaersPlanSqlDb.DeleteAbsencePlan(absence, t);
            
            // Runs after the plan row is deleted, so registrations are cleaned only for absences
            // that passed validation.
            HandlePastDataForDeletingAbsence(absence, dateMappingInAbsenceInterval, t);
            
            if (PluginManager.PluginsEnabled())
            {
                try
                {
                    PluginManager.ResolvePlugin<IFravaerServicePlugin>().PostDeletePlanlagtFravaer(absence);
                }
                catch (Exception e)
                {
                    Log.TraceCatch("Error calling IFravaerServicePlugin.PostDeletePlanlagtFravaer(). Ignoring the error.", e);
                    // The exception is rethrown to the loop in HandleDeletingAbsencesInList, which
                    // records this absence as failed. It is not added to the success list below.
                    throw;
                }
            }

            // Reached only when every step above succeeded, so IntervalGuidKvp lists exactly the
            // deleted absences.
            result.IntervalGuidKvp.Add(new AbsenceDateIntervalResult
            {
                DateInterval = new DateTimeInterval(absence.FraDato, absence.TilDato),
                Guid = absence.UnikId,
                ParentGuid = absence.GroupingGuid,
                PositionId = absence.AnsattNr
            });

        }

        /// <summary>
        /// Checks access by identity type. Employees need to own every position, superusers need
        /// every position assigned to their user id, and internal identities return at once.
        /// </summary>
        private void ValidateIdentityManagingAbsencesHasAccessToPositionsListed(AuditIdentity identity, IEnumerable<long> positionIdsAffected, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            switch (identity.Type)
            {
                // Simple identified have unlimited access to absences
                case IdentityType.Internal:
                    return;
                case IdentityType.Employee:
                    ValidateEmployeeCanAccessPositionsInAbsences(positionIdsAffected, identity.EmployeeId.Value, helper, t);
                    break;
                case IdentityType.Superuser:
                    ValidateManagerCanAccessPositionsInAbsences(positionIdsAffected, identity.BrukerId, helper, t);
                    break;
            }
        }

        /// <summary>
        /// Throws HandlingAbsencesForMultiplePositionsError when the absences name more than one
        /// AnsattNr. A null or empty sequence passes without error.
        /// </summary>
        private void ValidateAllAbsencesInListUseTheSamePosition(IEnumerable<FravaersPlanCargo> absenceList)
        {
            if (absenceList == null || absenceList.Count() == 0)
            {
                return;
            }

            if (absenceList.GroupBy(x => x.AnsattNr).Count() > 1)
            {
                throw new ValidationException(HandlingAbsencesForMultiplePositionsError);
            }
        }

        /// <summary>
        /// Whole-batch checks run first and throw out of the method. Only errors from a single
        /// absence are caught and recorded, so one bad absence doesn't stop the rest.
        /// </summary>
        private void HandleDeletingAbsencesInList(List<FravaersPlanCargo> absenceList, long positionId, DateTime minDate, DateTime maxDate, 
            AbsenceSaveResult result, AbsenceHandlingOptions options, AbsenceSaveHelper helper, ITransactionHelper t)
        {
            var identity = AuditLogService.GetIdentity();
            ValidateAllAbsencesInListUseTheSamePosition(absenceList);
            ValidateIdentityManagingAbsencesHasAccessToPositionsListed(identity, absenceList.Select(x => x.AnsattNr), helper, t);
            
            // Store this value to not get the request every time if this identity is an employee or manager
            var identityIsEmployee = identity.Type == IdentityType.Employee;
            // Absence codes and day records are loaded once for the whole batch rather than once
            // per absence.
            var externalAbsenceCodes = ListExternallyManagedAbsenceCodes(t);
            var positionsDateMapping = ListPositionsDateMapping(positionId, minDate, maxDate, t);
            
            foreach (var absence in absenceList)
            {
                try
                {
                    HandleDeletingAbsence(absence, externalAbsenceCodes, positionsDateMapping, identityIsEmployee, result, options, t);
                }
                catch (Exception e)
                {
                    // The failure entry keeps the exception and a user-facing message, plus the
                    // same interval and ids a success entry would have.
                    result.IntervalsSavingFailedOn.Add(new AbsenceDateIntervalResult
                    {
                        DateInterval = new DateTimeInterval(absence.FraDato, absence.TilDato),
                        Exception = e,
                        Guid = absence.UnikId,
                        ParentGuid = absence.GroupingGuid,
                        PositionId = absence.AnsattNr,
                        Message = ErrorUtility.GetUserMessage(e)
                    });
                    
                    Log.TraceCatch("Failure deleting an absence from the list", e);
                }
            }
        }

        /// <summary>
        /// Sjekker om ønsket fravær overlapper med eksisterende fravær.
        /// </summary>
        /// <param name="newAbsence">Det nye fraværet</param>
        /// <param name="oldAbsence">Det gamle / eksisterende fraværet som er i databasen når dettte blir et endrings fravær</param>
        /// <returns>null dersom det ikke skal vises melding til bruker</returns>
        public ReturCargoFravaerSjekk CheckPlannedAbsenceDoesntOverlapExistingOne(CultureInfo ci, FravaersPlanCargo newAbsence,FravaersPlanCargo oldAbsence, AbsenceSaveHelper absenceSaveHelper = null)
        {
            // Sets the UI culture on the current thread, and it stays set after the method
            // returns.
            Thread.CurrentThread.CurrentUICulture = ci;
            return CheckPlannedAbsenceDoesntOverlapExistingOne(newAbsence, oldAbsence, null, absenceSaveHelper);
        }

        /// <summary>
        /// Throws OverlappingAbsenceException for whole-day overlaps with other plans, and hands
        /// same-boundary-date cases to CheckAbsenceOverlapTimes. It then runs the absence check and
        /// returns a cargo only when that check is Denied.
        /// </summary>
        internal ReturCargoFravaerSjekk CheckPlannedAbsenceDoesntOverlapExistingOne(FravaersPlanCargo newAbsence, FravaersPlanCargo oldAbsence, ITransactionHelper transaction, AbsenceSaveHelper absenceSaveHelper)
        {
            Log.TraceEntry(newAbsence, oldAbsence, transaction, absenceSaveHelper);

            ReturCargoFravaerSjekk returCargoFravaerSjekk = null;

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Without a helper from the caller, one is built for the new absence's position,
                // employee and absence code before the mappings are populated.
                if (absenceSaveHelper == null)
                {
                    absenceSaveHelper = new AbsenceSaveHelper
                    {
                        ActivePositionId = newAbsence.AnsattNr,
                        EmployeeCargo = EmployeeService.GetEmployeeByPositionId(newAbsence.AnsattNr, t),
                        AbsenceCodeCargo = FravaerskodeService.GetAbsenceCodeCargoById(newAbsence.FravaerskodeId, t)
                    };

                    PopulateAbsenceHelperMappings(new List<FravaersPlanCargo> {newAbsence}, absenceSaveHelper, t);    
                }

                var newAbsenceInterval = new DateTimeInterval(newAbsence.FraDato, newAbsence.TilDato);
                
                // Inclusive interval overlap that excludes the absence itself by UnikId. For
                // example, an existing plan 3–5 and a new plan 5–7 match, because 3 ≤ 7 and 5 ≥ 5.
                foreach (var existingPlannedAbsence in absenceSaveHelper.GetActivePositionsAbsencePlans().Where(x => x.FraDato <= newAbsence.TilDato && x.TilDato >= newAbsence.FraDato && x.UnikId != newAbsence.UnikId).ToList())
                {
                    if (oldAbsence != null)
                    {
                        // Each date is combined with the hour, minute and second of its time
                        // field; for example, FraKl 08:30:00 gives that day at 08:30:00.
                        // Milliseconds are dropped.
                        var tmpFraDatoAvOldAbsence =
                            new DateTime(oldAbsence.FraDato.Year, oldAbsence.FraDato.Month, oldAbsence.FraDato.Day, oldAbsence.FraKl.Hour, oldAbsence.FraKl.Minute, oldAbsence.FraKl.Second);
                        var tmpTilDatoAvOldAbsence =
                            new DateTime(oldAbsence.TilDato.Year, oldAbsence.TilDato.Month, oldAbsence.TilDato.Day, oldAbsence.TilKl.Hour, oldAbsence.TilKl.Minute, oldAbsence.TilKl.Second);
                        var tmpFraDatoAvAbsenceInFravaerTable =
                            new DateTime(existingPlannedAbsence.FraDato.Year, existingPlannedAbsence.FraDato.Month, existingPlannedAbsence.FraDato.Day, existingPlannedAbsence.FraKl.Hour,
                                existingPlannedAbsence.FraKl.Minute, existingPlannedAbsence.FraKl.Second);
                        var tmpTilDatoAvAbsenceInFravaerTable =
                            new DateTime(existingPlannedAbsence.TilDato.Year, existingPlannedAbsence.TilDato.Month, existingPlannedAbsence.TilDato.Day, existingPlannedAbsence.TilKl.Hour,
                                existingPlannedAbsence.TilKl.Minute, existingPlannedAbsence.TilKl.Second);

                        // The pair is checked only if the existing plan differs from the old
                        // absence in both start and end. If either one matches exactly, the plan
                        // is skipped.
                        if ((tmpFraDatoAvAbsenceInFravaerTable.CompareTo(tmpFraDatoAvOldAbsence) != 0) &&
                            (tmpTilDatoAvAbsenceInFravaerTable.CompareTo(tmpTilDatoAvOldAbsence) != 0))
                        {
                            CheckAbsenceOverlapTimes(newAbsence, existingPlannedAbsence);
                        }
                    }
                    else
                    {
                        // Sharing a boundary date means the overlap may lie only within that day,
                        // so the times are compared. Otherwise the overlap covers whole days and
                        // is rejected. For example, existing 3–10 and new 5–7 share no boundary
                        // date and throw.
                        if (newAbsence.FraDato.Date == existingPlannedAbsence.FraDato.Date || newAbsence.TilDato.Date == existingPlannedAbsence.TilDato.Date ||
                            newAbsence.FraDato.Date == existingPlannedAbsence.TilDato.Date || newAbsence.TilDato.Date == existingPlannedAbsence.FraDato.Date)
                        {
                            CheckAbsenceOverlapTimes(newAbsence, existingPlannedAbsence);
                        }
                        else
                        {
                            var ex = new OverlappingAbsenceException("Absence overlap detected")
                            {
                                ResourceName = "WinTidFM_MinTid_Fravaer_OverlappendeFravaer"
                            };

                            Log.TraceCatch(ex);
                            throw ex;
                        }
                    }
                }
                
                // oldAbsence may be null, and it is passed as the single element of its list.
                var absenceCheck = _absenceCheckService.PerformAbsenceCheckPlannedAbsence(new List<FravaersPlanCargo>() { newAbsence }, new List<FravaersPlanCargo>() { oldAbsence }, absenceSaveHelper);
                
                // Only a Denied check produces a result, which stops the save and lets the user save
                // anyway. For any other outcome the method returns null, which means no message is
                // shown.
                if (absenceCheck.AbsenceCheckReturn == AbsenceCheckReturnValue.Denied)
                {
                    returCargoFravaerSjekk = new ReturCargoFravaerSjekk
                    {
                        Brukermelding = absenceCheck.MessageForEmployee,
                        AvbrytLagring = true,
                        VisMelding = true,
                        ContinueAnyway = true,
                        UserMessageSaveAnyway = absenceCheck.MessageForManager
                    };
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure checking planned absence", e);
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

            Log.TraceExit(returCargoFravaerSjekk);
            return returCargoFravaerSjekk;
        }

        /// <summary>
        /// Applies the same overlap rules as CheckPlannedAbsenceDoesntOverlapExistingOne, using
        /// updateModel.Original as the old absence and updateModel.Updated as the new one. The
        /// plans are used as given, with no date filtering here.
        /// </summary>
        private void CheckAbsenceOverlapsBetweenAbsences(AbsencePlanCargoUpdateModel updateModel, IEnumerable<FravaersPlanCargo> absencePlansWithOverlaps)
        {
            foreach (var existingPlannedAbsence in absencePlansWithOverlaps)
            {
                if (updateModel.Original != null)
                {
                    var tmpFraDatoAvOldAbsence = new DateTime(updateModel.Original.FraDato.Year, updateModel.Original.FraDato.Month, updateModel.Original.FraDato.Day,
                        updateModel.Original.FraKl.Hour, updateModel.Original.FraKl.Minute, updateModel.Original.FraKl.Second);
                    var tmpTilDatoAvOldAbsence = new DateTime(updateModel.Original.TilDato.Year, updateModel.Original.TilDato.Month, updateModel.Original.TilDato.Day,
                        updateModel.Original.TilKl.Hour, updateModel.Original.TilKl.Minute, updateModel.Original.TilKl.Second);

                    var tmpFraDatoAvAbsenceInFravaerTable = new DateTime(existingPlannedAbsence.FraDato.Year, existingPlannedAbsence.FraDato.Month, existingPlannedAbsence.FraDato.Day,
                        existingPlannedAbsence.FraKl.Hour, existingPlannedAbsence.FraKl.Minute, existingPlannedAbsence.FraKl.Second);
                    var tmpTilDatoAvAbsenceInFravaerTable = new DateTime(existingPlannedAbsence.TilDato.Year, existingPlannedAbsence.TilDato.Month, existingPlannedAbsence.TilDato.Day,
                        existingPlannedAbsence.TilKl.Hour, existingPlannedAbsence.TilKl.Minute, existingPlannedAbsence.TilKl.Second);

                    // Skips any plan whose start or end date-time equals the original absence's.
                    if (tmpFraDatoAvAbsenceInFravaerTable.CompareTo(tmpFraDatoAvOldAbsence) != 0 && tmpTilDatoAvAbsenceInFravaerTable.CompareTo(tmpTilDatoAvOldAbsence) != 0)
                    {
                        CheckAbsenceOverlapTimes(updateModel.Updated, existingPlannedAbsence);
                    }
                }
                else
                {
                    // On a shared boundary date the times are compared; any other overlap throws
                    // OverlappingAbsenceException.
                    if (updateModel.Updated.FraDato.Date == existingPlannedAbsence.FraDato.Date || updateModel.Updated.TilDato.Date == existingPlannedAbsence.TilDato.Date ||
                        updateModel.Updated.FraDato.Date == existingPlannedAbsence.TilDato.Date || updateModel.Updated.TilDato.Date == existingPlannedAbsence.FraDato.Date)
                    {
                        CheckAbsenceOverlapTimes(updateModel.Updated, existingPlannedAbsence);
                    }
                    else
                    {
                        var ex = new OverlappingAbsenceException("Absence overlap detected")
                        {
                            ResourceName = "WinTidFM_MinTid_Fravaer_OverlappendeFravaer"
                        };

                        Log.TraceCatch(ex);
                        throw ex;
                    }
                }
            }
        }
        
        /// <summary>
        /// Henter planlagte fravær for en ansatt i et gitt intervall.
        /// </summary>
        /// <param name="ansattNr">Den ansatte</param>
        /// <param name="fromDate">Fra-dato</param>
        /// <param name="toDate">Til-dato</param>
        /// <param name="applyOverlapVisibilityRule">Set to true if you only want to list absences visible to next position during overlaps or hidden during overlaps, set to false if you want all</param>
        /// <returns>De planlagte fraværene</returns>
        public FravaersPlanListe ListPlannedAbsences(AnsattNrListe ansattNr, DateTime fromDate, DateTime toDate, bool applyOverlapVisibilityRule = false, bool shouldExcludeDeclined = false)
        {
            return ListPlannedAbsences(ansattNr, fromDate, toDate, null, applyOverlapVisibilityRule, shouldExcludeDeclined);
        }

        internal FravaersPlanListe ListPlannedAbsences(AnsattNrListe ansattNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction, bool applyOverlapVisibilityRule = false,
            bool shouldExcludeDeclined = false)
        {
            Log.TraceEntry(ansattNr, fromDate, toDate, transaction, applyOverlapVisibilityRule);

            FravaersPlanListe plannedAbsences;

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A raw SQL fragment added to the query, which keeps only absences whose code is
                // marked visible during absence overlaps.
                var additionalConditions = applyOverlapVisibilityRule ?
                    "AND fravaerskode.visible_in_absence_overlaps=1"
                    : null;

                // Allowed approval statuses come from shouldExcludeDeclined, so declined absences
                // are dropped only when that flag is true.
                plannedAbsences = _fravaersPlanSqlDb.ListPlannedAbsences(ansattNr.AnsattNrList, null, new DateTimeInterval(fromDate, toDate), additionalConditions,
                    transaction: t, allowedStatuses: FravaersPlanSqlDB.GetAllowedAbsenceApprovalStatuses(shouldExcludeDeclined));
                // Runs inside the same transaction, after the rows are loaded and before they are
                // returned.
                DecryptApprovalChangeReasonIfNeeded(plannedAbsences, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved listing av planlagtfravær", e);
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

            Log.TraceExit(plannedAbsences);
            return plannedAbsences;
        }

        public FravaersPlanListe ListPlannedAbsencesWithoutEncryption(AnsattNrListe ansattNr, DateTime fromDate, DateTime toDate)
        {
            // Passes a null transaction, so the overload it calls manages its own transaction.
            return ListPlannedAbsencesWithoutEncryption(ansattNr, fromDate, toDate, null);
        }
    }
}
