/*
 * Exposes each row of an IDataReader as typed values for a data-warehouse export: a 64-bit
 * position, a 32-bit department, registration date, in time, out time and wage type. The private
 * enum passed to the DataReaderWrapper base fixes each column's slot in the inherited indexArray,
 * and every getter reads the current row at its slot through a DataHelper conversion, anew on each
 * access.
 */
namespace Calmeria.DataAccess.Integration
{
    using System;
    using System.Data;
    using SupportLibrary.Data;

    internal class ExportToDataWareHouseAbsenceTransCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// Member positions are the indexArray slots the getters use, so this order and the casts
        /// below must stay in step.
        /// </summary>
        enum ExportToDataWareHouseAbsenceTransCargoReaderEnum{
            PositionId,
            DepartmentId,
            RegistrationDate,
            InTime,
            OutTime,
            WageType
        }

        public ExportToDataWareHouseAbsenceTransCargoReader(IDataReader reader) : base(reader, typeof(ExportToDataWareHouseAbsenceTransCargoReaderEnum))
        {}

        public Int64 PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)ExportToDataWareHouseAbsenceTransCargoReaderEnum.PositionId]]);
            }
        }

        public Int32 DepartmentId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportToDataWareHouseAbsenceTransCargoReaderEnum.DepartmentId]]);
            }
        }

        public DateTime RegistrationDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportToDataWareHouseAbsenceTransCargoReaderEnum.RegistrationDate]]);
            }
        }

        public DateTime InTime
        {
            get
            {
                // InTime and OutTime share RegistrationDate's helper, so a null in any of the
                // three comes back in the same form.
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportToDataWareHouseAbsenceTransCargoReaderEnum.InTime]]);
            }
        }

        public DateTime OutTime
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ExportToDataWareHouseAbsenceTransCargoReaderEnum.OutTime]]);
            }
        }

        public String WageType
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportToDataWareHouseAbsenceTransCargoReaderEnum.WageType]]);
            }
        }
    }
}
