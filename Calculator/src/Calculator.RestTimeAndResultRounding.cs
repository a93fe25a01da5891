/*
 * Checks the rest time of one position up to BerDato and rounds the day's result rows. The rest
 * check goes through the registrations of the seven days before BerDato and of BerDato itself. It
 * keeps a moving mark where the current gap began and the longest gap found so far, and it writes
 * a category 35 result for rest missing below 35 hours. The rounding pass reads the mustering and
 * production rounding rules and rounds each nonzero row of _results.DagligResultat in place by its
 * category and job. For rules with rest or with rounding before multiplication, a second pass then
 * works on summed overtime. Both parts share _results, _globalData and _positionData with the rest
 * of the partial class, and avrundRes is the rounding step they all use.
 */
namespace Calculator {
    using Calmeria.Cargo;
    using Calmeria.Cargo.Beregning;
    using Calmeria.Cargo.Grunndata;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    
    public partial class Calculator {
        
        /// <summary>
        /// Reports through two out flags whether _temporaryResultsList holds any entry for work
        /// before the zone or after it; both flags start false, so an empty list yields false and
        /// false.
        /// </summary>
        private void uof_arbeidetForEtter(out bool foran, out bool etter) {
            foran = false;
            etter = false;
            
            //Arbeidstid foran far man sone med FravSone = -1
            if(_temporaryResultsList.FirstOrDefault(x => x.FravSone == -1) != null)
                foran = true;
            
            //Arbeidstid etter far man sone med FravSone = 2
            if(_temporaryResultsList.FirstOrDefault(x => x.FravSone == 2) != null)
                etter = true;
        }
        
        /// <summary>
        /// Find out if overtime with overtime code and that the time 
        /// worked is after the absence zone end time.
        /// </summary>
        /// <param name="soneSlutt">Sone slutt</param>
        /// <returns>True, if some of the resulting overtime is after absence zone end time</returns>
        private bool uof_ErOvertidEtter(DateTime soneSlutt)
        {
            // res is never changed, so the method returns false unless the loop finds a match.
            bool res = false;
            // Only registrations at or after soneSlutt that carry overtime code info are checked;
            // the first one with TypeKode 0 ends the search with true, and TypeKode 1 rows are
            // passed over.
            foreach (BerStemplingerRad ber in _registrationsWithOvertimeAndAbsenceInfo.Where(x => x.StemplingsData.RegistrationDateAndTime >= soneSlutt && x.OtKodeInfo != null))
            {
                // type 0 = "overtid eller 30%", type 1 = "15%"
                if (ber.OtKodeInfo.TypeKode == 0)
                {
                    Log.Debug(String.Format("PositionId: {0} on date: {1}. Overtidme code used after normal workhours end: {2}", this.PositionId, this.BerDato, ber.OtKodeInfo.OvertidskodeNr));
                    return true;
                }
            }
            return res;
        }
        
