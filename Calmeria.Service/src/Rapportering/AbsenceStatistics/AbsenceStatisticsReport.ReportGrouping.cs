/*
 * Builds the rows of an absence-statistics report for one chosen grouping (department, position
 * category, full/part time or age group) and turns them into a single XML document.
 * GetAbsenceStatisticsReport initializes the report and then takes one of two paths, chosen by
 * _reportAsSickleaveStatistics: the reworked path calls CreateAbsenceStatisticsReport once per
 * group, and the simplified path calls CreateSimpliedfiedReport once per group. AddReportResults
 * and AddReportResultsForSimplifiedReport read the _absenceDaysAccumulated* fields, so they must
 * run after those fields are filled for a group. They store one result row, add its values into
 * the running _sum*, per-gender and overall _total* fields, and finish by calling
 * ResetAccumulatedValues. The XML generator chosen at the end reads the rows and totals built up
 * during the loop, so it must run last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Rapportering.AbsenceStatistics;
using Calmeria.Resources;

namespace Calmeria.Service.Rapportering.AbsenceStatistics
{
    public partial class AbsenceStatisticsReport : RapportBase
    {
        /// <summary>
        /// Stores one simplified-report row, which carries only duration band 1 and the possible
        /// day-works. The percentage is band 1 times 100 divided by MuligeDagsverk; for example 5
        /// days of absence against 200 possible day-works gives 5 * 100 / 200 = 2.5.
        /// </summary>
        private void AddReportResultsForSimplifiedReport(AbsenceStatisticsResultsCargo asrCargo, int gender, string gruppe, double muligeDagsverk)
        {
            asrCargo.MuligeDagsverk = muligeDagsverk;
            asrCargo.Gruppering = gruppe;
            asrCargo.FravaerVarighet1 = _absenceDaysAccumulated1;
            // If MuligeDagsverk is zero or negative, the division is skipped and ProsentVarighet1
            // keeps whatever value the cargo already had. AddReportResults handles this case
            // differently and sets the percentage to 0.
            if (asrCargo.MuligeDagsverk > 0) { asrCargo.ProsentVarighet1 = asrCargo.FravaerVarighet1 * 100 / asrCargo.MuligeDagsverk; }

            this.ResultCargoList.Add(asrCargo);

            // The _sum* counters get every row, whatever its gender.
            _sumPotentialWorkhours += asrCargo.MuligeDagsverk;
            _sumAbsenceDays1 += asrCargo.FravaerVarighet1;
            // Here gender arrives as an int and is compared with cast GenderEnum values. For a
            // value outside the four cases, the row is still labelled NotSpecified but adds
            // nothing to any per-gender total, so the gender totals can add up to less than the
            // overall totals below.
            switch (gender)
            {
                case (int)GenderEnum.Male:
                    asrCargo.Kjonn = GenderEnum.Male;
                    _totalPotentialWorkhoursMen += asrCargo.MuligeDagsverk;
                    _totalAbsenceDays1Men += asrCargo.FravaerVarighet1;
                    break;
                case (int)GenderEnum.Female:
                    asrCargo.Kjonn = GenderEnum.Female;
                    _totalPotentialWorkhoursWomen += asrCargo.MuligeDagsverk;
                    _totalAbsenceDays1Women += asrCargo.FravaerVarighet1;
                    break;
                case (int)GenderEnum.Other:
                    asrCargo.Kjonn = GenderEnum.Other;
                    _totalPotentialWorkhoursOther += asrCargo.MuligeDagsverk;
                    _totalAbsenceDays1Other += asrCargo.FravaerVarighet1;
                    break;
                case (int)GenderEnum.NotSpecified:
                    asrCargo.Kjonn = GenderEnum.NotSpecified;
                    _totalPotentialWorkhoursNotSpecified += asrCargo.MuligeDagsverk;
                    _totalAbsenceDays1NotSpecified += asrCargo.FravaerVarighet1;
                    break;
                default:
                    asrCargo.Kjonn = GenderEnum.NotSpecified;//for some of the employees we may not have this information (like when we export from employee)
                    break;
            }

            // The overall totals include every row, including rows that fell to the default gender
            // case.
            _totalPotentialWorkhours += asrCargo.MuligeDagsverk;
            _totalAbsenceDays1 += asrCargo.FravaerVarighet1;

            // Runs only after the accumulated values have been copied into the cargo. It must stay
            // the last step, or the next group would start with this group's figures cleared too
            // early or carried over.
            this.ResetAccumulatedValues();
        }

        /// <summary>
        /// Stores one row of the full report: four duration bands, their sum, the part paid by the
        /// employer and the average number of employees, each band with its percentage of
        /// MuligeDagsverk. Example: bands 2, 3, 0 and 5 with MuligeDagsverk 400 give TilSammen 10
        /// and ProsentTilSammen 10 * 100 / 400 = 2.5.
        /// </summary>
        private void AddReportResults(AbsenceStatisticsResultsCargo asrCargo, GenderEnum gender, string gruppe, int averageNoOfEmployees, double possibleWorkHours)
        {
            asrCargo.GjsnittligAntallAnsatte = averageNoOfEmployees;
            asrCargo.MuligeDagsverk = possibleWorkHours;
            asrCargo.Gruppering = gruppe;
            asrCargo.FravaerVarighet1 = _absenceDaysAccumulated1;
            // Only an exact zero divisor gives 0. A negative MuligeDagsverk is still used as the
            // divisor.
            asrCargo.ProsentVarighet1 = (asrCargo.MuligeDagsverk == 0) ? 0 : (asrCargo.FravaerVarighet1 * 100 / asrCargo.MuligeDagsverk);
            asrCargo.FravaerVarighet2 = _absenceDaysAccumulated2;
            asrCargo.ProsentVarighet2 = (asrCargo.MuligeDagsverk == 0) ? 0 : (asrCargo.FravaerVarighet2 * 100 / asrCargo.MuligeDagsverk);
            asrCargo.FravaerVarighet3 = _absenceDaysAccumulated3;
            asrCargo.ProsentVarighet3 = (asrCargo.MuligeDagsverk == 0) ? 0 : (asrCargo.FravaerVarighet3 * 100 / asrCargo.MuligeDagsverk);
            asrCargo.FravaerVarighet4 = _absenceDaysAccumulated4;
            asrCargo.ProsentVarighet4 = (asrCargo.MuligeDagsverk == 0) ? 0 : (asrCargo.FravaerVarighet4 * 100 / asrCargo.MuligeDagsverk);
            // TilSammen is the sum of the four bands alone; BetaltAvBedrift is stored beside it
            // and is not part of it.
            asrCargo.TilSammen = asrCargo.FravaerVarighet1 + asrCargo.FravaerVarighet2 + asrCargo.FravaerVarighet3 + asrCargo.FravaerVarighet4;
            asrCargo.BetaltAvBedrift = _paidByEmployerAccumulated;
            asrCargo.ProsentTilSammen = (asrCargo.MuligeDagsverk == 0) ? 0 : (asrCargo.TilSammen * 100 / asrCargo.MuligeDagsverk);

            this.ResultCargoList.Add(asrCargo);

            // The average number of employees is summed across rows in the same way as the day
            // counts.
            _sumAverageNumberOfEmployees += averageNoOfEmployees;
            _sumPotentialWorkhours += asrCargo.MuligeDagsverk;
            _sumAbsenceDays1 += asrCargo.FravaerVarighet1;
            _sumAbsenceDays2 += asrCargo.FravaerVarighet2;
            _sumAbsenceDays3 += asrCargo.FravaerVarighet3;
            _sumAbsenceDays4 += asrCargo.FravaerVarighet4;
            _sumAbsenceDaysTotal += asrCargo.TilSammen;
            _sumPaidByEmployer += asrCargo.BetaltAvBedrift;

            // Each named gender gets its own set of eight totals. The default case only applies to
            // values outside the four named members; it labels the row NotSpecified but leaves
            // every per-gender total unchanged.
            switch (gender)
            {
                case GenderEnum.Male:
                    asrCargo.Kjonn = GenderEnum.Male;
                    _totalAverageNumberOfEmployeesMen += averageNoOfEmployees;
                    _totalPotentialWorkhoursMen += asrCargo.MuligeDagsverk;
                    _totalAbsenceDays1Men += asrCargo.FravaerVarighet1;
                    _totalAbsenceDays2Men += asrCargo.FravaerVarighet2;
                    _totalAbsenceDays3Men += asrCargo.FravaerVarighet3;
                    _totalAbsenceDays4Men += asrCargo.FravaerVarighet4;
                    _totalAbsenceDaysMen += asrCargo.TilSammen;
                    _totalPaidByEmployerMen += asrCargo.BetaltAvBedrift;
                    break;
                case GenderEnum.Female:
                    asrCargo.Kjonn = GenderEnum.Female;
                    _totalAverageNumberOfEmployeesWomen += averageNoOfEmployees;
                    _totalPotentialWorkhoursWomen += asrCargo.MuligeDagsverk;
                    _totalAbsenceDays1Women += asrCargo.FravaerVarighet1;
                    _totalAbsenceDays2Women += asrCargo.FravaerVarighet2;
                    _totalAbsenceDays3Women += asrCargo.FravaerVarighet3;
                    _totalAbsenceDays4Women += asrCargo.FravaerVarighet4;
                    _totalAbsenceDaysWomen += asrCargo.TilSammen;
                    _totalPaidByEmployerWomen += asrCargo.BetaltAvBedrift;
                    break;
                case GenderEnum.Other:
                    asrCargo.Kjonn = GenderEnum.Other;
                    _totalAverageNumberOfEmployeesOther += averageNoOfEmployees;
                    _totalPotentialWorkhoursOther += asrCargo.MuligeDagsverk;
                    _totalAbsenceDays1Other += asrCargo.FravaerVarighet1;
                    _totalAbsenceDays2Other += asrCargo.FravaerVarighet2;
                    _totalAbsenceDays3Other += asrCargo.FravaerVarighet3;
                    _totalAbsenceDays4Other += asrCargo.FravaerVarighet4;
                    _totalAbsenceDaysOther += asrCargo.TilSammen;
                    _totalPaidByEmployerOther += asrCargo.BetaltAvBedrift;
                    break;
                case GenderEnum.NotSpecified:
                    asrCargo.Kjonn = GenderEnum.NotSpecified;
                    _totalAverageNumberOfEmployeesNotSpecified += averageNoOfEmployees;
                    _totalPotentialWorkhoursNotSpecified += asrCargo.MuligeDagsverk;
                    _totalAbsenceDays1NotSpecified += asrCargo.FravaerVarighet1;
                    _totalAbsenceDays2NotSpecified += asrCargo.FravaerVarighet2;
                    _totalAbsenceDays3NotSpecified += asrCargo.FravaerVarighet3;
                    _totalAbsenceDays4NotSpecified += asrCargo.FravaerVarighet4;
                    _totalAbsenceDaysNotSpecified += asrCargo.TilSammen;
                    _totalPaidByEmployerNotSpecified += asrCargo.BetaltAvBedrift;
                    break;
                default:
                    asrCargo.Kjonn = GenderEnum.NotSpecified;//for some of the employees we may not have this information (like when we export from employee)
                    break;
            }
            

            // The overall totals get every row, whatever branch the gender switch took.
            _totalAverageNumberOfEmployees += averageNoOfEmployees;
            _totalPotentialWorkhours += asrCargo.MuligeDagsverk;
            _totalAbsenceDays1 += asrCargo.FravaerVarighet1;
            _totalAbsenceDays2 += asrCargo.FravaerVarighet2;
            _totalAbsenceDays3 += asrCargo.FravaerVarighet3;
            _totalAbsenceDays4 += asrCargo.FravaerVarighet4;
            _totalAbsenceDays += asrCargo.TilSammen;
            _totalPaidByEmployer += asrCargo.BetaltAvBedrift;

            // Must follow all the reads of the _absenceDaysAccumulated* and
            // _paidByEmployerAccumulated fields above.
            this.ResetAccumulatedValues();
        }

        /// <summary>
        /// Produces one simplified row per entry in AvdelingListe, in the list's own order, which
        /// is not sorted here. Each department is passed as a one-entry account list, with the firm
        /// list set to null and every filtered position category included.
        /// </summary>
        private void CreateAbsenceStatisticsAsSimplifiedPerDepartment(DateTimeInterval interval, AbsenceStatisticsDataMap dataMap,ITransactionHelper t)
        {
            // Both ends of this "previous" interval are DATETIME_MINVALUE_FOR_WINTID. The
            // age-group cases pass a computed age interval in this same argument slot instead.
            var dateIntervalPrevious = new DateTimeInterval(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), false);
            foreach (KeyValuePair<int, string> avdeling in _reportSelectionCargo.AvdelingListe)
            {
                var kontoListe = new GeneriskIdOgVerdiListe<int, string> { { avdeling.Key, avdeling.Value } };
                this.CreateSimpliedfiedReport(
                    _reportSelectionCargo,
                    avdeling.Key,
                    avdeling.Value,
                    0,
                    kontoListe,
                    null,
                    this._reportSelectionCargo.PositionCategoryListFiltered, //categoryListe
                    ParttimeMin,
                    FullTime,
                    dateIntervalPrevious,
                    interval,
                    dataMap,
                    t);
            }
        }

        /// <summary>
        /// Mirrors the per-department method, but each firm in FirmList becomes a one-entry firm
        /// list and the account list is set to null.
        /// </summary>
        private void CreateAbsenceStatisticsAsSimplifiedPerFirm(DateTimeInterval interval, AbsenceStatisticsDataMap dataMap,ITransactionHelper t)
        {
            var dateIntervalPrevious = new DateTimeInterval(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), false);
            foreach (KeyValuePair<int, string> firm in this._reportSelectionCargo.FirmList)
            {
                var firmListe = new GeneriskIdOgVerdiListe<int, string> { { firm.Key, firm.Value } };
                this.CreateSimpliedfiedReport(
                    _reportSelectionCargo,
                    firm.Key,
                    firm.Value,
                    0,
                    null,
                    firmListe,
                    this._reportSelectionCargo.PositionCategoryListFiltered, //categoryListe
                    ParttimeMin,
                    FullTime,
                    dateIntervalPrevious,
                    interval,
                    dataMap,
                    t);
            }
        }

        /// <summary>
        /// The base-class entry point passes a null dataMap. On the simplified path that null is
        /// handed to every CreateSimpliedfiedReport call; the reworked path does not use dataMap.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            return GetAbsenceStatisticsReport(transaction, null);
        }

        /// <summary>
        /// Returns the same pairs rebuilt into a new Dictionary in order of value, compared
        /// ordinally and ignoring case. For example, "beta", "Alpha", "gamma" come back as Alpha,
        /// beta, gamma. The callers then enumerate the result in that insertion order. List.Sort is
        /// not stable, so values that differ only by case can come out in either order. The keys
        /// come from a dictionary and are therefore unique, so ToDictionary cannot hit a duplicate
        /// key.
        /// </summary>
        private Dictionary<int, string> SortedList(Dictionary<int, string> dict)
        {
            var list = new List<KeyValuePair<int, string>>(dict);

            // Manual sorting using StringComparison.OrdinalIgnoreCase
            list.Sort(delegate (KeyValuePair<int, string> firstPair,
                                KeyValuePair<int, string> nextPair)
            {
                return string.Compare(firstPair.Value, nextPair.Value, StringComparison.OrdinalIgnoreCase);
            }
            );

            return list.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

       /// <summary>
       /// Calls InitializeReport before any group is computed, then adds result rows for the
       /// selected VisGruppe. It returns a list holding exactly one XML document.
       /// </summary>
       public List<XmlDocumentSerializable> GetAbsenceStatisticsReport(ITransactionHelper transaction, AbsenceStatisticsDataMap dataMap)
        {
            Log.TraceEntry(transaction, dataMap);
            this.InitializeReport(transaction);
            XmlDocumentSerializable result;
            var dateIntervalForPrevious = new DateTimeInterval(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), false);

            try
            {
                DateTimeInterval dateInterval = DateTimeInterval;
                // The reworked path sorts departments and categories by name and never passes a
                // firm list. The simplified path keeps the input order and also filters by
                // FirmList.
                if (_reportAsSickleaveStatistics) //it's the reworked statistics
                {
                    switch (_reportSelectionCargo.VisGruppe)
                    {
                        case FravaerStatistsikkGrupperingEnum.Avdelingsvis:
                            // The pairs are copied into a Dictionary so they can be sorted;
                            // Dictionary.Add throws ArgumentException if the same key appears
                            // twice.
                            var dict = new Dictionary<int, string>();
                            foreach (KeyValuePair<int, string> avdeling in _reportSelectionCargo.AvdelingListe)
                            {
                                dict.Add(avdeling.Key, avdeling.Value);
                            }
                            var sortedAvdelingList = SortedList(dict);

                            foreach (var avdeling in sortedAvdelingList)
                            {
                                var kontoListe = new GeneriskIdOgVerdiListe<int, string> { { avdeling.Key, avdeling.Value } };
                                // Each department is reported on its own, with every filtered
                                // position category and the employment range ParttimeMin to
                                // FullTime.
                                this.CreateAbsenceStatisticsReport(_reportSelectionCargo, avdeling.Key, avdeling.Value, 0, kontoListe, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, dateIntervalForPrevious, dateInterval, transaction);
                            }
                            break;
                        case FravaerStatistsikkGrupperingEnum.StillingsKategori:

                            var dictPos = new Dictionary<int, string>();
                            foreach (KeyValuePair<int, string> pos in _reportSelectionCargo.PositionCategoryListFiltered)
                            {
                                dictPos.Add(pos.Key, pos.Value);
                            }

                            var sortedPositionsList = SortedList(dictPos);


                            foreach (var stilling in sortedPositionsList)
                            {
                                var kategoriListe = new GeneriskIdOgVerdiListe<int, string> { { stilling.Key, stilling.Value } };
                                // Each category is reported on its own across all selected
                                // departments.
                                this.CreateAbsenceStatisticsReport(_reportSelectionCargo, stilling.Key, stilling.Value, 0, _reportSelectionCargo.AvdelingListe, kategoriListe, ParttimeMin, FullTime, dateIntervalForPrevious, dateInterval, transaction);
                            }
                            break;

                        case FravaerStatistsikkGrupperingEnum.HeltidDeltid:
                            // Adds two rows: full time uses the range FullTime to FullTime, and
                            // part time uses ParttimeMin to ParttimeMax. The fourth argument is
                            // FullTime for the first row and 0 for the second.
                            this.CreateAbsenceStatisticsReport(_reportSelectionCargo, 0, WinTid.FravaersStatistikkHeltid, FullTime, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.PositionCategoryListFiltered, FullTime, FullTime, dateIntervalForPrevious, dateInterval, transaction);
                            this.CreateAbsenceStatisticsReport(_reportSelectionCargo, 0, WinTid.FravaersStatistikkDeltid, 0, _reportSelectionCargo.AvdelingListe, this._reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, ParttimeMax, dateIntervalForPrevious, dateInterval, transaction);
                            break;
                        case FravaerStatistsikkGrupperingEnum.Alder:
                            string gruppeHeader;
                            // An age group is reported only when both its bounds are above 0, so a
                            // group with either bound at 0 adds no row. The interval computed from
                            // the bounds and the report period is kept in _ageInterval1 and passed
                            // where the other groupings pass the minimum-date interval.
                            if (_setupCargo.Aldersgruppe1Fra > 0 && _setupCargo.Aldersgruppe1Til > 0)
                            {
                                gruppeHeader = CreateAgeGroupHeaderString(_setupCargo.Aldersgruppe1Fra, _setupCargo.Aldersgruppe1Til);
                                _ageInterval1 = GetDateIntervalForAgeGroup(_setupCargo.Aldersgruppe1Fra, _setupCargo.Aldersgruppe1Til, dateInterval);
                                this.CreateAbsenceStatisticsReport(_reportSelectionCargo, 0, gruppeHeader, AgeGroup1, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, _ageInterval1, dateInterval, transaction);
                            }
                            if (_setupCargo.Aldersgruppe2Fra > 0 && _setupCargo.Aldersgruppe2Til > 0)
                            {
                                gruppeHeader = CreateAgeGroupHeaderString(_setupCargo.Aldersgruppe2Fra, _setupCargo.Aldersgruppe2Til);
                                _ageInterval2 = GetDateIntervalForAgeGroup(_setupCargo.Aldersgruppe2Fra, _setupCargo.Aldersgruppe2Til, dateInterval);
                                this.CreateAbsenceStatisticsReport(_reportSelectionCargo, 0, gruppeHeader, AgeGroup2, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, _ageInterval2, dateInterval, transaction);
                            }
                            if (_setupCargo.Aldersgruppe3Fra > 0 && _setupCargo.Aldersgruppe3Til > 0)
                            {
                                gruppeHeader = CreateAgeGroupHeaderString(_setupCargo.Aldersgruppe3Fra, _setupCargo.Aldersgruppe3Til);
                                _ageInterval3 = GetDateIntervalForAgeGroup(_setupCargo.Aldersgruppe3Fra, _setupCargo.Aldersgruppe3Til, dateInterval);
                                this.CreateAbsenceStatisticsReport(_reportSelectionCargo, 0, gruppeHeader, AgeGroup3, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, _ageInterval3, dateInterval, transaction);
                            }
                            if (_setupCargo.Aldersgruppe4Fra > 0 && _setupCargo.Aldersgruppe4Til > 0)
                            {
                                gruppeHeader = CreateAgeGroupHeaderString(_setupCargo.Aldersgruppe4Fra, _setupCargo.Aldersgruppe4Til);
                                _ageInterval4 = GetDateIntervalForAgeGroup(_setupCargo.Aldersgruppe4Fra, _setupCargo.Aldersgruppe4Til, dateInterval);
                                this.CreateAbsenceStatisticsReport(_reportSelectionCargo, 0, gruppeHeader, AgeGroup4, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, _ageInterval4, dateInterval, transaction);
                            }
                            // The switch has no default case. Any other VisGruppe value adds no
                            // rows, but the XML is still generated afterwards from the empty
                            // totals.
                            break;
                    }
                }
                else
                {
                    switch (_reportSelectionCargo.VisGruppe)
                    {
                        case FravaerStatistsikkGrupperingEnum.Avdelingsvis:
                            // The per-department case is handled by its own helper; the other
                            // cases below are written out inline.
                            this.CreateAbsenceStatisticsAsSimplifiedPerDepartment(dateInterval, dataMap, transaction);
                            break;
                        case FravaerStatistsikkGrupperingEnum.StillingsKategori:
                            // Unlike the reworked path, categories are used in their given order,
                            // and both the department and firm lists are passed as filters.
                            foreach (KeyValuePair<int, string> stilling in _reportSelectionCargo.PositionCategoryListFiltered)
                            {
                                var kategoriListe = new GeneriskIdOgVerdiListe<int, string> { { stilling.Key, stilling.Value } };
                                this.CreateSimpliedfiedReport(
                                    _reportSelectionCargo,
                                    stilling.Key,
                                    stilling.Value,
                                    0,
                                    _reportSelectionCargo.AvdelingListe,
                                    _reportSelectionCargo.FirmList,
                                    kategoriListe,
                                    ParttimeMin,
                                    FullTime,
                                    dateIntervalForPrevious,
                                    dateInterval,
                                    dataMap,
                                    transaction);
                            }
                            break;
                        case FravaerStatistsikkGrupperingEnum.HeltidDeltid:
                            // Same full-time and part-time split as the reworked path, with
                            // FirmList and dataMap added.
                            this.CreateSimpliedfiedReport(_reportSelectionCargo, 0, WinTid.FravaersStatistikkHeltid, FullTime, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, FullTime, FullTime, dateIntervalForPrevious, dateInterval, dataMap, transaction);
                            this.CreateSimpliedfiedReport(_reportSelectionCargo, 0, WinTid.FravaersStatistikkDeltid, 0, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, ParttimeMax, dateIntervalForPrevious, dateInterval, dataMap, transaction);
                            break;
                        case FravaerStatistsikkGrupperingEnum.Alder:
                            string gruppeHeader;
                            // Same age-group rules as the reworked path: both bounds must be above
                            // 0, and the group's interval goes into the "previous" interval slot.
                            if (_setupCargo.Aldersgruppe1Fra > 0 && _setupCargo.Aldersgruppe1Til > 0)
                            {
                                gruppeHeader = CreateAgeGroupHeaderString(_setupCargo.Aldersgruppe1Fra, _setupCargo.Aldersgruppe1Til);
                                _ageInterval1 = GetDateIntervalForAgeGroup(_setupCargo.Aldersgruppe1Fra, _setupCargo.Aldersgruppe1Til, dateInterval);
                                this.CreateSimpliedfiedReport(_reportSelectionCargo, 0, gruppeHeader, AgeGroup1, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, _ageInterval1, dateInterval, dataMap, transaction);
                            }
                            if (_setupCargo.Aldersgruppe2Fra > 0 && _setupCargo.Aldersgruppe2Til > 0)
                            {
                                gruppeHeader = CreateAgeGroupHeaderString(_setupCargo.Aldersgruppe2Fra, _setupCargo.Aldersgruppe2Til);
                                _ageInterval2 = GetDateIntervalForAgeGroup(_setupCargo.Aldersgruppe2Fra, _setupCargo.Aldersgruppe2Til, dateInterval);
                                this.CreateSimpliedfiedReport(_reportSelectionCargo, 0, gruppeHeader, AgeGroup2, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, _ageInterval2, dateInterval, dataMap, transaction);
                            }
                            if (_setupCargo.Aldersgruppe3Fra > 0 && _setupCargo.Aldersgruppe3Til > 0)
                            {
                                gruppeHeader = CreateAgeGroupHeaderString(_setupCargo.Aldersgruppe3Fra, _setupCargo.Aldersgruppe3Til);
                                _ageInterval3 = GetDateIntervalForAgeGroup(_setupCargo.Aldersgruppe3Fra, _setupCargo.Aldersgruppe3Til, dateInterval);
                                this.CreateSimpliedfiedReport(_reportSelectionCargo, 0, gruppeHeader, AgeGroup3, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, _ageInterval3, dateInterval, dataMap, transaction);
                            }
                            if (_setupCargo.Aldersgruppe4Fra > 0 && _setupCargo.Aldersgruppe4Til > 0)
                            {
                                gruppeHeader = CreateAgeGroupHeaderString(_setupCargo.Aldersgruppe4Fra, _setupCargo.Aldersgruppe4Til);
                                _ageInterval4 = GetDateIntervalForAgeGroup(_setupCargo.Aldersgruppe4Fra, _setupCargo.Aldersgruppe4Til, dateInterval);
                                this.CreateSimpliedfiedReport(_reportSelectionCargo, 0, gruppeHeader, AgeGroup4, _reportSelectionCargo.AvdelingListe, _reportSelectionCargo.FirmList, _reportSelectionCargo.PositionCategoryListFiltered, ParttimeMin, FullTime, _ageInterval4, dateInterval, dataMap, transaction);
                            }
                            break;
                    }
                }

                // Uses the same flag that chose the grouping path, so the rows and totals built
                // above are read by the matching generator.
                result = _reportAsSickleaveStatistics
                             ? this.GenerateAbsenceStatisticsReportXml(dateInterval)
                             : this.GenerateAbsenceStatisticsSimplifiedReportXml(dateInterval);
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown with a bare throw, which keeps the
                // original stack trace.
                Log.TraceCatch(e);
                throw;
            }

            Log.TraceExit(result);
            return new List<XmlDocumentSerializable> { result };
        }

        /// <summary>
        /// Merges entries that share an EmployeeId. Each entry gets the first position id of every
        /// matching entry whose list is not empty, and then only the first entry per EmployeeId is
        /// kept. Example: A{10}, A{20}, B{30} becomes A{10, 20}, B{30}. Any position id after the
        /// first in an entry's list is dropped. The nested search makes the cost grow with the
        /// square of the list length.
        /// </summary>
        private List<AbsenceStatisticsEmployeeWithPositionsCargo> EliminateDuplicateEmployees(List<AbsenceStatisticsEmployeeWithPositionsCargo> ansattListe)
        {
            foreach (var d in ansattListe)
            {
                // Earlier entries have already been rewritten by the time later ones are searched,
                // but their first element stays the same, so every entry with the same EmployeeId
                // ends up with the same list.
                var posList = ansattListe.FindAll(e => e.EmployeeId == d.EmployeeId).Where(p => p.PositionIdList.Count > 0).Select(p => p.PositionIdList[0]).ToList();
                d.PositionIdList = posList;
            }

            // DistinctBy keeps the first occurrence per EmployeeId, and all occurrences already
            // hold the merged list.
            return ansattListe.DistinctBy(e => e.EmployeeId).ToList();
        }
    }
}
