/*
 * Runs the business rules for absence checks: validating a new absence entry, reading and saving
 * absence-check settings, marking an absence as processed, and listing or replacing per-setting
 * lists of absence codes. Each public method forwards to an internal overload with a null
 * transaction. The internal overloads either join the caller's transaction or own one obtained
 * from DataHelper, and they abort and finalize only a transaction they own. Saving settings reads
 * the stored values before updating them, so that a change to the calculated sick-child values
 * triggers a recalculation inside the same transaction.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.DataAccess;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Ansatt;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    /// <summary>
    /// FravaersSjekkService - Inneholder forretningslogikk for fraværssjekk
    /// </summary>
    public class FravaersSjekkService : AbstractService
    {

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(FravaersSjekkService));
        /// <summary>
        /// One data-access instance per service object, shared by every method here; it is always
        /// given the transaction to work in.
        /// </summary>
        private readonly FravaersSjekkSqlDB _sqlDb = new FravaersSjekkSqlDB();

        /// <summary>
        /// Standard constructor
        /// </summary>
        public FravaersSjekkService()
        {
            Log.TraceEntry();

            Log.TraceExit();
        }


        /// <summary>
        /// Validerer innlegging av fravær
        /// </summary>
        public ReturCargoFravaerSjekk ValiderInnleggelseAvFravaer(long ansattNr, DateTime stempDatoTid, int stempFravaersKode)
        {
            // Passing null makes the internal overload open, abort and finalize its own
            // transaction.
            return ValiderInnleggelseAvFravaer(ansattNr, stempDatoTid, stempFravaersKode, null);
        }

        /// <summary>
        /// Henter fraværssjekk
        /// </summary>
        public AbsenceCheckCargo HentFravaersSjekk(int fravaersregel)
        {
            return HentFravaersSjekk(fravaersregel, null);
        }

        /// <summary>
        /// Oppdaterer status på egenmelding til behandlet
        /// </summary>
        public void OppdaterBehandlet(long ansattNr, DateTime fraDato, int fravaerskodeNr, bool fravaerBehandlet)
        {
            OppdaterBehandlet(ansattNr, fraDato, fravaerskodeNr, fravaerBehandlet, null);
        }

        /// <summary>
        /// Oppdaterer status på egenmelding til behandlet
        /// </summary>
        internal void OppdaterBehandlet(long positionId, DateTime fraDato, int fravaerskodeNr, bool fravaerBehandlet, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, fraDato, fravaerskodeNr, fravaerBehandlet, transaction });

            // localTransaction counts as owned by this method only when the caller passed null;
            // only then is it aborted and finalized here.
            var localTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                _sqlDb.OppdaterBehandlet(positionId, fraDato, fravaerskodeNr, fravaerBehandlet, localTransaction);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved oppdatering av fravaerBehandlet", ex);
                // A caller-supplied transaction is left untouched, and the rethrow lets that
                // caller decide whether to abort it.
                if (transaction == null)
                {
                    localTransaction.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    // This runs after Abort on the failure path too, so an owned transaction is
                    // always finalized, whether or not it failed.
                    localTransaction.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        [Log]
        internal ReturCargoFravaerSjekk ValiderInnleggelseAvFravaer(long ansattNr, DateTime stempDatoTid, int stempFravaersKode, ITransactionHelper transaction)
        {
            var localTransaction = DataHelper.GetTransactionObject(transaction);
            // The cargo is returned as constructed unless the check passed with a message, so it
            // also covers a plain pass and a swallowed unexpected error.
            var returCargo = new ReturCargoFravaerSjekk();
            
            try
            {
                var absenceCheckService = new AbsenceCheckService();
                // The check runs in localTransaction, so its reads share the same transaction
                // scope as the caller when one was given.
                var absenceCheckResults = absenceCheckService.PerformAbsenceCheck(ansattNr, stempFravaersKode, stempDatoTid, localTransaction, null, null, null);
                
                // Only the PassedWithMessage outcome changes the result: saving is not cancelled,
                // and the manager message is shown to the user.
                if (absenceCheckResults.AbsenceCheckReturn == AbsenceCheckReturnValue.PassedWithMessage)
                {
                    returCargo.AvbrytLagring = false;
                    returCargo.Brukermelding = absenceCheckResults.MessageForManager;
                    returCargo.VisMelding = true;
                }
            }
            catch (AbsenceCheckException)
            {
                // AbsenceCheckException is rethrown to the caller after an owned transaction is
                // aborted, unlike other exceptions below.
                if (transaction == null)
                {
                    localTransaction.Abort();
                }
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged with the employee, code and date, then swallowed;
                // the method still returns the default cargo.
                Log.TraceCatch("En feil oppsto ved utføring av fraværsjekk. PositionId: " + ansattNr + " Fraværskode: " + stempFravaersKode +
                               " Dato: " + stempDatoTid.ToLongDateString(), ex);
                if (transaction == null)
                {
                    localTransaction.Abort();
                }
            }
            finally
            {
                if (transaction == null)
                {
                    localTransaction.FinalizeTransaction();
                }
            }
            return returCargo;
        }

        /// <summary>
        /// Henter alle innstillinger for valg av flere fraværskoder
        /// </summary>
        /// <param name="tableEnum">Hvilken innstilling som skal hentes</param>
        /// <returns>Liste med fraværkoder for valgt innstilling</returns>
        public List<int> ListMultipleAbsenceCodes(AbsenceTableEnum tableEnum)
        {
            return ListMultipleAbsenceCodes(tableEnum, null);
        }

        /// <summary>
        /// Henter alle innstillinger for valg av flere fraværskoder
        /// </summary>
        /// <param name="tableEnum">Hvilken innstilling som skal hentes</param>
        /// <param name="transaction">transaksjonsobjekt</param>
        /// <returns>Liste med fraværkoder for valgt innstilling</returns>
        internal List<int> ListMultipleAbsenceCodes(AbsenceTableEnum tableEnum, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { tableEnum, transaction });

            // Assigned inside the lambda below, because TransactionWrapper runs the data access
            // and supplies the transaction t.
            List<int> absenceCodes = null;
            try
            {
                // Mapping sits inside the try, so an unmapped enum value's NotImplementedException
                // is also turned into a ValidationException.
                var tableName = MapMultipleAbsenceCodesToTableName(tableEnum);
                DataHelper.TransactionWrapper(transaction, t => absenceCodes = _sqlDb.ListMultipleAbsenceCodes(tableName, t));
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error when listing absence codes", ex);
                // Every failure, whether from mapping or from the database, reaches the caller as
                // a ValidationException carrying the generic unexpected-error resource name.
                throw new ValidationException("Unable to list absence codes", ex)
                {
                    ResourceName = @"WinTidFM_Generell_UventetFeil"
                };
            }

            Log.TraceExit(absenceCodes);
            return absenceCodes;
        }

        /// <summary>
        /// Lagre absencecodes
        /// </summary>
        /// <param name="tableEnum">Hvilken innstilling som skal lagres</param>
        /// <param name="absenceCodes">De absencecodes som skal lagres</param>
        public void SaveMultipleAbsenceCodes(AbsenceTableEnum tableEnum, List<int> absenceCodes)
        {
            SaveMultipleAbsenceCodes(tableEnum, absenceCodes, null);
        }

        /// <summary>
        /// Lagre absencecodes
        /// </summary>
        /// <param name="tableEnum">Hvilken innstilling som skal lagres</param>
        /// <param name="absenceCodes">De absencecodes som skal lagres</param>
        /// <param name="transaction">transaksjonsobjekt</param>
        internal void SaveMultipleAbsenceCodes(AbsenceTableEnum tableEnum, List<int> absenceCodes, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { tableEnum, absenceCodes, transaction });
            try
            {
                var tableName = MapMultipleAbsenceCodesToTableName(tableEnum);
                // Delete and insert run in one wrapper call, so they share transaction t and the
                // list is replaced as a whole.
                DataHelper.TransactionWrapper(transaction, (t) =>
                {
                    // Saving means replace-all: the table is emptied first, so a null or empty
                    // list leaves no codes stored for that setting.
                    _sqlDb.DeleteMultipleAbsenceCodes(tableName, t);
                    if (!absenceCodes.IsNullOrEmpty())
                    {
                        _sqlDb.InsertMultipleAbsenceCodes(tableName, absenceCodes, t);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error when saving absence codes", ex);
                throw new ValidationException("Unable to save absence codes", ex)
                {
                    ResourceName = @"WinTidFM_Generell_UventetFeil"
                };
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Mapper enums til tabellnavn
        /// </summary>
        private string MapMultipleAbsenceCodesToTableName(AbsenceTableEnum absenceTableEnum)
        {
            // Each enum value maps to a fixed table name; a value without a case here throws,
            // which the list and save methods wrap as a ValidationException.
            switch (absenceTableEnum)
            {
                case AbsenceTableEnum.AbsenceCheckLeave:
                    return "absencecheck_leave_code";
                case AbsenceTableEnum.SelfDeclared:
                    return "self_declared_sickleave_code";
                case AbsenceTableEnum.SickByDoctor:
                    return "sickleave_code";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Henter fraværssjekk
        /// </summary>
        internal AbsenceCheckCargo HentFravaersSjekk(int absenceRule, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { absenceRule, transaction });

            // This starting instance is overwritten by the data-access result when the wrapper
            // runs the lambda.
            var cargo = new AbsenceCheckCargo();

            DataHelper.TransactionWrapper(transaction, t => cargo = _sqlDb.HentFravaersSjekk(absenceRule, t));

            Log.TraceExit(cargo);

            return cargo;
        }

        /// <summary>
        /// Save fravaerssjekk
        /// </summary>
        public void SaveFravaersSjekk(AbsenceCheckCargo cargo)
        {
            SaveFravaersSjekk(cargo, null);
        }

        /// <summary>
        /// Save fravaerssjekk
        /// </summary>
        internal void SaveFravaersSjekk(AbsenceCheckCargo updatedCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { updatedCargo, transaction });

            // Created before the IsChanged check, so it exists even when nothing is saved.
            var employeeChildrenService = new EmployeeChildrenService();
            try
            {
                // Cargo that is not marked as changed skips the database entirely, with no
                // transaction opened.
                if (updatedCargo.IsChanged)
                {
                    DataHelper.TransactionWrapper(transaction, t =>
                    {
                        // Stored values for the rule FravaerKonstanter.CONST_STANDARD_EGENMELDING
                        // are read before the update overwrites them, so they can be compared
                        // afterwards.
                        var oldCargo = _sqlDb.HentFravaersSjekk(FravaerKonstanter.CONST_STANDARD_EGENMELDING, t);

                        _sqlDb.UpdateFravaersSjekk(updatedCargo, t);

                        if (IsCalculatedSickChildSettingChanged(updatedCargo, oldCargo))
                        {
                            // Recalculation uses the same transaction t, so it commits or fails
                            // together with the settings update.
                            employeeChildrenService.RecalculateSickChild(updatedCargo, t);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged, unlike the absence-code methods, which wrap
                // failures in ValidationException.
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Compares the three calculated sick-child values one by one. For example, if
        /// CalculatedTwoChildren goes from 10 to 15 while the other two stay the same, the result
        /// is true and a recalculation runs.
        /// </summary>
        private bool IsCalculatedSickChildSettingChanged(AbsenceCheckCargo newCargo, AbsenceCheckCargo originalCargo)
        {
            return newCargo.CalculatedOneChild != originalCargo.CalculatedOneChild
                || newCargo.CalculatedTwoChildren != originalCargo.CalculatedTwoChildren
                || newCargo.CalculatedMoreThanTwoChildren != originalCargo.CalculatedMoreThanTwoChildren;
        }
    }
}
