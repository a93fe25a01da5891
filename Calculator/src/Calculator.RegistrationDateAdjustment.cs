/*
 * Prepares one position's registrations for the calculation date BerDato and decides whether that
 * day can be calculated yet. uof_justerStempDato works in place on the shared list
 * _registrationsWithOvertimeAndAbsenceInfo. It may first add an automatic in. It then removes rows
 * that belong to the previous day, to the next day or to outside the day extension, and rewrites
 * their Dato and RegistrationDate fields. Finally it copies the remaining time-ordered rows into
 * _results.Stemplinger. The flag _hasNegativeDayExtension switches most steps between a window
 * reaching forward past midnight and one reaching back into the previous day. The returned integer
 * tells the caller how far processing got.
 */
namespace Calculator
{
    using Calmeria.Cargo.Beregning;
    using Calmeria.Cargo.Grunndata;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Calmeria.Cargo;
    using SupportLibrary.Extensions;

    /// <summary>
    /// HAndles all stuff resulting from calculating time usage on a employee in a period.
    /// </summary>
    public partial class Calculator
    {
        /// <summary>
        /// Returns 0 when a batch run hits yesterday before its day extension has passed, 1 when
        /// there is nothing calculable, and 2 when no rows are left for the day after filtering. It
        /// returns 3 after the remaining rows were copied into _results.Stemplinger. It also sets
        /// _automaticInInScheme. Each filter reads the shared list as the earlier removals left it,
        /// so the order of the steps below decides which rows survive.
        /// </summary>
        private int uof_justerStempDato()
        {
            // A rounding entry of the automatic time type marks the scheme as having automatic in.
            // FirstOrDefault yields null when there is no such entry, which leads to the else
            // branch.
            CalculationRoundingCargo klSjalv = _calculationRoundingList.FirstOrDefault(x => x.TypeTid == CalculatorConstants.CalculationRoundingTypeTime_Automatic);

            bool autInnFravFortsett = false;

            if (klSjalv != null)
            {
                _automaticInInScheme = true;

                // When absence continues even with automatic in, automatic in is suppressed as
                // long as the last used absence code has a nonzero number. Otherwise, or when that
                // setting is off, automatic in is allowed.
                if (_absenceContinuesEvenIfAutomaticInInScheme)
                {
                    if ((!ReferenceEquals(null, _lastUsedAbsenceCode)) && (_lastUsedAbsenceCode.FravaerskodeNr != 0))
                        autInnFravFortsett = false;
                    else
                        autInnFravFortsett = true;
                }
                else
                {
                    autInnFravFortsett = true;
                }
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. AutomaticInn in schema. autInn: {autInnFravFortsett}. autInnFravFortsett: {_absenceContinuesEvenIfAutomaticInInScheme}");
            }
            else
            {
                _automaticInInScheme = false;
                autInnFravFortsett = false;
            }

            // This first count includes rows with StempKode 0. With a negative day extension, the
            // day's rows are looked up under the previous date.
            List<BerStemplingerRad> registrationsForBerDate = null;
            if (_hasNegativeDayExtension == false)
            {
                registrationsForBerDate = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.Dato == BerDato);
            }
            else
            {
                registrationsForBerDate = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.Dato == BerDato.AddDays(-1));
            }

            // Automatic in is tried only for a day with at most one row, outside online runs.
            // uof_automatiskInn makes further checks and may append a B1 row to the shared list
            // and the results.
            if (registrationsForBerDate.Count <= 1)
            {
                if ((autInnFravFortsett) && !_onLine)                          //live regning gör automatiskInn i Job Manager. Sen automatiskStämpel...
                {
                    uof_automatiskInn(registrationsForBerDate);
                }
            }

            // Both settings are times of day used as minutes after midnight. For example, a day
            // extension of 04:30 gives dognUtvidelseMin 270.
            int dognUtvidelseMin = (int)(_calculationSchemeContentMusteringScheme.CalculationForm.DognUtvidelse.TimeOfDay.TotalMinutes);
            int nydagEtterMin = (int)(_calculationSchemeContentMusteringScheme.CalculationForm.NydagEtter.TimeOfDay.TotalMinutes);
            // dognUtvidet is the date the extension reaches into: the day after BerDato normally,
            // and the day before with a negative extension.
            DateTime dognUtvidet = BerDato.AddDays(1);

            if (_hasNegativeDayExtension)
            {
                dognUtvidet = BerDato.AddDays(-1);
            }

