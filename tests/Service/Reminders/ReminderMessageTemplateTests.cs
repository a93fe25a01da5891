/*
 * Tests ReminderService's custom message templates. The checks cover replacing the parameters
 * listed by ListReminderMessageVariables with option values, filling the period type parameter
 * with a month name, rejecting an unknown parameter, and choosing the message type for each
 * notification type. The shared service is built with 9 March 2026 as its date.
 */
using System;
using Calmeria.Cargo;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Resources;
using Calmeria.Service.Reminders;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.Service.Reminders
{
    public class ReminderMessageTemplateTests
    {
        /// <summary>
        /// With 9 March 2026 as the service date, the previous month is February, which the period
        /// type test relies on.
        /// </summary>
        private readonly ReminderService _service = new ReminderService(new DateTime(2026, 3, 9));

        [Fact]
        public void TemplateParametersAreReplacedWithTheOptionValues()
        {
            var variables = _service.ListReminderMessageVariables();
            // The parameter texts are read from DisplayName rather than written out, so the
            // template follows whatever names the service lists.
            var dateParameter = variables[DeadlineMessageVariableEnum.DeadlineDate].DisplayName;
            var periodParameter = variables[DeadlineMessageVariableEnum.ApprovalPeriod].DisplayName;
            // The date parameter appears twice, so every occurrence must be replaced, not just the
            // first.
            var template = $"Approve {periodParameter} by {dateParameter}, no later than {dateParameter}.";
            var deadline = new DateTime(2026, 3, 20);
            var period = new DateTimeInterval(new DateTime(2026, 3, 1), new DateTime(2026, 3, 15));

            var message = _service.GetMessageWhereParametersAreReplacedWithValues(template,
                new DeadlineCustomMessageOptions { DeadlineDate = deadline, ApprovalPeriod = period });

            // The approval period is rendered as its start and end short dates joined by " - ".
            Assert.Equal($"Approve {period.Start.ToShortDateString()} - {period.End.ToShortDateString()} by {deadline.ToShortDateString()}, " +
                         $"no later than {deadline.ToShortDateString()}.", message);
            // The same template must also pass validation without throwing.
            _service.ValidateDeadlineSetupCustomMessageCargo(
                new DeadlineSetupTypeMessageCargo(1, 1, template, DeadlineMessageType.ReminderBeforeNotif), null);
        }

        [Fact]
        public void ApprovalPeriodTypeParameterIsFilledWithThePeriodName()
        {
            var periodTypeParameter = _service.ListReminderMessageVariables()[DeadlineMessageVariableEnum.ApprovalPeriodType].DisplayName;
            var template = $"Approve {periodTypeParameter}.";
            // Month with Previous, against the service date in March, resolves to February.
            var options = new DeadlineCustomMessageOptions(new DateTime(2026, 3, 20),
                new DeadlineCustomMessagePeriodOptions { PeriodType = PeriodTypeEnum.Month, PeriodSetting = PeriodSettingEnum.Previous });

            var message = _service.GetMessageWhereParametersAreReplacedWithValues(template, options);

            // The month name is written in lower case.
            Assert.Equal($"Approve {WinTid.February.ToLowerInvariant()}.", message);
        }

        [Fact]
        public void TemplateWithAnUnknownParameterIsRejected()
        {
            var template = new DeadlineSetupTypeMessageCargo(1, 1, "Approve by {NoSuchParameter}", DeadlineMessageType.ReminderBeforeNotif);

            // The error message repeats the unknown parameter, braces included.
            var error = Assert.Throws<ValidationException>(() => _service.ValidateDeadlineSetupCustomMessageCargo(template, null));
            Assert.Equal(string.Format(WinTid.CustomMessageParameterDoesntExist, "{NoSuchParameter}"), error.Message);

            // Going through the options path, the same unknown parameter gives a result marked
            // invalid instead of an exception.
            var result = _service.GetCustomMessageWithReplacedValuesFromOptions(new DeadlineCustomMessageOptions(new DateTime(2026, 3, 20)), template);
            Assert.False(result.Valid);
        }

        [Fact]
        public void EachStoredNotificationTypeGetsItsMessageType()
        {
            // Each call sets exactly one of the three flags, and each case expects its own message
            // type: a before-deadline notification, an after-deadline email and a repeating email
            // subject.
            Assert.Equal(DeadlineMessageType.ReminderBeforeNotif, _service.GetDeadlineMessageTypeForNotifType(DeadlineNotifType.DaysBeforeDeadline, true, false, false));
            Assert.Equal(DeadlineMessageType.ReminderAfterEmail, _service.GetDeadlineMessageTypeForNotifType(DeadlineNotifType.DaysAfterDeadline, false, true, false));
            Assert.Equal(DeadlineMessageType.ReminderRepeatingEmailSubject, _service.GetDeadlineMessageTypeForNotifType(DeadlineNotifType.DaysAfterDeadlineRepeating, false, false, true));
        }
    }
}
