using Calmeria.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Logging;

namespace Calmeria.Service.Sikkerhet.Crypto
{
    /// <summary>
    /// Composite crypto service that routes encryption/decryption across multiple format versions.
    ///
    /// Responsibilities:
    ///   - Encryption: Always uses v2 (AES-GCM) for new data
    ///   - Decryption: Tries v2 first, falls back to v1 (legacy) if v2 fails
    ///   - Format detection: Automatically identifies ciphertext format
    ///   - Telemetry: Logs format usage (when enabled) for monitoring migration progress
    /// </summary>
    public class CompositeCryptoService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(CompositeCryptoService));
        private readonly ICryptoAdapter _modernAdapter;
        private readonly ICryptoAdapter _legacyAdapter;
        private readonly CryptoConfiguration _configuration;
        private readonly List<ICryptoAdapter> _decryptionAdapters;

        public CompositeCryptoService(CryptoConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _configuration.Validate();

            // Initialize adapters
            _modernAdapter = new AesGcmCryptoAdapter(configuration);
            _legacyAdapter = new Rijndael256LegacyAdapter();

            // Build decryption adapter chain: try modern first, fallback to legacy
            _decryptionAdapters = new List<ICryptoAdapter>
            {
                _modernAdapter,    // Try v2 first
                _legacyAdapter     // Fallback to v1
            };

            Log.Debug($"CompositeCryptoService initialized with {_decryptionAdapters.Count} adapters");
        }

        /// <summary>
        /// Encrypt plaintext with modern v2 algorithm (for new data only).
        /// </summary>
        public string Encrypt(string plainText, string password)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentException("Plaintext cannot be null or empty", nameof(plainText));
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Password cannot be null or empty", nameof(password));
            }

            try
            {
                // Always use modern adapter for encryption
                var result = _modernAdapter.Encrypt(plainText, password);

                if (_configuration.FormatTelemetryEnabled)
                {
                    Log.Debug($"Encrypted using {_modernAdapter.FormatVersion} ({_modernAdapter.AlgorithmDescription})");
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Encryption failed", ex);
                throw new InvalidOperationException($"Encryption failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Decrypt ciphertext using format detection and adapter chain.
        /// Tries v2 first, falls back to v1, throws if all fail.
        /// </summary>
        public string Decrypt(string cipherText, string password)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentException("Ciphertext cannot be null or empty", nameof(cipherText));
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Password cannot be null or empty", nameof(password));
            }

            // Try each adapter in order
            foreach (var adapter in _decryptionAdapters)
            {
                // Order matters: the v2 adapter rejects unprefixed input without trying a key, and
                // the v1 adapter rejects "v2:" input, so each format reaches only its own
                // decryption path.
                if (adapter.TryDecrypt(cipherText, password, out string plainText))
                {
                    // Log successful decryption with format telemetry
                    if (_configuration.FormatTelemetryEnabled)
                    {
                        Log.Debug($"Decrypted using {adapter.FormatVersion} ({adapter.AlgorithmDescription})");

                        // This string must match Rijndael256LegacyAdapter.FormatVersion for the
                        // migration notice to appear.
                        if (adapter.FormatVersion == "v1")
                        {
                            Log.Info("Legacy v1 format detected - consider migrating to v2 for improved security");
                        }
                    }

                    return plainText;
                }
            }

            // All adapters failed
            var triedFormats = string.Join(", ", _decryptionAdapters.Select(a => a.FormatVersion));
            Log.Error($"Decryption failed with all adapters. Tested formats: {triedFormats}");

            // A wrong password and unreadable or corrupt data are indistinguishable here, so every
            // failure is reported as a wrong key.
            var exception = new MissingEncryptionKeyException(WinTid.WinTid_Generell_EncryptionKeyWrong);
            exception.ResourceName = "WinTid_Generell_EncryptionKeyWrong";

            throw exception;
        }

        /// <summary>
        /// Detect ciphertext format version without attempting decryption.
        /// Useful for migration tooling and telemetry.
        /// </summary>
        public string DetectFormat(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return "unknown";
            }

            // Check v2 prefix
            if (cipherText.StartsWith("v2:"))
            {
                return "v2";
            }

            // Check if valid Base64 - likely v1
            try
            {
                var bytes = Convert.FromBase64String(cipherText);

                // V1 header size: salt(32) + iv(32) = 64 bytes
                if (bytes.Length >= 64)
                {
                    return "v1";
                }
            }
            catch
            {
                // Not valid Base64
            }

            return "unknown";
        }

        /// <summary>
        /// Get information about supported formats and their capabilities.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetAdapterInfo()
        {
            // Entries are keyed by format version, so adapters sharing a version would overwrite
            // each other.
            var info = new System.Collections.Generic.Dictionary<string, string>();

            foreach (var adapter in _decryptionAdapters)
            {
                info[adapter.FormatVersion] = adapter.AlgorithmDescription;
            }

            // These keys are added after the per-adapter entries and overwrite any adapter entry
            // with the same name.
            info["write_version"] = _modernAdapter.FormatVersion;
            info["pbkdf2_iterations"] = _configuration.Pbkdf2Iterations.ToString();

            return info;
        }
    }
}
