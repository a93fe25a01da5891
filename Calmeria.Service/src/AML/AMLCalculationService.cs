/*
 * Runs AML calculations for employees over a date window and returns or saves the resulting
 * accumulated sums. A constructor loads the employee and position maps once. It then fills
 * AmlCalculationGlobals with setups, schemes, calculation times, absence codes, assignments and
 * system settings, fetched in parallel. Every calculation method reads that shared state
 * afterwards, so construction must finish first. Each per-employee path picks a start date from
 * earlier results, setup assignments and assignment dates, gathers the employee's sums, results
 * and registrations, and hands them to an AMLCalculator. CalculateAll,
 * CalculateLatestEmployeeStates and CalculateMultipleWorkSchemes fan out over employees or rows
 * through the task handler and collect results in concurrent collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AMLCalculator;
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.WintidScheduler;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.AML
{
    /// <summary>
    /// The maps and globals are read from the data source only while constructing, or when
    /// InitializeMaps is called again. An existing instance does not see later changes to
    /// employees, setups or schemes.
    /// </summary>
    public class AMLCalculationService : AbstractService
    {
        #region Member variables and Constructors

        /// <summary>
        /// Eight weeks of seven days. It is both the default forward horizon from the current date
        /// and the extra span added after the last changed scheme date.
        /// </summary>
        private const int NumberOfDaysIn8Weeks = 56;
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AMLCalculationService));
        private readonly GrunndataService _grunndataService = new GrunndataService();
        private readonly OppsettService _oppsettService = new OppsettService();
        private readonly BeregningskjemaService _calculationSchemeService = new BeregningskjemaService();
        private readonly EmployeeService _employeeService = new EmployeeService();
        private readonly AnsattTilordningService _positionAssignmentService = new AnsattTilordningService();
        private readonly AMLService _amlService = new AMLService();
        private readonly FravaerskodeService _absenceCodeService = new FravaerskodeService();
        /// <summary>
        /// Extra scheme ids merged into the scheme id list, but only in the small-position branch
        /// of PopulateCalculationSchemeAndCalculationTimeLists. The main constructor replaces this
        /// empty list when a list is passed.
        /// </summary>
        private readonly List<int> _additionalSchemes = new List<int>();

        /// <summary>
        /// The first day not yet AML calculated, or today on the fake-data path. It starts the
        /// scheme lookup range and is the earliest explicit start date CalculateAll accepts.
        /// </summary>
        private DateTime _earliestDateForGlobalData;
        private readonly DateTime _currentDate;
        /// <summary>
        /// _currentDate plus 56 days. It ends the scheme lookup range and is the minimum
        /// calculation horizon in GetFutureDateForEndOfCalculation.
        /// </summary>
        private readonly DateTime _futureEndDate;
        /// <summary>
        /// When ids are passed in, this is that list as given, so it can hold ids with no entry in
        /// _employeeCargoMap. Those ids fail later in GetEmployeeFromCargoMapOrThrowException.
        /// </summary>
        private List<int> _employeeIdList;
        private Dictionary<int, EmployeeCargo> _employeeCargoMap;
        /// <summary>
        /// Every position id of every mapped employee, flattened. Its size picks the branch in
        /// PopulateCalculationSchemeAndCalculationTimeLists, and it bounds the future scheme
        /// lookup.
        /// </summary>
        private List<long> _positionIdList;

        /// <summary>
        /// Shared lookup data read by every calculation and built once during construction.
        /// AdjustStartDateWithDefaultSetup can still add entries to lists held inside its
        /// AmlSetupAssignmentsMap.
        /// </summary>
        public AMLCalculationGlobals AmlCalculationGlobals;
        private readonly bool _useLowerProccessorLoad;

        private readonly ITaskHandler _taskHandler;

        /// <summary>
        /// Receives progress messages: initialization start and end, then during CalculateAll one
        /// event per employee (plus one per failure) and a final summary.
        /// </summary>
        public event CalculationInfoEventHandler EventHandler;

        /// <summary>
        /// Calculates as of the given date for every employee, because a null id list makes
        /// InitializeMaps load all employees.
        /// </summary>
        public AMLCalculationService(DateTime currentDate) : this(null, null, currentDate)
        {
        }

        /// <summary>
        /// Uses today as the current date for the given employees.
        /// </summary>
        public AMLCalculationService(List<int> employeeIds) : this(employeeIds, null, null)
        {
        }

        public AMLCalculationService(List<int> employeeIds, DateTime? currentDate, ITaskHandler taskHandler)
            : this(employeeIds, null, currentDate, taskHandler)
        {
        }

        public AMLCalculationService(
            List<int> employeeIds = null,
            DateTime? currentDate = null,
            bool useLowerProcessorLoad = false,
            CalculationInfoEventHandler eventHandler = null)
            : this(employeeIds, null, currentDate, null, eventHandler, useLowerProcessorLoad)
        {
        }

        public AMLCalculationService(
            List<int> employeeIds = null,
            List<int> additionalSchemes = null,
            DateTime? currentDate = null,
            ITaskHandler taskWrapper = null,
            CalculationInfoEventHandler eventHandler = null,
            bool useLowerProcessorLoad = false)
        {
            Log.TraceEntry(new object[] {employeeIds, additionalSchemes, currentDate, taskWrapper, eventHandler, useLowerProcessorLoad});
            try
            {
                // The handler is attached before the first OnInfo call, so it also receives the
                // initializing message.
                if (eventHandler != null)
                {
                    EventHandler += eventHandler;
                }

                _useLowerProccessorLoad = useLowerProcessorLoad;
                var infoEventArgs = new CalculationInfoEventArgs(WinTid.InitializingData);
                OnInfo(infoEventArgs);
                // Fields the loaders read are set before InitializeMaps runs. _currentDate and
                // _futureEndDate bound the scheme and future-scheme queries, and
                // _additionalSchemes is merged into the scheme ids.
                _taskHandler = taskWrapper ?? new DefaultTaskHandler();
                _currentDate = currentDate ?? DateTime.Today;
                _futureEndDate = _currentDate.AddDays(NumberOfDaysIn8Weeks);
                _additionalSchemes = additionalSchemes ?? _additionalSchemes;

                // A null transaction makes InitializeMaps obtain its own and finalize it when
                // done.
                InitializeMaps(employeeIds, null);

                infoEventArgs = new CalculationInfoEventArgs(WinTid.FinishedInitializingData);
                OnInfo(infoEventArgs);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure initializing aml calc service", e);
                throw;
            }
        }

        /// <summary>
        /// Builds an instance for what-if calculations that uses only the listed schemes and one
        /// AML setup, without loading saved sums, assignments or calendars.
        /// </summary>
        public static AMLCalculationService ForFakeData(List<int> employeeIds, List<int> schemesUsed, int amlSetupId,
            ITransactionHelper transaction)
        {
            return new AMLCalculationService(employeeIds, schemesUsed, amlSetupId, transaction);
        }

        [Log]
        private AMLCalculationService(List<int> employeeIds, List<int> additionalSchemes, int amlSetupId, ITransactionHelper transaction)
        {
            // InitializeMaps is not called here. _employeeCargoMap is filled only for the given
            // ids, and the globals hold empty maps for sums, assignments, future schemes, absence
            // codes, calendars and shift plans.
            _taskHandler = new SerializedTaskHandler();
            _currentDate = DateTime.Today;
            _futureEndDate = _currentDate.AddDays(NumberOfDaysIn8Weeks);

            InitializeFakeMaps(employeeIds, additionalSchemes, amlSetupId, transaction);
        }

        /// <summary>
        /// employeeIds must not be null because Count is read directly; an empty list gives empty
        /// maps. A transaction the caller did not pass is owned here: it is aborted on failure and
        /// finalized in every case.
        /// </summary>
        internal void InitializeFakeMaps(List<int> employeeIds, List<int> schemeIds, int amlSetupId, ITransactionHelper transaction)
        {
            var t = transaction.GetTransactionObject();
            try
            {
                if (employeeIds.Count > 0)
                {
                    SetEmployeeMapsByIdList(employeeIds, t);
                }
                else
                {
                    _employeeCargoMap = new Dictionary<int, EmployeeCargo>();
                    _employeeIdList = new List<int>();
                }

                // Flattened from the mapped employees, so requested ids without a map entry
                // contribute no positions.
                _positionIdList = _employeeCargoMap.Values.SelectMany(x => x.AllPositionIds).ToList();
                // No history is loaded, so today serves as the earliest date for the scheme lookup
                // range.
                _earliestDateForGlobalData = DateTime.Today;
                AmlCalculationGlobals = GetFakeCalculationGlobals(employeeIds, schemeIds, amlSetupId, t);
            }
            catch
            {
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
        /// Loads employees first and the globals second, because GetCalculationGlobals reads
        /// _employeeIdList, _positionIdList and _earliestDateForGlobalData. As in
        /// InitializeFakeMaps, only a transaction obtained here is aborted or finalized here.
        /// </summary>
        internal void InitializeMaps(List<int> employeeIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {employeeIds, transaction});
            var t = transaction.GetTransactionObject();
            try
            {
                if (!employeeIds.IsNullOrEmpty())
                {
                    SetEmployeeMapsByIdList(employeeIds, t);
                }
                else
                {
                    _employeeCargoMap = _employeeService.ListAllEmployeeCargosWithPositions(t);
                    // The entry under key -999 is dropped before the id list is taken from the
                    // keys, so it is never part of an all-employee run.
                    _employeeCargoMap.Remove(-999);
                    _employeeIdList = _employeeCargoMap.Keys.ToList();
                }

                _positionIdList = _employeeCargoMap.Values.SelectMany(x => x.AllPositionIds).ToList();
                // Must be set before GetCalculationGlobals, because the scheme lookup in
                // PopulateCalculationSchemeAndCalculationTimeLists starts at this date.
                _earliestDateForGlobalData = _amlService.FindFirstDayNotAmlCalculated(t);
                AmlCalculationGlobals = GetCalculationGlobals();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error initializing mappings for calculationg employee", e);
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
        /// Above 1000 ids, every employee is loaded and filtered in memory through a hash set; up
        /// to 1000, the ids are sent to the query. Example: 1500 ids load all employees and keep
        /// those matching the 1500. _employeeIdList keeps the ids as given, including any that had
        /// no match.
        /// </summary>
        private void SetEmployeeMapsByIdList(List<int> employeeIds, ITransactionHelper t)
        {
            if (employeeIds.Count > 1000)
            {
                var employeeCargoMap = _employeeService.ListAllEmployeeCargosWithPositions(t);
                var employeeIdHashSet = employeeIds.ToHashSet();
                _employeeCargoMap = employeeCargoMap.Where(x => employeeIdHashSet.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);
            }
            else
            {
                _employeeCargoMap = _employeeService.ListEmployeeCargosWithPositionsFromListOfEmployeeIds(employeeIds, t);
            }

            _employeeIdList = employeeIds;
        }

        /// <summary>
        /// With no subscribers nothing happens. Handlers run on whichever thread raises the event,
        /// which in CalculateAll is the one running that employee's delegate.
        /// </summary>
        private void OnInfo(CalculationInfoEventArgs e)
        {
            EventHandler?.Invoke(this, e);
        }

        private Dictionary<int, DateTime> GetFirstDayNotAmlCalculatedMap()
        {
            // Above 1000 employees the service receives null instead of the id list, matching the
            // 1000-id threshold in SetEmployeeMapsByIdList.
            var employeeIds = _employeeIdList.Count <= 1000 ? _employeeIdList : null;

            return _amlService.FindFirstDayNotAmlCalculatedForEachEmployeeInList(employeeIds);
        }

        /// <summary>
        /// Groups the scheme deviations from _currentDate to 56 days later by AnsattNr, then by
        /// date. GetEmployeeData later keeps entries whose key is one of the employee's position
        /// ids. Two entries with the same AnsattNr and date make Dictionary.Add throw.
        /// </summary>
        private Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> GetFutureCalculationSchemesMap()
        {
            var futureEndDate = _currentDate.AddDays(NumberOfDaysIn8Weeks);
            var futureCalculationSchemesMap = new Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>>();
            var futureCalculationSchemes =
                _positionAssignmentService.GetCalculationSchemesInDateInterval(_positionIdList, new DateTimeInterval(_currentDate, futureEndDate, false), null);

            foreach (var calc in futureCalculationSchemes)
            {
                if (!futureCalculationSchemesMap.ContainsKey(calc.AnsattNr))
                {
                    futureCalculationSchemesMap.Add(calc.AnsattNr, new Dictionary<DateTime, AnsattAvvikKalenderCargo>());
                }

                futureCalculationSchemesMap[calc.AnsattNr].Add(calc.Dato, calc);
            }

            return futureCalculationSchemesMap;
        }

        /// <summary>
        /// Fetches only schemes, calculation times and the one requested setup; everything else is
        /// empty or a fixed value. Every employee gets today as the first not-calculated day. The
        /// default setup is the first in the dictionary, which is the requested one when it exists.
        /// Unlike GetCalculationGlobals, both loads receive the caller's transaction t.
        /// </summary>
        private AMLCalculationGlobals GetFakeCalculationGlobals(List<int> employeeIds, List<int> schemeList, int amlSetupId, ITransactionHelper t)
        {
            var timeDataOldest = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            var amlNotCalculatedMap = employeeIds.ToDictionary(x => x, x => DateTime.Today);
            Dictionary<int, AMLSetupCargo> setupDictionary = new Dictionary<int, AMLSetupCargo>();
            GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> 
                calculationSchemeList = null;
            Dictionary<int, List<CalculationTimesCargo>> calculationTimes = null;
            var numberOfFutureDaysToCalculate = 0;
            var amlNotificationsEnabled = false;
            // Fixed values on this path: no future days, notifications off, 120 warning minutes.
            var amlNotificationWarningMinutes = 120;

            var tasks = new List<Task>
            {
                _taskHandler.StartNew(() => PopulateCalculationSchemeAndCalculationTimeLists(schemeList, t, out calculationSchemeList, out calculationTimes)),
                _taskHandler.StartNew(() => PopulateAmlSetupsMap(new List<int> {amlSetupId}, t, out setupDictionary))
            };

            // Both tasks write the captured locals through out parameters, so the globals can only
            // be built after WaitAll.
            _taskHandler.WaitAll(tasks);

            return new AMLCalculationGlobals(setupDictionary, calculationSchemeList, calculationTimes, timeDataOldest, amlNotCalculatedMap,
                new Dictionary<int, AmlAccumulatedSumsCargo>(), new Dictionary<int, List<EmployeeAMLSetupCargo>>(), new Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>>(),
                numberOfFutureDaysToCalculate, amlNotificationsEnabled, amlNotificationWarningMinutes, new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(),
                new Dictionary<int, List<AnsattKalenderCargo>>(), new Dictionary<int, List<Cargo.ShiftPlan.EmployeeShiftPlanCargo>>(), setupDictionary.Values.FirstOrDefault());
        }

        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Transaction not passed as parallel requests aren't possible with it")]
        private AMLCalculationGlobals GetCalculationGlobals()
        {
            var timeDataOldest = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            Dictionary<int, AMLSetupCargo> setupDictionary = null;
            GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> 
                calculationSchemeList = null;
            GeneriskIdOgCargoListe<int, FravaerskodeCargo> 
                absenceCodesList = null;
            Dictionary<int, List<CalculationTimesCargo>> calculationTimes = null;
            Dictionary<int, DateTime> amlNotCalculatedMap = null;
            Dictionary<int, AmlAccumulatedSumsCargo> latestAmlSumsMap = null;
            Dictionary<int, List<EmployeeAMLSetupCargo>> amlSetupAssignmentsMap = null;
            Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> futureCalculationSchemesMap = null;
            Dictionary<wtSystemNokkelEnum, WtSystemCargo> wtSystemListe = null;
            Dictionary<int, List<AnsattKalenderCargo>> calendarAssignments = null;
            Dictionary<int, List<Cargo.ShiftPlan.EmployeeShiftPlanCargo>> shiftplanAssignments = null;

            // These defaults apply when the matching system key is missing. When a key is present,
            // int.TryParse overwrites the value, and text that does not parse leaves 0. So an
            // unparseable aml_notification_warning_minutes gives 0, not 120.
            var numberOfFutureDaysToCalculate = 0;
            var amlNotificationsEnabled = false;
            var amlNotificationWarningMinutes = 120;
            var tasks = new List<Task>
            {
                _taskHandler.StartNew(() =>
                    {
                        shiftplanAssignments = _positionAssignmentService.ListAllEmployeeShiftplans();
                    }),
                _taskHandler.StartNew(() =>
                    {
                        calendarAssignments = _positionAssignmentService.ListAllEmployeeCalendars();
                    }),
                _taskHandler.StartNew(() =>
                    {
                        futureCalculationSchemesMap = GetFutureCalculationSchemesMap();
                    }),
                _taskHandler.StartNew(() =>
                    {
                        amlSetupAssignmentsMap = _amlService.ListAmlSetupAssignmentsForEmployeeIds(_employeeIdList);
                    }),
                _taskHandler.StartNew(() =>
                    {
                        latestAmlSumsMap = _amlService.GetLatestCalculatedAmlResultsForEmployees(_employeeIdList);
                    }),
                _taskHandler.StartNew(() =>
                    {
                        amlNotCalculatedMap = GetFirstDayNotAmlCalculatedMap();
                    }),
                _taskHandler.StartNew(() =>
                    {
                        PopulateCalculationSchemeAndCalculationTimeLists(null, null, out calculationSchemeList, out calculationTimes);
                    }),
                _taskHandler.StartNew(() =>
                    {
                        PopulateAmlSetupsMap(null, null, out setupDictionary);
                    }),
                _taskHandler.StartNew(() =>
                    {
                        absenceCodesList = _absenceCodeService.ListAbsenceCode();
                    }),
                _taskHandler.StartNew(() =>
                    {
                        wtSystemListe = _grunndataService.ListAllWtSystemCargos();

                        if (wtSystemListe.ContainsKey(wtSystemNokkelEnum.time_data_oldest))
                        {
                            var timeDataOldestCargo = wtSystemListe[wtSystemNokkelEnum.time_data_oldest];
                            // ParseExact throws on any value not in exact yyyy-MM-dd form.
                            timeDataOldest = DateTime.ParseExact(timeDataOldestCargo.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        }

                        if (wtSystemListe.ContainsKey(wtSystemNokkelEnum.aml_future_days_to_calculate))
                        {
                            int.TryParse(wtSystemListe[wtSystemNokkelEnum.aml_future_days_to_calculate].Value, out numberOfFutureDaysToCalculate);
                        }

                        if (wtSystemListe.ContainsKey(wtSystemNokkelEnum.aml_notifications_enabled))
                        {
                            int amlOnlineGodkjenningsvarslingInt;
                            int.TryParse(wtSystemListe[wtSystemNokkelEnum.aml_notifications_enabled].Value, out amlOnlineGodkjenningsvarslingInt);

                            // Only the value 1 enables notifications; 0, other numbers or
                            // unparseable text leave them off.
                            if (amlOnlineGodkjenningsvarslingInt == 1)
                            {
                                amlNotificationsEnabled = true;
                            }
                        }

                        if (wtSystemListe.ContainsKey(wtSystemNokkelEnum.aml_notification_warning_minutes))
                        {
                            int.TryParse(wtSystemListe[wtSystemNokkelEnum.aml_notification_warning_minutes].Value,
                                out amlNotificationWarningMinutes);
                        }
                    })
            };

            // The globals constructor runs only after every task has finished writing its local.
            _taskHandler.WaitAll(tasks);

            return new AMLCalculationGlobals(setupDictionary, calculationSchemeList, calculationTimes, timeDataOldest, amlNotCalculatedMap, latestAmlSumsMap,
                amlSetupAssignmentsMap, futureCalculationSchemesMap, numberOfFutureDaysToCalculate, amlNotificationsEnabled, amlNotificationWarningMinutes,
                absenceCodesList, calendarAssignments, shiftplanAssignments);
        }

        /// <summary>
        /// GetCalculationGlobals passes setupIds and t as null. Dictionary.Add throws if two
        /// returned setups share a SetupId.
        /// </summary>
        private void PopulateAmlSetupsMap(List<int> setupIds, ITransactionHelper t, out Dictionary<int, AMLSetupCargo> amlSetupList)
        {
            amlSetupList = new Dictionary<int, AMLSetupCargo>();
            foreach (var amlSetup in _oppsettService.ListAmlSetups(setupIds, null, t))
            {
                amlSetupList.Add(amlSetup.SetupId, amlSetup);
            }
        }

        /// <summary>
        /// With at most 100 positions, the ids come from preProvidedSchemeList or, when that is
        /// null, from the schemes those positions use between _earliestDateForGlobalData and
        /// _futureEndDate, plus _additionalSchemes. With more than 100 positions,
        /// preProvidedSchemeList goes straight to ListCalculationSchemes, the times are fetched for
        /// the ids it returned, and _additionalSchemes is not merged. The times map is keyed by
        /// SchemaNr.
        /// </summary>
        private void PopulateCalculationSchemeAndCalculationTimeLists(List<int> preProvidedSchemeList, ITransactionHelper transaction, out GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> calculationSchemeList,
            out Dictionary<int, List<CalculationTimesCargo>> calculationTimes)
        {
            calculationSchemeList = null;
            calculationTimes = null;
            try
            {
                BeregningsskjemaListe schemaList;
                if (_positionIdList.Count <= 100)
                {
                    var schemaIdList = preProvidedSchemeList ?? _calculationSchemeService.ListSchemesUsedByEmployeesInDateRange(_positionIdList, _earliestDateForGlobalData, _futureEndDate, transaction);
                    // Union also removes duplicate ids. Example: used schemes 3 and 5 plus
                    // additional 5 and 7 give 3, 5, 7.
                    schemaIdList = schemaIdList.Union(_additionalSchemes).ToList();
                    schemaList = _calculationSchemeService.ListCalculationSchemes(schemaIdList, transaction);

                    calculationTimes = _calculationSchemeService.ListCalculationTimesCargos(schemaIdList, transaction)
                        .GroupBy(t => t.SchemaNr)
                        .ToDictionary(t => t.Key, t => t.ToList());

                    Log.Debug($"Found {calculationTimes.Count} scheme ID's.");
                }
                else
                {
                    schemaList = _calculationSchemeService.ListCalculationSchemes(preProvidedSchemeList, transaction);
                    var schemeIds = schemaList.Select(s => s.Key).ToList();

                    calculationTimes = _calculationSchemeService.ListCalculationTimesCargos(schemeIds, transaction)
                        .GroupBy(t => t.SchemaNr)
                        .ToDictionary(t => t.Key, t => t.ToList());
                    Log.Debug($"Listing Beregningskjema times gave us {calculationTimes.Count} entries");
                }

                // Both branches end here, filling relations on the scheme list after the times map
                // is built.
                calculationSchemeList = _calculationSchemeService.PopulateRelationsOnCalculationFormList(schemaList, false, transaction);
                Log.Debug($"Listing Beregningskjema gave us {schemaList?.Count} entries");
            }
            catch (Exception e)
            {
                Log.Error("Exception while retrieving schemes.", e);
                throw;
            }
        }

        [Log]
        private DateTime GetStartDateForCalculationAndEmployeeAmlSetupMap(EmployeeCargo employeeCargo, DateTime initialStartDate, out List<EmployeeAMLSetupCargo> employeeSetupsForTheRestOfThePeriod)
        {
            DateTime sanitizedStartDate;

            try
            {
                var firstDayNotAmlCalculatedMap = AmlCalculationGlobals.AmlFirstNotCalculatedDayMap
                                                                       .ContainsKey(employeeCargo.EmployeeId)
                    ? AmlCalculationGlobals.AmlFirstNotCalculatedDayMap[employeeCargo.EmployeeId]
                    : PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

                sanitizedStartDate = DateTimeHelper.MinOfDatesWithMinValueForWintid(initialStartDate, firstDayNotAmlCalculatedMap);

                if (AmlCalculationGlobals.LatestAmlSumsMap.TryGetValue(employeeCargo.EmployeeId, out var latestAmlCalculation))
                {
                    var nextDayAfterLastAmlCalculatedDate = latestAmlCalculation.CalculatedDate.AddDays(1);
                    sanitizedStartDate = DateTimeHelper.MinOfDatesWithMinValueForWintid(sanitizedStartDate, nextDayAfterLastAmlCalculatedDate);
                }
                else
                {
                    sanitizedStartDate = DateTimeHelper.MinOfDatesWithMinValueForWintid(sanitizedStartDate, AmlCalculationGlobals.DefaultAmlSetup.StartDateAdjustedByWeekStartDay);
                }

                var employeeAmlSetupList = AmlCalculationGlobals.AmlSetupAssignmentsMap.TryGetValue(employeeCargo.EmployeeId, out var setupAssignments)
                    ? setupAssignments
                    : new List<EmployeeAMLSetupCargo>();
                // May add the default setup as an assignment to employeeAmlSetupList, so the
                // ordered copy below is taken after this call.
                var earliestSetupDate = AdjustStartDateWithDefaultSetup(employeeAmlSetupList, employeeCargo.EmployeeId);
                var employeeAmlSetupListOrdered = employeeAmlSetupList.OrderBy(x => x.SetupFromDate).ToList();

                sanitizedStartDate = DateTimeHelper.MaxOfDates(sanitizedStartDate, earliestSetupDate, false);

                var currentActiveAssignment = employeeCargo;
                sanitizedStartDate = DateTimeHelper.MaxOfDates(sanitizedStartDate, currentActiveAssignment.StartDate, false);

                var earliestDatePositionDate = employeeCargo.AllPositions.Min(x => x.StartDate);
                sanitizedStartDate = DateTimeHelper.MaxOfDates(sanitizedStartDate, earliestDatePositionDate, false);

                var earliestCalendarOrShiftplanDate = GetEarliestCalendarOrShiftplanAssignmentDate(employeeCargo.EmployeeId);
                sanitizedStartDate = DateTimeHelper.MaxOfDates(sanitizedStartDate, earliestCalendarOrShiftplanDate, false);
                sanitizedStartDate = DateTimeHelper.MaxOfDates(sanitizedStartDate, AmlCalculationGlobals.TimeDataOldest, false);

                // Needs an assignment covering the start date, either bounded or open-ended from
                // an earlier date. Without one, the employee is skipped by returning the Wintid
                // maximum date and a null list. CalculateChangeOfWorkSchemes then sees an end
                // before the start and returns an empty list.
                var employeeAmlSetupAssignments = employeeAmlSetupListOrdered.LastOrDefault(r =>
                    r.SetupFromDate <= sanitizedStartDate && r.SetupToDate >= sanitizedStartDate || r.SetupFromDate <= sanitizedStartDate && r.IsOpenEnded);
                if (employeeAmlSetupAssignments == null || employeeAmlSetupAssignments.SetupFromDate > sanitizedStartDate && employeeAmlSetupAssignments.IsOpenEnded)
                {
                    Log.Warn($"Unable to find employee aml setup with correct start date, will not calculate employee: {currentActiveAssignment.EmployeeId}");
                    employeeSetupsForTheRestOfThePeriod = null;
                    return PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
                }

                // The setups from the start date onward are later passed to GetSetupAtStartDate
                // and into EmployeeData.
                employeeSetupsForTheRestOfThePeriod = GetEmployeeAmlSetupsStartingFromDate(sanitizedStartDate, employeeAmlSetupListOrdered);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure getting start date of calculation for employee", e);
                throw;
            }

            return sanitizedStartDate;
        }

        /// <summary>
        /// Adds the default setup, with no end date passed, when the employee has no assignments or
        /// all start after the default's adjusted start; then returns the earliest assignment
        /// start. The list passed in is, for an employee with assignments, the one held in
        /// AmlSetupAssignmentsMap, so a later call finds the entry and adds nothing more. Example:
        /// assignments from day 40 and default start day 1 add a default entry and return day 1.
        /// </summary>
        private DateTime AdjustStartDateWithDefaultSetup(List<EmployeeAMLSetupCargo> employeeAmlSetupList, int employeeId)
        {
            if (employeeAmlSetupList.Count == 0 || employeeAmlSetupList.Min(x => x.SetupFromDate) > AmlCalculationGlobals.DefaultAmlSetup.StartDateAdjustedByWeekStartDay)
            {
                employeeAmlSetupList.Add(new EmployeeAMLSetupCargo(employeeId, AmlCalculationGlobals.DefaultAmlSetup.SetupId,
                    AmlCalculationGlobals.DefaultAmlSetup.StartDateAdjustedByWeekStartDay, null));
            }

            return employeeAmlSetupList.Min(x => x.SetupFromDate);
        }

        /// <summary>
        /// Returns the earlier of the first calendar and first shift plan assignment dates. It
        /// throws when the result is still the Wintid minimum, as when the employee has neither
        /// kind of assignment. That makes the start date lookup, and so the employee's calculation,
        /// fail.
        /// </summary>
        private DateTime GetEarliestCalendarOrShiftplanAssignmentDate(int employeeId)
        {
            var earliestShiftplanAssignmentDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            var earliestCalendarAssignmentDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

            if (AmlCalculationGlobals.CalendarAssignments.TryGetValue(employeeId, out var calendarAssignments))
            {
                earliestCalendarAssignmentDate = calendarAssignments.Min(x => x.KalenderFraDato);
            }

            if (AmlCalculationGlobals.ShiftplanAssignments.TryGetValue(employeeId, out var shiftplanningAssignment))
            {
                earliestShiftplanAssignmentDate = shiftplanningAssignment.Min(x => x.StartDate);
            }

            var earliestCalendarDatetime = DateTimeHelper.MinOfDatesWithMinValueForWintid(earliestShiftplanAssignmentDate, earliestCalendarAssignmentDate);
            if (earliestCalendarDatetime == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                throw new WinTidApplicationException("Employee does not have any calendar or shiftplan assignments") {ResourceName = "NoCalendarOrShiftPlanAssignments"};
            }

            return earliestCalendarDatetime;
        }

        /// <summary>
        /// Builds the setups in force from startDate on, in this order. First comes the last
        /// open-ended assignment begun by startDate, or else the first assignment begun by then.
        /// Next comes the last bounded assignment covering startDate. Last comes every assignment
        /// starting on or after startDate, in list order. First throws when nothing begins by
        /// startDate, a case the start date lookup rules out before calling.
        /// </summary>
        private static List<EmployeeAMLSetupCargo> GetEmployeeAmlSetupsStartingFromDate(DateTime startDate, List<EmployeeAMLSetupCargo> employeeAmlSetupList)
        {
            var employeeAmlSetupHistory = new List<EmployeeAMLSetupCargo>();
            var previousActiveAssignments = employeeAmlSetupList.LastOrDefault(r => r.SetupFromDate <= startDate && r.IsOpenEnded);
            employeeAmlSetupHistory.Add(previousActiveAssignments ?? employeeAmlSetupList.First(r => r.SetupFromDate <= startDate));
            var previousOutOfDateRange = employeeAmlSetupList.LastOrDefault(r => r.SetupFromDate <= startDate && r.SetupToDate >= startDate && !r.IsOpenEnded);

            if (previousOutOfDateRange != null)
            {
                employeeAmlSetupHistory.Add(previousOutOfDateRange);
            }

            foreach (var setup in employeeAmlSetupList)
            {
                if (setup.SetupFromDate >= startDate)
                {
                    employeeAmlSetupHistory.Add(setup);
                }
            }

            return employeeAmlSetupHistory;
        }

        /// <summary>
        /// Collects everything the calculator needs for one employee. The 8-week period start comes
        /// from the setup valid on startDate, and the registrations reach back to it. Only future
        /// scheme entries keyed by one of the employee's position ids are kept. useFakeDataMap
        /// leaves sums, results and registrations empty. calculateCurrentState reads sums for the
        /// setup's whole current period.
        /// </summary>
        private EmployeeData GetEmployeeData(EmployeeCargo employeeCargo, DateTime startDate, List<EmployeeAMLSetupCargo> employeeAmlSetupList, ITransactionHelper t, bool useFakeDataMap = false, bool calculateCurrentState = false)
        {
            var setupOnStartDate = GetSetupAtStartDate(startDate, employeeAmlSetupList);
            var startDateFor8WeeksPeriod = AMLCalculator.WeaCalculatorHelper.GetStartOfCurrentPeriod(setupOnStartDate, startDate, 8);
            var employeeDataMap = GetEmployeeDataMaps(employeeCargo.EmployeeId, startDate, setupOnStartDate, 
                employeeCargo.AllPositionIds, startDateFor8WeeksPeriod, useFakeDataMap, calculateCurrentState, t);

            var futureCalculationSchemesMap = AmlCalculationGlobals.FutureCalculationSchemesMap
                .Where(x => employeeCargo.AllPositionIds.Contains(x.Key))
                .ToDictionary(x => x.Key, y => y.Value);

            return new EmployeeData(employeeCargo, employeeDataMap.lastCalculatedSums, employeeDataMap.registrationsList, futureCalculationSchemesMap, employeeAmlSetupList, employeeDataMap.resultsList);
        }

        /// <summary>
        /// A bounded assignment covering startDate wins over an open-ended one begun earlier. The
        /// setup id must be present in SetupDictionary, or the indexer throws.
        /// </summary>
        private AMLSetupCargo GetSetupAtStartDate(DateTime startDate, List<EmployeeAMLSetupCargo> employeeAmlSetupList)
        {
            var setup = employeeAmlSetupList.LastOrDefault(r => r.SetupFromDate <= startDate && r.SetupToDate >= startDate && !r.IsOpenEnded)
                        ?? employeeAmlSetupList.LastOrDefault(r => r.SetupFromDate <= startDate && r.IsOpenEnded);

            return AmlCalculationGlobals.SetupDictionary[setup.AMLSetupId];
        }

        /// <summary>
        /// Without fake data and without current state, the sums read span 8 days before startDate
        /// up to startDate. Results are read from the setup's adjusted start to _currentDate,
        /// grouped by date, and copied into new cargos holding only AnsattNr, Dato and
        /// NumberOfWorkhours.
        /// </summary>
        private EmployeeDataMap GetEmployeeDataMaps(int employeeId, DateTime startDate, AMLSetupCargo setupOnStartDate, List<long> employeePositions, DateTime startDateFor8WeeksPeriod, bool useFakeData, bool calculateCurrentState, ITransactionHelper t)
        {
            var employeeDataMap = new EmployeeDataMap
            {
                lastCalculatedSums = new Dictionary<DateTime, AmlAccumulatedSumsCargo>(),
                registrationsList = new Dictionary<DateTime, List<RegistreringCargo>>(),
                resultsList = new Dictionary<DateTime, List<AnsattDatoResultaterCargo>>()
            };

            if (useFakeData)
            {
                employeeDataMap.lastCalculatedSums = new Dictionary<DateTime, AmlAccumulatedSumsCargo>();
            }
            else
            {
                employeeDataMap.lastCalculatedSums = calculateCurrentState
                    ? GetWeaSumsForCurrentSetup(employeeId, startDate, setupOnStartDate, t)
                    : _amlService.GetAmlAccumulatedSumsForEmployeesBetweenDates(employeeId, new DateTimeInterval(startDate.AddDays(-8), startDate, false), t);
            }

            var resultList =
                useFakeData ? new List<AnsattDatoResultaterCargo>() : _amlService.ListResultsForPositions(employeePositions, new DateTimeInterval(setupOnStartDate.StartDateAdjustedByWeekStartDay, _currentDate, false), t);

            employeeDataMap.resultsList = resultList.GroupBy(x => x.Dato).ToDictionary(x => x.Key,
                x => x.Select(y => new AnsattDatoResultaterCargo {AnsattNr = y.AnsattNr, Dato = y.Dato, NumberOfWorkhours = y.NumberOfWorkhours}).ToList());

            employeeDataMap.registrationsList = useFakeData
                ? new Dictionary<DateTime, List<RegistreringCargo>>()
                : PopulateRegistrationsList(startDateFor8WeeksPeriod, _currentDate, employeePositions, t);

            return employeeDataMap;
        }

        /// <summary>
        /// Uses a 26-week period when the setup says so and 52 weeks otherwise. It reads the sums
        /// saved for this setup from that period's start.
        /// </summary>
        private Dictionary<DateTime, AmlAccumulatedSumsCargo> GetWeaSumsForCurrentSetup(int employeeId, DateTime startDate, AMLSetupCargo setup, ITransactionHelper t)
        {
            var setupPeriodWeeks = AMLCalculator.WeaCalculatorHelper.Is26WeeksPeriod(setup) ? 26 : 52;
            var startOfCurrentPeriod = AMLCalculator.WeaCalculatorHelper.GetStartOfCurrentPeriod(setup, startDate, setupPeriodWeeks);
            return _amlService.GetAmlAccumulatedSumsForEmployeesBetweenDatesForSetup(employeeId, setup.SetupId, startOfCurrentPeriod, t);
        }

        /// <summary>
        /// Reads all-day absences and in and out registrations from 8 days before startDate through
        /// today. A registration is dropped when its date lies inside an all-day absence found
        /// under its PositionId in the map keyed by AnsattNr. The rest are grouped by date before
        /// the B1/B5 pairs are removed. Example: startDate day 20 reads from day 12.
        /// </summary>
        public Dictionary<DateTime, List<RegistreringCargo>> PopulateRegistrationsList(DateTime startDate, DateTime today, List<long> positionList, ITransactionHelper t)
        {
            Log.TraceEntry(new object[] {startDate, today, positionList, t});
            try
            {
                var absenceService = new FravaersPlanService();
                var initialDateForRegistrationsAndAbsence = startDate.AddDays(-8);
                var absences = absenceService.ListAbsencePlansForPositionsInInterval(positionList, initialDateForRegistrationsAndAbsence, today, t, true);
                var absencesMap = absences.Where(x => x.IsAllDayAbsence).GroupBy(x => x.AnsattNr)
                    .ToDictionary(x => x.Key, x => x.Select(y => new DateTimeInterval(y.FraDato, y.TilDato, false)).ToList());
                var registrations =_amlService.ListInAndOutRegistrationsBetweenDates(positionList, new DateTimeInterval(initialDateForRegistrationsAndAbsence, today, false), t);

                var originalRegistrations = registrations
                    .Where(x => !(absencesMap.TryGetValue(x.PositionId, out var sortedIntervalForEmployee) && DateTimeHelper.DateExistsInsideAnyIntervalInList(sortedIntervalForEmployee, x.Dato)))
                    .GroupBy(x => x.Dato)
                    .ToDictionary(x => x.Key, x => x.Select(y => y).ToList());

                RemoveRegistrationsThatStartWithAbsenceOut(originalRegistrations);

                Log.TraceExit(originalRegistrations);
                return originalRegistrations;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure populating registrations list for employee", e);
                throw;
            }
        }

        /// <summary>
        /// On each date, takes the first B1 and the first B5. Both are removed only when the
        /// difference has zero days, hours and minutes and exactly one second, and the B5's absence
        /// code is known with OppdaterNormaltid other than 1. Example: B1 at 08:00:00 and B5 at
        /// 08:00:01 with such a code are both dropped. A B5 at 08:00:02, or an unknown code, keeps
        /// both. The lists change in place; the dictionary's keys do not.
        /// </summary>
        private void RemoveRegistrationsThatStartWithAbsenceOut(Dictionary<DateTime, List<RegistreringCargo>> originalRegistrations)
        {
            foreach (var registrations in originalRegistrations)
            {
                var b1 = registrations.Value.Find(x => x.RegistrationType == "B1");
                if (b1 == null)
                {
                    continue;
                }

                var b5 = registrations.Value.Find(x => x.RegistrationType == "B5");

                if (b5 == null)
                {
                    continue;
                }

                var timeDifference = b5.RegistrationDateAndTime - b1.RegistrationDateAndTime;
                if (timeDifference.Seconds != 1 || timeDifference.Hours != 0 || timeDifference.Minutes != 0 ||
                    timeDifference.Days != 0)
                {
                    continue;
                }

                var b5AbsenceCode = b5.RegistrationAbsenceCode;
                if (AmlCalculationGlobals.AllAbsenceCodes.TryGetValue(b5AbsenceCode, out var absenceCodeCargo) &&
                    absenceCodeCargo.OppdaterNormaltid != 1)
                {
                    registrations.Value.Remove(b1);
                    registrations.Value.Remove(b5);
                }
            }
        }

        /// <summary>
        /// Rejects a null or empty scheme list and any list holding the Wintid minimum or maximum
        /// as a date. Callers take Min and Max of the keys as the calculation range.
        /// </summary>
        private void ValidateSchemeList(Dictionary<DateTime, int> schemeList)
        {
            bool isValid = true;

            if (schemeList == null || schemeList.Count == 0)
            {
                isValid = false;
            }

            if (isValid &&
                (schemeList.ContainsKey(PublicConstants.DATETIME_MAXVALUE_FOR_WINTID()) ||
                 schemeList.ContainsKey(PublicConstants.DATETIME_MINVALUE_FOR_WINTID())))
            {
                isValid = false;
            }

            if (!isValid)
            {
                throw new InvalidOperationException("Tried to change employee schemes with invalid scheme parameters");
            }
        }

        public List<AmlAccumulatedSumsCargo> CalculateChangeOfWorkSchemes(int employeeId, long? positionId,
            Dictionary<DateTime, int> schemeList)
        {
            return CalculateChangeOfWorkSchemes(employeeId, positionId, schemeList, null);
        }

        [Log]
        internal List<AmlAccumulatedSumsCargo> CalculateChangeOfWorkSchemes(int employeeId, long? positionId,
            Dictionary<DateTime, int> schemeList, ITransactionHelper transaction)
        {
            return transaction.TransactionWrapper(t =>
            {
                if (!positionId.HasValue)
                {
                    throw new InvalidOperationException("Positon id must exist in order to calculate change of work schemes.");
                }

                var employeeCargo = GetEmployeeFromCargoMapOrThrowException(employeeId);
                ValidateSchemeList(schemeList);

                // ValidateSchemeList has already ensured the list is non-empty, so Min and Max
                // cannot fail on an empty sequence.
                var initialStartDate = schemeList.Min(d => d.Key);
                var tempEndDate = schemeList.Max(d => d.Key);

                var startDate = GetStartDateForCalculationAndEmployeeAmlSetupMap(employeeCargo, initialStartDate, out var employeeAmlSetupList);

                tempEndDate = GetFutureDateConsideringEmployeeEndDate(employeeCargo, tempEndDate.AddDays(NumberOfDaysIn8Weeks));

                // An employee skipped by the start date lookup has the Wintid maximum as start, so
                // the first test fails and an empty list is returned.
                if (tempEndDate >= startDate && IsEmployeeWorkingInInterval(employeeCargo, startDate, tempEndDate))
                {
                    var employeeData = GetEmployeeData(employeeCargo, startDate, employeeAmlSetupList, t);
                    var amlCalculator = new AMLCalculator.AMLCalculator(AmlCalculationGlobals, employeeData, startDate, tempEndDate);

                    amlCalculator.ReplaceFutureWorkSchemes(schemeList, positionId.Value);

                    return amlCalculator.CalculateDays(startDate, tempEndDate)
                        .Where(d => d.Key >= initialStartDate)
                        .ToDictionary(d => d.Key, d => d.Value)
                        .Values.ToList();
                }

                return new List<AmlAccumulatedSumsCargo>();
            });
        }

        [Log]
        public Dictionary<DateTime, AmlAccumulatedSumsCargo> CalculateSchemeListWithCustomAmlSetup(int employeeId, long? positionId, Dictionary<DateTime, int> schemeList, int amlSetupId)
        {
            return CalculateSchemeListWithCustomAmlSetup(employeeId, positionId, schemeList, amlSetupId, null);
        }

        [Log]
        internal Dictionary<DateTime, AmlAccumulatedSumsCargo> CalculateSchemeListWithCustomAmlSetup(int employeeId, long? positionId, Dictionary<DateTime, int> schemeList, int amlSetupId, ITransactionHelper transaction)
        {
            return transaction.TransactionWrapper(t =>
            {
                if (!positionId.HasValue)
                {
                    throw new InvalidOperationException("Position id must exist in order to calculate change of work schemes.");
                }

                var employeeCargo = GetEmployeeFromCargoMapOrThrowException(employeeId);
                ValidateSchemeList(schemeList);

                var startDate = schemeList.Min(d => d.Key);
                var endDate = schemeList.Max(d => d.Key);
                var employeeAmlSetupList = CreateFakeAMLSetupAssignments(amlSetupId, employeeId, startDate, endDate);

                if (endDate >= startDate && IsEmployeeWorkingInInterval(employeeCargo, startDate, endDate))
                {
                    var useFakeData = true;
                    var employeeData = GetEmployeeData(employeeCargo, startDate, employeeAmlSetupList, t, useFakeData);
                    var amlCalculator = new AMLCalculator.AMLCalculator(AmlCalculationGlobals, employeeData, startDate, endDate);

                    amlCalculator.ReplaceFutureWorkSchemes(schemeList, positionId.Value, useFakeData);

                    return amlCalculator.CalculateDays(startDate, endDate)
                                        .Where(d => d.Key >= startDate)
                                        .ToDictionary(d => d.Key, d => d.Value);
                }

                return new Dictionary<DateTime, AmlAccumulatedSumsCargo>();
            });
        }

        /// <summary>
        /// Returns the same assignment object once for each day from startDate to endDate. It
        /// starts at DateTime.MinValue so it begins before any start date. Example: days 1 to 5
        /// give five references to one object. No SetupToDate is set.
        /// </summary>
        private List<EmployeeAMLSetupCargo> CreateFakeAMLSetupAssignments(int amlSetupId, int employeeId, DateTime startDate, DateTime endDate)
        {
            var setup = new EmployeeAMLSetupCargo
            {
                AMLSetupId = amlSetupId,
                EmployeeId = employeeId,
                SetupFromDate = DateTime.MinValue
            };

            var employeeSetupList = new List<EmployeeAMLSetupCargo>();
            for (var date = startDate; date <= endDate; date = date.AddDays(1))
            {
                employeeSetupList.Add(setup);
            }

            return employeeSetupList;
        }

        private List<ResultsOnCurrentDateFromCalculation> CalculateCurrentResultTodayForEmployeeAllPositions(
            EmployeeCargo employeeCargo, DateTime currentTime, CalculationManager calculationManager, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {employeeCargo, currentTime, transaction});
            return transaction.TransactionWrapper(t =>
            {
                var resultList = new List<ResultsOnCurrentDateFromCalculation>();

                // We assume that they may have > 1 position at any time, as they may start at  another position before ending on their current one
                var employeePositionIdsValidFromDate =
                    employeeCargo.AllPositions.GetPositionsBetweenDates(currentTime.Date, currentTime.Date).Select(x => x.PositionId).ToList();
                if (!employeePositionIdsValidFromDate.Any())
                {
                    throw new InvalidOperationException($"Employee with id {employeeCargo.ExternalEmployeeId} has no position on the date");
                }

                if (calculationManager == null)
                {
                    calculationManager = new CalculationManager(employeePositionIdsValidFromDate.ToList(), currentTime.Date, null, false, _taskHandler);
                }

                foreach (var positionId in employeePositionIdsValidFromDate)
                {
                    var position = calculationManager.CalculateCurrentStatus(positionId, currentTime);
                    if (position != null)
                    {
                        resultList.Add(position);
                    }
                }

                return resultList.OrderBy(x => x.WorkStart).ToList();
            });
        }

        [Log]
        public Dictionary<int, AMLOnlineCalculationResult> CalculateLatestEmployeeStates(List<int> employeeIds,
            DateTime currentTime)
        {
            var results = new ConcurrentDictionary<int, AMLOnlineCalculationResult>();

            var allPositions = _employeeCargoMap.Values
                .SelectMany(x => x.AllPositions)
                .Where(x => !x.IsDeleted && x.IsActiveOn(currentTime))
                .Select(x => x.PositionId).ToList();

            var calculationService = new CalculationManager(allPositions, currentTime.Date, null, false, _taskHandler);

            _taskHandler.ParallelForeach(employeeIds, employeeId =>
                {
                    try
                    {
                        var employeeResult = this.CalculateLatestEmployeeState(employeeId, currentTime, calculationService);
                        results[employeeId] = employeeResult;
                    }
                    catch (Exception)
                    {
                    }
                }
            );

            return results.ToDictionary(x => x.Key, x => x.Value);
        }

        [Log]
        public AMLOnlineCalculationResult CalculateLatestEmployeeState(int employeeId, DateTime currentTime, CalculationManager calculationManager = null)
        {
            return DataHelper.TransactionWrapper(null, t =>
            {
                var employeeCargo = GetEmployeeFromCargoMapOrThrowException(employeeId);
                var currentDate = currentTime.Date;

                var endDate = GetFutureDateConsideringEmployeeEndDate(employeeCargo, currentDate.AddDays(NumberOfDaysIn8Weeks));
                var startDate = GetStartDateForCalculationAndEmployeeAmlSetupMap(employeeCargo, currentDate, out var employeeAmlSetupList);

                var currentDayResults =
                    CalculateCurrentResultTodayForEmployeeAllPositions(employeeCargo, currentTime, calculationManager, t);
                if (!IsEmployeeWorkingInInterval(employeeCargo, startDate, endDate))
                {
                    throw new InvalidOperationException("Trying to calculate an employee that is not working during aml calculation period");
                }

                var employeeData = GetEmployeeData(employeeCargo, startDate, employeeAmlSetupList, t, calculateCurrentState:true);
                var amlCalculator = new AMLCalculator.AMLCalculator(AmlCalculationGlobals, employeeData, startDate, currentDayResults, endDate, currentDate);
                var aggregatedResults = amlCalculator.CalculateDays(startDate, endDate);
                if (!aggregatedResults.TryGetValue(currentDate, out var aggregatedResult))
                {
                    throw new InvalidOperationException("Expected employee to have AML Results on the day but found none, calculation or its provided dates are incorrect");
                }

                var amlSetup = AmlCalculationGlobals.SetupDictionary[aggregatedResult.SetupId];
                var latestStates = amlCalculator.CalculateLatestEmployeeState(currentTime, amlSetup, aggregatedResults);
                return latestStates;
            });
        }

        /// <summary>
        /// Takes the latest sanitized end among positions starting by futureEndDate, then returns
        /// the earliest of that, the employee's sanitized end and futureEndDate. Enumerable.Max
        /// throws when no position starts by futureEndDate. Example: horizon day 80, position
        /// ending day 60 and employee end day 70 give day 60.
        /// </summary>
        private DateTime GetFutureDateConsideringEmployeeEndDate(EmployeeCargo employeeCargo, DateTime futureEndDate)
        {
            var latestPositionStartDate = employeeCargo.AllPositions.Where(x => x.StartDate <= futureEndDate).Max(x => x.SanitizedEndDate);
            return DateTimeHelper.MinOfDates(DateTimeHelper.MinOfDates(latestPositionStartDate, employeeCargo.SanitizedEndDate, false), futureEndDate, false);
        }

        /// <summary>
        /// Uses the later of the constructor horizon (_currentDate plus 56) and currentDate plus
        /// the configured future days, then caps it by the employment end. Example: with 90
        /// configured days and currentDate equal to _currentDate, day 90 wins over day 56; with 0,
        /// day 56 is used.
        /// </summary>
        public DateTime GetFutureDateForEndOfCalculation(EmployeeCargo employee, DateTime currentDate)
        {
            var futureEndDate = currentDate.AddDays(AmlCalculationGlobals.NumberOfFutureDaysToCalculate);
            var endDate = DateTimeHelper.MaxOfDates(_futureEndDate, futureEndDate, false);
            endDate = GetFutureDateConsideringEmployeeEndDate(employee, endDate);

            return endDate;
        }

        public List<AmlAccumulatedSumsCargo> CalculateEmployee(int employeeId, DateTime startDate)
        {
            return CalculateEmployee(employeeId, startDate, null);
        }

        /// <summary>
        /// Calculates one employee from the sanitized start to the end from
        /// GetFutureDateForEndOfCalculation, and saves the sums in the same transaction. An
        /// employee not working at both ends gets an empty list and nothing is saved. Only a
        /// transaction obtained here is aborted on failure and finalized.
        /// </summary>
        internal List<AmlAccumulatedSumsCargo> CalculateEmployee(int employeeId, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {employeeId, startDate, transaction});
            var t = transaction.GetTransactionObject();

            try
            {
                var employeeCargo = GetEmployeeFromCargoMapOrThrowException(employeeId);
                var realStartDate = GetStartDateForCalculationAndEmployeeAmlSetupMap(employeeCargo, startDate, out var employeeAmlSetupList);

                // Employee data is gathered before the working check, so its reads run even for
                // employees who are then skipped.
                var employeeData = GetEmployeeData(employeeCargo, realStartDate, employeeAmlSetupList, t);
                var endDate = GetFutureDateForEndOfCalculation(employeeCargo, _currentDate.Date);

                if (!IsEmployeeWorkingInInterval(employeeCargo, realStartDate, endDate))
                {
                    return new List<AmlAccumulatedSumsCargo>();
                }

                var amlCalculator = new AMLCalculator.AMLCalculator(AmlCalculationGlobals, employeeData, realStartDate, endDate);

                var amlResultsList = amlCalculator.CalculateDays(realStartDate, endDate).Values.ToList();
                _amlService.SaveAMLSumsForEmployee(employeeId, amlResultsList, t);

                Log.TraceExit(amlResultsList);
                return amlResultsList;
            }
            catch (Exception e)
            {
                Log.TraceCatch(
                    $"Error during AML calculation for employee {employeeId} with specified startdate {startDate}. Aborting AML calculation of this employee.", e);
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

        private EmployeeCargo GetEmployeeFromCargoMapOrThrowException(int employeeId)
        {
            if (!_employeeCargoMap.TryGetValue(employeeId, out var employeeCargo))
            {
                throw new InvalidOperationException($"Tried calculating employeeId {employeeId} that doesnt exist in the maps");
            }

            return employeeCargo;
        }

        /// <summary>
        /// Both ends are checked for employment before the order check, so a reversed interval
        /// throws only when the employee and a position are employed on both dates.
        /// </summary>
        private bool IsEmployeeWorkingInInterval(EmployeeCargo employeeCargo, DateTime fromDate, DateTime toDate)
        {
            if (!employeeCargo.EmployeAndAnyPositionIsEmployedOnDate(fromDate))
            {
                Log.Debug("Employee " + employeeCargo.Name + " not working on the designated AML calculation start date " + fromDate.ToShortDateString() +
                           " and is therefore skipped");

                return false;
            }

            if (!employeeCargo.EmployeAndAnyPositionIsEmployedOnDate(toDate))
            {
                Log.Debug("Employee " + employeeCargo.Name + " not working on the designated AML calculation end date " + toDate.ToShortDateString() +
                           " and is therefore skipped");

                return false;
            }

            if (fromDate > toDate)
            {
                throw new InvalidOperationException("AML calculation for " + employeeCargo.Name + " from " + fromDate.ToShortDateString() + " to " +
                                                    toDate.ToShortDateString() + " interval is messed up");
            }

            return true;
        }

        private void ValidateCalculateAllInputs(DateTime? date)
        {
            if (AmlCalculationGlobals == null)
            {
                throw new WinTidApplicationException("AmlCalculationGlobals is null, cannot calculate all.");
            }

            // The date is compared only when given; CalculateAll's default, the day before
            // _currentDate, is not checked against _earliestDateForGlobalData.
            if (date != null && date < _earliestDateForGlobalData)
            {
                throw new WinTidApplicationException(
                    $"Unable to calculate from specified date ({date}) which is earlier than the earliest date we have data for ({_earliestDateForGlobalData})");
            }
        }

        public (ConcurrentBag<KeyValuePair<int, List<AmlAccumulatedSumsCargo>>> List,
            ConcurrentBag<KeyValuePair<int, Exception>> FailedCalculations)
            CalculateAll(DateTime? startDate = null)
        {
            Log.TraceEntry(new object[] {startDate});

            try
            {
                ValidateCalculateAllInputs(startDate);

                long errorCount = 0;
                long okCount = 0;
                // The default start is the day before _currentDate.
                // GetStartDateForCalculationAndEmployeeAmlSetupMap may still move it earlier or
                // later for each employee.
                var sanitizedStartDate = startDate ?? _currentDate.AddDays(-1);
                var exceptionList = new ConcurrentBag<KeyValuePair<int, Exception>>();
                var completedList = new ConcurrentBag<KeyValuePair<int, List<AmlAccumulatedSumsCargo>>>();
                var infoEventArgs = new CalculationInfoEventArgs(WinTid.Calculating);
                OnInfo(infoEventArgs);

                _taskHandler.ParallelForeach(_employeeIdList, employeeId =>
                {
                    Log.Debug($"Beginning calculating employee {employeeId}");

                    // failedCount holds the ok count: the value read here, or the incremented
                    // value after a success. It is the first number in the progress message.
                    var failedCount = Interlocked.Read(ref okCount);
                    long currentFailedCount;
                    try
                    {
                        var amlResults = CalculateEmployee(employeeId, sanitizedStartDate);
                        failedCount = Interlocked.Increment(ref okCount);
                        completedList.Add(new KeyValuePair<int, List<AmlAccumulatedSumsCargo>>(employeeId, amlResults));
                        currentFailedCount = Interlocked.Read(ref errorCount);
                    }
                    catch (Exception e)
                    {
                        exceptionList.Add(new KeyValuePair<int, Exception>(employeeId, e));
                        currentFailedCount = Interlocked.Increment(ref errorCount);
                        Log.Warn($"Failed to calculate employee {employeeId}", e);

                        var failedArgs = new CalculationInfoEventArgs($"Error while calculating employee {employeeId}: {e}", (int) okCount,
                            (int) currentFailedCount, _employeeIdList.Count, ProgressEventType.FailedOnePart);
                        OnInfo(failedArgs);
                    }

                    Log.Debug($"Completed calculating employee {employeeId}");
                    var progressArgs = new CalculationInfoEventArgs(
                        string.Format(WinTid.CalculatedXOutOfYEmployeesInProgress, failedCount,
                            _employeeIdList.Count, currentFailedCount), (int) failedCount, (int) currentFailedCount, _employeeIdList.Count,
                        ProgressEventType.FinishedOnePart);
                    OnInfo(progressArgs);
                });

                // Reports the totals read after ParallelForeach returns.
                infoEventArgs = new CalculationInfoEventArgs(
                    string.Format(WinTid.CalculatedXOutOfYEmployeesInProgress, okCount, _employeeIdList.Count, errorCount),
                    (int) okCount, (int) errorCount, _employeeIdList.Count, ProgressEventType.FinishedCompletely);
                OnInfo(infoEventArgs);
                Log.TraceExit((completedList, exceptionList));
                return (completedList, exceptionList);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure calculating all aml results", e);
                throw;
            }
        }

        [Log]
        public ConcurrentBag<WorkScheduleRowForAml> CalculateMultipleWorkSchemes(List<WorkScheduleRowForAml> rows,
            Dictionary<int, int> shiftTypeSchemeIds, int amlSetupId)
        {
            if (AmlCalculationGlobals == null)
            {
                throw new WinTidApplicationException("AmlCalculationGlobals is null, cannot calculate work schemes.");
            }

            ConcurrentBag<WorkScheduleRowForAml> completedList = new ConcurrentBag<WorkScheduleRowForAml>();
            _taskHandler.ParallelForeach(rows, row =>
            {
                row = CalculateWorkScheduleRow(row, shiftTypeSchemeIds, amlSetupId);
                completedList.Add(row);
            });
            return completedList;
        }

        /// <summary>
        /// Lays the row's shift days on dates from the current Monday and maps each day's first
        /// shift type to a scheme. The mapped dates are calculated with
        /// CalculateSchemeListWithCustomAmlSetup, and every day in the row gets its AML info. The
        /// row then keeps only days with at least one violation. A row with no usable day is
        /// returned unchanged.
        /// </summary>
        private WorkScheduleRowForAml CalculateWorkScheduleRow(WorkScheduleRowForAml row, Dictionary<int, int> shiftTypeSchemeIds, int amlSetupId)
        {
            var datesAndWorkScheduleDays = GetDatesAndWorkScheduleDays(row);

            if (datesAndWorkScheduleDays.Count == 0)
            {
                return row;
            }

            // Index 0 always exists because GetDatesAndWorkScheduleDays keeps only days with at
            // least one shift type. Example: if only type 4 maps to a scheme, a day with types 9
            // and 4 is dropped, since its first type is 9.
            var dateSchemeIds = datesAndWorkScheduleDays
                .Where(x => shiftTypeSchemeIds.ContainsKey(x.Value.ShiftTypeIds[0]))
                .ToDictionary(
                dayAndWorkScheduleDay => dayAndWorkScheduleDay.Key,
                dayAndWorkScheduleDay => shiftTypeSchemeIds[dayAndWorkScheduleDay.Value.ShiftTypeIds[0]]);

            var filteredDatesAndDaysToUse = datesAndWorkScheduleDays
                .Where(x => dateSchemeIds.ContainsKey(x.Key))
                .ToDictionary(x => x.Key, x => x.Value);

            if (filteredDatesAndDaysToUse.Count == 0)
            {
                return row;
            }

            var amlResults = CalculateSchemeListWithCustomAmlSetup(row.EmployeeId, row.PositionId, dateSchemeIds, amlSetupId, null);
            row.Days.ForEach(day => day.SetAmlInfo(amlResults, filteredDatesAndDaysToUse));

            // Days with null AmlInfo, null violations or no violations are removed.
            row.Days = row.Days.Where(day => day?.AmlInfo?.Violations?.Any() == true).ToList();
            return row;
        }

        private Dictionary<DateTime, WorkScheduleDayForAml> GetDatesAndWorkScheduleDays(WorkScheduleRowForAml row)
        {
            // The branch is chosen from the first day alone and then applied to every day. Days
            // without shift types are left out, and two days landing on the same date make
            // ToDictionary throw.
            var startDate = TimeProvider.CurrentTime.Today().MondayOfSameWeek();

            if (row.Days.Count == 0)
            {
                return new Dictionary<DateTime, WorkScheduleDayForAml>();
            }

            if (row.Days[0].OverviewData != null)
            {
                var orderedWorkScheduleDaysWithShifts = row.Days
                    .Where(day => day.ShiftTypeIds.Count > 0).OrderBy(day => day.OverviewData.Date);

                // Falls back to default only when no day has shifts, in which case the dictionary
                // is empty and the value is never read.
                var previousDay = orderedWorkScheduleDaysWithShifts.FirstOrDefault()?.OverviewData.Date ?? default;

                var datesAndWorkScheduleDays = orderedWorkScheduleDaysWithShifts
                    .ToDictionary(day =>
                        {
                            // The overview branch maps each shift day onto a date relative to the
                            // Monday of the current week, keeping the gaps between the original
                            // dates. previousDay holds the current day's date, so the first day
                            // gets an offset of 0 and lands on Monday, and a day exactly one
                            // later lands on the next date. Example: shift dates 10th and 13th
                            // give Monday and Monday plus 3.
                            var dayDifference = (int) (day.OverviewData.Date - previousDay).TotalDays;
                            startDate = startDate.AddDays(dayDifference);
                            var date = startDate;
                            previousDay = day.OverviewData.Date;
                            return date;
                        },
                        day => day);
                return datesAndWorkScheduleDays;
            }
            else
            {
                var orderedWorkScheduleDaysWithShifts = row.Days
                    .Where(day => day.ShiftTypeIds.Count > 0).OrderBy(day => day.TemplateData.DayNr);

                // Falls back to 1 only when no day has shifts, in which case the dictionary is
                // empty and the value is never read.
                var previousDayNr = orderedWorkScheduleDaysWithShifts.FirstOrDefault()?.TemplateData.DayNr ?? 1;

                var datesAndWorkScheduleDays = orderedWorkScheduleDaysWithShifts
                    .ToDictionary(day =>
                        {
                            // Template days are placed by their DayNr distance from the previous
                            // shift day. Example: DayNr 1, 2 and 5 map to Monday, Tuesday and
                            // Friday. Like the overview branch, previousDayNr holds the current
                            // DayNr, so the first day gets an offset of 0 from Monday.
                            var dayDifference = day.TemplateData.DayNr - previousDayNr;
                            startDate = startDate.AddDays(dayDifference);
                            var date = startDate;
                            previousDayNr = day.TemplateData.DayNr;
                            return date;
                        },
                        day => day);
                return datesAndWorkScheduleDays;
            }
        }

        /// <summary>
        /// Holds the three maps GetEmployeeDataMaps builds for GetEmployeeData.
        /// </summary>
        private class EmployeeDataMap
        {
            public Dictionary<DateTime, AmlAccumulatedSumsCargo> lastCalculatedSums;

            public Dictionary<DateTime, List<AnsattDatoResultaterCargo>> resultsList;

            public Dictionary<DateTime, List<RegistreringCargo>> registrationsList;
        }

        #endregion
    }
}
