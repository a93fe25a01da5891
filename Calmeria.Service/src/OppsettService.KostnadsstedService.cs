/*
 * Handles cost center reads and writes by wrapping calls to KostnadsstedSqlDB, plus a few calls
 * into the employee, job and user services. Most operations come in pairs. A public overload
 * passes a null transaction to an internal overload that accepts one. That overload gets a
 * transaction from DataHelper.GetTransactionObject. Only when the caller passed null does it abort
 * the transaction on an exception and finalize it in a finally block, so a caller that supplies
 * one keeps control of it. Saving a new cost center also creates a job numbered with the negated
 * cost center id, and deleting a cost center removes that job again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kostnadssted;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    /// <summary>
    /// Service for oppsett og diverse generelle tilbud
    /// </summary>
    public partial class OppsettService : AbstractService
    {
    }
    /// <summary>
    /// Service som håndterer kostnadssteder
    /// </summary>
    public class KostnadsstedService : AbstractService
    {
        /// <summary>
        /// Static, so it is shared by all instances and is also usable from the static
        /// ListKstedOppsett and ListKstedNrOgOppsett methods.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(KostnadsstedService));
        /// <summary>
        /// Created once per instance in the constructor and used by the instance methods; the
        /// static methods cannot reach it and create their own KostnadsstedSqlDB.
        /// </summary>
        private readonly KostnadsstedSqlDB _kostnadsstedSqlDb;
        private readonly DataAccess.Sikkerhet.BrukerSqlDb _brukerSqlDb;

        /// <summary>
        /// Builds the data-access objects up front; no transaction is opened here, only inside the
        /// individual calls.
        /// </summary>
        public KostnadsstedService()
        {
            Log.TraceEntry();
            _kostnadsstedSqlDb = new KostnadsstedSqlDB();
            _brukerSqlDb = new DataAccess.Sikkerhet.BrukerSqlDb();
            Log.TraceExit();
        }

        public LongIdOgStrengListe ListKostnadssted(string brukerId)
        {
            // With a string and a null argument, overload resolution picks the (string,
            // ITransactionHelper) overload, which lists the cost centers tied to that user.
            return ListKostnadssted(brukerId, null);
        }

        public LongIdOgStrengListe ListKostnadssted()
        {
            // The cast is required because a bare null would match both ListKostnadssted(string)
            // and ListKostnadssted(ITransactionHelper), making the call ambiguous.
            return ListKostnadssted((ITransactionHelper)null);
        }

        public LongIdOgStrengListe ListKostnadssted(int firmaNr)
        {
            // An int selects the company-number overload, while a long would route to the
            // employee-number overload, so the argument type decides which query runs.
            return ListKostnadssted(firmaNr, null);
        }

        public LongIdOgStrengListe ListKostnadssted(long ansattNr)
        {
            // Resolves the employee's company first and then lists that company's cost centers,
            // with both steps in one transaction.
            return ListKostnadssted(ansattNr, null);
        }

        internal LongIdOgStrengListe ListKostnadssted(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            // Returns the caller's transaction or a new one; the transaction == null checks below
            // decide whether this method owns it and must abort and finalize it.
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            LongIdOgStrengListe output;
            try
            {
                var service = new Ansatt.EmployeeService();
                // The employee lookup receives transactionObject so it runs in the same
                // transaction; only the CompanyId of the returned position cargo is used.
                var firmaNr = service.GetEmployeePositionCargo(ansattNr, transactionObject).CompanyId;
                // Passing the non-null transactionObject makes the company overload skip its own
                // abort and finalize, so only this method ends the transaction, even when the
                // inner call fails and rethrows.
                output = ListKostnadssted(firmaNr, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kstedlisten for ansatt", ex);
                // Only a transaction created by this call is aborted; a caller-supplied one is
                // left for the caller to handle, and the exception is rethrown unchanged.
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
                    // Runs after both success and the abort path, so a transaction created here is
                    // finalized before the method returns or the exception propagates.
                    transactionObject.FinalizeTransaction();
                }
            }

            Log.TraceExit(output);
            return output;
        }

        internal LongIdOgStrengListe ListKostnadssted(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            LongIdOgStrengListe output;
            try
            {
                // Filtering by user is done entirely in the data layer; this method adds only
                // tracing and transaction handling.
                output = _kostnadsstedSqlDb.ListKostnadsstedForBruker(brukerId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved listing av kostnadssted tildelt til en bruker.  ", ex);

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

            Log.TraceExit(output);
            return output;
        }
        public LongIdOgStrengListe ListCostCenterForApprovalByUserOnEmployeeOnDate(string brukerId, long positionId, DateTime date)
        {
            // A null transaction makes the internal overload create, finalize and, on failure,
            // abort its own transaction.
            return ListCostCenterForApprovalByUserOnEmployeeOnDate(brukerId, positionId, date, null);
        }
        internal LongIdOgStrengListe ListCostCenterForApprovalByUserOnEmployeeOnDate(string brukerId, long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, positionId, transaction, date, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The result is logged and returned from inside the try, so the finally block
                // still finalizes an owned transaction before the value reaches the caller.
                var output = _kostnadsstedSqlDb.ListCostCenterForApprovalByUserOnEmployeeOnDate(brukerId, positionId, date, transactionObject);
                Log.TraceExit(output);
                return output;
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
        }

        internal LongIdOgStrengListe ListKostnadssted(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            LongIdOgStrengListe output;
            try
            {
                // No user, company or employee filter is applied here.
                output = _kostnadsstedSqlDb.ListKostnadssted(transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved listing av kostnadssted.  ", ex);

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
            Log.TraceExit(output);
            return output;
        }

        /// <summary>
        /// Called directly and from the employee overload; the employee overload passes its own
        /// transaction, so in that case this method neither aborts nor finalizes it.
        /// </summary>
        internal LongIdOgStrengListe ListKostnadssted(int firmaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(firmaNr, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            LongIdOgStrengListe output;
            try
            {
                output = _kostnadsstedSqlDb.ListKostnadsstedForFirma(firmaNr, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved listing av kostnadssted for firma.  ", ex);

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
            Log.TraceExit(output);
            return output;
        }

        public GeneriskIdOgVerdiListe<int, string> ListKstedOppsett()
        {
            return ListKstedOppsett(null);
        }

        /// <summary>
        /// Static, so it cannot use _kostnadsstedSqlDb and creates a fresh KostnadsstedSqlDB for
        /// the call; the result pairs int keys with string values.
        /// </summary>
        internal static GeneriskIdOgVerdiListe<int, string> ListKstedOppsett(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgVerdiListe<int,string> output;
            try
            {
                output = new KostnadsstedSqlDB().ListKstedOppsett(transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata", ex);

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
            Log.TraceExit(output);
            return output;
        }

        public GeneriskIdOgVerdiListe<int,int> ListKstedNrOgOppsett()
        {
            return ListKstedNrOgOppsett(null);
        }

        /// <summary>
        /// Follows the same pattern as ListKstedOppsett, but each entry in the returned list pairs
        /// two int values.
        /// </summary>
        internal static GeneriskIdOgVerdiListe<int,int> ListKstedNrOgOppsett(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgVerdiListe<int,int> output;
            try
            {
                output = new KostnadsstedSqlDB().ListKstedNrOgOppsett(transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Kostnadsted", ex);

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
            Log.TraceExit(output);
            return output;
        }

        public long GetCostCenterIdByValues(int oppsettNr, List<string> data)
        {
            return GetCostCenterIdByValues(oppsettNr, data, null);
        }

        /// <summary>
        /// Looks up a cost center id from a setup number and its value strings in the data layer.
        /// GetKatedNrFromOppsettIdAndCostCenterValues instead matches the value lists in memory.
        /// </summary>
        internal long GetCostCenterIdByValues(int oppsettNr, List<string> data, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettNr, data, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            long costCenterId;
            try
            {
                costCenterId = _kostnadsstedSqlDb.GetCostCenterIdByValues(oppsettNr, data, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(costCenterId);
            return costCenterId;
        }

        public Dictionary<int, List<CostCenterValuesCargo>> GetCostCenterValuesCargoes(int oppsettNr)
        {
            return GetCostCenterValuesCargoes(oppsettNr, null);
        }

        /// <summary>
        /// Returns one list of value cargos per key for the given setup; this is the shape that
        /// GetKstedIdFromCostCenterValues searches.
        /// </summary>
        internal Dictionary<int, List<CostCenterValuesCargo>> GetCostCenterValuesCargoes(int oppsettNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettNr, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            Dictionary<int, List<CostCenterValuesCargo>> constCenters = new Dictionary<int, List<CostCenterValuesCargo>>();
            try
            {
                constCenters = _kostnadsstedSqlDb.GetCostCenterValuesCargoes(oppsettNr, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(constCenters);
            return constCenters;
        }

        public int GetKatedNrFromOppsettIdAndCostCenterValues(int oppsettId, List<string> data)
        {
            return GetKatedNrFromOppsettIdAndCostCenterValues(oppsettId, data, null);
        }

        /// <summary>
        /// Combines a database read with an in-memory match: all value lists of the setup are
        /// loaded, then compared with data.
        /// </summary>
        internal int GetKatedNrFromOppsettIdAndCostCenterValues(int oppsettId, List<string> data, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, data, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            Dictionary<int, List<CostCenterValuesCargo>> constCenters = new Dictionary<int, List<CostCenterValuesCargo>>();
            try
            {
                constCenters = _kostnadsstedSqlDb.GetCostCenterValuesCargoes(oppsettId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            // Matching runs after the finally block, so an owned transaction is already finalized
            // and a failure here cannot abort it; -1 is returned when no entry matches.
            var kostnadStedId = GetKstedIdFromCostCenterValues(constCenters, data);

            Log.TraceExit(kostnadStedId);
            return kostnadStedId;
        }

        /// <summary>
        /// Returns the key of a dictionary entry whose CostCenterDataID values equal data index by
        /// index, ignoring case, or -1 when none match. Example: data ["a","B"] and entry 7 holding
        /// IDs "A","b" gives 7. IDs "B","A" would not match, because order counts. If several
        /// entries match, the dictionary's enumeration order decides which key is returned. An
        /// empty data list matches an entry whose list is empty.
        /// </summary>
        public int GetKstedIdFromCostCenterValues(Dictionary<int, List<CostCenterValuesCargo>> constCenters, List<string> data)
        {
            // Stays -1 when the dictionary is empty or no entry has both the same count and the
            // same values.
            var sprakID = -1;
            foreach (var constCenter in constCenters)
            {
                var currentValues = constCenter.Value;
                // Cheap length filter before building the list of IDs to compare.
                if (currentValues.Count == data.Count)
                {
                    // Check if identical
                    var valueToTest = new List<string>();
                    // Keeps the stored order of the cargos, since ListsAreIdentical compares by
                    // index.
                    foreach (var cargo in currentValues)
                    {
                        valueToTest.Add(cargo.CostCenterDataID);
                    }
                    if (ListsAreIdentical(data, valueToTest))
                    {
                        sprakID = constCenter.Key;
                        // Stops at the first match, so later entries that would also match are
                        // never considered.
                        break; // no need to test further, found oppsett
                    }
                }
            }
            return sprakID;
        }

       
        /// <summary>
        /// True only when both lists have the same count and every pair at the same index is equal
        /// after ToUpper, which uses the current culture. The loop does not stop at the first
        /// difference, and a null element throws from ToUpper.
        /// </summary>
        private static bool ListsAreIdentical(IList<string> data, IList<string> current)
        {
            bool result = false;
            // Lists of different lengths return false without any element comparison.
            if (data.Count == current.Count)
            {
                bool identical = true;
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i].ToUpper() != current[i].ToUpper())
                    {
                        identical = false;
                    }
                }
                result = identical;
            }
            return result;
        }

        public int GetKostandstedForEmployee(long employeeNr, DateTime dateTime)
        {
            return GetKostandstedForEmployee(employeeNr, dateTime, null);
        }

        /// <summary>
        /// Reads the cost center number an employee has on the given date; the lookup itself is
        /// done in the data layer.
        /// </summary>
        internal int GetKostandstedForEmployee(long employeeNr, DateTime dateTime, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeNr, dateTime, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            int kostnadStedNr;
            try
            {
                kostnadStedNr = _kostnadsstedSqlDb.GetKostnadStedForEmployee(employeeNr, dateTime, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(kostnadStedNr);
            return kostnadStedNr;
        }

        public int GetKostnadStedForEmployeeWithPfelt3(long employeeNr, string pFelt3)
        {
            return GetKostnadStedForEmployeeWithPfelt3(employeeNr, pFelt3, null);
        }

        /// <summary>
        /// Works like GetKostandstedForEmployee, but the data layer chooses the cost center using
        /// the pFelt3 string instead of a date.
        /// </summary>
        internal int GetKostnadStedForEmployeeWithPfelt3(long employeeNr, string pFelt3, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeNr, pFelt3, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            int kostnadStedNr;
            try
            {
                kostnadStedNr = _kostnadsstedSqlDb.GetKostnadStedForEmployeeWithPfelt3(employeeNr, pFelt3, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(kostnadStedNr);
            return kostnadStedNr;
        }

        public RelationCargoList<CostCenterCargo> GetCostCenter(int costCenterOppsettId)
        {
            return GetCostCenter(costCenterOppsettId, null);
        }

        /// <summary>
        /// Returns the cost centers defined under one setup id, read within one transaction.
        /// </summary>
        internal RelationCargoList<CostCenterCargo> GetCostCenter(int costCenterOppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterOppsettId, transaction);

            var crgList = new RelationCargoList<CostCenterCargo>();
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                crgList = _kostnadsstedSqlDb.GetCostCenter(costCenterOppsettId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(crgList);
            return crgList;
        }

        public RelationCargoList<CostCenterValuesCargo> GetCostCenterValues(int costCenterOppsettId, long costCenterId)
        {
            return GetCostCenterValues(costCenterOppsettId, costCenterId, null);
        }

        /// <summary>
        /// Returns the value cargos of a single cost center within a setup.
        /// </summary>
        internal RelationCargoList<CostCenterValuesCargo> GetCostCenterValues(int costCenterOppsettId, long costCenterId, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterOppsettId, costCenterId, transaction);

            var crgList = new RelationCargoList<CostCenterValuesCargo>();
            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                crgList = _kostnadsstedSqlDb.GetCostCenterValues(costCenterOppsettId, costCenterId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(crgList);
            return crgList;
        }

        public long SaveCostCenter(int setupId, CostCenterCargo cargo)
        {
            return SaveCostCenter(setupId, cargo, null);
        }

        /// <summary>
        /// A new cargo is checked for a name clash, inserted, and then mirrored as a job. An
        /// existing cargo is only updated, with no name check. All steps share transactionObject,
        /// so when this method owns the transaction, a failure in the job save still leads to that
        /// transaction being aborted.
        /// </summary>
        internal long SaveCostCenter(int setupId, CostCenterCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(setupId, cargo, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            long costCenterId;
            try
            {
                if (cargo.IsNew)
                {
                    // ny kostnadsted
                    // Test om kostnadstednavn eksisterer
                    if (_kostnadsstedSqlDb.CheckIfCostCenterNameIsInUse(cargo.CostCenterID, cargo.CostCenterName, transactionObject))
                    {
                        // Thrown before any insert happens; the catch below aborts an owned
                        // transaction and rethrows this exception.
                        throw new ConstraintException("Error: Cost Center Name " + cargo.CostCenterName + "  already exists. Cost Center data ID=" + cargo.CostCenterID + " not saved.");
                    }

                    costCenterId = _kostnadsstedSqlDb.NewCostCenter(setupId, cargo, transactionObject);

                    JobbCargo jobbCargo = new JobbCargo();
                    // A cost center's job number is its negated id, so cost center 42 gets job
                    // -42; DeleteCostCenter relies on the same mapping to find and remove the job.
                    jobbCargo.Nr = costCenterId * -1; // Negativ + kostnadsted-nr 
                    jobbCargo.Navn = cargo.CostCenterName;
                    Jobb.JobbService jobbService = new Jobb.JobbService();
                    // The job is saved through the same transaction object as the cost center
                    // insert.
                    jobbService.SaveJob(jobbCargo, transactionObject, false, null);
                }
                else
                {
                    // Eksisterende kostnadsted
                    // Update data in cost center
                    costCenterId = _kostnadsstedSqlDb.UpdateCostCenter(setupId, cargo, transactionObject);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionObject.FinalizeTransaction();
                }
            }
            Log.TraceExit(costCenterId);
            return costCenterId;
        }

        public void SaveCostCenterValues(long costCenterId, RelationCargoList<CostCenterValuesCargo> cargoList)
        {
            SaveCostCenterValues(costCenterId, cargoList, null);
        }

        /// <summary>
        /// Replaces all values of a cost center: the existing values for costCenterId are deleted,
        /// then each cargo is inserted. An empty cargoList leaves the cost center with no values.
        /// costCenterId is used only for the delete; each insert uses the data carried by its own
        /// cargo.
        /// </summary>
        internal void SaveCostCenterValues(long costCenterId, RelationCargoList<CostCenterValuesCargo> cargoList, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterId, cargoList, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The delete runs first so that old rows are not kept beside the new ones; since
                // everything shares one transaction, an owned transaction is aborted if any insert
                // fails.
                _kostnadsstedSqlDb.DeleteCostCenterValues(costCenterId, transactionObject);
                foreach (CostCenterValuesCargo cargo in cargoList)
                {
                    _kostnadsstedSqlDb.NewCostCenterValues(cargo, transactionObject);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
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

        public void DeleteCostCenter(long costCenterId)
        {
            DeleteCostCenter(costCenterId, null);
        }

        /// <summary>
        /// Refuses to delete a cost center that is in use, either directly or through its job with
        /// the negated id. Otherwise it removes the values, the job, the manager links and finally
        /// the cost center itself, all in one transaction.
        /// </summary>
        internal void DeleteCostCenter(long costCenterId, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterId, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Check if cost center is in use
                if (CheckIfCostCenterIsInUse(costCenterId, transactionObject) || CheckCostCenterJobInUse(costCenterId * -1, transactionObject))
                {
                    // Cost center is in use
                    throw new WinTidApplicationException
                    {
                        ResourceName = "Wintid_CostCenterDefinition_CantDeleteCCInUse"
                    };
                }

                // The job and user services are handed transactionObject so their deletes join
                // this transaction; the cost center row itself is removed last, after the other
                // rows tied to its id.
                Jobb.JobbService jobbService = new Jobb.JobbService();
                // Delete cost center values
                _kostnadsstedSqlDb.DeleteCostCenterValues(costCenterId, transactionObject);
                // Uses the same negated-id mapping as SaveCostCenter, so deleting cost center 42
                // removes job -42.
                jobbService.DeleteJobb(costCenterId * -1, transactionObject);
                BrukerService brukerService = new BrukerService();
                brukerService.DeleteManagerCostCenter(costCenterId, transactionObject);
                // Delete cost center setup
                _kostnadsstedSqlDb.DeleteCostCenter(costCenterId, transactionObject);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    transactionObject.Abort();
                }
                Log.TraceCatch(ex);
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

        public bool CheckIfCostCenterNameIsInUse(long costCenterId, string costCenterName)
        {
            return CheckIfCostCenterNameIsInUse(costCenterId, costCenterName, null);
        }

        internal bool CheckIfCostCenterNameIsInUse(long costCenterId, string costCenterName, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterId, costCenterName, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            bool isInUse;
            try
            {
                // Unlike most methods here, the catch below does not log; it only aborts an owned
                // transaction and rethrows.
                isInUse = _kostnadsstedSqlDb.CheckIfCostCenterNameIsInUse(costCenterId, costCenterName,transactionObject);
            }
            catch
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
            Log.TraceExit(isInUse);
            return isInUse;
        }

        public bool CheckIfCostCenterIsInUse(long costCenterId)
        {
            return CheckIfCostCenterIsInUse(costCenterId, null);
        }

        public CostCenterLookupCargo GetCostCenterLookupCargo()
        {
            return GetCostCenterLookupCargo(null);
        }
        internal CostCenterLookupCargo GetCostCenterLookupCargo(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            CostCenterLookupCargo cargo;
            try
            {    
                // Reads every stored cost center value and wraps the result in a
                // CostCenterLookupCargo.
                cargo = new CostCenterLookupCargo(_kostnadsstedSqlDb.ListAllCostcenterValues(transactionObject));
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
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// DeleteCostCenter calls this with its own transaction, so in that case this method
        /// neither aborts nor finalizes it.
        /// </summary>
        internal bool CheckIfCostCenterIsInUse(long costCenterId, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterId, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            bool isInUse;
            try
            {
                isInUse = _kostnadsstedSqlDb.CheckIfCostCenterIsInUse(costCenterId, transactionObject);
            }
            catch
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
            Log.TraceExit(isInUse);
            return isInUse;
        }

        public bool CheckCostCenterJobInUse(long costCenterId)
        {
            return CheckCostCenterJobInUse(costCenterId, null);
        }

        /// <summary>
        /// DeleteCostCenter passes the job number, the negated cost center id, as costCenterId
        /// rather than the cost center id itself.
        /// </summary>
        internal bool CheckCostCenterJobInUse(long costCenterId, ITransactionHelper transaction)
        {
            Log.TraceEntry(costCenterId, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);

            bool isInUse;
            try
            {
                isInUse = _kostnadsstedSqlDb.CheckCostCenterJobInUse(costCenterId, transactionObject);
            }
            catch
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
            Log.TraceExit(isInUse);
            return isInUse;
        }
    }
}
