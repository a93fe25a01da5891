/*
 * Exposes a general export row as typed properties over an IDataReader. Alongside the export and
 * employee fields shared with the absence reader, the row carries a single-date Result with period
 * bounds, a job number, five free-text PField values and five cost-center levels. The private enum
 * goes to DataReaderWrapper, and each getter uses its member's ordinal to index indexArray and
 * read dataReader at the current row. Values therefore follow the reader as it advances, and
 * nothing is stored in the wrapper.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo.Integration;

namespace Calmeria.DataAccess.Integration.Export
{
    public class ApiExportVariousRecordReader : DataReaderWrapper
    {
        public ApiExportVariousRecordReader(IDataReader reader) : base(reader, typeof(ApiExportVariousRecordEnum))
        {
        }

        #region Properties

        public int ExportRowId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.export_row_id]].Null2IntMin();

        /// <summary>
        /// Typed int? through Object2NullableInt, unlike the int ids around it, so callers must
        /// handle a row without a value.
        /// </summary>
        public int? ExportRowSendingId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.export_row_sending_id]].Object2NullableInt();

        public int ExportSetupId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.export_setup_id]].Null2IntMin();

        /// <summary>
        /// Parsed by name with Enum.Parse, which also accepts a numeric string. Column text that
        /// matches no ExportTypeEnum member throws ArgumentException each time this property is
        /// read, not when the reader moves to the row.
        /// </summary>
        public ExportTypeEnum ExportType => (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.export_type]].Null2EmptyString());

        /// <summary>
        /// A plain cast with no range check: an integer with no member, such as 42, is returned as
        /// (ExportToApiRowStatusEnum)42.
        /// </summary>
        public ExportToApiRowStatusEnum Status => (ExportToApiRowStatusEnum)this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.status]].Null2IntMin();

        public string ExternalErrorMessage => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.external_error_message]].Null2NullString();

        public int? ExternalErrorCode => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.external_error_code]].Object2NullableInt();

        public DateTime Created => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.created]].Null2EmptyDateTime();

        public long PositionId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.position_id]].Null2LongMin();

        public string EmployeeWageNumber => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.employee_wage_number]].Null2EmptyString();

        public int CompanyId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.company_id]].Null2IntMin();

        public int DepartmentId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.department_id]].Null2IntMin();

        /// <summary>
        /// DepartmentIdAlfa reads the department_alfa_id column.
        /// </summary>
        public string DepartmentIdAlfa => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.department_alfa_id]].Null2EmptyString();

        public string WageType => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.wage_type]].Null2EmptyString();

        public double ResultInDays => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.result_in_days]].Null2doubleMin();

        public int JobCategoryId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.job_category_id]].Null2IntMin();

        public long EmployeePersonNumber => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.employee_person_number]].Null2LongMin();

        /// <summary>
        /// ExportResultOption is likewise cast from an integer without validation.
        /// </summary>
        public ExportResultIn ExportResultOption => (ExportResultIn)this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.export_result_option]].Null2IntMin();

        public string InvoiceText => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.invoice_text]].Null2EmptyString();

        public long TransactionId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.transaction_id]].Null2LongMin();

        /// <summary>
        /// The item and defect counts are doubles rather than integers, read with the same
        /// Null2doubleMin helper as ResultInDays and Result.
        /// </summary>
        public double NumberOfItemsProduced => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.number_of_items_produced]].Null2doubleMin();

        public double NumberOfDefectsProduced => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.number_of_defects_produced]].Null2doubleMin();

        public long ExternalEmployeeId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.external_employee_id]].Null2LongMin();

        /// <summary>
        /// WeekNr is exposed as a string, so a caller that needs a number must parse it.
        /// </summary>
        public string WeekNr => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.week_nr]].Null2EmptyString();

        public string JobStatus => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.job_status]].Null2EmptyString();

        /// <summary>
        /// DateOfBirth is the only date here typed DateTime?. Created, Date, StartDatePeriod and
        /// EndDatePeriod use Null2EmptyDateTime and return a non-nullable DateTime.
        /// </summary>
        public DateTime? DateOfBirth => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.date_of_birth]].Null2NullableDateTime();

        public string CountryCode => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.country_code]].Null2EmptyString();

        public string ExternalPositionId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.external_position_id]].Null2EmptyString();

        public string CorrelationId => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.correlation_id]].Null2EmptyString();

        /// <summary>
        /// Date reads the result_date member rather than one named date. StartDatePeriod and
        /// EndDatePeriod below read start_date_period and end_date_period.
        /// </summary>
        public DateTime Date => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.result_date]].Null2EmptyDateTime();

        public DateTime StartDatePeriod => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.start_date_period]].Null2EmptyDateTime();

        public DateTime EndDatePeriod => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.end_date_period]].Null2EmptyDateTime();

        /// <summary>
        /// Result is a double read with Null2doubleMin, so like ResultInDays it comes back as a
        /// double whatever numeric type the column holds.
        /// </summary>
        public double Result => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.result]].Null2doubleMin();

        /// <summary>
        /// JobNr is read as a long with Null2LongMin, the same conversion used for PositionId,
        /// EmployeePersonNumber and TransactionId.
        /// </summary>
        public long JobNr => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.job_nr]].Null2LongMin();

        /// <summary>
        /// PField1 to PField5 each map to the matching pfieldN member. Adding a sixth needs both a
        /// new enum member and a new getter.
        /// </summary>
        public string PField1 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.pfield1]].Null2EmptyString();

        public string PField2 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.pfield2]].Null2EmptyString();

        public string PField3 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.pfield3]].Null2EmptyString();

        public string PField4 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.pfield4]].Null2EmptyString();

        public string PField5 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.pfield5]].Null2EmptyString();

        /// <summary>
        /// CostCenterLevel1 to CostCenterLevel5 follow the same pattern, one string column per
        /// level read with Null2EmptyString.
        /// </summary>
        public string CostCenterLevel1 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.cost_center_level_1]].Null2EmptyString();

        public string CostCenterLevel2 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.cost_center_level_2]].Null2EmptyString();

        public string CostCenterLevel3 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.cost_center_level_3]].Null2EmptyString();

        public string CostCenterLevel4 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.cost_center_level_4]].Null2EmptyString();

        public string CostCenterLevel5 => this.dataReader[indexArray[(int)ApiExportVariousRecordEnum.cost_center_level_5]].Null2EmptyString();

        #endregion

        /// <summary>
        /// Member names are the column keys. Their order differs from the property list:
        /// result_date, the period members and the cost-center members come before result_in_days
        /// here. That is harmless because each getter names its own member. Removing a member
        /// breaks, at compile time, the getter that refers to it.
        /// </summary>
        private enum ApiExportVariousRecordEnum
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
            result_date,
            start_date_period,
            end_date_period,
            wage_type,
            result,
            job_nr,
            pfield1,
            pfield2,
            pfield3,
            pfield4,
            pfield5,
            cost_center_level_1,
            cost_center_level_2,
            cost_center_level_3,
            cost_center_level_4,
            cost_center_level_5,
            result_in_days,
            job_category_id,
            employee_person_number,
            export_result_option,
            invoice_text,
            transaction_id,
            number_of_items_produced,
            number_of_defects_produced,
            external_employee_id,
            week_nr,
            job_status,
            date_of_birth,
            country_code,
            external_position_id,
            correlation_id
        }
    }
}
