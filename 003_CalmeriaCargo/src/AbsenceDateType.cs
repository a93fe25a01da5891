namespace Calmeria.Cargo
{
    /// <summary>
    /// Implicit values 0 to 2; add new members at the end.
    /// </summary>
    public enum AbsenceDateType
    {
        Interval,
        Recurrence,
        IndividualDays
    }
}
