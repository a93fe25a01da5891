using System;
using System.Data;
using Calmeria.Cargo.DataCollection;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.DataCollection
{
    /// <summary>
    /// <see cref="DataReaderWrapper"/> implementation for reading the data collection status from database
    /// </summary>
    class DataCollectionStatusReader : DataReaderWrapper
    {
     /// <summary>
     /// Private enum for each database field with identity value's corresponding to it's index in the resultset
     /// </summary>
        private enum ReaderEnum
        {
            /// <summary>
            /// Members must stay in the same order as the columns the query returns, because each
            /// member's value indexes indexArray to find its column.
            /// </summary>
            LastUpdated,
            Status,
            Heartbeat,
            HeartbeatInterval,
            bcomm_heartbeat
        }
        /// <summary>
        ///  Initializes a new instance of the <see cref="DataCollectionStatusReader"/> class.
        /// </summary>
        /// <param name="reader"> The reader.</param>
        public DataCollectionStatusReader(IDataReader reader)
            : base(reader, typeof(ReaderEnum))
        {
        }

        /// <summary>
        ///     get value for last_updated column.
        /// </summary>
        /// <value>
        ///     The Specific field.
        /// </value>
        public DateTime LastUpdated
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ReaderEnum.LastUpdated]]); }
        }
        /// <summary>
        ///     get value for status column.
        /// </summary>
        /// <value>
        ///     The Specific field.
        /// </value>
        public ServiceStatusEnum Status
        {
            // Enum.Parse throws when the column is NULL, since the null becomes an empty string
            // and no enum member matches it. It also throws for any text that is not a
            // ServiceStatusEnum name, and the match is case-sensitive.
            get { return (ServiceStatusEnum)Enum.Parse(typeof(ServiceStatusEnum), DataHelper.Null2EmptyString(dataReader[indexArray[(int) ReaderEnum.Status]])); }
        }
        /// <summary>
        ///     get value for heartbeat column.
        /// </summary>
        /// <value>
        ///     The Specific field.
        /// </value>
        public DateTime Heartbeat
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ReaderEnum.Heartbeat]]); }
        }
        /// <summary>
        ///     get value for HeartbeatInterval column.
        /// </summary>
        /// <value>
        ///     The Specific field.
        /// </value>
        public int HeartbeatInterval
        {
            // A NULL interval comes back as the library's int minimum sentinel, not zero. Callers
            // must test for that sentinel before doing arithmetic with it.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) ReaderEnum.HeartbeatInterval]]);  }
        }
        /// <summary>
        ///     get value for bcomm_heartbeat column.
        /// </summary>
        /// <value>
        ///     The Specific field.
        /// </value>
        public DateTime BcommHeartbeat
        {
            // A NULL column gives the library's empty DateTime, the same way as LastUpdated and
            // Heartbeat.
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ReaderEnum.bcomm_heartbeat]]); }
        }
    }
}
