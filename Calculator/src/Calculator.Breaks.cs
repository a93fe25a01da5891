/*
 * Works out how much break time to deduct for one employee's day, and which break-related daily
 * result entries to write, for either the mustering scheme or the production scheme. uof_pause is
 * the entry point. It reads the break parameters and handles an all-day absence first; otherwise
 * it calls ThereAreBreakRegistrations to total the registered break minutes and flag the scheme
 * rows they cover. From that total it deducts break through uof_TrekkPause and writes results for
 * unused, too-long or illegal breaks through the uof_Resultat helpers. Those helpers add to
 * _breakFlexMinutes when the scheme has flexitime zones. An entry whose first argument is the
 * negated cost center number repeats a result for the employee's fixed cost center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using SupportLibrary.SupportLib;

namespace Calculator {
    public partial class Calculator {

        /// <summary>
        /// Registrerer at aktuell ansatt har pause.
        /// </summary>
        /// <param name="pauselengde">Pauselengde i minutter.</param>
        /// <param name="trekkstart">StemplingNrStart. Angir oppmotetid i minutter etter kl 00:00 i avvikradens dato.</param>
        /// <param name="sumarbeidet">Antall arbeidede minutter så langt idag, før denne pausen.</param>
        /// <param name="innetid">Antall arbeidede minutter innen pausonen.</param>
        /// <param name="mertidsone">Pausen ligger på slutten av dagen og kupler til mertidsonen</param>
        /// <param name="prodberegning">Beregningen gjelder Mønstringsskjemaet, mens pausen skal trekkes i produksjonsskjemaet.</param>
        private void uof_pause(int pauselengde, int trekkstart, int sumarbeidet, int innetid, bool prodberegning, bool mertidsone, List<BerBeregningCargo> raderForPausesonen) {

            // Reset again before the final uof_TrekkPause call, where it is passed as ikkefraskoft
            // and is set from the UtenPause flag of _absenteeismAbsenceCode.
            bool haveAbsence = false; //Om pausen kan registreres som fravær
            // Set only when there are no break registrations and the time worked inside the break
            // zone reaches minutesAfterWhichBreakHasToBe; it is passed to uof_TrekkPause as
            // trekkfrainnetid.
            bool breakHandledAsActiveTime = false; //Om pausen regnes som aktiv tid
            // Set only in the no-registration branch when too little time was worked inside the
            // zone; every uof_TrekkPause call passes it on, so calls made earlier in the method
            // always send false.
            bool notEnoughTimeInPos2 = false;
            // Starts as the scheduled break length and is raised to
            // minutesToWhichTheBreakCanExceedLegalLength when the other break overflows the zone.
            int breakLengthToSubtract = pauselengde;

            // Stays 0 unless a fixed cost center is found; the result helpers write a cost-center
            // copy of an entry only when this is greater than 0.
            long costCenterNumber = 0;
            if (_usesCostCenter && _positionData.Position.CostCenterType == (int)KostnadsstedTypeEnum.FastKostnadsted) {
                // Takes the first fixed cost center that is valid on BerDato; a KstedTilDato equal
                // to the platform's minimum-date constant is treated as having no end date.
                var pos = _positionData.Position.AnsattKostnadsStedList.FirstOrDefault(x => x.KstedType == CalculatorConstants.CostCenterTypeFixed && x.KstedFraDato <= BerDato
                    && (x.KstedTilDato >= BerDato || x.KstedTilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()));
                if (pos?.KstedNr != null) { costCenterNumber = pos.KstedNr; }
            }

            #region Result Insert Section
            // With no rows for the break zone nothing is deducted and no result is written.
            if (raderForPausesonen.Any()) {
                // The break parameters are read with the second argument false; the break code,
                // the thresholds and the overflow flag used below all come from this call.
                GetBreakParameters(pauselengde, false, out var stemplingsKodePause, out var minutesAfterWhichBreakHasToBe, out var minutesAfterWhichBreakIsLegal,
                    out var minutesToWhichTheBreakCanExceedLegalLength, out var theOtherBreakOverflowsTheBreakZone);
                // Checks if entire day is absence day
                if (IsAllDayAbsence(out var absenceCode)) {
                    // On an all-day absence the full break is deducted only when the day's worked
                    // minutes reach the mandatory-break threshold or are exactly 0. Otherwise the
                    // method writes nothing at all and falls through to the end.
                    if (sumarbeidet >= minutesAfterWhichBreakHasToBe || sumarbeidet == 0) {
                        // Passed to uof_TrekkPause in the position that other calls name
                        // trekkfleks. It is true only when the absence code is positive,
                        // _noRegistrationsAndNoAbsence is false and the code's KunIKtid is 1.
                        var absenceRegistered = false;
                        //The code we insert as an absence codes flexitime
                        if (absenceCode > 0 && !_noRegistrationsAndNoAbsence) {
                            //The absecence code allows flexitime
                            if (_globalData.FravaerskodeListe[absenceCode].KunIKtid == 1) {
                                absenceRegistered = true;
                            }
                        }

                        // The return keeps the all-day absence path from also running the
                        // registration logic below.
                        uof_TrekkPause(pauselengde, prodberegning, trekkstart, absenceRegistered, stemplingsKodePause, ikkefraskoft: false,
                            pausestemplet: false, trekkfrainnetid: false, notEnoughTimeInPos2, raderForPausesonen);
                        return;
                    }
                } else {
                    // Checks if the employee has registered something regarding the break
                    if (ThereAreBreakRegistrations(stemplingsKodePause, prodberegning, pauselengde, out var breakRegistrationMinutes, out var breakRegistrationsBeforBreakZone,
                            out var breakRegistrationsAfterBreakZone, out var absenceRegistrations,
                            out var inFromAbsenceRegistration, out var rowForBreakAsAbsence, mertidsone, raderForPausesonen)) {
                        // Holds the minutes deducted here to lift a short break up to the legal
                        // minimum, so that the later inFromAbsenceRegistration deduction does not
                        // take them a second time.
                        var breakTakenIntoTheFirstTwoHours = 0;

                        // A registered break shorter than the legal minimum is topped up. For
                        // example, with a minimum of 20 and 12 registered minutes, 8 minutes are
                        // deducted, breakTakenIntoTheFirstTwoHours becomes 8 and the registered
                        // total is treated as 20 from here on.
                        if (breakRegistrationMinutes < minutesAfterWhichBreakIsLegal && sumarbeidet >= minutesAfterWhichBreakHasToBe) {
                            uof_TrekkPause((minutesAfterWhichBreakIsLegal - breakRegistrationMinutes), prodberegning, trekkstart, trekkfleks: false, stemplingsKodePause,
                                ikkefraskoft: true, pausestemplet: true, trekkfrainnetid: false, notEnoughTimeInPos2, raderForPausesonen);
                            //Save minutes subtracted from break early as increased break
                            breakTakenIntoTheFirstTwoHours = minutesAfterWhichBreakIsLegal - breakRegistrationMinutes;
                            breakRegistrationMinutes = minutesAfterWhichBreakIsLegal;
                            //Add information about break outside of the legal limit
                            if (absenceRegistrations && !prodberegning) {
                                // This entry is computed after breakRegistrationMinutes has been
                                // set to minutesAfterWhichBreakIsLegal, so its minutes are the
                                // difference of those two values as they stand at this point.
                                CreateDailyResultEntry(0, 1000 + stemplingsKodePause, ((double)(minutesAfterWhichBreakIsLegal - breakRegistrationMinutes) / 60),
                                    minutesAfterWhichBreakIsLegal - breakRegistrationMinutes, false, 0, 0, false, false, int.MinValue, _results);
                            }
                        }

                        // The unused part of the scheduled break is reported only when the day's
                        // worked minutes reach the mandatory-break threshold. For example, a
                        // 30-minute break with 20 registered minutes reports 10.
                        if (breakRegistrationMinutes < pauselengde && sumarbeidet >= minutesAfterWhichBreakHasToBe) {
                            uof_ResultatIkkeBenyttetPause(pauselengde, breakRegistrationMinutes, prodberegning, costCenterNumber);
                        }

                        // Records the registered break minutes under 1000 plus the break code, but
                        // only for the mustering calculation and only when the break was not
                        // registered as absence.
                        if (stemplingsKodePause > 0 && !absenceRegistrations && !prodberegning) {
                            CreateDailyResultEntry(0, 1000 + stemplingsKodePause, (double)breakRegistrationMinutes / 60, breakRegistrationMinutes, false, 0, 0, false,
                                false, int.MinValue, _results);
                        }

                        // A break longer than scheduled is split into two cases. Up to the allowed
                        // maximum it counts as too much break; above the maximum it is illegal.
                        // For example, with a scheduled 30 and a maximum of 45, 40 registered
                        // minutes give uof_ResultatForMyePause(10, -10), while 50 give
                        // uof_ResultatUlovligPause(30, 50, 45).
                        if (breakRegistrationMinutes > pauselengde && !prodberegning) {
                            if (breakRegistrationMinutes > minutesToWhichTheBreakCanExceedLegalLength) {
                                uof_ResultatUlovligPause(pauselengde, breakRegistrationMinutes, minutesToWhichTheBreakCanExceedLegalLength, costCenterNumber);
                            } else {
                                uof_ResultatForMyePause((breakRegistrationMinutes - pauselengde), (pauselengde - breakRegistrationMinutes), costCenterNumber);
                            }
                        }

                        //Handling of breaks that is inside or outside of core working time.
                        HandleBreakInCoreTime(breakRegistrationsBeforBreakZone, breakRegistrationsAfterBreakZone, prodberegning, raderForPausesonen);

                        //Need to subtract from to pauselengde so it doesn't count the registrations made by the employee
                        if (inFromAbsenceRegistration) {
                            if (breakRegistrationMinutes < breakLengthToSubtract) {
                                uof_TrekkPause((breakRegistrationMinutes - breakTakenIntoTheFirstTwoHours), prodberegning, trekkstart, trekkfleks: false, stemplingsKodePause,
                                    ikkefraskoft: false,
                                    pausestemplet: true, trekkfrainnetid: false, notEnoughTimeInPos2, raderForPausesonen);
                            } else if (minutesAfterWhichBreakIsLegal == breakLengthToSubtract && breakTakenIntoTheFirstTwoHours > 0) {
                                uof_TrekkPause((breakLengthToSubtract - breakTakenIntoTheFirstTwoHours), prodberegning, trekkstart, trekkfleks: false, stemplingsKodePause,
                                    ikkefraskoft: false,
                                    pausestemplet: true, trekkfrainnetid: false, notEnoughTimeInPos2, raderForPausesonen);
                            } else {
                                uof_TrekkPause(breakLengthToSubtract, prodberegning, trekkstart, trekkfleks: false, stemplingsKodePause, ikkefraskoft: false,
                                    pausestemplet: true, trekkfrainnetid: false, notEnoughTimeInPos2, raderForPausesonen);
                            }
                            return;
                        }
                    /* --- Determine whether to deduct break time, and how much of it,
                           when there were no break registrations by the employee --- */
                    } else {
                        // Stays 0 in the early-worktime branches; it is changed below only by the
                        // registration-minute correction or by the default of the full break.
                        var breakAmountNotTaken = 0;
                        // When true, the amount worked out in the branches below is kept and is
                        // not replaced by the full break length later on.
                        var weShouldReplaceCounterValue = false;

                        // A threshold of 0 skips every mandatory-break check, so the full break is
                        // normally deducted through the default below.
                        if (minutesAfterWhichBreakHasToBe > 0) {
                            //Check if breaks before 2 hours has been picked up
                            if (innetid < minutesAfterWhichBreakHasToBe) { //No time worked before 2 hours
                                //If the employee has done all the workingtime before 2 hours there is no need to take breaks before 2 hours as it is not worked at all
                                if (sumarbeidet >= minutesAfterWhichBreakHasToBe || sumarbeidet == 0) {
                                    notEnoughTimeInPos2 = true;
                                } else {
                                    // Stores the scheme's working length in the shared field, in
                                    // minutes taken from the time-of-day part of SkjemaArbLengde.
                                    _workingTimeLength = (int)_calculationSchemeContentMusteringScheme.CalculationForm.SkjemaArbLengde.TimeOfDay.TotalMinutes;
                                    var theWorkingTimeLeft = _workingTimeLength - sumarbeidet;
                                    if (theWorkingTimeLeft > 0) {
                                        // If the working time left can still hold the whole break,
                                        // nothing counts as not taken. With flexitime zones, any
                                        // part of the break the zone rows cannot hold is drawn
                                        // from core time, capped by the free core time. For
                                        // example, with a 30-minute break and 20 free minutes, 10
                                        // minutes are drawn; if only 5 core minutes are free, 5
                                        // are drawn.
                                        if (theWorkingTimeLeft >= pauselengde) {
                                            breakAmountNotTaken = 0;
                                            if (_schemeHasFlexitimeZones) {
                                                var availableTime = FindAvailableTime(raderForPausesonen);
                                                if (availableTime < pauselengde) {
                                                    _breakDrawnFromCoreTime = pauselengde - availableTime;
                                                    // These are the core-time rows of the mustering
                                                    // scheme only, even in a production calculation.
                                                    var coreTimeRows = _musteringSchemeCustomizedByRegistrations.GetAllRows().FindAll(x => x.Kjernetid == 1);
                                                    var availableCoreTime = FindAvailableTime(coreTimeRows);
                                                    if (availableCoreTime < _breakDrawnFromCoreTime) {
                                                        _breakDrawnFromCoreTime = availableCoreTime;
                                                    }
                                                }
                                            }
                                        } else {
                                            if (sumarbeidet >= minutesAfterWhichBreakHasToBe || sumarbeidet == 0) {
                                                // A day whose worked minutes minus the break still
                                                // reach the threshold counts the whole break as not
                                                // taken; otherwise only the part that exceeds the
                                                // working time left is counted.
                                                if (sumarbeidet - pauselengde >= minutesAfterWhichBreakHasToBe) {
                                                    breakAmountNotTaken = pauselengde;
                                                } else {
                                                    breakAmountNotTaken = pauselengde - theWorkingTimeLeft;
                                                }
                                            } else {
                                                breakAmountNotTaken = 0;
                                            }
                                        }
                                        // Marks the amount from this branch as final, including 0,
                                        // so the default at the end does not replace it.
                                        weShouldReplaceCounterValue = true;
                                    } else {
                                        // With no working time left, the same day-total test as
                                        // above decides between setting notEnoughTimeInPos2 and
                                        // deducting nothing.
                                        if (sumarbeidet >= minutesAfterWhichBreakHasToBe || sumarbeidet == 0) {
                                            notEnoughTimeInPos2 = true;
                                        } else {
                                            breakAmountNotTaken = 0;
                                            weShouldReplaceCounterValue = true;
                                        }
                                    }
                                }
                            } else {
                                // Employee have no break registrations and must get break within (minutesAfterWhichBreakHasToBe)
                                breakHandledAsActiveTime = true;
                            }
                        }

                        // When the other break runs past the zone, the deduction grows to the
                        // allowed maximum and the surplus is recorded as too much break. For
                        // example, with a scheduled 30 and a maximum of 45, result 51 gets 15
                        // minutes and, with flexitime, a -15 flex entry.
                        if (theOtherBreakOverflowsTheBreakZone == 1) {
                            breakLengthToSubtract = minutesToWhichTheBreakCanExceedLegalLength;
                            if (!prodberegning) {
                                uof_ResultatForMyePause((minutesToWhichTheBreakCanExceedLegalLength - pauselengde), (pauselengde - minutesToWhichTheBreakCanExceedLegalLength), costCenterNumber);
                            }
                        }

                        // In this branch ThereAreBreakRegistrations returned false, so a positive
                        // value can only be the correction total it copies out for absence rows
                        // with other codes. For example, a 30-minute deduction with 10 such
                        // minutes gives 20 not taken and a result-2 entry of 10 minutes.
                        if (breakRegistrationMinutes > 0) {
                            breakAmountNotTaken = breakLengthToSubtract - breakRegistrationMinutes;
                            if (breakRegistrationMinutes >= breakLengthToSubtract) {
                                CreateDailyResultEntry(0, 2, (double)breakLengthToSubtract / 60, breakLengthToSubtract, false, 0, 0, false, false, int.MinValue, _results);
                            } else {
                                CreateDailyResultEntry(0, 2, (double)breakRegistrationMinutes / 60, breakRegistrationMinutes, false, 0, 0, false, false, int.MinValue, _results);
                            }
                        } else if (!weShouldReplaceCounterValue) {
                            // Without a correction and without a value fixed earlier, the whole
                            // deduction length counts as not taken.
                            breakAmountNotTaken = breakLengthToSubtract;
                        }

                        // Only a positive amount is deducted. This call passes true as the fourth
                        // argument, sends haveAbsence as ikkefraskoft and passes
                        // breakHandledAsActiveTime as trekkfrainnetid.
                        if (breakAmountNotTaken > 0) {
                            // Reset these flags used by uof_TrekkPause
                            haveAbsence = false;
                            if (_absenteeismAbsenceCode?.FravaerskodeNr > 0) {
                                if (_absenteeismAbsenceCode.UtenPause == 1) {
                                    haveAbsence = true;
                                }
                            }

                            uof_TrekkPause(breakAmountNotTaken, prodberegning, trekkstart, true, stemplingsKodePause, haveAbsence,
                                false, breakHandledAsActiveTime, notEnoughTimeInPos2, raderForPausesonen);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Marks the zone before and/or after the breakzone as outside of core working time, when the break
        /// was registered before or after the breakzone and the scheme has flexitime zones.
        /// </summary>
        /// <param name="pauseForan">True if the break was registered before the breakzone</param>
        /// <param name="pauseEtter">True if the break was registered after the breakzone</param>
        /// <param name="prodberegning">If the calculation is for production schemes</param>
        /// <param name="raderForPausesonen">List of rows that hold information about the breakzone</param>
        private void HandleBreakInCoreTime(bool pauseForan, bool pauseEtter, bool prodberegning, List<BerBeregningCargo> raderForPausesonen) {
            // Nothing changes unless the scheme has flexitime zones and the break lay before or
            // after the zone.
            if (_schemeHasFlexitimeZones && (pauseForan || pauseEtter)) {
                List<BerBeregningCargo> theSchemeToHandle;
                if (prodberegning) {
                    // The Kjernetid flag is cleared on the production or the mustering copy of the
                    // scheme, whichever the calculation runs on.
                    theSchemeToHandle = _productionSchemeCustomizedByRegistrations.GetAllRows();
                } else {
                    theSchemeToHandle = _musteringSchemeCustomizedByRegistrations.GetAllRows();
                }

                // The neighbours are found by zone number relative to the last row of the break
                // zone, so the caller's list must not be empty; uof_pause calls this only after
                // checking that it has rows.
                var lastOneInBreakZone = raderForPausesonen[raderForPausesonen.Count - 1].SoneNr;
                if(pauseForan) {
                    // For the earlier neighbour the last row with the preceding zone number is
                    // cleared; for the later neighbour, below, the first row with the following
                    // zone number is cleared.
                    var pauseFor = theSchemeToHandle.LastOrDefault(x => x.SoneNr == lastOneInBreakZone - 1);
                    if (pauseFor != null) {
                        pauseFor.Kjernetid = 0;
                    }
                }
                if (pauseEtter) {
                    var pauseEtt = theSchemeToHandle.FirstOrDefault(x => x.SoneNr == lastOneInBreakZone + 1);
                    if (pauseEtt != null) {
                        pauseEtt.Kjernetid = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts result 51 to compensate for pause that overshot break zone.
        /// </summary>
        /// <param name="resultat51">Minutes bigger than allowed break to disregard in second result codes.</param>
        /// <param name="resultatFleks">Minutes bigger than allowed break to disregard that has been subtracted from flexitime.</param>
        /// <param name="kstedNr">Cost center number</param>
        private void uof_ResultatForMyePause(int resultat51, int resultatFleks, long kstedNr) {
            // Result 51 is always written. The flex entry and the _breakFlexMinutes addition
            // happen only with flexitime zones, and callers pass a negative flex amount equal to
            // minus the surplus.
            CreateDailyResultEntry(0, 51, (double)resultat51 / 60, resultat51, false, 0, 0, false, false, int.MinValue, _results);
            if (_schemeHasFlexitimeZones) {
                CreateDailyResultEntry(0, 2, (double)resultatFleks / 60, resultatFleks, false, 0, 0, false, false, int.MinValue, _results);
                _breakFlexMinutes = _breakFlexMinutes + resultatFleks;
            }
            if (kstedNr > 0) {
                // The cost-center copy uses the negated cost center number as the first argument
                // and repeats only result 51, not the flex entry.
                CreateDailyResultEntry((kstedNr * -1), 51, (double)resultat51 / 60, resultat51, false, 0, 0, false, false, int.MinValue, _results);
            }
        }

        /// <summary>
        /// Oppretter resultatrad for Ulovlig pause, og evt. fleksresultatrad.
        /// </summary>
        /// <param name="pauseLengde">Antall min. pause som er feriet.</param>
        /// <param name="antMinStemplet">Antall min. pause som er tatt.</param>
        /// <param name="maksPause">Antall min. man kan ta i pause</param>
        /// <param name="kstedNr">Cost center number, if there is one.</param>
        private void uof_ResultatUlovligPause(int pauseLengde, int antMinStemplet, int maksPause, long kstedNr) {
            // The break rule of the mustering calculation picks the rule whose
            // TrekkKategoriUlovlig gives the category for illegal minutes; a missing value or 0
            // falls back to 2.
            int pausenr = _calculationSchemeContentMusteringScheme.BreakRule;
            var trekkFleks = _globalData.PauseregelListe[pausenr].TrekkKategoriUlovlig;
            if (trekkFleks == int.MinValue || trekkFleks == 0) {
                trekkFleks = 2;
            }
            // The minutes above the maximum go to result 52 and the allowed surplus between the
            // scheduled break and the maximum goes to result 51. For example, with a scheduled 30,
            // 50 registered and a maximum of 45, result 52 gets 5 and result 51 gets 15.
            CreateDailyResultEntry(0, 52, (double) (antMinStemplet - maksPause) / 60, (antMinStemplet - maksPause), false, 0, 0, false, false, int.MinValue, _results);
            CreateDailyResultEntry(0, 51, (double) (maksPause - pauseLengde) / 60, (maksPause - pauseLengde), false, 0, 0, false, false, int.MinValue, _results);

            if (_schemeHasFlexitimeZones) {
                // With category 2 the whole overrun, 30 minus 50 = -20 in the example, is one
                // entry, and _breakFlexMinutes drops by 20.
                if (trekkFleks == 2) {
                    //Straffes ikke eller straffes med fleks
                    CreateDailyResultEntry(0, trekkFleks, (double) (pauseLengde - antMinStemplet) / 60, (pauseLengde - antMinStemplet), false, 0, 0, false, false, int.MinValue, _results);
                    _breakFlexMinutes = (_breakFlexMinutes + pauseLengde) - antMinStemplet;
                } else {
                    //Fleks etter regel, og ja til å straffes med fleks
                    CreateDailyResultEntry(0, trekkFleks, (double) (maksPause - antMinStemplet) / 60, (maksPause - antMinStemplet), false, 0, 0, false, false, int.MinValue, _results);

                    CreateDailyResultEntry(0, 2, (double) (pauseLengde - maksPause) / 60, (pauseLengde - maksPause), false, 0, 0, false, false, int.MinValue, _results);
                }
            }

            if (kstedNr > 0) {
                // Cost-center copies repeat results 52 and 51 but not the flex entries.
                CreateDailyResultEntry((kstedNr * -1), 52, (double)(antMinStemplet - maksPause) / 60, (antMinStemplet - maksPause), false, 0, 0, false, false, int.MinValue, _results);
                CreateDailyResultEntry((kstedNr * -1), 51, (double)(maksPause - pauseLengde) / 60, (maksPause - pauseLengde), false, 0, 0, false, false, int.MinValue, _results);
            }
        }

        /// <summary>
        /// Creates result entry for not utilized break and subsequent flex time.
        /// </summary>
        /// <param name="pauseLengde">Amount minutes of feriet pause.</param>
        /// <param name="antMinStemplet">Amount minutes of taken pause.</param>
        /// <param name="prodberegning">If the calculation is for production schemes</param>
        /// <param name="kstedNr">Cost center number, if there is one.</param>
        private void uof_ResultatIkkeBenyttetPause(int pauseLengde, int antMinStemplet, bool prodberegning, long kstedNr) {
            // Only the mustering calculation writes results here. For example, a 30-minute break
            // with 20 minutes taken adds a result-2 entry of 10 and raises _breakFlexMinutes by 10
            // when the scheme has flexitime zones.
            if (_schemeHasFlexitimeZones && !prodberegning) {
                CreateDailyResultEntry(0, 2, (double) (pauseLengde - antMinStemplet) / 60, (pauseLengde - antMinStemplet), false, 0, 0, false, false, int.MinValue, _results);
                _breakFlexMinutes = (_breakFlexMinutes + pauseLengde) - antMinStemplet;
            }
            if (!prodberegning) {
                // Result 50 carries the unused minutes whether or not the scheme has flexitime
                // zones, and it is repeated for the cost center when there is one.
                CreateDailyResultEntry(0, 50, (double) (pauseLengde - antMinStemplet)/60, (pauseLengde - antMinStemplet), false, 0, 0, false, false, int.MinValue, _results);
                if (kstedNr > 0) {
                    CreateDailyResultEntry((kstedNr * -1), 50, (double)(pauseLengde - antMinStemplet) / 60, (pauseLengde - antMinStemplet), false, 0, 0, false, false, int.MinValue, _results);
                }
            }
        }

        /// <summary>
        /// Checks if breaks were registered in the export within the time frame of the breakzone or as a absence registration within the time period of the breakzone.<br/>
        /// Absence registration from resultmessages also counts in.
        /// </summary>
        /// <param name="breakCode">Code for break used to subtract taken break</param>
        /// <param name="productionCalculation">Is the calculation for the production scheme</param>
        /// <param name="breakLength">How long the break is</param>
        /// <param name="breakRegistrationMinutes">Output, amount of minutes the registrations is about</param>
        /// <param name="breakRegistrationsBeforBreakZone">Output, if to break is before the breakzone</param>
        /// <param name="breakRegistrationsAfterBreakZone">Output, if to break is after the breakzone</param>
        /// <param name="absenceRegistrations">Output, if the break was a fravær</param>
        /// <param name="inFromAbsenceRegistration">Output, if the break starts with a result message registration for fravær</param>
        /// <param name="rowForBreakAsAbsence">Output, the row where the break is taken as absence</param>
        /// <param name="isExtraHoursZone">Is it extra hours zone or not</param>
        /// <param name="rowsForBreakZone">List of rows that holds information about the breakzone</param>
        /// <returns>True if there are registrations within the breakzone</returns>
        private bool ThereAreBreakRegistrations(int breakCode,
                                                bool productionCalculation,
                                                int breakLength,
                                                out int breakRegistrationMinutes,
                                                out bool breakRegistrationsBeforBreakZone,
                                                out bool breakRegistrationsAfterBreakZone,
                                                out bool absenceRegistrations,
                                                out bool inFromAbsenceRegistration,
                                                out BerBeregningCargo rowForBreakAsAbsence,
                                                bool isExtraHoursZone,
                                                List<BerBeregningCargo> rowsForBreakZone) {

            // All out values are set before the empty-zone check because the method can return
            // early; a zone with no rows returns false with zero minutes.
            var ret = false;
            breakRegistrationMinutes = 0;
            breakRegistrationsBeforBreakZone = false;
            breakRegistrationsAfterBreakZone = false;
            absenceRegistrations = false;
            inFromAbsenceRegistration = false;
            rowForBreakAsAbsence = null;
            if (rowsForBreakZone.Count == 0) { return false; }
            // regMinute is reused by every case for the minutes of the interval being handled.
            var regMinute = 0;
            // regMinCorr adds up the minutes of absence rows with other codes that apply only in
            // core time; it is returned as the registered minutes when no break minutes are found.
            var regMinCorr = 0;
            var indexNextFraStempCode = -1;

            // The rows flagged in the B2 case are taken from the scheme that matches the
            // calculation, but the zone rows passed in are flagged directly.
            var theScheme = _musteringSchemeCustomizedByRegistrations;
            if(productionCalculation) {
                theScheme = _productionSchemeCustomizedByRegistrations;
            }

            // Only registrations whose overtime code is negative take part in the break scan.
            var possibleBreakRegistrations = _registrationsWithOvertimeAndAbsenceInfo
                .Where(x => x.StemplingsData.RegistrationOvertimeCode < 0).ToList();

            var possibleBreakRegistrationsCount = possibleBreakRegistrations.Count;
            BerBeregningCargo stempBerFra = null;

            // Holds the index of the last registration that was handled without skipping. B1 and
            // B4 entries right after it are ignored because the B2 or B5 at that index already
            // counted the interval between them.
            var aLastHandledIndex = -2;

            // The loop starts at 1 and stops before the last registration so that each case can
            // read its neighbours at i - 1 and i + 1. The first and last registrations are
            // examined only after the loop.
            for (var i = 1; i < possibleBreakRegistrationsCount - 1; i++) {
                //Ignore manual flag
                if (possibleBreakRegistrations[i].AntallMinutterEtter00 < rowsForBreakZone?[0].FraMinutter) {
                    if (possibleBreakRegistrations[i].StemplingsData.Flagg > 0
                        || (possibleBreakRegistrations[i].StemplingsData.RegistrationType != "B2"
                            && possibleBreakRegistrations[i].StemplingsData.RegistrationType != "B5")) {
                        continue;
                    }

                    if (i < possibleBreakRegistrationsCount - 1) {
                        if (possibleBreakRegistrations[i + 1].AntallMinutterEtter00 < rowsForBreakZone?[rowsForBreakZone.Count - 1].TilMinutter) {
                            continue;
                        }
                    }
                }

                // Registrations after the zone's last end minute are ignored.
                if (possibleBreakRegistrations[i].AntallMinutterEtter00 > rowsForBreakZone?[rowsForBreakZone.Count - 1].TilMinutter) { continue; }

                var fromMinutes = possibleBreakRegistrations[i].AntallMinutterEtter00;
                // stempBerFra is the zone row that starts at the registration's minute, or the
                // first zone row when none does; later cases flag rows from here onwards.
                stempBerFra = rowsForBreakZone?.FirstOrDefault(x => x.FraMinutter == fromMinutes);

                if (stempBerFra == null) { stempBerFra = rowsForBreakZone[0]; }
                var regType = possibleBreakRegistrations[i].StemplingsData.RegistrationType;
                switch (regType) {
                    case ("B1"):
                        // Det kom i stemplingsfila en „start av arbeidstid“ innenfor pausesonen.
                        if (aLastHandledIndex == i - 1 || (possibleBreakRegistrations[i - 1].StemplingsData.RegistrationType == "B5"
                            && possibleBreakRegistrations[i - 1].StemplingsData.RegistrationAbsenceCode != breakCode)) { continue; }

                        if (isExtraHoursZone) {
                            breakRegistrationMinutes = (breakRegistrationMinutes + (possibleBreakRegistrations[i].AntallMinutterEtter00 - possibleBreakRegistrations[i - 1].AntallMinutterEtter00));
                        } else {
                            breakRegistrationMinutes = (breakRegistrationMinutes + (possibleBreakRegistrations[i].AntallMinutterEtter00 - possibleBreakRegistrations[i - 1].AntallMinutterEtter00));
                            // Outside the extra-hours zone, the zone row that ends at this B1 is
                            // flagged as break-registered and the before-zone flag is set. A
                            // preceding B5 with the break code also marks the break as absence.
                            var tilMinutter = possibleBreakRegistrations[i].AntallMinutterEtter00;
                            stempBerFra = rowsForBreakZone.FirstOrDefault(x => x.TilMinutter == tilMinutter);

                            if (stempBerFra == null) { stempBerFra = rowsForBreakZone[0]; }

                            stempBerFra.PauseStemplet = 1;
                            breakRegistrationsBeforBreakZone = true;
                            if (possibleBreakRegistrations[i - 1].StemplingsData.RegistrationType == "B5"
                                && possibleBreakRegistrations[i - 1].StemplingsData.RegistrationAbsenceCode == breakCode) { absenceRegistrations = true; }
                        }
                        break;
                    case ("B2"):
                        // Det kom i stemplingsfila en „stopp av arbeidstid“ innenfor pausesonen
                        if (isExtraHoursZone) {
                            // In the extra-hours zone the interval to the next registration is
                            // counted in full when it ends before core time ends. Otherwise it is
                            // counted in full or only up to _coreTimeEnd, depending on
                            // uof_ErOvertidEtter for the absence zone start.
                            if (possibleBreakRegistrations[i + 1].AntallMinutterEtter00 < _coreTimeEnd) {
                                regMinute = possibleBreakRegistrations[i + 1].AntallMinutterEtter00 - possibleBreakRegistrations[i].AntallMinutterEtter00;
                            } else {
                                GetAbsenceZone(productionCalculation, out DateTime _, out var absenceZoneStart);
                                if (uof_ErOvertidEtter(absenceZoneStart)) {
                                    regMinute = possibleBreakRegistrations[i + 1].AntallMinutterEtter00 - possibleBreakRegistrations[i].AntallMinutterEtter00;
                                } else {
                                    regMinute = _coreTimeEnd - possibleBreakRegistrations[i].AntallMinutterEtter00;
                                }
                                // With an absence code for core time, the minutes between
                                // core-time end and break-zone end are written as a negative entry
                                // in the code's category. The same minutes go as a positive entry
                                // in its deduction category when that category is positive.
                                if (_absenteeismCodeForCoreTime > 0) {
                                    // there are absence registrations during core time
                                    var pausesoneSlutt = hentPausesoneSlutt(productionCalculation);
                                    var kjernetidSlutt = hentKjernetidSlutt(productionCalculation);
                                    var diffMinutes = (int)(pausesoneSlutt.Subtract(kjernetidSlutt)).TotalMinutes;
                                    var categoryNumber = _globalData.FravaerskodeListe[_absenteeismCodeForCoreTime].KategoriNr;
                                    CreateDailyResultEntry(0, categoryNumber, (double) (0-diffMinutes)/60, (0-diffMinutes), false, 0, 0, false, false, int.MinValue, _results);
                                    categoryNumber = _globalData.FravaerskodeListe[_absenteeismCodeForCoreTime].TrekkKategoriNr;
                                    if (categoryNumber > 0) {
                                        CreateDailyResultEntry(0, categoryNumber, (double) diffMinutes/60, diffMinutes, false, 0, 0, false, false, int.MinValue, _results);
                                    }
                                }
                            }

                            breakRegistrationMinutes = breakRegistrationMinutes + regMinute;
                            break;
                        }

                        // For the normal zone the interval runs from this B2 to the next
                        // registration, with special handling when the next one is a B4 with a
                        // code other than the break code.
                        regMinute = (possibleBreakRegistrations[i + 1].AntallMinutterEtter00 - possibleBreakRegistrations[i].AntallMinutterEtter00);
                        if (possibleBreakRegistrations[i + 1].StemplingsData.RegistrationType == "B4"
                            && possibleBreakRegistrations[i + 1].StemplingsData.RegistrationAbsenceCode != breakCode) {
                            var isAtEndOfBreakZone = false;
                            // A B4 past the zone end is cut back to the zone end. For example,
                            // with a B2 at 700, a B4 at 780, the zone ending at 750 and a
                            // 30-minute break, 80 minutes become 50.
                            if (possibleBreakRegistrations[i + 1].AntallMinutterEtter00 > rowsForBreakZone?[rowsForBreakZone.Count - 1].TilMinutter) {
                                isAtEndOfBreakZone = true;
                                regMinute = rowsForBreakZone[rowsForBreakZone.Count - 1].TilMinutter - possibleBreakRegistrations[i].AntallMinutterEtter00;
                            }

                            // When the cut interval is longer than the break, the absence code's
                            // KunIKtid decides the outcome. With KunIKtid set to 1 the whole
                            // interval counts, at least the break length, and StempKode is cleared
                            // on the covered rows. Otherwise only the break length counts, and the
                            // row is returned as the break taken as absence.
                            if (regMinute > breakLength) {
                                var absenceCode = possibleBreakRegistrations[i + 1].StemplingsData.RegistrationAbsenceCode;
                                var fCargo = _globalData.FravaerskodeListe[absenceCode];
                                if (isAtEndOfBreakZone) {
                                    if (fCargo.KunIKtid == 1) {
                                        regMinute = rowsForBreakZone[rowsForBreakZone.Count - 1].TilMinutter - possibleBreakRegistrations[i].AntallMinutterEtter00;
                                        indexNextFraStempCode = rowsForBreakZone.IndexOf(stempBerFra);
                                        var curentStart = rowsForBreakZone.FirstOrDefault(x => x.TilMinutter == possibleBreakRegistrations[i + 1].AntallMinutterEtter00)
                                                          ?? rowsForBreakZone[rowsForBreakZone.Count - 1];
                                        var indexOfcurentStart = rowsForBreakZone.IndexOf(curentStart);
                                        // Clears StempKode from the start row through the row
                                        // ending at the B4, or through the last zone row when no
                                        // row ends there.
                                        for (var j = indexNextFraStempCode; j <= indexOfcurentStart; j++) {
                                            rowsForBreakZone[j].StempKode = 0;
                                        }

                                        if (regMinute < breakLength) { regMinute = breakLength; }
                                        breakRegistrationMinutes = breakRegistrationMinutes + regMinute;
                                    } else {
                                        regMinute = breakLength;
                                        breakRegistrationMinutes = breakRegistrationMinutes + regMinute;
                                        inFromAbsenceRegistration = true;
                                        rowForBreakAsAbsence = stempBerFra;
                                    }
                                } else {
                                    // Inside the zone a long interval counts in full; StempKode is
                                    // cleared on the covered rows only when the absence code has
                                    // KunIKtid set to 1.
                                    breakRegistrationMinutes = breakRegistrationMinutes + regMinute;
                                    if (fCargo.KunIKtid == 1) {
                                        indexNextFraStempCode = rowsForBreakZone.IndexOf(stempBerFra);
                                        var theClosestRowForBreakAsAbsence = rowsForBreakZone.FirstOrDefault(x => x.TilMinutter == possibleBreakRegistrations[i + 1].AntallMinutterEtter00) ?? rowsForBreakZone[rowsForBreakZone.Count - 1];
                                        var indexOfClosestRow = rowsForBreakZone.IndexOf(theClosestRowForBreakAsAbsence);
                                        for (var j = indexNextFraStempCode; j <= indexOfClosestRow; j++) {
                                            rowsForBreakZone[j].StempKode = 0;
                                        }
                                    }
                                }
                            } else {
                                breakRegistrationMinutes = breakRegistrationMinutes + regMinute;
                                // A short interval that was cut at the zone end still reports that
                                // the break runs into an absence registration.
                                if (isAtEndOfBreakZone) { inFromAbsenceRegistration = true; }
                            }
                        } else {
                            breakRegistrationMinutes = breakRegistrationMinutes + regMinute;
                            // A following B4 with the break code marks the registered break as
                            // absence.
                            if (possibleBreakRegistrations[i + 1].StemplingsData.RegistrationType == "B4"
                                && possibleBreakRegistrations[i + 1].StemplingsData.RegistrationAbsenceCode == breakCode) { absenceRegistrations = true; }
                        }
                        // Flags PauseStemplet on the scheme rows from the start row up to the row
                        // that starts at the next registration; when that row comes earlier or is
                        // not found, the range ends one row after the start.
                        var schemeRows = theScheme.GetAllRows();
                        var stempBer = theScheme.FirstOrDefault(x => x.FraMinutter == possibleBreakRegistrations[i + 1].AntallMinutterEtter00);
                        var posSetToBreak = schemeRows.IndexOf(stempBer);
                        indexNextFraStempCode = schemeRows.IndexOf(stempBerFra);
                        if (posSetToBreak < indexNextFraStempCode) { posSetToBreak = indexNextFraStempCode + 1; }
                        foreach (var schemeRow in schemeRows) {
                            if (schemeRows.IndexOf(schemeRow) >= indexNextFraStempCode && schemeRows.IndexOf(schemeRow) <= posSetToBreak) { schemeRow.PauseStemplet = 1; }
                        }

                        //This is to prevent a break being marked as comming after the breakzone when the breakzone has no flexitime zone periods
                        if (stempBerFra == rowsForBreakZone[rowsForBreakZone.Count - 1] && _schemeHasFlexitimeZones && regMinute > stempBerFra.SoneLengde) {
                            breakRegistrationsAfterBreakZone = true;
                            _breakAfterCoreTime = possibleBreakRegistrations[i + 1].AntallMinutterEtter00 - _coreTimeEnd;
                            if (_breakAfterCoreTime < 0) { _breakAfterCoreTime = 0; }
                        }
                        break;
                    case ("B4"):
                        // Det kom i stemplingsfila et resultatmelding som tilsa at det ikke var registrert noe innenfor pausesonen
                        if (aLastHandledIndex == i - 1 || possibleBreakRegistrations[i].StemplingsData.RegistrationAbsenceCode != breakCode) { continue; }
                        breakRegistrationMinutes = (breakRegistrationMinutes + (possibleBreakRegistrations[i].AntallMinutterEtter00 - possibleBreakRegistrations[i-1].AntallMinutterEtter00));
                        stempBerFra.PauseStemplet = 1;
                        absenceRegistrations = true;
                        break;
                    case ("B5"):
                        // Det kom i stemplingsfila en rad med resultatmelding ’b5’ innenfor pausesonen
                        // Det vil også komme en tilhørende rad med resultatmelding ’fra’. Disse radene representerer fravær
                        if (possibleBreakRegistrations[i].StemplingsData.RegistrationAbsenceCode != breakCode) {
                            var registrationAbsenceCode = possibleBreakRegistrations[i].StemplingsData.RegistrationAbsenceCode;
                            if (_globalData.FravaerskodeListe[registrationAbsenceCode].KunIKtid != 1) { continue; }
                            regMinute = possibleBreakRegistrations[i + 1].AntallMinutterEtter00 - possibleBreakRegistrations[i].AntallMinutterEtter00;
                            CreateDailyResultEntry(0, 2, (double)regMinute / 60 * -1, regMinute * -1, false, 0, 0, false, false, int.MinValue, _results);
                            regMinCorr = regMinCorr + regMinute;
                            continue;
                        }

                        // A B5 with the break code adds the interval to the next registration and
                        // flags the zone rows from the start row up to the row before the one that
                        // starts at the next registration.
                        breakRegistrationMinutes = breakRegistrationMinutes + (possibleBreakRegistrations[i + 1].AntallMinutterEtter00 - possibleBreakRegistrations[i].AntallMinutterEtter00);
                        absenceRegistrations = true;
                        var aCorrespondingAbsenceRow = rowsForBreakZone.FirstOrDefault(x => x.FraMinutter == possibleBreakRegistrations[i + 1].AntallMinutterEtter00);
                        if (aCorrespondingAbsenceRow == null) { aCorrespondingAbsenceRow = stempBerFra; }
                        indexNextFraStempCode = rowsForBreakZone.IndexOf(stempBerFra);
                        // If the matching row comes before the start row, the row right after the
                        // start is used, so at least the start row is flagged.
                        if (rowsForBreakZone.IndexOf(aCorrespondingAbsenceRow) < indexNextFraStempCode) { aCorrespondingAbsenceRow = rowsForBreakZone[indexNextFraStempCode + 1]; }
                        var indexOfCorrespondingRow = rowsForBreakZone.IndexOf(aCorrespondingAbsenceRow);
                        for (var j = indexNextFraStempCode; j <= indexOfCorrespondingRow - 1; j++) {
                            rowsForBreakZone[j].PauseStemplet = 1;
                        }
                        break;
                    default:
                        break;
                }
                aLastHandledIndex = i;
            }

            // The loop skipped the first and last registrations; with flexitime zones they are
            // used here to write negative flex for parts of the zone not covered by the
            // registrations.
            if (breakRegistrationMinutes > 0) {
                if (possibleBreakRegistrationsCount > 0 && _schemeHasFlexitimeZones) {
                    if (possibleBreakRegistrations[0].StemplingsData.RegistrationType == "B4"
                        && _globalData.FravaerskodeListe[possibleBreakRegistrations[0].StemplingsData.RegistrationAbsenceCode].KunIKtid == 1
                        && possibleBreakRegistrations[0].AntallMinutterEtter00 > rowsForBreakZone[0].FraMinutter) {
                        //Inserts flexitime before registration has started
                        regMinute = possibleBreakRegistrations[0].AntallMinutterEtter00 - rowsForBreakZone[0].FraMinutter;
                        CreateDailyResultEntry(0, 2, (double)regMinute / 60 * -1, (regMinute) * -1, false, 0, 0, false, false, int.MinValue, _results);
                    }
                    if (possibleBreakRegistrations[possibleBreakRegistrationsCount - 1].StemplingsData.RegistrationType == "B5"
                        && _globalData.FravaerskodeListe[possibleBreakRegistrations[possibleBreakRegistrationsCount - 1].StemplingsData.RegistrationAbsenceCode].KunIKtid == 1
                        && possibleBreakRegistrations[possibleBreakRegistrationsCount - 1].AntallMinutterEtter00 < rowsForBreakZone[rowsForBreakZone.Count - 1].TilMinutter) {
                        // Inserts flexitime after registration ends
                        regMinute = rowsForBreakZone[rowsForBreakZone.Count - 1].TilMinutter - possibleBreakRegistrations[possibleBreakRegistrationsCount - 1].AntallMinutterEtter00;
                        CreateDailyResultEntry(0, 2, (double)regMinute / 60 * -1, (regMinute) * -1, false, 0, 0, false, false, int.MinValue, _results);
                    }
                    // In the mustering calculation a trailing B2 before the zone end also gives
                    // negative flex for the rest of the zone.
                    if (possibleBreakRegistrations[possibleBreakRegistrationsCount - 1].StemplingsData.RegistrationType == "B2"
                        && !productionCalculation
                        && possibleBreakRegistrations[possibleBreakRegistrationsCount - 1].AntallMinutterEtter00
                        < rowsForBreakZone[rowsForBreakZone.Count - 1]
                            .TilMinutter) { //Let's add flexitime if not all of the break is taken
                        regMinute = rowsForBreakZone[rowsForBreakZone.Count - 1].TilMinutter - possibleBreakRegistrations[possibleBreakRegistrationsCount - 1].AntallMinutterEtter00;
                        CreateDailyResultEntry(0, 2, (double)regMinute / 60 * -1, (regMinute) * -1, false, 0, 0, false, false, int.MinValue, _results);
                    }
                }

                // True is returned only when break minutes were found; otherwise the core-time
                // absence correction, if any, is handed back through breakRegistrationMinutes with
                // a false result.
                ret = true;
            } else if (regMinCorr > 0) {
                breakRegistrationMinutes = regMinCorr;
            }

            return ret;
        }

        /// <summary>
        /// Returns end of breakzone.
        /// </summary>
        /// <param name="prod">If this is done for the production scheme or the mustering scheme.</param>
        /// <returns>Date and time where the breakzone ends.</returns>
        private DateTime hentPausesoneSlutt(bool prod) {
            // DateTime.MinValue is returned when the rounding list has no break row.
            var endTime = DateTime.MinValue;
            List<CalculationRoundingCargo> scheme;
            if (prod) {
                scheme = _calculationRoundingListProd;
            } else {
                scheme = _calculationRoundingList;
            }
            // The rounding list is chosen by calculation type, and the last row typed 'P' gives
            // the end time.
            var pauseRow = scheme.LastOrDefault(x => x.TypeTid == 'P');
            if (pauseRow != null) {
                endTime = pauseRow.TilTid;
            }
            return endTime;
        }

        /// <summary>
        /// Returns end of core time.
        /// </summary>
        /// <param name="prod">If this is done for the production scheme or the mustering scheme.</param>
        /// <returns>Date and time where the core time ends.</returns>
        private DateTime hentKjernetidSlutt(bool prod) {
            // DateTime.MinValue is returned when the rounding list has no core-time row.
            var endTime = DateTime.MinValue; List<CalculationRoundingCargo> scheme;
            if (prod) {
                scheme = _calculationRoundingListProd;
            } else {
                scheme = _calculationRoundingList;
            }
            // The last row typed 'K' gives the end; the caller subtracts this value from the
            // break-zone end to get the minutes between them.
            var coreTimeRow = scheme.LastOrDefault(x => x.TypeTid == 'K');
            if (coreTimeRow != null) {
                endTime = coreTimeRow.TilTid;
            }
            return endTime;
        }

    }
}
