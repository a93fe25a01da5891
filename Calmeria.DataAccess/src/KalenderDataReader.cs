/*
 * Gives typed access to rows holding a Kalender number, two Skjema numbers, a date and a time.
 * Each value is read from the current record through the inherited indexArray and dataReader, then
 * converted by DataHelper. The private enum type passed to DataReaderWrapper supplies the
 * ordinals.
 */
#region Using
using System;
using System.Data;

using SupportLibrary.Data;
#endregion

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Summary description for KalenderDataReader.
    /// </summary>
    public class KalenderDataReader : DataReaderWrapper
    {
        #region Enums
        /// <summary>
        /// Ordinals 0 to 4 in declaration order. MSkjemaNr reads skjema_nr (3) and PSkjemaNr reads
        /// skjema_nr_prod (4).
        /// </summary>
        private enum KalenderDataReaderEnum
        {
            kalender_nr,
            dato,
            kalender_data_tid,
            skjema_nr,
            skjema_nr_prod
        }
        #endregion

        #region Constructor
        public KalenderDataReader(IDataReader reader)
            : base(reader, typeof(KalenderDataReaderEnum))
        { }
        #endregion

        #region Private methods/properties
        #endregion

        #region Public methods/properties
        public int KalenderNr
        {
            // Indexes with GetHashCode() instead of an int cast. For an int-backed enum this
            // returns the underlying value, so kalender_nr gives 0 and dato gives 1, the same
            // slots a cast would select.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[KalenderDataReaderEnum.kalender_nr.GetHashCode()]]); }
        }
        public int MSkjemaNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[KalenderDataReaderEnum.skjema_nr.GetHashCode()]]); }
        }
        public int PSkjemaNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[KalenderDataReaderEnum.skjema_nr_prod.GetHashCode()]]); }
        }
        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[KalenderDataReaderEnum.dato.GetHashCode()]]); }
        }
        public DateTime KalenderDataTid
        {
            // KalenderDataTid goes through the same helper as Dato. The second semicolon is an
            // empty statement and has no effect.
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[KalenderDataReaderEnum.kalender_data_tid.GetHashCode()]]); ; }
        }
        #endregion
    }
}
