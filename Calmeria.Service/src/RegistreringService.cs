using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Notification;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Service.Beregning;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using Calmeria.Service.Kalender;
using Calmeria.Service.Notification;
using Calmeria.Service.Registrering;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.ApplikasjonsInnstillinger;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;

namespace Calmeria.Service
{
    public partial class RegistreringService : AbstractService
    {
        private readonly RegistreringSqlDB _registreringSqlDb;
        private readonly GrunndataService _grunndataService = new GrunndataService();
        private readonly FravaersSjekkService _absenceCheckService = new FravaersSjekkService();

        public static void RegisterEvents()
        {
        }

        public RegistreringService() : this(new RegistreringSqlDB())
        {
            Log.TraceEntry();
            
            Log.TraceExit();
        }

        public RegistreringService(RegistreringSqlDB registreringSqlDb)
        {
            _registreringSqlDb = registreringSqlDb;
        }

        /// <summary>
        /// Returnerer alle Ansatt_Status for spesifisert bruker. Hvis brukeren har rettigheter til avdelingsansatte, så vil avdelingsansatte returneres.
        /// </summary>
        /// <param name="brukerId">Bruker hvis rettigheter det skal ses etter</param>
        /// <returns>I <see cref="Calmeria.Cargo.Registrering.AnsattStatusListe">AnsattStatusListe</see></returns>
        public AnsattStatusListe ListAnsattStatus(string brukerId)
        {
            return ListAnsattStatus(brukerId, int.MinValue, null);
        }

        /// <summary>
        /// Returnerer alle Ansatt_Status for spesifisert bruker. Hvis brukeren har rettigheter til avdelingsansatte, så vil avdelingsansatte returneres.
        /// <param name="brukerId">Bruker hvis rettigheter det skal ses etter</param>
        /// <param name="avdelingNr">
        /// Hvis denne er større enn int.minValue og bruker har rettighet til avdelingen, så returneres kun ansatt for denne avdelingen.
        /// </param>
        /// <returns>I <see cref="Calmeria.Cargo.Registrering.AnsattStatusListe">AnsattStatusListe</see></returns>
        /// </summary>
        public AnsattStatusListe ListAnsattStatus(string brukerId, int avdelingNr)
        {
            return ListAnsattStatus(brukerId, avdelingNr, null);
        }

        /// <summary>
        /// Henter status for en gitt ansatt
        /// </summary>
        /// <param name="ansattNr">Ansatt hvis status det skal hentes</param>
        /// <returns>I <see cref="Calmeria.Cargo.AnsattStatusCargo">AnsattStatusCargo</see></returns>
        public AnsattStatusCargo HentAnsattStatus(long ansattNr)
        {
            return HentAnsattStatus(ansattNr, null);
        }

        /// <summary>
        /// Lagrer status for en gitt ansatt
        /// </summary>
        /// <param name="cargo">Statusen som skal lagres</param>
        public void LagreAnsattStatus(AnsattStatusCargo cargo)
        {
            LagreAnsattStatus(cargo, null);
        }

