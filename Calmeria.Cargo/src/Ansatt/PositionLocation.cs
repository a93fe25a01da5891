/*
 * Picks a position's start or end edge; PositionStart is 0 and the default.
 */
namespace Calmeria.Cargo.Ansatt
{
    public enum PositionLocation
    {
        PositionStart,
        PositionEnd
    }
}
