using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace SmsNotifier
{
    /// <summary>
    /// Configuration for the Sms notifier
    /// </summary>
    public class SmsNotifierConfiguration
    {
        /// <summary>
        /// Key to the originator configuration key.
        /// </summary>
        public const string OriginatorConfigKey = "SmsOriginator";

        /// <summary>
        /// Key to the username configuration key.
        /// </summary>
        public const string UsernameConfigKey = "SmsUsername";

        /// <summary>
        /// Key to the password configuration key.
        /// </summary>
        public const string PasswordConfigKey = "SmsPassword";

        /// <summary>
        /// Key to the boolean value indicating if the URL in the sms message can be shortened.
        /// </summary>
        public const string UrlShorteningAllowedKey = "SMSUrlShorteningEnabled";

        /// <summary>
        /// Key to the address of the gateway's SendSM service.
        /// </summary>
        public const string GatewayUrlConfigKey = "SmsGatewayUrl";

        /// <summary>
        /// The gateway address used when no address is set.
        /// </summary>
        public const string DefaultGatewayUrl = "https://smsalert.no/systorsmsvarious/systorsmsvarious.asmx/SendSM";

        public string GatewayUrl { get; set; } = DefaultGatewayUrl;
        public string Originator { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool ShortenUrl { get; set; }
        
        /// <summary>
        /// Check if the configuration values are all set.
        /// </summary>
        public void Validate()
        {
            // Only null counts as missing; an empty string passes, and the URL-shortening flag is
            // never required.
            if (Originator == null || Username == null || Password == null)
            {
                throw new ConfigurationErrorsException($"SMS notifier configuration incomplete. Make sure {OriginatorConfigKey}, {UsernameConfigKey}, {PasswordConfigKey} are set.");
            }
        }

        /// <summary>
        /// Check if any of the settings are available in the app settings.
        /// </summary>
        public static bool IsAvailableInAppSettings()
        {
            var appSettings = ConfigurationManager.AppSettings;
            var configurationKeys = new[] { OriginatorConfigKey, UsernameConfigKey, PasswordConfigKey, UrlShorteningAllowedKey };
            // True if even one key is present, so a partial setup still reports as available and
            // then fails in validation when it is loaded.
            return configurationKeys
                .Any(key => appSettings.Get(key) != null);
        }

        /// <summary>
        /// Factory method for a <see cref="SmsNotifierConfiguration"/> object from AppSettings.
        /// This allows the SMS configuration to be managed in <see cref="ConfigurationManager.AppSettings"/>.
        /// </summary>
        public static SmsNotifierConfiguration FromAppSettings()
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            
            SmsNotifierConfiguration smsAppConfig = new SmsNotifierConfiguration
            {
                GatewayUrl = appSettings.Get(GatewayUrlConfigKey) ?? DefaultGatewayUrl,
                Originator = appSettings.Get(OriginatorConfigKey),
                Username = appSettings.Get(UsernameConfigKey),
                Password = appSettings.Get(PasswordConfigKey),
                ShortenUrl = appSettings.Get(UrlShorteningAllowedKey) == "true"
            };

            // Throws ConfigurationErrorsException when the originator, user name or password is
            // absent.
            smsAppConfig.Validate();

            return smsAppConfig;
        }

        /// <summary>
        /// Factory method for a <see cref="SmsNotifierConfiguration"/> object from an <see cref="IConfiguration"/>.
        /// </summary>
        /// <param name="configuration">Source of the configuration, probably an appsettings.json file.</param>
        /// <param name="sectionName">Optional section holding the settings.</param>
        public static SmsNotifierConfiguration FromConfiguration(IConfiguration configuration, string sectionName = null)
        {
            // check if we have a section name, and get the section from the configuration if we do.
            IConfiguration section = sectionName is null 
                ? configuration 
                : configuration.GetSection(sectionName);
            
            string shortenUrl = section[UrlShorteningAllowedKey];
            var shortenUrlAllowed = false;
            // Boolean.TryParse ignores case, so "True" and "true" both enable shortening; a
            // missing or unparsable value leaves it disabled.
            if (!String.IsNullOrEmpty(shortenUrl) && Boolean.TryParse(shortenUrl, out var shortenUrlParsed))
            {
                shortenUrlAllowed = shortenUrlParsed;
            }

            SmsNotifierConfiguration config = new SmsNotifierConfiguration
            {
                GatewayUrl = section[GatewayUrlConfigKey] ?? DefaultGatewayUrl,
                Originator = section[OriginatorConfigKey],
                Username = section[UsernameConfigKey],
                Password = section[PasswordConfigKey],
                ShortenUrl = shortenUrlAllowed
            };
            // Throws when a required key is absent, so callers never receive an incomplete
            // configuration.
            config.Validate();

            return config;
        }
    }
}
