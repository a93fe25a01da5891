/*
 * Builds the follow-up warning summary for a set of positions and records how warnings are
 * handled. HentVarsling drops positions resigned as of today and reads the follow-up setup. Then,
 * for each warning kind, it merges results from VarslingSqlDB into one VarslingSummaryListe keyed
 * by position id. HentUnhandletAdvarsler then hides category warnings that were deferred to a
 * later day. Handled-warning records are inserted or updated per position and category, and linked
 * to an employee log entry; date-range deletes clear both stores. Most methods take an optional
 * ITransactionHelper: public overloads pass null so the method manages its own transaction, while
 * internal callers pass theirs so several steps share one.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Varsling;
using Calmeria.DataAccess.Varsling;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;

using SupportLibrary.Helpers;

namespace Calmeria.Service.Varsling
{
	/// <summary>
	/// Holds no state beyond its two data-access helpers and the static logger. The day used for
	/// every date window and check is read again from CurrentDateTime on each call.
	/// </summary>
	public class VarslingService : AbstractService
	{
		/// <summary>
		/// Shared tracer. Methods bracket their work with TraceEntry and TraceExit, and report
		/// failures with TraceCatch before rethrowing.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(VarslingService));
		/// <summary>
		/// The current day from TimeProvider, read on each access. All look-back windows, the
		/// resign filter and the deferral check therefore follow the provider's clock rather than a
		/// value fixed when the service was built.
		/// </summary>
		private static DateTime CurrentDateTime
		{
			get { return TimeProvider.CurrentTime.Today(); }
		}

		/// <summary>
		/// Data access for the warning tables: absence check results, forgotten stamps, category
		/// results, correction counts and handled-warning records.
		/// </summary>
		private readonly VarslingSqlDB _warningSqlDb = new VarslingSqlDB();
		/// <summary>
		/// Employee log store. Handled warnings are linked to its entries through WarningId, and
		/// its entries are deleted together with the warnings in a date range.
		/// </summary>
		private readonly AnsattLoggService _ansattLogService = new AnsattLoggService();

		/// <summary>
		/// The two helpers come from field initialisers, so the body only traces.
		/// </summary>
		public VarslingService()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}

		/// <summary>
		/// Public entry without a transaction, so the internal overload opens, aborts and finalizes
		/// its own.
		/// </summary>
		public VarslingSummaryListe HentVarsling(int oppsettId, VarslingTypeEnum varslingType, EmployeeAssignmentCargoDictionaryList ansatte)
		{
			return HentVarsling(oppsettId, varslingType, ansatte, null);
		}

		/// <summary>
		/// Passes null, so the absence status update runs in a transaction of its own.
		/// </summary>
		public void SettFravaerBehandlet(FravaerVarslingCargo fvc, long positionId)
		{
			SettFravaerBehandlet(fvc, positionId, null);
		}

		/// <summary>
		/// Goes through GetBehandletVarsling, which also passes yesterday's date to the query, not
		/// through GetBehandletVarslingData.
		/// </summary>
		public BehandletVarslingCargo BehandletVarslingData(long ansattNr, int kategoriNr)
		{
			return GetBehandletVarsling(ansattNr, kategoriNr, null);
		}

		/// <summary>
		/// Without a caller transaction, the insert-or-update is committed or aborted on its own.
		/// </summary>
		public int SaveBehandletVarsling(BehandletVarslingCargo behandletVarslingCargo)
		{
			return SaveBehandletVarsling(behandletVarslingCargo, null);
		}

		/// <summary>
		/// Looks up by position and category only, with no date passed to the query.
		/// </summary>
		public BehandletVarslingCargo GetBehandletVarslingData(long ansattNr, int kategoriNr)
		{
			return GetBehandletVarslingData(ansattNr, kategoriNr, null);
		}

		/// <summary>
		/// Passes null, so both deletes share one transaction owned by the internal overload.
		/// </summary>
		public void DeleteHandledWarningsInDateRange(DateTimeInterval dates)
		{
			DeleteHandledWarningsInDateRange(dates, null);
		}

		/// <summary>
		/// Removes employee log entries and then handled warnings in the date range, both through
		/// the same transaction. If either step throws and the transaction was created here, it is
		/// aborted before the exception is rethrown.
		/// </summary>
		internal void DeleteHandledWarningsInDateRange(DateTimeInterval dates, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { dates, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				_ansattLogService.DeleteAnsattLoggBetweenDates(dates, transactionHelper);
				// Passes null in place of the position id that the position-specific overload
				// below supplies.
				_warningSqlDb.DeleteHandledWarningsInDateRange(null, dates, transactionHelper);

			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				// Only a transaction this method created is aborted or finalized here; a caller's
				// transaction is left to that caller.
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
		}

		/// <summary>
		/// Public entry for one position; the deletes get a transaction of their own.
		/// </summary>
		public void DeleteHandledWarningsInDateRange(long positionId, DateTimeInterval dates)
		{
			DeleteHandledWarningsInDateRange(positionId, dates, null);
		}

		/// <summary>
		/// Same two deletes in the same order as above, restricted to one position id.
		/// </summary>
		internal void DeleteHandledWarningsInDateRange(long positionId, DateTimeInterval dates, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { dates, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				_ansattLogService.DeleteAnsattLoggBetweenDates(positionId, dates, transactionHelper);
				_warningSqlDb.DeleteHandledWarningsInDateRange(positionId, dates, transactionHelper);

			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
		}

		/// <summary>
		/// The position's day changed (its deviation calendar was restored or removed), so the
		/// absence check warnings that failed on that day are set back to not handled and come up
		/// again in the follow-up list. The other warnings are worked out from the day's data each
		/// time they are listed.
		/// </summary>
		public void UpdateAllWarningsHasChanged(long positionId, DateTime date)
		{
			DataHelper.TransactionWrapper(null, t => _warningSqlDb.SetFravaersSjekkResultaterUbehandletForPositionOnDate(positionId, date, t));
		}

		/// <summary>
		/// Passes null, so the save and the log entry share one transaction owned by the internal
		/// overload.
		/// </summary>
		public void LagreHandtertAdvarsel(BehandletVarslingCargo behandletVarslingCargo, AnsattLoggCargo ansattLoggCargo)
		{
			LagreHandtertAdvarsel(behandletVarslingCargo, ansattLoggCargo, null);
		}

		/// <summary>
		/// Public entry; the warnings and handled records are read in one transaction owned by the
		/// internal overload.
		/// </summary>
		public VarslingSummaryListe HentUnhandletAdvarsler(int oppsettId, VarslingTypeEnum varslingType, EmployeeAssignmentCargoDictionaryList ansatte)
		{
			return HentUnhandletAdvarsler(oppsettId, varslingType, ansatte, null);
		}

		/// <summary>
		/// Updates one absence check result's handled status in two places. First the warning table
		/// is updated from the cargo. Then FravaersSjekkService is updated, keyed by position,
		/// absence start date and absence code. Both calls use the same transaction.
		/// </summary>
		internal void SettFravaerBehandlet(FravaerVarslingCargo fvc, long positionId, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { fvc, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				_warningSqlDb.OppdaterFravaersSjekkBehandlet(fvc, transactionHelper);
				var fraverSjekkService = new FravaersSjekkService();
				fraverSjekkService.OppdaterBehandlet(positionId, fvc.FravaerFraDato, fvc.Fravaerskode, fvc.Behandlet, transactionHelper);
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved oppdatering av behandlet-status"+ e.Message, e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Collects the requested warning kinds for the given positions into one summary keyed by
		/// position id. All sub-queries receive this method's transaction, so they leave aborting
		/// and finalizing to it.
		/// </summary>
		internal VarslingSummaryListe HentVarsling(int oppsettId, VarslingTypeEnum varslingType, EmployeeAssignmentCargoDictionaryList positionsList, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { oppsettId, varslingType, positionsList, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			var summaryListe = new VarslingSummaryListe();
			try
			{
				// Positions resigned as of today are dropped before any query, so they never get
				// warnings.
				EmployeeAssignmentCargoDictionaryList positions = ListPositionsListWithoutResignedPositions(positionsList);

				// With no active positions, the empty summary is returned. The finally block still
				// finalizes a transaction owned by this method.
				if (positions == null || positions.Count == 0)
				{
					Log.TraceExit(summaryListe);
					return summaryListe;
				}

				var oppsettService = new OppsettService();
				// The follow-up setup chosen by oppsettId decides which kinds are checked under
				// Alle, and carries each kind's look-back days and limits.
				var followUpSetupCargo = (OppfolgingOppsettCargo)oppsettService.HentOppsett(oppsettCargoTypeEnum.Oppfolging, oppsettId, transactionHelper);

				switch (varslingType)
				{
					// Each enabled kind adds to the same summary. A position flagged by several
					// kinds therefore carries all of them in one VarslingSummaryCargo.
					case VarslingTypeEnum.Alle:
						if (followUpSetupCargo.FravaerVarsling)
						{
							// The absence check always lists only results that are not yet
							// handled.
							summaryListe = HentFravaerNatt(summaryListe, positions, FravaersSjekkResultatTypeEnum.Ubehandlet, transactionHelper);
						}
						if (followUpSetupCargo.GlemtUt)
						{
							summaryListe = HentGlemtUt(summaryListe, followUpSetupCargo, positions, transactionHelper);
						}
						if (followUpSetupCargo.GlemtUtOgInn)
						{
							summaryListe = HentGlemtUtInn(summaryListe, followUpSetupCargo, positions, transactionHelper);
						}
						if (followUpSetupCargo.KategoriVarslingDefinisjonListe.Count > 0)
						{
							summaryListe = HentKategoriVarsling(summaryListe, followUpSetupCargo, positions, transactionHelper);
						}
						if (followUpSetupCargo.KorreksjonVarsling)
						{
							summaryListe = HentKorreksjoner(summaryListe, followUpSetupCargo, positions, transactionHelper);
						}
						if (followUpSetupCargo.Godkjenning)
						{
							summaryListe = HentIkkeGodkjente(summaryListe, followUpSetupCargo, positions, transactionHelper);
						}
						break;

					// A single requested kind is fetched even when the setup has it switched off.
					// Only Kategori still requires at least one definition.
					case VarslingTypeEnum.FravaerNatt:
						summaryListe = HentFravaerNatt(summaryListe, positions, FravaersSjekkResultatTypeEnum.Ubehandlet, transactionHelper);
						break;

					case VarslingTypeEnum.GlemtUt:
						summaryListe = HentGlemtUt(summaryListe, followUpSetupCargo, positions, transactionHelper);
						break;

					case VarslingTypeEnum.GlemtUtInn:
						summaryListe = HentGlemtUtInn(summaryListe, followUpSetupCargo, positions, transactionHelper);
						break;

					case VarslingTypeEnum.Kategori:
						if (followUpSetupCargo.KategoriVarslingDefinisjonListe.Count > 0)
						{
							summaryListe = HentKategoriVarsling(summaryListe, followUpSetupCargo, positions, transactionHelper);
						}
						break;

					case VarslingTypeEnum.Korreksjoner:
						summaryListe = HentKorreksjoner(summaryListe, followUpSetupCargo, positions, transactionHelper);
						break;

					case VarslingTypeEnum.Godkjenning:
						summaryListe = HentIkkeGodkjente(summaryListe, followUpSetupCargo, positions, transactionHelper);
						break;

				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av varsling"+  e.Message, e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(summaryListe);
			return summaryListe;
		}

		/// <summary>
		/// Builds a new list instead of changing the caller's. It keeps the positions whose
		/// IsResignedOn returns false for today.
		/// </summary>
		private EmployeeAssignmentCargoDictionaryList ListPositionsListWithoutResignedPositions(EmployeeAssignmentCargoDictionaryList positionsList)
		{
			return new EmployeeAssignmentCargoDictionaryList(positionsList.Values
				.Where(x => !x.IsResignedOn(CurrentDateTime)).ToList());
		}

		/// <summary>
		/// Adds absence check results to the summary. Each result is matched to its position by
		/// EmployeeId and filed under that position id. List keys are numbered from 1 in arrival
		/// order, so a position already holding two absence warnings gets key 3 for the next one.
		/// </summary>
		internal VarslingSummaryListe HentFravaerNatt(VarslingSummaryListe varslingSummaryListe, EmployeeAssignmentCargoDictionaryList ansatte, FravaersSjekkResultatTypeEnum behandletStatus, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { varslingSummaryListe, ansatte, behandletStatus, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				// With Alle, all results are fetched regardless of status.
				// Otherwise only results with the given status are fetched.
				var liste = (behandletStatus == FravaersSjekkResultatTypeEnum.Alle)
					? _warningSqlDb.HentAlleFravaersSjekkResultater(ansatte, transactionHelper)
					: _warningSqlDb.HentFravaersSjekkResultaterMedAngittBehandlingsstatus(ansatte, behandletStatus, transactionHelper);

				foreach (FravaerVarslingCargo fravaerVarslingCargo in liste.Values)
				{
					EmployeeAssignmentCargo v = ansatte.Values.First(x => x.EmployeeId == fravaerVarslingCargo.AnsattNr);

					if (v != null)
					{
						if (varslingSummaryListe.ContainsKey(v.PositionId))
						{
							int key = varslingSummaryListe[v.PositionId].FravaerVarslingListe.Count + 1;
							varslingSummaryListe[v.PositionId].FravaerVarslingListe.Add(key, fravaerVarslingCargo);
						}
						else
						{
							var varslingCargo = new VarslingSummaryCargo { AnsattNr = v.PositionId };
							varslingCargo.FravaerVarslingListe.Add(1, fravaerVarslingCargo);
							varslingSummaryListe.Add(v.PositionId, varslingCargo);
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av Fraværs-varsel", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(varslingSummaryListe);
			return varslingSummaryListe;
		}

		/// <summary>
		/// Public range query for forgotten stamps, returned as the data layer gives it, without
		/// touching a summary.
		/// </summary>
		public LongIdOgDatoCargoListe HentGlemtUt(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansatte)
		{
			return HentGlemtUt(fraDato, tilDato, ansatte, null);
		}

		internal LongIdOgDatoCargoListe HentGlemtUt(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { fraDato, tilDato, ansatte, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			LongIdOgDatoCargoListe returCargo;

			try
			{
				returCargo = _warningSqlDb.HentGlemtUt(fraDato, tilDato, ansatte, transactionHelper);
			}
			catch
			{
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(returCargo);
			return returCargo;
		}

		/// <summary>
		/// Adds forgotten-stamp warnings for the last AntallDagerGlemtUt days up to today; with 7
		/// and today the 10th, the window runs from the 3rd to the 10th. Each position's date list
		/// is stored in that position's cargo, keyed by the position id itself.
		/// </summary>
		private VarslingSummaryListe HentGlemtUt(VarslingSummaryListe varslingSummaryListe, OppfolgingOppsettCargo ooc, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { varslingSummaryListe, ooc, ansatte, transaction });

			DateTime now = CurrentDateTime;
			DateTime fraDato = now.AddDays(ooc.AntallDagerGlemtUt * -1);

			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				IDictionary<long, List<DateTime>> glemtUtListe = _warningSqlDb.HentGlemtUt(fraDato, now, ansatte, transactionHelper);
				foreach (var glemtUt in glemtUtListe)
				{
					if (varslingSummaryListe.ContainsKey(glemtUt.Key))
					{
						varslingSummaryListe[glemtUt.Key].GlemtUt.Add(glemtUt.Key, glemtUt.Value);
					}
					else
					{
						var varslingCargo = new VarslingSummaryCargo { AnsattNr = glemtUt.Key };
						varslingCargo.GlemtUt.Add(glemtUt.Key, glemtUt.Value);
						varslingSummaryListe.Add(glemtUt.Key, varslingCargo);
					}
				}
			}

			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av Glemt ut-varsel", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(varslingSummaryListe);
			return varslingSummaryListe;
		}

		/// <summary>
		/// Works like the forgotten-stamp merge but uses the AntallDagerUtInn window. Positions
		/// whose date list is empty are skipped, so this kind never creates an empty cargo.
		/// </summary>
		private VarslingSummaryListe HentGlemtUtInn(VarslingSummaryListe varslingSummaryListe, OppfolgingOppsettCargo ooc, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { varslingSummaryListe, ooc, ansatte, transaction });

			DateTime now = CurrentDateTime;
			DateTime fraDato = now.AddDays(ooc.AntallDagerUtInn * -1);

			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				// Calls the internal range query below, which also reads the minimum-hours system
				// value.
				IDictionary<long, List<DateTime>> glemtUtInnListe = HentGlemtUtInn(fraDato, now, ansatte, transactionHelper);

				foreach (var glemtUtInn in glemtUtInnListe)
				{
					if (glemtUtInn.Value.Count > 0)
					{
						if (varslingSummaryListe.ContainsKey(glemtUtInn.Key))
						{
							varslingSummaryListe[glemtUtInn.Key].GlemtUtInn.Add(glemtUtInn.Key, glemtUtInn.Value);
						}
						else
						{
							var varslingCargo = new VarslingSummaryCargo { AnsattNr = glemtUtInn.Key };
							varslingCargo.GlemtUtInn.Add(glemtUtInn.Key, glemtUtInn.Value);
							varslingSummaryListe.Add(glemtUtInn.Key, varslingCargo);
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av Glemt ut/inn-varsel", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(varslingSummaryListe);
			return varslingSummaryListe;
		}

		/// <summary>
		/// Public range query for forgotten out-and-in stamps, owning its transaction.
		/// </summary>
		public LongIdOgDatoCargoListe HentGlemtUtInn(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansatte)
		{
			return HentGlemtUtInn(fraDato, tilDato, ansatte, null);
		}

		/// <summary>
		/// Queries forgotten out-and-in stamps for the range, passing the MintimerForAutaUt system
		/// value on to the data layer.
		/// </summary>
		internal LongIdOgDatoCargoListe HentGlemtUtInn(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { fraDato, tilDato, ansatte, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			var service = new GrunndataService();
			string mintimerForAutaUt = service.HentWTSystemVerdi(wtSystemNokkelEnum.MintimerForAutaUt, transactionHelper);
			// -1 is passed when the system value is null or empty. A non-numeric value makes
			// int.Parse throw a FormatException.
			var mintimerAutaUt = -1;
			if (!string.IsNullOrEmpty(mintimerForAutaUt))
			{
				mintimerAutaUt = int.Parse(mintimerForAutaUt);
			}

			LongIdOgDatoCargoListe returCargo;
			try
			{
				returCargo = _warningSqlDb.HentGlemtUtInn(fraDato, tilDato, ansatte, mintimerAutaUt, transactionHelper);

			}
			catch
			{
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(returCargo);
			return returCargo;
		}

		/// <summary>
		/// Checks one position on one day by handing the forgotten-stamp range query to
		/// HentGlemtEnAnsattEnDag.
		/// </summary>
		public bool HentGlemtUtEnAnsattEnDag(DateTime dato, long positionId)
		{
			// HentGlemtUt binds to the four-argument internal overload here, the only one whose
			// parameters and return type match the delegate.
			return HentGlemtEnAnsattEnDag(dato, positionId, HentGlemtUt, null);
		}

		internal bool HentGlemtUtEnAnsattEnDag(DateTime dato, long positionId, ITransactionHelper transaction)
		{
			return HentGlemtEnAnsattEnDag(dato, positionId, HentGlemtUt, transaction);
		}

		/// <summary>
		/// Same one-day check, using the forgotten out-and-in query and so also the minimum-hours
		/// system value.
		/// </summary>
		public bool HentGlemtUtInnEnAnsattEnDag(DateTime date, long positionId)
		{
			return HentGlemtEnAnsattEnDag(date, positionId, HentGlemtUtInn, null);
		}

		internal bool HentGlemtUtInnEnAnsattEnDag(DateTime date, long positionId, ITransactionHelper transaction)
		{
			return HentGlemtEnAnsattEnDag(date, positionId, HentGlemtUtInn, transaction);
		}

		/// <summary>
		/// Runs the given range query for a one-entry position list, using the same day as start
		/// and end, and returns true when it yields any entry. The query receives this method's
		/// transaction, so it neither aborts nor finalizes it.
		/// </summary>
		internal bool HentGlemtEnAnsattEnDag(DateTime date, long positionId, Func<DateTime, DateTime, EmployeeAssignmentCargoDictionaryList, ITransactionHelper, LongIdOgDatoCargoListe> glemtFunc, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { date, positionId, glemtFunc, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			LongIdOgDatoCargoListe glemt;

			// Only PositionId is filled in; every other assignment field keeps its default.
			EmployeeAssignmentCargo assignment = new EmployeeAssignmentCargo();
			assignment.PositionId = positionId;
			EmployeeAssignmentCargoDictionaryList positions = new EmployeeAssignmentCargoDictionaryList { { assignment.PositionId, assignment } };
			try
			{
				glemt = glemtFunc(date, date, positions, transactionHelper);
			}
			catch
			{
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			// Evaluated after the finally block, so an owned transaction is already finalized when
			// the result is taken.
			bool ret = glemt.Count > 0;
			Log.TraceExit(ret);
			return ret;
		}

		/// <summary>
		/// Adds days not yet approved, starting AntallDagerGodkjenning days back. Unlike the other
		/// windows, only a start date is passed to the data layer.
		/// </summary>
		private VarslingSummaryListe HentIkkeGodkjente(VarslingSummaryListe varslingSummaryListe, OppfolgingOppsettCargo ooc, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { varslingSummaryListe, ooc, ansatte, transaction });

			DateTime fraDato = CurrentDateTime.AddDays(ooc.AntallDagerGodkjenning * -1);

			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

			try
			{
				IDictionary<long, List<DateTime>> ikkeGodkjenteDager = _warningSqlDb.HentIkkeGodkjenteDager(fraDato, ansatte, transactionHelper);
				foreach (var ikkeGodkjent in ikkeGodkjenteDager)
				{
					if (varslingSummaryListe.ContainsKey(ikkeGodkjent.Key))
					{
						varslingSummaryListe[ikkeGodkjent.Key].IkkeGodkjente.Add(ikkeGodkjent.Key, ikkeGodkjent.Value);
					}
					else
					{
						var varslingCargo = new VarslingSummaryCargo { AnsattNr = ikkeGodkjent.Key };
						varslingCargo.IkkeGodkjente.Add(ikkeGodkjent.Key, ikkeGodkjent.Value);
						varslingSummaryListe.Add(ikkeGodkjent.Key, varslingCargo);
					}
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av Ikke godkjente-varsel", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(varslingSummaryListe);
			return varslingSummaryListe;
		}

		/// <summary>
		/// Checks daily category results from yesterday against each category's limits. For each
		/// breach it adds a warning, plus the matching definition, to the position's cargo.
		/// </summary>
		private VarslingSummaryListe HentKategoriVarsling(VarslingSummaryListe notificationSummaryListe,
			OppfolgingOppsettCargo followUpSetupCargo, EmployeeAssignmentCargoDictionaryList positions,
			ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { notificationSummaryListe, followUpSetupCargo, positions, transaction });

			System.DateTime fromDate = CurrentDateTime.AddDays(-1); // Perioden som skal sjekkes er frem til i går. - Effektivitetsmelding bør komme en dag etter .
			
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				DagligResultatTabellListe resultatListe = null;
				// Only categories that have a definition in the setup are queried. They are passed
				// as one string built from their numbers.
				string kategoriNrs = followUpSetupCargo.KategoriVarslingDefinisjonListe.KategoriNrToString();
				// Above 5000 positions, results are fetched with a null position list and then
				// filtered in memory by position id. At 5000 or fewer, the position list goes to
				// the query.
				if (positions.Count > 5000)
				{
					var dagligListe = _warningSqlDb.HentKategoriResulatater(fromDate, null, kategoriNrs, transactionHelper);
					var positionsMap = positions.ToDictionary(x => x.Value.PositionId, x => x.Value);
					resultatListe = dagligListe.Values.Where(x => positionsMap.ContainsKey(x.AnsattNr)).ToList().ToDagligResultatTabellListe();
				}
				else
				{
					resultatListe = _warningSqlDb.HentKategoriResulatater(fromDate, positions, kategoriNrs, transactionHelper);
				}
				// Thresholds are reloaded only when a result's category number differs from the
				// last one loaded. Until the first definition is found, the check is StorreEnn
				// with max 0.0.
				int oldCategoryNr = 0;
				SjekkVerdiTypeEnum sjekkVerdiType = SjekkVerdiTypeEnum.StorreEnn;
				KategoriVarslingDefinisjonCargo kategoriVC = null;
				double min = 0.0;
				double max = 0.0;
				bool varsle = false;
				foreach (var resultat in resultatListe.Values)
				{
					if (resultat.KategoriNr != oldCategoryNr)
					{
						kategoriVC = followUpSetupCargo.KategoriVarslingDefinisjonListe.HentCargo(resultat.KategoriNr);
						// When no definition is found, the previous thresholds and oldCategoryNr
						// stay in place, and kategoriVC is null for this result.
						if (kategoriVC != null)
						{
							sjekkVerdiType = kategoriVC.SjekkVerdiType;
							min = kategoriVC.VerdiMindreEnn;
							max = kategoriVC.VerdiStorreEnn;
							oldCategoryNr = resultat.KategoriNr;
						}
					}
					// Example: with MindreEnnEllerStorreEnn, min 2.0 and max 8.0, results of 9.5
					// or 1.5 warn and 5.0 does not. Both bounds are exclusive, so exactly 8.0 does
					// not warn.
					switch (sjekkVerdiType)
					{
						case SjekkVerdiTypeEnum.MindreEnn:
							varsle = (resultat.DagligResultatUt < min);
							break;
						case SjekkVerdiTypeEnum.StorreEnn:
							varsle = (resultat.DagligResultatUt > max);
							break;
						case SjekkVerdiTypeEnum.MindreEnnEllerStorreEnn:
							if (resultat.DagligResultatUt < min || resultat.DagligResultatUt > max)
							{
								varsle = true;
							}
							else
							{
								varsle = false;
							}
							break;
					}
					if (varsle)
					{
						var varslingCargo = new VarslingCargo
						{
							KategoriNr = resultat.KategoriNr
						};
						if (kategoriVC != null)
						{
							varslingCargo.Navn = kategoriVC.Navn;
						}
						// The stored result goes through Konverter100Til60deler, while the
						// comparison above used the raw DagligResultatUt.
						varslingCargo.Resultat = resultat.DagligResultatUt.Konverter100Til60deler();

						if (notificationSummaryListe.ContainsKey(resultat.AnsattNr))
						{
							// The warning list and the definition list grow side by side, each
							// keyed from Count + 1. HentUnhandletAdvarsler later reads the
							// definitions' category numbers to find deferred warnings.
							int key_v = notificationSummaryListe[resultat.AnsattNr].VarslingListe.Count + 1;
							notificationSummaryListe[resultat.AnsattNr].VarslingListe.Add(key_v, varslingCargo);
							
							int key_kv = notificationSummaryListe[resultat.AnsattNr].KategoriVarslingDefinisjonListe.Count + 1;
							notificationSummaryListe[resultat.AnsattNr].KategoriVarslingDefinisjonListe.Add(key_kv, kategoriVC);
						}
						else
						{
							var varslingSummaryCargo = new VarslingSummaryCargo
							{
								AnsattNr = resultat.AnsattNr
							};
							
							varslingSummaryCargo.VarslingListe.Add(1, varslingCargo);
							notificationSummaryListe.Add(resultat.AnsattNr, varslingSummaryCargo);
							
							varslingSummaryCargo.KategoriVarslingDefinisjonListe.Add(
								varslingSummaryCargo.KategoriVarslingDefinisjonListe.Count + 1,
								kategoriVC);
						}


					}
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch("En feil oppsto ved henting av Kategori-varsel", ex);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(notificationSummaryListe);
			return notificationSummaryListe;
		}

		/// <summary>
		/// Adds a correction count for positions with strictly more than KorreksjonVerdi
		/// corrections in the AntallDagerKorreksjon days up to today. With a limit of 3, four
		/// corrections warn and three do not. The count overwrites any earlier value on the cargo.
		/// </summary>
		private VarslingSummaryListe HentKorreksjoner(VarslingSummaryListe varslingSummaryListe, OppfolgingOppsettCargo ooc, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { varslingSummaryListe, ooc, ansatte, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

			DateTime currentDate = CurrentDateTime;
			DateTime fraDato = currentDate.AddDays(ooc.AntallDagerKorreksjon * -1);
			try
			{
				int korreksjonVerdi = ooc.KorreksjonVerdi;

				IDictionary<long, int> korreksjonListe = _warningSqlDb.HentAntallKorreksjoner(fraDato, currentDate, ansatte, transactionHelper);

				foreach (var korreksjon in korreksjonListe)
				{
					if (korreksjon.Value > korreksjonVerdi)
					{
						long ansattNr = korreksjon.Key;

						if (varslingSummaryListe.ContainsKey(ansattNr))
						{
							varslingSummaryListe[ansattNr].AntallKorreksjoner = korreksjon.Value;
						}
						else
						{
							var varslingCargo = new VarslingSummaryCargo { AnsattNr = ansattNr, AntallKorreksjoner = korreksjon.Value };
							varslingSummaryListe.Add(ansattNr, varslingCargo);
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av Korreksjon-varsel", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(varslingSummaryListe);
			return varslingSummaryListe;
		}

		/// <summary>
		/// Reads the handled-warning record for a position and category with no date passed.
		/// SaveBehandletVarsling uses the same query to choose between insert and update.
		/// </summary>
		internal BehandletVarslingCargo GetBehandletVarslingData(long ansattNr, int kategoriNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { ansattNr, kategoriNr, transaction });
			BehandletVarslingCargo behandletVarslingCargo;
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				behandletVarslingCargo = _warningSqlDb.GetBehandletVarslingByPositionAndCategory(ansattNr, kategoriNr, transactionHelper);
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av BehandletVarsling data ", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(behandletVarslingCargo);
			return behandletVarslingCargo;
		}

		/// <summary>
		/// Public entry owning its transaction.
		/// </summary>
		public Dictionary<long, List<BehandletVarslingCargo>> ListAllHandledCategoryWarnings()
		{
			return ListAllHandledCategoryWarnings(null);
		}

		/// <summary>
		/// Loads every handled category warning into a map. HentUnhandletAdvarsler matches the
		/// map's keys against the AnsattNr of summary cargos.
		/// </summary>
		internal Dictionary<long, List<BehandletVarslingCargo>> ListAllHandledCategoryWarnings(ITransactionHelper transaction)
		{
			Log.TraceEntry(new[] { transaction });
			ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);

			try
			{
				var map = _warningSqlDb.ListAllHandledCategoryWarnings(transactionObject);
				// Traced inside the try because the return leaves from there; the finally block
				// still runs afterwards.
				Log.TraceExit(map);
				return map;
			}
			catch (Exception traceEx)
			{
				Log.TraceCatch("Failure fetching all handled category warnings", traceEx);
				if (transaction == null)
				{
					transactionObject.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}
		}

		/// <summary>
		/// Like GetBehandletVarslingData, but also passes yesterday's date to the query.
		/// </summary>
		internal BehandletVarslingCargo GetBehandletVarsling(long ansattNr, int kategoriNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { ansattNr, kategoriNr, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

			BehandletVarslingCargo returCargo;
			var fromDate = CurrentDateTime.AddDays(-1);

			try
			{
				returCargo = _warningSqlDb.GetBehandletVarsling(ansattNr, kategoriNr, fromDate, transactionHelper);

			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av BehandletVarsling data ", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}

			Log.TraceExit(returCargo);
			return returCargo;
		}

		/// <summary>
		/// Inserts or updates the handled-warning record for the cargo's position and category.
		/// With no existing row, a new one is added. Otherwise the existing VarslingId is copied
		/// onto the cargo and the row is updated. The row id is returned either way; only after an
		/// update does the caller's cargo also hold it.
		/// </summary>
		internal int SaveBehandletVarsling(BehandletVarslingCargo behandletVarslingCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { behandletVarslingCargo, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			int behandletVarslingId;
			try
			{
				System.DateTime old = behandletVarslingCargo.UtsattTil;
				BehandletVarslingCargo oldBehandletVarslingCargo = _warningSqlDb.GetBehandletVarslingByPositionAndCategory(behandletVarslingCargo.AnsattNr, behandletVarslingCargo.KategoriNr, transactionHelper);
				if (oldBehandletVarslingCargo == null)
				{
					behandletVarslingCargo.UtsattTil = old;
					behandletVarslingId = _warningSqlDb.AddBehandletVarsling(behandletVarslingCargo, transactionHelper);
				}
				else
				{
					behandletVarslingCargo.VarslingId = oldBehandletVarslingCargo.VarslingId;
					_warningSqlDb.UpdateBehandletVarsling(behandletVarslingCargo, transactionHelper);
					behandletVarslingId = behandletVarslingCargo.VarslingId;
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("Fail to save BehandletVarsling data ", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				Log.TraceCatch(e);
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit(behandletVarslingId);
			return behandletVarslingId;
		}

		/// <summary>
		/// Saves the handled warning, then adds an employee log entry that points at it. Both steps
		/// run in one transaction, and SaveBehandletVarsling, given that transaction, leaves
		/// aborting and finalizing to this method.
		/// </summary>
		internal void LagreHandtertAdvarsel(BehandletVarslingCargo behandletVarslingCargo, AnsattLoggCargo ansattLoggCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { behandletVarslingCargo, ansattLoggCargo, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				// The log entry takes the id returned by the save, so the two steps cannot be
				// swapped.
				ansattLoggCargo.WarningId = SaveBehandletVarsling(behandletVarslingCargo, transactionHelper);
				_ansattLogService.AddAnsattLogg(ansattLoggCargo, transactionHelper);
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av BehandletVarsling data ", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Returns the summary from HentVarsling with deferred category warnings removed. Every
		/// other warning kind passes through unchanged.
		/// </summary>
		internal VarslingSummaryListe HentUnhandletAdvarsler(int setupId, VarslingTypeEnum warningType, EmployeeAssignmentCargoDictionaryList positions, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { setupId, warningType, positions, transaction });
			ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

			try
			{
				// Both reads run in this method's transaction, so the inner calls do not finalize
				// it.
				var notifications = HentVarsling(setupId, warningType, positions, transactionHelper);
				var handledCargoMap = ListAllHandledCategoryWarnings(transactionHelper);
				
				// Remove already hanlded and deferred warnings.
				var notificationsList = notifications.Values.Where(x => x.KategoriVarslingDefinisjonListe.Count > 0 && handledCargoMap.ContainsKey(x.AnsattNr)).ToList();
		
				// Only cargos that have category definitions and at least one handled record reach
				// this loop. All others are returned untouched.
				foreach (VarslingSummaryCargo notification in notificationsList)
				{
					foreach (var categoryWarningDefinition in notification.KategoriVarslingDefinisjonListe.Values)
					{
						var handledWarningCargo = handledCargoMap[notification.AnsattNr].FirstOrDefault(x => x.KategoriNr == categoryWarningDefinition.KategoriNr);
						// Deferral is strict: a warning whose UtsattTil is later than today is
						// hidden, and one whose UtsattTil equals today's value shows again.
						if (handledWarningCargo != null && handledWarningCargo.UtsattTil > CurrentDateTime)
						{
							/*
							 * Varselet skal ikke vises frem til behandlet next date (UtsattTil).
							 */
							
							var vcToRemove = notification.VarslingListe.FirstOrDefault((f) => f.Value.KategoriNr == handledWarningCargo.KategoriNr);
							// Only the first warning of that category is removed from
							// VarslingListe. The definition list and the cargo's other warning
							// kinds stay as they are.
							notification.VarslingListe.Remove(vcToRemove.Key);
						}
					}
				}

				Log.TraceExit(notifications);
				return notifications;
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av BehandletVarsling data ", e);
				if (transaction == null)
				{
					transactionHelper.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionHelper.FinalizeTransaction();
				}
			}
		}
	}
}
