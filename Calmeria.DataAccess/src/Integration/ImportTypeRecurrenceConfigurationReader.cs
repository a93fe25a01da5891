/*
 * Exposes the two columns of an ImportTypeRecurrence row, importTypeId and weekDayOrMonth, as int
 * properties over a wrapped IDataReader; ListRecurrencePattern uses it.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
    public class ImportTypeRecurrenceConfigurationReader : DataReaderWrapper
    {
        /// <summary>
        /// Member values are used as indexes into indexArray and follow the column order of the
        /// SELECT in ListRecurrencePattern.
        /// </summary>
        private enum ImportTypeRecurrenceConfigurationEnum
        {
            importTypeId = 0,
            weekDayOrMonth = 1
        }

        public ImportTypeRecurrenceConfigurationReader(IDataReader reader) : base(reader, typeof (ImportTypeRecurrenceConfigurationEnum))
        {
        }

        public int importTypeId
        {
            get
            {
                return (DataHelper.Null2IntMin(this.dataReader[indexArray[(int)ImportTypeRecurrenceConfigurationEnum.importTypeId]]));
            }
        }

        public int weekDayOrMonth
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[indexArray[(int)ImportTypeRecurrenceConfigurationEnum.weekDayOrMonth]]);
            }
        }
    }
}
