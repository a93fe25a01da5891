/*
 * Exposes the columns of the current row of a wrapped IDataReader as typed properties. The
 * constructor hands the reader and the private enum type to DataReaderWrapper. Each getter turns
 * an enum member into an int, reads indexArray at that slot, indexes the reader (cast to
 * IDataRecord) with the value found there, and passes the raw column value through a DataHelper
 * conversion. Getters read whichever row the reader currently sits on, so advancing the reader is
 * the caller's job.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Resultat
{
    /// <summary>
    ///  klasse for å lese oppfølgingssummering for en bruker
    /// </summary>
    public class OppfoelgingsResultatReader : DataReaderWrapper
    {
        /// <summary>
        /// Konstruktør
        /// </summary>
        /// <param name="reader">Inneholder resultatet fra sporringen</param>
        public OppfoelgingsResultatReader(IDataReader reader)
            : base(reader, typeof(OppfoelgingsResultatReaderEnum))
        {
        }

        #region felt
        public long JobbNr
        {
            get
            {
                // For an enum, GetHashCode gives the member's underlying value, so jobb_nr gives 0
                // and this reads indexArray[0].
                return DataHelper.Null2LongMin(
               ((IDataRecord)dataReader)[indexArray[OppfoelgingsResultatReaderEnum.jobb_nr.GetHashCode()]]);
            }
        }

        public string JobbNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(
               ((IDataRecord)dataReader)[indexArray[OppfoelgingsResultatReaderEnum.jobb_navn.GetHashCode()]]);
            }
        }

        public string AvdelingNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(
               ((IDataRecord)dataReader)[indexArray[OppfoelgingsResultatReaderEnum.avdeling_navn.GetHashCode()]]);
            }
        }

        public int AvdelingNR
        {
            get
            {
                // The department number goes through the int helper, while JobbNr and AnsattNr go
                // through the long helper.
                return DataHelper.Null2IntMin(
               ((IDataRecord)dataReader)[indexArray[OppfoelgingsResultatReaderEnum.avdeling_nr.GetHashCode()]]);
            }
        }

        public string AnsattNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(
               ((IDataRecord)dataReader)[indexArray[OppfoelgingsResultatReaderEnum.ansatt_navn.GetHashCode()]]);
            }
        }

        public long AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(
               ((IDataRecord)dataReader)[indexArray[OppfoelgingsResultatReaderEnum.ansatt_nr.GetHashCode()]]);
            }
        }

        public double SumTimer
        {
            get
            {
                // sum_timer is the seventh member, so GetHashCode() returns 6 and this getter
                // reads indexArray[6].
                return DataHelper.Null2doubleZero(
               ((IDataRecord)dataReader)[indexArray[OppfoelgingsResultatReaderEnum.sum_timer.GetHashCode()]]);

            }
        }

        public double SumOvertidTimer
        {
            get
            {
                // sum_overtidstimer is the last member, value 7, so this reads indexArray[7].
                return DataHelper.Null2doubleZero(
               ((IDataRecord)dataReader)[indexArray[OppfoelgingsResultatReaderEnum.sum_overtidstimer.GetHashCode()]]);

            }
        }
        #endregion

        #region enum

        /// <summary>
        /// Getters depend on member order, because each member's position is the indexArray slot it
        /// reads. Inserting or reordering members moves every later lookup to a different slot.
        /// </summary>
        private enum OppfoelgingsResultatReaderEnum
        {
            jobb_nr,
            jobb_navn,
            avdeling_navn,
            avdeling_nr,
            ansatt_navn,
            ansatt_nr,
            sum_timer,
            sum_overtidstimer
        }
        #endregion
    }
}
