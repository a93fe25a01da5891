/*
 * Applies an overtime rule setup to a day's calculation scheme and turns that scheme into dated
 * result rows. uof_brukOtOppsett picks the day type whose general rule covers BerDato's weekday
 * and copies that day type's zones into _otRuleZoneList. It then rebuilds _calculationStaticList
 * from those zones in uof_byggOmBerSkjemaStatisk and dates the zones afterwards.
 * uof_FlyttBerskjemaStatisk dates static and rounding rows and adds them to a result list. It
 * splits rows at pause, core-time and type-25 zone boundaries, and uof_byggOmBerSoneKategorier
 * keeps the extras' zone numbers in step after each split. The remaining helpers map day numbers
 * to real dates around BerDato and create results from manually registered extras.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using log4net;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using PublicConstants = SupportLibrary.SupportLib.PublicConstants;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Bruker OT-Oppsettet til å finne kategoretid og tidstype
        /// </summary>
        /// <param name="regelNr"></param>
        private void uof_brukOtOppsett(int regelNr)
        {
            // The first day type for this rule and holiday type whose general rule covers the
            // weekday is used. Day types without a general rule are skipped.
            var otDayTypeListWithCorrectRuleNumberAndHolidayType = _globalData.OtDayTypeList.Values.Where(x => x.OtRegelNr == regelNr && x.HellType == _holidayType);
            // Holds the chosen general rule. If no day type matches, it stays null and the method
            // changes nothing.
            OtGeneralRuleCargo otGeneralRuleCargo = null;

            foreach (OtDayTypeCargo rad in otDayTypeListWithCorrectRuleNumberAndHolidayType)
            {
                // List.Find returns the first general rule with this day type id, so only that
                // rule's weekday flags are checked, even if more rules share the id.
                var otGeneralRule = _globalData.OtGeneralRuleList.Find(x => x.OtDagtypeId == rad.OtDagtypeId);
                if (otGeneralRule == null)
                    continue;
                var correctDay = false;

                // Maps the calculation date's weekday to the matching flag on the rule. For
                // example, a BerDato on a Saturday reads Lordag.
                switch (BerDato.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        correctDay = otGeneralRule.Mandag;
                        break;
                    case DayOfWeek.Tuesday:
                        correctDay = otGeneralRule.Tirsdag;
                        break;
                    case DayOfWeek.Wednesday:
                        correctDay = otGeneralRule.Onsdag;
                        break;
                    case DayOfWeek.Thursday:
                        correctDay = otGeneralRule.Torsdag;
                        break;
                    case DayOfWeek.Friday:
                        correctDay = otGeneralRule.Fredag;
                        break;
                    case DayOfWeek.Saturday:
                        correctDay = otGeneralRule.Lordag;
                        break;
                    case DayOfWeek.Sunday:
                        correctDay = otGeneralRule.Sondag;
                        break;
                }

                // The first day type whose rule covers the weekday wins, in the enumeration order
                // of OtDayTypeList.Values.
                if (correctDay == true)
                {
                    otGeneralRuleCargo = otGeneralRule;
                    break;
                }
            }


            if (otGeneralRuleCargo != null)
            {
                int minMaxRegelNr = otGeneralRuleCargo.MinMaksRegelNr;
                // A negative value means the rule sets no min/max rule, and the scheme keeps its
                // current MinMaxRule.
                if (minMaxRegelNr > -1)
                    _calculationSchemeContentMusteringScheme.MinMaxRule = minMaxRegelNr;

                long dayTypeId = otGeneralRuleCargo.OtDagtypeId;
                // Each zone goes through Copy() and is keyed by OtRegelSonerId. ToDictionary
                // throws if two zones share that id. The objects in this list are the ones
                // SetDatesOtRuleZones later rewrites.
                var otRuleZoneList = new GeneriskIdOgCargoListe<long, OtRuleZoneCargo>(
                    _globalData.OtRuleZoneList.Values.Select(x => x.Copy())
                        .ToDictionary(x => x.OtRegelSonerId, x => x), false);

                // Zones with DagNr 0 or below are dropped. Sorting by day and then start time lets
                // later code use LastOrDefault to get the latest zone that starts at or before a
                // given point.
                var otRuleZones = otRuleZoneList.Values.Where(x => x.OtDagtypeId == dayTypeId && x.DagNr > 0)
                    .OrderBy(x => x.DagNr).ThenBy(x => x.FraKlokke)
                    .ToList();

                // With no zones for the day type, both the static list and _otRuleZoneList keep
                // their current contents.
                if (otRuleZones.Count > 0)
                {
                    _otRuleZoneList = otRuleZones;

                    // The rebuild compares zone FraKlokke values with the static rows before
                    // SetDatesOtRuleZones rewrites those values, so these two calls have to stay
                    // in this order.
                    uof_byggOmBerSkjemaStatisk(otRuleZones);

                    // Hvis det er dato på og bruket er natt med sluttid kl 0005, så må dato settes på forrige dag og mot neste dag på sluttiden.
                    SetDatesOtRuleZones(_otRuleZoneList);
                }
            }
        }

        /// <summary>
        /// Denne metoden bygger om ber skjemaet og legger inn avvik når detter finnes som er registrert i jobbens ordresoneliste eller ber. dga.
        /// Merke: Skal ikke Feires lørdag og søndag skal feriesonene være senket til soneNr 5 så skal denne merkes med ingen soneNr 5.
        /// </summary>
        /// <param name="soner">Hhis skal tilleggene legge inn som tillegg</param>
        private void uof_byggOmBerSkjemaStatisk(List<OtRuleZoneCargo> soner)
        {
            // Set on each loop pass, before the lambdas below read it, so they always see the
            // current zone.
            OtRuleZoneCargo sone = null;

            // Først må alle legg til, O.T, bakkvakt, m.m. fjernes.
            foreach (var rad in _calculationStaticList)
            {
                // Time types 11 to 14 are reset to type 0 and category 0. The zone pass and the
                // fill-in pass below then treat these rows as unassigned and can give them zone
                // values.
                if (rad.BerTidsTypeNr >= 11 && rad.BerTidsTypeNr <= 14)
                {
                    rad.BerTidsTypeNr = 0;
                    rad.KaregoriNr = 0;
                }
            }

            // soner arrives sorted by DagNr and then FraKlokke, so zones are merged in
            // chronological order.
            foreach (var rad in soner)
            {
                #region Justerer DagNr og finner respetivekategori og beregningstidstype

                // Shifts the zone's day number to the static list's numbering: minus 1 normally,
                // minus 2 with a negative day extension. For example, DagNr 1 becomes day 0, or
                // day -1 with the extension.
                int ruleZoneDayNr = rad.DagNr;
                if (_hasNegativeDayExtension)
                {
                    ruleZoneDayNr = ruleZoneDayNr - 2;
                }
                else
                {
                    ruleZoneDayNr = ruleZoneDayNr - 1;
                }

                sone = rad;

                // With the extension, any zone whose shifted day is above 0 is skipped. For
                // example, DagNr 3 becomes day 1 and is skipped.
                if (_hasNegativeDayExtension && ruleZoneDayNr > 0)
                {
                    continue;
                }
                else if (ruleZoneDayNr < 0 && !_hasNegativeDayExtension)
                {
                    // Firings and support time gets generated with ruleZoneDayNr -1, we want to ignore it while running this logic.
                    continue;
                }

                #endregion Justerer DagNr og finner respetivekategori og beregningstidstype

                // A static row on the same day with the same start time is updated in place
                // instead of having a new row inserted.
                CalculationStaticCargo radDenne = _calculationStaticList.Find(x => x.DagNummer == ruleZoneDayNr && x.FraKlokke == sone.FraKlokke);
                if (radDenne != null)
                {
                    // Siden det finnes samme fra tid i statikk så ignorerer man data fra vret statisikk og setter inn i denne.
                    #region Feire med 0. Beregner feire tiden.

                    int berTidsTypeDenne = radDenne.BerTidsTypeNr;
                    // NormOverTil always takes the zone's category. Time type and category are
                    // overwritten only when the row is still type 0, so rows with any other type
                    // keep their own values.
                    radDenne.NormOverTil = sone.KategoriNr;

                    // Settes både til kategori og tidstype.
                    if (berTidsTypeDenne == 0)
                    {
                        radDenne.BerTidsTypeNr = sone.BerTidsTypeNr;
                        radDenne.KaregoriNr = sone.KategoriNr;
                    }

                    #endregion Feire med 0. Beregner feire tiden.
                }
                else
                {
                    #region Oppretter ny sone inn først eller i midte på statikk

                    // The insert point is the first row on the zone's day starting at or
                    // after its time, else the first row on a later day. If neither exists the
                    // zone is appended at the end.
                    CalculationStaticCargo radEtter = (from p in _calculationStaticList where p.DagNummer == ruleZoneDayNr && p.FraKlokke >= sone.FraKlokke select p).FirstOrDefault();
                    // For example, a zone on day 0 at 18:00 goes before the first day-0 row at or
                    // after 18:00. If there is none, it goes before the first day-1 row. If there
                    // is no such row either, the else branch appends it.
                    radEtter ??= (from p in _calculationStaticList where p.DagNummer > ruleZoneDayNr select p).FirstOrDefault();

                    if (radEtter != null)
                    {
                        // Reference equality gives the list position of the chosen row, and the
                        // new row is inserted at that position.
                        int soneEtter = _calculationStaticList.FindIndex(x => x == radEtter);

                        // Denne skal inn først.
                        if (soneEtter == 0)
                        {
                            // The new first row runs from the zone's start to radEtter's start. It
                            // is given -10 where the other inserts pass a computed zone number. No
                            // renumbering happens and no extras are shifted in this case.
                            CalculationStaticCargo nyRad = new CalculationStaticCargo(_calculationSchemeContentMusteringScheme.Nr, sone.FraKlokke,
                                sone.BerTidsTypeNr,
                                radEtter.FraKlokke, -10, 0, ruleZoneDayNr,
                                radEtter.StartDag,
                                sone.KategoriNr, ruleZoneDayNr, 0, sone.KategoriNr);

                            _calculationStaticList.Insert(0, nyRad);
                        }
                        else
                        {
                            // Denne skal inn i midten.
                            int sonePrev = soneEtter - 1;
                            int berTidsTypeEtter = radEtter.BerTidsTypeNr;
                            DateTime fraKlokkeEtter = radEtter.FraKlokke;
                            int startDagEtter = radEtter.StartDag;

                            // The new row takes the number after the preceding row's. The rows
                            // that follow are renumbered below.
                            int dennesSoneNr = _calculationStaticList[sonePrev].SoneNr + 1;
                            int prevsBerTidsTypeNr = _calculationStaticList[sonePrev].BerTidsTypeNr;
                            int prevsKategoriNr = _calculationStaticList[sonePrev].KaregoriNr;
                            int sistesFry = _calculationStaticList[sonePrev].FravaerSone;

                            // If the preceding row has type 1 or a type of 20 or more, it is
                            // split, and the new part keeps that row's type and category (else
                            // branch). For any other type, a row is inserted only when the zone's
                            // type differs from the preceding row's. An equal type inserts
                            // nothing.
                            if (prevsBerTidsTypeNr != 1 && prevsBerTidsTypeNr < 20)
                            {
                                if (prevsBerTidsTypeNr != sone.BerTidsTypeNr)
                                {
                                    var nyRad = new CalculationStaticCargo(_calculationSchemeContentMusteringScheme.Nr, sone.FraKlokke,
                                            sone.BerTidsTypeNr, fraKlokkeEtter, dennesSoneNr, 0, ruleZoneDayNr,
                                            startDagEtter, sone.KategoriNr, ruleZoneDayNr, 0, sone.KategoriNr);

                                    // A type-25 zone inserted before a row of type 1 or 20 takes
                                    // the preceding row's category instead of its own.
                                    if (sone.BerTidsTypeNr == 25)
                                    {
                                        if (berTidsTypeEtter == 1 || berTidsTypeEtter == 20)
                                            nyRad.KaregoriNr = prevsKategoriNr;
                                    }

                                    // Juster siste rad.
                                    _calculationStaticList[sonePrev].SluttDag = ruleZoneDayNr;
                                    // The preceding row is cut to end where the zone starts, so
                                    // the rows stay back to back: preceding row, new row,
                                    // radEtter.
                                    _calculationStaticList[sonePrev].TilKlokke = sone.FraKlokke;
                                    _calculationStaticList.Insert(soneEtter, nyRad);

                                    // After the insert, each later row gets its predecessor's
                                    // number plus one. For example, if the new row is 4, the rows
                                    // after it become 5, 6 and so on. The extras are then shifted
                                    // to match.
                                    if (dennesSoneNr > 0)
                                    {
                                        for (int i = soneEtter + 1; i < _calculationStaticList.Count; i++)
                                        {
                                            _calculationStaticList[i].SoneNr = _calculationStaticList[i - 1].SoneNr + 1;
                                        }

                                        // Om man har registert fravær men samme tidstype, feks 0 med kjeringer som skal dekkes, så skal ikke pausesonene endres.
                                        uof_byggOmBerSoneKategorier(dennesSoneNr, false);
                                    }
                                }
                            }
                            else
                            {
                                // The new part continues the split row with its time type,
                                // category and FravaerSone. Only the zone's category is passed in,
                                // as the last argument.
                                var nyRad = new CalculationStaticCargo(_calculationSchemeContentMusteringScheme.Nr,
                                    sone.FraKlokke, prevsBerTidsTypeNr, fraKlokkeEtter, dennesSoneNr, sistesFry, ruleZoneDayNr,
                                    startDagEtter, prevsKategoriNr, ruleZoneDayNr, 0, sone.KategoriNr);

                                // Juster siste rad.
                                _calculationStaticList[sonePrev].SluttDag = ruleZoneDayNr;
                                _calculationStaticList[sonePrev].TilKlokke = sone.FraKlokke;
                                _calculationStaticList.Insert(soneEtter, nyRad);

                                if (dennesSoneNr > 0)
                                {
                                    for (int i = soneEtter + 1; i < _calculationStaticList.Count; i++)
                                    {
                                        _calculationStaticList[i].SoneNr = _calculationStaticList[i - 1].SoneNr + 1;
                                    }

                                    // Passes the preceding row's number, so extras attached to the
                                    // split row are duplicated onto the new part. The branch above
                                    // passes the new row's own number instead.
                                    uof_byggOmBerSoneKategorier(dennesSoneNr - 1, false);
                                }
                            }
                        }
                    }
                    else // Denne skal i slutten.
                    {
                        // No row starts later, so the zone goes at the end. This indexing needs a
                        // non-empty list: an empty list throws ArgumentOutOfRangeException.
                        CalculationStaticCargo radSiste = _calculationStaticList[_calculationStaticList.Count - 1];

                        // The appended row ends at the DATETIME_MINVALUE_FOR_WINTID marker. It
                        // passes 99 where other inserts pass the next row's StartDag, and
                        // SetDateAccordingToDayNumber maps 99 to BerDato plus three days. It
                        // reuses the last row's SoneNr rather than adding one.
                        CalculationStaticCargo nyRad = new CalculationStaticCargo(_calculationSchemeContentMusteringScheme.Nr, sone.FraKlokke,
                            sone.BerTidsTypeNr, PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), radSiste.SoneNr,
                            0, ruleZoneDayNr, 99, sone.KategoriNr, ruleZoneDayNr, 0,
                            sone.KategoriNr);

                        // The old last row is closed at the zone's start so that it meets the
                        // appended row.
                        radSiste.SluttDag = ruleZoneDayNr;
                        radSiste.TilKlokke = sone.FraKlokke;
                        _calculationStaticList.Add(nyRad);
                    }

                    #endregion Oppretter ny sone inn først eller i midte på statikk
                }
            }

            // Setter inn eventuelt manglende tider fra O.T.-soneoppsettet og setter merker samt feire kategori pga. av at det muligens er inn registrert kategori for feire for min og maks økonomi.
            foreach (CalculationStaticCargo rad in _calculationStaticList)
            {
                // Each row's current position is looked up by reference. The inheritance step at
                // the end of this loop copies NormOverTil from the row before whenever it is 0.
                // Because the loop runs forward, a run of zeros takes the nearest earlier nonzero
                // value.
                int index = _calculationStaticList.FindIndex(x => x == rad);
                // Only rows that are still type 0 after the merge are filled from the zone setup.
                if (rad.BerTidsTypeNr == 0)
                {
                    int ruleZoneDayNr;
                    DateTime nowRuleZoneFromTime;
                    if (_hasNegativeDayExtension)
                    {
                        // Converts the row's day back to zone numbering, undoing the shift used
                        // above. With the extension the raw FraKlokke is compared; otherwise
                        // FraKlokkeJustertForDato is used.
                        ruleZoneDayNr = rad.DagNummer + 2;
                        nowRuleZoneFromTime = rad.FraKlokke;
                    }
                    else
                    {
                        ruleZoneDayNr = rad.DagNummer + 1;
                        nowRuleZoneFromTime = rad.FraKlokkeJustertForDato;
                    }

                    // A row other than the first that starts at the min-value marker takes the
                    // last zone on an earlier day. Otherwise the row takes the last zone on its
                    // day or earlier that starts at or before its time. For example, a day-1 row
                    // at 06:00 with zones (1, 00:00) and (1, 07:00) picks (1, 00:00).
                    var oTRuleZoneCargo = index > 0 && nowRuleZoneFromTime.Equals(PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                     ? soner.LastOrDefault(x => x.DagNr < ruleZoneDayNr)
                                     : soner.LastOrDefault(x => x.DagNr <= ruleZoneDayNr && x.FraKlokke <= nowRuleZoneFromTime);

                    // If no zone qualifies, the row keeps type 0 and only picks up NormOverTil
                    // through inheritance.
                    if (oTRuleZoneCargo != null)
                    {
                        // Setter inn rad med feire tid.
                        rad.BerTidsTypeNr = oTRuleZoneCargo.BerTidsTypeNr;
                        rad.KaregoriNr = oTRuleZoneCargo.KategoriNr;
                        rad.NormOverTil = oTRuleZoneCargo.KategoriNr;

                        // Satt feire tid som anses for å være redusert tid 1,2 time på slutten av feire tiden. Tre tidsun på slutten skal ha verdi på forrige dags sone hvis den er verdinull.
                        if (oTRuleZoneCargo.BerTidsTypeNr == 25)
                        {
                            DateTime fraKlokkeDenne = oTRuleZoneCargo.FraKlokke;
                            OtRuleZoneCargo soneForrige = soner.LastOrDefault(x => x.DagNr <= ruleZoneDayNr && x.FraKlokke < fraKlokkeDenne);
                            if (soneForrige != null)
                                rad.KaregoriNr = soneForrige.KategoriNr;
                        }
                    }
                }

                // Inhiterer kategori for alle andre tider undtatt pauser.
                if (index > 0 && rad.NormOverTil == 0)
                    rad.NormOverTil = _calculationStaticList[index - 1].NormOverTil;
            }
        }


        /// <summary>
        /// Keeps the extras' zone numbers in line after zone zoneToSplit has been split in two.
        /// First, every extra above zoneToSplit moves up one. Then every extra on zoneToSplit gets
        /// a copy on zoneToSplit + 1. For example, extras on zones 2, 3 and 5 split at 3 become 2,
        /// 3 and 6, plus a copy on 4. The copies are appended while the second loop runs, but their
        /// number is zoneToSplit + 1, so they are not copied again.
        /// </summary>
        public void uof_byggOmBerSoneKategorier(int zoneToSplit, bool production)
        {
            List<CalculationZoneCargo> extrasList;

            // The production flag chooses which extras list is renumbered.
            extrasList = (production
                ? _productionSchemeExtrasList
                : _musteringSchemeExtrasList);

            for (int i = 0; i < extrasList.Count; i++)
            {
                var extra = extrasList[i];
                if (extra.SkTidssoneNr > zoneToSplit)
                {
                    extra.SkTidssoneNr++;
                }
            }

            for (int i = 0; i < extrasList.Count; i++)
            {
                if (extrasList[i].SkTidssoneNr == zoneToSplit)
                {
                    CalculationZoneCargo newZone = extrasList[i].Copy();
                    newZone.SkTidssoneNr++;
                    extrasList.Add(newZone);
                }
            }

            // With a shared scheme, the production field is made to point at the same list object
            // as the mustering list, so later changes through either field affect both.
            if (!_differentMusteringAndProductionSchemes)
            {
                _productionSchemeExtrasList = _musteringSchemeExtrasList;
            }
        }

        /// <summary>
        /// Dates the rounding rows and the static rows for the production or the mustering scheme
        /// and adds one result row per static row. Pause ('P') and core-time ('K') rounding ranges
        /// are then marked, along with the range from the type-25 zone to the next zone. Wherever
        /// FindOrSplitRow reports a new zone, the matching extras list is renumbered. The static
        /// and rounding rows are changed in place.
        /// </summary>
        private void uof_FlyttBerskjemaStatisk(bool prod)
        {
            List<CalculationStaticCargo> skjemaStatisk;
            List<CalculationRoundingCargo> avrundingsSkjema;
            BerBeregningCargoList results;

            if (prod)
            {
                skjemaStatisk = _calculationStaticListProd;
                results = _productionSchemeCustomizedByRegistrations;
                avrundingsSkjema = _calculationRoundingListProd;
            }
            else
            {
                skjemaStatisk = _calculationStaticList;
                results = _musteringSchemeCustomizedByRegistrations;
                avrundingsSkjema = _calculationRoundingList;
            }

            #region Setter avrunding fra tid og til tid til rullende dato.

            // Rounding rows get real dates from their own day numbers through
            // SetDateAccordingToDayNumber.
            foreach (CalculationRoundingCargo rad in avrundingsSkjema)
            {
                // For å sette riktig dag så må det gjøres her i beregningsklasse for da lages det nytt objekt når det settes verdier her i dotnet
                rad.FraTid = SetDateAccordingToDayNumber(rad.FratidDagnr, rad.FraTid);
                rad.TilTid = SetDateAccordingToDayNumber(rad.TiltidDagnr, rad.TilTid);
                // A rounded time of exactly 00:00 is dated with the to-day number, and any other
                // time with the from-day number. For example, 00:00 with TiltidDagnr 1 becomes
                // BerDato + 1 at 00:00.
                rad.AvrundetTid = SetDateAccordingToDayNumber(
                    rad.AvrundetTid.TimeOfDay.TotalSeconds.IsEqualToWithinTolerance(0) ? rad.TiltidDagnr : rad.FratidDagnr,
                    rad.AvrundetTid);
            }

            #endregion Setter avrunding fra tid og til tid til rullende dato.

            #region Oppretter berRader med feil dag num hvor dater ut fra regel

            // Each static row's start and end are dated and written back, then copied into a new
            // result row. FravaerSone is passed in two argument positions.
            foreach (CalculationStaticCargo rad in skjemaStatisk)
            {
                DateTime fraKlokke = SetDateAccordingToDayNumber(rad.StartDag, rad.FraKlokke);
                rad.FraKlokke = fraKlokke;

                DateTime tilKlokke = SetDateAccordingToDayNumber(rad.SluttDag, rad.TilKlokke);
                rad.TilKlokke = tilKlokke;

                var berCargo = new BerBeregningCargo(BerDato, rad.SkjemaNr, fraKlokke, tilKlokke, rad.StartDag,
                    rad.SluttDag, rad.SoneNr, rad.BerTidsTypeNr, rad.KaregoriNr, rad.FravaerSone, rad.FravaerSone,
                    rad.NormOverTil, rad.FleksSoneLor, 0, 0, 0);

                results.Add(berCargo);
            }

            // Runs only after every static row has been added, so the absence marking works on the
            // complete result list.
            results.MarkAbsenceZoneBeforeAndAfter();

            #endregion Oppretter berRader med feil dag num hvor dater ut fra regel

            #region Finn pause og merk

            // nySone and pSone are shared by every FindOrSplitRow call below and are reset by each
            // call through ref.
            IEnumerable<CalculationRoundingCargo> pauseSone = avrundingsSkjema.Where(p => p.TypeTid == 'P');
            bool nySone = false;
            int pSone = 0;

            foreach (CalculationRoundingCargo rad in pauseSone)
            {
                // When this call reports a new zone, extras are renumbered around pSone - 1 before
                // the end boundary is searched.
                int fraIndex = results.FindOrSplitRow(rad.FraTid, rad.FratidDagnr, false, ref nySone, ref pSone);
                if (nySone)
                {
                    uof_byggOmBerSoneKategorier(pSone - 1, prod);
                }

                int tilIndex = results.FindOrSplitRow(rad.TilTid, rad.TiltidDagnr, true, ref nySone, ref pSone);
                if (nySone)
                {
                    uof_byggOmBerSoneKategorier(pSone - 1, prod);
                }

                results.MerkPauseSone(fraIndex, tilIndex);
            }

            #endregion Finn pause og merk

            #region Finn kjenetid og merk

            foreach (CalculationRoundingCargo rad in avrundingsSkjema.Where(k => k.TypeTid == 'K'))
            {
                int fraIndex = results.FindOrSplitRow(rad.FraTid, rad.FratidDagnr, false, ref nySone, ref pSone);
                if (nySone)
                {
                    uof_byggOmBerSoneKategorier(pSone - 1, prod);
                }

                int tilIndex = results.FindOrSplitRow(rad.TilTid, rad.TiltidDagnr, true, ref nySone, ref pSone);
                if (nySone)
                {
                    uof_byggOmBerSoneKategorier(pSone - 1, prod);
                }

                results.MerkKjernetidSone(fraIndex, tilIndex);
                // Pauses that fall inside core time are marked again after each core-time range.
                uof_MarkerPauseIKjernetid(false, prod);
            }

            // Stays 0 when no result row is marked as core time. Otherwise it holds the
            // TilMinutter of the last such row.
            _coreTimeEnd = 0;
            BerBeregningCargo sisteKjernetidRow = results.LastOrDefault(x => x.Kjernetid == 1);
            if (sisteKjernetidRow != null)
            {
                _coreTimeEnd = sisteKjernetidRow.TilMinutter;
            }

            #endregion Finn kjenetid og merk

            #region Merker multitidsone

            // Marks the span from the type-25 zone's start to the next zone's start. It reads
            // _otRuleZoneList as uof_brukOtOppsett left it.
            if (_schemeUsesOvertimeRuleSetup)
            {
                OtRuleZoneCargo oTRuleCargo = _otRuleZoneList?.Find(x => x.BerTidsTypeNr == 25);
                // Returns when there is no type-25 zone, or when it is the last zone and so has no
                // end point. Nothing follows this region, so the early returns skip no other work.
                if (oTRuleCargo == null) return;

                var index = _otRuleZoneList.IndexOf(oTRuleCargo);
                if (index >= _otRuleZoneList.Count - 1) return;

                var oTRuleCargoNext = _otRuleZoneList[index + 1];


                // Zone day numbers are shifted by -1 to match result-row numbering. Unlike the
                // pause and core-time splits, this passes pSone itself to the renumbering.
                int fraIndexMertid = results.FindOrSplitRow(oTRuleCargo.FraKlokke, oTRuleCargo.DagNr - 1, false, ref nySone, ref pSone);
                if (nySone)
                {
                    uof_byggOmBerSoneKategorier(pSone, prod);
                }

                int ilIndexMertid = results.FindOrSplitRow(oTRuleCargoNext.FraKlokke, oTRuleCargoNext.DagNr - 1, true, ref nySone, ref pSone);
                if (nySone)
                {
                    uof_byggOmBerSoneKategorier(pSone, prod);
                }

                results.MerkMertidSone(fraIndexMertid, ilIndexMertid);
            }

            #endregion Merker multitidsone
        }

        /// <summary>
        /// Setter datoene i CalculationRuleZone objektene etter riktig dato. (Som man ikke kan gjøre i Dotnet, da må det gjøres i Beregningsklassen.
        /// </summary>
        /// <param name="otSoner"></param>
        private void SetDatesOtRuleZones(List<OtRuleZoneCargo> otSoner)
        {
            // DagNr 0, 1 and 2 map to the day before BerDato, BerDato itself and the day after,
            // each keeping the zone's clock time. Any other DagNr leaves FraKlokke unchanged.
            foreach (OtRuleZoneCargo rad in otSoner)
            {
                switch (rad.DagNr)
                {
                    case 0:
                        rad.FraKlokke = BerDato.AddDays(-1).ReplaceTime(rad.FraKlokke);
                        break;
                    case 1:
                        rad.FraKlokke = BerDato.ReplaceTime(rad.FraKlokke);
                        break;
                    case 2:
                        rad.FraKlokke = BerDato.AddDays(1).ReplaceTime(rad.FraKlokke);
                        break;
                }
            }
        }

        /// <summary>
        /// Each extra row carries five from/to slots. A slot whose from and to are equal is
        /// skipped: continue moves on to the next slot, not the next row. Otherwise both ends are
        /// dated through setDatesOnExtraRow.
        /// </summary>
        private void SetDatesCalculationExtras(List<CalculationExtraCargo> extras)
        {
            foreach (CalculationExtraCargo rad in extras)
            {
                for (int i = 1; i <= 5; i++)
                {
                    DateTime fromTime;
                    DateTime toTime;

                    switch (i)
                    {
                        case 1:
                            if (rad.BerTillFraKlokke1 == rad.BerTillTilKlokke1)
                                continue;

                            (fromTime, toTime) = setDatesOnExtraRow(rad.BerTillDagnr1, rad.BerTillFraKlokke1, rad.BerTillTilKlokke1);
                            rad.BerTillFraKlokke1 = fromTime;
                            rad.BerTillTilKlokke1 = toTime;
                            break;
                        case 2:
                            if (rad.BerTillFraKlokke2 == rad.BerTillTilKlokke2)
                                continue;

                            (fromTime, toTime) = setDatesOnExtraRow(rad.BerTillDagnr2, rad.BerTillFraKlokke2, rad.BerTillTilKlokke2);
                            rad.BerTillFraKlokke2 = fromTime;
                            rad.BerTillTilKlokke2 = toTime;
                            break;
                        case 3:
                            if (rad.BerTillFraKlokke3 == rad.BerTillTilKlokke3)
                                continue;

                            (fromTime, toTime) = setDatesOnExtraRow(rad.BerTillDagnr3, rad.BerTillFraKlokke3, rad.BerTillTilKlokke3);
                            rad.BerTillFraKlokke3 = fromTime;
                            rad.BerTillTilKlokke3 = toTime;
                            break;
                        case 4:
                            if (rad.BerTillFraKlokke4 == rad.BerTillTilKlokke4)
                                continue;

                            (fromTime, toTime) = setDatesOnExtraRow(rad.BerTillDagnr4, rad.BerTillFraKlokke4, rad.BerTillTilKlokke4);
                            rad.BerTillFraKlokke4 = fromTime;
                            rad.BerTillTilKlokke4 = toTime;
                            break;
                        case 5:
                            if (rad.BerTillFraKlokke5 == rad.BerTillTilKlokke5)
                                continue;

                            (fromTime, toTime) = setDatesOnExtraRow(rad.BerTillDagnr5, rad.BerTillFraKlokke5, rad.BerTillTilKlokke5);
                            rad.BerTillFraKlokke5 = fromTime;
                            rad.BerTillTilKlokke5 = toTime;
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// For day 1, an end later than the start stays on BerDato. An end at or before the start
        /// moves to the next day, so 22:00 to 06:00 becomes BerDato 22:00 to BerDato + 1 06:00. For
        /// any other dayNr, both ends are placed on BerDato + 1.
        /// </summary>
        private (DateTime, DateTime) setDatesOnExtraRow(int dayNr, DateTime fromTime, DateTime toTime)
        {
            if (dayNr == 1)
            {
                if (toTime > fromTime)
                {
                    fromTime = BerDato.ReplaceTime(fromTime);
                    toTime = BerDato.ReplaceTime(toTime);
                }
                else
                {
                    fromTime = BerDato.ReplaceTime(fromTime);
                    toTime = BerDato.AddDays(1).ReplaceTime(toTime);
                }
            }
            else
            {
                fromTime = BerDato.AddDays(1).ReplaceTime(fromTime);
                toTime = BerDato.AddDays(1).ReplaceTime(toTime);
            }

            return (fromTime, toTime);
        }

        /// <summary>
        /// Byrger Dagnr i In mot reell dato.
        /// </summary>
        /// <param name="dayNr">Dagnr som skal sette</param>
        /// <param name="originalTime"></param>
        /// <returns>Ny dato time</returns>
        private DateTime SetDateAccordingToDayNumber(int dayNr, DateTime originalTime)
        {
            // If no update then original time.
            DateTime returnDate = originalTime;

            // Maps -1, 0, 1 and 2 to BerDato plus that many days, and 99 to BerDato plus three
            // days. This numbering differs from SetDatesOtRuleZones, where 1 is BerDato. Any other
            // dayNr returns originalTime unchanged.
            switch (dayNr)
            {
                case -1:
                    returnDate = BerDato.AddDays(-1).ReplaceTime(originalTime);
                    break;

                case 0:
                    returnDate = BerDato.ReplaceTime(originalTime);
                    break;

                case 1:
                    returnDate = BerDato.AddDays(1).ReplaceTime(originalTime);
                    break;

                case 2:
                    returnDate = BerDato.AddDays(2).ReplaceTime(originalTime);
                    break;

                case 99:
                    returnDate = BerDato.AddDays(3).ReplaceTime(originalTime);
                    break;
            }

            return returnDate;
        }

        /// <summary>
        /// Turns the manual extras registered for BerDato into results. Each extra whose DelNr
        /// matches a part produces up to two results: one for the part's assigned category and one
        /// for its update category.
        /// </summary>
        private void HandleManuallyRegisteredExtras()
        {
            if (_globalData.DelerListe.Count == 0)
                return;

            // TilleggListe is keyed by date. This check makes sure the indexer below only runs
            // when BerDato is present.
            bool hasManualExtrasRegistered = _positionData.TilleggListe.Where(x => x.Key == BerDato).Any();
            if (!hasManualExtrasRegistered)
                return;

            foreach (var manualExtra in _positionData.TilleggListe[BerDato])
            {
                // The first part with this DelNr is used. Extras without a matching part produce
                // no result.
                var part = _globalData.DelerListe.Values.FirstOrDefault(x => x.DelNr == manualExtra.DelNr);
                if (part != null)
                {
                    CreateManualExtraResult(manualExtra.Antall, part.DelTildeltKategori, manualExtra.JobbNr, manualExtra.FraDato, manualExtra.TilDato, part.TypeReisetid, false);
                    CreateManualExtraResult(manualExtra.Antall, part.OppdaterKategori, manualExtra.JobbNr, manualExtra.FraDato, manualExtra.TilDato, part.TypeReisetid, true);
                }
            }
        }

        /// <summary>
        /// Categories of 0 or below create nothing. For a travel-time extra, the passed amount is
        /// replaced by CalculateTravelTimeExtra's result. The amount is treated as hours, and its
        /// minutes are rounded away from zero, so 0.125 hours gives 7.5 and then 8 minutes.
        /// </summary>
        private void CreateManualExtraResult(double result, int category, long jobId, DateTime fromDate, DateTime toDate, bool isTraveltimeExtra, bool isTheCategoryToAlsoUpdate)
        {
            if (category <= 0)
                return;

            const int FEIRING_OR_SUPPORT_TIME = 2;
            const int OVERTIME_III = 4;
            // Only the update-category pass can match here, because isTheCategoryToAlsoUpdate is
            // false for the assigned-category call.
            bool isFeiringOrSupportTime = isTheCategoryToAlsoUpdate && (category == FEIRING_OR_SUPPORT_TIME || category == OVERTIME_III);
            bool isJobRegistration = jobId != 0;
            bool isFeiringOrSupportTimeJobRegistration = isFeiringOrSupportTime && isJobRegistration; // The "hourType3 is created twice in this case - so ignore the extra one.

            if (isFeiringOrSupportTimeJobRegistration)
                return;
            else
            {
                if (isTraveltimeExtra)
                {
                    result = CalculateTravelTimeExtra(fromDate, toDate, jobId, isTheCategoryToAlsoUpdate);
                }

                // Rounding uses MidpointRounding.AwayFromZero, so halves round up for positive
                // values and down for negative ones, for example 1.5 to 2 and -1.5 to -2.
                int calculatedMinutes = (int)(Math.Round(result * 60, 0, MidpointRounding.AwayFromZero));
                CreateExtraResult(result, category, jobId, calculatedMinutes);
            }
        }
    }
}
