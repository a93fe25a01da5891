/*
 * Builds a password of the given length by drawing one cryptographic random byte per character and
 * mapping each byte into a fixed character set.
 */
using System.Security.Cryptography;
using System.Text;

namespace SupportLibrary.SupportLib
{
    /// <summary>
    /// Random passwords for persons created without one (imports).
    /// </summary>
    public static class RandomPassword
    {
        private const string Characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789#.!-_";

        public static string Generate(int length)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            var password = new StringBuilder(length);
            foreach (var b in bytes)
            {
                // Each byte picks a character by remainder over the 62 characters, e.g. byte 70
                // gives index 8, 'J'; a length of 0 gives an empty string.
                password.Append(Characters[b % Characters.Length]);
            }
            return password.ToString();
        }
    }
}
