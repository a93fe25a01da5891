/*
 * Reads one export-info row, giving its id, type, creation and success times, status and transfer
 * id as typed values from the row the wrapped reader is on. Column positions come from indexArray
 * by enum ordinal.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    public class ExportInfoDataReader : DataReaderWrapper
    {
        enum ExportInfoDataReaderEnum { id, export_type, export_created, export_succeeded, export_status, transfer_id }
        public ExportInfoDataReader(IDataReader reader) : base(reader, typeof(ExportInfoDataReaderEnum)) { }

        public long Id => DataHelper.Null2LongMin(dataReader[indexArray[(int)ExportInfoDataReaderEnum.id]]);
        public long ExportInfoType => (int)DataHelper.Null2LongMin(dataReader[indexArray[(int)ExportInfoDataReaderEnum.export_type]]);
        public DateTime ExportCreated => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportInfoDataReaderEnum.export_created]]);
        public DateTime ExportSucceeded => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportInfoDataReaderEnum.export_succeeded]]);
        public int ExportStatus => DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportInfoDataReaderEnum.export_status]]);
        /// <summary>
        /// transfer_id goes through Null2EmptyGuid, so callers always receive a Guid value, never
        /// DBNull.
        /// </summary>
        public Guid TransferId => DataHelper.Null2EmptyGuid(dataReader[indexArray[(int)ExportInfoDataReaderEnum.transfer_id]]);
    }
}
