/*
 * Handles jobs and pfield records at the service layer. It reads a job, lists pfield setups for a
 * position or a user, inserts and updates pfields, and sets a job's status, start and end. It also
 * checks whether jobs, pfields and names exist or are referenced, and deletes jobs and pfields.
 * Nearly every operation is a pair: a public overload that passes a null transaction, and an
 * internal or private overload that takes an ITransactionHelper. That overload gets txo from
 * DataHelper.GetTransactionObject and does its work through JobbSqlDB or another service with txo.
 * Only when it was given null does it abort txo on failure and finalize it in finally; a caller's
 * transaction is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Jobb
{
    public partial class JobbService : AbstractService
    {
        /// <summary>
        /// Reads one job through JobbSqlDB using txo. When the transaction argument was null the
        /// method owns txo: a failure is logged, txo is aborted and the exception rethrown, and the
        /// finally block finalizes txo on both paths, so after a failure Abort runs before
        /// FinalizeTransaction. A caller-supplied transaction is neither aborted nor finalized
        /// here, so the caller can keep using it after this read.
        /// </summary>
        internal JobbCargo HentJobb(long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobbNr, transaction });
            // GetTransactionObject receives the caller's transaction or null; the later abort and
            // finalize decisions test the original transaction argument, not txo.
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            JobbCargo cargo;
            try
            {
                cargo = new JobbSqlDB().HentJobb(jobbNr, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(@"Feil under henting av jobb med angitt jobbNr", exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                // A bare throw rethrows the original exception with its stack trace after the
                // abort, so callers see the data-layer error rather than a new one.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            // The trace and return sit after the try, so they run only when the read succeeded.
            Log.TraceExit(cargo);
            return cargo;
        }
        /// <summary>
        /// Public entry point; the null transaction makes the internal overload run the lookup in a
        /// transaction of its own.
        /// </summary>
        public StringIdOgStringListe ListPfeltOppsettPaaAnsattEllerBruker(long positionId, string brukerId)
        {
            return ListPfeltOppsettPaaAnsattEllerBruker(positionId, brukerId, null);
        }
        /// <summary>
        /// Returns the pfield setup either for a position or for a user, with long.MinValue marking
        /// an unspecified position. A real positionId wins even when brukerId is also set:
        /// positionId 42 with brukerId "u1" goes to AnsattService, while long.MinValue with "u1"
        /// goes to BrukerService.
        /// </summary>
        internal StringIdOgStringListe ListPfeltOppsettPaaAnsattEllerBruker(long positionId, string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, brukerId, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            // Rejects the call when neither key is usable: long.MinValue together with a null or
            // empty brukerId throws ArgumentException before either service is asked.
            if (positionId == long.MinValue && string.IsNullOrEmpty(brukerId))
            {
                throw new ArgumentException(@"If ansattNr is unspecified (long.MinValue), then brukerId MUST be set.");
            }
            StringIdOgStringListe cargo;
            try
            {
                if (positionId != long.MinValue)
                {
                    // Both branches hand txo to the other service, so its reads share this
                    // method's transaction.
                    var ansattService = new AnsattService();
                    cargo = ansattService.ListPfieldFiltersForPositionAsStringIdList(positionId, txo);
                }
                else
                {
                    BrukerService brukerService = new BrukerService();
                    cargo = brukerService.ListPfeltOppsettForBruker(brukerId, txo);
                }
            }
            catch
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            // Reached only when the chosen service returned; the traced value is whichever
            // branch's list was produced.
            Log.TraceExit(cargo);
            return cargo;
        }

        public StringIdOgStringListe ListPfeltOppsettPaaAnsatt(long positionId)
        {
            return ListPfeltOppsettPaaAnsatt(positionId, null);
        }
        /// <summary>
        /// Position-only form of the lookup above, without the user fallback and without the
        /// long.MinValue check, so that value reaches AnsattService as it is.
        /// </summary>
        internal StringIdOgStringListe ListPfeltOppsettPaaAnsatt(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            StringIdOgStringListe cargo;
            try
            {
                var ansattService = new AnsattService();
                cargo = ansattService.ListPfieldFiltersForPositionAsStringIdList(positionId, txo);
            }
            catch
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        public StringIdOgStringListe ListPfeltOppsettPaaBruker(string brukerId)
        {
            return ListPfeltOppsettPaaBruker(brukerId, null);
        }
        /// <summary>
        /// User-only counterpart; brukerId is passed on without the null or empty check that the
        /// combined method makes.
        /// </summary>
        internal StringIdOgStringListe ListPfeltOppsettPaaBruker(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerId, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            StringIdOgStringListe cargo;
            try
            {
                BrukerService brukerService = new BrukerService();
                cargo = brukerService.ListPfeltOppsettForBruker(brukerId, txo);
            }
            catch
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Public overload; the pfield is saved in a transaction owned by the internal overload.
        /// </summary>
        public void SavePField(PfeltCargo pfieldCargo, bool forceRowUpdate)
        {
            SavePField(pfieldCargo, forceRowUpdate, null);
        }
        /// <summary>
        /// Chooses between insert and update from the cargo's own flags: a new cargo is inserted,
        /// and an existing one is updated only when it reports a change or forceRowUpdate is true.
        /// Example: IsNew false, IsChanged false and forceRowUpdate false makes no database call at
        /// all, yet an owned transaction is still finalized.
        /// </summary>
        internal void SavePField(PfeltCargo pfieldCargo, bool forceRowUpdate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { pfieldCargo, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                JobbSqlDB sqldb = new JobbSqlDB();

                // IsNew is tested first, so a new cargo is inserted even when forceRowUpdate is
                // true.
                if (pfieldCargo.IsNew)
                {
                    sqldb.NewPField(pfieldCargo, txo);
                }
                else if (forceRowUpdate || (pfieldCargo.IsChanged))
                {
                    // Update path for an existing pfield; forceRowUpdate lets a caller write the
                    // row even when IsChanged is false.
                    sqldb.UpdatePField(pfieldCargo, txo);
                }
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public void AddPfieldList(PfeltTypeEnum pfieldType, List<PfeltCargo> pfieldList)
        {
            AddPfieldList(pfieldType, pfieldList, null);
        }
        /// <summary>
        /// Writes a list of pfields of one type by passing each group that Batch produces to the
        /// data layer. Unlike the other methods here it uses the _jobbSqlDb field rather than a new
        /// JobbSqlDB.
        /// </summary>
        internal void AddPfieldList(PfeltTypeEnum pfieldType, List<PfeltCargo> pfieldList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { new { pfieldType, pfieldList, transaction } });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Data access has a limitation of 2100 parameters per sql statement, which currently equates to around 
                // 300-350 max values in each sql insert statement.
                // This is a safer call even if a small number of pfelts, but if python code manages to create more 
                // with a single call, it is split up.
                foreach (var pfeltCargoList in pfieldList.Batch(1))
                {
                    // ToList materializes the group before the call. Every call shares txo, so
                    // when the method owns the transaction and a later group fails, Abort is
                    // called on the same transaction the earlier groups wrote through.
                    _jobbSqlDb.AddPfieldList(pfieldType, pfeltCargoList.ToList(), txo);
                }
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        /// <summary>
        /// Public overload taking the status as the enum; a null transaction gives the update its
        /// own transaction.
        /// </summary>
        public void UpdateJobStatus(long jobbNr, JobbStatusEnum status)
        {
            UpdateJobStatus(jobbNr, status, null);
        }
        /// <summary>
        /// Casts the enum to its underlying int before handing it, with the job number, to
        /// UpdateJobSetJobEnded.
        /// </summary>
        internal void UpdateJobStatus(long jobbNr, JobbStatusEnum jobbStatusEnum, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobbNr, jobbStatusEnum, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                var sqldb = new JobbSqlDB();
                sqldb.UpdateJobSetJobEnded(jobbNr, (int)jobbStatusEnum, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public void UpdateJobStartDateAndStatus(long jobNr, int jobStatus, DateTime dateTime)
        {
            UpdateJobStartDateAndStatus(jobNr, jobStatus, dateTime, null);
        }
        /// <summary>
        /// Takes the status as a plain int, unlike UpdateJobStatus and FinishJob, and passes it
        /// with the job number and dateTime to UpdateJobStartDateAndJobStatus without any check
        /// here.
        /// </summary>
        internal void UpdateJobStartDateAndStatus(long jobNr, int jobStatus, DateTime dateTime, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobNr, jobStatus, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                var sqldb = new JobbSqlDB();
                sqldb.UpdateJobStartDateAndJobStatus(jobNr, jobStatus, dateTime, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        public void FinishJob(long jobNr, JobbStatusEnum jobStatus, DateTime dateTime)
        {
            FinishJob(jobNr, jobStatus, dateTime, null);
        }
        /// <summary>
        /// Hands the job number, the enum status and dateTime to JobbSqlDB.FinishJob as they are;
        /// the enum is not cast here, in contrast to UpdateJobStatus.
        /// </summary>
        internal void FinishJob(long jobNr, JobbStatusEnum jobStatus, DateTime dateTime, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobNr, jobStatus, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                var sqldb = new JobbSqlDB();
                sqldb.FinishJob(jobNr, jobStatus, dateTime, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        public LongIdOgStrengListe GetAnsattDatoSisteJobb(long ansattNr, DateTime dato)
        {
            return GetAnsattDatoSisteJobb(ansattNr, dato, null);
        }
        /// <summary>
        /// Looks up data for one employee number and date through GetAnsattDatoSisteJobb. The catch
        /// clause has no exception variable and no logging; it only aborts an owned transaction
        /// before rethrowing.
        /// </summary>
        internal LongIdOgStrengListe GetAnsattDatoSisteJobb(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, dato, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            LongIdOgStrengListe result;
            try
            {
                result = new JobbSqlDB().GetAnsattDatoSisteJobb(ansattNr, dato, txo);
            }
            catch
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        public Pair<double, double> GetCountAndDisabledShipForJob(long jobNumber)
        {
            return GetCountAndDisabledShipForJob(jobNumber, null);
        }
        /// <summary>
        /// Private overload; it returns the Pair from JobbSqlDB unchanged, and its exit trace
        /// records no value.
        /// </summary>
        private Pair<double, double> GetCountAndDisabledShipForJob(long jobNumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobNumber, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            Pair<double, double> countAndDisabled;
            try
            {
                countAndDisabled = new JobbSqlDB().GetCountAndDisabledShipForJob(jobNumber, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
            return countAndDisabled;
        }
        public void DeleteJobb(long jobbNr)
        {
            DeleteJobb(jobbNr, null);
        }
        /// <summary>
        /// Deletes a job only when CheckIfJobIsInUse reports no reference to it. The check is given
        /// txo, so it reads in the same transaction as the delete that follows.
        /// </summary>
        internal void DeleteJobb(long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobbNr, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                var sqldb = new JobbSqlDB();
                // The ConstraintException is thrown inside the try, so with an owned transaction
                // it also leads to Abort and the finally-block finalize before it reaches the
                // caller.
                if (CheckIfJobIsInUse(jobbNr, txo))
                {
                    // Job is in use and can not be removed..
                    throw new ConstraintException("Error: Job nr = " + jobbNr + "  is in use and can not be removed.");
                }
                sqldb.DeleteJobb(jobbNr, txo);

            }
            catch
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public void DeleteOldEndedJobs(DateTime jobStarted, int jobStatus)
        {
            DeleteOldEndedJobs(jobStarted, jobStatus, null);
        }
        /// <summary>
        /// Passes the start date and status code to JobbSqlDB.DeleteOldEndedJobs unchanged; no
        /// in-use check runs before these deletes.
        /// </summary>
        internal void DeleteOldEndedJobs(DateTime jobStarted, int jobStatus, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobStarted, jobStatus, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                new JobbSqlDB().DeleteOldEndedJobs(jobStarted, jobStatus, txo);
            }
            catch
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        public void DeletePfield(PfeltTypeEnum type, string pfeltNo)
        {
            DeletePfield(type, pfeltNo, null);
        }
        /// <summary>
        /// Same guard-then-delete order as DeleteJobb, but for a pfield of the given type:
        /// CheckIfPfieldIsInUse runs in txo, and a hit throws ConstraintException naming pfeltNo
        /// instead of deleting.
        /// </summary>
        internal void DeletePfield(PfeltTypeEnum type, string pfeltNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { type, pfeltNo, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                var sqldb = new JobbSqlDB();
                if (CheckIfPfieldIsInUse(type, pfeltNo, txo))
                {
                    throw new ConstraintException("Error: Pfield number = " + pfeltNo + " is in use by one or more jobs and can not be removed.");
                }
                sqldb.DeletePField(type, pfeltNo, txo);
            }
            catch
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        public bool CheckIfJobIsInUse(long jobNo)
        {
            return CheckIfJobIsInUse(jobNo, null);
        }
        /// <summary>
        /// Answers whether the job is referenced, by asking JobbSqlDB about thirteen tables one at
        /// a time and stopping at the first one that reports a reference.
        /// </summary>
        internal bool CheckIfJobIsInUse(long jobNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobNo, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            bool isInUse = false;
            try
            {
                var jobbSqlDb = new JobbSqlDB();
                if (jobbSqlDb.CheckIfJobInStempParResultater(jobNo, txo))
                {
                    isInUse = true;
                }
                // Each later check starts with !isInUse, so the first hit skips every remaining
                // query. Example: a job referenced only in DagligResultat runs three queries, two
                // false and one true, and skips the other ten; an unreferenced job runs all
                // thirteen and returns false.
                if (!isInUse && jobbSqlDb.CheckIfJobInStempPar(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInDagligResultat(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInDelerUttak(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInResultatKorreksjon(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInJobbAnsatt(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInAnsattDatoJobb(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInStemplinger(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInMps(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInFravaer(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInStemplingKorreksjon(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInAnsattfordelingsvalgjobb(jobNo, txo))
                {
                    isInUse = true;
                }
                if (!isInUse && jobbSqlDb.CheckIfJobInShiftTypes(jobNo, txo))
                {
                    isInUse = true;
                }
            }
            catch (Exception)
            {
                // DeleteJobb passes its own txo here, so a failure during these checks is left for
                // DeleteJobb's catch to abort.
                if (transaction == null)
                {
                	//  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            // isInUse starts as false, so it stays false only when every one of the thirteen
            // queries answered false.
            Log.TraceExit(isInUse);
            return isInUse;
        }
        public bool CheckIfPfieldNameExists(PfeltTypeEnum type, string pfieldNo, string pfieldName)
        {
            return CheckIfPfieldNameExists(type, pfieldNo, pfieldName, null);
        }
        /// <summary>
        /// Returns the data layer's answer for the type, number and name unchanged; on failure
        /// nothing is returned because the exception is rethrown.
        /// </summary>
        internal bool CheckIfPfieldNameExists(PfeltTypeEnum type, string pfieldNo, string pfieldName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { type, pfieldNo, pfieldName, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            bool pfieldNameExist = false;
            try
            {
                pfieldNameExist = new JobbSqlDB().CheckIfPfieldNameExist(type, pfieldNo, pfieldName, txo);
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(pfieldNameExist);
            return pfieldNameExist;
        }
        public bool CheckIfPfieldIsInUse(PfeltTypeEnum type, string pfieldNo)
        {
            return CheckIfPfieldIsInUse(type, pfieldNo, null);
        }
        /// <summary>
        /// Used by DeletePfield as its guard; the result of CheckIfPfieldInJob decides whether
        /// DeletePfield goes on to delete.
        /// </summary>
        internal bool CheckIfPfieldIsInUse(PfeltTypeEnum type, string pfieldNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { type, pfieldNo, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            bool isInUse = false;
            try
            {
                isInUse = new JobbSqlDB().CheckIfPfieldInJob(type, pfieldNo, txo);
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(isInUse);
            return isInUse;
        }
        public bool JobWithSamePFieldsExists(long jobNr, string pfield1, string pfield2, string pfield3, string pfield4, string pfield5)
        {
            return JobWithSamePFieldsExists(jobNr, pfield1, pfield2, pfield3, pfield4, pfield5, null);
        }
        /// <summary>
        /// Passes jobNr and the five pfield values to the data layer. The result is traced and
        /// returned from inside the try; the finally block still runs after the return value is
        /// computed, so an owned transaction is finalized before the caller receives the answer.
        /// </summary>
        internal bool JobWithSamePFieldsExists(long jobNr, string pfield1, string pfield2, string pfield3, string pfield4, string pfield5, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobNr, pfield1, pfield2, pfield3, pfield4, pfield5, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = new JobbSqlDB().JobWithSamePFieldsExists(jobNr, pfield1, pfield2, pfield3, pfield4, pfield5, txo);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception exception)
            {
                Log.TraceCatch(@"Failure checking if job nr is in use", exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
        }

        public void DeleteGivenJobb(long jobbNr)
        {
            DeleteGivenJobb(jobbNr, null);
        }
        /// <summary>
        /// Removes the job without the in-use guard that DeleteJobb uses: it first deletes rows
        /// referring to the job from sixteen related tables, then the job row. There is a delete
        /// call named after each table checked by CheckIfJobIsInUse, plus RegistrationJobs,
        /// AnsattJobb and AnsattDato.
        /// </summary>
        internal void DeleteGivenJobb(long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobbNr, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sqldb = new JobbSqlDB();

                //  Delete all references to the given job:
                sqldb.DeleteJobsFromStempParResultater(jobbNr, txo);
                sqldb.DeleteJobsFromStempPar(jobbNr, txo);
                sqldb.DeleteJobsFromDagligResultat(jobbNr, txo);
                sqldb.DeleteJobsFromDelerUttak(jobbNr, txo);
                sqldb.DeleteJobsFromResultatKorreksjon(jobbNr, txo);
                sqldb.DeleteJobsFromAnsattDatoJobb(jobbNr, txo);
                sqldb.DeleteJobsFromJobbAnsatt(jobbNr, txo);
                sqldb.DeleteJobsFromRegistrationJobs(jobbNr, txo);
                sqldb.DeleteJobsFromStemplinger(jobbNr, txo);
                sqldb.DeleteJobsFromAnsattJobb(jobbNr, txo);
                sqldb.DeleteJobsFromMps(jobbNr, txo);
                sqldb.DeleteJobsFromAnsattDato(jobbNr, txo);
                sqldb.DeleteJobsFromFravaer(jobbNr, txo);
                sqldb.DeleteJobsFromStemplingKorreksjon(jobbNr, txo);
                sqldb.DeleteJobsFromAnsattFordelingsvalgJobb(jobbNr, txo);
                // ShiftTypes is the last reference table cleared. The job row is deleted only
                // after all sixteen calls have returned, so if any of them throws, this method
                // does not delete the job row, and an owned transaction is aborted.
                sqldb.DeleteJobsFromShiftTypes(jobbNr, txo);

                //  And then delete the job itself:
                sqldb.DeleteJobb(jobbNr, txo);
            }
            catch
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        
        public List<JobCargoShort> ListJobbAndPFeltDetails(List<long> jobbNrList, bool getPfelt1Name = true, bool getPfelt2Name = true, bool getPfelt3Name = true, bool getPfelt4Name = true, bool getPfelt5Name = true)
        {
            return ListJobbAndPFeltDetails(jobbNrList, null, getPfelt1Name, getPfelt2Name, getPfelt3Name, getPfelt4Name, getPfelt5Name);
        }
        /// <summary>
        /// Returns short job records for the given numbers, with five flags choosing which pfield
        /// names to fetch. An empty list returns a new empty list before any query and before the
        /// exit trace, while the finally block still finalizes an owned transaction. A null list
        /// throws inside the try and so leads to Abort.
        /// </summary>
        internal List<JobCargoShort> ListJobbAndPFeltDetails(List<long> jobbNrList, ITransactionHelper transaction, bool getPfelt1Name = true, bool getPfelt2Name = true, bool getPfelt3Name = true, bool getPfelt4Name = true, bool getPfelt5Name = true)
        {
            Log.TraceEntry(new object[] { jobbNrList, transaction, getPfelt1Name, getPfelt2Name, getPfelt3Name, getPfelt4Name, getPfelt5Name });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            List<JobCargoShort> jobList;
            try
            {
                if (jobbNrList.Count == 0)
                {
                    return new List<JobCargoShort>();
                }

                var jobbSqlDB = new JobbSqlDB();

                // The flags are packed by position, index 0 for pfelt1 through index 4 for pfelt5;
                // for example, getPfelt2Name false alone gives [true, false, true, true, true].
                List<bool> getPfeltNameList = new List<bool>
                {
                    getPfelt1Name, getPfelt2Name, getPfelt3Name, getPfelt4Name, getPfelt5Name                    
                };

                jobList = jobbSqlDB.ListJobbAndPFeltDetails(jobbNrList, getPfeltNameList, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(@"An error occurred while listing jobs/Pfelts details for given job numbers", exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(jobList);
            return jobList;
        }

        public bool CheckIfJobNameExist(string jobName)
        {
            return CheckIfJobNameExist(jobName, null);
        }
        /// <summary>
        /// Checks the name alone: long.MinValue goes in the job-number slot, the same value this
        /// file treats as an unspecified number in ListPfeltOppsettPaaAnsattEllerBruker.
        /// </summary>
        internal bool CheckIfJobNameExist(string jobName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobName, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            bool result;
            try
            {
                result = new JobbSqlDB().CheckIfJobNameExist(long.MinValue, jobName, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(@"An error occurred while checking if job exists.", exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }
        public long NrOfJobsAssignedToEmployee(long positionId)
        {
            return NrOfJobsAssignedToEmployee(positionId, null);
        }
        /// <summary>
        /// Counts jobs for a position by combining its pfield filters with the skjul_ferdig_jobb
        /// system value. AnsattService and GrunndataService both read through txo, so the filters,
        /// the setting and the count come from one transaction.
        /// </summary>
        internal long NrOfJobsAssignedToEmployee(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            long result;
            try
            {
                var jobbSqlDB = new JobbSqlDB();
                var grunndataService = new GrunndataService();
                var ansattService = new AnsattService();

                var filtrePfelt = ansattService.ListPfieldFiltersForPositionAsStringIdList(positionId, txo);
                var filterSettingNyJobbOgPfelt = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.skjul_ferdig_jobb, txo);
                // Finished jobs are left out of the count only when the position has at least one
                // field filter and skjul_ferdig_jobb equals the invariant-culture text of
                // wtSystemSvar.Ja. A missing system value, or any other value, counts them too.
                bool useFiltrePfeltTjenester = filtrePfelt.Count > 0 && filterSettingNyJobbOgPfelt != null && filterSettingNyJobbOgPfelt == ((int)wtSystemSvar.Ja).ToString(System.Globalization.CultureInfo.InvariantCulture);

                // The filter list is passed along with the flag even when the flag is false.
                result = jobbSqlDB.NrOfJobsAssignedToEmployee(useFiltrePfeltTjenester, filtrePfelt, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(@"An error occurred while getting nr of jobs assigned to user.", exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        public List<JobbCargo> ListJobsNotinDagligResultat(bool exceptPlanned)
        {
            return ListJobsNotinDagligResultat(exceptPlanned, null);
        }
        /// <summary>
        /// Passes exceptPlanned straight to JobbSqlDB and returns its list; a failure is logged
        /// with its own message before an owned transaction is aborted.
        /// </summary>
        internal List<JobbCargo> ListJobsNotinDagligResultat(bool exceptPlanned, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exceptPlanned, transaction });
            ITransactionHelper txo = DataHelper.GetTransactionObject(transaction);

            List<JobbCargo> result;
            try
            {
                result = new JobbSqlDB().ListJobsNotinDagligResultat(exceptPlanned, txo);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(@"An error occurred while listing jobs that do not exist in daglig_resultat", exception);
                if (transaction == null)
                {
                    //  Transaction is internal, therefore we tell the internal transaction to abort.
                    txo.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //  Transaction is internal, therefore it should be finalized here..
                    txo.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Forwards to the overload taking a transaction, with null and with
        /// allowNewJobCreateIfNotExisting passed through unchanged, so the lookup runs in a
        /// transaction of its own.
        /// </summary>
        public long GetJobNrOrCreateJobByPFields(IPfeltFromCargo cargo, bool allowNewJobCreateIfNotExisting)
        {
            return GetJobNrOrCreateJobByPFields(cargo, allowNewJobCreateIfNotExisting, null);
        }
    }
}
