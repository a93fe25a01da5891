/*
 * Wraps an IDataReader over mps rows and exposes each column of the current row as a typed
 * property. The enum type goes to the DataReaderWrapper base. Each getter takes its enum member's
 * ordinal, looks it up in the inherited indexArray, uses the result to index dataReader, and
 * passes the raw value through a DataHelper conversion. Getters read whichever row the underlying
 * reader is on, so MpsSqlDb calls Read before copying the properties.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Mps
{
    public class MpsReader : DataReaderWrapper
    {
        /// <summary>
        /// Member names are the mps column names that MpsSqlDb selects, in the same order as its
        /// SELECT lists; each getter finds its column through its member's ordinal.
        /// </summary>
        private enum MpsReaderEnum
        {
            mps_sekvensnummer,
            mps_ansatt_nr,
            mps_dato,
            mps_kategori,
            mps_jobb_nr,
            mps_jobb_startet,
            mps_jobb_sluttet,
            mps_jobb_resultat,
            mps_jobb_antall,
            mps_jobb_vrak,
            mps_jobb_status,
            mps_overfort,
            mps_opprettet,
            mps_minus_sendt,
            external_employee_id,
            external_position_id,
            position_correlation_id
        }

        /// <summary>
        /// Hands the reader and the enum type to DataReaderWrapper; the getters rely on the
        /// inherited indexArray holding an entry for each enum ordinal. MpsSqlDb, not this class,
        /// closes the reader.
        /// </summary>
        public MpsReader(IDataReader Reader)
            : base(Reader, typeof(MpsReaderEnum))
        {
        }

        public long SequenceId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MpsReaderEnum.mps_sekvensnummer]]); }
        }

        public long PositionId
        {
            // PositionId is read from mps_ansatt_nr, the same column InsertMpsEntry and
            // UpdateMpsEntry write it back to.
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MpsReaderEnum.mps_ansatt_nr]]); }
        }

        public DateTime Date
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MpsReaderEnum.mps_dato]]); }
        }

        public int Category
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MpsReaderEnum.mps_kategori]]); }
        }

        public long JobId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MpsReaderEnum.mps_jobb_nr]]); }
        }

        public DateTime Started
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MpsReaderEnum.mps_jobb_startet]]); }
        }

        public DateTime Ended
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MpsReaderEnum.mps_jobb_sluttet]]); }
        }

        public double Result
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)MpsReaderEnum.mps_jobb_resultat]]); }
        }

        public double Quantity
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)MpsReaderEnum.mps_jobb_antall]]); }
        }

        public double Defects
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)MpsReaderEnum.mps_jobb_vrak]]); }
        }

        public int Status
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MpsReaderEnum.mps_jobb_status]]); }
        }

        public bool Transferred
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)MpsReaderEnum.mps_overfort]]); }
        }

        public DateTime Created
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MpsReaderEnum.mps_opprettet]]); }
        }

        public bool NegativeSent
        {
            // InsertMpsEntry stores a false NegativeSent as NULL, so for such rows Int2bool
            // receives the reader's DBNull value rather than a number.
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)MpsReaderEnum.mps_minus_sendt]]); }
        }

        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MpsReaderEnum.external_employee_id]]); }
        }

        public string ExternalPositionId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderEnum.external_position_id]]); }
        }

        public string CorrelationId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderEnum.position_correlation_id]]); }
        }
    }
}
