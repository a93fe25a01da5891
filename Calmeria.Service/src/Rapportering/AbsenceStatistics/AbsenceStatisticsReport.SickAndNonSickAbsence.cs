/*
 * Computes one employee's sick and non-sick absence for a report interval, turns it into
 * absence-duration entries through PlaceAbsence, and builds per-group summary rows.
 * AddReportResultsDetailed drives the flow: for each distinct employee it gathers the group's
 * position ids, runs the sick calculation and then the non-sick one when codes of that kind are
 * selected, and adds a results row. The sick path first stores rows in
 * _totaltSickAbsenceForEmployee, which SplitIntoSeparateAbsencesList reads, so that field must be
 * filled before the split. Employer-paid days build up in _paidByEmployerAccumulated.
 * CreateGroupSummary reads the _sum fields and zeroes them after each summary row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.DataAccess;
using Calmeria.Cargo.Felles;
using Calmeria.Service.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System.Resources;
using Calmeria.Resources;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Rapportering.AbsenceStatistics;

namespace Calmeria.Service.Rapportering.AbsenceStatistics
{
    public partial class AbsenceStatisticsReport : RapportBase
    {
        /// <summary>
        /// Handles non-sick codes one code at a time. Rows from every position the employee holds
        /// are merged into continuous periods, and each period is reported with its full length and
        /// the hours that fall inside the report interval.
        /// </summary>
        private void CalculateAndPlaceNonSickAbsence(EmployeeCargo employeeCargo, List<long> positionsInGroup,
            DateTimeInterval interval, ITransactionHelper transaction)
        {
            var fravaerService = new FravaerService();

            // Grouping by absence code keeps each code's periods separate; GroupBy yields no empty
            // groups, so index 0 below always exists.
            foreach (var firstAbsence in _sqlDb.ListBeregnetFravaerForAnsatt(employeeCargo.AllPositionIds, interval, _selectedNonSickCodes, transaction)
                .GroupBy(x => x.FravaerskodeNr)
                .Select(x => x.ToList()))
            {
                // The list holds every fetched row with this code, and rows added below extend it
                // before the intervals are merged.
                var currentAbsenceCode = firstAbsence[0].FravaerskodeNr;
                // Joining rows across positions only matters when the employee holds more than one
                // position.
                if (employeeCargo.AllPositions.Count > 1)
                {
                    // The row returned for the same code before the group's first start date may
                    // be the same absence continuing from another position.
                    var nonSickCodeBeforeCurrentLeave = fravaerService.GetPreviousSickLeaveBeforeCurrentSickLeaveStartDate(
                        employeeCargo.AllPositionIds, firstAbsence[0].FravaerFraDato, new List<int>
                        {
                            currentAbsenceCode
                        }, transaction);
                    if (nonSickCodeBeforeCurrentLeave != null && IsSameNonSickAbsenceOnDifferentPositions(employeeCargo,
                            nonSickCodeBeforeCurrentLeave, firstAbsence[0], transaction))
                    {
                        // The earlier row is cut to end the day before the group starts, so the
                        // two do not overlap. If the group's first row starts on day 10, the
                        // earlier row ends on day 9.
                        nonSickCodeBeforeCurrentLeave.FravaerTilDato = firstAbsence[0].FravaerFraDato.AddDays(-1);
                        firstAbsence.Add(nonSickCodeBeforeCurrentLeave);
                    }

                    // From the day after the chosen last row up to today, the same code is fetched
                    // again to find a continuation on another position.
                    var lastRow = IndexForLastRow(firstAbsence);
                    var firstNonSickCodeOnNewPositionAfterCurrentLeave = _sqlDb.ListBeregnetFravaerForAnsatt(employeeCargo.AllPositionIds,
                        new DateTimeInterval(firstAbsence[lastRow].FravaerTilDato.AddDays(1), DateTime.Today),
                        new List<int>
                        {
                            currentAbsenceCode
                        }, transaction);
                    // Only the first later row is checked, and it is added only if
                    // IsSameNonSickAbsenceOnDifferentPositions accepts it as the same absence.
                    if (firstNonSickCodeOnNewPositionAfterCurrentLeave.Count > 0 &&
                        IsSameNonSickAbsenceOnDifferentPositions(employeeCargo, firstAbsence[lastRow],
                            firstNonSickCodeOnNewPositionAfterCurrentLeave[0], transaction))
                    {
                        // The continuation is made to start the day after the last row, so the
                        // merged interval stays contiguous.
                        firstNonSickCodeOnNewPositionAfterCurrentLeave[0].FravaerFraDato =
                            firstAbsence[lastRow].FravaerTilDato.AddDays(1);
                        firstAbsence.Add(firstNonSickCodeOnNewPositionAfterCurrentLeave[0]);
                    }
                }

                // Overlapping or adjoining row intervals are combined, so an absence split over
                // positions counts as one period.
                var combinedIntervals = DateTimeHelper.ListCombinedIntervals((from absence in firstAbsence
                    select new DateTimeInterval(absence.FravaerFraDato, absence.FravaerTilDato)).ToList());
                // Rows from positions outside the group still lengthen the merged periods but add
                // no hours.
                var nonSickCodesForEmployees = firstAbsence.Where(x => positionsInGroup.Contains(x.AnsattNr));
                foreach (var absencePeriod in combinedIntervals)
                {
                    double sumBeforeReportingPeriod = 0;
                    double sumAfterReportingPeriod = 0;

                    // The hours come from group rows lying wholly inside the merged period, and
                    // this sum includes any hours outside the report interval.
                    var nonSickAbsenceDays = nonSickCodesForEmployees.Where(x =>
                        x.FravaerFraDato >= absencePeriod.Start && x.FravaerTilDato <= absencePeriod.End).Sum(x => x.SumFravTid);
                    // The part of a period before the report start is measured with AdjustSumHours
                    // for this code only, so it can be subtracted. If a period runs from day 25 of
                    // the previous month, that stretch ends the day before the interval start.
                    if (absencePeriod.Start < interval.Start)
                    {
                        sumBeforeReportingPeriod = AdjustSumHours(positionsInGroup,
                            new DateTimeInterval(absencePeriod.Start,
                                interval.Start.AddDays(-1)), new List<int>
                            {
                                currentAbsenceCode
                            }, transaction);
                    }

                    // In the same way, the stretch after the report end is measured from the day
                    // after interval.End to the period end.
                    if (absencePeriod.End > interval.End)
                    {
                        sumAfterReportingPeriod = AdjustSumHours(positionsInGroup,
                            new DateTimeInterval(interval.End.AddDays(1),
                                absencePeriod.End), new List<int>
                            {
                                currentAbsenceCode
                            }, transaction);
                    }

                    // After this step, only hours inside the report interval remain.
                    nonSickAbsenceDays -= sumAfterReportingPeriod + sumBeforeReportingPeriod;
                    // The duration passed is the whole merged period, including days outside the
                    // report interval.
                    PlaceAbsence(absencePeriod.DurationDaysIncludingStartAndEnd, nonSickAbsenceDays);
                }
            }
        }


        /// <summary>
        /// Chooses the employer-period length for one sick spell. The shorter treatment-day length
        /// applies only when treatment days are enabled and every one of the spell's first
        /// EmployerPeriodTreatmentDays rows uses the treatment code.
        /// </summary>
        private int GetNumberOfDaysInEmployerPeriod(List<BeregnetFravaerCargo> oneSickAbsence)
        {
            if (!_hasTreatmentDays)
            {
                return _absenceCheckCargo.EmployerPeriod;
            }

            // Take counts rows, not days. A spell with fewer rows than
            // EmployerPeriodTreatmentDays, all of them treatment rows, still gets the
            // treatment-day length.
            if (oneSickAbsence.Take(EmployerPeriodTreatmentDays).Any(absence => absence.FravaerskodeNr != _treatmentDaysCode))
            {
                return _absenceCheckCargo.EmployerPeriod;
            }

            return EmployerPeriodTreatmentDays;
        }

        /// <summary>
        /// Fetches every sick-coded row that belongs to spells touching the report interval, from
        /// all positions, reading up to today so that spells running past the interval end are
        /// complete.
        /// </summary>
        List<BeregnetFravaerCargo> GetAbsencesDuringReportPeriodForAllPositions(List<long> positions, DateTimeInterval interval, ITransactionHelper transaction)
        {
            List<BeregnetFravaerCargo> absencesDuringFemtenIntervall;
          
            // When the service returns a start row at the interval start, reading begins from that
            // row's date, so days of the spell before the report start are included.
            var latestSickAbsenceStartDato = _absenceCalculationService.GetSickAbsenceStartDato(positions, interval.Start, transaction);
            // With no such row, reading starts at the interval start.
            if (latestSickAbsenceStartDato == null)
            {
                absencesDuringFemtenIntervall = _sqlDb.ListBeregnetFravaerForAnsatt(positions, new DateTimeInterval(interval.Start, DateTime.Today),
                    AllSickCodes, transaction);
            }
            else
            {
                absencesDuringFemtenIntervall = _sqlDb.ListBeregnetFravaerForAnsatt(positions,
                    new DateTimeInterval(latestSickAbsenceStartDato.FravaerFraDato, DateTime.Today), AllSickCodes, transaction);
                // This pruning applies only when reading started before the interval.
                absencesDuringFemtenIntervall = RemoveAbsenceBeforeReportPeriod(absencesDuringFemtenIntervall, interval);
            }

            // A new initial sick absence starting after the report end begins a later spell. Rows
            // ending before its start are kept, and the rest are dropped. Find takes the first
            // match in list order.
            var absenceThatStartAfterReportPeriod =
                absencesDuringFemtenIntervall.Find(x => x.FravaerFraDato > interval.End && x.IsInitialSickAbsence);
            if (absenceThatStartAfterReportPeriod != null)
            {
                absencesDuringFemtenIntervall = absencesDuringFemtenIntervall.Where(x =>
                    x.FravaerTilDato < absenceThatStartAfterReportPeriod.FravaerFraDato).ToList();
            }

            return absencesDuringFemtenIntervall;
        }

        /// <summary>
        /// Decides whether rows before the report start belong to the spell being reported. It
        /// returns either the input list unchanged, the rows from the first spell started in the
        /// interval, or an empty list.
        /// </summary>
        private List<BeregnetFravaerCargo> RemoveAbsenceBeforeReportPeriod(List<BeregnetFravaerCargo> absencesDuringReportPeriod,
            DateTimeInterval interval)
        {
            // By default the same list instance is returned, not a copy.
            var result = absencesDuringReportPeriod;

            // This looks for an initial sick row whose start falls inside the interval.
            var firstAbsenceStartDuringReportPeriod =
                absencesDuringReportPeriod.Find(x => x.FravaerFraDato >= interval.Start && x.FravaerFraDato <= interval.End &&
                                                     x.IsInitialSickAbsence);

            // If no spell starts inside the interval, the list is kept only if some row overlaps
            // the interval; otherwise nothing is reported.
            if (firstAbsenceStartDuringReportPeriod == null)
            {
                var firstAbsenceNotRelatedToSickAbsences =
                    absencesDuringReportPeriod.Find(x => x.FravaerTilDato >= interval.Start && x.FravaerFraDato <= interval.End);
                if (firstAbsenceNotRelatedToSickAbsences == null)
                {
                    result = new List<BeregnetFravaerCargo>();
                }
            }
            else
            {
                // An earlier row that ends inside the interval before the new spell starts means
                // the earlier spell reaches into the report period, so all rows are kept.
                var absenceStopDuringReportPeriod =
                    absencesDuringReportPeriod.Find(x => x.FravaerTilDato >= interval.Start &&
                                                         x.FravaerTilDato < firstAbsenceStartDuringReportPeriod.FravaerFraDato);

                // Otherwise the earlier spell ended before the interval. With an interval of days
                // 1–30 and a spell starting on day 10, when no row ends between day 1 and day 9,
                // the rows starting before day 10 are dropped.
                if (absenceStopDuringReportPeriod == null)
                {
                    result = absencesDuringReportPeriod.Where(x =>
                        x.FravaerFraDato >= firstAbsenceStartDuringReportPeriod.FravaerFraDato).ToList();
                }
            }

            return result;
        }

        /// <summary>
        /// Splits _totaltSickAbsenceForEmployee into spells, one per distinct initial-sick start
        /// date, in date order. Each spell except the last ends before the next start date. The
        /// result is empty when no row is marked as an initial sick absence.
        /// </summary>
        List<List<BeregnetFravaerCargo>> SplitIntoSeparateAbsencesList()
        {
            var sickStartDates = _totaltSickAbsenceForEmployee.Where(absence => absence.IsInitialSickAbsence)
                .Select(absence => absence.FravaerFraDato).Distinct().OrderBy(dato => dato).ToArray();
            var lastAbsenceStartDate = DateTime.MinValue;

            var absences = new List<List<BeregnetFravaerCargo>>();
            var countOfSickStartDates = sickStartDates.Count();
            if (countOfSickStartDates < 1)
            {
                return absences;
            }

            // Each pass builds the spell that begins at start i−1 and is bounded by start i. For
            // starts on day 1 and day 20, the first spell takes rows starting from day 1 to before
            // day 20.
            for (var i = 1; i < countOfSickStartDates; i++)
            {
                var currentSickAbsenceStart = sickStartDates[i - 1];
                // Treatment-day rows are left out when finding the spell end, so they cannot
                // stretch it. If nothing matches, the end is null and only treatment-day rows
                // are kept for this spell.
                var currentAbsenceEnd = _totaltSickAbsenceForEmployee.Where(absence => absence.FravaerskodeNr != _treatmentDaysCode
                                                                                       && (absence.FravaerFraDato > currentSickAbsenceStart ||
                                                                                           (absence.IsInitialSickAbsence &&
                                                                                            absence.FravaerFraDato == currentSickAbsenceStart))
                                                                                       && absence.FravaerFraDato < sickStartDates[i])
                    .Max(x => (DateTime?) x.FravaerTilDato);
                // The spell takes treatment rows that start before the next spell, and other rows
                // whose end is not after the computed spell end.
                var currentSickAbsence = _totaltSickAbsenceForEmployee.Where(absence =>
                        (absence.FravaerFraDato > currentSickAbsenceStart ||
                         (absence.IsInitialSickAbsence && absence.FravaerFraDato == currentSickAbsenceStart))
                        && ((absence.FravaerskodeNr == _treatmentDaysCode && absence.FravaerFraDato < sickStartDates[i])
                            || absence.FravaerTilDato <= currentAbsenceEnd))
                    .ToList();
                absences.Add(currentSickAbsence);
            }

            // The last spell has no next start to bound it. It takes non-treatment rows starting
            // on or after its start date.
            lastAbsenceStartDate = sickStartDates[countOfSickStartDates - 1];
            var latestSickAbsence = _totaltSickAbsenceForEmployee.Where(absence => absence.FravaerskodeNr != _treatmentDaysCode &&
                                                                                   (absence.FravaerFraDato >= lastAbsenceStartDate
                                                                                    || (absence.IsInitialSickAbsence &&
                                                                                        absence.FravaerFraDato ==
                                                                                        lastAbsenceStartDate)))
                .ToList();
            absences.Add(latestSickAbsence);
            return absences;
        }

        /// <summary>
        /// Computes each sick spell's total length, its hours and the days paid by the employer,
        /// and places each spell through PlaceAbsence.
        /// </summary>
        private void CalculateAndPlaceSickAbsence(EmployeeCargo employee,
            List<long> positionsInGroup,
            DateTimeInterval interval, ITransactionHelper transaction)
        {
            // The shared field set here is read by SplitIntoSeparateAbsencesList below.
            _totaltSickAbsenceForEmployee = GetAbsencesDuringReportPeriodForAllPositions(employee.AllPositionIds, interval, transaction);
          
            var hasSickCodesInReportPeriod =
                _totaltSickAbsenceForEmployee.Where(x => x.FravaerTilDato >= interval.Start && x.FravaerFraDato <= interval.End);

            // Nothing is placed unless some row overlapping the interval comes from a position in
            // this group.
            if (positionsInGroup.Intersect(hasSickCodesInReportPeriod.Select(x => x.AnsattNr)).Any() && hasSickCodesInReportPeriod.Any())
            {
                var allSickAbsences = SplitIntoSeparateAbsencesList();
                RemoveAwaitingSickThatIsNotIncluded(allSickAbsences);

                foreach (var oneSickAbsence in allSickAbsences)
                {
                    // Filtering can leave a spell empty, and an empty spell has no first or last
                    // row.
                    if (!oneSickAbsence.Any())
                    {
                        continue;
                    }

                    var firstAbsence = oneSickAbsence.First();
                    var lastSickAbsenceRow = IndexForLastRow(oneSickAbsence);
                    var lastAbsence = oneSickAbsence[lastSickAbsenceRow];

                    var totalAbsenceInDays = GetNumberOfDaysForTheWholeAbsence(oneSickAbsence);
                    // The employer period is counted in sick days (TilSykedag).
                    var employerPeriod = GetNumberOfDaysInEmployerPeriod(oneSickAbsence);
                    var sumHours = AddAbsenceTimeForContinuousAbsence(positionsInGroup, oneSickAbsence, interval, transaction);

                    double hoursPaidByEmployer;
                    var sickDaysEnd = lastAbsence.FravaerTilDato;
                    // When the spell reaches the employer-period limit, the paid stretch ends
                    // inside the first row that passes it. With an employer period of 16 and a row
                    // ending on day 25 at sick day 20, the excess is 4, so the paid stretch ends
                    // on day 21. If a row ends exactly on the limit, Find returns null and the
                    // last row's end is used.
                    if (lastAbsence.TilSykedag >= employerPeriod)
                    {
                        var absenceOutSideOfEmployerPeriod = oneSickAbsence.Find(absence =>
                            absence.TilSykedag > employerPeriod);
                        if (absenceOutSideOfEmployerPeriod != null)
                        {
                            var daysPaidByStatePerAbsence = absenceOutSideOfEmployerPeriod.TilSykedag - employerPeriod;
                            sickDaysEnd = absenceOutSideOfEmployerPeriod.FravaerTilDato.AddDays(-daysPaidByStatePerAbsence);
                        }
                    }

                    // The employer-paid stretch is clipped to the report interval at both ends.
                    if (sickDaysEnd > interval.End)
                    {
                        sickDaysEnd = interval.End;
                    }

                    if (sickDaysEnd < interval.Start)
                    {
                        hoursPaidByEmployer = 0;
                    }
                    else
                    {
                        var employerPeriodStart = firstAbsence.FravaerFraDato < interval.Start ? interval.Start : firstAbsence.FravaerFraDato;
                        var employerPeriodInterval = new DateTimeInterval(employerPeriodStart, sickDaysEnd);

                        hoursPaidByEmployer = AdjustSumHours(positionsInGroup, employerPeriodInterval,
                           _selectedSickCodes, transaction);
                        // Hours from codes that override holiday are fetched separately and taken
                        // off the employer-paid hours.
                        var hoursPaidByEmployerTreatment = _sqlDb.GetResultsForAbsenceCodesThatOverrideHoliday(positionsInGroup,
                            employerPeriodInterval, _selectedSickCodes, transaction);
                        // The subtraction and the conversion to day units happen only for a
                        // positive sum. With 37.5 hours, none overriding holiday, and 7.5 hours
                        // per day, the result is 5 days.
                        if (hoursPaidByEmployer > 0)
                        {
                            hoursPaidByEmployer = hoursPaidByEmployer - hoursPaidByEmployerTreatment;
                            hoursPaidByEmployer = hoursPaidByEmployer / _setupCargo.DagsverkAntallTimer;
                        }
                    }

                    // This accumulates over all of the employee's spells and is not reset here.
                    _paidByEmployerAccumulated += hoursPaidByEmployer;
                    // The spell is placed with its whole length in days, even when part of it lies
                    // outside the interval.
                    PlaceAbsence(totalAbsenceInDays, sumHours);
                }
            }
        }

        /// <summary>
        /// Zeroes the per-employee duration and employer-paid accumulators.
        /// </summary>
        private void ResetAccumulatedValues()
        {
            _absenceDaysAccumulated1 = 0;
            _absenceDaysAccumulated2 = 0;
            _absenceDaysAccumulated3 = 0;
            _absenceDaysAccumulated4 = 0;
            _paidByEmployerAccumulated = 0;
        }

        /// <summary>
        /// Produces the simplified report from stored daily results for each employee, without
        /// splitting absence into spells.
        /// </summary>
        private void AddReportResultsDetailedSimplified(List<AbsenceStatisticsEmployeeWithPositionsCargo> employeeList, int groupNr, 
            string groupName, DateTimeInterval interval, ITransactionHelper transaction)
        {
            foreach (var employee in employeeList)
            {
                // Every configured category code is summed together.
                var sickCodes = _setupCargo.KategoriOppsettListe.Select(x => x.Key).ToList();
                _absenceDaysAccumulated1 = _sqlDb.HentDagligResultatPeriodeAnsatt(employee.PositionIdList, interval, sickCodes, transaction);
                // A result equal to double.MinValue, within a small tolerance, is treated as no
                // data and becomes zero.
                if (Math.Abs(_absenceDaysAccumulated1 - double.MinValue) < 0.00001)
                {
                    _absenceDaysAccumulated1 = 0;
                }
                else
                {
                    // Otherwise the hours are turned into day units using the configured hours per
                    // working day.
                    _absenceDaysAccumulated1 = _absenceDaysAccumulated1 / _setupCargo.DagsverkAntallTimer;
                }
                
                var results = new AbsenceStatisticsResultsCargo
                {
                    EmployeeNo = employee.EmployeeId,
                    EmployeeName = employee.LastName + ", " + employee.FirstName,
                    GruppeNo = groupNr,
                    GruppeName = groupName,
                    GjsnittligAntallAnsatte = 0
                };
                var potentialWorkhours = GetWorkHours(employee.PositionIdList, interval, transaction);
                AddReportResultsForSimplifiedReport(results, (int) employee.Gender,
                    string.Empty,
                    potentialWorkhours);
            }
        }

        /// <summary>
        /// Builds one results row per distinct employee, combining all of that employee's position
        /// rows in the group.
        /// </summary>
        private void AddReportResultsDetailed(IEnumerable<AbsenceStatisticsEmployeeWithPositionsCargo> positionsList,
            int groupId, string groupName, DateTimeInterval interval, ITransactionHelper transaction)
        {
            var employeeService = new EmployeeService();
            // The sequence is made into an array once, so the repeated Where calls below do not
            // enumerate it again.
            var positionsListArray = positionsList as AbsenceStatisticsEmployeeWithPositionsCargo[] ??
                                     positionsList.ToArray();
            foreach (var emp in positionsListArray.Select(emp => emp.EmployeeId)
                .Distinct().ToList())
            {
                var employee = employeeService.GetEmployee(emp, transaction);
                var positions = positionsListArray.Where(empl => empl.EmployeeId == emp).ToList();
                var positionList = new List<long>();
                foreach (var item in positions)
                {
                    // Each row adds only the first id in its PositionIdList.
                    positionList.Add(item.PositionIdList[0]);
                }

                // Sick absence is computed only when sick codes are selected, and non-sick absence
                // only when non-sick codes are selected. Both run before this employee's results
                // row is added.
                if (_selectedSickCodes.Any())
                {
                    CalculateAndPlaceSickAbsence(employee, positionList, interval,
                        transaction);
                }

                if (_selectedNonSickCodes.Any())
                {
                    CalculateAndPlaceNonSickAbsence(employee, positionList, interval, transaction);
                }

                var results = new AbsenceStatisticsResultsCargo
                {
                    EmployeeNo = positions[0].EmployeeId,
                    EmployeeName = positions[0].LastName + ", " + positions[0].FirstName,
                    GruppeNo = groupId,
                    GruppeName = groupName,
                    GjsnittligAntallAnsatte = 0
                };
                // Possible work hours are counted only for the group's positions.
                var potentialWorkhours = GetWorkHours(positionList, interval, transaction);

                AddReportResults(results, positions[0].Gender, string.Empty,
                    0, potentialWorkhours);
            }
        }

        /// <summary>
        /// Turns the running group sums into one summary row. Each percentage is the sum times 100
        /// divided by possible workdays, and it is zero when that total is not positive. For
        /// example, 12 absence days out of 240 gives 5.
        /// </summary>
        private void CreateGroupSummary(string groupName = null)
        {
            var reportResult = new AbsenceStatisticsResultsCargo
            {
                IsSummaryGroup = true,
                GjsnittligAntallAnsatte = _sumAverageNumberOfEmployees,
                MuligeDagsverk = _sumPotentialWorkhours,
                FravaerVarighet1 = _sumAbsenceDays1
            };

            if (!string.IsNullOrEmpty(groupName))
            {
                reportResult.Gruppering = groupName;
            }

            if (_sumPotentialWorkhours > 0)
            {
                reportResult.ProsentVarighet1 =
                    _sumAbsenceDays1 * 100 / _sumPotentialWorkhours;
            }
            else
            {
                reportResult.ProsentVarighet1 = 0;
            }

            reportResult.FravaerVarighet2 = _sumAbsenceDays2;
            if (_sumPotentialWorkhours > 0)
            {
                reportResult.ProsentVarighet2 =
                    _sumAbsenceDays2 * 100 / _sumPotentialWorkhours;
            }
            else
            {
                reportResult.ProsentVarighet2 = 0;
            }

            reportResult.FravaerVarighet3 = _sumAbsenceDays3;
            if (_sumPotentialWorkhours > 0)
            {
                reportResult.ProsentVarighet3 =
                    _sumAbsenceDays3 * 100 / _sumPotentialWorkhours;
            }
            else
            {
                reportResult.ProsentVarighet3 = 0;
            }

            reportResult.FravaerVarighet4 = _sumAbsenceDays4;
            if (_sumPotentialWorkhours > 0)
            {
                reportResult.ProsentVarighet4 = _sumAbsenceDays4 * 100 / _sumPotentialWorkhours;
            }
            else
            {
                reportResult.ProsentVarighet4 = 0;
            }

            reportResult.TilSammen = _sumAbsenceDaysTotal;
            reportResult.BetaltAvBedrift = _sumPaidByEmployer; 

            if (_sumPotentialWorkhours > 0)
            {
                reportResult.ProsentTilSammen = _sumAbsenceDaysTotal * 100 / _sumPotentialWorkhours;
            }
            else
            {
                reportResult.ProsentTilSammen = 0;
            }

            // The row is added before the sums are cleared.
            ResultCargoList.Add(reportResult);

            // All sums are zeroed so that the next group starts from nothing.
            _sumAverageNumberOfEmployees = 0;
            _sumPotentialWorkhours = 0;
            _sumAbsenceDays1 = 0;
            _sumAbsenceDays2 = 0;
            _sumAbsenceDays3 = 0;
            _sumAbsenceDays4 = 0;
            _sumAbsenceDaysTotal = 0;
            _sumPaidByEmployer = 0;
        }
    }
}
