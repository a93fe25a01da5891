/*
 * Serializable carrier for an email address, token and language code, with no logic.
 */
using System;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class PasswordResetEmailCargo
    {
        public string Email { get; set; }

        public string Token { get; set; }

        public string LanguageCode { get; set; }
    }
}
