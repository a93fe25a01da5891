/*
 * Password-based string encryption contract. TryDecrypt reports success through its bool and
 * returns the plain text as an out parameter.
 */
namespace Calmeria.Service.Sikkerhet.Crypto
{
    public interface ICryptoAdapter
    {
        string Encrypt(string plainText, string password);
        bool TryDecrypt(string cipherText, string password, out string plainText);

        string FormatVersion { get; }
        string AlgorithmDescription { get; }
    }
}
