/*
 * Reads calendar cycle rows from a wrapped data reader and returns the current row's calendar
 * number, cycle day number, time, summer-time value and two schema numbers. Each getter looks up
 * indexArray at its enum member's value and converts the column through DataHelper.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.Kalender
{
    public class KalSyklusReader : DataReaderWrapper
    {
        /// <summary>
        /// Positions follow declaration order, not property order: kal_syklus_dag_nummer is 1 and
        /// kal_syklus_tid is 2, even though their getters appear the other way round.
        /// </summary>
        private enum KalSyklusReaderEnum
        {
            kalender_nr,
            kal_syklus_dag_nummer,
            kal_syklus_tid,
            kal_syklus_sommertid,
            skjema_nr,
            skjema_nr_prod
        }

        public KalSyklusReader(IDataReader reader) : base(reader, typeof(KalSyklusReaderEnum))
        {
        }

        public int KalenderNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[KalSyklusReaderEnum.kalender_nr.GetHashCode()]]); }
        }

        public DateTime KalSyklusTid
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[KalSyklusReaderEnum.kal_syklus_tid.GetHashCode()]]);
            }
        }

        public int KalSyklusDagNummer
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[KalSyklusReaderEnum.kal_syklus_dag_nummer.GetHashCode()]]);
            }
        }

        /// <summary>
        /// Summer time comes back as an int, through the same conversion as the number columns.
        /// </summary>
        public int KalSyklusSommertid
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[KalSyklusReaderEnum.kal_syklus_sommertid.GetHashCode()]]);
            }
        }

        public int SkjemaNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[KalSyklusReaderEnum.skjema_nr.GetHashCode()]]);
            }
        }

        public int SkjemaNrProd
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[KalSyklusReaderEnum.skjema_nr_prod.GetHashCode()]]);
            }
        }
    }
}
