namespace Calmeria.Cargo
{
    /// <summary>
    /// Current is 0, so an unset setting reads as Current.
    /// </summary>
    public enum PeriodSettingEnum
    {
        Current = 0,
        Previous = 1,
        CurrentPeriod = Current,
        Last = Previous,
        Bakover = 2,
        NextPeriod = 3,
    }
}
