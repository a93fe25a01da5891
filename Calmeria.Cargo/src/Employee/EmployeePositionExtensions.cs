/*
 * Provides date-based lookups over collections of employee positions, a dated data element
 * attached to a position, and a query filter and a flat result row for dynamic queries. The
 * position lookups build on one another: GetPositionsAtDate is the base filter, GetPositionAtDate
 * and GetPositionAtDateInChain narrow its result, and GetPositionNearestToDate falls back to
 * start-date ordering when nothing covers the date. PositionData turns its optional end date into
 * a closed interval and can copy itself with new bounds. DynamicDailyResultFilters tags each
 * filter property with a column name through DbColumnAttribute and passes a fixed sort clause to
 * its base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Ansatt;



namespace Calmeria.Cargo.Employee
{
    public static class EmployeePositionExtensions
    {
        /// <summary>
        /// Tries three cases in order and returns the first that is not null. First, a position
        /// covering the date. Second, the latest position that started on or before it. Third, the
        /// earliest position that starts after it. Example: positions run Jan 1–Jan 31 and from Mar
        /// 1 onward, and the date is Feb 15. No position covers that date, so the Jan 1 position is
        /// returned. An empty sequence gives null.
        /// </summary>
        public static EmployeePositionCargo GetPositionNearestToDate(this IEnumerable<EmployeePositionCargo> positions, DateTime date)
        {
            // Drops the time of day, so a date of Feb 15 14:00 is compared as Feb 15 00:00 with
            // each StartDate.
            date = date.Date;
            // The covering test uses the sanitized dates, while both fallbacks use the raw
            // StartDate. The sequence can be enumerated up to three times, so a lazy query is
            // evaluated again on each pass.
            return positions.GetPositionAtDate(date) ?? positions.OrderBy(x => x.StartDate).TakeWhile(x => x.StartDate <= date).Select(x => x).LastOrDefault() ?? positions.OrderBy(x => x.StartDate).SkipWhile(x => x.StartDate <= date).Select(x => x).FirstOrDefault();
        }

        /// <summary>
        /// Takes the first match in source order, so when positions overlap, the order of the input
        /// decides which one is returned. Returns null if none matches. Unlike
        /// GetPositionNearestToDate, it does not strip the time of day from the date.
        /// </summary>
        public static EmployeePositionCargo GetPositionAtDate(this IEnumerable<EmployeePositionCargo> positions,
            DateTime date)
        {
            return positions.GetPositionsAtDate(date).FirstOrDefault();
        }

        public static IEnumerable<EmployeePositionCargo> GetPositionsAtDate(this IEnumerable<EmployeePositionCargo> positions,
            DateTime date)
        {
            // Both bounds are inclusive. ToList evaluates the filter once and returns a snapshot,
            // not a deferred query.
            return positions.Where(x => x.SanitizedStartDate <= date && x.SanitizedEndDate >= date).ToList();
        }


        /// <summary>
        /// Keeps only positions in the same chain, using ordinal string equality. A null
        /// correlationId matches only positions whose CorrelationId is also null.
        /// </summary>
        public static EmployeePositionCargo GetPositionAtDateInChain(this IEnumerable<EmployeePositionCargo> positions,
            DateTime date, string correlationId)
        {
            return positions.GetPositionsAtDate(date).Where(x => x.CorrelationId == correlationId).FirstOrDefault();
        }

        /// <summary>
        /// Finds all employee positions which starts or ends between given dates
        /// </summary>
        /// <param name="positions">positions are found from</param>
        /// <param name="start">start (inclusive)</param>
        /// <param name="end">end (inclusive)</param>
        public static IEnumerable<EmployeePositionCargo> GetPositionsBetweenDates(this IEnumerable<EmployeePositionCargo> positions, DateTime start, DateTime end)
        {
            // A start equal to the DATETIME_MINVALUE_FOR_WINTID constant means no lower bound and
            // becomes DateTime.MinValue. Any other start is truncated to its date.
            start = start == SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MinValue : start.Date;
            // The same constant on the end side means no upper bound, so the range extends to
            // DateTime.MaxValue.
            end = end == SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MaxValue : end.Date;
            // The check runs after both bounds are adjusted, so a sentinel end, now MaxValue,
            // never triggers it. It runs when the method is called, not when the result is
            // enumerated, because the method is not an iterator.
            if (end < start) throw new ArgumentException("End date cannot be before start date - WinTid_EmployeeExtras_FraDatoTilDato");
            // The filter itself is deferred and runs each time the returned sequence is
            // enumerated.
            return positions.Where(position =>
            {
                var pStart = position.StartDate;
                // An end date equal to the constant marks an open-ended position, which is treated
                // as running forever.
                var pEnd = position.EndDate == SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MaxValue : position.EndDate;

                // The position starts inside the range.
                if (start <= pStart && pStart <= end) return true;

                // The position ends inside the range.
                if (start <= pEnd && pEnd <= end) return true;
                // The position spans the whole range. Example: for the range Mar 1–Mar 31, a
                // position Feb 1–Apr 30 fails both tests above but passes this one. A position Jan
                // 1–Jan 31 fails all three.
                if (pStart <= start && end <= pEnd) return true;
                return false;
            });
        }

        public static EmployeePositionCargo GetPositionByPositionId(this IEnumerable<EmployeePositionCargo> positions, long positionId)
        {
            // Returns the first position with the id in source order, or null if there is none.
            return positions.FirstOrDefault(x => x.PositionId == positionId);
        }

        public static EmployeePositionCargo FirstPosition(this IEnumerable<EmployeePositionCargo> positions)
        {
            // Unlike the lookups above, a null or empty input throws here instead of returning
            // null.
            if (positions == null || !positions.Any())
            {
                throw new NotSupportedException("Can't return the first position when there are none.");
            }

            // OrderBy is stable, so when several positions share the earliest StartDate, the first
            // of them in source order is returned.
            return positions.OrderBy(x => x.StartDate).First();
        }

        public static EmployeePositionCargo LastPosition(this IEnumerable<EmployeePositionCargo> positions)
        {
            if (positions == null || !positions.Any())
            {
                throw new NotSupportedException("Can't return the first position when there are none.");
            }

            // Picks the latest StartDate, not the latest end date. Because the sort is stable,
            // ties resolve to the earliest of them in source order.
            return positions.OrderByDescending(x => x.StartDate).First();
        }
    }
}

namespace Calmeria.Cargo.Employee
{
    using System;
    using SupportLibrary.Extensions;
    using SupportLibrary.SupportLib;


    /// <summary>
    /// Holds information about an element of data that is placed on a position, with defined limits in time. 
    /// This includes things like Position (what position is the employee active in), Boss (who is the boss of 
    /// the employee in during the time in question) or Salary (what is the employees salary in hour, day and
    /// month during that period).
    /// </summary>
    public class PositionData
    {
        /// <summary>
        /// Type of data that is currently represented on this position
        /// </summary>
        public PositionDataType DataType { get; set; }

        /// <summary>
        /// Position with this element.
        /// </summary>
        public long PositionId { get; set; }

        /// <summary>
        /// Date when this element starts being valid.
        /// </summary>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Date when this element stops being valid. May be null for an ongoing element with no scheduled end date.
        /// </summary>
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Builds a new interval on every read. An open-ended element gets the
        /// DATETIME_MAXVALUE_FOR_WINTID constant as its end.
        /// </summary>
        public DateTimeInterval DateInterval
        {
            get { return new DateTimeInterval(FromDate, ToDate ?? PublicConstants.DATETIME_MAXVALUE_FOR_WINTID(), false); }
        }

        public override string ToString()
        {
            // Shows "..." in place of a missing end date.
            var toDateString = ToDate.HasValue ? ToDate.Value.ToShortDateTimeString() : "...";
            return $"{PositionId} - {DataType} - {FromDate.ToShortDateTimeString()} - {toDateString}";
        }

        /// <summary>
        /// Returns a new instance and leaves this one unchanged. The copy always has a ToDate, so
        /// it is never open-ended even if the source was.
        /// </summary>
        public PositionData GetCopyWithNewDateRange(DateTime newFromDate, DateTime newToDate)
        {
            return new PositionData()
            {
                DataType = this.DataType,
                PositionId = this.PositionId,
                FromDate = newFromDate,
                ToDate = newToDate
            };
        }


    }
}



namespace Calmeria.Cargo.DynamicQuery
{
    using System;

    /// <summary>
    /// Can be placed only on properties, and only once per property, since AllowMultiple defaults
    /// to false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbColumnAttribute : Attribute
    {
        /// <summary>
        /// Set only through the constructor, so the column name cannot change after the attribute
        /// is created.
        /// </summary>
        public string ColumnName { get; }

        public DbColumnAttribute(string columnName)
        {
            ColumnName = columnName;
        }
    }

    /// <summary>
    /// Each filter property is mapped to a column by its DbColumn attribute. The constructor hands
    /// a fixed sort clause to the base class.
    /// </summary>
    public class DynamicDailyResultFilters : DynamicQueryFilterBase
    {
        /// <summary>
        /// Sorts by employee, then position within the employee, then date.
        /// </summary>
        private const string OrderbyClause = "ORDER BY employee_id, position_id, date";

        public DynamicDailyResultFilters()
            : base(OrderbyClause)
        { }

        [DbColumn("employee_id")]
        public int? EmployeeId { get; set; }

        [DbColumn("position_id")]
        public decimal? PositionId { get; set; }

        [DbColumn("external_employee_id")]
        public decimal? ExternalEmployeeId { get; set; }

        [DbColumn("external_position_id")]
        public string ExternalPositionId { get; set; }

        [DbColumn("correlation_id")]
        public string CorrelationId { get; set; }

        [DbColumn("department_id")]
        public int? DepartmentId { get; set; }

        [DbColumn("firm_id")]
        public int? FirmId { get; set; }

        [DbColumn("date")]
        public DateTime? Date { get; set; }


        [DbColumn("job_id")]
        public decimal? JobId { get; set; }

        [DbColumn("job_name")]
        public string JobName { get; set; }

        [DbColumn("job_status")]
        public short? JobStatus { get; set; }

        [DbColumn("category_id")]
        public int? CategoryId { get; set; }

        [DbColumn("category_name")]
        public string CategoryName { get; set; }

        [DbColumn("corrected_result")]
        public decimal? CorrectedResult { get; set; }

        [DbColumn("corrected_result_min")]
        public int? CorrectedResultMin { get; set; }

        [DbColumn("invoice_text")]
        public string InvoiceText { get; set; }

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

        [DbColumn("day_approved")]
        public int? DayApproved { get; set; }

        [DbColumn("salary_transferred")]
        public int? SalaryTransferred { get; set; }

        [DbColumn("absence_transferred")]
        public int? AbsenceTransferred { get; set; }

        [DbColumn("production_transferred")]
        public int? ProductionTransferred { get; set; }

        [DbColumn("salary_table_id")]
        public int? SalaryTableId { get; set; }

        /// <summary>
        /// Unlike the properties above, DateFrom and DateTo carry no DbColumn attribute.
        /// </summary>
        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

    }


    /// <summary>
    /// A flat row that combines employee fields with the fields of one position. Its parameterless
    /// constructor allows it to be created and filled property by property.
    /// </summary>
    public class DynamicEmployeeCargo : IDynamicQueryResult
    {
        public DynamicEmployeeCargo() { }

        public int EmployeeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public DateTime? BirthDate { get; set; }
        public DateTime EmployeeStartDate { get; set; }
        public DateTime? EmployeeEndDate { get; set; }
        public long? SocialSecurityNumber { get; set; }
        public DateTime? EmployeeLastChangeDate { get; set; }
        public string EmployeeLastChangedBy { get; set; }
        public string Initials { get; set; }

        public int VacationRemaining { get; set; }
        public int VacationTaken { get; set; }
        public int VacationAllowanceOriginal { get; set; }
        public int VacationAllowanceCurrent { get; set; }
        public int? VacationAllowanceLastYear { get; set; }
        public int? VacationTransferYear { get; set; }
        public bool VacationCountedInDays { get; set; }

        public DateTime? SelfDeclaredSickLeaveLock { get; set; }
        public int? MaxSelfDeclaredLeave { get; set; }
        public int? SelfDeclaredPeriod { get; set; }
        public int SelfDeclaredRule { get; set; }
        public DateTime? SelfDeclaredRuleFromDate { get; set; }
        public int SickChildCountedInHours { get; set; }
        public int? SickChildMaxDays { get; set; }
        public decimal? SickChildMaxHours { get; set; }
        public decimal VacationAllowanceWithoutPay { get; set; }
        public decimal VacationWithoutPayBalance { get; set; }
        public decimal? AdvancedWorkHours { get; set; }
        public decimal? SickChildAdjustment { get; set; }
        public short? SickChildDays { get; set; }
        public bool? SoleCustody { get; set; }
        public string Phone { get; set; }
        public int Gender { get; set; }
        public int NotificationTypePreference { get; set; }

        /// <summary>
        /// Here PositionId is a string, while the filter above holds it as a decimal and the
        /// position types hold it as a long.
        /// </summary>
        public string PositionId { get; set; }
        public int FirmId { get; set; }
        public string FirmName { get; set; }
        public int? DepartmentId { get; set; }
        public string DepartmentIdAlphanumeric { get; set; }
        public string DepartmentName { get; set; }

        public long? CardNumber { get; set; }
        public int? AccessGroupId { get; set; }
        public int SalaryTableId { get; set; }

        public string Pfield1Id { get; set; }
        public string Pfield2Id { get; set; }
        public string Pfield3Id { get; set; }
        public string Pfield4Id { get; set; }
        public string Pfield5Id { get; set; }
        public string SalaryId { get; set; }
        public decimal WorkingPercentage { get; set; }
        /// <summary>
        /// The fields from here on describe the position rather than the employee.
        /// </summary>
        public DateTime PositionStartDate { get; set; }
        public DateTime? PositionEndDate { get; set; }

        public int? PositionCategoryId { get; set; }
        public bool CanFinishJob { get; set; }
        public int? CostCenterId { get; set; }
        public DateTime? PositionLastChangeDate { get; set; }
        public string PositionLastChangedBy { get; set; }
        public int DefaultJobSelection { get; set; }
        public int CostCenterType { get; set; }
        public int? VarExtraDefaultType { get; set; }
        public int? SetupId { get; set; }
        public int ApproveOwnDays { get; set; }
        public bool CanEnterQtyDefects { get; set; }
        public int? ProjectSetupId { get; set; }
        public bool MinWinTidAccess { get; set; }
        public int? ManagerEmployeeId { get; set; }
        public string PositionDescription { get; set; }
        public bool? PrimaryPosition { get; set; }
        public decimal HourlyWage { get; set; }
        public bool Deleted { get; set; }
        public string CorrelationId { get; set; }
        public decimal? WeekWorkHours { get; set; }
        public int JobChoiceMethod { get; set; }

        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public string CustomField5 { get; set; }
        public string CustomField6 { get; set; }
        public string CustomField7 { get; set; }
        public string CustomField8 { get; set; }
        public string CustomField9 { get; set; }
        public string CustomField10 { get; set; }
        public string CustomField11 { get; set; }
        public string CustomField12 { get; set; }
        public string CustomField13 { get; set; }
        public string CustomField14 { get; set; }
        public string CustomField15 { get; set; }
    }
}
