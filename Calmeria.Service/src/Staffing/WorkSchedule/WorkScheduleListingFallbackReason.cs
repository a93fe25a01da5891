namespace Calmeria.Service.Staffing.WorkSchedule
{
    /// <summary>
    /// Product-readable reason why a workschedule listing used the full listing
    /// bundle instead of the bounded parent-dependency path.
    /// </summary>
    public enum WorkScheduleListingFallbackReason
    {
        /// <summary>
        /// Zero is the default, so an unset value means the bounded path was used.
        /// </summary>
        None = 0,
        /// <summary>No explicit position-id filters were sent to the server.</summary>
        NoPositionIds,
        /// <summary>
        /// More than one scheduling selector (company, department, and/or resource group)
        /// is present; the bundle already applies the AND contract.
        /// </summary>
        CombinedSelectors,
        /// <summary>
        /// Visible-row summaries are requested; summaries must match full-list filtering.
        /// </summary>
        VisibleSummaries,
        /// <summary>
        /// <c>onlyShowRowsWithAbsences</c> promotes work rows that bounded shifts alone
        /// omit; stay on the full bundle contract.
        /// </summary>
        OnlyShowRowsWithAbsences,
        /// <summary>
        /// A shift or row filter on the bounded-eligible path is not in the conservative
        /// V1 bounded set; stay on the full bundle contract.
        /// </summary>
        UnsupportedFilter,
    }
}
