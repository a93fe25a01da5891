/*
 * Calculates one position's flex balance for a day and adds related corrections, including a
 * missing out-registration. ue_juster_stemp adjusts the registration date and decides whether the
 * day counts as having no registrations. It then builds the flex basis through uof_fleksgrunnlag
 * and, for past offline days, may append a closing registration via CheckLastRegistration.
 * ue_flekssoner measures flex rows against the zone spans before and after core time, writes
 * PlussFleks onto result rows, nets absence that updates flex without limit and records the
 * balance as category 2. It then calls uof_ManglendeKtid, which books unfilled core time against
 * the configured absence code, while ue_fleks_lordag moves flex minutes chosen by HentFleksRader
 * to category 1 up to a rounded balance.
 */
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;


namespace Calculator
{
	public partial class Calculator
    {
        /// <summary>
        /// Returns false only when both the category and the required minutes are positive and the
        /// category's job-0 daily result is missing or below the requirement. A zero or negative
        /// category or requirement counts as met. Example: krav 30 with DagligResultatResultatMin
        /// 20 gives false.
        /// </summary>
        private bool uof_minKravKategoriOppfylt(int kravKategori, int krav)
        {

            if (krav > 0 && kravKategori > 0)
            {
                // Only the first daily result row with job number 0 is checked; other rows of the
                // same category are ignored.
                var berResKrav = _results.DagligResultat.Where(x => x.KategoriNr == kravKategori && x.JobbNr == 0).FirstOrDefault();
                if (berResKrav == null)
                {
                    return false;
                }
                else
                {
                    if (berResKrav.DagligResultatResultatMin < krav)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs its flex logic only when the zone data contains core-time, absence and normal-time
        /// zones; if any kind is absent the method does nothing, not even the missing core-time
        /// booking. A day with neither registrations nor absence goes straight to
        /// uof_ManglendeKtid.
        /// </summary>
        private void ue_flekssoner()
        {

            var kjernetidStartSone = (BerBeregningCargo)null;
            var kjernetidSluttSone = (BerBeregningCargo)null;
            var fravaerStartSone = (BerBeregningCargo)null;
            var fravaerSluttSone = (BerBeregningCargo)null;
            var normaltidSluttSone= (BerBeregningCargo)null;

            // m accumulates the signed flex balance in minutes: surplus or shortfall before core
            // time plus the same after core time, later pulled toward zero by unlimited absence.
            int m = 0;

            if (_noRegistrationsAndNoAbsence)
            {
                uof_ManglendeKtid();
                return;
            }

            var allRowsForJobType0 = _temporaryResultsList.GetAllRowsForJobType(0);
            var sonedata = _musteringSchemeCustomizedByRegistrations.GetAllRows();

            // Core time is bounded by the SoneNr of the first and last zone flagged Kjernetid, in
            // the order GetAllRows returns them.
            kjernetidStartSone = sonedata.FirstOrDefault(x => x.Kjernetid == 1);
            if (kjernetidStartSone != null)
            {
                kjernetidSluttSone = sonedata.LastOrDefault(x => x.Kjernetid == 1);
                if (kjernetidSluttSone != null)
                {
                    fravaerStartSone = sonedata.FirstOrDefault(x => x.FravaerSone == 1);
                    if (fravaerStartSone != null)
                    {
                        fravaerSluttSone = sonedata.LastOrDefault(x => x.FravaerSone == 1);
                        if (fravaerSluttSone != null)
                        {
                            if (sonedata.FirstOrDefault(x => x.NormaltidSone == 1) != null)
                            {
                                normaltidSluttSone = sonedata.LastOrDefault(x => x.NormaltidSone == 1);

                                if (_flexBeforeWorkingHours)
                                {
                                    // The pre-core span is the total length of every zone numbered
                                    // below the first core zone; flex basis up to this length only
                                    // covers it, anything beyond becomes plus flex.
                                    int sumSonerForDeFoerFlekssoner = 0;
                                    foreach (var bcr in sonedata.Where(x => x.SoneNr < kjernetidStartSone.SoneNr))
                                    {
                                        sumSonerForDeFoerFlekssoner = sumSonerForDeFoerFlekssoner + bcr.SoneLengde;                                   
                                    }

                                    int sumFleksGrunnlag = 0;

                                    // Only job-0 rows marked FleksSoneLor before core time feed
                                    // the count, in the order GetAllRowsForJobType returns them,
                                    // and that order decides which row receives the surplus.
                                    foreach (var bresSoner in allRowsForJobType0.Where(x => x.SoneNr < kjernetidStartSone.SoneNr && x.FleksSoneLor == 1))
                                    {
                                        int resMin = bresSoner.FleksGrunnlag;

                                        // Once the running total has already reached the pre-core
                                        // span, every later row's full minutes count as plus flex.
                                        if (sumFleksGrunnlag >= sumSonerForDeFoerFlekssoner)
                                        {
                                            bresSoner.PlussFleks = resMin;
                                            sumFleksGrunnlag = sumFleksGrunnlag + resMin;                                        
                                        }
                                        else
                                        {
                                            // Sum the zone minutes one row at a time; only the row
                                            // where the running total first reaches the pre-core
                                            // span gets the surplus as plus flex. Example: span
                                            // 60, rows 40 and 30 give sumFleksGrunnlag 70 and PlussFleks 10 on
                                            // the second row.
                                            sumFleksGrunnlag = sumFleksGrunnlag + resMin;
                                            // A row that lands exactly on the span gets PlussFleks
                                            // 0.
                                            if (sumFleksGrunnlag >= sumSonerForDeFoerFlekssoner)
                                            {
                                                bresSoner.PlussFleks = sumFleksGrunnlag - sumSonerForDeFoerFlekssoner;                                            
                                            }
                                        }
                                    }
                                    // Negative when the flex basis falls short of the pre-core
                                    // span. Example: span 60 and basis 40 give m -20; span 60 with
                                    // rows 40 and 30 give +10.
                                    m = sumFleksGrunnlag - sumSonerForDeFoerFlekssoner;
                                }

                                if (_flexAfterWorkingHours)
                                {
                                    int sumSonerForDeEtterFlekssoner = 0;
                                    // After core time only zones that are neither absence nor
                                    // normal-time zones count toward the span to be filled.
                                    foreach (var bcr in sonedata.Where(x => x.SoneNr > kjernetidSluttSone.SoneNr && x.FravaerSone == 0 && x.NormaltidSone == 0))
                                    {
                                        sumSonerForDeEtterFlekssoner = sumSonerForDeEtterFlekssoner + bcr.SoneLengde;
                                    }

                                    // The break after core time shortens that span, so it is not
                                    // required as flex basis. Example: 120 minutes of zones and a
                                    // 30-minute break leave 90.
                                    sumSonerForDeEtterFlekssoner -= _breakAfterCoreTime;

                                    int sumFleksGrunnlag = 0;

                                    // Same allocation as before core time: rows after the last
                                    // core zone fill the span first and only the part beyond it
                                    // becomes PlussFleks. Example: span 90 and rows 50 and 60 give
                                    // PlussFleks 20 on the second row.
                                    foreach (var bresSoner in allRowsForJobType0.Where(x => x.SoneNr > kjernetidSluttSone.SoneNr && x.FleksSoneLor == 1))
                                    {
                                        int resMin = bresSoner.FleksGrunnlag;

                                        if (sumFleksGrunnlag >= sumSonerForDeEtterFlekssoner)
                                        {
                                            bresSoner.PlussFleks = resMin;
                                            sumFleksGrunnlag = sumFleksGrunnlag + resMin;
                                        }
                                        else
                                        {
                                            sumFleksGrunnlag = sumFleksGrunnlag + resMin;
                                            if (sumFleksGrunnlag >= sumSonerForDeEtterFlekssoner)
                                            {
                                                bresSoner.PlussFleks = sumFleksGrunnlag - sumSonerForDeEtterFlekssoner;
                                            }
                                        }
                                    }

                                    // With the no-minimum-overtime rule and an extra-hours
                                    // category above 2, only a shortfall after core time reduces
                                    // m; a surplus is left out of the balance although PlussFleks
                                    // was still written on the rows.
                                    if (_noMinimumOvertimeRuleAfterWorkingHours && _extraHoursCategoryUsedAfterWorkingHours > 2)
                                    {
                                        if (sumFleksGrunnlag - sumSonerForDeEtterFlekssoner < 0)
                                        {
                                            m = m + sumFleksGrunnlag - sumSonerForDeEtterFlekssoner;
                                        }
                                    }
                                    else
                                    {
                                        m = m + sumFleksGrunnlag - sumSonerForDeEtterFlekssoner;
                                    }                                    
                                }


                                // Every job-0 row marked FleksSoneLor, before or after core time,
                                // is checked; those whose absence code has OppdaterFleksUtenGrense
                                // set add their ResultatMin. The category number minus 1000 is the
                                // index into the absence code list.
                                int sumFravaerUtenGrense = 0;
                                foreach (var bresSoner in allRowsForJobType0.Where(x => x.FleksSoneLor == 1))
                                {
                                    var katNr = bresSoner.KategoriNr - 1000;
                                    if (_globalData.FravaerskodeListe[katNr].OppdaterFleksUtenGrense == 1)
                                    {
                                        sumFravaerUtenGrense = sumFravaerUtenGrense + bresSoner.ResultatMin;
                                    }
                                }

                                // Absence that updates flex without a limit moves the balance
                                // toward zero and never past it. Example: m -90 and sumFravaerUtenGrense 120 give
                                // 0, not +30.
                                if (sumFravaerUtenGrense > 0)
                                {
                                    if (m < 0)
                                    {
                                        m = m + sumFravaerUtenGrense;
                                        if (m > 0)
                                        {
                                            m = 0;
                                        }
                                    }
                                    else if (m > 0)
                                    {
                                        m = m - sumFravaerUtenGrense;
                                        if (m < 0)
                                        {
                                            m = 0;
                                        }
                                    }
                                }

                                // A zero balance writes no entry; otherwise m goes out as category
                                // 2 both in hours and minutes, e.g. m -45 gives -0.75 hours.
                                if (m != 0)
                                {
                                    CreateDailyResultEntry(0L, 2, (double)m / 60, m, false, 0.0, 0, false, false, int.MinValue, _results);

                                }
                                // Missing core time is booked after the flex balance, and only on
                                // this path where all zone kinds were found.
                                uof_ManglendeKtid();
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Books core time left unfilled as absence when a core-time absence code above 0 is
        /// configured. The code's category gets the minutes and, if it has a deduction category, an
        /// equal negative entry is added there.
        /// </summary>
        private void uof_ManglendeKtid()
        {
            if (_absenteeismCodeForCoreTime > 0)
            {
                FravaerskodeCargo fravaerskodeCargo = _globalData.FravaerskodeListe[_absenteeismCodeForCoreTime];

                int ktTotal = 0;
                var sonedata = _musteringSchemeCustomizedByRegistrations.GetAllRows();
                // With neither registrations nor absence the whole absence-zone span counts as
                // missing; otherwise only the core zones.
                if (_noRegistrationsAndNoAbsence)
                {
                    ktTotal = FindAvailableTime(sonedata.FindAll(x => x.FravaerSone == 1));
                }
                else
                {
                    ktTotal = FindAvailableTime(sonedata.FindAll(x => x.Kjernetid == 1));
                }

                // Example: core zones with 240 minutes available and a 30-minute break give
                // ktTotal 210.
                ktTotal -= _breakDrawnFromCoreTime;

                if (ktTotal > 0)
                {
                    // With statutory leave, flex basis already recorded in core zones is
                    // subtracted too, across every temporary row of each core zone regardless of
                    // job number.
                    if (_statutoryLeave)
                    {
                        var sonedataDuringCoreTime = sonedata.Where(x => x.Kjernetid == 1);
                        if (sonedataDuringCoreTime.Any())
                        {
                            foreach (var bcr in sonedataDuringCoreTime)
                            {
                                int soneNr = bcr.SoneNr;
                               
                                var bresDataDuringCoreTime = _temporaryResultsList.GetAllRowsOrderedByZone().Where(x => x.SoneNr == soneNr);
                                if (bresDataDuringCoreTime.Any())
                                {
                                    foreach (var bres in bresDataDuringCoreTime)
                                    {
                                        ktTotal = ktTotal - bres.FleksGrunnlag;
                                    }
                                }                                   
                            }
                        }
                    }

                    // Checked again because the leave subtraction can bring the total to zero or
                    // below, in which case nothing is booked.
                    if (ktTotal > 0)
                    {

                        int katNr = fravaerskodeCargo.KategoriNr;
                        CreateDailyResultEntry(0L, katNr, (double)ktTotal / 60, ktTotal, false, 0.0, 0, false, false, int.MinValue, _results);

                        katNr = fravaerskodeCargo.TrekkKategoriNr;
                        if (katNr > 0)
                        {
                            // The deduction entry mirrors the booked minutes with the opposite
                            // sign, e.g. 60 minutes booked gives -60 on TrekkKategoriNr.
                            ktTotal = ktTotal * -1;
                            CreateDailyResultEntry(0L, katNr, (double)ktTotal / 60, ktTotal, false, 0.0, 0, false, false, int.MinValue, _results);
                        }
                    }                   
                }
            }
        }

        /// <summary>
        /// Sums, per zone, its length minus worked time, pause and absence without normal time; an
        /// empty list gives 0 and a single row may add a negative amount.
        /// </summary>
        private int FindAvailableTime(List<BerBeregningCargo> filtrerteRader)
        {
            int ktTotal = 0;
            if (filtrerteRader.Any())
            {
                foreach (var x in filtrerteRader)
                {
                    ktTotal = ktTotal + (x.SoneLengde - x.SumTid - x.Pause - x.FravUtenNormaltid);                    
                }
            }

            return ktTotal;
        }

        /// <summary>
        /// Converts flex minutes to category 1 up to the balance in the rounding entry of type 'F',
        /// walking rows in zone order. Nothing happens on a day without registrations and absence,
        /// or without such an entry.
        /// </summary>
        private void ue_fleks_lordag(int monstprod)
        {
            if (!_noRegistrationsAndNoAbsence)
            {
                var calcRounding = _calculationRoundingList.FirstOrDefault(x => x.TypeTid == 'F');
                if (calcRounding != null)
                {
                    // The balance is the time-of-day part of AvrundetTid in minutes, e.g. 01:30
                    // gives 90.
                    int saldoTotal = (int)calcRounding.AvrundetTid.TimeOfDay.TotalMinutes;

                    var bresLor = HentFleksRader(monstprod).ToList();
                    if (bresLor.Any())
                    {
                        foreach (var bres in bresLor)
                        {
                            int resMin = bres.ResultatMin;
                            // Rows smaller than the remaining balance change category whole, and
                            // the balance shrinks by each. Example: balance 90 and rows 60 and 50:
                            // the first becomes category 1, leaving 30.
                            if (resMin < saldoTotal)
                            {
                                bres.KategoriNr = 1;
                                saldoTotal -= resMin;
                            }
                            else
                            {                                
                                // The first row that reaches the balance is split: it keeps the
                                // excess (20 in the example) and a copy takes the remaining
                                // balance (30) as category 1, time type 1. A row equal to the
                                // balance keeps 0 minutes.
                                bres.ResultatMin = resMin - saldoTotal;
                                bres.Resultat = bres.ResultatMin / 60d;
                                bres.IkkeMultiplisert = bres.IkkeMultiplisert - saldoTotal;

                                var splitOffRow = bres.Copy();
                                splitOffRow.KategoriNr = 1;
                                splitOffRow.BerTidsTypeNr = 1;
                                splitOffRow.ResultatMin = saldoTotal;
                                splitOffRow.Resultat = splitOffRow.ResultatMin / 60d;
                                splitOffRow.IkkeMultiplisert = saldoTotal;

                                _temporaryResultsList.Add(splitOffRow);

                                // Only one row is split; rows after it keep their category.
                                break;
                            }
                        }

                    }

                }
            }
        }


        /// <summary>
        /// monstprod selects job numbers: 0 gives job 0 only, 1 positive jobs, -1 negative jobs,
        /// and any other value returns null. Rows must also be flex-zone rows with TilleggsType 0.
        /// </summary>
        private IEnumerable<IdsStempParTempRad> HentFleksRader(int monstprod)
        {
            var bresListe = _temporaryResultsList.GetAllRowsOrderedByZone();
            IEnumerable<IdsStempParTempRad> bresLor = null;

            switch (monstprod)
            {
                case 0:
                    bresLor = bresListe.Where(x => x.FleksSoneLor == 1 && x.TilleggsType == 0 && x.JobbNr == 0);
                    break;
                case 1:
                    bresLor = bresListe.Where(x => x.FleksSoneLor == 1 && x.TilleggsType == 0 && x.JobbNr > 0);
                    break;
                case -1:
                    bresLor = bresListe.Where(x => x.FleksSoneLor == 1 && x.TilleggsType == 0 && x.JobbNr < 0);
                    break;
            }

            return bresLor;
        }

        /// <summary>
        /// Returns -3 when the date adjustment reports 0, -2 for an online calculation of a day
        /// without registrations, and 1 otherwise after the flex basis is built.
        /// </summary>
        private int ue_juster_stemp()
        {
            int retVal = uof_justerStempDato();

            if (retVal == 0)
			{
                Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. Day extention not reached.");
                return -3; 
            }

            if (retVal == 1)
			{
				// Marking the day here also makes the out-registration check below skip this day
				// in offline runs.
				this._dayIsWithoutRegistrations = true;

				if (this._onLine)
				{
					this._results.OnlineResponse = "Feil : dagen er uten stemplinger. Online beregning avbrytes";
                    Log.Error($"PositionId: {this.PositionId} on date: {this.BerDato}. Online calculation with no registrations on the day.");
                    return -2;
				}
			}

			// With exactly one registration, the day counts as without registrations when that
			// registration lies on the far side of the calculation date: after it with a negative
			// day extension, before it otherwise.
			if (retVal == 2)
			{
				if (this._registrationsWithOvertimeAndAbsenceInfo.Count == 1)
				{
					if (this._hasNegativeDayExtension)
					{
						if (this._registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.Dato.CompareTo(this.BerDato) > 0)
						{
							this._dayIsWithoutRegistrations = true;
						}
					}
					else if (this._registrationsWithOvertimeAndAbsenceInfo[0].StemplingsData.Dato.CompareTo(this.BerDato) < 0)
					{
						this._dayIsWithoutRegistrations = true;
					}
				}

				Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. Day with no registrations. _dagUtenStemplinger {this._dayIsWithoutRegistrations}");
            }
            // The flex basis is built on every path that reaches here, including days without
            // registrations.
            this.uof_fleksgrunnlag(this._calculationSchemeContentMusteringScheme);
            if (!this._dayIsWithoutRegistrations)
			{
				// A missing out-registration is supplied only for dates before today and only in
				// offline runs.
				if (this.BerDato.Date.CompareTo(DateTime.Now.Date) < 0 && !this._onLine)
				{
					this.CheckLastRegistration();
				}                
			}
			return 1;
		}

		private void CheckLastRegistration()
		{			
			// Sorting by registration time makes the last element the latest registration, which
			// is the one inspected below; the added row stays last since it is one second later.
			this._registrationsWithOvertimeAndAbsenceInfo = ((from x in this._registrationsWithOvertimeAndAbsenceInfo
															  orderby x.StemplingsData.RegistrationDateAndTime
															  select x).ToList<BerStemplingerRad>());

			int count = this._registrationsWithOvertimeAndAbsenceInfo.Count;
			if (count == 0)
			{
				return;
			}

			int registrationKode = count - 1;
			// Only when the latest registration has StempKode 1 is a closing registration with
			// StempKode 0 added.
			if (this._registrationsWithOvertimeAndAbsenceInfo[registrationKode].StemplingsData.StempKode != 1)
			{
				return;
			}
			DateTime timeLastRegistration = this._registrationsWithOvertimeAndAbsenceInfo[registrationKode].StemplingsData.RegistrationDateAndTime;
            Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. Missing out. Last registration time: {timeLastRegistration}");
            bool foundAutomaticOutInSchema = false;
            DateTime registrationDate = this.BerDato;
			// The last rounding entry of type 'U' gives an automatic out time; FratidDagnr 1
			// places it on the following day. The later of this time and the last registration is
			// used.
			CalculationRoundingCargo calculationFromTimeCargo = this._calculationRoundingList.LastOrDefault((CalculationRoundingCargo x) => x.TypeTid.Equals('U'));
			if (calculationFromTimeCargo != null)
			{
				foundAutomaticOutInSchema = true;
				if (calculationFromTimeCargo.FratidDagnr == 1)
				{
					registrationDate = this.BerDato.AddDays(1.0);
				}
				DateTime automaticRegistrationTime = registrationDate.ReplaceTime(calculationFromTimeCargo.FraTid);
                Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. Automatic out found in Schema. Time: {automaticRegistrationTime}");
                if (automaticRegistrationTime > timeLastRegistration)
				{
					timeLastRegistration = automaticRegistrationTime;
				}
			}

			// Without an automatic out, a part-day planned absence later than the last
			// registration means no out is added.
			if (HasPartDayPlannedAbsenceLaterInDay(timeLastRegistration) && !foundAutomaticOutInSchema)
			{
                Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. Skipping forgotten out registration due to part-day planned absence later in day.");
                return;
			}
			var registrationTypeCode = this._registrationsWithOvertimeAndAbsenceInfo[registrationKode];
			BerStemplingerRad registrationCheck = new BerStemplingerRad();
			registrationCheck.StemplingsData.PositionId = registrationTypeCode.StemplingsData.PositionId;
			registrationCheck.OtKodeInfo = this._globalData.OvertidskodeListe[0].DeepCopy<OvertidsKodeCargo>();
			registrationCheck.StemplingsData.Dato = this.BerDato;
			if (foundAutomaticOutInSchema)
			{
				registrationCheck.StemplingsData.RegistrationDate = registrationDate;
			}
			else
			{
				registrationCheck.StemplingsData.RegistrationDate = registrationTypeCode.StemplingsData.RegistrationDate;
			}
			registrationCheck.StemplingsData.DateCountedAs = registrationTypeCode.StemplingsData.DateCountedAs;
			// One second after the chosen time keeps the new registration strictly after the one
			// it closes.
			registrationCheck.StemplingsData.Time = timeLastRegistration.AddSeconds(1.0);
			registrationCheck.StemplingsData.RegistrationTimeCountedAs = timeLastRegistration.AddSeconds(1.0);
			registrationCheck.StemplingsData.RegistrationType = "B2";
			registrationCheck.StemplingsData.StempKode = 0;
			registrationCheck.StemplingsData.RegistrationDateAndTime = timeLastRegistration.AddSeconds(1.0);
			bool isFixedOvertimeCode = false;
			bool isAttendanceCode = false;
			// Type "B6" or an automatic out gives Flagg 0 and lets the overtime code follow the
			// last registration's code type; otherwise Flagg 2 marks a forgotten out.
			if (registrationTypeCode.StemplingsData.RegistrationType == "B6" | foundAutomaticOutInSchema)
			{
				registrationCheck.StemplingsData.Flagg = 0;
				if (registrationTypeCode.OtKodeInfo.TypeKode == 2)
				{                    
					isFixedOvertimeCode = true;
				}
				if(registrationTypeCode.OtKodeInfo.TypeKode == 1)
				{
					isAttendanceCode = true;
				}
                Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. Out registration added. Time: {registrationCheck.StemplingsData.RegistrationDateAndTime}. isFixedOvertimeCode: {isFixedOvertimeCode}. isAttendanceCode: {isAttendanceCode}");
            }
            else
			{
				registrationCheck.StemplingsData.Flagg = 2;
                Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. Forgotten out. Time: {registrationCheck.StemplingsData.RegistrationDateAndTime}");
            }
            // Only an attendance code (TypeKode 1) under Flagg 0 passes its overtime code on;
            // fixed overtime and every other case get -1.
            if (isFixedOvertimeCode)
			{
				registrationCheck.StemplingsData.RegistrationOvertimeCode = -1;
			}
			else if (isAttendanceCode)
			{
				registrationCheck.StemplingsData.RegistrationOvertimeCode = registrationTypeCode.StemplingsData.RegistrationOvertimeCode;
			}
			else
			{
				registrationCheck.StemplingsData.RegistrationOvertimeCode = -1;
			}
			registrationCheck.StemplingsData.RegistrationJobId = 0L;
			registrationCheck.StemplingsData.UserId = "wintid";
			registrationCheck.StemplingsData.Terminal = "XX";
			this._registrationsWithOvertimeAndAbsenceInfo.Add(registrationCheck);
			// The registration goes both into the working list used by later steps and, via
			// DeepCopy, into the results' Stemplinger.
			this._results.Stemplinger.Add(registrationCheck.StemplingsData.DeepCopy<RegistreringCargo>());
		}        

    }
}
