/*
 * Exposes the nine columns of an import type configuration row from a wrapped IDataReader as typed
 * properties, for the caller to read after each Read on the underlying reader. Integer columns go
 * through Null2IntMin, folder strings through Null2EmptyString, times through Null2EmptyDateTime,
 * and deleteOldFiles through Int2bool, so callers never receive DBNull.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    public class ImportTypeConfigurationReader : DataReaderWrapper
    {
        public ImportTypeConfigurationReader(IDataReader reader) : base(reader, typeof(ImportTypeConfigurationReaderEnum)) { }

        /// <summary>
        /// The enum type is what the constructor passes to the DataReaderWrapper base. Each
        /// member's underlying value, 0 to 8 from GetHashCode, is the key the getters use into
        /// indexArray.
        /// </summary>
        private enum ImportTypeConfigurationReaderEnum
        {
            importTypeId,
            pickUpFolder,
            backUpFolder,
            deleteOldFiles,
            daysForOldFile,
            recurrenceOption,
            executionStartTime,
            executionDay,
            lastRun
        }
        #region Getters and setters

        public int ImportTypeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ImportTypeConfigurationReaderEnum.importTypeId.GetHashCode()]]); }                 
        }

        public string PickUpFolder
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ImportTypeConfigurationReaderEnum.pickUpFolder.GetHashCode()]]); }                 
        }

        public string BackUpFolder
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ImportTypeConfigurationReaderEnum.backUpFolder.GetHashCode()]]); }
        }

        public bool DeleteOldFiles
        {
            // The raw column value is converted with Int2bool rather than cast, so the stored
            // representation can differ from the bool that callers see.
            get { return DataHelper.Int2bool(dataReader[indexArray[ImportTypeConfigurationReaderEnum.deleteOldFiles.GetHashCode()]]); }
        }

        public int DaysForOldFile
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ImportTypeConfigurationReaderEnum.daysForOldFile.GetHashCode()]]); }
        }

        public int RecurrenceOption
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ImportTypeConfigurationReaderEnum.recurrenceOption.GetHashCode()]]); }
        }

        public DateTime ExecutionStartTime
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[ImportTypeConfigurationReaderEnum.executionStartTime.GetHashCode()]]); }
        }

        public int ExecutionDay
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ImportTypeConfigurationReaderEnum.executionDay.GetHashCode()]]); }
        }

        public DateTime LastRun
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[ImportTypeConfigurationReaderEnum.lastRun.GetHashCode()]]); }
        }
        #endregion
    }
}
