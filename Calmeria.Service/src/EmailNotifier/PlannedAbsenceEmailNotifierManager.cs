/*
 * Sends e-mails about planned absences: notices to an employee's manager when absences are saved
 * or edited, and notices to the employee when an absence is added, changed, approved, declined or
 * has its approval removed, optionally carrying an iCalendar invite or cancellation. Manager mails
 * first pass SetupForSendingPlannedAbsenceEmail, which decides whether to send and picks the
 * language, then go to one of three content builders chosen by the absence date type. Employee
 * mails check the address and the application setup's Outlook flag, take text from
 * culture-specific resources, build a CalendarEvent through GetAbsenceEventForCalendar, serialize
 * it with Ical.Net and attach it as a text/calendar alternate view next to an HTML view. The three
 * service fields marked static are shared by every instance, while the setup service and the
 * e-mail service belong to one instance.
 */
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using Newtonsoft.Json.Linq;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Kalender;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Email;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Kalender;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Runtime.CompilerServices;
using System.Text;

namespace Calmeria.Service.EmailNotifier
{
    [Log]
    public class PlannedAbsenceEmailNotifierManager : IPlannedAbsenceEmailNotifierManager, IDisposable
    {
        /// <summary>
        /// Sender for every outgoing mail; it is either passed in or created by a constructor, and
        /// _disposeEmailService records which.
        /// </summary>
        private readonly IEmailService _emailService;       
        /// <summary>
        /// True only when this instance created _emailService itself, so Dispose releases only
        /// services it owns; an injected service stays the caller's to dispose.
        /// </summary>
        private readonly bool _disposeEmailService;

        /// <summary>
        /// Static, so one employee, user and absence-code service is shared by every instance of
        /// this class.
        /// </summary>
        private static readonly EmployeeService _employeeService = new EmployeeService();
        private static readonly BrukerService _brukerService = new BrukerService();
        private static readonly FravaerskodeService _absenceCodeService = new FravaerskodeService();

        /// <summary>
        /// Set by Dispose so that a second call does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Re-read on every access, so each send uses today's date to pick the position whose
        /// application setup applies.
        /// </summary>
        private static DateTime CurrentDateTime => TimeProvider.CurrentTime.Today();


        /// <summary>
        /// Per instance, unlike the services above; supplies the setup that controls Outlook
        /// sending, manager notification and the fallback language.
        /// </summary>
        private readonly OppsettService _setupService = new OppsettService();

        /// <summary>
        /// Uses the given service without taking ownership, so Dispose leaves it alone.
        /// </summary>
        public PlannedAbsenceEmailNotifierManager(IEmailService emailService)
        {
            _emailService = emailService;
            _disposeEmailService = false;
        }

        /// <summary>
        /// Creates and owns a default e-mail service, which Dispose releases.
        /// </summary>
        public PlannedAbsenceEmailNotifierManager()
        {
            _emailService = new EmailService();
            _disposeEmailService = true;
        }

        /// <summary>
        /// Creates and owns an e-mail service bound to the given transaction helper.
        /// </summary>
        internal PlannedAbsenceEmailNotifierManager(ITransactionHelper transaction)
        {
            _emailService = new EmailService(transaction);
            _disposeEmailService = true;
        }

