/*
 * Reads the current IDataReader row as a long Id and an int Verdi. Each getter takes its enum
 * member's ordinal as the indexArray slot for the column and converts the value with DataHelper.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
  public class LongIdOgIntReader : DataReaderWrapper
  {
       private enum LongIdOgIntReaderEnum
        {
            Id,
            Verdi
        }


        public LongIdOgIntReader(IDataReader reader)
            : base(reader, typeof(LongIdOgIntReaderEnum))
        { }

       public long Id
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)LongIdOgIntReaderEnum.Id]]);
            }
        }

       public int Verdi
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)LongIdOgIntReaderEnum.Verdi]]);
            }
        }
        
       
    }
}
