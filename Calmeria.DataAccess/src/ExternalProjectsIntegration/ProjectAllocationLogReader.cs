/*
 * Reads project allocation log rows as typed properties. The log id, the dates, the position id
 * and the day's JSON go through DataHelper null-handling conversions. The day status is converted
 * and cast directly, and each column is found through indexArray at its enum member's ordinal.
 */
using Calmeria.Cargo.ExternalProjectsIntegration;
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.ExternalProjectsIntegration
{
    class ProjectAllocationLogReader : DataReaderWrapper
    {
        enum ProjectAllocatoinLogReaderEnum
        {
            id, log_created_date, position_id, proj_alloc_day_date, day_status, proj_alloc_day_json
        }

        public ProjectAllocationLogReader(IDataReader reader) : base(reader, typeof(ProjectAllocatoinLogReaderEnum)) { }

        public int Id => DataHelper.Null2IntMin(dataReader[indexArray[(int)ProjectAllocatoinLogReaderEnum.id]]);
        public DateTime LogCreatedDate => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ProjectAllocatoinLogReaderEnum.log_created_date]]);
        public long PositionId => DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectAllocatoinLogReaderEnum.position_id]]);
        public DateTime ProjectAllocationDayDate => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ProjectAllocatoinLogReaderEnum.proj_alloc_day_date]]);
        /// <summary>
        /// Convert.ToByte throws InvalidCastException on DBNull and OverflowException for values
        /// below 0 or above 255. The enum cast accepts any byte, so a stored 9 becomes
        /// (ProjectAllocationStatus)9 even if no member has that value.
        /// </summary>
        public ProjectAllocationStatus DayStatus => (ProjectAllocationStatus)Convert.ToByte(dataReader[indexArray[(int)ProjectAllocatoinLogReaderEnum.day_status]]);
        public string ProjectAllocationDayJson => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocatoinLogReaderEnum.proj_alloc_day_json]]);
    }
}
