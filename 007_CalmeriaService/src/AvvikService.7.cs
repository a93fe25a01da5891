using System;
using System.Collections.Generic;
using System.Linq;

using SupportLibrary.Data;
using SupportLibrary.Logging;

using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.Enums;
using Calmeria.Cargo.Exceptions;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Service
{
	public partial class AvvikService : AbstractService
	{
		#region Private variables
		
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AvvikService));
		
		#endregion
		
		#region public

		/// <summary>
		/// Henter alle avvik for stilling for angitt periode
		/// </summary>
		/// <param name="startDate">Startperioden</param>
		/// <param name="endDate">Sluttperioden</param>
		/// <param name="positionId">Stillingen som skal søkes etter avvik i</param>		
		public AnsattAvvikListe ListAvvikForPositionBetweenDates(DateTime startDate, DateTime endDate, long positionId)
		{
			// A null transaction makes the overload create and finalize its own.
			return ListAvvikForPositionBetweenDates(startDate, endDate, positionId, null);
		}
		
		/// <summary>
		/// Henter alle avvik for stilling for angitt periode
		/// </summary>
		/// <param name="startDate">Startperioden</param>
		/// <param name="endDate">Sluttperioden</param>
		/// <param name="positionId">Stillingen som skal søkes etter avvik i</param>
		/// <param name="transaction">Eventuell eksisterende transaksjon</param>
		/// <returns>Alle avvik for stilling for angitt periode</returns>
		internal AnsattAvvikListe ListAvvikForPositionBetweenDates(DateTime startDate, DateTime endDate, long positionId, ITransactionHelper transaction)
		{
			// When the caller passes a transaction, that transaction is used. Otherwise a new one
			// is made, and this method alone owns it. Only the owner may abort or finalize it.
			ITransactionHelper theTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				return _avvikSqlDb.ListDeviationsOnPosition(positionId, startDate, endDate, null, theTransaction);
			}
			catch (Exception)
			{
				// A caller's transaction is not aborted here, so the caller decides whether its
				// other work is rolled back. The exception is still rethrown.
				if (transaction == null)
					theTransaction.Abort();

				throw;
			}
			finally
			{
				// Only a transaction created in this method is finalized here. A transaction
				// passed in must stay open for the caller's later steps.
				if (transaction == null)
					theTransaction.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Flytter sykdomsfravær fra en stilling til en annen stilling.
		/// </summary>
		/// <param name="oldPositionId">Den gamle stillingen (hvor det registrerte sykefraværet er i dag)</param>
		/// <param name="newPositionId">Den nye stillingen (hvor sykefraværet skal flyttes til)</param>
		/// <param name="point">dato som angir når sykefraværet er avsluttet oppå den gamle stillingen og når det er begynt på den nye stillingen</param>	
		/// <param name="moveFromStart">Om sykefråvær skal flyttes fra begynnelsen av sykefraværet eller fra selve datoen</param>	
		public void EndAndMoveSickLeaveToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart)
		{
			// A null transaction makes the overload create, commit and finalize its own.
			this.EndAndMoveSickLeaveToNewPosition(oldPositionId, newPositionId, point, moveFromStart, null);
		}

		/// <summary>
		/// Flytter sykdomsfravær fra en stilling til en annen stilling.
		/// </summary>
		/// <param name="oldPositionId">Den gamle stillingen (hvor det registrerte sykefraværet er i dag)</param>
		/// <param name="newPositionId">Den nye stillingen (hvor sykefraværet skal flyttes til)</param>
		/// <param name="point">dato som angir når sykefraværet er avsluttet oppå den gamle stillingen og når det er begynt på den nye stillingen</param>
		/// <param name="moveFromStart">Om sykefråvær skal flyttes fra begynnelsen av sykefraværet eller fra selve datoen</param>	
		/// <param name="transaction">Eventuell eksisterende transaksjon</param>	
		internal void EndAndMoveSickLeaveToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart, ITransactionHelper transaction)
		{
			// The same ownership rule for the transaction applies as in
			// ListAvvikForPositionBetweenDates.
			ITransactionHelper theTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				//Hent alle avvik for stillingsid som id har valgt
				AnsattAvvikListe avvikListe = this.ListAvvikForPositionBetweenDates(SqlDateTime.MinValue, SqlDateTime.MaxValue, oldPositionId, theTransaction);

				foreach (AnsattAvvikCargo ansattAvvik in avvikListe)
				{
					if (ansattAvvik.IsSickLeaveDeviation && ansattAvvik.IsActiveDeviation)
					{
						//Hvis avviket vi ser på ikke overlapper med flytt dato, hopp til neste
						if (!ansattAvvik.Date.DateTimePeriod.HasInside(point)) continue;

						if (moveFromStart)
						{
							//Avvik ligger før flytt dato. Sluttdato settes til dagen før flytt dato
							if (point > ansattAvvik.Date.FromDate)
								_avvikSqlDb.Update(ansattAvvik.Id, ansattAvvik.Objectguid, ansattAvvik.Date.FromDate, point.Subtract(new TimeSpan(1,0,0,0)), ansattAvvik.Date.Absencecode, theTransaction, false);
							//Avvik ligger etter flytt dato. Flyttes til ny stilling.
							else if (point <= ansattAvvik.Date.FromDate)
								_avvikSqlDb.Update(ansattAvvik.Id, ansattAvvik.Objectguid, point, ansattAvvik.Date.ToDate, ansattAvvik.Date.Absencecode, newPositionId, theTransaction, false);
						}
					}
				}
				// The commit only happens when the transaction is still active, so one supplied by
				// a caller may be committed here too.
				theTransaction.CommitIfActive();
			}
			catch (Exception)
			{
				if (transaction == null)
					theTransaction.Abort();

				throw;
			}
			finally
			{
				if (transaction == null)
					theTransaction.FinalizeTransaction();
			}
		}

		public void EndAndMoveSickLeaveToNewPositionEnd(long oldPositionId, long newPositionId, DateTime newPositionEndDate)
		{
			// A null transaction makes the overload create, commit and finalize its own.
			this.EndAndMoveSickLeaveToNewPositionEnd(oldPositionId, newPositionId, newPositionEndDate, null);
		}

		/// <summary>
		/// Flytter sykdomsfravær fra en stilling til en annen stilling.
		/// </summary>
		/// <param name="oldPositionId">Den gamle stillingen (hvor det registrerte sykefraværet er i dag)</param>
		/// <param name="newPositionId">Den nye stillingen (hvor sykefraværet skal flyttes til)</param>
		/// <param name="newPositionEndDate">Den nye stillingens sluttdato</param>
		/// <param name="transaction">Eventuell eksisterende transaksjon</param>	
		internal void EndAndMoveSickLeaveToNewPositionEnd(long oldPositionId, long newPositionId, DateTime newPositionEndDate, ITransactionHelper transaction)
		{
			ITransactionHelper theTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				//Hent alle avvik for stillingsid som id har valgt
				AnsattAvvikListe avvikListe = this.ListAvvikForPositionBetweenDates(SqlDateTime.MinValue, SqlDateTime.MaxValue, oldPositionId, theTransaction);
	
				//For hvert avvik som er sykefravær og er aktivt
				foreach (AnsattAvvikCargo ansattAvvik in avvikListe)
				{
					if (ansattAvvik.IsSickLeaveDeviation && ansattAvvik.IsActiveDeviation)
					{
						//Hvis avviket startdato er før ny periodes sluttdato. Flyttes til nye stillingen med periode som starter opp rett etter nye stillingens endperiode
						if (newPositionEndDate >= ansattAvvik.Date.FromDate)
						{
							_avvikSqlDb.Update(ansattAvvik.Id, ansattAvvik.Objectguid, newPositionEndDate.AddDays(1), ansattAvvik.Date.ToDate, ansattAvvik.Date.Absencecode, newPositionId, theTransaction, false);
						}
						//Hvis avviket startdato er etter ny periodes sluttdato. Det passiveres
						else
						{
							// A sick leave starting after the new position's end date is
							// passivated instead of moved. The registration remains, but it is no
							// longer active.
							_avvikSqlDb.Passivate(ansattAvvik.Id);
						}
					}
				}			
				theTransaction.CommitIfActive();
			}
			catch (Exception)
			{
				if (transaction == null)
					theTransaction.Abort();

				throw;
			}
			finally
			{
				if (transaction == null)
					theTransaction.FinalizeTransaction();
			}
		}

		#endregion

		#region internal

		/// <summary>
		/// Endrer sluttperiode på sykefravær til dagen før valgt dato og eventuelt sletter fravær som starter på valgt dato og frem i tid
		/// </summary>
		/// <param name="positionId">Stillingsid</param>
		/// <param name="point">dato som skal behandles</param>
		/// <param name="deleteFromStart">om det skal slettes fra begynnelsen av sykefraværet eller selve datoen</param>
		public void EndAndDeleteSickLeavesOnOrAfterDate(long positionId, DateTime point, bool deleteFromStart)
		{
			// A null transaction is passed to the overload.
			this.EndAndDeleteSickLeavesOnOrAfterDate(positionId, point, null, deleteFromStart);
		}

		/// <summary>
		/// Endrer sluttperiode på sykefravær til dagen før valgt dato og eventuelt sletter fravær som starter på valgt dato og frem i tid
		/// </summary>
		/// <param name="positionId">Stillingsid</param>
		/// <param name="point">dato som skal behandles</param>
		/// <param name="transaction">Eventuell eksisterende transaksjon</param>
		/// <param name="deleteFromStart">om det skal slettes fra begynnelsen av sykefraværet eller selve datoen</param>
		internal void EndAndDeleteSickLeavesOnOrAfterDate(long positionId, DateTime point, ITransactionHelper transaction, bool deleteFromStart)
		{
			// The same ownership rule for the transaction applies, but this method itself has no
			// abort, commit or finalize step.
			ITransactionHelper theTransaction = DataHelper.GetTransactionObject(transaction);

			// hent alle avvik for stillingsid som er valgt
			AnsattAvvikListe avvikListe = this.ListAvvikForPositionBetweenDates(SqlDateTime.MinValue, SqlDateTime.MaxValue, positionId, theTransaction);

			foreach (AnsattAvvikCargo ansattAvvik in avvikListe)
			{
				if (ansattAvvik.IsSickLeaveDeviation && ansattAvvik.IsActiveDeviation)
				{
					// endre sluttperiode til dagen før valgt dato sykefravær som starter før valgt dato og slutter på eller etter valgt dato
					if (ansattAvvik.Date.FromDate < point && (ansattAvvik.Date.ToDate == null || ansattAvvik.Date.ToDate >= point))
					{
						// For example, a leave from 1 March with no end and a date of 10 March
						// ends on 9 March.
						_avvikSqlDb.Update(ansattAvvik.Id, ansattAvvik.Objectguid, ansattAvvik.Date.FromDate, point.Subtract(new TimeSpan(1,0,0,0)), ansattAvvik.Date.Absencecode, theTransaction);
					}
					// slett fravær som starter på valgt dato og frem i tid
					else if ((ansattAvvik.Date.FromDate >= point && deleteFromStart) || (ansattAvvik.Date.FromDate > point && !deleteFromStart))
					{
						if (deleteFromStart)
						{
							// The end date is set to the day before the date before the row is
							// deleted. The order of these two calls must be kept.
							_avvikSqlDb.Update(ansattAvvik.Id, ansattAvvik.Objectguid, ansattAvvik.Date.FromDate, point.Subtract(new TimeSpan(1,0,0,0)), ansattAvvik.Date.Absencecode, theTransaction, false);
							_avvikSqlDb.Delete(ansattAvvik.Id);
						}
						else
						{
							_avvikSqlDb.Passivate(ansattAvvik.Id);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sletter alle eksisterende fraværsregistreringer innenfor perioden gitt. Er kun til bruk i arbeidsavtaleprosessen!
		/// </summary>
		/// <param name="positionId">Id til stillingsendring</param>
		/// <param name="fromDate">Startperiode</param>
		/// <param name="toDate">Sluttperiode</param>
		/// <param name="absenceCodesToDelete">Fraværskoder som skal slettes</param>
		public void DeleteExistingAbsenceRegistrationsInPeriod(long positionId, DateTime fromDate, DateTime toDate, List<int> absenceCodesToDelete)
		{
			// A null transaction is passed to the overload.
			DeleteExistingAbsenceRegistrationsInPeriod(positionId, fromDate, toDate, absenceCodesToDelete, null);
		}

		/// <summary>
		/// Sletter alle eksisterende fraværsregistreringer innenfor perioden gitt. Er kun til bruk i arbeidsavtaleprosessen!
		/// </summary>
		/// <param name="positionId">Id til stillingsendring</param>
		/// <param name="fromDate">Startperiode</param>
		/// <param name="toDate">Sluttperiode</param>
		/// <param name="absenceCodesToDelete">Fraværskoder som skal slettes</param>
		/// <param name="transaction">Eventuell eksisterende transaksjon</param>
		internal void DeleteExistingAbsenceRegistrationsInPeriod(long positionId, DateTime fromDate, DateTime toDate, List<int> absenceCodesToDelete, ITransactionHelper transaction)
		{
			//Henter alle aktive avvik for stillingsid som er valgt
			AnsattAvvikListe avvikListe = HentAktiveAvvikIPeriode(positionId, fromDate, toDate);

			foreach (AnsattAvvikCargo avvik in avvikListe)
				if (absenceCodesToDelete.Contains((int) avvik.Date.Absencecode.Kode))
					_avvikSqlDb.Passivate(avvik.Id);
		}

		/// <summary>
		/// Hent alle avvik for angitt posisjon, periode og fraværskoder
		/// </summary>
		/// <param name="positionId">Stillingsid</param>
		/// <param name="startDate">Startdato</param>
		/// <param name="endDate">Sluttdato</param>
		/// <returns>Alle avvik for angitt posisjon, periode og fraværskoder</returns>
		public List<AnsattAvvikCargo> ListAnsattAvvikForPositionInDateRange(long positionId, DateTime startDate, DateTime endDate)
		{
			// A null transaction is passed to the overload.
			return this.ListAnsattAvvikForPositionInDateRange(positionId, startDate, endDate, null);
		}

		/// <summary>
		/// Hent alle avvik for angitt posisjon, periode og fraværskoder
		/// </summary>
		/// <param name="positionId">Stillingsid</param>
		/// <param name="startDate">Startdato</param>
		/// <param name="endDate">Sluttdato</param>
		/// <param name="transaction">Eventuell eksisterende transaksjon</param>
		/// <returns>Alle avvik for angitt posisjon, periode og fraværskoder</returns>
		internal List<AnsattAvvikCargo> ListAnsattAvvikForPositionInDateRange(long positionId, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
		{
			// A list with only this one position lets the shared multi-position lookup be reused.
			AnsattNrListe ansattNrListe = new AnsattNrListe { positionId };
			
			return this.ListAvvik(ansattNrListe, startDate, endDate, transaction);
		}
		#endregion

		#region private

		/// <summary>
		/// Lists all deviations for an employee
		/// </summary>
		/// <param name="ansattNr">The ID of the position the deviations are attached to</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private AnsattAvvikListe ListAvvik(long ansattNr)
		{
			// A null transaction makes the overload create and finalize its own.
			return this.ListAvvik(ansattNr, null);
		}

		/// <summary>
		/// Henter alle avvik som er registrert på en bruker basert på stillingsId
		/// </summary>
		/// <param name="ansattNr">Stillingsid til bruker / ref. til FP</param>
		/// <param name="transaction">Eventuell eksisterende transaksjon</param>
		/// <returns>AnsattAvvikListe med alle aktive avvik som er registrert på stilling</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private AnsattAvvikListe ListAvvik(long ansattNr, ITransactionHelper transaction)
		{
			// The same ownership rule for the transaction applies as for the other lookups.
			ITransactionHelper theTransaction = DataHelper.GetTransactionObject(transaction);			
			
			try
			{
				return _avvikSqlDb.ListDeviationsOnPosition(ansattNr, theTransaction);
			}
			catch (Exception)
			{
				if (transaction == null)
					theTransaction.Abort();

				throw;
			}
			finally
			{
				if (transaction == null)
					theTransaction.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Henter alle avvik for en liste med stillinger for angitt periode
		/// </summary>
		/// <param name="positionsIdList">Listen med stillinger</param>
		/// <param name="fromDate">Fra og med dato</param>
		/// <param name="toDate">Til og med dato</param>
		/// <returns>Alle avvik for en gruppe med stillinger som starter, slutter eller inngår i perioden.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<AnsattAvvikCargo> ListAvvik(AnsattNrListe positionsIdList, DateTime fromDate, DateTime toDate)
		{
			// A null transaction is passed to the overload.
			return ListAvvik(positionsIdList, fromDate, toDate, null);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<AnsattAvvikCargo> ListAvvik(AnsattNrListe ansattNrListe, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			// No absence code filter is given, so the result depends only on the positions and the
			// period.
			return ListAvvikByPositionAndAbsenceCode(ansattNrListe.AnsattNrList, null, fromDate, toDate, transaction);
		}

		/// <summary>
		/// Validates that the sickLeaveDates are with the boundaries of the listed positions.
		/// </summary>
		/// <param name="employee">The employee to which the positions/sickLeaveDates belong.</param>
		/// <param name="sickleave">The sickleave.</param>
		private void ValidateSickleaveDatesForPositions(EmployeeCargo employee, AnsattAvvikCargo sickleave)
		{
			DateTimePeriod sickleavedates = sickleave.Date.DateTimePeriod;			
			
			// Exactly one position covering the sick leave period passes without further checks.
			if (employee.PositionList.CountPositionsBetweenDates(sickleavedates) != 1)
			{
				// The deeper check only applies when neither agreements nor positions cover the
				// period and the absence is not an EGENMELDING.
				if (employee.AgreementList.CountPositionsBetweenDates(sickleavedates) == 0 && employee.PositionList.CountPositionsBetweenDates(sickleavedates) == 0 && sickleave.Date.Absencecode.Kode != AbsenceCodeList.EGENMELDING)
				{
					IList<Posisjon> validPositions = employee.PositionList.FullBetweenDates(sickleavedates);
				}
			}
		}
		#endregion
	}
}
