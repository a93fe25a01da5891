/*
 * Export transfer targets with values 0, 1 and 3, so casting 2 gives no named member.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportSetupTransfer
    {
        FileArea = 0,
        API = 1,
        YearlyPeriod = 3
    }
}
