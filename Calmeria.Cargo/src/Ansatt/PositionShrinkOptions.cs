namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// None is 0. The other options count up from 1 in declaration order.
    /// </summary>
    public enum PositionShrinkOptions
    {
        None,
        BorderPositionFollows,
        NewPosition,
        Delete,
        RejectHistoricalChanges,
        Keep,
        UpdateExistingOrAddNew,
        // The two ShrinkAccordingTo options are combined with | by callers, so they take bits of their own.
        ShrinkAccordingToDepartment = 8,
        ShrinkAccordingToFirm = 16
    }
}
