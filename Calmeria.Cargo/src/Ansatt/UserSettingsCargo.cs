/*
 * Holds a user's start-page menu choice, language code, color scheme and whether the start page is
 * used. The parameterless constructor leaves both enums at zero, the language null and
 * UseStartPage false.
 */
using System;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class UserSettingsCargo
    {
        public UserSettingsCargo()
        {
        }

        public UserSettingsCargo(WebHovedMenyEnum startPage, string languageCode,
                                 UserColorScheme colorScheme, bool useStartPage)
        {
            StartPage = startPage;
            LanguageCode = languageCode;
            ColorScheme = colorScheme;
            UseStartPage = useStartPage;
        }

        public WebHovedMenyEnum StartPage { get; set; }

        public string LanguageCode { get; set; }

        public UserColorScheme ColorScheme { get; set; }

        public bool UseStartPage { get; set; }
    }
}
