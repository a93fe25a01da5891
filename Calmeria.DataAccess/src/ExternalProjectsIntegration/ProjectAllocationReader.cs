/*
 * Reads project allocation rows into typed properties, finding each column through indexArray at
 * its enum member's ordinal. Guids, text and the status use DataHelper helpers or Convert. The
 * cluster id and date use plain casts, so those two columns must hold a value of exactly that
 * type.
 */
using Calmeria.Cargo.ExternalProjectsIntegration;
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.ExternalProjectsIntegration
{
    class ProjectAllocationReader : DataReaderWrapper
    {
        enum ProjectAllocationReaderEnum
        {
            id, cluster_id, row_id, position_id, date, job_id, allocated_hours, description, status, status_description
        }

        public ProjectAllocationReader(IDataReader reader) : base(reader, typeof(ProjectAllocationReaderEnum)) { }


        public Guid Id => DataHelper.Null2EmptyGuid(dataReader[indexArray[(int)ProjectAllocationReaderEnum.id]]);
        /// <summary>
        /// The unboxing cast throws InvalidCastException on DBNull, or when the column is not
        /// stored as a 32-bit int, such as a bigint.
        /// </summary>
        public int ClusterId => (int)dataReader[indexArray[(int)ProjectAllocationReaderEnum.cluster_id]];
        public Guid RowId => DataHelper.Null2EmptyGuid(dataReader[indexArray[(int)ProjectAllocationReaderEnum.row_id]]);
        /// <summary>
        /// Convert.ToInt64 accepts any numeric column type, so a stored int 42 becomes 42L, but it
        /// still throws on DBNull.
        /// </summary>
        public long PositionId => Convert.ToInt64(dataReader[indexArray[(int)ProjectAllocationReaderEnum.position_id]]);
        /// <summary>
        /// The direct cast requires a non-null datetime value and throws InvalidCastException on
        /// DBNull.
        /// </summary>
        public DateTime Date => (DateTime)dataReader[indexArray[(int)ProjectAllocationReaderEnum.date]];
        public long JobId => Convert.ToInt64(dataReader[indexArray[(int)ProjectAllocationReaderEnum.job_id]]);
        public double AllocatedHours => Convert.ToDouble(dataReader[indexArray[(int)ProjectAllocationReaderEnum.allocated_hours]]);
        public string Description => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationReaderEnum.description]]);
        public ProjectAllocationStatus Status => (ProjectAllocationStatus)Convert.ToByte(dataReader[indexArray[(int)ProjectAllocationReaderEnum.status]]);
        public string StatusDescription => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationReaderEnum.status_description]]);
    }
}
