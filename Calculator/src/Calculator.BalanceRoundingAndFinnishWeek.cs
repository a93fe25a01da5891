/*
 * Carries each category's balance from the previous day into today's results and fits today's
 * unhandled overtime minutes into a chain of capped categories. BalanceRoundingOff reads
 * yesterday's rows from DagligResultatListe. On the position's start date it first merges in that
 * day's corrections. It then writes one entry per row into _results, zeroing or rounding amounts
 * according to the wage group's list in PeriodeAvrundingListe. uof_finskUkesberegning passes a
 * remaining-minutes count through fillMertid, fillCategoryAdditionalTime, fillWeekly50,
 * handleSundayWeekly100, fillDailyOvertime50 and fillDailyOvertime100 in that order. Each step
 * hands what it did not use to the next and relabels or splits rows through handleOtCategory,
 * which adds any split-off rows to _temporaryResultsList. The weekly caps depend on sums of stored
 * job-0 results from the week's Monday up to the day before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Builds today's entries from yesterday's rows. Each row yields at most one
        /// CreateDailyResultEntry call for its own category, plus possibly one for an excess
        /// category. Unless _completelyCalculateThisDate is set, it then clears incoming values
        /// that yesterday has no outgoing balance for.
        /// </summary>
        private void BalanceRoundingOff()
        {
            // The five start flags depend only on BerDato and the wage group, so they are worked
            // out once and used for every category in the loop.
            FindPeriodTypeStart(out var weekStart, out var monthStart, out var periodStart, out var divergingPeriodStart, out var yearStart);

            var salaryGroupNr = _wageGroup.LonnsgruppeNr;

            // Stays null when the wage group has no rounding entry. Every row then reaches the
            // else branch below and is carried with amount 0.
            List<BalanceRoundingOffCargo>? unusedRest = null;
            if (_globalData.PeriodeAvrundingListe.ContainsKey(salaryGroupNr))
            {
                // Each row is taken through Copy() into a new list. The loop below sets the start
                // flags and DagligResultatUt on the items of this list.
                unusedRest = _globalData.PeriodeAvrundingListe[salaryGroupNr].Select(x => x.Copy()).ToList();
            }

            // Retrieve yesterday's balances
            var daylyResultsYesterday = GetYesterdaysResults();

            // Set only on the position's start date. It makes the loop skip rows whose correction
            // is within tolerance of zero, so that only rows with a start correction are carried.
            var hasBeenDayBeforePositionStartDate = false;
            if (BerDato == _positionData.Position.StartDate)
            {
                // Passed by ref because the helper can create the list when there are no stored
                // results for the day before.
                GetDayBeforPositionStartdateBalances(ref daylyResultsYesterday);
                hasBeenDayBeforePositionStartDate = true;
            }

            // Without rows for the day before, no entries are created and the zero-balance pass is
            // skipped as well.
            if (daylyResultsYesterday == null || daylyResultsYesterday.Count < 1)
            {
                Log.Debug("No results for day before found. PositionID: " + PositionId + " BerDato: " + BerDato);
                return;
            }

            foreach (var yesterday in daylyResultsYesterday)
            {
                if (yesterday.DagligResultatKorreksjon.IsEqualToWithinTolerance(0) && hasBeenDayBeforePositionStartDate)
                {
                    continue;
                }

                var category = yesterday.KategoriNr;

                // Unit choice: a KategoriDager of 0 means the amount is read in hours, and any
                // other value means days. int.MinValue is treated as 0, so it also means hours.
                var countsInHours = false;
                var categoryCountsInDays = _globalData.KategoriListe[category].KategoriDager;
                if (categoryCountsInDays == int.MinValue)
                    categoryCountsInDays = 0;
                if (categoryCountsInDays == 0)
                {
                    countsInHours = true;
                }
                else
                {
                    // For day-counted categories, the category's day setting is also written onto
                    // yesterday's row.
                    yesterday.KategoriDager = categoryCountsInDays;
                }

                // Vacation categories ignore the category setting and follow the employee's
                // VacationCountedInDays. Sick-child and sick-caretaker categories below follow
                // SickChildAndSickCaretakerCountsInHours.
                if (category == _vacationCategory || category == _vacationWithoutPayCategory)
                {
                    countsInHours = !_positionData.Employee.VacationCountedInDays;
                }

                if (category == _sickChildCategory || category == _sickCaretakerCategory)
                {
                    countsInHours = SickChildAndSickCaretakerCountsInHours();
                }

                double amount;
                if (countsInHours)
                {
                    amount = yesterday.DagligResultatUt;
                }
                else
                {
                    amount = yesterday.DagligResultatUtDager;
                    // A days value below int.MinValue, for example double.MinValue, is replaced by
                    // 0.00001 before it is carried.
                    if (amount < int.MinValue)
                    {
                        amount = 0.00001;
                    }
                }

                // Category 0 never gets an entry. Category 65 is skipped when the position has a
                // deviation of type "A" whose TilDato is the day before.
                switch (category)
                {
                    case 0:
                        continue;
                    case 65: //Avspasering 
                        if (_positionData.AnsattAvvikListe.Find(x => x.AvvikType == "A" && x.TilDato == BerDato.AddDays(-1)) != null)
                        {
                            continue;
                        }

                        break;
                }

                if (unusedRest?.Count > 0)
                {
                    // A category that is absent from the rounding list gets an explicit entry with
                    // amount 0 rather than no entry.
                    var foundUnusedRest = unusedRest.Find(x => x.CategoryNr == category);

                    if (foundUnusedRest == null)
                    {
                        amount = 0;
                        CreateDailyResultEntry(yesterday.JobbNr, yesterday.KategoriNr, amount, 0, true, 0, 0, false, false, int.MinValue, _results);
                        continue;
                    }

                    // The amount and the start flags are set on the rounding row before
                    // AarAvrunding and OverskytendeResultat are read. They are reset after the
                    // block, so a later row of the same category starts from cleared flags.
                    foundUnusedRest.DagligResultatUt = amount;

                    // Rows with a job number get no entry here. Only the job-0 row of a category
                    // is carried through the rounding logic.
                    if (yesterday.JobbNr != 0)
                    {
                        continue;
                    }

                    var destinationCategory = foundUnusedRest.ExcessCategory;
                    // With DailyRoundingOff off and no period starting today, amount keeps
                    // yesterday's outgoing value unchanged.
                    if (foundUnusedRest.DailyRoundingOff || weekStart || monthStart || periodStart || divergingPeriodStart || yearStart)
                    {
                        if (weekStart)
                        {
                            foundUnusedRest.UkeStart = true;
                        }

                        if (monthStart)
                        {
                            foundUnusedRest.MndStart = true;
                        }

                        if (periodStart)
                        {
                            foundUnusedRest.PeriodeStart = true;
                        }

                        if (divergingPeriodStart)
                        {
                            foundUnusedRest.PerAvvStart = true;
                        }

                        if (yearStart)
                        {
                            foundUnusedRest.AarStart = true;
                        }

                        amount = foundUnusedRest.AarAvrunding;
                        var tempOverskytende = foundUnusedRest.OverskytendeResultat;
                        if (tempOverskytende != 0 && destinationCategory > 0)
                        {
                            // The excess is posted as its own entry in the destination category.
                            // The second argument is the excess converted to whole minutes, for
                            // example 1.5 becomes 90.
                            CreateDailyResultEntry(yesterday.JobbNr, destinationCategory, tempOverskytende, Convert.ToInt32(tempOverskytende * 60), false, 0, 0, true, false, int.MinValue, _results);
                        }
                    }

                    if (weekStart)
                    {
                        foundUnusedRest.UkeStart = false;
                    }

                    if (monthStart)
                    {
                        foundUnusedRest.MndStart = false;
                    }

                    if (periodStart)
                    {
                        foundUnusedRest.PeriodeStart = false;
                    }

                    if (divergingPeriodStart)
                    {
                        foundUnusedRest.PerAvvStart = false;
                    }

                    if (yearStart)
                    {
                        foundUnusedRest.AarStart = false;
                    }

                    // Cleared together with the flags, so this rounding row does not keep the
                    // amount of the row just handled.
                    foundUnusedRest.DagligResultatUt = 0;
                }
                else
                {
                    amount = 0;
                }

                // Writes the carried, rounded or zeroed amount for the row's own category.
                CreateDailyResultEntry(yesterday.JobbNr, yesterday.KategoriNr, amount, 0, true, 0, 0, false, false, int.MinValue, _results);
            }

            //check zero balances
            if (_completelyCalculateThisDate)
            {
                return;
            }

            // Each of today's entries, job-specific ones included, is checked against yesterday's
            // job-0 row of the same category. If there is no such row, both incoming values are
            // zeroed. Otherwise the hours and days values are zeroed independently when
            // yesterday's matching outgoing value is within tolerance of zero.
            foreach (var daily in _results.DagligResultat)
            {
                var category = daily.KategoriNr;

                var yesterday = daylyResultsYesterday.Find(x => x.JobbNr == 0 && x.KategoriNr == category);
                if (yesterday == null)
                {
                    daily.DagligResultatInn = 0;
                    daily.DagligResultatInnDager = 0;
                    continue;
                }

                if (yesterday.DagligResultatUtDager.IsEqualToWithinTolerance(0))
                {
                    daily.DagligResultatInnDager = 0;
                }

                if (yesterday.DagligResultatUt.IsEqualToWithinTolerance(0))
                {
                    daily.DagligResultatInn = 0;
                }
            }
        }

        /// <summary>
        /// Returns the list stored in DagligResultatListe for the day before, not a copy. Changes
        /// made through it, such as those in GetDayBeforPositionStartdateBalances, act on that
        /// stored list. Returns null when the date has no entry.
        /// </summary>
        private List<DagligResultatTabellCargo>? GetYesterdaysResults()
        {
            List<DagligResultatTabellCargo>? daylyResultsYesterday = null;
            if (_positionData.DagligResultatListe.ContainsKey(BerDato.AddDays(-1)))
            {
                daylyResultsYesterday = _positionData.DagligResultatListe[BerDato.AddDays(-1)];
            }

            return daylyResultsYesterday;
        }

        /// <summary>
        /// Returns true for hours and false for days. A nonzero employee setting wins: 2 means
        /// hours, 1 means days, and 3 means hours only when AdvancedWorkHours is above 0. With an
        /// employee setting of 0, the company's setting decides: 2 means hours, 1 means days, and 0
        /// falls back to the sick-child category's KategoriDager, where anything but 1 means hours.
        /// Any other value at either level gives false.
        /// </summary>
        private bool SickChildAndSickCaretakerCountsInHours()
        {
            var sickChild = _positionData.EmployeeData.SyktBarnType;
            if (sickChild == 0)
            {
                var company = _globalData.FirmaListe[_positionData.Position.CompanyId].SyktBarnType;
                if (company == 0)
                {
                    return _globalData.KategoriListe[_sickChildCategory].KategoriDager != 1;
                }

                if (company == 1)
                {
                    return false;
                }

                if (company == 2)
                {
                    return true;
                }
            }
            else
            {
                if (sickChild == 2)
                {
                    return true;
                }

                if (sickChild == 1)
                {
                    return false;
                }

                if (sickChild == 3)
                {
                    if (_positionData.EmployeeData.AdvancedWorkHours > 0)
                    {
                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the corrections stored for the day before the position start to yesterday's
        /// rows. Each correction overwrites the outgoing value in the category's unit, hours when
        /// the day setting is 0 and days otherwise. When no row exists for that job and category, a
        /// new row is added holding the correction.
        /// </summary>
        private void GetDayBeforPositionStartdateBalances(ref List<DagligResultatTabellCargo>? daylyResultsYesterday)
        {
            var dayBeforePositionStart = BerDato.AddDays(-1);

            if (_positionData.ResultatKorreksjonListe.TryGetValue(dayBeforePositionStart, out var balances))
            {
                foreach (var balance in balances)
                {
                    var jobNumber = balance.JobbNr;
                    var category = balance.KategoriNr;
                    var categoryCountsInDays = _globalData.KategoriListe[category].KategoriDager;
                    if (categoryCountsInDays == int.MinValue)
                        categoryCountsInDays = 0;
                    if (category == _vacationCategory || category == _vacationWithoutPayCategory)
                    {
                        // Vacation follows the employee setting as 1 or 0, so it uses the same
                        // day-setting convention as KategoriDager.
                        categoryCountsInDays = _positionData.Employee.VacationCountedInDays ? 1 : 0;
                    }

                    if (category == _sickChildCategory || category == _sickCaretakerCategory)
                    {
                        categoryCountsInDays = SickChildDayHourCategory();
                    }

                    // Matches on both job number and category, so a correction for a different job
                    // number in the same category creates a separate row.
                    var yesterdayResult = daylyResultsYesterday?.Find(x => x.JobbNr == jobNumber && x.KategoriNr == category);

                    if (yesterdayResult == null)
                    {
                        // Starts from zeros for everything except the correction value, its type
                        // number and the identifying fields. The unit-specific outgoing value is
                        // set just below.
                        var newResult = new DagligResultatTabellCargo(PositionId, dayBeforePositionStart, jobNumber, category, 0, 0, balance.Korreksjonsverdi, 0, 0, 0, 0, 0, 0, 0,
                            0, double.MinValue, double.MinValue, balance.KorreksjonsTypeNr, int.MinValue, string.Empty, false, 0, 0, 0, 0, 0, 0, "", null, false);
                        if (categoryCountsInDays == 0)
                        {
                            newResult.DagligResultatUt = balance.Korreksjonsverdi;
                        }
                        else
                        {
                            newResult.DagligResultatUtDager = balance.Korreksjonsverdi;
                        }

                        if (daylyResultsYesterday == null)
                        {
                            // This new list is only held by the caller's variable through ref. It
                            // is not stored in DagligResultatListe.
                            daylyResultsYesterday = new List<DagligResultatTabellCargo>();
                        }

                        daylyResultsYesterday.Add(newResult);
                        continue;
                    }

                    // An existing row keeps its other values and has only the outgoing value in
                    // the category's unit replaced by the correction.
                    if (categoryCountsInDays == 0)
                    {
                        yesterdayResult.DagligResultatUt = balance.Korreksjonsverdi;
                    }
                    else
                    {
                        yesterdayResult.DagligResultatUtDager = balance.Korreksjonsverdi;
                    }
                }
            }
        }

        private int SickChildDayHourCategory()
        {
            // Converts the hours decision into the day-setting convention used above: 0 means
            // hours and 1 means days.
            return SickChildAndSickCaretakerCountsInHours() ? 0 : 1;
        }

        private void FindPeriodTypeStart(out bool weekStart, out bool monthStart, out bool periodStart, out bool divergingPeriodStart, out bool yearStart)
        {
            // Week start is Monday, month start is day 1 and year start is the first day of the
            // year. Period and deviating-period starts come from the global period lists.
            weekStart = BerDato.DayOfWeek == DayOfWeek.Monday;
            monthStart = BerDato.Day == 1;
            yearStart = BerDato.DayOfYear == 1;
            periodStart = CalculationDateIsStartDateForPeriod();
            divergingPeriodStart = CalculationDateIsStartDateForDivergingPeriod();
        }

        private bool CalculationDateIsStartDateForDivergingPeriod()
        {
            var divergingPeriodStart = false;
            // True only when PeriodeAvvikListe has an entry for this wage group dated exactly
            // BerDato.
            var start = _globalData.PeriodeAvvikListe.Find(x => x.LonnsgruppeNr == _wageGroup.LonnsgruppeNr && x.Date == BerDato);
            if (start != null)
            {
                divergingPeriodStart = true;
            }

            return divergingPeriodStart;
        }

        private bool CalculationDateIsStartDateForPeriod()
        {
            var periodStart = false;
            var periodTypeFromSalaryGroup = _wageGroup.PeriodeTypeNr;
            // True when a period of the wage group's period type starts exactly on BerDato.
            var start = _globalData.PeriodeListe.Find(x => x.PeriodeType == periodTypeFromSalaryGroup && x.FraDato == BerDato);
            if (start != null)
            {
                periodStart = true;
            }

            return periodStart;
        }

        /// <summary>
        /// Splits today's unhandled minutes across the overtime categories. Each helper returns the
        /// minutes it left over, so the order sets the priority: part-time fill, additional time,
        /// weekly 50, weekly 100, daily 50, then daily 100. A musteringOrProductionCalculation of 0
        /// recomputes the weekly totals from stored results; any other value reuses the totals
        /// already held in the fields.
        /// </summary>
        private void uof_finskUkesberegning(int musteringOrProductionCalculation, List<IdsStempParTempRad> otResultRows)
        {
            var secondaryWorkPercentageDay = false;
            // Saturday leaves out the day-before weekly-50 lookup and the weekly-100 step, and
            // always allows the daily-50 step.
            if (BerDato.DayOfWeek == DayOfWeek.Saturday)
            {
                secondaryWorkPercentageDay = true;
            }

            // No unhandled minutes means no rows are relabelled and no fields are changed.
            var otResultNotHandled = _temporaryResultsList.SumResultatMinMonst;
            if (otResultNotHandled == 0)
            {
                return;
            }

            var resultatminutter = otResultNotHandled;

            if (musteringOrProductionCalculation == 0)
            {
                _additionalThisWeek = findAdditionalForWeek();
            }

            var workingPercentage = _positionData.Position.WorkingPercentage;
            // The part-time fill applies only below 100 percent.
            if (workingPercentage < 100)
            {
                resultatminutter = fillMertid(musteringOrProductionCalculation, workingPercentage, resultatminutter, otResultRows);
            }

            var thisDayAdditional = 0;
            if (resultatminutter > 0)
            {
                thisDayAdditional = fillCategoryAdditionalTime(musteringOrProductionCalculation, resultatminutter, otResultRows);
                // The minutes given to additional time are also passed to fillWeekly50, where they
                // reduce the weekly-50 room.
                resultatminutter -= thisDayAdditional;
            }

            var weeklyTotal = 0;
            var sundayWeekly = 0;
            if (resultatminutter > 0)
            {
                resultatminutter = fillWeekly50(musteringOrProductionCalculation, secondaryWorkPercentageDay, thisDayAdditional, resultatminutter, otResultRows, ref weeklyTotal, ref sundayWeekly);
            }

            var weekly100 = false;
            if (resultatminutter > 0 && !secondaryWorkPercentageDay)
            {
                resultatminutter = handleSundayWeekly100(musteringOrProductionCalculation, weeklyTotal, sundayWeekly, resultatminutter, otResultRows, ref weekly100);
            }

            if (resultatminutter > 0)
            {
                resultatminutter = fillDailyOvertime50(musteringOrProductionCalculation, weekly100, secondaryWorkPercentageDay, resultatminutter, otResultRows);
            }

            if (resultatminutter > 0)
            {
                fillDailyOvertime100(musteringOrProductionCalculation, weekly100, resultatminutter, otResultRows);
            }
        }

        /// <summary>
        /// Room for the week is 37.5 hours scaled by the part not worked, minus the
        /// Category20_ExtraTime minutes already recorded this week. For example, 80 percent gives
        /// 450 minutes. With 300 already used, 150 remain, so of 200 unhandled minutes 150 are
        /// split off and 50 are returned. When no room remains, the input is returned unchanged.
        /// </summary>
        private int fillMertid(int musteringOrProductionCalculation, double workingPercentage, int otResultNotHandled, List<IdsStempParTempRad> otResultRows)
        {
            if (musteringOrProductionCalculation == 0)
            {
                _extraTimeThisWeek = findMertidForWeek();
            }

            var mertidMinutes = Convert.ToInt32(37.5 * 60 * (1 - workingPercentage / 100));

            if (_extraTimeThisWeek < mertidMinutes)
            {
                var otResultAmount = mertidMinutes - _extraTimeThisWeek;
                var otCategory = _lastUsedOvertimeCode.OtDeltid;

                int tempHandled;
                if (otResultAmount >= otResultNotHandled)
                {
                    tempHandled = otResultNotHandled;
                    // The room covers every unhandled minute, so all rows are relabelled in place
                    // instead of being split.
                    foreach (var row in otResultRows)
                    {
                        row.KategoriNr = otCategory;
                        row.BerTidsTypeNr = 20;
                    }
                }
                else
                {
                    tempHandled = otResultAmount;
                    handleOtCategory(otCategory, tempHandled, true, otResultRows);
                }

                otResultNotHandled -= tempHandled;
            }

            return otResultNotHandled;
        }

        /// <summary>
        /// Returns the minutes assigned to Category11_FinlandAdditionalTime today, or 0 when the
        /// week has already reached AdditionalTimeLimit. The rows are reloaded through HentOtRader.
        /// The reassignment replaces only the local list reference, not the caller's.
        /// </summary>
        private int fillCategoryAdditionalTime(int musteringOrProductionCalculation, int otResultNotHandled, List<IdsStempParTempRad> otResultRows)
        {
            var thisDayAdditional = 0;

            if (musteringOrProductionCalculation == 0)
            {
                _additionalThisWeek = findAdditionalForWeek();
            }

            if (_additionalThisWeek < CalculatorConstants.AdditionalTimeLimit)
            {
                otResultRows = HentOtRader(musteringOrProductionCalculation);
                if (CalculatorConstants.AdditionalTimeLimit - _additionalThisWeek >= otResultNotHandled)
                {
                    thisDayAdditional = otResultNotHandled;
                    foreach (var row in otResultRows)
                    {
                        row.KategoriNr = CalculatorConstants.Category11_FinlandAdditionalTime;
                    }
                }
                else
                {
                    thisDayAdditional = CalculatorConstants.AdditionalTimeLimit - _additionalThisWeek;
                    handleOtCategory(CalculatorConstants.Category11_FinlandAdditionalTime, thisDayAdditional, false, otResultRows);
                }
            }

            return thisDayAdditional;
        }

        /// <summary>
        /// The weekly-50 room is WeeklyOt50Limit minus today's additional minutes. On days other
        /// than Saturday it also subtracts the weekly-50 minutes recorded for the day before. The
        /// step takes the smaller of this room and the unhandled minutes. weeklyTotal and
        /// sundayWeekly are only set on days other than Saturday, and handleSundayWeekly100 reads
        /// them.
        /// </summary>
        private int fillWeekly50(int musteringOrProductionCalculation, bool saturday, int thisDayAdditional, int otResultNotHandled, List<IdsStempParTempRad> otResultRows, ref int weeklyTotal, ref int sundayWeekly)
        {
            var lordagAdditional = 0;
            int weekly50Available;
            if (saturday)
            {
                weekly50Available = CalculatorConstants.WeeklyOt50Limit - thisDayAdditional;
            }
            else
            {
                lordagAdditional = uof_finnWeeklyLordag();
                weekly50Available = CalculatorConstants.WeeklyOt50Limit - thisDayAdditional - lordagAdditional;
            }

            int tempHandled;
            if (otResultNotHandled >= weekly50Available)
            {
                tempHandled = weekly50Available;
            }
            else
            {
                tempHandled = otResultNotHandled;
            }

            // Only rows in category 1 or 12 to 15 are offered for splitting, so rows already
            // relabelled as category 11 are left alone.
            otResultRows = HentOtRader(musteringOrProductionCalculation).Where(x => x.KategoriNr == 1 || (x.KategoriNr > 11 && x.KategoriNr < 16)).ToList();

            handleOtCategory(CalculatorConstants.Category21_Weekly50, tempHandled, false, otResultRows);

            if (!saturday)
            {
                weeklyTotal = tempHandled + lordagAdditional;
                sundayWeekly = tempHandled;
            }

            otResultNotHandled -= tempHandled;

            return otResultNotHandled;
        }

        /// <summary>
        /// Runs on Saturday or when weekly 100 was not used today, and takes at most DailyOt50Limit
        /// minutes.
        /// </summary>
        private int fillDailyOvertime50(int musteringOrProductionCalculation, bool weekly100, bool saturday, int otResultNotHandled, List<IdsStempParTempRad> otResultRows)
        {
            var tempHandled = 0;
            if (saturday || !weekly100)
            {
                if (otResultNotHandled >= CalculatorConstants.DailyOt50Limit)
                {
                    tempHandled = CalculatorConstants.DailyOt50Limit;
                }
                else
                {
                    tempHandled = otResultNotHandled;
                }

                otResultRows = HentOtRader(musteringOrProductionCalculation).Where(x => x.KategoriNr == 1 || (x.KategoriNr > 11 && x.KategoriNr < 16)).ToList();
                handleOtCategory(CalculatorConstants.Category12_FinlandDaily50, tempHandled, false, otResultRows);
                otResultNotHandled -= tempHandled;
            }

            return otResultNotHandled;
        }

        /// <summary>
        /// Takes every minute that is still unhandled. Category 12 rows are admitted only when
        /// weekly100 is true, which is the one case in which fillDailyOvertime50 did not run.
        /// Otherwise the rows just tagged for daily 50 keep their category.
        /// </summary>
        private void fillDailyOvertime100(int musteringOrProductionCalculation, bool weekly100, int otResultNotHandled, List<IdsStempParTempRad> otResultRows)
        {
            var tempHandled = otResultNotHandled;
            if (weekly100)
            {
                otResultRows = HentOtRader(musteringOrProductionCalculation).Where(x => x.KategoriNr == 1 || (x.KategoriNr > 11 && x.KategoriNr < 16)).ToList();
            }
            else
            {
                otResultRows = HentOtRader(musteringOrProductionCalculation).Where(x => x.KategoriNr == 1 || (x.KategoriNr > 12 && x.KategoriNr < 16)).ToList();
            }

            handleOtCategory(CalculatorConstants.Category13_FinlandDaily100, tempHandled, false, otResultRows);
        }

        /// <summary>
        /// weeklyTotal is today's weekly-50 minutes plus the day before's. The step runs only when
        /// that sum equals WeeklyOt50Limit exactly. It then gives up to WeeklyOt50Limit minus
        /// today's weekly-50 minutes to Category22_Weekly100 and sets weekly100, which changes how
        /// both daily steps behave.
        /// </summary>
        private int handleSundayWeekly100(int musteringOrProductionCalculation, int weeklyTotal, int sundayWeekly, int otResultNotHandled, List<IdsStempParTempRad> otResultRows, ref bool weekly100)
        {
            var tempHandled = 0;
            if (weeklyTotal == CalculatorConstants.WeeklyOt50Limit)
            {
                var remainingLimit = CalculatorConstants.WeeklyOt50Limit - sundayWeekly;
                if (otResultNotHandled >= remainingLimit)
                {
                    tempHandled = remainingLimit;
                }
                else
                {
                    tempHandled = otResultNotHandled;
                }

                otResultRows = HentOtRader(musteringOrProductionCalculation).Where(x => x.KategoriNr == 1 || (x.KategoriNr > 11 && x.KategoriNr < 16)).ToList();
                handleOtCategory(CalculatorConstants.Category22_Weekly100, tempHandled, false, otResultRows);
                otResultNotHandled -= tempHandled;
                weekly100 = true;
            }

            return otResultNotHandled;
        }

        private int uof_finnWeeklyLordag()
        {
            var lordag = BerDato.AddDays(-1);
            var kategoriNr = CalculatorConstants.Category21_Weekly50;
            var kategoriAvspas = CalculatorConstants.Category25_Weekly50FreeTime;

            // Sums the job-0 minutes in categories 21 and 25 stored for the day before, giving 0
            // when that day has no entry.
            return (from d in _positionData.DagligResultatListe where d.Key == lordag select d.Value.Where(row => (row.KategoriNr == kategoriNr || row.KategoriNr == kategoriAvspas) && row.JobbNr == 0).Sum(r => r.DagligResultatResultatMin)).Sum();
        }

        /// <summary>
        /// Gives resultForCategory minutes to category, walking the rows in order. A row whose
        /// minutes fit is relabelled whole. The first row that is larger is split, and every later
        /// row becomes category 14. Example with rows of 60 and 90 minutes in one zone and 100 to
        /// assign: the first row takes the category and 40 remain. The second row is larger, so the
        /// first row, now a same-zone match, grows to 100, and the second row drops to 50 and keeps
        /// its own category.
        /// </summary>
        private void handleOtCategory(int category, int resultForCategory, bool merTid, List<IdsStempParTempRad> otResultRows)
        {
            // The switch maps each category to the Rekkefolge value set on relabelled and new
            // rows; categories it does not list get 0.
            var showSeparate = 0;
            switch (category)
            {
                case 11:
                    showSeparate = 1;
                    break;
                case 21:
                case 25:
                    showSeparate = 2;
                    break;
                case 22:
                case 26:
                    showSeparate = 3;
                    break;
                case 12:
                    showSeparate = 4;
                    break;
                case 13:
                    showSeparate = 5;
                    break;
                case 14:
                    showSeparate = 6;
                    break;
                default:
                    showSeparate = 0;
                    break;
            }

            var addOverflow = false;
            for (var i = 0; i < otResultRows.Count; i++)
            {
                var jobbNr = otResultRows[i].JobbNr;
                int berTidsTypeNr;
                // Part-time fill forces time type 20 on rows created here. The other callers keep
                // the row's own time type.
                if (merTid)
                {
                    berTidsTypeNr = 20;
                }
                else
                {
                    berTidsTypeNr = otResultRows[i].BerTidsTypeNr;
                }

                if (addOverflow)
                {
                    // Rows after the split only have their category changed to 14. Their minutes
                    // and Rekkefolge are left as they were.
                    otResultRows[i].KategoriNr = 14;
                    continue;
                }

                var zoneNmber = otResultRows[i].SoneNr;
                if (otResultRows[i].ResultatMin > resultForCategory)
                {
                    var existingResult = otResultRows.FirstOrDefault(x => x.KategoriNr == category && x.SoneNr == zoneNmber);
                    if (existingResult != null)
                    {
                        // The oversized row already carries the target category. It is trimmed to
                        // the assigned minutes, and the rest moves to a new category-14 row in the
                        // same zone.
                        if (existingResult == otResultRows[i])
                        {
                            if (existingResult.ResultatMin > resultForCategory)
                            {
                                _temporaryResultsList.Add(new IdsStempParTempRad(jobbNr, 14, (double)(existingResult.ResultatMin - resultForCategory) / 60, existingResult.ResultatMin - resultForCategory, berTidsTypeNr, 0, 0, 0,
                                    zoneNmber,
                                    0, 0, 0, 0, 0, showSeparate, existingResult.ResultatMin - resultForCategory, null));
                            }

                            existingResult.ResultatMin = resultForCategory;
                            existingResult.IkkeMultiplisert = resultForCategory;
                        }
                        else
                        {
                            // Moves the assigned minutes from the current row into the existing
                            // same-zone row of that category, keeping the total unchanged.
                            existingResult.ResultatMin += resultForCategory;
                            existingResult.IkkeMultiplisert += resultForCategory;
                            otResultRows[i].ResultatMin -= resultForCategory;
                            otResultRows[i].Resultat = otResultRows[i].ResultatMin / 60.0;
                            otResultRows[i].IkkeMultiplisert -= resultForCategory;
                        }

                        existingResult.Resultat = existingResult.ResultatMin / 60.0;
                        existingResult.Rekkefolge = showSeparate;
                    }
                    else
                    {
                        // No row of this category exists in the zone, so the assigned part is cut
                        // from the current row into a new row.
                        otResultRows[i].ResultatMin -= resultForCategory;
                        otResultRows[i].Resultat = otResultRows[i].ResultatMin / 60.0;
                        otResultRows[i].IkkeMultiplisert -= resultForCategory;
                        _temporaryResultsList.Add(new IdsStempParTempRad(jobbNr, category, (double)resultForCategory / 60, resultForCategory, berTidsTypeNr, 0, 0, 0, zoneNmber, 0, 0, 0, 0, 0, showSeparate,
                            0, null));
                    }

                    addOverflow = true;
                    continue;
                }

                otResultRows[i].KategoriNr = category;
                otResultRows[i].Rekkefolge = showSeparate;
                resultForCategory -= otResultRows[i].ResultatMin;
                // Stops once the assignment is used up exactly, so later rows keep their
                // categories and are not set to 14.
                if (resultForCategory == 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sums the job-0 Category20_ExtraTime minutes stored from this week's Monday to the day
        /// before. On a Monday the range is empty and the sum is 0.
        /// </summary>
        private int findMertidForWeek()
        {
            var numberOfDaysSinceLastMonday = findNumberOfDaysSinceLastMonday();

            var monday = BerDato.AddDays(numberOfDaysSinceLastMonday);
            var yesterday = BerDato.AddDays(-1);
            return
                (from d in _positionData.DagligResultatListe where d.Key >= monday && d.Key <= yesterday select d.Value.Where(row => row.KategoriNr == CalculatorConstants.Category20_ExtraTime && row.JobbNr == 0).Sum(r => r.DagligResultatResultatMin)).Sum();
        }

        /// <summary>
        /// Returns the day offset, 0 or negative, from the calculation date back to the Monday of
        /// its week, so the weekly range runs from that Monday to the day before.
        /// </summary>
        private int findNumberOfDaysSinceLastMonday()
        {
            // DayOfWeek.Sunday is 0, so Sunday and Saturday are listed separately. Wednesday gives
            // 1 - 3 = -2.
            switch (BerDato.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return -6;
                case DayOfWeek.Saturday:
                    return -5;
                default:
                    return (int)DayOfWeek.Monday - (int)BerDato.DayOfWeek;
            }
        }

        /// <summary>
        /// Same Monday-to-day-before range as findMertidForWeek, summing job-0 minutes in
        /// Category11_FinlandAdditionalTime and Category5_FinlandAdditionalTimeTimeOff together.
        /// </summary>
        private int findAdditionalForWeek()
        {
            var numberOfDaysSinceLastMonday = findNumberOfDaysSinceLastMonday();

            var monday = BerDato.AddDays(numberOfDaysSinceLastMonday);
            var yesterday = BerDato.AddDays(-1);

            return (from d in _positionData.DagligResultatListe
                    where d.Key >= monday && d.Key <= yesterday
                    select d.Value.Where(row => (row.KategoriNr == CalculatorConstants.Category11_FinlandAdditionalTime || row.KategoriNr == CalculatorConstants.Category5_FinlandAdditionalTimeTimeOff) && row.JobbNr == 0).Sum(r => r.DagligResultatResultatMin))
                .Sum();
        }
    }
}
