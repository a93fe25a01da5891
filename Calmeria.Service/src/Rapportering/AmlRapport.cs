/*
 * Builds an XML report of working-time rule checks for each employee from per-day results that
 * were calculated earlier. HentRapport loads setups, calendar days and the day results for a
 * window that reaches about a year back, and GenerateAmlReportXml turns them into rows under a
 * Tabell node. For each employee, days inside the requested period can become detail rows, each
 * week-end day adds one-week, four-week and eight-week summary rows, and the last day adds a 26-
 * or 52-week row. Days before the period are kept only so those rolling windows can be summed and
 * checked. A bool passed through every row method records whether department and name were already
 * written, so that later rows get three blank columns instead.
 */
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WieCalculator = AMLCalculator.WeaCalculatorHelper;


namespace Calmeria.Service.Rapportering
{
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - not sure if we need transactions")]
    public class AmlRapport : RapportBase
    {
        /// <summary>
        /// Holds the period, the employee list and every display option, so HentRapport and
        /// GenerateAmlReportXml need the constructor that sets it.
        /// </summary>
        private readonly AmlRapportCargo _reportCargo;

        private readonly KalenderService _calendarService = new KalenderService();
        private readonly OppsettService _setupService = new OppsettService();

        /// <summary>
        /// Supplies the per-day calculated results that every row below is built from.
        /// </summary>
        private readonly RapporteringSqlDB _reportSqlDb = new RapporteringSqlDB();

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AmlRapport));

        /// <summary>
        /// Column counts used to pad rows so their cells line up under the header columns when a
        /// value or the name block is left out.
        /// </summary>
        private const int EmptyColumns1 = 1;
        private const int EmptyColumns3 = 3;

        /// <summary>
        /// The 4-week window starts this many days before the week-end day, so the window runs from
        /// date minus 27 up to the date itself, 28 days in all.
        /// </summary>
        private const int NumberOfDaysIn4Weeks = 27; // | 28 - 1

        /// <summary>
        /// Marker for a rest-time violation in the normal report types: the report type AmlForDE
        /// gets "x" and every other type gets a tick. AmlForQA never reaches this marker, because
        /// GetRestTimeViolationString writes "1" or "0" for that type.
        /// </summary>
        private string CheckMark => _reportCargo.ReportType != RapportVisningEnum.AmlForDE ? "✔" : "x";
        /// <summary>
        /// Maps each employee id to all of that employee's assignment rows, so one employee can
        /// have several positions. GenerateAmlReportXml rebuilds it, and
        /// IsResultWithinRangeForSelectedPositions reads it, so it must be filled before any
        /// employee is processed.
        /// </summary>
        public Dictionary<int, List<EmployeeAssignmentCargo>> _employeeLookup = new Dictionary<int, List<EmployeeAssignmentCargo>>();

        public AmlRapport() { Log.TraceEntry(); Log.TraceExit(); }

        public AmlRapport(AmlRapportCargo reportCargo)
        {
            Log.TraceEntry();
            _reportCargo = reportCargo;
            // The language code is taken from the cargo when the report is created, before
            // HentRapport calls SettSpraakkode.
            Spraakkode = _reportCargo.Spraakkode;
            Log.TraceExit();
        }

        /// <summary>
        /// Loads everything the report needs inside one window and returns a one-element list
        /// holding the XML document. Any exception is logged and then rethrown unchanged.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            XmlDocumentSerializable doc = null;
            SettSpraakkode();
            var intYears = 1;
            // The start is pushed two days earlier than one year before the period end. The
            // comment on this line says this is so that the last yearly calculation of the
            // previous year falls inside the fetched data.
            var intDays = -2; // In order to take the final WeA calc for year -1 into account
            DateTime startDateOfOneYearBack = _reportCargo.DateTimeInterval.End.AddYears(-intYears);
            DateTime startDateOfOneYearBackMinus2Days = startDateOfOneYearBack.AddDays(intDays);
            // The earlier of the two dates is used, so a period longer than a year still starts
            // its fetch at the period start. For example, with a one-month period the fetch starts
            // one year plus two days before the end; with an 18-month period it starts at the
            // period start.
            var yearMinus1Date = DateTimeHelper.MinOfDates(startDateOfOneYearBackMinus2Days,
                _reportCargo.DateTimeInterval.Start);
            // The end is one day past the period end. That extra day carries the weekly rest flag
            // for a week that ends on the last day of the period (see
            // finalDayWithPotentialWeekRest).
            var startAndEndDates = new DateTimeInterval(yearMinus1Date,
                _reportCargo.DateTimeInterval.End.AddDays(1));
            try
            {
                // ToDictionary throws if two setups share a SetupId or two calendar rows share a
                // date, so these keys must be unique.
                var amlSetups = _setupService.ListAllAmlSetups(transaction)
                    .ToDictionary(item => item.SetupId, item => item);

                var yearCalendars = _calendarService.ListYearCalendarBetweenDates(startAndEndDates, transaction)
                    .ToDictionary(item => item.Dato, Item => Item);

                // Each employee is sent once to the query even if they have several assignments.
                // The position filter later uses the full list through _employeeLookup.
                var employeeAssignmentCargos = _reportCargo
                    .EmployeeList.Values.DistinctBy(r => r.EmployeeId).ToList();

                var automaticallyCalculatedWeeks = _reportSqlDb.GetAmlReport(
                    employeeAssignmentCargos,
                    startAndEndDates, _reportCargo.Sortering, transaction);

                doc = GenerateAmlReportXml(automaticallyCalculatedWeeks, amlSetups, yearCalendars);

            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
            Log.TraceExit(doc);
            return new List<XmlDocumentSerializable> { doc };
        }

        /// <summary>
        /// Creates the document, adds the header rows and the column-header row, then handles the
        /// results one employee at a time. The results may include days before the period, and
        /// those days are used only for the rolling sums.
        /// </summary>
        public XmlDocumentSerializable GenerateAmlReportXml(
            IEnumerable<AmlReportResultsCargo> results,
            Dictionary<int, AMLSetupCargo> amlSetups,
            Dictionary<DateTime, YearCalendarCargo> yearCalendars)
        {
            Log.TraceEntry(results, amlSetups, yearCalendars);

            var doc = new XmlDocumentSerializable();
            var datesInReportPeriod = _reportCargo.DateTimeInterval;

            var showDetails = _reportCargo.VisDetaljer;

            // Built here so that IsResultWithinRangeForSelectedPositions can check each day
            // against every position the employee holds.
            _employeeLookup = _reportCargo.EmployeeList.Values
                .GroupBy(x => x.EmployeeId)
                .ToDictionary(group => group.Key, group => group.ToList());

            // CreateReportHeader loads a fresh Rapport root and returns a detached Tabell node.
            // Inserting that node as the first child puts the table ahead of the period, generated
            // and header elements.
            var reportHeader = CreateReportHeader(doc, datesInReportPeriod);

            if (doc.DocumentElement != null)
                doc.DocumentElement.InsertBefore(reportHeader, doc.DocumentElement.FirstChild);

            // Whether we show details or not is not an option here, 
            // since it's used to show that/if an employee or department has already been shown
            CreateColumnHeaders(doc, reportHeader);

            // Results are grouped per employee, and each group keeps all of its days, including
            // those before the period, for the window sums.
            foreach (var resultEmployee in results
                .GroupBy(n => n.EmployeeId)
                .Select(item => new {
                    EmployeeId = item.Key,
                    Results = item.Select(x => x).ToList()
                }))
            {
                // If no days in report period, continue
                IEnumerable<AmlReportResultsCargo> resultsInPeriod = resultEmployee.Results
                    .Where(x => x.CalculatedDate >= datesInReportPeriod.Start
                                && x.CalculatedDate <= datesInReportPeriod.End);

                // An employee with history but no day inside the requested period gets no rows at
                // all.
                if (!resultsInPeriod.Any())
                    continue;

                ProcessEmployeeResults(resultEmployee.EmployeeId, resultEmployee.Results, resultsInPeriod, amlSetups, yearCalendars,
                    doc, reportHeader, datesInReportPeriod, showDetails);
            }
            
            return doc;
        }

        /// <summary>
        /// Writes every row for one employee. Setup, position and calendar checks decide which
        /// in-period days count. Week-end days trigger the three weekly summaries, and the
        /// 26/52-week row is written once at the end.
        /// </summary>
        private void ProcessEmployeeResults(
            int employeeId,
            List<AmlReportResultsCargo> allResults, 
            IEnumerable<AmlReportResultsCargo> resultsInPeriod, 
            Dictionary<int, AMLSetupCargo> amlSetups,
            Dictionary<DateTime, YearCalendarCargo> yearCalendars, 
            XmlDocumentSerializable doc, 
            XmlNode tableNode, 
            DateTimeInterval datesInReportPeriod, 
            bool showDetails)
        {
            // This is the day after the period end. It is the only result past the period that is
            // used, and it is read for its weekly rest flag when the last week ends on the last
            // day of the period.
            var finalDayWithPotentialWeekRest = allResults.Find(x =>
                x.CalculatedDate == datesInReportPeriod.End.AddDays(1));

            // This covers all history up to the period end, so the rolling windows can reach back
            // before the period start.
            var allResultsWithinPeriod = allResults.Where(x =>
                x.CalculatedDate <= datesInReportPeriod.End);

            // If the employee has no positive worked hours in that whole span, nothing is written
            // for them, not even the 26/52-week row.
            var sum = allResultsWithinPeriod.Sum(s => s.WorkhoursToday);

            DateTime lastDate = resultsInPeriod.Max(x => x.CalculatedDate);

            bool departmentAndNameAlredyDisplayedForEmployee = false;
            // Set by each TryGetValue in the loop, so after the loop it holds the setup looked up
            // for the last in-period day that was processed. The 26/52-week row uses that value.
            AMLSetupCargo setupForEmployeeInDepartment = null;
            if (sum > 0)
            {
                AmlReportResultsCargo previousResult = null;
                foreach (var calculatedWeaInReportPeriodResult in resultsInPeriod)
                {
                    // A day counts only if its setup exists and one of the employee's selected
                    // positions covers that date. Other days update neither the rows nor
                    // previousResult.
                    if (amlSetups.TryGetValue(calculatedWeaInReportPeriodResult.SetupId,
                            out setupForEmployeeInDepartment)
                        && IsResultWithinRangeForSelectedPositions(
                            employeeId,
                            calculatedWeaInReportPeriodResult.CalculatedDate))
                    {
                        // The first counted day always differs from a null previousResult, and any
                        // change of department sets the flag back to false, so the next row prints
                        // department and name again.
                        if (previousResult?.DepartmentId != calculatedWeaInReportPeriodResult.DepartmentId) 
                            // If we change departments
                        {
                            departmentAndNameAlredyDisplayedForEmployee = false;
                        }

                        // A day with no calendar entry is skipped entirely. It produces neither a
                        // detail row nor weekly rows, and it does not become previousResult.
                        if (yearCalendars.TryGetValue(calculatedWeaInReportPeriodResult.CalculatedDate,
                                out var yearCalendar))
                        {
                            // Whether we show details or not should have no effect on what we calc here
                            // Though, the presentation of the values might have?!? Unless we always do a WEA sum first
                            if (showDetails)
                            {
                                if (calculatedWeaInReportPeriodResult.CalculatedDate <= lastDate)
                                {
                                    // When ShowOnlyExceeded is set, a detail row is written only
                                    // for a day with a daily-hours or daily-rest violation.
                                    if (!_reportCargo.ShowOnlyExceeded 
                                        || calculatedWeaInReportPeriodResult.ViolationWorkhoursToday 
                                        || calculatedWeaInReportPeriodResult.ViolationRestDay)
                                        // If we want exceeded only, 
                                        // only write if there are violations for this day
                                    {
                                        departmentAndNameAlredyDisplayedForEmployee = ShowResultsForOneDay(
                                            calculatedWeaInReportPeriodResult, doc, tableNode, 
                                            setupForEmployeeInDepartment,
                                            yearCalendar, departmentAndNameAlredyDisplayedForEmployee);
                                    }
                                }
                            }

                            // Summaries are written only on the weekday the setup names as its
                            // week end, in the fixed order one week, four weeks, then eight weeks.
                            // Each call takes the name flag and passes an updated value to the
                            // next.
                            if (calculatedWeaInReportPeriodResult.CalculatedDate.DayOfWeek ==
                                setupForEmployeeInDepartment.WeekEnds)
                            {
                                departmentAndNameAlredyDisplayedForEmployee =
                                    CalculateResultsFor1Week(doc, tableNode,
                                        calculatedWeaInReportPeriodResult, allResultsWithinPeriod, finalDayWithPotentialWeekRest,
                                        setupForEmployeeInDepartment, yearCalendar, departmentAndNameAlredyDisplayedForEmployee);

                                departmentAndNameAlredyDisplayedForEmployee =
                                    CalculateResultsFor4Weeks(doc, tableNode,
                                        calculatedWeaInReportPeriodResult, allResultsWithinPeriod,
                                        setupForEmployeeInDepartment, yearCalendar, departmentAndNameAlredyDisplayedForEmployee);

                                departmentAndNameAlredyDisplayedForEmployee =
                                    CalculateResultsFor8WeeksAverage(doc, tableNode,
                                        calculatedWeaInReportPeriodResult,
                                        allResultsWithinPeriod, setupForEmployeeInDepartment, yearCalendar,
                                        departmentAndNameAlredyDisplayedForEmployee);
                            }
                            
                            previousResult = calculatedWeaInReportPeriodResult;
                        }
                    }
                }

                // lastDate is the latest in-period date, so this finds the result for that same
                // day. If several results share that date, the first one is used.
                var lastSumsCargo = resultsInPeriod.FirstOrDefault(x => x.CalculatedDate == lastDate);
                
                // The +26 and +52 sums are shown on the last date of the report period
                CalculateResultsFor26Or52Weeks(doc, tableNode, 
                    lastSumsCargo, 
                    allResultsWithinPeriod,
                    setupForEmployeeInDepartment, 
                    departmentAndNameAlredyDisplayedForEmployee);
            }
        }

        /// <summary>
        /// Writes the single long-window row on the last in-period day. The 52-week rule is used
        /// when the setup has a positive Overtime52Weeks, otherwise the 26-week rule.
        /// </summary>
        private void CalculateResultsFor26Or52Weeks(XmlDocumentSerializable doc, XmlNode tableNode,
            AmlReportResultsCargo lastSumsCargo,
            IEnumerable<AmlReportResultsCargo> results, AMLSetupCargo setup, bool departmentAndNameAlreadyDisplayed)
        {
            var use52Weeks = setup.Overtime52Weeks is > 0 ? true : false;

            // The window start comes from the same helper the calculators use, so the violation
            // flags checked here match the span in which they were set.
            var startWindow = WieCalculator.GetStartOf26Or52WeeksPeriod(
                setup, lastSumsCargo.CalculatedDate); // The same date as what the WEA calculators uses
            var isViolation = IsOvertimeViolationDuring26Or52Weeks(results, 
                lastSumsCargo.CalculatedDate,
                startWindow, use52Weeks);
            // The non-short-circuit OR gives the same result as || here, because both operands are
            // plain bools.
            if (!_reportCargo.ShowOnlyExceeded | isViolation)
            {
                int overtimeViolators = 0;
                // The count is 1 when the accumulated overtime is above the rule. For example, 210
                // hours against a 200-hour rule gives 10, so the count is 1. With no rule
                // configured the difference stays 0, so the count is 0.
                var overtimeSinceLast26Or52Weeks = use52Weeks ? lastSumsCargo.Overtime52Weeks : lastSumsCargo.Overtime26Weeks;
                var rule = use52Weeks ? setup.Overtime52Weeks : setup.Overtime26Weeks;
                var overtime26Weeks = 0d;
                if (rule != null) 
                    overtime26Weeks = overtimeSinceLast26Or52Weeks - rule.Value;

                overtimeViolators = overtime26Weeks > 0 ? 1 : 0;

                DisplayResultsFor26Or52Weeks(lastSumsCargo, doc, tableNode, 
                    setup, results,
                    departmentAndNameAlreadyDisplayed, use52Weeks, overtimeViolators);
            }
        }

        /// <summary>
        /// Writes the eight-week row for a week-end day. The violation count covers the whole
        /// eight-week window, but the ShowOnlyExceeded filter looks only at the current week.
        /// </summary>
        private bool CalculateResultsFor8WeeksAverage(XmlDocumentSerializable doc, XmlNode tableNode,
            AmlReportResultsCargo rc, IEnumerable<AmlReportResultsCargo> results,
            AMLSetupCargo setup, YearCalendarCargo yearCalendar, bool departmentAndNameAlreadyDisplayed)
        {
            // The window start comes from the calculator helper with a period length of 8 weeks,
            // so it follows the setup's week boundaries rather than a fixed count of days.
            var firstDayIn8WeeksPeriod = WieCalculator.GetStartOfCurrentPeriod(setup, rc.CalculatedDate, 8);
            
            var firstDayInCurrentWeek = WieCalculator.GetStartOfCurrentWeek(setup, rc.CalculatedDate);
            
            // Only week-end days are summed, because each of them carries the total for its week
            // in WorkhoursCurrentWeek. This way each week is counted once.
            var resultLast8Weeks = results
                .Where(x => x.CalculatedDate >= firstDayIn8WeeksPeriod 
                            && x.CalculatedDate <= rc.CalculatedDate
                            && x.CalculatedDate.DayOfWeek == setup.WeekEnds)
                .Sum(x => x.WorkhoursCurrentWeek);

            var isViolation8Weeks = 
                IsAverageWorkhoursViolationDuring8Weeks(results, rc.CalculatedDate, firstDayIn8WeeksPeriod);

            // Despite its name, this checks only from the start of the current week to today. It
            // decides whether the row appears when only exceeded rows are wanted.
            var isViolation6WeeksAverage =
                IsAverageWorkhoursViolationDuring8Weeks(results, rc.CalculatedDate, firstDayInCurrentWeek);

            var numberOfViolations = isViolation8Weeks ? 1 : 0;
            // The excess is the actual eight-week average minus the setup's limit, and it never
            // goes below zero. For example, an average of 52 against 48 gives 4. When no day in
            // the window is flagged, the excess is 0.
            var exceededAvg8Weeks =
                isViolation8Weeks ? rc.Workhours8WeeksActual - setup.HoursBeforeOvertime8WeekAverage : 0;
            exceededAvg8Weeks = exceededAvg8Weeks < 0 ? 0 : exceededAvg8Weeks;

            if ((_reportCargo.ShowOnlyExceeded && isViolation6WeeksAverage) || !_reportCargo.ShowOnlyExceeded)
            {
                departmentAndNameAlreadyDisplayed = DisplayResultsFor8Weeks(rc, doc, tableNode,
                    yearCalendar, resultLast8Weeks, exceededAvg8Weeks,
                    numberOfViolations, departmentAndNameAlreadyDisplayed);
            }

            return departmentAndNameAlreadyDisplayed;
        }

        /// <summary>
        /// Writes the one-week row. It counts up to two violations: a weekly rest violation, which
        /// is read from the day after the week end, and a weekly overtime violation flagged on any
        /// day of the week.
        /// </summary>
        private bool CalculateResultsFor1Week(XmlDocumentSerializable doc, XmlNode tableNode,
            AmlReportResultsCargo rc, IEnumerable<AmlReportResultsCargo> resultsTotal, 
            AmlReportResultsCargo finalDayWithPotentialWeekRest,
            AMLSetupCargo setup, YearCalendarCargo yearCalendar, bool departmentAndNameAlreadyDisplayed)
        {
            bool restTimeViolations = false;

            AmlReportResultsCargo weekEndResult;
            int numberOfViolations = 0;
            // On the last day of the period, the following day lies outside
            // allResultsWithinPeriod, so the result fetched separately for End+1 is used instead.
            if (rc.CalculatedDate == _reportCargo.DateTimeInterval.End)
                weekEndResult = finalDayWithPotentialWeekRest;
            else
            {
                // ToDictionary throws if the employee has two results on the same date, so results
                // must be unique per date here. If the next day has no result, weekEndResult stays
                // null.
                var tempDictionary =  resultsTotal
                    .ToDictionary(x => x.CalculatedDate, x => x);
                tempDictionary.TryGetValue(rc.CalculatedDate.AddDays(1), out weekEndResult);
            }

            // A null next day counts as no rest violation.
            restTimeViolations = weekEndResult is { ViolationRestWeek: true };
            if (restTimeViolations) 
                numberOfViolations++;

            var overtimeViolations = 
                IsOvertimeViolationDuringWeek(resultsTotal, rc.CalculatedDate, setup);

            if (overtimeViolations) 
                numberOfViolations++;

            // The non-short-circuit ORs give the same result as ||. The row is written unless only
            // exceeded rows are wanted and neither violation occurred.
            if(!_reportCargo.ShowOnlyExceeded 
               | overtimeViolations 
               | restTimeViolations)
                departmentAndNameAlreadyDisplayed = DisplayResultsForOneWeek(rc, weekEndResult, doc, tableNode, 
                    setup, yearCalendar, departmentAndNameAlreadyDisplayed, numberOfViolations);

            return departmentAndNameAlreadyDisplayed;
        }

        /// <summary>
        /// Writes the four-week row using a fixed 28-day span back from the week-end day, whatever
        /// period length the setup defines.
        /// </summary>
        private bool CalculateResultsFor4Weeks(XmlDocumentSerializable doc, XmlNode tableNode,
            AmlReportResultsCargo rc, IEnumerable<AmlReportResultsCargo> results, 
            AMLSetupCargo setup, YearCalendarCargo yearCalendar, bool departmentAndNameAlreadyDisplayed)
        {
            // We use fixed 4 weeks here instead of setup type!!
            var firstDayIn4WeeksPeriod = rc.CalculatedDate.AddDays(-NumberOfDaysIn4Weeks);
            
            // The WeA calcs when calculating always create x week period starting in the start of the week.
            // That means that we need to set up a window that represent the same: the x weeks INCLUDING the current week.
            var firstDayInCurrentWeek = WieCalculator.GetStartOfCurrentWeek(setup, rc.CalculatedDate);

            // The excess is shown only if a four-week flag appears in the current week. The
            // violation count, by contrast, looks at the whole 28-day span.
            var isViolationToday = IsOvertimeViolationDuring4Weeks(results, rc.CalculatedDate, firstDayInCurrentWeek);
            var isViolation4Weeks = IsOvertimeViolationDuring4Weeks(results, rc.CalculatedDate, firstDayIn4WeeksPeriod);

            var numberOfViolations = isViolation4Weeks ? 1 : 0;
            // For example, Overtime4Weeks of 25 against a window limit of 20 gives an excess of 5.
            // A negative result is clamped to 0.
            var exceededLast4Weeks = isViolationToday ? rc.Overtime4Weeks - setup.Overtime4WeekWindow : 0;
            exceededLast4Weeks = exceededLast4Weeks < 0 ? 0 : exceededLast4Weeks;

            var overtime4Weeks = rc.Overtime4Weeks;

            // The strict > drops the date 27 days back. Since the date is itself a week-end day,
            // exactly four week-end days remain: the date and the dates 7, 14 and 21 days earlier.
            // The sum therefore covers four whole weeks.
            var resultLast4Weeks = results
                .Where(x => x.CalculatedDate > firstDayIn4WeeksPeriod
                            && x.CalculatedDate <= rc.CalculatedDate
                            && x.CalculatedDate.DayOfWeek == setup.WeekEnds)
                .Sum(x => x.WorkhoursCurrentWeek);

            // With ShowOnlyExceeded, the row appears only when the current-week excess is
            // positive. A violation found earlier in the window does not show the row on its own.
            if (!_reportCargo.ShowOnlyExceeded 
                || exceededLast4Weeks > 0)
            {
                departmentAndNameAlreadyDisplayed = DisplayResultsFor4Weeks(overtime4Weeks, rc, doc,
                    tableNode, yearCalendar, resultLast4Weeks, exceededLast4Weeks, numberOfViolations,
                    departmentAndNameAlreadyDisplayed);
            }

            return departmentAndNameAlreadyDisplayed;
        }

        /// <summary>
        /// Returns true if any assignment has started on or before the date and either ends on or
        /// after it, or has the sentinel minimum date as its end, which this check treats as having
        /// no end. The dictionary indexer throws if the employee id is missing from
        /// _employeeLookup.
        /// </summary>
        private bool IsResultWithinRangeForSelectedPositions(int employeeId, DateTime date)
        {
            return _employeeLookup[employeeId].Exists(x =>
                x.PositionStartDate <= date && (x.PositionEndDate >= date ||
                                                x.PositionEndDate ==
                                                PublicConstants.DATETIME_MINVALUE_FOR_WINTID()));
        }

        /// <summary>
        /// Writes the 26/52-week summary row: the name block or three blanks, the date and period
        /// label, then hours worked, overtime and excess. Two blank columns stand in for the
        /// rest-time columns, followed by the violation count.
        /// </summary>
        private void DisplayResultsFor26Or52Weeks(AmlReportResultsCargo lastSumsCargo, XmlDocumentSerializable doc, XmlNode tableNode,
            AMLSetupCargo setup, IEnumerable<AmlReportResultsCargo> resultList, 
            bool isDepartmentAndEmployeeNameAlredyDisplayed, bool use52Weeks, int numberOfViolations)
        {
            // The three numbers are worked out by Sum26Or52Weeks, not by the caller. The caller
            // only supplies the violation count.
            var computedSums =
                Sum26Or52Weeks(resultList, lastSumsCargo, setup, use52Weeks);
            var resultPeriod = computedSums.overtimeForPeriod;
            var exceededPeriod = computedSums.exceededOvertime;
            var resultSinceLastPeriod = computedSums.totalSum;


            XmlNode rowNode = CreateRowNode(doc, true);
            tableNode.AppendChild(rowNode);
            if (_reportCargo.ShowDepartmentAndEmployeeOnAllLines 
                || !isDepartmentAndEmployeeNameAlredyDisplayed)
            {
                CreateDepartmentAndEmployeeName(doc, rowNode, lastSumsCargo);
            }
            else
            {
                // Three blanks keep the date column aligned under the header when the name block
                // is not repeated.
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);
            }

            string weekText = use52Weeks ? "52" : "26";
            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    DataHelper.ConvertToShortDateString(lastSumsCargo.CalculatedDate),
                    string.Format(WinTid.TotaltIPerioden, weekText)
                }
                , false);
            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    DataHelper.Konverter100Til60deler(resultSinceLastPeriod),
                    DataHelper.Konverter100Til60deler(resultPeriod),
                    DataHelper.Konverter100Til60deler(exceededPeriod)
                }
                , true);

            CreateNEmptyColumns(doc, rowNode, 2);
            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    numberOfViolations.ToString()
                }
                , true);

            // The comment columns are left blank on summary rows, but only when those columns
            // exist in the header.
            if (_reportCargo.ShowUserHandledComments)
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);
        }


        /// <summary>
        /// Writes department, external employee number and name as three columns. It always returns
        /// true, so callers can store the result as the "already displayed" flag.
        /// </summary>
        private bool CreateDepartmentAndEmployeeName(XmlDocumentSerializable doc, XmlNode rowNode, AmlReportResultsCargo result)
        {
            // Make place for department and name
            XmlNode columnNode = LagKolonne(doc, result.DepartmentName, false);
            rowNode.AppendChild(columnNode);
            columnNode = LagKolonne(doc, result.ExternalEmployeeId.ToString(), false);
            rowNode.AppendChild(columnNode);
            columnNode = LagKolonne(doc, result.EmployeeName, false);
            rowNode.AppendChild(columnNode);
            return true;
        }

        /// <summary>
        /// Writes the single header row, which every data row is padded to match. The three name
        /// columns and the date are followed by the day name or one blank, six numeric columns, and
        /// optionally three comment columns.
        /// </summary>
        private void CreateColumnHeaders(XmlDocumentSerializable doc, XmlNode tableNode)
        {
            XmlNode rowNode;
            rowNode = CreateRowNode(doc, true);
            tableNode.AppendChild(rowNode);


            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    WinTid.WinTid_Generell_Avdeling,
                    WinTid.WinTid_Generell_EmployeeNumber,
                    WinTid.WinTid_Generell_Navn
                }
                , false);
            CreateColumnsFromValueList(doc, rowNode, new List<string>
            {
                WinTid.WinTid_Generell_Dato
            }, false);
            if (_reportCargo.VisDetaljer)
                CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    WinTid.Datonavn
                }
                    , false);
            else
                CreateNEmptyColumns(doc, rowNode, EmptyColumns1);

            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    WinTid.AntallTimer,
                    WinTid.OTTimer,
                    WinTid.Overskredet,
                    WinTid.AmlRestTimeViolation,
                    WinTid.WEANumbeOfRestHoursViolation,
                    WinTid.WEANumberOfViolations
                }
                , true);

            if (_reportCargo.ShowUserHandledComments)
                CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    WinTid.Comment,
                    WinTid.HandledBy,
                    WinTid.HandledDateTime
                }, false);

        }


        /// <summary>
        /// Writes one detail row for a day: hours, overtime, excess over the daily maximum, the
        /// rest marker, rest hours, the violation count and, where applicable, the comment.
        /// </summary>
        private bool ShowResultsForOneDay(AmlReportResultsCargo rc,
            XmlDocumentSerializable doc, XmlNode tableNode, AMLSetupCargo setup, YearCalendarCargo yearCalendar, bool isDepartmentAndNameAlreadyDisplayed)
        {
            // For example, 11.5 hours worked against a MaxHoursDaily of 10 gives 1.5. Working 8
            // hours gives 0 after the clamp.
            var exceeded = rc.WorkhoursToday - setup.MaxHoursDaily;
            exceeded = exceeded < 0 ? 0 : exceeded;

            XmlNode rowNode = CreateRowNode(doc, false);
            tableNode.AppendChild(rowNode);

            if (_reportCargo.ShowDepartmentAndEmployeeOnAllLines 
                || !isDepartmentAndNameAlreadyDisplayed)
            {
                isDepartmentAndNameAlreadyDisplayed = CreateDepartmentAndEmployeeName(doc, rowNode, rc);
            }
            else
            {
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);
            }


            CreateColumnsFromValueList(doc, rowNode, new List<string> { DataHelper.ConvertToShortDateString(rc.CalculatedDate), yearCalendar.DatoNavn },
                false);
            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    DataHelper.Konverter100Til60deler(rc.WorkhoursToday),
                    DataHelper.Konverter100Til60deler(rc.OvertimeToday),
                    DataHelper.Konverter100Til60deler(exceeded)
                }
                , true);

            var restTimeViolationString = GetRestTimeViolationString(rc.ViolationRestDay);
            // A zero rest-violation value leaves the cell empty instead of showing a zero time.
            string hrs = rc.ViolationRestDayHours == 0
                ? string.Empty
                : DataHelper.Konverter100Til60deler(rc.ViolationRestDayHours);
            CreateColumnsFromValueList(doc, rowNode, new List<string> { restTimeViolationString, hrs }, true);

            var numberOfViolations = 
                GetNumberOfViolationsDay(rc);
            CreateColumnsFromValueList(doc, rowNode, new List<string> { numberOfViolations.ToString() }, true);

            // For a daily row no next day is passed, so a comment appears only when this day has
            // both a violation and a complete comment.
            if (ShowUserHandledComments(rc, null))
                CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    rc.UserComment,
                    rc.HandledByUserId,
                    DataHelper.ConvertToShortDateTimeString(rc.HandledDateTime)
                }, false);
            else
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);

            return isDepartmentAndNameAlreadyDisplayed;
        }

        /// <summary>
        /// Shared by the one-week row. It prints the name block when all lines should repeat it or
        /// when it has not yet been shown, and otherwise writes three blanks.
        /// </summary>
        private bool ShowDepartmentAndEmployeeNameDetailedOrSummed
            (AmlReportResultsCargo rc, XmlDocumentSerializable doc, 
                XmlNode rowNode, bool isDepartmentAndNameAlreadyDisplayed)
        {
            if (_reportCargo.ShowDepartmentAndEmployeeOnAllLines 
                || !isDepartmentAndNameAlreadyDisplayed)
            {
                isDepartmentAndNameAlreadyDisplayed = CreateDepartmentAndEmployeeName(doc, rowNode, rc);
            }
            else
            {
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);
            }

            return isDepartmentAndNameAlreadyDisplayed;
        }

        /// <summary>
        /// Writes the one-week row. The rest-time marker, the rest hours and any comment come from
        /// the next day's result, because the weekly rest flag is stored on the day after the week
        /// ends.
        /// </summary>
        private bool DisplayResultsForOneWeek(AmlReportResultsCargo rc, AmlReportResultsCargo next,
            XmlDocumentSerializable doc, XmlNode tableNode, AMLSetupCargo setup, YearCalendarCargo yearCalendar,
            bool isDepartmentAndEmployeeNameAlredyDisplayed, int numberOfViolations)
        {
            double exceeded;

            var weekNumber = WeekNumber(yearCalendar);
            bool restTimeViolation = next is { ViolationRestWeek: true };

            XmlNode rowNode = CreateRowNode(doc, true);
            tableNode.AppendChild(rowNode);


            isDepartmentAndEmployeeNameAlredyDisplayed =
                ShowDepartmentAndEmployeeNameDetailedOrSummed(rc, doc, rowNode,
                    isDepartmentAndEmployeeNameAlredyDisplayed);

            // The excess is the week's overtime minus the setup's weekly limit, clamped at 0. For
            // example, 12 hours against 10 gives 2.
            exceeded = rc.OvertimeCurrentWeek - setup.OvertimeWeekly;
            exceeded = exceeded < 0 ? 0 : exceeded;

            var totalInWEek = WinTid.TotaltUke + " " + weekNumber;

            CreateColumnsFromValueList(doc, rowNode,
                new List<string>
                    { DataHelper.ConvertToShortDateString(rc.CalculatedDate), totalInWEek }, false);
            CreateColumnsFromValueList(doc, rowNode, new List<string>
            {
                DataHelper.Konverter100Til60deler(rc.WorkhoursCurrentWeek),
                DataHelper.Konverter100Til60deler(rc.OvertimeCurrentWeek),
                DataHelper.Konverter100Til60deler(exceeded)
            }, true);

            string restTimeViolationString = GetRestTimeViolationString(restTimeViolation);
            string restTimeHoursViolationString = GetRestTimeViolationHoursString(next);

            CreateColumnsFromValueList(doc, rowNode,
                new List<string> { restTimeViolationString, restTimeHoursViolationString }, true);
            CreateColumnsFromValueList(doc, rowNode, new List<string> { numberOfViolations.ToString() }, true);
            if (ShowUserHandledComments(rc, next))
            {
                // Comment cells are written only when the next day actually has a weekly rest
                // violation. When comments are allowed but there is no such violation, no cells
                // are added here.
                if (restTimeViolation)
                    CreateColumnsFromValueList(doc, rowNode, new List<string>
                    {
                        next.UserComment,
                        next.HandledByUserId,
                        DataHelper.ConvertToShortDateTimeString(next.HandledDateTime)
                    }, false);
            }
            else
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);

            return isDepartmentAndEmployeeNameAlredyDisplayed;
        }

        /// <summary>
        /// AmlForQA prints "1" or "0" in the rest column. Every other type prints CheckMark for a
        /// violation and leaves the cell empty otherwise.
        /// </summary>
        private string GetRestTimeViolationString(bool restTimeViolated)
        {
            string restTimeViolationString;
            if (_reportCargo.ReportType == RapportVisningEnum.AmlForQA)
            {
                restTimeViolationString = restTimeViolated ? "1" : "0";
            }
            else
            {
                restTimeViolationString = restTimeViolated ? CheckMark : string.Empty;
            }
            return restTimeViolationString;
        }

        /// <summary>
        /// Returns empty for a missing next day or for zero or negative rest hours, so the cell
        /// stays blank.
        /// </summary>
        private static string GetRestTimeViolationHoursString(AmlReportResultsCargo cargo)
        {
            if (cargo != null && cargo.ViolationRestWeekHours > 0)
                return DataHelper.Konverter100Til60deler(cargo.ViolationRestWeekHours);

            return string.Empty;
        }

        private bool DisplayResultsFor4Weeks(double overtime4Weeks, AmlReportResultsCargo rc,
            XmlDocumentSerializable doc,
            XmlNode tableNode, YearCalendarCargo yearCalendar, double resultLast4Weeks, double exceededLast4Weeks,
            int numberOfViolations, bool isDepartmentAndEmployeeNameAlredyDisplayed)
        {
            // The middle number is the accumulated four-week overtime carried on the week-end day,
            // not a sum computed here.
            var resultToday = overtime4Weeks;
            var weekNumber = WeekNumber(yearCalendar);

            XmlNode rowNode = CreateRowNode(doc, true);
            tableNode.AppendChild(rowNode);
            if (_reportCargo.ShowDepartmentAndEmployeeOnAllLines || !isDepartmentAndEmployeeNameAlredyDisplayed)
            {
                isDepartmentAndEmployeeNameAlredyDisplayed = CreateDepartmentAndEmployeeName(doc, rowNode, rc);
            }
            else
            {
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);
            }

            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    DataHelper.ConvertToShortDateString(rc.CalculatedDate), WinTid.Siste4Uker + " " + weekNumber
                }
                , false);
            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    DataHelper.Konverter100Til60deler(resultLast4Weeks),
                    DataHelper.Konverter100Til60deler(resultToday),
                    DataHelper.Konverter100Til60deler(exceededLast4Weeks)
                }
                , true);
            CreateNEmptyColumns(doc, rowNode, 2);
            CreateColumnsFromValueList(doc, rowNode, new List<string> { numberOfViolations.ToString() }, true);

            if (_reportCargo.ShowUserHandledComments)
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);

            return isDepartmentAndEmployeeNameAlredyDisplayed;
        }

        private bool DisplayResultsFor8Weeks(AmlReportResultsCargo rc,
            XmlDocumentSerializable doc, XmlNode tableNode, YearCalendarCargo yearCalendar, double resultLast8Weeks, double exceededAvg8Weeks,
            int numberOfViolations, bool isDepartmentAndEmployeeNameAlredyDisplayed)
        {
            var weekNumber = WeekNumber(yearCalendar);

            XmlNode rowNode = CreateRowNode(doc, true);
            tableNode.AppendChild(rowNode);
            if (_reportCargo.ShowDepartmentAndEmployeeOnAllLines || !isDepartmentAndEmployeeNameAlredyDisplayed)
            {
                isDepartmentAndEmployeeNameAlredyDisplayed = CreateDepartmentAndEmployeeName(doc, rowNode, rc);
            }
            else
            {
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);
            }

            // The label is the localized "last N weeks" text with N set to 8, followed by the week
            // number.
            var weekText = string.Format(WinTid.SisteNUker, 8) + " " + weekNumber;

            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    DataHelper.ConvertToShortDateString(rc.CalculatedDate), weekText
                }
                , false);
            // Unlike the other rows, the middle cell holds text that combines a label with the
            // actual eight-week average, rather than an overtime figure.
            string aaverage = WinTid.SnittPrUke + ":    " + DataHelper.Konverter100Til60deler(rc.Workhours8WeeksActual);
            CreateColumnsFromValueList(doc, rowNode, new List<string>
                {
                    DataHelper.Konverter100Til60deler(resultLast8Weeks),
                    aaverage,
                    DataHelper.Konverter100Til60deler(exceededAvg8Weeks)
                }
                , true);
            CreateNEmptyColumns(doc, rowNode, 2);
            CreateColumnsFromValueList(doc, rowNode, new List<string> { numberOfViolations.ToString() },
                true);

            if (_reportCargo.ShowUserHandledComments)
                CreateNEmptyColumns(doc, rowNode, EmptyColumns3);
            return isDepartmentAndEmployeeNameAlredyDisplayed;
        }


        /// <summary>
        /// Commens are only relevant for violations
        /// </summary>
        private bool ShowUserHandledComments(AmlReportResultsCargo current, AmlReportResultsCargo nextDay)
        {
            // With the option off, no comment is ever shown. With it on, this day's own complete
            // comment counts if the day has any violation. Otherwise the next day's complete
            // comment counts if this day or the next day has a weekly rest violation.
            if (_reportCargo.ShowUserHandledComments)
            {
                if (IsViolationOnDay(current))
                {
                    // There is a comment on this row
                    if (ValidateCommentExists(current)) 
                        return true;
                }

                if (nextDay != null) // Because maybe this day was outside the report, though current day isn't?!?
                {
                    // There is a comment on rest time on the next row
                    if (ValidateCommentExists(nextDay))
                    {
                        if (IsViolationOnDay(current) || nextDay.ViolationRestWeek)
                            // If there is a comment on the next day, it should only be shown if there's been a violation on this day
                            return true;
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// A comment counts only when the user, the text and a handled time different from the
        /// sentinel minimum date are all present.
        /// </summary>
        private static bool ValidateCommentExists(AmlReportResultsCargo rc)
        {
            return !string.IsNullOrEmpty(rc.HandledByUserId) 
                   && !string.IsNullOrEmpty(rc.UserComment) 
                   && rc.HandledDateTime != PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        }

        /// <summary>
        /// Comments are only valid if there's been an exceed
        /// </summary>
        private static bool IsViolationOnDay(AmlReportResultsCargo rc)
        {
            // True if any one of the eight daily, weekly, multi-week or rest flags is set.
            return rc.ViolationOvertime1Week || rc.ViolationOvertime4Weeks || rc.ViolationOvertime26Weeks ||
                   rc.ViolationOvertime52Weeks || rc.ViolationWorkhoursWeek || rc.ViolationWorkhoursToday ||
                   rc.ViolationRestDay || rc.ViolationRestWeek;
        }




        /// <summary>
        /// The total number of violations always contain max two violations:
        /// 1 - Normal rest time vio, AML section 10, or ForQA rest time vio, AML section 12
        /// 2 - Max working hours per day section 7 for AML
        /// </summary>
        /// <returns></returns>
        private static int GetNumberOfViolationsDay(AmlReportResultsCargo resultCargo)
        {
            // The result is 0, 1 or 2. For example, a day with both a rest violation and too many
            // hours gives 2.
            var numberOfViolations = 0;
            if (resultCargo.ViolationRestDay)
            {
                numberOfViolations++; // AML section 10
            }

            if (resultCargo.ViolationWorkhoursToday)
            {
                numberOfViolations++; // Max working hours per day section 7
            }

            return numberOfViolations;
        }


        /// <summary>
        /// LoadXml replaces any existing content with a new Rapport root. Each element is inserted
        /// before the current first child, so the final order is periode, generert, header. The
        /// returned Tabell node is not yet attached to the document.
        /// </summary>
        private static XmlNode CreateReportHeader(XmlDocumentSerializable doc, DateTimeInterval dates)
        {
            doc.LoadXml("<Rapport></Rapport>");
            var elementHeader = doc.CreateElement("header");
            elementHeader.InnerText = WinTid.AMLRapport;
            if (doc.DocumentElement != null) doc.DocumentElement.InsertBefore(elementHeader, doc.DocumentElement.FirstChild);
            elementHeader = doc.CreateElement("generert");
            elementHeader.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
            if (doc.DocumentElement != null) doc.DocumentElement.InsertBefore(elementHeader, doc.DocumentElement.FirstChild);
            elementHeader = doc.CreateElement("periode");
            elementHeader.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(dates.Start) + "-" +
                                      DataHelper.ConvertToShortDateString(dates.End);
            doc.DocumentElement?.InsertBefore(elementHeader, doc.DocumentElement.FirstChild);

            return doc.CreateNode(XmlNodeType.Element, "Tabell", "");
        }

        private static bool IsOvertimeViolationDuringWeek(
            IEnumerable<AmlReportResultsCargo> weaResults,
            DateTime weekEndDate, AMLSetupCargo setup)
        {
            // The week runs from the calculator's week start up to the given week-end day,
            // inclusive at both ends.
            var weekStartDate = WieCalculator.GetStartOfCurrentWeek(setup,
                weekEndDate);
            return weaResults.Where(x => x.CalculatedDate >= weekStartDate && x.CalculatedDate <= weekEndDate)
                .ToList().Exists(x => x.ViolationOvertime1Week);
        }

        private static bool IsOvertimeViolationDuring4Weeks(
            IEnumerable<AmlReportResultsCargo> weaResults,
            DateTime weekEndDate, 
            DateTime periodStartDate)
        {
            // Any single day in the span with the four-week flag is enough to count as a
            // violation.
            return weaResults.Where(x => x.CalculatedDate >= periodStartDate 
                                         && x.CalculatedDate <= weekEndDate)
                .ToList().Exists(x => x.ViolationOvertime4Weeks);
        }

        private static bool IsOvertimeViolationDuring26Or52Weeks(IEnumerable<AmlReportResultsCargo> weaResults,
            DateTime endDate, DateTime periodStartDate, bool is52WeeksPeriod)
        {
            var resultPeriod =
                weaResults.Where(x => x.CalculatedDate >= periodStartDate && x.CalculatedDate <= endDate)
                    .ToList();
            // Only the flag that matches the chosen period length is checked.
            return is52WeeksPeriod ? resultPeriod.Exists(x => x.ViolationOvertime52Weeks) : 
                resultPeriod.Exists(x => x.ViolationOvertime26Weeks);
        }

        private static bool IsAverageWorkhoursViolationDuring8Weeks(
            IEnumerable<AmlReportResultsCargo> weaResults,
            DateTime weekEndDate, DateTime periodStartDate)
        {
            return weaResults.Where(x => x.CalculatedDate >= periodStartDate 
                                         && x.CalculatedDate <= weekEndDate)
                .ToList()
                .Exists(x => x.ViolationWorkhours8WeekAvg);
        }

        /// <summary>
        /// Returns the overtime, the excess over the limit (clamped at 0) and the hours worked in
        /// the window. It uses the 52-week limit when asked to and it is positive, falls back to
        /// the 26-week limit, and returns all zeros when neither is positive.
        /// </summary>
        private static (double overtimeForPeriod, double exceededOvertime, double totalSum) Sum26Or52Weeks(
            IEnumerable<AmlReportResultsCargo> resultsForEmployee, AmlReportResultsCargo res, AMLSetupCargo setup, bool use52Weeks)
        {
            DateTime? firstDateInPeriod;
            double exceededOvertime = 0;
            double overtimePeriod = 0;
            double sumOfPeriod = 0;

            if (use52Weeks && setup.Overtime52Weeks is > 0)
            {
                overtimePeriod = res.Overtime52Weeks;
                exceededOvertime = overtimePeriod - (double)setup.Overtime52Weeks;
                // Here the window start comes from the general period helper with a length of 52
                // or 26 weeks.
                firstDateInPeriod = WieCalculator.GetStartOfCurrentPeriod(
                    setup, res.CalculatedDate, 52);
            }
            else if (setup.Overtime26Weeks is > 0)
            {
                overtimePeriod = res.Overtime26Weeks;
                exceededOvertime = overtimePeriod - (double)setup.Overtime26Weeks;
                firstDateInPeriod = WieCalculator.GetStartOfCurrentPeriod(
                    setup, res.CalculatedDate, 26);
            }
            else firstDateInPeriod = null;

            exceededOvertime = exceededOvertime < 0 ? 0 : exceededOvertime;

            // Only week-end days are summed, so each week's WorkhoursCurrentWeek is counted once
            // from the window start up to the given day.
            if (firstDateInPeriod != null)
                sumOfPeriod = resultsForEmployee.Where(x => x.CalculatedDate >= firstDateInPeriod 
                                                            && x.CalculatedDate <= res.CalculatedDate // From the beginning (26 or 52 weeks back) until today
                                                            && x.CalculatedDate.DayOfWeek == setup.WeekEnds)
                    .Sum(x => x.WorkhoursCurrentWeek);

            return (overtimePeriod, exceededOvertime, sumOfPeriod);
        }

        private static string WeekNumber(YearCalendarCargo yearCalendarCargo)
        {
            // Takes characters five and six of the printed UkeNr. For example, 202407 gives "07".
            // It throws if the printed value has fewer than six characters.
            return yearCalendarCargo.UkeNr.ToString().Substring(4, 2);
        }
    }
}
