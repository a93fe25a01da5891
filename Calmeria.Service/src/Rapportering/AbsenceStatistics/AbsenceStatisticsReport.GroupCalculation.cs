/*
 * Builds the per-group rows of the absence statistics report, in either a detailed form (one set
 * of rows per employee) or a gender-split form. Each group starts with a header row appended to
 * ResultCargoList, then gets result rows and finally a group summary, so calls for one group must
 * not interleave with another. The full path queries the database per gender and walks every
 * employee's sick and non-sick absence. The simplified path reads from a preloaded
 * AbsenceStatisticsDataMap when one is given and falls back to the database otherwise. Small
 * helpers convert hours to days with the setup's day-length in hours and treat a double.MinValue
 * result from the database as zero.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Rapportering.AbsenceStatistics;
using Calmeria.Resources;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Konfigurasjon;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calmeria.Service.Rapportering.AbsenceStatistics
{
    public partial class AbsenceStatisticsReport : RapportBase
    {
        /// <summary>
        /// Adds one group (key, value) to the report. The detailed branch is chosen by this
        /// report's VisDetaljer, not by reportCargo. The branch fetches all genders in one query,
        /// while the other branch runs four gender-specific queries. Nothing at all is added for a
        /// group with no matching employees, not even its header row.
        /// </summary>
        private void CreateAbsenceStatisticsReport(FravaersStatistikkCargo reportCargo,
            int key, string value,
            int group, GeneriskIdOgVerdiListe<int, string> departments,
            GeneriskIdOgVerdiListe<int, string> positionCategories, int stillingMin, int stillingMax,
            DateTimeInterval fodselsAarFraTil, DateTimeInterval interval, ITransactionHelper transaction)
        {

            var empService = new EmployeeService();
            if (VisDetaljer)
            {
                // Both branches pass null for the firm filter, so only departments, position
                // categories, birth-year range and position percentage narrow the selection.
                var employeeWithPositionsList = this._sqlDb.ListAllEmployeesGenderGroupAge(_allGenders, reportCargo.BrukerId, interval,
                    departments?.Keys, null, positionCategories?.Keys, fodselsAarFraTil, stillingMin, stillingMax, transaction);

                if (employeeWithPositionsList?.Count > 0)
                {
                    // Rows are ordered by last name, case-insensitive ordinal, before detailed
                    // rows are produced. Only this branch sorts, and only this branch skips
                    // EliminateDuplicateEmployees.
                    employeeWithPositionsList.Sort(delegate (AbsenceStatisticsEmployeeWithPositionsCargo first, AbsenceStatisticsEmployeeWithPositionsCargo second)
                    {
                        return string.Compare(first.LastName, second.LastName, StringComparison.OrdinalIgnoreCase);
                    });

                    var resultCargo = new AbsenceStatisticsResultsCargo()
                    {
                        IsNewGroup = true,
                        GruppeNo = key,
                        GruppeName = value
                    };

                    // The header row goes in before the detail rows so the group's rows follow it
                    // in ResultCargoList, and the summary comes last.
                    this.ResultCargoList.Add(resultCargo);
                    AddReportResultsDetailed(employeeWithPositionsList, key, value, interval, transaction);
                    CreateGroupSummary(null);
                }
            }
            else
            {
                // One query per gender value: Male, Female, Other and NotSpecified, each run
                // through EliminateDuplicateEmployees. The header is added if any of the four is
                // non-empty.
                var employeeWithPositionsListMale = this._sqlDb.ListAllEmployeesGenderGroupAge(
                    new List<GenderEnum> { GenderEnum.Male }, reportCargo.BrukerId, interval,
                    departments?.Keys, null, positionCategories?.Keys, fodselsAarFraTil, stillingMin, stillingMax, transaction);
                employeeWithPositionsListMale = this.EliminateDuplicateEmployees(employeeWithPositionsListMale);
                var employeeWithPositionsListFemale = this._sqlDb.ListAllEmployeesGenderGroupAge(
                    new List<GenderEnum> { GenderEnum.Female }, reportCargo.BrukerId, interval,
                    departments?.Keys, null, positionCategories?.Keys, fodselsAarFraTil, stillingMin, stillingMax, transaction);
                employeeWithPositionsListFemale = this.EliminateDuplicateEmployees(employeeWithPositionsListFemale);
                var employeeWithPositionsListIndeterminate = this._sqlDb.ListAllEmployeesGenderGroupAge(
                    new List<GenderEnum> { GenderEnum.Other }, reportCargo.BrukerId, interval,
                    departments?.Keys, null, positionCategories?.Keys, fodselsAarFraTil, stillingMin, stillingMax, transaction);
                employeeWithPositionsListIndeterminate = this.EliminateDuplicateEmployees(employeeWithPositionsListIndeterminate);
                var employeeWithPositionsListUnspecified = this._sqlDb.ListAllEmployeesGenderGroupAge(
                    new List<GenderEnum> { GenderEnum.NotSpecified }, reportCargo.BrukerId, interval,
                    departments?.Keys, null, positionCategories?.Keys, fodselsAarFraTil, stillingMin, stillingMax, transaction);
                employeeWithPositionsListUnspecified = this.EliminateDuplicateEmployees(employeeWithPositionsListUnspecified);


                if (employeeWithPositionsListMale?.Count > 0
                    || employeeWithPositionsListFemale?.Count > 0 || employeeWithPositionsListIndeterminate?.Count > 0
                    || employeeWithPositionsListUnspecified?.Count > 0)
                {
                    var resultCargo = new AbsenceStatisticsResultsCargo()
                    {
                        IsNewGroup = true,
                        GruppeNo = key,
                        GruppeName = value
                    };

                    this.ResultCargoList.Add(resultCargo);
                    // Each gender gets its own block of rows only when its list has entries. The
                    // blocks are always in the order Male, Female, Other, NotSpecified.
                    if (employeeWithPositionsListMale?.Count > 0)
                    {
                        CalculateAndPlaceAbsenceBasedOnGender(employeeWithPositionsListMale, reportCargo, group, GenderEnum.Male, value,
                            departments, null, positionCategories, interval, transaction);
                    }

                    if (employeeWithPositionsListFemale?.Count > 0)
                    {
                        CalculateAndPlaceAbsenceBasedOnGender(employeeWithPositionsListFemale, reportCargo, group, GenderEnum.Female, value,
                            departments, null, positionCategories, interval, transaction);
                    }

                    if (employeeWithPositionsListIndeterminate?.Count > 0)
                    {
                        CalculateAndPlaceAbsenceBasedOnGender(employeeWithPositionsListIndeterminate, reportCargo, group, GenderEnum.Other, value,
                            departments, null, positionCategories, interval, transaction);
                    }

                    if (employeeWithPositionsListUnspecified?.Count > 0)
                    {
                        CalculateAndPlaceAbsenceBasedOnGender(employeeWithPositionsListUnspecified, reportCargo, group, GenderEnum.NotSpecified, value,
                            departments, null, positionCategories, interval, transaction);
                    }

                    // Here, as in the detailed branch, the summary gets null, whereas the
                    // simplified report passes the group name.
                    CreateGroupSummary(null);
                }
            }
        }

        /// <summary>
        /// Produces the rows for one gender in one group. The average headcount and possible work
        /// hours come from separate queries, not from employeeList. The list itself is only used to
        /// calculate absence per employee. No data map is used, so the possible-hours lookup always
        /// goes to the database. In the calls shown, firms is null.
        /// </summary>
        private void CalculateAndPlaceAbsenceBasedOnGender(List<AbsenceStatisticsEmployeeWithPositionsCargo> employeeList,
            FravaersStatistikkCargo reportCargo, int group, GenderEnum gender, string value,
            GeneriskIdOgVerdiListe<int, string> departments,
            GeneriskIdOgVerdiListe<int, string> firms,
            GeneriskIdOgVerdiListe<int, string> positionCategories, DateTimeInterval reportInterval, ITransactionHelper transaction)
        {

            var averageNumberOfEmployeesForGroup = this.GetAverageNumberOfEmployees(reportCargo, group, gender,
                departments, positionCategories, reportInterval, transaction);

            var possibleWorkhoursGroup = this.GetPossibleWorkhoursGenderAndGroup(group, gender, departments, firms, positionCategories, reportInterval, null, transaction);
            // CalculateAndPlaceAbsence returns nothing, so whatever it records is left on the
            // instance before AddReportResults runs with a fresh result cargo.
            this.CalculateAndPlaceAbsence(employeeList, reportInterval, transaction);
            var resultCargo = new AbsenceStatisticsResultsCargo();
            this.AddReportResults(resultCargo, gender, value, averageNumberOfEmployeesForGroup, possibleWorkhoursGroup);
        }

        /// <summary>
        /// Loads each listed employee within the same transaction. It then runs the sick-absence
        /// calculation if any sick codes are selected and the non-sick calculation if any non-sick
        /// codes are selected. Both can run for the same employee, and each uses that entry's
        /// PositionIdList over the report interval.
        /// </summary>
        private void CalculateAndPlaceAbsence(List<AbsenceStatisticsEmployeeWithPositionsCargo> positionsList,
            DateTimeInterval reportInterval, ITransactionHelper transaction)
        {
            var calendarService = new EmployeeService();
            foreach (var aswpItem in positionsList)
            {
                // The employee is fetched once per list entry, even when neither code set has
                // entries and nothing further is done with it.
                var employeeCargo = calendarService.GetEmployee(aswpItem.EmployeeId, transaction, false);
                if (this._selectedSickCodes.Any())
                {
                    this.CalculateAndPlaceSickAbsence(employeeCargo, aswpItem.PositionIdList, reportInterval, transaction);
                }

                if (this._selectedNonSickCodes.Any())
                {
                    this.CalculateAndPlaceNonSickAbsence(employeeCargo, aswpItem.PositionIdList, reportInterval, transaction);
                }
            }
        }

        /// <summary>
        /// Simplified version of the group builder. The employee list comes from the data map when
        /// one is supplied, and from the database otherwise. The detailed choice here is
        /// reportCargo.VisDetaljer. In the gender-split branch the list only decides which genders
        /// get rows. The figures themselves are recalculated per gender by
        /// PlaceResultsBasedOnGenderSimplified.
        /// </summary>
        private void CreateSimpliedfiedReport(FravaersStatistikkCargo reportCargo, int key, string value, int group,
            GeneriskIdOgVerdiListe<int, string> departments, GeneriskIdOgVerdiListe<int, string> firms,
            GeneriskIdOgVerdiListe<int, string> positionCategories, int positionMin, int positionMax, DateTimeInterval birthDateFromTo,
            DateTimeInterval interval, AbsenceStatisticsDataMap dataMap, ITransactionHelper t)
        {

            var emplWithPostList = GetEmployeeListFromMapOrFetchNew(reportCargo, departments, firms, positionCategories,
                positionMin, positionMax, birthDateFromTo,
                interval, dataMap, t);

            // An empty or null list ends the group here, so no header or summary row is written.
            if (emplWithPostList == null || emplWithPostList.Count == 0)
                return;

            if (reportCargo.VisDetaljer)
            {

                var resultCargo = new AbsenceStatisticsResultsCargo()
                {
                    IsNewGroup = true,
                    GruppeNo = key,
                    GruppeName = value
                };

                this.ResultCargoList.Add(resultCargo);
                this.AddReportResultsDetailedSimplified(emplWithPostList, key, value, interval, t);
                CreateGroupSummary(null);
            }
            else
            {
                // Gender presence is read from each row's Gender field. For example, a list
                // holding only Female and NotSpecified employees yields two gender blocks under
                // one header.
                bool hasMales = emplWithPostList.Exists(x => x.Gender == GenderEnum.Male);
                bool hasFemales = emplWithPostList.Exists(x => x.Gender == GenderEnum.Female);
                bool hasIndeterminates = emplWithPostList.Exists(x => x.Gender == GenderEnum.Other);
                bool hasUnspecifieds = emplWithPostList.Exists(x => x.Gender == GenderEnum.NotSpecified);

                var resultCargo = new AbsenceStatisticsResultsCargo()
                {
                    IsNewGroup = true,
                    GruppeNo = key,
                    GruppeName = value
                };

                this.ResultCargoList.Add(resultCargo);
                if (hasMales)
                {
                    PlaceResultsBasedOnGenderSimplified(group, value, GenderEnum.Male, departments, firms, positionCategories, birthDateFromTo,
                        positionMin, positionMax, interval, dataMap, t);
                }

                if (hasFemales)
                {
                    PlaceResultsBasedOnGenderSimplified(group, value, GenderEnum.Female, departments, firms, positionCategories, birthDateFromTo,
                        positionMin, positionMax, interval, dataMap, t);
                }

                if (hasIndeterminates)
                {
                    PlaceResultsBasedOnGenderSimplified(group, value, GenderEnum.Other, departments, firms, positionCategories, birthDateFromTo,
                        positionMin, positionMax, interval, dataMap, t);
                }

                if (hasUnspecifieds)
                {
                    PlaceResultsBasedOnGenderSimplified(group, value, GenderEnum.NotSpecified, departments, firms, positionCategories, birthDateFromTo,
                        positionMin, positionMax, interval, dataMap, t);
                }

                // Unlike the other summary calls in this file, this one receives the group name.
                CreateGroupSummary(value);
            }
        }

  
        /// <summary>
        /// If we can, we fetch list from data file,
        /// if not we create a brand new list from the db
        /// </summary>
        /// <param name="reportCargo"></param>
        /// <param name="departments"></param>
        /// <param name="firms"></param>
        /// <param name="positionCategories"></param>
        /// <param name="positionMin"></param>
        /// <param name="positionMax"></param>
        /// <param name="birthDateFromTo"></param>
        /// <param name="interval"></param>
        /// <param name="dataMap"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private List<AbsenceStatisticsEmployeeWithPositionsCargo> GetEmployeeListFromMapOrFetchNew(FravaersStatistikkCargo reportCargo,
            GeneriskIdOgVerdiListe<int, string> departments, GeneriskIdOgVerdiListe<int, string> firms,
            GeneriskIdOgVerdiListe<int, string> positionCategories, int positionMin, int positionMax,
            DateTimeInterval birthDateFromTo, DateTimeInterval interval, AbsenceStatisticsDataMap dataMap,
            ITransactionHelper transaction)
        {
            // Without a map, the database applies every filter, including firms and birth dates.
            if (dataMap == null)
            {
                return this._sqlDb.ListAllEmployeesGenderGroupAge(_allGenders, reportCargo.BrukerId, interval,
                    departments?.Keys, firms?.Keys, positionCategories?.Keys, birthDateFromTo, positionMin, positionMax, transaction);
            }

            // On the map path only the inclusive position-percentage range is applied. For
            // example, with positionMin 50 and positionMax 100, entries at 50 and 100 are kept and
            // one at 49 is dropped. Departments, firms, categories and birth dates are not
            // consulted here.
            return dataMap.EmployeeDataMap.Where(x => x.WorkingPercentage >= positionMin && x.WorkingPercentage <= positionMax).ToList();
        }

        /// <summary>
        /// Writes the result row for one gender in the simplified report. It gets possible hours
        /// and absence hours, either from the map or from the database. The absence hours become
        /// days on the instance field _absenceDaysAccumulated1, which is set right before
        /// AddReportResultsForSimplifiedReport is called with the gender as an int.
        /// </summary>
        private void PlaceResultsBasedOnGenderSimplified(int group, string value, GenderEnum gender, GeneriskIdOgVerdiListe<int, string> departments,
            GeneriskIdOgVerdiListe<int, string> firms,
            GeneriskIdOgVerdiListe<int, string> positionCategories, DateTimeInterval birthDateFromTo,
            int positionPercentageMin, int positionPercentageMax, DateTimeInterval interval, AbsenceStatisticsDataMap dataMap,
            ITransactionHelper transaction)
        {

            // Holds the possible hours for the gender passed in, whichever it is.
            double possibleWorkhoursGroupForGenderMale = this.GetPossibleWorkhoursGenderAndGroup(group, gender, departments, firms, positionCategories, interval, dataMap, transaction);

            // Passing true selects the categories counted in work hours (KategoriOppsettListe, or
            // the map's DayResultsForWorkIncludedCategories).
            var resultPerDayInInterval = GetDailyResultHoursForInterval(gender, departments, firms, positionCategories, birthDateFromTo,
                positionPercentageMin, positionPercentageMax, interval, dataMap, true, transaction);

            // A value within 0.00001 of double.MinValue is taken as no result and gives zero days,
            // instead of a huge negative figure.
            if (Math.Abs(resultPerDayInInterval - double.MinValue) < 0.00001)
            {
                this._absenceDaysAccumulated1 = 0;
            }
            else
            {
                // Hours become days by dividing by the configured hours per day. For example, 37.5
                // absence hours with DagsverkAntallTimer 7.5 gives 5 days.
                this._absenceDaysAccumulated1 = resultPerDayInInterval / this._setupCargo.DagsverkAntallTimer;
            }

            var resultCargo = new AbsenceStatisticsResultsCargo();
            this.AddReportResultsForSimplifiedReport(resultCargo, (int)gender, value, possibleWorkhoursGroupForGenderMale);
        }

        /// <summary>
        /// Returns the summed daily result hours for one gender over the interval.
        /// useWorkhoursIncluded picks between the categories counted in work hours and those left
        /// out of them. The database path also filters on birth dates and position percentage and
        /// can return double.MinValue, which callers must check. The map path filters only on
        /// gender, firms or departments, and date, and returns 0 when nothing matches.
        /// </summary>
        private double GetDailyResultHoursForInterval(GenderEnum gender, GeneriskIdOgVerdiListe<int, string> departments, GeneriskIdOgVerdiListe<int, string> firms,
            GeneriskIdOgVerdiListe<int, string> positionCategories, DateTimeInterval birthDateFromTo,
            int positionPercentageMin, int positionPercentageMax, DateTimeInterval interval, AbsenceStatisticsDataMap dataMap,
            bool useWorkhoursIncluded, ITransactionHelper transaction)
        {
            double absenceDaysAccumulated;
            if (dataMap == null)
            {
                FravaerOppsettKategorierListe absenceElements;
                if (useWorkhoursIncluded)
                {
                    absenceElements = _setupCargo.KategoriOppsettListe;
                }
                else
                {
                    absenceElements = _setupCargo.IkkeTimeverkListe;
                }
                //This fetches directly from db
                absenceDaysAccumulated = this._sqlDb.RetrieveDailyResultPeriodGenderGroupAge(gender, this._reportSelectionCargo.BrukerId,
                    interval, departments, firms, positionCategories,
                    absenceElements, birthDateFromTo, positionPercentageMin,
                    positionPercentageMax, transaction);
            }
            else
            {
                // The map holds the two category sets as separate precomputed lists, so the flag
                // only picks which list to sum.
                if (useWorkhoursIncluded)
                {
                    absenceDaysAccumulated = this.CalculateAbsenceDaysAccumulated(gender, dataMap.DayResultsForWorkIncludedCategories,
                        departments, firms, interval);
                }
                else
                {
                    absenceDaysAccumulated = this.CalculateAbsenceDaysAccumulated(gender, dataMap.DayResultsForWorkCategoriesToNotInclude, 
                        departments, firms, interval);
                }
            }

            return absenceDaysAccumulated;
        }

        /// <summary>
        /// Sums ResultPerDay for rows of the given gender whose Date lies in the interval,
        /// inclusive at both ends. A non-empty firm list takes precedence and departments are then
        /// ignored. Otherwise rows are matched by DepartmentId, so departments must not be null on
        /// that path. An empty match gives 0.
        /// </summary>
        private double CalculateAbsenceDaysAccumulated(GenderEnum gender, List<DayResultInfo> dayResultMap, 
            GeneriskIdOgVerdiListe<int, string> departments,
            GeneriskIdOgVerdiListe<int, string> firms, DateTimeInterval interval)
        {
            if ((firms?.Count ?? 0) > 0)
            {
                List<int> firmIds = firms.Keys.ToList();
                return dayResultMap.Where(x => x.Gender == gender && firmIds.Contains(x.FirmId)
                && DateTimeHelper.DateExistsInsideIntervalInclusive(interval, x.Date)).ToList().Sum(x => x.ResultPerDay);
            }

            List<int> departmentIds = departments.Keys.ToList();
            return dayResultMap.Where(x => x.Gender == gender && departmentIds.Contains(x.DepartmentId)
            && DateTimeHelper.DateExistsInsideIntervalInclusive(interval, x.Date)).ToList().Sum(x => x.ResultPerDay);
        }

        /// <summary>
        /// Builds an age-range header from the WinTid.Alder resource text. For example, fra 20 and
        /// til 29 produce the resource text followed by " 20 - 29".
        /// </summary>
        private string CreateAgeGroupHeaderString(int fra, int til)
        {
            var agesb = new StringBuilder(WinTid.Alder);
            agesb.Append(" ");
            agesb.Append(fra.ToString());
            agesb.Append(" - ");
            agesb.Append(til.ToString());
            return agesb.ToString();
        }

        /// <summary>
        /// Returns the employee's summed daily result for the given positions, dates and absence
        /// codes, or 0 when the database signals no result with double.MinValue.
        /// </summary>
        private double AdjustSumHours(List<long> positions, DateTimeInterval dates, List<int> absenceCodes, ITransactionHelper transaction)
        {
            double dailyResultForInterval;
            // Each code is offset by 1000 before the query. For example, codes 3 and 7 are sent as
            // 1003 and 1007.
            var selectedAbsenceCodes = absenceCodes.Select(x => x + 1000).ToList();

            dailyResultForInterval = this._sqlDb.HentDagligResultatPeriodeAnsatt(positions, dates, selectedAbsenceCodes, transaction);

            if (Math.Abs(dailyResultForInterval - double.MinValue) < 0.00001)
                dailyResultForInterval = 0;

            return dailyResultForInterval;
        }

        /// <summary>
        /// For each absence variant, it looks only at the row IndexForLastRow points to and removes
        /// it if its code equals _awaitingSickCode. At most one row per variant is removed, and the
        /// other rows stay unchanged.
        /// </summary>
        private void RemoveAwaitingSickThatIsNotIncluded(List<List<BeregnetFravaerCargo>> absence)
        {
            foreach (var absenceVariant in absence)
            {
                var index = IndexForLastRow(absenceVariant);
                if (absenceVariant[index].FravaerskodeNr == _awaitingSickCode)
                {
                    absenceVariant.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Checks the numberOfDays days after fromDate. fromDate itself is not checked. For
        /// example, a Monday fromDate with numberOfDays 2 checks Tuesday and Wednesday. The loop
        /// stops at the first day that is not a day off. A count of 0 or less returns true without
        /// any query.
        /// </summary>
        private bool AllDaysAreDayOff(List<long> positionsIdList, DateTime fromDate, int numberOfDays, ITransactionHelper transaction)
        {
            bool allDaysAreDayOff = true;
            for (var i = 1; i <= numberOfDays; i++)
            {
                DateTime day = fromDate.AddDays(i);
                if (!this._sqlDb.ErFridag(positionsIdList, day, transaction))
                {
                    allDaysAreDayOff = false;
                    break;
                }
            }
            return allDaysAreDayOff;
        }

        /// <summary>
        /// Returns the scheduled work for the positions over the interval, in days. It sums each
        /// schedule's SkjemaArbLengde as hours, subtracts the hours from categories excluded from
        /// work hours, then divides by the hours per day. For example, 75 scheduled hours minus 7.5
        /// excluded hours, with a 7.5-hour day, gives 9 days. A null schedule list returns 0 and
        /// skips both the subtraction and the division.
        /// </summary>
        private double GetWorkHours(List<long> positions, DateTimeInterval interval, ITransactionHelper transaction)
        {
            var allWorkHours = 0.0;
            double nonWorkhoursIncluded = 0;
            var beregningsList = this._sqlDb.HentArbLenAnsatt(positions, interval, transaction);
            // The excluded-hours query runs only when excluded categories are configured. Its
            // double.MinValue no-result marker becomes zero, so it is never subtracted.
            if (this._setupCargo.IkkeTimeverkListe.Count > 0)
            {
                nonWorkhoursIncluded = this._sqlDb.GetDailyResultsNotIncludedInWorkhours(positions, interval, this._setupCargo.IkkeTimeverkListe, transaction);
                if (Math.Abs(nonWorkhoursIncluded - double.MinValue) < 0.00001)
                    nonWorkhoursIncluded = 0;
            }

            if (beregningsList != null)
            {
                // Each schedule length is formatted as a short time string and then parsed with
                // ":" as the separator into a double before summing.
                allWorkHours += beregningsList.Select(de => de.Value)
                    .Select(bsCargo => bsCargo.SkjemaArbLengde)
                    .Select(tid => DataHelper.ConvertToShortTimeString(tid))
                    .Select(strTid => DataHelper.KonverterTidString2Double100Deler(strTid, ":")).Sum();

                allWorkHours -= nonWorkhoursIncluded;
                allWorkHours /= this._setupCargo.DagsverkAntallTimer;
            }

            return allWorkHours;
        }
    }
}
