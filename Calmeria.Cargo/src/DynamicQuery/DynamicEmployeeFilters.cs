/*
 * Holds one optional filter value per employee and position column, each tagged through DbColumn
 * with the column name it stands for. The constructor hands the base class a fixed ORDER BY
 * clause. A caller sets the properties it wants to filter on and leaves the others at their
 * defaults, which are null for all but Deleted. An instance can then travel as the Filter of a
 * DynamicQueryRequest. Apart from the constructor and the default on Deleted, the class has no
 * logic of its own.
 */
using System;

namespace Calmeria.Cargo.DynamicQuery
{
    public class DynamicEmployeeFilters : DynamicQueryFilterBase
    {
        /// <summary>
        /// Rows are sorted by employee first, then by position start date within one employee. SQL
        /// sorts ascending by default, so an employee with three positions gets them listed with
        /// the earliest start first.
        /// </summary>
        private const string OrderbyClause = "ORDER BY employee_id, position_start_date";

        /// <summary>
        /// The parameterless constructor passes the same constant to DynamicQueryFilterBase, so
        /// every instance of this class carries the identical ordering text.
        /// </summary>
        public DynamicEmployeeFilters() : base (OrderbyClause) { }

        /// <summary>
        /// This is nullable so that "not set" stays distinct from employee 0. The same holds for
        /// every value-type property below, since each is wrapped in Nullable.
        /// </summary>
        [DbColumn("employee_id")]
        public int? EmployeeId { get; set; }

        [DbColumn("first_name")]
        public string FirstName { get; set; }

        [DbColumn("last_name")]
        public string LastName { get; set; }

        [DbColumn("username")]
        public string UserName { get; set; }

        [DbColumn("email")]
        public string Email { get; set; }

        [DbColumn("birth_date")]
        public DateTime? BirthDate { get; set; }

        [DbColumn("employee_start_date")]
        public DateTime? EmployeeStartDate { get; set; }

        [DbColumn("employee_end_date")]
        public DateTime? EmployeeEndDate { get; set; }

        /// <summary>
        /// This is the only property with an initializer. A new instance starts with Deleted equal
        /// to false rather than null, so a caller who wants something else for this column must
        /// overwrite it with true or null.
        /// </summary>
        [DbColumn("deleted")]
        public bool? Deleted { get; set; } = false;

        /// <summary>
        /// It is stored as long? rather than int?, so values above int.MaxValue (2,147,483,647)
        /// still fit.
        /// </summary>
        [DbColumn("social_security_number")]
        public long? SocialSecurityNumber { get; set; }

        [DbColumn("employee_last_change_date")]
        public DateTime? EmployeeLastChangeDate { get; set; }

        [DbColumn("employee_last_changed_by")]
        public string EmployeeLastChangedBy { get; set; }

        [DbColumn("initials")]
        public string Initials { get; set; }

        [DbColumn("vacation_remaining")]
        public int? VacationRemaining { get; set; }

        [DbColumn("vacation_taken")]
        public int? VacationTaken { get; set; }

        [DbColumn("vacation_allowance_original")]
        public int? VacationAllowanceOriginal { get; set; }

        [DbColumn("vacation_allowance_current")]
        public int? VacationAllowanceCurrent { get; set; }

        [DbColumn("vacation_allowance_last_year")]
        public int? VacationAllowanceLastYear { get; set; }

        [DbColumn("vacation_transfer_year")]
        public int? VacationTransferYear { get; set; }

        [DbColumn("vacation_counted_in_days")]
        public bool? VacationCountedInDays { get; set; }

        [DbColumn("self_declared_sickleave_lock")]
        public DateTime? SelfDeclaredSickLeaveLock { get; set; }

        [DbColumn("max_self_declared_leave")]
        public int? MaxSelfDeclaredLeave { get; set; }

        [DbColumn("self_declared_period")]
        public int? SelfDeclaredPeriod { get; set; }

        [DbColumn("self_declared_rule")]
        public int? SelfDeclaredRule { get; set; }

        [DbColumn("self_declared_rule_from_date")]
        public DateTime? SelfDeclaredRuleFromDate { get; set; }

        [DbColumn("sick_child_counted_in_hours")]
        public int? SickChildCountedInHours { get; set; }

        [DbColumn("sick_child_max_days")]
        public int? SickChildMaxDays { get; set; }

        [DbColumn("sick_child_max_hours")]
        public decimal? SickChildMaxHours { get; set; }

        [DbColumn("vacation_allowance_without_pay")]
        public decimal? VacationAllowanceWithoutPay { get; set; }

        [DbColumn("vacation_without_pay_balance")]
        public decimal? VacationWithoutPayBalance { get; set; }

        [DbColumn("advanced_work_hours")]
        public decimal? AdvancedWorkHours { get; set; }

        [DbColumn("sick_child_adjustment")]
        public decimal? SickChildAdjustment { get; set; }

        /// <summary>
        /// Int16? is the same type as short?, and it is the only 16-bit property in this class.
        /// </summary>
        [DbColumn("sick_child_days")]
        public Int16? SickChildDays { get; set; }