            // This second count ignores rows with StempKode 0, so a day holding only such rows
            // counts as having no stamps below.
            if (_hasNegativeDayExtension == false)
            {
                registrationsForBerDate = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.Dato == BerDato && x.StemplingsData.StempKode != 0);
            }
            else
            {
                registrationsForBerDate = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.Dato == BerDato.AddDays(-1) && x.StemplingsData.StempKode != 0);
            }

            if (registrationsForBerDate.Count < 1)                        // nu har vi inga stämplar, men Frånvaro eller Automatisk inn kanske gör denna dag beräkningsbar.                     
            {
                // frsInnom is only ever set without a negative extension. With a negative
                // extension, a day without stamps always returns 1 here.
                bool frsInnom = false;
                if (_hasNegativeDayExtension == false)
                {
                    // This finds a date whose rows include one for this position from the
                    // calculator's own terminal. If the first of those rows is a B4 inside the
                    // absence zone, the day stays calculable. When no date matches, the default
                    // pair has a null Value.
                    KeyValuePair<DateTime, List<RegistreringCargo>> skindl = _positionData.Registreringer.FirstOrDefault(x => x.Value.Any(y => y.PositionId == _results.PositionId && y.Terminal == CalculatorConstants.TerminalId));
                    List<RegistreringCargo> normalToIn = skindl.Value;
                    if (!normalToIn.IsNullOrEmpty() && (normalToIn[0].RegistrationType == "B4") && (uof_erIFravaerSonen(normalToIn[0].RegistrationDateAndTime) == true))
                        frsInnom = true;
                }

                if (!frsInnom) //denna dagen har inga stämplar och frånvaro finns inte i frånvarozon på denna dag.
                {
                    // Rows registered on later days and rows dated yesterday are removed from the
                    // shared list before 1 is returned.
                    RemoveAllNextDaysRegistrations();
                    RemoveRegistrationsThatBelongToYesterday();

                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. No registrations found");
                    return 1;
                }
            }

            // A batch run for yesterday stops while the current time of day is still before the
            // extension end. For example, with an extension of 270 minutes (04:30) and a run at
            // 03:00 (180 minutes), it returns 0.
            if (_onLine == false && _hasNegativeDayExtension == false && BerDato.Date == DateTime.Now.Date.AddDays(-1) && dognUtvidelseMin > (int)(DateTime.Now.TimeOfDay.TotalMinutes))
            {
                /*OK, yesterday are not done since day still has day-extension.  So we'll shortcut here.*/
                Log.Debug($"Calculation date {BerDato} does not end until {_calculationSchemeContentMusteringScheme.CalculationForm.DognUtvidelse.TimeOfDay} and can not be calculated yet. Emplyoyee: {PositionId}. Schema: {_calculationSchemeContentMusteringScheme.CalculationForm.SkjemaNr}.");
                return 0;
            }

            // With a normal extension, rows dated yesterday are dropped. With a negative extension
            // the window reaches backwards, so rows registered on later days are dropped instead.
            if (_hasNegativeDayExtension == false)
            {
                RemoveRegistrationsThatBelongToYesterday();
            }
            else
            {
                RemoveAllNextDaysRegistrations();
            }

            int nextDayStrechesBackMinutes;
            // If tomorrow's scheme has a negative extension, the rows that tomorrow reaches back
            // to claim are taken out of this day.
            if (uof_NesteDagErNegativ(out nextDayStrechesBackMinutes))
            {
                RemoveRegistrationsThatBelongToNextDay(nextDayStrechesBackMinutes);
            }

            // firstRemovedRegistration receives the first row cut off by the window and is passed
            // later to RemoveRegistrationsThatPairWithNextDay. It stays null when nothing was cut.
            RegistreringCargo firstRemovedRegistration;
            if (_hasNegativeDayExtension == false)
            {
                RemoveNextDaysRegistrationOutsideDayExtension(dognUtvidet, dognUtvidelseMin, out firstRemovedRegistration);
            }
            else
            {
                RemovePreviousDaysRegistrationThatDoesNotBelongToThisNegativeDayScheme(dognUtvidelseMin, out firstRemovedRegistration);
            }

            // This loop normalises every row, not only the day's. Every row ends with
            // RegistrationTimeCountedAs equal to RegistrationDateAndTime.
            foreach (BerStemplingerRad rad in _registrationsWithOvertimeAndAbsenceInfo)     //I detta läge skall registreringsdatum och time_counted_as vara omändrat.
            {
                if (rad.StemplingsData.Flagg == 8)
                {
                    rad.StemplingsData.RegistrationDate = rad.StemplingsData.Dato;                                              //över midnatt-stämpel, set datum som stämpad.

                    if ((_hasNegativeDayExtension == true) && (rad.StemplingsData.Dato >= BerDato))
                    {
                        // Under a negative extension, a flag 8 row dated on or after BerDato moves
                        // one day back in both fields. For example, Dato on the 11th becomes the
                        // 10th.
                        rad.StemplingsData.RegistrationDate = rad.StemplingsData.Dato.AddDays(-1);
                        rad.StemplingsData.Dato = rad.StemplingsData.RegistrationDate;
                    }
                }
                else if (rad.StemplingsData.Dato != rad.StemplingsData.RegistrationDate)                                        //normalstämpel nästa dag. Flyttas till beräknade datumet.
                {
                    // Without a negative extension, only rows dated on or after BerDato take their
                    // RegistrationDate as Dato. Earlier rows keep their Dato.
                    if (_hasNegativeDayExtension == false)
                    {
                        if (rad.StemplingsData.Dato >= BerDato)
                        {
                            rad.StemplingsData.Dato = rad.StemplingsData.RegistrationDate;
                        }
                    }
                    else
                    {
                        rad.StemplingsData.Dato = rad.StemplingsData.RegistrationDate;
                    }
                }
                if (rad.StemplingsData.RegistrationTimeCountedAs != rad.StemplingsData.RegistrationDateAndTime)
                {
                    rad.StemplingsData.RegistrationTimeCountedAs = rad.StemplingsData.RegistrationDateAndTime;
                }
            }

            if ((_registrationsWithOvertimeAndAbsenceInfo.Count == 1))
            {
                if ((_registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationType == "B2") || (_registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationType == "B5"))
                    return 1;             //ingen beräkningsbar försöks bara skicka ut utan ut/in.
            }

            if (!_registrationsWithOvertimeAndAbsenceInfo.Where(x => x.StemplingsData.StempKode != 0).Any())      //inga ordiarie stämplingar finns, relmeld skickas för ev IE/UE eller IK/UK stämpel som ligger på ny dag.
            {
                return 1;
            }

            if (_hasNegativeDayExtension == false)      //Ta inte med denna logik för negativ dagsförlängning. Sista inn kan komma sent ibland, och vi vill ha med hela dagen i sån flexen ofta. 
            {
                List<BerStemplingerRad> regsThisDayOnly = _registrationsWithOvertimeAndAbsenceInfo.Where(x => x.StemplingsData.Dato == BerDato).ToList();

                // If the day's first row is B1 outside the absence zone, its last row is not B2,
                // and tomorrow's work starts before 02:00 of tomorrow (BerDato plus 26 hours), all
                // of this day's rows are removed. A start at 01:30 qualifies; a start at 06:00
                // does not.
                if (regsThisDayOnly.Any() && regsThisDayOnly[0].StemplingsData.RegistrationType == "B1")  //if first reg of day is IN (and only that)
                {
                    DateTime firstInThisDay = regsThisDayOnly[0].StemplingsData.RegistrationDateAndTime;

                    DateTime nextDayWorkStart;
                    if ((!uof_erIFravaerSonen(firstInThisDay)) && (regsThisDayOnly[regsThisDayOnly.Count - 1].StemplingsData.RegistrationType != "B2") && (GetNextDayWorkhoursStart(out nextDayWorkStart)))
                    {
                        if (nextDayWorkStart < BerDato.AddDays(1).AddHours(2))  //if next day work start (anywhere from 00:00) is before 02:00 (26:00) on next day 
                        {
                            // The loop walks the separate list regsThisDayOnly, so removing from
                            // the shared list inside it does not disturb the iteration.
                            foreach (BerStemplingerRad minREgOtherDay in regsThisDayOnly)  //remove single registration, not to interfere with night regs.
                            {
                                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Registration removed after 22:00. Reg type: {minREgOtherDay.StemplingsData.RegistrationType} Reg time: {minREgOtherDay.StemplingsData.RegistrationDateAndTime}");
                                _registrationsWithOvertimeAndAbsenceInfo.Remove(minREgOtherDay); //remove single registration, not to interfere with night regs.
                            }
                        }
                    }
                }
            }

            // sto holds the time of the previous row and is used below to measure gaps against
            // nydagEtterMin. It starts at the last row dated BerDato, or at a fallback when the
            // day has none.
            DateTime sto = DateTime.MinValue;

            if (_hasNegativeDayExtension == false)
            {
                // LastOrDefault takes the last matching row in list order.
                BerStemplingerRad lastReg = _registrationsWithOvertimeAndAbsenceInfo.LastOrDefault(x => x.StemplingsData.Dato == BerDato);

                if (lastReg != null)
                {
                    sto = lastReg.StemplingsData.RegistrationDate.ReplaceTime(lastReg.StemplingsData.Time);
                }
                else
                {
                    // With no row dated BerDato, rows registered on the previous date are
                    // examined. If the first of them is B1, or B4 without the planned-absence-end
                    // flag, and lies outside the absence zone, all of those rows are removed.
                    List<BerStemplingerRad> registrationsInLastPreviousDay = _registrationsWithOvertimeAndAbsenceInfo.Where(x => x.StemplingsData.RegistrationDate == BerDato.AddDays(-1)).ToList();
                    if (registrationsInLastPreviousDay.Any())   //ta bort noll-dagsförlängning!
                    {
                        if ((registrationsInLastPreviousDay[0].StemplingsData.RegistrationType == "B1") || ((registrationsInLastPreviousDay[0].StemplingsData.RegistrationType == "B4") && (registrationsInLastPreviousDay[0].StemplingsData.Flagg != CalculatorConstants.RegistrationFlagPlannedAbsenceEnd)))         //noll-förlängning, inte godkänd av osynlig godkännare.
                        {
                            if (!uof_erIFravaerSonen(registrationsInLastPreviousDay[0].StemplingsData.RegistrationDateAndTime))
                            {
                                foreach (BerStemplingerRad minREgLastDay in registrationsInLastPreviousDay)  //remove single registration, not to interfere with night regs.
                                {
                                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Registration removed from day extension. Reg type: {minREgLastDay.StemplingsData.RegistrationType} Reg time: {minREgLastDay.StemplingsData.RegistrationDateAndTime}");
                                    _registrationsWithOvertimeAndAbsenceInfo.Remove(minREgLastDay);
                                }
                            }
                        }
                    }
                    // The fallback for sto is the last row with a nonzero StempKode, or BerDato at
                    // midnight when there is none. A first list row that is B1 and registered
                    // after BerDato also resets sto to BerDato.
                    BerStemplingerRad lastRegAnyDay = _registrationsWithOvertimeAndAbsenceInfo.LastOrDefault(x => x.StemplingsData.StempKode != 0);   //om inte lastReg finns på BerDato.
                    if (lastRegAnyDay != null)
                    {
                        sto = lastRegAnyDay.StemplingsData.RegistrationDateAndTime;
                    }
                    else
                    {
                        sto = this.BerDato;
                    }
                    if ((_registrationsWithOvertimeAndAbsenceInfo.Any()) && (_registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationDate > BerDato) && (_registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.RegistrationType == "B1"))
                    {
                        sto = this.BerDato;
                    }
                }
            }
            List<BerStemplingerRad> orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay;

            // Under a negative extension, the day's rows carry the date dognUtvidet, which is the
            // previous date.
            if (_hasNegativeDayExtension == false)
            {
                orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.Dato == BerDato);
            }
            else
            {
                orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.Dato == dognUtvidet);
            }

            if (orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay.Count < 1)
            {
                return 2;
            }

            if ((orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay.Count == 1) && (orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[0].StemplingsData.RegistrationType == "B1") && (_registrationsWithOvertimeAndAbsenceInfo.Count == 1))
            {
                return 1;
            }

            // Registrations at or after the next day's work start are removed only when the day
            // holds an in outside the absence zone. They are treated as belonging to the next
            // day's schedule.
            if (GetNextDayWorkhoursStart(out DateTime workHoursStartNextDay)) //Remove moring In registrations if inside next days schedule.
            {
                // workHoursStartNextDay is the absence-zone start of tomorrow's scheme, as
                // returned by GetNextDayWorkhoursStart.
                BerStemplingerRad firstIn = orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay.FirstOrDefault(x => x.StemplingsData.RegistrationType == "B1" && x.StemplingsData.StempKode != 0 && !(uof_erIFravaerSonen(x.StemplingsData.RegistrationDateAndTime)));

                if (firstIn != null)
                {
                    foreach (BerStemplingerRad regRemove in orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay.FindAll(x => x.StemplingsData.RegistrationDateAndTime >= workHoursStartNextDay))
                    {
                        Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Registration removed because inside next days working hours. Reg type: {regRemove.StemplingsData.RegistrationType} Reg time: {regRemove.StemplingsData.RegistrationDateAndTime}");
                        _registrationsWithOvertimeAndAbsenceInfo.Remove(regRemove);
                    }

                    // The day list is rebuilt from the shared list, now excluding StempKode 0,
                    // because the earlier list still holds the removed rows.
                    orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.Dato == (_hasNegativeDayExtension ? dognUtvidet : BerDato) && x.StemplingsData.StempKode != 0);

                    if (orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay.Count < 1)
                    {
                        Log.Debug($"PositionId: {PositionId} on date: {BerDato}. No registrations left at this point");
                        return 2;
                    }
                }
            }

            // firstRemovedRegistration comes from the window step above. When it is null, this
            // call removes nothing.
            RemoveRegistrationsThatPairWithNextDay(firstRemovedRegistration, dognUtvidet, dognUtvidelseMin);

            // slutatForSkiftet holds the index of the first row that starts a new day, with -1
            // meaning none. sfInt holds the previous row's StempKode.
            bool slutatForSkiftetFortfarande = false;
            int sfInt = 0;
            int slutatForSkiftet = -1;
            if (_hasNegativeDayExtension == false)
            {
                // The list is rebuilt once more after the pairing removal and sorted by time, so
                // gaps below are measured between consecutive rows.
                orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.StempKode != 0 && x.StemplingsData.Dato == BerDato).OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();
            }
            else
            {
                orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.StempKode != 0 && x.StemplingsData.Dato == dognUtvidet).OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();
            }

            // The loop breaks when the gap from sto exceeds nydagEtterMin at a B1 or B4 row
            // (normal extension only), or at a B3 row not following StempKode 1. For example, with
            // nydagEtterMin 240, a last row at 14:00 and an in at 19:00 give 300 minutes, so the
            // in and every later row are cut. Rows before the break are copied into
            // _results.Stemplinger.
            for (int i = 0; i < orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay.Count; i++)
            {
                if ((orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.RegistrationType == "B1") || (orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.RegistrationType == "B4")) //registrationType 1 och 4
                {
                    if (_hasNegativeDayExtension == false)
                    {
                        DateTime staTmp = orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.RegistrationDate.ReplaceTime(orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.Time);
                        TimeSpan tsTmp = staTmp.Subtract(sto);

                        if (tsTmp.TotalMinutes > nydagEtterMin)
                        {
                            slutatForSkiftetFortfarande = true;
                            slutatForSkiftet = i;
                            break;
                        }
                    }
                }

                if (orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.RegistrationType == "B3" && (sfInt != 1)) //B3 + sfInt = 1 = ut
                {
                    TimeSpan tsTmp2 = orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.RegistrationDate.ReplaceTime(orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.Time).Subtract(sto);
                    if (tsTmp2.TotalMinutes > nydagEtterMin)
                    {
                        slutatForSkiftetFortfarande = true;
                        slutatForSkiftet = i;
                        break;
                    }
                }

                // Forcing Dato to BerDato moves rows from the previous date onto the calculation
                // date under a negative extension.
                orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.Dato = BerDato;
                sto = orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.RegistrationDate.ReplaceTime(orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.Time);
                sfInt = orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.StempKode;

                _results.Stemplinger.Add(orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.DeepCopy());
            }

            //Remove registrations if it does not fit the day time extension.
            if (slutatForSkiftetFortfarande && (_hasNegativeDayExtension == false))
            {
                // Removal starts at the breaking row. The rows before it have already been added
                // to the results.
                for (int i = slutatForSkiftet; i < orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay.Count; i++)
                {
                    Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Registration removed because it appears after nydag_etter. Reg type: {orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.RegistrationType} Reg time: {orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i].StemplingsData.RegistrationDateAndTime}");
                    _registrationsWithOvertimeAndAbsenceInfo.Remove(orderedRegistrationsWithOvertimeAndAbsenceInfoForThisDay[i]);
                }
            }

            return 3;
        }
    }
}
