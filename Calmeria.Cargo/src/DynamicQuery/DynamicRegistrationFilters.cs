using System;

namespace Calmeria.Cargo.DynamicQuery
{
    /// <summary>
    /// Filter set for clock registrations. Every tagged property maps one-to-one to a camel-case
    /// column of the same name as the result type's properties.
    /// </summary>
    public class DynamicRegistrationFilters : DynamicQueryFilterBase
    {
        /// <summary>
        /// The sort uses external ids rather than internal ones, so rows sort by external employee
        /// and external position and then by date. This clause must name columns that exist in the
        /// registration result source.
        /// </summary>
        private const string OrderbyClause = "ORDER BY externalEmployeeId, externalPositionId, date";

        public DynamicRegistrationFilters() : base (OrderbyClause) { }

        /// <summary>
        /// Gets or sets the external position ID.
        /// </summary>
        /// <value>
        /// The external position ID.
        /// </value>
        [DbColumn("externalPositionId")]
        public string ExternalPositionId { get; set; }

        /// <summary>
        /// Gets or sets the position ID.
        /// </summary>
        /// <value>
        /// The position ID.
        /// </value>
        [DbColumn("positionId")]
        public long? PositionId { get; set; }

        /// <summary>
        /// Gets or sets the external employee ID.
        /// </summary>
        /// <value>
        /// The external employee ID.
        /// </value>
        [DbColumn("externalEmployeeId")]
        public long? ExternalEmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the employee ID.
        /// </summary>
        /// <value>
        /// The employee ID.
        /// </value>
        [DbColumn("employeeId")]
        public int? EmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the correlation ID.
        /// </summary>
        /// <value>
        /// The correlation ID.
        /// </value>
        [DbColumn("correlationId")]
        public string CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets the department ID.
        /// </summary>
        /// <value>
        /// The department ID.
        /// </value>
        [DbColumn("departmentId")]
        public int? DepartmentId { get; set; }

        /// <summary>
        /// Gets or sets the department alphanumerical ID.
        /// </summary>
        /// <value>
        /// The department alphanumerical ID.
        /// </value>
        [DbColumn("departmentIdAlpha")]
        public string DepartmentIdAlpha { get; set; }

        /// <summary>
        /// Gets or sets the name of the department.
        /// </summary>
        /// <value>
        /// The name of the department.
        /// </value>
        [DbColumn("departmentName")]
        public string DepartmentName { get; set; }

        /// <summary>
        /// Gets or sets the firm ID.
        /// </summary>
        /// <value>
        /// The firm ID.
        /// </value>
        [DbColumn("firmId")]
        public int? FirmId { get; set; }

