/*
 * Reads id/value pair rows, passing the id through DataHelper.Null2IntMin to get an int and the
 * value through Null2EmptyString.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    internal class GeneriskOppsettRelasjonsReader : DataReaderWrapper
    {
        public GeneriskOppsettRelasjonsReader(IDataReader reader) : base(reader, typeof(ReaderEnum))
        {
        }

        public int ID
        {
            get { return ((DataHelper.Null2IntMin(dataReader[indexArray[ReaderEnum.ID.GetHashCode()]]))); }
        }

        public string Verdi
        {
            get { return (DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.Verdi.GetHashCode()]])); }
        }

        /// <summary>
        /// ID reads indexArray slot 0 and Verdi reads slot 1.
        /// </summary>
        enum ReaderEnum
        {
            ID,
            Verdi,
        }
    }
}
