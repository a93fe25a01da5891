namespace Calmeria.Service.Staffing.WorkSchedule
{
    /// <summary>
    /// Why the conservative early position-id gate declined to run.
    /// </summary>
    public enum WorkScheduleEarlyPositionIdsGateDisabledReason
    {
        /// <summary>
        /// Zero is the default, so an unset value means the gate ran.
        /// </summary>
        NotDisabled = 0,
        NoPositionIds,
        CombinedSelectors,
        VisibleSummaries,
    }
}
