namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// Picks the calculation mode. Beregning is first, so it is value 0 and the default for an
    /// unset field.
    /// </summary>
    public enum CalculationTypeEnum
    {
        Beregning, // The default calculation.
        FravaersBeregning, // Calculate the absence code specific for each day.
        FravaerSjekk // Identifies if calculation is used for absence check FravaersSjekk
    }
}
