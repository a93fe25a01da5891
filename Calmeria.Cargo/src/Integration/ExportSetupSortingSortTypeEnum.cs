namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Types of sorting available.
    /// </summary>
    public enum ExportSetupSortingSortTypeEnum
    {
        /// <summary>
        /// Direction of the sort.
        /// </summary>
        Ascending = 0,
        Descending = 1
    }
}
