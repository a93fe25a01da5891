/*
 * Reads the current IDataReader row as a string Id and an int Verdi. The enum ordinals pick the
 * indexArray slot each getter reads, and DataHelper converts the raw value instead of a direct
 * cast.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
  public class IdNavnOgIntReader : DataReaderWrapper
  {
       private enum IdNavnOgIntReaderEnum
        {
            Id,
            Verdi
        }


        public IdNavnOgIntReader(IDataReader reader)
            : base(reader, typeof(IdNavnOgIntReaderEnum))
        { }

       public string Id
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)IdNavnOgIntReaderEnum.Id]]);
            }
        }

       public int Verdi
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)IdNavnOgIntReaderEnum.Verdi]]);
            }
        }
        
       
    }
}
