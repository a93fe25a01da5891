/*
 * Holds optional filter values for job columns, each named through DbColumn. The constructor
 * passes the base class an ORDER BY clause that sorts on the job key. Callers set only the
 * properties they want to filter on; all start as null.
 */
using System;

namespace Calmeria.Cargo.DynamicQuery
{
    public class DynamicJobFilters : DynamicQueryFilterBase
    {
        /// <summary>
        /// Sorting uses job_id alone, with no secondary key, unlike the employee filter's
        /// two-column ordering.
        /// </summary>
        private const string OrderbyClause = "ORDER BY job_id";

        public DynamicJobFilters() : base(OrderbyClause) { }

        /// <summary>
        /// The job key is long? rather than int?, matching the long? JobId in
        /// DynamicRegistrationFilters and the long? jobId in DynamicRegistrationCargo.
        /// </summary>
        [DbColumn("job_id")]
        public long? JobId { get; set; }

        [DbColumn("pfield1_id")]
        public string PField1Id { get; set; }

        [DbColumn("pfield2_id")]
        public string PField2Id { get; set; }

        [DbColumn("pfield3_id")]
        public string PField3Id { get; set; }

        [DbColumn("pfield4_id")]
        public string PField4Id { get; set; }

        [DbColumn("pfield5_id")]
        public string PField5Id { get; set; }

        [DbColumn("job_name")]
        public string JobName { get; set; }

        [DbColumn("start_date")]
        public DateTime? StartDate { get; set; }

        [DbColumn("end_date")]
        public DateTime? EndDate { get; set; }

        [DbColumn("is_direct_job")]
        public bool? IsDirectJob { get; set; }

        [DbColumn("stopped")]
        public bool? Stopped { get; set; }

        [DbColumn("approved")]
        public bool? Approved { get; set; }

        /// <summary>
        /// Unlike every other property in this class, Transferred carries no DbColumn attribute, so
        /// no column name is attached to it.
        /// </summary>
        public bool? Transferred { get; set; }

        [DbColumn("budget_hours")]
        public decimal? BudgetHours { get; set; }

        /// <summary>
        /// Completed is a decimal? rather than a bool?, so it holds an amount rather than a yes/no
        /// flag.
        /// </summary>
        [DbColumn("completed")]
        public decimal? Completed { get; set; }

        [DbColumn("planned_start_date")]
        public DateTime? PlannedStartDate { get; set; }

        [DbColumn("planned_completion_date")]
        public DateTime? PlannedCompletionDate { get; set; }

        [DbColumn("status")]
        public int? Status { get; set; }

        [DbColumn("jobb_prod_antall")]
        public int? JobbProdAntall { get; set; }

        [DbColumn("jobb_antall")]
        public decimal? JobbAntall { get; set; }

        [DbColumn("responsible_employee_id")]
        public int? ResponsibleEmployeeId { get; set; }

    }
}
