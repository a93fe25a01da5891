/*
 * Wraps a data reader positioned on a notification settings row and returns its id, employee,
 * notification type, message-day count and workday-notification flag as typed values. The private
 * enum is handed to the base constructor, and each getter casts one of its members to an int to
 * pick a slot in indexArray before reading dataReader.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Ansatt
{
    public class EmployeeNotificationReader : DataReaderWrapper
    {
        public EmployeeNotificationReader(IDataReader reader) : base(reader, typeof(EmployeeNotificationReaderEnum))
        {
        }

        public int Id
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeNotificationReaderEnum.id]]); }
        }

        public int EmployeeId
        {
            get
            {
                return
                    DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeNotificationReaderEnum.employee_id]]);
            }
        }

        /// <summary>
        /// The stored column value is turned into a bool through DataHelper.Int2bool rather than
        /// read directly as a boolean.
        /// </summary>
        public bool SendWorkdayNotifs
        {
            get
            {
                return
                    DataHelper.Int2bool(
                        dataReader[indexArray[(int)EmployeeNotificationReaderEnum.send_workday_notifs]]);
            }
        }

        public int NumberOfDaysToGetMsgsFor
        {
            get
            {
                return
                    DataHelper.Null2IntMin(
                        dataReader[indexArray[(int)EmployeeNotificationReaderEnum.days_for_msgs]]);
            }
        }

        public string NotificationType
        {
            get
            {
                return
                    DataHelper.Null2EmptyString(
                        dataReader[indexArray[(int)EmployeeNotificationReaderEnum.notification_type]]);
            }
        }

        /// <summary>
        /// Each getter names its own member instead of a literal position, so the member order here
        /// need not follow the property order.
        /// </summary>
        private enum EmployeeNotificationReaderEnum
        {
            id,
            employee_id,
            notification_type,
            days_for_msgs,
            send_workday_notifs,
        }
    }
}
