using System;
using System.Globalization;
using SupportLibrary.Extensions;

namespace Calmeria
{
    /// <summary>
    /// Reads numbers from report and import texts, whichever decimal separator they use.
    /// </summary>
    public static class StringParser
    {
        /// <summary>
        /// The number in the text: comma or point as decimal separator, spaces (also as thousands
        /// separator) and a Unicode minus allowed, e.g. " 1 234,5" gives 1234.5. An empty text gives 0;
        /// any other text that is not a number throws FormatException.
        /// </summary>
        public static double KonverterTilTall(string tekst)
        {
            if (string.IsNullOrWhiteSpace(tekst))
            {
                return 0;
            }

            var normalized = tekst.NormalizeMinusSign().Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Replace(',', '.');
            return double.Parse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
