/*
 * Holds the parameters for listing replacement candidates: an optional shift id, AML options and
 * the required filters. Validate must pass before the options are used.
 */
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Replacement
{
    public class ReplacementListingOptions
    {
        public long? ShiftId { get; set; }
        public AmlOverviewViolationOptions AmlOptions { get; set; }
        public ReplacementFilters Filters { get; set; }

        /// <summary>
        /// A missing shift id is allowed, but a present one must be positive. Filters is checked
        /// before its dates are read, so a null Filters gives its own message rather than a null
        /// reference error.
        /// </summary>
        public void Validate()
        {
            if (ShiftId.HasValue)
            {
                if (ShiftId.Value <= 0)
                {
                    throw new InvalidOperationException("We dont support new shift ids");
                }
            }

            if (Filters == null)
            {
                throw new InvalidOperationException("Filters missing - they are required");
            }

            ValidateFilterDate(Filters.MinDate);
            ValidateFilterDate(Filters.MaxDate);
        }

        /// <summary>
        /// Rejects the two extreme DateTime values; a filter date left at its default equals
        /// DateTime.MinValue and so fails here.
        /// </summary>
        private void ValidateFilterDate(DateTime dateTime)
        {
            if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
            {
                throw new InvalidOperationException("Invalid date value for the filter");
            }
        }
    }
}
