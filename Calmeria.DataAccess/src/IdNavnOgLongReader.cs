/*
 * Reads the current IDataReader row as a string Id and a long Verdi. Each getter indexes
 * indexArray with its enum member's ordinal to reach the column, then converts the value through
 * DataHelper.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
  public class IdNavnOgLongReader : DataReaderWrapper
  {
       private enum IdNavnOgLongReaderEnum
        {
            Id,
            Verdi
        }


        public IdNavnOgLongReader(IDataReader reader)
            : base(reader, typeof(IdNavnOgLongReaderEnum))
        { }

       public string Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)IdNavnOgLongReaderEnum.Id]]);
            }
        }

       public long Verdi
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)IdNavnOgLongReaderEnum.Verdi]]);
            }
        }
        
       
    }
}
