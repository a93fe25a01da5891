/*
 * Uses the same two-column layout as the int-keyed relation reader, except that ID stays a string,
 * so both properties go through DataHelper.Null2EmptyString.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    internal class GeneriskOppsettRelasjonsStringReader : DataReaderWrapper
    {
        public GeneriskOppsettRelasjonsStringReader(IDataReader reader) : base(reader, typeof(ReaderEnum))
        {
        }

        public string ID
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.ID.GetHashCode()]]); }
        }

        public string Verdi
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.Verdi.GetHashCode()]]); }
        }

        /// <summary>
        /// Member order fixes the indexArray slot each getter reads: ID 0, Verdi 1.
        /// </summary>
        enum ReaderEnum
        {
            ID,
            Verdi,
        }
    }
}
