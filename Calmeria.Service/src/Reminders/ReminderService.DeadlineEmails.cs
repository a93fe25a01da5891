/*
 * Builds deadline reminder emails for employees and managers, sends them, and produces in-app
 * deadline notifications for managers. Each public method forwards a null transaction to an
 * internal overload. That overload gets a transaction object from DataHelper, and only when it
 * created the object does it abort on failure and finalize it afterwards; a caller's transaction
 * is left to the caller. The send methods first call the matching list method inside the same
 * transaction, then pass each reminder to the email notifier. They keep only the reminders whose
 * send did not throw, and log and skip the ones that did. Dates come from Now, so a time given to
 * the constructor fixes "today" for every calculation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Assignments;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Cargo.Notifications;
using Calmeria.Cargo.Reminders;
using Calmeria.Cargo.Services;
using Calmeria.DataAccess.Reminders;
using Calmeria.Service.EmailNotifier;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Registrering;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Reminders
{
    public partial class ReminderService : AbstractService
    {
        /// <summary>
        /// Optional fixed clock set by the constructor; while it is null, Now falls back to the
        /// system clock.
        /// </summary>
        private readonly DateTime? _providedDateTime;
        private readonly IEmailNotifierManager _emailNotifier;
        /// <summary>
        /// Every calculation shown here takes Now.Date, so only the date part of a provided time
        /// changes any result.
        /// </summary>
        private DateTime Now => _providedDateTime ?? DateTime.Now;

        /// <summary>
        /// Returns the injected notifier if there is one, otherwise a new EmailNotifierManager on
        /// every call. The send methods call this once per run and reuse the instance for all their
        /// emails.
        /// </summary>
        private IEmailNotifierManager GetEmailNotifier()
        {
            return _emailNotifier ?? new EmailNotifierManager();
        }
        // same as current max deadline offset in the past
        public const int NumberOfDaysToLookInPastForWageGroupChanges = 30;
        // same as current max reminder offset before a reminder deadline
        public const int MaxNrOfDaysBetweenReminderAndDeadline = 30;
        public const int MaxNrOfDaysRemindersCanExist = 100;

        /// <summary>
        /// These collaborators are created with their default constructors for each ReminderService
        /// instance and cannot be replaced from outside, unlike the clock and the email notifier.
        /// </summary>
        private readonly ReminderSqlDB _sqlDb = new ReminderSqlDB();
        private readonly OppsettService _oppsettService = new OppsettService();
        private readonly Service.Ansatt.EmployeeService _employeeService = new Service.Ansatt.EmployeeService();
        private readonly Service.Ansatt.AnsattService _ansattService = new Service.Ansatt.AnsattService();
        private readonly PeriodService _periodService = new PeriodService();
        private readonly RegistreringService _registreringService = new RegistreringService();
        private readonly Service.Assignments.AssignmentsService _assignmentsService = new Service.Assignments.AssignmentsService();

        /// <summary>
        /// Both arguments are optional. Omitting them gives the system clock and a notifier created
        /// on demand by GetEmailNotifier.
        /// </summary>
        public ReminderService(DateTime? currentDateTime = null, IEmailNotifierManager emailNotifier = null)
        {
            Log.TraceEntry();

            _providedDateTime = currentDateTime;
            if (emailNotifier != null)
            {
                _emailNotifier = emailNotifier;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Passing null globals makes the internal overload load all wage group assignments and
        /// wage groups itself. Passing a null transaction makes it own its transaction.
        /// </summary>
        public EmployeeDeadlineNotifsHelper CalculateFilteredPositionsFromAssignedWageGroupsAndDeadlines(List<long> positionIds, DateTime today)
        {
            return CalculateFilteredPositionsFromAssignedWageGroupsAndDeadlines(positionIds, today, null, null);
        }

        /// <summary>
        /// Returns EmployeeMap, filled through the out argument, and PositionDeadlineSetupsMap,
        /// which maps position id to the distinct deadline setup ids of the wage groups in that
        /// position's last date interval. Example: position 7 has wage groups 3 and 5, group 3 has
        /// setups 10 and 11, and group 5 has none. Group 5 is dropped and the map becomes {7: {10,
        /// 11}}. If neither group had setups, position 7 would not appear at all.
        /// </summary>
        internal EmployeeDeadlineNotifsHelper CalculateFilteredPositionsFromAssignedWageGroupsAndDeadlines(List<long> positionIds, DateTime today, EmailingGlobalDataHolder globals, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {positionIds, today, transaction, globals});

            // With a null transaction a new transaction object is created here, and this method
            // becomes responsible for aborting and finalizing it.
            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                var result = new EmployeeDeadlineNotifsHelper
                {
                    EmployeeMap = new Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>>(),
                    PositionDeadlineSetupsMap = new Dictionary<long, HashSet<int>>()
                };

                List<PositionWageGroupInfo> positionsWageGroups = new List<PositionWageGroupInfo>();

                // The out argument replaces the EmployeeMap set in the initializer. On the early
                // return PositionDeadlineSetupsMap stays the empty dictionary from the
                // initializer.
                var idsToUse = ListPositionIdsToFetchWageGroupsFor(positionIds, today, transObj, globals, out result.EmployeeMap);
                if (idsToUse.IsNullOrEmpty())
                {
                    Log.TraceExit(result);
                    return result;
                }

                // fetching assigned wage groups for all positions, no matter if the position got used to fetch employees. that's because the correlation id comes from the employees
                var allWageGroups = globals != null ? globals.WageGroupAssignmentMap : _ansattService.ListAllPositionsWageGroups(transObj);
                // note that this includes everything, removal of unused ones later on (not passing a list of ids, we need all positions).
                var wageGroupMap = globals != null ? globals.WageGroupMap : GrunndataService.ListLonnsgruppeCargoListe(transObj).Values.ToDictionary(x => x.LonnsgruppeNr, x => x);

                // For each position only the wage groups of its last date interval relative to
                // today are collected, checked against the full wageGroupMap.
                foreach (var positionId in idsToUse)
                {
                    var positionWageGroups = ListPositionWageGroupsForLastDateInterval(allWageGroups, positionId, today, wageGroupMap);
                    positionsWageGroups.AddRange(positionWageGroups);
                }


                // When no position has any wage group, the result keeps the employee map and an
                // empty deadline map.
                if (positionsWageGroups.Count == 0)
                {
                    return result;
                }

                // Distinct ids of the wage groups that the collected positions actually reference.
                // They are used to prune wageGroupMap down to groups that are both used and have
                // deadline setups.
                var usedWageGroupIds = new HashSet<int>(positionsWageGroups.SelectMany(x => x.WageGroups.Select(y => y.WageGroupId)).Distinct());
                // yes, overritten local variable here. can't mark a method argument as read-only, could do `ReadOnlyDictionary` but then don't test TryGetValue
                wageGroupMap = wageGroupMap.Values.Where(x => !x.DeadlineSetups.IsNullOrEmpty() && usedWageGroupIds.Contains(x.LonnsgruppeNr)).ToDictionary(x => x.LonnsgruppeNr, x => x);
                // Each position keeps only the wage groups still present in the pruned map, which
                // means only the groups with at least one deadline setup.
                foreach (var positionWageGroup in positionsWageGroups)
                {
                    // it's imposible for the wage group to be missing, since we're using it as main filter
                    positionWageGroup.WageGroups = positionWageGroup.WageGroups.Where(x => wageGroupMap.ContainsKey(x.WageGroupId)).ToList();
                }
                // remove position themselves in case it has empty list
                positionsWageGroups = positionsWageGroups.Where(x => x.WageGroups.Count > 0).ToList();
                // setup a map so positions get most of their relevant info in O(1). use hashet to avoid multiples issues. note that we don't include positions without deadlines
                result.PositionDeadlineSetupsMap = new Dictionary<long, HashSet<int>>();
                // Dictionary.Add throws on a repeated key, so this loop relies on each position id
                // appearing once in positionsWageGroups.
                foreach (var position in positionsWageGroups)
                {
                    // Takes the union of the deadline setup ids over the position's remaining wage
                    // groups. The HashSet collapses a setup shared by several groups into one
                    // entry.
                    result.PositionDeadlineSetupsMap.Add(position.PositionId, new HashSet<int>(position.WageGroups.SelectMany(x => x.DeadlineSetupIds).Distinct()));
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception err)
            {
                Log.TraceCatch("Failure calculating filtered positions from assigned wage group-deadline setup combos", err);
                // Abort only a transaction this method created; a caller's transaction is left for
                // the caller to handle.
                if (transaction == null)
                {
                    transObj.Abort();
                }
                // Rethrows with the original stack after logging and any abort, so callers still
                // see the failure.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Public entry point that runs in its own transaction.
        /// </summary>
        public List<NotificationCargo<DeadlineReminderData>> ListDeadlineNotificationsForManager(string managerId, string redirectUrl)
        {
            return ListDeadlineNotificationsForManager(managerId, redirectUrl, null);
        }

        internal List<NotificationCargo<DeadlineReminderData>> ListDeadlineNotificationsForManager(string managerId, string redirectUrl, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { managerId, redirectUrl, transaction });

            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                var result = new List<NotificationCargo<DeadlineReminderData>>();

                // Positions reached through the departments assigned to this manager. With none,
                // an empty list is returned without looking up any deadlines.
                var positionIds = _assignmentsService.ListPositionIdsAssignedByDepartmentsForBruker(managerId, transObj);
                if (positionIds.Count == 0)
                {
                    Log.TraceExit(result);
                    return result;
                }

                // Only manager approval deadlines become in-app notifications for managers.
                result = ListPositionsDeadlineNotificationsToday(positionIds, redirectUrl, DeadlineType.ManagerApproval, transObj);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception err)
            {
                Log.TraceCatch("Failure listing deadline notifs for mgr", err);
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Public entry point that runs in its own transaction.
        /// </summary>
        public List<NotificationCargo<DeadlineReminderData>> ListPositionsDeadlineNotificationsToday(List<long> positionIds, string redirectUrl, DeadlineType deadlineType)
        {
            return ListPositionsDeadlineNotificationsToday(positionIds, redirectUrl, deadlineType, null);
        }

        /// <summary>
        /// Fetches the deadline reminders of the given type for these positions for today, then
        /// turns them into notification cargo that carries redirectUrl.
        /// </summary>
        internal List<NotificationCargo<DeadlineReminderData>> ListPositionsDeadlineNotificationsToday(List<long> positionIds, string redirectUrl, DeadlineType deadlineType, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, redirectUrl, deadlineType, transaction });

            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                // No shared globals are passed here, unlike the email paths, so this call works
                // only from the positions and transObj.
                var deadlines = ListFilteredDeadlineRemindersToSend(positionIds, deadlineType, transObj, false, true, null);
                var result = ParseEmployeeNotificationsFromDeadlines(deadlines, redirectUrl);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception err)
            {
                Log.TraceCatch("Failure fetching positions deadline notifs for today", err);
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Public entry point that runs in its own transaction.
        /// </summary>
        public Dictionary<long, List<DeadlineReminderData>> SendEmployeeDeadlineEmails()
        {
            return SendEmployeeDeadlineEmails(null);
        }

        /// <summary>
        /// Returns the sent reminders grouped by position id. Example: position 4 has two reminders
        /// and the second send throws, so the result is {4: [first]}. If both sends throw, key 4 is
        /// absent.
        /// </summary>
        internal Dictionary<long, List<DeadlineReminderData>> SendEmployeeDeadlineEmails(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                var emailNotifier = GetEmailNotifier();
                // Built in the same transaction. Each value carries the employee's Email and that
                // employee's reminders grouped by position id.
                var map = ListDeadlineEmailRemindersForAllEmployees(transObj);
                if (map.Count == 0)
                {
                    return new Dictionary<long, List<DeadlineReminderData>>();
                }

                var result = new Dictionary<long, List<DeadlineReminderData>>();
                foreach (var employeeReminders in map.Values)
                {
                    foreach (var positionReminders in employeeReminders.PositionReminders)
                    {
                        foreach (var reminder in positionReminders.Value)
                        {
                            // Each send has its own try, so one failed email neither stops the
                            // remaining sends nor reaches the outer catch that would abort the
                            // transaction.
                            try
                            {
                                emailNotifier.SendEmailForEmployeeDeadlineReminder(employeeReminders.Email, reminder.EmailData.Subject, reminder.EmailData.Content);
                                if (!result.TryGetValue(positionReminders.Key, out var dataList))
                                {
                                    dataList = new List<DeadlineReminderData>();
                                    result.Add(positionReminders.Key, dataList);
                                }

                                // The list is looked up again by key. It is the same list as
                                // dataList, so the reminder lands in the list just created or the
                                // one already stored.
                                result[positionReminders.Key].Add(reminder);
                            }
                            catch (Exception err)
                            {
                                Log.TraceCatch($"Failure sending email for position id {positionReminders.Key}", err);
                            }
                        }
                    }
                }

                // Each position's list is copied into a new list, so the returned dictionary does
                // not share lists with result.
                var sentReminders = result.ToDictionary(x => x.Key, x => x.Value.ToList());

                Log.TraceExit(sentReminders);
                return sentReminders;
            }
            catch (Exception err)
            {
                Log.TraceCatch("Failure sending employee deadline reminders and warnings", err);
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
        }


        /// <summary>
        /// Public entry point that runs in its own transaction.
        /// </summary>
        public Dictionary<string, BrukerEmailReminders> ListDeadlineEmailRemindersForAllManagers()
        {
            return ListDeadlineEmailRemindersForAllManagers(null);
        }

        /// <summary>
        /// Returns reminders keyed by BrukerId, holding only managers with at least one reminder.
        /// </summary>
        internal Dictionary<string, BrukerEmailReminders> ListDeadlineEmailRemindersForAllManagers(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Date only, so every manager is evaluated against the same day.
                var today = Now.Date;
                var managerInfos = ListBrukersForEmailReminders(transObj);
                if (managerInfos.IsNullOrEmpty())
                {
                    return new Dictionary<string, BrukerEmailReminders>();
                }

                // Globals are built once for the ManagerApproval type and extended with data for
                // the listed managers. All parallel iterations then read this single instance.
                var globals = CreateGlobalDataMappingForEmails(today, DeadlineType.ManagerApproval, transObj);
                ExtendDataHolderMappingForBrukerList(globals, managerInfos, transObj);
                // using concurrent since we're invoking parallelism
                var remindersConcurrentMap = new ConcurrentDictionary<string, BrukerEmailReminders>();
                // we can definitely parallelize this since all operations are sync by nature and path-independent.
                Parallel.ForEach(managerInfos, manager =>
                {
                    // HACK / WORKAROUND !!! threads as pooled by default, and there's no set language context. this mg came on HTML => pull it's lang. this is obviously incorrect if it came from API. unit tests fail for same reason
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(manager.LanguageCode);

                    // The culture set just above applies to the worker thread that runs this
                    // iteration. Any culture-dependent text produced during this call therefore
                    // follows this manager's LanguageCode.
                    var reminders = ListDeadlineEmailRemindersForManager(manager.BrukerId, globals, transObj);
                    // note that transaction can't be abort. better to not abort transactions in threading streams
                    if (reminders.Count == 0)
                    {
                        // Managers without reminders are left out of the result entirely.
                        return;
                    }

                    // If managerInfos held the same BrukerId twice, whichever iteration adds first
                    // is kept and the later TryAdd returns false.
                    remindersConcurrentMap.TryAdd(manager.BrukerId, new BrukerEmailReminders
                    {
                        BrukerId = manager.BrukerId,
                        Email = manager.Email,
                        Reminders = reminders,
                    });
                });

                // transform concurrent map into normal one
                var result = remindersConcurrentMap.ToDictionary(x => x.Key, x => x.Value);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception err)
            {
                Log.TraceCatch("Failure listing reminders map for sending deadline reminder emails to managers", err);
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Public entry point that runs in its own transaction.
        /// </summary>
        public Dictionary<string, List<DeadlineReminderData>> SendManagerDeadlineEmails()
        {
            return SendManagerDeadlineEmails(null);
        }

        /// <summary>
        /// Returns the sent reminders keyed by BrukerId. A manager whose sends all throw does not
        /// appear.
        /// </summary>
        internal Dictionary<string, List<DeadlineReminderData>> SendManagerDeadlineEmails(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                var emailNotifier = GetEmailNotifier();
                // Listing runs inside this method's transaction, so both steps share one
                // transaction object.
                var reminders = ListDeadlineEmailRemindersForAllManagers(transObj);
                if (reminders.Count == 0)
                {
                    return new Dictionary<string, List<DeadlineReminderData>>();
                }

                var result = new Dictionary<string, List<DeadlineReminderData>>();
                foreach (var brukerReminders in reminders)
                {
                    foreach (var reminder in brukerReminders.Value.Reminders)
                    {
                        // Each send has its own try, so a failed email is logged and the next
                        // reminder is still attempted.
                        try
                        {
                            emailNotifier.SendEmailForManagerDeadlineReminder(brukerReminders.Value.Email, reminder.EmailData.Subject, reminder.EmailData.Content);
                            if (!result.TryGetValue(brukerReminders.Key, out var dataList))
                            {
                                dataList = new List<DeadlineReminderData>();
                                result.Add(brukerReminders.Key, dataList);
                            }

                            result[brukerReminders.Key].Add(reminder);
                        }
                        catch (Exception err)
                        {
                            Log.TraceCatch("Failure sending email for bruker id " + brukerReminders.Key, err);
                        }
                    }
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception err)
            {
                Log.TraceCatch("Failure sending manager deadline emails", err);
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Public entry point that runs in its own transaction.
        /// </summary>
        public Dictionary<int, EmployeeEmailReminders> ListDeadlineEmailRemindersForAllEmployees()
        {
            return ListDeadlineEmailRemindersForAllEmployees(null);
        }

        /// <summary>
        /// Returns employee reminders keyed by int, collected from positions whose dates fall near
        /// today.
        /// </summary>
        internal Dictionary<int, EmployeeEmailReminders> ListDeadlineEmailRemindersForAllEmployees(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                var today = Now.Date;
                // The window runs from 30 days before today to 30 days after it. Example: with
                // today at day T, positions are searched between T-30 and T+30.
                var lookBackDate = today.AddDays(-NumberOfDaysToLookInPastForWageGroupChanges);
                var lookAheadDate = today.AddDays(MaxNrOfDaysBetweenReminderAndDeadline);
                // two steps for better optimization. somewhat complicated approach. FIRST SEARCH positions that match the date criterias. then do deeper search.
                var positions = ListPositionsForEmailRemindersInDateInterval(lookBackDate, lookAheadDate, transObj);
                // No position in the window means there is nothing to compute, and the deeper
                // search is skipped.
                if (positions.IsNullOrEmpty())
                {
                    return new Dictionary<int, EmployeeEmailReminders>();
                }

                // can use the same globals as mgr, no need to isolate these
                var globals = CreateGlobalDataMappingForEmails(today, DeadlineType.EmployeeApproval, transObj);
                // if we are sending in parallel mode, we need to guarantee we clone the memory
                // using `AsParallel` as it works better compared to parallel for each patterns, must assemble inside the output
                var employeeRemindersResult = GatherAllEmployeeEmailReminders(positions, globals, transObj);

                // The gathered per-employee reminders are turned into a plain dictionary that
                // callers such as SendEmployeeDeadlineEmails iterate.
                var result = ParseConcurrentEmployeeRemindersIntoMap(employeeRemindersResult);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception err)
            {
                Log.TraceCatch("Failure listing position map for sending deadline reminder emails", err);
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Public overload that passes a null transaction to the four-argument version.
        /// </summary>
        public DateTimeInterval CalculatePeriodInterval(PeriodTypeEnum periodType, PeriodSettingEnum periodSetting, DateTime dateInRelationTo)
        {
            return CalculatePeriodInterval(periodType, periodSetting, dateInRelationTo, null);
        }
    }
}
