/*
 * Gives the application's settings through static properties that read either from a
 * WinTidSettings object set with SetSettings or, while none is set, from the appSettings section
 * of the application configuration. Each getter checks the shared static field on every read, so a
 * change of source affects all later reads at once. Flags read from appSettings are true only for
 * the exact text "true". String values come back raw, and only some have defaults.
 * GetCurrentWinTidSettings copies the active values into a new WinTidSettings, which can later be
 * passed back to SetSettings.
 */
using System;
using System.Configuration;
using System.Globalization;
using SupportLibrary.Configuration;
using SupportLibrary.Exceptions;

namespace SupportLibrary.Configuration
{
    /// <summary>
    /// Once SetSettings is given an object, every value comes from it. Otherwise each read goes to
    /// appSettings again.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The appSettings key that AbsencePlanContinuousOnly reads. It is public, so other code
        /// can refer to the same name.
        /// </summary>
        public static string AbsencePlanContinuousOnlyKey { get; } = "AbsencePlanContinuousOnly";
        /// <summary>
        /// The active settings object, shared by every getter; while it is null, each getter reads
        /// appSettings.
        /// </summary>
        private static WinTidSettings _settings;

        /// <summary>
        /// Passing null reverts to reading appSettings.
        /// </summary>
        public static void SetSettings(WinTidSettings winTidSettings)
        {
            // Replaces the source as a whole, with no merging: a flag the object leaves false
            // stays false even if appSettings says "true".
            _settings = winTidSettings;
        }

        /// <summary>
        /// The null-conditional gives null only when no object is set, which is what lets ?? fall
        /// back to appSettings; with an object set, its bool is returned as it is.
        /// </summary>
        public static bool AbsencePlanContinuousOnly
        {
            get
            {
                // Only the exact lowercase "true" counts; "True" or "1" read as false.
                return _settings?.AbsencePlanContinuousOnly ??
                       ConfigurationManager.AppSettings[AbsencePlanContinuousOnlyKey] == "true";
            }
        }


        public const string TwoFactorRememberMeNrOfDaysKey = "TwoFactorRememberMeNrOfDays";
        /// <summary>
        /// Raw text, not parsed: null when the key is missing or the object's value is unset.
        /// TwoFactorRememberMeNrOfDays turns it into a number.
        /// </summary>
        public static string TwoFactorRememberMeNrOfDaysFromConfig {
            get
            {
                return _settings == null 
                    ? ConfigurationManager.AppSettings[TwoFactorRememberMeNrOfDaysKey] 
                    : _settings.TwoFactorRememberMeNrOfDaysFromConfig;
            }
        }


        public static bool LegacyPasswords { 
            get
            {
                // The key name differs from the property name.
                return _settings?.LegacyPasswords ?? ConfigurationManager.AppSettings["legacyPasswords_DEPRECATED"] == "true";
            }
        }
        public static bool ExperimentalPages
        {
            get
            {
                return _settings?.ExperimentalPages ?? ConfigurationManager.AppSettings["ExperimentalPages"] == "true";
            }
        }
        public static string ManagerPasswordResetKey { get; } = "ManagerPasswordReset";
        /// <summary>
        /// Reads the key through ManagerPasswordResetKey, so both always name the same entry.
        /// </summary>
        public static bool ManagerPasswordResetAllowed
        {
            get
            {
                return _settings?.ManagerPasswordResetAllowed ?? ConfigurationManager.AppSettings[ManagerPasswordResetKey] == "true";
            }
        }

        public static bool CheckInternetAccess
        {
            get
            {
                return _settings?.CheckInternetAccess ??
                       ConfigurationManager.AppSettings["CheckInternetAccess"] == "true";
            }
        }


        /// <summary>
        /// Null when the key is missing or the object's BaseUrl is unset; no default applies.
        /// </summary>
        public static string BaseUrl
        {
            get { return _settings == null ? ConfigurationManager.AppSettings["BaseUrl"] : _settings.BaseUrl; }
        }

        /// <summary>
        /// "PRIBENIA" applies both when the app setting is missing and when the settings object
        /// holds a null name.
        /// </summary>
        public static string TwoFactorName => _settings == null ? ConfigurationManager.AppSettings[
            "TwoFactorName"] ??
                                                                  "PRIBENIA" : _settings.TwoFactorName ?? "PRIBENIA";

