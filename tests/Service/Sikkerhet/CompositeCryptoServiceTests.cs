/*
 * Tests CompositeCryptoService. Values it encrypts carry a "v2:" prefix and decrypt back to the
 * same text, and a value in the older unprefixed layout is detected as "v1" and still decrypts. A
 * wrong password comes out as MissingEncryptionKeyException rather than a raw cryptographic error.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Calmeria.Service;
using Calmeria.Service.Sikkerhet.Crypto;
using Xunit;

namespace Backend.Tests.Service.Sikkerhet
{
    public class CompositeCryptoServiceTests
    {
        /// <summary>
        /// Every test uses this service, built with 10000 PBKDF2 iterations. xUnit creates a fresh
        /// class instance for each test, so no state carries from one test to the next.
        /// </summary>
        private readonly CompositeCryptoService _service = new CompositeCryptoService(new CryptoConfiguration { Pbkdf2Iterations = 10000 });

        [Fact]
        public void DecryptsWhatItEncryptedInTheNewFormat()
        {
            var cipherText = _service.Encrypt("Lønnskonto 1234.56.78903", "nøkkel");

            Assert.StartsWith("v2:", cipherText);
            Assert.Equal("Lønnskonto 1234.56.78903", _service.Decrypt(cipherText, "nøkkel"));
        }

        [Fact]
        public void StillReadsAValueMadeByTheLegacyAdapter()
        {
            // The legacy format: salt (32 bytes), IV (32 bytes) and the text in Rijndael with 256-bit
            // blocks, CBC/PKCS7, keyed by PBKDF2-SHA1 over 1000 rounds; made here with the framework's
            // own Rijndael.
            var salt = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            var iv = Enumerable.Range(101, 32).Select(i => (byte)i).ToArray();
            byte[] cipher;
            using (var rijndael = new RijndaelManaged { BlockSize = 256, KeySize = 256, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            using (var key = new Rfc2898DeriveBytes("nøkkel", salt, 1000))
            using (var encryptor = rijndael.CreateEncryptor(key.GetBytes(32), iv))
            {
                var plain = Encoding.UTF8.GetBytes("gammel verdi");
                cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
            // Joining salt, IV and ciphertext in that order and Base64-encoding the whole gives
            // the unprefixed legacy string, which the test expects DetectFormat to classify as
            // "v1".
            var legacy = Convert.ToBase64String(salt.Concat(iv).Concat(cipher).ToArray());

            Assert.Equal("v1", _service.DetectFormat(legacy));
            Assert.Equal("gammel verdi", _service.Decrypt(legacy, "nøkkel"));
        }

        [Fact]
        public void AWrongPasswordIsReportedAsAWrongKey()
        {
            var cipherText = _service.Encrypt("hemmelig", "riktig");

            // The same service encrypts under "riktig" and decrypts under "feil", so the only
            // thing that differs is the password.
            Assert.Throws<MissingEncryptionKeyException>(() => _service.Decrypt(cipherText, "feil"));
        }
    }
}
