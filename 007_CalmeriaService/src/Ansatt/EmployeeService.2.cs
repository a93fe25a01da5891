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
        public long GetCurrentPositionIdFromExternalEmployeeId(long externalEmployeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalEmployeeId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            // The helper is aborted and finalized here only when no transaction was passed in. A
            // transaction supplied by the caller stays open, and the caller commits or rolls it
            // back. Every method in this class follows this rule.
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
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        public EmployeeCargo GetEmployee(int employeeId, bool includeDeletedPositions = false)
        {
            return GetEmployee(employeeId, null, includeDeletedPositions);
        }
        internal EmployeeCargo GetEmployee(int employeeId, ITransactionHelper transaction, bool includeDeletedPositions = false)
        {
            Log.TraceEntry(employeeId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = GetEmployeeCargoWithPositionsFromEmployeeId(employeeId, includeDeletedPositions, t);

                // The public lookup turns the null from the cargo helper into
                // DataNotFoundException. Callers of GetEmployee never see null.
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

        internal EmployeeCargo GetEmployeeCargoWithPositionsFromPositionId(long positionId, bool includeDeletedPositions, ITransactionHelper transaction)
        {
            // FirstOrDefault on an empty dictionary gives a default KeyValuePair, so a miss
            // returns a null cargo rather than throwing. GetEmployee and GetEmployeeByPositionId
            // turn that null into DataNotFoundException.
            return GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(new List<long> { positionId }, null,
                includeDeletedPositions, includeResignedPosition: false, transaction).FirstOrDefault().Value;
        }

        public EmployeeCargo GetEmployeeCargoWithPositionsFromEmployeeId(int employeeId, bool includeDeletedPositions)
        {
            return GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(null, new List<int> { employeeId },
                includeDeletedPositions, includeResignedPosition: false, transaction: null).FirstOrDefault().Value;
        }

        internal EmployeeCargo GetEmployeeCargoWithPositionsFromEmployeeId(int employeeId, bool includeDeletedPositions, ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(null, new List<int> { employeeId },
                includeDeletedPositions, includeResignedPosition: false, transaction).FirstOrDefault().Value;
        }

        internal Dictionary<int, EmployeeCargo> GetEmployeeCargosWithPositionsFromListOfPositionPelrimex(List<long> positionIdList, List<int> employeeIdList, ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(positionIdList, employeeIdList,
                includeDeletedPositions: false, includeResignedPosition: false, transaction);
        }


        public Dictionary<int, EmployeeCargo> ListEmployeeCargosWithPositionsFromListOfEmployeePelrimex(List<int> employeeIdList)
        {
            return ListEmployeeCargosWithPositionsFromListOfEmployeePelrimex(employeeIdList, null);
        }

        internal Dictionary<int, EmployeeCargo> ListEmployeeCargosWithPositionsFromListOfEmployeePelrimex(List<int> employeeIdList, ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(null, employeeIdList,
                includeDeletedPositions: false, includeResignedPosition: false, transaction: transaction);
        }

        public Dictionary<int, EmployeeCargo> GetEmployeeCargosWithPositionsFromListOfPositionPelrimex(List<long> positionIdList, bool includeDeletedPositions = false, bool includeResignedPositions = false)
        {
            return GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(positionIdList, null, includeDeletedPositions, includeResignedPositions, null);
        }

        public Dictionary<int, EmployeeCargo> ListAllEmployeeCargosWithPositions()
        {
            return GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(null, null, false, false, null);
        }

        internal Dictionary<int, EmployeeCargo> ListAllEmployeeCargosWithPositions(ITransactionHelper transaction)
        {
            return GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(null, null, false, false, transaction);
        }

        /// <summary>
        /// A null list is passed on as null. When both lists are null, all employees are returned,
        /// as ListAllEmployeeCargosWithPositions relies on. The result is keyed by int and holds
        /// each employee with their positions.
        /// </summary>
        internal Dictionary<int, EmployeeCargo> GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(List<long> positionIdList, List<int> employeeIdList, bool includeDeletedPositions, bool includeResignedPosition, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdList, employeeIdList, includeDeletedPositions, includeResignedPosition, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = _db.GetEmployeeCargosFromListOfPositionPelrimexOrEmployeePelrimex(positionIdList, employeeIdList, includeDeletedPositions, includeResignedPosition, t);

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
                    // Passing null loads every position for every key in one query, without
                    // deleted positions. Only then is the result filtered to the requested pelrimex.
                    var wholeRetVal = _db.ListPositionsWithEmploymentDatesInList(null, t, false);

                    // The HashSet makes each lookup constant time. With 36000 pelrimex, a List.Contains
                    // would scan up to 36000 entries for each row.
                    var positionHash = new HashSet<long>(positionIdList);
                    foreach (var item in wholeRetVal)
                    {
                        foreach (var itemVal in item.Value.Where(x => positionHash.Contains(x.Key)))
                        {
                            // An outer key is only added when at least one of its positions
                            // matches. Keys with no requested position are left out, as in the
                            // small-list branch.
                            if (!retVal.ContainsKey(item.Key))
                            {
                                retVal.Add(item.Key, new Dictionary<long, PositionsCorrelationIdAndEmploymentDates>());
                            }
                            retVal[item.Key].Add(itemVal.Key, itemVal.Value);
                        }
                    }
                }
                else
                {
                    retVal = _db.ListPositionsWithEmploymentDatesInList(positionIdList, t, includeDeletedPositions: false);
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
        internal void SaveUserSettings(int? employeeId, string managerId, UserSettingsCargo userSettings, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, managerId, userSettings, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // This is an upsert: the existing row is updated, otherwise a new one is added.
                // The read and the write share the same transaction t.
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

        public void SaveEmployeeChildren(int employeeId, List<EmployeeChildrenCargo> employeeChildren, bool soleCustody, string changedBy = null, ITransactionHelper transaction = null)
        {
            Log.TraceEntry(employeeId, employeeChildren, soleCustody, changedBy, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null list is treated as empty. Saving an empty list stores no children for the
                // employee, and with CountChildren the sick-child days are recalculated from zero
                // children.
                if (employeeChildren == null)
                    employeeChildren = new List<EmployeeChildrenCargo>();

                _employeeChildrenService.SaveEmployeeChildrens(employeeId, new RelationCargoList<EmployeeChildrenCargo>(employeeChildren), t);

                var employee = GetEmployee(employeeId, t);
                // SoleCustody is set before the calculation because CalculateSickChildCount reads
                // employee.SoleCustody.
                employee.SoleCustody = soleCustody;
                // Sick-child days are only derived from the children in CountChildren mode. In any
                // other mode the stored SickChildDays is kept, and only SoleCustody changes.
                if (employee.SickChildCountedInHours == SickChildCountedInHoursEnum.CountChildren)
                {
                    employee.SickChildDays = _employeeChildrenService.CalculateSickChildCount(new RelationCargoList<EmployeeChildrenCargo>(employeeChildren), employee.SoleCustody, t);                  
                }

                // The children and the employee are saved in the same transaction t. A failure in
                // SaveEmployee aborts the children save as well when this method owns the
                // transaction.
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
        public Dictionary<long, long> MapEmployeePositionIdToExternalEmployeeId(List<long> positionPelrimex)
        {
            return MapEmployeePositionIdToExternalEmployeeId(positionPelrimex, null);
        }
        internal Dictionary<long, long> MapEmployeePositionIdToExternalEmployeeId(List<long> positionPelrimex, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionPelrimex, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = _db.MapEmployeePositionIdToExternalEmployeeId(positionPelrimex, t);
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

        public IEnumerable<long> ListAllPositionsForExternalEmployeePelrimex(IEnumerable<long> externalEmployeePelrimex)
        {
            return ListAllPositionsForExternalEmployeePelrimex(externalEmployeePelrimex, null);
        }

        internal IEnumerable<long> ListAllPositionsForExternalEmployeePelrimex(IEnumerable<long> externalEmployeePelrimex, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalEmployeePelrimex, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retVal = _db.ListAllPositionsForExternalEmployeePelrimex(externalEmployeePelrimex, t);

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

        internal EmployeePositionCargoWithRelations GetEmployeePositionCargoWithRelations(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var position = _db.GetEmployeePosition(positionId, t);

                var pfieldFilters = new RelationValueList<long, string, string>(_ansattService.ListPfieldFiltersForPosition(positionId, t).Select(x => new
                    SupportLibrary.SupportLib.Triple<long, string, string>(positionId, x.PfieldType.ToString(), x.FilterValue)));
                var kalender = AnsattService.ListAnsattKalender(positionId, t);
                var lonngruppe = AnsattService.ListAnsattLonnsgruppe(positionId, t);
                var fastovertidskoder = AnsattService.ListFastOvertidskode(positionId, t);
                var kostnadssted = AnsattService.ListAnsattKSted(positionId, t);
                var jobb = AnsattService.ListAnsattJobb(positionId, t);
                var tillegg = AnsattService.ListAnsattTillegg(positionId, t);
                var subgroups = AnsattService.ListPositionSubGroups(positionId, t);

                var shiftPlans = new ShiftPlan.ShiftPlanService().GetEmployeeShiftPlans(positionId, t);

                var retVal = new EmployeePositionCargoWithRelations(position, pfieldFilters, kalender, shiftPlans, lonngruppe, fastovertidskoder, kostnadssted, jobb, tillegg, subgroups);
                // The relations are built with positionId, and UpdateRelationId then aligns them
                // with the PositionId held by the assembled cargo.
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

        public CreateNewPositionResult CreateNewPosition(string selectedPositionId, DateTime startDate, DateTime? endDate, string description,
            bool isPrimaryPosition, string correlationId, string managerId, bool validateOnly = false, long? explicitPositionId = null)
        {
            return CreateNewPosition(selectedPositionId, startDate, endDate, description,
            isPrimaryPosition, correlationId, managerId, validateOnly, explicitPositionId, null);
        }

        [LogAttribute]
        internal CreateNewPositionResult CreateNewPosition(string selectedPositionId, DateTime startDate, DateTime? endDate, string description,
            bool isPrimaryPosition, string correlationId, string managerId, bool validateOnly, long? explicitPositionId, ITransactionHelper transaction)
        {
            // The first character of selectedPositionId is skipped, and the rest must be an
            // integer. For example, "x2" gives index 2. A non-numeric rest throws FormatException,
            // and an empty string throws from Substring.
            var positionInd = int.Parse(selectedPositionId.Substring(1));

            var retVal = new CreateNewPositionResult();
            // The positions are read from session data stored under the manager id. The parsed
            // index must fall inside this array, or the indexer throws.
            var mineArbeidsforhold = Newtonsoft.Json.JsonConvert.DeserializeObject<EmployeePositionCargoWithRelations[]>(LoadSessionData(managerId, "TA_OPPRETTANSATT_POSITIONS", transaction));

            var cargo = mineArbeidsforhold[positionInd];
            cargo.Stillingsprosent = 100;
            cargo.Fratrekksprosent = 0;
            cargo.FraDato = startDate;
            cargo.TilDato = endDate;
            // In validate-only mode the primary-position flag and the description are left as they
            // were, so only the dates, percentages and correlation id change.
            if (!validateOnly)
                cargo.HoveddiensForhold = isPrimaryPosition;
            cargo.CorrelationId = correlationId;

            // The employee is looked up by index plus one. For example, index 2 gives employee 3.
            var employee = _ansattService.GetAnsatt(positionInd + 1);
            var currentPosition = employee.Position.FirstOrDefault(x => x.PositionId == cargo.PositionId);

            if (!validateOnly && currentPosition != null)
                currentPosition.Position = description;

            var position = cargo.Position;

            // An existing position keeps its audit fields and external employee number. A new one
            // is stamped with the session user.
            if (currentPosition != null)
            {
                position.ChangedBy = currentPosition.ChangedBy;
                position.ChangedDate = currentPosition.ChangedDate;
                position.ModifyDate = currentPosition.ModifyDate;
                position.ExternalEmpno = currentPosition.ExternalEmpno;
                position.RegisterDate = currentPosition.RegisterDate;
                position.RegisteredBy = currentPosition.RegisteredBy;
                position.UpdatedBy = currentPosition.UpdatedBy;
            }
            else
            {
                position.RegisteredBy = Session.UserName;
                position.ModifyBy = Session.UserName;
                position.ChangedBy = Session.UserName;
            }

            // Foreløpig brukes korrelasjonen "origin". Denne må byttes til "Date" i framtiden når
            // det blir rydda opp i korrelasjonsnavn.
            if (employee.Position?.FirstOrDefault(x => x.ChangeTimes?.Count(c => c.CorrelationName.Equals("DateFull", StringComparison.InvariantCultureIgnoreCase)) > 1) != null)
            {
                retVal.Success = false;
                retVal.Description = LocalizationService.GetString(transaction, "Ansatt", 7050, "Mer enn en dato-korrelasjon");
                return retVal;
            }

            // An existing position is removed from the employee here and added back as the edited
            // cargo further down. This keeps a single entry per PositionId in the list.
            if (cargo.PositionId > 0)
            {
                employee.Position.Remove(employee.Position.FirstOrDefault(x => x.PositionId == cargo.PositionId));
            }
            else if (!validateOnly)
            {
                // Se EmployeeTypes, e kva verdiar som er styringsparametre.
                cargo.PositionId = new int[] { 4711, 0 }.Contains(Session.CompanyId) ? -position.AnsattId : _db.GetNextPositionId(transaction);

                // Korrigere CorrelationName, på grunn av problemer vid att denne ikke vert sjekka intil tilslutt.
                if (cargo.FieldChanges != null)
                {
                    // Only the first ChangeTimes entry of each field change is renamed, so every
                    // change must have at least one, or First throws.
                    foreach (var change in cargo.FieldChanges)
                    {
                        var correlation = change.ChangeTimes.First();
                        correlation.CorrelationName = correlationId;
                    }
                }

            }

            // An explicit id overrides anything set above, including an id from the database. It
            // is applied in validate-only mode too.
            if (explicitPositionId != null)
            {
                cargo.PositionId = explicitPositionId.Value;
            }


            // The employee is saved before the cargo is added back, so this save sees the list
            // without the position being created or edited.
            if (!validateOnly)
                _ansattService.SaveAnsatt(employee, transaction);

            employee.Position.Add(cargo);

            // This lookup matches on the final PositionId, including any explicit override. Since
            // the cargo was just added, a null here needs a PositionId that differs between the
            // add and the lookup.
            var nyttArbeidsforhold = employee.Position.FirstOrDefault(x => x.PositionId == cargo.PositionId);

            if (nyttArbeidsforhold == null)
            {
                throw new Exception("Ingen arbeidsforhold med valgt positionId");
            }

            var allePfieldFilters = AnsattService.ListAnsattPfields(cargo.PositionId, transaction);
            // The agreement check runs in both modes. Its result decides whether the position and
            // its change relations are saved below.
            retVal.Success = this.IsAnsattEmploymentAgreementStillValid(employee, cargo, allePfieldFilters, out var badAgreement);
            retVal.BadAgreement = badAgreement; //Selv hvis Success er TRUE, så settes "BadAgreement", slik at det returneres tilbake til klienten!
            
            if (!validateOnly && retVal.Success)
            {
                // Pfield types are upper-cased before saving. A null Pfields list is passed on to
                // RelationValueList as null.
                _ansattService.SaveAnsattPositionAndChangeRelations(cargo, new RelationValueList<long, string, string>(
                        cargo.Pfields?.Select(x => new SupportLibrary.SupportLib.Triple<long, string, string>(cargo.PositionId, x.PfieldType.ToUpper(), x.FilterValue))), cargo.FieldChanges, transaction);

                retVal.PositionId = cargo.PositionId;
            }

            // User settings mapped from the employee are saved on every path that reaches here,
            // including validate-only and failed agreement checks. They are not saved on the early
            // DateFull return.
            _db.SaveUserSettings(employee.EmplId, null, MapAnsattToUserSettings(employee), transaction);

            return retVal;
        }
    }
}
