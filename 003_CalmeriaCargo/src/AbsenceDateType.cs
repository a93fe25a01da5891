namespace Calmeria.Cargo
{
    /// <summary>
    /// Implicit values 0 to 2; add new members at the end.
    /// </summary>
    public enum AbsenceDateType
    {
        Interval,
        Recurrence,
        IndividualDays,
        Calendar = 3,
        Date = 4,
        Days = 5,
        EntirePeriod = 6,
        Normal = 7,
        PartialRangeFromStartLimitDate = 8,
        Period = 9,
    }
}