        public void Dispose()
        {
            if (_disposed) return;

            if (_disposeEmailService)
            {
                // The owned service is released only if it implements IDisposable; otherwise
                // nothing is freed.
                if (_emailService is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Manager notice for a new request; passing false selects the new-request resource texts.
        /// </summary>
        public void SendEmailOnSavingPlannedAbsence(EmployeeCargo loggedOnEmployee, long loggedOnUserPositionId,
            List<FravaersPlanCargo> absences, string linkToRequestedPlannedAbsence, FravaerskodeCargo absenceCodeCargo,
            AbsenceDateType absenceType)
        {
            SendEmailOnSavingOrUpdatingPlannedAbsence(false, loggedOnEmployee, loggedOnUserPositionId, absences,
                linkToRequestedPlannedAbsence, absenceCodeCargo, absenceType);
        }

        /// <summary>
        /// Passing true selects the "declined absence edited by employee" texts for interval and
        /// recurring absences; individual-day absences get the same texts as a new request.
        /// </summary>
        public void SendEmailOnUpdatingPlannedAbsence(EmployeeCargo loggedOnEmployee, long loggedOnUserPositionId,
            List<FravaersPlanCargo> absences, string linkToRequestedPlannedAbsence, FravaerskodeCargo absenceCodeCargo,
            AbsenceDateType absenceType)
        {
            SendEmailOnSavingOrUpdatingPlannedAbsence(true, loggedOnEmployee, loggedOnUserPositionId, absences,
                linkToRequestedPlannedAbsence, absenceCodeCargo, absenceType);
        }

        private void SendEmailOnSavingOrUpdatingPlannedAbsence(bool isUpdate, EmployeeCargo loggedOnEmployee, 
            long loggedOnUserPositionId, List<FravaersPlanCargo> absences, string linkToRequestedPlannedAbsence, 
            FravaerskodeCargo absenceCodeCargo, AbsenceDateType absenceType)
        {
            // Setup returns empty strings for message, subject and link description, and the
            // switch below replaces them. When any abort condition holds, nothing is sent.
            var (isAbortPlannedAbsenceEmailNotifier, loggedOnEmployeeManagerCargo, message, subject, linkDescription, languageCode) = SetupForSendingPlannedAbsenceEmail(loggedOnEmployee, loggedOnUserPositionId);
            if (isAbortPlannedAbsenceEmailNotifier) return;

            // An absence type outside these three cases leaves message, subject and link
            // description as the empty strings from setup, and the mail is still sent.
            switch (absenceType)
            {
                case AbsenceDateType.Interval:
                    GetEmailToMgrContentsForIntervalAbsencesForSameEmployee(isUpdate, absences, languageCode, 
                        loggedOnEmployee, absenceCodeCargo, out message, out subject, out linkDescription);
                    break;
                case AbsenceDateType.Recurrence:
                    // The recurring builder reads absences[0], so the list must not be empty.
                    GetEmailToMgrContentsForRecurringAbsences(isUpdate, absences, languageCode, loggedOnEmployee, 
                        absenceCodeCargo, out message, out subject, out linkDescription);
                    break;
                case AbsenceDateType.IndividualDays:
                    // The list must hold at least one absence, because the builder reads
                    // absences[0] for the code and employee.
                    GetEmailToMgrContentsForMultipleAbsences(absences, languageCode, loggedOnEmployee, 
                        absenceCodeCargo, out message, out subject, out linkDescription);
                    break;
            }

            // The link is added only when one is given. The URL is HTML-encoded for the attribute,
            // while the link text comes from resources as it stands.
            if (!string.IsNullOrEmpty(linkToRequestedPlannedAbsence))
            {
                message += "<br><br>" +
                           $"<a href=\"{System.Net.WebUtility.HtmlEncode(linkToRequestedPlannedAbsence)}\">{linkDescription}</a>";
            }

            // Goes to the address on the manager's employee record, which setup has already
            // checked is not blank.
            _emailService.Send(subject, message, loggedOnEmployeeManagerCargo.Email);
        }

        /// <summary>
        /// Mails the employee about an added, changed or cancelled absence, with an iCalendar part
        /// unless includeCalendarInvite is false. The subject is the absence code name, and the
        /// body is chosen by method and originalAbsence: Cancel gives the deleted text, a null
        /// originalAbsence the added text, and anything else the updated text.
        /// </summary>
        public void SendOutEmailNotificationForNewAbsenceWithOutlookCalendarAppointment(string method, EmployeeCargo employee, Guid id,
            FravaersPlanCargo editedAbsence, FravaersPlanCargo originalAbsence = null, FravaerskodeCargo absenceCodeCargo = null, CalendarRecurrenceModel recurrenceModel = null, 
            bool wholeRecurrence = false, bool includeCalendarInvite = true)
        {
            // Validation comes first, so an invalid address throws EmailNotFoundException even
            // when Outlook sending is switched off.
            if (!EmailService.IsValidEmail(employee.Email))
            {
                throw new EmailNotFoundException { ResourceName = "Mobil_FravaersPlan_NoEmailWarning" };
            }

            // Language order: the employee's own setting, then the setup language in lower case,
            // then nb-no when no setup is found.
            var languageSetting = _employeeService.GetUserSettings(employee.EmployeeId, null)?.LanguageCode;
            bool isEnabledAbsenceInOutlook = false;

            try
            {
                // Setup is taken for the position nearest today, so an employee with several
                // positions gets the flag and language of that one position.
                var applicationSetup = _setupService.HentApplikasjonOppsett(employee.AllPositions.GetPositionNearestToDate(CurrentDateTime));
                isEnabledAbsenceInOutlook = applicationSetup.SendAbsencesToOutlook;
                languageSetting = languageSetting ?? applicationSetup.Spraakkode.ToLower();
            }
            catch (CouldNotFindSetupException)
            {
                // if setup not found set a default value
                languageSetting = languageSetting ?? "nb-no";
            }

            // A missing setup leaves the flag false, so the call returns here without sending
            // anything.
            if (!isEnabledAbsenceInOutlook)
            {
                return;
            }

            // The code is looked up only when the caller did not pass one; it supplies the
            // subject, the event summary and the private/public class.
            absenceCodeCargo = absenceCodeCargo ?? _absenceCodeService.GetAbsenceCodeCargoById(editedAbsence.FravaerskodeId);

            string message;
            string subject;
            string cancelText;
            // With no language, the resource properties are read without an explicit culture.
            if (string.IsNullOrEmpty(languageSetting))
            {
                message = Resources.WinTid.AbsenceHasBeenAddedInWinTid;
                subject = Resources.WinTid.AbsenceHasBeenUpdatedInWinTid;
                cancelText = Resources.WinTid.AbsenceHasBeenDeletedInWinTid;
            }
            else
            {
                // Each of the three texts is fetched for the culture built from the lower-cased
                // language code.
                var cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(languageSetting.ToLower());
                message = Resources.WinTid.ResourceManager.GetString("AbsenceHasBeenAddedInWinTid", cultureInfo);
                subject = Resources.WinTid.ResourceManager.GetString("AbsenceHasBeenUpdatedInWinTid", cultureInfo);
                cancelText = Resources.WinTid.ResourceManager.GetString("AbsenceHasBeenDeletedInWinTid", cultureInfo);
            }

            var msg = _emailService.CreateMailMessage(absenceCodeCargo.FravaerskodeNavn,
                method == OutlookMethod.Cancel ? cancelText : (originalAbsence == null ? message : subject),
                new[] { employee.Email });

            // Marks the mail as a calendar message for clients that read this header; it is set
            // even when no invite is attached.
            msg.Headers.Add("Content-class", "urn:content-classes:calendarmessage");
            
            // Without an invite the mail is sent as it stands: no HTML alternate view is added,
            // and a cancellation gets no removal request text.
            if(!includeCalendarInvite)
            {
                _emailService.Send(msg);
                return;
            }

            // The event is built from the current subject and body, so its description lacks the
            // removal text appended below for cancellations, while the mail's HTML view includes
            // it.
            var calendarEvent = GetAbsenceEventForCalendar(msg.Subject, msg.Body, msg.From.Address, absenceCodeCargo, editedAbsence, recurrenceModel, method, wholeRecurrence, id);

            var iCalendar = new Ical.Net.Calendar();
            iCalendar.Events.Add(calendarEvent);
            // Embeds a VTIMEZONE for the server's local zone, covering dates from the given
            // earliest date, without historical rules.
            iCalendar.AddLocalTimeZone(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), false);
            // The calendar METHOD and the content type's method parameter both come from the same
            // argument, so they always match.
            iCalendar.Method = method;

            var serializer = new CalendarSerializer(new SerializationContext());
            var serializedCalendar = serializer.SerializeToString(iCalendar);
            
            // The name parameter gives clients a file name for the calendar part.
            string fileName = "absence.ics";
            var contype = new ContentType("text/calendar");
            contype.Parameters.Add("method", method);
            contype.Parameters.Add("name", fileName);

            // For cancellations a localized request to remove the item from the calendar is
            // appended to the body.
            if (method == OutlookMethod.Cancel)
            {
                msg.Body += " " + Resources.WinTid.ResourceManager.GetString("PleaseRemoveItFromCalendar",
                                   EmailNotifierHelper.GetCultureInfoFromLocaleString(languageSetting?.ToLower()));
            }
            

            // The HTML view is built from the body as it stands now, so this has to follow the
            // cancellation text. It is added before the calendar view, which leaves text/calendar
            // as the last alternative.
            AddHtmlBodyAlternateView(msg);

            // The serialized calendar travels as an inline alternate view, not as a file
            // attachment.
            var avCal = AlternateView.CreateAlternateViewFromString(serializedCalendar, contype);
            msg.AlternateViews.Add(avCal);

            _emailService.Send(msg);
        }

        /// <summary>
        /// Mails the approval with a REQUEST invite that puts the absence in the employee's
        /// calendar. Only approved absences are accepted; any other status throws
        /// InvalidParameterException before the address or setup is checked. Language and
        /// Outlook-flag resolution match the method above, and a missing setup or a disabled flag
        /// ends the call silently.
        /// </summary>
        public void SendEmailOnApprovingPlannedAbsenceWithOutlookAppointment(EmployeeCargo employee, Guid id, string managerName,
            FravaersPlanCargo absence, string linkToAbsencePlan, FravaerskodeCargo absenceCodeCargo = null)
        {
            if (absence.ApprovalStatus != AbsenceApprovalStatus.Approved)
            {
                throw new InvalidParameterException("Method only supports approved absences")
                {
                    ResourceName = "AbsenceApproved"
                };
            }

            if (!EmailService.IsValidEmail(employee.Email))
            {
                throw new EmailNotFoundException { ResourceName = "Mobil_FravaersPlan_NoEmailWarning" };
            }

            var languageSetting = _employeeService.GetUserSettings(employee.EmployeeId, null)?.LanguageCode;
            bool isEnabledAbsenceInOutlook = false;

            try
            {
                var applicationSetup = _setupService.HentApplikasjonOppsett(employee.AllPositions.GetPositionNearestToDate(CurrentDateTime));
                isEnabledAbsenceInOutlook = applicationSetup.SendAbsencesToOutlook;
                languageSetting = languageSetting ?? applicationSetup.Spraakkode.ToLower();
            }
            catch (CouldNotFindSetupException)
            {
                // if setup not found set a default value
                languageSetting = languageSetting ?? "nb-no";
            }

            if (!isEnabledAbsenceInOutlook)
            {
                return;
            }

            absenceCodeCargo = absenceCodeCargo ?? _absenceCodeService.GetAbsenceCodeCargoById(absence.FravaerskodeId);

            // Only the message and link text are used here; the mail subject is the code's display
            // text, not the returned status text.
            var (message, subject, stringLinkToRequestedDates) = GetEmailContentsForPlannedAbsenceApprovalChange(absence,
                languageSetting, managerName, absenceCodeCargo, absence.DateType);

            if (!string.IsNullOrEmpty(linkToAbsencePlan))
            {
                message += "<br><br>" +
                           $"<a target=\"_blank\" href=\"{System.Net.WebUtility.HtmlEncode(linkToAbsencePlan)}\">{stringLinkToRequestedDates}</a>";
            }
            // The "added" line is appended after the link in every case, so the mail reports both
            // the approval and the calendar addition.
            message += "<br><br>" + Resources.WinTid.ResourceManager.GetString("AbsenceHasBeenAddedInWinTid",
                           EmailNotifierHelper.GetCultureInfoFromLocaleString(languageSetting?.ToLower()));

            var msg = _emailService.CreateMailMessage(absenceCodeCargo.DisplayText, message, new[] { employee.Email });
            msg.Headers.Add("Content-class", "urn:content-classes:calendarmessage");
            
            // No recurrence model is passed, so the event covers this single absence, and its UID
            // is the given id.
            var calendarEvent = GetAbsenceEventForCalendar(msg.Subject, msg.Body, msg.From.Address, absenceCodeCargo, absence, recurrenceModel: null, OutlookMethod.Request, wholeRecurrence: false, id);

            var iCalendar = new Ical.Net.Calendar();
            iCalendar.Events.Add(calendarEvent);
            iCalendar.AddLocalTimeZone(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), false);
            iCalendar.Method = OutlookMethod.Request;

            var serializer = new CalendarSerializer(new SerializationContext());
            var serializedCalendar = serializer.SerializeToString(iCalendar);
            
            string fileName = "absence.ics";
            var contype = new ContentType("text/calendar");
            contype.Parameters.Add("method", OutlookMethod.Request);
            contype.Parameters.Add("name", fileName);

            // The HTML view is added after the body is final and before the calendar part.
            AddHtmlBodyAlternateView(msg);

            var avCal = AlternateView.CreateAlternateViewFromString(serializedCalendar, contype);
            msg.AlternateViews.Add(avCal);

            _emailService.Send(msg);
        }

        /// <summary>
        /// Mails the employee about an approval change. A calendar cancellation is attached in two
        /// cases only: a declined absence when sendOnlyAfterManagerApproval is false, and an
        /// absence whose approval was removed when that flag is true. Every other combination,
        /// Approved included, sends the plain notice with no calendar part.
        /// </summary>
        public void SendEmailOnChangingPlannedAbsenceApproval(EmployeeCargo employee, Guid id, string managerName, FravaersPlanCargo absence, string linkToAbsencePlan,
            FravaerskodeCargo absenceCodeCargo = null, bool sendOnlyAfterManagerApproval = false)
        {
            if (!EmailService.IsValidEmail(employee.Email))
            {
                throw new EmailNotFoundException { ResourceName = "Mobil_FravaersPlan_NoEmailWarning" };
            }

            var languageSetting = _employeeService.GetUserSettings(employee.EmployeeId, null)?.LanguageCode;
            bool isEnabledAbsenceInOutlook = false;

            try
            {
                var applicationSetup = _setupService.HentApplikasjonOppsett(employee.AllPositions.GetPositionNearestToDate(CurrentDateTime));
                isEnabledAbsenceInOutlook = applicationSetup.SendAbsencesToOutlook;
                languageSetting = languageSetting ?? applicationSetup.Spraakkode.ToLower();
            }
            catch (CouldNotFindSetupException)
            {
                // if setup not found set a default value
                languageSetting = languageSetting ?? "nb-no";
            }

            if (!isEnabledAbsenceInOutlook)
            {
                return;
            }

            absenceCodeCargo = absenceCodeCargo ?? _absenceCodeService.GetAbsenceCodeCargoById(absence.FravaerskodeId);

            var (message, subject, stringLinkToRequestedDates) = GetEmailContentsForPlannedAbsenceApprovalChange(absence,
                languageSetting, managerName, absenceCodeCargo, absence.DateType);

            if (!string.IsNullOrEmpty(linkToAbsencePlan))
            {
                message += "<br><br>" +
                           $"<a target=\"_blank\" href=\"{System.Net.WebUtility.HtmlEncode(linkToAbsencePlan)}\">{stringLinkToRequestedDates}</a>";
            }

            // The subject here is the short status text returned from the content builder.
            var msg = _emailService.CreateMailMessage(subject, message, new[] { employee.Email });
            msg.Headers.Add("Content-class", "urn:content-classes:calendarmessage");
            
            // The removal text is appended before AddCancelOutlookEventToMessage runs, so both the
            // event description and the HTML view include it.
            if (absence.ApprovalStatus == AbsenceApprovalStatus.Declined && !sendOnlyAfterManagerApproval)
            {
                msg.Body += "<br><br>" + Resources.WinTid.ResourceManager.GetString("PleaseRemoveItFromCalendar",
                                EmailNotifierHelper.GetCultureInfoFromLocaleString(languageSetting?.ToLower()));
                AddCancelOutlookEventToMessage(id, absence, absenceCodeCargo, msg);
            }
            else if (absence.ApprovalStatus == AbsenceApprovalStatus.NotApproved && sendOnlyAfterManagerApproval)
            {
                // The subject is replaced before the event is built, so the event summary carries
                // the code name too.
                msg.Subject = absenceCodeCargo.FravaerskodeNavn;
                msg.Body += "<br><br>" + Resources.WinTid.ResourceManager.GetString("PleaseRemoveItFromCalendar",
                                EmailNotifierHelper.GetCultureInfoFromLocaleString(languageSetting?.ToLower()));
                AddCancelOutlookEventToMessage(id, absence, absenceCodeCargo, msg);
            }

            _emailService.Send(msg);
        }

        /// <summary>
        /// Builds a CANCEL calendar for one absence and attaches it together with an HTML view;
        /// sending is left to the caller. The message must already have its final subject and body,
        /// because both are copied into the event and the HTML view.
        /// </summary>
        private void AddCancelOutlookEventToMessage(Guid id, FravaersPlanCargo absence,
            FravaerskodeCargo absenceCodeCargo, MailMessage msg)
        {
            var calendarEvent = GetAbsenceEventForCalendar(msg.Subject, msg.Body, msg.From.Address, absenceCodeCargo,
                absence,
                recurrenceModel: null, OutlookMethod.Cancel, wholeRecurrence: false, id);

            var iCalendar = new Ical.Net.Calendar();
            iCalendar.Events.Add(calendarEvent);
            iCalendar.AddLocalTimeZone(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), false);
            iCalendar.Method = OutlookMethod.Cancel;

            var serializer = new CalendarSerializer(new SerializationContext());
            var serializedCalendar = serializer.SerializeToString(iCalendar);

            string fileName = "absence.ics";
            var contype = new ContentType("text/calendar");
            contype.Parameters.Add("method", OutlookMethod.Cancel);
            contype.Parameters.Add("name", fileName);

            AddHtmlBodyAlternateView(msg);

            var avCal = AlternateView.CreateAlternateViewFromString(serializedCalendar, contype);
            msg.AlternateViews.Add(avCal);
        }

