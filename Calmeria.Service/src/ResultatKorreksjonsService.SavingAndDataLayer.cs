/*
 * Saves, reads and deletes daily results and result corrections, and moves or copies them from one
 * position to another. The service methods hand each call to ResultatKorreksjonSqlDb, and to
 * RegistreringService for the ansatt date and job rows. Every method with a transaction argument
 * follows one ownership rule. The object comes from DataHelper.GetTransactionObject. When the
 * caller passed null, the method aborts it on error and finalizes it in finally. Otherwise the
 * caller keeps control of commit and rollback. The public overloads pass null, so each of their
 * calls runs in its own transaction. LagreDagligResultater is the richest path: for each result it
 * checks the lock, makes sure an ansatt date row and a job row exist, and only then writes the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Resultat;
using Calmeria.DataAccess.Resultat;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Jobb;
using Calmeria.DataAccess.Prosjekt;
using Calmeria.Resources;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service
{
    /// <summary>
    /// Tjeneste for regbl.aktivitet (tidspost).
    /// </summary>  
    public partial class ResultatKorreksjonsService : AbstractService
    {
        /// <summary>
        /// Lagrer resulater for en kategori/jobb mot ett antall dager for en ansatt.
        /// </summary>
        /// <param name="liste">Resultater som skal lagres.</param>
        /// <param name="transaction"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void LagreDagligResultater(
                        DagligResultatTabellListe liste,
                        ITransactionHelper transaction)
        {
            // New instances are made on each call. The SQL object writes the results, and
            // registreringService reads and creates the ansatt date and job rows that each result
            // depends on.
            var resultatKorreksjonsSqlDb = new ResultatKorreksjonSqlDb();
            var registreringService = new RegistreringService();
            // Every later read and write in this method uses the same transactionObject, so the
            // date rows, job rows and results for the whole list land in one transaction.
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            if (liste.Count > 0)
            {
                try
                {
                    // The dates are collected so that one query covers the span from the earliest
                    // to the latest date for all AnsattNr values in the list. For example, results
                    // on the 3rd, 5th and 9th give a single lookup from the 3rd to the 9th. Min
                    // and Max would throw on an empty sequence, but the Count check above rules
                    // that out.
                    var dates = liste.Values.Select(x => x.Dato).ToList();
                    var ansattDatoer = registreringService.ListAnsattDato(
                        liste.Values.Select(x => x.AnsattNr).ToList(), dates.Min(), dates.Max(), transactionObject);
                    // Grouping by AnsattNr lets the loop find the rows for a cargo by picking its
                    // group and then filtering on the date, instead of scanning every row.
                    var ansattDatoerGrouped =
                        ansattDatoer.Select(x => x.Value).GroupBy(x => x.AnsattNr).ToList();
                    // The map is indexed first by AnsattNr and then by date, and each entry has a
                    // SkjemaNr. The loop reads it only when it must create an ansatt date row for
                    // a future date.
                    var map = GetPositionDateSchemeMap(liste, transactionObject);
                    // Each cargo goes through the same steps in order: lock check, ansatt date
                    // row, job row with origin, then the result itself. An exception at any cargo
                    // leaves the loop, and when this method owns the transaction it is aborted.
                    foreach (var cargo in liste.Values)
                    {
                        //also need to check if data is changed.
                        if (cargo.IsChanged && !cargo.BypassLock && CheckIfActivityAllocationIsLocked(cargo.AnsattNr, cargo.Dato, cargo.JobbNr, cargo.KategoriNr, transactionObject))
                        {
                            // The lock is checked only for cargos that are changed and not flagged
                            // BypassLock. An unchanged cargo is saved even on a locked allocation.
                            throw new CouldNotSaveDataException("Cannot change locked allocation.");
                        }
                        // If AnsattNr has no group, FirstOrDefault gives null and the ?? turns
                        // that into an empty list. This way both "no AnsattNr" and "no row on this
                        // date" reach the creation branch.
                        var ansattDatoerList = ansattDatoerGrouped.FirstOrDefault(x => x.Key == cargo.AnsattNr)
                            ?.Where(x => x.Dato == cargo.Dato).Select(x => x).ToList() ?? new List<AnsattDatoCargo>();
                        // No ansatt date row exists yet for this AnsattNr and date, so one is
                        // built from the cargo's AnsattNr and Dato.
                        if (ansattDatoerList is not { Count: > 0 })
                        {
                            var ansattDatoCargo = new AnsattDatoCargo
                            {
                                AnsattNr = cargo.AnsattNr,
                                Dato = cargo.Dato
                            };
                            // Only dates strictly after today need a scheme. For example, if today
                            // is the 10th, a cargo dated the 10th is saved with just AnsattNr and
                            // Dato. A cargo dated the 11th needs a map entry for that AnsattNr and
                            // the 11th, or the exception below is thrown.
                            if (cargo.Dato > DateTime.Today)
                            {
                                var dateFound = false;
                                if (map.TryGetValue(cargo.AnsattNr, out var list))
                                {
                                    if (list.TryGetValue(cargo.Dato, out var positionCalculationSchemaCargo))
                                    {
                                        dateFound = true;
                                        // MSkjema comes from the scheme active on that date, and
                                        // PSkjema is set explicitly to int.MinValue rather than
                                        // left at its default.
                                        ansattDatoCargo.MSkjema = positionCalculationSchemaCargo.SkjemaNr;
                                        ansattDatoCargo.PSkjema = int.MinValue;
                                    }
                                }

                                if (!dateFound)
                                {
                                    // This is thrown before any write for this cargo. When the
                                    // transaction is owned here, the rows already written for
                                    // earlier cargos are part of the aborted transaction.
                                    throw new WinTidApplicationException(
                                        $"Tried adding a future ansatt_dato entry on {cargo.Dato.ToShortDateString()} for {cargo.AnsattNr} witout any scheme active on date");
                                }
                            }
                            // The date row is written inside the shared transaction before the job
                            // row and the result, so the writes that follow see it.
                            registreringService.LagreAnsattDato(ansattDatoCargo, transactionObject);
                        }
                        else
                        {
                            // When a row already exists, only the first match is checked. If
                            // ProdOverfort is set, the whole save is refused with the localized
                            // message.
                            if (ansattDatoerList.First().ProdOverfort)
                            {
                                throw new CouldNotSaveDataException(WinTid.WinTid_Generell_CantChangeTransferredAllocation);
                            }
                        }

                        // Gets the job row for AnsattNr, date and JobbNr, creating it if it is
                        // missing, so that every saved result has a job row for its date.
                        var ansattJobb = registreringService.GetansattJobbCreateIfNotExists(cargo.AnsattNr, cargo.Dato, cargo.JobbNr, transactionObject, true);

                        // The result's origin is copied onto the job row, and int.MinValue is
                        // stored as 0. For example, DagligResultatKommerFra = int.MinValue is
                        // saved as 0, and 3 is saved as 3.
                        ansattJobb.JobbKommerFra = cargo.DagligResultatKommerFra;
                        if (ansattJobb.JobbKommerFra == Int32.MinValue)
                        {
                            ansattJobb.JobbKommerFra = 0;
                        }
                        registreringService.LagreAnsattDatoJobb(ansattJobb, transactionObject);
                        // The result row is written last, after its date and job rows exist in the
                        // same transaction.
                        resultatKorreksjonsSqlDb.LagreDagligResultater(cargo, transactionObject);
                    }
                }
                catch (Exception)
                {
                    // The abort happens only when this method owns the transaction. The bare throw
                    // keeps the original exception and stack trace for the caller.
                    if (transaction == null)
                    {
                        transactionObject.Abort();
                    }
                    throw;
                }
                finally
                {
                    // Finally runs after the catch as well. So an owned transaction gets Abort and
                    // then FinalizeTransaction on failure, and only FinalizeTransaction on
                    // success.
                    if (transaction == null)
                    {
                        transactionObject.FinalizeTransaction();
                    }
                }
            }                             
        }

        /// <summary>
        /// Lagre endringer for <paramref name="dailyResult"/> 
        /// </summary>
        /// <param name="dailyResult"></param>
        /// <param name="transaction"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SaveDailyResult(
            DagligResultatTabellCargo dailyResult, 
            ITransactionHelper transaction)
        {
            // Writes a single result row directly. Unlike LagreDagligResultater, it does no lock
            // check and does not create the date or job rows. The copy method below sets IsNew on
            // the cargo before calling this.
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var resultatKorreksjonsSqlDb = new ResultatKorreksjonSqlDb();
            try
            {
                resultatKorreksjonsSqlDb.LagreDagligResultater(dailyResult, transactionObject);
            }
            catch (Exception)
            {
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
        /// Reads the corrections for one AnsattNr and date. A failure is logged with both values
        /// before the owned transaction is aborted and the exception rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal ResultatKorreksjonListe ListResultCorrections(
                        Int64 ansattNr,
                        DateTime dato,
                        ITransactionHelper transaction)
        {
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                return new ResultatKorreksjonSqlDb().ListResultCorrections(ansattNr, dato, transactionObject);
            }
            catch (Exception exception)
            {
                Log.TraceCatch("En feil oppsto ved henting av resultatkorreksjonsliste for ansatt:" + ansattNr + "Dato: " + dato.ToLongDateString(), exception);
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
        /// Replaces all corrections for ansattNr on date with the given list. First the list is
        /// validated, then the day is marked as not calculated, then the existing corrections are
        /// deleted, and then each cargo is inserted.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void LagreResultatKorreksjon(
            ResultatKorreksjonListe liste,
            Int64 ansattNr,
            DateTime date,
            ITransactionHelper transaction)
        {            
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            var registreringService = new RegistreringService();
            var resultatKorreksjonsSqlDb = new ResultatKorreksjonSqlDb();            
            try
            {
                // Validation runs before any write, so an over-long reason text leaves the stored
                // corrections untouched.
                ValidateResultCorrections(liste);
                // The day is marked as not calculated before the corrections change, within the
                // same transaction.
                registreringService.SettDagTilUberegnet(ansattNr, date, transactionObject, true);

                // Deleting before inserting means that saving the same list twice does not
                // duplicate rows. An empty list simply clears all corrections for that day.
                resultatKorreksjonsSqlDb.SlettResultatkorreksjoner(ansattNr, date, transactionObject);

                foreach (var cargo in liste.Values)
                {                    
                    // The loop uses each cargo's own AnsattNr, Dato and JobbNr, while the delete
                    // above used the method's parameters. The returned job row is discarded,
                    // because only its existence matters here.
                    registreringService.GetansattJobbCreateIfNotExists(cargo.AnsattNr, cargo.Dato, cargo.JobbNr, transactionObject);
                    resultatKorreksjonsSqlDb.LagreResultatKorreksjon(cargo, transactionObject);
                }                
            }
            catch (Exception exception)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av resultatkorreksjonsliste for ansatt:" + ansattNr + "Dato: " + date.ToLongDateString(), exception);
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
        /// Updates positionId, oldPositionId, positionType and projectId in result correction
        /// </summary>
        /// <param name="resultCorrectionList"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdatePositionInResultCorrection(ResultatKorreksjonListe resultCorrectionList)
        {
            // Passing null makes the internal overload own the transaction: it finalizes it on
            // success and aborts it on error.
            UpdatePositionInResultCorrection(resultCorrectionList, null);
        }

        /// <summary>
        /// Updates positionId, oldPositionId, positionType and projectId in result correction
        /// </summary>
        /// <param name="resultatKorreksjonListe"></param>
        /// <param name="transaction"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void UpdatePositionInResultCorrection(
            ResultatKorreksjonListe resultatKorreksjonListe, ITransactionHelper transaction)
        {
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            // If no correction list is received, do nothing
            if (!resultatKorreksjonListe.Any())
            {
                return;
            }
            try
            {
                // We assume and force correction list only contains data for 1 employee
                _resultatKorreksjonSqlDb.DeleteInResultsFromPositions(new List<Int64> { resultatKorreksjonListe.First().Value.AnsattNr }, transactionObject);
                // The delete runs once for the first entry's AnsattNr before anything is saved.
                // After that, the loop writes every entry in the order the list enumerates them.
                foreach (var resultatKorreksjonCargo in resultatKorreksjonListe)
                {
                    var cargo = resultatKorreksjonCargo.Value;

                    // This uses the shared _resultatKorreksjonSqlDb field rather than a new
                    // instance.
                    _resultatKorreksjonSqlDb.SavePositionInResultCorrection(cargo, transactionObject);
                }
            }
            catch (Exception)
            {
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
        /// Throws on the first entry whose Aarsaktekst is longer than MaxLengthForReasonText. With
        /// a limit of N, a text of N characters passes and N+1 throws. A null text passes, because
        /// the null-conditional Length compares as false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateResultCorrections(ResultatKorreksjonListe liste)
        {
            foreach (var item in liste.Values)
            {
                if (item.Aarsaktekst?.Length > MaxLengthForReasonText)
                {
                    // The message is put together from localized resources: the field name plus
                    // the maximum-length text filled in with the limit.
                    throw new ValidationException(WinTid.ReasonForEdit + " - " + string.Format(WinTid.MustNotExceed, MaxLengthForReasonText));
                }
            }
        }

        /// <summary>
        /// Check if allocation is locked
        /// </summary>
        /// <param name="ansattNr"></param>
        /// <param name="dato"></param>
        /// <param name="jobbNr"></param>
        /// <param name="kategoriNr"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Boolean CheckIfActivityAllocationIsLocked(Int64 ansattNr, DateTime dato, Int64 jobbNr, Int32 kategoriNr)
        {
            // Passing null means the lock is read in a transaction that is finalized as soon as
            // the read is done.
            return CheckIfActivityAllocationIsLocked(ansattNr, dato, jobbNr, kategoriNr, null);
        }

        /// <summary>
        /// Check if allocation is locked
        /// </summary>
        /// <param name="ansattNr"></param>
        /// <param name="dato"></param>
        /// <param name="jobbNr"></param>
        /// <param name="kategoriNr"></param>
        /// <param name="transaction"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Boolean CheckIfActivityAllocationIsLocked(Int64 ansattNr, DateTime dato, Int64 jobbNr, Int32 kategoriNr, ITransactionHelper transaction)
        {
            // The answer comes entirely from the SQL query for the four keys.
            // LagreDagligResultater calls this with its shared transaction, so the check sees rows
            // already written earlier in that batch.
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                return new ResultatKorreksjonSqlDb().CheckIfActivityAllocationIsLocked(ansattNr, dato, jobbNr, kategoriNr, transactionObject);
            }
            catch (Exception)
            {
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void NyDagligResultat(DagligResultatTabellCargo cargo)
        {
            // Passing null makes the internal overload own and finalize the transaction.
            NyDagligResultat(cargo, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void NyDagligResultat(DagligResultatTabellCargo cargo, ITransactionHelper transaction)
        {
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            var resultatKorreksjonsSqlDb = new ResultatKorreksjonSqlDb();
            try
            {                
                // Inserts one new daily result row, with no lock check and no creation of date or
                // job rows.
                resultatKorreksjonsSqlDb.NyDagligResultat(cargo, transactionObject);                
            }
            catch (Exception)
            {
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculationInsertDagligResultatBatch(List<DagligResultatTabellCargo> results)
        {
            // Passing null gives the batch its own transaction, which is finalized after the
            // insert.
            CalculationInsertDagligResultatBatch(results, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void CalculationInsertDagligResultatBatch(List<DagligResultatTabellCargo> results, ITransactionHelper transaction)
        {
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The whole list is handed over in one call on the shared field. How it is split
                // into statements is left to the SQL layer.
                _resultatKorreksjonSqlDb.CalculationInsertDagligResultatBatch(results, transactionObject);
            }
            catch (Exception)
            {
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DagligResultatTabellCargo HentDagligResultat(Int64 ansattNr, DateTime dato, Int64 jobbNr, Int32 kategoriNr)
        {
            // Passes null as the transaction for a read of a single result by its four keys.
            return HentDagligResultat(ansattNr, dato, jobbNr, kategoriNr, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private DagligResultatTabellCargo HentDagligResultatInternal(Int64 ansattNr, DateTime dato, Int64 jobbNr, Int32 kategoriNr, ITransactionHelper transaction)
        {
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {                
                var resultatKorreksjonSqlDb = new ResultatKorreksjonSqlDb();
                // Whatever the SQL layer returns for the four keys is passed back unchanged.
                return resultatKorreksjonSqlDb.HentDagligResultat(ansattNr, dato, jobbNr, kategoriNr, transactionObject);
            }
            catch (Exception)
            {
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNrInternal(Int64 ansattNr, DateTime date, Int64 jobbNr, Int32 kategoriNr)
        {
            // Passes null as the transaction for the delete by the four keys.
            DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNr(ansattNr, date, jobbNr, kategoriNr, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNrInternal(Int64 ansattNr, DateTime date, Int64 jobbNr, Int32 kategoriNr, ITransactionHelper transaction)
        {
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var resultatKorreksjonsSqlDb = new ResultatKorreksjonSqlDb();
            try
            {
                resultatKorreksjonsSqlDb.DeleteDagligResultatForAnsattPaaDatoMedJobbNrOgKategoriNr(ansattNr, date, jobbNr, kategoriNr, transactionObject);
            }
            catch (Exception exception)
            {
                // The log entry includes AnsattNr and the date in its default string form, and
                // then the owned transaction is aborted.
                Log.TraceCatch("En feil oppsto ved sletting av resultatkorreksjonsliste for ansatt:" + ansattNr + "Dato: " + date, exception);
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
        /// Migrate result corrections from <paramref name="oldPositionId"/> to <paramref name="newPositionId"/>,
        /// replacing old corrections in the new timespan if any. Only for non-calculated result corections.
        /// </summary>
        /// <param name="oldPositionId"></param>
        /// <param name="newPositionId"></param>
        /// <param name="date"></param>
        /// <param name="copyFromStart"></param>
        /// <param name="transaction"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CopyResultCorrectionsToNewPositionInternal(Int64 oldPositionId, Int64 newPositionId, DateTime date, Boolean copyFromStart, ITransactionHelper transaction)
        {
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The range is open-ended on one side. With copyFromStart it runs from the WinTid
                // minimum up to date; otherwise it runs from date up to the WinTid maximum. For
                // example, with date = the 15th and copyFromStart true, the range is the minimum
                // to the 15th.
                var startDate = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                var endDate = SupportLibrary.SupportLib.PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
                if (copyFromStart)
                {
                    endDate = date;
                }
                else
                {
                    startDate = date;
                }
                // When the old position has no calculated results in the range, the method returns
                // early. Because that return is inside try, finally still finalizes an owned
                // transaction.
                var deleteInList = ListCalculatedDailyResults(oldPositionId, startDate, endDate, transactionObject);
                if (deleteInList.Count == 0)
                {
                    return;
                }
                // The new position's existing results in the same range are read once, so each
                // copied row can be marked as new or existing.
                var existingDeleteLst = ListCalculatedDailyResults(newPositionId, startDate, endDate, transactionObject);
                foreach (var result in deleteInList)
                {
                    var resultCargo = result.Value;
                    // The cargo read for the old position is retargeted by changing its AnsattNr.
                    // Nothing is deleted from the old position here.
                    resultCargo.AnsattNr = newPositionId;
                    // A match needs AnsattNr, date, JobbNr and KategoriNr to be equal. For
                    // example, if the old position has the 15th, job 7, category 2 and the new
                    // position already has the same row, IsNew becomes false; otherwise it is
                    // true.
                    var existingCargo = existingDeleteLst.Values.FirstOrDefault(r => r.AnsattNr == newPositionId
                        && r.Dato == resultCargo.Dato && r.JobbNr == resultCargo.JobbNr && r.KategoriNr == resultCargo.KategoriNr);

                    resultCargo.IsNew = existingCargo == null;
                    // The non-null transactionObject is passed on, so SaveDailyResult neither
                    // aborts nor finalizes it. This method does that for the whole copy.
                    SaveDailyResult(resultCargo, transactionObject);
                }
            }
            catch (Exception)
            {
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
        /// Migrate calculated result corrections from <paramref name="oldPositionId"/> to <paramref name="newPositionId"/>,
        /// preserving old corrections in the new timespan if any. Only for calculated result corections.
        /// This operation cleverly removes duplicates in the new timespan. If executed in original range, no changes should be made.
        /// </summary>
        /// <param name="oldPositionId"></param>
        /// <param name="newPositionId"></param>
        /// <param name="date"></param>
        /// <param name="moveFromStart"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void MoveResultCorrectionsToNewPositionInternal(
            Int64 oldPositionId, 
            Int64 newPositionId, 
            DateTime date, 
            Boolean moveFromStart)
        {
            // Passes null as the transaction, so the move runs in a transaction of its own.
            MoveResultCorrectionsToNewPosition(oldPositionId, newPositionId, date, moveFromStart, null);
        }

        /// <summary>
        /// Migrate calculated result corrections from <paramref name="oldPositionId"/> to <paramref name="newPositionId"/>,
        /// preserving old corrections in the new timespan if any. Only for calculated result corections.
        /// This operation cleverly removes duplicates in the new timespan. If executed in original range, no changes should be made.
        /// </summary>
        /// <param name="oldPositionId"></param>
        /// <param name="newPositionId"></param>
        /// <param name="date"></param>
        /// <param name="moveFromStart"></param>
        /// <param name="transaction"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void MoveResultCorrectionsToNewPositionInternal(
            Int64 oldPositionId,
            Int64 newPositionId,
            DateTime date,
            Boolean moveFromStart,
            ITransactionHelper transaction)
        {
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The date range is built the same way as in the copy method. Here the whole move
                // is then done by a single SQL call, and no rows are read in this class.
                var startDate = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                var endDate = SupportLibrary.SupportLib.PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
                if (moveFromStart)
                {
                    endDate = date;
                }
                else
                {
                    startDate = date;
                }

                _resultatKorreksjonSqlDb.MoveResultCorrectionsToNewPosition(oldPositionId, newPositionId, startDate, endDate, transactionObject);
            }
            catch (Exception)
            {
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<DateTime, List<DagligResultatTabellCargo>> ListDagligResultaterByDayInternal(Int64 positionId,
            DateTime startDate, DateTime endDate)
        {
            // Passes null as the transaction for the read grouped by day.
            return ListDagligResultaterByDay(positionId, startDate, endDate, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<DateTime, List<DagligResultatTabellCargo>> ListDagligResultaterByDayInternal(Int64 positionId,
            DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The result comes back keyed by date, with a list of results for each day. The
                // final true argument is passed straight through to the SQL layer.
                return _resultatKorreksjonSqlDb.ListDagligResultaterByDay(positionId, startDate, endDate, transactionObject, true);
            }
            catch (Exception)
            {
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

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<ResultatkorreksjonCargo> ListResultatKorreksjonForPositionInternal(Int64 positionId,
            DateTime fromDate, DateTime toDate)
        {
            // Passes null as the transaction for the read of corrections by position and period.
            return ListResultatKorreksjonForPosition(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// List result corrections by position and time span
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<ResultatkorreksjonCargo> ListResultatKorreksjonForPositionInternal(Int64 positionId, 
            DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The sequence from the SQL layer is returned as it is, before finally finalizes
                // an owned transaction.
                return _resultatKorreksjonSqlDb.ListResultatKorreksjonForPosition(positionId, fromDate, toDate, transactionObject);
            }
            catch (Exception)
            {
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
    }
}
