/*
 * Splits a day's worked minutes between normal time and the overtime categories 11 to 15, using
 * the minimum and maximum rules tied to the active overtime code. ue_ot_kode picks that code and
 * stores it in _lastUsedOvertimeCode, and ue_ot_minmaks then relies on it. ue_ot_minmaks decides
 * whether the split handler, the flex handler or the per-category walk runs. In the walk,
 * ue_ot_min and ue_ot_maks run for categories 10 to 14 in turn: minimums pull minutes down from
 * higher categories, and maximums push the excess up to a higher one. Every step works on row
 * objects fetched through HentOtRader. These are the same objects held in _temporaryResultsList,
 * so each change lands directly in the shared temporary results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using System.Linq.Dynamic.Core;
using Calmeria.Cargo.Grunndata;

namespace Calculator {
    public partial class Calculator {
        /// <summary>
        /// The monstprod value picks the row set: 0 is job number 0 (mustering), 1 is positive job
        /// numbers (production) and -1 is negative ones. The method first resets the normal time
        /// and prepares pause flex. It then either hands off to the weekly, split or flex routines,
        /// or runs the min/max walk and the part-time and OmForOT steps that follow it.
        /// </summary>
        private void ue_ot_minmaks(int monstprod) {
            bool skalResultatJusteresIufle = false;
            bool brukFleksSone = false;
            bool egendefinertPause = false;

            // Only the mustering pass reloads _workingTimeLength from the scheme, so the
            // production and -1 passes keep whatever value is already set. For example, a
            // WorkingTimeLength whose time of day is 07:30 gives 450 minutes.
            if (monstprod == 0) {
                //Kobler om på normaltid og fraværstimerDag.
                _workingTimeLength = (int) (_calculationSchemeContentMusteringScheme.WorkingTimeLength.TimeOfDay).TotalMinutes;

                // _fravTimerDag is filled from the same 450-minute value only when it is still 0.
                // A value that is already set is kept.
                if (_fravTimerDag == 0) {
                    _fravTimerDag = (int) (_calculationSchemeContentMusteringScheme.WorkingTimeLength.TimeOfDay).TotalMinutes;
                }
            }

            // If any rounding entry has TypeTid 'F', the split handling further down is skipped
            // and _lorFleksFerdig is cleared. Without such an entry, a flex-zone overtime code is
            // swapped for code -1, so the flex branches below no longer see it as a flex code.
            // First throws if the global list has no code -1.
            if (_calculationRoundingList.FirstOrDefault(x => x.TypeTid == 'F') != null) {
                skalResultatJusteresIufle = true;
                _lorFleksFerdig = false;
            } else {
                skalResultatJusteresIufle = false;

                if (_lastUsedOvertimeCode != null) {
                    if (_lastUsedOvertimeCode.BrukFleksSone == 1) {
                        _lastUsedOvertimeCode = _globalData.OvertidskodeListe.Values.First(x => x.OvertidskodeNr == -1);
                    }
                }
            }

            List<IdsStempParTempRad> otRaderForStemplingsAvvik;

            if (_lastUsedOvertimeCode != null) {
                egendefinertPause = false;

                // This block runs only for flex-zone schemes under a real overtime code (not -1).
                // A type-25 zone rule marks the pause as self-defined, and in that case the pause
                // flex is neither kept nor removed.
                if (_schemeHasFlexitimeZones && _lastUsedOvertimeCode.OvertidskodeNr != -1) {
                    //Dersom vi har fleksresultat. 

                    if (_otRuleZoneList?.Count > 0) {
                        //hvis signoff fridag med trekk pause fleksarbeidstid er krysset av, og stemplingsdata inneholder signoff
                        if (_otRuleZoneList.FirstOrDefault(x => x.BerTidsTypeNr == 25) != null) {
                            egendefinertPause = true;
                        }
                    }

                    // Keeping pause flex means taking _breakFlexMinutes off the JukseNorm of the
                    // first normal-time row for job 0 in absence zone 1. Otherwise the flex
                    // results are zeroed by uof_fjernPauseFlex. Only the first matching row is
                    // adjusted.
                    if (_beholdPausefleksVedOT) {
                        var rad = _temporaryResultsList.FirstOrDefault(x => x.KategoriNr == CalculatorConstants.Category1_NormalTime && x.JobbNr == 0 && x.FravSone == 1);

                        if (rad != null) {
                            rad.JukseNorm -= _breakFlexMinutes;
                        }
                    }
                    else if (!egendefinertPause) {
                        uof_fjernPauseFlex();
                    }
                }
            }

            // The result is null only when monstprod is not 0, 1 or -1. In that case the else
            // branch at the end calls ue_fleks_lordag instead.
            otRaderForStemplingsAvvik = HentOtRader(monstprod);

            if (otRaderForStemplingsAvvik != null) {
                //ugyldige stemplinger og avvik som hverken skal lønnes eller være overtid
                if (_finnishWeeklyCalculation && _workingTimeLength == 0 && _lastUsedOvertimeCode != null) {
                    // This applies to a Finnish weekly calculation on a day without normal working
                    // time and with a real overtime code. If BerDato falls on a Saturday or
                    // Sunday, the weekly routine takes over completely and none of the min/max
                    // logic below runs.
                    if (_lastUsedOvertimeCode?.OvertidskodeNr != -1) {
                        //Dersom avdelingen ikke har en normaltid så skal vi finne ut om det er søndag og hvis det er det så skal vi summere forrige hele uke
                        var idag = BerDato;
                        var dayOfWekk = idag.DayOfWeek;

                        if (dayOfWekk == DayOfWeek.Saturday || dayOfWekk == DayOfWeek.Sunday) {
                            /*værtallugyldigekoderadisignoffavviksky&stø&feI2009dagerosv*/
                            uof_finskUkesberegning(monstprod, otRaderForStemplingsAvvik); //summerer forrige uke frem til i dag
                            return;
                        }
                    }
                }

                // The flag starts as false, so it stays false unless one of the rules below
                // performs the split into lower and upper overtime.
                _adskilt = false;

                // The split is considered only when no 'F' rounding entry was found. It also needs
                // an OvertidForEtter mode, a positive working length and AbsenceRestrictions below
                // 1 on the scheme's absence row. BerFravaerListe is indexed directly by the
                // scheme's BerFrvNr.
                if (!skalResultatJusteresIufle) {
                    /*Sjekk om berFraværinnungittarb_forøkterfleks._Fleksestartesåårundtllurenforstillesavfravær*/
                    var berFravRow = _calculationSchemeContentMusteringScheme.CalculationForm.BerFrvNr;
                    var absenceRow = _globalData.BerFravaerListe[berFravRow];

                    if (_wageGroup.OvertidForEtter == 1 && _workingTimeLength > 0 && absenceRow.AbsenceRestrictions < 1) {
                        //sjekkerikkeOT-minmaksregelenmedkontolåavarbeidskode (range-oppsett)og mulige regler i disse
                        _adskilt = ue_ot_minmaks_adskilt(monstprod); //nedre og øvre del av OT
                    }

                    //lagt til ekstra sjekk slik at det ikke medf?rer OT for alt arbeid etterp? da dette skaper feil i snitt
                    if (_wageGroup.OvertidForEtter == 2 && _workingTimeLength > 0 && absenceRow.AbsenceRestrictions < 1) {
                        // In mode 2, a single registered code leads to the split only when a fixed
                        // code is in use and that fixed code is not -1. Two or more registered
                        // codes always lead to the split.
                        if (_numberOfOvertimeCodesUsed == 1) {
                            if (_usesFixedOvertimeCode) {
                                if (_fixedOvertimeCode?.OvertidskodeNr != -1) {
                                    _adskilt = ue_ot_minmaks_adskilt(monstprod); //nedre og øvre del av OT
                                }
                            }
                        } else if (_numberOfOvertimeCodesUsed > 1) {
                            _adskilt = ue_ot_minmaks_adskilt(monstprod); //nedre og øvre del av OT
                        }
                    }
                }

                // omForOT stays 0 when the split ran, so ue_ot_min_for_ot is then never reached.
                var omForOT = 0;

                // An OtRegnMin or OtRegnMaks of -2 turns that rule off; any other value is
                // resolved by HentMinRad or HentMaxRad. The OtMinGrense and OtDeltid values of the
                // code drive the OmForOT and part-time steps further down.
                if (_adskilt == false) {
                    /*kan være sammenhengende overtid her og hvis OT_regn_min/Maks/Omfor_OT er satt til -2 skal disse ikke regnes ut og lagres
                     * i tabellene; da må fleks- og ev deltidsberegningene utføres separat*/
                    var otRegnMin = _lastUsedOvertimeCode.OtRegnMin; //-2ikkekalkulerer;-1brukmautdedelregler;ellerbrukoppsettpågitt kode
                    var otRegnMaks = _lastUsedOvertimeCode.OtRegnMaks;
                    omForOT = _lastUsedOvertimeCode.OtMinGrense; //OG OM FOR ? BEHOLDE NORMALTIDEN UOMREGNET ?

                    /*Fleks og deltidsberegninger i denne if-setningen*/
                    var deltid = _lastUsedOvertimeCode.OtDeltid; //1betaldeltidmergodtdergodtskrevetsegfullstendigt;2ubetaltdeltidskalikkeeteksistere&bliromregnettilovertidDersomda

                    if (_lastUsedOvertimeCode.BrukFleksSone == 1) {
                        brukFleksSone = true;
                    } else {
                        brukFleksSone = false;
                    }

                    // Minimum and maximum run as a pair for each category, in rising order. For
                    // example, the normal-time maximum (category 10) first moves excess into
                    // category 11 by default. Only after that are category 11's own minimum and
                    // maximum evaluated, so they see the moved minutes.
                    for (int i = 10; i < 15; i++) {
                        if (otRegnMin != -2) {
                            //TIM_LOR_FLEKS=0eggerfleksihelgfraboot->resultatetilommårutovertidikkeflyttesikkefleks.
                            ue_ot_min(monstprod, brukFleksSone, i); //Dagens minimumsnorm og minimums OT
                        }

                        if (otRegnMaks != -2) {
                            //TIM_LOR_FLEKS = 0 eggerfleksi helg fra boot - >resultatetilommårutovertidikkeflyttesikkefleks.
                            ue_ot_maks(monstprod, brukFleksSone, i); //Dagens maksimums normaltid og maksimum OT
                        }
                    }

                    // When both rules are off, flex is still handled through ue_fleks_lordag,
                    // either for a flex-zone code or for the default code -1.
                    if (otRegnMin == -2 && otRegnMaks == -2) {
                        if (brukFleksSone || _lastUsedOvertimeCode.OvertidskodeNr == -1)
                            ue_fleks_lordag(monstprod);
                    }

                    // Before the part-time step, flex schemes clear both flex-before and
                    // flex-after flags. The row list is fetched again here so that it reflects the
                    // moves made by the min/max walk.
                    if (deltid > 0) {
                        if (_schemeHasFlexitimeZones) {
                            _flexBeforeWorkingHours = false;
                            _flexAfterWorkingHours = false;
                        }

                        var temporaryResultsOrderedBySone = _temporaryResultsList.GetAllRowsOrderedByZone();
                        ue_deltid_mertid(monstprod, temporaryResultsOrderedBySone, _lastUsedOvertimeCode, 0);
                    }
                }

                /*GjørnoeomforOT?*/
                if (omForOT > 0) {
                    // This step runs only when the active code has a positive OtMinGrense and no
                    // split took place.
                    ue_ot_min_for_ot(monstprod);
                }
            } else {
                //Dersom helgfolk dagen har stemplingspar og sonemono!=true / ingen OT rader
                ue_fleks_lordag(monstprod);
            }
        }

        /// <summary>
        /// Zeroes both result fields of the first daily result in the flex category. If the break
        /// rule names another category to deduct from, it also zeroes the first job-0 result in
        /// that category. Only one row per category is touched, and a missing row is skipped
        /// without error.
        /// </summary>
        private void uof_fjernPauseFlex() {
            //fjerner ev pauseflex på grunnlag av signoffregel pauseregelListe.trekkKategoriUlovlig
            var pauseRegelNr = _calculationSchemeContentMusteringScheme.BreakRule;
            var trekkKat = _globalData.PauseregelListe[pauseRegelNr].TrekkKategoriUlovlig;

            var res = _results.DagligResultat.FirstOrDefault(x => x.KategoriNr == CalculatorConstants.Category2_Flex);

            if (res != null) {
                res.DagligResultatResultat = 0;
                res.DagligResultatResultatMin = 0;
            }

            if (trekkKat > 0 && trekkKat != CalculatorConstants.Category2_Flex) {
                res = _results.DagligResultat.FirstOrDefault(x => x.JobbNr == 0 && x.KategoriNr == trekkKat);

                if (res != null) {
                    res.DagligResultatResultat = 0;
                    res.DagligResultatResultatMin = 0;
                }
            }
        }

        /// <summary>
        /// Returns a new list holding normal-time rows (category 1) and rows in categories 11 to
        /// 15, in the zone order given by GetAllRowsOrderedByZone. The list is new, but its
        /// elements are the shared row objects.
        /// </summary>
        private List<IdsStempParTempRad> HentOtRader(int monstprod) {
            var temporaryResultsOrderedBySone = _temporaryResultsList.GetAllRowsOrderedByZone();

            List<IdsStempParTempRad> otRaderForStemplingsAvvik = null;

            switch (monstprod) {
                case 0:
                    // && binds tighter than ||, so each filter reads as category 1 or 11 to 15,
                    // combined with the job-number test.
                    otRaderForStemplingsAvvik = (from x in temporaryResultsOrderedBySone where (x.KategoriNr == 1 || x.KategoriNr > 10 && x.KategoriNr < 16) && x.JobbNr == 0 select x).ToList();
                    break;
                case 1:
                    otRaderForStemplingsAvvik = (from x in temporaryResultsOrderedBySone where (x.KategoriNr == 1 || x.KategoriNr > 10 && x.KategoriNr < 16) && x.JobbNr > 0 select x).ToList();
                    break;
                case -1:
                    otRaderForStemplingsAvvik = (from x in temporaryResultsOrderedBySone where (x.KategoriNr == 1 || x.KategoriNr > 10 && x.KategoriNr < 16) && x.JobbNr < 0 select x).ToList();
                    break;
            }

            return otRaderForStemplingsAvvik;
        }

        /// <summary>
        /// Raises a category to its minimum by taking minutes from higher overtime categories.
        /// Category 10 stands for normal time and writes into category 1, using either the
        /// working-hours length or MinNorm. Categories 11 to 14 use MinOt1 to MinOt4. The caller
        /// must not pass OtRegnMin -2, because minRad would then be null.
        /// </summary>
        private void ue_ot_min(int monstprod, bool brukFlekssone, int kategoriNr) {
            //beregnerifohtvispådensammelinjenhaddebetyddetatdettehuiickeskullevære=0
            var dagensMinNorm = 0;
            int hu_ot_grunnlag_iOt = 0;
            int aktuellKatNr = kategoriNr;
            var otRaderForStemplingsAvvik = HentOtRader(monstprod).ToList();
            var minRad = HentMinRad(monstprod, _lastUsedOvertimeCode);

            switch (kategoriNr) {
                case 10:
                    if (minRad.MinBrukArbLengde == 1) {
                        dagensMinNorm = GetWorkHoursLenght(monstprod);
                    } else {
                        dagensMinNorm = (int) (minRad.MinNorm).TimeOfDay.TotalMinutes;
                    }

                    aktuellKatNr = 1;
                    break;
                case 11:
                    dagensMinNorm = (int) (minRad.MinOt1).TimeOfDay.TotalMinutes;
                    break;
                case 12:
                    dagensMinNorm = (int) (minRad.MinOt2).TimeOfDay.TotalMinutes;
                    break;
                case 13:
                    dagensMinNorm = (int) (minRad.MinOt3).TimeOfDay.TotalMinutes;
                    break;
                case 14:
                    dagensMinNorm = (int) (minRad.MinOt4).TimeOfDay.TotalMinutes;
                    break;
            }

            // With a flex-zone code, the normal-time minimum is handed to ue_fleks_lordag instead.
            // _lorFleksFerdig is then set so that ue_ot_maks does not call it a second time for
            // category 10.
            if (brukFlekssone && aktuellKatNr == 1) {
                //IOTMINREGLENTASI
                ue_fleks_lordag(monstprod);
                _lorFleksFerdig = true;
                return;
            }

            // A category with no minimum set is left unchanged.
            if (dagensMinNorm == 0) {
                return;
            }

            // The current amount counts both ResultatMin and JukseNorm of every row in the target
            // category, across all zones and jobs in the set.
            foreach (var temporaryResultRow in otRaderForStemplingsAvvik) {
                if (temporaryResultRow.KategoriNr == aktuellKatNr) {
                    hu_ot_grunnlag_iOt += temporaryResultRow.ResultatMin + temporaryResultRow.JukseNorm;
                }
            }

            // Example: a minimum of 450 against 400 minutes already present gives ekstraOT = 50,
            // the number of minutes still to pull down. A zero or negative value skips the loop.
            var ekstraOT = dagensMinNorm - hu_ot_grunnlag_iOt;
            var sokKatNr = kategoriNr;
            var katEgentid = 0;
            var soneNr = 0;
            long nyJobbNr = 0;
            var nyRekkefolge = 0;
            IdsStempParTempRad radForReduksjon = null;
            IdsStempParTempRad eksisterendeOTRad = null;

            // Each pass looks for the first row in a category above the last one searched, up to
            // 14, so category 15 is never drawn from. A drained row is removed from the working
            // list and sokKatNr is stepped back, so the same category is searched again. Example:
            // a category-11 row of 30 minutes supplies 30 and is removed, leaving ekstraOT at 20.
            // The next pass searches category 11 again and takes 20 from the next row, which keeps
            // the rest.
            while (ekstraOT > 0) {
                sokKatNr = sokKatNr + 1;

                for (var i = sokKatNr; i < 15; i++) {
                    radForReduksjon = otRaderForStemplingsAvvik.FirstOrDefault(x => x.KategoriNr == i);

                    if (radForReduksjon != null) {
                        break;
                    }
                }

                // The loop stops when no higher-category row is left, even if the minimum is not
                // reached.
                if (radForReduksjon == null) {
                    break;
                }

                if (radForReduksjon.ResultatMin >= ekstraOT) {
                    katEgentid = ekstraOT;
                    ekstraOT = 0;
                } else {
                    katEgentid = radForReduksjon.ResultatMin;

                    ekstraOT -= katEgentid;
                }

                radForReduksjon.ResultatMin = radForReduksjon.ResultatMin - katEgentid;
                radForReduksjon.Resultat = radForReduksjon.ResultatMin / 60d;
                radForReduksjon.IkkeMultiplisert = radForReduksjon.IkkeMultiplisert - katEgentid;
                nyJobbNr = radForReduksjon.JobbNr;
                soneNr = radForReduksjon.SoneNr;
                nyRekkefolge = radForReduksjon.Rekkefolge;

                if (radForReduksjon.Resultat == 0) {
                    otRaderForStemplingsAvvik.Remove(radForReduksjon);

                    sokKatNr--;
                }

                // Taken minutes go to a target-category row in the same zone as their source, if
                // the working list has one. Otherwise a new row is added to _temporaryResultsList
                // carrying the source's job, zone and order. For normal time, that new row reuses
                // the BerTidsTypeNr of the first category-1 row in the set.
                eksisterendeOTRad = otRaderForStemplingsAvvik.FirstOrDefault(x => x.KategoriNr == aktuellKatNr && x.SoneNr == soneNr);

                if (eksisterendeOTRad != null) {
                    eksisterendeOTRad.ResultatMin += katEgentid;
                    eksisterendeOTRad.Resultat = eksisterendeOTRad.ResultatMin / 60d;
                    eksisterendeOTRad.IkkeMultiplisert += katEgentid;
                } else {
                    var tempBerTidsType = aktuellKatNr;

                    if (aktuellKatNr == 1) {
                        var normalkatOtRad = otRaderForStemplingsAvvik.FirstOrDefault(x => x.KategoriNr == 1);

                        if (normalkatOtRad != null) {
                            tempBerTidsType = normalkatOtRad.BerTidsTypeNr;
                        }
                    }

                    _temporaryResultsList.Add(new IdsStempParTempRad(nyJobbNr, aktuellKatNr, katEgentid / 60d, katEgentid, tempBerTidsType, 0, 0, 0, soneNr, 0, 0, 0, 0, 0, nyRekkefolge, katEgentid, null));
                }
            }
        }

        /// <summary>
        /// Resolves the maximum rule for an overtime code. -2 means none and returns null; -1 falls
        /// back to the scheme's MinMaxRule, taken from the production scheme for monstprod 1 and
        /// from the mustering scheme for every other value. Any other number indexes MinmaksListe
        /// directly.
        /// </summary>
        private MinMaksCargo HentMaxRad(int monstprod, OvertidsKodeCargo otkode) {
            var regelnummer = otkode.OtRegnMaks;

            if (regelnummer == -2) {
                return null;
            }

            if (regelnummer == -1) {
                if (monstprod == 1) {
                    regelnummer = _calculationSchemeContentProductionScheme.MinMaxRule;
                } else {
                    regelnummer = _calculationSchemeContentMusteringScheme.MinMaxRule;
                }
            }

            return _globalData.MinmaksListe[regelnummer];
        }

        /// <summary>
        /// Works exactly like HentMaxRad, but reads OtRegnMin, so the minimum and maximum can point
        /// to different rules.
        /// </summary>
        private MinMaksCargo HentMinRad(int monstprod, OvertidsKodeCargo otkode) {
            var regelnummer = otkode.OtRegnMin;

            if (regelnummer == -2) {
                return null;
            }

            if (regelnummer == -1) {
                if (monstprod == 1) {
                    regelnummer = _calculationSchemeContentProductionScheme.MinMaxRule;
                } else {
                    regelnummer = _calculationSchemeContentMusteringScheme.MinMaxRule;
                }
            }

            return _globalData.MinmaksListe[regelnummer];
        }

        /// <summary>
        /// Caps a category at its maximum and moves the excess up. Category 10 caps normal time,
        /// with excess going to the rule's NormOverTil, or to category 11 when that is 0 or
        /// int.MinValue. Categories 11 to 14 use MaksOt1 to MaksOt4 and move excess to the next
        /// category. The caller must not pass OtRegnMaks -2, because maksRad would then be null.
        /// </summary>
        private void ue_ot_maks(int monstprod, bool brukFlekssone, int kategoriNr) {
            int hu_ot_grunnlag_maks = 0;
            var otRaderForStemplingsAvvik = HentOtRader(monstprod).ToList();
            var maksRad = HentMaxRad(monstprod, _lastUsedOvertimeCode);
            int aktuellKatNr = kategoriNr;
            int regelNorOT = 0;

            /*Beregn ut hva som er overtidsdel i ordinær tabell*/
            /*Vid mono/prod så skal normaltiden kun beregnes ha mono-meterialer */
            int monsterNokkelTall = 0;

            switch (kategoriNr) {
                case 10:
                    // A flex-zone code hands normal time to ue_fleks_lordag here, unless ue_ot_min
                    // already did so for this day.
                    if (brukFlekssone && !_lorFleksFerdig) {
                        ue_fleks_lordag(monstprod);
                        return;
                    }

                    if (maksRad.MaksBrukArbLengde == 1) {
                        monsterNokkelTall = GetWorkHoursLenght(monstprod);
                    } else {
                        monsterNokkelTall = (int) (maksRad.MaksNorm).TimeOfDay.TotalMinutes;
                    }

                    // A zero or negative MaksNorm means no normal-time cap, unless the cap is
                    // taken from the working-hours length.
                    if (monsterNokkelTall <= 0 && maksRad.MaksBrukArbLengde != 1) {
                        return;
                    }

                    aktuellKatNr = 1;
                    regelNorOT = maksRad.NormOverTil;

                    if (regelNorOT == int.MinValue || regelNorOT == 0) {
                        regelNorOT = 11;
                    }

                    // With the overtime rule setup, normal-time excess is moved by time position
                    // through uof_FlyttResultat, and the method returns without reaching the
                    // generic walk below.
                    if (_schemeUsesOvertimeRuleSetup) {
                        // The worked amount counts ResultatMin plus JukseNorm of all category-1
                        // rows. When it exceeds the cap on a flex scheme's mustering pass, both
                        // flex flags are cleared.
                        var sum_arbeidetidag = otRaderForStemplingsAvvik.FindAll(x => x.KategoriNr == 1).Sum(x => x.ResultatMin + x.JukseNorm);

                        if (_schemeHasFlexitimeZones && monstprod == 0 && sum_arbeidetidag > monsterNokkelTall) {
                            // hvor fleks beregnes først etter OT_for_Etter - i de tilfellet fleks er beregnet for monsterlevering
                            // where til fleks-beregningen er beregnet (MgoFleksberegninger.fleksforarbeidet - fleksforarbeidetpåtersavdager)
                            _flexBeforeWorkingHours = false;
                            _flexAfterWorkingHours = false;
                        }

                        if (sum_arbeidetidag <= monsterNokkelTall) {
                            return;
                        }

                        // Example: a cap of 450 against 510 worked gives forskjell = 60. The same
                        // remaining amount passes through each of the blocks below and shrinks as
                        // they move minutes.
                        var forskjell = sum_arbeidetidag - monsterNokkelTall;

                        if (_schemeUsesOvertimeRuleSetup) {
                            // uof_arbeidetForEtter sets whether overtime lies before or after
                            // working hours. These two flags choose which rows are moved first.
                            uof_arbeidetForEtter(out _overtimeBeforeWorkingHours, out _overtimeAfterWorkingHours);

                            if (_overtimeAfterWorkingHours) {
                                // For overtime after hours, rows in absence zone 2 are taken
                                // latest first. Continuing the example: a last row of 40 moves 40,
                                // leaving 20, and the row before it moves 20 and ends the loop.
                                // Each row moves to its own NormOverTil when that is positive,
                                // otherwise to the rule's target.
                                var radsFravSoneEtter = otRaderForStemplingsAvvik.FindAll(x => x.KategoriNr == 1 && x.FravSone == 2);

                                if (radsFravSoneEtter.Any()) {
                                    radsFravSoneEtter.Reverse();

                                    foreach (var radAvOvertid in radsFravSoneEtter) {
                                        int katSomResultatFlyttesTil = 0;

                                        if (radAvOvertid.NormOverTil > 0) {
                                            katSomResultatFlyttesTil = radAvOvertid.NormOverTil;
                                        } else {
                                            katSomResultatFlyttesTil = regelNorOT;
                                        }

                                        var nyttResultat = radAvOvertid.ResultatMin;

                                        if (nyttResultat >= forskjell) {
                                            nyttResultat = forskjell;
                                            forskjell = 0;
                                        } else {
                                            forskjell -= nyttResultat;
                                        }

                                        uof_FlyttResultat(2, radAvOvertid, nyttResultat, katSomResultatFlyttesTil, radsFravSoneEtter, _lastUsedOvertimeCode);

                                        if (forskjell == 0) {
                                            break;
                                        }
                                    }
                                }

                                // Any remainder, when overtime does not also lie before hours, is
                                // taken from all normal-time rows, latest first, each passing its
                                // own FravSone.
                                if (forskjell > 0 && !_overtimeBeforeWorkingHours) {
                                    var radsV = otRaderForStemplingsAvvik.FindAll(x => x.KategoriNr == 1);

                                    if (radsV.Any()) {
                                        radsV.Reverse();

                                        foreach (var radAvOvertid in radsV) {
                                            int katSomResultatFlyttesTil = 0;

                                            if (radAvOvertid.NormOverTil > 0) {
                                                katSomResultatFlyttesTil = radAvOvertid.NormOverTil;
                                            } else {
                                                katSomResultatFlyttesTil = regelNorOT;
                                            }

                                            var nyttResultat = radAvOvertid.ResultatMin;

                                            if (nyttResultat >= forskjell) {
                                                nyttResultat = forskjell;
                                                forskjell = 0;
                                            } else {
                                                forskjell -= nyttResultat;
                                            }

                                            uof_FlyttResultat(radAvOvertid.FravSone, radAvOvertid, nyttResultat, katSomResultatFlyttesTil, radsV, _lastUsedOvertimeCode);

                                            if (forskjell == 0) {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // For overtime before hours, zone -1 rows are taken in list order,
                            // earliest first. Any remainder then comes from all normal-time rows,
                            // latest first.
                            if (_overtimeBeforeWorkingHours) {
                                var radsFravSoneEtter = otRaderForStemplingsAvvik.FindAll(x => x.KategoriNr == 1 && x.FravSone == -1);

                                if (radsFravSoneEtter.Any()) {
                                    foreach (var radAvOvertid in radsFravSoneEtter) {
                                        int katSomResultatFlyttesTil = 0;

                                        if (radAvOvertid.NormOverTil > 0) {
                                            katSomResultatFlyttesTil = radAvOvertid.NormOverTil;
                                        } else {
                                            katSomResultatFlyttesTil = regelNorOT;
                                        }

                                        var nyttResultat = radAvOvertid.ResultatMin;

                                        if (nyttResultat >= forskjell) {
                                            nyttResultat = forskjell;
                                            forskjell = 0;
                                        } else {
                                            forskjell -= nyttResultat;
                                        }

                                        uof_FlyttResultat(-1, radAvOvertid, nyttResultat, katSomResultatFlyttesTil, radsFravSoneEtter, _lastUsedOvertimeCode);

                                        if (forskjell == 0) {
                                            break;
                                        }
                                    }
                                }

                                if (forskjell > 0) {
                                    //snur rekkefølgen og begynner å flytte ut overtid i motsatt retning av at overtiden kommer
                                    // hvis mer overtid skulle være tilgjengelig i tabellen etter at OT er beregnet ut i fra hva som forkom etter normaltidens slutt.
                                    var radsNormaltid = otRaderForStemplingsAvvik.FindAll(x => x.KategoriNr == 1);

                                    if (radsNormaltid.Any()) {
                                        radsNormaltid.Reverse();

                                        foreach (var radAvOvertid in radsNormaltid) {
                                            int katSomResultatFlyttesTil = 0;

                                            if (radAvOvertid.NormOverTil > 0) {
                                                katSomResultatFlyttesTil = radAvOvertid.NormOverTil;
                                            } else {
                                                katSomResultatFlyttesTil = regelNorOT;
                                            }

                                            var nyttResultat = radAvOvertid.ResultatMin;

                                            if (nyttResultat >= forskjell) {
                                                nyttResultat = forskjell;
                                                forskjell = 0;
                                            } else {
                                                forskjell -= nyttResultat;
                                            }

                                            uof_FlyttResultat(radAvOvertid.FravSone, radAvOvertid, nyttResultat, katSomResultatFlyttesTil, radsNormaltid, _lastUsedOvertimeCode);

                                            if (forskjell == 0) {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            //her foretar vi siste forsøk på å flytte ov ettersom vi kvitter ut før noe av normen og legger i OT eller
                            //vi kvitter ut OT først og legger attende i norm DERSOM det er tilgjengelig normtid for å sikre at sluttelig resultat blir korrekt.
                            if (_overtimeBeforeWorkingHours == false && _overtimeAfterWorkingHours == false) {
                                // When neither flag is set, all normal-time rows are trimmed
                                // latest first, and every move is tagged with zone 2.
                                var radsV = otRaderForStemplingsAvvik.FindAll(x => x.KategoriNr == 1);
                                if (radsV.Any()) {
                                    radsV.Reverse();

                                    foreach (var radAvOvertid in radsV) {
                                        int katSomResultatFlyttesTil = 0;

                                        if (radAvOvertid.NormOverTil > 0) {
                                            katSomResultatFlyttesTil = radAvOvertid.NormOverTil;
                                        } else {
                                            katSomResultatFlyttesTil = regelNorOT;
                                        }

                                        var nyttResultat = radAvOvertid.ResultatMin;

                                        if (nyttResultat >= forskjell) {
                                            nyttResultat = forskjell;
                                            forskjell = 0;
                                        } else {
                                            forskjell -= nyttResultat;
                                        }

                                        uof_FlyttResultat(2, radAvOvertid, nyttResultat, katSomResultatFlyttesTil, radsV, _lastUsedOvertimeCode);

                                        if (forskjell == 0) {
                                            break;
                                        }
                                    }
                                }
                            }

                            return;
                        }
                    }

                    break;
                case 11:
                    monsterNokkelTall = (int) (maksRad.MaksOt1).TimeOfDay.TotalMinutes;
                    break;
                case 12:
                    monsterNokkelTall = (int) (maksRad.MaksOt2).TimeOfDay.TotalMinutes;
                    break;
                case 13:
                    monsterNokkelTall = (int) (maksRad.MaksOt3).TimeOfDay.TotalMinutes;
                    break;
                case 14:
                    monsterNokkelTall = (int) (maksRad.MaksOt4).TimeOfDay.TotalMinutes;
                    break;
            }

            // A cap of 0 or less means no limit for categories 11 to 14 and for flex codes. For
            // normal time it means no limit only when the working-hours length is not in use.
            if (monsterNokkelTall <= 0 && (aktuellKatNr != 1 || brukFlekssone)) {
                return;
            }

            if (monsterNokkelTall <= 0 && aktuellKatNr == 1 && maksRad.MaksBrukArbLengde != 1) {
                return;
            }

            foreach (var temporaryResultRow in otRaderForStemplingsAvvik) {
                if (temporaryResultRow.KategoriNr == aktuellKatNr) {
                    hu_ot_grunnlag_maks += temporaryResultRow.ResultatMin + temporaryResultRow.JukseNorm;
                }
            }

            // On a flex scheme's mustering pass, reaching or passing the normal-time cap clears
            // both flex flags.
            if (_schemeHasFlexitimeZones && (aktuellKatNr == 1 && monstprod == 0 && hu_ot_grunnlag_maks >= monsterNokkelTall)) {
                // hvor fleks beregnes først etter OT_for_Etter - i de tilfellet fleks er beregnet for monsterlevering
                // where til fleks-beregningen er beregnet (MgoFleksberegninger.fleksforarbeidet - fleksforarbeidetpåtersavdager)
                _flexBeforeWorkingHours = false;
                _flexAfterWorkingHours = false;
            }

            if (hu_ot_grunnlag_maks <= monsterNokkelTall) {
                return;
            }

            var overTilKategori = 0;

            // Normal time moves to the rule's NormOverTil, or to category 11 by default. Overtime
            // category n moves to n+1, so category 14 spills into 15.
            if (aktuellKatNr == 1) {
                overTilKategori = regelNorOT;
            } else {
                overTilKategori = kategoriNr + 1;
            }

            // Hvor mye overtid totalt?
            var hu_ot_red = false;
            hu_ot_grunnlag_maks = 0;

            var hu_ot_red_min = 0;
            IdsStempParTempRad gammelRad = null;
            IdsStempParTempRad nyRadIdsStempParTempRad = null;
            var antallRader = otRaderForStemplingsAvvik.Count();

            // Rows are summed in zone order. The first row that pushes the running total past the
            // cap keeps only its share, and every later row of the category moves entirely.
            // Example: with a cap of 120 and rows of 90, 60 and 45, the second row moves 30 and
            // keeps 30, and the third row moves all 45.
            for (var rad = 0; rad < antallRader; rad++) {
                if (otRaderForStemplingsAvvik[rad].KategoriNr == aktuellKatNr) {
                    // hvis vi har oppdaget minusrad i OT_tabellen
                    var soneNr = otRaderForStemplingsAvvik[rad].SoneNr;

                    // After the crossing row, each later row is merged into a target row in the
                    // same zone and job. If no such row exists, the row is relabelled to the
                    // target category.
                    if (hu_ot_red) {
                        //Dersom vi skal flytte overtid mellom berTidsTyper
                        nyRadIdsStempParTempRad = otRaderForStemplingsAvvik.FirstOrDefault(x => x.KategoriNr == overTilKategori && x.SoneNr == soneNr && x.JobbNr == otRaderForStemplingsAvvik[rad].JobbNr);

                        if (nyRadIdsStempParTempRad != null) {
                            nyRadIdsStempParTempRad.ResultatMin += otRaderForStemplingsAvvik[rad].ResultatMin;
                            nyRadIdsStempParTempRad.Resultat = nyRadIdsStempParTempRad.ResultatMin / 60.0;
                            otRaderForStemplingsAvvik[rad].ResultatMin = 0;
                            otRaderForStemplingsAvvik[rad].Resultat = 0;
                        } else {
                            otRaderForStemplingsAvvik[rad].KategoriNr = overTilKategori;
                            otRaderForStemplingsAvvik[rad].BerTidsTypeNr = overTilKategori;
                        }
                    } else {
                        //Dersom vi ikke skal flytte overtid mellom kategorier i if = false;
                        var kategoriTid = otRaderForStemplingsAvvik[rad].ResultatMin + otRaderForStemplingsAvvik[rad].JukseNorm;
                        hu_ot_grunnlag_maks += kategoriTid;

                        // Because JukseNorm counts toward the running total, the moved share can
                        // exceed the row's ResultatMin. The clamp below then stops at 0.
                        if (hu_ot_grunnlag_maks > monsterNokkelTall) {
                            hu_ot_red_min = hu_ot_grunnlag_maks - monsterNokkelTall;

                            //Finner OT-raden slik at vi kan flytte arbeidstid til korrekt rad
                            if (monstprod == 0) {
                                //I tilfellet monster
                                nyRadIdsStempParTempRad = otRaderForStemplingsAvvik.FirstOrDefault(x => x.KategoriNr == overTilKategori && x.SoneNr == soneNr);
                            } else {
                                //I tilfellet prod
                                nyRadIdsStempParTempRad = otRaderForStemplingsAvvik.FirstOrDefault(x => x.KategoriNr == overTilKategori && x.SoneNr == soneNr && x.JobbNr == otRaderForStemplingsAvvik[rad].JobbNr);
                            }

                            // On the mustering pass, the target row is matched by zone alone; on
                            // other passes, the job must match as well. When there is no target
                            // row, a copy of the current row is added with the excess as its only
                            // minutes.
                            if (nyRadIdsStempParTempRad == null) {
                                gammelRad = otRaderForStemplingsAvvik[rad].Copy();
                                gammelRad.KategoriNr = overTilKategori;
                                gammelRad.BerTidsTypeNr = overTilKategori;
                                gammelRad.ResultatMin = hu_ot_red_min;
                                gammelRad.Resultat = hu_ot_red_min / 60d;
                                gammelRad.IkkeMultiplisert = hu_ot_red_min;

                                _temporaryResultsList.Add(gammelRad);
                            } else {
                                //endre rad
                                nyRadIdsStempParTempRad.ResultatMin += hu_ot_red_min;
                                nyRadIdsStempParTempRad.Resultat = nyRadIdsStempParTempRad.ResultatMin / 60.0;
                                nyRadIdsStempParTempRad.IkkeMultiplisert += hu_ot_red_min;
                            }

                            otRaderForStemplingsAvvik[rad].ResultatMin = otRaderForStemplingsAvvik[rad].ResultatMin - hu_ot_red_min;
                            otRaderForStemplingsAvvik[rad].Resultat = otRaderForStemplingsAvvik[rad].ResultatMin / 60d;
                            otRaderForStemplingsAvvik[rad].IkkeMultiplisert = otRaderForStemplingsAvvik[rad].IkkeMultiplisert - hu_ot_red_min;

                            if (otRaderForStemplingsAvvik[rad].ResultatMin < 0) {
                                otRaderForStemplingsAvvik[rad].ResultatMin = 0;
                                otRaderForStemplingsAvvik[rad].Resultat = 0;
                            }

                            hu_ot_red = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the overtime code for the day. The last B6 registration whose code has TypeKode 0
        /// wins, and the one before it is kept in _nestSisteOtKode. Without such a registration,
        /// the employee's fixed code is used, and failing that the global code -1. First throws if
        /// code -1 is missing, so _lastUsedOvertimeCode is never null after this method.
        /// </summary>
        private void ue_ot_kode() {
            _lastUsedOvertimeCode = null;
            _nestSisteOtKode = null;

            _usesFixedOvertimeCode = false;

            var registreringMedOT = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => x.StemplingsData.RegistrationType == "B6" && x.OtKodeInfo.TypeKode == 0);
            _numberOfOvertimeCodesUsed = registreringMedOT.Count;
            // The fixed-code lookup runs even when registrations supply the code, because
            // ue_ot_minmaks reads _usesFixedOvertimeCode and _fixedOvertimeCode in its mode-2
            // check.
            _usesFixedOvertimeCode = GetFixedOvertimeCode(ref _fixedOvertimeCode, ref _fixedOvertimeCodeZone);

            if (_numberOfOvertimeCodesUsed > 0) {
                if (_numberOfOvertimeCodesUsed > 1) {
                    _nestSisteOtKode = registreringMedOT[_numberOfOvertimeCodesUsed - 2].OtKodeInfo;
                }

                _lastUsedOvertimeCode = registreringMedOT[_numberOfOvertimeCodesUsed - 1].OtKodeInfo;
            } else if (_usesFixedOvertimeCode) {
                _lastUsedOvertimeCode = _fixedOvertimeCode;
            }

            if (_lastUsedOvertimeCode == null) {
                _lastUsedOvertimeCode = _globalData.OvertidskodeListe.Values.First(x => x.OvertidskodeNr == -1);
            }

            Log.Debug($"PositionId: {PositionId} on date: {BerDato}. _lastUsedOvertimeCode: {_lastUsedOvertimeCode.OvertidskodeNr}");
        }

        /// <summary>
        /// Returns true when the employee has a fixed overtime code that starts on or before
        /// BerDato. The latest such start date wins, and among equal dates the first in list order
        /// wins. When none is found, both ref arguments keep the values they already had.
        /// </summary>
        private bool GetFixedOvertimeCode(ref OvertidsKodeCargo otkode, ref int sone) {
            var foundFixedOvertimeCode = false;

            var fastotkode = _positionData.Position.AnsattFastOvertidsKodeList.Where(x => x.OvertidsKodeFraDato <= BerDato).OrderByDescending(x => x.OvertidsKodeFraDato).FirstOrDefault();

            if (fastotkode != null) {
                // The code number is resolved against the global overtime code list, and First
                // throws if that number is not present.
                otkode = _globalData.OvertidskodeListe.Values.First(x => x.OvertidskodeNr == fastotkode.OvertidskodeNr);
                sone = fastotkode.GjelderSone;
                foundFixedOvertimeCode = true;
                Log.Debug($"PositionId: {PositionId} on date: {BerDato}. _fastotkode: {fastotkode.OvertidskodeNr}");
            }

            return foundFixedOvertimeCode;
        }
    }
}
