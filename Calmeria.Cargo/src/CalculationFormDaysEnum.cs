namespace Calmeria.Cargo
{
    /// <summary>
    /// Runs 0 to 2, shifted by one from BeregningsskjemaDagnrEnnum's -1 to 1.
    /// </summary>
    public enum CalculationFormDaysEnum
    {
        Yesterday = 0,  // Previous day
        Today = 1,  // Current day
        Tomorrow = 2,  // Next day
        BeginningDayNotDefined = 3,
    }
}
