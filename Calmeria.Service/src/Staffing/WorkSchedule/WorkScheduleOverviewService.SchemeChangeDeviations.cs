using log4net;
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
    {
        // Private Methdos

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<OverviewSchemeChange> SaveSchemeChangesForPosition(long positionId, PositionOverviewDayChangeMap positionInfo, Dictionary<int, ShiftTypeCargo> shiftTypesMap, DateTime minDate, DateTime maxDate, ComingFromTypeEnum changesOriginateFrom, ITransactionHelper t)
        {
            // Deletions run first and return nothing. A position with only deleted days therefore
            // yields an empty change list below.
            HandleDeletedDaysAndResetShifts(positionId, positionInfo, shiftTypesMap, t);

            // Stop here if there are no added or updated days.
            if (!positionInfo.AddedDays.Any() && !positionInfo.UpdatedDays.Any())
                return new List<OverviewSchemeChange>();

            // Get deviationcalendars to save and the ones prior in history that need to be updated
            var (deviationsToSave, historicDeviationsToSave) = GetDeviationAndHistoricalEntriesToSave(positionId, positionInfo, shiftTypesMap, minDate, maxDate, changesOriginateFrom, t);

            // First save history if there are changes to historic calendars
            if (historicDeviationsToSave.Any())
            {
                // Every already-stored deviation in the fetched interval is archived before the
                // new entries overwrite them, so history keeps the state prior to this save.
                _ansattSvc.SaveHistoricDeviationCargos(historicDeviationsToSave, t);
            }

            // Save position deviation calendars.
            _employeeAccessService.AddOrUpdatePositionDeviationCalendarsInBatches(deviationsToSave, t);

            // The returned pairs give date, mustering scheme and production scheme per saved
            // entry. AdjustSavedRowsOverviewDataFromSchemeChanges matches them to row days by date.
            return deviationsToSave.Select(x => new OverviewSchemeChange(x.Dato, x.MSkjemaNr, x.PSkjemaNr)).ToList();
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void HandleDeletedDaysAndResetShifts(long positionId, //This method will handle days that were deleted from the overview and replace them with either the history where possible or delete them if not. It will also handle days that had their content removed (shift/scheme removed) as this acts the same as a delete, it just does not remove the line from the table
            PositionOverviewDayChangeMap positionInfo,
            Dictionary<int, ShiftTypeCargo> shiftTypesMap,
            ITransactionHelper t)
        {
            // A shift type without a scheme means the day's content was cleared. ShiftTypeId is
            // assumed present and mapped for every shift-type change; otherwise the dictionary
            // lookup throws.
            var emptiedContentDays = positionInfo.UpdatedDays.Where(x => x.ChangeType == DayChangeType.ShiftType && shiftTypesMap[x.ShiftTypeId!.Value].Scheme == null);
            // Deleted days and days emptied of their scheme take the same path: the stored
            // deviation is restored from history, or removed when no history exists. The row in
            // the overview itself stays for an emptied day.
            positionInfo.DeletedDays.Concat(emptiedContentDays).ToList().ForEach(x => _ansattSvc.ReplaceEmployeeDeviationCalendarFromHistoricOrDeleteIfNotFound(positionId, x.Date, t));
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private (List<AnsattAvvikKalenderCargo> deviationsToSave, List<AnsattAvvikKalenderCargo> historicDeviationsToSave) GetDeviationAndHistoricalEntriesToSave(long positionId,
            PositionOverviewDayChangeMap positionInfo,
            Dictionary<int, ShiftTypeCargo> shiftTypesMap,
            DateTime minDate,
            DateTime maxDate,
            ComingFromTypeEnum changesOriginateFrom,
            ITransactionHelper t)
        {
            // Fetch deviations for defined interval to get ready for modifications
            var deviationMap = _employeeAccessService.GetDeviationCalendarsInIntervalForPositionsInList(new List<long> { positionId }, minDate, maxDate, t)
                .ToDictionary(x => x.Dato, x => x);

            // Get deviations to save from map
            var deviationsToSave = GetDeviationsToSaveFromPositionInfoMap(positionId, positionInfo, shiftTypesMap, changesOriginateFrom, deviationMap, t);
            // When nothing is left to save, no history is written either, even though stored
            // deviations exist in the interval.
            if (deviationsToSave.Count == 0)
                return new(new List<AnsattAvvikKalenderCargo>(), new List<AnsattAvvikKalenderCargo>());

            // A single save stamps all entries with local server time, one call to DateTime.Now
            // per entry.
            deviationsToSave.ForEach(x => x.TidspunktAndret = DateTime.Now);

            // Set hist data, should be available in same data that we want to edit
            var historicDeviationsToSave = deviationMap.Values.Where(x => x.IsNew == false).ToList();

            // Return both non hist and hist to be saved
            return new(deviationsToSave, historicDeviationsToSave);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AnsattAvvikKalenderCargo> GetDeviationsToSaveFromPositionInfoMap(
            long positionId,
            PositionOverviewDayChangeMap positionInfo,
            Dictionary<int, ShiftTypeCargo> shiftTypesMap,
            ComingFromTypeEnum changesOriginateFrom,
            Dictionary<DateTime, AnsattAvvikKalenderCargo> existingDeviationMap,
            ITransactionHelper t)
        {
            List<AnsattAvvikKalenderCargo> deviationsToSave = new List<AnsattAvvikKalenderCargo>();
            // Updated days come before added days. Both may hold the same date, and each then
            // becomes its own entry.
            var nonDeleted = positionInfo.UpdatedDays.Concat(positionInfo.AddedDays).ToList();
            if (nonDeleted.Count == 0)
                return deviationsToSave;

            bool productionSchedulesEnabled = _securityService.HentLisens(t).Produksjon;
            // The system setting is only read when the licence includes production. Without the
            // licence, or when the setting is missing, customising is off.
            bool canChangeFromProdDefinition = productionSchedulesEnabled ? _baseDataService.GetWtSystemValue(wtSystemNokkelEnum.ProduksjonError03, t)?.Enabled ?? false : false;

            foreach (var dayChange in nonDeleted)
            {
                if (!TryGetDayChangeMusteringAndProductionScheme(dayChange, shiftTypesMap, existingDeviationMap, productionSchedulesEnabled, canChangeFromProdDefinition,
                    out int mScheme,
                    out int pScheme,
                    out bool hasExisting))
                    continue;

                var avvik = new AnsattAvvikKalenderCargo()
                {
                    AnsattNr = positionId,
                    ComingFrom = changesOriginateFrom,
                    MSkjemaNr = mScheme,
                    PSkjemaNr = pScheme,
                    Dato = dayChange.Date,
                    IsNew = !hasExisting // Not new if existing and new if non-existing. 
                };

                deviationsToSave.Add(avvik);
            }

            return deviationsToSave;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool TryGetDayChangeMusteringAndProductionScheme(OverviewDayChange dayChange, Dictionary<int, ShiftTypeCargo> shiftTypesMap, Dictionary<DateTime, AnsattAvvikKalenderCargo> existingDeviationMap,
            bool hasProductionLicense, bool canChangeFromProductionDefinition, out int mScheme, out int pScheme, out bool hasExisting)
        {
            // hasExisting decides both the IsNew flag and whether an all-empty change may be
            // skipped.
            hasExisting = existingDeviationMap.TryGetValue(dayChange.Date, out var existingDeviationOnDate);


            if (dayChange.ChangeType == DayChangeType.ShiftType)
            {
                if (!dayChange.ShiftTypeId.HasValue)
                {
                    throw new InvalidOperationException("Changing a shift type should always provide a shift type id");
                }

                // Musteirng scheme
                mScheme = GetMusteringSchemeForChange(dayChange, shiftTypesMap, existingDeviationOnDate);

                // Prod scheme
                pScheme = GetProductionSchemeForChange(mScheme, existingDeviationOnDate, hasProductionLicense, canChangeFromProductionDefinition);


                // Do nothing if nothing to save (which would usually just happen when deleting with no existing deviation case or making a change back to what it originally was), scenario
                if (mScheme == int.MinValue && pScheme == int.MinValue && !hasExisting)
                {
                    // Skipping only when both schemes are int.MinValue and no deviation exists
                    // means an existing deviation is still rewritten even when both resolved
                    // values are int.MinValue.
                    return false;
                }
            }
            else if (dayChange.ChangeType == DayChangeType.Scheme)
            {
                if (!dayChange.MusteringScheme.HasValue)
                {
                    throw new InvalidOperationException("Changing a shift type should always provide a shift type id");
                }

                mScheme = dayChange.MusteringScheme.Value;
                // A deviation change carries no production scheme by default. One is taken from
                // the client only when the licence includes production and a value was actually
                // sent, so a null from a freshly created shift leaves int.MinValue.
                pScheme = int.MinValue;

                if (hasProductionLicense)
                {
                    // Only allow sending it some value if the production scheme is not null. We do this in order to allow sending null OverviewSchemeChanges from the frontend when a new shift is created
                    if (dayChange.ProductionScheme.HasValue)
                    {
                        pScheme = dayChange.ProductionScheme.Value;
                    }
                }
            }
            else
            {
                throw new NotSupportedException();
            }

            return true;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int GetMusteringSchemeForChange(OverviewDayChange dayChange, Dictionary<int, ShiftTypeCargo> shiftTypesMap, AnsattAvvikKalenderCargo? existingDeviationOnDate)
        {
            // A manual override wins over both the shift type's scheme and any stored deviation.
            if (dayChange.ManualSchemeOverride.HasValue)
            {
                return dayChange.ManualSchemeOverride.Value;
            }

            // if shift has scheme, we use that, if it does not, we use the one defined from position level, and if that does not exist either we use whatever is currently existing
            if (shiftTypesMap[dayChange.ShiftTypeId!.Value].Scheme != null)
            {
                return shiftTypesMap[dayChange.ShiftTypeId.Value].Scheme.SchemeId;
            }

            if (existingDeviationOnDate != null)
            {
                return existingDeviationOnDate.MSkjemaNr;
            }

            // int.MinValue marks "no scheme": no override, no shift-type scheme and no existing
            // deviation on that date.
            return int.MinValue;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int GetProductionSchemeForChange(int? newProdScheme, AnsattAvvikKalenderCargo? existingDeviationOnDate, bool hasProductionLicense, bool canChangeFromProductionDefinition)
        {
            if (!hasProductionLicense)
            {
                return int.MinValue; // No production license or config, dont return any prod scheme value
            }

            if (!canChangeFromProductionDefinition)
            {
                // Without permission to customise production definitions, the day keeps the
                // production scheme already stored for that date, or int.MinValue when no
                // deviation exists, so editing a shift never mints a new production definition.
                return existingDeviationOnDate?.PSkjemaNr ?? int.MinValue; // Not allowed to make customized prod schemes (no value set at all to avoid creating a lot of new production definitions)
            }

            // Here the mustering scheme just resolved doubles as the production scheme. It may
            // itself be int.MinValue when nothing could be resolved.
            return newProdScheme!.Value;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ValidateRowsToSaveSchemesFor(List<WorkScheduleRow> rowsToSave)
        {
            // Every day of every row must carry a scheme id, or the whole save is refused before
            // anything is written.
            foreach (var day in rowsToSave.SelectMany(x => x.Days))
            {
                if (!day.OverviewData.SchemeId.HasValue)
                {
                    throw new InvalidOperationException("Cant change a scheme when no scheme id has been provided");
                }
            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AdjustSavedRowsOverviewDataFromSchemeChanges(List<WorkScheduleRow> savedRows, Dictionary<long, List<OverviewSchemeChange>> schemeChanges)
        {
            savedRows.ForEach(row =>
            {
                // Unassigned rows have no position id, so they cannot be matched to scheme
                // changes.
                if (row.IsUnassigned)
                    return;

                row.Days.ForEach(day =>
                {
                    if (schemeChanges.TryGetValue(row.PositionId!.Value, out var changes))
                    {
                        var change = changes.Find(x => x.Date == day.OverviewData.Date); // We might not have found the scheme change - for example if the date is being deleted. 

                        // When no change exists for the date, for example a deleted day, both ids
                        // become null.
                        day.OverviewData.SchemeId = change?.SchemeId;
                        day.OverviewData.ProductionSchemeId = change?.ProductionSchemeId;
                    }
                });
            });
        }
    }
}
