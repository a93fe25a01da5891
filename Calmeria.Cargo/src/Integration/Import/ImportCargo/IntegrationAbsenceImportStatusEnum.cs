namespace Calmeria.Cargo.Integration.Import.ImportCargo
{
    /// <summary>
    /// Enumerator defining the different status for IntegrationAbsenceImportCargo - New,Updated,ImportFailed,ManualImportOk,ManualDismissed.
    /// </summary>
    public enum IntegrationAbsenceImportStatusEnum
    {
        /// <summary>
        /// Lifecycle of an imported absence: Auto states come from automatic import, Manual states
        /// from user action.
        /// </summary>
        New = 0,
        Updated = 1,
        AutoImportFailed = 2,
        ManualImportFailed = 3,
        AutoImportOk = 4,
        ManualImportOk = 5,
        ManualDismissed = 6
    }
}
