/*
 * Moves everything recorded against one job number to another and then removes the old job. The
 * public overload passes no transaction, and the internal one takes a caller's. The main method
 * runs copy steps, then in-place updates, then two conditional correction updates, and last calls
 * the delete helper with the same transaction object, so the deletion commits or rolls back
 * together with the move.
 */
using SupportLibrary.Logging;
using SupportLibrary.Data;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Jobb;
using System;

namespace Calmeria.Service.Jobb
{
    /// <summary>
    /// Holds the methods for moving the results from one job to another.
    /// </summary>
    public class MoveJobResultService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(MoveJobResultService));

        /// <summary>Initialize instance.</summary>
        public MoveJobResultService()
        {
            Log.TraceEntry();

            Log.TraceExit();
        }

        /// <summary>
        /// Moves the results from the given "from job" to the given "to job".
        /// </summary>
        /// <param name="cargo">This holds the values to move results for.</param>
        public void ChangeJobbResultFromOldToNew(Calmeria.Cargo.Jobb.MoveJobResultCargo cargo)
        {
            // Passing null makes the internal overload abort and finalize the transaction itself.
            ChangeJobbResultFromOldToNew(cargo, null);
        }

        /// <summary>
        /// Moves the results from the given "from job" to the given "to job".
        /// </summary>
        /// <param name="cargo">This holds the values to move results for.</param>
        /// <param name="transaction">This holds the transaction.</param>
        internal void ChangeJobbResultFromOldToNew(Calmeria.Cargo.Jobb.MoveJobResultCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // Equal numbers skip everything; otherwise the final deletion would remove the very
            // job the results were moved onto.
            if (cargo.FromJobNr != cargo.ToJobNr)
            {
                // Only when no transaction was passed in does this method abort this object on
                // failure and finalize it when done.
                ITransactionHelper _trans = DataHelper.GetTransactionObject(transaction);

                try
                {
                    MoveJobResultSqlDB dataAccess = new MoveJobResultSqlDB();

                    // Each step takes the target number first and the source number second.
                    dataAccess.ChangeJobNrCopyJobbAnsatt(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrCopyResultatKorreksjon(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrCopyAnsattDatoJobb(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrCopyDelerUttak(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrCopyDagligResultat(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrCopyStempPar(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrCopyStempParResultater(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrCopyAnsattJob(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrCopyAnsattFordelingsvalgJob(cargo.ToJobNr, cargo.FromJobNr, _trans);

                    dataAccess.ChangeJobNrUpdateAnsattDato(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrUpdateFravaer(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrUpdateMPS(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrUpdateRegistrationJobs(cargo.ToJobNr, cargo.FromJobNr, _trans);
                    dataAccess.ChangeJobNrUpdateStemplinger(cargo, _trans);

                    // The update runs only when the source job number is the first entry of the
                    // returned list; if it is absent or later, IndexOf gives -1 or a higher index
                    // and the step is skipped.
                    if (dataAccess.GetGMJobNrFromStemplingerKorreksjon(cargo.FromJobNr, _trans).IndexOf(cargo.FromJobNr) == 0)
                        dataAccess.ChangeJobNrUpdateStemplingerKorreksjonGM(cargo, _trans);

                    if (dataAccess.GetNYJobNrFromStemplingerKorreksjon(cargo.FromJobNr, _trans).IndexOf(cargo.FromJobNr) == 0)
                        dataAccess.ChangeJobNrUpdateStemplingerKorreksjonNY(cargo, _trans);

                    // Because a transaction object is passed, the helper leaves aborting and
                    // finalizing to this method.
                    DeleteJobAfterMovingResults(cargo.FromJobNr, _trans);
                }
                catch (Exception ex)
                {
                    Log.TraceCatch(ex);
                    // A caller-supplied transaction is left for the caller to abort, and the
                    // exception is rethrown either way.
                    if (transaction == null)
                        _trans.Abort();
                    Log.TraceCatch(ex);
                    throw;
                }
                finally
                {
                    if (transaction == null)
                        _trans.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Removes the job's rows from nine related tables and then the job itself, using the same
        /// ownership rule for the transaction as the main method.
        /// </summary>
        private void DeleteJobAfterMovingResults(long jobNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(jobNr, transaction);

            ITransactionHelper _trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                JobbSqlDB dataAccess = new JobbSqlDB();

                dataAccess.DeleteJobsFromAnsattJobb(jobNr, _trans);
                dataAccess.DeleteJobsFromStempParResultater(jobNr, _trans);
                dataAccess.DeleteJobsFromStempPar(jobNr, _trans);
                dataAccess.DeleteJobsFromDagligResultat(jobNr, _trans);
                dataAccess.DeleteJobsFromDelerUttak(jobNr, _trans);
                dataAccess.DeleteJobsFromAnsattDatoJobb(jobNr, _trans);
                dataAccess.DeleteJobsFromResultatKorreksjon(jobNr, _trans);
                dataAccess.DeleteJobsFromJobbAnsatt(jobNr, _trans);
                dataAccess.DeleteJobsFromAnsattFordelingsvalgJobb(jobNr, _trans);
                // The job row goes last, after every other table's rows for this number.
                dataAccess.DeleteJobb(jobNr, _trans);
            }
            catch
            {
                if (transaction == null)
                    _trans.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    _trans.FinalizeTransaction();
            }
            Log.TraceExit();
        }
    }
}
