/*
 * Wraps an IDataReader so the current row's job number and name, plus five pairs of number and
 * name fields, can be read as typed properties. The private enum type is handed to the
 * DataReaderWrapper base. Each getter takes its member's ordinal, looks up indexArray at that
 * position, passes the result to the reader's indexer and converts the value with a DataHelper
 * method. Values come from whichever row the wrapped reader is on, so the reader must be advanced
 * before any getter is called.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
    public class JobbAndPFeltDetailReader : SupportLibrary.Data.DataReaderWrapper
    {
        public JobbAndPFeltDetailReader(System.Data.IDataReader reader) :
                base(reader, typeof(JobbAndPFeltDetailReaderEnum))
        {

        }

        /// <summary>
        /// Declaration order fixes the ordinals 0 to 11 that the getters use as indexArray
        /// positions: Jobb_Nr is 0 and pfelt5_navn is 11. Inserting a member shifts every later
        /// one.
        /// </summary>
        private enum JobbAndPFeltDetailReaderEnum
        {
            Jobb_Nr,
            Jobb_Navn,

            pfelt1_nr,
            pfelt1_navn,

            pfelt2_nr,
            pfelt2_navn,

            pfelt3_nr,
            pfelt3_navn,

            pfelt4_nr,
            pfelt4_navn,

            pfelt5_nr,
            pfelt5_navn,
        }


        public long JobbNr
        {
            // GetHashCode on an int-based enum returns its underlying value, here 0, so this reads
            // indexArray[0]. Unlike the pfelt numbers, which are read as strings, the job number
            // is converted to long.
            get { return DataHelper.Null2LongMin(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.Jobb_Nr.GetHashCode()]]); }
        }

        public string JobbNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.Jobb_Navn.GetHashCode()]]); }
        }

        public string PFelt1Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt1_nr.GetHashCode()]]); }
        }

        public string PFelt1Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt1_navn.GetHashCode()]]); }
        }

        public string PFelt2Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt2_nr.GetHashCode()]]); }
        }

        public string PFelt2Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt2_navn.GetHashCode()]]); }
        }

        public string PFelt3Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt3_nr.GetHashCode()]]); }
        }

        public string PFelt3Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt3_navn.GetHashCode()]]); }
        }

        public string PFelt4Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt4_nr.GetHashCode()]]); }
        }

        public string PFelt4Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt4_navn.GetHashCode()]]); }
        }

        public string PFelt5Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt5_nr.GetHashCode()]]); }
        }

        public string PFelt5Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[JobbAndPFeltDetailReaderEnum.pfelt5_navn.GetHashCode()]]); }
        }
    }
}
