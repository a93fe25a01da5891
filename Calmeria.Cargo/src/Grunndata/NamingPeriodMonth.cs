namespace Calmeria.Cargo.Grunndata
{
    /// <summary>
    /// Enumeration of valid "naming methods" for periods in period names.
    /// </summary>
    public enum NamingPeriodMonth
    {
        /// <summary>
        /// Show the Year and Month number for the period.
        /// </summary>
        YearMonthJanuary,
        /// <summary>
        /// Month naming variant; the enum has no explicit numbers, so adding a member shifts
        /// PeriodNrDates.
        /// </summary>
        YearMonthFebruary,
        /// <summary>
        /// Show Period no. (n of N), date for first and last day in the period.
        /// </summary>
        PeriodNrDates
    }
}
