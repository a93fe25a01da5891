/*
 * Exposes the current row of the joined mps and jobb query as typed properties, the same way
 * MpsReader does, plus a jobb_status column and five pfelt columns read as strings. The enum type
 * goes to the DataReaderWrapper base. Each getter turns its enum ordinal into a column position
 * through the inherited indexArray, then converts the raw value with DataHelper.
 * ListAllUntransferredMpsEntriesWithPfields creates one instance per result set and copies its
 * properties into MpsCargoWithPfields after every Read.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Mps
{
    public class MpsReaderWithPfields : DataReaderWrapper
    {
        /// <summary>
        /// The first seventeen members repeat MpsReader's columns. jobb_status and pfelt1_nr to
        /// pfelt5_nr follow them in the order ListAllUntransferredMpsEntriesWithPfields selects
        /// them, and each getter finds its column through its member's ordinal.
        /// </summary>
        private enum MpsReaderWithPfieldsEnum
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
            position_correlation_id,
            jobb_status,
            pfelt1_nr,
            pfelt2_nr,
            pfelt3_nr,
            pfelt4_nr,
            pfelt5_nr
        }

        /// <summary>
        /// Hands the reader and the enum type to DataReaderWrapper; the caller keeps ownership of
        /// the reader and closes it.
        /// </summary>
        public MpsReaderWithPfields(IDataReader Reader)
            : base(Reader, typeof(MpsReaderWithPfieldsEnum))
        {
        }

        public long SequenceId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_sekvensnummer]]); }
        }

        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_ansatt_nr]]); }
        }

        public DateTime Date
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_dato]]); }
        }

        public int Category
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_kategori]]); }
        }

        public long JobId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_jobb_nr]]); }
        }

        public DateTime Started
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_jobb_startet]]); }
        }

        public DateTime Ended
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_jobb_sluttet]]); }
        }

        public double Result
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_jobb_resultat]]); }
        }

        public double Quantity
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_jobb_antall]]); }
        }

        public double Defects
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_jobb_vrak]]); }
        }

        public int Status
        {
            // Status reads jobb_status, not mps_jobb_status as MpsReader does, so the two readers
            // can report different Status values for the same mps row.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.jobb_status]]); }
        }

        public bool Transferred
        {
            // Rows reaching this reader come from a query filtered on mps_overfort = 0.
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_overfort]]); }
        }

        public DateTime Created
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_opprettet]]); }
        }

        public bool NegativeSent
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.mps_minus_sendt]]); }
        }

        /// <summary>
        /// Each pfelt column goes through Null2EmptyString and is copied into PField1 to PField5 of
        /// MpsCargoWithPfields; these five getters differ only in the enum member they use.
        /// </summary>
        public string Pfield1 { 
            get {return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.pfelt1_nr]]); }
        }

        public string Pfield2
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.pfelt2_nr]]); }
        }

        public string Pfield3
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.pfelt3_nr]]); }
        }

        public string Pfield4
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.pfelt4_nr]]); }
        }

        public string Pfield5
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.pfelt5_nr]]); }
        }

        /// <summary>
        /// The external identifiers use the same columns and conversions as in MpsReader.
        /// </summary>
        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.external_employee_id]]); }
        }

        public string ExternalPositionId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.external_position_id]]); }
        }

        public string CorrelationId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MpsReaderWithPfieldsEnum.position_correlation_id]]); }
        }
    }
}
