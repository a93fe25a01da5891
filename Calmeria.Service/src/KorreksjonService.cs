/*
 * Handles corrections to employees' time registrations. It loads one day's registrations together
 * with the absence-zone times from the employee's schema. It validates a day's edits against each
 * other and against the neighbouring registrations stored in the database. It then saves each new,
 * changed or deleted registration along with a history row. LagreDagsRegistrering is the main
 * path: optional ValiderDagsRegistrering, a check that the stored day still matches the caller's
 * original list, rewriting of B3 items, then one LagreKorreksjon per item in a shared transaction.
 * Most methods take an optional ITransactionHelper: with null they abort and finalize their own
 * transaction object, otherwise the caller's transaction is left untouched.
 */
using log4net;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.DataAccess;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Korreksjon;
using Calmeria.Cargo.Fravaer;
using Calmeria.Service.Beregning;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Fravaer;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Ansatt;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.DataMonitor;

namespace Calmeria.Service
{
	/// <summary>
	/// Klassen tilbyr tjenester tilknyttet registrering/korrigering av ansattes stemplinger.
	/// </summary>
	public class KorreksjonService : AbstractService
	{
		/// <summary>
		/// Static trace logger shared by all instances; most methods bracket their work with
		/// TraceEntry and TraceExit and log caught exceptions here before rethrowing them.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(KorreksjonService));

		/// <summary>
		/// Constructor.
		/// </summary>
		public KorreksjonService()
		{
			// The service keeps no instance state, so the constructor only traces; each method
			// creates the collaborating services and database objects it needs.
			Log.TraceEntry();
			Log.TraceExit();
		}

		/// <summary>
		/// Henter antall registreringer på gitt stemp_dato_tid fra databasen, ekskluderer registreringen med gitt sekvensnummer (eks_stemp_versjon)
		/// </summary>
		/// <param name="cargo">Den cargoen som det skal sjekkes for antall registreringer på aktuell stemp_dato_og_tid</param>
		/// <returns>Antallet registreringer funnet i databasen med samme stemp_dato_tid</returns>
		public int HentAntallRegistreringerMedLikStempDatoTid(RegistreringCargo cargo)
		{
			// Passing null makes the internal overload abort and finalize its own transaction
			// object instead of joining a caller's.
			return (HentAntallRegistreringerMedLikStempDatoTid(cargo, null));
		}


		/// <summary>
		/// Henter en korreksjon fra databasen
		/// </summary>
		/// <param name="sekvensnummer"></param>
		/// <returns>KorreksjonCargo</returns>
		public KorreksjonCargo HentKorreksjon(long sekvensnummer)
		{
			// Wrapper without a caller transaction; the internal overload logs, aborts and
			// rethrows on any database error.
			return (HentKorreksjon(sekvensnummer, null));
		}

		/// <summary>
		/// Henter dagsregistreringene for en ansatt på gitt dato
		/// </summary>
		/// <param name="ansattNr"></param>
		/// <param name="dato"></param>
		/// <returns></returns>
		public DagsRegistreringCargo ListDagsRegistrering(long ansattNr, DateTime dato, bool includePastMidnight = false)
		{
			
			// includePastMidnight defaults to false on this public entry; the null transaction
			// means the listing runs and finalizes on its own.
			return (ListDagsRegistrering(ansattNr, dato, includePastMidnight, null));
		}

