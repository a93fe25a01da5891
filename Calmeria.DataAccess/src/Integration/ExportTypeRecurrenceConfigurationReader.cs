/*
 * Exposes the exportTypeId and weekDayOrMonth columns of an ExportTypeRecurrence row as int
 * properties over a wrapped IDataReader; the caller advances the underlying reader and reads each
 * row through these properties.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    public class ExportTypeRecurrenceConfigurationReader : DataReaderWrapper
    {
        /// <summary>
        /// Constructor for ExportTypeRecurrenceConfigurationReader
        /// </summary>
        /// <param name="reader"></param>
        public ExportTypeRecurrenceConfigurationReader(System.Data.IDataReader reader)
            : base(reader, typeof(ExportTypeRecurrenceConfigurationEnum))
        { }
        /// <summary>
        /// GetHashCode on each member returns its underlying value, 0 or 1, and the getters use
        /// that value as the key into indexArray.
        /// </summary>
        private enum ExportTypeRecurrenceConfigurationEnum
        {
            exportTypeId,
            weekDayOrMonth
        }

        #region Getters and setters

        public int ExportTypeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ExportTypeRecurrenceConfigurationEnum.exportTypeId.GetHashCode()]]); }                 
        }

        public int WeekDayOrMonth
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ExportTypeRecurrenceConfigurationEnum.weekDayOrMonth.GetHashCode()]]); }
        }
        #endregion
    }
}
