/*
 * Holds one row of the sick-child rule overview report. The nullable properties can be left null
 * when there is no value, while the int and plain bool properties always hold a value, by default
 * 0 or false.
 */
using System;

namespace Calmeria.Cargo.Rapportering
{
    [SerializableAttribute]
    public class EmployeeSickChildRuleOverviewReportRowCargo
    {
        public long ExternalEmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public string Department { get; set; }
        public string SickChildRuleType { get; set; }
        public bool? UseRuleInFirm { get; set; }
        public bool? CountedInDays { get; set; }
        public bool? CountedInHours { get; set; }
        public bool? CalculatedBasedOnNumberOfChildren { get; set; }
        public string CalculatedMode { get; set; }
        public double? AverageHoursPerWorkDay { get; set; }
        public double? AdvancedWorkHours { get; set; }
        public double? AdjustmentDays { get; set; }
        public double? AdjustmentHours { get; set; }
        public int EligibleChildrenCount { get; set; }
        public int EligibleChronicallyIllChildrenCount { get; set; }
        public bool SoleProviderForChildren { get; set; }
        public double? AllowedDays { get; set; }
        public double? AllowedHours { get; set; }
    }
}