        /// <summary>
        /// Add a HTML based body seen.
        /// </summary>
        /// <param name="msg">MailMessage to add the view to</param>
        private static void AddHtmlBodyAlternateView(MailMessage msg)
        {
            // If there already is a HTML view of the content, don't add another one
            if (msg.AlternateViews.Any(x => x.ContentType?.MediaType == MediaTypeNames.Text.Html))
            {
                return;
            }

            // A null body becomes an empty HTML view, encoded as UTF-8.
            var htmlBody = AlternateView.CreateAlternateViewFromString(msg.Body ?? String.Empty, Encoding.UTF8, MediaTypeNames.Text.Html);

            msg.AlternateViews.Add(htmlBody);
        }

        /// <summary>
        /// Maps an absence to one iCalendar event, with start and end from
        /// GetAbsenceEventStartEndForCalendar. The UID is absenceGuid, which ties later updates or
        /// cancellations sent with the same id to the same calendar item, except when a grouped
        /// cancellation below rewrites it.
        /// </summary>
        public CalendarEvent GetAbsenceEventForCalendar(string subject, string body, string from, FravaerskodeCargo absenceCodeCargo, FravaersPlanCargo absenceCargo, CalendarRecurrenceModel recurrenceModel, string method, bool wholeRecurrence, Guid absenceGuid)
        {

            var (fromDate, toDate) = GetAbsenceEventStartEndForCalendar(absenceCargo, recurrenceModel);

            // A PrivateAppointment value of exactly 1 gives CLASS Private; any other value gives
            // Public.
            var status = absenceCodeCargo.PrivateAppointment == 1 ? "Private" : "Public";
            
            // DtStamp uses the server's local current time, not the TimeProvider date used
            // elsewhere.
            var calendarEvent = new CalendarEvent
            {
                DtStamp = new CalDateTime(DateTime.Now),
                Summary = subject,
                Description = body,
                Uid = absenceGuid.ToString(),
                Organizer = new Organizer(from),
                DtStart = new CalDateTime(fromDate),
                DtEnd = new CalDateTime(toDate),
                IsAllDay = absenceCargo.IsAllDayAbsence,
                Class = status
            };
          

            if (method == OutlookMethod.Request && wholeRecurrence)
            {
                throw new WinTidApplicationException("Not implemented yet!");
            }

            // Cancelling an absence that belongs to a group, marked by a non-empty GroupingGuid,
            // targets the series instead of this absence's own id.
            if (method == OutlookMethod.Cancel && absenceCargo.GroupingGuid != Guid.Empty)
            {
                HandleDeletingRecurrenceInstance(calendarEvent, wholeRecurrence, absenceCargo);
            }

            // Adds an RRULE built from the model; the start set earlier is the first occurrence,
            // so the rule expands from that date.
            if (recurrenceModel != null)
            {
                RecurrencePattern recurrencePattern =
                    RecurrenceService.GetRecurrencePatternFromModel(recurrenceModel);
                calendarEvent.RecurrenceRules.Add(recurrencePattern);
            }

            // Sets the Microsoft busy-status property to OOF, so clients that read it show the
            // time as out of office.
            calendarEvent.AddProperty("X-MICROSOFT-CDO-BUSYSTATUS", "OOF");
            return calendarEvent;
        }

