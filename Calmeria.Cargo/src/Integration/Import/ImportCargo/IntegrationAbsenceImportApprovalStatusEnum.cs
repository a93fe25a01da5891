namespace Calmeria.Cargo.Integration.Import.ImportCargo
{
    /// <summary>
    /// Enumerator defining the different apprval status for IntegrationAbsenceImportCargo - CANCELLED, APPROVED.
    /// </summary>
    public enum IntegrationAbsenceImportApprovalStatusEnum
    {
        /// <summary>
        /// Approval states of an imported absence.
        /// </summary>
        CANCELLED = 0,
        APPROVED = 1
    }
}
