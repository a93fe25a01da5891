/*
 * Positions 1 to 4 and Last as -1; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum RecurrenceBySetPosOptions
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = -1,
    }
}
