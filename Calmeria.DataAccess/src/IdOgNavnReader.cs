/*
 * Reads the current IDataReader row as an int Id and a string Navn. The enum ordinals select the
 * indexArray slots, and DataHelper converts each raw column value rather than casting it.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
   public class IdOgNavnReader : DataReaderWrapper
   {
       private enum IdOgNavnReaderEnum
       {
           Id,
           Navn
       }

       public IdOgNavnReader(IDataReader reader)
            : base(reader, typeof(IdOgNavnReaderEnum))
       { }

       public int Id
       {
           get
           {
               return DataHelper.Null2IntMin(dataReader[indexArray[(int)IdOgNavnReaderEnum.Id]]);
           }
       }

       public string Navn
       {
           get
           {
               return DataHelper.Null2EmptyString(dataReader[indexArray[(int)IdOgNavnReaderEnum.Navn]]);
           }
       }
   }
}
