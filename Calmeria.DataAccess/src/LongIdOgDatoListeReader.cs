/*
 * Reads the current IDataReader row as a long Id and a DateTime Dato. Each getter looks up its
 * column via indexArray at its enum member's ordinal, and DataHelper converts the raw value
 * instead of a direct cast.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess
{
  public class LongIdOgDatoListeReader : DataReaderWrapper
  {
       private enum LongIdOgDatoReaderEnum
        {
            id,
            dato
        }


        public LongIdOgDatoListeReader(IDataReader reader)
            : base(reader, typeof(LongIdOgDatoReaderEnum))
        { }

       public long Id
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)LongIdOgDatoReaderEnum.id]]);
            }
        }

       public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)LongIdOgDatoReaderEnum.dato]]);
            }
        }
    }
}