		/// <summary>
		/// Builds the day view for one employee. The schema in force on the date decides two
		/// things: whether registrations are listed with the schema-aware overload, and whether
		/// absence-zone start and end times are attached to the result.
		/// </summary>
		internal DagsRegistreringCargo ListDagsRegistrering(long ansattNr, DateTime dato, bool includePastMidnight, ITransactionHelper transaction)
		{
			Log.TraceEntry(ansattNr, dato);
			
			RegistreringService service = new RegistreringService();
			DagsRegistreringCargo returnValue;
			// When transaction is null this method owns t: it aborts t on failure and finalizes it
			// in finally. A caller-supplied transaction is never aborted or finalized here, so the
			// caller decides the outcome.
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try
			{
				RegistreringsListe registreringsListe;

				DateTime start = DateTime.MinValue;
				// før bruk av dognutvidelse skal start/slutt settes mot kl 00.00
				DateTime slutt = DateTime.MinValue;

				// Hent ut beregningsskjemanr for ansatt, kreves for å hente ut soner og sonestart/sonesluttinformasjon
				AnsattTilordningService _ansattTilordningService = new AnsattTilordningService();
				// Looked up on dato.Date so the time part of dato has no influence on which schema
				// assignment is found.
				AnsattBeregningSkjemaCargo ansattBeregningSkjemaCargo = _ansattTilordningService.HentBeregningsSkjema(ansattNr, dato.Date, false, t);
				// Null-conditional chain: a missing schema assignment or a missing MSkjemaCargo
				// counts as "not a working schema" instead of throwing.
				bool isWorkSchema = ansattBeregningSkjemaCargo?.MSkjemaCargo?.IsWorkingSchema ?? false;

				// The zone is only fetched for working schemas; otherwise it stays null and the
				// else branch lists registrations without schema information.
				BeregningSkjemaSonerCargo beregningSkjemaSonerCargo = (isWorkSchema) ? new Beregning.BeregningskjemaService().GetWorkSchemeZone(ansattBeregningSkjemaCargo.MSkjemaCargo.SkjemaNr, t) : null;
				if (isWorkSchema && beregningSkjemaSonerCargo != null)
				{
					// Only the time of day of the zone start and end is used, placed on the
					// requested date. Example: a zone starting 06:00 and a dato on day D give
					// start = D 06:00.
					start = dato.Date.Add(beregningSkjemaSonerCargo.FravaerSoneStart.TimeOfDay);
					slutt = dato.Date.Add(beregningSkjemaSonerCargo.FravaerSoneSlutt.TimeOfDay);
					bool isDagNegativ = ansattBeregningSkjemaCargo.MSkjemaCargo.DognUtvidelseMinus == 1;

					if (beregningSkjemaSonerCargo.FravaerSoneSlutt < beregningSkjemaSonerCargo.FravaerSoneStart)
					{
						if (isDagNegativ)
						{
							start = start.AddDays(-1);
						}
						else
						{
							slutt = slutt.AddDays(1);
						}
					}
					
					// With a zone, the schema cargo is handed to the listing so it can apply the
					// schema's day extension; includePastMidnight is forwarded unchanged.
					registreringsListe = service.ListRegistreringerMedHensynPaaDognUtvidelse(ansattNr, dato, ansattBeregningSkjemaCargo, includePastMidnight, t);
				}
				else
				{
					// Without a working schema or zone the listing uses the overload that takes no
					// schema cargo.
					registreringsListe = service.ListRegistreringerMedHensynPaaDognUtvidelse(ansattNr, dato, includePastMidnight, t);
				}

				// The cargo receives only dato.Date and the time-of-day parts of start and slutt.
				// Without a zone both remain DateTime.MinValue, so both times are 00:00.
				returnValue = new DagsRegistreringCargo(registreringsListe, ansattNr, dato.Date, start.TimeOfDay, slutt.TimeOfDay);
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				// Only an owned transaction is aborted; the bare throw keeps the original
				// exception and stack trace for the caller.
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			
			Log.TraceExit(returnValue);
			return returnValue;
		}

		/// <summary>
		/// Validerer alle registreringer i en samling med registreringer
		/// </summary>
		/// <param name="dagsregistrering">DagsregistreringCargo som det skal valideres for</param>
		/// <returns>En liste med KorreksjonsReturCargos hvis noen registreringer ikke er gyldige</returns> 
		public List<KorreksjonReturCargo> ValiderDagsRegistrering(DagsRegistreringCargo dagsregistrering, ITransactionHelper transaction)
		{
			// Runs its checks in a fixed order and stops at the first hard error by throwing. The
			// checks are: one employee for all items, a deletion-only day checked against the
			// database, duplicate timestamps, full-day absence mixed with other items, order
			// inside the day, order against the next and previous stored registrations, and
			// optional absence checks. Soft problems are collected as KorreksjonReturCargo
			// warnings. It returns null when there is nothing to validate or no warning arose.
			Log.TraceEntry(dagsregistrering, transaction);
			// Set when any item is of type B3; the full-day absence rule further down only runs
			// when this is true.
			bool heldag = false;
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			RegistreringCargo fraDB = null;
			// fraDB holds the stored registration before the day. erstatter first holds the stored
			// registration after the day and is later reused as the running predecessor in the
			// in-day order loop.
			RegistreringCargo erstatter = null;
			List<KorreksjonReturCargo> korrigeringsliste = new List<KorreksjonReturCargo>();
			KorreksjonSqlDB db = new KorreksjonSqlDB();
			// Sorting must come first because the in-day order loop compares each item with the
			// one before it, and the first and last items are used for the database neighbour
			// checks.
			dagsregistrering.Sort();

			Log.Debug("* Før validering starter *");
			try
			{
				// With nothing new, changed or deleted there is nothing to validate. The early
				// return still passes through finally, so an owned transaction is finalized.
				if (dagsregistrering.ListNye().Count == 0 && dagsregistrering.ListEndrede().Count == 0 && dagsregistrering.ListSlettede().Count == 0)
					return null;
				// -1 marks that no employee has been seen yet; the first item's PositionId becomes
				// the reference that every other item must match.
				long ansattNr = -1;

				// Sjekker at alle registreringer fra cargoen tilhører samme ansattNr
				foreach (RegistreringCargo cargo in dagsregistrering)
				{
					if (cargo.RegistrationType == "B3") heldag = true;
					if (ansattNr == -1)
						ansattNr = cargo.PositionId;
					// A second PositionId stops validation, because the neighbour lookups further
					// down query a single employee taken from the first or last item.
					if (cargo.PositionId != ansattNr)
					{
						ValidationException e = new ValidationException("Alle registreringer må gjelde for samme ansattNr");
						Log.TraceThrow(e);
						throw e;
					}
				}

				if (Log.IsDebugEnabled)
				{
					Log.Debug("*******************************************************************");
					Log.Debug(new object[] { "Dagsregistrering - listslettede:", dagsregistrering.ListSlettede().Count });
					Log.Debug(new object[] { "Dagsregistrering:", dagsregistrering });
				}
				// This is a deletion-only case where no items remain. No in-day order can be
				// checked, so the stored registration before the removed block and the one after
				// it must still fit together once the block is gone.
				if (dagsregistrering.Count < 1 && dagsregistrering.ListSlettede().Count != 0)
				{
					RegistreringCargo firstCargo = dagsregistrering.FinnEnRegistreringCargo();

					try
					{
						// Henter siste gjeldende registrering i basen
						fraDB = db.GetLatestRegistrationBeforeDateTime(firstCargo.PositionId, firstCargo.RegistrationDateAndTime, t);
					}
					catch (DataNotFoundException e)
					{
						Log.TraceCatch("Helt Ok at det ikke finnes noen registrering" , e);
					}

					RegistrationOrderValidationFailureReasonEnum failureReasonEnum;
					// The forward lookup starts from the cargo FinnSiste returns, so the next
					// stored registration is searched after that time.
					firstCargo = dagsregistrering.FinnSiste();
					try
					{
						// Henter videre til første registrering som er relevant
						erstatter = db.HentNesteGjeldendeRegistreringIForholdtilDato(new List<long>() { firstCargo.PositionId }, firstCargo.RegistrationDateAndTime, t);
					}
					catch (DataNotFoundException e)
					{
						Log.TraceCatch("Helt ok at det ikke finnes noen neste gjeldende registerering", e);
					}

					// If no registration follows, or the following one is valid after fraDB, the
					// deletion keeps a consistent order and validation ends with null. A failure
					// here is only a warning: it is returned, not thrown, so the save can still go
					// on.
					if (erstatter == null || erstatter.CheckValidityComparedToPreviousRegistration(fraDB, out failureReasonEnum))
						return null;

					if (Log.IsDebugEnabled)
					{
						Log.Debug("Noe har blitt fjernet, men registreringsrekkefølgen er nå ikke lenger OK mot den forrige registreringen i basen. Legger en advarsel i KorreksjonReturCargo.");
					}

					KorreksjonReturCargo korrigeringsreturcargo = new KorreksjonReturCargo(KorreksjonReturAarsakEnum.UgyldigRegistreringRekkefoelgeForrige);
					korrigeringsliste.Add(korrigeringsreturcargo);

					return korrigeringsliste;
				}

				// Dupliserte dato og tid er ikke lov
				Dictionary<DateTime, RegistreringCargo> duplikatSjekk = new Dictionary<DateTime, RegistreringCargo>();
				foreach (RegistreringCargo cargo in dagsregistrering)
				{
					try
					{
						duplikatSjekk.Add(cargo.RegistrationDateAndTime, cargo);
					}
					catch (ArgumentException e)
					{
						// Dictionary.Add throws ArgumentException on a repeated key. The collision
						// is an error only when either of the two items is new or changed, so two
						// untouched stored rows with the same time pass. Example: a stored 08:00
						// plus an added 08:00 throws, while two unchanged stored 08:00 rows do
						// not.
						if (cargo.IsNew || cargo.IsChanged || duplikatSjekk[cargo.RegistrationDateAndTime].IsNew || duplikatSjekk[cargo.RegistrationDateAndTime].IsChanged)
						{
							RegistrationExistsWithSameDateAndTimeException Alert = new RegistrationExistsWithSameDateAndTimeException("Minst to stemplinger har samme dato og klokkeslett.", e);
							Alert.ResourceName = "WinTidFM_Generell_RegistrationAvailableWithEqualDateTime";
							throw Alert;
						}
					}
				}

				// A full-day absence may only stand alone. With more than one item, the helper
				// decides whether another item falls on the same date as the B3.
				if (heldag && dagsregistrering.Count != 1 && IkkeLovligMedFlereStemplingerPgaDognUtvidelse(dagsregistrering))
				{
					InvalidAbsenceRegistrationException e = new InvalidAbsenceRegistrationException("Heldagsfravær kan ikke kombineres med annet fravær på samme dag");
					Log.TraceThrow(e);
					throw e;
				}


				// Sjekker gyldigheten på registreringene innenfor dagsregistreringen
				foreach (RegistreringCargo cargo in dagsregistrering)
				{
					RegistrationOrderValidationFailureReasonEnum failureReasonEnum;
					// erstatter is still null here, because the only branch that set it returned.
					// So the first item is not compared, and each later item is checked against
					// the item before it, which is stored in erstatter at the end of each pass.
					if (erstatter != null && !cargo.CheckValidityComparedToPreviousRegistration(erstatter, out failureReasonEnum))
					{
						var e = new InvalidRegistrationSequenceException(
							string.Format("Ugyldig registreringsrekkefølge for registrering {0} med dato/tid:{1}",
								cargo.RegistrationType,
								cargo.RegistrationDateAndTime)
							);
						e.ResourceName = "WinTidFM_Generell_InvalidRegistrationRecordOrderDateTime";
						// The registration time goes into parameter "0" of the message resource
						// named above.
						e.ParamDictionary.Add("0", cargo.RegistrationDateAndTime);
						throw e;
					}
					erstatter = cargo;
				}


				// Sequence numbers of the day's original and updated rows, not new ones, are
				// excluded from the two neighbour lookups below. This stops rows the day already
				// holds from being found as neighbours outside the day.
				IEnumerable<long> alleRegistreringerUnntattNye = dagsregistrering.SequenceNrsOnDayForBothOriginalAndUpdatedExceptNew();

				// Sjekker gyldigheten på siste registrering i dagsregistreringen i forhold til neste registrering i databasen
				RegistreringCargo siste = dagsregistrering.FinnSiste();

				RegistreringCargo neste = null;
				try
				{
					// Earliest stored registration after the day's last item, skipping the day's
					// own rows. No match raises DataNotFoundException, which is swallowed so neste
					// stays null and the check is skipped.
					neste = db.GetEarliestRegistrationAfterDateTimeExceptRegistrationsWithSequenceNrs(
						siste.PositionId,
						siste.RegistrationDateAndTime,
						alleRegistreringerUnntattNye,
						t);
				}
				catch (DataNotFoundException)
				{
					// Helt ok at ikke får treff
				}
				if (neste != null)
				{
					RegistrationOrderValidationFailureReasonEnum failureReasonEnum;
					// The next stored registration must be a valid successor of the day's last
					// item. On a conflict, its date goes into parameter "0" and the exception is
					// thrown.
					if (!neste.CheckValidityComparedToPreviousRegistration(siste, out failureReasonEnum))
					{
						InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("The last registration on the day is not valid compared to the next registration in the database");
						Alert.ResourceName = "LastRegistrationOnDayConflictsWithNextRegistrationOnDay";
						Alert.ParamDictionary.Add("0", neste.Dato.ToShortDateString());
						Log.TraceThrow(Alert);
						throw Alert;
					}
				}

				// Sjekker gyldigheten på første registrering i dagsregistreringen i forhold til forrige registrering i databasen
				RegistreringCargo første = dagsregistrering.FinnFoerste();

				RegistreringCargo forrige = null;
				try
				{
					// Latest stored registration before the day's first item, with the same
					// exclusion of the day's own rows; no match leaves forrige null.
					forrige = db.GetLatestRegistrationBeforeDateTimeExceptRegistrationsWithSequenceNrs(
								første.PositionId,
								første.RegistrationDateAndTime,
								alleRegistreringerUnntattNye,
								t);
				}
				catch (DataNotFoundException)
				{
					// Helt ok at ikke får treff
				}
				if (forrige != null)
				{
					RegistrationOrderValidationFailureReasonEnum checkValidity;
					// The sorted element at index 0 must be a valid successor of the previous
					// stored registration. On a conflict, that registration's date is reported.
					if (!dagsregistrering[0].CheckValidityComparedToPreviousRegistration(forrige, out checkValidity))
					{
						InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("The first registration on the day is not valid compared to the previous registration in the database");
						Alert.ResourceName = "FirstRegistrationOnDayConflictsWithPreviousRegistrationOnDay";
						Alert.ParamDictionary.Add("0", forrige.Dato.ToShortDateString());
						Log.TraceThrow(Alert);
						throw Alert;
					}
				}

				// Absence checks only run when the FravaersjekkNOR setting is on, and only for B3,
				// B4 and B5 items. A Denied result adds a warning carrying the check result
				// instead of throwing, so every denied absence of the day is reported together.
				if (WebApplikasjonsInnstillinger.GetInstance().FravaersjekkNOR)
				{
					foreach (RegistreringCargo cargo in dagsregistrering)
					{
						if (cargo.RegistrationType == "B3" ||
							cargo.RegistrationType == "B4" ||
							cargo.RegistrationType == "B5")
						{
						AbsenceCheckService service = new AbsenceCheckService();
						// The check uses the item's employee, absence code and registration date,
						// inside the same transaction t.
						AbsenceCheckResultsCargo resultCargo = service.PerformAbsenceCheck(
							cargo.PositionId, cargo.RegistrationAbsenceCode, cargo.RegistrationDate, t);

							if (resultCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Denied)
							{
								KorreksjonReturCargo returnCargo = new KorreksjonReturCargo(
									KorreksjonReturAarsakEnum.UgyldigFravaersregistrering, resultCargo);
								korrigeringsliste.Add(returnCargo);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			// An empty warning list becomes null, so callers get null both when there was nothing
			// to validate and when no warning arose.
			if (korrigeringsliste.Count == 0)
				korrigeringsliste = null;

			Log.TraceExit(korrigeringsliste);
			return korrigeringsliste;
		}

		/// <summary>
		/// Takes the last B3 in enumeration order and returns true when any non-B3 item has a Dato
		/// on the same calendar date as that B3's RegistrationDateAndTime. Example: a B3 at D 00:00
		/// with a B1 whose Dato is D returns true, while a B1 dated D+1 returns false. It returns
		/// false when there is no B3.
		/// </summary>
		private bool IkkeLovligMedFlereStemplingerPgaDognUtvidelse(DagsRegistreringCargo dagsregistering)
		{
			RegistreringCargo heldagsFravaerReg = null;

			foreach (RegistreringCargo cargo in dagsregistering.Where(cargo => cargo.RegistrationType == "B3"))
			{
				heldagsFravaerReg = cargo;
			}

			if (heldagsFravaerReg != null)
			{
				return dagsregistering
					.Where(cargo => cargo.RegistrationType != "B3")
					.Any(cargo => cargo.Dato.Date == heldagsFravaerReg.RegistrationDateAndTime.Date);
			}

			return false;
		}

		/// <summary>
		/// Lagrer en dagsliste med registreringer slik at historikk bygges.
		/// HUSK: Behandling av aarsaksTekst skal ligge i webservice-klassen
		/// </summary>
		/// <param name="dagsregistrering"></param>
		/// <param name="aarsaksTekst"></param>
		/// <param name="personId"></param>
		/// <param name="ci">CultureInfo.</param>
		/// <param name="includePastMidnight">True or false.</param>
		/// <returns>KorreksjonReturnListe</returns>
		public List<KorreksjonReturCargo> LagreDagsRegistrering(DagsRegistreringCargo dagsregistrering, string aarsaksTekst, string personId, CultureInfo ci, bool includePastMidnight)
		{
			// Sets the current thread's UI culture to ci before saving, so resources resolved on
			// this thread during the save follow ci. The setting remains after the call returns.
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			return (LagreDagsRegistrering(dagsregistrering, aarsaksTekst, personId, false, includePastMidnight, null));
		}

		/// <summary>
		/// Lagrer en dagsliste med registreringer slik at historikk bygges.
		/// HUSK: Behandling av aarsaksTekst skal ligge i webservice-klassen
		/// </summary>
		/// <param name="dagsregistrering"></param>
		/// <param name="aarsaksTekst"></param>
		/// <param name="personId"></param>
		/// <returns>KorreksjonReturnListe</returns>
		public List<KorreksjonReturCargo> LagreDagsRegistrering(DagsRegistreringCargo dagsregistrering, string aarsaksTekst, string personId, bool includePastMidnight)
		{
			// Validation is not skipped on this overload, and the null transaction makes the save
			// run and finalize on its own.
			return (LagreDagsRegistrering(dagsregistrering, aarsaksTekst, personId, false, includePastMidnight, null));
		}

		/// <summary>
		/// Lagrer en dagsliste med registreringer slik at historikk bygges.
		/// HUSK: Behandling av aarsaksTekst skal ligge i webservice-klassen
		/// </summary>
		/// <param name="dagsregistrering"></param>
		/// <param name="aarsaksTekst"></param>
		/// <param name="personId"></param>
		/// <param name="ci">CultureInfo.</param>
		/// <param name="includePastMidnight">True or false.</param>
		/// <param name="transaction"></param>
		/// <returns>KorreksjonReturnListe</returns>
		public List<KorreksjonReturCargo> LagreDagsRegistrering(DagsRegistreringCargo dagsregistrering, string aarsaksTekst, string personId, CultureInfo ci, bool includePastMidnight, ITransactionHelper transaction)
		{
			// Same culture handling as the first overload, but the save joins the caller's
			// transaction instead of owning one.
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			return (LagreDagsRegistrering(dagsregistrering, aarsaksTekst, personId, false, includePastMidnight, transaction));
		}

		/// <summary>
		/// Lagrer en dagsliste med registreringer slik at historikk bygges.
		/// HUSK: Behandling av aarsaksTekst skal ligge i webservice-klassen
		/// </summary>
		/// <param name="dagsregistrering"></param>
		/// <param name="aarsaksTekst"></param>
		/// <param name="personId"></param>
		/// <param name="skipValidering">True hvis valideringen skal hoppes over</param>
		/// <param name="includePastMidnight">True or false</param>
		/// <param name="transaction"></param>
		public List<KorreksjonReturCargo> LagreDagsRegistrering(Calmeria.Cargo.Registrering.DagsRegistreringCargo dagsregistrering, string aarsaksTekst, string personId, bool skipValidering, bool includePastMidnight, ITransactionHelper transaction)
		{
			// Save order: optional validation, a concurrency check against the stored day,
			// rewriting of each B3 into a B1 plus a queued B5, then one LagreKorreksjon per new,
			// changed and deleted item, and last the day data-update marker. Validation warnings
			// do not stop the save and are returned afterwards. Hard validation errors and the
			// concurrency checks throw before any correction is written.
			Log.TraceEntry(dagsregistrering, aarsaksTekst, personId, skipValidering, includePastMidnight, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			List<KorreksjonReturCargo> korrigeringsliste = null;
			try
			{
				
				// With no new, changed or deleted items nothing is validated or written; finally
				// still finalizes an owned transaction.
				if (dagsregistrering.ListNye().Count == 0 && dagsregistrering.ListEndrede().Count == 0 && dagsregistrering.ListSlettede().Count == 0)
					return null;

				if (!skipValidering)
				{
					// Hard errors throw out of this call; only warnings come back, and they are
					// returned to the caller after the save.
					korrigeringsliste = ValiderDagsRegistrering(dagsregistrering, t);
				}

				RegistreringService service = new RegistreringService();
				// Re-reads the stored day for the same employee, date and includePastMidnight so
				// it can be compared with the list the caller started from.
				RegistreringsListe registeringsListe = service.ListRegistreringerMedHensynPaaDognUtvidelse(
					dagsregistrering.AnsattNr, dagsregistrering.Dato, includePastMidnight, t);

				// A different count means registrations were added or removed in the database
				// after the caller fetched the day, so the save is refused before anything is
				// written.
				if (dagsregistrering.RegistreringslisteOriginal.Count != registeringsListe.Count)
				{
					throw new DataChangedSinceLastFetchedException("Det har skjedd endringer i databasen siden man hentet dataene - lagring avbrytes (forskjellig antall stemplinger).");
				}

				// Position by position, each original item must still equal the stored one
				// according to ErIdentisk with true. Any difference aborts the save, so both lists
				// have to come in the same order.
				for (int i = 1; i <= dagsregistrering.RegistreringslisteOriginal.Count; i++)
				{
					RegistreringCargo oppdatertStemplingCargo = dagsregistrering.RegistreringslisteOriginal[i];
					RegistreringCargo dbStemplingCargo = registeringsListe[i];
					if (!oppdatertStemplingCargo.ErIdentisk(dbStemplingCargo, true))
					{
						throw new Exception("Det har skjedd endringer i databasen siden man hentet dataene - lagring avbrytes (minst én stempling har blitt endret).");
					}
				}

				// B5 items created inside the loop are gathered here and added after it, so the
				// collection being enumerated is not changed while the loop runs.
				List<RegistreringCargo> dognutvidetHeldagsFravaerListe = new List<RegistreringCargo>();
				foreach (RegistreringCargo stemp in dagsregistrering)
				{
					// Each B3 is rewritten in place into a B1 at the absence-zone start, and a B5
					// copy one second later is queued.
					if (stemp.RegistrationType == "B3")
					{
						// Henter beregningsskjemanr for ansatt
						AnsattTilordningService _ansattTilordningService = new AnsattTilordningService();
						// The schema is looked up for the item's own date, with true as the third
						// argument.
						AnsattBeregningSkjemaCargo ansattBeregningSkjemaCargo =
							_ansattTilordningService.HentBeregningsSkjema(
								stemp.PositionId, stemp.RegistrationDateAndTime.Date, true, t);
						Beregning.BeregningskjemaService beregningsSkjemaService = new Beregning.BeregningskjemaService();
						RegistreringService registreringService = new RegistreringService();

						// evt endre til skjemaets startdato
						if (ansattBeregningSkjemaCargo.MSkjemaCargo.IsNegativeDayExtension)
						{
							BeregningSkjemaSonerCargo beregningSkjemaSonerCargo = beregningsSkjemaService.GetWorkSchemeZone(ansattBeregningSkjemaCargo.MSkjemaCargo.SkjemaNr, t);
							if (beregningSkjemaSonerCargo != null)
							{
								stemp.RegistrationDateAndTime = stemp.RegistrationDateAndTime.AddDays(beregningSkjemaSonerCargo.StartDag);
							}
						}

						// Absence-zone start from the schema; only its hour and minute are used
						// below, so its seconds are dropped.
						DateTime fsStart =
							beregningsSkjemaService.HentFravaerSoneStartFraSkjema(
								ansattBeregningSkjemaCargo.MSkjemaCargo.SkjemaNr, t);

						// Lager en registrering som kommer før 'dagens' første registrering
						stemp.RegistrationType = "B1";
						// Example: a zone start of 07:30 and a B3 on day D give a B1 at D
						// 07:30:00.
						stemp.RegistrationDateAndTime = stemp.RegistrationDateAndTime.Date.AddHours(fsStart.Hour).AddMinutes(fsStart.Minute);

						// Last registration on the previous calendar day. If it lies at or after
						// the new B1 time, the B1 is moved to one second after it to keep a strict
						// order. Example: a last registration at D 07:45 moves the B1 to D
						// 07:45:01. A null lastReg makes the lifted comparison false, so nothing
						// moves.
						RegistreringCargo lastReg = registreringService.GetLastRegistrationOnDate(dagsregistrering.AnsattNr, stemp.RegistrationDateAndTime.Date.AddDays(-1), t);
						if (lastReg?.RegistrationDateAndTime >= stemp.RegistrationDateAndTime)
						{
 							stemp.RegistrationDateAndTime = lastReg.RegistrationDateAndTime.AddSeconds(1);
						}



						// Flagg for registrering som skal registreres på slutten
						stemp.Flagg = 5;

						// Lager en kopi av cargoen som skal registreres som er av type B5 og korrigert dato pluss ett sekund
						RegistreringCargo nyRegCargo = stemp.DeepCopy();
						// DeepCopy runs before the reset below, so the B5 keeps the absence code
						// and reason while the B1 loses them. The B5 sits one second after the
						// final B1 time: 07:30:01, or 07:45:02 in the shifted example.
						nyRegCargo.RegistrationType = "B5";
						nyRegCargo.RegistrationDateAndTime = stemp.RegistrationDateAndTime.AddSeconds(1);

						dognutvidetHeldagsFravaerListe.Add(nyRegCargo);

						// Nullstiller verdiene
						stemp.StempKode = 1;
						stemp.RegistrationReason = null;
						stemp.RegistrationAbsenceCode = 0;
					}
				}

				foreach (var regCargo in dognutvidetHeldagsFravaerListe)
				{
					// Ny registers each queued B5 as new, so the ListNye loop below saves it
					// together with the other new items.
					dagsregistrering.Ny(regCargo);
				}

				// Writes go in the order new, changed, deleted. Each call passes t and
				// justerForOppmote true, so every correction of the day shares one transaction.
				foreach (RegistreringCargo cargo in dagsregistrering.ListNye())
				{
					// The acting person's id is stamped on each item; ByggKorreksjonsCargo copies
					// UserId into the history row's BrukerId.
					cargo.UserId = personId;
					LagreKorreksjon(cargo, null, KorrigeringsTypeEnum.NyRegistrering, aarsaksTekst, true, t);
				}
				foreach (RegistreringCargo cargo in dagsregistrering.ListEndrede())
				{
					// A change is saved as a pair: the original supplies the sequence number and
					// the previous version for the history row.
					RegistreringCargo original = dagsregistrering.FinnOriginalBasertPaaEndret(cargo);
					cargo.UserId = personId;
					LagreKorreksjon(cargo, original, KorrigeringsTypeEnum.EndretRegistrering, aarsaksTekst, true, t);
				}
				foreach (RegistreringCargo cargo in dagsregistrering.ListSlettede())
				{
					// For deletions the id goes on the deleted cargo itself, because the history
					// row takes BrukerId from the original when no new cargo is passed.
					cargo.UserId = personId;
					LagreKorreksjon(null, cargo, KorrigeringsTypeEnum.SlettetRegistrering, aarsaksTekst, true, t);
				}
				// The day data-update marker is written last, so it is only stored once
				// every correction above has succeeded.
				DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.DayScheme, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				// Logs and, only for an owned transaction, aborts it; the bare rethrow hands the
				// failure of any item, or of the data-update marker, to the caller.
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(korrigeringsliste);
			return korrigeringsliste;
		}


		/// <summary>
		/// Validerer for et angitt fravaerskodenr i aktuell transaksjon. pageEnum brukes for å bestemme på wthvilket element fravaeskoden skal kontrolleres for
		/// </summary>
		/// <param name="absenceCode">General code for absence</param>
		/// <param name="pageEnum">The page absence codes are attempted used on</param>
		/// <param name="ci">CultureInfo</param>
		/// <param name="absenceCodeMap">Optional - The fravær kode to validera på</param>
		public void ValidateAbsenceCodeUsageInPage(int absenceCode, AbsenceCodeFilterEnum pageEnum, CultureInfo ci, List<FravaerskodeCargo> absenceCodeMap = null)
		{
			// Public entry without a transaction. A null absenceCodeMap makes the internal
			// overload load the single code from the database.
			ValidateAbsenceCodeUsageInPage(absenceCode, pageEnum, ci, null, absenceCodeMap);
		}

		/// <summary>
		/// The body is a lambda handed to DataHelper.TransactionWrapper together with the caller's
		/// transaction, and it uses the t the wrapper supplies.
		/// </summary>
		[LogAttribute]
		internal void ValidateAbsenceCodeUsageInPage(
			int absenceCode, 
			AbsenceCodeFilterEnum pageEnum, 
			CultureInfo ci, 
			ITransactionHelper transaction, 
			List<FravaerskodeCargo> absenceCodeMap = null)
		{
			DataHelper.TransactionWrapper(transaction, t =>
			{
				// The culture is set before any resource text is read, so the page names taken
				// from Calmeria.Resources.WinTid below follow ci.
				System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
				FravaerskodeService service = new FravaerskodeService();
				if (absenceCodeMap == null)
				{
					List<int> absenceCodeList = new List<int>() { absenceCode };
					// Without a supplied map only the requested code is loaded, and the first
					// value of the result becomes a one-element map.
					var absenceCodes = service.ListAbsenceCodes(absenceCodeList, t);

					absenceCodeMap = new List<FravaerskodeCargo>()
					{
						absenceCodes.Values.First()
					};
				}

				// LINQ First throws InvalidOperationException when the map has no entry with this
				// number, for example when a caller passes a map lacking the code.
				FravaerskodeCargo absenceCodeCargo = absenceCodeMap.First(x => x.FravaerskodeNr == absenceCode);
				// The check is done on the cargo already found; the database is not queried again
				// here.
				if (!service.CheckIfAbsenceCodeCanBeUsedOnPageFromCargo(absenceCode, pageEnum, absenceCodeCargo))
				{
					// The error lists every page where the code is visible (flag equal to 1),
					// joined with ", " into parameter "0". Example: a code visible in registration
					// and in the absence plan yields two page names.
					List<string> allowedPages = new List<string>();
					if (absenceCodeCargo.VisibleInRegistration == 1) allowedPages.Add(Calmeria.Resources.WinTid.Mobil_Meny_Registrering);
					if (absenceCodeCargo.VisibleInMaintenance == 1) allowedPages.Add(Calmeria.Resources.WinTid.Mobil_Meny_Vedlikehold);
					if (absenceCodeCargo.VisibleInAbsence == 1) allowedPages.Add(Calmeria.Resources.WinTid.Mobil_Meny_Fravaersplan);
					if (absenceCodeCargo.VisibleInSickLeave == 1) allowedPages.Add(Calmeria.Resources.WinTid.Mobil_Meny_Sickleave);

					AbsenceCodeNotAllowedException e = new AbsenceCodeNotAllowedException();
					e.ResourceName = "WinTid_Absence_Code_Allowed_On_Pages";
					e.ParamDictionary = new Dictionary<string, object> { { "0", string.Join(", ", allowedPages) } };
					throw e;
				}
			});
		}


		/// <summary>
		/// Legger en korreksjon inn i databasen
		/// OBS:  Operasjonen fanger opp og håndterer replication conflicts
		/// </summary>
		/// <param name="rcNy">Cargo med ny informasjon</param>
		/// <param name="rcOriginal">Cargo med ny informasjon</param>
		/// <param name="korrigeringsType">Enum med korrigeringstypen</param>
		/// <returns>RegistreringsListe med alle registreringene på den dato som er korrigert</returns>
		public RegistreringsListe LagreKorreksjon(RegistreringCargo rcNy, RegistreringCargo rcOriginal, KorrigeringsTypeEnum korrigeringsType, string aarsaksTekst, bool justerForOppmote)
		{
			// Public entry without a transaction; each call then commits or aborts on its own
			// instead of sharing a day-wide transaction.
			return LagreKorreksjon(rcNy, rcOriginal, korrigeringsType, aarsaksTekst, justerForOppmote, null);
		}

		/// <summary>
		/// Sjekker gyldigheten til registreringen i forhold til forrige registrering i databasen
		/// </summary>
		/// <param name="cargo">KorreksjonCargo som holder aktuell registrering</param>
		public void SjekkGyldighetIForholdTilForrigeRegistrering(RegistreringCargo cargo)
		{
			// Wrapper without a transaction; throws InvalidRegistrationSequenceException or
			// ValidationException when the check fails.
			SjekkGyldighetIForholdTilForrigeRegistrering(cargo, null);
		}

		/// <summary>
		/// Sjekker gyldigheten til registreringen i forhold til neste registrering i databasen
		/// </summary>
		/// <param name="cargo">KorreksjonCargo som holder aktuell registrering</param>
		public void SjekkGyldighetIForholdTilNesteRegistrering(RegistreringCargo cargo)
		{
			// Wrapper without a transaction; a registration with nothing after it passes unless
			// its type is unknown.
			SjekkGyldighetIForholdTilNesteRegistrering(cargo, null);
		}

		/// <summary>
		/// Henter antall registreringer på gitt stemp_dato_tid fra databasen, ekskluderer registreringen med gitt sekvensnummer (eks_stemp_versjon)
		/// </summary>
		/// <param name="cargo">Den cargoen som det skal sjekkes for antall registreringer på aktuell stemp_dato_og_tid</param>
		/// <param name="transaction">Aktuell transaksjon</param>
		/// <returns>Antallet registreringer funnet i databasen med samme stemp_dato_tid</returns>
		internal int HentAntallRegistreringerMedLikStempDatoTid(RegistreringCargo cargo, ITransactionHelper transaction)
		{
			// A new item has no stored row yet, so every row for that employee and timestamp is
			// counted. A stored item excludes its own Sekvensnummer so it does not count itself.
			// Example: an unchanged stored 08:00 row with no other row at 08:00 gives 0.
			Log.TraceEntry(cargo, transaction);
			int returverdi;
			KorreksjonSqlDB korreksjonSqlDB = new KorreksjonSqlDB();
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				if (cargo.IsNew)
					returverdi = korreksjonSqlDB.HentAntallRegistreringerMedLikStempDatoTid(cargo.PositionId, cargo.RegistrationDateAndTime, t);
				else
					returverdi = korreksjonSqlDB.HentAntallRegistreringerMedLikStempDatoTidEksSekvensnummer(cargo.PositionId, cargo.RegistrationDateAndTime, cargo.Sekvensnummer, t);
			}
			catch (Exception e)
			{
				// The log text includes the item's sequence number to identify it; formatting uses
				// the current culture.
				Log.TraceCatch("En feil oppsto ved sjekking av antall registreringer med gitt stemp_dato_tid: " + cargo.Sekvensnummer.ToString(CultureInfo.CurrentCulture), e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returverdi.ToString(CultureInfo.CurrentCulture));
			return returverdi;
		}

		/// <summary>
		/// Henter alle korreksjoner for en ansatt på en gitt dato
		/// </summary>
		/// <param name="ansattNr">Ansatt nr</param>
		/// <param name="date">Dato</param>
		/// <returns>Liste med korreksjoner.</returns>
		public List<KorreksjonCargo> GetKorreksjons(long ansattNr, DateTime date)
		{

			// Wrapper without a transaction; failures are logged with the employee number and
			// rethrown.
			return (GetKorreksjons(ansattNr, date, null));
		}

		/// <summary>
		/// Henter alle korreksjoner for en ansatt på en gitt dato
		/// </summary>
		/// <param name="ansattNr">Ansatt nr</param>
		/// <param name="date">Dato</param>
		/// <returns>Liste med korreksjoner.</returns>
		internal List<KorreksjonCargo> GetKorreksjons(long ansattNr, DateTime date, ITransactionHelper transaction)
		{
			Log.TraceEntry(ansattNr, date, transaction);
			List<KorreksjonCargo> returverdi;
			KorreksjonSqlDB korreksjonSqlDB = new KorreksjonSqlDB();
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				returverdi = korreksjonSqlDB.GetKorreksjons(ansattNr, date, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av korreksjon ansatt nr: " + ansattNr.ToString(CultureInfo.CurrentCulture), e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returverdi);
			return returverdi;
		}

		public List<CorrectionCommentCargo> GetCorrectionComments(long positionId, DateTime date)
		{
			// Wrapper without a transaction for the correction comments of one position and date.
			return GetCorrectionComments(positionId, date, null);
		}

		internal List<CorrectionCommentCargo> GetCorrectionComments(long positionId, DateTime date, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, date, transaction);
			List<CorrectionCommentCargo> returverdi;
			KorreksjonSqlDB korreksjonSqlDB = new KorreksjonSqlDB();
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			try
			{
				// Reads the comments through the same database object used for corrections, inside
				// t.
				returverdi = korreksjonSqlDB.GetCorrectionComments(positionId, date, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av korreksjon ansatt nr: " + positionId.ToString(CultureInfo.CurrentCulture), e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returverdi);
			return returverdi;
		}

		/// <summary>
		/// Henter en korreksjon fra databasen
		/// </summary>
		/// <param name="sekvensnummer"></param>
		/// <param name="transaction"></param>
		/// <returns>KorreksjonCargo</returns>
		internal KorreksjonCargo HentKorreksjon(long sekvensnummer, ITransactionHelper transaction)
		{
			Log.TraceEntry(sekvensnummer, transaction);
			KorreksjonCargo returverdi;
			KorreksjonSqlDB korreksjonSqlDB = new KorreksjonSqlDB();
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try
			{
				// Database errors, including no row found, are logged with the sequence number,
				// abort an owned transaction and are rethrown.
				returverdi = korreksjonSqlDB.HentKorreksjon(sekvensnummer, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved henting av korreksjon sekvensnummer: " + sekvensnummer.ToString(CultureInfo.CurrentCulture), e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returverdi);
			return returverdi;
		}

		/// <summary>
		/// Sjekker gyldigheten til registreringen i forhold til neste registrering i databasen
		/// </summary>
		/// <param name="cargo">KorreksjonCargo som holder aktuell registrering</param>
		/// <param name="transaction">Aktuell transaksjon</param>
		internal void SjekkGyldighetIForholdTilNesteRegistrering(RegistreringCargo cargo, ITransactionHelper transaction)
		{
			// Looks up the registration stored after cargo and checks its type against a fixed
			// table. If none follows, Correct becomes false and the type check is skipped, so a
			// last registration passes unless its own type is unknown. After B2, B3 or B5 the next
			// must be B1 or B4. After B1, B4, B6 or one of KS, FE, FD, FB, FG, FH, FC, FA, the
			// next must be B2, B5, B6 or one of those eight.
			Log.TraceEntry(cargo, transaction);
			KorreksjonSqlDB dbKorreksjon = new KorreksjonSqlDB();
			RegistreringCargo correctAfter = null;
			bool Correct = true;
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try
			{
				try
				{
					// A new cargo uses the plain next-registration lookup. A stored cargo skips
					// its own row by Sekvensnummer so it is not found as its own successor.
					if (cargo.IsNew)
						correctAfter = dbKorreksjon.HentNesteGjeldendeRegistreringIForholdtilDato(new List<long>() { cargo.PositionId }, cargo.RegistrationDateAndTime, t);
					else
						correctAfter = dbKorreksjon.GetEarliestRegistrationAfterDateTimeExceptRegistrationWithSequenceNr(cargo.PositionId, cargo.RegistrationDateAndTime, cargo.Sekvensnummer, t);
				}
				catch (DataNotFoundException)
				{
					// DataNotFoundException only means nothing follows; it switches off the type
					// check and is not treated as an error.
					Correct = false;
				}
			}
			catch (Exception e)
			{
				// Other database errors are logged, abort an owned transaction and are rethrown
				// before any type is checked.
				Log.TraceCatch("En feil oppsto ved sjekking av forrige registrering: " + cargo.Sekvensnummer.ToString(CultureInfo.CurrentCulture), e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			ValidationException ukjentType;
			switch (cargo.RegistrationType)
			{
				case "B1":
					if (Correct)
					{
						// Example: a B1 followed by another B1 or by a B4 reaches the default
						// branch and throws InvalidRegistrationSequenceException.
						switch (correctAfter.RegistrationType)
						{
							case "B2":
							case "B5":
							case "B6":
							case "KS":
							case "FE":
							case "FD":
							case "FB":
							case "FG":
							case "FH":
							case "FC":
							case "FA":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}

					}
					break;
				case "B2":
					if (Correct)
					{
						// Example: a B2 followed by a B5 throws, while a B2 followed by a B1
						// passes.
						switch (correctAfter.RegistrationType)
						{
							case "B1":
							case "B4":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				case "B3":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B1":
							case "B4":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				case "B4":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B2":
							case "B5":
							case "B6":
							case "KS":
							case "FE":
							case "FD":
							case "FB":
							case "FG":
							case "FH":
							case "FC":
							case "FA":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				case "B5":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B1":
							case "B4":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				case "B6":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B2":
							case "B5":
							case "B6":
							case "KS":
							case "FE":
							case "FD":
							case "FB":
							case "FG":
							case "FH":
							case "FC":
							case "FA":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				case "KS":
				case "FE":
				case "FD":
				case "FB":
				case "FG":
				case "FH":
				case "FC":
				case "FA":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B2":
							case "B5":
							case "B6":
							case "KS":
							case "FE":
							case "FD":
							case "FB":
							case "FG":
							case "FH":
							case "FC":
							case "FA":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				// Any type outside the table throws ValidationException, even when no following
				// registration exists.
				default:
					ukjentType = new ValidationException("Ugyldig registreringstype ved validering av neste registrering");
					Log.TraceCatch(ukjentType);
					throw ukjentType;
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Sjekker gyldigheten til registreringen i forhold til forrige registrering i databasen
		/// </summary>
		/// <param name="cargo">KorreksjonCargo som holder aktuell registrering</param>
		/// <param name="transaction">Aktuell transaksjon</param>
		internal void SjekkGyldighetIForholdTilForrigeRegistrering(RegistreringCargo cargo, ITransactionHelper transaction)
		{
			// Mirrors the next-registration check using the registration stored before cargo;
			// correctAfter here holds that predecessor. B1, B3 and B4 must follow B2 or B5, and
			// they may also be the very first registration. B2, B5, B6 and the eight KS/F types
			// must follow B1, B4, B6 or one of those eight, and they throw when no predecessor
			// exists at all.
			Log.TraceEntry(cargo, transaction);
			KorreksjonSqlDB dbKorreksjon = new KorreksjonSqlDB();
			RegistreringCargo correctAfter = null;
			bool Correct = true;
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try
			{
				try
				{
					// A stored cargo excludes its own Sekvensnummer so its current row is not
					// taken as its predecessor.
					if (cargo.IsNew)
						correctAfter = dbKorreksjon.GetLatestRegistrationBeforeDateTime(cargo.PositionId, cargo.RegistrationDateAndTime, t);
					else
						correctAfter = dbKorreksjon.GetLatestRegistrationBeforeDateTimeExceptRegistrationWithSequenceNr(cargo.PositionId, cargo.RegistrationDateAndTime, cargo.Sekvensnummer, t);
				}
				catch (DataNotFoundException)
				{
					// No earlier registration found; whether that is acceptable depends on the
					// type, as the branches below show.
					Correct = false;
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved sjekking av forrige registrering: " + cargo.Sekvensnummer.ToString(CultureInfo.CurrentCulture), e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			ValidationException ukjentType;
			switch (cargo.RegistrationType)
			{
				case "B1":
					if (Correct)
					{
						// Example: a B1 directly after another B1 throws, while a B1 after a B5
						// passes.
						switch (correctAfter.RegistrationType)
						{
							case "B2":
							case "B5":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				case "B2":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B1":
							case "B4":
							case "B6":
							case "KS":
							case "FE":
							case "FD":
							case "FB":
							case "FG":
							case "FH":
							case "FC":
							case "FA":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					else
					{
						// A B2 with no earlier registration in the database is rejected, because
						// this type always needs a predecessor.
						InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
						Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
						throw Alert;
					}
					break;
				case "B3":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B2":
							case "B5":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				case "B4":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B2":
							case "B5":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					break;
				case "B5":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B1":
							case "B4":
							case "B6":
							case "KS":
							case "FE":
							case "FD":
							case "FB":
							case "FG":
							case "FH":
							case "FC":
							case "FA":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					else
					{
						// A B5 without any earlier registration is rejected in the same way as a
						// B2.
						InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
						Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
						throw Alert;
					}
					break;
				case "B6":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B1":
							case "B4":
							case "B6":
							case "KS":
							case "FE":
							case "FD":
							case "FB":
							case "FG":
							case "FH":
							case "FC":
							case "FA":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					else
					{
						// The same rule applies to B6: it cannot be the employee's first stored
						// registration.
						InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
						Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
						throw Alert;
					}
					break;
				case "KS":
				case "FE":
				case "FD":
				case "FB":
				case "FG":
				case "FH":
				case "FC":
				case "FA":
					if (Correct)
					{
						switch (correctAfter.RegistrationType)
						{
							case "B1":
							case "B4":
							case "B6":
							case "KS":
							case "FE":
							case "FD":
							case "FB":
							case "FG":
							case "FH":
							case "FC":
							case "FA":
								break;
							default:
								InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
								Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
								throw Alert;
						}
					}
					else
					{
						// The KS and F types also need an earlier registration; without one they
						// throw.
						InvalidRegistrationSequenceException Alert = new InvalidRegistrationSequenceException("Ugyldig registreringsrekkefølge for ansatt med ansattnr:" + cargo.PositionId.ToString());
						Alert.ResourceName = "MinTidBM_Redigering_UgyldigRegistreringsRekkefolge";
						throw Alert;
					}
					break;
				default:
					// Unlike the next-registration check, this error carries a ResourceName for
					// the message.
					ukjentType = new ValidationException("Ugyldig registreringstype ved validering av forrige registrering");
					ukjentType.ResourceName = "MinTidBM_Redigering_ValideringAvRegistreringFeilet";
					Log.TraceCatch(ukjentType);
					throw ukjentType;
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Legger en korreksjon inn i databasen
		/// OBS:  Operasjonen fanger opp og håndterer replication conflicts
		/// </summary>
		/// <param name="rcNy">Cargo med ny informasjon</param>
		/// <param name="rcOriginal">Cargo med ny informasjon</param>
		/// <param name="korrigeringsType">Enum med korrigeringstypen</param>
		/// <returns>RegistreringsListe med alle registreringene på den dato som er korrigert</returns>
		internal RegistreringsListe LagreKorreksjon(RegistreringCargo rcNy, RegistreringCargo rcOriginal, KorrigeringsTypeEnum korrigeringsType, string aarsaksTekst, bool justerForOppmote, ITransactionHelper transaction)
		{
			// Writes one correction. For new, changed and deleted items it stores a history row
			// first, then saves or deletes the registration, handles job status, resets the
			// production-transferred mark, re-lists the day and updates sick-leave data, all in t.
			// For the two scheme-change types only the history row is written and null is
			// returned. rcNy is used by every type except deletion, and rcOriginal by every type
			// except new.
			Log.TraceEntry(rcNy, rcOriginal, korrigeringsType, aarsaksTekst, justerForOppmote, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			// Only the changed case sets this value; the error log in every other case shows -1.
			long i_sekvensnummer = -1;

			RegistreringsListe returverdi = null;
			OppmoeteService oppmoeteService = new OppmoeteService();
			RegistreringService registreringService = new RegistreringService();
			KorreksjonSqlDB korreksjonSqlDB = new KorreksjonSqlDB();

			// The job checks run before the try block and only when a new cargo is present.
			if (rcNy != null)
			{
				JobbService jobService = new JobbService();
				long jobNr = rcNy.RegistrationJobId;

				if (rcNy.RegistrationType == "KS")
				{
					// For KS items the job number is negated before the job lookup below.
					jobNr = -1 * jobNr;
				}

				// An FE needs job changes to be allowed for the employee's position; otherwise a
				// ValidationException stops the correction.
				if (rcNy.RegistrationType == "FE" && !jobService.IsJobChangeAllowedForPosition(rcNy.PositionId, t))
				{
					throw new ValidationException("Changing job for employee without production calculation is not allowed");
				}

				// Without multiple-jobs support the job is loaded and passed to LeggTilPelter on
				// the new cargo.
				if (!rcNy.HasMultipleJobsSupport)
				{
					JobbCargo jobbCargoFraBasen = jobService.HentJobb(jobNr, t);

					rcNy.LeggTilPelter(jobbCargoFraBasen);
				}
			};

			try
			{
				switch (korrigeringsType)
				{
					case KorrigeringsTypeEnum.NyRegistrering:
						//Nye registreringer skal alltid kunne kebygges og her blir Byggnyregistreringsciargo kalt
						rcNy = ByggNyRegistreringsCargo(rcNy);
						// The history row is built after ByggNyRegistreringsCargo, so it records
						// the normalized date and time values.
						KorreksjonCargo nyKorreksjonCargo = ByggKorreksjonsCargo(rcNy, rcOriginal, aarsaksTekst, korrigeringsType);
						// LagreKorreksjon returns a version number, which is written into
						// rcNy.StempVersjon before the registration itself is saved.
						long stempVersjon = korreksjonSqlDB.LagreKorreksjon(nyKorreksjonCargo, t);

						rcNy.StempVersjon = stempVersjon;
						if (justerForOppmote)
						{
							// The attendance-code adjustment returns a cargo, and rcNy is
							// reassigned so the adjusted values are the ones saved.
							rcNy = oppmoeteService.JusterRegistreringerPgaBrukAvOppmoeteKoder(rcNy, RegistreringTypeMediumEnum.Korreksjon, KorrigeringsTypeEnum.NyRegistrering, t);
						}

						registreringService.LagreRegistrering(rcNy, false, RegistreringTypeMediumEnum.Korreksjon, false, true, t);
						ChangeJobStatus(rcNy, rcOriginal, t);
						// A correction resets the day's production-transferred mark when the
						// system setting asks for it; see AvMerkProduksjonOverfort.
						AvMerkProduksjonOverfort(rcNy.PositionId, rcNy.Dato, t);
						// The day's registrations are re-listed after the write and become the
						// return value.
						returverdi = registreringService.ListRegistreringer(rcNy.PositionId, rcNy.Dato, false, t);
						SykeOppfoelgingNyKorreksjon(rcNy, t);

						break;
					case KorrigeringsTypeEnum.EndretRegistrering:
						//Tidligere sjekkete man på om det gjeldene registreringene var produksjon. Nå tillates alle type endringer.
						//Endringer av lukkede registreringene skal tillates i alle avlønningsinnstillinger.
						//Eksempelvis endring av fraværskode og tid for Sykefravær med barnets 1 sykedag mindre enn 8.timer som blir løftet til 8 timer skal være tillatt.
						//Derfor tillater man endringer av alle type stempling og i alle innstillinger. 
						i_sekvensnummer = rcOriginal.Sekvensnummer;

						rcNy = ByggNyRegistreringsCargo(rcNy);
						nyKorreksjonCargo = ByggKorreksjonsCargo(rcNy, rcOriginal, aarsaksTekst, korrigeringsType);
						// The updated cargo takes over the original's Sekvensnummer, so both refer
						// to the same registration.
						rcNy.Sekvensnummer = rcOriginal.Sekvensnummer;
						// ForrigeSekvensnummer links the history row to the original's version
						// only when that version is positive; otherwise it keeps its default.
						if (rcOriginal.StempVersjon > 0)
							nyKorreksjonCargo.ForrigeSekvensnummer = rcOriginal.StempVersjon;
						stempVersjon = korreksjonSqlDB.LagreKorreksjon(nyKorreksjonCargo, t);

						rcNy.StempVersjon = stempVersjon;
						if (justerForOppmote)
							rcNy = oppmoeteService.JusterRegistreringerPgaBrukAvOppmoeteKoder(rcNy, rcOriginal, RegistreringTypeMediumEnum.Korreksjon, KorrigeringsTypeEnum.EndretRegistrering, t);
						registreringService.LagreRegistrering(rcNy, false, RegistreringTypeMediumEnum.Korreksjon, false, true, t);
						ChangeJobStatus(rcNy, rcOriginal, t);
						AvMerkProduksjonOverfort(rcNy.PositionId, rcNy.Dato, t);
						returverdi = registreringService.ListRegistreringer(rcNy.PositionId, rcNy.Dato, false, t);
						// Sick-leave data is updated from both the new and the old version,
						// because a change can add or remove a qualifying B5.
						SykeOppfoelgingEndretKorreksjon(rcNy, rcOriginal, t);

						break;
					case KorrigeringsTypeEnum.SlettetRegistrering:
						// rcNy is null for deletions, so the history row is built from rcOriginal
						// alone.
						nyKorreksjonCargo = ByggKorreksjonsCargo(rcNy, rcOriginal, aarsaksTekst, korrigeringsType);
						if (rcOriginal.StempVersjon > 0)
							nyKorreksjonCargo.ForrigeSekvensnummer = rcOriginal.StempVersjon;
						korreksjonSqlDB.LagreKorreksjon(nyKorreksjonCargo, t);

						if (justerForOppmote)
							oppmoeteService.JusterRegistreringerPgaBrukAvOppmoeteKoder(rcOriginal, RegistreringTypeMediumEnum.Korreksjon, KorrigeringsTypeEnum.SlettetRegistrering, t);
						// Deletion works on the original cargo; the day listing and sick-leave
						// follow-up also use its employee and date.
						registreringService.SletteRegistrering(rcOriginal, t);
						AvMerkProduksjonOverfort(rcOriginal.PositionId, rcOriginal.Dato, t);
						returverdi = registreringService.ListRegistreringer(rcOriginal.PositionId, rcOriginal.Dato, false, t);
						SykeOppfoelgingSlettetKorreksjon(rcOriginal, t);

						break;
					// Mustering and production scheme changes only store a history row. No
					// registration, job status or sick-leave data is touched.
					case KorrigeringsTypeEnum.EndretMonstringSkjema:
					case KorrigeringsTypeEnum.EndretProdSkjema:
						// Scheme changes record only absence code, overtime code and shift number
						// from both sides, and ForrigeSekvensnummer is fixed at 0.
						nyKorreksjonCargo = new KorreksjonCargo()
						{
							AnsattNr = rcNy.PositionId,
							BrukerId = rcNy.UserId,
							ForrigeSekvensnummer = 0,
							GmStempFravaerskode = rcOriginal.RegistrationAbsenceCode,
							GmStempOtKode = rcOriginal.RegistrationOvertimeCode,
							GmStempSkiftNr = rcOriginal.StempSkiftNr,
							KorreksjonOpprettet = DataHelper.DateTime2dbDateTimeFormat(DateTime.Now),
							KorreksjonsDato = rcNy.Dato,
							KorreksjonsType = korrigeringsType.GetHashCode(),
							NyStempFravaerskode = rcNy.RegistrationAbsenceCode,
							NyStempOtKode = rcNy.RegistrationOvertimeCode,
							NyStempSkiftNr = rcNy.StempSkiftNr,
							Aarsak = aarsaksTekst
						};
						korreksjonSqlDB.LagreKorreksjon(nyKorreksjonCargo, t);
						break;
					default:
						// Any other correction type is refused with ValidationException, which the
						// general handler below logs again before rethrowing.
						ValidationException ukjentKorreksjonstype = 
							new ValidationException("Valgt korrigeringstype finnes ikke." 
								+ korrigeringsType.ToString());
						Log.TraceCatch(ukjentKorreksjonstype);
						throw ukjentKorreksjonstype;
				}
			}
			catch (AbsenceCheckException)
			{
				// Lar disse exceptionene passere ut til webservicen.
				throw;
			}
			catch (Exception e)
			{
				// Logged with the sequence number, which is -1 unless a change was being saved; an
				// owned transaction is aborted before the rethrow.
				Log.TraceCatch("En feil oppsto ved lagring av korreksjon sekvensnummer: " + i_sekvensnummer.ToString(), e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returverdi);
			return returverdi;
		}

		/// <summary>
		/// Henter den siste gjeldende registreringen før gitt tidspunkt
		/// </summary>
		/// <param name="ansattNr">Ansattnr</param>
		/// <param name="stempDatoTid">Tidspunkt registreringen skal være før</param>
		/// <returns>Registreringscargo</returns>
		public RegistreringCargo HentsisteGjeldendeRegistreringIForholdTilDato(long ansattNr, DateTime stempDatoTid)
		{
			// Wrapper without a transaction; no earlier registration surfaces as the exception
			// from the database layer.
			return HentsisteGjeldendeRegistreringIForholdTilDato(ansattNr, stempDatoTid, null);
		}

		/// <summary>
		/// Henter den siste gjeldende registreringen før gitt tidspunkt
		/// </summary>
		/// <param name="ansattNr">Ansattnr</param>
		/// <param name="stempDatoTid">Tidspunkt registreringen skal være før</param>
		/// <param name="transaction">Aktuell transaksjon</param>
		/// <returns>Registreringscargo</returns>
		internal RegistreringCargo HentsisteGjeldendeRegistreringIForholdTilDato(long ansattNr, DateTime stempDatoTid, ITransactionHelper transaction)
		{
			Log.TraceEntry(ansattNr, stempDatoTid, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			RegistreringCargo gjeldendeRegistreringFraDB;

			try
			{
				// DataNotFoundException is not handled separately, so "nothing earlier" reaches
				// the caller as an exception after logging and abort of an owned transaction.
				gjeldendeRegistreringFraDB = new KorreksjonSqlDB().GetLatestRegistrationBeforeDateTime(ansattNr, stempDatoTid, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(gjeldendeRegistreringFraDB);
			return gjeldendeRegistreringFraDB;
		}

		/// <summary>
		/// Gets the most resent Registation according to date time for a person
		/// </summary>
		/// <param name="ansattNr">Employee id</param>
		/// <param name="stempDatoTid">Date and time to be before</param>
		/// <returns>RegistreringCargo</returns>
		public RegistreringCargo GetLatestRegistrationBeforeDateTime(long ansattNr, DateTime stempDatoTid)
		{
			// Wrapper without a transaction; it gives the same lookup as
			// HentsisteGjeldendeRegistreringIForholdTilDato.
			return GetLatestRegistrationBeforeDateTime(ansattNr, stempDatoTid, null);
		}

		/// <summary>
		/// Gets the most resent Registation according to date time for a person
		/// </summary>
		/// <param name="ansattNr">Employee id</param>
		/// <param name="stempDatoTid">Date and time to be before</param>
		/// <param name="transaction">Database transaction</param>
		/// <returns>RegistreringCargo</returns>
		internal RegistreringCargo GetLatestRegistrationBeforeDateTime(long ansattNr, DateTime stempDatoTid, ITransactionHelper transaction)
		{
			Log.TraceEntry(ansattNr, stempDatoTid, transaction);

			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			RegistreringCargo gjeldendeRegistreringFraDB;
			KorreksjonSqlDB dbKorreksjon = new KorreksjonSqlDB();
			try
			{
				// Same database call as the Norwegian-named method above; a missing row also
				// propagates as an exception.
				gjeldendeRegistreringFraDB = dbKorreksjon.GetLatestRegistrationBeforeDateTime(ansattNr, stempDatoTid, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(gjeldendeRegistreringFraDB);
			return gjeldendeRegistreringFraDB;
		}

		/// <summary>
		/// Henter den neste gjeldende registreringen i forhold til dato
		/// </summary>
		/// <param name="positionsIdList">Liste med ansattnr for aktuell transaksjon</param>
		/// <param name="dato">Timestamp for aktuell</param>
		/// <returns>Registreringscargo</returns>
		public RegistreringCargo HentNesteGjeldendeRegistreringIForholdtilDato(List<long> positionsIdList, DateTime dato)
		{
			// Wrapper without a transaction; positionsIdList is passed straight to the database
			// lookup.
			return HentNesteGjeldendeRegistreringIForholdtilDato(positionsIdList, dato, null);
		}

		/// <summary>
		/// Henter den neste gjeldende registreringen i forhold til dato
		/// </summary>
		/// <param name="positionsIdList">Liste med ansattnr for aktuell transaksjon</param>
		/// <param name="dato">Timestamp for aktuell</param>
		/// <param name="transaction">Aktuell transaksjon</param>
		/// <returns>Registreringscargo</returns>
		internal RegistreringCargo HentNesteGjeldendeRegistreringIForholdtilDato(List<long> positionsIdList, DateTime dato, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionsIdList, dato, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			RegistreringCargo gjeldendeRegistreringFraDB;
			KorreksjonSqlDB dbKorreksjon = new KorreksjonSqlDB();

			try
			{
				// The lookup covers every position id in the list; no match propagates as an
				// exception to the caller.
				gjeldendeRegistreringFraDB = dbKorreksjon.HentNesteGjeldendeRegistreringIForholdtilDato(positionsIdList, dato, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(gjeldendeRegistreringFraDB);
			return gjeldendeRegistreringFraDB;
		}

		/// <summary>
		/// Henter den neste gjeldende egenmeldingsregistreringen i forholdt til dato og de aktuelle ansattnumre som er forbundet med en medarbeider
		/// </summary>
		/// <param name="positionsIdList">Liste med ansattnr for aktuell transaksjon</param>
		/// <param name="dato">Timestamp for aktuell</param>
		/// <returns>Registreringscargo</returns>
		public RegistreringCargo HentNesteGjeldendeEgenmeldingIForholdtilDato(List<long> positionsIdList, DateTime dato)
		{
			// Wrapper without a transaction for the self-declared sick lookup.
			return HentNesteGjeldendeEgenmeldingIForholdtilDato(positionsIdList, dato, null);
		}

		/// <summary>
		/// Henter den neste gjeldende egenmeldingsregistreringen i forholdt til dato og de aktuelle ansattnumre som er forbundet med en medarbeider
		/// </summary>
		/// <param name="positionsIdList">Liste med ansattnr for aktuell transaksjon</param>
		/// <param name="dato">Timestamp for aktuell</param>
		/// <param name="transaction">Aktuell transaksjon</param>
		/// <returns>Registreringscargo</returns>
		internal RegistreringCargo HentNesteGjeldendeEgenmeldingIForholdtilDato(List<long> positionsIdList, DateTime dato, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionsIdList, dato, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			RegistreringCargo gjeldendeEgenmeldingFraDB;
			SickLeaveService service = new SickLeaveService();
			KorreksjonSqlDB dbKorreksjon = new KorreksjonSqlDB();
			try
			{
				// The self-declared sick absence codes are read first. The next stored
				// registration is then searched among B5 items with one of those codes for the
				// listed position ids.
				List<int> absencecodes = service.ListAbsenceCodesForSelfDeclaredSick(t);
				List<string> stemplingstyper = new List<string>(){"B5"};
				gjeldendeEgenmeldingFraDB = dbKorreksjon.HentNesteGjeldendeRegistreringIForholdtilDatoStemplingTypeOgFravaerskoder(positionsIdList, dato, stemplingstyper, absencecodes, t);
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(gjeldendeEgenmeldingFraDB);
			return gjeldendeEgenmeldingFraDB;
		}

		private void AvMerkProduksjonOverfort(long ansattNr, DateTime dato, ITransactionHelper transaction)
		{
			// Clears the production-transferred mark on one employee day, but only when the
			// fjern_prod_merking system value is Ja. An approved day makes it throw instead, and a
			// missing day row is created.
			Log.TraceEntry(ansattNr, dato, transaction);
			bool ansattDatoFinnes = true;
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			GrunndataService grunndataService = new GrunndataService();
			RegistreringService registreringService = new RegistreringService();
			try
			{
				// The values are compared as strings: the integer value of wtSystemSvar.Ja,
				// formatted in the current culture, must match exactly. A missing value is treated
				// as Nei, so nothing changes.
				string sattDatoSettesTilIkkeProd = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.fjern_prod_merking, t);
				if (sattDatoSettesTilIkkeProd == null)
					sattDatoSettesTilIkkeProd = Convert.ToInt32(wtSystemSvar.Nei).ToString(CultureInfo.CurrentCulture);
				if (sattDatoSettesTilIkkeProd == Convert.ToInt32(wtSystemSvar.Ja).ToString(CultureInfo.CurrentCulture))
				{
					AnsattDatoCargo _ansattDatoCargo = registreringService.HentAnsattDato(ansattNr, dato, t);
					if (_ansattDatoCargo == null)
					{
						ansattDatoFinnes = false;
					}
					else if (_ansattDatoCargo.Godkjent > Convert.ToInt32(ApprovalStatusEnum.NotApproved))
					{
						throw new ValidationException("En feil oppsto ved setting av dag til uberegnet. Det ble prøvd å sette en dag til uberegnet som var godkjent. " +
							"Ansattnr: " + ansattNr.ToString() + " " +
							"Dato: " + dato.ToShortDateString());
					}
					if (!ansattDatoFinnes)
					{
						// A new day row gets only AnsattNr and Dato before ProdOverfort is cleared
						// and the row is saved.
						_ansattDatoCargo = new AnsattDatoCargo()
						{
							AnsattNr = ansattNr,
							Dato = dato
						};
					}
					_ansattDatoCargo.ProdOverfort = false;
					registreringService.LagreAnsattDato(_ansattDatoCargo, t);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch("En feil oppsto ved setting av dag til ikke produksjonsoverført. Ansattnr: " + ansattNr.ToString(), e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Splits RegistrationDateAndTime into a date and a time of day anchored on the WinTid
		/// minimum date; milliseconds are dropped. Example: D 14:05:30.250 gives Time and
		/// RegistrationTimeCountedAs = base date 14:05:30, and RegistrationDate and DateCountedAs =
		/// D.
		/// </summary>
		private RegistreringCargo ByggNyRegistreringsCargo(RegistreringCargo rcNy)
		{
			DateTime noDate = rcNy.RegistrationDateAndTime;

			DateTime testTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(noDate.Hour).AddMinutes(noDate.Minute);

			DateTime noTime = testTime.AddSeconds(noDate.Second);

			// Dato is filled from the registration date only when it is not flagged as set and
			// still equals the WinTid minimum date; any other Dato is kept.
			if (!rcNy.IsDatoSet)
			{
				if ((rcNy.Dato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))
				{
					rcNy.Dato = noDate.Date;
				}
			}
			rcNy.Time = noTime;
			rcNy.RegistrationDate = noDate.Date;
			rcNy.RegistrationTimeCountedAs = noTime;
			rcNy.DateCountedAs = noDate.Date;
			return rcNy;
		}

		/// <summary>
		/// Builds the history row. Reason, employee, user, type and correction date come from the
		/// original for deletions and from the new cargo otherwise. Gm fields copy the original for
		/// changes and deletions, and Ny fields copy the new cargo for new and changed items, so a
		/// change fills both sets.
		/// </summary>
		private KorreksjonCargo ByggKorreksjonsCargo(RegistreringCargo rcNy, RegistreringCargo rcOriginal, string aarsaksTekst, KorrigeringsTypeEnum korrigeringsType)
		{
			// KorreksjonOpprettet is the current local time converted by
			// DataHelper.DateTime2dbDateTimeFormat.
			KorreksjonCargo nyKorreksjonCargo = new KorreksjonCargo() { KorreksjonOpprettet = DataHelper.DateTime2dbDateTimeFormat(DateTime.Now) };

			// Ved sletting hentes opplysningene fra den opprinnelige registreringen
			if (korrigeringsType == KorrigeringsTypeEnum.SlettetRegistrering)
			{
				nyKorreksjonCargo.Aarsak = DataHelper.Null2EmptyString(aarsaksTekst);
				nyKorreksjonCargo.AnsattNr = rcOriginal.PositionId;
				nyKorreksjonCargo.BrukerId = rcOriginal.UserId;
				// The cast stores the enum's numeric value in the history row.
				nyKorreksjonCargo.KorreksjonsType = (int)korrigeringsType;
				nyKorreksjonCargo.KorreksjonsDato = rcOriginal.Dato;
			}
			else
			{
				nyKorreksjonCargo.Aarsak = DataHelper.Null2EmptyString(aarsaksTekst);
				nyKorreksjonCargo.AnsattNr = rcNy.PositionId;
				nyKorreksjonCargo.BrukerId = rcNy.UserId;
				nyKorreksjonCargo.KorreksjonsType = (int)korrigeringsType;
				nyKorreksjonCargo.KorreksjonsDato = rcNy.Dato;
			}

			if (korrigeringsType != KorrigeringsTypeEnum.NyRegistrering)
			{
				nyKorreksjonCargo.GmStempAntall = rcOriginal.RegistrationQuantity;
				nyKorreksjonCargo.GmStempFravaerskode = rcOriginal.RegistrationAbsenceCode;
				nyKorreksjonCargo.GmStempJobbNr = rcOriginal.RegistrationJobId;
				nyKorreksjonCargo.GmStempKode = rcOriginal.StempKode;
				nyKorreksjonCargo.GmStemplingType = rcOriginal.RegistrationType;
				nyKorreksjonCargo.GmStempOtKode = rcOriginal.RegistrationOvertimeCode;
				nyKorreksjonCargo.GmStempPfelt1 = rcOriginal.StempPfelt1;
				nyKorreksjonCargo.GmStempPfelt2 = rcOriginal.StempPfelt2;
				nyKorreksjonCargo.GmStempPfelt3 = rcOriginal.StempPfelt3;
				nyKorreksjonCargo.GmStempPfelt4 = rcOriginal.StempPfelt4;
				nyKorreksjonCargo.GmStempPfelt5 = rcOriginal.StempPfelt5;
				nyKorreksjonCargo.GmStempReturDato = rcOriginal.RegistrationReturnDate;
				nyKorreksjonCargo.GmStempReturTid = rcOriginal.RegistrationReturnTime;
				nyKorreksjonCargo.GmStempSkiftNr = rcOriginal.StempSkiftNr;
				nyKorreksjonCargo.GmStempVrak = rcOriginal.RegistrationDefects;
				nyKorreksjonCargo.GmTid = rcOriginal.Time;
				nyKorreksjonCargo.GmVarTillegg = rcOriginal.StempDelNr;
				nyKorreksjonCargo.GmVarTilleggAntall = rcOriginal.RegistrationExtraQuantity;
			}
			if (korrigeringsType != KorrigeringsTypeEnum.SlettetRegistrering)
			{
				nyKorreksjonCargo.NyStempAntall = rcNy.RegistrationQuantity;
				nyKorreksjonCargo.NyStempFravaerskode = rcNy.RegistrationAbsenceCode;
				nyKorreksjonCargo.NyStempJobbNr = rcNy.RegistrationJobId;
				nyKorreksjonCargo.NyStempKode = rcNy.StempKode;
				nyKorreksjonCargo.NyStemplingType = rcNy.RegistrationType;
				nyKorreksjonCargo.NyStempOtKode = rcNy.RegistrationOvertimeCode;
				nyKorreksjonCargo.NyStempPfelt1 = rcNy.StempPfelt1;
				nyKorreksjonCargo.NyStempPfelt2 = rcNy.StempPfelt2;
				nyKorreksjonCargo.NyStempPfelt3 = rcNy.StempPfelt3;
				nyKorreksjonCargo.NyStempPfelt4 = rcNy.StempPfelt4;
				nyKorreksjonCargo.NyStempPfelt5 = rcNy.StempPfelt5;
				nyKorreksjonCargo.NyStempReturDato = rcNy.RegistrationReturnDate;
				nyKorreksjonCargo.NyStempReturTid = rcNy.RegistrationReturnTime;
				nyKorreksjonCargo.NyStempSkiftNr = rcNy.StempSkiftNr;
				nyKorreksjonCargo.NyStempVrak = rcNy.RegistrationDefects;
				nyKorreksjonCargo.NyTid = rcNy.Time;
				nyKorreksjonCargo.NyVarTillegg = rcNy.StempDelNr;
				nyKorreksjonCargo.NyVarTilleggAntall = rcNy.RegistrationExtraQuantity;
			}

			return nyKorreksjonCargo;
		}

		/// <summary>
		/// Sjekker om en ny registrering kvalifiserer til å registreres i sykefraværsoppfølgingen
		/// </summary>
		/// <param name="ny"></param>
		/// <param name="transaction"></param>
		internal void SykeOppfoelgingNyKorreksjon(RegistreringCargo ny, ITransactionHelper transaction)
		{
			// When a new B5 carries a self-declared sick absence code, a sick-leave incident
			// starting on its Dato is stored for the employee. Any other new item leaves
			// sick-leave data untouched.
			Log.TraceEntry(ny, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			SickLeaveService sickLeaveService = new SickLeaveService();

			try
			{
				EmployeeService eService = new EmployeeService();
				EmployeeCargo employeeCargo = eService.GetEmployeeByPositionId(ny.PositionId, t, false);
				// Collects the position ids of every position the employee holds;
				// LagreSyketilfelle receives all of them with the incident.
				List<long> positionIds = employeeCargo.AllPositions.Select(d => d.PositionId).ToList();

				List<int> absenceCodes = sickLeaveService.ListAbsenceCodesForSelfDeclaredSick(t);

				if (ny.RegistrationType == "B5" && 
					absenceCodes.Contains(ny.RegistrationAbsenceCode))
				{
					SyketilfelleCargo incident = new SyketilfelleCargo()
					{
						EmployeeId = employeeCargo.EmployeeId,
						StartDato = ny.Dato
					};
					// The incident is built from the employee id and the registration's Dato only.
					sickLeaveService.LagreSyketilfelle(incident, positionIds, t);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Sjekker om en endret registrering kvalifiserer til å registreres i sykefraværsoppfølgingen
		/// </summary>
		/// <param name="ny"></param>
		/// <param name="gammel"></param>
		/// <param name="transaction"></param>
		internal void SykeOppfoelgingEndretKorreksjon(RegistreringCargo ny, RegistreringCargo gammel, ITransactionHelper transaction)
		{
			// For a change: if the new version qualifies (B5 with a self-declared sick code), an
			// incident is created only when none exists on that date. Otherwise, if the old
			// version qualified, the incident on the new Dato is deleted. A change between two
			// qualifying versions never deletes.
			Log.TraceEntry(ny, gammel, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			SickLeaveService sickLeaveService = new SickLeaveService();

			try
			{
				EmployeeService eService = new EmployeeService();
				int employeeId = eService.GetEmployeeIdFromPositionId(ny.PositionId, t);
				EmployeeCargo employeeCargo = eService.GetEmployee(employeeId, t, false);
				List<long> positionIds = employeeCargo.AllPositions.Select(d => d.PositionId).ToList();

				List<int> absenceCodes = sickLeaveService.ListAbsenceCodesForSelfDeclaredSick(t);

				if (ny.RegistrationType == "B5" && 
					absenceCodes.Contains(ny.RegistrationAbsenceCode))
				{
					// Finn om det finnes et sykdomstilfelle den dagen
					SyketilfelleCargo incident = sickLeaveService.FindSickLeaveIncident(employeeId, ny.Dato, t);
					// An existing incident on that date is left as it is, so repeated edits do not
					// create duplicates.
					if (incident == null)
					{
						incident = new SyketilfelleCargo()
						{
							EmployeeId = employeeId,
							StartDato = ny.Dato
						};
						sickLeaveService.LagreSyketilfelle(incident, positionIds, t);
					}
				}
				else if (gammel.RegistrationType == "B5" && 
					absenceCodes.Contains(gammel.RegistrationAbsenceCode))
				{
					// The deletion uses the new version's Dato, so a change that also moved the
					// date removes the incident on the new date.
					sickLeaveService.DeleteIncident(employeeId, positionIds, ny.Dato, t);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Oppdaterer sykefraværsoppfølgingen når en registrering slettes
		/// </summary>
		/// <param name="slettet"></param>
		/// <param name="transaction"></param>
		internal void SykeOppfoelgingSlettetKorreksjon(RegistreringCargo slettet, ITransactionHelper transaction)
		{
			// For a deletion: a qualifying B5 deletes the incident on its date. Any other deletion
			// calls OpenIncidentIfItEndedOnDate for the day before.
			Log.TraceEntry(slettet, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

			SickLeaveService sickLeaveService = new SickLeaveService();

			try
			{
				EmployeeService eService = new EmployeeService();
				int employeeId = eService.GetEmployeeIdFromPositionId(slettet.PositionId, t);
				EmployeeCargo employeeCargo = eService.GetEmployee(employeeId, t, false);
				List<long> positionIds = employeeCargo.AllPositions.Select(d => d.PositionId).ToList();

				List<int> absenceCodes = sickLeaveService.ListAbsenceCodesForSelfDeclaredSick(t);

				if (slettet.RegistrationType == "B5" && 
					absenceCodes.Contains(slettet.RegistrationAbsenceCode))
				{
					sickLeaveService.DeleteIncident(employeeId, positionIds, slettet.Dato, t);
				}
				else
				{
					// Example: deleting a B1 with Dato D passes D-1.
					sickLeaveService.OpenIncidentIfItEndedOnDate(employeeId, slettet.Dato.AddDays(-1), t);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally
			{
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Checks whether the new registration is diffrent, it then checks whether the job can be updated in joblist, client allowes it and the original registration is 
		/// during a job session. 
		/// </summary>
		/// <param name="rcNy"></param>
		/// <param name="rcOriginal"></param>
		/// <returns></returns>
		public bool IsJobStatusChangeAllowed(RegistreringCargo rcNy, RegistreringCargo rcOriginal)
		{
			// Public wrapper that runs each lookup without a caller transaction.
			return IsJobStatusChangeAllowed(rcNy, rcOriginal, null);
		}

		/// <summary>
		/// There are four gates, each checked only while the earlier ones have passed. The new item
		/// must be an FE whose JobStatus differs from the original's, or there is no original. The
		/// job's stored Status must differ from the requested one. A non-null JobStatus must be
		/// activated in the settings. JobSessionPerForm must be exactly "1". A null JobStatus skips
		/// the third gate.
		/// </summary>
		private bool IsJobStatusChangeAllowed(RegistreringCargo rcNy, RegistreringCargo rcOriginal, ITransactionHelper t)
		{
			Log.TraceEntry(rcNy, rcOriginal, t);
			bool isJobStatusChangeAllowed = rcNy.RegistrationType == "FE" && (rcOriginal == null || rcOriginal.JobStatus != rcNy.JobStatus);

			if (isJobStatusChangeAllowed)
			{
				// The job is loaded by RegistrationJobId to compare its stored status with the
				// requested one.
				var jobbCargo = new JobbService().HentJobb(rcNy.RegistrationJobId, t);
				// Er jobbstatusen allerede satt korrekt så skal den ikke endres.
				if (jobbCargo.Status == rcNy.JobStatus) isJobStatusChangeAllowed = false;
			}

			if (isJobStatusChangeAllowed)
			{
				// Sjekk mot systemparametere aktuell JobStatus (JobbStatusEnum)
				JobbService jService = new JobbService();
				if (rcNy.JobStatus != null)
				{
					// Enum.ToObject turns the integer JobStatus into JobbStatusEnum for the
					// activation lookup.
					JobbStatusEnum jobStatus = (JobbStatusEnum)Enum.ToObject(typeof(JobbStatusEnum), rcNy.JobStatus);
					isJobStatusChangeAllowed = jService.IsJobStatusActivated(jobStatus, t);
				}
			}

			// Har nå hentet ut alle betingelsene for å sjekke om jobbsessionid'en er satt, men tar denne sjekken til slutt for å unngå ny datahenting
			if (isJobStatusChangeAllowed)
			{
				// Any value other than "1", including null, refuses the change.
				string useJobSessionPerForm = new GrunndataService().HentWTSystemVerdi(wtSystemNokkelEnum.JobSessionPerForm, t);
				if (useJobSessionPerForm != "1")
				{
					isJobStatusChangeAllowed = false;
				}
			}

			Log.TraceExit(isJobStatusChangeAllowed);
			return isJobStatusChangeAllowed;
		}

		/// <summary>
		/// Changes jobstatus if allowed, of course
		/// </summary>
		/// <param name="rcNy"></param>
		/// <param name="rcOriginal"></param>
		public void ChangeJobStatus(RegistreringCargo rcNy, RegistreringCargo rcOriginal)
		{
			// Wrapper without a transaction; the job update and its checks run outside any
			// correction transaction.
			ChangeJobStatus(rcNy, rcOriginal, null);
		}

		/// <summary>
		/// Updates the job only when IsJobStatusChangeAllowed passes and JobStatus is not null; the
		/// update targets rcNy.JobbNr.
		/// </summary>
		private void ChangeJobStatus(RegistreringCargo rcNy, RegistreringCargo rcOriginal, ITransactionHelper t)
		{
			Log.TraceEntry(rcNy, rcOriginal, t);

			if (IsJobStatusChangeAllowed(rcNy, rcOriginal, t))
			{
				JobbService jobService = new JobbService();
				int? jobStatus = rcNy.JobStatus;
				long jobNr = rcNy.JobbNr;
				if (jobStatus != null)
				{
					// The nullable status is cast to JobbStatusEnum; the null case was excluded
					// just above.
					jobService.UpdateJobStatus(jobNr, (JobbStatusEnum)jobStatus, t);
				}
			}
			
			Log.TraceExit();
		}
	}
}
