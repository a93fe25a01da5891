/*
 * Wraps a reader over the Integration table and exposes its schedulerRecurrenceTime column as
 * SchedulerTimeRecurrence, which GetIntegrationConfiguration in IntegrationConfigurationSqlDB
 * reads.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
    public class IntegrationConfigurationReader : DataReaderWrapper
    {
        private enum IntegrationConfigurationReaderEnum
        {
            /// <summary>
            /// Its only member, 0, indexes indexArray for the single selected column.
            /// </summary>
            schedulerRecurrenceTime = 0
        }

        public IntegrationConfigurationReader(IDataReader reader) : base(reader, typeof (IntegrationConfigurationReaderEnum))
        {
        }

        public int SchedulerTimeRecurrence
        {
            get
            {
                return (DataHelper.Null2IntMin(this.dataReader[indexArray[(int)IntegrationConfigurationReaderEnum.schedulerRecurrenceTime]]));
            }
        }

    }
}
