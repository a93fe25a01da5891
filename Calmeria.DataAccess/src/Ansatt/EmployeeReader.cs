/*
 * Exposes the current row of an IDataReader as typed employee properties: identity, login and
 * contact fields, employment dates, vacation and overtime figures, self-declared sick-leave
 * settings and sick-child settings. The enum type goes to the DataReaderWrapper base. Each getter
 * casts one enum member to its ordinal, reads indexArray at that slot to get a column position,
 * and reads dataReader there. It then passes the raw value through a DataHelper conversion.
 * Nothing is cached, so every getter reads the row the wrapped reader is on at that moment. As
 * with any IDataReader, the reader has to be on a row before a getter is used.
 */
using System;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;

namespace Calmeria.DataAccess.Ansatt {
    public class EmployeeReader: SupportLibrary.Data.DataReaderWrapper {
        /// <summary>
        /// Every getter indexes indexArray by an ordinal of EmployeeReaderEnum, the same type
        /// passed to the base here. The two must stay the same type, or the slots the getters read
        /// would belong to a different list.
        /// </summary>
        public EmployeeReader(IDataReader reader) : base(reader, typeof(EmployeeReaderEnum)) {
        }

        /// <summary>
        /// Each member's ordinal, set by its place in this list, is the indexArray slot that its
        /// getter reads. Order here does not have to follow the property order below, because every
        /// getter names its own member.
        /// </summary>
        enum EmployeeReaderEnum {
            employee_id,
            external_employee_id,
            first_name,
            last_name,
            username,
            email,
            gender,
            birth_date,
            employee_start_date,
            employee_end_date,
            social_security_number,
            employee_last_change_date,
            employee_last_changed_by,
            initials,
            vacation_remaining,
            vacation_taken,
            vacation_allowance_original,
            vacation_allowance_current,
            vacation_allowance_last_year,
            vacation_transfer_year,
            vacation_counted_in_days,
            swe_days_before_doctor_notice,
            swe_overtime_hours_limit,
            swe_overtime_available_hours,
            swe_working_days_per_week,
            password,
            self_declared_sickleave_lock,
            max_self_declared_leave,
            self_declared_period,
            self_declared_rule,
            self_declared_rule_from_date,
            sick_child_counted_in_hours,
            sick_child_max_days,
            sick_child_max_hours,
            vacation_allowance_without_pay,
            vacation_without_pay_balance,
            advanced_work_hours,
            sick_child_adjustment,
            sick_child_days,
            sole_custody,
            phone,
            notification_type_preference,
        }

