/*
 * Wraps data-access calls for employee positions, card numbers, default jobs, employee lookups and
 * notification settings, and removes an employee together with the employee's dependent data. Each
 * internal overload takes an optional caller transaction, from which
 * DataHelper.GetTransactionObject yields the working object t. When the caller passed null, the
 * method owns t: it aborts t on an exception and finalizes it in the finally block. When the
 * caller passed a transaction, both steps are left to the caller. The public overloads pass null,
 * so each public call runs in its own transaction, while DeleteEmployee threads one t through
 * every service it calls. Notifications fetched for a list of date intervals are filtered by
 * position dates and look-ahead days, then grouped per interval start date.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Menu;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.AbsenceCheck;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Employee;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Staffing;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Service.AML;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Configuration;
using Calmeria.Service.Contingency;
using Calmeria.Service.Jobb;
using Calmeria.Service.Menu;
using Calmeria.Service.Sikkerhet;
using Calmeria.Service.Staffing;
using Calmeria.Service.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Service.Notification;

namespace Calmeria.Service.Ansatt;

public partial class EmployeeService : AbstractService
    {
        /// <summary>
        /// Loads positions for the given ids. With more than 10000 ids it sends one query with a
        /// null id list and filters the rows in memory; otherwise it passes the list to the data
        /// layer unchanged. For example, 12000 ids trigger the unfiltered query plus a set lookup,
        /// while 500 ids are sent as they are.
        /// </summary>
        internal List<EmployeePositionCargo> ListPositionsByPositionIdsOrAll
            (List<long> positionIdList, ITransactionHelper transaction, bool includeDeleted = false)
        {
            Log.TraceEntry(positionIdList, transaction, includeDeleted);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var res = new List<EmployeePositionCargo>();

                // A null list makes the null-conditional Count null, and the comparison with null
                // is false, so null takes the else branch and reaches the data layer as null.
                if (positionIdList?.Count > 10000)
                {
                    var result = _db.ListPositionsByPositionIdsOrAll(null, t, includeDeleted);
                    // The HashSet gives constant-time membership checks while the full result is
                    // filtered, and duplicate ids collapse into one entry.
                    var idMap = new HashSet<long>(positionIdList);

                    // Output order follows the data layer's row order, not the order of
                    // positionIdList, and ids with no matching position are left out without an
                    // error.
                    res = result.Where(x => idMap.Contains(x.PositionId)).ToList();
                }
                else
                {
                    res = _db.ListPositionsByPositionIdsOrAll(positionIdList, t, includeDeleted);
                }

                Log.TraceExit(res);
                return res;
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
                // Only a transaction created for this call is aborted here; a caller-supplied
                // transaction is left for the caller to abort.
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // Finalizing only the owned transaction leaves a caller's transaction open for its
                // later steps.
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }


        /// <summary>
        /// Method returns all the employee positions (may be multiple positions for an employee)
        /// </summary>
        /// <returns>List of EmployeePosition Cargo</returns>
        public List<EmployeePositionCargo> ListAllPositions(bool includeDeleted = false)
        {
            // Passing null makes the internal overload obtain, abort and finalize its own
            // transaction.
            return ListAllPositions(null, includeDeleted);
        }


        /// <summary>
        /// @ancestor
        /// </summary>
        internal List<EmployeePositionCargo> ListAllPositions(ITransactionHelper transaction, bool includeDeleted = false)
        {
            Log.TraceEntry(transaction, includeDeleted);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // includeDeleted is passed through unchanged, so deleted positions are left out
                // unless the caller asks for them.
                var result = _db.ListAllPositions(t, includeDeleted);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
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
        /// This method will select the highest current employee number. If this number is below the minimum employee number, it will just return the minimum (for new setups).
        /// The method then checks if the minimum employee number is reach (PublicConstants.MINIMUMEMPLOYEENUMBER). And if so, checks if there is any available numbers.
        /// </summary>
        public long GetNextAvailableCardNumber()
        {
            // All number selection happens in the data layer; this overload only supplies a null
            // transaction so the call is self-contained.
            return GetNextAvailableCardNumber(null);
        }

        /// <summary>
        /// See ancestor method.
        /// </summary>
        internal long GetNextAvailableCardNumber(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            var t = DataHelper.GetTransactionObject(transaction);
            long res;
            try
            {
                // res is assigned only here, so the code after the finally block is reached only
                // when the data call succeeded.
                res = _db.GetNextAvailableCardNumber(t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

                if (transaction == null)
                    t.Abort();
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // Exit tracing runs after the finally block, so the result is logged only once the
            // owned transaction has been finalized.
            Log.TraceExit(res);
            return res;
        }

        public List<KeyValuePair<long, AnsattFastJobbStatusEnum>> ListDefaultJobsForPositionIds(List<long> positionIds, AnsattFastJobbStatusEnum defaultJob)
        {
            // Runs the lookup in its own transaction by passing null to the internal overload.
            return ListDefaultJobsForPositionIds(positionIds, defaultJob, null);
        }

        /// <summary>
        /// See ancestor method.
        /// </summary>
        internal List<KeyValuePair<long, AnsattFastJobbStatusEnum>> ListDefaultJobsForPositionIds(List<long> positionIds, AnsattFastJobbStatusEnum defaultJob, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, defaultJob, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Positions and the defaultJob filter go straight to the data layer; each pair in
                // the result holds a long key and a job status.
                var res = _db.ListDefaultJobsForPositionIds(positionIds, defaultJob, t);
                Log.TraceExit(res);
                return res;
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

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

        public void DeleteEmployee(int employeeId)
        {
            // The whole deletion runs in one owned transaction, so an exception from any step
            // reaches the internal overload's catch, which aborts it.
            DeleteEmployee(employeeId, null);
        }


        public EmployeeCargo GetEmployeeByExternalId(long externalEmployeeId)
        {
            return GetEmployeeByExternalId(externalEmployeeId, null);
        }


        /// <summary>
        /// Resolves the external id to the internal employee id, then loads the employee with both
        /// calls sharing t. There is no catch block here, so exceptions pass straight to the caller
        /// after the finally block runs.
        /// </summary>
        internal EmployeeCargo GetEmployeeByExternalId(long externalEmployeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(externalEmployeeId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            EmployeeCargo empCargo = null;
            try
            {
                var employeeId = GetEmployeeIdFromExternalEmployeeId(externalEmployeeId, t);
                // The flag passed here is false, while DeleteEmployee loads with true.
                empCargo = GetEmployee(employeeId, t, false);

                Log.TraceExit(empCargo);
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            return empCargo;
        }

        /// <summary>
        /// @ancestor
        /// </summary>
        internal void DeleteEmployee(int employeeId, ITransactionHelper transaction)
        {
            // Removes an employee by first clearing data in many services, all on the same t, then
            // deleting the employee row and finally writing an EmployeeDeleted audit entry.
            // Everything is read from the employee cargo loaded at the start, before any delete
            // runs.
            Log.TraceEntry(employeeId, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            // The two-factor service is created before the try block and is used once for each
            // position in the loop.
            var twoFactorDbService = new TwoFactorAuthService();

            try
            {
                var auditDb = new AuditLogService();
                var contingencyService = new ContingencyService();
                // The cargo is loaded before anything is deleted, because later steps still need
                // its positions, username, external id and names.
                var empCargo = GetEmployee(employeeId, t, true);
                // Each position gets its shift plans, its two-factor data and then the position
                // itself removed; an employee with no positions skips the loop.
                foreach (var empPositionCargo in empCargo.AllPositions)
                {
                    //Delete all (if any) shiftplans for all positions of the employee.
                    var dataObj = _shiftPlanService.GetEmployeeShiftPlans(empPositionCargo.PositionId, t);
                    // All shift plans returned for the position are deleted together by passing
                    // the dictionary's values as one list.
                    _shiftPlanService.DeleteEmployeeShiftPlans(dataObj.Values.ToList(), t);

                    twoFactorDbService.DeleteTwoFactorAuthDataForPositionOrUser(empPositionCargo.PositionId, null, t);
                    _ansattService.DeleteEmployeePosition(empPositionCargo.PositionId, true, t);
                }

                var jobDbService = new JobbService();
                jobDbService.RemoveAllJobResponsibilitiesForEmployeeId(employeeId, t);

                _sikkerhetService.SlettPassordInfo(empCargo.EmployeeId, t);

                _ansattService.SlettAnsattFritekst(empCargo.EmployeeId, t);

                _oppsettService.DeleteAllEmployeeStatusData(employeeId, t);

                // The user rows' employee reference is replaced with long.MinValue instead of
                // deleting those rows.
                _ansattService.ChangeEmployeeIdInBruker(employeeId, long.MinValue, t);

                // Departments managed by this employee get int.MinValue as their manager id
                // instead of being removed.
                _ansattService.ChangeManagerIdInDepartments(employeeId, int.MinValue, t);

                _employeeChildrenService.DeleteEmployeeChildren(employeeId, t);

                _employeeHistoryService.DeleteEmployeeHistoryByEmployeeId(employeeId, t);

                _sickLeaveService.DeleteIncidentAndDeadlinesByEmployee(employeeId, t);

                _amlService.DeleteAllAmlCalculatedSums(employeeId, t);

                _ansattService.DeleteEmployeeAmlSetups(employeeId, t);

                // Settings are keyed by username here rather than by employee id, which is why the
                // cargo loaded earlier is needed.
                _configurationDbService.DeleteAllSettingsForUsername(empCargo.Username, t);

                contingencyService.DeleteContingencyDataRelatedToEmployee(employeeId, t);

                // Calls this class's own overload with the shared t, so this update commits or
                // aborts along with the rest of the deletion.
                SetEmployeeIdToNullForUserFromEmployeeManagerIdList(employeeId, t);

                _notifDb.DeleteEmployeeNotif(employeeId, t);

                _amlViolationsHandlingService.DeleteAmlViolationsHandlingForEmployee(employeeId, t);

                _absenceWarningService.DeleteAbsenceWarningOutputListForEmployee(employeeId, t);

                _menuService.DeleteUserLastSetFavourites(new FavouriteUser
                {
                    EmployeeId = employeeId
                }, t);

                _menuService.DeleteAllFavouritesForItem(new FavouriteItem
                {
                    EmployeeId = employeeId
                }, t);

                // User settings are deleted by employee id, with null passed for the second
                // argument.
                _db.DeleteUserSettings(employeeId, null, t);

                var webPushService = new WebPushService();
                webPushService.DeleteAllWebPushRegistrationsForEmployee(employeeId, t);

                var notificationService = new NotificationService();
                // Sender references to this employee are replaced before the employee's own
                // notifications are purged; the purge takes a one-element collection holding the
                // id.
                notificationService.ReplaceNotificationSenderEmployeeIdWithResigned(employeeId, t);
                notificationService.PurgeAllNotificationsForEmployee([employeeId], t);

                var skillSetService = new SkillSetService();
                skillSetService.DeleteSkillAssignmentsForEmployee(employeeId, t);

                // Existing audit entries for the employee are purged here, before the new
                // EmployeeDeleted entry is saved at the end, so that entry is not removed by this
                // purge.
                auditDb.DeleteAllLogEntriesForEmployee(employeeId, t);

                _absenceService.DeleteHistoricalSelfDeclaredAbsences(employeeId, t);
                _vacationTransferRequestSqlDb.DeleteVacationTransferRequest(employeeId, t);

                var worksScheduleService = new WorkScheduleRowStateService();
                // Work schedule row states are removed by employee id, with null passed for the
                // first argument.
                worksScheduleService.DeleteRowStatesForUser(null, employeeId, t);

                // The employee row is deleted only after all the dependent data above has been
                // removed.
                _db.DeleteEmployee(empCargo.EmployeeId, t);

                // The external id and names come from the cargo loaded before deletion; once the
                // row is gone, this audit entry is the remaining record of who was deleted.
                var auditData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
                {
                    {
                        AuditLogDataKey.ExternalEmployeeId, new List<AuditLogCargoData>
                        {
                            AuditLogCargoDataRaw.FromObject(empCargo.ExternalEmployeeId, null)
                        }
                    },
                    {
                        AuditLogDataKey.FirstName, new List<AuditLogCargoData>
                        {
                            AuditLogCargoDataRaw.FromObject(empCargo.FirstName, null)
                        }
                    },
                    {
                        AuditLogDataKey.LastName, new List<AuditLogCargoData>
                        {
                            AuditLogCargoDataRaw.FromObject(empCargo.LastName, null)
                        }
                    }
                };

                // The entry uses the EmployeeDeleted identity and event type and carries the three
                // data keys built above.
                var auditCargo = AuditLogService.CreateAuditLogEntry(
                    AuditIdentity.FromEmployeeDeleted(), AuditEventType.EmployeeDeleted, auditData);

                // Saved on the same t, so the audit entry is committed or aborted together with
                // the deletion.
                auditDb.SaveNewLogEntry(auditCargo, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

                if (transaction == null)
                    t.Abort();
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // Reached only when every deletion step and the audit save succeeded.
            Log.TraceExit();
        }

        /// <summary>
        /// Gets an employeeCargo from a map based on their positionId or gets it from the database if it is not preset. 
        /// This is used so that we don't create multiple cargos for the same employee.
        /// </summary>
        public EmployeeCargo GetEmployeeCargoFromDictionaryByPositionIdOrAddIfNotExisting(long positionId, Dictionary<int, EmployeeCargo> employeeCargoMap)
        {
            // The map is keyed by employee id and is changed in place, so repeated calls with the
            // same map reuse cargos that were already loaded.
            return GetEmployeeCargoFromDictionaryByPositionIdOrAddIfNotExisting(positionId, employeeCargoMap, null);
        }

        /// <summary>
        /// @ancestor
        /// </summary>
        internal EmployeeCargo GetEmployeeCargoFromDictionaryByPositionIdOrAddIfNotExisting(long positionId, Dictionary<int, EmployeeCargo> employeeCargoMap, ITransactionHelper transaction)
        {
            // Looks for a cached employee that owns positionId and loads one only on a miss. For
            // example, with a map holding employee 7 with positions 100 and 101, position 101
            // returns employee 7 without a data call, while position 200 loads the owning
            // employee, adds it under its employee id and returns it.
            Log.TraceEntry(positionId, employeeCargoMap, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The lookup scans every cached employee's positions, so its cost grows with the
                // total number of cached positions.
                if (!employeeCargoMap.Any(x => x.Value.AllPositions.Any(y => y.PositionId == positionId)))
                {
                    Log.Debug($"Positions {positionId} data not found in map with count {employeeCargoMap.Count}, adding now");
                    var addToCargoMap = GetEmployeeByPositionId(positionId, t);

                    // Dictionary.Add throws if the employee id is already a key, which happens
                    // when the employee is cached but its cargo lacks this position; the catch
                    // then aborts an owned transaction and rethrows.
                    employeeCargoMap.Add(addToCargoMap.EmployeeId, addToCargoMap);
                }

                // First throws if the loaded employee's AllPositions still does not contain
                // positionId.
                var res = employeeCargoMap
                    .First(x => x.Value.AllPositions.Any(y => y.PositionId == positionId))
                    .Value;

                Log.TraceExit(res);
                return res;
            }
            catch (Exception exc)
            {
                // The position id is included in the log message so a failure can be traced to the
                // requested position.
                Log.TraceCatch($"Failure fetching employee posId {positionId} from map", exc);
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
        /// Will set all matching rows  employeeId to null.
        /// </summary>
        public void SetEmployeeIdToNullForUserFromEmployeeManagerIdList(int employeeId)
        {
            // Runs the update in its own transaction by passing null.
            SetEmployeeIdToNullForUserFromEmployeeManagerIdList(employeeId, null);
        }

        /// <summary>
        /// @ancestor
        /// </summary>
        internal void SetEmployeeIdToNullForUserFromEmployeeManagerIdList(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The matching rows are updated entirely in the data layer; DeleteEmployee also
                // calls this overload with its shared transaction.
                _db.SetEmployeeIdToNullForUserFromEmployeeManagerIdList(employeeId, t);
                Log.TraceExit();
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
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
        /// Method returns employee notifications cargos that apply to current employee rolecategories or have
        /// been directed at the current user specifically. Date interval can be zero times to work as a fetch data since given
        /// date method. Start date is inclusive , end date is exclusive.
        /// </summary>
        /// <param name="notificationType">Type of notification that is sent.</param>
        /// <returns>The employeable notification cargos.</returns>

        public List<NotificationCargo> ListEmployeeNotifications(string notificationType, DateTime startDate, DateTime endDate, List<int> validDepartments)
        {
            // Runs the query in its own transaction by passing null.
            return ListEmployeeNotifications(notificationType, startDate, endDate, validDepartments, null);
        }

        /// <summary>
        /// @ancestor
        /// </summary>
        internal List<NotificationCargo> ListEmployeeNotifications(string notificationType, DateTime startDate, DateTime endDate, List<int> validDepartments, ITransactionHelper transaction)
        {
            Log.TraceEntry(notificationType, startDate, endDate, validDepartments, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            List<NotificationCargo> result;

            try
            {
                //Lets make a date range list and not need to rewrite much code.
                var dateRangeList = new List<DateTimeInterval>
                {
                    new(startDate, endDate)
                };

                // Start and end dates reach the data layer only through the one interval; how
                // their bounds are treated is decided there.
                result = _notifDb.ListEmployeeNotificationCargosForDateList(notificationType, dateRangeList, validDepartments, false, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }


        /// <summary>
        /// Hämta inställningarna för notifkationer
        /// </summary>
        /// <returns>EmployeeNotificationCargo</returns>
        public List<EmployeeNotificationCargo> ListNotificationSettingsForEmployee(int employeeId)
        {
            // Runs the lookup in its own transaction by passing null.
            return ListNotificationSettingsForEmployee(employeeId, null);
        }

        /// <summary>
        /// @ancestor
        /// </summary>
        [Log]
        internal List<EmployeeNotificationCargo> ListNotificationSettingsForEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // This makes the same data call as ListEmployeeNotificationsForEmployee, so both
                // methods return the same data for the same employee id.
                var result = _notifDb.ListEmployeeNotificationsForEmployee(employeeId, t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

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
        /// Method returns employee notifications cargos that apply to current employee rolecategories or have
        /// been directed at the current user specifically. Use method with date interval.
        /// </summary>
        /// <param name="notificationType">Type of notification that is sent.</param>
        /// <returns>List of NotificationCargoListForDate</returns>
        public List<NotificationCargoListForDate> ListEmployeeNotificationsForDateList(string notificationType, List<DateTimeInterval> dateIntervalList, List<int> validDepartments)
        {
            // Runs the query in its own transaction by passing null.
            return ListEmployeeNotificationsForDateList(notificationType, dateIntervalList, validDepartments, null);
        }


        /// <summary>
        /// @ancestor
        /// </summary>
        internal List<NotificationCargoListForDate> ListEmployeeNotificationsForDateList(string notificationType, List<DateTimeInterval> dateIntervalList, List<int> validDepartments, ITransactionHelper transaction)
        {
            Log.TraceEntry(notificationType, dateIntervalList, validDepartments, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            List<NotificationCargoListForDate> notifCargoForDteList;

            try
            {
                // The boolean passed here is true, and the raw cargos are then filtered and
                // grouped per interval.
                var notifCargoList = _notifDb.ListEmployeeNotificationCargosForDateList(notificationType, dateIntervalList, validDepartments, true, t);

                // Filtering runs inside the try block, so an exception from filtering also aborts
                // an owned transaction.
                notifCargoForDteList = FilterEmployeeNotificationCargosByDateRequirements(
                    dateIntervalList, notifCargoList);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);

                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(notifCargoForDteList);
            return notifCargoForDteList;
        }

        /// <summary>
        /// Needed in servicemethods that acquire the notifications for notification over date (first one is when the factory fetches notifications).
        /// Will filter out the notifications that are not being within the given dateinterval and/or passed the days to get msg for calculated within the constructor for EmployeeNotificationCargo.
        /// </summary>
        private List<NotificationCargoListForDate> FilterEmployeeNotificationCargosByDateRequirements(List<DateTimeInterval> dateIntervalList, List<NotificationCargo> notifCargoList)
        {
            // Today is read once, so every interval is measured against the same day even if the
            // loop runs past midnight.
            var today = DateTime.Today;

            var notifForDateCargoList = new List<NotificationCargoListForDate>();
            foreach (var nCargo in notifCargoList)
            {
                // Every cargo is checked against every interval. A cargo is skipped for an
                // interval when its position starts after the interval's start day.
                foreach (var dateInterval in dateIntervalList)
                {
                    //First, check the employee have worked on the calendar day we are checking the requirements for.
                    if (nCargo.PositionStartDate.Date > dateInterval.Start.Date)
                        continue;

                    // An end date equal to the WINTID1900 minimum counts as an open-ended
                    // position; any other end date must be on or after the interval's end day. In
                    // the next check, with DaysToGetMsgsFor 3, an interval ending 2 days after
                    // today is kept (2 < 3), while one ending 3 days after today is skipped (3 >=
                    // 3). Intervals ending today or earlier, and a DaysToGetMsgsFor of 0 or less,
                    // are not filtered by that check.
                    if (nCargo.PositionEndDate.Date != PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900() && nCargo.PositionEndDate.Date < dateInterval.End.Date)
                        continue;

                    //Check if the notification should be filtered out for DaysToGetMsgsFor.
                    if (nCargo.DaysToGetMsgsFor > 0 && dateInterval.End.Date > today)
                    {
                        //If today plus DaysToGetMsgsFor < then the employeable shiftplan date we shall not get its notifications.
                        if (((int)(dateInterval.End.Date - today.Date).TotalDays) >= nCargo.DaysToGetMsgsFor)
                            continue;
                    }

                    // Groups are matched by start day only, so two intervals sharing a start day
                    // share the group whose FromDate and ToDate came from the first of them.
                    // Inside an existing group, a cargo is added only if no cargo with the same
                    // PositionId is there yet, so the first cargo seen for a position on that day
                    // wins.
                    var doesDateCargoListExist = notifForDateCargoList.FirstOrDefault(x => x.FromDate.Date == dateInterval.Start.Date);

                    //If it does not exist, add it to a new list and to the notifForDateCargoList
                    if (doesDateCargoListExist == null)
                    {
                        // A new group starts with the current cargo as its only entry and copies
                        // the full interval bounds, not just the days.
                        var outNotifForDateCargo = new NotificationCargoListForDate
                        {
                            FromDate = dateInterval.Start,
                            ToDate = dateInterval.End,
                            NotificationCargos = new List<NotificationCargo>
                            {
                                nCargo
                            },
                        };

                        // Groups are appended in the order their start days first occur, in the
                        // cargo-then-interval loop order.
                        notifForDateCargoList.Add(outNotifForDateCargo);
                    }
                    else
                    {
                        //First check if a notification of this position for this date already exists in the list. Maximum of one item per positionId per employeeId per day should exist.
                        if (doesDateCargoListExist.NotificationCargos.FirstOrDefault(x => x.PositionId == nCargo.PositionId) == null)
                            notifForDateCargoList.First(x => x.FromDate.Date == dateInterval.Start.Date).NotificationCargos.Add(nCargo);
                    }
                }
            }

            // Intervals for which no cargo passes the checks produce no group, and an empty cargo
            // or interval list gives an empty result.
            return notifForDateCargoList;
        }

        /// <summary>
        /// Method returns employee notification for employee by employee id.
        /// </summary>
        public List<EmployeeNotificationCargo> ListEmployeeNotificationsForEmployee(int employeeId)
        {
            // Runs the lookup in its own transaction by passing null.
            return ListEmployeeNotificationsForEmployee(employeeId, null);
        }

        /// <summary>
        /// @ancestor
        /// </summary>
        internal List<EmployeeNotificationCargo> ListEmployeeNotificationsForEmployee(int employeeId, ITransactionHelper transaction)
        {
            // Only the transaction is passed to entry tracing; the employee id is not logged here.
            Log.TraceEntry(new { transaction });
            var t = DataHelper.GetTransactionObject(transaction);

            List<EmployeeNotificationCargo> result;

            try
            {
                // The result is assigned inside the try block and logged after the finally block,
                // so it is logged only on success.
                result = _notifDb.ListEmployeeNotificationsForEmployee(employeeId, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        public  List<ResignedEmployeeCargo> ListResignedEmployeeWithAllPositionsByEmployeeId(int employeeId)
        {
            // Runs the lookup in its own transaction by passing null.
            return ListResignedEmployeeWithAllPositionsByEmployeeId(employeeId, null);
        }

        /// <summary>
        /// @ancestor
        /// </summary>
        internal List<ResignedEmployeeCargo> ListResignedEmployeeWithAllPositionsByEmployeeId(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);

            List<ResignedEmployeeCargo> result;

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A new EmployeeSqlDb instance is used here instead of the _db field, with the
                // same transaction t.
                result = new EmployeeSqlDb().ListResignedEmployeeWithAllPositionsByEmployeeId(employeeId, t);
            }
            catch (Exception exc)
            {
                Log.TraceCatch(exc);
                if (transaction == null)
                    t.Abort();
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }
    }