        /// <summary>
        /// Falls back to 30 for missing, "0", unparsable or negative values. "1.5" gives 1.5, "1,5"
        /// gives 30, and "0.0" is returned as 0 because only the exact text "0" maps to 30.
        /// </summary>
        public static double TwoFactorRememberMeNrOfDays
        {
            get
            {
                // Any exception, including one from reading the configuration, also gives 30.
                try
                {
                    var numInfo = new NumberFormatInfo();
                    // A fixed "." separator makes parsing independent of the current culture.
                    numInfo.NumberDecimalSeparator = ".";
                    var stringValue = TwoFactorRememberMeNrOfDaysFromConfig;
                    if (stringValue == null || stringValue == "0")
                    {
                        return 30;
                    }

                    // Without AllowLeadingSign or AllowLeadingWhite, "-5" and " 7" fail to parse
                    // and give 30.
                    var parseSuccess = double.TryParse(stringValue, NumberStyles.AllowDecimalPoint, numInfo, out var value);
                    if (!parseSuccess) return 30;
                    if (value < 0)
                    {
                        return 30;
                    }
                    // Example: "14" passes both checks and returns 14 days.
                    return value;
                }
                catch (Exception)
                {
                    return 30;
                }
            }
        }

        public static bool FullTextSearchEnabled
        {
            get
            {
                return _settings?.FullTextSearchEnabled ?? ConfigurationManager.AppSettings["fullTextSearchEnabled"] == "true";
            }
        }

        public static bool DisableSignalR
        {
            get
            {
                return _settings?.DisableSignalR ?? ConfigurationManager.AppSettings["disableSignalR"] == "true";
            }
        }
        public static bool DisableValidation
        {
            get
            {
                return _settings?.DisableValidation ?? ConfigurationManager.AppSettings["disableValidation"] == "true";
            }
        }

        /// <summary>
        /// Null when unset; there is no default directory.
        /// </summary>
        public static string WinTidDataDir
        {
            get { return _settings == null ? ConfigurationManager.AppSettings["WinTidDataDir"] : _settings.WinTidDataDir; }
        }

        public static string WinTidDefaultsDir
        {
            get { return _settings == null ? ConfigurationManager.AppSettings["WinTidDefaultsDir"] : _settings.WinTidDefaultsDir; }
        }
        /// <summary>
        /// Never null: a missing id becomes the empty string from either source.
        /// </summary>
        public static string WintidMonitorServiceId => _settings == null 
            ? ConfigurationManager.AppSettings["WintidMonitorServiceId"] ?? string.Empty 
            : _settings.WintidMonitorServiceId ?? string.Empty;
        /// <summary>
        /// Raw text with no default and no parsing; null when unset.
        /// </summary>
        public static string WintidMonitorHeartbeatIntervalSeconds => _settings == null
            ? ConfigurationManager.AppSettings["WintidMonitorHeartbeatIntervalSeconds"]
            : _settings.WintidMonitorHeartbeatIntervalSeconds;

        /// <summary>
        /// With a settings object, its value is always used. Otherwise the app setting is in
        /// minutes, e.g. "90" gives 1 h 30 min.
        /// </summary>
        public static TimeSpan PersistentCookieAuthTimeout
        {
            get
            {
                if (_settings != null)
                {
                    return _settings.PersistentCookieAuthTimeout;
                } 
                else if (ConfigurationManager.AppSettings["PersistentCookieAuthTimeout"] != null)
                {
                    return TimeSpan.FromMinutes(Convert.ToDouble(ConfigurationManager.AppSettings["PersistentCookieAuthTimeout"]));
                }
                else 
                {
                    // The same seven-day value that a new WinTidSettings starts with.
                    return WinTidSettings.PersistentCookieAuthTimeoutDefault;
                }
            }
        }

