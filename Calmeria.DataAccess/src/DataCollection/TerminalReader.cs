/*
 * Exposes one terminal row from an IDataReader as typed properties, through the column index table
 * that the DataReaderWrapper base builds from ReaderEnum.
 */
using System;
using System.Data;
using SupportLibrary.Data;


namespace Calmeria.DataAccess.DataCollection
{
    /// <summary>
    /// <see cref="DataReaderWrapper"/> implementation for reading terminals from database
    /// </summary>
    class TerminalReader : DataReaderWrapper
    {
        /// <summary>
        /// Each member's numeric value selects its slot in indexArray, so the members must keep
        /// this order.
        /// </summary>
        private enum ReaderEnum
        {
            terminal_adresse,
            terminal_plassering,
            terminal_type,
            terminal_aktiv,
            terminal_rele_status,
            terminal_til_reparasjon,
            stream_nr,
            kompatibel_modus
        }
        /// <summary>
        /// Initializes a new instance from <see cref="IDataReader"/>
        /// </summary>
        /// <param name="reader">reader to get data</param>
        public TerminalReader(IDataReader reader) :
            base(reader, typeof(ReaderEnum))
        {
        }
        public string Address
        {
            // Address, Position and Type read NULL as an empty string.
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.terminal_adresse]]); }
        }
        public string Position
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.terminal_plassering]]); }
        }
        public string Type
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.terminal_type]]); }
        }
        public bool Active
        {
            // Unlike the text and number columns, the bool columns get no null conversion, so a
            // NULL here makes Convert.ToBoolean throw InvalidCastException.
            get { return Convert.ToBoolean(dataReader[indexArray[(int)ReaderEnum.terminal_aktiv]]); }
        }
        public bool OfflineForRepairs
        {
            get { return Convert.ToBoolean(dataReader[indexArray[(int)ReaderEnum.terminal_til_reparasjon]]); }
        }
        public int StreamNumber
        {
            // Goes through Null2IntMin, unlike the bool columns, which are read without a null
            // conversion.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.stream_nr]]); }
        }
        public bool IsCompatibleMode
        {
            get { return Convert.ToBoolean(dataReader[indexArray[(int)ReaderEnum.kompatibel_modus]]); }
        }
    }
}
