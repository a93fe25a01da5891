/*
 * Adds position-level operations to the registration service: moving or deleting time
 * registrations around a point in time, copying per-day and per-day-job records to another
 * position, a work-time check for an in registration, and reads that forward to the SQL layer.
 * Most public methods pass a null transaction to an internal overload. That overload gets a
 * transaction from DataHelper and, only when it was given null, aborts it on failure and finalizes
 * it afterwards. A point plus a flag picks a window, either from
 * PublicConstants.DATETIME_MINVALUE_FOR_WINTID() up to the point or from the point to
 * DATETIME_MAXVALUE_FOR_WINTID(). The move reads registrations and their jobs, deletes them from
 * the source, saves the day records under the destination, inserts the registrations in time order
 * and re-links their jobs to the new ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Jobb;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;

namespace Calmeria.Service
{
    public partial class RegistreringService : AbstractService
    {
        /// <summary>
        /// Static, so one trace logger serves every instance of the service.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(RegistreringService));

        /// <summary>
        /// Static and not readonly, so any value assigned to it is shared by every instance of the
        /// service.
        /// </summary>
        private static string _firstPartOfErrorMessage = string.Empty;

        /// <summary>
        /// Returns, as a set for fast membership checks, those of the given positions that the SQL
        /// layer reports as fully calculated over fromDate to toDate without needing absence
        /// calculation; DataHelper.TransactionWrapper hands the query the transaction t it runs in.
        /// </summary>
        private HashSet<long> ListPositionIdsWhereAllDatesInIntervalAreCalculatedAndDontRequireAbsenceCalculation(List<long> positionIds, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                return _registreringSqlDb.ListPositionIdsWhereAllDatesInIntervalAreCalculatedAndDontRequireAbsenceCalculation(positionIds, fromDate, toDate, t);
            });
        }

        /// <summary>
        /// Looks up the absence codes of the SelfDeclared table through _absenceCheckService, then
        /// asks the SQL layer for the newest date within fromDate to toDate on which any listed
        /// position has one of those codes; both steps use the same transaction.
        /// </summary>
        internal DateTime FindDateOfNewestEgenmeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, fromDate, toDate, transaction);

            // When transaction is null this method owns transactionToBeUsed: the catch aborts it
            // and the finally finalizes it. A caller-supplied transaction is neither aborted nor
            // finalized here, so the caller decides its outcome; the other methods below follow
            // the same rule.
            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            RegistreringSqlDB regDb = new RegistreringSqlDB();

            DateTime result;

            try
            {
                List<int> absenceCodesForEgenmeldingTooList = _absenceCheckService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared,
                                                                                                            transactionToBeUsed);

                result = regDb.FindDateOfNewestEgenmeldingInPeriod(positionsIdList, absenceCodesForEgenmeldingTooList, fromDate, toDate, transactionToBeUsed);
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown with a bare throw, which keeps the stack
                // trace; an owned transaction is aborted first, and the finally block still
                // finalizes it.
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Collects the absence codes configured for self-declared sick leave through a new
        /// SickLeaveService, a different source from the one FindDateOfNewestEgenmeldingInPeriod
        /// uses, and asks for the oldest matching registration for the positions in a window
        /// counted back from startDato.
        /// </summary>
        internal DateTime FindDateOfOldestEgenmeldingFollowingKarens(List<long> positionsIdList, DateTime startDato, int arbeidsgiverperiode, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, startDato, arbeidsgiverperiode, transaction);

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            RegistreringSqlDB regDb = new RegistreringSqlDB();

            DateTime result;

            try
            {
                SickLeaveService sickLeaveService = new SickLeaveService();

                List<int> absenceCodesConfiguredForEgenmelding = sickLeaveService.ListAbsenceCodesForSelfDeclaredSick(transactionToBeUsed);

                List<int> absenceCodesForEgenmeldingTooList = absenceCodesConfiguredForEgenmelding;

                // The third and fourth arguments are the day before startDato and the day
                // arbeidsgiverperiode days before it, in that order; with startDato on day 20 and
                // arbeidsgiverperiode 16 they are day 19, then day 4.
                result = regDb.FindDateOfOldestEgenmeldingInPeriod(positionsIdList,
                                                                   absenceCodesForEgenmeldingTooList,
                                                                   startDato.AddDays(-1),
                                                                   startDato.AddDays(-arbeidsgiverperiode),   
                                                                   transactionToBeUsed);
            }
            catch
            {
                // This catch only aborts an owned transaction and rethrows, with no TraceCatch
                // entry.
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Passing null makes the internal overload get its own transaction and abort or finalize
        /// it itself.
        /// </summary>
        public void MoveRegistrationsBetweenPositions(long sourcePositionId, long destinationPositionId, DateTime point, bool moveFromStart)
        {
            MoveRegistrationsBetweenPositions(sourcePositionId, destinationPositionId, point, moveFromStart, null);
        }

        /// <summary>
        /// Moves the source position's registrations in the window chosen by moveFromStart to
        /// destinationPositionId, together with their registration jobs and the AnsattDato records
        /// of the affected dates. The steps run in a fixed order in one transaction: read
        /// registrations and jobs, delete both from the source, save the day records under the
        /// destination with Godkjent cleared, insert the registrations in time order and re-link
        /// their jobs, then restore Godkjent and save the day records again.
        /// </summary>
        internal void MoveRegistrationsBetweenPositions(long sourcePositionId, long destinationPositionId, DateTime point, bool moveFromStart, ITransactionHelper transaction)
        {
            Log.TraceEntry(sourcePositionId, destinationPositionId, point, transaction);

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);
            
            try
            {
                List<RegistreringCargo> registrationsToBeMoved;
                // moveFromStart lists registrations from DATETIME_MINVALUE_FOR_WINTID() up to
                // point; otherwise they are listed from point onward.
                if (moveFromStart)
                {
                    registrationsToBeMoved = _registreringSqlDb.ListRegistrationsForPositionBetweenDates(sourcePositionId,
                                                                                                         PublicConstants
                                                                                                             .DATETIME_MINVALUE_FOR_WINTID(),
                                                                                                         point,
                                                                                                         transactionToBeUsed);
                }
                else
                {
                    registrationsToBeMoved = _registreringSqlDb.ListRegistrationsForPositionFromDate(
                        sourcePositionId, point, transactionToBeUsed);
                }

                // With nothing to move, the method returns before any delete, so jobs and day
                // records in the window stay on the source; the return is inside try, so the
                // finally still finalizes an owned transaction.
                if(registrationsToBeMoved.Count == 0)
                {
                    Log.Info($"No registrations for position {sourcePositionId} to move to new position, moving on");
                    Log.TraceExit();
                    return;
                }

                // Keyed by the sequence number of the registration each job list belongs to; the
                // paste loop looks jobs up by a registration's old Sekvensnummer.
                Dictionary<long, List<RegistrationJobCargo>> registrationJobsToBeMoved;

                if (moveFromStart)
                {
                    registrationJobsToBeMoved =
                        _registreringSqlDb.ListRegistrationJobsForPositionBetweenDates(sourcePositionId,
                                                                                       PublicConstants.
                                                                                           DATETIME_MINVALUE_FOR_WINTID(),
                                                                                       point, transactionToBeUsed);
                }
                else
                {
                    // In this branch the job window runs from point to
                    // DATETIME_MAXVALUE_FOR_WINTID(), the same range later used to delete them.
                    registrationJobsToBeMoved = _registreringSqlDb.ListRegistrationJobsForPositionBetweenDates(sourcePositionId,
                                                                                                               point,
                                                                                                               PublicConstants
                                                                                                                   .
                                                                                                                   DATETIME_MAXVALUE_FOR_WINTID(),
                                                                                                               transactionToBeUsed);
                }

                // The jobs are already held in memory before this delete, so they can be inserted
                // again against the new registration ids; each branch deletes over the same window
                // it read.
                if (registrationJobsToBeMoved.Any())
                {
                    if (moveFromStart)
                    {
                        _registreringSqlDb.DeleteTimeDataRegistrationJobsForPosition(sourcePositionId,
                                                                                     PublicConstants
                                                                                         .DATETIME_MINVALUE_FOR_WINTID(),
                                                                                     point, 
                                                                                     transactionToBeUsed);
                    }
                    else
                    {
                        _registreringSqlDb.DeleteTimeDataRegistrationJobsForPosition(sourcePositionId,
                                                                                     point,
                                                                                     PublicConstants
                                                                                         .DATETIME_MAXVALUE_FOR_WINTID(),
                                                                                     transactionToBeUsed);
                    }
                }

                //sort the registrations by time
                List<RegistreringCargo> sortedByTimeRegistrationsToBeMoved =
                    registrationsToBeMoved.OrderBy(x => x.RegistrationDateAndTime).ToList();

                //delete the registrations we have in memory - so we don't try to add it twice
                _registreringSqlDb.DeleteRegistrationsWhereSequenceNumberInList(sortedByTimeRegistrationsToBeMoved.Select(x => x.Sekvensnummer).ToList(), 
                                                                                transactionToBeUsed);

                // Distinct dates of the moved registrations; e.g. three registrations on day 5 and
                // one on day 6 give two dates, so only those two days' AnsattDato records are
                // fetched.
                List<DateTime> datesInList = sortedByTimeRegistrationsToBeMoved.Select(x => x.Dato).Distinct().ToList();

                //retrieve all the ansattDatoCargos we need to change (status calculated days)
                List<AnsattDatoCargo> ansattDatoCargos = _registreringSqlDb.ListAnsattDatoCargosForPositionOnDatesInList(sourcePositionId, datesInList, transactionToBeUsed);

                // Holds the records whose Godkjent was nonzero, so they can be saved a second time
                // after the registrations are inserted.
                List<AnsattDatoCargo> ansattDatoCargosThatHaveToBeLockedAgainOnNewPosition=new List<AnsattDatoCargo>();
                // Each action puts one record's original Godkjent back; they run only after the
                // paste loop.
                List<Action> restoreGodkjentActions = new List<Action>();

                foreach (AnsattDatoCargo ansattDatoCargo in ansattDatoCargos)
                {
                    // Every fetched record is moved to the destination and saved, approved or not.
                    ansattDatoCargo.AnsattNr = destinationPositionId;
                    if (ansattDatoCargo.Godkjent != 0)
                    {
                        ansattDatoCargosThatHaveToBeLockedAgainOnNewPosition.Add(ansattDatoCargo);
                        // The original Godkjent is captured before this reset and put back on the
                        // same object before it is saved a second time at the end.
                        var originalGodkjent = ansattDatoCargo.Godkjent;
                        // Each lambda captures this iteration's own locals; e.g. a record with
                        // Godkjent 2 is saved with 0 below and set back to 2 before its second
                        // save.
                        AnsattDatoCargo cargoToRestore = ansattDatoCargo;
                        restoreGodkjentActions.Add(() => cargoToRestore.Godkjent = originalGodkjent);
                        ansattDatoCargo.Godkjent = 0;
                    }
                    LagreAnsattDato(ansattDatoCargo, transactionToBeUsed);
                }

                //paste all the registrations
                foreach (RegistreringCargo sortedRegistration in sortedByTimeRegistrationsToBeMoved)
                {
                    // The old sequence number is kept before being overwritten with -1, because
                    // registrationJobsToBeMoved is keyed by it; the value LagreRegistrering
                    // returns is taken as the new registration id.
                    long oldSequenceNumber = sortedRegistration.Sekvensnummer;
                    sortedRegistration.Sekvensnummer = -1;
                    sortedRegistration.PositionId = destinationPositionId;
                    long newRegistrationId = _registreringSqlDb.LagreRegistrering(sortedRegistration, transactionToBeUsed);

                    // Registrations without jobs skip this; a registration's jobs are re-pointed
                    // to the new id and inserted as one batch.
                    if (registrationJobsToBeMoved.ContainsKey(oldSequenceNumber))
                    {
                        foreach (RegistrationJobCargo registrationJobCargo in registrationJobsToBeMoved[oldSequenceNumber])
                        {
                            registrationJobCargo.RegistrationId = newRegistrationId;
                        }
                        _registreringSqlDb.AddNewRegistrationJobs(registrationJobsToBeMoved[oldSequenceNumber], transactionToBeUsed);
                    }
                }

                // Restoring only now means every registration is inserted while the destination
                // days are saved with Godkjent 0; the second LagreAnsattDato then writes the
                // original values from the same objects.
                restoreGodkjentActions.ForEach(restore => restore());
                foreach (AnsattDatoCargo ansattDatoCargoThatHaveToBeLockedAgainOnNewPosition in ansattDatoCargosThatHaveToBeLockedAgainOnNewPosition)
                {
                    LagreAnsattDato(ansattDatoCargoThatHaveToBeLockedAgainOnNewPosition, transactionToBeUsed);
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown; an owned transaction is aborted here and still finalized in
                // finally.
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Overloaded for subscription
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="date"></param>
        /// <param name="deleteFromStart"></param>
        public void DeleteRegistrationsForPositionOnOrAfterDate(long positionId, DateTime date,
                                                                              bool deleteFromStart)
        {
            DeleteRegistrationsForPositionOnOrAfterDate(positionId, date, deleteFromStart, null);
        }

        /// <summary>
        /// Delete all the registrations for a position on or after a given date, or up to it when deleteFromStart is set.
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="date"></param>
        /// <param name="deleteFromStart"></param>
        /// <param name="transaction"></param>
        internal void DeleteRegistrationsForPositionOnOrAfterDate(long positionId, DateTime date, bool deleteFromStart, 
                                                                  ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, deleteFromStart, transaction);

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            try
            {

                // deleteFromStart deletes from DATETIME_MINVALUE_FOR_WINTID() to date, otherwise
                // from date to DATETIME_MAXVALUE_FOR_WINTID(); both branches pass false and
                // default(RegistreringsFlaggEnum), the enum's zero value, as the last two
                // arguments.
                if (deleteFromStart)
                {
                    _registreringSqlDb.SlettAnsattTidsDataStemplingerOnPosition(positionId,
                                                                                      PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), date, transactionToBeUsed, false, default(RegistreringsFlaggEnum));
                }
                else
                {
                    _registreringSqlDb.SlettAnsattTidsDataStemplingerOnPosition(positionId,
                                                                                      date, PublicConstants.DATETIME_MAXVALUE_FOR_WINTID(), transactionToBeUsed, false, default(RegistreringsFlaggEnum));
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
        
        /// <summary>
        /// Overloaded for subscription
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public bool CheckIfAnyDaysHaveRegistrationsAndNoAutoInRegistrationOnPositionInDateRange(long positionId, DateTime fromDate, DateTime toDate)
        {
            return CheckIfAnyDaysHaveRegistrationsAndNoAutoInRegistrationOnPositionInDateRange(positionId, fromDate, 
                                                                                       toDate,
                                                                                       null);
        }
        /// <summary>
        /// Checks if any days have registrations, but doesn't have an auto in
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal bool CheckIfAnyDaysHaveRegistrationsAndNoAutoInRegistrationOnPositionInDateRange(long positionId, DateTime fromDate, DateTime toDate,
                                                                       ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            bool result;

            try
            {
                // The whole check runs in the SQL layer; this method adds only tracing and
                // transaction handling.
                result = _registreringSqlDb.CheckIfAnyDaysHaveRegistrationsAndNoAutoInRegistrationOnPositionInDateRange(positionId, fromDate, toDate,
                                                                                                                              transactionToBeUsed);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Overloaded for subscription
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public IEnumerable<AnsattDatoJobbCargo> ListAnsattDatoJobbForPosition(long positionId, DateTime startDate,
                                                                                DateTime endDate)
        {
            return ListAnsattDatoJobbForPosition(positionId, startDate, endDate, null);
        }

        internal IEnumerable<AnsattDatoJobbCargo> ListAnsattDatoJobbForPosition(long positionId, DateTime startDate,
                                                                                DateTime endDate,
                                                                                ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, startDate, endDate, transaction });

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            IEnumerable<AnsattDatoJobbCargo> result;

            try
            {
                // The SQL layer's sequence is returned as given, not copied into a list here.
                result = _registreringSqlDb.ListAnsattDatoJobbForPosition(positionId, startDate, endDate, transactionToBeUsed);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }


            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Works directly in the caller's transaction, with no tracing and no abort or finalize, so
        /// the caller controls the outcome; a null transaction is passed on unchanged to
        /// ListAnsattDato and LagreAnsattDato.
        /// </summary>
        public void CopyEmployeeDateToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool copyFromStart, ITransactionHelper transaction)
        {
            DateTime startDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            DateTime sluttDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
            // copyFromStart moves the end to point, otherwise the start moves to point; e.g.
            // copyFromStart true reads DATETIME_MINVALUE_FOR_WINTID() to point.
            if (copyFromStart)
                sluttDato = point;
            else
                startDato = point;

            AbstractIdAndCargoDictionary<int, AnsattDatoCargo> ansattDatoCargos =
                ListAnsattDato(oldPositionId, startDato, sluttDato, transaction);

            foreach (KeyValuePair<int,AnsattDatoCargo> keyValuePair in ansattDatoCargos)
            {
                AnsattDatoCargo currentCargo = keyValuePair.Value;
                // Each source record is changed in place to carry newPositionId before it is
                // saved, so ansattDatoCargos holds the new number afterwards.
                currentCargo.AnsattNr = newPositionId;
                LagreAnsattDato(currentCargo, transaction);
            }
        }

        /// <summary>
        /// Uses the same window rule and transaction handling as CopyEmployeeDateToNewPosition, but
        /// for per-day job records read straight from the SQL layer.
        /// </summary>
        public void CopyAnsattDatoJobbToNewPosition(long oldPositionId, long newPositionId, DateTime point, bool copyFromStart, ITransactionHelper transaction)
        {
            DateTime startDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            DateTime sluttDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
            if (copyFromStart)
                sluttDato = point;
            else
                startDato = point;

            IEnumerable<AnsattDatoJobbCargo> ansattDatoJobbCargos =
                _registreringSqlDb.ListAnsattDatoJobbForPosition(oldPositionId, startDato,
                                                                 sluttDato, transaction);

            foreach (AnsattDatoJobbCargo ansattDatoJobbCargo in ansattDatoJobbCargos)
            {
                // Gets the destination record for the same date and JobbNr through
                // GetansattJobbCreateIfNotExists, with null as the last argument.
                AnsattDatoJobbCargo newAnsattDatoJobbCargo = GetansattJobbCreateIfNotExists(
                    newPositionId, ansattDatoJobbCargo.Dato,
                    ansattDatoJobbCargo.JobbNr,
                    transaction, null);
                // Only records with a nonzero JobbKommerFra or Godkjent are saved. When both are
                // zero, that entry's only work is the GetansattJobbCreateIfNotExists call. Both
                // fields are copied together, so a zero in one overwrites the destination's value
                // for that field.
                if (ansattDatoJobbCargo.JobbKommerFra != 0 ||
                    ansattDatoJobbCargo.Godkjent != 0)
                {
                    newAnsattDatoJobbCargo.JobbKommerFra = ansattDatoJobbCargo.JobbKommerFra;
                    newAnsattDatoJobbCargo.Godkjent = ansattDatoJobbCargo.Godkjent;
                    LagreAnsattDatoJobb(newAnsattDatoJobbCargo, transaction);
                }
            }
        }


        public RegistreringCargo GetLastRegistrationOnDate(long positionId, DateTime date)
        {
            return GetLastRegistrationOnDate(positionId, date, null);
        }

        internal RegistreringCargo GetLastRegistrationOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, transaction);

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            RegistreringCargo result;

            try
            {
                // A single SQL-layer call picks the last registration; this method adds tracing
                // and transaction handling.
                result = _registreringSqlDb.GetLastRegistrationOnDate(positionId, date, transactionToBeUsed);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        public List<AnsattStatusCargo> ListAnsattStatusPresentPositions(DateTime currentTime)
        {
            return ListAnsattStatusPresentPositions(currentTime, null);
        }

        internal List<AnsattStatusCargo> ListAnsattStatusPresentPositions(DateTime currentTime, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { currentTime, transaction });

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            List<AnsattStatusCargo> result;

            try
            {
                // currentTime is passed through unchanged; which positions count as present is
                // decided in the SQL layer.
                result = _registreringSqlDb.ListAnsattStatusPresentPositions(currentTime, transactionToBeUsed);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        public List<JobRegistrationJobCargo> GetRegistrationJobs(long registrationId)
        {
            return GetRegistrationJobs(registrationId, null);
        }

        internal List<JobRegistrationJobCargo> GetRegistrationJobs(long registrationId, ITransactionHelper transaction)
        {
            Log.TraceEntry(registrationId, transaction);

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            List<JobRegistrationJobCargo> result;

            try
            {
                // Returns the jobs the SQL layer links to registrationId.
                result = _registreringSqlDb.GetRegistrationJobs(registrationId, transactionToBeUsed);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Counts the absence out as updating regular hours only when it lies exactly one whole
        /// second after the in registration and its code is configured with OppdaterNormaltid equal
        /// to wtSystemSvar.Ja.
        /// </summary>
        private bool AbsenceUpdatesRegularHours(RegistreringCargo inRegistration,
                                                RegistreringCargo absenceOut,
                                                GeneriskIdOgCargoListe<int, FravaerskodeCargo> absenceCodesConfigurationList)
        {
            TimeSpan absenceTime = absenceOut.RegistrationDateAndTime - inRegistration.RegistrationDateAndTime;

            // TimeSpan components are checked, not the total: in at 08:00:00 and out at 08:00:01
            // passes; out at 08:01:01 fails on Minutes 1; 1.5 seconds later still passes, since
            // Seconds ignores milliseconds; an out before the in gives negative components and
            // fails. Because && short-circuits, the code lookup runs only after the time checks
            // pass.
            if (absenceTime.Seconds == 1 &&
                absenceTime.Hours == 0 &&
                absenceTime.Minutes == 0 &&
                absenceTime.Days == 0 &&
                absenceCodesConfigurationList[absenceOut.RegistrationAbsenceCode].OppdaterNormaltid == (int)wtSystemSvar.Ja)
            {
                return true;
            }

            return false;
        }

        public bool IsInregistrationForWorkTime(RegistreringCargo inRegistration,
                                                GeneriskIdOgCargoListe<int, FravaerskodeCargo> absenceCodesConfigurationList)
        {
            // Passes null so the internal IsInRegistrationForWorkTime owns its transaction.
            return IsInRegistrationForWorkTime(inRegistration, absenceCodesConfigurationList, null);
        }

        /// <summary>
        /// Decides from the registrations on the in registration's date and position. No
        /// registrations gives false. Registrations but none of type "B5" gives true. Otherwise the
        /// result is true only if some "B5" registration passes AbsenceUpdatesRegularHours.
        /// </summary>
        internal bool IsInRegistrationForWorkTime(RegistreringCargo inRegistration,
                                                GeneriskIdOgCargoListe<int, FravaerskodeCargo> absenceCodesConfigurationList,
                                                ITransactionHelper transaction)
        {

            Log.TraceEntry(inRegistration, absenceCodesConfigurationList, transaction);

            ITransactionHelper transactionToBeUsed = DataHelper.GetTransactionObject(transaction);

            try
            {
                // find if this in registration has a matching out for absence updating regular hours
                Dictionary<long, RegistreringsListe> registrationForposition = ListRegistrationsOnDateForPositionsInList(new List<long> { inRegistration.PositionId }, inRegistration.Dato, false,
                                                                                 transactionToBeUsed);

                // The indexer below expects inRegistration.PositionId to be a key whenever the
                // dictionary is not empty.
                if (registrationForposition.Any())
                {
                    IEnumerable<KeyValuePair<int, RegistreringCargo>> registrationsWithAbsencesOut = registrationForposition[inRegistration.PositionId].Where(
                        x => x.Value.RegistrationType == "B5");

                    if (!registrationsWithAbsencesOut.Any())
                    {
                        return true;
                    }

                    // Returns on the first match, so later "B5" registrations are not checked.
                    foreach (KeyValuePair<int, RegistreringCargo> pair in registrationsWithAbsencesOut)
                    {
                        if (AbsenceUpdatesRegularHours(inRegistration, pair.Value, absenceCodesConfigurationList))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionToBeUsed.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionToBeUsed.FinalizeTransaction();
                }
                // Inside finally, so TraceExit is written on every exit, including the early
                // returns and exceptions.
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Fetches the active calculation schedule for ansattNr on the date part of dato, then
        /// lists registrations with ListRegistreringerMedHensynPaaDognUtvidelse using that
        /// schedule; the list call gets dato unchanged, time part included.
        /// </summary>
        private RegistreringsListe ListRegistrationsOnDateForPositionExpandingWithDognplassering(long ansattNr, DateTime dato, bool includePastMidnight, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                DateTime dagen = dato.Date;
                // A new AnsattTilordningService is created on each call, and its lookup runs in
                // the same transaction t.
                AnsattTilordningService svcStb = new AnsattTilordningService();
                // Hent aktiv arbeidstidsordning
                AnsattBeregningSkjemaCargo skj = svcStb.HentBeregningsSkjema(ansattNr, dagen, true, t);

                return ListRegistreringerMedHensynPaaDognUtvidelse(ansattNr, dato, skj, includePastMidnight, t);
            });
        }

        /// <summary>
        /// Values are set explicitly, so each member keeps its number if members are reordered or
        /// stored as integers.
        /// </summary>
        private enum InDataStatusEnum
        {
            NotOk = 0,
            Ok = 1,
            Failed = 2,
        }
    }
}
