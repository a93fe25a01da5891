using System;
using System.Collections.Generic;
using System.Linq;

using SupportLibrary.Data;
using SupportLibrary.Logging;

using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Service
{
	public partial class AvvikService : AbstractService
	{
		#region Private variables
		
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AvvikService));
		
		#endregion
		
		#region public

		#endregion

		#region internal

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

		#endregion

		#region private

		/// <summary>
		/// Henter alle avvik som er registrert på en bruker basert på stillingsId
		/// </summary>
		/// <param name="ansattNr">Stillingsid til bruker / ref. til FP</param>
		/// <param name="transaction">Eventuell eksisterende transaksjon</param>
		/// <returns>AnsattAvvikListe med alle aktive avvik som er registrert på stilling</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal AnsattAvvikListe ListAvvik(long ansattNr, ITransactionHelper transaction)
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

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<AnsattAvvikCargo> ListAvvik(AnsattNrListe ansattNrListe, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			// No absence code filter is given, so the result depends only on the positions and the
			// period.
			return ListAvvikByPositionAndAbsenceCode(ansattNrListe.AnsattNrList, null, fromDate, toDate, transaction);
		}

		#endregion
	}
}
