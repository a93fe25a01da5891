namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Formats used in export.
    /// </summary>
    public enum ExportSetupFormatEnum
    {
        /// <summary>
        /// Layout of the export output.
        /// </summary>
        FixedLength = 0,
        Separated = 1,
        XML = 2,
        Table = 3,
        Json = 4
    }
}
