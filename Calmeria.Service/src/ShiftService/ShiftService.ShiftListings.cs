/*
 * Builds the list of published shifts a position may request, and wraps plain database lookups for
 * shifts, shift requests and reserve dates. ListShiftsAvailableForPosition loads schemas, the
 * position's calendar entries, the employee's skills and the published shifts. It filters the
 * shifts by department, request status and competence, then runs a rest check through
 * CanRequestPublishedShiftOnDate against the same day, the day before and the day after. Work
 * schema zones are cached in a dictionary that GetWorkSchemaZoneFromMap fills on a miss. Each
 * database method aborts and finalizes the transaction object itself only when the caller passed a
 * null transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Service.AML;
using Calmeria.Service.Beregning;
using Calmeria.Service.Staffing;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.ShiftService
{
    public partial class ShiftService : AbstractService
    {
        /// <summary>
        /// Returns one date/status pair per accepted shift, in FromTime order; a date can appear
        /// several times because the result is a list rather than a dictionary. A shift is accepted
        /// when no employee AML setup exists for its date, when it is exempt from the rest check,
        /// or when all three chained rest checks pass.
        /// </summary>
        internal List<KeyValuePair<DateTime, PublishedShiftStatusForPosition>> ListShiftsAvailableForPosition(int employeeId, int departmentId, long positionId, DateTime fromDate, DateTime toDate,
            List<DateTime> reserveDatesForPosition, ITransactionHelper transaction, List<PublishedShiftCargo> shiftsInInterval = null)
        {
            Log.TraceEntry(departmentId, positionId, fromDate, toDate, transaction, reserveDatesForPosition, shiftsInInterval, employeeId);
            // When transaction is null, t belongs to this method: it is aborted on error and
            // finalized in finally. A transaction passed in by the caller is left for the caller
            // to end.
            var t = DataHelper.GetTransactionObject(transaction);
            var amlService = new AMLService();
            var result = new List<KeyValuePair<DateTime, PublishedShiftStatusForPosition>>();
            try
            {
                var calculationSchemasList = _beregningskjemaService.ListCalculationSchemas(t);
                // The window is widened by one day on each side so that the day-before and
                // day-after lookups have data for the first and last dates in the range.
                var unavailabilityOfPositions = _utlaanService.ListSchemesForPositions(new List<long> { positionId }, fromDate.AddDays(-1), toDate.AddDays(1), t);
                var competenceAssignmentsForEmployee = _skillSetService.ListSkillAssignmentsForEmployee(employeeId, t);

                var unavailabilityList = unavailabilityOfPositions;
                // Shifts passed in by the caller are used as they are and are not narrowed to
                // fromDate/toDate here.
                var publishedShiftsInDepartmentAndInterval = shiftsInInterval ?? ListPublishedShifts(fromDate, toDate, t);
                // A shift with no departments is open to every department. Shifts whose request
                // status for this position is Unavailable are dropped. When a shift lists
                // competences, the employee must hold every SubGroupId among them; an empty
                // competence list passes.
                var availableShifts = publishedShiftsInDepartmentAndInterval.Where(x => x.Departments.Count == 0
                                                                                        || x.Departments.Any(y => y.DepartmentId == departmentId))
                    .Where(x => x.GetRequestStatusForPosition(positionId) != ShiftRequestStatusForPosition.Unavailable)
                    .Where(x => x.Competences.Count == 0 || x.Competences.All(y => competenceAssignmentsForEmployee.Any(z => y.SubGroupId == z)))
                    .OrderBy(x => x.FromTime).ToList();

                // Collecting every schema number up front lets the zones be fetched in one call.
                // Calendar entries whose MSkjemaNr is int.MinValue carry no schema and are left
                // out.
                var workSchemaIds = availableShifts.Select(x => x.Mskjema)
                                        .Union(availableShifts.Select(x => x.OriginalMskjema))
                                        .Union(unavailabilityList.Where(x => x.MSkjemaNr != int.MinValue).Select(x => x.MSkjemaNr)).Distinct().ToList();
                // This map is shared with GetWorkSchemaZoneFromMap and
                // CanRequestPublishedShiftOnDate, which add any schema that is missing from it.
                var workSchemaZoneCargoMap = _beregningskjemaService.GetWorkSchemaZonesCargosForSchemas(workSchemaIds, t).ToDictionary(x => x.SkjemaNr, x => x);
                // Per-date caches keyed on the date without its time, so each setup is fetched
                // once per calendar day even when several shifts fall on that day.
                var employeeAmlSetupMap = new Dictionary<DateTime, EmployeeAMLSetupCargo>();
                var amlSetupMap = new Dictionary<DateTime, AMLSetupCargo>();

                foreach (var publishedShift in availableShifts)
                {
                    var status = new PublishedShiftStatusForPosition
                    {
                        Date = publishedShift.Date,
                        CreatedBy = publishedShift.CreatedBy,
                        DepartmentId = publishedShift.DepartmentId,
                        MSkjema = publishedShift.Mskjema,
                        PSkjema = publishedShift.Pskjema,
                        PositionId = positionId,
                        ShiftId = publishedShift.ShiftId,
                        StatusForPosition = publishedShift.GetRequestStatusForPosition(positionId),
                        FromTime = publishedShift.FromTime,
                        ToTime = publishedShift.ToTime,
                        Type = publishedShift.Type
                    };
                    // A null result is cached as well, so a date with no employee setup is not
                    // queried again.
                    if (!employeeAmlSetupMap.ContainsKey(publishedShift.Date.Date))
                    {
                        var storedEmplAmlSetup = amlService.GetCurrentEmployeeAmlSetup(employeeId, publishedShift.Date.Date, t);
                        employeeAmlSetupMap.Add(publishedShift.Date.Date, storedEmplAmlSetup);
                    }
                    var employeeAmlSetup = employeeAmlSetupMap.FirstOrDefault(x => x.Key == publishedShift.Date.Date).Value;
                    // With no employee AML setup for the date there is nothing to check rest
                    // against, and the else branch adds the shift directly.
                    if (employeeAmlSetup != null)
                    {
                        if (!amlSetupMap.ContainsKey(publishedShift.Date.Date))
                        {
                            // The general AML setup is found through the AMLSetupId on the
                            // employee's setup for that date.
                            var storedAmlSetup = (AMLSetupCargo)_oppsettService.HentOppsett(oppsettCargoTypeEnum.AML, employeeAmlSetup.AMLSetupId, t);
                            amlSetupMap.Add(publishedShift.Date.Date, storedAmlSetup);
                        }
                        var amlSetup = amlSetupMap.FirstOrDefault(x => x.Key == publishedShift.Date.Date).Value;
                        // A shift whose own schema is not a working schema takes its hours from
                        // OriginalMskjema instead.
                        var availableShiftNormalHours = calculationSchemasList[publishedShift.Mskjema].IsWorkingSchema
                            ? GetWorkSchemaZoneFromMap(workSchemaZoneCargoMap, publishedShift.Mskjema, t)
                            : GetWorkSchemaZoneFromMap(workSchemaZoneCargoMap, publishedShift.OriginalMskjema, t);
                        var position = publishedShift.Requests.FirstOrDefault(x => x.PositionId == positionId);
                        // An approve conflict means the shift is not yet approved and this
                        // position already has a request on it with status pending, notified or
                        // cancelled.
                        var approveConflict = !publishedShift.IsApproved && position != null
                            && (position.Status == "pending" || position.Status == "notified" || position.Status == "cancelled");
                        // The position's calendar entries for the shift's day and both
                        // neighbouring days. When several entries share a date, FirstOrDefault
                        // keeps the first one.
                        var sameDateOfPositionUnavailability = unavailabilityList.FirstOrDefault(x => x.Dato == publishedShift.Date.Date && x.AnsattNr == positionId);
                        var dayBeforePositionUnavailability = unavailabilityList.FirstOrDefault(x => x.Dato == publishedShift.Date.Date.AddDays(-1) && x.AnsattNr == positionId);
                        var dayAfterPositionUnavailability = unavailabilityList.FirstOrDefault(x => x.Dato == publishedShift.Date.Date.AddDays(1) && x.AnsattNr == positionId);
                        // Additional shifts (which sit beside the position's own work day), dates in
                        // reserveDatesForPosition and shifts with an approve conflict are added
                        // without any rest check. For the remaining
                        // shifts, the three CanRequestPublishedShiftOnDate calls below decide.
                        var serviceShift = publishedShift.Type == ShiftTypeEnum.AdditionalShift || reserveDatesForPosition.Contains(publishedShift.Date) || approveConflict;
                        
                        // The checks run in order, each only when the one before it passed: same
                        // day with offset 0, day before with -1, day after with +1.
                        // CanRequestPublishedShiftOnDate returns false when there is no entry or
                        // no schema, so a non-exempt shift passes only if all three days have a
                        // scheduled entry.
                        if (!serviceShift)
                        {
                            serviceShift = CanRequestPublishedShiftOnDate(amlSetup, availableShiftNormalHours, calculationSchemasList, sameDateOfPositionUnavailability,
                                0, workSchemaZoneCargoMap, t);

                            if (serviceShift)
                            {
                                serviceShift = CanRequestPublishedShiftOnDate(amlSetup, availableShiftNormalHours, calculationSchemasList, dayBeforePositionUnavailability, -1,
                                    workSchemaZoneCargoMap, t);

                                if (serviceShift)
                                {
                                    serviceShift = CanRequestPublishedShiftOnDate(amlSetup, availableShiftNormalHours, calculationSchemasList, dayAfterPositionUnavailability, 1,
                                        workSchemaZoneCargoMap, t);
                                }
                            }
                        }

                        if (serviceShift)
                        {
                            // Keyed by status.Date, which is the shift's Date with its time part
                            // kept.
                            result.Add(new KeyValuePair<DateTime, PublishedShiftStatusForPosition>(status.Date, status));
                        }
                    
                    }
                    else
                    {
                        result.Add(new KeyValuePair<DateTime, PublishedShiftStatusForPosition>(status.Date, status));
                    }

                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    // Only a transaction this method owns is aborted before the exception is
                    // rethrown.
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
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns false when there is no calendar entry, the entry has no schema, the shift's zone
        /// is null, or either rest gap is too short. Returns true when the entry's schema has no
        /// zone data. Example with RestBetweenDays 11 and both zones 08:00–16:00 on the same base
        /// date: with offset 0 the gap is |16−8| = 8 hours, so false; with offset -1 the gaps are
        /// 16 and 32 hours, so true.
        /// </summary>
        private bool CanRequestPublishedShiftOnDate(AMLSetupCargo amlSetup, BeregningSkjemaSonerCargo availableShiftNormalHours, BeregningsskjemaListe calculationSchemasList
                                                    , AnsattAvvikKalenderCargo calendarOnDate, int dayDifference, Dictionary<int, BeregningSkjemaSonerCargo> workSchemaZonesCargoMap
                                                    , ITransactionHelper t)
        {
            BeregningsskjemaCargo calendarOnDateWorkSchema = null;
            if (calendarOnDate != null && calendarOnDate.MSkjemaNr != int.MinValue)
            {
                calendarOnDateWorkSchema = calculationSchemasList[calendarOnDate.MSkjemaNr];
            }

            if (calendarOnDateWorkSchema != null)
            {
                var calendarOnDateWorkSchemaNormalHours = GetWorkSchemaZoneFromMap(workSchemaZonesCargoMap, calendarOnDateWorkSchema.SkjemaNr, t);

                if (calendarOnDateWorkSchemaNormalHours != null)
                {
                    // dayDifference moves the neighbouring day's zone onto its real day relative
                    // to the shift's zone.
                    var calendarOnDateStart = calendarOnDateWorkSchemaNormalHours.FravaerSoneStart.AddDays(dayDifference);
                    var calendarOnDateEnd = calendarOnDateWorkSchemaNormalHours.FravaerSoneSlutt.AddDays(dayDifference);
                    // A zone that ends before it starts runs past midnight. For example,
                    // 22:00–07:00 gets its end moved to 07:00 on the next day.
                    if (calendarOnDateWorkSchemaNormalHours.FravaerSoneSlutt < calendarOnDateWorkSchemaNormalHours.FravaerSoneStart)
                    {
                        calendarOnDateEnd = calendarOnDateEnd.AddDays(1);
                    }

                    if (availableShiftNormalHours != null)
                    {
                        var availableShiftNormalHoursStart = availableShiftNormalHours.FravaerSoneStart;
                        var availableShiftNormalHoursEnd = availableShiftNormalHours.FravaerSoneSlutt;
                        // The same midnight wrap applies to the requested shift's zone.
                        if (availableShiftNormalHoursEnd < availableShiftNormalHoursStart)
                        {
                            availableShiftNormalHoursEnd = availableShiftNormalHoursEnd.AddDays(1);
                        }

                        // Both gaps must reach RestBetweenDays: calendar end to shift start, and
                        // calendar start to shift end. Math.Abs ignores which one comes first.
                        if (Math.Abs((calendarOnDateEnd - availableShiftNormalHoursStart).TotalHours) >= amlSetup.RestBetweenDays)
                        {
                            if (Math.Abs((calendarOnDateStart - availableShiftNormalHoursEnd).TotalHours) >= amlSetup.RestBetweenDays)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    // When the calendar schema has no zone data, nothing can be measured and the
                    // shift is allowed.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Convenience overload that passes a null transaction to the lookup.
        /// </summary>
        public BeregningSkjemaSonerCargo GetWorkSchemaZoneFromMap(Dictionary<int, BeregningSkjemaSonerCargo> workSchemaZonesCargoMap, int schemaNr)
        {
            return GetWorkSchemaZoneFromMap(workSchemaZonesCargoMap, schemaNr, null);
        }

        /// <summary>
        /// Fills the caller's dictionary on a miss, which changes the shared map. The result of
        /// FirstOrDefault is stored even when it is null, so a schema without zones is not fetched
        /// again.
        /// </summary>
        public BeregningSkjemaSonerCargo GetWorkSchemaZoneFromMap(Dictionary<int, BeregningSkjemaSonerCargo> workSchemaZonesCargoMap, int schemaNr, ITransactionHelper t)
        {
            if (!workSchemaZonesCargoMap.ContainsKey(schemaNr))
            {
                var workSchemaZoneToAdd = _beregningskjemaService.GetWorkSchemaZonesCargosForSchemas(new List<int> { schemaNr }, t).FirstOrDefault();
                workSchemaZonesCargoMap.Add(schemaNr, workSchemaZoneToAdd);
            }
            return workSchemaZonesCargoMap.FirstOrDefault(x => x.Key == schemaNr).Value;
        }

        /// <summary>
        /// Public entry point with no transaction and no position filter.
        /// </summary>
        public List<PublishedShiftCargo> ListPublishedShifts(DateTime fromDate, DateTime toDate, int? departmentId = null)
        {
            return ListPublishedShifts(fromDate, toDate, null, null, departmentId);
        }

        internal List<PublishedShiftCargo> ListPublishedShifts(DateTime fromDate, DateTime toDate, ITransactionHelper transaction, List<long> positionIds = null, int? departmentId = null)
        {
            // Dates are cut to midnight before the interval query.
            return ListPublishedShiftsInInterval(fromDate.Date, toDate.Date, transaction, positionIds, departmentId);
        }

        /// <summary>
        /// Public wrapper that passes a null transaction.
        /// </summary>
        public Dictionary<DateTime, HashSet<long>> ListShiftsApprovedToPositions(List<long> positionIds, DateTime fromDate, DateTime toDate)
        {
            return ListShiftsApprovedToPositions(positionIds, fromDate, toDate, null);
        }

        /// <summary>
        /// Delegates to the shift database layer inside the same owned-or-borrowed transaction
        /// handling as the other methods.
        /// </summary>
        internal Dictionary<DateTime, HashSet<long>> ListShiftsApprovedToPositions(List<long> positionIds, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, fromDate, toDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            Dictionary<DateTime, HashSet<long>> result;
            try
            {
                result = _shiftSqlDb.ListShiftsApprovedToPositions(positionIds, fromDate, toDate, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// A single position is wrapped in a one-element list, and both dates are cut to midnight.
        /// </summary>
        public List<PublishedShiftCargo> ListPublishedShiftsInIntervalContainingPosition(DateTime fromDate, DateTime toDate, long positionId)
        {
            return ListPublishedShiftsInIntervalContainingPositionsInList(fromDate.Date, toDate.Date, new List<long> { positionId }, null);
        }

        /// <summary>
        /// Same as the previous overload, but runs inside the given transaction.
        /// </summary>
        public List<PublishedShiftCargo> ListPublishedShiftsInIntervalContainingPosition(DateTime fromDate, DateTime toDate, long positionId, ITransactionHelper t)
        {
            return ListPublishedShiftsInIntervalContainingPositionsInList(fromDate.Date, toDate.Date, new List<long> { positionId }, t);
        }

        /// <summary>
        /// Public list form that passes a null transaction.
        /// </summary>
        public List<PublishedShiftCargo> ListPublishedShiftsInIntervalContainingPositionsInList(DateTime fromDate, DateTime toDate, List<long> positionIdList)
        {
            return ListPublishedShiftsInIntervalContainingPositionsInList(fromDate.Date, toDate.Date, positionIdList, null);
        }

        /// <summary>
        /// The position filter is passed on; department and shift id filters stay null.
        /// </summary>
        internal List<PublishedShiftCargo> ListPublishedShiftsInIntervalContainingPositionsInList(DateTime fromDate, DateTime toDate, List<long> positionIdList, ITransactionHelper transaction)
        {
            return ListPublishedShiftsInInterval(fromDate.Date, toDate.Date, transaction, positionIdList);
        }

        /// <summary>
        /// Null dates are passed through unchanged to the database layer.
        /// </summary>
        public List<PublishedShiftCargo> ListPublishedShiftsInInterval(DateTime? fromDate, DateTime? toDate, List<long> positionIds = null, int? departmentId = null, List<long> shiftIds = null)
        {
            return ListPublishedShiftsInInterval(fromDate, toDate, null, positionIds, departmentId, shiftIds);
        }

        /// <summary>
        /// The common loader that the listing wrappers above lead to; it forwards every filter to
        /// the database query.
        /// </summary>
        internal List<PublishedShiftCargo> ListPublishedShiftsInInterval(DateTime? fromDate, DateTime? toDate, ITransactionHelper transaction, List<long> positionIds = null, int? departmentId = null
                                                                         , List<long> shiftIds = null)
        {
            Log.TraceEntry(fromDate, toDate, transaction, positionIds, departmentId, shiftIds);
            var t = DataHelper.GetTransactionObject(transaction);
            List<PublishedShiftCargo> result;
            try
            {
                // All filters, including nulls, are passed unchanged to the database query.
                result = _shiftSqlDb.ListPublishedShiftsInInterval(fromDate, toDate, t, positionIds, departmentId, shiftIds);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Public wrapper that passes a null transaction.
        /// </summary>
        public List<ShiftRequestCargo> ListShiftRequests(long shiftId)
        {
            return ListShiftRequests(shiftId, null);
        }

        /// <summary>
        /// Loads the requests of one shift, using the same transaction handling as the other
        /// methods.
        /// </summary>
        internal List<ShiftRequestCargo> ListShiftRequests(long shiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            List<ShiftRequestCargo> result;
            try
            {
                result = _shiftSqlDb.ListShiftRequests(shiftId, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Public wrapper that passes a null transaction.
        /// </summary>
        public List<DateTime> ListShiftReserveDatesForPosition(long positionId, DateTime fromDate, DateTime toDate)
        {
            return ListShiftReserveDatesForPosition(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Loads the position's reserve dates. ListShiftsAvailableForPosition accepts
        /// reserveDatesForPosition and exempts shifts on those dates from the rest check.
        /// </summary>
        internal List<DateTime> ListShiftReserveDatesForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            List<DateTime> result;
            try
            {
                result = _shiftSqlDb.ListShiftReserveDatesForPosition(positionId, fromDate, toDate, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Delegates with a null transaction argument.
        /// </summary>
        public Dictionary<long, List<ShiftReserve>> ListShiftReserveDatesForPositionsInListOrAll(List<long> positionIds, DateTime fromDate, DateTime toDate)
        {
            return ListShiftReserveDatesForPositionsInListOrAll(positionIds, fromDate, toDate, null);
        }
    }
}
