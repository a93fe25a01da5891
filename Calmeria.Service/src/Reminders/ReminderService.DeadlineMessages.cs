/*
 * Decides whether a deadline's period still has days that are not approved for any of a set of
 * positions, and builds the localized texts for deadline reminder notifications and emails. A
 * message text is taken from the custom message stored on the deadline setup type for the resolved
 * message type, or from the default for that type, and its variables are then filled from a
 * DeadlineCustomMessageOptions instance. Variable display names are read per culture by switching
 * the current thread's UI culture and restoring it afterwards. Validation helpers accept a custom
 * message only if each parameter it uses is known in at least one of four cultures, it differs
 * from the default, and it fits the length cap for its kind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Kalender;
using Calmeria.Service.Prosjekt;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Reminders
{
	public partial class ReminderService : AbstractService 
	{
        /// <summary>
        /// Returns true as soon as one position has a day in its check interval without an accepted
        /// approval status, and false only if every position passes or is skipped. Each id in
        /// positionIds must be a key of positionsDateMap, or the method throws.
        /// </summary>
        private bool IsPeriodUnapprovedForDeadline(DateTimeInterval setupPeriodInterval, List<long> positionIds,
            Dictionary<long, PositionsCorrelationIdAndEmploymentDates> positionsDateMap,
            Dictionary<long, Dictionary<DateTime, ApprovalStatusEnum>> allcalculatedDays, DeadlineType deadlineType)
        {
            var communityIpTimePeriod = setupPeriodInterval;
            // Days with status NotApproved are treated as still open; manager deadlines also treat
            // days approved by the employee alone as open, so these never count as approved here.
            var approvalLevelsToLeaveOut = new List<ApprovalStatusEnum> { ApprovalStatusEnum.NotApproved };
            if (deadlineType == DeadlineType.ManagerApproval)
            {
                approvalLevelsToLeaveOut.Add(ApprovalStatusEnum.Employee);
            }

            foreach (var positionId in positionIds)
            {
                //Find all open days inside the positions period
                if (!positionsDateMap.TryGetValue(positionId, out var posStartEndDates))
                {
                    throw new InvalidOperationException($"PositionId {positionId} doesnt exist in the list of positions");
                }
                var klippedIPimePeriod = new DateTimeInterval(posStartEndDates.StartDate, posStartEndDates.EndDate, false);
                // A position whose employment period doesn't overlap the setup period, or that has
                // no calculated days, is skipped and so counts as fully approved.
                if (DateTimeHelper.DateIntervalsHaveOverlapInclusive(klippedIPimePeriod, setupPeriodInterval) &&
                    allcalculatedDays.TryGetValue(positionId, out var posDays))
                {
                    // This is a deferred LINQ query, so Any, the Min and Max in
                    // GetDateTimeIntervalForCheck, and ToDictionary each run the filter again over
                    // posDays.
                    var daysInSetupPeriod = posDays.Where(x => DateTimeHelper.DateExistsInsideIntervalInclusive(setupPeriodInterval, x.Key));
                    if (daysInSetupPeriod.Any())
                    {
                        // The interval is narrowed to the span of days that actually have
                        // calculated entries, so dates outside that span are never counted.
                        communityIpTimePeriod = GetDateTimeIntervalForCheck(daysInSetupPeriod, klippedIPimePeriod, setupPeriodInterval);
                        // This day count is what the number of accepted days must equal.
                        // Calculated dates missing from posDays lower the accepted count and so
                        // make the period count as unapproved.
                        var daysFoundForCheck = communityIpTimePeriod.DurationDaysIncludingStartAndEnd;

                        //Find all dates in the period that dont have any approved days in them
                        var unapprovedDays = daysInSetupPeriod.ToDictionary(x => x.Key, x => x.Value).Where(x => !approvalLevelsToLeaveOut.Contains(x.Value)).ToDictionary(x => x.Key, x => x.Value);
                        // Worked example: the check interval covers 7 days, and one of the 7 days
                        // has status NotApproved. That leaves 6 accepted days, 6 differs from 7,
                        // and the method returns true.
                        if (unapprovedDays.Count != daysFoundForCheck)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the overlap of the position period, the setup period and the span of the found days.
        /// </summary>
        private DateTimeInterval GetDateTimeIntervalForCheck(IEnumerable<KeyValuePair<DateTime, ApprovalStatusEnum>> resultsInSetupPeriod, DateTimeInterval positionInterval, DateTimeInterval setupInterval)
        {
            // Min and Max throw on an empty sequence, so callers must pass at least one day.
            // IsPeriodUnapprovedForDeadline ensures this with its Any check.
            var extendsetupInterval = new DateTimeInterval(resultsInSetupPeriod.Min(x => x.Key), resultsInSetupPeriod.Max(x => x.Key), false);
            var maxOfStarts = DateTimeHelper.MaxOfDates(positionInterval.Start, setupInterval.Start);
            var minOfEnds = DateTimeHelper.MinOfDates(positionInterval.End, setupInterval.End);

            //Return the period for check found which is: clipped position period, clipped setup period, clipped extended setup period
            return new DateTimeInterval(DateTimeHelper.MaxOfDates(maxOfStarts, extendsetupInterval.Start),
                DateTimeHelper.MinOfDates(minOfEnds, extendsetupInterval.End), false);
        }

        /// <summary>
        /// Each of these three wrappers sets exactly one of the isNotif, isEmailBody and
        /// isEmailSubject flags. This picks which message type GetDeadlineMessageTypeForNotifType
        /// resolves for the same notification type.
        /// </summary>
        private string GetDeadlineMessageForEmailSubject(DeadlineNotifType notifType, DeadlineSetupTypeCargo type, DeadlineCustomMessageOptions options)
        {
            return this.GetDeadlineMessageForNotificationType(notifType, type, options, false, false, true);
        }

        private string GetDeadlineMessageForNotif(DeadlineNotifType notifType, DeadlineSetupTypeCargo type, DeadlineCustomMessageOptions options)
        {
            return this.GetDeadlineMessageForNotificationType(notifType, type, options, true, false, false);
        }

        private string GetDeadlineMessageForEmailBody(DeadlineNotifType notifType, DeadlineSetupTypeCargo type, DeadlineCustomMessageOptions options)
        {
            return this.GetDeadlineMessageForNotificationType(notifType, type, options, false, true, false);
        }

        /// <summary>
        /// Gets a deadline custom message for a notification of some type.
        /// </summary>
        private string GetDeadlineMessageForNotificationType(DeadlineNotifType notifType, DeadlineSetupTypeCargo type, DeadlineCustomMessageOptions options, bool isNotif, bool isEmailBody, bool isEmailSubject)
        {
            var msgTypeToUse = GetDeadlineMessageTypeForNotifType(notifType, isNotif, isEmailBody, isEmailSubject);
            // The default message is used when CustomMessages is null, when no entry matches the
            // message type, or when the matching entry's Message is null. If several entries
            // match, Find takes the first.
            var message = type.CustomMessages?.Find(x => x.MessageType == msgTypeToUse)?.Message ?? GetDefaultMessageForMessageAndDeadlineType(msgTypeToUse);

            return GetMessageWhereParametersAreReplacedWithValues(message, options);
        }

        /// <summary>
        /// Resolves one message variable to its text. Each variable needs its own option to be set,
        /// and a null options, a missing option, or a variable type not handled here causes a
        /// throw.
        /// </summary>
        private string GetDeadlineOptionsValueFromVariableEnum(DeadlineMessageVariableEnum variableEnum, DeadlineCustomMessageOptions options)
        {
            var failureText = $"Missing deadline custom message option value for variable type enum";
            if (options == null)
            {
                throw new ValidationException(failureText);
            }

            switch (variableEnum)
            {
                case DeadlineMessageVariableEnum.DeadlineDate:
                    if (!options.DeadlineDate.HasValue)
                    {
                        throw new ValidationException(failureText);
                    }

                    return options.DeadlineDate.Value.ToShortDateString();
                case DeadlineMessageVariableEnum.ApprovalPeriod:
                    if (!options.ApprovalPeriod.HasValue)
                    {
                        throw new ValidationException(failureText);
                    }

                    // Renders the period as start and end short dates joined by " - ", formatted
                    // with the current culture.
                    return options.ApprovalPeriod.Value.Start.ToShortDateString() + " - " + options.ApprovalPeriod.Value.End.ToShortDateString();
                case DeadlineMessageVariableEnum.DeadlineType:
                    if (!options.DeadlineType.HasValue)
                    {
                        throw new ValidationException(failureText);
                    }

                    return GetDeadlineNameForType(options.DeadlineType.Value);
                // ApprovalPeriodType needs both DeadlineDate and PeriodOptions, because
                // GetDeadlinePeriodVariableText reads both without further null checks.
                case DeadlineMessageVariableEnum.ApprovalPeriodType:
                    if (!options.DeadlineDate.HasValue)
                    {
                        throw new ValidationException(failureText);
                    }

                    if (options.PeriodOptions == null)
                    {
                        throw new ValidationException(failureText);
                    }

                    return this.GetDeadlinePeriodVariableText(failureText, options);

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Get name of the week if period type is week
        /// Get the name of the month if it is month
        /// At the moment a deadline only checks the last week or month
        /// </summary>
        private string GetDeadlinePeriodVariableText(string failureText, DeadlineCustomMessageOptions options)
        {
            //Check if the period should be the last calendar  one or the current open one
            //If the deadline is automatic it is the last ones
            //In manual we should let the message say current if its for the last open one. Now we only validate the last one
            //Also the deadline code only checks the last one at the moment
            var useLastPeriod = options.PeriodOptions.PeriodSetting == PeriodSettingEnum.Previous;
            // Time of day is dropped, so comparisons against period intervals and the month or
            // week arithmetic below work on whole dates.
            var deadlineDate = options.DeadlineDate.Value.Date;
            switch (options.PeriodOptions.PeriodType)
            {
                case PeriodTypeEnum.Period:
                    if (options.PeriodOptions.PeriodMap == null || options.PeriodOptions.PeriodMap.Count == 0)
                    {
                        throw new ValidationException(failureText);
                    }

                    // PeriodMap is keyed by setup id, and each entry pairs a period name (the
                    // returned text) with its date interval.
                    if (!options.PeriodOptions.PeriodMap.TryGetValue(options.PeriodOptions.SetupId, out var setupPeriods))
                    {
                        throw new ValidationException(failureText);
                    }

                    var intervals = setupPeriods.Select(x => x.Value).ToList();
                    var closestInterval = GetDateIntervalFromPeriodSettings(deadlineDate, useLastPeriod, intervals);
                    // The chosen interval is matched back to its name with IsSame. First throws
                    // InvalidOperationException if no pair matches, which is separate from the
                    // null-name check below.
                    var topPair = setupPeriods.First(x => x.Value.IsSame(closestInterval));

                    if (topPair.Key == null)
                    {
                        throw new ValidationException("Did not find a suitable period for the deadline in the period");
                    }

                    return topPair.Key;
                case PeriodTypeEnum.Month:
                    if (useLastPeriod)
                    {
                        // With the Previous setting, the previous month is named: a deadline in
                        // March yields February's name. AddMonths keeps the result inside the
                        // target month even when the day is the 31st.
                        deadlineDate = deadlineDate.AddMonths(-1);
                    }

                    return _periodService.GetMonthName(deadlineDate.Month).ToLowerInvariant();
                case PeriodTypeEnum.Week:
                    if (useLastPeriod)
                    {
                        // Stepping back 7 days always lands in the preceding week, so Previous
                        // names the week before the deadline's week. The week number comes from
                        // the WeekOfYear extension.
                        deadlineDate = deadlineDate.AddDays(-7);
                    }

                    return string.Format("{0} {1}", WinTid.Week.ToLowerInvariant(), deadlineDate.WeekOfYear());
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Each parameter found in the message must match a display name in at least one of the
        /// supported cultures. This lets a message written in any of those languages pass no matter
        /// which UI culture is current.
        /// </summary>
        private void ValidateDeadlineSetupCustomMessageParams(DeadlineSetupTypeMessageCargo message)
        {
            var parameters = GetParametersUsedInMessage(message.Message);
            var paramMap = GetParamDisplayValuesForAllCultures();

            foreach (var parameter in parameters)
            {
                if (!paramMap.Values.Any(x => x.Contains(parameter)))
                {
                    throw new ValidationException(string.Format(WinTid.CustomMessageParameterDoesntExist, parameter));
                }
            }

            return;
        }

        /// <summary>
        /// Builds a map from each variable type to all its display names across nb-no, en-gb, sv-se
        /// and et-EE. The HashSet keeps a name only once when several languages share the same
        /// text.
        /// </summary>
        private Dictionary<DeadlineMessageVariableEnum, HashSet<string>> GetParamDisplayValuesForAllCultures()
        {
            var nbNoMap = this.GetParamDisplayValuesForCulture(new CultureInfo("nb-no"));
            var enGbMap = this.GetParamDisplayValuesForCulture(new CultureInfo("en-gb"));
            var svSeMap = this.GetParamDisplayValuesForCulture(new CultureInfo("sv-se"));
            var etEeMap = this.GetParamDisplayValuesForCulture(new CultureInfo("et-EE"));

            var combinedMap = new Dictionary<DeadlineMessageVariableEnum, HashSet<string>>();
            // The four loops do the same thing: create the set for a variable type on first sight,
            // then add that culture's display name to it.
            enGbMap.ToList().ForEach(x =>
            {
                if (!combinedMap.ContainsKey(x.Value))
                {
                    combinedMap.Add(x.Value, new HashSet<string>());
                }

                combinedMap[x.Value].Add(x.Key);
            });
            nbNoMap.ToList().ForEach(x =>
            {
                if (!combinedMap.ContainsKey(x.Value))
                {
                    combinedMap.Add(x.Value, new HashSet<string>());
                }

                combinedMap[x.Value].Add(x.Key);
            });
            svSeMap.ToList().ForEach(x =>
            {
                if (!combinedMap.ContainsKey(x.Value))
                {
                    combinedMap.Add(x.Value, new HashSet<string>());
                }

                combinedMap[x.Value].Add(x.Key);
            });
            etEeMap.ToList().ForEach(x =>
            {
                if (!combinedMap.ContainsKey(x.Value))
                {
                    combinedMap.Add(x.Value, new HashSet<string>());
                }

                combinedMap[x.Value].Add(x.Key);
            });

            return combinedMap;
        }

        /// <summary>
        /// Lists each variable's display name in the current UI culture with a localized
        /// description. Variable types not handled by the switch are left out of the result.
        /// </summary>
        public List<string> ListDeadlineMessageVariablesWithDescriptions()
        {
            Log.TraceEntry();

            try
            {
                var result = new List<string>();
                foreach (var x in this.GetParamDisplayValuesForCulture(Thread.CurrentThread.CurrentUICulture))
                {
                    switch (x.Value)
                    {
                        case DeadlineMessageVariableEnum.DeadlineDate:
                            result.Add(x.Key + " - " + WinTid.DateOfTheDeadline);
                            break;
                        case DeadlineMessageVariableEnum.ApprovalPeriod:
                            result.Add(x.Key + " - " + WinTid.ApprovalPeriodTheDeadlineAppliesTo);
                            break;
                        case DeadlineMessageVariableEnum.DeadlineType:
                            result.Add(x.Key + " - " + WinTid.TypeOfDeadlinePlusExamples);
                            break;
                        case DeadlineMessageVariableEnum.ApprovalPeriodType:
                            result.Add(x.Key + " - " + WinTid.PeriodTypeThatIsApproved);
                            break;
                    }
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing msg variables with descriptions", e);
                // A bare throw rethrows the exception with its original stack trace after it has
                // been logged.
                throw;
            }
        }

        /// <summary>
        /// Display names come from ListReminderMessageVariables under the given culture.
        /// ToDictionary throws if two variables have the same display name in that culture.
        /// </summary>
        private Dictionary<string, DeadlineMessageVariableEnum> GetParamDisplayValuesForCulture(CultureInfo ci)
        {
            Dictionary<string, DeadlineMessageVariableEnum> timeSourceMap;
            var prevLang = Thread.CurrentThread.CurrentUICulture;

            try
            {
                // The current thread's UI culture is switched so that localized display names come
                // out in ci. The finally block restores the caller's culture even if the listing
                // throws.
                Thread.CurrentThread.CurrentUICulture = ci;
                timeSourceMap = this.ListReminderMessageVariables().ToDictionary(x => x.Value.DisplayName, x => x.Value.VariableType);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = prevLang;
            }

            return timeSourceMap;
        }

        /// <summary>
        /// Rejects a custom message whose text exactly matches the default for its message type,
        /// using ordinal, case-sensitive string equality. Storing it would add nothing over the
        /// fallback in GetDeadlineMessageForNotificationType.
        /// </summary>
        private void ValidateDeadlineMessageIsntDefault(DeadlineSetupTypeMessageCargo message)
        {
            var msgType = GetDefaultMessageForMessageAndDeadlineType(message.MessageType);
            if (message.Message == msgType)
            {
                throw new ValidationException(WinTid.DeadlineCustomMessageNotDefault);
            }
        }

        private void ValidateDeadlineMessageTypeLengthValid(DeadlineSetupTypeMessageCargo message)
        {
            var maxLength = 0;
            // Email subjects and notifications share the MaxMessageLengthNotifAndEmailSubject cap,
            // while email bodies use MaxMessageLengthEmailBody. A message type not listed here
            // throws before any length check.
            switch (message.MessageType)
            {
                case DeadlineMessageType.ReminderBeforeEmailSubject:
                case DeadlineMessageType.ReminderAfterEmailSubject:
                case DeadlineMessageType.ReminderRepeatingEmailSubject:
                case DeadlineMessageType.ReminderBeforeNotif:
                case DeadlineMessageType.ReminderAfterNotif:
                case DeadlineMessageType.ReminderRepeatingNotif:
                    maxLength = DeadlineSetupTypeMessageCargo.MaxMessageLengthNotifAndEmailSubject;
                    break;
                case DeadlineMessageType.ReminderBeforeEmail:
                case DeadlineMessageType.ReminderAfterEmail:
                case DeadlineMessageType.ReminderRepeatingEmail:
                    maxLength = DeadlineSetupTypeMessageCargo.MaxMessageLengthEmailBody;
                    break;
                default:
                    throw new NotImplementedException("Havent implemented a message type yet");

            }

            // The limit is inclusive: a message exactly maxLength characters long is accepted.
            if (message.Message.Length > maxLength)
            {
                throw new ValidationException(string.Format(WinTid.DeadlineMessageMaxLength, maxLength));
            }
        }
    }
}
