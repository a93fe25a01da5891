namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Whether results are summed per period or per day.
    /// </summary>
    public enum ExportSetupSumLevel
    {
        PerPeriod = 0,
        PerDay = 1,
        // The names below are the ones the callers use for the members above.
        Period = PerPeriod,
        Date = PerDay,
    }
}
