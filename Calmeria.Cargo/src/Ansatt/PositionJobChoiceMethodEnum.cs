namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// Implicit values 0 to 3. JobSearch is the default.
    /// </summary>
    public enum PositionJobChoiceMethodEnum
    {
        JobSearch,
        JobSearchWithPfieldAddition,
        PfieldSearch,
        None
    }
}
