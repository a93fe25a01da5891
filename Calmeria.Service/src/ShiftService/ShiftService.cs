/*
 * Builds display text for published shifts and finds the positions a manager could use to cover a
 * shift. The description methods pick a label (substituted by, substitutes, extra shift) and then
 * GetSubstitutionString puts together the person, the times and the shift type. The substitution
 * search narrows position ids step by step: the manager's active assignments that have a staffing
 * setup, then selected positions and departments, then availability on the shift's start date,
 * then required competences. The result goes to ListAvailableSubstitutionsForPresentedData. Every
 * helper service is created per instance in a field initializer, and one transaction is passed
 * through all data calls of a search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Assignments;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Cargo.Utlaan;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.Ansatt;
using Calmeria.Cargo.Staffing;
using Calmeria.Service.Beregning;
using Calmeria.Service.Staffing;
using Calmeria.Service.Utlaan;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Shared;
using Calmeria.Service.AML;
using Calmeria.Service.Approval;
using Calmeria.Service.Assignments;
using Calmeria.Service.ShiftPlan;
using System.Data;
using Newtonsoft.Json;

namespace Calmeria.Service.ShiftService
{
    public partial class ShiftService : AbstractService
    {
        /// <summary>
        /// Set only by the two-argument constructor, so it is null on an instance built with the
        /// parameterless constructor.
        /// </summary>
        public readonly IShiftNotifier _notifier;
        /// <summary>
        /// Each ShiftService instance builds its own copies of these service and data-access
        /// objects when it is constructed.
        /// </summary>
        private readonly AnsattTilordningService _ansattTilordningService = new AnsattTilordningService();
        private readonly BeregningskjemaService _beregningskjemaService = new BeregningskjemaService();
        private readonly UtlaanService _utlaanService = new UtlaanService();
        private readonly OppsettService _oppsettService = new OppsettService();
        private readonly EmployeeService _employeeService = new EmployeeService();
        private readonly AMLService _amlService = new AMLService();
        private readonly EnhetService _enhetService = new EnhetService();
        private readonly ShiftSqlDb _shiftSqlDb = new ShiftSqlDb();
        private readonly ShiftPlanService _shiftPlanService = new ShiftPlanService();
        private readonly AnsattService _ansattService = new AnsattService();
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        private readonly SkillSetService _skillSetService = new SkillSetService();
        private readonly ApprovalService _approvalService = new ApprovalService();
        private readonly ITaskHandler amlTaskRunner;

        /// <summary>
        /// Both parameters are optional, but `new ShiftService()` binds to the parameterless
        /// constructor, because C# prefers the overload that needs no default arguments; both
        /// fields then stay null.
        /// </summary>
        public ShiftService(IShiftNotifier notifier = null, ITaskHandler amlTaskWrapper = null)
        {
            this._notifier = notifier;
            this.amlTaskRunner = amlTaskWrapper;
        }
        public ShiftService()
        { }

        /// <summary>
        /// Returns the plain additional-shift label unless the shift is approved. An approved shift
        /// gets a substitution or extra-shift text instead, with the department named only when it
        /// differs from the caller's department.
        /// </summary>
        public string GetAdditionalShiftsDescription(PublishedShiftCargo shift, long positionId, string firstName, string lastName, int departmentId, string departmentName)
        {
            Log.TraceEntry(shift, positionId, firstName, lastName);
            try
            {
                string res = WinTid.WinTid_ShiftPlan_AdditionalShift;
                if (shift.IsApproved)
                {
                    // An empty string here makes GetSubstitutionString leave out the " -
                    // department" suffix.
                    var shiftDepartment = departmentId != shift.DepartmentId ? departmentName : "";

                    // The viewed position is the one being replaced, so the text names the
                    // approved requester as the substitute.
                    if (positionId == shift.SubstitutionFor)
                    {
                        // First throws InvalidOperationException if an approved shift has no
                        // approved request.
                        ShiftRequestCargo sh = shift.Requests.First(req => req.IsApproved);
                        res = GetSubstitutionString(WinTid.SubstitutedBy, sh.PositionId, firstName, lastName, shift, shiftDepartment);
                    }
                    else if (shift.SubstitutionFor != null)
                    {
                        res = GetSubstitutionString(WinTid.Substitutes, (long)shift.SubstitutionFor, firstName, lastName, shift, shiftDepartment);
                    }
                    else if (shift.IsExtraShift)
                    {
                        // long.MinValue tells GetSubstitutionString to leave out the person's
                        // name.
                        res = GetSubstitutionString(WinTid.ExtraShift, long.MinValue, firstName, lastName, shift, shiftDepartment);
                    }
                }
                Log.TraceExit(res);
                return res;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure getting additional shifts description", ex);
                throw;
            }
        }

        /// <summary>
        /// Joins firstPart, an optional " Last, First" part and an optional " from - to (type -
        /// department)" part. For example, firstPart "X", Hansen/Kari and a primary shift from
        /// 08:00 to 16:00 in "Ward B" give "X Hansen, Kari 08:00 - 16:00 (&lt;standard label&gt; -
        /// Ward B)". The time format follows the current culture.
        /// </summary>
        public string GetSubstitutionString(string firstPart,
            long positionId,
            string firstName,
            string lastName,
            PublishedShiftCargo shift = null,
            string departmentName = null)
        {
            string substitutedPersonDescription = firstPart;
            string personDescription = "";
            string shiftDescription = "";
            // long.MinValue is the sentinel for "no person"; any other id, even one that does not
            // match the names, adds the name part.
            if (positionId != long.MinValue)
            {
                personDescription = " " + lastName + ", " + firstName;
            }
            if (shift != null)
            {
                // Any type other than PrimaryShift gets the additional-shift label.
                string shiftType = shift.Type == ShiftTypeEnum.PrimaryShift ? WinTid.WinTid_ShiftPlan_StandardShift : WinTid.WinTid_ShiftPlan_AdditionalShift;
                string department = "";
                if (!string.IsNullOrEmpty(departmentName))
                {
                    department = " - " + departmentName;
                }
                shiftDescription = " " + shift.FromTime.ToShortTimeString() + " - " + shift.ToTime.ToShortTimeString() + " (" + shiftType + department + ")";
                // Extra shifts never show the person, even when a real position id was passed.
                if (shift.IsExtraShift)
                {
                    return substitutedPersonDescription + shiftDescription;
                }
            }
            return substitutedPersonDescription + personDescription + shiftDescription;
        }

        /// <summary>
        /// Forwards to the overload with a null final argument and adds entry, exit and failure
        /// tracing around it.
        /// </summary>
        [Log]
        public ShiftViewModel ListAvailableSubstitutionsForShift(long shiftId, bool getOnlyRequesters, string mgrsUsername, List<int> selectedDepartments, List<ShiftCompetenceModel> selectedCompetences, bool getOnlyReserveEmployees, bool addAllShiftRequests, bool listPeopleWorkingToday)
        {
            Log.TraceEntry(shiftId, getOnlyRequesters, mgrsUsername, selectedDepartments, selectedCompetences);
            try
            {
                ShiftViewModel res = this.ListAvailableSubstitutionsForShift(shiftId,
                    getOnlyRequesters,
                    mgrsUsername,
                    selectedDepartments,
                    selectedCompetences,
                    getOnlyReserveEmployees,
                    addAllShiftRequests,
                    listPeopleWorkingToday,
                    null);
                Log.TraceExit(res);
                return res;
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure trying to list available substitutions for shift: {shiftId}", ex);
                throw;
            }
        }

        /// <summary>
        /// No shift id, selected positions or transaction are passed, so the potential-shift search
        /// opens and closes its own transaction. It uses only the manager's positions in the
        /// selected departments.
        /// </summary>
        public ShiftViewModel ListAvailableSubstitutionsForUnpublishedShift(DateTime shiftStartTime,
            DateTime shiftEndTime,
            int selectedSchema,
            int originalSchema,
            string managerUsername,
            List<int> selectedDepartments,
            List<ShiftCompetenceModel> selectedCompetences,
            bool getOnlyReserveEmployees,
            bool listPeopleWorkingToday)
        {
            Log.TraceEntry(shiftStartTime, shiftEndTime, selectedSchema, originalSchema, managerUsername,
                selectedDepartments, selectedCompetences, getOnlyReserveEmployees, listPeopleWorkingToday);
            try
            {
                ShiftViewModel res = ListAvailableSubstitutionsForPotentialShift(shiftStartTime, shiftEndTime, selectedSchema,
                    originalSchema, null, managerUsername, null, selectedDepartments, selectedCompetences,
                    getOnlyReserveEmployees, null, false,false, listPeopleWorkingToday);
                Log.TraceExit(res);
                return res;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure trying to list available substitutions for a potential shift", ex);
                throw;
            }
        }

        /// <summary>
        /// Narrows candidate position ids and hands them to
        /// ListAvailableSubstitutionsForPresentedData. selectedPositions only counts where the
        /// manager is assigned to them. useOnlyGivenList skips adding whole departments.
        /// listPeopleWorkingToday lets people who are already planned stay in the list.
        /// </summary>
        internal ShiftViewModel ListAvailableSubstitutionsForPotentialShift(DateTime shiftStartTime,
            DateTime shiftEndTime,
            int selectedSchema,
            int originalSchema,
            long? shiftId,
            string managerUsername,
            List<long> selectedPositions,
            List<int> selectedDepartments,
            List<ShiftCompetenceModel> selectedCompetences,
            bool getOnlyReserveEmployees,
            ITransactionHelper transaction,
            bool addPositionsFromSelection = false,
            bool useOnlyGivenList = false,
            bool listPeopleWorkingToday = false,
            int? shiftsDepartmentId = null)
        {
            Log.TraceEntry(shiftStartTime, shiftEndTime, selectedSchema, originalSchema, shiftId, managerUsername, selectedPositions, selectedCompetences, getOnlyReserveEmployees, transaction, addPositionsFromSelection, useOnlyGivenList, listPeopleWorkingToday, shiftsDepartmentId);
            
            // When the caller passes no transaction, this method owns the one it gets here: it
            // aborts it on failure and finalizes it in the finally block. A caller's transaction
            // is left for the caller to finish.
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                var employeeSkillsMap = new Dictionary<int, List<int>>();
                List<EmployeePositionCargo> staffingPositionList = _employeeService.GetEmployeePositionsWithStaffingSetups(trans, null);
                // Only positions assigned to the manager that are active on the shift's start time
                // and also have a staffing setup can be candidates. They are keyed by PositionId
                // for later department lookups.
                var listOfUsersAssignedToMgr = _assignmentsService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(managerUsername, false, trans)
                    .Values
                    .Where(x => x.IsActiveOn(shiftStartTime)
                                && staffingPositionList.Any(y => y.PositionId == x.PositionId))
                    .ToDictionary(x => x.PositionId, x => x);

                List<long> listOfAssignedPositions = listOfUsersAssignedToMgr.Keys.ToList();

                List<long> fromSelection = new List<long>();
                if (selectedPositions != null && selectedPositions.Count > 0)
                {
                    // The parameter is replaced by its staffed subset, so the list later handed on
                    // when addPositionsFromSelection is set is this filtered one.
                    selectedPositions = selectedPositions.Where(x =>  staffingPositionList.Any(y => y.PositionId == x)).ToList();
                    fromSelection.AddRange(selectedPositions.Where(listOfAssignedPositions.Contains));
                }

                if (!useOnlyGivenList)
                {
                    // Adds every assigned position whose department is selected. A null
                    // selectedDepartments adds nothing.
                    fromSelection = fromSelection.Union(listOfUsersAssignedToMgr.Where(x =>
                        selectedDepartments != null && selectedDepartments.Contains(x.Value.Department)).Select(x => x.Key).ToList()).Distinct().ToList();
                }

                List<int> listOfDepartmentsOfPositionsAndDepartmentsSelected = selectedDepartments ?? new List<int>();
                // The availability lookup also has to cover the shift's own department and the
                // departments of the selected assigned positions, so those people get availability
                // data.
                if (addPositionsFromSelection && selectedPositions != null && selectedPositions.Count > 0)
                {
                    if (shiftsDepartmentId != null)
                    {
                        listOfDepartmentsOfPositionsAndDepartmentsSelected.Add(shiftsDepartmentId.Value);
                    }
                    listOfDepartmentsOfPositionsAndDepartmentsSelected = listOfDepartmentsOfPositionsAndDepartmentsSelected.Union(
                        selectedPositions.Where(listOfAssignedPositions.Contains)
                            .Select(posId => listOfUsersAssignedToMgr[posId].Department)).Distinct().ToList();
                }

                // The query spans the start and end dates, but only the entry for the start date
                // is used.
                var employeeAvailability = _shiftPlanService
                    .GetEmployeeAvailabilityInTimeRange(shiftStartTime.Date, shiftEndTime.Date, listOfDepartmentsOfPositionsAndDepartmentsSelected, trans)
                    .Values
                    .FirstOrDefault(x => x.Date == shiftStartTime.Date);

                // With listPeopleWorkingToday, people who are already planned stay in; otherwise
                // planned, absent and sick people are all dropped. With no availability entry the
                // list is empty, and the next filter removes every candidate.
                List<long> listOfAvailablePositions = employeeAvailability?.Positions
                    .Where(x => listPeopleWorkingToday ? !x.Value.IsAbsent && !x.Value.IsSick : !x.Value.IsAbsent && !x.Value.IsPlanned && !x.Value.IsSick)
                    .Select(x => Convert.ToInt64(x.Key)).ToList() ?? new List<long>();

                fromSelection = fromSelection.Where(listOfAvailablePositions.Contains).ToList();

                // The competence filter runs only when competences were chosen and candidates
                // remain; otherwise employeeSkillsMap stays empty when it is passed on.
                if (selectedCompetences != null && selectedCompetences.Count > 0 && fromSelection.Count > 0)
                {
                    var employeeCargosDictionary = _employeeService.GetEmployeeCargosWithPositionsFromListOfPositionIds(fromSelection, null, transaction);
                    // Maps every position of each loaded employee to that employee's id.
                    // ToDictionary throws if a position id appears twice.
                    var keyValuePairsOfPositionsAndEmployees = employeeCargosDictionary.Values.SelectMany(x => x.AllPositions.Select(y => y))
                        .ToDictionary(x => x.PositionId, x => x.EmployeeId);

                    List<int> listOfRelevantEmployees = employeeCargosDictionary.Keys.ToList();
                    employeeSkillsMap = _skillSetService.ListAssignedSkillsForEmployeesOrEveryone(trans, listOfRelevantEmployees);

                    var listOfIncompetentPositions = new List<long>();

                    foreach (var position in fromSelection)
                    {
                        // The indexer throws KeyNotFoundException if a candidate's position was
                        // not loaded with its employee.
                        var relevantEmployeeId = keyValuePairsOfPositionsAndEmployees[position];
                        // An employee with no skills entry counts as lacking the required
                        // competences.
                        if (employeeSkillsMap.TryGetValue(relevantEmployeeId, out List<int> skillsObtained))
                        {
                            // Skill ids are wrapped as models carrying only SubGroupId, so
                            // CheckIfCompetencesMatch can compare them with the required ones.
                            if (!CheckIfCompetencesMatch(selectedCompetences, skillsObtained.Select(x => new ShiftCompetenceModel
                            {
                                SubGroupId = x
                            }).ToList()))
                            {
                                listOfIncompetentPositions.Add(position);
                            }
                        }
                        else
                        {
                            listOfIncompetentPositions.Add(position);
                        }
                    }
                    
                    // Removal happens after the loop so that fromSelection is not changed while it
                    // is being enumerated.
                    fromSelection = fromSelection.Where(x => !listOfIncompetentPositions.Contains(x)).ToList();
                }

                // If filtering left nobody and the shift is approved, the approved requester's
                // position is added back so the current holder still appears.
                if (fromSelection.Count == 0 && shiftId != null)
                {
                    PublishedShiftCargo publishedShiftCargo = GetPublishedShift((long)shiftId, trans);
                    if (publishedShiftCargo.IsApproved)
                    {
                        fromSelection.Add(publishedShiftCargo.Requests.First(x => x.IsApproved).PositionId);
                    }
                }

                // Selected positions are passed on only when addPositionsFromSelection is set;
                // otherwise null is passed.
                ShiftViewModel res = ListAvailableSubstitutionsForPresentedData(fromSelection, shiftId, shiftStartTime,
                    shiftEndTime, selectedSchema, originalSchema, employeeSkillsMap, getOnlyReserveEmployees, addPositionsFromSelection ? selectedPositions : null, listPeopleWorkingToday, trans);
                Log.TraceExit(res);
                return res;
            }
            catch (Exception)
            {
                if (transaction == null)
                    trans.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }
    }
}
