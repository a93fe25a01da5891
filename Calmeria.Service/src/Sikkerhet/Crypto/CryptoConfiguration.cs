using System;
using System.Configuration;
using log4net;
using SupportLibrary.Logging;

namespace Calmeria.Service.Sikkerhet.Crypto
{
    /// <summary>
    /// Configuration for the crypto abstraction layer.
    /// Holds key derivation settings and feature flags.
    /// </summary>
    public class CryptoConfiguration
    {
        /// <summary>
        /// PBKDF2 iterations for key derivation.
        /// Default: 100,000 iterations (balance security vs performance).
        /// Minimum recommended: 10,000 for production.
        /// </summary>
        public int Pbkdf2Iterations { get; set; } = 100000;

        /// <summary>
        /// Enable format version telemetry logging.
        /// When true, logs which ciphertext format is being used (v1/v2).
        /// Helps track adoption progress during dual-format support period.
        /// </summary>
        public bool FormatTelemetryEnabled { get; set; } = true;

        /// <summary>
        /// Flag for .NET crypto implementation verification (testing only).
        /// </summary>
        public bool EnableDotNetVerification { get; set; } = false;

        /// <summary>
        /// The key CryptoService encrypts and decrypts stored texts with (appSettings
        /// encryptionPassword); no default.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Loads configuration from AppSettings.
        /// </summary>
        public static CryptoConfiguration LoadFromConfiguration()
        {
            // Each setting keeps its default when the key is absent, empty or unparseable, so a
            // malformed value is silently ignored rather than reported.
            var config = new CryptoConfiguration();

            // Load PBKDF2 iterations
            var iterationsStr = ConfigurationManager.AppSettings["encryptionPbkdf2Iterations"];
            // A parsed value is not range-checked here; callers pass the result through Validate,
            // which the adapters and the composite service run in their constructors.
            if (!string.IsNullOrEmpty(iterationsStr) && int.TryParse(iterationsStr, out int iterations))
            {
                config.Pbkdf2Iterations = iterations;
            }

            // Load format telemetry flag
            var telemetryStr = ConfigurationManager.AppSettings["encryptionFormatTelemetryEnabled"];
            if (!string.IsNullOrEmpty(telemetryStr) && bool.TryParse(telemetryStr, out bool telemetryEnabled))
            {
                config.FormatTelemetryEnabled = telemetryEnabled;
            }

            // Load .NET verification flag (testing only)
            var dotNetVerifyStr = ConfigurationManager.AppSettings["encryptionEnableDotNetVerification"];
            if (!string.IsNullOrEmpty(dotNetVerifyStr) && bool.TryParse(dotNetVerifyStr, out bool dotNetVerify))
            {
                config.EnableDotNetVerification = dotNetVerify;
            }

            config.Password = ConfigurationManager.AppSettings["encryptionPassword"];

            return config;
        }

        /// <summary>
        /// Validates configuration values are within safe ranges.
        /// </summary>
        public void Validate()
        {
            // Below 1000 is rejected outright; from 1000 to 9999 only a trace warning is written
            // and construction continues.
            if (Pbkdf2Iterations < 1000)
            {
                throw new InvalidOperationException(
                    $"PBKDF2 iterations must be at least 1000 for security. Current value: {Pbkdf2Iterations}");
            }

            if (Pbkdf2Iterations < 10000)
            {
                // The warning goes to System.Diagnostics.Trace rather than the class loggers, so
                // it appears only where trace listeners are configured.
                System.Diagnostics.Trace.TraceWarning(
                    $"PBKDF2 iterations ({Pbkdf2Iterations}) is below recommended minimum (10,000). " +
                    "Consider increasing for better security.");
            }
        }
    }
}
