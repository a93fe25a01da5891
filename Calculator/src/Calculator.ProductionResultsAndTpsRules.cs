/*
 * Books production and absence minutes from registration pairs onto jobs, splits one stretch of
 * worked time across several jobs, turns job results into MPS entries, applies pause-cutting
 * extras to scheme rows, and runs the end-of-day rules on temporary results. Most methods read and
 * change shared instance state rather than returning values. multipleJobRegistrations appends new
 * pairs to _registrationPairList and _results.StemplingsPar, which is the list
 * ue_stemp_par_res_prod reads. generateMPSResults reads _results.StemplingsParResultater. The rule
 * methods change _temporaryResultsList rows in place. Absence results are stored under the absence
 * code plus 1000, so code 5 is found as category 1005.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using log4net;
using System.Linq.Dynamic.Core;
using Calmeria.Cargo.Ansatt;
using System.Data.Common;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Mps;
using SupportLibrary.Extensions;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Calculator
{
	public partial class Calculator
	{   
		#region ue_stemp_par_res_prod
        /// <summary>
        /// For each registration pair, this collects the production scheme rows that fall inside
        /// the pair and books them through uof_SumStempPar. A worked row (StempKode 1) books Norm
        /// under category 1 and Ot under any other category. An absence row books FravProd under
        /// its absence category, and it can also book normal or overtime minutes. Each row then
        /// passes its zone's extras, which are taken from _productionSchemeExtrasList.
        /// </summary>
        private void ue_stemp_par_res_prod()
		{
			if (_noRegistrationsAndNoAbsence)
			{
				return;
			}
		
			// Only pairs tied to a real job are booked. Pairs with job number 0 or a negative one
			// are skipped here.
			List<StempParCargo> rader = _registrationPairList.FindAll(x => x.JobbNr > 0);

			if (!rader.Any())
			{
				return;
			}

			List<BerBeregningCargo> berRader = _productionSchemeCustomizedByRegistrations.GetAllRows();

			foreach (StempParCargo registrationPair in rader)
			{
				long jobId = registrationPair.JobbNr;
				double producedItems = registrationPair.StempParAntall;
				double defects = registrationPair.StempParVrak;

				// The flag is shared state. It is reset for each pair so that a value from the
				// previous pair does not carry over to this one.
				_tildeleAntVrak = false;

				if (producedItems > 0 || defects > 0)
				{
					_tildeleAntVrak = true;
				}

				DateTime startTime = registrationPair.StempParInntid;
				int pairStartDay = registrationPair.StempParStartDag;

				// Only the row filter uses these adjusted times. startTime and endTime, which are
				// passed to the booking calls, keep the raw pair times.
				DateTime registrationPairStartTime = RemoveSecondsFromDateTime(registrationPair.StempParInntid);
				DateTime registrationPairEndTime = RemoveSecondsFromDateTime(registrationPair.StempParUttid);

				// A row must lie wholly inside the pair to be selected. For a pair from 07:00 to
				// 15:30, a row from 15:00 to 16:00 is left out.
				IEnumerable<BerBeregningCargo> raderBerBerProd = berRader.Where(x => x.FraKlokke >= registrationPairStartTime && x.TilKlokke <= registrationPairEndTime);

				DateTime endTime = registrationPair.StempParUttid;

				foreach (BerBeregningCargo row in raderBerBerProd)
				{
					if (row.StempKode == 1)
					{
						// Only category-1 worked rows carry the pair's produced and defect counts.
						// Every other booking in this loop passes 0 for both.
						if (row.KategoriNr == 1)
						{
							uof_SumStempPar(jobId, startTime, pairStartDay, row.Norm, row.BerTidsTypeNr, 0, row.KategoriNr, 0, producedItems, defects, endTime, 
								row.ForEtterFravaerSone, row.FleksSoneLor, row.SoneNr, row.MertidSone, row.NormOverTil, row.PauseSone);
						}
						else
						{
							uof_SumStempPar(jobId, startTime, pairStartDay, row.Ot, row.BerTidsTypeNr, 0, row.KategoriNr, 0, 0, 0, endTime, 
								row.ForEtterFravaerSone, row.FleksSoneLor, row.SoneNr, row.MertidSone, row.NormOverTil, row.PauseSone);
						}
					}

					if (row.StempKode > 1)
					{
						// The absence category is booked for every absence row, even when FravProd
						// is 0.
						uof_SumStempPar(jobId, startTime, pairStartDay, row.FravProd, row.BerTidsTypeNr, 0, row.FravKategoriNr, 0, 0, 0, endTime, 
							row.ForEtterFravaerSone, row.FleksSoneLor, row.SoneNr, row.MertidSone, row.NormOverTil, row.PauseSone);

						if (row.ONorm == 1)
						{
							// Time types 1 and 20 with the ONorm flag also book the row's Norm
							// minutes, but only when some absence production exists.
							if (row.BerTidsTypeNr == 1 || row.BerTidsTypeNr == 20)
							{
								if (row.FravProd > 0)
								{
									uof_SumStempPar(jobId, startTime, pairStartDay, row.Norm, row.BerTidsTypeNr, 0, row.KategoriNr, 0, 0, 0, endTime,
										row.ForEtterFravaerSone, row.FleksSoneLor, row.SoneNr, row.MertidSone, row.NormOverTil, row.PauseSone);
								}
							}
						}

						// Overtime is booked as well for rows with the OOt flag and a time type
						// from 11 to 15, again only when FravProd is positive.
						if (row.OOt == 1 && row.BerTidsTypeNr > 10 && row.BerTidsTypeNr < 16)
						{
							if (row.FravProd > 0)
							{
								uof_SumStempPar(jobId, startTime, pairStartDay, row.Ot, row.BerTidsTypeNr, 0, row.KategoriNr, 0, 0, 0, endTime, 
									row.ForEtterFravaerSone, row.FleksSoneLor, row.SoneNr, row.MertidSone, row.NormOverTil, row.PauseSone);
							}
						}
					}

					int rowSonenr = row.SoneNr;

				// This loop runs once for every scheme row. Each extra in the list applies only to
				// rows in its own time zone.
				foreach (CalculationZoneCargo extraRow in _productionSchemeExtrasList)
				{
					int extraResult = 0;
					int kategoriTilUd = 0;
					if (extraRow.SkTidssoneNr == rowSonenr)
					{
						bool reguler = true;

						// An absence row with no absence production gets no extra.
						if (row.StempKode > 1 && row.FravProd == 0)
						{
							reguler = false;
						}

						if (reguler)
						{
							extraResult = row.Till;

							// Replacing extras use the replacement category, and a negative value
							// there becomes 0. Other extras use the scheme's own category.
							if (row.ErstattTillegg == 1)
							{
								kategoriTilUd = extraRow.ErstattKategoriNr;

								if (kategoriTilUd < 0)
								{
									kategoriTilUd = 0;
								}
							}
							else
							{
								kategoriTilUd = extraRow.SkKategori;
							}

							// When the category is 0, nothing is booked. This covers a clamped
							// replacement category as well as a zero SkKategori.
							if (kategoriTilUd > 0)
							{
								// Extras are booked with time type 0 and the extra's type and day
								// type, and the row's Till value is the amount.
								uof_SumStempPar(jobId, startTime, pairStartDay, extraResult, 0, extraRow.SkTillTypeNr, kategoriTilUd, 0, 0, 0, endTime,
									row.ForEtterFravaerSone, row.FleksSoneLor, row.SoneNr, row.MertidSone, row.NormOverTil, row.PauseSone, extraRow.SkDagtype);
							}
						}
					}
				}
			}
		}
	}
#endregion

	#region generateMPSResults
	/// <summary>
	/// Runs only when both MPS and summed-time MPS are enabled. Each result with a positive job
	/// number, taken in order of in-time, becomes one untransferred MpsCargo with status 0 in
	/// _results.MpsEntries. Employee and position ids come from _positionData and are the same for
	/// every entry.
	/// </summary>
	private void generateMPSResults()
		{
			if (_mps && _mpsSumTid)
			{
				List<StempParResultatCargo> results = _results.StemplingsParResultater.FindAll(x => x.JobbNr > 0).OrderBy(x => x.StempParInntid).ToList();

				foreach (StempParResultatCargo registrationResult in results)
				{
					{
						MpsCargo mpsCargo = new MpsCargo()
						{
							Category = registrationResult.KategoriNr,
							Created = DateTime.Today,
							Date = BerDato,
							Defects = registrationResult.StempParResVrak,
							Ended = registrationResult.StempParTilDatoTid,
							JobId = registrationResult.JobbNr,
							NegativeSent = false,
							PositionId = registrationResult.AnsattNr,
							ExternalEmployeeId = _positionData.Employee.ExternalEmployeeId,
							ExternalPositionId = _positionData.Position.ExternalPositionId,
							CorrelationId = _positionData.Position.CorrelationId,
							Quantity = registrationResult.StempParResAntall,
							Result = Math.Round(registrationResult.StempParResResultat, 2, MidpointRounding.AwayFromZero),
							Started = registrationResult.StempParInntid,
							Status = 0,
							Transferred = false
						};

						_results.MpsEntries.Add(mpsCargo);
					}
				}
			}
		}


		#endregion
		#region multipleJobRegistrations
		/// <summary>
		/// Finds FB, FD and FE registrations that have no job id and an overtime-code type of 0,
		/// and sorts them by time. An FB or FD that follows straight after an FE closes a pair. The
		/// worked minutes of that pair are split over every job registered under the closing
		/// registration's sequence number.
		/// </summary>
		private void multipleJobRegistrations()
		{
			List<BerStemplingerRad> rader = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => 
                (x.StemplingsData.RegistrationType == "FB" || x.StemplingsData.RegistrationType == "FD" || x.StemplingsData.RegistrationType == "FE")
				&& x.OtKodeInfo.TypeKode == 0 
                && x.StemplingsData.RegistrationJobId == long.MinValue).OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();

			List<Calmeria.Cargo.Registrering.RegistrationJobCargo> registrationJobs;

			// At least two registrations are needed to form a pair.
			if (!rader.Any() || rader.Count <= 1)
			{
				return;
			}
			
			// The loop starts at 1 so that rader[i-1], the opening FE, always exists.
			for (int i = 1; i < rader.Count; i++)
			{
				if (rader[i].StemplingsData.RegistrationType == "FB" || rader[i].StemplingsData.RegistrationType == "FD")
				{
					if (rader[i-1].StemplingsData.RegistrationType == "FE")
					{
						_positionData.MultipleJobRegistrationJobs.TryGetValue(rader[i].StemplingsData.Sekvensnummer, out registrationJobs);
						
						if (registrationJobs.Any())
						{
							int pairStartDay;
							StempParCargo SPcargo;

							createRegistrationPairCargoForTheJob(rader, i, out pairStartDay, out SPcargo);
							
							int fromMinutes = SPcargo.FraMinutter;
							int toMinutes = SPcargo.TilMinutter;

							List<BerBeregningCargo> raderBerBerProd;
							bool withinSameMinute = false;

							// When the pair starts and ends in the same minute, only rows starting
							// in that minute are used, and the minutes worked come out as 0.
							if (fromMinutes == toMinutes)
							{
								withinSameMinute = true;
								raderBerBerProd = _productionSchemeCustomizedByRegistrations.GetAllRows().FindAll(x => x.FraMinutter == (fromMinutes));
							}
							else
							{
								raderBerBerProd = _productionSchemeCustomizedByRegistrations.GetAllRows().FindAll(x => x.FraMinutter >= (fromMinutes) && x.TilMinutter <= (toMinutes));
							}
							
							DateTime endTime = SPcargo.StempParUttid;
							
							int numberOfMinutesWorked = findNumberOfMinutesWorked(raderBerBerProd, withinSameMinute);

							double sumItems;
							int resultWhenNoItems;
							bool noItems;
							findTotalOfItemsProducedAndResultWhenNoItems(registrationJobs, numberOfMinutesWorked, out sumItems, out resultWhenNoItems, out noItems);

							for (int j = 0; j < registrationJobs.Count; j++)
							{
								// Each job gets its own deep copy of the pair, so setting JobbNr
								// on one copy leaves the others and SPcargo unchanged.
								StempParCargo registrationPair = ObjectExtensions.DeepCopy<StempParCargo>(SPcargo);
								registrationPair.JobbNr = registrationJobs[j].JobNr;
								_registrationPairList.Add(registrationPair);
								_results.StemplingsPar.Add(registrationPair);

								int timeUsedForJob = 0;

								if (noItems)
								{
									timeUsedForJob = resultWhenNoItems;
								}
								else
								{
									// Minutes are split in proportion to each job's items,
									// succeeded plus failed, and truncated. With 120 minutes and
									// jobs of 30 and 10 items, this gives 90 and 30. With three
									// 1-item jobs and 100 minutes, each gets 33, so the total is
									// 99.
									timeUsedForJob = (int)((registrationJobs[j].ItemsSucceeded + registrationJobs[j].ItemsFailed) / sumItems * numberOfMinutesWorked);
								}

								_tildeleAntVrak = true;
								// The booking starts at the FE's counted time and uses category 1.
								// Zone, extra-time zone, norm-over and pause zone come from the
								// first matching scheme row, and they are 0 when no row matched.
								uof_SumStempPar(registrationJobs[j].JobNr, rader[i-1].StemplingsData.RegistrationTimeCountedAs, pairStartDay, timeUsedForJob, 0, 0, 1, 0, 
									registrationJobs[j].ItemsSucceeded, registrationJobs[j].ItemsFailed, endTime, 0, 0, raderBerBerProd.Select(x => x.SoneNr).FirstOrDefault(), 
									raderBerBerProd.Select(x => x.MertidSone).FirstOrDefault(), raderBerBerProd.Select(x => x.NormOverTil).FirstOrDefault(), raderBerBerProd.Select(x => x.PauseSone).FirstOrDefault());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the pair from the opening registration at i-1 to the closing one at i. The start
		/// day and stop day are 1 when that registration's counted date falls after BerDato. The
		/// job id starts at Int64.MinValue, and the caller replaces it on each copy.
		/// </summary>
		private void createRegistrationPairCargoForTheJob(List<BerStemplingerRad> registrations, int i, out int pairStartDay, out StempParCargo SPcargo)
		{
			pairStartDay = 0;
			if (registrations[i-1].StemplingsData.RegistrationTimeCountedAs.Date > BerDato)
			{
				pairStartDay = 1;
			}

			int stopDay = 0;
			if (registrations[i].StemplingsData.RegistrationTimeCountedAs.Date > BerDato)
			{
				stopDay = 1;
			}
			long registrationJobId = Int64.MinValue;
			SPcargo = new StempParCargo(PositionId, BerDato, registrationJobId, registrations[i-1].StemplingsData.RegistrationTimeCountedAs, pairStartDay,
				0, registrations[i].StemplingsData.RegistrationTimeCountedAs, 0, stopDay, 0, 0);
		}

		/// <summary>
		/// Adds up succeeded and failed items over all jobs. When the total is 0, the minutes are
		/// shared equally with integer division, so 100 minutes over 3 jobs gives 33 each. The
		/// caller only calls this with a non-empty list, so the divisor is never zero.
		/// </summary>
		private static void findTotalOfItemsProducedAndResultWhenNoItems(List<RegistrationJobCargo> jobs, int resultMinutes, out double sumItems, out int resultWhenNoItems,
			out bool noItems)
		{
			double sumItemsSucceded = jobs.Sum(x => x.ItemsSucceeded);
			double sumItemsFailed = jobs.Sum(x => x.ItemsFailed);

			sumItems = sumItemsSucceded + sumItemsFailed;
			resultWhenNoItems = 0;
			noItems = false;

			if (sumItems == 0)
			{
				noItems = true;
				resultWhenNoItems = resultMinutes / jobs.Count;
			}
		}

		/// <summary>
		/// Sums worked minutes the same way ue_stemp_par_res_prod books worked rows: Norm for
		/// category 1 and Ot for other categories. Only StempKode 1 rows count, and a same-minute
		/// pair gives 0.
		/// </summary>
		private static int findNumberOfMinutesWorked(List<BerBeregningCargo> raderBerBerProd, bool withinSameMinute)
		{
			int numberOfMinutesWorked = 0;
			if (!withinSameMinute)
			{
				foreach (BerBeregningCargo row in raderBerBerProd)
				{
					if (row.StempKode == 1)
					{
						if (row.KategoriNr == 1)
						{
							numberOfMinutesWorked += row.Norm;
						}
						else
						{
							numberOfMinutesWorked += row.Ot;
						}
					}
				}
			}

			return numberOfMinutesWorked;
		}

		#endregion
		#region ue_tillegg_pause
		/// <summary>
		/// Applies pause extras of types 40 to 49 to the muster scheme, or to the production scheme
		/// when prodberegning is set. An extra takes effect only if the window's SumTid plus the
		/// amount from the previous extra reaches its clock threshold. Types 40 to 44 set a
		/// negative pause, and types 45 to 49 add to the existing pause.
		/// </summary>
		private void ue_tillegg_pause(bool prodberegning)
		{
			if (_noRegistrationsAndNoAbsence)
			{
				return;
			}

			List<Calmeria.Cargo.CalculationExtraCargo> tillegg = _calculationExtraList;
			BerBeregningCargoList raderBerBerekning = _musteringSchemeCustomizedByRegistrations;

			if (prodberegning)
			{
				tillegg = _calculationExtraListProd;
				raderBerBerekning = _productionSchemeCustomizedByRegistrations;
			}

			if (tillegg.Count < 1)
			{
				return;
			}

			var aqa = tillegg.Where(x => x.BerTillTyperNr > 39 && x.BerTillTyperNr < 50);

			int extraCutByClock = 0;

			if (aqa.Any())
			{
				Log.Debug(string.Format("PositionId: {0} on date: {1}. Extras 40-49 found in schema", PositionId, BerDato));

				foreach (Calmeria.Cargo.CalculationExtraCargo extra in aqa)
				{
					DateTime timeFrom;
					DateTime timeTo; 

					// Both parameters are in hours, so a value of 0.5 becomes 30 minutes.
					int cutByClockMinutes = (int)Math.Round(extra.BerTillParam1 * 60, 0, MidpointRounding.AwayFromZero);
					int cutByBreakMinutes = (int)Math.Round(extra.BerTillParam2 * 60, 0, MidpointRounding.AwayFromZero);

					if (cutByBreakMinutes != 0)
					{
						int tempAmountWhenRemove = cutByBreakMinutes;
						bool remove = false;
						if (extra.BerTillTyperNr > 39 && extra.BerTillTyperNr < 45)
						{
							remove = true;
						}

						timeFrom = extra.BerTillFraKlokke1;
						timeTo = extra.BerTillTilKlokke1;

						// The window stretches to the second clock range when that range starts
						// exactly where the first one ends.
						if (extra.BerTillFraKlokke2 == timeTo)
						{
							timeTo = extra.BerTillTilKlokke2;
						}

						var aqb = raderBerBerekning.Where(x => x.FraKlokke >= timeFrom && x.TilKlokke <= timeTo);

						if (aqb.Any())
						{
							if (aqb.Sum(x => x.SumTid) + extraCutByClock >= cutByClockMinutes)
							{
								foreach (Calmeria.Cargo.Beregning.BerBeregningCargo row in aqb)
								{
									// Skoft rows and rows with no time are skipped. They take none
									// of the pause.
									if (row.Skoft != 1)
									{
										if (row.Tid != 0)
										{
											int timeToChange = row.Tid;

											// The pause is taken from rows in turn until it is
											// used up. With 30 minutes to cut and rows of 20 and
											// 15 minutes, the first row gets -20 and the second
											// gets -10, and then the loop stops. The remove branch
											// overwrites Pause instead of adding to it.
											if (row.Tid >= cutByBreakMinutes)
											{
												if (remove)
												{
													row.Pause = 0 - cutByBreakMinutes; 
												}
												else
												{
													int pauseHolder = row.Pause;
													// int.MinValue in Pause is treated as no pause, so
													// the added minutes start from 0.
													if (pauseHolder == int.MinValue)
													{
														pauseHolder = 0;
													}
													
													row.Pause = pauseHolder + cutByBreakMinutes;
												}

												cutByBreakMinutes = 0;
												break;
											}
											else
											{
												if (remove)
												{
													row.Pause = 0 - row.Tid; 
												}
												else
												{
													int pauseHolder = row.Pause;
													if (pauseHolder == int.MinValue)
													{
														pauseHolder = 0;
													}
													
													row.Pause = pauseHolder + row.Tid;
												}

												cutByBreakMinutes = cutByBreakMinutes - timeToChange;
											}
										}
									}
								}

								// Only the muster calculation records a result, and that result is
								// the minutes actually placed. If 30 were wanted but the rows held
								// only 20, the result is 20. That value becomes extraCutByClock
								// for the next extra's threshold check.
								if (!prodberegning)
								{
									BreakExtraResult breakExtraResult = new BreakExtraResult()
									{
										ExtraCategory = extra.KategoriNr
									};

									if (cutByBreakMinutes == 0)
									{
										breakExtraResult.Result = tempAmountWhenRemove;
									}
									else
									{
										breakExtraResult.Result = (tempAmountWhenRemove - cutByBreakMinutes);
									}
							
									extraCutByClock = breakExtraResult.Result;

									_breakExtraResultList.Add(breakExtraResult);
								}
							}
						}
					}
				}
			}
		}

		#endregion

		#region ue_tps_regler
		/// <summary>
		/// When the date is fully calculated, this runs the temporary-result rules in a fixed
		/// order: scheme extras, statutory-leave extras, overtime, flex zones and then skoft
		/// trimming. The help-category sick-leave handling follows, and extras are reduced last.
		/// </summary>
		private void ue_tps_regler()
		{
			bool existTillleggstype = false;

			if (_completelyCalculateThisDate)
			{
				var temporaryResultRows = _temporaryResultsList.GetAllRowsOrderedByZone();

				// With no temporary rows, only flex zones and the help category run. Returning
				// here skips the help-category block below, so uof_hjelpeKategori is not called a
				// second time.
				if (temporaryResultRows.Count < 1)
				{
					if (_schemeHasFlexitimeZones)
					{
						ue_flekssoner();
					}
					
					if (_usesSickleaveHelpCategories)
					{
						int helpCategory;
						uof_hjelpeKategori(out helpCategory);
					}

					return;
				}

				bool existTidstype = false;

				if (temporaryResultRows.Find(x => x.TilleggsType > 0) != null)
				{
					existTillleggstype = true;
				}

				// Overtime rules run only when some row has time type 11 to 14 or 25.
				if (temporaryResultRows.Find(x => (x.BerTidsTypeNr >= 11 && x.BerTidsTypeNr <= 14) || x.BerTidsTypeNr == 25) != null)
				{
					existTidstype = true;
				}

				if (existTillleggstype)
				{
					HandleSchemeExtras();
				}

				if (_statutoryLeave)
				{
					HandleFixedAbsenceExtras();
				}

				if (existTidstype)
				{
					uof_TpsOt();	
				}

				if (_schemeHasFlexitimeZones)
				{
					ue_flekssoner();
				}

				removeSkoftIfEnoughNormalTime();
			}

			int tempKategoriNr = 0;

			if (_usesSickleaveHelpCategories && uof_hjelpeKategori(out tempKategoriNr))
			{
				// The employer period is replaced by the treatment-day period when the help
				// category is the treatment-days code and the day has only treatment days.
				int employerPeriod = GetEmployerPeriod();

				if (tempKategoriNr == _treatmentDaysCode && _onlyTreatmentDays)
				{
					employerPeriod = CalculatorConstants.TreatmentDayPeriod;
				}

				if (_sickDayNumber <= employerPeriod && !_employerPeriodeEnded)
				{
					if (_usesHelpCategoryForInsideEmployerPeriod)
					{
						CreateEntiresForHelpCategoriesInStempParTemp(CalculatorConstants.Category70_InsideEmployerPeriod);
					}
				}
				else
				{
					if(_usesHelpCategoryForOutsideEmployerPeriod)
					{
						CreateEntiresForHelpCategoriesInStempParTemp(CalculatorConstants.Category71_OutsideEmployerPeriod);
					}
				}

				// Reaching the last treatment day marks the employer period as ended. Later calls
				// on this instance then take the outside-period branch.
				if (tempKategoriNr == _treatmentDaysCode && _onlyTreatmentDays)
				{
					if (_sickDayNumber == CalculatorConstants.TreatmentDayPeriod)
					{
						_employerPeriodeEnded = true;
					}
				}
			}

			// existTillleggstype can only become true inside the full-calculation block, so extras
			// are reduced only after that block found an extra row.
			if (existTillleggstype)
			{
				uof_reduserTillegg();
			}
		}

		/// <summary>
		/// Clears or trims skoft absence once productive normal time covers the working day. Any
		/// minutes removed from a skoft row move to its deduction category row with job 0, when one
		/// exists. Rows are split by job number into plain rows (0), cost-centre rows (below 0) and
		/// production rows (above 0).
		/// </summary>
		private void removeSkoftIfEnoughNormalTime()
		{
			int skoftKode = _wageGroup.FravaerskodeNrSkoft;
			// A negative skoft code is clamped to 0 before it is used as an index.
			if (skoftKode < 0)
			{
				skoftKode = 0;
			}

			FravaerskodeCargo skoftKategori = _globalData.FravaerskodeListe[skoftKode];

			List<IdsStempParTempRad> raderIdsStempParTemp = _temporaryResultsList.GetAllRowsOrderedByZone();

			bool recalculationForFulltimeSickTemporaryFlex = false;

			// For temporary flex with flex category 65, every skoft row and every matching
			// deduction row is zeroed, and the trimming below is skipped.
			if (_usesTemporaryFlex && _flexCategory == 65)
			{
				bool existTrekkFraKategori = false;
				int trekkKode = Int32.MinValue;

				if (skoftKategori.TrekkKategoriNr > 0)
				{
					existTrekkFraKategori = true;
					trekkKode = skoftKategori.TrekkKategoriNr;
				}

				foreach (IdsStempParTempRad raderStrt in _temporaryResultsList)
				{
					if (raderStrt.KategoriNr == skoftKode + 1000)
					{
						raderStrt.Resultat = 0;
						raderStrt.ResultatMin = 0;

						if (existTrekkFraKategori)
						{
							List<IdsStempParTempRad> jobb = _temporaryResultsList.Where(x => x.JobbNr == 0 && x.KategoriNr == trekkKode ).ToList();

							foreach (IdsStempParTempRad raderTrekk in jobb)
							{
								raderTrekk.Resultat = 0;
								raderTrekk.ResultatMin = 0;
							}
						}
					}
				}

				recalculationForFulltimeSickTemporaryFlex = true;
			}

			if (!recalculationForFulltimeSickTemporaryFlex)
			{
				List<IdsStempParTempRad> raderStrt = null;
				List<IdsStempParTempRad> raderKs = null;
				List<IdsStempParTempRad> raderOrd = null;

				int partlySickCategoryCode = 0;
				int countedProductiveNormalTime = 0;

				if (_partlySickAbsenceCode == null)
				{
					raderStrt = _temporaryResultsList.Where(x => x.JobbNr == 0 && x.KategoriNr == skoftKode + 1000).ToList();
					raderKs = _temporaryResultsList.Where(x => x.JobbNr < 0 && x.KategoriNr == skoftKode + 1000).ToList();
					raderOrd = _temporaryResultsList.Where(x => x.JobbNr > 0 && x.KategoriNr == skoftKode + 1000).ToList();
				}
				else
				{
					raderStrt = _temporaryResultsList.Where(x => x.JobbNr == 0 && (x.KategoriNr == skoftKode + 1000 ||
						x.KategoriNr == _partlySickAbsenceCode.FravaerskodeNr + 1000)).ToList();
					raderKs = _temporaryResultsList.Where(x => x.JobbNr < 0 && (x.KategoriNr == skoftKode + 1000 ||
						x.KategoriNr == _partlySickAbsenceCode.FravaerskodeNr + 1000)).ToList();
					raderOrd = _temporaryResultsList.Where(x => x.JobbNr > 0 && (x.KategoriNr == skoftKode + 1000 ||
						x.KategoriNr == _partlySickAbsenceCode.FravaerskodeNr + 1000)).ToList();

					partlySickCategoryCode = _partlySickAbsenceCode.FravaerskodeNr;
				}

				// Trimming is skipped only when a partly-sick code exists and the person is
				// full-time sick.
				if ((partlySickCategoryCode > 0 && !_isFullTimeSick) || partlySickCategoryCode == 0)
				{
					if (raderStrt != null)
					{
						foreach (IdsStempParTempRad row in raderIdsStempParTemp)
						{
							if (row.KategoriNr == 1)
							{
								if (row.JobbNr == 0)
								{
									countedProductiveNormalTime += row.ResultatMin; ;
								}
							}

							// Other absence rows count as productive time unless they are skoft,
							// partly sick or the normal-time break code, or their absence code
							// updates normal time.
							if (row.KategoriNr > 1000 && row.KategoriNr < 2000)
							{
								if (row.JobbNr == 0)
								{
									int tmpBreakCategory = (row.KategoriNr - 1000);
									
									int normaltimeBreak = GetBreakCode(false);
									if (tmpBreakCategory != skoftKode 
										&& tmpBreakCategory != partlySickCategoryCode 
										&& tmpBreakCategory != normaltimeBreak
										&& _globalData.FravaerskodeListe[tmpBreakCategory].OppdaterNormaltid == 0)
									{
										countedProductiveNormalTime += row.ResultatMin;
									}
								}
							}
						}

						// When productive time alone fills the working day, every skoft row is
						// zeroed, and so are the cost-centre and production rows when those
						// features are in use.
						if (countedProductiveNormalTime >= _workingTimeLength)
						{
							foreach (IdsStempParTempRad row in raderStrt)
							{
								FravaerskodeCargo breakCategory = null;

								int trekkKode = 0;
								int howManyMinutesToRemove = 0;

								if (partlySickCategoryCode != 0)
								{
									breakCategory = _globalData.FravaerskodeListe[row.KategoriNr - 1000];
								}
								else
								{
									breakCategory = _absenteeismAbsenceCode;
								}
								
								bool existTrekkFraKategori = false;

								if (breakCategory.TrekkKategoriNr > 0)
								{
									existTrekkFraKategori = true;
									trekkKode = breakCategory.TrekkKategoriNr;
									howManyMinutesToRemove = row.ResultatMin;
								}

								row.Resultat = 0;
								row.ResultatMin = 0;

								if (existTrekkFraKategori)
								{
									IdsStempParTempRad rad = _temporaryResultsList.FirstOrDefault(x => x.JobbNr == 0 && x.KategoriNr == trekkKode);

									if (rad != null)
									{
										rad.ResultatMin = rad.ResultatMin + howManyMinutesToRemove;
										// Resultat is kept in hours, derived from minutes, so 90
										// minutes becomes 1.5.
										rad.Resultat = rad.ResultatMin / 60.00;
									}
								}
							}

							if (_usesCostCenter)
							{
								foreach (IdsStempParTempRad row in raderKs)
								{
									row.Resultat = 0;
									row.ResultatMin = 0;
								}
							}

							if (_usesProduction)
							{
								foreach (IdsStempParTempRad row in raderOrd)
								{
									row.Resultat = 0;
									row.ResultatMin = 0;
								}
							}
						}
						else
						{
							int countedAbsence = 0;

							foreach (IdsStempParTempRad row in raderStrt)
							{
								if (row.KategoriNr == (skoftKode + 1000) ||
								   row.KategoriNr == (partlySickCategoryCode + 1000))
								{
									countedAbsence = countedAbsence + row.ResultatMin;
								}
							}

							if (countedAbsence > 0)
							{
								// Any counted absence sets _flexBasis to -1.
								_flexBasis = -1;
							}

							if ((countedProductiveNormalTime + countedAbsence) > _workingTimeLength)
							{
								// Only the excess over the working day is removed, taking skoft
								// rows in order. With a 450-minute working length, 400 productive
								// minutes and skoft rows of 20 and 60, the excess is 30. The first
								// row drops to 0 and the second to 50.
								int howManyMinutesToRemove = (countedProductiveNormalTime + countedAbsence) - _workingTimeLength;
								int howManyMinutesAreRevomedTemp = 0;

								foreach (IdsStempParTempRad row in raderStrt)
								{
									FravaerskodeCargo breakCategory = null;

									int trekkKode = 0;

									if (partlySickCategoryCode != 0)
									{
										breakCategory = _globalData.FravaerskodeListe[row.KategoriNr  - 1000];
									}
									else
									{
										breakCategory = _absenteeismAbsenceCode;
									}
									
									bool existTrekkFraKategori = false;

									if (breakCategory.TrekkKategoriNr > 0)
									{
										existTrekkFraKategori = true;
										trekkKode = breakCategory.TrekkKategoriNr;
									}	
									
									if (row.ResultatMin <= howManyMinutesToRemove)
									{
										howManyMinutesToRemove = howManyMinutesToRemove - row.ResultatMin;
										//Tillegges Trekkkategori
										howManyMinutesAreRevomedTemp = row.ResultatMin;
										row.Resultat = 0;
										row.ResultatMin = 0;
									}
									else
									{
										row.ResultatMin =  row.ResultatMin - howManyMinutesToRemove;
										row.Resultat = row.ResultatMin / 60.00;
										// Once the excess is used up, later rows fall into this
										// branch with 0 to remove, so they are left unchanged and
										// move nothing to the deduction row.
										howManyMinutesAreRevomedTemp = howManyMinutesToRemove;
										howManyMinutesToRemove = 0;
									}

									if (existTrekkFraKategori)
									{
										IdsStempParTempRad rad = _temporaryResultsList.FirstOrDefault(x => x.JobbNr == 0 && x.KategoriNr == trekkKode);

										if (rad != null)
										{
											rad.ResultatMin = rad.ResultatMin + howManyMinutesAreRevomedTemp;
											rad.Resultat = rad.ResultatMin / 60.00;
										}
									}
								}

								if (_usesCostCenter)
								{
									// Cost-centre rows are trimmed by the full excess again,
									// separately from the skoft rows.
									howManyMinutesToRemove = (countedProductiveNormalTime + countedAbsence) - _workingTimeLength;

									foreach (IdsStempParTempRad row in raderKs)
									{
										if (row.ResultatMin >= howManyMinutesToRemove)
										{
											row.ResultatMin =  row.ResultatMin - howManyMinutesToRemove;
											row.Resultat = row.ResultatMin / 60.00;
											break;
										}
										else
										{				
											howManyMinutesToRemove = howManyMinutesToRemove - row.ResultatMin;
											row.Resultat = 0;
											row.ResultatMin = 0;
										}
									}
								}

								if (_usesProduction)
								{
									// Production rows are trimmed by the full excess separately as
									// well.
									howManyMinutesToRemove = (countedProductiveNormalTime + countedAbsence) - _workingTimeLength;
									
									foreach (IdsStempParTempRad row in raderOrd)
									{
										if (row.ResultatMin >= howManyMinutesToRemove)
										{
											row.ResultatMin =  row.ResultatMin - howManyMinutesToRemove;
											row.Resultat = row.ResultatMin / 60.00;
											break;
										}
										else
										{
											howManyMinutesToRemove = howManyMinutesToRemove - row.ResultatMin;
											row.Resultat = 0;
											row.ResultatMin = 0;
										}
									}
								}
							}
						}
					}
				}
			}

			// Runs after the trimming, and clears negative results in the absence category whatever
			// their job number.
			fjernNegativSkoft(skoftKode + 1000);

			if (_partlySickAbsenceCode != null)
			{
				fjernNegativSkoft(_partlySickAbsenceCode.KategoriNr);
			}
		}

		/// <summary>
		/// Sets both Resultat and ResultatMin to 0 whenever either of them is negative, so the two
		/// values never disagree.
		/// </summary>
		private void fjernNegativSkoft(int skoftKategori)
		{
			var raderiStrt = _temporaryResultsList.Where(x => x.KategoriNr == skoftKategori && (x.ResultatMin < 0 || x.Resultat < 0));
			
			foreach (IdsStempParTempRad row in raderiStrt)
			{
				row.Resultat = 0;
				row.ResultatMin = 0;
			}
		}
		#endregion
	}
}
