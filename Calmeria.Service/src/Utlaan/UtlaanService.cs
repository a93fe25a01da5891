using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Utlaan;
using Calmeria.DataAccess.Employee;
using Calmeria.DataAccess.Utlaan;
using Calmeria.Service.Assignments;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Calmeria.Service.Utlaan
{
	/// <summary>
	/// Service for loans of employee positions between managers. Each public method passes a null
	/// transaction to its internal overload, so the call runs in a transaction the service opens
	/// and closes itself. Internal overloads take a caller's transaction so several calls can share
	/// one.
	/// </summary>
	public class UtlaanService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(UtlaanService));

        /// <summary>
        /// One data-access object is created per service instance and reused by every method below.
        /// </summary>
        readonly UtlaanSqlDB _utlaanSqlDb;

        public UtlaanService()
        {
            Log.TraceEntry();
            _utlaanSqlDb = new UtlaanSqlDB();
            Log.TraceExit();
		}
		/// <summary>
		/// Henter ut en Dictionary<Int64(Nøkkelen er PositionId), AnsattOversiktCargo>, og angir om hver ansatt er innlånt til eller utlånt fra
		/// oppgitt bruker.
		/// </summary>
		/// <param name="brukerId"></param>
		/// <param name="fraDato"></param>
		/// <param name="tilDato"></param>
		/// <returns></returns>
		public Dictionary<Int64, AnsattOversiktCargo> HentOversikt(string brukerId, DateTime fraDato, DateTime tilDato)
		{
			// Passing null means this call owns its transaction: it aborts it on failure and
			// finalizes it in every case.
			return HentOversikt(brukerId, fraDato, tilDato, null);
		}

		internal Dictionary<Int64, AnsattOversiktCargo> HentOversikt(string brukerId, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
		{
			// With a null argument this is a transaction owned here; with a supplied one, the
			// caller keeps control and only the caller may abort or finalize it.
			ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

			Dictionary<Int64, AnsattOversiktCargo> oversikt;
			// The order matters. Assigned positions go in first, then lent-in positions fill only
			// the missing keys, and last the data layer marks what is lent out. Swapping the first
			// two steps would let lent-in entries take the keys of assigned positions.
			try
			{
				// Hent ut tildelte ansatte tilknyttet til brukeren, på oppgitt periode:
				oversikt = HentTildelteAnsatteInklusiveBrukerenOgSomErAnsattMinsTilFraDato(brukerId, fraDato, trans);

				// Dersom noen av de tildelte ansatte er innlånt til andre ansatte, på oppgitt dato, legger vi til disse i oversikten.
				LeggInnlaanteAnsatteIPeriodenIOversikten(brukerId, fraDato, tilDato, oversikt, trans);
				
				// Hent ut ansatte som faktisk er utlånt og markerer disse i oversikten.
				oversikt = _utlaanSqlDb.HentOversikt(oversikt, fraDato, tilDato, trans);
			}
			catch (Exception)
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}

			// This runs only after the finally block, so it is reached only on success and after
			// an owned transaction is finalized.
			Log.TraceExit(oversikt);
			return oversikt;
		}

		private void LeggInnlaanteAnsatteIPeriodenIOversikten(string brukerId, DateTime fraDato, DateTime tilDato,
			Dictionary<Int64, AnsattOversiktCargo> oversikt, ITransactionHelper t)
		{
			// The department filter is null here, so lent-in positions from every department are
			// included.
			foreach (KeyValuePair<Int64, EmployeeAssignmentCargo> item in _utlaanSqlDb.ListInnlaanteAnsatte(brukerId, fraDato, tilDato, null, t))
			{
				EmployeeAssignmentCargo innlaantAnsatt = item.Value;
				// A position the user is already assigned keeps its Tildelt entry. Only positions
				// not yet in the overview are added, so a position never appears twice.
				if (!oversikt.ContainsKey(innlaantAnsatt.PositionId))
				{
					oversikt.Add(innlaantAnsatt.PositionId, new AnsattOversiktCargo(innlaantAnsatt.EmployeeId,
						innlaantAnsatt.PositionId, innlaantAnsatt.Department,
						AnsattOversiktCargo.AnsattTypeEnum.Innleid));
				}
			}
		}

		/// <summary>
		/// Builds the overview keys from the user's assigned positions, keyed by PositionId.
		/// Positions that ended before fraDato are left out.
		/// </summary>
		private Dictionary<Int64, AnsattOversiktCargo> HentTildelteAnsatteInklusiveBrukerenOgSomErAnsattMinsTilFraDato(string brukerId, DateTime fraDato, ITransactionHelper t)
		{
			var resultat = new Dictionary<Int64, AnsattOversiktCargo>();

			// A new AssignmentsService is made per call, and the same transaction is shared with
			// it.
			foreach (KeyValuePair<Int64, EmployeeAssignmentCargo> item in new AssignmentsService().ListUserAssignedPositions(brukerId, null, t))
			{
				EmployeeAssignmentCargo tildeltAnsatt = item.Value;
				// The end date is compared with fraDato.Date, so the time of day is ignored. A
				// position ending on the same day as fraDato, even if fraDato is late in that day,
				// is kept. A position whose end date equals
				// PublicConstants.DATETIME_MINVALUE_FOR_WINTID() is also kept.
				if (tildeltAnsatt.PositionEndDate >= fraDato.Date || tildeltAnsatt.PositionEndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
				{
					// Dictionary.Add throws on a duplicate key, so two assignments with the same
					// PositionId make the whole overview fail.
					resultat.Add(tildeltAnsatt.PositionId, new AnsattOversiktCargo(tildeltAnsatt.EmployeeId, tildeltAnsatt.PositionId, tildeltAnsatt.Department,
						AnsattOversiktCargo.AnsattTypeEnum.Egen, tildeltAnsatt.DefaultJob));
				}
			}

			return resultat;
		}

		/// <summary>
		/// Lagrer et utlån på angitt utlånNr.
		/// </summary>
		/// <param name="utlaanCargo"></param>
		/// <returns></returns>
		public Int32 Lagre(UtlaanCargo utlaanCargo)
		{
			return Lagre(utlaanCargo, null);
		}

		internal Int32 Lagre(UtlaanCargo utlaanCargo, ITransactionHelper transaction)
		{
			// Validation runs before any transaction is obtained, so invalid input throws without
			// opening or aborting one.
			ValiderUtlaanFoerLagring(utlaanCargo);

			Int32 utlaanNr;
			ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
			try
			{
				// A new loan is inserted and gets its number from the data layer. An existing loan
				// is updated and keeps the number it already had.
				if (utlaanCargo.IsNew)
				{
					utlaanNr = _utlaanSqlDb.Ny(utlaanCargo, trans);
				}
				else
				{
					_utlaanSqlDb.Lagre(utlaanCargo, trans);
					utlaanNr = utlaanCargo.UtlaanNr;
				}
			}
			catch (Exception)
			{
			    // eier vi transactionen?
			    if (transaction == null)
			    {
			        // ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
			        trans.Abort();
			    }
			    throw;
			}
			finally
			{
			    // eier vi transactionen?
			    if (transaction == null)
			    {
			        // ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
			        trans.FinalizeTransaction();
			    }
			}


			Log.TraceExit(utlaanNr);
			return utlaanNr;
		}

		/// <summary>
		/// Throws ArgumentException, after tracing it, for the first rule that is broken. The rules
		/// are checked in order: number, then AnsattNr, then dates.
		/// </summary>
		private static void ValiderUtlaanFoerLagring(UtlaanCargo utlaanCargo)
		{
            // UtlaanNr må være større enn 0 eller nøyaktig -1 (ny)
            if (utlaanCargo.UtlaanNr <= 0 && utlaanCargo.UtlaanNr != -1)
			{
				ArgumentException ex = new ArgumentException("UtlaanNr må være større enn 0 eller nøyaktig -1");
				Log.TraceThrow(ex);
				throw ex;
			}

			// AnsattNr must be at least 1.
			if (utlaanCargo.AnsattNr <= 0)
			{
				ArgumentException ex = new ArgumentException("PositionId må være satt (og >0)");
				Log.TraceThrow(ex);
				throw ex;
			}

			// A TilDato of DateTime.MinValue is accepted with any FraDato. Equal FraDato and
			// TilDato also pass; only a FraDato later than TilDato is rejected.
			if (utlaanCargo.FraDato > utlaanCargo.TilDato && utlaanCargo.TilDato != DateTime.MinValue)
			{
				ArgumentException ex = new ArgumentException("FraDato må være tidligere enn TilDato.");
				Log.TraceThrow(ex);
				throw ex;
			}
		}

		public Int32 Slett(int utlaanNr)
		{
			return Slett(utlaanNr, null);
		}

		internal Int32 Slett(int utlaanNr, ITransactionHelper transaction)
		{
			// This is checked before the transaction, so a number below 1 never reaches the
			// database.
			ValiderUtlaanNr(utlaanNr);

			ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

			int returVerdi;
			try
			{
				returVerdi = _utlaanSqlDb.Slett(utlaanNr, trans);
			}
			catch (Exception)
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}

			Log.TraceExit(returVerdi);
			return returVerdi;
		}

		/// <summary>
		/// Loan numbers start at 1. The -1 for new loans is accepted only when saving, not here.
		/// </summary>
		private static void ValiderUtlaanNr(int utlaanNr)
		{
			if (utlaanNr < 1)
			{
				ArgumentException ex = new ArgumentException("UtlaanNr kan ikke være mindre enn 1");
				Log.TraceThrow(ex);
				throw ex;
			}
		}

		public UtlaanCargo HentUtlaan(int utlaanNr)
		{
			return HentUtlaan(utlaanNr, null);
		}

		/// <summary>
		/// Returns whatever the data layer gives for the number; the number itself is validated
		/// first.
		/// </summary>
		internal UtlaanCargo HentUtlaan(int utlaanNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { utlaanNr, transaction });

			ValiderUtlaanNr(utlaanNr);

			ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

			UtlaanCargo returVerdi;
			try
			{
				returVerdi = _utlaanSqlDb.Hent(utlaanNr, trans);
			}
			catch (Exception)
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}

			Log.TraceExit(returVerdi);
			return returVerdi;
		}

		public Boolean CheckPositionOnDate(Int64 positionId, DateTime fromDate, DateTime toDate)
		{
			return CheckPositionOnDate(positionId, fromDate, toDate, null);
		}

		/// <summary>
		/// Tells whether the position covers the whole period from fromDate to toDate.
		/// </summary>
		internal Boolean CheckPositionOnDate(Int64 positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction });

			ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);

			Boolean returVerdi = false;
			try
			{
				EmployeePositionCargo position = new EmployeeSqlDb().GetEmployeePosition(positionId, trans);

				// Both ends are inclusive, and the end is checked with SanitizedEndDate rather
				// than a raw end date. A position starting exactly on fromDate and ending exactly
				// on toDate returns true.
				returVerdi = position.StartDate <= fromDate && position.SanitizedEndDate >= toDate;
			}
			catch (Exception)
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}

			Log.TraceExit(returVerdi);
			return returVerdi;
		}
		
		/// <summary>
		/// Henter alle tildelte ansatte sitt oppsett for gjeldende dato. 
		/// Forutsetter at APPLIKASJON.AnsattId stemmer overens med APPLIKASJON_TILDELING.AnsattId/Ansattnr
		/// </summary>
		/// <param name="brukerId">Aktuell APPLIKASJON.AnsattId (anslagsvis CandyUserId)</param>
		/// <param name="departmentId"></param>
		/// <param name="fraDato"></param>
		/// <param name="tilDato"></param>
		/// <returns></returns>
		public UtlaanAnsattTildelteListe ListInnlaanteAnsatte(string brukerId, DateTime fraDato, DateTime tilDato, Int32? departmentId = null)
		{
			return ListInnlaanteAnsatte(brukerId, fraDato, tilDato, departmentId, null);
		}

		internal UtlaanAnsattTildelteListe ListInnlaanteAnsatte(string brukerId, DateTime dato, Int32? departmentId,
			ITransactionHelper transaction)
		{
			// Turns one date into a whole-day range from 00:00:00 to 23:59:59 of that day. Any
			// time of day on dato is dropped first.
			return ListInnlaanteAnsatte(brukerId, dato.Date, dato.Date.AddDays(1).AddSeconds(-1), departmentId, transaction);
		}

		/// <summary>
		/// Henter alle tildelte ansatte sitt oppsett for gjeldende periode. 
		/// Forutsetter at APPLIKASJON.AnsattId stemmer overens med APPLIKASJON_TILDELING.AnsattId/Ansattnr
		/// </summary>
		/// <param name="brukerId">Aktuell APPLIKASJON.AnsattId (anslagsvis CandyUserId)</param>
		/// <param name="departmentId"></param>
		/// <param name="fraDato"></param>
		/// <param name="tilDato"></param>
		/// <returns></returns>
		internal UtlaanAnsattTildelteListe ListInnlaanteAnsatte(string brukerId, DateTime fraDato, DateTime tilDato,
			Int32? departmentId,
			ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] {brukerId, fraDato, tilDato, transaction});

			ITransactionHelper trans = SupportLibrary.Data.DataHelper.GetTransactionObject(transaction);

			UtlaanAnsattTildelteListe returVerdi;
			try
			{
				returVerdi = _utlaanSqlDb.ListInnlaanteAnsatte(brukerId, fraDato, tilDato, departmentId, trans);
			}
			catch
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}
			Log.TraceExit(returVerdi);
			return returVerdi;
		}

		public List<Int64> ListIdsOfLoanedInPositions(string brukerId, DateTime fraDato, DateTime tilDato, int? departmentId = null)
		{
			return ListIdsOfLoanedInPositions(brukerId, fraDato, tilDato, departmentId, null);
		}

		internal List<Int64> ListIdsOfLoanedInPositions(string brukerId, DateTime dato, Int32? departmentId,
			ITransactionHelper transaction)
		{
			// Same whole-day range: from the start of the date to one second before the next
			// midnight.
			return ListIdsOfLoanedInPositions(brukerId, dato.Date, dato.Date.AddDays(1).AddSeconds(-1), departmentId, transaction);
		}

		internal List<Int64> ListIdsOfLoanedInPositions(string brukerId, DateTime fraDato, DateTime tilDato, Int32? departmentId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { brukerId, fraDato, tilDato, transaction });

			ITransactionHelper trans = SupportLibrary.Data.DataHelper.GetTransactionObject(transaction);

			List<Int64> returVerdi;
			try
			{
				returVerdi = _utlaanSqlDb.ListIdsOfLoanedInPositions(brukerId, fraDato, tilDato, departmentId, trans);
			}
			catch
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}
			Log.TraceExit(returVerdi);
			return returVerdi;
		}

		/// <summary>
		/// Returns the full list of positions that are loaned in (to other managers) in the period from a user
		/// </summary>
		/// <param name="username"></param>
		/// <returns></returns>
		public Dictionary<Int64, List<DateTimeInterval>> ListPositionLoanedInDateMapForUser(String username)
		{
			return ListPositionLoanedInDateMapForUser(username, null);
		}

		internal Dictionary<Int64, List<DateTimeInterval>> ListPositionLoanedInDateMapForUser(String username, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { username, transaction });

			ITransactionHelper trans = SupportLibrary.Data.DataHelper.GetTransactionObject(transaction);

			try
			{
				Dictionary<Int64, List<DateTimeInterval>> res = _utlaanSqlDb.ListPositionLoanedInDateMapForUser(username, trans);
				// Tracing and returning happen inside try, so the finally block still finalizes an
				// owned transaction after the value is returned.
				Log.TraceExit(res);
				return res;
			}
			catch (Exception e)
			{
				// The failure is logged before the transaction is aborted, and is then rethrown
				// unchanged.
				Log.TraceCatch("Failure listing position loaned in map", e);
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if(transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}
		}


		/// <summary>
		/// Returns the full list of position(EmployeeAssignment) that are loaned in for managers (from the manager to other manager(s))
		/// </summary>
		/// <param name="username"></param>
		/// <returns></returns>
		public List<EmployeeAssignmentLoanedInCargo> ListLoanedInEmployeeAssignmentShortCargosForMgr(String username)
		{
			return ListLoanedInEmployeeAssignmentShortCargosForMgr(username, null);
		}

		internal List<EmployeeAssignmentLoanedInCargo> ListLoanedInEmployeeAssignmentShortCargosForMgr(String username, ITransactionHelper transaction)
		{

			Log.TraceEntry(new object[] { username, transaction });

			ITransactionHelper trans = SupportLibrary.Data.DataHelper.GetTransactionObject(transaction);

			try
			{
				List<EmployeeAssignmentLoanedInCargo> res = _utlaanSqlDb.ListLoanedInEmployeeAssignmentShortCargosForMgr(username, trans);
				Log.TraceExit(res);
				return res;
			}
			catch (Exception e)
			{
				// The username is put into the log text as given.
				Log.TraceCatch("Failure listing EmployeeAssignmentLoanedInCargo list of loaned in positions for mgr with username " + username, e);
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}
		}

		/// <summary>
		/// Henter alle utlånte ansatte sitt oppsett for gjeldende dato. Forutsetter at denne servicen får inn riktig "tildelte ansatte".
		/// </summary>
		/// <param name="brukerId">Aktuell APPLIKASJON.USERNAME</param>
		/// <param name="fraDato"></param>
		/// <param name="tilDato"></param>
		/// <param name="departmentId"></param>
		/// <param name="userAssignedPositions"></param>
		/// <returns></returns>
		public UtlaanAnsattTildelteListe ListUtlaanteAnsatte(string brukerId, DateTime fraDato, DateTime tilDato, Int32? departmentId = null, EmployeeAssignmentCargoDictionaryList userAssignedPositions = null)
		{
			return ListUtlaanteAnsatte(brukerId, fraDato, tilDato, departmentId, null, userAssignedPositions);
		}

		internal UtlaanAnsattTildelteListe ListUtlaanteAnsatte(string brukerId, DateTime dato, Int32? departmentId,
			ITransactionHelper transaction, EmployeeAssignmentCargoDictionaryList userAssignedPositions = null)
		{
			// Whole-day range as above. userAssignedPositions is passed through untouched.
			return ListUtlaanteAnsatte(brukerId, dato.Date, dato.Date.AddDays(1).AddSeconds(-1), departmentId, transaction, userAssignedPositions);
		}

		/// <summary>
		/// Henter alle utlånte ansatte sitt oppsett for gjeldende periode. Forutsetter at denne servicen får inn riktig "tildelte ansatte".
		/// </summary>
		/// <param name="brukerId">Aktuell APPLIKASJON.USERNAME</param>
		/// <param name="fraDato"></param>
		/// <param name="tilDato"></param>
		/// <param name="transaction"></param>
		/// <param name="departmentId"></param>
		/// <param name="userAssignedPositions"> </param>
		/// <returns></returns>
		internal UtlaanAnsattTildelteListe ListUtlaanteAnsatte(string brukerId, DateTime fraDato, DateTime tilDato,
			Int32? departmentId, ITransactionHelper transaction, EmployeeAssignmentCargoDictionaryList userAssignedPositions = null)
		{
			Log.TraceEntry(new object[] { brukerId, fraDato, tilDato, transaction, userAssignedPositions });

			ITransactionHelper trans = SupportLibrary.Data.DataHelper.GetTransactionObject(transaction);

			UtlaanAnsattTildelteListe returVerdi;
			try
			{
				// A supplied list is used as it is, and then departmentId does not filter it. Only
				// when none is given are the assignments loaded, with the department filter, in
				// the same transaction.
				EmployeeAssignmentCargoDictionaryList ansattTildelinger = userAssignedPositions ?? new AssignmentsService().ListUserAssignedPositions(brukerId, departmentId, trans);
				returVerdi = _utlaanSqlDb.ListUtlaanteAnsatte(ansattTildelinger, fraDato, tilDato, trans);
			}
			catch
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}
			Log.TraceExit(returVerdi);
			return returVerdi;
		}

		public List<Int64> ListIdsOfLoanedOutPositions(List<Int64> idsOfUserAssignedPositions, string brukerId, DateTime fraDato, DateTime tilDato, Int32? departmentId = null)
		{
			return ListIdsOfLoanedOutPositions(idsOfUserAssignedPositions, brukerId, fraDato, tilDato, departmentId, null);
		}

		internal List<Int64> ListIdsOfLoanedOutPositions(List<Int64> idsOfUserAssignedPositions, string brukerId, DateTime dato, Int32? departmentId,
			ITransactionHelper transaction)
		{
			// Whole-day range from the start of dato to 23:59:59.
			return ListIdsOfLoanedOutPositions(idsOfUserAssignedPositions, brukerId, dato.Date, dato.Date.AddDays(1).AddSeconds(-1), departmentId, transaction);
		}

		internal List<Int64> ListIdsOfLoanedOutPositions(List<Int64> idsOfUserAssignedPositions, string brukerId, DateTime fraDato, DateTime tilDato,
			Int32? departmentId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { brukerId, fraDato, tilDato, transaction, idsOfUserAssignedPositions });

			ITransactionHelper trans = SupportLibrary.Data.DataHelper.GetTransactionObject(transaction);

			List<Int64> returVerdi;
			try
			{
				returVerdi = _utlaanSqlDb.ListIdsOfLoanedOutPositions(idsOfUserAssignedPositions, fraDato, tilDato, trans);

			}
			catch
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}
			Log.TraceExit(returVerdi);
			return returVerdi;
		}
		
		public KalenderTekstCargoListe<UtlaanCargo> ListUtlaan(Int64 ansattNr, DateTime fraDato, DateTime tilDato)
		{
			return ListUtlaan(ansattNr, fraDato, tilDato, null);
		}

		internal KalenderTekstCargoListe<UtlaanCargo> ListUtlaan(Int64 ansattNr, DateTime fraDato, DateTime tilDato,
		    ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });

			ITransactionHelper trans = SupportLibrary.Data.DataHelper.GetTransactionObject(transaction);

			KalenderTekstCargoListe<UtlaanCargo> returVerdi;
			try
			{
				returVerdi = _utlaanSqlDb.ListUtlaan(ansattNr, fraDato, tilDato, trans);
			}
			catch
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.Abort();
				}
				throw;
			}
			finally
			{
				// eier vi transactionen?
				if (transaction == null)
				{
					// ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
					trans.FinalizeTransaction();
				}
			}
			Log.TraceExit(returVerdi);
			return returVerdi;
		}
		

		public List<AnsattAvvikKalenderCargo> ListSchemesForPositions(List<long> positionIds, DateTime from, DateTime to)
		{
			return ListSchemesForPositions(positionIds, from, to, null);
		}

		/// <summary>
		/// The Log aspect traces entry and exit here instead of the explicit Log calls used
		/// elsewhere.
		/// </summary>
		[Log]
		internal List<AnsattAvvikKalenderCargo> ListSchemesForPositions(List<long> positionIds, DateTime from, DateTime to,
			ITransactionHelper transaction)
		{
			// TransactionWrapper takes the supplied transaction, or null, and the lambda gets the
			// transaction to use as t.
			return DataHelper.TransactionWrapper(transaction, t => _utlaanSqlDb.ListSchemesForPositions(positionIds, from, to, t));
		}

		public List<PositionCalculationSchemaCargo> ListPositionCalculationSchemaDates(List<long> positionIds, DateTime from, DateTime to)
		{
			return ListPositionCalculationSchemaDates(positionIds, from, to, null);
		}

		[Log]
		internal List<PositionCalculationSchemaCargo> ListPositionCalculationSchemaDates(List<long> positionIds, DateTime from, DateTime to,
			ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t => _utlaanSqlDb.ListPositionCalculationSchemaDates(positionIds, from, to, t));
		}

		public void SlettAnsattUtlaan(Int64 ansattNr)
        {
            SlettAnsattUtlaan(ansattNr, null);
        }

        /// <summary>
        /// Removes the loans belonging to this AnsattNr in one data-layer call. There is no number
        /// validation before it.
        /// </summary>
        internal void SlettAnsattUtlaan(Int64 ansattNr, ITransactionHelper transaction)
        {
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                _utlaanSqlDb.SlettAnsattUtlaan(ansattNr, trans);
            }
            catch (Exception)
            {
                // eier vi transactionen?
                if (transaction == null)
                {
                    // ... fordomsfritt avbryt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                // eier vi transactionen?
                if (transaction == null)
                {
                    // ... fordomsfritt avslutt transactionen, i tilfelle noen candy har åpnet den (pga manglende utbedret keyword-bugs)
                    trans.FinalizeTransaction();
                }
            }


            // Reached only on success, since a failure is rethrown from the catch block.
            Log.TraceExit();
        }

    }
}
