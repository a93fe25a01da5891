namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// INT_IMPORT_TYPE.IMPORT_TYPE_NR refers to a #of register.
    /// </summary>
    public enum ImportTypeCargoTypeEnum
    {
        /// <summary>
        /// Register 3. Refferences to Deletepositions method. Deletes the records from Personnel tabl
        /// Delete all and import of source data. The Deletepositions method
        /// must be in synch with the data "shared" by the import and export program (the android device).
        /// </summary>
        Employee = 1,
        /// <summary>
        /// Hovedmeny > Rutiner > Oppsett > Typer
        /// </summary>
        Balance = 2,
        /// <summary>
        /// Codes are register numbers of import types; keep them fixed.
        /// </summary>
        Indata = 3,
        Pfield = 4,
        /// <summary>
        /// Job import
        /// </summary>
        Job = 5,
        OrganizationUnit = 6
    }
}
