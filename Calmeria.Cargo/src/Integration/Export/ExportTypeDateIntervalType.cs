/*
 * Export date ranges, either the last 14 days, previous months or previous periods.
 */
namespace Calmeria.Cargo.Integration.Export
{
    public enum ExportTypeDateIntervalType
    {
        Last14Days = 0,
        PreviousMonths = 1,
        PreviousPeriods = 2
    }
}
