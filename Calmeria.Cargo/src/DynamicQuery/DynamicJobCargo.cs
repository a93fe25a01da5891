/*
 * Carries one job per row: its id, five free fields, name, actual and planned dates, state flags,
 * budget and completed amounts, and the responsible employee. A dynamic query fills it by column
 * name.
 */
using System;

namespace Calmeria.Cargo.DynamicQuery
{
    /// <summary>
    /// Result row of a job query; the properties are the columns DynamicJobFilters filters on.
    /// </summary>
    public class DynamicJobCargo : IDynamicQueryResult
    {
        public long JobId { get; set; }
        public string PField1Id { get; set; }
        public string PField2Id { get; set; }
        public string PField3Id { get; set; }
        public string PField4Id { get; set; }
        public string PField5Id { get; set; }
        public string JobName { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// The state flags are nullable, so a null (no value in the column) must be told apart from
        /// false.
        /// </summary>
        public bool? IsDirectJob { get; set; }
        public bool? Stopped { get; set; }
        public bool? Approved { get; set; }
        public bool? Transferred { get; set; }
        public decimal? BudgetHours { get; set; }
        public decimal? Completed { get; set; }
        public DateTime? PlannedStartDate { get; set; }
        public DateTime? PlannedCompletionDate { get; set; }
        public int? Status { get; set; }
        public int? JobbProdAntall { get; set; }
        public decimal? JobbAntall { get; set; }
        public int? ResponsibleEmployeeId { get; set; }
    }
}
