/*
 * Reads rows describing which shift plan an employee's position follows, over a from-to date range
 * and with a week number. Every property is a getter over the wrapped reader's current row. Each
 * one looks up its column slot through the inherited indexArray using the integer value of a
 * member of the private enum. No value is cached, so values change as soon as the reader moves.
 */
using System.Data;
using SupportLibrary.Data;


namespace Calmeria.DataAccess
{
    public class EmployeeShiftplanAssignmentReader : DataReaderWrapper
    {
        /// <summary>
        /// Members map by integer value, from EmployeeId at 0 to WeekNr at 6. The enum order is
        /// independent of the property order below, so edits must keep each getter pointing at the
        /// intended member.
        /// </summary>
        private enum EmployeeShiftplanAssignmentReaderEnum
        {
            EmployeeId,
            PositionId,
            ShiftplanAssignmentId,
            ShiftplanId,
            AssignmentFromDate,
            AssignmentToDate,
            WeekNr
        }

        public EmployeeShiftplanAssignmentReader(IDataReader reader) : base(reader, typeof(EmployeeShiftplanAssignmentReaderEnum)) { }

        public int EmployeeId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeShiftplanAssignmentReaderEnum.EmployeeId]]);
            }
        }
        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeShiftplanAssignmentReaderEnum.PositionId]]);
            }
        }
        public System.DateTime AssignmentFromDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeShiftplanAssignmentReaderEnum.AssignmentFromDate]]);
            }
        }
        /// <summary>
        /// Read with the same helper as AssignmentFromDate; nothing here checks that the end date
        /// falls after the start date.
        /// </summary>
        public System.DateTime AssignmentToDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeShiftplanAssignmentReaderEnum.AssignmentToDate]]);
            }
        }
        public int ShiftplanAssignmentId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeShiftplanAssignmentReaderEnum.ShiftplanAssignmentId]]);
            }
        }
        public int ShiftplanId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeShiftplanAssignmentReaderEnum.ShiftplanId]]);
            }
        }
        /// <summary>
        /// Returned as a raw int from the row, with no range check against the shift plan's length.
        /// </summary>
        public int WeekNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeShiftplanAssignmentReaderEnum.WeekNr]]);
            }
        }
    }
}
