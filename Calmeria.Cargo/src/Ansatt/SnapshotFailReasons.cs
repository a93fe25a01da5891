/*
 * Two snapshot failure reasons with explicit values 0 and 1, no gaps.
 */
namespace Calmeria.Cargo.Ansatt
{
    public enum SnapshotFailReasons
    {
        PositionMissingExternalPositionId = 0,
        PositionsInChainHaveOverlappingDates = 1,
    }
}
