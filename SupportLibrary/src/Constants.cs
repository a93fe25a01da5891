namespace SupportLibrary
{
    /// <summary>
    /// Values shared by the import conversions.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Returned when a sender's code could not be converted to a WinTid code. Codes are
        /// non-negative, and -1 is a real overtime code, so the library's "not set" value is used.
        /// </summary>
        public const int CONVERSION_CODE_ERROR = int.MinValue;
    }
}
