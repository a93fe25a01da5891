using System;

namespace SupportLibrary.SupportLib
{
    /// <summary>
    /// The parts of a DateTime that DateTimeEqualityComparer compares.
    /// </summary>
    [Flags]
    public enum DateTimeParts
    {
        Year = 1,
        Month = 2,
        Day = 4,
        Hour = 8,
        Minute = 16,
        Second = 32,
        Millisecond = 64,
        All = Year | Month | Day | Hour | Minute | Second | Millisecond
    }
}
