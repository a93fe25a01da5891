namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Formats used in the export header setup.
    /// </summary>
    public enum ExportHeaderSetupFormatEnum
    {
        /// <summary>
        /// Values 0 to 5 are header formats.
        /// </summary>
        FixedValue = 0,
        Date = 1,
        NumberOfRecords = 2,
        UserInput = 3,
        NumberOfTransacions = 4,
        SequenceNumber = 5,
        /// <summary>
        /// 112 matches the shared AutomaticSequenceNumber field code, not the next number in the
        /// sequence above.
        /// </summary>
        AutomaticSequenceNumber = 112,
    }
}
