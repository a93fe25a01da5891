using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.DataMonitor;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using PublicConstants = SupportLibrary.SupportLib.PublicConstants;

namespace Calmeria.Service
{
	using log4net;

	public partial class AvvikService : AbstractService
	{
		#region Private Methods

		/// <param name="originalCargo">Is null when creating new incidents, is not null when editing existing incidents</param>
		/// <exception cref="OverlappingSickLeavesException">If the edited sick leave overlaps with another existing sick leave</exception>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void CheckSickLeaveCargoOverlap(AnsattAvvikCargo editedCargo, SickLeaveSaveHelper helper, AnsattAvvikCargo originalCargo = null)
		{
			// Create a DateTimeInterval for the incident being saved
			var editedTilDato = editedCargo.HasEndDate() ? editedCargo.TilDato : PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
			// Open-ended edits get the Wintid max date as their end, so an open sick leave
			// overlaps everything on or after its start. The final false argument is passed to
			// every interval built in this method.
			var editedDti = new DateTimeInterval(editedCargo.FraDato, editedTilDato, false);

			// Default list of sick leaves
			var overlappingAvvik = helper.SickLeaveMap.Where(x =>
			{
				if (x.AvvikType == "F")
				{
					// Stored sick leaves without an end date are widened to the same max date, so
					// two open sick leaves always overlap.
					var dbTilDato = x.HasEndDate() ? x.TilDato : PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
					var dti = new DateTimeInterval(x.FraDato, dbTilDato, false);
					return editedDti.DateIntervalsHaveOverlapInclusive(dti);
				}

				return false;
			}).ToList();

			if (overlappingAvvik.IsNullOrEmpty())
			{
				// Fallback for incidents with incident codes the employee tenant has chosen to mark as sick leave ("Arbeidsgiverperiode")
				overlappingAvvik = helper.SickLeaveMap.Where(x =>
				{
					// The fallback runs only when no "F" row overlapped, so an "F" overlap is
					// never mixed with code-based absences in the count below. Only "A" rows whose
					// AvvikNr is in the tenant's sick-leave code list take part.
					if (x.AvvikType == "A" && helper.SickLeaveIncidentAbsenceCodes.Any(y => y == x.AvvikNr))
					{
						// TilDato is used as stored here, with no open-end substitution, unlike
						// the "F" branch above.
						var dti = new DateTimeInterval(x.FraDato, x.TilDato, false);
						return editedDti.DateIntervalsHaveOverlapInclusive(dti);
					}

					return false;
				}).ToList();
			}

			// A new incident (originalCargo null) is rejected on any overlap. An edit is rejected
			// on two or more, and allowed on one only when that one matches the original's dates.
			if (overlappingAvvik.Count > 0)
			{
				if (originalCargo != null)
				{
					if (overlappingAvvik.Count > 1)
					{
						// We have more than one overlap, in this case we do not allow the edit
						throw new OverlappingSickLeavesException("Overlappende avvik");
					}

					// If there is only one overlapping incident and the date interval is the same as the
					// incident we are editing, it is still okay as we are not increasing the interval
					var overlappingAvvikItem = overlappingAvvik.First();
					// An original without an end date is compared using the Wintid min date, not
					// the max date used for the edited interval.
					var originalTilDato = originalCargo.HasEndDate()
						? originalCargo.TilDato
						: PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

					// Both dates must match exactly. Any difference in start or end counts as a
					// new overlap and is rejected.
					if (originalCargo.FraDato.CompareTo(overlappingAvvikItem.FraDato) == 0 &&
						originalTilDato.CompareTo(overlappingAvvikItem.TilDato) == 0)
					{
						// The edited sick leave has the same date interval as our only overlapping sick leave, so let's allow it
						return;
					}

					throw new OverlappingSickLeavesException("Overlappende avvik");
				}

				throw new OverlappingSickLeavesException("Overlappende avvik");
			}
		}

