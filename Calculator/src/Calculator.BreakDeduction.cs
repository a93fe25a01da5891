using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;

namespace Calculator
{
    public partial class Calculator
    {
        #region breaks

        /// <summary>
        /// Utfører pausetrekk
        /// </summary>
        /// <param name="pauselengde"></param>
        /// <param name="prodberegning"></param>
        /// <param name="trekkstart"></param>
        /// <param name="trekkfleks"></param>
        /// <param name="pausekode"></param>
        /// <param name="ikkefraskoft"></param>
        private void uof_TrekkPause(int pauselengde, bool prodberegning, int trekkstart, bool trekkfleks, int pausekode, bool ikkefraskoft, bool pausestemplet, bool trekkfrainnetid, bool originaltrekkfrafravaer, List<BerBeregningCargo> raderForPausesonen)
        {
            // FindRowForBreakDeduction sets this to true by ref when it has already put the whole
            // break on an absence row, which keeps the loop below from running at all.
            bool notTakenFromPresence = false;
            // Holds the caller's flag for the lookups inside the loop, so that the first lookup
            // clearing originaltrekkfrafravaer does not change what later lookups are asked to do.
            bool trekkfraFravaerIsStatic = originaltrekkfrafravaer;

            // First lookup with the full break length; it always returns a row, falling back to
            // the first zone row, and may clear originaltrekkfrafravaer by ref when it picks a
            // zone row.
            BerBeregningCargo rad = FindRowForBreakDeduction(trekkstart, pauselengde, prodberegning, pausekode, ikkefraskoft, trekkfrainnetid, ref originaltrekkfrafravaer, ref notTakenFromPresence, raderForPausesonen);

            // The break is only placed here when the flag came back false; it stays true when the
            // lookup deducted from absence itself, or when the presence-row search matched, since
            // that branch leaves the flag as it was.
            if (!originaltrekkfrafravaer)
            {
                // Each pass puts as much of the remaining break as fits into rad. The loop ends
                // when the break fits, when rad becomes null or when the lookup has already
                // deducted from absence.
                while (rad != null && !notTakenFromPresence)
                {
                    // The row takes the whole remainder only if its zone length covers the break
                    // already on it plus the remainder; for example, SoneLengde 30, Pause 0 and a
                    // 30-minute break fit, leaving Pause 30.
                    if (rad.SoneLengde >= pauselengde + rad.Pause)
                    {
                        rad.Pause = rad.Pause + pauselengde;
                        notTakenFromPresence = true;
                    }
                    else
                    {
                        // Pausen må strekkes utenfor pausesonen
                        pauselengde = pauselengde - rad.SoneLengde + rad.Pause;
                        // The remainder is the break minus the row's free space (SoneLengde −
                        // Pause); for example, SoneLengde 20, Pause 5 and a 30-minute break leave
                        // 30 − 20 + 5 = 15 minutes, and the row is filled to Pause 20.
                        rad.Pause = rad.SoneLengde;

                        // The index of the row just filled is kept so that the loop can tell
                        // whether the next lookup hands back the same row.
                        int previousRowIndex = raderForPausesonen.IndexOf(rad);

                        // Repeats the lookup with the shorter remainder; this call can also set
                        // notTakenFromPresence, which ends the loop.
                        rad = FindRowForBreakDeduction(trekkstart, pauselengde, prodberegning, pausekode, ikkefraskoft, trekkfrainnetid, ref trekkfraFravaerIsStatic, ref notTakenFromPresence, raderForPausesonen);

                        // The lookup falls back to the first zone row when nothing else matches,
                        // so returning the row just filled would repeat forever; setting rad to
                        // null stops the loop, and the remainder is not placed anywhere.
                        if (raderForPausesonen.IndexOf(rad) == previousRowIndex)
                        {
                            rad =  null;
                        }
                    }
                }
                // Runs only when the scheme has flexitime zones, the caller asked for flexitime
                // deduction and the chosen scheme's rounding list holds a 'P' line.
                if (_schemeHasFlexitimeZones && trekkfleks && uof_ErPausesoneISkjema(prodberegning))
                {
                    // Sums, over all zone rows, the zone minutes not covered by counted time,
                    // break or absence without normal time.
                    int diff = 0;

                    foreach (BerBeregningCargo r in raderForPausesonen)
                    {
                        // Example: SoneLengde 30, SumTid 10, Pause 15 and FravUtenNormaltid 0 add
                        // 5 minutes to diff.
                        diff = diff + (r.SoneLengde - r.SumTid - r.Pause - r.FravUtenNormaltid);
                    }

                    if (diff > 0)
                    {
                        // The unused minutes are booked negated, once as hours and once as
                        // minutes; for example, diff 30 gives −0.5 and −30.
                        CreateDailyResultEntry(0, 2,  (Convert.ToDouble(diff) * -1) / 60,  diff * -1, false, 0, 0, false, false, int.MinValue, _results);
                    }
                }
            }
        }

