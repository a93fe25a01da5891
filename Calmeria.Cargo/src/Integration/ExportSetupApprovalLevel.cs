/*
 * Export approval levels, where AllResults is 0 and is also the default value.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportSetupApprovalLevel
    {
        AllResults = 0,
        ApprovedByManager = 1,
        ApprovedByEmployee = 2
    }
}
