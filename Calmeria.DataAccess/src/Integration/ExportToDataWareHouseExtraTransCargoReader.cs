/*
 * Exposes each row of an IDataReader as typed values for a data-warehouse export: position,
 * department, registration date, job id and name, five Pfield values, wage type, two double
 * results and a day count. The private enum passed to the DataReaderWrapper base sets each
 * column's slot in the inherited indexArray, and each getter reads the current row at its slot
 * through a DataHelper conversion. The first three columns are read exactly as in the absence and
 * production readers.
 */
namespace Calmeria.DataAccess.Integration
{
    using System;
    using System.Data;
    using SupportLibrary.Data;

    internal class ExportToDataWareHouseExtraTransCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// Fourteen members, one per property; each property's cast picks its slot, so the order
        /// here and the getters must change together.
        /// </summary>
        enum ExportToDataWareHouseExtraTransCargoReaderEnum{
            PositionId,
            DepartmentId,
            RegistrationDate,
            JobId,
            JobName,
            Pfield1Id,
            Pfield2Id,
            Pfield3Id,
            Pfield4Id,
            Pfield5Id,
            WageType,
            Result,
            ResultDay,
            CategoryDays
        }

        public ExportToDataWareHouseExtraTransCargoReader(IDataReader reader) : base(reader, typeof(ExportToDataWareHouseExtraTransCargoReaderEnum))
        {}

        public Int64 PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.PositionId]]);
            }
        }

        public Int32 DepartmentId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.DepartmentId]]);
            }
        }

        public DateTime RegistrationDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.RegistrationDate]]);
            }
        }

        public Int64 JobId
        {
            get
            {
                // JobId is read as 64-bit like PositionId, while DepartmentId and CategoryDays use
                // the 32-bit helper.
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.JobId]]);
            }
        }

        public String JobName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.JobName]]);
            }
        }

        public String Pfield1Id
        {
            get
            {
                // Despite the Id suffix the five Pfield columns are returned as strings, so
                // callers compare them as text, not numbers.
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.Pfield1Id]]);
            }
        }

        public String Pfield2Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.Pfield2Id]]);
            }
        }

        public String Pfield3Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.Pfield3Id]]);
            }
        }

        public String Pfield4Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.Pfield4Id]]);
            }
        }

        public String Pfield5Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.Pfield5Id]]);
            }
        }

        public String WageType
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.WageType]]);
            }
        }

        public Double Result
        {
            get
            {
                // Result and ResultDay are the only floating-point columns here, and both use the
                // same double helper.
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.Result]]);
            }
        }

        public Double ResultDay
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.ResultDay]]);
            }
        }

        public Int32 CategoryDays
        {
            get
            {
                // CategoryDays is a whole-number count read with the int helper, unlike the two
                // double results above it.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportToDataWareHouseExtraTransCargoReaderEnum.CategoryDays]]);
            }
        }
    }
}
