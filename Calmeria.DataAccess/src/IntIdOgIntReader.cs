/*
 * Reads the current IDataReader row as two ints, Id and Verdi. Each getter uses its enum member's
 * ordinal as the indexArray slot and converts the raw value with DataHelper.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
  public class IntIdOgIntReader : DataReaderWrapper
  {
       private enum IntIdOgIntReaderEnum
        {
            Id,
            Verdi
        }


        public IntIdOgIntReader(IDataReader reader)
            : base(reader, typeof(IntIdOgIntReaderEnum))
        { }

       public int Id
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)IntIdOgIntReaderEnum.Id]]);
            }
        }

       public int Verdi
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)IntIdOgIntReaderEnum.Verdi]]);
            }
        }
        
       
    }
}