        [DbColumn("sole_custody")]
        public bool? SoleCustody { get; set; }

        [DbColumn("phone")]
        public string Phone { get; set; }

        [DbColumn("gender")]
        public int? Gender { get; set; }

        /// <summary>
        /// This is the last of the employee columns. The properties from position_Id onward cover
        /// position data, followed by the shared and change-tracking columns.
        /// </summary>
        [DbColumn("notification_type_preference")]
        public int? NotificationTypePreference { get; set; }

        //employee end


        //position start
        [DbColumn("position_Id")]
        public string PositionId { get; set; }

        /// <summary>
        /// FirmId and DepartmentId filter on numeric keys. DepartmentIdAlphanumeric is a separate
        /// text filter on the department's alphanumeric column, so the two can be set
        /// independently.
        /// </summary>
        [DbColumn("firm_id")]
        public int? FirmId { get; set; }

        [DbColumn("firm_name")]
        public string FirmName { get; set; }

        [DbColumn("department_id")]
        public int? DepartmentId { get; set; }

        [DbColumn("department_id_alphanumeric")]
        public string DepartmentIdAlphanumeric { get; set; }

        [DbColumn("department_name")]
        public string DepartmentName { get; set; }

        /// <summary>
        /// CardNumber is long?, like SocialSecurityNumber, so card values beyond the int range can
        /// be expressed.
        /// </summary>
        [DbColumn("card_number")]
        public long? CardNumber { get; set; }

        [DbColumn("access_group_id")]
        public int? AccessGroupId { get; set; }

        [DbColumn("salary_table_id")]
        public int? SalaryTableId { get; set; }

        /// <summary>
        /// Pfield1Id through Pfield5Id are five parallel string filters. They use the same column
        /// names, pfield1_id to pfield5_id, as the PField properties in DynamicJobFilters.
        /// </summary>
        [DbColumn("pfield1_id")]
        public string Pfield1Id { get; set; }

        [DbColumn("pfield2_id")]
        public string Pfield2Id { get; set; }

        [DbColumn("pfield3_id")]
        public string Pfield3Id { get; set; }

        [DbColumn("pfield4_id")]
        public string Pfield4Id { get; set; }

        [DbColumn("pfield5_id")]
        public string Pfield5Id { get; set; }

        [DbColumn("salary_id")]
        public string SalaryId { get; set; }

        [DbColumn("working_percentage")]
        public decimal? WorkingPercentage { get; set; }

        /// <summary>
        /// PositionStartDate is the second key of the ORDER BY clause, so it decides the order of
        /// rows that share one employee_id.
        /// </summary>
        [DbColumn("position_start_date")]
        public DateTime? PositionStartDate { get; set; }

        [DbColumn("position_end_date")]
        public DateTime? PositionEndDate { get; set; }

        [DbColumn("position_category_id")]
        public int? PositionCategoryId { get; set; }

        [DbColumn("can_finish_job")]
        public bool? CanFinishJob { get; set; }

        /// <summary>
        /// This attribute still applies to CostCenterId. A comment line between an attribute and
        /// its property does not break the binding in C#.
        /// </summary>
        [DbColumn("cost_center_id")]

        //POSITION END
        public int? CostCenterId { get; set; }

        //employee/position shared variables
        [DbColumn("position_last_change_date")]
        public DateTime? PositionLastChangeDate { get; set; }

        /// <summary>
        /// PositionLastChangeDate and PositionLastChangedBy mirror the employee_last_change pair
        /// above, but for the position row.
        /// </summary>
        [DbColumn("position_last_changed_by")]
        public string PositionLastChangedBy { get; set; }

        [DbColumn("default_job_selection")]
        public int? DefaultJobSelection { get; set; }

        [DbColumn("cost_center_type")]
        public int? CostCenterType { get; set; }

        [DbColumn("var_extra_default_type")]
        public int? VarExtraDefaultType { get; set; }

        [DbColumn("setup_id")]
        public int? SetupId { get; set; }

        [DbColumn("approve_own_days")]
        public int? ApproveOwnDays { get; set; }

        [DbColumn("can_enter_qty_defects")]
        public bool? CanEnterQtyDefects { get; set; }

        [DbColumn("project_setup_id")]
        public int? ProjectSetupId { get; set; }

        [DbColumn("minwintid_access")]
        public bool? MinWinTidAccess { get; set; }

        [DbColumn("manager_employee_id")]
        public int? ManagerEmployeeId { get; set; }

        [DbColumn("position_description")]
        public string PositionDescription { get; set; }

        [DbColumn("primary_position")]
        public bool? PrimaryPosition { get; set; }

        [DbColumn("hourly_wage")]
        public decimal? HourlyWage { get; set; }

        [DbColumn("correlation_id")]
        public string CorrelationId { get; set; }

        [DbColumn("week_work_hours")]
        public decimal? WeekWorkHours { get; set; }
        [DbColumn("job_choice_method")]
        public int? JobChoiceMethod { get; set; }

    }
}
