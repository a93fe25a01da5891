namespace Calmeria.Cargo.Assignments
{
    /// <summary>
    /// AddViewNodes is 0 and AdjustmentFound is 1.
    /// </summary>
    public enum PositionAdjustmentType
    {
        AddViewNodes,
        AdjustmentFound
    }
}
