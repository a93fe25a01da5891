/*
 * Builds the fixed, derived daily result entries and loads the calculation scheme data those steps
 * read. FixedResults sums configured categories through uof_sumKategori, posts tentative sick time
 * and net flex, and runs per-job and per-cost-center sums. It then passes holiday pay to
 * HandleHolidayPay and finally calls LeggTilSkjematidKat67. Holiday pay is posted as an absence
 * category (code plus 1000) and mirrored to a cost center as a negated job number, to a job, to
 * zone extras and to sick-leave help categories. GetSchemeInformation fills the scheme fields,
 * flags and zone-category lists (via LagBerSoneKategorier) that the holiday steps later read, so
 * it must have run for the date first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using System.Resources;

namespace Calculator
{
	public partial class Calculator
	{
		/// <summary>
		/// Returns 1 on every path; the real output is the entries written through
		/// CreateDailyResultEntry. Category sums for job 0 are written only when positive, each as
		/// hours = minutes / 60 plus the minutes: a category 99 sum of 90 minutes gives 1.5 hours
		/// and 90 minutes.
		/// </summary>
		private int FixedResults(CalculationResults results)
		{
			int	resint;

			// uof_sumKategori returns 0 when the category has no summing rules, so the entry below
			// is skipped. Job number 0 marks rows that are neither positive job numbers nor
			// negative cost-center numbers.
			resint = uof_sumKategori(99, 0);

			if (resint > 0)
			{
				CreateDailyResultEntry(0, 99, (resint/(double)60), resint, false, 0,0,false,false,int.MinValue,_results);
			}

			resint = uof_sumKategori(96, 0);

			if (resint > 0)
			{
				CreateDailyResultEntry(0, 96, (resint/(double)60), resint,false,0,0,false,false,int.MinValue,_results);
			}

			resint = uof_sumKategori(98, 0);

			if (resint > 0)
			{
				CreateDailyResultEntry(0, 98, (resint/(double)60), resint,false,0,0,false,false,int.MinValue,_results);
			}

			resint = uof_sumKategori(95, 0);

			if (resint > 0)
			{
				CreateDailyResultEntry(0, 95, (resint/(double)60), resint,false,0,0,false,false,int.MinValue,_results);
			}

			// Hvis mulig sykmelding  & dagen er en arbeidsdag
			if (_isTentativeSick)
			{
				// Posts the scheduled work length as absence category _tentativeSickCode + 1000 on
				// job 0. A day with zero work hours gets no entry, even when it is marked
				// tentatively sick.
				var workHoursLength = GetWorkHoursLenght(0);
				if (workHoursLength > 0)
				{
					CreateDailyResultEntry(0, _tentativeSickCode + 1000, workHoursLength / (double)60, workHoursLength, false, 0, 0,false,false,int.MinValue, _results);
				}
			}

			//Brutto fleks
			//Hvis fleks
			if (!_schemeHasFlexitimeZones && _flexBasis != -1)
			{
				// Den fleksTiden som er arbeidet opp til og med siste fleksgrense (summerer kategorier med 1 i kolonnen OppdaterFleks)
				var theFlexBalance = results.DagligResultat.Where(x => (x.KategoriNr == 1 && x.JobbNr == 0)).Sum(x => x.DagligResultatResultatMin);

				// Den fleksTiden som eventuelt har jobbet etter siste fleksgrense
				var flexTimeButNoLimit = 0;
				var flexTimeNormalLimit = 0;

				// Walks absence rows (categories 1000 to 1999, job 0, non-zero minutes) and maps
				// each back to its code by subtracting 1000. First throws if a code is not in
				// FravaerskodeListe. Codes that update flex without limit go to
				// flexTimeButNoLimit, and also to flexTimeNormalLimit when they update normal
				// time. Plain flex codes that don't update normal time are added straight to the
				// balance.
				foreach (var fravRow in results.DagligResultat.Where(x => (x.JobbNr == 0 && x.KategoriNr >= 1000 && x.KategoriNr < 2000 && x.DagligResultatResultatMin != 0)))
				{
					int fravkode = fravRow.KategoriNr - 1000;

					FravaerskodeCargo fravaerskode = _globalData.FravaerskodeListe.Values.First(x => x.FravaerskodeNr == fravkode);

					if (fravaerskode.OppdaterFleksUtenGrense == 1)
					{
						flexTimeButNoLimit += fravRow.DagligResultatResultatMin;

						if (fravaerskode.OppdaterNormaltid == 1)
							flexTimeNormalLimit += fravRow.DagligResultatResultatMin;
					}
					else if (fravaerskode.OppdaterFleks == 1 && fravaerskode.OppdaterNormaltid != 1)
					{
						theFlexBalance += fravRow.DagligResultatResultatMin;
					}
				}

				// Samlet fleksberegning
				var aggregatedFlex = theFlexBalance - _flexBasis;

				// Unlimited-flex absence can only pull the net flex toward zero, never past it.
				// With a basis of 450, a balance of 400 gives -50; adding 60 unlimited and 0
				// normal-limited minutes makes it 10, which is clamped to 0. A balance of 480
				// gives 30; subtracting 60 normal-limited minutes makes it -30, which is clamped
				// to 0.
				if (flexTimeButNoLimit > 0)
				{
					// Overskudd
					if (aggregatedFlex < 0)
					{
						// Korrigering av fleksberegning hvis mindre enn normaltid
						aggregatedFlex = aggregatedFlex + flexTimeButNoLimit - flexTimeNormalLimit;
						if (aggregatedFlex > 0) aggregatedFlex = 0;
					}
					else
					{
						// Fleks Over Grense gjelder også for falt under fleksgrense.

						aggregatedFlex = aggregatedFlex - flexTimeNormalLimit;
						if (aggregatedFlex < 0) aggregatedFlex = 0;
					}
				}

				// Written under _flexCategory. A net flex of zero writes nothing, and a negative
				// value is posted as negative minutes and hours.
				if (aggregatedFlex != 0) CreateDailyResultEntry(0, _flexCategory, aggregatedFlex / (double)60, aggregatedFlex, false, 0,0,false,false,int.MinValue,results);
			}

			// Dersom produksjon
			if (_usesProduction)
			{
				// Hvis ikke 'Avansert produksjon'
				if (_positionData.Position.DefaultJobSelectionStatus < AnsattFastJobbStatusEnum.Advanced)
				{
					// kstedProd 2 restricts these sums to positive job numbers. They run before
					// category 97 is derived from the job rows of category 98, which include any
					// rows uof_jobbSumTid has just written.
					uof_jobbSumOt(2);
					uof_jobbSumTid(2);

					var sumArbeidsdag = results.DagligResultat.Where(x => x.JobbNr > 0 && x.KategoriNr == 98).Sum(x => x.DagligResultatResultatMin);

					// Unlike the sums above, category 97 is written even when its total is 0.
					CreateDailyResultEntry(0, 97, sumArbeidsdag / (double)60, sumArbeidsdag, false, 0, 0, false, false, int.MinValue, results);

				}
			}

			// Dersom kostsenter
			if (_usesCostCenter)
			{
				// kstedProd 1 restricts the same sums to negative job numbers, which are the rows
				// that carry cost centers.
				uof_jobbSumOt(1);
				uof_jobbSumTid(1);
			}

			// Holiday pay is posted after all job and cost-center sums. Within this call, its
			// entries are therefore not part of those sums.
			HandleHolidayPay(results);

			LeggTilSkjematidKat67(_musteringSchemeNumber, results);

			return 1;
		}


		/// <summary>
		/// Acts only on holidays. The holiday amount is the time-of-day part of HelligdagVerdi in
		/// minutes, so 07:30 gives 450. Either the whole amount goes to yesterday's overriding
		/// absence code, or today's overriding deviations take percentage shares and the rest goes
		/// to the wage group's fixed holiday code.
		/// </summary>
		private void HandleHolidayPay(CalculationResults results)
		{
			if (_isHoliday)
			{
				//Fastlønnskategori tildeles
				var fixedHolidayPayAbsenceCode = _wageGroup.FravaerskodeNrHelligdag;

				var holidayPayResult = (int)_calculationSchemeContentMusteringScheme.CalculationForm.HelligdagVerdi.TimeOfDay.TotalMinutes;

				var holidayPayAbsenceCode = 0;

				// Dersom personen er syk dagen før røde dager og har dagsvis sykefravær på varsling eller sykdom, settes han syk også i røde dager
				if (_dayIsWithoutRegistrations && YesterdayEndedWithAbsenceThatSubstitutesHolidayPay(ref holidayPayAbsenceCode))
				{
					// The whole holiday amount, unchanged, goes to yesterday's code, and the fixed
					// holiday code gets nothing on this path.
					HolidayAbsenceResult(holidayPayAbsenceCode, holidayPayResult, results);
				}
				else
				{
					//Dagens fravær kan ha overstyrt hellig dag
					if (holidayPayResult > 0 && GetWorkHoursLenght(0) == 0)
					{
						// Checks the deviations active on BerDato: those that started on or before
						// it and either end on or after it or are open-ended (marked by the
						// DATETIME_MINVALUE_FOR_WINTID sentinel). Only deviations whose absence
						// code has OverstyrHellig set take a share.
						foreach (var avvikCargo in _positionData.AnsattAvvikListe.Where(x => x.FraDato <= BerDato && (x.TilDato >= BerDato || x.TilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())))
						{
							if (_globalData.FravaerskodeListe[avvikCargo.AvvikNr].OverstyrHellig == 1)
							{
								var holidayOverrideValue = avvikCargo.AvvikVerdi;

								// Each share is a percentage of what is left, not of the original
								// amount, and it truncates. For example, 450 with two 50%
								// deviations gives 225, then 112, leaving 113 for the fixed code.
								var overrideResult = (int)(holidayPayResult * holidayOverrideValue / 100);

								HolidayAbsenceResult(avvikCargo.AvvikNr, overrideResult, results);

								holidayPayResult -= overrideResult;
							}
						}
					}

					// Nothing is posted when the wage group has no fixed holiday code (0 or less)
					// or when overrides used up the whole amount.
					if (fixedHolidayPayAbsenceCode > 0 && holidayPayResult > 0)
					{
						HolidayAbsenceResult(fixedHolidayPayAbsenceCode, holidayPayResult, results);
					}
				}
			}
		}

		/// <summary>
		/// Looks up yesterday's date record, first among this calculation's results and then in the
		/// position data, and reports whether its last absence code overrides holidays. On true,
		/// absenceCode holds that code; on false, it keeps the caller's value. A missing record or
		/// an unknown code gives false.
		/// </summary>
		private bool YesterdayEndedWithAbsenceThatSubstitutesHolidayPay(ref int absenceCode)
		{
			var hasAbsence = false;

			var yesterdaysValues = _results.AnsattDatoListe.FirstOrDefault(x => x.Dato == BerDato.AddDays(-1));
			if (yesterdaysValues == null) yesterdaysValues = _positionData.AnsattDatoListe.Values.FirstOrDefault(x => x.Dato == BerDato.AddDays(-1));

			if (yesterdaysValues != null)
			{
				var yesterdaysHolidayPayOverrideCode = _globalData.FravaerskodeListe.Values.FirstOrDefault(x => x.FravaerskodeNr == yesterdaysValues.SisteFravaerKode);

				if (yesterdaysHolidayPayOverrideCode?.OverstyrHellig == 1)
				{
					absenceCode = yesterdaysHolidayPayOverrideCode.FravaerskodeNr;

					return true;
				}
			}

			return hasAbsence;
		}

		/// <summary>
		/// Posts the amount as category absenceCode + 1000 on job 0, then mirrors it elsewhere.
		/// Cost center and job are resolved first because HandleExtrasOnHoliday writes its extras
		/// to that same cost center and job. A null from either means no mirror there.
		/// </summary>
		private void HolidayAbsenceResult(int absenceCode, int holidayPayResult, CalculationResults results)
		{
			CreateDailyResultEntry(0, absenceCode + 1000, holidayPayResult / (double)60, holidayPayResult, false, 0, 0, false, false, int.MinValue, results);

			long? costCenterNumber = null;

			if (_usesCostCenter)
			{
				costCenterNumber = HandleCostCenterForHolidayPay(absenceCode, holidayPayResult, results);
			}

			long? jobNumber = null;

			if (_usesProduction)
			{
				jobNumber = HandleJobForHolidayPay(absenceCode, holidayPayResult, results);
			}

			HandleExtrasOnHoliday(absenceCode, costCenterNumber, jobNumber, results);

			// Help categories apply only to sick-leave codes, and only when the help-category
			// setting is on.
			if (IsSickleaveCode(absenceCode) && _usesSickleaveHelpCategories)
			{
				HandleSickLeaveHelpCategoriesForHolidayPay(holidayPayResult, results);
			}
		}

		/// <summary>
		/// Posts to a job only when the code has OppdaterProd set and the position has fixed-job
		/// status. It uses the fixed job if one is set, otherwise the last used job unless that
		/// holds the long.MinValue sentinel. Returns null when no entry was written.
		/// </summary>
		private long? HandleJobForHolidayPay(int holidayPayAbsenceCode, int holidayPayResult, CalculationResults results)
		{
			long? jobNumber = null;

			if (_globalData.FravaerskodeListe[holidayPayAbsenceCode].OppdaterProd == 1 && _positionData.Position.DefaultJobSelectionStatus == AnsattFastJobbStatusEnum.FastJobb)
			{
				if (_positionData.FastJobb != null)
				{
					jobNumber = _positionData.FastJobb;

					CreateDailyResultEntry(_positionData.FastJobb.Value, holidayPayAbsenceCode + 1000, holidayPayResult / (double)60, holidayPayResult, false, 0, 0, false, false, int.MinValue, results);
				}
				else if (_lastUsedJob != long.MinValue)
				{
					jobNumber = _lastUsedJob;

					CreateDailyResultEntry(_lastUsedJob, holidayPayAbsenceCode + 1000, holidayPayResult / (double)60, holidayPayResult, false, 0, 0, false, false, int.MinValue, results);
				}
			}

			return jobNumber;
		}

		private long? HandleCostCenterForHolidayPay(int holidayPayAbsenceCode, int holidayResult, CalculationResults results)
		{
			long? costCenterNumber = null;

			// Cost-center type 0 gives none, and type 1 gives the cost center of KstedType 0
			// active on BerDato, using the same open-ended rule as deviations. Type 2 gives the
			// last used cost center, and any other type also leaves null.
			switch (_positionData.Position.CostCenterType)
			{
				case 0:
					{
						costCenterNumber = null;
					}
					break;
				case 1:
					{
						costCenterNumber = _positionData.Position.AnsattKostnadsStedList.FirstOrDefault(x => x.KstedType == 0 && x.KstedFraDato <= BerDato && (x.KstedTilDato >= BerDato || x.KstedTilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))?.KstedNr;
					}
					break;
				case 2:
					{
						costCenterNumber = _lastUsedCostCenter;
					}
					break;
			}

			// Cost centers are stored as negated job numbers, so cost center 42 posts under job
			// -42. Null and the long.MinValue sentinel post nothing, but the value is still
			// returned, and the extras step checks it again.
			if (costCenterNumber != null && costCenterNumber != long.MinValue)
				CreateDailyResultEntry((costCenterNumber.Value * (-1)), holidayPayAbsenceCode + 1000, holidayResult / (double)60, holidayResult, false, 0, 0, false, false, int.MinValue, results);

			return costCenterNumber;
		}

		private void HandleSickLeaveHelpCategoriesForHolidayPay(int result, CalculationResults results)
		{
			// The employer-period boundary is inclusive: when _sickDayNumber equals
			// GetEmployerPeriod(), the day counts as inside and may post category 70, while later
			// days may post 71. Each category has its own flag, so an inside day with the inside
			// flag off posts nothing, even if the outside flag is on.
			if (_sickDayNumber <= GetEmployerPeriod())
			{
				if (_usesHelpCategoryForInsideEmployerPeriod)
				{
					CreateDailyResultEntry(0, 70, result / (double)60, result, false, 0, 0, false, false, int.MinValue, results);
				}
			}
			else if (_usesHelpCategoryForOutsideEmployerPeriod)
			{
				CreateDailyResultEntry(0, 71, result / (double)60, result, false, 0, 0, false, false, int.MinValue, results);
			}
		}

		private void HandleExtrasOnHoliday(int hellFravkodeNr, long? kstedNr, long? jobbNr, CalculationResults results)
		{
			// Extras are posted only when the absence code has OppdaterTillegg set. The loop reads
			// _musteringSchemeExtrasList, so LagBerSoneKategorier(false) must already have filled
			// it for BerDato. kategoriNrs limits each zone category to one pass, even when several
			// zone lines share it.
			if (_globalData.FravaerskodeListe[hellFravkodeNr].OppdaterTillegg == 1)
			{
				var kategoriNrs = new List<int>();

				foreach (var skTillLinje in _musteringSchemeExtrasList)
				{
					var tilleggKategoriNr = skTillLinje.SkKategori;
					if (kategoriNrs.IndexOf(tilleggKategoriNr) < 0)
					{
						kategoriNrs.Add(tilleggKategoriNr);

						var tilleggTypeNr = skTillLinje.SkTillTypeNr;

						// FirstOrDefault returns null when the scheme has no extra for this
						// category, and then 0 is used so nothing is credited.
						var berTillParam5 = _globalData.BeregningsskjemaListe[_musteringSchemeNumber].CalculationExtras.FirstOrDefault(x => x.KategoriNr == tilleggKategoriNr)?.BerTillParam5 ?? 0;

						if (berTillParam5 > 0)
						{
							// BerTillParam5 is used as hours, and the minutes are that value times
							// 60 rounded by Convert.ToInt32, so 1.5 gives 90 and 0.75 gives 45.
							// The same entry is repeated for the cost center (negated) and for the
							// job when those were resolved.
							CreateDailyResultEntry(0, tilleggKategoriNr, berTillParam5, Convert.ToInt32(berTillParam5 * 60), false, 0, 0, false, false, 0, results);

							if (_usesCostCenter && kstedNr != null && kstedNr.Value != long.MinValue)
							{
								CreateDailyResultEntry(kstedNr.Value * (-1), tilleggKategoriNr, berTillParam5, Convert.ToInt32(berTillParam5 * 60), false, 0, 0, false, false, 0, results);
							}

							if (_usesProduction && jobbNr != null && jobbNr != long.MinValue)
							{
								CreateDailyResultEntry(jobbNr.Value, tilleggKategoriNr, berTillParam5, Convert.ToInt32(berTillParam5 * 60), false, 0, 0, false, false, 0, results);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes categories 98 and 95 for each job number using uof_sumKategori. Rows are walked
		/// in JobbNr order so that all rows of one job are adjacent, and lastJobNumber keeps a job
		/// from being summed again once it is done. kstedProd 2 keeps positive job numbers and 1
		/// keeps negative cost-center numbers; with either value, job 0 is skipped.
		/// </summary>
		private void uof_jobbSumTid(int kstedProd)
		{
			//Ta IKKE denne ved avansert produksjon
			if (kstedProd == 2 && _positionData.Position.DefaultJobSelectionStatus == AnsattFastJobbStatusEnum.Advanced)
			{
				return;
			}

			// The sorted array is built before any entries are written here, so the loop walks a
			// fixed set of rows.
			var maxValue = _results.DagligResultat.OrderBy(x => x.JobbNr).ToArray();

			var lastJobNumber = (long)0;

			foreach (var resultRow in maxValue)
			{
				var jobNumber = resultRow.JobbNr;

				if (jobNumber > 0 || (kstedProd != 2))
				{
					if (jobNumber < 0 || (kstedProd != 1))
					{
						if (lastJobNumber != jobNumber)
						{
							// A row that is itself a positive category 98 entry does not trigger
							// the sums. lastJobNumber advances only once the category 95 check
							// also passes, so a skipped row leaves its job to be handled from a
							// later row.
							if (resultRow.KategoriNr != 98 || resultRow.DagligResultatResultatMin <= 0)
							{
								var categorySum = uof_sumKategori(98, jobNumber);
								if (categorySum > 0)
								{
									CreateDailyResultEntry(jobNumber, 98, (categorySum / (double)60), categorySum, false, 0,0,false,false,int.MinValue, _results);
								}

								if (resultRow.KategoriNr != 95 || resultRow.DagligResultatResultatMin <= 0)
								{
									categorySum = uof_sumKategori(95, jobNumber);
									if (categorySum > 0)
									{
										CreateDailyResultEntry(jobNumber, 95, (categorySum / (double)60), categorySum, false, 0,0,false,false,int.MinValue, _results);
									}

									lastJobNumber = jobNumber;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Follows the same walk and kstedProd filter as uof_jobbSumTid, but for categories 99 and
		/// 96. A category 99 row never triggers the sums, and lastJobNumber advances only on rows
		/// that are not category 96.
		/// </summary>
		private void uof_jobbSumOt(int kstedProd)
		{
			//Ta IKKE denne ved avansert produksjon
			if (kstedProd == 2 && _positionData.Position.DefaultJobSelectionStatus == AnsattFastJobbStatusEnum.Advanced)
			{
				return;
			}

			var aggregatedItems = _results.DagligResultat.OrderBy(x => x.JobbNr).ToArray();

			//Sjekk på kostsenter eller jobb
			var lastJobNumber = (long)0;

			foreach (var theRow in aggregatedItems)
			{
				var jobNumber = theRow.JobbNr;

				if (jobNumber > 0 || kstedProd != 2)
				{
					if (jobNumber < 0 || kstedProd != 1)
					{
						if (lastJobNumber != jobNumber && theRow.KategoriNr != 99)
						{
							var categorySum = uof_sumKategori(99, jobNumber);

							if (categorySum > 0)
							{
								CreateDailyResultEntry(jobNumber, 99, (categorySum / (double)60), categorySum, false, 0,0,false,false,int.MinValue, _results);
							}

							if (theRow.KategoriNr != 96)
							{
								categorySum = uof_sumKategori(96, jobNumber);
								if (categorySum > 0)
								{
									CreateDailyResultEntry(jobNumber, 96, (categorySum / (double)60), categorySum, false, 0,0,false,false,int.MinValue, _results);
								}
								lastJobNumber = jobNumber;
							}
						}
					}
				}
			}
		}

		/*-----------------------------------------------
		' Procedure:  uof_sumKategori
		' Description:
		' Utf¯rer summasjonen av de respektive kategorier som ligger ved klientens
		' forskjellige k¯stedsgrupper
		-----------------------------------------------*/
		private int uof_sumKategori(int kategoriNr, long jobbNr)
		{
			// Sums the rows that SumKategoriList defines for kategoriNr, taking from each rule the
			// result line of that category and job. BruktTid 1 prefers ReellTid, and any other
			// value prefers AvrundIkkeMultiplisert; either falls back to DagligResultatResultatMin
			// when not positive. Only positive minutes count: they are added, or subtracted when
			// Trekk is 1. For example, rules adding 480 and subtracting 30 give 450, and a
			// category without rules gives 0.
			var sumKategori = 0;

			//Sjekk om kategorien skal summeres
			int? dagKat = _globalData.SumKategoriList.FirstOrDefault(x => x.Key == kategoriNr).Key;

			// When nothing matches, FirstOrDefault on the key/value pairs yields a default pair
			// whose key is 0. Comparing that key with kategoriNr is therefore what shows whether a
			// rule list exists.
			if (dagKat.HasValue && dagKat.Value == kategoriNr)
			{
				//Summer de eguenskaper som angir
				foreach (var rad in _globalData.SumKategoriList[kategoriNr])
				{
					var lineMinutes = 0;

					var radKategoriNr = rad.KategoriNr;

					// If several lines share the same category and job, only the first one is
					// used.
					var resultLine = _results.DagligResultat.FirstOrDefault(x => x.KategoriNr == radKategoriNr && x.JobbNr == jobbNr);

					if (resultLine != null)
					{
						if (rad.BruktTid == 1)
						{
							if (resultLine.ReellTid > 0)
							{
								lineMinutes = resultLine.ReellTid;
							}
							else
							{
								lineMinutes = resultLine.DagligResultatResultatMin;
							}
						}
						else
						{
							if (resultLine.AvrundIkkeMultiplisert > 0)
							{
								lineMinutes = resultLine.AvrundIkkeMultiplisert;
							}
							else
							{
								lineMinutes = resultLine.DagligResultatResultatMin;
							}
						}
						if (lineMinutes > 0)
						{
							if (rad.Trekk == 1)
							{
								sumKategori -= lineMinutes;
							}
							else
							{
								sumKategori += lineMinutes;
							}
						}
					}
				}
			}

			return sumKategori;
		}

		/// <summary>
		/// Loads the mustering scheme, and the production scheme when it differs, into the fields
		/// used later for this date. Returns false only when the position has no mustering scheme
		/// (int.MinValue). Throws SchemaNotFoundException when the scheme number is not in
		/// BeregningsskjemaListe. The two flags are reset first, so values from a previous date
		/// don't carry over.
		/// </summary>
		private bool GetSchemeInformation()
		{
			_hasNegativeDayExtension = false;
			_differentMusteringAndProductionSchemes = false;

			//If this is null then we don't have a schema for this position
			if (_musteringSchemeNumber == int.MinValue)
				return false;

			_globalData.BeregningsskjemaListe.TryGetValue(_musteringSchemeNumber, out _calculationSchemeContentMusteringScheme);

			if (_calculationSchemeContentMusteringScheme == null)
			{
				var noical = new SchemaNotFoundException(
														$"Schema {_musteringSchemeNumber} was not found in globalData. Can not calculate position {_positionData.Position.PositionId} " +
														$"of employee {_positionData.Position.EmployeeId} on {BerDato}.");

				// ResourceName names the message, and ParamDictionary keys 0 and 1 carry the
				// external employee id and the position id for it.
				noical.ResourceName = "Error_CanNotCalculateEmployee";
				noical.ParamDictionary.Add("0", _positionData.Employee.ExternalEmployeeId);
				noical.ParamDictionary.Add("1", _positionData.Position.PositionId);

				throw noical;
			}

			_calculationSchemeContentMusteringScheme = _calculationSchemeContentMusteringScheme.DeepCopy();

			Log.Debug($"PositionId: {PositionId} on date: {BerDato}. mskjemaNr: {_musteringSchemeNumber}");

			_calculationStaticList = null;
			_calculationRoundingList = null;
			_calculationExtraList = null;
			_calculationZoneList = null;
			_calculationTimesList = null;

			// The rounding, extra, static, zone and times lists all come from a single Copy() of
			// ZonesAndStatics(false) for the scheme number.
			var skjemaElementer = _globalData.BeregningsskjemaListe[_calculationSchemeContentMusteringScheme.Nr].ZonesAndStatics(false).Copy();
			_calculationRoundingList = skjemaElementer.CalculationRoundingList;
			_calculationExtraList = skjemaElementer.CalculationExtraList;
			_calculationStaticList = skjemaElementer.CalculationStaticList;
			_calculationZoneList = skjemaElementer.CalculationZoneList;
			_calculationTimesList = skjemaElementer.CalculationTimesList;

			if (_calculationSchemeContentMusteringScheme.CalculationForm.DognUtvidelseMinus == 1)
				_hasNegativeDayExtension = true;

			//Sett kategoriverdiene for dagens dato og periode for ber_til
			SetDatesCalculationExtras(_calculationExtraList);

			_usesFixedValueForVacation = _calculationSchemeContentMusteringScheme.CalculationForm.UseFixedValueForVacation;

			//Sjekk om denne er til produksjon eller kostsenter
			if (_positionData.Position.DefaultJobSelectionStatus != AnsattFastJobbStatusEnum.IngenProduksjonsBeregning)
			{
				_usesProduction = true;

				//Sjekk om det er prod-skjemaet skiller seg fra mus-skjemaet
				if (_productionSchemeNumber != _musteringSchemeNumber)
				{
					Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Different schemas. PskjemaNr: {_productionSchemeNumber}");
					_differentMusteringAndProductionSchemes = true;

					_globalData.BeregningsskjemaListe.TryGetValue(_productionSchemeNumber, out _calculationSchemeContentProductionScheme);

					var skjemaElementerProd = _globalData.BeregningsskjemaListe[_calculationSchemeContentProductionScheme.Nr].ZonesAndStatics(false).Copy(); ;
					_calculationRoundingListProd = skjemaElementerProd.CalculationRoundingList;
					_calculationExtraListProd = skjemaElementerProd.CalculationExtraList;
					_calculationStaticListProd = skjemaElementerProd.CalculationStaticList;
					_calculationZoneListProd = skjemaElementerProd.CalculationZoneList;
					_calculationTimesListProd = skjemaElementerProd.CalculationTimesList;

					//Sett kategoriverdiene for dagens dato og periode for ber_til

					SetDatesCalculationExtras(_calculationExtraListProd);

				}
				else
				{
					Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Same m and pschemas: {_musteringSchemeNumber}");

					// With equal scheme numbers, the production fields refer to the same objects
					// as the mustering ones, so a change made through either is seen through both.
					_calculationSchemeContentProductionScheme = _calculationSchemeContentMusteringScheme;
					_calculationRoundingListProd = _calculationRoundingList;
					_calculationExtraListProd = _calculationExtraList;
					_calculationStaticListProd = _calculationStaticList;
					_calculationZoneListProd = _calculationZoneList;
					_calculationTimesListProd = _calculationTimesList;

					_productionSchemeCustomizedByRegistrations = _musteringSchemeCustomizedByRegistrations;
				}

				// The production zone categories are built here, while the mustering ones are
				// built below for every position.
				LagBerSoneKategorier(true);
			}
			else
			{
				// Without production, the last used job is set to 0 rather than keeping any
				// earlier value.
				_lastUsedJob = 0;
			}

			LagBerSoneKategorier(false);

			//Get the ruleset and add the dynamic setup
			_otRuleZoneList = null;

			// The overtime rule setup number comes from the wage group, not from the scheme.
			// _otRuleZoneList is cleared just before, so no earlier list remains when the scheme
			// doesn't use a rule set.
			if (_calculationSchemeContentMusteringScheme.UseOvertimeRuleset)
			{
				_schemeUsesOvertimeRuleSetup = true;

				var ruleSetupNumber = _wageGroup.OtRegeloppsettNr;

				Log.Debug($"PositionId: {PositionId} on date: {BerDato}. OtZone rule: {ruleSetupNumber}");

				uof_brukOtOppsett(ruleSetupNumber);
			}

			if (_globalData.ReduserTilleggListe.TryGetValue(_musteringSchemeNumber, out List<ReducedExtraCargo> reducedExtra))
			{
				_reducedExtraList = reducedExtra;
			}

			// When the schemes differ and the production scheme has a reduced-extra list, that
			// list replaces the mustering one. If neither lookup succeeds, _reducedExtraList keeps
			// its previous value.
			if (_differentMusteringAndProductionSchemes)
			{
				if (_globalData.ReduserTilleggListe.TryGetValue(_productionSchemeNumber, out List<ReducedExtraCargo> reducedExtraList))
				{
					_reducedExtraList = reducedExtraList;
				}
			}

			return true;
		}

		/// <summary>
		/// Keeps the zone lines that apply to BerDato: the flag for today's weekday must be 1, and
		/// SkDagtype must be -1 (which matches every day type) or equal _holidayType. Each kept
		/// line goes through Copy() into a new list, stored for production when prod is true and
		/// for mustering otherwise. For example, on a Sunday a line with SkSondag 1 and SkDagtype
		/// -1 is kept whatever _holidayType is.
		/// </summary>
		private void LagBerSoneKategorier(bool prod)
		{
			if (prod)
			{
				_productionSchemeExtrasList = _calculationZoneListProd;

				//Finn alle sonekategorier som skal l¯ynes
				_productionSchemeExtrasList = _calculationZoneListProd.FindAll(x =>
							{
								var addit = false;
								switch (BerDato.DayOfWeek)
								{
									case DayOfWeek.Monday:
										addit = x.SkMandag == 1;
										break;
									case DayOfWeek.Tuesday:
										addit = x.SkTirsdag == 1;
										break;
									case DayOfWeek.Wednesday:
										addit = x.SkOnsdag == 1;
										break;
									case DayOfWeek.Thursday:
										addit = x.SkTorsdag == 1;
										break;
									case DayOfWeek.Friday:
										addit = x.SkFredag == 1;
										break;
									case DayOfWeek.Saturday:
										addit = x.SkLordag == 1;
										break;
									case DayOfWeek.Sunday:
										addit = x.SkSondag == 1;
										break;
								}

								return addit && (x.SkDagtype == -1 || x.SkDagtype == _holidayType);
							}).Select(x => x.Copy()).ToList();
			}
			else
			{
				//Finn alle sonekategorier som skal l¯ynes
				_musteringSchemeExtrasList = _calculationZoneList.FindAll(x =>
						{
							var addit = false;
							switch (BerDato.DayOfWeek)
							{
								case DayOfWeek.Monday:
									addit = x.SkMandag == 1;
									break;
								case DayOfWeek.Tuesday:
									addit = x.SkTirsdag == 1;
									break;
								case DayOfWeek.Wednesday:
									addit = x.SkOnsdag == 1;
									break;
								case DayOfWeek.Thursday:
									addit = x.SkTorsdag == 1;
									break;
								case DayOfWeek.Friday:
									addit = x.SkFredag == 1;
									break;
								case DayOfWeek.Saturday:
									addit = x.SkLordag == 1;
									break;
								case DayOfWeek.Sunday:
									addit = x.SkSondag == 1;
									break;
							}

							return addit && (x.SkDagtype == -1 || x.SkDagtype == _holidayType);
						}).Select(x => x.Copy()).ToList();
			}
		}
	}
}