        /// <summary>
        /// Går igjennom registreringene de siste sju dagene og finner lengste sammenhengende hviletid.
        /// Fravær som teller som hviletid regnes med i hvilen, ellers brukes fraværssonens start og slutt
        /// fra historisk skjema.
        /// Finnes ingen sammenhengende hviletid på minst 35 timer, lages et resultat i kategori 35
        /// for den manglende hviletiden.
        /// </summary>
        private void uof_sjekkHviletid() {
            // Start 7 days earlier
            DateTime currDate = (BerDato).AddDays(-7);
            // Hviletid regnes fra kl. 08:00 den første dagen
            DateTime todayPrev = currDate.AddHours(8);
            // biggestBreak holds the longest gap in seconds seen so far; it is only used when no
            // gap reaches requiredRestSeconds.
            int biggestBreak = 0;
            Boolean enoughRestFound = false;
            // vernepliktigFreeFound and vernepliktigFreeCode carry an absence from the last row of
            // one day to the following days without registrations. A code counted as rest, with
            // found true, lets those days pass as rest. A code not counted as rest, with found
            // false, makes each such day run from its absence zone start to its zone end.
            Boolean vernepliktigFreeFound = false;
            int vernepliktigFreeCode = 0;
            // Nødvendig sammenhengende hviletid i sekunder (35 timer)
            const int requiredRestSeconds = 126000;
            
            // i runs from -7 to 0, so eight dates are visited, oldest first, ending with BerDato
            // itself; todayPrev is carried from day to day, so a gap that spans several days is
            // measured whole.
            for(int i = -7; i < 1; i++) {
                DateTime iDateTime = BerDato.AddDays(i);
                // Set by a non-resting B4 row with Flagg above 4 and read by later B2 rows of the
                // same date; it starts false for each date.
                Boolean lbiZoneEndChanged = false;
                if(_positionData.Registreringer.ContainsKey(iDateTime)) {
                    List<RegistreringCargo> registreringListe = _positionData.Registreringer[iDateTime];
                    
                    // Rows are handled in list order; each row either measures the gap from
                    // todayPrev or moves todayPrev, so the order of the list decides which gaps
                    // are found.
                    for(int row = 0; row < registreringListe.Count; row++) {
                        switch(registreringListe[row].RegistrationType) {
                            case "B1":
                                // WORK registration
                                DateTime iDateTimeWork = registreringListe[row].RegistrationDateAndTime;
                                // The gap runs from the mark in todayPrev to this work
                                // registration; for example, todayPrev at Monday 16:00 and work at
                                // Wednesday 07:00 give 39 hours, 140400 seconds, which meets the
                                // 126000 limit.
                                TimeSpan work = iDateTimeWork - todayPrev;
                                int currWorkBreak = Convert.ToInt32(work.TotalSeconds);
                                // Lang nok hviletid er funnet
                                if(currWorkBreak >= requiredRestSeconds) {
                                    enoughRestFound = true;
                                    // This break leaves only the switch; the check after the
                                    // switch ends the row loop, and the check after that ends the
                                    // day loop.
                                    break;
                                }
                                
                                if(currWorkBreak > biggestBreak) {
                                    biggestBreak = currWorkBreak;
                                }
                                
                                break;
                                
                            case "B4":
                                // Only the first B4 row of a day is measured; later B4 rows go
                                // straight to the next row through continue.
                                if(row == 0) {
                                    int absencecode = registreringListe[row].RegistrationAbsenceCode;
                                   
                                    // An absence code that counts as rest ends the gap at the
                                    // registration time. Otherwise the gap ends at the absence
                                    // zone start of that day's historic schema, with the
                                    // registration time used when no schema or zone start is
                                    // found.
                                    if(_globalData.FravaerskodeListe[absencecode].RestingTime) {
                                        iDateTimeWork = registreringListe[row].RegistrationDateAndTime;
                                    }
                                    else {
                                        // If this code does not count for rest
                                        int schemaNr;	//skjemaNr for på aktuell dag
                                        if(uof_hentHistoriskSkjema(iDateTime, out schemaNr)) {
                                            // skjemaNr funnet, og kalkulerer fra dette data
                                            DateTime samletAbsenceZoneStart;
                                            if(GetAbsenceZoneStartForSchema(schemaNr, iDateTime, out samletAbsenceZoneStart)) {
                                                // Not an actual work start, yes it is abscence zone start
                                                iDateTimeWork = samletAbsenceZoneStart;
                                            }
                                            else {
                                                iDateTimeWork = registreringListe[row].RegistrationDateAndTime;
                                            }
                                        }
                                        else {
                                            iDateTimeWork = registreringListe[row].RegistrationDateAndTime;
                                        }
                                        
                                        // Flagg above 4 on this row lets later B2 rows of the same
                                        // day move todayPrev even when their own Flagg is above 4.
                                        if(registreringListe[row].Flagg > 4) {
                                            lbiZoneEndChanged = true;
                                        }
                                    }
                                }
                                else {
                                    // Bare første registrering på dagen tas med
                                    continue;
                                }
                                    
                                // Measured the same way as for B1, against the end point chosen
                                // above.
                                work = iDateTimeWork - todayPrev;
                                currWorkBreak = Convert.ToInt32(work.TotalSeconds);
                                
                                if(currWorkBreak >= requiredRestSeconds){
                                    enoughRestFound = true;
                                    break;
                                }
                                
                                if(currWorkBreak > biggestBreak) {
                                    biggestBreak = currWorkBreak;
                                }
                                break;
                                
                            case "B2":
                                // START work registration, reset values
                                if(registreringListe[row].Flagg <= 4 || lbiZoneEndChanged) {
                                    todayPrev = registreringListe[row].RegistrationDateAndTime;
                                    vernepliktigFreeCode = 0;
                                }
                                
                                break;
                                
                            case "B5":
                                // ABSENCE, save all information
                                int absenceCode = registreringListe[row].RegistrationAbsenceCode;
                                // For a B5 absence that counts as rest, Flagg 4 or lower restarts
                                // the gap from its time. A higher Flagg on the last row of the day
                                // carries the code on, so the following empty days count as rest.
                                if(_globalData.FravaerskodeListe[absenceCode].RestingTime) {
                                    if((registreringListe[row].Flagg <= 4)) {
                                        todayPrev = registreringListe[row].RegistrationDateAndTime;
                                    }
                                    else {
                                        if( row == registreringListe.Count - 1) {
                                            vernepliktigFreeFound = true;
                                            vernepliktigFreeCode = absenceCode;
                                        }
                                    }
                                    
                                    
                                }
                                else {
                                    // A non-resting B5 absence on the last row moves todayPrev to
                                    // the absence zone end of that day's historic schema, or to
                                    // the row time when the schema gives no zone end. With no
                                    // schema, todayPrev is left as it was, and the code is carried
                                    // on with found false.
                                    if( row == registreringListe.Count - 1) {
                                        // Get next zone endTime from this day, if we're able
                                        // If not, let 'todayPrev' equal to last row in this list
                                        int schemaNr;
                                        if(uof_hentHistoriskSkjema(iDateTime, out schemaNr)) {
                                            // This time is then counted to work end
                                            DateTime historiskZoneEnd;
                                            if(HentFravsoneSluttForSkjema(schemaNr, iDateTime, out historiskZoneEnd)) {
                                                todayPrev = historiskZoneEnd;
                                            }
                                            else {
                                                todayPrev = registreringListe[row].RegistrationDateAndTime;
                                            }
                                        }
                                        
                                        vernepliktigFreeCode = absenceCode;
                                        vernepliktigFreeFound = false;
                                    }
                                }
                                
                                break;
                        }
                        
                        if(enoughRestFound) {
                            break;
                        }
                    }
                    
                    if(enoughRestFound) {
                        break;
                    }
                }
                else {
                    // For BerDato with no registrations, the last gap runs to 08:00 on BerDato;
                    // for example, todayPrev at 20:00 the evening before gives 12 hours, 43200
                    // seconds. On earlier empty dates, a historic day off or a carried resting
                    // absence leaves todayPrev alone, so the gap grows across the day.
                    if(i == 0) {
                        // Ingen registreringer i dag
                        TimeSpan restLeft = (BerDato.AddHours(8)) - todayPrev;
                        int timeLeft = Convert.ToInt32(restLeft.TotalSeconds);
                        
                        if(timeLeft >= requiredRestSeconds)
                            enoughRestFound = true;
                        else if(timeLeft > biggestBreak)
                            biggestBreak = timeLeft;
                    }
                    else if(!uof_erFridagHistorisk(iDateTime) && !(vernepliktigFreeCode > 0 && vernepliktigFreeFound)) {
                        // Not empty day, but no changes that day = whole day
                        
                        if(vernepliktigFreeCode > 0) {
                            // A non-resting absence carried from an earlier day: the gap ends at
                            // this day's absence zone start and the next gap starts at its zone
                            // end; with no historic schema nothing changes.
                            int schemaNr;
                            if(uof_hentHistoriskSkjema(iDateTime, out schemaNr)) {
                                // This time is then counted to work start
                                DateTime historiskZoneStart;
                                if(GetAbsenceZoneStartForSchema(schemaNr, iDateTime, out historiskZoneStart)) {
                                    // Not an actual work start, yes it is abscence zone start
                                    currDate = historiskZoneStart;
                                    // currDate only holds the zone start here; its first value is
                                    // not read again after todayPrev is set from it.
                                    TimeSpan timeBeforeToday = currDate - todayPrev;
                                    int currBeforeTodayBreak = Convert.ToInt32(timeBeforeToday.TotalSeconds);
                                    if(currBeforeTodayBreak >= requiredRestSeconds) {
                                        enoughRestFound = true;
                                        // This break is outside the switch and leaves the day loop
                                        // directly.
                                        break;
                                    }
                                    if(currBeforeTodayBreak > biggestBreak) {
                                        biggestBreak = currBeforeTodayBreak;
                                    }
                                }
                                
                                DateTime nextDayZoneEnd;
                                if(HentFravsoneSluttForSkjema(schemaNr, iDateTime, out nextDayZoneEnd)) {
                                    // This time is then counted to work end
                                    todayPrev = nextDayZoneEnd;
                                }
                            }
                        }
                        else {
                            // no changes and not holiday
                            PlannedAbsenceEntryInfo sickOrVacationInfo = GetPlannedAbsenceDetailsOnDate(iDateTime);
                            FravaerskodeCargo lastDateDeviationCode;
                            // A PlannedAbsenceStatus other than -1 means a planned absence exists
                            // on the date. A resting code makes this day and following empty days
                            // count as rest; otherwise the day is handled like the carried
                            // non-resting absence above.
                            if(sickOrVacationInfo.PlannedAbsenceStatus != -1) {
                                if(_globalData.FravaerskodeListe[sickOrVacationInfo.PlannedAbsenceCodeId].RestingTime) {
                                    vernepliktigFreeFound = true;
                                    vernepliktigFreeCode = sickOrVacationInfo.PlannedAbsenceCodeId;
                                }
                                else {
                                    int schemaNr;
                                    if(uof_hentHistoriskSkjema(iDateTime, out schemaNr)) {
                                        // This time is then counted to work start
                                        DateTime historiskZoneStart;
                                        if(GetAbsenceZoneStartForSchema(schemaNr, iDateTime, out historiskZoneStart)) {
                                            // Not an actual work start, yes it is abscence zone start
                                            currDate = historiskZoneStart;
                                            TimeSpan timeBeforeToday = currDate - todayPrev;
                                            int currBeforeTodayBreak = Convert.ToInt32(timeBeforeToday.TotalSeconds);
                                            if(currBeforeTodayBreak >= requiredRestSeconds) {
                                                enoughRestFound = true;
                                                break;
                                            }
                                            if(currBeforeTodayBreak > biggestBreak) {
                                                biggestBreak = currBeforeTodayBreak;
                                            }
                                        }
                                        
                                        DateTime nextDayZoneEnd;
                                        if(HentFravsoneSluttForSkjema(schemaNr, iDateTime, out nextDayZoneEnd)) {
                                            // This time is then counted to work end
                                            todayPrev = nextDayZoneEnd;
                                        }
                                        
                                        // The carried flags are set only when a historic schema
                                        // was found for the date.
                                        vernepliktigFreeFound = false;
                                        vernepliktigFreeCode = sickOrVacationInfo.PlannedAbsenceCodeId;
                                    }
                                }
                            }
                            else {
                                // With no planned absence, an employee deviation covering the date
                                // is used the same way. uof_ErAnsattAvvik can return true with a
                                // null code, which the second condition guards, and with neither,
                                // the day changes nothing.
                                lastDateDeviationCode = null;
                                if(uof_ErAnsattAvvik(iDateTime, ref lastDateDeviationCode) && lastDateDeviationCode != null) {
                                    if((lastDateDeviationCode).RestingTime) {
                                        vernepliktigFreeFound = true;
                                        vernepliktigFreeCode = lastDateDeviationCode.FravaerskodeNr;
                                    }
                                    else {
                                        int schemaNr;
                                        if(uof_hentHistoriskSkjema(iDateTime, out schemaNr)) {
                                            // This time is then counted to work start
                                            DateTime historiskZoneStart;
                                            if(GetAbsenceZoneStartForSchema(schemaNr, iDateTime, out historiskZoneStart)) {
                                                // Not an actual work start, yes it is abscence zone start
                                                currDate = historiskZoneStart;
                                                TimeSpan timeBeforeToday = currDate - todayPrev;
                                                int currBeforeTodayBreak = Convert.ToInt32(timeBeforeToday.TotalSeconds);
                                                if(currBeforeTodayBreak >= requiredRestSeconds) {
                                                    enoughRestFound = true;
                                                    break;
                                                }
                                                if(currBeforeTodayBreak > biggestBreak) {
                                                    biggestBreak = currBeforeTodayBreak;
                                                }
                                            }
                                            
                                            DateTime nextDayZoneEnd;
                                            if(HentFravsoneSluttForSkjema(schemaNr, iDateTime, out nextDayZoneEnd)) {
                                                // This time is then counted to work end
                                                todayPrev = nextDayZoneEnd;
                                            }
                                            
                                            vernepliktigFreeFound = false;
                                            vernepliktigFreeCode = sickOrVacationInfo.PlannedAbsenceCodeId;
                                        }
                                    }
                                }
                            }
                        
                        }
                    }
                }
            }
            
            // The missing rest in seconds becomes minutes through integer division and is rounded
            // with the overtime settings of the mustering scheme's rule. For example, a longest
            // gap of 30 hours leaves 18000 seconds, which is 300 minutes, and a period of 30 with
            // a limit of 15 keeps it at 300.
            if(!enoughRestFound) {
                // Manglende hviletid i sekunder
                int timeLeft = requiredRestSeconds - biggestBreak;
                int roundingRuleNr = this._calculationSchemeContentMusteringScheme.RoundingRule;
                RoundingOffCargo roundingOffCargo = this._globalData.BerAvrundingListe[roundingRuleNr];
                // Periods and limits are stored as times of day and read as minutes, so 00:15
                // gives 15.
                int roundingPeriodOvertime = (int)roundingOffCargo.BerAvrOvertid.TimeOfDay.TotalMinutes;
                int roundingLimitOvertime = (int)roundingOffCargo.BerAvrOvertidGrense.TimeOfDay.TotalMinutes;
                int result;
                result = avrundRes(timeLeft / 60, roundingPeriodOvertime, roundingLimitOvertime);
                
                // A category 35 result is written only for a positive rounded amount, in hours and
                // in minutes: 300 minutes becomes 5.0 hours.
                if(result > 0) {
                    CreateDailyResultEntry(0, 35, result / 60.0, result, false, 0, 0, false, false, int.MinValue, this._results);
                }
            }
        }
        
