/*
 * Works out which deadline setups should produce reminders today. For each setup type with the
 * requested deadline type, its data dates are matched against an interval computed from today.
 * Each matching date's notifications are grouped by type, ordered, and split into email and
 * regular copies according to the global and per-notification flags. In each list, the first copy
 * whose appearance dates include today is merged into a pruned output tree of setup, type, data
 * and notification, and the earliest period start and latest period end of the contributing dates
 * are returned. A separate filter keeps only the setup data whose periods are unapproved for the
 * positions that use that setup.
 */
using log4net;
using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;
using RestSharp;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Cargo.Services;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Email;
using Calmeria.Service.Konfigurasjon;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Reminders
{
    public partial class ReminderService : AbstractService
    {
        /// <summary>
        /// Checks matches based on notif type and days setting in notifs to
        /// determine which days the provided notif should appear on.
        /// </summary>
        /// <param name="reminderType">Repeating is not affected by reminder type,
        ///     but since describes simple reminders, we pretend this is a simple reminder</param>
        private HashSet<DateTime> ListDatesNotifShouldAppearOn(DateTime dateOfDeadline, DeadlineSetupNotifItem notif,
            DeadlineReminderType reminderType)
        {
            DateTime deadlineDate = dateOfDeadline;

            // Starts empty; a notification type not handled by the switch returns this empty set,
            // so it never matches any day.
            HashSet<DateTime> datesNotifShouldAppearOn = new HashSet<DateTime>();
            switch (notif.NotificationType)
            {
                // Reminder before deadline date
                case DeadlineNotifType.DaysBeforeDeadline:
                    // Notification dates are included in ranges
                    // 5 days before deadline, eg. [deadline - 5] to [deadline - 0]
                    if (reminderType == DeadlineReminderType.Email)
                    {
                        // Email reminders go out on a single day: with the deadline on the 10th
                        // and NrOfDays 3, only the 7th is returned.
                        DateTime notifDateForEmailFilter = deadlineDate.AddDays(-notif.NrOfDays);
                        datesNotifShouldAppearOn.Add(notifDateForEmailFilter);
                        break;
                    }
                    else
                    {
                        // Other reminders stay visible every day from the first notification day
                        // up to and including the deadline: deadline the 10th and NrOfDays 3 gives
                        // the 7th, 8th, 9th and 10th. A negative NrOfDays starts after the
                        // deadline and adds nothing.
                        for (DateTime dt = deadlineDate.AddDays(-notif.NrOfDays); dt <= deadlineDate; dt = dt.AddDays(1))
                        {
                            datesNotifShouldAppearOn.Add(dt);
                        }
                    }
                    break;

                // Reminder after deadline date
                case DeadlineNotifType.DaysAfterDeadline:
                    // Notification dates are included in ranges
                    // 5 days after deadline, eg. [deadline + 5] to [deadline + 100]
                    if (reminderType == DeadlineReminderType.Email)
                    {
                        // A single day after the deadline: deadline the 10th and NrOfDays 3 gives
                        // only the 13th.
                        DateTime notifDateForEmailFilter = deadlineDate.AddDays(notif.NrOfDays);
                        datesNotifShouldAppearOn.Add(notifDateForEmailFilter);
                        break;
                    }
                    else
                    {
                        // Stops 100 days after the deadline
                        for (DateTime dt = deadlineDate.AddDays(notif.NrOfDays), c = deadlineDate.AddDays(MaxNrOfDaysRemindersCanExist); dt <= c; dt = dt.AddDays(1))
                        {
                            // Each day from deadline plus NrOfDays to deadline plus
                            // MaxNrOfDaysRemindersCanExist is added, both ends included; if
                            // NrOfDays is larger than that limit the set stays empty.
                            datesNotifShouldAppearOn.Add(dt);
                        }
                    }
                    break;
                // Repeating already has dates, no reminder type can fix this
                case DeadlineNotifType.DaysAfterDeadlineRepeating:
                    // The set is replaced by the one built for repeating notifications, so
                    // reminderType has no effect on this case.
                    datesNotifShouldAppearOn = ListDatesRepeatingNotifAppearsOn(dateOfDeadline, notif);
                    break;
            }
            return datesNotifShouldAppearOn;
        }

        #region Notifications by deadline & unapproved data

        /// <summary>
        /// Builds a pruned copy of the setups that keeps only data entries whose PeriodInterval
        /// IsPeriodUnapprovedForDeadline reports as unapproved for the positions linked to the
        /// setup. Output setups and types are new objects, but the kept data entries are the same
        /// instances as in the input.
        /// </summary>
        private List<DeadlineSetupCargo> ListFilteredDeadlinesByHavingUnapprovedData(List<DeadlineSetupCargo> deadlineSetups, EmployeeDeadlineNotifsHelper helper, DeadlineType deadlineType, Dictionary<long, PositionsCorrelationIdAndEmploymentDates> positionsMap, Dictionary<long, Dictionary<DateTime, ApprovalStatusEnum>> allCalculatedDays)
        {
            List<DeadlineSetupCargo> filteredDeadlines = new List<DeadlineSetupCargo>();
            foreach (var setup in deadlineSetups)
            {
                // Reverse lookup of every position whose list of setup ids contains this setup;
                // when no position uses it, the unapproved check receives an empty list.
                List<long> positionsUsingSetup = helper.PositionDeadlineSetupsMap.Where(x => x.Value.Contains(setup.SetupId)).Select(x => x.Key).ToList();
                foreach (var typeCargo in setup.Types)
                {
                    List<DeadlineSetupDataCargo> matchingDates = typeCargo.Data.Where(dataCargo => IsPeriodUnapprovedForDeadline(dataCargo.PeriodInterval, positionsUsingSetup, positionsMap, allCalculatedDays, deadlineType)).ToList();
                    if (matchingDates.Count > 0)
                    {
                        // Setups and types are created only once a type has at least one
                        // unapproved date, so setups with nothing unapproved never reach the
                        // result.
                        var filteredSetup = filteredDeadlines.Find(x => x.SetupId == setup.SetupId);
                        if (filteredSetup == null)
                        {
                            filteredSetup = new DeadlineSetupCargo(setup.SetupId, setup.SetupName, new List<DeadlineSetupTypeCargo>());
                            filteredDeadlines.Add(filteredSetup);
                        }
                        var filteredType = filteredSetup.Types.Find(x => x.TypeId == typeCargo.TypeId);
                        if (filteredType == null)
                        {
                            filteredType = DeadlineSetupTypeCargo.CreateCargoCloneWithoutData(typeCargo);
                            filteredSetup.Types.Add(filteredType);
                        }
                        // Data is assigned, not appended: if one setup holds two types with the
                        // same TypeId, the later type's matches replace the earlier ones.
                        filteredType.Data = matchingDates;
                    }
                }
            }
            return filteredDeadlines;
        }
        #endregion

        #region Notifs in previous period

        /// <summary>
        /// Runs the per-type filter over every type whose DeadlineType equals deadlineType,
        /// collecting all matches into one shared output list.
        /// </summary>
        private List<DeadlineSetupCargo> FilterDeadlinesByNotificationDatesInCurrentPreviousPeriod(List<DeadlineSetupCargo> deadlineSetups, DateTime today, DeadlineType deadlineType, Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap,
            bool sendEmails, bool sendNotifs,
            out DateTime fromDate, out DateTime toDate)
        {
            // Sentinels: any real period start is at or below MaxValue and any end at or above
            // MinValue, so the first match replaces both. With no match at all, fromDate stays
            // MaxValue and toDate MinValue, leaving fromDate after toDate.
            fromDate = DateTime.MaxValue;
            toDate = DateTime.MinValue;
            List<DeadlineSetupCargo> filteredDeadlineSetups = new List<DeadlineSetupCargo>();

            foreach (var setup in deadlineSetups)
            {
                foreach (var typeCargo in setup.Types.Where(x => x.DeadlineType == deadlineType))
                {
                    // The running range is passed in and read back through the out parameters, so
                    // each type widens the range left by the types before it.
                    HandleFilteringDeadlineTypeCargoByNotificationDatesInCurrentPreviousPeriod(setup, typeCargo, today, periodDataMap, filteredDeadlineSetups, fromDate, toDate, sendEmails, sendNotifs,
                        out fromDate, out toDate);
                }
            }

            return filteredDeadlineSetups;
        }

        private void HandleFilteringDeadlineTypeCargoByNotificationDatesInCurrentPreviousPeriod(DeadlineSetupCargo setup, DeadlineSetupTypeCargo typeCargo, DateTime today, Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap,
            List<DeadlineSetupCargo> filteredDeadlineSetups, DateTime originalFromDate, DateTime originalToDate,
            bool sendEmails, bool sendNotifs,
            out DateTime fromDate, out DateTime toDate)
        {
            // The out parameters start as the incoming range so that the early return below hands
            // that range back unchanged.
            fromDate = originalFromDate;
            toDate = originalToDate;

            // Period intervals are only looked up for period types that have an entry in the map.
            // In every other case this is null, and the interval calculation must handle that.
            List<DateTimeInterval> allPeriodDateTimeIntervals = ListAllPeriodDateTimeIntervalsForSetupType(typeCargo, periodDataMap);

            DateTimeInterval matchInterval = CalculateMatchingIntervalForPeriodFromToday(today, typeCargo.PeriodType, allPeriodDateTimeIntervals);

            // By default we expect one match per period, but in type dates multiple dates can match the same interval
            List<DeadlineSetupDataCargo> matchingDates = typeCargo.Data.Where(dataCargo => DateTimeHelper.DateExistsInsideIntervalInclusive(matchInterval, dataCargo.SelectedDate)).ToList();
            // No data date inside the interval: nothing is added and the range is left as it was.
            if (matchingDates.Count == 0)
            {
                return;
            }

            // Find first matching notification per date during previous, and current period
            foreach (DeadlineSetupDataCargo dataArg in matchingDates)
            {
                // Only dates that yielded at least one notification widen the range; for example,
                // a running range of 1 Mar to 31 Mar and a matched date whose period is 1 Feb to
                // 28 Feb become 1 Feb to 31 Mar.
                if (AddedDeadlineDataCargoMatchForNotificationDatesInCurrentPreviousPeriod(setup, typeCargo, dataArg, today, filteredDeadlineSetups, sendEmails, sendNotifs))
                {
                    fromDate = GetUpdatedFromDate(dataArg.PeriodStartDate, fromDate);
                    toDate = GetUpdatedToDate(dataArg.PeriodEndDate, toDate);
                }
            }
        }
        /// <summary>
        /// Tries each notification-type group of the date separately and returns true when any
        /// group added a notification.
        /// </summary>
        private bool AddedDeadlineDataCargoMatchForNotificationDatesInCurrentPreviousPeriod(DeadlineSetupCargo setup, DeadlineSetupTypeCargo typeCargo, DeadlineSetupDataCargo dataCargo, DateTime today, List<DeadlineSetupCargo> filteredDeadlineSetups,
            bool sendEmails, bool sendNotifs)
        {
            bool someAdded = false;
            foreach (var group in dataCargo.NotificationsOnDay.GroupBy(x => x.NotificationType).ToList())
            {
                bool addedGroupMatch = AddedDeadlineSetupNotifGroupMatchesForNotificationDatesInCurrentPreviousPeriod(setup, typeCargo, dataCargo, group, today, filteredDeadlineSetups,
                    sendEmails, sendNotifs);
                // Don't break, more groups may match and be added in this date
                if (addedGroupMatch)
                {
                    someAdded = addedGroupMatch;
                }
            }
            return someAdded;
        }
        private bool AddedDeadlineSetupNotifGroupMatchesForNotificationDatesInCurrentPreviousPeriod(DeadlineSetupCargo setup, DeadlineSetupTypeCargo typeCargo, DeadlineSetupDataCargo dataCargo, IGrouping<DeadlineNotifType, DeadlineSetupNotifItem> notifGroup, DateTime today, List<DeadlineSetupCargo> filteredDeadlineSetups,
            bool sendEmails, bool sendNotifs)
        {
            // Sort so we try the closest notif first and break asap if we found a match
            var nextNotifsToTry = GetOrderedNotifsByNrOfDays(notifGroup);
            
            // Each notif may yield an email copy, a regular copy, both or neither, so the two
            // lists are matched independently.
            SplitNotifsToEmailsAndRegularNotifs(nextNotifsToTry, sendEmails, sendNotifs, out var nextEmailNotifsToTry, out var nextRegularNotifsToTry);
            
            // Try email notifs first
            var matchEmailNotifGroup = TryAddingNotificationsIfTheyAffectCurrentDate(setup, typeCargo, dataCargo, nextEmailNotifsToTry, DeadlineReminderType.Email, today, filteredDeadlineSetups);
            // Then try regular notifs in group
            var matchRegularNotifGroup = TryAddingNotificationsIfTheyAffectCurrentDate(setup, typeCargo, dataCargo, nextRegularNotifsToTry, DeadlineReminderType.Notification, today, filteredDeadlineSetups);

            // Both attempts have already run before this line, so one date can receive both an
            // email and a regular notification from the same group.
            return matchEmailNotifGroup || matchRegularNotifGroup;
        }
        /// <summary>
        /// Returns the intervals of the period data stored under the type's SetupId, in stored
        /// order; returns null for any other period type, a null map or a missing key.
        /// </summary>
        private List<DateTimeInterval> ListAllPeriodDateTimeIntervalsForSetupType(DeadlineSetupTypeCargo typeCargo, Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap)
        {
            List<DateTimeInterval> allPeriodDateTimeIntervals = null;
            if (typeCargo.PeriodType == PeriodTypeEnum.Period && periodDataMap != null && periodDataMap.ContainsKey(typeCargo.SetupId))
            {
                allPeriodDateTimeIntervals = periodDataMap[typeCargo.SetupId].Select(x => x.Value).ToList();
            }
            return allPeriodDateTimeIntervals;
        }
        
        /// <summary>
        /// Walks the notifs in the given order and adds only the first whose appearance dates
        /// include today, so each list adds at most one notification per date and group. Matching
        /// uses exact DateTime equality, and AddDays keeps the time part, so today must carry the
        /// same time of day as SelectedDate.
        /// </summary>
        private bool TryAddingNotificationsIfTheyAffectCurrentDate(DeadlineSetupCargo setup, DeadlineSetupTypeCargo typeCargo, DeadlineSetupDataCargo dataCargo, List<DeadlineSetupNotifItem> notifs, DeadlineReminderType reminderType, DateTime today, List<DeadlineSetupCargo> filteredDeadlineSetups)
        {
            bool foundMatch = false;
            foreach (var notif in notifs)
            {
                // Create a list of the remaining dates that the notification is active
                // If the date matches, return the notification
                HashSet<DateTime> remainingNotifDates = ListDatesNotifShouldAppearOn(dataCargo.SelectedDate, notif, reminderType);
                if (remainingNotifDates.Contains(today))
                {
                    foundMatch = true;
                    AddFilteredNotificationToList(filteredDeadlineSetups, setup, typeCargo, dataCargo, notif);
                    // Enough to add one match per notif
                    break;
                }
            }
            return foundMatch;
        }
        
        /// <summary>
        /// A notification goes to the email list only when both sendEmails and its SendEmail flag
        /// are set, and to the regular list only when both sendNotifs and SendNotif are set; both
        /// lists keep the input order.
        /// </summary>
        private void SplitNotifsToEmailsAndRegularNotifs(List<DeadlineSetupNotifItem> allNotifs,
            bool sendEmails, bool sendNotifs,
            out List<DeadlineSetupNotifItem> emailNotifs,
            out List<DeadlineSetupNotifItem> regularNotifs)
        {
            // Clone and handle type for each notif, the same notification for different types should still be possible
            // with flags that affect the two independently
            // Keep notification order together, will make sorting easier later
            emailNotifs = new List<DeadlineSetupNotifItem>();
            regularNotifs = new List<DeadlineSetupNotifItem>();
            foreach (var notif in allNotifs)
            {
                if (sendEmails && notif.SendEmail)
                {
                    DeadlineSetupNotifItem emailNotif = DeadlineSetupNotifItem.CreateEmailNotif(notif);
                    emailNotifs.Add(emailNotif);
                }
                if (sendNotifs && notif.SendNotif)
                {
                    DeadlineSetupNotifItem regularNotif = DeadlineSetupNotifItem.CreateRegularNotif(notif);
                    regularNotifs.Add(regularNotif);
                }
            }
        }
        /// <summary>
        /// Returns the later of the two dates; for example, an end of 28 Feb against 31 Mar keeps
        /// 31 Mar.
        /// </summary>
        private DateTime GetUpdatedToDate(DateTime periodEndDate, DateTime toDate)
        {
            DateTime fallbackToDate = toDate;
            if (periodEndDate > toDate)
            {
                fallbackToDate = periodEndDate;
            }
            return fallbackToDate;
        }

        /// <summary>
        /// Returns the earlier of the two dates; when they are equal, fromDate is kept.
        /// </summary>
        private DateTime GetUpdatedFromDate(DateTime periodStartDate, DateTime fromDate)
        {
            DateTime fallbackFromDate = fromDate;
            if (periodStartDate < fromDate)
            {
                fallbackFromDate = periodStartDate;
            }
            return fallbackFromDate;
        }


        /// <summary>
        /// For non-email notifications the appearance ranges nest: before the deadline, a larger
        /// NrOfDays gives a range that starts earlier and contains the smaller ones, and after the
        /// deadline a smaller NrOfDays does. Either ordering therefore tries the earliest-starting
        /// range first. For example, with the deadline on the 10th, before-notifs of 5 and 2 days
        /// and today the 9th, the 5-day range from the 5th to the 10th is tried first and matches.
        /// </summary>
        private List<DeadlineSetupNotifItem> GetOrderedNotifsByNrOfDays(IGrouping<DeadlineNotifType, DeadlineSetupNotifItem> notifGroup)
        {
            switch (notifGroup.Key)
            {
                // Before for deadlines works like "After" for start + end
                case DeadlineNotifType.DaysBeforeDeadline:
                    // The far-future date first
                    return notifGroup.OrderByDescending(x => x.NrOfDays).ToList();
                case DeadlineNotifType.DaysAfterDeadline:
                case DeadlineNotifType.DaysAfterDeadlineRepeating:
                    // The near-future date first
                    return notifGroup.OrderBy(x => x.NrOfDays).ToList();
            }
            // Any other notification type in a group stops the whole filtering with this
            // exception.
            throw new ArgumentOutOfRangeException(nameof(notifGroup));
        }

        /// <summary>
        /// Merges one notification into the output tree, creating setup, type and data nodes on
        /// first use so that repeated calls for the same date share one data node.
        /// </summary>
        private void AddFilteredNotificationToList(List<DeadlineSetupCargo> filteredDeadlineSetups, DeadlineSetupCargo setup, DeadlineSetupTypeCargo typeCargo, DeadlineSetupDataCargo dataCargo, DeadlineSetupNotifItem notif)
        {

            // Setups are matched by id and name together here, and types by both TypeId and
            // DeadlineType.
            var filteredSetup = filteredDeadlineSetups.Find(x => x.SetupId == setup.SetupId && x.SetupName == setup.SetupName);
            if (filteredSetup == null)
            {
                // New instance here (without data!), so this setup only keeps the preferred typecargo with notif related data
                filteredSetup = new DeadlineSetupCargo(setup.SetupId, setup.SetupName, new List<DeadlineSetupTypeCargo>());
                filteredDeadlineSetups.Add(filteredSetup);
            }
            var filteredType = filteredSetup.Types.Find(x => x.TypeId == typeCargo.TypeId && x.DeadlineType == typeCargo.DeadlineType);
            if (filteredType == null)
            {
                filteredType = DeadlineSetupTypeCargo.CreateCargoCloneWithoutData(typeCargo);
                filteredSetup.Types.Add(filteredType);
            }
            // Data nodes are keyed by DataId and SelectedDate, so the same data on different
            // selected dates stays in separate nodes.
            var filteredData = filteredType.Data.Find(x => x.DataId == dataCargo.DataId && x.SelectedDate == dataCargo.SelectedDate);
            if (filteredData == null)
            {
                // Create instance (without items!) because items will be handled separately
                // Keep all matching items for this notif date
                // Never a raw reference to the database items!
                filteredData = new DeadlineSetupDataCargo(dataCargo.TypeId, dataCargo.DataId, dataCargo.SelectedDate, dataCargo.PeriodStartDate, dataCargo.PeriodEndDate, new List<DeadlineSetupNotifItem>());
                filteredType.Data.Add(filteredData);
            }
            // The notif added here is the email or regular copy made during splitting, not the
            // item held in the source data.
            filteredData.NotificationsOnDay.Add(notif);
        }
        #endregion
    }
}
