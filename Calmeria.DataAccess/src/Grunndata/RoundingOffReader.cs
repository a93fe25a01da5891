/*
 * Maps one row of a rounding-setup result set to typed properties by wrapping an IDataReader. The
 * private enum lists the columns the wrapper knows; its type is passed to DataReaderWrapper, and
 * each property reads the current row of the wrapped reader at indexArray[member value], since an
 * int-based enum's GetHashCode returns its underlying value. Integer columns go through
 * Null2IntMin, the same conversion whose int.MinValue result PeriodSqlDb checks for, text through
 * Null2EmptyString and the stamp and limit columns through Null2EmptyDateTime, so properties give
 * these converted values instead of null. The caller advances the wrapped reader; properties only
 * read the row it is on.
 */
using System;
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{

    public class RoundingOffReader : DataReaderWrapper
    {
        /// <summary>
        /// Member positions run from 0 for ber_avr_nr to 18 for resultat_metode and are used as
        /// indexes into indexArray, so reordering members changes which slot each property reads.
        /// </summary>
        private enum RoundingOffReaderEnum
        {
            ber_avr_nr,
            ber_avr_navn,
            ber_avr_stemp,
            ber_avr_stemp_grense,
            ber_avr_generell,
            ber_avr_generell_grense,
            ber_avr_overtid,
            ber_avr_overtid_grense,
            ber_avr_tillegg,
            ber_avr_tillegg_grense,
            med_rest,
            mertid_overtil,
            ot1_overtil,
            ot2_overtil,
            ot3_overtil,
            ot4_overtil,
            mertid_separat,
            avrunding_metode,
            resultat_metode
        }

        /// <summary>
        /// The wrapper reads from the reader passed in and does not open it; closing it stays with
        /// whoever created it.
        /// </summary>
        public RoundingOffReader(IDataReader reader) : base(reader, typeof(RoundingOffReaderEnum)) { }

        public int BerAvrNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_nr.GetHashCode()]]); } }
        public string BerAvrNavn { get { return DataHelper.Null2EmptyString(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_navn.GetHashCode()]]); } }
        /// <summary>
        /// The eight ber_avr_* stamp and limit columns are all read as DateTime values, in pairs of
        /// a value and its _grense column.
        /// </summary>
        public DateTime BerAvrStemp { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_stemp.GetHashCode()]]); } }
        public DateTime BerAvrStempGrense { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_stemp_grense.GetHashCode()]]); } }
        public DateTime BerAvrGenerell { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_generell.GetHashCode()]]); } }
        public DateTime BerAvrGenerellGrense { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_generell_grense.GetHashCode()]]); } }
        public DateTime BerAvrOvertid { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_overtid.GetHashCode()]]); } }
        public DateTime BerAvrOvertidGrense { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_overtid_grense.GetHashCode()]]); } }
        public DateTime BerAvrTillegg { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_tillegg.GetHashCode()]]); } }
        public DateTime BerAvrTilleggGrense { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[RoundingOffReaderEnum.ber_avr_tillegg_grense.GetHashCode()]]); } }
        /// <summary>
        /// From here on the columns are integers; a NULL column comes back as whatever Null2IntMin
        /// gives for it, not as 0.
        /// </summary>
        public int MedRest { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.med_rest.GetHashCode()]]); } }
        public int MertidOvertil { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.mertid_overtil.GetHashCode()]]); } }
        public int Ot1Overtil { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.ot1_overtil.GetHashCode()]]); } }
        public int Ot2Overtil { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.ot2_overtil.GetHashCode()]]); } }
        public int Ot3Overtil { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.ot3_overtil.GetHashCode()]]); } }
        public int Ot4Overtil { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.ot4_overtil.GetHashCode()]]); } }
        public int MertidSeparat { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.mertid_separat.GetHashCode()]]); } }
        public int AvrundingMetode { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.avrunding_metode.GetHashCode()]]); } }
        public int ResultatMetode { get { return DataHelper.Null2IntMin(dataReader[indexArray[RoundingOffReaderEnum.resultat_metode.GetHashCode()]]); } }
    }
}
