/*
 * Wraps the registration data-access calls of this service in one shared transaction pattern. The
 * calls cover registration and registration-job lookups, date-range deletions of time data for one
 * ansattNr or for a range alone, country-code maintenance, and lookups of an employee's latest
 * registration. Every method that reaches the SQL layer first gets a transaction object from
 * DataHelper for the caller's transaction and then calls the SQL layer. Only when the caller
 * passed no transaction does the method also abort on failure and finalize in finally, so a
 * caller-supplied transaction is never ended here. Public overloads forward with a null
 * transaction, which makes a single call self-contained, while internal overloads let a caller run
 * several deletions inside one transaction it ends itself. Instance methods use the shared
 * _registreringSqlDb field or a new RegistreringSqlDB, and the static lookups always create their
 * own.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using Itenso.TimePeriod;
using System.Collections;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Licensing;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    public partial class RegistreringService : AbstractService
    {

        #region Interface (public) methods

        #region List

        /// <summary>
        /// Fetches all the registrations for a list of positions and fills in a map of maps of lists
        /// </summary>
        /// <param name="positionList">The list of positions for which to find the list of registrations</param>
        /// <param name="fromDateTime">Start of the interval period</param>
        /// <param name="toDateTime">End of the interval period</param>
        /// <param name="transaction">Transaction object</param>
        /// <returns>A map with positions and a map with dates(start of day) and corresponding lists of registrations for the position and interval</returns>
        internal Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>> ListRegistrationsForPositionsInInterval(List<long> positionList, DateTime fromDateTime, DateTime toDateTime ,ITransactionHelper transaction)
        {
            // Logs the raw arguments before any work, so the trace shows the request even when the
            // empty-list shortcut or a failure follows.
            Log.TraceEntry(new object[] { positionList, fromDateTime, toDateTime, transaction });

            // When transaction is null, this method treats the returned object as its own and must
            // end it in the catch and finally blocks below; when a transaction is passed in,
            // ending it stays with the caller.
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>> returnVar;
                // A position list for which IsNullOrEmpty holds returns a new empty map without a
                // database call. The finally block still runs for this early return, so an owned
                // transaction is finalized on this path as well.
                if (positionList.IsNullOrEmpty())
                {
                    returnVar = new Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>>();
                    Log.TraceExit(returnVar);
                    return returnVar;
                }

                // Fetches the registrations of all listed positions for the interval in one call,
                // keyed by position; the two boolean arguments are fixed here, so callers of this
                // method cannot change them.
                var positionRegistrationListMap = ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(positionList, fromDateTime, toDateTime, transactionObject, true, false);
                // Regroups the per-position result into the nested position, then date, map that
                // this method returns; no further filtering happens in this method after this
                // step.
                returnVar = GetPositionDateRegistrationMapFromPositionRegistrationListMap(positionRegistrationListMap, true);

                Log.TraceExit(returnVar);
                return returnVar;
            }
            catch (Exception ex)
            {
                // The exception is logged with a fixed message and then rethrown with a bare
                // throw, which keeps its original stack trace for the caller.
                Log.TraceCatch("Failure listing registrations for positions in interval by stempdatotidand date", ex);
                if (transaction == null)
                {
                    // Abort runs only for a transaction this method owns. FinalizeTransaction in
                    // finally still runs after it, so a failed call ends with Abort followed by
                    // FinalizeTransaction, while a successful call sees only FinalizeTransaction.
                    transactionObject.Abort();
                }
                throw;
            }
            finally
            {
                // Uses the same null test as the catch block, so a caller-supplied transaction
                // gets neither Abort nor FinalizeTransaction here and the caller must end it.
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            
        }

        /// <summary>
        /// Lists all RegistrationJobs connected to the current Position
        /// </summary>		
        /// <param name="positionId">The current position id</param>
        /// <returns>List with all RegistrationJobCargo for the requested time period for the requested position</returns>
        public Dictionary<long,List<RegistrationJobCargo>> ListRegistrationJobsForPositionBetweenDates(long positionId, DateTime fromDate, DateTime toDate)
        {
            // Forwards with a null transaction, so the lookup obtains and ends its own transaction
            // within this single call.
            return ListRegistrationJobsForPositionBetweenDates(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Lists all RegistrationJobs connected to the current Position
        /// </summary>		
        /// <param name="positionId">The current position id</param>
        /// <param name="transaction">The transaction object</param>
        /// <returns>List with all RegistrationJobCargo for the requested time period for the requested position</returns>
        internal Dictionary<long, List<RegistrationJobCargo>> ListRegistrationJobsForPositionBetweenDates(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // Wrapping the parameters in an anonymous object logs them as one item with named
            // members instead of four positional values.
            Log.TraceEntry(new object[] { new {positionId, fromDate, toDate, transaction } });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            Dictionary<long, List<RegistrationJobCargo>> returnVar;

            try
            {
                // Uses the shared _registreringSqlDb field; the dictionary from the SQL layer is
                // returned as is, with no regrouping or filtering in this method.
                returnVar = _registreringSqlDb.ListRegistrationJobsForPositionBetweenDates(positionId, fromDate, toDate, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            // Reached only when no exception was thrown, so a failed lookup never logs an exit
            // value.
            Log.TraceExit(returnVar);
            return returnVar;
        }

        /// <summary>
        /// Reads one registration by its sequence number through the shared data-access field,
        /// inside the caller's transaction or inside an owned one when transaction is null.
        /// </summary>
        internal RegistreringCargo GetRegistreringCargoBySequenceNumber(long sequenceNumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { sequenceNumber, transaction });

            RegistreringCargo returnVar;
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            
            try
            {
                returnVar = _registreringSqlDb.RegistreringCargoSequencenumber(sequenceNumber, transactionObject);
            }
            catch (Exception ex)
            {
                // The sequence number is built into the log message, so a failed lookup can be
                // matched to the row that was asked for.
                Log.TraceCatch("Error occurred while getting the registration for SequenceNumber= " + sequenceNumber, ex);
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

            Log.TraceExit(returnVar);
            return returnVar;
        }

        /// <summary>
        /// Lists the most recent registration per person over that period. Including all the dates in the period for all the persons in the period
        /// </summary>
        /// <param name="fraDato">The date to start.</param>
        /// <param name="tilDato">The date to finalize</param>
        /// <param name="prosessNr">The processor</param>
        /// <returns>A list with all the most recent registrations</returns>
        public GeneriskIdOgCargoListe<long, RegistreringCargo> ListSisteByttJobbRegistreringPerPerson(DateTime fraDato, DateTime tilDato, string prosessNr)
        {
            // Forwards with a null transaction, so this public call runs and ends its own
            // transaction.
            return ListSisteByttJobbRegistreringPerPerson(fraDato, tilDato, prosessNr, null);
        }

        /// <summary>
        /// Lists the most recent registration per person over that period. Including all the dates in the period for all the persons in the period
        /// </summary>
        /// <param name="fraDato">The date to start.</param>
        /// <param name="tilDato">The date to finalize</param>
        /// <param name="prosessNr">The processor</param>
        /// <param name="transaction">The transaction object.</param>
        /// <returns>A list with all the most recent registrations</returns>
        internal GeneriskIdOgCargoListe<long, RegistreringCargo> ListSisteByttJobbRegistreringPerPerson(DateTime fraDato, DateTime tilDato, string prosessNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, prosessNr, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<long, RegistreringCargo> returnVar;
            try
            {
                // Creates a new RegistreringSqlDB for this call instead of using the shared field;
                // prosessNr reaches the SQL layer unchanged as a string.
                returnVar = new RegistreringSqlDB().ListSisteByttJobbRegistreringPerPerson(fraDato, tilDato, prosessNr, transactionObject);

            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit(returnVar);
            return returnVar;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Public entry point that forwards with a null transaction, so this deletion is ended by
        /// this call alone instead of sharing a transaction with other deletions.
        /// </summary>
        public void SlettAnsattTidsDataDagligResultat(long ansattNr, DateTime fraDato, DateTime tilDato)
        {
            SlettAnsattTidsDataDagligResultat(ansattNr, fraDato, tilDato, null);
        }

        /// <summary>
        /// Deletes DagligResultat data for one ansattNr in the range; a caller that passes its own
        /// transaction can group this deletion with the other deletions in this region and end them
        /// together.
        /// </summary>
        internal void SlettAnsattTidsDataDagligResultat(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The final argument is always true from this method, so callers cannot change it.
                new RegistreringSqlDB().DeletePositionTimeDataDailyResults(ansattNr, fraDato, tilDato, transactionObject, true);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Range-only overload: no ansattNr is passed, so no argument given here limits the SQL
        /// deletion to one employee, and a different SQL method is called than in the overload
        /// above.
        /// </summary>
        internal void SlettAnsattTidsDataDagligResultat(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataDagligResultat(fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }
        
        /// <summary>
        /// useRegType and registrationType default to false and to the enum's zero value, and are
        /// forwarded unchanged together with a null transaction.
        /// </summary>
        public void SlettAnsattTidsDataStemplinger(long ansattNr, DateTime fraDato, DateTime tilDato, bool useRegType = false, RegistreringsFlaggEnum registrationType = default(RegistreringsFlaggEnum))
        {
            SlettAnsattTidsDataStemplinger(ansattNr, fraDato, tilDato, null, useRegType, registrationType);
        }

        internal void SlettAnsattTidsDataStemplinger(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction, bool useRegType = false, RegistreringsFlaggEnum registrationType = default(RegistreringsFlaggEnum))
        {
            // The optional flag and type are traced with the other arguments, so the log shows
            // which variant of the deletion was requested.
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction,useRegType,registrationType });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Calls the position-scoped SQL method and hands over useRegType and
                // registrationType as received; the range-only overload further down calls a
                // different SQL method with neither of them.
                new RegistreringSqlDB().SlettAnsattTidsDataStemplingerOnPosition(ansattNr, fraDato, tilDato, transactionObject, useRegType, registrationType);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Passes false and the enum's default explicitly, the same values the internal overload
        /// uses as its optional defaults, and a null transaction so the call ends its own
        /// transaction.
        /// </summary>
        public void DeleteTimeDataRegistrationJobsForPosition(long positionId, DateTime fromDate, DateTime toDate)
        {
            DeleteTimeDataRegistrationJobsForPosition(positionId, fromDate, toDate, null, false, default(RegistreringsFlaggEnum));
        }

        internal void DeleteTimeDataRegistrationJobsForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction, bool useRegType = false, RegistreringsFlaggEnum registrationType = default(RegistreringsFlaggEnum))
        {
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction, useRegType, registrationType });
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Deletes the registration jobs of one position in the range, inside the caller's
                // transaction or an owned one.
                new RegistreringSqlDB().DeleteTimeDataRegistrationJobsForPosition(positionId, fromDate, toDate, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Range-only counterpart of DeleteTimeDataRegistrationJobsForPosition; it also forwards a
        /// null transaction and the default flag values.
        /// </summary>
        public void DeleteTimeDataRegistrationJobs(DateTime fromDate, DateTime toDate)
        {
            DeleteTimeDataRegistrationJobs(fromDate, toDate, null, false, default(RegistreringsFlaggEnum));
        }

        internal void DeleteTimeDataRegistrationJobs(DateTime fromDate, DateTime toDate, ITransactionHelper transaction, bool useRegType = false, RegistreringsFlaggEnum registrationType = default(RegistreringsFlaggEnum))
        {
            Log.TraceEntry(new object[] { fromDate, toDate, transaction, useRegType, registrationType });
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Only the range and the transaction reach the SQL layer, so no position narrows
                // this deletion from here.
                new RegistreringSqlDB().DeleteTimeDataRegistrationJobs(fromDate, toDate, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Overload without ansattNr: only the range reaches SQL, through a different SQL method
        /// than the ansattNr overload above uses.
        /// </summary>
        internal void SlettAnsattTidsDataStemplinger(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataStemplinger(fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes AnsattDatoJobb data for one ansattNr in the range; it is internal and has no
        /// public wrapper here, so callers always state the transaction, null meaning this method
        /// owns it.
        /// </summary>
        internal void SlettAnsattTidsDataAnsattDatoJobb(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataAnsattDatoJobbOnPosition(ansattNr, fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Forwards with a null transaction, so the deletion is ended within this one call.
        /// </summary>
        public void DeleteAnsattDatoJobbForPositionInRangeOnUnapprovedDays(long ansattNr, DateTime fraDato, DateTime tilDato)
        {
            DeleteAnsattDatoJobbForPositionInRangeOnUnapprovedDays(ansattNr, fraDato, tilDato, null);
        }

        /// <summary>
        /// This function has the possibility of deleting all ansattdatojobb that are within a period of a workday for the given position. 
        /// Should this day have been resultat_godkjent.flagg = -1 or 1 its not deleted
        /// </summary>
        /// <param name="ansattNr"></param>
        /// <param name="fraDato"></param>
        /// <param name="tilDato"></param>
        /// <param name="transaction"></param>
        internal void DeleteAnsattDatoJobbForPositionInRangeOnUnapprovedDays(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            // Logs the arguments as one anonymous object with named members, as
            // ListRegistrationJobsForPositionBetweenDates does.
            Log.TraceEntry(new object[] { new { ansattNr, fraDato, tilDato, transaction } });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The approval check is done by the SQL method on the shared _registreringSqlDb
                // field; this method adds only transaction handling and logging around it.
                _registreringSqlDb.DeleteAnsattDatoJobbForPositionInRangeOnUnapprovedDays(ansattNr, fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Range-only overload for AnsattDatoJobb data; no ansattNr is passed to the SQL layer.
        /// </summary>
        internal void SlettAnsattTidsDataAnsattDatoJobb(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataAnsattDatoJobb(fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes ResultatKorreksjon data for one ansattNr in the range through the
        /// position-scoped SQL method.
        /// </summary>
        internal void SlettAnsattTidsDataResultatKorreksjon(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataResultatKorreksjonOnPosition(ansattNr, fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes EksportStemplinger data for one ansattNr in the range with a new
        /// RegistreringSqlDB, following the same ownership rule for the transaction.
        /// </summary>
        internal void DeleteTimeDataEksportStemplinger(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().DeleteEksportStemplinger(ansattNr, fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Range-only overload for ResultatKorreksjon data; it calls a different SQL method than
        /// the ansattNr overload.
        /// </summary>
        internal void SlettAnsattTidsDataResultatKorreksjon(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataResultatKorreksjon(fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Forwards with a null transaction, so the StemplingKorreksjon deletion ends its own
        /// transaction.
        /// </summary>
        public void SlettAnsattTidsDataStemplingKorreksjon(long ansattNr, DateTime fraDato, DateTime tilDato)
        {
            SlettAnsattTidsDataStemplingKorreksjon(ansattNr, fraDato, tilDato, null);
        }

        internal void SlettAnsattTidsDataStemplingKorreksjon(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                    // The ansattNr overload calls DeletePositionTimeDateRegistrationCorrection,
                    // while the range-only overload below calls
                    // SlettAnsattTidsDataStemplingKorreksjon.
                    new RegistreringSqlDB().DeletePositionTimeDateRegistrationCorrection(ansattNr, fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Range-only overload for StemplingKorreksjon data; no ansattNr is passed to the SQL
        /// layer.
        /// </summary>
        internal void SlettAnsattTidsDataStemplingKorreksjon(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataStemplingKorreksjon(fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes AnsattDato data for one ansattNr in the range through the by-position SQL
        /// method.
        /// </summary>
        internal void SlettAnsattTidsDataAnsattDato(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataAnsattDatoByPosition(ansattNr, fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Range-only overload for AnsattDato data, reaching a different SQL method than the
        /// ansattNr overload.
        /// </summary>
        internal void SlettAnsattTidsDataAnsattDato(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                new RegistreringSqlDB().SlettAnsattTidsDataAnsattDato(fraDato, tilDato, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit();
        }

        #endregion

        #region CountryCode
        /// <summary>
        /// Saves or Updates a CountryCode object in the database.
        /// </summary>
        /// <param name="cargo">The CountryCode object to save or update.</param>
        /// <param name="transaction">The transaction object (can be null).</param>
        /// <returns>The saved or updated <see cref="CountryCodeCargo"/> object.</returns>
        public CountryCodeCargo SaveCountryCode(CountryCodeCargo cargo, ITransactionHelper transaction = null)
        {
            // transaction defaults to null, so a call without it saves in its own transaction and
            // ends that transaction before returning.
            Log.TraceEntry(new object[] { cargo, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            CountryCodeCargo countryCode;
            try
            {

                // An Id of -1 marks a cargo not yet stored: it is inserted and then read back, so
                // the returned object is a different instance. Any other Id, for example 7,
                // updates the stored row and returns the very cargo that was passed in.
                if (cargo.Id == -1)
                {
                    _registreringSqlDb.SaveCountryCode(cargo, transactionObject);
                    countryCode = _registreringSqlDb.GetCountryCodeByNameAndCode(cargo, transactionObject); // We need to get the ID of the new country code;
                }
                else
                {
                    _registreringSqlDb.UpdateCountryCode(cargo, transactionObject);
                    // No read-back after an update, so the returned object holds only the values
                    // the caller supplied.
                    countryCode = cargo;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Saving country code failed.", ex);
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

            Log.TraceExit(countryCode);
            return countryCode;
        }

        /// <summary>
        /// Deletes a <see cref="CountryCodeCargo"/> object by the its <c>Id</c>.
        /// </summary>
        /// <param name="id">The Id of the CountryCode you want to delete</param>
        /// <param name="transaction">The transaction object (can be null).</param>
        /// <exception cref="CouldNotDeleteDataException">Throws <see cref="CouldNotDeleteDataException"/> if CountryCode is in use and cannot be deleted.</exception>
        public void DeleteCountryCode(int id, ITransactionHelper transaction = null)
        {
            Log.TraceEntry(new object[] { id, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The in-use check comes before the delete, so a country code that is in use
                // raises CouldNotDeleteDataException and DeleteCountryCode is not reached; the
                // catch below then logs that exception, aborts an owned transaction and rethrows
                // it.
                if (_registreringSqlDb.IsCountryCodeInUse(id, transaction))
                {
                    var exception = new CouldNotDeleteDataException("Could not delete country code because it is use");
                    // ResourceName is set next to the English message, so the exception carries
                    // that key to whoever catches it.
                    exception.ResourceName = "DeletingCountryCodeFailedIsInUse";
                    throw exception;
                }

                // Reached only when the in-use check returned false.
                _registreringSqlDb.DeleteCountryCode(id, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Deleting country code failed.", ex);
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

            Log.TraceExit();
        }

        /// <summary>
        /// Gets a <c>List</c> of all <see cref="CountryCodeCargo"/>
        /// </summary>
        /// <param name="transaction">The transaction object (can be null).</param>
        /// <returns>Returns a <c>List</c> of all <see cref="CountryCodeCargo"/> in the database.</returns>
        public List<CountryCodeCargo> GetCountryCodes(ITransactionHelper transaction = null)
        {
            Log.TraceEntry(new object[] { transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            // On success the list holds whatever the SQL layer returned; on failure the exception
            // is rethrown, so no empty list comes back in place of an error.
            var countryCodes = new List<CountryCodeCargo>();
            try
            {
                countryCodes = _registreringSqlDb.GetCountryCodes(transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Getting country codes failed.", ex);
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

            Log.TraceExit(countryCodes);
            return countryCodes;
        }

        #endregion

    #endregion

        #region Internal methods

        /// <summary>
        /// Gets the last period on which the employee was participating
        /// </summary>
        /// <param name="employeeNr">In question</param>
        /// <param name="time">Time for when to get the data</param>
        /// <returns>registration job</returns>
        public RegistreringCargo GetLastJobRegisteredForEmployee(long employeeNr, DateTime time)
        {
            // Forwards with no excluded registration id and no transaction; the four-argument call
            // resolves to the private static overload that does the work.
            return GetLastJobRegisteredForEmployee(employeeNr, time, null, null);
        }

        /// <summary>
        /// excludedRegId is passed on unchanged to the SQL lookup; the transaction is null, so this
        /// call ends its own transaction.
        /// </summary>
        public RegistreringCargo GetLastJobRegisteredForEmployee(long employeeNr, DateTime time, long? excludedRegId)
        {
            return GetLastJobRegisteredForEmployee(employeeNr, time, excludedRegId, null);
        }

        /// <summary>
        /// Static overload for callers that already hold a transaction but have no registration id
        /// to exclude.
        /// </summary>
        private static RegistreringCargo GetLastJobRegisteredForEmployee(long employeeNr, DateTime time, ITransactionHelper transaction)
        {
            return GetLastJobRegisteredForEmployee(employeeNr, time, null, transaction);
        }

        /// <summary>
        /// transaction defaults to null, in which case this method owns the transaction object.
        /// </summary>
        public List<JobRegistrationJobCargo> GetOnGoingJobsForPosition(long positionId, ITransactionHelper transaction = null)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            var transactionObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The value is returned from inside try; finally still runs after that return, so
                // an owned transaction is finalized after the result is logged and before it
                // reaches the caller.
                var ret = _registreringSqlDb.GetOnGoingJobsForPosition(positionId, transactionObj);
                Log.TraceExit(ret);
                return ret;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObj.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Static, so it cannot read the _registreringSqlDb instance field and creates a new
        /// RegistreringSqlDB on each call; each public and static overload above ends here.
        /// </summary>
        private static RegistreringCargo GetLastJobRegisteredForEmployee(long employeeNr, DateTime time, long? excludedRegId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeNr, time, excludedRegId, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            RegistreringCargo returnVar;
            try
            {
                // employeeNr, time and excludedRegId reach the SQL method unchanged; whatever it
                // returns for no match is passed straight back.
                returnVar = new RegistreringSqlDB().GetLastRegistreredJobForEmployee(employeeNr, time, excludedRegId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit(returnVar);
            return returnVar;
        }

        /// <summary>
        /// Forwards with no excluded id and no transaction; registrationTypesList is passed on
        /// unchanged.
        /// </summary>
        public RegistreringCargo GetLastRegistrationOnTypeForPosition(long employeeNr, DateTime time, List<string> registrationTypesList)
        {
            return GetLastRegistrationOnTypeForPosition(employeeNr, time, registrationTypesList, null);
        }
        /// <summary>
        /// Forwards with a null transaction to the static overload below, which runs and ends its
        /// own transaction.
        /// </summary>
        public RegistreringCargo GetLastRegistrationOnTypeForPosition(long employeeNr, DateTime time, List<string> registrationTypesList, long? excludedRegId)
        {
            return GetLastRegistrationOnTypeForPosition(employeeNr, time, registrationTypesList, excludedRegId, null);
        }

        /// <summary>
        /// Static like the other lookup, so it builds its own RegistreringSqlDB;
        /// registrationTypesList and excludedRegId are handed to the SQL layer as received.
        /// </summary>
        private static RegistreringCargo GetLastRegistrationOnTypeForPosition(long employeeNr, DateTime time, List<string> registrationTypesList, long? excludedRegId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeNr, time, excludedRegId, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            RegistreringCargo returnVar;
            try
            {
                returnVar = new RegistreringSqlDB().GetLastRegistrationOnTypeForPosition(employeeNr, time, registrationTypesList, excludedRegId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            Log.TraceExit(returnVar);
            return returnVar;
        }

        #region Private Methods
      
        /// <summary>
        /// Static helper that builds its own RegistreringSqlDB; it is private, so callers are
        /// methods of this class that pass a transaction or null.
        /// </summary>
        private static IEnumerable<RegistreringCargo> ListAllRegistrationFromLastInOrOvertimeRegistration(long employeeNr, DateTime stempDatoTid, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeNr, transaction });

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            List<RegistreringCargo> returnVar;
            try
            {
                // The List from the SQL layer is returned through the IEnumerable return type as
                // the same object, not a copy.
                returnVar = new RegistreringSqlDB().ListAllRegistrationFromLastInOrOvertimeRegistration(employeeNr, stempDatoTid, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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

            // TraceExit is called without the result, so the returned registrations do not appear
            // in the exit trace.
            Log.TraceExit();
            return returnVar;
        }
        #endregion // Private Methods

        #endregion
        
        #region Kodematch for arbeidsgiver
        /// <summary>
        /// Forwards with a null transaction to the four-argument overload, so the lookup ends its
        /// own transaction within this call.
        /// </summary>
        public DateTime FindDateOfNewestEgenmeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate)
        {
            return FindDateOfNewestEgenmeldingInPeriod(positionsIdList, fromDate, toDate, null);
        }
        #endregion

    }
}
