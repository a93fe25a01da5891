/*
 * Keeps the overtime code on a position's clock entries in line with the attendance-type B6
 * entries around them whenever an entry is registered, corrected or deleted. The entry point picks
 * a path by registration medium. Live media either give the incoming entry a code taken from an
 * earlier B6, or spread a B6's code over earlier entries. The correction medium dispatches to add,
 * change and delete handlers that load the entries after and before the entry's time and correct
 * them. A change runs as a delete of the old values followed by an add of the new ones. ScenarioA,
 * ScenarioB and ScenarioC do the actual copying and saving, and all database calls share one
 * transaction.
 */
using System;
using Calmeria.Service;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using System.Collections.Generic;
using SupportLibrary.Logging;
using System.Linq;

namespace Calmeria.Service
{
    /// <summary>
    /// Holds no instance state: each method creates its own data-access and service objects per
    /// call, so one instance can serve repeated calls without setup or cleanup.
    /// </summary>
    public class OppmoeteService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(OppmoeteService));

        #region "Initialization"

        /// <summary>
        /// Only traces entry and exit; nothing needs to be initialised before the adjustment
        /// methods are called.
        /// </summary>
        public OppmoeteService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        #endregion

        /// <summary>
        /// Used for adjusting the registration after use of a overtime code of the type timerate
        /// </summary>
        /// <param name="cargo"></param>
        /// <param name="registreringsMedium"></param>
        /// <param name="korrigeringsType"></param>
        /// <returns></returns>
        public RegistreringCargo JusterRegistreringerPgaBrukAvOppmoeteKoder(RegistreringCargo cargo, RegistreringTypeMediumEnum registreringsMedium, KorrigeringsTypeEnum korrigeringsType)
        {
            // The null here is the transaction, so the five-argument method creates, finalizes or
            // aborts its own. The old values are also null along this path, and only the
            // EndretRegistrering branch reads them, so changed entries need the overload that
            // takes gammelCargo.
            return JusterRegistreringerPgaBrukAvOppmoeteKoder(cargo, registreringsMedium, korrigeringsType, null);
        }

        public RegistreringCargo JusterRegistreringerPgaBrukAvOppmoeteKoder(RegistreringCargo cargo, RegistreringCargo gammelCargo, RegistreringTypeMediumEnum registreringsMedium, KorrigeringsTypeEnum korrigeringsType)
        {
            // Runs without an outer transaction: the work is committed or aborted inside the
            // five-argument method before this call returns.
            return JusterRegistreringerPgaBrukAvOppmoeteKoder(cargo, gammelCargo, registreringsMedium, korrigeringsType, null);
        }

        internal RegistreringCargo JusterRegistreringerPgaBrukAvOppmoeteKoder(RegistreringCargo cargo, RegistreringTypeMediumEnum registreringsMedium, KorrigeringsTypeEnum korrigeringsType, ITransactionHelper transaction)
        {
            // For callers already holding a transaction, which is then left open for them; the old
            // values are null, as in the public three-argument form.
            return JusterRegistreringerPgaBrukAvOppmoeteKoder(cargo, null, registreringsMedium, korrigeringsType, transaction);
        }
        /// <summary>
        /// Bruke av denne metoden er basert på reglene som er satt for oppmøteregistrering (avspasering, fravær inn og fravær ut)
        /// </summary>
        /// <param name="cargo"> Nye verdier som gjelder for denne registreringen/korrigeringen</param>
        /// <param name="gammelCargo"> Gammle/orginale verdier som gjelder for denne registreringen/korrigeringen</param>
        /// <param name="registreringsMedium"> Medium som ble brukt ved denne registreringen/korrigeringen</param>
        /// <param name="korrigeringsType"> Selve typen som ble brukt for denne korrigeringen</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal RegistreringCargo JusterRegistreringerPgaBrukAvOppmoeteKoder(RegistreringCargo cargo, RegistreringCargo gammelCargo, RegistreringTypeMediumEnum registreringsMedium, KorrigeringsTypeEnum korrigeringsType, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, gammelCargo, registreringsMedium, korrigeringsType, transaction });

            OppmoeteSqlDB oppmoeteDal = new OppmoeteSqlDB();
            RegistreringService registreringsService = new RegistreringService();
            // When transaction is null a new one is obtained and this method owns it: it aborts it
            // on failure and finalizes it in the finally block. A caller's transaction is neither
            // aborted nor finalized here, so the caller must finish it.
            ITransactionHelper thisTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Live clock media (web, terminal, external system, mobile) only pull a code
                // onto the new entry or push it out; the korreksjon medium also repairs
                // neighbouring entries after add, change or delete.
                switch (registreringsMedium)
                {
                    case RegistreringTypeMediumEnum.WebOnline:
                    case RegistreringTypeMediumEnum.Terminal:
                    case RegistreringTypeMediumEnum.EksterntSystem:
                    case RegistreringTypeMediumEnum.Mobile:
                        // On live media B1 and B4 entries are left untouched; every other type is
                        // adjusted.
                        if (cargo.RegistrationType != "B1" && cargo.RegistrationType != "B4")
                        {
                            RegistreringsListe registreringsListe;

                            // A B6 entry pushes its own code onto earlier entries through
                            // ScenarioB; any other type instead takes its code from an earlier B6
                            // through ScenarioA. Both branches load the same list first.
                            if (cargo.RegistrationType == "B6")
                            {
                                // Earlier entries for the position come from the data layer; when
                                // it returns none, the fallback takes all entries up to this date
                                // instead.
                                registreringsListe = oppmoeteDal.ListRegistreringerBakoverTilOgMedInn_FravaerInn(cargo.PositionId, cargo.RegistrationDateAndTime, thisTransaction);
                                if (registreringsListe.Count == 0)
                                {
                                    registreringsListe = registreringsService.ListRegistreringerTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, thisTransaction);
                                }
                                // ScenarioB acts only if this B6's own code is of attendance type.
                                // On web and terminal it stores new clock entries, while external
                                // system and mobile get corrections.
                                ScenarioB(cargo, registreringsListe, registreringsMedium, thisTransaction);
                            }
                            else
                            {
                                registreringsListe = oppmoeteDal.ListRegistreringerBakoverTilOgMedInn_FravaerInn(cargo.PositionId, cargo.RegistrationDateAndTime, thisTransaction);
                                if (registreringsListe.Count == 0)
                                {
                                    registreringsListe = registreringsService.ListRegistreringerTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, thisTransaction);
                                }
                                // ScenarioA scans from key 1 upwards and copies the code of the
                                // first attendance-type B6 onto cargo. Example: keys 1 B2, 2 B6
                                // with attendance-type code 7, 3 B6 with attendance-type code 9
                                // give cargo code 7. With no such B6 the cargo keeps its code.
                                cargo = ScenarioA(cargo, registreringsListe, thisTransaction);
                            }
                        }

                        break;
                    // The correction medium repairs neighbouring entries on both sides of the
                    // corrected time, not only the entry itself.
                    case RegistreringTypeMediumEnum.Korreksjon:
                        switch (korrigeringsType)
                        {
                            case KorrigeringsTypeEnum.NyRegistrering:
                                cargo = OppmoteKorreksjonTypeNyRegistrering(cargo, registreringsMedium, false, thisTransaction);
                                break;
                            case KorrigeringsTypeEnum.EndretRegistrering:
                                // Hands gammelCargo to the delete handler, so it must carry the
                                // old values; the overloads without it pass null.
                                cargo = OppmoteKorreksjonTypeEndretRegistrering(cargo, gammelCargo, registreringsMedium, thisTransaction);
                                break;
                            case KorrigeringsTypeEnum.SlettetRegistrering:
                                OppmoteKorreksjonTypeSlettRegistrering(cargo, thisTransaction);
                                break;
                            // These two correction types are logged and thrown here; the outer
                            // catch logs them again and aborts the transaction if this method owns
                            // it.
                            case KorrigeringsTypeEnum.endretTilKorToSluttid:
                            case KorrigeringsTypeEnum.endretKorrigertTileKorToSluttid:
                                NotImplementedException ex = new NotImplementedException("Code for this correction type is not implemented: Type=" + korrigeringsType.ToString());
                                Log.TraceCatch(ex);
                                throw ex;
                            // Any correction type not listed above is reported as a
                            // ValidationException.
                            default:
                                ValidationException validationException = new ValidationException("Selected correction type does not exist." + korrigeringsType.ToString());
                                Log.TraceCatch(validationException);
                                throw validationException;
                        }
                        break;
                    // These media are rejected; unlike the correction-type cases they are logged
                    // only by the outer catch.
                    case RegistreringTypeMediumEnum.ponstidwfKlokke:
                    case RegistreringTypeMediumEnum.manboxApp:
                        throw new WinTidApplicationException("Code for this registration medium is not implemented: Type=" + registreringsMedium.ToString());
                    default:
                        throw new ValidationException("Invalid registration type medium: Type=" + registreringsMedium.ToString());
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the exceptions thrown by the switch above, is logged
                // with the entry's sequence number before being rethrown.
                Log.TraceCatch("An error occurred while adjusting registration for use of overtime codes of the type attendance. Sequence number for registration:" + cargo.Sekvensnummer.ToString(), ex);

                // Only a transaction created by this method is aborted; abort runs here, before
                // the finally block finalizes it.
                if (transaction == null)
                {
                    thisTransaction.Abort();
                }

                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
            finally
            {
                // Runs after success and after an abort alike, and only for a transaction this
                // method created.
                if (transaction == null)
                {
                    thisTransaction.FinalizeTransaction();
                }
            }

            Log.TraceExit(cargo);
            // Returns the cargo, whose overtime code may have been replaced by ScenarioA on the
            // live-media and add paths.
            return cargo;
        }

        /// <summary>
        /// A change is a delete of the old values followed by an add of the new ones. The delete
        /// runs first so the neighbours around the old time are repaired. The add then passes true,
        /// so its lookups leave out this entry's own sequence number and the entry is not counted
        /// among its own neighbours.
        /// </summary>
        private RegistreringCargo OppmoteKorreksjonTypeEndretRegistrering(RegistreringCargo nyCargo, RegistreringCargo gammelCargo, RegistreringTypeMediumEnum registreringsMedium, ITransactionHelper transaction)
        {
            OppmoteKorreksjonTypeSlettRegistrering(gammelCargo, transaction);
            nyCargo = OppmoteKorreksjonTypeNyRegistrering(nyCargo, registreringsMedium, true, transaction);

            return nyCargo;
        }

        /// <summary>
        /// Repairs the neighbours of a deleted entry. For B1, B4, B2 and B5 the code comes from an
        /// attendance-type B6 found after the entry, or failing that before it. A deleted
        /// attendance-type B6 hands its neighbours the code of another attendance-type B6. The
        /// listed F, C and KS types change nothing, and any other type throws.
        /// </summary>
        private void OppmoteKorreksjonTypeSlettRegistrering(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            OppmoeteSqlDB oppmoeteDal = new OppmoeteSqlDB();
            GrunndataService grunndataService = new GrunndataService();
            RegistreringService registreringsService = new RegistreringService();

            int forrigeStempelKode;
            long sekvensnummer;
            int index;
            bool fantStempelkode;
            RegistreringsListe registreringerFremover;
            RegistreringsListe registreringerBakover;

            string registrationType = cargo.RegistrationType;
            switch (registrationType)
            {
                case "B1":
                case "B4":
                case "B2":
                case "B5":
                    // Later entries come from the data layer; when it returns none, the fallback
                    // takes all entries from this date onwards.
                    registreringerFremover = oppmoeteDal.ListRegistreringerFremoverTilOgMedInn_Ut_FravaerInnUt(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                    if (registreringerFremover.Count == 0)
                    {
                        registreringerFremover = registreringsService.ListRegistreringerFraDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                    }

                    // Henter ut den registreringen som har dato- og tidsdelen litt før den som skal slett
                    registreringerBakover = oppmoeteDal.ListRegistreringerBakoverTilOgMedInnUt_FravaerInnUt(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                    // The fallback list covers all entries up to the date; the same-date filter
                    // below then applies to whichever list was loaded.
                    if (registreringerBakover.Count == 0)
                    {
                        registreringerBakover = registreringsService.ListRegistreringerTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                    }

                    //NOTE: En registrering kan tilhøre dagen før den som man har kommet til
                    //      (gjelder når en person kommer inn til og med 04:00 da skal vedkommende tilhøre den forrige dagen).
                    //      Derfor sammenlignes dato slik at man er sikker på at man får hentet ut de rette
                    //      registreringene som man trenger for å gjøre flere korrigeringer.
                    RegistreringsListe registreringerSammeDato = new RegistreringsListe();
                    // Only the backward list is filtered by Dato; the forward list is used as
                    // loaded.
                    foreach (KeyValuePair<int, RegistreringCargo> registrering in registreringerBakover.Where(r => r.Value.Dato == cargo.Dato))
                    {
                        registreringerSammeDato.Add(registrering);
                    }
                    registreringerBakover = registreringerSammeDato;

                    // -1 marks that no code has been found yet; these two variables are reset
                    // before each search in this method.
                    fantStempelkode = false;
                    forrigeStempelKode = -1;

                    // Scans from the highest key down and stops at the first B6 whose code is of
                    // attendance type, so the highest-keyed match wins.
                    for (index = registreringerFremover.Count; !fantStempelkode && index >= 1; --index)
                    {
                        RegistreringCargo nyCargo = registreringerFremover[index];

                        // An entry qualifies only if it is a B6 and HentOvertidskode on its code,
                        // within the same transaction, equals OvertidskodeTypeEnum.Oppmote's
                        // GetHashCode; every search in this file uses this same test.
                        if (nyCargo.RegistrationType == "B6" &&
                            grunndataService.HentOvertidskode(nyCargo.RegistrationOvertimeCode, transaction) == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                        {
                            fantStempelkode = true;
                            forrigeStempelKode = nyCargo.RegistrationOvertimeCode;
                        }
                    }
                    // Korrigerer alle andre registreringer til å bruke den stempelkoden før sletteregistreringen
                    if (fantStempelkode)
                    {
                        // The code found after the deleted entry is given to the same-date entries
                        // before it; ScenarioC skips entries that already carry it.
                        ScenarioC(forrigeStempelKode, registreringerBakover, transaction);
                    }
                    else
                    {
                        // Reached only when the forward list held no attendance-type B6, so the
                        // search starts again with the flag false.
                        for (index = registreringerBakover.Count; !fantStempelkode && index >= 1; --index)
                        {
                            RegistreringCargo nyCargo = registreringerBakover[index];

                            if (nyCargo.RegistrationType == "B6" &&
                                grunndataService.HentOvertidskode(nyCargo.RegistrationOvertimeCode, transaction) == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                            {
                                fantStempelkode = true;
                                forrigeStempelKode = nyCargo.RegistrationOvertimeCode;
                            }
                        }
                        if (fantStempelkode)
                        {
                            // Keeps only the forward entries that come before the first B1 or B4;
                            // that entry and every one after it are removed. If the list holds no
                            // B1 or B4, it stays unchanged. Example: keys 1 B2, 2 B5, 3 B1, 4 B2
                            // leave keys 1 and 2. ReNumerer is called after all removals, before
                            // ScenarioC walks keys 1 to Count.
                            if (registreringerFremover.Count > 0)
                            {
                                int antall = registreringerFremover.Count;
                                bool endretFoersteInn = false;
                                // antall is taken before the loop, so the removals do not shorten
                                // the range of keys visited.
                                for (int i = 1; i <= antall; ++i)
                                {
                                    RegistreringCargo nyCargo = registreringerFremover[i];
                                    if (endretFoersteInn)
                                    {
                                        registreringerFremover.Remove(i);
                                    }
                                    else if (nyCargo.RegistrationType == "B1" || nyCargo.RegistrationType == "B4")
                                    {
                                        registreringerFremover.Remove(i);
                                        endretFoersteInn = true;
                                    }
                                }
                                registreringerFremover.ReNumerer();
                            }
                            // The code of the earlier B6 is pushed onto the forward entries that
                            // remain after the trim.
                            ScenarioC(forrigeStempelKode, registreringerFremover, transaction);
                        }
                    }

                    break;
                case "B6":
                    // Deleting a B6 matters only if its own code is of attendance type; otherwise
                    // no neighbour is corrected.
                    if (grunndataService.HentOvertidskode(cargo.RegistrationOvertimeCode, transaction) == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                    {
                        registreringerFremover = oppmoeteDal.ListRegistreringerFremoverTilOgMedUt_FravaerUt(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                        if (registreringerFremover.Count == 0)
                        {
                            registreringerFremover = registreringsService.ListRegistreringerFraDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                        }
                        registreringerBakover = oppmoeteDal.ListRegistreringerBakoverTilOgMedInn_FravaerInn(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                        if (registreringerBakover.Count == 0)
                        {
                            registreringerBakover = registreringsService.ListRegistreringerTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                        }

                        fantStempelkode = false;
                        forrigeStempelKode = -1;
                        // The deleted B6's own sequence number is excluded from both searches, so
                        // it cannot supply its own code.
                        sekvensnummer = cargo.Sekvensnummer;
                        for (index = registreringerFremover.Count; !fantStempelkode && index >= 1; --index)
                        {
                            RegistreringCargo nyCargo = registreringerFremover[index];
                            if (nyCargo.RegistrationType == "B6" &&
                                nyCargo.Sekvensnummer != sekvensnummer &&
                                grunndataService.HentOvertidskode(nyCargo.RegistrationOvertimeCode, transaction) == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                            {
                                fantStempelkode = true;
                                forrigeStempelKode = nyCargo.RegistrationOvertimeCode;
                            }
                        }
                        // Runs only if the forward search found nothing: once a code is found, the
                        // loop condition is false from the start.
                        for (index = registreringerBakover.Count; !fantStempelkode && index >= 1; --index)
                        {
                            RegistreringCargo nyCargo = registreringerBakover[index];
                            if (nyCargo.RegistrationType == "B6" &&
                                nyCargo.Sekvensnummer != sekvensnummer &&
                                grunndataService.HentOvertidskode(nyCargo.RegistrationOvertimeCode, transaction) == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                            {
                                fantStempelkode = true;
                                forrigeStempelKode = nyCargo.RegistrationOvertimeCode;
                            }
                        }
                        // Both sides are corrected with the same code. If no other attendance-type
                        // B6 was found, the -1 start value is what ScenarioC writes onto every
                        // non-B6 entry whose code differs from it.
                        ScenarioC(forrigeStempelKode, registreringerFremover, transaction);
                        ScenarioC(forrigeStempelKode, registreringerBakover, transaction);
                    }

                    break;
                // Deleting one of these types changes no neighbour; the case only ends the switch.
                case "FE":
                case "FD":
                case "FB":
                case "CB":
                case "FG":
                case "FH":
                case "FC":
                case "FA":
                case "CA":
                case "KS":
                    break;
                default:
                    WinTidApplicationException dbCode = new WinTidApplicationException("Selected registration type does not exist: " + cargo.RegistrationType);
                    Log.TraceCatch(dbCode);
                    throw dbCode;
            }
        }

        /// <summary>
        /// Applies the code rules to an entry added through correction. It loads the entries after
        /// and before the new time. Then it either lets the entry take a code from a neighbouring
        /// B6 or, for a B6, spreads its code onto the neighbours. When called from a change, both
        /// lookups and their fallbacks leave out the entry's own sequence number. It returns the
        /// object it was given, with any code ScenarioA set on it.
        /// </summary>
        private RegistreringCargo OppmoteKorreksjonTypeNyRegistrering(RegistreringCargo cargo,
            RegistreringTypeMediumEnum registreringsMedium,
            bool kalletFraOppmoteKorreksjonTypeEndretRegistrering,
            ITransactionHelper transaction)
        {
            RegistreringService registreringsService = new RegistreringService();

            RegistreringsListe registreringerFremover;
            RegistreringsListe registreringerBakover;
            OppmoeteSqlDB oppmoeteDal = new OppmoeteSqlDB();
            GrunndataService grunndataService = new GrunndataService();

            if (kalletFraOppmoteKorreksjonTypeEndretRegistrering)
            {
                // These lookups exclude the sequence number in the data layer. The date fallbacks
                // drop it afterwards with RemoveCargoMedSekvensnummer, so both sources leave the
                // entry out.
                registreringerFremover = oppmoeteDal.ListRegistreringerFremoverTilOgMedUt_FravaerUtUntattSekvensnummer(cargo.PositionId, cargo.RegistrationDateAndTime, cargo.Sekvensnummer, transaction);
                if (registreringerFremover.Count == 0)
                {
                    registreringerFremover = registreringsService.ListRegistreringerFraDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                    registreringerFremover.RemoveCargoMedSekvensnummer(cargo.Sekvensnummer);
                }

                registreringerBakover = oppmoeteDal.ListRegistreringerBakoverTilOgMedInn_FravaerInnUntattSekvensnummer(cargo.PositionId, cargo.RegistrationDateAndTime, cargo.Sekvensnummer, transaction);
                if (registreringerBakover.Count == 0)
                {
                    registreringerBakover = registreringsService.ListRegistreringerTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                    registreringerBakover.RemoveCargoMedSekvensnummer(cargo.Sekvensnummer);
                }
            }
            else
            {
                // A plain add uses the same lookups as the delete of a B6, with no sequence number
                // excluded.
                registreringerFremover = oppmoeteDal.ListRegistreringerFremoverTilOgMedUt_FravaerUt(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                if (registreringerFremover.Count == 0)
                {
                    registreringerFremover = registreringsService.ListRegistreringerFraDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                }

                registreringerBakover = oppmoeteDal.ListRegistreringerBakoverTilOgMedInn_FravaerInn(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                if (registreringerBakover.Count == 0)
                {
                    registreringerBakover = registreringsService.ListRegistreringerTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                }
            }

            // Starts at -1 and keeps that value for ScenarioC whenever a search finds no
            // attendance-type B6.
            int forrigeStempelKode = -1;
            bool fantStempelkode;
            int index;
            string registrationType = cargo.RegistrationType;

            switch (registrationType)
            {
                case "B1":
                case "B4":
                    // ScenarioA changes cargo itself, so its return value is not needed. These
                    // types take their code from the first attendance-type B6 after the new entry.
                    ScenarioA(cargo, registreringerFremover, transaction);
                    fantStempelkode = false;
                    forrigeStempelKode = -1;
                    // The earlier entries then get the code of the highest-keyed attendance-type
                    // B6 before the new entry, or -1 when there is none.
                    for (index = registreringerBakover.Count; !fantStempelkode && index >= 1; --index)
                    {
                        RegistreringCargo nyCargo = registreringerBakover[index];
                        if (nyCargo.RegistrationType == "B6" &&
                            grunndataService.HentOvertidskode(nyCargo.RegistrationOvertimeCode, transaction) == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                        {
                            fantStempelkode = true;
                            forrigeStempelKode = nyCargo.RegistrationOvertimeCode;
                        }
                    }
                    ScenarioC(forrigeStempelKode, registreringerBakover, transaction);
                    break;
                case "B2":
                case "B5":
                    // B2 and B5 take their own code from the earlier side instead of the later
                    // one.
                    ScenarioA(cargo, registreringerBakover, transaction);
                    fantStempelkode = false;
                    forrigeStempelKode = -1;
                    for (index = registreringerBakover.Count; !fantStempelkode && index >= 1; --index)
                    {
                        RegistreringCargo nyCargo = registreringerBakover[index];
                        if (nyCargo.RegistrationType == "B6" &&
                            grunndataService.HentOvertidskode(nyCargo.RegistrationOvertimeCode, transaction) == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                        {
                            fantStempelkode = true;
                            forrigeStempelKode = nyCargo.RegistrationOvertimeCode;
                        }
                    }
                    // Each side is corrected only from a B6 found on that same side; the flag and
                    // code are reset before the forward search so the two results stay separate.
                    ScenarioC(forrigeStempelKode, registreringerBakover, transaction);
                    fantStempelkode = false;
                    forrigeStempelKode = -1;
                    for (index = registreringerFremover.Count; !fantStempelkode && index >= 1; --index)
                    {
                        RegistreringCargo nyCargo = registreringerFremover[index];
                        if (nyCargo.RegistrationType == "B6" &&
                            grunndataService.HentOvertidskode(nyCargo.RegistrationOvertimeCode, transaction) == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                        {
                            fantStempelkode = true;
                            forrigeStempelKode = nyCargo.RegistrationOvertimeCode;
                        }
                    }
                    ScenarioC(forrigeStempelKode, registreringerFremover, transaction);
                    break;
                case "B6":
                    // The same trim as in the delete handler: only forward entries before the
                    // first B1 or B4 receive this B6's code. Example: keys 1 B2, 2 B4, 3 B5 leave
                    // only key 1.
                    if (registreringerFremover.Count > 0)
                    {
                        int antall = registreringerFremover.Count;
                        bool endretFoersteInn = false;
                        for (int i = 1; i <= antall; ++i)
                        {
                            RegistreringCargo tempCargo = registreringerFremover[i];
                            if (endretFoersteInn)
                            {
                                registreringerFremover.Remove(i);
                            }
                            else if (tempCargo.RegistrationType == "B1" || tempCargo.RegistrationType == "B4")
                            {
                                registreringerFremover.Remove(i);
                                endretFoersteInn = true;
                            }
                        }
                        registreringerFremover.ReNumerer();
                    }
                    // ScenarioB does nothing unless this B6's code is of attendance type. With
                    // Korreksjon as medium it saves corrections, not new clock entries.
                    ScenarioB(cargo, registreringerBakover, registreringsMedium, transaction);
                    ScenarioB(cargo, registreringerFremover, registreringsMedium, transaction);
                    break;
                case "FE":
                case "FD":
                case "FB":
                case "CB":
                case "FG":
                case "FH":
                case "FC":
                case "FA":
                case "CA":
                case "KS":
                    // Both sides are scanned. If each side holds an attendance-type B6, the
                    // forward one's code is kept, because the second call runs last and overwrites
                    // the first.
                    ScenarioA(cargo, registreringerBakover, transaction);
                    ScenarioA(cargo, registreringerFremover, transaction);
                    break;
                default:
                    WinTidApplicationException dbCode = new WinTidApplicationException("Valgt registreringtype finnes ikke: " + cargo.RegistrationType);
                    Log.TraceCatch(dbCode);
                    throw dbCode;
            }

            return cargo;
        }

        /// <summary>
        /// Bruker scenario ved fritid uttak 100%
        /// Tester om registreringen skal ha stilling eller ikke.(Men skal liksom ikke være type B1).
        /// </summary>
        /// <param name="cargo"></param>
        private RegistreringCargo ScenarioA(RegistreringCargo cargo, RegistreringsListe liste, ITransactionHelper transaction)
        {
            GrunndataService grunndataService = new GrunndataService();

            bool fantStempelkode = false;
            // Walks keys 1 to Count and stops at the first B6 whose code is of attendance type,
            // copying that code onto cargo. An empty list, or one with no such B6, leaves cargo
            // unchanged. The caller's object is changed in place and also returned.
            for (int i = liste.Count, j = 1; !fantStempelkode && j <= i; ++j)
            {
                RegistreringCargo nyCargo = liste[j];
                if (nyCargo.RegistrationType == "B6")
                {
                    int kode = grunndataService.HentOvertidskode(nyCargo.RegistrationOvertimeCode, transaction);
                    if (kode == OvertidskodeTypeEnum.Oppmote.GetHashCode())
                    {
                        fantStempelkode = true;
                        cargo.RegistrationOvertimeCode = nyCargo.RegistrationOvertimeCode;
                    }
                }
            }

            return cargo;
        }

        /// <summary>
        /// For å sikre at casen kommer med når man lager registreringer som har 0 i varighet siden de begynner med en registrering som ikke har type timerate, 
        /// men har en registreringsstempel kode som er av typen timerate
        /// </summary>
        /// <param name="cargo"></param>
        /// <param name="liste"></param>
        /// <param name="registreringsMedium"></param>
        private void ScenarioB(RegistreringCargo cargo, RegistreringsListe liste, RegistreringTypeMediumEnum registreringsMedium, ITransactionHelper transaction)
        {
            RegistreringService registreringsService = new RegistreringService();
            KorreksjonService korreksjonsService = new KorreksjonService();
            GrunndataService grunndataService = new GrunndataService();

            // The given entry's own code must be of attendance type, otherwise the list is left
            // alone.
            int kode = grunndataService.HentOvertidskode(cargo.RegistrationOvertimeCode, transaction);
            if (kode == OvertidskodeTypeEnum.Oppmote.GetHashCode())
            {
                // Every non-B6 entry is rewritten, even one that already carries the code;
                // ScenarioC, by contrast, skips those. B6 entries are never touched.
                for (int i = liste.Count, j = 1; j <= i; ++j)
                {
                    RegistreringCargo nyCargo = liste[j];
                    if (nyCargo.RegistrationType != "B6")
                    {
                        // The change is made on a clone, so the listed entry keeps its original
                        // values; the correction branch passes both versions to LagreKorreksjon.
                        RegistreringCargo tempCargo = nyCargo.Clone();
                        tempCargo.IsDatoSet = true;
                        tempCargo.RegistrationOvertimeCode = cargo.RegistrationOvertimeCode;
                        // On web and terminal the change is stored as a fresh clock entry with
                        // fixed terminal and user values; on all other media it is logged as a
                        // correction against the original entry.
                        if (registreringsMedium == RegistreringTypeMediumEnum.WebOnline)
                        {
                            // Web changes are also saved with the Terminal medium; only the
                            // terminal and user values set here tell them apart from terminal
                            // ones.
                            tempCargo.Terminal = "XW";
                            tempCargo.UserId = "wtweb";

                            //Kalle pa med fast false, false, true da dette er en innstempling av oppmoete/fravaer som kun skal benyttes innenfor aktivt tidsbruk
                            registreringsService.LagreRegistrering(tempCargo, false, RegistreringTypeMediumEnum.Terminal, false, true, transaction);
                        }
                        else if (registreringsMedium == RegistreringTypeMediumEnum.Terminal)
                        {
                            tempCargo.Terminal = "XS";
                            tempCargo.UserId = "wtTerminal";
                            //Kalle pa med fast false, false, true da dette er en innstempling av oppmoete/fravaer som kun skal benyttes innenfor aktivt tidsbruk
                            registreringsService.LagreRegistrering(tempCargo, false, RegistreringTypeMediumEnum.Terminal, false, true, transaction);
                        }

                        else
                        {
                            // Reached for external system, mobile and the correction medium, where
                            // the change is saved as an EndretRegistrering correction built from
                            // the clone and the listed entry.
                            korreksjonsService.LagreKorreksjon(
                                tempCargo,
                                nyCargo,
                                KorrigeringsTypeEnum.EndretRegistrering,
                                // Attendance/absence has also created this correction
                                Resources.WinTid.WinTid_AttendanceCreatedCorrection,
                                false,
                                transaction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every non-B6 entry in the list the code stempOtKode through a correction, skipping
        /// entries that already carry it so no correction is saved that changes nothing. Example:
        /// with stempOtKode 12, a B2 holding 12 and a B5 holding 9, only the B5 gets a correction.
        /// An empty list saves nothing.
        /// </summary>
        private void ScenarioC(int stempOtKode, RegistreringsListe liste, ITransactionHelper transaction)
        {
            KorreksjonService korreksjonsService = new KorreksjonService();

            for (int i = liste.Count, j = 1; j <= i; ++j)
            {
                RegistreringCargo nyCargo = liste[j];
                if (nyCargo.RegistrationType != "B6"
                     && stempOtKode != nyCargo.RegistrationOvertimeCode)
                {
                    // The clone carries the new code, while the unchanged original is passed
                    // alongside it to LagreKorreksjon.
                    RegistreringCargo tempCargo = nyCargo.Clone();
                    tempCargo.RegistrationOvertimeCode = stempOtKode;
                    korreksjonsService.LagreKorreksjon(
                        tempCargo,
                        nyCargo,
                        KorrigeringsTypeEnum.EndretRegistrering,
                        // Attendance/absence has also created this correction
                        Resources.WinTid.WinTid_AttendanceCreatedCorrection,
                        false,
                        transaction);
                }
            }
        }
    }
}
