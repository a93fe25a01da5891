namespace Calmeria.Cargo.Grunndata
{
    /// <summary>
    /// Enumeration of valid "naming methods" for periods in period names.
    /// </summary>
    public enum NamingPeriodDays
    {
        /// <summary>
        /// Show YEAR+WEEK for first and last day in the period.
        /// </summary>
        YearWeek,
        /// <summary>
        /// Show Period no. (n of N), date for first and last day in the period.
        /// </summary>
        PeriodNrDates
    }
}
