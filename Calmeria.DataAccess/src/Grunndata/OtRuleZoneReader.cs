/*
 * Reads one OT rule zone row from an IDataReader, with ids as long, a start time as DateTime and
 * three int values. DataReaderWrapper resolves the columns, and each getter looks up its enum
 * member's ordinal in indexArray and converts the current row's value when called.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
    public class OtRuleZoneReader : DataReaderWrapper
    {
        public OtRuleZoneReader(IDataReader reader)
            : base(reader, typeof(OtRuleZoneReaderEnum))
        {

        }

        public long OtRegelSonerId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)OtRuleZoneReaderEnum.ot_regel_soner_id]]); }
        }
        public long OtDagtypeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)OtRuleZoneReaderEnum.ot_dagtype_id]]); }
        }
        /// <summary>
        /// FraKlokke is the only DateTime here and goes through Null2EmptyDateTime, the same
        /// conversion MinMaksReader uses for its limits.
        /// </summary>
        public DateTime FraKlokke
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)OtRuleZoneReaderEnum.fra_klokke]]); }
        }
        public int DagNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OtRuleZoneReaderEnum.dag_nr]]); }
        }
        public int BerTidsTypeNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OtRuleZoneReaderEnum.ber_tids_type_nr]]); }
        }
        public int KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OtRuleZoneReaderEnum.kategori_nr]]); }
        }

        #region Private enums
        enum OtRuleZoneReaderEnum
        {
            ot_regel_soner_id,
            ot_dagtype_id,
            fra_klokke,
            dag_nr,
            ber_tids_type_nr,
            kategori_nr
        }
        #endregion
    }
}
