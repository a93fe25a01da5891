/*
 * Carries the settings for fetching a work schedule: view mode, period type, filters, template id,
 * unsaved template rows and summary overrides.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleFetchOptions
    {
        public long? TemplateId { get; set; }
        /// <summary>
        /// Template mode is derived rather than stored; it is true exactly when ViewMode is
        /// NrOfDays.
        /// </summary>
        public bool ForTemplate => ViewMode == ViewMode.NrOfDays;
        public ViewMode ViewMode { get; set; }
        public PeriodSelectionType PeriodSelectionType { get; set; }
        public WorkScheduleFilters Filters { get; set; }
        public bool EmptyCache { get; set; }
        public List<WorkScheduleRow> UnsavedTemplateRows { get; set; }
        public WorkScheduleFetchSummaryOptions SummaryOptions { get; set; }
        public EmployeeAccessToPositionsType EmployeeAccessToPositionsType { get; set; }
    }

    public class WorkScheduleFetchSummaryOptions
    {
        public List<int> OverriddenActiveSummaryIds { get; set; } = new List<int>();
        /// <summary>
        /// Unlike the summary id list, this has no initial value and stays null until assigned.
        /// </summary>
        public List<ShiftSummaryTargetCustomTemplate> OverriddenCustomTargets { get; set; }
        public bool UsingActiveSummaries { get; set; }
    }
}
