/*
 * Which position edge moved and how; implicit values 0 to 4, None default.
 */
namespace Calmeria.Cargo.Ansatt
{
    public enum DateChangeType
    {
        None,
        ShrinkStart,
        ShrinkEnd,
        GrowStart,
        GrowEnd
    }
}
