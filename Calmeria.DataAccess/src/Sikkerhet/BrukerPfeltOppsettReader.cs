/*
 * Wraps a data reader so each row's two columns come back as string properties, each passed
 * through DataHelper.Null2EmptyString after lookup in indexArray by the matching ReaderEnum value.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Sikkerhet
{
    public class BrukerPfeltOppsettReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order sets the slots: Pfeltid is 0 and Pfilter is 1, used as indexArray
        /// positions, so reordering members changes which column each property reads.
        /// </summary>
        enum ReaderEnum
        {
            Pfeltid,
            Pfilter
        }

        public BrukerPfeltOppsettReader(IDataReader reader) : 
            base(
                reader, 
                typeof(ReaderEnum)
            )  
        {
        }

        public string Pfeltid
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.Pfeltid.GetHashCode()]]); }
        }

        public string Pfilter
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.Pfilter.GetHashCode()]]); }
        }
    }

}
