/*
 * Exposes the position id and reserve date of the wrapped reader's current row, looking each
 * column up through `indexArray` at the ordinal of a private enum member.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.ShiftPlan
{
    public class ShiftReserveDateReader : DataReaderWrapper
    {
        public ShiftReserveDateReader(IDataReader reader)
            : base(reader, typeof(ReaderEnum))
        { }

        public long PositionId => DataHelper.Null2LongMin(dataReader[indexArray[(int)ReaderEnum.position_id]]);
        public DateTime ReserveDate => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ReaderEnum.reserve_date]]);
        
        private enum ReaderEnum
        {
            position_id, reserve_date
        }
    }
}
