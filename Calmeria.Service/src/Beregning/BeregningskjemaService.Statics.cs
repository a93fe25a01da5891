/*
 * Turns time entries, grouped into four rows, into an ordered list of contiguous zones. Each zone
 * has from and to clock times, zero-based start and end days, a zone number and flags; the zones
 * can then be split again by extra time slots. First-row entries open zones that run to the next
 * entry that makes zones, the second row marks absence spans inside zones, and third- and
 * fourth-row entries split the zone they fall inside. After each change the list is sorted by
 * start instant and AdjustStaticFromToTimeAndZonesNr rewrites each end except the last to the next
 * zone's start and renumbers from 1. A converter builds the time entries from gant entries, adding
 * paired end entries and type 0 fillers, and a separate method stores rounding rows within a
 * transaction.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Service;
using Calmeria.DataAccess;
using System.Data.SqlClient;
using SupportLibrary.SupportLib;
using SupportLibrary.Logging;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;

namespace Calmeria.Service.Beregning
{
	public partial class BeregningskjemaService : AbstractService
	{
		/// <summary>
		/// Starts and ends are compared as instants, a clock time plus a day offset. Time entries
		/// carry one-based day numbers, hence the minus one, while zones carry zero-based StartDag
		/// and SluttDag. The SearchByFirstRow to SearchByFourthRow predicates pick the entries. The
		/// second row's zones come from secondRowGantList, and ctSecondRow only decides whether
		/// that pass runs.
		/// </summary>
		protected List<CalculationStaticCargo> CreateStaticListFromCalulationTimes(List<CalculationTimesCargo> newTimes, List<CalculationGantTimeCargo> secondRowGantList, CalculationFormStrechsEnum calculationFormStrechs, DateTime CalculationStrechsValue)
		{
			List<CalculationStaticCargo> ret = new List<CalculationStaticCargo>();

			List<CalculationTimesCargo> ctFirstRow = newTimes.FindAll(SearchByFirstRow);
			List<CalculationTimesCargo> ctSecondRow = newTimes.FindAll(SearchBySecondRow);
			List<CalculationTimesCargo> ctThirdRow = newTimes.FindAll(SearchByThirdRow);
			List<CalculationTimesCargo> ctFourthRow = newTimes.FindAll(SearchByFourthRow);
			DateTime startTimeTypeNullZone = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

			if (calculationFormStrechs == CalculationFormStrechsEnum.OverLastDay)
			{
				// In OverLastDay mode the null zone starts on the day before the day base, at the
				// configured clock time. For example, a stretch value of 06:30 gives the day base
				// minus one day plus 6 hours 30 minutes.
				startTimeTypeNullZone = startTimeTypeNullZone.AddDays(-1).AddHours(CalculationStrechsValue.Hour).AddMinutes(CalculationStrechsValue.Minute);
			}
			// With an empty first row, ret stays empty, since every later pass only marks or
			// splits zones that already exist.
			if (ctFirstRow.Count > 0)
			{
				foreach (CalculationTimesCargo ct in ctFirstRow)
				{
					// The check runs against ret as built so far, so a type 140 entry counts only
					// if an earlier entry already opened a zone at that same instant.
					if (CalculationTimeGeneratesStatics(ct, ret))
					{
						// The next entry that makes zones supplies this zone's end. Example:
						// first-row entries at 08:00 day 1 and 12:00 day 1 give a zone from 08:00
						// day 0 to 12:00 day 0.
						CalculationTimesCargo nextCtTimeType = GetNextValidTimeCargo(ctFirstRow, ctFirstRow.IndexOf(ct), ret);
						CalculationStaticCargo newCalculationStatic = new CalculationStaticCargo { SkjemaNr = ct.SchemaNr, FraKlokke = ct.CalculationTimeFromTime, BerTidsTypeNr = ct.TimeTypeNr, DagNummer = ct.CalculationTimeDayNumber - 1, KaregoriNr = ct.CategoryNr, StartDag = ct.CalculationTimeDayNumber - 1 };
						// Without a following entry that makes zones, the zone is left open-ended.
						// Its end day is 0 in OverLastDay mode and 1 otherwise.
						if (nextCtTimeType == null)
						{
							newCalculationStatic.FravaerSone = 0;
							newCalculationStatic.TilKlokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
							if (calculationFormStrechs == CalculationFormStrechsEnum.OverLastDay)
							{
								newCalculationStatic.SluttDag = 0;
							}
							else
							{
								newCalculationStatic.SluttDag = 1;
							}
						}
						else
						{
							newCalculationStatic.FravaerSone = 0;
							newCalculationStatic.TilKlokke = nextCtTimeType.CalculationTimeFromTime;
							newCalculationStatic.SluttDag = nextCtTimeType.CalculationTimeDayNumber - 1;
						}
						ret.Add(newCalculationStatic);
					}
				}
				// This changes an entry of the caller's newTimes list, not a copy made here. In
				// OverLastDay mode the first entry's from-time is reset to the day base.
				CalculationTimesCargo first = ctFirstRow[0];
				if (calculationFormStrechs == CalculationFormStrechsEnum.OverLastDay)
				{
					first.CalculationTimeFromTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
				}
				else if (!ctFirstRow.Exists(cargo => cargo.CalculationTimeFromTime.AddDays(cargo.CalculationTimeDayNumber - 1) == startTimeTypeNullZone))
				{
					// Outside OverLastDay mode, when no first-row entry starts exactly at the day
					// base, a filler zone of type 0 and category 0 covers the gap from the day
					// base to the first entry, on the first entry's day. The sort and adjust pass
					// then fit it into the chain of ends and zone numbers.
					CalculationStaticCargo newCalculationStatic = new CalculationStaticCargo {
						SkjemaNr = first.SchemaNr,
						FraKlokke = startTimeTypeNullZone,
						BerTidsTypeNr = 0,
						DagNummer = first.CalculationTimeDayNumber - 1,
						KaregoriNr = 0,
						StartDag = first.CalculationTimeDayNumber - 1,
						SluttDag = first.CalculationTimeDayNumber - 1,
						TilKlokke = first.CalculationTimeFromTime,
						FravaerSone = 0,
					};
					ret.Add(newCalculationStatic);
					ret.Sort(CompareCalculationStaticsByTimeDate);
					AdjustStaticFromToTimeAndZonesNr(ret, false);
				}
			}
			if (ctSecondRow.Count > 0)
			{
				// Works on the gant entries, not on ctSecondRow, and changes ret in place by
				// marking or splitting zones.
				ProcessSecondRow(secondRowGantList, ret);
			}
			// Runs even when the second-row pass did not, so ends and zone numbers are consistent
			// before the third row tests spans in ret.
			AdjustStaticFromToTimeAndZonesNr(ret, false);
			if (ctThirdRow.Count > 0)
			{
				List<CalculationStaticCargo> newRetList = new List<CalculationStaticCargo>();
				foreach (CalculationTimesCargo ctThird in ctThirdRow)
				{
					// Only type 150 and 151 entries split zones, and other entries in this row are
					// ignored. The split copy gets FleksSoneLor 1 for type 150 and 0 for type 151.
					if (ctThird.TimeTypeNr == 150 || ctThird.TimeTypeNr == 151)
					{
						foreach (var staticEntry in ret)
						{
							// The entry's instant must lie strictly inside the zone, so an entry
							// exactly at a zone's start or end splits nothing. Example: a zone
							// 08:00 to 16:00 on day 0 and an entry at 11:00 day 1 add a copy
							// starting at 11:00 that keeps the zone's end. The sort and adjust
							// pass below then cut the original to end at 11:00.
							if (ctThird.CalculationTimeFromTime.AddDays(ctThird.CalculationTimeDayNumber - 1) > staticEntry.FraKlokke.AddDays(staticEntry.StartDag) && ctThird.CalculationTimeFromTime.AddDays(ctThird.CalculationTimeDayNumber - 1) < staticEntry.TilKlokke.AddDays(staticEntry.SluttDag))
							{
								CalculationStaticCargo newCalculationStatic = new CalculationStaticCargo { SkjemaNr = staticEntry.SkjemaNr, FraKlokke = ctThird.CalculationTimeFromTime, BerTidsTypeNr = staticEntry.BerTidsTypeNr, DagNummer = ctThird.CalculationTimeDayNumber - 1, KaregoriNr = staticEntry.KaregoriNr, StartDag = ctThird.CalculationTimeDayNumber - 1, FravaerSone = staticEntry.FravaerSone, TilKlokke = staticEntry.TilKlokke, SluttDag = staticEntry.SluttDag, FleksSoneLor = ctThird.TimeTypeNr == 150 ? 1 : 0 };
								newRetList.Add(newCalculationStatic);
							}
							// Every existing zone is carried over after any copy made from it, so
							// the list only grows.
							newRetList.Add(staticEntry);
						}
						newRetList.Sort(CompareCalculationStaticsByTimeDate);
						AdjustStaticFromToTimeAndZonesNr(newRetList, false);
						// ret is replaced after each qualifying entry, so the next entry splits
						// the already split list.
						ret = new List<CalculationStaticCargo>(newRetList);
						newRetList = new List<CalculationStaticCargo>();
					}
				}
			}
			if (ctFourthRow.Count > 0)
			{
				List<CalculationStaticCargo> newRetList = new List<CalculationStaticCargo>();
				foreach (CalculationTimesCargo ctFourth in ctFourthRow)
				{
					foreach (var staticEntry in ret)
					{
						// Uses the same strict-inside test as the third row, but every entry in
						// this row splits, and the copy keeps the zone's own FleksSoneLor.
						if (ctFourth.CalculationTimeFromTime.AddDays(ctFourth.CalculationTimeDayNumber - 1) > staticEntry.FraKlokke.AddDays(staticEntry.StartDag) && ctFourth.CalculationTimeFromTime.AddDays(ctFourth.CalculationTimeDayNumber - 1) < staticEntry.TilKlokke.AddDays(staticEntry.SluttDag))
						{
							CalculationStaticCargo newCalculationStatic = new CalculationStaticCargo { SkjemaNr = staticEntry.SkjemaNr, FraKlokke = ctFourth.CalculationTimeFromTime, BerTidsTypeNr = staticEntry.BerTidsTypeNr, DagNummer = ctFourth.CalculationTimeDayNumber - 1, KaregoriNr = staticEntry.KaregoriNr, StartDag = ctFourth.CalculationTimeDayNumber - 1, FravaerSone = staticEntry.FravaerSone, TilKlokke = staticEntry.TilKlokke, SluttDag = staticEntry.SluttDag, FleksSoneLor = staticEntry.FleksSoneLor };
							newRetList.Add(newCalculationStatic);
						}
						newRetList.Add(staticEntry);
					}
					newRetList.Sort(CompareCalculationStaticsByTimeDate);
					AdjustStaticFromToTimeAndZonesNr(newRetList, false);
					ret = new List<CalculationStaticCargo>(newRetList);
					newRetList = new List<CalculationStaticCargo>();
				}
			}
			// Final sort and re-link. lastTime is false, so the last zone keeps its SluttDag.
			ret.Sort(CompareCalculationStaticsByTimeDate);
			AdjustStaticFromToTimeAndZonesNr(ret, false);
			return ret;
		}
		/// <summary>
		/// The target zone is the first whose adjusted span holds the absence start, counting the
		/// start but not the end, so CompareOverlap only sees starts on or after the zone start. An
		/// absence that starts in no zone is skipped silently, and one running past the zone end is
		/// logged and skipped. New pieces are inserted right after the zone they came from, which
		/// keeps the order without a sort.
		/// </summary>
		private void ProcessSecondRow(List<CalculationGantTimeCargo> secondRowGantList, List<CalculationStaticCargo> staticCargoes)
		{
			foreach (var gantTimeCargo in secondRowGantList)
			{
				var existingStaticCargo = staticCargoes.Find(c => gantTimeCargo.StartTimeAdjustedForDay >= c.FraKlokkeJustertForDato &&
																				gantTimeCargo.StartTimeAdjustedForDay < c.TilKlokkeJustertForDato);
				if (existingStaticCargo == null) continue;
				switch (CompareOverlap(gantTimeCargo, existingStaticCargo))
				{
					case ZoneComparisonEnum.StartsOnEndsOn:
						existingStaticCargo.FravaerSone = 1;
						break;
					// The zone is cut at the absence end and marked as absence. A new non-absence
					// zone with the same type, category and FleksSoneLor takes the rest up to the
					// old end.
					case ZoneComparisonEnum.StartsOnEndsBefore:
						{
							DateTime endNewStatic = existingStaticCargo.TilKlokkeJustertForDato;
							existingStaticCargo.TilKlokkeJustertForDato = gantTimeCargo.EndTimeAdjustedForDay;
							existingStaticCargo.FravaerSone = 1;
							CalculationStaticCargo newStaticCargo = new CalculationStaticCargo { SkjemaNr = existingStaticCargo.SkjemaNr, FraKlokkeJustertForDato = existingStaticCargo.TilKlokkeJustertForDato, TilKlokkeJustertForDato = endNewStatic, BerTidsTypeNr = existingStaticCargo.BerTidsTypeNr, KaregoriNr = existingStaticCargo.KaregoriNr, FravaerSone = 0, FleksSoneLor = existingStaticCargo.FleksSoneLor };
							staticCargoes.Insert(staticCargoes.IndexOf(existingStaticCargo) + 1, newStaticCargo);
						}
						break;
					case ZoneComparisonEnum.StartsOnEndsAfter:
						Log.Warn("It is not supported to have Absence zones that start in one static zone and ends in another. It will be ignored and not entered into ber_skjema_statisk.");
						break;
					// The zone keeps its start, ends where the absence starts and is marked
					// non-absence. The inserted zone covers the absence from there to the old end.
					case ZoneComparisonEnum.StartsAfterEndsOn:
						existingStaticCargo.TilKlokkeJustertForDato = gantTimeCargo.StartTimeAdjustedForDay;
						existingStaticCargo.FravaerSone = 0;
						CalculationStaticCargo absenceStaticCargo = new CalculationStaticCargo { SkjemaNr = existingStaticCargo.SkjemaNr, FraKlokkeJustertForDato = existingStaticCargo.TilKlokkeJustertForDato, TilKlokkeJustertForDato = gantTimeCargo.EndTimeAdjustedForDay, BerTidsTypeNr = existingStaticCargo.BerTidsTypeNr, KaregoriNr = existingStaticCargo.KaregoriNr, FravaerSone = 1, FleksSoneLor = existingStaticCargo.FleksSoneLor };
						staticCargoes.Insert(staticCargoes.IndexOf(existingStaticCargo) + 1, absenceStaticCargo);
						break;
					// The zone becomes three pieces: before, absence and after. Example: a zone
					// 08:00 to 16:00 with absence 10:00 to 12:00 gives 08:00 to 10:00 zone 0,
					// 10:00 to 12:00 zone 1 and 12:00 to 16:00 zone 0.
					case ZoneComparisonEnum.StartsAfterEndsBefore:
						var staticCargoForOpenZone = existingStaticCargo.Copy();
						var staticCargoForClosedZone = existingStaticCargo.Copy();
						DateTime endCargo = existingStaticCargo.TilKlokkeJustertForDato;
						existingStaticCargo.TilKlokkeJustertForDato = gantTimeCargo.StartTimeAdjustedForDay;
						existingStaticCargo.FravaerSone = 0;
						staticCargoForOpenZone.FraKlokkeJustertForDato = gantTimeCargo.StartTimeAdjustedForDay;
						staticCargoForOpenZone.TilKlokkeJustertForDato = gantTimeCargo.EndTimeAdjustedForDay;
						staticCargoForOpenZone.FravaerSone = 1;
						staticCargoForClosedZone.FraKlokkeJustertForDato = gantTimeCargo.EndTimeAdjustedForDay;
						staticCargoForClosedZone.TilKlokkeJustertForDato = endCargo;
						staticCargoForClosedZone.FravaerSone = 0;
						staticCargoes.Insert(staticCargoes.IndexOf(existingStaticCargo) + 1, staticCargoForOpenZone);
						// The second insert looks up the absence piece, so the closing piece lands
						// after it.
						staticCargoes.Insert(staticCargoes.IndexOf(staticCargoForOpenZone) + 1, staticCargoForClosedZone);
						break;
					case ZoneComparisonEnum.StartsAfterEndsAfter:
						Log.Warn("It is not supported to have Absence zones that start in one static zone and ends in another. It will be ignored and not entered into ber_skjema_statisk.");
						break;
				}
			}
		}

		/// <summary>
		/// Classifies an absence span against a zone by comparing adjusted start and end instants.
		/// A start on or after the zone start gives one of six cases. A start before the zone start
		/// leaves Unkown, which ProcessSecondRow does not act on.
		/// </summary>
		public BeregningskjemaService.ZoneComparisonEnum CompareOverlap(CalculationGantTimeCargo timeCargo, CalculationStaticCargo staticCargo)
		{
			ZoneComparisonEnum ret = ZoneComparisonEnum.Unkown;
			if (timeCargo.StartTimeAdjustedForDay == staticCargo.FraKlokkeJustertForDato)
			{
				if (timeCargo.EndTimeAdjustedForDay == staticCargo.TilKlokkeJustertForDato)
				{
					ret = ZoneComparisonEnum.StartsOnEndsOn;
				}
				else if (timeCargo.EndTimeAdjustedForDay < staticCargo.TilKlokkeJustertForDato)
				{
					ret = ZoneComparisonEnum.StartsOnEndsBefore;
				}
				else
				{
					ret = ZoneComparisonEnum.StartsOnEndsAfter;
				}
			}
			else if (timeCargo.StartTimeAdjustedForDay > staticCargo.FraKlokkeJustertForDato)
			{
				if (timeCargo.EndTimeAdjustedForDay == staticCargo.TilKlokkeJustertForDato)
				{
					ret = ZoneComparisonEnum.StartsAfterEndsOn;
				}
				else if (timeCargo.EndTimeAdjustedForDay < staticCargo.TilKlokkeJustertForDato)
				{
					ret = ZoneComparisonEnum.StartsAfterEndsBefore;
				}
				else
				{
					ret = ZoneComparisonEnum.StartsAfterEndsAfter;
				}
			}
			return ret;
		}

		/// <summary>
		/// Orders zones by clock time shifted by StartDag days, so 23:00 day 0 comes before 01:00
		/// day 1. List.Sort is not stable, so zones with equal starts may come out in either order.
		/// </summary>
		private int CompareCalculationStaticsByTimeDate(CalculationStaticCargo x, CalculationStaticCargo y)
		{
			return (x.FraKlokke.AddDays(x.StartDag)).CompareTo(y.FraKlokke.AddDays(y.StartDag));
		}

		/// <summary>
		/// Links each zone to the next in list order, so the list must be sorted first. When the
		/// next zone starts at the same instant, it is first moved to start at this zone's current
		/// end, and this zone then ends at that moved start. The last zone's end clock becomes the
		/// day base, and its SluttDag becomes 99 only when lastTime is true. Example: zones
		/// starting 08:00 and 12:00 on day 0 become 08:00 to 12:00 zone 1 and an open-ended 12:00
		/// zone 2.
		/// </summary>
		private void AdjustStaticFromToTimeAndZonesNr(List<CalculationStaticCargo> retur, bool lastTime)
		{
			int zoneNr = 1;
			foreach (CalculationStaticCargo column in retur)
			{
				if (retur.IndexOf(column) < retur.Count - 1)
				{
					int nextIndex = retur.IndexOf(column) + 1;
					//if next FromTime is equal to this FromTime (i.e. zonenr 0)
					if (retur[nextIndex].FraKlokke == column.FraKlokke && retur[nextIndex].StartDag == column.StartDag)
					{
						//change the FromTime on next one to end time of this one
						retur[nextIndex].FraKlokke = column.TilKlokke;
						retur[nextIndex].StartDag = column.SluttDag;
					}
					column.TilKlokke = retur[nextIndex].FraKlokke;
					column.SluttDag = retur[nextIndex].StartDag;
				}
				else
				{
					column.TilKlokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
					if (lastTime) column.SluttDag = 99;
				}
				column.SoneNr = zoneNr;
				zoneNr++;
			}
		}

		/// <summary>
		/// Extras are applied in list order, and each extra's five time slots in order, skipping
		/// slots still at their default. After each slot the list is sorted and re-linked, so later
		/// slots see the pieces earlier ones made. Returns the last list produced, or the input
		/// list if no slot applied.
		/// </summary>
		protected List<CalculationStaticCargo> ChangeStaticListByExtras(List<CalculationStaticCargo> calculationStaticList, RelationCargoList<CalculationExtraCargo> calculationExtraList)
		{
			foreach (CalculationExtraCargo extraCargo in calculationExtraList)
			{
				if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.FirstTime))
				{
					calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke1, extraCargo.BerTillTilKlokke1, extraCargo.BerTillDagnr1, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FirstTime));
					calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
					AdjustStaticFromToTimeAndZonesNr(calculationStaticList, false);
				}
				if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.SecondTime))
				{
					calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke2, extraCargo.BerTillTilKlokke2, extraCargo.BerTillDagnr2, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.SecondTime));
					calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
					AdjustStaticFromToTimeAndZonesNr(calculationStaticList, false);
				}
				if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.ThirdTime))
				{
					calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke3, extraCargo.BerTillTilKlokke3, extraCargo.BerTillDagnr3, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.ThirdTime));
					calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
					AdjustStaticFromToTimeAndZonesNr(calculationStaticList, false);
				}
				if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.FourthTime))
				{
					calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke4, extraCargo.BerTillTilKlokke4, extraCargo.BerTillDagnr4, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FourthTime));
					calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
					AdjustStaticFromToTimeAndZonesNr(calculationStaticList, false);
				}
				if (!extraCargo.ExtraTimeNumberDefault(CalculationExtraCargo.ExtraTimeNumber.FifthTime))
				{
					calculationStaticList = SplitExistingStaticsByExtraCargoFromToTime(calculationStaticList, extraCargo.BerTillFraKlokke5, extraCargo.BerTillTilKlokke5, extraCargo.BerTillDagnr5, extraCargo.GetDayExtraGoesToByExtraTimeNumber(CalculationExtraCargo.ExtraTimeNumber.FifthTime));
					calculationStaticList.Sort(CompareCalculationStaticsByTimeDate);
					AdjustStaticFromToTimeAndZonesNr(calculationStaticList, false);
				}
			}

			return calculationStaticList;
		}

		/// <summary>
		/// Splits each zone at the extra's from and to instants when they fall strictly inside it;
		/// fromDay and toDay are one-based. Input zones are changed in place: the original keeps
		/// the last piece, and copies holding earlier pieces are added before it. Example: a zone
		/// 06:00 to 18:00 on day 0 with an extra from 09:00 to 11:00 on day 1 gives 06:00 to 09:00,
		/// 09:00 to 11:00 and 11:00 to 18:00.
		/// </summary>
		protected List<CalculationStaticCargo> SplitExistingStaticsByExtraCargoFromToTime(List<CalculationStaticCargo> calculationStaticList, DateTime fromTime, DateTime toTime, int fromDay, int toDay)
		{
			List<CalculationStaticCargo> newRetList = new List<CalculationStaticCargo>();
			foreach (CalculationStaticCargo cargoStatic in calculationStaticList)
			{
                // The end day is read once, so both tests compare against the zone's original end.
                // The to-test runs after the first cut, so a to-instant at or before the
                // from-instant splits nothing more.
                int cargoStaticEndDay = cargoStatic.SluttDag;
				if (fromTime.AddDays(fromDay - 1) > cargoStatic.FraKlokke.AddDays(cargoStatic.StartDag))
				{
					if (fromTime.AddDays(fromDay - 1) < cargoStatic.TilKlokke.AddDays(cargoStaticEndDay))
					{
						CalculationStaticCargo newStatic = cargoStatic.Copy();
						newStatic.TilKlokke = fromTime;
						newStatic.SluttDag = fromDay - 1;
						cargoStatic.StartDag = fromDay - 1;
						cargoStatic.DagNummer = fromDay - 1;
                        cargoStatic.SluttDag = cargoStaticEndDay;
						cargoStatic.FraKlokke = fromTime;
						newRetList.Add(newStatic);
					}
				}
				if (toTime.AddDays(toDay - 1) > cargoStatic.FraKlokke.AddDays(cargoStatic.StartDag))
				{
					if (toTime.AddDays(toDay - 1) < cargoStatic.TilKlokke.AddDays(cargoStaticEndDay))
					{
						CalculationStaticCargo newStatic = cargoStatic.Copy();
						newStatic.StartDag = cargoStatic.StartDag;
						cargoStatic.FraKlokke = toTime;
						cargoStatic.StartDag = toDay - 1;
						cargoStatic.DagNummer = toDay - 1;
						newStatic.TilKlokke = toTime;
						newStatic.SluttDag = toDay - 1;
						newStatic.DagNummer = toDay - 1;
						newRetList.Add(newStatic);
					}
				}
				newRetList.Add(cargoStatic);
			}

			return newRetList;
		}

		/// <summary>
		/// Scans in list order, not time order, and judges each entry against l as it stands at the
		/// call. Returns null when no later entry makes zones.
		/// </summary>
		private CalculationTimesCargo GetNextValidTimeCargo(List<CalculationTimesCargo> timeList, int index, List<CalculationStaticCargo> l)
		{
			for (int i = index + 1; i < timeList.Count; i++)
			{
				if (CalculationTimeGeneratesStatics(timeList[i], l))
				{
					return timeList[i];
				}
			}
			return null;
		}
		/// <summary>
		/// These type nr will not generate static zones because they are just markers
		/// </summary>
		private bool CalculationTimeGeneratesStatics(CalculationTimesCargo ct, List<CalculationStaticCargo> l)
		{
			switch (ct.TimeTypeNr)
			{
				case 110:
				case 111:
				case 123:
				case 125:
				case 130:
					return false;
				case 140:
					// Type 140 makes a zone only when an existing zone starts at that moment. The
					// entry's day number is one-based, hence the minus one against StartDag.
					return l.Exists(c => c.FraKlokke.AddDays(c.StartDag) == ct.CalculationTimeFromTime.AddDays(ct.CalculationTimeDayNumber - 1));
				default:
					return true;
			}
		}

		/// <summary>
		/// Adds each rounding row through BeregningskjemaSqlDB on one transaction helper. With a
		/// null transaction this method owns the helper: it aborts it on failure and finalizes it
		/// in the finally block. With a caller's transaction it does neither. Exceptions are logged
		/// and rethrown, so TraceExit is reached only on success.
		/// </summary>
		private void SaveCalculationRounding(List<CalculationRoundingCargo> calculationRoundingList, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { calculationRoundingList, transaction });
			ITransactionHelper trh = DataHelper.GetTransactionObject(transaction);
			try
			{
				BeregningskjemaSqlDB beregningskjemaDB = new BeregningskjemaSqlDB();
				foreach (var calculationRounding in calculationRoundingList)
				{
					beregningskjemaDB.AddCalculationRounding(calculationRounding, trh);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved lagring  av CalculationRounding", e);
				if (transaction == null)
					trh.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					trh.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Turns gant entries into time entries tagged with calculationFormId, skipping types -1
		/// and 0, and returns an empty list for null input. The input list is sorted in place by
		/// start time offset by StartDay. Types 110, 120, 150 and 100 also produce an end entry of
		/// type 111, 121, 151 or 101 at their end time. Types 1, 11, 12, 13, 14 and 20 may add type
		/// 0 fillers.
		/// </summary>
		protected List<CalculationTimesCargo> ConvertGantTimeList2CalculationTimeList(RelationCargoList<CalculationGantTimeCargo> relationCargoList, int calculationFormId, DateTime calculationStartTime, int startDay, DateTime calculationEndTime, int endDay)
		{
			List<CalculationTimesCargo> resultList = new List<CalculationTimesCargo>();
			if (relationCargoList != null)
			{
				bool nullZoneAdded = false;
				relationCargoList.Sort((gt, ct) => (gt.StartTime.AddDays(gt.StartDay.GetHashCode())).CompareTo(ct.StartTime.AddDays(ct.StartDay.GetHashCode())));
				foreach (CalculationGantTimeCargo calcGantTimeCargo in relationCargoList)
				{
					if (GantZoneTypeNotVirtualZone(calcGantTimeCargo.TimeType.BerTidsTyperNr))
					{
						int categoryNr = 0;
						// Category -999 is stored as 0.
						if (calcGantTimeCargo.Category != -999)
						{
							categoryNr = calcGantTimeCargo.Category;
						}
						CalculationTimesCargo ctc = new CalculationTimesCargo { CategoryNr = categoryNr, CalculationTimesName = calcGantTimeCargo.Name };
						ctc.TimeTypeNr = calcGantTimeCargo.TimeType.BerTidsTyperNr;
						ctc.CalculationTimeFromTime = calcGantTimeCargo.StartTime;
						ctc.CalculationTimeDayNumber = (int)calcGantTimeCargo.StartDay;
						ctc.CalculationRoundingAfter = calcGantTimeCargo.RoundingAfter;
						// For types 120 and 150 the start entry's rounding-before takes the break
						// length. The end entry below still gets RoundingBefore.
						if (ctc.TimeTypeNr == 120 || ctc.TimeTypeNr == 150)
						{
							ctc.CalculationRoundingBefore = calcGantTimeCargo.BreakLength;
						}
						else
						{
							ctc.CalculationRoundingBefore = calcGantTimeCargo.RoundingBefore;
						}
						ctc.SchemaNr = calculationFormId;
						if (ctc.TimeTypeNr == 110 || ctc.TimeTypeNr == 120 || ctc.TimeTypeNr == 150 || ctc.TimeTypeNr == 100)
						{
							CalculationTimesCargo endEntry = new CalculationTimesCargo { CategoryNr = categoryNr, CalculationTimesName = calcGantTimeCargo.Name };
							switch (ctc.TimeTypeNr)
							{
								case 110:
									endEntry.TimeTypeNr = 111;
									break;
								case 120:
									endEntry.TimeTypeNr = 121;
									break;
								case 150:
									endEntry.TimeTypeNr = 151;
									break;
								case 100:
									endEntry.TimeTypeNr = 101;
									break;
							}
							endEntry.CalculationTimeFromTime = calcGantTimeCargo.EndTime;
							endEntry.CalculationTimeDayNumber = (int)calcGantTimeCargo.EndDay;
							endEntry.CalculationRoundingAfter = calcGantTimeCargo.RoundingAfter;
							endEntry.CalculationRoundingBefore = calcGantTimeCargo.RoundingBefore;
							endEntry.SchemaNr = calculationFormId;
							// resultList is not sorted here, and the end entry is added ahead of
							// its start entry.
							resultList.Add(endEntry);
						}

						if (ctc.TimeTypeNr == 1
							|| ctc.TimeTypeNr == 11
							|| ctc.TimeTypeNr == 12
							|| ctc.TimeTypeNr == 13
							|| ctc.TimeTypeNr == 14
							|| ctc.TimeTypeNr == 20)
						{
							GantTimeTypeRow row = calcGantTimeCargo.GantRow;
							DateTime endTime = calcGantTimeCargo.EndTime.AddDays(calcGantTimeCargo.EndDay.GetHashCode());
							DateTime startTime = calcGantTimeCargo.StartTime.AddDays(calcGantTimeCargo.StartDay.GetHashCode());
							// Looks in the same gant row for a non-icon, non-virtual entry that
							// starts at or after this entry's end, or ends at or after the
							// calculation end. The entry can match itself through the second test.
							// If nothing matches, a type 0 filler is placed at this entry's end.
							CalculationGantTimeCargo lastTimeInRow = relationCargoList.Find(gt => gt.GantRow == row && (gt.StartTime.AddDays(gt.StartDay.GetHashCode()) >= endTime || gt.EndTime.AddDays(gt.EndDay.GetHashCode()) >= calculationEndTime.AddDays(endDay)) &&
								 GantZoneTypeNotVirtualZone(gt.TimeType.BerTidsTyperNr) && !gt.IsIcon);
							// Looks in the row for an entry starting at or before the calculation
							// start, or before this entry's start. The entry matches itself when
							// it starts at or before the calculation start.
							CalculationGantTimeCargo firstTimeInRow = relationCargoList.Find(gt => gt.GantRow == row && (gt.StartTime.AddDays(gt.StartDay.GetHashCode()) <= calculationStartTime.AddDays(startDay.GetHashCode()) || gt.StartTime.AddDays(gt.StartDay.GetHashCode()) < startTime) &&
								 GantZoneTypeNotVirtualZone(gt.TimeType.BerTidsTyperNr) && !gt.IsIcon);

							//if there is no IkkeTid after the last for a row, 
							//or if it does not start at calculationstarttime for the first for a row
							// insert dummyTime for calculation times
							if (lastTimeInRow == null)
							{
								CalculationTimesCargo endFiller = new CalculationTimesCargo { CategoryNr = 0, TimeTypeNr = 0, CalculationTimeFromTime = calcGantTimeCargo.EndTime, CalculationTimeDayNumber = (int)calcGantTimeCargo.EndDay };
								endFiller.SchemaNr = calculationFormId;
								resultList.Add(endFiller);
							}
							// nullZoneAdded is shared by all rows, so each call adds at most one
							// start filler, at calculationStartTime on startDay.
							if (firstTimeInRow == null && !nullZoneAdded)
							{
								CalculationTimesCargo startFiller = new CalculationTimesCargo { CategoryNr = 0, TimeTypeNr = 0, CalculationTimeFromTime = calculationStartTime, CalculationTimeDayNumber = startDay };
								startFiller.SchemaNr = calculationFormId;
								resultList.Add(startFiller);
								nullZoneAdded = true;
							}
						}
						resultList.Add(ctc);
					}
				}
			}
			return resultList;
		}

		/// <summary>
		/// Type numbers -1 and 0 count as virtual, and any other number is kept. The type 0 fillers
		/// above are created directly and never pass through this check.
		/// </summary>
		private bool GantZoneTypeNotVirtualZone(int gantTimeType)
		{
			if (gantTimeType == -1 || gantTimeType == 0) return false;
			return true;
		}
	}
}
