/*
 * A plain result row for registration queries, marked with IDynamicQueryResult. Most property
 * names match the DbColumn names used in DynamicRegistrationFilters, such as positionId,
 * externalEmployeeId and registrationReason. The class holds only auto-properties and computes
 * nothing. Non-nullable value types fall back to their defaults when left unassigned: 0 for the
 * numbers and DateTime.MinValue for the dates.
 */
using System;

namespace Calmeria.Cargo.DynamicQuery
{
    // Represents a query result of type DynamicRegistrationCargo
    public class DynamicRegistrationCargo : IDynamicQueryResult
    {
        public string ExternalPositionId { get; set; }
        /// <summary>
        /// positionId, employeeId, departmentId and firmId are non-nullable. A row without a value
        /// in one of these reads as 0, so 0 cannot be told apart from "missing".
        /// </summary>
        public long positionId { get; set; }
        public long? externalEmployeeId { get; set; }
        public int employeeId { get; set; }
        public string correlationId { get; set; }
        public int departmentId { get; set; }
        public string departmentIdAlpha { get; set; }
        public string departmentName { get; set; }
        public int firmId { get; set; }
        public string firmName { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        /// <summary>
        /// date and time are separate non-nullable DateTime values. An unassigned one stays at
        /// DateTime.MinValue, midnight of 1 January year 1.
        /// </summary>
        public DateTime date { get; set; }
        public DateTime time { get; set; }
        public long sequenceNumber { get; set; }
        /// <summary>
        /// From here most numeric and date fields are nullable, so an absent value stays null
        /// instead of collapsing to 0 or DateTime.MinValue.
        /// </summary>
        public long? registrationVersion { get; set; }
        public short? registrationFlag { get; set; }
        public string registrationFlagName { get; set; }
        public short? registrationErrorCode { get; set; }
        public string registrationType { get; set; }
        public string registrationTypeName { get; set; }
        public string userId { get; set; }
        public DateTime? created { get; set; }
        public short? registrationCode { get; set; }
        public string pfield1 { get; set; }
        public string pfield2 { get; set; }
        public string pfield3 { get; set; }
        public string pfield4 { get; set; }
        public string pfield5 { get; set; }
        public string extraId { get; set; }
        /// <summary>
        /// extraValue, quantity and defects are decimal?, so fractional amounts such as 2.5 keep
        /// their exact value.
        /// </summary>
        public decimal? extraValue { get; set; }
        public decimal? quantity { get; set; }
        public decimal? defects { get; set; }
        public string terminalAddress { get; set; }
        public string terminalLocation { get; set; }
        public int? absenceCode { get; set; }
        public int? overtimeCode { get; set; }
        public DateTime? returnDate { get; set; }
        public DateTime? returnTime { get; set; }
        public short? coreTime { get; set; }
        public DateTime? registrationDate { get; set; }
        public DateTime? registrationTimeConsidered { get; set; }
        public long? jobId { get; set; }
        public DateTime? registrationDateConsidered { get; set; }
        public long? costCenterId { get; set; }
        public DateTime? registrationDateTime { get; set; }
        public DateTime? dateConsidered { get; set; }
        public string registrationReason { get; set; }
    }
}
