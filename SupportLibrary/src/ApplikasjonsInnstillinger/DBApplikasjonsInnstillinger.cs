/*
 * Fixed 24-hour year-month-day format strings; the millisecond variant appends three
 * fractional-second digits.
 */
namespace SupportLibrary.ApplikasjonsInnstillinger
{
    /// <summary>
    /// Programvariabler for innles.
    /// </summary>
    public static class DBApplikasjonsInnstillinger
    {
        /// <summary>
        /// Built on each read, for example "yyyy-MM-dd HH:mm:ss.fff".
        /// </summary>
        public static string UniversalDateFormatWithMs {
            get { return universalDatoFormat + ".fff"; } 
        }

        public static string universalDatoFormat { get; } = "yyyy-MM-dd HH:mm:ss";

        public static string sqlDatoFormat { get; } = "yyyy-MM-dd HH:mm:ss";
    }
}
