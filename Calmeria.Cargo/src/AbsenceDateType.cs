namespace Calmeria.Cargo
{
    /// <summary>
    /// Implicit values 0 to 2 are the stored date types; PartialRangeFromStartLimitDate (3) is turned
    /// into Interval before an absence is created. Add new members at the end.
    /// </summary>
    public enum AbsenceDateType
    {
        Interval,
        Recurrence,
        IndividualDays,
        PartialRangeFromStartLimitDate
    }
}
