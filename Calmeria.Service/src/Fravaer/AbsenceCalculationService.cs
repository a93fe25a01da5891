/*
 * Recalculates stored absence results (sick leave, vacation and vacation without pay) for an
 * employee's positions up to yesterday and writes them back, and can also recalculate vacation
 * balances on their own. There are two entry paths: a manual one that takes an initial date, and a
 * scheduler one that receives its settings from the caller. Both work out how far back to start by
 * chaining queries for uncalculated days, calculated absences, sick periods and planned absences.
 * Both then load planned absences, daily results and calculation schemes from that date, run
 * NorwegianAbsenceCalculation, delete stored calculated absence from the start date, save the new
 * rows and the employee, and mark the positions as calculated. Each method takes an optional
 * transaction. With null, it opens its own, aborts it on failure and finalizes it at the end. With
 * a transaction passed in, it leaves abort and finalize to the caller, which is how the nested
 * calls share one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Resultat;
using Calmeria.DataAccess;
using Calmeria.DataAccess.AbsenceCheck;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Ansatt;
using SupportLibrary.Helpers;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Fravaer
{
    /// <summary>
    /// Each instance builds its own service and data-access objects in the constructor. Only the
    /// static logger, the constant keys and the key list are shared between instances.
    /// </summary>
    public class AbsenceCalculationService : AbstractService
    {
        /*Constants for vacation and vacation without pay*/
        private const string VacationKey = "ferie_kode";
        /// <summary>
        /// Key of the vacation-without-pay code in the system-value mappings. GetVacationCodes
        /// treats it as a vacation code, and GetAllSickCodes excludes it from the sick codes.
        /// </summary>
        private const string VacationWithoutPay = "vacation_without_pay";
        /// <summary>
        /// GetAllSickCodes does not exclude this key, so a numeric value stored under it ends up
        /// among the sick codes used by the scheduler path.
        /// </summary>
        private const string ExpectantSickKey = "avventende_syk_kode";
        /// <summary>
        /// GetAllSickCodes excludes this key by name, so its value never becomes a sick code even
        /// if it parses as a number.
        /// </summary>
        private const string VacationYearStart = "ferie_aar_start";
        /*Constants for treatment days */
        private const string TreatmentDaysKey = "TreatmentDaysCode";
        /// <summary>
        /// Shared trace logger; every method below logs its entry, exit and caught exceptions
        /// through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (AbsenceCalculationService));
        /// <summary>
        /// Keys requested from the system-value table by GetAbsenceCodeMappings. GetAllSickCodes
        /// treats every returned key other than the vacation, vacation-without-pay and
        /// vacation-year-start keys as a sick code, so a new key added here would add its numeric
        /// value to the sick codes.
        /// </summary>
        private static readonly List<string> WtSystemMappingList = new List<string>
                                                                  {
                                                                      VacationKey,
                                                                      ExpectantSickKey,
                                                                      VacationYearStart,
                                                                      VacationWithoutPay,
                                                                      TreatmentDaysKey
                                                                  };

        /// <summary>
        /// Per-instance collaborators set once in the constructor. Some helpers further down create
        /// their own FravaerSqlDB instead of using _absenceSqlDb.
        /// </summary>
        private readonly ResultatService _resultService;
        private readonly FravaerSqlDB _absenceSqlDb;
        private readonly FravaerService _absenceService;
        private readonly FravaerskodeService _absenceCodeService;
        private readonly GrunndataService _baseDataService;
        private readonly EmployeeService _employeeService;
        private readonly FravaersSjekkService _absenceCheckService;

        public AbsenceCalculationService()
        {
            _resultService = new ResultatService();
            _employeeService = new EmployeeService();
            _absenceSqlDb = new FravaerSqlDB();
            _absenceService = new FravaerService();
            _absenceCodeService = new FravaerskodeService();
            _baseDataService = new GrunndataService();
            _absenceCheckService = new FravaersSjekkService();
        }

        /// <summary>
        /// Passing null makes the inner overload open, finalize and, on failure, abort its own
        /// transaction.
        /// </summary>
        public static List<WtSystemCargo> GetAbsenceCodeMappings()
        {
            return GetAbsenceCodeMappings(null);
        }

        /// <summary>
        /// Reads the mapping values for the keys in WtSystemMappingList. The list returned here is
        /// what the code-list helpers and NorwegianAbsenceCalculation work from.
        /// </summary>
        internal static List<WtSystemCargo> GetAbsenceCodeMappings(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            List<WtSystemCargo> wtSystemCargoList = null;

            // With a null transaction this returns a transaction owned by this method. Otherwise
            // the caller's transaction is used, and only the owner aborts or finalizes it.
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            var absenceCheckSqlDb = new AbsenceCheckSqlDb();

            try
            {
                wtSystemCargoList = absenceCheckSqlDb.GetAbsenceWtSystemValues(WtSystemMappingList, transactionObject);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("En feil oppsto ved henting av systemverdier", exp);
                // Only a transaction opened here is aborted; a caller's transaction is left for
                // the caller. The exception is rethrown unchanged in both cases.
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                // The finally block runs after success and after an abort alike. It closes only a
                // transaction opened by this method, then traces the result, which is null if the
                // query threw.
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }

                Log.TraceExit(wtSystemCargoList);
            }
            return wtSystemCargoList;
        }

        /// <summary>
        /// Builds the deduplicated sick-code list used by CalculateAbsence. It combines the
        /// sick-leave codes from AbsenceCheckHelper, the treatment-days code when one is
        /// configured, and the self-declared codes.
        /// </summary>
        private List<int> GetSickCodesList(Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargoList,
                                           List<WtSystemCargo> wtSystemCargoList, List<int> selfDeclaredSickCodes,
                                           List<int> sickLeaveCodes)
        {
            // The helper gets both the mappings and the doctor sick-leave table codes; the
            // returned list is then extended in place.
            List<int> allSickCodes = AbsenceCheckHelper.GetAllSickLeaveCodes(wtSystemCargoList, sickLeaveCodes);
            int treatmentDaysCode = AbsenceCheckHelper.GetTreatmentDaysCode(wtSystemCargoList);
            /*The absence code for treatment days as a sick code, used in absence calculation*/
            if (treatmentDaysCode != -1)
            {
                // GetTreatmentDaysCode returns -1 when no code can be found, so the treatment code
                // is added only when a real one exists.
                allSickCodes.Add(treatmentDaysCode);
            }
            allSickCodes.AddRange(selfDeclaredSickCodes);
            // Removes overlaps between the sources. For example, helper codes 10 and 12, treatment
            // code 15 and self-declared codes 12 and 20 give 10, 12, 15 and 20.
            return allSickCodes.Distinct().ToList();
        }

        /// <summary>
        /// Moves the start date back across sick and planned absences that cover it. Each step
        /// queries with the date found so far, so a sick period reaching further back can also pull
        /// in a planned absence that overlaps that earlier day.
        /// </summary>
        private DateTime GetStartDateSick(List<long> positionsList, DateTime initialStartDate, List<int> allSickCodes,
                                          List<int> vacationCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, initialStartDate, allSickCodes, vacationCodes, transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime startDate = initialStartDate;
            try
            {
                // First step: the start of a stored calculated sick absence, as decided in
                // GetStartDateFromCalculatedSickAbsence.
                startDate = GetStartDateFromCalculatedSickAbsence(positionsList, initialStartDate, allSickCodes,
                                                                  transactionObject);
                // Second step: a registered sick absence with one of the given codes that includes
                // the date found so far. It is combined with the running date through
                // MinOfDatesWithMinValueForWintid.
                DateTime startDatoSick = _absenceSqlDb.GetSickAbsenceThatIncludesDate(positionsList, allSickCodes,
                                                                                      startDate, transactionObject);
                startDate = DateTimeHelper.MinOfDatesWithMinValueForWintid(startDate, startDatoSick);
                // Third step: a planned absence with a vacation code that includes the date found
                // so far, combined the same way.
                DateTime startDatoPlanned = _absenceSqlDb.GetPlannedAbsenceThatIncludesDate(positionsList,
                                                                                            vacationCodes, startDate,
                                                                                            transactionObject);
                startDate = DateTimeHelper.MinOfDatesWithMinValueForWintid(startDate, startDatoPlanned);
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            // Unlike the other helpers, the exit is traced after the finally block, so it is not
            // logged when an exception is rethrown.
            Log.TraceExit(startDate);

            return startDate;
        }

        /// <summary>
        /// Finds where stored calculated sick absence begins. It prefers the earliest stored sick
        /// absence and falls back to the latest calculated sick absence found for the initial date.
        /// </summary>
        private DateTime GetStartDateFromCalculatedSickAbsence(List<long> positionsList, DateTime initialStartDate,
                                                               List<int> allSickCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, initialStartDate, allSickCodes, transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime startDate = initialStartDate;
            try
            {
                BeregnetFravaerCargo firstCalculatedSickAbsence = _absenceSqlDb.GetFirstSickAbsence(positionsList,
                                                                                                    allSickCodes,
                                                                                                    transactionObject);
                // A first sick absence flagged as initial is ignored, so the date moves here only
                // when the earliest stored sick absence is not an initial one.
                if (firstCalculatedSickAbsence != null && !firstCalculatedSickAbsence.IsInitialSickAbsence)
                {
                    startDate = firstCalculatedSickAbsence.FravaerFraDato;
                }
                // Reached when no usable first sick absence was found, or when its start equals
                // the initial date. The latest calculated sick absence for that date then supplies
                // the start if one exists; otherwise the initial date is returned.
                if (startDate == initialStartDate)
                {
                    BeregnetFravaerCargo calculatedSickAbsence = GetSickAbsenceStartDato(positionsList, startDate,
                                                                                         transactionObject);
                    if (calculatedSickAbsence != null)
                    {
                        startDate = calculatedSickAbsence.FravaerFraDato;
                    }
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(startDate);

            return startDate;
        }

        /// <summary>
        /// Works out the first day to recalculate. It chains three sources, each fed the date found
        /// so far: the first day not yet calculated, calculated absences covering the date, and the
        /// sick and planned-absence search.
        /// </summary>
        protected DateTime GetCalculationStartDate(List<long> positionsList, DateTime initialStartDate,
                                                   List<int> allSickCodes, List<int> vacationCodes,
                                                   ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, initialStartDate, allSickCodes, vacationCodes, transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            DateTime startDate = initialStartDate;
            try
            {
                // Combines the first day not yet absence-calculated with the caller's date.
                startDate = DateTimeHelper.MinOfDatesWithMinValueForWintid(
                    _absenceService.FindFirstDayNotAbsenceCalculated(positionsList, transactionObject), startDate);
                // Any calculated absence covering the date found so far can pull the start back to
                // that absence's first day.
                startDate = DateTimeHelper.MinOfDatesWithMinValueForWintid(
                    GetCalculatedAbsenceStartDate(positionsList, startDate, transactionObject), startDate);
                // Runs the sick and planned-absence search from the date found so far, so earlier
                // absences reached through the previous steps are followed as well.
                startDate = DateTimeHelper.MinOfDatesWithMinValueForWintid(
                    GetStartDateSick(positionsList, startDate, allSickCodes, vacationCodes, transactionObject),
                    startDate);
                // If the chain ends on the system minimum date, the caller's original date is used
                // instead, so the minimum never becomes the calculation start.
                if (startDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    startDate = initialStartDate;
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit(startDate);
            }
            return startDate;
        }

        /// <summary>
        /// Runs in its own transaction. The caller supplies the settings, absence codes, holidays
        /// and mappings, so these are not read again per employee.
        /// </summary>
        public void CalculateAbsenceFromScheduler(EmployeeCargo employee, List<EmployeePositionCargo> positionsList,
                                                  string locale,
                                                  Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargoList,
                                                  int vacationCategory, int vacationWithoutPayCategory,
                                                  GeneriskIdOgCargoListe<int, FravaerskodeCargo> absenceCodeCargos,
                                                  RelationCargoList<HolidaysCargo> holidaysInPeriod,
                                                  List<WtSystemCargo> wtSystemCargoList)
        {
            CalculateAbsenceFromScheduler(employee, positionsList, locale, absenceCheckCargoList, vacationCategory,
                                          vacationWithoutPayCategory, absenceCodeCargos, holidaysInPeriod,
                                          wtSystemCargoList, null);
        }

        /// <summary>
        /// Recalculates absence from the earliest pending point found in the stored data. When
        /// nothing is pending, it either recalculates yesterday only or runs only the
        /// vacation-transfer balance update. Results are written in the order delete, save, mark as
        /// calculated.
        /// </summary>
        internal void CalculateAbsenceFromScheduler(EmployeeCargo employee,
                                                    List<EmployeePositionCargo> employeePositionsList, string locale,
                                                    Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargoList
                                                    , int vacationCategory, int vacationWithoutPayCategory,
                                                    GeneriskIdOgCargoListe<int, FravaerskodeCargo> absenceCodeCargos,
                                                    RelationCargoList<HolidaysCargo> holidaysInPeriod,
                                                    List<WtSystemCargo> wtSystemCargoList, ITransactionHelper transaction)
        {
            Log.TraceEntry(employee, employeePositionsList, locale, absenceCheckCargoList, vacationCategory,
                           vacationWithoutPayCategory, absenceCodeCargos, holidaysInPeriod, wtSystemCargoList,
                           transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            // Overwritten inside the try before it is used.
            var startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            // Every window read below ends yesterday.
            var endDate = TimeProvider.CurrentTime.Today().AddDays(-1);
            List<DagligResultatTabellCargo> dailyResultList = null;
            try
            {
                List<int> selfDeclaredSickList =
                    _absenceCheckService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, transactionObject);
                List<int> sickLeaveCodesList =
                    _absenceCheckService.ListMultipleAbsenceCodes(AbsenceTableEnum.SickByDoctor,
                                                                  transactionObject);

                // Only the position ids are used by the queries that follow.
                List<long> positionsList = employeePositionsList.Select(pos => pos.PositionId).ToList();
           
                // Unlike CalculateAbsence, the sick codes here come from GetAllSickCodes. It takes
                // every numeric mapping value outside the vacation keys plus both sick-code
                // tables, without removing duplicates.
                List<int> allSickCodes = GetAllSickCodes(wtSystemCargoList, selfDeclaredSickList, sickLeaveCodesList);
                // Vacation and vacation-without-pay codes, parsed directly from the mappings.
                List<int> allVacationCodes = GetVacationCodes(wtSystemCargoList);

                /*Datoen for et dokument uten opptjening styrer hvor langt bakover i tid vi må gå for å finne starten på en sykmelding*/
                var oldestDatoForDocumentWithoutEarnings = SetMaxDateIfNeeded(
                    GetOldestDateForSickleaveWithoutAccumulatedDays(positionsList, wtSystemCargoList,
                                                                    selfDeclaredSickList,
                                                                    sickLeaveCodesList, transactionObject));
                // SetMaxDateIfNeeded turns a minimum-date result from either query into the
                // maximum date, so an empty result never wins the comparison below.
                var datoIkkeBeregnetFad = SetMaxDateIfNeeded(
                    _absenceSqlDb.FindFirstDayNotAbsenceCalculated(positionsList, transactionObject));
                // Takes the earlier of the two dates. For example, no sick document (maximum) and
                // a first uncalculated day on day 9 give day 9. If both are empty, the start stays
                // at the maximum, which means nothing is pending.
                startDate = oldestDatoForDocumentWithoutEarnings < datoIkkeBeregnetFad
                                ? oldestDatoForDocumentWithoutEarnings
                                : datoIkkeBeregnetFad;

                // Read before the branch because both the vacation reset and the full calculation
                // use it.
                List<DagligResultatTabellCargo> vacationsListCurrentVacationYear =
                    GetVacationResultsFromStartOfVacationYear(wtSystemCargoList, positionsList, transactionObject);

                // Nothing is pending, so only yesterday is inspected.
                if (startDate == PublicConstants.DATETIME_MAXVALUE_FOR_WINTID())
                {
                    // Yesterday's calculated day still holds absence, so yesterday alone is
                    // recalculated by the block below.
                    if (CheckIfCalculatedDayContainsAbsence(positionsList, endDate, transactionObject))
                    {
                        startDate = endDate;
                    }
                    else
                    {
                        // Nothing to recalculate; only the vacation-transfer balance update runs,
                        // and no absence rows are written.
                        ResetVacationBalanceAfterVacationTransfer(employee, positionsList, vacationCategory,
                                                                  vacationWithoutPayCategory, endDate, wtSystemCargoList,
                                                                  vacationsListCurrentVacationYear, transactionObject);
                    }
                }
                // Runs for any real start date, including the yesterday case set just above.
                if (startDate != PublicConstants.DATETIME_MAXVALUE_FOR_WINTID())
                {
                    List<VacationHoursBalanceCargo> vacationBalanceForVacationCategory = null;
                    List<VacationHoursBalanceCargo> vacationWithoutPayBalanceHours = null;

                    // The start can move further back through the chained queries in
                    // GetCalculationStartDate.
                    startDate = GetCalculationStartDate(positionsList, startDate, allSickCodes, allVacationCodes,
                                                        transactionObject);
                    // Both lists were just set to null, so these checks reduce to the category
                    // being positive. A category of zero or less leaves its balance null for the
                    // calculation.
                    if (vacationCategory > 0 && vacationBalanceForVacationCategory == null)
                    {
                        vacationBalanceForVacationCategory = GetLatestVacationBalanceHours(positionsList,
                                                                                           vacationCategory,
                                                                                           transactionObject);
                    }
                    if (vacationWithoutPayCategory > 0 && vacationWithoutPayBalanceHours == null)
                    {
                        vacationWithoutPayBalanceHours = GetLatestVacationBalanceHours(positionsList,
                                                                                       vacationWithoutPayCategory,
                                                                                       transactionObject);
                    }

                    // Calculation schemes per position for the current window, keyed by position
                    // id.
                    Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> calculationSchemeList =
                        _resultService.ListCalculationSchemesForPosition(positionsList,
                                                                         new DateTimeInterval(startDate, endDate, false),
                                                                         transactionObject);

                    // Planned absences are listed up to today, one day past the calculation end.
                    List<AnsattPlanlagtFravaerCargo> ansattPlanlagtFravaerList =
                        _absenceService.ListPlanlagteFravaer(positionsList, startDate, TimeProvider.CurrentTime.Today(),
                                                             false, transactionObject);

                    // The first entry is taken as the earliest. If it begins before the start, the
                    // start moves back to it and the schemes are reloaded for the wider window so
                    // both cover the same days.
                    if (ansattPlanlagtFravaerList.Count > 0 &&
                        ansattPlanlagtFravaerList[0].FromDate < startDate)
                    {
                        startDate = ansattPlanlagtFravaerList[0].FromDate;
                        calculationSchemeList =
                            _resultService.ListCalculationSchemesForPosition(positionsList,
                                                                             new DateTimeInterval(startDate, endDate, false),
                                                                             transactionObject);
                    }

                    // Daily results are read only after the final start is known, so they match
                    // the scheme window.
                    dailyResultList = _resultService.ListDagligResultat(positionsList,
                                                                        new
                                                                            DateTimeInterval
                                                                            (startDate,
                                                                             endDate,
                                                                             false),
                                                                        transactionObject);

                    // Produces the new calculated rows and the updated employee; nothing is
                    // written until the steps below.
                    var calculatedAbsences = new NorwegianAbsenceCalculation(ansattPlanlagtFravaerList, dailyResultList,
                                                                             absenceCodeCargos, wtSystemCargoList,
                                                                             absenceCheckCargoList, holidaysInPeriod,
                                                                             calculationSchemeList, employee,
                                                                             vacationBalanceForVacationCategory,
                                                                             vacationWithoutPayBalanceHours,
                                                                             vacationsListCurrentVacationYear,
                                                                             selfDeclaredSickList, sickLeaveCodesList,
                                                                             endDate).CalculateAbsence();

                    // Stored calculated absence is cleared from the start date first, so the
                    // recalculated range replaces it rather than sitting beside it.
                    DeleteCalculatedAbsence(positionsList, startDate, transactionObject);
                    // Saves the new rows and then the employee cargo returned by the calculation.
                    UpdateAbsenceResults(calculatedAbsences, transactionObject);

                    // Marks the positions as calculated from the start date once the results are
                    // stored, in the same transaction.
                    SetAbsenceCalculatedForPositions(positionsList, startDate, transactionObject);
                }

                return;
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Recalculates vacation balances for an employee whose vacation transfer happened last
        /// year, then saves the employee. No absence rows are written.
        /// </summary>
        internal void ResetVacationBalanceAfterVacationTransfer(EmployeeCargo employee, List<long> positionsList,
                                                                int vacationCategory, int vacationWithoutPayCategory,
                                                                DateTime endDate,
                                                                List<WtSystemCargo> wtSystemCargoList,
                                                                List<DagligResultatTabellCargo>
                                                                    vacationsListCurrentVacationYear,
                                                                ITransactionHelper transaction)
        {
            Log.TraceEntry(employee, positionsList, vacationCategory, vacationWithoutPayCategory, endDate,
                           wtSystemCargoList, transaction);
            List<VacationHoursBalanceCargo> vacationBalanceForVacationCategory = null;
            List<VacationHoursBalanceCargo> vacationWithoutPayBalanceHours = null;
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            // The calendar year before today; it is compared with the employee's transfer year and
            // used to start the daily-result window.
            int lastYear =TimeProvider.CurrentTime.Today().Year - 1;
            try
            {
                // Only an employee whose transfer year is last year is processed; otherwise
                // nothing beyond tracing happens.
                if (employee.VacationTransferYear == lastYear)
                {
                    if (vacationCategory > 0)
                    {
                        vacationBalanceForVacationCategory =
                            GetLatestVacationBalanceHours(positionsList, vacationCategory, transactionObject);
                    }
                    if (vacationWithoutPayCategory > 0)
                    {
                        vacationWithoutPayBalanceHours = GetLatestVacationBalanceHours(positionsList,
                                                                                       vacationWithoutPayCategory,
                                                                                       transactionObject);
                    }

                    // Keeps balance rows dated before the current year. The result is null only
                    // when the vacation category is not positive, because the filter otherwise
                    // returns a list, possibly empty.
                    var vacationBalances = vacationBalanceForVacationCategory?.Where(
                        x => x.Date.Year < TimeProvider.CurrentTime.Today().Year).ToList();
                    /*Check if vacation transfer year exist in DAGLIG_RESULTAT to know if vacation transfer happened before for this year*/
                    bool vacationTransferExistInDailyResult =
                        _resultService.ListDagligResultat(positionsList, 
                                                          new DateTimeInterval(new DateTime(lastYear,1,1),
                                                          TimeProvider.CurrentTime.Today().Date, 
                                                          false),transactionObject).Exists(x => x.KategoriNr == vacationCategory && x.DagligResultatDager > 0);
                    // Runs the vacation calculation when balances were fetched, or when the window
                    // from the start of last year to today holds a vacation-category result with
                    // positive days.
                    if (vacationBalances != null || vacationTransferExistInDailyResult)
                    {
                        // The vacation-only constructor gets the filtered pre-current-year
                        // balances and the unfiltered without-pay balances.
                        var calculatedAbsences = new NorwegianAbsenceCalculation(vacationBalances,
                                                                                 vacationWithoutPayBalanceHours,
                                                                                 vacationsListCurrentVacationYear,
                                                                                 endDate, wtSystemCargoList,
                                                                                 employee);

                        calculatedAbsences.CalculateVacation();

                        // The employee is saved after the vacation calculation, in the same
                        // transaction.
                        _employeeService.SaveEmployee(employee, transactionObject);
                    }
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Reads the daily results for the vacation categories from the start of the vacation year
        /// through today. The absence calculations and the vacation-only calculations all use these
        /// results.
        /// </summary>
        private List<DagligResultatTabellCargo> GetVacationResultsFromStartOfVacationYear(List<WtSystemCargo> wtSystemCargoList, List<long> positions, ITransactionHelper transaction)
        {
            Log.TraceEntry(wtSystemCargoList, positions, transaction);

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The vacation-year start is taken from the system-value mappings.
                DateTime vacationYearStart = AbsenceCheckHelper.GetVacationYearStartDate(wtSystemCargoList);
                var vacationCategoryInterval = new DateTimeInterval(vacationYearStart, TimeProvider.CurrentTime.Today(), false);

                // Only positive categories are queried, so the list is empty when neither vacation
                // category is configured.
                List<int> vacationCategories = GetVacationCategoriesList(wtSystemCargoList);
                List<DagligResultatTabellCargo> vacationsListCurrentVacationYear = _resultService.ListDailyResultsForTimeIntervalAndCategories(positions, vacationCategoryInterval, vacationCategories, transactionObject);

                Log.TraceExit(vacationsListCurrentVacationYear);
                return vacationsListCurrentVacationYear;
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Runs in its own transaction.
        /// </summary>
        public void CalculateAbsence(EmployeeCargo employee, DateTime initialDate)
        {
            CalculateAbsence(employee, initialDate, null);
        }

        /// <summary>
        /// Recalculates absence for all of an employee's positions from the given date, or from an
        /// earlier date found in the stored data. Unlike the scheduler path, it reads its own
        /// settings, codes and holidays.
        /// </summary>
        internal void CalculateAbsence(EmployeeCargo employee, DateTime initialStartDate,
                                       ITransactionHelper transaction)
        {
            Log.TraceEntry(employee, initialStartDate, transaction);
            // A start date of today or later does nothing, since the calculation window ends
            // yesterday.
            if (initialStartDate < TimeProvider.CurrentTime.Today())
            {
                ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
                try
                {
                    // Every position id of the employee is included.
                    List<long> positionsList = employee.AllPositionIds;
                    /*Check settings for all AbsenceCalculation*/
                    Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargoList =
                        AbsenceCheckHelper.GetAbsenceCheckSettingCargos(transactionObject);

                    List<WtSystemCargo> wtSystemCargoList = GetAbsenceCodeMappings(transactionObject);
                    List<int> vacationCodes = AbsenceCheckHelper.GetVacationCodes(wtSystemCargoList);
                    /*Vacation without pay*/
                    List<int> vacationWithoutPayCodes =AbsenceCheckHelper.GetVacationWithoutPayCodes(wtSystemCargoList);
                    // Vacation and vacation-without-pay codes together drive the planned-absence
                    // step of the start-date search.
                    var allVacationCodes = vacationCodes.Concat(vacationWithoutPayCodes).ToList();
                    // The mapping values converted to result categories. A value of zero or less
                    // is treated as not configured below.
                    int vacationCategory =
                        AbsenceCheckHelper.GetAbsenceCodeFromWtSystemAndConvertToCategory(wtSystemCargoList,
                                                                                          wtSystemNokkelEnum.
                                                                                              ferie_kode);
                    int vacationWithoutPayCategory =
                        AbsenceCheckHelper.GetAbsenceCodeFromWtSystemAndConvertToCategory(wtSystemCargoList,
                                                                                          wtSystemNokkelEnum.
                                                                                              vacation_without_pay);

                    /*For vacation calculation points*/
                    List<DagligResultatTabellCargo> vacationsListCurrentVacationYear =
                        GetVacationResultsFromStartOfVacationYear(wtSystemCargoList, positionsList, transactionObject);

                    // Code lists from the self-declared and doctor sick tables; both go into the
                    // sick-code list and into the calculation.
                    List<int> selfDeclaredSickList =
                        _absenceCheckService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, transactionObject);
                    List<int> sickLeaveCodesList =
                        _absenceCheckService.ListMultipleAbsenceCodes(AbsenceTableEnum.SickByDoctor,
                                                                      transactionObject);

                    // GetSickCodesList adds the treatment-days code and removes duplicates.
                    List<int> allSickCodes = GetSickCodesList(absenceCheckCargoList, wtSystemCargoList,
                                                              selfDeclaredSickList,
                                                              sickLeaveCodesList);

                    // The absence-code cargos passed to the calculation.
                    var absenceCodeCargos = _absenceCodeService.ListAbsenceCode(transactionObject);

                    // The start is worked out before the holidays, schemes and daily results are
                    // read, because all of them use its window.
                    var calculationStartDate = GetCalculationStartDate(positionsList, initialStartDate, allSickCodes,
                                                                       allVacationCodes, transactionObject);
                    var endDate = TimeProvider.CurrentTime.Today().AddDays(-1);
                    // The holidays are read for the calculation start, and read again if it moves
                    // back to an earlier planned absence. The scheduler path receives them from its
                    // caller instead.
                    var holidaysInPeriod =
                        _baseDataService.GetHolidaysForPeriod(
                            new DateTimeInterval(calculationStartDate, endDate, false), transactionObject);

                    // Calculation schemes per position for the window from the calculation start
                    // to yesterday.
                    Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> calculationSchemeList =
                        _resultService.ListCalculationSchemesForPosition(positionsList,
                                                                         new DateTimeInterval(calculationStartDate,
                                                                                              endDate, false),
                                                                         transactionObject);

                    // Planned absences from the start through today, one day past the calculation
                    // end.
                    List<AnsattPlanlagtFravaerCargo> ansattPlanlagtFravaerList =
                        _absenceService.ListPlanlagteFravaer(positionsList, calculationStartDate,
                                                             TimeProvider.CurrentTime.Today(), false, transactionObject);

                    // The first entry is taken as the earliest. If it begins earlier, the start
                    // moves back to it, and both the holidays and the schemes are reloaded for the
                    // wider window.
                    if (ansattPlanlagtFravaerList.Any() && ansattPlanlagtFravaerList[0].FromDate < calculationStartDate)
                    {
                        calculationStartDate = ansattPlanlagtFravaerList[0].FromDate;
                        holidaysInPeriod =
                            _baseDataService.GetHolidaysForPeriod(
                                new DateTimeInterval(calculationStartDate, endDate, false), transactionObject);
                        calculationSchemeList =
                            _resultService.ListCalculationSchemesForPosition(positionsList,
                                                                             new DateTimeInterval(calculationStartDate,
                                                                                                  endDate, false),
                                                                             transactionObject);
                    }

                    // Daily results are read last, for the final window.
                    List<DagligResultatTabellCargo> dailyResultList = _resultService.ListDagligResultat(positionsList,
                                                                                                        new
                                                                                                            DateTimeInterval
                                                                                                            (
                                                                                                            calculationStartDate,
                                                                                                            endDate,
                                                                                                            false),
                                                                                                        transactionObject);

                    // These stay null unless loaded below; the calculation receives them as they
                    // are.
                    List<VacationHoursBalanceCargo> vacationBalanceForVacationCategory = null;
                    List<VacationHoursBalanceCargo> vacationBalanceForVacationWithoutPayCategory = null;
                   
                  
                        // Hour balances are loaded only when vacation is counted in hours; for
                        // employees counted in days, both stay null. The scheduler path loads them
                        // without this check.
                        if (!employee.VacationCountedInDays)
                        {
                            if (vacationCategory > 0)
                            {
                                vacationBalanceForVacationCategory = GetLatestVacationBalanceHours(positionsList,
                                                                                                   vacationCategory,
                                                                                                   transactionObject);
                            }
                            if (vacationWithoutPayCategory > 0)
                            {
                                vacationBalanceForVacationWithoutPayCategory = GetLatestVacationBalanceHours(
                                    positionsList, vacationWithoutPayCategory, transactionObject);
                            }
                        }
           

                    // Produces the new calculated rows and the updated employee; nothing is stored
                    // yet.
                    CalculatedAbsencesCargo calculatedAbsences = new NorwegianAbsenceCalculation(
                        ansattPlanlagtFravaerList, dailyResultList, absenceCodeCargos, wtSystemCargoList, 
                        absenceCheckCargoList, holidaysInPeriod, calculationSchemeList, employee,
                        vacationBalanceForVacationCategory, vacationBalanceForVacationWithoutPayCategory, vacationsListCurrentVacationYear,
                        selfDeclaredSickList, sickLeaveCodesList, endDate).CalculateAbsence();

                    // Stored calculated absence is cleared from the final start date before the
                    // new rows are saved.
                    DeleteCalculatedAbsence(positionsList, calculationStartDate, transactionObject);
                    UpdateAbsenceResults(calculatedAbsences, transactionObject);

                    // Marks the positions as calculated from the final start date, in the same
                    // transaction as the writes above.
                    SetAbsenceCalculatedForPositions(positionsList, calculationStartDate, transactionObject);
                    return;
                }
                catch (Exception exp)
                {
                    Log.TraceCatch(exp);
                    if (transaction == null)
                    {
                        transactionObject.Abort();
                    }
                    throw;
                }
                finally
                {
                    if (transaction == null)
                    {
                        transactionObject.FinalizeTransaction();
                    }
                    Log.TraceExit();
                }
            }
        }
        

        /// <summary>
        /// Runs in its own transaction.
        /// </summary>
        public void CalculateVacationAndSaveEmployee(EmployeeCargo employee, List<long> positions)
        {
            CalculateVacationAndSaveEmployee(employee, positions, null);
        }

        /// <summary>
        /// Recalculates only vacation balances and saves the employee. It has no
        /// vacation-transfer-year check, and it runs when either category is configured or a
        /// vacation result exists since the start of last year.
        /// </summary>
        internal void CalculateVacationAndSaveEmployee(EmployeeCargo employee, List<long> positions,
                                                       ITransactionHelper transaction)
        {
            Log.TraceEntry(employee, positions, transaction);
            // The end date passed to the vacation calculation is yesterday.
            DateTime endDate = TimeProvider.CurrentTime.Today().Date.AddDays(-1);
            List<VacationHoursBalanceCargo> vacationBalanceForVacationCategory = null;
            List<VacationHoursBalanceCargo> vacationWithoutPayBalanceHours = null;
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Mappings are read inside the same transaction as the balances and results.
                List<WtSystemCargo> wtSystemCargoList = GetAbsenceCodeMappings(transactionObject);

                int vacationCategory =
                        AbsenceCheckHelper.GetAbsenceCodeFromWtSystemAndConvertToCategory(wtSystemCargoList,
                                                                                          wtSystemNokkelEnum.
                                                                                              ferie_kode);
                int vacationWithoutPayCategory =
                        AbsenceCheckHelper.GetAbsenceCodeFromWtSystemAndConvertToCategory(wtSystemCargoList,
                                                                                          wtSystemNokkelEnum.
                                                                                              vacation_without_pay);

                // Each balance stays null when its category is not positive.
                if (vacationCategory > 0)
                {
                    vacationBalanceForVacationCategory = GetLatestVacationBalanceHours(positions, vacationCategory,
                                                                                       transactionObject);
                }
                if (vacationWithoutPayCategory > 0)
                {
                    vacationWithoutPayBalanceHours = GetLatestVacationBalanceHours(positions, vacationWithoutPayCategory,
                                                                                   transactionObject);
                }

                // True when any daily result from the first day of last year through today is in
                // either vacation category and has a positive day count.
                bool vacationTransferredInLastYear = _resultService.ListDagligResultat(positions,
                                                          new DateTimeInterval(new DateTime(TimeProvider.CurrentTime.Today().Date.Year - 1, 1, 1),
                                                          TimeProvider.CurrentTime.Today().Date,
                                                          false), transactionObject).Exists(x => (x.KategoriNr == vacationCategory ||
                                                                                                  x.KategoriNr == vacationWithoutPayCategory) &&
                                                                                                  x.DagligResultatDager > 0);
                // A balance list is non-null whenever its category was positive, so this runs for
                // any configured category or for a qualifying daily result.
                if (vacationBalanceForVacationCategory != null || vacationWithoutPayBalanceHours != null || vacationTransferredInLastYear)
                {
                    // Read only when the calculation will run.
                    var vacationsListCurrentVacationYear =
                        GetVacationResultsFromStartOfVacationYear(wtSystemCargoList, positions, transactionObject);
                    var calculatedAbsences = new NorwegianAbsenceCalculation(vacationBalanceForVacationCategory,
                                                                             vacationWithoutPayBalanceHours,
                                                                             vacationsListCurrentVacationYear,
                                                                             endDate, wtSystemCargoList,
                                                                             employee);

                    // Unlike the reset after a transfer, this passes the full latest balances with
                    // no filtering by year.
                    calculatedAbsences.CalculateVacation();

                    // Saves the employee after the vacation calculation; no absence rows are
                    // written.
                    _employeeService.SaveEmployee(employee, transactionObject);
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Writes a calculation result: first every calculated absence row, then the updated
        /// employee cargo, all in one transaction.
        /// </summary>
        internal void UpdateAbsenceResults(CalculatedAbsencesCargo calculatedAbsences, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculatedAbsences, transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The rows are saved before the employee, so a failure while saving rows aborts
                // before the employee is saved, when this method owns the transaction.
                UpdateCalculatedAbsencesList(calculatedAbsences.CalculatedResultsList, transactionObject);
                _employeeService.SaveEmployee(calculatedAbsences.UpdatedEmployeeCargo, transactionObject);
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Saves each calculated absence row in list order through a FravaerSqlDB created here. If
        /// one save fails, the rest are skipped and an owned transaction is aborted.
        /// </summary>
        internal void UpdateCalculatedAbsencesList(List<BeregnetFravaerCargo> calculatedAbsencesList, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculatedAbsencesList, transaction);
            var fravaerSqlDb = new FravaerSqlDB();
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                foreach (var calculated in calculatedAbsencesList)
                {
                    fravaerSqlDb.LagreBeregning(calculated, transactionObject);
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Marks the given positions as absence-calculated from the start date through the data
        /// layer.
        /// </summary>
        internal void SetAbsenceCalculatedForPositions(List<long> positionsList, DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, startDate, transaction);
            var fravaerSqlDb = new FravaerSqlDB();
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                fravaerSqlDb.SetAbsenceCalculatedForPositions(positionsList, startDate, transactionObject);
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Returns the latest calculated sick absence found for the positions and date, or null if
        /// the query finds none. GetStartDateFromCalculatedSickAbsence uses it as its fallback.
        /// </summary>
        internal BeregnetFravaerCargo GetSickAbsenceStartDato(List<long> positionsList, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, dato, transaction);
            var fravaerSqlDb = new FravaerSqlDB();
            BeregnetFravaerCargo calculatedSickAbsence = null;
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                calculatedSickAbsence = fravaerSqlDb.GetLatestCalculatedSickAbsence(positionsList, dato, transactionObject);
                return calculatedSickAbsence;
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit(calculatedSickAbsence);
            }
        }

        /// <summary>
        /// Moves the start back to the first day of a calculated absence that covers the initial
        /// date.
        /// </summary>
        internal DateTime GetCalculatedAbsenceStartDate(List<long> positionsList, DateTime initialStartDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, initialStartDate, transaction);
            DateTime startDate = initialStartDate;
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The interval is the single initial day, so only calculated absences touching
                // that day are returned.
                List<BeregnetFravaerCargo> fravaerList = _absenceSqlDb.ListCalculatedAbsences(positionsList,
                                                                                              new DateTimeInterval(
                                                                                                  initialStartDate,
                                                                                                  initialStartDate,
                                                                                                  false),
                                                                                              transactionObject);
                // The first returned entry supplies the start; with no entries, the initial date
                // is returned.
                if (fravaerList.Count > 0)
                {
                    startDate = fravaerList[0].FravaerFraDato;
                }
                return startDate;
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit(startDate);
            }
        }

        /// <summary>
        /// Removes stored calculated absence for the positions from the given date; callers save
        /// the recalculated rows afterwards.
        /// </summary>
        internal void DeleteCalculatedAbsence(List<long> positionList, DateTime fromDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionList, fromDate, transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                _absenceSqlDb.DeleteCalculatedAbsence(positionList, fromDate, transactionObject);
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Runs in its own transaction.
        /// </summary>
        public List<VacationHoursBalanceCargo> GetLatestVacationBalanceHours(List<long> positionsList, int vacationCategory)
        {
            return GetLatestVacationBalanceHours(positionsList, vacationCategory, null);
        }

        /// <summary>
        /// Returns the current vacation hour balances for a category. Rows without a position
        /// correlation id are kept, plus the newest row for each correlation id.
        /// </summary>
        internal List<VacationHoursBalanceCargo> GetLatestVacationBalanceHours(List<long> positionsList, int vacationCategory, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, vacationCategory, transaction);
            List<VacationHoursBalanceCargo> allVacationBalanceList;
            List<VacationHoursBalanceCargo> vacationBalances;

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // All latest vacation result rows for the category, before they are reduced to one
                // row per correlation id.
                allVacationBalanceList = _resultService.GetLatestVacationResultHours(positionsList, vacationCategory,
                                                                                          transactionObject);
                // Tracing happens after the finally block, so it is skipped when an exception is
                // rethrown.
                vacationBalances = GetVacationBalances(allVacationBalanceList);
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(vacationBalances);
            return vacationBalances;
        }

        /// <summary>
        /// Reduces balance rows to one current row per position correlation id. Rows without an id
        /// pass through unchanged, and an empty input gives an empty list.
        /// </summary>
        private List<VacationHoursBalanceCargo> GetVacationBalances(List<VacationHoursBalanceCargo> vacationBalanceList)
        {
            // Rows with a null or empty correlation id are all kept, with no grouping.
            List<VacationHoursBalanceCargo> vacationBalanceHoursCargos = vacationBalanceList.Where(x =>string.IsNullOrEmpty(x.PositionCorrelationId)).ToList();

            // Rows sharing a correlation id form one group each, and only one row per group is
            // added.
            foreach (var vacationBalances in vacationBalanceList.Where(x => !string.IsNullOrEmpty(x.PositionCorrelationId)).GroupBy(x => x.PositionCorrelationId))
            {
                // The newest date in the group. For example, rows dated day 1 and day 5 for the
                // same id keep the day 5 row.
                var newestDate = vacationBalances.Max(x => x.Date);
                // If several rows share the newest date, the first of them in input order is kept.
                var currentVacationBalance = vacationBalances.First(x=> x.Date == newestDate);

                vacationBalanceHoursCargos.Add(currentVacationBalance);
            }

            return vacationBalanceHoursCargos;
        }

        /// <summary>
        /// Finds the oldest date of a sick leave without accumulated days, using the broad
        /// sick-code list from GetAllSickCodes. The scheduler path uses it as one bound of its
        /// start date.
        /// </summary>
        private DateTime GetOldestDateForSickleaveWithoutAccumulatedDays(List<long> positionsList,
                                                                         List<WtSystemCargo> absenceCodesList,
                                                                         List<int> selfDeclaredSickCodes,
                                                                         List<int> sickLeaveCodes,
                                                                         ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, absenceCodesList, transaction);

            // The code list is built before the transaction is opened, since it needs no database
            // access.
            var allSickCodes = GetAllSickCodes(absenceCodesList, selfDeclaredSickCodes, sickLeaveCodes);
            DateTime oldestDatoForDocumentWithoutEarnings;

            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                oldestDatoForDocumentWithoutEarnings = _absenceSqlDb.GetOldestDateForSickleaveWithoutAccumulatedDays(
                    positionsList, allSickCodes, transactionObject);
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(oldestDatoForDocumentWithoutEarnings);
            return oldestDatoForDocumentWithoutEarnings;
        }

        /// <summary>
        /// Reports whether the calculated day for these positions holds absence on the given date.
        /// The scheduler path uses it to decide whether to recalculate yesterday.
        /// </summary>
        private bool CheckIfCalculatedDayContainsAbsence(List<long> positionsList, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsList, date, transaction);
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            // False is returned only if the query completes with false; on failure the exception
            // is rethrown.
            var checkIfCalculatedDayContainsAbsence = false;
            try
            {
                checkIfCalculatedDayContainsAbsence = _absenceSqlDb.CheckIfCalculatedDayContainsAbsence(positionsList,
                                                                                                        date,
                                                                                                        transactionObject);
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                Log.TraceExit(checkIfCalculatedDayContainsAbsence);
            }
            return checkIfCalculatedDayContainsAbsence;
        }

        /// <summary>
        /// Parses the values stored under the vacation and vacation-without-pay keys. Non-numeric
        /// values are skipped, so values 30 and x give a list holding 30.
        /// </summary>
        private List<int> GetVacationCodes(List<WtSystemCargo> absenceCodesList)
        {
            List<int> vacationCodes = new List<int>();
            foreach (var item in absenceCodesList)
            {
                // The out variable is declared inline, and its value is added only when parsing
                // succeeds.
                if ((item.Key == VacationKey || item.Key == VacationWithoutPay) && Int32.TryParse(item.Value, out int res))
                {
                    vacationCodes.Add(res);
                }
            }
            return vacationCodes;
        }

        /// <summary>
        /// Maps the system minimum date to the system maximum date so that a "not found" result
        /// loses a smaller-of-two comparison. Any other date is returned unchanged.
        /// </summary>
        private DateTime SetMaxDateIfNeeded(DateTime originalDate)
        {
            return originalDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                       ? PublicConstants.DATETIME_MAXVALUE_FOR_WINTID()
                       : originalDate;
        }

        /// <summary>
        /// Lists the positive vacation and vacation-without-pay categories in that order;
        /// unconfigured ones are left out.
        /// </summary>
        private List<int> GetVacationCategoriesList(List<WtSystemCargo> wtSystemCargoList)
        {
            int vacationCategory = AbsenceCheckHelper.GetAbsenceCodeFromWtSystemAndConvertToCategory(wtSystemCargoList, wtSystemNokkelEnum.ferie_kode);
            int vacationWithoutPayCategory = AbsenceCheckHelper.GetAbsenceCodeFromWtSystemAndConvertToCategory(wtSystemCargoList, wtSystemNokkelEnum.vacation_without_pay);

            List<int> vacationCategories = new List<int>();
            if (vacationCategory > 0)
            {
                vacationCategories.Add(vacationCategory);
            }
            if (vacationWithoutPayCategory > 0)
            {
                vacationCategories.Add(vacationWithoutPayCategory);
            }

            return vacationCategories;
        }

        /// <summary>
        /// Collects every numeric mapping value except those under the vacation,
        /// vacation-without-pay and vacation-year-start keys, then appends both sick-code tables.
        /// Duplicates are not removed.
        /// </summary>
        private List<int> GetAllSickCodes(List<WtSystemCargo> absenceCodesList, List<int> selfDeclaredSickCodes,
             List<int> sickLeaveCodes)
        {
            List<int> allSickCodes;
            int absenceCode = 0;
            // The shared absenceCode variable works because LINQ to Objects runs Where and Select
            // element by element. Select reads the value TryParse just wrote for the same element,
            // before the next element is tested.
            allSickCodes = absenceCodesList
                .Where(x => x.Key != VacationKey && x.Key != VacationWithoutPay
                    && x.Key != VacationYearStart && Int32.TryParse(x.Value, out absenceCode))
                .Select(y => absenceCode).ToList();
            // The table codes are appended after the mapping codes, so a code present in both
            // appears twice.
            allSickCodes.AddRange(selfDeclaredSickCodes);
            allSickCodes.AddRange(sickLeaveCodes);

            return allSickCodes;
        }
    }
}