        /// <summary>
        /// Builds the manager mail for interval absences, one line per absence joined with
        /// &lt;br&gt;. The subject is the localized heading plus a space and "ExternalEmployeeId:
        /// Name", concatenated rather than formatted.
        /// </summary>
        public static void GetEmailToMgrContentsForIntervalAbsencesForSameEmployee(bool isUpdate,
            List<FravaersPlanCargo> absences,
            string languageCode, EmployeeCargo employee, FravaerskodeCargo absenceCodeCargo, out string message,
            out string subject, out string linkDescription)
        {
            string employeeNameString = $"{employee.ExternalEmployeeId}: {employee.Name}";

            var messageBlountocru = new List<string>();
            var cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(languageCode?.ToLower());

            // Positions are shown only when the absences span more than one AnsattNr. For example,
            // absences on positions 10 and 11 each get " (description)", while two absences both
            // on 10 get none.
            bool isEmployeesHavingManyPositions = absences.Select(x => x.AnsattNr).Distinct().Count() > 1;
            foreach (var absence in absences)
            {
                // With a code cargo this reads "<id>: <name>"; without one it is the id alone.
                string absenceCodeString = absenceCodeCargo != null
                    ? $"{absence.FravaerskodeId}: {absenceCodeCargo.FravaerskodeNavn}"
                    : $"{absence.FravaerskodeId}";

                // The format depends only on isUpdate and the culture, so every line uses the same
                // one.
                var plannedAbsenceEmailFormat = Resources.WinTid.ResourceManager.GetString(
                    isUpdate ? "EmployeeHasEditedDeclinedAbsence" : "EmployeeRequestsAbsenceWithStartAndEnd",
                    cultureInfo);
                var fromDateString = absence.FraDato.ConvertToShortDateString();
                var toDateString = absence.TilDato.ConvertToShortDateString();
                var employeeNameAndEmployeePositionString = employeeNameString;

                if (isEmployeesHavingManyPositions)
                {
                    // The position is looked up on the employee by the absence's AnsattNr.
                    var employeePositionCargo = employee.GetPositionByPositionId(absence.AnsattNr);
                    employeeNameAndEmployeePositionString += $" ({employeePositionCargo.SanitizedPositionDescription})";
                }

                // Format slots are {0} name (with position), {1} code, {2} from date and {3} to
                // date. The two text values are HTML-encoded because they go into an HTML body.
                string messageblount = string.Format(plannedAbsenceEmailFormat,
                    System.Net.WebUtility.HtmlEncode(employeeNameAndEmployeePositionString),
                    System.Net.WebUtility.HtmlEncode(absenceCodeString), fromDateString, toDateString);
                messageBlountocru.Add(messageblount);
            }

            // An empty list gives an empty message but still a subject and link text.
            message = string.Join("<br>", messageBlountocru);
            linkDescription = Resources.WinTid.ResourceManager.GetString("ClickToGoToRequestedPlannedAbsence",
                cultureInfo);

            var subjectResourceName = isUpdate ? "DeclinedPlannedAbsenceEditedByEmployee" : "NewPlannedAbsenceForEmployee";
            var subjectFormat = Resources.WinTid.ResourceManager.GetString(subjectResourceName, cultureInfo);
            subject = subjectFormat + " " + employeeNameString;
        }

