/*
 * Two adjustment kinds; AddViewNodes is 0 and the default value.
 */
namespace Calmeria.Cargo.Assignments
{
    public enum PositionAdjustmentType
    {
        AddViewNodes,
        DeletedOrAdded
    }
}
