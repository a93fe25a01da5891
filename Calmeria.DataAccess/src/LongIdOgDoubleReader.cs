/*
 * Reads the current IDataReader row as a long Id and a double Verdi. The getters index indexArray
 * with their enum member's ordinal and convert the raw value through DataHelper rather than
 * casting.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
  public class LongIdOgDoubleReader : DataReaderWrapper
  {
       private enum LongIdOgDoubleReaderEnum
        {
            Id,
            Verdi
        }


        public LongIdOgDoubleReader(IDataReader reader)
            : base(reader, typeof(LongIdOgDoubleReaderEnum))
        { }

       public long Id
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)LongIdOgDoubleReaderEnum.Id]]);
            }
        }

       public double Verdi
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)LongIdOgDoubleReaderEnum.Verdi]]);
            }
        }
        
       
    }
}
