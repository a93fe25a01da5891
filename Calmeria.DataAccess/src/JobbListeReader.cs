/*
 * Exposes the job number and name of the wrapped reader's current row through a two-member enum.
 * Its ordinals, Jobb_Nr 0 and Jobb_Navn 1, select the indexArray entries that the getters pass to
 * the reader.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class JobbListeReader : SupportLibrary.Data.DataReaderWrapper
    {
        public JobbListeReader(System.Data.IDataReader reader) :
                base(reader, typeof(JobbListeReaderEnum))
        {

        }

        private enum JobbListeReaderEnum
        {
            Jobb_Nr,
            Jobb_Navn
        }

        public long JobbNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[JobbListeReaderEnum.Jobb_Nr.GetHashCode()]]); }
        }

        public string JobbNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbListeReaderEnum.Jobb_Navn.GetHashCode()]]); }
        }
    }
}
