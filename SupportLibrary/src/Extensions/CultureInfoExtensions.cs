/*
 * Returns a writable clone of a culture that uses colons as its time separator, leaving the given
 * culture unchanged.
 */
using System.Globalization;

namespace SupportLibrary.Extensions;
public static class CultureInfoExtensions
{
    public static CultureInfo OverrideTimeSeparator(this CultureInfo culture)
    {
        CultureInfo newCulture = (CultureInfo)culture.Clone();

        newCulture.DateTimeFormat.TimeSeparator = ":";
        // The patterns hold literal separators, so each one is rewritten as well, for example
        // "HH.mm" becomes "HH:mm".
        newCulture.DateTimeFormat.LongTimePattern = newCulture.DateTimeFormat.LongTimePattern.Replace(".", ":");
        newCulture.DateTimeFormat.ShortTimePattern = newCulture.DateTimeFormat.ShortTimePattern.Replace(".", ":");

        return newCulture;
    }
}
