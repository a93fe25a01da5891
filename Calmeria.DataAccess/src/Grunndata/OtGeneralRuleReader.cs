/*
 * Reads a general OT rule row from an IDataReader. It gives the rule's own id, the OT day type id
 * it belongs to, one flag per day and a min/maks rule number. DataReaderWrapper resolves the
 * columns by the nested enum's ordinals in indexArray, and each getter converts the current row's
 * value every time it is called.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
    public class OtGeneralRuleReader : DataReaderWrapper
    {
        public OtGeneralRuleReader(IDataReader reader)
            : base(reader, typeof(OtGeneralRuleReaderEnum))
        {

        }

        public long OtRegelGenerellId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.ot_regel_generell_id]]); }
        }
        /// <summary>
        /// Returned as long, the same type as OtDayTypeReader.OtDagtypeId, so values from the two
        /// readers can be compared without conversion.
        /// </summary>
        public long OtDagtypeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.ot_dagtype_id]]); }
        }
        /// <summary>
        /// The seven day flags, Mandag through Sondag, each go through DataHelper.Int2bool, so
        /// callers get a bool instead of the raw column value.
        /// </summary>
        public bool Mandag
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.mandag]]); }
        }
        public bool Tirsdag
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.tirsdag]]); }
        }
        public bool Onsdag
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.onsdag]]); }
        }
        public bool Torsdag
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.torsdag]]); }
        }
        public bool Fredag
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.fredag]]); }
        }
        public bool Lordag
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.lordag]]); }
        }
        public bool Sondag
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.sondag]]); }
        }
        /// <summary>
        /// MinMaksRegelNr is the only int column in this reader.
        /// </summary>
        public int MinMaksRegelNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OtGeneralRuleReaderEnum.min_maks_regel_nr]]); }
        }


        #region Private enums
        enum OtGeneralRuleReaderEnum
        {
            ot_regel_generell_id,
            ot_dagtype_id,
            mandag,
            tirsdag,
            onsdag,
            torsdag,
            fredag,
            lordag,
            sondag,
            min_maks_regel_nr
        }
        #endregion

    }
}
