/*
 * Exposes one outgoing command row for a terminal (sequence number, address, creation time, text
 * line) as typed properties over an IDataReader.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.DataCollection
{
    /// <summary>
    /// <see cref="DataReaderWrapper"/> implementation for reading outgoing terminal commands from database
    /// </summary>
    class UtDataCommandReader : DataReaderWrapper
    {
        /// <summary>
        /// The base class maps these names through indexArray, so member order decides which slot
        /// each property reads.
        /// </summary>
        private enum ReaderEnum
        {
           
            utdata_sekvensnummer,
            terminal_adresse,
            utdata_opprettet,
            utdata_linje
        }
        /// <summary>
        /// Initializes a new instance from <see cref="IDataReader"/>
        /// </summary>
        /// <param name="reader">reader to get data</param>
        public UtDataCommandReader(IDataReader reader) :
            base(reader, typeof(ReaderEnum))
        {
        }

        public Int64 SequenceNumber
        {
            // Convert.ToInt64 has no null conversion, so a NULL sequence number throws
            // InvalidCastException, while the other columns map NULL to empty values.
            get { return Convert.ToInt64(dataReader[indexArray[(int)ReaderEnum.utdata_sekvensnummer]]); }
        }
        public string TerminalAddress
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.terminal_adresse]]); }
        }
        public DateTime Created
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ReaderEnum.utdata_opprettet]]); }
        }
        public string Data
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.utdata_linje]]); }
        }
        
    }
}
