using System;
using System.Text;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto;
using SupportLibrary.Logging;

namespace Calmeria.Service.Sikkerhet.Crypto
{
    /// <summary>
    /// Legacy Rijndael-256 implementation for backward-compatible decryption of existing data.
    ///
    /// Ciphertext Format:
    ///   No prefix - raw Base64-encoded binary payload
    ///   Structure: [salt(32 bytes)][IV(32 bytes)][ciphertext]
    ///
    /// Crypto Parameters:
    ///   - Rijndael (AES finalist cipher) with 256-bit block size
    ///   - 32-byte salt for PBKDF2
    ///   - 1000 PBKDF2 iterations (weak by modern standards)
    ///   - 32-byte IV for CBC mode
    ///   - PKCS#7 padding
    ///   - Library: BouncyCastle.Cryptography (same as v2)
    ///
    /// Note: This adapter is DECRYPT-ONLY. New encryptions use AesGcmCryptoAdapter.
    /// </summary>
    public class Rijndael256LegacyAdapter : ICryptoAdapter
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(Rijndael256LegacyAdapter));

        // Legacy parameters - must match original implementation
        private const int KeySize = 256;           // Bits
        private const int BlockSize = 256;         // Bits
        private const int SaltSize = 32;           // Bytes
        private const int IvSize = 32;             // Bytes
        /// <summary>
        /// These values are fixed because existing records were sealed with them; changing any one
        /// makes those records undecryptable.
        /// </summary>
        private const int DerivationIterations = 1000;

        public string FormatVersion => "v1";
        public string AlgorithmDescription => "Rijndael-256 CBC/PKCS7, PBKDF2-SHA1(1000)";

        /// <summary>
        /// Present only to satisfy ICryptoAdapter; it always throws, so this adapter must never be
        /// used for writing.
        /// </summary>
        public string Encrypt(string plainText, string password)
        {
            // Legacy adapter is DECRYPT-ONLY
            throw new NotSupportedException(
                "Rijndael256LegacyAdapter is read-only. Use AesGcmCryptoAdapter for new encryptions.");
        }

        public bool TryDecrypt(string cipherText, string password, out string plainText)
        {
            plainText = null;

            try
            {
                // Parse Base64-encoded binary payload
                byte[] binaryPayload = Convert.FromBase64String(cipherText);

                // Check minimum size: salt(32) + iv(32) + at least 1 block(32) = 96 bytes
                if (binaryPayload.Length < 96)
                {
                    Log.Debug("Payload too short for legacy format");
                    return false;
                }

                // Check for v2 prefix (would indicate this is not v1)
                if (cipherText.StartsWith("v2:"))
                {
                    return false;
                }

                // Extract salt, IV, and ciphertext
                byte[] salt = new byte[SaltSize];
                byte[] iv = new byte[IvSize];
                byte[] cipher = new byte[binaryPayload.Length - SaltSize - IvSize];

                Array.Copy(binaryPayload, 0, salt, 0, SaltSize);
                Array.Copy(binaryPayload, SaltSize, iv, 0, IvSize);
                Array.Copy(binaryPayload, SaltSize + IvSize, cipher, 0, cipher.Length);

                Log.Debug($"Legacy decrypt attempt - Salt: {SaltSize}B, IV: {IvSize}B, Cipher: {cipher.Length}B");

                // Derive key using PBKDF2-SHA1 with 1000 iterations (legacy parameters)
                Pkcs5S2ParametersGenerator generator = new Pkcs5S2ParametersGenerator();
                generator.Init(
                    Encoding.UTF8.GetBytes(password),
                    salt,
                    DerivationIterations
                );
                // The "AES" name only labels the KeyParameter; the key is used with the
                // 256-bit-block Rijndael engine below.
                KeyParameter keyParam = (KeyParameter)generator.GenerateDerivedParameters("AES", 256);

                // Decrypt using Rijndael-256 CBC with PKCS#7 padding
                PaddedBufferedBlockCipher cipherMode = new PaddedBufferedBlockCipher(
                    new CbcBlockCipher(new RijndaelEngine(KeySize)),
                    new Pkcs7Padding()
                );
                // The 32-byte IV matches the 256-bit Rijndael block, which CBC requires.
                ParametersWithIV parametersIV = new ParametersWithIV(keyParam, iv);
                cipherMode.Init(false, parametersIV); // false = decryption

                byte[] decryptedBytes = new byte[cipherMode.GetOutputSize(cipher.Length)];
                int decryptLength = cipherMode.ProcessBytes(cipher, 0, cipher.Length, decryptedBytes, 0);
                // DoFinal strips PKCS#7 padding and throws InvalidCipherTextException when the
                // padding is malformed, which is how a wrong password usually shows up. Without
                // authentication, though, a wrong key can still occasionally yield valid-looking
                // padding.
                decryptLength += cipherMode.DoFinal(decryptedBytes, decryptLength);

                plainText = Encoding.UTF8.GetString(decryptedBytes, 0, decryptLength);
                Log.Debug("Legacy decrypt successful");

                return true;
            }
            catch (FormatException)
            {
                // Not valid Base64 - not our format
                Log.Debug("Not valid Base64 - not legacy format");
                return false;
            }
            catch (Org.BouncyCastle.Crypto.InvalidCipherTextException ex)
            {
                // Decryption/authentication failure
                Log.Debug($"Legacy decrypt failed (cipher error): {ex.Message}");
                return false;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Legacy decrypt failed", ex);
                return false;
            }
        }
    }
}
