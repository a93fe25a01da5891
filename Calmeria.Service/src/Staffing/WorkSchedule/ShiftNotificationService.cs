/*
 * Builds and sends inbox notifications to employees when a shift is published, assigned,
 * unassigned, removed or changed. Each public method forwards to an internal overload that takes
 * an optional transaction. For the send paths, that overload first returns with a warning if no
 * PushNotificationManager was supplied. Otherwise, inside DataHelper.TransactionWrapper, it looks
 * up the shift's calculation scheme and date, loads that scheme's work-hour zone, resolves the
 * recipient and language, formats localized text and hands the messages to the push manager under
 * the same transaction. Published-shift sends produce one message per distinct employee; the other
 * kinds target a single employee.
 */
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Notification;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Notification;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.Notification;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;

namespace Calmeria.Service.Staffing.WorkSchedule;

/// <summary>
/// Holds only the injected push manager plus helper objects it creates itself, so each instance
/// reaches its data through its own ShiftNotificationSqlDb, BeregningskjemaService and
/// EmployeeService.
/// </summary>
public class ShiftNotificationService
{
    /// <summary>
    /// May be null; every Notify method checks it before touching the database and returns after
    /// logging a warning, so no lookups run and nothing is sent.
    /// </summary>
    private readonly PushNotificationManager _pushNotificationManager;
    private readonly ShiftNotificationSqlDb _shiftNotificationSqlDb = new();
    private readonly BeregningskjemaService _beregningSkjemaService = new();
    private readonly EmployeeService _employeeService = new();
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ShiftNotificationService));

    /// <summary>
    /// Looks up localized strings by key and culture from the WinTid resources in the assembly of
    /// the WinTid type. GetString returns null when a key is not found, which is why every lookup
    /// below falls back with ?? to the matching WinTid property.
    /// </summary>
    private static readonly ResourceManager ResourceManager = new ResourceManager("Calmeria.Resources.WinTid", typeof(Resources.WinTid).Assembly);

    public ShiftNotificationService(PushNotificationManager pushNotificationManager)
    {
        _pushNotificationManager = pushNotificationManager;
    }

    /// <summary>
    /// Passes a null transaction to the internal overload, leaving it to
    /// DataHelper.TransactionWrapper how a missing transaction is handled; every public method in
    /// this class follows the same pattern.
    /// </summary>
    public List<NotificationModel> ListEmployeesToNotifyOfPublishedShift(NotificationListingOptions options)
    {
        return ListEmployeesToNotifyOfPublishedShift(options, null);
    }

    internal List<NotificationModel> ListEmployeesToNotifyOfPublishedShift(NotificationListingOptions options, ITransactionHelper transaction)
    {
        // The rows returned can hold several entries for one employee id, for example one per
        // position and group. CreateNotificationMessagesForPublishedShift expects this when the
        // list is later passed back in as positionsToNotify.
        return DataHelper.TransactionWrapper(transaction, t => _shiftNotificationSqlDb.ListEmployeesToNotify(options, t));
    }

    public void NotifyEmployeesOfPublishedShift(WorkScheduleShift shift, List<NotificationModel> positionsToNotify, string customNotificationContent)
    {
        NotifyEmployeesOfPublishedShift(shift, positionsToNotify, customNotificationContent, null);
    }

    internal void NotifyEmployeesOfPublishedShift(WorkScheduleShift shift, List<NotificationModel> positionsToNotify, string customNotificationContent, ITransactionHelper transaction)
    {
        // Checked outside the transaction wrapper, so with no push manager the scheme lookup never
        // runs.
        if (_pushNotificationManager == null)
        {
            Log.Warn("No PushNotificationManager available, unable to notify employees of published shift.");
            return;
        }

        // The lookups and the send share transaction t, so the messages are handed over inside the
        // same unit of work as the reads.
        DataHelper.TransactionWrapper(transaction, t =>
        {

            (int schemeId, DateTime shiftDate) = _shiftNotificationSqlDb.GetCalculationSchemeIdAndDateForShift(shift.Id, t);

            // May be null when the scheme has no zone cargo; the text builders then use the
            // variant without start and end times.
            BeregningSkjemaSonerCargo shiftZoneCargo = GetShiftWorkHours(schemeId, t);

            // The lookup above uses shift.Id, while the helper takes the shift id for the link and
            // metadata from shift.OverviewData.PublishedShift.ReplacementShiftId.
            var notificationMessages = CreateListOfNotificationMessagesForPublishedShiftHelper(shift, shiftDate, shiftZoneCargo, positionsToNotify, customNotificationContent);

            _pushNotificationManager.SendNotifications(notificationMessages, t);
        });
    }

    public void NotifyEmployeesOfPublishedShifts(List<PublishedShiftForNotification> publishShifts)
    {
        NotifyEmployeesOfPublishedShifts(publishShifts, null);
    }

    internal void NotifyEmployeesOfPublishedShifts(List<PublishedShiftForNotification> publishShifts, ITransactionHelper transaction)
    {
        if (_pushNotificationManager == null)
        {
            Log.Warn("No PushNotificationManager available, unable to notify employees of published shift.");
            return;
        }

        DataHelper.TransactionWrapper(transaction, t =>
        {
            // One batch lookup keyed by each published shift's ReplacementShiftId, which avoids
            // one query per shift. The loop below indexes this dictionary directly, so a shift
            // whose id is missing from the result throws KeyNotFoundException.
            Dictionary<long, (int SchemeId, DateTime ShiftDate)> schemeAndDateFromShiftIds = _shiftNotificationSqlDb
                .GetCalculationSchemeIdAndDateForShifts(publishShifts.Select(x => x.PublishedShift.ReplacementShiftId), t);

            // Deduplicates so each scheme's zones load once; for example, shifts on schemes 5, 5
            // and 7 give [5, 7].
            List<int> uniqueListOfSchemeIds = schemeAndDateFromShiftIds.Values.Select(x => x.SchemeId).Distinct().ToList();

            // ToDictionary keys the cargos by SkjemaNr. A scheme with no returned cargo is simply
            // absent, and two cargos with the same SkjemaNr would make ToDictionary throw.
            Dictionary<int, BeregningSkjemaSonerCargo> shiftZoneCargos = GetShiftWorkHours(uniqueListOfSchemeIds, t);

            List<NotificationMessage> notificationMessages = new();

            // Collects messages from every shift into one list before sending; custom content is
            // always null on this batch path.
            foreach (PublishedShiftForNotification publishedShift in publishShifts)
            {
                (int schemeId, DateTime shiftDate) = schemeAndDateFromShiftIds[publishedShift.PublishedShift.ReplacementShiftId];
                // When the scheme is absent, TryGetValue leaves shiftZoneCargo null, and that
                // shift's messages are formatted without work hours instead of failing.
                shiftZoneCargos.TryGetValue(schemeId, out BeregningSkjemaSonerCargo shiftZoneCargo); // Can return null

                var notificationMessagesPerShift = CreateListOfNotificationMessagesForPublishedShiftHelper(publishedShift.PublishedShift, shiftDate, shiftZoneCargo, publishedShift.EmployeesToNotify, null);

                notificationMessages.AddRange(notificationMessagesPerShift);
            }

            // A single SendNotifications call covers all shifts, after every message has been
            // built.
            _pushNotificationManager.SendNotifications(notificationMessages, t);
        });
    }

    public void NotifyEmployeeUnassignedFromShift(long positionId, long publishedShiftId)
    {
        NotifyEmployeeUnassignedFromShift(positionId, publishedShiftId, null);
    }

    /// <summary>
    /// Resolves the scheme and date from the published shift id and tells the position's employee
    /// they were taken off the shift.
    /// </summary>
    internal void NotifyEmployeeUnassignedFromShift(long positionId, long publishedShiftId, ITransactionHelper transaction)
    {
        if (_pushNotificationManager == null)
        {
            Log.Warn("No PushNotificationManager available, unable to notify employee shift assignment removal");
            return;
        }

        DataHelper.TransactionWrapper(transaction, t =>
        {
            (int schemeId, DateTime shiftDate) = _shiftNotificationSqlDb.GetCalculationSchemeIdAndDateFromPublishedShiftId(publishedShiftId, t);

            // A null cargo here makes the message drop the time range.
            BeregningSkjemaSonerCargo shiftZoneCargo = GetShiftWorkHours(schemeId, t);

            // We need the employeeId to be able to send the notification, and positionId is not known to the inbox
            int employeeId = _employeeService.GetEmployeeByPositionId(positionId, t, false).EmployeeId;

            // Find language setting for employee
            string languageCode = _employeeService.GetPositionLanguageSetting(positionId, t);

            // No shift id is passed, so the link is built from the date alone and the message
            // carries no metadata.
            NotificationMessage notificationMessage = CreateShiftUnassignedNotificationMessage(languageCode, shiftDate, shiftZoneCargo, employeeId);

            _pushNotificationManager.SendNotification(notificationMessage, t);
        });
    }

    public void NotifyEmployeeOfRemovedShift(long positionId, long shiftTypeId, DateTime shiftDate)
    {
        NotifyEmployeeOfRemovedShift(positionId, shiftTypeId, shiftDate, null);
    }

    /// <summary>
    /// Unlike the other paths, the date comes from the caller and the scheme is found from the
    /// shift type, because there is no shift row to read.
    /// </summary>
    internal void NotifyEmployeeOfRemovedShift(long positionId, long shiftTypeId, DateTime shiftDate, ITransactionHelper transaction)
    {
        if (_pushNotificationManager == null)
        {
            Log.Warn("No PushNotificationManager available, unable to notify employee shift assignment removal");
            return;
        }

        DataHelper.TransactionWrapper(transaction, t =>
        {
            int? schemeId = _shiftNotificationSqlDb.GetCalculationSchemeIdFromShiftTypeId(shiftTypeId, t);
            // When the shift type maps to no scheme, the method returns inside the transaction and
            // no notification is sent.
            if(schemeId == null)
            {
                return;
            }

            BeregningSkjemaSonerCargo shiftZoneCargo = GetShiftWorkHours(schemeId.Value, t);

            // We need the employeeId to be able to send the notification, and positionId is not known to the inbox
            int employeeId = _employeeService.GetEmployeeByPositionId(positionId, t, false).EmployeeId;

            // Find language setting for employee
            string languageCode = _employeeService.GetPositionLanguageSetting(positionId, t);

            // Reuses the unassigned text and type, so removal and unassignment look the same to
            // the employee.
            NotificationMessage notificationMessage = CreateShiftUnassignedNotificationMessage(languageCode, shiftDate, shiftZoneCargo, employeeId);

            _pushNotificationManager.SendNotification(notificationMessage, t);
        });
    }

    public void NotifyEmployeeAssignedToPublishedShift(long positionId, long publishedShiftId)
    {
        NotifyEmployeeAssignedToPublishedShift(positionId, publishedShiftId, null);
    }

    /// <summary>
    /// Sends one ShiftAssigned message whose link and metadata point at publishedShiftId.
    /// </summary>
    internal void NotifyEmployeeAssignedToPublishedShift(long positionId, long publishedShiftId, ITransactionHelper transaction)
    {
        if (_pushNotificationManager == null)
        {
            Log.Warn("No PushNotificationManager available, unable to notify employee shift assignment.");
            return;
        }

        DataHelper.TransactionWrapper(transaction, t =>
        {
            (int schemeId, DateTime shiftDate) = _shiftNotificationSqlDb.GetCalculationSchemeIdAndDateFromPublishedShiftId(publishedShiftId, t);

            BeregningSkjemaSonerCargo shiftZoneCargo = GetShiftWorkHours(schemeId, t);

            // We need the employeeId to be able to send the notification, and positionId is not known to the inbox
            int employeeId = _employeeService.GetEmployeeByPositionId(positionId, t, false).EmployeeId;

            // Find language setting for employee
            string languageCode = _employeeService.GetPositionLanguageSetting(positionId, t);

            // publishedShiftId becomes both the link target and the metadata string.
            var notificationMessage = CreateShiftAssignmentNotificationMessage(languageCode, shiftDate, shiftZoneCargo, employeeId, publishedShiftId);

            _pushNotificationManager.SendNotification(notificationMessage, t);
        });
    }

    /// <summary>
    /// Has no public overload, so only callers inside the assembly reach it. It sends the same
    /// ShiftAssigned text as an assignment, linked to shiftId.
    /// </summary>
    internal void NotifyEmployeeOfChangedShift(long positionId, long shiftId, ITransactionHelper transaction)
    {
        if (_pushNotificationManager == null)
        {
            Log.Warn("No PushNotificationManager available, unable to notify employee shift assignment.");
            return;
        }

        // Date and scheme come from the shift id rather than a published shift id.
        DataHelper.TransactionWrapper(transaction, t =>
        {
            (int schemeId, DateTime shiftDate) = _shiftNotificationSqlDb.GetCalculationSchemeIdAndDateFromShiftId(shiftId, t);

            BeregningSkjemaSonerCargo shiftZoneCargo = GetShiftWorkHours(schemeId, t);

            // We need the employeeId to be able to send the notification, and positionId is not known to the inbox
            int employeeId = _employeeService.GetEmployeeByPositionId(positionId, t, false).EmployeeId;

            // Find language setting for employee
            string languageCode = _employeeService.GetPositionLanguageSetting(positionId, t);

            // shiftId fills the link target and metadata in place of a published shift id.
            var notificationMessage = CreateShiftAssignmentNotificationMessage(languageCode, shiftDate, shiftZoneCargo, employeeId, shiftId);

            _pushNotificationManager.SendNotification(notificationMessage, t);
        });
    }

    public NotificationMessageContentWithFooter GetDefaultPublishShiftNotificationMessageContent(long shiftId)
    {
        return GetDefaultPublishShiftNotificationMessageContent(shiftId, null);
    }

    /// <summary>
    /// Returns the default title, body and footer as separate parts, without any custom text, so
    /// they can be shown apart from a real send.
    /// </summary>
    internal NotificationMessageContentWithFooter GetDefaultPublishShiftNotificationMessageContent(long shiftId, ITransactionHelper transaction)
    {
        return DataHelper.TransactionWrapper(transaction, t =>
        {
            (int schemeId, DateTime shiftDate) = _shiftNotificationSqlDb.GetCalculationSchemeIdAndDateForShift(shiftId, t);

            BeregningSkjemaSonerCargo shiftZoneCargo = GetShiftWorkHours(schemeId, t);

            // A null language code makes this use the current thread's UI culture rather than any
            // employee's language.
            var cultureInfo = GetCultureInfoOrCurrent(null);

            return new NotificationMessageContentWithFooter(
                GetPublishedShiftDefaultNotificationTitle(shiftDate, cultureInfo),
                GetPublishedShiftNotificationDefaultContent(shiftDate, shiftZoneCargo, cultureInfo),
                GetPublishedShiftNotificationDefaultContentFooter(cultureInfo));
        });
    }

    /// <summary>
    /// Both overloads reduce their different shift shapes to the ReplacementShiftId and share one
    /// builder.
    /// </summary>
    private List<NotificationMessage> CreateListOfNotificationMessagesForPublishedShiftHelper(WorkScheduleShift shift, DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, List<NotificationModel> positionsToNotify, string customNotificationContent)
    {
        var shiftId = shift.OverviewData.PublishedShift.ReplacementShiftId;

        return CreateNotificationMessagesForPublishedShift(shiftDate, zoneCargo, shiftId, positionsToNotify, customNotificationContent);
    }

    /// <summary>
    /// This overload reads ReplacementShiftId directly from the overview shift.
    /// </summary>
    private List<NotificationMessage> CreateListOfNotificationMessagesForPublishedShiftHelper(WorkScheduleOverviewPublishedShift shift, DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, List<NotificationModel> employeesToNotify, string customNotificationContent)
    {
        var shiftId = shift.ReplacementShiftId;

        return CreateNotificationMessagesForPublishedShift(shiftDate, zoneCargo, shiftId, employeesToNotify, customNotificationContent);
    }

    /// <summary>
    /// Creates a list of notification messages based on the supplied shift.
    /// Handles if the notification is sent in multiple languages.
    /// </summary>
    /// <param name="shiftDate">Shift date</param>
    /// <param name="zoneCargo">Shift start/stop time zone</param>
    /// <param name="shiftId">Shift id</param>
    /// <param name="employeesToNotify">Employees to notify, could be more than 1 pr. employeeId</param>
    /// <param name="customNotificationContent">Custom local notification text</param>
    private List<NotificationMessage> CreateNotificationMessagesForPublishedShift(DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, long shiftId, List<NotificationModel> employeesToNotify, string customNotificationContent)
    {
        // Distinct keeps first-seen order; rows for employees 7, 7 and 9 give [7, 9], so each
        // employee gets exactly one message.
        List<int> distinctListOfEmployeeIds = employeesToNotify.Select(x => x.EmployeeId).Distinct().ToList();

        // GroupBy on the stored procedure response will not work.
        // This stored procedure will have 1+ rows pr. unique employeeId (based on which positions the user
        // has been assigned to that are part of a position group that belongs to the shift)
        // Essentially it will have 1 row pr. employeeId+positionId (GroupId 1) + N other rows ((N rows if number of position groups on that schedule is equal to N)
        // TL;DR: this stored procedure can return multiple languageId's for 1 unique EmployeeId
        var notificationModelsPerEmployee = employeesToNotify.GroupBy(x => x.EmployeeId).ToDictionary(x => x.Key, y => y);

        // Every id in the distinct list came from employeesToNotify, so its group exists and the
        // dictionary lookup below cannot miss.
        List<NotificationMessage> messages = new List<NotificationMessage>();
        foreach (var employeeId in distinctListOfEmployeeIds)
        {
            // Takes the first row's language for the employee. For rows (7, "nb") and (7, "en"),
            // employee 7 gets a single message in "nb".
            string languageCode = notificationModelsPerEmployee[employeeId].First().LanguageCode;

            // NOTE: customNotificationContent is currently not supported when multiple languages are used
            // There is no way to identify WHICH positions triggered the shift being available (or will have to query information that currently is not returned).
            // For instance; The shift was legacy, i.e. it will probably be sent to either no positions (due to database constraints),
            // or sent to ALL positions. Hence - if the user is in lang 1 and 2, and the shift is legacy, the user will get a notification in lang 1 and 2
            // And there is no way for the user to know which language the custom text is written at.
            var messageForEmployee = CreatePublishedShiftNotificationMessage(languageCode, shiftDate, zoneCargo, employeeId, shiftId, customNotificationContent);

            // Each message is built independently, and the same custom text is attached whatever
            // language the employee gets.
            messages.Add(messageForEmployee);
        }

        return messages;
    }

    /// <summary>
    /// Wraps the single id in a list and uses FirstOrDefault, so a scheme with no cargo yields null
    /// rather than an exception.
    /// </summary>
    private BeregningSkjemaSonerCargo GetShiftWorkHours(int schemeId, ITransactionHelper t)
    {
        return _beregningSkjemaService.GetWorkSchemaZonesCargosForSchemas(new List<int> { schemeId }, t).FirstOrDefault();
    }

    /// <summary>
    /// Used by the batch path, where callers look each scheme up with TryGetValue.
    /// </summary>
    private Dictionary<int, BeregningSkjemaSonerCargo> GetShiftWorkHours(List<int> schemeIdList, ITransactionHelper t)
    {
        return _beregningSkjemaService.GetWorkSchemaZonesCargosForSchemas(schemeIdList, t).ToDictionary(x => x.SkjemaNr, y => y);
    }

    /// <summary>
    /// Culture comes from the employee's language code, or the current UI culture when it is null
    /// or empty.
    /// </summary>
    private NotificationMessage CreatePublishedShiftNotificationMessage(string languageCode, DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, int employeeId, long shiftId, string customNotificationContent)
    {
        CultureInfo cultureInfo = GetCultureInfoOrCurrent(languageCode);

        NotificationMessageContent content = CreatePublishedShiftNotificationTitleAndContent(shiftDate, zoneCargo, cultureInfo, customNotificationContent);

        return CreateNotification(shiftDate, employeeId, content.Title, content.Content, shiftId, NotificationTypeEnum.ShiftPublished);
    }

    /// <summary>
    /// Builds a ShiftAssigned message with a link to the given shift.
    /// </summary>
    private NotificationMessage CreateShiftAssignmentNotificationMessage(string languageCode, DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, int employeeId, long shiftId)
    {
        CultureInfo cultureInfo = GetCultureInfoOrCurrent(languageCode);

        (string notificationTitle, string notificationContent) = CreateShiftAssignedNotificationTitleAndContent(shiftDate, zoneCargo, cultureInfo);

        return CreateNotification(shiftDate, employeeId, notificationTitle, notificationContent, shiftId, NotificationTypeEnum.ShiftAssigned);
    }

    /// <summary>
    /// Passes a null shift id, so the link has no shift and the metadata is null.
    /// </summary>
    private NotificationMessage CreateShiftUnassignedNotificationMessage(string languageCode, DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, int employeeId)
    {
        CultureInfo cultureInfo = GetCultureInfoOrCurrent(languageCode);

        (string notificationTitle, string notificationContent) = CreateShiftUnassignedNotificationTitleAndContent(shiftDate, zoneCargo, cultureInfo);

        return CreateNotification(shiftDate, employeeId, notificationTitle, notificationContent, null, NotificationTypeEnum.ShiftUnassigned);
    }

    /// <summary>
    /// Every message is sent as a super-user sender built from the current audit identity's
    /// BrukerId, to a single employee recipient, and opens a page when acted on.
    /// </summary>
    private static NotificationMessage CreateNotification(DateTime shiftDate, int employeeId, string title, string messageContent, long? shiftId, NotificationTypeEnum notificationType)
    {
        var sender = NotificationSender.CreateSuperUserSender(AuditLogService.GetIdentity().BrukerId);

        var recipient = NotificationRecipient.CreateEmployeeRecipient(employeeId);

        var notificationContent = new SimpleMessageContent(title, messageContent);

        // The relative link is built from the date and the optional shift id; a null id is
        // forwarded as is.
        var url = ShiftNotificationUrlHelper.GetRelativeUrl(shiftDate, shiftId);

        // metadata is the shift id as a string, or null when no shift id is given.
        var notification = NotificationMessage.CreateNew(sender, recipient, notificationContent, notificationType, InboxActionType.OpenPage, url,
            metadata: shiftId?.ToString());

        return notification;
    }

    /// <summary>
    /// CultureInfo based on a languageCode (if supplied and not NULL), or the configured system language
    /// </summary>
    /// <param name="languageCode">e.g. 'nb' or 'no'</param>
    /// <returns>CultureInfo instance</returns>
    private static CultureInfo GetCultureInfoOrCurrent(string languageCode)
    {
        // Default used when no language code is given, taken from the calling thread.
        CultureInfo cultureInfo = Thread.CurrentThread.CurrentUICulture;

        if (!string.IsNullOrEmpty(languageCode))
        {
            // An unrecognized code makes the CultureInfo constructor throw
            // CultureNotFoundException, which is not caught here and so ends the surrounding call.
            cultureInfo = new CultureInfo(languageCode);
        }

        return cultureInfo;
    }


    /// <summary>
    /// The title fills placeholder {0} with the short date. The content fills {0} with the date,
    /// {1} with the start and {2} with the end when work hours exist, and only {0} otherwise.
    /// </summary>
    private static (string title, string content) CreateShiftUnassignedNotificationTitleAndContent(DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, CultureInfo cultureInfo)
    {
        var title = string.Format(
            ResourceManager.GetString("Wintid_Staffing_Published_Shift_Unassigned_Notification_Title", cultureInfo) ?? WinTid.Wintid_Staffing_Published_Shift_Unassigned_Notification_Title,
            shiftDate.ToWinTidShortDateString(cultureInfo));

        string content;

        if (ShiftHasWorkHours(zoneCargo))
        {
            // Only the time of day is used, so the date part of the zone values is ignored; a
            // start at 07:00 on any date yields 07:00.
            TimeSpan startTime = zoneCargo.FravaerSoneStart.TimeOfDay;
            TimeSpan endTime = zoneCargo.FravaerSoneSlutt.TimeOfDay;

            // Times in the unassigned and assigned texts are formatted with a null culture, while
            // the published-shift content passes cultureInfo.
            content = string.Format(
                ResourceManager.GetString("Wintid_Staffing_Published_Shift_Unassigned_Notification_Content", cultureInfo) ?? WinTid.Wintid_Staffing_Published_Shift_Unassigned_Notification_Content,
                shiftDate.ToWinTidShortDateString(cultureInfo), startTime.ToTimeOfDayString(null), endTime.ToTimeOfDayString(null));
        }
        else
        {
            // Falls back to the shorter text with the date alone when the zone is null or either
            // end is empty.
            content = string.Format(
                ResourceManager.GetString("Wintid_Staffing_Published_Shift_Unassigned_Notification_Content_NoWorkhours", cultureInfo) ?? WinTid.Wintid_Staffing_Published_Shift_Unassigned_Notification_Content_NoWorkhours,
                shiftDate.ToWinTidShortDateString(cultureInfo));
        }


        return (title, content);
    }

    /// <summary>
    /// Same structure and placeholders as the unassigned builder, but with the assigned resource
    /// keys.
    /// </summary>
    private static (string title, string content) CreateShiftAssignedNotificationTitleAndContent(DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, CultureInfo cultureInfo)
    {
        var title = string.Format(
            ResourceManager.GetString("Wintid_Staffing_Published_Shift_Assigned_Notification_Title", cultureInfo) ?? WinTid.Wintid_Staffing_Published_Shift_Assigned_Notification_Title,
            shiftDate.ToWinTidShortDateString(cultureInfo));

        string content;

        if (ShiftHasWorkHours(zoneCargo))
        {
            TimeSpan startTime = zoneCargo.FravaerSoneStart.TimeOfDay;
            TimeSpan endTime = zoneCargo.FravaerSoneSlutt.TimeOfDay;

            // Passes the date as {0}, the start time as {1} and the end time as {2} into the
            // localized template.
            content = string.Format(
                ResourceManager.GetString("Wintid_Staffing_Published_Shift_Assigned_Notification_Content", cultureInfo) ?? WinTid.Wintid_Staffing_Published_Shift_Assigned_Notification_Content,
                shiftDate.ToWinTidShortDateString(cultureInfo), startTime.ToTimeOfDayString(null), endTime.ToTimeOfDayString(null));
        }
        else
        {
            // Used when the zone is null or an end is empty; only the date is filled in.
            content = string.Format(
                ResourceManager.GetString("Wintid_Staffing_Published_Shift_Assigned_Notification_Content_NoWorkhours", cultureInfo) ?? WinTid.Wintid_Staffing_Published_Shift_Assigned_Notification_Content_NoWorkhours,
                shiftDate.ToWinTidShortDateString(cultureInfo));
        }


        return (title, content);
    }

    /// <summary>
    /// The result is the default title plus a body made of the default content, optional custom
    /// text and the footer.
    /// </summary>
    private static NotificationMessageContent CreatePublishedShiftNotificationTitleAndContent(DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, CultureInfo cultureInfo, string customNotificationContent)
    {
        var title = GetPublishedShiftDefaultNotificationTitle(shiftDate, cultureInfo);

        var content = GetPublishedShiftNotificationDefaultContent(shiftDate, zoneCargo, cultureInfo);

        // Strips surrounding CR, LF and spaces and then adds one line break, so "Bring ID\r\n\r\n"
        // becomes "Bring ID\r\n". Null, empty or whitespace-only custom text adds nothing.
        var customContent = !string.IsNullOrWhiteSpace(customNotificationContent) ? $"{customNotificationContent.Trim('\r', '\n', ' ')}\r\n" : ""; // To avoid double \r\n\r\n if too many newlines between content and new content

        // With custom text "Bring ID", the body becomes content, "\r\n", "Bring ID\r\n" and then
        // the footer; without it, the footer follows the content after one line break.
        content = content + "\r\n" + customContent + GetPublishedShiftNotificationDefaultContentFooter(cultureInfo);

        return new NotificationMessageContent(title, content);
    }

    /// <summary>
    /// Shared by sent messages and the default-content preview, so both use the same title.
    /// </summary>
    private static string GetPublishedShiftDefaultNotificationTitle(DateTime shiftDate, CultureInfo cultureInfo)
    {
        return string.Format(
            ResourceManager.GetString("Wintid_Staffing_Shift_Published_Notification_Title", cultureInfo) ?? WinTid.Wintid_Staffing_Shift_Published_Notification_Title,
            shiftDate.ToWinTidShortDateString(cultureInfo));
    }
    /// <summary>
    /// Unlike the assigned and unassigned texts, the start and end times here are formatted with
    /// the chosen culture.
    /// </summary>
    private static string GetPublishedShiftNotificationDefaultContent(DateTime shiftDate, BeregningSkjemaSonerCargo zoneCargo, CultureInfo cultureInfo)
    {
        string content;

        if (ShiftHasWorkHours(zoneCargo))
        {
            TimeSpan startTime = zoneCargo.FravaerSoneStart.TimeOfDay;
            TimeSpan endTime = zoneCargo.FravaerSoneSlutt.TimeOfDay;

            // The placeholders are {0} for the date, {1} for the start and {2} for the end.
            content = string.Format(
            ResourceManager.GetString("Wintid_Staffing_Shift_Published_Notification_Content", cultureInfo) ?? WinTid.Wintid_Staffing_Shift_Published_Notification_Content,
                shiftDate.ToWinTidShortDateString(cultureInfo), startTime.ToTimeOfDayString(cultureInfo), endTime.ToTimeOfDayString(cultureInfo));
        }
        else
        {
            // Chosen when the zone is missing or lacks a start or end; only the date is filled in.
            content = string.Format(
                ResourceManager.GetString("Wintid_Staffing_Shift_Published_Notification_Content_NoWorkhours", cultureInfo) ?? WinTid.Wintid_Staffing_Shift_Published_Notification_Content_NoWorkhours,
                shiftDate.ToWinTidShortDateString(cultureInfo));
        }

        return content;
    }

    /// <summary>
    /// Returned as is, with no placeholders to fill.
    /// </summary>
    private static string GetPublishedShiftNotificationDefaultContentFooter(CultureInfo cultureInfo)
    {
        return ResourceManager.GetString("Wintid_Staffing_Shift_Published_Notification_Content_Footer", cultureInfo) ?? WinTid.Wintid_Staffing_Shift_Published_Notification_Content_Footer;
    }

    /// <summary>
    /// Requires a non-null zone whose start and end are both not empty according to IsWintidEmpty;
    /// if either end is empty, the texts leave out the time range.
    /// </summary>
    private static bool ShiftHasWorkHours(BeregningSkjemaSonerCargo zoneCargo)
    {
        return zoneCargo != null && !zoneCargo.FravaerSoneStart.IsWintidEmpty() && !zoneCargo.FravaerSoneSlutt.IsWintidEmpty();
    }
}
