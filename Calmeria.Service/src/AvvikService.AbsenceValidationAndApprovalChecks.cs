/*
 * Validates absence entries against days that are already approved before they are inserted,
 * edited or deleted. It also wraps the data-layer lookups for absences and sick leave in
 * transactions. ValiderAvvikCore fetches the employee's days through
 * RegistreringService.ListAnsattDato and passes them to the approval helpers further down, which
 * throw typed exceptions to stop the save. Most methods take an optional ITransactionHelper. When
 * the caller passes null, the method owns the transaction object it obtained: it aborts that
 * object on failure and finalizes it in finally. A caller's own transaction is left for the caller
 * to end. AnsattDatoListe is read from index 1 up to Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Service.Grunndata;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System.Runtime.CompilerServices;

namespace Calmeria.Service
{
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// For a save (sletteOperasjon false), the checks run in this order: the awaiting-sick
        /// length limit, then the approved-day checks for a new or an edited entry, then the
        /// overlap check, then the optional NOR absence check. For a delete, the only check is
        /// whether any day in nyCargo's range is approved. Each violation throws, and nothing is
        /// returned for it. The result is fs, which is null unless the NOR check ran.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ReturCargoFravaerSjekk ValiderAvvikCore(AnsattAvvikCargo nyCargo, AnsattAvvikCargo gmlCargo, bool sletteOperasjon, int firmaNr, ITransactionHelper transaction)
        {
            // If transaction is null, this method owns transaksjonsObj and must abort or finalize
            // it itself. The catch and finally blocks below do exactly that.
            ITransactionHelper transaksjonsObj = DataHelper.GetTransactionObject(transaction);
            AnsattDatoListe adl;
            var registreringService = new RegistreringService();
            var fravaersSjekkService = new FravaersSjekkService();
            // fs is set only by the NOR check near the end of the save branch. Deletes, and saves
            // with that setting off, return null.
            ReturCargoFravaerSjekk fs = null;
            AbsenceCheckCargo absenceCheckCargo = null;
            // wholePeriodChecked stops the AvvikVerdi check from querying the whole period a
            // second time after an AvvikNr change has already done so.
            bool wholePeriodChecked = false, isEgenmelding = false;
            var grunndataService = new GrunndataService();

            if (!sletteOperasjon)
            {
                try
                {
                    // temporaryToDate starts as the entry's end date. It is replaced by today when
                    // the entry is open-ended, so every query below has an upper bound. The
                    // exception messages report it as the end date.
                    DateTime temporaryToDate = nyCargo.TilDato;

                    // The entry counts as awaiting-sick when this system value parses to the
                    // entry's AvvikNr. int.Parse throws on a non-numeric value, and that exception
                    // goes to the general catch below.
                    string statusLegeerklaering = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.avventende_syk_kode,
                        transaksjonsObj);

                    if (statusLegeerklaering != null && int.Parse(statusLegeerklaering) == nyCargo.AvvikNr) isEgenmelding = true;

                    // The employer-period limit applies only to open-ended awaiting-sick entries.
                    // An entry with an end date skips it.
                    if (isEgenmelding && nyCargo.TilDato.IsWintidEmpty())
                    {

                        var firmaService = new FirmaService();
                        var firma = firmaService.HentFirma(firmaNr, transaksjonsObj);
                        // EgenRegel 2 loads the IA rule set and 1 loads the standard one. Any
                        // other value leaves absenceCheckCargo null, and the length check below is
                        // then skipped.
                        if (firma.EgenRegel == 2)
                        {
                            absenceCheckCargo = fravaersSjekkService.HentFravaersSjekk(FravaerKonstanter.CONST_IA_EGENMELDING, transaksjonsObj);
                        }
                        else if (firma.EgenRegel == 1)
                        {
                            absenceCheckCargo = fravaersSjekkService.HentFravaersSjekk(FravaerKonstanter.CONST_STANDARD_EGENMELDING, transaksjonsObj);
                        }

                        // Only the Days component counts, so partial days are ignored. For
                        // example, FraDato 1st and today the 17th gives 16, which passes when
                        // EmployerPeriod is 16. This check runs only when TilDato is empty, so the
                        // span is measured from FraDato up to today.
                        TimeSpan reportingPeriodLength = DateTime.Today - nyCargo.FraDato;
                        // Without a loaded rule there is no EmployerPeriod to compare against, so
                        // the null test turns the limit off rather than failing.
                        if (absenceCheckCargo != null && reportingPeriodLength.Days > absenceCheckCargo.EmployerPeriod)
                        {
                            throw new AwaitingSickExceeds16DaysException(
                                "Brukeren prøvde å legge inn avventende syk lengre en arbeidsgiverperioden: " +
                                nyCargo.AnsattNr + " fradato: " + nyCargo.FraDato + " tildato " + temporaryToDate);
                        }
                    }

                    // A null gmlCargo means a new entry. Only entries starting today or earlier
                    // are checked for approved days here. Entries starting later go straight to
                    // the overlap check.
                    if (gmlCargo == null)
                    {
                        if (nyCargo.FraDato.CompareTo(DateTime.Today) <= 0)
                        {
                            if (nyCargo.TilDato.IsWintidEmpty())
                            {
                                // An open-ended new entry is checked from its start up to today.
                                temporaryToDate = DateTime.Today;
                            }
                            adl = registreringService.ListAnsattDato(nyCargo.AnsattNr, nyCargo.FraDato, temporaryToDate, transaksjonsObj);
                            // Count > 0 short-circuits, so an empty list never reaches the
                            // approval scan.
                            if (adl.Count > 0 && CheckIfDaysInTheListAreApproved(adl))
                            {
                                throw new PeriodContainsApprovedDaysException(
                                    "Det er godkjente dager i perioden som forsøkes legges inn, ansattnr: " +
                                    nyCargo.AnsattNr + " fradato: " + nyCargo.FraDato + " tildato " + temporaryToDate);
                            }
                        }
                    }
                    else if (nyCargo.FraDato.CompareTo(DateTime.Today) < 0 || gmlCargo.FraDato.CompareTo(DateTime.Today) < 0)
                    {
                        //Aktuelt ved forlengelse av sykemelding ved at endring er skjedd før dagens dato
                        var dbToday = DataHelper.DateTime2dbDateTimeFormat(DateTime.Today);
                        // gmlDato is the old end date. If the old entry was open-ended, it falls
                        // back to the new start date. The to-date check below then covers the span
                        // from that start to the new end.
                        DateTime gmlDato = gmlCargo.TilDato.IsWintidEmpty() ? nyCargo.FraDato : gmlCargo.TilDato;
                        // dbToday is today in database date format. It is the end used for an
                        // open-ended new entry, and also the cut-off for the to-date check.
                        temporaryToDate = nyCargo.TilDato.IsWintidEmpty() ? dbToday : nyCargo.TilDato;
                        // When the start date moved, the days between the old and new start are
                        // listed in ascending order whatever the direction. For example, an old
                        // start on the 10th moved to the 5th lists the 5th to the 10th. That list
                        // is then checked for approvals at either end and in between.
                        if (nyCargo.FraDato.CompareTo(gmlCargo.FraDato) != 0)
                        {
                            adl = nyCargo.FraDato.CompareTo(gmlCargo.FraDato) < 0
                                ? registreringService.ListAnsattDato(nyCargo.AnsattNr, nyCargo.FraDato, gmlCargo.FraDato, transaksjonsObj)
                                : registreringService.ListAnsattDato(nyCargo.AnsattNr, gmlCargo.FraDato, nyCargo.FraDato, transaksjonsObj);

                            if (adl.Count > 0)
                            {
                                // The old start goes in as changeFromDate and the new start as
                                // changeToDate, so both ends of the shift are tested for approval.
                                CheckModifiedDateAgainstApproval(adl, gmlCargo.FraDato, nyCargo.FraDato);
                            }
                        }

                        // A changed end date is checked only if the old or the new end lies before
                        // today. Moves that stay entirely in the future are not limited.
                        if (nyCargo.TilDato.CompareTo(gmlCargo.TilDato) != 0)
                        {
                            if (gmlDato.CompareTo(dbToday) < 0 || temporaryToDate.CompareTo(dbToday) < 0)
                            {
                                // As with the start date, the range is put in ascending order
                                // before the days are listed.
                                adl = temporaryToDate.CompareTo(gmlDato) < 0
                                    ? registreringService.ListAnsattDato(nyCargo.AnsattNr, temporaryToDate, gmlDato, transaksjonsObj)
                                    : registreringService.ListAnsattDato(nyCargo.AnsattNr, gmlDato, temporaryToDate, transaksjonsObj);

                                if (adl.Count > 0)
                                {
                                    // isToDate is true when gmlDato equals the old start. That
                                    // happens when the old entry was open-ended and its start is
                                    // unchanged, or when the old entry was a single day. In that
                                    // mode only the new end is checked against the approved days.
                                    // Example: old entry from the 1st with no end, new end the
                                    // 10th, days 1 to 5 approved. The 10th is later than the 5th,
                                    // so the change passes.
                                    var isToDate = gmlDato == gmlCargo.FraDato;
                                    CheckModifiedDateAgainstApproval(adl, gmlDato, temporaryToDate, isToDate);
                                }
                            }
                        }

                        // A change of absence code affects every day of the new period, so the
                        // whole span from the new start to the new end must be free of approvals.
                        if (nyCargo.AvvikNr != gmlCargo.AvvikNr)
                        {
                            adl = registreringService.ListAnsattDato(nyCargo.AnsattNr, nyCargo.FraDato, temporaryToDate, transaksjonsObj);
                            if (adl.Count > 0 && CheckIfDaysInTheListAreApproved(adl))
                            {
                                throw new PeriodContainsApprovedDaysException(
                                    "Det er godkjente dager i perioden som forsøkes endres, ansattnr: " +
                                    nyCargo.AnsattNr + " fradato: " + nyCargo.FraDato + " tildato " + temporaryToDate);
                            }

                            wholePeriodChecked = true;
                        }

                        // AvvikVerdi is a floating value, so it counts as changed only when the
                        // difference exceeds 0.00001. The check is skipped when the code-change
                        // check above already covered the whole period.
                        if (Math.Abs(nyCargo.AvvikVerdi - gmlCargo.AvvikVerdi) > 0.00001 && !wholePeriodChecked)
                        {
                            adl = registreringService.ListAnsattDato(nyCargo.AnsattNr, nyCargo.FraDato, temporaryToDate, transaksjonsObj);
                            if (adl.Count > 0 && CheckIfDaysInTheListAreApproved(adl))
                            {
                                throw new PeriodContainsApprovedDaysException(
                                    "Det er godkjente dager i perioden som forsøkes endres, ansattnr: " +
                                    nyCargo.AnsattNr + " fradato: " + nyCargo.FraDato + " tildato " + temporaryToDate);
                            }
                        }
                    }

                    // Runs for both new and edited entries, but only after all the approval checks
                    // have passed. It receives both the new and the old cargo.
                    SjekkOverlappendeAnsattAvvik(nyCargo, gmlCargo, transaksjonsObj);

                    // The NOR absence check uses a separate FravaersSjekkService instance. If its
                    // result has AvbrytLagring set, the save is stopped with an exception that
                    // carries the result. Otherwise the result is returned to the caller.
                    if (WebApplikasjonsInnstillinger.GetInstance().FravaersjekkNOR)
                    {
                        var fravaersSjekkServiceNor = new FravaersSjekkService();
                        fs = fravaersSjekkServiceNor.ValiderInnleggelseAvFravaer(nyCargo.AnsattNr, nyCargo.FraDato, nyCargo.AvvikNr, transaksjonsObj);
                        if (fs.AvbrytLagring)
                        {
                            throw new AbsenceCheckFailedException(fs);
                        }
                    }

                }
                catch (AbsenceCheckException)
                {
                    // AbsenceCheckException is rethrown without aborting the transaction. The
                    // finally block still finalizes it when this method owns it.
                    throw;
                }
                catch (Exception e)
                {
                    // Any other exception aborts the owned transaction before it is rethrown. A
                    // transaction passed in by the caller is not touched.
                    if (transaction == null) transaksjonsObj.Abort();

                    throw;
                }
                finally
                {
                    // Runs after success, after a rethrow and after an abort alike, but only for a
                    // transaction this method obtained itself.
                    if (transaction == null) transaksjonsObj.FinalizeTransaction();
                }
            }
            else
            {
                try
                {
                    // A delete is refused if any listed day in nyCargo's FraDato to TilDato range
                    // is approved. The dates are passed exactly as stored.
                    adl = registreringService.ListAnsattDato(nyCargo.AnsattNr, nyCargo.FraDato, nyCargo.TilDato, transaksjonsObj);
                    if (adl.Count > 0 && CheckIfDaysInTheListAreApproved(adl))
                    {
                        throw new PeriodContainsApprovedDaysException(
                            "Det er godkjente dager i perioden som forsøkes slettes, ansattnr: " +
                            nyCargo.AnsattNr + " fradato: " + nyCargo.FraDato + " tildato " + nyCargo.TilDato);
                    }
                }
                catch (Exception)
                {
                    // Same ownership rule as the save branch: only a transaction created here is
                    // aborted.
                    if (transaction == null) transaksjonsObj.Abort();

                    throw;
                }
                finally
                {
                    if (transaction == null) transaksjonsObj.FinalizeTransaction();
                }
            }
            // A delete, or a save with the NOR check off, reaches this line with fs still null.
            return fs;
        }

        /// <summary>
        /// List absenses by positions and absencecodes
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCodeCore(List<long> positionsIdList, List<int> absenceCode)
        {
            // Forwards to the overload that takes a transaction, passing null so the callee
            // manages its own.
            return ListAvvikByPositionAndAbsenceCode(positionsIdList, absenceCode, null);
        }

        /// <summary>
        /// List absenses by positions and absencecodes
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCodeCore(List<long> ansattNrListe, List<int> absenceCode, ITransactionHelper transaction)
        {
            // Passes null for both date bounds, which leaves the period open.
            return ListAvvikByPositionAndAbsenceCode(ansattNrListe, absenceCode, null, null, transaction);
        }

        /// <summary>
        /// List absenses by positions and absencecodes
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCodeCore(List<long> positionsIdList, List<int> absenceCodeIds, DateTime? fromDate, DateTime? toDate)
        {
            // Passes a null transaction; the date bounds are passed through unchanged.
            return ListAvvikByPositionAndAbsenceCode(positionsIdList, absenceCodeIds, fromDate, toDate, null);
        }

        /// <summary>
        /// List absenses by positions and absencecodes
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCodeCore(List<long> positionsIdList, List<int> absenceCodeIds, DateTime? fromDate, DateTime? toDate, ITransactionHelper transaction)
        {
            // DataHelper.TransactionWrapper supplies the transaction t that the data call runs in.
            return DataHelper.TransactionWrapper(transaction, t => _avvikSqlDb.ListDeviationsByPositionAndAbsenceCode(positionsIdList, absenceCodeIds, fromDate, toDate, t));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AnsattAvvikCargo> ListAvviksForPositionsCore(List<long> positionIds, DateTime date)
        {
            // Passing a null transaction makes the overload below create and finalize its own.
            return ListAvviksForPositions(positionIds, date, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AnsattAvvikCargo> ListAvviksForPositionsCore(List<long> positionIds, DateTime date, ITransactionHelper transaction)
        {
            // liste starts empty, so a CouldNotFetchDataException produces an empty list instead
            // of an error.
            List<AnsattAvvikCargo> liste = new List<AnsattAvvikCargo>();
            var transactionObject= DataHelper.GetTransactionObject(transaction);
            // A CouldNotFetchDataException is swallowed without aborting the transaction. The
            // finally block still finalizes an owned transaction.
            try
            {
                liste = this._avvikSqlDb.ListAvviksForPositions(positionIds, date, transactionObject);
            }
            catch (CouldNotFetchDataException)
            { /*Gjør ingenting*/}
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

            return liste;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<string, AnsattAvvikCargo> ListAvvikByExternalIdListCore(string[] externalIdList)
        {
            // Forwards with a null transaction. The string array is accepted as the IEnumerable
            // parameter.
            return ListAvvikByExternalIdList(externalIdList, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<string, AnsattAvvikCargo> ListAvvikByExternalIdList(IEnumerable<string> externalIdList, ITransactionHelper transaction) {
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // ToArray enumerates externalIdList once before the data call, so a lazy sequence
                // is evaluated here. finally runs after the return value has been computed.
                return this._avvikSqlDb.ListAvvikByExternalIdList(externalIdList.ToArray(), transactionObject);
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AnsattAvvikCargo HentAvvik(List<long> positionsIdList, DateTime startDato)
        {
            // Passes a null transaction, so the overload owns and finalizes its own.
            return HentAvvik(positionsIdList, startDato, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AnsattAvvikCargo HentAvvik(List<long> positionsIdList, DateTime startDato, ITransactionHelper transaction)
        {
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // This lookup uses a new AnsattSqlDB for each call rather than the _avvikSqlDb
                // field used elsewhere in this class.
                var ansattSqlDb = new AnsattSqlDB();
                return ansattSqlDb.HentAvvik(positionsIdList, startDato, transactionObject);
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTime FindDateOfNewestSykemeldingInPeriod(List<long> positionsIdList,DateTime fromDate, DateTime toDate)
        {
            // Passes a null transaction so the overload manages its own.
            return FindDateOfNewestSykemeldingInPeriod(positionsIdList, fromDate, toDate, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal DateTime FindDateOfNewestSykemeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var sickLeaveService = new SickLeaveService();
            try
            {
                // The sick-leave absence codes are fetched in the same transaction as the query
                // that uses them. This limits the search to absences carrying those codes.
                var absenceCodes = sickLeaveService.ListAbsenceCodesForSickLeaveIncidents(transactionObject);
                return this._avvikSqlDb.FindDateOfNewestSykemeldingInPeriod(positionsIdList, absenceCodes, fromDate, toDate, transactionObject);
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTime FindDateOfOldestSykemeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate)
        {
            // Passes a null transaction so the overload manages its own.
            return FindDateOfOldestSykemeldingInPeriod(positionsIdList, fromDate, toDate, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal DateTime FindDateOfOldestSykemeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var sickLeaveService = new SickLeaveService();
            try
            {
                // Same code lookup as the newest-date search. Only the data call differs.
                var absenceCodes = sickLeaveService.ListAbsenceCodesForSickLeaveIncidents(transactionObject);
                return this._avvikSqlDb.FindDateOfOldestSykemeldingInPeriod(positionsIdList, absenceCodes, fromDate, toDate, transactionObject);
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
        /// Throws RegistrationsExistException if the registration list for the span between the two
        /// dates is non-empty. The dates are put in ascending order first, so the argument order
        /// does not matter.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SjekkForStemplinger(long ansattNr, DateTime gmlDato, DateTime nyDato, ITransactionHelper transaction)
        {
            var registreringService = new RegistreringService();
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                var adl = gmlDato.CompareTo(nyDato) < 0
                    ? registreringService.ListRegistreringerFraOgMedDatoTilOgMedDato(ansattNr, gmlDato, nyDato, transactionObject)
                    : registreringService.ListRegistreringerFraOgMedDatoTilOgMedDato(ansattNr, nyDato, gmlDato, transactionObject);

                if (adl.Count > 0)
                {
                    // A thrown exception reaches the general catch below, so an owned transaction
                    // is aborted before the exception propagates.
                    throw new RegistrationsExistException("Det finnes stemplinger i perioden for ansatt" + ansattNr);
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
        /// Makes up to three checks in order: whether the from date is approved (skipped when
        /// isToDate is true), whether the to date is approved, and whether any day in the list is
        /// approved. In to-date mode, approved days are allowed when the new end lies after all of
        /// them. The messages read adl[1], so adl must be non-empty. Both callers check Count
        /// first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckModifiedDateAgainstApproval(AnsattDatoListe adl, DateTime changeFromDate, DateTime changeToDate, bool isToDate = false)
        {
            //Forbyr at brukeren endrer fra og med datoen på et fraværsavvik, hvis datoen allerede er godkjent
            if (CheckIfDateIsApproved(adl, changeFromDate) && !isToDate)
            {
                // adl[1] is the first entry, because the list is read from index 1.
                throw new ChangedAbsenceDateFromApprovedDateException("Tried to change from an approved date, employee no: " + adl[1].AnsattNr + " date: " + changeFromDate);
            }

            //Forbyr at brukeren endrer til og med datoen på et fraværsavvik, hvis datoen allerede er godkjent
            if (CheckIfDateIsApproved(adl, changeToDate))
            {
                throw new ChangedAbsenceDateToApprovedDateException("Tried to change to an approved date, employee no: " + adl[1].AnsattNr + " date: " + changeToDate);
            }

            // Reached only when neither end date is approved. Any approved day in between still
            // blocks the change unless the to-date rule allows it.
            if (CheckIfDaysInTheListAreApproved(adl))
            {
                //Hvis andesdato er satt så er det av on endring av TilDato.
                if (isToDate)
                {
                    if (CheckIfNewToDateInterferesApprovals(adl.Values, changeToDate))
                    {
                        throw new PeriodContainsApprovedDaysException("New ToDate must be after approved days, employee no: " + adl[1].AnsattNr + " date: " + changeFromDate);
                    }
                }
                else
                {
                    throw new PeriodContainsApprovedDaysException("Found approved days between old and new date, employee no: " + adl[1].AnsattNr + " date: " + changeFromDate);
                }
            }
        }

        /// <summary>
        /// Returns true when newToDate is on or before the latest approved date in the list, and
        /// false when nothing is approved. Example: with the 3rd and 7th approved, a new end on the
        /// 7th returns true and the 8th returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CheckIfNewToDateInterferesApprovals(IEnumerable<AnsattDatoCargo> datoCargoList, DateTime newToDate)
        {
            List<DateTime> datesWithApproval = new List<DateTime>();
            foreach (var datoCargo in datoCargoList.Where(x => x.Godkjent != 0))
            {
                datesWithApproval.Add(datoCargo.Dato);
            }

            if (datesWithApproval.Count == 0)
            {
                return false;
            }
            //Hvis den alleree godkjente datoen er over nye tilDato, kan den ikke endres
            if (newToDate > datesWithApproval.Max())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans from index 1 up to Count and stops at the first entry whose Godkjent is non-zero.
        /// An empty list returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool CheckIfDaysInTheListAreApproved(AnsattDatoListe adl)
        {
            var result = false;
            var listSize = adl.Count;
            for (var idx = 1; !result && idx <= listSize; idx++)
            {
                if (adl[idx].Godkjent != 0)
                {
                    result = true;
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool HasApprovedDaysInList(List<AnsattDatoCargo> datoList)
        {
            // Same test as CheckIfDaysInTheListAreApproved, but for a zero-based List.
            return datoList.Any(x => x.Godkjent != 0);
        }

        /// <summary>
        /// Finds the first entry whose Dato compares exactly equal to dato, including the time of
        /// day, and reports whether it is approved. A date missing from the list counts as not
        /// approved.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool CheckIfDateIsApproved(AnsattDatoListe adl, DateTime dato)
        {
            var isFound = false;
            var result = false;
            var listSize = adl.Count;
            var idx = 1;
            for (; !isFound && idx <= listSize; idx++)
            {
                if (dato.CompareTo(adl[idx].Dato) == 0)
                {
                    isFound = true;
                }
            }

            if (!isFound)
            {
                return false;
            }

            // The loop increments idx once more after the match before it exits, so the matching
            // entry is at idx - 1. Example: a match at index 3 leaves idx at 4, and adl[3] is
            // read.
            if (adl[idx - 1].Godkjent != 0)
            {
                result = true;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AnsattAvvikCargo FindSickAbsenceOnDate(long positionId, DateTime date)
        {
            return FindSickAbsenceOnDate(positionId, date, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AnsattAvvikCargo FindSickAbsenceOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Only entries of AvvikType "F" count as sick absence. A null result or any other type
            // gives null.
            var sickOrLeave = GetSickOrLeaveOfAbsenceOnDate(positionId, date, transaction);
            if (sickOrLeave?.AvvikType == "F")
            {
                return sickOrLeave;
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AnsattAvvikCargo GetSickOrLeaveOfAbsenceOnDate(long positionId, DateTime date)
        {
            return GetSickOrLeaveOfAbsenceOnDate(positionId, date, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AnsattAvvikCargo GetSickOrLeaveOfAbsenceOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // DataHelper.TransactionWrapper supplies the transaction t that the data call runs in.
            return DataHelper.TransactionWrapper(transaction, t => this._avvikSqlDb.GetSickOrLeaveOfAbsenceOnDate(positionId, date, t));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetSickLeaveEndDate(long positionId, DateTime employeeToDate)
        {
            // Passes a null transaction so the overload manages its own.
            SetSickLeaveEndDate(positionId, employeeToDate, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetSickLeaveEndDate(long positionId, DateTime employeeToDate, ITransactionHelper transaction)
        {
            // An empty end date is replaced by the maximum date value, so the lookup below runs on
            // that date instead of an empty one.
            if (employeeToDate.IsWintidEmpty())
            {
                employeeToDate = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
            }

            var transactionObj = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Finds the sick absence for the new end date. Because the owned transaction
                // object is passed down, the lookup shares this method's transaction.
                AnsattAvvikCargo oldEntry = FindSickAbsenceOnDate(positionId, employeeToDate, transactionObj);
                if (oldEntry != null)
                {
                    // Only shortens a sick leave, or closes an open-ended one. An entry that
                    // already ends on or before employeeToDate is left unchanged. Example: an
                    // entry ending on the 20th with a new end on the 15th is updated, while one
                    // ending on the 10th is not.
                    if (oldEntry.TilDato > employeeToDate || oldEntry.TilDato.IsWintidEmpty())
                    {
                        // The copy keeps every field of the old entry except TilDato, which
                        // becomes the new end date.
                        AnsattAvvikCargo newEntry = new AnsattAvvikCargo(oldEntry.AnsattNr, oldEntry.AvvikNr, oldEntry.FraDato, employeeToDate, oldEntry.AvvikType,
                            oldEntry.AvvikVerdi, oldEntry.AvvikFlagg, oldEntry.Overfort, oldEntry.UseHourlyWageRule, oldEntry.ExternalId, oldEntry.GroupingGuid, oldEntry.DateType);
                        // The update is given both the new entry and the old entry.
                        this._avvikSqlDb.UpdateSickLeave(newEntry, oldEntry, transactionObj);
                    }
                }
            }
            catch (Exception)
            {
                if (transaction == null)
                    transactionObj.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObj.FinalizeTransaction();
            }
        }
    }
}