		/// <exception cref="OverlappingSickLeavesException">If the edited sick leave overlaps with another existing sick leave</exception>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void SjekkOverlappendeAnsattAvvik(AnsattAvvikCargo aac, AnsattAvvikCargo aacGammelt, ITransactionHelper transaction)
		{
			var sickLeaveService = new SickLeaveService();
			var transactionObject = transaction.GetTransactionObject();

			AnsattAvvikListe aacList;

			try
			{
				// Wintid gives TilDato some weird future date when the TilDato should be left empty.
				// We replace that with the actual date here so that the Overlap-check in the SQL function does
				// NOT see that weird TilDato as overlapping with other intervals!
				var aacCopy = aac.Copy();
				// The copy keeps the caller's cargo unchanged. Only the copy sent to the SQL check
				// gets the max date in place of the Wintid empty value.
				if (aac.TilDato.IsWintidEmpty())
				{
					aacCopy.TilDato = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
				}

				// Default function
				var tmpAacList = _avvikSqlDb.SjekkAnsattAvvik(aacCopy, transactionObject);

				// Fallback for incidents with incident codes the employee tenant has chosen to mark as sick leave ("Arbeidsgiverperiode")
				if (tmpAacList.Count == 0)
				{
					// The code list is loaded only when the default check found nothing, so the
					// extra query is skipped once an overlap is known.
					var sickLeaveIncidentAbsenceCodes = sickLeaveService.ListAbsenceCodesForSickLeaveIncidents(transactionObject);
					if (sickLeaveIncidentAbsenceCodes.Count > 0)
					{
						// With an empty code list this query is not run, and aacList stays empty,
						// so no overlap is reported.
						tmpAacList = _avvikSqlDb.SjekkAnsattAvvikFasteFravaer(aacCopy, sickLeaveIncidentAbsenceCodes, transactionObject);
					}
				}

				aacList = tmpAacList;
			}
			catch(Exception)
			{
				// Abort and finalize only run when no transaction was passed in. A caller-owned
				// transaction is left for the caller to commit or roll back.
				if (transaction == null)
					transactionObject.Abort();
				
				throw;
			}
			finally
			{
				if (transaction == null)
					transactionObject.FinalizeTransaction();
			}

			// Same acceptance rule as CheckSickLeaveCargoOverlap: new incidents allow no
			// overlap, and edits allow at most one, with identical dates.
			if (aacList.Count > 0)
			{
				if (aacGammelt != null)
				{
					if (aacList.Count > 1)
					{
						// We have more than one overlap, in this case we do not allow the edit
						throw new OverlappingSickLeavesException("Overlappende avvik");
					}
					else
					{
						// If there is only one overlapping incident and the date interval is the same as the
						// incident we are editing, it is still okay as we are not increasing the interval
						var aacSammeDatoOgType = aacList[0];
						if (aacGammelt.FraDato.CompareTo(aacSammeDatoOgType.FraDato) == 0 &&
						    aacGammelt.TilDato.CompareTo(aacSammeDatoOgType.TilDato) == 0)
						{
							// all is well
							return;
						}
						else
						{
							throw new OverlappingSickLeavesException("Overlappende avvik");
						}
					}
				}
				throw new OverlappingSickLeavesException("Overlappende avvik");
			}
		}

