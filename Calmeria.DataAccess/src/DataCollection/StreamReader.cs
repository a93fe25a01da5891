using System;
using System.Data;
using SupportLibrary.Data;


namespace Calmeria.DataAccess.DataCollection
{
    /// <summary>
    /// <see cref="DataReaderWrapper"/> implementation for reading stream status from db
    /// </summary>
    internal class StreamReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order must match the order of the stream status columns, because each property
        /// reads indexArray at its member's position.
        /// </summary>
        private enum ReaderEnum
        {
            StreamNumber,
            Status,
            Updated,
            BookingsSinceStreamStart,
            AvgBookingTimeMS,
            MaxbookingTimeMS
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamReader"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public StreamReader(IDataReader reader) : base(reader, typeof(ReaderEnum))
        {
        }

        /// <summary>
        /// Gets the stream number.
        /// </summary>
        /// <value>
        /// The stream number.
        /// </value>
        public int StreamNumber
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) ReaderEnum.StreamNumber]]); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning
        {
            // The Status column is read through Int2bool to give the running flag, so this is not
            // a parse of a status name.
            get { return DataHelper.Int2bool(dataReader[indexArray[(int) ReaderEnum.Status]]); }
        }

        /// <summary>
        /// Gets the updated.
        /// </summary>
        /// <value>
        /// The updated.
        /// </value>
        public DateTime Updated
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) ReaderEnum.Updated]]); }
        }

        /// <summary>
        /// Gets the bookings since stream start.
        /// </summary>
        /// <value>
        /// The bookings since stream start.
        /// </value>
        public int BookingsSinceStreamStart
        {
            get
            {
                // A NULL count gives the int minimum sentinel, not zero.
                return DataHelper.Null2IntMin(
                    dataReader[indexArray[(int) ReaderEnum.BookingsSinceStreamStart]]);
            }
        }

        /// <summary>
        /// Gets the average booking time MS.
        /// </summary>
        /// <value>
        /// The average booking time MS.
        /// </value>
        public double AvgBookinTimeMS
        {
            get
            {
                // A NULL average gives the library's double minimum sentinel, so a stream with no
                // bookings must be checked for it before the value is shown.
                return DataHelper.Null2doubleMin(
                    dataReader[indexArray[(int) ReaderEnum.AvgBookingTimeMS]]);
            }
        }

        /// <summary>
        /// Gets the maximum booking time MS.
        /// </summary>
        /// <value>
        /// The maximum booking time MS.
        /// </value>
        public double MaxBookingTimeMS
        {
            get
            {
                return DataHelper.Null2doubleMin(
                    dataReader[indexArray[(int) ReaderEnum.MaxbookingTimeMS]]);
            }
        }
    }
}