        /// <summary>
        /// Finner raden som skal content med pause
        /// </summary>
        /// <param name="breakDeductionStart"></param>
        /// <param name="breakLength"></param>
        /// <param name="productionCalculation"></param>
        /// <param name="breakCode"></param>
        /// <param name="dontDeductFromUnauthorizedAbsence"></param>
        /// <param name="deductFromTimePresent"></param>
        /// <param name="deductFromAbsence"></param>
        /// <param name="breakHasBeenDeducted"></param>
        /// <param name="rowsWithBreakZone"></param>
        /// <returns></returns>
        private BerBeregningCargo FindRowForBreakDeduction(int breakDeductionStart, int breakLength, bool productionCalculation, int breakCode, bool dontDeductFromUnauthorizedAbsence, bool deductFromTimePresent, ref bool deductFromAbsence, ref bool breakHasBeenDeducted, List<BerBeregningCargo> rowsWithBreakZone)
        {
            // The chosen scheme is only used by the search after the minimum-work limit near the
            // end.
            BerBeregningCargoList currentScheme = _musteringSchemeCustomizedByRegistrations;
            if (productionCalculation)
            {
                currentScheme = _productionSchemeCustomizedByRegistrations;
            }
            // Receives the replacement row found by uof_sjekkMotPausetrekkStart when a start
            // minute forces a later row.
            BerBeregningCargo previousRow = null;
            BerBeregningCargo BreakZoneDefaultRow = null;
            if (deductFromTimePresent)
            {

                // First choice when deducting from time present: a zone row with time, no break
                // yet, no absence category and time type 1 or 20. This branch leaves
                // deductFromAbsence as it was.
                BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.Pause == 0 && x.FravKategoriNr == 0 && (x.BerTidsTypeNr == 1 || x.BerTidsTypeNr == 20));
            }

