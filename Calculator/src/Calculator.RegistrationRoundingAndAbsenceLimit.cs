/*
 * Rounds registration times, spreads rounding minutes over overtime zones, marks core-time
 * registrations and caps absence minutes for one position on BerDato. ue_avrund_stemp applies the
 * rule's step rounding through RegistrationsRoundingOff, then maps times inside 'A' lines of the
 * rounding list onto fixed rounded times, then calls MarkCoreTimeRegistrations.
 * uof_avrundSoneSkifte books rounding minutes into daily result rows through
 * uof_lagAvrundingResultat, and spills any remainder into following zones or into a new result
 * entry. LimitAbsence runs absence zone expansion, per-code absence maxima and a scheme-wide daily
 * cap in that order, and records each reduction in the rows' FravBegrensning. These steps share
 * and change class-level state: the registration list, the customized schemes and the daily
 * maximum minutes.
 */
#region

#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

#endregion

#endregion

namespace Calculator;

public partial class Calculator
{
    /// <summary>
    /// Books skalAvrundes rounding minutes starting in zone soneNr. The room left in the zone is
    /// its length minus the overtime already in it. If that room is enough, everything goes to
    /// dagligResRad; otherwise the room is filled and the rest spills into the following zone
    /// numbers. Example: SoneLengde 60, Ot 50 and 15 minutes to round put 10 minutes here and carry
    /// 5 to zone soneNr + 1. Zones of the same category keep absorbing minutes. The first zone of
    /// another category gets the whole remainder as a new daily result entry.
    /// </summary>
    private void uof_avrundSoneSkifte(int soneNr, int skalAvrundes, long jobbNr, DagligResultatTabellCargo dagligResRad, int kategoriNr, double faktor)
    {
        // A zero factor is treated as one, so the bookings below never multiply the minutes away
        // to nothing.
        if (faktor == 0)
        {
            faktor = 1;
        }

        // Looked up once so that every booking below, in this zone and in later ones, can mirror
        // onto the same row; it may be null.
        var avspasRad = _results.DagligResultat.FirstOrDefault(x => x.JobbNr == jobbNr && x.KategoriNr == 4);

        // The last scheme row with the start zone number supplies the zone length and the overtime
        // already placed in it. Without such a row, the whole amount is booked directly.
        var berRad = _musteringSchemeCustomizedByRegistrations.LastOrDefault(x => x.SoneNr == soneNr);

        if (berRad != null)
        {
            var resterendeInnenSone = berRad.SoneLengde - berRad.Ot;

            // The spill-over loop runs only when the rounding overflows the zone; this first call
            // books exactly the room that is left.
            if (resterendeInnenSone < skalAvrundes)
            {
                uof_lagAvrundingResultat(kategoriNr, resterendeInnenSone, faktor, dagligResRad, avspasRad);
                var ferdig = false;

                while (!ferdig)
                {
                    // Each pass first removes what the previous booking used, so skalAvrundes
                    // always holds the minutes not yet placed.
                    skalAvrundes = skalAvrundes - resterendeInnenSone;
                    soneNr += 1;
                    // When no further zone exists, the loop ends without booking the rest.
                    berRad = _musteringSchemeCustomizedByRegistrations.FirstOrDefault(x => x.SoneNr == soneNr);

                    if (berRad != null)
                    {
                        // The next zone's category is mapped into the caller's numbering before
                        // the comparison. Categories 1 and 20 become 11, and for callers below 10
                        // six is subtracted, so 11 turns into 5 and matches a caller category of
                        // 5.
                        var katNr = berRad.KategoriNr;

                        if (katNr == 1 || katNr == 20)
                        {
                            katNr = 11;
                        }

                        if (kategoriNr < 10)
                        {
                            katNr -= 6;
                        }

                        if (katNr == kategoriNr)
                        {
                            // For zones after the first, the full length counts as room and Ot is
                            // not subtracted. If the length is still too short, that much is
                            // booked and the loop moves on to the next zone.
                            resterendeInnenSone = berRad.SoneLengde;

                            if (resterendeInnenSone < skalAvrundes)
                            {
                                uof_lagAvrundingResultat(kategoriNr, resterendeInnenSone, faktor, dagligResRad, avspasRad);
                            }
                            else
                            {
                                uof_lagAvrundingResultat(kategoriNr, skalAvrundes, faktor, dagligResRad, avspasRad);
                                ferdig = true;
                            }
                        }
                        else
                        {
                            // A zone of another category ends the spill-over. The remainder goes
                            // into a new entry of that zone's category instead of into
                            // dagligResRad.
                            ferdig = true;
                            

                            if (faktor != 1)
                            {
                                // The original factor is kept only when it is one. Otherwise the
                                // overtime factor of the new zone's category is used (katNr + 6
                                // restores the 11–14 range when katNr was reduced).
                                faktor = uof_FinnFaktorForKategori(kategoriNr < 10 ? katNr + 6 : katNr);
                            }
                            // The entry gets hours (minutes times factor divided by 60) and
                            // rounded minutes. For example, 5 minutes at factor 1.5 give 0.125
                            // hours and 8 minutes, because 7.5 rounds away from zero.
                            CreateDailyResultEntry(jobbNr, katNr, skalAvrundes * faktor / 60d, (int)Math.Round(skalAvrundes * faktor, 0, MidpointRounding.AwayFromZero), false, 0, 0, false, false, int.MinValue, _results);
                            // Category 4 collects rounding for categories below 11 when that row
                            // exists.
                            if (kategoriNr < 11 && avspasRad != null)
                            {
                                // The mirror adds the factored minutes and then recomputes hours
                                // from the minute total, so the two fields stay in step.
                                avspasRad.DagligResultatResultatMin += (int)Math.Round(skalAvrundes * faktor, 0, MidpointRounding.AwayFromZero);
                                avspasRad.DagligResultatResultat = avspasRad.DagligResultatResultatMin / 60.0;
                            }
                            }
                    }
                    else
                    {
                        ferdig = true;
                    }
                }
            }
            else
            {
                uof_lagAvrundingResultat(kategoriNr, skalAvrundes, faktor, dagligResRad, avspasRad);
            }
        }
        else
        {
            uof_lagAvrundingResultat(kategoriNr, skalAvrundes, faktor, dagligResRad, avspasRad);
        }

    }

