/*
 * Enforces minimum-time rules on the rows in _temporaryResultsList and places break deductions on
 * the rows of the production or mustering scheme. ue_ot_min_adskilt tops up normal time or one
 * overtime level to its configured minimum; on zone -1 it can also push surplus normal time into
 * overtime. uof_FlyttResultat does each move: it debits a source row, then credits a matching row
 * or adds a new one. ue_ot_min_for_ot merges small overtime totals into one category. ue_pausesone
 * either spreads breaks over rounding windows of type 'P' through FixedBreak or uof_pause, or
 * takes a rule break and places it on rows that ThereIsAnAlternativeBreakZone marks with PauseSone
 * 1. A monstprod of 1, or a prod flag of true, selects the production scheme; anything else
 * selects the mustering scheme.
 */
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Applies a minimum-time rule to one zone and one category. It returns true only when the
        /// category is normal time (1, or 10 treated as 1) and a positive minimum was found;
        /// categories 11 to 13 and all others return false even when rows change. For normal time
        /// it fills a shortfall from other categories, or on zone -1 moves surplus normal time to
        /// overtime. For 11 to 13 it pulls minutes down from the next higher category.
        /// </summary>
        private Boolean ue_ot_min_adskilt(int sone, int normOverTil, OvertidsKodeCargo otkode, MinMaksCargo minmaksRad, Int32 kategori, Int32 monstprod)
        {

            Boolean retur = false;

            // minLon is the minimum in minutes. avregn is the signed difference from that minimum,
            // and it is then reused as the amount still left to move.
            int minLon = 0;
            int avregn = 0;
            int avregn_soner = 0;
            int akt_bekat = 0;
            int antall_soner = 0;

            const int akt_alm = 1;
            const int akt_ot_min = 11;
            const int akt_stk1_min = 12;
            // From here on, category 10 follows exactly the same path as normal-time category 1.
            if (kategori == 10)
                kategori = 1;
            // All zone filters below work on these rows for the job type given by monstprod; new
            // rows are added to _temporaryResultsList.
            List<IdsStempParTempRad> rows = this._temporaryResultsList.GetAllRowsForJobType(monstprod);
            switch (kategori)
            {
                case akt_alm: //Almindelig lønart (1)
                    // The minimum is either the scheme's working time length or MinNorm, both read
                    // as minutes of the time of day, so 07:30 gives 450.
                    if (minmaksRad.MinBrukArbLengde == 1)
                        minLon = GetWorkHoursLenght(monstprod);
                    else
                        minLon = (int)minmaksRad.MinNorm.TimeOfDay.TotalMinutes;
                    if (minLon > 0)
                    {
                        retur = true;
                        // FinnNormaltidIsonen gives the normal minutes already in the zone, and
                        // the next line turns this into a shortfall. For example, 450 minus 420
                        // leaves 30 minutes to find in other categories.
                        avregn = this.FinnNormaltidIsonen(rows, sone);
                        avregn = minLon - avregn; //avvik mellom min norm tid? og beregna normaltid i sone
                        // Only categories below 15 take part here. For zone -1 the rows are walked
                        // from the highest SoneNr down, so later zones give up their minutes
                        // first.
                        List<IdsStempParTempRad> raderISonen = rows.FindAll(x => x.FravSone == sone && x.KategoriNr < 15);
                        if (sone == -1)
                            raderISonen = raderISonen.OrderByDescending(x => x.SoneNr).ToList();
                        antall_soner = raderISonen.Count;
                        if (avregn > 0) //beregna har færre minutter enn min norm tid
                        {
                            // Normal-time rows created below get BerTidsTypeNr 20 when the scheme
                            // defines that type, and 1 otherwise.
                            akt_bekat = this.FinnBertidsTypeForNormaltid(monstprod);
                            if (antall_soner > 0)
                            {
                                foreach (IdsStempParTempRad rad in raderISonen)
                                {
                                    // Each non-normal row gives minutes to the category-1 row with
                                    // the same SoneNr. When no such row exists, a copy of the
                                    // source row recast as category 1 receives them.
                                    if (rad.KategoriNr != akt_alm)
                                    {
                                        avregn_soner = rad.ResultatMin;
                                        var aktalmrad = raderISonen.FirstOrDefault(x => x.KategoriNr == akt_alm && x.SoneNr == rad.SoneNr);

                                        // A row that fits inside the shortfall is emptied and the
                                        // loop goes on; otherwise only the rest of the shortfall
                                        // is taken and the loop stops. With 30 missing, a
                                        // 20-minute row is emptied, leaving 10, and a following
                                        // 50-minute row keeps 40.
                                        if (avregn_soner <= avregn)
                                        {
                                            // Every change in this method sets Resultat to
                                            // ResultatMin / 60 so hours and minutes stay in step,
                                            // and reduces IkkeMultiplisert by the same minutes.
                                            rad.ResultatMin = rad.ResultatMin - avregn_soner;
                                            rad.Resultat = rad.ResultatMin / 60.0000;
                                            rad.IkkeMultiplisert = rad.IkkeMultiplisert - avregn_soner;
                                            if (aktalmrad != null)
                                            {
                                                aktalmrad.ResultatMin += avregn_soner;
                                                aktalmrad.Resultat = aktalmrad.ResultatMin / 60.0;
                                            }
                                            else
                                            {
                                                var copy = rad.Copy();
                                                copy.KategoriNr = akt_alm;
                                                copy.BerTidsTypeNr = akt_bekat;
                                                copy.ResultatMin = avregn_soner;
                                                copy.Resultat = copy.ResultatMin / 60.0;
                                                copy.IkkeMultiplisert = avregn_soner;
                                                // The copy goes into the shared temporary list, not
                                                // into raderISonen, so a later row in this loop with
                                                // the same SoneNr still finds no aktalmrad.
                                                this._temporaryResultsList.Add(copy);
                                            }
                                            avregn = avregn - avregn_soner;
                                        }
                                        else
                                        {

                                            rad.ResultatMin = rad.ResultatMin - avregn;
                                            rad.Resultat = rad.ResultatMin / 60.0000;
                                            rad.IkkeMultiplisert = rad.IkkeMultiplisert - avregn;

                                            if (aktalmrad != null)
                                            {
                                                aktalmrad.ResultatMin += avregn;
                                                aktalmrad.Resultat = aktalmrad.ResultatMin / 60.0;
                                            }
                                            else
                                            {
                                                var copy = rad.Copy();
                                                copy.KategoriNr = akt_alm;
                                                copy.BerTidsTypeNr = akt_bekat;
                                                copy.ResultatMin = avregn;
                                                copy.Resultat = copy.ResultatMin / 60.0;
                                                copy.IkkeMultiplisert = avregn;
                                                this._temporaryResultsList.Add(copy);
                                            }
                                            // The shortfall is now fully covered, and the
                                            // remaining rows are left unchanged.
                                            break;
                                        }
                                    }
                                            
                                }
                            }
                        }
                        else if (sone == -1)
                        {
                            // Here avregn is zero or negative, because normal time already meets
                            // the minimum. Negating it gives the surplus minutes to move out of
                            // normal time.
                            avregn = avregn * -1;
                            if (antall_soner > 0)
                            {
                                int resMin = 0;
                                List<IdsStempParTempRad> normaltidrader = raderISonen.FindAll(x => x.KategoriNr == akt_alm);
                                if (normaltidrader.Any())
                                {
                                    foreach (IdsStempParTempRad normtidrad in normaltidrader)
                                    {
                                        // The target category is the row's own NormOverTil when
                                        // that is set, and the normOverTil argument otherwise.
                                        // Despite its name, resMin holds this category, not a
                                        // number of minutes.
                                        if (normtidrad.NormOverTil > 0)
                                            resMin = normtidrad.NormOverTil;
                                        else
                                            resMin = normOverTil;
                                        int rkantmin = normtidrad.ResultatMin;
                                        // Each normal row gives up at most its own minutes. With a
                                        // surplus of 40 and rows of 25 and 30, the first row moves
                                        // 25 and the second moves 15. Once the surplus reaches
                                        // zero, the remaining rows are still passed on with 0
                                        // minutes.
                                        if (rkantmin >= avregn)
                                        {
                                            rkantmin = avregn;
                                            avregn = 0;
                                        }
                                        else
                                            avregn = avregn - rkantmin;

                                        this.uof_FlyttResultat(sone, normtidrad, rkantmin, resMin, raderISonen, otkode);
                                    }

                                    // Any surplus left after every normal row has given all its
                                    // minutes is taken from the first normal row in rows whose
                                    // FravSone is this zone or 1. It goes to the target category
                                    // of the last row handled.
                                    if (avregn > 0 && normaltidrader.Any())
                                    {
                                        IdsStempParTempRad normtidrad = rows.FirstOrDefault(x => ((x.FravSone == sone || x.FravSone == 1) && x.KategoriNr == akt_alm));
                                        if (normtidrad != null)
                                            this.uof_FlyttResultat(sone, normtidrad, avregn, resMin, raderISonen, otkode);
                                    }
                                     
                                }
                                                                

                            }
                        }
                    }
                    break;

                // Categories 11, 12 and 13 only set their minimum here, from MinOt1, MinOt2 and
                // MinOt3, and the work happens after the switch. Other categories leave minLon at
                // 0, so nothing changes.
                case akt_alm + 10:
                    minLon = (int) minmaksRad.MinOt1.TimeOfDay.TotalMinutes;
                    break;
                case akt_stk1_min:
                    minLon = (int) minmaksRad.MinOt2.TimeOfDay.TotalMinutes;
                    break;
                case akt_stk1_min + 1:
                    minLon = (int)minmaksRad.MinOt3.TimeOfDay.TotalMinutes;
                    break;
            }
            // The shortfall is the minimum minus the total minutes of this category in the zone,
            // and it is filled only from the first row of the next category up. Example: MinOt1 of
            // 60 with 40 minutes in category 11 leaves 20; a 90-minute row in 12 gives 20, while a
            // 15-minute row would give only 15.
            if (kategori == akt_ot_min || kategori == akt_ot_min + 1 || kategori == akt_ot_min + 2)
            {
                if (minLon > 0)
                {
                    var otrader = rows.FindAll(x => x.FravSone == sone && x.KategoriNr == kategori); 
                    if (otrader.Any())
                    {
                        for (var i = 0; i < otrader.Count; i++)
                        {
                            avregn_soner += otrader[i].ResultatMin;
                        }
                    } else
                    {
                        avregn_soner = 0;
                    }

                    avregn = minLon - avregn_soner;
                    if (avregn > 0)
                    {
                        // Unlike the normal-time path, this zone list has no category limit.
                        // uof_FlyttResultat searches it for an existing target row.
                        var raderISonen = rows.FindAll(x => x.FravSone == sone);
                        IdsStempParTempRad hoyereOTrad = rows.FirstOrDefault(x => x.FravSone == sone && x.KategoriNr == kategori + 1); 
                        if (hoyereOTrad != null)
                        {
                            avregn_soner = hoyereOTrad.ResultatMin; 
                            if (avregn_soner >= avregn)
                            {
                                this.uof_FlyttResultat(sone, hoyereOTrad, avregn, kategori, raderISonen, otkode);
                            }
                            else
                            {
                                this.uof_FlyttResultat(sone, hoyereOTrad, avregn_soner, kategori, raderISonen, otkode);
                            }
                        }
                    }
                }
                
            }

            return retur;
        }

        /// <summary>
        /// Chooses the BerTidsTypeNr for normal-time rows that ue_ot_min_adskilt creates. It
        /// returns 20 when the production scheme (monstprod 1), or otherwise the mustering scheme,
        /// has a static row of that type, and 1 when it has none.
        /// </summary>
        private int FinnBertidsTypeForNormaltid(int monstprod)
        {
            int returVerdi = 1;
            CalculationStaticCargo prodSchemeStaticRow = null;
            if (monstprod == 1)
            {
                prodSchemeStaticRow = this._calculationSchemeContentProductionScheme.ZonesAndStatics(false).CalculationStaticList.FirstOrDefault(x => x.BerTidsTypeNr == 20);
            } else
            {
                prodSchemeStaticRow = this._calculationSchemeContentMusteringScheme.ZonesAndStatics(false).CalculationStaticList.FirstOrDefault(x => x.BerTidsTypeNr == 20);
            }
            if (prodSchemeStaticRow != null)
                returVerdi = 20;

            return returVerdi;

        }

        /// <summary>
        /// Returns the working time length in minutes, from the production scheme when monstprod is
        /// 1 and from the mustering scheme otherwise. Only the time-of-day part is read, so the
        /// result is always below 1440.
        /// </summary>
        private int GetWorkHoursLenght(int monstprod)
        {
            int arbeidstidsLengde = 0;
            if (monstprod == 1)
            {
                arbeidstidsLengde = (int)this._calculationSchemeContentProductionScheme.WorkingTimeLength.TimeOfDay.TotalMinutes;
            } else
            {
                arbeidstidsLengde = (int)this._calculationSchemeContentMusteringScheme.WorkingTimeLength.TimeOfDay.TotalMinutes;
            }

            return arbeidstidsLengde;
        }

        /// <summary>
        /// Debits the source row first and then credits the resolved category. If that category
        /// resolves to 0, the debit is not undone, so the minutes leave fraRad without being added
        /// to any row.
        /// </summary>
        private void uof_FlyttResultat(int sone, IdsStempParTempRad fraRad, int resMin, int resKat, List<IdsStempParTempRad> raderISonen,OvertidsKodeCargo otkode)
        {

            // Tar en tidsresultatrad og "flytter" den som om den egentlig hadde stått i den andre kategorien.
            int rekkefolge = fraRad.Rekkefolge;
            // The source row's JobbNr and SoneNr identify the target row, and together with
            // Rekkefolge they are carried onto a new row.
            long jobbNr = fraRad.JobbNr;
            int soneNr = fraRad.SoneNr;
            int resKategori = 0;
            BerBeregningCargo prodCargo = null;
            // Here resMin is a count of minutes, unlike the caller's variable of the same name.
            // ResultatMin, the hour value Resultat and IkkeMultiplisert are all reduced together.
            fraRad.ResultatMin -= resMin;
            fraRad.Resultat = fraRad.ResultatMin / 60.0000;
            fraRad.IkkeMultiplisert -= resMin;
            if (resKat == 0)
            {
                // No target category results when no mustering row matches the zone with a
                // category other than 1. Zone -1 takes the last match, other zones the first.
                if (sone == -1)
                {
                    prodCargo = this._musteringSchemeCustomizedByRegistrations.LastOrDefault(x => x.ForEtterFravaerSone == sone && x.KategoriNr != 1);
                }
                else
                {
                    prodCargo = this._musteringSchemeCustomizedByRegistrations.FirstOrDefault(x => x.ForEtterFravaerSone == sone && x.KategoriNr != 1);
                }
                    
                if (prodCargo != null)
                    resKategori = prodCargo.KategoriNr;
            }
            else
            {
                resKategori = resKat;
            }
            if (resKategori > 0)
            {                   
                // The target is looked up only in raderISonen, by category, job and SoneNr. A row
                // elsewhere in the temporary list with the same keys is not found, and a new row
                // is added instead.
                IdsStempParTempRad otrad = raderISonen.FirstOrDefault(x => x.KategoriNr == resKategori && x.JobbNr == jobbNr && x.SoneNr == soneNr);
                if (otrad != null)
                {
                    otrad.ResultatMin += resMin;
                    otrad.Resultat = otrad.ResultatMin / 60.0000;
                    otrad.IkkeMultiplisert += resMin;
                } else
                {
                    // The new row gets resMin both as hours and as minutes, along with the zone
                    // argument, the source SoneNr and Rekkefolge, and the given overtime code.
                    this._temporaryResultsList.Add(new IdsStempParTempRad(jobbNr, resKategori, resMin / 60.0000, resMin, resKategori, 0, sone, 0, soneNr, 0, 0, 0, 0, 0, rekkefolge, resMin, otkode ));
                }
            }
        }


        /// <summary>
        /// Checks whether any registration at or before the start of the absence zone, and any at
        /// or after its end, carries an overtime code with TypeKode 0. All out values start as
        /// false or null; when several registrations match on one side, the last in list order
        /// supplies the code. It returns true whenever both zone times were found, even if no code
        /// matched.
        /// </summary>
        private Boolean uof_FinnOtForEtter(out Boolean otFor, out OvertidsKodeCargo otkodeRadFor, out Boolean otEtter, out OvertidsKodeCargo otkodeRadEtter)
        {
            Boolean returStatus = false;
            otFor = false;
            otEtter = false;
            otkodeRadFor = null;
            otkodeRadEtter = null;
            this.GetAbsenceZone(false, out DateTime fravsoneStart, out DateTime fravsoneSlutt);

            // DateTime.MinValue marks a zone start or end that was not found, so the scan runs
            // only when both exist.
            if (fravsoneStart != DateTime.MinValue && fravsoneSlutt != DateTime.MinValue)
            {
                foreach (BerStemplingerRad rad in _registrationsWithOvertimeAndAbsenceInfo.Where(x => x.StemplingsData.RegistrationDateAndTime <= fravsoneStart))
                {
                    Int32 frasokkel = rad.StemplingsData.RegistrationOvertimeCode;
                    if (_globalData.OvertidskodeListe[frasokkel].TypeKode == 0)
                    {
                        otkodeRadFor = _globalData.OvertidskodeListe[frasokkel];
                        otFor = true;
                    }
                        
                }
                foreach (BerStemplingerRad rad in _registrationsWithOvertimeAndAbsenceInfo.Where(x => x.StemplingsData.RegistrationDateAndTime >= fravsoneSlutt))
                {
                    Int32 frasokkel = rad.StemplingsData.RegistrationOvertimeCode;
                    if (_globalData.OvertidskodeListe[frasokkel].TypeKode == 0)
                    {
                        otkodeRadEtter = _globalData.OvertidskodeListe[frasokkel];
                        otEtter = true;
                    }

                }
                returStatus = true;
            }
            return returStatus;
        }

        /// <summary>
        /// Returns one zone's rows from the zone-ordered temporary list, split by the sign of
        /// JobbNr. A monstprod of 0 gives job 0, 1 gives positive job numbers and -1 gives negative
        /// ones; any other value returns null. The filter is deferred and runs only when the result
        /// is enumerated.
        /// </summary>
        private IEnumerable<IdsStempParTempRad> HentRaderSone(int monstprod, int sone)
        {
            List<IdsStempParTempRad> rows = this._temporaryResultsList.GetAllRowsOrderedByZone();
            IEnumerable<IdsStempParTempRad> result = null;
            switch (monstprod)
            {
                case 0:
                    result = rows.Where(x => x.FravSone == sone && x.JobbNr == 0); //Montering
                    break;
                case 1:
                    result = rows.Where(x => x.FravSone == sone && x.JobbNr > 0); //Produksjon
                    break;
                case -1:
                    result = rows.Where(x => x.FravSone == sone && x.JobbNr < 0); //Produksjon
                    break;
            }
            return result;
        }

        /// <summary>
        /// When overtime outside category 1 totals less than the rule's minimum overtime limit, all
        /// those rows are replaced by one row in category MinOtTilKat. Example: a limit of 60 and
        /// rows of 20 and 15 minutes give one 35-minute row. At a total of 60 or more, or with no
        /// minutes at all, nothing changes.
        /// </summary>
        private void ue_ot_min_for_ot(int monstprod)
        {

            List<IdsStempParTempRad> hoyereOTrader = this.HentOtRader(monstprod).Where(x => x.KategoriNr != 1).ToList();
            // The min/max rule number comes from the last used overtime code, where -1 means the
            // mustering scheme's own MinMaksNr instead.
            int regnMin = _lastUsedOvertimeCode.OtRegnMin; ;
            if (regnMin == -1)
            {
                regnMin = _calculationSchemeContentMusteringScheme.CalculationForm.MinMaksNr;
            }
            // An unknown rule number gives null and leaves every row untouched.
            var minMaks = _globalData.MinmaksListe.GetValueOrDefault(regnMin, null);
            if (minMaks != null)
            {
                int akt_otgrense = (int)minMaks.MinOtGrense.TimeOfDay.TotalMinutes;
                if (akt_otgrense > 0)
                {
                    int sumOTMin = 0;
                    foreach(IdsStempParTempRad rad in hoyereOTrader)
                    {
                        sumOTMin += rad.ResultatMin;
                    }
                    // A sumOTMin above 0 means the list holds at least one row, which the calls to
                    // First below rely on.
                    if (sumOTMin > 0 && akt_otgrense > sumOTMin)
                    {
                        long jobbNr = hoyereOTrader.First().JobbNr;
                        // The merged row keeps the first row's other fields, including its JobbNr,
                        // but takes the summed minutes and BerTidsTypeNr 0.
                        var copy = hoyereOTrader.First().Copy();

                        copy.KategoriNr = minMaks.MinOtTilKat;
                        copy.Resultat = sumOTMin / 60.0000;
                        copy.ResultatMin = sumOTMin;
                        copy.BerTidsTypeNr = 0;

                        // Every source row is removed and one copy holding their total is added,
                        // so the total minutes stay the same.
                        for(int i = 0; i < hoyereOTrader.Count; i++)
                        {
                            this._temporaryResultsList.Remove(hoyereOTrader[i]);
                        }
                        this._temporaryResultsList.Add(copy);
                    }
                }
            }
        }

        /// <summary>
        /// Applies break deductions for the production scheme (prod true) or the mustering scheme.
        /// When the scheme has break zones, each rounding row of type 'P' defines a window whose
        /// rows receive the break. Otherwise the break length comes from the break rule and goes to
        /// rows picked by ThereIsAnAlternativeBreakZone, if BreakShallBeDeducted allows it.
        /// </summary>
        private void ue_pausesone(Boolean prod)
        {
            int arbMinoSkjemaTime = 0; //Antall minutter arbeidet (arbeidstid minus skoftid med fraværssone vekk)
            int normTimeTMinuttFrav = 0; //Antall minutter normal arbeidet (normaltime med fraværssone vekk)

            // These worked and normal minute totals come from the production list when _mpsOnline
            // is set, and from the mustering list otherwise, whatever prod is. For example, 480
            // minutes of time plus 0 absence outside norm minus 30 skoft minutes gives 450 worked
            // minutes.
            if (_mpsOnline)
            {
                arbMinoSkjemaTime = (this._productionSchemeCustomizedByRegistrations.GetSumTidMinutter() + this._productionSchemeCustomizedByRegistrations.GetSumFravUNorm()) - this._productionSchemeCustomizedByRegistrations.GetSumSkoftMinutter();
                normTimeTMinuttFrav = this._productionSchemeCustomizedByRegistrations.GetSumNormMinutter() - this._productionSchemeCustomizedByRegistrations.GetSumFravMNorm();
            } else
            {
                arbMinoSkjemaTime = (this._musteringSchemeCustomizedByRegistrations.GetSumTidMinutter() + this._musteringSchemeCustomizedByRegistrations.GetSumFravUNorm()) - this._musteringSchemeCustomizedByRegistrations.GetSumSkoftMinutter();
                normTimeTMinuttFrav = this._musteringSchemeCustomizedByRegistrations.GetSumNormMinutter() - this._musteringSchemeCustomizedByRegistrations.GetSumFravMNorm();
                // If norm minutes minus absence within norm comes to 0, normal time falls back to
                // total time minus total absence.
                if (normTimeTMinuttFrav == 0)
                    normTimeTMinuttFrav = this._musteringSchemeCustomizedByRegistrations.GetSumTidMinutter() - this._musteringSchemeCustomizedByRegistrations.GetSumFravMinutter();
            }

            List<CalculationRoundingCargo> allRoundingCargoRows;
            CalculationFormWithRelationsCargo calcFormCargo;
            BerBeregningCargoList beregningCargoListTemp = null;
            // prod chooses the rounding rows, the calculation form and the row list used below.
            if (prod)
            {
                allRoundingCargoRows = this._calculationRoundingListProd;
                calcFormCargo = this._calculationSchemeContentProductionScheme;
                beregningCargoListTemp = this._productionSchemeCustomizedByRegistrations;
            }
            else
            {
                allRoundingCargoRows = this._calculationRoundingList;
                calcFormCargo = this._calculationSchemeContentMusteringScheme;
                beregningCargoListTemp = this._musteringSchemeCustomizedByRegistrations;
            }

            Boolean erPauseSoneLegitim = this.uof_ErPausesoneISkjema(prod);
            if (erPauseSoneLegitim)
            {
                foreach (CalculationRoundingCargo roundingRadPause in allRoundingCargoRows)
                {
                    if (roundingRadPause.TypeTid == 'P')
                    {
                        int startVerdiFratrekkTimer = this.FindBreakDeductionStartValue(false, roundingRadPause);
                        // A zone's break length is its AvrundetTid in minutes; if that is 0, the
                        // length of the calculation form's break rule is used instead.
                        int cutBreakLength = (int)roundingRadPause.AvrundetTid.TimeOfDay.TotalMinutes;
                        if (cutBreakLength == 0)
                            cutBreakLength = (int)this._globalData.PauseregelListe[calcFormCargo.CalculationForm.PauseNr].PauseLengde.TimeOfDay.TotalMinutes;
                        if (cutBreakLength > 0)
                        {
                            int pauseNr = calcFormCargo.CalculationForm.PauseNr;
                            Boolean fastPause = false;
                            // With FastPause set to 1, the break is spread over the rows already
                            // marked PauseSone 1, regardless of this zone's time window. Otherwise
                            // only rows inside the window are passed to uof_pause.
                            if (_globalData.PauseregelListe[pauseNr].FastPause == 1)
                                fastPause = true;

                            if (fastPause)
                            {
                                this.FixedBreak(cutBreakLength, prod);
                            } else
                            {                                
                                List<BerBeregningCargo> rowsForBreakZone;
                                this.uof_SettFilterForPauseSone(prod, roundingRadPause, out rowsForBreakZone);                                    
                                if (rowsForBreakZone.Any())
                                {
                                    this.uof_pause(cutBreakLength, startVerdiFratrekkTimer, arbMinoSkjemaTime, normTimeTMinuttFrav, prod, false, rowsForBreakZone);
                                }
                            }
                        } else
                        {
                            // When the break length is zero, uof_pause is called with length 0 and
                            // its flag set. This happens only for overtime rule setups that have a
                            // rule zone of BerTidsTypeNr 25, and the && stops the window filter
                            // from running in any other case.
                            if (_schemeUsesOvertimeRuleSetup)
                            { //cutpause <= 0
                                List<BerBeregningCargo> timerForPauseSone;
                                if (_otRuleZoneList.FirstOrDefault(x => x.BerTidsTypeNr == 25) != null && uof_SettFilterForPauseSone(prod, roundingRadPause, out timerForPauseSone))
                                    this.uof_pause(0, startVerdiFratrekkTimer, arbMinoSkjemaTime, normTimeTMinuttFrav, prod, true, timerForPauseSone);
                            }
                            
                        }

                    }
                }
            } else
            {//pause i regel
                // With no break zone in the scheme, the break rule's length is used, and any rows
                // found for it are marked PauseSone 1 before deduction.
                int breakLength = this.uof_hentPauselengdeFraPauseregel();
                if (breakLength > 0)
                {
                    List<BerBeregningCargo> timerPAUSE = new List<BerBeregningCargo>();
                    List<BerBeregningCargo> rowsForBreakZone;
                    // An empty row list is passed to the check, and the break is deducted only
                    // when the check allows it and some row was found.
                    if (this.BreakShallBeDeducted(breakLength, arbMinoSkjemaTime, prod, false, timerPAUSE))
                    {   
                        if (this.ThereIsAnAlternativeBreakZone(prod, out rowsForBreakZone))
                        {
                            int startVerdiFratrekkTimer = this.FindBreakDeductionStartValue(true, null);
                            this.uof_pause(breakLength, startVerdiFratrekkTimer, arbMinoSkjemaTime, normTimeTMinuttFrav, prod, false, rowsForBreakZone);
                        }                            
                    }
                }
            }
        }

        /// <summary>
        /// Selects the rows of the chosen scheme that lie inside one rounding row's time window.
        /// The out list is always set, possibly empty, and the return value tells whether it holds
        /// any rows.
        /// </summary>
        private Boolean uof_SettFilterForPauseSone(Boolean prodberegning, CalculationRoundingCargo roundingRadPause, out List<BerBeregningCargo> raderForPausesone)
        {
            var returStatus = false;
            raderForPausesone = null;
            BerBeregningCargoList prodCargoList;

            if (prodberegning )
            {
                prodCargoList = this._productionSchemeCustomizedByRegistrations;
            }
            else
            {
                prodCargoList = this._musteringSchemeCustomizedByRegistrations;
            }

            // Times are counted in minutes from the start of day 0, so day 1 at 02:00 becomes 1 ×
            // 1440 + 120 = 1560. A row qualifies only when it lies wholly inside the window, with
            // both ends included.
            int fraTid = (roundingRadPause.FratidDagnr * 24 * 60) + (int)roundingRadPause.FraTid.TimeOfDay.TotalMinutes;
            int tilTid = (roundingRadPause.TiltidDagnr * 24 * 60) + (int)roundingRadPause.TilTid.TimeOfDay.TotalMinutes;

            raderForPausesone = prodCargoList.Where(x => x.FraMinutter >= fraTid && x.TilMinutter <= tilTid).ToList();

            if (raderForPausesone.Any())
                returStatus = true;

            return returStatus;
        }

        /// <summary>
        /// Chooses the rows that carry a rule break when the scheme has no break zones, trying each
        /// fallback in turn. Every chosen row gets PauseSone 1, which is the mark FixedBreak
        /// filters on. It returns false with an empty list when even the last fallback finds
        /// nothing.
        /// </summary>
        private Boolean ThereIsAnAlternativeBreakZone(Boolean productionCalculation, out List<BerBeregningCargo> rowsForBreakZone)
        {
            Boolean returVerdi = false;
            rowsForBreakZone = null;
            BerBeregningCargoList beregningCargoList;
            if (productionCalculation)            
                beregningCargoList = this._productionSchemeCustomizedByRegistrations;
            else                            
                beregningCargoList = this._musteringSchemeCustomizedByRegistrations;

            rowsForBreakZone = beregningCargoList.GetAllRows().FindAll(x => x.FravaerSone == 1); //Let bare etter en fraværssone 1

            //Har vi fortsatt ingen? da alle med JobbNr forskjellig fra 0.. vi leter bare etter en sone for å legge ufrivillig fravær i
            if (!rowsForBreakZone.Any())
            {
                rowsForBreakZone = beregningCargoList.GetAllRows().FindAll(x => x.BerTidsTypeNr == 1 || x.BerTidsTypeNr == 20);
                if (!rowsForBreakZone.Any())
                {
                    rowsForBreakZone = beregningCargoList.GetAllRows().FindAll(x => x.SumTid > 0);
                }
            }
               

            if (rowsForBreakZone.Any())
            {
                returVerdi = true;
                foreach (BerBeregningCargo row in rowsForBreakZone)
                {
                    row.PauseSone = 1;
                }                
            }
                

            return returVerdi;
        }

        /// <summary>
        /// Returns false only when the break rule sets a minimum worked time for days without break
        /// registrations and fewer minutes were worked. An all-day absence, or a true result from
        /// ThereAreBreakRegistrations, returns true before that check is reached. Example: a limit
        /// of 330 with 300 worked minutes gives false, so no break is taken.
        /// </summary>
        private Boolean BreakShallBeDeducted(int breakLength, int minutesWorked, Boolean productionCalculation, Boolean extraHoursZone, List<BerBeregningCargo> rowsForBreakZone)
        {
            Boolean returStatusKode = true; //False means: shall not deduct break.

            int minutesWorkedLimit; 
            int breakNoRegistrationsTimeLimit;
            int minutesWorkedTimeLimit; 
            int absenceTimeBeforeWorkStartLimit;
            int sumAbsenceBeforeAndAfterTimeLimit;
            // GetBreakParameters fills every limit, but only minutesWorkedLimit and
            // breakNoRegistrationsTimeLimit are used in this method.
            this.GetBreakParameters(breakLength, productionCalculation, out minutesWorkedLimit, out breakNoRegistrationsTimeLimit, out minutesWorkedTimeLimit, out absenceTimeBeforeWorkStartLimit, out sumAbsenceBeforeAndAfterTimeLimit);

            int totalAbsence;
            Boolean allDayAbsence = this.IsAllDayAbsence(out totalAbsence);

            Int32 forEtterFravaerSone;
            Boolean thereAreOvertimeRegisteredBeforeAbsence;
            Boolean thereAreOvertimeRegisteredAfterAbsence;
            Boolean skiftHaveBreakWithSumTime;
            Boolean trueHasBeenMoved;
            BerBeregningCargo rowWithOvertidskodeForStratOrEnd;

            // An all-day absence returns at once, so ThereAreBreakRegistrations is not called in
            // that case.
            if (allDayAbsence)
                return returStatusKode;

            Boolean hengerSammenFraVaerOpplegg = this.ThereAreBreakRegistrations(minutesWorkedLimit, productionCalculation, breakLength, out forEtterFravaerSone, out thereAreOvertimeRegisteredBeforeAbsence, out thereAreOvertimeRegisteredAfterAbsence, out skiftHaveBreakWithSumTime, out trueHasBeenMoved, out rowWithOvertidskodeForStratOrEnd, extraHoursZone, rowsForBreakZone);
            if (hengerSammenFraVaerOpplegg)
                return returStatusKode;

            //Kan ikke gjøre fratrekk pga at pause i registreringen er kortere enn fasett lengde og arbeidstid er mindre enn grense minutter for pause fratrekk
            if (breakNoRegistrationsTimeLimit > 0 && minutesWorked < breakNoRegistrationsTimeLimit)
                return false;

            return returStatusKode;
        }

        /// <summary>
        /// Spreads a fixed break over the rows marked PauseSone 1, in list order. Each row takes
        /// its whole SoneLengde until the remainder fits within one row. Example: 30 minutes over
        /// zones of 20 and 25 sets Pause to 20 and then 10. If the rows run out first, the rest of
        /// the break is not placed, and rows after the one where the loop stops keep their Pause.
        /// </summary>
        private void FixedBreak(int breakLength, Boolean prod)
        {
            BerBeregningCargoList workingList;

            if (prod)
            {
                workingList = this._productionSchemeCustomizedByRegistrations;
            }
            else
            {
                workingList = this._musteringSchemeCustomizedByRegistrations;
            }

            List<BerBeregningCargo> productionSchemesFilteredList = workingList.GetAllRows().Where(x => x.PauseSone == 1).ToList();

            foreach (BerBeregningCargo bcTemp in productionSchemesFilteredList)
            {
                if (bcTemp.SoneLengde >= breakLength)
                {
                    bcTemp.Pause = breakLength;
                    break;
                } else
                {
                    bcTemp.Pause = bcTemp.SoneLengde;
                    breakLength -= bcTemp.SoneLengde;
                }
            }
        }
    }
}
