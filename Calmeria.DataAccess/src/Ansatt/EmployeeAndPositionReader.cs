/*
 * Wraps an IDataReader so that each column of a row holding employee data together with position
 * data can be read as a typed property. The private enum has one member per column, numbered from
 * zero in declaration order, and the constructor passes that enum type to the inherited
 * DataReaderWrapper along with the reader. Each getter turns its enum member into an int and uses
 * it as a slot in the inherited indexArray to get a column ordinal. It then reads the raw object
 * from the current record of the wrapped reader and passes it through a
 * SupportLibrary.Data.DataHelper conversion that fixes the result type. Nothing is cached, so
 * every access reads the current row again, and values follow the caller's Read calls on the
 * wrapped reader.
 */
using System;
using System.Data;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.DataAccess.Ansatt
{
    /// <summary>
    /// Declares no fields of its own: the reader and the index table used by every getter are the
    /// inherited dataReader and indexArray, so the usual IDataReader rules apply, such as reading
    /// only after Read has moved onto a row.
    /// </summary>
    public class EmployeeAndPositionReader : SupportLibrary.Data.DataReaderWrapper
    {
        #region Enums
        /// <summary>
        /// A member's numeric value is the slot read from indexArray. Inserting a member in the
        /// middle renumbers every member after it and so changes the slot each later getter reads.
        /// A new column needs both a member here and a getter that reads it.
        /// </summary>
        private enum EmployeeAndPositionReaderEnum
        {
            /// <summary>
            /// employee_id is pinned to 0 and each later member is one higher. With 79 members,
            /// hourly_wage is 76 and the last one, notification_type_preference, is 78.
            /// </summary>
            employee_id = 0,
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
            position_id,
            external_position_id,
            position_correlation_id,
            deleted,
            company_id,
            department_id,
            card_number,
            access_group_id,
            salary_table_id,
            pfield1_id,
            pfield2_id,
            pfield3_id,
            pfield4_id,
            pfield5_id,
            salary_id,
            working_percentage,
            position_start_date,
            position_end_date,
            position_category_id,
            can_finish_job,
            cost_center_id,
            position_last_change_date,
            position_last_changed_by,
            default_job_selection,
            cost_center_type,
            var_extra_default_type,
            setup_id,
            can_enter_qty_defects,
            project_setup_id,
            wintidoffice_access,
            minwintid_access,
            manager_employee_id,
            description,
            primary_position,
            job_choice_method,
            hourly_wage,
            week_work_hours,
            notification_type_preference
        }
        #endregion

        #region Properties
        /// <summary>
        /// Goes through Null2doubleMin, like most double properties here, while WeekWorkHours uses
        /// Null2doubleZero, so do not assume both give the same value for a missing field.
        /// </summary>
        public double HourlyWage
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.hourly_wage]]); }
        }
        /// <summary>
        /// Returns double? from the generic NullableFieldToValueWithConversion, so the nullable
        /// result type can carry an absent value instead of a fallback number.
        /// </summary>
        public double? AdvancedWorkHours
        {
            get { return SupportLibrary.Data.DataHelper.NullableFieldToValueWithConversion<double>(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.advanced_work_hours]]); }
        }
        /// <summary>
        /// Uses the same nullable double conversion as AdvancedWorkHours.
        /// </summary>
        public double? SickChildAdjustment
        {
            get { return SupportLibrary.Data.DataHelper.NullableFieldToValueWithConversion<double>(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.sick_child_adjustment]]); }
        }
        /// <summary>
        /// Nullable int through the same generic helper. Its member name matches the
        /// sick_child_days column that BatchUpdateEmployeeSickChildDays in EmployeeChildrenSqlDb
        /// writes from a nullable value.
        /// </summary>
        public int? SickChildDays
        {
            get { return SupportLibrary.Data.DataHelper.NullableFieldToValueWithConversion<int>(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.sick_child_days]]); }
        }
        /// <summary>
        /// Int2bool turns the stored integer flag into a bool. The same helper backs all seven bool
        /// properties in this reader.
        /// </summary>
        public bool SoleCustody
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.sole_custody]]); }
        }
        /// <summary>
        /// Null2EmptyString is the helper for most string properties here. ExternalPositionId and
        /// CorrelationId use Null2NullString instead.
        /// </summary>
        public string Phone
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.phone]]); }
        }
        /// <summary>
        /// The property name differs from its column: it reads the vacation_allowance_without_pay
        /// slot.
        /// </summary>
        public double VacationDaysWithoutPay
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_allowance_without_pay]]); }
        }
        public double VacationWithoutPayBalance
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_without_pay_balance]]); }
        }
        /// <summary>
        /// Int identifiers go through Null2IntMin. PositionId, ExternalEmployeeId, CardNumber and
        /// SocialSecurityNumber are long and use Null2LongMin.
        /// </summary>
        public int EmployeeId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.employee_id]]); }
        }
        /// <summary>
        /// Reads the primary_position slot as a bool through Int2bool.
        /// </summary>
        public bool IsPrimaryPosition
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.primary_position]]); }
        }
        public long ExternalEmployeeId
        {
            // Read as long, a wider type than the int EmployeeId.
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.external_employee_id]]); }
        }
        public long CardNumber
        {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.card_number]]); }
        }
        public string Email
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.email]]); }
        }
        public string FirstName
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.first_name]]); }
        }
        public string LastName
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.last_name]]); }
        }
        /// <summary>
        /// The int from Null2IntMin is cast straight to GenderEnum. A C# enum cast does not check
        /// that the number is a defined member, so an unexpected stored value comes back as an
        /// undefined GenderEnum value instead of raising an error.
        /// </summary>
        public Calmeria.Cargo.GenderEnum Gender
        {
            get { return (Calmeria.Cargo.GenderEnum)(SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.gender]])); }
        }
        public string Initials
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.initials]]); }
        }
        /// <summary>
        /// DbNullToNull returns object. The cast to DateTime? succeeds only when that object is
        /// null or a boxed DateTime; any other stored type throws InvalidCastException.
        /// </summary>
        public DateTime? BirthDate
        {
            get { return (DateTime?)SupportLibrary.Data.DataHelper.DbNullToNull(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.birth_date]]); }
        }
        public long SocialSecurityNumber
        {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.social_security_number]]); }
        }
        /// <summary>
        /// Unlike BirthDate, this and the other date properties use Null2EmptyDateTime and return a
        /// non-nullable DateTime, so they never give null to a caller.
        /// </summary>
        public DateTime EmployeeStartDate
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.employee_start_date]]); }
        }
        public DateTime EmployeeEndDate
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.employee_end_date]]); }
        }
        public DateTime EmployeeLastChangedDate
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.employee_last_change_date]]); }
        }
        public string EmployeeLastChangedBy
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.employee_last_changed_by]]); }
        }
        public string Username
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.username]]); }
        }
        /// <summary>
        /// Returned exactly as the conversion yields it; this reader does no further processing.
        /// </summary>
        public string Password
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.password]]); }
        }
        public int MaxSelfDeclaredLeave
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.max_self_declared_leave]]); }
        }
        public int SelfDeclaredPeriod
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.self_declared_period]]); }
        }
        /// <summary>
        /// Short columns go through Null2ShortMin. The same applies to SweDaysBeforeDoctorNotice,
        /// SweOvertimeHoursLimit, DefaultJobSelection and CostCenterType.
        /// </summary>
        public short SelfDeclaredRule
        {
            get { return SupportLibrary.Data.DataHelper.Null2ShortMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.self_declared_rule]]); }
        }
        public DateTime SelfDeclaredRuleFromDate
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.self_declared_rule_from_date]]); }
        }
        public DateTime SelfDeclaredSickLeaveLock
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.self_declared_sickleave_lock]]); }
        }
        public double SickChildMaxHours
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.sick_child_max_hours]]); }
        }
        public int SickChildMaxDays
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.sick_child_max_days]]); }
        }
        /// <summary>
        /// Same unchecked int-to-enum cast as Gender, so undefined numbers pass through.
        /// </summary>
        public Calmeria.Cargo.SickChildCountedInHoursEnum SickChildCountedInHours
        {
            get { return (Calmeria.Cargo.SickChildCountedInHoursEnum)(SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.sick_child_counted_in_hours]])); }
        }
        public short SweDaysBeforeDoctorNotice
        {
            get { return SupportLibrary.Data.DataHelper.Null2ShortMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.swe_days_before_doctor_notice]]); }
        }
        public short SweOvertimeHoursLimit
        {
            get { return SupportLibrary.Data.DataHelper.Null2ShortMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.swe_overtime_hours_limit]]); }
        }
        public double VacationAllowanceCurrent
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_allowance_current]]); }
        }
        public double VacationAllowanceLastYear
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_allowance_last_year]]); }
        }
        public double VacationAllowanceOriginal
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_allowance_original]]); }
        }
        public double VacationRemaining
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_remaining]]); }
        }
        public double VacationTaken
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_taken]]); }
        }
        /// <summary>
        /// Returned as double, not int, through Null2doubleMin.
        /// </summary>
        public double SweWorkingDaysPerWeek
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.swe_working_days_per_week]]); }
        }
        public bool VacationCountedInDays
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_counted_in_days]]); }
        }
        public int VacationTransferYear
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.vacation_transfer_year]]); }
        }
        /// <summary>
        /// Read as int through Null2IntMin, although the neighbouring hour and vacation figures are
        /// doubles.
        /// </summary>
        public int SweOvertimeAvailableHours
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.swe_overtime_available_hours]]); }
        }
        /// <summary>
        /// PositionId is long while CompanyId, DepartmentId and the other position keys below are
        /// int.
        /// </summary>
        public long PositionId
        {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.position_id]]); }
        }
        /// <summary>
        /// Uses Null2NullString instead of Null2EmptyString, so it need not handle a missing value
        /// the way the other string properties do.
        /// </summary>
        public string ExternalPositionId
        {
            get { return SupportLibrary.Data.DataHelper.Null2NullString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.external_position_id]]); }
        }
        public int CompanyId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.company_id]]); }
        }
        public int DepartmentId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.department_id]]); }
        }
        public int AccessGroupId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.access_group_id]]); }
        }
        public int SalaryTableId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.salary_table_id]]); }
        }
        public int CostCenterId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.cost_center_id]]); }
        }
        /// <summary>
        /// Reads var_extra_default_type as a plain int; no enum cast is applied.
        /// </summary>
        public int VariableExtrasDefaultType
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.var_extra_default_type]]); }
        }
        public int SetupId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.setup_id]]); }
        }
        /// <summary>
        /// The five pfield members end in _id, but their values are read as strings through
        /// Null2EmptyString, unlike the numeric identifiers.
        /// </summary>
        public string Pfield1Id
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.pfield1_id]]); }
        }
        public string Pfield2Id
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.pfield2_id]]); }
        }
        public string Pfield3Id
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.pfield3_id]]); }
        }
        public string Pfield4Id
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.pfield4_id]]); }
        }
        public string Pfield5Id
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.pfield5_id]]); }
        }
        public DateTime PositionStartDate
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.position_start_date]]); }
        }
        public DateTime PositionEndDate
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.position_end_date]]); }
        }
        public DateTime PositionLastChangedDate
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.position_last_change_date]]); }
        }
        public string PositionLastChangedBy
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.position_last_changed_by]]); }
        }
        /// <summary>
        /// SalaryId is also a string, while SalaryTableId above is an int.
        /// </summary>
        public string SalaryId
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.salary_id]]); }
        }
        /// <summary>
        /// The stored number is returned after conversion only; no scaling to or from a fraction is
        /// done here.
        /// </summary>
        public double WorkingPercentage
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.working_percentage]]); }
        }
        public bool CanFinishJob
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.can_finish_job]]); }
        }
        /// <summary>
        /// Reads the can_enter_qty_defects slot as a bool.
        /// </summary>
        public bool CanEnterQuantyAndDefects
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.can_enter_qty_defects]]); }
        }
        public bool WinTidOfficeAccess
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.wintidoffice_access]]); }
        }
        /// <summary>
        /// Same int type and helper as EmployeeId, so the two can be compared directly.
        /// </summary>
        public int ManagerEmployeeId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.manager_employee_id]]); }
        }
        public int PositionCategoryId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.position_category_id]]); }
        }
        public short DefaultJobSelection
        {
            get { return SupportLibrary.Data.DataHelper.Null2ShortMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.default_job_selection]]); }
        }
        public short CostCenterType
        {
            get { return SupportLibrary.Data.DataHelper.Null2ShortMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.cost_center_type]]); }
        }
        public int ProjectSetupId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.project_setup_id]]); }
        }
        public string Description
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.description]]); }
        }
        /// <summary>
        /// This is the only getter with no DataHelper conversion: the raw object is unboxed
        /// straight to PositionJobChoiceMethodEnum. That works only when the column holds a
        /// non-null value whose boxed type is the enum itself or its underlying type; DBNull or
        /// another numeric type throws InvalidCastException.
        /// </summary>
        public PositionJobChoiceMethodEnum JobChoiceMethod
        {
            get { return (PositionJobChoiceMethodEnum)((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.job_choice_method]]; }
        }
        /// <summary>
        /// The only property that uses Null2doubleZero.
        /// </summary>
        public double WeekWorkHours
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleZero(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.week_work_hours]]); }
        }
        /// <summary>
        /// Reads the deleted slot through Int2bool like the other flags.
        /// </summary>
        public bool IsDeleted
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.deleted]]); }
        }
        /// <summary>
        /// Reads position_correlation_id through Null2NullString, the same helper as
        /// ExternalPositionId.
        /// </summary>
        public string CorrelationId
        {
            get { return SupportLibrary.Data.DataHelper.Null2NullString(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.position_correlation_id]]); }
        }
        /// <summary>
        /// Reads notification_type_preference and casts it unchecked to PushNotificationType, as
        /// Gender does.
        /// </summary>
        public Calmeria.Cargo.Felles.PushNotificationType PushNotificationType
        {
            get { return (Calmeria.Cargo.Felles.PushNotificationType)(SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeAndPositionReaderEnum.notification_type_preference]])); }
        }
        #endregion

        /// <summary>
        /// Adds no logic beyond handing the reader and the enum type to DataReaderWrapper. In
        /// ListEmployeeChildrens of EmployeeChildrenSqlDb, the caller still calls Read and Close on
        /// the reader it passed to a wrapper.
        /// </summary>
        public EmployeeAndPositionReader(IDataReader reader) : base(reader, typeof(EmployeeAndPositionReaderEnum))
        {

        }
    }
}
