/*
 * Builds the vacation balance report as XML. HentRapport reads the paid and unpaid vacation
 * absence codes from system values and derives result categories from them, loads one row per
 * position from the reporting SQL layer, and copies each row into a new DataTable. While copying,
 * it fills used, remaining, planned and planned-due values, and adds transfer-request and unpaid
 * columns only when they apply. InitializeReportForPlannedAbsence must run before the row loop,
 * because AddPlannedVacation and PlannedHolidayForEmployeeAcrossPositions read the interval,
 * plans, calendar deviations, schemes and code cargos it stores in fields. Results are summed
 * across all of an employee's positions. For that reason, a row whose ExternalEmployeeId repeats
 * the previous row has its totals zeroed, so each employee's totals appear only once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.AbsenceCheck;
using wtLicenseManager;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
	/// Klassen beskriver rapporttypen Feriesaldo som rapporteres i Calmeria lønnsprogram.
	/// </summary>
	[GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - not sure if we need transactions")]
    [Log]
	[Serializable]
	public class FerieRapport : RapportBase
	{
		/// <summary>
		/// Supplies both the report rows and the vacation transfer requests for the report's
		/// employee list.
		/// </summary>
		private RapporteringSqlDB _sqlDb = new RapporteringSqlDB();
	    private readonly AnsattTilordningService _assignmentService;
	    private readonly BeregningskjemaService _calculationSchemeService;
	    private readonly EmployeeService _employeeService;
		private readonly GrunndataService _baseDataService;
	    private readonly AbsenceCheckService _absenceCheckService;
		private readonly ResultatService _resultService;
	    /// <summary>
	    /// Set by InitializeReportForPlannedAbsence; it runs from the later of the report start and
	    /// today up to the report end, and bounds both the day walk and the hour clamping of
	    /// planned vacation.
	    /// </summary>
	    private DateTimeInterval dateIntervalFutureHoliday;
	    /// <summary>
	    /// Null unless InitializeReportForPlannedAbsence ran, which HentRapport only does when the
	    /// report end lies after today; while null, the planned columns stay empty.
	    /// </summary>
	    private FravaersPlanListe _plannedHolidayList;
	    /// <summary>
	    /// Filled only when an unpaid vacation code is configured; HentRapport checks for null
	    /// before using it.
	    /// </summary>
	    private FravaersPlanListe _plannedHolidayListUnpaid;
	    private List<BeregningsskjemaCargo> _calculationSchemas;
	    /// <summary>
	    /// Calendar deviation rows per position and date; PlannedHolidayForEmployeeAcrossPositions
	    /// looks them up by AnsattNr and Dato, and a day without one counts as zero planned days.
	    /// </summary>
	    private List<AnsattAvvikKalenderCargo> _ansattAvvikKalenderList;
	    private readonly FravaerskodeService _absenceCodeService;
	    private FravaerskodeCargo _vacationCodeCargo;
	    private FravaerskodeCargo _vacationCodeCargoUnpaid;
	    private BrukerService _userService;
	    /// <summary>
	    /// Matches the "-1" fallback used when the unpaid system value is missing; this value
	    /// switches off every unpaid column and lookup.
	    /// </summary>
	    private const int UnpaidVacationNotDefined = -1;
	    private readonly FravaersPlanService _fpService;

		/// <summary>
		/// Column names for unpaid vacation; the first three are read from the SQL result rows and
		/// copied into the output table.
		/// </summary>
		private const string UnpaidVacationBalance = "UnpaidVacationBalance";
		private const string UnpaidVacationAllowance = "UnpaidVacationAllowance";
		private const string UnpaidRemaining = "UnpaidRemaining";
	    private const string HolidayPlannedUnpaid = "HolidayPlannedUnpaid";
	    private const string HolidayDuePlannedUnpaid = "HolidayDuePlannedUnpaid";


        /// <summary>
        /// Compared with the FerieDagerTimer column value; 1 selects day counting, and any other
        /// value, including 0, takes the hour branches.
        /// </summary>
        private enum FerieDagerTimer
        {
            Timer = 0,
            Dager = 1
        }

	    /// <summary>
	    /// Column names shared by the SQL result and the output table; PositionId, EmployeeId,
	    /// OverfortAar, FerieDagerTimer and FeriedagerIfjor are only read from the input rows.
	    /// </summary>
	    private const string Department = "Avdeling";
        private const string ExternalEmployeeId = "ExternalEmployeeId";
        private const string Position = "Ansatt";
		private const string PositionId = "PositionId";
		private const string EmployeeId = "EmployeeId";
	    private const string EarnedVacation = "OpptjentFerie";
	    private const string VacatonDaysThisYear = "FeriedagerIaar";
	    private const string UsedVacationDays = "BrukteFeriedager";
	    private const string VacationDaysRemaining = "TilgodeFeriedager";
	    private const string VacationPlanned = "HolidayPlanned";
	    private const string VacationDuePlanned = "HolidayDuePlanned";
	    private const string DepartmentIdAlpha = "AvdelingNrAlfa";
		private const string DepartmentId = "AvdelingNr";
	    private const string TransferredYear = "OverfortAar";
	    private const string VacationInDaysOrHours = "FerieDagerTimer";
	    private const string VacationDaysLastYear = "FeriedagerIfjor";
	    private const string VacationTransferRequested = "VacatonTransferRequested";
	    private const string VacationTransferApproved = "VacationTransferApproved";
	    private const string VacationTransferApprovedBy = "VacationTransferApprovedBy";
	    private const string VacationAmountRequested = "VacationAmountRequested";

		/// <summary>
		/// Konstruktør
		/// </summary>
		public FerieRapport() : base()
		{
			_rapportType = RapportTypeEnum.FerieRapport;
		    // Each report instance creates its own service instances here; none are passed in.
		    _assignmentService = new AnsattTilordningService();
		    _calculationSchemeService = new BeregningskjemaService();
		    _employeeService = new EmployeeService();
		    _fpService = new FravaersPlanService();
		    _absenceCheckService = new AbsenceCheckService();
		    _absenceCodeService = new FravaerskodeService();
			_baseDataService = new GrunndataService();
			_resultService = new ResultatService();
			_userService = new BrukerService();
			BlankForZeros = true;
		}

        /// <summary>
        /// Read through TimeProvider; HentRapport reads it once into a local, so every comparison
        /// in one run uses the same date.
        /// </summary>
        private static DateTime CurrentDate => TimeProvider.CurrentTime.Today();

	    private void InitializeReportForPlannedAbsence(DateTime fromDate, int vacationAbsenceCode,
	        int vacationAbsenceCodeUnpaid, ITransactionHelper transaction)
	    {
	        // Planned vacation is counted from fromDate to the end of the report's own
	        // DateTimeInterval.
	        dateIntervalFutureHoliday = new DateTimeInterval(fromDate, DateTimeInterval.End, false);
	        // Takes one position per employee in the report cargo; the service call below widens
	        // this to every position each of those employees holds.
	        var postitionIds = ReportCargo.EmployeeList.Select(employeeCargo => employeeCargo.Value.PositionId).ToList();

	       /* Makes it possible to get holiday report for people who have changed position numbers
	        * by getting hold of all authorized nformation by that position.
	        * This i required because the assignment dictionary, that contains the positions a user can access,
	        * is not updated never something a wildcard is used in the employeeNo
	        * The consequence of this is that no results are fetched, and no rows are written in the report.
	        */
	       var postitionListIncombination = _employeeService.GetEmployeeCargosWithPositionsFromListOfPositionIds(postitionIds, null, transaction)
	            .SelectMany(x => x.Value.AllPositionIds).ToList();

	        // The deviation rows later decide, day by day, whether a planned vacation day falls on
	        // a working day.
	        _ansattAvvikKalenderList = _assignmentService.GetCalculationSchemesInDateInterval(postitionListIncombination, dateIntervalFutureHoliday, transaction);

	        // Distinct, so each calculation scheme is loaded once even when many positions and
	        // days share it.
	        var calculationSchemeIds = _ansattAvvikKalenderList.Select(x => x.MSkjemaNr).Distinct().ToList();
	        _calculationSchemas = _calculationSchemeService.ListCalculationSchemes(calculationSchemeIds, transaction).Values.ToList();

	        // Only plans carrying the paid vacation code are loaded here; unpaid plans are loaded
	        // separately below.
	        _plannedHolidayList = _fpService.ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(postitionListIncombination, new List<int> { vacationAbsenceCode },
	            dateIntervalFutureHoliday, transaction);

	        _vacationCodeCargo = _absenceCodeService.GetAbsenceCodeCargoById(vacationAbsenceCode, transaction);

	        // Without an unpaid code, the unpaid cargo and list are not loaded, and HentRapport
	        // skips every unpaid step.
	        if (vacationAbsenceCodeUnpaid != UnpaidVacationNotDefined)
	        {

	            _vacationCodeCargoUnpaid = _absenceCodeService.GetAbsenceCodeCargoById(vacationAbsenceCodeUnpaid, transaction);

	            _plannedHolidayListUnpaid = _fpService.ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(postitionListIncombination, new List<int> { vacationAbsenceCodeUnpaid },
	                dateIntervalFutureHoliday, transaction);
	        }
	    }

		private (int vacationAbsenceCode, int vacationCategoryDays, int vacationAbsenceCodeUnpaid, int vacationCategoryDaysUnpaid) GetVacationCodesAndCategories(ITransactionHelper transaction)
		{
			// A missing system value falls back to "-1"; a stored value that is not an integer
			// makes int.Parse throw FormatException.
			var vacationAbsenceCode = int.Parse(_baseDataService.GetWtSystemValue(wtSystemNokkelEnum.ferie_kode, transaction)?.Value ?? "-1");
			// The result category is the absence code plus 1000, except that code 0 maps to
			// category 0; for example, code 50 gives category 1050, and a missing code (-1) gives
			// 999.
			var vacationCategoryDays = vacationAbsenceCode == 0 ? 0 : vacationAbsenceCode + 1000;

			var vacationAbsenceCodeUnpaid = int.Parse(_baseDataService.GetWtSystemValue(wtSystemNokkelEnum.vacation_without_pay, transaction)?.Value ?? "-1");
			var vacationCategoryDaysUnpaid = vacationAbsenceCodeUnpaid == 0 ? 0 : vacationAbsenceCodeUnpaid + 1000;

			return (vacationAbsenceCode, vacationCategoryDays, vacationAbsenceCodeUnpaid, vacationCategoryDaysUnpaid);
		}

		private VacationBalances GetVacationBalances(List<DagligResultatTabellCargo> allVacationResults, int category,
			EmployeeCargo employee, ITransactionHelper transaction)
		{
			// Earned vacation is the accumulated category result over all of the employee's
			// positions up to the report end; its ResultatTimer time string is converted by
			// DataHelper with ':' as the separator.
			var vacationEarned = _resultService.HentAkkumulertKategoriUt(employee.AllPositionIds, category,
				DateTimeInterval.End, transaction);
			var vacationEarnedTimer =
				DataHelper.KonverterTidString2Double100Deler(vacationEarned.ResultatTimer, ":");

			// The daily result list holds both the paid and the unpaid categories, so it is
			// narrowed to the requested one before summing.
			var vacationResultsForEmployeeAcrossPositions =
				allVacationResults.Where(x => x.KategoriNr == category).ToList();

			// The same filtered results are summed twice, once in hours and once in days, so
			// either counting mode can use them.
			var resultHoursUsed =
				AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(
					vacationResultsForEmployeeAcrossPositions, VisningsModusEnum.Hours);
			var resultDaysUsed =
				AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(
					vacationResultsForEmployeeAcrossPositions, VisningsModusEnum.Days);

            var vacationBalanceAcrossPositions = new VacationBalances(vacationEarned, vacationEarnedTimer, resultHoursUsed, resultDaysUsed);

            return vacationBalanceAcrossPositions;
		}

		private (Dictionary<int, List<VacationTransferRequestCargo>> transferRequests, Dictionary<string, BrukerCargo>) GetVacationTransferRequestsAndUsersDictionary(ITransactionHelper transaction)
		{
			// Requests are fetched for the whole employee list at once and indexed per employee
			// below, so the row loop does not query per row.
			var vacationTransferRequests = _sqlDb.GetVacationTransferRequestListForVacationReport(ReportCargo.EmployeeList, transaction);

			// Only distinct non-null approver ids are sent to the user lookup; the returned
			// dictionary is keyed by those ids.
			var approvedBy = vacationTransferRequests.Select(x => x.ApprovedBy).Where(x => x != null).Distinct();
			var users = _userService.ListBrukersByIdsOrAll(approvedBy.ToList(), transaction);

		    // Each employee's requests are ordered by ApprovedDate ascending; a null ApprovedDate
		    // sorts first under LINQ's default comparer, so a later LastOrDefault prefers the
		    // latest approved request over unapproved ones.
		    var vacationTransferRequestsDictionary = vacationTransferRequests.GroupBy(item => item.EmployeeId)
		        .ToDictionary(group => group.Key,
		            group => group.Select(x => x)
		                .OrderBy(y => y.ApprovedDate).ToList());
			return (vacationTransferRequestsDictionary, users);
		}

		private static void AddTransferApprovals(DataRow ferieRad, int employeeId, DateTime vacationYearStartDate,
			Dictionary<int, List<VacationTransferRequestCargo>> vacationTransferRequests,
			Dictionary<string, BrukerCargo> users)
		{
			// Employees without any request leave the four transfer columns empty.
			if (vacationTransferRequests.TryGetValue(employeeId, out var requests))
			{
				// The window runs from the vacation year start to exactly one year later, with
				// both ends inclusive, so a request dated on the next year's start date still
				// matches.
				var nextYearVacationStartDate = vacationYearStartDate.AddYears(1);
				var vtr = requests.LastOrDefault(x =>
				x.RequestedDate <= nextYearVacationStartDate && x.RequestedDate >= vacationYearStartDate);

				if (vtr != null)
				{
					ferieRad[VacationTransferRequested] = vtr.RequestedDate;
					// An unapproved request gets the minimum date from PublicConstants instead of
					// an empty value.
					ferieRad[VacationTransferApproved] = vtr.ApprovedDate.HasValue ? vtr.ApprovedDate : PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
					ferieRad[VacationAmountRequested] = vtr.RequestedVacationAmount;
					ferieRad[VacationTransferApprovedBy] = GetUserNameFromVacationTransferRequest(vtr, users);
				}
			}
		}

		private static string GetUserNameFromVacationTransferRequest(VacationTransferRequestCargo request,
			Dictionary<string, BrukerCargo> users)
		{
			// Returns an empty string when no approver is set or the approver id was not returned
			// by the user lookup.
			if (request.ApprovedBy != null && users.TryGetValue(request.ApprovedBy, out var user))
			{
				return user.Navn;
			}

			return string.Empty;
		}

	    private static bool EmployeeRepeatsWithDifferentPosition(DataRow row, DataRow previous)
	    {
	        // The check compares only ExternalEmployeeId with the directly preceding row, so
	        // repeats are found only when one employee's rows are adjacent in the query result;
	        // the first row always yields false.
	        var externalId = Convert.ToInt64(row[ExternalEmployeeId]);
	        if (previous != null)
	        {
	            var prevEx = Convert.ToInt64(previous[ExternalEmployeeId]);
	            var sameEmployee = externalId == prevEx;
                return sameEmployee;
	        }
	        return false;
	    }

	    /// <summary>
	    /// Writes planned vacation and planned-due values into the given column names, so the same
	    /// method serves paid and unpaid vacation. Due equals the remaining column minus planned;
	    /// for example, remaining 12 and planned 5 give due 7. Because due reads tilgodeFerieDager,
	    /// the remaining value must already be final when this is called.
	    /// </summary>
	    private void AddPlannedVacation(FravaersPlanListe plannedHolidayList, EmployeeCargo employee, DataRow ferieRad,
	        long positionId, int vacationCountDaysOrHours, bool isSameEmployee, FravaerskodeCargo absenceCode,
	        string holidayPlanned, string holidayDuePlanned, string tilgodeFerieDager, ITransactionHelper transaction)
	    {
	        if (vacationCountDaysOrHours == (int)FerieDagerTimer.Dager)
	        {
	            // Plans on any of the employee's positions are passed in together; the day walk
	            // then keeps overlapping plans from being counted twice.
	            var employeeVacation = plannedHolidayList.Where(x => employee.AllPositionIds.Contains(x.Value.AnsattNr));
	            var calendarDeviationListForEmployee =
	                _ansattAvvikKalenderList.Where(x => employee.AllPositionIds.Contains(x.AnsattNr)).ToList();
	            var plannedHoliday = PlannedHolidayForEmployeeAcrossPositions(employeeVacation,
	                calendarDeviationListForEmployee,
	                _calculationSchemas, absenceCode);

	            // A repeated employee row shows zero, because the total across positions was
	            // already written on the employee's first row.
	            if (isSameEmployee)
	            {
	                ferieRad[holidayDuePlanned] = 0;
	                ferieRad[holidayPlanned] = 0;
	            }
	            else
	            {
	                // Null2doubleZero treats an empty remaining value as 0, so due becomes minus
	                // the planned amount.
	                ferieRad[holidayDuePlanned] = DataHelper.Null2doubleZero(ferieRad[tilgodeFerieDager]) - plannedHoliday;
	                ferieRad[holidayPlanned] = plannedHoliday;
	            }
	        }
	        else
	        {
	            var plannedHoliday = 0d;

	            // In hour mode, each position is counted separately and the hours are added
	            // together, unlike the day mode's per-day maximum.
	            plannedHoliday += employee.AllPositions.Sum(x => PlannedHolidayHoursForEmployee(x.PositionId, plannedHolidayList, transaction));

	            // Written before the repeat check, so for a repeated row the zero assignments
	            // below overwrite it.
	            ferieRad[holidayPlanned] = plannedHoliday;

	            if (isSameEmployee)
	            {
	                ferieRad[holidayDuePlanned] = 0;
	                ferieRad[holidayPlanned] = 0;
	            }
	            else
	            {
	                ferieRad[holidayDuePlanned] = DataHelper.Null2doubleZero(ferieRad[tilgodeFerieDager]) - plannedHoliday;
	            }
	        }
	    }

	    /// <summary>
	    /// Fills used and remaining for one vacation kind, with the column names passed in. With no
	    /// balances, used is 0 and remaining equals the allowance. With a last accumulated result
	    /// after vacationYearStartDate, both come from the summed results. Otherwise used is 0 and
	    /// remaining is vacationThisYear. The allowance column must be non-null before the call
	    /// because it is unboxed directly as double.
	    /// </summary>
	    private void AddVacationBalanceCurrentYear(DataRow ferieRad, VacationBalances balances, bool isSameEmployee,
	        DateTime vacationYearStartDate, int vacationCountDaysOrHours,
	        double vacationThisYear, string brukteFerieDager ,string tilgodeFerieDager, string ferieDagerIaar)
	    {

	        if (balances == null)
	        {
	            ferieRad[brukteFerieDager] = 0;
                ferieRad[tilgodeFerieDager] = (double)ferieRad[ferieDagerIaar];
            }
	        else if (balances.AccumulatedCategoryCargo.Dato.Date.CompareTo(vacationYearStartDate.Date) > 0) //Her har den brukt opp sin ferie
	        {
	            if (vacationCountDaysOrHours == (int) FerieDagerTimer.Dager)
	            {
	                if (isSameEmployee)
	                {
	                    ferieRad[tilgodeFerieDager] = 0;
	                    ferieRad[brukteFerieDager] = 0;
	                }
	                else
	                {
	                    // In day mode, for example, an allowance of 25 with 8 days used across
	                    // positions gives remaining 17.
	                    ferieRad[tilgodeFerieDager] = (double) ferieRad[ferieDagerIaar] -
	                                                  balances.UsedVacationDaysAcrossPositions;
	                    ferieRad[brukteFerieDager] = balances.UsedVacationDaysAcrossPositions;
	                }
	            }
	            else
	            {
	                // In hour mode, the used column takes VacationBalanceHours even on repeated
	                // rows, while remaining is computed from the used-hours sum across positions.
	                ferieRad[brukteFerieDager] = balances.VacationBalanceHours;
	                if (isSameEmployee)
	                {
	                    ferieRad[tilgodeFerieDager] = 0;
	                }
	                else
	                {
	                    ferieRad[tilgodeFerieDager] = (double) ferieRad[ferieDagerIaar] -
	                                                  balances.UsedVacationHoursAcrossPositions;
	                }
	            }
	        }
	        else
	        {
	            ferieRad[brukteFerieDager] = 0;
	            ferieRad[tilgodeFerieDager] = vacationThisYear;
	        }
	    }

	    /// <summary>
	    /// Calculates the vacation days for a person across positions, by going through all absences
	    /// that coincides with the vacation days of a plan.The absences must overlap dateIntervalFutureHoliday
	    /// </summary>
	    /// <param name="absencePlanList">A valid planned list of absencePlans</param>
	    /// <param name="calendarDeviationList">A list of AnsattAvvikKalenderCargo objects</param>
	    /// <param name="schemesOnDays">A list of calculationSchema cargo, which is used to check if the employee has
	    /// any work that day</param>
	    /// <param name="absenceCodeCargo">The absencecode we are looking at, in this case it is the vacation code</param>
	    /// <returns>number of vacation days in interval 'dateIntervalFutureHoliday' across all positions</returns>
	    private double PlannedHolidayForEmployeeAcrossPositions(IEnumerable<KeyValuePair<int, FravaersPlanCargo>> absencePlanList,
            List<AnsattAvvikKalenderCargo> calendarDeviationList, List<BeregningsskjemaCargo> schemesOnDays, FravaerskodeCargo absenceCodeCargo)
        {
			// The walk goes day by day through dateIntervalFutureHoliday, so its cost grows with
			// the number of days times the number of plans.
			var plannedHolidayDays = 0d;

	        for (var dateIterator = dateIntervalFutureHoliday.Start; dateIterator <= dateIntervalFutureHoliday.End; dateIterator = dateIterator.AddDays(1))
	        {
	            var currentVacationDays = 0d;
	            foreach (var absence in absencePlanList)
	            {
	                var plannedAbsenceInterval = new DateTimeInterval(absence.Value.FraDato, absence.Value.TilDato, false);
	                // Only plans covering the current day, ends included, contribute to that day.
	                if (DateTimeHelper.DateExistsInsideIntervalInclusive(plannedAbsenceInterval, dateIterator))
	                {
	                    var vacationDays = 0d;

	                    var calendarDeviation =
	                        calendarDeviationList.Find(
	                            x => x.AnsattNr == absence.Value.AnsattNr && x.Dato == dateIterator);

	                    // Without a deviation row for that position and day, the plan contributes
	                    // 0 for the day.
	                    if (calendarDeviation != null)
	                    {
	                        vacationDays = _absenceCheckService.CountNumberOfVacationDaysForWorkingDaysOnSingleDay(
	                            absence.Value, dateIterator, absenceCodeCargo, calendarDeviation,
	                            schemesOnDays);
	                    }
	                    // The highest value among overlapping plans wins, so a day planned on two
	                    // positions counts once; for example, 1.0 on one position and 0.5 on
	                    // another adds 1.0, not 1.5.
	                    currentVacationDays = vacationDays > currentVacationDays ? vacationDays : currentVacationDays;
	                }
                }
	            plannedHolidayDays += currentVacationDays;
	        }
	        return plannedHolidayDays;
        }

	    private double PlannedHolidayHoursForEmployee(long positionId, IEnumerable<KeyValuePair<int, FravaersPlanCargo>> fpList, ITransactionHelper transaction)
	    {
		    // Sums, for one position, the working hours covered by each of its plans.
		    double plannedHolidayHours = 0;
		    var absenceCheckService = new AbsenceCheckService();

		    foreach (var fp in fpList)
		    {
			    FravaersPlanCargo fpc = fp.Value;

			    // The full plan list is passed for every position, so plans on other positions are
			    // skipped here.
			    if (fpc.AnsattNr != positionId) continue;

			    // Each plan is clamped to start no earlier than the planned-vacation interval
			    // start and to end no later than the report end; a plan running past both ends is
			    // counted only within them.
			    var fromDate = fpc.FraDato > dateIntervalFutureHoliday.Start
				    ? fpc.FraDato
				    : dateIntervalFutureHoliday.Start;
			    var tilldate = fpc.TilDato < DateTimeInterval.End ? fpc.TilDato : DateTimeInterval.End;

			    plannedHolidayHours +=
				    absenceCheckService.CountNumberOfVacationHoursForWorkingDaysInPeriod(positionId, fromDate, tilldate,
                        transaction);
		    }

		    return plannedHolidayHours;
	    }

	    /// <summary>
	    /// Henter rapporten som XML
	    /// </summary>
	    public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
	    {
	        var xslTransform = new XmlDocumentSerializable();

		    (int vacationAbsenceCode, int vacationCategoryDays, int vacationAbsenceCodeUnpaid, int vacationCategoryDaysUnpaid) = GetVacationCodesAndCategories(transaction);

		    // Unpaid handling is on whenever the unpaid code is anything other than -1; a stored 0
		    // still turns it on, with category 0.
		    var includeUnpaid = vacationAbsenceCodeUnpaid != UnpaidVacationNotDefined;

		    // Decides whether the department id column is an alphanumeric string or an int; the
		    // same choice is used when copying rows and when listing columns.
		    var departmentIdIsAlpha = _baseDataService.IsDepartmentIdAlphaNumeric(transaction);

		    var today = CurrentDate;
		    // The configured start of the vacation year, turned into a date for the report end
		    // below.
		    var ferieAarDepartmentStartDate = _baseDataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_aar_start, transaction);

		    var (vacationTransferRequests, users) = GetVacationTransferRequestsAndUsersDictionary(transaction);
		    // Transfer columns are added only if at least one report employee has a transfer
		    // request.
		    var isTransferRequests = vacationTransferRequests.Count > 0;

            SettSpraakkode();
            Tittel = WinTid.Rapporter_Ferierapport;

            DataSet reportDataSet;
            try
            {
				DataSet ds;

                // For planned vacation only, counting starts at the later of the report start and
                // today, so vacation planned in the past is not counted as planned.
                var vacationYearStartDate = DateTimeInterval.Start > today ? DateTimeInterval.Start : today;

                // A report that ends today or earlier loads no plans, so the planned columns stay
                // empty.
                if (DateTimeInterval.End > today)
                {
                    InitializeReportForPlannedAbsence(vacationYearStartDate, vacationAbsenceCode,
                        vacationAbsenceCodeUnpaid, transaction);
                }

                ds = _sqlDb.FerieRapport((FerieRapportCargo)ReportCargo, transaction);

	            // Reassigned to the vacation-year start derived from the setting and the report
	            // end; the earlier value served only the planned-vacation interval.
	            vacationYearStartDate = DatoHelper.HentFerieAarStartDato(ferieAarDepartmentStartDate, DateTimeInterval.End);

				// When the derived start is on or before the report end, subtracting a year from
				// both sides keeps that order, so the condition below holds and the value becomes
				// vacationYearStartDate again. Otherwise it stays one year earlier. The result is
				// the year start used for balances and transfer windows.
				var previousVacationYearStartDate = vacationYearStartDate.AddYears(-1);
				var previousVacationYearEndDate = DateTimeInterval.End.AddYears(-1).AddDays(1);
	            
	            if (previousVacationYearStartDate < previousVacationYearEndDate)//We are right in the middle of this years vacation year
	            {
					//look back to the start of the vacation year we are currently processing
		            previousVacationYearStartDate = previousVacationYearStartDate.AddYears(1);
	            }

                reportDataSet = new DataSet();
                var reportTable = new DataTable("Table");

                // The table is built with only the columns that apply: base columns first, then
                // transfer columns, then unpaid columns, in the same order as the format lists
                // below.
                reportTable.Columns.Add(departmentIdIsAlpha ? new DataColumn(DepartmentIdAlpha, typeof(string)) : new DataColumn(DepartmentId, typeof(int)));
                reportTable.Columns.Add(new DataColumn(Department, typeof(string)));
                reportTable.Columns.Add(new DataColumn(ExternalEmployeeId, typeof(long)));
                reportTable.Columns.Add(new DataColumn(Position, typeof(string)));
                reportTable.Columns.Add(new DataColumn(EarnedVacation, typeof(double)));
                reportTable.Columns.Add(new DataColumn(VacatonDaysThisYear, typeof(double)));
                reportTable.Columns.Add(new DataColumn(UsedVacationDays, typeof(double)));
                reportTable.Columns.Add(new DataColumn(VacationDaysRemaining, typeof(double)));
                reportTable.Columns.Add(new DataColumn(VacationPlanned, typeof(double)));
                reportTable.Columns.Add(new DataColumn(VacationDuePlanned, typeof(double)));

                if (isTransferRequests)
                {
                    reportTable.Columns.Add(new DataColumn(VacationTransferRequested, typeof(DateTime)));
                    reportTable.Columns.Add(new DataColumn(VacationTransferApproved, typeof(DateTime)));
                    reportTable.Columns.Add(new DataColumn(VacationAmountRequested, typeof(double)));
                    reportTable.Columns.Add(new DataColumn(VacationTransferApprovedBy, typeof(string)));
				}

                //Unpaid vacation
                if (includeUnpaid)
                {

                    reportTable.Columns.Add(new DataColumn(UnpaidVacationAllowance, typeof(double)));
                    reportTable.Columns.Add(new DataColumn(UnpaidVacationBalance, typeof(double)));
                    reportTable.Columns.Add(new DataColumn(UnpaidRemaining, typeof(double)));
                    reportTable.Columns.Add(new DataColumn(HolidayPlannedUnpaid, typeof(double)));
                    reportTable.Columns.Add(new DataColumn(HolidayDuePlannedUnpaid, typeof(double)));
                }


                // Holds the previous input row, so each row can be compared with the one before
                // it.
                DataRow previous = null;
                foreach (DataRow feriRad in ds.Tables[0].Rows)
                {
	                // The EmployeeId column is the key for the transfer-request dictionary.
	                var externalEmployeeId = Convert.ToInt32(feriRad[EmployeeId]);
					var positionId = Convert.ToInt64(feriRad[PositionId]);
	                // The employee's AllPositionIds drive both the result lookup and the
	                // planned-vacation filtering for this row.
	                var employee = _employeeService.GetEmployeeByPositionId(positionId, transaction, false);

					var isSameEmployee = EmployeeRepeatsWithDifferentPosition(feriRad, previous);
                    // Zeros are written into the input row before it is copied, so a repeated
                    // employee shows 0 earned and 0 allowance in the output.
                    if (isSameEmployee)
                    {
                        feriRad[EarnedVacation] = 0;
                        feriRad[VacatonDaysThisYear] = 0;
                        if (includeUnpaid)
                        {
                            feriRad[UnpaidVacationBalance] = 0;
                            feriRad[UnpaidVacationAllowance] = 0;
                            feriRad[UnpaidRemaining] = 0;
                        }
                    }

                    var ferieRad = reportTable.NewRow();
                    if (departmentIdIsAlpha)
                    {
                        ferieRad[DepartmentIdAlpha] = feriRad[DepartmentIdAlpha];
                    }
                    else
                    {
                        ferieRad[DepartmentId] = feriRad[DepartmentId];
                    }
                    ferieRad[Department] = feriRad[Department];
                    ferieRad[ExternalEmployeeId] = feriRad[ExternalEmployeeId];
                    ferieRad[Position] = feriRad[Position];
                    ferieRad[EarnedVacation] = feriRad[EarnedVacation];

                    // A missing earned value is shown as 0.
                    if (ferieRad.IsNull(EarnedVacation))
                    {
                        ferieRad[EarnedVacation] = 0;
                    }

                    ferieRad[VacatonDaysThisYear] = feriRad[VacatonDaysThisYear];
                    ferieRad[UsedVacationDays] = feriRad[UsedVacationDays];
                    ferieRad[VacationDaysRemaining] = feriRad[VacationDaysRemaining];

                    // An empty OverfortAar becomes 0, which never equals last year, so the
                    // carry-over block is skipped for that row.
                    var tilgodeAar = feriRad.IsNull(TransferredYear) ? 0 : int.Parse(feriRad[TransferredYear].ToString());
                    // An empty FerieDagerTimer value defaults to day counting.
                    var vacationCountDaysOrHours = feriRad.IsNull(VacationInDaysOrHours)
                        ? (int) FerieDagerTimer.Dager
                        : int.Parse(feriRad[VacationInDaysOrHours].ToString());

                    VacationBalances vacationBalance = null;
                    VacationBalances vacationBalanceUnpaid = null;
                    try
                    {

                        // Both categories are requested in one call even when unpaid is off; for a
                        // missing unpaid code this is category 999, and GetVacationBalances
                        // filters per category afterwards.
                        var allVacationResults = _resultService.ListDailyResultsForTimeIntervalAndCategories(
                            employee.AllPositionIds, ReportCargo.DateTimeInterval,
                            new List<int> { vacationCategoryDays, vacationCategoryDaysUnpaid }, transaction);

                        vacationBalance = GetVacationBalances(allVacationResults, vacationCategoryDays, employee,
                            transaction);

                        if (includeUnpaid)
                        {
                            vacationBalanceUnpaid = GetVacationBalances(allVacationResults, vacationCategoryDaysUnpaid,
                                employee, transaction);
                        }
                    }
                    catch (DataNotFoundException)
                    {
                    }

                    // Required before the direct double unboxing done in
                    // AddVacationBalanceCurrentYear.
                    if (ferieRad.IsNull(VacatonDaysThisYear))
                    {
                        ferieRad[VacatonDaysThisYear] = 0;
                    }

                    var vacationThisYear = Convert.ToDouble(ferieRad[VacatonDaysThisYear]);

                    // Used and remaining for paid vacation are computed against
                    // previousVacationYearStartDate.
                    AddVacationBalanceCurrentYear(ferieRad, vacationBalance, isSameEmployee, previousVacationYearStartDate,
                        vacationCountDaysOrHours, vacationThisYear, UsedVacationDays, VacationDaysRemaining, VacatonDaysThisYear);

                    if (includeUnpaid)
                    {
                        ferieRad[UnpaidVacationBalance] = feriRad[UnpaidVacationBalance];
                        ferieRad[UnpaidVacationAllowance] = feriRad[UnpaidVacationAllowance];
                        ferieRad[UnpaidRemaining] = feriRad[UnpaidRemaining];

                        if (ferieRad.IsNull(UnpaidVacationAllowance))
                        {
                            ferieRad[UnpaidVacationAllowance] = 0;
                        }

                        var vacationThisYearUnpaid = Convert.ToDouble(ferieRad[UnpaidVacationAllowance]);

                        // The unpaid pass reuses the same helper: UnpaidVacationBalance acts as
                        // used, UnpaidRemaining as remaining and UnpaidVacationAllowance as
                        // allowance, with the same days or hours flag.
                        AddVacationBalanceCurrentYear(ferieRad, vacationBalanceUnpaid, isSameEmployee,
                            previousVacationYearStartDate,
                            vacationCountDaysOrHours, vacationThisYearUnpaid, UnpaidVacationBalance, UnpaidRemaining, UnpaidVacationAllowance);
                    }

                    // When the row carries vacation over from last calendar year and the report
                    // ends before the current year, the allowance is replaced with last year's
                    // figure and remaining is recomputed. This overrides the values written just
                    // above.
                    if (tilgodeAar == today.Year - 1)
                    {
                        if (DateTimeInterval.End.Year < today.Year)
                        {
                            ferieRad[VacatonDaysThisYear] = feriRad[VacationDaysLastYear];

                            if (ferieRad.IsNull(VacatonDaysThisYear))
                            {
                                ferieRad[VacatonDaysThisYear] = 0;
                            }

                            // With no accumulated result, remaining is last year's figure, or 0
                            // when that is empty.
                            if (vacationBalance?.AccumulatedCategoryCargo == null)// they havent used any vacation
                            {

                                if (feriRad.IsNull(VacationDaysLastYear))
                                {
                                    ferieRad[VacationDaysRemaining] = 0;
                                }
                                else
                                {
                                    ferieRad[VacationDaysRemaining] = feriRad[VacationDaysLastYear];
                                }
                            }
                            else if (Math.Abs((double)ferieRad[VacatonDaysThisYear]) < 0.00001)//HOPPSANN HACK
                            {
                                ferieRad[VacationDaysRemaining] = 0;
                            }
                            else if (vacationBalance.AccumulatedCategoryCargo.Dato.Year <
                                     DateTimeInterval.Start.Year) //Her har han overført ferie i år som han ikke har brukt opp
                            {
                                ferieRad[VacationDaysRemaining] = (double)ferieRad[VacatonDaysThisYear];
                            }
                            else
                            {
                                // For example, a carried allowance of 10 and an accumulated
                                // ResultatDager of "3" give remaining 7.
                                ferieRad[VacationDaysRemaining] = (double)ferieRad[VacatonDaysThisYear] -
                                                                  double.Parse(
                                                                      vacationBalance.AccumulatedCategoryCargo
                                                                          .ResultatDager);
                            }
                        }
                    }

                    // Runs after remaining is final, because planned-due is computed from the
                    // remaining column.
                    if (_plannedHolidayList != null)
                    {
                        AddPlannedVacation(_plannedHolidayList, employee, ferieRad, positionId, vacationCountDaysOrHours,
                            isSameEmployee, _vacationCodeCargo, VacationPlanned, VacationDuePlanned,
                            VacationDaysRemaining, transaction);
                    }

                    if (isTransferRequests)
                    {
                        // Transfer windows start at the same year start used for the balances.
                        AddTransferApprovals(ferieRad, externalEmployeeId, previousVacationYearStartDate, vacationTransferRequests, users);
                    }

                    if (includeUnpaid)
                    {
                        if (_plannedHolidayListUnpaid != null)
                        {
                            // Unpaid planned-due is computed from UnpaidRemaining in the same way.
                            AddPlannedVacation(_plannedHolidayListUnpaid, employee, ferieRad, positionId, vacationCountDaysOrHours,
                                isSameEmployee, _vacationCodeCargoUnpaid, HolidayPlannedUnpaid, HolidayDuePlannedUnpaid,
                                UnpaidRemaining, transaction);
                        }
                    }

                    reportTable.Rows.Add(ferieRad);
                    // The row is marked unchanged after it is added, so the table's XML carries
                    // plain current values.
                    ferieRad.AcceptChanges();
                    // The input row is kept, not the output row, because only its
                    // ExternalEmployeeId is compared on the next pass.
                    previous = feriRad;
                }

                reportDataSet.Tables.Add(reportTable);
            }
            catch (Exception)
            {
                throw;
            }
            var formatParameters = new FormatParameters();

		    // Must name the same department column that was added to the table.
		    var depId = departmentIdIsAlpha ? DepartmentIdAlpha : DepartmentId;
            formatParameters.Kolonner = new[]
            {
				depId,
                Department,
                ExternalEmployeeId,
                Position,
                EarnedVacation,
                VacatonDaysThisYear,
                UsedVacationDays,
                VacationDaysRemaining,
                VacationPlanned,
                VacationDuePlanned,
            };

            // Headings are kept in step with Kolonner: each block that appends columns below also
            // appends the same number of headings in the same order.
            var variables = new[]
            {
				WinTid.AvdelingFormAvdelingNr,
                WinTid.WinTid_Generell_Avdeling,
                WinTid.WinTid_Generell_Ansattnr,
                WinTid.WinTid_Generell_Ansatt,
                WinTid.Rapporter_OpptjentFerie,
                WinTid.Rapporter_FeriedagerIAar,
                WinTid.Rapporter_BrukteFeriedager,
                WinTid.Rapporter_TilgodeFeriedager,
                WinTid.WinTid_HolidayReport_PlannedHoliday,
                WinTid.WinTid_HolidayReport_PlannedDueHoliday
            };

            formatParameters.NumeriskeKolonner = new[]
            {
                EarnedVacation,
                VacatonDaysThisYear,
                UsedVacationDays,
                VacationDaysRemaining,
                VacationPlanned,
                VacationDuePlanned
            };

            // Totals are grouped on the department name only when the report is sorted by
            // department.
            if (Sortering == SorteringTypeEnum.Avdeling)
            {
                formatParameters.TotalKolonne = Department;
            }

            if (isTransferRequests)
            {

                var kolonner = new List<string>(formatParameters.Kolonner) { VacationTransferRequested, VacationTransferApproved, VacationAmountRequested, VacationTransferApprovedBy };
                formatParameters.Kolonner = kolonner.ToArray();

                variables = new List<string>(variables) { WinTid.TransferRequested, WinTid.TransferApproved, WinTid.VacationToTransfer, WinTid.ApprovedBy }.ToArray();

                // The two transfer date columns are listed as numeric and also as date columns.
                var numeriskeKolonner = new List<string>(formatParameters.NumeriskeKolonner)
                    { VacationAmountRequested, VacationTransferRequested, VacationTransferApproved };
                formatParameters.NumeriskeKolonner = numeriskeKolonner.ToArray();

                var datoKolonner = new List<string>() { VacationTransferRequested, VacationTransferApproved };
                formatParameters.DatoKolonner = datoKolonner.ToArray();

            }

            // Unpaid columns are appended after the transfer columns, matching the order in which
            // they were added to the table.
            if (includeUnpaid)
            {
                var kolonner = new List<string>(formatParameters.Kolonner)
                {
                    UnpaidVacationAllowance,
                    UnpaidVacationBalance,
                    UnpaidRemaining,
                    HolidayPlannedUnpaid,
                    HolidayDuePlannedUnpaid
                };
                formatParameters.Kolonner = kolonner.ToArray();

                var numeriskeKolonner = new List<string>(formatParameters.NumeriskeKolonner)
                {
                    UnpaidVacationAllowance,
                    UnpaidVacationBalance,
                    UnpaidRemaining,
                    HolidayPlannedUnpaid,
                    HolidayDuePlannedUnpaid
                };
                formatParameters.NumeriskeKolonner = numeriskeKolonner.ToArray();

                variables = new List<string>(variables) { WinTid.UnpaidCurrentYear, WinTid.UnpaidVacation, WinTid.UnpaidRemaining, WinTid.UnpaidPlanned, WinTid.UnpaidDue }.ToArray();
            }

            // The DataSet's XML is formatted by the base class, then its column headings are
            // replaced with the localized texts, and the result is returned as a one-element list.
            xslTransform.LoadXml(reportDataSet.GetXml());
		    xslTransform = GenererRapportXML(xslTransform, formatParameters, true, true);
			xslTransform = ByttKolonneOverskrifter(xslTransform, variables);

			List<XmlDocumentSerializable> returList = new List<XmlDocumentSerializable>();
			returList.Add(xslTransform);
			return returList;
		}
	}
}