        /// <summary>
        /// Returns the employee's approval-change text, the short status text and the link text,
        /// all in the culture of languageCode. The message format takes the code, both dates, the
        /// manager name and the change reason.
        /// </summary>
        public static (string message, string subject, string linkDescription) GetEmailContentsForPlannedAbsenceApprovalChange(
            FravaersPlanCargo absence, string languageCode, string managerName,
            FravaerskodeCargo absenceCodeCargo, AbsenceDateType absenceType)
        {
            string absenceCodeString = absenceCodeCargo != null
                ? $"{absence.FravaerskodeId}: {absenceCodeCargo.FravaerskodeNavn}"
                : $"{absence.FravaerskodeId}";
            var cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(languageCode?.ToLower());

            // Each status maps to three resource names: a recurring-absence text, a single-absence
            // text and a short status text. Any status outside these three throws
            // KeyNotFoundException at the lookups below.
            var approvalStatuses = new Dictionary<AbsenceApprovalStatus, (string messageRessource, string subjectRessource, string linkDescriptionRessource)>
            {
                {
                    AbsenceApprovalStatus.Declined,
                    (nameof(Resources.WinTid.RecurringAbsenceHasBeenDeclinedInWinTid),
                        nameof(Resources.WinTid.AbsenceHasBeenDeclinedInWinTid), nameof(Resources.WinTid.AbsenceDeclined))
                },
                {
                    AbsenceApprovalStatus.NotApproved,
                    (nameof(Resources.WinTid.AbsenceApprovalHasBeenRemovedInWinTid),
                        nameof(Resources.WinTid.AbsenceApprovalHasBeenRemovedInWinTid),
                        nameof(Resources.WinTid.AbsenceApprovalRemoved))
                },
                {
                    AbsenceApprovalStatus.Approved,
                    (nameof(Resources.WinTid.AbsenceHasBeenApprovedInWinTid),
                        nameof(Resources.WinTid.AbsenceHasBeenApprovedInWinTid), nameof(Resources.WinTid.AbsenceApproved))
                }
            };

            // Recurring absences use the first name and every other date type the second; for
            // NotApproved and Approved both names point to the same resource.
            var messageFormat = Resources.WinTid.ResourceManager.GetString(
                absenceType == AbsenceDateType.Recurrence
                    ? approvalStatuses[absence.ApprovalStatus].messageRessource
                    : approvalStatuses[absence.ApprovalStatus].subjectRessource, cultureInfo);

            var fromDateString = absence.FraDato.ConvertToShortDateString();
            var toDateString = absence.TilDato.ConvertToShortDateString();
            // Slots: {0} code, {1} from date, {2} to date, {3} manager name, {4} change reason;
            // the text values are HTML-encoded.
            var message = string.Format(messageFormat, System.Net.WebUtility.HtmlEncode(absenceCodeString), fromDateString,
                toDateString, System.Net.WebUtility.HtmlEncode(managerName),
                System.Net.WebUtility.HtmlEncode(absence.ApprovalChangeReason));

            var clickLinkDescription = Resources.WinTid.ResourceManager.GetString("ClickToGoToAbsencePlan", cultureInfo);
            // Taken from the third name, for example AbsenceDeclined for a declined absence, and
            // returned in the subject position, with the link text third.
            var subjectPrefix = Resources.WinTid.ResourceManager.GetString(approvalStatuses[absence.ApprovalStatus].linkDescriptionRessource, cultureInfo);

            return (message, subjectPrefix, clickLinkDescription);
        }

