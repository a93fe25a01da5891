using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Resultat;
using Calmeria.DataAccess.Resultat;

namespace Calmeria.Service.Resultat
{
    /// <summary>
    /// Tjenester assosiert med resultater
    /// </summary>
    public class JobbResultatService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(JobbResultatService));

        /// <summary>
        /// Constructor. Trenger ikke databasetilkobling her.
        /// </summary>
        public JobbResultatService()
        {
            Log.TraceEntry();

            Log.TraceExit();
        }

        #region Resultat
        
        /// <summary>
        /// Lister arbeidsdager for en gitt ansatt, og kun på aktuell posisjon. Summert ved året og måneden.
        /// </summary>
        /// <param name="ansattNr">ansattNr til den ansatte</param>
        /// <param name="fraDato">datoperiodestart</param>
        /// <param name="tilDato">datoperiodeslutt</param>
        public DagligResultatTabellListe ListProjectResults(long ansattNr, DateTime fraDato, DateTime tilDato, bool excludeMusteringRegistrations = true)
        {
            // Wraps the single employee number in a one-element list and passes a null
            // transaction, so the call runs in its own transaction.
            return ListProjectResults(new List<long>() {ansattNr}, fraDato, tilDato, excludeMusteringRegistrations, null);
        }

        /// <summary>
        /// Lister arbeidsdager for en gitt ansatt, og kun på aktuell posisjon. Summert ved året og måneden.
        /// </summary>
        /// <param name="positionIdList">En liste med PositionNumre som skal listes for resultater</param>
        /// <param name="fraDato">datoperiodestart</param>
        /// <param name="tilDato">datoperiodeslutt</param>
        /// <param name="transaction">den gjeldende transaksjon</param>
        internal DagligResultatTabellListe ListProjectResults(List<long> positionIdList, DateTime fraDato, DateTime tilDato, bool excludeMusteringRegistrations, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdList, fraDato, tilDato, transaction, excludeMusteringRegistrations);

            DagligResultatTabellListe returnedData;
            // With a null argument a new transaction is obtained here and this method owns it;
            // otherwise the caller's transaction is used as is.
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnedData = new JobbResultatSqlDB().ListProjectResults(positionIdList, fraDato, tilDato, excludeMusteringRegistrations, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av resultatliste for dato: " + fraDato.ToShortDateString() + " til " + tilDato.ToShortDateString(), ex);
                // Only a transaction created here is aborted; a caller-supplied one is left for
                // the caller to abort or commit, so its other work is not rolled back behind its
                // back.
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                // Rethrow preserves the original stack trace after logging and rollback.
                throw;
            }
            finally
            {
                // Runs on success and after Abort alike, and only for a transaction this method
                // created; a caller's transaction stays open so further calls can join it.
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnedData);
            return returnedData;
        }

        /// <summary>
        /// Sletter alle resultater for en gitt ansatt på en gitt dato.
        /// </summary>
        /// <param name="ansattNr">AnsattId til ansatt det gjelder</param>
        /// <param name="dato">Aktuell dato</param>
        public void SlettResultater(long ansattNr, DateTime dato)
        {
            // A null transaction makes the delete run and finish in its own transaction.
            SlettResultater(ansattNr, dato, null);
        }

        /// <summary>
        /// Sletter alle resultater for en gitt ansatt på en gitt dato.
        /// </summary>
        /// <param name="ansattNr">AnsattId til ansatt det gjelder</param>
        /// <param name="dato">Aktuell dato</param>
        /// <param name="transaction">Aktuell transaction</param>
        internal void SlettResultater(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, dato, transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                new JobbResultatSqlDB().SlettResultater(ansattNr, dato, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved sletting av resultater for ansatt: " + ansattNr.ToString() + " på dato: " + dato.ToLongDateString(), ex);
                // As when listing, only a transaction created here is aborted; the caller keeps
                // control of one it passed in.
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                // Finalized only when owned here, even after Abort, so a caller's transaction can
                // still take part in later deletes or reads.
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        #endregion
    }
}
