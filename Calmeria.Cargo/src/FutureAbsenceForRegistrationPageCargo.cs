/*
 * Carries one future absence for the registration page as plain auto-properties with no change
 * tracking or validation: separate date and clock-time fields for each end, a grouping Guid, the
 * approval status and reason, a percentage and an all-day flag.
 */
using System;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Summary description for FutureAbsenceForRegistrationPageCargo.
    /// </summary>
    public class FutureAbsenceForRegistrationPageCargo
    {
        public Guid GroupingGuid { get; set; }
        public int AbsenceCodeId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToDate { get; set; }
        public DateTime ToTime { get; set; }
        public AbsenceApprovalStatus ApprovalStatus { get; set; }
        public string ApprovalChangeReason { get; set; }
        public double Percentage { get; set; }
        public bool IsAllDayAbsence { get; set; }
    }

}