        /// <summary>
        /// Built through the getters, so it reflects whichever source is active. TwoFactorName
        /// already carries its default, while the remember-me days stay as raw text.
        /// </summary>
        public static WinTidSettings GetCurrentWinTidSettings()
        {
            // Members not listed here, such as SessionCookieAuthTimeout, the flexible query views,
            // AbsenceIntegrationSystemId, NorritroRule and PFieldSettings, take the WinTidSettings
            // defaults, not the values of the active object.
            return new WinTidSettings
            {
                AbsencePlanContinuousOnly = AbsencePlanContinuousOnly,
                CheckInternetAccess = CheckInternetAccess,
                BaseUrl = BaseUrl,
                DisableSignalR = DisableSignalR,
                DisableValidation = DisableValidation,
                ExperimentalPages = ExperimentalPages,
                FullTextSearchEnabled = FullTextSearchEnabled,
                LegacyPasswords = LegacyPasswords,
                ManagerPasswordResetAllowed = ManagerPasswordResetAllowed,
                PersistentCookieAuthTimeout = PersistentCookieAuthTimeout,
                TwoFactorName = TwoFactorName,
                TwoFactorRememberMeNrOfDaysFromConfig = TwoFactorRememberMeNrOfDaysFromConfig,
                WinTidDataDir = WinTidDataDir,
                WinTidDefaultsDir = WinTidDefaultsDir,
                WintidMonitorServiceId = WintidMonitorServiceId,
                WintidMonitorHeartbeatIntervalSeconds = WintidMonitorHeartbeatIntervalSeconds
            };
        }
    }

    /// <summary>
    /// Unset flags are false and unset strings are null, except the members with explicit defaults
    /// below.
    /// </summary>
    public class WinTidSettings
    {
        public bool AbsencePlanContinuousOnly { get; set; }
        public bool DisableSignalR { get; set; }
        public bool LegacyPasswords { get; set; }
        public bool ExperimentalPages { get; set; }
        public bool ManagerPasswordResetAllowed { get; set; }
        /// <summary>
        /// A null name here makes Settings.TwoFactorName return its default.
        /// </summary>
        public string TwoFactorName { get; set; }
        public bool CheckInternetAccess { get; set; }
        public string BaseUrl { get; set; }
        /// <summary>
        /// Kept as text; Settings parses it on each read of TwoFactorRememberMeNrOfDays.
        /// </summary>
        public string TwoFactorRememberMeNrOfDaysFromConfig { get; set; }
        public bool FullTextSearchEnabled { get; set; }
        public bool DisableValidation { get; set; }
        /// <summary>
        /// Seven days unless it is set, matching the fallback in Settings.
        /// </summary>
        public TimeSpan PersistentCookieAuthTimeout { get; set; } = PersistentCookieAuthTimeoutDefault;

        /// <summary>
        /// No default: zero unless set, and Settings does not read it.
        /// </summary>
        public TimeSpan SessionCookieAuthTimeout { get; set; }
        /// <summary>
        /// A static field, initialized before any instance exists, so the property initializer
        /// above always sees the seven days.
        /// </summary>
        public static readonly TimeSpan PersistentCookieAuthTimeoutDefault = TimeSpan.FromDays(7);

        public string WinTidDataDir { get; set; }

        public string AbsenceIntegrationSystemId { get; set; }

        public bool NorritroRule { get; set; }
        
        public string WinTidDefaultsDir { get; set; }
        
        /// <summary>
        /// Each view property starts from its static default, which stays readable after the
        /// property is changed.
        /// </summary>
        public static readonly string FlexibleQueryDagligResultatViewDefault = "wintidapi_result_baseview";
        public string FlexibleQueryDagligResultatView { get; set; } = FlexibleQueryDagligResultatViewDefault;

        public static readonly string FlexibleQueryEmployeeViewDefault = "wintidapi_employee_baseview";
        public string FlexibleQueryEmployeeView { get; set; } = FlexibleQueryEmployeeViewDefault;

        public static readonly string FlexibleQueryJobViewDefault = "wintidapi_job_baseview";
        public string FlexibleQueryJobView { get; set; } = FlexibleQueryJobViewDefault;

        public static readonly string FlexibleQueryWeaViewDefault = "wintidapi_wea_baseview";
        public string FlexibleQueryWeaView { get; set; } = FlexibleQueryWeaViewDefault;

        public static readonly string FlexibleQueryRegistrationViewDefault = "wintidapi_registration_baseview";
        public string FlexibleQueryRegistrationView { get; set; } = FlexibleQueryRegistrationViewDefault;

        /// <summary>
        /// A new object for each instance, so the property is not null unless it is set to null.
        /// </summary>
        public PFieldSettings PFieldSettings { get; set; } = new PFieldSettings();
        public string WintidMonitorServiceId { get; set; }
        public string WintidMonitorHeartbeatIntervalSeconds { get; set; }
    }

    public class PFieldSettings
    {
        /// <summary>
        /// Null when no limit is set.
        /// </summary>
        public int? BulkImportBatchLimit { get; set; }
    }
}