		/// <summary>
		/// Sick-leave follow-up counts as on for Norway, or when no country is set, and off
		/// elsewhere.
		/// </summary>
		/// <returns>true / false depending on if country is norway or not</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool IsSickLeaveFollowUpEnabled(ITransactionHelper transaction, WtSystemCargo landCargo = null)
		{
			var tilleggsfravaerBoolean = false;
			var transactionObject = transaction.GetTransactionObject();

			try
			{
				// A missing setting, or one still marked IsNew, counts as "norge". The match is
				// exact and case-sensitive, so "Norge" gives false.
				var land = landCargo != null && !landCargo.IsNew ? landCargo.Value : "norge";
				tilleggsfravaerBoolean = land == "norge";
			}
			catch (Exception)
			{
				if (transaction == null)
					transactionObject.Abort();

				throw;
			}
			finally
			{
				if (transaction == null)
					transactionObject.FinalizeTransaction();
			}

			return tilleggsfravaerBoolean;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SjekkOverlappendeAnsattAvvik(AnsattAvvikCargo aac, AnsattAvvikCargo aacGammelt)
		{
			SjekkOverlappendeAnsattAvvik(aac, aacGammelt, null);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public DateTime FindDateOfOldestSykemeldingFollowingKarens(List<long> positionsIdList, DateTime startDato, 
			int arbeidsgiverPeriode, List<int> fravaersKoder)
		{
			return FindDateOfOldestSykemeldingFollowingKarens(positionsIdList, startDato, arbeidsgiverPeriode, fravaersKoder, null);
		}

		/// <summary>
		/// Method responsible of finding the first date for an initial sick-leave. This could be in the past
		/// if there are dates before the specified start date due to the arbeidsgiverperiode.
		/// If no sick leave is found within the arbeidsgiverperiode, the oldest open sick leave starting before the start date is used.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal DateTime FindDateOfOldestSykemeldingFollowingKarens(List<long> positionsIdList, 
																	DateTime startDato, 
																	int arbeidsgiverperiode, 
																	List<int> sickLeaveCodes, 
																	ITransactionHelper transaction)
		{
			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// The search window is the arbeidsgiverperiode days ending on startDato, both ends
				// included. Example: startDato 20th with arbeidsgiverperiode 16 searches from the
				// 5th to the 20th.
				var result = _avvikSqlDb.FindDateOfOldestSykemeldingInPeriodByEndDate(positionsIdList, startDato, startDato.AddDays(-arbeidsgiverperiode + 1), sickLeaveCodes, transactionObject);

				// An empty Wintid date from the first query means no sick leave ended inside the
				// window, so the search falls back to open sick leaves.
				if (result.IsWintidEmpty())
				{
					// No result was found for the specified karens period, so we look for the first date marked as open
					// sick leave (tildato empty) before startdato
					result = _avvikSqlDb.FindDateOfOldestOpenSykemeldingThatStartsBeforeDate(positionsIdList, startDato, sickLeaveCodes, transactionObject);
				}

				return result;
			}
			catch
			{
				if (transaction == null)
					transactionObject.Abort();

				throw;
			}
			finally
			{
				if (transaction == null)
					transactionObject.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Finds all incidents on all positions between startDate and endDate
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public AnsattAvvikListe ListAvvikBetweenDates(DateTime startDate, DateTime endDate)
		{
			return ListAvvikBetweenDates(startDate, endDate, null);
		}

		/// <summary>
		/// Finds all incidents on all positions between startDate and endDate
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal AnsattAvvikListe ListAvvikBetweenDates(DateTime startDate, DateTime endDate, ITransactionHelper transaction)
		{
			var dtObject = transaction.GetTransactionObject();
			try
			{
				return _avvikSqlDb.ListAvvikForAnsatteBetweenDates(startDate, endDate, dtObject);
			}
			catch (Exception)
			{
				if (transaction == null)
					dtObject.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					dtObject.FinalizeTransaction();
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void DeleteOnePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(long positionId, List<DateTime> dateList)
		{
			DeletePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(new List<long> { positionId }, dateList, null);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void DeletePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(List<long> positionsList, List<DateTime> dateList)
		{
			DeletePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(positionsList, dateList, null);
		}

		/// <summary>
		/// Copies all deviation items found by searching the ansatt_avvik_kalender table for a list of positions
		/// on a list of dates. The deviations are then saved in the ansatt_avvik_kalender_historikk table + logging
		/// of all the employees that were affected by the markondager table updates. Unlogged changes: overfort
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void DeletePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(List<long> positionsList, List<DateTime> dateList,
			ITransactionHelper transaction)
		{
			var dtObject = transaction.GetTransactionObject();

			try
			{
				// The check sits inside the try, so an empty list still aborts and finalizes a
				// transaction this method opened itself.
				if (positionsList == null || positionsList.Count == 0 || dateList == null || dateList.Count == 0)
				{
					throw new InvalidParameterException("No input parameters specified for positionlist or datelist");
				}

				// Cache for getting approval status for all positions on all dates later
				// Key is the position number and value contains the day registrations for that position
				var approvedStatusDictionary = new Dictionary<long, List<AnsattDatoCargo>>();

				// Check if we have to look up information about approval status in the markondag table
				if (dateList.Any(x => x.Date <= DateTime.Today))
				{
					// Cache the result for the stuff that happened before today on all positions in positionsList
					// Do this first, so we don't get unwanted lockwaits later
					foreach (var positionId in positionsList.Distinct())
					{
						var approvedStatusList = _registreringService.ListAnsattDatoCargosForPositionOnDatesInList(
							positionId,
							dateList, dtObject);

						approvedStatusDictionary.Add(positionId, approvedStatusList);
					}
				}

				// List all deviations for positionList but only on dates in dateList
				var deviationList = _avvikSqlDb.ListDeviationCalendarsForPositionsOnDates(positionsList, dateList, dtObject);

				foreach (var deviation in deviationList)
				{
					// Find approval status for the deviation
					var anSattDatoCargos = approvedStatusDictionary.FirstOrDefault(x => x.Key == deviation.AnsattNr).Value;
					var anSattDatoCargo = anSattDatoCargos?.FirstOrDefault(x => x.Dato == deviation.Dato);
					// Any nonzero Godkjent blocks deletion, so the calendar entry and its
					// markondag row are both kept as they are.
					if (anSattDatoCargo != null && anSattDatoCargo.Godkjent != 0)
					{
						// The day is approved, we cannot delete it since the registration made that day is approved!
						Log.Info("Blocked attempt to delete deviation cargo for an approved deviation calendar entry on " +
						         $"{deviation.Dato.ToShortDateString()} for positionId {deviation.AnsattNr}");

						continue;
					}
						
					// Save entry in the ansatt_avvik_kalender_historikk table first
					// ...then delete it from ansatt_avvik_kalender
					Log.Info($"Saving deviation entry to historic table on {deviation.Dato.ToShortDateString()} for positionId {deviation.AnsattNr}"
						  + " and then deleting it from ansatt_avvik_kalender");
					// The history row is written before the delete, so the entry is never gone
					// without a historic copy within the same transaction.
					_ansattService.SaveHistoricDeviationCargoOnDateForPosition(deviation, dtObject);
					_ansattService.DeleteEmployeeDeviationCalendarDataInInterval(deviation.AnsattNr, deviation.Dato, deviation.Dato,
						dtObject);

					// Update Markondag...stupid...but the feature team wants it this way and the robot that updates MskjemaNr and PSkjemaNr does not
					// always update MSkjemaKorrektert and PSkjemaKorrektert table :(
					if (anSattDatoCargo != null)
					{
						// int.MinValue means "no form" on both cargos. Only the form types
						// actually present on the deleted deviation are cleared, and BerKode is
						// reset with either.
						if (deviation.MSkjemaNr != int.MinValue)
						{
							anSattDatoCargo.MSkjema = int.MinValue;
							anSattDatoCargo.KorrMskjema = int.MinValue;
							anSattDatoCargo.BerKode = 0;
						}

						if (deviation.PSkjemaNr != int.MinValue)
						{
							anSattDatoCargo.PSkjema = int.MinValue;
							anSattDatoCargo.KorrPskjema = int.MinValue;
							anSattDatoCargo.BerKode = 0;
						}

						// markondag is written only when one of the fields above changed.
						if (anSattDatoCargo.IsChanged)
						{
							_registreringService.LagreAnsattDato(anSattDatoCargo, dtObject);
						}
					}
				}

				// Save a log entry specifying that Markondag data has changed
				DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.DayScheme, dtObject);
			}
			catch (Exception)
			{
				if (transaction == null)
					dtObject.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					dtObject.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Finds all incidents on start and end date (inclusive,inclusive)
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public AnsattAvvikListe ListAvvikForPositionBetweenDates(DateTime startDate, DateTime endDate, long positionId)
		{
			return ListAvvikForPositionBetweenDates(startDate, endDate, positionId, null);
		}

		/// <summary>
		/// Finds all incidents on start and end date (inclusive,inclusive)
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal AnsattAvvikListe ListAvvikForPositionBetweenDates(DateTime startDate, DateTime endDate, long positionId, ITransactionHelper transaction)
		{
			var dtObject = transaction.GetTransactionObject();
			try
			{
				return _avvikSqlDb.ListAvvikForAnsattBetweenDates(startDate, endDate, positionId, dtObject);
			}
			catch (Exception)
			{
				if (transaction == null)
					dtObject.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					dtObject.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Ends all incidents for the old position and creates new incidents for the new position so that new_pos = old_pos up until point
		/// </summary>
		/// <param name="point">The point of merge due to the removal of the old position</param>
		/// <param name="moveFromStart">Are we moving everything from the start (ignoring the point), or are we moving everything from and including the point?</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void EndAndMoveSickLeaveToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart)
		{
			EndAndMoveSickLeaveToNewPosition(oldPositionId, newPositionId, point, moveFromStart, null);
		}

		/// <summary>
		/// Ends all incidents for the old position and creates new incidents for the new position so that new_pos = old_pos up until point
		/// </summary>
		/// <param name="point">The point of merge due to the removal of the old position</param>
		/// <param name="moveFromStart">Are we moving everything from the start (ignoring the point), or are we moving everything from and including the point?</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void EndAndMoveSickLeaveToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart, ITransactionHelper transaction)
		{
			var transactionObject = transaction.GetTransactionObject();
			try
			{
				var oldAvvikListe = _avvikSqlDb.ListDeviationsOnPosition(oldPositionId, transactionObject);
				if (moveFromStart)
				{
					// An incident that started before point is split in two. The new position gets
					// FraDato through point, and the old row is saved again starting the day after
					// point. Example: a 1st–30th leave with point on the 10th becomes 1st–10th on
					// the new position and 11th–30th on the old one.
					foreach (var aac in oldAvvikListe.Values.Where(dto => dto.FraDato.CompareTo(point) < 0))
					{
						var newAac = new AnsattAvvikCargo
							{
								AnsattNr = newPositionId,
								AvvikFlagg = aac.AvvikFlagg,
								AvvikNr = aac.AvvikNr,
								AvvikType = aac.AvvikType,
								AvvikVerdi = aac.AvvikVerdi,
								FraDato = aac.FraDato,
								TilDato = point,
								Overfort = aac.Overfort,
								UseHourlyWageRule = aac.UseHourlyWageRule
							};
						// The delete runs before either save, so the old key is freed before a row
						// with the same position is saved again.
						_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
						_avvikSqlDb.SaveNewSickLeave(newAac, transactionObject);
						aac.FraDato = point.AddDays(1);
						_avvikSqlDb.SaveNewSickLeave(aac, transactionObject);
					}

					// Incidents starting on or after point move whole. Only AnsattNr changes, and
					// they are deleted first, then saved under the new position.
					foreach (var aac in oldAvvikListe.Values.Where(dto => dto.FraDato.CompareTo(point) >= 0))
					{
						// slett gammel og lagre ny med nytt ansattnr
						_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
						aac.AnsattNr = newPositionId;
						_avvikSqlDb.SaveNewSickLeave(aac, transactionObject);
					}
				}
				else
				{
					// Here the split is the other way round. The new position gets point through
					// the old TilDato, and the old row ends the day before point. Incidents
					// starting exactly on point fall in this loop, not the next one.
					foreach (var aac in oldAvvikListe.Values.Where(dto => dto.FraDato.CompareTo(point) <= 0))
					{
						var newAac = new AnsattAvvikCargo
							{
								AnsattNr = newPositionId,
								AvvikFlagg = aac.AvvikFlagg,
								AvvikNr = aac.AvvikNr,
								AvvikType = aac.AvvikType,
								AvvikVerdi = aac.AvvikVerdi,
								FraDato = point,
								TilDato = aac.TilDato,
								Overfort = aac.Overfort,
								UseHourlyWageRule = aac.UseHourlyWageRule
							};
						_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
						_avvikSqlDb.SaveNewSickLeave(newAac, transactionObject);
						// Example: a 1st–30th leave with point on the 10th leaves 1st–9th on the
						// old position and gives 10th–30th to the new one.
						aac.TilDato = point.AddDays(-1);
						_avvikSqlDb.SaveNewSickLeave(aac, transactionObject);
					}

					foreach (var aac in oldAvvikListe.Values.Where(dto => dto.FraDato.CompareTo(point) > 0))
					{
						// slett gammel og lagre ny med nytt ansattnr
						_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
						aac.AnsattNr = newPositionId;
						_avvikSqlDb.SaveNewSickLeave(aac, transactionObject);
					}
				}
			}
			catch (Exception)
			{
				if (transaction == null)
					transactionObject.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					transactionObject.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Moves the sick leaves of the old position that start on or before the end date to the new position. Sick leaves that run past
		/// the end date are split: the part up to the end date is saved on the new position, the rest stays on the old position.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void EndAndMoveSickLeaveToNewPositionEnd(long oldPositionId, long newPositionId, DateTime newPositionEndDate)
		{
			EndAndMoveSickLeaveToNewPositionEnd(oldPositionId, newPositionId, newPositionEndDate, null);
		}

		/// <summary>
		/// Moves the sick leaves of the old position that start on or before the end date to the new position. Sick leaves that run past
		/// the end date are split: the part up to the end date is saved on the new position, the rest stays on the old position.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void EndAndMoveSickLeaveToNewPositionEnd(long oldPositionId, long newPositionId, DateTime newPositionEndDate, ITransactionHelper transaction)
		{
			var transactionObject = transaction.GetTransactionObject();
			try
			{
				var oldAvvikListe = _avvikSqlDb.ListDeviationsOnPosition(oldPositionId, transactionObject);
				// Incidents starting after newPositionEndDate are left on the old position
				// untouched.
				var startedBeforeEndList = oldAvvikListe.Values.Where(x => x.FraDato <= newPositionEndDate).ToList();
				// An open TilDato is compared as stored, so where and how it sorts decides whether
				// the incident is moved whole or split.
				var finishedBeforeEndList = startedBeforeEndList.Where(x => x.TilDato <= newPositionEndDate).ToList();
				// If it finishes after the last day of this employees position, we have to create a new sickleave with the same attributes except the ansattnr
				foreach (var aac in startedBeforeEndList.Except(finishedBeforeEndList))
				{
					var newAac = new AnsattAvvikCargo
						{
							AnsattNr = newPositionId,
							AvvikFlagg = aac.AvvikFlagg,
							AvvikNr = aac.AvvikNr,
							AvvikType = aac.AvvikType,
							AvvikVerdi = aac.AvvikVerdi,
							FraDato = aac.FraDato,
							TilDato = newPositionEndDate,
							Overfort = aac.Overfort,
							UseHourlyWageRule = aac.UseHourlyWageRule
						};
					// The piece for the new position is saved before the old row is deleted,
					// unlike EndAndMoveSickLeaveToNewPosition.
					_avvikSqlDb.SaveNewSickLeave(newAac, transactionObject);
					_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
					// Example: a 1st–30th leave with the end date on the 10th gives 1st–10th on
					// the new position, and 11th–30th stays on the old one.
					aac.FraDato = newPositionEndDate.AddDays(1);
					_avvikSqlDb.SaveNewSickLeave(aac, transactionObject);
				}
				// Move all incidents that finish on or before the end of this position to the new position
				foreach (var aac in finishedBeforeEndList)
				{
					_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
					aac.AnsattNr = newPositionId;
					_avvikSqlDb.SaveNewSickLeave(aac, transactionObject);
				}
			}
			catch (Exception)
			{
				if (transaction == null)
					transactionObject.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					transactionObject.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Ends specific incidents on a given date
		/// </summary>
		/// <param name="deleteFromStart">are we deleting everything from the start (ignoring the point), or are we deleting everything from and including the point?</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void EndAndDeleteSickLeavesOnOrAfterDate(long positionId, DateTime point, bool deleteFromStart)
		{
			// The transaction argument comes before deleteFromStart here, unlike in the other
			// overloads.
			EndAndDeleteSickLeavesOnOrAfterDate(positionId, point, null, deleteFromStart);
		}

		/// <summary>
		/// Ends specific incidents on a given date
		/// </summary>
		/// <param name="deleteFromStart">are we deleting everything from the start (ignoring the point), or are we deleting everything from and including the point?</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void EndAndDeleteSickLeavesOnOrAfterDate(long positionId, DateTime point, ITransactionHelper transaction, bool deleteFromStart)
		{
			var transactionObject = transaction.GetTransactionObject();
			try
			{
				var oldAvvikListe = _avvikSqlDb.ListDeviationsOnPosition(positionId, transactionObject);
				if (deleteFromStart)
				{
					// Incidents starting before point are cut to begin the day after point. Those
					// starting on or after point are deleted outright.
					foreach (var aac in oldAvvikListe.Values.Where(x => x.FraDato.CompareTo(point) < 0))
					{
						_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
						aac.FraDato = point.AddDays(1);
						_avvikSqlDb.SaveNewSickLeave(aac, transactionObject);
					}

					foreach (var aac in oldAvvikListe.Values.Where(x => x.FraDato.CompareTo(point) >= 0))
					{
						_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
					}
				}
				else
				{
					// Incidents starting on or before point are ended the day before point, and
					// later ones are deleted. An incident starting exactly on point is saved with
					// TilDato before its FraDato.
					foreach (var aac in oldAvvikListe.Values.Where(x => x.FraDato.CompareTo(point) <= 0))
					{
						_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
						aac.TilDato = point.AddDays(-1);
						_avvikSqlDb.SaveNewSickLeave(aac, transactionObject);
					}

					foreach (var aac in oldAvvikListe.Values.Where(x => x.FraDato.CompareTo(point) > 0))
					{
						_avvikSqlDb.DeleteSickLeave(aac, transactionObject);
					}
				}
			}
			catch (Exception)
			{
				if (transaction == null)
					transactionObject.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					transactionObject.FinalizeTransaction();
			}
		}

		#endregion
	}
}
