/*
 * Builds an absence-percentage report as one XML document. For each selected department it sums
 * categorised daily results into up to three configured value columns and divides each by worked
 * hours, once for the report period and once for the year so far. HentRapport drives the flow:
 * InitializeReport loads the setup, employee positions, daily results and work hours into fields,
 * then GetResultListForSelectedGroup turns each department into a block of rows through the
 * builder for the chosen grouping. Group totals and a grand total are appended, and
 * GenerateAbsencePercentReportXml renders the flat list. Every figure comes either from
 * CreateDetailResult, working from position ids, or from CreateSummaryResult, working from other
 * rows, and RowType decides both how a row is drawn and which rows later totals add up. Cells are
 * placed by position only, so the column order in the heading builders and in WriteResults must
 * stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Enhet;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// DateTimeInterval, VisDetaljer, Sortering, Spraakkode, _rapportType and LagKolonne come from
    /// RapportBase, since the class declares none of them. The private fields are filled by
    /// InitializeReport and read by every later step.
    /// </summary>
    internal class AbsencePercentReport : RapportBase
    {
        /// <summary>
        /// Setup chosen by SetupId: the three category lists behind the value columns, the
        /// work-hour and not-included category lists, the column headings and the report name. It
        /// is null until InitializeReport loads it, and every row and XML builder dereferences it.
        /// </summary>
        private AbsencePercentReportSetupCargo _setupCargo;
        /// <summary>
        /// Loaded only for the ByDepartmentPositionCategory grouping and null otherwise; only the
        /// methods of that grouping iterate it.
        /// </summary>
        private GeneriskIdOgCargoListe<int, StillingskategoriCargo> _positionCategoryList;
        /// <summary>
        /// Employee positions per department number. It starts as an empty dictionary, so when
        /// EmployeeList is empty and nothing is loaded every department lookup misses and the
        /// department is skipped instead of failing.
        /// </summary>
        private Dictionary<int, List<AbsencePercentReportEmployeesCargo>> _employeeListAll = new Dictionary<int, List<AbsencePercentReportEmployeesCargo>>();
        /// <summary>
        /// Year-to-date window from the first day of the report end's year to the report end date,
        /// or to the day before when the report ends today.
        /// </summary>
        private SupportLibrary.SupportLib.DateTimeInterval _soFarThisYear;
        private readonly RapporteringSqlDB _sqlDb;
        private bool _alphaNumericDepartment;
        /// <summary>
        /// Daily results grouped by AnsattNr. GetGroupedDatasetsForPositionsList reads them with
        /// the position ids it is given. The field stays null until InitializeEmployeeResults runs.
        /// </summary>
        private Dictionary<long, List<DagligResultatTabellCargo>> _resultList;
        /// <summary>
        /// Scheduled work-length records grouped by AnsattNr. They are read only when the setup
        /// lists no work-hour categories, and the field stays null until InitializeEmployeeResults
        /// runs.
        /// </summary>
        private Dictionary<long, List<EmployeeWorkHourCargo>> _workHoursInReport;
        private readonly ResultatService _resultService = new ResultatService();
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsencePercentReport));

        public AbsencePercentReport()
        {
            // The data fields are left unset or null here; InitializeReport fills them at the
            // start of HentRapport.
            Log.TraceEntry();

            _rapportType = Cargo.RapportTypeEnum.AbsencePercentReport;
            _setupCargo = null;
            _positionCategoryList = null;
            _sqlDb = new RapporteringSqlDB();
            Log.TraceExit();
        }

        #region properties

        /// <summary>
        /// Id of the saved setup that InitializeReport loads and casts to
        /// AbsencePercentReportSetupCargo; the setup decides which value columns exist at all.
        /// </summary>
        public int SetupId { get; set; }
        /// <summary>
        /// Departments to report on. A department with no matching employee positions yields no
        /// rows, and blocks are ordered by department name, not by this list's order.
        /// </summary>
        public RelationCargoList<AvdelingCargo> DepartmentList { get; set; }
        /// <summary>
        /// Keys are calculation schema ids. An empty list means work lengths are fetched without
        /// any schema filter.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> CalculationSchemaList { get; set; }
        /// <summary>
        /// Picks the row builder for each department, the group totals appended after the blocks,
        /// the label column headings and the department header text.
        /// </summary>
        public AbsencePercentReportGroupByEnum GroupBy { get; set; }
        /// <summary>
        /// Passed unchanged to the department position query in InitializeEmployeeResults.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Only the PositionId of each value is read. An empty list skips all data loading, so the
        /// report then has no department blocks.
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList EmployeeList { get; set; }

        #endregion

        /// <summary>
        /// The order of calls matters. InitializeReport must fill the fields before any row is
        /// built. Group totals are appended after every department block, and the grand total is
        /// appended last so it renders as the final table row. The result is a list holding one
        /// document.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();

            InitializeReport(transaction);

            // A flat list of department blocks in department-name order. Each row carries a
            // RowType that the totals below and the XML writers switch on.
            var resultList = GetResultListForSelectedGroup();

            // The gender, work-percent and category totals are appended after all department
            // blocks and before the grand total. The ByDepartment grouping adds none of them.
            switch (GroupBy)
            {
                case AbsencePercentReportGroupByEnum.ByDepartmentGender:
                {
                    var totalSummaryByDepartmentGender = GetTotalSummaryDepartmentGender(resultList);
                    resultList.AddRange(totalSummaryByDepartmentGender);
                    break;
                }
                case AbsencePercentReportGroupByEnum.ByDepartmentWorkPercent:
                {
                    var totalSummaryByWorkPercentGender = GetTotalSummaryWorkPercentGender(resultList);
                    resultList.AddRange(totalSummaryByWorkPercentGender);
                    break;
                }
                case AbsencePercentReportGroupByEnum.ByDepartmentPositionCategory:
                {
                    var totalSummaryByCategoryGender = GetTotalSummaryPositionCategoryGender(resultList);
                    resultList.AddRange(totalSummaryByCategoryGender);
                    break;
                }
            }

            List<AbsencePercentReportResultsCargo> totalSummary;
            // In the non-detailed ByDepartment grouping each department is a single detail row with
            // no DepartmentSummary row. The grand total is therefore summed over every row instead
            // of over department summaries.
            if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartment && !VisDetaljer)
            {
                totalSummary = new List<AbsencePercentReportResultsCargo>();
                var totalRow = CreateSummaryResult(resultList,
                    AbsencePercentReportRowTypeEnum.TotalSummary,
                    WinTid.Totalt);
                totalSummary.Add(totalRow);
            }
            else
            {
                totalSummary = GetTotalSummary(resultList);
            }

            // Appended last so it becomes the bottom row of the table.
            resultList.AddRange(totalSummary);

            var doc = GenerateAbsencePercentReportXml(resultList);

            Log.TraceExit(doc);
            return new List<XmlDocumentSerializable> { doc };
        }

        /// <summary>
        /// Loads every data set the row builders read, over one window wide enough for both the
        /// report period and the year to date. CreateDetailResult can then split the figures by
        /// date in memory with no further queries.
        /// </summary>
        private void InitializeEmployeeResults(ITransactionHelper t)
        {
            // The window starts at the earlier of the year start and the report start. A report
            // period inside one year starts the load on the first day of that year; a period that
            // begins in the previous year starts it at the report start. The end is the report
            // end, which is never before the year-to-date end.
            var resultStart = DateTimeHelper.MinOfDates(_soFarThisYear.Start, DateTimeInterval.Start, false);
            var resultEnd = DateTimeInterval.End;
            var workingInPeriod =
                new SupportLibrary.SupportLib.DateTimeInterval(resultStart, resultEnd, false);

            // These position ids drive all three queries, so daily results and work lengths exist
            // only for positions in EmployeeList.
            var positionIds = EmployeeList.Select(x => x.Value.PositionId).ToList();

            // The query rows are grouped by department id. GetResultListForSelectedGroup looks
            // blocks up by AvdelingNr, so a selected department whose id does not appear here
            // yields no block.
            _employeeListAll = _sqlDb.ListAllPositionsForSelectedDepartments(UserId, workingInPeriod, positionIds,
                t)
                .GroupBy(x => x.DepartmentId)
                .ToDictionary(x => x.Key, x => x.Select(y => y).ToList());

            // Each group keeps every daily result row for its AnsattNr across the whole load
            // window; the date filtering happens later per column.
            _resultList = _resultService.ListDagligResultat(positionIds, workingInPeriod, t).GroupBy(x => x.AnsattNr)
                .ToDictionary(x => x.Key, x => x.Select(y => y).ToList());

            // With no schema selected, work lengths come from HentArbLenAnsattWithDato. Otherwise
            // only the lengths for the selected schema ids are fetched.
            var workHours = CalculationSchemaList.Count == 0
                ? _sqlDb.HentArbLenAnsattWithDato(positionIds, workingInPeriod, t)
                : _sqlDb.GetWorkHoursForPositionDatesAndSchemas(positionIds, CalculationSchemaList.Keys.ToList(),
                    workingInPeriod, t);

            // Only the values of the returned dictionary are used; they are regrouped by AnsattNr.
            _workHoursInReport =
                workHours.Values.GroupBy(x => x.AnsattNr)
                    .ToDictionary(x => x.Key, x => x.Select(y => y).ToList());
        }

        /// <summary>
        /// Prepares all shared state in one pass: the year-to-date window, the setup, the employee
        /// data when positions are selected, position categories for that grouping, and the flag
        /// that decides how department codes are shown.
        /// </summary>
        private void InitializeReport(ITransactionHelper t)
        {
            var resultThisYearEnd = DateTimeInterval.End;

            // The year to date stops at yesterday when the report ends today, while the report
            // period itself keeps today. For any other end date both windows end on the same day.
            if (DateTimeInterval.End == DateTime.Today)
            {
                resultThisYearEnd = DateTime.Today.AddDays(-1);
            }

            // The year comes from the end date, so a report period that crosses a year boundary
            // has a year-to-date window starting on the first day of the later year.
            var resultThisYearStart = new DateTime(DateTimeInterval.End.Year, 1, 1);

            var setupService = new OppsettService();

            _soFarThisYear = new SupportLibrary.SupportLib.DateTimeInterval(resultThisYearStart, resultThisYearEnd,
                false);

            // The cast throws InvalidCastException if the setup stored under SetupId is of another
            // type.
            _setupCargo =
                (AbsencePercentReportSetupCargo)
                setupService.HentOppsett(oppsettCargoTypeEnum.AbsencePercentReport,
                    SetupId,
                    t);

            // With no positions the queries are skipped and _resultList and _workHoursInReport
            // stay null. That works only because _employeeListAll then stays empty, so no
            // department ever reaches CreateDetailResult.
            if (EmployeeList.Count > 0)
            {
                InitializeEmployeeResults(t);
            }

            // Only this grouping reads _positionCategoryList, so the categories are fetched only
            // for it.
            if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentPositionCategory)
            {
                var positionCategoryService = new StillingsKategoriService();
                _positionCategoryList = positionCategoryService.HentStillingsKategorier(t);
            }

            var wtSystemService = new GrunndataService();
            var valueResult = wtSystemService.GetWtSystemValue(wtSystemNokkelEnum.avdeling_nr_alfa, t);

            // A missing system value or any value other than the exact string "1" leaves
            // department labels numeric.
            if (valueResult != null && valueResult.Value == "1")
            {
                _alphaNumericDepartment = true;
            }
        }

        /// <summary>
        /// Builds each department's rows in parallel, then orders the blocks by department name
        /// using the current culture and flattens them into one list. The parallel work reads the
        /// shared fields and builds new rows and lists of its own.
        /// </summary>
        private List<AbsencePercentReportResultsCargo> GetResultListForSelectedGroup()
        {
            var resultByDepartment = DepartmentList.AsParallel()
                .Select(department =>
                {
                    List<AbsencePercentReportResultsCargo> results = null;
                    // A department number with no employee group contributes an empty block with a
                    // null name, which adds no rows after flattening.
                    if (!_employeeListAll.TryGetValue(department.AvdelingNr, out var employeeList))
                        return (GroupName: null, Results: Enumerable.Empty<AbsencePercentReportResultsCargo>());

                    // Exactly one builder matches each grouping. A GroupBy value that matches none
                    // leaves results null, and the department then comes out empty.
                    if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartment)
                    {
                        results = VisDetaljer
                            ? GetResultsForListOfEmployeesDepartmentDetailed(employeeList, department)
                            : GetResultsForListOfEmployeesDepartment(employeeList, department);
                    }

                    if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentGender)
                    {
                        results = GetResultsForListOfEmployeesDepartmentGender(employeeList, department);
                    }

                    if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentWorkPercent)
                    {
                        results = GetResultsForListOfEmployeesDepartmentWorkPercentGender(employeeList, department);
                    }

                    if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentPositionCategory)
                    {
                        results = GetResultsForListOfEmployeesDepartmentPositionCategoryGender(employeeList, department);
                    }

                    return (
                        GroupName: department.Navn,
                        Results: results ?? Enumerable.Empty<AbsencePercentReportResultsCargo>());
                })
                .ToList();

            // PLINQ returns the blocks in no fixed order, so this sort is what gives the report
            // its department order. List.Sort is not stable, so two departments with the same name
            // may appear in either order.
            resultByDepartment.Sort((first, second) =>
                string.Compare(first.GroupName, second.GroupName, StringComparison.CurrentCulture));

            return resultByDepartment.SelectMany(x => x.Results).ToList();
        }

        /// <summary>
        /// Grand total built only from DepartmentSummary rows, since each of those already sums its
        /// block. Adding detail rows too would count the same hours twice, and the group totals
        /// appended earlier are Detail rows, so they are left out as well.
        /// </summary>
        private List<AbsencePercentReportResultsCargo> GetTotalSummary(
            List<AbsencePercentReportResultsCargo> resultList)
        {
            var totalSummary = new List<AbsencePercentReportResultsCargo>();
            var departmentList = resultList.Where(result => result.RowType == AbsencePercentReportRowTypeEnum.DepartmentSummary)
                .ToList();

            var totalRow = CreateSummaryResult(departmentList, AbsencePercentReportRowTypeEnum.TotalSummary,
                WinTid.Totalt);
            totalSummary.Add(totalRow);

            return totalSummary;
        }

        /// <summary>
        /// Report-wide work-percent totals. For men, women, other and not specified, in that order,
        /// it adds a part-time row, a full-time row and a gender total. Each row is summed over
        /// every row in the list with a matching Gender (and FullTime flag), and each is a Detail
        /// row, so the grand total skips them.
        /// </summary>
        private List<AbsencePercentReportResultsCargo> GetTotalSummaryWorkPercentGender(
            List<AbsencePercentReportResultsCargo> resultList)
        {
            var totalSummary = new List<AbsencePercentReportResultsCargo>();

            var partTimeMenSummary = GetSummaryGender(resultList, GenderEnum.Male, false,
                WinTid.PartTimeMen,
                WinTid.TotalPartTime_Men);
            totalSummary.Add(partTimeMenSummary);

            var fullTimeMenSummary = GetSummaryGender(resultList, GenderEnum.Male, true, WinTid.FullTimeMen,
                WinTid.TotalFullTime_Men);
            totalSummary.Add(fullTimeMenSummary);

            var totalMen = GetTotalSummaryGender(resultList, GenderEnum.Male);
            totalSummary.Add(totalMen);

            var partTimeWomenSummary = GetSummaryGender(resultList, GenderEnum.Female, false,
                WinTid.PartTimeWomen,
                WinTid.TotalPartTime_Women);
            totalSummary.Add(partTimeWomenSummary);

            var fullTimeWomenSummary = GetSummaryGender(resultList, GenderEnum.Female, true,
                WinTid.FullTimeWomen,
                WinTid.TotalFullTime_Women);
            totalSummary.Add(fullTimeWomenSummary);

            var totalWomen = GetTotalSummaryGender(resultList, GenderEnum.Female);
            totalSummary.Add(totalWomen);

            var partTimeOtherSummary = GetSummaryGender(resultList, GenderEnum.Other, false,
                WinTid.PartTimeOther,
                WinTid.TotalPartTime_Other);
            totalSummary.Add(partTimeOtherSummary);

            var fullTimeOtherSummary = GetSummaryGender(resultList, GenderEnum.Other, true, WinTid.FullTimeOther,
                WinTid.TotalFullTime_Other);
            totalSummary.Add(fullTimeOtherSummary);

            var totalOther = GetTotalSummaryGender(resultList, GenderEnum.Other);
            totalSummary.Add(totalOther);

            var partTimeNotSpecifiedSummary = GetSummaryGender(resultList, GenderEnum.NotSpecified, false,
                WinTid.PartTimeNotSpecified,
                WinTid.TotalPartTime_NotSpecified);
            totalSummary.Add(partTimeNotSpecifiedSummary);

            var fullTimeNotSpecifiedSummary = GetSummaryGender(resultList, GenderEnum.NotSpecified, true,
                WinTid.FullTimeNotSpecified,
                WinTid.TotalFullTime_NotSpecified);
            totalSummary.Add(fullTimeNotSpecifiedSummary);

            var totalNotSpecified = GetTotalSummaryGender(resultList, GenderEnum.NotSpecified);
            totalSummary.Add(totalNotSpecified);

            return totalSummary;
        }

        /// <summary>
        /// Sums the rows of one gender that have the given FullTime flag. CreateSummaryResult
        /// labels the row with resultCaption, but the next step overwrites GroupName with
        /// groupName, so groupName is the label the report shows.
        /// </summary>
        private AbsencePercentReportResultsCargo GetSummaryGender(List<AbsencePercentReportResultsCargo> resultList,
            GenderEnum gender, bool isFullTime, string resultCaption, string groupName)
        {
            var summaryResult = isFullTime
                ? resultList.Where(result => result.Gender == gender && result.FullTime).ToList()
                : resultList.Where(result => result.Gender == gender && !result.FullTime).ToList();

            // The Detail type keeps the row out of GetTotalSummary, which adds only
            // DepartmentSummary rows.
            var summaryRow = CreateSummaryResult(summaryResult, AbsencePercentReportRowTypeEnum.Detail, resultCaption);
            summaryRow.GroupName = groupName;

            return summaryRow;
        }

        /// <summary>
        /// Report-wide position-category totals. For men, women, other and not specified, in that
        /// order, it adds one row per category and then the gender total. Unlike the department
        /// blocks, a row is emitted for every category even when nothing matches; such a row has
        /// zero sums and zero percentages.
        /// </summary>
        private List<AbsencePercentReportResultsCargo> GetTotalSummaryPositionCategoryGender(
            List<AbsencePercentReportResultsCargo> resultList)
        {
            var totalSummary = new List<AbsencePercentReportResultsCargo>();

            foreach (var category in _positionCategoryList)
            {
                // Matches the department category rows by Gender and PositionCategoryId. Those
                // fields survive because CreateDetailResult fills and returns the same object it
                // was given.
                var summaryResult = resultList.Where(result =>
                    result.Gender == GenderEnum.Male && result.PositionCategoryId == category.StillingskategoriNr)
                    .ToList();

                var summaryRow = CreateSummaryResult(summaryResult, AbsencePercentReportRowTypeEnum.Detail,
                    category.Navn + " " + WinTid.SSBReportMen);

                totalSummary.Add(summaryRow);
            }

            var totalManRow = GetTotalSummaryGender(resultList, GenderEnum.Male);
            totalSummary.Add(totalManRow);

            foreach (var category in _positionCategoryList)
            {
                var summaryResult = resultList.Where(result =>
                    result.Gender == GenderEnum.Female && result.PositionCategoryId == category.StillingskategoriNr)
                    .ToList();

                var summaryRow = CreateSummaryResult(summaryResult, AbsencePercentReportRowTypeEnum.Detail,
                    category.Navn + " " + WinTid.SSBReportWomen);

                totalSummary.Add(summaryRow);
            }

            var totalWomanRow = GetTotalSummaryGender(resultList, GenderEnum.Female);
            totalSummary.Add(totalWomanRow);

            foreach (var category in _positionCategoryList)
            {
                var summaryResult = resultList.Where(result =>
                    result.Gender == GenderEnum.Other && result.PositionCategoryId == category.StillingskategoriNr)
                    .ToList();

                var summaryRow = CreateSummaryResult(summaryResult, AbsencePercentReportRowTypeEnum.Detail,
                    category.Navn + " " + WinTid.Other);

                totalSummary.Add(summaryRow);
            }

            var otherTotalRow = GetTotalSummaryGender(resultList, GenderEnum.Other);
            totalSummary.Add(otherTotalRow);

            foreach (var category in _positionCategoryList)
            {
                var summaryResult = resultList.Where(result =>
                    result.Gender == GenderEnum.NotSpecified && result.PositionCategoryId == category.StillingskategoriNr)
                    .ToList();

                var categoryGenderSummary = CreateSummaryResult(summaryResult, AbsencePercentReportRowTypeEnum.Detail,
                    category.Navn + " " + WinTid.NotSpecified);

                totalSummary.Add(categoryGenderSummary);
            }

            var notSpecifiedTotalRow = GetTotalSummaryGender(resultList, GenderEnum.NotSpecified);
            totalSummary.Add(notSpecifiedTotalRow);

            return totalSummary;
        }

        /// <summary>
        /// Report-wide gender totals for men, women, other and not specified, in that order. Each
        /// row is emitted even when that gender has no rows, in which case it is all zeros.
        /// </summary>
        private List<AbsencePercentReportResultsCargo> GetTotalSummaryDepartmentGender(
            List<AbsencePercentReportResultsCargo> resultList)
        {
            var totalSummary = new List<AbsencePercentReportResultsCargo>();

            var totalManRow = GetTotalSummaryGender(resultList, GenderEnum.Male);
            totalSummary.Add(totalManRow);

            var totalWomanRow = GetTotalSummaryGender(resultList, GenderEnum.Female);
            totalSummary.Add(totalWomanRow);

            var otherTotalRow = GetTotalSummaryGender(resultList, GenderEnum.Other);
            totalSummary.Add(otherTotalRow);

            var notSpecifiedTotalRow = GetTotalSummaryGender(resultList, GenderEnum.NotSpecified);
            totalSummary.Add(notSpecifiedTotalRow);

            return totalSummary;
        }

        /// <summary>
        /// Sums every row whose Gender equals the argument. Any gender other than Male, Female or
        /// Other gets the not-specified caption. The returned row is marked with the gender it
        /// covers.
        /// </summary>
        private AbsencePercentReportResultsCargo GetTotalSummaryGender(List<AbsencePercentReportResultsCargo> resultList,
            GenderEnum gender)
        {
            var summaryResult = resultList.Where(result => result.Gender == gender).ToList();
            var summaryCaption = gender == GenderEnum.Male
                ? WinTid.TotalMen
                : gender == GenderEnum.Female
                    ? WinTid.TotalWomen
                    : gender == GenderEnum.Other
                        ? WinTid.TotalOther
                        : WinTid.TotalNotSpecified;

            var summaryRow =
                CreateSummaryResult(summaryResult, AbsencePercentReportRowTypeEnum.Detail, summaryCaption);
            summaryRow.Gender = gender;

            return summaryRow;
        }

        /// <summary>
        /// Department block for the position-category grouping. It starts with a header, then for
        /// men, women, other and not specified it adds the category rows that have positions
        /// followed by that gender's total, and it ends with a department total. Categories without
        /// positions and genders without rows are left out. Women's rows are built first but
        /// appended after men's.
        /// </summary>
        private List<AbsencePercentReportResultsCargo>
            GetResultsForListOfEmployeesDepartmentPositionCategoryGender(
                List<AbsencePercentReportEmployeesCargo> listOfEmployees, AvdelingCargo department)
        {
            var completeList = new List<AbsencePercentReportResultsCargo>();
            var menResults = new List<AbsencePercentReportResultsCargo>();
            var womenResult = new List<AbsencePercentReportResultsCargo>();
            var otherResult = new List<AbsencePercentReportResultsCargo>();
            var notSpecifiedResult = new List<AbsencePercentReportResultsCargo>();
            var totalResult = new List<AbsencePercentReportResultsCargo>();

            var departmentHeader = new AbsencePercentReportResultsCargo
            {
                RowType = AbsencePercentReportRowTypeEnum.DepartmentHeader,
                DepartmentId = department.AvdelingNr,
                DepartmentIdAlpha = department.Alfa,
                DepartmentName = department.Navn
            };
            completeList.Add(departmentHeader);

            foreach (var positionCategory in _positionCategoryList)
            {
                // Categories are walked in _positionCategoryList order, so rows within a gender
                // follow that order.
                var womanPositions = listOfEmployees.Where(employee =>
                        employee.Gender == GenderEnum.Female && employee.PositionCategoryId == positionCategory.StillingskategoriNr)
                    .Select(woman => woman.PositionId).ToList();

                if (womanPositions.Count > 0)
                {
                    var categoryWomanResult = new AbsencePercentReportResultsCargo
                    {
                        Gender = GenderEnum.Female,
                        PositionCategoryId = positionCategory.StillingskategoriNr
                    };

                    categoryWomanResult = CreateDetailResult(womanPositions, categoryWomanResult);
                    categoryWomanResult.GroupName = positionCategory.Navn + " " + WinTid.SSBReportWomen;
                    womenResult.Add(categoryWomanResult);
                }
            }

            // The gender total goes into the gender's own list, so it renders under its category
            // rows, and into totalResult, which the department summary adds up. Summing category
            // rows and gender totals together would double every figure.
            if (womenResult.Count > 0)
            {
                var totalWomenRow = CreateSummaryResult(womenResult,
                    AbsencePercentReportRowTypeEnum.Detail, WinTid.TotalWomen);

                womenResult.Add(totalWomenRow);
                totalResult.Add(totalWomenRow);
            }

            foreach (var positionCategory in _positionCategoryList)
            {
                var menPositions = listOfEmployees.Where(employee =>
                        employee.Gender == GenderEnum.Male && employee.PositionCategoryId == positionCategory.StillingskategoriNr)
                    .Select(man => man.PositionId).ToList();

                if (menPositions.Count > 0)
                {
                    var categoryMenResult = new AbsencePercentReportResultsCargo
                    {
                        Gender = GenderEnum.Male,
                        PositionCategoryId = positionCategory.StillingskategoriNr
                    };

                    categoryMenResult = CreateDetailResult(menPositions, categoryMenResult);
                    categoryMenResult.GroupName = positionCategory.Navn + " " + WinTid.SSBReportMen;
                    menResults.Add(categoryMenResult);
                }
            }

            if (menResults.Count > 0)
            {
                var totalMenRow = CreateSummaryResult(menResults,
                    AbsencePercentReportRowTypeEnum.Detail, WinTid.TotalMen);
                menResults.Add(totalMenRow);
                totalResult.Add(totalMenRow);
            }

            foreach (var positionCategory in _positionCategoryList)
            {
                var otherPositions = listOfEmployees.Where(employee =>
                        employee.Gender == GenderEnum.Other &&
                        employee.PositionCategoryId == positionCategory.StillingskategoriNr)
                    .Select(x => x.PositionId).ToList();

                if (otherPositions.Count > 0)
                {
                    var categoryOtherResult = new AbsencePercentReportResultsCargo
                    {
                        Gender = GenderEnum.Other,
                        PositionCategoryId = positionCategory.StillingskategoriNr
                    };

                    categoryOtherResult = CreateDetailResult(otherPositions, categoryOtherResult);
                    categoryOtherResult.GroupName = positionCategory.Navn + " " + WinTid.Other;
                    otherResult.Add(categoryOtherResult);
                }
            }

            if (otherResult.Count > 0)
            {
                var totalOtherRow = CreateSummaryResult(otherResult, AbsencePercentReportRowTypeEnum.Detail,
                    WinTid.TotalOther);
                otherResult.Add(totalOtherRow);
                totalResult.Add(totalOtherRow);
            }

            foreach (var positionCategory in _positionCategoryList)
            {
                var unspecifiedPositions = listOfEmployees.Where(employee =>
                        employee.Gender == GenderEnum.NotSpecified &&
                        employee.PositionCategoryId == positionCategory.StillingskategoriNr)
                    .Select(x => x.PositionId).ToList();

                if (unspecifiedPositions.Count > 0)
                {
                    var categoryNotSpecifiedResult = new AbsencePercentReportResultsCargo
                    {
                        Gender = GenderEnum.NotSpecified,
                        PositionCategoryId = positionCategory.StillingskategoriNr
                    };

                    categoryNotSpecifiedResult =
                        CreateDetailResult(unspecifiedPositions, categoryNotSpecifiedResult);

                    categoryNotSpecifiedResult.GroupName = positionCategory.Navn + " " + WinTid.NotSpecified;

                    notSpecifiedResult.Add(categoryNotSpecifiedResult);
                }
            }

            if (notSpecifiedResult.Count > 0)
            {
                var totalNotSpecifiedRow = CreateSummaryResult(notSpecifiedResult,
                    AbsencePercentReportRowTypeEnum.Detail, WinTid.TotalNotSpecified);
                notSpecifiedResult.Add(totalNotSpecifiedRow);
                totalResult.Add(totalNotSpecifiedRow);
            }

            // The append order here, not the build order above, sets the on-screen order: men,
            // women, other, not specified.
            completeList.AddRange(menResults);
            completeList.AddRange(womenResult);
            completeList.AddRange(otherResult);
            completeList.AddRange(notSpecifiedResult);

            // The department total is built from the gender totals only. For example, women with
            // 40 h absence of 800 h and men with 10 h of 200 h give 50 h of 1000 h, which is 5 %.
            // The row gets only the TotalDepartment caption, with no department id or name.
            var totalOfDepartment = CreateSummaryResult(totalResult, AbsencePercentReportRowTypeEnum.DepartmentSummary, WinTid.TotalDepartment);
            completeList.Add(totalOfDepartment);

            return completeList;
        }

        /// <summary>
        /// Department block for the work-percent grouping. For each gender it adds a part-time row,
        /// a full-time row and a gender total, each only when positions exist, and it ends with a
        /// department total over the gender totals. Blocks are appended in the order women, men,
        /// other, not specified.
        /// </summary>
        private List<AbsencePercentReportResultsCargo> GetResultsForListOfEmployeesDepartmentWorkPercentGender(
            List<AbsencePercentReportEmployeesCargo> listOfEmployees,
            AvdelingCargo department)
        {
            var completeList = new List<AbsencePercentReportResultsCargo>();
            var womanPartTimeResults = new List<AbsencePercentReportResultsCargo>();
            var menResults = new List<AbsencePercentReportResultsCargo>();
            var otherPartTimeResults = new List<AbsencePercentReportResultsCargo>();
            var notSpecifiedPartTimeResult = new List<AbsencePercentReportResultsCargo>();
            var totalResult = new List<AbsencePercentReportResultsCargo>();

            var departmentHeader = new AbsencePercentReportResultsCargo
            {
                RowType = AbsencePercentReportRowTypeEnum.DepartmentHeader,
                DepartmentId = department.AvdelingNr,
                DepartmentIdAlpha = department.Alfa,
                DepartmentName = department.Navn
            };
            completeList.Add(departmentHeader);

            // Full time means a working percentage within 0.0001 of 100; part time means at least
            // 0.0001 below 100. So 100 and 99.99995 count as full time and 80 as part time. A
            // percentage above 100, such as 100.5, falls into neither group and is left out of the
            // block entirely.
            var positionsMenFullTime = listOfEmployees.Where(employee =>
                    employee.Gender == GenderEnum.Male && Math.Abs(employee.WorkingPercentage - 100) < 0.0001)
                .Select(man => man.PositionId).ToList();

            var positionsMenPartTime =
                listOfEmployees.Where(employee => employee.Gender == GenderEnum.Male && 100 - employee.WorkingPercentage >= 0.0001)
                    .Select(man => man.PositionId).ToList();

            var positionsWomenFullTime = listOfEmployees.Where(
                    employee =>
                        employee.Gender == GenderEnum.Female && Math.Abs(employee.WorkingPercentage - 100) < 0.0001)
                .Select(woman => woman.PositionId).ToList();

            var positionsWomenPartTime = listOfEmployees
                .Where(employee => employee.Gender == GenderEnum.Female && 100 - employee.WorkingPercentage >= 0.0001)
                .Select(woman => woman.PositionId).ToList();

            var positionsOtherFullTime =
                listOfEmployees.Where(employee =>
                        employee.Gender == GenderEnum.Other && Math.Abs(employee.WorkingPercentage - 100) < 0.0001)
                    .Select(x => x.PositionId).ToList();

            var positionsOtherPartTime = listOfEmployees
                .Where(employee => employee.Gender == GenderEnum.Other && 100 - employee.WorkingPercentage >= 0.0001)
                .Select(x => x.PositionId).ToList();

            var positionsNotSpecifiedFullTime =
                listOfEmployees.Where(employee =>
                        employee.Gender == GenderEnum.NotSpecified && Math.Abs(employee.WorkingPercentage - 100) < 0.0001)
                    .Select(x => x.PositionId).ToList();

            var positionsNotSpecifiedPartTime = listOfEmployees
                .Where(employee => employee.Gender == GenderEnum.NotSpecified && 100 - employee.WorkingPercentage >= 0.0001)
                .Select(x => x.PositionId).ToList();

            // Within each gender the part-time row comes before the full-time row. FullTime is set
            // here so that GetTotalSummaryWorkPercentGender can split the report-wide totals the
            // same way.
            if (positionsMenPartTime.Count > 0)
            {
                var partTimeMenDepartmentResult = new AbsencePercentReportResultsCargo
                {
                    Gender = GenderEnum.Male,
                    GroupName = WinTid.PartTimeMen,
                    FullTime = false
                };

                partTimeMenDepartmentResult =
                    CreateDetailResult(positionsMenPartTime, partTimeMenDepartmentResult);

                menResults.Add(partTimeMenDepartmentResult);
            }

            if (positionsMenFullTime.Count > 0)
            {
                var fullTimeMenDepartmentResult = new AbsencePercentReportResultsCargo
                {
                    Gender = GenderEnum.Male,
                    GroupName = WinTid.FullTimeMen,
                    FullTime = true
                };

                fullTimeMenDepartmentResult =
                    CreateDetailResult(positionsMenFullTime, fullTimeMenDepartmentResult);

                menResults.Add(fullTimeMenDepartmentResult);
            }

            // The gender total sums the part-time and full-time rows just added, and goes into
            // totalResult for the department summary.
            if (menResults.Count > 0)
            {
                var totalManRow = CreateSummaryResult(menResults,
                    AbsencePercentReportRowTypeEnum.Detail, WinTid.TotalMen);

                menResults.Add(totalManRow);
                totalResult.Add(totalManRow);
            }

            if (positionsWomenPartTime.Count > 0)
            {
                var partTimeWomenDepartmentResult = new AbsencePercentReportResultsCargo
                {
                    Gender = GenderEnum.Female,
                    GroupName = WinTid.PartTimeWomen,
                    FullTime = false
                };

                partTimeWomenDepartmentResult =
                    CreateDetailResult(positionsWomenPartTime, partTimeWomenDepartmentResult);

                womanPartTimeResults.Add(partTimeWomenDepartmentResult);
            }

            if (positionsWomenFullTime.Count > 0)
            {
                var fullTimeWomenDepartmentResult = new AbsencePercentReportResultsCargo
                {
                    Gender = GenderEnum.Female,
                    GroupName = WinTid.FullTimeWomen,
                    FullTime = true
                };

                fullTimeWomenDepartmentResult =
                    CreateDetailResult(positionsWomenFullTime, fullTimeWomenDepartmentResult);

                // Despite its name, womanPartTimeResults collects all of the women's rows,
                // full-time included.
                womanPartTimeResults.Add(fullTimeWomenDepartmentResult);
            }

            if (womanPartTimeResults.Count > 0)
            {
                var totalWomenRow = CreateSummaryResult(womanPartTimeResults,
                    AbsencePercentReportRowTypeEnum.Detail, WinTid.TotalWomen);

                womanPartTimeResults.Add(totalWomenRow);
                totalResult.Add(totalWomenRow);
            }

            if (positionsOtherPartTime.Count > 0)
            {
                var partTimeOtherDepartmentResult = new AbsencePercentReportResultsCargo
                {
                    Gender = GenderEnum.Other,
                    GroupName = WinTid.PartTimeOther,
                    FullTime = false
                };

                partTimeOtherDepartmentResult =
                    CreateDetailResult(positionsOtherPartTime, partTimeOtherDepartmentResult);

                otherPartTimeResults.Add(partTimeOtherDepartmentResult);
            }

            if (positionsOtherFullTime.Count > 0)
            {
                var fullTimeOtherDepartmentResult = new AbsencePercentReportResultsCargo
                {
                    Gender = GenderEnum.Other,
                    GroupName = WinTid.FullTimeOther,
                    FullTime = true
                };

                fullTimeOtherDepartmentResult =
                    CreateDetailResult(positionsOtherFullTime, fullTimeOtherDepartmentResult);

                otherPartTimeResults.Add(fullTimeOtherDepartmentResult);
            }

            if (otherPartTimeResults.Count > 0)
            {
                var totalOtherRow = CreateSummaryResult(otherPartTimeResults,
                    AbsencePercentReportRowTypeEnum.Detail, WinTid.TotalOther);

                otherPartTimeResults.Add(totalOtherRow);
                totalResult.Add(totalOtherRow);
            }

            if (positionsNotSpecifiedPartTime.Count > 0)
            {
                var partTimeNotSpecifiedRow = new AbsencePercentReportResultsCargo
                {
                    Gender = GenderEnum.NotSpecified,
                    GroupName = WinTid.PartTimeNotSpecified,
                    FullTime = false
                };

                partTimeNotSpecifiedRow =
                    CreateDetailResult(positionsNotSpecifiedPartTime, partTimeNotSpecifiedRow);

                notSpecifiedPartTimeResult.Add(partTimeNotSpecifiedRow);
            }

            if (positionsNotSpecifiedFullTime.Count > 0)
            {
                var fullTimeNotSpecifiedRow = new AbsencePercentReportResultsCargo
                {
                    Gender = GenderEnum.NotSpecified,
                    GroupName = WinTid.FullTimeNotSpecified,
                    FullTime = true
                };

                fullTimeNotSpecifiedRow =
                    CreateDetailResult(positionsNotSpecifiedFullTime, fullTimeNotSpecifiedRow);

                notSpecifiedPartTimeResult.Add(fullTimeNotSpecifiedRow);
            }

            if (notSpecifiedPartTimeResult.Count > 0)
            {
                var totalNotSpecifiedRow = CreateSummaryResult(notSpecifiedPartTimeResult,
                    AbsencePercentReportRowTypeEnum.Detail, WinTid.TotalNotSpecified);

                notSpecifiedPartTimeResult.Add(totalNotSpecifiedRow);
                totalResult.Add(totalNotSpecifiedRow);
            }

            // Women's rows come first in this grouping, unlike the position-category block, which
            // starts with men.
            completeList.AddRange(womanPartTimeResults);
            completeList.AddRange(menResults);
            completeList.AddRange(otherPartTimeResults);
            completeList.AddRange(notSpecifiedPartTimeResult);

            // Sums the gender totals only, for the same double-counting reason as in the
            // position-category block.
            var totalOfDepartment = CreateSummaryResult(totalResult, AbsencePercentReportRowTypeEnum.DepartmentSummary,
                WinTid.TotalDepartment);
            completeList.Add(totalOfDepartment);

            return completeList;
        }

        /// <summary>
        /// Builds one department block for the ByDepartmentGender grouping: one row per gender
        /// present, then a department total over the rows added so far.
        /// </summary>
        private List<AbsencePercentReportResultsCargo> GetResultsForListOfEmployeesDepartmentGender(
            List<AbsencePercentReportEmployeesCargo> listOfEmployees,
            AvdelingCargo department)
        {
            var completeList = new List<AbsencePercentReportResultsCargo>();

            var departmentHeader = new AbsencePercentReportResultsCargo
            {
                RowType = AbsencePercentReportRowTypeEnum.DepartmentHeader,
                DepartmentId = department.AvdelingNr,
                DepartmentIdAlpha = department.Alfa,
                DepartmentName = department.Navn
            };

            completeList.Add(departmentHeader);

            // Positions are split by gender. A gender with no positions gets no row, and
            // CreateDetailResult keeps the Gender set below, so GetTotalSummaryGender can match
            // these rows later.
            var positionsMen = listOfEmployees.Where(employee => employee.Gender == GenderEnum.Male)
                .Select(x => x.PositionId).ToList();

            var positionsWomen = listOfEmployees.Where(employee => employee.Gender == GenderEnum.Female)
                .Select(x => x.PositionId).ToList();

            var positionsOther = listOfEmployees.Where(employee => employee.Gender == GenderEnum.Other)
                .Select(x => x.PositionId).ToList();

            var positionsNotSpecified = listOfEmployees.Where(employee => employee.Gender == GenderEnum.NotSpecified)
                .Select(x => x.PositionId).ToList();

            AbsencePercentReportResultsCargo totalResult;

            if (positionsMen.Count > 0)
            {
                var menResult = new AbsencePercentReportResultsCargo
                {
                    RowType = AbsencePercentReportRowTypeEnum.Detail,
                    Gender = GenderEnum.Male,
                    GroupName = WinTid.SSBReportMen
                };

                menResult = CreateDetailResult(positionsMen, menResult);
                completeList.Add(menResult);
            }

            if (positionsWomen.Count > 0)
            {
                var womenResult = new AbsencePercentReportResultsCargo
                {
                    RowType = AbsencePercentReportRowTypeEnum.Detail,
                    Gender = GenderEnum.Female,
                    GroupName = WinTid.SSBReportWomen
                };

                womenResult = CreateDetailResult(positionsWomen, womenResult);
                completeList.Add(womenResult);
            }

            if (positionsOther.Count > 0)
            {
                var otherResult = new AbsencePercentReportResultsCargo
                {
                    RowType = AbsencePercentReportRowTypeEnum.Detail,
                    Gender = GenderEnum.Other,
                    GroupName = WinTid.Other
                };

                otherResult = CreateDetailResult(positionsOther, otherResult);
                completeList.Add(otherResult);
            }

            if (positionsNotSpecified.Count > 0)
            {
                var notSpecifiedResult = new AbsencePercentReportResultsCargo
                {
                    RowType = AbsencePercentReportRowTypeEnum.Detail,
                    Gender = GenderEnum.NotSpecified,
                    GroupName = WinTid.NotSpecified
                };

                notSpecifiedResult = CreateDetailResult(positionsNotSpecified, notSpecifiedResult);
                completeList.Add(notSpecifiedResult);
            }

            // The department total is labelled with the TotalDepartment caption and has no
            // department id or name set.
            totalResult = CreateSummaryResult(completeList,
                AbsencePercentReportRowTypeEnum.DepartmentSummary, WinTid.TotalDepartment);
            completeList.Add(totalResult);

            return completeList;
        }

        /// <summary>
        /// In the non-detailed ByDepartment grouping the whole department becomes one detail row.
        /// Its label is the department code followed by the name.
        /// </summary>
        private List<AbsencePercentReportResultsCargo> GetResultsForListOfEmployeesDepartment(
            List<AbsencePercentReportEmployeesCargo> listOfEmployees, AvdelingCargo department)
        {
            var resultats = new List<AbsencePercentReportResultsCargo>();
            var allPositions = listOfEmployees.Select(e => e.PositionId).ToList();

            // Shows the alpha code when the system flag is set, otherwise the department number as
            // text.
            var selectedDepartment = _alphaNumericDepartment ? department.Alfa : department.AvdelingNr.ToString();

            var departmentResult = new AbsencePercentReportResultsCargo
            {
                GroupName = selectedDepartment + " " + department.Navn
            };

            // CreateDetailResult sets RowType to Detail, so this single row renders through the
            // Detail case of GenerateReportXml.
            var absencePercentReportResultsCargo = CreateDetailResult(allPositions, departmentResult);
            resultats.Add(absencePercentReportResultsCargo);

            return resultats;
        }

        private List<AbsencePercentReportResultsCargo> GetResultsForListOfEmployeesDepartmentDetailed(
            List<AbsencePercentReportEmployeesCargo> listOfEmployees,
            AvdelingCargo department)
        {
            // Each entry builds its own row from its single position id, so an employee with two
            // positions in the department gets two rows. PLINQ returns them in no fixed order.
            var resultats = listOfEmployees.AsParallel().Select(employee =>
            {
                var employeeResult = new AbsencePercentReportResultsCargo
                {
                    RowType = AbsencePercentReportRowTypeEnum.Detail,
                    ExternalEmployeeId = employee.ExternalEmployeeId,
                    EmployeeId = employee.EmployeeId,
                    GroupName = employee.EmployeeFullName,
                    Gender = employee.Gender,
                    PositionCategoryId = employee.PositionCategoryId,
                    EmployeeEndDate = employee.EmployeeEndDate,
                    PositionId = employee.PositionId
                };

                employeeResult = CreateDetailResult(new List<long> { employee.PositionId }, employeeResult);

                return employeeResult;
            }).ToList();

            // With Sortering set to Ansatt the rows are ordered by external employee id and then
            // by position id; otherwise they are ordered by name. OrderBy is stable, but its input
            // comes from the parallel step, so rows with equal names can appear in either order.
            var orderedList =
                Sortering == SorteringTypeEnum.Ansatt
                    ? resultats.OrderBy(x => x.ExternalEmployeeId).ThenBy(x => x.PositionId)
                    : resultats.OrderBy(x => x.GroupName);

            var departmentResult = new AbsencePercentReportResultsCargo
            {
                RowType = AbsencePercentReportRowTypeEnum.DepartmentHeader,
                DepartmentName = department.Navn,
                DepartmentIdAlpha = department.Alfa,
                DepartmentId = department.AvdelingNr
            };

            var resultList = new List<AbsencePercentReportResultsCargo>
            {
                departmentResult
            };

            resultList.AddRange(orderedList);

            var departmentSummaryResult = CreateSummaryResult(resultList,
                AbsencePercentReportRowTypeEnum.DepartmentSummary, WinTid.TotalDepartment);

            // The department fields are copied onto the summary after it is built, because
            // CreateSummaryResult sets only the label, row type and sums.
            departmentSummaryResult.DepartmentId = department.AvdelingNr;
            departmentSummaryResult.DepartmentIdAlpha = department.Alfa;
            departmentSummaryResult.DepartmentName = department.Navn;

            resultList.Add(departmentSummaryResult);
            return resultList;
        }

        /// <summary>
        /// Adds the eight sums of the given rows and recomputes the percentages from the summed
        /// totals instead of averaging row percentages. Rows of 10 h of 100 h (10 %) and 0 h of 300
        /// h give 10 h of 400 h, 2.5 %, not 5 %. The not-included sums are not carried over, and an
        /// empty list gives all zeros.
        /// </summary>
        private AbsencePercentReportResultsCargo CreateSummaryResult(List<AbsencePercentReportResultsCargo> resultsList,
            AbsencePercentReportRowTypeEnum rowType, string groupName)
        {
            var summaryResult = new AbsencePercentReportResultsCargo
            {
                GroupName = groupName,
                RowType = rowType,
                SumColumn1 = resultsList.Sum(r => r.SumColumn1),
                SumColumn1ThisYear = resultsList.Sum(r => r.SumColumn1ThisYear),
                SumColumn2 = resultsList.Sum(r => r.SumColumn2),
                SumColumn2ThisYear = resultsList.Sum(r => r.SumColumn2ThisYear),
                SumColumn3 = resultsList.Sum(r => r.SumColumn3),
                SumColumn3ThisYear = resultsList.Sum(r => r.SumColumn3ThisYear),
                SumWorkHours = resultsList.Sum(r => r.SumWorkHours),
                SumWorkHoursThisYear = resultsList.Sum(r => r.SumWorkHoursThisYear)
            };

            // Percent is value × 100 / work hours, rounded to two decimals, so 12 h of 160 h gives
            // 7.5. Zero or negative hours give 0 instead of a division.
            summaryResult.SumColumn1Percent = summaryResult.SumWorkHours > 0
                ? Math.Round(summaryResult.SumColumn1 * 100 / summaryResult.SumWorkHours, 2)
                : 0;
            summaryResult.SumColumn2Percent = summaryResult.SumWorkHours > 0
                ? Math.Round(summaryResult.SumColumn2 * 100 / summaryResult.SumWorkHours, 2)
                : 0;
            summaryResult.SumColumn3Percent = summaryResult.SumWorkHours > 0
                ? Math.Round(summaryResult.SumColumn3 * 100 / summaryResult.SumWorkHours, 2)
                : 0;

            // The year-to-date percentages divide by the year-to-date hours, never by the
            // report-period hours.
            summaryResult.SumColumn1ThisYearPercent = summaryResult.SumWorkHoursThisYear > 0
                ? Math.Round(summaryResult.SumColumn1ThisYear * 100 / summaryResult.SumWorkHoursThisYear, 2)
                : 0;
            summaryResult.SumColumn2ThisYearPercent = summaryResult.SumWorkHoursThisYear > 0
                ? Math.Round(summaryResult.SumColumn2ThisYear * 100 / summaryResult.SumWorkHoursThisYear, 2)
                : 0;
            summaryResult.SumColumn3ThisYearPercent = summaryResult.SumWorkHoursThisYear > 0
                ? Math.Round(summaryResult.SumColumn3ThisYear * 100 / summaryResult.SumWorkHoursThisYear, 2)
                : 0;

            return summaryResult;
        }

        /// <summary>
        /// Adds KorrigertResultat over the setup's category ids for rows dated inside dates, both
        /// ends inclusive, and counts only positive values. A category holding 7.5 and −2 inside
        /// the window and 3 outside it contributes 7.5. Category ids absent from the grouping are
        /// skipped, and a selection with no matches gives 0.
        /// </summary>
        private static double GetSumForCategories(Dictionary<int, List<DagligResultatTabellCargo>> groupedResults,
            SetupCategorySelectionCargoList categories, SupportLibrary.SupportLib.DateTimeInterval dates)
        {
            double totalSum = 0;
            foreach (var categoryId in categories.Keys)
            {
                if (groupedResults.TryGetValue(categoryId, out var positions))
                {
                    var sum = positions.Where(x => x.Dato >= dates.Start && x.Dato <= dates.End
                                                                         && x.KorrigertResultat > 0)
                        .Sum(x => x.KorrigertResultat);

                    totalSum += sum;
                }
            }

            return totalSum;
        }

        /// <summary>
        /// Merges the daily results of every given position into one dictionary keyed by result
        /// category (KategoriNr) and collects their work-length records, so a single row's figures
        /// cover all its positions together. A position id listed twice adds its data twice; ids
        /// without data add nothing.
        /// </summary>
        private (List<EmployeeWorkHourCargo> positionWorkData,
        Dictionary<int, List<DagligResultatTabellCargo>> dailyResultList) GetGroupedDatasetsForPositionsList(List<long> positionsList)
        {
            var positionWorkData = new List<EmployeeWorkHourCargo>();
            var groupedResults = new Dictionary<int, List<DagligResultatTabellCargo>>();

            positionsList.ForEach(x =>
            {
                if (_resultList.TryGetValue(x, out var result))
                {
                    foreach (var employee in result)
                    {
                        // The list for a category is created the first time a result of that
                        // category is seen.
                        if (!groupedResults.TryGetValue(employee.KategoriNr, out var pList))
                        {
                            pList = new List<DagligResultatTabellCargo>();
                            groupedResults[employee.KategoriNr] = pList;
                        }

                        pList.Add(employee);
                    }
                }

                if (_workHoursInReport.TryGetValue(x, out var workings))
                {
                    positionWorkData.AddRange(workings);
                }
            });

            return (positionWorkData, groupedResults);
        }

        /// <summary>
        /// Fills the sums and percentages of resultCargo for the given positions and returns the
        /// same object, so fields the caller set (Gender, GroupName, FullTime, category, employee
        /// data) survive. Each figure is computed twice, once over DateTimeInterval and once over
        /// _soFarThisYear, from the same grouped data. It depends on InitializeReport having loaded
        /// the setup and the data.
        /// </summary>
        private AbsencePercentReportResultsCargo CreateDetailResult(List<long> positionsList,
           AbsencePercentReportResultsCargo resultCargo)
        {
            var (positionWorkData, groupedResults) = GetGroupedDatasetsForPositionsList(positionsList);

            // A column with no categories is zeroed. WriteResults and the heading builders leave
            // its cells out altogether.
            if (!(_setupCargo.CategoriesList1.Count > 0))
            {
                resultCargo.SumColumn1 = 0;
                resultCargo.SumColumn1ThisYear = 0;
            }
            else
            {
                // Both windows read the same grouped results; the load window in
                // InitializeEmployeeResults covers each of them.
                var sumColumn1 = GetSumForCategories(groupedResults, _setupCargo.CategoriesList1, DateTimeInterval);

                if (Math.Abs(sumColumn1 - Double.MinValue) < 0.0001)
                {
                    sumColumn1 = 0;
                }

                resultCargo.SumColumn1 = sumColumn1;

                var sumColumn1ThisYear =
                    GetSumForCategories(groupedResults, _setupCargo.CategoriesList1, _soFarThisYear);

                if (Math.Abs(sumColumn1ThisYear - Double.MinValue) < 0.0001)
                {
                    sumColumn1ThisYear = 0;
                }

                resultCargo.SumColumn1ThisYear = sumColumn1ThisYear;
            }

            if (!(_setupCargo.CategoriesList2.Count > 0))
            {
                resultCargo.SumColumn2 = 0;
                resultCargo.SumColumn2ThisYear = 0;
            }
            else
            {
                var sumColumn2 = GetSumForCategories(groupedResults, _setupCargo.CategoriesList2, DateTimeInterval);

                if (Math.Abs(sumColumn2 - Double.MinValue) < 0.0001)
                {
                    sumColumn2 = 0;
                }

                resultCargo.SumColumn2 = sumColumn2;

                var sumColumn2ThisYear =
                    GetSumForCategories(groupedResults, _setupCargo.CategoriesList2, _soFarThisYear);

                if (Math.Abs(sumColumn2ThisYear - Double.MinValue) < 0.0001)
                {
                    sumColumn2ThisYear = 0;
                }

                resultCargo.SumColumn2ThisYear = sumColumn2ThisYear;
            }

            if (!(_setupCargo.CategoriesList3.Count > 0))
            {
                resultCargo.SumColumn3 = 0;
                resultCargo.SumColumn3ThisYear = 0;
            }
            else
            {
                var sumColumn3 = GetSumForCategories(groupedResults, _setupCargo.CategoriesList3, DateTimeInterval);

                if (Math.Abs(sumColumn3 - Double.MinValue) < 0.0001)
                {
                    sumColumn3 = 0;
                }

                resultCargo.SumColumn3 = sumColumn3;

                var sumColumn3ThisYear =
                    GetSumForCategories(groupedResults, _setupCargo.CategoriesList3, _soFarThisYear);

                if (Math.Abs(sumColumn3ThisYear - Double.MinValue) < 0.0001)
                {
                    sumColumn3ThisYear = 0;
                }

                resultCargo.SumColumn3ThisYear = sumColumn3ThisYear;
            }

            // Work hours come from one of two sources. If the setup lists work-hour categories,
            // their positive daily results are summed. Otherwise scheduled work lengths are summed
            // and the not-included categories are subtracted: twenty scheduled days of 7:30 give
            // 150 h, and 7.5 h in not-included categories leave 142.5 h.
            if (_setupCargo.WorkHoursList.Count > 0)
            {
                var hours = GetSumForCategories(groupedResults, _setupCargo.WorkHoursList,
                    DateTimeInterval);

                if (Math.Abs(hours - Double.MinValue) < 0.0001)
                {
                    hours = 0;
                }

                resultCargo.SumWorkHours = hours;

                var workHoursThisYear =
                    GetSumForCategories(groupedResults, _setupCargo.WorkHoursList, _soFarThisYear);

                if (Math.Abs(workHoursThisYear - Double.MinValue) < 0.0001)
                {
                    workHoursThisYear = 0;
                }

                resultCargo.SumWorkHours = hours;
                resultCargo.SumWorkHoursThisYear = workHoursThisYear;
            }
            else
            {
                // The not-included sums are set only on this path; when work-hour categories are
                // used, they keep whatever value the caller's object had.
                if (_setupCargo.NotIncludedList.Count > 0)
                {
                    var sumNotIncluded = GetSumForCategories(groupedResults, _setupCargo.NotIncludedList,
                        DateTimeInterval);

                    if (Math.Abs(sumNotIncluded - Double.MinValue) < 0.0001)
                    {
                        sumNotIncluded = 0;
                    }

                    resultCargo.SumNotIncluded = sumNotIncluded;

                    var sumNotIncludedThisYear =
                        GetSumForCategories(groupedResults, _setupCargo.NotIncludedList, _soFarThisYear);

                    if (Math.Abs(sumNotIncludedThisYear - Double.MinValue) < 0.0001)
                    {
                        sumNotIncludedThisYear = 0;
                    }

                    resultCargo.SumNotIncludedThisYear = sumNotIncludedThisYear;
                }
                else
                {
                    resultCargo.SumNotIncluded = 0;
                    resultCargo.SumNotIncludedThisYear = 0;
                }

                // Scheduled hours overwrite SumWorkHours, so the subtraction must follow this
                // call.
                UpdateSumWorkHoursInResult(positionWorkData, resultCargo);

                resultCargo.SumWorkHours -= resultCargo.SumNotIncluded;
                resultCargo.SumWorkHoursThisYear -= resultCargo.SumNotIncludedThisYear;
            }

            // When the subtraction leaves hours at or below zero, every percentage of the row
            // becomes 0.
            resultCargo.SumColumn1Percent = resultCargo.SumWorkHours > 0
                ? Math.Round(resultCargo.SumColumn1 * 100 / resultCargo.SumWorkHours, 2)
                : 0;
            resultCargo.SumColumn2Percent = resultCargo.SumWorkHours > 0
                ? Math.Round(resultCargo.SumColumn2 * 100 / resultCargo.SumWorkHours, 2)
                : 0;
            resultCargo.SumColumn3Percent = resultCargo.SumWorkHours > 0
                ? Math.Round(resultCargo.SumColumn3 * 100 / resultCargo.SumWorkHours, 2)
                : 0;

            resultCargo.SumColumn1ThisYearPercent = resultCargo.SumWorkHoursThisYear > 0
                ? Math.Round(resultCargo.SumColumn1ThisYear * 100 / resultCargo.SumWorkHoursThisYear, 2)
                : 0;
            resultCargo.SumColumn2ThisYearPercent = resultCargo.SumWorkHoursThisYear > 0
                ? Math.Round(resultCargo.SumColumn2ThisYear * 100 / resultCargo.SumWorkHoursThisYear, 2)
                : 0;
            resultCargo.SumColumn3ThisYearPercent = resultCargo.SumWorkHoursThisYear > 0
                ? Math.Round(resultCargo.SumColumn3ThisYear * 100 / resultCargo.SumWorkHoursThisYear, 2)
                : 0;

            // RowType is forced to Detail, overriding any type the caller set on the object.
            resultCargo.RowType = AbsencePercentReportRowTypeEnum.Detail;
            return resultCargo;
        }

        /// <summary>
        /// Turns scheduled work lengths into hours for both windows. Each record is tagged with
        /// whether its date lies in the report period and in the year to date, and it may count in
        /// both. Only the hour and minute of SkjemaArbLengde are read, so 7:30 becomes 450 minutes,
        /// which is 7.5 h; seconds are dropped. Each sum is rounded to two decimals.
        /// </summary>
        private void UpdateSumWorkHoursInResult(List<EmployeeWorkHourCargo> positionWorkData,
            AbsencePercentReportResultsCargo resultCargo)
        {
            var numberOfHoursIsInDateRange = positionWorkData.Select(x => (x,
                x.Dato >= DateTimeInterval.Start && x.Dato <= DateTimeInterval.End,
                x.Dato >= _soFarThisYear.Start && x.Dato <= _soFarThisYear.End)).ToList();

            resultCargo.SumWorkHours = Math
                .Round(numberOfHoursIsInDateRange.Where(x => x.Item2)
                .Select(schema => schema.x.SkjemaArbLengde.Hour * 60 + schema.x.SkjemaArbLengde.Minute)
                .Select(numberOfMinutes => numberOfMinutes / 60.0).Sum(), 2);

            resultCargo.SumWorkHoursThisYear = Math
                .Round(numberOfHoursIsInDateRange.Where(x => x.Item3)
                .Select(schema => schema.x.SkjemaArbLengde.Hour * 60 + schema.x.SkjemaArbLengde.Minute)
                .Select(numberOfMinutes => numberOfMinutes / 60.0).Sum(), 2);
        }

        /// <summary>
        /// Builds the document. The Rapport root holds a header, the generated date, the period and
        /// a Tabell. The table's rows are, in order, the main header, the column headings, an empty
        /// bold row, and then one row per report entry.
        /// </summary>
        private XmlDocumentSerializable GenerateAbsencePercentReportXml(
            List<AbsencePercentReportResultsCargo> report)
        {
            Log.TraceEntry();

            var doc = new XmlDocumentSerializable();
            // The CultureInfo constructor throws CultureNotFoundException if Spraakkode is not a
            // known culture name.
            var cultureInfo = new System.Globalization.CultureInfo(Spraakkode);
            // Only the calling thread's UI culture changes, and the change persists after this
            // method returns. CurrentCulture, which the "0.00" number formatting in WriteResults
            // uses, is left untouched.
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            var reportName = _setupCargo.ReportName;
            doc.LoadXml("<Rapport></Rapport>");

            // legger til header som overskrift på hver side
            var node = doc.CreateElement("header");
            node.InnerText = reportName;

            // Each element is inserted before the current first child, so the elements end up in
            // reverse order of creation. After all four inserts the root reads Tabell, periode,
            // generert, header.
            doc.DocumentElement?.InsertBefore(node, doc.DocumentElement.FirstChild);

            // legger til generert dato
            node = doc.CreateElement("generert");
            node.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
            doc.DocumentElement?.InsertBefore(node, doc.DocumentElement.FirstChild);

            // legger til periode
            node = doc.CreateElement("periode");
            node.InnerText = WinTid.WinTid_Generell_Periode + " " +
                             DataHelper.ConvertToShortDateString(DateTimeInterval.Start) +
                             "-" + DataHelper.ConvertToShortDateString(DateTimeInterval.End);

            doc.DocumentElement?.InsertBefore(node, doc.DocumentElement.FirstChild);

            // lag en tabellnode for dette resultatet
            var tableNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "Tabell", "");
            doc.DocumentElement?.InsertBefore(tableNode, doc.DocumentElement.FirstChild);

            // Rows render in append order, so the main header must go in before the column heading
            // row.
            CreateMainHeader(doc, tableNode);

            var bold = doc.CreateAttribute("bold");
            bold.Value = "1";

            XmlNode childNode;
            var rowNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
            rowNode.Attributes?.Append(bold);
            tableNode.AppendChild(rowNode);

            // Kolonnene:
            if (VisDetaljer && GroupBy == AbsencePercentReportGroupByEnum.ByDepartment)
            {
                // Detailed ByDepartment has three label columns: employee number, name and end
                // date. GenerateReportXmlDetailed fills exactly these three.
                childNode = LagKolonne(doc, WinTid.WinTid_Generell_Ansattnr, false);
                rowNode.AppendChild(childNode);

                childNode = LagKolonne(doc, WinTid.WinTid_Generell_Ansattnavn, false);
                rowNode.AppendChild(childNode);

                childNode = LagKolonne(doc, WinTid.WinTid_Employee_Resigned, false);
                rowNode.AppendChild(childNode);
            }
            else
            {
                // Every other mode has a single label column whose heading depends on the
                // grouping; ByDepartment and ByDepartmentGender share the department heading.
                if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartment ||
                    GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentGender)
                {
                    childNode = LagKolonne(doc, WinTid.WinTid_Generell_Avdeling, false);
                    rowNode.AppendChild(childNode);
                }

                if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentWorkPercent)
                {
                    childNode = LagKolonne(doc,
                        $"{WinTid.FravaersStatistikkHeltid}/{WinTid.FravaersStatistikkDeltid}", false);

                    rowNode.AppendChild(childNode);
                }

                if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentPositionCategory)
                {
                    childNode = LagKolonne(doc, WinTid.PersonaliaStillingskategori, false);
                    rowNode.AppendChild(childNode);
                }
            }

            // For each configured column a value heading and a percent heading are added, then the
            // hours heading (HeaderColumn5). The whole sequence is repeated below for the year to
            // date, and WriteResults writes its cells in the same order.
            if (_setupCargo.CategoriesList1.Count > 0)
            {
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn1, true);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn1 + " " + WinTid.WinTid_InPercentage, true);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList2.Count > 0)
            {
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn2, true);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn2 + " " + WinTid.WinTid_InPercentage, true);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList3.Count > 0)
            {
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn3, true);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn3 + " " + WinTid.WinTid_InPercentage, true);
                rowNode.AppendChild(childNode);
            }

            childNode = LagKolonne(doc, _setupCargo.HeaderColumn5, true);
            rowNode.AppendChild(childNode);

            // This second set of headings sits over the year-to-date cells.
            if (_setupCargo.CategoriesList1.Count > 0)
            {
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn1, true);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn1 + " " + WinTid.WinTid_InPercentage, true);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList2.Count > 0)
            {
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn2, true);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn2 + " " + WinTid.WinTid_InPercentage, true);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList3.Count > 0)
            {
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn3, true);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, _setupCargo.HeaderColumn3 + " " + WinTid.WinTid_InPercentage, true);
                rowNode.AppendChild(childNode);
            }

            childNode = LagKolonne(doc, _setupCargo.HeaderColumn5, true);
            rowNode.AppendChild(childNode);

            // An empty bold row is appended between the headings and the data rows.
            var detailRow = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
            bold = doc.CreateAttribute("bold");
            bold.Value = "1";
            detailRow.Attributes?.Append(bold);
            tableNode.AppendChild(detailRow);

            // Only detailed ByDepartment needs the writer with three label columns.
            if (GroupBy == AbsencePercentReportGroupByEnum.ByDepartment)
            {
                if (VisDetaljer)
                {
                    GenerateReportXmlDetailed(report, tableNode, doc);
                }
                else
                {
                    GenerateReportXml(report, tableNode, doc);
                }
            }
            else
            {
                GenerateReportXml(report, tableNode, doc);
            }

            return doc;
        }

        /// <summary>
        /// Writes each entry according to its RowType. Header rows go through
        /// CreateDepartmentHeader, Detail rows are plain, and department and grand totals are bold.
        /// Every non-header row is its label followed by the cells from WriteResults. Row types not
        /// named in the switch are skipped.
        /// </summary>
        private void GenerateReportXml(List<AbsencePercentReportResultsCargo> report, XmlNode table,
            XmlDocumentSerializable doc)
        {
            foreach (var result in report)
            {
                XmlNode detailRow, nameColumn;

                switch (result.RowType)
                {
                    case AbsencePercentReportRowTypeEnum.DepartmentHeader:
                        var newDepartment = CreateDepartmentHeader(result, doc);
                        table.AppendChild(newDepartment);
                        break;
                    case AbsencePercentReportRowTypeEnum.Detail:
                        detailRow = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
                        nameColumn = LagKolonne(doc, result.GroupName, false);
                        detailRow.AppendChild(nameColumn);
                        detailRow = WriteResults(result, detailRow, doc);
                        table.AppendChild(detailRow);
                        break;
                    case AbsencePercentReportRowTypeEnum.DepartmentSummary:
                        var departmentSummaryRow = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
                        var departmentSummaryBold = doc.CreateAttribute("bold");
                        departmentSummaryBold.Value = "1";
                        departmentSummaryRow.Attributes?.Append(departmentSummaryBold);
                        nameColumn = LagKolonne(doc, result.GroupName, false);
                        departmentSummaryRow.AppendChild(nameColumn);
                        departmentSummaryRow = WriteResults(result, departmentSummaryRow, doc);
                        table.AppendChild(departmentSummaryRow);
                        break;
                    case AbsencePercentReportRowTypeEnum.TotalSummary:
                        var totalRow = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
                        var totalBold = doc.CreateAttribute("bold");
                        totalBold.Value = "1";
                        totalRow.Attributes?.Append(totalBold);
                        nameColumn = LagKolonne(doc, result.GroupName, false);
                        totalRow.AppendChild(nameColumn);
                        totalRow = WriteResults(result, totalRow, doc);
                        table.AppendChild(totalRow);
                        break;
                }
            }
        }

        /// <summary>
        /// Works like GenerateReportXml but for three label columns. Detail rows write the external
        /// employee id, the name and an end-date cell; summary rows pad with two blank cells so
        /// their values line up under the same headings.
        /// </summary>
        private void GenerateReportXmlDetailed(List<AbsencePercentReportResultsCargo> report, XmlNode table,
            XmlDocumentSerializable doc)
        {
            foreach (var result in report)
            {
                XmlNode detailRow, childNode;

                switch (result.RowType)
                {
                    case AbsencePercentReportRowTypeEnum.DepartmentHeader:
                        var newDepartment = CreateDepartmentHeader(result, doc);
                        table.AppendChild(newDepartment);
                        break;
                    case AbsencePercentReportRowTypeEnum.Detail:
                        detailRow = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
                        childNode = LagKolonne(doc, result.ExternalEmployeeId.ToString(), false);
                        detailRow.AppendChild(childNode);
                        childNode = LagKolonne(doc, result.GroupName, false);
                        detailRow.AppendChild(childNode);

                        // The end date is shown only when it falls inside the report period, both
                        // ends inclusive; otherwise the cell stays blank.
                        childNode =
                            result.EmployeeEndDate <= DateTimeInterval.End
                            && result.EmployeeEndDate >= DateTimeInterval.Start
                                ? LagKolonne(doc,
                                    DataHelper.ConvertToShortDateString(result.EmployeeEndDate), false)
                                : LagKolonne(doc, string.Empty, false);

                        detailRow.AppendChild(childNode);
                        detailRow = WriteResults(result, detailRow, doc);
                        table.AppendChild(detailRow);
                        break;
                    case AbsencePercentReportRowTypeEnum.DepartmentSummary:
                        var departmentSummaryRow = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
                        var departmentSummaryBold = doc.CreateAttribute("bold");
                        departmentSummaryBold.Value = "1";
                        departmentSummaryRow.Attributes?.Append(departmentSummaryBold);
                        childNode = LagKolonne(doc, result.GroupName, false);
                        departmentSummaryRow.AppendChild(childNode);
                        childNode = LagKolonne(doc, string.Empty, false);
                        departmentSummaryRow.AppendChild(childNode);
                        childNode = LagKolonne(doc, string.Empty, false);
                        departmentSummaryRow.AppendChild(childNode);
                        departmentSummaryRow = WriteResults(result, departmentSummaryRow, doc);
                        table.AppendChild(departmentSummaryRow);
                        break;
                    case AbsencePercentReportRowTypeEnum.TotalSummary:
                        var totalRow = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
                        var totalBold = doc.CreateAttribute("bold");
                        totalBold.Value = "1";
                        totalRow.Attributes?.Append(totalBold);
                        childNode = LagKolonne(doc, result.GroupName, false);
                        totalRow.AppendChild(childNode);
                        childNode = LagKolonne(doc, string.Empty, false);
                        totalRow.AppendChild(childNode);
                        childNode = LagKolonne(doc, string.Empty, false);
                        totalRow.AppendChild(childNode);
                        totalRow = WriteResults(result, totalRow, doc);
                        table.AppendChild(totalRow);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the bold separator row that opens a department block: a label, then blank cells,
        /// four fixed plus four for each configured column.
        /// </summary>
        private XmlNode CreateDepartmentHeader(AbsencePercentReportResultsCargo departmentHeader,
            XmlDocumentSerializable doc)
        {
            var headerRow = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
            var headerBold = doc.CreateAttribute("bold");

            headerBold.Value = "1";
            headerRow.Attributes?.Append(headerBold);

            // Shows the alpha code when the system flag is set, otherwise the number as text.
            var departmentDisplayValue = _alphaNumericDepartment ? departmentHeader.DepartmentIdAlpha : departmentHeader.DepartmentId.ToString();

            // The label gets the localized department word in front of it in detailed ByDepartment
            // and in the position-category and work-percent groupings. In the other groupings it
            // is just the code and the name.
            var childNode = (GroupBy == AbsencePercentReportGroupByEnum.ByDepartment && VisDetaljer) ||
                            (GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentPositionCategory ||
                             GroupBy == AbsencePercentReportGroupByEnum.ByDepartmentWorkPercent)
                ? LagKolonne(doc, WinTid.WinTid_Generell_Avdeling + " " +
                                  departmentDisplayValue + " " +
                                  departmentHeader.DepartmentName, false)
                : LagKolonne(doc, departmentDisplayValue + " " +
                                    departmentHeader.DepartmentName, false);

            headerRow.AppendChild(childNode);

            childNode = LagKolonne(doc, string.Empty, false);
            headerRow.AppendChild(childNode);

            childNode = LagKolonne(doc, string.Empty, false);
            headerRow.AppendChild(childNode);

            childNode = LagKolonne(doc, string.Empty, false);
            headerRow.AppendChild(childNode);

            childNode = LagKolonne(doc, string.Empty, false);
            headerRow.AppendChild(childNode);

            if (_setupCargo.CategoriesList1.Count > 0)
            {
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList2.Count > 0)
            {
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList3.Count > 0)
            {
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                headerRow.AppendChild(childNode);
            }

            return headerRow;
        }

        /// <summary>
        /// Builds the row above the column headings. It starts with blank label cells (one, or
        /// three in detailed ByDepartment), then puts the "in report period" caption over the first
        /// configured value column with blanks over the rest, a blank over hours, and the same
        /// pattern for the year to date. Each configured column takes two cells, matching its value
        /// and percent cells.
        /// </summary>
        private void CreateMainHeader(XmlDocumentSerializable doc, XmlNode tableNode)
        {
            var bold = doc.CreateAttribute("bold");
            bold.Value = "1";

            var rowNode = doc.CreateNode(System.Xml.XmlNodeType.Element, "Row", "");
            rowNode.Attributes?.Append(bold);

            var childNode = LagKolonne(doc, string.Empty, false);
            rowNode.AppendChild(childNode);

            if (VisDetaljer && GroupBy == AbsencePercentReportGroupByEnum.ByDepartment)
            {
                childNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList1.Count > 0)
            {
                childNode = LagKolonne(doc, WinTid.WinTid_InReportPeriod, true);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList2.Count > 0)
            {
                // The period caption goes over column 2 only when column 1 is absent, so it
                // appears exactly once, above whichever configured column comes first.
                if (_setupCargo.CategoriesList1.Count == 0)
                {
                    childNode = LagKolonne(doc, WinTid.WinTid_InReportPeriod, true);
                    rowNode.AppendChild(childNode);
                }
                else
                {
                    childNode = LagKolonne(doc, string.Empty, false);
                    rowNode.AppendChild(childNode);
                }

                childNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList3.Count > 0)
            {
                if (_setupCargo.CategoriesList1.Count == 0 && _setupCargo.CategoriesList2.Count == 0)
                {
                    childNode = LagKolonne(doc, WinTid.WinTid_InReportPeriod, true);
                    rowNode.AppendChild(childNode);
                }
                else
                {
                    childNode = LagKolonne(doc, string.Empty, false);
                    rowNode.AppendChild(childNode);
                }

                childNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(childNode);
            }

            // This blank sits over the report-period hours cell, keeping the year-to-date caption
            // aligned with its own columns.
            childNode = LagKolonne(doc, string.Empty, false);
            rowNode.AppendChild(childNode);

            if (_setupCargo.CategoriesList1.Count > 0)
            {
                childNode = LagKolonne(doc, WinTid.WinTid_SoFarThisYear, true);
                rowNode.AppendChild(childNode);
                childNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList2.Count > 0)
            {
                if (_setupCargo.CategoriesList1.Count == 0)
                {
                    childNode = LagKolonne(doc, WinTid.WinTid_SoFarThisYear, true);
                    rowNode.AppendChild(childNode);
                }
                else
                {
                    childNode = LagKolonne(doc, string.Empty, false);
                    rowNode.AppendChild(childNode);
                }

                childNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(childNode);
            }

            if (_setupCargo.CategoriesList3.Count > 0)
            {
                if (_setupCargo.CategoriesList1.Count == 0 && _setupCargo.CategoriesList2.Count == 0)
                {
                    childNode = LagKolonne(doc, WinTid.WinTid_SoFarThisYear, true);
                    rowNode.AppendChild(childNode);
                }
                else
                {
                    childNode = LagKolonne(doc, string.Empty, false);
                    rowNode.AppendChild(childNode);
                }

                childNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(childNode);
            }

            tableNode.AppendChild(rowNode);
        }

        /// <summary>
        /// Appends the value cells. For each configured column it writes the sum and its percent
        /// formatted "0.00", then the work hours, first for the report period and then for the year
        /// to date. A column's value and percent stay blank when its sum is zero or below, while
        /// hours are always written, even as 0.00.
        /// </summary>
        private XmlNode WriteResults(AbsencePercentReportResultsCargo row, XmlNode detailRow, XmlDocumentSerializable doc)
        {
            // vis prosent dersom kategori er lagt til
            XmlNode childNode, childNode2;
            if (_setupCargo.CategoriesList1.Count > 0)
            {
                childNode = row.SumColumn1 > 0
                    ? LagKolonne(doc, $"{row.SumColumn1:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                // Blanking follows the sum, not the percent, so a positive sum with zero hours
                // shows the sum alongside a percent of 0.00.
                childNode2 = row.SumColumn1 > 0
                    ? LagKolonne(doc, $"{row.SumColumn1Percent:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                detailRow.AppendChild(childNode);
                detailRow.AppendChild(childNode2);
            }

            if (_setupCargo.CategoriesList2.Count > 0)
            {
                childNode = row.SumColumn2 > 0
                    ? LagKolonne(doc, $"{row.SumColumn2:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                childNode2 = row.SumColumn2 > 0
                    ? LagKolonne(doc, $"{row.SumColumn2Percent:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                detailRow.AppendChild(childNode);
                detailRow.AppendChild(childNode2);
            }

            if (_setupCargo.CategoriesList3.Count > 0)
            {
                childNode = row.SumColumn3 > 0
                    ? LagKolonne(doc, $"{row.SumColumn3:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                childNode2 = row.SumColumn3 > 0
                    ? LagKolonne(doc, $"{row.SumColumn3Percent:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                detailRow.AppendChild(childNode);
                detailRow.AppendChild(childNode2);
            }

            childNode = LagKolonne(doc, $"{row.SumWorkHours:0.00}", true);
            detailRow.AppendChild(childNode);

            // verdier i året so far
            if (_setupCargo.CategoriesList1.Count > 0)
            {
                // The year-to-date cells follow the same rules, using the year-to-date sums and
                // percentages.
                childNode = row.SumColumn1ThisYear > 0
                    ? LagKolonne(doc, $"{row.SumColumn1ThisYear:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                childNode2 = row.SumColumn1ThisYear > 0
                    ? LagKolonne(doc, $"{row.SumColumn1ThisYearPercent:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                detailRow.AppendChild(childNode);
                detailRow.AppendChild(childNode2);
            }

            if (_setupCargo.CategoriesList2.Count > 0)
            {
                childNode = row.SumColumn2ThisYear > 0
                    ? LagKolonne(doc, $"{row.SumColumn2ThisYear:0.00}", true)
                    : LagKolonne(doc, string.Empty, false);

                childNode2 = row.SumColumn2ThisYear > 0
                    ? LagKolonne(doc, $"{row.SumColumn2ThisYearPercent:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                detailRow.AppendChild(childNode);
                detailRow.AppendChild(childNode2);
            }

            if (_setupCargo.CategoriesList3.Count > 0)
            {
                childNode = row.SumColumn3ThisYear > 0
                    ? LagKolonne(doc, $"{row.SumColumn3ThisYear:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                childNode2 = row.SumColumn3ThisYear > 0
                    ? LagKolonne(doc, $"{row.SumColumn3ThisYearPercent:0.00}", true)
                    : LagKolonne(doc, string.Empty, true);

                detailRow.AppendChild(childNode);
                detailRow.AppendChild(childNode2);
            }

            // The year-to-date hours close the row and match the final HeaderColumn5 heading.
            childNode = LagKolonne(doc, $"{row.SumWorkHoursThisYear:0.00}", true);
            detailRow.AppendChild(childNode);
            return detailRow;
        }
    }
}
