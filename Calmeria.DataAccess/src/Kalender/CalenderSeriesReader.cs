/*
 * Exposes the current row of a wrapped IDataReader as typed calendar-series values. The
 * constructor hands the private enum to DataReaderWrapper, and each property finds its column
 * through indexArray, keyed by the enum member's integer value, before passing the raw value to a
 * DataHelper conversion.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Kalender
{
    #region Class CalenderSeriesReader

    public class CalenderSeriesReader: DataReaderWrapper
    {
        /// <summary>
        /// The base class receives this enum as a type. Each property indexes with its member's
        /// GetHashCode, which for an int-backed enum is the member's underlying value, 0 to 3 here.
        /// </summary>
        private enum CalenderSeriesReaderEnum
        {
            CalenderSeriesID,
            FromNr,
            ToNr,
            Description
        }

        public CalenderSeriesReader(IDataReader reader)
            : base(reader, typeof(CalenderSeriesReaderEnum))
        {
        }

        #region Properties
        public long CalenderSeriesID
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[CalenderSeriesReaderEnum.CalenderSeriesID.GetHashCode()]]);
            }
        }

        public int FromNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[CalenderSeriesReaderEnum.FromNr.GetHashCode()]]);
            }
        }

        public int ToNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[CalenderSeriesReaderEnum.ToNr.GetHashCode()]]);
            }
        }

        public string Description
        {
            get
            {
                return DataHelper.Null2EmptyString((dataReader[indexArray[CalenderSeriesReaderEnum.Description.GetHashCode()]]));
            }
        }

        #endregion
    }

    #endregion
}
