namespace Calmeria.Service.JobbImport
{
	using System;
	using System.Linq;
	using Calmeria.Cargo;
	using Calmeria.Cargo.Felles;
	using Calmeria.Service.Approval;
	using Calmeria.Service.Registrering;
	using SupportLibrary.Data;
	using SupportLibrary.Exceptions;
	using SupportLibrary.Logging;


    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "This is a 'client application' that does not create transactions")]
	public class LBSManager
	{
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(LBSManager));
		public const string LbsStempKodeInn = "991";

		public const string LbsStempKodeUt = "992";

		/// <summary>
		/// Only the last three characters count, so a type code followed by a process number can
		/// carry the clock-in code.
		/// </summary>
		public static bool IsLbsStempKodeInn(string pfelt2)
		{
			if (string.IsNullOrEmpty(pfelt2))
				return false;
			if (pfelt2.Length < 3)
				return false;
			var lastThreeCharacters = pfelt2.Substring(pfelt2.Length - 3, 3);

			return LbsStempKodeInn == lastThreeCharacters;
		}

		public static bool IsLbsStempKodeUt(string pfelt2)
		{
			if (string.IsNullOrEmpty(pfelt2))
				return false;
			if (pfelt2.Length < 3)
				return false;
			var lastThreeCharacters = pfelt2.Substring(pfelt2.Length - 3, 3);

			return LbsStempKodeUt == lastThreeCharacters;
		}


		/// <summary>
		/// Mottar en stemplingshendelse fra LBS og prosesserer den inn i WinTid ved å opprette passende registreringer.
		/// </summary>
		/// <param name="ansattNr">Wintid-PositionIden.</param>
		/// <param name="stemplingsTidspunkt">Når stempling skal anses for å ha skjedd.</param>
		/// <param name="pfelt2">Stemplingskode forteller hvilket type stempling det er og spesialeffekter i WinTid. Vanligvis typeKode+ProssessNr</param>
		/// <exception cref="ApplicationException">Kaster en DataNotFoundException dersom prosjektnummer/ProssessNr mangler</exception>
		public void MottaLbsStempling(long ansattNr, DateTime stemplingsTidspunkt, string pfelt2)
		{
			// A code ending in 991 is a clock-in and one ending in 992 a clock-out; any other
			// code, including null or a code shorter than three characters, is handled as a job
			// change.
			if (IsLbsStempKodeInn(pfelt2))
				MottaInnStempling(ansattNr, stemplingsTidspunkt, pfelt2);
			else if (IsLbsStempKodeUt(pfelt2))
				MottaUtStempling(ansattNr, stemplingsTidspunkt, pfelt2);
			else
				MottaByttJobbStempling(ansattNr, stemplingsTidspunkt, pfelt2);
		}


		/// <summary>
		/// Mottar en stemplingshendelse om bytt teamtilhørighet fra LBS og prosesserer den inn i WinTid ved å opprette passende registreringer.
		/// </summary>
		/// <param name="ansattNr">Wintid-PositionIden.</param>
		/// <param name="stemplingstidspunkt">Når stempling skal anses for å ha skjedd.</param>
		/// <param name="pfelt2">Stemplingskode forteller hvilket type stempling det er og spesialeffekter i WinTid. Vanligvis typeKode+ProssessNr</param>
		/// <exception cref="ApplicationException">Kaster en DataNotFoundException dersom teamknytning finnes hverken for jobb byttet til eller byttet fra</exception>
		/// <exception cref="ApplicationException">Kaster en DataNotFoundException dersom prosjektnummer/ProssessNr mangler</exception>
		internal void MottaByttJobbStempling(long ansattNr, DateTime stemplingstidspunkt, string pfelt2)
		{
			Log.TraceEntry(new object[] { ansattNr, stemplingstidspunkt, pfelt2 });

			// cut away milliseconds and below
			stemplingstidspunkt = SupportLibrary.SupportLib.DatoHelper.TruncateDateToSecond(stemplingstidspunkt);

			RegistreringCargo duplikat;
			// Duplicate check on type "FE" and the same pfelt2 within the truncated second. A job
			// change to another process in the same second is still accepted.
			if (FinnesDuplikatStempling(ansattNr, stemplingstidspunkt, pfelt2, "FE", out duplikat))
			{
				Log.Warn(string.Format("Mottatt registrering ignoreres da det allerede finnes en lik registrering på samme sekund til samme prosess for den ansatte. Mottatt fra LBS: PositionId: {0}, ", ansattNr) +
					string.Format("Stemplingstidspunkt: {0}, Pfelt2: {1}. Den duplikate registreringen følger:\n {2}", stemplingstidspunkt, pfelt2, duplikat));
				return;
			}

			var teamKnyttingService = new Calmeria.Service.TeamKnytting.TeamKnyttingService();
			var skjemaService = new Calmeria.Service.Beregning.BeregningskjemaService();

			// Get info on and timespan of daycontext
			var ansatttilordningService = new AnsattTilordningService();
			var ferskevaerSkjema = ansatttilordningService.HentBeregningsSkjema(ansattNr, stemplingstidspunkt.Date, false);
			var fravaerssone = skjemaService.GetWorkSchemeZone(ferskevaerSkjema.MSkjemaCargo.SkjemaNr);

			// Get info on and timespan of previous day and it's context
			var previousDayferskevaerSkjema = ansatttilordningService.HentBeregningsSkjema(ansattNr, stemplingstidspunkt.Date.AddDays(-1), false);
			var previousDayfravaerssone = skjemaService.GetWorkSchemeZone(previousDayferskevaerSkjema.MSkjemaCargo.SkjemaNr);
			var previousDayferskevaerSkjemaBeregningskjemaCargo = skjemaService.HentBeregningsskjema(previousDayferskevaerSkjema.MSkjemaCargo.SkjemaNr);

			// Absence zone for the stamping's own calendar day. StartDag and SluttDag are day
			// offsets, so a zone from 22:00 with SluttDag 1 ends on the next date. Only hours and
			// minutes of the zone times are used; seconds are dropped.
			var dayFravaerBeginSoneStart = stemplingstidspunkt.Date.AddDays(fravaerssone.StartDag).AddHours(fravaerssone.FravaerSoneStart.Hour).AddMinutes(fravaerssone.FravaerSoneStart.Minute);
			var dayFravaerBeginSoneStop = stemplingstidspunkt.Date.AddDays(fravaerssone.SluttDag).AddHours(fravaerssone.FravaerSoneSlutt.Hour).AddMinutes(fravaerssone.FravaerSoneSlutt.Minute);
			
			// Check whether we are in Fravaerssonen that belongs to this day (in which case stilstempling belongs to this day)
			var isInDayFravaerssone = false;
			// When start is not before end, the zone is treated as running from stop to start.
			// Example: start 22:00 and end 06:00 on the same day offsets gives a window from 06:00
			// to 22:00 on those dates.
			if (dayFravaerBeginSoneStart < dayFravaerBeginSoneStop)
			{
				if (dayFravaerBeginSoneStart <= stemplingstidspunkt && stemplingstidspunkt <= dayFravaerBeginSoneStop)
					isInDayFravaerssone = true;
			}
			else if (dayFravaerBeginSoneStop <= stemplingstidspunkt && stemplingstidspunkt <= dayFravaerBeginSoneStart)
				isInDayFravaerssone = true;

			DateTime eiertidspunkt;
			if (isInDayFravaerssone)
			{
				// Not overtid since we are between Fravaerssonens start and end
				eiertidspunkt = stemplingstidspunkt;
			}
			else if (stemplingstidspunkt < dayFravaerBeginSoneStart)
			{
				// tidlig oppmøte: Eiertidspunkt settes til henholdsvis starttidspunktet for dagens eller gårsdagens Fraværssone (hvis bekreftet dagligOvertid finnes det, starter daglig arbeidstid, du bekreftelser det)
				if (previousDayferskevaerSkjemaBeregningskjemaCargo.DognUtvidelseMinus == 0)
				{
					// the whole 24 hour day do not get added to the previous day even if start is before 01:00 on this day

					var dognFlytter = stemplingstidspunkt.Date.AddHours(previousDayferskevaerSkjemaBeregningskjemaCargo.DognUtvidelse.Hour).AddMinutes(previousDayferskevaerSkjemaBeregningskjemaCargo.DognUtvidelse.Minute);

					// With DognUtvidelseMinus 0, a stamping at or before the previous day's
					// extension time (for example 00:40 against 01:00) is owned by the previous
					// day. The comparison is inclusive, so exactly 01:00 still goes to the
					// previous day.
					if (stemplingstidspunkt <= dognFlytter)
					{
						// the whole 24 hour is allocated to previous day context

						if (previousDayfravaerssone != null)
							// standard physical shift (no "split shift"/mellomlegsfri/...)
							// Sonen slutter i dag kl dognUtvidelse (default 01:00)
							eiertidspunkt = stemplingstidspunkt.Date.AddDays(-1).AddDays(previousDayfravaerssone.SluttDag).AddHours(previousDayfravaerssone.FravaerSoneSlutt.Hour).AddMinutes(previousDayfravaerssone.FravaerSoneSlutt.Minute);
						else
						{
							// "split shift"/skulderskift/mellomlegsfri/mellomfri
							// The end of the previous days fravaerssone is unknown, so the start of this days fravaerssone is used
							eiertidspunkt = stemplingstidspunkt.Date.AddDays(fravaerssone.StartDag).AddHours(fravaerssone.FravaerSoneStart.Hour).AddMinutes(fravaerssone.FravaerSoneStart.Minute);
						}
					}
					else
					{
						// we are early i the day, this is part of this days workday
						eiertidspunkt = stemplingstidspunkt.Date.AddDays(fravaerssone.StartDag).AddHours(fravaerssone.FravaerSoneStart.Hour).AddMinutes(fravaerssone.FravaerSoneStart.Minute);
					}
				}
				else
				{
					// daily overtime assigns this first stamping of the day to this workdays workday
					eiertidspunkt = stemplingstidspunkt.Date.AddDays(fravaerssone.StartDag).AddHours(fravaerssone.FravaerSoneStart.Hour).AddMinutes(fravaerssone.FravaerSoneStart.Minute);
				}
			}
			else
			{
				// overtime after dayworks end
				// default days allocation
				eiertidspunkt = stemplingstidspunkt.Date.AddDays(fravaerssone.SluttDag).AddHours(fravaerssone.FravaerSoneSlutt.Hour).AddMinutes(fravaerssone.FravaerSoneSlutt.Minute);
			}

			// The owner time, not the stamping time, picks the team link. This is how an early
			// arrival or a late stamping is tied to the shift it belongs to rather than the clock
			// time.
			var teamknytninger = teamKnyttingService.HentTeamKnytting(eiertidspunkt, pfelt2);
			string nyttTeamNr;
			// Zero links falls back to team "999999". A job for that team and process is then
			// looked up or created below like any other team.
			if (teamknytninger.Count == 0)
			{
				// Det finnes ingen jobber knyttet til det nye prosjektet. Vi må da sette det til et defaultprosjekt.
				nyttTeamNr = "999999";
			}
			else if(teamknytninger.Count == 1)
			{
				// Vanlig tilfelle
				nyttTeamNr = teamknytninger[0].TeamNr;
			}
			else if (teamknytninger.Count == 2)
			{
				// Two links means the owner time lies on the border between two team links. In the
				// zone, an owner time equal to the zone stop takes the first link; otherwise the
				// second. Outside the zone, an owner time equal to the zone start takes the second
				// link; otherwise the first. The order returned by HentTeamKnytting therefore
				// matters.
				if (isInDayFravaerssone)
				{
					// New team starts at beginning of own workday, so take the time at teamknytningens stop
					// This does not apply in case of overtime (on arriving early and on last timestamp after end of shift)
					nyttTeamNr = eiertidspunkt == dayFravaerBeginSoneStop ? teamknytninger[0].TeamNr : teamknytninger[1].TeamNr;
				}
				else
				{
					// New team starts at beginning of own workday, so take the time at teamknytningens start
					// This does not apply in case of overtime (on arriving early and on last timestamp after end of shift)
					nyttTeamNr = eiertidspunkt == dayFravaerBeginSoneStart ? teamknytninger[1].TeamNr : teamknytninger[0].TeamNr;
				}
			}
			else
			{
				// vi har mer enn 2 teamknytninger med JOBB_PNr = XX. Det er feil konfigurert.

				// Log til logg
				Log.Debug(string.Format("Noe gikk galt ved uthenting av teamknytning basert på eiertidspunkt=({0}) og pfelt2=({1}). Stempling ikke lagt inn for ansattNr=({2}), ", eiertidspunkt, pfelt2, ansattNr) +
					string.Format("Stemplingstidspunkt=({0}), pfelt2=({1}). ", stemplingstidspunkt, pfelt2) );
				Log.Debug(AnyToString.GetStringRepresentation2(teamknytninger));

				// Logg feil i egen loggfil
				MottaStemplingFeilet(ansattNr, stemplingstidspunkt, pfelt2, "HentTeamKnytning returnerte uventet resultat. Kan ikke prosessere stemplingen.");

				// Kast exception til kalleren.
				throw new ApplicationException("Noe gikk galt ifm. hentTeamknytting. fikk ikke forventede 0-2 teamknyttinger tilbake. Kanskje er det overlap " +
					"i teamknytninger på samme prosess på samme dag? dersom debug logging er skrudd på vil det finnes mer detaljer i loggen.");
			}

			// Har vi jobb på det nye teamet innenfor riktig prosess?
			var jobbService = new Calmeria.Service.Jobb.JobbService();
			var jobbListe = jobbService.ListJobberMed2Pfelter(nyttTeamNr, pfelt2);

			long jobbnr;
			if (jobbListe.Count > 0)
			{
				// More than one matching job is tolerated. The first key is used and a warning is
				// logged.
				jobbnr = jobbListe.First().Key;
				if (jobbListe.Count > 1 && Log.IsWarnEnabled)
				{
					Log.Warn(string.Format("vi fant {0} jobber med pfelt1:{1} og pfelt2:{2}. forventet bare å finne én (pfelt 3-5 burde være null på de vi fant). Benytter følgende jobbnr: {3}", jobbListe.Count, nyttTeamNr, pfelt2, jobbnr));
					Log.Warn("Jobblisten følger:");
					Log.Warn(AnyToString.GetStringRepresentation2(jobbListe));
				}
			}
			else
			{
				// The new job starts at the stamping time, not the owner time.
				var nyJobb = LagNyJobb(stemplingstidspunkt, nyttTeamNr, pfelt2);
				//Vi må opprette jobb siden det ikke finnes en jobb å bytte til.
				try
				{
					jobbService.SaveJob(nyJobb, false, null);
					jobbnr = nyJobb.Nr;
				}
				catch (Exception ex)
				{
					Log.Error(string.Format("Klarte ikke å opprette manglende jobb: \n {0} \n Prosessering av stempling avbrytes. Følgende parametre ble sendt inn: " +
						"PositionId: {1}, Stemplingstidspunkt: {2}, Pfelt2: {3}.", AnyToString.GetStringRepresentation2(nyJobb), ansattNr, stemplingstidspunkt, pfelt2), ex);
					// Job creation failure is rethrown to the caller after logging, so no
					// registration is made.
					throw;
				}
			}

			var nyReg = LagByttJobbregistrering(stemplingstidspunkt, ansattNr, jobbnr);
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Legger inn bytt jobb registrering:");
				Log.Debug(AnyToString.GetStringRepresentation2(nyReg));
			}
			try
			{
				RegistreringService regService = new RegistreringService();

				// søker først tilbake i tiden dersom valgt startdato ikke har noen registreringer som kan fungere som kilde til dagens innstempling
				var korreksjonService = new KorreksjonService();
				bool first = false;
				try
				{
					// StempKode 0 on the last registration is the same code LagUtRegistrering
					// sets, so the employee is treated as stamped out and this job change starts a
					// fresh day.
					if (korreksjonService.HentsisteGjeldendeRegistreringIForholdTilDato(ansattNr, stemplingstidspunkt).StempKode == 0)
						first = true;
				}
				catch (DataNotFoundException ex)
				{
					Log.Debug(string.Format("Ingen forrige registrering funnet for ansatt {0} på/før {1}", ansattNr, stemplingstidspunkt), ex);
					// No earlier registration at all is handled like being stamped out, so the
					// first ever job change also starts a fresh day.
					first = true;
				}

				var approvalService = new ApprovalService();
				// Saving the registration and resetting the production flag share one transaction.
				// A failure in either aborts both and rethrows to the outer catch, which logs the
				// stamping as failed instead of passing the exception on.
				var ta = DataHelper.GetTransactionObject(null);
				try
				{
					regService.LagreRegistrering(nyReg, false, RegistreringTypeMediumEnum.EksterntSystem, first, true, ta);

					var resetProdDate = stemplingstidspunkt.Date;
					// Same day-extension rule as used for the owner time. A stamping at or before
					// the previous day's DognUtvidelse resets the production flag on the previous
					// date, so the reset follows the workday that owns the stamping.
					if (previousDayferskevaerSkjemaBeregningskjemaCargo.DognUtvidelseMinus == 0)
					{
						var dognFlytter = stemplingstidspunkt.Date.AddHours(previousDayferskevaerSkjemaBeregningskjemaCargo.DognUtvidelse.Hour).AddMinutes(previousDayferskevaerSkjemaBeregningskjemaCargo.DognUtvidelse.Minute);

						if (stemplingstidspunkt <= dognFlytter)
							resetProdDate = stemplingstidspunkt.Date.AddDays(-1);
					}
					approvalService.ResetProductionTransferredFlagForPositionOnDate(ansattNr, resetProdDate, ta);
				}
				catch (Exception e)
				{
					Log.TraceCatch(e);
					ta.Abort();
					throw;
				}
				finally
				{
					// Runs after Abort too, so the transaction object is always finalized whether
					// the save succeeded or not.
					ta.FinalizeTransaction();
				}

			}
			catch (Exception ex)
			{
				Log.TraceCatch("Feil oppstod under innlegging av bytt-jobb registrering. Registreringen følger:\n " +
					AnyToString.GetStringRepresentation2(nyReg), ex);
				MottaStemplingFeilet(ansattNr, stemplingstidspunkt, pfelt2,
					string.Format("Klarte ikke å legge stempling inn i databasen. Se feillog for mer informasjon ({0} - {1}).", ex.GetType().Name, ex.Message));
			}
		}

		//****************************************************************************************************

		private static bool FinnesDuplikatStempling(long ansattNr, DateTime stemplingstidspunkt, string pfelt2, string registreringsType, out RegistreringCargo duplikat)
		{
			var service = new RegistreringService();
			duplikat = null;
			var registreringsListe = service.ListRegistreringerFraOgMedDatoTilOgMedDatoFraStempDatoTid(
				ansattNr, stemplingstidspunkt, stemplingstidspunkt.AddMilliseconds(999));
			var returverdi = false;
			foreach (var kvp in registreringsListe)
			{
				var regCargo = kvp.Value;
				if (regCargo.StempPfelt2 == pfelt2 && regCargo.RegistrationType == registreringsType)
				{
					returverdi = true;
					// first match is ok since this query is constrained to the same second as the stamptime.
					duplikat = regCargo;
					break;
				}
			}
			return returverdi;
		}

		/// <summary>
		/// Overload without pfelt2, used for clock-in and clock-out. Any registration of the same
		/// type in that second counts as a duplicate, whatever the code.
		/// </summary>
		private static bool FinnesDuplikatStempling(long ansattNr, DateTime stemplingstidspunkt, string registreringsType, out RegistreringCargo duplikat)
		{
			var service = new RegistreringService();
			duplikat = null;
			var registreringsListe = service.ListRegistreringerFraOgMedDatoTilOgMedDatoFraStempDatoTid(
				ansattNr, stemplingstidspunkt, stemplingstidspunkt.AddMilliseconds(999));
			var returverdi = false;
			foreach (var kvp in registreringsListe)
			{
				var regCargo = kvp.Value;
				if (regCargo.RegistrationType == registreringsType)
				{
					returverdi = true;
					// first match is ok since this query is constrained to the same second as the stamptime.
					duplikat = regCargo;
					break;
				}
			}
			return returverdi;
		}

		/// <summary>
		/// Mottar en innstemplingshendelse fra LBS og prosesserer den inn i WinTid ved å opprette passende registreringer.
		/// </summary>
		/// <param name="ansattNr">Wintid-PositionIden.</param>
		/// <param name="stemplingstidspunkt">Når stempling skal anses for å ha skjedd.</param>
		/// <param name="pfelt2">Stemplingskoden må, fram til vi får en bedre løsning, avsluttes med LbsStempKodeInn (991).</param>
		/// <exception cref="ArgumentException">pfelt2 avsluttes ikke med LbsStempKodeInn</exception>
		internal void MottaInnStempling(long ansattNr, DateTime stemplingstidspunkt, string pfelt2)
		{
			if (!IsLbsStempKodeInn(pfelt2))
				throw new ArgumentException("MUST end equal to LBSManager.LbsStempKodeInn (" + LbsStempKodeInn + "), but it was " + pfelt2 + ".", "pfelt2");

			RegistreringCargo duplikat;
			// The time is not truncated here, so the one-second window starts at the received time
			// including any milliseconds.
			if (FinnesDuplikatStempling(ansattNr, stemplingstidspunkt, "B1", out duplikat))
			{
				Log.Warn("Mottatt registrering ignoreres da det allerede finnes en lik registrering på samme sekund til samme prosess for den ansatte. " +
					string.Format("Mottatt fra LBS: PositionId: {0}, Stemplingstidspunkt: {1}, Pfelt2: {2}. Den duplikate registreringen følger:\n {3}",
						ansattNr, stemplingstidspunkt, pfelt2, duplikat));
				return;
			}

			RegistreringService regService = new RegistreringService();

			var nyReg = LagInnRegistrering(stemplingstidspunkt, ansattNr);

			try
			{
				// Failures are logged to the LBS error log and not rethrown.
				regService.LagreRegistrering(nyReg, false, RegistreringTypeMediumEnum.EksterntSystem, false);
				// (Nei, ferstestart-parameteret må ikke være true her. Dersom den settes til true vil daglig overtid (f.eks. standardvarianten med to daglige overtid for vanlige
				// arbeidsvarianter) telle med.)
			}
			catch (Exception ex)
			{
				Log.TraceCatch("Feil oppstod under innlegging av innregistrering. Registreringen følger:\n " +
					AnyToString.GetStringRepresentation2(nyReg), ex);
				MottaStemplingFeilet(ansattNr, stemplingstidspunkt, pfelt2, "Klarte ikke å legge innstempling i databasen. Se feillog for mer informasjon (" +
					(ex.GetType().Name) + " - " + ex.Message + ").");
			}
		}

		/// <summary>
		/// Mottar en utstemplingshendelse fra LBS og prosesserer den inn i WinTid ved å opprette passende registreringer.
		/// </summary>
		/// <param name="ansattNr">Wintid-PositionIden.</param>
		/// <param name="stemplingstidspunkt">Når stempling skal anses for å ha skjedd.</param>
		/// <param name="pfelt2">Stemplingskoden må, fram til vi får en bedre løsning, avsluttes med LbsStempKodeUt (992).</param>
		/// <exception cref="ArgumentException">pfelt2 avsluttes ikke med LbsStempKodeUt</exception>
		internal void MottaUtStempling(long ansattNr, DateTime stemplingstidspunkt, string pfelt2)
		{
			if (!IsLbsStempKodeUt(pfelt2))
				throw new ArgumentException("MUST end equal to LBSManager.LbsStempKodeUt (" + LbsStempKodeUt + "), but it was " + pfelt2 + ".", "pfelt2");

			RegistreringCargo duplikat;
			if (FinnesDuplikatStempling(ansattNr, stemplingstidspunkt, "B2", out duplikat))
			{
				Log.Warn("Mottatt registrering ignoreres da det allerede finnes en lik registrering på samme sekund til samme prosess for den ansatte. " +
					string.Format("Mottatt fra LBS: PositionId: {0}, Stemplingstidspunkt: {1}, Pfelt2: {2}. Den duplikate registreringen følger:\n {3}",
						ansattNr, stemplingstidspunkt, pfelt2, duplikat));
				return;
			}

			RegistreringService regService = new RegistreringService();
			var nyReg = LagUtRegistrering(stemplingstidspunkt, ansattNr);

			try
			{
				regService.LagreRegistrering(nyReg, false, RegistreringTypeMediumEnum.EksterntSystem, false);
				// (Nei, ferstestart-parameteret må ikke være true her. Dersom den settes til true vil daglig overtid (f.eks. standardvarianten med to daglige overtid for vanlige
				// arbeidsvarianter) telle med.)
			}
			catch (Exception ex)
			{
				Log.TraceCatch("Feil oppstod under innlegging av Utregistrering. Registreringen følger:\n " + AnyToString.GetStringRepresentation2(nyReg), ex);
				MottaStemplingFeilet(ansattNr, stemplingstidspunkt, pfelt2, "Klarte ikke å legge utstempling i databasen. Se feillog for mer informasjon (" + (ex.GetType().Name) + " - " + ex.Message + ").");
			}
		}

		public object ListSkift()
		{
			return null;
		}

		/// <summary>
		/// Kjører prosesseringen for et skift.
		/// </summary>
		/// <param name="skiftId">Id-en til skiftet som skal prosesseres.</param>
		public void ProsesserSkift(int skiftId)
		{
			var teamKnyttingService = new Calmeria.Service.TeamKnytting.TeamKnyttingService();
			var skift = teamKnyttingService.HentSkift(skiftId);
			// Today's date combined with the shift's start hour and minute; seconds are dropped.
			DateTime now = DateTime.Now.Date.AddHours(skift.FraKl.Hour).AddMinutes(skift.FraKl.Minute);
			ProsesserSkift(now);
		}

        /// <summary>
        /// Runs when skift for date should be prosessed and changes team tha belongs to the correct team.
        /// </summary>
		public void ProsesserSkift(DateTime skiftStartDato)
		{
			Log.TraceEntry(new object[] { skiftStartDato });

			var teamKnyttingService = new Calmeria.Service.TeamKnytting.TeamKnyttingService();
			var lbsSkiftene = teamKnyttingService.HentLBSSkiftInfo(skiftStartDato);

			// debug hvis debug er aktivert i loggconfig
			if (Log.IsDebugEnabled)
			{
				Log.Debug(string.Format("Fant {0} teamknytninger som har skift som begynner på dato: {1}:", lbsSkiftene.Count, skiftStartDato));
				if (lbsSkiftene.Count > 0)
				{
					Log.Debug(AnyToString.GetStringRepresentation2(lbsSkiftene));
				}
			}

			var registreringService = new RegistreringService();
			var resultatService = new ResultatService();
			var skjemaService = new Calmeria.Service.Beregning.BeregningskjemaService();
			var jobbService = new Calmeria.Service.Jobb.JobbService();

			// For hver teamknytning
			// Itererer gjennom alle skiftene, som default er det kun ett skift i denne listen.
			foreach (var skift in lbsSkiftene)
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug("Begynner prosessering av teamknytning:");
					Log.Debug(AnyToString.GetStringRepresentation2(skift));
				}

				// Hent teamtilhørigheten for forrige skift
				var forrigeSkift = teamKnyttingService.HentForrigeTeamKnytning(skift.ProssesNr, skift.Dato.Date.AddHours(skift.SkiftFraKL.Hour).AddMinutes(skift.SkiftFraKL.Minute));
				DateTime fradato = forrigeSkift.Dato.Date.AddHours(forrigeSkift.SkiftFraKL.Hour).AddMinutes(forrigeSkift.SkiftFraKL.Minute);
				DateTime tildato = skift.Dato.Date.AddHours(skift.SkiftFraKL.Hour).AddMinutes(skift.SkiftFraKL.Minute);


				// Er det en ny team-tilhørighet som behöver uppdateras.
				if (skift.TeamNr != forrigeSkift.TeamNr)
				{
					// Hent alle registreringer av type jobbytte mellom aktuelle skift
					GeneriskIdOgCargoListe<long, RegistreringCargo> registeringer = registreringService.ListSisteByttJobbRegistreringPerPerson(fradato, tildato, skift.ProssesNr);

					if (Log.IsDebugEnabled)
					{
						Log.Debug(string.Format("Fant {0} jobbytteregistreringer på prosess {1} mellom start av forrige skift ({2}) og start på dette skift ({3})",
							registeringer.Count, skift.ProssesNr, forrigeSkift.Dato.Date.AddHours(forrigeSkift.SkiftFraKL.Hour).AddMinutes(forrigeSkift.SkiftFraKL.Minute),
							skift.Dato.Date.AddHours(skift.SkiftFraKL.Hour).AddMinutes(skift.SkiftFraKL.Minute)));
					}

					// Se over disse og sjekk om dette er registreringer som er inne i fraværssonene
					foreach (var reg in registeringer)
					{
						if (Log.IsDebugEnabled)
						{
							Log.Debug("Prosesserer registrering (sjekker om det skal legges inn en bytt-jobb registrering):");
							Log.Debug(AnyToString.GetStringRepresentation2(reg));
						}

						RegistreringCargo registration = reg;

						// Hent fraværssonen for avgitt dag og tidspunkt
						DagligResultatCargo dagResultat = resultatService.HentDagligResultat(registration.PositionId, registration.RegistrationDate);
						BeregningSkjemaSonerCargo fravaerssone = skjemaService.GetWorkSchemeZone(dagResultat.BeregningSkjemaInfo.MSkjemaCargo.SkjemaNr);

						bool innenforFravaerssonen = false;

						DateTime startFravaerssonen = registration.RegistrationDate.Date.AddDays(fravaerssone.StartDag).AddHours(fravaerssone.FravaerSoneStart.Hour).AddMinutes(fravaerssone.FravaerSoneStart.Minute);
						DateTime sluttFravaerssonen = registration.RegistrationDate.Date.AddDays(fravaerssone.SluttDag).AddHours(fravaerssone.FravaerSoneSlutt.Hour).AddMinutes(fravaerssone.FravaerSoneSlutt.Minute);

						// Here the zone is treated as inverted when the stop time is before the
						// start time. This compares full date-times, unlike the stamping path,
						// which compares only the times of day.
						if (sluttFravaerssonen < startFravaerssonen)
						{
							if (sluttFravaerssonen <= skiftStartDato && skiftStartDato <= startFravaerssonen)
							{
								innenforFravaerssonen = true;
							}
						}
						else
						{
							if (startFravaerssonen <= skiftStartDato && skiftStartDato <= sluttFravaerssonen)
							{
								innenforFravaerssonen = true;
							}
						}

						// Hvis ja 
						if (innenforFravaerssonen)
						{
							long jobbnr;

							// Sjekk at jobb er opprettet på tildato
							var jobbListe = jobbService.ListJobberMed2Pfelter(skift.TeamNr, skift.ProssesNr);
							if (jobbListe.Count > 0)
							{
								jobbnr = jobbListe.First().Key;
								if (jobbListe.Count > 1 && Log.IsWarnEnabled)
								{
									Log.Warn(string.Format("vi fant {0} jobber med pfelt1:{1} og pfelt2:{2}. forventet bare å finne én (pfelt 3-5 burde være null på de vi fant). ",
										jobbListe.Count, skift.TeamNr, skift.ProssesNr) +
										string.Format("Benytter følgende jobbnr: {0}", jobbnr));
									Log.Warn("Jobblisten følger:");
									Log.Warn(AnyToString.GetStringRepresentation2(jobbListe));
								}
							}
							else
							{
								var nyJobb = LagNyJobb(skiftStartDato, skift.TeamNr, skift.ProssesNr);
								//Vi må opprette jobb siden det ikke finnes en jobb å bytte til.
								try
								{
									jobbService.SaveJob(nyJobb, false, null);
									jobbnr = nyJobb.Nr;
								}
								catch (Exception ex)
								{
									Log.Error("Klarte ikke å opprette manglende jobb: \n " +
										AnyToString.GetStringRepresentation2(nyJobb) +
										" \n Prosessering av dette skiftet avbrytes. Følgende parametre ble sendt inn: ", ex);
									throw;
								}
							}

							// Legg inn registrering av type jobbytte
							var nyReg = LagByttJobbregistrering(skiftStartDato, registration.PositionId, jobbnr);

							if (Log.IsDebugEnabled)
							{
								Log.Debug("Legger inn bytt jobb registrering:");
								Log.Debug(AnyToString.GetStringRepresentation2(nyReg));
							}
							// (Blir ikke sperret ved senere endringer)
							try
							{
								registreringService.LagreRegistrering(nyReg, false, RegistreringTypeMediumEnum.EksterntSystem, false);
							}
							catch (Exception ex)
							{
								Log.TraceCatch("Feil oppstod under innlegging av bytt-jobb registrering " +
									"Prosessering av andre registreringer fortsetter. Registreringen følger:\n " + AnyToString.GetStringRepresentation2(nyReg), ex);
								// Per-registration failure is logged and the loop continues. A
								// failure to create a job, by contrast, stops the whole run.
								LoggAutoStemplingFeilet(nyReg, ex.GetType().FullName + ": " + ex.Message);
							}
						}
					}
				}
			}
		}

		//****************************************************************************************************


		/// <summary>
		/// Lager en byttjobbregistrering basert på angitte parametre.
		/// </summary>
		private static RegistreringCargo LagByttJobbregistrering(DateTime stemplingsTidspunkt, long ansattNr, long jobbnr)
		{
			var nyReg = new RegistreringCargo()
			{
				PositionId = ansattNr,
				RegistrationType = "FE",
				Dato = stemplingsTidspunkt.Date,
			};
			// Time carries only the time of day on the WinTid minimum date; the date sits in Dato
			// and RegistrationDate. Milliseconds are dropped.
			nyReg.Time = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(stemplingsTidspunkt.Hour).AddMinutes(stemplingsTidspunkt.Minute).AddSeconds(stemplingsTidspunkt.Second);
			nyReg.RegistrationDateAndTime = nyReg.Dato.AddHours(stemplingsTidspunkt.Hour).AddMinutes(stemplingsTidspunkt.Minute).AddSeconds(stemplingsTidspunkt.Second);
			nyReg.UserId = "wtweb"; // Kan ikke være blank siden det uansett er en ikke-anonym registrering.
			// StempKode 1 marks a job change as being stamped in, the same code a clock-in gets.
			nyReg.StempKode = 1;
			nyReg.Terminal = "XI"; // LBS, det er samme XI som benyttes for brukstype-kobling ifm. import fra LBS.
			nyReg.RegistrationDate = nyReg.Dato;
			nyReg.RegistrationJobId = jobbnr;
			return nyReg;
		}

		/// <summary>
		/// Lager en jobbCargo for en ny jobb basert på en stempling.
		/// </summary>
		/// <param name="jobbStartTidspunkt">Starttidspunktet for jobben i LBS.</param>
		/// <param name="pfelt1">Teamnr.</param>
		/// <param name="pfelt2">ProssessNr.</param>
		/// <returns>Ny jobb.</returns>
		private static JobbCargo LagNyJobb(DateTime jobbStartTidspunkt, string pfelt1, string pfelt2)
		{
			var nyJobb = new JobbCargo();
			var jobbService = new Calmeria.Service.Jobb.JobbService();
			// The job number is generated up front so the caller can read it after SaveJob.
			nyJobb.Nr = jobbService.GenererJobbNr(); // AutoJobbnr er unødvendig
			nyJobb.Navn = pfelt1 + "," + pfelt2;
			nyJobb.Pfelt1Nr = pfelt1;
			nyJobb.Pfelt2Nr = pfelt2;
			nyJobb.Startet = jobbStartTidspunkt;
			// The status is stored as the enum's hash code, which for an enum is its underlying
			// integer value.
			nyJobb.Status = JobbStatusEnum.Arbeid.GetHashCode();
			return nyJobb;
		}

		/// <summary>
		/// Lager en registrering av typen innstempling.
		/// </summary>
		private static RegistreringCargo LagInnRegistrering(DateTime stemplingsTidspunkt, long ansattNr)
		{
			var nyReg = new RegistreringCargo()
			{
				PositionId = ansattNr,
				RegistrationType = "B1",
				Dato = stemplingsTidspunkt.Date,
			};
			nyReg.Time = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(stemplingsTidspunkt.Hour).AddMinutes(stemplingsTidspunkt.Minute).AddSeconds(stemplingsTidspunkt.Second);
			nyReg.UserId = "wtweb"; // Kan ikke være blank siden det uansett er en ikke-anonym registrering.
			nyReg.StempKode = 1;
			nyReg.Terminal = "XI"; // LBS, det er samme XI som benyttes for brukstype-kobling ifm. import fra LBS.
			nyReg.RegistrationDateAndTime = nyReg.Dato.AddHours(stemplingsTidspunkt.Hour).AddMinutes(stemplingsTidspunkt.Minute).AddSeconds(stemplingsTidspunkt.Second);
			nyReg.RegistrationDate = nyReg.Dato;
			return nyReg;
		}

		/// <summary>
		/// Lager en registrering av typen utstempling.
		/// </summary>
		private static RegistreringCargo LagUtRegistrering(DateTime stemplingsTidspunkt, long ansattNr)
		{
			var nyReg = new RegistreringCargo()
			{
				PositionId = ansattNr,
				RegistrationType = "B2",
				Dato = stemplingsTidspunkt.Date,
			};
			nyReg.Time = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(stemplingsTidspunkt.Hour).AddMinutes(stemplingsTidspunkt.Minute).AddSeconds(stemplingsTidspunkt.Second);
			nyReg.UserId = "wtweb"; // Kan ikke være blank siden det uansett er en ikke-anonym registrering.
			// 0 marks clock-out. The job-change path reads 0 on the last registration as stamped
			// out, meaning a fresh start.
			nyReg.StempKode = 0;
			nyReg.Terminal = "XI"; // LBS, det er samme XI som benyttes for brukstype-kobling ifm. import fra LBS.
			nyReg.RegistrationDateAndTime = nyReg.Dato.AddHours(stemplingsTidspunkt.Hour).AddMinutes(stemplingsTidspunkt.Minute).AddSeconds(stemplingsTidspunkt.Second);
			nyReg.RegistrationDate = nyReg.Dato;
			return nyReg;
		}

		private static void MottaStemplingFeilet(long ansattNr, DateTime stemplingstidspunkt, string pfelt2, string beskrivelse)
		{
			// Goes to a separate named logger, so failures can be routed to their own file apart
			// from the class log.
			ITraceLog LBSFeilLogg = LogHelper.GetTraceLogger("LBSFeilLogg");
			LBSFeilLogg.Error(string.Format("Mottak av stempling feilet. PositionId:{0}, Stemplingstidspunkt:{1}, pfelt2:{2}. {3}", ansattNr, stemplingstidspunkt, pfelt2, beskrivelse));
		}

		private static void LoggAutoStemplingFeilet(RegistreringCargo reg, string beskrivelse)
		{
			ITraceLog LBSFeilLogg = LogHelper.GetTraceLogger("LBSFeilLogg");
			LBSFeilLogg.Error("Innlegging av automatisk bytt jobb stempling feilet. Registreringen følger\n" +
				AnyToString.GetStringRepresentation2(reg) + "\nMessage: " + beskrivelse);
		}
	}
}
