/*
 * Export summation level, either per period (0) or per day (1).
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportSetupSumLevel
    {
        PerPeriod = 0,
        PerDay = 1,
    }
}
