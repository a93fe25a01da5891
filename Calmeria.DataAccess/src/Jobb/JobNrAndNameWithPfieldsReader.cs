/*
 * Wraps a data reader over job rows and exposes the job number, the name and five pfelt columns of
 * the current row as typed properties. The private enum is passed to the base constructor. Each
 * property looks up indexArray at its enum member's value and converts the raw column through
 * DataHelper.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Jobb
{
    public class JobNrAndNameWithPfieldsReader : DataReaderWrapper
    {
        /// <summary>
        /// Members take the values 0 to 6 in declaration order, and those values are the indexArray
        /// positions, so reordering members changes which slot each property reads.
        /// </summary>
        private enum JobNrAndNameWithPfieldsReaderEnum
        {
            jobb_nr,
            jobb_navn,
            pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr
        }

        public JobNrAndNameWithPfieldsReader(IDataReader reader) : base(reader, typeof(JobNrAndNameWithPfieldsReaderEnum))
        {
        }
        public long Nr => DataHelper.Null2LongMin(dataReader[indexArray[JobNrAndNameWithPfieldsReaderEnum.jobb_nr.GetHashCode()]]);
        public string Navn => DataHelper.Null2EmptyString(dataReader[indexArray[JobNrAndNameWithPfieldsReaderEnum.jobb_navn.GetHashCode()]]);
        public string Pfelt1 => DataHelper.Null2EmptyString(dataReader[indexArray[JobNrAndNameWithPfieldsReaderEnum.pfelt1_nr.GetHashCode()]]);
        public string Pfelt2 => DataHelper.Null2EmptyString(dataReader[indexArray[JobNrAndNameWithPfieldsReaderEnum.pfelt2_nr.GetHashCode()]]);
        public string Pfelt3 => DataHelper.Null2EmptyString(dataReader[indexArray[JobNrAndNameWithPfieldsReaderEnum.pfelt3_nr.GetHashCode()]]);
        public string Pfelt4 => DataHelper.Null2EmptyString(dataReader[indexArray[JobNrAndNameWithPfieldsReaderEnum.pfelt4_nr.GetHashCode()]]);
        public string Pfelt5 => DataHelper.Null2EmptyString(dataReader[indexArray[JobNrAndNameWithPfieldsReaderEnum.pfelt5_nr.GetHashCode()]]);
    }
}