        /// <summary>
        /// Builds the manager mail for absences on separate days: a heading naming the employee and
        /// code, then one line per absence. The code and employee shown come from absences[0]
        /// alone, so an empty list throws.
        /// </summary>
        private static void GetEmailToMgrContentsForMultipleAbsences(List<FravaersPlanCargo> absences,
            string languageSetting, EmployeeCargo loggedOnEmployee, FravaerskodeCargo absenceCodeCargo,
            out string message, out string subject, out string linkDescription)
        {
            var lowerCaseLanguageSetting = languageSetting?.ToLower();

            // All absence are same codes and same employee
            var absenceCargo = absences[0];
            string absenceCodeString = absenceCodeCargo != null
                ? $"{absenceCargo.FravaerskodeId}: {absenceCodeCargo.FravaerskodeNavn}"
                : $"{absenceCargo.FravaerskodeId}";
            string employeeNameString =
                $"{loggedOnEmployee.ExternalEmployeeId}: {loggedOnEmployee.LastName}, {loggedOnEmployee.FirstName}";

            // With no language, the resource properties are used without an explicit culture.
            if (string.IsNullOrEmpty(lowerCaseLanguageSetting))
            {
                linkDescription = Resources.WinTid.ClickToGoToRequestedPlannedAbsence;
                subject = Resources.WinTid.NewPlannedAbsenceForEmployee + " " + employeeNameString;
                message = string.Format(Resources.WinTid.EmployeeRequestsAbsenceOnFollowingDates,
                    System.Net.WebUtility.HtmlEncode(employeeNameString), System.Net.WebUtility.HtmlEncode(absenceCodeString));
            }
            else
            {
                var cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(lowerCaseLanguageSetting);
                linkDescription = Resources.WinTid.ResourceManager.GetString("ClickToGoToRequestedPlannedAbsence", cultureInfo);
                subject = Resources.WinTid.ResourceManager.GetString("NewPlannedAbsenceForEmployee", cultureInfo) + " " + employeeNameString;
                message = string.Format(Resources.WinTid.ResourceManager.GetString("EmployeeRequestsAbsenceOnFollowingDates", cultureInfo),
                    System.Net.WebUtility.HtmlEncode(employeeNameString), System.Net.WebUtility.HtmlEncode(absenceCodeString));
            }

            StringBuilder dateIntervals = new StringBuilder();

            // Calculate absence plan text and add it to the email message
            foreach (var absence in absences)
            {
                // Times appear only for timed absences: a timed one gives "<date> 08:00 -
                // 12:00<br>" in the current culture's short time form, an all-day one just
                // "<date><br>". Only FraDato is printed.
                var fromTimeString = absence.IsAllDayAbsence ? "" : " " + absence.FraKl.ToShortTimeString();
                var toTimeString = absence.IsAllDayAbsence ? "" : " - " + absence.TilKl.ToShortTimeString();

                var startAndEndTime = (absence.FraDato.ConvertToShortDateString() + fromTimeString) + toTimeString;
                dateIntervals.Append(startAndEndTime + "<br>");
            }

            // The date lines follow the heading directly.
            message += dateIntervals;
        }