    /// <summary>
    /// Returns the wage group's overtime factor for categories 11 to 14. Any other category, or a
    /// missing wage group, gives 0.
    /// </summary>
    private double uof_FinnFaktorForKategori(int kategoriNr)
    {
        var faktor = 0d;

        if (_wageGroup != null)
        {
            switch (kategoriNr)
            {
                case 11:
                    faktor = _wageGroup.FactorForOt1;
                    break;

                case 12:
                    faktor = _wageGroup.FactorForOt2;
                    break;

                case 13:
                    faktor = _wageGroup.FactorForOt3;
                    break;

                case 14:
                    faktor = _wageGroup.FactorForOt4;
                    break;
            }

        }

        return faktor;
    }


    /// <summary>
    /// Denne her til rettet for AvrundIkkeMultiplisert   og avrunding egen kategori.
    /// </summary>
    private void uof_lagAvrundingResultat(int kategoriNr, int resultatIkkeMultiplisert, double faktor, DagligResultatTabellCargo dagligResRad, DagligResultatTabellCargo avspasRad)
    {
        // Applies one rounding amount to the daily row and, for categories below 11, to the
        // separate category 4 row. A null daily row makes the whole call do nothing, mirror
        // included. A factor above one rebuilds the minute total as ReellTid plus the new minutes,
        // times the factor, instead of adding to it: ReellTid 50, 10 minutes and factor 1.5 give
        // 90. A factor of one or less adds the unmultiplied minutes and also tracks them in
        // AvrundIkkeMultiplisert.
        if (dagligResRad == null) return;

        if (faktor > 1)
        {
            var resultat = dagligResRad.ReellTid + resultatIkkeMultiplisert;
            dagligResRad.DagligResultatResultatMin = (int)Math.Round(resultat * faktor, 0, MidpointRounding.AwayFromZero);
        }
        else
        {
            dagligResRad.DagligResultatResultatMin += resultatIkkeMultiplisert;
            dagligResRad.AvrundIkkeMultiplisert += resultatIkkeMultiplisert;
        }

        // Hours are recomputed from minutes after either branch, so the two fields agree.
        dagligResRad.DagligResultatResultat = dagligResRad.DagligResultatResultatMin / 60.0;

        if (kategoriNr < 11 && avspasRad != null)
        {
            // The Equals test keeps a row from getting the minutes twice when the category 4 row
            // is the daily row itself. Setting _noRoundingOffCategory4 turns the mirror off
            // completely.
            if (!_noRoundingOffCategory4 && !avspasRad.Equals(dagligResRad))
            {

                if (faktor > 1)
                {
                    var resultat = avspasRad.ReellTid + resultatIkkeMultiplisert;
                    avspasRad.DagligResultatResultatMin = (int)Math.Round(resultat * faktor, 0, MidpointRounding.AwayFromZero);
                }
                else
                {
                    avspasRad.DagligResultatResultatMin += resultatIkkeMultiplisert;
                    avspasRad.AvrundIkkeMultiplisert += resultatIkkeMultiplisert;
                }

                avspasRad.DagligResultatResultat = avspasRad.DagligResultatResultatMin / 60.0;
            }
        }
    }

