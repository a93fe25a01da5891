/*
 * Reads a single long Id from the current IDataReader row.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
  public class LongIdReader : DataReaderWrapper
  {
       private enum LongIdReaderEnum
        {
            Id
        }


        public LongIdReader(IDataReader reader)
            : base(reader, typeof(LongIdReaderEnum))
        { }

       public long Id
        {
            get
            {
                // Reads slot 0 directly, which is the ordinal of LongIdReaderEnum.Id, instead of
                // casting the enum.
                return DataHelper.Null2LongMin(dataReader[indexArray[0]]);
            }
        }
    }
}
