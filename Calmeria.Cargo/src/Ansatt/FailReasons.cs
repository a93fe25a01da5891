/*
 * Reasons a position date change is refused, numbered implicitly from 0 in declaration order.
 */
namespace Calmeria.Cargo.Ansatt
{
    public enum FailReasons
    {
        /// <summary>
        /// NotSet is 0, so an unassigned value reads as no reason given.
        /// </summary>
        NotSet,
        MultipleAffectedPositions,
        InBetweenPosition,
        ChangePositionStartAndEndSameTime,
        PositionEndDateBeforeStart,
        PositionStartDateAfterEnd,
        ShrinkPosEndBorderPosFollowsNoPosBordersEnd,
        ShrinkPosStartBorderPosFollowsNoPosBordersStart,
        UserDoesNotHaveAccessToAffectedPosition,
        RejectHistoricalChangesAndAffectsOtherPositions,
        RejectHistoricalChangesAndChangesHistoricalPositionDate
    }
}
