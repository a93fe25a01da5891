using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Validation;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Plugins;
using Calmeria.Cargo.Prosjekt;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration;
using Calmeria.Service.Kalender;
using Calmeria.Service.Plugins;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Calmeria.Service
{
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// Merges the avvik sharing a group guid into one read only avvik, spanning to the TilDato of the last avvik in the group.
        /// Avvik without a group guid, or alone in their group, are returned as copies.
        /// </summary>
        /// <param name="originalList">The entire list of avvik retreived for this employee</param>
        /// <returns>List of AnsattAvvikCargo objects, where every group is merged into one read only avvik</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<AnsattAvvikCargo> GroupAbsences(AnsattAvvikListe originalList)
        {
            IEnumerable<IGrouping<Guid, KeyValuePair<int, AnsattAvvikCargo>>> avvikGrouping = originalList.GroupBy(e => e.Value.GroupingGuid);
            List<AnsattAvvikCargo> returnList = new List<AnsattAvvikCargo>();

            foreach (var group in avvikGrouping)
            {
                var absences = group.OrderBy(date => date.Value.FraDato).ToList();
                // A Guid.Empty key means the entries were never grouped, so they are returned one
                // by one even when there are many. A group of one is also returned as is.
                if (group.Key != Guid.Empty && absences.Count > 1) // Only edit the TilDato if there are more than one avvik
                {
                    // The copy takes its fields from the entry with the earliest FraDato, taken
                    // from the ordered list.
                    AnsattAvvikCargo copiedAnsattAvvik = absences.First().Value.Copy();
                    // The end date comes from the last entry in the ordered list. For example,
                    // entries 1–3 and 4–6 merge into 1–6.
                    copiedAnsattAvvik.TilDato = absences.Last().Value.TilDato; // Take the TilDato from the last object
                    // The merged entry spans several stored rows, so it is marked read only and
                    // cannot be saved back as one absence.
                    copiedAnsattAvvik.IsReadOnly = true;

                    returnList.Add(copiedAnsattAvvik); // Add the changed avvik to the list which is to be returned
                }
                else // If there is nothing special about this guid, just add them to be returned
                {
                    // These are copies, so changing the returned list never touches the cargos in
                    // originalList.
                    foreach (var keyValuePair in absences)
                    {
                        AnsattAvvikCargo copiedAnsattAvik = keyValuePair.Value.Copy();
                        returnList.Add(copiedAnsattAvik);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Saves the avvik cargo object
        /// </summary>
        /// <param name="cargo">The cargo to save</param>
        /// <returns>List of AnsattAvvikCargo</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AnsattAvvikListe LagreAvvik(AnsattAvvikCargo cargo)
        {
            return this.LagreAvvik(cargo, null);
        }
        
        /// <summary>
        /// Deletes the sick leaves found in the list by calling <see cref="DeleteSickLeavesInList"/>.
        /// If one or more sick leaves fails to save, the first exception from the <see cref="AbsenceSaveResult.IntervalsSavingFailedOn"/> is rethrown.
        /// </summary>
        /// <param name="cargo">A cargo containing the data of the sick leaves to be deleted, selected by the user.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SlettAvvik(AnsattAvvikCargo cargo)
        {
            // The transaction is null, so the delete runs in a transaction of its own and commits
            // even when some entries fail. Only the first failure is then thrown.
            AbsenceSaveResult result = this.DeleteSickLeavesInList(new List<AnsattAvvikCargo> { cargo }, null);

            if (result.IntervalsSavingFailedOn.Count > 0)
            {
                throw result.IntervalsSavingFailedOn.First().Exception;
            }
        }

        /// <summary>
        /// Initializes the <see cref="SickLeaveSaveHelper"/>, which is used to carry several data over during an entire save operation.
        /// </summary>
        /// <param name="sickLeaves">The sick leaves which is to e saved</param>
        /// <returns>A completely instantiated <see cref="SickLeaveSaveHelper"/></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private SickLeaveSaveHelper GetInitializedSickLeaveHelper(List<AnsattAvvikCargo> sickLeaves, ITransactionHelper t)
        {
            EmployeeService service = new EmployeeService();

            // This throws on an empty list, because Min and Max on an empty sequence throw.
            // Callers must pass at least one sick leave.
            DateTime minFromDate = sickLeaves.Select(x => x.FraDato).Min();
            DateTime maxToDate = sickLeaves.Select(x => x.TilDato).Max();

            // An open-ended sick leave has TilDato equal to DateTime.MinValue. When every TilDato
            // is open, the lookup range becomes the single day minFromDate.
            if (maxToDate == DateTime.MinValue)
            {
                maxToDate = minFromDate;
            }

            var allUniquePositionIds = sickLeaves.Select(x => x.AnsattNr).Distinct().ToList();

            var allEmployees = service.GetEmployeeCargosWithPositionsFromListOfPositionIds(allUniquePositionIds, null, t);

            // The positions are read from the first employee only, and the registrations below use
            // the first position id only. A list is therefore expected to hold one employee's sick
            // leaves.
            var allPositionIds = allEmployees.Values.First().AllPositions.Select(pos => pos.PositionId).ToList();

            long firstPositionId = allUniquePositionIds.First();
            List<AnsattAvvikCargo> allavviksQuery = _avvikSqlDb.ListAvvikByPositionIdList(allPositionIds, t);
            // SickLeaveMap keeps the stored absences of the requested positions only.
            // SickLeaveMapForAllPositions holds those of all the employee's positions.
            var sickleaveMap =
                allavviksQuery.Where(e => allUniquePositionIds.Contains(e.AnsattNr)).ToList();
                

            var ansattDato = _registreringService.ListAnsattDato(allUniquePositionIds, minFromDate, maxToDate, t).Values.ToList();

            SickLeaveSaveHelper saveHelper = new SickLeaveSaveHelper()
            {
                WtSystemCargoList = _grunndataService.ListAllWtSystemCargos(t),
                AnsattDatoMap = ansattDato,
                EmployeeMap = allEmployees,
                SickLeaveMapForAllPositions = allavviksQuery,
                SickLeaveMap = sickleaveMap,
                AbsenceCheckCargo = _fravaersSjekkService.HentFravaersSjekk(FravaerKonstanter.CONST_STANDARD_EGENMELDING, t),
                RegistrationsList = _registreringService.ListRegistrationsForPositionBetweenDates(firstPositionId, minFromDate, maxToDate, t)
            };

            // This runs after the initializer because it reads saveHelper.LandCargo from the
            // finished helper.
            saveHelper.SickLeaveFollowUpEnabled = IsSickLeaveFollowUpEnabled(t, saveHelper.LandCargo);
            saveHelper.SickLeaveIncidentAbsenceCodes = _sickLeaveService.ListAbsenceCodesForSickLeaveIncidents(t);

            return saveHelper;
        }

        /// <summary>
        /// Will delete the sick leaves in the list sent in as a parameter, catching and adding <see cref="AbsenceDateIntervalResult"/> objects to eigther success list or failed list
        /// </summary>
        /// <param name="sickLeaves"></param>
        /// <returns>A filled <see cref="AbsenceSaveResult"/> object of the transaction, which also has a list of exceptions occured if any</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AbsenceSaveResult DeleteSickLeavesInList(List<AnsattAvvikCargo> sickLeaves)
        {
            return DeleteSickLeavesInList(sickLeaves, null);
        }
       
        /// <summary>
        /// Will delete the sick leaves in the list sent in as a parameter, catching and adding <see cref="AbsenceDateIntervalResult"/> objects to eigther success list or failed list
        /// </summary>
        /// <param name="sickLeaves"></param>
        /// <returns>A filled <see cref="AbsenceSaveResult"/> object of the transaction, which also has a list of exceptions occured if any</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AbsenceSaveResult DeleteSickLeavesInList(List<AnsattAvvikCargo> sickLeaves, ITransactionHelper transaction)
        {
            // When no transaction is passed in, this method owns the transaction: it aborts it on
            // failure and finalizes it in finally. A transaction passed in by the caller is left
            // untouched.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The entries are checked before the helper is built, because building it fails on
                // an empty list.
                if (sickLeaves.IsNullOrEmpty())
                {
                    throw new InvalidParameterException("No sick leaves to delete") { ResourceName = "MinTidBM_Generell_VelgMinstEtProsjekt" };
                }

                AbsenceSaveResult result = new AbsenceSaveResult()
                {
                    IntervalGuidKvp = new List<AbsenceDateIntervalResult>(),
                    IntervalsSavingFailedOn = new List<AbsenceDateIntervalResult>()
                };
                SickLeaveSaveHelper saveHelper = GetInitializedSickLeaveHelper(sickLeaves, t);
               
                foreach (AnsattAvvikCargo sickLeave in sickLeaves)
                {
                    // Each entry is handled on its own. A failure is recorded in
                    // IntervalsSavingFailedOn and the loop goes on, so one bad date does not stop
                    // the others.
                    try
                    {
                        ValidateSickLeaveEntry(sickLeave, TypeOfChange.DeleteExisting, saveHelper, sickLeaves, t);
                        DeleteSickLeave(sickLeave, saveHelper, t);

                        if (PluginManager.PluginsEnabled())
                        {
                            // The original is the stored absence that covers the deleted interval.
                            // A stored TilDato that is empty counts as open ended and covers any
                            // end date.
                            AnsattAvvikCargo original = saveHelper.SickLeaveMap.FirstOrDefault(x => x.AnsattNr == sickLeave.AnsattNr
                                                                                                && x.FraDato <= sickLeave.FraDato && (x.TilDato >= sickLeave.TilDato || x.TilDato.IsWintidEmpty()));
                            if (original != null)
                            {
                                try
                                {
                                    PluginManager.ResolvePlugin<IAvvikServicePlugin>()
                                        .PostDeleteAvvik(original);
                                }
                                catch (Exception e)
                                {
                                    Log.TraceCatch("Error calling IAvvikservicePlugin.PostDeleteAvvik()", e);
                                    // This is rethrown so that the catch below records the entry
                                    // as failed, even though the delete itself has already run.
                                    throw;
                                }
                            }
                        }

                        result.IntervalGuidKvp.Add((new AbsenceDateIntervalResult()
                        {
                            DateInterval = new DateTimeInterval(sickLeave.FraDato, sickLeave.TilDato),
                            ParentGuid = sickLeave.GroupingGuid,
                            PositionId = sickLeave.AnsattNr
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Known exception types get a fixed resource message. Any other type falls
                        // back to the user message taken from the exception.
                        string customErrorMessageWhenThrowingMore = (ex is AccessDeniedException ? Resources.WinTid.WinTidFM_Generell_TilgangNektet
                            : ex is InvalidSessionException ? Resources.WinTid.WinTidFM_Generell_UgyldigSession
                            : ex is CouldNotDeleteDataException ? Resources.WinTid.WinTidFM_MinTid_Fravaer_KlarteIkkeSlettePlanlagtFravaer
                            : ex is ValidationException ? Resources.WinTid.WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeException
                            : null) ?? ErrorUtility.GetUserMessage(ex);

                        result.IntervalsSavingFailedOn.Add(new AbsenceDateIntervalResult()
                        {
                            DateInterval = new DateTimeInterval(sickLeave.FraDato, sickLeave.TilDato),
                            Exception = ex,
                            ParentGuid = sickLeave.GroupingGuid,
                            Message = customErrorMessageWhenThrowingMore,
                            PositionId = sickLeave.AnsattNr
                        });
                    }
                }
                // The data change is flagged only when at least one delete succeeded.
                if (result.IntervalGuidKvp.Count > 0)
                    DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.Absence, t);

                // The audit log is written for the whole list. The success intervals in result
                // decide which entries are logged.
                SaveAuditLogEntriesForAbsencesOnAddOrDelete(sickLeaves, result, TypeOfChange.DeleteExisting, t);

                return result;
            }
            catch (Exception ex)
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
        /// Creates sick leaves for the dates in the list. See <see cref="CreateSickLeavesForDatesInList(AnsattAvvikCargo, List{DateTime}, ITransactionHelper)"/>
        /// </summary>
        /// <param name="sickLeave">The sick leaves model</param>
        /// <param name="selectedDates">The dates where to create sick leaves</param>
        /// <returns>Tje result of the transaction</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AbsenceSaveResult CreateSickLeavesForDatesInList(AnsattAvvikCargo sickLeave, List<DateTime> selectedDates)
        {
            return CreateSickLeavesForDatesInList(sickLeave, selectedDates, null);
        }

        /// <summary>
        /// Creates sick leaves for the dates in the list supplied, they will create as many sick leaves that is legal in that given period and with that given AnsattAvvikCargo model.
        /// </summary>
        /// <param name="sickLeave">The sick leaves model</param>
        /// <param name="selectedDates">The dates where to create sick leaves</param>
        /// <returns>Tje result of the transaction</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AbsenceSaveResult CreateSickLeavesForDatesInList(AnsattAvvikCargo sickLeave, List<DateTime> selectedDates, ITransactionHelper transaction)
        {
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                //When the date type is per date and there is only one date, it is converted to a period.
                if (sickLeave.DateType == AbsenceDateType.Recurrence && selectedDates.Count == 1)
                {
                    DateTime date = selectedDates.First();
                    sickLeave.DateType = AbsenceDateType.Interval;
                    sickLeave.FraDato = date;
                    sickLeave.TilDato = date;
                }

                bool isSplittableOnAbsencetypeToDateRange = false;
                List<DateTimeInterval> potentialSickLeavesStandard = new List<DateTimeInterval>();
                switch (sickLeave.DateType)
                {
                    case AbsenceDateType.Recurrence:
                        potentialSickLeavesStandard = selectedDates.Select(x => new DateTimeInterval(x, x)).ToList();
                        // Only per-date entries are split into one-day sick leaves that later
                        // share a grouping guid. This lets GroupAbsences show them as one
                        // entry.
                        isSplittableOnAbsencetypeToDateRange = true;
                        break;
                    case AbsenceDateType.Interval:
                        potentialSickLeavesStandard = new List<DateTimeInterval>()
                        {new DateTimeInterval(sickLeave.FraDato, sickLeave.TilDato)};
                        break;
                    case AbsenceDateType.IndividualDays:
                        
                        // For individual days, each date becomes its own one-day interval with no
                        // shared grouping guid.
                        sickLeave.DateType = AbsenceDateType.Interval;
                        potentialSickLeavesStandard = selectedDates.Select(x => new DateTimeInterval(x, x)).ToList();
                        break;
                }

                EmployeeService service = new EmployeeService();
                // This helper holds only the employee map, which is all the position-state check
                // needs before the full helper can be built.
                SickLeaveSaveHelper saveHelper = new SickLeaveSaveHelper()
                {
                    EmployeeMap= service.GetEmployeeCargosWithPositionsFromListOfPositionIds(new List<long>(){sickLeave.AnsattNr}, null, t),
                };

                List<AnsattAvvikCargo> validSickLeaves = ValidateAndSplitPotentialSickLeavesByPositionState(potentialSickLeavesStandard, sickLeave, saveHelper, sickLeave.AnsattNr, out List<AbsenceDateIntervalResult> invalidIntervals);
                // The full helper is built only when something valid remains, because building it
                // needs a non-empty list. When nothing is valid, the partial helper is passed on.
                if (validSickLeaves.Count > 0)
                    saveHelper = GetInitializedSickLeaveHelper(validSickLeaves, t);

                if (isSplittableOnAbsencetypeToDateRange)
                {
                    Guid groupGuid = Guid.NewGuid();
                    validSickLeaves.ForEach(x => x.GroupingGuid = groupGuid);
                    // Failed intervals get the same group guid, so the caller can match them to
                    // the group that was created.
                    invalidIntervals.ForEach(x => x.ParentGuid = groupGuid);
                }

                AbsenceSaveResult saveResult = CreateSickLeavesForModelsInList(validSickLeaves, saveHelper, t);
                // Intervals rejected by the position-state check are added to the failures from
                // saving.
                saveResult.IntervalsSavingFailedOn.AddRange(invalidIntervals);

                saveResult.InfoMessage = GetInfoMessageForAbsenceSaveResult(saveResult.IntervalGuidKvp);
                SaveAuditLogEntriesForAbsencesOnAddOrDelete(validSickLeaves, saveResult, TypeOfChange.AddNew, t);

                // As with deletes, the data change is flagged only when at least one sick leave
                // was created.
                if (saveResult.IntervalGuidKvp.Count > 0)
                    DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.Absence, t);

                return saveResult;
            }
            catch (Exception ex)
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
        private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditLogDataMapForAbsence(AnsattAvvikCargo absence, TypeOfChange typeOfChange, AnsattAvvikCargo updatedAbsence = null)
        {
            switch (typeOfChange)
            {
                case TypeOfChange.DeleteExisting:
                    return absence.GetChangesForDeleted();
                case TypeOfChange.AddNew:
                    return absence.GetChangesForNew();
                case TypeOfChange.UpdateExisting:
                    // For an update, updatedAbsence is required; it is compared against the audit
                    // data of the original.
                    return updatedAbsence.AuditLogDataChanges(absence.GetAuditData(), null);
                default:
                    throw new NotImplementedException();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private AuditEventType GetAuditEventTypeFromTypeOfAbsenceChange(TypeOfChange typeOfChange)
        {
            switch (typeOfChange)
            {
                case TypeOfChange.DeleteExisting:
                    return AuditEventType.SickLeaveDeleted;
                case TypeOfChange.AddNew:
                    return AuditEventType.SickLeaveCreated;
                case TypeOfChange.UpdateExisting:
                    return AuditEventType.SickLeaveChanged;
                default:
                    throw new NotImplementedException();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<PositionSickLeaveUpdateModel> ListFilteredAbsencesForAuditing(List<PositionSickLeaveUpdateModel> absences, AbsenceSaveResult saveResult, TypeOfChange typeOfChange)
        {
            // An absence is audited only if a successful interval matches its position and its
            // exact FraDato and TilDato. For updates the updated values are compared, and
            // otherwise the original values.
            return absences.Where(x => saveResult.IntervalGuidKvp.Any(y =>
                                                                {
                                                                    var absence = typeOfChange == TypeOfChange.UpdateExisting ? x.Updated : x.Original;

                                                                    return y.PositionId == absence.AnsattNr
                                                                           && y.DateInterval.Start == absence.FraDato
                                                                           && y.DateInterval.End == absence.TilDato;
                                                                })).ToList();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SaveAuditLogEntriesForAbsencesOnAddOrDelete(List<AnsattAvvikCargo> absences, AbsenceSaveResult saveResult, TypeOfChange typeOfChange, ITransactionHelper t)
        {
            // Creates and deletes have no updated state, so each absence is wrapped as the
            // original with Updated set to null.
            var updateModels = absences.Select(x => new PositionSickLeaveUpdateModel { Original = x, Updated = null }).ToList();
            this.SaveAuditLogEntriesForAbsences(updateModels, saveResult, typeOfChange, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SaveAuditLogEntriesForAbsences(List<PositionSickLeaveUpdateModel> absences, AbsenceSaveResult saveResult, TypeOfChange typeOfChange, ITransactionHelper t)
        {
            var filteredAbsences = this.ListFilteredAbsencesForAuditing(absences, saveResult, typeOfChange);

            // Nothing is written when no absence matched a successful interval.
            if (filteredAbsences.IsNullOrEmpty())
                return;

            var auditLogs = CreateAuditLogsFromFilteredAbsences(filteredAbsences, typeOfChange);

            AuditLogService service = new AuditLogService();
            service.SaveNewLogEntriesInList(auditLogs, t);
        }
    }
}
