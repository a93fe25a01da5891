/*
 * Lists, saves, updates and deletes planned absences for positions, and merges absence Gantt tasks
 * into continuous periods. Most public methods pass a null transaction to an internal overload,
 * which then opens, aborts and finalizes its own transaction; an internal overload given a
 * transaction uses it and leaves its completion to the caller. Every listing ends in the same SQL
 * data-access field, sometimes with position lookups through EmployeeService first. Saving runs
 * the plugin checks, splits the plan at position boundaries, stores each piece and marks affected
 * days as uncalculated. Updates and deletes reuse the same day-marking helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using Itenso.TimePeriod;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Plugins;
using Calmeria.DataAccess;
using Calmeria.Kryptering;
using Calmeria.Resources;
using Calmeria.Service.Plugins;
using Calmeria.Service.Ansatt;
using Calmeria.Cargo.Employee;
using SupportLibrary;
#pragma warning disable 1591

namespace Calmeria.Service.Fravaer
{
    public partial class FravaersPlanService : AbstractService
    {
        /// <summary>
        /// Builds one task for each continuous stretch of time within each group of position, task
        /// type and absence code. Ordering by EmployeeName before grouping matters because GroupBy
        /// keeps the order in which keys first appear, so the output follows the employee name of
        /// each group's first task.
        /// </summary>
        private List<AbsenceGanttTask> GetTimePeriodCombinedTasks(List<AbsenceGanttTask> absencesGanttList)
        {
            var mergedTasksList = new List<AbsenceGanttTask>();
            // Positions come first in the grouping, so tasks for the same type and code on
            // different positions are never merged together.
            var employeePositionWithAbsencesGrouping = absencesGanttList.OrderBy(x => x.EmployeeName).GroupBy(x => x.PositionId).ToList();

            foreach (var employeeTasks in employeePositionWithAbsencesGrouping)
            {
                var taskTypeGrouping = employeeTasks.GroupBy(x => x.Type).ToList();

                foreach (var type in taskTypeGrouping)
                {
                    var typeAbsencesCodeGrouping = type.GroupBy(x => x.Code).ToList();

                    foreach (var codeGroup in typeAbsencesCodeGrouping)
                    {
                        // The list is shared across all code groups and each call appends to it,
                        // so the result holds the tasks of every group in grouping order.
                        AddTimeCombinedTasksToAllTasks(codeGroup, ref mergedTasksList);
                    }
                }
            }
            return mergedTasksList;
        }

        /// <summary>
        /// Merges the periods of one code group with the Itenso TimePeriodCombiner, which joins
        /// overlapping and touching ranges. For example, ranges Jan 1–5 and Jan 4–10 become a
        /// single Jan 1–10 task, while a separate Jan 20–22 range stays its own task.
        /// </summary>
        private void AddTimeCombinedTasksToAllTasks(IGrouping<int, AbsenceGanttTask> codeGroup,
            ref List<AbsenceGanttTask> mergedTasksList)
        {
            TimePeriodCollection periods = new TimePeriodCollection();
            foreach (var task in codeGroup)
            {
                periods.Add(new TimeRange(task.Start, task.End));
            }

            TimePeriodCombiner<TimeRange> periodCombiner = new TimePeriodCombiner<TimeRange>();
            ITimePeriodCollection combinedPeriods = periodCombiner.CombinePeriods(periods);

            // Each merged task is a deep copy of the group's first task with only Start and End
            // replaced, so any other field that differs between tasks in the group is taken from
            // that first task alone.
            foreach (ITimePeriod combinedPeriod in combinedPeriods)
            {
                // DeepCopy keeps the new tasks independent of the input list, so changing Start
                // and End does not alter the original tasks.
                var newTask = codeGroup.First().DeepCopy();
                newTask.Start = combinedPeriod.Start;
                newTask.End = combinedPeriod.End;
                mergedTasksList.Add(newTask);
            }
        }

        /// <summary>
        /// Maps an approval status id to its explanation text in three tiers. Any status that
        /// includes Transferred gets the Lonn text, manager approval without transfer gets the
        /// Leder text, and Employee or any unknown id falls back to the Ansatt text.
        /// </summary>
        private string GetDayApprovedText(int approvedId)
        {
            switch ((ApprovalStatusEnum) approvedId)
            {
                case ApprovalStatusEnum.Employee:
                    return WinTid.MinTid_Resultater_lblForklaringGodkjentAnsatt;
                case ApprovalStatusEnum.EmployeeAndManager:
                    return WinTid.MinTid_Resultater_lblForklaringGodkjentLeder;
                case ApprovalStatusEnum.EmployeeAndManagerTransferred:
                    return WinTid.MinTid_Resultater_lblForklaringGodkjentLonn;
                case ApprovalStatusEnum.Manager:
                    return WinTid.MinTid_Resultater_lblForklaringGodkjentLeder;
                case ApprovalStatusEnum.ManagerAndTransferred:
                    return WinTid.MinTid_Resultater_lblForklaringGodkjentLonn;
                case ApprovalStatusEnum.Transferred:
                    return WinTid.MinTid_Resultater_lblForklaringGodkjentLonn;
                case ApprovalStatusEnum.EmployeeAndTransferred:
                    return WinTid.MinTid_Resultater_lblForklaringGodkjentLonn;
                default:
                    return WinTid.MinTid_Resultater_lblForklaringGodkjentAnsatt;
            }
        }

        /// <summary>
        /// Uses the same three tiers as GetDayApprovedText, so a status's Gantt color always
        /// matches its text: transferred, manager, or employee color, with unknown ids treated as
        /// employee.
        /// </summary>
        private string GetDayApprovedColor(int approvedId)
        {
            switch ((ApprovalStatusEnum)approvedId)
            {
                case ApprovalStatusEnum.Employee:
                    return PublicConstants.GanttApprovedEmployeeColor;
                case ApprovalStatusEnum.EmployeeAndManager:
                    return PublicConstants.GanttApprovedManagerColor;
                case ApprovalStatusEnum.EmployeeAndManagerTransferred:
                    return PublicConstants.GanttApprovedTransferredColor;
                case ApprovalStatusEnum.Manager:
                    return PublicConstants.GanttApprovedManagerColor;
                case ApprovalStatusEnum.ManagerAndTransferred:
                    return PublicConstants.GanttApprovedTransferredColor;
                case ApprovalStatusEnum.Transferred:
                    return PublicConstants.GanttApprovedTransferredColor;
                case ApprovalStatusEnum.EmployeeAndTransferred:
                    return PublicConstants.GanttApprovedTransferredColor;
                default:
                    return PublicConstants.GanttApprovedEmployeeColor;
            }
        }

        /// <summary>
        /// Hent fraværsplaner for en ansatt
        /// </summary>
        /// <param name="employeeId">Ansatt Id</param>
        /// <param name="date">Dato</param>
        /// <param name="approvalStatus">Filter the result by Approval Status "null" won't filter the result. Is by default null </param>
        /// <returns></returns>
        public FravaersPlanListe ListAbsencePlansForEmployee(
            int employeeId,
            DateTime date,
            AbsenceApprovalStatus? approvalStatus = null
            )
        {
            // The parameter named employeeId is passed on and looked up as a position id.
            return ListAbsencePlansForEmployee(employeeId, date, null, null, approvalStatus);
        }


        /// <summary>
        /// Hent fraværsplaner for en ansatt
        /// </summary>
        /// <param name="employeeId">Ansatt Id</param>
        /// <param name="date">Dato</param>
        /// <param name="transaction">TransactionHelper</param>
        /// <param name="employeeCargo"></param>
        /// <param name="approvalStatus">Filter the result by Approval Status "null" won't filter the result. Is by default null </param>
        /// <returns></returns>
        [LogAttribute]
        internal FravaersPlanListe ListAbsencePlansForEmployee(
            int employeeId,
            DateTime date,
            ITransactionHelper transaction,
            EmployeeCargo employeeCargo = null,
            AbsenceApprovalStatus? approvalStatus = null
            )
        {
            FravaersPlanListe tmpFravaersPlanListe = new FravaersPlanListe();

            // The lookup runs only when no cargo was supplied. A caller that passes employeeCargo
            // skips both "not found" checks, so the cargo must already contain the position.
            if (employeeCargo == null)
            {
                var employeeService = new EmployeeService();
                employeeCargo = employeeService.GetEmployeeByPositionId(employeeId, transaction);
                // A missing employee, or one whose EmployeeId is 0, yields an empty list plus a
                // warning rather than an exception.
                if (employeeCargo == null || employeeCargo.EmployeeId == 0)
                {
                    Log.TraceWarningMessage("No employee position with the positionId " + employeeId +
                                            " was found");
                    return tmpFravaersPlanListe;
                }
                employeeCargo.GetPositionByPositionId(employeeId);
                if (employeeCargo.GetPositionByPositionId(employeeId) == null)
                {
                    Log.TraceWarningMessage("No employee position with the positionId " + employeeId +
                                            " was found");
                    return tmpFravaersPlanListe;
                }
            }


            // Collects the position ids tied to this position around the given date. All plans for
            // those ids are then loaded together.
            List<long> positionList = employeeCargo.GetMergedPositionIdsBetweenFirstAndLastEmploymentForApprovePlans(employeeId, date);

            // This internal overload does not ask for decryption of approval change reasons,
            // unlike the public ListPlannedAbsencesOrderedByStartDate.
            var plans = new FravaersPlanService().ListPlannedAbsencesOrderedByStartDate(positionList, transaction);
            if (!approvalStatus.HasValue)
                return plans;
            // The filtered list gets fresh keys numbered from 1 in load order. For example,
            // statuses A, B, A filtered on A gives keys 1 and 2, so the keys do not match those in
            // the unfiltered list.
            var filtered = new FravaersPlanListe();
            foreach (var plan in plans.List.Where(x => x.ApprovalStatus == approvalStatus.Value))
                filtered.Add(filtered.Count + 1, plan);
            return filtered;
        }
        
        /// <summary>
        /// Returns the same plans as ListAbsencePlansForEmployee, but with every plan's approval
        /// status reported as NotApproved. Unlike the filtered variant, this one always looks up
        /// the employee.
        /// </summary>
        public List<FravaersPlanCargo> ListAbsencePlansForEmployeeWithApprovalRemoved(int employeeId, DateTime date)
        {
            return ListAbsencePlansForEmployeeWithApprovalRemoved(employeeId, date, null);
        }
        
        [LogAttribute]
        internal List<FravaersPlanCargo> ListAbsencePlansForEmployeeWithApprovalRemoved(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            var employeeService = new EmployeeService();
            var employeeCargo = employeeService.GetEmployeeByPositionId(employeeId, transaction);
            // Behaves like ListAbsencePlansForEmployee when the position is not found: it logs a
            // warning and returns an empty list rather than null.
            if (employeeCargo == null || employeeCargo.EmployeeId == 0)
            {
                Log.TraceWarningMessage("No employee position with the positionId " + employeeId + " was found");
                return new List<FravaersPlanCargo>();
            }
            employeeCargo.GetPositionByPositionId(employeeId);
            if (employeeCargo.GetPositionByPositionId(employeeId) == null)
            {
                Log.TraceWarningMessage("No employee position with the positionId " + employeeId + " was found");
                return new List<FravaersPlanCargo>();
            }

            var positionList = employeeCargo.GetMergedPositionIdsBetweenFirstAndLastEmploymentForApprovePlans(employeeId, date);
            // Every returned plan gets ApprovalStatus set to NotApproved; the objects in the
            // loaded list are changed in place, not copied.
            return new FravaersPlanService().ListPlannedAbsencesOrderedByStartDate(positionList, transaction).List.Select(
                x => { 
                    x.ApprovalStatus = AbsenceApprovalStatus.NotApproved;
                    return x;
                }
                ).ToList();
            
        }
        public FravaersPlanListe ListPlannedAbsencesWithAbsenceCodeOrderedByStartDate(List<long> positionsList, int absenceCode)
        {
            return ListPlannedAbsencesWithAbsenceCodeOrderedByStartDate(positionsList, absenceCode, null);
        }

        internal FravaersPlanListe ListPlannedAbsencesWithAbsenceCodeOrderedByStartDate(List<long> positionsList,
            int absenceCode, ITransactionHelper transaction)
        {
            // DataHelper.TransactionWrapper passes either the caller's transaction or one it
            // supplies to the delegate as t, so this method has no own abort or finalize logic.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                return _fravaersPlanSqlDb.ListPlannedAbsencesWithAbsenceCodeOrderedByStartDate(positionsList, absenceCode, t);
            });
        }
      
        /// <summary>
        /// List planned absences within given date interval
        /// </summary>
        /// <param name="positionsList"></param>
        /// <param name="absenceCodes"></param>
        /// <param name="dates"></param>
        /// <returns></returns>
        public FravaersPlanListe ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(List<long> positionsList, List<int> absenceCodes, DateTimeInterval dates)
        {
            return ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(positionsList, absenceCodes, dates, null);
        }

        /// <summary>
        /// List planned absences within given date interval
        /// </summary>
        /// <param name="positionsList"></param>
        /// <param name="absenceCodes"></param>
        /// <param name="dates"></param>
        /// <returns></returns>
        internal FravaersPlanListe ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(List<long> positionsList, List<int> absenceCodes, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // positionsList, dates and transaction are traced, but absenceCodes is not.
            Log.TraceEntry(new object[] { positionsList, dates, transaction });

            FravaersPlanListe result;
            // GetTransactionObject yields the transaction to use. The later checks on transaction
            // == null mark the cases where this method owns it.
            ITransactionHelper loc_tra = DataHelper.GetTransactionObject(transaction);
            try
            {
                result = _fravaersPlanSqlDb.ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(positionsList, absenceCodes, dates, loc_tra);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error occurred when fetching absence plan list", e);
                // The method aborts only a transaction it owns, so a caller's transaction stays
                // open for the caller to handle. The exception is then rethrown unchanged.
                if (transaction == null)
                {
                    loc_tra.Abort();
                }
                throw;
            }
            finally
            {
                // The finally block runs after the abort as well, so an owned transaction is
                // always finalized, both on success and after an abort.
                if (transaction == null)
                {
                    loc_tra.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// List planned absences after Today
        /// </summary>
        /// <param name="positionsIdList"></param>
        /// <param name="absenceCodes"></param>
        /// <param name="dates"></param>
        /// <returns></returns>
        public List<AbsenceCodeCargoSimpel> ListFutureValidPlannedAbsenceAndSickLeaveAbsenceForEmployee(List<long> positionsIdList, List<int> absenceCodes, DateTimeInterval dates)
        {
            return ListFutureValidPlannedAbsenceAndSickLeaveAbsenceForEmployee(positionsIdList, absenceCodes, dates, null);
        }

        /// <summary>
        /// List planned absences after Today
        /// </summary>
        /// <param name="positionsIdList"></param>
        /// <param name="absenceCodes"></param>
        /// <param name="dates"></param>
        /// <returns></returns>
        internal List<AbsenceCodeCargoSimpel> ListFutureValidPlannedAbsenceAndSickLeaveAbsenceForEmployee(List<long> positionsIdList, List<int> absenceCodes, DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionsIdList, absenceCodes, dates, transaction });
            ITransactionHelper loc_tra = DataHelper.GetTransactionObject(transaction);
            try
            {
                List<AbsenceCodeCargoSimpel> returnListAbsencePlans;
            
                // Above 3000 position ids, the query runs with a null position list and the rows
                // are filtered in memory by EmployeeNr. For example, 3001 ids take this path,
                // while 3000 ids go to the database as a list.
                if(positionsIdList.Count > 3000)
                {
                    // List.Contains is a linear search, so this filter costs rows times ids
                    // comparisons on large inputs.
                    returnListAbsencePlans =  _fravaersPlanSqlDb.ListFutureValidPlannedAbsenceAndSickLeaveAbsenceForEmployee(null, absenceCodes, dates, loc_tra)
                        .Where(x => positionsIdList.Contains(x.EmployeeNr)).ToList();
                }
                else
                {
                    returnListAbsencePlans = _fravaersPlanSqlDb.ListFutureValidPlannedAbsenceAndSickLeaveAbsenceForEmployee(positionsIdList, absenceCodes, dates, loc_tra);
                }

                Log.TraceExit(returnListAbsencePlans);
                return returnListAbsencePlans;
                
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error occurred while fetching absence plan list for employee", e);
                if (transaction == null)
                {
                    loc_tra.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    loc_tra.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Lagre fraværsplan
        /// </summary>
        /// <param name="fc">Fraværsplan som skal lagres</param>
        /// <returns></returns>
        public FravaersPlanListe LagreFravaersplan(FravaersPlanCargo fc)
        {
            // plugin is assigned only when plugins are enabled. The post-create step below depends
            // on that same check coming out true a second time.
            IFravaerServicePlugin plugin = null;
            if (PluginManager.PluginsEnabled())
            {
                try
                {
                    plugin = PluginManager.ResolvePlugin<IFravaerServicePlugin>();

                    // Plugin validation runs before anything is saved, so a rejection thrown here
                    // stops the save entirely.
                    plugin.ValidateBeforeCreateNewPlanlagtFravaer(fc);
                }
                catch (Exception ex)
                {
                    Log.TraceCatch("Error calling IFravaerServicePlugin.ValidateBeforeCreateNewPlanlagtFravaer()", ex);
                    throw;
                }
            }

            // A null transaction makes the internal save open and finalize its own transaction, so
            // the plan is stored before the plugin's post-create step runs.
            FravaersPlanListe fravaersPlanListe = LagreFravaersplan(fc, null); 
            
            if (PluginManager.PluginsEnabled())
            {
                try
                {
                    // A post-create failure is rethrown after the plan has already been saved. The
                    // external id is stored only when the plugin returns a non-empty string.
                    string externalId = plugin.PostCreatePlanlagtFravaer(fc);
                    if (!string.IsNullOrEmpty(externalId))
                    {
                        fc.ExternalId = externalId;
                        // The external id is written with a null transaction, separately from the
                        // save above, and is also set on fc so the caller's object reflects it.
                        _fravaersPlanSqlDb.SetExternalIdOnFravaersPlan(fc, externalId, null);
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceCatch("Error calling IFravaerServicePlugin.ValidateBeforeCreateNewPlanlagtFravaer()", ex);
                    throw;
                }
            }

            return fravaersPlanListe;
        }

        public FravaersPlanListe ListPlannedAbsencesOrderedByStartDate(List<long> positionIds)
        {
            // The public overload excludes no declined plans and asks for approval change reasons
            // to be decrypted. The internal overload below leaves both options at false.
            return ListPlannedAbsencesContainingDate(positionIds, PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), null, false, true);
        }

        internal FravaersPlanListe ListPlannedAbsencesOrderedByStartDate(List<long> positionIds, ITransactionHelper transaction)
        {
            // Passing the minimum-value sentinel as the date makes
            // ListPlannedAbsencesContainingDate choose the ordered-by-start-date query instead of
            // a date match.
            return ListPlannedAbsencesContainingDate(positionIds, PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), transaction);
        }
        
        /// <summary>
        /// Hent fraværsplan for oppgitte stillinger og dato
        /// </summary>
        /// <param name="positionIds">StillingId</param>
        /// <param name="date"></param>
        /// <returns></returns>
        public FravaersPlanListe ListPlannedAbsencesContainingDate(List<long> positionIds, DateTime date)
        {
            return ListPlannedAbsencesContainingDate(positionIds, date, null, false, false);  
        }

        /// <summary>
        /// Hent fraværsplan for oppgitte stillinger og dato
        /// </summary>
        /// <param name="positionIds">StillingId</param>
        /// <param name="dato"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal FravaersPlanListe ListPlannedAbsencesContainingDate(List<long> positionIds, DateTime dato, ITransactionHelper transaction, bool shouldExcludeDeclined = false, bool shouldDecryptApprovalChangeReason = false)
        {
            Log.TraceEntry(new object[] { positionIds, dato, transaction });

            FravaersPlanListe result;
            ITransactionHelper loc_tra = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The date acts as a switch. The sentinel minimum value lists all plans for the
                // positions ordered by start date, and any other date lists only plans containing
                // that date. Both queries receive shouldExcludeDeclined.
                result = dato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                    ? _fravaersPlanSqlDb.ListPlannedAbsencesOrderedByStartDate(
                        positionIds, loc_tra, shouldExcludeDeclined)
                    : _fravaersPlanSqlDb.ListPlannedAbsencesContainingDate(
                        positionIds, dato, loc_tra, shouldExcludeDeclined);
                
                // Decryption runs inside the same transaction and try block, so a failure there
                // aborts an owned transaction like a query failure would.
                if (shouldDecryptApprovalChangeReason)
                {
                    DecryptApprovalChangeReasonIfNeeded(result, loc_tra);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av fraværsplanliste", e);
                if (transaction == null)
                {
                    loc_tra.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    loc_tra.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }


        /// <summary>
        /// Hent utgodkjente fraværsplaner for de oppgitte avdelingene og med tilhørende nedenforliggende avdelinger
        /// </summary>
        /// <param name="bruker"></param>
        /// <param name="departmentNrs"></param>
        /// <param name="includeResignedPositions"></param>
        /// <returns></returns>
        public FravaersPlanStartsidenListe GetUnapprovedAbsencePlanListsByDepartmentsAndUser(string bruker, List<int> departmentNrs, bool includeResignedPositions)
        {
            return GetUnapprovedAbsencePlanListsByDepartmentsAndUser(bruker, departmentNrs, includeResignedPositions, null);
        }

        internal FravaersPlanStartsidenListe GetUnapprovedAbsencePlanListsByDepartmentsAndUser(string bruker, List<int> departmentNrs, bool includeResignedPositions, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { bruker, departmentNrs, includeResignedPositions, transaction });

            ITransactionHelper loc_tra = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Passes includeResignedPositions and the user string straight to the SQL layer.
                // Filtering happens there, not in this method.
                var unapprovedAbsencePlanListsByDepartmentsAndUser = _fravaersPlanSqlDb.GetUnapprovedAbsencePlanListsByDepartmentsAndUser(bruker, departmentNrs, includeResignedPositions, loc_tra);
                Log.TraceExit(unapprovedAbsencePlanListsByDepartmentsAndUser);
                return unapprovedAbsencePlanListsByDepartmentsAndUser;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure getting absence plan list", e);
                if (transaction == null)
                {
                    loc_tra.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    loc_tra.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Saves one absence plan that may span several chained positions. The plan is validated
        /// against the position chain, assigned to the position active on its start date, split at
        /// position boundaries, and each piece is saved in the same transaction before the
        /// position's plans are relisted.
        /// </summary>
        internal FravaersPlanListe LagreFravaersplan(FravaersPlanCargo fc, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fc, transaction });

            FravaersPlanListe result;
            ITransactionHelper loc_tra = DataHelper.GetTransactionObject(transaction);
            try
            {
                EmployeeService employeeService = new EmployeeService();
                // The plan's AnsattNr is used as a position id for the lookup.
                EmployeeCargo employeeCargo = employeeService.GetEmployeeByPositionId(fc.AnsattNr, loc_tra);
                employeeCargo.GetPositionByPositionId(fc.AnsattNr);

                // Validation comes before any save, so an invalid date range throws and aborts an
                // owned transaction before any piece is stored.
                ValidateAbsenceDatesForPositionChain(employeeCargo, fc);
            
                EmployeePositionCargo employeePositionCargo = employeeCargo.ListChainedPositionsByPositionId(fc.AnsattNr).GetPositionAtDate(fc.FraDato);

                // This rewrites the caller's fc.AnsattNr to the position active on FraDato. The
                // change stays visible to the caller after return, and the listing below uses it.
                fc.AnsattNr = employeePositionCargo.PositionId;
                // ToList fixes the pieces before saving, so the split sequence is enumerated only
                // once.
                List<FravaersPlanCargo> plannedAbsences = SplitAbsenceBasedOnPositionsBoundaries(fc, employeeCargo).ToList();

                foreach (var plannedAbsence in plannedAbsences)
                {
                    SavePlannedAbsence(plannedAbsence, loc_tra);
                }

                // The result lists all plans for the position active on FraDato only, using the
                // sentinel date and the ambient loc_tra.
                result = ListPlannedAbsencesContainingDate(new List<long> {fc.AnsattNr}, PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), loc_tra);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av fraværsplan", e);
                if (transaction == null)
                {
                    loc_tra.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    loc_tra.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }
        
        /// <summary>
        /// Saves a new plan. If DayCalculationShouldBeRemovedFor(FraDato) is true, it also marks
        /// the start day as uncalculated; the end date is not marked here.
        /// </summary>
        private void SavePlannedAbsence(FravaersPlanCargo absence, ITransactionHelper t)
        {
            _fravaersPlanSqlDb.SaveNewAbsencePlan(absence, t);
            if (DayCalculationShouldBeRemovedFor(absence.FraDato))
            {
                RegistreringService.SettDagTilUberegnet(absence.AnsattNr, absence.FraDato, t);
            }
        }

        /// <summary>
        /// When the position is unchanged, the plan is updated in place, and old and new days are
        /// marked as uncalculated for each date that moved. For example, moving FraDato from the
        /// 3rd to the 5th marks both the 3rd and the 5th, each one only if
        /// DayCalculationShouldBeRemovedFor allows it.
        /// </summary>
        private void UpdateAbsencePlan(FravaersPlanCargo originalAbsence, FravaersPlanCargo updatedAbsence, ITransactionHelper t, List<AnsattDatoCargo> ansattDatoMap = null)
        {
            if (updatedAbsence.AnsattNr == originalAbsence.AnsattNr)
            {
                _fravaersPlanSqlDb.UpdateAbsencePlan(updatedAbsence, originalAbsence, t);
                if (updatedAbsence.FraDato != originalAbsence.FraDato)
                {
                    SetDayUncalculatedForPositionIfIsInPast(originalAbsence.FraDato, ansattDatoMap, updatedAbsence.AnsattNr, t);
                    SetDayUncalculatedForPositionIfIsInPast(updatedAbsence.FraDato, ansattDatoMap, updatedAbsence.AnsattNr, t);
                }
                if (updatedAbsence.TilDato != originalAbsence.TilDato)
                {
                    SetDayUncalculatedForPositionIfIsInPast(originalAbsence.TilDato, ansattDatoMap, updatedAbsence.AnsattNr, t);
                    SetDayUncalculatedForPositionIfIsInPast(updatedAbsence.TilDato, ansattDatoMap, updatedAbsence.AnsattNr, t);
                }
                // A change of absence code alone, with both dates unchanged, marks only the start
                // day.
                if (updatedAbsence.FravaerskodeId != originalAbsence.FravaerskodeId && updatedAbsence.TilDato == originalAbsence.TilDato &&
                    updatedAbsence.FraDato == originalAbsence.FraDato)
                {
                    SetDayUncalculatedForPositionIfIsInPast(updatedAbsence.FraDato, ansattDatoMap, updatedAbsence.AnsattNr, t);
                }
            }
            else
            {
                // When the position differs, the updated plan is saved as a new record and only
                // its start day is marked. This method does not change the original plan.
                _fravaersPlanSqlDb.SaveNewAbsencePlan(updatedAbsence, t);
                SetDayUncalculatedForPositionIfIsInPast(updatedAbsence.FraDato, ansattDatoMap, updatedAbsence.AnsattNr, t);
            }
        }

        /// <summary>
        /// ansattDatoMap is optional. When it is null, null is passed on as extra information. When
        /// it is given but holds no entry for this position and date, an empty AnsattDatoCargo is
        /// passed instead.
        /// </summary>
        private void SetDayUncalculatedForPositionIfIsInPast(DateTime date, List<AnsattDatoCargo> map, long positionId, ITransactionHelper t)
        {
            // Returns early when day calculation need not be removed, so no registration call is
            // made for those dates.
            if (!DayCalculationShouldBeRemovedFor(date))
            {
                return;
            }

            AnsattDatoCargo additionalPositionInformation = null;
            if (map != null)
            {
                additionalPositionInformation = map.FirstOrDefault(x => x.AnsattNr == positionId && x.Dato == date) ?? new AnsattDatoCargo();
            }

            RegistreringService.SettDagTilUberegnet(positionId, date, t, true, additionalPositionInformation);
        }
        
        /// <summary>
        /// Slett fraværsplan
        /// </summary>
        /// <param name="absence"></param>
        public void DeleteAbsencePlan(FravaersPlanCargo absence)
        {
            // The public overload turns the first failed interval into an exception. Later
            // failures in the result are not raised.
            var result = DeleteAbsencePlan(absence, null);
            
            if (result.IntervalsSavingFailedOn.Count > 0)
            {
                throw result.IntervalsSavingFailedOn.First().Exception;
                
            }
        }
        
        internal AbsenceSaveResult DeleteAbsencePlan(FravaersPlanCargo absence, ITransactionHelper transaction, AbsenceHandlingOptions options = null)
        {
            // Wraps the single plan in a list so that single deletes and list deletes share one
            // code path, including the options and the transaction handling.
            return DeleteAbsencePlansInList(new List<FravaersPlanCargo>() {absence}, transaction, options);
        }

    }
}
