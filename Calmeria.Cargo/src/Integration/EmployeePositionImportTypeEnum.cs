namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Way a position import treats existing positions; numbering starts at 1.
    /// </summary>
    public enum EmployeePositionImportTypeEnum
    {
        /// <summary>
        /// Full positions snaphsot import, any existing active positions without a corresponding import record (matched by ExternalPositionId) are ended and any new position records without a corresponding existing active position are added.
        /// </summary>
        SnapshotImport = 1,
        /// <summary>
        /// Position import without implicit ending of existing positions. All positions existing in WinTid should be manually ended using the new ImportDeactivatePositions methods.
        /// Position import without implicit ending of existing positions. Implicit ending of existing positions is avoided by only setting the end date of the preceding position to a day before the starting date of a new personal position without an end date.
        /// </summary>
        WithoutImplicitDeletionAndSetsPreviousPositionEndDate = 2,
        /// <summary>
        /// Full snapshot import that ends positions for just the firm in the import scope.
        /// </summary>
        SnapshotImportByFirm = 3,
        /// <summary>
        /// Position import of ISR employee records.
        /// </summary>
        IsrEmployee = 4
    }
}
