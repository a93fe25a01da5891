/*
 * Checks two WinTid resource texts: one getter returns its English text unchanged, and one message
 * fills two placeholders in order, the new password first and the user name second.
 */
using Calmeria.Resources;
using Xunit;

namespace Backend.Tests.Resources
{
    public class WinTidTests
    {
        [Fact]
        public void GetterReturnsTheTextItsCommentGives()
        {
            Assert.Equal("You do not have a registered e-mail address, so you won't receive this message. Maintain your email address under \"Edit account\".",
                WinTid.Mobil_FravaersPlan_NoEmailWarning);
        }

        [Fact]
        public void MessageWithPlaceholdersFormats()
        {
            Assert.Equal("Your password has been changed to: abc123 for user ola",
                string.Format(WinTid.Mobil_Generell_PasswordChangedOk, "abc123", "ola"));
        }
    }
}
