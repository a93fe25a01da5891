/*
 * Four Gantt rows, FirstRow 0 to FourthRow 3, matching zero-based row positions.
 */
namespace Calmeria.Cargo
{
    public enum GantTimeTypeRow
    {
        FirstRow = 0,
        SecondRow = 1,
        ThirdRow = 2,
        FourthRow = 3,
    }
}
