// Stand-in for the PasswordHash package (not served by any registry), written from this code's
// callers (SikkerhetService): salted PBKDF2 password hashes through Rfc2898DeriveBytes, kept as a
// self-describing text "algorithm:iterations:salt:hash" (salt and hash in base64).
using System;
using System.Security.Cryptography;

namespace PasswordHash
{
    public static class PasswordHash
    {
        public const int Pbkdf2DefaultIterations = 10000;

        private const string DefaultAlgorithm = "sha256";
        private const int SaltBytes = 24;
        private const int HashBytes = 32;

        /// <summary>
        /// Hashes the password with a new random salt and the given number of PBKDF2 iterations.
        /// </summary>
        public static string CreateHash(string password, int iterations)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            if (iterations < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(iterations));
            }

            var salt = new byte[SaltBytes];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            var hash = Pbkdf2(password, salt, iterations, DefaultAlgorithm, HashBytes);
            return string.Join(":", DefaultAlgorithm, iterations.ToString(), Convert.ToBase64String(salt), Convert.ToBase64String(hash));
        }

        /// <summary>
        /// True when the password gives the hash held in goodHash (with its algorithm, iterations and salt).
        /// </summary>
        public static bool ValidatePassword(string password, string goodHash)
        {
            if (password == null || !TryParse(goodHash, out var algorithm, out var iterations, out var salt, out var hash))
            {
                return false;
            }

            var testHash = Pbkdf2(password, salt, iterations, algorithm, hash.Length);
            return SlowEquals(hash, testHash);
        }

        /// <summary>
        /// True when the text is a hash written by CreateHash.
        /// </summary>
        public static bool IsHash(string hash)
        {
            return TryParse(hash, out _, out _, out _, out _);
        }

        /// <summary>
        /// Reads the algorithm and the iteration count from a hash; false when the text is no hash.
        /// </summary>
        public static bool TryGetIterationCount(string hash, out string algorithm, out int iterations)
        {
            return TryParse(hash, out algorithm, out iterations, out _, out _);
        }

        private static bool TryParse(string text, out string algorithm, out int iterations, out byte[] salt, out byte[] hash)
        {
            algorithm = null;
            iterations = 0;
            salt = null;
            hash = null;

            var parts = text?.Split(':');
            if (parts == null || parts.Length != 4 || ToHashAlgorithmName(parts[0]) == null ||
                !int.TryParse(parts[1], out var count) || count < 1)
            {
                return false;
            }

            try
            {
                salt = Convert.FromBase64String(parts[2]);
                hash = Convert.FromBase64String(parts[3]);
            }
            catch (FormatException)
            {
                salt = null;
                hash = null;
                return false;
            }

            if (salt.Length == 0 || hash.Length == 0)
            {
                salt = null;
                hash = null;
                return false;
            }

            algorithm = parts[0];
            iterations = count;
            return true;
        }

        private static HashAlgorithmName? ToHashAlgorithmName(string algorithm)
        {
            switch (algorithm)
            {
                case "sha1": return HashAlgorithmName.SHA1;
                case "sha256": return HashAlgorithmName.SHA256;
                case "sha512": return HashAlgorithmName.SHA512;
                default: return null;
            }
        }

        private static byte[] Pbkdf2(string password, byte[] salt, int iterations, string algorithm, int outputBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, ToHashAlgorithmName(algorithm).Value))
            {
                return pbkdf2.GetBytes(outputBytes);
            }
        }

        // Compares in time that does not depend on where the first difference is.
        private static bool SlowEquals(byte[] a, byte[] b)
        {
            var diff = (uint)a.Length ^ (uint)b.Length;
            for (var i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= (uint)(a[i] ^ b[i]);
            }
            return diff == 0;
        }
    }
}