        public int EmployeeId {
            // Read as int, while ExternalEmployeeId and SocialSecurityNumber below go through the
            // long helper. The internal and external ids therefore come back in different numeric
            // types.
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.employee_id]]); }
        }

        public long ExternalEmployeeId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.external_employee_id]]); }
        }

        public string Email {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeReaderEnum.email]]); }
        }


        public string FirstName {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeReaderEnum.first_name]]); }
        }

        public string LastName {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeReaderEnum.last_name]]); }
        }

        public GenderEnum Gender {
            // The cast to GenderEnum does no range check. Whatever integer Null2IntMin returns,
            // including one with no named member, comes back as a GenderEnum value.
            get { return (GenderEnum)SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.gender]]); }
        }

        public string Initials {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeReaderEnum.initials]]); }
        }

        public DateTime? BirthDate {
            // This is the only nullable date in the reader. Start, end, last-change and
            // self-declared dates come back as plain DateTime through Null2EmptyDateTime, so null
            // cannot mark a missing value in those.
            get { return (DateTime?)SupportLibrary.Data.DataHelper.DbNullToNull(dataReader[this.indexArray[(int)EmployeeReaderEnum.birth_date]]); }
        }

        public long SocialSecurityNumber {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.social_security_number]]); }
        }

        public DateTime StartDate {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)EmployeeReaderEnum.employee_start_date]]); }
        }

        public DateTime EndDate {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)EmployeeReaderEnum.employee_end_date]]); }
        }

        public DateTime LastChangedDate {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)EmployeeReaderEnum.employee_last_change_date]]); }
        }

        public string LastChangedBy {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeReaderEnum.employee_last_changed_by]]); }
        }

        public string Username {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeReaderEnum.username]]); }
        }

        public string Password {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeReaderEnum.password]]); }
        }

        public int MaxSelfDeclaredLeave
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.max_self_declared_leave]]); }
        }
        public int SelfDeclaredPeriod
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.self_declared_period]]); }
        }
        public short SelfDeclaredRule
        {
            // SelfDeclaredRule is read with the short helper, so the column value has to fit a
            // short.
            get { return SupportLibrary.Data.DataHelper.Null2ShortMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.self_declared_rule]]); }
        }
        public DateTime SelfDeclaredRuleFromDate
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)EmployeeReaderEnum.self_declared_rule_from_date]]); }
        }
        public DateTime SelfDeclaredSickLeaveLock
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)EmployeeReaderEnum.self_declared_sickleave_lock]]); }
        }
        public double SickChildMaxHours
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.sick_child_max_hours]]); }
        }
        public int SickChildMaxDays
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.sick_child_max_days]]); }
        }
        public SickChildCountedInHoursEnum SickChildCountedInHours
        {
            // This enum cast is unchecked in the same way as Gender: any integer from the helper
            // becomes a SickChildCountedInHoursEnum, named or not.
            get { return (SickChildCountedInHoursEnum) SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.sick_child_counted_in_hours]]); }
        }
        public short SweDaysBeforeDoctorNotice
        {
            // The Swe day and overtime-limit settings come back as short.
            // SweOvertimeAvailableHours and SweWorkingDaysPerWeek below are int and double, so
            // these related values differ in type.
            get { return SupportLibrary.Data.DataHelper.Null2ShortMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.swe_days_before_doctor_notice]]); }
        }
        public short SweOvertimeHoursLimit
        {
            get { return SupportLibrary.Data.DataHelper.Null2ShortMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.swe_overtime_hours_limit]]); }
        }
        public double VacationAllowanceCurrent
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_allowance_current]]); }
        }
        public double VacationAllowanceLastYear
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_allowance_last_year]]); }
        }
        public double VacationAllowanceOriginal
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_allowance_original]]); }
        }
        /// <summary>
        /// This property reads the vacation_allowance_without_pay member; the property name and the
        /// enum member name differ. VacationDaysWithoutPayBalance likewise reads
        /// vacation_without_pay_balance.
        /// </summary>
        public double VacationDaysWithoutPay
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_allowance_without_pay]]); }
        }
        public double VacationDaysWithoutPayBalance
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_without_pay_balance]]); }
        }
        public double VacationRemaining
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_remaining]]); }
        }
        public double VacationTaken
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_taken]]); }
        }
        public double SweWorkingDaysPerWeek
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.swe_working_days_per_week]]); }
        }
        public bool VacationCountedInDays
        {
            // The column holds an integer flag that Int2bool turns into a bool. SoleCustody below
            // is read the same way.
            get { return SupportLibrary.Data.DataHelper.Int2bool(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_counted_in_days]]); }
        }
        public int VacationTransferYear
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.vacation_transfer_year]]); }
        }
        public int SweOvertimeAvailableHours
        {
            // Available overtime hours come back as int, while the limit above is a short.
            // Comparing the two widens the short.
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.swe_overtime_available_hours]]); }
        }
        public double? AdvancedWorkHours
        {
            get
            {
                // The result is double?, unlike the Min-based helpers above that always return a
                // plain number. Callers must check HasValue. The generic argument sets the type
                // the raw value is converted to.
                return SupportLibrary.Data.DataHelper.NullableFieldToValueWithConversion<double>(dataReader[this.indexArray[(int)EmployeeReaderEnum.advanced_work_hours]]);
            }
        }
        public double? SickChildAdjustment
        {
            get
            {
                // This is the same nullable helper as AdvancedWorkHours, with a double target.
                return SupportLibrary.Data.DataHelper.NullableFieldToValueWithConversion<double>(dataReader[this.indexArray[(int)EmployeeReaderEnum.sick_child_adjustment]]);
            }
        }
        public int? SickChildDays
        {
            get
            {
                // Here the generic argument is int, so the result is int? rather than double?.
                return SupportLibrary.Data.DataHelper.NullableFieldToValueWithConversion<int>(dataReader[this.indexArray[(int)EmployeeReaderEnum.sick_child_days]]);
            }
        }

        public bool SoleCustody
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(dataReader[this.indexArray[(int)EmployeeReaderEnum.sole_custody]]); }
        }
        public string Phone {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeReaderEnum.phone]]); }
        }

        public PushNotificationType PushNotificationType {
            // This reads the notification_type_preference member and casts the integer to
            // PushNotificationType without a range check.
            get { return (PushNotificationType)SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeReaderEnum.notification_type_preference]]); }
        }
    }
}
