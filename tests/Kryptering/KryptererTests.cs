/*
 * Checks that Krypterer turns a password with Norwegian letters and spaces into different text,
 * and that a new Krypterer returns it with the same key.
 */
using Calmeria.Kryptering;
using Xunit;

namespace Backend.Tests.Kryptering
{
    public class KryptererTests
    {
        [Fact]
        public void KrypterThenDekrypterGivesTheTextBack()
        {
            const string passord = "Hemmelig-Passord_æøå 2024";

            string kryptert = new Krypterer().Krypter(passord, "nøkkel");

            Assert.NotEqual(passord, kryptert);
            Assert.Equal(passord, new Krypterer().Dekrypter(kryptert, "nøkkel"));
        }
    }
}
