using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Calmeria.Resources;
using Calmeria.Service.Sikkerhet;
using OtpNet;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using Xunit;

namespace Backend.Tests.Service.Sikkerhet
{
    public class TwoFactorAuthServiceTests
    {
        /// <summary>
        /// A transaction with no database behind it: any query through it fails with
        /// NotSupportedException.
        /// </summary>
        private class NoDatabaseTransaction : ITransactionHelper
        {
            public IDbConnection Connection => throw new NotSupportedException("no database");
            public IDbTransaction Transaction => throw new NotSupportedException("no database");
            public bool IsAborted { get; private set; }
            public void Abort() => IsAborted = true;
            public void FinalizeTransaction() { }
            public void FinalRollback() { }
            public void AddTaskToRunInBackgroundWhenTransactionCompletes(Action action) { }
            public void LoadConfiguration(XmlNode configurationNode) { }
        }

        [Fact]
        public void TheCurrentCodeOfTheSecretIsAcceptedAndAWrongCodeIsRefused()
        {
            const string secret = "K7Q2M9X4T1R8W5Z3";
            var totp = new Totp(Encoding.UTF8.GetBytes(secret));
            var current = totp.ComputeTotp();
            // A code that none of the steps within the service's drift tolerance gives.
            var validCodes = Enumerable.Range(-11, 23).Select(step => totp.ComputeTotp(DateTime.UtcNow.AddSeconds(30 * step))).ToList();
            var wrong = Enumerable.Range(0, 100).Select(n => n.ToString("D6")).First(code => !validCodes.Contains(code));

            DataHelper.TransactionHelperForTesting = new NoDatabaseTransaction();
            try
            {
                var service = new TwoFactorAuthService();

                var refused = Assert.Throws<ValidationException>(() =>
                    service.ValidateTwoFactorAuthCodeAndSaveToUserOrPosition(42, null, "password", wrong, secret));
                Assert.Equal(WinTid.WinTid_Generell_WrongTwoFactorKeycode, refused.Message);

                // The current code passes the code check, and the service goes on to look for an
                // earlier use of the same code: the first step that needs the database.
                Assert.Throws<NotSupportedException>(() =>
                    service.ValidateTwoFactorAuthCodeAndSaveToUserOrPosition(42, null, "password", current, secret));
            }
            finally
            {
                DataHelper.TransactionHelperForTesting = null;
            }
        }
    }
}
