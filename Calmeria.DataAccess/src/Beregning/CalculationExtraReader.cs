/*
 * Wraps an IDataReader so each row of a result set can be read through typed, read-only
 * properties, one for each member of the private enum. The constructor passes the reader and the
 * enum type to DataReaderWrapper. Each getter turns its enum member into an integer with
 * GetHashCode and uses that integer as a slot in the inherited indexArray. It then reads the
 * column that slot gives from the inherited dataReader and returns it through the DataHelper
 * method for the property's type: int, string, double or DateTime. Nothing is cached, so each get
 * reflects the record the reader is positioned on at that moment.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
    /// <summary>
    /// Declares no fields of its own; every property is a get that goes through to the wrapped
    /// reader.
    /// </summary>
    public class CalculationExtraReader : DataReaderWrapper
    {
        /// <summary>
        /// Declaration order fixes each member's integer value, starting at 0, and that value is
        /// the indexArray slot its getter reads. Inserting or reordering a member shifts the slot
        /// read by every later getter.
        /// </summary>
        private enum CalculationExtraReaderEnum
        {
            /// <summary>
            /// Value 0, the first indexArray slot.
            /// </summary>
            skjema_nr,
            ber_till_navn,
            kategori_nr,
            /// <summary>
            /// The five ber_till_param members take values 3 to 7, so ber_till_param_3 is 5.
            /// </summary>
            ber_till_param_1,
            ber_till_param_2,
            ber_till_param_3,
            ber_till_param_4,
            ber_till_param_5,
            /// <summary>
            /// The five fra/til pairs run from 8 to 17 and alternate, so ber_till_til_klokke_3 is
            /// 13.
            /// </summary>
            ber_till_fra_klokke_1,
            ber_till_til_klokke_1,
            ber_till_fra_klokke_2,
            ber_till_til_klokke_2,
            ber_till_fra_klokke_3,
            ber_till_til_klokke_3,
            ber_till_fra_klokke_4,
            ber_till_til_klokke_4,
            ber_till_fra_klokke_5,
            ber_till_til_klokke_5,
            /// <summary>
            /// ber_till_typer_nr is 18, and ber_till_dagnr_1 to ber_till_dagnr_5 follow at 19 to
            /// 23.
            /// </summary>
            ber_till_typer_nr,
            ber_till_dagnr_1,
            ber_till_dagnr_2,
            ber_till_dagnr_3,
            ber_till_dagnr_4,
            ber_till_dagnr_5,
            /// <summary>
            /// kategori_reduser is 24, ber_till_alle is 25 and ber_till_dagtype is 26.
            /// </summary>
            kategori_reduser,
            ber_till_alle,
            ber_till_dagtype,
            /// <summary>
            /// The seven weekday members run from 27 (ber_till_mandag) to 33 (ber_till_sondag).
            /// </summary>
            ber_till_mandag,
            ber_till_tirsdag,
            ber_till_onsdag,
            ber_till_torsdag,
            ber_till_fredag,
            ber_till_lordag,
            ber_till_sondag,
            erstatt_kategori_nr,
            /// <summary>
            /// Last member, value 35; the enum has 36 members, matching the 36 properties below.
            /// </summary>
            CalculationExtrasId
        }
        /// <summary>
        /// Only hands the reader and the enum's Type to DataReaderWrapper. The getters rely on the
        /// inherited dataReader and indexArray, so no other setup happens here.
        /// </summary>
        public CalculationExtraReader(IDataReader reader)
            : base(reader, typeof(CalculationExtraReaderEnum))
        {
        }

        /// <summary>
        /// For an int-backed enum, GetHashCode returns the member's underlying value, so this
        /// getter looks up indexArray[0] and reads that column from dataReader.
        /// </summary>
        public int SkjemaNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.skjema_nr.GetHashCode()]]); }
        }

        /// <summary>
        /// The raw column value goes to Null2EmptyString without a cast, so how a DBNull is turned
        /// into a string is decided in DataHelper, not here.
        /// </summary>
        public string BerTillNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_navn.GetHashCode()]]); }
        }

        public int KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.kategori_nr.GetHashCode()]]); }
        }

        /// <summary>
        /// ber_till_param_1 has value 3, so this reads indexArray[3]; BerTillParam2 to
        /// BerTillParam5 read slots 4 to 7 and also return double through Null2doubleMin.
        /// </summary>
        public double BerTillParam1
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_param_1.GetHashCode()]]); }
        }

        public double BerTillParam2
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_param_2.GetHashCode()]]); }
        }

        public double BerTillParam3
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_param_3.GetHashCode()]]); }
        }

        public double BerTillParam4
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_param_4.GetHashCode()]]); }
        }

        public double BerTillParam5
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_param_5.GetHashCode()]]); }
        }

        /// <summary>
        /// DateTime getters pass the raw value through Null2EmptyDateTime; this one reads slot 8
        /// and BerTillTilKlokke1 reads slot 9.
        /// </summary>
        public DateTime BerTillFraKlokke1
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_fra_klokke_1.GetHashCode()]]); }
        }

        public DateTime BerTillTilKlokke1
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_til_klokke_1.GetHashCode()]]); }
        }

        public DateTime BerTillFraKlokke2
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_fra_klokke_2.GetHashCode()]]); }
        }

        public DateTime BerTillTilKlokke2
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_til_klokke_2.GetHashCode()]]); }
        }

        public DateTime BerTillFraKlokke3
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_fra_klokke_3.GetHashCode()]]); }
        }

        public DateTime BerTillTilKlokke3
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_til_klokke_3.GetHashCode()]]); }
        }

        public DateTime BerTillFraKlokke4
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_fra_klokke_4.GetHashCode()]]); }
        }

        public DateTime BerTillTilKlokke4
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_til_klokke_4.GetHashCode()]]); }
        }

        public DateTime BerTillFraKlokke5
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_fra_klokke_5.GetHashCode()]]); }
        }

        public DateTime BerTillTilKlokke5
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_til_klokke_5.GetHashCode()]]); }
        }

        /// <summary>
        /// Reads slot 18, which lies between the clock pairs and the day numbers.
        /// </summary>
        public int BerTillTyperNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_typer_nr.GetHashCode()]]); }
        }

        public int BerTillDagnr1
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_dagnr_1.GetHashCode()]]); }
        }

        public int BerTillDagnr2
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_dagnr_2.GetHashCode()]]); }
        }

        public int BerTillDagnr3
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_dagnr_3.GetHashCode()]]); }
        }

        public int BerTillDagnr4
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_dagnr_4.GetHashCode()]]); }
        }

        public int BerTillDagnr5
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_dagnr_5.GetHashCode()]]); }
        }

        /// <summary>
        /// kategori_reduser is member 24, so this reads indexArray[24].
        /// </summary>
        public int KategoriReduser
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.kategori_reduser.GetHashCode()]]); }
        }

        public int BerTillAlle
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_alle.GetHashCode()]]); }
        }

        public int BerTillDagtype
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_dagtype.GetHashCode()]]); }
        }

        /// <summary>
        /// Each weekday is read as its own int column, from slot 27 for this getter up to slot 33
        /// for BerTillSondag.
        /// </summary>
        public int BerTillMandag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_mandag.GetHashCode()]]); }
        }

        public int BerTillTirsdag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_tirsdag.GetHashCode()]]); }
        }

        public int BerTillOnsdag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_onsdag.GetHashCode()]]); }
        }

        public int BerTillTorsdag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_torsdag.GetHashCode()]]); }
        }

        public int BerTillFredag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_fredag.GetHashCode()]]); }
        }

        public int BerTillLordag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_lordag.GetHashCode()]]); }
        }

        public int BerTillSondag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.ber_till_sondag.GetHashCode()]]); }
        }

        /// <summary>
        /// Reads slot 34.
        /// </summary>
        public int ErstattKategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.erstatt_kategori_nr.GetHashCode()]]); }
        }

        /// <summary>
        /// Reads slot 35, the last slot.
        /// </summary>
        public int CalculationExtrasId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReaderEnum.CalculationExtrasId.GetHashCode()]]); }
        }
    }
}
