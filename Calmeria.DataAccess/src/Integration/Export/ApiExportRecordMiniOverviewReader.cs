/*
 * Reads a four-column summary of an export row from an IDataReader. Each property uses the ordinal
 * of a private enum member to look up indexArray and reach its column, and reads the reader's
 * current row on every get.
 */
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Integration.Export
{
    public class ApiExportRecordMiniOverviewReader : DataReaderWrapper
    {
        public ApiExportRecordMiniOverviewReader(IDataReader reader) : base(reader, typeof(ApiExportRecordMiniOverviewReaderEnum))
        {
        }

        #region Properties

        public int ExportRowId => this.dataReader[indexArray[(int)ApiExportRecordMiniOverviewReaderEnum.export_row_id]].Null2IntMin();

        public int ExportSetupId => this.dataReader[indexArray[(int)ApiExportRecordMiniOverviewReaderEnum.export_setup_id]].Null2IntMin();

        public long PositionId => this.dataReader[indexArray[(int)ApiExportRecordMiniOverviewReaderEnum.position_id]].Null2LongMin();

        /// <summary>
        /// ExportType is cast here from an integer column to ExportSetupConfigurationTypeEnum with
        /// no range check. The absence, various and counter readers instead parse ExportTypeEnum
        /// from text.
        /// </summary>
        public ExportSetupConfigurationTypeEnum ExportType =>
            (ExportSetupConfigurationTypeEnum)this.dataReader[indexArray[(int)ApiExportRecordMiniOverviewReaderEnum.export_type]].Null2IntMin();

        #endregion

        private enum ApiExportRecordMiniOverviewReaderEnum
        {
            export_row_id,
            export_setup_id,
            export_type,
            position_id
        }
    }
}
