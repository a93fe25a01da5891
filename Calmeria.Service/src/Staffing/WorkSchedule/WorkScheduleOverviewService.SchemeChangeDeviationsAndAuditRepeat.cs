/*
 * Turns overview day changes into employee calendar deviation records, deletes days and resets
 * shifts for removed days, and copies scheme changes onto saved rows. It also writes scheduling
 * audit entries and resolves shift type names and employee ids through caller-owned caches.
 * Deviation building flows from GetDeviationAndHistoricalEntriesToSave into
 * GetDeviationsToSaveFromPositionInfoMap. That method calls
 * TryGetDayChangeMusteringAndProductionScheme for each day, which resolves both schemes through
 * the two scheme helpers. The license and audit repositories are created lazily on first use and
 * then reused by later calls.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Licensing;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Service.Staffing.WorkSchedule;
using wtLicenseManager;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    using Service;
   public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
   {
      private void HandleDeletedDaysAndResetShifts(long positionId, PositionOverviewDayChangeMap positionInfo, Dictionary<int, ShiftTypeCargo> shiftTypesMap, ITransactionHelper t)
      {
         // Nothing is deleted or reset when the change map lists no deleted days.
         if (positionInfo.DeletedDays == null || !positionInfo.DeletedDays.Any())
            return;

         var helpObj = new DeleteCalendarDayObject
         {
            PositionId = positionId,
            ShowProductionTimeOnScheduleSetting = positionInfo.ShowProductionTimeOnScheduleSetting,
            ShowMusteringTimeWhenTakingProductionOnSetting = positionInfo.ShowMusteringTimeWhenTakingProductionOnSetting
         };
         // This must run before DeleteCdays is read below, because the delete parameters are
         // derived from what it puts on the help object.
         this.GetDeleteDayCargo(positionInfo, shiftTypesMap, helpObj);

         // A separate list service instance computes the delete parameters, and its DeleteParams
         // result is then copied onto the help object.
         var fromService = new WorkScheduleOverviewListService();
         fromService.GetDeleteParamsFromHelpObject(positionInfo, helpObj.DeleteCdays, t);
         helpObj.DeleteParams = fromService.DeleteParams;

         // Runs the delete and reset using the populated help object inside the caller's
         // transaction.
         _workScheduleService.DoShiftMagic(helpObj, t);
      }

      private (List<AnsattAvvikKalenderCargo> ToSave, List<AnsattAvvikKalenderCargo> ToSaveAsHistory) GetDeviationAndHistoricalEntriesToSave(
         long positionId, PositionOverviewDayChangeMap positionInfo, Dictionary<int, ShiftTypeCargo> shiftTypesMap, DateTime minDate, DateTime maxDate, ComingFromTypeEnum changesOriginateFrom, ITransactionHelper t)
      {
         // An empty existing-deviation map means no day counts as having an existing deviation.
         // Overlapping deletes are therefore always skipped, Changed is always false and every
         // record gets a fresh RegProduction.
         var toSave = GetDeviationsToSaveFromPositionInfoMap(positionId, positionInfo, shiftTypesMap, changesOriginateFrom, new Dictionary<DateTime, AnsattAvvikKalenderCargo>(), t);

         // With nothing to save, no history lookup is made and an empty history list is returned.
         if (!toSave.Any())
            return (toSave, new List<AnsattAvvikKalenderCargo>());

         // The query range is widened to cover both the requested window and every date being
         // saved. For example, a window from the 3rd to the 4th with saves on the 1st and 5th
         // queries the 1st through the 5th.
         var toSaveMinDate = minDate < toSave.Min(x => x.Dato) ? minDate : toSave.Min(x => x.Dato);
         var toSaveMaxDate = maxDate > toSave.Max(x => x.Dato) ? maxDate : toSave.Max(x => x.Dato);

         //GET DEVIATIONS WITH MASTER WITH ALL, ONLY FROM HANDHELD IS DEFAULT
         var historyMap = new AnsattAvvendringHentP
         {
            PosId = positionId,
            AvvikOnly = 0,
            Ansatte = new long[] { positionId },
            StartDato = toSaveMinDate,
            SluttDato = toSaveMaxDate
         }.Hent(null, null, t);

         //CREATE HISTORY LINES IF EDIT NEEDED.
         var toSaveAsHistory = CreateHistoryLinesFromChangesIfNeeded(positionId, positionInfo, shiftTypesMap, changesOriginateFrom, toSave, historyMap);

         // Both lists go back to the caller, which decides how the deviations and the history
         // lines are persisted.
         return (toSave, toSaveAsHistory);
      }

      private List<AnsattAvvikKalenderCargo> GetDeviationsToSaveFromPositionInfoMap(long positionId, PositionOverviewDayChangeMap positionInfo, Dictionary<int, ShiftTypeCargo> shiftTypesMap, ComingFromTypeEnum changesOriginateFrom, Dictionary<DateTime, AnsattAvvikKalenderCargo> existingDeviationMap, ITransactionHelper t)
      {
         var deviationsToSave = new List<AnsattAvvikKalenderCargo>();

         // The repository is created once and reused by later calls on this instance.
         _licenseRepository ??= ReturnOrCreateInstanceFrom(t, i => new LicenseRepository(i));
         var hasProductionLicense = _licenseRepository.HasLicense(LicenseKeys.produksjon);
         var canChangeFromProductionDefinition = _licenseRepository.HasLicense(ImplementedFeature.CanChangeFromProductionDefinition);

         foreach (var dayChange in positionInfo.DayChanges)
         {
            // Days skipped here add no record. The out values carry the resolved schemes and
            // whether a deviation already existed on that date.
            if (!TryGetDayChangeMusteringAndProductionScheme(dayChange, shiftTypesMap, existingDeviationMap, hasProductionLicense, canChangeFromProductionDefinition, out var musteringScheme, out var productionScheme, out var hasExistingDeviationOnDate))
               continue;

            // This strips the time of day. If the change date carried a time, for example 14:30,
            // the record is dated today instead and flagged IsNotInsertedDate, while DatoAsString
            // keeps the original day in yy.MM.dd form.
            var fromServiceDate = new DateTime(dayChange.Date.Year, dayChange.Date.Month, dayChange.Date.Day);
            var isNotInsertedDate = fromServiceDate != dayChange.Date;
            fromServiceDate = isNotInsertedDate ? DateTime.Now.Date : fromServiceDate;
            var insertedDateAsString = dayChange.Date.ToString("yy.MM.dd");

            deviationsToSave.Add(new AnsattAvvikKalenderCargo
            {
               AnsId = positionId,
               Dato = fromServiceDate,
               Changed = hasExistingDeviationOnDate,
               DatoAsString = insertedDateAsString,
               IsNotInsertedDate = isNotInsertedDate,
               IPDay = musteringScheme,
               ApplyTo = (int)AnsattAvvikKalenderCargo.AvvDayApplyToType.ApplyToPlaned,
               StartTimestamp = dayChange.StartTimestamp,
               StopTimestamp = dayChange.StopTimestamp,
               ProductionStartTimeStamp = dayChange.ProductionStartTimestamp,
               ProductionStopTimeStamp = dayChange.ProductionStopTimestamp,
               ProdDay = productionScheme,
               RegProduction = hasExistingDeviationOnDate ? null : new RegProductionCargo(),
               CommentToEmployee = string.IsNullOrWhiteSpace(dayChange.CommentToEmployee) ? null : dayChange.CommentToEmployee,
               AssignTypes = dayChange.EmployeeAssignTypeIds,
               Master = 1,
               Tool = (int)changesOriginateFrom
            });
         }

         //EOL CHECK
         deviationsToSave.ForEach(x => new AnsattAvvikKalenderValidation().Validate(x));

         // Each record is validated before the list is returned, and the list is returned as a new
         // copy.
         return deviationsToSave.ToList();
      }

      private static bool TryGetDayChangeMusteringAndProductionScheme(
          OverviewDayChange dayChange,
          Dictionary<int, ShiftTypeCargo> shiftTypesMap,
          Dictionary<DateTime, AnsattAvvikKalenderCargo> existingDeviationMap,
          bool hasProductionLicense,
          bool canChangeFromProductionDefinition,
          out int mScheme,
          out int pScheme,
          out bool hasExisting)
      {
         // The lookup uses the full DateTime, so a change date carrying a time only matches a map
         // key with that exact time.
         hasExisting = existingDeviationMap.TryGetValue(dayChange.Date, out var existingDeviationOnDate);
         // A delete that overlaps a date with no existing deviation produces no record, and the
         // out values are zeroed.
         if (dayChange.OverlappingDelete && !hasExisting)
         {
            mScheme = default;
            pScheme = default;
            return false;
         }

         // Both schemes are still computed when a deviation exists on the date, so the record can
         // be emitted as a change.
         mScheme = GetMusteringSchemeForChange(dayChange, shiftTypesMap, existingDeviationOnDate);
         pScheme = GetProductionSchemeForChange(dayChange.ProductionShiftId, existingDeviationOnDate, hasProductionLicense, canChangeFromProductionDefinition);
         return true;
      }

      private static int GetMusteringSchemeForChange(OverviewDayChange dayChange, Dictionary<int, ShiftTypeCargo> shiftTypesMap, AnsattAvvikKalenderCargo existingDeviationOnDate)
      {
         // The shift type's calendar scheme, when the shift type is in the map, overrides the
         // scheme sent with the change.
         var musteringScheme = dayChange.MusteringScheme;
         if (shiftTypesMap.TryGetValue(dayChange.ShiftTypeId, out var shiftTypeCargo))
            musteringScheme = shiftTypeCargo.KalenderOrdning;

         // Var ensure resulting implementation is same as old
         return existingDeviationOnDate?.IPDay != musteringScheme ? musteringScheme : default;
      }

      /// <summary>
      /// When CanChangeFromProductionDefinition is off, the result is always 0. When it is on, an
      /// existing deviation's ProdDay wins over the incoming value. A positive value is returned
      /// only with the production license and when no production is registered on the existing
      /// deviation. For example, with both licenses, no existing deviation and an incoming 3, the
      /// result is 3; with an incoming null or 0, the result is 0.
      /// </summary>
      private static int GetProductionSchemeForChange(int? newProdScheme, AnsattAvvikKalenderCargo existingDeviationOnDate, bool hasProductionLicense, bool canChangeFromProductionDefinition)
      {
         // Respect either existing deviation (valid or empty) or from incoming change. Empty will result in null production.
         int? incomingProDay = canChangeFromProductionDefinition ? existingDeviationOnDate != null ? existingDeviationOnDate.ProdDay : newProdScheme : default;
         // Need to have license, and do not assign production if it already exists on date.
         return hasProductionLicense && (incomingProDay ?? 0) > 0 && existingDeviationOnDate?.RegProduction == null ? incomingProDay.GetValueOrDefault() : default;
      }

      private static void ValidateRowsToSaveSchemesFor(List<WorkScheduleRow> rowsToSave)
      {
         // An empty list also throws, because All returns true when there are no rows.
         if (rowsToSave.All(row => row.MusteringScheme == default))
            throw new InvalidOperationException("No row did have a mustering scheme, triggers aggregation bug from Overview");
      }

      private static void AdjustSavedRowsOverviewDataFromSchemeChanges(List<WorkScheduleRow> savedRows, Dictionary<long, List<OverviewSchemeChange>> schemeChanges)
      {
         // A null or empty map leaves the rows unchanged.
         if (schemeChanges == null || schemeChanges.Count == 0)
            return;

         foreach (var savedRow in savedRows)
         {
            // Rows whose position has no scheme changes keep their current values.
            if (!schemeChanges.TryGetValue(savedRow.PosId, out var schemeChangeList))
               continue;
            // OverviewData receives the same list instance, while the row's own SchemeChanges gets
            // new objects copying Date, SchemeType and Scheme. Later edits to one therefore do not
            // affect the other.
            savedRow.OverviewData.SchemeChanges = schemeChangeList;
            savedRow.SchemeChanges = schemeChangeList.Select(a => new OverviewSchemeChange { Date = a.Date, SchemeType = a.SchemeType, Scheme = a.Scheme }).ToList();
         }
      }

      private void LogSchedulingAuditEvents(OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
      {
         // Both repositories are created on first use and kept for later calls.
         _auditLog ??= ReturnOrCreateInstanceFrom(t, i => new AuditLogRepository(i));
         _reportRepository ??= ReturnOrCreateInstanceFrom(t, i => new ReportRepository(i));
         // Logging is skipped only when there are neither created nor changed entries.
         if ((schemeInfo.EventsCreated == null || schemeInfo.EventsCreated.Count == 0) &&
             (schemeInfo.OverviewEventsChanged == null || !schemeInfo.OverviewEventsChanged.Any()))
            return;

         // Each created entry is logged on its own. A failure, such as a shift type id missing
         // from ShiftTypeIdToName, is recorded as a bug log with the change, the id-to-name pairs
         // and the caller's IP, and the loop continues.
         foreach (var change in schemeInfo.OverviewEventsCreated)
         {
            try
            {
               // The created entry is keyed by the change's EmployeeId, unlike updated entries
               // below, which use the holder position id.
               var auditData = CreateSchedulingAuditData(change, schemeInfo.ShiftTypeIdToName[change.ShiftTypeId]);
               _auditLog.InsertLog(new AuditLogCargo
               {
                  EventType = AuditEventTypesEnum.Scheduling,
                  EventName3 = EventTypesEnum.CreatedScheduleEntry,
                  System = (int)ComingFromTypeEnum.WorkScheduleOverview,
                  AuxInt1 = change.EmployeeId,
                  AuxInt2 = null,
                  Data = auditData
               }, t);
            }
            catch (Exception exception)
            {
               _auditLog.InsertBugLog(exception, changed: change, shiftTypeIdToName: schemeInfo.ShiftTypeIdToName.Select(a => $"ID: {a.Key} Name: {a.Value}").ToList(), ipOfCaller: schemeInfo.IpAddress, transactionHelper: t);
            }
         }

         // Updated entries have no try/catch here. A shift type id missing from the map for Before
         // or After stops the loop, and entries already inserted stay written.
         foreach (var auditLogCargo in schemeInfo.OverviewEventsChanged.Select(changed =>
                      CreateSchedulingAuditDataForChanged(changed, schemeInfo.ShiftTypeIdToName[changed.Before.ShiftTypeId], schemeInfo.ShiftTypeIdToName[changed.After.ShiftTypeId])).Select(auditData =>
                      new AuditLogCargo
                      {
                         EventType = AuditEventTypesEnum.Scheduling,
                         EventName3 = EventTypesEnum.UpdatedScheduleEntry,
                         System = (int)ComingFromTypeEnum.WorkScheduleOverview,
                         AuxInt1 = schemeInfo.HolderPosId,
                         AuxInt2 = null,
                         Data = auditData
                     }))
         {
            // Each updated entry is inserted as soon as it is built, inside the caller's
            // transaction.
            _auditLog.InsertLog(auditLogCargo, t);
         }
      }

      private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CreateSchedulingAuditData(OverviewDayChange change,
         string shiftTypeName, bool isBeforeData = false)
      {
         // Any exception while building the data is turned into a bug log and a null return, so
         // callers receive null rather than an exception.
         try
         {
            // Seven items are built. Missing timestamps give null values, and times are formatted
            // as HH:mm.
            var auditData = new List<AuditLogCargoData>
            {
               new AuditLogCargoData { Key1 = AuditLogKey1CargoData.EmployeeId, Value = change.EmployeeId.ToString() },
               new AuditLogCargoData
               {
                  Key1 = AuditLogKey1CargoData.TimeCode,
                  Key2 = AuditLogKey2CargoData.TimeCode,
                  Value = shiftTypeName
               },
               new AuditLogCargoData { Key1 = AuditLogKey1CargoData.ScheduleDate, Value = change.Date.ToString("yyyy-MM-dd") },
               new AuditLogCargoData
               {
                  Key1 = AuditLogKey1CargoData.StartTime,
                  Key2 = AuditLogKey2CargoData.Internal,
                  Value = change.StartTimestamp?.ToString("HH:mm")
               },
               new AuditLogCargoData
               {
                  Key1 = AuditLogKey1CargoData.StopTime,
                  Key2 = AuditLogKey2CargoData.Internal,
                  Value = change.StopTimestamp?.ToString("HH:mm")
               },
               new AuditLogCargoData
               {
                  Key1 = AuditLogKey1CargoData.ProductionStartTime,
                  Key2 = AuditLogKey2CargoData.Internal,
                  Value = change.ProductionStartTimestamp?.ToString("HH:mm")
               },
               new AuditLogCargoData
               {
                  Key1 = AuditLogKey1CargoData.ProductionStopTime,
                  Key2 = AuditLogKey2CargoData.Internal,
                  Value = change.ProductionStopTimestamp?.ToString("HH:mm")
               }
            };
            // Before-data overwrites Key2 on all seven items, including the employee id and date
            // items, which start without a Key2.
            if (isBeforeData)
            {
               auditData.ForEach(data => data.Key2 = AuditLogKey2CargoData.Existing);
            }

            // The items sit under a single Scheduling/Internal key.
            return new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            {
               {
                  new AuditLogDataKey { Key1 = AuditLogKey1CargoData.Scheduling, Key2 = AuditLogKey2CargoData.Internal },
                  auditData
               }
            };
         }
         catch (Exception e)
         {
            _auditLog.InsertBugLog(e, "Unable to create audit log data");
            return null;
         }
      }

      private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> CreateSchedulingAuditDataForChanged(OverviewDayChange change, string beforeShiftTypeName, string afterShiftTypeName)
      {
         // The before snapshot is marked by Key2 Existing on its items, and the after snapshot
         // keeps its normal keys.
         var before = this.CreateSchedulingAuditData(change.Before, beforeShiftTypeName, true);
         var after = this.CreateSchedulingAuditData(change.After, afterShiftTypeName);
         // The two single-entry dictionaries are merged into one result. Both are built with the
         // same Scheduling/Internal key contents but as separate key instances.
         return before.Concat(after).ToDictionary(a => a.Key, a => a.Value);
      }

      private string GetCachedShiftTypeName(int shiftTypeId, Dictionary<int, string> cache, ITransactionHelper t)
      {
         // On a miss, the whole shift type list is loaded and every entry is added, keyed by Id
         // with a null Id becoming 0. The value stored is the shift type's Kod, not a display
         // name.
         if (!cache.ContainsKey(shiftTypeId))
         {
            var localRepository = new ShiftTypeRepository(t);
            var localShiftTypes = localRepository.GetList(new ListShiftTypeP(), t);
            foreach (var localShiftType in localShiftTypes)
            {
               cache.Add(localShiftType.Id.GetValueOrDefault(), localShiftType.Kod);
            }
         }

         // An id that is still absent after loading throws KeyNotFoundException.
         return cache[shiftTypeId];
      }

      private int? GetCachedEmployeeId(long positionId, Dictionary<long, int?> cache, ITransactionHelper t)
      {
         // On a miss, only positions matching this position id are loaded, mapping PosId to AnsId.
         // The AnsId may be null.
         if (!cache.ContainsKey(positionId))
         {
            var localRepository = new EmployeePositionRepository(t);
            var localPositions = localRepository.GetList(new ListEmployeePositionP { PosId = positionId }, t);
            foreach (var localPosition in localPositions)
            {
               cache.Add(localPosition.PosId, localPosition.AnsId);
            }
         }

         // A position that is still absent after loading throws KeyNotFoundException.
         return cache[positionId];
      }
   }
}
