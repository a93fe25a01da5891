using System;
using RestSharp;
using Microsoft.Extensions.Configuration;
using SupportLibrary.Logging;

namespace SmsNotifier
{
    /// <summary>
    /// Handles sending of SMS messages using the SMS service.
    /// </summary>
    public class SmsSender : ISmsSender
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SmsSender));

        /// <summary>
        /// Configuration of the sms notifier.
        /// Use <see cref="Configure"/> to update the configuration.
        /// </summary>
        private static SmsNotifierConfiguration _configuration;

        /// <summary>
        /// Checks if the sms configuration is loaded.
        /// </summary>
        private static bool IsConfigurationLoaded => _configuration != null;
        
        /// <summary>
        /// Sends a message to the a telephone number.
        /// </summary>
        /// <param name="phoneNumber">Phonenumber to send the message to.</param>
        /// <param name="message">Message to send.</param>
        public static void Send(string phoneNumber, string message)
        {
            // The phone number and the full message text are passed to the trace log.
            Log.TraceEntry(phoneNumber, message);
            // The same foreign id is sent with every message, so it cannot tell messages apart.
            const int smsSendingForeignId = -1;
            var client = new RestClient(_configuration.GatewayUrl);
            var request = new RestRequest("", Method.Post);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("sMSISDN", phoneNumber);
            request.AddParameter("sSM", message);
            // Fails with a NullReferenceException unless Configure or IsConfigured has loaded a
            // configuration first.
            request.AddParameter("sOriginator", _configuration.Originator);
            request.AddParameter("nForeignID", smsSendingForeignId.ToString());
            request.AddParameter("sUser", _configuration.Username);
            request.AddParameter("sPass", _configuration.Password);

            var response = client.Execute(request);
            // Check for successful response
            if (!response.IsSuccessful)
            {
                // A failed request throws instead of returning, so the exit trace is skipped and
                // callers must handle the exception.
                throw new Exception($"SMS sending failed: {response.StatusCode} - {response.Content}");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Checks if the sender configuration is loaded.
        /// </summary>
        public static bool IsConfigured()
        {
            try
            {
                // Loads from app settings only once; after a successful Configure call, app
                // settings are not read.
                if (!IsConfigurationLoaded)
                {
                    LoadConfiguration();
                }
            }
            catch (Exception ex)
            {
                // A missing or incomplete configuration is logged and reported as false, not
                // thrown.
                Log.TraceCatch("Error loading SMS configuration", ex);
                return false;
            }

            return true;
        }

        private static void LoadConfiguration()
        {
            _configuration = SmsNotifierConfiguration.FromAppSettings();
        }

        /// <summary>
        /// Configure the sms sender.
        /// </summary>
        /// <param name="configuration">Configuration to use.</param>
        /// <param name="sectionName">The section of the configuration. Can be used if the configuration exists in a section.</param>
        public static void Configure(IConfiguration configuration, string sectionName = "SMS")
        {
            // Replaces any configuration already loaded; every sender instance shares this single
            // static setting.
            _configuration = SmsNotifierConfiguration.FromConfiguration(configuration, sectionName);
        }

        /// <summary>
        /// Constructor is private; use <see cref="GetInstance"/>.
        /// </summary>
        private SmsSender() { }

        /// <summary>
        /// Get a new instance of this class.
        /// </summary>
        /// <returns>New SMS sender instance.</returns>
        public static ISmsSender GetInstance()
        {
            return new SmsSender();
        }

        /// <inheritdoc />
        public void SendSms(string phoneNumber, string message)
        {
            // Instances add no state of their own; every call goes through the shared static
            // configuration.
            Send(phoneNumber, message);
        }
    }
}