    /// <summary>
    /// Runs the registration rounding for the day in three stages: rule-based step rounding, then
    /// table rounding from the 'A' lines of the mustering or production rounding list, then
    /// core-time marking. Neither rounding stage touches registrations flagged as planned absence
    /// start or end. The table stage reads RegistrationTimeCountedAs after the step rounding has
    /// already rewritten it.
    /// </summary>
    private void ue_avrund_stemp(bool prodberegning)
    {
        // With no registrations there is nothing to round, and core-time marking is skipped as
        // well.
        if (_registrationsWithOvertimeAndAbsenceInfo.Count < 1) { return; }

        RegistrationsRoundingOff(prodberegning);
        var roundingList = _calculationRoundingList;

        if (prodberegning)
        {
            roundingList = _calculationRoundingListProd;
        }


        // If uof_alleStemplingerUtenforFravsone returns true on a day that
        // IsAllDayPlannedAbsenceOnDate reports, the method returns before table rounding and
        // core-time marking. The step rounding above has already been applied by then.
        var allRegistrationsOutsideAbsenceZone = uof_alleStemplingerUtenforFravsone(out var alleStempSortert);

        if (allRegistrationsOutsideAbsenceZone && IsAllDayPlannedAbsenceOnDate(BerDato))
        {
            return;
        }

        // This is a deferred query. Any, the loops and FirstOrDefault each read the list again,
        // and the loop below changes the line objects in place, so later lookups see the anchored
        // dates.
        var avrundingsListe = roundingList.Where(x => x.TypeTid == 'A');

        if (avrundingsListe.Any())
        {
            foreach (var avrund in avrundingsListe)
            {
                // The stored times hold only a time of day. They are anchored to BerDato plus each
                // line's day offsets so they can be compared with full registration timestamps.
                avrund.FraTid = BerDato.AddDays(avrund.FratidDagnr).ReplaceTime(avrund.FraTid);
                avrund.TilTid = BerDato.AddDays(avrund.TiltidDagnr).ReplaceTime(avrund.TilTid);

                // Picks the date for the rounded time. A line within one day uses FraTid's date.
                // For a line that crosses midnight, a minute component of zero sends the result to
                // midnight of the next day, or to BerDato when the day extends backwards; an hour
                // after 20 stays on FraTid's date; anything else goes onto TilTid's date. Example:
                // for a line from 22:00 on day 0 to 06:00 on day 1, 23:30 lands on BerDato and
                // 05:30 on the next day.
                if (avrund.FratidDagnr == avrund.TiltidDagnr)
                {
                    avrund.AvrundetTid = avrund.FraTid.ReplaceTime(avrund.AvrundetTid);
                }
                else if (avrund.AvrundetTid.TimeOfDay.Minutes == 0)
                {
                    if (!_hasNegativeDayExtension)
                    {
                        avrund.AvrundetTid = BerDato.AddDays(1);
                    }
                    else
                    {
                        avrund.AvrundetTid = BerDato;
                    }
                }
                else if (avrund.AvrundetTid.TimeOfDay.Hours > 20)
                {
                    avrund.AvrundetTid = avrund.FraTid.ReplaceTime(avrund.AvrundetTid);
                }
                else
                {
                    avrund.AvrundetTid = avrund.TilTid.ReplaceTime(avrund.AvrundetTid);
                }
            }

            foreach (var regInfo in _registrationsWithOvertimeAndAbsenceInfo)
            {
                if (regInfo.StemplingsData.Flagg != CalculatorConstants.RegistrationFlagPlannedAbsenceStart && regInfo.StemplingsData.Flagg != CalculatorConstants.RegistrationFlagPlannedAbsenceEnd)
                {
                    var stempTid = regInfo.StemplingsData.RegistrationTimeCountedAs;
                    // Interval bounds are inclusive, and where lines overlap the first match wins.
                    // A registration outside every line keeps its time.
                    var avrundLinje = avrundingsListe.FirstOrDefault(x => x.FraTid <= stempTid && x.TilTid >= stempTid);

                    if (avrundLinje != null)
                    {
                        var avrundetTid = avrundLinje.AvrundetTid;

                        regInfo.StemplingsData.RegistrationTimeCountedAs = avrundetTid;
                        Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Registration Rounded off to: {avrundetTid} RegType: {regInfo.StemplingsData.RegistrationType}");
                    }
                }
            }
        }

        // Runs even when there are no 'A' lines, so core-time flags are set on every path that
        // gets this far.
        MarkCoreTimeRegistrations();        
    }

