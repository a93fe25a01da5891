using System;
using Calmeria.Service.Sikkerhet.Crypto;

namespace Calmeria.Service.Sikkerhet
{
    /// <summary>
    /// Encrypts and decrypts the texts the services store encrypted (approval change reasons,
    /// exported descriptions) with the configured key, through the composite crypto service: new
    /// texts in the current format, stored texts in either format.
    /// </summary>
    public static class CryptoService
    {
        private static readonly Lazy<CryptoConfiguration> Configuration = new Lazy<CryptoConfiguration>(CryptoConfiguration.LoadFromConfiguration);
        private static readonly Lazy<CompositeCryptoService> Service = new Lazy<CompositeCryptoService>(() => new CompositeCryptoService(Configuration.Value));

        public static string Encrypt(string plainText)
        {
            return Service.Value.Encrypt(plainText, Configuration.Value.Password);
        }

        public static string Decrypt(string cipherText)
        {
            return Service.Value.Decrypt(cipherText, Configuration.Value.Password);
        }
    }
}
