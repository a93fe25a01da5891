/*
 * Exposes each row of an IDataReader as typed values for a data-warehouse export: position,
 * department, registration date, in and out times, job id and name, and five Pfield values. The
 * private enum handed to the DataReaderWrapper base fixes each column's slot in the inherited
 * indexArray, and each getter reads the current row at that slot through a DataHelper conversion.
 * Its columns combine the time columns of the absence reader with the job and Pfield columns of
 * the extra reader, with no wage type or result columns.
 */
namespace Calmeria.DataAccess.Integration
{
    using System;
    using System.Data;
    using SupportLibrary.Data;

    internal class ExportToDataWareHouseProdTransCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// Twelve members matching the twelve properties; their positions are the indexArray slots,
        /// so keep this order in step with the casts.
        /// </summary>
        enum ExportToDataWareHouseProdTransCargoReaderEnum{
            PositionId,
            DepartmentId,
            RegistrationDate,
            InTime,
            OutTime,
            JobId,
            JobName,
            Pfield1Id,
            Pfield2Id,
            Pfield3Id,
            Pfield4Id,
            Pfield5Id
        }

        public ExportToDataWareHouseProdTransCargoReader(IDataReader reader) : base(reader, typeof(ExportToDataWareHouseProdTransCargoReaderEnum))
        {}

        public Int64 PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.PositionId]]);
            }
        }

        public Int32 DepartmentId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.DepartmentId]]);
            }
        }

        public DateTime RegistrationDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.RegistrationDate]]);
            }
        }

        public DateTime InTime
        {
            get
            {
                // InTime and OutTime use the same date helper as RegistrationDate, so their nulls
                // come back alike.
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.InTime]]);
            }
        }

        public DateTime OutTime
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.OutTime]]);
            }
        }

        public Int64 JobId
        {
            get
            {
                // JobId is 64-bit, matching PositionId rather than the 32-bit DepartmentId.
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.JobId]]);
            }
        }

        public String JobName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.JobName]]);
            }
        }

        public String Pfield1Id
        {
            get
            {
                // The Pfield columns come back as strings despite their Id suffix, as in the extra
                // reader.
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.Pfield1Id]]);
            }
        }

        public String Pfield2Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.Pfield2Id]]);
            }
        }

        public String Pfield3Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.Pfield3Id]]);
            }
        }

        public String Pfield4Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.Pfield4Id]]);
            }
        }

        public String Pfield5Id
        {
            get
            {
                // Last column slot; a new column needs both a new enum member and a getter like
                // this one.
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseProdTransCargoReaderEnum.Pfield5Id]]);
            }
        }
    }
}
