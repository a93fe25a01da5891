/*
 * Checks that EncryptorProvider output differs from the plain text, and that a second, new
 * instance decrypts it back with the same key, so no state of the first instance is needed.
 */
using Cryptograph;
using Xunit;

namespace Backend.Tests.Cryptograph
{
    public class EncryptorProviderTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            var provider = new EncryptorProvider();
            const string text = "Stempling 07:30 - 15:45, ansatt 1042";

            string cipher = provider.Encrypt(text, "nøkkel");

            Assert.NotEqual(text, cipher);
            Assert.Equal(text, new EncryptorProvider().Decrypt(cipher, "nøkkel"));
        }
    }
}
