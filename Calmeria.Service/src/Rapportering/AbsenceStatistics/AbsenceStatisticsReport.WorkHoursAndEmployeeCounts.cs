/*
 * Computes, for one gender and one report group, the possible work volume in units of a configured
 * workday and the average number of employees over a date interval. It also holds small date and
 * label helpers for the absence statistics report. GetPossibleWorkhoursGenderAndGroup picks a
 * query by the report's grouping; department and firm groupings go through
 * CalculateDepartmentWorkHoursForInterval and GetWorkLengthForGenderForInterval, which read either
 * the database or the preloaded AbsenceStatisticsDataMap. In both paths an extra amount, fetched
 * only when IkkeTimeverkListe is non-empty, is subtracted before dividing by DagsverkAntallTimer.
 * GetAverageNumberOfEmployees takes one headcount per calendar month, using NumberOfMonths for the
 * count of later months, and averages them. The methods read the shared fields
 * _reportSelectionCargo, _setupCargo, _sqlDb and the four age intervals, so these must be set
 * before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering.AbsenceStatistics;
using Calmeria.DataAccess;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Rapportering.AbsenceStatistics
{
    public partial class AbsenceStatisticsReport : RapportBase
    {
        /// <summary>
        /// Returns the possible work volume for one gender and report group in units of
        /// DagsverkAntallTimer hours. Department and firm groupings return straight from
        /// CalculateDepartmentWorkHoursForInterval, while the other groupings query
        /// HentArbLenKjonnGruppeAlder here. A group value that matches none of the branches, or a
        /// grouping the switch doesn't handle, leaves resultList null, and the method then returns
        /// 0.
        /// </summary>
        private double GetPossibleWorkhoursGenderAndGroup(int group, GenderEnum gender, GeneriskIdOgVerdiListe<int, string> departments, GeneriskIdOgVerdiListe<int, string> firms, GeneriskIdOgVerdiListe<int, string> positionCategories, DateTimeInterval interval, AbsenceStatisticsDataMap dataMap, ITransactionHelper t)
        {
            Calmeria.Cargo.Beregning.BeregningsskjemaListe resultList = null;
            double resultPriorRoundingOff = 0;
            double daysToNotInclude = 0;

            // The extra query for the amount to subtract runs only when IkkeTimeverkListe has
            // entries; otherwise daysToNotInclude stays 0 and subtracting it changes nothing.
            bool fetchNotIncludedCategories = _setupCargo.IkkeTimeverkListe.Count > 0;
            // Passed in the argument position where the age branches pass _ageInterval1 to
            // _ageInterval4, for the groupings that are not split by age.
            DateTimeInterval everybody = new DateTimeInterval(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), 0, false);

            switch (_reportSelectionCargo.VisGruppe)
            {
                case FravaerStatistsikkGrupperingEnum.Avdelingsvis:
                    // The department branch passes the departments list and a null firm list, and
                    // the firm branch below does the reverse. Both pass the report-wide
                    // PositionCategoryListFiltered rather than the positionCategories argument.
                    return CalculateDepartmentWorkHoursForInterval(fetchNotIncludedCategories, gender, departments, null, _reportSelectionCargo.PositionCategoryListFiltered, interval, everybody, dataMap, t);
                case FravaerStatistsikkGrupperingEnum.ByFirm:
                    return CalculateDepartmentWorkHoursForInterval(fetchNotIncludedCategories, gender, null, firms, _reportSelectionCargo.PositionCategoryListFiltered, interval, everybody, dataMap, t);
                case FravaerStatistsikkGrupperingEnum.StillingsKategori:
                    // Position-category grouping is the one case that filters by the
                    // positionCategories argument instead of the report's
                    // PositionCategoryListFiltered.
                    resultList = _sqlDb.HentArbLenKjonnGruppeAlder(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, positionCategories, everybody, 0, 100, t);
                    if (fetchNotIncludedCategories)
                    {
                        // The amount to subtract is fetched with the same filters as the
                        // work-length query above, so both figures cover the same selection.
                        daysToNotInclude = _sqlDb.RetrieveDailyResultPeriodGenderGroupAge(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, positionCategories, _setupCargo.IkkeTimeverkListe, everybody, 0, 100, t);
                    }
                    break;
                case FravaerStatistsikkGrupperingEnum.HeltidDeltid:
                    // Group 0 queries the range 0 to 99 and FullTime queries 100 to 100, so the
                    // two calls cover adjacent, non-overlapping ranges. The checks are separate
                    // ifs, so only a group equal to one of them gets a result.
                    if (group == 0)
                    {
                        resultList = _sqlDb.HentArbLenKjonnGruppeAlder(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, everybody, 0, 99, t);
                        if (fetchNotIncludedCategories)
                        {
                            daysToNotInclude = _sqlDb.RetrieveDailyResultPeriodGenderGroupAge(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _setupCargo.IkkeTimeverkListe, everybody, 0, 99, t);
                        }
                    }
                    if (group == FullTime)
                    {
                        resultList = _sqlDb.HentArbLenKjonnGruppeAlder(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, everybody, 100, 100, t);
                        if (fetchNotIncludedCategories)
                        {
                            daysToNotInclude = _sqlDb.RetrieveDailyResultPeriodGenderGroupAge(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _setupCargo.IkkeTimeverkListe, everybody, 100, 100, t);
                        }
                    }
                    break;
                case FravaerStatistsikkGrupperingEnum.Alder:
                    // The age groups differ only in which precomputed age interval is passed; the
                    // range stays 0 to 100, as for the ungrouped queries.
                    if (group == AgeGroup1)
                    {
                        resultList = _sqlDb.HentArbLenKjonnGruppeAlder(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _ageInterval1 , 0, 100, t);
                        if (fetchNotIncludedCategories)
                        {
                            daysToNotInclude = _sqlDb.RetrieveDailyResultPeriodGenderGroupAge(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _setupCargo.IkkeTimeverkListe, _ageInterval1, 0, 100, t);
                        }
                    }
                    if (group == AgeGroup2)
                    {
                        resultList = _sqlDb.HentArbLenKjonnGruppeAlder(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _ageInterval2, 0, 100, t);
                        if (fetchNotIncludedCategories)
                        {
                            daysToNotInclude = _sqlDb.RetrieveDailyResultPeriodGenderGroupAge(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _setupCargo.IkkeTimeverkListe, _ageInterval2, 0, 100, t);
                        }
                    }
                    if (group == AgeGroup3)
                    {
                        resultList = _sqlDb.HentArbLenKjonnGruppeAlder(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _ageInterval3, 0, 100, t);
                        if (fetchNotIncludedCategories)
                        {
                            daysToNotInclude = _sqlDb.RetrieveDailyResultPeriodGenderGroupAge(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _setupCargo.IkkeTimeverkListe, _ageInterval3, 0, 100, t);
                        }
                    }
                    if (group == AgeGroup4)
                    {
                        resultList = _sqlDb.HentArbLenKjonnGruppeAlder(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _ageInterval4, 0, 100, t);
                        if (fetchNotIncludedCategories)
                        {
                            daysToNotInclude = _sqlDb.RetrieveDailyResultPeriodGenderGroupAge(gender, _reportSelectionCargo.BrukerId, interval, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, _setupCargo.IkkeTimeverkListe, _ageInterval4, 0, 100, t);
                        }
                    }
                    break;
            }

            if (resultList != null)
            {
                // Each entry's SkjemaArbLengde is turned into a short time string and then into a
                // double by KonverterTidString2Double100Deler, and the doubles are summed.
                resultPriorRoundingOff += resultList.Select(de => de.Value).Select(bCargo => bCargo.SkjemaArbLengde).Select(tid => tid.ConvertToShortTimeString()).Sum(strTid => DataHelper.KonverterTidString2Double100Deler(strTid));
                // A daysToNotInclude equal to double.MinValue is treated as no value and is not
                // subtracted; the 0.00001 tolerance avoids an exact equality test on doubles.
                if (Math.Abs(daysToNotInclude - double.MinValue) > 0.00001)
                {
                    resultPriorRoundingOff -= daysToNotInclude;
                }

                // Dividing by DagsverkAntallTimer gives day units: 750 hours with 37.5 to subtract
                // and a 7.5-hour day gives (750 - 37.5) / 7.5 = 95. A zero divisor gives infinity
                // or NaN, because double division doesn't throw.
                resultPriorRoundingOff /= _setupCargo.DagsverkAntallTimer;
            }

            return resultPriorRoundingOff;
        }

        /// <summary>
        /// Computes work volume for a department or firm selection as total work length, minus the
        /// GetDailyResultHoursForInterval amount when fetchNotIncludedCategories is set, divided by
        /// DagsverkAntallTimer. It applies the same double.MinValue check and division as the
        /// grouped path in GetPossibleWorkhoursGenderAndGroup.
        /// </summary>
        private double CalculateDepartmentWorkHoursForInterval(bool fetchNotIncludedCategories, GenderEnum gender, GeneriskIdOgVerdiListe<int, string> departments, GeneriskIdOgVerdiListe<int, string> firms, GeneriskIdOgVerdiListe<int, string> positionCategories, DateTimeInterval interval, DateTimeInterval intervalEverybody, AbsenceStatisticsDataMap dataMap, ITransactionHelper t)
        {
            double daysToNotInclude = 0.0;
            double resultPriorRoundingOff = GetWorkLengthForGenderForInterval(gender, departments, firms, interval, intervalEverybody, dataMap, t);

            if (fetchNotIncludedCategories)
            {
                // This lookup gets the positionCategories argument, the 0 to 100 range and the
                // age-neutral interval, and passes dataMap through unchanged.
                daysToNotInclude = GetDailyResultHoursForInterval(gender, departments, firms, positionCategories, intervalEverybody, 0, 100, interval, dataMap, false, t);
            }

            if (Math.Abs(daysToNotInclude - double.MinValue) > 0.00001)
            {
                resultPriorRoundingOff -= daysToNotInclude;
            }

            resultPriorRoundingOff /= _setupCargo.DagsverkAntallTimer;

            return resultPriorRoundingOff;
        }

        /// <summary>
        /// Sums work length for one gender over the interval. It reads from the database when no
        /// dataMap is given and from dataMap.WorkDayInfoMap otherwise. The database path always
        /// uses the report's PositionCategoryListFiltered and the 0 to 100 range, and a null result
        /// list gives 0.
        /// </summary>
        private double GetWorkLengthForGenderForInterval(GenderEnum gender, GeneriskIdOgVerdiListe<int, string> departments, GeneriskIdOgVerdiListe<int, string> firms, DateTimeInterval interval, DateTimeInterval intervalEverybody, AbsenceStatisticsDataMap dataMap, ITransactionHelper transaction)
        {
            double result = 0;

            if (dataMap == null)
            {
                Calmeria.Cargo.Beregning.BeregningsskjemaListe preHolidayList = _sqlDb.HentArbLenKjonnGruppeAlder(gender, _reportSelectionCargo.BrukerId, interval, departments, firms, _reportSelectionCargo.PositionCategoryListFiltered, intervalEverybody, 0, 100, transaction);

                if (preHolidayList != null)
                {
                    // Here each length goes through ConvertTimePartFromDateToNumberOfHoursIn100s,
                    // not the string conversion used in GetPossibleWorkhoursGenderAndGroup.
                    result = preHolidayList.Values.Sum(x => x.SkjemaArbLengde.ConvertTimePartFromDateToNumberOfHoursIn100s());
                }
            }
            else
            {
                result = CalculateWorkDayForDepartmentAndGender(gender, dataMap.WorkDayInfoMap, departments, firms, interval);
            }

            return result;
        }

        /// <summary>
        /// Filters the preloaded work-day rows by gender, by firm or department id, and by a date
        /// inside the interval with both ends included, then sums their WorkLength. No matching
        /// rows give 0.
        /// </summary>
        private double CalculateWorkDayForDepartmentAndGender(GenderEnum gender, List<AbsenceStatisticsWorkDay> workDayInfo, GeneriskIdOgVerdiListe<int, string> departments, GeneriskIdOgVerdiListe<int, string> firms, DateTimeInterval interval)
        {
            // A non-empty firm list takes precedence and departments is then ignored. When firms
            // is null or empty, departments must be non-null, because its Keys are read.
            if (firms != null && firms.Any())
            {
                // Only the keys of the id-to-name list are compared; the names play no part in the
                // filter.
                var firmIds = firms.Keys.ToList();

                return workDayInfo
                    .Where(x => x.Gender == gender && 
                                firmIds.Contains(x.FirmId) &&
                                DateTimeHelper.DateExistsInsideIntervalInclusive(interval, x.Date))
                    .ToList()
                    .Sum(x => x.WorkLength);
            }
            else
            {
                var departmentIds = departments.Keys.ToList();

                return workDayInfo
                    .Where(x => x.Gender == gender &&
                                departmentIds.Contains(x.DepartmentId) &&
                                DateTimeHelper.DateExistsInsideIntervalInclusive(interval, x.Date))
                    .ToList()
                    .Sum(x => x.WorkLength);
            }
        }

        /// <summary>
        /// Intervals used for categorizing age groups
        /// </summary>
        /// <param name="ageFrom">Age from</param>
        /// <param name="ageTo">Age to</param>
        /// <param name="interval">Interval to split</param>
        /// <returns>Return Interval</returns>
        private DateTimeInterval GetDateIntervalForAgeGroup(int ageFrom, int ageTo, DateTimeInterval interval)
        {
            // The result runs from End minus (ageTo + 1) years to the day before End minus ageFrom
            // years. With End on the first day of year Y, ageFrom 20 and ageTo 29, this gives the
            // first day of Y - 30 through the last day of Y - 21. A day in that span lies between
            // 20 and 29 full years before the last day of Y - 1.
            var endDate = interval.End.AddYears((ageTo + 1) * -1);
            var toDate = interval.End.AddDays(-1);
            var fromDate = toDate.AddYears(ageFrom * -1);
            return new DateTimeInterval(endDate, fromDate);
        }

        /// <summary>
        /// Antall dager totalt i alt fravaer
        /// </summary>
        /// <param name="absenceList">Fravaerstabeller</param>
        /// <returns>Antall dager</returns>
        private int GetNumberOfDaysForTheWholeAbsence(IEnumerable<BeregnetFravaerCargo> absenceList)
        {
            // Lager en liste som dekker perioden til sammen slik at vi ikke teller med dager flere ganger.
            return SupportLibrary.Helpers.DateTimeHelper.ListCombinedIntervals(absenceList.Select(x => new DateTimeInterval(x.FravaerFraDato, x.FravaerTilDato))).Sum(x => x.DurationDaysIncludingStartAndEnd);
        }

        /// <summary>
        /// Counts whole calendar-month steps from Start to End; GetAverageNumberOfEmployees uses it
        /// as the number of months sampled after the first. A Start and End in the same month give
        /// 0, and a Start after End gives a negative count.
        /// </summary>
        private int NumberOfMonths(DateTimeInterval interval)
        {
            // The year difference is multiplied by 12 and the month
            // difference is added. A partial last month is dropped by the day check below. For
            // example, from the 15th of one month to the 10th of the month two later gives 2 - 1 =
            // 1.
            int numberOfFullMonths = ((interval.End.Year - interval.Start.Year) * 12);
            numberOfFullMonths += interval.End.Month - interval.Start.Month;

            // trekker fra 1 fordi startdag er høyere enn sluttdag
            if (interval.Start.Day > interval.End.Day)
            {
                // Month ends are affected too: the last day of a 31-day month to the last day of a
                // following 28-day month gives 1 - 1 = 0.
                numberOfFullMonths--;
            }

            return numberOfFullMonths;
        }

        /// <summary>
        /// Returns the average headcount for one gender and report group over the interval as a
        /// rounded integer. One count is taken for the first month and one for each later calendar
        /// month that NumberOfMonths allows, and the counts are averaged. The grouping branches
        /// mirror those in GetPossibleWorkhoursGenderAndGroup, with departments or stillkat passed
        /// depending on the grouping.
        /// </summary>
        private int GetAverageNumberOfEmployees(FravaersStatistikkCargo reportCargo, int group, GenderEnum gender, GeneriskIdOgVerdiListe<int, string> departments, GeneriskIdOgVerdiListe<int, string> stillkat, DateTimeInterval interval, ITransactionHelper transaction)
        {
            int startMonth = interval.Start.Month;
            int startYear = interval.Start.Year;
            int itemsAtTheEndOfMonth = 0;
            int totalNumberOfMonths;
            double avgOfEmployees;
            // Unlike the age-neutral interval in GetPossibleWorkhoursGenderAndGroup, this one
            // spans the hundred years up to today, so it depends on the current date.
            var everybody = new DateTimeInterval(DateTime.Today.AddYears(-100), DateTime.Today);

            int lastDayOfMonth = DatoHelper.GetLastDayOfMonth(startYear, startMonth);
            // The first query ends on the last day of the start month but gets interval.Start
            // itself as its start date, while later queries start on the first of their month.
            DateTime currentDate = new DateTime(startYear, startMonth, lastDayOfMonth);
            var startDate = interval.Start;

            // hent antall ansatte siste dagen i månden for første måned i intervallet
            switch (reportCargo.VisGruppe)
            {
                case FravaerStatistsikkGrupperingEnum.Avdelingsvis:
                    // Only department grouping filters on the departments argument; the other
                    // groupings use the report's own AvdelingListe.
                    itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, departments, reportCargo.PositionCategoryListFiltered, everybody, 0, 100, transaction);
                    break;
                case FravaerStatistsikkGrupperingEnum.StillingsKategori:
                    itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, stillkat, everybody, 0, 100, transaction);
                    break;
                case FravaerStatistsikkGrupperingEnum.HeltidDeltid:
                    if (group == 0)
                    {
                        itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, everybody, 0, 99, transaction);
                    }

                    if (group == FullTime)
                    {
                        itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, everybody, 100, 100, transaction);
                    }

                    break;
                case FravaerStatistsikkGrupperingEnum.Alder:
                    if (group == AgeGroup1)
                    {
                        itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, _ageInterval1, 0, 100, transaction);
                    }

                    if (group == AgeGroup2)
                    {
                        itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, _ageInterval2, 0, 100, transaction);
                    }

                    if (group == AgeGroup3)
                    {
                        itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, _ageInterval3, 0, 100, transaction);
                    }

                    if (group == AgeGroup4)
                    {
                        itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, _ageInterval4, 0, 100, transaction);
                    }

                    break;
            }

            // An interval within one calendar month needs only the first count, so the average is
            // that count divided by 1.
            if (interval.Start.Year == interval.End.Year && interval.Start.Month == interval.End.Month)
            {
                avgOfEmployees = itemsAtTheEndOfMonth;
                totalNumberOfMonths = 1;
            }
            else
            {
                totalNumberOfMonths = NumberOfMonths(interval);
                // Moves to the first day of the next month, so each loop pass lands on the last
                // day of the month after the previous one.
                currentDate = currentDate.AddDays(1);

                // Legg til antall ansatte i løpet av måneden i bruttosummen
                avgOfEmployees = itemsAtTheEndOfMonth;
                // NumberOfMonths decides how many later months are sampled. From the 15th of a
                // month to the 20th two months later gives 2, so both later months are counted; to
                // the 10th it gives 1, so the final month is left out. A result of 0 skips the
                // loop.
                for (int i = 1; i <= totalNumberOfMonths; i++)
                {
                    lastDayOfMonth = DatoHelper.GetLastDayOfMonth(currentDate.Year, currentDate.Month);
                    currentDate = new DateTime(currentDate.Year, currentDate.Month, lastDayOfMonth);
                    // Later months are queried from their first day to their last day.
                    startDate = new DateTime(currentDate.Year, currentDate.Month, 1);

                    switch (reportCargo.VisGruppe)
                    {
                        case FravaerStatistsikkGrupperingEnum.Avdelingsvis:
                            itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, departments, reportCargo.PositionCategoryListFiltered, everybody, 0, 100, transaction);
                            break;
                        case FravaerStatistsikkGrupperingEnum.StillingsKategori:
                            itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, stillkat, everybody, 0, 100, transaction);
                            break;
                        case FravaerStatistsikkGrupperingEnum.HeltidDeltid:
                            if (group == 0)
                            {
                                itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, everybody, 0, 99, transaction);
                            }

                            if (group == FullTime)
                            {
                                itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, everybody, 100, 100, transaction);
                            }

                            break;
                        case FravaerStatistsikkGrupperingEnum.Alder:
                            if (group == AgeGroup1)
                            {
                                itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, _ageInterval1, 0, 100, transaction);
                            }

                            if (group == AgeGroup2)
                            {
                                itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, _ageInterval2, 0, 100, transaction);
                            }

                            if (group == AgeGroup3)
                            {
                                itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, _ageInterval3, 0, 100, transaction);
                            }

                            if (group == AgeGroup4)
                            {
                                itemsAtTheEndOfMonth = _sqlDb.HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(gender, currentDate, startDate, reportCargo.BrukerId, reportCargo.AvdelingListe, reportCargo.PositionCategoryListFiltered, _ageInterval4, 0, 100, transaction);
                            }

                            break;
                    }
                   
                    // The variable holds a running total of counts until the division below turns
                    // it into an average.
                    avgOfEmployees += itemsAtTheEndOfMonth;

                    currentDate = currentDate.AddDays(1);
                }

                // Adds the first month, sampled before the loop, to the divisor: in the
                // 15th-to-20th example the sum of three counts is divided by 3.
                totalNumberOfMonths++;
            }

            avgOfEmployees /= totalNumberOfMonths;

            // Math.Round rounds halves to even by default, so an average of 12.5 becomes 12 and
            // 13.5 becomes 14 before the cast to int.
            avgOfEmployees = Math.Round(avgOfEmployees);

            return (int)avgOfEmployees;
        }

        /// <summary>
        /// Maps a gender to its report label from the WinTid resources; any value other than Male,
        /// Female or Other gets GenderNotSpecified.
        /// </summary>
        private string GetGenderString(GenderEnum gender)
        {
            switch (gender)
            {
                case GenderEnum.Male:
                    return WinTid.SSBReportMen;
                case GenderEnum.Female:
                    return WinTid.SSBReportWomen;
                case GenderEnum.Other:
                    return WinTid.GenderOther;
                default:
                    return WinTid.GenderNotSpecified;
            }
        }

#region public properties

        /// <summary>
        /// The private setters mean only code in this class assigns these lists.
        /// </summary>
        public List<int> AllSickCodes { get; private set; }

        public List<AbsenceStatisticsResultsCargo> ResultCargoList { get; private set; }

        /// <summary>
        /// Public entry point that passes all arguments unchanged to
        /// GenerateDepartmentReportDataForIntervalsSplitByMonthCore and returns its result.
        /// </summary>
        [Log]
        public List<AbsenceStatisticsDepartmentResult> GenerateDepartmentReportDataForIntervalsSplitByMonth(string userId, List<int> selectedDepartments, int absenceSetupId, DateTime start, DateTime end, ITransactionHelper transaction)
        {
            return GenerateDepartmentReportDataForIntervalsSplitByMonthCore(userId, selectedDepartments, absenceSetupId, start, end, transaction);
        }
#endregion
    }
}
