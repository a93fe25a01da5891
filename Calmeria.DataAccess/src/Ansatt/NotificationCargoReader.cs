/*
 * Reads one row that carries an employee's contact data alongside position, department and skill
 * identifiers, position start and end dates, and notification settings, exposing each column as a
 * typed property. The private enum passed to the base constructor lists these columns, and every
 * getter casts its own member to an int to index indexArray before reading dataReader. The
 * DataHelper conversion used for each column follows its type: Null2IntMin for int identifiers and
 * counts, Null2LongMin for the position id, Null2EmptyString for email and phone,
 * Null2EmptyDateTime1900 for the dates and Int2bool for the workday flag.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Ansatt
{
    public class NotificationCargoReader : DataReaderWrapper
    {
        public NotificationCargoReader(IDataReader reader) : base(reader, typeof(NotificationCargoReaderEnum))
        {
        }

        /// <summary>
        /// PositionId is the only long property here, so it uses Null2LongMin while every other
        /// identifier uses Null2IntMin.
        /// </summary>
        public long PositionId
        {
            get
            {
                return
                    DataHelper.Null2LongMin(
                        dataReader[indexArray[(int)NotificationCargoReaderEnum.position_id]]);
            }
        }

        public int EmployeeId
        {
            get
            {
                return
                    DataHelper.Null2IntMin(
                        dataReader[indexArray[(int)NotificationCargoReaderEnum.employee_id]]);
            }
        }

        public string Email
        {
            get
            {
                return
                    DataHelper.Null2EmptyString(dataReader[indexArray[(int)NotificationCargoReaderEnum.email]]);
            }
        }

        public string Phone
        {
            get
            {
                return
                    DataHelper.Null2EmptyString(dataReader[indexArray[(int)NotificationCargoReaderEnum.phone]]);
            }
        }

        public int DepartmentId
        {
            get
            {
                return
                    DataHelper.Null2IntMin(
                        dataReader[indexArray[(int)NotificationCargoReaderEnum.department_id]]);
            }
        }

        /// <summary>
        /// The flag is converted through Int2bool instead of being read as a stored boolean.
        /// </summary>
        public bool SendWorkdayNotifs
        {
            get
            {
                return
                    DataHelper.Int2bool(
                        dataReader[indexArray[(int)NotificationCargoReaderEnum.send_workday_notifs]]);
            }
        }

        public int SkillSetId
        {
            get
            {
                return
                    DataHelper.Null2IntMin(
                        dataReader[indexArray[(int)NotificationCargoReaderEnum.skill_set_id]]);
            }
        }

        public int SkillId
        {
            get
            {
                return
                    DataHelper.Null2IntMin(dataReader[indexArray[(int)NotificationCargoReaderEnum.skill_id]]);
            }
        }

        public int DaysForMsgs
        {
            get
            {
                return
                    DataHelper.Null2IntMin(
                        dataReader[indexArray[(int)NotificationCargoReaderEnum.days_for_msgs]]);
            }
        }

        /// <summary>
        /// System.DateTime is a value type, so an absent date cannot reach callers as null; they
        /// receive whatever Null2EmptyDateTime1900 yields instead and must compare against that.
        /// </summary>
        public System.DateTime PositionEndDate
        {
            get
            {
                return
                    DataHelper.Null2EmptyDateTime1900(
                        dataReader[indexArray[(int)NotificationCargoReaderEnum.position_end_date]]);
            }
        }

        public System.DateTime PositionStartDate
        {
            get
            {
                return
                    DataHelper.Null2EmptyDateTime1900(
                        dataReader[indexArray[(int)NotificationCargoReaderEnum.position_start_date]]);
            }
        }

        /// <summary>
        /// The members run from employee_id to send_workday_notifs in an order unlike the
        /// properties above; since getters refer to members by name, either order can change
        /// without touching the other.
        /// </summary>
        private enum NotificationCargoReaderEnum
        {
            employee_id,
            email,
            phone,
            department_id,
            position_id,
            skill_set_id,
            skill_id,
            position_start_date,
            position_end_date,
            days_for_msgs,
            send_workday_notifs
        }
    }
}
