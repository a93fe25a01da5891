/*
 * Holds a user's language code and builds a new CultureInfo from it on every read of Culture; an
 * unknown code throws there.
 */
using System.Diagnostics.Contracts;
using System.Globalization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Language
{
    public class UserLanguageSettings
    {
        public string LanguageCode { get; set; }

        public CultureInfo Culture => new CultureInfo(LanguageCode);

        public UserLanguageSettings(string languageCode)
        {
            LanguageCode = languageCode;
        }
    }
}