        /// <summary>
        /// Lagrer status for en gitt ansatt
        /// </summary>
        /// <param name="cargo">Statusen som skal lagres</param>
        /// <param name="transaction">Transaksjonsobjekt</param>
        internal void LagreAnsattStatus(AnsattStatusCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            // Each data method here opens its own transaction when given null. Only in that case
            // does it abort on error and finalize afterwards; a transaction passed in by the
            // caller is left for the caller to complete.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.LagreAnsattStatus(cargo, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av status til ansatt. Ansattnr: " + cargo.AnsattNr, ex);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sletter status for en gitt ansatt
        /// </summary>
        /// <param name="cargo">Statusen som skal slettes</param>
        /// <param name="transaction">Transaksjonsobjekt</param>
        internal void SlettAnsattStatus(AnsattStatusCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.SlettAnsattStatus(cargo, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved sletting av ansatt_status for ansatt. Ansattnr: " + cargo.AnsattNr, ex);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Henter status for en gitt ansatt
        /// </summary>
        /// <param name="ansattNr">Ansatt hvis status det skal hentes</param>
        /// <returns>I <see cref="Calmeria.Cargo.AnsattStatusCargo">AnsattStatusCargo</see></returns>
        internal AnsattStatusCargo HentAnsattStatus(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, transaction });
            AnsattStatusCargo retAnsattStatusCargo;

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                retAnsattStatusCargo = _registreringSqlDb.HentAnsattStatus(ansattNr, t);

            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av status til ansatt. Ansattnr: " + ansattNr, ex);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retAnsattStatusCargo);
            return retAnsattStatusCargo;
        }

        /// <summary> 
        /// Returnerer alle Ansatt_Status for spesifisert bruker. Hvis brukeren har rettigheter til avdelingsansatte, så vil avdelingsansatte returneres.
        /// </summary>
        /// <param name="brukerId">Bruker hvis rettigheter det skal ses etter</param>
        /// <param name="transaction">Transaksjonsobjekt</param>
        /// <param name="avdelingNr">
        /// Hvis denne er større enn int.minValue og bruker har rettighet til avdelingen, så returneres kun ansatt for denne avdelingen. 
        /// </param>
        /// <returns>I <see cref="Calmeria.Cargo.Registrering.AnsattStatusListe">AnsattStatusListe</see></returns>
        internal AnsattStatusListe ListAnsattStatus(string brukerId, int avdelingNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {brukerId, avdelingNr, transaction});
            AnsattStatusListe retAnsattStatusCargo;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // int.MinValue means all departments the user has rights to, rather than a single
                // department.
                retAnsattStatusCargo = avdelingNr == int.MinValue
                                           ? _registreringSqlDb.ListAnsattStatusAlle(brukerId, t)
                                           : _registreringSqlDb.ListAnsattStatusAvdeling(brukerId, avdelingNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved listing av ansatt status til bruker. BrukerId: " + brukerId, ex);
                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(retAnsattStatusCargo);
            return retAnsattStatusCargo;
        }

        /// <summary>
        /// Lagrer registreringen til databasen.
        /// </summary>
        /// <param name="cargo">Cargoobjektet som inneholder registreringen.</param>
        /// <param name="returnerOnlineSvar"></param>
        /// <param name="registreringsMedium">Hvilket medium som registreringen er gjort</param>
        /// <param name="leggTilInnRegistrering">
        /// Hvis registreringen er nye nattskift så kan denne settes til <c>true</c> for å
        /// automatisk legge inn registreringen for det nye nattskiftet.
        /// </param>
        /// <returns>Returnerer timer:minutter som strenger for nåværende og forrige dag.</returns>
        public string LagreRegistrering(RegistreringCargo cargo, bool returnerOnlineSvar, RegistreringTypeMediumEnum registreringsMedium, bool leggTilInnRegistrering)
        {
            return LagreRegistrering(cargo, returnerOnlineSvar, registreringsMedium, leggTilInnRegistrering, true, null);
        }

        /// <summary>
        /// Throws RegistrationInCoreTimeException when the stamp falls inside core time for the
        /// registration day, or inside a core time that spans midnight into it from the previous or
        /// next day. A stamp is exempt when it also falls inside a break period of the matching
        /// schedule.
        /// </summary>
        private static void KjernetidSjekk(EmployeePositionCargo pc, DateTime stemplingsDato, ITransactionHelper t)
        {
            AnsattKalenderCargo acc = null;
            AnsattTilordningService atService = new AnsattTilordningService();
            var beregningsSkjemaService = new BeregningskjemaService();
            var registreringsDato = stemplingsDato.Date;

            // Only the time of day is kept, moved onto the system's minimum date, so it can be
            // compared with core-time rounding limits such as FraTid and TilTid, which hold a time
            // on that same base date. Example: a stamp at 07:45:10 on any day becomes 07:45:10 on
            // the minimum date.
            var stemplet = new DateTime(
                SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Year,
                SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Month,
                SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Day,
                stemplingsDato.Hour,
                stemplingsDato.Minute,
                stemplingsDato.Second);
            var beregningsSkjemaAnsattTilordningCargo = atService.HentBeregningsSkjema(pc.PositionId, registreringsDato, true, t);
            var beregningsSkjemaAvrundingCargo = beregningsSkjemaService.HentBeregningSkjemaAvrunding(beregningsSkjemaAnsattTilordningCargo.MSkjemaCargo.SkjemaNr, AvrundingTypeTid.KjerneTid, t);
            var beregningsSkjemaAvrundingCargos = beregningsSkjemaService.ListBeregningSkjemaAvrunding(beregningsSkjemaAnsattTilordningCargo.MSkjemaCargo.SkjemaNr, AvrundingTypeTid.PauseTid, t);
            // Both bounds of the core-time window are exclusive, so a stamp exactly at its start
            // or end is allowed. The check is skipped entirely when the schedule has no core-time
            // rounding.
            if ((beregningsSkjemaAvrundingCargo != null) && (stemplingsDato.CompareTo(beregningsSkjemaAvrundingCargo.ReellFraTid(registreringsDato)) > 0) &&
            (stemplingsDato.CompareTo(beregningsSkjemaAvrundingCargo.ReellTilTid(registreringsDato)) < 0))
            {
                var checkRegistrationInCoreTime = true;


                foreach (var beregningsSkjemaAvrundingCargo1 in beregningsSkjemaAvrundingCargos)
                {
                    // Break periods use inclusive bounds. A stamp inside any one of them is
                    // exempt from the core-time rule, even though it falls inside core time.
                    if ((stemplingsDato.CompareTo(beregningsSkjemaAvrundingCargo1.ReellFraTid(registreringsDato)) >= 0) &&
                        (stemplingsDato.CompareTo(beregningsSkjemaAvrundingCargo1.ReellTilTid(registreringsDato)) <= 0))
                    {
                        checkRegistrationInCoreTime = false;
                    }
                }

                if (checkRegistrationInCoreTime)
                {
                    var ex =
                        new RegistrationInCoreTimeException(
                            WinTid.CannotStampInOrOutDuringCoreTime);
                    ex.ResourceName = "Registrering_IkkeLovMedStemplingIKjerneTid";
                    throw ex;
                }
            }

            // The previous day's calendar is looked up only when the position had already started
            // by then. Without a calendar entry, acc stays null and the overnight check from the
            // day before is skipped.
            var earlierTime = registreringsDato.Date.AddDays(-1);
            if (pc.StartDate <= earlierTime)
            {
                acc = atService.GetCalendarAndAcceptEmptyResult(pc.PositionId, earlierTime, t);
            }


            if (pc.StartDate.Date != registreringsDato.Date && acc != null)
            {
                beregningsSkjemaAnsattTilordningCargo = atService.HentBeregningsSkjema(pc.PositionId, registreringsDato.AddDays(-1), true, t);
                var beregningsSkjemaAvrundingCargoA= beregningsSkjemaService.HentBeregningSkjemaAvrunding(beregningsSkjemaAnsattTilordningCargo.MSkjemaCargo.SkjemaNr, AvrundingTypeTid.KjerneTid, t);
                var beregningsSkjemaAvrundingCargoB = beregningsSkjemaService.ListBeregningSkjemaAvrunding(beregningsSkjemaAnsattTilordningCargo.MSkjemaCargo.SkjemaNr, AvrundingTypeTid.PauseTid, t);
                // This covers a core time that starts on the previous day and ends on the
                // registration day. The stamp is rejected only if its time of day is before that
                // core time's end.
                if(beregningsSkjemaAvrundingCargoA != null)
                if ((beregningsSkjemaAvrundingCargoA.FratidDagnr == (int)BeregningsskjemaDagnrEnnum.DenneDag) && (beregningsSkjemaAvrundingCargoA.TiltidDagnr == (int)BeregningsskjemaDagnrEnnum.NesteDag))
                {
                    if (beregningsSkjemaAvrundingCargoA.TilTid.CompareTo(stemplet) > 0)
                    {
                        bool checkRegistrationInCoreTime = true;
                        foreach (BeregningSkjemaAvrundingCargo beregningsSkjemaAvrundingCargo2 in beregningsSkjemaAvrundingCargoB)
                        {
                            // Break periods are moved back one day so they line up with the
                            // previous day's schedule. Example: a period from 23:00 to 01:00 on
                            // the registration day is compared as 23:00 to 01:00 one day earlier.
                            if ((stemplingsDato.CompareTo(beregningsSkjemaAvrundingCargo2.ReellFraTid(registreringsDato).AddDays(-1)) >= 0) &&
                                (stemplingsDato.CompareTo(beregningsSkjemaAvrundingCargo2.ReellTilTid(registreringsDato).AddDays(-1)) <= 0))
                            {
                                checkRegistrationInCoreTime = false;
                            }
                        }

                        if (checkRegistrationInCoreTime)
                        {
                            RegistrationInCoreTimeException ex = new RegistrationInCoreTimeException("Kan ikke stemple inn eller ut i kjernetiden");
                            ex.ResourceName = "Registrering_IkkeLovMedStemplingIKjerneTid";
                            throw ex;
                        }
                    }
                }
            }

            // The next day's schedule is always checked, with no start-date guard. This covers a
            // core time defined as starting the day before and ending on the next day. The stamp
            // is rejected when its time of day is after that core time's start.
            beregningsSkjemaAnsattTilordningCargo = atService.HentBeregningsSkjema(pc.PositionId, registreringsDato.AddDays(1), true, t);
            var beregningsSkjemaAvrundingCargo1C = beregningsSkjemaService.HentBeregningSkjemaAvrunding(beregningsSkjemaAnsattTilordningCargo.MSkjemaCargo.SkjemaNr, AvrundingTypeTid.KjerneTid, t);
            var beregningsSkjemaAvrundingCargo2C = beregningsSkjemaService.ListBeregningSkjemaAvrunding(beregningsSkjemaAnsattTilordningCargo.MSkjemaCargo.SkjemaNr, AvrundingTypeTid.PauseTid, t);

            if (beregningsSkjemaAvrundingCargo1C != null)
                if ((beregningsSkjemaAvrundingCargo1C.FratidDagnr == (int)BeregningsskjemaDagnrEnnum.ForrigeDag) && (beregningsSkjemaAvrundingCargo1C.TiltidDagnr == (int)BeregningsskjemaDagnrEnnum.DenneDag))
                {
                    if (beregningsSkjemaAvrundingCargo1C.FraTid.CompareTo(stemplet) < 0)
                    {
                        bool checkRegistrationInCoreTime = true;
                        foreach (BeregningSkjemaAvrundingCargo beregningsSkjemaAvrundingCargo2c in beregningsSkjemaAvrundingCargo2C)
                        {
                            // Break periods are moved forward one day to line up with the next
                            // day's schedule.
                            if ((stemplingsDato.CompareTo(beregningsSkjemaAvrundingCargo2c.ReellFraTid(registreringsDato).AddDays(1)) >= 0) &&
                                (stemplingsDato.CompareTo(beregningsSkjemaAvrundingCargo2c.ReellTilTid(registreringsDato).AddDays(1)) <= 0))
                            {
                                checkRegistrationInCoreTime = false;
                            }
                        }

                        if (checkRegistrationInCoreTime)
                        {
                            RegistrationInCoreTimeException ex = new RegistrationInCoreTimeException("Kan ikke stemple inn eller ut i kjernetiden");
                            ex.ResourceName = "Registrering_IkkeLovMedStemplingIKjerneTid";
                            throw ex;
                        }
                    }
                }
        }

        /// <summary>
        /// Runs the core-time check only when the system value is Ja; a missing value counts as
        /// Nei and turns the check off. A core-time violation is still accepted when the
        /// employee has a matching deviation. It is also accepted when self-entered deviations are
        /// allowed. In that case the cargo is changed in place to a deviation registration.
        /// </summary>
        internal void ValiderReglerForKjernetidStempling(RegistreringCargo cargo, Calmeria.Cargo.Ansatt.EmployeePositionCargo pc, DateTime stemplingsTid, ITransactionHelper t)
        {
            var velEnabledString =_grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.frav_ktid, t);
            if (velEnabledString == null)
            {
                velEnabledString = ((int) wtSystemSvar.Nei).ToString(CultureInfo.InvariantCulture);
            }
                    
            if (velEnabledString == ((int)wtSystemSvar.Ja).ToString(CultureInfo.InvariantCulture))
            {
                try
                {
                    KjernetidSjekk(pc, stemplingsTid, t);
                }
                catch (RegistrationInCoreTimeException)
                {
                    // Feilaktig stemplet innfor kjernetiden.
                    // Sjekk om ansatt har enten fravær eller avvik i perioden.
                    
                    bool avvikOrFravaerFound = false;

                    AvvikService ansattAvvikService = new AvvikService();
                    AnsattAvvikListe ansattAvvikListe = ansattAvvikService.ListAvvik(cargo.PositionId, t);
                    if (ansattAvvikListe.Count > 0)
                    {
                        foreach (KeyValuePair<int, AnsattAvvikCargo> pair in ansattAvvikListe)
                        {
                            AnsattAvvikCargo ansattAvvikCargo = pair.Value;
                            // A deviation covers the stamp when the stamp lies between FraDato and
                            // the end of TilDato's day plus one more day. A deviation whose
                            // TilDato equals the minimum date has no end, so it always counts.
                            if ((stemplingsTid >= ansattAvvikCargo.FraDato && stemplingsTid <= ansattAvvikCargo.TilDato.AddDays(1)) ||
                                (ansattAvvikCargo.TilDato.Date.CompareTo(SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID()) == 0))
                            {
                                avvikOrFravaerFound = true;
                            }
                        }
                    }

                    if (!avvikOrFravaerFound)
                    {
                        var avvikInnenforKjernetidEnabledString = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.KanLeggeInnEgetAvvikInnenforKjernetidHvisIkkeRegistreringUtgjorAvvik, t);
                        if (avvikInnenforKjernetidEnabledString == ((int)wtSystemSvar.Ja).ToString(CultureInfo.InvariantCulture))
                        {
                            // Utgjør en registrering et avvik regel. 

                            if (cargo.RegistrationType == "B1")
                            {
                                cargo.RegistrationType = "B4";
                            }
                            else if (cargo.RegistrationType == "B2")
                            {
                                cargo.RegistrationType = "B5";
                            }

                            // int.Parse throws if this system value is missing or not numeric, and
                            // that exception replaces the original core-time exception.
                            cargo.RegistrationAbsenceCode = int.Parse(_grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.AvvikskodeVedStemplingIInnenforKjernetidHvisIkkeRegistreringUtgjorAvvik, t));
                        }
                        else
                        {
                            // Rethrows the original RegistrationInCoreTimeException so that
                            // callers can tell a core-time rejection apart from other failures.
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lagrer alle registreringene i terminalcargoen som har lik status og ansattnr.
        /// </summary>
        /// 
        /// <param name="cargo">Terminalcargoen som inneholder registreringene.</param>
        /// <param name="terminalString">The original terminalString from the terminal. Used for debugging purposes.</param>
        /// <returns>Returnerer strenger med ansattnavn, timer, minutter, nattetimer og nattminutter.</returns>
        public OnlineReplyMessage SaveRegistrationsFromTerminal(RegistreringCargo cargo, string terminalString)
        {
            return SaveRegistrationsFromTerminal(cargo, terminalString, null);
        }

        /// <summary>
        /// Lagrer alle registreringene i terminalcargoen som har lik status og ansattnr.
        /// </summary>
        /// 
        /// <param name="cargo">Terminalcargoen som inneholder registreringene.</param>
        /// <param name="transaction"></param>
        /// <param name="terminalString">The original terminalString from the terminal. Used for debugging purposes.</param>
        /// <returns>Returnerer strenger med ansattnavn, timer, minutter, nattetimer og nattminutter.</returns>
        internal OnlineReplyMessage SaveRegistrationsFromTerminal(RegistreringCargo cargo, string terminalString, ITransactionHelper transaction)
        {
            // retStrings has two entries; only the first is set on error. The reply is built even
            // when saving fails, so the terminal always gets an answer, except for unexpected
            // exceptions.
            var t = DataHelper.GetTransactionObject(transaction);
            var retStrings = new string[2];
            var onlineReplyMessage = new OnlineReplyMessage { Reply = retStrings };

            long indataId = long.MinValue;
            try
            {
                //save the onlinestring first in own transaction
                indataId = SaveInInData(GetInDataCargo((int)InDataStatusEnum.NotOk, DateTime.Now, terminalString, 0, cargo.RegistrationDateAndTime));

                LagreRegistrering(cargo, false, RegistreringTypeMediumEnum.Terminal, false, true, t);
                UpdateIndataStatusAndReadOk((int)InDataStatusEnum.Ok, (int)InDataStatusEnum.Ok, indataId);

                // When this method owns the transaction, it is finalized here, before the balance
                // is calculated. The finally block finalizes it a second time.
                if (transaction == null)
                    t.FinalizeTransaction();

				var saldoHelper = new SaldoHelper();
				
				// _firstPartOfErrorMessage is a field set elsewhere in this partial class. Any
				// non-empty value turns an otherwise successful save into an error reply.
				if (string.IsNullOrEmpty(_firstPartOfErrorMessage))
				{
					var (retStrings1, navn) = saldoHelper.SaldoAfterRegistration(cargo);

					retStrings = retStrings1;
					onlineReplyMessage.Status = RegistreringStatusEnum.Ok;
					onlineReplyMessage.ContainsEmployeeName = navn;
				}
				else
				{
					retStrings[0] = _firstPartOfErrorMessage;
					onlineReplyMessage.Status = RegistreringStatusEnum.Error;
				}

            }
            catch (RegistrationInCoreTimeException e)
            {
                // Known rejections mark the input row as awaiting a decision on whether to process
                // it. The terminal gets an error text instead of an exception.
                UpdateIndataStatusAndReadOk((int)InDataStatusEnum.Failed, (int)InDataStatusEnum.Failed, indataId);
                retStrings[0] = WinTid.CanNotRegistredInCoreTimeRegistrationRejected;
                onlineReplyMessage.Status = RegistreringStatusEnum.Error;
                Log.TraceCatch("En feil oppsto ved lagring av registreringen til ansatt. Ansattnr: " + cargo.PositionId, e);

                if (transaction == null)
                    t.Abort();
            }
            catch (RegistrationException e)
            {
                UpdateIndataStatusAndReadOk((int)InDataStatusEnum.Failed, (int)InDataStatusEnum.Failed, indataId);
                retStrings[0] = e.Message;
                onlineReplyMessage.Status = RegistreringStatusEnum.Error;
                Log.TraceCatch("En feil oppsto ved lagring av registreringen til ansatt. Ansattnr: " + cargo.PositionId, e);

                if (transaction == null)
                    t.Abort();
            }
            catch (InvalidOvertimeCodeException e)
            {
                UpdateIndataStatusAndReadOk((int)InDataStatusEnum.Failed, (int)InDataStatusEnum.Failed, indataId);
                retStrings[0] = e.Message;
                onlineReplyMessage.Status = RegistreringStatusEnum.Error;
                Log.TraceCatch("En feil oppsto ved lagring av registreringen til ansatt. Ansattnr: " + cargo.PositionId, e);

                if (transaction == null)
                    t.Abort();
            }
            catch (Exception e)
            {
                //Log this, but ALSO Trigger top level exception handling to log a support email if necessary.
                UpdateIndataStatusAndReadOk((int)InDataStatusEnum.Failed, (int)InDataStatusEnum.Failed, indataId);
                Log.TraceCatch("Error occured when saving registration for employeenr: " + cargo.PositionId, e);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            onlineReplyMessage.Reply = retStrings;
            return onlineReplyMessage;
        }

        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Should always commit - so runs in a separate transaction")]
        private static long SaveInInData(InDataCargo inDataCargo)
        {
            var inndataService = new InndataService();
            return inndataService.SaveInData(inDataCargo);
        }

        private static InDataCargo GetInDataCargo(int status, DateTime dateTime, string terminalString, int readOk, DateTime stempDateTime)
        {
            return new InDataCargo(status, dateTime, terminalString, readOk, stempDateTime);
        }

        /// <summary>
        /// Dispatches on the medium. Every medium except Samtaleterminal first runs job handling,
        /// and the medium-specific save runs only for child registrations, meaning those that are
        /// not CB or CA. Returns regTime formatted with the web time format when returnerOnlineSvar
        /// is set. Only web, mobile and external-system handling set regTime; otherwise
        /// it stays at the minimum date.
        /// </summary>
        internal string LagreRegistrering(RegistreringCargo cargo, bool returnerOnlineSvar, RegistreringTypeMediumEnum registreringsMedium, bool leggTilInnRegistrering, bool enableAutoAddRegistrations, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, returnerOnlineSvar, registreringsMedium, leggTilInnRegistrering, transaction });
            string retStr = "";
            var regTime = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            var oppsettService = new OppsettService();
            var employeeService = new EmployeeService();

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var indataService = new InndataService();
                var oppmoeteService = new OppmoeteService();
                Calmeria.Cargo.Ansatt.EmployeePositionCargo pc = employeeService.GetEmployeePositionCargo(cargo.PositionId, t);

                // Overtime registrations of type B6 are refused before any saving when their code
                // is not a registered overtime code.
                if (cargo.RegistrationType == "B6" && !IsValidOvertimeCode(cargo.PositionId, cargo.RegistrationOvertimeCode, t))
                {
                    throw new InvalidOvertimeCodeException(WinTid.OvertimeCodeDoesNotExistForUserTerminalMessage + " " + cargo.RegistrationOvertimeCode);
                }

                // CB and CA registrations only go through job handling and are never saved as
                // ordinary registrations here.
                bool isChildRegistration = !CbOrCaRegistration(cargo);

                switch (registreringsMedium)
                {
                    case RegistreringTypeMediumEnum.WebOnline:
                    case RegistreringTypeMediumEnum.Mobile:
                        HandleJobRegistrations(cargo, pc, t);

                        if (isChildRegistration)
                        {
                            HandleOnlineWebRegistration(cargo, t, pc, registreringsMedium, oppsettService, leggTilInnRegistrering, out regTime,
                                                        indataService, oppmoeteService);
                        }

                        break;

                    case RegistreringTypeMediumEnum.Terminal:
                        HandleJobRegistrations(cargo, pc, t);

                        if (isChildRegistration)
                        {
                            HandleTerminalRegistration(cargo, pc, registreringsMedium, oppmoeteService, oppsettService,  enableAutoAddRegistrations, t);
                        }

                        break;

                    case RegistreringTypeMediumEnum.Korreksjon:
                        HandleJobRegistrations(cargo, pc, t);

                        if (isChildRegistration)
                        {
                            HandleKorreksjon(cargo, t, pc, registreringsMedium);
                        }

                        break;

                    // Samtaleterminal skips job handling and saves the cargo directly, with no
                    // further validation.
                    case RegistreringTypeMediumEnum.Samtaleterminal:
                        if (isChildRegistration)
                        {
                            _registreringSqlDb.LagreRegistrering(cargo, t);
                        }

                        break;

                    // Tidsparing and System are valid enum values but always throw here.
                    case RegistreringTypeMediumEnum.Tidsparing:
                    case RegistreringTypeMediumEnum.System:
                        throw new WinTidApplicationException("Det er ikke implementert kode for dette registreringsmediet: Type=" + registreringsMedium.ToString());

                    case RegistreringTypeMediumEnum.EksterntSystem:
                        HandleJobRegistrations(cargo, pc, t);

                        if (isChildRegistration)
                        {
                            cargo = HandleEksternSystemRegistrering(cargo, t, registreringsMedium,
                                                                    leggTilInnRegistrering, indataService,
                                                                    oppmoeteService, out regTime);

                        }

                        break;

                    default:
                        throw new ValidationException("Ugyldig registreringstypemedium: Type=" + registreringsMedium.ToString());
                }
            }
            catch (RegistrationInCoreTimeException e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av registreringen til ansatt. Ansattnr: " + cargo.PositionId, e);
                if (transaction == null)
                    t.Abort();

                throw;
            }
            catch (RegistrationException e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av registreringen til ansatt. Ansattnr: " + cargo.PositionId, e);
                if (transaction == null)
                    t.Abort();

                throw;
            }
            catch (AbsenceCheckException)
            {
                if (transaction == null)
                    t.Abort();

                throw;
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av registreringen til ansatt. Ansattnr: " + cargo.PositionId, e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            if (returnerOnlineSvar)
            {
                retStr = regTime.ToString(WebApplikasjonsInnstillinger.GetInstance().TidFormat);
            }

            Log.TraceExit(retStr);
            return retStr;
        }

        public bool IsValidOvertimeCode(long ansattNr, int overTimeCode)
        {
            return IsValidOvertimeCode(ansattNr, overTimeCode, null);
        }

        /// <summary>
        /// A code is valid when it exists among the overtime codes. ansattNr plays no part in the
        /// check.
        /// </summary>
        internal bool IsValidOvertimeCode(long ansattNr, int overTimeCode, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, overTimeCode, transaction });
            bool valid;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var overtimeCodes = _grunndataService.ListKoder(KodeTypeEnum.Overtidskode, t);
                valid = overtimeCodes.ContainsKey(overTimeCode);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(valid);
            return valid;
        }

