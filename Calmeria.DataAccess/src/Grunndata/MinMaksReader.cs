/*
 * Reads one min/maks rule row from an IDataReader through DataReaderWrapper, using the nested
 * enum's ordinals as positions in indexArray to pick each column. Besides the number and name, it
 * returns paired min and maks values for norm and for OT levels 1 to 4 as DateTime, plus several
 * int settings. Every getter reads the current row of the wrapped reader again on each call.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
    public class MinMaksReader : DataReaderWrapper
    {
        public MinMaksReader(IDataReader reader)
            : base(reader, typeof(MinMaksReaderEnum))
        {

        }

        public int MinMaksNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MinMaksReaderEnum.min_maks_nr]]); }
        }
        public string MinMaksNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MinMaksReaderEnum.min_maks_navn]]); }
        }
        /// <summary>
        /// MinBrukArbLengde and MaksBrukArbLengde form a min/maks pair stored as int, not as
        /// DateTime like the limits that follow.
        /// </summary>
        public int MinBrukArbLengde
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MinMaksReaderEnum.min_bruk_arb_lengde]]); }
        }
        public int MaksBrukArbLengde
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MinMaksReaderEnum.maks_bruk_arb_lengde]]); }
        }
        /// <summary>
        /// The limits from here through MinOtGrense are DateTime values converted with
        /// Null2EmptyDateTime. They come in min/maks pairs, first for norm and then for OT levels 1
        /// to 4, and MinOtGrense has no maks partner.
        /// </summary>
        public DateTime MinNorm
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.min_norm]]); }
        }
        public DateTime MaksNorm
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.maks_norm]]); }
        }
        public DateTime MinOt1
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.min_ot1]]); }
        }
        public DateTime MaksOt1
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.maks_ot1]]); }
        }
        public DateTime MinOt2
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.min_ot2]]); }
        }
        public DateTime MaksOt2
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.maks_ot2]]); }
        }
        public DateTime MinOt3
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.min_ot3]]); }
        }
        public DateTime MaksOt3
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.maks_ot3]]); }
        }
        public DateTime MinOt4
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.min_ot4]]); }
        }
        public DateTime MaksOt4
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.maks_ot4]]); }
        }
        public DateTime MinOtGrense
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)MinMaksReaderEnum.min_ot_grense]]); }
        }
        /// <summary>
        /// From here on the getters go back to int values converted with Null2IntMin.
        /// </summary>
        public int MinOtTilKat
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MinMaksReaderEnum.min_ot_til_kat]]); }
        }
        public int ForArbtid
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MinMaksReaderEnum.for_arbtid]]); }
        }
        public int EtterArbtid
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MinMaksReaderEnum.etter_arbtid]]); }
        }
        public int NormOverTil
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)MinMaksReaderEnum.norm_over_til]]); }
        }


        #region Private enums
        /// <summary>
        /// There is one member per property, listed in the same order as the getters above. Adding
        /// a column means adding both a member here and a getter that looks it up by that member.
        /// </summary>
        enum MinMaksReaderEnum
        {
            min_maks_nr,
            min_maks_navn,
            min_bruk_arb_lengde,
            maks_bruk_arb_lengde,
            min_norm,
            maks_norm,
            min_ot1,
            maks_ot1,
            min_ot2,
            maks_ot2,
            min_ot3,
            maks_ot3,
            min_ot4,
            maks_ot4,
            min_ot_grense,
            min_ot_til_kat,
            for_arbtid,
            etter_arbtid,
            norm_over_til
        }
        #endregion
    }
}