    /// <summary>
    /// Rounds each registration to the step of the active rounding rule. The rule number comes from
    /// the mustering scheme, or from the production scheme in a production run. Step and limit are
    /// stored as times of day and read as minutes, so 00:15 means a 15-minute step. A step of zero
    /// turns the rounding off, which also keeps RoundOffRegistration from dividing by zero.
    /// </summary>
    private void RegistrationsRoundingOff(bool isProductionCalculation)
    {
        var beregningsregelAvrunding = _calculationSchemeContentMusteringScheme.RoundingRule;

        if (isProductionCalculation)
        {
            beregningsregelAvrunding = _calculationSchemeContentProductionScheme.RoundingRule;
        }

        var avrundingBeregRegel = _globalData.BerAvrundingListe[beregningsregelAvrunding];

        var avrundStempTimer = (int)avrundingBeregRegel.BerAvrStemp.TimeOfDay.TotalMinutes;
        var grenseStempTimer = (int)avrundingBeregRegel.BerAvrStempGrense.TimeOfDay.TotalMinutes;

        if (avrundStempTimer > 0)
        {
            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Registration Rounding off present in rule: {beregningsregelAvrunding} isProductionCalculation: {isProductionCalculation}");

            foreach (var x in _registrationsWithOvertimeAndAbsenceInfo)
            {
                if (x.StemplingsData.Flagg != CalculatorConstants.RegistrationFlagPlannedAbsenceStart && x.StemplingsData.Flagg != CalculatorConstants.RegistrationFlagPlannedAbsenceEnd)
                {
                    var regTime = x.StemplingsData.RegistrationTimeCountedAs;

                    // A counted time still equal to the min-value constant falls back to the raw
                    // registration time.
                    if (regTime == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        regTime = x.StemplingsData.Time;
                    }

                    RoundOffRegistration(regTime, avrundStempTimer, grenseStempTimer, out var roundetOffTime, out var nextDay);

                    x.StemplingsData.RegistrationTimeCountedAs = roundetOffTime;

                    // When rounding pushes a time past midnight, the counted date and the
                    // registration date move forward one day and the flag is set to 8. On BerDato
                    // with a negative day extension the date stays as it is, but the rounded time
                    // is still stored.
                    if (nextDay)
                    {
                        if ((x.StemplingsData.RegistrationDate != BerDato) || !_hasNegativeDayExtension)
                        {
                            x.StemplingsData.RegistrationDateCountedAs = x.StemplingsData.RegistrationDateCountedAs.AddDays(1);
                            x.StemplingsData.RegistrationDate = x.StemplingsData.RegistrationDateCountedAs;
                            x.StemplingsData.Flagg = 8;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rounds a time to a multiple of roundingOffTo minutes after midnight, and rounds up once the
    /// remainder reaches roundingOffLimit. The quotient uses integer division, so forhold starts as
    /// the whole number of steps. Example with step 15 and limit 8: 07:53 is 473 minutes; 31 steps
    /// leave 8, which reaches the limit, so it becomes 480, or 08:00. 07:52 leaves 7 and goes back
    /// to 07:45. The difference is added to the original timestamp, so 23:55 becomes midnight of
    /// the next date.
    /// </summary>
    private void RoundOffRegistration(DateTime registrationTime, int roundingOffTo, int roundingOffLimit, out DateTime roundedOffTime, out bool nextDay)
    {
        nextDay = false;
        var timeInMinutes = (int)registrationTime.TimeOfDay.TotalMinutes;
        var forhold = (int)Math.Round((double)(timeInMinutes / roundingOffTo), 0, MidpointRounding.AwayFromZero);

        if ((timeInMinutes - roundingOffTo * forhold) >= roundingOffLimit)
        {
            forhold += 1;
        }
        var differenceInMin = (forhold * roundingOffTo) - timeInMinutes;

        roundedOffTime = registrationTime.AddMinutes(differenceInMin);

        // The next-day flag is set only when the rounded time lands after BerDato and after the
        // registration's own date. A time rounded within the same day, or onto an earlier date,
        // leaves it false.
        if (roundedOffTime.Date > BerDato && roundedOffTime.Date > registrationTime.Date)
        {
            nextDay = true;
        }
    }

    /// <summary>
    /// Flags core-time registrations and adds them to the result registrations. Nothing happens on
    /// days of partial sickness or statutory leave. Only types B1, B2 and B5 qualify. A B5 is
    /// skipped when its absence code is found with FremtidigFravaerskode 0; a code missing from the
    /// list does not cause a skip.
    /// </summary>
    private void MarkCoreTimeRegistrations()
    {
        if (!_partlySick && !_statutoryLeave)
        {
            foreach (var registration in _registrations)
            {
                var registrationType = registration.RegistrationType;

                if (registrationType != "B1" && registrationType != "B2" && registrationType != "B5") { continue; }

                if (registrationType == "B5")
                {
                    var absenceCode = registration.RegistrationAbsenceCode;
                    var registreringFravaerskode = _globalData.FravaerskodeListe.Values.FirstOrDefault(x => x.FravaerskodeNr == absenceCode);
                    if (registreringFravaerskode != null && registreringFravaerskode.FremtidigFravaerskode == 0)
                    {
                        continue;
                    }
                }
                // Only registrations that also appear in the overtime and absence list, with the
                // same type and timestamp, are considered.
                var wasAlreadyCalculated = _registrationsWithOvertimeAndAbsenceInfo.FirstOrDefault(x => x.StemplingsData.RegistrationType == registrationType && x.StemplingsData.RegistrationDateAndTime == registration.RegistrationDateAndTime);

                if (wasAlreadyCalculated != null)
                {
                    var stempFraTid = registration.RegistrationTimeCountedAs.TimeOfDay.TotalMinutes;

                    // The core-time window comes from the 'K' lines of the mustering rounding
                    // list. It is compared by minutes after midnight only, with inclusive bounds,
                    // and the production list is never used here.
                    var inKjernetiden = _calculationRoundingList.FirstOrDefault(x => x.FraTid.TimeOfDay.TotalMinutes <= stempFraTid && x.TilTid.TimeOfDay.TotalMinutes >= stempFraTid && x.TypeTid == 'K');

                    // Checking CoreTime first keeps a repeated call from adding the same
                    // registration to the results twice.
                    if (inKjernetiden != null && registration.CoreTime != 1)
                    {
                        registration.CoreTime = 1;
                        _results.Stemplinger.Add(registration);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caps the day's absence minutes in a fixed order: absence zone expansion, then per-code
    /// maximum absence, then the scheme rule that limits absence to the daily maximum (together
    /// with normal hours in mode 1). Reductions are recorded in each row's FravBegrensning; the
    /// rows themselves are not shortened. A non-production run resets _fravTimerDag first, while a
    /// production run leaves it as it is.
    /// </summary>
    private void LimitAbsence(bool productionCalculation, BerBeregningCargoList berBeregning)
    {
        var farvGrenser = _calculationSchemeContentMusteringScheme;

        if (productionCalculation)
        {
            farvGrenser = _calculationSchemeContentProductionScheme;
        }

        if (!productionCalculation)
        {
            _fravTimerDag = 0;
        }

        var anyAbscens = berBeregning.FirstOrDefault(x => x.FravKategoriNr > 0);

        // If no row has an absence category, there is nothing to limit.
        if (anyAbscens == null) return;

        var alleRaderBerBer = berBeregning.GetAllRows();

        if (alleRaderBerBer.Count < 1) { return; }

        HandleAbsenceZoneExpansion(productionCalculation, berBeregning);

        // After zone expansion, a day with no absence minutes ends here.
        if (berBeregning.GetSumFravMinutter() == 0) { return; }

        HandleAbsenceCodesWithMaxAllowedTimeOfAbsence(berBeregning);

        HandleSchemeRuleTheSumOfAbsenceAndNormalHoursAreLimitedToWorkHoursLenght(productionCalculation, berBeregning, farvGrenser, alleRaderBerBer);
    }

    /// <summary>
    /// Works out how many minutes go over the allowed maximum and removes them in stages, each
    /// returning what is still left. The order is: rows of the absenteeism code from the end of the
    /// day, then absence rows at the start of the day, then absence rows at the end. A restriction
    /// value of zero or less turns the rule off.
    /// </summary>
    private void HandleSchemeRuleTheSumOfAbsenceAndNormalHoursAreLimitedToWorkHoursLenght(bool productionCalculation, BerBeregningCargoList berBeregning, CalculationFormWithRelationsCargo scheme, List<BerBeregningCargo> alleRaderBerBer)
    {
        var fravRegel = scheme.CalculationForm.BerFrvNr;
        var berFrvBegrensning = _globalData.BerFravaerListe[fravRegel].AbsenceRestrictions;
        var fravTimerDag = GetAbsenceLenghtForDay(scheme, ref berFrvBegrensning);

        if (berFrvBegrensning <= 0)
        {
            return;
        }

        // Stores the daily maximum in minutes before the excess is computed, because
        // FindTimeToBeLimited subtracts _fravTimerDag.
        SetAbsenceHoursMaximumValues(productionCalculation, scheme, fravRegel, fravTimerDag);

        var fravTrekk = FindTimeToBeLimited(berBeregning, berFrvBegrensning, scheme);

        if (fravTrekk <= 0)
        {
            return;
        }

        fravTrekk = ReduceAbsenteeism(alleRaderBerBer, fravTrekk);

        if (fravTrekk == 0)
        {
            return;
        }

        fravTrekk = ReduceFromAbsenceAtStartOfDay(alleRaderBerBer, fravTrekk);

        if (fravTrekk == 0)
        {
            return;
        }

        ReduceAbsenceFromEndOfDay(alleRaderBerBer, fravTrekk);
    }

    /// <summary>
    /// Returns the scheme's working time length as the daily absence length. On statutory leave, a
    /// true result from IsAllDayAbsence or a set _automaticInInScheme forces restriction mode 1
    /// through the ref parameter, so normal hours also count toward the cap.
    /// </summary>
    private DateTime GetAbsenceLenghtForDay(CalculationFormWithRelationsCargo scheme, ref int berFrvBegrensning)
    {
        var fravTimerDag = scheme.WorkingTimeLength;

        if (_statutoryLeave)
        {
            var allDay = IsAllDayAbsence(out var fraklokkeslett);

            if (allDay || _automaticInInScheme)
            {
                berFrvBegrensning = 1;
            }
        }

        return fravTimerDag;
    }

    /// <summary>
    /// In mode 1 the excess is normal minutes plus absence minutes without norm plus statutory
    /// leave minutes, minus the daily maximum. Otherwise it is all absence minutes minus the
    /// maximum. Example in mode 1: 300 normal, 120 absence without norm, 60 leave and a 450 maximum
    /// leave 30 minutes to remove. A result of zero or less means nothing is removed.
    /// </summary>
    private int FindTimeToBeLimited(BerBeregningCargoList berBeregning, int berFrvBegrensning, CalculationFormWithRelationsCargo scheme)
    {
        var fravijobbdag = GetTotalMinutesForStatutoryLeaves(scheme);

        //Antall normal timer i jobben
        var normaltimeri = berBeregning.GetSumNormMinutter();

        //Antall fraværstimer i jobben
        var fravaeritimeri = berBeregning.GetSumFravMinutter();
        int fravTrekk;

        if (berFrvBegrensning == 1) //Begrens t1500 til arb.lengde
        {
            var fravUtenNorm = berBeregning.GetSumFravUNorm();
            fravTrekk = normaltimeri + fravUtenNorm + fravijobbdag - _fravTimerDag;
        }
        else
        {
            fravTrekk = fravaeritimeri - _fravTimerDag;
        }

        return fravTrekk;
    }

    private void HandleAbsenceCodesWithMaxAllowedTimeOfAbsence(BerBeregningCargoList berBeregning)
    {
        // The reduced total starts again at zero on each call and is then added to by
        // uof_begrensFravaer.
        _absenceReducedInMinutes = 0;
        var restSkalReduseres = berBeregning.GetSumBegrFrav();

        // Each pass of uof_begrensFravaer clears the limit markers of the codes it handles. The
        // loop repeats while a pass reports something left, and stops once it returns zero or
        // less.
        while (restSkalReduseres > 0)
        {
            if (uof_begrensFravaer(berBeregning) > 0)
            {
                restSkalReduseres = 1;
            }
            else
            {
                restSkalReduseres = 0;
            }
        }
    }

    /// <summary>
    /// Marks scheme rows as absence zone between an absence start (B3 or B5) and a following end
    /// (B3 or B4) with the same absence code, when LonnsgruppeFravUtvidet is 1. The bounds come
    /// from GetAbsenceZoneStartAndEndInMinutes; on an all-day planned absence day the production
    /// run reads them as for a non-production run. Production marks the customized production
    /// scheme. The other run marks berBeregning and skips pairs whose end carries a planned absence
    /// flag on an all-day planned absence day.
    /// </summary>
    private void HandleAbsenceZoneExpansion(bool productionCalculation, BerBeregningCargoList berBeregning)
    {
        var lHentFravaerstid = _wageGroup.LonnsgruppeFravUtvidet;
        Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Absence zone expantion allowed?: {lHentFravaerstid} ");
        var i = _registrationsWithOvertimeAndAbsenceInfo.Count;
        var fraTime = 0;
        var tilTime = 0;
        if (lHentFravaerstid == 1)
        {
            if (IsAllDayPlannedAbsenceOnDate(BerDato) & productionCalculation)
            {
                GetAbsenceZoneStartAndEndInMinutes(false, out fraTime, out tilTime);
            }
            else
            {
                GetAbsenceZoneStartAndEndInMinutes(productionCalculation, out fraTime, out tilTime);
            }

            var j = 0;
            var lTestFra = false;
            var lLoenn = 0;

            if (i > 0)
            {
                // The scan covers the second through the second-to-last registration. j holds the
                // start in minutes after midnight, and lTestFra says whether a start is waiting
                // for its end.
                for (var l = 1; l < i - 1; l++)
                {
                    var lFlagg = _registrationsWithOvertimeAndAbsenceInfo[l].StemplingsData.Flagg;
                    var lStempTypeB = _registrationsWithOvertimeAndAbsenceInfo[l].StemplingsData.RegistrationType;
                    var lLoennStemp = _registrationsWithOvertimeAndAbsenceInfo[l].StemplingsData.RegistrationAbsenceCode;

                    if ((lStempTypeB == "B3" ||
                         lStempTypeB == "B5") && j == 0)
                    {
                        lTestFra = true;
                        lLoenn = lLoennStemp;
                        j = _registrationsWithOvertimeAndAbsenceInfo[l].AntallMinutterEtter00;

                        if (j > fraTime)
                        {
                            j = tilTime;
                        }

                        continue;
                    }

                    if ((lStempTypeB == "B3" ||
                         lStempTypeB == "B4") && lTestFra &&
                        lLoenn == lLoennStemp)
                    {
                        var lTestTil = _registrationsWithOvertimeAndAbsenceInfo[l].AntallMinutterEtter00;
                        if (lTestTil < tilTime)
                        {
                            lTestTil = fraTime;
                        }

                        if (lTestTil != fraTime || j != tilTime)
                        {
                            if (productionCalculation)
                            {
                                uof_SettFravaerSone(j, lTestTil, _productionSchemeCustomizedByRegistrations);
                            }
                            else
                            {
                                if (!((lFlagg == CalculatorConstants.RegistrationFlagPlannedAbsenceStart || lFlagg == CalculatorConstants.RegistrationFlagPlannedAbsenceEnd) && _isAllDayPlannedAbsence))
                                {
                                    uof_SettFravaerSone(j, lTestTil, berBeregning);
                                }
                            }
                        }
                        // After a pair is handled, both markers are reset so the next start can be
                        // picked up.
                        lTestFra = false;
                        j = 0;
                    }
                    else
                    {
                        lTestFra = false;
                    }
                }
            }
        }
    }

    private bool DayStartsWithAbsence()
    {
        if (_registrationsWithOvertimeAndAbsenceInfo.Count > 0)
        {
            var firstRegestrationsType = _registrationsWithOvertimeAndAbsenceInfo.First().StemplingsData.RegistrationType;

            // Only the first registration in the list decides, and B3, B4 and B5 count as absence.
            if (firstRegestrationsType == "B3" || firstRegestrationsType == "B4" || firstRegestrationsType == "B5")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Takes the remaining excess from absence rows, walking back from the last row. A row with
    /// StempKode below 2 ends the walk. The exception is a day that matches the four-registration
    /// planned absence pattern, where such rows are passed over. Nothing is returned, so minutes
    /// that cannot be placed are not recorded anywhere else.
    /// </summary>
    private void ReduceAbsenceFromEndOfDay(List<BerBeregningCargo> alleRaderBerBer, int fravTrekk)
    {
        var registrationsAreFromHoursProposal = AllRegistrationsAreTemporaryAllDayAbsenceRegistrations();

        for (var i = alleRaderBerBer.Count - 1; i >= 0; i--)
        {
            if (alleRaderBerBer[i].StempKode < 2)
            {
                if ((_statutoryLeave && !IsAllDayPlannedAbsenceOnDate(BerDato) && !registrationsAreFromHoursProposal) || !registrationsAreFromHoursProposal)
                {
                    break;
                }
            }
            else
            {
                // An absence row that is not the last one is skipped when a B3 or B4 registration
                // with flag 0 has a counted time equal to the row's end time.
                if (i < alleRaderBerBer.Count - 1)
                {
                    var regAfterFraskrev = _registrationsWithOvertimeAndAbsenceInfo.FirstOrDefault(x => (x.StemplingsData.RegistrationType == "B3" || x.StemplingsData.RegistrationType == "B4") && x.StemplingsData.RegistrationTimeCountedAs == alleRaderBerBer[i].TilKlokke);

                    if (regAfterFraskrev != null && regAfterFraskrev.StemplingsData.Flagg == 0)
                    {
                        continue;
                    }
                }

                // Example: with 50 minutes left, a last row of 40 and a row of 30 before it, the
                // last row takes 40 and the one before it 10. The amounts add to whatever earlier
                // stages set.
                if (alleRaderBerBer[i].Tid >= fravTrekk)
                {
                    alleRaderBerBer[i].FravBegrensning += fravTrekk;
                    break;
                }

                var tid = alleRaderBerBer[i].Tid;
                alleRaderBerBer[i].FravBegrensning += tid;
                fravTrekk -= tid;
            }
        }
    }

    /// <summary>
    /// True only for exactly four registrations where the first has
    /// RegistrationFlagPlannedAbsenceStart and the fourth has RegistrationFlagPlannedAbsenceEnd.
    /// The middle two are not checked.
    /// </summary>
    private bool AllRegistrationsAreTemporaryAllDayAbsenceRegistrations()
    {
        if (_registrationsWithOvertimeAndAbsenceInfo.Count == 4
            && _registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceStart
            && _registrationsWithOvertimeAndAbsenceInfo[3].StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceEnd)
        {
            return true;
        }
        return false;

    }

    /// <summary>
    /// Runs only when DayStartsWithAbsence is true. It takes minutes from the leading rows in order
    /// and stops at the first row with StempKode below 2. Amounts are added to FravBegrensning, so
    /// they stack on anything set by earlier stages.
    /// </summary>
    private int ReduceFromAbsenceAtStartOfDay(List<BerBeregningCargo> alleRaderBerBer, int fravTrekk)
    {
        if (DayStartsWithAbsence())
        {
            foreach (var raderBerBer in alleRaderBerBer)
            {
                if (raderBerBer.StempKode < 2)
                {
                    break;
                }
                if (raderBerBer.Tid >= fravTrekk)
                {
                    raderBerBer.FravBegrensning += fravTrekk;
                    fravTrekk = 0;
                    break;
                }

                fravTrekk = fravTrekk - raderBerBer.Tid;
                raderBerBer.FravBegrensning += raderBerBer.Tid;
            }
        }

        return fravTrekk;
    }

    /// <summary>
    /// Takes the excess first from rows whose StempKode equals the absenteeism absence code,
    /// walking from the end. Without such a code, the amount is returned unchanged.
    /// </summary>
    private int ReduceAbsenteeism(List<BerBeregningCargo> alleRaderBerBer, int fravTrekk)
    {
        if (_absenteeismAbsenceCode != null)
        {
            for (var i = alleRaderBerBer.Count - 1; i >= 0; i--)
            {
                if (alleRaderBerBer[i].StempKode == _absenteeismAbsenceCode.FravaerskodeNr)
                {
                    if (alleRaderBerBer[i].Tid >= fravTrekk)
                    {
                        alleRaderBerBer[i].FravBegrensning += fravTrekk;
                        fravTrekk = 0;
                        break;
                    }

                    var tid = alleRaderBerBer[i].Tid;
                    alleRaderBerBer[i].FravBegrensning += tid;
                    fravTrekk -= tid;
                }
            }
        }

        return fravTrekk;
    }

    /// <summary>
    /// Stores the daily maximum in minutes: in _fravTimerDagProd for production and in
    /// _fravTimerDag otherwise. The rule's UseWorkHourLenght flag decides whether the value comes
    /// from the scheme's working time length or from the given length.
    /// </summary>
    private void SetAbsenceHoursMaximumValues(bool productionCalculation, CalculationFormWithRelationsCargo scheme, int fravRegel, DateTime fravTimerDag)
    {
        if (productionCalculation)
        {
            if (_globalData.BerFravaerListe[fravRegel].UseWorkHourLenght == 1)
            {
                _fravTimerDagProd = (int)scheme.WorkingTimeLength.TimeOfDay.TotalMinutes;
            }
            else
            {
                _fravTimerDagProd = (int)fravTimerDag.TimeOfDay.TotalMinutes;

            }
        }
        else
        {
            if (_globalData.BerFravaerListe[fravRegel].UseWorkHourLenght == 1)
            {
                _fravTimerDag = (int)scheme.WorkingTimeLength.TimeOfDay.TotalMinutes;
            }
            else
            {
                _fravTimerDag = (int)fravTimerDag.TimeOfDay.TotalMinutes;
            }
        }
    }

    /// <summary>
    /// For each statutory leave entry, adds its percentage of the scheme's working length in
    /// minutes. Outside statutory leave the total is 0.
    /// </summary>
    private int GetTotalMinutesForStatutoryLeaves(CalculationFormWithRelationsCargo scheme)
    {
        //Siden den er = 0 må vi gå over alle avvik og beregne denne summen på nytt.

        var fravijobbdag = 0;

        if (_statutoryLeave)
        {
            var normJobbMinutes = (int)scheme.WorkingTimeLength.TimeOfDay.TotalMinutes;
            foreach (var ansattAvvikCargo in _statutoryLeaveList)
            {
                //We need to round off the absence minutes here to not overrule what the exact on the day
                var resultatFravMinutterFodt = (int)(normJobbMinutes * ansattAvvikCargo.AvvikVerdi) / 100;

                // resultatFravMinutterFodt is truncated to int and then divided by 100 in integer
                // arithmetic, so 450 minutes at 40 give 180. Shares of zero or less are left out.
                if (resultatFravMinutterFodt > 0)
                {
                    fravijobbdag += resultatFravMinutterFodt;
                }
            }
        }

        return fravijobbdag;
    }

    /// <summary>
    /// Marks every row that lies wholly within the given minute range as absence zone; rows that
    /// only overlap it are left out. For categories above 1, the flexi and normal overtime values
    /// are cleared.
    /// </summary>
    private void uof_SettFravaerSone(int fraMinutter, int tilMinutter, BerBeregningCargoList berBeregning)
    {
        var berRows = berBeregning.GetAllRows().FindAll(x => x.FraMinutter >= fraMinutter && x.TilMinutter <= tilMinutter);

        if (berRows.Count < 1) { return; }

        foreach (var berRow in berRows)
        {
            berRow.FravaerSone = 1;

            if (berRow.KategoriNr > 1)
            {
                berRow.OFleks = 0;
                berRow.OFleksUtenGrense = 0;
                berRow.ONorm = 0;
            }
        }
    }

    /// <summary>
    /// Handles each absence code whose rows carry a maximum (BegrensetFravaer above 1), once per
    /// code. The excess over that maximum comes first from non-core rows in list order, then from
    /// core rows. Core rows are taken forward when the first core row's zone lies after the zone
    /// where the non-core share ended, and backward from the last core row otherwise. Every handled
    /// row has its marker cleared, which is what lets the caller's loop end.
    /// </summary>
    private int uof_begrensFravaer(BerBeregningCargoList berBeregning)
    {
        var fravBeg = 0;
        var restFrav = 0;
        var sKjernFravFunnet = 0;
        var arrBerFravType = new List<int>();
        var arrBerRader = berBeregning.GetAllRows().FindAll(x => x.BegrensetFravaer > 1);
        if (arrBerRader.Count < 1) { return 0; }
        foreach (var berRow in arrBerRader)
        {
            var sFravType = berRow.StempKode;

            if (!arrBerFravType.Contains(sFravType))
            {
                var arrBer = arrBerRader.FindAll(r => r.StempKode == sFravType);

                if (arrBer.Count == 0) { return 0; }

                // Only the first row's value is used as the maximum for all rows of the code.
                fravBeg = arrBer[0].BegrensetFravaer;

                if (fravBeg == 0) { return 0; }

                restFrav = 0;
                foreach(var r in arrBer)
                {
                    restFrav += r.Frav;
                }

                // A code with no absence minutes only has its markers cleared. The method then
                // returns 1 at once, so the caller runs another pass for the remaining codes.
                if (restFrav == 0)
                {
                    foreach (var r in arrBer)
                    {
                        r.BegrensetFravaer = 0;
                    }

                    return 1;
                }

                // Example: a maximum of 120 against 60 plus 90 minutes leaves 30 to remove; the
                // first non-core row of 60 takes all 30 and records its zone number. When the sum
                // is below the maximum the value is negative, and rows only have their markers
                // cleared.
                restFrav -= fravBeg;
                _absenceReducedInMinutes += restFrav;

                var rowsWithAbsenceCodeAndNonCoreTime = berBeregning.GetAllRows().Where(x => x.Kjernetid == 0 && x.BegrensetFravaer > 1 && x.StempKode == sFravType);

                if (rowsWithAbsenceCodeAndNonCoreTime.Any())
                {
                    foreach (var r in rowsWithAbsenceCodeAndNonCoreTime)
                    {
                        if (restFrav > 0)
                        {
                            if (r.Frav >= restFrav)
                            {
                                // Here FravBegrensning is overwritten rather than added to, unlike
                                // in the scheme-wide reduction stages.
                                r.FravBegrensning = restFrav;
                                restFrav = 0;
                                sKjernFravFunnet = r.SoneNr;
                            }
                            else
                            {
                                var tid = r.Frav;
                                r.FravBegrensning = tid;
                                restFrav -= tid;
                            }
                            r.BegrensetFravaer = 0;
                        }
                        else
                        {
                            r.BegrensetFravaer = 0;
                        }
                    }
                }

                var arrBKjerne = berBeregning.GetAllRows().FindAll(x => x.Kjernetid == 1 && x.StempKode == sFravType);

                if (arrBKjerne.Any())
                {
                    if (arrBKjerne[0].SoneNr > sKjernFravFunnet)
                    {
                        foreach (var r in arrBKjerne)
                        {
                            if (restFrav > 0)
                            {
                                if (r.Frav >= restFrav)
                                {
                                    r.FravBegrensning = restFrav;
                                    restFrav = 0;
                                }
                                else
                                {
                                    var tid = r.Frav;
                                    r.FravBegrensning = tid;
                                    restFrav -= tid;
                                }
                                r.BegrensetFravaer = 0;
                            }
                            else
                            {
                                r.BegrensetFravaer = 0;
                            }
                        }
                    }
                    else
                    {
                        for (var r = arrBKjerne.Count - 1; r >= 0; r--)
                        {
                            if (restFrav > 0)
                            {
                                if (arrBKjerne[r].Frav >= restFrav)
                                {
                                    arrBKjerne[r].FravBegrensning = restFrav;
                                    restFrav = 0;
                                }
                                else
                                {
                                    var tid = arrBKjerne[r].Frav;
                                    arrBKjerne[r].FravBegrensning = tid;
                                    restFrav -= tid;
                                }
                                arrBKjerne[r].BegrensetFravaer = 0;
                            }
                            else
                            {
                                arrBKjerne[r].BegrensetFravaer = 0;
                            }
                        }
                    }
                }

                arrBerFravType.Add(sFravType);
            }
        }

        // Returns the list's remaining limited-absence sum after this pass, which the caller
        // checks to decide whether to run again.
        fravBeg = berBeregning.GetSumBegrFrav();

        return fravBeg;
    }
}
