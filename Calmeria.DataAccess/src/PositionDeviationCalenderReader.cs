/*
 * Reads per-date calendar deviations for a position: the date, two scheme ids and an origin code.
 * The origin code is turned into ComingFromTypeEnum. Each getter converts one column of the
 * wrapped reader's current row, located through the inherited indexArray.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo;


namespace Calmeria.DataAccess
{
    public class PositionDeviationCalenderReader : DataReaderWrapper
    {
        private enum PositionDeviationCalenderReaderEnum
        {
            ansatt_nr,
            dato,
            pskjema,
            mskjema,
            coming_from
        }

        public PositionDeviationCalenderReader(IDataReader reader) : base(reader, typeof(PositionDeviationCalenderReaderEnum)) { }

        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)PositionDeviationCalenderReaderEnum.ansatt_nr]]);
            }
        }
        public int MSchemeId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)PositionDeviationCalenderReaderEnum.mskjema]]);
            }
        }
        public int PSchemeId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)PositionDeviationCalenderReaderEnum.pskjema]]);
            }
        }

        /// <summary>
        /// The code treats Int32.MinValue from Null2IntMin as the no-value marker and replaces it
        /// with 0. In that case the result is the ComingFromTypeEnum member whose value is 0.
        /// Enum.ToObject does not check that c names a defined member, so a stored 7 with no
        /// matching member still comes back as (ComingFromTypeEnum)7.
        /// </summary>
        public ComingFromTypeEnum ComingFrom
        {
            get
            {
                int c = DataHelper.Null2IntMin(dataReader[indexArray[(int)PositionDeviationCalenderReaderEnum.coming_from]]);
                if (c == Int32.MinValue)
                    c = 0;
                return (ComingFromTypeEnum)Enum.ToObject(typeof(ComingFromTypeEnum), c);
            }
        }
        /// <summary>
        /// The date is converted with Null2EmptyDateTime, like the other date getters in these
        /// readers.
        /// </summary>
        public System.DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PositionDeviationCalenderReaderEnum.dato]]);
            }
        }
    }
}
