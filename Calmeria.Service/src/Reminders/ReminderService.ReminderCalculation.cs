/*
 * Builds today's deadline reminders, as email and in-app notification entries, from deadline
 * setups, and also builds per-setup reminder overviews. ListDeadlineRemindersPerSetup narrows the
 * setups in two passes: first by the date window around today, then by whether any position still
 * has unapproved data. It then expands each remaining setup's types and dated deadlines into
 * reminders. Period data, named date intervals used in message text, comes either from a shared
 * globals holder or is loaded within the caller's transaction. The overview path reuses the same
 * filter and calculation for both approval types, with both channels enabled, then merges the
 * results.
 */
using Itenso.TimePeriod;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Cargo.Notifications;
using Calmeria.Cargo.Services;
using Calmeria.DataAccess.Reminders;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Konfigurasjon;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Reminders
{
    public partial class ReminderService : AbstractService
    {
        #region DeadlineReminder creation

        /// <summary>
        /// Returns an empty list when there are no setups, or when none survive the date filter; in
        /// both cases position data and calculated days are never loaded. When globals is given,
        /// its period data and calculated days are used and nothing is queried for them here. The
        /// position helper is still read in both cases.
        /// </summary>
        private List<DeadlineReminderData> ListDeadlineRemindersPerSetup(DeadlineType deadlineType, List<DeadlineSetupCargo> deadlineSetupsWithData, bool sendEmails, bool sendNotifications, Calmeria.Cargo.Services.EmployeeDeadlineNotifsHelper filteredPositionResults, EmailingGlobalDataHolder globals, ITransactionHelper t)
        {
            Log.TraceEntry(new object[] { deadlineType, deadlineSetupsWithData, sendEmails, sendNotifications, filteredPositionResults, globals, t });
            try
            {
                var reminderData = new List<DeadlineReminderData>();
                if (deadlineSetupsWithData.IsNullOrEmpty())
                {
                    Log.TraceExit(reminderData);
                    return reminderData;
                }

                // Only the date part is kept, so reminders are matched against deadline dates by
                // calendar day regardless of the time of the call.
                var currentDate = Now.Date;
                var periodDataMap = globals != null ? globals.PeriodDataMap : _sqlDb.ListPeriodDataForMatchingDeadlineSetupsUsingPeriods(deadlineType, t);

                var filteredDeadlinesAndInterval = CalculateFilteredDeadlinesAndPeriodInterval(deadlineSetupsWithData, deadlineType, currentDate, periodDataMap, sendEmails, sendNotifications);

                //If no dates match within the setup interval, end execution
                if (filteredDeadlinesAndInterval.FilteredSetups.Count == 0)
                {
                    Log.TraceExit(reminderData);
                    return reminderData;
                }

                // Calculated days are fetched only for the positions in the helper's setup map and
                // only for the FromDate–ToDate window from the date filter. This keeps the load
                // limited to the span the surviving setups cover.
                var allCalculatedDaysMap = globals != null ? globals.AllCalculatedDaysMap : GetAllCalculatedDays(filteredPositionResults.PositionDeadlineSetupsMap.Keys.ToList(), new DateTimeInterval(filteredDeadlinesAndInterval.FromDate, filteredDeadlinesAndInterval.ToDate), t);

                // Flattens the per-employee position maps into one map keyed by position, used by
                // the unapproved-data filter below.
                var positionsWithCorrelationIdAndEmpRolesMap = GetPositionsCargoMapFromEmployeeDeadlineNotifsHelper(filteredPositionResults);

                //Remove deadline setups from list where no positions has data that needs approval or is just too old
                filteredDeadlinesAndInterval.FilteredSetups = ListFilteredDeadlinesByHavingUnapprovedData(filteredDeadlinesAndInterval.FilteredSetups, filteredPositionResults, deadlineType, positionsWithCorrelationIdAndEmpRolesMap, allCalculatedDaysMap);

                // Reminders are built only from setups that passed both the date filter and the
                // unapproved-data filter.
                reminderData = CalculateDeadlineRemindersFromSetups(filteredDeadlinesAndInterval, currentDate, deadlineType, sendEmails, sendNotifications, periodDataMap);



                Log.TraceExit(reminderData);
                return reminderData;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed listing deadline reminders per setup", e);
                // The exception is logged and rethrown unchanged, so callers see the original
                // error and stack.
                throw;
            }
        }


        private Dictionary<long, PositionsCorrelationIdAndEmploymentDates> GetPositionsCargoMapFromEmployeeDeadlineNotifsHelper(EmployeeDeadlineNotifsHelper helper)
        {
            // ToDictionary throws if the same position key appears under more than one employee
            // entry, so each position is expected under a single employee.
            return helper.EmployeeMap.Values.SelectMany(x => x).ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// The filter helps remove setups with no daysData that should be reminded
        /// </summary>
        /// <param name="filterResult"></param>
        /// <param name="today"></param>
        /// <param name="deadlineType"></param>
        /// <param name="sendEmail"></param>
        /// <param name="sendNotification"></param>
        /// <param name="periodMapForMessages"></param>
        /// <returns></returns>
        private List<DeadlineReminderData> CalculateDeadlineRemindersFromSetups(Calmeria.Cargo.Services.FilteredDeadlinesAndIntervalResult filterResult, DateTime today, DeadlineType deadlineType, bool sendEmail, bool sendNotification, Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodMapForMessages)
        {
            Log.TraceEntry(new object[] { filterResult, today, deadlineType, sendEmail, sendNotification, periodMapForMessages });
            try
            {
                var reminderData = new List<DeadlineReminderData>();

                // Each deadline of each type of each setup is visited once. With both flags set,
                // email reminders are added before notification reminders, so one deadline can
                // yield entries for both channels.
                foreach (DeadlineSetupCargo setupCargo in filterResult.FilteredSetups)
                {
                    foreach (DeadlineSetupTypeCargo type in setupCargo.Types)
                    {
                        foreach (var deadline in type.Data)
                        {
                            if (sendEmail)
                            {
                                var data = ListRemindersForTypeAffectingTodayBySeverity(type, deadline, today, periodMapForMessages, DeadlineReminderType.Email);
                                reminderData.AddRange(data);
                            }
                            if (sendNotification)
                            {
                                var data = ListRemindersForTypeAffectingTodayBySeverity(type, deadline, today, periodMapForMessages, DeadlineReminderType.Notification);
                                reminderData.AddRange(data);
                            }
                        }
                    }
                }
                Log.TraceExit(reminderData);
                return reminderData;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure calculating deadline reminder data", e);
                throw;
            }
        }

        /// <summary>
        /// A Notification request yields one message text. Any other reminder type is handled as
        /// email and gets a separate subject and body, both built from the same message options.
        /// </summary>
        private DeadlineReminderData GetReminderDataForReminderType(DeadlineSetupTypeCargo type, DeadlineSetupDataCargo deadline, DeadlineNotifType notifType, Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodMapForMessages, DeadlineReminderType reminderType)
        {
            var messageOptions = new DeadlineCustomMessageOptions
            {
                ApprovalPeriod = deadline.PeriodInterval,
                DeadlineDate = deadline.SelectedDate,
                DeadlineType = type.DeadlineType,
                PeriodOptions = new DeadlineCustomMessagePeriodOptions(type.PeriodType, type.PeriodSetting, type.SetupId, periodMapForMessages)
            };

            // The category depends only on the notif type, not on the channel, so an email and a
            // notification for the same notif type share a category.
            var category = GetDeadlineReminderCategory(notifType);
            if (reminderType == DeadlineReminderType.Notification)
            {
                string message = GetDeadlineMessageForNotif(notifType, type, messageOptions);

                return DeadlineReminderData.ForNotif(deadline.SelectedDate, deadline.PeriodStartDate, deadline.PeriodEndDate, message, notifType, category);
            }
            else
            {
                string subject = GetDeadlineMessageForEmailSubject(notifType, type, messageOptions);
                string body = GetDeadlineMessageForEmailBody(notifType, type, messageOptions);

                return DeadlineReminderData.ForEmail(deadline.SelectedDate, deadline.PeriodStartDate, deadline.PeriodEndDate, body, subject, notifType, category);
            }
        }

        private List<DeadlineReminderData> ListRemindersForTypeAffectingTodayBySeverity(DeadlineSetupTypeCargo type, DeadlineSetupDataCargo deadline, DateTime today, Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodMapForMessages, DeadlineReminderType reminderType)
        {
            var reminders = new List<DeadlineReminderData>();

            //Get notifs that should be shown with descending order highest to lowest severity
            var orderedNotifsForReminderType = deadline.NotificationsOnDay.Where(x => reminderType == DeadlineReminderType.Notification ? x.SendNotif : x.SendEmail).OrderByDescending(x => x.NotificationType).ToList();

            // The loop returns every notif that appears today at the highest severity that has any
            // match today. Example with severities 2, 2, 1, 0: the first 2 does not fall on today
            // and the second 2 does, so typeToCompareUsing becomes 2. Reaching 1 then breaks,
            // giving one reminder. If neither 2 matches, the value stays -1 and the 1 is still
            // checked.
            int typeToCompareUsing = -1; //Initialzing at -1 so included notifs with 0 severity are included at all times if any notifs exist
            foreach (var notif in orderedNotifsForReminderType)
            {
                var currentSeverity = (int)notif.NotificationType;

                // Notifs of equal severity are not skipped, because the test is strictly less
                // than, so several same-severity notifs due today can all be added.
                if (currentSeverity < typeToCompareUsing) //Current notif has less severity than notif we previously added so we break the loop due to ordering
                {
                    break;
                }

                // Only a notif whose appearance dates for this deadline and channel include today
                // produces a reminder. Non-matching notifs leave the severity threshold unchanged.
                var dates = ListDatesNotifShouldAppearOn(deadline.SelectedDate, notif, reminderType);
                if (dates.Contains(today.Date))
                {
                    var notifData = GetReminderDataForReminderType(type, deadline, notif.NotificationType, periodMapForMessages, reminderType);
                    reminders.Add(notifData);
                    typeToCompareUsing = currentSeverity; //Set current type to comp as the one we need to surpass
                }
            }

            return reminders;
        }

        private NotificationCategory GetDeadlineReminderCategory(DeadlineNotifType notifType)
        {
            // Only a reminder before the deadline maps to the Info category, and every other notif
            // type is shown as Warning.
            return notifType == DeadlineNotifType.DaysBeforeDeadline ? NotificationCategory.Info : NotificationCategory.Warning;
        }

        /// <summary>
        /// Creates one notification per reminder, in input order. Each uses the reminder's notif
        /// category and content, the same redirect URL for all, and the reminder itself as payload.
        /// </summary>
        private List<NotificationCargo<DeadlineReminderData>> ParseEmployeeNotificationsFromDeadlines(List<DeadlineReminderData> deadlineRemindersToSend, string redirectUrl)
        {
            var notifs = new List<NotificationCargo<DeadlineReminderData>>();

            foreach (var deadlineReminder in deadlineRemindersToSend)
            {
                var notif = new NotificationCargo<DeadlineReminderData>(deadlineReminder.NotifData.Category, deadlineReminder.NotifData.Content, redirectUrl, deadlineReminder);
                notifs.Add(notif);
            }

            return notifs;
        }

        #endregion
        #region ReminderOverviews

        /// <summary>
        /// Employee and manager approval overviews are joined, and duplicates with the same deadline
        /// type and label are dropped. Of those, the first one in the concatenation is kept, so
        /// employee entries come before manager ones. The result is sorted by type, then date, then
        /// label.
        /// </summary>
        private List<ReminderOverview> ListReminderOverviewsTodayForAllDeadlineTypes(DeadlineSetupCargo setupCargo, DateTime today, Dictionary<DeadlineType, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap)
        {
            var reminderEconomy = ListReminderOverviewsForDeadlineType(DeadlineType.EmployeeApproval, setupCargo, today, periodDataMap);
            var reminderPayroll = ListReminderOverviewsForDeadlineType(DeadlineType.ManagerApproval, setupCargo, today, periodDataMap);

            var reminders = reminderEconomy.Concat(reminderPayroll).DistinctBy(x => new { x.DeadlineType, x.Label }).OrderBy(x => x.DeadlineType).ThenBy(x => x.Date).ThenBy(x => x.Label).ToList();

            return reminders;
        }

        /// <summary>
        /// Returns an empty list when the setup has no type for the requested deadline type.
        /// Otherwise the single setup is filtered and expanded with both email and notification
        /// enabled, so the overview can contain entries from both channels.
        /// </summary>
        private List<ReminderOverview> ListReminderOverviewsForDeadlineType(DeadlineType deadlineType, DeadlineSetupCargo setupCargo, DateTime today, Dictionary<DeadlineType, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap)
        {
            var reminders = new List<ReminderOverview>();

            var typeWithDeadlineType = setupCargo.Types.Find(x => x.DeadlineType == deadlineType);
            if (typeWithDeadlineType == null)
            {
                return reminders;
            }

            // The period data for this deadline type is re-keyed by the setup id, the int-keyed
            // form the filter and reminder calculation take. It is null when the map has no entry
            // for the type.
            var periodDataMapForDeadlineType = GetPeriodDataMapForDeadlineType(deadlineType, setupCargo.SetupId, periodDataMap);
            var filterResult = CalculateFilteredDeadlinesAndPeriodInterval(new List<DeadlineSetupCargo> { setupCargo }, deadlineType, today, periodDataMapForDeadlineType, true, true);
            var remindersCargo = CalculateDeadlineRemindersFromSetups(filterResult, today, deadlineType, true, true, periodDataMapForDeadlineType);

            reminders = ListReminderOverviewsFromReminderData(remindersCargo, deadlineType);

            return reminders;
        }

        #endregion

        /// <summary>
        /// The approval span as interval is "recalculated" with periods the deadline is placed within, to be used for frontend only
        /// </summary>
        /// <param name="setup"></param>
        /// <param name="periodDataMap"></param>
        private void RecalculateDeadlinePeriodIntervals(DeadlineSetupCargo setup, Dictionary<DeadlineType, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap)
        {
            // Mutates the setup in place: each data item of each type gets a span computed from
            // its selected date and that type's period settings.
            setup.Types.ForEach(x =>
            {
                // A type without an entry in the map passes null as its period list to
                // CalculatePeriodInterval.
                var allPeriodDataForType = periodDataMap.ContainsKey(x.DeadlineType) ? periodDataMap[x.DeadlineType].Select(y => y.Value).ToList() : null;
                x.Data.ForEach(y =>
                {
                    var approvalSpan = CalculatePeriodInterval(x.PeriodType, x.PeriodSetting, y.SelectedDate, allPeriodDataForType);
                    y.SetCalculatedPeriodStartEnd(approvalSpan);
                });
            });
        }

        /// <summary>
        /// Seperates the dictionary to only get periodData for a given deadlineType
        /// </summary>
        /// <param name="type"></param>
        /// <param name="setupId"></param>
        /// <param name="periodDataMap"></param>
        /// <returns></returns>
        private Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> GetPeriodDataMapForDeadlineType(DeadlineType type, int setupId, Dictionary<DeadlineType, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap)
        {
            // Returns null rather than an empty map when the type has no period data. Callers pass
            // this value straight on.
            List<KeyValuePair<string, DateTimeInterval>> periodDataForType;
            if (periodDataMap.TryGetValue(type, out periodDataForType))
            {
                return new Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> { { setupId, periodDataForType } };
            }
            return null;
        }

        /// <summary>
        /// Uses period service to list all periodTypes and their data for matching types in the given deadlineSetup.
        /// Needs deadlineSetup as an input to limit the data load
        /// </summary>
        /// <param name="setup"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        private Dictionary<DeadlineType, List<KeyValuePair<string, DateTimeInterval>>> GetPeriodDataMapForListingReminders(DeadlineSetupCargo setup, ITransactionHelper t)
        {
            // Only types whose period setting is not Ingen contribute. If there are none, an empty
            // map is returned without calling the period service.
            var periodDataMap = new Dictionary<DeadlineType, List<KeyValuePair<string, DateTimeInterval>>>();

            var typesWithPeriodSetting = setup.Types.Where(x => x.PeriodSetting != PeriodSettingEnum.Ingen).ToList();
            if (typesWithPeriodSetting.Count == 0)
            {
                return new Dictionary<DeadlineType, List<KeyValuePair<string, DateTimeInterval>>>();
            }

            // All periods are loaded once and filtered per type in memory, instead of one lookup
            // per type.
            var allPeriodData = _periodService.ListPeriods(t).Values.ToList();

            foreach (var type in typesWithPeriodSetting)
            {
                // A period belongs to a type when its period type equals the type's PeriodSetupId.
                var periodDataForType = allPeriodData.Where(x => x.PeriodeType == type.PeriodSetupId).ToList();

                foreach (var periodData in periodDataForType)
                {
                    // Keys are added lazily, so a type with no matching periods gets no entry,
                    // which later reads as null period data. Two types with the same deadline type
                    // append into one list. For example, three matching periods for the first and
                    // two for the second give five entries under that key.
                    if (!periodDataMap.ContainsKey(type.DeadlineType))
                    {
                        periodDataMap.Add(type.DeadlineType, new List<KeyValuePair<string, DateTimeInterval>>());
                    }
                    // Each entry pairs the period's name with its FraDato–TilDato interval. The
                    // name is the string later available for message text.
                    periodDataMap[type.DeadlineType].Add(new KeyValuePair<string, DateTimeInterval>(periodData.Navn, new DateTimeInterval(periodData.FraDato, periodData.TilDato)));
                }
            }
            return periodDataMap;
        }
    }
}
