/*
 * Works out the date ranges that reminders cover and builds and checks the texts they send. It
 * also lists the positions and managers that email reminders go to. A month or week range is
 * computed directly, and other period kinds are handed to the configured-period helpers. Custom
 * messages are validated, then every {…} placeholder in them is swapped for a value taken from the
 * options. The default messages embed the placeholder display names so that the same substitution
 * can fill them later. Database reads either join a caller's transaction or own one that they
 * abort on failure and finalize in all cases, and email reminders are gathered in parallel per
 * position before being merged per employee.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Services;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Cargo.Reminders;
using Calmeria.DataAccess.Reminders;
using Calmeria.Resources;

namespace Calmeria.Service.Reminders
{
    public partial class ReminderService : AbstractService
    {
        /// <summary>
        /// Returns an interval whose ends are whole days: Month gives the first to the last day of
        /// a month, and Week gives the result of MondayOfSameWeek to SundayOfSameWeek. Period is
        /// handed to GetDateIntervalFromPeriodSettings with periodData. Any other periodType leaves
        /// the default-constructed DateTimeInterval. For example, a day in a 31-day month gives the
        /// 1st to the 31st, and with Previous, when the month before has 30 days, it gives the 1st
        /// to the 30th of that month.
        /// </summary>
        public DateTimeInterval CalculatePeriodInterval(PeriodTypeEnum periodType, PeriodSettingEnum periodSetting,
            DateTime dateInRelationTo, List<DateTimeInterval> periodData)
        {
            Log.TraceEntry(periodType, periodSetting, dateInRelationTo, periodData);
            try
            {
                DateTimeInterval interval = new DateTimeInterval();
                // Previous moves the whole interval one period back; any other setting keeps the
                // period that contains dateInRelationTo.
                var goBackOnePeriod = periodSetting == PeriodSettingEnum.Previous;

                switch (periodType)
                {
                    case PeriodTypeEnum.Month:
                        DateTime fromDate = new DateTime(dateInRelationTo.Year, dateInRelationTo.Month, 1);
                        if (goBackOnePeriod)
                        {
                            // Only the year and month of this value are used, so the day AddMonths
                            // clamps to (the 31st becomes the last day of a shorter month) does
                            // not matter; the year also rolls back correctly from January to
                            // December.
                            DateTime previousMonth = dateInRelationTo.AddMonths(-1);
                            fromDate = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                        }

                        // The first of the following month minus one day is the last day of the
                        // month, whether it has 28, 29, 30 or 31 days.
                        DateTime toDate = fromDate.AddMonths(1).AddDays(-1);
                        interval = new DateTimeInterval(fromDate, toDate);
                        break;
                    case PeriodTypeEnum.Period:
                        interval =
                            GetDateIntervalFromPeriodSettings(dateInRelationTo, goBackOnePeriod, periodData);
                        break;
                    case PeriodTypeEnum.Week:
                        DateTime mondayOfWeek = dateInRelationTo.MondayOfSameWeek();
                        DateTime sundayOfWeek = dateInRelationTo.SundayOfSameWeek();
                        if (goBackOnePeriod)
                        {
                            // Both ends move by exactly seven days, so the previous week keeps the
                            // same Monday-to-Sunday length.
                            mondayOfWeek = mondayOfWeek.AddDays(-7);
                            sundayOfWeek = sundayOfWeek.AddDays(-7);
                        }

                        interval = new DateTimeInterval(mondayOfWeek, sundayOfWeek);
                        break;
                }

                Log.TraceExit(interval);
                return interval;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure calculating period interval", e);
                throw;
            }
        }


        /// <summary>
        /// Filters the deadline setups down to those with notification dates in the current or
        /// previous period, and returns them together with the interval the filter reports through
        /// its out parameters.
        /// </summary>
        public FilteredDeadlinesAndIntervalResult CalculateFilteredDeadlinesAndPeriodInterval(
            List<DeadlineSetupCargo> deadlineSetups,
            DeadlineType deadlineType, DateTime today,
            Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodDataMap,
            bool sendEmails, bool sendNotifs)
        {
            Log.TraceEntry(deadlineSetups, deadlineType, today, periodDataMap, sendEmails, sendNotifs);
            try
            {
                // fromDate and toDate come back as out values from the filter; the next line makes
                // sure the result never holds a reversed range.
                var filteredSetups = FilterDeadlinesByNotificationDatesInCurrentPreviousPeriod(deadlineSetups, today,
                    deadlineType, periodDataMap, sendEmails, sendNotifs, out var fromDate, out var toDate);
                /* fromDate is always equal or less than toDate */
                if (toDate < fromDate) toDate = fromDate;
                // When toDate was before fromDate, the result holds a one-day range that starts
                // and ends on fromDate.
                var result = new FilteredDeadlinesAndIntervalResult
                    {FilteredSetups = filteredSetups, FromDate = fromDate, ToDate = toDate};
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure calculating filtered deadlines in period interval", e);
                throw;
            }
        }

        /// <summary>
        /// Maps each of the three notification kinds to its notification, email body or email
        /// subject message type. The flags are tested in that order, so the first true flag wins:
        /// isNotif with isEmailBody both true gives the notification type. If no flag is true, the
        /// last line throws, and any other notifType throws in the default branch.
        /// </summary>
        public DeadlineMessageType GetDeadlineMessageTypeForNotifType(DeadlineNotifType notifType, bool isNotif,
            bool isEmailBody, bool isEmailSubject)
        {
            switch (notifType)
            {
                case DeadlineNotifType.DaysAfterDeadlineRepeating:
                    if (isNotif) return DeadlineMessageType.ReminderRepeatingNotif;
                    if (isEmailBody) return DeadlineMessageType.ReminderRepeatingEmail;
                    if (isEmailSubject) return DeadlineMessageType.ReminderRepeatingEmailSubject;
                    break;
                case DeadlineNotifType.DaysBeforeDeadline:
                    if (isNotif) return DeadlineMessageType.ReminderBeforeNotif;
                    if (isEmailBody) return DeadlineMessageType.ReminderBeforeEmail;
                    if (isEmailSubject) return DeadlineMessageType.ReminderBeforeEmailSubject;
                    break;
                case DeadlineNotifType.DaysAfterDeadline:
                    if (isNotif) return DeadlineMessageType.ReminderAfterNotif;
                    if (isEmailBody) return DeadlineMessageType.ReminderAfterEmail;
                    if (isEmailSubject) return DeadlineMessageType.ReminderAfterEmailSubject;
                    break;
                default:
                    throw new NotImplementedException();
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a new dictionary on every call with four placeholder variables, each keyed by its
        /// enum and given two WinTid resource texts. Callers read the DisplayName of an entry to
        /// write that placeholder into generated messages.
        /// </summary>
        public Dictionary<DeadlineMessageVariableEnum, DeadlineMessageVariable> ListReminderMessageVariables()
        {
            return new Dictionary<DeadlineMessageVariableEnum, DeadlineMessageVariable>
            {
                {
                    DeadlineMessageVariableEnum.ApprovalPeriod, new DeadlineMessageVariable(
                        DeadlineMessageVariableEnum.ApprovalPeriod,
                        WinTid.ApprovalPeriodVariable,
                        WinTid.PeriodToBeApprovedByDeadline)
                },
                {
                    DeadlineMessageVariableEnum.DeadlineDate, new DeadlineMessageVariable(
                        DeadlineMessageVariableEnum.DeadlineDate,
                        WinTid.DeadlineDateVariable,
                        WinTid.DateOfDeadline)
                },
                {
                    DeadlineMessageVariableEnum.DeadlineType, new DeadlineMessageVariable(
                        DeadlineMessageVariableEnum.DeadlineType,
                        WinTid.DeadlineTypeVariable,
                        WinTid.DeadlineTypeDescription)
                },
                {
                    DeadlineMessageVariableEnum.ApprovalPeriodType, new DeadlineMessageVariable(
                        DeadlineMessageVariableEnum.ApprovalPeriodType,
                        WinTid.ApprovalPeriodTypeVariable,
                        WinTid.TypeOfApprovalPeriod)
                },
            };
        }

        /// <summary>
        /// Returns null when no custom message is given. Otherwise any exception from validation or
        /// substitution is caught, and its Message becomes the returned text with the valid flag
        /// set to false. Callers therefore get a displayable error instead of an exception for a
        /// bad template; the outer catch only logs and rethrows other failures.
        /// </summary>
        public DeadlineMessageResult GetCustomMessageWithReplacedValuesFromOptions(
            DeadlineCustomMessageOptions options, DeadlineSetupTypeMessageCargo customMessage,
            bool allowDefault = false)
        {
            Log.TraceEntry(options, customMessage, allowDefault);
            try
            {
                DeadlineMessageResult messageResult = null;
                if (customMessage == null) return messageResult;

                var messageToTest = "";
                bool isCustomMessageValid = true;
                try
                {
                    // A null list of other messages skips the uniqueness check, so only the text,
                    // length, default and parameter rules are applied here.
                    ValidateDeadlineSetupCustomMessageCargo(customMessage, null, allowDefault);
                    // Any placeholder that GetParamDisplayValuesForAllCultures cannot match makes
                    // First throw InvalidOperationException, which lands in the catch below as an
                    // invalid message.
                    messageToTest = GetMessageWhereParametersAreReplacedWithValues(customMessage.Message, options);
                }
                catch (Exception e)
                {
                    isCustomMessageValid = false;
                    messageToTest = e.Message;
                }

                messageResult = new DeadlineMessageResult(messageToTest, isCustomMessageValid);
                Log.TraceExit(messageResult);
                return messageResult;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure fetching custom message with replaced values", e);
                throw;
            }
        }

        /// <summary>
        /// Finds every {…} token in the message and resolves each to a DeadlineMessageVariableEnum
        /// by searching the display values of all cultures, so a template written in any culture
        /// can be filled. The value for that enum is then taken from the options. A message with no
        /// tokens is returned unchanged. First throws when a token matches no variable.
        /// </summary>
        public string GetMessageWhereParametersAreReplacedWithValues(string message,
            DeadlineCustomMessageOptions options)
        {
            var paramsUsed = GetParametersUsedInMessage(message);
            if (paramsUsed.Count == 0)
                return message;

            var parameterMapping = GetParamDisplayValuesForAllCultures();

            var messageParsed = message;

            foreach (var paramToReplace in paramsUsed)
            {
                var messageParamEnum = parameterMapping
                    .First(x => x.Value.Contains(paramToReplace)).Key;

                var valueToReplaceWithInMessage = GetDeadlineOptionsValueFromVariableEnum(messageParamEnum, options);

                // Replace changes every occurrence, so a token that appears twice is fully
                // replaced on its first pass, and the repeated entry in paramsUsed finds nothing
                // left to change.
                messageParsed = messageParsed.Replace(paramToReplace, valueToReplaceWithInMessage);
            }

            return messageParsed;
        }

        /// <summary>
        /// Checks in this order: non-blank text, the length rule, that the text is not the default
        /// (skipped when allowDefault is true), the placeholder rule, and finally that no other
        /// message in allCustomMessages has the same MessageType. Each failed check throws
        /// ValidationException and stops the checks that follow.
        /// </summary>
        public void ValidateDeadlineSetupCustomMessageCargo(DeadlineSetupTypeMessageCargo message,
            List<DeadlineSetupTypeMessageCargo> allCustomMessages, bool allowDefault = false)
        {
            if (string.IsNullOrWhiteSpace(message.Message))
                throw new ValidationException(WinTid.DeadlineCustomMessageMustHaveTest);
            ValidateDeadlineMessageTypeLengthValid(message);
            if (!allowDefault)
                ValidateDeadlineMessageIsntDefault(message);
            ValidateDeadlineSetupCustomMessageParams(message);
            // The message itself is left out by the != comparison, so it does not count as its own
            // duplicate.
            if (allCustomMessages != null && allCustomMessages.Where(x => x != message).ToList()
                .Any(x => x.MessageType == message.MessageType))
                throw new ValidationException(WinTid.DeadlineCustomMessageUnique);
        }

        /// <summary>
        /// Each match runs from a { to the next }, with no { in between, and includes both braces.
        /// For example, "a {X} and {Y} {X}" yields "{X}", "{Y}", "{X}" with duplicates kept, and
        /// "{{X}" yields only "{X}".
        /// </summary>
        public List<string> GetParametersUsedInMessage(string message)
        {
            return Regex.Matches(message, @"{([^{]*)}").Cast<Match>().Select(match => match.Value).ToList();
        }

        /// <summary>
        /// Builds the default text for a message type from WinTid templates, with the placeholder
        /// display names written into the text. GetMessageWhereParametersAreReplacedWithValues can
        /// later swap them for real values. Before and After share their templates: the email body
        /// pair uses ReminderAfterEmail, the notification pair ReminderAfterNotif, and the subject
        /// pair ReminderAfterEmailSubject. The repeating email body and subject use the
        /// ReminderBefore templates.
        /// </summary>
        public string GetDefaultMessageForMessageAndDeadlineType(DeadlineMessageType messageType)
        {
            Log.TraceEntry(messageType);
            try
            {
                var reminderVariables = ListReminderMessageVariables();

                var fristTypeVariable = reminderVariables[DeadlineMessageVariableEnum.DeadlineType].DisplayName;
                var dateTypeVariable = reminderVariables[DeadlineMessageVariableEnum.DeadlineDate].DisplayName;
                var periodeTypeVariable = reminderVariables[DeadlineMessageVariableEnum.ApprovalPeriodType].DisplayName;
                var periodeVariable = reminderVariables[DeadlineMessageVariableEnum.ApprovalPeriod].DisplayName;


                // Only the Before and After email bodies append this paragraph; the repeating
                // email uses its own "approve by this date" sentence instead.
                var paragraphAboutApprovingPeriodAsSoonAsPossible =
                    string.Format(WinTid.PleaseApproveXAsSoonAsPossible, periodeVariable);

                string messageGenerated;
                switch (messageType)
                {
                    case DeadlineMessageType.ReminderRepeatingNotif:
                        var messageNotif =
                            $"{WinTid.PeriodToBeApprovedByDeadline}: {periodeVariable}";
                        messageGenerated =
                            string.Format(WinTid.ReminderForXDeadlineOnYDate, fristTypeVariable, dateTypeVariable)
                            + ". " + messageNotif;
                        break;
                    case DeadlineMessageType.ReminderRepeatingEmail:
                        var messagePleaseApprove = string.Format(WinTid.PleaseApproveXByThisDate, periodeVariable);
                        messageGenerated = string.Format(WinTid.ReminderBeforeEmail, periodeTypeVariable,
                            dateTypeVariable) + ". " + messagePleaseApprove + ".";
                        break;
                    case DeadlineMessageType.ReminderAfterEmail:
                    case DeadlineMessageType.ReminderBeforeEmail:
                        messageGenerated =
                            string.Format(WinTid.ReminderAfterEmail, periodeTypeVariable, dateTypeVariable) + ". " +
                            paragraphAboutApprovingPeriodAsSoonAsPossible + ".";
                        break;
                    case DeadlineMessageType.ReminderAfterNotif:
                    case DeadlineMessageType.ReminderBeforeNotif:
                        messageGenerated = string.Format(WinTid.ReminderAfterNotif, periodeTypeVariable,
                            dateTypeVariable);
                        break;
                    case DeadlineMessageType.ReminderAfterEmailSubject:
                    case DeadlineMessageType.ReminderBeforeEmailSubject:
                        messageGenerated = string.Format(WinTid.ReminderAfterEmailSubject, fristTypeVariable,
                            dateTypeVariable);
                        break;
                    case DeadlineMessageType.ReminderRepeatingEmailSubject:
                        messageGenerated = string.Format(WinTid.ReminderBeforeEmailSubject, fristTypeVariable,
                            dateTypeVariable);
                        break;
                    default:
                        // Any message type not listed above, including values added to the enum
                        // later, ends here and is logged and rethrown by the catch below.
                        throw new NotImplementedException("Havent implemented a message type yet");
                }

                Log.TraceExit(messageGenerated);
                return messageGenerated;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure creating default message", e);
                throw;
            }
        }

        public List<PositionReminderInfoCargo> ListPositionsForEmailRemindersInDateInterval(DateTime from, DateTime to)
        {
            // Passing null makes the inner overload create and own its transaction.
            return ListPositionsForEmailRemindersInDateInterval(from, to, null);
        }

        internal List<PositionReminderInfoCargo> ListPositionsForEmailRemindersInDateInterval(DateTime from,
            DateTime to, ITransactionHelper transaction)
        {
            Log.TraceEntry(from, to, transaction);
            // When the caller supplies no transaction, this method owns the object it gets back:
            // it aborts it on failure and finalizes it in the finally block. A caller's
            // transaction is left for the caller to finish.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var result = _sqlDb.ListPositionsForEmailRemindersInDateInterval(from, to, t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed to list positions with email info", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<BrukerEmailInfoCargo> ListBrukersForEmailReminders()
        {
            // Passing null makes the inner overload create and own its transaction.
            return ListBrukersForEmailReminders(null);
        }

        internal List<BrukerEmailInfoCargo> ListBrukersForEmailReminders(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Runs under the same ownership rule as the position listing: abort and finalize
                // happen here only when no caller transaction was passed.
                var result = _sqlDb.ListBrukersForEmailReminders(t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed to list managers with email info", e);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<ReminderOverview> ListSanitizedRemindersOverviewsOnDate(DeadlineSetupCargo setupCargo,
            DateTime today)
        {
            // Passing null makes the inner overload create and own its transaction.
            return ListSanitizedRemindersOverviewsOnDate(setupCargo, today, null);
        }

        internal List<ReminderOverview> ListSanitizedRemindersOverviewsOnDate(DeadlineSetupCargo setupCargo,
            DateTime today,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(setupCargo, today, transaction);
            var _t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A null setup or one with no types returns an empty list; the finally block still
                // finalizes an owned transaction on this early return.
                if (setupCargo == null || setupCargo.Types.IsNullOrEmpty())
                    return new List<ReminderOverview>();

                // Types with empty Data are removed by assigning a new list to the caller's
                // setupCargo, so the caller sees the filtered types after the call.
                setupCargo.Types = setupCargo.Types.Where(x => !x.Data.IsNullOrEmpty()).ToList();

                // The period data is loaded first because the interval recalculation and the
                // reminder listing both need the same map.
                var periodDataMap = GetPeriodDataMapForListingReminders(setupCargo, _t);
                RecalculateDeadlinePeriodIntervals(setupCargo, periodDataMap);

                var reminders = ListReminderOverviewsTodayForAllDeadlineTypes(setupCargo, today, periodDataMap);

                Log.TraceExit(reminders);
                return reminders;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) _t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) _t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Merges the per-position bag entries into one entry per EmployeeId. Position reminders
        /// from all of an employee's entries are grouped by position id, and their lists are
        /// concatenated. For example, two entries for one employee, holding positions 1 and 2,
        /// become one entry with keys 1 and 2. The email is taken from the first entry of the
        /// group.
        /// </summary>
        private Dictionary<int, EmployeeEmailReminders> ParseConcurrentEmployeeRemindersIntoMap(
            ConcurrentBag<EmployeeEmailReminders> remindersConcurrent)
        {
            var dictForService = new Dictionary<int, EmployeeEmailReminders>();
            foreach (var group in remindersConcurrent.GroupBy(x => x.EmployeeId))
            {
                var positionRemindersMap = group.SelectMany(x => x.PositionReminders)
                    .GroupBy(x => x.Key)
                    .ToDictionary(x => x.Key, x => x.SelectMany(y => y.Value).ToList());
                var employeeRemindersForService = new EmployeeEmailReminders
                {
                    Email = group.First().Email,
                    EmployeeId = group.Key,
                    PositionReminders = positionRemindersMap
                };
                dictForService.Add(group.Key, employeeRemindersForService);
            }

            return dictForService;
        }

        /// <summary>
        /// Runs once per position in parallel and adds an entry to the thread-safe bag only for
        /// positions that have reminders to send. Each entry holds a single position id key;
        /// ParseConcurrentEmployeeRemindersIntoMap later joins entries that share an employee. All
        /// iterations receive the same transaction t and globals.
        /// </summary>
        private ConcurrentBag<EmployeeEmailReminders> GatherAllEmployeeEmailReminders(
            List<PositionReminderInfoCargo> positionsWithEmailData,
            EmailingGlobalDataHolder globals, ITransactionHelper t)
        {
            var remindersConcurrent = new ConcurrentBag<EmployeeEmailReminders>();
            /* Parallellize, once per position. */
            Parallel.ForEach(positionsWithEmailData, positionData =>
            {
                /*
                    Set to correct language for generating custom messages or
                    default messages in correct language for single position.
                */
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(positionData.LanguageCode);

                /* Get all relevant data for this position */
                var filteredReminders = ListFilteredDeadlineRemindersToSend(
                    new List<long> {positionData.PositionId}, DeadlineType.EmployeeApproval, t,
                    true, false, globals);

                // Positions with nothing to send add no entry, so an employee whose positions all
                // return empty lists is absent from the merged map.
                if (filteredReminders.Count == 0) return;
                var positionReminders = new EmployeeEmailReminders
                {
                    Email = positionData.Email,
                    EmployeeId = positionData.EmployeeId,
                    /* Key is positionId. */
                    PositionReminders = new Dictionary<long, List<DeadlineReminderData>>
                    {
                        {positionData.PositionId, filteredReminders}
                    }
                };
                // ConcurrentBag is used because this Add runs at the same time on several worker
                // threads.
                remindersConcurrent.Add(positionReminders);
            });
            return remindersConcurrent;
        }
    }
}
