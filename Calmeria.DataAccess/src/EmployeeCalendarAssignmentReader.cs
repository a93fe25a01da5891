/*
 * Maps each row of an IDataReader to an employee's calendar assignment: the employee and position
 * ids, the calendar id and the date it applies from. Each getter resolves its column through the
 * inherited indexArray keyed by an enum member.
 */
using System.Data;
using SupportLibrary.Data;


namespace Calmeria.DataAccess
{
    public class EmployeeCalendarAssignmentReader : DataReaderWrapper
    {
        /// <summary>
        /// Getters index by these members' integer values (EmployeeId 0 to
        /// CalendarAssignmentFromdate 3), not by the order the properties are declared in.
        /// </summary>
        private enum EmployeeCalendarAssignmentReaderEnum
        {
            EmployeeId,
            PositionId,
            CalendarId,
            CalendarAssignmentFromdate
        }

        public EmployeeCalendarAssignmentReader(IDataReader reader) : base(reader, typeof(EmployeeCalendarAssignmentReaderEnum)) { }

        public int EmployeeId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeCalendarAssignmentReaderEnum.EmployeeId]]);
            }
        }
        /// <summary>
        /// Position ids are read as long via Null2LongMin, while employee and calendar ids are int.
        /// </summary>
        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeCalendarAssignmentReaderEnum.PositionId]]);
            }
        }
        public System.DateTime CalenderAssignmentFromDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeCalendarAssignmentReaderEnum.CalendarAssignmentFromdate]]);
            }
        }
        public int CalenderId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeCalendarAssignmentReaderEnum.CalendarId]]);
            }
        }
    }
}
