using System;

namespace Calmeria.Cargo.DynamicQuery
{
    /// <summary>
    /// Filter set for working-hours compliance (WEA) rows, the columns of DynamicWeaCargo that
    /// identify a row. A null property adds no condition; DateFrom and DateTo bound the date.
    /// </summary>
    public class DynamicWeaResultFilters : DynamicQueryFilterBase
    {
        private const string OrderbyClause = "ORDER BY employee_id, position_id, date";

        public DynamicWeaResultFilters() : base(OrderbyClause) { }

        [DbColumn("employee_id")]
        public int? EmployeeId { get; set; }

        [DbColumn("position_id")]
        public string PositionId { get; set; }

        [DbColumn("date")]
        public DateTime? Date { get; set; }

        [DbColumn("setup_id")]
        public int? SetupId { get; set; }

        [DbColumn("firm_id")]
        public int? FirmId { get; set; }

        [DbColumn("department_id")]
        public int? DepartmentId { get; set; }

        [DbColumn("violation_any")]
        public bool? ViolationAny { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }
    }
}
