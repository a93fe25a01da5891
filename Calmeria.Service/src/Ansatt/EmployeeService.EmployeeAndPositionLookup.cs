/*
 * Looks up employees, positions, user settings and position relations through the data layer, and
 * saves user settings and an employee's children. Most public methods are thin wrappers that pass
 * a null transaction to an internal overload. That overload gets a working transaction from
 * DataHelper, calls _db or another service and logs entry and exit; when it was given no
 * transaction, it aborts on failure and finalizes in finally. Every employee cargo lookup goes
 * through GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds, and the single-item lookups take
 * the first entry of its dictionary. Internal overloads pass their t down, so nested calls share
 * one transaction and only the outermost method that obtained it ends it.
 */
using Castle.Windsor;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Employee;
using Calmeria.Service.Jobb;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Ansatt
{
    public partial class EmployeeService : AbstractService
    {
        /// <summary>
        /// Resolves the current position id for an external employee id with one _db call; nothing
        /// here checks the result, so any not-found handling belongs to that call. When transaction
        /// is null, t belongs to this method: it is aborted if the call throws, while a transaction
        /// supplied by the caller is left for the caller to end.
        /// </summary>
        public long GetCurrentPositionIdFromExternalEmployeeId(long externalEmployeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalEmployeeId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                long retVal = _db.GetCurrentPositionIdFromExternalEmployeeId(externalEmployeeId, t);

                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // finally also runs after the abort in the catch, so a transaction obtained here
                // is finalized on success and on failure alike.
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Public entry that starts with no transaction; unlike the FromEmployeeId lookups, it
        /// throws instead of returning null when no employee matches.
        /// </summary>
        public EmployeeCargo GetEmployee(int employeeId, bool includeDeletedPositions = false)
        {
            return GetEmployee(employeeId, null, includeDeletedPositions);
        }
        /// <summary>
        /// Passes t down rather than transaction, so the nested lookup sees a non-null transaction
        /// and neither aborts nor finalizes it; that decision stays with this method.
        /// </summary>
        internal EmployeeCargo GetEmployee(int employeeId, ITransactionHelper transaction, bool includeDeletedPositions = false)
        {
            Log.TraceEntry(employeeId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = GetEmployeeCargoWithPositionsFromEmployeeId(employeeId, includeDeletedPositions, t);

                // The lookup yields null for an unknown id because FirstOrDefault on an empty
                // dictionary gives a default KeyValuePair whose Value is null; for example, an
                // employee id with no match ends up as a DataNotFoundException here.
                if (retVal == null)
                {
                    throw new DataNotFoundException($"Employee with employee id = {employeeId} was not found."); 
                }

                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        public EmployeeCargo GetEmployeeCargoWithPositionsFromPositionId(long positionId, bool includeDeletedPositions)
        {
            return GetEmployeeCargoWithPositionsFromPositionId(positionId, includeDeletedPositions, null);
        }

        /// <summary>
        /// Wraps the single position id in a one-element list with no employee ids, and always
        /// excludes resigned positions. It returns the first cargo in the resulting dictionary, or
        /// null when the dictionary is empty; it does not throw for a missing position.
        /// </summary>
        internal EmployeeCargo GetEmployeeCargoWithPositionsFromPositionId(long positionId, bool includeDeletedPositions, ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(new List<long> { positionId }, null,
                includeDeletedPositions, includeResignedPosition: false, transaction).FirstOrDefault().Value;
        }

        /// <summary>
        /// Calls the list method directly with a null transaction rather than going through the
        /// internal overload; the effect is the same, because the list method obtains and ends its
        /// own transaction when given null.
        /// </summary>
        public EmployeeCargo GetEmployeeCargoWithPositionsFromEmployeeId(int employeeId, bool includeDeletedPositions)
        {
            return GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(null, new List<int> { employeeId },
                includeDeletedPositions, includeResignedPosition: false, transaction: null).FirstOrDefault().Value;
        }

        internal EmployeeCargo GetEmployeeCargoWithPositionsFromEmployeeId(int employeeId, bool includeDeletedPositions, ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(null, new List<int> { employeeId },
                includeDeletedPositions, includeResignedPosition: false, transaction).FirstOrDefault().Value;
        }

        /// <summary>
        /// Sends both lists at once, unlike the public overload of the same name, which takes only
        /// position ids; deleted and resigned positions are always excluded here.
        /// </summary>
        internal Dictionary<int, EmployeeCargo> GetEmployeeCargosWithPositionsFromListOfPositionIds(List<long> positionIdList, List<int> employeeIdList, ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(positionIdList, employeeIdList,
                includeDeletedPositions: false, includeResignedPosition: false, transaction);
        }


        public Dictionary<int, EmployeeCargo> ListEmployeeCargosWithPositionsFromListOfEmployeeIds(List<int> employeeIdList)
        {
            return ListEmployeeCargosWithPositionsFromListOfEmployeeIds(employeeIdList, null);
        }

        internal Dictionary<int, EmployeeCargo> ListEmployeeCargosWithPositionsFromListOfEmployeeIds(List<int> employeeIdList, ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(null, employeeIdList,
                includeDeletedPositions: false, includeResignedPosition: false, transaction: transaction);
        }

        /// <summary>
        /// Public version that exposes the deleted and resigned flags, both off by default, and
        /// sends no employee id list.
        /// </summary>
        public Dictionary<int, EmployeeCargo> GetEmployeeCargosWithPositionsFromListOfPositionIds(List<long> positionIdList, bool includeDeletedPositions = false, bool includeResignedPositions = false)
        {
            return GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(positionIdList, null, includeDeletedPositions, includeResignedPositions, null);
        }

        public Dictionary<int, EmployeeCargo> ListAllEmployeeCargosWithPositions()
        {
            return GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(null, null, false, false, null);
        }

        internal Dictionary<int, EmployeeCargo> ListAllEmployeeCargosWithPositions(ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(null, null, false, false, transaction);
        }

        /// <summary>
        /// Single path for all the cargo lookups above. It only adds logging and transaction
        /// handling around _db, so the meaning of a null list, an empty list or both lists together
        /// is whatever _db gives them. The single-item callers drop the int key of the returned
        /// dictionary by taking .Value.
        /// </summary>
        internal Dictionary<int, EmployeeCargo> GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(List<long> positionIdList, List<int> employeeIdList, bool includeDeletedPositions, bool includeResignedPosition, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdList, employeeIdList, includeDeletedPositions, includeResignedPosition, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = _db.GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(positionIdList, employeeIdList, includeDeletedPositions, includeResignedPosition, t);

                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }
        
        /// <summary>
        /// Public entry with no transaction. The result nests an outer int key over an inner
        /// dictionary keyed by position id, holding one PositionsCorrelationIdAndEmploymentDates
        /// per position.
        /// </summary>
        public Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> ListPositionsWithEmploymentDatesInList(List<long> positionIdList)
        {
            return ListPositionsWithEmploymentDatesInList(positionIdList, null);
        }

        internal Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> ListPositionsWithEmploymentDatesInList(List<long> positionIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdList, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = new Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>>();

                //Den er dum på at når du sender inn en positionIdList med flere enn 8000 elementer, så kjører den på nytt *per* positionId i listen
                //Dette tar 22 min! For 36000 positionIder
                //Denne optimaliseringen tar ned tiden til 4 min.
                if(positionIdList?.Count > 1000)
                {
                    // For more than 1000 ids the list is not sent at all. Every row is loaded once
                    // with a null list and with deleted rows excluded, matching the
                    // includeDeleted: false of the other branch, and the rows are then filtered in
                    // memory. A list of exactly 1000 still takes the else branch, and so does a
                    // null list, because null > 1000 is false.
                    var wholeRetVal = _db.ListPositionsWithEmploymentDatesInList(null, t, false);

                    // A HashSet makes each membership test constant time, so filtering stays
                    // linear in the loaded rows; duplicate ids in the input collapse to one entry.
                    var positionHash = new HashSet<long>(positionIdList);
                    foreach (var item in wholeRetVal)
                    {
                        foreach (var itemVal in item.Value.Where(x => positionHash.Contains(x.Key)))
                        {
                            // Outer keys are created only once a matching position is found, so an
                            // outer key with none of the requested positions never appears in the
                            // result, and no empty inner dictionary is returned.
                            if (!retVal.ContainsKey(item.Key))
                            {
                                retVal.Add(item.Key, new Dictionary<long, PositionsCorrelationIdAndEmploymentDates>());
                            }
                            // This Add cannot hit a duplicate key: each itemVal comes from a
                            // single inner dictionary, whose keys are already unique.
                            retVal[item.Key].Add(itemVal.Key, itemVal.Value);
                        }
                    }
                }
                else
                {
                    // For 1000 ids or fewer, or for a null list, the list goes straight to _db,
                    // and its dictionary replaces the empty one created above.
                    retVal = _db.ListPositionsWithEmploymentDatesInList(positionIdList, t, includeDeleted: false);
                }

                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing positions with employemand dates", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        public UserSettingsCargo GetUserSettings(int? employeeId, string managerId)
        {
            return GetUserSettings(employeeId, managerId, null);
        }

        /// <summary>
        /// Public and takes a transaction, unlike most methods here; employeeId and managerId are
        /// passed as they are, so either may be null, and _db decides how they combine.
        /// </summary>
        public UserSettingsCargo GetUserSettings(int? employeeId, string managerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, managerId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = _db.GetUserSettings(employeeId, managerId, t);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }
        
        public void SaveUserSettings(int? employeeId, string managerId, UserSettingsCargo userSettings)
        {
            SaveUserSettings(employeeId, managerId, userSettings, null);
        }
        /// <summary>
        /// Upsert: a read on the same t decides between update and add for the same employeeId and
        /// managerId pair. A failure in either write aborts t when this method owns it.
        /// </summary>
        internal void SaveUserSettings(int? employeeId, string managerId, UserSettingsCargo userSettings, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, managerId, userSettings, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var existingSetting = _db.GetUserSettings(employeeId, managerId, t);
                if (existingSetting != null)
                {
                    _db.UpdateUserSettings(employeeId, managerId, userSettings, t);
                }
                else
                {
                    _db.AddUserSettings(employeeId, managerId, userSettings, t);
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Public, yet it takes an optional transaction. With none, the children save and the
        /// employee save share one local transaction, so a failure at any step, including an
        /// unknown employee, aborts that single transaction.
        /// </summary>
        public void SaveEmployeeChildren(int employeeId, List<EmployeeChildrenCargo> employeeChildren, bool soleCustody, string changedBy = null, ITransactionHelper transaction = null)
        {
            Log.TraceEntry(employeeId, employeeChildren, soleCustody, changedBy, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null list is turned into an empty one, so the relation list and the sick-child
                // count below always get a list object.
                if (employeeChildren == null)
                    employeeChildren = new List<EmployeeChildrenCargo>();

                // Children are saved before the employee is even read. If GetEmployee then throws
                // DataNotFoundException, the catch aborts t when it is local; with a caller's
                // transaction, the children save is left for the caller to resolve.
                _employeeChildrenService.SaveEmployeeChildrens(employeeId, new RelationCargoList<EmployeeChildrenCargo>(employeeChildren), t);

                var employee = GetEmployee(employeeId, t);
                employee.SoleCustody = soleCustody;
                // Sick-child days are only derived from the children in Calculated mode. In any
                // other mode the stored SickChildDays is kept, and only SoleCustody changes.
                if (employee.SickChildCountedInHours == SickChildCountedInHoursEnum.Calculated)
                {
                    // The count is computed from the children passed in, not read back from
                    // storage, and uses the SoleCustody value set just above; that is why the
                    // assignment must come before this call.
                    employee.SickChildDays = _employeeChildrenService.CalculateSickChildCount(new RelationCargoList<EmployeeChildrenCargo>(employeeChildren), employee.SoleCustody, t);                  
                }

                // Runs on the same t as the children save, so the child list and the employee
                // fields change in one transaction.
                SaveEmployee(employee, t);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }
        public EmployeeCargo GetEmployeeByPositionId(long positionId, bool includeDeletedPositions = false)
        {
            return GetEmployeeByPositionId(positionId, null, includeDeletedPositions);
        }

        /// <summary>
        /// Mirror of GetEmployee for a position id: the position lookup returns null when nothing
        /// matches, and this overload turns that into DataNotFoundException.
        /// includeDeletedPositions is forwarded, but resigned positions are always excluded by the
        /// lookup.
        /// </summary>
        internal EmployeeCargo GetEmployeeByPositionId(long positionId, ITransactionHelper transaction, bool includeDeletedPositions = false)
        {
            Log.TraceEntry(positionId, transaction, includeDeletedPositions);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = GetEmployeeCargoWithPositionsFromPositionId(positionId, includeDeletedPositions, t);

                if (retVal == null)
                {
                    throw new DataNotFoundException($"Employee with position id = {positionId} was not found.");
                }

                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }
        public Dictionary<long, long> MapEmployeePositionIdToExternalEmployeeId(List<long> positionIds)
        {
            return MapEmployeePositionIdToExternalEmployeeId(positionIds, null);
        }
        /// <summary>
        /// Maps the position ids in one _db call; what happens to ids with no match is decided
        /// there, not here.
        /// </summary>
        internal Dictionary<long, long> MapEmployeePositionIdToExternalEmployeeId(List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = _db.MapEmployeePositionIdToExternalEmployeeId(positionIds, t);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        public IEnumerable<long> ListAllPositionsForExternalEmployeeIds(IEnumerable<long> externalEmployeeIds)
        {
            return ListAllPositionsForExternalEmployeeIds(externalEmployeeIds, null);
        }

        /// <summary>
        /// Hands the whole id sequence to _db in one call, with the same rule for who ends t as the
        /// other lookups.
        /// </summary>
        internal IEnumerable<long> ListAllPositionsForExternalEmployeeIds(IEnumerable<long> externalEmployeeIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalEmployeeIds, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = _db.ListAllPositionsForExternalEmployeeIds(externalEmployeeIds, t);

                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        public EmployeePositionCargo GetEmployeePositionCargo(long positionId)
        {
            return GetEmployeePositionCargo(positionId, null);
        }

        /// <summary>
        /// Reads only the position itself; GetEmployeePositionCargoWithRelations returns the same
        /// position together with its relation lists.
        /// </summary>
        internal EmployeePositionCargo GetEmployeePositionCargo(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal =_db.GetEmployeePosition(positionId, t);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        public EmployeePositionCargoWithRelations GetEmployeePositionCargoWithRelations(long positionId)
        {
            return GetEmployeePositionCargoWithRelations(positionId, null);
        }

        /// <summary>
        /// Every read below runs on the same t, so the position and all its relation lists come
        /// from one transaction, and an exception from any of them aborts t when it is local.
        /// </summary>
        internal EmployeePositionCargoWithRelations GetEmployeePositionCargoWithRelations(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var position = _db.GetEmployeePosition(positionId, t);

                // Each pfield filter becomes a triple of this positionId, the filter's PfieldType
                // rendered with ToString, and its FilterValue, so every triple carries the same
                // position id.
                var pfieldFilters = new RelationValueList<long, string, string>(_ansattService.ListPfieldFiltersForPosition(positionId, t).Select(x => new
                    SupportLibrary.SupportLib.Triple<long, string, string>(positionId, x.PfieldType.ToString(), x.FilterValue)));
                var kalender = AnsattService.ListAnsattKalender(positionId, t);
                var lonngruppe = AnsattService.ListAnsattLonnsgruppe(positionId, t);
                var fastovertidskoder = AnsattService.ListFastOvertidskode(positionId, t);
                var kostnadssted = AnsattService.ListAnsattKSted(positionId, t);
                var jobb = AnsattService.ListAnsattJobb(positionId, t);
                var tillegg = AnsattService.ListAnsattTillegg(positionId, t);
                var subgroups = AnsattService.ListPositionSubGroups(positionId, t);

                // A new ShiftPlanService instance is created for each call and is given the same t
                // as the other reads.
                var shiftPlans = new ShiftPlan.ShiftPlanService().GetEmployeeShiftPlans(positionId, t);

                var retVal = new EmployeePositionCargoWithRelations(position, pfieldFilters, kalender, shiftPlans, lonngruppe, fastovertidskoder, kostnadssted, jobb, tillegg, subgroups);
                UpdateRelationId(retVal, retVal.PositionId);
                Log.TraceExit(retVal);

                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Public wrapper that forwards every argument in order and adds null as the last one, the
        /// transaction, as the other public wrappers here do.
        /// </summary>
        public CreateNewPositionResult CreateNewPosition(string selectedPositionId, DateTime startDate, DateTime? endDate, string description,
            bool isPrimaryPosition, string correlationId, string managerId, bool validateOnly = false, long? explicitPositionId = null)
        {
            return CreateNewPosition(selectedPositionId, startDate, endDate, description,
            isPrimaryPosition, correlationId, managerId, validateOnly, explicitPositionId, null);
        }

    }
}
