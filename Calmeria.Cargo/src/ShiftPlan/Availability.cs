/*
 * Holds one day's staffing counts and a per-position breakdown keyed by a long id. Available and
 * Required are recomputed from the stored counts on each read rather than stored.
 */
using System.Collections.Generic;
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable]
    public class Availability
    {
        public int Planned { get; set; }
        public int Absent { get; set; }
        public int Sick { get; set; }
        public int Available => Planned - Absent - Sick;
        /// <summary>
        /// Once Available is substituted, this reduces to Planned + PendingExtraShiftCount -
        /// ApprovedSubstitutionShiftCount. For example, Planned 10, pending extra 2 and approved
        /// substitution 1 give 11, whatever Absent and Sick hold.
        /// </summary>
        public int Required => Available + PendingExtraShiftCount + Absent + Sick - ApprovedSubstitutionShiftCount;
        public int PendingSubstitutionShiftCount { get; set; }
        public int PendingExtraShiftCount { get; set; }
        public int AMLViolationsCount { get; set; }
        public Dictionary<long, PositionAvailability> Positions { get; set; }
        public int ApprovedSubstitutionShiftCount { get; set; }
        public int ApprovedExtraShiftCount { get; set; }
        public DateTime Date { get; set; }

        [Serializable]
        public class PositionAvailability
        {
            public bool IsPlanned { get; set; }
            public bool IsAbsent { get; set; }
            public bool IsSick { get; set; }

            public override string ToString()
            {
                return $"IsPlanned: {IsPlanned}, IsAbsent: {IsAbsent}, IsSick: {IsSick}";
            }
        }
    }
}
