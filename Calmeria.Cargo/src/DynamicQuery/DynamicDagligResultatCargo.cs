/*
 * Carries one daily result per employee, position and date, with its job, category, corrected
 * result, free fields and the approval and transfer states. A dynamic query fills the properties
 * from view columns of the same names, so renaming a property breaks that mapping.
 */
using System;

namespace Calmeria.Cargo.DynamicQuery
{
    /// <summary>
    /// Result row of a daily-result query; the properties are the columns DynamicDailyResultFilters
    /// filters on.
    /// </summary>
    public class DynamicDagligResultatCargo : IDynamicQueryResult
    {
        public int EmployeeId { get; set; }
        public decimal PositionId { get; set; }
        public decimal? ExternalEmployeeId { get; set; }
        public string ExternalPositionId { get; set; }
        public string CorrelationId { get; set; }
        public int? DepartmentId { get; set; }
        public int? FirmId { get; set; }
        public DateTime Date { get; set; }
        public decimal? JobId { get; set; }
        public string JobName { get; set; }
        public short? JobStatus { get; set; }
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// Null means the column had no value, which is not the same as a result of zero.
        /// </summary>
        public decimal? CorrectedResult { get; set; }
        public int? CorrectedResultMin { get; set; }
        public string InvoiceText { get; set; }
        public string Pfield1Id { get; set; }
        public string Pfield2Id { get; set; }
        public string Pfield3Id { get; set; }
        public string Pfield4Id { get; set; }
        public string Pfield5Id { get; set; }
        /// <summary>
        /// The approval and transfer states are nullable integers, not booleans, so a test on them
        /// must handle null as well as the stored number.
        /// </summary>
        public int? DayApproved { get; set; }
        public int? SalaryTransferred { get; set; }
        public int? AbsenceTransferred { get; set; }
        public int? ProductionTransferred { get; set; }
        public int? SalaryTableId { get; set; }
    }
}