        /// <summary>
        /// Registrerer utstempling/innstempling på avsluttJobb for meldingsType S med nye felter
        /// og innstempling på nyJobbnr for meldingstypene SJ, SE, SED og SU
        /// </summary>
        /// <param name="cargo"></param>
        /// <param name="positionCargo"></param>
        public void ByttAvsluttJobb(RegistreringCargo cargo, EmployeePositionCargo positionCargo)
        {
            ByttAvsluttJobb(cargo, positionCargo, null);
        }

        /// <summary>
        /// Registrerer utstempling/innstempling på avsluttJobb for meldingsType S med nye felter
        /// og innstempling på nyJobbnr for meldingstypene SJ, SE, SED og SU
        /// </summary>
        /// <param name="cargo"></param>
        /// <param name="transaction"></param>
        /// <param name="positionCargo"></param>
        internal void ByttAvsluttJobb(RegistreringCargo cargo, EmployeePositionCargo positionCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, positionCargo, transaction });

            // Without the right to finish jobs, a RegistrationException is thrown and nothing is
            // opened.
            if (positionCargo.CanFinishJob)
            {
                var t = DataHelper.GetTransactionObject(transaction);
                // On failure an owned transaction is aborted before it is finalized.
                try
                {
                    var jobbService = new JobbService();

                    // A job id of 0 means no job was given. The job is then looked up from the P
                    // fields, or created.
                    if (cargo.RegistrationJobId == 0) // If it cannot be determined whether a firstJobId has been given or not.
                    {
                        cargo.RegistrationJobId = jobbService.GetJobNrOrCreateJobByPFields(cargo, true, t);
                    }

                    JobbCargo jobb = jobbService.HentJobb(cargo.RegistrationJobId, t);
                    // Every stored job status, planned through expired, leads to finishing the
                    // current job and switching. Any other value leaves the method without
                    // registering anything.
                    switch ((JobbStatusEnum)jobb.Status)
                    {
                        case JobbStatusEnum.Planlagt:
                        case JobbStatusEnum.Arbeid:
                        case JobbStatusEnum.Ferdig:
                        case JobbStatusEnum.TotaltFerdige:
                        case JobbStatusEnum.Utgaatt:
                        case JobbStatusEnum.Stoppet:
                            var lastJobRegistredForEmployee = GetLastJobRegisteredForEmployee(cargo.PositionId, cargo.RegistrationDateAndTime, cargo.Sekvensnummer, t);
                            // There must be an earlier job registration for this employee before
                            // this stamp. Otherwise the method throws instead of finishing
                            // anything.
                            if (lastJobRegistredForEmployee != null)
                                AvsluttJobb(cargo, positionCargo, t);
                            else
                                throw new WinTidApplicationException("Previous job cargo not found");

                            // The job id is set again after AvsluttJobb, in case that call changed
                            // the cargo, so that ByttJobb stamps into the looked-up job.
                            cargo.RegistrationJobId = jobb.Nr;
                            ByttJobb(cargo, t);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceCatch(ex);
                    if (transaction == null)
                        t.Abort();
                    throw;
                }
                finally
                {
                    if (transaction == null)
                        t.FinalizeTransaction();
                }
            }
            else
            {
                throw new RegistrationException("No rights to end job for this employee");
            }

            Log.TraceExit();
        }

        public void AvsluttJobb(RegistreringCargo cargo, EmployeePositionCargo positionCargo)
        {
            AvsluttJobb(cargo, positionCargo, null);
        }
    }
}
