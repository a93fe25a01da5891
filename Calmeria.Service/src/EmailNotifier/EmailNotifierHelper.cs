using System.Globalization;
using System.Linq;

namespace Calmeria.Service.EmailNotifier
{
    public static class EmailNotifierHelper
    {
        /// <summary>
        /// Helper method used to get a CultureInfo from a locale 
        /// (locale sample: "en-gb " or "nb-no" or "sv-se")
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        public static CultureInfo GetCultureInfoFromLocaleString( string locale)
        {
            // Matching is exact and case-sensitive, so "NB-NO" or "en-gb " with a trailing space
            // falls to the default.
            switch (locale)
            {
                case "nb-no":
                    return new CultureInfo("nb-no");

                case "sv-se":
                    return new CultureInfo("sv-se");

                // Any other value, null included, yields British English.
                default:
                    return new CultureInfo("en-gb");
            }
        }
    }
}
