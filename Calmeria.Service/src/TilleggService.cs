/*
 * Lists, saves, deletes and moves employee-position extras (TilleggCargo) and DelerUttak rows on
 * top of TilleggSqlDB. Each public method passes a null transaction to an internal overload. The
 * internal overloads that call DataHelper.GetTransactionObject abort t on failure and finalize it
 * only when their caller passed null, so other code can chain several of these steps inside one
 * transaction it holds. LagreNyttTillegg, LagreEndretTillegg and SaveExtrasInListForPositionOnDate
 * check part settings from GrunndataService before writing, and they mark the day uncalculated and
 * flag AnsattDatoJobb rows through RegistreringService before the extras are written.
 * LicenseOptions is a separate holder of default license values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Tillegg;
using Calmeria.DataAccess;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Resources;
using SupportLibrary.Exceptions;

namespace Calmeria.Service
{
    /// <summary>
    /// Holder of license defaults: Employees starts at 10000, and ProjectAllocation, Production and
    /// Staffing start true, so a new instance carries these values until a caller overwrites the
    /// public fields.
    /// </summary>
    public class LicenseOptions
    {
        public int Employees = 10000;
        public bool ProjectAllocation = true;
        public bool Production = true;
        public bool Staffing = true;
    }

    /// <summary>
    /// Internal overloads accept an ITransactionHelper so other code in the assembly can include
    /// these steps in a transaction it already holds.
    /// </summary>
    public class TilleggService : AbstractService
    {
        /// <summary>
        /// Created once in the constructor and used by the list-save, move, range-delete and
        /// range-list methods; the other methods build a fresh TilleggSqlDB for each call instead.
        /// </summary>
        private readonly TilleggSqlDB _tilleggSqlDb;
        /// <summary>
        /// Read only by ValidateExtrasToSaveHaveMandatoryFieldsSet; LagreNyttTillegg and
        /// LagreEndretTillegg create their own GrunndataService instead.
        /// </summary>
        private readonly GrunndataService _grunndataService = new GrunndataService();
        /// <summary>
        /// Used by the SaveExtrasInListForPositionOnDate helpers for AnsattDato and AnsattDatoJobb
        /// reads and writes; some other methods create a local RegistreringService.
        /// </summary>
        private readonly RegistreringService _registreringService = new RegistreringService();
        /// <summary>
        /// Static, so one logger is shared by every instance.
        /// </summary>
        private static readonly ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(TilleggService));

        public TilleggService()
        {
            Log.TraceEntry();
            _tilleggSqlDb = new TilleggSqlDB();
            Log.TraceExit();
        }

        public void SlettTillegg(TilleggCargo cargo)
        {
            SlettTillegg(cargo, null);
        }
 
        public void DeleteAllExtrasOnDateForEmployee(long positionId, DateTime date)
        {
            DeleteAllExtrasOnDateForEmployee(positionId, date, null);
        }
 
        #region Delete
 
        /// <summary>
        /// Deletes all extras on date for the employee position
        /// </summary>
        /// <param name="positionId">Position id</param>
        /// <param name="date">Date to delete extras from</param>
        /// <param name="transaction">Transaction to use</param>
        internal void DeleteAllExtrasOnDateForEmployee(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, date, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            var registreringService = new RegistreringService();
            // The day is set to uncalculated through t before the extras are deleted, so the
            // recalculation flag and the removal share one transaction.
            registreringService.SettDagTilUberegnet(positionId, date, t);
            try
            {
                new TilleggSqlDB().DeleteAllExtrasOnDateForEmployee(positionId, date, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed to delete extra on date for employee", e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }
 
        #endregion

        #region List

        public TilleggListe ListTillegg(long ansattNr, DateTime dato)
        {
            // Single-day listing; the internal overload turns dato into a one-day interval.
            return ListTillegg(ansattNr, dato, null);
        }

        public TilleggListe ListTillegg(long positionId, DateTimeInterval dates)
        {
            return ListTillegg(positionId, dates, null);
        }

        #endregion

        #region Lagre

        /// <summary>
        /// Throws MissingExtraReasonTextException when the extra's part requires a reason and
        /// Generelt is null or empty.
        /// </summary>
        public void LagreNyttTillegg(TilleggCargo cargo)
        {
            LagreNyttTillegg(cargo, null);
        }

        /// <summary>
        /// Runs the same reason-text check as LagreNyttTillegg, against the changed extra only.
        /// </summary>
        public void LagreEndretTillegg(TilleggCargo eksistrendeTillegg, TilleggCargo endretTillegg)
        {
            LagreEndretTillegg(eksistrendeTillegg, endretTillegg, null);
        }

        /// <summary>
        /// Saves the extra without the reason-text check and without touching AnsattDato or
        /// AnsattDatoJobb rows.
        /// </summary>
        public void LagreNyttTilleggUtenSjekkAvAnsattJobb(TilleggCargo cargo)
        {
            LagreNyttTilleggUtenSjekkAvAnsattJobb(cargo, null);
        }

        #endregion

        #region MoveDelerUttakToNewPosition

        /// <summary>
        /// moveFromStart chooses which side of point is moved; see the internal overload for how
        /// the range is built.
        /// </summary>
        public void MoveDelerUttakToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart)
        {
            MoveDelerUttakToNewPosition(oldPositionId, newPositionId, point, moveFromStart, null);
        }
 
        #endregion

        #region Lagre

        internal void LagreEndretTillegg(TilleggCargo eksistrendeTillegg, TilleggCargo endretTillegg,
                                         ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { eksistrendeTillegg, endretTillegg, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            var grunndataService = new GrunndataService();
            try
            {
                var deler = grunndataService.ListDeler(t);

                // FinnesId guards the indexer, so a DelNr missing from the parts list skips the
                // check rather than failing. IsNullOrEmpty lets a whitespace-only Generelt such as
                // " " pass here, whereas ValidateExtrasToSaveHaveMandatoryFieldsSet rejects it.
                if (deler.FinnesId(endretTillegg.DelNr) && deler[endretTillegg.DelNr].ReasonTextMandatory && String.IsNullOrEmpty(endretTillegg.Generelt))
                {
                    throw new MissingExtraReasonTextException("Reason text is missing for extra where it is required");
                }

                // Runs before the update, so the day is marked uncalculated and the job row for
                // endretTillegg.JobbNr exists with JobbKommerFra = 1 in the same transaction; t is
                // not null here, which LagreAnsattDatoOgAnsattDatoJobb requires.
                LagreAnsattDatoOgAnsattDatoJobb(endretTillegg, t);

                new TilleggSqlDB().LagreEndretTillegg(eksistrendeTillegg, endretTillegg, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av tillegg. Ansattnr=" + endretTillegg.AnsattNr +
                               " Dato: " + endretTillegg.Dato.ToShortDateString() + " DelNr: " +
                               endretTillegg.DelNr, e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        internal void LagreNyttTillegg(TilleggCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            var grunndataService = new GrunndataService();

            try
            {
                var deler = grunndataService.ListDeler(t);

                // Same part lookup and reason-text rule as LagreEndretTillegg: an unknown DelNr
                // passes, and a whitespace-only Generelt counts as present.
                if (deler.FinnesId(cargo.DelNr) && deler[cargo.DelNr].ReasonTextMandatory && String.IsNullOrEmpty(cargo.Generelt))
                {
                    throw new MissingExtraReasonTextException("Reason text is missing for extra where it is required");
                }

                // Flags the day and job row first, so a failure while writing the extra rolls them
                // back with it when this method owns t.
                LagreAnsattDatoOgAnsattDatoJobb(cargo, t);

                // Writes through the list path with a non-null t, so
                // SaveExtrasInListWithoutValidation neither aborts nor finalizes it; this method's
                // own handlers do that.
                SaveExtrasInListWithoutValidation(new List<TilleggCargo> { cargo }, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av tillegg. Ansattnr=" + cargo.AnsattNr +
                               " Dato: " + cargo.Dato.ToShortDateString() + " DelNr: " + cargo.DelNr, e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        #endregion

        #region SaveExtrasInListForPositionOnDate

        private void ValidateExtrasToSaveHaveMandatoryFieldsSet(List<TilleggCargo> extrasToSave, ITransactionHelper t)
        {
            // Get all parts (DelerCargo) so we can check for mandatory fields
            var allParts = _grunndataService.ListDeler(t).Values.ToDictionary(x => x.DelNr, x => x);

            foreach (var extra in extrasToSave)
            {
                // Find the extra part (DelerCargo)
                DelerCargo extraPart;
                // Extras whose DelNr has no matching part are not checked at all and pass through.
                // For a known part, whitespace-only reason text counts as missing, and the first
                // failing extra throws, so later extras are not examined.
                if (allParts.TryGetValue(extra.DelNr, out extraPart))
                {
                    // Validate that reason text is present if it is mandatory
                    if (extraPart.ReasonTextMandatory &&
                        string.IsNullOrWhiteSpace(extra.Generelt))
                    {
                        throw new MissingExtraReasonTextException(WinTid.WinTid_Extras_ReasonTextMandatory);
                    }

                    // Checked after the reason-text rule, so a part requiring both reports the
                    // missing reason first.
                    if (extraPart.CountryCodeMandatory)
                    {
                        if (!extra.CountryCodeId.HasValue)
                        {
                            throw new ValidationException(WinTid.CountryCodeMandatory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares whole DateTime values, time of day included, so an extra stamped 12:00 fails
        /// against a date at midnight on the same day.
        /// </summary>
        private void ValidateExtrasToSaveHaveValidDates(List<TilleggCargo> extrasToSave, DateTime date)
        {
            // Validate that all extras are for the given date
            if (extrasToSave.Any(x => x.Dato != date))
            {
                throw new ValidationException("This method only allows saving extras for the same date!");
            }
        }

        /// <summary>
        /// AnsattNr on the extra holds the position id, so it is compared with positionId directly.
        /// </summary>
        private void ValidateExtrasToSaveHaveValidPositionId(List<TilleggCargo> extrasToSave, long positionId)
        {
            // Validate that all extras are for the given position ID
            if (extrasToSave.Any(x => x.AnsattNr != positionId))
            {
                throw new ValidationException("This method only allows saving extras for the same position!");
            }
        }

        /// <summary>
        /// Makes sure an AnsattDato row exists for the day and that an unapproved day is
        /// recalculated.
        /// </summary>
        private void HandleDateCargoExistingAndSettingToUncalculated(long positionId, DateTime date, ITransactionHelper t)
        {
            var datecargo = _registreringService.HentAnsattDato(positionId, date, t);

            // If date cargo does not exist, create it anew
            if (datecargo == null)
            {
                // A missing row is created with BerFra set and saved; no separate uncalculated
                // call is made for a row created here.
                datecargo = new AnsattDatoCargo
                {
                    AnsattNr = positionId,
                    Dato = date,
                    BerFra = true
                };

                _registreringService.SaveAnsattDato(datecargo, t);
            }
            // If date cargo is not approved ("Godkjent" state) set it as 'Do not count as calculated'
            else if (datecargo.Godkjent == 0)
            {
                // Only Godkjent == 0 reaches this branch; any other Godkjent value leaves an
                // existing day untouched. The list-based call receives a single (date, positionId)
                // pair.
                var registreringService = new RegistreringService();
                registreringService.SetDaysUncalculatedForUnapprovedPositionDatesOrAll(new List<KeyValuePair<DateTime, long>> { new KeyValuePair<DateTime, long>(date, positionId) }, t);
            }
        }

        private void HandleAnsattDatoJobbUpdatesFromExtras(long positionId, DateTime date, List<TilleggCargo> extrasToSave, ITransactionHelper t)
        {
            // This date must also be flagged for each individual JobbNr
            // We need to look it up by only jobbnr
            var datecargos = _registreringService.ListAnsattDatoJobbForPosition(positionId, date, date, t);
            var jobCargosToAdd = new List<AnsattDatoJobbCargo>();
            var jobCargosToUpdate = new List<AnsattDatoJobbCargo>();
            foreach (var extra in extrasToSave)
            {
                // Skips an extra whose JobbNr and Dato already have a new row queued, so several
                // extras on a job with no stored row insert it once. The check looks only at
                // jobCargosToAdd, so each extra on a job with a stored row appends that same row
                // to jobCargosToUpdate again. Example: JobbNr 7, 7, 9 with only 9 stored gives one
                // insert for 7, the second 7 skipped, and 9 updated.
                if (jobCargosToAdd.Any(job => job.JobbNr == extra.JobbNr && job.Dato == extra.Dato)
                    == false)
                {
                    var datecargo = datecargos.FirstOrDefault(x => x.JobbNr == extra.JobbNr);
                    if (datecargo == null)
                    {
                        datecargo = new AnsattDatoJobbCargo(positionId, date, extra.JobbNr, 0, 0, 1);
                        jobCargosToAdd.Add(datecargo);
                    }
                    else
                    {
                        // A stored row is flagged with JobbKommerFra = 1 and queued for update
                        // rather than insert.
                        datecargo.JobbKommerFra = 1;
                        jobCargosToUpdate.Add(datecargo);
                    }
                }
            }

            // Save all AnsattDatoJobb entities that should be inserted
            if (jobCargosToAdd.Count > 0)
            {
                // New rows are written in one list call, while updates below are saved one call
                // per queued entry.
                _registreringService.SaveAnsattDatoJobbCargosInList(jobCargosToAdd, t);
            }

            // Save all AnsattDatoJobb entities that should be updated
            jobCargosToUpdate.ForEach(x => _registreringService.LagreAnsattDatoJobb(x, t));
        }

        /// <summary>
        /// Runs part rules first (reading parts through t), then date, then position; the first
        /// failure throws and nothing has been written yet.
        /// </summary>
        private void ValidateExtrasForPositionOnDate(List<TilleggCargo> extrasToSave, long positionId, DateTime date, ITransactionHelper t)
        {
            ValidateExtrasToSaveHaveMandatoryFieldsSet(extrasToSave, t);
            ValidateExtrasToSaveHaveValidDates(extrasToSave, date);
            ValidateExtrasToSaveHaveValidPositionId(extrasToSave, positionId);
        }

        /// <summary>
        /// Throws MissingExtraReasonTextException or ValidationException from the internal overload
        /// when an extra breaks a part rule or has another date or position.
        /// </summary>
        public void SaveExtrasInListForPositionOnDate(List<TilleggCargo> extrasToSave, long positionId, DateTime date)
        {
            SaveExtrasInListForPositionOnDate(extrasToSave, positionId, date, null);
        }

        /// <summary>
        /// List of extras to save, for the given ansattNr (This method will fail if the extras are not for the given date and the given ansattNr)
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="date"></param>
        /// <param name="extrasToSave"></param>
        /// <param name="transaction"></param>
        internal void SaveExtrasInListForPositionOnDate(List<TilleggCargo> extrasToSave, long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { extrasToSave, positionId, date, transaction });

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // Every check runs before the first write, so a rejected list leaves no change; the
            // AnsattDato, AnsattDatoJobb and extras writes that follow all go through t.
            try
            {
                // Null or empty input returns before validation. The finally block still runs, so
                // a transaction obtained here is finalized, but Log.TraceExit is skipped.
                if (extrasToSave.IsNullOrEmpty())
                {
                    return;
                }

                // 1. Validation of case-specific 'extra save' rules. (Cannot save extras on a different date or on a different position id)
                ValidateExtrasForPositionOnDate(extrasToSave, positionId, date, t);

                // 2. Handle AnsattDato (Make recalculate on the date)
                HandleDateCargoExistingAndSettingToUncalculated(positionId, date, t);

                // 3. Handle AnsattDatoJobb (Manage the "needs to get merged according to reglement" flag)
                HandleAnsattDatoJobbUpdatesFromExtras(positionId, date, extrasToSave, t);

                // 4. Save all extras in list
                SaveExtrasInListWithoutValidation(extrasToSave, t);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure saving extras for position on date", e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }
        }

        #endregion

        #region SaveExtrasInListWithoutValidation

        /// <summary>
        /// Unlike SaveExtrasInListForPositionOnDate, nothing in the list is checked before writing.
        /// </summary>
        public void SaveExtrasInListWithoutValidation(List<TilleggCargo> extrasToSave)
        {
            SaveExtrasInListWithoutValidation(extrasToSave, null);
        }

        internal void SaveExtrasInListWithoutValidation(List<TilleggCargo> extrasToSave, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { extrasToSave, transaction });

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Same early return as the position-on-date save: the finally block still
                // finalizes an owned transaction.
                if (extrasToSave.IsNullOrEmpty())
                {
                    return;
                }

                // No part, date or position checks and no AnsattDato or AnsattDatoJobb handling
                // happen here; the list goes straight to the data layer.
                _tilleggSqlDb.SaveExtraCargosInList(extrasToSave, t);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure saving extras in list", e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }
        }

        #endregion
  
        internal void LagreNyttTilleggUtenSjekkAvAnsattJobb(TilleggCargo cargo, ITransactionHelper transaction)
        {
            // Wraps the single cargo in a list and passes the caller's transaction, possibly null,
            // straight through, so SaveExtrasInListWithoutValidation decides whether to end it.
            SaveExtrasInListWithoutValidation(new List<TilleggCargo> { cargo }, transaction);
        }

        /// <summary>
        /// Henter tillegg for en ansatt på en bestemt dato.
        /// </summary>
        internal TilleggListe ListTillegg(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, dato, transaction });
            TilleggListe tillegger;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A one-day interval with dato as both start and end reuses the interval query of
                // the data layer.
                var dates = new DateTimeInterval(dato, dato);
                tillegger = new TilleggSqlDB().ListTillegg(ansattNr, dates, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved listing av tillegg for ansatt. Ansattnr=" + ansattNr +
                               " Dato: " + dato.ToShortDateString(), e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit(tillegger);
            return tillegger;
        }

        internal TilleggListe ListTillegg(long ansattNr, DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, dates, transaction });
            TilleggListe tillegger;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The interval is passed unchanged; the start and end dates appear only in the
                // failure log.
                tillegger = new TilleggSqlDB().ListTillegg(ansattNr, dates, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(
                    string.Format(
                        "En feil oppsto ved listing av tillegg for ansatt. Ansattnr={0} Datointervall: {1} og {2}",
                        ansattNr, dates.Start.ToShortDateString(), dates.End.ToShortDateString()),
                    e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit(tillegger);
            return tillegger;
        }

        /// <summary>
        /// Tar inn ett tilleggs-objekt og sletter det i databasen.
        /// </summary>
        internal void SlettTillegg(TilleggCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            var registreringService = new RegistreringService();
            // The day is marked uncalculated through t before the delete, so both changes share
            // the transaction.
            registreringService.SettDagTilUberegnet(cargo.AnsattNr, cargo.Dato, t);

            try
            {
                new TilleggSqlDB().SlettTillegg(cargo, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(
                    "En feil oppsto ved sletting av tillegg for ansatt. Ansattnr=" + cargo.AnsattNr +
                    " Dato: " + cargo.Dato.ToShortDateString() + " DelNr: " + cargo.DelNr, e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sletter alle Delertakuttak for en ansatt
        /// </summary>
        /// <param name="ansattNr">Ansattnr</param>
        /// <param name="fraDato">Slett fra og med en dato</param>
        /// <param name="tilDato">Slett til og med en dato</param>
        /// <param name="transaction"></param>
        internal void SlettAnsattTidsDataDelerUttak(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Scoped to ansattNr within fraDato to tilDato.
                new TilleggSqlDB().DeletePositionTimeDataDelerUttak(ansattNr, fraDato, tilDato, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (null == transaction) t.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Delete signoff/myk entries in date range
        /// </summary>
        /// <param name="fraDato">From date</param>
        /// <param name="tilDato">To date</param>
        /// <param name="transaction">Database transaction</param>
        internal void SlettAnsattTidsDataDelerUttak(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The data-layer call takes no position id here, only the date range.
                new TilleggSqlDB().SlettAnsattTidsDataDelerUttak(fraDato, tilDato, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);

                if (null == transaction) t.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }
 

        /// <summary>
        /// Hvis ansattDatoJobb ikke eksisterer opprettes den. Dagen settes til uberegnet.
        /// </summary>
        /// <param name="cargo">Tillegget som lagres</param>
        /// <param name="transaction">database transacation</param>
        private void LagreAnsattDatoOgAnsattDatoJobb(TilleggCargo cargo, ITransactionHelper transaction)
        {
            var registreringService = new RegistreringService();

            // Requires a live transaction and throws a plain Exception on null instead of
            // obtaining one; both callers, LagreNyttTillegg and LagreEndretTillegg, pass their t.
            if (null == transaction)
            {
                throw new Exception("Null transaction");
            }

            // Marks the day uncalculated, then fetches or creates the AnsattDatoJobb row for
            // cargo.JobbNr, sets JobbKommerFra to 1 and saves it, all in the same transaction.
            registreringService.SettDagTilUberegnet(cargo.AnsattNr, cargo.Dato, transaction);
            var jobbCargo = registreringService.GetansattJobbCreateIfNotExists(cargo.AnsattNr, cargo.Dato, cargo.JobbNr, transaction, null);
            jobbCargo.JobbKommerFra = 1;
            jobbCargo.JobbKommerFra = 1;
            registreringService.LagreAnsattDatoJobb(jobbCargo, transaction);
        }

        #region MoveDelerUttakToNewPosition

        internal void MoveDelerUttakToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldPositionId, newPositionId, point, moveFromStart, transaction });

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Begins with the full range between the WinTid minimum and maximum and cuts it at
                // point: with moveFromStart true the range is minimum to point, with false it is
                // point to maximum.
                DateTime start = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                DateTime end = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
                if (moveFromStart)
                {
                    end = point;
                }
                else
                {
                    start = point;
                }

                // Uses the shared _tilleggSqlDb instance with the range built above.
                _tilleggSqlDb.MoveDelerUttakToNewPosition(oldPositionId, newPositionId, start, end, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }
 
        #endregion

        #region DeleteFromDelerUttakByPositionInRange

        /// <summary>
        /// Deletes all DelerUttakByEmployeeInRange from a specific EmployeeId, in a range
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate">The date linked to the DelerUttakByEmployee</param>
        /// <param name="toDate"></param>
        public void DeleteFromDelerUttakByPositionInRange(long positionId, DateTime fromDate, DateTime toDate)
        {
            DeleteFromDelerUttakByPositionInRange(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Deletes all DelerUttakByEmployeeInRange from a specific PositionId, in a range
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate">The date linked to the DelerUttakByEmployee</param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        internal void DeleteFromDelerUttakByPositionInRange(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // The entry trace receives an anonymous object here, where most methods in this class
            // pass an object array.
            Log.TraceEntry(new { positionId, fromDate, toDate, transaction });

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _tilleggSqlDb.DeleteFromDelerUttakByPositionInRange(positionId, fromDate, toDate, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }
 
        #endregion

        #region ListTilleggForPositionInDateRange
 
        /// <summary>
        /// Lists all tillegg for a given position within a date range
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        public List<TilleggCargo> ListTilleggForPositionInDateRange(long positionId, DateTime fromDate, DateTime toDate)
        {
            return ListTilleggForPositionInDateRange(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Lists all tillegg for a given position within a date range
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        internal List<TilleggCargo> ListTilleggForPositionInDateRange(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, fromDate, toDate, transaction });

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<TilleggCargo> tillegger;
            try
            {
                // Returns the data layer's List<TilleggCargo> directly, unlike ListTillegg, which
                // returns a TilleggListe.
                tillegger = _tilleggSqlDb.ListTilleggForPositionInDateRange(positionId, fromDate, toDate, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (null == transaction) t.Abort();
                throw;
            }
            finally
            {
                if (null == transaction) t.FinalizeTransaction();
            }

            Log.TraceExit(tillegger);
            return tillegger;
        }
 
        #endregion
    }
}
