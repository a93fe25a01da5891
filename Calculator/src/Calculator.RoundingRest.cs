/*
 * Rounds a day's overtime and moves leftover minutes between result categories. The code works on
 * the daily result rows in _results.DagligResultat and the temporary per-row results in
 * _temporaryResultsList. GetRest takes the total overtime modulo a rounding step. The Subtract…
 * methods and DoSeparateRoundingOffForExtraHours then take that rest off the overtime, time-off or
 * extra-hours rows and add it to a transfer category through CreateResultOnTransferToCategory.
 * ue_avrund_res_totalot sums the day's overtime with uof_finnTotalOvertid and gets the rounded
 * total from avrundRes. It then passes the difference to uof_avrundingTotalOvertid, which spreads
 * it over the rows. When _doRoundingOffBeforeMultiplying is set and _country is not "sverige",
 * minutes are divided by the row factor before rounding and multiplied back afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;

namespace Calculator
{
    public partial class Calculator
    {
        // Holiday extra days on saturday (Advarsel - fridager med lønn)
        private const int HolidayExtraDaysCategory = 25;

        /// <summary>
        /// Moves up to rest minutes from one temporary row into transferToCategory and returns the
        /// rest still left (0 once it is fully covered). The amount moved is the smaller of rest
        /// and the row's result. It is taken from rowFoundForCategory when that exists and is
        /// always taken from the job's category 4 row through the Remove… helpers. When neither row
        /// exists, nothing changes and rest comes back unchanged.
        /// </summary>
        private int SubtractRestFromOvertimeToTimeOffExtra(int rest, int rowResult,
            IdsStempParTempRad currentRow, DagligResultatTabellCargo rowFoundForCategory, long jobId,
            int transferToCategory, double factor)
        {
            // A row whose ResultatMin is 0 may still carry a reset value in NullstiltRes.
            if (rowResult == 0)
            {
                // The value may not be multiplied if "avvike" with - use instead NullstiltRes (if it's negative)
                rowResult = currentRow.NullstiltRes;
            }

            if (rowResult == 0)
            {
                // Nothing to move from this row, so the caller's rest is returned untouched.
                return rest; // going in on the first iteration
            }

            // The category 4 row of the same job; it may be null, which
            // GetFactorUsedOnExistingResult reports through its out flag.
            var rowForOvertimeToTimeOff = _results.DagligResultat.FirstOrDefault(x =>
                x.JobbNr == jobId && x.KategoriNr == CalculatorConstants.Category4_OvertimeForTimeOff);

            double factorUsedOnExistingResult;
            bool resultRowForOvertimeToTimeOffExists;
            // The factor comes from the existing category 4 row, not from the factor argument, and
            // is never negative.
            GetFactorUsedOnExistingResult(rowForOvertimeToTimeOff, out factorUsedOnExistingResult,
                out resultRowForOvertimeToTimeOffExists);

            // Separate rounding needs all three conditions. With factor 0 the division below would
            // be skipped anyway. The (int) cast truncates, so 100 / 1.5 = 66.67 gives 66.
            bool roundSeparatelyBeforeMultiplying = factor > 0.0 && _doRoundingOffBeforeMultiplying &&
                                                    _country != "sverige";
            // Dividing by the factor turns the multiplied minutes back into plain minutes before
            // comparing with rest, so with factor 1.5 and rowResult 90 the value becomes 60.
            if (roundSeparatelyBeforeMultiplying)
            {
                // Convert to not multiplied 
                rowResult = (int) (rowResult / factor); // avoid floats with conversions and rounding
            }

            if (rowFoundForCategory != null)
            {
                // Daily result found for the category that is going to have the result transferred to it

                if (rowFoundForCategory.ReellTid == 0)
                {
                    // Stores the row's minutes before the first subtraction. Because it is only
                    // written while 0, later calls keep that first value.
                    rowFoundForCategory.ReellTid = rowFoundForCategory.DagligResultatResultatMin;
                }

                // The separate-rounding branches start from ReellTid rather than the current
                // minutes, so the new value is recomputed from the stored base.
                int rowFoundForCategoryResultMin = rowFoundForCategory.ReellTid;

                // The tranfer result is greater than the rest
                if (rowResult >= rest)
                {
                    // Subtract the rest only from the categoy that is going to have the result transferred to it
                    if (roundSeparatelyBeforeMultiplying)
                    {
                        // Takes rest off the plain minutes and multiplies back, rounding halves
                        // away from zero: ReellTid 100, rest 20, factor 1.5 gives 80 * 1.5 = 120.
                        rowFoundForCategory.DagligResultatResultatMin =
                            (int) Math.Round((rowFoundForCategoryResultMin - rest) * factor, 0,
                                MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // Without separate rounding, the minutes are already in the same unit as
                        // rest and are reduced directly.
                        rowFoundForCategory.DagligResultatResultatMin -= rest;
                    }

                    // Keeps the hours field in step with the minutes, for example 120 minutes
                    // become 2.0 hours.
                    rowFoundForCategory.DagligResultatResultat = rowFoundForCategory.DagligResultatResultatMin / 60.0;

                    // Create the result entry that is going to have the result transferred to it
                    CreateResultOnTransferToCategory(rest, jobId, transferToCategory);

                    // Subtract the value from category 4 (OT without pay - Overtidsuttak (med grunnlag i ...))
                    RemoveAllRestFromOvertimeToTimeOff(rest, rowForOvertimeToTimeOff, factorUsedOnExistingResult);

                    // The whole rest has been placed, so nothing is left for later rows.
                    return 0;
                }

                // The tranfer result is less than the rest

                // Subtract all the rest from the category that is going to have the result transferred to it
                if (roundSeparatelyBeforeMultiplying)
                {
                    // Same as above, but this row cannot cover the rest, so its whole rowResult is
                    // taken: ReellTid 100, rowResult 30, factor 1.5 gives 70 * 1.5 = 105.
                    rowFoundForCategory.DagligResultatResultatMin =
                        (int) Math.Round((rowFoundForCategoryResultMin - rowResult) * factor, 0,
                            MidpointRounding.AwayFromZero);
                }
                else
                {
                    // Subtracts the full row result in plain minutes.
                    rowFoundForCategory.DagligResultatResultatMin -= rowResult;
                }

                // Hours again follow the minutes after the change.
                rowFoundForCategory.DagligResultatResultat = rowFoundForCategory.DagligResultatResultatMin / 60.0;

                // The remainder carries over, for example rest 45 and rowResult 30 leave 15.
                rest -= rowResult;

                // Only the part this row could cover is created on the transfer category.
                CreateResultOnTransferToCategory(rowResult, jobId, transferToCategory);

                // Substract the value from category 4 (OT without pay - Overtidsuttak (med grunnlag i ...))
                RemovePartOfRestFromOvertimeToTimeOff(rowForOvertimeToTimeOff, rowResult, factorUsedOnExistingResult);
            }
            else
            {
                // With no target row and no category 4 row there is nothing to subtract from.
                if (!resultRowForOvertimeToTimeOffExists)
                {
                    return rest;
                }

                // Daily result not found for the category that is going to have the result transferred to it, but
                // there is a result for category 5/6/7/8 or 26, which means there can still be a result for category 
                // 25 (Holiday extra days on saturday - Advarsel - fridager med lønn)

                // Make the result that was calculated be the real result
                rowForOvertimeToTimeOff.DagligResultatResultat = rowForOvertimeToTimeOff.DagligResultatResultatMin / 60.0;

                // The tranfer result is greater than the rest
                if (rowResult >= rest)
                {
                    // Subtract all the rest from the result calculated (category 4)
                    RemoveAllRestFromOvertimeToTimeOff(rest, rowForOvertimeToTimeOff, factorUsedOnExistingResult);

                    // The transfer entry gets exactly rest minutes, matching what was removed from
                    // category 4.
                    CreateResultOnTransferToCategory(rest, jobId, transferToCategory);

                    // All of the rest was placed in this branch.
                    return 0;
                }

                // The tranfer result is less than the rest

                // Substract the value from calculated result on category 4 (OT without pay - Overtidsuttak (med grunnlag i ...))
                RemovePartOfRestFromOvertimeToTimeOff(rowForOvertimeToTimeOff, rowResult, factorUsedOnExistingResult);

                // Only rowResult is transferred here; the remaining rest is returned below.
                CreateResultOnTransferToCategory(rowResult, jobId, transferToCategory);
            }

            // Leftover rest after a partial move, or the unchanged rest when the branch above
            // moved nothing.
            return rest;
        }

        /// <summary>
        /// Same flow as SubtractRestFromOvertimeToTimeOffExtra, but without factors or category 4.
        /// The smaller of rest and rowResult is taken from rowFoundForCategory and created on
        /// transferToCategory. The method returns what is left of rest.
        /// </summary>
        private int SubtractRestFromOvertimeOrExtraHoursCategory(int rest, int rowResult,
            DagligResultatTabellCargo rowFoundForCategory, long jobId, int transferToCategory)
        {
            if (rowFoundForCategory == null)
            {
                // Without a daily row for this category there is nothing to take from, so rest is
                // returned whole.
                return rest; // No result found for the Rounding off limit
            }

            if (rowFoundForCategory.ReellTid == 0)
            {
                // Keeps the value from before the first subtraction, as the other rounding paths
                // do.
                rowFoundForCategory.ReellTid = rowFoundForCategory.DagligResultatResultatMin;
            }

            // The tranfer result is greater than the rest
            if (rowResult >= rest)
            {
                // Subtract the rest
                rowFoundForCategory.DagligResultatResultatMin -= rest;
                // Only the full-rest branch also lowers AvrundIkkeMultiplisert; the partial branch
                // below changes the result minutes only.
                rowFoundForCategory.AvrundIkkeMultiplisert -= rest;
                // Hours are derived from the new minutes, for example 45 minutes become 0.75.
                rowFoundForCategory.DagligResultatResultat = rowFoundForCategory.DagligResultatResultatMin / 60.0;

                // The transfer entry receives exactly the minutes removed above.
                CreateResultOnTransferToCategory(rest, jobId, transferToCategory);

                // Rest fully covered by this row.
                return 0;
            }

            // The tranfer result is less than the rest

            // Subtract all the rest
            rowFoundForCategory.DagligResultatResultatMin -= rowResult;
            // Hours stay in step after removing the whole row result.
            rowFoundForCategory.DagligResultatResultat = rowFoundForCategory.DagligResultatResultatMin / 60.0;

            // For example, rest 40 and rowResult 25 leave 15 for the caller.
            rest -= rowResult;

            // Only the part this row covered is transferred.
            CreateResultOnTransferToCategory(rowResult, jobId, transferToCategory);

            // Remaining rest, always positive here because rowResult was smaller than rest.
            return rest;
        }

        /// <summary>
        /// Covers the paid overtime-to-time-off categories (5 to 8).
        /// IsPaidOvertime covers the paid overtime categories 11 to 14.
        /// </summary>
        private bool IsOvertimeToTimeOffExtraCategory(int category)
        {
            // Overtidsuttak 50%, 70%, 100%, 120%
            return category == CalculatorConstants.Category5_OvertimeOffExtra50 || category == CalculatorConstants.Category6_OvertimeTimeOffExtra100 ||
                category == CalculatorConstants.Category7_OvertimeTimeOffExtra133 || category == CalculatorConstants.Category8_OvertimeTimeOffExtra200;
        }

        private bool IsPaidOvertime(int category)
        {
            // Category 4 and the weekly categories 21 and 22 return false here, even though
            // uof_finnTotalOvertid counts them as overtime.
            return category == CalculatorConstants.Category11_Overtime50 ||
                   category == CalculatorConstants.Category12_Overtime100 ||
                   category == CalculatorConstants.Category13_Overtime133 ||
                   category == CalculatorConstants.Category14_Overtime200;
        }

        /// <summary>
        /// Reports whether the category 4 row exists and which factor it carries. The factor is 0
        /// when the row is missing or its Faktor is negative. A 0 factor sends the Remove… helpers
        /// to their plain-subtraction branch.
        /// </summary>
        private static void GetFactorUsedOnExistingResult(DagligResultatTabellCargo rowForOvertimeToTimeOff,
            out double factorUsedOnExistingResult, out bool resultRowForOvertimeToTimeOffExists)
        {
            factorUsedOnExistingResult = 0.0;

            // Callers use this flag instead of checking the row for null themselves.
            resultRowForOvertimeToTimeOffExists = rowForOvertimeToTimeOff != null;

            // Now extract the factor (faktor) from the rowForOvertimeToTimeOff 
            if (resultRowForOvertimeToTimeOffExists)
            {
                factorUsedOnExistingResult = rowForOvertimeToTimeOff.Faktor;
                if (factorUsedOnExistingResult < 0)
                {
                    // A negative stored factor is treated as no factor at all.
                    factorUsedOnExistingResult = 0.0;
                }
            }
        }

        /// <summary>
        /// Takes part of a rest off the category 4 row. With a positive factor and rounding before
        /// multiplying, the plain minutes are multiplied by the factor and rounded away from zero:
        /// 30 minutes at 1.5 remove 45. Otherwise the minutes and AvrundIkkeMultiplisert both lose
        /// the plain amount. Unlike RemoveAllRestFromOvertimeToTimeOff, this does not check
        /// _noRoundingOffCategory4.
        /// </summary>
        private void RemovePartOfRestFromOvertimeToTimeOff(DagligResultatTabellCargo rowForOvertimeToTimeOff,
            int restResultMultiplied, double factorUsedOnResult)
        {
            if (factorUsedOnResult > 0.0 && _doRoundingOffBeforeMultiplying)
            {
                // Read before the subtraction so the new value is the original minus the
                // multiplied amount.
                int originalValue = rowForOvertimeToTimeOff.DagligResultatResultatMin;

                // Convert back to not multiplied value
                int resultNotMultiplied =
                    (int) Math.Round((restResultMultiplied * factorUsedOnResult), 0, MidpointRounding.AwayFromZero);

                // Substract all the result calculated from category 4 (OT without pay - Overtidsuttak (med grunnlag i ...))
                rowForOvertimeToTimeOff.DagligResultatResultatMin = originalValue - resultNotMultiplied;
            }
            else
            {
                // Subtract the value from category 4 (OT without pay - Overtidsuttak (med grunnlag i ...))
                rowForOvertimeToTimeOff.DagligResultatResultatMin -= restResultMultiplied;

                // Substract the value from not multiplied value (AvrundIkkeMultiplisert)
                rowForOvertimeToTimeOff.AvrundIkkeMultiplisert -= restResultMultiplied;
            }

            // Hours follow the changed minutes in both branches.
            rowForOvertimeToTimeOff.DagligResultatResultat = rowForOvertimeToTimeOff.DagligResultatResultatMin / 60.0;
        }


        /// <summary>
        /// Adds result minutes (and result / 60.0 hours) to the transfer category through
        /// CreateDailyResultEntry. A category of 0 or below means no transfer;
        /// FindTransferToCategory returns 0 in that case.
        /// </summary>
        private void CreateResultOnTransferToCategory(int result, long jobId, int transferToCategory)
        {
            // Create the result entry that result is going to have the result transferred to it
            if (transferToCategory <= 0)
            {
                // No transfer target, so no entry is created.
                return;
            }

            // If it is not 0, both 0800 and 0802 mustbe created
            if (jobId == 0)
            {
                // For job 0 the transfer category entry is created with int.MinValue in the same
                // argument position where the Satslonn entry below passes 0.
                CreateDailyResultEntry(0, transferToCategory, result / 60.0, result, false, 0.0, 0, false, false,
                    int.MinValue,
                    _results);
                // Job 0 also gets a matching entry of the same size on Kategorier.Satslonn.
                CreateDailyResultEntry(0, (int) Kategorier.Satslonn, result / 60.0, result, false, 0.0, 0, false, false,
                    0,
                    _results);
            }
            else
            {
                // For other jobs, only a single entry is created, and none at all when the target
                // is VakttidFerie.
                if (transferToCategory != (int) Kategorier.VakttidFerie)
                {
                    // For a job other than 0, no Satslonn entry is created.
                    CreateDailyResultEntry(jobId, transferToCategory, result / 60.0, result, false, 0.0, 0, false, false,
                        int.MinValue,
                        _results);
                }
            }
        }

        /// <summary>
        /// Takes the whole rest off the category 4 row, unless _noRoundingOffCategory4 is set, in
        /// which case the row is left untouched.
        /// </summary>
        private void RemoveAllRestFromOvertimeToTimeOff(int rest, DagligResultatTabellCargo rowForOvertimeToTimeOff,
            double factorUsedOnResult)
        {
            if (_noRoundingOffCategory4)
            {
                // Category 4 is excluded from rounding, so its minutes stay as they are.
                return;
            }

            // Example: rest 20 at factor 1.5 removes Math.Round(30.0) = 30 minutes. A result
            // ending in .5 rounds away from zero, so 15 at 1.5 removes 23.
            if (factorUsedOnResult > 0.0 && _doRoundingOffBeforeMultiplying)
            {
                // Convert back to non multiplied
                int resultNotMultiplied =
                    (int) Math.Round((rest * factorUsedOnResult), 0, MidpointRounding.AwayFromZero);

                // Substract all the value from category 4 (OT without pay - Overtidsuttak (med grunnlag i ...))
                rowForOvertimeToTimeOff.DagligResultatResultatMin -= resultNotMultiplied;
            }
            else
            {
                // Subtract the value from category 4 (OT without pay - Overtidsuttak (med grunnlag i ...))
                rowForOvertimeToTimeOff.DagligResultatResultatMin -= rest;

                // Substract the value from not multiplied value (AvrundIkkeMultiplisert)
                rowForOvertimeToTimeOff.AvrundIkkeMultiplisert -= rest;
            }

            // Hours are recomputed from the minutes after either branch.
            rowForOvertimeToTimeOff.DagligResultatResultat = rowForOvertimeToTimeOff.DagligResultatResultatMin / 60.0;
        }

        /// <summary>
        /// Picks temporary rows by job sign: 0 keeps JobbNr 0, 1 keeps positive jobs and 2 keeps
        /// negative jobs. Rows come newest zone first, then by Rekkefolge and KategoriNr, all
        /// descending. Any other value returns null.
        /// </summary>
        private List<IdsStempParTempRad> GetSortedRowsForJobType(int musteringCostCenterOrProduction)
        {
            // Stays null for job-type values other than 0, 1 and 2.
            List<IdsStempParTempRad> sortedList = null;
            switch (musteringCostCenterOrProduction)
            {
                case 0: // mustering/missing
                    // Job 0 rows only. The descending sort overrides the zone order of
                    // GetAllRowsOrderedByZone, so the last zone comes first.
                    sortedList = _temporaryResultsList.GetAllRowsOrderedByZone().FindAll(x => x.JobbNr == 0)
                        .OrderByDescending(x => x.SoneNr)
                        .ThenByDescending(x => x.Rekkefolge)
                        .ThenByDescending(x => x.KategoriNr).ToList();
                    break;
                case 1: // cost center
                    // Rows with a positive job number, sorted the same way.
                    sortedList = _temporaryResultsList.GetAllRowsOrderedByZone().FindAll(x => x.JobbNr > 0)
                        .OrderByDescending(x => x.SoneNr)
                        .ThenByDescending(x => x.Rekkefolge)
                        .ThenByDescending(x => x.KategoriNr).ToList();
                    break;
                case 2: // production
                    // Rows with a negative job number, sorted the same way.
                    sortedList = _temporaryResultsList.GetAllRowsOrderedByZone().FindAll(x => x.JobbNr < 0)
                        .OrderByDescending(x => x.SoneNr)
                        .ThenByDescending(x => x.Rekkefolge)
                        .ThenByDescending(x => x.KategoriNr).ToList();
                    break;
                // Unknown job type: the null list is returned.
                default:
                    break;
            }

            // May be null, per the default branch above.
            return sortedList;
        }

        /// <summary>
        /// Rebuilds the category 4 result of job 0 from its unmultiplied parts. This only happens
        /// when that row's factor equals the wage group's FactorForOt1. It sums IkkeMultiplisert
        /// over the temporary category 4 rows of job 0 with that same factor, and overwrites the
        /// stored minutes when the sum times the factor differs from them.
        /// </summary>
        private void CheckThatMultiplyingWasCorrect()
        {
            // When time off has been taken, category 4 is left as calculated.
            if (_hasTakenTimeOff)
            {
                // Dont perform multiplying check in this case
                return;
            }

            // Only the job 0 row is checked; cost center and production rows are not touched.
            DagligResultatTabellCargo rowForCategory4 = _results.DagligResultat.FirstOrDefault(x =>
                x.JobbNr == 0 && x.KategoriNr == CalculatorConstants.Category4_OvertimeForTimeOff);

            if (rowForCategory4 == null)
            {
                // No result row for overtime without pay computed
                return;
            }

            // A factor of 0 or below means the row was not multiplied.
            double factorOnOt4 = rowForCategory4.Faktor;

            // Nothing to compare against without a positive factor.
            if (factorOnOt4 <= 0)
            {
                // No multiplying to check
                return;
            }

            // The check runs only when category 4 uses the same factor as the first overtime
            // level.
            double factorOnOt1 = _wageGroup.FactorForOt1;

            // Only check the first tranfered time towards category 4 (0802+92%)
            if (factorOnOt4 == factorOnOt1)
            {
                // Sum of unmultiplied minutes from the matching temporary rows.
                int sumDone = 0;
                // Only do for job 0
                foreach (IdsStempParTempRad currentRow in _temporaryResultsList)
                {
                    // The exact double comparison only picks rows whose factor is identical to the
                    // row's factor.
                    if (currentRow.JobbNr == 0 && currentRow.KategoriNr == CalculatorConstants.Category4_OvertimeForTimeOff &&
                        currentRow.Faktor == factorOnOt4)
                    {
                        // Uses IkkeMultiplisert, the value before the factor was applied.
                        sumDone += currentRow.IkkeMultiplisert;
                    }
                }

                // With no matching minutes, the stored result is kept.
                if (sumDone > 0)
                {
                    // The stored multiplied minutes to compare with.
                    int correctResult = rowForCategory4.DagligResultatResultatMin;

                    // The comparison truncates while the correction rounds away from zero. For
                    // example, sumDone 40 at factor 1.5 expects 60, so a stored 59 becomes 60.
                    if ((int) (sumDone * factorOnOt4) != correctResult)
                    {
                        // Found error needs to be corrected
                        rowForCategory4.DagligResultatResultatMin =
                            (int) Math.Round((sumDone * factorOnOt4), 0, MidpointRounding.AwayFromZero);

                        // Set DagligResultatResultat too (the main field used from this code on is DagligResultatResultatMin)
                        rowForCategory4.DagligResultatResultat = rowForCategory4.DagligResultatResultatMin / 60.0;
                    }
                }
            }
        }

        /// <summary>
        /// Each pair of categories of the same level (5 with 11, up to 8 with 14) shares one target
        /// category. The extra-hours category maps to MertidOvertil; anything else returns 0, which
        /// means no transfer.
        /// </summary>
        private static int FindTransferToCategory(RoundingOffCargo roundingOffCargo, int extraHoursCategory,
            int category)
        {
            // Categories 5 and 11, 6 and 12, 7 and 13, and 8 and 14 each fall through to one
            // shared target.
            switch (category)
            {
                case CalculatorConstants.Category5_OvertimeOffExtra50: // overtidsuttak med lønn (Advarsel - Overtidsuttak 50%)
                case CalculatorConstants.Category11_Overtime50:
                    return roundingOffCargo.Ot1Overtil;
                case CalculatorConstants.Category6_OvertimeTimeOffExtra100: // overtidsuttak med lønn (Advarsel - Overtidsuttak 70%)
                case CalculatorConstants.Category12_Overtime100:
                    return roundingOffCargo.Ot2Overtil;
                case CalculatorConstants.Category7_OvertimeTimeOffExtra133: // overtidsuttak med lønn (Advarsel - Overtidsuttak 100%)
                case CalculatorConstants.Category13_Overtime133:
                    return roundingOffCargo.Ot3Overtil;
                case CalculatorConstants.Category8_OvertimeTimeOffExtra200: // overtidsuttak med lønn (Advarsel - Overtidsuttak 120%)
                case CalculatorConstants.Category14_Overtime200:
                    return roundingOffCargo.Ot4Overtil;
                default:
                    // The extra-hours category is only reached here, after categories 5 to 8 and
                    // 11 to 14 have been ruled out.
                    if (category == extraHoursCategory)
                    {
                        return roundingOffCargo.MertidOvertil;
                    }
                    else
                    {
                        // Zero makes CreateResultOnTransferToCategory skip the transfer.
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Returns totalOvertime modulo the rounding step. For example, a total of 100 with a
        /// 30-minute step gives divided 3 and rest 10. Integer division truncates toward zero, so a
        /// total of -100 would give -10.
        /// </summary>
        private int GetRest(int totalOvertime, RoundingOffCargo roundingOffCargo)
        {
            // Only the time-of-day part of BerAvrOvertid counts; 00:15 becomes a 15-minute step
            // and the date is ignored.
            int splitByAmount = (int) roundingOffCargo.BerAvrOvertid.TimeOfDay.TotalMinutes;

            if (splitByAmount == 0)
            {
                // A zero step means no rounding, and it also avoids dividing by zero.
                return 0;
            }

            int divided = totalOvertime / splitByAmount;
            return totalOvertime - (divided * splitByAmount);
        }

        /// <summary>
        /// Rounds extra hours on their own. The rest of totalOvertime over the rounding step is
        /// moved, row by row, from the extra-hours daily results into MertidOvertil until the rest
        /// is covered. Rows come from GetExtraHoursRowForJobType for the given job type.
        /// </summary>
        void DoSeparateRoundingOffForExtraHours(int totalOvertime, RoundingOffCargo roundingOffCargo,
            int musteringCostCenterOrProduction, int extraHoursCategory)
        {
            if (totalOvertime <= 0)
            {
                // No overtime, no rounding.
                return;
            }

            // Example: total 100 with a 30-minute step gives a rest of 10 to move.
            int rest = GetRest(totalOvertime, roundingOffCargo);

            if (rest <= 0)
            {
                // The total is already a whole number of steps.
                return;
            }

            // Extra hours always transfer to MertidOvertil here, not through
            // FindTransferToCategory.
            int transferToCategory = roundingOffCargo.MertidOvertil;

            foreach (IdsStempParTempRad currentRow in
                GetExtraHoursRowForJobType(musteringCostCenterOrProduction, extraHoursCategory))
            {
                // Each temporary row's minutes bound how much can be moved from it.
                int rowResult = currentRow.ResultatMin;
                long jobId = currentRow.JobbNr;

                // Matches the first daily row for the same job in any of the three extra-hours
                // categories, so several temporary rows can hit the same daily row.
                DagligResultatTabellCargo rowFoundForCategory =
                    _results.DagligResultat.FirstOrDefault(x =>
                        x.JobbNr == jobId &&
                        (x.KategoriNr == extraHoursCategory ||
                         x.KategoriNr == _extraHoursCategoryUsedBeforeWorkingHours ||
                         x.KategoriNr == _extraHoursCategoryUsedAfterWorkingHours));

                if (rowFoundForCategory != null)
                {
                    // Strictly greater: a row equal to the rest goes through the partial branch
                    // below and leaves rest at 0.
                    if (rowResult > rest)
                    {
                        if (rowFoundForCategory.ReellTid == 0)
                        {
                            // Stores the minutes from before the first change; this branch is the
                            // only place in this method that sets ReellTid.
                            rowFoundForCategory.ReellTid = rowFoundForCategory.DagligResultatResultatMin;
                        }

                        // Example: a daily row with 50 minutes and rest 20 drops to 30, and 20 is
                        // transferred.
                        rowFoundForCategory.DagligResultatResultatMin -= rest;
                        rowFoundForCategory.DagligResultatResultat =
                            rowFoundForCategory.DagligResultatResultatMin / 60.0;
                        CreateResultOnTransferToCategory(rest, jobId, transferToCategory);
                        // The rest is fully placed, so the remaining rows are not visited.
                        return;
                    }

                    // This row cannot cover the rest, so its whole result is removed.
                    rowFoundForCategory.DagligResultatResultatMin -= rowResult;
                    rowFoundForCategory.DagligResultatResultat =
                        rowFoundForCategory.DagligResultatResultatMin / 60.0;

                    // For example, rest 20 with a 12-minute row leaves 8 for the next row.
                    rest = rest - rowResult;
                    // Transfers only what this row gave up.
                    CreateResultOnTransferToCategory(rowResult, jobId, transferToCategory);
                }
            }
        }

        /// <summary>
        /// Filters the zone-ordered temporary rows down to the three extra-hours categories for one
        /// job type: 0 for job 0, 1 for positive jobs, 2 for negative jobs. Where keeps the order
        /// of GetAllRowsOrderedByZone and runs lazily when the caller iterates. Any other job type
        /// returns null.
        /// </summary>
        IEnumerable<IdsStempParTempRad> GetExtraHoursRowForJobType(int musteringCostCenterOrProduction, int extraHoursCategory)
        {
            // Source list in zone order; the filters below keep that order.
            List<IdsStempParTempRad> dayResults = _temporaryResultsList.GetAllRowsOrderedByZone();
            // Stays null for unknown job types.
            IEnumerable<IdsStempParTempRad> extraList = null;
            switch (musteringCostCenterOrProduction)
            {
                case 0: // mustering/missing
                    // Job 0 rows in the passed category or in either before-hours or after-hours
                    // extra-hours category.
                    extraList = dayResults.Where(x =>
                        (x.KategoriNr == extraHoursCategory ||
                         x.KategoriNr == _extraHoursCategoryUsedBeforeWorkingHours ||
                         x.KategoriNr == _extraHoursCategoryUsedAfterWorkingHours) && x.JobbNr == 0);
                    break;
                case 1: // cost center
                    // Same categories for positive job numbers.
                    extraList = dayResults.Where(x =>
                        (x.KategoriNr == extraHoursCategory ||
                         x.KategoriNr == _extraHoursCategoryUsedBeforeWorkingHours ||
                         x.KategoriNr == _extraHoursCategoryUsedAfterWorkingHours) &&
                        x.JobbNr > 0);
                    break;
                case 2: // production
                    // Same categories for negative job numbers.
                    extraList = dayResults.Where(x =>
                        (x.KategoriNr == extraHoursCategory ||
                         x.KategoriNr == _extraHoursCategoryUsedBeforeWorkingHours ||
                         x.KategoriNr == _extraHoursCategoryUsedAfterWorkingHours) &&
                        x.JobbNr < 0);
                    break;
                default:
                    break;
            }

            // A deferred query, so the extra-hours fields are read when it is enumerated.
            return extraList;
        }

        /// <summary>
        /// Rounds the whole day's overtime at most twice: once for mustering (and cost center) and
        /// once for production, each with its own rounding rule. For each, the total comes from
        /// uof_finnTotalOvertid and avrundRes returns the rounded value. The signed difference goes
        /// to uof_avrundingTotalOvertid. For example, if avrundRes returns 90 for a total of 100,
        /// -10 is passed.
        /// </summary>
        void ue_avrund_res_totalot(bool mSkjemaTotalAvr, RoundingOffCargo avrundingsRegelMonst,
            bool pSkjemaTotalAvr, RoundingOffCargo avrundingsRegelProd)
        {
            #region Beregning med utgangspunkt i hele dagen, kjøres alltid for hele dagen

            #region Monstring/kostnadsbærer

            // Mustering and cost center rounding runs only when its rule asks for total rounding.
            if (mSkjemaTotalAvr)
            {
                // Rounding step in minutes, taken from the time of day only.
                int berAvrOvertid = (int) avrundingsRegelMonst.BerAvrOvertid.TimeOfDay.TotalMinutes;
                int berAvrOvertidGrense =
                    (int) avrundingsRegelMonst.BerAvrOvertidGrense.TimeOfDay.TotalMinutes;
                // ResultatMetode 1 selects the zone-change path in uof_avrundingTotalOvertid; any
                // other value uses the plain one.
                bool join = false;
                if (avrundingsRegelMonst.ResultatMetode == 1)
                {
                    // bryt = false
                    join = true;
                }

                // Total overtime of job 0.
                int totalOvertimeMonst = uof_finnTotalOvertid(false);
                // Rounded total, computed by avrundRes from the step and its limit.
                int skalAvrundes = avrundRes(totalOvertimeMonst, berAvrOvertid, berAvrOvertidGrense);

                // A positive difference adds minutes and a negative one removes them; 0 makes the
                // call return at once.
                uof_avrundingTotalOvertid(skalAvrundes - totalOvertimeMonst, join, 0);

                if (_usesCostCenter)
                {
                    // Cost centers get the same difference, computed from the job 0 total, applied
                    // to job type -1.
                    uof_avrundingTotalOvertid(skalAvrundes - totalOvertimeMonst, join, -1);
                }
            }

            #endregion

            #region Produksjon

            // Production rounding runs only when production is in use and its own rule asks for
            // total rounding.
            if (_usesProduction)
            {
                if (pSkjemaTotalAvr) //produksjon
                {
                    // The production rule supplies its own step and limit.
                    int berAvrOvertid = (int) avrundingsRegelProd.BerAvrOvertid.TimeOfDay.TotalMinutes;
                    int berAvrOvertidGrense =
                        (int) avrundingsRegelProd.BerAvrOvertidGrense.TimeOfDay.TotalMinutes;
                    // Same meaning as join above: ResultatMetode 1 selects zone-change rounding.
                    bool soneSkifte = false;
                    if (avrundingsRegelProd.ResultatMetode == 1)
                        soneSkifte = true;

                    // Passing true sums the rows with a positive job number.
                    int totalOvertime = uof_finnTotalOvertid(true);
                    int skalAvrundes = avrundRes(totalOvertime, berAvrOvertid, berAvrOvertidGrense);

                    // The difference is applied to job type 1.
                    uof_avrundingTotalOvertid(skalAvrundes - totalOvertime, soneSkifte, 1);
                }
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// Sums the overtime minutes of one job group: JobbNr greater than 0 when prodberegning is
        /// true, otherwise JobbNr 0. Only categories 4, 11 to 14, 21 and 22 count. Category 4 is
        /// replaced by the job 0 rows of categories 5 to 8 when _doRoundingOffBeforeMultiplying is
        /// set.
        /// </summary>
        int uof_finnTotalOvertid(bool prodberegning)
        {
            // Running total in minutes; 0 when no row matches.
            int result = 0;
            // Reused across loop iterations for the category 5 to 8 lookups.
            DagligResultatTabellCargo ArDag = null;

            List<DagligResultatTabellCargo> lArDagResults;

            if (prodberegning)
            {
                // Rows with a positive job number.
                lArDagResults = _results.DagligResultat.Where(x => x.JobbNr > 0).ToList();
            }
            else
            {
                // Job 0 rows only.
                lArDagResults = _results.DagligResultat.Where(x => x.JobbNr == 0).ToList();
            }

            foreach (DagligResultatTabellCargo dagligResultatTabell in lArDagResults)
            {
                // Every other category adds nothing to the total.
                switch (dagligResultatTabell.KategoriNr)
                {
                    case CalculatorConstants.Category4_OvertimeForTimeOff: // 4 Advarsel - OT uten tillegg (med grunnlag i ordinær tid)
                    case CalculatorConstants.Category11_Overtime50: // 11
                    case CalculatorConstants.Category12_Overtime100: // 12
                    case CalculatorConstants.Category13_Overtime133: // 13
                    case CalculatorConstants.Category14_Overtime200: // 14
                    case CalculatorConstants.Category21_Weekly50: // 21 Advarsel - Modifisert tid
                    case CalculatorConstants.Category22_Weekly100: // 22 Advarsel - Modifisert tid ikke overtid
                        // When rounding before multiplying, category 4 is counted through categories
                        // 5 to 8 of job 0, divided back by their factor, instead of using
                        // category 4's own multiplied value. For example, 90 minutes at factor 1.5
                        // counts as 60.
                        if (dagligResultatTabell.KategoriNr == CalculatorConstants.Category4_OvertimeForTimeOff &&
                            _doRoundingOffBeforeMultiplying)
                        {
                            // For the computing with doRoundingOffBeforeMultiplying to be correct, receive ar_dag (daily result) 
                            // from category 5/6/7/8 and NOT from category 4
                            bool result4Found = false;
                            // Loops over the consecutive category numbers from 5 through 8.
                            for (int ot = CalculatorConstants.Category5_OvertimeOffExtra50; ot <= CalculatorConstants.Category8_OvertimeTimeOffExtra200; ++ot)
                            {
                                if (prodberegning)
                                {
                                    // In production mode the lookup still reads job 0 rows but
                                    // skips those with 0 or negative minutes.
                                    ArDag = _results.DagligResultat.FirstOrDefault(x =>
                                        x.KategoriNr == ot && x.JobbNr == 0 && x.DagligResultatResultatMin > 0);
                                }
                                else
                                {
                                    // In mustering mode the first job 0 row is taken whatever its
                                    // minutes.
                                    ArDag = _results.DagligResultat.FirstOrDefault(x =>
                                        x.KategoriNr == ot && x.JobbNr == 0);
                                }

                                if (ArDag != null)
                                {
                                    // One matching row is enough to skip the ReellTid fallback
                                    // below.
                                    result4Found = true;
                                    // A positive factor means the stored minutes are multiplied.
                                    double factor = ArDag.Faktor;
                                    if (factor > 0.0)
                                    {
                                        if (_country != "sverige")
                                        {
                                            // Rounding halves away from zero, so 100 minutes at
                                            // 1.5 (66.67) count as 67.
                                            result += (int) Math.Round((ArDag.DagligResultatResultatMin / factor), 0,
                                                MidpointRounding.AwayFromZero);
                                        }
                                        else
                                        {
                                            // For "sverige" the multiplied minutes are counted as
                                            // stored.
                                            result += ArDag.DagligResultatResultatMin;
                                        }
                                    }
                                    else
                                    {
                                        // An unmultiplied row counts as it stands.
                                        result += ArDag.DagligResultatResultatMin;
                                    }
                                }
                            }

                            // If no result was found for the other 5/6/7/8 categories, take the one for each 4 that is looped through
                            if (!result4Found)
                            {
                                // If no category 5 to 8 row exists, ReellTid of category 4 is
                                // used. This stays 0 if ReellTid was never set.
                                result += dagligResultatTabell.ReellTid;
                            }
                        }
                        else
                        {
                            // All other counted categories add their current minutes.
                            result = result + dagligResultatTabell.DagligResultatResultatMin;
                        }

                        // Ends the case for the counted categories.
                        break;
                    default:
                        break;
                }
            }

            // Sum in minutes, ready to compare with the value from avrundRes.
            return result;
        }

        /// <summary>
        /// Applies a rounding difference (skalAvrundes, positive or negative) to the temporary rows
        /// of one job type. A positive difference goes whole to the first eligible row, through
        /// uof_avrundSoneSkifte when soneSkifte is set or uof_lagAvrundingResultat otherwise. A
        /// negative difference also goes whole to the first eligible row that can absorb it.
        /// Smaller rows are emptied and the difference shrinks by their minutes before the next row
        /// is tried.
        /// </summary>
        void uof_avrundingTotalOvertid(int skalAvrundes, bool soneSkifte, int monstprod)
        {
            if (skalAvrundes == 0)
            {
                // No difference, no change.
                return;
            }

            // Found only for job type 0; for other job types it stays null.
            DagligResultatTabellCargo resultOvertimeWithoutPay = null;
            if (monstprod == 0)
            {
                // Overtidsuttak uten lønn (pga of statisk tid) (Advarsel - Overtidsuttak grunnlag tom tilgj.tid) (4)
                resultOvertimeWithoutPay = _results.DagligResultat
                    .FirstOrDefault(x =>
                        x.JobbNr == 0 && x.KategoriNr == CalculatorConstants.Category4_OvertimeForTimeOff);
            }

            // Default order is last zone, then highest Rekkefolge and KategoriNr first, so
            // rounding hits the latest overtime.
            List<IdsStempParTempRad> avrundList = _temporaryResultsList.GetAllRowsForJobType(monstprod)
                .OrderByDescending(x => x.SoneNr)
                .ThenByDescending(x => x.Rekkefolge)
                .ThenByDescending(x => x.KategoriNr).ToList();

            // When overtime is only before working hours and not separate, the order is reversed
            // so the earliest rows are used first.
            if (!_adskilt && _overtimeBeforeWorkingHours && !_overtimeAfterWorkingHours)
            {
                avrundList = _temporaryResultsList.GetAllRowsForJobType(monstprod)
                    .OrderBy(x => x.SoneNr)
                    .ThenBy(x => x.Rekkefolge)
                    .ThenBy(x => x.KategoriNr).ToList();
            }

            // Stops at the first row that takes the whole difference; otherwise every row is
            // visited.
            foreach (IdsStempParTempRad item in avrundList)
            {
                int kategoriNr = item.KategoriNr;
                // Working copy of the row's minutes; it may be divided by the factor below.
                int dagligResultatResultat = item.ResultatMin;
                long jobbNr = item.JobbNr;
                double faktor = item.Faktor;

                // The matching daily row for the same job and category; it may be null.
                DagligResultatTabellCargo TimeResult = _results.DagligResultat
                    .FirstOrDefault(x => x.JobbNr == jobbNr && x.KategoriNr == kategoriNr);

                if (kategoriNr == CalculatorConstants.Category4_OvertimeForTimeOff) // 4
                {
                    // Category 4 takes part only when it has minutes, the last overtime code
                    // resets (OtNullstill 1), its factor is positive, rounding happens before
                    // multiplying, and the country is not "sverige".
                    if (dagligResultatResultat > 0 &&
                        (_lastUsedOvertimeCode.OtNullstill == 1 && faktor > 0 && _doRoundingOffBeforeMultiplying) &&
                        _country != "sverige")
                    {
                        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 75 /
                        // 1.5 = 50, while 5 / 2.0 = 2.5 gives 2.
                        dagligResultatResultat = Convert.ToInt32(dagligResultatResultat / faktor);

                        // Overtidsuttak uten lønn (med grunnlag i ordinær tid avrundet)
                        if (skalAvrundes > 0)
                        {
                            // Only a positive difference is handled for category 4; a negative one
                            // goes on to the checks below.
                            if (soneSkifte)
                            {
                                int soneNr = item.SoneNr;
                                uof_avrundSoneSkifte(soneNr, skalAvrundes, jobbNr, TimeResult, kategoriNr,
                                    faktor);
                                // Only one row receives a positive difference.
                                return;
                            }
                            else
                            {
                                uof_lagAvrundingResultat(kategoriNr, skalAvrundes, faktor, TimeResult,
                                    resultOvertimeWithoutPay);
                                // As above, the first qualifying category 4 row ends the run.
                                return;
                            }
                        }
                    }
                }

                // Time-off-with-pay categories 5 to 8, holiday extra days (25) and
                // UtbetalersOvertidEkstra share one path.
                if (kategoriNr == CalculatorConstants.Category5_OvertimeOffExtra50 || kategoriNr == CalculatorConstants.Category6_OvertimeTimeOffExtra100 ||
                    kategoriNr == CalculatorConstants.Category7_OvertimeTimeOffExtra133 || kategoriNr == CalculatorConstants.Category8_OvertimeTimeOffExtra200 ||
                    kategoriNr == HolidayExtraDaysCategory || kategoriNr == (int) Kategorier.UtbetalersOvertidEkstra)
                {
                    // Without a daily row there is nothing to adjust, so the row is skipped.
                    if (TimeResult != null)
                    {
                        if (dagligResultatResultat == 0)
                        {
                            // Falls back to the reset value, as in
                            // SubtractRestFromOvertimeToTimeOffExtra.
                            dagligResultatResultat = item.NullstiltRes;
                        }

                        if (dagligResultatResultat == 0)
                        {
                            // If the result is still zero, go to next row
                            continue;
                        }

                        if (TimeResult.ReellTid == 0)
                        {
                            // Keeps the minutes from before rounding, set once while 0.
                            TimeResult.ReellTid = TimeResult.DagligResultatResultatMin;
                        }

                        // Same condition as roundSeparatelyBeforeMultiplying in
                        // SubtractRestFromOvertimeToTimeOffExtra.
                        if (faktor > 0 && _doRoundingOffBeforeMultiplying && _country != "sverige")
                        {
                            // Plain minutes for comparing with the difference, for example 90 at
                            // 1.5 gives 60.
                            dagligResultatResultat = Convert.ToInt32(dagligResultatResultat / faktor);

                            // Positive difference: the first eligible row takes all of it.
                            if (skalAvrundes > 0)
                            {
                                if (soneSkifte)
                                {
                                    int soneNr = item.SoneNr;
                                    uof_avrundSoneSkifte(soneNr, skalAvrundes, jobbNr, TimeResult, kategoriNr,
                                        faktor);
                                    return;
                                }
                                else
                                {
                                    uof_lagAvrundingResultat(kategoriNr, skalAvrundes, faktor, TimeResult,
                                        resultOvertimeWithoutPay);
                                    return;
                                }
                            }
                            else
                            {
                                // A negative difference the row can absorb is handed over whole,
                                // for example -10 against a 40-minute row.
                                if (dagligResultatResultat >= Math.Abs(skalAvrundes))
                                {
                                    // hvis ovetidsresultatet er stort nok
                                    uof_lagAvrundingResultat(kategoriNr, skalAvrundes, faktor, TimeResult,
                                        resultOvertimeWithoutPay);
                                    return;
                                }
                                else
                                {
                                    // The row cannot absorb the difference, so its result is
                                    // cleared.
                                    TimeResult.DagligResultatResultatMin = 0;
                                    TimeResult.DagligResultatResultat = 0.0;

                                    // create 802 result without factor for the rounding off
                                    resultOvertimeWithoutPay.DagligResultatResultatMin += (int) Math.Round(
                                        (skalAvrundes * faktor), 0, MidpointRounding.AwayFromZero);
                                    resultOvertimeWithoutPay.DagligResultatResultat =
                                        resultOvertimeWithoutPay.DagligResultatResultatMin / 60.0;

                                    // For example, -20 plus a 12-minute row leaves -8 for the next
                                    // row.
                                    skalAvrundes = skalAvrundes + dagligResultatResultat;
                                }
                            }
                        }
                        else
                        {
                            // Without separate rounding, the minutes are compared unconverted.
                            if (skalAvrundes > 0)
                            {
                                if (soneSkifte)
                                {
                                    int soneNr = item.SoneNr;
                                    uof_avrundSoneSkifte(soneNr, skalAvrundes, jobbNr, TimeResult, kategoriNr,
                                        faktor);
                                    return;
                                }
                                else
                                {
                                    uof_lagAvrundingResultat(kategoriNr, skalAvrundes, faktor, TimeResult,
                                        resultOvertimeWithoutPay);
                                    return;
                                }
                            }
                            else
                            {
                                // Same absorb test as above, with minutes that were not divided by
                                // the factor.
                                if (dagligResultatResultat >= Math.Abs(skalAvrundes))
                                {
                                    // hvis ovetidsresultatet er stort nok
                                    uof_lagAvrundingResultat(kategoriNr, skalAvrundes, faktor, TimeResult,
                                        resultOvertimeWithoutPay);
                                    return;
                                }
                                else
                                {
                                    // Clears the row whose minutes were smaller than the
                                    // difference.
                                    TimeResult.DagligResultatResultatMin = 0;
                                    TimeResult.DagligResultatResultat = 0.0;

                                    // create 802 result without factor for the rounding off
                                    resultOvertimeWithoutPay.DagligResultatResultatMin += (int) Math.Round(
                                        (skalAvrundes * faktor), 0, MidpointRounding.AwayFromZero);
                                    resultOvertimeWithoutPay.DagligResultatResultat =
                                        resultOvertimeWithoutPay.DagligResultatResultatMin / 60.0;

                                    // The difference shrinks toward 0 by this row's minutes.
                                    skalAvrundes = skalAvrundes + dagligResultatResultat;
                                }
                            }
                        }
                    }
                }

                // Paid overtime 11 to 14 and weekly categories 21 and 22 are rounded without a
                // factor.
                if (kategoriNr == CalculatorConstants.Category11_Overtime50 || kategoriNr == CalculatorConstants.Category12_Overtime100 ||
                    kategoriNr == CalculatorConstants.Category13_Overtime133 || kategoriNr == CalculatorConstants.Category14_Overtime200 ||
                    kategoriNr == CalculatorConstants.Category21_Weekly50 ||
                    kategoriNr == CalculatorConstants.Category22_Weekly100)
                {
                    // Rows without positive minutes are passed over.
                    if (dagligResultatResultat > 0)
                    {
                        if (skalAvrundes > 0) // avviker med positivt fortegn
                        {
                            if (soneSkifte)
                            {
                                int soneNr = item.SoneNr;
                                // The zone-change path receives the row's own factor, while the
                                // plain path below passes 1.0.
                                uof_avrundSoneSkifte(soneNr, skalAvrundes, jobbNr, TimeResult, kategoriNr, faktor);
                                return;
                            }
                            else
                            {
                                // A factor of 1.0 means the difference is applied without
                                // multiplying.
                                uof_lagAvrundingResultat(kategoriNr, skalAvrundes, 1.0, TimeResult,
                                    resultOvertimeWithoutPay);
                                return;
                            }
                        }
                        else
                        {
                            // The first row large enough takes the whole negative difference.
                            if (dagligResultatResultat >= Math.Abs(skalAvrundes))
                            {
                                // hvis overtidsresultatet er stort nok
                                uof_lagAvrundingResultat(kategoriNr, skalAvrundes, 1.0, TimeResult,
                                    resultOvertimeWithoutPay);
                                return;
                            }
                            else
                            {
                                // Only this row's minutes are removed, in both minutes and hours.
                                // Unlike the 5 to 8 path, category 4 is not changed here.
                                TimeResult.DagligResultatResultatMin -= dagligResultatResultat;
                                TimeResult.DagligResultatResultat -= (dagligResultatResultat / 60.0);
                                // For example, -30 plus a 20-minute row leaves -10 for the next
                                // row.
                                skalAvrundes = skalAvrundes + dagligResultatResultat;
                            }
                        }
                    }
                }
            }
        }
    }
}
