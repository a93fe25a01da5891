namespace Calmeria.Service.Notification
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Mail;
    using System.Threading;
    using System.Threading.Tasks;
    using Cargo.Felles;
    using Cargo.Notification;
    using Cargo.Notification.WebPush;
    using Person;
    using SmsNotifier;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;
    using Calmeria.Cargo.Notification;
    using Calmeria.Cargo.Person;
    using static SupportLibrary.Logging.TraceLogManager;
    using LogAttribute = SupportLibrary.Logging.LogAttribute;

    public class PushNotificationManager
    {

        /// <summary>
        /// One logger for the whole class; messages that should also reach the optional status
        /// callback go through CallBackAndLog instead of calling Log directly.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PushNotificationManager));
        /// <summary>
        /// Fallback order for Employee recipients, used only when the preferred type is not
        /// available; the first entry that is both system- and user-available is chosen.
        /// </summary>
        public static List<PushNotificationType> EmployeePushNotificationPriorityList = new()
        {
            PushNotificationType.WebPush,
            PushNotificationType.Sms,
            PushNotificationType.Email
        };

        /// <summary>
        /// Fallback order for every recipient type other than Employee (in practice SuperUser,
        /// since other types throw earlier).
        /// </summary>
        public static List<PushNotificationType> SuperUserPushNotificationPriorityList = new()
        {
            PushNotificationType.WebPush,
            PushNotificationType.Email,
            PushNotificationType.Sms // Sms last for superusers, no point trying to contact them via
                                     // SMS (unless they're also employees), if they're not online
                                     // they'll see the notification in the inbox if they enter the
                                     // system
        };

        private Task _workerTask;
        /// <summary>
        /// Starts true and is flipped only by SetProcessingStatus; StopWorker reads it to decide
        /// whether to wait briefly before cancelling.
        /// </summary>
        public bool IsIdle { get; set; } = true;

        /// <summary>
        /// Holds notification ids only; the worker reloads each notification from the database, so
        /// the queue never carries stale message content.
        /// </summary>
        public readonly BlockingCollection<int> MessageQueue = new BlockingCollection<int>();
        private ISmsSender SmsSender { get; set; }
        private Email.IEmailService EmailService { get; set; }
        private IWebPushSender WebPushSender { get; set; }
        private PersonService PersonService { get; set; } = new PersonService();
        /// <summary>
        /// Created here and replaced in StartWorker; StopWorker sets it to null, which is how
        /// StopWorker knows a worker has already been stopped.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly NotificationService _notificationService = new NotificationService();
        private readonly WebPushService _webPushService = new WebPushService();

        // ReSharper disable once MemberCanBeProtected.Global
        // It is possibly used from an external program like ASP.NET, so shouldn't hide it just
        // because VS0.NET doesn't see it being used
        /// <summary>
        /// Constructor that starts a worker task to monitor the push notification queue and
        /// automatically send push notifications. Do not use in an ASP.NET Environment, as it will
        /// most likely block IIS.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public PushNotificationManager()
        {
            // The worker starts before InitializeServices has run, so a message already queued
            // could reach ProcessMessage while the senders and the Is*Supported flags are still
            // unset.
            _workerTask = Task.Factory.StartNew(() =>
            {
                ProcessNotificationMessages(_cancellationTokenSource.Token);
            }, TaskCreationOptions.LongRunning);

            InitializeServices();
        }

        public bool IsWebPushSupported { get; set; }

        public bool IsSmsSupported { get; set; }

        public bool IsEmailSupported { get; set; }

        private Action<string> StatusCallback { get; }

        // ReSharper disable once MemberCanBeProtected.Global
        // It is possibly used from an external program like ASP.NET, so shouldn't hide it just
        // because VS0.NET doesn't see it being used
        /// <summary>
        /// Constructor that starts a worker task to monitor the push notification queue and
        /// automatically send push notifications. Do not use in an ASP.NET Environment, as it will
        /// most likely block IIS.
        /// </summary>
        /// <param name="statusCallback"></param>
        // ReSharper disable once UnusedMember.Global
        public PushNotificationManager(Action<string> statusCallback)
            : this() => StatusCallback = statusCallback;

        /// <summary>
        /// Inserts a notification into the notificaiton inbox, and, depending on the settings of
        /// the notification and the preferences of the recipient, may also add a notification to
        /// the queue for pushing the notification
        /// </summary>
        /// <param name="message">The message to save to the inbox and possibly push</param>
        /// <returns>notificationId of the message inserted</returns>
        public virtual int SendNotification(NotificationMessage message)
            => SendNotification(message, transaction: null);

        /// <summary>
        /// Inserts a notification into the notificaiton inbox, and, depending on the settings of
        /// the notification and the preferences of the recipient, may also add a notification to
        /// the queue for pushing the notification
        /// </summary>
        /// <param name="message">The notification to save and push</param>
        /// <param name="transaction">The transaction to insert the notification in</param>
        /// <returns>The notificationId of the notification inserted</returns>
        public virtual int SendNotification(NotificationMessage message, ITransactionHelper transaction)
        {
            // The single message is pushed through the batch path so both overloads share one
            // transaction and queueing logic; NotificationId is read afterwards because saving to
            // the inbox is what assigns it.
            SendNotifications([message], transaction);

            return message.NotificationId;
        }

        /// <summary>
        /// Will Insert all notifications into the notifications inbox, and, depending on the
        /// settings of the notification and the preferences of the recipient, may also add a
        /// notification to the queue for pushing each notification.
        /// </summary>
        /// <param name="messages">The messages to save and push</param>
        public virtual void SendNotifications(List<NotificationMessage> messages)
            => SendNotifications(messages, transaction: null);

        /// <summary>
        /// Will Insert all notifications into the notifications inbox, and, depending on the
        /// settings of the notification and the preferences of the recipient, may also add a
        /// notification to the queue for pushing each notification.
        /// </summary>
        /// <param name="messages">The messages to save and push</param>
        /// <param name="transaction">The transaction to insert the notifications in</param>
        public virtual void SendNotifications(List<NotificationMessage> messages, ITransactionHelper transaction)
            => DataHelper.TransactionWrapper(transaction, t =>
            {
                // Saving must come first, since the ids added to the queue below are only known
                // once the messages are in the inbox.
                _notificationService.SaveNotificationsToInbox(messages, t);

                // Save a local copy of the messages that should be pushed, in case the
                // MessageQueue.Count is less than the pushed notifications (because they've
                // already been removed from the queue
                var pushedMessages = messages.Where(x => x.ShouldBePushed).ToList();

                // Ids are queued only once the transaction (the caller's, if given) has
                // committed, so the worker finds the rows.
                t.AddTaskToRunInBackgroundWhenTransactionCompletes(() =>
                {
                    foreach (var msg in pushedMessages)
                    {
                        MessageQueue.Add(msg.NotificationId);
                    }

                    if (Log.IsDebugEnabled)
                    {
                        // Queue count can be lower than the number just added because the worker may
                        // already have consumed some of them.
                        Log.Debug($"{pushedMessages.Count()} new notifications added to queue. Queue currently contains {MessageQueue.Count} notifications.");
                    }
                });
            });

        /// <summary>
        /// Raises the event only on a real change: busy is signalled when going from idle to busy,
        /// and idle only once the queue is empty, so a message waiting behind the current one keeps
        /// the manager busy.
        /// </summary>
        private void SetProcessingStatus(bool currentlyProcessingMessage)
        {
            if (currentlyProcessingMessage && IsIdle)
            {
                this.IsIdle = false;
                RaiseIdleEvent(isIdle: false);
                return;
            }

            // If there are no items left in the queue and we are currently not processing a
            // message, raise the idle event
            if (!currentlyProcessingMessage && MessageQueue.Count == 0)
            {
                this.IsIdle = true;
                RaiseIdleEvent(isIdle: true);
                return;
            }
        }

        private void ProcessNotificationMessages(CancellationToken cancellationToken)
        {
            try
            {
                // Blocks until an id arrives; cancelling the token ends the wait by throwing
                // OperationCanceledException, handled below.
                foreach (var messageId in MessageQueue.GetConsumingEnumerable(cancellationToken))
                {
                    SetProcessingStatus(true);
                    CallBackAndLog(LoggingLevelsEnum.DEBUG, $"Received a notification to push with id {messageId}");

                    try
                    {
                        // A failure for one message is logged and swallowed so a single bad
                        // notification never stops the worker.
                        ProcessMessage(messageId);
                    }
                    catch (Exception e)
                    {
                        Log.TraceCatch(e);

                        // Intentionally not rethrowing this exception, continue with the message queue instead
                        CallBackAndLog(LoggingLevelsEnum.ERROR, $"Error occurred while processing message id {messageId}. Ignoring error, processing any other messages in the queue.", e);
                    }

                    // Cancellation is also checked between messages, so a request made while
                    // processing ends the loop after the current message instead of waiting for
                    // the next one.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        CallBackAndLog(LoggingLevelsEnum.INFO, $"{nameof(PushNotificationManager)}.ProcessNotification received request to cancel listening for notifications to push. Will no longer process push notifications until app/service is restarted.");
                        SetProcessingStatus(false);
                        break;
                    }

                    SetProcessingStatus(false);
                }
            }
            catch (OperationCanceledException e)
            {
                Log.TraceCatch(e);
                CallBackAndLog(LoggingLevelsEnum.INFO, $"{nameof(PushNotificationManager)}.ProcessNotification received OperationCancelledException. Will no longer process push notifications until app/service is restarted.");
            }
            catch (Exception e)
            {
                CallBackAndLog(LoggingLevelsEnum.ERROR, $"Error occurred while handling push notifications. Will no longer process push notifications until app/service is restarted", e);
                // Any other failure ends the worker for good; rethrowing leaves the task faulted,
                // which StopWorker checks for.
                throw;
            }

            SetProcessingStatus(false);
        }

        public async Task StartWorker()
        {
            StatusCallback?.Invoke("StartWorker called");

            // Only a null task lets a new worker start, and StopWorker clears the task only when
            // it was still running, so a worker that already finished or faulted blocks restarting
            // here.
            if (_workerTask != null)
            {
                StatusCallback?.Invoke("WorkerTask already exists, not doing anything. Call StopWorker first to dispose current workertask.");
                return;
            }

            await StopWorker();

            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            _workerTask = Task.Factory.StartNew(() =>
            {
                ProcessNotificationMessages(_cancellationTokenSource.Token);
            }, TaskCreationOptions.LongRunning);
        }

        public async Task StopWorker()
        {
            if (_cancellationTokenSource != null)
            {
                // Waits a single 100 ms when busy, not until idle; a message still in progress
                // after that is left to finish after cancellation.
                if (!IsIdle)
                {
                    await Task.Delay(100).ConfigureAwait(false);
                }

                StatusCallback?.Invoke("PushNotificationManager is idle. shutting down the task...");

                _cancellationTokenSource.Cancel();

                if (_workerTask != null && !_workerTask.IsCanceled && !_workerTask.IsCompleted && !_workerTask.IsFaulted)
                {
                    // Waiting for the task ensures the loop has exited before the token source is
                    // dropped.
                    await _workerTask.ConfigureAwait(false);
                    _workerTask = null;
                }

                _cancellationTokenSource = null;
            }

            StatusCallback?.Invoke("StopWorker completed.");
        }

        [Log]
        private void ProcessMessage(int messageId)
        {
            PushNotificationType? chosenNotificationMethod;
            bool shouldBePushed;
            PersonCargoNew recipient = null;
            NotificationMessage notification = null;

            // Funcs can't have out variables, so we're returning this along with the enum using tuples
            (shouldBePushed, chosenNotificationMethod) = DataHelper.TransactionWrapper<(bool, PushNotificationType?)>(null, t =>
            {
                chosenNotificationMethod = PushNotificationType.None;
                notification = _notificationService.GetNotificationMessage(messageId, t);
                if (notification == null)
                {
                    CallBackAndLog(LoggingLevelsEnum.DEBUG, $"Received notification with id {messageId} was not found in the DB. Ignoring message.");
                    return (false, null);
                }

                if (!notification.ShouldBePushed)
                {
                    CallBackAndLog(LoggingLevelsEnum.DEBUG, $"Notification with id {notification.NotificationId} was found in the DB, but should not be pushed. " + $"Ignoring message: {notification}");
                    return (false, null);
                }

                var recipientType = notification.Recipient.RecipientType;

                recipient = GetRecipientPerson(recipientType, notification, t);

                var employeeWebPushregistrations = _webPushService.ListWebPushRegistrationsForEmployee(recipient.EmployeeId, t)
                                                       .Active().ToList();

                var preferredNotificationType = GetNotificationPreference(recipient, recipientType);

                if (preferredNotificationType == PushNotificationType.None)
                {
                    CallBackAndLog(LoggingLevelsEnum.DEBUG, $"Notification recipient {recipient} prefers NOT to get notifications, setting message to NoPush: {notification}");
                    // These NoPush updates get no transaction argument, unlike the Pushed update
                    // below, so they are not part of the surrounding transaction.
                    _notificationService.SetNotificationsPushStatus(NotificationPushStatus.NoPush, new List<int> { notification.NotificationId });
                    return (false, null);
                }

                chosenNotificationMethod = DeterminePushNotificationMethod(recipient, recipientType, employeeWebPushregistrations, preferredNotificationType);

                if (chosenNotificationMethod == PushNotificationType.None)
                {
                    CallBackAndLog(LoggingLevelsEnum.DEBUG, $"Unable to find any usable/available push notification method. Message set to NoPush: {notification}");
                    _notificationService.SetNotificationsPushStatus(NotificationPushStatus.NoPush, new List<int> { notification.NotificationId });
                    return (false, chosenNotificationMethod);
                }

                //-- We now know notification can/should be pushed, so we set the notification's push status to pushed

                StatusCallback?.Invoke("Setting notificationstatus to pushed.");
                // Status is set to Pushed before sending; if the send then fails, the row still
                // says Pushed and only a warning is logged.
                _notificationService.SetNotificationsPushStatus(NotificationPushStatus.Pushed, new List<int> { notification.NotificationId }, t);

                return (true, chosenNotificationMethod);
            });

            // Both values come from the tuple; chosenNotificationMethod is null when the
            // notification was skipped.
            if (shouldBePushed && chosenNotificationMethod.HasValue)
            {
                SendPushNotificationToRecipient(chosenNotificationMethod.Value, recipient, notification);
            }
        }

        [Log]
        private PushNotificationType DeterminePushNotificationMethod(PersonCargoNew recipient, NotificationRecipientType recipientType, IEnumerable<WintidWebPushRegistrationCargo> employeeWebPushregistrations, PushNotificationType preferredNotificationType)
        {
            List<PushNotificationType> systemAvailableNotificationTypes = ListSystemAvailableNotificationTypes();
            IEnumerable<PushNotificationType> userAvailableNotificationTypes = ListUserAvailableNotificationTypes(recipient, recipientType, employeeWebPushregistrations);

            // Only types both enabled in this environment and reachable for this person are kept,
            // e.g. system {WebPush, Email} and user {Sms, Email} leave just {Email}.
            List<PushNotificationType> availableNotificationTypes = systemAvailableNotificationTypes.Intersect(userAvailableNotificationTypes).ToList();

            return DetermineNotificationTypeToUse(availableNotificationTypes, preferredNotificationType, recipientType);
        }

        [Log]
        private void SendPushNotificationToRecipient(PushNotificationType chosenNotificationMethod, PersonCargoNew recipient, NotificationMessage notification)
        {
            bool messagePushed;
            switch (chosenNotificationMethod)
            {
                case PushNotificationType.WebPush:
                    messagePushed = SendWebPushNotification(recipient, notification);
                    break;
                case PushNotificationType.Sms:
                    messagePushed = SendSmsNotification(recipient, notification);
                    break;
                case PushNotificationType.Email:
                    messagePushed = SendEmailNotification(recipient, notification);
                    break;
                default:
                    // Reached for None or any new enum value; ProcessMessage never passes None, so
                    // this signals a type added without a sender.
                    var notSupportedMessage = $"Currently only {nameof(PushNotificationType.WebPush)}, {nameof(PushNotificationType.Sms)} and {nameof(PushNotificationType.Email)} push notification types are supported. {chosenNotificationMethod} is not supported.";
                    StatusCallback?.Invoke(notSupportedMessage);
                    throw new NotSupportedException(notSupportedMessage);
            }

            switch (messagePushed)
            {
                // Success is reported only when debug logging is on; failure is always logged as a
                // warning.
                case true when Log.IsDebugEnabled:
                    Log.Debug($"{chosenNotificationMethod} notification from {notification.Sender} to {notification.Recipient} with notificaion_id = {notification.NotificationId} was successfully sent.");
                    StatusCallback?.Invoke($"{chosenNotificationMethod} notification from {notification.Sender} to {notification.Recipient} with notificaion_id = {notification.NotificationId} was successfully sent.");
                    break;
                case false:
                    Log.Warn($"Error sending {chosenNotificationMethod} notification from {notification.Sender} to {notification.Recipient} with notificaion_id = {notification.NotificationId}. Notification probably not pushed.");
                    StatusCallback?.Invoke($"Error sending {chosenNotificationMethod} notification from {notification.Sender} to {notification.Recipient} with notificaion_id = {notification.NotificationId}. Notification probably not pushed.");
                    break;
            }
        }

        [Log]
        private bool SendEmailNotification(PersonCargoNew recipient, NotificationMessage notification)
        {
            bool sent;
            // An employee's own address is preferred; otherwise the user profile address is used,
            // matching how ListUserAvailableNotificationTypes decides Email is available for
            // SuperUsers.
            var toEmail = recipient.IsAnsatt && !string.IsNullOrWhiteSpace(recipient.Employee.Email)
                ? recipient.Employee.Email
                : recipient.Bruker.EpostAdresse;

            try
            {
                CallBackAndLog(LoggingLevelsEnum.DEBUG, "Sending Email notification...");

                // The inbox link is appended to the body so the recipient can open the full
                // notification.
                var mailMessage = EmailService.CreateMailMessage(notification.Content.Title, notification.Content.Content + Environment.NewLine + _notificationService.GetUrlToNotificationInbox(notification.NotificationId), new[] { toEmail }, null);

                EmailService.Send(mailMessage);
                sent = true;
            }
            catch (Exception e)
            {
                sent = false;
                CallBackAndLog(LoggingLevelsEnum.FATAL, $"Error sending Email notification from {notification.Sender} to {notification.Recipient}: {notification}", e);
            }

            return sent;
        }

        [Log]
        private bool SendSmsNotification(PersonCargoNew recipient, NotificationMessage notification)
        {
            bool sent;
            try
            {
                CallBackAndLog(LoggingLevelsEnum.DEBUG, "Sending SMS notification...");
                // Only the content goes by SMS, without the title, followed by the inbox link.
                SmsSender.SendSms(recipient.Employee.Phone, notification.Content.Content + Environment.NewLine + _notificationService.GetUrlToNotificationInbox(notification.NotificationId));
                sent = true;
            }
            catch (Exception e)
            {
                sent = false;
                CallBackAndLog(LoggingLevelsEnum.FATAL, $"Error sending SMS notification from {notification.Sender} to {notification.Recipient}: {notification}", e);
            }

            return sent;
        }

        [Log]
        private bool SendWebPushNotification(PersonCargoNew recipient, NotificationMessage notification)
        {
            bool sent;
            try
            {
                CallBackAndLog(LoggingLevelsEnum.DEBUG, "Sending Web Push Notification");

                // The sender's own boolean is returned, so a web push can report failure without
                // throwing.
                sent = WebPushSender.SendPushNotificationToEmployee(recipient.EmployeeId, new WebPushNotification(
                    notification.Content.Title, notification.Content.Content, _notificationService.GetUrlToNotificationInbox(notification.NotificationId)), null);
            }
            catch (Exception e)
            {
                sent = false;
                CallBackAndLog(LoggingLevelsEnum.FATAL, $"Error sending WebPush notification from {notification.Sender} to {notification.Recipient}: {notification}", e);
            }

            return sent;
        }

        [Log]
        internal PushNotificationType DetermineNotificationTypeToUse(List<PushNotificationType> availableNotificationTypes, PushNotificationType preferredNotificationType, NotificationRecipientType recipientType)
        {
            var chosenNotificationMethod = PushNotificationType.None;
            // The preference wins whenever it is usable; e.g. preferred Sms with available
            // {WebPush, Sms} gives Sms, not the first priority entry.
            if (availableNotificationTypes.Contains(preferredNotificationType))
            {
                //-- Preferred notification type is available and usable, use it
                Log.Debug($"The users preferred notification method {preferredNotificationType} was available.");
                chosenNotificationMethod = preferredNotificationType;
            }
            else
            {
                //-- We couldn't find the chosen type to use, go through the priority list instead
                var priorityList = recipientType == NotificationRecipientType.Employee ? EmployeePushNotificationPriorityList : SuperUserPushNotificationPriorityList;

                foreach (var priority in priorityList)
                {
                    if (!availableNotificationTypes.Contains(priority))
                    {
                        continue;
                    }

                    //-- We couldn't find the chosen notification method, use priority list instead
                    chosenNotificationMethod = priority;
                    Log.Debug($"the users preferred notification method {preferredNotificationType} was not available, so using {priority} instead.");

                    //-- We've chosen a notification method from priority list, break
                    break;
                }
            }

            // Stays None when the list is empty or nothing in the priority list matches; the
            // caller then marks the message NoPush.
            return chosenNotificationMethod;
        }

        [Log]
        internal PersonCargoNew GetRecipientPerson(NotificationRecipientType recipientType, NotificationMessage notification, ITransactionHelper transaction)
        {
            // Employee recipients are looked up by EmployeeId and SuperUsers by BrukerId; an
            // Employee without an id throws instead of falling back.
            var recipient = DataHelper.TransactionWrapper(transaction, t => recipientType switch
            {
                NotificationRecipientType.Employee =>
                    notification.Recipient.EmployeeId.HasValue
                        ? PersonService.GetPersonNew(notification.Recipient.EmployeeId.Value, t)
                        : throw new NotSupportedException("Can't get the recipient person for a notification if the recipient is an employee, but no employeeId provided"),
                NotificationRecipientType.SuperUser =>
                    PersonService.GetPersonNew(notification.Recipient.BrukerId, t),
                _ =>
                    throw new NotSupportedException($"Unkown or invalid recipient type: {notification.Recipient.RecipientType} with value {(int)notification.Recipient.RecipientType}")
            });
            return recipient;
        }

        /// <summary>
        /// Returns the PushNotificationTypes that are available, i.e. a valid recipient and a valid
        /// configuration for that recipiest (that is, recipient has valid employeenumber for recipientType Employee, valid RFID card ect)
        /// </summary>
        /// <param name="person"></param>
        /// <param name="recipientType"></param>
        /// <returns>A list of usable types for that person and recipient type</returns>
        [Log]
        internal static IEnumerable<PushNotificationType> ListUserAvailableNotificationTypes(PersonCargoNew person, NotificationRecipientType recipientType, IEnumerable<WintidWebPushRegistrationCargo> employeeWebPushregistrations)
        {
            var personalPushNotificationTypes = new List<PushNotificationType>();
            
                switch (recipientType)
                {
                    case NotificationRecipientType.Employee:
                        // Employee recipients are assumed to have an Employee record;
                        // GetNotificationPreference runs after this method and is what rejects
                        // non-employees.
                        if (string.IsNullOrWhiteSpace(person.Employee.Phone) is false)
                        {
                            personalPushNotificationTypes.Add(PushNotificationType.Sms);
                        }

                        if (string.IsNullOrWhiteSpace(person.Employee.Email) is false)
                        {
                            personalPushNotificationTypes.Add(PushNotificationType.Email);
                        }

                        if (employeeWebPushregistrations.Any())
                        {
                            personalPushNotificationTypes.Add(PushNotificationType.WebPush);
                        }

                        break;
                    case NotificationRecipientType.SuperUser:
                        if (person.IsAnsatt)
                        {
                            if (string.IsNullOrWhiteSpace(person.Employee.Phone) is false)
                            {
                                personalPushNotificationTypes.Add(PushNotificationType.Sms);
                            }

                            // An employee-linked SuperUser is reachable by email if either the
                            // employee or the user profile has an address.
                            if (string.IsNullOrWhiteSpace(person.Employee.Email) is false)
                            {
                                personalPushNotificationTypes.Add(PushNotificationType.Email);
                            }
                            else if (string.IsNullOrWhiteSpace(person.Bruker.EpostAdresse) is false)
                            {
                                personalPushNotificationTypes.Add(PushNotificationType.Email);
                            }

                            if (employeeWebPushregistrations.Any())
                            {
                                personalPushNotificationTypes.Add(PushNotificationType.WebPush);
                            }
                        }
                        else if (string.IsNullOrWhiteSpace(person.Bruker.EpostAdresse) is false)
                        {
                            personalPushNotificationTypes.Add(PushNotificationType.Email);
                        }

                        break;
                    default:
                        throw new NotSupportedException($"Only {NotificationRecipientType.Employee} and {NotificationRecipientType.SuperUser} recipients are supported. {recipientType} is unknown.");
                }

                return personalPushNotificationTypes;
            }

        /// <summary>
        /// Returns the push notification types that are possible in the current environment. It
        /// requires a custom modification to enable Sms/Email/WebPush and thus this method will
        /// only list those that are enabled in the current environment.
        /// </summary>
        /// <returns></returns>
        [Log]
        public List<PushNotificationType> ListSystemAvailableNotificationTypes()
        {
            Log.TraceEntry();
            var systemPushNotificationTypes = new List<PushNotificationType>();

            if (IsWebPushSupported)
                systemPushNotificationTypes.Add(PushNotificationType.WebPush);

            if (IsSmsSupported)
                systemPushNotificationTypes.Add(PushNotificationType.Sms);

            if (IsEmailSupported)
                systemPushNotificationTypes.Add(PushNotificationType.Email);

            Log.TraceExit(systemPushNotificationTypes);
            return systemPushNotificationTypes;
        }

        /// <summary>
        /// Initializes the senders for all available message types. Must be called before IsWebPushSupported is checked. see ctor.
        /// </summary>
        /// <param name="webPushSenderOverride">Override WebPush manager used for testing</param>
        /// <param name="emailServiceOverride">Override email service used for testing</param>
        /// <param name="smsSenderOverride">Override sms service used for testing</param>
        [Log]
        public void InitializeServices(IWebPushSender webPushSenderOverride = null, Email.IEmailService emailServiceOverride = null, ISmsSender smsSenderOverride = null)
        {
            PersonService ??= new PersonService();
            // WebPush
            try
            {
                // An existing sender is kept unless an override is passed, so calling this again
                // does not replace services already set up.
                if (WebPushSender is null || webPushSenderOverride is not null)
                    WebPushSender = webPushSenderOverride ?? new WebPushSender();
                IsWebPushSupported = true;
            }
            catch (NotSupportedException e)
            {
                Log.Error("Web push not enabled or not available.", e);
                IsWebPushSupported = false;
            }
            catch (Exception e) // Can't actually happen, but to be safe
            {
                Log.Error("Web push unavailable due to initialization error. Disabling WebPush.", e);
                IsWebPushSupported = false;
            }

            // Email
            try
            {
                if (EmailService is null || emailServiceOverride is not null)
                    EmailService = emailServiceOverride ?? new Email.EmailService();
                IsEmailSupported = true;
            }
            catch (WinTidApplicationException e)
            {
                Log.Error("Email service not configured or failed to initialize.", e);
                IsEmailSupported = false;
            }
            catch (Exception e) // Can't actually happen, but to be safe
            {
                Log.Error("Email service initialization error. Disabling Email.", e);
                IsEmailSupported = false;
            }

            // Sms
            if (SmsSender is null || smsSenderOverride is not null)
                SmsSender = smsSenderOverride ?? SmsNotifier.SmsSender.GetInstance();

            // Support is read from the static configuration check, not from the instance just
            // assigned, so an SMS override does not by itself enable SMS.
            IsSmsSupported = SmsNotifier.SmsSender.IsConfigured();
        }

        /// <summary>
        /// Gets the person's preferred PushNotificationType.
        /// </summary>
        /// <param name="person"></param>
        /// <param name="recipientType"></param>
        /// <returns></returns>
        [Log]
        internal PushNotificationType GetNotificationPreference(PersonCargoNew person, NotificationRecipientType recipientType)
        {
            switch (recipientType)
            {
                case NotificationRecipientType.Employee:
                    // An Employee recipient without an employee record is rejected here, after the
                    // inbox save, so the message stays in the inbox but is not pushed.
                    if (!person.IsAnsatt)
                    {
                        throw new NotSupportedException($"Invalid recipient - attempting to send to an employee, but the recipient is not an employee.");
                    }
                    return person.Employee.PushNotificationType;

                case NotificationRecipientType.SuperUser:

                    // History 19/2-2021: Previously Employees had the ability to set a preferred
                    // notification type (which was saved on their employee-record), but superusers
                    // didn't. Program was then changed to allow this, but was only saved on the
                    // brukerprofile if there was no employeeconnection, and even if there was an
                    // employee-connection it was sent from the login-window, so it would obviously
                    // use the employee-preference as that was what was set.
                    //
                    // We don't want to save preference on brukerprofile at this time.

                    if (!person.IsBruker)
                    {
                        throw new NotSupportedException("Invalid recipient - attempting to send to a SuperUser (bruker), but the recipient is not a SuperUser (bruker)");
                    }

                    // Use employee preference if superuser connected to employee, otherwise web push, the
                    // first choice for superusers
                    if (!person.IsAnsatt)
                    {
                        return PushNotificationType.WebPush;
                    }

                    return person.Employee.PushNotificationType;

                default:
                    throw new NotSupportedException($"Unkown or invalid recipient type: {recipientType} with value {(int)recipientType}");
            }
        }

        private void RaiseIdleEvent(bool isIdle = true) => OnIdle?.Invoke(this, isIdle ? IdleEventArgs.Idle : IdleEventArgs.NotIdle);

        private void CallBackAndLog(LoggingLevelsEnum logLevel, string message, Exception e = null)
        {
            // The callback always gets the message, whatever the level, including Off.
            StatusCallback?.Invoke($"{logLevel}: {message}{(e is not null ? $", Exception: {e}" : "")}");

            switch (logLevel)
            {
                case LoggingLevelsEnum.ERROR:
#pragma warning disable CRR0026
                    Log.Error(message, e);
                    break;
                case LoggingLevelsEnum.WARN:
                    Log.Warn(message, e);
                    break;
                case LoggingLevelsEnum.INFO:
                    Log.Info(message, e);
                    break;
                case LoggingLevelsEnum.DEBUG:
                    Log.Debug(message, e);
                    break;
                case LoggingLevelsEnum.FATAL:
                    // Fatal is written through TraceCatch rather than a separate fatal level.
                    Log.TraceCatch(message, e);
                    break;
                case LoggingLevelsEnum.OFF:
                    break;
            }
        }

        #region events

        public delegate void IdleEventHandler(object sender, EventArgs e);

        public event EventHandler<IdleEventArgs> OnIdle;

        #endregion events
    }
}
