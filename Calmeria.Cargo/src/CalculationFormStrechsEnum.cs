namespace Calmeria.Cargo
{
    /// <summary>
    /// OverNextDay is 0, so it is also the default value.
    /// </summary>
    public enum CalculationFormStrechsEnum
    {
        OverNextDay = 0,  // Current time, the night of next day
        OverLastDay = 1,  // Current time, the night of current day
    }
}
