/*
 * Builds the list of possible substitutes for a shift. For each candidate position it finds the
 * employee, fills in identity, department, competences, reserve status and request state, then
 * adds working-time (AML) data from schemas, published shifts and accumulated sums. The
 * shift-based entry point loads a published shift, picks which request positions to start from,
 * and passes the shift's times and schemas on to the potential-shift listing. Shared lookups are
 * loaded once before the per-position loop. A preview dictionary is passed by ref so that each
 * position's calculation can add to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Cargo.WintidScheduler;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Resources;
using Calmeria.Service.AML;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Staffing;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Service.Approval;
using DomainEvent;

namespace Calmeria.Service.ShiftService
{
    public partial class ShiftService : AbstractService
    {
        /// <summary>
        /// Throws a validation exception that carries a WinTid resource name. When forPosition is
        /// true it reports that the position is already assigned on this date; otherwise it reports
        /// that the shift is already approved for another position. DebuggerHidden keeps the
        /// debugger from stopping inside this helper.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        private void ThrowForShiftAlreadyAssigned(bool forPosition = false)
        {
            if (forPosition)
                throw new ValidationException("Unable to add shift request because this position is already assigned to another shift on this date.")
                {
                    ResourceName = nameof(WinTid.WinTid_ShiftPlan_PositionAlreadyAssignedToShift)
                };
            throw new ValidationException("Unable to add shift request for a shift that already has been approved for another position.")
            {
                ResourceName = nameof(WinTid.WinTid_ShiftPlan_ShiftAlreadyAssigned)
            };
        }

        /// <summary>
        /// One static trace logger for the class, shared by every partial part of ShiftService.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ShiftService));

        /// <summary>
        /// Runs inside the transaction wrapper and picks the starting positions from the published
        /// shift. With getOnlyRequesters it uses only pending requests. Otherwise, with
        /// addAllShiftRequests, it uses every request whatever its status. Otherwise it passes an
        /// empty list. The two flags are forwarded as useOnlyGivenList and
        /// addPositionsFromSelection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal ShiftViewModel ListAvailableSubstitutionsForShift(
            long shiftId,
            bool getOnlyRequesters,
            string mgrsUsername, List<int> selectedDepartments,
            List<ShiftCompetenceModel> selectedCompetences,
            bool getOnlyReserveEmployees,
            bool addAllShiftRequests,
            bool listPeopleWorkingToday, ITransactionHelper transaction) =>
            DataHelper.TransactionWrapper(transaction, t =>
                {
                    var shift = GetPublishedShift(shiftId, t);
                    List<long> newRequestPositions = new List<long>();
                    if (getOnlyRequesters)
                        newRequestPositions = shift.Requests.Where(x => x.IsPending).Select(x => x.PositionId)
                            .ToList();
                    else if (addAllShiftRequests)
                        newRequestPositions = shift.Requests.Select(x => x.PositionId).ToList();

                    return ListAvailableSubstitutionsForPotentialShift(
                        shift.FromTime,
                        shift.ToTime,
                        shift.Mskjema,
                        shift.OriginalMskjema,
                        shift.ShiftId,
                        mgrsUsername, newRequestPositions, selectedDepartments, selectedCompetences,
                        getOnlyReserveEmployees, t,
                        addPositionsFromSelection: addAllShiftRequests,
                        useOnlyGivenList: getOnlyRequesters,
                        listPeopleWorkingToday: listPeopleWorkingToday,
                        shift.DepartmentId);
                }
            );

        /// <summary>
        /// Builds the view model for an explicit position list. It throws if selectedSchema is not
        /// a key in the schema dictionary or if no zone is found. It returns with no substitutions
        /// when positionList is null or empty, after the time window has been set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ShiftViewModel ListAvailableSubstitutionsForPresentedData(
            List<long> positionList,
            long? shiftId, DateTime fromTime, DateTime toTime, int selectedSchema, int originalSchema,
            Dictionary<int, List<int>> employeeSkillsMap, bool getOnlyReserveEmployees,
            List<long> positionsOverridingReserve, bool listPeopleWorkingToday, ITransactionHelper transaction)
        {
            var schemas = _beregningskjemaService.ListCalculationSchemas(transaction).ToDictionary(x => x.Key, x => x.Value);
            var skjemaSoner = _beregningskjemaService.ListBeregningSkjemaSoner(transaction).ToDictionary(x => x.SkjemaNr, x => x);
            var skjema = schemas[selectedSchema];
            // For a non-working schema, the zone of originalSchema sets the hours. When the key is
            // absent, FirstOrDefault on the dictionary gives a default pair whose Value is null,
            // and the next check catches that.
            var scheduleDay = skjemaSoner.FirstOrDefault(x => x.Key == (skjema.IsWorkingSchema ? selectedSchema : originalSchema)).Value;
            if (scheduleDay == null)
                throw new WinTidApplicationException(WinTid.WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours);

            var model = new ShiftViewModel
            {
                Name = skjema.SkjemaNavn,
                FromTime = fromTime.Date.ReplaceTime(scheduleDay.FravaerSoneStart),
                ToTime = toTime.Date.ReplaceTime(scheduleDay.FravaerSoneSlutt),
                AvailableSubstitutions = new List<ShiftSubstitutionModel>(),
            };

            // A zone that ends before it starts crosses midnight: a start of 22:00 and an end of
            // 06:00 give a ToTime of 06:00 on the following day.
            if (scheduleDay.FravaerSoneSlutt < scheduleDay.FravaerSoneStart)
                model.ToTime = model.ToTime.AddDays(1);

            if (positionList == null || positionList.Count == 0)
            {
                Log.Info("Found no replacements, returning");
                Log.TraceExit(model);
                return model;
            }

            var fromDate = fromTime.Date;
            var reservePositionsMap = MapShiftReservePositionsForDate(fromTime.Date, transaction);
            // Keeps positions that are on reserve for the shift date, plus any in
            // positionsOverridingReserve when that list is given. The result is a new list that
            // replaces positionList.
            if (getOnlyReserveEmployees)
            {
                positionList = positionsOverridingReserve != null
                    ? positionList.Where(x => reservePositionsMap.Contains(x) || positionsOverridingReserve.Contains(x)).ToList()
                    : positionList.Where(reservePositionsMap.Contains).ToList();
            }

            bool includeAll = true;
            var shiftInitialState = new PublishedShiftCargo();
            if (shiftId != null)
            {
                shiftInitialState = GetPublishedShift(shiftId.Value, transaction);
                // For an approved shift, includeAll becomes false for the AML step, and the
                // approved position is appended so that the assignee is listed even if earlier
                // filtering removed it. The Add changes the list object in use, which is the
                // caller's list unless the reserve filter replaced it. If no request is approved,
                // First throws and the exception leaves this method.
                if (shiftInitialState.IsApproved)
                {
                    includeAll = false;
                    if (!positionList.Contains(
                            shiftInitialState.Requests.First(x => x.IsApproved).PositionId))
                        positionList.Add(shiftInitialState.Requests.First(x => x.IsApproved).PositionId);
                }
            }

            // Loads published shifts from seven days before to seven days after the shift date for
            // the listed positions; the AML step uses them for neighbouring work.
            var publishedShifts = ListPublishedShiftsInIntervalContainingPositionsInList(
                fromDate.AddDays(-7), fromDate.AddDays(7),
                positionList, transaction);

            // The dictionary is keyed by employee id. Its keys drive the skill lookup when no map
            // was supplied, and they drive the AML accumulated sums.
            var positionDictionary = _employeeService.GetEmployeeCargosWithPositionsFromListOfPositionIds(positionList, null, transaction);
            if (employeeSkillsMap == null)
            {
                employeeSkillsMap = _skillSetService.ListAssignedSkillsForEmployeesOrEveryone(transaction, positionDictionary.Keys.ToList());
            }

            var amlSetups = _oppsettService.ListAmlSetups(null, null, transaction).ToDictionary(x => x.SetupId, x => x);
            var currentSetups = _amlService.GetCurrentAmlSetupsForEmployees(positionList, fromDate, transaction);

            var positionSchemas = _utlaanService.ListPositionCalculationSchemaDates(positionList, fromDate.AddDays(-7), fromDate.AddDays(7), transaction);

            var department = _enhetService.ListAvdelingIdAlfa(transaction);

            var departmentNames = new List<KeyValuePair<int, string>>(department.AvdelingIdListe.Select(x => new KeyValuePair<int, string>(x.Value.AvdelingNr, x.Value.Navn)));
            var schemaDates = new Dictionary<DateTime, int> { { fromTime.Date, selectedSchema } };

            // If fromTime and toTime are both on a Wednesday, firstDate is the Monday nine days
            // earlier and lastDate is the Sunday eleven days later, cut back to today. When
            // firstDate is after today, the sums query is skipped and an empty dictionary is used.
            var firstDate = fromTime.MondayOfSameWeek().AddDays(-7).Date;
            var lastDate = toTime.SundayOfSameWeek().AddDays(7);
            var dateNow = TimeProvider.CurrentTime.Today();
            if (lastDate > dateNow)
                lastDate = dateNow;
            var employeeIds = positionDictionary.Keys.ToList();
            var acummulatedSums = firstDate <= dateNow
                ? _amlService.GetAmlAccumulatedSumsForEmployeesInListBetweenDates(employeeIds, firstDate, lastDate, transaction)
                : new Dictionary<DateTime, Dictionary<int, AmlAccumulatedSumsCargo>>();
            var calc = new AMLCalculationService(employeeIds, new List<int> { selectedSchema }, dateNow, amlTaskRunner, null);
            // This preview map is passed by ref into each per-position call, so entries added for
            // one position remain in it for the next.
            var acummulatedPreview = new Dictionary<int, Dictionary<long, Dictionary<DateTime, AmlAccumulatedSumsCargo>>>();

            // Uses the working length of the schema whose zone was chosen, which is originalSchema
            // when the selected schema is not a working schema.
            var workMinutesDouble = schemas[scheduleDay.SkjemaNr].SkjemaArbLengde.GetHoursAndMinutesAsDouble();
            foreach (var positionId in positionList)
            {
                try
                {
                    // Finds the employee by searching every employee's positions. If no one holds
                    // positionId, First throws, and the catch below skips this position.
                    var employee = positionDictionary.First(x => x.Value.AllPositions.Any(y => y.PositionId == positionId)).Value;
                    var employeePosition = employee.AllPositions.First(x => x.PositionId == positionId);
                    // HourlyRate is null for zero or negative wages. Status is an empty string
                    // without a shift, and null when there is a shift but no request from this
                    // position. Competences is empty when the skills map has no entry for the
                    // employee.
                    var substitution = new ShiftSubstitutionModel()
                    {
                        Name = employee.Name.Trim(),
                        EmployeeId = employee.EmployeeId,
                        PositionId = positionId.ToString(),
                        PositionDescription = employeePosition.Description,
                        HourlyRate = employeePosition.HourlyWage > 0 ? employeePosition.HourlyWage : null,
                        ExternalEmployeeId = employee.ExternalEmployeeId.ToString(),
                        DepartmentId = employeePosition.DepartmentId,
                        DepartmentName = departmentNames.FirstOrDefault(y => y.Key == employeePosition.DepartmentId).Value?.Trim() ?? "",
                        CanSendSms = !string.IsNullOrEmpty(employee.Phone),
                        IsAssigned = shiftId != null && shiftInitialState.IsApprovedFor(positionId),
                        ShiftId = shiftId != null ? shiftId.ToString() : "",
                        HasRequestedShift = shiftId != null && shiftInitialState.Requests.Any(x => x.PositionId == positionId),
                        Status = shiftId != null ? shiftInitialState.Requests.FirstOrDefault(x => x.PositionId == positionId)?.Status : "",
                        Competences = employeeSkillsMap.TryGetValue(employee.EmployeeId, out var employeeSkillIds)
                            ? employeeSkillIds.Select(x => new ShiftCompetenceModel { SubGroupId = x }).ToList()
                            : new List<ShiftCompetenceModel>(),
                        IsOnReserve = reservePositionsMap.Contains(positionId),
                        NextDayWorkModel = new SubstitutionWorkDayModel(),
                        SameDayWorkModel = null,
                        PreviousDayWorkModel = new SubstitutionWorkDayModel(),
                        HoursWorkedThisWeek = new ShiftRequestHourStateModel(),
                        OvertimeIn4Weeks = new ShiftRequestHourStateModel(),
                        OvertimeIn52Weeks = new ShiftRequestHourStateModel(),
                        OvertimeIn7Days = new ShiftRequestHourStateModel(),
                    };


                    // An employee with no current setups gets an empty list, and the helper
                    // chooses the setup from that list and the setup dictionary.
                    var setup = GetPositionAMLSetupOrDefault(employee, currentSetups.GetValueOrDefault(employee.EmployeeId, new List<EmployeeAMLSetupCargo>()), amlSetups);
                    var amlMonitoring = GetOrCalculateLatestAmlDataForEmployee(employee, setup, positionId, fromTime.Date,
                        acummulatedSums, calc, schemaDates, ref acummulatedPreview);
                    SetAmlDataForShiftRequestViewModel(setup, model.FromTime, model.ToTime, positionId, workMinutesDouble,
                        substitution,
                        positionSchemas, publishedShifts, skjemaSoner, schemas, amlMonitoring, includeAll,
                        listPeopleWorkingToday);
                    model.AvailableSubstitutions.Add(substitution);
                }
                catch (Exception e)
                {
                    // A failure for one position is logged and drops only that position, so the
                    // result can hold fewer substitutions than positionList.
                    Log.TraceCatch(
                        $"Failure managing positionid {positionId} to act as a member in list of substitutions", e);
                }
            }

            return model;
        }


        /// <summary>
        /// Passes the position list and date range to the SQL layer and runs the query inside the
        /// transaction wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<long, List<ShiftReserve>> ListShiftReserveDatesForPositionsInListOrAll(List<long> positionIds, DateTime fromDate, DateTime toDate,
            ITransactionHelper transaction) =>
            DataHelper.TransactionWrapper(transaction, t =>
                _shiftSqlDb.ListShiftReserveDatesForPositionsInListOrAll(positionIds, fromDate, toDate, t));
    }
}
