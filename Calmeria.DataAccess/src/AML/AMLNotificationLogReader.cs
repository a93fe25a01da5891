/*
 * Exposes the current row of a data reader over the aml_notification_log columns as typed
 * properties. The constructor hands the private enum to the DataReaderWrapper base. Each property
 * indexes indexArray by an enum member's ordinal to find its reader column, then converts the raw
 * value through a DataHelper method. Values come from the reader's current row, so the properties
 * are only meaningful after the caller has advanced the reader.
 */
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Data;

namespace Calmeria.DataAccess.AML
{
    #region AMLNotificationLogReader

    internal class AMLNotificationLogReader : DataReaderWrapper
    {
        #region Constructor

        public AMLNotificationLogReader(IDataReader reader) : base(reader, typeof(AMLNotificationLogReaderEnum))
        {
        }

        #endregion

        #region Private enum

        /// <summary>
        /// Member names match the column names that AMLNotificationSqlDb inserts into
        /// aml_notification_log. Each property passes a member's ordinal to indexArray to locate
        /// its column.
        /// </summary>
        private enum AMLNotificationLogReaderEnum
        {
            id,
            employee_id,
            position_id,
            created,
            notification_timestamp,
            violation_timestamp,
            violation_date,
            violation_type,
            notification_sent,
            employee_notified,
            managers_notified_count
        }
        #endregion 

        #region Properties

        public int Id
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.id]]);
            }
        }

        public int EmployeeId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.employee_id]]);
            }
        }

        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.position_id]]);
            }
        }

        public DateTime Created
        {
            get
            {
                // Dates go through Null2EmptyDateTime, so callers test for that method's empty
                // value rather than for DBNull.
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.created]]);
            }
        }

        public DateTime NotificationTimestamp
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.notification_timestamp]]);
            }
        }
        public DateTime ViolationTimeStamp
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.violation_timestamp]]);
            }
        }
        public DateTime ViolationDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.violation_date]]);
            }
        }

        public AMLViolationType ViolationType
        {
            get
            {
                // The int.MinValue check treats that value as the missing marker and replaces it
                // with 0. A NULL column therefore maps to the enum value whose underlying number
                // is 0.
                var violationType = DataHelper.Null2IntMin(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.violation_type]]);
                if (violationType == int.MinValue)
                    violationType = 0;
                // Enum.ToObject does not check that the number is a defined member. Any other
                // stored integer yields an AMLViolationType value that matches no named member.
                return (AMLViolationType)Enum.ToObject(typeof(AMLViolationType), violationType);
            }
        }

        public DateTime NotificationSent
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.notification_sent]]);
            }
        }

        public bool EmployeeNotified
        {
            get
            {
                return DataHelper.Int2bool(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.employee_notified]]);
            }
        }

        public int ManagersNotifiedCount
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AMLNotificationLogReaderEnum.managers_notified_count]]);
            }
        }

        #endregion Properties
    }

    #endregion AMLNotificationLogReader
}
