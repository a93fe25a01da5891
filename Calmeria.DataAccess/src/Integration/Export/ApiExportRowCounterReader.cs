/*
 * Reads per-export-type counts from an IDataReader. Each row yields an ExportTypeEnum parsed from
 * the export_type text and an integer Counter, read from the current row on every get.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo.Integration;

namespace Calmeria.DataAccess.Integration.Export
{
    internal class ApiExportRowCounterReader : DataReaderWrapper
    {
        public ApiExportRowCounterReader(IDataReader reader) : base(reader, typeof(ApiExportRowCounterReaderEnum))
        {
        }

        #region Properties

        /// <summary>
        /// Enum.Parse receives the helper's string result directly, so column text that names no
        /// ExportTypeEnum member throws ArgumentException when ExportType is read.
        /// </summary>
        public ExportTypeEnum ExportType => (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), this.dataReader[indexArray[(int)ApiExportRowCounterReaderEnum.export_type]].Null2NullString());

        public int Counter => this.dataReader[indexArray[(int)ApiExportRowCounterReaderEnum.counter]].Null2IntMin();

        #endregion

        private enum ApiExportRowCounterReaderEnum
        {
            export_type,
            counter
        }
    }
}
