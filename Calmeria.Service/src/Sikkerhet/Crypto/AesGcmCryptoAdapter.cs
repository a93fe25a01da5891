/*
 * Encrypts strings under a password with AES-256-GCM and decrypts them back, writing "v2:"
 * followed by Base64 of salt, nonce, ciphertext and tag. Encrypt draws a fresh random salt and
 * nonce on each call, derives the key with PBKDF2-SHA256 using the configured iteration count, and
 * packs the parts in that order. TryDecrypt reverses the layout, derives the key again from the
 * embedded salt, and lets GCM check the tag. The payload does not store the iteration count, so
 * encryption and decryption must use the same configuration. TryDecrypt turns every exception into
 * false, while Encrypt wraps failures in InvalidOperationException.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using SupportLibrary.Logging;

namespace Calmeria.Service.Sikkerhet.Crypto
{
    /// <summary>
    /// Modern AES-GCM implementation with AEAD (Authenticated Encryption with Associated Data).
    ///
    /// Ciphertext Format:
    ///   v2:&lt;Base64&gt;
    ///   where Base64 payload = [salt(16)][nonce(12)][ciphertext][tag(16)]
    ///
    /// Crypto:
    ///   - AES-256 in GCM mode (Galois/Counter Mode)
    ///   - PBKDF2 with SHA-256, configurable iterations (default 100,000, minimum 1,000)
    ///   - BouncyCastle library (same as legacy adapter)
    /// </summary>
    public class AesGcmCryptoAdapter : ICryptoAdapter
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AesGcmCryptoAdapter));

        // Format constants
        private const int SaltSize = 16;      // 128 bits
        private const int NonceSize = 12;     // 96 bits (GCM standard)
        private const int KeySize = 32;       // 256 bits
        /// <summary>
        /// The tag size is in bytes; AeadParameters takes it in bits, 16 * 8 = 128.
        /// </summary>
        private const int TagSize = 16;       // 128 bits (GCM authentication tag)
        private const string PayloadPrefix = "v2:";

        /// <summary>
        /// Its Pbkdf2Iterations feeds both key derivations, so changing it makes earlier v2
        /// ciphertexts fail authentication.
        /// </summary>
        private readonly CryptoConfiguration _configuration;

        public string FormatVersion => "v2";
        public string AlgorithmDescription => $"AES-256 GCM, PBKDF2-SHA256({_configuration.Pbkdf2Iterations})";

        public AesGcmCryptoAdapter(CryptoConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // Validate throws below 1000 iterations, so a bad configuration fails at construction
            // rather than at the first call.
            _configuration.Validate();
        }

        public string Encrypt(string plainText, string password)
        {
            try
            {
                // Generate random salt and nonce
                var random = new SecureRandom();
                byte[] salt = new byte[SaltSize];
                byte[] nonce = new byte[NonceSize];
                random.NextBytes(salt);
                random.NextBytes(nonce);

                Log.Debug($"AES-GCM encrypt - Salt: {SaltSize}B, Nonce: {NonceSize}B, Iterations: {_configuration.Pbkdf2Iterations}");

                // Derive AES-256 key using PBKDF2-SHA256
                var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
                // The salt is random for each call, so the same password and plaintext give a
                // different key and output each time.
                generator.Init(
                    Encoding.UTF8.GetBytes(password),
                    salt,
                    _configuration.Pbkdf2Iterations
                );
                var keyParam = (KeyParameter)generator.GenerateDerivedParameters("AES", 256);

                // Encrypt with AES-GCM
                var plainBytes = Encoding.UTF8.GetBytes(plainText);
                var gcmCipher = new GcmBlockCipher(new AesEngine());
                // A fresh random nonce per call keeps a derived key from being reused with the
                // same nonce.
                var aeadParams = new AeadParameters(keyParam, TagSize * 8, nonce); // TagSize in bits
                gcmCipher.Init(true, aeadParams);

                // When encrypting, the output size is the plaintext length plus the tag, so 5
                // plaintext bytes give a 21-byte buffer.
                byte[] cipherAndTag = new byte[gcmCipher.GetOutputSize(plainBytes.Length)];
                int outputLen = gcmCipher.ProcessBytes(plainBytes, 0, plainBytes.Length, cipherAndTag, 0);
                // DoFinal writes the remaining ciphertext and appends the 16-byte tag after it.
                gcmCipher.DoFinal(cipherAndTag, outputLen);

                // Split ciphertext and tag
                byte[] cipherBytes = new byte[cipherAndTag.Length - TagSize];
                byte[] tag = new byte[TagSize];
                Array.Copy(cipherAndTag, 0, cipherBytes, 0, cipherBytes.Length);
                // The tag is the last TagSize bytes of the GCM output.
                Array.Copy(cipherAndTag, cipherBytes.Length, tag, 0, TagSize);

                // Assemble payload: [salt][nonce][ciphertext][tag]
                byte[] payload = new byte[salt.Length + nonce.Length + cipherBytes.Length + tag.Length];
                // For 5 plaintext bytes the payload is 16 + 12 + 5 + 16 = 49 bytes, which becomes
                // 68 Base64 characters after "v2:".
                int offset = 0;
                Array.Copy(salt, 0, payload, offset, salt.Length);
                offset += salt.Length;
                Array.Copy(nonce, 0, payload, offset, nonce.Length);
                offset += nonce.Length;
                Array.Copy(cipherBytes, 0, payload, offset, cipherBytes.Length);
                offset += cipherBytes.Length;
                Array.Copy(tag, 0, payload, offset, tag.Length);

                var result = PayloadPrefix + Convert.ToBase64String(payload);
                Log.Debug($"AES-GCM encrypt successful");

                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("AES-GCM encrypt failed", ex);
                throw new InvalidOperationException($"Failed to encrypt with AES-GCM: {ex.Message}", ex);
            }
        }

        public bool TryDecrypt(string cipherText, string password, out string plainText)
        {
            // It is set before the try, so plainText is null whenever the method returns false.
            plainText = null;

            try
            {
                // Check for v2 prefix
                if (!cipherText.StartsWith(PayloadPrefix))
                {
                    return false; // Not v2 format
                }

                // FromBase64String throws FormatException on bad input, which is caught below and
                // returned as false.
                string base64Payload = cipherText.Substring(PayloadPrefix.Length);
                byte[] payload = Convert.FromBase64String(base64Payload);

                // Minimum: salt(16) + nonce(12) + tag(16) = 44 bytes (empty ciphertext)
                if (payload.Length < 44)
                {
                    // The limit of 44 is 16 + 12 + 16, which allows an empty ciphertext. A shorter
                    // payload would give cipherBytes a negative length.
                    Log.Debug("V2 payload too short");
                    return false;
                }

                // Split payload
                byte[] salt = new byte[SaltSize];
                byte[] nonce = new byte[NonceSize];
                byte[] tag = new byte[TagSize];
                // The ciphertext length is the payload length minus 44, so a 49-byte payload holds
                // 5 ciphertext bytes.
                byte[] cipherBytes = new byte[payload.Length - SaltSize - NonceSize - TagSize];

                int offset = 0;
                Array.Copy(payload, offset, salt, 0, SaltSize);
                offset += SaltSize;
                Array.Copy(payload, offset, nonce, 0, NonceSize);
                offset += NonceSize;
                Array.Copy(payload, offset, cipherBytes, 0, cipherBytes.Length);
                offset += cipherBytes.Length;
                Array.Copy(payload, offset, tag, 0, TagSize);

                Log.Debug($"AES-GCM decrypt - Salt: {SaltSize}B, Nonce: {NonceSize}B, Tag: {TagSize}B");

                // Derive key with same parameters
                var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
                generator.Init(
                    Encoding.UTF8.GetBytes(password),
                    salt,
                    _configuration.Pbkdf2Iterations
                );
                // The current configured iteration count is used here. If it differs from the
                // count at encryption time, the key differs, the tag check fails, and the method
                // returns false.
                var keyParam = (KeyParameter)generator.GenerateDerivedParameters("AES", 256);

                // Reassemble ciphertext + tag for BouncyCastle
                byte[] cipherAndTag = new byte[cipherBytes.Length + tag.Length];
                // BouncyCastle GCM decryption expects the tag directly after the ciphertext, so
                // the two parts are joined again.
                Array.Copy(cipherBytes, 0, cipherAndTag, 0, cipherBytes.Length);
                Array.Copy(tag, 0, cipherAndTag, cipherBytes.Length, tag.Length);

                // Decrypt with AES-GCM
                var gcmCipher = new GcmBlockCipher(new AesEngine());
                var aeadParams = new AeadParameters(keyParam, TagSize * 8, nonce);
                gcmCipher.Init(false, aeadParams);

                // When decrypting, the output size is the input length minus the tag, so 21 bytes
                // give 5.
                byte[] plainBytes = new byte[gcmCipher.GetOutputSize(cipherAndTag.Length)];
                int outputLen = gcmCipher.ProcessBytes(cipherAndTag, 0, cipherAndTag.Length, plainBytes, 0);
                // DoFinal checks the tag and throws InvalidCipherTextException on a mismatch, so
                // plainText is never assigned from data that fails authentication.
                outputLen += gcmCipher.DoFinal(plainBytes, outputLen);

                // Only outputLen bytes are decoded, in case the buffer is larger than what was
                // written.
                plainText = Encoding.UTF8.GetString(plainBytes, 0, outputLen);
                Log.Debug("AES-GCM decrypt successful");

                return true;
            }
            catch (FormatException)
            {
                Log.Debug("Not valid Base64 - not v2 format");
                return false;
            }
            catch (Org.BouncyCastle.Crypto.InvalidCipherTextException ex)
            {
                // Authentication failure - wrong password or corrupted data
                Log.Debug($"AES-GCM decrypt failed (authentication failed): {ex.Message}");
                return false;
            }
            catch (Exception ex)
            {
                // This catches all remaining exceptions, such as a null cipherText, and returns
                // them as false. The more specific catches above must stay before it.
                Log.TraceCatch("AES-GCM decrypt failed", ex);
                return false;
            }
        }
    }
}
