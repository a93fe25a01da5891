namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// ExportTypeEnum. Each data export type has an individualized case here.
    /// This enumerator determines the behaviour of some shared methods. The specific
    /// details of the export are usually stored in the QC files themselves.
    /// </summary>
    public enum ExportTypeEnum
    {
        /// <summary>
        /// Members have no explicit numbers, so their values follow this order; reordering changes
        /// stored codes.
        /// </summary>
        L, // Lønnsexport
        C, // Cost centre export
        F, // Fravær
        P, // Produksjon
        A, // Myster
        S, // Schema
        H, // Høgia
    }
}
