/*
 * Collects absence warning rows and sorts them into self-declared sick, treatment-day, after-leave
 * and vacation lists, using absence codes read from system mappings. It also merges calculated
 * self-declared days with historical ones and bridges the gap between two absences when no workday
 * lies between them. The instance methods read the instance properties directly (WarningDataList,
 * the code lists, WorkdaysInPeriod, WorkhourLengths, AllEmployesWithPositions, AllCompanies and
 * the two agreements), so the caller must set these first. The static helpers clip and sum
 * intervals, do date arithmetic and decide whether a day is off from schedules and daily results.
 * They also read settings inside a transaction, which is aborted and finalized here only when the
 * caller passed none.
 */
namespace Calmeria.Service.AbsenceCheck
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cargo.AbsenceCheck;
    using Cargo.Felles;
    using DataAccess.AbsenceCheck;
    using global::SupportLibrary.Data;
    using global::SupportLibrary.Helpers;
    using global::SupportLibrary.SupportLib;
    using global::SupportLibrary.Logging;
    using Calmeria.Cargo;
    using Calmeria.Cargo.Ansatt;
    using Calmeria.Cargo.Fravaer;
    using PublicConstants = global::SupportLibrary.SupportLib.PublicConstants;

    public class AbsenceCheckHelper
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceCheckHelper));
        /// <summary>
        /// Leave absences reach CreateLeaveAbsencesList only when AntallDogn is strictly above this
        /// value. It is a public static mutable field, so a change applies to every instance.
        /// </summary>
        public static int NumberOfDaysForSelfDeclaredAfterLeaveCheck = 14;
        public List<AbsenceWarningDataCargo> WarningDataList { get; set; }
        public Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> AbsenceCheckCargoList { get; set; }
        public List<WtSystemCargo> WtSystemCargoList { get; set; }
        /// <summary>
        /// Used by GetLimitsBasedOnConfigurationLevelAndAgreementType when the rule is 1.
        /// IaAgreement below covers every other rule, and when IaAgreement is null those limits
        /// stay 0.
        /// </summary>
        public AbsenceCheckCargo StandardAgreement { get; set; }

        public AbsenceCheckCargo IaAgreement { get; set; }
        /// <summary>
        /// Set in the constructor to one year before the construction day.
        /// </summary>
        public DateTime StartDate { get; set; }
        public List<int> SelfDeclaredSickCodes { get; set; }
        public List<int> AfterLeaveCodes { get; set; }
        public List<int> VacationCodes { get; set; }
        public List<DagligResultatTabellCargo> WorkdaysInPeriod { get; set; }

        public List<SelfDeclaredSickHistoryCargo> HistoricalSelfDeclaredSickAbsences { get; set; }
        /// <summary>
        /// Keyed by absence code, that is a result category minus 1000, as
        /// FoundAbsenceResultThatMakesItAWorkDay looks it up.
        /// </summary>
        public GeneriskIdOgCargoListe<int, FravaerskodeCargo> AllAbsenceCodes { get; set; }
        /// <summary>
        /// Keyed by position id, the key that HasPositionWithId is matched against, and each value
        /// maps a date to scheduled hours. Any positive value makes that date a workday in
        /// IsDayOff.
        /// </summary>
        public Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> WorkhourLengths { get; set; }
        /// <summary>
        /// Keyed by employee id. PopulateHistoricalAbsences,
        /// ConsolidateAbsencePeriodsWithNoWorkdaysBetween and EmployeeHasWorkedInPeriod look
        /// employees up here.
        /// </summary>
        public Dictionary<int, EmployeeCargo> AllEmployesWithPositions { get; set; }
        public GeneriskIdOgCargoListe<int, FirmaCargo> AllCompanies { get; set; }
        public AbsenceCheckHelper()
        {
            // _currentDate is already set here because field initializers run before the
            // constructor body. For example, a construction day of 2024-02-29 gives 2023-02-28.
            this.StartDate = GetStartDateOneYearBack(_currentDate);
        }

        /// <summary>
        /// Groups the historical dates by employee and turns each date into a one-day interval.
        /// These go through ListAbsencePeriodsWithinLimits, clipped to the span from that
        /// employee's earliest date to today, and each resulting period becomes a Historical row
        /// carrying the employee's and company's rule fields.
        /// </summary>
        private List<AbsenceWarningDataCargo> PopulateHistoricalAbsences(
            List<SelfDeclaredSickHistoryCargo> historicalAbsences,
            Dictionary<int, EmployeeCargo> employeeList)
        {
            var selfDeclaredAbsenceList = new List<AbsenceWarningDataCargo>();
            foreach (var empId in historicalAbsences.GroupBy(x => x.EmployeeId))
            {
                // The Dictionary indexer throws KeyNotFoundException when a historical entry names
                // an employee missing from employeeList.
                var employee = employeeList[empId.Key];
                var (companySettingFromDate, companySetting) = GetSelfDeclaredCompanySettingsForEmployee(employee);
                // Starting at the earliest date cuts nothing at the front, while ending at
                // _currentDate drops entries dated after today.
                var dateInterval = new DateTimeInterval(empId.Min(x => x.SelfDeclaredSickDate), _currentDate);

                var intervals = ListAbsencePeriodsWithinLimits(
                    empId.Select(x => new DateTimeInterval(x.SelfDeclaredSickDate, x.SelfDeclaredSickDate)), dateInterval);
                
                var result = intervals.Select(x => new AbsenceWarningDataCargo()
                {
                    EmployeeId = employee.EmployeeId,
                    AbsenceFromDate = x.Start,
                    AbsenceToDate = x.End,
                    EmployeeFirstName = employee.FirstName,
                    EmployeeLastName = employee.LastName,
                    AdEmRegel = employee.SelfDeclaredRule,
                    AdEmRegelFraDato = employee.SelfDeclaredRuleFromDate,
                    AdEmMaks = employee.MaxSelfDeclaredLeave,
                    AdEmMaksPeriode = employee.SelfDeclaredPeriod,
                    FirmaEmRegel = companySetting,
                    FirmaEmRegelFraDato = companySettingFromDate,
                    SelfDeclaredType = SelfDeclaredType.Historical
                }).ToList();

                selfDeclaredAbsenceList.AddRange(result);
            }

            return selfDeclaredAbsenceList;
        }

        /// <summary>
        /// Returns the minimum date and rule 0 when the employee has no current position; otherwise
        /// it returns the company's rule and its from-date.
        /// </summary>
        private (DateTime, int) GetSelfDeclaredCompanySettingsForEmployee(EmployeeCargo employee)
        {
            DateTime companySettingFromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            int companySetting = 0;
            if (employee.CurrentPositionInAnyChain != null)
            {
                var company = AllCompanies[employee.CurrentPositionInAnyChain.CompanyId];
                companySettingFromDate = company.EgenRegelFraDato;
                companySetting = company.EgenRegel;
            }

            return (companySettingFromDate, companySetting);
        }

        /// <summary>
        /// Marks the matching calculated rows as Calculated, which changes the shared objects in
        /// WarningDataList because ToList copies references. It then appends freshly built
        /// Historical rows, so ConsolidateAbsencePeriodsWithNoWorkdaysBetween can tell the two
        /// kinds apart.
        /// </summary>
        internal List<AbsenceWarningDataCargo> CreateSelfDeclaredDataList()
        {
            var selfDeclaredSickAbsenceList = WarningDataList
                .Where(x => this.SelfDeclaredSickCodes.Contains(x.AbsenceCode)).ToList();

            selfDeclaredSickAbsenceList.ForEach(x => { x.SelfDeclaredType = SelfDeclaredType.Calculated; });
            var historicalAbsenceList =
                PopulateHistoricalAbsences(this.HistoricalSelfDeclaredSickAbsences, this.AllEmployesWithPositions);
            selfDeclaredSickAbsenceList.AddRange(historicalAbsenceList);

            return selfDeclaredSickAbsenceList;
        }

        internal List<AbsenceWarningDataCargo> CreateTreatmentDaysDataList()
        {
            // With no TreatmentDaysCode mapping the code is -1, and then only rows carrying code
            // -1 would match.
            int treatmentDayCode = GetTreatmentDaysCode(this.WtSystemCargoList.ToList());
            return this.WarningDataList.Where(absence => absence.AbsenceCode == treatmentDayCode).ToList();
        }
        internal List<AbsenceWarningDataCargo> CreateLeaveAbsencesList()
        {
            return this.WarningDataList.Where(absence =>
                    this.AfterLeaveCodes.Contains(absence.AbsenceCode)
                    && absence.AntallDogn > NumberOfDaysForSelfDeclaredAfterLeaveCheck)
                .ToList();
        }

        internal List<AbsenceWarningDataCargo> CreateVacationList()
        {
            return this.WarningDataList.Where(absence => this.VacationCodes.Contains(absence.AbsenceCode)).ToList();
        }

        /// <summary>
        /// Returns every absence interval plus, for each gap after a calculated absence, the gap
        /// itself when it holds no workday. Merging is left to ListAbsencePeriodsWithinLimits. All
        /// rows are treated as belonging to the employee of the first row.
        /// </summary>
        internal List<DateTimeInterval> ConsolidateAbsencePeriodsWithNoWorkdaysBetween(
            List<AbsenceWarningDataCargo> calculatedAbsences)
        {
            var consolidatedPeriodsList = new List<DateTimeInterval>();

            if (!calculatedAbsences.Any())
            {
                return consolidatedPeriodsList;
            }

            this.AllEmployesWithPositions.TryGetValue(calculatedAbsences[0].EmployeeId, out var employee);
            // Restricts daily results and schedules to the positions of this one employee, so that
            // another person's work cannot break a gap.
            var workedInPeriod = this.WorkdaysInPeriod.Where(x => employee.HasPositionWithId(x.AnsattNr)).ToList();

            var workhoursForEmployee = this.WorkhourLengths.Where(x => employee.HasPositionWithId(x.Key))
                .ToDictionary(x => x.Key, x => x.Value);

            // Sorting by start makes prev the nearest earlier absence, which the gap calculation
            // depends on.
            var orderedAbsences = calculatedAbsences.OrderBy(x => x.AbsenceFromDate).ToList();
            consolidatedPeriodsList = orderedAbsences.Select(x => new DateTimeInterval(x.AbsenceFromDate, x.AbsenceToDate))
                .ToList();
            AbsenceWarningDataCargo prev = null;
            foreach (var absence in orderedAbsences)
            {
                // A gap is only checked when the earlier absence is a calculated one. Gaps
                // that follow a historical entry are never bridged.
                if (prev != null &&
                    prev.SelfDeclaredType == SelfDeclaredType.Calculated)
                {
                    // The gap runs from the day after the earlier absence to the later absence's
                    // start. For absences 1–2 and 5, days 3 and 4 are checked, because the end is
                    // exclusive. If both are off, interval 3–5 is added, and since it overlaps the
                    // next absence the combining step later joins everything into 1–5.
                    var periodBetweenAbsences =
                        new DateTimeInterval(prev.AbsenceToDate.AddDays(1), absence.AbsenceFromDate);
                    var isWorkingDayBetween = ThereHasBeenWorkDaysBetweenDates(workedInPeriod, periodBetweenAbsences.Start,
                        periodBetweenAbsences.End, this.AllAbsenceCodes, workhoursForEmployee);

                    if (!isWorkingDayBetween)
                    {
                        consolidatedPeriodsList.Add(periodBetweenAbsences);
                    }
                }

                prev = absence;
            }

            return consolidatedPeriodsList;
        }

        /// <summary>
        /// Drops consolidated intervals that end before limitedBy.Start. It then uses the start of
        /// the first remaining interval as the lower bound, so an absence reaching back across the
        /// limit is kept whole. For example, with a limit of 03-01..06-30, the absence 02-27..03-02
        /// still counts all five days.
        /// </summary>
        internal IEnumerable<DateTimeInterval> GetCombinedSelfDeclaredPeriods(
            List<AbsenceWarningDataCargo> selfDeclaredAbsences,
            DateTimeInterval limitedBy)
        {
            var consolidatedAbsences = this.ConsolidateAbsencePeriodsWithNoWorkdaysBetween(selfDeclaredAbsences)
                .Where(x => x.End >= limitedBy.Start).ToList();
            IEnumerable<DateTimeInterval> interval;
            if (consolidatedAbsences.Any())
            {
                var firstDate = consolidatedAbsences[0].Start;
                interval = ListAbsencePeriodsWithinLimits(consolidatedAbsences, new DateTimeInterval(firstDate, limitedBy.End));
            }
            else
            {
                interval = new List<DateTimeInterval>();
            }

            return interval;
        }

        /// <summary>
        /// Both bounds are exclusive. Any row with this employee's position in one of the two sum
        /// categories counts as work, whatever its value.
        /// </summary>
        internal bool EmployeeHasWorkedInPeriod(DateTimeInterval dates, int employeeId)
        {
            var employee = AllEmployesWithPositions[employeeId];
            return this.WorkdaysInPeriod.Exists(day => day.Dato > dates.Start && day.Dato < dates.End &&
                                                       employee.HasPositionWithId(day.AnsattNr)
                                                       && (day.KategoriNr == SumHours ||
                                                           day.KategoriNr == SumHoursActual));
        }
        
        /// <summary>
        /// Category numbers compared with KategoriNr to pick worked-hours rows, both here and in
        /// WorkDays.
        /// </summary>
        public const int SumHoursActual = 95;
        public const int SumHours = 98;

        public static Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> GetAbsenceCheckSettingCargos()
        {
            // Passes a null transaction to the overload below.
            return GetAbsenceCheckSettingCargos(null);
        }

        /// <summary>
        /// Returns 0 for no results. In Hours mode it sums KorrigertResultat. In Days mode it
        /// groups by date, counting a day whose largest value is 1 or more as that largest value,
        /// and otherwise summing the parts capped at 1. For example, 0.5 and 0.75 give 1, 0.3 and
        /// 0.4 give 0.7, and 1 and 0.5 give 1, so one day worked across positions is not counted
        /// twice.
        /// </summary>
        public static double GetAccumulatedResultsAcrossPositionsForEmployee(IEnumerable<DagligResultatCorrectedResult> results,
            VisningsModusEnum countedInDaysOrHours)
        {
            double balance = 0;
            if (results.Any())
            {

                if (countedInDaysOrHours == VisningsModusEnum.Hours)
                {
                    balance = results.Sum(x => x.KorrigertResultat);
                }
                else
                {
                    var perDay = results.GroupBy(x => x.Dato).ToList();
                    perDay.ForEach(dailyResults =>
                    {
                        double maxDaysParticipation = dailyResults.Max(x => x.KorrigertResultatDager);
                        if (maxDaysParticipation >= 1)
                        {
                            balance = balance + maxDaysParticipation;
                        }
                        else
                        {
                            double sumDaysParticipation = dailyResults.Sum(x => x.KorrigertResultatDager);
                            balance = balance + (sumDaysParticipation > 1 ? 1 : sumDaysParticipation);
                        }
                    });
                }
            }

            return balance;
        }

        /// <summary>
        /// Without a mapping the year runs from 1 January of start's year, giving start 2024-05-10
        /// the interval 2024-01-01..2024-12-31. With a mapping the year start comes from today
        /// rather than start. A start before that year start yields start up to the day before it;
        /// for example, start 2024-03-01 with a year start of 2024-05-01 gives
        /// 2024-03-01..2024-04-30.
        /// </summary>
        public static DateTimeInterval GetDateIntervalForVacationYear(DateTime start, WtSystemCargo vacationYearStart)
        {
            var defaultFirstOfJanuary = new DateTime(start.Year, 1, 1);

            if (vacationYearStart != null)
            {
                var mappings = new List<WtSystemCargo>() { vacationYearStart };
                defaultFirstOfJanuary = GetVacationYearStartDate(mappings);
            }

            var endDate = start >= defaultFirstOfJanuary
                ? defaultFirstOfJanuary.AddYears(1).AddDays(-1)
                : defaultFirstOfJanuary.AddDays(-1);

            return new DateTimeInterval(start < defaultFirstOfJanuary ? start : defaultFirstOfJanuary, endDate);
        }

        /// <summary>
        /// Uses the first ferie_aar_start mapping, or the FirstOfJanuary constant when none exists.
        /// A computed start later than today is moved back one year, so the vacation year in
        /// progress is returned.
        /// </summary>
        public static DateTime GetVacationYearStartDate(IEnumerable<WtSystemCargo> mappingList)
        {
            var currentDate = TimeProvider.CurrentTime.Today();

            var holidayStartDateString = mappingList.FirstOrDefault(x => x.Key == wtSystemNokkelEnum.ferie_aar_start.ToString());
            var holidayStartDate = DatoHelper.HentFerieAarStartDato((holidayStartDateString?.Value ?? FirstOfJanuary), currentDate);
            if (DateTime.Compare(currentDate, holidayStartDate) < 0)
            {
                return holidayStartDate.AddYears(-1);
            }

            return holidayStartDate;
        }

        /// <summary>
        /// Combines the intervals first, then keeps those touching the limit, with both ends
        /// inclusive, and clips them to it. For a limit of 03-01..03-31, the interval 02-25..03-05
        /// becomes 03-01..03-05, and 03-31..04-02 becomes 03-31..03-31.
        /// </summary>
        public static IEnumerable<DateTimeInterval> ListAbsencePeriodsWithinLimits(
            IEnumerable<DateTimeInterval> intervalList, DateTimeInterval limitedByDates)
        {

            var rtnList = new List<DateTimeInterval>();
            foreach (var interval in DateTimeHelper.ListCombinedIntervals(intervalList))
            {
                if (interval.End >= limitedByDates.Start &&
                    interval.Start <= limitedByDates.End)
                {
                    var start = interval.Start < limitedByDates.Start ? limitedByDates.Start : interval.Start;
                    var end = interval.End > limitedByDates.End ? limitedByDates.End : interval.End;
                    rtnList.Add(new DateTimeInterval(start, end));
                }
            }

            return rtnList;
        }

        /// <summary>
        /// Sums DurationDaysIncludingStartAndEnd over the combined and clipped intervals from
        /// ListAbsencePeriodsWithinLimits.
        /// </summary>
        public static int GetAbsencePeriodsDuration(IEnumerable<DateTimeInterval> intervalList,
            DateTimeInterval limitedByDates)
        {
            return ListAbsencePeriodsWithinLimits(intervalList, limitedByDates)
                .Sum(x => x.DurationDaysIncludingStartAndEnd);
        }

        /// <summary>
        /// The window ends on the absence date and starts at the latest of three dates. These are
        /// one year before the absence, the agreement from-date, and, when CountBeforeSuspendedDate
        /// converts to false, the employee's self-declared lock date. For example, an absence on
        /// 2024-06-10 with agreement 2024-01-01 and lock 2024-03-15 gives 2024-03-15..2024-06-10.
        /// </summary>
        public static DateTimeInterval GetSelfDeclaredSickCheckInterval(AbsenceCheckCargo cargoForAgreement,
            EmployeeCargo employee, DateTime absenceDate, DateTime agreementFromDate)
        {
            var twelveMonthsBeforeAbsence = GetStartDateOneYearBack(absenceDate);
            // A from-date on or after the absence date is replaced by the minimum date value, so
            // it takes no part in choosing the start.
            if (agreementFromDate >= absenceDate)
            {
                agreementFromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            }

            var countFromDate = DateTimeHelper.MaxOfDates(twelveMonthsBeforeAbsence, agreementFromDate);

            if (!DataHelper.Int2bool(cargoForAgreement.CountBeforeSuspendedDate))
            {
                var lockDate = employee.SelfDeclaredSickLeaveLock;
                // A lock date on or after the absence date is replaced by the minimum date value
                // in the same way.
                if (lockDate >= absenceDate)
                {
                    lockDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                }

                countFromDate = DateTimeHelper.MaxOfDates(countFromDate, lockDate);
            }

            return new DateTimeInterval(countFromDate, absenceDate);
        }

        /// <summary>
        /// Historical dates become one-day intervals and the calculated intervals are appended
        /// after them. Nothing is merged or deduplicated here.
        /// </summary>
        public static List<DateTimeInterval> CombineHistoricalAndCalculatedSelfDeclaredSick(
            List<SelfDeclaredSickHistoryCargo> historicalSelfDecared,
            List<DateTimeInterval> selfDeclaredAbsences)
        {
            var combinedSet = historicalSelfDecared.Select(x => new DateTimeInterval(x.SelfDeclaredSickDate, x.SelfDeclaredSickDate)).ToList();
            combinedSet.AddRange(selfDeclaredAbsences);
            return combinedSet;
        }

        /// <summary>
        /// Checks each day from dateToCheck up to but not including endDate. Equal or reversed
        /// dates check nothing and return false. For example, 3 to 5 tests days 3 and 4.
        /// </summary>
        public static bool ThereHasBeenWorkDaysBetweenDates(List<DagligResultatTabellCargo> results,
            DateTime dateToCheck, DateTime endDate, GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodes,
            Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> workHourLengths)
        {
            var isWorkDayBetween = false;
            while (dateToCheck < endDate)
            {
                if (!IsDayOff(results, dateToCheck, allAbsenceCodes, workHourLengths))
                {
                    isWorkDayBetween = true;
                }
                dateToCheck = dateToCheck.AddDays(1);
            }

            return isWorkDayBetween;
        }

        /// <summary>
        /// A positive scheduled value for the date in any position makes the day a workday at once.
        /// Otherwise the results for that exact date are checked. Rows with KorrTypeNr -1 are
        /// ignored, and a KorrTypeNr 2 row whose correction equals its corrected result within
        /// 0.001 is skipped. Any other nonzero corrected result makes it a workday. With no
        /// schedule and no such row the day is off.
        /// </summary>
        public static bool IsDayOff(List<DagligResultatTabellCargo> results, DateTime date,
            GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodes,
            Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> workHoursFromSchemes)
        {

            bool isDayOff = true;

            //Look directly in schemes first
            foreach (var workHoursValueList in workHoursFromSchemes.Values)
            {
                if (workHoursValueList.Keys.Contains(date) && workHoursValueList[date] > 0)
                {
                    return false;
                }
            }

            //Then results if needed
            foreach (var result in results.Where(x => x.Dato == date))
            {
                // An absence row whose code has OverstyrHellig equal to 0 turns the day into a
                // workday.
                if (IsAbsenceCategory(result.KategoriNr) &&
                    FoundAbsenceResultThatMakesItAWorkDay(result, allAbsenceCodes))
                {
                    return false;
                }

                if (result.KorrTypeNr != -1)
                {
                    if (result.KorrTypeNr == 2 &&
                        Math.Abs(result.DagligResultatKorreksjon - result.KorrigertResultat) < 0.001)
                    {
                        continue;
                    }

                    if (result.KorrigertResultat != 0)
                    {
                        isDayOff = false;
                    }
                }
            }

            return isDayOff;
        }

        /// <summary>
        /// Walks the range with both ends inclusive and returns the first day that is not off. If
        /// every day is off it returns the day after dates.End, so for days 1–3 all off it returns
        /// day 4, and callers can detect this by comparing with End.
        /// </summary>
        public static DateTime GetFirstDayWithWorkhoursInAbsencePeriod(List<DagligResultatTabellCargo> results,
            DateTimeInterval dates, GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodes,
            Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> workHoursFromSchemes,
            RelationCargoList<HolidaysCargo> statutoryHolidays)
        {
            var date = dates.Start;

            while (date <= dates.End)
            {
                if (!IsDayOff(results, date, allAbsenceCodes, workHoursFromSchemes))
                {
                    return date;
                }

                date = date.AddDays(1);
            }

            return date;
        }

        /// <summary>
        /// Pairs the intervals in list order, so they should be sorted by start. The first interval
        /// only sets prevInterval, with the minimum-date pair acting as a marker for "no previous".
        /// Qualifying gaps are appended to the caller's own list, which is then returned.
        /// </summary>
        public static List<DateTimeInterval> GetPeriodsWithoutWork(List<DateTimeInterval> calculatedAbsences,
            List<DagligResultatTabellCargo> resultsInPeriod, GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodes,
            Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> workHourLengths)
        {
            var prevInterval = new DateTimeInterval(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                PublicConstants.DATETIME_MINVALUE_FOR_WINTID());

            var intervalsWithoutWork = new List<DateTimeInterval>();
            foreach (var interval in calculatedAbsences)
            {
                if (prevInterval.Start != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() &&
                    prevInterval.End != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    var betweenInterval = new DateTimeInterval(prevInterval.End.AddDays(1), interval.Start);
                    var isWorkingDayBetween = ThereHasBeenWorkDaysBetweenDates(resultsInPeriod, betweenInterval.Start,
                        betweenInterval.End, allAbsenceCodes, workHourLengths);

                    // The gap runs from the day after the earlier end to the next start. The End >
                    // Start test leaves out back-to-back intervals. For example, 1–2 and 5–6 check
                    // days 3 and 4, and add 3–5 when both are off.
                    if (!isWorkingDayBetween && betweenInterval.End > betweenInterval.Start)
                    {
                        intervalsWithoutWork.Add(betweenInterval);
                    }
                }

                prevInterval = interval;
            }

            calculatedAbsences.AddRange(intervalsWithoutWork);
            return calculatedAbsences;
        }

        /// <summary>
        /// A nonzero employee rule selects Employee level, and everything else selects Company
        /// level. Rule 1 draws its limits from StandardAgreement, while any other rule, including
        /// 0, draws them from IaAgreement, and both limits stay 0 when IaAgreement is null. At
        /// Employee level a positive employee maximum or period overrides the agreement's value,
        /// and an unset employee from-date falls back to the company's.
        /// </summary>
        public ConfigurationSettings GetLimitsBasedOnConfigurationLevelAndAgreementType(
            AbsenceWarningDataCargo warningCargo)
        {
            var limitFromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            var maxPeriod = 0;
            var maxLimit = 0;
            var rule = 1;

            switch (GetConfigurationLevelSelfDeclared(warningCargo))
            {
                case AbsenceConfigurationLevel.Employee:
                    limitFromDate = warningCargo.AdEmRegelFraDato;
                    if (limitFromDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        limitFromDate = warningCargo.FirmaEmRegelFraDato;
                    }

                    rule = warningCargo.AdEmRegel;
                    if (rule == 1)
                    {
                        maxLimit = warningCargo.AdEmMaks > 0
                            ? warningCargo.AdEmMaks
                            : this.StandardAgreement.MaxSelfDeclared;
                        maxPeriod = warningCargo.AdEmMaksPeriode > 0
                            ? warningCargo.AdEmMaksPeriode
                            : this.StandardAgreement.MaxDuringEmployerPeriod;
                    }
                    else
                    {
                        if (this.IaAgreement != null)
                        {
                            maxLimit = warningCargo.AdEmMaks > 0
                                ? warningCargo.AdEmMaks
                                : this.IaAgreement.MaxSelfDeclared;
                            maxPeriod = warningCargo.AdEmMaksPeriode > 0
                                ? warningCargo.AdEmMaksPeriode
                                : this.IaAgreement.MaxDuringEmployerPeriod;
                        }
                    }

                    break;

                case AbsenceConfigurationLevel.Company:
                    limitFromDate = warningCargo.FirmaEmRegelFraDato;
                    rule = warningCargo.FirmaEmRegel;
                    if (rule == 1)
                    {
                        maxLimit = this.StandardAgreement.MaxSelfDeclared;
                        maxPeriod = this.StandardAgreement.MaxDuringEmployerPeriod;
                    }
                    else
                    {
                        if (this.IaAgreement != null)
                        {
                            maxLimit = this.IaAgreement.MaxSelfDeclared;
                            maxPeriod = this.IaAgreement.MaxDuringEmployerPeriod;
                        }
                    }

                    break;

            }

            return new ConfigurationSettings(rule, limitFromDate, maxLimit, maxPeriod);
        }

        /// <summary>
        /// Uses the first row with the key, or -1 when there is none. int.Parse throws
        /// FormatException on a value that is not a number.
        /// </summary>
        internal static int GetExpectantSickCode(List<WtSystemCargo> mappingList)
        {
            var expectantSickCode = -1;
            var expectantSickValue = mappingList.Find(cargo => cargo.Key == ExpectantSickKey);
            if (expectantSickValue != null)
            {
                expectantSickCode = int.Parse(expectantSickValue.Value);
            }

            return expectantSickCode;
        }

        internal static int GetTreatmentDaysCode(List<WtSystemCargo> mappingList)
        {
            var treatmentDaysCode = -1;
            var treatmentDaysValue = mappingList.Find(cargo => cargo.Key == TreatmentDaysCode);
            if (treatmentDaysValue != null)
            {
                treatmentDaysCode = int.Parse(treatmentDaysValue.Value);
            }

            return treatmentDaysCode;
        }

        internal static List<int> GetVacationCodes(IEnumerable<WtSystemCargo> mappingList)
        {
            // Every mapping row with the vacation key contributes one parsed code.
            return mappingList.Where(c => c.Key == HolidayKey).Select(cargo => cargo.Value).Select(int.Parse).ToList();
        }

        internal static List<int> GetVacationWithoutPayCodes(IEnumerable<WtSystemCargo> mappingList)
        {
            return mappingList.Where(c => c.Key == VacationWithoutPay).Select(cargo => cargo.Value).Select(int.Parse)
                .ToList();
        }

        internal static List<int> GetWarningCategoriesSelfDeclared(List<int> selfDeclaredSickCodes)
        {
            // Result categories for absences are the absence code plus 1000, so code 5 becomes
            // category 1005. FoundAbsenceResultThatMakesItAWorkDay reverses this.
            return selfDeclaredSickCodes.Select(x => x + 1000).ToList();
        }

        internal static List<int> GetAllWarningCodes(IEnumerable<WtSystemCargo> mappingList,
            Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckList,
            List<int> selfDeclaredSickCodes, List<int> sickLeaveCodes, List<int> leaveCodes)
        {
            // Every non-empty mapping value is parsed as an int whatever its key. The three code
            // lists are then added and duplicates removed.
            List<int> validCargoResults =
                mappingList.Where(c => !string.IsNullOrEmpty(c.Value)).Select(cargo => cargo.Value).Select(int.Parse)
                    .ToList();

            validCargoResults.AddRange(sickLeaveCodes);
            validCargoResults.AddRange(leaveCodes);
            validCargoResults.AddRange(selfDeclaredSickCodes);
            return validCargoResults.Distinct().ToList();
        }

        internal static AbsenceConfigurationLevel GetConfigurationLevelSelfDeclared(AbsenceWarningDataCargo awdCargo)
        {
            var configurationLevel = AbsenceConfigurationLevel.Company;
            if (awdCargo.AdEmRegel != 0)
                configurationLevel = AbsenceConfigurationLevel.Employee;

            return configurationLevel;
        }

        /// <summary>
        /// Empty values are skipped, and the codes are turned into categories with the +1000
        /// offset.
        /// </summary>
        internal static List<int> GetWarningCategoriesSickChild(IEnumerable<WtSystemCargo> mappingList)
        {
            return mappingList
                .Where(c => !string.IsNullOrEmpty(c.Value) &&
                            (c.Key == SickCaretakerKey || c.Key == SickChildKey))
                .Select(cargo => int.Parse(cargo.Value) + 1000).ToList();
        }

        internal static List<AbsenceWarningDataCargo> CreateSickLeaveDataList(
            List<AbsenceWarningDataCargo> absenceWarningDataList, IEnumerable<WtSystemCargo> mappingList,
            List<int> sickLeaveCodes)
        {
            List<int> allSickLeaveCodes = GetAllSickLeaveCodes(mappingList, sickLeaveCodes);

            // List.Find returns 0 when no code matches, so the > 0 test keeps only matched rows. A
            // configured code of 0 or below can never select a row.
            return absenceWarningDataList
                .Select(wCargo => new { wCargo, absenceCode = allSickLeaveCodes.Find(c => c == wCargo.AbsenceCode) })
                .Where(a => a.absenceCode > 0).Select(a => a.wCargo).ToList();
        }

        internal static List<AbsenceWarningDataCargo> CreateSickChildDataList(
            List<AbsenceWarningDataCargo> absenceWarningDataList, IEnumerable<WtSystemCargo> mappingList,
            AbsenceCheckCargo absenceCheckCargo, List<int> leaveCodes)
        {
            List<int> sickChildCodes = GetSickChildAbsenceCodes(mappingList);
            sickChildCodes.AddRange(leaveCodes);
            DateTime firstOfJanuary = GetStartDateBeginningOfYear(TimeProvider.CurrentTime.Today(), 0);

            // Keeps rows whose code is a sick-child, sick-caretaker or given leave code and that
            // end on or after 1 January of the current year.
            return absenceWarningDataList
                .Select(wCargo => new
                {
                    wCargo,
                    absenceCode = sickChildCodes.Find(c =>
                        c == wCargo.AbsenceCode && wCargo.AbsenceToDate >= firstOfJanuary)
                })
                .Where(a => a.absenceCode > 0).Select(a => a.wCargo).ToList();
        }

        internal static List<DagligResultatTabellCargo> GetResultsFromStartOfYear(List<DagligResultatTabellCargo> resultsList)
        {
            DateTime firstOfJanuary = GetStartDateBeginningOfYear(TimeProvider.CurrentTime.Today(), 0);
            return resultsList.Where(x => x.Dato >= firstOfJanuary).ToList();
        }

        internal static int GetAbsenceCodeFromWtSystemAndConvertToCategory(List<WtSystemCargo> wtSystemValuesList,
            wtSystemNokkelEnum key)
        {
            // Grouping first keeps only the first value per key, where ToDictionary alone would
            // throw on a duplicate key. A missing or non-numeric value yields 0; otherwise the
            // code is returned plus 1000.
            var wtSystemValuesHash = wtSystemValuesList.GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.First().Value);
            var absenceCategory = 0;

            if (wtSystemValuesHash.TryGetValue(key.ToString(), out var value) && int.TryParse(value, out var result))
                absenceCategory = result + 1000;

            return absenceCategory;
        }

        internal static DateTime GetStartDateBeginningOfYear(DateTime currentDate, int numberOfYears)
        {
            return new DateTime(currentDate.Year - numberOfYears, 1, 1);
        }

        internal static DateTime GetStartDateOneYearBack(DateTime date)
        {
            var year = date.Year - 1;
            var day = date.Day;
            var month = date.Month;

            if (month == 2 && day == 29) // leap year... 
            {
                day = 28;
            }

            // For example, 2024-02-29 gives 2023-02-28, because constructing 2023-02-29 would
            // throw ArgumentOutOfRangeException.
            return new DateTime(year, month, day);
        }

        internal static int DurationInWeeks(DateTime firstDate, DateTime secondDate)
        {
            var ts = (secondDate - firstDate).Days;
            // Integer division truncates toward zero, so 13 days give 1 week.
            return ts / 7;
        }

        internal static int DurationInMonths(DateTime firstDate, DateTime secondDate)
        {
            // Counts calendar month steps and subtracts one when the day of month has not been
            // reached. For example, 01-31 to 02-28 gives 1 - 1 = 0. The clamp at 0 applies only
            // inside that branch.
            var totalMonths = (secondDate.Year * 12 + secondDate.Month) - (firstDate.Year * 12 + firstDate.Month);

            if (secondDate.Day < firstDate.Day)
            {
                totalMonths--;

                if (totalMonths < 0)
                {
                    totalMonths = 0;
                }
            }

            return totalMonths;
        }

        internal static int DurationInDays(DateTime firstDate, DateTime secondDate)
        {
            // Counts inclusive days, so the same date gives 1. TimeSpan.Days drops partial days,
            // so differing time parts can lower the count.
            return ((secondDate - firstDate).Days + 1);
        }

        internal static string EmployeeFullName(string firstName, string lastName)
        {
            // Produces "Last, First".
            return lastName + ", " + firstName;
        }

        internal static AbsenceConfigurationLevel GetConfigurationLevelSickChild(AbsenceWarningDataCargo awdCargo)
        {
            var configurationLevel = AbsenceConfigurationLevel.System;
            // Employee settings take priority over company settings, and company settings over the
            // system settings. A value of 0 means not set.
            if (awdCargo.AdSbSjekkType != 0) configurationLevel = AbsenceConfigurationLevel.Employee;
            if (configurationLevel != AbsenceConfigurationLevel.Employee)
            {
                if (awdCargo.FirmaSbSjekkType != 0) configurationLevel = AbsenceConfigurationLevel.Company;
            }

            return configurationLevel;
        }

        internal static int GetSickChildCheckType(AbsenceWarningDataCargo awdCargo, AbsenceConfigurationLevel level,
            int systemConfiguration)
        {
            // System level, or any level not listed, keeps the passed system value.
            var sickChildCheckType = systemConfiguration;
            switch (level)
            {
                case AbsenceConfigurationLevel.Employee:
                    sickChildCheckType = awdCargo.AdSbSjekkType;
                    break;
                case AbsenceConfigurationLevel.Company:
                    sickChildCheckType = awdCargo.FirmaSbSjekkType;
                    break;
            }

            return sickChildCheckType;
        }

        /// <summary>
        /// Recomputes the Days-mode total over the first n results for each n, so rows sharing a
        /// date are capped as in GetAccumulatedResultsAcrossPositionsForEmployee. It returns the
        /// date of the first result where the total is strictly above limit, or null if it never
        /// is. For example, with limit 2 and values 1, 1 and 0.5, it returns the third date at 2.5.
        /// The sequence is enumerated repeatedly and in order.
        /// </summary>
        internal static DateTime? DateWhenLimitIsExceeded(IEnumerable<DagligResultatTabellCargo> results, double limit)
        {
            DateTime? rtn = null;
            int start = 1;
            foreach (var result in results)
            {
                if (GetAccumulatedResultsAcrossPositionsForEmployee(results.Take(start++),
                        VisningsModusEnum.Days)
                    > limit)
                {
                    rtn = result.Dato;
                    break;
                }
            }

            return rtn;
        }

        internal static bool FoundAbsenceResultThatMakesItAWorkDay(DagligResultatTabellCargo result,
            GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodes)
        {
            // Strips the +1000 category offset to reach the absence code. The day counts as a
            // workday only when the code is known and its OverstyrHellig is 0.
            var absenceCode = result.KategoriNr - 1000;
            return allAbsenceCodes.TryGetValue(absenceCode, out var absenceCodeCargo) &&
                   absenceCodeCargo.OverstyrHellig == 0;
        }

        internal static bool IsAbsenceCategory(int categoryId)
        {
            // Both bounds are exclusive, so categories 1002 to 1998 count as absence.
            return (categoryId > 1001 && categoryId < 1999);
        }

        /// <summary>
        /// Reads nonzero daily results for the positions and dates and keeps only rows in the two
        /// sum categories with JobbNr 0.
        /// </summary>
        internal static List<DagligResultatTabellCargo> WorkDays(List<long> positions, DateTimeInterval dates,
            ITransactionHelper transaction)
        {

            Log.TraceEntry(new object[]
            {
                positions,
                dates,
                transaction
            });
            // When the caller passes no transaction, a new one is used, aborted on failure and
            // finalized in the finally block. A caller's transaction is left for the caller to
            // end.
            var thisTransaction = DataHelper.GetTransactionObject(transaction);

            var dbResultat = new ResultatService();
            List<DagligResultatTabellCargo> rv = null;
            try
            {
                rv = dbResultat.ListDagligResultatForskjelligFraNull(positions, dates, thisTransaction)
                    .Where(f =>
                    {
                        return (f.KategoriNr == AbsenceCheckHelper.SumHours ||
                                f.KategoriNr == AbsenceCheckHelper.SumHoursActual) &&
                               f.JobbNr == 0;
                    }).ToList();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av resultater", ex);
                if (transaction == null)
                {
                    thisTransaction.Abort();
                }

                // A bare throw rethrows the exception with its original stack trace after the
                // abort.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    thisTransaction.FinalizeTransaction();
                }
            }

            Log.TraceExit(rv);

            return rv;
        }

        internal static List<WtSystemCargo> GetAbsenceCodeMappings(ITransactionHelper transaction)
        {

            Log.TraceEntry(new object[]
            {
                transaction
            });
            List<WtSystemCargo> rv;
            var thisTransaction = DataHelper.GetTransactionObject(transaction);

            var absenceCheckDB = new AbsenceCheckSqlDb();

            try
            {
                // Asks only for the keys in WtSystemMappingList, and handles the transaction the
                // same way as WorkDays.
                rv = absenceCheckDB.GetAbsenceWtSystemValues(WtSystemMappingList, thisTransaction);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av systemverdier", ex);
                if (transaction == null)
                {
                    thisTransaction.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    thisTransaction.FinalizeTransaction();
                }
            }

            Log.TraceExit(rv);

            return rv;
        }

        
        internal static Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> GetAbsenceCheckSettingCargos(
            ITransactionHelper transaction)
        {

            Log.TraceEntry(new object[] { transaction });
            var cargoList = new List<AbsenceCheckCargo>();

            DataHelper.TransactionWrapper(transaction, (t) =>
            {

                var absenceCheckDb = new AbsenceCheckSqlDb();

                cargoList = absenceCheckDb.GetAbsenceCheckValues(t);

            });



            // FsId 1 maps to Standard and every other FsId to InkluderendeArbeidsliv. ToDictionary
            // throws ArgumentException if two rows map to the same key.
            var cargoDictionary =
                cargoList.ToDictionary(v => v.FsId == 1 ? EgenmeldingsTypeEnum.Standard : EgenmeldingsTypeEnum.InkluderendeArbeidsliv);
            Log.TraceExit(cargoDictionary);
            return cargoDictionary;
        }


        /// <summary>
        /// Every matching value must be a valid integer, as int.Parse throws otherwise. Duplicates
        /// are removed.
        /// </summary>
        internal static List<int> GetSickChildAbsenceCodes(IEnumerable<WtSystemCargo> mappingList)
        {
            return mappingList.Where(c => c.Key == SickCaretakerKey || c.Key == SickChildKey)
                .Select(cargo => int.Parse(cargo.Value))
                .Distinct().ToList();
        }

        internal static List<int> GetAllSickLeaveCodes(IEnumerable<WtSystemCargo> mappingList, List<int> sickLeaveCodes)
        {
            // Combines the expectant-sick mapping codes with the given sick-leave codes, removing
            // duplicates.
            var allSickLeaveCodes = mappingList.Where(c => c.Key == ExpectantSickKey)
                .Select(cargo => cargo.Value).Select(int.Parse).ToList();

            allSickLeaveCodes.AddRange(sickLeaveCodes);

            return allSickLeaveCodes.Distinct().ToList();
        }

        /// <summary>
        /// Mapping keys matched against WtSystemCargo.Key.
        /// </summary>
        private const string HolidayKey = "ferie_kode";
        private const string SickChildKey = "barn_syk_kode";
        private const string SickCaretakerKey = "bpass_syk_kode";
        private const string ExpectantSickKey = "avventende_syk_kode";

        private const string HolidayYearStartKey = "ferie_aar_start";
        private const string VacationWithoutPay = "vacation_without_pay";
        private const string TreatmentDaysCode = "TreatmentDaysCode";
        /// <summary>
        /// Fallback value passed to DatoHelper.HentFerieAarStartDato when no vacation-year mapping
        /// exists.
        /// </summary>
        private const string FirstOfJanuary = "101";
        /// <summary>
        /// Captured once per instance. StartDate and the end limit in PopulateHistoricalAbsences
        /// therefore keep the day the instance was built.
        /// </summary>
        private readonly DateTime _currentDate = TimeProvider.CurrentTime.Today();
        /// <summary>
        /// The exact set of keys GetAbsenceCodeMappings requests from the database.
        /// </summary>
        private static readonly List<string> WtSystemMappingList = new List<string>()
        {
            HolidayKey, SickCaretakerKey, SickChildKey, ExpectantSickKey, HolidayYearStartKey, VacationWithoutPay, TreatmentDaysCode
        };
    }
}
