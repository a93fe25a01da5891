/*
 * Maps one row of an export overview result to typed properties, combining export status fields
 * with employee and department display values. As in the other readers, the private enum type goes
 * to DataReaderWrapper, and each getter uses its member's ordinal to index indexArray and reach
 * the column in dataReader on the current row. More fields are nullable here than in the absence
 * and various readers: the three dates use Object2NullableDateTime, ExternalEmployeeId is long?,
 * and both result amounts go through NullableFieldToValueWithConversion<double>.
 */
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Integration.Export
{
    public class ApiExportRecordOverviewReader : DataReaderWrapper
    {
        public ApiExportRecordOverviewReader(IDataReader reader) : base(reader, typeof(ApiExportRecordOverviewReaderEnum))
        {
        }

        #region Properties

        public int ExportRowId => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.export_row_id]].Null2IntMin();

        public int ExportSetupId => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.export_setup_id]].Null2IntMin();

        /// <summary>
        /// A plain cast from an integer column, so values with no ExportSetupConfigurationTypeEnum
        /// member pass through unchecked.
        /// </summary>
        public ExportSetupConfigurationTypeEnum ExportType => (ExportSetupConfigurationTypeEnum)this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.export_type]].Null2IntMin();

        public int? ExternalErrorCode => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.external_error_code]].Object2NullableInt();

        public string ExternalErrorMessage => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.external_error_message]].Null2NullString();

        public System.DateTime Created => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.created]].Null2EmptyDateTime();


        /// <summary>
        /// StartDate, EndDate and ResultDate are each DateTime?, so callers must check HasValue on
        /// each one separately before using it.
        /// </summary>
        public System.DateTime? StartDate =>  this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.start_date]].Object2NullableDateTime(); 

        public System.DateTime? EndDate => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.end_date]].Object2NullableDateTime();
        public System.DateTime? ResultDate => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.result_date]].Object2NullableDateTime();

        public string WageType => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.wage_type]].Null2NullString();

        /// <summary>
        /// RowSendingId reads export_row_sending_id as a plain int through Null2IntMin. The absence
        /// and various readers expose the same member name as int? ExportRowSendingId.
        /// </summary>
        public int RowSendingId => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.export_row_sending_id]].Null2IntMin();

        /// <summary>
        /// ExternalEmployeeId is long? here, whereas the absence and various readers read
        /// external_employee_id as a non-nullable long through Null2LongMin.
        /// </summary>
        public long? ExternalEmployeeId => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.external_employee_id]].Object2NullableLong();

        public string ExternalPositionId => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.external_position_id]].Null2NullString();

        public long PositionId => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.position_id]].Null2LongMin();

        public string FullName => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.full_name]].Null2NullString();

        public string DepartmentName => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.department_name]].Null2NullString();

        #endregion

        /// <summary>
        /// ResultInHours and ResultInDays sit outside the Properties region but are read the same
        /// way, asking the generic helper for a double? result.
        /// </summary>
        public double? ResultInHours => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.result_in_hours]].NullableFieldToValueWithConversion<double>();
        public double? ResultInDays => this.dataReader[indexArray[(int)ApiExportRecordOverviewReaderEnum.result_in_days]].NullableFieldToValueWithConversion<double>();

        /// <summary>
        /// Declares the column keys. The member order differs from the property order, which does
        /// no harm because every getter names its own member.
        /// </summary>
        private enum ApiExportRecordOverviewReaderEnum
        {
            export_row_id,
            external_error_code,
            external_error_message,
            created,
            wage_type,
            export_row_sending_id,
            result_in_days,
            result_in_hours,
            status,
            external_employee_id,
            external_position_id,
            position_id,
            department_name,
            full_name,
            export_type,
            start_date,
            end_date,
            result_date,
            export_setup_id
        }
    }
}
