// Stand-in for the package Google.Authenticator, which no registry serves. Written from this code's callers
// (TwoFactorAuthService): the setup code with its QR image and manual key, and the check of a code, handing
// on to Otp.NET for the TOTP codes and the otpauth address and to QRCoder for the QR image.
using System;
using System.Text;
using OtpNet;
using QRCoder;

namespace Google.Authenticator
{
    /// <summary>What an authenticator app needs to add an account: the QR image and the key to type in.</summary>
    public class SetupCode
    {
        public SetupCode(string manualEntryKey, string qrCodeSetupImageUrl)
        {
            ManualEntryKey = manualEntryKey;
            QrCodeSetupImageUrl = qrCodeSetupImageUrl;
        }

        /// <summary>The secret in base32, as typed into the app by hand.</summary>
        public string ManualEntryKey { get; }

        /// <summary>The QR image of the otpauth address, as a data URI holding a base64 PNG.</summary>
        public string QrCodeSetupImageUrl { get; }
    }

    /// <summary>Time-based one-time codes (RFC 6238: SHA-1, 6 digits, 30-second steps).</summary>
    public class TwoFactorAuthenticator
    {
        private const int StepSeconds = 30;
        private const int Digits = 6;

        /// <summary>
        /// Builds the setup data for <paramref name="accountSecretKey"/>: its bytes are the base32 text itself when
        /// <paramref name="secretIsBase32"/>, else the text's UTF-8 bytes.
        /// </summary>
        public SetupCode GenerateSetupCode(string issuer, string accountTitleNoSpaces, string accountSecretKey, bool secretIsBase32, int qrPixelsPerModule)
        {
            var secret = SecretBytes(accountSecretKey, secretIsBase32);
            var address = new OtpUri(OtpType.Totp, secret, accountTitleNoSpaces, issuer, OtpHashMode.Sha1, Digits, StepSeconds, 0).ToString();
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(address, QRCodeGenerator.ECCLevel.M))
            using (var png = new PngByteQRCode(data))
            {
                var image = png.GetGraphic(qrPixelsPerModule, true);
                return new SetupCode(Base32Encoding.ToString(secret).TrimEnd('='), "data:image/png;base64," + Convert.ToBase64String(image));
            }
        }

        /// <summary>True when the code is the one of any 30-second step within <paramref name="timeTolerance"/> of now.</summary>
        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient, TimeSpan timeTolerance, bool secretIsBase32)
        {
            if (string.IsNullOrEmpty(twoFactorCodeFromClient)) return false;
            var steps = (int)(timeTolerance.TotalSeconds / StepSeconds);
            var totp = new Totp(SecretBytes(accountSecretKey, secretIsBase32), StepSeconds, OtpHashMode.Sha1, Digits, null);
            return totp.VerifyTotp(twoFactorCodeFromClient, out _, new VerificationWindow(steps, steps));
        }

        private static byte[] SecretBytes(string accountSecretKey, bool secretIsBase32)
        {
            return secretIsBase32 ? Base32Encoding.ToBytes(accountSecretKey) : Encoding.UTF8.GetBytes(accountSecretKey);
        }
    }
}
