/*
 * Reads rows linking a position to a calendar, with the date the link applies from and the
 * calendar's name. Each getter converts one column of the wrapped reader's current row.
 */
using System.Data;
using SupportLibrary.Data;


namespace Calmeria.DataAccess
{
    public class PositionCalenderReader : DataReaderWrapper
    {
        /// <summary>
        /// The member ansatt_nr is the column exposed as PositionId, read as a long.
        /// </summary>
        private enum PositionCalenderReaderEnum
        {
            ansatt_nr,
            kalender_nr,
            ansatt_kalender_fra_dato,
            kalender_navn
        }

        public PositionCalenderReader(IDataReader reader) : base(reader, typeof(PositionCalenderReaderEnum)) { }

        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)PositionCalenderReaderEnum.ansatt_nr]]);
            }
        }
        public System.DateTime CalenderFromDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PositionCalenderReaderEnum.ansatt_kalender_fra_dato]]);
            }
        }
        public int CalenderId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)PositionCalenderReaderEnum.kalender_nr]]);
            }
        }

        /// <summary>
        /// The name is converted with Null2EmptyString, whereas the other getters use numeric or
        /// date helpers.
        /// </summary>
        public string CalenderName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionCalenderReaderEnum.kalender_navn]]);
            }
        }
    }
}