            // If there is no presence row, tiers of searches follow from strict to loose; the
            // first tier that matches wins, and each match clears deductFromAbsence.
            if (BreakZoneDefaultRow == null)
            {
                // With dontDeductFromUnauthorizedAbsence the search requires Skoft == 0 in place
                // of Pause == 0; both variants need a deduction category, FravUtenPause 0 or
                // int.MinValue, and PauseSone 1.
                if (dontDeductFromUnauthorizedAbsence)
                {
                    BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.Skoft == 0 && x.FravTrekkKategoriNr != 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue) && x.PauseSone == 1);
                }
                else
                {
                    BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.Pause == 0 && x.FravTrekkKategoriNr != 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue) && x.PauseSone == 1);
                }
                
                if (BreakZoneDefaultRow != null)
                {
                    // Clearing the flag by ref tells the caller to add the break to the returned
                    // row itself.
                    deductFromAbsence = false;

                    // Erstatt med raden med det angitte trekkstartminuttet
                    if (breakDeductionStart > 0 && BreakZoneDefaultRow.FraMinutter < breakDeductionStart)
                    {                        
                        // Example: trekkstart 720 and a row starting at minute 660 lead to a
                        // search for an absence row starting at minute 720 or later; only a found
                        // row replaces the current one.
                        if (uof_sjekkMotPausetrekkStart(BreakZoneDefaultRow, breakDeductionStart, productionCalculation, out previousRow, rowsWithBreakZone))
                        {
                            BreakZoneDefaultRow = previousRow;
                        }
                    }
                }
                else
                {                    
                    // Second tier: absence rows other than the break's own absence code (breakCode
                    // + 1000), limited to ONorm 0.
                    if (dontDeductFromUnauthorizedAbsence)
                    {
                        BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && x.Skoft == 0 && x.FravKategoriNr != breakCode + 1000 && x.ONorm == 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue) && x.PauseSone == 1);
                    }
                    else
                    {
                        BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && x.FravKategoriNr != breakCode + 1000 && x.ONorm == 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue) && x.PauseSone == 1);
                    }
                    if (BreakZoneDefaultRow != null)
                    {
                        // Same handling as the first tier: the flag is cleared and the start
                        // minute may move the choice to a later row.
                        deductFromAbsence = false;

                        // Erstatt med raden med det angitte trekkstartminuttet
                        if (breakDeductionStart > 0 && BreakZoneDefaultRow.FraMinutter < breakDeductionStart)
                        {
                           
                            if (uof_sjekkMotPausetrekkStart(BreakZoneDefaultRow, breakDeductionStart, productionCalculation, out previousRow, rowsWithBreakZone))
                            {
                                BreakZoneDefaultRow = previousRow;
                            }
                        }
                    }
                    else
                    {                        
                        // Third tier: the same absence search without the ONorm condition.
                        if (dontDeductFromUnauthorizedAbsence)
                        {
                            BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && x.Skoft == 0 && x.FravKategoriNr != breakCode + 1000 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue) && x.PauseSone == 1);
                        }
                        else
                        {
                            BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && x.FravKategoriNr != breakCode + 1000 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue) && x.PauseSone == 1);
                        }
                        if (BreakZoneDefaultRow != null)
                        {
                            deductFromAbsence = false;

                            // Erstatt med raden med det angitte trekkstartminuttet
                            if (breakDeductionStart > 0 && BreakZoneDefaultRow.FraMinutter < breakDeductionStart)
                            {                                
                                if (uof_sjekkMotPausetrekkStart(BreakZoneDefaultRow, breakDeductionStart, productionCalculation, out previousRow, rowsWithBreakZone))
                                {
                                    BreakZoneDefaultRow = previousRow;
                                }
                            }
                        }
                        else
                        {
                            // Finn første rad med fraværskategori som feks fravk. Sykdom med andel 50 og en arbeidstaker er delvis arbeidsufør.
                            if (deductFromAbsence)
                            {
                                // Fourth tier, only when deducting from absence is allowed: any
                                // absence row in the zone other than the break's own code, with no
                                // FravUtenPause condition.
                                if (dontDeductFromUnauthorizedAbsence)
                                {
                                    BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && x.Skoft == 0 && x.FravKategoriNr != breakCode + 1000 && x.PauseSone == 1);
                                }
                                else
                                {
                                    BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && x.FravKategoriNr != breakCode + 1000 && x.PauseSone == 1);
                                }                                
                                
                                if (BreakZoneDefaultRow == null)
                                {
                                    // No suitable zone row exists, so the break goes to an absence
                                    // row of the whole scheme. The flag stays true and
                                    // breakHasBeenDeducted is set, so the caller adds nothing
                                    // more.
                                    uof_pausetrekkFraFravaer(breakLength, productionCalculation);
                                    breakHasBeenDeducted = true;
                                }
                                else
                                {
                                    deductFromAbsence = false;
                                }
                            }
                            // pausen har ingen sone å dra ifra
                            else
                            {
                                // Kun sette trekkstart når sonen ikke er definert.
                                if (breakDeductionStart > 0)
                                {
                                    // Absence deduction is not allowed and a start minute is set:
                                    // a presence row (time type 1 or 20) without break that starts
                                    // at or after that minute.
                                    BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr == 0 && x.Pause == 0 && (x.BerTidsTypeNr == 1 || x.BerTidsTypeNr == 20) && x.FraMinutter >= breakDeductionStart);
                                }
                            }
                        }
                    }
                    // Last search, run when nothing was found and absence deduction is off: any
                    // row with time and no break that is not the break's own absence code, with
                    // Skoft == 0 required when asked.
                    if (!deductFromAbsence && BreakZoneDefaultRow == null)
                    {
                        if (dontDeductFromUnauthorizedAbsence)
                        {
                            BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.Pause == 0 && !(x.FravKategoriNr == breakCode + 1000) && x.Skoft == 0);
                        }
                        else
                        {
                            BreakZoneDefaultRow = rowsWithBreakZone.FirstOrDefault(x => x.Tid > 0 && x.Pause == 0 && !(x.FravKategoriNr == breakCode + 1000));
                        }                        

                        if (BreakZoneDefaultRow != null)
                        {
                            if (BreakZoneDefaultRow.FravKategoriNr > 0)
                            {
                                // This start check runs without the start > 0 guard, so a start of
                                // 0 accepts any matching absence row from minute 0 onward.
                                if (uof_sjekkMotPausetrekkStart(BreakZoneDefaultRow, breakDeductionStart, productionCalculation, out previousRow, rowsWithBreakZone))
                                {
                                    BreakZoneDefaultRow = previousRow;
                                }
                            }
                            else
                            {
                                // For a presence row with a positive minimum-work limit, the
                                // choice moves to the first scheme row after that limit; this can
                                // yield null, which the fallback below replaces.
                                int minimumForPause = HentMinimumForPause(productionCalculation);
                                if (minimumForPause > 0)
                                {
                                    BreakZoneDefaultRow = FindFirstRowAfterMinimumLimitToWorkWithAvailableTimeForBreakResult(currentScheme, minimumForPause);
                                }
                            }
                        }
                    }
                }
            }
            if (BreakZoneDefaultRow == null)
            {
                // Fallback to the first zone row, so the list must not be empty: the List indexer
                // throws ArgumentOutOfRangeException on an empty list.
                BreakZoneDefaultRow = rowsWithBreakZone[0];
            }
            return BreakZoneDefaultRow;
        }

        /// <summary>
        /// Adds up Tid in row order and returns the first row with time at which the running total
        /// is above the limit. For example, rows of 120, 0 and 180 minutes with a limit of 240 give
        /// totals of 120, 120 and 300, so the third row is returned. Returns null if the total
        /// never exceeds the limit.
        /// </summary>
        private BerBeregningCargo FindFirstRowAfterMinimumLimitToWorkWithAvailableTimeForBreakResult(BerBeregningCargoList schemeRows, int minimumLimitToWork)
        {
            int timeWorked = 0;
            foreach (BerBeregningCargo row in schemeRows)
            {
                timeWorked += row.Tid;
                if (timeWorked > minimumLimitToWork && row.Tid > 0)
                {                    
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Pausetrekk fra fraværskategori som fraværskategori Sykdom med 99,99% pausetrekk eller 
        /// en Legeavtale med angitt pausetrekk, men som angitt trekkstart er før start på legeavtalen.
        /// </summary>
        /// <param name="skalTrekkes"></param>
        /// <param name="prodberegning"></param>
        private void uof_pausetrekkFraFravaer(int skalTrekkes, bool prodberegning)
        {
            // Searches the whole chosen scheme, not only the break-zone rows.
            BerBeregningCargoList currentScheme = _musteringSchemeCustomizedByRegistrations;
            if (prodberegning)
            {
                currentScheme = _productionSchemeCustomizedByRegistrations;
            }

            // Four searches from strict to loose: a deduction category with FravUtenPause unset,
            // then ONorm 0, then any FravUtenPause 0 or int.MinValue, then any absence row with
            // time.
            BerBeregningCargo rad = currentScheme.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && x.FravTrekkKategoriNr != 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue));
            if (rad == null)
            {
                rad = currentScheme.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && x.ONorm == 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue));
                if (rad == null)
                {
                    rad = currentScheme.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue));
                    if (rad == null)
                    {
                        rad = currentScheme.FirstOrDefault(x => x.Tid > 0 && x.FravKategoriNr > 0);
                    }
                }
            }
            // When no absence row has time, nothing is added, though the caller still marks the
            // break as deducted.
            if (rad != null)
            {
                rad.Pause = rad.Pause + skalTrekkes;
            }
        }

        /// <summary>
        /// Sjekk motsatt default om pausetrekket kan gjennomføres på perioden som er angitt i trekkstart. 
        /// Sjekker på fraværskategoriens trekkeregler og eventuelt fraværsperiodens pausetrekkeregler mot aktuell pauseregel.
        /// </summary>
        /// <param name="opprinneligRad"></param>
        /// <param name="trekkStart"></param>
        /// <param name="prodberegning"></param>
        /// <param name="funnetRad"></param>
        /// <param name="raderForPausesonen"></param>
        /// <returns></returns>
        private bool uof_sjekkMotPausetrekkStart(BerBeregningCargo opprinneligRad, int trekkStart, bool prodberegning, out BerBeregningCargo funnetRad, List<BerBeregningCargo> raderForPausesonen)
        {
            // Looks for a zone row with time and no break that starts at or after trekkStart, has
            // FravKategoriNr above 1001 and has FravUtenPause unset. Returns true exactly when
            // such a row is found and leaves funnetRad null otherwise.
            bool returverdi = false;
            funnetRad = null;
            // ONorm is copied to a local for use in the lambda below.
            int acutalONorm = opprinneligRad.ONorm;

            // A positive deduction category means any row with a deduction category qualifies;
            // otherwise the candidate must have the same ONorm as the original row.
            if (opprinneligRad.FravTrekkKategoriNr > 0)
            {
                funnetRad = raderForPausesonen.FirstOrDefault(x => x.Tid > 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue) && x.FravTrekkKategoriNr != 0 && x.Pause == 0 && x.FravKategoriNr > 1001 && x.FraMinutter >= trekkStart);
            }
            else
            {
                funnetRad = raderForPausesonen.FirstOrDefault(x => x.Tid > 0 && (x.FravUtenPause == 0 || x.FravUtenPause == int.MinValue) && x.ONorm == acutalONorm && x.Pause == 0 && x.FravKategoriNr > 1001 && x.FraMinutter >= trekkStart);
            }
            if (funnetRad != null)
            {
                returverdi = true;
            }
            return returverdi;
        }

        /// <summary>
        /// Finner pausesonestart i pausesonen
        /// </summary>
        /// <param name="noBreakZone"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        private int FindBreakDeductionStartValue(bool noBreakZone, CalculationRoundingCargo row)
        {
            // Results are absolute minutes: day number × 1440 plus time-of-day minutes; for
            // example, day 1 at 07:30 gives 1440 + 450 = 1890. A result of 0 means no start, and
            // callers test for start > 0.
            int retur = 0;

            if (noBreakZone)
            {
                // Without a break zone, the start of the first 'T' rounding line is used, or 0 if
                // there is none.
                CalculationRoundingCargo rounding = _calculationRoundingList.FirstOrDefault(x => x.TypeTid == 'T');
                if (rounding != null)
                {
                    retur = rounding.FratidDagnr * 1440 + (int)rounding.FraTid.TimeOfDay.TotalMinutes;
                }
            }
            else
            {
                int raddato = row.FratidDagnr * 1440 + (int)row.FraTid.TimeOfDay.TotalMinutes;
                int radtiltidsdato = row.TiltidDagnr * 1440 + (int)row.TilTid.TimeOfDay.TotalMinutes;
                // With a zone, the 'T' line must begin within the row's clock range and, on the
                // absolute-minute scale, strictly after the row's start and strictly before its
                // end; otherwise 0 is returned.
                CalculationRoundingCargo rounding = _calculationRoundingList.FirstOrDefault(x => x.TypeTid == 'T' && x.FraTid >= row.FraTid && x.FraTid <= row.TilTid);
                if (rounding != null)
                {
                    int roundingdato = rounding.FratidDagnr * 1440 + (int)rounding.FraTid.TimeOfDay.TotalMinutes;
                    if (roundingdato > raddato && roundingdato < radtiltidsdato)
                    {
                        retur = roundingdato;
                    }
                }
            }
            return retur;
        }

        /// <summary>
        /// Skjekker om pauseavrundingslinjen er angitt i skjemaet, flekseavrundingslinjene er angitt i skjemaet bruker man Trukket pause fra innstemplet tid normalt
        /// </summary>
        /// <param name="prodberegning"></param>
        /// <returns></returns>
        private bool uof_ErPausesoneISkjema(bool prodberegning)
        {
            // True when the rounding list of the chosen scheme has at least one 'P' line.
            bool erPausesoenInne = false;
            List<CalculationRoundingCargo> tmpCalculationRoundingList;
            if (prodberegning)
            {
                tmpCalculationRoundingList = _calculationRoundingListProd;
            }
            else
            {
                tmpCalculationRoundingList = _calculationRoundingList;
            }
            if (tmpCalculationRoundingList.FirstOrDefault(x => x.TypeTid == 'P') != null)
            {
                erPausesoenInne = true;
            }
            return erPausesoenInne;
        }

        /// <summary>
        /// Setter denne radens kjernetid til angitt avkryssingsboks
        /// </summary>
        /// <param name="avPaa"></param>
        /// <param name="prodberegning"></param>
        private void uof_MarkerPauseIKjernetid(bool avPaa, bool prodberegning)
        {
            // Every scheme row matching a 'P' line gets Kjernetid 1 when avPaa is true and 0
            // otherwise.
            BerBeregningCargoList currentScheme = _musteringSchemeCustomizedByRegistrations;
            List<CalculationRoundingCargo> tmpCalculationRounding = _calculationRoundingList;
            int coreTimeValue = 0;//Kjernetid er av

            if (avPaa)
            {
                coreTimeValue = 1;
            }

            if (prodberegning)
            {
                currentScheme = _productionSchemeCustomizedByRegistrations;
                tmpCalculationRounding = _calculationRoundingListProd;
            }

            var PusenInne = tmpCalculationRounding.Where(x => x.TypeTid == 'P');

            // GetAllRows is called once, and the rows it returns are filtered again for each 'P'
            // line.
            List<BerBeregningCargo> schemeRows = currentScheme.GetAllRows();

            if (PusenInne.Any())
            {
                foreach (CalculationRoundingCargo CalculationRoundingCargo in PusenInne)
                {
                    DateTime fraTid = CalculationRoundingCargo.FraTid;
                    DateTime tilTid = CalculationRoundingCargo.TilTid;
                    int dagNr = CalculationRoundingCargo.FratidDagnr;
                    int tilTidDagNr = CalculationRoundingCargo.TiltidDagnr;
                    // A row matches when its start clock is not later than the line's end and its
                    // start and end days equal the line's day numbers.
                    foreach (BerBeregningCargo rad in schemeRows.Where(l => l.FraKlokke <= tilTid && l.StartDag == dagNr && l.SluttDag == tilTidDagNr))
                    {
                        rad.Kjernetid = coreTimeValue;
                    }
                }
            }
        }

        /// <summary>
        /// Finner lengden som skal trekkes, (Bestemte timer)
        /// </summary>
        /// <returns></returns>
        private int GetBreakLenght()
        {
            // Only the mustering rounding list is read, whatever scheme is being calculated.
            CalculationRoundingCargo pauseEntext = _calculationRoundingList.FirstOrDefault(x => x.TypeTid == 'P');

            if (pauseEntext == null)
            {
                return uof_hentPauselengdeFraPauseregel();
            }

            // AvrundetTid holds a duration as a time of day; for example, 00:30 gives 30 minutes,
            // and 0 falls back to the break rule's length.
            var pause = (int)pauseEntext.AvrundetTid.TimeOfDay.TotalMinutes;

            if (pause == 0)
            {
                pause = uof_hentPauselengdeFraPauseregel();
            }

            return pause;
        }

        /// <summary>
        /// Hent informasjon for pausetrekk
        /// </summary>
        /// <param name="pauseLengde"></param>
        /// <param name="pauseStart"></param>
        /// <param name="pauseSlutt"></param>
        /// <param name="minimumForPause"></param>
        /// <returns></returns>
        private bool uof_hentPauseInfo(out int pauseLengde, out DateTime pauseStart, out DateTime pauseSlutt, out int minimumForPause)
        {

            // Returns false only when there is no 'P' line and the break rule gives no positive
            // length; in that case start and end stay DateTime.MinValue.
            bool returverdi = true;
            pauseSlutt = DateTime.MinValue;
            pauseStart = DateTime.MinValue;
            // Only minimumForPause is kept. Because the call is non-production, it also refreshes
            // _beholdPausefleksVedOT.
            GetBreakParameters(0, false, out int _, out minimumForPause, out int _, out int _, out int _);
            // Hent avrundingslinje for pause            
            CalculationRoundingCargo pauseEntext = _calculationRoundingList.FirstOrDefault(x => x.TypeTid == 'P');
            // Finnes pauseavrundingslinje brukes denne 
            if (pauseEntext != null)
            {
                // The 'P' line supplies the times even when its length is 0 and the rule's length
                // has to be used.
                pauseLengde = (int)pauseEntext.AvrundetTid.TimeOfDay.TotalMinutes;
                if (pauseLengde == 0)
                {
                    pauseLengde = uof_hentPauselengdeFraPauseregel();
                }
                pauseStart = pauseEntext.FraTid;
                pauseSlutt = pauseEntext.TilTid;
            }
            else
            {
                // Finnes ikke pauseavrundingslinje hentes lengden til pausen og nærmeste overgang
                pauseLengde = uof_hentPauselengdeFraPauseregel();
                if (pauseLengde > 0)
                {
                    // Without a 'P' line, the first 'T' line gives start and end; if there is
                    // none, both stay MinValue while the method still returns true.
                    CalculationRoundingCargo timeCargo = _calculationRoundingList.FirstOrDefault(x => x.TypeTid == 'T');
                    if (timeCargo != null)
                    {
                        pauseStart = timeCargo.FraTid;
                        pauseSlutt = timeCargo.TilTid;
                    }
                }
                else
                {// Ingen pause og ingen avrunding av pause skal foregå.
                    returverdi = false;
                }
            }
            return returverdi;
        }

        /// <summary>
        /// Hent pauselengden fra pauseregelen istedenfor pauseavrundingslinjen.(Pauselengde)
        /// </summary>
        /// <returns></returns>
        private int uof_hentPauselengdeFraPauseregel()
        {

            // Always takes the break rule of the mustering scheme; the rule number is used
            // directly as the list index.
            int pauseregelNr = _calculationSchemeContentMusteringScheme.BreakRule;
            return (int)_globalData.PauseregelListe[pauseregelNr].PauseLengde.TimeOfDay.TotalMinutes;
        }

        private int GetBreakCode(bool prodBeregning)
        {
            CalculationFormWithRelationsCargo CalculationFormWithRelationsCargo;
            if (prodBeregning)
            {
                CalculationFormWithRelationsCargo = _calculationSchemeContentProductionScheme;
            }
            else
            {
                CalculationFormWithRelationsCargo = _calculationSchemeContentMusteringScheme;
            }
            int pauseregelNr = CalculationFormWithRelationsCargo.BreakRule;
            // A negative absence code is clamped to 0; searches compare categories against this
            // value plus 1000.
            int retVal = _globalData.PauseregelListe[pauseregelNr].PauseFravkode;
            if (retVal < 0)
            {
                retVal = 0;
            }
            return retVal;
        }

        /// <summary>
        /// The rule's durations are stored as DateTime values whose time of day gives minutes.
        /// Negative values are clamped to 0, and a minimum or maximum length of 0 or less takes
        /// breakLenght; for example, MinimumPause 00:00 with breakLenght 30 gives 30. TrekkMaks is
        /// passed through unchanged.
        /// </summary>
        private void GetBreakParameters(int breakLenght, bool isProductionCalculation, out int breakCode, out int minimumTimeBeforeBreakIsExtracted, out int minimumBreakLenght, out int maxBreakLenght, out int extractMaxBreakLenghtWhenNoBreakRegistrations)
        {
            CalculationFormWithRelationsCargo CalculationFormWithRelationsCargo;
            if (isProductionCalculation)
            {
                CalculationFormWithRelationsCargo = _calculationSchemeContentProductionScheme;
            }
            else
            {
                CalculationFormWithRelationsCargo = _calculationSchemeContentMusteringScheme;
            }
            int pauseregelNr = CalculationFormWithRelationsCargo.BreakRule;
            BreakRestrictionsCargo breakRestrictions = _globalData.PauseregelListe[pauseregelNr];
            breakCode = breakRestrictions.PauseFravkode;
            if (breakCode < 0)
            {
                breakCode = 0;
            }

            minimumTimeBeforeBreakIsExtracted = (int)breakRestrictions.MinimumForPause.TimeOfDay.TotalMinutes;
            if (minimumTimeBeforeBreakIsExtracted < 0)
            {
                minimumTimeBeforeBreakIsExtracted = 0;
            }

            minimumBreakLenght = (int)breakRestrictions.MinimumPause.TimeOfDay.TotalMinutes;
            if (minimumBreakLenght <= 0)
            {
                minimumBreakLenght = breakLenght;
            }

            maxBreakLenght = (int)breakRestrictions.MaksimumPause.TimeOfDay.TotalMinutes;
            if (maxBreakLenght <= 0)
            {
                maxBreakLenght = breakLenght;
            }

            extractMaxBreakLenghtWhenNoBreakRegistrations = breakRestrictions.TrekkMaks;

            // _beholdPausefleksVedOT is set only for mustering calculations, so a production call
            // leaves the last mustering value in place.
            if (!isProductionCalculation)
            {
                if (breakRestrictions.BeholdPauseFleksVedOt == 1)
                {
                    _beholdPausefleksVedOT = true;
                }
                else
                {
                    _beholdPausefleksVedOT = false;
                }
            }
        }

        /// <summary>
        /// henter minimum for pause
        /// </summary>
        /// <param name="prodberegning"></param>
        /// <returns></returns>
        private int HentMinimumForPause(bool prodberegning)
        {
            // Gives the same value as GetBreakParameters' minimum before break, but without
            // setting _beholdPausefleksVedOT.
            CalculationFormWithRelationsCargo CalculationFormWithRelationsCargo;
            if (prodberegning)
            {
                CalculationFormWithRelationsCargo = _calculationSchemeContentProductionScheme;
            }
            else
            {
                CalculationFormWithRelationsCargo = _calculationSchemeContentMusteringScheme;
            }
            int pauseregelNr = CalculationFormWithRelationsCargo.BreakRule;
            int retur = (int)_globalData.PauseregelListe[pauseregelNr].MinimumForPause.TimeOfDay.TotalMinutes;
            if (retur < 0)
            {
                retur = 0;
            }
            return retur;
        }

        #endregion breaks
        #region Costcenter extraction methods

        private void ue_stemp_par_ksted()
        {
            // A day without registrations or absence leaves every cost centre as it is.
            if (_noRegistrationsAndNoAbsence)
            {
                return;

            }

            // Collects registrations of types B1–B5 and KS whose overtime code has TypeKode 0, in
            // list order.
            List<BerStemplingerRad> transportAndNamePlateRegistrationsList = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => (x.StemplingsData.RegistrationType == "B1" || x.StemplingsData.RegistrationType == "B2" || x.StemplingsData.RegistrationType == "B3" || x.StemplingsData.RegistrationType == "B4" || x.StemplingsData.RegistrationType == "B5" || x.StemplingsData.RegistrationType == "KS") && x.OtKodeInfo.TypeKode == 0);

            if (transportAndNamePlateRegistrationsList.Any())
            {
                long? costCenter = null;

                // Only the first collected registration's type decides; when it is B2, B5 or KS,
                // nothing is changed.
                switch (transportAndNamePlateRegistrationsList[0].StemplingsData.RegistrationType)
                {
                    case "B1":
                    case "B3":
                    case "B4":

                        #region transport - common code by all types of transport

                        switch (((KostnadsstedTypeEnum)_positionData.Position.CostCenterType))
                        {
                            case KostnadsstedTypeEnum.BrukerIkkeKostnadssted:

                                // Employees without cost centres turn the feature off for this
                                // calculation and leave before any registration is changed.
                                _usesCostCenter = false;
                                return;//nincs dolga az ilyen emberkének

                            case KostnadsstedTypeEnum.FastKostnadsted:

                                // Looks up the employee cost centre of the Arbeidssted
                                // type that is valid on the calculation date.
                                costCenter = GetCostCenterIdForCostCenterType(CalculatorConstants.CostCenterTypeFixed);
                                break;

                            // Reuses the cost centre kept from an earlier call, which is null if
                            // none has been kept.
                            case KostnadsstedTypeEnum.ForrigeKostnadsted:

                                costCenter = _lastUsedCostCenter;
                                break;

                        }
                        // Any other cost centre type, or a lookup that found nothing, leaves 0 to
                        // be written to the registrations.
                        if (costCenter == null)
                            costCenter = 0;

                        // every transport row get cost center
                        foreach (BerStemplingerRad rad in transportAndNamePlateRegistrationsList)
                        {
                            // A KS row switches the cost centre for the rows after it; for
                            // example, B1, KS (42), B3 gives B1 the starting centre and B3 centre
                            // 42.
                            if (rad.StemplingsData.RegistrationType != "KS")
                                rad.StemplingsData.RegistrationCostCenterId = (long)costCenter;
                            else
                                costCenter = rad.StemplingsData.RegistrationCostCenterId;
                        }

                        //pause deletion 
                        makeRegistrationPairs(-1, transportAndNamePlateRegistrationsList);

                        // key is saved for next usage
                        if (costCenter != null && costCenter > 0)
                            _lastUsedCostCenter = (long)costCenter;

                        #endregion transport - common code by all types of transport

                        break;

                }

            }
        }

        /// <summary>
        /// Returns the first employee cost centre of the given type valid on BerDato: its start
        /// date is on or before BerDato and its end date is on or after BerDato or equal to the
        /// library's minimum-date constant. Returns null when none matches.
        /// </summary>
        private long? GetCostCenterIdForCostCenterType(int costCenterType)
        {
            return _positionData.Position.AnsattKostnadsStedList.FirstOrDefault(x => x.KstedType == costCenterType && x.KstedFraDato <= BerDato && (x.KstedTilDato >= BerDato || x.KstedTilDato == SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))?.KstedNr;
        }
        #endregion

    }
}
