/*
 * Exposes one long column of a result row, found through indexArray at position 0, which is the
 * enum's only member.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Jobb
{
    public class MoveJobResultReader : DataReaderWrapper
    {
        private enum MoveJobResultReaderEnum
        {
            stemp_jobb_nr
        }

        public MoveJobResultReader(IDataReader reader) : base(reader, typeof(MoveJobResultReaderEnum))
        {
        }

        public long StempJobbNr => DataHelper.Null2LongMin(dataReader[indexArray[MoveJobResultReaderEnum.stemp_jobb_nr.GetHashCode()]]);
    }
}
