/*
 * Validates, splits, saves, deletes and looks up sick leave records for positions. A requested
 * sick leave is copied onto each date interval, then split again by the chain of positions the
 * employee holds over those dates, and the pieces are checked before they are saved one by one,
 * with each piece's failure collected instead of stopping the batch. A SickLeaveSaveHelper carries
 * state shared across the calls: known and newly saved sick leaves, employee and date maps, and
 * settings such as follow-up and the pending sick code. Methods taking an ITransactionHelper get a
 * transaction object from it, and when the argument was null they abort and finalize that
 * transaction themselves.
 */
namespace Calmeria.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Cargo;
    using Cargo.Ansatt;
    using Cargo.Employee;
    using Cargo.Fravaer;
    using Cargo.Plugins;
    using Cargo.Validation;
    using DataAccess;
    using Fravaer;
    using Resources;
    using SupportLibrary.Annotations;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;
    using Plugins;

    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// Throws on the first rule the sick leave breaks, checked in order: missing absence code,
        /// percentage out of range, start after end, an open-ended overlap with another non-fixed
        /// leave, and a pending sick code too close to an earlier finished leave. oldSickLeave is
        /// only consulted when editing, to let the stored record through the open-ended check.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateSickLeaveCargo(AnsattAvvikCargo sickLeave, bool newSickLeave, SickLeaveSaveHelper helper, AnsattAvvikCargo oldSickLeave = null)
        {
            // An AvvikNr of zero counts as no absence code chosen.
            if (sickLeave.AvvikNr == 0)
            {
                throw new WinTidApplicationException("Absence code is required on a sick leave") { ResourceName = "WinTidBM_Generell_ObligatoriskeFelterMangler" };
            }

            // The range is inclusive, so both 0 and C100Prosent pass.
            if (sickLeave.AvvikVerdi < 0 || sickLeave.AvvikVerdi > C100Prosent)
            {
                throw new WinTidApplicationException("Percentage value must be between 0 and 100") { ResourceName = "Wintid_AbsenceRules_PercentLegalValues" };
            }

            // Only checked when HasEndDate is true, so open-ended leaves skip the date order
            // check.
            if (sickLeave.HasEndDate() && sickLeave.FraDato > sickLeave.TilDato)
            {
                throw new WinTidApplicationException("fromDate must be before toDate") { ResourceName = "WinTidFM_Generell_UgyldigDatoRekkeFolge" };
            }

            // Fixed absences (FastFravaer) are exempt from the open-ended check.
            if (!sickLeave.FastFravaer)
            {
                // Open-ended means TilDato is either the Wintid empty value or the Wintid max
                // date.
                if (sickLeave.TilDato.IsWintidEmpty() || sickLeave.TilDato == PublicConstants.DATETIME_MAXVALUE_FOR_WINTID())
                {
                    // Candidates are non-fixed leaves on the same position (AnsattNr) starting on
                    // or before this one, whatever their end date; the loop below decides which of
                    // them count as open.
                    var openEndedSickLeaves = helper.SickLeaveMap.Where(x => x.AnsattNr == sickLeave.AnsattNr && x.FraDato <= sickLeave.FraDato && x.FastFravaer == false)
                        .ToList();

                    foreach (var openEndedSickLeave in openEndedSickLeaves)
                    {
                        bool sameOrLessSeconds;
                        // An entry with an empty or max end date always counts as open; one with
                        // another end date counts only when its end year equals the year of the
                        // Wintid max date plus one second.
                        if (!openEndedSickLeave.TilDato.IsWintidEmpty() && openEndedSickLeave.TilDato != PublicConstants.DATETIME_MAXVALUE_FOR_WINTID())
                        {
                            sameOrLessSeconds = openEndedSickLeave.TilDato.Year ==
                                PublicConstants.DATETIME_MAXVALUE_FOR_WINTID()
                                .AddSeconds(1)
                                .Year;
                        }
                        else
                        {
                            sameOrLessSeconds = true;
                        }

                        if (sameOrLessSeconds)
                        {
                            // For a new sick leave any open entry found is a conflict; on an edit,
                            // an entry conflicts only when IsDifferentFrom reports that it differs
                            // from oldSickLeave.
                            if (newSickLeave || openEndedSickLeave.IsDifferentFrom(oldSickLeave))
                            {
                                throw new WinTidApplicationException(WinTid.WinTidFM_SykFastFravaer_SykefraverAapenTilDato) { ResourceName = "WinTidFM_SykFastFravaer_SykefraverAapenTilDato" };
                            }
                        }
                    }
                }
            }

            // If pending sick leave check if within EmployerPeriod relative to finished sick leaves
            if (sickLeave.AvvikNr == helper.PendingSickCode)
            {
                // When the helper has no AbsenceCheckCargo, DefaultEmployerPeriod is used as the
                // limit.
                var fravaersSjekkCargo = helper.AbsenceCheckCargo;
                int employerPeriod = fravaersSjekkCargo?.EmployerPeriod ?? DefaultEmployerPeriod;

                // Loop through already added sick leaves for position
                var sortedSickLeaves = helper.SickLeaveMap
                    .Where(x => x.AnsattNr == sickLeave.AnsattNr && x.TilDato.IsWintidEmpty() == false) // Leter etter avsluttede sykefraveer
                    .ToList()
                    .Where(x => x.FraDato <= sickLeave.FraDato && x.FastFravaer == false); // only sick leaves that start before current date.
                // Only finished, non-fixed leaves of the same position that start on or before the
                // pending leave are compared.
                foreach (var sortedSickLeave in sortedSickLeaves)
                {
                    if (!sortedSickLeave.TilDato.IsWintidEmpty())
                    {
                        // TimeSpan.Days gives whole days and drops any part day. Example: an
                        // earlier leave ending on day 1 and a pending leave starting on day 10
                        // give 9, which is within a period of 16 and throws. An overlap gives a
                        // negative value, which also throws.
                        var spareDays = (sickLeave.FraDato - sortedSickLeave.TilDato).Days;
                        if (spareDays <= employerPeriod)
                        {
                            // The period is both formatted into the message and added to
                            // ParamDictionary under key "0", so the resource text can be rebuilt
                            // with the same value.
                            var ex = new WinTidApplicationException(string.Format(WinTid.AvventendeSykArgiverPeriodeMellom, employerPeriod))
                            {
                                ResourceName = "AvventendeSykArgiverPeriodeMellom"
                            };
                            ((ICollection<KeyValuePair<string, object>>)ex.ParamDictionary).Add(new KeyValuePair<string, object>("0", employerPeriod));
                            throw ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves each cargo in turn inside transaction t: entry validation, insert, day marking,
        /// optional follow-up and plugin call. Any exception for one cargo is recorded in
        /// IntervalsSavingFailedOn with a translated message and the loop moves on, so one bad
        /// interval does not stop the rest.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private AbsenceSaveResult CreateSickLeavesForModelsInList(List<AnsattAvvikCargo> sickLeavesToCreate, SickLeaveSaveHelper helper, ITransactionHelper t)
        {
            AbsenceSaveResult result = new AbsenceSaveResult
            {
                IntervalGuidKvp = new List<AbsenceDateIntervalResult>(),
                IntervalsSavingFailedOn = new List<AbsenceDateIntervalResult>(),
            };

            // Run save on all cargos that should be saved and write intervals or error messages to AbsenceSaveResult
            foreach (var sickLeave in sickLeavesToCreate)
            {
                // Built before the try so that successes and failures report the same interval.
                var dateInterval = new DateTimeInterval(sickLeave.FraDato, sickLeave.TilDato);
                try
                {
                    ValidateSickLeaveEntry(sickLeave, TypeOfChange.AddNew, helper, sickLeavesToCreate, t);
                    _avvikSqlDb.SaveNewSickLeave(sickLeave, t);

                    // Vil fjerne uberegnede dager etterpå og forsikre at alt er dobbeltsjekket med tanke på samtidighet
                    if (Fravaer.FravaersPlanService.DayCalculationShouldBeRemovedFor(sickLeave.FraDato))
                    {
                        // Falls back to a new empty AnsattDatoCargo when the helper holds no entry
                        // for this position and date.
                        var singleAnsattDato = helper.AnsattDatoMap.FirstOrDefault(x => x.AnsattNr == sickLeave.AnsattNr && x.Dato == sickLeave.FraDato) ?? new AnsattDatoCargo();
                        // The fourth argument is true here on save and false in DeleteSickLeave.
                        _registreringService.SettDagTilUberegnet(sickLeave.AnsattNr, sickLeave.FraDato, t, true, singleAnsattDato);
                    }

                    // Process sick leave followup
                    if (helper.SickLeaveFollowUpEnabled)
                    {
                        // First throws when no employee in EmployeeMap owns the position; the
                        // catch below records that as a failure of this cargo.
                        var employee = helper.EmployeeMap.Values.First(x => x.HasPositionWithId(sickLeave.AnsattNr));
                        // Follow-up receives the ids of every position chained to this one, not
                        // just the position on the cargo.
                        var positionChain = employee.ListChainedPositionsByPositionId(sickLeave.AnsattNr).Select(x => x.PositionId).ToList();

                        _sickLeaveService.ProcessSykeOppfoelging(employee.EmployeeId, positionChain, sickLeave.AvvikNr, sickLeave.FraDato, sickLeave.TilDato, t);
                    }

                    if (PluginManager.PluginsEnabled())
                    {
                        try
                        {
                            // The plugin runs after the insert; a non-empty external id is written
                            // back onto the saved record.
                            string externalId = PluginManager.ResolvePlugin<IAvvikServicePlugin>().PostCreateAvvik(sickLeave);
                            if (!string.IsNullOrEmpty(externalId))
                            {
                                _avvikSqlDb.SetExternalIdOnAvvik(sickLeave, externalId, t);
                            }
                        }
                        catch (Exception e)
                        {
                            // Logged and rethrown so the outer catch marks this interval as
                            // failed.
                            Log.TraceCatch("Error calling IAvvikservicePlugin.PostcreateAvvik()", e);
                            throw;
                        }
                    }

                    // Added only after every step has succeeded, so later cargos in the same batch
                    // are validated against it.
                    helper.SickLeaveMap.Add(sickLeave);

                    result.IntervalGuidKvp.Add(new AbsenceDateIntervalResult
                    {
                        DateInterval = dateInterval,
                        ParentGuid = sickLeave.GroupingGuid,
                        PositionId = sickLeave.AnsattNr
                    });
                }
                catch (Exception ex)
                {
                    result.IntervalsSavingFailedOn.Add(new AbsenceDateIntervalResult
                    {
                        DateInterval = dateInterval,
                        ParentGuid = sickLeave.GroupingGuid,
                        Exception = ex,
                        Message = GetExceptionMessageWithTranslation(ex),
                        PositionId = sickLeave.AnsattNr
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Turns an exception into the text shown to the user. A few types carry their own text
        /// (the check status message, the manager message, the session exception's Message); most
        /// map to a fixed resource string; any other type goes through ErrorUtility.GetUserMessage.
        /// Type patterns match in order, so a subclass of an earlier case gets that earlier text.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GetExceptionMessageWithTranslation(Exception ex)
        {
            switch (ex)
            {
                case AbsenceCheckFailedException AbsenceCheckFailedException:
                    return AbsenceCheckFailedException.FravaerSjekkStatus.Brukermelding;
                case Cargo.AbsenceCheck.AbsenceCheckException AbsenceCheckException:
                    return AbsenceCheckException.AbsenceCheckResultCargo.MessageForManager;
                case AccessDeniedException accessDeniedException:
                    return WinTid.WinTidFM_Generell_TilgangNektet;
                case InvalidSessionException invalidSessionException:
                    return ex.Message;
                case CouldNotSaveDataException cannotSaveDataException:
                    return WinTid.WinTidFM_SykFastFravaer_CouldNotSaveDataException;
                case OverlappingSickLeavesException overlappingSickLeavesException:
                    return WinTid.WinTidFM_SykFastFravaer_OverlappendeAvvikException;
                case AwaitingSickExceeds16DaysException awaitingSickExceeds16DaysException:
                    return WinTid.AvventendeSykLengreEnnArbGiverPeriode;
                case ChangedAbsenceDateFromApprovedDateException changedAbsenceDateFromApprovedDateException:
                    return WinTid.WinTidFM_SykFastFravaer_EndretFraGodkjentDatoException;
                case ChangedAbsenceDateToApprovedDateException changedAbsenceDateToApprovedDateException:
                    return WinTid.WinTidFM_SykFastFravaer_EndretTilGodkjentDatoException;
                case PeriodContainsApprovedDaysException periodContainsApprovedDaysException:
                    return WinTid.WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeException;
                case RegistrationsExistException registrationExistsException:
                    return WinTid.WinTidFM_SykFastFravaer_StemplingerFinnesException;
                // This includes the ValidationException stored by AddSickLeaveFailureResult, which
                // maps to the same resource string used for its message.
                case ValidationException validationException:
                    return WinTid.WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame;
                case MissingEncryptionKeyException missingEncryptionKeyException:
                    return WinTid.WinTid_Generell_EncryptionKeyMissing;
                case TreatmentDayTooManyDaysException treatmentDayTooManyDaysException:
                    return WinTid.WinTid_TreatmentDays_MustBeOnlyOneDay;
                case TreatmentDayNotWholeDayException treatmentDayNotWholeDayException:
                    return WinTid.WinTid_TreatmentDays_HasToBeFullDayAbsence;
                case TreatmentDaysRecurrenceTooManyException treatmentDaysRecurrenceTooManyException:
                    return WinTid.WinTid_TreatmentDays_OnlyOncePerWeek;
                default:
                    return ErrorUtility.GetUserMessage(ex);
            }
        }

        /// <summary>
        /// Copies sickLeave onto each interval, splits the copies by position boundaries and
        /// validates the result. Split failures come back through failedSickLeaves, while an
        /// exception from the position date validation is not caught here and reaches the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AnsattAvvikCargo> ValidateAndSplitPotentialSickLeavesByPositionState(List<DateTimeInterval> intervals, AnsattAvvikCargo sickLeave, SickLeaveSaveHelper helper, long positionId, out List<AbsenceDateIntervalResult> failedSickLeaves)
        {
            // Create a sick leave cargo on each interval
            var sickLeaveCargosDatesSplitByDays = intervals.Select(dateInterval =>
                {
                    // Each interval gets its own copy, so setting FraDato and TilDato changes
                    // neither sickLeave nor the other copies.
                    var copiedSickLeave = sickLeave.DeepCopy();
                    copiedSickLeave.FraDato = dateInterval.Start;
                    copiedSickLeave.TilDato = dateInterval.End;

                    return copiedSickLeave;
                })
                .ToList();
            // First throws InvalidOperationException when no employee in EmployeeMap has
            // positionId; nothing here catches it.
            var employee = helper.EmployeeMap.Values.First(x => x.HasPositionWithId(positionId));

            failedSickLeaves = new List<AbsenceDateIntervalResult>();

            // Split cargos by multiple months / position boundaries
            var sickLeaveCargosToSave = SplitMultipleSickLeavesBasedOnPositionBoundaries(sickLeaveCargosDatesSplitByDays, employee, out failedSickLeaves);
            // Validate dates for multiple positions. Ie account for position combination changes that user failed to specify.
            ValidateSickleaveDatesForPositionsMultiple(employee, sickLeaveCargosToSave);

            return sickLeaveCargosToSave;
        }

        /// <summary>
        /// Validates each piece separately; the first exception ends the loop, and the pieces after
        /// it are not checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateSickleaveDatesForPositionsMultiple([NotNull] EmployeeCargo employee, [NotNull] List<AnsattAvvikCargo> absenceCargos)
        {
            foreach (var sickLeave in absenceCargos)
            {
                ValidateSickleaveDatesForPositions(employee, sickLeave);
            }
        }

        /// <summary>
        /// For each cargo, finds the chained positions overlapping its dates, orders them by start
        /// date and emits one copy per position, with AnsattNr set to that position. The first copy
        /// keeps the cargo's start and the last keeps its end; inner boundaries are clamped to each
        /// position's dates. Example: a cargo from day 1 to day 20 with position A ending on day 10
        /// and position B starting on day 11 gives A from day 1 to 10 and B from day 11 to 20. With
        /// one position the copy differs only in AnsattNr.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<AnsattAvvikCargo> SplitMultipleSickLeavesBasedOnPositionBoundaries([NotNull] List<AnsattAvvikCargo> sickLeaves, [NotNull] EmployeeCargo employee, out List<AbsenceDateIntervalResult> failedSickLeaves)
        {
            var sickLeaveCargosFromMultiplePositions = new List<AnsattAvvikCargo>();
            failedSickLeaves = new List<AbsenceDateIntervalResult>();

            // Dato inn er splittet opp i enkle dager på dette tidspunktet
            // Vi må splitte opp sykefraversCargoene funnet basert på FraDato og TilDato til å representere periodene som er gyldige for hver posisjon.
            foreach (var sickLeave in sickLeaves)
            {
                try
                {
                    var positionsFromSickLeaveCargo = employee.ListChainedPositionsByPositionId(sickLeave.AnsattNr).GetPositionsBetweenDates(sickLeave.FraDato, sickLeave.TilDato);
                    var orderedPositions = positionsFromSickLeaveCargo.OrderBy(x => x.StartDate).ToArray();
                    // When no position covers any of the dates, a failure is recorded and nothing
                    // is emitted for this cargo.
                    if (orderedPositions.Length == 0)
                    {
                        AddSickLeaveFailureResult(failedSickLeaves, sickLeave);
                        continue;
                    }

                    for (int i = 0; i < orderedPositions.Length; i++)
                    {
                        var splitCargo = sickLeave.DeepCopy();
                        splitCargo.AnsattNr = orderedPositions[i].PositionId;
                        bool firstPosition = i == 0;
                        bool lastPosition = i == orderedPositions.Length - 1;

                        // A start is only moved later, never earlier, and is never clamped on the
                        // first position.
                        if (!firstPosition)
                        {
                            if (splitCargo.FraDato < orderedPositions[i].StartDate)
                            {
                                splitCargo.FraDato = orderedPositions[i].StartDate;
                            }
                        }

                        // An end is only moved earlier, and is never clamped on the last position.
                        if (!lastPosition)
                        {
                            if (splitCargo.TilDato > orderedPositions[i].EndDate)
                            {
                                splitCargo.TilDato = orderedPositions[i].EndDate;
                            }
                        }

                        sickLeaveCargosFromMultiplePositions.Add(splitCargo);
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one cargo is recorded with its raw Message, not the
                    // translated text, and the loop carries on with the next cargo.
                    failedSickLeaves.Add(new AbsenceDateIntervalResult()
                    {
                        DateInterval = new DateTimeInterval(sickLeave.FraDato, sickLeave.TilDato),
                        ParentGuid = sickLeave.GroupingGuid,
                        Exception = ex,
                        Message = ex.Message,
                        PositionId = sickLeave.AnsattNr,
                    });
                }
            }
            return sickLeaveCargosFromMultiplePositions;
        }

        /// <summary>
        /// Records a failed interval for a cargo no position covers; the ValidationException is
        /// stored in the result, not thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AddSickLeaveFailureResult(List<AbsenceDateIntervalResult> failedSickLeaves, AnsattAvvikCargo sickLeave)
        {
            string message = WinTid.WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame;
            var ex = new ValidationException("Tried to create a sick leave for date interval a position does not exist in") { ResourceName = "msg" };

            failedSickLeaves.Add(new AbsenceDateIntervalResult
            {
                DateInterval = new DateTimeInterval(sickLeave.FraDato, sickLeave.TilDato),
                ParentGuid = sickLeave.GroupingGuid,
                Exception = ex,
                Message = message,
                PositionId = sickLeave.AnsattNr,
            });
        }

        /// <summary>
        /// Overload that runs validation without a caller transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReturCargoFravaerSjekk ValiderAnsattAvvik(AnsattAvvikCargo nyCargo, AnsattAvvikCargo gmlCargo, bool sletteOperasjon, int firmaNr)
        {
            return this.ValiderAnsattAvvik(nyCargo, gmlCargo, sletteOperasjon, firmaNr, null);
        }

        /// <summary>
        /// Overload that checks sickness without a caller transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsSick(long ansattNr, DateTime dato)
        {
            return this.IsSick(ansattNr, dato, null);
        }
        /// <summary>
        /// Saves through CreateSickLeavesForDatesInList, then turns a recorded interval failure
        /// into a thrown exception, so callers see either a full success or an exception. On
        /// success it returns the refreshed absence list for the position.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AnsattAvvikListe LagreAvvik(AnsattAvvikCargo cargo, ITransactionHelper transaction)
        {
            var commonTransaction = DataHelper.GetTransactionObject(transaction); // Need to create transaction in case ListAvvik fails

            try
            {
                var result = this.CreateSickLeavesForDatesInList(cargo, null, commonTransaction);

                if (result.IntervalsSavingFailedOn.Count > 0)
                {
                    // Only the first failure is raised; any other recorded failures are dropped.
                    throw result.IntervalsSavingFailedOn.First().Exception;
                }

                return this.ListAvvik(cargo.AnsattNr, commonTransaction);
            }
            catch (Exception)
            {
                // Only a transaction obtained here is aborted; a caller's transaction is left for
                // the caller to roll back.
                if (transaction == null)
                {
                    commonTransaction.Abort();
                }

                throw;
            }
            finally
            {
                // Runs on both success and failure, and only for a transaction obtained here.
                if (transaction == null)
                {
                    commonTransaction.FinalizeTransaction();
                }
            }
        }
        /// <summary>
        /// Public overload without a caller transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DeleteSickLeave(AnsattAvvikCargo cargo, SickLeaveSaveHelper helper)
        {
            this.DeleteSickLeave(cargo, helper, null);
        }

        /// <summary>
        /// Deletes the record, marks its start day uncalculated and, when follow-up is enabled and
        /// the code is one of SickLeaveIncidentAbsenceCodes, removes the follow-up incident. Unlike
        /// saving, any error is logged and rethrown, not collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void DeleteSickLeave(AnsattAvvikCargo cargo, SickLeaveSaveHelper helper, ITransactionHelper transaction)
        {
            var commonTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                this._avvikSqlDb.DeleteSickLeave(cargo, commonTransaction);

                // Vil fjerne uberegnede dager etterpå og forsikre at alt er dobbeltsjekket med tanke på samtidighet
                if (Fravaer.FravaersPlanService.DayCalculationShouldBeRemovedFor(cargo.FraDato))
                {
                    var singleAnsattDato = helper.AnsattDatoMap.FirstOrDefault(x => x.AnsattNr == cargo.AnsattNr && x.Dato == cargo.FraDato) ?? new AnsattDatoCargo();
                    this._registreringService.SettDagTilUberegnet(cargo.AnsattNr, cargo.FraDato, commonTransaction, false, singleAnsattDato);
                }

                // Delete follow up
                if (helper.SickLeaveFollowUpEnabled && helper.SickLeaveIncidentAbsenceCodes.Contains(cargo.AvvikNr))
                {
                    // First throws when no employee owns the position; the catch below logs it,
                    // aborts any transaction obtained here and rethrows.
                    var employee = helper.EmployeeMap.Values.First(x => x.HasPositionWithId(cargo.AnsattNr));
                    var positionChain = employee.ListChainedPositionsByPositionId(cargo.AnsattNr).Select(x => x.PositionId).ToList();

                    this._sickLeaveService.DeleteIncident(employee.EmployeeId, positionChain, cargo.FraDato, commonTransaction);
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting positions sick leave on date", e);

                if (transaction == null)
                {
                    commonTransaction.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    commonTransaction.FinalizeTransaction();
                }
            }
        }
        /// <summary>
        /// Returns true when any absence row for the position on that date has a code from the
        /// SickByDoctor table, and false when there are no rows or none match.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool IsSick(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            var commonTransaction = DataHelper.GetTransactionObject(transaction);
            bool erSyk = false;

            try
            {
                var avvik = _avvikSqlDb.HentSykefravaerPaaDato(ansattNr, dato, commonTransaction);
                // The list of sick codes is fetched again on every call, inside the same
                // transaction.
                var sickLeaveCodes = _fravaersSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SickByDoctor, commonTransaction);

                // Sjekk avvik
                if (avvik.Exists(c => sickLeaveCodes.Contains(c.AvvikNr)))
                {
                    erSyk = true;
                }
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    commonTransaction.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    commonTransaction.FinalizeTransaction();
                }
            }

            return erSyk;
        }
    }
}
