/*
 * Typed read access to per-year history rows of an employee. The enum's four members fix the
 * slots, and each property converts one column of the current row.
 */
using System.Data;

namespace Calmeria.DataAccess.Ansatt
{
    public class EmployeeHistoryReader : SupportLibrary.Data.DataReaderWrapper
    {
        #region Enums
        private enum EmployeeHistoryReaderEnum
        {
            employee_id = 0,
            history_year,
            sick_child_counted_mode,
            sick_child_total
        }
        #endregion

        public EmployeeHistoryReader(IDataReader reader) : base(reader, typeof(EmployeeHistoryReaderEnum))
        {

        }
        public int EmployeeId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeHistoryReaderEnum.employee_id]]); }
        }
        /// <summary>
        /// Read as int through Null2IntMin.
        /// </summary>
        public int HistoryYear
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeHistoryReaderEnum.history_year]]); }
        }

        /// <summary>
        /// Returned as a raw int. EmployeeAndPositionReader casts its sick_child_counted_in_hours
        /// value to SickChildCountedInHoursEnum, but this property applies no cast.
        /// </summary>
        public int SickChildCountedMode
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeHistoryReaderEnum.sick_child_counted_mode]]); }
        }
        /// <summary>
        /// Read as double through Null2doubleMin.
        /// </summary>
        public double SickChildTotal
        {
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeHistoryReaderEnum.sick_child_total]]); }
        }
    }
}
