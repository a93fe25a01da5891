using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Service.Grunndata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Calmeria.Service.Email
{
	///<summary>Service that helps you to send email</summary>
	public class EmailService : IDisposable, IEmailService
    {
        #region Fields

        /// <summary>
        ///     The configuration to send emails, mail server, password username, etc.
        /// </summary>
        private static SmtpConfiguration _configuration;

        /// <summary>
        ///     The default mail server port Used in WinTid
        /// </summary>
        private const int DefaultMailServerPort = 25;

        private readonly static ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmailService));

        private static readonly GrunndataService GrunndataService = new GrunndataService();

        /// <summary>
        ///     The SmtpClient, used to send the emails
        /// </summary>
        private SmtpClient _client;

        /// <summary>
        ///     Used when disposing
        /// </summary>
        private bool _disposed;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        ///     Initializes a new instance of the <see cref="EmailService" /> class.
        /// </summary>
        public EmailService()
        {
            LoadConfigurationFromWtSystem(null);
            // The configuration must be loaded first, because ConfigureSmtpClient reads
            // _configuration.
            ConfigureSmtpClient();
        }

        /// <summary>
        /// Constructor used internally by Calmeria with ITransaction. Loads the configuration from wt_system with a given transaction.
        /// </summary>
        /// <param name="transaction"></param>
        internal EmailService(ITransactionHelper transaction)
        {
            LoadConfigurationFromWtSystem(transaction);
            ConfigureSmtpClient();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EmailService" /> class.
        /// </summary>
        /// <param name="configuration">
        ///     The configuration used to send emails.
        /// </param>
        public EmailService(SmtpConfiguration configuration)
        {
            // _configuration is static, so this replaces the settings for every instance and for
            // GetConfiguration. Clients already built keep the server, port and credentials they
            // were given.
            _configuration = configuration;
            ConfigureSmtpClient();
        }

        #endregion

        #region Send Methods
        /// <summary>
        /// Sends a mail to a single recipient.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="to"></param>
        public void Send(string subject, string body, string to)
        {
            Send(subject, body, new[] {to});
        }

        /// <summary>
        /// Sends a mail.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="to"></param>
        public void Send(string subject, string body, IEnumerable<string> to)
        {
            // The recipients are materialized once, so a lazy sequence is not enumerated twice,
            // once for the log and once for the message. A null sequence throws here.
            var toList = to.ToList();
            Log.TraceEntry(new object[] { new { subject, body, toList } });

            // The message is disposed once it has been sent.
            using (var message = CreateMailMessage(subject, body, toList))
            {
                _client.Send(message);
            }

            Log.TraceExit();
        }

        /// <summary>
        ///     Sends a email with a mail message
        /// </summary>
        /// <param name="message"></param>
        public void Send(MailMessage message)
        {
            Log.TraceEntry(new object[] { new { message } });
            _client.Send(message);
            Log.TraceExit();
        }

        /// <summary>
        /// Sends a mail.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="to"></param>
        public async Task SendAsync(string subject, string body, IEnumerable<string> to)
        {
            var toList = to.ToList();
            Log.TraceEntry(new object[] { new { subject, body, toList } });
            var message = CreateMailMessage(subject, body, toList);
            await _client.SendMailAsync(message);
            Log.TraceExit();
        }

        /// <summary>
        ///     Sends a email with a mail message
        /// </summary>
        /// <param name="message"></param>
        public async Task SendAsync(MailMessage message)
        {
            Log.TraceEntry(new object[] { message });
            await _client.SendMailAsync(message);
            Log.TraceExit();
        }
        #endregion

        /// <summary>
        /// Creates the mail message.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        /// <param name="to">To.</param>
        /// <returns>MailMessage.</returns>
        /// <exception cref="System.InvalidOperationException">
        /// Emailservice must be configured.
        /// or
        /// Emailservice must be configured with a fallback email_sender OR an email must be passed in to CreateMailMessage.
        /// </exception>
        public MailMessage CreateMailMessage(string subject, string body, IEnumerable<string> to, string from = null)
        {
            if (_configuration == null)
            {
                throw new InvalidOperationException("Emailservice must be configured.");
            }

            // With the override on, the configured sender is always the From address, so it must
            // exist even when a sender is passed in.
            if (_configuration.ForceOverrideFromAddress && string.IsNullOrEmpty(_configuration.From))
            {
                throw new InvalidOperationException("When email address override is enabled, a default fallback mail sender must be defined.");
            }

            // Without the override, a sender must come from either the parameter or the
            // configuration.
            if (string.IsNullOrEmpty(_configuration.From) && from == null)
            {
                throw new InvalidOperationException("Emailservice must be configured with a fallback email_sender OR an email must be passed in to CreateMailMessage.");
            }

            var forceEmailOverride = _configuration.ForceOverrideFromAddress;

            MailAddress fromSender;
            MailAddress replyTo = null;

            if (forceEmailOverride)
            {
                // over ride enabled, use configured address as fromSender and passed-in value as reply-to-address
                fromSender = new MailAddress(_configuration.From);

                // The passed-in sender becomes reply-to only when it is given. Otherwise the
                // message has no reply-to.
                if (!string.IsNullOrEmpty(from))
                {
                    replyTo = new MailAddress(from);
                }
            }
            else
            {
                // override disabled; use sender-parameter, fallback to configured address as fromSender.              
                fromSender = !string.IsNullOrEmpty(from) ? new MailAddress(from) : new MailAddress(_configuration.From);
            }

            var message = new MailMessage
            {
                Body = body,
                Subject = subject,
                From = fromSender,
            };

            if (replyTo != null)
            {
                message.ReplyToList.Add(replyTo);
            }

            foreach (var email in to)
            {
                // MailAddressCollection.Add parses the string, so one entry may hold several
                // comma-separated addresses. A malformed address throws FormatException. An empty
                // list gives a message with no recipients, which SmtpClient refuses to send.
                message.To.Add(email);
            }

            // Any '<' in the body counts as HTML, because the part after it may be empty. For
            // example, "a < b" is sent as HTML. A null body makes Regex.Match throw.
            message.IsBodyHtml = Regex.Match(message.Body, @"<(\s*[(\/?)\w+]*)").Success;

            return message;
        }

        /// <summary>
        /// Configures the SMTP client.
        /// </summary>
        private void ConfigureSmtpClient()
        {

            // Server, port and SSL are copied now. Later changes to _configuration do not reach
            // this client.
            _client = new SmtpClient(_configuration.MailServer)
            {
                Port = _configuration.Port,
                EnableSsl = _configuration.EnableSsl,
            };

            // Credentials are set only when both values are non-null. Empty strings still count as
            // set. Otherwise the client keeps its default credential settings.
            if (_configuration.Username != null && _configuration.Password != null)
            {
                _client.UseDefaultCredentials = false;
                _client.Credentials = new NetworkCredential(_configuration.Username, _configuration.Password);
            }
        }

        /// <summary>
        ///     Preloads the configuration from WT_SYSTEM.
        /// </summary>
        /// <exception cref="SupportLibrary.Exceptions.WinTidApplicationException"></exception>
        private static void LoadConfigurationFromWtSystem(SupportLibrary.Data.ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
                {
                    var errors = new List<string>();
                    string server = GrunndataService.HentWTSystemVerdi(Calmeria.Cargo.wtSystemNokkelEnum.mail_server, t);
                    if (string.IsNullOrEmpty(server))
                    {
                        errors.Add("mail_server");
                    }

                    string username = GrunndataService.HentWTSystemVerdi(Calmeria.Cargo.wtSystemNokkelEnum.mail_bruker, t);
                    if (string.IsNullOrEmpty(username))
                    {
                        Log.Debug("mail_bruker is not set in wt_system.");
                    }

                    string mail_passord = GrunndataService.HentWTSystemVerdi(Calmeria.Cargo.wtSystemNokkelEnum.mail_passord, t);
                    if (string.IsNullOrEmpty(mail_passord))
                    {
                        Log.Debug("mail_passord is not set in wt_system");
                    }

                    string mail_sender = GrunndataService.HentWTSystemVerdi(Calmeria.Cargo.wtSystemNokkelEnum.mail_sender, t);
                    if (string.IsNullOrEmpty(mail_sender))
                    {
                        errors.Add("mail_sender");                        
                    }

                    string mail_sender_override = GrunndataService.HentWTSystemVerdi(Calmeria.Cargo.wtSystemNokkelEnum.mail_sender_override, t);
                    var forceOverrideFromAddress = false;
                    // Empty or missing means off, "1" means on and "0" means off. Any other value
                    // is an error.
                    if (!string.IsNullOrEmpty(mail_sender_override) && mail_sender_override != "1" && mail_sender_override != "0")
                    {
                        errors.Add("mail_sender_override");
                    }
                    else
                    {
                        forceOverrideFromAddress = mail_sender_override == "1";
                    }

                    // All missing or invalid settings are collected first, so one exception names
                    // them all.
                    if (errors.Any())
                    {
                        throw new WinTidApplicationException("Error loading email configuration: missing or empty settings in wt_system: " + string.Join(",", errors));
                    }

                    try
                    {
                        // SSL is on only for exactly "1". A missing value is treated as off.
                        bool enableSsl = (GrunndataService.HentWTSystemVerdi(Calmeria.Cargo.wtSystemNokkelEnum.mail_ssl, t) ?? "") == "1";

                        int port = DefaultMailServerPort;
                        // "host:587" gives server "host" and port 587. Without a colon, port 25 is
                        // used. "host:" or a non-numeric port makes int.Parse throw, and that is
                        // wrapped below. Anything after a second colon is ignored.
                        if (!string.IsNullOrEmpty(server) && server.Contains(":"))
                        {
                            var split = server.Split(':');
                            port = int.Parse(split[1]);
                            server = split[0];
                        }

                        _configuration = new SmtpConfiguration
                        {
                            EnableSsl = enableSsl,
                            MailServer = server,
                            Password = mail_passord,
                            Port = port,
                            Username = username,
                            From = mail_sender,
                            ForceOverrideFromAddress = forceOverrideFromAddress,
                        };

                        Log.Debug("Loaded configuration: " + _configuration?.ToString());

                    }
                    catch (Exception e)
                    {
                        throw new WinTidApplicationException("Error parsing email configuration mailserver and port.", e);
                    }
                }
            );
        }

        /// <summary>
        ///     Determines whether the specified email is valid.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <returns>The result</returns>
        public static bool IsValidEmail(string email)
        {
            return EmailHelper.IsPersonsEmailValid(email, false);
        }
        /// <summary>
        /// Gets a copy of the configuration.
        /// </summary>
        /// <returns></returns>
        public static SmtpConfiguration GetConfiguration()
        {
            // A copy is returned so callers cannot change the shared static settings.
            if (_configuration == null)
            {
                return null;
            }

            return new SmtpConfiguration
            {
                EnableSsl = _configuration.EnableSsl,
                MailServer = _configuration.MailServer,
                Password = _configuration.Password,
                Port = _configuration.Port,
                Username = _configuration.Username,
                From = _configuration.From,
                ForceOverrideFromAddress = _configuration.ForceOverrideFromAddress,
            };
        }
        #region Cleanup

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
        ///     unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose call does nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    // The client is released only on an explicit Dispose, not from the finalizer.
                    _client?.Dispose();
                }

                _disposed = true;
            }
        }

        /// <summary>
        ///     Finalizes an instance of the <see cref="EmailService" /> class.
        /// </summary>
        ~EmailService()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion
    }
}
