/*
 * Reads a date row from the wrapped IDataReader: the date, its year, month, week, weekday and day
 * numbers, a hell_type value and a date name. Each getter maps its enum member's ordinal to an
 * indexArray position and converts the reader value through DataHelper. The date becomes a
 * DateTime, the six numbers become ints and the name becomes a string.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class YearCalendarCargoReader : SupportLibrary.Data.DataReaderWrapper
    {
        public YearCalendarCargoReader(System.Data.IDataReader reader) :
                base(reader, typeof(YearCalendarCargoReaderEnum))
        {

        }

        /// <summary>
        /// Ordinals run from dato at 0 to dato_navn at 7 in declaration order. The getters depend
        /// on that order, so a member inserted before the end moves every later position.
        /// </summary>
        private enum YearCalendarCargoReaderEnum
        {
            dato,
            aar_nr,
            mnd_nr,
            uke_nr,
            ukedag_nr,
            dag_nr,
            hell_type,
            dato_navn
        }


        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[YearCalendarCargoReaderEnum.dato.GetHashCode()]]); }
        }

        public int AarNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[YearCalendarCargoReaderEnum.aar_nr.GetHashCode()]]); }
        }

        public int MndNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[YearCalendarCargoReaderEnum.mnd_nr.GetHashCode()]]); }
        }

        public int UkeNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[YearCalendarCargoReaderEnum.uke_nr.GetHashCode()]]); }
        }

        public int UkedagNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[YearCalendarCargoReaderEnum.ukedag_nr.GetHashCode()]]); }
        }

        public int DagNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[YearCalendarCargoReaderEnum.dag_nr.GetHashCode()]]); }
        }

        public int HellType
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[YearCalendarCargoReaderEnum.hell_type.GetHashCode()]]); }
        }

        public string DatoNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[YearCalendarCargoReaderEnum.dato_navn.GetHashCode()]]); }
        }
    }
}
