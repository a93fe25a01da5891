/*
 * Two serializable carriers: one holds display text, a secret key and a Base64 image string, and
 * the other links a user id and an optional position id to a secret key.
 */
using System;

namespace Calmeria.Cargo.Sikkerhet
{
    [Serializable]
    public class TwoFactorAuthViewModel
    {
        public string ManualText { get; set; }
        public string SecretKey { get; set; }
        public string QrCodeBase64 { get; set; }
    }

    [Serializable]
    public class TwoFactorAuthModel
    {
        public string UserId { get; set; }
        public long? PositionId { get; set; }
        public string SecretKey { get; set; }
    }
}