        /// <summary>
        /// Gets or sets the name of the firm.
        /// </summary>
        /// <value>
        /// The name of the firm.
        /// </value>
        [DbColumn("firmName")]
        public string FirmName { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        [DbColumn("firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>
        /// The last name.
        /// </value>
        [DbColumn("lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        [DbColumn("date")]
        public DateTime? Date { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        [DbColumn("time")]
        public DateTime? Time { get; set; }

        /// <summary>
        /// Gets or sets the sequence number.
        /// </summary>
        /// <value>
        /// The sequence number.
        /// </value>
        [DbColumn("sequenceNumber")]
        public long? SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the registration version.
        /// </summary>
        /// <value>
        /// The registration version.
        /// </value>
        [DbColumn("registrationVersion")]
        public long? RegistrationVersion { get; set; }

        /// <summary>
        /// Gets or sets the registration flag.
        /// </summary>
        /// <value>
        /// The registration flag.
        /// </value>
        [DbColumn("registrationFlag")]
        public short? RegistrationFlag { get; set; }

        /// <summary>
        /// Gets or sets the name of the registration flag.
        /// </summary>
        /// <value>
        /// The name of the registration flag.
        /// </value>
        [DbColumn("registrationFlagName")]
        public string RegistrationFlagName { get; set; }

        /// <summary>
        /// Gets or sets the registration error code.
        /// </summary>
        /// <value>
        /// The registration error code.
        /// </value>
        [DbColumn("registrationErrorCode")]
        public short? RegistrationErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the type of the registration.
        /// </summary>
        /// <value>
        /// The type of the registration.
        /// </value>
        [DbColumn("registrationType")]
        public string RegistrationType { get; set; }

        /// <summary>
        /// Gets or sets the name of the registration type.
        /// </summary>
        /// <value>
        /// The name of the registration type.
        /// </value>
        [DbColumn("registrationTypeName")]
        public string RegistrationTypeName { get; set; }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        /// <value>
        /// The user ID.
        /// </value>
        [DbColumn("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the created date time.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        [DbColumn("created")]
        public DateTime? Created { get; set; }

        /// <summary>
        /// Gets or sets the registration code.
        /// </summary>
        /// <value>
        /// The registration code.
        /// </value>
        [DbColumn("registrationCode")]
        public short? RegistrationCode { get; set; }

        /// <summary>
        /// Gets or sets the pfield1.
        /// </summary>
        /// <value>
        /// The pfield1.
        /// </value>
        [DbColumn("pfield1")]
        public string Pfield1 { get; set; }

        /// <summary>
        /// Gets or sets the pfield2.
        /// </summary>
        /// <value>
        /// The pfield2.
        /// </value>
        [DbColumn("pfield2")]
        public string Pfield2 { get; set; }

        /// <summary>
        /// Gets or sets the pfield3.
        /// </summary>
        /// <value>
        /// The pfield3.
        /// </value>
        [DbColumn("pfield3")]
        public string Pfield3 { get; set; }

        /// <summary>
        /// Gets or sets the pfield4.
        /// </summary>
        /// <value>
        /// The pfield4.
        /// </value>
        [DbColumn("pfield4")]
        public string Pfield4 { get; set; }

        /// <summary>
        /// Gets or sets the pfield5.
        /// </summary>
        /// <value>
        /// The pfield5.
        /// </value>
        [DbColumn("pfield5")]
        public string Pfield5 { get; set; }

        /// <summary>
        /// Gets or sets the extra id.
        /// </summary>
        /// <value>
        /// The extra identifier.
        /// </value>
        [DbColumn("extraId")]
        public string ExtraId { get; set; }

        /// <summary>
        /// Gets or sets the extra value.
        /// </summary>
        /// <value>
        /// The extra value.
        /// </value>
        [DbColumn("extraValue")]
        public decimal? ExtraValue { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
        [DbColumn("quantity")]
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Gets or sets the defects.
        /// </summary>
        /// <value>
        /// The defects.
        /// </value>
        [DbColumn("defects")]
        public decimal? Defects { get; set; }

        /// <summary>
        /// Gets or sets the terminal address.
        /// </summary>
        /// <value>
        /// The terminal address.
        /// </value>
        [DbColumn("terminalAddress")]
        public string TerminalAddress { get; set; }

        /// <summary>
        /// Gets or sets the terminal location.
        /// </summary>
        /// <value>
        /// The terminal location.
        /// </value>
        [DbColumn("terminalLocation")]
        public string TerminalLocation { get; set; }

        /// <summary>
        /// Gets or sets the absence code.
        /// </summary>
        /// <value>
        /// The absence code.
        /// </value>
        [DbColumn("absenceCode")]
        public int? AbsenceCode { get; set; }

        /// <summary>
        /// Gets or sets the overtime code.
        /// </summary>
        /// <value>
        /// The overtime code.
        /// </value>
        [DbColumn("overtimeCode")]
        public int? OvertimeCode { get; set; }

        /// <summary>
        /// Gets or sets the return date time.
        /// </summary>
        /// <value>
        /// The return date time.
        /// </value>
        [DbColumn("returnDate")]
        public DateTime? ReturnDate { get; set; }

        /// <summary>
        /// Gets or sets the return time.
        /// </summary>
        /// <value>
        /// The return time.
        /// </value>
        [DbColumn("returnTime")]
        public DateTime? ReturnTime { get; set; }

        /// <summary>
        /// Gets or sets the core time.
        /// </summary>
        /// <value>
        /// The core time.
        /// </value>
        [DbColumn("coreTime")]
        public short? CoreTime { get; set; }

        /// <summary>
        /// Gets or sets the registration date.
        /// </summary>
        /// <value>
        /// The registration date.
        /// </value>
        [DbColumn("registrationDate")]
        public DateTime? RegistrationDate { get; set; }

        /// <summary>
        /// Gets or sets the registration time considered.
        /// </summary>
        /// <value>
        /// The registration time considered.
        /// </value>
        [DbColumn("registrationTimeConsidered")]
        public DateTime? RegistrationTimeConsidered { get; set; }

        /// <summary>
        /// Gets or sets the job ID.
        /// </summary>
        /// <value>
        /// The job ID.
        /// </value>
        [DbColumn("jobId")]
        public long? JobId { get; set; }

        /// <summary>
        /// Gets or sets the registration date considered.
        /// </summary>
        /// <value>
        /// The registration date considered.
        /// </value>
        [DbColumn("registrationDateConsidered")]
        public DateTime? RegistrationDateConsidered { get; set; }

        /// <summary>
        /// Gets or sets the cost center ID.
        /// </summary>
        /// <value>
        /// The cost center ID.
        /// </value>
        [DbColumn("costCenterId")]
        public long? CostCenterId { get; set; }

        /// <summary>
        /// Gets or sets the registration date time.
        /// </summary>
        /// <value>
        /// The registration date time.
        /// </value>
        [DbColumn("registrationDateTime")]
        public DateTime? RegistrationDateTime { get; set; }

        /// <summary>
        /// Gets or sets the date considered.
        /// </summary>
        /// <value>
        /// The date considered.
        /// </value>
        [DbColumn("dateConsidered")]
        public DateTime? DateConsidered { get; set; }

        /// <summary>
        /// Gets or sets the registration reason.
        /// </summary>
        /// <value>
        /// The registration reason.
        /// </value>
        [DbColumn("registrationReason")]
        public string RegistrationReason { get; set; }

        /// <summary>
        /// DateFrom and DateTo have no DbColumn attribute, so they are not bound to a column the
        /// way the other filters are.
        /// </summary>
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
}
