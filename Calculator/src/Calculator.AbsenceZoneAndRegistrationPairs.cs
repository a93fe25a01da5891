using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Registrering;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Calculator
{
	/// <summary>
	/// Tilleggskategori 67 er ment til rapportering av plusstid som tjenestehaver har jobbet utover arbeidstiden 
	/// ved bruk av stemplingsur og der stemplingsurregler er å overføre overtidstimene i sin helhet til lønn. 
	/// </summary>
	public partial class Calculator
	{
		/// <summary>
		/// Beregning av aktiv tid for dato og tilhørende respons.
		/// </summary>
		/// <param name="date">Datoen det gjelder.</param>
		/// <param name="results">Resultatene det legges til i.</param>
		/// <returns></returns>
		public CalculationResults CalculateCategory_67_70_71(System.DateTime date, CalculationResults results)
		{
			try
			{
				if (this._positionData.AnsattDatoListe.ContainsKey(date) &&
					this._positionData.AnsattDatoListe[date].BerKode == 1 &&
					this._positionData.AnsattDatoJobbListe.ContainsKey(date))
				{
					if (this._positionData.AnsattDatoJobbListe[date].Exists(x => x.JobbNr == 0))
					{
						// int.MinValue means no attendance schema; null is returned instead of the
						// results to signal the date was skipped.
						if (this._musteringSchemeNumber == int.MinValue)
						{
							Log.Error($"Missing attendance schema for position {this.PositionId} on {date}. Ignoring Kat 67 on this date.");
							return null;
						}

						// Schema time for category 67 is added only when the date has no category
						// 67 result yet, so recalculation does not duplicate it.
						if (!this._positionData.DagligResultatListe.ContainsKey(date) || this._positionData.DagligResultatListe[date].TrueForAll(x => x.KategoriNr != CalculatorConstants.Category67_SchemeTime))
						{
							this.LeggTilSkjematidKat67(this._musteringSchemeNumber,results);
						}
							
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Error($"Failed to calculate categories 67 for position {this.PositionId} on {date}. Ignoring Kat 67 on this date.", ex);
			}
			return results;
		}

		/// <summary>
		/// A negative filter selects cost-centre rows and a positive filter job rows, matching the
		/// sign convention of the pair job numbers.
		/// </summary>
		private void ProcessSupplementForJobType(int jobTypeFilter, int calculationCategory, double percentage, int supplementCategory, int lastParam)
		{
			List<DagligResultatTabellCargo> rowsToProcess;
			if (jobTypeFilter == 0)
			{
				DagligResultatTabellCargo jobZeroRow = _results.DagligResultat.Find(x => x.JobbNr == 0
				                                               && !x.KorrigertResultat.IsEqualToWithinTolerance(0.0)
				                                               && x.KategoriNr == calculationCategory);
				// Job 0 takes only the first matching row, while the other filters take every
				// matching row.
				rowsToProcess = jobZeroRow == null ? new List<DagligResultatTabellCargo>() : new List<DagligResultatTabellCargo> {jobZeroRow} ;
			}
			else if (jobTypeFilter < 0)
			{
				rowsToProcess = _results.DagligResultat
				               .Where(x => x.JobbNr < 0
				                            && !x.KorrigertResultat.IsEqualToWithinTolerance(0.0)
				                            && x.KategoriNr == calculationCategory
				               )
				               .ToList();
			}
			else
			{
				rowsToProcess = _results.DagligResultat
				               .Where(x => x.JobbNr > 0
				                            && !x.KorrigertResultat.IsEqualToWithinTolerance(0.0)
				                            && x.KategoriNr == calculationCategory
				               )
				               .ToList();
			}

			foreach (DagligResultatTabellCargo itemToProcess in rowsToProcess)
			{
				// The supplement scales both hours and minutes by the percentage; minutes are
				// truncated, so 45 minutes at 0.5 gives 22.
				CreateDailyResultEntry(itemToProcess.JobbNr, supplementCategory,
					(itemToProcess.KorrigertResultat * percentage ),
					(int)( itemToProcess.KorrigertResultatMin * percentage ),
					false, 0.0, 0, false, true, lastParam, _results);
			}
		}

		/// <summary>
		/// Finds the time of the first B1, B3 or B4 registration on the given date.
		/// </summary>
		/// <param name="date"></param>
		/// <param name="firstInTime"></param>
		/// <returns>True if such a registration was found and can be used</returns>
		private bool GetFirstInOrInFromAbsenceRegistration(DateTime date, out DateTime firstInTime)
		{
			// One second past midnight is the fallback when no usable registration exists; callers
			// should check the return value.
			firstInTime = date.AddSeconds(1);

			BerStemplingerRad stemplingerRad = _registrationsWithOvertimeAndAbsenceInfo.Find(x => ( x.StemplingsData.RegistrationType == "B1" || x.StemplingsData.RegistrationType == "B4" || x.StemplingsData.RegistrationType == "B3" ) && ( x.StemplingsData.RegistrationDate == date ));
			if (stemplingerRad != null)
			{
				//if first time this is todays registrations, it means that
				//the registrations are done at message in time
				//and no normal registration has been done by the employe
				//return false so no calculation is done on "B1 or B3 or B4 type"
				if (( stemplingerRad.StemplingsData.Dato > date ))
				{
					return false;
				}

				//att start for enkeltstempling
				if (stemplingerRad.StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceStart || stemplingerRad.StemplingsData.Flagg == CalculatorConstants.RegistrationFlagPlannedAbsenceEnd)
				{
					return false;
				}

				firstInTime = stemplingerRad.StemplingsData.Time;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Oppdaterer MSkjema, PSkjema, siste fravKode, siste overtidsKode og siste kostSted
		/// </summary>
		/// <param name="calculationCode"></param>
		private void UpdateAnsattDato(int calculationCode)
		{
			if (calculationCode == 1)
			{
				//Setter sisteFravaersKode til dagens vdi.
				AnsattDatoCargo ansattDato = _results.AnsattDatoListe.Find(x => x.Dato == BerDato);
				ansattDato.SisteFravaerKode = _lastUsedAbsenceCode != null ? _lastUsedAbsenceCode.FravaerskodeNr : 0;
				ansattDato.SisteOtKode = _lastUsedOvertimeCode != null ? _lastUsedOvertimeCode.OvertidskodeNr : 0;
				ansattDato.SisteKsted = _lastUsedCostCenter;
				ansattDato.SisteJobbNr = _lastUsedJob;
				ansattDato.BerKode = calculationCode;
				ansattDato.MSkjema = _musteringSchemeNumber;
				ansattDato.PSkjema = _productionSchemeNumber;
				Log.Debug($"{String.Format("Ansatt_dato updated for PositionId: {0} on date: {1}.Last ot: {2}. ", PositionId, BerDato, ansattDato.SisteOtKode)}" +
				          $"{String.Format("Last absence: {0}. Last job: {1}. Last Costcenter: {2}. MScema: {3}. PSchema: {4}", ansattDato.SisteFravaerKode, ansattDato.SisteJobbNr, ansattDato.SisteKsted, ansattDato.MSkjema, ansattDato.PSkjema)}");
			}
			else //Henter verdier fra i går (Hvis kalkuleringskode er forskjellig fra 1)
			{
				// The absence code is cleared before yesterday's values are loaded, so it stays
				// empty on the position's start date.
				_lastUsedAbsenceCode = null;
				//Not first date
				if (BerDato != _positionData.Position.StartDate)
				{
					GetValuesFromYesterday();
				}
				KeyValuePair<DateTime, AnsattDatoCargo> todaysData = _positionData.AnsattDatoListe.FirstOrDefault(x => x.Value.Dato == BerDato);
				AnsattDatoCargo todaysValues = todaysData.Value;
				if (todaysValues != null)
				{
					Log.Debug(String.Format("Ansatt_dato found for PositionId: {0} on date: {1}.", PositionId, BerDato));
					// An approved date is not fully recalculated; its stored daily results are
					// copied into the output instead.
					if (todaysValues.Godkjent > 0)
					{
						Log.Debug(String.Format("Calculation date {0} is approved. Approval level: {1}. PositionId {2}", BerDato, todaysValues.Godkjent, PositionId));
						this._completelyCalculateThisDate = false;

						KeyValuePair<DateTime, List<DagligResultatTabellCargo>> todaysResultaterForAnsatt = _positionData.DagligResultatListe.FirstOrDefault(x => x.Key == BerDato);
						// FirstOrDefault returns a default pair when none is found, so the key is
						// compared to tell a real match from the default.
						if (todaysResultaterForAnsatt.Key == BerDato)
						{
							_results.DagligResultat.AddRange(todaysResultaterForAnsatt.Value);
						}
					}
					else
					{
						_results.AnsattDatoListe.Add(todaysValues);
					}
				}
				else
				{
					AddAnsattDatoCargoIfMissing(BerDato, _results);
				}
			}

			return;
		}

		/// <summary>
		/// Henter overtidkode, fraværskode, jobbnr og kostnendssted fra i går.
		/// hvis ingen informasjon er tilgjengelig fra i går settes verdiene til null.
		/// Kilde data: Ansatt_dato
		/// </summary>
		private void GetValuesFromYesterday()
		{
			DateTime yesterdayDate = BerDato.AddDays(-1);

			// Yesterday's values calculated in this run take precedence over stored ones.
			AnsattDatoCargo yesterdaysValues = _results.AnsattDatoListe.Find(x => x.Dato == yesterdayDate);

			if (yesterdaysValues == null)
			{
				KeyValuePair<DateTime, AnsattDatoCargo> yesterdayEntry = _positionData.AnsattDatoListe.FirstOrDefault(x => x.Value.Dato == yesterdayDate);
				yesterdaysValues = yesterdayEntry.Value;
			}

			if (yesterdaysValues == null)
			{
				Log.Debug($"No data found for yesterday for PositionId: {PositionId} on date: {BerDato}");
				_lastUsedOvertimeCode = null;
				_lastUsedAbsenceCode = null;
				// long.MinValue marks no known job for the previous day.
				_lastUsedJob = long.MinValue;
				_lastUsedJobOnPreviousDay = long.MinValue;
				_lastUsedCostCenter = 0;
			}
			else
			{
				// OvertimeCode from Yesterday
				_lastUsedOvertimeCode = _globalData.OvertidskodeListe?.Values?.FirstOrDefault(x => x.OvertidskodeNr == yesterdaysValues.SisteOtKode);
				// AbsenceCode from Yesterday
				_lastUsedAbsenceCode = _globalData.FravaerskodeListe?.Values?.FirstOrDefault(x => x.FravaerskodeNr == yesterdaysValues.SisteFravaerKode);
				// An absence code limited to one day is not carried into the next date.
				if (_lastUsedAbsenceCode != null && _lastUsedAbsenceCode.FravaerskodeNr > 0 && _lastUsedAbsenceCode.BegrensTilDag == 1 )
				{
					_lastUsedAbsenceCode = null; // a new date, clear values
				}

				_lastUsedJob = yesterdaysValues.SisteJobbNr;
				_lastUsedJobOnPreviousDay = yesterdaysValues.SisteJobbNr;
				_lastUsedCostCenter = yesterdaysValues.SisteKsted;
				Log.Debug($"{String.Format("Data found for yesterday for PositionId: {0} on date: {1}. ", PositionId, BerDato)}" +
				          $"{String.Format("Last job: {0}. Last Costcenter: {1}", _lastUsedJob, _lastUsedCostCenter)}");
			}
		}

		/// <summary>
		/// Checks whether a point in time lies within the absence zone of the attendance schema.
		/// </summary>
		/// <param name="timePoint">The current time to calculate (e.g register type 01)</param>
		/// <returns>True if the register is to be considered to be within the absence zone</returns>
		private bool uof_erIFravaerSonen(DateTime timePoint)
		{
			bool isInAbsenceZone = false;
			GetAbsenceZone(false, out DateTime zoneStart, out DateTime zoneEnd);
			// Both bounds are exclusive; a time exactly at the zone start or end counts as
			// outside.
			if (timePoint > zoneStart && timePoint < zoneEnd)
			{
				isInAbsenceZone = true;
			}

			return isInAbsenceZone;
		}

		private CalculationStaticCargo HentFravsoneStart(bool prod)
		{
			if (prod)
			{
				return this._calculationStaticListProd.Find(x => x.FravaerSone == 1);
			}

			return this._calculationStaticList.Find(x => x.FravaerSone == 1);
		}

		private CalculationStaticCargo HentFravsoneSlutt(bool prod)
		{
			if (prod ==false)
			{
				return this._calculationStaticList.LastOrDefault(x => x.FravaerSone == 1);
			}
			return this._calculationStaticListProd.LastOrDefault(x => x.FravaerSone == 1);
		}

		private void GetAbsenceZone(bool isProduction, out DateTime zoneStart, out DateTime zoneEnd)
		{
			zoneStart = DateTime.MinValue;
			CalculationStaticCargo absenceZoneStart = HentFravsoneStart(isProduction);
			if (absenceZoneStart != null)
			{
				// The zone runs from the first absence-zone row's start to the last row's end,
				// each offset by its day number from the calculation date.
				zoneStart = BerDato.AddDays(absenceZoneStart.StartDag).ReplaceTime(absenceZoneStart.FraKlokke);
			}
			zoneEnd = DateTime.MinValue;
			CalculationStaticCargo absenceZoneEnd = HentFravsoneSlutt(isProduction);
			if (absenceZoneEnd != null)
			{
				zoneEnd = BerDato.AddDays(absenceZoneEnd.SluttDag).ReplaceTime(absenceZoneEnd.TilKlokke);
			}
		}

		private bool GetAbsenceZoneStartForSchema(int schemaNumber, DateTime dateForSchema, out DateTime absenceZoneStart)
		{
			absenceZoneStart = DateTime.MinValue;

			CalculationGantTimeCargo timeInterval = _globalData.BeregningsskjemaListe[schemaNumber].CalculationTimes.FirstOrDefault(x => x.TimeType.BerTidsTyperNr == 100);
			if (timeInterval != null)
			{
				DateTime actualDate = dateForSchema;
				// Tomorrow and Yesterday shift the start one day forward or back; the end is always
				// placed on the given date.
				if (timeInterval.StartDay == CalculationFormDaysEnum.Tomorrow)
				{
					actualDate = dateForSchema.AddDays(1);
				}
				if (timeInterval.StartDay == CalculationFormDaysEnum.Yesterday)
				{
					actualDate = dateForSchema.AddDays(-1);
				}

				absenceZoneStart = actualDate.ReplaceTime(timeInterval.StartTime);
				return true;
			}
			return false;
		}

		private bool HentFravsoneSluttForSkjema(int schemaNumber, DateTime dateForSchema, out DateTime absenceZoneEnd)
		{
			absenceZoneEnd = DateTime.MinValue;
			CalculationGantTimeCargo timeInterval = _globalData.BeregningsskjemaListe[schemaNumber].CalculationTimes.FirstOrDefault(x => x.TimeType.BerTidsTyperNr == 100);
			if (timeInterval != null)
			{
				absenceZoneEnd = dateForSchema.ReplaceTime(timeInterval.EndTime);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Finds the start and end of the absence zone in the attendance or production schema, in minutes.
		/// </summary>
		/// <param name="productionCalculation"></param>
		/// <param name="absenceZoneStart">Hours and minutes of absence zone start</param>
		/// <param name="absenceZoneEnd">Hours and minutes of absence zone end</param>
		private void GetAbsenceZoneStartAndEndInMinutes(bool productionCalculation, out int absenceZoneStart, out int absenceZoneEnd)
		{
			absenceZoneStart = 0;
			absenceZoneEnd = 0;

			BerBeregningCargoList schemeRows = this._musteringSchemeCustomizedByRegistrations;
			
			if (productionCalculation)
			{
				schemeRows = this._productionSchemeCustomizedByRegistrations;
			}

			// With no absence-zone row both values stay 0.
			BerBeregningCargo absenceZoneFirst = schemeRows.FirstOrDefault(x => x.FravaerSone == 1);
			if (absenceZoneFirst != null)
			{
				absenceZoneStart = absenceZoneFirst.FraMinutter;
				BerBeregningCargo absenceZoneLast = schemeRows.Where(x => x.FravaerSone == 1).LastOrDefault();
				if (absenceZoneLast != null)
				{
					absenceZoneEnd = absenceZoneLast.TilMinutter;
				}
			}
		}

		/// <summary>
		/// Finds the start and end of the core time in the attendance schema.
		/// </summary>
		/// <param name="coreTimeStart"></param>
		/// <param name="coreTimeEnd"></param>
		private void uof_HentKtidSone(out DateTime coreTimeStart, out DateTime coreTimeEnd)
		{
			coreTimeStart = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			coreTimeEnd = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
			List<BerBeregningCargo> schemeRows = this._musteringSchemeCustomizedByRegistrations.GetAllRows();
			BerBeregningCargo firstCoreTime = schemeRows.Find(x => x.Kjernetid == 1);
			if (firstCoreTime != null)
			{
				coreTimeStart = firstCoreTime.FraKlokke;
				BerBeregningCargo lastCoreTime = schemeRows.Where(x => x.Kjernetid == 1).LastOrDefault();
				if (lastCoreTime != null)
				{
					coreTimeEnd = lastCoreTime.TilKlokke;
				}
			}
		}

		/// <summary>
		/// Fellesrutine for å legge timer tille riktig kategori.
		/// </summary>
		/// <param name="jobbNr"></param>
		/// <param name="innTid"></param>
		/// <param name="innDag"></param>
		/// <param name="antMinutter"></param>
		/// <param name="berTidsType"></param>
		/// <param name="tilleggsType"></param>
		/// <param name="kategoriNr"></param>
		/// <param name="fleksGrunnlag"></param>
		/// <param name="antall"></param>
		/// <param name="vrak"></param>
		/// <param name="tilDatotid"></param>
		/// <param name="fravSoneType"></param>
		/// <param name="fleksSone"></param>
		/// <param name="soneNr"></param>
		/// <param name="mertidSone"></param>
		/// <param name="normOverTil"></param>
		/// <param name="pauseSone"></param>
		/// <param name="tilleggDagType"></param>
		/// <returns>0 if nothing was added, otherwise 1</returns>
		private int uof_SumStempPar(long jobbNr, DateTime innTid, int innDag, int antMinutter, int berTidsType, int tilleggsType, int kategoriNr, int fleksGrunnlag, double antall, double vrak, DateTime tilDatotid, int fravSoneType, int fleksSone, int soneNr, int mertidSone, int normOverTil, int pauseSone, int tilleggDagType = int.MinValue)
		{
			// Zero minutes are skipped unless quantity and defects are still to be assigned under
			// MPS, so a pair carrying only counts is still recorded.
			if (!(this._tildeleAntVrak && this._mps) && antMinutter == 0)
			{
				return 0;
			}

			// Supplement types 40 to 49 keep the row but contribute no minutes.
			if ((tilleggsType > 39) && (tilleggsType < 50))
			{
				antMinutter = 0;
			}

			// Time types 11 to 15 never add to the flexitime basis.
			if ((berTidsType > 10) && (berTidsType < 16))
			{
				fleksGrunnlag = 0;
			}

			StempParResultatCargo rslt = _results.StemplingsParResultater.Find(x => x.JobbNr == jobbNr
				&& x.KategoriNr == kategoriNr
			    && x.StempParInntid == innTid && x.StempParStartDag == innDag);

			if (rslt != null)
			{
				rslt.StempParResResultatMin += antMinutter;

				// Hours are recomputed from the summed minutes rather than accumulated, so
				// rounding does not drift; 90 minutes gives 1.5.
				rslt.StempParResResultat = rslt.StempParResResultatMin / 60.0;
				// Quantity and defects are assigned once; clearing the flag makes later calls for
				// the same pair add minutes only.
				if (this._tildeleAntVrak)
				{
					rslt.StempParResVrak += vrak;
					rslt.StempParResAntall += antall;
					this._tildeleAntVrak = false;
				}
			}
			else
			{
				if (this._tildeleAntVrak)
				{
					this._tildeleAntVrak = false;
				}
				else
				{
					// Without the flag a new result row starts with zero quantity and defects,
					// whatever was passed in.
					antall = 0;
					vrak = 0;
				}

				StempParResultatCargo newRslt = new StempParResultatCargo(this.PositionId, this.BerDato, jobbNr, kategoriNr,
					innTid, antMinutter / 60.0, false, false, innDag, antMinutter, antall, vrak, tilDatotid);
				_results.StemplingsParResultater.Add(newRslt);
			}
			
			List<IdsStempParTempRad> temporaryRows = this._temporaryResultsList.GetAllRowsOrderedByZone();
			// Rows merge only when every zone and type attribute but the break-zone mark matches
			// (no later step reads that mark from these rows); any difference creates a separate
			// temporary row.
			int rowIndex = temporaryRows.FindIndex(x => x.JobbNr == jobbNr 
			                               && x.KategoriNr == kategoriNr 
			                               && x.BerTidsTypeNr == berTidsType 
			                               && x.TilleggsType == tilleggsType  
			                               && x.FravSone == fravSoneType 
			                               && x.FleksSoneLor == fleksSone 
			                               && x.SoneNr == soneNr 
			                               && x.MertidSone == mertidSone 
			                               && x.NormOverTil == normOverTil 
			                               && x.TilleggDagtype == tilleggDagType
			);
			
			if (rowIndex > -1)
			{
				temporaryRows[rowIndex].ResultatMin += antMinutter;
				temporaryRows[rowIndex].Resultat = temporaryRows[rowIndex].ResultatMin / 60.0;
				temporaryRows[rowIndex].FleksGrunnlag += fleksGrunnlag;
				
			}
			else
			{
				int baseResultMinutes = 0;
				// Only categories up to 20 seed the base result minutes of a new row.
				if (kategoriNr <= 20)
				{
					baseResultMinutes = antMinutter;
				}

				_temporaryResultsList.Add(new IdsStempParTempRad(jobbNr, kategoriNr, antMinutter / 60.0, antMinutter,
					berTidsType, tilleggsType, fravSoneType, fleksSone, soneNr, fleksGrunnlag, mertidSone, normOverTil,
					pauseSone, tilleggDagType, 0, baseResultMinutes, null));
			}

			return 1;
		}

		private void uof_fleksgrunnlag(CalculationFormWithRelationsCargo skjema)
		{
			if (_globalData.BerFleksitidListe[skjema.CalculationForm.BerFleksNr].FlexType == 1)
			{
				this._schemeHasFlexitimeZones = true;
				if (this._statutoryLeave)
				{
					this._schemeHasFlexitimeZones = false;
					// With statutory leave, flexitime zones are turned off and the full schema
					// working length becomes the flexitime basis.
					this._flexBasis = (int)skjema.CalculationForm.SkjemaArbLengde.TimeOfDay.TotalMinutes;
					
				}
				Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. FlexType = 1. _medFlekssoner: {this._schemeHasFlexitimeZones}. _medFastFravaer: {this._statutoryLeave}. _fleksgrunnlag: {this._flexBasis}");
			}
			else
			{
				this._schemeHasFlexitimeZones = false;
				// For partial sick leave a flex basis of -1 is kept as it is.
				if ((this._partlySick)&&(this._flexBasis == -1))
				{
					return;
				}
				if (_globalData.BerFleksitidListe[skjema.CalculationForm.BerFleksNr].FlextimeUpdate == 0)
				{
					// -1 marks that flexitime is not updated for this schema.
					this._flexBasis = -1;
					Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. FlextimeUpdate = 0. _fleksgrunnlag: {this._flexBasis}");
				}
				else
				{
					this._flexBasis = (int)skjema.CalculationForm.SkjemaArbLengde.TimeOfDay.TotalMinutes;
					Log.Debug($"PositionId: {this.PositionId} on date: {this.BerDato}. _fleksgrunnlag: {this._flexBasis}");
				}	
			}
		}

		/// <summary>
		/// Lager stemplingspar av påfølgende registreringer, knyttet til jobb, kostnadssted eller ingen av delene avhengig av jobType.
		/// </summary>
		/// <param name="jobType"></param>
		/// <param name="registrations">Expects a sorted list of registrations</param>
		private void makeRegistrationPairs(int jobType, List<BerStemplingerRad> registrations)
		{
			bool createPair = false;
			var count = registrations.Count - 1;
			long stempParJobbNr = 0;
			// The loop stops one short of the end because each step pairs a registration with the
			// one after it; zero or one registration yields no pairs.
			for (int index = 0; index < count; ++index)
			{
				//Should we pair this guys?
				if ((this._mps && ((registrations[index].StemplingsData.RegistrationQuantity > 0) || (registrations[index].StemplingsData.RegistrationDefects > 0))) || 
					!(registrations[index].StemplingsData.RegistrationTimeCountedAs == registrations[index + 1].StemplingsData.RegistrationTimeCountedAs))
				{
					switch (jobType)
					{
						case 0:
							stempParJobbNr = 0;
							if (registrations[index].StemplingsData.StempKode > 0)
							{
								createPair = true;
								break;
							}
							if (registrations[index + 1].StemplingsData.RegistrationType == "B4")
							{
								createPair = true;
								break;
							}
							createPair = false;
							break;
						case 1:
							stempParJobbNr = registrations[index].StemplingsData.RegistrationJobId;
							// A job pair needs a positive stamp code and a positive job id, except
							// that a following B4 registration still forms a pair when the job id
							// alone is positive.
							if ((registrations[index].StemplingsData.StempKode <= 0) || (stempParJobbNr <= 0L))
							{
								if (registrations[index + 1].StemplingsData.RegistrationType == "B4")
								{
									if (stempParJobbNr <= 0L)
									{
										createPair = false;
										break;
									}
									createPair = true;
									break;
								}
								createPair = false;
								break;
							}
							createPair = true;
							break;
						case -1:
							long costCenterId = registrations[index].StemplingsData.RegistrationCostCenterId;
							// Cost-centre pairs are keyed by the negated cost-centre id, so a cost
							// centre of 12 gives job number -12; this keeps them apart from job
							// pairs (positive) and plain pairs (zero).
							stempParJobbNr = costCenterId * -1;
							if ((registrations[index].StemplingsData.StempKode <= 0) || (costCenterId <= 0))
							{
								if (registrations[index + 1].StemplingsData.RegistrationType == "B4")
								{
									if (costCenterId <= 0)
									{
										createPair = false;
										break;
									}
									createPair = true;
									break;
								}
								createPair = false;
								break;
							}
							createPair = true;
							break;
					}
					// The end must be strictly after the start, so zero-length or reversed
					// intervals are dropped even when pairing was chosen.
					if (createPair && registrations[index + 1].StemplingsData.RegistrationTimeCountedAs > registrations[index].StemplingsData.RegistrationTimeCountedAs)
					{
						int startDagType = 0;
						// Day type 1 marks a time whose date falls after the calculation date, as
						// for a shift running past midnight.
						if (registrations[index].StemplingsData.RegistrationTimeCountedAs.Date > BerDato)
						{
							startDagType = 1;
						}
						int sluttDagType = 0;
						if (registrations[index+1].StemplingsData.RegistrationTimeCountedAs.Date > BerDato)
						{
							sluttDagType = 1;
						}
						StempParCargo stempParCargo = new StempParCargo(PositionId, BerDato, stempParJobbNr, registrations[index].StemplingsData.RegistrationTimeCountedAs, startDagType, 0, registrations[index + 1].StemplingsData.RegistrationTimeCountedAs, 0, sluttDagType, 0.0, 0.0);
						// Mode 0 pairs are the mustering pairs that ue_stemp_par_res_monst selects.
						if (jobType == 0) stempParCargo.RecordType = "MN";
						if (registrations[index].StemplingsData.RegistrationType != "FH")
						{
							if (registrations[index].StemplingsData.RegistrationQuantity > 0)
							{
								stempParCargo.StempParAntall = registrations[index].StemplingsData.RegistrationQuantity;
							}
							if (registrations[index].StemplingsData.RegistrationDefects > 0)
							{
								stempParCargo.StempParVrak = registrations[index].StemplingsData.RegistrationDefects;
							}
						}
						else if (index > 0 && registrations[index - 1].StemplingsData.RegistrationTimeCountedAs == registrations[index].StemplingsData.RegistrationTimeCountedAs)
						{
							stempParCargo.StempParAntall = registrations[index].StemplingsData.RegistrationQuantity;
							stempParCargo.StempParVrak = registrations[index].StemplingsData.RegistrationDefects;
						}
						// Quantity and defects on an FH end registration are added to the pair
						// ending there.
						if (registrations[index + 1].StemplingsData.RegistrationType == "FH")
						{
							stempParCargo.StempParAntall = stempParCargo.StempParAntall + registrations[index + 1].StemplingsData.RegistrationQuantity;
							stempParCargo.StempParVrak = stempParCargo.StempParVrak + registrations[index + 1].StemplingsData.RegistrationDefects;
						}
						_registrationPairList.Add(stempParCargo);
						this._results.StemplingsPar.Add(stempParCargo);
					}
				}
			}

		}
	}
}
