/*
 * Reads a year number as int and a year name as string from the wrapped reader's current row. The
 * ordinals aar_nr 0 and aar_navn 1 are the indexArray positions passed to the reader.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class YearCargoReader : SupportLibrary.Data.DataReaderWrapper
    {
        public YearCargoReader(System.Data.IDataReader reader) :
                base(reader, typeof(YearCargoReaderEnum))
        {

        }

        private enum YearCargoReaderEnum
        {
            aar_nr,
            aar_navn
        }

        public int AarNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[YearCargoReaderEnum.aar_nr.GetHashCode()]]); }
        }

        public string AarNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[YearCargoReaderEnum.aar_navn.GetHashCode()]]); }
        }
    }
}
