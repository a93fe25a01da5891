/*
 * Reads the current IDataReader row as a long Id and a string Navn. The enum ordinals select which
 * indexArray slot each getter reads, and DataHelper converts the raw value rather than casting it.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
  public class LongIdOgNavnReader : DataReaderWrapper
  {
       private enum LongIdOgNavnReaderEnum
        {
            Id,
            Navn
        }


        public LongIdOgNavnReader(IDataReader reader)
            : base(reader, typeof(LongIdOgNavnReaderEnum))
        { }

       public long Id
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)LongIdOgNavnReaderEnum.Id]]);
            }
        }

       public string Navn
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)LongIdOgNavnReaderEnum.Navn]]);
            }
        }
        
       
    }
}