        /// <summary>
        /// Builds the manager mail for a recurring absence as one summary line covering the whole
        /// span of the occurrences, using the same subject texts as the interval builder.
        /// </summary>
        private static void GetEmailToMgrContentsForRecurringAbsences(bool isUpdate, List<FravaersPlanCargo> absences,
            string languageSetting, EmployeeCargo loggedOnEmployee, FravaerskodeCargo absenceCodeCargo,
            out string message, out string subject, out string linkDescription)
        {
            var lowerCaseLanguageSetting = languageSetting?.ToLower();

            // All absence are same codes and same employee
            var absenceCargo = SupportLibrary.Extensions.ObjectExtensions.DeepCopy(absences[0]);

            // Set the absence start and end dates for all the recurring absences
            absenceCargo.FraDato = absences.Select(x => x.FraDato).Min();
            // The span runs from the earliest start to the latest end; occurrences on 1, 8 and 15
            // January give 1 January to 15 January.
            absenceCargo.TilDato = absences.Select(x => x.TilDato).Max();

            string absenceCodeString = absenceCodeCargo != null
                ? $"{absenceCargo.FravaerskodeId}: {absenceCodeCargo.FravaerskodeNavn}"
                : $"{absenceCargo.FravaerskodeId}";
            string employeeNameString =
                $"{loggedOnEmployee.ExternalEmployeeId}: {loggedOnEmployee.LastName}, {loggedOnEmployee.FirstName}";

            // An all-day span reads "<from> - <to>", a timed one "<from> 08:00 - <to> 12:00",
            // using the first absence's times.
            var fromTimeString = absenceCargo.IsAllDayAbsence ? "" : " " + absenceCargo.FraKl.ToShortTimeString();
            var toTimeString = absenceCargo.IsAllDayAbsence ? "" : " " + absenceCargo.TilKl.ToShortTimeString();
            var startAndEndTime = (absenceCargo.FraDato.ConvertToShortDateString() + fromTimeString) + " - " + (absenceCargo.TilDato.ConvertToShortDateString() + toTimeString);

            // With no language the resource properties are read directly; otherwise the same texts
            // are fetched by name for the culture.
            if (string.IsNullOrEmpty(lowerCaseLanguageSetting))
            {
                linkDescription = Resources.WinTid.ClickToGoToRequestedPlannedAbsence;
                subject = (isUpdate
                              ? Resources.WinTid.DeclinedPlannedAbsenceEditedByEmployee
                              : Resources.WinTid.NewPlannedAbsenceForEmployee) + " " + employeeNameString;
                message = string.Format(isUpdate
                                            ? Resources.WinTid.EmployeeHasEditedDeclinedRecurringAbsence
                                            : Resources.WinTid.EmployeeRequestsRecurringAbsence,
                    System.Net.WebUtility.HtmlEncode(employeeNameString), System.Net.WebUtility.HtmlEncode(absenceCodeString),
                    startAndEndTime);
            }
            else
            {
                var cultureInfo = EmailNotifierHelper.GetCultureInfoFromLocaleString(lowerCaseLanguageSetting);
                linkDescription = Resources.WinTid.ResourceManager.GetString("ClickToGoToRequestedPlannedAbsence", cultureInfo);
                var subjectResourceName =
                    isUpdate ? "DeclinedPlannedAbsenceEditedByEmployee" : "NewPlannedAbsenceForEmployee";
                var subjectFormat =
                    Resources.WinTid.ResourceManager.GetString(subjectResourceName, cultureInfo);
                subject = subjectFormat + " " + employeeNameString;

                var resourceName = isUpdate ? "EmployeeHasEditedDeclinedRecurringAbsence" : "EmployeeRequestsRecurringAbsence";
                var messageFormat = Resources.WinTid.ResourceManager.GetString(resourceName, cultureInfo);
                message = string.Format(messageFormat, System.Net.WebUtility.HtmlEncode(employeeNameString),
                    System.Net.WebUtility.HtmlEncode(absenceCodeString), startAndEndTime);
            }
        }

