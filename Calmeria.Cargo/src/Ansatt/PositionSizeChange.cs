/*
 * Whether a position grows, shrinks or stays; None is 0, the default.
 */
namespace Calmeria.Cargo.Ansatt
{
    public enum PositionSizeChange
    {
        None,
        Growing,
        Shrinking
    }
}
