using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;

namespace Calmeria.Service
{
    public partial class RegistreringService : AbstractService
    {
        /// <summary>
        /// Sletter en angitt registrering
        /// </summary>
        public void SletteRegistrering(RegistreringCargo cargo)
        {
            SletteRegistrering(cargo, null);
        }

        /// <summary>
        /// Sletter en angitt registrering
        /// </summary>
        internal void SletteRegistrering(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            ITraceLog log = LogHelper.GetTraceLogger(typeof(RegistreringService));
            log.TraceEntry(new object[]
            {
                cargo, transaction
            });

            RegistreringCargo registreringCargo = null;
            bool hasNotFinishedRegistration = true;
            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Runs the first registration processing step with the hand-terminal medium before
                // anything is deleted, so it sees the registration as it still stands.
                RegistreringsProsessSteg1(cargo, cargo.Dato, RegistreringTypeMediumEnum.HaandTerminal, tr);

                // The registration's jobs are deleted before the registration itself, both keyed
                // by the same sequence number, so no job row is left pointing at a removed
                // registration.
                _registreringSqlDb.DeleteRegistrationJobs(cargo.Sekvensnummer, tr);
                _registreringSqlDb.SlettRegistrering(cargo.Sekvensnummer, tr);

                // The status is read after the delete, so it reflects what the employee held just
                // before this registration was removed.
                var ansattStatus = HentAnsattStatus(cargo.PositionId, tr);

                // Both timestamps are converted to the database date-time format before comparing,
                // so the comparison uses the precision the database stores rather than the
                // in-memory value.
                var dtRegDate = DataHelper.DateTime2dbDateTimeFormat(cargo.RegistrationDateAndTime);
                var dtStatusDate = DataHelper.DateTime2dbDateTimeFormat(ansattStatus.DatoTid);
                // The status is only touched when it was set by the registration being deleted,
                // meaning its timestamp equals the deleted registration's. Otherwise the status
                // came from another registration and is left as it is.
                if (dtRegDate.CompareTo(dtStatusDate) == 0)
                {
                    // A DataNotFoundException from this lookup is an expected outcome meaning no
                    // remaining registration exists. It is not treated as an error, and any other
                    // exception still reaches the outer catch.
                    try
                    {
                        // This passes the working transaction, so the lookup sees the deletion
                        // made above and cannot return the registration that was just removed.
                        registreringCargo = HentSisteGjeldendeRegistrering(cargo.PositionId, transaction: tr);
                    }
                    catch (DataNotFoundException)
                    {
                        // With no earlier registration left, the status must be removed instead of
                        // rebuilt.
                        hasNotFinishedRegistration = false;
                    }
                    if (hasNotFinishedRegistration)
                    {
                        //Registrering funnet. Oppdaterer.
                        ansattStatus = new AnsattStatusCargo(registreringCargo.PositionId, 0,
                                                             registreringCargo.RegistrationType,
                                                             registreringCargo.StempKode,
                                                             registreringCargo.RegistrationReturnDate,
                                                             registreringCargo.RegistrationReturnTime,
                                                             registreringCargo.RegistrationDateAndTime);
                        // The status is rebuilt from the latest remaining registration, with 0 in
                        // the second argument, and saved in the same transaction as the delete.
                        LagreAnsattStatus(ansattStatus, tr);
                    }
                    else
                    {
                        //Ingen gyldig registrering funnet å oppdatere med. Sletter.
                        SlettAnsattStatus(ansattStatus, tr);
                    }
                }
            }
            catch (Exception generalWinTidException)
            {
                log.TraceCatch("En feil oppsto ved sletting av en registrering", generalWinTidException);
                // A transaction is aborted only when this method created it. A transaction passed
                // in by the caller is left for the caller to abort or commit.
                if (transaction == null) tr.Abort();
                // The exception is rethrown after logging, so callers always see the failure,
                // including DataNotFoundException from the first step.
                throw;
            }
            finally
            {
                // A transaction is finalized only when this method created it, on success and on
                // failure alike. A caller's transaction stays open for its further work.
                if (transaction == null) tr.FinalizeTransaction();
            }

            log.TraceExit();
        }