        /// <summary>
        /// Decides whether a manager notice should go out and returns the manager and language. It
        /// aborts with a true flag and nulls when the manager is missing, has a blank e-mail or is
        /// the employee themself, when the manager has no user record, when the manager's setup has
        /// EmailNotificationOnSaveAbsence off, or when that user record has no e-mail address.
        /// </summary>
        private (bool, EmployeeCargo loggedOnEmployeeManagerCargo, string message, string subject, string linkDescription, string languageCode) SetupForSendingPlannedAbsenceEmail(EmployeeCargo loggedOnEmployee, long loggedOnUserPositionId)
        {
            bool isAbortPlannedAbsenceEmailNotifier = false;
            // The manager is found from the logged-on user's position, not from the employee
            // record.
            EmployeeCargo loggedOnEmployeeManagerCargo = _employeeService.GetEmployeeManager(loggedOnUserPositionId);
            if (loggedOnEmployeeManagerCargo == null || string.IsNullOrWhiteSpace(loggedOnEmployeeManagerCargo.Email) || loggedOnEmployeeManagerCargo.EmployeeId == loggedOnEmployee.EmployeeId)
            {
                isAbortPlannedAbsenceEmailNotifier = true;
                return (isAbortPlannedAbsenceEmailNotifier, null, null, null, null, null);
            }

            // The manager's user record supplies the setup id, the user id for language settings
            // and a second address check.
            var plannedAbsenceManagerBruker = _brukerService.HentBruker(loggedOnEmployeeManagerCargo.EmployeeId);
            if (plannedAbsenceManagerBruker == null)
            {
                isAbortPlannedAbsenceEmailNotifier = true;
                return (isAbortPlannedAbsenceEmailNotifier, null, null, null, null, null);
            }

            // Setup is read for the manager's own application setup, so the manager's
            // configuration decides whether notices are sent.
            var applicationSetup = (ApplikasjonOppsettCargo)_setupService.HentOppsett(oppsettCargoTypeEnum.ApplicationSettingsWithRelations, plannedAbsenceManagerBruker.ApplikasjonsOppsettId);
            if (!applicationSetup.EmailNotificationOnSaveAbsence)
            {
                isAbortPlannedAbsenceEmailNotifier = true;
                return (isAbortPlannedAbsenceEmailNotifier, null, null, null, null, null);
            }

            if (string.IsNullOrEmpty(plannedAbsenceManagerBruker.EpostAdresse))
            {
                isAbortPlannedAbsenceEmailNotifier = true;
                return (isAbortPlannedAbsenceEmailNotifier, null, null, null, null, null);
            }

            var message = "";
            var subject = "";
            var linkDescription = "";
            // The manager's own language setting wins; otherwise the manager's setup language is
            // used as stored, without lower-casing.
            var languageCode =
                _employeeService.GetUserSettings(null, managerId: plannedAbsenceManagerBruker.BrukerId)?.LanguageCode ??
                applicationSetup.Spraakkode;
            return (isAbortPlannedAbsenceEmailNotifier, loggedOnEmployeeManagerCargo, message, subject, linkDescription, languageCode);
        }

        /// <summary>
        /// Returns event start and end. All-day absences use bare dates with an exclusive end day;
        /// timed absences combine date and clock time and convert to UTC. A recurrence model
        /// replaces both with its first occurrence.
        /// </summary>
        private (DateTime, DateTime) GetAbsenceEventStartEndForCalendar(FravaersPlanCargo absenceCargo,
            CalendarRecurrenceModel recurrenceModel)
        {
            DateTime start, end;
            if (absenceCargo.IsAllDayAbsence)
            {
                start = absenceCargo.FraDato.Date;
                end = absenceCargo.TilDato.Date;
                // iCalendar all-day ends are exclusive: 3 to 5 March becomes start 3 March, end 6
                // March. A single day keeps end equal to start.
                if (end.Date != start.Date)
                {
                    end = end.AddDays(1);
                }
            }
            else
            {
                // ToUniversalTime treats a Local or Unspecified value as local time, so 08:00
                // local becomes 07:00 UTC at a UTC+1 offset.
                start = absenceCargo.FraDato.Date.Add(absenceCargo.FraKl.TimeOfDay).ToUniversalTime();
                end = absenceCargo.TilDato.Date.Add(absenceCargo.TilKl.TimeOfDay).ToUniversalTime();
            }

            if (recurrenceModel != null)
            {
                // The first recurrence date replaces both ends, which throws if the model yields
                // no dates.
                end = start =
                    RecurrenceService
                        .GetRecurrencesDatesFromOptions(recurrenceModel)[0]; // Takes the first occurance of recurrence
                if (!absenceCargo.IsAllDayAbsence)
                {
                    // For timed recurrences only the clock times from FraKl and TilKl are put on
                    // that first date.
                    start = start.ReplaceTime(absenceCargo.FraKl);
                    end = end.ReplaceTime(absenceCargo.TilKl);
                }
            }

            return (start, end);
        }

        /// <summary>
        /// Points a cancellation at a grouped series. Without wholeRecurrence only the single
        /// instance is cancelled, through RecurrenceId; with it the whole series is cancelled.
        /// </summary>
        private static void HandleDeletingRecurrenceInstance(CalendarEvent calendarEvent, bool wholeRecurrence,
            FravaersPlanCargo absenceCargo)
        {
            // The series UID is the GroupingGuid, so the cancellation matches the event sent for
            // the whole group.
            calendarEvent.Uid = absenceCargo.GroupingGuid.ToString();
            if (!wholeRecurrence)
            {
                // The instance is picked out by the same start that GetAbsenceEventStartEndForCalendar
                // gives: the date alone for all-day absences, and the UTC date and time otherwise.
                calendarEvent.RecurrenceId = new CalDateTime(absenceCargo.IsAllDayAbsence
                    ? absenceCargo.FraDato.Date
                    : absenceCargo.FraDato.Date.Add(absenceCargo.FraKl.TimeOfDay).ToUniversalTime());
            }
        }
    }
}
