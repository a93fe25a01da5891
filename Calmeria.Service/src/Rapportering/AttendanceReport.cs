/*
 * Builds an attendance report as one XML document, with a header, a per-employee report body and a
 * footer. HentRapport reads the report days and uses GenerateMappings to load registrations, daily
 * results, corrections, wage groups and categories into in-memory maps. For each day it fills an
 * AttendanceReportDisplayCargo: category headers and opening balances on an employee's first row,
 * period totals on the last row, and week totals on week-ending rows. GenerateAttendenceXml then
 * regroups those rows by position through GetEmployeeResults and lays the categories out ten per
 * page in ReportMain. The header and summary rows of the employee being written are shared with
 * GeneratePages through the _employeeHeader and _summaryRegistrations fields. ReportXmlToExcel
 * describes how that XML is laid out on an Excel sheet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Rapportering.XML;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Kalender;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// Report object for the attendance report. HentRapport must run before the XML is built,
    /// because the XML methods read _displayList and the per-row cargos that HentRapport fills. The
    /// flags on _resultList must be set before the row loop, because each row's branch in that loop
    /// depends on them.
    /// </summary>
    [Serializable]
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed,"Report - not sure if transactions are needed.")]
    public class AttendanceReport : RapportBase
    {
        private readonly RapporteringSqlDB _sqlDb;
        /// <summary>
        /// Every processed report day, in _resultList order. HentRapport appends to it and
        /// GetEmployeeResults groups it by position for ReportMain.
        /// </summary>
        private readonly List<AttendanceReportDisplayCargo> _displayList;
        /// <summary>
        /// Report days from the database, one per position and date. MarkEmployeeHeaderAndSummary
        /// and MarkWeekSummary set the header, summary and week flags on these rows in place.
        /// </summary>
        private List<AttendanceReportResultsCargo> _resultList;
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AttendanceReport));
        private readonly GrunndataService grunnDataService;
        private readonly WageTypeService wageTypeService;
        private readonly AnsattService ansattService;
        /// <summary>
        /// First row of the employee that ReportMain is currently writing. It is set in ReportMain
        /// and read by GeneratePages for the name row and the opening-balance row.
        /// </summary>
        private AttendanceReportDisplayCargo _employeeHeader;
        /// <summary>
        /// Last row of the employee that ReportMain is currently writing. GeneratePages reads it
        /// for the closing-balance row.
        /// </summary>
        private AttendanceReportDisplayCargo _summaryRegistrations;
        /// <summary>
        /// Number of category columns per page of the value table. Every row builder splits the
        /// categories into blocks of this size.
        /// </summary>
        private readonly int CategoriesPerLine;
        /// <summary>
        /// Category number that HentRapport forces into the fourth balance slot and that
        /// CreateBalanceStringFromSalaryGroup formats with an entitlement suffix. It is set by
        /// SetFerieKode and stays 0 when the system value is missing.
        /// </summary>
        private int _ferieKategori;
        /// <summary>
        /// Amount that SetFerieKode adds to the parsed system value to form _ferieKategori. For
        /// example, a value of "5" gives 1005.
        /// </summary>
        private const int AddForCategory = 1000;
        /// <summary>
        /// Number of registration time columns on a day row. Registrations beyond this count go
        /// onto extra rows under the day.
        /// </summary>
        private const int RegistrationsCount = 4;

        /// <summary>
        /// Creates the service and database helpers the report reads from, and sets the page width
        /// to ten categories per line. The display and result lists start empty.
        /// </summary>
        public AttendanceReport()
        {
            Log.TraceEntry();
            _sqlDb = new RapporteringSqlDB();
            grunnDataService = new GrunndataService();
            wageTypeService = new WageTypeService();
            ansattService = new AnsattService();
            CategoriesPerLine = 10;
            _rapportType = RapportTypeEnum.AttendanceReport;
            _displayList = new List<AttendanceReportDisplayCargo>();
            _resultList = new List<AttendanceReportResultsCargo>();
            Log.TraceExit();
        }

        /// <summary>
        /// Groups the display rows by PositionId. Each position's list keeps the rows in the same
        /// order they have in _displayList, so an employee's header row stays first and the summary
        /// row stays last. ReportMain relies on that order: the header row is where it creates the
        /// pages that the later rows write into.
        /// </summary>
        public Dictionary<long, AttendenceEmployeeCargo> GetEmployeeResults()
        {
            var results = new Dictionary<long, AttendenceEmployeeCargo>();
            foreach (var displayCargo in _displayList)
            {
                if (!results.ContainsKey(displayCargo.ResultsCargo.PositionId))
                {
                    var resultCargoes = new List<AttendanceReportDisplayCargo> { displayCargo };
                    var attendenceEmployeeCargo = new AttendenceEmployeeCargo(displayCargo.ResultsCargo.PositionId, resultCargoes);
                    results.Add(displayCargo.ResultsCargo.PositionId, attendenceEmployeeCargo);
                }
                else
                {
                    results[displayCargo.ResultsCargo.PositionId].ResultCargoes.Add(displayCargo);
                }
            }
            return results;
        }

        /// <summary>
        /// Loads all data the report needs in one pass over the database and turns it into lookup
        /// maps, so that the per-day loop does no queries. The maps are keyed by date and then
        /// position, or by position alone. Every out map is initialised first, so callers get empty
        /// maps rather than null when the employee list holds no positions.
        /// </summary>
        private void GenerateMappings(AttendanceReportCargo reportCargo, ITransactionHelper t,
                out Dictionary<DateTime, Dictionary<long, List<RegistreringCargo>>> registrationsMap,
                out Dictionary<DateTime, Dictionary<long, List<DagligResultatTabellCargo>>> allDailyResultsMap,
                out Dictionary<DateTime, Dictionary<long, List<DagligResultatTabellCargo>>> dailyResultMap,
                out Dictionary<DateTime, Dictionary<long, List<ResultatkorreksjonCargo>>> correctionsMap,
                out Dictionary<long, List<DagligResultatTabellCargo>> positionDailyResultsMap,
                out Dictionary<long, List<DagligResultatTabellCargo>> positionSanitizedDailyResultsMap,
                out Dictionary<long, List<ResultatkorreksjonCargo>> positionCorrectionsMap,
                out GeneriskIdOgCargoListe<int, LonnsgruppeCargo> allWageGroups,
                out Dictionary<long, List<KeyValuePair<int, DateTime>>> allWageGroupAssignments,
                out Dictionary<long, List<LonnartCargo>> wageTypeTableInfo,
                out Dictionary<long, EmployeeAssignmentCargo> positionsMap,
                out KategoriListe allCategories)
        {
            // Distinct position ids of the requested employees. This list drives all three
            // date-interval queries.
            var employeePositions = reportCargo.EmployeeList.Values.Select(x => x.PositionId).Distinct().ToList();
            registrationsMap = new Dictionary<DateTime, Dictionary<long, List<RegistreringCargo>>>();
            allDailyResultsMap = new Dictionary<DateTime, Dictionary<long, List<DagligResultatTabellCargo>>>();
            dailyResultMap = new Dictionary<DateTime, Dictionary<long, List<DagligResultatTabellCargo>>>();
            correctionsMap = new Dictionary<DateTime, Dictionary<long, List<ResultatkorreksjonCargo>>>();
            positionDailyResultsMap = new Dictionary<long, List<DagligResultatTabellCargo>>();
            positionSanitizedDailyResultsMap = new Dictionary<long, List<DagligResultatTabellCargo>>();
            positionCorrectionsMap = new Dictionary<long, List<ResultatkorreksjonCargo>>();
            allCategories = new KategoriListe();
            allWageGroups = new GeneriskIdOgCargoListe<int, LonnsgruppeCargo>();
            allWageGroupAssignments = new Dictionary<long, List<KeyValuePair<int, DateTime>>>();
            wageTypeTableInfo = new Dictionary<long, List<LonnartCargo>>();
            positionsMap = new Dictionary<long, EmployeeAssignmentCargo>();

            // With no positions there is nothing to query, and every out value keeps the empty
            // collection created above.
            if (employeePositions.Count > 0)
            {
                wageTypeTableInfo = wageTypeService.ListAllWageTypeTableCargos(t);
                allWageGroupAssignments = ansattService.ListAllPositionsWageGroups(t);
                registrationsMap = _sqlDb.ListAttendanceReportRegistrationsForEmployeesInDateInterval(employeePositions,
                    reportCargo.DateTimeInterval.Start, reportCargo.DateTimeInterval.End, t);
                allDailyResultsMap = _sqlDb.ListAttendanceReportDayResultsForEmployeesInDateInterval(employeePositions,
                    reportCargo.DateTimeInterval.Start, reportCargo.DateTimeInterval.End, t);
                correctionsMap = _sqlDb.ListAttendanceReportCorrectionsForEmployeesInDateInterval(employeePositions,
                    reportCargo.DateTimeInterval.Start, reportCargo.DateTimeInterval.End, t);

                // Daily results with these category numbers are left out of the filtered map. They
                // stay in allDailyResultsMap and the per-position map built from it.
                var notAllowedCategoryNrs = new List<int> { 0, 95, 96, 97 };
                // Builds dailyResultMap, a filtered copy of allDailyResultsMap. A date key is
                // added even when none of its positions keep any results, so the filtered map has
                // the same dates as the unfiltered one.
                foreach (var resultPair in allDailyResultsMap) // first level key DATE
                {
                    if (!dailyResultMap.ContainsKey(resultPair.Key))
                    {
                        dailyResultMap.Add(resultPair.Key, new Dictionary<long, List<DagligResultatTabellCargo>>());
                    }
                    foreach (var resultCargoPair in resultPair.Value)
                    {
                        // Report does not support excl 0% days. Do not add them to the report map.
                        // Include all days with correction results.
                        var results =
                            resultCargoPair.Value.Where(
                                x => (((x.KorrigertResultat != 0.00 || x.KorrigertResultatDager != 0.00) || (x.KorrTypeNr > 0)) && !notAllowedCategoryNrs.Contains(x.KategoriNr)))
                                .ToList();
                        if (results.Count > 0)
                        {
                            if (!dailyResultMap[resultPair.Key].ContainsKey(resultCargoPair.Key))
                            {
                                dailyResultMap[resultPair.Key].Add(resultCargoPair.Key, new List<DagligResultatTabellCargo>());
                            }
                            dailyResultMap[resultPair.Key][resultCargoPair.Key].AddRange(results);
                        }
                    }
                }

                // Flattens the unfiltered results into one list per position across all dates.
                // Balance lookups and period and week sums read this list.
                foreach (var resultPair in allDailyResultsMap.Values.SelectMany(x => x))
                {
                    if (!positionDailyResultsMap.ContainsKey(resultPair.Key))
                    {
                        positionDailyResultsMap.Add(resultPair.Key, new List<DagligResultatTabellCargo>());
                    }
                    positionDailyResultsMap[resultPair.Key].AddRange(resultPair.Value);
                }
                // Flattens the filtered results into one list per position.
                // CreateCategoryHeaderList uses it to choose which category columns an employee
                // gets.
                foreach (var resultPair in dailyResultMap.Values.SelectMany(x => x))
                {
                    if (!positionSanitizedDailyResultsMap.ContainsKey(resultPair.Key))
                    {
                        positionSanitizedDailyResultsMap.Add(resultPair.Key, new List<DagligResultatTabellCargo>());
                    }
                    positionSanitizedDailyResultsMap[resultPair.Key].AddRange(resultPair.Value);
                }
                // Flattens the corrections into one list per position, used when period and week
                // totals add correction values.
                foreach (var correctionPair in correctionsMap.Values.SelectMany(x => x))
                {
                    if (!positionCorrectionsMap.ContainsKey(correctionPair.Key))
                    {
                        positionCorrectionsMap.Add(correctionPair.Key, new List<ResultatkorreksjonCargo>());
                    }
                    positionCorrectionsMap[correctionPair.Key].AddRange(correctionPair.Value);
                }

                // Category and wage-group lookups are loaded only when there are positions. The
                // row loop indexes allCategories by KategoriNr and allWageGroups by wage group
                // number.
                allCategories = grunnDataService.ListKategorierAlle(t);
                allWageGroups = GrunndataService.ListLonnsgruppeCargoListe(t);
                // When EmployeeList holds several entries with the same PositionId, the first one is kept.
                positionsMap = reportCargo.EmployeeList.Values.GroupBy(x => x.PositionId).ToDictionary(g => g.Key, g => g.First());
            }
        }

        /// <summary>
        /// Attaches the current day's data to one display row: its filtered daily results keyed by
        /// category, its registrations, and its corrections. Through out parameters it also hands
        /// back the position's unfiltered and filtered result lists for the whole interval. Each
        /// list is created new before filling, so a day without data ends up with empty collections
        /// rather than null, and Correction and the row builders can read Count safely.
        /// </summary>
        private void PopulateReportPositionLists(
                    AttendanceReportDisplayCargo ardCargo,
                    AttendanceReportResultsCargo arrCargo,
                    Dictionary<long, List<DagligResultatTabellCargo>> positionDailyResultsMap,
                    Dictionary<long, List<DagligResultatTabellCargo>> positionSanitizedDailyResultsMap,
                    Dictionary<DateTime, Dictionary<long, List<DagligResultatTabellCargo>>> dailyResultsMap,
                    Dictionary<DateTime, Dictionary<long, List<RegistreringCargo>>> registrationsMap,
                    Dictionary<DateTime, Dictionary<long, List<ResultatkorreksjonCargo>>> correctionsMap,
                    out List<DagligResultatTabellCargo> allPositionsDailyResults,
                    out List<DagligResultatTabellCargo> positionsSanitizedDailyResults)
        {
            ardCargo.DailyResultList = new DagligResultatTabellListe();
            if (dailyResultsMap.ContainsKey(arrCargo.CalendarDate)
                 && dailyResultsMap[arrCargo.CalendarDate].ContainsKey(arrCargo.PositionId))
            {
                var dailyResults = dailyResultsMap[arrCargo.CalendarDate][arrCargo.PositionId];
                for (var i = 0; i < dailyResults.Count; i++)
                {
                    // Keyed by KategoriNr, so GetCategoriValue can look up a category's result for
                    // this day directly.
                    ardCargo.DailyResultList.Add(dailyResults[i].KategoriNr, dailyResults[i]);
                }
            }
            // Include registrations
            ardCargo.RegistrationList = new RegistreringsListe();
            if (registrationsMap.ContainsKey(arrCargo.CalendarDate)
            && registrationsMap[arrCargo.CalendarDate].ContainsKey(arrCargo.PositionId))
            {
                var registrations = registrationsMap[arrCargo.CalendarDate][arrCargo.PositionId];
                for (var i = 0; i < registrations.Count; i++)
                {
                    // Registrations are keyed from 1 upward. GetDateAndRegistrationsColumns and
                    // the extra registration rows read them through keys 1 to Count.
                    ardCargo.RegistrationList.Add(i + 1, registrations[i]);
                }
                // Sort by registration DateTime, ascending
                ardCargo.RegistrationList.SortByStempDatoTid();
            }
            // Include correction
            ardCargo.ResultCorrectionsList = new ResultatKorreksjonListe();
            if (correctionsMap.ContainsKey(arrCargo.CalendarDate)
                && correctionsMap[arrCargo.CalendarDate].ContainsKey(arrCargo.PositionId))
            {
                var corr = correctionsMap[arrCargo.CalendarDate][arrCargo.PositionId];
                for (var i = 0; i < corr.Count; i++)
                {
                    ardCargo.ResultCorrectionsList.Add(i + 1, corr[i]);
                }
            }
            // Create Employee result list to loop through to find AccumulatedResult
            allPositionsDailyResults = positionDailyResultsMap.ContainsKey(arrCargo.PositionId)
                        ? positionDailyResultsMap[arrCargo.PositionId] : new List<DagligResultatTabellCargo>();
            positionsSanitizedDailyResults = positionSanitizedDailyResultsMap.ContainsKey(arrCargo.PositionId)
                        ? positionSanitizedDailyResultsMap[arrCargo.PositionId] : new List<DagligResultatTabellCargo>();
        }

        /// <summary>
        /// Produces the attendance report. It reads the day rows, marks the employee and week
        /// boundaries, and builds the lookup maps. It then walks the rows in order, filling a
        /// display cargo for each one, and finally converts the collected rows to XML. Header rows
        /// set state that later rows of the same employee reuse: the category list, the entitlement
        /// value, the wage group cargo, the four balance categories and the running hour totals.
        /// This is why _resultList must keep each position's days together and in order.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var ansattTilordningService = new AnsattTilordningService();
            var lCargo = new LonnsgruppeCargo();
            var firstCat = new KategoriCargo();
            var secondCat = new KategoriCargo();
            var thirdCat = new KategoriCargo();
            var fourthCat = new KategoriCargo();
            KategoriListe categories = null;
            var ferieToFourth = false;
            var reportCargo = RapportAssembler.CreateAttendanceReportCargo(this);
            try
            {
                // Must run before the loop, since the wage group check and the balance strings
                // compare categories against _ferieKategori.
                SetFerieKode();
                // The year the report ends and the current year. They are compared for each
                // employee header to pick this year's or last year's entitlement.
                var year = reportCargo.DateTimeInterval.End.Year;
                var today = DateTime.Today.Year;
                var lonnsgruppeNo = 0;
                var cultureReport = new CultureInfo(reportCargo.Spraakkode);
                // The current thread's UI culture is switched to the report's language code before
                // Tittel and the other WinTid texts are read.
                Thread.CurrentThread.CurrentUICulture = cultureReport;
                Tittel = WinTid.AttendanceReport;
                // One row per position and calendar day. The flag methods below expect each
                // position's days to be next to each other.
                _resultList = _sqlDb.ListAttendanceReportDays(reportCargo, transaction);
                var lonnsnoList = new GeneriskIdOgVerdiListe<int, string>(); //lonnsgruppenr
                // Both flag passes must finish before the loop, because each row's header, summary
                // and week branches read these flags.
                MarkEmployeeHeaderAndSummary();
                MarkWeekSummary();
                // Running sums of scheduled hours. The employee total is reset when an employee
                // summary row is reached, and the week total when a week summary row is reached.
                double totalHoursEmployee = 0;
                double totalHoursWeek = 0;
                double ferieRettTil = 0;
                // Extract common data from database to have as in memory maps. Prevents performance issues for large lists.
                Dictionary<DateTime, Dictionary<long, List<RegistreringCargo>>> registrationsMap;
                Dictionary<DateTime, Dictionary<long, List<DagligResultatTabellCargo>>> allDailyResultsMap, dailyResultsMap;
                Dictionary<DateTime, Dictionary<long, List<ResultatkorreksjonCargo>>> correctionMap;
                Dictionary<long, List<DagligResultatTabellCargo>> positionDailyResultMap, positionSanitizedDailyResultMap;
                Dictionary<long, List<ResultatkorreksjonCargo>> positionCorrectionsMap;
                GeneriskIdOgCargoListe<int, LonnsgruppeCargo> allWageGroups;
                Dictionary<long, List<KeyValuePair<int, DateTime>>> allWageGroupAssignments;
                Dictionary<long, List<LonnartCargo>> wageTypeTableInfo;
                Dictionary<long, EmployeeAssignmentCargo> positionsMap;
                KategoriListe allCategories;
                // Loads everything the loop needs into memory. Its maps are read for every row
                // instead of querying per day.
                GenerateMappings(reportCargo, transaction, out registrationsMap, out allDailyResultsMap, out dailyResultsMap,
                    out correctionMap, out positionDailyResultMap, out positionSanitizedDailyResultMap, out positionCorrectionsMap,
                    out allWageGroups, out allWageGroupAssignments, out wageTypeTableInfo, out positionsMap, out allCategories);

                // Every row, including header and summary rows, is a normal day row as well. It
                // adds its scheduled hours and gets its own daily data before any header, summary
                // or week work is done.
                foreach (var arrCargo in _resultList)
                {
                    var ardCargo = new AttendanceReportDisplayCargo();
                    ardCargo.ResultsCargo = arrCargo;
                    // Scheduled hours are carried as the time of day of a DateTime and converted
                    // to a number before they are summed. For example, five days of 7.5 hours give
                    // an employee total of 37.5.
                    var schemaHoursForDay = ConvertTimeTo100(ardCargo.ResultsCargo.SchemaHours);
                    totalHoursEmployee += schemaHoursForDay;
                    totalHoursWeek += schemaHoursForDay;
                    // To make things easier when generating report each ATTENDANVCE
                    // day result will have it's position and dates result list.
                    List<DagligResultatTabellCargo> allResults, resultsSanitized;
                    // Fills the row's daily results, registrations and corrections. It also
                    // returns the position's full result list (allResults) and the filtered list
                    // (resultsSanitized) that the balance and sum steps below use.
                    PopulateReportPositionLists(ardCargo, arrCargo, positionDailyResultMap, positionSanitizedDailyResultMap,
                        dailyResultsMap, registrationsMap, correctionMap, out allResults, out resultsSanitized);
                    // If first row for employee -> Create headers list of categories with results.
                    if (ardCargo.ResultsCargo.IsEmployeeHeader)
                    {
                        // Category columns for this employee are those with at least one kept
                        // result in the filtered list. The same list is attached to every
                        // following row of the employee, because categories is only replaced on
                        // the next header row.
                        categories = CreateCategoryHeaderList(allCategories, resultsSanitized);
                        ferieRettTil = arrCargo.AnsattFerieRettTil;
                        // When the report ends in the previous calendar year and FerieOverfortAar
                        // is that year, AnsattFerieRettTilIfjor is used instead. For example, run
                        // in year Y for a period ending in Y-1 with FerieOverfortAar Y-1, the
                        // previous-year value is chosen.
                        if (today - year == 1 && arrCargo.FerieOverfortAar == today - 1)
                        {
                            ferieRettTil = arrCargo.AnsattFerieRettTilIfjor;
                        }
                        ardCargo.AnsattFerieRettTil = ferieRettTil;
                        // Get the list of assignments for a position and sort it on date and get the first one in the list.
                        var positionAssignments = allWageGroupAssignments.ContainsKey(arrCargo.PositionId) ? allWageGroupAssignments[arrCargo.PositionId] : new List<KeyValuePair<int, DateTime>>();
                        // Chooses the wage group assignment that is in force on the header date:
                        // the latest assignment dated on or before it. For example, assignments to
                        // group 3 from January and group 5 from June, with a header in March, give
                        // group 3. Assignments dated after the header are ignored.
                        var sortedAssignments = positionAssignments.Where(x => x.Value <= ardCargo.ResultsCargo.CalendarDate).OrderByDescending(x => x.Value).Take(1).ToList();


                        // Reset for every employee, so an employee without an assignment gets no
                        // balance slots. The summary branch below also checks this list.
                        lonnsnoList = new GeneriskIdOgVerdiListe<int, string>();
                        if (sortedAssignments.Count > 0)
                        {
                            sortedAssignments.ForEach(x => lonnsnoList.Add(x.Key, ""));
                        }
                        // If lonnsgruppenr is not 0 get the wage group cargo.
                        if (lonnsnoList.Count > 0)
                        {
                            foreach (KeyValuePair<int, string> assignment in lonnsnoList)
                            {
                                lonnsgruppeNo = assignment.Key;
                            }
                            // The indexer lookup by group number yields the cargo whose four
                            // KategoriSaldo fields define the balance columns.
                            lCargo = allWageGroups[lonnsgruppeNo];

                            ferieToFourth = false;
                            // When none of the four balance slots already holds _ferieKategori,
                            // the fourth slot is set to it. That category is then always shown
                            // among the balances.
                            if (lCargo.KategoriSaldo1 == _ferieKategori ||
                                lCargo.KategoriSaldo2 == _ferieKategori ||
                                lCargo.KategoriSaldo3 == _ferieKategori ||
                                lCargo.KategoriSaldo4 == _ferieKategori)
                                ferieToFourth = true;

                            if (!ferieToFourth)
                                lCargo.KategoriSaldo4 = _ferieKategori;

                            // Slots holding int.MinValue are unused and get no category. For each
                            // used slot, the category and the result for that category on the
                            // header date are kept. RowNodeResults later prints them as the
                            // opening balance.
                            if (lCargo.KategoriSaldo1 != int.MinValue)
                            {
                                ardCargo.AccumulatedCategoryCargo1 = allCategories[lCargo.KategoriSaldo1];
                                firstCat = ardCargo.AccumulatedCategoryCargo1;
                                ardCargo.AccumulatedResultCargo1 = allResults.Find(
                                    x => x.KategoriNr == lCargo.KategoriSaldo1 &&
                                    x.Dato == ardCargo.ResultsCargo.CalendarDate);
                            }
                            if (lCargo.KategoriSaldo2 != int.MinValue)
                            {
                                ardCargo.AccumulatedCategoryCargo2 = allCategories[lCargo.KategoriSaldo2];
                                secondCat = ardCargo.AccumulatedCategoryCargo2;
                                ardCargo.AccumulatedResultCargo2 = allResults.Find(
                                    x => x.KategoriNr == lCargo.KategoriSaldo2 &&
                                    x.Dato == ardCargo.ResultsCargo.CalendarDate);
                            }
                            if (lCargo.KategoriSaldo3 != int.MinValue)
                            {
                                ardCargo.AccumulatedCategoryCargo3 = allCategories[lCargo.KategoriSaldo3];
                                thirdCat = ardCargo.AccumulatedCategoryCargo3;
                                ardCargo.AccumulatedResultCargo3 = allResults.Find(
                                    x => x.KategoriNr == lCargo.KategoriSaldo3 &&
                                    x.Dato == ardCargo.ResultsCargo.CalendarDate);
                            }
                            if (lCargo.KategoriSaldo4 != int.MinValue)
                            {
                                ardCargo.AccumulatedCategoryCargo4 = allCategories[lCargo.KategoriSaldo4];
                                fourthCat = ardCargo.AccumulatedCategoryCargo4;
                                ardCargo.AccumulatedResultCargo4 = allResults.Find(
                                    x => x.KategoriNr == lCargo.KategoriSaldo4 &&
                                    x.Dato == ardCargo.ResultsCargo.CalendarDate);
                            }
                        }
                    }
                    // If last row for Employee -> Create summary list of categories with results.
                    if (ardCargo.ResultsCargo.IsEmployeeSummary)
                    {
                        ardCargo.AnsattFerieRettTil = ferieRettTil;
                        // Looks up the employee entry for the position to find its WageGroupId,
                        // which selects the wage type row. The dictionary indexer throws
                        // KeyNotFoundException if the position is not in the employee list.
                        var ansatt = positionsMap[arrCargo.PositionId];
                        ardCargo.LonnartListe = wageTypeTableInfo.ContainsKey(ansatt.WageGroupId)
                            ? wageTypeTableInfo[ansatt.WageGroupId] : new List<LonnartCargo>();
                        // Period totals per header category. Each total is the sum of the
                        // position's unfiltered daily results over the whole interval plus its
                        // corrections with KorreksjonsTypeNr above 0. Categories with
                        // KategoriDager 0 sum DagligResultatResultat; the others sum
                        // DagligResultatDager.
                        var resultSum = new Dictionary<long, double>();
                        ardCargo.CategoryHeaderList = categories;
                        var correctionsEmployee = positionCorrectionsMap.ContainsKey(arrCargo.PositionId)
                            ? positionCorrectionsMap[arrCargo.PositionId] : new List<ResultatkorreksjonCargo>();

                        foreach (var categoryPair in ardCargo.CategoryHeaderList)
                        {
                            var category = categoryPair.Value;
                            // Uses allResults, not the filtered list, so categories with
                            // zero-value days still add up everything the position has in the
                            // interval.
                            var arResult = allResults.Where(x => x.KategoriNr == category.KategoriNr)
                                .Select(x => category.KategoriDager == 0
                                    ? x.DagligResultatResultat
                                    : x.DagligResultatDager).Sum();
                            var correctionSum = correctionsEmployee.Where(
                                        x => x.KategoriNr == category.KategoriNr && x.KorreksjonsTypeNr > 0).Select(x => x.Korreksjonsverdi).Sum();
                            // A sum equal to double.MinValue is replaced by 0 before it is added.
                            if (Math.Abs(arResult - double.MinValue) < 0.00001)
                            {
                                arResult = 0.0;
                            }
                            if (Math.Abs(correctionSum - double.MinValue) < 0.00001)
                            {
                                correctionSum = 0.0;
                            }
                            var sum = correctionSum + arResult;

                            resultSum.Add(category.KategoriNr, sum);
                        }
                        // The hour total covers every row since the previous summary, including
                        // this one. It is then reset for the next employee.
                        ardCargo.AccumulatedResultsEmployee = resultSum;
                        ardCargo.AccumulatedHoursEmployee = totalHoursEmployee;
                        totalHoursEmployee = 0;
                        // Copies the balance categories chosen on the header row onto the summary
                        // row, with each slot's result taken from the summary date. RowNodeSummary
                        // prints these as the closing balance. The same lCargo is reused, since it
                        // was set on this employee's header row.
                        if (lonnsnoList.Count > 0)
                        {
                            if (lCargo.KategoriSaldo1 != int.MinValue)
                            {
                                ardCargo.AccumulatedCategoryCargo1 = firstCat;
                                ardCargo.AccumulatedResultCargo1 = allResults.Find(
                                    x => x.KategoriNr == lCargo.KategoriSaldo1 &&
                                    x.Dato == ardCargo.ResultsCargo.CalendarDate);
                            }
                            if (lCargo.KategoriSaldo2 != int.MinValue)
                            {
                                ardCargo.AccumulatedCategoryCargo2 = secondCat;
                                ardCargo.AccumulatedResultCargo2 = allResults.Find(
                                    x => x.KategoriNr == lCargo.KategoriSaldo2 &&
                                    x.Dato == ardCargo.ResultsCargo.CalendarDate);
                            }
                            if (lCargo.KategoriSaldo3 != int.MinValue)
                            {
                                ardCargo.AccumulatedCategoryCargo3 = thirdCat;
                                ardCargo.AccumulatedResultCargo3 = allResults.Find(
                                    x => x.KategoriNr == lCargo.KategoriSaldo3 &&
                                    x.Dato == ardCargo.ResultsCargo.CalendarDate);
                            }
                            if (lCargo.KategoriSaldo4 != int.MinValue)
                            {
                                ardCargo.AccumulatedCategoryCargo4 = fourthCat;
                                ardCargo.AccumulatedResultCargo4 = allResults.Find(
                                    x => x.KategoriNr == lCargo.KategoriSaldo4 &&
                                    x.Dato == ardCargo.ResultsCargo.CalendarDate);
                            }
                        }

                    }
                    // If rowEnd for Week -> Create summary list of categories with results.
                    if (ardCargo.ResultsCargo.IsWeekSummary)
                    {
                        var resultSum = new Dictionary<long, double>();
                        // The week runs from the computed start date up to this row's date, both
                        // inclusive. The start is clamped to the report interval by
                        // GetStartDateForWeek.
                        var startDate = GetStartDateForWeek(reportCargo, ardCargo.ResultsCargo.CalendarDate);
                        ardCargo.CategoryHeaderList = categories;
                        var correctionsEmployee = positionCorrectionsMap.ContainsKey(arrCargo.PositionId)
                            ? positionCorrectionsMap[arrCargo.PositionId] : new List<ResultatkorreksjonCargo>();
                        foreach (var categoryPair in ardCargo.CategoryHeaderList)
                        {
                            var category = categoryPair.Value;
                            // For each header category, results and corrections are summed the
                            // same way as in the period total, but only when their Dato falls
                            // inside this week's interval.
                            var dates = new DateTimeInterval(startDate, ardCargo.ResultsCargo.CalendarDate, false);
                            var arResult =
                                allResults.Where(
                                    x =>
                                        x.KategoriNr == category.KategoriNr &&
                                        DateTimeHelper.DateExistsInsideIntervalInclusive(dates,
                                            x.Dato))
                                    .Select(x => category.KategoriDager == 0
                                    ? x.DagligResultatResultat
                                    : x.DagligResultatDager).Sum();
                            var correctionSum =
                                correctionsEmployee.Where(
                                    x =>
                                        x.KategoriNr == category.KategoriNr &&
                                        DateTimeHelper.DateExistsInsideIntervalInclusive(dates, x.Dato) && x.KorreksjonsTypeNr > 0)
                                    .Select(x => x.Korreksjonsverdi).Sum();
                            if (Math.Abs(arResult - double.MinValue) < 0.00001)
                            {
                                arResult = 0.0;
                            }
                            if (Math.Abs(correctionSum - double.MinValue) < 0.00001)
                            {
                                correctionSum = 0.0;
                            }
                            var sum = correctionSum + arResult;
                            resultSum.Add(category.KategoriNr, sum);
                        }
                        // The week hour total holds every row since the previous week summary,
                        // including this one. It is then reset.
                        ardCargo.AccumulatedResultsWeek = resultSum;
                        ardCargo.AccumulatedHoursWeek = totalHoursWeek;
                        totalHoursWeek = 0;
                        // WeekNo is read as a year followed by a two-digit week. For example,
                        // 202405 gives "2024" and "05", and the text becomes the TotaltUke text
                        // followed by " 2024-05". A WeekNo with fewer than six digits makes
                        // Substring throw.
                        var weekYear = ardCargo.ResultsCargo.WeekNo.ToString().Substring(0, 4);
                        var week = ardCargo.ResultsCargo.WeekNo.ToString().Substring(4, 2);
                        var weekSummaryText = new StringBuilder(WinTid.TotaltUke);
                        weekSummaryText.Append(" ");
                        weekSummaryText.Append(weekYear);
                        weekSummaryText.Append("-");
                        weekSummaryText.Append(week);
                        ardCargo.WeekSummaryText = weekSummaryText.ToString();
                    }
                    // Every row gets the current employee's category list, so the XML builder can
                    // lay out its columns the same way as the header.
                    ardCargo.CategoryHeaderList = categories;
                    _displayList.Add(ardCargo);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            // XML is built after the try block from the rows collected in _displayList.
            var xml = GenerateAttendenceXml(reportCargo);

            Log.TraceExit(xml);

            return new List<XmlDocumentSerializable> { xml };
        }

        /// <summary>
        /// Reads the ferie_kode system value and stores it, offset by AddForCategory, in
        /// _ferieKategori. When the value is null, the method returns early and _ferieKategori
        /// keeps its current value.
        /// </summary>
        private void SetFerieKode()
        {
            var gds = new GrunndataService();
            var feriekode = gds.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode);
            if (feriekode == null)
            {
                return;
            }
            // int.Parse throws FormatException for a non-numeric system value. This stops the
            // report, since HentRapport calls this inside its try block and rethrows.
            _ferieKategori = int.Parse(feriekode);
            _ferieKategori += AddForCategory;
        }

        /// <summary>
        /// Assembles the final document under an AttendenceReport root element.
        /// </summary>
        private XmlDocumentSerializable GenerateAttendenceXml(RapportCargoBase reportCargo)
        {
            Log.TraceEntry(reportCargo);

            var doc = new XmlDocumentSerializable();
            doc.LoadXml("<AttendenceReport></AttendenceReport>");

            var header = ReportHeader(doc, WinTid.AttendanceReport, DateInterval(reportCargo));
            var footer = ReportFooter(doc, WinTid.AttendanceAttestation, WinTid.Date, WinTid.AttendanceAnvisning);

            // The insertions end in the order header, Report, footer. InsertBefore with a null
            // reference child appends the header to the empty root. The footer goes after it, and
            // the Report node is then placed after the header, which puts it ahead of the footer.
            if (doc.DocumentElement != null)
            {
                doc.DocumentElement.InsertBefore(header, doc.DocumentElement.FirstChild);
                doc.DocumentElement.InsertAfter(footer, doc.DocumentElement.FirstChild);
                doc.DocumentElement.InsertAfter(ReportMain(doc), doc.DocumentElement.FirstChild);
            }
            return doc;
        }

        /// <summary>
        /// Period text for the report header: the start and end dates in short date form, joined by
        /// " - ".
        /// </summary>
        private static string DateInterval(RapportCargoBase reportCargo)
        {
            var start = DataHelper.ConvertToShortDateString(reportCargo.DateTimeInterval.Start);
            var end = DataHelper.ConvertToShortDateString(reportCargo.DateTimeInterval.End);
            return start + " - " + end;
        }
        /// <summary>
        /// Bygger root-noden i generert xml.
        /// </summary>
        /// <param name="doc">Aktuelt XMLDokument</param>
        /// <returns>Rot-noden med en matrise av de som er i AttendenceReportDisplayCargo liste</returns>
        private XmlNode ReportMain(XmlDocumentSerializable doc)
        {
            // Writes one Employee block per page for each position. Pages are created only on a
            // header row and are then filled row by row. Each page holds the same date and
            // registration columns but a different block of up to ten categories.
            var results = GetEmployeeResults();
            XmlNode root = doc.CreateNode(XmlNodeType.Element, "Report", "");
            foreach (var pair in results)
            {
                // Fresh for each employee, with keys 1 to the page count. An employee whose rows
                // include no header row gets no pages, so nothing is written for that employee.
                var pages = new Dictionary<int, XmlNode>();
                foreach (var arReport in pair.Value.ResultCargoes)
                {
                    var totalCategories = arReport.CategoryHeaderList.Count;
                    var categoryCargoes = GetCategoriesInDictionary(arReport.CategoryHeaderList);
                    // For example, 23 categories give three pages.
                    var nrOfPages = NumberOfPages(totalCategories);
                    // Pages are created once, from the header row's categories. The field is also
                    // set here so GeneratePages writes this employee's name and opening balances.
                    if (EmployeeHeader(arReport))
                    {
                        _employeeHeader = arReport;
                        for (var i = 0; i < nrOfPages; i++)
                        {
                            GenerateCategoryNameRow(doc, i, categoryCargoes, pages);
                        }
                    }
                    // Every row, including header and summary rows, first gets its day row on each
                    // page. Correction, week total and period total rows are then appended after
                    // it, in that order.
                    foreach (var node in pages)
                    {
                        GenerateCategoriValuesRow(doc, arReport, categoryCargoes, node);
                    }
                    if (Correction(arReport))
                    {
                        foreach (var node in pages)
                        {
                            GenerateKorreksjonRow(doc, arReport, categoryCargoes, node);
                        }
                    }
                    if (WeekSummary(arReport))
                    {
                        foreach (var node in pages)
                        {
                            GenerateWeekSummaryRow(doc, arReport, categoryCargoes, node);
                        }
                    }
                    // Stored for GeneratePages, which writes the closing balance from this row.
                    // The wage type row is written only when the employee's wage group has wage
                    // type entries.
                    if (EmployeeSummary(arReport))
                    {
                        _summaryRegistrations = arReport;
                        if (arReport.LonnartListe.Count > 0)
                        {
                            foreach (var node in pages)
                            {
                                GenerateLonnartSummaryRow(doc, arReport, categoryCargoes, node);
                            }
                        }
                        foreach (var node in pages)
                        {
                            GenerateCategoryNamesSummaryRow(doc, arReport, categoryCargoes, node);
                        }
                        foreach (var node in pages)
                        {
                            GenerateEmployeeSummaryRow(doc, arReport, categoryCargoes, node);
                        }
                    }
                }
                // Each page becomes its own Employee element with the same name, balance and
                // summary tables. Only the value table differs, so the Excel layout can break
                // pages per Employee element.
                foreach (var node in pages)
                {
                    GeneratePages(doc, node, root);
                }
            }
            return root;
        }

        private static bool EmployeeHeader(AttendanceReportDisplayCargo displayCargo)
        {
            return displayCargo.ResultsCargo.IsEmployeeHeader;
        }

        private static bool EmployeeSummary(AttendanceReportDisplayCargo displayCargo)
        {
            return displayCargo.ResultsCargo.IsEmployeeSummary;
        }

        private static bool WeekSummary(AttendanceReportDisplayCargo displayCargo)
        {
            return displayCargo.ResultsCargo.IsWeekSummary;
        }

        /// <summary>
        /// True when the day has at least one correction, which adds a correction row under the day
        /// row.
        /// </summary>
        private static bool Correction(AttendanceReportDisplayCargo displayCargo)
        {
            return displayCargo.ResultCorrectionsList.Count > 0;
        }

        /// <summary>
        /// Writes a bold row of type wage_types showing the Lonnart for each category column on
        /// this page, in the same column positions as the values. For positions past the last
        /// category, no cell is added here.
        /// </summary>
        private void GenerateLonnartSummaryRow(XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo, Dictionary<int, KategoriCargo> kategoriCargoes, KeyValuePair<int, XmlNode> page)
        {
            var rowNode = GenerateSummaryCategoryNameEmployee(doc);
            var currentPage = page.Key;
            var indexOffset = 1;
            // Page 1 covers categories 1 to 10, page 2 covers 11 to 20, and so on. For example,
            // page 3 starts at (3 - 1) * 10 + 1 = 21.
            if (currentPage > 1)
            {
                indexOffset = ((currentPage - 1) * CategoriesPerLine) + 1;
            }
            var categoryOffset = indexOffset + CategoriesPerLine;
            for (var index = indexOffset; index < categoryOffset; index++)
            {
                // Categories are keyed 1 to Count by GetCategoriesInDictionary, so keys up to
                // Count always resolve.
                if (index <= kategoriCargoes.Count)
                {
                    var category = kategoriCargoes[index];
                    var result = displayCargo.LonnartListe.Find(cargo => cargo.KategoriNr == category.KategoriNr);
                    rowNode.AppendChild(result != null ? GenerateColumnVerdi(doc, result.Lonnart) : GenerateColumnVerdi(doc, ""));
                }
            }
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            var attribute = doc.CreateAttribute("bold");
            attribute.Value = "1";
            if (rowNode.Attributes != null)
            {
                rowNode.Attributes.Append(attribute);
                var attribute1 = doc.CreateAttribute("type");
                attribute1.Value = "wage_types";
                rowNode.Attributes.Append(attribute1);
            }
            page.Value.AppendChild(rowNode);
        }

        /// <summary>
        /// Writes a bold row of type category_names repeating the category names above the period
        /// totals. It uses the short name when one is set. A name is only written for categories
        /// that have an entry in AccumulatedResultsEmployee, and positions past the last category
        /// get empty cells.
        /// </summary>
        private void GenerateCategoryNamesSummaryRow(XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo, Dictionary<int, KategoriCargo> kategoriCargoes, KeyValuePair<int, XmlNode> page)
        {
            var rowNode = GenerateSummaryCategoryNameEmployee(doc);
            var currentPage = page.Key;
            var indexOffset = 1;
            if (currentPage > 1)
            {
                indexOffset = ((currentPage - 1) * CategoriesPerLine) + 1;
            }
            var categoryOffset = indexOffset + CategoriesPerLine;
            for (var index = indexOffset; index < categoryOffset; index++)
            {
                if (index <= kategoriCargoes.Count)
                {
                    var category = kategoriCargoes[index];
                    // The period total dictionary is keyed by every header category, so this holds
                    // whenever the summary row carries the same category list.
                    if (displayCargo.AccumulatedResultsEmployee.ContainsKey(category.KategoriNr))
                    {
                        rowNode.AppendChild(GenerateColumnVerdi(doc, String.IsNullOrEmpty(category.KategoriKortNavn) ? category.KategoriNavn : category.KategoriKortNavn));
                    }
                }
                else
                {
                    rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
                }
            }
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            var attribute = doc.CreateAttribute("bold");
            attribute.Value = "1";
            if (rowNode.Attributes != null)
            {
                rowNode.Attributes.Append(attribute);
                var attribute1 = doc.CreateAttribute("type");
                attribute1.Value = "category_names";
                rowNode.Attributes.Append(attribute1);
            }
            page.Value.AppendChild(rowNode);
        }

        /// <summary>
        /// Writes the bold employee_summary row. It has the period total per category, formatted by
        /// GetAccumulateWeekValue, and after two empty cells the employee's total scheduled hours.
        /// </summary>
        private void GenerateEmployeeSummaryRow(XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo, Dictionary<int, KategoriCargo> kategoriCargoes, KeyValuePair<int, XmlNode> page)
        {
            var rowNode = GenerateSummaryEmployee(doc);
            var currentPage = page.Key;
            var indexOffset = 1;
            if (currentPage > 1)
            {
                indexOffset = ((currentPage - 1) * CategoriesPerLine) + 1;
            }
            var categoryOffset = indexOffset + CategoriesPerLine;
            for (var index = indexOffset; index < categoryOffset; index++)
            {
                if (index <= kategoriCargoes.Count)
                {
                    var category = kategoriCargoes[index];
                    if (displayCargo.AccumulatedResultsEmployee.ContainsKey(category.KategoriNr))
                    {
                        rowNode.AppendChild(GenerateColumnVerdi(doc, GetAccumulateWeekValue(category, displayCargo.AccumulatedResultsEmployee)));
                    }
                }
                else
                {
                    rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
                }
            }
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            // Hours since the previous employee summary, converted by ConvertResult. It lines up
            // with the scheduled hours column of the day rows.
            rowNode.AppendChild(GenerateColumnVerdi(doc, ConvertResult(displayCargo.AccumulatedHoursEmployee)));
            var attribute = doc.CreateAttribute("bold");
            attribute.Value = "1";
            if (rowNode.Attributes != null)
            {
                rowNode.Attributes.Append(attribute);
                var attribute1 = doc.CreateAttribute("type");
                attribute1.Value = "employee_summary";
                rowNode.Attributes.Append(attribute1);
            }
            page.Value.AppendChild(rowNode);
        }

        /// <summary>
        /// Writes the week total row, labelled with WeekSummaryText. It has one cell per category
        /// from AccumulatedResultsWeek, then two empty cells and the week's scheduled hours.
        /// </summary>
        private void GenerateWeekSummaryRow(XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo, Dictionary<int, KategoriCargo> kategoriCargoes, KeyValuePair<int, XmlNode> page)
        {
            var rowNode = GenerateSummaryRow(doc, displayCargo);
            var currentPage = page.Key;
            var indexOffset = 1;
            if (currentPage > 1)
            {
                indexOffset = ((currentPage - 1) * CategoriesPerLine) + 1;
            }
            var categoryOffset = indexOffset + CategoriesPerLine;
            for (var index = indexOffset; index < categoryOffset; index++)
            {
                if (index <= kategoriCargoes.Count)
                {
                    var category = kategoriCargoes[index];
                    if (displayCargo.AccumulatedResultsWeek.ContainsKey(category.KategoriNr))
                    {
                        rowNode.AppendChild(GenerateColumnVerdi(doc, GetAccumulateWeekValue(category, displayCargo.AccumulatedResultsWeek)));
                    }
                    // The bold and type attributes are appended once for every category column on
                    // the page. Appending an attribute with a name the node already has replaces
                    // the existing one, so the row ends with a single bold and a single type
                    // attribute.
                    var attribute = doc.CreateAttribute("bold");
                    attribute.Value = "1";
                    if (rowNode.Attributes != null)
                    {
                        rowNode.Attributes.Append(attribute);
                        var attribute1 = doc.CreateAttribute("type");
                        attribute1.Value = "week_summary";
                        rowNode.Attributes.Append(attribute1);
                    }
                }
                else
                {
                    rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
                }
            }
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            rowNode.AppendChild(GenerateColumnVerdi(doc, ConvertResult(displayCargo.AccumulatedHoursWeek)));

            page.Value.AppendChild(rowNode);
        }

        /// <summary>
        /// Writes the correction row under a day that has corrections. It starts with six label
        /// cells to match the day row, then the category cells.
        /// </summary>
        private void GenerateKorreksjonRow(XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo, Dictionary<int, KategoriCargo> kategoriCargoes, KeyValuePair<int, XmlNode> page)
        {
            var rowNode = GenerateKorreksjon(doc);
            var currentPage = page.Key;
            var indexOffset = 1;
            if (currentPage > 1)
            {
                indexOffset = ((currentPage - 1) * CategoriesPerLine) + 1;
            }
            var categoryOffset = indexOffset + CategoriesPerLine;
            for (var index = indexOffset; index < categoryOffset; index++)
            {
                var added = false;
                if (index <= kategoriCargoes.Count)
                {
                    var category = kategoriCargoes[index];
                    // A category with a matching correction gets one cell for each correction on
                    // it, formatted by GetKorreksjonsVerdi. A category with none gets one empty
                    // cell.
                    foreach (var correction in displayCargo.ResultCorrectionsList)
                    {
                        var corr = correction.Value;
                        if (category.KategoriNr == corr.KategoriNr)
                        {
                            rowNode.AppendChild(GenerateColumnVerdi(doc, GetKorreksjonsVerdi(category, corr)));
                            added = true;
                        }
                    }
                    if (!added)
                    {
                        rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
                    }
                }
                else
                {
                    rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
                }
            }
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            rowNode.AppendChild(GenerateColumnVerdi(doc, ""));

            page.Value.AppendChild(rowNode);
        }

        /// <summary>
        /// Writes one day's row on a page: date, weekday, up to four registration times, this
        /// page's category values, then the overtime code, the AnsattDatoMskjema value and the
        /// scheduled hours. When the day has more than four registrations, extra rows follow with
        /// the rest of the times, four per row.
        /// </summary>
        private void GenerateCategoriValuesRow(XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo, Dictionary<int, KategoriCargo> kategoriCargoes, KeyValuePair<int, XmlNode> node)
        {
            var indexOffset = 1;
            if (node.Key > 1)
            {
                indexOffset = ((node.Key - 1) * CategoriesPerLine) + 1; // increse with 1 every page
            }
            var categoryOffset = indexOffset + CategoriesPerLine;
            // The six leftmost cells line up with AddHeaderColumnstLeft in the header row.
            var row = GetDateAndRegistrationsColumns(displayCargo, doc);
            for (var index = indexOffset; index < categoryOffset; index++)
            {
                if (index <= kategoriCargoes.Count)
                {
                    var category = kategoriCargoes[index];
                    row.AppendChild(GenerateColumnVerdi(doc, GetCategoriValue(displayCargo, category)));
                }
                else
                {
                    row.AppendChild(GenerateColumnVerdi(doc, ""));
                }
            }
            AddLastColumns(row, doc, displayCargo);

            node.Value.AppendChild(row);
            // Add more registrations to rows
            if (displayCargo.RegistrationList.Count > RegistrationsCount)
            {
                var startIndex = 1;
                // The first four registrations are already on the day row, so the extra row count
                // is one less than the number of full blocks of four, plus one for a partial
                // block. For example, 6 registrations give 0 + 1 = 1 extra row with times 5 and 6.
                // For 9 registrations: 1 + 1 = 2 rows, holding 5 to 8 and then 9.
                var noOfRegistrationRows = displayCargo.RegistrationList.Count / RegistrationsCount - 1;
                var remainingRegistrations = displayCargo.RegistrationList.Count % RegistrationsCount;
                if (remainingRegistrations > 0)
                {
                    noOfRegistrationRows = noOfRegistrationRows + 1;
                }
                // Each extra row starts four keys after the previous one (5, 9, 13, and so on). A
                // row holds four times unless it is the last row and the count leaves a remainder.
                for (var i = 1; i <= noOfRegistrationRows; i++)
                {
                    startIndex = startIndex + RegistrationsCount;
                    int lastIndex;
                    if (i == noOfRegistrationRows && remainingRegistrations > 0) // last row
                    {
                        if (remainingRegistrations > 0)
                        {
                            lastIndex = startIndex + remainingRegistrations;
                        }
                        else
                        {
                            lastIndex = startIndex + RegistrationsCount; //= full page
                        }
                    }
                    else
                    {
                        lastIndex = startIndex + RegistrationsCount; //= full page
                    }
                    // Converts the exclusive end into the inclusive last key. For example, start 5
                    // with 2 remaining gives last key 6.
                    lastIndex = lastIndex - 1;
                    var rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
                    // Two empty cells stand in for the date and weekday columns, so the extra
                    // times line up under the registration columns.
                    rowNode.AppendChild(GenerateColumnVerdi(doc, String.Empty)); //empty column
                    rowNode.AppendChild(GenerateColumnVerdi(doc, String.Empty)); //empty column
                    for (var j = startIndex; j <= lastIndex; j++)
                    {
                        var time = DataHelper.ConvertToShortTimeString(displayCargo.RegistrationList[j].Time);
                        rowNode.AppendChild(GenerateColumnVerdi(doc, time));
                    }
                    node.Value.AppendChild(rowNode);
                }
            }
        }

        /// <summary>
        /// Creates a page's value table with a bold header row of category names for the given
        /// 0-based page. The page is stored in pages under the 1-based key currentPage + 1, which
        /// the row builders use to work out their category range.
        /// </summary>
        private void GenerateCategoryNameRow(XmlDocumentSerializable doc, int currentPage, Dictionary<int, KategoriCargo> kategoriCargoes, Dictionary<int, XmlNode> pages)
        {
            var valueTable = doc.CreateNode(XmlNodeType.Element, "ValueTable", "");
            var row = doc.CreateNode(XmlNodeType.Element, "RowWithLine", "");
            AddHeaderColumnstLeft(row, doc);
            // A 0-based page times ten gives the 0-based start index. Category keys are 1-based,
            // hence the i + 1 lookup. For example, page 1 covers keys 11 to 20.
            var iOffset = currentPage * CategoriesPerLine;
            var nextCategoryOffset = iOffset + CategoriesPerLine;
            for (var i = iOffset; i < nextCategoryOffset; i++)
            {
                if (i < kategoriCargoes.Count)
                {
                    var kategoriCargo = kategoriCargoes[i + 1];
                    var categoryName = String.IsNullOrEmpty(kategoriCargo.KategoriKortNavn) ? kategoriCargo.KategoriNavn : kategoriCargo.KategoriKortNavn;
                    var column = GenerateColumnVerdi(doc, categoryName);
                    row.AppendChild(column);

                    var attribute = doc.CreateAttribute("bold");
                    attribute.Value = "1";
                    if (row.Attributes != null)
                    {
                        row.Attributes.Append(attribute);
                    }
                }
                else
                {
                    row.AppendChild(GenerateColumnVerdi(doc, String.Empty));
                }
            }
            AddHeaderColumnsRight(row, doc);

            valueTable.AppendChild(row);
            // Adding the same page key twice throws ArgumentException. Each page is created once
            // per employee in ReportMain, whose pages dictionary is new for each position.
            pages.Add(currentPage + 1, valueTable);

        }

        /// <summary>
        /// Wraps one page into an Employee element in the order NameTable, SalaryTable, the page's
        /// ValueTable, then SummaryTable. The ReportXmlToExcel targets follow that structure. The
        /// name and opening-balance rows come from _employeeHeader and the closing-balance row from
        /// _summaryRegistrations, so ReportMain must set both fields for the current employee
        /// before calling this.
        /// </summary>
        private void GeneratePages(XmlDocumentSerializable doc, KeyValuePair<int, XmlNode> valueTable, XmlNode reportRootNode)
        {
            var employeeNode = doc.CreateNode(XmlNodeType.Element, "Employee", "");

            var headerNode = doc.CreateNode(XmlNodeType.Element, "NameTable", "");
            var resultNode = doc.CreateNode(XmlNodeType.Element, "SalaryTable", "");
            var summaryNode = doc.CreateNode(XmlNodeType.Element, "SummaryTable", "");

            headerNode.AppendChild(RowNodeEmployeeInfo(doc, _employeeHeader));
            resultNode.AppendChild(RowNodeResults(doc, _employeeHeader));
            summaryNode.AppendChild(RowNodeSummary(doc, _summaryRegistrations));

            employeeNode.AppendChild(headerNode);
            employeeNode.AppendChild(resultNode);
            employeeNode.AppendChild(valueTable.Value);
            employeeNode.AppendChild(summaryNode);

            reportRootNode.AppendChild(employeeNode);
        }

        /// <summary>
        /// Builds the ReportHeader element with the report name, the period and a Generated line.
        /// The Generated line is the Rapporter_Generert text followed by the current date in short
        /// date form.
        /// </summary>
        public XmlNode ReportHeader(XmlDocumentSerializable doc, string reportName, string period)
        {
            var header = doc.CreateNode(XmlNodeType.Element, "ReportHeader", "");
            var reportNameElement = doc.CreateNode(XmlNodeType.Element, "ReportName", "");
            reportNameElement.InnerText = reportName;
            var periodElement = doc.CreateNode(XmlNodeType.Element, "Period", "");
            periodElement.InnerText = period;
            var generatedElement = doc.CreateNode(XmlNodeType.Element, "Generated", "");
            generatedElement.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Now);
            header.AppendChild(reportNameElement);
            header.AppendChild(periodElement);
            header.AppendChild(generatedElement);

            return header;
        }

        /// <summary>
        /// Closing-balance row: a label followed by four cells, one per wage group balance slot.
        /// Each filled slot is written through CreateBalanceStringFromSalaryGroup with out values.
        /// A slot whose category is null gets an empty cell, so the row always has five cells.
        /// </summary>
        private XmlNode RowNodeSummary(XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo)
        {
            var rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            rowNode.AppendChild(GenerateColumnVerdi(doc, WinTid.AttendanceBalanceUt + ": "));

            if (displayCargo.AccumulatedCategoryCargo1 == null)
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, CreateBalanceStringFromSalaryGroup(displayCargo.AccumulatedCategoryCargo1, displayCargo.AccumulatedResultCargo1, displayCargo.ResultsCargo.AnsattFerieDagerTimer, displayCargo.AnsattFerieRettTil, true)));
            }
            if (displayCargo.AccumulatedCategoryCargo2 == null)
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, CreateBalanceStringFromSalaryGroup(displayCargo.AccumulatedCategoryCargo2, displayCargo.AccumulatedResultCargo2, displayCargo.ResultsCargo.AnsattFerieDagerTimer, displayCargo.AnsattFerieRettTil, true)));
            }
            if (displayCargo.AccumulatedCategoryCargo3 == null)
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, CreateBalanceStringFromSalaryGroup(displayCargo.AccumulatedCategoryCargo3, displayCargo.AccumulatedResultCargo3, displayCargo.ResultsCargo.AnsattFerieDagerTimer, displayCargo.AnsattFerieRettTil, true)));
            }
            if (displayCargo.AccumulatedCategoryCargo4 == null)
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, CreateBalanceStringFromSalaryGroup(displayCargo.AccumulatedCategoryCargo4, displayCargo.AccumulatedResultCargo4, displayCargo.ResultsCargo.AnsattFerieDagerTimer, displayCargo.AnsattFerieRettTil, true)));
            }

            return rowNode;
        }

        /// <summary>
        /// Formats a correction value for its column. Values within 0.00001 of zero become an empty
        /// cell. Categories with KategoriDager 1 show two decimals; others go through
        /// ConvertResult.
        /// </summary>
        private string GetKorreksjonsVerdi(KategoriCargo kategoriCargo, ResultatkorreksjonCargo cargo)
        {
            if (Math.Abs(cargo.Korreksjonsverdi - 0) > 0.00001)
            {
                if (kategoriCargo.KategoriDager == 1)
                {
                    return String.Format("{0:0.00}", cargo.Korreksjonsverdi);
                }
                return ConvertResult(cargo.Korreksjonsverdi);
            }
            return "";
        }

        /// <summary>
        /// Label part of a correction row: the correction text plus five empty cells, so the values
        /// start in the same column as a day row's categories.
        /// </summary>
        private XmlNode GenerateKorreksjon(XmlDocumentSerializable doc)
        {
            var node = doc.CreateNode(XmlNodeType.Element, "Row", "");
            node.AppendChild(GenerateColumnVerdi(doc, WinTid.WinTid_Generell_Korreksjon));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            return node;
        }

        /// <summary>
        /// Label part of the employee total row: the PeriodTotal text plus five empty cells in the
        /// date and registration columns.
        /// </summary>
        private XmlNode GenerateSummaryEmployee(XmlDocumentSerializable doc)
        {
            var node = doc.CreateNode(XmlNodeType.Element, "Row", "");
            node.AppendChild(GenerateColumnVerdi(doc, WinTid.PeriodTotal));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));

            return node;
        }

        /// <summary>
        /// Six empty cells that stand in for the date and registration columns on the wage type and
        /// category name rows.
        /// </summary>
        private XmlNode GenerateSummaryCategoryNameEmployee(XmlDocumentSerializable doc)
        {
            var node = doc.CreateNode(XmlNodeType.Element, "Row", "");
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));

            return node;
        }

        /// <summary>
        /// Formats a week or period total for one category, used for both. The dictionary must hold
        /// the category number, otherwise the indexer throws. Zero shows as an empty cell,
        /// KategoriDager 1 as two decimals, and any other value through ConvertResult.
        /// </summary>
        private string GetAccumulateWeekValue(KategoriCargo kategoriCargo, Dictionary<long, double> dictionary)
        {
            var category = dictionary[kategoriCargo.KategoriNr];
            if (Math.Abs(category - 0) > 0.00001)
            {
                if (kategoriCargo.KategoriDager == 1)
                {
                    return String.Format("{0:0.00}", category);
                }
                return ConvertResult(category);
            }
            return string.Empty;
        }

        /// <summary>
        /// Label part of a week total row: the week text built in HentRapport plus five empty
        /// cells.
        /// </summary>
        private XmlNode GenerateSummaryRow(XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo)
        {
            var node = doc.CreateNode(XmlNodeType.Element, "Row", "");
            node.AppendChild(GenerateColumnVerdi(doc, displayCargo.WeekSummaryText));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));
            node.AppendChild(GenerateColumnVerdi(doc, ""));


            return node;
        }

        /// <summary>
        /// At least one page even with no categories. For example, 0 or 10 categories give 1 page,
        /// 11 give 2, and 23 give 3.
        /// </summary>
        private int NumberOfPages(int nrOfCategories)
        {
            return nrOfCategories <= CategoriesPerLine
                 ? 1 : Convert.ToInt32(Math.Ceiling(nrOfCategories / (double)CategoriesPerLine));
        }

        /// <summary>
        /// The three right-hand cells, matching AddHeaderColumnsRight. The overtime code is shown
        /// only when it is above 0.
        /// </summary>
        private void AddLastColumns(XmlNode row, XmlDocumentSerializable doc, AttendanceReportDisplayCargo displayCargo)
        {
            row.AppendChild(displayCargo.ResultsCargo.OvertimeCode > 0 ?
                GenerateColumnVerdi(doc, displayCargo.ResultsCargo.OvertimeCode.ToString())
                : GenerateColumnVerdi(doc, String.Empty));
            // The value is passed through DataHelper.IntMin2inull before it is turned into text.
            row.AppendChild(GenerateColumnVerdi(doc, DataHelper.IntMin2inull(displayCargo.ResultsCargo.AnsattDatoMskjema).ToString()));
            var schemaHoursForDay = ConvertTimeTo100(displayCargo.ResultsCargo.SchemaHours);
            row.AppendChild(GenerateColumnVerdi(doc, ConvertResult(schemaHoursForDay)));
        }

        /// <summary>
        /// Text for one category cell on a day row, or empty when the day has no result for the
        /// category or the checked value is within 0.00001 of zero. KategoriDager 0 shows
        /// DagligResultatResultat and KategoriDager 2 shows DagligResultatDager, both through
        /// ConvertResult. Any other KategoriDager prints DagligResultatDager with two decimals when
        /// DagligResultatResultat is non-zero.
        /// </summary>
        protected string GetCategoriValue(AttendanceReportDisplayCargo displayCargo, KategoriCargo cargo)
        {
            if (displayCargo.DailyResultList.ContainsKey(cargo.KategoriNr))
            {
                var result = displayCargo.DailyResultList[cargo.KategoriNr];
                if (cargo.KategoriDager == 0)
                {
                    if (Math.Abs(result.DagligResultatResultat - 0) > 0.00001)
                    {
                        return ConvertResult(result.DagligResultatResultat);
                    }
                }
                else if (cargo.KategoriDager == 2) // HALVE_DAYS
                {
                    if (Math.Abs(result.DagligResultatDager - 0) > 0.00001)
                    {
                        return ConvertResult(result.DagligResultatDager);
                    }
                }
                else
                {
                    if (Math.Abs(result.DagligResultatResultat - 0) > 0.00001)
                    {
                        return String.Format("{0:0.00}", result.DagligResultatDager);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Starts a day row with the date, the first three characters of the weekday name, and four
        /// registration cells. Days with fewer than four registrations are padded with empty cells.
        /// A weekday name shorter than three characters makes Substring throw.
        /// </summary>
        private XmlNode GetDateAndRegistrationsColumns(AttendanceReportDisplayCargo displayCargo, XmlDocumentSerializable doc)
        {
            var row = doc.CreateNode(XmlNodeType.Element, "Row", "");
            var amount = 0;
            // Insert date column
            row.AppendChild(GenerateColumnVerdi(doc, DataHelper.ConvertToShortDateString(displayCargo.ResultsCargo.CalendarDate)));
            // Insert weekday column
            row.AppendChild(GenerateColumnVerdi(doc, displayCargo.ResultsCargo.CalendarDateName.Substring(0, 3)));
            // insert registrations

            var regCargoi = new RegistreringsListe();
            // Copies the registrations into a new list keyed 1 to Count. The loop reads
            // RegistrationList by those same keys.
            for (var i = 1; i <= displayCargo.RegistrationList.Count; i++)
            {
                var regCargo = displayCargo.RegistrationList[i];
                amount++;
                regCargoi.Add(amount, regCargo);
            }
            // Counts down from four as times are written, so the padding loop adds exactly the
            // missing cells. For example, 1 registration leaves 3 empty cells, and 4 or more leave
            // none.
            amount = RegistrationsCount;
            for (var i = 1; i <= RegistrationsCount; i++)
            {
                if (regCargoi.Count >= i)
                {
                    var time = DataHelper.ConvertToShortTimeString(regCargoi[i].Time);
                    row.AppendChild(GenerateColumnVerdi(doc, time));
                    amount--;
                }
            }
            // Empty the remaining result-columns
            for (var i = 1; i <= amount; i++)
            {
                row.AppendChild(GenerateColumnVerdi(doc, string.Empty));
            }
            return row;
        }

        /// <summary>
        /// Renumbers the categories 1 to N in the order of SortedListOnIDOfKategoriCargos. Every
        /// page range and row builder indexes categories by these keys.
        /// </summary>
        private Dictionary<int, KategoriCargo> GetCategoriesInDictionary(KategoriListe categories)
        {
            var categoryCargoes = new Dictionary<int, KategoriCargo>();
            var key = 1;
            foreach (var category in categories.SortedListOnIDOfKategoriCargos())
            {
                categoryCargoes.Add(key, category);
                key++;
            }
            return categoryCargoes;
        }

        /// <summary>
        /// The three right-hand header cells: the first character of the Overtid text, then the
        /// number and time labels. Day rows fill these columns through AddLastColumns.
        /// </summary>
        private void AddHeaderColumnsRight(XmlNode node, XmlDocumentSerializable doc)
        {
            node.AppendChild(GenerateColumnVerdi(doc, WinTid.Overtid.Substring(0, 1)));
            node.AppendChild(GenerateColumnVerdi(doc, WinTid.WinTid_Generell_Nr));
            node.AppendChild(GenerateColumnVerdi(doc, WinTid.WinTid_Generell_Tid));
        }

        /// <summary>
        /// Date and weekday header cells, then the labels 1 to 4 over the registration time
        /// columns.
        /// </summary>
        public void AddHeaderColumnstLeft(XmlNode rowNode, XmlDocumentSerializable doc)
        {
            rowNode.AppendChild(GenerateColumnVerdi(doc, WinTid.WinTid_Generell_Dato));
            rowNode.AppendChild(GenerateColumnVerdi(doc, WinTid.Day2));
            for (var i = 1; i <= 4; i++)
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, i.ToString()));
            }
        }

        /// <summary>
        /// Shows a value with two decimals when VisDetaljer is set, for example 7.5 as "7.50".
        /// Otherwise it returns what DataHelper.Konverter100Til60deler gives for the value.
        /// </summary>
        private string ConvertResult(double result)
        {
            return !VisDetaljer ? DataHelper.Konverter100Til60deler(result) : string.Format("{0:0.00}", result);
        }

        /// <summary>
        /// Formats the time of day as a short time string and parses it back with ":" as the
        /// separator, producing the hours value used in totals and the hours column.
        /// </summary>
        private double ConvertTimeTo100(DateTime theDate)
        {
            return DataHelper.KonverterTidString2Double100Deler(DataHelper.ConvertToShortTimeString(theDate), ":");
        }

        /// <summary>
        /// Builds a balance text: the category name, a space and the value. outResults selects the
        /// Ut fields, used for the closing balance, or the Inn fields, used for the opening
        /// balance. A missing result prints zero. For _ferieKategori, the format follows
        /// ferieDagerTimer, and "/" plus the entitlement is appended. For example, 12.5 days out of
        /// 25 with ferieDagerTimer non-zero gives the name followed by "12.50/25.00".
        /// </summary>
        private string CreateBalanceStringFromSalaryGroup(KategoriCargo kCargo, DagligResultatTabellCargo drtCargo, int ferieDagerTimer, double ferieRettTil, bool outResults)
        {
            var sb = new StringBuilder(kCargo.KategoriNavn);
            sb.Append(" ");
            // Only the _ferieKategori branch formats by the employee's ferieDagerTimer; other
            // categories use their own KategoriDager.
            if (kCargo.KategoriNr == _ferieKategori)
            {
                if (drtCargo == null)
                {
                    sb.Append(ferieDagerTimer == 0 ? ConvertResult(0) : String.Format("{0:0.00}", 0));
                }
                else
                {
                    if (outResults)
                    {
                        sb.Append(ferieDagerTimer == 0
                        ? ConvertResult(drtCargo.DagligResultatUt)
                        : String.Format("{0:0.00}", drtCargo.DagligResultatUtDager));
                    }
                    else
                    {
                        sb.Append(ferieDagerTimer == 0
                        ? ConvertResult(drtCargo.DagligResultatInn)
                        : String.Format("{0:0.00}", drtCargo.DagligResultatInnDager));
                    }
                }
                // The entitlement is written in the same unit as the balance before the slash.
                sb.Append("/");
                sb.Append(ferieDagerTimer == 0 ? ConvertResult(ferieRettTil) : String.Format("{0:0.00}", ferieRettTil));
            }
            else
            {
                if (drtCargo == null)
                {
                    sb.Append(kCargo.KategoriDager == 0 ? ConvertResult(0) : String.Format("{0:0.00}", 0));
                }
                else
                {
                    if (outResults)
                    {
                        sb.Append(kCargo.KategoriDager == 0
                        ? ConvertResult(drtCargo.DagligResultatUt)
                        : String.Format("{0:0.00}", drtCargo.DagligResultatUtDager));
                    }
                    else
                    {
                        sb.Append(kCargo.KategoriDager == 0
                        ? ConvertResult(drtCargo.DagligResultatInn)
                        : String.Format("{0:0.00}", drtCargo.DagligResultatInnDager));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the categories to show as columns for an employee: each distinct KategoriNr in
        /// the given results, looked up in allCategories. An empty result list gives an empty
        /// header list, and then the pages hold only empty category cells.
        /// </summary>
        private KategoriListe CreateCategoryHeaderList(KategoriListe allCategories, List<DagligResultatTabellCargo> dailyResults)
        {
            // Start with List<int> of categories that is to be shown
            var categories = dailyResults.Select(x => x.KategoriNr).Distinct().ToList();

            // Convert ints to list of categories (collect them from the categories map)
            var categoriesList = categories.Select(x => allCategories[x]).ToList();
            // Add to new KategoriListe which will form categoryHeaderList to be returned
            var resultCategories = new KategoriListe();
            categoriesList.ForEach(x => resultCategories.Add(x.KategoriNr, x));
            return resultCategories;
        }

        /// <summary>
        /// Finds the first day of the week that ends on weekEndDate. It is normally six days
        /// earlier, but never before the report start. When the week ends on the report's last day
        /// and that day is not a Sunday, the start is moved to the Monday of that week. For
        /// example, a report ending on a Wednesday starts its last week two days earlier, on
        /// Monday.
        /// </summary>
        private DateTime GetStartDateForWeek(RapportCargoBase reportCargo, DateTime weekEndDate)
        {
            // For example, a week ending on a Sunday starts on the Monday six days earlier.
            var startDate = weekEndDate.AddDays(-6); // always 7 days in each week
            if (startDate < reportCargo.DateTimeInterval.Start)
            {
                startDate = reportCargo.DateTimeInterval.Start;
            }
            // The last report date could be a part of the week and start date then has to be adjusted
            if (weekEndDate == reportCargo.DateTimeInterval.End)
            {
                // DayOfWeek 0 is Sunday. For that day the six-day start above already applies.
                if (reportCargo.DateTimeInterval.End.DayOfWeek != 0)
                {
                    switch (reportCargo.DateTimeInterval.End.DayOfWeek)
                    {
                        case DayOfWeek.Saturday:
                            startDate = weekEndDate.AddDays(-5);
                            break;
                        case DayOfWeek.Friday:
                            startDate = weekEndDate.AddDays(-4);
                            break;
                        case DayOfWeek.Thursday:
                            startDate = weekEndDate.AddDays(-3);
                            break;
                        case DayOfWeek.Wednesday:
                            startDate = weekEndDate.AddDays(-2);
                            break;
                        case DayOfWeek.Tuesday:
                            startDate = weekEndDate.AddDays(-1);
                            break;
                        case DayOfWeek.Monday:
                            startDate = reportCargo.DateTimeInterval.End;
                            break;
                    }
                }
            }
            // If an employees workdays in the report dates does not extend into a whole week compared to employment
            // date, the start date needs to be adjusted to match the info available to calculate a saldo
            var timeSpan = reportCargo.DateTimeInterval.Start - startDate;
            // Clamps the start again, since the weekday adjustment above can set a start before
            // the report begins.
            if (timeSpan.Days > 0)
            {
                startDate = reportCargo.DateTimeInterval.Start;
            }
            return startDate;
        }

        /// <summary>
        /// Marks the first and last row of each position, assuming _resultList holds each
        /// position's days next to each other. For example, positions A, A, B mark row 0 as header,
        /// row 1 as summary (the last A), and row 2 as both header and summary. A single row is
        /// both.
        /// </summary>
        private void MarkEmployeeHeaderAndSummary()
        {
            if (_resultList.Count == 1)
            {
                _resultList[0].IsEmployeeHeader = true;
                _resultList[0].IsEmployeeSummary = true;
            }
            else if (_resultList.Count > 1)
            {
                _resultList[0].IsEmployeeHeader = true;
                // A change of PositionId between neighbours makes the later row a header and the
                // earlier row a summary.
                for (var i = 1; i < _resultList.Count; i++)
                {
                    if (_resultList[i].PositionId != _resultList[i - 1].PositionId)
                    {
                        _resultList[i].IsEmployeeHeader = true;
                        _resultList[i - 1].IsEmployeeSummary = true;
                    }
                }
                _resultList[_resultList.Count - 1].IsEmployeeSummary = true;
            }
        }

        /// <summary>
        /// Marks the rows that close a week: each Sunday, the last row before a change of position,
        /// and the very last row. For example, an employee ending on a Wednesday gets a week total
        /// on that Wednesday even though it is not a Sunday.
        /// </summary>
        private void MarkWeekSummary()
        {
            if (_resultList.Count == 1)
            {
                _resultList[0].IsWeekSummary = true;
            }
            else if (_resultList.Count > 1)
            {
                var i = 0;
                foreach (var resultCargo in _resultList)
                {
                    if (resultCargo.CalendarDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        resultCargo.IsWeekSummary = true;
                    }
                    // The last row has no following row, so it is skipped here and flagged after
                    // the loop.
                    if (i != _resultList.Count - 1)
                    {
                        if (_resultList[i + 1].PositionId != resultCargo.PositionId)
                        {
                            resultCargo.IsWeekSummary = true;
                        }
                    }
                    i++;
                }
                _resultList[_resultList.Count - 1].IsWeekSummary = true;
            }
        }

        /// <summary>
        /// Builds the ReportFooter element with the attestation text, the date label and the
        /// instructions text, in that order.
        /// </summary>
        public XmlNode ReportFooter(XmlDocumentSerializable doc, string assurance, string date, string instructions)
        {
            var footer = doc.CreateNode(XmlNodeType.Element, "ReportFooter", "");

            var assuranceElement = doc.CreateNode(XmlNodeType.Element, "Assurance", "");
            assuranceElement.InnerText = assurance;
            var dateElement = doc.CreateNode(XmlNodeType.Element, "DateString", "");
            dateElement.InnerText = date;
            var instructionsElement = doc.CreateNode(XmlNodeType.Element, "Instructions", "");
            instructionsElement.InnerText = instructions;

            footer.AppendChild(assuranceElement);
            footer.AppendChild(dateElement);
            footer.AppendChild(instructionsElement);

            return footer;
        }

        /// <summary>
        /// Opening-balance row. It has a bold label and up to four balance cells from the
        /// employee's header row, using the Inn values (outResults false). Slots without a category
        /// get empty cells, so the row always has five cells.
        /// </summary>
        public XmlNode RowNodeResults(XmlDocumentSerializable doc, AttendanceReportDisplayCargo ardCargo)
        {
            var rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            rowNode.AppendChild(GenerateColumnVerdi(doc, WinTid.AttendanceBalanceIn + ": "));
            var attribute = doc.CreateAttribute("bold");
            attribute.Value = "1";
            if (rowNode.Attributes != null)
            {
                rowNode.Attributes.Append(attribute);
            }
            // The same attribute object is appended again for each filled slot. An attribute
            // already in the collection stays a single bold attribute on the row.
            if (ardCargo.AccumulatedCategoryCargo1 != null)
            {
                var categoryBalanceString = CreateBalanceStringFromSalaryGroup(ardCargo.AccumulatedCategoryCargo1, ardCargo.AccumulatedResultCargo1, ardCargo.ResultsCargo.AnsattFerieDagerTimer, ardCargo.AnsattFerieRettTil, false);
                rowNode.AppendChild(GenerateColumnVerdi(doc, categoryBalanceString));
                if (rowNode.Attributes != null)
                {
                    rowNode.Attributes.Append(attribute);
                }
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            }
            if (ardCargo.AccumulatedCategoryCargo2 != null)
            {
                var categoryBalanceString = CreateBalanceStringFromSalaryGroup(ardCargo.AccumulatedCategoryCargo2, ardCargo.AccumulatedResultCargo2, ardCargo.ResultsCargo.AnsattFerieDagerTimer, ardCargo.AnsattFerieRettTil, false);
                rowNode.AppendChild(GenerateColumnVerdi(doc, categoryBalanceString));
                if (rowNode.Attributes != null)
                {
                    rowNode.Attributes.Append(attribute);
                }
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            }
            if (ardCargo.AccumulatedCategoryCargo3 != null)
            {
                var categoryBalanceString = CreateBalanceStringFromSalaryGroup(ardCargo.AccumulatedCategoryCargo3, ardCargo.AccumulatedResultCargo3, ardCargo.ResultsCargo.AnsattFerieDagerTimer, ardCargo.AnsattFerieRettTil, false);
                rowNode.AppendChild(GenerateColumnVerdi(doc, categoryBalanceString));
                if (rowNode.Attributes != null)
                {
                    rowNode.Attributes.Append(attribute);
                }
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            }
            if (ardCargo.AccumulatedCategoryCargo4 != null)
            {
                var categoryBalanceString = CreateBalanceStringFromSalaryGroup(ardCargo.AccumulatedCategoryCargo4, ardCargo.AccumulatedResultCargo4, ardCargo.ResultsCargo.AnsattFerieDagerTimer, ardCargo.AnsattFerieRettTil, false);
                rowNode.AppendChild(GenerateColumnVerdi(doc, categoryBalanceString));
                if (rowNode.Attributes != null)
                {
                    rowNode.Attributes.Append(attribute);
                }
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, ""));
            }
            return rowNode;
        }

        /// <summary>
        /// Name table row: external employee id, name and department. The fourth cell shows the
        /// person number when PersonNoChecked is set, and the LonnsNummer otherwise.
        /// </summary>
        public XmlNode RowNodeEmployeeInfo(XmlDocumentSerializable doc, AttendanceReportDisplayCargo attendanceReportDisplayCargo)
        {
            var rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            rowNode.AppendChild(GenerateColumnVerdi(doc, attendanceReportDisplayCargo.ResultsCargo.ExternalEmployeeId.ToString()));
            rowNode.AppendChild(GenerateColumnVerdi(doc, attendanceReportDisplayCargo.ResultsCargo.EmployeeName));
            rowNode.AppendChild(GenerateColumnVerdi(doc, attendanceReportDisplayCargo.ResultsCargo.DepartmentName));
            if (PersonNoChecked)
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, WinTid.AttendenceReportPersonNo + " " + DataHelper.LongMin2null(attendanceReportDisplayCargo.ResultsCargo.PersonNo)));
            }
            else
            {
                rowNode.AppendChild(GenerateColumnVerdi(doc, WinTid.AttendenceReportLonnsNr + " " + attendanceReportDisplayCargo.ResultsCargo.LonnsNummer));
            }
            return rowNode;
        }

        /// <summary>
        /// Every cell in the report is a Columns element wrapping a verdi element with the text.
        /// The Excel targets select cells by the path Columns/verdi.
        /// </summary>
        private XmlNode GenerateColumnVerdi(XmlDocumentSerializable doc, string value)
        {
            var column = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            var verdi = doc.CreateNode(XmlNodeType.Element, "verdi", "");
            verdi.InnerText = value;
            column.AppendChild(verdi);
            return column;
        }

        /// <summary>
        /// Maps the report XML to an Excel sheet. Each Employee element starts a new page and
        /// repeats the report header from its absolute path. Then come the name, balance, value and
        /// summary tables, and the footer, each written as rows of cells taken from the
        /// Columns/verdi paths.
        /// </summary>
        public static XmlToExcelOptions ReportXmlToExcel
        {
            get
            {
                return new XmlToExcelOptions
                {
                    SheetName = WinTid.AttendanceReport,
                    FitColumnsOnPage = true,
                    Target = new XMLTarget
                    {
                        NodeName = "AttendenceReport",
                        Nodes = new List<XMLTarget>
                        {
                            new XMLTarget
                            {
                                NodeName = "Report",
                                Nodes = new List<XMLTarget>
                                {
                                    new XMLTarget
                                    {
                                        // Employee repeats once for each page produced by
                                        // GeneratePages, and each one starts a page break with one
                                        // blank row after it.
                                        NodeName = "Employee", Recurring = true,Style= new XMLStyleOption{ PageBreak = true,NrOfRowsToAddAfter=1},
                                        Nodes = new List<XMLTarget>
                                        {
                                            new XMLTarget { NodeName = "AttendenceReport/ReportHeader",UseAbsolutePath = true,
                                                Nodes = new List<XMLTarget>
                                                {
                                                    new XMLTarget
                                                    {
                                                        // The three header elements are written as cells
                                                        // seven columns apart, in bold at font size 16.
                                                        NodeName = "ReportName|Period|Generated", ColSpacing = 7,AddCells = true,
                                                        Style = new XMLStyleOption{ Bold = true, FontSize = 16 },
                                                    }
                                                },
                                            },
                                            new XMLTarget {  NodeName = "NameTable/Row/Columns/verdi", AddCells = true, AddRow = true, ColSpacing = 5,Style = new XMLStyleOption{ Bold = true, FontSize = 16 } },
                                            new XMLTarget {  NodeName = "SalaryTable/Row/Columns/verdi", AddCells = true, AddRow = true, ColSpacing = 4 },
                                            new XMLTarget { NodeName = "ValueTable", AddRow = true, Style = new XMLStyleOption { Underline = true },
                                                Nodes = new List<XMLTarget>
                                                {
                                                    new XMLTarget{ NodeName = "RowWithLine/Columns/verdi", AddRow = true, AddCells = true, Style = new XMLStyleOption{ Bold = true, Underline = true} },
                                                    new XMLTarget{ NodeName = "Row", Recurring = true,
                                                        Nodes = new List<XMLTarget>
                                                        {
                                                             new XMLTarget
                                                             {
                                                                 // Every Row in the value table becomes a sheet row
                                                                 // with one cell per Columns/verdi. That covers day
                                                                 // rows, extra registration rows, and correction and
                                                                 // total rows.
                                                                 NodeName = "Columns/verdi", AddCells = true, AddRow = true,
                                                             }
                                                        }, // end nodes
                                                    } // end row
                                                } // end value table nodes
                                            },
                                            new XMLTarget {  NodeName = "SummaryTable/Row/Columns/verdi", AddCells = true, AddRow = true, ColSpacing = 4, Style = new XMLStyleOption{ Bold = true } },
                                            new XMLTarget {  NodeName = "AttendenceReport/ReportFooter",UseAbsolutePath = true, AddRow = true, Style = new XMLStyleOption{ NrOfRowsToAddAfter = 1,NrOfRowsToAddBefore= 1 },
                                                Nodes = new List<XMLTarget>
                                                {
                                                    new XMLTarget
                                                    {
                                                        // The footer's three texts are written as bold cells
                                                        // five columns apart, with one blank row before and
                                                        // after the footer.
                                                        NodeName = "Assurance|DateString|Instructions", ColSpacing = 5, AddCells = true,
                                                        Style = new XMLStyleOption{ Bold = true, FontSize = 16 },
                                                    },
                                                    new XMLTarget
                                                    {
                                                        NodeName = "DateString", AddCells = true,
                                                        Style = new XMLStyleOption{ Bold = true, FontSize = 16 },
                                                    },
                                                } ,
                                            } , // reportfooter
                                        }, // end of employee.nodes
                                    }// end employee
                                }
                            } // end report
                        }
                    },
                    Styles = new List<XMLStyleOption>
                    {// Set style to fit data in cells, otherwise data wont fit on each page...
                                new XMLStyleOption { TargetColumnNr = 1, ColumnWidth = 18 },
                    }
                };
            }
        }

    }
}