        /// <summary>
        /// Delete registration for position where registration type has given flags
        /// </summary>
        public void DeleteRegistrationsForPositionRegistrationFlag(long positionId, DateTime fromDate, DateTime toDate, List<int> flags)
        {
            DeleteRegistrationsForPositionRegistrationFlag(positionId, fromDate, toDate, flags, null);
        }

        /// <summary>
        /// This is the same pattern as the other internal overloads: it joins the caller's
        /// transaction when one is given and otherwise owns a new one.
        /// </summary>
        internal void DeleteRegistrationsForPositionRegistrationFlag(long positionId, DateTime fromDate, DateTime toDate, List<int> flags, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[] { positionId, fromDate, toDate, flags, transaction });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                // This uses a new RegistreringSqlDB instance instead of the shared
                // _registreringSqlDb field.
                var sqlDb = new RegistreringSqlDB();
                sqlDb.DeleteRegistrationsForPositionRegistrationFlag(positionId, fromDate, toDate, flags, tr);
            }
            catch (Exception e)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(e);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
        }

        /// <summary>
        /// Henter et ansatt dato jobb basert på ansattnr, dato og jobbnr.
        /// </summary>
        /// <param name="ansattNr">ansattnr til ansattdatojobb man ønsker å hente.</param>
        /// <param name="dato">dato til ansattdatojobb man ønsker å hente.</param>
        /// <param name="jobbNr">jobbnr til ansattdatojobb man ønsker å hente.</param>
        /// <returns>En AnsattDatoJobbCargo med forespurt ansattdatojobb dersom den eksisterer. Ellers kastes det en DataNotFoundException.</returns>
        public AnsattDatoJobbCargo HentAnsattDatoJobb(long ansattNr, DateTime dato, long jobbNr)
        {
            // A null transaction makes the overload create and finalize its own transaction. The
            // same holds for every public wrapper in this class.
            return HentAnsattDatoJobb(ansattNr, dato, jobbNr, null);
        }

        /// <summary>
        /// Lagrer ned en ansattdatojobb.
        /// </summary>
        /// <param name="cargo">AnsattDatoJobbCargo som skal lagres. cargo.Ansattnr, cargo.dato, cargo.jobbnr må være ulik null.</param>
        public void LagreAnsattDatoJobb(AnsattDatoJobbCargo cargo)
        {
            LagreAnsattDatoJobb(cargo, null);
        }

        /// <summary>
        /// Henter alle ansattdatojobber for ansattnr, i perioden fraDato til tilDato og der jobbnr = jobbnr. Dersom jobbnr er ulik null hentes kun liste med den angitte jobben.
        /// </summary>
        /// <param name="ansattNr">AnsattNr man ønsker å hente periodens ansattdatojobber for.</param>
        /// <param name="jobbNr">JobbNr man ønsker å hente periodens ansattdatojobber knyttet til. Jobbnr 0 hent alle jobber som er knyttet til en angitt ansatt i en perioden, jobbnr != 0, kun hent de som er knyttet til en bestemt jobb</param>
        /// <param name="fraDato">fraDato er datoen man ønsker å begrense hentingen til. Fra og med hete dato</param>
        /// <param name="tilDato">tilDato er datoen man ønsker å begrense hentingen til. Til og med hente dato</param>
        /// <returns>AnsattDatoJobbListe som innehar en liste med periodens AnsattDatoJobbCargoer for angitt ansattnr</returns>
        /// <exception cref="SupportLibrary.Exceptions.DataNotFoundException"/>
        public AnsattDatoJobbListe ListAnsattDatoJobb(long ansattNr, long jobbNr, DateTime fraDato, DateTime tilDato)
        {
            return ListAnsattDatoJobb(ansattNr, jobbNr, fraDato, tilDato, null);
        }

        /// <summary>
        /// Lagrer ned en ansattdatojobb basert på angitt cargo. Der cargo.IsNew = true, insertes ansattdatojobbmen, ellers redigeres ansattdatojobb
        /// </summary>
        /// <param name="cargo">ansattdatojobbcargo som inneholder informasjon om ansattdatojobben som skal oppdateres.</param>
        /// <param name="transaction">Transaksjonsobjekt som benyttes.</param>
        internal void LagreAnsattDatoJobb(AnsattDatoJobbCargo cargo, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                cargo, transaction
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.LagreAnsattDatoJobb(cargo, tr);
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(
                    "En feil oppsto ved lagring av ansattdatojobb-statusen til ansatt. Ansattnr: " + cargo.AnsattNr,
                    generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
        }

        /// <summary>
        /// Henter en ansattdatojobb basert på ansattnr, dato og jobbnr.
        /// </summary>
        /// <param name="ansattNr">ansattnr til ansattdatojobb man ønsker å hente.</param>
        /// <param name="dato">dato til ansattdatojobb man ønsker å hente.</param>
        /// <param name="jobbNr">jobbnr til ansattdatojobb man ønsker å hente.</param>
        /// <param name="transaction">ITransactionHelper som vil benyttes</param>
        /// <returns>En AnsattDatoJobbCargo med forespurt ansattdatojobb dersom den eksisterer. Ellers kastes det en DataNotFoundException.</returns>
        internal AnsattDatoJobbCargo HentAnsattDatoJobb(long ansattNr, DateTime dato, long jobbNr,
                                                        ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                ansattNr, dato, jobbNr, transaction
            });

            AnsattDatoJobbCargo ansattDatoJobbCargo;

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The lookup reuses the interval query with a single position, a single job and a
                // one-day interval from dato to dato. The call passes the caller's transaction
                // rather than tr, so when none was given the inner call opens and finalizes its
                // own.
                var datoJobbDictionary = ListAnsattDatoJobbForPositionsInInterval(new List<long> { ansattNr }, new DateTimeInterval(dato, dato, false), new List<long> { jobbNr }, transaction);
                // An empty dictionary becomes a DataNotFoundException, as the documented contract
                // requires, instead of a null return.
                if (datoJobbDictionary.Count == 0)
                {
                    throw new DataNotFoundException(string.Format("Angitt ansattdatojobb fantes ikke i databasen. Henting feilet. Ansattnr = {0}, Dato = {1}", ansattNr, dato));
                }

                // Only the first cargo for the position is returned. When the dictionary holds the
                // position, an empty list for it makes First throw InvalidOperationException.
                ansattDatoJobbCargo = datoJobbDictionary[ansattNr].First();
            }
            catch (Exception)
            {
                // No trace is written here; the failure is only rethrown after aborting an owned
                // transaction.
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit(ansattDatoJobbCargo);
            return ansattDatoJobbCargo;
        }

        /// <summary>
        /// List AnsattDatoJobb for position in date interval
        /// </summary>
        public Dictionary<long, List<AnsattDatoJobbCargo>> ListAnsattDatoJobbForPositionsInInterval(List<long> positions, DateTimeInterval dti, List<long> jobNrs)
        {
            return ListAnsattDatoJobbForPositionsInInterval(positions, dti, jobNrs, null);
        }

        internal Dictionary<long, List<AnsattDatoJobbCargo>> ListAnsattDatoJobbForPositionsInInterval(List<long> positions, DateTimeInterval dti, List<long> jobNrs, ITransactionHelper transaction)
        {
            ITraceLog log = LogHelper.GetTraceLogger(typeof(RegistreringService));
            log.TraceEntry(new object[]
            {
                positions, dti, jobNrs, transaction
            });

            var tr = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Only the interval's Start and End are passed on. Any other setting of the
                // DateTimeInterval does not reach the query.
                var result = _registreringSqlDb.ListAnsattDatoJobbForPositionsInInterval(positions, dti.Start, dti.End, jobNrs, tr);
                // TraceExit runs inside the try before the return, so on failure only TraceCatch
                // is logged.
                log.TraceExit(result);
                return result;

            }
            catch (Exception e)
            {
                log.TraceCatch("Failure listing ansatt dato jobb for positions in interval", e);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Henter alle ansattdatojobber for ansattnr, i perioden fraDato til tilDato og der jobbnr = jobbnr. Dersom jobbnr er ulik null hentes kun liste med den angitte jobben.
        /// </summary>
        /// <param name="ansattNr">AnsattNr man ønsker å hente periodens ansattdatojobber for.</param>
        /// <param name="jobbNr">JobbNr man ønsker å hente periodens ansattdatojobber knyttet til. Jobbnr 0 hent alle jobber som er knyttet til en angitt ansatt i en perioden, jobbnr != 0, kun hent de som er knyttet til en bestemt jobb</param>
        /// <param name="fraDato">fraDato er datoen man ønsker å begrense hentingen til. Fra og med hete dato</param>
        /// <param name="tilDato">tilDato er datoen man ønsker å begrense hentingen til. Til og med hente dato</param>
        /// <param name="transaction">Transaksjonsobjekt som benyttes.</param>
        internal AnsattDatoJobbListe ListAnsattDatoJobb(long ansattNr, long jobbNr, DateTime fraDato, DateTime tilDato,
                                                        ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                ansattNr, jobbNr, fraDato, tilDato, transaction
            });

            AnsattDatoJobbListe ansattDatoJobbListe;

            ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                ansattDatoJobbListe = _registreringSqlDb.ListAnsattDatoJobb(ansattNr, jobbNr, fraDato, tilDato, tr);
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch("En feil oppsto ved henting av ansattdatojobb liste", generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit(ansattDatoJobbListe);
            return ansattDatoJobbListe;
        }

        public void SlettAnsattDatoJobbJobber(long ansattNr, DateTime dato)
        {
            SlettAnsattDatoJobbJobber(ansattNr, dato, null);
        }

        internal void SlettAnsattDatoJobbJobber(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                ansattNr, dato, transaction
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.SlettAnsattDatoJobbJobber(ansattNr, dato, tr);
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(
                    "En feil oppsto ved sletting av ansattdatojobb-jobber for ansatt: " + ansattNr + " på dato: " + dato.ToLongDateString(),
                    generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
        }

        public AnsattDatoCargo HentAnsattDato(long ansattNr, DateTime dato)
        {
            return HentAnsattDato(ansattNr, dato, null);
        }

        public void LagreAnsattDato(AnsattDatoCargo cargo)
        {
            LagreAnsattDato(cargo, null);
        }

        public void SettDagTilUberegnet(long ansattNr, DateTime dato)
        {
            SettDagTilUberegnet(ansattNr, dato, null, true);
        }

        /// <summary>
        /// Sett dag til ikke beregnet hvis den ikke er godkjent.
        /// </summary>
        internal void SettDagTilUberegnet(long ansattNr, DateTime dato, ITransactionHelper transaction, bool insertAnsattDato = true, AnsattDatoCargo ansattDatoCargo = null)
        {
            // The logged entry holds null in place of insertAnsattDato and ansattDatoCargo.
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                ansattNr, dato, transaction, null
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (ansattDatoCargo == null)
                {
                    ansattDatoCargo = HentAnsattDato(ansattNr, dato, tr);
                }

                // A day counts as existing only when a cargo was returned and it is not marked
                // new. A new cargo from the fetch is treated the same as no row.
                var datoExists = ansattDatoCargo != null && ansattDatoCargo.IsNew == false;

                // A stored day with Godkjent greater than 0 is approved and must not be made
                // uncalculated. The whole operation is rejected, and an owned transaction is
                // rolled back.
                if (datoExists && ansattDatoCargo.Godkjent > 0)
                {
                    var ke = new ValidationException("Error setting an approved day to uncalculated. Operation aborted. EmployeeNr: " + ansattNr + " Date: " + dato.ToShortDateString());
                    // The resource name and the date parameter let the caller show a localized
                    // message. The English text is only for logs.
                    ke.ResourceName = "WinTidFM_SykFastFravaer_GodkjenteDagerIPeriodeExceptionWithDate";
                    ke.ParamDictionary = new Dictionary<string, object> { { "date", dato.ToShortDateString() } };
                    throw ke;
                }

                if (datoExists == false)
                {
                    // Any fetched but new cargo is replaced by a fresh one carrying just the
                    // employee number and the date.
                    ansattDatoCargo = new AnsattDatoCargo { AnsattNr = ansattNr, Dato = dato };
                }
                // BerKode 0 together with BerFra true marks the day as uncalculated.
                // ForceDayToBeCalculated sets the opposite pair, 1 and false.
                ansattDatoCargo.BerKode = 0;

                ansattDatoCargo.AmlIsCalculated = false;

                ansattDatoCargo.BerFra = true;

                // Insert happens only when the day does not exist and inserting is allowed. With
                // insertAnsattDato false, a missing day is still sent to the update path, which
                // may change no row.
                if (insertAnsattDato && datoExists == false)
                {
                    SaveAnsattDato(ansattDatoCargo, tr);
                }
                else
                {
                    RedigerAnsattDato(ansattDatoCargo, tr);
                }
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch("An error occurred when setting the day to uncalculated. Employee no: " + ansattNr,
                                                  generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
        }

        public void SaveAnsattDatoJobbCargosInList(List<AnsattDatoJobbCargo> dateJobCargoList)
        {
            SaveAnsattDatoJobbCargosInList(dateJobCargoList, null);
        }

        public void SaveAnsattDatoJobb(AnsattDatoJobbCargo dateJobCargo)
        {
            SaveAnsattDatoJobb(dateJobCargo, null);
        }

        /// <summary>
        /// Saves AnsattDatoJobbCargo with transaction
        /// </summary>
        internal void SaveAnsattDatoJobb(AnsattDatoJobbCargo dateJobCargo, ITransactionHelper transaction)
        {
            SaveAnsattDatoJobbCargosInList(new List<AnsattDatoJobbCargo> { dateJobCargo }, transaction);
        }

        /// <summary>
        /// Saves multiple AnsattDatoJobbCargo in list using a transaction
        /// </summary>
        internal void SaveAnsattDatoJobbCargosInList(List<AnsattDatoJobbCargo> dateJobCargoList, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                dateJobCargoList, transaction
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.SaveAnsattDatoJobbCargosInList(dateJobCargoList, tr);
                // Exit is traced inside the try, so a failure logs only the catch.
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }
        }

        public void SaveAnsattDatoCargosInList(IEnumerable<AnsattDatoCargo> datoCargoList)
        {
            SaveAnsattDatoCargosInList(datoCargoList, null);
        }

        public void SaveAnsattDato(AnsattDatoCargo datoCargo)
        {
            SaveAnsattDato(datoCargo, null);
        }

        /// <summary>
        /// Save AnsattDatoCargo using given transaction 
        /// </summary>
        internal void SaveAnsattDato(AnsattDatoCargo datoCargo, ITransactionHelper transaction)
        {
            SaveAnsattDatoCargosInList(new List<AnsattDatoCargo> { datoCargo }, transaction);
        }

        /// <summary>
        /// Save multiple AnsattDatoCargo
        /// </summary>
        internal void SaveAnsattDatoCargosInList(IEnumerable<AnsattDatoCargo> datoCargoList, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                datoCargoList, transaction
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.SaveAnsattDatoCargosInList(datoCargoList, tr);
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Sett dager til ikke beregnet dersom en eller flere dager ikke er godkjente
        /// </summary>
        public void SetDaysUncalculatedForUnapprovedPositionDatesOrAll(List<KeyValuePair<DateTime, long>> datePositionsList)
        {
            SetDaysUncalculatedForUnapprovedPositionDatesOrAll(datePositionsList, null);
        }

        /// <summary>
        /// Sett dager til ikke beregnet dersom en eller flere dager ikke er godkjente
        /// </summary>
        internal void SetDaysUncalculatedForUnapprovedPositionDatesOrAll(List<KeyValuePair<DateTime, long>> datePositionsList, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                datePositionsList, transaction
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The null-conditional makes a null list pass this check and go to the database
                // layer. Only more than 1000 entries is refused, for example 1001 throws, and that
                // rejection also aborts an owned transaction.
                if (datePositionsList?.Count > 1000)
                {
                    throw new InvalidOperationException("This method only supports up to 1000 positions");
                }

                _registreringSqlDb.SetDaysUncalculatedForUnapprovedPositionDatesOrAll(datePositionsList, tr);
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }
        }

        public void ForceDayToBeCalculated(long positionId, DateTime date)
        {
            ForceDayToBeCalculated(positionId, date, null);
        }

        internal void ForceDayToBeCalculated(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // The parameters are logged as one anonymous object instead of separate entries.
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                new {positionId, date, transaction}
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                // There is no null check, so the fetch must return a cargo for this position and
                // date. Unlike SettDagTilUberegnet, this method does not check Godkjent before
                // changing the day.
                var cargo = HentAnsattDato(positionId, date, tr);
                cargo.BerKode = 1;
                cargo.BerFra = false;
                // Saves through LagreAnsattDato, not the insert or update paths used when marking
                // a day uncalculated.
                LagreAnsattDato(cargo, tr);
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
        }

        /// <summary>
        /// Lagrer en angitt ansattDato
        /// </summary>
        /// <param name="cargo">AnsattDatoCargo med ansattnr og dato. cargo.ansattnr og cargo.dato må være ulik 0 eller null.</param>
        internal void LagreAnsattDato(AnsattDatoCargo cargo, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                cargo, transaction
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.LagreAnsattDato(cargo, tr);
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(
                    "En feil oppsto ved lagring av ansattdato-statusen til ansatt. Ansattnr: " + cargo.AnsattNr,
                    generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
        }

        /// <summary>
        /// Lagrer en angitt ansattDato
        /// </summary>
        /// <param name="cargo">AnsattDatoCargo med ansattnr og dato. cargo.ansattnr og cargo.dato må være ulik 0 eller null.</param>
        public void RedigerAnsattDato(AnsattDatoCargo cargo)
        {
            RedigerAnsattDato(cargo, null);
        }

        /// <summary>
        /// Lagrer en angitt ansattDato
        /// </summary>
        /// <param name="cargo">AnsattDatoCargo med ansattnr og dato. cargo.ansattnr og cargo.dato må være ulik 0 eller null.</param>
        /// <param name="transaction">ITransactionHelper objekt dersom angitt metode skal kjøres som en del av en transaksjon.</param>
        internal void RedigerAnsattDato(AnsattDatoCargo cargo, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                cargo, transaction
            });

            var tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.RedigerAnsattDato(cargo, tr);
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(
                    "En feil oppsto ved lagring av ansattdato-statusen til ansatt. Ansattnr: " + cargo.AnsattNr,
                    generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit();
        }

        /// <summary>
        /// Henter en angitt ansattDato
        /// </summary>
        /// <param name="ansattNr">AnsattNr som ansattdatoen man vil hente inneholder.</param>
        /// <param name="dato">datoen som ansattdatoen man vil hente inneholder.</param>
        /// <param name="transaction">Transaksjonsobjekt som benyttes.</param>
        /// <returns>Ansattdatocargoen som forespørres.</returns>
        internal AnsattDatoCargo HentAnsattDato(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                ansattNr, dato, transaction
            });

            AnsattDatoCargo ansattDatoCargo;

            ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Only the date part is used, so a time of day on dato does not change which row
                // is fetched.
                ansattDatoCargo = _registreringSqlDb.HentAnsattDato(new List<long> { ansattNr }, dato.Date, tr);
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch(
                    "En feil oppsto ved henting av ansattdato-status til ansatt. Ansattnr: " + ansattNr,
                    generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }

            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit(ansattDatoCargo);
            return ansattDatoCargo;
        }

        /// <summary>
        /// List all AnsattDatoCargos for given position and list of selected dates
        /// </summary>
        /// <param name="positionId">Position to list for</param>
        /// <param name="selectedDates">List of dates to check for and retrieve positions dates in</param>
        public List<AnsattDatoCargo> ListAnsattDatoCargosForPositionOnDatesInList(long positionId, List<DateTime> selectedDates)
        {
            return ListAnsattDatoCargosForPositionOnDatesInList(positionId, selectedDates, null);
        }

        /// <summary>
        /// List all AnsattDatoCargos for given position and list of selected dates
        /// </summary>
        /// <param name="positionId">Position to list for</param>
        /// <param name="selectedDates">List of dates to check for and retrieve positions dates in</param>
        internal List<AnsattDatoCargo> ListAnsattDatoCargosForPositionOnDatesInList(long positionId, List<DateTime> selectedDates, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                positionId, selectedDates, transaction
            });

            ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _registreringSqlDb.ListAnsattDatoCargosForPositionOnDatesInList(positionId, selectedDates, tr);
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit(result);
                return result;
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch("Failure listing ansatt dato cargos for position on dates in list", generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }
        }

        /// <summary>Get the AnsattDatoCargos for given position in the given interval</summary>
        public Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> ListAnsattDatoCargosInDateIntervalForPositionsOrAll(List<long> positionIds, DateTime fromDate, DateTime toDate)
        {
            return ListAnsattDatoCargosInDateIntervalForPositionsOrAll(positionIds, fromDate, toDate, transaction: null);
        }

        internal Dictionary<long, Dictionary<DateTime, AnsattDatoCargo>> ListAnsattDatoCargosInDateIntervalForPositionsOrAll(List<long> positionIds, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceEntry(new object[]
            {
                positionIds, fromDate, toDate, transaction
            });

            ITransactionHelper tr = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _registreringSqlDb.ListAnsattDatoForPositionsInInterval(positionIds, fromDate, toDate, tr);
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceExit(result);
                return result;
            }
            catch (Exception generalWinTidException)
            {
                LogHelper.GetTraceLogger(typeof(RegistreringService)).TraceCatch("Failure listing ansatt dato cargos for position on dates in list", generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }
        }

        /// <summary>
        /// For the given positions in the interval retrieves a HashSet of positions where all days are calculated
        /// </summary>
        /// <param name="positionIds">Ids of positions to check for</param>
        public HashSet<long> ListPositionIdsWhereAllDatesInIntervalAreCalculated(List<long> positionIds, DateTime fromDate, DateTime toDate)
        {
            return ListPositionIdsWhereAllDatesInIntervalAreCalculated(positionIds, fromDate, toDate, null);
        }

        /// <summary>
        /// Entry and exit tracing for this overload comes from the Log aspect instead of explicit
        /// TraceEntry and TraceExit calls, while failures are still traced here before being
        /// rethrown.
        /// </summary>
        [Log]
        internal HashSet<long> ListPositionIdsWhereAllDatesInIntervalAreCalculated(List<long> positionIds, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            var tr = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _registreringSqlDb.ListPositionIdsWhereAllDatesInIntervalAreCalculated(positionIds, fromDate, toDate, tr);

                return result;
            }
            catch (Exception generalWinTidException)
            {
                Log.TraceCatch(generalWinTidException);
                if (transaction == null) tr.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) tr.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Henter liste med av ansattdatocargo for angitt ansattnr med dato innenfor fra- og tildato. Dersom calculationCode og/eller isApproved er ulik null hentes kun de som har tilsvarende verdi. 
        /// </summary>
        /// <param name="positionId">ansattnr til ansattdatocargoen man vil hente liste med.</param>
        /// <param name="fromDate">fraDato på datoen som ansattdatocargoen inneholder. </param>
        /// <param name="toDate">tilDato på datoen som ansattdatocargoen inneholder. </param>
        /// <param name="calculationCode">Beregningskode som henting skal begrenses til</param>
        /// <param name="isApproved">true hvis dagen er godkjent, false hvis dagen ikke er det. Null henter alle dager</param>
        /// <returns> AnsattDatoListe som innehar en liste med angitt periode og ansattnr AnsattDatoCargoer</returns>
        public AnsattDatoListe ListAnsattDato(long positionId, DateTime fromDate, DateTime toDate, BeregningVerdierEnum? calculationCode = null, bool? isApproved = null)
        {
            // Both public overloads send a null transaction. The list overload, not shown in this
            // file, decides the transaction handling.
            return ListAnsattDato(positionId, fromDate, toDate, null, calculationCode, isApproved);
        }

        public AnsattDatoListe ListAnsattDato(List<long> positionsList, DateTime fromDate, DateTime toDate, BeregningVerdierEnum? calculationCode = null, bool? isApproved = null)
        {
            return ListAnsattDato(positionsList, fromDate, toDate, null, calculationCode, isApproved);
        }

        internal AnsattDatoListe ListAnsattDato(long positionId, DateTime fromDate, DateTime toDate,
                                                ITransactionHelper transaction, BeregningVerdierEnum? calculationCode = null, bool? isApproved = null)
        {
            // A single position is wrapped in a one-element list, so both overloads share one
            // query path.
            return ListAnsattDato(new List<long> { positionId }, fromDate, toDate, transaction, calculationCode, isApproved);
        }

    }
}
