/*
 * Creates random API keys and converts them: 16 key bytes from a cryptographic random generator, a
 * Base64 text token of those bytes, and SHA-256 hashes. Hashing a token decoded from Base64 gives
 * the same hash as hashing the raw key, which lets a presented token be matched against a stored
 * hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Calmeria.Cargo.ApiKey
{
    public static class ApiKeyHelper
    {
        public static byte[] Create128BitApiKey()
        {
            // 128 / 8 = 16 bytes.
            byte[] keyBytes = new byte[128 / 8];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(keyBytes);
            }
            return keyBytes;
        }

        public static byte[] GetSha256HashFromUtf8BearerToken(string utf8BearerToken)
        {
            using (var hash = SHA256.Create())
            {
                // The token is decoded as Base64; input that is not valid Base64 makes Convert
                // throw a FormatException.
                var asBytes = Convert.FromBase64String(utf8BearerToken);
                return hash.ComputeHash(asBytes);
            }
        }

        public static byte[] GetSha256HashFromKey(byte[] key)
        {
            using (var hash = SHA256.Create())
            {
                return hash.ComputeHash(key);
            }
        }

        public static string GetUtfBearerTokenFromKey(byte[] key)
        {
            return Convert.ToBase64String(key);
        }

    }
}
