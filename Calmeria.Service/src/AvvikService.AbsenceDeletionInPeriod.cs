/*
 * Deletes absence registrations and their paired INN registrations within a date range, lists
 * employee absences for a position and date range, and checks that a sick leave falls within the
 * employee's position chain. The two data methods share one transaction pattern: with a null
 * transaction they own the transaction object, abort it on any exception, rethrow, and finalize it
 * in the finally block; with a caller's transaction they leave its lifetime to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Employee;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;

using WintidResources = Calmeria.Resources.WinTid;

namespace Calmeria.Service
{
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// Delete absence registrations and INN registrations for given absence codes within date interval.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void DeleteExistingAbsenceRegistrationsInPeriod(long positionId, DateTime fromDate, DateTime toDate, List<int> absenceCodesToDelete, ITransactionHelper transaction)
        {
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            Log.Debug(string.Format("Deleting existing absence registrations and INN registrations for position {0} between {1} to {2}", positionId, fromDate, toDate));
            // An empty code list deletes nothing, but any locally opened transaction is still
            // finalized before returning.
            if (absenceCodesToDelete.Count == 0)
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
                return;
            }

            try
            {
                // Each entry's Value is the registration; only B5 entries whose absence code is in
                // the given list are selected for deletion.
                var registreringer = _registreringService.ListRegistreringerFraOgMedDatoTilOgMedDato(positionId, fromDate, toDate, transactionObject);
                var absenceRegistrationsToDelete = registreringer.Where(x => x.Value.RegistrationType == "B5" && absenceCodesToDelete.Any(kode => kode == x.Value.RegistrationAbsenceCode)).Select(x => x.Value).ToList();
                Log.Debug(string.Format("Found {0} Absence registrations to delete.", absenceRegistrationsToDelete.Count));

                // Only delete INN registration if type = B1 and if it is 1 second before this absence registration.
                IEnumerable<DateTime> b1Times = absenceRegistrationsToDelete.Select(x => x.RegistrationDateAndTime.AddSeconds(-1));
                // Pairs each B1 with an absence by exact time. For example, a B5 at 08:00:00 gives
                // 07:59:59, so a B1 at 07:59:59 is deleted but one at 07:59:58 is kept.
                var innRegistrationsToDelete = registreringer.Where(x => x.Value.RegistrationType == "B1" && b1Times.Any(y => y == x.Value.RegistrationDateAndTime)).Select(x => x.Value).ToList();
                Log.Debug(string.Format("Found {0} INN registrations to delete one second before absence registrations.", innRegistrationsToDelete.Count));


                // Do deletion of the registrations found
                foreach (var registrering in absenceRegistrationsToDelete.Union(innRegistrationsToDelete))
                {
                    // Absences and INN registrations are deleted in one pass on the same
                    // transaction object. Union also drops any registration that appears in both
                    // lists, so none is deleted twice.
                    Log.Debug(string.Format("Deleting registration: {0}: {1}; {2}; {3}",
                        registrering.RegistrationDateAndTime,
                        registrering.RegistrationType,
                        registrering.RegistrationAbsenceCode,
                        registrering.Sekvensnummer));
                    _registreringService.SletteRegistrering(registrering, transactionObject);
                }
            }
            catch (Exception)
            {
                // Only a transaction owned by this method is aborted. The finally block still
                // finalizes it afterwards, and throw rethrows the original exception with its
                // stack trace.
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
        public List<AnsattAvvikCargo> ListAnsattAvvikForPositionInDateRange(long positionId, DateTime startDate, DateTime endDate)
        {
            // Passing null makes the overload open, abort and finalize its own transaction around
            // the single query.
            return ListAnsattAvvikForPositionInDateRange(positionId, startDate, endDate, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<AnsattAvvikCargo> ListAnsattAvvikForPositionInDateRange(long positionId, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The returned list is produced before finally runs, so the owned transaction is
                // finalized only after the query has finished.
                return _avvikSqlDb.ListAnsattAvvikForPositionInDateRange(positionId, startDate, endDate,
                    transactionObject);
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
        private void ValidateSickleaveDatesForPositions(EmployeeCargo employee, AnsattAvvikCargo sickleave)
        {
            // ToList makes the chain a concrete list, so the two lookups below query the same list
            // instead of calling the chain lookup again.
            IEnumerable<EmployeePositionCargo> positions = employee.ListChainedPositionsByPositionId(sickleave.AnsattNr).ToList();

            // true if from date is within any position chain, false if not
            bool intervalStartsWithinPositionTimeFrame = positions.GetPositionAtDate(sickleave.FraDato) != null;

            // true if to date is not set, or if any position exists from the to date onwards
            bool intervalEndsWithinPositionTimeFrame = sickleave.TilDato.IsWintidEmpty() ||
                                                       positions.GetPositionsBetweenDates(sickleave.TilDato, DateTime.MaxValue).Any();

            // Throws if the start date has no position, or if a set end date falls after the last
            // position ends. An open-ended leave only needs a valid start date.
            if (!intervalStartsWithinPositionTimeFrame || !intervalEndsWithinPositionTimeFrame)
            {
                throw new ValidationException(WintidResources.WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame);
            }
        }
    }
}
