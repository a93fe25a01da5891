/*
 * Adjusts the temporary result rows of a day calculation for extras, overtime and fixed absence.
 * The methods work in place on the shared _temporaryResultsList, whose rows hold a result twice,
 * as hours in Resultat and as minutes in ResultatMin, and each step updates both together. Extras
 * are reduced by configured reduction entries. Overtime time is moved or copied into
 * overtime-earning categories with wage group factors, and extras are held to the minimum and
 * maximum hours of their definitions. Fixed absence extras are not written to the temporary list;
 * they are created as daily result entries in _results for absence zones that registrations leave
 * uncovered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using log4net;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.SupportLib;

namespace Calculator
{
    public partial class Calculator
    {
        /** 
         ** Reducing extraresults
         **/
        private void uof_reduserTillegg()
        {
            // Runs three passes, and each pass takes the rows of one job group: act -1 takes rows
            // with negative job numbers, act 0 rows with job 0, and act 1 rows with positive job
            // numbers. Each pass subtracts the matching reduction entries from every positive
            // extra row in its group and writes the hours and rounded minutes back.
            for (int act = -1; act < 2; act++)
            {
                //Dagavsluttende tillegg kalles med act = 0. De tar ikkje inn verken ap'ar eller overtidsrader. 
                List<CalculationExtraCargo> calculationExtras = _calculationExtraList;
                // The reduction list and the extra definitions are switched per pass only when the
                // mustering and production schemes differ. Otherwise every pass uses
                // _reducedExtraList as it stands, together with _calculationExtraList.
                if (_musteringSchemeNumber != _productionSchemeNumber)
                {
                    //Dersom det er ulik normal-ordning og overtidsordning må vi klargjøre tilleggsrader for ordningene alle ganger eller bare kun en gang før reduksjon
                    if (act == -1)
                    {
                        // Pass -1 loads the mustering scheme's entries. Without a key, the
                        // previous value of _reducedExtraList is kept, and pass 0 reuses whatever
                        // pass -1 left.
                        if (_globalData.ReduserTilleggListe.ContainsKey(_musteringSchemeNumber))
                        {
                            _reducedExtraList = _globalData.ReduserTilleggListe[_musteringSchemeNumber];
                        }
                        calculationExtras = _calculationExtraList;
                    }
                    else if (act == 1)
                    {
                        if (_globalData.ReduserTilleggListe.ContainsKey(_productionSchemeNumber))
                        {
                            _reducedExtraList = _globalData.ReduserTilleggListe[_productionSchemeNumber];
                        }
                        else
                        {
                            // Clearing the list makes pass 1 skip all work when the production
                            // scheme has no reduction entries.
                            _reducedExtraList = null;
                        }
                        // Rows with positive job numbers are looked up among the production
                        // scheme's extra definitions.
                        calculationExtras = _calculationExtraListProd;
                    }
                }

                // With a null or empty list, no row in this pass is reduced or rewritten.
                if (_reducedExtraList != null && _reducedExtraList.Any())
                {
                    // Rows are visited by job, then by category, and each one is written in place.
                    // A row already reduced in this loop therefore shows its new Resultat if a
                    // later row picks it as the row whose time is subtracted.
                    foreach (IdsStempParTempRad row in _temporaryResultsList.OrderBy(x => x.JobbNr).ThenBy(x => x.KategoriNr))
                    {
                        // Rows with extra type zero or below are left untouched.
                        if (row.TilleggsType <= 0)
                        {
                            continue;
                        }
                        long jobNumber = row.JobbNr;
                        // The job group filter puts each row into only one of the three passes.
                        switch (act)
                        {
                            case -1:
                                //Alle tilleggsrader som ikkje er 0 og ap'rader
                                if (jobNumber >= 0)
                                {
                                    continue;
                                }
                                break;
                            case 0:
                                //Dagtilleggsrader, jobbnr = 0 
                                if (jobNumber != 0)
                                {
                                    continue;
                                }
                                break;
                            case 1:
                                //Overtidsrader jobbnr > 0 
                                if (jobNumber <= 0)
                                {
                                    continue;
                                }
                                break;
                        }
                        // Extra types 40 to 49 are skipped, so their Resultat and ResultatMin are
                        // not rewritten.
                        if (row.TilleggsType > 39 && row.TilleggsType < 50)
                        {
                            continue;
                        }
                        // The result is in hours, and every reduction below subtracts in hours.
                        double result = row.Resultat;
                        // Rows with zero or negative hours skip the lookup but still reach the
                        // write-back below, which recomputes ResultatMin from Resultat.
                        if (result > 0)
                        {
                            int extraDayCode = row.TilleggDagtype;
                            CalculationExtraCargo calculationExtra = null;
                            //Hent inn aktuelt tillegg
                            if (extraDayCode == -1)
                            {
                                // The row carries the extra's type number; TilleggDagtype -1 marks
                                // an extra for all days, any other value the extra's day type.
                                calculationExtra = calculationExtras.FirstOrDefault(x => x.BerTillTyperNr == row.TilleggsType && x.BerTillAlle == 1);
                            }
                            else
                            {
                                // If no definition matches, no reduction is applied, but the row
                                // is still rewritten.
                                calculationExtra = calculationExtras.FirstOrDefault(x => x.BerTillTyperNr == row.TilleggsType && x.BerTillDagtype == extraDayCode);
                            }
                            if (calculationExtra != null)
                            {
                                // The job and zone of the extra row decide which row's time is
                                // subtracted.
                                long bkJobNumber = row.JobbNr;
                                long bkSoneNr = row.SoneNr;
                                string bkBerTillNavn = calculationExtra.BerTillNavn;

                                // A reduction entry applies when it names this extra. Several
                                // entries can match, and each one subtracts again.
                                foreach (ReducedExtraCargo reducedExtra in _reducedExtraList
                                    .Where(x => x.BerTillNavn == bkBerTillNavn))
                                {
                                    //Reduser tillegg med type gitt i register reduks
                                    int reduceCategory = reducedExtra.Reduksjonskategori;
                                    const int reduceCategoryFlex = 2;
                                    IdsStempParTempRad tempRow = null;
                                    // Category 2 picks the last row in list order with the same
                                    // job and zone. Any other category picks the last row with the
                                    // same job, in any zone.
                                    if (reduceCategory == reduceCategoryFlex)
                                    {
                                        //Flex
                                        tempRow = _temporaryResultsList.LastOrDefault(x => x.JobbNr == bkJobNumber && x.SoneNr == bkSoneNr);
                                    }
                                    else
                                    {
                                        //Arbeidstid
                                        tempRow = _temporaryResultsList.LastOrDefault(x => x.JobbNr == jobNumber);
                                    }

                                    if (tempRow != null)
                                    {
                                        // Flex minutes are subtracted only in the job-0 pass. In
                                        // the other passes, a category-2 entry falls through to
                                        // the else branch and subtracts in the same way as the
                                        // other categories.
                                        if (reduceCategory == reduceCategoryFlex && act == 0)
                                        {
                                            //Flex::
                                            int flex = tempRow.PlussFleks;
                                            // PlussFleks is in minutes; for example, 45 minutes
                                            // take 0.75 h off the result.
                                            result = result - (flex / 60.0);
                                        }
                                        else
                                        {
                                            // The unmultiplied minutes are used when present,
                                            // converted to hours. For example, a 2.5 h extra with
                                            // IkkeMultiplisert 90 gives 2.5 - 1.5 = 1.0 h. Without
                                            // them, the other row's hours are taken as they are.
                                            if (tempRow.IkkeMultiplisert > 0)
                                            {
                                                result = result - (tempRow.IkkeMultiplisert / 60.0);
                                            }
                                            else
                                            {
                                                result = result - tempRow.Resultat;
                                            }
                                        }
                                    }
                                }
                            }
                            // Several matching entries can push the result below zero, so it is
                            // floored at 0.
                            if (result < 0)
                            {
                                result = 0;
                            }
                        }

                        row.Resultat = result;
                        // For example, 1.0 h becomes 60 minutes, and 0.125 h gives 7.5, which
                        // rounds away from zero to 8.
                        row.ResultatMin = (int)Math.Round(result * 60, 0, MidpointRounding.AwayFromZero);
                    }
                }
            }
        }

        /** 
         ** Overtime pay
         **/
        private void uof_TpsOt()
        {
            // Moves or copies overtime time into the category named by the overtime code. It
            // applies the wage group factors, then resets or recategorises the source row
            // according to the code's flags. Nothing happens without a last used overtime code,
            // which is also the fallback for rows that carry no code of their own.
            if (_lastUsedOvertimeCode == null)
            {
                return;
            }

            // These hold the code settings of the row being processed and are reassigned on each
            // iteration.
            int overTilKat = 0;
            int multiply = 0;
            int delete = 0;
            int vakt = 0;
            int tillKat;
            // Set as soon as any processed row's code has OtVakt 1, and never cleared; it decides
            // the standby cleanup after the loop.
            bool bVakt = false;
            int berTidsType;
            int catNr;
            long jobNr;
            int tilleggsType;
            int result;
            int origResult;
            bool multipliserte = false;
            int soneNr;
            double factor = 0;
            IdsStempParTempRad newRow = null;
            //Sette overtidskoder. 
            List<IdsStempParTempRad> tempList = _temporaryResultsList.GetAllRowsOrderedByZone();
            // count is read once, before the loop starts.
            int count = tempList.Count;
            //Behandle overtidsrader:
            if (count < 1)
            {
                return;
            }

            for (int rad = 0; rad < count; rad++)
            {
                // A row's own overtime code takes precedence; otherwise the last used code
                // applies.
                if (tempList[rad].OtKodeRad != null)
                {
                    OvertidsKodeCargo OTC = tempList[rad].OtKodeRad;
                    overTilKat = OTC.OtOverTilKat;
                    multiply = OTC.OtMultiplisere;
                    delete = OTC.OtNullstill;
                    vakt = OTC.OtVakt;
                    tillKat = OTC.OtTillKat;
                }
                else
                {
                    overTilKat = _lastUsedOvertimeCode.OtOverTilKat;
                    multiply = _lastUsedOvertimeCode.OtMultiplisere;
                    delete = _lastUsedOvertimeCode.OtNullstill;
                    vakt = _lastUsedOvertimeCode.OtVakt;
                    tillKat = _lastUsedOvertimeCode.OtTillKat;
                }

                if (vakt == 1)
                {
                    bVakt = true;
                }

                // A code with OtOverTilKat of 0 or below leaves the row alone, apart from its vakt
                // flag.
                if (overTilKat > 0)
                {
                    berTidsType = tempList[rad].BerTidsTypeNr;
                    catNr = tempList[rad].KategoriNr;
                    jobNr = tempList[rad].JobbNr;
                    tilleggsType = tempList[rad].TilleggsType;
                    result = tempList[rad].ResultatMin;
                    origResult = result;
                    multipliserte = false;
                    factor = 0;
                    soneNr = tempList[rad].SoneNr;

                    // Only time types 11 to 15 and 25 are moved, and only from categories 11 to 15
                    // or 21 and 22. A row already in the target category is skipped.
                    if ((berTidsType > 10 && berTidsType < 16) || berTidsType == 25)
                    {
                        if ((catNr > 10 && catNr < 16) || (catNr > 20 && catNr < 23))
                        {
                            if (overTilKat != catNr)
                            {
                                //BER_TIDSTYPE_NR >10 and <16
                                //overtidsopptjening
                                if (overTilKat != 2)
                                {
                                    // For any target other than 2, the receiving row must match
                                    // the job, target category, time type and extra type.
                                    newRow = _temporaryResultsList.GetAllRowsOrderedByZone().FirstOrDefault(x => x.JobbNr == jobNr && x.KategoriNr == overTilKat && x.BerTidsTypeNr == berTidsType && x.TilleggsType == tilleggsType);
                                }
                                else
                                {
                                    // Target 2 collects into a category 1 row of the same job and
                                    // zone instead.
                                    newRow = _temporaryResultsList.GetAllRowsOrderedByZone().FirstOrDefault(x => x.JobbNr == jobNr && x.KategoriNr == 1 && x.SoneNr == soneNr);
                                }
                                bool nyrad = false;
                                // If no receiving row exists, a copy of the source row is made
                                // with zeroed results, zeroed unmultiplied minutes and time type
                                // 0, so the sums below start from nothing.
                                if (newRow == null)
                                {
                                    IdsStempParTempRad tempRow = tempList[rad].Copy();
                                    tempRow.KategoriNr = overTilKat;
                                    tempRow.BerTidsTypeNr = 0;
                                    tempRow.ResultatMin = 0;
                                    tempRow.Resultat = 0;
                                    tempRow.IkkeMultiplisert = 0;
                                    // Target 2 maps to category 1, which matches the lookup above.
                                    if (overTilKat == 2)
                                    {
                                        tempRow.KategoriNr = 1;
                                    }
                                    nyrad = true;
                                    newRow = tempRow;
                                }

                                // Multiplication applies only to time types 11 to 14, each using
                                // the factor of the same order. A factor of 0 or below, or time
                                // type 15 or 25, leaves the minutes unchanged. For example, 120
                                // minutes of time type 11 with factor 1.5 become 180.
                                if (multiply > 0)
                                {
                                    double factorOT1 = _wageGroup.FactorForOt1;
                                    double factorOT2 = _wageGroup.FactorForOt2;
                                    double factorOT3 = _wageGroup.FactorForOt3;
                                    double factorOT4 = _wageGroup.FactorForOt4;
                                    //Oppdatere newrow.
                                    Log.Debug(string.Format("PositionId: {0} on date: {1}. Overtime multiplication. OT1: {2}. OT2: {3}. OT3: {4}. OT4: {5}", PositionId, BerDato, factorOT1, factorOT2, factorOT3, factorOT4));
                                    switch (berTidsType)
                                    {
                                        case 11:
                                            //Overtidsopptjening 1
                                            if (factorOT1 > 0)
                                            {
                                                result = (int)Math.Round((result * factorOT1), 0, MidpointRounding.AwayFromZero);
                                                multipliserte = true;
                                                factor = factorOT1;
                                            }
                                            break;
                                        case 12:
                                            //Overtidsopptjening 2
                                            if (factorOT2 > 0)
                                            {
                                                result = (int)Math.Round((result * factorOT2), 0, MidpointRounding.AwayFromZero);
                                                multipliserte = true;
                                                factor = factorOT2;
                                            }
                                            break;
                                        case 13:
                                            //Overtidsopptjening 3
                                            if (factorOT3 > 0)
                                            {
                                                result = (int)Math.Round((result * factorOT3), 0, MidpointRounding.AwayFromZero);
                                                multipliserte = true;
                                                factor = factorOT3;
                                            }
                                            break;
                                        case 14:
                                            //Overtidsopptjening 4
                                            if (factorOT4 > 0)
                                            {
                                                result = (int)Math.Round((result * factorOT4), 0, MidpointRounding.AwayFromZero);
                                                multipliserte = true;
                                                factor = factorOT4;
                                            }
                                            break;
                                    }
                                }
                                // The receiving row gains the multiplied time, 3.0 h and 180
                                // minutes in the example. IkkeMultiplisert gains the unmultiplied
                                // 120, which the reduction pass can later subtract.
                                newRow.Resultat += result / 60.0;
                                newRow.ResultatMin += result;
                                if (multipliserte)
                                {
                                    newRow.Faktor = factor;
                                }
                                newRow.IkkeMultiplisert += origResult;
                                // Only a newly made row is added; an existing row has already been
                                // updated in place.
                                if (nyrad)
                                {
                                    _temporaryResultsList.Add(newRow);
                                }
                                //Løsne opp i fleks.
                                if (_schemeHasFlexitimeZones && overTilKat == 2 && jobNr == 0)
                                {
                                    // For job-0 time moved to target 2 in a scheme with flexitime
                                    // zones, the unmultiplied minutes are also added to
                                    // FleksGrunnlag of a job-0 flex row. That row must lie in an
                                    // absence zone outside core time.
                                    List<BerBeregningCargo> customizedSchemeEntries = _musteringSchemeCustomizedByRegistrations.GetAllRows();
                                    BerBeregningCargo row = null;
                                    //Ikkje bare fleks medan ut fra kjernetid.
                                    if (_flexBeforeWorkingHours)
                                    {
                                        // With flex before working hours, the first such scheme
                                        // row is tried; with flex only after working hours, the
                                        // last one.
                                        row = customizedSchemeEntries.FirstOrDefault(x => x.FravaerSone == 1 && x.Kjernetid == 0); //Finn tidligste overtidsone
                                    }
                                    else if (_flexAfterWorkingHours && !_flexBeforeWorkingHours)
                                    {
                                        row = customizedSchemeEntries.LastOrDefault(x => x.FravaerSone == 1 && x.Kjernetid == 0); //Finn seneste overtidsone
                                    }

                                    if (row != null)
                                    {
                                        int radSoneNr = row.SoneNr;
                                        var newFlexRow = tempList.FirstOrDefault(x => x.JobbNr == 0 && x.FleksGrunnlag > 0 && x.SoneNr == radSoneNr);
                                        if (newFlexRow != null)
                                        {
                                            newFlexRow.FleksGrunnlag += origResult;
                                        }
                                        //Ingen rad funnet
                                        else
                                        {
                                            //Finn så seneste ut
                                            if (_flexAfterWorkingHours)
                                            {
                                                // A miss is retried with the latest zone when flex
                                                // after working hours is set. When flex before is
                                                // set as well, this moves the search from the
                                                // earliest zone to the latest.
                                                row = customizedSchemeEntries.LastOrDefault(x => x.FravaerSone == 1 && x.Kjernetid == 0);
                                                if (row != null)
                                                {
                                                    radSoneNr = row.SoneNr;
                                                    newFlexRow = tempList.FirstOrDefault(x => x.JobbNr == 0 && x.FleksGrunnlag > 0 && x.SoneNr == radSoneNr);
                                                    if (newFlexRow != null)
                                                    {
                                                        newFlexRow.FleksGrunnlag += origResult;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // With the delete flag, the source row is zeroed after its time
                                // has been moved. For target 4 its category is first shifted: 21
                                // and 22 become 25 and 26, and the others drop by 6, so 11 becomes
                                // 5. The old minutes are kept in NullstiltRes.
                                if (delete > 0)
                                {
                                    if (overTilKat == 4)
                                    {
                                        if (tempList[rad].KategoriNr == 21 || tempList[rad].KategoriNr == 22)
                                        {
                                            tempList[rad].KategoriNr = tempList[rad].KategoriNr + 4;
                                        }
                                        else
                                        {
                                            tempList[rad].KategoriNr = tempList[rad].KategoriNr - 6;
                                        }
                                        tempList[rad].NullstiltRes = tempList[rad].ResultatMin;
                                    }
                                    tempList[rad].Resultat = 0;
                                    tempList[rad].ResultatMin = 0;
                                }
                                else
                                {
                                    // Without the delete flag, a tillKat of 0 or int.MinValue
                                    // changes the source row only when the target is 4. The row's
                                    // category is then shifted as above, and it is given the
                                    // multiplied minutes.
                                    if (tillKat == int.MinValue || tillKat == 0)
                                    {
                                        if (overTilKat == 4)
                                        {
                                            if (tempList[rad].KategoriNr == 21 || tempList[rad].KategoriNr == 22)
                                            {
                                                tempList[rad].KategoriNr = tempList[rad].KategoriNr + 4;
                                            }
                                            else
                                            {
                                                tempList[rad].KategoriNr = tempList[rad].KategoriNr - 6;
                                            }
                                            tempList[rad].Resultat = result / 60.0;
                                            tempList[rad].ResultatMin = result;
                                            if (multipliserte)
                                            {
                                                tempList[rad].IkkeMultiplisert = origResult;
                                                tempList[rad].Faktor = factor;
                                            }
                                            // For _country "sverige", the source row keeps the
                                            // unmultiplied minutes instead, while the
                                            // IkkeMultiplisert and Faktor set above remain.
                                            if (_country == "sverige")
                                            {
                                                tempList[rad].Resultat = origResult / 60.0;
                                                tempList[rad].ResultatMin = origResult;
                                            }
                                        }
                                    }
                                    else if (tillKat != 30)
                                    {
                                        // Reached for any tillKat other than 0, int.MinValue and
                                        // 30, and 30 leaves the row untouched. A value of 40
                                        // shifts the category down by 6; any other value becomes
                                        // the new category. Both cases store the multiplied
                                        // minutes.
                                        if (tillKat == 40)
                                        {
                                            //Minus 6
                                            tempList[rad].KategoriNr = tempList[rad].KategoriNr - 6;
                                            tempList[rad].Resultat = result / 60.0;
                                            tempList[rad].ResultatMin = result;
                                        }
                                        else
                                        {
                                            tempList[rad].KategoriNr = tillKat;
                                            tempList[rad].Resultat = result / 60.0;
                                            tempList[rad].ResultatMin = result;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            // When no processed code had OtVakt 1, every row in tempList with an extra type from
            // 70 to 79 is zeroed.
            if (bVakt == false)
            {
                result = 0;
                foreach (IdsStempParTempRad x in tempList)
                {
                    tilleggsType = x.TilleggsType;
                    if (tilleggsType > 69 && tilleggsType < 80)
                    {
                        x.Resultat = 0;
                        x.ResultatMin = 0;
                    }
                }
            }
        }

        // Special function for calulating the extras for overtimezones,flexitime this function is called first and then uof_flexLock or uofNormalPay is called.
        // In this function special checks between the extralimitations in different extralines are being checked.
        private void HandleSchemeExtras()
        {
            // Rows are ordered by job, category and zone, so rows sharing a job and category are
            // adjacent. The limit loops below run forward from the first of them.
            List<IdsStempParTempRad> rowlist = _temporaryResultsList.GetAllRowsOrderedByJobCategoryZone();
            if (rowlist.Count < 1)
            {
                return;
            }
            else
            {
                // If any of the overtime codes has OtVakt = true then set standby = true;
                bool standby = false;
                foreach (IdsStempParTempRad row in rowlist)
                {
                    OvertidsKodeCargo overTimeCode = row.OtKodeRad;
                    // A row without its own code falls back to the last used code.
                    if (overTimeCode != null)
                    {
                        if (overTimeCode.OtVakt == 1)
                            standby = true;
                    }
                    else if (_lastUsedOvertimeCode != null && _lastUsedOvertimeCode.OtVakt == 1)
                    {
                        standby = true;
                    }

                }
                // Ensure this variable starts out at a value never used in categories
                int bkCategory = int.MinValue;
                long bkJobNumber = long.MinValue;
                // Only the first row with a result and an extra type in each adjacent run of equal
                // job and category is processed. Its limits also cover the later rows with the
                // same extra type, day code, job and category.
                foreach (IdsStempParTempRad row in rowlist)
                {
                    var extraNumber = row.TilleggsType;
                    var jobNumber = row.JobbNr;
                    var category = row.KategoriNr;
                    var result = row.Resultat;
                    // Rows with no hours neither start a group nor update the remembered job and
                    // category.
                    if(result==0)
                        continue;
                  
                    var extraDayCode = row.TilleggDagtype;
                    // IndexOf returns the first equal element, and the forward loops start from
                    // that index.
                    var rowNr = rowlist.IndexOf(row);

                    if (extraNumber == 0)
                    {
                        continue;
                    }
                    if (category == bkCategory && bkJobNumber == jobNumber)
                    {
                        continue;
                    }

                    bkCategory = category;
                    bkJobNumber = jobNumber;

                    // The row's day code is -1 for an extra on all days, else the extra's day type.
                    CalculationExtraCargo calculatedExtra = _calculationExtraList.FirstOrDefault(x => x.BerTillTyperNr == extraNumber && (x.BerTillAlle == 1 ? -1 : x.BerTillDagtype) == extraDayCode);

                    double parameterValues;
                    if (calculatedExtra != null)
                    {
                        //Extras for overtime/flexitimezones (40-49) are not handled here
                        if (extraNumber <= 39 || extraNumber >= 50)
                        {
                            //Check for minimum,param1.
                            parameterValues = calculatedExtra.BerTillParam1;
                            // Param1 is a minimum in hours. For example, a minimum of 2 with
                            // matching rows of 0.5 and 1.0 h totals 1.5, so both rows are zeroed.
                            // For standby extra types 70 to 79, each matching row is set to the 2
                            // h minimum instead.
                            if (parameterValues > 0)
                            {
                                //Sum the hours for this extra, delete the extra when below the minimum.
                                double totHours = 0;
                                for (int nr = rowNr; nr < rowlist.Count; nr++)
                                {
                                    if (rowlist[nr].TilleggsType == extraNumber &&
                                        rowlist[nr].KategoriNr == category &&
                                        rowlist[nr].TilleggDagtype == extraDayCode &&
                                        rowlist[nr].JobbNr == jobNumber)
                                    {
                                        totHours += rowlist[nr].Resultat;
                                    }
                                }
                                if (totHours < parameterValues)
                                {
                                    for (int nr = rowNr; nr < rowlist.Count; nr++)
                                    {
                                        if (rowlist[nr].TilleggsType == extraNumber &&
                                            rowlist[nr].KategoriNr == category &&
                                            rowlist[nr].TilleggDagtype == extraDayCode &&
                                            rowlist[nr].JobbNr == jobNumber)
                                        {
                                            rowlist[nr].Resultat = 0;
                                            rowlist[nr].ResultatMin = 0;
                                            if (extraNumber > 69 && extraNumber < 80)
                                            {
                                                rowlist[nr].Resultat = calculatedExtra.BerTillParam1;
                                                rowlist[nr].ResultatMin = (int)Math.Round(calculatedExtra.BerTillParam1 * 60, 0, MidpointRounding.AwayFromZero);
                                            }
                                        }
                                    }

                                }
                            }
                            //Normally the extra has a maximum. Check for maximum,param2.
                            parameterValues = calculatedExtra.BerTillParam2;
                            // Param2 caps the total hours. If the first row alone exceeds it, that
                            // row is cut to the cap and the later matching rows are zeroed.
                            if (parameterValues > 0)
                            {
                                double totHours = row.Resultat;
                                //More hours than allowed.
                                if (totHours > parameterValues)
                                {
                                    row.Resultat = parameterValues;
                                    // For example, a 3 h cap stores 180 minutes.
                                    row.ResultatMin = (int)Math.Round(parameterValues * 60, 0, MidpointRounding.AwayFromZero);
                                    //Delete rest of extralines
                                    for (int nr = rowNr + 1; nr < rowlist.Count; nr++)
                                    {
                                        if (rowlist[nr].TilleggsType == extraNumber &&
                                            rowlist[nr].KategoriNr == category &&
                                            rowlist[nr].TilleggDagtype == extraDayCode &&
                                            rowlist[nr].JobbNr == jobNumber)
                                        {
                                            rowlist[nr].Resultat = 0;
                                            rowlist[nr].ResultatMin = 0;
                                        }
                                    }
                                }
                                else if (rowNr < rowlist.Count - 1)
                                {
                                    // Otherwise the later rows share what is left of the cap. With
                                    // a cap of 3 h and rows of 2 h and 1.5 h, the second row
                                    // becomes 1.0 h and any later positive row becomes 0.
                                    for (int nr = rowNr + 1; nr < rowlist.Count; nr++)
                                    {
                                        if (rowlist[nr].TilleggsType == extraNumber &&
                                            rowlist[nr].KategoriNr == category &&
                                            rowlist[nr].TilleggDagtype == extraDayCode &&
                                            rowlist[nr].JobbNr == jobNumber)
                                        {
                                            result = rowlist[nr].Resultat;
                                            //More hours than allowed.
                                            if ((result + totHours) > parameterValues)
                                            {
                                                rowlist[nr].Resultat = (parameterValues - totHours);
                                                rowlist[nr].ResultatMin = (int)Math.Round((rowlist[nr].Resultat) * 60, 0, MidpointRounding.AwayFromZero);
                                                totHours = parameterValues;
                                            }
                                            else
                                            {
                                                totHours += result;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                    //Standby does not exist, but the extra has to be a standby extra ie. between 70 and 79.
                    if (row.Resultat <= 0) continue;
                    // Standby extras 70 to 79 are checked only when a last used code exists; if no
                    // row has a standby code, they are zeroed.
                    if ((extraNumber >= 70) && (extraNumber <= 79))
                        if (_lastUsedOvertimeCode != null)
                        {
                            if (!standby)
                            {
                                row.Resultat = 0;
                                row.ResultatMin = 0;
                            }
                            //This is the extra which make the standardextra, delete the standardextra(when standby = true)
                            else if (standby && (extraNumber > 74) && (extraNumber < 80))
                            {
                                // With standby, extra types 75 to 79 zero the first row of each
                                // extra type from 11 to 14 that has the same job, category and day
                                // code.
                                for (int i = 11; i < 15; i++)
                                {
                                    var xrow = rowlist.FirstOrDefault(x => x.JobbNr == jobNumber && x.KategoriNr == category && x.TilleggsType == i && x.TilleggDagtype == extraDayCode);
                                    if (xrow != null)
                                    {
                                        xrow.Resultat = 0;
                                        xrow.ResultatMin = 0;
                                    }
                                }
                            }
                        }
                }
            }
            if (_breakExtraResultList.Any())
            {
                //Finns det en rad med AP truthy, och en rad med jobnr != AP truthy, så ska ap-rad användas, om den inte finns så ska den andra raden användas.
                bool hasApRow = false;
                // Both flags are shared across all break extra results. Only the first job-0 row
                // and the first negative-job row found get a break result, and rows with positive
                // jobs are never set.
                bool hasNonApRow = false;
                //Modify the results for the resultrows which has the breakextras attached to it
                foreach (BreakExtraResult breakExtraRow in _breakExtraResultList)
                {
                    //Get correct result, based in category.
                    var extraCategoryNr = breakExtraRow.ExtraCategory;

                    //Extra should not be refreshed, extra found in extra category
                    foreach (var resultRow in _temporaryResultsList.Where(x => x.KategoriNr == extraCategoryNr))
                    {
                        long jobNumber = resultRow.JobbNr;
                        if (!hasApRow && jobNumber == 0)
                        {
                            // The break result is in minutes; for example, 30 gives 0.5 h.
                            int resultInMin = breakExtraRow.Result;
                            resultRow.Resultat = resultInMin / 60.0;
                            resultRow.ResultatMin = resultInMin;
                            hasApRow = true;
                        }
                        else if (!hasNonApRow && jobNumber < 0)
                        {
                            int resultInMin = breakExtraRow.Result;
                            resultRow.Resultat = resultInMin / 60.0;
                            resultRow.ResultatMin = resultInMin;
                            hasNonApRow = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds fixed absence extras as daily result entries for absence zones that other
        /// registrations do not cover. Each extra gets an entry for job 0 and, where enabled, one
        /// for a cost center and one for a production job.
        /// </summary>
        private void HandleFixedAbsenceExtras()
        {
            //Disse sonene er sonene i ordningen som har fraværskode av typen fastt eller Sykt barn,
            //Vi sjekker på disse for å se om det finnes baktur eller tidsreg som dekker hele sonetiden, i så fall legges det ikke på ekstrome i fastfraværet.
            if (!FixedAbsenceUsedThatUpdatesExtras() || GetMusteringSchemeAbsenceLimitiationRuleType()==1)
            {
                return;
            }
            // Both lookups can return null or 0. The comparisons below are then false, so the cost
            // center or job entries are skipped.
            long? costCenter = GetCostCenterToUseForFixedAbsenceExtras();
            long? job = GetJobToUseForFixedAbsenceExtras();

            List<int> zonesToUseForExtras = MakeAListOfZonesInsideNormalWorkhoursThatAreNotCoveredByRegistrations();

            if (zonesToUseForExtras.Count == 0)
            {
                return;
            }
            foreach (var zone in zonesToUseForExtras)
            {
                // Every mustering scheme extra defined for this zone is considered.
                var extras = _musteringSchemeExtrasList.FindAll(x => x.SkTidssoneNr == zone);
                BerBeregningCargo berRad = _musteringSchemeCustomizedByRegistrations.FirstOrDefault(x => x.SoneNr == zone);
                // Zones with no row in the customized scheme are skipped.
                if (berRad == null)
                {
                    continue;
                }
                // The zone length minus the pause, in minutes, since entries below get this value
                // divided by 60 as hours.
                int zoneLength = berRad.SoneLengde - berRad.Pause;
                if (zoneLength <= 0)
                {
                    continue;
                }
                foreach (CalculationZoneCargo row in extras)
                {
                    var extraLength = zoneLength;
                    //For sonesum rader kan antall timer være bestemt. Disse timene ska trekkes fra sonetiden.
                    var limit = _calculationExtraList.First(x => x.BerTillTyperNr == row.SkTillTypeNr && x.KategoriNr == row.SkKategori && (x.BerTillAlle == 1 ? -1 : x.BerTillDagtype) == row.SkDagtype).BerTillParam2;
                    if (limit > 0)
                    {
                        // For example, a limit of 1.5 h gives 90 minutes. With 60 existing minutes
                        // and a 45-minute zone, only the 30 minutes that fit are given.
                        var minLimit = (int)Math.Round(limit * 60, 0, MidpointRounding.AwayFromZero);
                        var existingRes = GetExistingResultForExtra(row);
                        if (existingRes >= minLimit)
                        {
                            continue;
                        }
                        if (zoneLength + existingRes > minLimit)
                        {
                            // Only this extra is capped; the next extras in the zone start from
                            // the full zone length.
                            extraLength = minLimit - existingRes;
                        }
                    }
                    // The cost-center copy uses the negated absolute id as its job number, so that
                    // number is always negative.
                    CreateDailyResultEntry(0, row.SkKategori, extraLength / 60.0, extraLength, false, 0, 0, false, false, int.MinValue, _results);
                    if (_usesCostCenter && costCenter > 0)
                    {
                        CreateDailyResultEntry(Math.Abs(costCenter.Value) * -1, row.SkKategori, extraLength / 60.0, extraLength, false, 0, 0, false, false, int.MinValue, _results);
                    }
                    // A production job entry requires production to be in use, a positive job and
                    // FixedAbsenceUpdatesProduction.
                    if (_usesProduction && job > 0 && FixedAbsenceUpdatesProduction())
                    {
                        CreateDailyResultEntry(job.Value, row.SkKategori, extraLength / 60.0, extraLength, false, 0, 0, false, false, int.MinValue, _results);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the minutes already booked to the extra's category on job 0, summed over the
        /// temporary rows and the daily results. The extra type itself is not compared.
        /// </summary>
        private int GetExistingResultForExtra(CalculationZoneCargo row)
        {
            int sum = _temporaryResultsList.Where(x => x.JobbNr == 0 && x.KategoriNr == row.SkKategori).Sum(s => s.ResultatMin);
            var calcRows = _results.DagligResultat.Where(x => x.JobbNr == 0 && x.KategoriNr == row.SkKategori);
            if (calcRows != null)
            {
                sum += calcRows.Sum(x => x.DagligResultatResultatMin);
            }
            return sum;
        }

        /// <summary>
        /// Returns the absence zones of the customized scheme whose first job-0 temporary row is
        /// fixed absence or absenteeism, together with zones that have no job-0 row at all.
        /// </summary>
        private List<int> MakeAListOfZonesInsideNormalWorkhoursThatAreNotCoveredByRegistrations()
        {
            var fravaersSonerInSchemeZones = _musteringSchemeCustomizedByRegistrations.GetAllRows().Where(x => x.FravaerSone == 1);
            var tempListOrderedByZone = _temporaryResultsList.GetAllRowsOrderedByZone();
            var zonesToUseForExtras = new List<int>();
            foreach (var fravaersSone in fravaersSonerInSchemeZones)
            {
                var zone = fravaersSone.SoneNr;
                //Search for the row in the temporary results for absence and this zone nr
                IdsStempParTempRad row = tempListOrderedByZone.FirstOrDefault(x => x.JobbNr == 0 && x.SoneNr == zone);
                // A zone without any job-0 row counts as uncovered and is included.
                if (row != null)
                {
                    var category = row.KategoriNr;
                    if (!CategoryIsFixedAbsence(category) && !CategoryIsAbsenteeism(category))
                    {
                        //If a registration other than absence covers the zone, dont update for this zone.
                        continue;
                    }
                }
                zonesToUseForExtras.Add(zone);
            }
            return zonesToUseForExtras;
        }

        /// <summary>
        /// Absenteeism rows use the absence code number plus 1000 as their category; for example,
        /// code 5 gives 1005. Without an absenteeism code, no category matches.
        /// </summary>
        private bool CategoryIsAbsenteeism(int category)
        {
            if (_absenteeismAbsenceCode == null)
            {
                return false;
            }
            var absCategory = _absenteeismAbsenceCode.FravaerskodeNr + 1000;
            return category == absCategory;
        }

        /// <summary>
        /// Returns the job for fixed absence extras. It is 0 without production or for any other
        /// selection status, and the fixed job for FastJobb. For ForrigeJobb it is the job of the
        /// first assignment covering BerDato, where the minimum-date constant marks an open end, or
        /// null when no assignment covers it.
        /// </summary>
        private long? GetJobToUseForFixedAbsenceExtras()
        {
            if (!_usesProduction)
            {
                return 0;
            }
            long? job = 0;
            if (_positionData.Position.DefaultJobSelectionStatus == AnsattFastJobbStatusEnum.FastJobb)
            {
                job = _positionData.FastJobb;
            }
            else if (_positionData.Position.DefaultJobSelectionStatus == AnsattFastJobbStatusEnum.ForrigeJobb)
            {
                job = _positionData.Position.AnsattJobbList
                    .FirstOrDefault(x => x.JobbFraDato <= BerDato && (x.JobbTilDato >= BerDato || x.JobbTilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))?.JobbNr;
            }
            return job;
        }

        /// <summary>
        /// Returns the cost center for fixed absence extras: null without cost centers. Position
        /// types 1 and 2 map to cost center types 0 and 1, and any other type gives null.
        /// </summary>
        private long? GetCostCenterToUseForFixedAbsenceExtras()
        {
            if (!_usesCostCenter)
            {
                return null;
            }
            long? costCenter = null;
            if (_positionData.Position.CostCenterType == 1)
            {
                costCenter = GetCostCenterIdForCostCenterType(0);
            }
            else if (_positionData.Position.CostCenterType == 2)
            {
                costCenter = GetCostCenterIdForCostCenterType(1);
            }

            return costCenter;
        }

        /// <summary>
        /// Reads the absence restriction setting of the calculation form's absence entry; a value
        /// of 1 makes HandleFixedAbsenceExtras return without adding entries.
        /// </summary>
        private int GetMusteringSchemeAbsenceLimitiationRuleType()
        {
            return _globalData.BerFravaerListe[_calculationSchemeContentMusteringScheme.CalculationForm.BerFrvNr].AbsenceRestrictions;
        }
    }
}
