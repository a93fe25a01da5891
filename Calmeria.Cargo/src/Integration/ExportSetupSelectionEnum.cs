namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// 0=Ingen valgt, 1=Firma ID er valgt, 2=Avdeling Nr er valgt, 3=Alfanumerisk avdeling, 4=Lønningsgruppe valgt
    /// </summary>
    public enum ExportSetupSelectionEnum
    {
        /// <summary>
        /// Scope of an export selection; 0 means no scope is set.
        /// </summary>
        NoSelection = 0,
        Firm = 1,
        Department = 2,
        AlphaNumericDepartment = 3,
        WageGroup = 4,
        SingleFirm = 5,
    }
}
