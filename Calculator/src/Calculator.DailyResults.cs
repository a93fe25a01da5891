/*
 * Builds one date's daily result rows (DagligResultat) for a position. ue_daglig_res merges the
 * zone-ordered temporary rows into the results through CreateDailyResultEntry. It then runs
 * rounding, fixed results, stored corrections and fixed amounts, and finally walks every row to
 * derive day counts, outgoing balances and corrected values; uof_dagligResDager turns minutes into
 * 0, a half or a whole day. CreateDailyResultEntry keys rows on category and job number and
 * creates, overwrites or adds to them. ue_deltid_mertid and its zoned variant move minutes between
 * categories in temporary rows, and ue_fast_antall writes agreed fixed amounts, with shared fields
 * such as _completelyCalculateThisDate carrying state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using log4net;

using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using Calmeria.Resources;

namespace Calculator
{
    public partial class Calculator
    {
        /**
	     * Legger til daglige resultater
	     */
        private int ue_daglig_res(CalculationResults results)
        {

            // Only a complete calculation of the date rebuilds rows from the temporary list and
            // applies corrections. Without it, only the balance pass further down runs, on
            // whatever rows results already holds.
            if (_completelyCalculateThisDate)
            {
                // Each temporary row is merged as today's value (not carried from yesterday),
                // without period rounding or percentage supplement. Its correction type is
                // int.MinValue, which CreateDailyResultEntry never writes over a stored type
                // because it is not positive. Rows with a zero result are dropped there, except
                // for categories 2 and 67.
                foreach (var row in _temporaryResultsList.GetAllRowsOrderedByZone())
                {
                    var jobbNr = row.JobbNr;
                    var kategoriNr = row.KategoriNr;
                    var minResultat = row.ResultatMin;
                    var faktor = row.Faktor;
                    var minIkkeMult = row.IkkeMultiplisert;

                    CreateDailyResultEntry(jobbNr, kategoriNr, row.Resultat, minResultat, false, faktor, minIkkeMult, false, false, int.MinValue, results);
                }

                // Rounding runs only after every temporary row has been merged, so it works on the
                // complete set of today's rows.
                ue_avrund_res();

                if (_finnishRestingTime)
                {
                    var beregningsDato = BerDato;
                    // The resting-time check runs only when the flag is set and the calculation
                    // date is a Monday; on any other weekday it is skipped even with the flag on.
                    if (beregningsDato.DayOfWeek == DayOfWeek.Monday)
                    {
                        uof_sjekkHviletid();
                    }
                }

                // Fixed results are applied before the stored corrections, so a correction below
                // can find and adjust a row that FixedResults created.
                FixedResults(results);

                List<ResultatkorreksjonCargo> korreksjonListe;
                // The lookup is keyed on the calculation date; the null check covers a date with
                // no stored corrections.
                _positionData.ResultatKorreksjonListe.TryGetValue(BerDato, out korreksjonListe);
                if (korreksjonListe != null)
                {
                    foreach (var korreks in korreksjonListe)
                    {
                        var jobbNr = korreks.JobbNr;
                        var kategoriNr = korreks.KategoriNr;
                        // A correction targets the first row with the same category and job
                        // number; if none exists, a row is created for it below.
                        var dagligResultat = results.DagligResultat
                            .FirstOrDefault(x => x.KategoriNr == kategoriNr && x.JobbNr == jobbNr);

                        if (dagligResultat != null)
                        {
                            dagligResultat.KorrTypeNr = korreks.KorreksjonsTypeNr;
                            // An approved row, or one whose source flag is 1, gets the correction
                            // value as a replacement. Any other row adds it to the correction it
                            // already holds. For example, two corrections of 1.5 and 2 on the same
                            // unapproved row add 3.5 to its existing correction.
                            if (dagligResultat.DagligResultatGodkjent > 0 ||
                                dagligResultat.DagligResultatKommerFra == 1)
                            {
                                dagligResultat.DagligResultatKorreksjon = korreks.Korreksjonsverdi;
                            }
                            else
                            {
                                dagligResultat.DagligResultatKorreksjon += korreks.Korreksjonsverdi;
                            }
                        }
                        else
                        {
                            // A correction without a matching row becomes a new row carrying the
                            // correction value and correction type, with the other figures at zero
                            // or at the MinValue markers. IsNew marks it as a row to be added
                            // rather than updated.
                            var resultatRad = new DagligResultatTabellCargo(PositionId, BerDato, jobbNr, kategoriNr, 0,
                                0, korreks.Korreksjonsverdi, 0, 0, 0, 0, 0, 0, 0, 0, double.MinValue, double.MinValue,
                                korreks.KorreksjonsTypeNr, int.MinValue, string.Empty, false, 0, 0, 0, 0, 0, 0, "", null, false);
                            resultatRad.IsNew = true;
                            results.DagligResultat.Add(resultatRad);
                        }
                    }
                }

                // Fixed amounts, attendance overtime and the customer rule run after the
                // correction loop, so rows they create receive no stored correction from it.
                ue_fast_antall();

                AttendanceOvertime();

                ue_kunde_regneregel();
            }

            // This pass runs in both complete and partial calculations. It turns each row's result
            // and correction into outgoing balances and corrected values in hours or in days.
            foreach (var dagligResultatTabellCargo in results.DagligResultat)
            {
                // int.MinValue is the "not set" marker for these integers; both are normalised to
                // 0, so a row without a correction type is handled as type 0.
                var korrTypeNr = dagligResultatTabellCargo.KorrTypeNr;
                if (korrTypeNr == int.MinValue)
                    korrTypeNr = 0;

                var overfortFraPeriodeAvrunding = dagligResultatTabellCargo.OverfortFraPeriodeavrunding;
                if (overfortFraPeriodeAvrunding == int.MinValue)
                    overfortFraPeriodeAvrunding = 0;

                // Rows with a negative correction type are skipped unless they carry an amount
                // transferred from period rounding. Such a row set by CreateDailyResultEntry with
                // period rounding and type -1 is therefore still processed.
                if (korrTypeNr >= 0 || overfortFraPeriodeAvrunding != 0)
                {
                    var kategoriNr = dagligResultatTabellCargo.KategoriNr;
                    // The category's day flag chooses the unit. With 0, balances are kept in
                    // hours. With any other value, balances are kept in days. Below 2, days are
                    // derived from minutes by threshold; with 2, the result itself is the day
                    // count.
                    var kategoriDagerFlagg = _globalData.KategoriListe[kategoriNr].KategoriDager;
                    if (kategoriDagerFlagg == int.MinValue)
                        kategoriDagerFlagg = 0;

                    // Vacation categories ignore the category setting and follow the employee: 1
                    // (days) when vacation is counted in days, otherwise 0 (hours).
                    // CreateDailyResultEntry applies the same override, so both must stay in step.
                    if (kategoriNr == _vacationCategory || kategoriNr == _vacationWithoutPayCategory)
                    {
                        if (_positionData.Employee.VacationCountedInDays)
                            kategoriDagerFlagg = 1;
                        else
                            kategoriDagerFlagg = 0;
                    }

                    // Sick-child and sick-caretaker categories take their day flag from
                    // SickChildDayHourCategory instead of the category list, as
                    // CreateDailyResultEntry does too.
                    if (kategoriNr == _sickChildCategory || kategoriNr == _sickCaretakerCategory)
                        kategoriDagerFlagg = SickChildDayHourCategory();

                    var fravtimerDag = 0;
                    // Production rows (positive job number) measure the day thresholds against
                    // _fravTimerDagProd; mustering and cost-center rows use _fravTimerDag.
                    if (dagligResultatTabellCargo.JobbNr > 0)
                        fravtimerDag = _fravTimerDagProd;
                    else
                        fravtimerDag = _fravTimerDag;

                    if (_completelyCalculateThisDate)
                    {
                        // Days are derived from the row's result minutes for flags 0 and 1.
                        // Vacation with a fixed value is left alone because CreateDailyResultEntry
                        // already set its day count from the calculation scheme.
                        if (kategoriDagerFlagg < 2)
                            if (kategoriNr != _vacationCategory // ikke lønnsomme dager og det ikke er ferie med fast antall
                                || !_usesFixedValueForVacation)
                            {
                                dagligResultatTabellCargo.DagligResultatDager = uof_dagligResDager(dagligResultatTabellCargo.DagligResultatResultatMin, kategoriNr, fravtimerDag);
                            }


                        // With flag 2, a positive result and no days yet, the result is moved into
                        // days and cleared. For example, result 1 and days 0 become days 1 and
                        // result 0.
                        if (kategoriDagerFlagg == 2 &&
                            dagligResultatTabellCargo.DagligResultatDager == 0 &&
                            dagligResultatTabellCargo.DagligResultatResultat > 0)
                        {
                            dagligResultatTabellCargo.DagligResultatDager = dagligResultatTabellCargo.DagligResultatResultat;
                            dagligResultatTabellCargo.DagligResultatResultat = 0;
                        }
                    }

                    // The provisional outgoing balance is incoming plus today's value, in hours
                    // for flag 0 and in days otherwise. The correction-type switch below may
                    // replace it.
                    if (kategoriDagerFlagg == 0)
                        dagligResultatTabellCargo.DagligResultatUt = dagligResultatTabellCargo.DagligResultatInn + dagligResultatTabellCargo.DagligResultatResultat;
                    else
                    {
                        //Lagt inn workaround for å forhindre at DagligResultatInnDager inneholder double.MinValue (default for DagligResultatCargo.DagligResultatInnDager).
                        if (dagligResultatTabellCargo.DagligResultatInnDager == double.MinValue)
                            dagligResultatTabellCargo.DagligResultatInnDager = 0d;
                        dagligResultatTabellCargo.DagligResultatUtDager = dagligResultatTabellCargo.DagligResultatInnDager + dagligResultatTabellCargo.DagligResultatDager;
                    }


                    // In a complete calculation, the corrected result starts as the day count for
                    // flag 2 and as the hour result otherwise. For flags below 2, the corrected
                    // day count is set to the MinValue marker so that the end of the loop
                    // recomputes it, unless the switch sets it first.
                    if (_completelyCalculateThisDate)
                    {
                        if (kategoriDagerFlagg == 2)
                            dagligResultatTabellCargo.KorrigertResultat = dagligResultatTabellCargo.DagligResultatDager;
                        else
                            dagligResultatTabellCargo.KorrigertResultat = dagligResultatTabellCargo.DagligResultatResultat;

                        if (kategoriDagerFlagg < 2)
                            dagligResultatTabellCargo.KorrigertResultatDager = double.MinValue;
                    }


                    // The correction type sets how the correction enters. 0 ignores it and clears
                    // it; 1 replaces today's value with it; 2 adds it to today's value; 3 takes it
                    // as the outgoing balance itself. Any other type keeps the values set above.
                    // For example, with incoming 10, result 7.5 and correction -1.5 in hours, type
                    // 2 gives outgoing 16 and corrected 6, while type 3 gives outgoing -1.5 and
                    // corrected 7.5.
                    switch (korrTypeNr)
                    {
                        case 0:
                            if (kategoriDagerFlagg == 0)
                            {
                                dagligResultatTabellCargo.DagligResultatUt = dagligResultatTabellCargo.DagligResultatInn + dagligResultatTabellCargo.DagligResultatResultat;
                                dagligResultatTabellCargo.KorrigertResultat = dagligResultatTabellCargo.DagligResultatResultat;
                                dagligResultatTabellCargo.DagligResultatKorreksjon = 0;
                            }
                            else
                            {
                                // The incoming day balance may still hold the MinValue default, so
                                // it is zeroed before it is added to.
                                if (dagligResultatTabellCargo.DagligResultatInnDager == double.MinValue)
                                    dagligResultatTabellCargo.DagligResultatInnDager = 0;
                                dagligResultatTabellCargo.DagligResultatUtDager = dagligResultatTabellCargo.DagligResultatInnDager + dagligResultatTabellCargo.DagligResultatDager;
                                dagligResultatTabellCargo.KorrigertResultatDager = dagligResultatTabellCargo.DagligResultatDager;
                                dagligResultatTabellCargo.DagligResultatKorreksjon = 0;
                            }
                            break;
                        case 1:
                            if (kategoriDagerFlagg == 0)
                            {
                                dagligResultatTabellCargo.DagligResultatUt = dagligResultatTabellCargo.DagligResultatInn + dagligResultatTabellCargo.DagligResultatKorreksjon;
                                dagligResultatTabellCargo.KorrigertResultat = dagligResultatTabellCargo.DagligResultatKorreksjon;
                            }
                            else
                            {
                                dagligResultatTabellCargo.DagligResultatUtDager = dagligResultatTabellCargo.DagligResultatInnDager + dagligResultatTabellCargo.DagligResultatKorreksjon;
                                dagligResultatTabellCargo.KorrigertResultatDager = dagligResultatTabellCargo.DagligResultatKorreksjon;
                            }
                            break;
                        case 2:
                            if (kategoriDagerFlagg == 0)
                            {
                                dagligResultatTabellCargo.DagligResultatUt = dagligResultatTabellCargo.DagligResultatInn + dagligResultatTabellCargo.DagligResultatKorreksjon + dagligResultatTabellCargo.DagligResultatResultat;
                                dagligResultatTabellCargo.KorrigertResultat = dagligResultatTabellCargo.DagligResultatKorreksjon +
                                                                                        dagligResultatTabellCargo.DagligResultatResultat;
                            }
                            else
                            {
                                dagligResultatTabellCargo.DagligResultatUtDager = dagligResultatTabellCargo.DagligResultatInnDager + dagligResultatTabellCargo.DagligResultatKorreksjon + dagligResultatTabellCargo.DagligResultatDager;
                                dagligResultatTabellCargo.KorrigertResultatDager = dagligResultatTabellCargo.DagligResultatKorreksjon +
                                                                                               dagligResultatTabellCargo.DagligResultatDager;
                            }
                            break;
                        // Type 3 overwrites the outgoing balance with the correction without
                        // adding the incoming balance, but the corrected value stays at today's
                        // own result.
                        case 3:
                            if (kategoriDagerFlagg == 0)
                            {
                                dagligResultatTabellCargo.DagligResultatUt = dagligResultatTabellCargo.DagligResultatKorreksjon;
                                dagligResultatTabellCargo.KorrigertResultat = dagligResultatTabellCargo.DagligResultatResultat;
                            }
                            else
                            {
                                dagligResultatTabellCargo.DagligResultatUtDager = dagligResultatTabellCargo.DagligResultatKorreksjon;
                                dagligResultatTabellCargo.KorrigertResultatDager = dagligResultatTabellCargo.DagligResultatDager;
                            }
                            break;
                    }
                    // Corrected minutes are derived only for flags below 2. Convert.ToInt32 rounds
                    // to the nearest whole minute, ties to even; for example, 7.5 hours gives 450
                    // and 0.0125 hours (0.75 minutes) gives 1.
                    if (kategoriDagerFlagg < 2)
                        dagligResultatTabellCargo.KorrigertResultatMin = System.Convert.ToInt32(dagligResultatTabellCargo.KorrigertResultat *
                                                                                          60);
                    // A corrected day count still at the marker, typically on hour-based rows
                    // where the switch only sets hour fields, is recomputed from the corrected
                    // minutes with the same thresholds and daily basis as above.
                    if (dagligResultatTabellCargo.KorrigertResultatDager == double.MinValue)
                        dagligResultatTabellCargo.KorrigertResultatDager = uof_dagligResDager((int)dagligResultatTabellCargo.KorrigertResultatMin, dagligResultatTabellCargo.KategoriNr, fravtimerDag);
                }
            }

            // With the hourly-wage rule for sick leave, mustering and cost-center rows (job number
            // not positive) in category 1 are renumbered to 69. This runs after all balances above
            // were computed under category 1.
            if (_useHourlyWageRuleForSickLeave)
            {
                foreach (var daglyResult in _results.DagligResultat)
                {
                    if (daglyResult.JobbNr <= 0 && daglyResult.KategoriNr == 1)
                        daglyResult.KategoriNr = 69;
                }
            }
            // The method has no failure path of its own and always returns 1.
            return 1;
        }

        /**
		 * Setter ENDRET i DAGER hvis faktisk avvik > avvik for 1/2 dags fravær
		 * Regner ut resultat til rene dager hvis dager er satt på vedkommende "kategori"
		 *
		 * Konvertering til dager for kategorier større enn 1000 (fraværskoder med ferie) er ikke implementerte ikke lenger (juli 2006)
		 * Grunne: kategoriene brukes i flere ulike sammenhenger. Spesielt 1027 er brukt til statestikk istedenfor spesifikk i.f.t fraværskode 27
		 */
        private double uof_dagligResDager(int innResMin, int kategoriNr, int fravtimerDag)
        {
            // Zero minutes or the unset marker give 0 days without looking at any threshold.
            if (innResMin == 0 || innResMin == int.MinValue)
                return 0;
            double dager = 0;
            double halvFravDag = _wageGroup.LonnsgruppeHalvFravdag;    // grensen for å betale for en 1/2 fraværsdag
            double helFravDag = _wageGroup.LonnsgruppeHelFravdag;    // grensen for å betale for en full fraværsdag

            // Categories 1000 to 1999 look up the absence code at category minus 1000, for example
            // 1012 uses code 12. A non-negative threshold on that code replaces the wage-group
            // value, and a negative one keeps the wage group's.
            if (kategoriNr > 999 && kategoriNr < 2000)
            {
                var fVarskode = _globalData.FravaerskodeListe[kategoriNr - 1000];
                if (fVarskode.FravaerskodeHalvFravdag >= 0)
                    halvFravDag = fVarskode.FravaerskodeHalvFravdag;

                if (fVarskode.FravaerskodeHelFravdag >= 0)
                    helFravDag = fVarskode.FravaerskodeHelFravdag;
            }

            // A threshold equal to double.MinValue counts as not configured and its step is
            // skipped; if both are unconfigured the result stays 0.
            if (halvFravDag != double.MinValue)
            {
                // The threshold is a percentage of the daily basis, truncated to an integer before
                // comparing with the absolute minutes. With basis 450 and half-day 50, the
                // threshold is 225: 300 minutes gives 0.5 and -300 gives -0.5. With basis 450 and
                // 33 percent, 148.5 truncates to 148.
                if (Math.Abs(innResMin) >= (int)(fravtimerDag * halvFravDag / 100))
                {
                    dager = 0.5;

                    // spesialtilfelle: når en dag er registret og fraværstimene pr. dag = 0
                    if (fravtimerDag == 0)
                    {
                        // A zero daily basis makes every threshold 0, which any value would meet,
                        // so the day count is forced back to 0.
                        dager = 0;
                    }
                }
                else
                    dager = 0;

                // sørg for negative timer får negativ dag
                if (dager > 0 && innResMin < 0)
                    dager *= -1;
            }

            // The full-day check runs after the half-day check and can raise the result to 1. If
            // the full threshold is not met, the half-day value stands. With basis 450, full-day
            // 100 and 300 minutes, 300 < 450 leaves 0.5.
            if (helFravDag != double.MinValue)
            {
                if (Math.Abs(innResMin) >= (int)(fravtimerDag * helFravDag / 100))
                {
                    dager = 1;

                    // spesialtilfelle: når en dag er registret og fraværstimene pr. dag = 0
                    if (fravtimerDag == 0)
                    {
                        dager = 0;
                    }
                }

                // sørg for negative timer får negativ dag
                if (dager > 0 && innResMin < 0)
                    dager *= -1;
            }
            // The result is always one of -1, -0.5, 0, 0.5 or 1.
            return dager;
        }

        /**
         * Registrerer daglige resultater i tabellen
         */
        private int CreateDailyResultEntry(long jobbNr, int kategoriNr, double resultat, int resultatMin, bool fraIGaar, double faktor,
            int minIkkeMult, bool periodeAvrundet, bool prosentvisTillegg, int korrType, CalculationResults results)
        {
            //vi skriver ikke ut resultatet hvis det er null, bortsett fra i tilfellet 2 og foreldrepenger
            if (resultat == 0 && kategoriNr != 2 && kategoriNr != 67)
            {
                // Returning 0 signals that nothing was written; every other path returns 1,
                // including a fixed-vacation call that was skipped.
                return 0;
            }
            // The day flag comes from the category list and may be int.MinValue; the fraIGaar
            // branches below treat that like 0, meaning hours.
            var kategoriDagerFlagg = _globalData.KategoriListe[kategoriNr].KategoriDager;

            if (kategoriNr == _vacationCategory || kategoriNr == _vacationWithoutPayCategory)
            {
                if (_positionData.Employee.VacationCountedInDays)
                    kategoriDagerFlagg = 1;
                else
                    kategoriDagerFlagg = 0;
            }

            if (kategoriNr == _sickChildCategory || kategoriNr == _sickCaretakerCategory)
                kategoriDagerFlagg = SickChildDayHourCategory();

            var fixedVacationHours = false;
            //hvis dette er ferie og det er satt til fasett antall skal vensktresultatet ikke registreres
            //if hvis dette lønnsartregelen bestemmer at registreringene uansett skal lagres
            if (kategoriNr == _vacationCategory)
            {
                // Fixed-value vacation for today writes the scheme's amount once per kind of
                // registration: mustering (job 0), cost center (negative job) and production
                // (positive job). The first call of a kind sets its field flag, and later calls of
                // that kind return without writing while the flag stays set.
                if (!fraIGaar
                    && _usesFixedValueForVacation)
                {
                    //hvis dette er en bedriftsstempling (og det er satt til fasts antall) registreres den 1 gang per dag på timene definert i lonnsartregelen
                    if (jobbNr == 0 && _vacationCalculatedForMustering)
                    {
                        return 1;
                    }
                    //hvis dette er en avdelingsstempling (og det er satt til fasts antall) registreres den 1 gang per dag på timene definert i lonnsartregelen
                    if (jobbNr < 0 && _vacationCalculatedForCostCenter)
                    {
                        return 1;
                    }
                    //hvis dette er en produksjonsstempling (og det er satt til fasts antall) registreres den 1 gang per dag på timene definert i lonnsartregelen
                    if (jobbNr > 0 && _vacationCalculatedForProduction)
                    {
                        return 1;
                    }

                    fixedVacationHours = true;
                    // The registered value is replaced by the scheme's numbers: minutes from the
                    // time-of-day part of NumberOfHours, so 07:30 gives 450, and the result from
                    // NumberOfDays.
                    resultatMin = (int)_calculationSchemeContentMusteringScheme.CalculationForm.NumberOfHours.TimeOfDay.TotalMinutes;
                    resultat = _calculationSchemeContentMusteringScheme.CalculationForm.NumberOfDays;

                    if (jobbNr == 0)
                        _vacationCalculatedForMustering = true;

                    if (jobbNr < 0)
                        _vacationCalculatedForCostCenter = true;

                    if (jobbNr > 0)
                        _vacationCalculatedForProduction = true;
                }
            }

            // Rows are identified by category and job number; the first match is updated,
            // otherwise a new row is added.
            var dagligResultatTabellCargo = results.DagligResultat
                .FirstOrDefault(x => x.KategoriNr == kategoriNr && x.JobbNr == jobbNr);
            if (dagligResultatTabellCargo == null)
            {
                // The new row stores the day flag and the correction type as passed in; its
                // remaining figures start at zero or at the MinValue markers and are filled below.
                var resultatRad = new DagligResultatTabellCargo(PositionId, BerDato, jobbNr, kategoriNr, 0, resultat, 0, 0,
                                    resultatMin, 0, 0, 0, 0, 0, 0, double.MinValue, double.MinValue, korrType,
                                    int.MinValue, string.Empty, false, faktor, 0, minIkkeMult, minIkkeMult, 0,
                                    kategoriDagerFlagg, "", null, false);
                resultatRad.IsNew = true;
                var periode = resultatRad;

                // A value carried from the previous day becomes the incoming balance, in hours for
                // flag 0 or unset and in days otherwise, and today's result stays zero.
                if (fraIGaar)
                {
                    if (kategoriDagerFlagg == 0 || kategoriDagerFlagg == int.MinValue)
                    {
                        periode.DagligResultatInn = resultat;
                        periode.DagligResultatInnDager = double.MinValue;
                    }
                    else
                    {
                        periode.DagligResultatInn = 0;
                        periode.DagligResultatInnDager = resultat;
                    }

                    periode.DagligResultatResultat = 0;
                    periode.DagligResultatResultatMin = 0;
                }
                else
                {
                    periode.DagligResultatResultat = resultat;
                    periode.DagligResultatResultatMin = resultatMin;

                    // For category 4 on mustering (job 0), a negative minute value is also stored
                    // as a positive Avspas, for example -90 gives 90. A period-rounded value is
                    // recorded as transferred from period rounding.
                    if ((kategoriNr == 4) && (jobbNr == 0))
                    {
                        if (resultatMin < 0)
                        {
                            periode.Avspas = Math.Abs(resultatMin);
                        }

                        if (periodeAvrundet)
                        {
                            periode.OverfortFraPeriodeavrunding = resultatMin;
                        }
                    }

                    // A period-rounded value with correction type -1 is recorded as transferred in
                    // any category. That non-zero transfer lets the row through the balance pass
                    // in ue_daglig_res despite the negative type.
                    if (periodeAvrundet && korrType == -1)
                    {
                        periode.OverfortFraPeriodeavrunding = resultatMin;
                    }

                    // A percentage supplement sets the corrected and day fields directly to the
                    // result, so the later pass finds them already filled.
                    if (prosentvisTillegg)
                    {
                        periode.KorrigertResultat = resultat;
                        periode.KorrigertResultatMin = resultatMin;
                        periode.DagligResultatDager = resultat;
                        periode.KorrigertResultatDager = resultat;
                    }
                    // Fixed vacation sets every result, corrected and day field to the scheme
                    // values and zeroes the incoming balances, so the row reflects exactly one
                    // fixed amount.
                    if (fixedVacationHours)
                    {
                        periode.DagligResultatResultat = resultat;
                        periode.DagligResultatResultatMin = resultatMin;
                        periode.KorrigertResultat = resultat;
                        periode.KorrigertResultatMin = resultatMin;
                        periode.DagligResultatDager = resultat;
                        periode.KorrigertResultatDager = resultat;
                        periode.DagligResultatInn = 0;
                        periode.DagligResultatInnDager = 0;

                    }
                }
                results.DagligResultat.Add(periode);
            }
            else
            {
                // An existing row is overwritten instead of added to when it is approved, comes
                // from source 1, or the date is only partly calculated.
                var edit = false;

                //Skal egentlig ikke endre de registrerte verdiene...
                if (dagligResultatTabellCargo.DagligResultatGodkjent > 0 ||
                    dagligResultatTabellCargo.DagligResultatKommerFra == 1 ||
                    !_completelyCalculateThisDate)
                {
                    edit = true;
                }

                // Only a positive correction type replaces the stored one; int.MinValue, 0 and
                // negative types leave it as is.
                if (korrType > 0)
                {
                    dagligResultatTabellCargo.KorrTypeNr = korrType;
                }

                // Carried values go to the incoming balance in hours or days, replacing it in
                // overwrite mode and adding to it otherwise.
                if (fraIGaar)
                {
                    if (kategoriDagerFlagg == 0 || kategoriDagerFlagg == int.MinValue)
                    {
                        if (edit)
                            dagligResultatTabellCargo.DagligResultatInn = resultat;
                        else
                            dagligResultatTabellCargo.DagligResultatInn += resultat;

                    }
                    else
                    {
                        if (edit)
                            dagligResultatTabellCargo.DagligResultatInnDager = resultat;
                        else
                            dagligResultatTabellCargo.DagligResultatInnDager += resultat;
                    }
                }
                else if (edit) //if the value stem from previos day, keep it. Otherwise, overwrite.
                {
                    // In overwrite mode, today's value is written only when it is period-rounded;
                    // any other value leaves the approved or externally sourced row unchanged.
                    if (periodeAvrundet)
                    {
                        dagligResultatTabellCargo.OverfortFraPeriodeavrunding = resultatMin;
                        dagligResultatTabellCargo.DagligResultatResultat = resultat;
                        dagligResultatTabellCargo.DagligResultatResultatMin = resultatMin;
                    }
                }
                else
                {
                    // In add mode, the same category-4 and period-rounding rules as for a new row
                    // apply to the existing row.
                    if ((kategoriNr == 4) && (jobbNr == 0))
                    {
                        if (resultatMin < 0)
                        {
                            dagligResultatTabellCargo.Avspas = Math.Abs(resultatMin);
                        }

                        if (periodeAvrundet)
                        {
                            dagligResultatTabellCargo.OverfortFraPeriodeavrunding = resultatMin;
                        }
                    }

                    if (periodeAvrundet && korrType == -1)
                    {
                        dagligResultatTabellCargo.OverfortFraPeriodeavrunding = resultatMin;
                    }

                    // Today's values add to the row: an existing 3.0 hours and 180 minutes plus a
                    // new 1.5 and 90 give 4.5 and 270. The unmultiplied minutes add to both
                    // AvrundIkkeMultiplisert and ReellTid.
                    dagligResultatTabellCargo.DagligResultatResultat += resultat;
                    dagligResultatTabellCargo.DagligResultatResultatMin += resultatMin;
                    dagligResultatTabellCargo.AvrundIkkeMultiplisert += minIkkeMult;
                    // The row keeps the largest positive factor seen, with a negative stored
                    // factor treated as 0. A stored 2 stays 2 against a new 1.5, and a stored
                    // negative value becomes 1.5. A factor of zero or less never changes it.
                    if (faktor > 0)
                    {
                        var fks = dagligResultatTabellCargo.Faktor;
                        if (fks < 0)
                            fks = 0;

                        if (faktor > fks)
                            dagligResultatTabellCargo.Faktor = faktor;
                    }
                    dagligResultatTabellCargo.ReellTid += minIkkeMult;

                    if (prosentvisTillegg)
                    {
                        dagligResultatTabellCargo.KorrigertResultat += resultat;
                        dagligResultatTabellCargo.KorrigertResultatMin += resultatMin;
                        dagligResultatTabellCargo.DagligResultatDager += resultat;
                        dagligResultatTabellCargo.KorrigertResultatDager += resultat;
                    }

                    // Fixed vacation overwrites the accumulated sums with the scheme values, so
                    // repeated merges still leave exactly one fixed amount.
                    if (fixedVacationHours)
                    {
                        dagligResultatTabellCargo.DagligResultatResultat = resultat;
                        dagligResultatTabellCargo.DagligResultatResultatMin = resultatMin;
                        dagligResultatTabellCargo.KorrigertResultat = resultat;
                        dagligResultatTabellCargo.KorrigertResultatMin = resultatMin;
                        dagligResultatTabellCargo.DagligResultatDager = resultat;
                        dagligResultatTabellCargo.KorrigertResultatDager = resultat;
                    }
                }
            }
            return 1;
        }

        /**
	     * Divide resultatlines into overtimeresult count as flex time
	     */
        private void ue_deltid_mertid(int monstprod, List<IdsStempParTempRad> raderStempParTemp, OvertidsKodeCargo otKode, int soneNr)
        {
            // The zoned variant is used when the overtime-rule zone list holds any entry with
            // calculation time type 25; otherwise the plain split below runs.
            bool useOtRuleZoned = false;
            if (_otRuleZoneList != null && _otRuleZoneList.FirstOrDefault(x => x.BerTidsTypeNr == 25) != null)
                useOtRuleZoned = true;


            //if overtimecode has a flex time category
            if (useOtRuleZoned)
            {
                ue_deltid_mertid_soner(monstprod, raderStempParTemp, otKode, soneNr);
            }
            else
            {

                List<IdsStempParTempRad> overTimeZoneRowsHaveFlexAbsenceZone = null;
                // The kind of registration selects the rows: 0 is mustering (job 0), 1 is
                // production (positive job), and -1 is cost center (negative job); only category-1
                // rows are taken.
                switch (monstprod)
                {
                    case 0:
                        overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(x => (x.KategoriNr == 1 && x.JobbNr == 0));
                        break;
                    case 1:
                        overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(x => (x.KategoriNr == 1 && x.JobbNr > 0));
                        break;
                    case -1:
                        overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(x => (x.KategoriNr == 1 && x.JobbNr < 0));
                        break;
                }

                // overtid innenfor fast arbeidstid

                if (overTimeZoneRowsHaveFlexAbsenceZone.Any())
                {
                    // gå kun videre hvis kommet for sent
                    if (overTimeZoneRowsHaveFlexAbsenceZone[0].BerTidsTypeNr != 20)
                        return;

                    // The excess is the sum of the selected rows' minutes minus the fixed working
                    // time. For example, 510 - 450 gives 60 minutes to move; a negative excess
                    // means no overtime and nothing changes.
                    var otTimer = overTimeZoneRowsHaveFlexAbsenceZone.Sum(x => x.ResultatMin) - _workingTimeLength;// trekk fra fast arbeidstid
                    if (otTimer < 0)
                    {
                        return; // ingen overtid
                    }

                    // The excess is taken from the last selected row backwards. FindAll returns
                    // the same row objects, so changing them changes the rows held by
                    // raderStempParTemp.
                    for (var s = overTimeZoneRowsHaveFlexAbsenceZone.Count - 1; s >= 0; s--)
                    {
                        var otJobb = overTimeZoneRowsHaveFlexAbsenceZone[s].JobbNr;
                        var otRes = overTimeZoneRowsHaveFlexAbsenceZone[s].ResultatMin;
                        var rowSoneNr = overTimeZoneRowsHaveFlexAbsenceZone[s].SoneNr;

                        // overtiden er større enn total overtid for stemplingen,og vi kan fjerne hele linja
                        if (otRes >= otTimer)
                        {
                            // When this row alone covers the remaining excess, it keeps the rest
                            // and a new temporary row takes the excess in the category given by
                            // _lastUsedOvertimeCode.OtDeltid. Rows of 300 and 210 minutes with 60
                            // excess leave 300 and 150 and add a 60-minute (1.0-hour) row.
                            overTimeZoneRowsHaveFlexAbsenceZone[s].ResultatMin -= otTimer;
                            overTimeZoneRowsHaveFlexAbsenceZone[s].Resultat = overTimeZoneRowsHaveFlexAbsenceZone[s].ResultatMin / 60d;
                            overTimeZoneRowsHaveFlexAbsenceZone[s].IkkeMultiplisert -= otTimer;

                            _temporaryResultsList.Add(new IdsStempParTempRad(otJobb, _lastUsedOvertimeCode.OtDeltid,
                                otTimer / 60d, otTimer, 20, 0, 0, 0, rowSoneNr, 0, 0, 0, 0, 0, 0, otTimer, null));
                            return;
                        }

                        // overtiden er mindre enn tot. ot.
                        overTimeZoneRowsHaveFlexAbsenceZone[s].ResultatMin -= otRes;
                        overTimeZoneRowsHaveFlexAbsenceZone[s].Resultat = overTimeZoneRowsHaveFlexAbsenceZone[s].ResultatMin / 60d;
                        overTimeZoneRowsHaveFlexAbsenceZone[s].IkkeMultiplisert -= otRes;

                        // generer ny linje med kategori 3
                        _temporaryResultsList.Add(new IdsStempParTempRad(otJobb, _lastUsedOvertimeCode.OtDeltid,
                            otRes / 60d, otRes, 20, 0, 0, 0, rowSoneNr, 0, 0, 0, 0, 0, 0, otRes, null));
                        otTimer -= otRes;
                        if (otTimer <= 0)
                            break;
                    }

                }
                else
                {
                    // With no category-1 rows for the kind, and only when the last used overtime
                    // code sends overtime to category 3 everywhere, all rows of categories 11 to
                    // 15 for that kind are recategorised in place.
                    if (_lastUsedOvertimeCode.OtOverTilKat == 3) // overalt
                    {
                        // endre alle overtidslinjer etter endret tid til kategori 3
                        switch (monstprod)
                        {
                            case 0:
                                overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(
                                    x => (x.KategoriNr > 10 && x.KategoriNr < 16 && x.JobbNr == 0));
                                break;
                            case 1:
                                overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(
                                    x => (x.KategoriNr > 10 && x.KategoriNr < 16 && x.JobbNr > 0));
                                break;
                            case -1:
                                overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(
                                    x => (x.KategoriNr > 10 && x.KategoriNr < 16 && x.JobbNr < 0));
                                break;
                        }

                        foreach (var overTimeLine in overTimeZoneRowsHaveFlexAbsenceZone)
                        {
                            overTimeLine.KategoriNr = 3;
                            overTimeLine.BerTidsTypeNr = 20;
                        }

                    }// overalt
                }
            }// mert-/deltid
        }

        private void ue_deltid_mertid_soner(int monstprod, List<IdsStempParTempRad> raderStempParTemp, OvertidsKodeCargo otKode, int soneNr)
        {
            // The zone number narrows the rows by absence zone: -1 keeps zone -1, 0 keeps all but
            // zone 1, and 2 keeps zone 2. Any other number keeps the whole list. The filtered
            // lists hold the same objects, so edits reach raderStempParTemp.
            List<IdsStempParTempRad> overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp;

            switch (soneNr)
            {
                case -1:
                    overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(x => (x.FravSone == -1));
                    break;
                case 0:
                    overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(x => (x.FravSone != 1));
                    break;
                case 2:
                    overTimeZoneRowsHaveFlexAbsenceZone = raderStempParTemp.FindAll(x => (x.FravSone == 2));
                    break;
            }

            List<IdsStempParTempRad> deltidsraderBefore = null;

            // overtid før eller etter.-ikke kritisk for mert-/deltid
            switch (monstprod)
            {
                case 0:
                    deltidsraderBefore = overTimeZoneRowsHaveFlexAbsenceZone.FindAll(x => (x.MertidSone == 1 && x.JobbNr == 0));
                    break;
                case 1:
                    deltidsraderBefore = overTimeZoneRowsHaveFlexAbsenceZone.FindAll(x => (x.MertidSone == 1 && x.JobbNr > 0));
                    break;
                case -1:
                    deltidsraderBefore = overTimeZoneRowsHaveFlexAbsenceZone.FindAll(x => (x.MertidSone == 1 && x.JobbNr < 0));
                    break;
            }
            // Rows in additional-time zone 1 with a category below 100 are handled in one of two
            // ways. With OtDeltid 2, only mustering is handled: the row goes back to category 1
            // and its time is added to a category-2 row for the same zone. Otherwise the row moves
            // to the OtDeltid category with type 20. Rows of category 100 and above are never
            // touched.
            foreach (var aps in deltidsraderBefore)
            {
                if (otKode.OtDeltid == 2 && aps.KategoriNr < 100)
                {
                    // mert. bare monst.
                    if (monstprod == 0)
                    {
                        var rowSoneNr = aps.SoneNr;
                        aps.KategoriNr = 1;

                        // ser om vi fant eksisterende zone for mert.
                        var sonSuppl = _temporaryResultsList.FirstOrDefault(x => x.KategoriNr == 2 && x.JobbNr == 0 && x.SoneNr == rowSoneNr);
                        // An existing category-2 row for the zone only has its Resultat and
                        // ResultatMin increased; otherwise a copy of the row, recategorised to 2,
                        // is added to the temporary list.
                        if (sonSuppl != null)
                        {
                            // inkrementerer eksisterende mert.
                            sonSuppl.Resultat += aps.Resultat;
                            sonSuppl.ResultatMin += aps.ResultatMin;
                        }
                        else
                        {
                            // lag oppslampt tid
                            var kopi = aps.Copy();// clone 

                            // setter mert.-kategori og ber.type
                            kopi.KategoriNr = 2;
                            kopi.BerTidsTypeNr = 20;
                            _temporaryResultsList.Add(kopi);
                        }
                    }

                }
                else if (aps.KategoriNr < 100)
                {
                    aps.KategoriNr = otKode.OtDeltid;
                    aps.BerTidsTypeNr = 20;
                }
            }


            // endre til kategori for mert. hvis vi er i sone mellom arbeidstid, ingen sone definert og flex fra fork før arbeidstid kan tildeles. 
            // ingen sone = 0, skal børste lik før arbeidstid. 0 = 1 OG 0 = 2 . gjøres bare for monstring
            if (otKode.OtDeltid == 2 && monstprod == 0)
            {
                // Category-2 time is also added for rows outside the additional-time zone when
                // flex is not allowed where the zone lies: zone -1 without flex before working
                // hours, zone 2 without flex after, and zone 0 when neither is allowed.
                if ((soneNr == -1 && _flexBeforeWorkingHours == false) || (soneNr == 2 && _flexAfterWorkingHours == false) || ((soneNr == 0 && _flexBeforeWorkingHours == false && _flexAfterWorkingHours == false)))
                {
                    // overtid i ot sone til overtidskategori eller overalt
                    if (otKode.OtOverTilKat == 2)// verdi zero . skal børste ingen sone som før arbeidstid. = ikke skal være i korte pauser
                    {

                        // Mustering rows in additional-time zone 0 of category 1 or 11 to 15 are
                        // summed or copied into category 2 per zone. The rows themselves are left
                        // as they are here, so this must run before the recategorisation below.
                        var tidsraderFlexZoneFind = overTimeZoneRowsHaveFlexAbsenceZone.FindAll(
                                   x => (x.MertidSone == 0 && x.JobbNr == 0 && (x.KategoriNr == 1 || (x.KategoriNr > 10 && x.KategoriNr < 16))));

                        foreach (var apt in tidsraderFlexZoneFind)
                        {
                            var rowSoneNr = apt.SoneNr;

                            // ser om vi fant eksisterende zone for mert.
                            var sonSuppl = _temporaryResultsList.FirstOrDefault(x => x.KategoriNr == 2 && x.JobbNr == 0 && x.SoneNr == rowSoneNr);
                            if (sonSuppl != null)
                            {
                                // inkrementerer eksisterende mert.
                                sonSuppl.Resultat += apt.Resultat;
                                sonSuppl.ResultatMin += apt.ResultatMin;
                            }
                            else
                            {
                                // lag mert. tid
                                var kopi = apt.Copy();

                                // setter mert.-kategori og ber.type
                                kopi.KategoriNr = 2;
                                kopi.BerTidsTypeNr = 20;
                                _temporaryResultsList.Add(kopi);
                            }
                        }
                    }
                }
            }

            // overtid i sone. kan være utenfor zonevind.
            List<IdsStempParTempRad> otRaderMertTidEteller = null;
            // The remaining category-1 rows of the kind in additional-time zone 0 become category
            // 11 with time type 11 and keep a reference to the overtime code for later handling.
            switch (monstprod)
            {
                case 0:
                    otRaderMertTidEteller = overTimeZoneRowsHaveFlexAbsenceZone.FindAll(x => (x.MertidSone == 0 && x.KategoriNr == 1 && x.JobbNr == 0));
                    break;
                case 1:
                    otRaderMertTidEteller = overTimeZoneRowsHaveFlexAbsenceZone.FindAll(x => (x.MertidSone == 0 && x.KategoriNr == 1 && x.JobbNr > 0));
                    break;
                case -1:
                    otRaderMertTidEteller = overTimeZoneRowsHaveFlexAbsenceZone.FindAll(x => (x.MertidSone == 0 && x.KategoriNr == 1 && x.JobbNr < 0));
                    break;
            }

            foreach (var aps in otRaderMertTidEteller)
            {
                aps.KategoriNr = 11;
                aps.BerTidsTypeNr = 11;
                aps.OtKodeRad = otKode; // kan være flex/mert./deltid og de kategoriantallene registrerres fast i uf_deltId_mertid_hres
            }
        }

        /**
	     * Sjekker om det er registrert fast antall av kategoriene "overtid" og "tid" for en gitt dag.
	     * Dersom det er det så, blir overtidskategoriene plukket ut fra temaTable, og summert opp.
	     * De fast utregningene er da lagt inn i dagsresultattabellen.
	     */
        private void ue_fast_antall()
        {
            // Only registrations of type B6 whose overtime code has type code 2 carry a fixed
            // amount; with none, nothing is written.
            var attendanceOvJ = _registrationsWithOvertimeAndAbsenceInfo.FindAll(
                x => (x.StemplingsData.RegistrationType == "B6" && x.OtKodeInfo.TypeKode == 2));
            if (attendanceOvJ.Any())
            {
                foreach (var k in attendanceOvJ)
                {
                    var otKodeCargo = k.OtKodeInfo;
                    // The agreed minutes come from the time-of-day part of Ot2AntallTimer; 02:30
                    // gives 150 minutes, written as 2.5 hours. Codes whose minimum requirement is
                    // not met are skipped.
                    var otAvtalt = (int)otKodeCargo.Ot2AntallTimer.TimeOfDay.TotalMinutes;
                    var fastKat = otKodeCargo.FastKategori;

                    // hop over oppdatering
                    if (!uof_minKravKategoriOppfylt(otKodeCargo.MinKravKategori, (int)otKodeCargo.MinKrav.TimeOfDay.TotalMinutes))
                        continue;

                    // For mustering (job 0), the fixed category and each sum category enabled by
                    // its flag get the same amount, with no factor. CreateDailyResultEntry adds it
                    // to an existing row, or overwrites when the row is approved or the date is
                    // partly calculated.
                    if (otKodeCargo.OppdatMonst == 1)
                    {
                        CreateDailyResultEntry(0, fastKat, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                        if (otKodeCargo.OppdatSumOt == 1)
                        {
                            CreateDailyResultEntry(0, CalculatorConstants.Category99_SumOvertime, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                        }
                        if (otKodeCargo.OppdatSumTid == 1)
                        {
                            CreateDailyResultEntry(0, CalculatorConstants.Category98_SumTime, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                        }
                        if (otKodeCargo.OppdatSumOtReell == 1)
                        {
                            CreateDailyResultEntry(0, CalculatorConstants.Category96_SumOvertimeReal, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                        }
                        if (otKodeCargo.OppdatSumTidReell == 1)
                        {
                            CreateDailyResultEntry(0, CalculatorConstants.Category95_SumTimeReal, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                        }
                    }

                    if (otKodeCargo.OppdatKsted == 1)
                    {
                        // Cost-center amounts are written only when AttendanceCostCenterFound
                        // returns true, under the cost-center number it returns.
                        var isApplicableForCostCenter =
                            AttendanceCostCenterFound(otKodeCargo,
                                out var stemplingsKoststed);

                        if (isApplicableForCostCenter)
                        {
                            CreateDailyResultEntry(stemplingsKoststed, fastKat, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            if (otKodeCargo.OppdatSumOt == 1)
                            {
                                CreateDailyResultEntry(stemplingsKoststed, CalculatorConstants.Category99_SumOvertime, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            }
                            if (otKodeCargo.OppdatSumTid == 1)
                            {
                                CreateDailyResultEntry(stemplingsKoststed, CalculatorConstants.Category98_SumTime, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            }
                            if (otKodeCargo.OppdatSumOtReell == 1)
                            {
                                CreateDailyResultEntry(stemplingsKoststed, CalculatorConstants.Category96_SumOvertimeReal, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            }
                            if (otKodeCargo.OppdatSumTidReell == 1)
                            {
                                CreateDailyResultEntry(stemplingsKoststed, CalculatorConstants.Category95_SumTimeReal, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            }
                        }
                    }

                    if (otKodeCargo.OppdatProd == 1)
                    {
                        // Production amounts are written only when a job is found for the
                        // registration's date, under the job number returned.
                        var isApplicableForJob =
                            JobForAttendanceOvertimeFound(otKodeCargo,
                                k.StemplingsData.Dato, out long produksjonsStemplingsKoststed);

                        if (isApplicableForJob)
                        {
                            CreateDailyResultEntry(produksjonsStemplingsKoststed, fastKat, otAvtalt/60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            if (otKodeCargo.OppdatSumOt == 1)
                            {
                                CreateDailyResultEntry(produksjonsStemplingsKoststed, CalculatorConstants.Category99_SumOvertime, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            }
                            if (otKodeCargo.OppdatSumTid == 1)
                            {
                                CreateDailyResultEntry(produksjonsStemplingsKoststed, CalculatorConstants.Category98_SumTime, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            }
                            if (otKodeCargo.OppdatSumOtReell == 1)
                            {
                                CreateDailyResultEntry(produksjonsStemplingsKoststed, CalculatorConstants.Category96_SumOvertimeReal, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            }
                            if (otKodeCargo.OppdatSumTidReell == 1)
                            {
                                CreateDailyResultEntry(produksjonsStemplingsKoststed, CalculatorConstants.Category95_SumTimeReal, otAvtalt / 60d, otAvtalt, false, 0, 0, false, false, int.MinValue, _results);
                            }
                        }
                    }
                }
            }
        }
    }
}
