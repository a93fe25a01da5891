/*
 * Exposes each column of an absence export row as a typed property over an IDataReader. The
 * constructor hands the private enum's type to DataReaderWrapper. Every getter casts its enum
 * member to an int, looks up indexArray at that slot, and reads dataReader at the position found
 * there, converting the value through a SupportLibrary helper. Nothing is cached: each get reads
 * whatever row the reader is on, so callers advance the reader themselves and read properties
 * between advances. The enum-typed fields convert in two ways: ExportType parses text by member
 * name, while Status and ExportResultOption cast an integer.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo.Integration;

namespace Calmeria.DataAccess.Integration.Export
{
    public class ApiExportAbsenceRecordReader : DataReaderWrapper
    {
        /// <summary>
        /// The enum type passed here is the one every getter later casts to an int to index
        /// indexArray, so a column can only be read if the enum lists a member for it.
        /// </summary>
        public ApiExportAbsenceRecordReader(IDataReader reader) : base(reader, typeof(ApiExportAbsenceRecordEnum))
        {
        }

        #region Properties

        public int ExportRowId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.export_row_id]].Null2IntMin();

        /// <summary>
        /// Unlike the int ids around it, this one is read through Object2NullableInt into int?, so
        /// callers must allow for a row with no value.
        /// </summary>
        public int? ExportRowSendingId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.export_row_sending_id]].Object2NullableInt();

        public int ExportSetupId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.export_setup_id]].Null2IntMin();

        /// <summary>
        /// Enum.Parse matches the column text against ExportTypeEnum member names,
        /// case-sensitively, and also accepts a numeric string. Text that names no member throws
        /// ArgumentException, and it does so when this property is read rather than when the row is
        /// fetched.
        /// </summary>
        public ExportTypeEnum ExportType => (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.export_type]].Null2EmptyString());

        /// <summary>
        /// A plain cast does no range check, so an integer with no matching member still comes
        /// back: 42 yields (ExportToApiRowStatusEnum)42 rather than an error.
        /// </summary>
        public ExportToApiRowStatusEnum Status => (ExportToApiRowStatusEnum)this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.status]].Null2IntMin();

        public string ExternalErrorMessage => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.external_error_message]].Null2NullString();

        public int? ExternalErrorCode => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.external_error_code]].Object2NullableInt();

        public DateTime Created => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.created]].Null2EmptyDateTime();

        public long PositionId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.position_id]].Null2LongMin();

        public string EmployeeWageNumber => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.employee_wage_number]].Null2EmptyString();

        public int CompanyId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.company_id]].Null2IntMin();

        public int DepartmentId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.department_id]].Null2IntMin();

        /// <summary>
        /// DepartmentIdAlfa reads the department_alfa_id column; the property and the member order
        /// their words differently.
        /// </summary>
        public string DepartmentIdAlfa => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.department_alfa_id]].Null2EmptyString();

        public DateTime StartDate => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.start_date]].Null2EmptyDateTime();

        /// <summary>
        /// EndDate reads the member spelled end_Date, and StartDate reads start_date; both convert
        /// through Null2EmptyDateTime into a non-nullable DateTime.
        /// </summary>
        public DateTime EndDate => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.end_Date]].Null2EmptyDateTime();

        public string WageType => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.wage_type]].Null2EmptyString();

        public int CategoryType => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.category_type]].Null2IntMin();

        /// <summary>
        /// ResultInHours, ResultInDays and Percentage all use Null2doubleMin, so each comes back as
        /// a double, while CalendarDays is read as an int.
        /// </summary>
        public double ResultInHours => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.result_in_hours]].Null2doubleMin();

        public double ResultInDays=> this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.result_in_days]].Null2doubleMin();

        public int CalendarDays=> this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.calendar_days]].Null2IntMin();

        public double  Percentage=> this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.percentage]].Null2doubleMin();

        public int  JobCategoryId=> this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.job_category_id]].Null2IntMin();

        public long EmployeePersonNumber => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.employee_person_number]].Null2LongMin();

        /// <summary>
        /// ExportResultOption is cast from an integer in the same unchecked way as Status.
        /// </summary>
        public ExportResultIn ExportResultOption => (ExportResultIn)this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.export_result_option]].Null2IntMin();

        public long TransactionId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.transaction_id]].Null2LongMin();

        public int AbsenceCode => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.absence_code]].Null2IntMin();

        public long ExternalEmployeeId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.external_employee_id]].Null2LongMin();

        public int MSchema => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.mschema]].Null2IntMin();

        /// <summary>
        /// DateOfBirth is the only date here typed DateTime?, read through Null2NullableDateTime
        /// rather than the Null2EmptyDateTime used by Created, StartDate and EndDate.
        /// </summary>
        public DateTime? DateOfBirth => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.date_of_birth]].Null2NullableDateTime();

        public string ExternalPositionId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.external_position_id]].Null2EmptyString();

        public string CorrelationId => this.dataReader[indexArray[(int)ApiExportAbsenceRecordEnum.correlation_id]].Null2EmptyString();
        #endregion

        /// <summary>
        /// Member names are the column keys the getters use. Member order need not follow property
        /// order, because each getter names its member directly. For example, external_error_code
        /// comes before external_error_message here, although the properties list the message
        /// first.
        /// </summary>
        private enum ApiExportAbsenceRecordEnum
        {
            export_row_id,
            export_row_sending_id,
            export_setup_id,
            export_type,
            status,
            external_error_code,
            external_error_message,
            created,
            position_id,
            employee_wage_number,
            company_id,
            department_id,
            department_alfa_id,
            start_date,
            end_Date,
            wage_type,
            category_type,
            result_in_hours,
            result_in_days,
            calendar_days,
            percentage,
            job_category_id,
            employee_person_number,
            export_result_option,
            transaction_id,
            absence_code,
            external_employee_id,
            mschema,
            date_of_birth,
            external_position_id,
            correlation_id
        }
    }
}
