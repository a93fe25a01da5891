/*
 * Turns each row of a position-and-date result into a PositionId and a Date, both read from the
 * wrapped reader when they are accessed.
 */
namespace Calmeria.DataAccess.ShiftPlan
{
    using System;
    using System.Data;
    using SupportLibrary.Data;
    using static SupportLibrary.Data.DataHelper;

    public class PositionsWithApprovedShiftsOnDatesReader : DataReaderWrapper
    {
        public PositionsWithApprovedShiftsOnDatesReader(IDataReader reader) : base(reader, typeof(PositionsWithApprovedShiftsOnDatesReaderEnum))
        { }

        public long PositionId => Null2LongMin(dataReader[indexArray[(int)PositionsWithApprovedShiftsOnDatesReaderEnum.position_id]]);
        public DateTime Date => Null2EmptyDateTime(dataReader[indexArray[(int)PositionsWithApprovedShiftsOnDatesReaderEnum.shift_date]]);


        /// <summary>
        /// Column slots follow these values, not the order of the properties: shift_date is 0 and
        /// position_id is 1, even though PositionId is declared first.
        /// </summary>
        private enum PositionsWithApprovedShiftsOnDatesReaderEnum
        {
            shift_date = 0,
            position_id = 1
        }
    }
}