        /// <summary>
        /// Henter aktuelt historisk skjema, på angitt dato
        /// </summary>
        /// <param name="dato">Dato for skjema</param>
        /// <param name="skjemaNr">Henter skjemanr og returnerer dette</param>
        /// <returns>True, dersom skjemaNr ble funnet</returns>
        private bool uof_hentHistoriskSkjema(DateTime dato, out int skjemaNr) {
            //gjøres her for å unngå compilerfeil
            skjemaNr = Int32.MinValue;
            
            // The date key must match exactly. skjemaNr stays Int32.MinValue when the date is
            // missing, and callers use it only when true is returned.
            if(_positionData.AnsattDatoListe.ContainsKey(dato)) {
                skjemaNr = _positionData.AnsattDatoListe[dato].MSkjema;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Denne uof skal ta seg av å returnere en boolean for funnet
        /// AnsattAvvik, og en referanse til denne (dersom true)
        /// </summary>
        /// <param name="dato">Aktuell dato</param>
        /// <param name="fravkode">Fylles med fraværskoden for AnsattAvvik dersom det finnes</param>
        /// <returns>True, ansatt har AnsattAvvik</returns>
        private bool uof_ErAnsattAvvik(DateTime dato, ref FravaerskodeCargo fravkode) {
            bool result = false;
            // Takes the first deviation whose range covers the date, where a TilDato of
            // DateTime.MinValue means no end; list order decides which one wins when ranges
            // overlap.
            AnsattAvvikCargo aa = this._positionData.AnsattAvvikListe.FirstOrDefault(x => x.FraDato <= dato && (x.TilDato >= dato || x.TilDato == DateTime.MinValue));
            if(aa != null) {
                int fravkodeNr = aa.AvvikNr;
                // fravkode becomes null when no absence code has the deviation number, yet true is
                // still returned.
                fravkode = (this._globalData.FravaerskodeListe.Values).FirstOrDefault(x => x.FravaerskodeNr == fravkodeNr);
                result = true;
            }
            return result;
        }
        
        /// <summary>
        /// Avrund resultat. (Vanligst for mustering).
        /// </summary>
        private void ue_avrund_res() {
            int roundingPeriodGeneral;	//Avrundingsperiode for generell tid
            int roundingPeriodOvertime;	//Avrundingsperiode for overtid
            int roundingPeriodExtras;	//Avrundingsperiode for tillegg
            int roundingLimitGeneral;	//Avrundingsgrense for generell tid
            int roundingLimitOvertime;	//Avrundingsgrense for overtid
            int roundingLimitExtras;    //Avrundingsgrense for tillegg
            bool rest;			//True, med rest
            bool avrIkkeMult;	//True, avrunding utføres før multiplikasjon
            bool restProd;		//True, med rest for prod.
            bool avrIkkeMultProd; //True, avrunding utføres før multiplikasjon for prod.
            
            // The mustering scheme's rounding rule number indexes BerAvrundingListe.
            int roundingOffCargoNr = this._calculationSchemeContentMusteringScheme.RoundingRule;	//avrundingsregel

            //Henter avrundingsregel for aktuell mustering
            RoundingOffCargo berAvrCargoMust = this._globalData.BerAvrundingListe[roundingOffCargoNr];

            //Henter avrundingsdata
            roundingPeriodGeneral = (int)berAvrCargoMust.BerAvrGenerell.TimeOfDay.TotalMinutes;
            // Each period and limit pair feeds avrundRes: the period is the step, and the limit is
            // the remainder needed to round up.
            roundingLimitGeneral = (int)berAvrCargoMust.BerAvrGenerellGrense.TimeOfDay.TotalMinutes;
            roundingPeriodOvertime = (int)berAvrCargoMust.BerAvrOvertid.TimeOfDay.TotalMinutes;
            roundingLimitOvertime = (int)berAvrCargoMust.BerAvrOvertidGrense.TimeOfDay.TotalMinutes;
            roundingPeriodExtras = (int)berAvrCargoMust.BerAvrTillegg.TimeOfDay.TotalMinutes;
            roundingLimitExtras = (int)berAvrCargoMust.BerAvrTilleggGrense.TimeOfDay.TotalMinutes;
            // rest and avrIkkeMult exclude each other, since rounding before multiplication
            // applies only when the rule does not use rest.
            rest = (berAvrCargoMust.MedRest == 1);
            avrIkkeMult = !rest && (berAvrCargoMust.AvrundingMetode == 1);
            
            // The production rule is the mustering rule unless the two schemes differ.
            int scema = roundingOffCargoNr;
            if(_differentMusteringAndProductionSchemes) {
                scema = this._calculationSchemeContentProductionScheme.RoundingRule;
            }

            RoundingOffCargo berAvrCargoProd = this._globalData.BerAvrundingListe[scema];
            restProd = (berAvrCargoProd.MedRest == 1);
            avrIkkeMultProd = !restProd && (berAvrCargoProd.AvrundingMetode == 1);
            
            int dailyResKat;

            // -1 marks an unused correction category; otherwise these hold extra categories whose
            // rows are rounded as overtime below.
            int categoryNrOfCorrectionCodeUsedBeforeWorkingHours = -1;
            int categoryNrOfCorrectionCodeUsedAfterWorkingHours = -1;
            int categoryNrOfCorrectionCode = -1;
            int resultInMinutesForNoRoundingOvertime = 0;
            int totalResultInMinutes = 0;
            
            // In _adskilt mode the categories come from the before and after transfer fields,
            // otherwise from the last used overtime code; a transfer category of 3, or one below
            // 1, is not used.
            if(_adskilt) {
                if(_transferToCategoryForOvertimeBeforeWorkingHours > 0 && _transferToCategoryForOvertimeBeforeWorkingHours != 3){
                    categoryNrOfCorrectionCodeUsedBeforeWorkingHours = _transferToCategoryForOvertimeBeforeWorkingHours;
                }

                if(_transferToCategroryForOvertimeAfterWorkingHours > 0 && _transferToCategroryForOvertimeAfterWorkingHours != 3){
                    categoryNrOfCorrectionCodeUsedAfterWorkingHours = _transferToCategroryForOvertimeAfterWorkingHours;
                }

            }
            else {
                if(this._lastUsedOvertimeCode.OtOverTilKat > 0  && this._lastUsedOvertimeCode.OtOverTilKat != 3){
                    categoryNrOfCorrectionCodeUsedBeforeWorkingHours = this._lastUsedOvertimeCode.OtOverTilKat;
                }

                if(this._lastUsedOvertimeCode.OtDeltid > 0){
                    categoryNrOfCorrectionCode = this._lastUsedOvertimeCode.OtDeltid;
                }
            }

            // Each nonzero row is rounded once, and its minutes, hours, corrected values and
            // AvrundIkkeMultiplisert are written back in place.
            for (int dailyResTab = 0; dailyResTab < this._results.DagligResultat.Count; dailyResTab ++) {
                int resMinutterReell = this._results.DagligResultat[dailyResTab].DagligResultatResultatMin;
                //Resultater som er 0 hoppes over
                if(resMinutterReell != 0) {
                    // Starting from the raw minutes means rows whose category matches no branch
                    // below are written back unchanged.
                    totalResultInMinutes = resMinutterReell;
                    long testJobbNr = this._results.DagligResultat[dailyResTab].JobbNr;
                    double testFaktor = this._results.DagligResultat[dailyResTab].Faktor;
                    dailyResKat = this._results.DagligResultat[dailyResTab].KategoriNr;
                    
                    // With _noRoundingOffCategory4 set, category 4 rows are left untouched,
                    // ReellTid included.
                    if (dailyResKat == 4 && this._noRoundingOffCategory4) {
                        continue;
                    }

                    // Arbeidstid
                    if (dailyResKat == 1 || dailyResKat == 98) {
                        // Clears any amount left over from an earlier overtime row, so
                        // AvrundIkkeMultiplisert below takes this row's own rounded value.
                        resultInMinutesForNoRoundingOvertime = 0;
                        if (testJobbNr > 0 && dailyResKat == 98) {
                            // Kategori 98 gjelder generell tid. Skal ikke være gyldig hvis den er for prosjekt
                            continue;
                        }
                        totalResultInMinutes = avrundRes(resMinutterReell, roundingPeriodGeneral, roundingLimitGeneral);
                    }
                    // Overtid 
                    else if ((dailyResKat >= 4 && dailyResKat <= 26) || 
                             dailyResKat == categoryNrOfCorrectionCodeUsedBeforeWorkingHours || 
                             dailyResKat == categoryNrOfCorrectionCode || 
                             dailyResKat == categoryNrOfCorrectionCodeUsedAfterWorkingHours
                    ) {
                        // Rows without a job are mustering or cost center rows; rows with a job
                        // use the production rule.
                        if (testJobbNr <= 0) {
                            //Mustering eller kostsenter

                            //Skal ikke lagre avrunding av ikke-mult hvis rest
                            if(rest || avrIkkeMult) {
                                // With rest or rounding before multiplication, the row is left as
                                // it is here and handled by the totals passes at the end.
                                continue;
                            }

                            // With no overtime period the row keeps its raw minutes; negative
                            // category 4 rows are never rounded.
                            if(roundingPeriodOvertime > 0) {
                                if(dailyResKat == 4 && resMinutterReell < 0) {
                                    continue;
                                }

                                // Writes the rounded value into totalResultInMinutes. For category
                                // 4 with rounding before multiplying, it also writes the summed
                                // unmultiplied minutes into resultInMinutesForNoRoundingOvertime.
                                DoRoundingOffOvertimeForMusteringAndCostCenter(dailyResKat, roundingPeriodOvertime, resMinutterReell, testFaktor, ref resultInMinutesForNoRoundingOvertime, testJobbNr, ref totalResultInMinutes, roundingLimitOvertime, dailyResTab);
                            }
                        }
                        else {
                            //Produksjon
                            if(restProd || avrIkkeMultProd || (this._results.DagligResultat[dailyResTab].KategoriNr == 4 && resMinutterReell < 0)) {
                                continue;
                            }

                            totalResultInMinutes = DoRoundingOffOvertimeForProduction(resMinutterReell, dailyResTab, testFaktor, dailyResKat, berAvrCargoProd);
                        }
                    }
                    //Tillegg, skema
                    else if (dailyResKat >= 100 && dailyResKat <= 199)
                    {
                        totalResultInMinutes = DoRoundingOffForSchemeExtras(roundingPeriodExtras, roundingLimitExtras, 
                            resMinutterReell, testJobbNr, berAvrCargoProd);
                    }
                    //Selvdefinert
                    else if (dailyResKat > 1999) {
                        totalResultInMinutes = DoRoundingOffForSelvDefinedExtras(roundingPeriodExtras, roundingLimitExtras,
                            totalResultInMinutes, resMinutterReell, testJobbNr, dailyResKat, berAvrCargoProd);
                    }

                    // ReellTid keeps the first unrounded value; a row that already has a ReellTid
                    // keeps it, so a later run does not replace it with a rounded value.
                    if(this._results.DagligResultat[dailyResTab].ReellTid == 0) {
                        this._results.DagligResultat[dailyResTab].ReellTid = this._results.DagligResultat[dailyResTab].DagligResultatResultatMin;
                    }

                    this._results.DagligResultat[dailyResTab].DagligResultatResultatMin = totalResultInMinutes;
                    // Hours are minutes divided by 60.0, so 45 minutes becomes 0.75.
                    this._results.DagligResultat[dailyResTab].DagligResultatResultat = totalResultInMinutes / 60.0;
                    this._results.DagligResultat[dailyResTab].KorrigertResultatMin = totalResultInMinutes;
                    this._results.DagligResultat[dailyResTab].KorrigertResultat = totalResultInMinutes / 60.0;
					
                    // AvrundIkkeMultiplisert gets the rounded sum of unmultiplied minutes when one
                    // was built, otherwise the row's final value.
                    if(resultInMinutesForNoRoundingOvertime > 0) {
                        totalResultInMinutes = avrundRes(resultInMinutesForNoRoundingOvertime, roundingPeriodOvertime, roundingLimitOvertime);
                        this._results.DagligResultat[dailyResTab].AvrundIkkeMultiplisert = totalResultInMinutes;
                        resultInMinutesForNoRoundingOvertime = 0;
                    }
                    else {
                        this._results.DagligResultat[dailyResTab].AvrundIkkeMultiplisert = totalResultInMinutes;
                    }
                }
            }

            //Begge mustering og produksjon med rest, eller bare mustering med rest f.eks!
            if((rest | restProd)) {
                // Runs after every row is processed, since it works on sums across rows rather
                // than on one row at a time.
                RoundingOffWithRestHandling(rest, berAvrCargoMust, restProd, berAvrCargoProd);
            }

            //Avrunding av total overtid før multiplikasjon
            if((avrIkkeMult | avrIkkeMultProd)) {
                // Each rule has either rest or rounding before multiplication, never both, but the
                // mustering and production rules can choose differently, so both passes may run in
                // one call.
                ue_avrund_res_totalot(avrIkkeMult, berAvrCargoMust, avrIkkeMultProd, berAvrCargoProd);
            }
        }

        /// <summary>
        /// Rounds one production overtime row with the production rule's overtime period and limit,
        /// returning the input when the period is zero or the row is zero. With rounding before
        /// multiplying and a positive factor, the unmultiplied ReellTid is rounded first and then
        /// multiplied, with midpoints away from zero. For example, ReellTid 50 with period 15 and
        /// limit 8 gives 45, and a factor of 1.5 gives 67.5, stored as 68. In Sweden, categories 5
        /// to 9 are rounded directly from the row's minutes instead.
        /// </summary>
        private int DoRoundingOffOvertimeForProduction(int resultInMinutes, int rad, double faktor, int category,
            RoundingOffCargo berAvrCargoProd) {
            int ovminAvrProd;
            int ovminAvrgrenseProd;
            int avrundetOtProd = resultInMinutes;
            ovminAvrProd = (int)berAvrCargoProd.BerAvrOvertid.TimeOfDay.TotalMinutes;

            //Hopper over hvis null
            if (ovminAvrProd > 0 && resultInMinutes != 0) {
                ovminAvrgrenseProd = (int)berAvrCargoProd.BerAvrOvertidGrense.TimeOfDay.TotalMinutes;

                if (_doRoundingOffBeforeMultiplying && faktor > 0) {
                    if (_country == "sverige" &&
                        (category == 5 || category == 6 || category == 7 || category == 8 || category == 9)
                       ) {
                        avrundetOtProd = avrundRes(resultInMinutes, ovminAvrProd, ovminAvrgrenseProd);
                    }
                    else {
                        resultInMinutes = this._results.DagligResultat[rad].ReellTid;
                        avrundetOtProd = avrundRes(resultInMinutes, ovminAvrProd, ovminAvrgrenseProd);
                        avrundetOtProd = (int)Math.Round(avrundetOtProd * faktor, 0, MidpointRounding.AwayFromZero);
                    }
                }
                else {
                    avrundetOtProd = avrundRes(resultInMinutes, ovminAvrProd, ovminAvrgrenseProd);
                }
            }

            return avrundetOtProd;
        }

        /// <summary>
        /// Rounds a self-defined extra only when its category is listed in the matching extras
        /// list. That list is _calculationExtraList for rows without a job, and
        /// _calculationExtraListProd with the production rule's extras settings for job rows.
        /// Otherwise avrundetResultat is returned as passed in, which the caller sets to the raw
        /// minutes.
        /// </summary>
        private int DoRoundingOffForSelvDefinedExtras(int avrPeriodeTill, int avrGrenseTill,
            int avrundetResultat, int resMinutter, long jobbNr, int kategoriNr, RoundingOffCargo berAvrCargoProd) {
            int avrPeriodeTillProd;	//Avrundingsperiode for tillegg for prod.
            int avrGrenseTillProd;	//Avrundingsgrense for tillegg for prod.

            if (jobbNr <= 0) {
                if (_calculationExtraList.Count > 0 &&
                    _calculationExtraList.FirstOrDefault(x => x.KategoriNr == kategoriNr) != null) {
                    avrundetResultat = avrundRes(resMinutter, avrPeriodeTill, avrGrenseTill);
                }
            }
            else if (_calculationExtraListProd.Count > 0) {
                avrPeriodeTillProd = (int)berAvrCargoProd.BerAvrTillegg.TimeOfDay.TotalMinutes;
                avrGrenseTillProd = (int)berAvrCargoProd.BerAvrTilleggGrense.TimeOfDay.TotalMinutes;

                if (_calculationExtraListProd.FirstOrDefault(x => x.KategoriNr == kategoriNr) != null) {
                    avrundetResultat = avrundRes(resMinutter, avrPeriodeTillProd, avrGrenseTillProd);
                }
            }

            return avrundetResultat;
        }

        /// <summary>
        /// Rounds a scheme extra row with the mustering extras period and limit when it has no job,
        /// and with the production rule's extras settings when it has one; unlike self-defined
        /// extras, every such row is rounded.
        /// </summary>
        private int DoRoundingOffForSchemeExtras(int avrPeriodeTill, int avrGrenseTill, int resMinutter, long jobbNr, RoundingOffCargo berAvrCargoProd) {
            int totalResultInMinutes;

            if (jobbNr <= 0) {
                totalResultInMinutes = avrundRes(resMinutter, avrPeriodeTill, avrGrenseTill);
            }
            else {
                int avrPeriodeTillProd = (int)berAvrCargoProd.BerAvrTillegg.TimeOfDay.TotalMinutes;
                int avrGrenseTillProd = (int)berAvrCargoProd.BerAvrTilleggGrense.TimeOfDay.TotalMinutes;
                totalResultInMinutes = avrundRes(resMinutter, avrPeriodeTillProd, avrGrenseTillProd);
            }

            return totalResultInMinutes;
        }

        /// <summary>
        /// Puts the rounded value of a mustering or cost center overtime row into avrundetResultat,
        /// where resMinutter is the row's current minutes and faktor its factor. Without rounding
        /// before multiplying, it is a plain avrundRes call. With it and a positive factor,
        /// category 4 is rebuilt from all category 4 rows of the same job, and resMinutterReell
        /// receives the sum of their ReellTid. Other categories round ReellTid and then multiply,
        /// except Swedish categories 5 to 9, which are rounded as they stand.
        /// </summary>
        private void DoRoundingOffOvertimeForMusteringAndCostCenter(int kategoriNr, int avrPeriodeOt, int resMinutter, double faktor, ref int resMinutterReell, long jobbNr, ref int avrundetResultat, int avrGrenseOt, int rad) {
            int ovrest;

            // Avrundingsperiode overtid
            if(avrPeriodeOt > 0) {
                if(_doRoundingOffBeforeMultiplying && faktor > 0) {
                    if(kategoriNr == 4) {
                        // Hvis vi bruker avrunding ikke multiplisert, summer tiden som er registrert
                        // Og avrund denne tiden.
                        resMinutter = 0;
                        resMinutterReell = 0;

                        List<DagligResultatTabellCargo> tempResults =
                            this._results.DagligResultat.FindAll(delegate (DagligResultatTabellCargo res) {
                                return res.KategoriNr == 4 && res.JobbNr == jobbNr;
                            });

                        // Each row is rounded and multiplied by its own factor before summing.
                        // With ReellTid 20 and 40, factors 1.5 and 2, period 15 and limit 8: 20
                        // rounds to 15, times 1.5 is 22.5, kept as 23; 40 rounds to 45, times 2 is
                        // 90. resMinutter ends at 113 and resMinutterReell at 60.
                        foreach (DagligResultatTabellCargo res  in tempResults) {
                            int currentResult = 0;
                            resMinutterReell = resMinutterReell + res.ReellTid;
                            double faktorCode = res.Faktor;
                            int originalResMinuternReell = res.ReellTid;
                            
                            // In Sweden the row's current minutes, not ReellTid, are rounded
                            // before its factor is applied.
                            if(this._country == "sverige") {
                                currentResult = res.DagligResultatResultatMin;
                                avrundetResultat = avrundRes(currentResult, avrPeriodeOt, avrGrenseOt);
                                currentResult = (int)Math.Round(avrundetResultat * faktorCode, 0, MidpointRounding.AwayFromZero);
                                resMinutter += currentResult;
                            }
                            else {
                                currentResult = originalResMinuternReell;
                                avrundetResultat = avrundRes(currentResult, avrPeriodeOt, avrGrenseOt);
                                resMinutter += (int)Math.Round(avrundetResultat * faktorCode, 0, MidpointRounding.AwayFromZero);
                            }
                        }

                        // If the sum is not positive, the current row is rounded and multiplied on
                        // its own, and its ReellTid becomes the unmultiplied amount.
                        if(resMinutter <= 0) {
                            resMinutter = this._results.DagligResultat[rad].ReellTid;
                            avrundetResultat = avrundRes(resMinutter, avrPeriodeOt, avrGrenseOt);
                            avrundetResultat = (int)Math.Round(avrundetResultat * faktor, 0, MidpointRounding.AwayFromZero);
                            resMinutterReell = this._results.DagligResultat[rad].ReellTid;
                        }
                        else {
                            // Otherwise the amount carried over from period rounding is added. The
                            // sum is built from rounded parts, so it is rounded again only after
                            // Avspas is subtracted.
                            ovrest = this._results.DagligResultat[rad].OverfortFraPeriodeavrunding;

                            avrundetResultat = resMinutter + ovrest;

                            // Avspasering trekkes fra på ny her.
                            int avspas = this._results.DagligResultat[rad].Avspas;
                            if(avspas > 0) {
                                avrundetResultat = avrundetResultat - avspas;
                                avrundetResultat = avrundRes(avrundetResultat, avrPeriodeOt, avrGrenseOt);
                            }
                        }
                    }
                    else {
                        if(this._country == "sverige" &&
                           (kategoriNr == 5 || kategoriNr == 6 || kategoriNr == 7 || kategoriNr == 8 || kategoriNr == 9)) {
                               avrundetResultat = avrundRes(resMinutter, avrPeriodeOt, avrGrenseOt);
                        }
                        else {
                            resMinutter = this._results.DagligResultat[rad].ReellTid;
                            avrundetResultat = avrundRes(resMinutter, avrPeriodeOt, avrGrenseOt);
                            avrundetResultat = (int)Math.Round(avrundetResultat * faktor, 0, MidpointRounding.AwayFromZero);
                        }
                    }
                }
                else
                    avrundetResultat = avrundRes(resMinutter, avrPeriodeOt, avrGrenseOt);
            }
        }

        /// <summary>
        /// Rounds minutes to a multiple of avrPeriode, up when the remainder reaches avrGrense and
        /// down otherwise. For example, 37 with period 15 and limit 8 leaves remainder 7 and gives
        /// 30, while 38 leaves 8 and gives 45. A zero or negative input, period or limit returns
        /// the input unchanged, so negative results are never rounded.
        /// </summary>
        private int avrundRes(int innRes, int avrPeriode, int avrGrense) {
            int AfterRounding = innRes;

            if(avrPeriode > 0 && avrGrense > 0 && innRes > 0) {
                int answer = Convert.ToInt32(innRes / avrPeriode);	//antall ganger (int dele)
                int rest = innRes - avrPeriode*answer;				//rest

                if(rest >= avrGrense) {
                    answer = answer + 1;
                }

                AfterRounding = answer * avrPeriode;
            }
            return AfterRounding;
        }

        /// <summary>
        /// Runs the rest pass for the mustering rule, and for production when the position uses
        /// production. extraHoursCategory is the last used overtime code's OtDeltid, or
        /// int.MinValue when there is no such code. Whether extra hours are rounded apart from
        /// overtime is read from the mustering rule only and applies to both sides. totalOvertime
        /// and extraHoursResult are shared by ref, so production works on the sums already built
        /// unless the schemes differ.
        /// </summary>
        private void RoundingOffWithRestHandling(bool musteringSchemeUsesRestHandling, RoundingOffCargo roundingOffCargoMustering, bool productionSchemeUsesRestHandling, RoundingOffCargo roundingOffCargoProduction) {
           
           int extraHoursCategory = this._lastUsedOvertimeCode?.OtDeltid ?? int.MinValue;

            int totalOvertime = 0;
            int extraHoursResult = 0;
            bool extraHoursTreatedSeparatly = roundingOffCargoMustering.MertidSeparat == 1;
            
            if(musteringSchemeUsesRestHandling){
                HandleRoundingOffWithRestHandlingForMusteringAndCostCenter(roundingOffCargoMustering, extraHoursCategory, ref totalOvertime,ref extraHoursResult, extraHoursTreatedSeparatly);
            }

            if(this._usesProduction & productionSchemeUsesRestHandling){
                HandleRoundingOffWithRestHandlingForProduction(roundingOffCargoProduction, extraHoursCategory, ref totalOvertime, ref extraHoursResult, extraHoursTreatedSeparatly);
            }
        }

        /// <summary>
        /// Handles production with the number 1. When the schemes differ, the sums are rebuilt from
        /// rows with a job. Extra hours are then either rounded on their own before overtime or
        /// added into the overtime total.
        /// </summary>
        private void HandleRoundingOffWithRestHandlingForProduction(RoundingOffCargo roundingOffCargoProduction, int extraHoursCategory, ref int totalOvertime, ref int extraHoursResult, bool extraHoursTreatedSeparatly)
        {
            if(this._differentMusteringAndProductionSchemes){
                totalOvertime = 0;
                extraHoursResult = 0;
                FindTotalForResultsThatWillBeRoundedOff(extraHoursCategory, ref totalOvertime, ref extraHoursResult,false);
            }
            
            if(extraHoursTreatedSeparatly){
                DoSeparateRoundingOffForExtraHours(extraHoursResult,roundingOffCargoProduction, 1, extraHoursCategory);
                DoRoundingOffForOvertimeCategories(totalOvertime, roundingOffCargoProduction, 1, extraHoursTreatedSeparatly, extraHoursCategory);
            }
            else{
                DoRoundingOffForOvertimeCategories((totalOvertime + extraHoursResult), roundingOffCargoProduction, 1, extraHoursTreatedSeparatly, extraHoursCategory);
            }
        }

        /// <summary>
        /// Builds the sums from rows without a job and applies the rest pass with the number 0 for
        /// mustering. When cost centers are used, it applies the pass again with 2, reusing the
        /// same sums.
        /// </summary>
        private void HandleRoundingOffWithRestHandlingForMusteringAndCostCenter(RoundingOffCargo roundingOffCargoMustering, int extraHoursCategory, ref int totalOvertime, ref int extraHoursResult, bool extraHoursTreatedSeparatly)
        {
            FindTotalForResultsThatWillBeRoundedOff(extraHoursCategory,ref totalOvertime, ref extraHoursResult, true);
            if(extraHoursTreatedSeparatly){
                DoSeparateRoundingOffForExtraHours(extraHoursResult, roundingOffCargoMustering, 0, extraHoursCategory);
                DoRoundingOffForOvertimeCategories(totalOvertime, roundingOffCargoMustering, 0, extraHoursTreatedSeparatly, extraHoursCategory);
            }else{
                DoRoundingOffForOvertimeCategories((totalOvertime + extraHoursResult), roundingOffCargoMustering, 0, extraHoursTreatedSeparatly, extraHoursCategory);
            }

            if(this._usesCostCenter){
                if(extraHoursTreatedSeparatly){
                    DoSeparateRoundingOffForExtraHours(extraHoursResult, roundingOffCargoMustering, 2, extraHoursCategory);
                    DoRoundingOffForOvertimeCategories(totalOvertime, roundingOffCargoMustering, 2, extraHoursTreatedSeparatly, extraHoursCategory);
                }else{
                    DoRoundingOffForOvertimeCategories((totalOvertime + extraHoursResult), roundingOffCargoMustering, 2, extraHoursTreatedSeparatly, extraHoursCategory);
                }
            }
        }

        /// <summary>
        /// Adds up overtime from categories 4 and 11 to 14 into totalOvertime, and extra-hours
        /// categories into extraHoursResult; mustering and cost center take rows without a job,
        /// production takes rows with one. Overtime rows add their current minutes. The exception
        /// is category 4 with rounding before multiplying, which adds its unmultiplied ReellTid
        /// unless rows in categories 5 to 8 exist, whose time is added instead. The extra-hours
        /// categories are extraHoursCategory and the two fields for before and after working hours.
        /// </summary>
        private void FindTotalForResultsThatWillBeRoundedOff(int extraHoursCategory, ref int totalOvertime, ref int extraHoursResult, bool isMusteringOrCostCenter) {
            for (int i = 0; i < this._results.DagligResultat.Count; i++)
            {

                if( (!isMusteringOrCostCenter && this._results.DagligResultat[i].JobbNr > 0) || (isMusteringOrCostCenter && this._results.DagligResultat[i].JobbNr == 0))
                {

                    if( (isMusteringOrCostCenter && this._results.DagligResultat[i].JobbNr == 0) || (!isMusteringOrCostCenter && this._results.DagligResultat[i].JobbNr > 0) )
                    {

                        int category = this._results.DagligResultat[i].KategoriNr;
                
                        if (category == 4 || category == 11 || category == 12 || category == 13 || category == 14)
                        {

                            if (category == 4 && this._doRoundingOffBeforeMultiplying)
                            {
                                if(FindOvertimeBasedOnOvertimeExtras(ref totalOvertime))
                                {
                                    continue;
                                }  
                                
                                totalOvertime = totalOvertime + this._results.DagligResultat[i].ReellTid;
                                
                                continue;
                                
                            }

                            totalOvertime = totalOvertime + this._results.DagligResultat[i].DagligResultatResultatMin;
                    
                            continue;
                        }
                
                        if(category == extraHoursCategory ||
                        category == this._extraHoursCategoryUsedBeforeWorkingHours ||
                        category == this._extraHoursCategoryUsedAfterWorkingHours)
                        {
                            extraHoursResult = extraHoursResult + this._results.DagligResultat[i].DagligResultatResultatMin;
                        }
                    }
                }   
            }
        }

        /// <summary>
        /// Adds the first positive row without a job in each of categories 5 to 8 to totalOvertime
        /// and reports whether any was found. Outside Sweden, a row with a positive factor adds its
        /// unmultiplied ReellTid; otherwise it adds its current minutes.
        /// </summary>
        private bool FindOvertimeBasedOnOvertimeExtras(ref int totalOvertime)
        { 
            bool didFindResults = false;
                    
            for(int category = 5; category <= 8; category++)
            {
                DagligResultatTabellCargo tempRes = this._results.DagligResultat.FirstOrDefault(x => x.KategoriNr == category && x.JobbNr == 0 && x.DagligResultatResultatMin > 0);
                
                if(tempRes != null){
                    didFindResults = true;
                    if(tempRes.Faktor > 0 && this._country != "sverige"){
                        totalOvertime = totalOvertime + tempRes.ReellTid;
                    }else{
                        totalOvertime = totalOvertime + tempRes.DagligResultatResultatMin;
                    }
                }
            }

            return didFindResults;
        }
        
        /// <summary>
        /// Takes the remainder GetRest derives from a positive total and removes it row by row from
        /// the sorted rows of the given side. Extra-hours rows are skipped when rounded separately,
        /// when empty, or when the next row in the same zone holds at least the remainder, so the
        /// remainder falls on that next row. Each row is matched to its daily result by job and
        /// category, and a negative factor counts as zero. When GetRest gives no positive remainder
        /// on the mustering side, CheckThatMultiplyingWasCorrect runs instead.
        /// </summary>
        private void DoRoundingOffForOvertimeCategories(int totalOvertime, RoundingOffCargo roundingOffCargo , int musteringCostCenterOrProduction, bool extraHoursTreatedSeparatly, int extraHoursCategory) {

            if (totalOvertime > 0) {
                int result = GetRest(totalOvertime,roundingOffCargo);

                if(result > 0) {
                    
                    List<IdsStempParTempRad> tempResultsJobTypeRelevant = GetSortedRowsForJobType(musteringCostCenterOrProduction);
					
                    //skal dele opp i de ulike overtidstypene (overtid 30%, overtid 15% etc.)
                    for(int res = 0 , maxRows = tempResultsJobTypeRelevant.Count; res < maxRows; res++){
                        long jobId = -1;
                        int category = tempResultsJobTypeRelevant[res].KategoriNr;

                        if(category == extraHoursCategory && extraHoursTreatedSeparatly){
                            continue;
                        }
                        
                        int currentResult = tempResultsJobTypeRelevant[res].ResultatMin;

                        if(category == extraHoursCategory && currentResult == 0){
                            continue;
                        }

                        if(category == extraHoursCategory && res < maxRows - 1 && tempResultsJobTypeRelevant[res + 1].SoneNr == tempResultsJobTypeRelevant[res].SoneNr && tempResultsJobTypeRelevant[res + 1].ResultatMin >= result){                                
                            continue;
                        }
                        
                        jobId = tempResultsJobTypeRelevant[res].JobbNr;
                        double faktorCode = tempResultsJobTypeRelevant[res].Faktor;

                        if (faktorCode < 0) {
                            faktorCode = 0;
                        }

                        DagligResultatTabellCargo tempResult = this._results.DagligResultat.FirstOrDefault(x => x.JobbNr == jobId && x.KategoriNr == category);
                        
                        int tempOvertimeCategory = FindTransferToCategory(roundingOffCargo, extraHoursCategory, category); 
                        
                         // Which helper runs depends on the category; a row that is neither a
                         // time-off extra, paid overtime nor extra hours leaves the remainder
                         // unchanged.
                         if(IsOvertimeToTimeOffExtraCategory(category))
                         {
                            result = SubtractRestFromOvertimeToTimeOffExtra(result, currentResult, tempResultsJobTypeRelevant[res], tempResult, jobId, tempOvertimeCategory, faktorCode);
                         }
                         else if(IsPaidOvertime(category) || category == extraHoursCategory){
                            result = SubtractRestFromOvertimeOrExtraHoursCategory(result, currentResult, tempResult, jobId, tempOvertimeCategory);
                         }
                         
                        // The helpers return what is left of the remainder; at zero all of it has
                        // been placed, and the remaining rows are not visited.
                        if(result == 0) {
                            return;
                        }						
                    }
                }
                else if(musteringCostCenterOrProduction == 0) {
                    CheckThatMultiplyingWasCorrect();
                }
            }
        }		
    }
}
